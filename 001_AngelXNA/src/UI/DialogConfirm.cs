/*
 * Shows a two-choice question and records which choice ended it. The constructor builds four
 * labels (message, confirm, divider, cancel). Start decides whether game pad buttons are shown,
 * rebuilds the choice labels, lays them out, adds them to the world after the base dialog's
 * background and registers button and key delegates, which Stop removes again. Update lays the
 * labels out again each frame and, once the input delay has run out, flips the highlight on left
 * or right. Every input path ends in DoConfirm or DoCancel, which set done so the dialog closes
 * and then call the OnConfirm or OnCancel hook for subclasses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;

namespace AngelXNA.UI
{
    /// <summary>
    /// Modal question with a confirm and a cancel choice on one row below the message. With a
    /// game pad the choices show the A and B buttons and are picked with them; otherwise left and
    /// right move the highlight between them and select picks the highlighted one. Mouse and touch
    /// pick a choice by pointing at it. Either choice closes the dialog.
    /// </summary>
    public class DialogConfirm : Dialog
    {
        /// <summary>
        /// None is only what HitTest returns for a point over neither choice; m_highlightState
        /// itself is only ever set to Confirm or Cancel.
        /// </summary>
        public enum HighlightState
        {
            None = 0,
            Confirm,
            Cancel
        }

        /// <summary>
        /// Space between the message and the row of choices.
        /// </summary>
        protected static readonly float MSG_TO_CONFIRM_SPACE = 50.0f;

        /// <summary>
        /// The divider label holds the fixed " / " between the two choices and is hidden whenever
        /// game pad buttons are shown.
        /// </summary>
        protected UILabel m_msgLabel;
        protected UILabel m_confirmLabel;
        protected UILabel m_divLabel;
        protected UILabel m_cancelLabel;

        /// <summary>
        /// The choice texts are kept so SetupButtons can rebuild the labels, with or without button
        /// images, each time the dialog starts.
        /// </summary>
        protected string m_confirmMsg;
        protected string m_cancelMsg;

        /// <summary>
        /// Game pad buttons that confirm and cancel.
        /// </summary>
        protected InputManager.GamePadButton m_confirmButton;
        protected InputManager.GamePadButton m_cancelButton;

        /// <summary>
        /// Confirm is the starting highlight, and Start resets it to Confirm on every showing.
        /// </summary>
        protected HighlightState m_highlightState = HighlightState.Confirm;
        /// <summary>
        /// Set in Start when the choices show game pad buttons instead of a highlight.
        /// </summary>
        protected bool m_bDisplayButtons;
        /// <summary>
        /// Only DoConfirm sets this; a cancel leaves it false, which is what Start sets.
        /// </summary>
        private bool m_bConfirmed;

        /// <summary>
        /// True once the confirm choice was picked; cleared when the dialog starts again.
        /// </summary>
        public bool Confirmed
        {
            get { return m_bConfirmed; }
        }

        /// <summary>
        /// The highlight is moved with the stick or keys only while no buttons are shown.
        /// </summary>
        protected bool AllowDirectionalInput
        {
            get { return !m_bDisplayButtons; }
        }

        /// <summary>
        /// Uses A to confirm and B to cancel.
        /// </summary>
        public DialogConfirm(string msg, string confirm, string cancel)
            : this(msg, confirm, cancel, InputManager.GamePadButton.A, InputManager.GamePadButton.B)
        {
        }

        public DialogConfirm(string msg, string confirm, string cancel, InputManager.GamePadButton confirmButton, InputManager.GamePadButton cancelButton)
        {
            m_confirmButton = confirmButton;
            m_cancelButton = cancelButton;
            m_confirmMsg = confirm;
            m_cancelMsg = cancel;

            // The message is centred on x = 0, while the choice labels are left-aligned so the x
            // offsets computed in CalculateItemPositions place them side by side.
            m_msgLabel = CreateLabel(TextActor.Alignment.Center);
            m_msgLabel.AddText(msg);

            m_confirmLabel = CreateLabel(TextActor.Alignment.Left);
            m_divLabel = CreateLabel(TextActor.Alignment.Left);
            m_divLabel.AddText(" / ");
            m_cancelLabel = CreateLabel(TextActor.Alignment.Left);

            // m_bDisplayButtons is still false here, so the labels get text only; Start rebuilds
            // them once it knows whether a game pad is connected.
            SetupButtons();
        }

        /// <summary>
        /// Each label takes the dialog's font when it is made; the FontName override keeps them in
        /// step afterwards.
        /// </summary>
        private UILabel CreateLabel(TextActor.Alignment alignment)
        {
            UILabel label = new UILabel();
            label.HorizontalAlignment = alignment;
            // Docked to the middle of the screen, so ClientPosition is an offset from the centre,
            // as the layout code expects.
            label.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            label.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            label.FontName = FontName;
            return label;
        }

        /// <summary>
        /// Game pad buttons are shown when a game pad is connected.
        /// </summary>
        protected virtual bool ShouldDisplayButtons()
        {
            return InputManager.Instance.IsGamePadConnected();
        }

        /// <summary>
        /// The labels are cleared first, so calling this again does not add the text a second time.
        /// </summary>
        private void SetupButtons()
        {
            m_confirmLabel.Clear();
            m_cancelLabel.Clear();

            if (m_bDisplayButtons)
            {
                // The image goes in before the text, so each choice reads as its button image
                // followed by its text.
                m_confirmLabel.AddImage(Screen.GetButtonImageName(m_confirmButton));
                m_cancelLabel.AddImage(Screen.GetButtonImageName(m_cancelButton));
            }

            m_confirmLabel.AddText(m_confirmMsg);
            m_cancelLabel.AddText(m_cancelMsg);
        }

        /// <summary>
        /// Top of the message, relative to the screen centre: the message and the row of choices
        /// are centred together.
        /// </summary>
        protected virtual float CalculateMsgY()
        {
            float total = m_msgLabel.ScreenSize.Y + MSG_TO_CONFIRM_SPACE + m_confirmLabel.ScreenSize.Y;
            return -total * 0.5f;
        }

        /// <summary>
        /// Top of the row of choices, as an offset from the top of the message.
        /// </summary>
        protected virtual float CalculateConfirmTopY()
        {
            return m_msgLabel.ScreenSize.Y + MSG_TO_CONFIRM_SPACE;
        }

        /// <summary>
        /// Lays out the message and the row of choices and fits the background around them. Runs
        /// at Start and every Update, so text changed meanwhile is laid out again.
        /// </summary>
        protected virtual void CalculateItemPositions()
        {
            m_msgLabel.CalcDisplay();
            m_confirmLabel.CalcDisplay();
            m_divLabel.CalcDisplay();
            m_cancelLabel.CalcDisplay();

            // The three choice labels are laid out left to right, centred as one row.
            float totalWidth = m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X + m_cancelLabel.ScreenSize.X;
            // Example: a 40-pixel message and a 30-pixel row give 40 + 50 + 30 = 120, so msgY is
            // -60 and confirmY is -60 + 90 = 30.
            float msgY = CalculateMsgY();
            float confirmY = msgY + CalculateConfirmTopY();
            m_msgLabel.ClientPosition = new Vector2(0, msgY);
            // Example: widths 80, 30 and 70 sum to 180, so confirm starts at x = -90, the divider
            // at -10 and cancel at 20, and the row ends at 90.
            m_confirmLabel.ClientPosition = new Vector2(-totalWidth * 0.5f, confirmY);
            m_divLabel.ClientPosition = new Vector2(-totalWidth * 0.5f + m_confirmLabel.ScreenSize.X, confirmY);
            m_cancelLabel.ClientPosition = new Vector2(-totalWidth * 0.5f + m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X, confirmY);

            if (m_background != null)
            {
                // The box is merged from the message and both choices' screen boxes, in window
                // pixels as UpdateBackground expects.
                BoundingBox2D box = BoundingBox2D.CreateMerged(m_msgLabel.ScreenBoundingBox, m_confirmLabel.ScreenBoundingBox);
                box = BoundingBox2D.CreateMerged(box, m_cancelLabel.ScreenBoundingBox);
                UpdateBackground(box);
            }
        }

        public override void Start()
        {
            m_bConfirmed = false;
            // Decided on every start, so a game pad plugged in or pulled out between showings
            // changes both how the choices look and how the confirm button acts.
            m_bDisplayButtons = ShouldDisplayButtons();
            SetupButtons();

            // The labels are added only after base.Start, which adds the background first so that
            // it is drawn behind them.
            base.Start();

            // Runs after SetupButtons so the measured label sizes include any button images.
            CalculateItemPositions();

            m_highlightState = HighlightState.Confirm;
            UpdateHighlight();
            m_msgLabel.Color = TextColor_Normal;
            m_divLabel.Color = TextColor_Normal;
            // Hidden while buttons are shown; the Visible override keeps the same rule later.
            m_divLabel.Visible = !m_bDisplayButtons;

            InputManager.Instance.AssignOnButtonDownDelegate(m_confirmButton, OnSelectButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(m_cancelButton, OnCancelButtonDown, this);
            // Back also cancels, under the same controller check as the cancel button.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            // Keys reach the dialog without a controller index, so the key handlers make no player
            // check.
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            World.Instance.Add(m_msgLabel, "UI");
            World.Instance.Add(m_confirmLabel, "UI");
            World.Instance.Add(m_divLabel, "UI");
            World.Instance.Add(m_cancelLabel, "UI");
        }

        public override void Stop()
        {
            World.Instance.Remove(m_msgLabel);
            World.Instance.Remove(m_confirmLabel);
            World.Instance.Remove(m_divLabel);
            World.Instance.Remove(m_cancelLabel);

            // Each delegate is removed with the same button or key, handler and owner it was
            // assigned with in Start.
            InputManager.Instance.RemoveOnButtonDownDelegate(m_confirmButton, OnSelectButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(m_cancelButton, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnSelectKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            base.Stop();
        }

        /// <summary>
        /// Layout is redone before the delay check, so it still happens while input is held off.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            CalculateItemPositions();

            // Start sets INITIAL_INPUT_DELAY here, so a direction already held when the dialog
            // opens does not move the highlight at once.
            if (m_inputDelay >= 0.0f)
            {
                m_inputDelay -= (float)aTime.ElapsedGameTime.TotalSeconds;
                return;
            }

            if (AllowDirectionalInput && (IsPressingLeft(PlayerIndex) || IsPressingRight(PlayerIndex)))
            {
                // With only two choices, left and right both just switch to the other one.
                m_highlightState = (m_highlightState == HighlightState.Confirm) ? HighlightState.Cancel : HighlightState.Confirm;
                UpdateHighlight();
                PlaySound_Highlight();
                // Without this reset a held direction would switch the highlight on every frame.
                m_inputDelay = Screen.INPUT_DELAY;
            }
        }

        /// <summary>
        /// Colours and bounces the choice named by m_highlightState.
        /// </summary>
        protected void UpdateHighlight()
        {
            // Both flags are false while buttons are shown, so then neither choice is coloured as
            // highlighted nor bounces.
            bool bConfirm = m_highlightState == HighlightState.Confirm && AllowDirectionalInput;
            bool bCancel = m_highlightState == HighlightState.Cancel && AllowDirectionalInput;

            m_confirmLabel.BounceCurveX = HighlightText_BounceCurveX;
            m_confirmLabel.BounceCurveY = HighlightText_BounceCurveY;
            m_cancelLabel.BounceCurveX = HighlightText_BounceCurveX;
            m_cancelLabel.BounceCurveY = HighlightText_BounceCurveY;

            m_confirmLabel.Color = bConfirm ? TextColor_Highlight : TextColor_Normal;
            m_confirmLabel.DropShadowColor = bConfirm ? DropShadow_Highlight : DropShadow_Normal;
            m_confirmLabel.Bounce = bConfirm;
            m_cancelLabel.Color = bCancel ? TextColor_Highlight : TextColor_Normal;
            m_cancelLabel.DropShadowColor = bCancel ? DropShadow_Highlight : DropShadow_Normal;
            m_cancelLabel.Bounce = bCancel;
        }

        private bool IsFromPlayer(int controllerIndex)
        {
            // Example: with PlayerIndex.Two only controller index 1 passes, unless
            // UseAnyController is set.
            return UseAnyController || controllerIndex == (int)PlayerIndex;
        }

        public virtual void OnSelectButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || !IsFromPlayer(controllerIndex))
                return;

            // With buttons shown, the confirm button always confirms; otherwise it picks the
            // highlighted choice.
            if (m_bDisplayButtons || m_highlightState != HighlightState.Cancel)
                DoConfirm();
            else
                DoCancel();
        }

        public virtual void OnSelectKeyDown(object o, Keys key)
        {
            if (!Enabled)
                return;

            // Picks whichever choice is highlighted, so with the default Confirm highlight Enter
            // or Space confirms.
            if (m_highlightState == HighlightState.Cancel)
                DoCancel();
            else
                DoConfirm();
        }

        public virtual void OnCancelButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || !IsFromPlayer(controllerIndex))
                return;

            DoCancel();
        }

        public virtual void OnCancelKeyDown(object o, Keys key)
        {
            if (!Enabled)
                return;

            DoCancel();
        }

        /// <summary>
        /// Done is set before OnConfirm runs, so IsDone already returns true inside it.
        /// </summary>
        protected void DoConfirm()
        {
            m_bDone = true;
            m_bConfirmed = true;
            OnConfirm();
            PlaySound_Select();
        }

        /// <summary>
        /// Done is set before OnCancel runs, and Confirmed stays false.
        /// </summary>
        protected void DoCancel()
        {
            m_bDone = true;
            OnCancel();
            PlaySound_Cancel();
        }

        protected virtual void OnConfirm()
        {
        }

        protected virtual void OnCancel()
        {
        }

        /// <summary>
        /// Returns the choice under the point, or None.
        /// </summary>
        private HighlightState HitTest(Vector2 screenCoordinates)
        {
            // Confirm is tested first, so a point inside both boxes counts as Confirm.
            if (m_confirmLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                return HighlightState.Confirm;
            if (m_cancelLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                return HighlightState.Cancel;
            return HighlightState.None;
        }

        /// <summary>
        /// Returns true when the click picked a choice; anything else is handed to the base screen.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled)
                return false;

            if (button == InputManager.MouseButton.Left)
            {
                HighlightState hit = HitTest(screenCoordinates);
                if (hit == HighlightState.Confirm)
                {
                    DoConfirm();
                    return true;
                }
                if (hit == HighlightState.Cancel)
                {
                    DoCancel();
                    return true;
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                // A right click cancels wherever it lands.
                DoCancel();
                return true;
            }

            // Reached by a left click outside both choices or by any other mouse button.
            return base.MouseDownEvent(screenCoordinates, button);
        }

        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            if (!Enabled)
                return false;

            HighlightState hit = HitTest(screenCoordinates);
            if (hit != HighlightState.None)
            {
                // The sound plays only when the highlight moves to the other choice.
                if (hit != m_highlightState)
                {
                    m_highlightState = hit;
                    UpdateHighlight();
                    PlaySound_Highlight();
                }
                // The event is consumed whenever the pointer is over a choice, even if the
                // highlight did not change.
                return true;
            }

            return base.MouseMotionEvent(screenCoordinates);
        }

        /// <summary>
        /// Unlike mouse motion, no highlight sound is played here.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
                return false;

            // Touching only highlights; the choice is made when the finger lifts over it.
            HighlightState hit = HitTest(screenCoordinates);
            if (hit != HighlightState.None)
            {
                m_highlightState = hit;
                UpdateHighlight();
                return true;
            }

            return base.TouchDownEvent(id, screenCoordinates);
        }

        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (!Enabled)
                return false;

            // The choice under the point where the finger lifts is picked, whichever one the touch
            // began on.
            HighlightState hit = HitTest(screenCoordinates);
            if (hit == HighlightState.Confirm)
            {
                DoConfirm();
                return true;
            }
            if (hit == HighlightState.Cancel)
            {
                DoCancel();
                return true;
            }

            return base.TouchUpEvent(id, screenCoordinates);
        }

        /// <summary>
        /// Also passes the font to every label; the new sizes are laid out at the next
        /// CalculateItemPositions, in Start or Update.
        /// </summary>
        public override string FontName
        {
            get { return base.FontName; }
            set
            {
                base.FontName = value;

                if (m_msgLabel != null)
                    m_msgLabel.FontName = value;
                if (m_confirmLabel != null)
                    m_confirmLabel.FontName = value;
                if (m_divLabel != null)
                    m_divLabel.FontName = value;
                if (m_cancelLabel != null)
                    m_cancelLabel.FontName = value;
            }
        }

        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;

                if (m_msgLabel != null)
                    m_msgLabel.Visible = value;
                if (m_confirmLabel != null)
                    m_confirmLabel.Visible = value;
                // The divider stays hidden while game pad buttons are shown, even when the dialog
                // is made visible.
                if (m_divLabel != null)
                    m_divLabel.Visible = value && !m_bDisplayButtons;
                if (m_cancelLabel != null)
                    m_cancelLabel.Visible = value;
            }
        }

        /// <summary>
        /// Also passes the flag to every label; the dialog's own input handlers read Enabled and
        /// ignore input while it is false.
        /// </summary>
        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;

                if (m_msgLabel != null)
                    m_msgLabel.Enabled = value;
                if (m_confirmLabel != null)
                    m_confirmLabel.Enabled = value;
                if (m_divLabel != null)
                    m_divLabel.Enabled = value;
                if (m_cancelLabel != null)
                    m_cancelLabel.Enabled = value;
            }
        }
    }
}
