/*
 * Map script that fixes the enemy team colour and registers tutorial tips. TTGroup_Enter adds the
 * demon tip and the wall-prevents-knockback tip, each only if no tip of that type is already
 * registered. PlayerHasAllBasicUnitTypes reports whether the player has at least one cavalry, one
 * infantry and one archer unit.
 */
using System;
using System.Linq;
using AngelXNA;
using AngelXNA.Actors;
using TBS.Properties;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using TBS.ScriptCommands;


namespace TBS
{
    public class Script_Beach4 : MapScript
    {
        /// <summary>
        /// The map position is ignored, so every enemy uses Kurokawa.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Kurokawa;
        }

        private void TTGroup_Enter()
        {
            if (!TutorialTipManager.Instance.Contains(typeof(TT_Demon)))
            {
                TT_Demon tip1 = new TT_Demon();
                tip1.Category = 1;
                TutorialTipManager.Instance.RegisterTip(tip1);
            }

            // Checked by type so a second entry does not register a duplicate tip.
            if (!TutorialTipManager.Instance.Contains(typeof(TT_WallPreventsKnockback)))
            {
                TT_WallPreventsKnockback tip2 = new TT_WallPreventsKnockback();
                tip2.Category = 1;
                TutorialTipManager.Instance.RegisterTip(tip2);
            }
        }

        private bool PlayerHasAllBasicUnitTypes()
        {
            // The check short-circuits: it stops at the first finder that returns null.
            return TBS.ScriptCommands.Util.FindPlayerCavalry() != null &&
                   TBS.ScriptCommands.Util.FindPlayerInfantry() != null &&
                   TBS.ScriptCommands.Util.FindPlayerArcher() != null;
        }
    }
}
