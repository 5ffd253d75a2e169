/*
 * Casts stone form on the living ally with the least health that does not already carry the stone
 * form effect, using the shared defense-spell selection.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class AIObjective_StoneForm : AIObjective_DefenseSpell
    {
        public override UnitAction.Types Action { get { return UnitAction.Types.STONE_FORM; } }
        public override AIObjectiveList.ObjectiveType ObjectiveType { get { return AIObjectiveList.ObjectiveType.Defense; } }
        public override string DebugName { get { return "StnFrm"; } }
        public override Unit AssociatedUnit { get { return m_monk; } }

        public AIObjective_StoneForm(UnitOwner_AI ai, Unit u) : base(ai, u) { }
        /// <summary>
        /// Runs over the given allies and updates bestUnit and bestRank through ref, so a best
        /// value passed in can survive if no ally beats it.
        /// </summary>
        protected override void CalcBestTarget(ReadOnlyCollection<Unit> allies, ref Unit bestUnit, ref float bestRank)
        {
            for (int i = 0; i < allies.Count; ++i)
            {
                Unit u = allies[i];
                if (u == null) { continue; }
                if (UnitFX.HasFX(UnitFX.FXType.StoneForm, u)) { continue; }

				// Example: allies with 30 and 12 health rank 31 and 13, so the 12-health ally wins
				// because the lower value is kept.
				float rankMod = u.Health + 1;

                if (bestUnit == null || rankMod < bestRank)
                {
                    bestRank = rankMod;
                    bestUnit = u;
                }
            }
        }
    }
}
