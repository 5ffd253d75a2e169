/*
 * Chooses one opponent unit for the monk's taunt. It uses the same lowest-score scan as the ice
 * puddle objective, but over all living opponents that are not already taunted, with no terrain
 * filter and no 1.5 factor. The chosen unit drives TargetPosition, Target and the distance scores
 * given to available units. The rank is zeroed when no live target exists.
 */
using System;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class AIObjective_Taunt : AIObjective_Target
    {
        protected Unit m_targetUnit; // best unit
        protected Unit m_monk;

        public override Vector2 TargetPosition { get { return m_targetUnit == null ? Vector2.Zero : m_targetUnit.Position; } }
        public override ITargetable Target { get { return m_targetUnit; } }
        public override UnitAction.Types Action { get { return UnitAction.Types.TAUNT; } }
        public override int DesiredUnitCount { get { return 1; } }
        public override bool ReassignOnComplete { get { return true; } }
        public override AIObjectiveList.ObjectiveType ObjectiveType { get { return AIObjectiveList.ObjectiveType.Offense; } }
        public override string DebugName { get { return "Taunt"; } }
        public override Unit AssociatedUnit { get { return m_monk; } }

        public AIObjective_Taunt(UnitOwner_AI ai, Unit u)
            : base(ai)
        {
            m_monk = u;
        }

        public override void EvalRank()
        {
            // Range is taken once and measured from the monk's starting move position, so movement
            // during the turn does not change it.
            float rangeMax = GetAvailableRange(m_monk);
            
            m_rank = 0.0f;
            m_targetUnit = null;
            for (int i = 0; i < m_ai.Opponents.Count; ++i)
            {
                for (int j = 0; j < m_ai.Opponents[i].AliveUnits.Count; ++j)
                {
                    Unit u = m_ai.Opponents[i].AliveUnits[j];
                    // Units already under the taunt effect are never picked again, so each taunt
                    // goes to a fresh unit.
                    if (UnitFX.HasFX(UnitFX.FXType.Taunt, u)) { continue; }

                    // Example: threat 2 gives 2 + 1 = 3. If the unit lies farther than rangeMax it
                    // doubles to 6, which makes nearer units preferred.
                    float rankMod = InfluenceMapManager.Instance.GetThreatValue(u.Position + u.CollisionOffset) + 1.0f;

                    // extra weight if the target is too far away - added again here because we may not be using
                    //  an already calced path like we normally do
                    float delta = (m_monk.StartMovePosition - u.Position).Length();
                    if (delta > rangeMax)
                    {
                        rankMod *= 2;
                    }

                    // Keeps the lowest value, and an earlier unit stays on a tie. The null check
                    // makes the first unit the starting best.
                    if (m_targetUnit == null || rankMod < m_rank)
                    {
                        m_rank = rankMod;
                        m_targetUnit = u;
                    }
                }
            }

            // Runs after the scan, so a missing or dead target resets the rank to 0.
            if (!IsValid())
            {
                m_rank = 0.0f;
            }
        }

        public override float EvalAvailableUnitScore(Unit u)
        {
            if (m_targetUnit == null) { return 0; }
            // Example: a unit 4 away from the target scores 5. Closer units get lower scores.
            float lenMod = (u.Position - m_targetUnit.Position).Length(); // score less with less dist
            float retVal = 1 + lenMod;
            return retVal;
        }

        public override bool IsValid()
        {
            if (m_monk == null) { return false; }
            if (m_targetUnit == null || m_targetUnit.IsDead()) { return false; }
            return base.IsValid();
        }
    }
}
