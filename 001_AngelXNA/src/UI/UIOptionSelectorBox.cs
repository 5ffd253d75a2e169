/*
 * A caption label with a set of option widgets, only the selected one shown; focused input steps
 * the selection backward or forward. Options are children of m_label, docked to its top right, and
 * Select is the single path that changes m_selOptIndex and option visibility, so an OnSelected
 * handler can veto a step. Update polls controller directions with a repeat cooldown, while the
 * touch and mouse handlers split a hit area in half to go back or forward. Focus changes register
 * the input listeners and switch bounce curves on label options. An optional arrow sprite shifts
 * the options right, widens the bounding box and is drawn around the option.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Actors;

namespace AngelXNA.UI
{
    public class UIOptionSelectorBox : UIWidget, ITouchListener, IMouseListener
    {
        /// <summary>
        /// Seconds of cooldown after each directional step in Update; holding a direction advances
        /// the selection about once per 0.3 s instead of once per frame.
        /// </summary>
        const float SELECTOR_DELAY = 0.3f;

        /// <summary>
        /// Chooses which controller directions Update maps to previous and next: LeftRight uses
        /// left and right, UpDown uses up and down.
        /// </summary>
        public enum SelectType
        {
            LeftRight,
            UpDown,
        }

        public SelectType SelectDirection { get; set; }
        public PlayerIndex PlayerIndex { get; set; }
        
        /// <summary>
        /// Index into m_options of the chosen option; -1 means none, the state before any option is
        /// added and after ClearOptions or removing the last option.
        /// </summary>
        protected int m_selOptIndex = -1;
        /// <summary>
        /// List order is the cycle order used by SelectPrev and SelectNext; the widgets themselves
        /// are children of m_label so they move with the caption.
        /// </summary>
        protected List<UIWidget> m_options = new List<UIWidget>();
        protected Texture2D m_arrowImg;
        /// <summary>
        /// Gap placed on both sides of an arrow; options are offset by arrow width plus twice this
        /// value to leave room for the left arrow.
        /// </summary>
        protected float m_arrowPadding;
        protected bool m_bShowArrows;
        /// <summary>
        /// Remaining cooldown in seconds; Update lowers it every frame and reads input only once it
        /// is at or below zero.
        /// </summary>
        private float m_inputDelay;
        /// <summary>
        /// Held here because the getter returns this field rather than the base value.
        /// </summary>
        private Color m_dropShadowColor;

        public bool ShowArrows { get { return m_bShowArrows; } set { m_bShowArrows = value; } }

        // For highlight bouncing effect
        public Curve HighlightText_BounceCurveX { get; set; }
        public Curve HighlightText_BounceCurveY { get; set; }
        public string SoundCue_Select { get; set; }

        // Override Properties

        public override bool Visible
        {
            get{return base.Visible;}
            set 
            { 
                // Only the selected option follows the widget's visibility and every other option
                // stays hidden, so showing the selector never reveals all options at once.
                base.Visible = value;
                for (int i = 0; i < m_options.Count; i++)
                {
                    m_options[i].Visible = value && i == m_selOptIndex;
                }
            }
        }

        public override string Text
        {
            get { return base.Text; }
            set 
            {
                // The caption is rebuilt by clearing and adding, so m_label holds just this one
                // text entry.
                base.Text = value;
                m_label.Clear();
                m_label.AddText(value);
            }
        }

        public override string FontName
        {
            get { return base.FontName; }
            set 
            {
                base.FontName = value;
                m_label.FontName = value; 
                for (int i = 0; i < m_options.Count; i++)
                {
                    m_options[i].FontName = value;
                }
            }
        }

        public override Color Color
        {
            get { return base.Color; }
            set 
            {
                base.Color = value;
                m_label.Color = value; 
                for (int i = 0; i < m_options.Count; i++)
                {
                    m_options[i].Color = value;
                }
                
            }
        }

        /// <summary>
        /// Only UILabel options receive the shadow colour; other option widgets are skipped.
        /// </summary>
        public override Microsoft.Xna.Framework.Color DropShadowColor
        {
            get{return m_dropShadowColor;}
            set 
            {
                m_dropShadowColor = value;
                m_label.DropShadowColor = value; 
                for (int i = 0; i < m_options.Count; i++)
                {
                    if (m_options[i] is UILabel)
                    {
                        ((UILabel)m_options[i]).DropShadowColor = value;
                    }
                }

            }
        }

        public override BoundingBox2D ResolutionAdjustedScreenBoundingBox
        {
            get
            {
                BoundingBox2D boundingBox = m_label.ResolutionAdjustedScreenBoundingBox;

                // For an empty label, the mouse cannot interact with it.  Account for this by making the bounding box
                // for an empty.  But we need to still reserve the appropriate width and height
                if (String.IsNullOrEmpty(this.Text))
                {
                    Vector2 textExtents = FontCache.Instance.GetTextExtents(" ", this.FontName);
                    boundingBox = new BoundingBox2D(ScreenPosition, ScreenPosition + textExtents);
                }

                // With arrows the box reserves the widest option plus two arrow slots, so the hit
                // area does not change with the selection; e.g. widest option 80, arrow width 16,
                // padding 4 adds 80 + (16 + 8) * 2 = 128 to the width.
                if (m_bShowArrows)
                {
                    Vector2 optionSize = GetMaxResolutionAdjustedOptionSize();
                    boundingBox.Max.X += optionSize.X;
                    boundingBox.Max.X += (GetArrowWidth() + m_arrowPadding * 2) * 2;
                }
                else if (m_selOptIndex >= 0 && m_selOptIndex < m_options.Count)
                {
                    // Expand to contain the bounding box of the current option.
                    return BoundingBox2D.CreateMerged(boundingBox, m_options[m_selOptIndex].ResolutionAdjustedScreenBoundingBox);
                }

                return boundingBox;
            }
        }

        // UIOptionSelector Properties

        public int SelectedOption { get { return m_selOptIndex; } set { Select(value, HasFocus); } }
        public int NumOptions { get { return m_options.Count; } }

        /// <summary>
        /// Raised by Select after the index changes but before the new option is shown; a handler
        /// that sets Cancel restores the previous selection.
        /// </summary>
        public event UICancelEventHandler OnSelected;

        // Contains only one label.  This is what we turn invisible.  We want to keep the label intact
        // so we can reuse the same bounding box.
        protected UILabel m_label = new UILabel();

        /// <summary>
        /// The caption is left-aligned without base-resolution adjustment; PlayerIndex starts at
        /// the first controller and AddedToWorld sets it again.
        /// </summary>
        public UIOptionSelectorBox()
        {
            m_label.HorizontalAlignment = TextActor.Alignment.Left;
            m_label.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
            AddChild(m_label);
            PlayerIndex = Screen.GetFirstController();
        }

        /// <summary>
        /// The new label copies this widget's font and colour, starts hidden and is offset past the
        /// left arrow when arrows are on; the first option added to an empty selector is selected
        /// silently.
        /// </summary>
        public void AddOptionText(String text)
        {
            UILabel newLabel = new UILabel();
            newLabel.AddText(text);
            newLabel.FontName = this.FontName;
            newLabel.HorizontalAlignment = TextActor.Alignment.Left;
            newLabel.Color = this.Color;
            newLabel.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
            m_label.AddChild(newLabel);
            newLabel.ClientDock = ClientDockType.TopRight;
            newLabel.ClientPosition = new Vector2(ShowArrows ? GetArrowWidth() + m_arrowPadding * 2 : 0, 0);
            newLabel.Visible = false;
            m_options.Add(newLabel);
            if (m_selOptIndex == -1)
            {
                Select(0, false);
            }
        }

        /// <summary>
        /// Indices outside the range are ignored; label options are rewritten through Clear and
        /// AddText, other widgets through their Text property.
        /// </summary>
        public void SetOptionText(int i, String text)
        {
            if (i < 0 || i >= m_options.Count) return;

            UILabel option = m_options[i] as UILabel;

            if (option != null)
            {
                option.Clear();
                option.AddText(text);
                return;
            }

            m_options[i].Text = text;
        }

        /// <summary>
        /// Null is ignored; unlike AddOptionText only the colour is copied, not the font.
        /// </summary>
        public void AddOptionWidget(UIWidget optionWidget)
        {
            if (optionWidget == null)
                return;

            optionWidget.Color = this.Color;
            m_label.AddChild(optionWidget);
            optionWidget.ClientDock = ClientDockType.TopRight;
            optionWidget.ClientPosition = new Vector2(this.ShowArrows ? GetArrowWidth() + m_arrowPadding * 2 : 0, 0);
            optionWidget.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
            optionWidget.Visible = false;
            m_options.Add(optionWidget);
            if (m_selOptIndex == -1)
            {
                Select(0,false);
            }
        }

        /// <summary>
        /// Labels are appended in list order and the selection is set only after all are added, so
        /// the first of them is selected if nothing was; a null list is ignored.
        /// </summary>
        public void AddOptionWidgets(List<UILabel> labels)
        {
            if (labels == null)
                return;

            for (int i = 0; i < labels.Count; i++)
            {
                UILabel label = labels[i];
                label.Color = this.Color;
                m_label.AddChild(label);
                label.ClientDock = ClientDockType.TopRight;
                label.ClientPosition = new Vector2(this.ShowArrows ? GetArrowWidth() + m_arrowPadding * 2 : 0, 0);
                label.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                label.Visible = false;
                label.Color = this.Color;
                m_options.Add(label);
            }

            if (m_selOptIndex == -1)
            {
                Select(0, false);
            }
        }

        /// <summary>
        /// Keeps the same option selected where possible; e.g. options A, B, C: removing index 0
        /// while 0 is selected shows B, which becomes index 0 after removal; removing 2 while 2 is
        /// selected selects B; removing 0 while 2 is selected lowers the index to 1, still C.
        /// </summary>
        public void RemoveOption(int index)
        {
            if (index >= 0 && index < m_options.Count)
            {
                if (m_selOptIndex == index)
                {
                    if (m_options.Count == 1)
                    {
                        // The last option is going away, so nothing remains to select.
                        m_selOptIndex = -1;
                    }
                    else if (m_selOptIndex > 0)
                    {
                        Select(m_selOptIndex - 1, false);
                    }
                    else
                    {
                        // The index stays 0, which after the RemoveAt below points at this former
                        // second option.
                        m_options[1].Visible = this.Visible;
                    }
                }
                else if (m_selOptIndex > index)
                {
                    m_selOptIndex--;
                }
                m_label.RemoveChild(m_options[index]);
                m_options.RemoveAt(index);
            }
        }

        /// <summary>
        /// Detaches each option from m_label front to back; OnSelected is not raised and no option
        /// is made visible.
        /// </summary>
        public void ClearOptions()
        {
            while (m_options.Count > 0)
            {
                m_label.RemoveChild(m_options[0]);
                m_options.RemoveAt(0);
            }
            m_selOptIndex = -1;
        }

        /// <summary>
        /// The cooldown runs down even without focus; input is read only while focused and holding
        /// options, and the selected option is updated here directly.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            if (m_inputDelay > 0) m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;
            if (HasFocus && m_options.Count > 0)
            {
                if (m_selOptIndex >= 0 && m_selOptIndex < m_options.Count)
                {
                    m_options[m_selOptIndex].Update(aTime);
                }
                // Arrow Keys
                if (m_inputDelay <= 0)
                {

                    bool bLeft = (SelectDirection == SelectType.LeftRight && Screen.IsPressingLeft(PlayerIndex)) || (SelectDirection == SelectType.UpDown && Screen.IsPressingUp(PlayerIndex));
                    bool bRight = (SelectDirection == SelectType.LeftRight && Screen.IsPressingRight(PlayerIndex)) || (SelectDirection == SelectType.UpDown && Screen.IsPressingDown(PlayerIndex));
                    // Left wins when both directions are pressed; the cooldown is set only after a
                    // step, so a fresh press acts at once.
                    if (bLeft)
                    {
                        SelectPrev();
                        m_inputDelay = SELECTOR_DELAY;
                    }
                    else if (bRight)
                    {
                        SelectNext();
                        m_inputDelay = SELECTOR_DELAY;
                    }
                }
            }
        }

        /// <summary>
        /// Tries each other option backward with wrap-around and stops at the first Select that is
        /// not cancelled; e.g. four options at index 1 try 0, then -1 + 4 = 3, then 2. A single
        /// option never moves.
        /// </summary>
        private void SelectPrev()
        {
            for (int d = 1; d < m_options.Count; d++)
            {
                int selfIndex = m_selOptIndex - d;
                if (selfIndex < 0)
                {
                    selfIndex += m_options.Count;
                }
                if (Select(selfIndex, true))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Forward counterpart of SelectPrev; e.g. four options at index 3 try (3 + 1) % 4 = 0,
        /// then 1, then 2, and the current option is never retried.
        /// </summary>
        private void SelectNext()
        {
            for (int d = 1; d < m_options.Count; d++)
            {
                if (Select((m_selOptIndex + d) % m_options.Count, true))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Width and height are maxed independently, so they may come from different options; an
        /// empty list yields zero.
        /// </summary>
        private Vector2 GetMaxResolutionAdjustedOptionSize()
        {
            Vector2 max = Vector2.Zero;
            for (int i = 0; i < m_options.Count; i++)
            {
                max.Y = Math.Max(max.Y, m_options[i].ResolutionAdjustedScreenSize.Y);
                max.X = Math.Max(max.X, m_options[i].ResolutionAdjustedScreenSize.X);
            }
            return max;
        }

        /// <summary>
        /// X is the caption width plus the widest option, Y is the tallest of caption and options;
        /// e.g. caption 100x20 with options 60x18 and 90x24 gives (190, 24).
        /// </summary>
        public Vector2 GetMaxSize()
        {
            Vector2 max = new Vector2(m_label.ScreenSize.X, m_label.ScreenSize.Y);
            for (int i = 0; i < m_options.Count; i++)
            {
                max.Y = Math.Max(max.Y, m_options[i].ScreenSize.Y);
                max.X = Math.Max(max.X, m_options[i].ScreenSize.X + m_label.ScreenSize.X);
            }
            return max;
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            base.Render(aCamera, aDevice);

            float offset = m_label.ScreenSize.X + 10;
            if (ShowArrows)
            {
                Vector2 size = GetMaxSize();

                if (SelectDirection == SelectType.LeftRight)
                {
                    offset += size.Y + m_arrowPadding * 2;
                }

                Texture2D arrow = m_arrowImg;
                // Arrows are drawn only while focused and with a loaded sprite, and only for
                // LeftRight selectors.
                if (HasFocus && arrow != null)
                {
                    World.Instance.RenderStateManager.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                    Rectangle arrowRect = new Rectangle(0, 0, arrow.Width, arrow.Height);
                    // Scales the texture to a square whose side is the tallest height from
                    // GetMaxSize, matching GetArrowWidth.
                    Vector2 scale = new Vector2(size.Y / arrow.Width, size.Y / arrow.Height);
                    if (SelectDirection == SelectType.LeftRight)
                    {
                        // The left arrow sits one padding past the caption; the flipped right
                        // arrow starts at caption X + GetMaxSize().X + arrow side + four paddings,
                        // past the widest option.
                        World.Instance.RenderStateManager.Draw(arrow, new Vector2(m_label.ScreenPosition.X + m_label.ScreenSize.X + m_arrowPadding, m_label.ScreenPosition.Y), arrowRect, Color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                        World.Instance.RenderStateManager.Draw(arrow, new Vector2(m_label.ScreenPosition.X + size.X + size.Y + m_arrowPadding * 4, m_label.ScreenPosition.Y), arrowRect, Color, 0, Vector2.Zero, scale, SpriteEffects.FlipHorizontally, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the index is in range and no handler cancelled; every option is
        /// hidden first, so each exit path must reshow whichever option is selected.
        /// </summary>
        private bool Select(int newIndex, bool bPlaySound)
        {
            for (int i = 0; i < m_options.Count; i++)
            {
                m_options[i].Visible = false;
            }
            if (newIndex >= 0 && newIndex < m_options.Count)
            {
                int oldIndex = m_selOptIndex;
                m_selOptIndex = newIndex;
                if (OnSelected != null)
                {
                    // The event args object is reused between calls, so Cancel is cleared before
                    // raising.
                    CancelEventArgs.Cancel = false;
                    OnSelected(this, CancelEventArgs);
                    if (CancelEventArgs.Cancel)
                    {
                        m_selOptIndex = oldIndex;
                        // oldIndex is -1 when the first option is being selected, leaving nothing
                        // to reshow.
                        if (m_selOptIndex >= 0)
                        {
                            m_options[m_selOptIndex].Visible = this.Visible;
                        }
                        return false;
                    }
                }
                m_options[m_selOptIndex].Visible = this.Visible;
                // The sound plays only when requested by the caller and a non-empty cue is set.
                if (bPlaySound && this.SoundCue_Select != null && this.SoundCue_Select.Length > 0)
                {
                    World.Instance.SoundManager.PlayInGameSound(this.SoundCue_Select, this);
                }
                return true;
            }
            return false;
        }

        protected override void OnFocusGained()
        {
            // Touch and mouse listeners exist only while focused, so clicks reach just the focused
            // selector.
            InputManager.Instance.RegisterTouchListener(this);
            InputManager.Instance.RegisterMouseListener(this);

            base.OnFocusGained();


            // Bounce is turned on only when at least one curve is set, and only for label options.
            if (this.HighlightText_BounceCurveX != null || this.HighlightText_BounceCurveY != null)
            {
                for (int i = 0; i < m_options.Count; i++)
                {
                    UILabel l = m_options[i] as UILabel;
                    if (l != null)
                    {
                        l.Bounce = true;
                        l.BounceCurveX = HighlightText_BounceCurveX;
                        l.BounceCurveY = HighlightText_BounceCurveY;
                    }
                }
            }
        }
        protected override void OnFocusLost()
        {
            // Bounce is cleared on all label options regardless of whether curves were set on
            // focus.
            InputManager.Instance.UnregisterTouchListener(this);
            InputManager.Instance.UnregisterMouseListener(this);

            base.OnFocusLost();

            for (int i = 0; i < m_options.Count; i++)
            {
                UILabel l = m_options[i] as UILabel;
                if (l != null)
                {
                    l.Bounce = false;
                    l.BounceCurveX = null;
                    l.BounceCurveY = null;
                }
            }
        }


        /// <summary>
        /// Loads the sprite, turns arrows on and shifts the existing options right; options added
        /// later get the same offset when added. The offset depends on the current caption and
        /// option heights.
        /// </summary>
        public void SetArrowSprite(String fileName, float padding)
        {
            m_arrowImg = World.Instance.LoadContent<Texture2D>(fileName);
            m_arrowPadding = padding;
            ShowArrows = true;

            float arrowOffset = GetArrowWidth() + padding * 2;
            for (int i = 0; i < m_options.Count; i++)
            {
                m_options[i].ClientPosition = new Vector2(arrowOffset, 0);
            }
        }

        /// <summary>
        /// Reapplies option visibility against the current state, and takes the player index from a
        /// parent list box when inside one.
        /// </summary>
        public override void AddedToWorld()
        {
            base.AddedToWorld();
            for (int i = 0; i < m_options.Count; i++)
            {
                m_options[i].Visible = Visible && (i == m_selOptIndex);
            }
            if (Parent is UIListBox)
            {
                PlayerIndex = ((UIListBox)Parent).GetPlayerIndex();
            }
            else
            {
                PlayerIndex = Screen.GetFirstController();
            }
        }

        /// <summary>
        /// Arrows are square with side equal to the tallest height in GetMaxSize, and zero without
        /// a sprite even if ShowArrows is set; e.g. tallest 24 with padding 4 gives an option
        /// offset of 24 + 8 = 32.
        /// </summary>
        private float GetArrowWidth()
        {
            if (m_arrowImg == null) return 0;
            return GetMaxSize().Y;
        }

        #region ITouchListener Members

        void ITouchListener.TouchReset()
        {
        }

        /// <summary>
        /// A touch must fall inside the whole widget with a valid selection; the test box is the
        /// current option widened left by the arrow offset and right to the widest option's edge
        /// plus the offset. Its left half steps back, its right half forward; e.g. X from 100 to
        /// 200 splits at 150.
        /// </summary>
        bool ITouchListener.TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) && m_selOptIndex >= 0 && m_selOptIndex < m_options.Count)
            {
                BoundingBox2D boundingBox = m_options[m_selOptIndex].ResolutionAdjustedScreenBoundingBox;
                if (m_bShowArrows)
                {
                    float arrowOffset = GetArrowWidth() + m_arrowPadding * 2;
                    float maxX = boundingBox.Max.X;
                    for (int i = 0; i < m_options.Count; i++)
                    {
                        maxX = Math.Max(maxX, m_options[i].ScreenPosition.X + m_options[i].ScreenSize.X);
                    }
                    boundingBox.Min.X = boundingBox.Min.X - arrowOffset;
                    boundingBox.Max.X = maxX;
                    boundingBox.Max.X = boundingBox.Max.X + arrowOffset;
                }

                if (boundingBox.Contains(screenCoordinates))
                {
                    if (screenCoordinates.X < (boundingBox.Min.X + boundingBox.Max.X) / 2)
                    {
                        SelectPrev();
                    }
                    else
                    {
                        SelectNext();
                    }
                    // A handled touch returns true so it is consumed, even if every Select was
                    // cancelled.
                    return true;
                }

                
            }
            return false;
        }

        /// <summary>
        /// Up, motion and gesture events are never consumed; only touch-down steps the selection.
        /// </summary>
        bool ITouchListener.TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        bool ITouchListener.TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        bool ITouchListener.TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            return false;
        }

        #endregion

        #region IMouseListener Members

        /// <summary>
        /// Only the left button acts, using the same hit box and half split as TouchDownEvent.
        /// </summary>
        public bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button != InputManager.MouseButton.Left)
            {
                return false;
            }

            if (ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) && m_selOptIndex >= 0 && m_selOptIndex < m_options.Count)
            {
                BoundingBox2D boundingBox = m_options[m_selOptIndex].ResolutionAdjustedScreenBoundingBox;
                if (m_bShowArrows)
                {
                    float arrowOffset = GetArrowWidth() + m_arrowPadding * 2;
                    float maxX = boundingBox.Max.X;
                    for (int i = 0; i < m_options.Count; i++)
                    {
                        maxX = Math.Max(maxX, m_options[i].ScreenPosition.X + m_options[i].ScreenSize.X);
                    }
                    boundingBox.Min.X = boundingBox.Min.X - arrowOffset;
                    boundingBox.Max.X = maxX;
                    boundingBox.Max.X = boundingBox.Max.X + arrowOffset;
                }

                if (boundingBox.Contains(screenCoordinates))
                {
                    if (screenCoordinates.X < (boundingBox.Min.X + boundingBox.Max.X) / 2)
                    {
                        SelectPrev();
                    }
                    else
                    {
                        SelectNext();
                    }
                    return true;
                }

                
            }
            return false;

        }

        /// <summary>
        /// Release, motion and wheel are not consumed; the selection changes on press only.
        /// </summary>
        public bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        public bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            return false;
        }

        public bool MouseWheelEvent(int scrollValue, int delta)
        {
            return false;
        }

        /// <summary>
        /// A double click counts as another press, so quick repeated clicks keep stepping.
        /// </summary>
        public bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return MouseDownEvent(screenCoordinates, button);
        }

        #endregion
    }
}
