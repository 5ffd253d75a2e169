using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    /// <summary>
    /// Shows on a unit how it will answer the attack being aimed at it: a unit that will counter
    /// stands ready, a unit that cannot counter (or will die) winces. The aiming unit sets the flags
    /// and ValidTargetForActiveUnit every frame it aims at this unit; once it stops, the unit goes
    /// back to its default animation.
    /// </summary>
    public class CounterAttackAnimHandler : Actor
    {
        const string WINCE_STATE = "wince";

        private Unit m_unit;
        private bool m_bWincing;

        public CounterAttackAnimHandler(Unit unit)
        {
            m_unit = unit;
        }

        public bool CounterEnabled { get; set; }
        public bool WinceEnabled { get; set; }

        /// <summary>
        /// Set by the aiming unit each frame this unit is a valid target; cleared after each update.
        /// </summary>
        public bool ValidTargetForActiveUnit { get; set; }

        /// <summary>
        /// Puts the unit's animation in line with the flags now, without waiting for the update.
        /// </summary>
        public void Sync()
        {
            bool bWince = WinceEnabled && ValidTargetForActiveUnit && !m_unit.IsDead();
            if (bWince && !m_bWincing)
            {
                m_unit.AnimSM.GoToState(WINCE_STATE);
                m_bWincing = true;
            }
            else if (!bWince && m_bWincing)
            {
                m_bWincing = false;
                if (m_unit.AnimSM.IsInState(WINCE_STATE))
                    m_unit.AnimSM.GoToDefaultState();
            }
        }

        public void Clear()
        {
            CounterEnabled = false;
            WinceEnabled = false;
            ValidTargetForActiveUnit = false;
            Sync();
        }

        public override void Update(GameTime aTime)
        {
            if (m_unit == null)
                return;
            Sync();
            if (!ValidTargetForActiveUnit)
            {
                CounterEnabled = false;
                WinceEnabled = false;
            }
            ValidTargetForActiveUnit = false;
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
        }
    }
}
