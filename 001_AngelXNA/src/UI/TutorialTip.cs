/*
 * Shows a tutorial hint as a UI label over a translucent backdrop and can hold it on screen until
 * the player answers with a key, gamepad button, touch or double-click. Start adds the tip to the
 * world under "TutorialTipText" and, when RequireButtonPress is set, hooks the continue handlers;
 * Stop removes them again, so the two calls come in pairs. Subclasses override HasRequirements,
 * HasPerformed and HasFailed to say when a tip may show and when it is done, and CheckRequirements
 * and CheckPerformed poll them. Prerequisite tips gate a tip through their Complete flag. Each
 * continue handler pushes DisplayTime past DisplayDuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Util;
using AngelXNA.Input;
using AngelXNA.Actors;

namespace AngelXNA.UI
{
    public class TutorialTip : UILabel, ITouchListener, IMouseListener
    {
        protected List<TutorialTip> m_requirements = new List<TutorialTip>();

        /// <summary>
        /// Backs DisplayDuration; a value of zero or less keeps DisplayTimeComplete false no matter
        /// how large DisplayTime grows.
        /// </summary>
        protected float m_duration = 4.0f;
        protected float m_postDuration = 0.0f;
        /// <summary>
        /// Latches true the first time HasPerformed reports true in CheckPerformed; only Reset
        /// clears it again.
        /// </summary>
        protected bool m_bPerformedOnce = false;

        /// <summary>
        /// Hashes the full runtime type name, so every instance of the same subclass gets the same
        /// ID unless a subclass overrides this.
        /// </summary>
        public virtual int GetID()
        {
            return WebUtil.GetStringHash(GetType().FullName);
        }

        public virtual bool UsesDefaultID()
        {
            return true;
        }

        public float DisplayDuration
        {
            get { return m_duration; }
            set { m_duration = value; }
        }

        public float PostPerformDisplayDuration
        {
            get { return m_postDuration; }
            set { m_postDuration = value; }
        }

        /// <summary>
        /// Measured against DisplayDuration; Update sets it back to zero each frame while
        /// RequireButtonPress is set.
        /// </summary>
        public float DisplayTime
        {
            get;
            set;
        }

        public float NextTipDelay
        {
            get;
            protected set;
        }

        public bool RequireButtonPress
        {
            get;
            set;
        }

        public bool DisableScreen
        {
            get;
            set;
        }

        /// <summary>
        /// Category numbers of the general tips. Tips of one category are removed together
        /// through TutorialTipManager.UnRegisterCategory.
        /// </summary>
        public static class TTCategory
        {
            public const int TTC_GENERAL = 0;
            public const int TTC_ACTNOTSELECTED = 1;
        }

        public int Category
        {
            get;
            set;
        }

        /// <summary>
        /// Strictly greater: with DisplayDuration 4, a DisplayTime of 4.0 is not complete but 4.5
        /// is.
        /// </summary>
        public bool DisplayTimeComplete
        {
            get { return DisplayDuration > 0.0f && DisplayTime > DisplayDuration; }
        }

        public virtual bool Triggerable
        {
            get { return true; }
        }

        public bool Complete
        {
            get;
            set;
        }

        public bool WasPerformed
        {
            get { return m_bPerformedOnce; }
        }

        public virtual bool ShouldSaveCompleted
        {
            get { return true; }
        }

        /// <summary>
        /// Set by Start and cleared by Stop; Update only disables the screen while this is true.
        /// </summary>
        public bool HasBeenStarted
        {
            get;
            internal set;
        }

        public bool PlaySound = true;

        public bool ClearWhenPaused = true;

        /// <summary>
        /// Shared by all tips: built once by the first constructor, then moved into place on each
        /// Render.
        /// </summary>
        protected static UILabel s_button;
        protected static UIWidget s_keyImage;
        protected static UILabel s_keyLabel;

        /// <summary>
        /// A negative value means the requirements were not met on the last check; otherwise it is
        /// the time they have held without a break.
        /// </summary>
        protected float m_hasRequirementsValidTime = -1.0f;
        /// <summary>
        /// At the default of zero, CheckRequirements succeeds on the first call where the
        /// requirements hold.
        /// </summary>
        protected float m_hasRequirementsDuration = 0.0f;

        public TutorialTip()
        {
            BackgroundColor = new Color(0, 0, 0, 128);

            if (s_button == null)
            {
                s_button = new UILabel();
                s_button.AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.A), new Vector2(48, 48));
            }

            if (s_keyImage == null)
            {
                s_keyImage = new UIWidget();
                s_keyImage.SetSprite(Screen.GetKeyImageName(Microsoft.Xna.Framework.Input.Keys.Space));
                s_keyImage.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                s_keyImage.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
                s_keyImage.ScreenSize = new Vector2(80, 40);

                // The key label is only built inside the key image's null check, so the two always
                // exist together; its text is not set here.
                s_keyLabel = new UILabel();
                s_keyLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                s_keyLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
                s_keyLabel.Color = Color.Black;
                s_keyLabel.FontName = "ConsoleSmall";
                s_keyLabel.HorizontalAlignment = TextActor.Alignment.Center;
                s_keyLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
            }
        }

        public void CheckPerformed()
        {
            if (m_bPerformedOnce == false)
            {
                m_bPerformedOnce = HasPerformed();
            }
        }

        /// <summary>
        /// Returns true only once HasRequirements has held on consecutive calls for
        /// m_hasRequirementsDuration. The first passing call sets the timer to 0 without adding dt.
        /// Example with duration 0.5 and dt 0.2: the timer reads 0, 0.2, 0.4, then 0.6, so the
        /// fourth call returns true. Any failing call resets the timer to -1.
        /// </summary>
        public bool CheckRequirements(float dt)
        {
            if (HasRequirements())
            {
                if (m_hasRequirementsValidTime < 0)
                {
                    m_hasRequirementsValidTime = 0;
                }
                else
                {
                    m_hasRequirementsValidTime += dt;
                }

                if (m_hasRequirementsValidTime >= m_hasRequirementsDuration)
                {
                    return true;
                }

                return false;
            }

            m_hasRequirementsValidTime = -1.0f;
            return false;
        }

        /// <summary>
        /// Clears progress so the tip can run again; HasBeenStarted and the requirements timer are
        /// left as they are.
        /// </summary>
        public void Reset()
        {
            m_bPerformedOnce = false;
            DisplayTime = 0.0f;
            Complete = false;
        }

        List<TutorialTip> m_preReqs = null;
        /// <summary>
        /// The list is created on first use, and adding the same tip twice has no effect.
        /// </summary>
        public void AddPreRequisite(TutorialTip preReq)
        {
            if (m_preReqs == null)
            {
                m_preReqs = new List<TutorialTip>();
            }
            
            if (m_preReqs.Contains(preReq) == false)
            {
                m_preReqs.Add(preReq);
            }
        }

        /// <summary>
        /// With no prerequisites this returns true; otherwise it stops at the first one that is not
        /// Complete.
        /// </summary>
        public virtual bool HasPreRequisites()
        {
            if (m_preReqs == null)
            {
                return true;
            }

            for (int i = 0; i < m_preReqs.Count; i++)
            {
                if (m_preReqs[i].Complete == false)
                {
                    return false;
                }
            }

            return true;
        }

        public virtual bool HasRequirements()
        {
            return true;
        }

        public virtual bool HasPerformed()
        {
            return false;
        }

        public virtual bool HasFailed()
        {
            return false;
        }

        /// <summary>
        /// The continue handlers and the touch and mouse listeners are only registered when
        /// RequireButtonPress is set.
        /// </summary>
        public virtual void Start()
        {
            HasBeenStarted = true;
            World.Instance.Add(this, "TutorialTipText");

            if (RequireButtonPress)
            {
                InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnContinueButtonDown, this, true);
                InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnContinueButtonDown, this, true);
                InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnContinueButtonDown, this, true);
                InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnContinueButtonDown, this, true);

                InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnContinueKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnContinueKeyDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnContinueKeyDown, this, true);

                InputManager.Instance.RegisterTouchListener(this);
                InputManager.Instance.RegisterMouseListener(this);
            }
        }

        /// <summary>
        /// Lets subclasses draw just the label, without the backdrop and key hints that this
        /// class's Render override adds.
        /// </summary>
        protected void LabelRender(Camera aCamera, GraphicsDevice aDevice)
        {
            base.Render(aCamera, aDevice);
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // Pads the label by 24 by 20 pixels, halves it and converts to world units, then grows
            // it 10%. Example: a 200 by 40 label gives a screen half size of 112 by 30 before
            // conversion.
            Vector2 halfSize = aCamera.ScreenSizeToWorldSize((ScreenSize.X + 24) * 0.5f, (ScreenSize.Y + 20) * 0.5f);
            halfSize *= 1.1f;
            
            Vector2 buttonSize = Vector2.Zero;
            // The backdrop widens to the right by the button icon's width only when a press is
            // required, to leave room for the icon.
            if (RequireButtonPress && s_button != null)
            {
                buttonSize = aCamera.ScreenSizeToWorldSize(s_button.ScreenSize.X, 0);
            }

            Vector2 v0 = new Vector2(Position.X - halfSize.X, Position.Y + halfSize.Y);
            Vector2 v1 = new Vector2(Position.X + halfSize.X + buttonSize.X, Position.Y + halfSize.Y);
            Vector2 v2 = new Vector2(Position.X - halfSize.X, Position.Y - halfSize.Y);
            Vector2 v3 = new Vector2(Position.X + halfSize.X + buttonSize.X, Position.Y - halfSize.Y);

            // The corners are passed as v0, v1, v3, v2 so they run around the quad rather than
            // across it.
            Overlay.Instance.DrawTexturedQuad(aCamera, aDevice, AngelXNA.Actors.Actor.GetDefaultTexture(), v0, v1, v3, v2, BackgroundColor);

            base.Render(aCamera, aDevice);

            // The keyboard hint shows whenever a keyboard is connected and no gamepad is, even if
            // no press is required; the gamepad button shows only when a press is required.
            if (!InputManager.Instance.IsGamePadConnected() && InputManager.Instance.IsKeyboardConnected())
            {
                s_keyImage.ScreenPosition = new Vector2(ScreenBoundingBox.Max.X + 20, ScreenBoundingBox.Max.Y - 10);
                // The centred label is placed at the middle of the key image, so the text sits on
                // the key.
                s_keyLabel.ScreenPosition = s_keyImage.ResolutionAdjustedScreenPosition + s_keyImage.ResolutionAdjustedScreenSize * 0.5f;
                
                s_keyImage.Render(aCamera, aDevice);
                s_keyLabel.Render(aCamera, aDevice);
            }
            else if (RequireButtonPress && s_button != null && InputManager.Instance.IsGamePadConnected())
            {
                s_button.ScreenPosition = new Vector2(ScreenBoundingBox.Max.X + 10, ScreenBoundingBox.Max.Y - 24);
                s_button.Render(aCamera, aDevice);
            }
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            if (RequireButtonPress == true)
            {
                // don't allow the tip to time out while waiting for the player to press a button
                DisplayTime = 0.0f;
            }
            // Applied every frame the tip is started, so the current screen stays disabled even if
            // something else enables it.
            if (DisableScreen && HasBeenStarted == true)
            {
                World.Instance.GameManager.GetCurrentScreen().Enabled = false;
            }
        }

        /// <summary>
        /// The removals depend on RequireButtonPress at the time of this call, so it must have the
        /// same value it had when Start ran.
        /// </summary>
        public virtual void Stop()
        {
            World.Instance.Remove(this);

            if (RequireButtonPress)
            {
                InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnContinueButtonDown, this);
                InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnContinueButtonDown, this);
                InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnContinueButtonDown, this);
                InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnContinueButtonDown, this);

                InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnContinueKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnContinueKeyDown, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnContinueKeyDown, this);
                InputManager.Instance.UnregisterTouchListener(this);
                InputManager.Instance.UnregisterMouseListener(this);
            }

            // The screen is only re-enabled when it is not paused.
            if (DisableScreen && World.Instance.GameManager.GetCurrentScreen().IsPaused() == false)
            {
                // don't want to run some level screen just because a tip was disabled
                World.Instance.GameManager.GetCurrentScreen().Enabled = true;
            }

            HasBeenStarted = false;
        }

        /// <summary>
        /// Adding 1 makes DisplayTime strictly greater than DisplayDuration, as DisplayTimeComplete
        /// requires.
        /// </summary>
        void OnContinueButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            DisplayTime = DisplayDuration + 1.0f;
        }

        void OnContinueKeyDown(object o, Microsoft.Xna.Framework.Input.Keys k)
        {
            DisplayTime = DisplayDuration + 1.0f;
        }

        // ITouchListener
        public void TouchReset()
        {            
        }
        public virtual bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return true;
        }
        /// <summary>
        /// Ends the tip on any touch release without checking RequireButtonPress; Start only
        /// registers the touch listener when that flag is set.
        /// </summary>
        public virtual bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            DisplayTime = DisplayDuration + 1.0f; // HACK: forcing this tip to end
            return true;
        }
        public virtual bool TouchMotionEvent(int id, Vector2 screenCoordinates) { return true; }
        /// <summary>
        /// Only a double tap ends the tip, and only when a press is required; every gesture returns
        /// true.
        /// </summary>
        public virtual bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            if (gesture == InputManager.TouchGesture.DoubleTap && RequireButtonPress)
            {
                DisplayTime = DisplayDuration + 1.0f; // HACK: forcing this tip to end
                return true;
            }

            return true;
        }
        // end of ITouchListener

        // IMouseListener
        public virtual bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button) { return false; }
        public virtual bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button) { return false; }
        public virtual bool MouseMotionEvent(Vector2 screenCoordinates) { return false; }
        public virtual bool MouseWheelEvent(int scrollValue, int delta) { return false; }
        /// <summary>
        /// A double-click ends the tip the same way the key and button handlers do.
        /// </summary>
        public virtual bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (RequireButtonPress)
            {
                DisplayTime = DisplayDuration + 1.0f; // HACK: forcing this tip to end
                return true;
            }

            return false;
        }
        // end of IMouseListener
    }
}
