/*
 * Displays a list of text-label menu items, keeps one enabled item highlighted through
 * m_curMenuIndex, and on selection broadcasts that item's message through the Switchboard. Items,
 * the title and the background are added to the World while the screen is active (by Start, or at
 * once when added later) and removed by Stop, which also unregisters the select delegates that
 * Start registered. Highlight is the single place that recolors labels and moves the index;
 * keyboard and gamepad navigation, mouse hover and clicks, and touch all go through it before
 * calling Select. Update waits out an input delay after each highlight change before reading
 * up/down again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;

///////////////////////////////////////
namespace AngelXNA.UI
{
    /// <summary>
    /// Message broadcast when its menu item is selected; the same instance is reused on every
    /// selection of that item.
    /// </summary>
    public class Message_MenuItem : Message
    {
        public PlayerIndex ControllerIndex;

        public Message_MenuItem(string messageName) : base(messageName)
        {
            // Select overwrites this with the first controller just before each broadcast, so this
            // default only holds until then.
            ControllerIndex = PlayerIndex.One;
        }
    }

    ///////////////////////////
    public class ScreenMenu : Screen
    {
        /// <summary>
        /// Highlight recolors every label from these on each call, so changing them affects
        /// existing labels only at the next highlight change.
        /// </summary>
        private Color m_colorNormal = Color.Gray;
        private Color m_colorHighlight = Color.White;
        private Color m_colorDisabled = new Color(64, 64, 64);

        protected Color TextColor_Highlight
        {
            get
            {
                return m_colorHighlight;
            }

            set
            {
                m_colorHighlight = value;
            }
        }

        protected Color TextColor_Normal
        {
            get
            {
                return m_colorNormal;
            }

            set
            {
                m_colorNormal = value;
            }
        }

        protected Color TextColor_Disabled
        {
            get
            {
                return m_colorDisabled;
            }

            set
            {
                m_colorDisabled = value;
            }
        }

        protected UILabel m_title;
        protected Actor m_background;

        /// <summary>
        /// If either curve is set, the highlighted label bounces with these curves; Highlight
        /// clears them on every other label.
        /// </summary>
        protected Curve HighlightText_BounceCurveX { get; set; }
        protected Curve HighlightText_BounceCurveY { get; set; }
        /// <summary>
        /// Copied onto each label and the title when it is created, so it must be set before items
        /// are added.
        /// </summary>
        protected UIWidget.ClientDockType ClientDock { get; set; }

        /// <summary>
        /// List order is the navigation order used by the up/down wraparound.
        /// </summary>
        protected List<MenuItem> m_menuItems = new List<MenuItem>();
        /// <summary>
        /// -1 means nothing highlighted; Update then calls InitHighlight through
        /// CheckIfMenuIndexOutOfBounds.
        /// </summary>
        protected int m_curMenuIndex = -1;
        /// <summary>
        /// Seconds left before up/down input is read again; Highlight resets it to
        /// Screen.INPUT_DELAY.
        /// </summary>
        protected float m_inputDelay;
        /// <summary>
        /// Id of the one touch being followed, -1 when none; only a touch-down while this is -1
        /// claims it.
        /// </summary>
        private int m_touchId = -1;

        public enum SelectInputType { Gamepad, Mouse, Keyboard, Touch };

        /// <summary>
        /// Set just before each Select, so an OnSelect override can tell which input made the
        /// choice.
        /// </summary>
        protected SelectInputType m_selectType;

        /// <summary>
        /// A struct, so list entries are copies, but m_label is a reference, so label changes made
        /// through a copy reach the shared label.
        /// </summary>
        protected struct MenuItem
        {
            public UILabel m_label;
            public Message_MenuItem m_msg;
            
            public MenuItem(UILabel t, Message_MenuItem m)
            {
                m_label = t;
                m_msg = m;
            }
        }

        public ScreenMenu()
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
        }
        
        public override void Start()
        {
            // Items and the title are added to the World here only if they were created before the
            // screen became active.
            base.Start();

            m_touchId = -1;

            if (m_background != null)
            {
                World.Instance.Add(m_background);
            }

            if (m_title != null)
            {
                World.Instance.Add(m_title, "UI");
            }

            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnSelectButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnSelectKeyDown, this);

            for (int i = 0; i < m_menuItems.Count; i++)
            {
                World.Instance.Add(m_menuItems[i].m_label, "UI");
            }

            // Have to calc display of menu items for selection display to work properly
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].m_label.CalcDisplay();
            }

            // Highlights the item under the mouse at once; it does nothing when the cursor is
            // hidden or the screen is disabled.
            MouseMotionEvent(AngelXNA.Input.InputManager.Instance.GetMousePosition());

            // Re-applies the highlight (colors and bounce) to the current index, which the mouse
            // step above may have just changed, without a sound.
            if (m_curMenuIndex >= 0 && m_curMenuIndex < m_menuItems.Count)
            {
                Highlight(m_curMenuIndex, false);
            }
        }

        public void AddMenuItem(float x, float y, string menuText, string font, Message_MenuItem msg)
        {
            AddMenuItem(x, y, menuText, font, msg, TextActor.Alignment.Center);
        }

        /// <summary>
        /// Appends an enabled label at the given client position with no base-resolution
        /// adjustment; if the screen is already active it joins the World now, otherwise Start adds
        /// it.
        /// </summary>
        public void AddMenuItem(float x, float y, string menuText, string font, Message_MenuItem msg, TextActor.Alignment alignment)
        {
            UILabel item = new UILabel();

            item.FontName = font;
            item.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            item.ClientDock = ClientDock;

            item.ClientPosition = new Vector2(x, y);
            item.HorizontalAlignment = alignment;
            item.Color = TextColor_Normal;
            item.AddText(menuText);

            m_menuItems.Add(new MenuItem(item, msg));

            OnAddLabel(item);

            if (IsActive())
            {
                World.Instance.Add(item, "UI");
            }
        }

        /// <summary>
        /// Same as AddMenuItem, but the label is disabled, so navigation, mouse and touch skip it
        /// and Highlight gives it the disabled color.
        /// </summary>
        public void AddMenuItemDisabled(float x, float y, string menuText, string font, Message_MenuItem msg, TextActor.Alignment alignment)
        {
            UILabel item = new UILabel();

            item.FontName = font;
            item.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            item.ClientDock = ClientDock;

            item.ClientPosition = new Vector2(x, y);
            item.HorizontalAlignment = alignment;
            item.Color = TextColor_Disabled;
            item.AddText(menuText);

            MenuItem mItem = new MenuItem(item, msg);
            mItem.m_label.Enabled = false;

            m_menuItems.Add(mItem);

            OnAddLabel(item);

            if (IsActive())
            {
                World.Instance.Add(item, "UI");
            }
        }

        /// <summary>
        /// Hook for subclasses; runs after the item is in m_menuItems but before it is added to the
        /// World.
        /// </summary>
        protected virtual void OnAddLabel(UILabel l)
        {
        }

        public void AddTitle(float x, float y, string menuText, string font, Color c)
        {
            // The previous title leaves the World before being replaced, so only one title is ever
            // shown.
            if (m_title != null)
            {
                World.Instance.Remove(m_title);
            }

            m_title = new UILabel();
            m_title.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_title.ClientDock = ClientDock;
            m_title.FontName = font;
            m_title.ClientPosition = new Vector2(x, y);
            m_title.Color = c;
            m_title.HorizontalAlignment = TextActor.Alignment.Center;
            m_title.AddText(menuText);

            if (IsActive())
            {
                World.Instance.Add(m_title, "UI");
            }
        }

        public void AddTitle(float x, float y, string menuText, string font)
        {
            AddTitle(x, y, menuText, font, TextColor_Highlight);
        }

        /// <summary>
        /// Mirrors Start: removes everything Start added and unregisters the same three select
        /// delegates.
        /// </summary>
        public override void Stop()
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                World.Instance.Remove(m_menuItems[i].m_label);
            }

            if (m_title != null)
            {
                World.Instance.Remove(m_title);
            }

            if (m_background != null)
            {
                World.Instance.Remove(m_background);
            }

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnSelectButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnSelectKeyDown, this);

            base.Stop();
        }

        /// <summary>
        /// Only plays the cancel sound; a right mouse click calls it, and subclasses override it to
        /// leave the menu.
        /// </summary>
        public virtual void Back()
        {
            PlaySound_Cancel();
        }

        /// <summary>
        /// Scans forward from index + 1 with wraparound, testing index itself last. With 4 items
        /// and index 3, i = 1 gives j = 0. With index -1 the scan starts at 0. On an empty list the
        /// loop never runs, so no modulo by zero occurs and -1 is returned; -1 is also returned
        /// when every item is disabled.
        /// </summary>
        protected int GetNextEnabledIndex(int index)
        {
            for (int i = 1; i <= m_menuItems.Count; i++)
            {
                int j = (i + index) % m_menuItems.Count;

                if (m_menuItems[j].m_label.Enabled)
                {
                    return j;
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans backward from index - 1 with wraparound. With 4 items and index 0, i = 0 gives j =
        /// -1, which wraps to 3. Returns -1 when no item is enabled.
        /// </summary>
        protected int GetPrevEnabledIndex(int index)
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                int j = index - (i + 1);

                if (j < 0)
                {
                    j += m_menuItems.Count;
                }

                if (m_menuItems[j].m_label.Enabled)
                {
                    return j;
                }
            }

            return -1;
        }

        /// <summary>
        /// Selects the first enabled item at or after highlightIndex. For items [A enabled, B
        /// disabled, C enabled], Highlight(1) picks C (index 2), and Highlight(-1) picks A. If none
        /// qualifies, m_curMenuIndex stays -1 and the next Update reinitializes the highlight.
        /// </summary>
        protected virtual void Highlight(int highlightIndex, bool bPlaySound)
        {
            m_curMenuIndex = -1;

            for (int i = 0; i < m_menuItems.Count; i++)
            {
                Color textColor = TextColor_Normal;

                // The check on m_curMenuIndex == -1 makes sure only one item is highlighted per
                // call.
                if ((m_curMenuIndex == -1) && (i >= highlightIndex) && m_menuItems[i].m_label.Enabled)
                {
                    m_menuItems[i].m_label.Bounce = (HighlightText_BounceCurveX != null) || (HighlightText_BounceCurveY != null);
                    m_menuItems[i].m_label.BounceCurveX = HighlightText_BounceCurveX;
                    m_menuItems[i].m_label.BounceCurveY = HighlightText_BounceCurveY;

                    textColor = TextColor_Highlight;
                    m_curMenuIndex = i;
                }
                else
                {
                    m_menuItems[i].m_label.Bounce = false;
                    m_menuItems[i].m_label.BounceCurveX = null;
                    m_menuItems[i].m_label.BounceCurveY = null;

                    if (!m_menuItems[i].m_label.Enabled)
                    {
                        textColor = TextColor_Disabled;
                    }
                    else
                    {
                        textColor = TextColor_Normal;
                    }
                }

                // A running color fade is retargeted with its remaining time instead of snapping,
                // so transitions are not cut short.
                if (m_menuItems[i].m_label.InChangeColorTo())
                {
                    m_menuItems[i].m_label.ChangeColorTo(textColor, m_menuItems[i].m_label.InChangeColorToTimeLeft(), true);
                }
                else
                {
                    m_menuItems[i].m_label.Color = textColor;
                }
            }

            if (bPlaySound)
            {
                PlaySound_Highlight();
            }

            // Every highlight change, including mouse and touch ones, restarts the delay so a held
            // stick does not skip several items in a row.
            m_inputDelay = Screen.INPUT_DELAY;
        }

        public override void Update(GameTime aTime)
        {
            // The bounds check runs every frame, even while the input delay is counting down.
            CheckIfMenuIndexOutOfBounds();

            float seconds = (float)aTime.ElapsedGameTime.TotalSeconds;

            if (m_inputDelay >= 0)
            {
                m_inputDelay -= seconds;
                // No navigation is read while the delay is non-negative; it only counts down.
                return;
            }

            UpdateControllerInput();
        }

        public virtual void CheckIfMenuIndexOutOfBounds()
        {
            if (m_curMenuIndex < 0 || m_curMenuIndex >= m_menuItems.Count)
            {
                InitHighlight();
            }
        }

        /// <summary>
        /// Only the first controller navigates; up takes priority over down within a frame.
        /// </summary>
        public virtual void UpdateControllerInput()
        {
            PlayerIndex firstController = GetFirstController();

            if (IsPressingUp(firstController))
            {
                Highlight(GetPrevEnabledIndex(m_curMenuIndex), true);
            }
            else if (IsPressingDown(firstController))
            {
                Highlight(GetNextEnabledIndex(m_curMenuIndex), true);
            }
        }

        public virtual void OnSelect(int index)
        {
        }

        /// <summary>
        /// OnSelect may rebuild or shrink the menu, so the index is rechecked before its message is
        /// read.
        /// </summary>
        public virtual void Select()
        {
            if (m_curMenuIndex >= 0 && m_curMenuIndex < m_menuItems.Count)
            {
                PlaySound_Select();

                OnSelect(m_curMenuIndex);

                if (m_curMenuIndex >= 0 && m_curMenuIndex < m_menuItems.Count)
                {
                    if (m_menuItems[m_curMenuIndex].m_msg != null)
                    {
                        m_menuItems[m_curMenuIndex].m_msg.ControllerIndex = GetFirstController();

                        AngelXNA.Messaging.Switchboard.Instance.Broadcast(m_menuItems[m_curMenuIndex].m_msg);
                    }
                }
            }
        }

        public void OnSelectButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            // Presses from any controller other than the first are ignored.
            if (this.Enabled && controllerIndex == (int)GetFirstController())
            {
                m_selectType = SelectInputType.Gamepad;
                Select();
            }
        }

        public void OnSelectKeyDown(object o, Keys key)
        {
            if (this.Enabled)
            {
                m_selectType = SelectInputType.Keyboard;
                Select();
            }
        }

        /// <summary>
        /// A left click selects the item under it, highlighting it first if needed. A right click
        /// goes Back. Other buttons, and left clicks that hit nothing, fall through to the base
        /// screen.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled)
            {
                return false;
            }

            if (button == InputManager.MouseButton.Left)
            {
                // To make it easier to select the menu item, we check if the current selection
                // contains the mouse down location
                if ((m_curMenuIndex >= 0) && (m_curMenuIndex < m_menuItems.Count) && m_menuItems[m_curMenuIndex].m_label.Enabled)
                {
                    BoundingBox2D bbox = m_menuItems[m_curMenuIndex].m_label.ResolutionAdjustedScreenBoundingBox;

                    // The current item is tested with a tolerance argument of 2, while other items
                    // get the plain containment test.
                    if (bbox.Contains(screenCoordinates, 2))
                    {
                        m_selectType = SelectInputType.Mouse;
                        Select();
                        return true;
                    }
                }

                // Otherwise we iterate through the list
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    if (m_menuItems[i].m_label.Enabled)
                    {
                        if (m_menuItems[i].m_label.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                        {
                            Highlight(i, false);
                            m_selectType = SelectInputType.Mouse;
                            Select();
                            return true;
                        }
                    }
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                Back();
                return true;
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Keeps the current highlight while the pointer stays on it; otherwise highlights the
        /// first enabled item under the pointer, with a sound. Returns true even when nothing is
        /// hit, so that the event counts as handled.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            if (!Enabled || !MouseCursor.Instance.Visible)
            {
                return false;
            }

            // To make it easier to select the menu item, we check if the current selection
            // contains the mouse location
            if ((m_curMenuIndex >= 0) && (m_curMenuIndex < m_menuItems.Count))
            {
                BoundingBox2D bbox = m_menuItems[m_curMenuIndex].m_label.ResolutionAdjustedScreenBoundingBox;

                if (bbox.Contains(screenCoordinates, 2))
                {
                    return true;
                }
            }

            // Otherwise we iterate through the list
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (m_curMenuIndex != i && m_menuItems[i].m_label.Enabled)
                {
                    if (m_menuItems[i].m_label.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                    {
                        Highlight(i, true);
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A double-click only updates the hover highlight; selection comes from the mouse-down
        /// path.
        /// </summary>
        public override bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            this.MouseMotionEvent(screenCoordinates);

            return true;
        }

        /// <summary>
        /// Forgets the tracked touch so the next touch-down can claim tracking.
        /// </summary>
        public override void TouchReset()
        {
            m_touchId = -1;
        }

        /// <summary>
        /// Only the first finger is tracked. It highlights the item under it but does not select;
        /// selection waits for the matching touch-up.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
            {
                return false;
            }

            if (m_touchId == -1)
            {
                m_touchId = id;

                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    if (m_curMenuIndex != i && m_menuItems[i].m_label.Enabled)
                    {
                        if (m_menuItems[i].m_label.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                        {
                            Highlight(i, true);
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Selects the item under the release point of the tracked touch, so lifting the finger
        /// away from every item cancels without selecting.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
            {
                return false;
            }

            if (m_touchId == id)
            {
                m_touchId = -1;

                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    if (m_menuItems[i].m_label.Enabled)
                    {
                        if (m_menuItems[i].m_label.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                        {
                            Highlight(i, false);
                            m_selectType = SelectInputType.Touch;
                            Select();
                            break;
                        }
                    }
                }
            }

            return true;
        }

        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
            {
                return false;
            }

            if (m_touchId == id)
            {
                // To make it easier to select the menu item, we check if the current selection
                // contains the touch location
                if ((m_curMenuIndex >= 0) && (m_curMenuIndex < m_menuItems.Count))
                {
                    BoundingBox2D bbox = m_menuItems[m_curMenuIndex].m_label.ResolutionAdjustedScreenBoundingBox;

                    // Touch uses a tolerance argument of 5, wider than the 2 used for the mouse,
                    // when testing the current item.
                    if (bbox.Contains(screenCoordinates, 5))
                    {
                        return true;
                    }
                }

                // Otherwise we iterate through the list
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    if (m_curMenuIndex != i && m_menuItems[i].m_label.Enabled)
                    {
                        if (m_menuItems[i].m_label.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                        {
                            Highlight(i, true);
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Highlights the first enabled item, then lets the item under the mouse take over. The
        /// mouse position is read before Highlight runs.
        /// </summary>
        protected virtual void InitHighlight()
        {
            Vector2 mousePosition = AngelXNA.Input.InputManager.Instance.GetMousePosition();
            
            Highlight(0, false);

            MouseMotionEvent(mousePosition);
        }
    }

}
