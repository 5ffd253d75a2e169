/*
 * Tutorial tip shown once the player owns a living fox monk, together with static queries that the
 * other fox monk tips share. These queries find the player's first living fox monk, check whether
 * the player holds a fox shrine among its buildings, and test whether the selected unit is a fox
 * monk carrying out its order with a given action usable on at least one target. Each query
 * returns null or false when there is no player or no selected unit.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Introduces the fox monk once the player has one.
    /// </summary>
    public class TT_FoxMonk : TBSTutorialTip
    {
        public TT_FoxMonk()
        {
            HighlightTargetActor = false;
            AddText(AllResources.TT_FOXMONK1);
            AddText(AllResources.TT_FOXMONK2);
        }

        public override bool HasRequirements()
        {
            return FindPlayerFoxMonk() != null;
        }

        public static Unit FindPlayerFoxMonk()
        {
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            if (player == null)
                return null;
            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                // The type test also matches subclasses of UnitArchetype_FoxMonk, and the first
                // match in AliveUnits order is returned.
                if (player.AliveUnits[i].GetArchetype() is UnitArchetype_FoxMonk)
                    return player.AliveUnits[i];
            }
            return null;
        }

        public static bool PlayerOwnsFoxShrine()
        {
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            if (player == null)
                return false;
            for (int i = 0; i < player.Buildings.Count; ++i)
            {
                if (player.Buildings[i] is FoxShrine)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The player's selected unit if it is a fox monk carrying out its order with the given
        /// action available on some target.
        /// </summary>
        public static Unit SelectedFoxMonkWithAction(UnitAction.Types actionType)
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u == null || !u.IsExecutingOrder || !(u.GetArchetype() is UnitArchetype_FoxMonk))
                return null;
            UnitAction action = u.GetAction(actionType);
            // A valid action with no targets is still rejected, so the caller's tip waits until
            // something is in reach.
            if (action == null || !action.IsValid(u) || action.ValidTargets.Count == 0)
                return null;
            return u;
        }
    }
}
