/*
 * Masks a text box's contents with asterisks and sends system keyboard input through Steam's
 * gamepad text entry in password mode. Each override that changes the text or the cursor calls the
 * base behaviour first and then rebuilds m_subStr as one asterisk per character.
 * SystemKeyboardStart subscribes to the dismissal event before it shows the keyboard, and the
 * handler unsubscribes itself, so each opening handles one dismissal.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ManagedSteam;
using ManagedSteam.CallbackStructures;

namespace AngelXNA.UI
{
    public class UITextBoxPassword : UITextBox
    {
        public override void AddText(string text)
        {
            base.AddText(text);
            UpdateSecretDisplayString();
        }

        public override void Combine(string before, string after)
        {
            base.Combine(before, after);
            UpdateSecretDisplayString();
        }

        protected override void SetCursorIndex(int newIndex, bool bUpdateBounds)
        {
            base.SetCursorIndex(newIndex, bUpdateBounds);
            UpdateSecretDisplayString();
        }

        private void UpdateSecretDisplayString()
        {
            // The mask keeps the length of m_subStr when it is set and otherwise uses GetString;
            // for example, a five-character string becomes five asterisks.
            string toPasswordIze = m_subStr != null ? m_subStr : GetString();
            m_subStr = "";
            for (int i = 0; i < toPasswordIze.Length; ++i)
            {
                m_subStr += "*";
            }
        }

        override protected void SystemKeyboardStart()
        {
            if (Steam.Instance != null && Steam.Instance.Utils != null)
            {
                // Listen for when the keyboard is closed.
                Steam.Instance.Utils.GamepadTextInputDismissed += SteamGamepadTextInputDismissed;
                // A non-positive InputCharacterMax falls back to a limit of 30 characters.
                int maxLen = InputCharacterMax > 0 ? InputCharacterMax : 30;
                Steam.Instance.Utils.ShowGamepadTextInput(SteamTypes.GamepadTextInputMode.Password, SteamTypes.GamepadTextInputLineMode.SingleLine, SystemKeyboardDescription, (uint)maxLen);
            }
        }

        /// <summary>
        /// The Steam keyboard closed: its text, when submitted, replaces the box's text.
        /// </summary>
        private void SteamGamepadTextInputDismissed(GamepadTextInputDismissed value)
        {
            Steam.Instance.Utils.GamepadTextInputDismissed -= SteamGamepadTextInputDismissed;
            string text;
            // The buffer size is one more than the submitted length. AddText then re-masks the
            // display through the override above.
            if (value.Submitted && Steam.Instance.Utils.GetEnteredGamepadTextInput(out text, value.SubmittedTextLength + 1))
            {
                Clear();
                AddText(text);
            }
        }
    }
}
