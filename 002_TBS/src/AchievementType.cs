/*
 * Lists the game's achievements as an enum whose members take implicit integer values 0, 1, 2 and
 * so on in declaration order. Inserting, removing or reordering a member therefore shifts the
 * number of every member after it. Any code that maps these values to external achievement entries
 * by position would then pair them up differently.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using AngelXNA.UI;
using AngelXNA.Messaging;
using AngelXNA.Input;

namespace TBS
{
    //==========================================================================================
    // ACHIEVEMENT UNLOCKING
    //   The order the actual achievements appear on Steam
    //==========================================================================================
    public enum AchievementType
    {
        /// <summary>
        /// First member, so its implicit value is 0, and each following member counts up by one
        /// from here.
        /// </summary>
        COMPLETE_BEACH,
        COMPLETE_SPRING,
        COMPLETE_SUMMER,
        COMPLETE_FALL,
        COMPLETE_WINTER,

        GET_DEMON_GENERAL,
        KILL_MONK_WITH_SHRINE,

        FOX_RESURRECT,
        KILL_X_WITH_RAIDENSPELL,
        LEDGE_X_WITH_TYPHOON,

        GOLDSKULLS_15,
        GOLDSKULLS_30,
        GOLDSKULLS_60,
        MP_BREAK_DEADLY_ALLIANCE,
        MP_WIN_ANY,
        MP_COMPLETE_4_PLAYER_MATCH,
        MP_TEAM_DEATHMATCH_TEAMMATE_LIVES,
        MP_WIN_20SEC_TIMER,
        MP_OVER_X_ROUNDS_X_DEATHS,
        TOTAL_TIME_LESS_THAN_X,
        GET_VERY_RARE_EMBLEM,
        ACQUIRE_XXX_EMBLEMS,
        UPGRADE_TO_GOLD_EMBLEM,
        COMPLETE_ISLAND,
        COMPLETE_ISLAND_WITH_XX_UNITS,
        TANUKI_TAUNT_DEFEATS_GENERAL,
        GOLDSKULLS_ALL_BONEIFIED_ED
    };
}
