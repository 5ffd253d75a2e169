/*
 * Shows a confirm or cancel dialog for resetting rank, with an animated skull sprite and a help
 * label drawn alongside the base dialog's elements. Start adds both extra widgets to the "UI"
 * layer of the world and Stop removes them again, so the two calls must stay paired. Confirming
 * does not close the dialog at once: OnConfirm switches to the confirm animation and starts a
 * timer, and each Update then checks whether RESET_DELAY has passed. Once it has, ExecuteReset
 * marks the dialog done and broadcasts CONFIRM_RESET_RANK_MESSAGE. Layout uses fixed coordinates,
 * and Update recomputes it every frame.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA.Actors;
using AngelXNA.Messaging;

using TBS.ScriptCommands;
using TBS.Properties; 

namespace TBS.UI.InGameDialogs
{
    public class DialogResetRank : DialogConfirm
    {
        //======================================================================================
        // Constructor
        //======================================================================================
        public static DialogResetRank Create()
        {
            // One shared instance is built on the first call and reused after that.
            if (s_instance == null)
            {
                s_instance = new DialogResetRank();
            }
            // PlayerIndex is set on every call, not just on creation, so a reused instance always
            // answers to whichever controller is first now.
            s_instance.PlayerIndex = Screen.GetFirstController();
            return s_instance;
        }

        public DialogResetRank()
            : base(AllResources.DLG_RESET_RANK, AllResources.DLG_CONFIRM, AllResources.DLG_CANCEL)
        {
            // Display background dialog box
            SetBackground("UI\\dialogue_confirm", 75, 60);

            // Set colors
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            FontName = "ShowcardGothicTitle";

            // Set up sounds
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            // Set up message string
            m_msgLabel.Clear();
            // The message label is cleared and then filled again with a length argument of 20,
            // shorter than the 33 used for the help text.
            TextUtil.SetupTextLabelFixed(m_msgLabel, AllResources.DLG_RESET_RANK, 20);

            CreateSkellyAnim();

            CreateHelpText();
        }

        private void CreateSkellyAnim()
        {
            m_skelly = new UISpriteWidget();
            // State names below must match animation names inside this ASE file, because each
            // state is built from the name it is stored under.
            m_skelly.LoadASEFile (RESET_ANIM_PATH, true);
            m_skelly.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
            m_skelly.BaseResolutionAdjustSize     = UIWidget.BaseResolutionAdjust.ByY;
            m_skelly.ScreenPosition = new Vector2(SKELLY_POS_X, SKELLY_POS_Y);

            // The state machine drives the sprite's animation, so Owner and Sprite must both point
            // at m_skelly before any state is entered.
            m_skellySM = new AnimStateMachine ();
            m_skellySM.Owner  = m_skelly;
            m_skellySM.Sprite = m_skelly.SpriteObject;

            AnimState_Idle idleState = new AnimState_Idle(RESET_ANIM_IDLE_NAME);
            m_skellySM.AddState(RESET_ANIM_IDLE_NAME, idleState);

            AnimState_PlayCustom confirmState = new AnimState_PlayCustom(RESET_ANIM_CONFIRM_NAME);
            m_skellySM.AddState(RESET_ANIM_CONFIRM_NAME, confirmState);
        }

        /// <summary>
        /// Builds a black, left-aligned help label, scaled by screen height like the skull sprite.
        /// </summary>
        private void CreateHelpText()
        {
            m_helpText = new UILabel();
            m_helpText.FontName = HELP_TEXT_FONT;
            m_helpText.Color = Color.Black;

            m_helpText.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
            m_helpText.BaseResolutionAdjustSize     = UIWidget.BaseResolutionAdjust.ByY;
            m_helpText.HorizontalAlignment = TextActor.Alignment.Left;

            TextUtil.SetupTextLabelFixed(m_helpText, AllResources.DLG_DIE_AGAIN_HELP, TEXT_CHARACTER_LENGTH);
            m_helpText.ScreenPosition = new Vector2(HELP_POS_X, HELP_POS_Y);
        }

        //======================================================================================
        // Basic Methods
        //======================================================================================
        public override void Start()
        {
            // base.Start runs first, so the base elements exist before the layout code changes
            // them.
            base.Start();
            AngelXNA.Infrastructure.World.Instance.Add(m_skelly,    "UI");
            AngelXNA.Infrastructure.World.Instance.Add(m_helpText,  "UI");

            // ModifyBaseElements must run before CalculateItemPositions. Otherwise the first
            // layout pass would place labels before they are set to scale by Y.
            // CalculateItemPositions then moves the background from (240, 15) to (240, 60).
            ModifyBaseElements();
            CalculateItemPositions();

            // Each time the dialog opens it starts in the idle animation, even if the last session
            // ended in the confirm animation.
            m_skellySM.GoToState(RESET_ANIM_IDLE_NAME);
        }

        /// <summary>
        /// Places the message, then the confirm, divider and cancel labels in one row, centred on x
        /// = 640.
        /// </summary>
        protected override void CalculateItemPositions()
        {
            m_background.ScreenSize = new Vector2(BACKGROUND_SIZE_X, BACKGROUND_SIZE_Y);
            m_background.ScreenPosition = new Vector2(240, 60);

            // CalcDisplay runs first so that each label's ScreenSize, and the divider width in
            // particular, is current before any offset is worked out from it.
            m_msgLabel.CalcDisplay();
            m_confirmLabel.CalcDisplay();
            m_cancelLabel.CalcDisplay();
            m_divLabel.CalcDisplay();

            float msgY = CalculateMsgY();
            m_msgLabel.ScreenPosition = new Vector2(640, msgY);
            // The confirm offset is added to the message Y, so the button row sits at 200 + 300 =
            // 500.
            msgY += CalculateConfirmTopY();
            // Offsets are fractions of the divider width. With a divider 20 wide, confirm goes to
            // 628, the divider to 630 and cancel to 652. Confirm is right-aligned, so its text
            // ends left of the divider.
            m_confirmLabel.ScreenPosition = new Vector2(640 + m_divLabel.ScreenSize.X * -0.6f, msgY);
            m_divLabel.ScreenPosition = new Vector2(640 + m_divLabel.ScreenSize.X * -0.5f, msgY);
            m_cancelLabel.ScreenPosition = new Vector2(640 + m_divLabel.ScreenSize.X * 0.6f, msgY);
        }

        /// <summary>
        /// Left empty so the box passed in never resizes the background. CalculateItemPositions
        /// sets the size from BACKGROUND_SIZE_X and BACKGROUND_SIZE_Y instead.
        /// </summary>
        protected override void UpdateBackground(BoundingBox2D box)
        {
           // Size is explicit
        }

        // Over-writing the base class calls to give them a default hardcoded positioning instead
        // of dynamically calculating them off of the width of the background sprite
        protected override float CalculateMsgY()
        {
            return 200f;
        }

        protected override float CalculateConfirmTopY()
        {
            return 300f;
        }

        /// <summary>
        /// Makes the background and all four labels position and scale by screen height, matching
        /// the skull sprite and help text.
        /// </summary>
        private void ModifyBaseElements()
        {
            m_background.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
            m_background.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_background.ScreenSize = new Vector2(BACKGROUND_SIZE_X, BACKGROUND_SIZE_Y);
            m_background.ScreenPosition = new Vector2(240, 15);

            m_msgLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
            m_msgLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;

            m_confirmLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
            m_confirmLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_confirmLabel.HorizontalAlignment = TextActor.Alignment.Right;
            m_divLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
            m_divLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_cancelLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
            m_cancelLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            // Layout runs every frame, so labels follow any size change from CalcDisplay.
            CalculateItemPositions(); 

            // Total game time is stored so that OnConfirm, which has no GameTime of its own, can
            // set the reset deadline from it.
            m_totalTime = (float)aTime.TotalGameTime.TotalSeconds;
            float dt    = (float)aTime.ElapsedGameTime.TotalSeconds;

            m_skellySM.Update(dt);

            // The reset fires on the first frame after the deadline has passed.
            if(m_curState == ResetStates.Resetting && m_totalTime > m_resetCounter)
            {
                ExecuteReset();
            }
        }

        public override void Stop()
        {
            base.Stop();

            // State goes back to Idle so that a later Start does not resume a pending reset.
            ResetVariables();

            AngelXNA.Infrastructure.World.Instance.Remove(m_skelly);
            AngelXNA.Infrastructure.World.Instance.Remove(m_helpText);
        }

        protected void ResetVariables()
        {
            m_curState = ResetStates.Idle;
        }

        //======================================================================================
        // User Input
        //======================================================================================
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // A left click only acts inside the confirm or cancel label. A right click cancels
            // wherever the cursor is.
            if (button == InputManager.MouseButton.Left)
            {
                BoundingBox2D box = m_confirmLabel.ResolutionAdjustedScreenBoundingBox;
                if (box.Contains(screenCoordinates))
                {
                    DoConfirm();
                    return true;
                }
                if (m_cancelLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    DoCancel();
                    return true;
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                DoCancel();
                return true;
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            // While the cursor stays near the label that is already highlighted, tested with the
            // 5.0f overload of Contains, the event is consumed with no change. This stops the
            // highlight sound replaying on every mouse move.
            if(m_highlightState == HighlightState.Confirm)
            {
                BoundingBox2D box = m_confirmLabel.ResolutionAdjustedScreenBoundingBox;
                if(box.Contains(screenCoordinates, 5.0f))
                {
                    return true;
                }
            }
            else if(m_highlightState == HighlightState.Cancel)
            {
                BoundingBox2D box = m_cancelLabel.ResolutionAdjustedScreenBoundingBox;
                if(box.Contains(screenCoordinates, 5.0f))
                {
                    return true;
                }                                
            }

            BoundingBox2D boxConfirm = m_confirmLabel.ResolutionAdjustedScreenBoundingBox;
            if (boxConfirm.Contains(screenCoordinates))
            {
                m_highlightState = HighlightState.Confirm;
                // Bounce on the highlighted label follows AllowDirectionalInput, and the other
                // label always stops bouncing.
                m_confirmLabel.Bounce = AllowDirectionalInput;
                m_cancelLabel.Bounce = false;
                PlaySound_Highlight();
                return true;
            }
            if (m_cancelLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                m_highlightState = HighlightState.Cancel;
                m_confirmLabel.Bounce = false;
                m_cancelLabel.Bounce = AllowDirectionalInput;
                PlaySound_Highlight();
                return true;
            }
            return base.MouseMotionEvent(screenCoordinates);
        }

        protected override void OnConfirm()
        {
            // m_bDone is kept false so the dialog stays open while the confirm animation plays.
            m_bDone = false;

            m_curState = ResetStates.Resetting;

            // Deadline example: confirming when m_totalTime is 10.0 gives 12.5, so ExecuteReset
            // fires on the first Update after 12.5 seconds.
            m_resetCounter = m_totalTime + RESET_DELAY;

            m_skellySM.GoToState(RESET_ANIM_CONFIRM_NAME);
        }

        //======================================================================================
        // Reset Functionality
        //======================================================================================
        private void ExecuteReset()
        {
            // Only at this point is the dialog marked done. The select sound is cut immediately so
            // that it does not carry on past the dialog.
            m_bDone = true;
            AngelXNA.Infrastructure.World.Instance.SoundManager.Stop(SoundCue_Select, this, SoundManager.AudioStopOptions.Immediate);

            // Code that does the actual reset listens for this message name. This dialog only
            // broadcasts it, naming itself as the sender.
            Switchboard.Instance.Broadcast(new Message(CONFIRM_RESET_RANK_MESSAGE, this));
        }

        //======================================================================================
        // Variables
        //======================================================================================
        public enum ResetStates
        {
            Idle,
            Resetting
        }

        /// <summary>
        /// Message name broadcast by ExecuteReset. Code that listens for it refers to this field.
        /// </summary>
        public static string CONFIRM_RESET_RANK_MESSAGE = "ConfirmResetRank";

        /// <summary>
        /// Width and height of the background in base-resolution units, set again on every layout
        /// pass.
        /// </summary>
        protected const float BACKGROUND_SIZE_X = 800;
        protected const float BACKGROUND_SIZE_Y = 600;

        /// <summary>
        /// Help text position in base-resolution units, scaled by screen height.
        /// </summary>
        private static float HELP_POS_X = 500;
        private static float HELP_POS_Y = 280;
        private static float CONFIRM_Y_SPACER = 220;

        private static float SKELLY_POS_X = 500;
        private static float SKELLY_POS_Y = 360;


        private static string RESET_ANIM_PATH      = "Anims\\UI\\skulldrop.ase";

        private static string RESET_ANIM_IDLE_NAME      = "reset_hype";
        private static string RESET_ANIM_CONFIRM_NAME   = "reset_freakout";

        protected const string HELP_TEXT_FONT = "CustardParse";
        protected const int TEXT_CHARACTER_LENGTH = 33;

        private static DialogResetRank   s_instance;

        protected UILabel m_helpText;

        protected UISpriteWidget m_skelly;
        protected AnimStateMachine m_skellySM;

        protected float m_totalTime;
        protected float m_resetCounter;

        /// <summary>
        /// Seconds between confirming and the reset message being broadcast.
        /// </summary>
        private static float RESET_DELAY = 2.5f;

        /// <summary>
        /// Only Resetting lets Update fire ExecuteReset. OnConfirm sets it and ResetVariables
        /// clears it.
        /// </summary>
        protected ResetStates m_curState = ResetStates.Idle;
    }
}
