/*
 * Picks one opponent unit for the monk's ice puddle action. EvalRank scans every living opponent
 * and keeps the lowest-scoring unit that stands on harmful but not deadly terrain, storing it as
 * both the target and the rank. IsValid then sets the rank back to zero when no live target was
 * found. EvalAvailableUnitScore scores units by their distance to the chosen target.
 */
using System;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class AIObjective_IcePuddle : AIObjective_Target
    {
        protected Unit m_targetUnit; // best unit
        protected Unit m_monk;

        public override Vector2 TargetPosition { get { return m_targetUnit == null ? Vector2.Zero : m_targetUnit.Position; } }
        public override ITargetable Target { get { return m_targetUnit; } }
        public override UnitAction.Types Action { get { return UnitAction.Types.ICE_PUDDLE; } }
        public override int DesiredUnitCount { get { return 1; } }
        public override bool ReassignOnComplete { get { return true; } }
        public override bool ResortOnComplete { get { return true; } }
        public override AIObjectiveList.ObjectiveType ObjectiveType { get { return AIObjectiveList.ObjectiveType.Offense; } }
        public override string DebugName { get { return "IcePuddle"; } }
        public override Unit AssociatedUnit { get { return m_monk; } }

        public AIObjective_IcePuddle(UnitOwner_AI ai, Unit u)
            : base(ai)
        {
            m_monk = u;
        }

        public override void EvalRank()
        {
            // Range is read once, before the scan. It is compared against the distance from the
            // spot where the monk began moving, not its current position.
            float rangeMax = GetAvailableRange(m_monk);

            m_rank = 0.0f;
            m_targetUnit = null;
            for (int i = 0; i < m_ai.Opponents.Count; ++i)
            {
                for (int j = 0; j < m_ai.Opponents[i].AliveUnits.Count; ++j)
                {
                    Unit u = m_ai.Opponents[i].AliveUnits[j];
                    if (u == null) { continue; }
                    if (u.GetTerrainType() == Terrain.Types.ICE) { continue; } // already frozen
                    if (u.IsInWall) { continue; } // would be extinguishing lava nearby

                    int terrainDamage = InfluenceMapManager.Instance.GetTerrainDamageValue(u.Position + u.CollisionOffset);
                    // Only terrain damage from 1 to 45 qualifies. Both 0 and anything above 45
                    // skip the unit.
                    if (terrainDamage <= 45 && terrainDamage > 0) // Don't waste on a unit that will die anyway. greater than zero = bad unit terrain type
                    {
                        // Example: threat 3 gives (3 + 1) * 1.5 = 6, which doubles to 12 when the
                        // target lies beyond rangeMax. The +1 keeps a zero-threat unit above zero.
                        float rankMod = InfluenceMapManager.Instance.GetThreatValue(u.Position + u.CollisionOffset) + 1.0f;
                        rankMod *= 1.5f;

                        // extra weight if the target is too far away - added again here because we may not be using
                        //  an already calced path like we normally do
                        float delta = (m_monk.StartMovePosition - u.Position).Length();
                        if (delta > rangeMax)
                        {
                            rankMod *= 2;
                        }

                        // The lowest value wins and an earlier unit stays on a tie. The first
                        // qualifying unit is always taken because m_targetUnit starts out null.
                        if (m_targetUnit == null || rankMod < m_rank)
                        {
                            m_rank = rankMod;
                            m_targetUnit = u;
                        }
                    }
                }
            }
            
            // Runs after the scan, so a missing or dead target leaves the rank at 0 even if some
            // value was stored.
            if (!IsValid())
            {
                m_rank = 0.0f;
            }
        }

        public override float EvalAvailableUnitScore(Unit u)
        {
            if (m_targetUnit == null) { return 0; }
            // Example: a unit 10 away from the target scores 1 + 10 = 11, and a unit standing on
            // the target's position scores 1.
            float lenMod = (u.Position - m_targetUnit.Position).Length(); // score less with less dist
            float retVal = 1 + lenMod;
            return retVal;
        }

        public override bool IsValid()
        {
            if (m_monk == null) { return false; }
            if (m_targetUnit == null || m_targetUnit.IsDead()) { return false; }
            // The monk and a live target are checked first. The base class check runs only when
            // both pass.
            return base.IsValid();
        }
    }
}
