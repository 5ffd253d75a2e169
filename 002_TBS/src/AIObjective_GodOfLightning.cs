/*
 * Picks a lightning spell target for one monk, favouring enemies with at least two other enemy
 * units close around them. The EvalRank inherited from AIObjective_OffenseAreaSpell calls
 * CalcBestTarget once per opponent with that opponent's living units. CalcBestTarget counts splash
 * victims through CalcEnemiesInSplashRange before weighing threat and reach.
 */
using System;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using System.Collections.ObjectModel;

namespace TBS
{
    public class AIObjective_GodOfLightning : AIObjective_OffenseAreaSpell
    {
        public override UnitAction.Types Action
        {
            get { return UnitAction.Types.SPELL_LIGHTNING; }
        }

        public override string DebugName { get { return "Lightning"; } }

        public AIObjective_GodOfLightning(UnitOwner_AI ai, Unit u)
            : base(ai, u)
        {
        }

        /// <summary>
        /// Counts living units of every opponent within 15 units of the target, leaving out the
        /// target itself; 225 is 15 squared because it is compared with squared distances.
        /// </summary>
        private int CalcEnemiesInSplashRange(Unit targetUnit)
        {
            float splashRange = 15*15;

            int unitsInSplash = 0;
            for (int i = 0; i < m_ai.Opponents.Count; i++)
            {
                for (int j = 0; j < m_ai.Opponents[i].AliveUnits.Count; j++)
                {
                    Unit splashVictim = m_ai.Opponents[i].AliveUnits[j];
                    if (splashVictim != null && splashVictim != targetUnit) // dont include the target you are clicking on
                    {
                        float distToSplashVictim = (splashVictim.Position - targetUnit.Position).LengthSquared();
                        if (distToSplashVictim <= splashRange)
                        {
                            unitsInSplash++;
                        }
                    }
                }
            }
            return unitsInSplash;
        }

        /// <summary>
        /// Only targets with at least two splash victims qualify. The rank is the threat at the
        /// target plus 1, times 1.5, doubled when the target lies farther from the monk's start
        /// position than its available range, then divided by the victim count; threat 9 in range
        /// with 3 victims gives 10 × 1.5 / 3 = 5, and a smaller rank replaces the current best.
        /// </summary>
        protected override void CalcBestTarget(ReadOnlyCollection<Unit> enemies, ref Unit bestUnit, ref float bestRank)
        {
             float availRange = GetAvailableRange(m_monk);
            for (int i = 0; i < enemies.Count; i++)
            {
                int unitsInSplashRangeOfTarget = CalcEnemiesInSplashRange(enemies[i]);
                if (unitsInSplashRangeOfTarget >= 2)
                {
                    float rankToTarget = (enemies[i].Position - m_monk.StartMovePosition).Length();

                    float rank = InfluenceMapManager.Instance.GetThreatValue(enemies[i].Position + enemies[i].CollisionOffset) + 1;
                    rank *= 1.5f;
                    if (rankToTarget > availRange)
                    {
                        rank *= 2;
                    }

                    if (unitsInSplashRangeOfTarget > 0)
                    {
                        rank /= unitsInSplashRangeOfTarget;
                    }

                    if (m_targetUnit == null || rank < bestRank)
                    {
                        bestRank = rank;
                        bestUnit = enemies[i];
                    }
                }
            }
        }
    }
}
