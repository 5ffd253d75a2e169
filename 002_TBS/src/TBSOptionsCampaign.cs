using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Net;

using TBS.UI.Util;

namespace TBS
{
    /// <summary>
    /// The player's profile: campaign progress, game settings, key bindings, experience and
    /// emblems, and the descriptions of the campaign save slots.
    /// </summary>
    public class TBSOptionsCampaign
    {
        public const string FILE_NAME = "options_campaign.xml";
        public const string CLOUD_FILE_NAME = "profile.xml";
        public const int NUM_CAMPAIGN_LEVELS = 24;

        public enum DifficultyType
        {
            Casual = 0,
            Easy,
            Normal,
            Hard
        }

        public enum AISpeedType
        {
            Regular = 0,
            Fast
        }

        /// <summary>
        /// Values follow the settings selector: no auto advance, slow, medium, fast.
        /// </summary>
        public enum AutoAdvanceText
        {
            NoAdvance = 0,
            Slow,
            Medium,
            Fast
        }

        public enum VibrationType
        {
            Off = 0,
            On
        }

        /// <summary>
        /// Best results of one campaign level. Negative bests mean the level was never won at
        /// that difficulty.
        /// </summary>
        public class CampaignLevelData
        {
            public bool m_bUnlocked;
            public int m_bestRounds = -1;
            public int m_bestRoundsCasual = -1;
            public float m_bestTime = -1.0f;
            public float m_bestTimeCasual = -1.0f;
            public bool[] m_goldSkulls = new bool[3];
        }

        /// <summary>
        /// Monk archetypes that took part in a campaign level, carried to the next level.
        /// </summary>
        public class LevelProgress
        {
            public string m_mapName;
            public List<string> m_monks = new List<string>();
        }

        private static TBSOptionsCampaign s_instance;

        public static TBSOptionsCampaign Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new TBSOptionsCampaign();
                return s_instance;
            }
            set { s_instance = value; }
        }

        public CampaignLevelData[] CampaignData;

        public DifficultyType Difficulty = DifficultyType.Normal;
        public AISpeedType AISpeed = AISpeedType.Regular;
        public AutoAdvanceText AdvanceText = AutoAdvanceText.Medium;
        public VibrationType Vibration = VibrationType.On;
        public bool CampaignTimerEnabled;
        public float MusicVolume = 1.0f;
        public float SFXVolume = 1.0f;
        public int EmailNotifications;
        public DialogLeaderboards.LeaderboardType DefaultLeaderboard = DialogLeaderboards.LeaderboardType.COMPLETION;

        public Keys Key_Up = Keys.W;
        public Keys Key_Down = Keys.S;
        public Keys Key_Left = Keys.A;
        public Keys Key_Right = Keys.D;
        public Keys Key_Attack = Keys.Space;
        public Keys Key_Use = Keys.E;
        public Keys Key_Order = Keys.Q;
        public Keys Key_Cancel = Keys.Escape;
        public Keys Key_EndTurn = Keys.Enter;
        public Keys Key_PlayerInfo = Keys.Tab;
        public Keys Key_ChangeUnits = Keys.LeftShift;
        public Keys Key_AsyncChat = Keys.C;

        public bool HasBeenToldAboutCasual;
        public bool HasBeenToldAboutMultiplayer;
        public bool PlayerAttainedDemon;
        public bool PlayerThornOffenseTip;
        public bool PlayerThornDefenseTip;
        /// <summary>
        /// Wins minus losses of campaign battles since the last win; a win sets it back to 0.
        /// </summary>
        public int PlayerWinBalance;
        /// <summary>
        /// True once a campaign battle was played on casual.
        /// </summary>
        public bool PlayedOnCasual;

        public string ParseLastUserName;
        /// <summary>
        /// Progress made while signed out of the async server, not yet in a profile there.
        /// </summary>
        public bool ParseDisconnectedProgress;
        public DateTime LastAsyncMatchStart = DateTime.MinValue;

        public uint m_experience;
        public uint m_prestigeCount;
        public float m_fusePercent;
        public DateTime m_lastFirstWinOfTheDayTime = DateTime.MinValue;

        public EmblemUtility.EmblemData Emblems = new EmblemUtility.EmblemData();
        public EmblemUtility.EmblemsEquipped EquippedEmblems = new EmblemUtility.EmblemsEquipped();

        public string[] SaveDescriptions = new string[TBSGameManager.NUM_SAVE_SLOTS];
        public DateTime[] SaveDates = new DateTime[TBSGameManager.NUM_SAVE_SLOTS];

        public List<LevelProgress> Progress = new List<LevelProgress>();

        private List<string> m_curProgressMonks = new List<string>();

        public TBSOptionsCampaign()
        {
            ResetCampaignLevels();
        }

        /// <summary>
        /// Locks every level and forgets all bests.
        /// </summary>
        public void ResetCampaignLevels()
        {
            CampaignData = new CampaignLevelData[NUM_CAMPAIGN_LEVELS];
            for (int i = 0; i < CampaignData.Length; ++i)
                CampaignData[i] = new CampaignLevelData();
            Progress.Clear();
        }

        public void ResetProfileExperience()
        {
            m_experience = 0;
            m_prestigeCount = 0;
            m_fusePercent = 0;
            m_lastFirstWinOfTheDayTime = DateTime.MinValue;
            Emblems = new EmblemUtility.EmblemData();
            EquippedEmblems = new EmblemUtility.EmblemsEquipped();
        }

        /// <summary>
        /// The speed the player chose.
        /// </summary>
        public AISpeedType GetRealAISpeed()
        {
            return AISpeed;
        }

        /// <summary>
        /// Notes a battle played on casual; true when that changed the profile.
        /// </summary>
        public bool UpdateCasualDifficultyFlags()
        {
            if (Difficulty == DifficultyType.Casual && !PlayedOnCasual)
            {
                PlayedOnCasual = true;
                return true;
            }
            return false;
        }

        #region Save slots

        public string GetSaveDescription(int slot)
        {
            if (slot < 0 || slot >= SaveDescriptions.Length)
                return null;
            return SaveDescriptions[slot];
        }

        public DateTime GetSaveDate(int slot)
        {
            if (slot < 0 || slot >= SaveDates.Length)
                return DateTime.MinValue;
            return SaveDates[slot];
        }

        public void SetSaveDescription(int slot, string description, DateTime date)
        {
            if (slot < 0 || slot >= SaveDescriptions.Length)
                return;
            SaveDescriptions[slot] = description;
            SaveDates[slot] = date;
        }

        #endregion

        #region Level progress

        /// <summary>
        /// A monk of the player entered the battle.
        /// </summary>
        public void SpawnProgressMonk(Unit u)
        {
            if (u == null || u.GetArchetype() == null)
                return;
            m_curProgressMonks.Add(u.GetArchetype().GetType().Name);
        }

        /// <summary>
        /// Stores the monks of the finished level under its name.
        /// </summary>
        public void SaveProgress(string mapName, UnitOwner player)
        {
            LevelProgress p = FindProgress(mapName);
            if (p == null)
            {
                p = new LevelProgress();
                p.m_mapName = mapName;
                Progress.Add(p);
            }
            p.m_monks = new List<string>(m_curProgressMonks);
        }

        /// <summary>
        /// Starts a level with the monks stored for it.
        /// </summary>
        public void LoadProgress(string mapName, UnitOwner player)
        {
            LevelProgress p = FindProgress(mapName);
            m_curProgressMonks = (p != null) ? new List<string>(p.m_monks) : new List<string>();
        }

        private LevelProgress FindProgress(string mapName)
        {
            for (int i = 0; i < Progress.Count; ++i)
            {
                if (string.Equals(Progress[i].m_mapName, mapName, StringComparison.OrdinalIgnoreCase))
                    return Progress[i];
            }
            return null;
        }

        #endregion

        #region Storage

        public static void Save()
        {
            TBSOptionsStorage.Save(FILE_NAME, Instance);
        }

        public static void Load()
        {
            TBSOptionsCampaign loaded = TBSOptionsStorage.Load<TBSOptionsCampaign>(FILE_NAME);
            if (loaded != null)
                s_instance = loaded;
        }

        /// <summary>
        /// The save device was replaced: the profile is written to the new one.
        /// </summary>
        public static void SaveToNewDevice()
        {
            Save();
        }

        /// <summary>
        /// A trial keeps its profile in the cloud only.
        /// </summary>
        public static void SaveCloudTrial()
        {
            ISaveDevice cloud = World.Instance.GameManager.CloudSaveDevice as ISaveDevice;
            if (cloud == null || !cloud.IsReady)
                return;
            TBSOptionsCampaign options = Instance;
            cloud.Save(World.Instance.GameManager.SavePath, CLOUD_FILE_NAME, delegate(System.IO.Stream stream, object userData)
            {
                TBSOptionsStorage.Write(stream, options);
            }, null);
        }

        /// <summary>
        /// Takes the profile stored in the cloud for the signed in user.
        /// </summary>
        public static void LoadCloud()
        {
            ISaveDevice cloud = World.Instance.GameManager.CloudSaveDevice as ISaveDevice;
            if (cloud == null || !cloud.IsReady)
                return;
            cloud.Load(World.Instance.GameManager.SavePath, CLOUD_FILE_NAME, delegate(System.IO.Stream stream, object userData)
            {
                if (stream == null || stream.Length == 0)
                    return;
                try
                {
                    TBSOptionsCampaign loaded = TBSOptionsStorage.Read<TBSOptionsCampaign>(stream);
                    if (loaded != null)
                        s_instance = loaded;
                }
                catch (InvalidOperationException)
                {
                }
            }, null);
        }

        /// <summary>
        /// Sends experience, prestige, equipped emblems and mail settings to the async server.
        /// </summary>
        public void SaveUserProfileToParse()
        {
            NetAsyncGameManager mgr = World.Instance.GameManager as NetAsyncGameManager;
            if (mgr == null || !NetAsyncGameManager.IsParseSignedIn())
            {
                ParseDisconnectedProgress = true;
                return;
            }

            NetAsyncGameManager.UserProfileData data = new NetAsyncGameManager.UserProfileData(null);
            EmblemUtility.EmblemEquipped[] equipped = EquippedEmblems.Emblems;
            if (equipped.Length > 0) { data.EmblemIndex1 = equipped[0].EmblemIndex; data.EmblemRank1 = (int)equipped[0].EmblemRank; }
            if (equipped.Length > 1) { data.EmblemIndex2 = equipped[1].EmblemIndex; data.EmblemRank2 = (int)equipped[1].EmblemRank; }
            if (equipped.Length > 2) { data.EmblemIndex3 = equipped[2].EmblemIndex; data.EmblemRank3 = (int)equipped[2].EmblemRank; }
            data.XP = (int)m_experience;
            data.Prestige = (int)m_prestigeCount;
            data.EmailNotifications = EmailNotifications;
            data.EmailLang = TBSGameManager.GetLanguageCode().Split('-')[0];
            mgr.UpdateUserProfile(data);
            ParseDisconnectedProgress = false;
        }

        #endregion
    }
}
