/*
 * Lets the player pick a Steam friend to invite to an asynchronous match. A three-item menu leads
 * either to the invite-by-name dialog or to a friend-list dialog. The friend-list dialog is one
 * reused instance: each Start refills a scrolling list from the Steam friends API, sorted by
 * persona name without regard to case, and each row carries the friend's SteamID. Pad, keyboard,
 * mouse and touch input all end in Select or Cancel, and both set the done flag that closes the
 * dialog. Select passes the SteamID to the net game manager along with a nested ParseSteamInvite's
 * ConfirmUserName as the callback, and that callback creates the invite and can raise one of the
 * two message dialogs at the end.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Infrastructure;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.UI;
using System;
using System.Collections.Generic;
using ManagedSteam;
using System.Threading;

namespace TBS
{
    /// <summary>
    /// Menu whose three rows are stacked one line apart around the centre, at -DlgLineSpace, 0 and
    /// +DlgLineSpace. Their order fixes the indices that OnSelected tests.
    /// </summary>
    class DialogSteamInviteChoice : DialogMenuList
    {
        private static DialogSteamInviteChoice s_instance;
        /// <summary>
        /// Returns the one shared instance, building it on the first call, so every caller gets the
        /// same menu object.
        /// </summary>
        public static DialogSteamInviteChoice Create()
        {
            if (s_instance == null)
                s_instance = new DialogSteamInviteChoice();
            return s_instance;
        }

        protected DialogSteamInviteChoice()
        {
            ClientDock = UIWidget.ClientDockType.MiddleCenter;
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SetBackground("UI\\pause_menu", 90, 60);

            AddMenuItem(0, -TBSGameManager.DlgLineSpace, TBS.Properties.AllResources.DLG_PARSE_INVITEBYNAME, "ShowcardGothicTitle");
            AddMenuItem(0, 0, TBS.Properties.AllResources.DLG_PARSE_INVITEBYSTEAM, "ShowcardGothicTitle");
            AddMenuItem(0, TBSGameManager.DlgLineSpace, TBS.Properties.AllResources.FE_BACK, "ShowcardGothicTitle");
        }

        /// <summary>
        /// Index 0 opens the invite-by-name dialog and index 1 opens the Steam friend list. Index
        /// 2, the back row, triggers nothing in this method.
        /// </summary>
        protected override void OnSelected(int menuIndex)
        {
            if (menuIndex == 0)
            {
                World.Instance.GameManager.AddDialog(DialogParseInvite.Create());
            }
            else if (menuIndex == 1)
            {
                World.Instance.GameManager.AddDialog(DialogParseSteamInvite.Create());
            }
        }
    }


    /// <summary>
    /// Friend-list invite dialog. The same object is reused across showings, so Start resets the
    /// per-showing state each time it opens.
    /// </summary>
    public class DialogParseSteamInvite : Dialog
    {
        private static DialogParseSteamInvite s_instance;
        /// <summary>
        /// m_bLoaded gates input through the Enabled getter. m_bDone is what IsDone reports, and it
        /// is set by both Select and Cancel.
        /// </summary>
        bool m_bLoaded, m_bDone;
        ScrollingListBox m_friends;
        UILabel m_title;
        TBSFEMenuButton m_back;
        UILabel m_none;

        /// <summary>
        /// The instance is built once, but PlayerIndex is refreshed on every call, so the
        /// controller check in the button handlers follows whichever controller is first at the
        /// time the dialog is requested.
        /// </summary>
        public static Dialog Create()
        {
            if (s_instance == null)
                s_instance = new DialogParseSteamInvite();
            s_instance.PlayerIndex = Screen.GetFirstController();
            return s_instance;
        }

        public override bool Enabled
        {
            // A disabled dialog hides the back button rather than disabling it.
            set
            {
                base.Enabled = value;
                m_friends.Enabled = value;
                m_none.Enabled = value;
                m_back.Visible = value;
            }
            get
            {
                // Reports false until LoadFriends has finished, so all the pad, key and wheel
                // handlers that test Enabled ignore input during loading.
                return base.Enabled && m_bLoaded;
            }
        }
        public override bool Visible
        {
            set
            {
                base.Visible = value;
                m_friends.Visible = value;
                // The message label is shown only while the list is empty, for example during
                // loading or when there are no friends. It is always hidden when the dialog is
                // hidden.
                if (value)
                    m_none.Visible = m_friends.Items.Count <= 0;
                else
                    m_none.Visible = false;
            }
            get { return base.Visible; }
        }

        protected DialogParseSteamInvite() : base()
        {
            m_friends = new ScrollingListBox();
            m_friends.Color_Selected = TBSGameManager.DlgText_Selected;
            m_friends.Color_Unselected = TBSGameManager.DlgText_Normal;
            m_friends.Color_Disabled = TBSGameManager.DlgText_Disabled;
            m_friends.DropShadow_Selected = TBSGameManager.DlgDrpShdw_Highlight;
            m_friends.DropShadow_Unselected = TBSGameManager.DlgDrpShdw_Normal;
            m_friends.FontName = "ShowcardGothicUIBigger";
            m_friends.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_friends.ScrollBarEnabled = true;

            m_none = new UILabel();
            m_none.HorizontalAlignment = TextActor.Alignment.Center;
            m_none.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_none.ClientPosition = new Vector2(0f, 0f);
            m_none.Color = TBSGameManager.DlgText_Normal;
            m_none.FontName = "ShowcardGothicUIMed";

            m_title = new UILabel();
            m_title.HorizontalAlignment = TextActor.Alignment.Center;
            m_title.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_title.Color = TBSGameManager.DlgText_Normal;
            m_title.FontName = "IGMenuTitle";
            m_title.AddText(TBS.Properties.AllResources.FE_NET_MATCH_INVITE);

            m_back = new TBSFEMenuButton(InputManager.GamePadButton.B);
            m_back.HasFrame = false;
            m_back.ClientDock = UIWidget.ClientDockType.BottomLeft;
            m_back.HorizontalAlignment = TextActor.Alignment.Center;
            m_back.FontName = "ShowcardGothicUIBigger";
            m_back.Text = TBS.Properties.AllResources.FE_BACK;
            m_back.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            m_back.TextColor_Normal = TBSGameManager.DlgText_Normal;
            m_back.TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            m_back.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            m_back.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            m_back.Color = TBSGameManager.DlgText_Normal;
            // The back button is attached only as a child of the list. Start and Stop never add it
            // to or remove it from the world on their own.
            m_friends.AddChild(m_back);

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            SetBackground("UI\\pause_menu",
                180, 90);
            m_friends.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_friends.ScreenSize = new Vector2(260, 400);
            // Converts the dialog line spacing from window pixels into base-resolution units. For
            // example, a spacing of 40 with a base height of 720 and a window height of 1080 gives
            // 26.67, and the int cast truncates that to 26.
            m_friends.ItemScreenOffset = (int)((float)TBSGameManager.DlgLineSpace * (float)UIWidget.BaseWindowHeight / World.Instance.Camera.WindowHeight);
            m_friends.ClientPosition = new Vector2(-10, -190);
            m_title.ClientPosition = new Vector2(0, -260);
            m_back.ClientPosition = new Vector2(-130, -10);
        }

        /// <summary>
        /// Builds one list row. userData is stored untyped, and Select unboxes it as a SteamID, so
        /// a value of any other type would throw there.
        /// </summary>
        private UILabel CreateLabel(string gamertag, object userData)
        {
            UILabel l = new UILabel();
            l.FontName = m_friends.FontName;
            l.HorizontalAlignment = TextActor.Alignment.Center;
            l.UserData = userData;
            l.AddText(gamertag);
            l.Text = gamertag;
            return l;
        }

        public override void Start()
        {
            base.Start();

            // The handlers are registered here and removed in Stop with the same button/key and
            // delegate pairs. A Start without a matching Stop would leave them attached.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnSelectButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            // Both flags must be reset because the single instance is reused. Without this, a
            // second showing would start already done or already loaded.
            m_bDone = false;
            m_bLoaded = false;
            // Clearing the list stops a reopened dialog from adding the friends a second time on
            // top of the previous rows.
            m_friends.Items.Clear();
            m_friends.HasFocus = false;
            // Shows the loading text until LoadFriends either replaces it with the empty message
            // or hides it.
            m_none.Clear();
            m_none.AddText(TBS.Properties.AllResources.UI_LOADING);
            m_none.ClientPosition = new Vector2(0f, 0f);
            m_none.Visible = true;
            World.Instance.Add(m_friends, "UI");
            World.Instance.Add(m_none, "UI");
            World.Instance.Add(m_title, "UI");
            // The frame is sized from the list, title and back button, so it has to be computed
            // after their sizes are set.
            UpdateBackground();

            // Loads the friends last, after the widgets are added to the world, on the game
            // thread that updates and draws the list.
            LoadFriends(null);
        }

        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();
            // The window size may change on a device reset, so the frame is recomputed from the
            // new camera dimensions.
            UpdateBackground();
        }

        /// <summary>
        /// Builds a box centred on the window. It is twice the list's adjusted width, and as tall
        /// as the list plus 92 pixels above and 55 below. The box is then grown to cover the title
        /// and the back button.
        /// </summary>
        void UpdateBackground()
        {
            BoundingBox2D screen = new BoundingBox2D();

            float offsetX = World.Instance.Camera.WindowWidth * 0.5f;
            float offsetY = World.Instance.Camera.WindowHeight * 0.5f;

            float offsetH = 92f;
            float offsetH2 = 55f;

            // For example, in a 1280×720 window with an adjusted list size of 260×400, Min is
            // (640-260, 360-200-92) = (380, 68) and Max is (640+260, 360+200+55) = (900, 615).
            screen.Min = new Vector2(offsetX - m_friends.ResolutionAdjustedScreenSize.X, offsetY - m_friends.ResolutionAdjustedScreenSize.Y / 2 - offsetH);
            screen.Max = new Vector2(offsetX + m_friends.ResolutionAdjustedScreenSize.X, offsetY + m_friends.ResolutionAdjustedScreenSize.Y / 2 + offsetH2);

            screen = BoundingBox2D.CreateMerged(screen, m_title.ResolutionAdjustedScreenBoundingBox);
            screen = BoundingBox2D.CreateMerged(screen, m_back.ResolutionAdjustedScreenBoundingBox);
            UpdateBackground(screen);
        }

        /// <summary>
        /// Undoes Start: it drops focus, removes the same six input handlers and takes the three
        /// widgets back out of the world.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            m_friends.HasFocus = false;

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnSelectButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            World.Instance.Remove(m_friends);
            World.Instance.Remove(m_none);
            World.Instance.Remove(m_title);
        }

        /// <summary>
        /// Runs on the game thread, called from Start, so m_friends and m_none are only touched
        /// there. Any exception from Steam or the list is swallowed, and m_bLoaded is
        /// still set at the end so the dialog becomes usable either way.
        /// </summary>
        void LoadFriends(object state)
        {
            try
            {
                // A count of zero or less takes the empty branch. In that case the list stays
                // empty and never gains focus.
                int friends = Steam.Instance.Friends.GetFriendCount(SteamTypes.FriendFlags.All);
                if (friends <= 0)
                {
                    m_none.Visible = true;
                    m_none.Clear();
                    m_none.AddText(TBS.Properties.AllResources.DLG_LBOARDS_NOENTRIES);
                }
                else
                {
                    // Names are gathered into plain structs first so the list can be sorted before
                    // any rows are created.
                    List<FriendData> userCache = new List<FriendData>();
                    for (int i=0; i<friends; i++)
                    {
                        FriendData d = new FriendData();
                        d.Id = Steam.Instance.Friends.GetFriendByIndex(i, SteamTypes.FriendFlags.All);
                        d.PersonaName = Steam.Instance.Friends.GetFriendPersonaName(d.Id);
                        userCache.Add(d);
                    }

                    // The sort compares persona names without regard to case under the current
                    // culture. A null name compares equal to anything.
                    AngelXNA.Util.SortUtil.InsertionSort(userCache, FriendCompare.Instance);
                    for (int i = 0; i < userCache.Count; i++)
                    {
                        // Each row shows the persona name and keeps the SteamID as UserData, which
                        // Select and TouchUpEvent rely on.
                        m_friends.AddItem(CreateLabel(userCache[i].PersonaName, userCache[i].Id));
                    }

                    m_none.Visible = false;
                    // Focus is given only when at least one friend was added.
                    m_friends.HasFocus = true;
                }
            }
            catch
            {
            }
            m_bLoaded = true;
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        /// <summary>
        /// One friend as read from Steam: the display name used for sorting and the ID used for the
        /// invite.
        /// </summary>
        struct FriendData
        {
            public string PersonaName;
            public SteamTypes.SteamID Id;
        }
        /// <summary>
        /// Case-insensitive name ordering, shared through the static Instance field rather than
        /// being built per sort.
        /// </summary>
        private class FriendCompare : IComparer<FriendData>
        {
            public FriendCompare()
            {
            }

            public int Compare(FriendData p1, FriendData p2)
            {
                // If either name is null, the comparison reports equality, so String.Compare is
                // never called with a null name.
                if (p1.PersonaName == null || p2.PersonaName == null)
                    return 0;

                return String.Compare(p1.PersonaName, p2.PersonaName, StringComparison.CurrentCultureIgnoreCase);
            }

            public static FriendCompare Instance = new FriendCompare();
        }
        /// <summary>
        /// Holds the chosen friend's SteamID so that the ConfirmUserName callback can look the
        /// friend up again when it runs.
        /// </summary>
        public class ParseSteamInvite
        {
            public SteamTypes.SteamID m_steamId;

            public ParseSteamInvite(SteamTypes.SteamID id)
            {
                m_steamId = id;
            }
            public void ConfirmUserName(string userName)
            {
                // A null user name is treated as "no account for this Steam friend". The Steam
                // persona name is shown in the not-found message, and no invite is made.
                if (userName == null)
                {
                    World.Instance.GameManager.AddDialog(new DialogParseSteamUserNotFound(Steam.Instance.Friends.GetFriendPersonaName(m_steamId)));
                    return;
                }

                // The invite is created from the name passed in, before the name check. The
                // differing-name message is therefore informational and does not stop the invite.
                AsyncGameList.Instance.CreateInvite(userName);

                string parseName = Steam.Instance.Friends.GetFriendPersonaName(m_steamId);
                // The local parseName holds the Steam persona name and is passed as the steamName
                // argument. The message appears only when the two names differ ignoring case, for
                // example "Bob" against "bob" shows nothing.
                if (parseName != null && String.Compare(parseName, userName, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    World.Instance.GameManager.AddDialog(new DialogParseSteamUserDiffName(parseName, userName));
                }

                // If the army-select screen is current, it refreshes its invited-player display.
                // On any other screen this step is skipped.
                ScreenAsyncArmySelect s = World.Instance.GameManager.GetCurrentScreen() as ScreenAsyncArmySelect;
                if (s != null)
                {
                    s.UpdateInvitedPlayers();
                }
            }
        }

        /// <summary>
        /// Ignored while the dialog is disabled or still loading, or when another controller
        /// pressed the button, unless UseAnyController is set.
        /// </summary>
        public void OnSelectButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || (!UseAnyController && (int)PlayerIndex != controllerIndex))
                return;
            // The dialog is marked done even when nothing is selected, so pressing A on an empty
            // list simply closes it.
            m_bDone = true;
            Select();
        }
        /// <summary>
        /// Keyboard input has no controller index, so only the Enabled check applies.
        /// </summary>
        public void OnSelectKeyDown(object o, Keys key)
        {
            if (Enabled)
            {
                m_bDone = true;
                Select();
            }
        }
        public void OnCancelButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || (!UseAnyController && (int)PlayerIndex != controllerIndex))
                return;
            Cancel();
        }
        public void OnCancelKeyDown(object o, Keys key)
        {
            if (Enabled)
                Cancel();
        }

        protected void Select()
        {
            m_bDone = true;

            // An empty list or a selection out of range returns here with the dialog already
            // marked done and no invite requested.
            if (m_friends.SelectedIndex < 0 || m_friends.SelectedIndex >= m_friends.Items.Count)
                return;

            SteamTypes.SteamID id = (SteamTypes.SteamID)m_friends.Items[m_friends.SelectedIndex].UserData;

            // The game manager is cast to the net async manager, and the cast throws if it is
            // another type. The lookup takes the ID as a 64-bit number, and the callback receives
            // the matching user name, or null when there is none.
            ParseSteamInvite p = new ParseSteamInvite(id);
            ((AngelXNA.Net.NetAsyncGameManager) World.Instance.GameManager).ConfirmUserBySteamId(id.AsUInt64, p.ConfirmUserName);

        }

        /// <summary>
        /// Cancel only marks the dialog done and sends no request.
        /// </summary>
        protected void Cancel()
        {
            m_bDone = true;
        }

        //-----------------------------------------
        // MOUSE events
        //-----------------------------------------
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // A left click on the back button cancels. A right click anywhere cancels. Any other
            // click falls through to the list.
            if (button == InputManager.MouseButton.Left)
            {
                if (m_back.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    Cancel();
                    return true;
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                Cancel();
                return true;
            }

            // The list handles the click itself. A row is selected only if the list reports that
            // it handled the click and the selected row is in range and enabled.
            if (m_friends.MouseDownEvent(screenCoordinates, button))
            {
                if (m_friends.SelectedIndex >= 0 && m_friends.SelectedIndex < m_friends.Items.Count && m_friends.Items[m_friends.SelectedIndex].Enabled)
                {
                    Select();
                }
            }
            // Always returns true, so mouse clicks never pass to whatever lies under the dialog.
            return true;
        }

        public override bool MouseWheelEvent(int scrollValue, int delta)
        {
            if (Enabled)
            {
                // A negative delta, a wheel turn toward the user, moves the selection one row
                // down. A positive delta moves it up, clamped at both ends. For example, with 3
                // rows and index 2, a negative delta does nothing.
                if (delta < 0)
                {
                    if (m_friends.SelectedIndex < m_friends.Items.Count - 1)
                        m_friends.SelectedIndex++;
                }
                else if (delta > 0)
                {
                    if (m_friends.SelectedIndex > 0)
                        m_friends.SelectedIndex--;
                }
            }

            return base.MouseWheelEvent(scrollValue, delta);
        }

        /// <summary>
        /// Hover is not forwarded while the pointer is over the back button, which is a child of
        /// the list. The event is always consumed.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            if (!m_back.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                m_friends.MouseMotionEvent(screenCoordinates);
            return true;
        }

        /// <summary>
        /// Over the back button, the list does not see the touch. The event is reported as
        /// unhandled, and TouchUpEvent does the actual selection.
        /// </summary>
        public override bool TouchDownEvent(int id, Microsoft.Xna.Framework.Vector2 screenCoordinates)
        {
            if (!m_back.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                m_friends.TouchDownEvent(id, screenCoordinates);
            return false;
        }

        public override bool TouchMotionEvent(int id, Microsoft.Xna.Framework.Vector2 screenCoordinates)
        {
            return false;
        }

        /// <summary>
        /// The back button is checked first. After that, the first enabled row whose box contains
        /// the point becomes the selection and is selected right away.
        /// </summary>
        public override bool TouchUpEvent(int id, Microsoft.Xna.Framework.Vector2 screenCoordinates)
        {
            BoundingBox2D b = m_back.ResolutionAdjustedScreenBoundingBox;
            if (b.Contains(screenCoordinates))
            {
                Cancel();
                return true;
            }

            for (int i=0; i<m_friends.Items.Count; i++)
            {
                if (m_friends.Items[i].Enabled)
                {
                    if (m_friends.Items[i].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                    {
                        m_friends.SelectedIndex = i;
                        Select();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only a drag on the first touch is passed to the list, for scrolling. Other gestures are
        /// left unhandled.
        /// </summary>
        public override bool TouchGestureEvent(GestureManager.Touch[] touches)
        {
            if (touches.Length > 0 && touches[0].type == GestureManager.Touch.Type.Drag)
            {
                m_friends.TouchGestureEvent(touches);
                return true;
            }
            
            return false;
        }
    }

    /// <summary>
    /// One-button message naming the Steam persona for whom no matching user was found.
    /// </summary>
    class DialogParseSteamUserNotFound : DialogMessage
    {
        public DialogParseSteamUserNotFound(string userName)
            : base(string.Format(TBS.Properties.AllResources.DLG_PARSE_INVITE_NOSTEAMNAME, userName), TBS.Properties.AllResources.DLG_OK)
        {
            SetBackground("UI\\dialogue_confirm", 85, 90);
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            FontName = "ShowcardGothicTitle";
        }
    }

    /// <summary>
    /// One-button message that shows the Steam name first and the user name second in the formatted
    /// text.
    /// </summary>
    class DialogParseSteamUserDiffName : DialogMessage
    {
        public DialogParseSteamUserDiffName(string steamName, string parseName)
            : base(string.Format(TBS.Properties.AllResources.DLG_PARSE_STEAMUSERDIFFNAME, steamName, parseName), TBS.Properties.AllResources.DLG_OK)
        {
            SetBackground("UI\\dialogue_confirm", 85, 90);
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            FontName = "ShowcardGothicTitle";
        }
    }
}
