/*
 * Animated on-screen buttons that turn mouse and touch input into press and release events.
 * TBSButtonAnimated keeps a StateType that drives an AnimStateMachine. Input handlers call Press,
 * Release and CancelPress, which change State and raise OnPress or OnRelease. Update returns a
 * Released button to Enabled once the "released" animation has ended. A SpeechBubbleActor label
 * joins the world with the button and is shown each Update only while it has text and the button
 * is neither Disabled nor hidden. MobileButton sizes and docks buttons in screen pixels, switches
 * their dock side on orientation change, widens the touch area and ties visibility to the play
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Infrastructure;
using AngelXNA;
using AngelXNA.UI;
using AngelXNA.Input;

using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Base button: StateType plus the animation machine, with m_touchId and m_bMouseDown recording
    /// which touch or mouse press began here, so only that input can release or cancel it.
    /// </summary>
    public class TBSButtonAnimated : UISpriteWidget, IMouseListener, ITouchListener
    {
        public static float TOOLTIP_TIME = 0.75f;

        public enum StateType
        {
            Enabled,
            Pressed,
            Released,
            Disabled
        }

        public event EventHandler<EventArgs> OnPress;
        public event EventHandler<EventArgs> OnRelease;

        public override bool Visible
        {
            // Any change of visibility hides the label; Update shows it again on the next frame if
            // it still has text and the button is not Disabled or hidden.
            set { if (base.Visible != value) { base.Visible = value; m_label.Visible = false; } }
            get { return base.Visible; }
        }

        protected StateType m_state;

        protected AnimStateMachine m_animSM;

        /// <summary>
        /// When true, presses are accepted even while Enabled is false.
        /// </summary>
        protected bool m_bAllowNoUpdatePress = false;

        protected bool m_bMouseDown;

        protected TBS.ScriptCommands.SpeechBubbleActor m_label;
        
        public TBSButtonAnimated()
            : base(ObjectSpace.WORLD_SPACE)
        {
            // m_animSM drives the sprite loaded here; its named states are added separately, as
            // MobileButton.AddButtonStates does.
            LoadASEFile("Anims\\UI\\Buttons.ase", true);
            if (SpriteObject != null)
            {
                SpriteObject.BlendEnable = false;
            }
            
            m_animSM = new AnimStateMachine();
            m_animSM.Owner = this;
            m_animSM.Sprite = SpriteObject;

            // data for label
            m_label = new TBS.ScriptCommands.SpeechBubbleActor( this, null, false, ScriptCommands.SpeechBubble.BubbleType.ENVIRO_HINT, true, ScriptCommands.SpeechBubbleActor.TailDir.UP );
            // Tail and outline are hidden and clamping is off, so the bubble reads as a plain
            // caption; it joins the world only in AddedToWorld.
            m_label.HideTail = true;
            m_label.HideOutline = true;
            m_label.TextLabel.LineSpacing = -10;
            m_label.TextLabel.ScreenSizePadding = new Vector2( 12, 0);
            m_label.DisableClamping = true;
            m_label.TextLabel.FontName = "CustardSmall";
        }

        public virtual StateType State
        {
            get { return m_state; }
            protected set
            {
                // Assigning the current state again does nothing, so a repeated assignment never
                // restarts an animation.
                if (m_state != value)
                {
                    // The animation depends on both old and new state: Disabled to Enabled plays
                    // "valid", Pressed to Released plays "released", any other change to Enabled
                    // plays "idle", and any change to Disabled plays "invalid". Released reached
                    // from anything but Pressed keeps the current animation, though m_state still
                    // changes.
                    if (value == TBSButtonAnimated.StateType.Pressed)
                    {
                        m_animSM.GoToState("pressed");
                    }
                    else if (value == StateType.Enabled && m_state == StateType.Disabled)
                    {
                        m_animSM.GoToState("valid");
                    }
                    else if (value == StateType.Released && m_state == StateType.Pressed)
                    {
                        m_animSM.GoToState("released");
                    }
                    else if (value == StateType.Enabled)
                    {
                        m_animSM.GoToState("idle");
                    }
                    else if (value == StateType.Disabled)
                    {
                        m_animSM.GoToState("invalid");
                    }
                    m_state = value;
                }
            }
        }

        public String LabelText
        {
            set
            {
                // this could get repeatedly set from scripting update
                if (m_label.Text != value)
                {
                    // Old text is cleared before the new string is added, so the label never shows
                    // both.
                    m_label.TextLabel.Clear();
                    if (!String.IsNullOrEmpty(value))
                    {
                        m_label.TextLabel.AddText(value);
                        m_label.Text = value;
                        m_label.Enabled = true;
                        m_label.Visible = true;
                    }
                    else
                    {
                        // drop stored text so Update keeps the label hidden
                        m_label.Text = null;
                        m_label.Enabled = false;
                        m_label.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Hooks for subclasses; in the base button neither ever hides or disables it.
        /// </summary>
        protected virtual bool IsHidden()
        {
            return false;
        }

        protected virtual bool IsDisabled()
        {
            return false;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            float elapsedTime = (float)aTime.ElapsedGameTime.TotalSeconds;
            // The state machine advances first, so a "released" animation that finished this frame
            // is seen by the check below.
            m_animSM.Update(elapsedTime);
            
            // Released lasts only as long as its animation: once the machine has left "released"
            // (in MobileButton it moves on to "idle"), the state returns to Enabled.
            if (m_state == StateType.Released && !m_animSM.IsInState("released"))
            {
                State = StateType.Enabled;
            }
            // Every frame the label is either shown and placed or hidden and disabled, so its
            // visibility always follows the stored text, the state and IsHidden.
            if (m_label.Text != null && State != StateType.Disabled && !IsHidden())
            {
                m_label.Visible = true;
                m_label.Enabled = true;
                // 6 screen units per ScreenScale, converted to world size each frame; with
                // ScreenScale 2 this is 12, applied as -12 on Y for an UP tail and +12 otherwise.
                float offset = 6.0f * skullsoftheshogun.droid.MainActivity.ScreenScale;
                if (m_label.TailDirection == ScriptCommands.SpeechBubbleActor.TailDir.UP)
                {
                    m_label.Offset = World.Instance.Camera.ScreenSizeToWorldSize(0, -offset);
                }
                else
                {
                    m_label.Offset = World.Instance.Camera.ScreenSizeToWorldSize(0, offset);
                }
            }
            else
            {
                m_label.Visible = false;
                m_label.Enabled = false;
            }
        }

        /// <summary>
        /// Id of the touch that pressed this button, or -1 when none.
        /// </summary>
        protected int m_touchId = -1;
        /********************************************/
        // touch-screen methods
        public void TouchReset() { }

        public virtual bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            // Touches are ignored while a unit is being dragged.
            if (ScreenPlayLevel.IsInDragUnitMove)
                return false;

            // A touch on a visible, non-Disabled button is consumed even when Enabled is false and
            // no press happens.
            if (GetTouchBoundingBox().Contains(screenCoordinates) && Visible && State != StateType.Disabled)
            {
                if (m_bAllowNoUpdatePress || Enabled)
                {
                    m_touchId = id;
                    Press();
                }

                return true;
            }
            return false;
        }

        public virtual bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            // Only the finger that pressed the button can release it; other touches are left for
            // other listeners.
            if (m_touchId != id)
                return false;
            m_touchId = -1;

            // Lifting inside releases and raises OnRelease; lifting outside cancels with no event.
            // Either way the touch is consumed.
            if (GetTouchBoundingBox().Contains(screenCoordinates))
            {
                if (Visible && (m_bAllowNoUpdatePress || Enabled))
                {
                    Release();
                }
            }
            else
            {
                CancelPress();
            }

            return true;
        }

        public virtual bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            if (m_touchId != id)
                return false;

            BoundingBox2D touchBounds = GetTouchBoundingBox();
            // While pressed, a finger sliding out cancels unless another touch is still inside the
            // box. A cancelled finger keeps m_touchId, so sliding back in presses again.
            if (State == StateType.Pressed)
            {
                if (!touchBounds.Contains(screenCoordinates))
                {
                    // check to see if another finger is holding it down...
                    // e.g. scrolling a unit cycler while holding down the end turn button
                    if (!InputManager.Instance.IsTouchingInside(touchBounds))
                    {
                        CancelPress();
                    }
                }
            }
            else
            {
                if (touchBounds.Contains(screenCoordinates) && Visible)
                {
                    if (m_bAllowNoUpdatePress || Enabled)
                    {
                        m_touchId = id;
                        Press();
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Touch hit area; the base uses the on-screen bounds and MobileButton widens them.
        /// </summary>
        public virtual BoundingBox2D GetTouchBoundingBox()
        {
            return ResolutionAdjustedScreenBoundingBox;
        }

        public virtual bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            // Returns true only while pressed, so gestures made while the button is held are
            // claimed by it.
            return (State == StateType.Pressed);
        }

        /********************************************/
        // mouse methods

        public virtual bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // Only the left button starts a press; as with touch, a hit on a visible non-Disabled
            // button is consumed even if no press happens.
            if (ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) && button == InputManager.MouseButton.Left && Visible && State != StateType.Disabled)
            {
                if (m_bAllowNoUpdatePress || Enabled)
                {
                    m_bMouseDown = true;
                    Press();
                }
                return true;
            }

            return false;
        }

        public virtual bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // Mouse up is handled only after a press began here; the flag is cleared whether or
            // not the release lands on the button.
            if (!m_bMouseDown)
                return false;
            m_bMouseDown = false;
            // Release needs the pointer still over the button and State still Pressed; a drag out
            // of the bounds has already cancelled the press.
            if (ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) && Visible && State == StateType.Pressed)
            {
                if (m_bAllowNoUpdatePress || Enabled)
                {
                    Release();
                }
                m_bMouseDown = false;
                return true;
            }
            return false;
        }

        public virtual bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            // Dragging counts only while the left button is held after a press that began here,
            // and it needs Enabled itself; m_bAllowNoUpdatePress does not apply.
            if (InputManager.Instance.IsMouseButtonDown(InputManager.MouseButton.Left) && Visible && Enabled && State != StateType.Disabled && m_bMouseDown)
            {
                // Leaving the bounds cancels; coming back in presses again and raises OnPress a
                // second time.
                if (State == StateType.Pressed)
                {
                    BoundingBox2D bb = ResolutionAdjustedScreenBoundingBox;
                    if (!bb.Contains(screenCoordinates))
                    {
                        CancelPress();
                    }
                    return true;
                }
                else
                {
                    if (ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                    {
                        Press();
                    }
                }
            }
            return false;
        }

        public virtual bool MouseWheelEvent(int scrollValue, int delta)
        {
            return false;
        }

        public virtual bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();
            
            // Input tracking is reset so a press left over from an earlier stay in the world
            // cannot be released.
            m_bMouseDown = false;

            m_touchId = -1;

            InputManager.Instance.RegisterMouseListener(this);
            InputManager.Instance.RegisterTouchListener(this);
            if (m_label != null)
            {
                // The label goes on the button's layer and starts hidden until Update finds text
                // for it.
                World.Instance.Add(m_label, LayerName);
                m_label.Enabled = false;
                m_label.Visible = false;
            }
        }

        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            // Undoes the listener registrations and the label add made in AddedToWorld.
            InputManager.Instance.UnregisterMouseListener(this);
            InputManager.Instance.UnregisterTouchListener(this);
            if (m_label != null)
            {
                World.Instance.Remove(m_label);
            }
        }

        protected void Press()
        {
            // A repeated press while already Pressed raises no second OnPress.
            if (State == StateType.Pressed)
                return;

            // don't allow clicking on the Release or Disabled states
            // otherwise, clicked events are wiped out
            if (State == StateType.Released)
            {
                if (IsHidden() || IsDisabled())
                {
                    return;
                }
            }

            if (State == StateType.Disabled)
            {
                return;
            }

            // State changes before OnPress fires, so handlers already see Pressed.
            State = StateType.Pressed;

            if (OnPress != null)
            {
                OnPress(this, EventArgs.Empty);
            }
        }

        protected void Release()
        {
            // Release happens only from Pressed, so a cancelled press never raises OnRelease.
            if (State != StateType.Pressed)
                return;

            State = StateType.Released;

            if (OnRelease != null)
            {
                OnRelease(this, EventArgs.Empty);
            }
        }

        protected void CancelPress()
        {
            // Cancelling returns to Enabled, which plays "idle", and raises no event.
            if (State == StateType.Pressed)
            {
                State = StateType.Enabled;
            }
        }
    }

    /// <summary>
    /// Battle-screen button with a fixed pixel size, docked to the middle right or middle left of
    /// the screen depending on orientation.
    /// </summary>
    public class MobileButton : TBSButtonAnimated
    {

        protected ClientDockType m_clientDockOrientRight;
        protected ClientDockType m_clientDockOrientLeft;

        /// <summary>
        /// Grid positions for laying buttons out; some share a value, for example
        /// BTN_COL_PLAYERSCROLL and BTN_COL_SELECTIONINFOBUBBLE are both column 1.
        /// </summary>
        public const int BTN_COL_INFO = 0;
        public const int BTN_COL_PLAYERSCROLL = 1;
        public const int BTN_COL_SELECTIONINFOBUBBLE = 1;
        public const int BTN_COL_CHAT = 2;

        public const int BTN_COL_PAUSE = 0;
        public const int BTN_COL_ENDTURN = 1;

        // story buttons
        public const int BTN_ROW_STORYFORWARD = 0;
        public const int BTN_COL_STORYFORWARD = 0;

        // AI buttons
        public const int BTN_ROW_AIFAST = 0;
        public const int BTN_COL_AIFAST = 0;

        // button, row and column definitions for player mode
        public const int BTN_ROW_CYCLE = 0;
        public const int BTN_COL_CYCLE = 1;

        public const int BTN_ROW_CANCEL = 3;
        public const int BTN_COL_CANCEL = 0;

        public const int BTN_ROW_ORDER = 0;
        public const int BTN_COL_ORDER = 0;

        public const int BTN_ROW_ATTACK = 1;
        public const int BTN_COL_ATTACK = 0;

        public const int BTN_ROW_ACQUIRE = 2;
        public const int BTN_COL_ACQUIRE = 0;

        public static int BTN_SIZE
        {
            get
            {
                // ScreenScale is truncated to an int before multiplying: in high-res mode a scale
                // of 2.5 gives 55*2 = 110, and otherwise the size is a flat 74.
                if (skullsoftheshogun.droid.MainActivity.HighRes)
                {
                    return 55 * (int)skullsoftheshogun.droid.MainActivity.ScreenScale;
                }
                return 74;
            }
        }

        public static int OFFSET_HEIGHT
        {
            get
            {
                if (skullsoftheshogun.droid.MainActivity.HighRes)
                {
                    return 72 * (int)skullsoftheshogun.droid.MainActivity.ScreenScale;
                }
                return 72;
            }
        }

        public static int OFFSET_WIDTH
        {
            get
            {
                if (skullsoftheshogun.droid.MainActivity.HighRes)
                {
                    return 80 * (int)skullsoftheshogun.droid.MainActivity.ScreenScale;
                }
                return 80;
            }
        }

        public static int OFFSET_X
        {
            get
            {
                // With ScreenScale 2 this gives 20.
                return 10 * (int)skullsoftheshogun.droid.MainActivity.ScreenScale;
            }
        }

        public static int OFFSET_Y
        {
            get
            {
                // Half a button plus 10 plus 7 per whole ScreenScale: without high-res at scale 1
                // this is 37 + 10 + 7 = 54.
                int transition = 7;
                return (MobileButton.BTN_SIZE / 2) + (10 + transition * (int)skullsoftheshogun.droid.MainActivity.ScreenScale);
            }
        }

        protected MobileButton()
        {
            // Size is set in screen pixels from BTN_SIZE, with no base-resolution adjustment of
            // position or size.
            ScreenSize = new Vector2(BTN_SIZE, BTN_SIZE);
            BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;

            m_clientDockOrientRight = ClientDockType.MiddleRight;
            m_clientDockOrientLeft = ClientDockType.MiddleLeft;

            // Starts docked on the right; OrientationChanged picks the side later.
            ClientDock = m_clientDockOrientRight;

            // hook up orientation change listener
            World.Instance.Game.Window.OrientationChanged += new EventHandler<EventArgs>(OrientationChanged);
        }

        public virtual void OrientationChanged(object sender, EventArgs e)
        {
            // modifier flips the sign when the right-orientation dock has been set to MiddleLeft.
            float modifier = 1.0f;
            if (m_clientDockOrientRight == ClientDockType.MiddleLeft)
            {
                modifier = -1.0f;
            }

            // X keeps its magnitude and only its sign changes: with X = 30 and the default docks,
            // LeftRotate gives -30 with MiddleRight, and any other orientation gives 30 with
            // MiddleLeft.
            if (World.Instance.Orientation == ScreenOrientation.LeftRotate)
            {
                ClientDock = m_clientDockOrientRight;
                ClientPosition = new Vector2(-Math.Abs(ClientPosition.X) * modifier, ClientPosition.Y);
            }
            else
            {
                ClientDock = m_clientDockOrientLeft;
                ClientPosition = new Vector2(Math.Abs(ClientPosition.X) * modifier, ClientPosition.Y);
            }
        }

        /// <summary>
        /// The six states of a battle button, playing the animations prefix_Idle … prefix_Prompt.
        /// </summary>
        protected void AddButtonStates(string prefix)
        {
            // Pressed and invalid hold their animation, while released and valid hand back to
            // idle, which lets Update return a Released button to Enabled.
            m_animSM.AddDefaultState("idle", new AnimState_PlayCustom(prefix + "_Idle"));
            m_animSM.AddState("pressed", new AnimState_PlayCustomHold(prefix + "_Pressed"));
            m_animSM.AddState("released", new AnimState_PlayCustom(prefix + "_Released") { NextStateName = "idle" });
            m_animSM.AddState("invalid", new AnimState_PlayCustomHold(prefix + "_Invalid"));
            m_animSM.AddState("valid", new AnimState_PlayCustom(prefix + "_Valid") { NextStateName = "idle" });
            m_animSM.AddState("prompt", new AnimState_PlayCustom(prefix + "_Prompt"));
        }

        /// <summary>
        /// Shows the button unless IsHidden, and enables it unless IsDisabled while it is not being pressed.
        /// </summary>
        protected void UpdateShown()
        {
            // A hidden button also keeps its current State.
            if (IsHidden())
            {
                // A button still in its release animation stays until it has played.
                if (State != StateType.Released)
                    Visible = false;
                return;
            }
            Visible = true;
            // Mid-press or mid-release states are left alone so a change in IsDisabled cannot cut
            // their animation short; otherwise IsDisabled chooses Disabled or Enabled.
            if (State != StateType.Pressed && State != StateType.Released)
                State = IsDisabled() ? StateType.Disabled : StateType.Enabled;
        }

        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();

            // Re-applies the dock side and the sign of X after a device reset.
            OrientationChanged(null, null);
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();

            // Placement is applied on entering the world, before any orientation event.
            OnGraphicsDeviceReset();

            // force buttons into idle animation
            AnimState_PlayCustom custom = m_animSM.GetCurrentState() as AnimState_PlayCustom;
            // Plays the current state's animation directly without blending and advances it by
            // 1.0, so the button shows that state at once.
            if (custom != null)
            {
                m_sprite.PlayAnimNoBlend(custom.AnimName, custom.Looping);
                m_sprite.AdvanceAnim(1.0f);
            }
        }

        protected override bool IsHidden()
        {
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            // Hidden unless a local human player exists in round play with no game script or
            // beauty mode running.
            if (player == null || player is UnitOwner_AI || player.IsRemote ||
                ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_PLAY || 
                ScreenPlayLevel.IsRunningGameScript || ScreenPlayLevel.BeautyMode)
            {
                return true;
            }
            return false;
        }

        public override BoundingBox2D GetTouchBoundingBox()
        {
            // The touch area grows by OFFSET_X/2 on every side, using the X value for both axes:
            // at ScreenScale 2 each edge moves 10 pixels, 20 wider and taller in all.
            BoundingBox2D bb = ResolutionAdjustedScreenBoundingBox;
            Vector2 c = bb.Centroid();
            float offsetX = OFFSET_X / 2.0f;
            bb.Min.X -= offsetX;
            bb.Min.Y -= offsetX;
            bb.Max.X += offsetX;
            bb.Max.Y += offsetX;
            return bb;
        }
    }
}
