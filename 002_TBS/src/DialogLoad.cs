/*
 * Provides three dialogs for saved games: a load menu that lists an autosave and four numbered
 * slots, a confirmation shown before loading, and a confirmation shown before deleting. Each
 * dialog is a single instance, created on first use and reused. Create overwrites its per-use
 * fields, and Start and Stop attach and detach a handler that closes the dialog when the save
 * device disconnects. The load menu reads local slot data in Start and marks campaign slots for a
 * cloud check. OnGetFiles later fills the shared static state arrays and enables slots that have
 * cloud files. Choosing a slot either loads at once or opens the load confirmation, which closes
 * the menu through LoadConfirmed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System;
using System.Linq;

using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

namespace TBS
{
    /// <summary>
    /// Asks before loading a chosen save. On confirm it loads from the cloud or from local storage,
    /// puts the player list into load-game state, and then closes the load menu.
    /// </summary>
    public class DialogLoadGameConfirm : DialogConfirm
    {
        /// <summary>
        /// The one shared instance; each call to Create reuses it, so the fields of the previous
        /// use are overwritten.
        /// </summary>
        private static DialogLoadGameConfirm s_instance;

        private TBSPlayer m_player;
        private string m_fileName;
        /// <summary>
        /// Passed to the load call unchanged; the load menu sets it true only for slot 0, the
        /// autosave.
        /// </summary>
        private bool m_bAutoSave;
        /// <summary>
        /// Chooses LoadGameFromCloud instead of LoadGame in OnConfirm.
        /// </summary>
        private bool m_bTryCloud;

        /// <summary>
        /// Kept only between Start and Stop, so that Stop can remove the disconnect handler it
        /// added.
        /// </summary>
        private AngelXNA.Infrastructure.Storage.ISaveDevice m_saveDev;

        /// <summary>
        /// Builds the dialog on the first call, then sets all four fields on every call, so no
        /// value from an earlier use survives.
        /// </summary>
        public static DialogLoadGameConfirm Create(TBSPlayer player, string fileName, bool bAutoSave, bool bTryCloud)
        {
            if (s_instance == null)
            {
                s_instance = new DialogLoadGameConfirm();
            }

            s_instance.m_player = player;
            s_instance.m_fileName = fileName;
            s_instance.m_bAutoSave = bAutoSave;
            s_instance.m_bTryCloud = bTryCloud;       
            
            return s_instance;
        }

        /// <summary>
        /// Private, so instances come only from Create. The base receives the prompt text and the
        /// confirm and cancel labels as resource strings.
        /// </summary>
        private DialogLoadGameConfirm() :
            base(
                TBS.Properties.AllResources.DLG_LOADCONFIRM, 
                TBS.Properties.AllResources.DLG_CONFIRM, 
                TBS.Properties.AllResources.DLG_CANCEL)
        {
            SetBackground("UI\\dialogue_confirm", 65, 65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;

            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;            

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
        }


        #region Public Methods

        /// <summary>
        /// Binds the dialog to the player's controller so that only that pad drives it. With a null
        /// player, PlayerIndex is not assigned here.
        /// </summary>
        public override void Start()
        {
            base.Start();           
            
            if (m_player != null)
            {
                PlayerIndex = (PlayerIndex)m_player.ControllerIndex;
            }

            // Only the concrete SaveDevice type raises DeviceDisconnected. Any other device is
            // dropped to null so that Stop has nothing to unhook.
            m_saveDev = TBSGameManager.GetSaveDevice();

            if (m_saveDev is AngelXNA.Infrastructure.Storage.SaveDevice)
            {
                ((AngelXNA.Infrastructure.Storage.SaveDevice)m_saveDev).DeviceDisconnected += OnSaveDeviceDisconnected;
            }
            else
            {
                m_saveDev = null;
            }
        }

        /// <summary>
        /// Removing the handler matters because the same instance runs Start again on its next use;
        /// without this, handlers would pile up and fire once per earlier opening.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            if (m_saveDev is AngelXNA.Infrastructure.Storage.SaveDevice)
            {
                ((AngelXNA.Infrastructure.Storage.SaveDevice)m_saveDev).DeviceDisconnected -= OnSaveDeviceDisconnected;
            }

            m_saveDev = null;
        }
        #endregion

        #region Dialogue Implementation
        /// <summary>
        /// The order matters: the game is loaded first, then the player list enters load-game
        /// state, and only then is the load menu closed.
        /// </summary>
        protected override void OnConfirm()
        {
            if (m_bTryCloud)
            {
                TBSGameManager.LoadGameFromCloud(m_fileName, m_bAutoSave);                
            }
            else
            {
                TBSGameManager.LoadGame(m_fileName, m_bAutoSave);                
            }
            
            // The game enters paused only for a local game outside campaign mode; a campaign,
            // async or network game gives false.
            bool bEnterPaused = (!ScreenPlayLevel.InCampaignMode && !ScreenPlayLevel.IsAsyncGame && !AngelXNA.Infrastructure.World.Instance.IsNetGame);
            TBSPlayerList.Instance.EnterLoadGame(bEnterPaused);            
           
            DialogLoadMenu.LoadConfirmed();            
        }

        /// <summary>
        /// Setting m_bDone closes the dialog when storage goes away during the confirmation.
        /// </summary>
        private void OnSaveDeviceDisconnected(object sender, EventArgs e)
        {
            m_saveDev = null;
            m_bDone = true;
        }
        #endregion
    }

    /// <summary>
    /// Asks before deleting a save. On confirm it deletes the file from the local device and from
    /// the cloud, then tells the delete menu.
    /// </summary>
    public class DialogDeleteGameConfirm : DialogConfirm
    {
        /// <summary>
        /// One shared instance, reused by every call to Create.
        /// </summary>
        private static DialogDeleteGameConfirm s_instance;

        private TBSPlayer m_player;
        private string m_fileName;
        private bool m_bAutoSave;

        private AngelXNA.Infrastructure.Storage.ISaveDevice m_saveDev;

        /// <summary>
        /// Creates the instance on the first call; each call then overwrites the player, the file
        /// name and the autosave flag.
        /// </summary>
        public static DialogDeleteGameConfirm Create(TBSPlayer player, string fileName, bool bAutoSave)
        {
            if (s_instance == null)
            {
                s_instance = new DialogDeleteGameConfirm();
            }

            s_instance.m_player = player;
            s_instance.m_fileName = fileName;
            s_instance.m_bAutoSave = bAutoSave;
            
            return s_instance;
        }

        /// <summary>
        /// Private constructor that uses the are-you-sure prompt with the confirm and cancel
        /// labels; the styling is the same as the load confirmation.
        /// </summary>
        private DialogDeleteGameConfirm() :
            base(
                TBS.Properties.AllResources.DLG_AREYOUSURE,
                TBS.Properties.AllResources.DLG_CONFIRM,
                TBS.Properties.AllResources.DLG_CANCEL)
        {
            SetBackground("UI\\dialogue_confirm", 65, 65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;

            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
        }


        #region Public Methods

        /// <summary>
        /// Binds the dialog to the player's controller and attaches the disconnect handler only
        /// when the device is the concrete SaveDevice.
        /// </summary>
        public override void Start()
        {
            base.Start();

            if (m_player != null)
            {
                PlayerIndex = (PlayerIndex)m_player.ControllerIndex;
            }

            m_saveDev = TBSGameManager.GetSaveDevice();

            if (m_saveDev is AngelXNA.Infrastructure.Storage.SaveDevice)
            {
                ((AngelXNA.Infrastructure.Storage.SaveDevice)m_saveDev).DeviceDisconnected += OnSaveDeviceDisconnected;
            }
            else
            {
                m_saveDev = null;
            }
        }

        /// <summary>
        /// Detaches the handler so the reused instance does not subscribe twice on its next Start.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            if (m_saveDev is AngelXNA.Infrastructure.Storage.SaveDevice)
            {
                ((AngelXNA.Infrastructure.Storage.SaveDevice)m_saveDev).DeviceDisconnected -= OnSaveDeviceDisconnected;
            }

            m_saveDev = null;
        }
        #endregion

        #region Dialogue Implementation
        /// <summary>
        /// Any exception from either delete is discarded, so DeleteConfirmed always runs.
        /// </summary>
        protected override void OnConfirm()
        {
            try
            {
                // Asks for the device again instead of using m_saveDev, so the local delete does
                // not depend on the SaveDevice type check in Start.
                AngelXNA.Infrastructure.Storage.ISaveDevice syncSave = TBSGameManager.GetSaveDevice();
                if(syncSave != null)
                    syncSave.Delete(World.Instance.GameManager.SavePath, m_fileName);

                // The cloud delete is started only when the cloud device exists and is ready; the
                // null callback means nothing waits for it to finish.
                if ((World.Instance.GameManager.CloudSaveDevice != null) && (World.Instance.GameManager.CloudSaveDevice.IsReady))
                    World.Instance.GameManager.CloudSaveDevice.DeleteAsync(World.Instance.GameManager.SavePath, m_fileName, null);
            }
	        catch
	        {
	        }

            DialogDeleteMenu.DeleteConfirmed();         
        }

        /// <summary>
        /// Closes the dialog if the storage device disconnects while it is shown.
        /// </summary>
        private void OnSaveDeviceDisconnected(object sender, EventArgs e)
        {
            m_saveDev = null;
            m_bDone = true;
        }
        #endregion
    }

    /// <summary>
    /// Menu of saved games for the current mode: item 0 is the autosave, items 1 to 4 are slots and
    /// item 5 is Back. Local slot data is merged with cloud file state to decide which items can be
    /// chosen.
    /// </summary>
    public class DialogLoadMenu : DialogMenuList
    {
        /// <summary>
        /// Number of save entries, the autosave plus four slots. Menu indices 0 to 4 are saves, and
        /// Back sits at index 5.
        /// </summary>
        const int NUM_SAVES = 5;

        private static DialogLoadMenu s_instance;
        private AngelXNA.Infrastructure.Storage.ISaveDevice m_saveDev;

        /// <summary>
        /// Filled in Start from the game manager. It can hold more than NUM_SAVES entries; in
        /// campaign mode the entry at index NUM_SAVES lines up with the Back item.
        /// </summary>
        private TBSGameManager.SaveGameData[] m_saveSlots;
        /// <summary>
        /// File name for each save index. An empty string means no local file, which OnSelected
        /// checks.
        /// </summary>
        private string[] m_slotFiles = new string[NUM_SAVES];
      
        /// <summary>
        /// Refreshes the title, because the mode or army count may have changed since the last use.
        /// It also clears the text of the five save items, which Start fills again; the Back item
        /// is left alone.
        /// </summary>
        public static AngelXNA.UI.Dialog Create(PlayerIndex pi)
        {
            if (s_instance == null)
            {
                s_instance = new DialogLoadMenu();
            }
            s_instance.PlayerIndex = pi;
            
            s_instance.m_title.Clear();
            s_instance.m_title.AddText(GetTitle());

            for (int i = 0; i < s_instance.m_menuItems.Count && i < NUM_SAVES; i++)
            {
                s_instance.m_menuItems[i].Clear();
            }

            return s_instance;
        }

        protected DialogLoadMenu()
        {
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            TextColor_Disabled = TBSGameManager.DlgText_Disabled;

            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            
            ClientDock = UIWidget.ClientDockType.MiddleCenter;
            // Offsets for the default resolution. In high-res mode x becomes -250 * 2 = -500, y
            // becomes -110 * 3 = -330, and the title gap grows to 120.
            int xOffset = -290;
            int yOffset = -110;
            int dyOffset = 80;
            if (skullsoftheshogun.droid.MainActivity.HighRes)
            {
                xOffset = -250;
                xOffset *= 2; yOffset *= 3;
                dyOffset = 120;
            }
            // Line spacing between rows: save row i is placed at yOffset + titleScale * i, and
            // Back at row 5.
            int titleScale = TBSGameManager.DlgLineSpace;


			// 0. Autosave
			AddTitle(0, yOffset - dyOffset, GetTitle(), "IGMenuTitle");            
            // Items are added in index order and all save items start disabled with placeholder
            // text; Start replaces the text and enables the valid ones.
            AddMenuItemDisabled(xOffset, yOffset, TBS.Properties.AllResources.DLG_LOAD_AUTOSAVEDESC, "ShowcardGothicUIBig");
            
            // 1-4. Load Slots
			AddMenuItemDisabled(xOffset, yOffset + titleScale, "1. " + TBS.Properties.AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");
            AddMenuItemDisabled(xOffset, yOffset + titleScale * 2, "2. " + TBS.Properties.AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");
            AddMenuItemDisabled(xOffset, yOffset + titleScale * 3, "3. " + TBS.Properties.AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");
            AddMenuItemDisabled(xOffset, yOffset + titleScale * 4, "4. " + TBS.Properties.AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");

            // 5. Back
            AddMenuItem(0, yOffset + titleScale * 5, TBS.Properties.AllResources.DLG_BACK, "ShowcardGothicUIBig");

            // left-justify all menu items except back
            for (int mi = 0; mi < m_menuItems.Count-1; mi++) 
            {
                // The loop stops at Count - 1 so the last item, Back, keeps its own alignment.
                m_menuItems[mi].HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            }
                        
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            // The background margins are doubled in high-res mode to match the larger layout.
            if (skullsoftheshogun.droid.MainActivity.HighRes)
                SetBackground("UI\\pause_menu", 140, 120);
            else
                SetBackground("UI\\pause_menu", 70, 60);
        }

        /// <summary>
        /// Picks the title by mode: campaign gets its own title; otherwise 4 armies and 3 armies
        /// get their own titles, and any other count gets the two-player title.
        /// </summary>
        private static string GetTitle()
        {
            string title = "";
            if (ScreenPlayLevel.InCampaignMode)
            {
                title = TBS.Properties.AllResources.DLG_LOAD_CAMPAIGN;
            }
            else
            {
                if (ScreenPlayLevel.NumArmies == 4)
                {
                    title = TBS.Properties.AllResources.DLG_LOAD_MP4;
                }
                else if (ScreenPlayLevel.NumArmies == 3)
                {
                    title = TBS.Properties.AllResources.DLG_LOAD_MP3;
                }
                else
                {
                    title = TBS.Properties.AllResources.DLG_LOAD_MP2;
                }
            }
            return title;
        }

        /// <summary>
        /// The item states are recomputed only when the menu goes from disabled to enabled. A save
        /// item is enabled when its local slot is valid or its cloud state is FileExists; for
        /// example, an invalid local slot 2 with a cloud file is enabled and shown in normal color.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                if (this.Enabled != value)
                {
                    base.Enabled = value;

                    if (value)
                    {
                        for (int i = 0; i < m_menuItems.Count && i < NUM_SAVES; i++)
                        {
                            AngelXNA.UI.UILabel item = m_menuItems[i];
                            if (item != null)
                            {
                                bool enabled = (m_saveSlots != null && i < m_saveSlots.Length && m_saveSlots[i].m_bValid);
                                item.Enabled = (enabled || CloudFileStates[i] == CloudFileState.FileExists);
                                if (!item.Enabled)
                                {
                                    item.Color = TextColor_Disabled;
                                    item.DropShadowColor = Color.Transparent;
                                }
                                else if (i == m_curMenuIndex)
                                {
                                    item.Color = TextColor_Highlight;
                                    item.DropShadowColor = DropShadow_Highlight;
                                }
                                else
                                {
                                    item.Color = TextColor_Normal;
                                    item.DropShadowColor = DropShadow_Normal;
                                }
                            }
                        }
                    }
                }
            }
        }


        #region Public Methods

        /// <summary>
        /// The order matters: hook the device, reset the file names, size the background, read the
        /// local slots, then start the cloud check.
        /// </summary>
        public override void Start()
        {
 	        base.Start();

            m_saveDev = TBSGameManager.GetSaveDevice();

            if (m_saveDev is AngelXNA.Infrastructure.Storage.SaveDevice)
            {
                ((AngelXNA.Infrastructure.Storage.SaveDevice)m_saveDev).DeviceDisconnected += OnSaveDeviceDisconnected;
            }
            else
            {
                m_saveDev = null;
            }

            // Clearing to empty strings stops file names from an earlier opening from making a
            // slot look loadable.
            for (int i = 0; i < m_slotFiles.Length; i++)
            {
                m_slotFiles[i] = "";
            }
            UpdateBackground();

            // Sync
            m_saveSlots = ((TBSGameManager)AngelXNA.Infrastructure.World.Instance.GameManager).GetSaveGameData(ScreenPlayLevel.InCampaignMode, ScreenPlayLevel.NumArmies);

            // Walks every local data entry, which in campaign mode can run one past the save
            // items.
            for (int i = 0; i < m_saveSlots.Length; i++)
            {
                // In campaign mode the extra entry at NUM_SAVES matches the Back item, which is
                // kept enabled in normal color.
                if (ScreenPlayLevel.InCampaignMode && i == NUM_SAVES)
                {
                    m_menuItems[i].Enabled = true;
                    m_menuItems[i].Color = TextColor_Normal;
                    m_menuItems[i].DropShadowColor = DropShadow_Normal;
                }
                else
                {
                    m_menuItems[i].Enabled = m_saveSlots[i].m_bValid;
                    // m_slotFiles has only NUM_SAVES entries, so text and file name are set only
                    // for the save items.
                    if (i < m_slotFiles.Length)
                    {
                        m_menuItems[i].Clear();
                        m_slotFiles[i] = m_saveSlots[i].m_map;
                        if (m_saveSlots[i].m_bValid)
                        {
                            // A valid slot shows its description and date, for example "2. <desc>:
                            // <date>". Slot 0 uses the autosave label instead of a number.
                            m_menuItems[i].AddText(((i == 0) ?
                                TBS.Properties.AllResources.DLG_LOAD_AUTOSAVEDESC :
                                i.ToString() + ". " + m_saveSlots[i].m_desc) + ": " + m_saveSlots[i].m_date.ToString());
                        }
                        else
                        {
                            m_menuItems[i].AddText((i == 0) ?
                                TBS.Properties.AllResources.DLG_LOAD_AUTOSAVEDESC : 
                                i.ToString() + ". " + TBS.Properties.AllResources.DLG_LOAD_EMPTY);
                        }
                    }

                    // Disabled items lose their drop shadow; an enabled item is highlighted only
                    // when it is the current selection.
                    if (!m_menuItems[i].Enabled)
                    {
                        m_menuItems[i].Color = TextColor_Disabled;
                        m_menuItems[i].DropShadowColor = Color.Transparent;
                    }
                    else if (i == m_curMenuIndex)
                    {
                        m_menuItems[i].Color = TextColor_Highlight;
                        m_menuItems[i].DropShadowColor = DropShadow_Highlight;
                    }
                    else
                    {
                        m_menuItems[i].Color = TextColor_Normal;
                        m_menuItems[i].DropShadowColor = DropShadow_Normal;
                    }
                }

            }
            
            // Receives the cloud file list; Stop removes this handler again.
            World.Instance.GameManager.CloudSaveDevice.GetFilesCompleted += OnGetFiles;

            // The cloud counts as usable if it is ready, or if it is still connecting for an
            // activated gamer who is signed in and not a guest.
            bool isReady = (World.Instance.GameManager.CloudSaveDevice.IsReady ||
                (World.Instance.GameManager.GetActivatedGamer() != null &&
                 World.Instance.GameManager.GetActivatedGamer().IsSignedInToLive &&
                 !World.Instance.GameManager.GetActivatedGamer().IsGuest &&
                 World.Instance.GameManager.CloudSaveDevice.IsConnecting));

            bool bGotCloudFiles = false;
            // Resets every cloud date to MinValue, meaning unknown. Only campaign entries that
            // have a local data entry, when the cloud is usable, are marked NeedsRequest; all
            // others are set to None.
            for (int i = 0; i < CloudFileStates.Length; i++)
            {
                CloudFileDates[i] = DateTime.MinValue;
                if (isReady && ScreenPlayLevel.InCampaignMode && (i < m_saveSlots.Length) && 
                    (World.Instance.GameManager.CloudSaveDevice != null))
                {
                    bGotCloudFiles = true;
                    CloudFileStates[i] = CloudFileState.NeedsRequest;
                }
                else
                {
                    CloudFileStates[i] = CloudFileState.None;
                }
            }
            if (bGotCloudFiles)
            {
                // Opens the cloud list dialog with the shared state array when at least one entry
                // needs a request.
                World.Instance.GameManager.AddDialog(DialogLoadCloudSaveList.Create(CloudFileStates));
            }
        }

        /// <summary>
        /// Merges the screen boxes of all items and the title, then widens the result by 100 on
        /// each side; for example, items spanning x 200 to 600 give a background from 100 to 700.
        /// </summary>
        protected override void UpdateBackground()
        {
            AngelXNA.Infrastructure.BoundingBox2D bounds = AngelXNA.Infrastructure.BoundingBox2D.Empty;
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (i == 0)
                {
                    bounds = m_menuItems[i].ScreenBoundingBox;
                }
                else
                {
                    bounds = AngelXNA.Infrastructure.BoundingBox2D.CreateMerged(bounds, m_menuItems[i].ScreenBoundingBox);
                }
            }
            if (m_title != null)
            {
                bounds = AngelXNA.Infrastructure.BoundingBox2D.CreateMerged(bounds, m_title.ScreenBoundingBox);
            }

            bounds.Min.X -= 100;
            bounds.Max.X += 100;   
        
            UpdateBackground(bounds);
        }

        private void Test( System.IO.Stream s )
        {
            
        }

        /// <summary>
        /// Shared between the menu, its cloud handler and the cloud list dialog. The index matches
        /// the menu index, so there are NUM_SAVES + 1 entries.
        /// </summary>
        public static CloudFileState[] CloudFileStates = new CloudFileState[NUM_SAVES + 1];
        /// <summary>
        /// Cloud file time for each index; MinValue means no date is known, and the newer-file
        /// checks are then skipped.
        /// </summary>
        public static System.DateTime[] CloudFileDates = new System.DateTime[NUM_SAVES + 1];

        /// <summary>
        /// Detaches both handlers so the reused instance does not subscribe twice on its next
        /// Start.
        /// </summary>
        public override void Stop()
        {
            base.Stop();	

            World.Instance.GameManager.CloudSaveDevice.GetFilesCompleted -= OnGetFiles;
            if (m_saveDev is AngelXNA.Infrastructure.Storage.SaveDevice)
            {
                ((AngelXNA.Infrastructure.Storage.SaveDevice)m_saveDev).DeviceDisconnected -= OnSaveDeviceDisconnected;
            }
            m_saveDev = null;
        }
        /// <summary>
        /// Handles only the save indices 0 to 4. A slot can be chosen when it has a local file name
        /// or a cloud file.
        /// </summary>
        protected override void OnSelected(int menuIndex)
        {
            if (menuIndex >= 0 && menuIndex < NUM_SAVES)
            {
                if (m_slotFiles[menuIndex].Length > 0 ||
                    CloudFileStates[menuIndex] == CloudFileState.FileExists)
                {
                    // Keeps the menu open; LoadConfirmed closes it after the load.
                    m_bDone = false;
                    // A slot that exists only in the cloud has no stored name, so the name is
                    // built from the mode, the army count and the index.
                    if (m_slotFiles[menuIndex].Length <= 0)
                    {
                        m_slotFiles[menuIndex] = ((TBSGameManager)AngelXNA.Infrastructure.World.Instance.GameManager).GetSaveFileName(ScreenPlayLevel.InCampaignMode, ScreenPlayLevel.NumArmies, menuIndex);
                    }

                    bool cloud = (CloudFileStates[menuIndex] == CloudFileState.FileExists);
                    // The local copy is preferred when it is valid and its date plus one minute is
                    // not earlier than the cloud date. For example, local 10:00 against cloud
                    // 10:00:40 keeps the local file, while a cloud date of 10:02 uses the cloud.
                    if (cloud &&
                        menuIndex < m_saveSlots.Length &&
                        m_saveSlots[menuIndex].m_bValid &&
                        CloudFileDates[menuIndex] != DateTime.MinValue &&
                        (m_saveSlots[menuIndex].m_date.AddMinutes(1) >= CloudFileDates[menuIndex]))
                    {                        
                        cloud = false; // local file is newer (local file was skewed)
                    }

                    // True while a level screen is current and no defeat dialog is shown.
                    bool bLosePause = (AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() is ScreenPlayLevel &&
                                       !AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog(typeof(DialogSPLose)));

                    // Loads at once outside play, after a defeat, or when saving while paused is
                    // allowed; otherwise a confirmation is asked for first.
                    if (!bLosePause || DialogPauseMenu.SaveWhilePaused)
                    {
                        if (cloud)
                        {
                            TBSGameManager.LoadGameFromCloud(m_slotFiles[menuIndex], (menuIndex == 0));
                        }
                        else
                        {
                            TBSGameManager.LoadGame(m_slotFiles[menuIndex], (menuIndex == 0));
                        }
                        TBSPlayerList.Instance.EnterLoadGame();
                    }
                    else
                    {
                        // The confirmation needs a local player on this menu's controller; when
                        // there is none, nothing happens.
                        TBSPlayer player = TBSPlayerList.Instance.GetLocalPlayerByController(this.PlayerIndex);
                        if (player != null)
                        {
                            m_bDone = false;
                            World.Instance.GameManager.AddDialog(DialogLoadGameConfirm.Create(player, m_slotFiles[menuIndex], (menuIndex == 0), cloud));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the cloud file list arrives and updates the shared arrays under a lock.
        /// Entries in the Requested state become Invalid if no names came back, or FileExists if a
        /// name contains "SaveGame" followed by the index. Entries with no matching name stay
        /// Requested.
        /// </summary>
        private void OnGetFiles(Object sender, AngelXNA.Infrastructure.Storage.GetFilesCompletedEventArgs args)
        {
            lock (CloudFileStates)
            {
                for (int i = 0; i < CloudFileStates.Length; i++)
                {
                    if (CloudFileStates[i] == CloudFileState.Requested)
                    {
                        if (args.FileNames == null)
                        {
                            CloudFileStates[i] = CloudFileState.Invalid;
                        }
                        else
                        {                            
                            for (int j = 0; j < args.FileNames.Length; j++)
                            {
                                if (args.FileNames[j].Contains("SaveGame" + i.ToString()))
                                {
                                    CloudFileStates[i] = CloudFileState.FileExists;
                                    CloudFileDates[i] = args.FileDates[j];
                                    // Only items that are still disabled are enabled here. They
                                    // are relabeled as cloud saves only when there is no valid
                                    // local slot or the cloud date is more than one minute newer,
                                    // which is the inverse of the test in OnSelected.
                                    if (!m_menuItems[i].Enabled)
                                    {
                                        m_menuItems[i].Enabled = true;
                                        m_menuItems[i].Color = TextColor_Normal;
                                        m_menuItems[i].DropShadowColor = DropShadow_Normal;
                                        if (m_saveSlots == null || 
                                            i >= m_saveSlots.Length || 
                                            !m_saveSlots[i].m_bValid || 
                                            CloudFileDates[i] == DateTime.MinValue ||
                                            (m_saveSlots[i].m_date.AddMinutes(1) < CloudFileDates[i]))
                                        {                                            
                                            m_menuItems[i].Clear();
                                            m_menuItems[i].AddText(i.ToString() + ". " + TBS.Properties.AllResources.DLG_SAVE_CLOUDSAVE_DESC + ": " + args.FileDates[j].ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Tells the cloud list dialog to finish, but only if it is the current dialog.
                DialogLoadCloudSaveList cloudList = World.Instance.GameManager.GetCurrentDialog() as DialogLoadCloudSaveList;
                if (cloudList != null)
                {
                    cloudList.Finished();
                }
            }
        }        
        #endregion

        #region Dialogue Implementation
        /// <summary>
        /// Closes the menu when the storage device disconnects.
        /// </summary>
        private void OnSaveDeviceDisconnected(object sender, EventArgs e)
        {
            m_saveDev = null;
            m_bDone = true;
        }

        /// <summary>
        /// Called by the load confirmation to close the menu after loading; it does nothing if the
        /// menu was never created.
        /// </summary>
        public static void LoadConfirmed()
        {
            if (s_instance != null)
            {
                s_instance.m_bDone = true;
            }
        }
        #endregion
    }
}
