/*
 * Holds what area offense spells cast by one monk share: target, position, unit scoring and
 * validity. EvalRank clears the target and calls the virtual CalcBestTarget once for each
 * opponent's living units, passing the best unit and rank by reference. The CalcBestTarget here
 * does nothing, so an instance of this class ends with no target and rank 0; subclasses supply the
 * selection.
 */
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;

namespace TBS
{
    public class AIObjective_OffenseAreaSpell : AIObjective_Target
    {
        protected Unit m_targetUnit;
        protected Unit m_monk;

        public override Vector2 TargetPosition
        {
            get
            {
                if (m_targetUnit == null)
                {
                    return Vector2.Zero;
                }
                return m_targetUnit.Position;
            }
        }

        public override ITargetable Target
        {
            get { return m_targetUnit; }
        }

        public override bool RequireNormalDifficulty
        {
            get { return true; }
        }

        public override int DesiredUnitCount
        {
            get { return 1; }
        }

        public override bool ReassignOnComplete
        {
            get { return true; }
        }

        public override AIObjectiveList.ObjectiveType ObjectiveType
        {
            get { return AIObjectiveList.ObjectiveType.Offense; }
        }

        public override Unit AssociatedUnit
        {
            get { return m_monk; }
        }

        public AIObjective_OffenseAreaSpell(UnitOwner_AI ai, Unit u) : base(ai)
        {
            m_monk = u;
        }

        /// <summary>
        /// A missing or unusable monk, or HasRice returning false, gives rank 0 without a search.
        /// </summary>
        public override void EvalRank()
        {
            if (m_monk == null || !IsValidUnit(m_monk) || !HasRice())
            {
                m_rank = 0;
                return;
            }

            m_rank = 0;
            m_targetUnit = null;

            for (int i = 0; i < m_ai.Opponents.Count; i++)
            {
                CalcBestTarget(m_ai.Opponents[i].AliveUnits, ref m_targetUnit, ref m_rank);
            }

            if (!IsValid())
            {
                m_rank = 0;
            }
        }

        /// <summary>
        /// 1 plus the unit's distance to the target, so nearer units score lower; 0 without a
        /// target.
        /// </summary>
        public override float EvalAvailableUnitScore(Unit u)
        {
            if (m_targetUnit == null)
            {
                return 0;
            }
            float distToTarget = (u.Position - m_targetUnit.Position).Length();
            float score = 1 + distToTarget;
            return score;
        }

        public override bool IsValid()
        {
            if ((m_monk == null) || (m_targetUnit == null) || m_targetUnit.IsDead())
            {
                return false;
            }
            
            return base.IsValid();
        }

        /// <summary>
        /// Leaves both references unchanged; an override must write bestUnit and bestRank itself.
        /// </summary>
        protected virtual void CalcBestTarget(ReadOnlyCollection<Unit> allies, ref Unit bestUnit, ref float bestRank)
        {
        }
    }
}
