/*
 * Human-controlled owner that records which of its alive units was last selected on the play
 * screen so GetSelectedUnit can return it, clears any alliance offer at the start of each turn,
 * and marks tutorial and monk campaign progress when its units spawn.
 */
namespace TBS
{
    using System;

    using Microsoft.Xna.Framework;

    using AngelXNA.Infrastructure;

    public class UnitOwner_Player : UnitOwner
    {
        private bool m_bOfferedAllianceThisTurn;
        /// <summary>
        /// Clearing the flag also zeroes RicePromisedForAlliance; StartTurn clears it, so promised
        /// rice resets every turn.
        /// </summary>
        public bool OfferedAllianceThisTurn
        {
            get { return m_bOfferedAllianceThisTurn; }
            set
            {
                m_bOfferedAllianceThisTurn = value;

                if (!m_bOfferedAllianceThisTurn)
                {
                    RicePromisedForAlliance = 0;
                }
            }
        }

        /// <summary>
        /// Index into m_aliveUnits of the last screen selection; -1 until one is seen.
        /// </summary>
        private int m_lastSelUnitIndex = -1;

        public UnitOwner_Player(TBSPlayer player, int mapPlacement) : base(player, mapPlacement)
        { }

        public override void StartGame()
        {
            m_lastSelUnitIndex = -1;
            base.StartGame();
        }

        public override void StartTurn()
        {
            OfferedAllianceThisTurn = false;
            base.StartTurn();
        }

        public override bool UpdatePhase(GameTime aTime)
        {
            // We don't have control of the screens in the timeline tool.
            var screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            Unit u = screen != null ? screen.GetSelectedUnit() : null;
            // IndexOf yields -1 for a selected unit outside this army, and GetSelectedUnit then
            // falls back to index 0.
            if (u != null) m_lastSelUnitIndex = m_aliveUnits.IndexOf(u);

            return base.UpdatePhase(aTime);
        }

        /// <summary>
        /// An out-of-range index is reset to 0, so this returns the first alive unit as a fallback
        /// and null only when none are alive.
        /// </summary>
        public override Unit GetSelectedUnit()
        {
            if (m_lastSelUnitIndex < 0 || m_lastSelUnitIndex >= m_aliveUnits.Count) m_lastSelUnitIndex = 0;
            if (m_lastSelUnitIndex >= 0 && m_lastSelUnitIndex < m_aliveUnits.Count)
            {
                return m_aliveUnits[m_lastSelUnitIndex];
            }
            return null;
        }
        protected override void OnUnitSpawned(Unit u)
        {
            base.OnUnitSpawned(u);

            TT_UnitSpawn.PlayerSpawned = true;
            if (u != null && u.GetArchetype() is UnitArchetype_Monk)
            {
                TBSOptionsCampaign.Instance.SpawnProgressMonk(u);
            }
        }
    }
}
