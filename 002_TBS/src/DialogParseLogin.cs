/*
 * Runs the sign-in dialog for the async game server as one reused instance. Create resets it and
 * fills in the user name, and the password when it was remembered, from a small binary file on the
 * player's save device. Start adds the extra widgets to the world's UI layer and hooks Tab, and
 * Stop takes them away again. Update moves a focus list, and the focused entry decides what the
 * select button, Enter or a click does. Confirming checks both fields, writes the file, then
 * starts the sign in, or first shows a warning when another user's progress is pending. Server
 * answers arrive through two static handlers subscribed once: success marks the dialog done, and
 * failure queues a dialog chosen by the error code.
 */
using System;
using System.IO;
using System.Net;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Input;
using AngelXNA.Net;
using AngelXNA.UI;

namespace TBS
{
    /// <summary>
    /// Sign in to the async game server: user name and password (remembered in "parse.opt" when
    /// asked), with the way to a new account or a password reset. Failures of signing in or of
    /// creating an account are reported from here.
    /// </summary>
    public class DialogParseLogin : DialogConfirm
    {
        /// <summary>
        /// Parse error codes of a refused account.
        /// </summary>
        public const int PARSE_ERROR_INVALID_EMAIL = 125;
        /// <summary>
        /// Codes 202 and 203 pick the name-taken and e-mail-taken dialogs in CreateFailureDialog;
        /// any code not listed there gets the plain sign in failure.
        /// </summary>
        public const int PARSE_ERROR_USERNAME_TAKEN = 202;
        public const int PARSE_ERROR_EMAIL_TAKEN = 203;

        /// <summary>
        /// Stored under the game manager's SavePath on the save device of the dialog's player;
        /// LoadParseOptions reads it and SaveParseOptions writes it.
        /// </summary>
        public const string OPTIONS_FILE = "parse.opt";

        /// <summary>
        /// The one dialog Create hands out; it is built on first use and then reused, so its fields
        /// must be reset on each Create.
        /// </summary>
        static DialogParseLogin s_instance;
        /// <summary>
        /// Static, so the static server handlers are subscribed once for the process however many
        /// times the constructor runs.
        /// </summary>
        static bool s_bInitCallback = false;

        UILabel m_userLabel;
        UILabel m_pswdLabel;
        UITextBox m_userTextBox;
        UITextBoxPassword m_pswdTextBox;
        UIOptionCheckBox m_rememberPswd;
        TBSFEMenuButton m_newUserLabel;
        TBSFEMenuButton m_forgotPswdLabel;

        UIFocusList m_list = new UIFocusList();

        public static DialogParseLogin Create(PlayerIndex pi)
        {
            if (s_instance == null)
            {
                s_instance = new DialogParseLogin();
            }
            s_instance.PlayerIndex = pi;

            // Both text boxes and the remember tick are cleared before the file is read, so with
            // no file, or an unreadable one, the fields come up empty rather than showing what was
            // last typed.
            s_instance.m_userTextBox.Clear();
            s_instance.m_pswdTextBox.Clear();
            s_instance.m_rememberPswd.Value = false;
            s_instance.LoadParseOptions();

            return s_instance;
        }

        DialogParseLogin() : base(Properties.AllResources.DLG_PARSE_SIGNIN + "\r\n\r\n", Properties.AllResources.FE_NET_SIGNIN, Properties.AllResources.FE_MATCH_CANCEL)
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

            // High-res screens use CustardParse for the labels and text boxes and others use
            // SpeechBubble; the remember box and the two link buttons use CustardParse either way.
            string font = skullsoftheshogun.droid.MainActivity.HighRes ? "CustardParse" : "SpeechBubble";

            m_userLabel = CreateLabel(font, Properties.AllResources.DLG_PARSE_USER + ":");
            m_pswdLabel = CreateLabel(font, Properties.AllResources.DLG_PARSE_PSWD + ":");

            m_userTextBox = new UITextBox();
            SetupTextBox(m_userTextBox, font, Properties.AllResources.DLG_PARSE_USER);
            m_pswdTextBox = new UITextBoxPassword();
            SetupTextBox(m_pswdTextBox, font, Properties.AllResources.DLG_PARSE_PSWD);

            m_rememberPswd = new UIOptionCheckBox();
            m_rememberPswd.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_rememberPswd.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_rememberPswd.Color = Color.Black;
            m_rememberPswd.Text = Properties.AllResources.DLG_PARSE_REMEMBERPSWD + ":";
            m_rememberPswd.FontName = "CustardParse";

            m_newUserLabel = CreateButton(Properties.AllResources.DLG_PARSE_NEW);
            m_forgotPswdLabel = CreateButton(Properties.AllResources.DLG_PARSE_FORGOTPSWD);

            // Seven focus entries in row order: user, password, remember, new account, forgot
            // password, confirm, cancel. Each pairs what is shown with the widget that takes
            // input, or null where the label itself is the target; index 0 is selected in Start.
            m_list.Add(m_userLabel, m_userTextBox);
            m_list.Add(m_pswdLabel, m_pswdTextBox);
            m_list.Add(m_rememberPswd, m_rememberPswd);
            m_list.Add(m_newUserLabel, null);
            m_list.Add(m_forgotPswdLabel, null);
            m_list.Add(m_confirmLabel, null);
            m_list.Add(m_cancelLabel, null);

            // The handlers are static and reach the dialog through s_instance, so one subscription
            // serves the reused dialog.
            if (!s_bInitCallback)
            {
                s_bInitCallback = true;
                NetAsyncGameManager.ParseSignedIn += ParseSignedIn;
                NetAsyncGameManager.ParseSignInFailed += ParseSignInFailed;
            }
        }

        static UILabel CreateLabel(string font, string text)
        {
            UILabel label = new UILabel();
            label.Color = Color.Black;
            label.HorizontalAlignment = TextActor.Alignment.Left;
            label.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            label.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            label.FontName = font;
            label.AddText(text);
            return label;
        }

        static void SetupTextBox(UITextBox box, string font, string description)
        {
            box.Color = Color.Black;
            box.HorizontalAlignment = TextActor.Alignment.Left;
            box.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            box.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            box.FontName = font;
            box.DisplayCharacterMax = 12;
            box.SystemKeyboardDescription = description;
        }

        TBSFEMenuButton CreateButton(string text)
        {
            TBSFEMenuButton button = new TBSFEMenuButton(InputManager.GamePadButton.A);
            button.HasFrame = false;
            button.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            button.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            button.FontName = "CustardParse";
            button.Text = text;
            button.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            button.TextColor_Normal = Color.Black;
            button.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            button.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            return button;
        }

        /// <summary>
        /// Confirm and cancel are instead the labels placed in UpdateLayout and reached through the
        /// focus list.
        /// </summary>
        protected override bool ShouldDisplayButtons()
        {
            return false;
        }

        public override void Start()
        {
            base.Start();

            // Confirm is highlighted at open; UpdateHighlight changes this only when the focus
            // reaches confirm or cancel.
            m_highlightState = HighlightState.Confirm;

            // Keyboard detection is off while the dialog is open and is switched back on in Stop,
            // which also removes this Tab hook with the same arguments.
            InputManager.Instance.KeyboardDetection = false;
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Tab, OnTab, this);

            UpdateLayout();

            // Only the seven widgets this class makes are added here, and Stop removes the same
            // seven.
            World.Instance.Add(m_userLabel, "UI");
            World.Instance.Add(m_pswdLabel, "UI");
            World.Instance.Add(m_userTextBox, "UI");
            World.Instance.Add(m_pswdTextBox, "UI");
            World.Instance.Add(m_rememberPswd, "UI");
            World.Instance.Add(m_newUserLabel, "UI");
            World.Instance.Add(m_forgotPswdLabel, "UI");

            // Navigation waits Screen.INITIAL_INPUT_DELAY seconds after opening before the first
            // move.
            m_inputDelay = Screen.INITIAL_INPUT_DELAY;
            m_list.Select(0);
        }

        public override void Stop()
        {
            base.Stop();

            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Tab, OnTab, this);
            InputManager.Instance.KeyboardDetection = true;

            World.Instance.Remove(m_userLabel);
            World.Instance.Remove(m_pswdLabel);
            World.Instance.Remove(m_userTextBox);
            World.Instance.Remove(m_pswdTextBox);
            World.Instance.Remove(m_rememberPswd);
            World.Instance.Remove(m_newUserLabel);
            World.Instance.Remove(m_forgotPswdLabel);
        }

        public override void Update(GameTime aTime)
        {
            // m_inputDelay counts down in seconds, and up and down are ignored while it is
            // positive. Each move resets it to INPUT_DELAY, so a held direction steps once per
            // delay; down is tested first, so holding both moves down.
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

            // Runs every frame, delay or not, so the confirm and cancel colours follow focus
            // changes made by Tab or a click.
            UpdateHighlight();
        }

        void UpdateHighlight()
        {
            // With focus on any other entry the previous state stays, so confirm or cancel keeps
            // its highlight while the player is in a text box.
            if (m_list.IsSelected(m_cancelLabel))
                m_highlightState = HighlightState.Cancel;
            else if (m_list.IsSelected(m_confirmLabel))
                m_highlightState = HighlightState.Confirm;

            m_confirmLabel.Color = (m_highlightState == HighlightState.Confirm) ? TextColor_Highlight : TextColor_Normal;
            m_confirmLabel.DropShadowColor = (m_highlightState == HighlightState.Confirm) ? DropShadow_Highlight : DropShadow_Normal;
            m_cancelLabel.Color = (m_highlightState == HighlightState.Cancel) ? TextColor_Highlight : TextColor_Normal;
            m_cancelLabel.DropShadowColor = (m_highlightState == HighlightState.Cancel) ? DropShadow_Highlight : DropShadow_Normal;
        }

        public override void OnGraphicsDeviceReset()
        {
            UpdateLayout();
        }

        void UpdateLayout()
        {
            // Row spacing is 62, times ScreenScale on high-res screens. With dy = 62 the rows sit
            // at y = -186 (message), -124 (user), -62 (password), 0 (remember), 62 (links) and 124
            // (confirm and cancel); a scale of 1.5 makes dy 93.
            float dy = 62.0f;
            if (skullsoftheshogun.droid.MainActivity.HighRes)
            {
                dy *= skullsoftheshogun.droid.MainActivity.ScreenScale;
            }

            m_msgLabel.ClientPosition = new Vector2(0, -dy * 3);
            m_userLabel.ClientPosition = new Vector2(-440, -dy * 2);
            m_userTextBox.ClientPosition = new Vector2(0, -dy * 2);
            m_pswdLabel.ClientPosition = new Vector2(-440, -dy);
            m_pswdTextBox.ClientPosition = new Vector2(0, -dy);
            m_rememberPswd.ClientPosition = new Vector2(-260, 0);
            m_newUserLabel.ClientPosition = new Vector2(-220, dy);
            m_forgotPswdLabel.ClientPosition = new Vector2(220, dy);

            // Confirm, divider and cancel are laid side by side from their measured widths. For
            // widths 100, 20 and 100 the total is 220: confirm lands at x = -180, the divider at
            // -110 + 100 + 5 = -5 and cancel at -110 + 100 + 20 + 25 = 35.
            float totalWidth = m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X + m_cancelLabel.ScreenSize.X;
            m_confirmLabel.ClientPosition = new Vector2(-totalWidth * .5f - 70, dy * 2);
            m_divLabel.ClientPosition = new Vector2(-totalWidth * .5f + m_confirmLabel.ScreenSize.X + 5, dy * 2);
            m_cancelLabel.ClientPosition = new Vector2(-totalWidth * .5f + m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X + 25, dy * 2);

            // Recomputed after the moves above and before their bounding boxes feed the
            // background.
            m_msgLabel.CalcDisplay();
            m_userTextBox.CalcDisplay();

            // The background takes the merged box of the message (top row), the confirm and cancel
            // labels (bottom row) and the user row; the rows between them lie inside it
            // vertically.
            if (m_background != null)
            {
                BoundingBox2D totalBBox = BoundingBox2D.CreateMerged(m_msgLabel.ResolutionAdjustedScreenBoundingBox, m_cancelLabel.ResolutionAdjustedScreenBoundingBox);
                totalBBox = BoundingBox2D.CreateMerged(totalBBox, m_confirmLabel.ResolutionAdjustedScreenBoundingBox);
                totalBBox = BoundingBox2D.CreateMerged(totalBBox, m_userLabel.ResolutionAdjustedScreenBoundingBox);
                totalBBox = BoundingBox2D.CreateMerged(totalBBox, m_userTextBox.DisplayBoundingBox);
                UpdateBackground(totalBBox);
            }
        }

        /// <summary>
        /// Tab steps forward and Shift+Tab steps back through the same focus list the pad uses, and
        /// the highlight is refreshed at once.
        /// </summary>
        void OnTab(Object o, Keys k)
        {
            PlaySound_Highlight();
            if (InputManager.Instance.IsKeyDown(Keys.LeftShift) || InputManager.Instance.IsKeyDown(Keys.RightShift))
                m_list.SelectPrev();
            else
                m_list.SelectNext();
            UpdateHighlight();
        }

        public override void OnSelectButtonDown(Object o, InputManager.GamePadButton button, int controllerIndex)
        {
            // Ignored while disabled, and from any controller other than the dialog's player
            // unless UseAnyController is set.
            if (Enabled == false || (UseAnyController == false && controllerIndex != (int)PlayerIndex))
                return;

            // Acts on the focused entry; with a text box focused, nothing happens here.
            if (m_list.IsSelected(m_confirmLabel))
                DoConfirm();
            else if (m_list.IsSelected(m_cancelLabel))
                DoCancel();
            else if (m_list.IsSelected(m_rememberPswd))
                m_rememberPswd.Value = !m_rememberPswd.Value;
            else if (m_list.IsSelected(m_newUserLabel))
                OpenCreateUser();
            else if (m_list.IsSelected(m_forgotPswdLabel))
                OpenResetPassword();
        }

        /// <summary>
        /// Enter and Space open the selected line as the game pad's button does; on a text box
        /// they sign in.
        /// </summary>
        public override void OnSelectKeyDown(Object o, Keys key)
        {
            // On a text box the key goes to the base handler. Anywhere else it is treated as the A
            // button from the dialog's own player, which passes the controller check in
            // OnSelectButtonDown.
            if (m_list.IsSelected(m_userTextBox) || m_list.IsSelected(m_pswdTextBox))
                base.OnSelectKeyDown(o, key);
            else
                OnSelectButtonDown(o, InputManager.GamePadButton.A, (int)PlayerIndex);
        }

        void OpenCreateUser()
        {
            // Marked done as the new account dialog is added.
            m_bDone = true;
            World.Instance.GameManager.AddDialog(DialogParseCreateUser.Create(PlayerIndex));
        }

        void OpenResetPassword()
        {
            // Not marked done here, unlike in OpenCreateUser.
            m_bDone = false;
            World.Instance.GameManager.AddDialog(DialogParseResetPassword.Create(PlayerIndex));
        }

        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // Checked in this order. A click on a text box only moves focus, and a click on the
            // remember box moves focus and lets the box handle the click itself. The two links
            // open their dialogs, and anything else goes to the base handler.
            if (m_userTextBox.DisplayBoundingBox.Contains(screenCoordinates))
            {
                m_list.Select(m_userTextBox);
                return true;
            }
            if (m_pswdTextBox.DisplayBoundingBox.Contains(screenCoordinates))
            {
                m_list.Select(m_pswdTextBox);
                return true;
            }
            if (m_rememberPswd.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                m_list.Select(m_rememberPswd);
                return m_rememberPswd.MouseDownEvent(screenCoordinates, button);
            }
            if (m_newUserLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                OpenCreateUser();
                return true;
            }
            if (m_forgotPswdLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                OpenResetPassword();
                return true;
            }
            return base.MouseDownEvent(screenCoordinates, button);
        }

        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            // Touch handles only the two link buttons; the text boxes, the remember box, confirm
            // and cancel are left to the base handler.
            if (m_newUserLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                OpenCreateUser();
                return true;
            }
            if (m_forgotPswdLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                OpenResetPassword();
                return true;
            }
            return base.TouchUpEvent(id, screenCoordinates);
        }

        protected override void OnConfirm()
        {
            // The user name is checked before the password. An empty field stops here: m_bDone is
            // cleared and a dialog naming that field is shown.
            string user = m_userTextBox.GetString();
            if (string.IsNullOrEmpty(user))
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog(new DialogParseEmptyField(Properties.AllResources.DLG_PARSE_USER));
                return;
            }

            string pswd = m_pswdTextBox.GetString();
            if (string.IsNullOrEmpty(pswd))
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog(new DialogParseEmptyField(Properties.AllResources.DLG_PARSE_PSWD));
                return;
            }

            // Written before the sign in starts, so the name, and the password when ticked, is
            // stored even if the server refuses it.
            SaveParseOptions();

            // Signing in as another user while progress waits for the last one is confirmed first.
            if (!string.IsNullOrEmpty(TBSOptionsCampaign.Instance.ParseLastUserName)
                && user != TBSOptionsCampaign.Instance.ParseLastUserName
                && TBSOptionsCampaign.Instance.ParseDisconnectedProgress)
            {
                // The credentials go to the warning dialog, and no sign in starts here. For
                // example, last user "a" with progress pending and "b" typed gives the warning;
                // typing "a", having no last user or having no pending progress signs in directly.
                World.Instance.GameManager.AddDialog(new DialogParseChangeUserWarn(user, pswd));
                return;
            }

            // Only starts the request; the outcome comes back through ParseSignedIn or
            // ParseSignInFailed.
            NetAsyncGameManager.ParseSignIn(user, pswd);
        }

        #region Remembered sign in

        void LoadParseOptions()
        {
            try
            {
                // With no save device or no file, the fields stay as Create cleared them; an
                // IOException while checking or loading is swallowed with the same result.
                ISaveDevice saveDevice = World.Instance.GameManager.GetPlayerSaveDevice(PlayerIndex);
                if (saveDevice == null || !saveDevice.FileExists(World.Instance.GameManager.SavePath, OPTIONS_FILE))
                    return;
                saveDevice.Load(World.Instance.GameManager.SavePath, OPTIONS_FILE, ParseOptLoad, null);
            }
            catch (IOException)
            {
            }
        }

        void ParseOptLoad(Stream str, object userData)
        {
            // A null stream, or a file too short to read, leaves the fields unchanged.
            if (str == null)
                return;
            string user;
            string pswd;
            if (!ReadParseOptions(str, out user, out pswd))
                return;
            m_userTextBox.Clear();
            m_userTextBox.AddText(user);
            // A password is present only when its flag was written true. Only then is it filled in
            // and the remember box ticked, which Create had reset to false.
            if (pswd != null)
            {
                m_pswdTextBox.Clear();
                m_pswdTextBox.AddText(pswd);
                m_rememberPswd.Value = true;
            }
        }

        /// <summary>
        /// Reads the user name and, when it was remembered, the password (else null).
        /// </summary>
        public static bool ReadParseOptions(Stream str, out string user, out string pswd)
        {
            // Both outs start as null, so they are set on every return. The layout is a
            // length-prefixed string, a bool flag and, when the flag is true, a second
            // length-prefixed string.
            user = null;
            pswd = null;
            try
            {
                // The reader is not disposed, so the stream stays open for its owner. If the
                // stream ends after the name, user keeps the name but false is returned; other
                // exceptions are not caught here.
                BinaryReader r = new BinaryReader(str);
                user = r.ReadString();
                if (r.ReadBoolean())
                    pswd = r.ReadString();
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public static void WriteParseOptions(Stream str, string user, string pswd)
        {
            // Writes what ReadParseOptions reads, with a null user written as an empty string.
            // With the writer's default UTF-8, user "ab" and no password give the bytes 02 61 62
            // 00.
            BinaryWriter w = new BinaryWriter(str);
            w.Write(user ?? string.Empty);
            w.Write(pswd != null);
            if (pswd != null)
                w.Write(pswd);
            // Flush pushes the writer's buffered bytes into the stream; the writer is not
            // disposed, so the stream stays open.
            w.Flush();
        }

        void SaveParseOptions()
        {
            // Without a save device nothing is written.
            ISaveDevice saveDevice = World.Instance.GameManager.GetPlayerSaveDevice(PlayerIndex);
            if (saveDevice == null)
                return;
            // The values are read now and captured by the delegate, so the file gets what was
            // typed at confirm time even if Save calls back later. An unticked box stores null,
            // which overwrites any password remembered before.
            string user = m_userTextBox.GetString();
            string pswd = m_rememberPswd.Value ? m_pswdTextBox.GetString() : null;
            saveDevice.Save(World.Instance.GameManager.SavePath, OPTIONS_FILE, delegate(Stream str, object userData)
            {
                if (str != null)
                    WriteParseOptions(str, user, pswd);
            }, null);
        }

        #endregion

        #region Server answers

        static void ParseSignedIn()
        {
            // Static handler that reaches the reused dialog through s_instance; success only marks
            // it done.
            if (s_instance != null)
                s_instance.m_bDone = true;
        }

        /// <summary>
        /// A refused sign in, or a refused new account (the server answers both the same way).
        /// </summary>
        static void ParseSignInFailed(WebExceptionStatus status, int parseErrorCode)
        {
            // The network status is not used: the dialog comes from the server's error code alone
            // and is added deferred.
            World.Instance.GameManager.AddDialogDeferred(CreateFailureDialog(parseErrorCode));
        }

        public static Dialog CreateFailureDialog(int parseErrorCode)
        {
            // For example, 202 gives the user-name-exists dialog, 125 the invalid e-mail one, and
            // any other code, 0 included, the plain sign in failure.
            switch (parseErrorCode)
            {
                case PARSE_ERROR_USERNAME_TAKEN:
                    return new DialogParseCreateErrorUserNameExists();
                case PARSE_ERROR_EMAIL_TAKEN:
                    return new DialogParseCreateErrorEmailExists();
                case PARSE_ERROR_INVALID_EMAIL:
                    return new DialogParseCreateErrorInvalidEmail();
                default:
                    return new DialogParseSignInFail();
            }
        }

        #endregion
    }
}
