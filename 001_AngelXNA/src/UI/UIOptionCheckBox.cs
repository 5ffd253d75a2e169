/*
 * Keeps a label and its check mark in step. The mark is a second label placed inside the text
 * label, docked at its top right and pushed along by the spacing plus CheckBoxOffsetX, so it moves
 * with the label whenever the label's text or font changes its width. The Value, Text, FontName
 * and colour setters write to both parts, and the pointer handlers hit-test their merged area.
 */
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;

namespace AngelXNA.UI
{
    /// <summary>
    /// A labelled on/off setting: the label, then a box showing whether Value is set, placed
    /// CheckBoxOffsetX pixels after the label. A click or a lifted touch on it flips the value.
    /// </summary>
    public class UIOptionCheckBox : UIWidget
    {
        /// <summary>
        /// Space between the label and the box, in base-resolution pixels.
        /// </summary>
        const float BOX_SPACING = 10.0f;
        const string CHECKED_TEXT = "[X]";
        const string UNCHECKED_TEXT = "[  ]";

        protected UILabel m_label = new UILabel();
        protected UILabel m_box = new UILabel();
        private bool m_bValue;
        private float m_checkBoxOffsetX;

        public UILabel Label
        {
            get { return m_label; }
        }

        public bool Value
        {
            get { return m_bValue; }
            set
            {
                m_bValue = value;
                // Cleared first so the box holds only the current mark.
                m_box.Clear();
                m_box.AddText(m_bValue ? CHECKED_TEXT : UNCHECKED_TEXT);
            }
        }

        /// <summary>
        /// Extra space before the box, so boxes of labels of different widths line up.
        /// </summary>
        public float CheckBoxOffsetX
        {
            get { return m_checkBoxOffsetX; }
            set
            {
                m_checkBoxOffsetX = value;
                PlaceBox();
            }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                m_label.Clear();
                m_label.AddText(value);
                // The label's display is recalculated before the box is placed, because the box is
                // docked to the label.
                m_label.CalcDisplay();
                PlaceBox();
            }
        }

        public override string FontName
        {
            get { return base.FontName; }
            set
            {
                base.FontName = value;
                m_label.FontName = value;
                m_box.FontName = value;
                // Both parts take the font. Only the label is recalculated here, because the box's
                // place depends on the label alone.
                m_label.CalcDisplay();
                PlaceBox();
            }
        }

        public override Color Color
        {
            get { return base.Color; }
            set
            {
                base.Color = value;
                m_label.Color = value;
                m_box.Color = value;
            }
        }

        public override Color DropShadowColor
        {
            // Read from the label only; the setter gives both parts the same colour.
            get { return m_label.DropShadowColor; }
            set
            {
                m_label.DropShadowColor = value;
                m_box.DropShadowColor = value;
            }
        }

        public UIOptionCheckBox()
        {
            m_label.HorizontalAlignment = TextActor.Alignment.Left;
            m_label.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
            m_box.HorizontalAlignment = TextActor.Alignment.Left;
            m_box.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
            AddChild(m_label);
            // The box is a child of the label, not of the widget, so its dock and ClientPosition
            // are measured from the label.
            m_label.AddChild(m_box);
            m_box.ClientDock = ClientDockType.TopRight;
            // Going through the property fills the box with the unchecked mark; the field alone
            // would leave it empty.
            Value = false;
        }

        private void PlaceBox()
        {
            // Example: with CheckBoxOffsetX 30, the box sits 10 + 30 = 40 pixels from the label's
            // top-right dock point.
            m_box.ClientPosition = new Vector2(BOX_SPACING + m_checkBoxOffsetX, 0);
        }

        public override BoundingBox2D ResolutionAdjustedScreenBoundingBox
        {
            // The merged area makes a click on the label text toggle the value too, not just a
            // click on the mark.
            get { return BoundingBox2D.CreateMerged(m_label.ResolutionAdjustedScreenBoundingBox, m_box.ResolutionAdjustedScreenBoundingBox); }
        }

        private bool IsOn(Vector2 screenCoordinates)
        {
            BoundingBox2D box = ResolutionAdjustedScreenBoundingBox;
            // The edges count as inside.
            return screenCoordinates.X >= box.Min.X && screenCoordinates.X <= box.Max.X &&
                   screenCoordinates.Y >= box.Min.Y && screenCoordinates.Y <= box.Max.Y;
        }

        public bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // False leaves the click unhandled; true reports that it was used.
            if (!Enabled || button != InputManager.MouseButton.Left || !IsOn(screenCoordinates))
                return false;

            Value = !Value;
            return true;
        }

        public bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            // Any touch id counts, and the value flips when the finger lifts rather than when it
            // lands.
            if (!Enabled || !IsOn(screenCoordinates))
                return false;

            Value = !Value;
            return true;
        }
    }
}
