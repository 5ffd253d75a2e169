/*
 * Waits until the player at map position 0 is taking its turn in ROUND_PLAY mode and at least one
 * of its living units has the Bind effect. Update checks these conditions every frame and sets
 * m_bDone, which IsComplete reports.
 */
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Level;
using TBS.ScriptCommands;

namespace TBS
{
    public class WaitForPlayerTurnFrozen : Command
    {
        protected bool m_bDone;

        public WaitForPlayerTurnFrozen()
        {
        }

        public override void Enter()
        {
            // Cleared on each Enter so that a reused command waits again.
            m_bDone = false;
        }

        public override void Update(float dt)
        {
            UnitOwner player = Util.GetPlayerByMapPos(0);
            ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;

            if (player != null && level != null && level.GetCurrentPlayer() == player && level.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                // A selected unit in MOVING mode passes this check as if nothing were selected.
                if (player.GetSelectedUnit() == null || player.GetSelectedUnit().GetMode() == Unit.Modes.MOVING)
                {
                    for (int i = 0; i < player.AliveUnits.Count; i++)
                    {
                        if (UnitFX.HasFX(UnitFX.FXType.Bind, player.AliveUnits[i])) 
                        {
                            // turn has started and no units are selected, time to exit
                            m_bDone = true;
                            return;
                        }
                    }
                }

            }
        }

        public override bool IsComplete()
        {
            return m_bDone;
        }
    }
}
