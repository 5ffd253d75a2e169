/*
 * Keeps a list of UILabel items and an optional title, puts them in the World's "UI" layer when
 * the dialog starts (or at once if it is already on top), and takes them out again in Stop. Start
 * registers the select and cancel delegates on InputManager and Stop removes the same set with the
 * same owner, so the two lists must stay matched. Stick and key navigation runs in Update behind
 * m_inputDelay, while mouse and touch arrive through the pointer event overrides. Both kinds of
 * input move m_curMenuIndex through Highlight and end in Select or Cancel, which set m_bDone
 * before calling the overridable hook. A background set on the base class is fitted to the merged
 * bounds of the items and title on start and after a graphics device reset.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;

namespace AngelXNA.UI
{
    /// <summary>
    /// Dialog showing a vertical list of text items under an optional title. Up and down (stick,
    /// d-pad or keys) move the highlight over the enabled items, A, Enter or Space select the
    /// highlighted one, B, Back or Escape cancel; the mouse and touch highlight and select what
    /// they point at. Selecting closes the dialog unless OnSelected clears m_bDone.
    /// </summary>
    public class DialogMenuList : Dialog
    {
        /// <summary>
        /// Order in this list is the order for up/down stepping and hit testing, and the index
        /// given to OnSelected is a position in it.
        /// </summary>
        protected List<UILabel> m_menuItems = new List<UILabel>();
        /// <summary>
        /// -1 means nothing is highlighted; Highlight only ever stores an index in range or -1.
        /// </summary>
        protected int m_curMenuIndex = -1;
        protected UILabel m_title;
        /// <summary>
        /// Set just before each Select and on each gamepad or mouse highlight, so it holds the kind
        /// of input that made the choice when OnSelected runs.
        /// </summary>
        protected ScreenMenu.SelectInputType m_selectType;
        /// <summary>
        /// -1 means no touch is being followed; only one finger drives the menu at a time.
        /// </summary>
        private int m_touchId = -1;

        /// <summary>
        /// Anchor that item and title positions are relative to.
        /// </summary>
        public UIWidget.ClientDockType ClientDock { get; set; }

        public DialogMenuList()
        {
            // Each item and title copies ClientDock when it is created, so changing it later does
            // not move labels already added.
            ClientDock = UIWidget.ClientDockType.MiddleCenter;
        }

        #region Building the menu

        /// <summary>
        /// Sets up font, dock, position, alignment and the normal colours; the callers add the text
        /// and image parts themselves.
        /// </summary>
        private UILabel CreateItem(float x, float y, string menuText, string font, TextActor.Alignment alignment)
        {
            UILabel item = new UILabel();
            item.FontName = font;
            item.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            item.ClientDock = ClientDock;
            item.ClientPosition = new Vector2(x, y);
            item.HorizontalAlignment = alignment;
            item.Color = TextColor_Normal;
            item.DropShadowColor = DropShadow_Normal;
            return item;
        }

        /// <summary>
        /// When the dialog is not on top, the item only waits in the list until Start lays it out
        /// and adds it.
        /// </summary>
        private void AddItem(UILabel item)
        {
            m_menuItems.Add(item);

            // Start has already run for a dialog on top, so the item joins the world here.
            if (IsActive())
            {
                // Laid out the same way Start lays out items before they join the world.
                item.CalcDisplay();
                World.Instance.Add(item, "UI");
            }
        }

        public void AddMenuItem(float x, float y, string menuText, string font)
        {
            AddMenuItem(x, y, menuText, font, TextActor.Alignment.Center);
        }

        public void AddMenuItem(float x, float y, string menuText, string font, TextActor.Alignment alignment)
        {
            UILabel item = CreateItem(x, y, menuText, font, alignment);
            item.AddText(menuText);
            AddItem(item);
        }

        /// <summary>
        /// An item with an image beside its text: before it when bImageFirst, after it otherwise.
        /// </summary>
        public void AddMenuItem(float x, float y, string menuText, string font, TextActor.Alignment alignment, string imageName, bool bImageFirst)
        {
            UILabel item = CreateItem(x, y, menuText, font, alignment);
            // The order of AddImage and AddText decides which part comes first in the label.
            if (bImageFirst)
            {
                item.AddImage(imageName);
                item.AddText(menuText);
            }
            else
            {
                item.AddText(menuText);
                item.AddImage(imageName);
            }
            AddItem(item);
        }

        /// <summary>
        /// A disabled item is shown in the disabled colour and is skipped by the highlight until
        /// it is enabled.
        /// </summary>
        public void AddMenuItemDisabled(float x, float y, string menuText, string font)
        {
            UILabel item = CreateItem(x, y, menuText, font, TextActor.Alignment.Center);
            item.AddText(menuText);
            // These override the normal colours CreateItem set; Enabled false makes the
            // next/previous search and HitTest skip the item, and Highlight keeps drawing it in
            // the disabled colour.
            item.Color = TextColor_Disabled;
            item.DropShadowColor = Color.Transparent;
            item.Enabled = false;
            AddItem(item);
        }

        /// <summary>
        /// The title is drawn in the highlight colour and centred, and it is never part of the
        /// highlight or hit testing.
        /// </summary>
        public void AddTitle(float x, float y, string menuText, string font)
        {
            // The old title leaves the world first, so only one title is ever shown.
            if (m_title != null && m_title.IsAddedToWorld)
            {
                World.Instance.Remove(m_title);
            }

            m_title = new UILabel();
            m_title.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_title.ClientDock = ClientDock;
            m_title.FontName = font;
            m_title.ClientPosition = new Vector2(x, y);
            m_title.Color = TextColor_Highlight;
            m_title.HorizontalAlignment = TextActor.Alignment.Center;
            m_title.AddText(menuText);

            // As with items, a dialog already on top shows the new title at once; otherwise Start
            // adds it.
            if (IsActive())
            {
                m_title.CalcDisplay();
                World.Instance.Add(m_title, "UI");
            }
        }

        #endregion Building the menu

        #region Start and stop

        public override void Start()
        {
            base.Start();

            // A touch left over from an earlier showing would otherwise keep blocking new touches.
            m_touchId = -1;

            // Items added while this dialog was already on top are in the world already.
            if (m_title != null)
            {
                m_title.CalcDisplay();
                if (!m_title.IsAddedToWorld)
                    World.Instance.Add(m_title, "UI");
            }

            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].CalcDisplay();
                if (!m_menuItems[i].IsAddedToWorld)
                    World.Instance.Add(m_menuItems[i], "UI");
            }

            // Runs after every label has been laid out and added, so the merged box covers all of
            // them.
            UpdateBackground();

            // Each delegate is assigned with this dialog as owner; Stop removes exactly these six.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnSelectButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            // GetNextEnabledIndex(-1) finds the first enabled item, or -1 so nothing is
            // highlighted; no sound is played for this first highlight.
            Highlight(GetNextEnabledIndex(-1), false);
            // Highlight just set m_inputDelay to INPUT_DELAY, so it is put back to
            // INITIAL_INPUT_DELAY as base.Start left it.
            m_inputDelay = Screen.INITIAL_INPUT_DELAY;
        }

        public override void Stop()
        {
            // Labels leave the world but stay in the lists, so a later Start adds the same ones
            // again.
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                World.Instance.Remove(m_menuItems[i]);
            }

            if (m_title != null)
            {
                World.Instance.Remove(m_title);
            }

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnSelectButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            // Called last; the base Stop removes the background.
            base.Stop();
        }

        /// <summary>
        /// Fits the background around every item and the title.
        /// </summary>
        protected virtual void UpdateBackground()
        {
            // With no items the background is not fitted at all, even when a title exists.
            if (m_background == null || m_menuItems.Count == 0)
            {
                return;
            }

            // Seeding with the first item means the merge never starts from an empty box.
            BoundingBox2D bounds = m_menuItems[0].ScreenBoundingBox;
            for (int i = 1; i < m_menuItems.Count; i++)
            {
                bounds = BoundingBox2D.CreateMerged(bounds, m_menuItems[i].ScreenBoundingBox);
            }

            if (m_title != null)
            {
                bounds = BoundingBox2D.CreateMerged(bounds, m_title.ScreenBoundingBox);
            }

            UpdateBackground(bounds);
        }

        #endregion Start and stop

        #region Highlight

        /// <summary>
        /// Next enabled item after index, wrapping round; -1 when none is enabled. An index of -1
        /// gives the first enabled item.
        /// </summary>
        protected int GetNextEnabledIndex(int index)
        {
            // Checks the item after index first and index itself last, so with only the current
            // item enabled it returns the current one. Example with 4 items and index 2: j runs 3,
            // 0, 1, 2. With no items the loop does not run and -1 is returned.
            for (int i = 1; i <= m_menuItems.Count; i++)
            {
                int j = (index + i) % m_menuItems.Count;
                if (j >= 0 && m_menuItems[j].Enabled)
                {
                    return j;
                }
            }

            return -1;
        }

        /// <summary>
        /// Previous enabled item before index, wrapping round; -1 when none is enabled.
        /// </summary>
        protected int GetPrevEnabledIndex(int index)
        {
            int count = m_menuItems.Count;
            for (int i = 1; i <= count; i++)
            {
                // C# % keeps the sign of the left side, so adding count and taking % again keeps j
                // in range. Example with 4 items and index 0: i = 1 gives (-1 % 4 + 4) % 4 = 3,
                // the last item.
                int j = ((index - i) % count + count) % count;
                if (m_menuItems[j].Enabled)
                {
                    return j;
                }
            }

            return -1;
        }

        /// <summary>
        /// Highlights the item at index (none for -1) and shows every other item as normal or
        /// disabled.
        /// </summary>
        protected virtual void Highlight(int index, bool bPlaySound)
        {
            // Any index outside the list, not only -1, clears the highlight.
            m_curMenuIndex = (index >= 0 && index < m_menuItems.Count) ? index : -1;

            for (int i = 0; i < m_menuItems.Count; i++)
            {
                UILabel item = m_menuItems[i];
                if (i == m_curMenuIndex)
                {
                    item.BounceCurveX = HighlightText_BounceCurveX;
                    item.BounceCurveY = HighlightText_BounceCurveY;
                    // Bounce is turned on only when at least one curve is set.
                    item.Bounce = (HighlightText_BounceCurveX != null) || (HighlightText_BounceCurveY != null);
                    item.Color = TextColor_Highlight;
                    item.DropShadowColor = DropShadow_Highlight;
                }
                else
                {
                    item.Bounce = false;
                    item.BounceCurveX = null;
                    item.BounceCurveY = null;
                    // Items that are not highlighted lose their bounce and go back to the normal
                    // or disabled look; disabled ones get no shadow.
                    item.Color = item.Enabled ? TextColor_Normal : TextColor_Disabled;
                    item.DropShadowColor = item.Enabled ? DropShadow_Normal : Color.Transparent;
                }
            }

            if (bPlaySound)
            {
                PlaySound_Highlight();
            }

            // A held stick or key steps one item per delay, not one per frame.
            m_inputDelay = Screen.INPUT_DELAY;
        }

        /// <summary>
        /// Whether the point lies on the item, widened by radius pixels.
        /// </summary>
        protected virtual bool MenuBoundingBoxContains(int menuIndex, Vector2 screenCoordinates, float radius)
        {
            // The radius widens the box; the mouse passes 2 pixels and touch passes 5.
            return m_menuItems[menuIndex].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates, radius);
        }

        /// <summary>
        /// Enabled item under the point, or -1.
        /// </summary>
        private int HitTest(Vector2 screenCoordinates, float radius)
        {
            // When widened boxes overlap, the earliest item in the list wins.
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (m_menuItems[i].Enabled && MenuBoundingBoxContains(i, screenCoordinates, radius))
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion Highlight

        #region Update and selection

        public override void Update(GameTime aTime)
        {
            // While the delay is zero or more, the frame only counts it down; navigation resumes
            // on the first frame after it drops below zero.
            if (m_inputDelay >= 0)
            {
                m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;
                return;
            }

            if (m_menuItems.Count == 0)
            {
                return;
            }

            // With UseAnyController, the controller checked for up and down comes from
            // GetFirstController instead of PlayerIndex.
            PlayerIndex player = UseAnyController ? GetFirstController() : PlayerIndex;
            if (IsPressingUp(player))
            {
                // With nothing highlighted, up searches back from 0, landing on the last enabled
                // item; with 4 enabled items that is index 3. Down from -1 lands on the first
                // enabled item.
                int index = GetPrevEnabledIndex(m_curMenuIndex < 0 ? 0 : m_curMenuIndex);
                if (index >= 0)
                {
                    m_selectType = ScreenMenu.SelectInputType.Gamepad;
                    // The sound plays only if the highlight moved, but Highlight still resets the
                    // delay, so a lone enabled item is not re-highlighted every frame.
                    Highlight(index, index != m_curMenuIndex);
                }
            }
            else if (IsPressingDown(player))
            {
                int index = GetNextEnabledIndex(m_curMenuIndex);
                if (index >= 0)
                {
                    m_selectType = ScreenMenu.SelectInputType.Gamepad;
                    Highlight(index, index != m_curMenuIndex);
                }
            }
        }

        /// <summary>
        /// Called with the chosen item; m_bDone is already set, so clearing it keeps the menu
        /// open.
        /// </summary>
        protected virtual void OnSelected(int menuIndex)
        {
        }

        /// <summary>
        /// Called when the menu is cancelled.
        /// </summary>
        protected virtual void OnCancel()
        {
        }

        /// <summary>
        /// Ignored when nothing is highlighted or the highlighted item is disabled. m_bDone is set
        /// before OnSelected, so an override can clear it to keep the menu open.
        /// </summary>
        protected void Select()
        {
            if (m_curMenuIndex < 0 || m_curMenuIndex >= m_menuItems.Count || !m_menuItems[m_curMenuIndex].Enabled)
            {
                return;
            }

            PlaySound_Select();
            m_bDone = true;
            OnSelected(m_curMenuIndex);
        }

        /// <summary>
        /// Cancel needs no highlight and always marks the dialog done before OnCancel runs.
        /// </summary>
        protected void Cancel()
        {
            PlaySound_Cancel();
            m_bDone = true;
            OnCancel();
        }

        private bool IsFromPlayer(int controllerIndex)
        {
            // controllerIndex is compared with PlayerIndex cast to int, so PlayerIndex.One matches
            // index 0.
            return UseAnyController || controllerIndex == (int)PlayerIndex;
        }

        public virtual void OnSelectButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || !IsFromPlayer(controllerIndex))
                return;

            m_selectType = ScreenMenu.SelectInputType.Gamepad;
            Select();
        }

        public virtual void OnSelectKeyDown(object o, Keys key)
        {
            // Keys come with no controller index, so key input is taken whatever PlayerIndex is.
            if (!Enabled)
                return;

            m_selectType = ScreenMenu.SelectInputType.Keyboard;
            Select();
        }

        public virtual void OnCancelButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || !IsFromPlayer(controllerIndex))
                return;

            Cancel();
        }

        public virtual void OnCancelKeyDown(object o, Keys key)
        {
            if (!Enabled)
                return;

            Cancel();
        }

        #endregion Update and selection

        #region Mouse and touch

        /// <summary>
        /// A left click on an enabled item highlights it silently and selects it, since Select
        /// plays its own sound; a right click cancels wherever it lands; a left click that misses
        /// goes to the base handler.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled)
                return false;

            if (button == InputManager.MouseButton.Left)
            {
                int index = HitTest(screenCoordinates, 2);
                if (index >= 0)
                {
                    Highlight(index, false);
                    m_selectType = ScreenMenu.SelectInputType.Mouse;
                    Select();
                    return true;
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                Cancel();
                return true;
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            // Motion is ignored while the cursor is hidden; otherwise it returns true over any
            // enabled item, including the one already highlighted.
            if (!Enabled || !MouseCursor.Instance.Visible)
                return false;

            int index = HitTest(screenCoordinates, 2);
            if (index >= 0 && index != m_curMenuIndex)
            {
                m_selectType = ScreenMenu.SelectInputType.Mouse;
                Highlight(index, true);
            }

            return index >= 0;
        }

        public override void TouchReset()
        {
            m_touchId = -1;
        }

        /// <summary>
        /// The first finger down claims m_touchId and later fingers are ignored until it lifts or
        /// TouchReset runs. While the menu is enabled this returns true whether or not an item was
        /// hit.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
                return false;

            if (m_touchId == -1)
            {
                m_touchId = id;
                int index = HitTest(screenCoordinates, 5);
                if (index >= 0 && index != m_curMenuIndex)
                {
                    Highlight(index, true);
                }
            }

            return true;
        }

        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
                return false;

            // Only the finger that claimed the menu moves the highlight.
            if (m_touchId == id)
            {
                int index = HitTest(screenCoordinates, 5);
                if (index >= 0 && index != m_curMenuIndex)
                {
                    Highlight(index, true);
                }
            }

            return true;
        }

        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
                return false;

            // The choice is made on release over an item; lifting elsewhere selects nothing.
            if (m_touchId == id)
            {
                // The id is cleared before the hit test, so the next touch can take over even when
                // this lift lands off every item.
                m_touchId = -1;
                int index = HitTest(screenCoordinates, 5);
                if (index >= 0)
                {
                    Highlight(index, false);
                    m_selectType = ScreenMenu.SelectInputType.Touch;
                    Select();
                }
            }

            return true;
        }

        #endregion Mouse and touch

        /// <summary>
        /// Showing or hiding the dialog also shows or hides every item, the title and the
        /// background with it.
        /// </summary>
        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;

                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    m_menuItems[i].Visible = value;
                }

                if (m_title != null)
                {
                    m_title.Visible = value;
                }

                if (m_background != null)
                {
                    m_background.Visible = value;
                }
            }
        }

        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();
            // Refits the background from the items' current bounding boxes after the device reset.
            UpdateBackground();
        }
    }
}
