using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Util;

namespace AngelXNA.UI
{
    /// <summary>
    /// One-line text field. While it has the focus it takes typed keys: printable keys are put in
    /// at the cursor (up to InputCharacterMax characters, when that is above zero), Back and
    /// Delete remove, Left, Right, Home and End move the cursor. Only DisplayCharacterMax
    /// characters around the cursor are shown (all of them when that is zero); the shown part is
    /// m_subStr. A touch on the field opens the system keyboard.
    /// </summary>
    public class UITextBox : UILabel
    {
        /// <summary>
        /// The cursor blinks with this period, in seconds.
        /// </summary>
        private static readonly float CURSOR_BLINK_TIME = 0.5f;
        private static readonly string CURSOR_STRING = "|";

        /// <summary>
        /// Keys a focused text box takes for itself.
        /// </summary>
        private static readonly Keys[] s_inputKeys = BuildInputKeys();

        protected string m_string = "";
        protected int m_cursorIndex;
        /// <summary>
        /// Index of the first shown character.
        /// </summary>
        protected int m_displayStart;
        /// <summary>
        /// The shown part of the text.
        /// </summary>
        protected string m_subStr = "";

        private string m_shownStr;
        private float m_blinkTime;

        /// <summary>
        /// Most characters the text may hold; zero or less means no limit.
        /// </summary>
        public int InputCharacterMax { get; set; }

        /// <summary>
        /// Most characters shown at once; zero or less shows the whole text.
        /// </summary>
        public int DisplayCharacterMax { get; set; }

        /// <summary>
        /// Title shown on the system keyboard.
        /// </summary>
        public string SystemKeyboardDescription { get; set; }

        public UITextBox()
        {
            SystemKeyboardDescription = "";
        }

        private static Keys[] BuildInputKeys()
        {
            System.Collections.Generic.List<Keys> keys = new System.Collections.Generic.List<Keys>();
            for (Keys k = Keys.A; k <= Keys.Z; ++k)
                keys.Add(k);
            for (Keys k = Keys.D0; k <= Keys.D9; ++k)
                keys.Add(k);
            for (Keys k = Keys.NumPad0; k <= Keys.NumPad9; ++k)
                keys.Add(k);
            keys.AddRange(new Keys[] {
                Keys.Space, Keys.Back, Keys.Delete, Keys.Left, Keys.Right, Keys.Home, Keys.End,
                Keys.OemPeriod, Keys.OemComma, Keys.OemMinus, Keys.OemPlus, Keys.OemQuestion,
                Keys.OemSemicolon, Keys.OemQuotes, Keys.OemOpenBrackets, Keys.OemCloseBrackets,
                Keys.OemPipe, Keys.OemTilde, Keys.Decimal, Keys.Add, Keys.Subtract, Keys.Multiply,
                Keys.Divide });
            return keys.ToArray();
        }

        #region Text

        public string GetString()
        {
            return m_string;
        }

        public override void Clear()
        {
            m_string = "";
            m_displayStart = 0;
            SetCursorIndex(0, true);
        }

        /// <summary>
        /// Puts the text in at the cursor, cut to the room InputCharacterMax leaves.
        /// </summary>
        public override void AddText(string text)
        {
            if (text == null)
                return;

            if (InputCharacterMax > 0)
            {
                int room = Math.Max(0, InputCharacterMax - m_string.Length);
                if (text.Length > room)
                    text = text.Substring(0, room);
            }

            int cursor = Math.Min(m_cursorIndex, m_string.Length);
            Combine(m_string.Substring(0, cursor) + text, m_string.Substring(cursor));
        }

        /// <summary>
        /// Sets the text to before + after, with the cursor between the two.
        /// </summary>
        public virtual void Combine(string before, string after)
        {
            m_string = before + after;
            SetCursorIndex(before.Length, true);
        }

        /// <summary>
        /// Moves the cursor; with bUpdateBounds the shown window follows it.
        /// </summary>
        protected virtual void SetCursorIndex(int newIndex, bool bUpdateBounds)
        {
            m_cursorIndex = Math.Max(0, Math.Min(m_string.Length, newIndex));

            if (DisplayCharacterMax <= 0)
            {
                m_displayStart = 0;
                m_subStr = m_string;
                return;
            }

            if (bUpdateBounds)
            {
                if (m_cursorIndex < m_displayStart)
                    m_displayStart = m_cursorIndex;
                else if (m_cursorIndex > m_displayStart + DisplayCharacterMax)
                    m_displayStart = m_cursorIndex - DisplayCharacterMax;
            }

            m_displayStart = Math.Max(0, Math.Min(m_displayStart, m_string.Length));
            int length = Math.Min(DisplayCharacterMax, m_string.Length - m_displayStart);
            m_subStr = m_string.Substring(m_displayStart, length);
        }

        /// <summary>
        /// Rebuilds the label from the shown text, with the cursor in it during the visible half
        /// of its blink.
        /// </summary>
        private void RefreshDisplay()
        {
            string shown = m_subStr != null ? m_subStr : "";
            if (HasFocus && m_blinkTime < CURSOR_BLINK_TIME * 0.5f)
            {
                int cursor = Math.Max(0, Math.Min(shown.Length, m_cursorIndex - m_displayStart));
                shown = shown.Insert(cursor, CURSOR_STRING);
            }

            if (shown != m_shownStr)
            {
                m_shownStr = shown;
                base.Clear();
                base.AddText(shown);
            }
        }

        public new void CalcDisplay()
        {
            RefreshDisplay();
            base.CalcDisplay();
        }

        #endregion Text

        #region Keys

        /// <summary>
        /// The text a key types: letters follow Shift and Caps Lock, the number and symbol keys
        /// follow Shift; keys that type nothing give an empty string.
        /// </summary>
        protected virtual string ConvertKeyToString(Keys k)
        {
            bool bShift = InputManager.Instance.IsKeyDown(Keys.LeftShift) || InputManager.Instance.IsKeyDown(Keys.RightShift);

            if (k >= Keys.A && k <= Keys.Z)
            {
                bool bCaps = InputManager.Instance.IsCapsLockOn;
                char c = (char)('a' + (k - Keys.A));
                return (bShift != bCaps) ? char.ToUpperInvariant(c).ToString() : c.ToString();
            }

            if (k >= Keys.D0 && k <= Keys.D9)
            {
                int digit = k - Keys.D0;
                return bShift ? ")!@#$%^&*(".Substring(digit, 1) : digit.ToString();
            }

            if (k >= Keys.NumPad0 && k <= Keys.NumPad9)
                return (k - Keys.NumPad0).ToString();

            switch (k)
            {
                case Keys.Space: return " ";
                case Keys.OemPeriod: return bShift ? ">" : ".";
                case Keys.OemComma: return bShift ? "<" : ",";
                case Keys.OemMinus: return bShift ? "_" : "-";
                case Keys.OemPlus: return bShift ? "+" : "=";
                case Keys.OemQuestion: return bShift ? "?" : "/";
                case Keys.OemSemicolon: return bShift ? ":" : ";";
                case Keys.OemQuotes: return bShift ? "\"" : "'";
                case Keys.OemOpenBrackets: return bShift ? "{" : "[";
                case Keys.OemCloseBrackets: return bShift ? "}" : "]";
                case Keys.OemPipe: return bShift ? "|" : "\\";
                case Keys.OemTilde: return bShift ? "~" : "`";
                case Keys.Decimal: return ".";
                case Keys.Add: return "+";
                case Keys.Subtract: return "-";
                case Keys.Multiply: return "*";
                case Keys.Divide: return "/";
                default: return "";
            }
        }

        protected virtual void OnKey(Keys k)
        {
            switch (k)
            {
                case Keys.Back:
                    if (m_cursorIndex > 0)
                        Combine(m_string.Substring(0, m_cursorIndex - 1), m_string.Substring(m_cursorIndex));
                    break;
                case Keys.Delete:
                    if (m_cursorIndex < m_string.Length)
                        Combine(m_string.Substring(0, m_cursorIndex), m_string.Substring(m_cursorIndex + 1));
                    break;
                case Keys.Left:
                    SetCursorIndex(m_cursorIndex - 1, true);
                    break;
                case Keys.Right:
                    SetCursorIndex(m_cursorIndex + 1, true);
                    break;
                case Keys.Home:
                    SetCursorIndex(0, true);
                    break;
                case Keys.End:
                    SetCursorIndex(m_string.Length, true);
                    break;
                default:
                    string text = ConvertKeyToString(k);
                    if (!string.IsNullOrEmpty(text))
                        AddText(text);
                    break;
            }

            // The cursor shows at once after each key.
            m_blinkTime = 0.0f;
        }

        protected void OnKeyDown(object o, Keys k)
        {
            if (HasFocus && Enabled)
                OnKey(k);
        }

        protected override void OnFocusGained()
        {
            base.OnFocusGained();

            // Exclusive, so the keys typed here do not also reach the dialog behind.
            for (int i = 0; i < s_inputKeys.Length; ++i)
                InputManager.Instance.AssignOnKeyDownDelegate(s_inputKeys[i], OnKeyDown, this, true);

            m_blinkTime = 0.0f;
        }

        protected override void OnFocusLost()
        {
            base.OnFocusLost();

            for (int i = 0; i < s_inputKeys.Length; ++i)
                InputManager.Instance.RemoveOnKeyDownDelegate(s_inputKeys[i], OnKeyDown, this);
        }

        /// <summary>
        /// Opens the system keyboard with the current text; what it returns replaces the text.
        /// </summary>
        protected virtual void SystemKeyboardStart()
        {
            Platform.Instance.BeginShowKeyboardInput(0, SystemKeyboardDescription, "", m_string, SystemKeyboardDone, null);
        }

        private void SystemKeyboardDone(IAsyncResult result)
        {
            string text = Platform.Instance.EndShowKeyboardInput(result);
            if (text != null)
            {
                Clear();
                AddText(text);
            }
        }

        #endregion Keys

        #region Pointer

        /// <summary>
        /// The area of the field: DisplayCharacterMax wide characters (or the text, when that is
        /// not limited), one line high, in window pixels.
        /// </summary>
        public BoundingBox2D DisplayBoundingBox
        {
            get
            {
                Vector2 charSize = FontCache.Instance.GetTextExtents("W", FontName);
                float scale = GetBaseResolutionScaleFactor();
                int chars = DisplayCharacterMax > 0 ? DisplayCharacterMax : Math.Max(1, m_string.Length);
                Vector2 size = new Vector2(charSize.X * chars, charSize.Y) * scale;
                Vector2 pos = ResolutionAdjustedScreenPosition;

                if (HorizontalAlignment == TextActor.Alignment.Center)
                    pos.X -= size.X * 0.5f;
                else if (HorizontalAlignment == TextActor.Alignment.Right)
                    pos.X -= size.X;

                return new BoundingBox2D(pos, pos + size);
            }
        }

        private bool IsOnField(Vector2 screenCoordinates)
        {
            BoundingBox2D box = DisplayBoundingBox;
            return screenCoordinates.X >= box.Min.X && screenCoordinates.X <= box.Max.X &&
                   screenCoordinates.Y >= box.Min.Y && screenCoordinates.Y <= box.Max.Y;
        }

        public virtual bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled || button != InputManager.MouseButton.Left || !IsOnField(screenCoordinates))
                return false;

            HasFocus = true;
            return true;
        }

        public virtual bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return Enabled && IsOnField(screenCoordinates);
        }

        /// <summary>
        /// A finger lifted on the field focuses it and opens the system keyboard.
        /// </summary>
        public virtual bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled || !IsOnField(screenCoordinates))
                return false;

            HasFocus = true;
            SystemKeyboardStart();
            return true;
        }

        #endregion Pointer

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            m_blinkTime += (float)aTime.ElapsedGameTime.TotalSeconds;
            if (m_blinkTime >= CURSOR_BLINK_TIME)
                m_blinkTime -= CURSOR_BLINK_TIME;
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            RefreshDisplay();
            base.Render(aCamera, aDevice);
        }
    }
}
