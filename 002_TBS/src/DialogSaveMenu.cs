/*
 * Builds the save-slot menu: four slot entries and a Back item. Create reuses one instance, resets
 * the title for the current mode and army count, and clears the slot labels. Start subscribes to
 * the disconnect and cloud-listing events, sizes the background and fills the labels from local
 * save data. In campaign mode with a usable cloud device, Start also marks the cloud slot states
 * NeedsRequest and pushes DialogLoadCloudSaveList, which issues the request; OnGetFiles then
 * records cloud files and dates. Selecting a slot opens the overwrite confirmation or prompts for
 * a name. The chosen slot and description are left in static fields for DialogSaveInProgress, and
 * Stop unsubscribes both handlers.
 */
using System;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA;
using Microsoft.Xna.Framework;
using AngelXNA.Util;
using Microsoft.Xna.Framework.GamerServices;
using TBS.Properties;
using skullsoftheshogun.droid;

namespace TBS
{
    public class DialogSaveMenu : DialogMenuList
    {
        /// <summary>
        /// Slots are numbered from 1. Menu items 0 to 3 show slots 1 to 4, and item 4 is Back.
        /// </summary>
        private const int NUM_SAVES = 5;
        public const int MAX_DESC_LEN = 10;
        private static DialogSaveMenu s_instance = null;
        private ISaveDevice m_saveDev;
        /// <summary>
        /// Blocks further selections while a prompt or save is pending. It is reset in Start and
        /// whenever Enabled is set to true.
        /// </summary>
        private bool m_bPromptStart;
        /// <summary>
        /// A 1-based slot number read by DialogSaveInProgress; it is 0 until a slot is chosen.
        /// </summary>
        public static int SaveSlot = 0;
        public static string SaveDescription;
        private TBSGameManager.SaveGameData[] m_saveSlots;

        public static Dialog Create(PlayerIndex pi)
        {
            if (s_instance == null)
                s_instance = new DialogSaveMenu();

            s_instance.m_title.Clear();
            s_instance.m_title.AddText(GetTitle());

            // Bounded by NUM_SAVES − 1, so only items 0 to 3 are cleared and the Back label keeps
            // its text.
            for (int i = 0; i < s_instance.m_menuItems.Count && i < NUM_SAVES - 1; ++i)
                s_instance.m_menuItems[i].Clear();

            s_instance.PlayerIndex = pi;

            return s_instance;
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            // Re-enabling the menu restores colours: disabled items turn grey with no shadow, the
            // current item is highlighted and the rest are normal.
            set
            {
                base.Enabled = value;

                if (value == true)
                {
                    m_bPromptStart = false;

                    for (int i = 0; i < m_menuItems.Count; i++)
                    {
                        UILabel menuLabel = m_menuItems[i] as UILabel;
                        if (menuLabel != null)
                        {
                            if (!menuLabel.Enabled)
                            {
                                menuLabel.Color = TextColor_Disabled;
                                menuLabel.DropShadowColor = Color.Transparent;
                            }
                            else
                                if (i == m_curMenuIndex)
                                {
                                    menuLabel.Color = TextColor_Highlight;
                                    menuLabel.DropShadowColor = DropShadow_Highlight;
                                }
                                else
                                {
                                    menuLabel.Color = TextColor_Normal;
                                    menuLabel.DropShadowColor = DropShadow_Normal;
                                }
                        }
                    }
                }
            }
        }

        private String[] m_slotFiles = new String[NUM_SAVES];
        /// <summary>
        /// Static arrays indexed by slot 0 to 5 and shared with DialogLoadCloudSaveList. Both
        /// arrays are rewritten on each Start.
        /// </summary>
        public static CloudFileState[] m_cloudFileStates = new CloudFileState[NUM_SAVES + 1];
        public static DateTime[] m_cloudFileDates = new DateTime[NUM_SAVES+1];

        public DialogSaveMenu()
        {
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            ClientDock = UIWidget.ClientDockType.MiddleCenter;
            // Offsets relative to the centre. In high resolution x becomes −500, y becomes −330
            // and the title sits 120 higher, at −450; otherwise the title sits at −190.
            int xPos = -290, yPos = -110, yOffset = 80;

            if (MainActivity.HighRes == true)
            {
                xPos = -250;
                xPos *= 2;
                yPos *= 3;
                yOffset = 120;
            }

            int lineSpace = TBSGameManager.DlgLineSpace;
            AddTitle(0, yPos - yOffset, GetTitle(), "IGMenuTitle");
            AddMenuItemDisabled(xPos, yPos, "1. " + AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");
            AddMenuItemDisabled(xPos, yPos + lineSpace, "2. " + AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");
            AddMenuItemDisabled(xPos, yPos + lineSpace * 2, "3. " + AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");
            AddMenuItemDisabled(xPos, yPos + lineSpace * 3, "4. " + AllResources.DLG_LOAD_EMPTY, "ShowcardGothicUIBig");
            AddMenuItem(0, yPos + lineSpace * 4, AllResources.DLG_BACK, "ShowcardGothicUIBig");
            // Every item except the last, Back, is left-aligned; Back stays centred at x 0.
            for (int menuIndex = 0; menuIndex < m_menuItems.Count - 1; ++menuIndex)
                m_menuItems[menuIndex].HorizontalAlignment = TextActor.Alignment.Left;
                
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            if (MainActivity.HighRes == true)
                SetBackground("UI\\pause_menu", (int)140, (int)10);
            else
                SetBackground("UI\\pause_menu", (int)70, (int)75);
                
            World.Instance.GameManager.InitGamerService();
        }

        /// <summary>
        /// Campaign mode takes priority. Otherwise 4 and 3 armies get their own titles, and any
        /// other army count uses the two-army title.
        /// </summary>
        private static String GetTitle()
        {
            String title = "";
            if (ScreenPlayLevel.InCampaignMode)
                title = AllResources.DLG_SAVE_CAMPAIGN;
            else if (ScreenPlayLevel.NumArmies == 4)
                title = AllResources.DLG_SAVE_MP4;
            else if (ScreenPlayLevel.NumArmies == 3)
                title = AllResources.DLG_SAVE_MP3;
            else
                title = AllResources.DLG_SAVE_MP2;

            return title;
        }

        public override void Start()
        {
            base.Start();
            m_bPromptStart = false;
            
            // Only a SaveDevice gets the disconnect handler. Any other device type leaves
            // m_saveDev null.
            m_saveDev = TBSGameManager.GetSaveDevice();

            if (m_saveDev is SaveDevice)
                ((SaveDevice)m_saveDev).DeviceDisconnected += new EventHandler<SaveDeviceEventArgs>(OnSaveDeviceDisconnected);
            else
                m_saveDev = null;

            SaveSlot = 0;

            int slot;

            for (slot = 0; slot < m_slotFiles.Length; ++slot)
                m_slotFiles[slot] = "";

            BoundingBox2D bb = BoundingBox2D.Empty;

            //** merge bounding boxes to compute background size ..... and add a bit of padding
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (i == 0)
                    bb = m_menuItems[i].ScreenBoundingBox;
                else
                    bb = BoundingBox2D.CreateMerged(bb, m_menuItems[i].ScreenBoundingBox);
            }
            if (m_title != null)
                bb = BoundingBox2D.CreateMerged(bb, m_title.ScreenBoundingBox);

            // Pads the merged box by 100 on each side horizontally, and also vertically in high
            // resolution.
            bb.Min.X -= 100;
            bb.Max.X += 100;

            if (MainActivity.HighRes == true)
            {
                bb.Min.Y -= 100;
                bb.Max.Y += 100;
            }

            UpdateBackground(bb);

            m_saveSlots = ((TBSGameManager)World.Instance.GameManager).GetSaveGameData(ScreenPlayLevel.InCampaignMode, ScreenPlayLevel.NumArmies);

            // Slot n enables menu item n − 1. Text is written only for slots below 5, for example
            // "2. desc: date" for a valid slot 2.
            for (slot = 1; slot < m_saveSlots.Length; ++slot)
            {
                m_menuItems[slot - 1].Enabled = true;
                if (slot < m_slotFiles.Length)
                {
                    m_slotFiles[slot] = m_saveSlots[slot].m_map;
                    m_menuItems[slot - 1].Clear();

                    if (m_saveSlots[slot].m_bValid)
                        m_menuItems[slot - 1].AddText(slot.ToString() + ". " + m_saveSlots[slot].m_desc + ": " + m_saveSlots[slot].m_date.ToString());
                    else
                        m_menuItems[slot - 1].AddText(slot.ToString() + ". " + AllResources.DLG_LOAD_EMPTY);
                }
                m_menuItems[slot - 1].Color = TextColor_Normal;
            }

            Highlight(0, false);

            // Query for cloud saves
            World.Instance.GameManager.CloudSaveDevice.GetFilesCompleted += new GetFilesCompletedEventHandler(OnGetFiles);

            // Cloud counts as usable if it is ready, or if it is still connecting for a signed-in
            // non-guest Live gamer.
            bool bGamerSaveDeviceConnect = World.Instance.GameManager.CloudSaveDevice.IsReady ||
                (World.Instance.GameManager.GetActivatedGamer() != null &&
                World.Instance.GameManager.GetActivatedGamer().IsSignedInToLive &&
                !World.Instance.GameManager.GetActivatedGamer().IsGuest &&
                World.Instance.GameManager.CloudSaveDevice.IsConnecting);

            bool bNeedsRequest = false;
            // Every date is reset to MinValue. An entry is set to NeedsRequest only in campaign
            // mode with usable cloud, and only below m_saveSlots' length.
            for (int i = 0; i < m_cloudFileStates.Length; ++i)
            {
                m_cloudFileDates[i] = DateTime.MinValue;

                if (bGamerSaveDeviceConnect && ScreenPlayLevel.InCampaignMode &&
                    i < m_saveSlots.Length && World.Instance.GameManager.CloudSaveDevice != null)
                {
                    bNeedsRequest = true;
                    m_cloudFileStates[i] = CloudFileState.NeedsRequest;
                }
                else
                {
                    m_cloudFileStates[i] = CloudFileState.None;
                }
            }
            if (bNeedsRequest)
                World.Instance.GameManager.AddDialog(DialogLoadCloudSaveList.Create(m_cloudFileStates, 4.0f));
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
        }

        public override void Stop()
        {
            base.Stop();
            World.Instance.GameManager.CloudSaveDevice.GetFilesCompleted -= new GetFilesCompletedEventHandler(OnGetFiles);
            if (m_saveDev is SaveDevice)
                ((SaveDevice)m_saveDev).DeviceDisconnected -= new EventHandler<SaveDeviceEventArgs>(OnSaveDeviceDisconnected);

            m_saveDev = null;
        }

        /// <summary>
        /// Ignored while a save or overwrite dialog is open or a prompt is pending. Indices 0 to 3
        /// become slots 1 to 4; for example, the third item gives slot 3.
        /// </summary>
        protected override void OnSelected(int menuIndex)
        {
            if (World.Instance.GameManager.HasDialog(typeof(DialogSaveInProgress)) ||
                World.Instance.GameManager.HasDialog(typeof(DialogSaveOverWrite)) ||
                m_bPromptStart)
                return;

            m_bPromptStart = true;
            if (menuIndex >= 0 && menuIndex <= NUM_SAVES - 2)
            {

                SaveSlot = menuIndex + 1;

                // An existing local save, or a cloud file found for the slot, leads to the
                // overwrite confirmation. m_bDone stays false so this menu remains beneath it.
                if (((TBSGameManager)World.Instance.GameManager).HasSaveGame(ScreenPlayLevel.InCampaignMode, ScreenPlayLevel.NumArmies, SaveSlot) || m_cloudFileStates[SaveSlot] == CloudFileState.FileExists)
                {
                    m_bDone = false;
                    World.Instance.GameManager.AddDialog(DialogSaveOverWrite.Create(PlayerIndex));
                }
                else
                {
                    bool success = false;
                    // Success means the keyboard call returned a non-null result. Any exception is
                    // swallowed and treated as failure.
                    try
                    {
                        success = Platform.Instance.BeginShowKeyboardInput(0, AllResources.DLG_SAVE_KYBD_TITLE, AllResources.DLG_SAVE_KYBD_DESC, AllResources.DLG_SAVE_KYBD_DEFAULT, new AsyncCallback(OnSaveNameEntered), this) != null;
                    }
                    catch
                    {
                    }
                    
                    // Without a keyboard, the default description is used and the save starts
                    // right away. A sign-in prompt is then attempted, and any error from it is
                    // ignored.
                    if (!success)
                    {
                        SaveDescription = AllResources.DLG_SAVE_KYBD_DEFAULT;
                        World.Instance.GameManager.AddDialogDeferred(DialogSaveInProgress.Create());
                        DialogPauseMenu.SaveWhilePaused = true;
                        try
                        {
                            Platform.Instance.ShowSignIn(1, false);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completes the keyboard prompt. It returns at once if a save dialog already exists. A
        /// null result re-enables the menu, and the Enabled setter clears the prompt flag.
        /// </summary>
        public void OnSaveNameEntered(IAsyncResult ar)
        {
            if (World.Instance.GameManager.HasDialog(typeof(DialogSaveInProgress)))
                return;

            string result = Platform.Instance.EndShowKeyboardInput(ar);

            if (result == null)
            {
                Enabled = true;
                return;
            }

            SaveDescription = result;

            if (string.IsNullOrEmpty(SaveDescription))
                SaveDescription = AllResources.DLG_SAVE_KYBD_DEFAULT;

            // Cuts names over 10 characters, so a 14-character name keeps its first 10.
            if (SaveDescription.Length > MAX_DESC_LEN)
                SaveDescription = SaveDescription.Substring(0, MAX_DESC_LEN);

            World.Instance.GameManager.AddDialogDeferred(DialogSaveInProgress.Create());
            DialogPauseMenu.SaveWhilePaused = true;
        }

        /// <summary>
        /// Runs when the cloud listing completes, under a lock on the shared state array. It
        /// handles only slots marked Requested. A null name list marks them Invalid; otherwise a
        /// name containing "SaveGame" plus the slot number marks FileExists and records the date.
        /// Slots with no match stay Requested.
        /// </summary>
        private void OnGetFiles(object sender, GetFilesCompletedEventArgs args)
        {
            lock (m_cloudFileStates)
            {
                for (int slot = 1; slot < m_cloudFileStates.Length; ++slot)
                {
                    if (m_cloudFileStates[slot] == CloudFileState.Requested)
                    {
                        if (args.FileNames == null)
                            m_cloudFileStates[slot] = CloudFileState.Invalid;
                        else
                        {
                            for (int file = 0; file < args.FileNames.Length; ++file)
                            {
                                if (args.FileNames[file].Contains("SaveGame" + slot.ToString()))
                                {
                                    m_cloudFileStates[slot] = CloudFileState.FileExists;
                                    m_cloudFileDates[slot] = args.FileDates[file];
                                    // Only still-disabled items are enabled here. Their label
                                    // switches to the cloud description unless a valid local save
                                    // is at most a minute older than the cloud copy. For example,
                                    // local at 10:00 and cloud at 10:00:30 keeps the local text,
                                    // while cloud at 10:02 shows the cloud text.
                                    if (!m_menuItems[slot - 1].Enabled)
                                    {
                                        m_menuItems[slot - 1].Enabled = true;
                                        m_menuItems[slot - 1].Color = TextColor_Normal;
                                        m_menuItems[slot - 1].DropShadowColor = DropShadow_Normal;
                                        if (m_saveSlots == null || slot >= m_saveSlots.Length || !m_saveSlots[slot].m_bValid || m_cloudFileDates[slot] == DateTime.MinValue || m_saveSlots[slot].m_date.AddMinutes(1.0) < m_cloudFileDates[slot])
                                        {
                                            m_menuItems[slot - 1].Clear();
                                            m_menuItems[slot - 1].AddText(slot.ToString() + ". " + AllResources.DLG_SAVE_CLOUDSAVE_DESC + ": " + args.FileDates[file].ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Re-highlights the current item to refresh the colours after the labels changed.
                Highlight(m_curMenuIndex, false);

                // Only the topmost dialog is told it is finished; it then closes once its
                // half-second minimum has passed.
                DialogLoadCloudSaveList dlg = World.Instance.GameManager.GetCurrentDialog() as DialogLoadCloudSaveList;

                if (dlg != null)
                    dlg.Finished();
            }
        }

        /// <summary>
        /// Losing the save device closes the menu.
        /// </summary>
        private void OnSaveDeviceDisconnected(object sender, EventArgs e)
        {
            m_saveDev = null;
            m_bDone = true;
        }
    }
}
