/*
 * Counts per-player battle statistics in two dictionaries, one keyed by action type and one by the
 * string constants. Most counts are mirrored into per-placement arrays on the current
 * TerritoryMap. Add and UpdateMaxRice raise both copies, and LoadStatsFromSaveGame copies the map
 * arrays back into the dictionaries. The getters hide any stat that IsStatDisabled rules out for
 * the player at map position 0. GetExperienceStats assembles parallel lists of names, multipliers
 * and values for experience scoring. Add and UpdateMaxRice do nothing while
 * ScreenPlayLevel.AllowScriptOrder is set, and map arrays are written only for placements 0
 * through 3.
 */
using System;
using System.Collections.Generic;

using AngelXNA.Infrastructure;

namespace TBS
{
    /// <summary>
    /// Tracks stat data for players.
    /// </summary>
    public class StatManager
    {
        // -----------------------------------
        // Constants
        // -----------------------------------
        #region Constants

        public const string KILLS = "Kills";
        public const string SUMMONS = "Summons";
        /// <summary>
        /// DEMONS has no map array: Add(DEMONS) raises only the local count, and
        /// LoadStatsFromSaveGame does not restore it.
        /// </summary>
        public const string DEMONS = "Demons";
        public const string SUMMON_STEALS = "SummonSteals";
        public const string GENERAL_KILLS = "GeneralKills";
        public const string DEATHS = "Deaths";
        public const string MAX_RICE = "MaxRice";

        #endregion // Constants

        // -----------------------------------
        // Properties
        // -----------------------------------
        #region Properties

        public Boolean m_earnExperience { get; set; } // if false, nothing is earned, since we didn't start the battle on our first turn.

        /// <summary>
        /// Counts as a win in GetExperienceStats only when m_earnExperience is also true.
        /// </summary>
        public bool m_won { get; set; }

        #endregion // Properties

        // -----------------------------------
        // Data
        // -----------------------------------
        #region Data

        // We need the old experience so that we can compute how
        // much the player earned on this map.  This variable exists
        // because we could (and will) do multiple battles in one
        // experience.
        public uint m_oldExperience;

        /// <summary>
        /// Must be set before Add(UnitAction.Types) or LoadStatsFromSaveGame, which read
        /// MapPlacement without a null check; Add(string) and UpdateMaxRice check for null.
        /// </summary>
        public UnitOwner Owner;

        /// <summary>
        /// Only keys seeded in the constructor are counted by Add, because Add skips any action
        /// type the dictionary does not already hold.
        /// </summary>
        protected Dictionary<UnitAction.Types, int> m_actionStats = new Dictionary<UnitAction.Types, int>(UnitAction.TypeEqualityComparer.Instance);
        /// <summary>
        /// Every constant is seeded with 0 in the constructor. Add(string) and GetExperienceStats
        /// read through the indexer, so a name that was never seeded throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, int> m_namedStats = new Dictionary<string, int>();
        public TBS.UI.Util.ExperienceUtility.ExperienceStats m_experienceStats = new TBS.UI.Util.ExperienceUtility.ExperienceStats();
        public List<int> m_emblemsEarned = new List<int>();

        /// <summary>
        /// Tri-state cache so the first-win check, and its update of the stored time, runs at most
        /// once per StatManager.
        /// </summary>
        public bool? m_firstWinOfTheDay = null; // If null, hasn't been calculated yet.

        #endregion // Data

        // -----------------------------------
        // Constructors and Destructor
        // -----------------------------------
        #region Constructors and Destructor

        public StatManager()
        {
            // Initialize maps
            m_actionStats[UnitAction.Types.ATTACK] = 0;
            m_actionStats[UnitAction.Types.HAUNT] = 0;
            m_actionStats[UnitAction.Types.PICKUP_SKULL] = 0;
            m_actionStats[UnitAction.Types.HEAL] = 0;
            m_namedStats[KILLS] = 0;
            m_namedStats[DEMONS] = 0;
            m_namedStats[SUMMONS] = 0;
            m_namedStats[SUMMON_STEALS] = 0;
            m_namedStats[GENERAL_KILLS] = 0;
            m_namedStats[DEATHS] = 0;
            m_namedStats[MAX_RICE] = 0;

            // Initialize fields
            m_earnExperience = false;
            m_won = false;
            m_experienceStats = new TBS.UI.Util.ExperienceUtility.ExperienceStats();
            m_emblemsEarned = new List<int>();

            m_oldExperience = 0;
        }

        #endregion // Constructors and Destructor

        // -----------------------------------
        // Public methods and functions
        // -----------------------------------
        #region Public methods and functions

        /// <summary>
        /// We call this to only load the stats, but not anything else since we're on the main menu;
        /// but we do want wins/attacks/skulls/losses/heals/kills for the whole person.
        /// </summary>
        public void LoadStatsFromSaveGame()
        {
            // Returns with no change when the current page is not a TerritoryMap or the placement
            // falls outside 0 to 3, since those are the only valid indexes into the map arrays.
            TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            if (map == null || Owner.MapPlacement < 0 || Owner.MapPlacement >= 4)
                return;

            m_actionStats[UnitAction.Types.ATTACK]          = map.NumAttacks[Owner.MapPlacement];
            m_actionStats[UnitAction.Types.HAUNT]           = map.NumHaunts[Owner.MapPlacement];
            m_actionStats[UnitAction.Types.PICKUP_SKULL]    = map.NumSkullsEaten[Owner.MapPlacement];
            m_actionStats[UnitAction.Types.HEAL]            = map.NumHeals[Owner.MapPlacement];
            m_namedStats[KILLS]                             = map.NumKills[Owner.MapPlacement];
            m_namedStats[SUMMONS]                           = map.NumSummons[Owner.MapPlacement];
            m_namedStats[SUMMON_STEALS]                     = map.NumSummonSteals[Owner.MapPlacement];
            m_namedStats[GENERAL_KILLS]                     = map.NumGeneralKills[Owner.MapPlacement];
            m_namedStats[DEATHS]                            = map.NumDeaths[Owner.MapPlacement];
            m_namedStats[MAX_RICE]                          = map.MaxRice[Owner.MapPlacement];
        }

        public void Add(UnitAction.Types actionType)
        {
            // Scripted ordering, or a negative placement, records nothing at all: neither the
            // local count nor the map.
            if(ScreenPlayLevel.AllowScriptOrder || Owner.MapPlacement < 0)
                return;

            if (m_actionStats.ContainsKey(actionType))
                m_actionStats[actionType] = m_actionStats[actionType] + 1;

            TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            // Placement is already known to be non-negative from the early return, so only the
            // upper bound is checked here.
            if (map != null && Owner.MapPlacement < 4)
            {
                if (actionType == UnitAction.Types.ATTACK)
                    ++map.NumAttacks[Owner.MapPlacement];
                else if (actionType == UnitAction.Types.HAUNT)
                    ++map.NumHaunts[Owner.MapPlacement];
                else if (actionType == UnitAction.Types.PICKUP_SKULL)
                    ++map.NumSkullsEaten[Owner.MapPlacement];
                else if (actionType == UnitAction.Types.HEAL)
                    ++map.NumHeals[Owner.MapPlacement];
            }
        }

        /// <summary>
        /// Unlike the action overload, the local count still rises when Owner is null or its
        /// placement is out of range. Nothing is counted when no TerritoryMap is current.
        /// </summary>
        public void Add(string statName)
        {
            if (ScreenPlayLevel.AllowScriptOrder)
                return;

            TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
                return;

            if (Owner != null && Owner.MapPlacement >= 0 && Owner.MapPlacement < 4)
            {
                if (statName == KILLS)
                    ++map.NumKills[Owner.MapPlacement];
                else if (statName == SUMMONS)
                    ++map.NumSummons[Owner.MapPlacement];
                else if (statName == SUMMON_STEALS)
                    ++map.NumSummonSteals[Owner.MapPlacement];
                else if (statName == GENERAL_KILLS)
                    ++map.NumGeneralKills[Owner.MapPlacement];
                else if (statName == DEATHS)
                    ++map.NumDeaths[Owner.MapPlacement];
            }

            // Incremented after the map arrays. MAX_RICE and DEMONS reach only this line, because
            // no branch above handles them.
            m_namedStats[statName] = m_namedStats[statName] + 1;
        }

        /// <summary>
        /// Only ever raises the maximum. If the map holds 40, curRice 55 sets both the map and the
        /// local value to 55, while curRice 30 changes neither.
        /// </summary>
        public void UpdateMaxRice(int curRice)
        {
            if (ScreenPlayLevel.AllowScriptOrder)
                return;

            TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
                return;

            if (Owner != null && Owner.MapPlacement >= 0 && Owner.MapPlacement < 4 && curRice > map.MaxRice[Owner.MapPlacement])
            {
                map.MaxRice[Owner.MapPlacement] = curRice;
                m_namedStats[MAX_RICE] = curRice;
            }
        }

        /// <summary>
        /// Disabled stats and unknown names both read as 0.
        /// </summary>
        public int GetStat(string statName)
        {
            if (IsStatDisabled(statName))
                return 0;

            if (m_namedStats.ContainsKey(statName))
                return m_namedStats[statName];

            return 0;
        }

        public int GetStat(UnitAction.Types actionType)
        {
            if (IsStatDisabled(actionType))
                return 0;

            if (m_actionStats.ContainsKey(actionType))
                return m_actionStats[actionType];

            return 0;
        }

        /// <summary>
        /// Builds display names, action stats first and then five named stats in a fixed order.
        /// SUMMON_STEALS and GENERAL_KILLS never appear because IsStatDisabled always rejects them.
        /// </summary>
        public List<String> GetStatNames()
        {
            List<String> names = new List<String>();
            foreach (KeyValuePair<UnitAction.Types, int> kp in m_actionStats)
            {
                if (IsStatDisabled(kp.Key)) continue;
                names.Add(UnitAction.GetStatDescription(kp.Key));
            }

            if (!IsStatDisabled(KILLS))
                names.Add(Properties.AllResources.STAT_KILLS);
            if (!IsStatDisabled(DEMONS))
                names.Add(Properties.AllResources.STAT_DEMONS);
            if (!IsStatDisabled(SUMMONS))
                names.Add(Properties.AllResources.STAT_SUMMONS);
            if (!IsStatDisabled(DEATHS))
                names.Add(Properties.AllResources.STAT_DEATHS);
            if (!IsStatDisabled(MAX_RICE))
                names.Add(Properties.AllResources.STAT_RICEMAX);

            return names;
        }

        /// <summary>
        /// Each entry adds exactly one name, one multiplier and one value, so index i of the three
        /// lists describes the same stat. It reads SUMMON_STEALS and GENERAL_KILLS directly,
        /// bypassing IsStatDisabled.
        /// </summary>
        public TBS.UI.Util.ExperienceUtility.ExperienceStats GetExperienceStats()
        {
            List<String> names = new List<String>();
            List<int> multipliers = new List<int>();
            List<int> values = new List<int>();
            names.Add(Properties.AllResources.STAT_KILLS);          multipliers.Add(1);                                                 values.Add(m_namedStats[KILLS]);
            names.Add(Properties.AllResources.STAT_DEMONS);         multipliers.Add(1);                                                 values.Add(m_namedStats[DEMONS]);

            names.Add(Properties.AllResources.STAT_SUMMON_STEALS);  multipliers.Add(1);                                                 values.Add(m_namedStats[SUMMON_STEALS]);
            names.Add(Properties.AllResources.STAT_GENERAL_KILLS);  multipliers.Add(3);                                                 values.Add(m_namedStats[GENERAL_KILLS]);

            // This is separate, because either you earned experience, or you won but screwed up a hell
            // quest so that you didn't earn experience.
            names.Add(Properties.AllResources.STAT_WON);            multipliers.Add(0);                                                 values.Add(m_earnExperience && m_won ? 1 : 0);

            // The && chain short-circuits, so EligibleForFirstWinOfDay, which can stamp the stored
            // time, runs only when experience is earned and the battle was won.
            names.Add(Properties.AllResources.STAT_FIRST_WIN_TODAY);

            if (m_earnExperience && m_won && EligibleForFirstWinOfDay())
            {
                multipliers.Add(10);
                values.Add(1);
            }
            else
            {
                multipliers.Add(0);
                values.Add(0);
            }

            // If user wins hell ones twice on different maps, doesn't matter
            // If user beats winter 1 and 2, does
            // Just check if it ends with a 3.

            names.Add(Properties.AllResources.STAT_FINISH_SEASON);
            multipliers.Add(5);

            // Indexes 3, 7, 11, 15, 19 and 23 are the ones where index mod 4 equals 3, which the
            // comment above calls ending with a 3.
            if (ScreenPlayLevel.InCampaignMode &&
                ( ScreenWorldMap.CurrentMapIndex == 3 ||
                  ScreenWorldMap.CurrentMapIndex == 7 ||
                  ScreenWorldMap.CurrentMapIndex == 11 ||
                  ScreenWorldMap.CurrentMapIndex == 15 ||
                  ScreenWorldMap.CurrentMapIndex == 19 ||
                  ScreenWorldMap.CurrentMapIndex == 23)
               )
            {
                values.Add(1);
            }
            else
            {
                values.Add(0);
            }

            names.Add(Properties.AllResources.STAT_GOLD_SKULLS);
            multipliers.Add(10);

            int num = 0;
            ScreenWorldMap worldMap = World.Instance.GameManager.GetScreen("WorldMap") as ScreenWorldMap;
            if (ScreenPlayLevel.InCampaignMode && worldMap != null)
            {
                // Counts regions 0 to 2 whose skull was newly unlocked. Two newly unlocked regions
                // give a value of 2, worth 2 × 10 with the multiplier above.
                for (int region = 0; region < 3; ++region)
                    if (worldMap.IsSkullNewlyUnlocked(region)) ++num;
            }
            values.Add(num);

            names.Add(Properties.AllResources.STAT_KILL_YUKI);
            multipliers.Add(10);

            TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            // The stat counts only when skull progress exists and its flag says Yuki is no longer
            // alive; no TerritoryMap or no progress gives 0.
            if (map != null && map.GoldSkullProgress != null && !map.GoldSkullProgress.Winter3YukiStillAlive) // goldskullprogress works for encounter map
                values.Add(1);
            else
                values.Add(0);

            names.Add(Properties.AllResources.STAT_KILL_SHOGUN);
            multipliers.Add(20);

            // Map index 19 also satisfies the finish-season check, so a win there scores both
            // entries.
            if (ScreenPlayLevel.InCampaignMode && ScreenWorldMap.CurrentMapIndex == 19)
                values.Add(1);
            else
                values.Add(0);

            return new TBS.UI.Util.ExperienceUtility.ExperienceStats(names, multipliers, values);
        }

        /// <summary>
        /// On the first call it compares UTC now with the stored last first-win time. If more than
        /// HOURS_BETWEEN_WIN_OF_THE_DAY hours have passed, it stores now as the new time, so later
        /// battles inside the window get false. The result is cached, so repeated calls on this
        /// instance keep returning the first answer.
        /// </summary>
        private bool EligibleForFirstWinOfDay()
        {
            if (!m_firstWinOfTheDay.HasValue)
            {
                DateTime utcnow = DateTime.Now.ToUniversalTime();
                // A stored time that is too recent gives false and leaves that time untouched.
                bool firstWinOfTheDay = (utcnow - TBSOptionsCampaign.Instance.m_lastFirstWinOfTheDayTime).TotalHours > TBS.UI.Util.ExperienceUtility.HOURS_BETWEEN_WIN_OF_THE_DAY;
                if (firstWinOfTheDay)
                    TBSOptionsCampaign.Instance.m_lastFirstWinOfTheDayTime = utcnow;
                m_firstWinOfTheDay = firstWinOfTheDay;
            }

            return m_firstWinOfTheDay == true;
        }

        /// <summary>
        /// Returns values as strings, action stats first and then named stats, each in dictionary
        /// enumeration order and skipping disabled ones.
        /// </summary>
        public List<String> GetStatValues()
        {
            List<string> stats = new List<string>();
            foreach (KeyValuePair<UnitAction.Types, int> kp in m_actionStats)
            {
                if (IsStatDisabled(kp.Key)) continue;
                stats.Add(kp.Value.ToString());
            }

            foreach (KeyValuePair<string, int> kp in m_namedStats)
            {
                if (IsStatDisabled(kp.Key)) continue;
                stats.Add(kp.Value.ToString());
            }

            return stats;
        }

        /// <summary>
        /// DEMONS and SUMMONS follow flags on the player at map position 0; if there is no such
        /// player, the stat stays enabled.
        /// </summary>
        private bool IsStatDisabled(String statName)
        {
            if (statName == StatManager.DEMONS)
            {
                UnitOwner player = ScriptCommands.Util.GetPlayerByMapPos(0);
                if (player != null)
                    return player.EatSkullDisabled;
            }
            else if (statName == StatManager.SUMMONS)
            {
                UnitOwner player = ScriptCommands.Util.GetPlayerByMapPos(0);
                if (player != null)
                    return player.TertiaryInputDisabled;
            }
            else if(statName == StatManager.SUMMON_STEALS || statName == StatManager.GENERAL_KILLS)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// PICKUP_SKULL and HAUNT use the same position-0 player flags as DEMONS and SUMMONS. HEAL
        /// is hidden on campaign maps 0 through 4.
        /// </summary>
        private bool IsStatDisabled(UnitAction.Types actionType)
        {
            if (actionType == UnitAction.Types.PICKUP_SKULL)
            {
                UnitOwner player = ScriptCommands.Util.GetPlayerByMapPos(0);
                if (player != null)
                    return player.EatSkullDisabled;
            }
            else if (actionType == UnitAction.Types.HAUNT)
            {
                UnitOwner player = ScriptCommands.Util.GetPlayerByMapPos(0);
                if (player != null)
                    return player.TertiaryInputDisabled;
            }
            else if (actionType == UnitAction.Types.HEAL)
            {
                int mapIndex = ScreenWorldMap.CurrentMapIndex;
                if (ScreenPlayLevel.InCampaignMode && mapIndex >= 0 && mapIndex < 5)
                    return true;
            }

            return false;
        }

        #endregion // Public methods and functions
    }
}
