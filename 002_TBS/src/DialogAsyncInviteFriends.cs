/*
 * Shows a dialog that lists the first signed-in gamer's friends so the player can pick one to
 * invite into an asynchronous match. Create reuses one shared instance, so Start must reset it
 * each time it opens. Start binds the input handlers, clears the list, shows a loading message,
 * adds the widgets to the world's UI layer and then fills the list with LoadFriends; Stop reverses
 * the bindings and removals. Select and cancel input from pad, keys, mouse and touch sets the done
 * flag that IsDone reports. Select also passes the chosen label's text to
 * AsyncGameList.CreateInvite when a valid item is selected.
 */
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.Input;
using TBS.Properties;
using AngelXNA.Actors;
using AngelXNA;

namespace TBS
{
    /// <summary>
    /// List box that moves its selection one enabled item at a time in response to wheel notches or
    /// accumulated vertical drag. It ignores touch-down, so taps are left to the owning dialog.
    /// </summary>
    class ScrollingListBox : UIListBox
    {
        /// <summary>
        /// Vertical drag distance summed since the last step; it is reset to zero after each step
        /// and on DragDone.
        /// </summary>
        float m_dragDelta;

        /// <summary>
        /// Keeps the current selection if it is in range; otherwise it falls back to the first
        /// enabled item, which is what GetNextEnabledIndex(-1) finds.
        /// </summary>
        protected override void OnFocusGained()
        {
            if (m_selIndex >= 0 && m_selIndex < m_items.Count)
            {
                Select(m_selIndex, false);
            }
            else
            {
                Select(GetNextEnabledIndex(-1), false);
            }
        }

        /// <summary>
        /// Uses the same rule as on focus gain, so the selection stays valid whichever way focus
        /// changes.
        /// </summary>
        protected override void OnFocusLost()
        {
            if (m_selIndex >= 0 && m_selIndex < m_items.Count)
            {
                Select(m_selIndex, false);
            }
            else
            {
                Select(GetNextEnabledIndex(-1), false);
            }
        }

        /// <summary>
        /// Returns false without acting, so taps are not consumed here.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }
        /// <summary>
        /// A positive delta steps to the previous enabled item and a negative one to the next,
        /// stopping at either end. The event is always reported as handled.
        /// </summary>
        public override bool MouseWheelEvent(int scrollValue, int delta)
        {
            if (delta > 0 && m_selIndex > 0)
            {
                Select(GetPrevEnabledIndex(m_selIndex), false);
            }
            else if (delta < 0 && m_selIndex < m_items.Count - 1)
            {
                Select(GetNextEnabledIndex(m_selIndex), false);
            }

            return true;
        }
        public override bool TouchGestureEvent(GestureManager.Touch[] touches)
        {
            if (touches[0].type == GestureManager.Touch.Type.Drag)
            {
                // Only the first touch is read, and its Y movement is accumulated across drag
                // events.
                m_dragDelta += (touches[0].curPos.Y - touches[0].lastPos.Y);
                // A step happens once the total passes twice DragLength in either direction. For
                // example, with DragLength 10, moves of -8, -8 and -8 sum to -24, which is below
                // -20, so the previous item is selected and the total resets to 0.
                if (m_dragDelta < -GestureManager.DragLength * 2)
                {
                    m_dragDelta = 0;
                    if (m_selIndex > 0)
                    {
                        Select(GetPrevEnabledIndex(m_selIndex), false);
                    }
                }
                else if (m_dragDelta > GestureManager.DragLength * 2)
                {
                    m_dragDelta = 0;
                    if (m_selIndex < m_items.Count - 1)
                    {
                        Select(GetNextEnabledIndex(m_selIndex), false);
                    }
                }
            }
            else if(touches[0].type == GestureManager.Touch.Type.DragDone)
            {
                // Ending a drag discards any leftover distance, so the next drag starts from zero.
                m_dragDelta = 0;

                return true;
            }
            return false;
        }

        /*
         * Calculates a bounding box around all visible widgets on this list.
         */
        public BoundingBox2D GetVisibleBoundingBox()
        {
            // The list's own box is only a fallback for when no item is visible. The first visible
            // item replaces it rather than being merged into it.
            BoundingBox2D bounds = this.ScreenBoundingBox;
            bool inited = false;
            for (int i = 0; i < m_items.Count; i++)
            {
                UIWidget w = m_items[i];
                if (w.Visible)
                {
                    if (!inited)
                    {
                        bounds = w.ScreenBoundingBox;
                        inited = true;
                    }
                    else
                    {
                        bounds = BoundingBox2D.CreateMerged(bounds, w.ScreenBoundingBox);
                    }
                }
            }

            return bounds;
        }
    }

    public class DialogAsyncInviteFriends : Dialog
    {
        /// <summary>
        /// Shared instance returned by Create; its widgets are built once in the constructor and
        /// reused on every opening.
        /// </summary>
        static DialogAsyncInviteFriends s_instance;

        /// <summary>
        /// Stays false until LoadFriends finishes. The Enabled getter reports false until then,
        /// which blocks the pad and key handlers.
        /// </summary>
        bool m_bLoaded;
        /// <summary>
        /// Set by Select and Cancel, read by IsDone, and cleared again in Start.
        /// </summary>
        bool m_bDone;
        ScrollingListBox m_friends;
        UILabel m_title;
        TBSFEMenuButton m_back;
        UILabel m_none;

        /// <summary>
        /// Constructs the dialog only on the first call. Later calls just retarget PlayerIndex on
        /// the same object.
        /// </summary>
        public static Dialog Create(PlayerIndex pi)
        {
            if (s_instance == null)
            {
                s_instance = new DialogAsyncInviteFriends();
            }
            s_instance.PlayerIndex = pi;

            return s_instance;
        }

        /// <summary>
        /// The getter also requires the friend list to have loaded. The setter passes the state on
        /// to the list and the empty label, but toggles the back button's visibility rather than
        /// its enabled state.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled && m_bLoaded;
            }
            set
            {
                base.Enabled = value;
                m_friends.Enabled = value;
                m_none.Enabled = value;
                m_back.Visible = value;
            }
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
                m_friends.Visible = value;

                if (value)
                {
                    // The empty or loading label is shown only while the list holds no items.
                    m_none.Visible = m_friends.Items.Count <= 0;
                }
                else
                {
                    m_none.Visible = false;
                }
            }
        }

        /// <summary>
        /// Builds the widgets once. Because BaseResolutionAdjust is None, the positions set below
        /// are fixed pixel offsets from their docks.
        /// </summary>
        protected DialogAsyncInviteFriends()
            : base()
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
            m_none.ClientPosition = new Vector2(0, 0);
            m_none.Color = TBSGameManager.DlgText_Normal;
            m_none.FontName = "ShowcardGothicUIMed";

            m_title = new UILabel();
            m_title.HorizontalAlignment = TextActor.Alignment.Center;
            m_title.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_title.Color = TBSGameManager.DlgText_Normal;
            m_title.FontName = "IGMenuTitle";
            m_title.AddText(AllResources.FE_NET_MATCH_INVITE);

            m_back = new TBSFEMenuButton(InputManager.GamePadButton.B);
            m_back.HasFrame = false;
            m_back.ClientDock = UIWidget.ClientDockType.BottomRight;
            m_back.HorizontalAlignment = TextActor.Alignment.Center;
            m_back.FontName = "ShowcardGothicUIBigger";
            m_back.Text = AllResources.FE_BACK;
            m_back.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            m_back.TextColor_Normal = TBSGameManager.DlgText_Normal;
            m_back.TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            m_back.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            m_back.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            m_back.Color = TBSGameManager.DlgText_Normal;

            // The back button is a child of the list. Start adds only the list, the empty label
            // and the title to the world.
            m_friends.AddChild(m_back);

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            SetBackground(@"UI\pause_menu", 78, 40);

            m_friends.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_title.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_back.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_none.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;

            m_friends.ClientPosition = new Vector2(-5, -105);
            m_friends.ScreenSize = new Vector2(215, 216);

            // Item spacing is the shared dialog line spacing less 6.
            m_friends.ItemScreenOffset = TBSGameManager.DlgLineSpace - 6;

            m_title.ClientPosition = new Vector2(0, -150);
            m_back.ClientPosition = new Vector2(-100, 0);
        }

        /// <summary>
        /// Handlers are bound before m_bLoaded is cleared. Because Enabled reads false until
        /// loading completes, any presses in that window are ignored.
        /// </summary>
        public override void Start()
        {
            base.Start();
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnSelectButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnCancelKeyDown, this);

            m_bDone = false;
            m_bLoaded = false;
            // The items from a previous opening are removed because the instance is reused.
            m_friends.Items.Clear();
            m_friends.HasFocus = false;
            m_none.Clear();
            m_none.AddText(AllResources.UI_LOADING);
            m_none.ClientPosition = new Vector2(0, 0);
            m_none.Visible = true;

            World.Instance.Add(m_friends, "UI");
            World.Instance.Add(m_none, "UI");
            World.Instance.Add(m_title, "UI");

            // The background is sized after the widgets are set up, because it reads their
            // adjusted sizes.
            UpdateBackground();

            // Friends load last, on the game thread that updates and draws the list.
            LoadFriends(null);
        }

        /// <summary>
        /// The background bounds depend on the camera's window size, so they are recomputed after a
        /// device reset.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();
            UpdateBackground();
        }

        /// <summary>
        /// Builds a box around the window centre that is twice the list width wide, with the list
        /// height plus 92 above and 55 below. It then merges in the title and back button. For
        /// example, an 800x480 window with a 215x216 list gives a box from (185, 40) to (615, 403)
        /// before the merges.
        /// </summary>
        private void UpdateBackground()
        {
            BoundingBox2D bounds = new BoundingBox2D();
            float x = World.Instance.Camera.WindowWidth * 0.5f;
            float y = World.Instance.Camera.WindowHeight * 0.5f;
            float listYShift = 92; // Title is up higher, Scrolling list is down lower
            float listYBottomShift = 55; // Scrolling list needs to go lower due to bigger line feeds

            // Grab bounds of scrolling list, title, and back button
            bounds.Min = new Vector2(x - m_friends.ResolutionAdjustedScreenSize.X, y - (m_friends.ResolutionAdjustedScreenSize.Y / 2.0f) - listYShift);
            bounds.Max = new Vector2(x + m_friends.ResolutionAdjustedScreenSize.X, y + (m_friends.ResolutionAdjustedScreenSize.Y / 2.0f) + listYBottomShift);
            bounds = BoundingBox2D.CreateMerged(bounds, m_title.ResolutionAdjustedScreenBoundingBox);
            bounds = BoundingBox2D.CreateMerged(bounds, m_back.ResolutionAdjustedScreenBoundingBox);

            UpdateBackground(bounds);
        }

        public override void Stop()
        {
            base.Stop();
            m_friends.HasFocus = false;
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnSelectButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnCancelKeyDown, this);

            World.Instance.Remove(m_friends);
            World.Instance.Remove(m_none);
            World.Instance.Remove(m_title);
        }

        /// <summary>
        /// Reads friends from the first signed-in gamer. A null or empty collection replaces the
        /// loading text with the no-entries text. Otherwise the list gets focus and one label per
        /// friend, in collection order. m_bLoaded is set in both cases, which enables input.
        /// </summary>
        private void LoadFriends(object state)
        {
            SignedInGamer sg = World.Instance.GameManager.GetFirstSignedInGamer();
            FriendCollection players = sg.GetFriends();
            if (players == null || players.Count <= 0)
            {
                m_none.Visible = true;
                m_none.Clear();
                m_none.AddText(AllResources.DLG_LBOARDS_NOENTRIES);
            }
            else
            {
                m_none.Visible = false;
                m_friends.HasFocus = true;
                for (int i = 0; i < players.Count; i++)
                {
                    m_friends.AddItem(CreateLabel(players[i].Gamertag, players[i]));
                }
            }
            m_bLoaded = true;
        }

        /// <summary>
        /// The gamertag goes into both the drawn text and Text, because Select reads Text back to
        /// address the invite. The friend object itself is kept as UserData.
        /// </summary>
        private UILabel CreateLabel(string gamertag, object userData)
        {
            UILabel label = new UILabel();
            label.FontName = m_friends.FontName;
            label.HorizontalAlignment = TextActor.Alignment.Center;
            label.UserData = userData;
            label.AddText(gamertag);
            label.Text = gamertag;

            return label;
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        /// <summary>
        /// Ignores presses while the dialog is disabled or still loading. Unless UseAnyController
        /// is set, it also ignores presses from any controller other than the owning one.
        /// </summary>
        public void OnSelectButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (Enabled == false || (UseAnyController == false && (int)PlayerIndex != controllerIndex))
            {
                return;
            }
            m_bDone = true;
            Select();
        }

        /// <summary>
        /// The keyboard path has no controller check, only the Enabled check.
        /// </summary>
        public void OnSelectKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
        {
            if (Enabled == true)
            {
                m_bDone = true;
                Select();
            }
        }

        public void OnCancelButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (Enabled == false || (UseAnyController == false && (int)PlayerIndex != controllerIndex))
            {
                return;
            }
            Cancel();
        }

        public void OnCancelKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
        {
            if (Enabled == true)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Marks the dialog done even when nothing valid is selected. For example, with an empty
        /// list and SelectedIndex -1, it closes without creating an invite.
        /// </summary>
        protected void Select()
        {
            m_bDone = true;
            if (m_friends.SelectedIndex >= 0 && m_friends.SelectedIndex < m_friends.Items.Count)
            {
                AsyncGameList.Instance.CreateInvite(m_friends.Items[m_friends.SelectedIndex].Text);
            }
        }

        /// <summary>
        /// Closes the dialog without creating an invite.
        /// </summary>
        protected void Cancel()
        {
            m_bDone = true;
        }

        /// <summary>
        /// A left click on the back button cancels, and a right click anywhere cancels. Any other
        /// click goes to the list, and if the list handles it and its selection is an enabled item,
        /// that item is invited at once. Clicks are always reported as handled.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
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

            if (m_friends.MouseDownEvent(screenCoordinates, button))
            {
                if (m_friends.SelectedIndex >= 0 && m_friends.SelectedIndex < m_friends.Items.Count &&
                    m_friends.Items[m_friends.SelectedIndex].Enabled == true)
                {
                    // Auto-select this item, sweet!
                    Select();
                }
            }

            return true;
        }

        /// <summary>
        /// Moves SelectedIndex by exactly one, without skipping disabled items, before also passing
        /// the wheel event to the base dialog.
        /// </summary>
        public override bool MouseWheelEvent(int scrollValue, int delta)
        {
            if (Enabled == true)
            {
                if (delta < 0)
                {
                    if (m_friends.SelectedIndex < m_friends.Items.Count - 1)
                    {
                        ++m_friends.SelectedIndex;
                    }
                }
                else if (delta > 0)
                {
                    if (m_friends.SelectedIndex > 0)
                    {
                        --m_friends.SelectedIndex;
                    }
                }
            }
            return base.MouseWheelEvent(scrollValue, delta);
        }

        /// <summary>
        /// Motion over the back button is not forwarded, so the list's hover selection does not
        /// change there. Motion is always reported as handled.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            if (!m_back.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                m_friends.MouseMotionEvent(screenCoordinates);
            }
            return true;
        }

        /// <summary>
        /// The forwarded touch is ignored by the list, and this handler always returns false.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (!m_back.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                m_friends.TouchDownEvent(id, screenCoordinates);
            }
            // Eat all other touches...
            return false;
        }

        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        /// <summary>
        /// Tapping the back button cancels. Otherwise the first enabled item whose box contains the
        /// point becomes selected and is invited. Returns false when nothing is hit.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            BoundingBox2D bounds;

            bounds = m_back.ResolutionAdjustedScreenBoundingBox;
            if (bounds.Contains(screenCoordinates))
            {
                Cancel();
                return true;
            }

            for (int i = 0; i < m_friends.Items.Count; i++)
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
        /// Only Drag gestures reach the list, and only after the touch array is checked to be
        /// non-empty. A drag is reported as handled.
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
}
