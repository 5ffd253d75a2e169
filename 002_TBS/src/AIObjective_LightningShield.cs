/*
 * Chooses an ally to receive one monk's lightning shield spell. CalcBestTarget keeps the ally
 * nearest the monk's start position among those facing enemy influence of 150 or more, with health
 * of 6 or more and no shield yet. It sets the rank to 18 once any ally is found.
 */
using System;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;

namespace TBS
{
    public class AIObjective_LightningShield : AIObjective_DefenseSpell
    {
        public override UnitAction.Types Action
        {
            get { return UnitAction.Types.LIGHTNING_SHIELD; }
        }

        public override string DebugName { get { return "LtngShield"; } }

        public override bool ReassignOnComplete
        {
            get { return true; }
        }

        public AIObjective_LightningShield(UnitOwner_AI ai, Unit u) : base(ai, u)
        {
        }

        /// <summary>
        /// A target already carrying the shield no longer needs the objective.
        /// </summary>
        public override bool IsValid()
        {
            if ((m_targetUnit == null) || UnitFX.HasFX(UnitFX.FXType.LightningShield, m_targetUnit))
            {
                return false;
            }

            return base.IsValid();
        }

        protected override void CalcBestTarget(ReadOnlyCollection<Unit> allies, ref Unit bestUnit, ref float bestRank)
        {
            // Squared distances order allies the same as true ones; a best unit from an earlier
            // call is measured again here so the comparison stays on one scale.
            float distToBest = 0;
            if (bestUnit != null)
            {
                distToBest = ((bestUnit.Position - m_monk.StartMovePosition)).LengthSquared();
            }

            for (int j = 0; j < allies.Count; j++)
            {
                Unit ally = allies[j];
                float threatNearTarget = InfluenceMapManager.Instance.GetEnemyValue(ally.Position + ally.CollisionOffset);

                if (threatNearTarget >= 150
                    && ally.Health >= 6
                    && !UnitFX.HasFX(UnitFX.FXType.LightningShield, ally))
                {
                    float distToTarget = ((ally.Position - m_monk.StartMovePosition)).LengthSquared();
                    if ((bestUnit == null) || (distToTarget < distToBest))
                    {
                        bestRank = 18;
                        bestUnit = ally;
                        distToBest = distToTarget;
                    }
                }
            }
        }
    }
}
