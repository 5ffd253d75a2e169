#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

#endregion

namespace TBS.UI.Util
{
	/// <summary>
	/// Progression helpers. Experience is stored per prestige cycle; level and rank are derived
	/// from it through the LEVEL_EXPERIENCE table.
	/// </summary>
	public static class ExperienceUtility
    {
        /// <summary>
        /// A struct that contains the stats gleaned from a single game.
        /// </summary>
        public struct ExperienceStats
        {
            /// <summary>
            /// A list of string names by which the stats are accessed.
            /// </summary>
            public List<string> m_names;
            /// <summary>
            /// The list of values corresponding to each stat for a single instance.
            /// </summary>
            public List<int> m_values;
            /// <summary>
            /// The list of counts corresponding to each stat.
            /// </summary>
            public List<int> m_counts;

            /// <summary>
            /// The three lists are parallel, so index i of each describes the same stat. They are
            /// stored as given, so later changes to the caller's lists show up here.
            /// </summary>
            public ExperienceStats(List<string> names, List<int> values, List<int> counts)
            {
                m_names = names;
                m_values = values;
                m_counts = counts;
            }

            /// <summary>
            /// A win does not add its own value. It adds the kill-type stats a second time through
            /// CalculateWinExperience. Example: kills value 5 with count 3 plus a win gives 15 + 15
            /// = 30.
            /// </summary>
            public uint CalculateTotalExperience()
            {
                int totalExp = 0;

                for (int i = 0; i < m_names.Count; ++i)
                {
                    if (m_names[i] == TBS.Properties.AllResources.STAT_WON)
                    {
                        // A count of zero means the match was not won, so no bonus is added.
                        if (m_counts[i] > 0)
                        {
                            totalExp += CalculateWinExperience();
                        }
                    }
                    else
                    {
                        totalExp += m_values[i] * m_counts[i];
                    }
                }

                // The sum is signed. A negative total would wrap to a very large uint when cast
                // here.
                return (uint)totalExp;
            }

            /// <summary>
            /// The sum covers only kills, demons, summon steals and general kills, each as value
            /// times count. Other stats never feed the win bonus.
            /// </summary>
            public int CalculateWinExperience()
            {
                int winExp = 0;

                for (int i = 0; i < m_names.Count; ++i)
                {
                    if ((m_names[i] == TBS.Properties.AllResources.STAT_KILLS) ||
                        (m_names[i] == TBS.Properties.AllResources.STAT_DEMONS) ||
                        (m_names[i] == TBS.Properties.AllResources.STAT_SUMMON_STEALS) ||
                        (m_names[i] == TBS.Properties.AllResources.STAT_GENERAL_KILLS))
                    {
                        winExp += m_values[i] * m_counts[i];
                    }
                }

                return winExp;
            }
        }

        /// <summary>
        /// The minimum level required to reset to a higher prestige rank.
        /// </summary>
        public static int MINIMUM_RESET_LEVEL = 15;
        /// <summary>
        /// The number of prestige ranks available after the first cycle.
        /// </summary>
        public static int PRESTIGE_RANKS = 15;
        /// <summary>
        /// Image path prefix for the prestige rank icons.
        /// </summary>
        private static string RANK_PATH_PREPEND = "UI\\Experience\\PrestigeSkull";

        public static int MIN_WIN_BONUS_FOR_STAMP = 10;
        public static int TOTAL_EXP_BEFORE_STAMP = 20;
        public static int HOURS_BETWEEN_WIN_OF_THE_DAY = 18;
        private const string RANK_TEXT_PREPEND = "STAT_RANK_";
        /// <summary>
        /// Index 0 is level 1, and each entry is the experience at which that level begins. The
        /// table must stay ascending for GetLevelFromExperience to work.
        /// </summary>
        private static int[] LEVEL_EXPERIENCE = 
        {
             0, //level 1
             135, //level 2
             284, //level 3
             448, //level 4
             628, //level 5
             827, //level 6
             1045, //level 7
             1284, //level 8
             1548, //level 9
             1838, //level 10
             2158, //level 11
             2509, //level 12
             2895, //level 13
             3320, //level 14
             3787, //level 15
             4302 //level 16
        };
        /// <summary>
        /// This is 16, the count of entries. It is not the highest index.
        /// </summary>
        public static readonly int LEVEL_MAX = LEVEL_EXPERIENCE.Length;

        /// <summary>
        /// Emblem indices are returned in award order. A duplicate index means the same emblem was
        /// awarded more than once.
        /// </summary>
        public static List<int> CalculateEmblemsEarned(ExperienceStats expStats, List<TBSPlayer> losingPlayers, List<UnitOwner> losingUnitOwners)
        {
            //Figure out how many emblems to give
            List<int> newEmblems = new List<int>();

            //Always give them one for winning.
            for (int i = 0; i < expStats.m_names.Count; ++i)
            {
                // The win stamp needs the win's value to be strictly above
                // MIN_WIN_BONUS_FOR_STAMP, so a value of exactly 10 gives nothing.
                if ((expStats.m_names[i] == TBS.Properties.AllResources.STAT_WON) &&
                    (expStats.m_counts[i] > 0) &&
                    (expStats.m_values[i] > MIN_WIN_BONUS_FOR_STAMP))
                {
                    newEmblems.Add(EmblemUtility.GenerateRegularIconNumber());
                }
                else if (expStats.m_names[i] == TBS.Properties.AllResources.STAT_FIRST_WIN_TODAY && expStats.m_counts[i] > 0)
                {
                    newEmblems.Add(EmblemUtility.GenerateRegularIconNumber());
                }
            }

            //Give one if the player earned more than TOTAL_EXP_BEFORE_STAMP exp
            if (expStats.CalculateTotalExperience() > TOTAL_EXP_BEFORE_STAMP)
            {
                newEmblems.Add(EmblemUtility.GenerateRegularIconNumber());
            }
            
            int specialUnits = 0;

            if (losingPlayers != null)
            {
                //Check if the local player lost
                if (!losingPlayers.Contains(TBSPlayerList.Instance.GetFirstLocalPlayer()))
                {
                    //Check if any of the players has Golem Owner
                    for (int p = 0; p < losingPlayers.Count; p++)
                    {
                        TBSPlayer player = losingPlayers[p];
                        if (player != null && player.EmblemIndices != null)
                        {
                            for (int i = 0; i < player.EmblemIndices.Length; i++)
                            {
                                if (player.EmblemIndices[i] == EmblemIcon.SPECIAL_ICON_NUM)
                                {
                                    //Unlock the special emblem for winning
                                    specialUnits++;
                                    // One match per player is enough, so the scan of that player's
                                    // slots stops here.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The AI check runs only when no losing player carried the special emblem.
            if (specialUnits <= 0)
            {
                if (losingUnitOwners != null)
                {
                    for(int unitOwnerIndex = 0; unitOwnerIndex < losingUnitOwners.Count; unitOwnerIndex++)
                    {
                        UnitOwner_AI unitOwner = losingUnitOwners[unitOwnerIndex] as UnitOwner_AI;

                        //We ned to make sure that the player hasn't died yet - killing an AI Player gives tons of exp, so checking this is important
                        if (unitOwner != null && unitOwner.WasConvertedSpecialEmblemPlayer)
                        {
                            specialUnits++;
                            break;
                        }
                    }
                }
            }

            //Reminder that normally, only the fist player on the list reads this list. Give them special if the player with special earned it.
            if (specialUnits > 0 && TBSOptionsCampaign.Instance.Emblems.EmblemCounts[EmblemIcon.SPECIAL_ICON_NUM].RankCount[0] == 0)
            {
                newEmblems.Add(EmblemIcon.SPECIAL_ICON_NUM);
            }

            return newEmblems;
        }

        /// <summary>
        /// The argument is a zero-based table index, so 0 returns the threshold for level 1. An
        /// index out of range returns 0 rather than throwing. The level &gt;= 0 test is always true
        /// for a uint.
        /// </summary>
        public static uint GetExperienceForLevel(uint level)
        {
            if ((level >= 0) && (level < LEVEL_EXPERIENCE.Length))
            {
                return (uint)LEVEL_EXPERIENCE[level];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Figure out which level a given amount of experience corresponds to.  Minimum level is 1 (level 1, 0 experience).
        /// </summary>
        /// <param name="experience"></param>
        /// <returns></returns>
        public static uint GetLevelFromExperience(uint experience)
        {
            // The result is zero-based. Experience exactly on a threshold stays at the lower
            // level. Example: 135 gives 0, 136 gives 1, and anything above 4302 gives 15.
            uint level = 0;

            for (uint i = 0; i < LEVEL_EXPERIENCE.Length; ++i)
            {
                if (LEVEL_EXPERIENCE[i] >= experience)
                {
                    break;
                }

                level = i;
            }

            return level;
        }

        /// <summary>
        /// Get the pre-translations string for the given rank level.  Ranks start at 0 so you need to subract 1 to get this level.
        /// </summary>
        /// <param name="rank"></param>
        /// <returns></returns>
        public static string GetRankText(uint rank)
        {
            if (rank < LEVEL_EXPERIENCE.Length)
            {
                // The resource property name is built as STAT_RANK_ plus a two-digit rank, e.g.
                // rank 0 gives STAT_RANK_01. A missing property makes GetProperty return null and
                // this line throw.
                string ret = (typeof(TBS.Properties.AllResources)).GetProperty(RANK_TEXT_PREPEND + (rank + 1).ToString("D2"), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null) as string;
                // The one-based number is added after the translated rank name.
                ret = ret + " (" + (rank + 1).ToString() + ")";
                return ret;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Set the player's Level text in the name label.  Also adds the prestige kanji to the very
        /// beginning.  Assumes the end is a number, for use with the font.
        /// </summary>
        public static int SetNameLabelPrestigeAndRank(UILabel label, uint prestige, string name, uint rank)
        {
            // The returned length counts characters of text only. The prestige image is not
            // included.
            int length =  SetNameLabelPrestige(label, prestige, name);

            string rankText= " LV." + (rank + 1);
            length += rankText.Length;
            label.AddText(rankText);
            return length;
            
        }

        /// <summary>
        /// Sets the name label prestige.  Returns length of text in blocks.
        /// </summary>
        public static int SetNameLabelPrestige(UILabel label, uint prestige, string name)
        {
            label.Clear();

            if (prestige > 0)
            {
                // The icon is chosen by the prestige number, e.g. prestige 3 loads PrestigeSkull3.
                // Prestige 0 shows no icon.
                label.AddImage(RANK_PATH_PREPEND + prestige.ToString());
            }

            label.AddText(name);

            return name.Length;
        }

        /// <summary>
        /// Checks if the player is able to prestige.  They need to be at least level 15, and they can
        /// only prestige so many times.
        /// </summary>
        public static bool CanResetRank(uint level, uint prestigeCount)
        {
            // The level here is compared directly to 15, so callers must pass the same scale they
            // use elsewhere (zero-based from GetLevelFromExperience).
            return (level >= MINIMUM_RESET_LEVEL) && (prestigeCount < PRESTIGE_RANKS);
        }

        /// <summary>
        /// Checks if experience A + prestige A has a higher total rank than experience B + prestige B
        /// </summary>
        /// <param name="experienceA"></param>
        /// <param name="prestigeA"></param>
        /// <param name="experienceB"></param>
        /// <param name="prestigeB"></param>
        /// <returns></returns>
        public static bool HasHigherProgression(uint experienceA, uint prestigeA, uint experienceB, uint prestigeB)
        {
            // Prestige decides first. Experience only breaks a tie, and fully equal inputs return
            // false.
            if (prestigeA > prestigeB)
                return true;

            if (prestigeB > prestigeA)
                return false;

            //Prestiges are the same

            if (experienceA > experienceB)
                return true;

            //Prestiges and experiences are the same
            return false;
        }

        /// <summary>
        /// Prestiging clears the experience earned in the current cycle.
        /// </summary>
        public static void IncrementPrestige(TBSOptionsCampaign instance)
        {
            instance.m_experience = 0;
            instance.m_prestigeCount += 1;
        }

        public static uint CalcOverallSkill(TBSOptionsCampaign instance)
        {
            // Each prestige weighs 10000, which is more than the top threshold of 4302, so a
            // higher prestige always ranks higher. Example: prestige 2 with 500 experience gives
            // 20500.
            return 10000 * instance.m_prestigeCount + instance.m_experience;
        }
    }
}
