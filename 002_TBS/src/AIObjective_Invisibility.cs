/*
 * Chooses an ally for one monk's miss-chance spell. EvalRank clears the target, then runs
 * CalcBestTarget over the AI's own living units, each teammate's and each dynamic ally's, carrying
 * the best unit and rank by reference from one call to the next. The rank is set to 20 whenever a
 * target is found.
 */
using System;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;

namespace TBS
{
    public class AIObjective_Invisibility : AIObjective_DefenseSpell
    {
        public override UnitAction.Types Action
        {
            get { return UnitAction.Types.MISSCHANCE; }
        }

        public override string DebugName { get { return "Invis"; } }

        public override bool ReassignOnComplete
        {
            get { return true; }
        }

        public AIObjective_Invisibility(UnitOwner_AI ai, Unit u) : base(ai, u)
        {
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

            CalcBestTarget(m_ai.AliveUnits, ref m_targetUnit, ref m_rank);
            

            for (int i = 0; i < m_ai.Teammates.Count; i++)
            {
                CalcBestTarget(m_ai.Teammates[i].AliveUnits, ref m_targetUnit, ref m_rank);
            }

            for (int i = 0; i < m_ai.DynamicAllies.Count; i++)
            {
                CalcBestTarget(m_ai.DynamicAllies[i].AliveUnits, ref m_targetUnit, ref m_rank);
            }

            if (!IsValid())
            {
                m_rank = 0;
            }
        }

        public override bool IsValid()
        {
            if ((m_targetUnit == null) || UnitFX.HasFX(UnitFX.FXType.MissChance, m_targetUnit))
            {
                return false;
            }

            return base.IsValid();
        }

        protected override void CalcBestTarget(ReadOnlyCollection<Unit> allies, ref Unit bestUnit, ref float bestRank)
        {
            // A best unit carried over from an earlier call is measured by plain squared distance,
            // without its GetTargetMult weight.
            float distToBest = 0;
            if (bestUnit != null)
            {
                distToBest = ((bestUnit.Position - m_monk.StartMovePosition)).LengthSquared();
            }

            for (int j = 0; j < allies.Count; j++)
            {
                Unit ally = allies[j];
                // Allies already under miss chance are skipped; a shogun needs enemy influence of
                // at least 100 at its collision point, any other ally at least 150 and health of 6
                // or more.
                if (!UnitFX.HasFX(UnitFX.FXType.MissChance, ally))
                {
                    float threatNearTarget = InfluenceMapManager.Instance.GetEnemyValue(ally.Position + ally.CollisionOffset);

                    if (ally.GetArchetype() is UnitArchetype_Shogun)
                    {
                        if (threatNearTarget < 100)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (threatNearTarget < 150 ||
                            ally.Health < 6)
                        {
                            continue;
                        }
                    }

                    // The weighted squared distance from the monk's start position picks the
                    // winner: a shogun at 100 weighs 60 and beats a plain unit at 80.
                    float distToTarget = ((ally.Position - m_monk.StartMovePosition)).LengthSquared();

                    distToTarget *= GetTargetMult(ally);

                    if ((bestUnit == null) || (distToTarget < distToBest))
                    {
                        bestRank = 20;
                        bestUnit = ally;
                        distToBest = distToTarget;
                    }
                }
            }
        }

        /// <summary>
        /// Shoguns 0.6, demons 0.8, others 1.0; a smaller multiplier makes a unit count as nearer.
        /// </summary>
        private float GetTargetMult(Unit u)
        {
            float targetMult = 1.0f;

            if (u.GetArchetype() is UnitArchetype_Shogun)
            {
                targetMult = 0.6f;
            }
            else if (u.IsDemon())
            {
                targetMult = 0.8f;
            }
            return targetMult;
        }
    }
}
