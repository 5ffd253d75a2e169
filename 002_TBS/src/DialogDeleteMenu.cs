/*
 * Shows the autosave and four numbered save slots for the current mode and lets the player pick
 * one to delete. One shared instance is reused: Create resets it, Start fills the slot labels from
 * local save data and, in campaign mode with a cloud connection, marks slots for a cloud listing
 * and opens a waiting popup. OnGetFiles then enables slots that exist only in the cloud and closes
 * that popup. Selecting a slot opens DialogDeleteGameConfirm, and this menu stays open until
 * DeleteConfirmed marks it done. Stop removes the event handlers that Start added.
 */
using System;
using System.Linq;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Messaging;
using AngelXNA.Util;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using skullsoftheshogun.droid;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// A menu of the saved games that the player can choose from.
    /// </summary>
    public class DialogDeleteMenu : DialogMenuList
    {
        /// <summary>
        /// Index 0 is the autosave and 1 to 4 are the numbered saves; the Back entry sits at index
        /// NUM_SAVES, so loops capped at this value never touch it.
        /// </summary>
        private const int NUM_SAVES = 5;
        /// <summary>
        /// The one and only instance of this class (it is a Singleton)
        /// </summary>
        private static DialogDeleteMenu s_instance;
        /// <summary>
        /// Kept only when it is a SaveDevice, so that Stop can remove the disconnect handler that
        /// Start attached; otherwise it is null.
        /// </summary>
        private ISaveDevice m_saveDev;
        /// <summary>
        /// Local save data from the game manager, indexed like the menu rows; the Enabled setter
        /// and OnGetFiles both read it and allow for it being null before the first Start.
        /// </summary>
        private TBSGameManager.SaveGameData[] m_saveSlots;
        /// <summary>
        /// Get an instance of this 'Singleton' class, reseting to go again.
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        public static Dialog Create(PlayerIndex pi)
        {
            // Builds the shared instance on first use; later calls reuse it, so slot files and
            // cloud states from a previous visit remain until Start resets them.
            if (s_instance == null)
                s_instance = new DialogDeleteMenu();

            s_instance.PlayerIndex = pi;

            // Empties the text of the five slot labels but not Back; Start writes fresh text for
            // each slot it has data for.
            for (int i = 0; i < s_instance.m_menuItems.Count && i < NUM_SAVES; ++i)
                s_instance.m_menuItems[i].Clear();

            return s_instance;
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                // Acts only on a change, so setting the same value twice does not recolour the
                // labels.
                if (base.Enabled != value)
                {
                    base.Enabled = value;
                    if (value)
                    {
                        for (int i = 0; i < m_menuItems.Count && i < NUM_SAVES; ++i)
                        {
                            UILabel label = m_menuItems[i];
                            if (label != null)
                            {
                                // A slot is selectable if it has a valid local save or a cloud
                                // file was found for it; for example, slot 2 with no local save
                                // but CloudFileStates[2] == FileExists stays enabled.
                                bool save_avail = (m_saveSlots != null && i < m_saveSlots.Length && m_saveSlots[i].m_bValid);
                                label.Enabled = save_avail || CloudFileStates[i] == CloudFileState.FileExists;
                                // Disabled labels lose their drop shadow, and only the label at
                                // the current menu index gets the highlight colours.
                                if (!label.Enabled)
                                {
                                    label.Color = TextColor_Disabled;
                                    label.DropShadowColor = Color.Transparent;
                                }
                                else if (i == m_curMenuIndex)
                                {
                                    label.Color = TextColor_Highlight;
                                    label.DropShadowColor = DropShadow_Highlight;
                                }
                                else
                                {
                                    label.Color = TextColor_Normal;
                                    label.DropShadowColor = DropShadow_Normal;
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hide the Constructor to make this a singleton.
        /// </summary>
        protected DialogDeleteMenu()
        {
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            // Setup our format for the menu.
            ClientDock = UIWidget.ClientDockType.MiddleCenter; // The client is the whole screen

            // Offsets are relative to the middle-centre dock. On high-resolution screens
            // left_start becomes -500 and top_start becomes -330, so the title moves from -190 to
            // -450 (top_start minus space_below_title).
            float left_start = -290;
            float top_start = -110;

            float space_below_title = 80;
            int row_space = TBSGameManager.DlgLineSpace;

            if (MainActivity.HighRes)
            {
                left_start = -250;
                left_start *= 2;
                top_start *= 3; // we need the Y offset for dialogs with title above options to be about 3x
                space_below_title = 120;
            }

            // Start replaces this title text with one that matches campaign mode or the
            // multiplayer army count.
            AddTitle(0, top_start - space_below_title, TBS.Properties.AllResources.FE_CAMPAIGN_DELETEGAME, "IGMenuTitle");

            // Slots start disabled with placeholder text; Start enables them and rewrites the text
            // from save data.
            AddMenuItemDisabled(left_start, top_start, TBS.Properties.AllResources.DLG_LOAD_AUTOSAVEDESC, "ShowcardGothicUIBig");

            AddMenuItemDisabled(left_start, top_start + row_space, "1. " + TBS.Properties.AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");
            AddMenuItemDisabled(left_start, top_start + row_space * 2, "2. " + TBS.Properties.AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");
            AddMenuItemDisabled(left_start, top_start + row_space * 3, "3. " + TBS.Properties.AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");
            AddMenuItemDisabled(left_start, top_start + row_space * 4, "4. " + TBS.Properties.AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");

            // Back is added last, so it ends up at index NUM_SAVES and is the only entry left
            // centred.
            AddMenuItem(0, top_start + row_space * 5, TBS.Properties.AllResources.DLG_BACK, "ShowcardGothicUIBig");

            // Left-aligns every entry except the last one (Back), so the slot text lines up at
            // left_start.
            for (int i = 0; i < m_menuItems.Count - 1; i++)
            {
                m_menuItems[i].HorizontalAlignment = TextActor.Alignment.Left;
            }

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            // Background padding doubles on high-resolution screens, in step with the larger
            // layout offsets.
            if (MainActivity.HighRes)
                SetBackground("UI\\pause_menu", 140, 120);
            else
                SetBackground("UI\\pause_menu", 70, 60);
        }

        /// <summary>
        /// Setup each time we enter.
        /// </summary>
        public override void Start()
        {
            base.Start();

            // Any device that is not a SaveDevice is dropped, so m_saveDev is non-null only when a
            // disconnect handler was attached.
            m_saveDev = TBSGameManager.GetSaveDevice();	//Get the save device to be used
            if (m_saveDev is SaveDevice)
                ((SaveDevice)m_saveDev).DeviceDisconnected += OnSaveDeviceDisconnected;
            else
                m_saveDev = null;

            // Empty strings mark slots with no known local file; OnSelected tests Length > 0 on
            // these.
            for (int i = 0; i < m_slotFiles.Length; i++)
            {
                m_slotFiles[i] = "";
            }

            if (m_title != null)
            {
                m_title.Clear();
                if (ScreenPlayLevel.InCampaignMode)
                    m_title.AddText(TBS.Properties.AllResources.DLG_DELETE_CAMPAIGN);
                else if (ScreenPlayLevel.NumArmies == 4)
                    m_title.AddText(TBS.Properties.AllResources.DLG_DELETE_MP4);
                else if (ScreenPlayLevel.NumArmies == 3)
                    m_title.AddText(TBS.Properties.AllResources.DLG_DELETE_MP3);
                else
                    m_title.AddText(TBS.Properties.AllResources.DLG_DELETE_MP2);
                m_title.CalcDisplay();
            }
            UpdateBackground();

            // Slot data depends on campaign mode and army count, the same inputs that chose the
            // title above.
            m_saveSlots = ((TBSGameManager)World.Instance.GameManager).GetSaveGameData(ScreenPlayLevel.InCampaignMode, ScreenPlayLevel.NumArmies);
            for (int i = 0; i < m_saveSlots.Length; i++)
            {
                // In campaign mode the entry at NUM_SAVES is the Back item, which is just enabled
                // in the normal colour and gets no slot text.
                if (ScreenPlayLevel.InCampaignMode && i == NUM_SAVES)
                {
                    m_menuItems[i].Enabled = true;
                    m_menuItems[i].Color = TextColor_Normal;
                    m_menuItems[i].DropShadowColor = DropShadow_Normal;
                }
                else
                {
                    m_menuItems[i].Enabled = m_saveSlots[i].m_bValid;
                    // m_slotFiles has only NUM_SAVES entries, so text and file names are written
                    // only for the slot rows.
                    if (i < m_slotFiles.Length)
                    {
                        m_menuItems[i].Clear();
                        m_slotFiles[i] = m_saveSlots[i].m_map;
                        if (m_saveSlots[i].m_bValid)
                        {
                            // A valid slot shows its description and date, for example "3. " +
                            // description + ": " + date; the autosave row uses the autosave label
                            // instead of a number.
                            if (i == 0)
                                m_menuItems[i].AddText(AllResources.DLG_LOAD_AUTOSAVEDESC + ": " + m_saveSlots[i].m_date.ToString());
                            else
                                m_menuItems[i].AddText(i.ToString() + ". " + m_saveSlots[i].m_desc + ": " + m_saveSlots[i].m_date.ToString());
                        }
                        else
                        {
                            if (i == 0)
                                m_menuItems[i].AddText(AllResources.DLG_LOAD_AUTOSAVEDESC);
                            else
                                m_menuItems[i].AddText(i.ToString() + ". " + AllResources.DLG_LOAD_EMPTY);
                        }
                    }

                    // Applies the same colouring rule as the Enabled setter to the freshly filled
                    // labels.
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

            // This subscribes on every Start and is removed in Stop; without that removal, the
            // reused instance would gain one more handler on each visit.
            World.Instance.GameManager.CloudSaveDevice.GetFilesCompleted += OnGetFiles;
            // Set up the cloud stats based on the connection and available files
            bool bIsConnected = World.Instance.GameManager.CloudSaveDevice.IsReady ||
                (World.Instance.GameManager.GetActivatedGamer() != null &&
                World.Instance.GameManager.GetActivatedGamer().IsSignedInToLive &&
                !World.Instance.GameManager.GetActivatedGamer().IsGuest &&
                World.Instance.GameManager.CloudSaveDevice.IsConnecting);
            // The cloud counts as reachable if the device is ready, or if it is still connecting
            // for a signed-in gamer who is not a guest.
            bool bGetInfo = false;
            for (int i = 0; i < CloudFileStates.Length; i++)
            {
                // Dates are reset to MinValue, which OnGetFiles treats as a cloud date that was
                // never filled in.
                CloudFileDates[i] = System.DateTime.MinValue;
                // Only campaign slots that have local slot data are queued for a cloud lookup;
                // every other slot is set to None, which OnSelected and the Enabled setter treat
                // as having no cloud file.
                if (bIsConnected && ScreenPlayLevel.InCampaignMode && i < m_saveSlots.Length &&
                    World.Instance.GameManager.CloudSaveDevice != null)
                {
                    bGetInfo = true;
                    CloudFileStates[i] = CloudFileState.NeedsRequest;
                }
                else
                {
                    CloudFileStates[i] = CloudFileState.None;
                }
            }

            // Popup a waiting dialog
            //  The waiting dialog is finished when the cloud file list arrives
            if (bGetInfo)
            {
                // The popup receives the same static state array, and OnGetFiles closes it through
                // Finished once the file list arrives.
                World.Instance.GameManager.AddDialog(DialogLoadCloudSaveList.Create(CloudFileStates));
            }

        }

        protected override void UpdateBackground()
        {
            // Merges the screen boxes of every menu entry and the title, then widens the result by
            // 100 on each side; for example, items spanning X -290 to 310 give a background from
            // -390 to 410.
            BoundingBox2D bounds = BoundingBox2D.Empty;
            for (int i = 0; i < m_menuItems.Count; ++i)
            {
                if (i == 0)
                    bounds = m_menuItems[i].ScreenBoundingBox;
                else
                    bounds = BoundingBox2D.CreateMerged(bounds, m_menuItems[i].ScreenBoundingBox);
            }
            if (m_title != null)
                bounds = BoundingBox2D.CreateMerged(bounds, m_title.ScreenBoundingBox);

            // Give a little space on the sides.
            bounds.Min.X -= 100;
            bounds.Max.X += 100;
            base.UpdateBackground(bounds);
        }

        void Test(System.IO.Stream s)
        {
        }

        
        /// <summary>
        /// Clean up when the dialog closes.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            // Removes the handler added in Start, so the reused instance does not collect
            // duplicate handlers.
            World.Instance.GameManager.CloudSaveDevice.GetFilesCompleted -= OnGetFiles;

            if (m_saveDev is SaveDevice)
                ((SaveDevice)m_saveDev).DeviceDisconnected -= OnSaveDeviceDisconnected;
            m_saveDev = null;

        }
        /// <summary>
        /// File name for each slot, filled from save data in Start; an empty string means there is
        /// no local file.
        /// </summary>
        private string[] m_slotFiles = new string[NUM_SAVES];

        /// <summary>
        /// Called by the base class if the user hits B or Select while it is up.
        /// </summary>
        protected override void OnSelected(int menuIndex)
        {
            // Only the five slot rows are handled here; the Back row and any out-of-range index
            // return with no action.
            if (menuIndex < 0 || menuIndex >= NUM_SAVES)
                return;

            // A slot qualifies with either a local file name or a cloud file. For a cloud-only
            // slot, the game manager builds the file name from the slot index.
            if (m_slotFiles[menuIndex].Length > 0 || CloudFileStates[menuIndex] == CloudFileState.FileExists)
            {
                m_bDone = false;
                if (m_slotFiles[menuIndex].Length <= 0)
                    m_slotFiles[menuIndex] = ((TBSGameManager)World.Instance.GameManager).GetSaveFileName(true, 2, menuIndex);
                // If no local player uses this controller, nothing opens and m_bDone stays false,
                // so the menu stays up.
                TBSPlayer plyr = TBSPlayerList.Instance.GetLocalPlayerByController(PlayerIndex);
                if (plyr != null)
                {
                    m_bDone = false;    // DialogDeleteGameConfirm will set done = true when finished
                    // The confirm dialog is told whether the chosen slot is the autosave (index
                    // 0).
                    World.Instance.GameManager.AddDialog(DialogDeleteGameConfirm.Create(plyr, m_slotFiles[menuIndex], menuIndex == 0));
                }
            }
        }

        // Cloud Saves Accessed via Xbox Live
        /// <summary>
        /// The status of a Cloud File
        /// </summary>
        public static CloudFileState[] CloudFileStates = new CloudFileState[6];
        /// <summary>
        /// The date of teh saved game in the slot (if CloudFileStates[slot] = CloudFileManager.CloudFileState.FileExists)
        /// </summary>
        public static System.DateTime[] CloudFileDates = new System.DateTime[6];

        /// <summary>
        /// Handles the cloud file list while holding a lock on the shared state array. Each slot in
        /// the Requested state is marked Invalid when no list came back. If a returned name
        /// contains "SaveGame" plus the slot number, the slot is marked FileExists and that file's
        /// date is recorded.
        /// </summary>
        private void OnGetFiles(object sender, GetFilesCompletedEventArgs args)
        {
            lock (CloudFileStates)
            {
                for(int i = 0; i < CloudFileStates.Length; i++)
                {
                    if (CloudFileStates[i] == CloudFileState.Requested)
                    {
                        if (args.FileNames == null)
                            CloudFileStates[i] = CloudFileState.Invalid;
                        else
                        {
                            // Check if the file exists
                            for (int j = 0; j < args.FileNames.Length; ++j)
                            {
                                if (args.FileNames[j].Contains("SaveGame" + i))
                                {
                                    CloudFileStates[i] = CloudFileState.FileExists;
                                    CloudFileDates[i] = args.FileDates[j];
                                    // A slot that was disabled (no valid local save) becomes
                                    // selectable through its cloud copy.
                                    if (!m_menuItems[i].Enabled)
                                    {
                                        m_menuItems[i].Enabled = true;
                                        m_menuItems[i].Color = TextColor_Normal;
                                        m_menuItems[i].DropShadowColor = DropShadow_Normal;
                                        // The label is rewritten as a cloud save unless a valid
                                        // local save is less than a minute older than the cloud
                                        // file. For example, local time T with cloud time T+30s
                                        // keeps the local text, while cloud time T+2min switches
                                        // it to the cloud description.
                                        if (m_saveSlots == null || i >= m_saveSlots.Length || !m_saveSlots[i].m_bValid ||
                                            CloudFileDates[i] == DateTime.MinValue || m_saveSlots[i].m_date.AddMinutes(1) < CloudFileDates[i])
                                        {
                                            m_menuItems[i].Clear();
                                            m_menuItems[i].AddText(i.ToString() + ". " + AllResources.DLG_SAVE_CLOUDSAVE_DESC + ": " + args.FileDates[j].ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Closes the waiting popup opened in Start, but only if it is the current dialog.
                DialogLoadCloudSaveList pDLCSL = World.Instance.GameManager.GetCurrentDialog() as DialogLoadCloudSaveList;
                if (pDLCSL != null)
                    pDLCSL.Finished();
            }
        }

        /// <summary>
        /// Losing the save device ends the menu by marking it done.
        /// </summary>
        private void OnSaveDeviceDisconnected(object sender, SaveDeviceEventArgs e)
        {
            m_saveDev = null;
            m_bDone = true;
        }

        /// <summary>
        /// Delete a slot if the player says yes.
        /// </summary>
        public static void DeleteConfirmed()
        {
            // Marks the shared instance done, which ends the wait that OnSelected set up by
            // clearing m_bDone.
            if(s_instance != null)
                s_instance.m_bDone = true;
        }
    }
}
