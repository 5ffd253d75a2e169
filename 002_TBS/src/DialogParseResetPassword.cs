/*
 * Asks for an email address and sends a password reset request through NetAsyncGameManager, then
 * shows a follow-up dialog for the result. Callers get the one shared instance from Create, which
 * resets the owning player and clears the text box. A UIFocusList orders focus as the email row,
 * then confirm, then cancel. Update, OnTab and the mouse and touch handlers move that focus and
 * keep m_highlightState in step, and Update recolors both labels from the state every frame. Start
 * adds the email widgets to the "UI" layer and hooks Tab; Stop removes both again, so each Start
 * must be paired with a Stop.
 */
namespace TBS
{
    using AngelXNA;
    using AngelXNA.Actors;
    using AngelXNA.Infrastructure;
    using AngelXNA.Input;
    using AngelXNA.Net;
    using AngelXNA.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using skullsoftheshogun.droid;
    using System;
    using System.Net;

    public class DialogParseResetPassword : DialogConfirm
    {
        /// <summary>
        /// The single instance handed out by Create; the constructor is private, so no other
        /// instance can exist.
        /// </summary>
        private static DialogParseResetPassword s_instance;
        /// <summary>
        /// Keeps the reset-password events from being subscribed more than once. Both handlers are
        /// bound to the first instance, which is also the only one.
        /// </summary>
        private static bool s_bInitCallbacks;
        private UILabel m_emailLabel;
        private UITextBox m_emailTextBox;
        private UIFocusList m_list;

        /// <summary>
        /// The two trailing line breaks add blank lines to the end of the message text.
        /// </summary>
        private DialogParseResetPassword() : base(Properties.AllResources.DLG_PARSE_RESETPSWD + "\r\n\r\n", Properties.AllResources.DLG_PARSE_CHATSEND, Properties.AllResources.FE_MATCH_CANCEL)
        {
            this.m_list = new UIFocusList();
            base.SetBackground(@"UI\dialogue_confirm", 110, 80);
            base.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            base.TextColor_Normal = TBSGameManager.DlgText_Normal;
            base.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            base.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            base.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            base.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            base.SoundCue_Select = "2D_MenuSelect";
            base.SoundCue_Highlight = "2D_MenuHighlight";
            base.SoundCue_Cancel = "2D_MenuCancel";
            // Font for the email label and text box only: SpeechBubble by default, CustardParse on
            // high-resolution devices. The dialog's own labels use ShowcardGothicTitle.
            string fontName = "SpeechBubble";
            base.FontName = "ShowcardGothicTitle";
            if (MainActivity.HighRes)
            {
                fontName = "CustardParse";
            }
            this.m_emailLabel = new UILabel();
            this.m_emailLabel.Color = Color.Black;
            this.m_emailLabel.HorizontalAlignment = TextActor.Alignment.Left;
            this.m_emailLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_emailLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            this.m_emailLabel.FontName = fontName;
            this.m_emailLabel.AddText(Properties.AllResources.DLG_PARSE_EMAIL + ":");
            this.m_emailTextBox = new UITextBox();
            this.m_emailTextBox.Color = Color.Black;
            this.m_emailTextBox.HorizontalAlignment = TextActor.Alignment.Left;
            this.m_emailTextBox.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_emailTextBox.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            this.m_emailTextBox.FontName = fontName;
            // Only a starting value; UpdateLayout recomputes it from the font width on every
            // layout.
            this.m_emailTextBox.DisplayCharacterMax = 12;
            this.m_emailTextBox.SystemKeyboardDescription = Properties.AllResources.DLG_PARSE_EMAIL;
            // Focus order is email row, confirm, cancel. The email row pairs the label with the
            // text box, and the two button rows have no partner widget; Start selects index 0, the
            // email row.
            this.m_list.Add(this.m_emailLabel, this.m_emailTextBox);
            this.m_list.Add(this.m_confirmLabel, null);
            this.m_list.Add(this.m_cancelLabel, null);
            // Subscribes only once, because the subscriptions outlive any single display of the
            // dialog.
            if (!s_bInitCallbacks)
            {
                s_bInitCallbacks = true;
                NetAsyncGameManager.ParseResetPasswordFailed += new NetAsyncGameManager.ParseUserRequestFailedEvent(ParseResetPasswordFailed);
                NetAsyncGameManager.ParseResetPasswordSuccess += new NetAsyncGameManager.ParseUserRequestSuccessEvent(ParseResetPasswordSuccess);
            }
        }

		/// <summary>
		/// Reads the text box when the event fires, so the address shown is whatever the box holds
		/// at that moment.
		/// </summary>
		private void ParseResetPasswordSuccess()
		{
			World.Instance.GameManager.AddDialog(new DialogParseResetPasswordSent(this.m_emailTextBox.GetString()));
		}

		/// <summary>
		/// Connection-level statuses (name resolution, connect, timeout, closed connection,
		/// keep-alive) show the generic connection-failure dialog. Every other status, such as a
		/// server-side rejection, shows the reset-failed message naming the entered email.
		/// </summary>
		private void ParseResetPasswordFailed(WebExceptionStatus status, int errorCode)
		{
			WebExceptionStatus webExceptionStatus = status;
			if (webExceptionStatus == WebExceptionStatus.NameResolutionFailure || webExceptionStatus == WebExceptionStatus.ConnectFailure || webExceptionStatus == WebExceptionStatus.Timeout || webExceptionStatus == WebExceptionStatus.ConnectionClosed || webExceptionStatus == WebExceptionStatus.KeepAliveFailure)
			{
				World.Instance.GameManager.AddDialog(new DialogXBLConnectFail());
			}
			else
			{
                World.Instance.GameManager.AddDialog(new DialogParseResetPasswordFail(this.m_emailTextBox.GetString()));
            }
		}

        /// <summary>
        /// Returns false to the base class's check for whether its buttons are displayed.
        /// </summary>
        protected override bool ShouldDisplayButtons()
        {
            return false;
        }

        /// <summary>
        /// Builds the instance on the first call and returns the same object on later calls. The
        /// text box is cleared each time, so reopening the dialog never shows the previous address.
        /// </summary>
        public static DialogParseResetPassword Create(PlayerIndex pi)
        {
            if (s_instance == null)
            {
                s_instance = new DialogParseResetPassword();
            }
            s_instance.PlayerIndex = pi;
            s_instance.m_emailTextBox.Clear();
            return s_instance;
        }

        /// <summary>
        /// A click inside the text box gives it focus and consumes the event; any other click goes
        /// to the base dialog's handling.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (this.m_emailTextBox.DisplayBoundingBox.Contains(screenCoordinates))
            {
                this.m_list.Select(this.m_emailTextBox);
                return true;
            }
            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Hovering within 5 units of a button's box highlights it and plays the highlight sound
        /// only when the state actually changes. Focus moves only when the other button held it, so
        /// a focused text box keeps focus under the pointer. Outside both buttons, any button that
        /// does not hold list focus reverts to normal colors, and the method returns false so the
        /// event is not consumed.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            BoundingBox2D resolutionAdjustedScreenBoundingBox = this.m_confirmLabel.ResolutionAdjustedScreenBoundingBox;
            if (resolutionAdjustedScreenBoundingBox.Contains(screenCoordinates, 5f))
            {
                this.m_confirmLabel.Color = TBSGameManager.DlgText_Selected;
                this.m_confirmLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Highlight;
                this.m_cancelLabel.Color = TBSGameManager.DlgText_Normal;
                this.m_cancelLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Normal;
                if (this.m_highlightState != DialogConfirm.HighlightState.Confirm)
                {
                    this.m_highlightState = DialogConfirm.HighlightState.Confirm;
                    base.PlaySound_Highlight();
                }
                if (this.m_list.IsSelected(this.m_cancelLabel))
                {
                    this.m_list.Select(this.m_confirmLabel);
                }
                return true;
            }
            if (this.m_cancelLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates, 5f))
            {
                this.m_confirmLabel.Color = TBSGameManager.DlgText_Normal;
                this.m_confirmLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Normal;
                this.m_cancelLabel.Color = TBSGameManager.DlgText_Selected;
                this.m_cancelLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Highlight;
                if (this.m_highlightState != DialogConfirm.HighlightState.Cancel)
                {
                    this.m_highlightState = DialogConfirm.HighlightState.Cancel;
                    base.PlaySound_Highlight();
                }
                if (this.m_list.IsSelected(this.m_confirmLabel))
                {
                    this.m_list.Select(this.m_cancelLabel);
                }
                return true;
            }
            if (!this.m_list.IsSelected(this.m_confirmLabel))
            {
                this.m_confirmLabel.Color = TBSGameManager.DlgText_Normal;
                this.m_confirmLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Normal;
            }
            if (!this.m_list.IsSelected(this.m_cancelLabel))
            {
                this.m_cancelLabel.Color = TBSGameManager.DlgText_Normal;
                this.m_cancelLabel.DropShadowColor = TBSGameManager.DlgDrpShdw_Normal;
            }
            return false;
        }

        /// <summary>
        /// A blank or null address clears m_bDone and shows DialogParseEmptyField instead of
        /// sending, which keeps the dialog up for another try. Otherwise the request is sent, and
        /// the answer arrives through the handlers subscribed in the constructor.
        /// </summary>
        protected override void OnConfirm()
        {
            string email = this.m_emailTextBox.GetString();
            if (string.IsNullOrEmpty(email))
            {
                this.m_bDone = false;
                World.Instance.GameManager.AddDialog(new DialogParseEmptyField(Properties.AllResources.DLG_PARSE_EMAIL));
            }
            else
            {
                NetAsyncGameManager.ParseResetPassword(email);
            }
        }

        /// <summary>
        /// Shift+Tab moves focus backward and Tab forward. If focus lands on the email row,
        /// m_highlightState keeps its previous value.
        /// </summary>
        private void OnTab(object o, Keys k)
        {
            if (InputManager.Instance.IsKeyDown(Keys.LeftShift) || InputManager.Instance.IsKeyDown(Keys.RightShift))
            {
                this.PlaySound_Highlight();
                this.m_list.SelectPrev();
            }
            else
            {
                this.PlaySound_Highlight();
                this.m_list.SelectNext();
            }
            if (this.m_list.IsSelected(this.m_cancelLabel))
            {
                this.m_highlightState = DialogConfirm.HighlightState.Cancel;
            }
            else if (this.m_list.IsSelected(this.m_confirmLabel))
            {
                this.m_highlightState = DialogConfirm.HighlightState.Confirm;
            }
        }

        /// <summary>
        /// Positions depend on font extents and screen size, so the layout is recomputed after the
        /// device resets.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            this.UpdateLayout();
        }

        /// <summary>
        /// Acts only while enabled and only for the owning controller, unless UseAnyController is
        /// set. With the email row focused, the button does nothing.
        /// </summary>
        public override void OnSelectButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (this.Enabled && (this.UseAnyController || (controllerIndex == ((int)base.PlayerIndex))))
            {
                if (this.m_list.IsSelected(this.m_confirmLabel))
                {
                    base.DoConfirm();
                }
                else if (this.m_list.IsSelected(this.m_cancelLabel))
                {
                    base.DoCancel();
                }
            }
        }

        /// <summary>
        /// Layout runs before the email widgets are added, so they first appear already positioned.
        /// Because the email row is selected while the state is Cancel, Update keeps the cancel
        /// label highlighted until focus reaches a button. Setting m_inputDelay ignores navigation
        /// for the initial delay.
        /// </summary>
        public override void Start()
        {
            base.Start();
            this.m_highlightState = DialogConfirm.HighlightState.Cancel;
            InputManager.Instance.KeyboardDetection = false;
            ButtonHints.Instance.SetDefaultHints();
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Tab, new InputManager.DelegateOnKeyEvent(this.OnTab), this);
            this.UpdateLayout();
            World.Instance.Add(this.m_emailLabel, "UI");
            World.Instance.Add(this.m_emailTextBox, "UI");
            this.m_inputDelay = Screen.INITIAL_INPUT_DELAY;
            this.m_list.Select(0);
        }

        /// <summary>
        /// Undoes Start: base.Stop, removing the Tab handler registered with this as owner, turning
        /// keyboard detection back on, and removing both email widgets from the world.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Tab, new InputManager.DelegateOnKeyEvent(this.OnTab), this);
            InputManager.Instance.KeyboardDetection = true;
            World.Instance.Remove(this.m_emailLabel);
            World.Instance.Remove(this.m_emailTextBox);
        }

        /// <summary>
        /// A touch inside the text box focuses it and is passed to the box's own touch handling. A
        /// touch elsewhere removes focus from the box, then the base dialog handles it.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
           if (this.m_emailTextBox.DisplayBoundingBox.Contains(screenCoordinates))
			{
				m_list.Select(m_emailTextBox);
				return m_emailTextBox.TouchDownEvent(id, screenCoordinates);
			}
			else
			{
                this.m_list.Deselect(this.m_emailTextBox);
			}
			return base.TouchDownEvent(id, screenCoordinates);
        }

        /// <summary>
        /// While m_inputDelay is positive it only counts down by elapsed seconds, so at most one
        /// move happens per delay. Left from cancel goes to confirm, right from confirm goes to
        /// cancel, and up or down steps through the list; each move restarts the delay at
        /// INPUT_DELAY. Only the first controller is read.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            if (this.m_inputDelay > 0f)
            {
                this.m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;
            }
            else if (this.m_list.IsSelected(this.m_cancelLabel) && UIFocusList.IsPressingLeft(Screen.GetFirstController()))
            {
                this.PlaySound_Highlight();
                this.m_list.Select(this.m_confirmLabel);
                this.m_inputDelay = Screen.INPUT_DELAY;
            }
            else if (this.m_list.IsSelected(this.m_confirmLabel) && UIFocusList.IsPressingRight(Screen.GetFirstController()))
            {
                this.PlaySound_Highlight();
                this.m_list.Select(this.m_cancelLabel);
                this.m_inputDelay = Screen.INPUT_DELAY;
            }
            else if (UIFocusList.IsPressingDown(Screen.GetFirstController()))
            {
                this.PlaySound_Highlight();
                this.m_list.SelectNext();
                this.m_inputDelay = Screen.INPUT_DELAY;
            }
            else if (UIFocusList.IsPressingUp(Screen.GetFirstController()))
            {
                this.PlaySound_Highlight();
                this.m_list.SelectPrev();
                this.m_inputDelay = Screen.INPUT_DELAY;
            }
            // Syncs the highlight state with list focus; the email row leaves it unchanged.
            if (this.m_list.IsSelected(this.m_cancelLabel))
            {
                this.m_highlightState = DialogConfirm.HighlightState.Cancel;
            }
            else if (this.m_list.IsSelected(this.m_confirmLabel))
            {
                this.m_highlightState = DialogConfirm.HighlightState.Confirm;
            }
            // Colors come only from m_highlightState, so whatever the mouse handler set is
            // overwritten on the next frame unless the state agrees.
            this.m_confirmLabel.Color = this.m_highlightState == DialogConfirm.HighlightState.Confirm ? base.TextColor_Highlight : base.TextColor_Normal;
            this.m_confirmLabel.DropShadowColor = this.m_highlightState == DialogConfirm.HighlightState.Confirm ? base.DropShadow_Highlight : base.DropShadow_Normal;
            this.m_cancelLabel.Color = this.m_highlightState == DialogConfirm.HighlightState.Cancel ? base.TextColor_Highlight : base.TextColor_Normal;
            this.m_cancelLabel.DropShadowColor = this.m_highlightState == DialogConfirm.HighlightState.Cancel ? base.DropShadow_Highlight : base.DropShadow_Normal;
        }

        /// <summary>
        /// Everything hangs off a base y of -100. The message sits at -100 + -80 = -180, or -260 on
        /// high resolution, the email row at -120 and the buttons at -50. The text box allows as
        /// many characters as "W" widths fit in 320; for example, a 20-wide W gives 16 characters.
        /// </summary>
        private void UpdateLayout()
        {
            float num = 0f;
            float num2 = -80f;
            num = -100f;
			if (MainActivity.HighRes)
			{
				num2 = -160f;
			}
            Vector2 textExtents = FontCache.Instance.GetTextExtents("W", this.m_emailTextBox.FontName);
            this.m_emailTextBox.DisplayCharacterMax = (int)(320f / textExtents.X);
            this.m_msgLabel.ClientPosition = new Vector2(0f, num + num2);
            this.m_emailLabel.ClientPosition = new Vector2(-320f, num + -20f);
            this.m_emailTextBox.ClientPosition = new Vector2(0f, num + -20f);
            // Total button-row width, used to center the row. From the left edge at -width/2,
            // confirm is shifted 30 left, the divider sits 5 past confirm, and cancel sits 25 past
            // the divider.
            float num3 = (this.m_confirmLabel.ScreenSize.X + this.m_divLabel.ScreenSize.X) + this.m_cancelLabel.ScreenSize.X;
            this.m_confirmLabel.ClientPosition = new Vector2((-num3 * 0.5f) - 30f, num + 50f);
            this.m_divLabel.ClientPosition = new Vector2((-num3 * 0.5f) + this.m_confirmLabel.ScreenSize.X + 5f, num + 50f);
            this.m_cancelLabel.ClientPosition = new Vector2(((-num3 * 0.5f) + this.m_confirmLabel.ScreenSize.X) + this.m_divLabel.ScreenSize.X + 25f, num + 50f);
            this.m_msgLabel.CalcDisplay();
            this.m_emailLabel.CalcDisplay();
            this.m_emailTextBox.CalcDisplay();
            // The background is fitted to the merged bounds of the message, both buttons, the
            // email label and the text box.
            if (this.m_background != null)
            {
                BoundingBox2D swat = BoundingBox2D.CreateMerged(this.m_msgLabel.ResolutionAdjustedScreenBoundingBox, this.m_cancelLabel.ResolutionAdjustedScreenBoundingBox);
                swat = BoundingBox2D.CreateMerged(swat, this.m_confirmLabel.ResolutionAdjustedScreenBoundingBox);
                swat = BoundingBox2D.CreateMerged(swat, this.m_emailLabel.ResolutionAdjustedScreenBoundingBox);
                swat = BoundingBox2D.CreateMerged(swat, this.m_emailTextBox.DisplayBoundingBox);
                this.UpdateBackground(swat);
            }
        }

        /// <summary>
        /// Writes to Visible are ignored, so the dialog cannot be hidden through this property;
        /// reads return the base value.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
            }
        }
    }

}
