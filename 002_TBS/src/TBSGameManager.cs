using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Messaging;
using AngelXNA.UI;

using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// The game's screen manager: owns every screen of the game under the name it is moved to,
    /// the look shared by the dialogs, the content slots, and saving/loading of games.
    /// </summary>
    public class TBSGameManager : TBSNetGameManager
    {
        #region Dialog and front end style

        public static Color DlgText_Normal = new Color(196, 196, 196, 255);
        public static Color DlgText_Selected = Color.White;
        public static Color DlgText_Disabled = new Color(116, 116, 116, 255);
        public static Color DlgDrpShdw_Normal = new Color(0, 0, 0, 160);
        public static Color DlgDrpShdw_Highlight = new Color(0, 0, 0, 255);

        public static int DlgLineSpace = 40;

        // Front-end menus dock to the bottom right corner (TBSScreenMenu), so they start up and left of it.
        public static int FEMenuStartX = -320;
        public static int FEMenuStartY = -460;
        public static int FELineSpace = 55;
        public static TextActor.Alignment FELabelAlign = TextActor.Alignment.Center;

        /// <summary>
        /// Horizontal and vertical scale of a highlighted text over its bounce (seconds to scale).
        /// </summary>
        public static Curve UITextBounceCurveX = CreateBounceCurve();
        public static Curve UITextBounceCurveY = CreateBounceCurve();

        private static Curve CreateBounceCurve()
        {
            Curve c = new Curve();
            c.Keys.Add(new CurveKey(0.0f, 1.0f));
            c.Keys.Add(new CurveKey(0.1f, 1.15f));
            c.Keys.Add(new CurveKey(0.2f, 0.95f));
            c.Keys.Add(new CurveKey(0.3f, 1.0f));
            c.ComputeTangents(CurveTangent.Smooth);
            return c;
        }

        #endregion

        #region Content slots

        /// <summary>
        /// Slot 0 holds content kept for the whole run; 3 the publisher logo.
        /// </summary>
        public const int LevelContentSlot = 1;
        public const int CutsceneContentSlot = 2;

        #endregion

        #region Save slots

        /// <summary>
        /// Slot 0 is the auto save, 1 to 4 the player's saves, 5 the checkpoint.
        /// </summary>
        public const int AUTOSAVE_SLOT = 0;
        public const int CHECKPOINT_SLOT = 5;
        public const int NUM_SAVE_SLOTS = 6;

        public enum SiteTypes
        {
            /// <summary>
            /// Campaign battles are saved with the slots of a two-army game.
            /// </summary>
            LoadGame = 2
        }

        public class SaveGameData
        {
            public bool m_bValid;
            public DateTime m_date;
            public string m_desc;
            /// <summary>
            /// The save file, handed to LoadGame.
            /// </summary>
            public string m_map;
        }

        #endregion

        /// <summary>
        /// Session id of an async game the game was started for; the game list opens it.
        /// </summary>
        public string AsyncLaunchSessionId { get; set; }

        /// <summary>
        /// True while the game resumes after the host dropped it.
        /// </summary>
        public bool LoadingFromTombstone { get; set; }

        /// <summary>
        /// Every screen of the game, under the name it is moved to.
        /// </summary>
        public static readonly List<KeyValuePair<string, Func<Screen>>> ScreenFactories = new List<KeyValuePair<string, Func<Screen>>>
        {
            Entry("PublisherLogo", () => new PublisherLogo()),
            Entry("ScreenLogo", () => new ScreenLogo()),
            Entry("StartMenu", () => new ScreenStart()),
            Entry("SinglePlayerSelect", () => new ScreenSinglePlayerSelect()),
            Entry("WorldMap", () => new ScreenWorldMap()),
            Entry("PlayMap", () => new ScreenPlayLevel()),
            Entry("CutsceneIntro", () => new ScreenCutsceneIntro()),
            Entry("CutsceneEnding", () => new ScreenCutsceneEnding()),
            Entry("MultiplayerSelect", () => new ScreenMultiplayerSelect()),
            Entry("MPMatchSelect", () => new ScreenMPMatchSelect()),
            Entry("LocalCreateGame", () => new ScreenLocalCreateGame()),
            Entry("LocalArmySelect", () => new ScreenArmySelect()),
            Entry("NetSelect", () => new ScreenNetSelect()),
            Entry("NetCreateGame", () => new ScreenNetCreateGame()),
            Entry("NetJoinGame", () => new ScreenNetJoinGame()),
            Entry("NetQuickJoin", () => new ScreenNetQuickJoin()),
            Entry("NetChangeOptions", () => new ScreenNetChangeOptions()),
            Entry("NetArmySelect", () => new ScreenNetArmySelect()),
            Entry("AsyncGameList", () => new ScreenAsyncGameList()),
            Entry("AsyncCreateGame", () => new ScreenAsyncCreateGame()),
            Entry("AsyncArmySelect", () => new ScreenAsyncArmySelect()),
            Entry("ProfileOverview", () => new ScreenProfileOverview()),
            Entry("HelpAndOptions", () => new ScreenHelpAndOptions()),
            Entry("Settings", () => new ScreenSettings()),
        };

        private static KeyValuePair<string, Func<Screen>> Entry(string name, Func<Screen> create)
        {
            return new KeyValuePair<string, Func<Screen>>(name, create);
        }

        public TBSGameManager()
        {
            SavePath = "SaveGames";

            // The screens built below reach the game manager through World.
            World.Instance.GameManager = this;
            foreach (KeyValuePair<string, Func<Screen>> entry in ScreenFactories)
            {
                AddScreen(entry.Key, entry.Value());
            }

            // Screens are also reached by broadcasting their name; "Quit" ends the game.
            Switchboard.Instance.Subscribe("StartMenu", this);
            Switchboard.Instance.Subscribe("AsyncGameList", this);
            Switchboard.Instance.Subscribe("Quit", this);

            RequestSaveDevice();

            // The game opens on the publisher logo, which goes on to the game's logo.
            MoveTo("PublisherLogo");
        }

        protected void AddScreen(string name, Screen screen)
        {
            screen.Name = name;
            m_screens.Add(screen);
        }

        public override void ReceiveMessage(Message message)
        {
            if (message.Name == "Quit")
            {
                Exit();
                World.Instance.Game.Exit();
                return;
            }
            if (GetScreen(message.Name) != null)
            {
                MoveTo(message.Name);
                return;
            }
            base.ReceiveMessage(message);
        }

        public override void MoveToMainScreen()
        {
            MoveTo("StartMenu");
        }

        #region Loading

        public static void SetLoadingText()
        {
            LoadingDisplay.Instance.LoadingText = AllResources.UI_LOADING;
            LoadingDisplay.Instance.ContinueText = GetContinueInputString();
        }

        /// <summary>
        /// The prompt shown once a load is done; this edition is played by touch.
        /// </summary>
        public static string GetContinueInputString()
        {
            return AllResources.UI_LOAD_CONTINUE_TOUCH;
        }

        /// <summary>
        /// Starts a map from the game's content.
        /// </summary>
        public static void LoadMap(string mapName)
        {
            ScreenPlayLevel.MapFileName = mapName;
            World.Instance.GameManager.MoveTo("PlayMap");
        }

        /// <summary>
        /// Starts a saved game from the save device.
        /// </summary>
        public static void LoadGame(string fileName, bool bAutoSave)
        {
            ScreenPlayLevel.MapFileName = fileName;
            ScreenPlayLevel.IsSaveGame = true;
            ScreenPlayLevel.IsAutoSave = bAutoSave;
            World.Instance.GameManager.MoveTo("PlayMap");
        }

        /// <summary>
        /// Starts a saved game from the cloud copy, the save device being the fall back.
        /// </summary>
        public static void LoadGameFromCloud(string fileName, bool bAutoSave)
        {
            ScreenPlayLevel.MapFileName = fileName;
            ScreenPlayLevel.IsSaveGame = true;
            ScreenPlayLevel.TryCloudSave = true;
            ScreenPlayLevel.IsAutoSave = bAutoSave;
            World.Instance.GameManager.MoveTo("PlayMap");
        }

        #endregion

        #region Saving

        public static ISaveDevice GetSaveDevice()
        {
            GameManager gm = World.Instance.GameManager;
            if (gm == null)
                return null;
            if (gm.SaveDevice == null)
                gm.RequestSaveDevice();
            return gm.SaveDevice;
        }

        public void ReselectSaveDevice()
        {
            RequestPlayerSaveDevice(PlayerIndex.One, true);
        }

        public void ForcePlayerSaveDeviceDisconnect()
        {
            m_saveDevice = null;
            for (int i = 0; i < m_playerSaveDevices.Length; ++i)
                m_playerSaveDevices[i] = null;
        }

        protected override void OnSaveDeviceConnected(object sender, EventArgs e)
        {
            base.OnSaveDeviceConnected(sender, e);
            TBSOptionsLocalDevice.Load();
            TBSOptionsCampaign.Load();
            TBSOptionsMultiplayer.Load();
        }

        /// <summary>
        /// File of a save slot: campaign saves, and versus saves per number of armies.
        /// </summary>
        public string GetSaveFileName(bool bCampaign, int numArmies, int slot)
        {
            if (bCampaign)
                return string.Format(CultureInfo.InvariantCulture, "campaign_{0}.sav", slot);
            return string.Format(CultureInfo.InvariantCulture, "versus{0}_{1}.sav", numArmies, slot);
        }

        public string GetAsyncSaveFileName(string sessionId, ulong xuid)
        {
            return string.Format(CultureInfo.InvariantCulture, "async_{0}_{1}.sav", sessionId, xuid);
        }

        public bool HasSaveGame(bool bCampaign, int numArmies, int slot)
        {
            ISaveDevice device = GetSaveDevice();
            return device != null && device.FileExists(SavePath, GetSaveFileName(bCampaign, numArmies, slot));
        }

        public SaveGameData[] GetSaveGameData(bool bCampaign, SiteTypes site)
        {
            return GetSaveGameData(bCampaign, (int)site);
        }

        /// <summary>
        /// One entry per slot; a slot is valid when its file is on the save device.
        /// </summary>
        public SaveGameData[] GetSaveGameData(bool bCampaign, int numArmies)
        {
            ISaveDevice device = GetSaveDevice();
            SaveGameData[] data = new SaveGameData[NUM_SAVE_SLOTS];
            for (int slot = 0; slot < NUM_SAVE_SLOTS; ++slot)
            {
                SaveGameData d = new SaveGameData();
                d.m_map = GetSaveFileName(bCampaign, numArmies, slot);
                d.m_bValid = device != null && device.FileExists(SavePath, d.m_map);
                if (bCampaign)
                {
                    d.m_desc = TBSOptionsCampaign.Instance.GetSaveDescription(slot);
                    d.m_date = TBSOptionsCampaign.Instance.GetSaveDate(slot);
                }
                else
                {
                    d.m_desc = TBSOptionsMultiplayer.Instance.GetSaveDescription(numArmies, slot);
                    d.m_date = TBSOptionsMultiplayer.Instance.GetSaveDate(numArmies, slot);
                }
                data[slot] = d;
            }
            return data;
        }

        /// <summary>
        /// Saves the game being played into a slot. False when it could not be saved (no room
        /// on the save device).
        /// </summary>
        public bool SaveGame(bool bCampaign, int numArmies, int slot, string description, bool bShowSaveIcon)
        {
            ScreenPlayLevel playLevel = GetScreen("PlayMap") as ScreenPlayLevel;
            if (playLevel == null)
                return false;

            string fileName = GetSaveFileName(bCampaign, numArmies, slot);
            ScreenPlayLevel.IsAutoSave = (slot == AUTOSAVE_SLOT);
            if (!playLevel.SaveAPTFile(fileName, 0, bShowSaveIcon))
                return false;

            if (bCampaign)
            {
                TBSOptionsCampaign.Instance.SetSaveDescription(slot, description, DateTime.Now);
                TBSOptionsCampaign.Save();
            }
            else
            {
                TBSOptionsMultiplayer.Instance.SetSaveDescription(numArmies, slot, description, DateTime.Now);
                TBSOptionsMultiplayer.Save();
            }
            return true;
        }

        #endregion

        #region Rendering and language

        public static RenderTarget2D CreateRenderTargetScreenRatio(GraphicsDevice device, int numLevels, int screenRatio)
        {
            return CreateRenderTargetScreenRatio(device, numLevels, screenRatio, DepthFormat.None);
        }

        /// <summary>
        /// A render target the size of the back buffer divided by screenRatio.
        /// </summary>
        public static RenderTarget2D CreateRenderTargetScreenRatio(GraphicsDevice device, int numLevels, int screenRatio, DepthFormat depthFormat)
        {
            PresentationParameters pp = device.PresentationParameters;
            int ratio = Math.Max(1, screenRatio);
            return new RenderTarget2D(device, Math.Max(1, pp.BackBufferWidth / ratio), Math.Max(1, pp.BackBufferHeight / ratio),
                numLevels > 1, pp.BackBufferFormat, depthFormat, 0, RenderTargetUsage.PreserveContents);
        }

        /// <summary>
        /// Chinese, Japanese and Korean text keeps its line spacing and font size.
        /// </summary>
        public bool IsAsianLanguage()
        {
            return IsAsianLanguageCode(GetLanguageCode());
        }

        public static bool IsAsianLanguageCode(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
                return false;
            string lang = languageCode.Split('-')[0].ToLowerInvariant();
            return lang == "ja" || lang == "ko" || lang == "zh";
        }

        public static string GetLanguageCode()
        {
            string code = TBSOptionsLocalDevice.Instance.LanguageCodeOverride;
            if (string.IsNullOrEmpty(code))
                code = CultureInfo.CurrentUICulture.Name;
            return code;
        }

        public static bool AllowRoundTitlePlayerFontScaling()
        {
            return !IsAsianLanguageCode(GetLanguageCode());
        }

        #endregion
    }
}
