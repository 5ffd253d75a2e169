/*
 * One shared dialog, reset by Create, asks for a user name above its own confirm and cancel row;
 * up and down move focus between the text box and the two labels. On confirm, an empty name or
 * one's own name (compared without regard to case) keeps the dialog open and shows an error
 * dialog. Otherwise the name is handed to the async game manager to check, and the dialog closes.
 * When the answer arrives, the static OnUserNameChecked either creates the invite or shows a
 * name-not-found dialog. Start turns keyboard detection off and Stop turns it back on.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Net;
using AngelXNA.UI;

namespace TBS
{
    /// <summary>
    /// Invites a player of the async game server, by user name, to the game being created. The
    /// name is checked with the server first; oneself cannot be invited.
    /// </summary>
    public class DialogParseInvite : DialogConfirm
    {
        /// <summary>
        /// The static callback reads this instance, so it can still clear the pending name after
        /// the dialog has closed.
        /// </summary>
        static DialogParseInvite s_instance;

        UILabel m_userLabel;
        UITextBox m_userTextBox;
        /// <summary>
        /// Focus order is the user row, then confirm, then cancel; Start selects index 0, the text
        /// box.
        /// </summary>
        UIFocusList m_list = new UIFocusList();

        /// <summary>
        /// Name waiting for the server's answer; null when none.
        /// </summary>
        string m_pendingName;

        public static Dialog Create()
        {
            if (s_instance == null)
            {
                s_instance = new DialogParseInvite();
            }
            s_instance.PlayerIndex = Screen.GetFirstController();
            s_instance.m_userTextBox.Clear();
            s_instance.m_pendingName = null;
            return s_instance;
        }

        DialogParseInvite() : base(Properties.AllResources.DLG_PARSE_INVITEBYNAME + "\r\n\r\n", Properties.AllResources.FE_NET_MATCH_INVITE, Properties.AllResources.FE_MATCH_CANCEL)
        {
            SetBackground("UI\\dialogue_confirm", 120, 140);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            FontName = "ShowcardGothicTitle";

            // High-res devices use a different font for the user label and text box.
            string font = skullsoftheshogun.droid.MainActivity.HighRes ? "CustardParse" : "SpeechBubble";

            m_userLabel = new UILabel();
            m_userLabel.Color = Color.Black;
            m_userLabel.HorizontalAlignment = TextActor.Alignment.Left;
            m_userLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_userLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_userLabel.FontName = font;
            m_userLabel.AddText(Properties.AllResources.DLG_PARSE_USER + ":");

            m_userTextBox = new UITextBox();
            m_userTextBox.Color = Color.Black;
            m_userTextBox.HorizontalAlignment = TextActor.Alignment.Left;
            m_userTextBox.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_userTextBox.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_userTextBox.FontName = font;
            // At most 12 characters are displayed in the box.
            m_userTextBox.DisplayCharacterMax = 12;
            m_userTextBox.SystemKeyboardDescription = Properties.AllResources.DLG_PARSE_USER;

            m_list.Add(m_userLabel, m_userTextBox);
            m_list.Add(m_confirmLabel, null);
            m_list.Add(m_cancelLabel, null);
        }

        /// <summary>
        /// The base dialog's button display is turned off; UpdateLayout places the confirm and
        /// cancel labels itself.
        /// </summary>
        protected override bool ShouldDisplayButtons()
        {
            return false;
        }

        public override void Start()
        {
            base.Start();

            // Confirm starts highlighted even though focus begins on the text box. Update changes
            // the highlight only when a label has focus, so Confirm stays lit until cancel is
            // focused.
            m_highlightState = HighlightState.Confirm;
            // Keyboard detection stays off until Stop turns it back on.
            InputManager.Instance.KeyboardDetection = false;

            UpdateLayout();

            World.Instance.Add(m_userLabel, "UI");
            World.Instance.Add(m_userTextBox, "UI");

            // Update ignores up and down until this delay has run out.
            m_inputDelay = Screen.INITIAL_INPUT_DELAY;
            m_list.Select(0);
        }

        public override void Stop()
        {
            base.Stop();

            InputManager.Instance.KeyboardDetection = true;

            World.Instance.Remove(m_userLabel);
            World.Instance.Remove(m_userTextBox);
        }

        public override void OnGraphicsDeviceReset()
        {
            UpdateLayout();
        }

        void UpdateLayout()
        {
            // Row spacing is 62, scaled on high-res devices; with a ScreenScale of 1.5 it becomes
            // 93. The message sits two rows above centre, the user row one row above, and the
            // buttons one row below.
            float dy = 62.0f;
            if (skullsoftheshogun.droid.MainActivity.HighRes)
            {
                dy *= skullsoftheshogun.droid.MainActivity.ScreenScale;
            }

            m_msgLabel.ClientPosition = new Vector2(0, -dy * 2);
            m_userLabel.ClientPosition = new Vector2(-440, -dy);
            m_userTextBox.ClientPosition = new Vector2(0, -dy);

            // This lays out the confirm, divider and cancel row across the centre. For example,
            // widths of 100, 20 and 120 give a total of 240, placing confirm at -190, the divider
            // at -15 and cancel at 25.
            float totalWidth = m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X + m_cancelLabel.ScreenSize.X;
            m_confirmLabel.ClientPosition = new Vector2(-totalWidth * .5f - 70, dy);
            m_divLabel.ClientPosition = new Vector2(-totalWidth * .5f + m_confirmLabel.ScreenSize.X + 5, dy);
            m_cancelLabel.ClientPosition = new Vector2(-totalWidth * .5f + m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X + 25, dy);

            m_msgLabel.CalcDisplay();
            m_userTextBox.CalcDisplay();

            // The background grows to cover the message, both buttons and the text box; the text
            // box uses its display box.
            if (m_background != null)
            {
                BoundingBox2D totalBBox = BoundingBox2D.CreateMerged(m_msgLabel.ResolutionAdjustedScreenBoundingBox, m_cancelLabel.ResolutionAdjustedScreenBoundingBox);
                totalBBox = BoundingBox2D.CreateMerged(totalBBox, m_confirmLabel.ResolutionAdjustedScreenBoundingBox);
                totalBBox = BoundingBox2D.CreateMerged(totalBBox, m_userTextBox.DisplayBoundingBox);
                UpdateBackground(totalBBox);
            }
        }

        public override void Update(GameTime aTime)
        {
            // While up or down is held, focus moves at most once per INPUT_DELAY.
            if (m_inputDelay > 0)
            {
                m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;
            }
            else if (UIFocusList.IsPressingDown(GetFirstController()))
            {
                PlaySound_Highlight();
                m_list.SelectNext();
                m_inputDelay = INPUT_DELAY;
            }
            else if (UIFocusList.IsPressingUp(GetFirstController()))
            {
                PlaySound_Highlight();
                m_list.SelectPrev();
                m_inputDelay = INPUT_DELAY;
            }

            if (m_list.IsSelected(m_cancelLabel))
                m_highlightState = HighlightState.Cancel;
            else if (m_list.IsSelected(m_confirmLabel))
                m_highlightState = HighlightState.Confirm;

            m_confirmLabel.Color = (m_highlightState == HighlightState.Confirm) ? TextColor_Highlight : TextColor_Normal;
            m_cancelLabel.Color = (m_highlightState == HighlightState.Cancel) ? TextColor_Highlight : TextColor_Normal;
        }

        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // A click inside the text box gives it focus and consumes the click; any other click
            // goes to the base dialog's handling.
            if (m_userTextBox.DisplayBoundingBox.Contains(screenCoordinates))
            {
                m_list.Select(m_userTextBox);
                return true;
            }
            return base.MouseDownEvent(screenCoordinates, button);
        }

        protected override void OnConfirm()
        {
            string user = m_userTextBox.GetString();
            if (string.IsNullOrEmpty(user))
            {
                // Setting m_bDone to false keeps this dialog open under the error dialog so the
                // name can be corrected.
                m_bDone = false;
                World.Instance.GameManager.AddDialog(new DialogParseEmptyField(Properties.AllResources.DLG_PARSE_USER));
                return;
            }

            if (string.Equals(user, NetAsyncGameManager.ParseUserName, StringComparison.OrdinalIgnoreCase))
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog(new DialogParseInvitedSelfError());
                return;
            }

            NetAsyncGameManager mgr = World.Instance.GameManager as NetAsyncGameManager;
            // Without an async game manager nothing is sent and no error dialog is shown.
            if (mgr == null)
                return;

            // The dialog closes now; the invite is made once the server knows the name.
            m_pendingName = user;
            // The callback captures this copy, so its answer is tied to the name that was sent,
            // even if Create later clears the text box.
            string name = user;
            mgr.ConfirmUserNameExists(name, delegate(bool bExists)
            {
                OnUserNameChecked(name, bExists);
            });
        }

        /// <summary>
        /// A reply clears the pending name only if it matches, so a late reply for an earlier name
        /// leaves a newer pending name alone. A name that exists gets an invite; otherwise a
        /// not-found dialog is queued.
        /// </summary>
        static void OnUserNameChecked(string userName, bool bExists)
        {
            if (s_instance != null && s_instance.m_pendingName == userName)
                s_instance.m_pendingName = null;

            if (bExists)
                AsyncGameList.Instance.CreateInvite(userName);
            else
                World.Instance.GameManager.AddDialogDeferred(new DialogParseInvitedUserNameNotFound(userName));
        }
    }
}
