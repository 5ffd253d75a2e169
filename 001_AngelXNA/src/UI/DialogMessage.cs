/*
 * Shows a message with a confirm label below it, and marks itself done when the player confirms.
 * Start lays out both labels, adds them to the world's "UI" layer and registers gamepad and
 * keyboard delegates. Stop removes the labels and the delegates, and its removal calls must match
 * the registrations made in Start. Confirmation can come from gamepad A, B or Back, from Enter,
 * Space or Escape, from a left click on the label, from any right click, or from a touch released
 * over the label. Every one of these goes through DoConfirm. The property overrides pass font,
 * visibility and enabled state on to both labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Util;


namespace AngelXNA.UI
{
    public class DialogMessage : Dialog
    {
        protected UILabel m_msgLabel;
        protected UILabel m_okLabel;

        protected bool m_bDisplayButtons;

        protected string m_confirmMsg;
        /// <summary>
        /// Remembers whether the button image was shown last time, so SetupButton can skip
        /// rebuilding the label when nothing changed.
        /// </summary>
        protected bool m_bWasDisplayingButtons;
        

        /// <summary>
        /// The message text is set once here. The confirm text goes through SetupButton with bInit
        /// true, so the label is always built at least once.
        /// </summary>
        public DialogMessage(string msg, string confirm)
        {
            m_msgLabel = new UILabel();
            m_msgLabel.AddText(msg);
            m_msgLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_msgLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_msgLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            
            m_okLabel = new UILabel();
            m_okLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_okLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_okLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;

            SetupButton(confirm, true);
        }

        /// <summary>
        /// Checks controllers one to four; if any is connected, the label gets the A-button image
        /// after the text. m_confirmMsg is stored before the early return, so later calls from
        /// Start pass the latest string.
        /// </summary>
        protected void SetupButton(string confirmMsg, bool bInit)
        {
            m_bDisplayButtons = (GamePad.GetState(PlayerIndex.One).IsConnected ||
                                GamePad.GetState(PlayerIndex.Two).IsConnected ||
                                GamePad.GetState(PlayerIndex.Three).IsConnected ||
                                GamePad.GetState(PlayerIndex.Four).IsConnected);

            m_confirmMsg = confirmMsg;

            // no need to update this if all that has changed is controller arity
            if (m_bDisplayButtons == m_bWasDisplayingButtons && !bInit)
                return;

            m_bWasDisplayingButtons = m_bDisplayButtons;


            // Clearing first keeps the image from being appended again on each rebuild.
            m_okLabel.Clear();
            m_okLabel.AddText(confirmMsg);

            if (m_bDisplayButtons)
                m_okLabel.AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.A));
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        public override void Start()
        {
            // Passing false means the label is rebuilt only if gamepad connections changed since
            // the last setup.
            SetupButton(m_confirmMsg, false);

            base.Start();

            // Reset after base.Start so a dialog that has already been confirmed can be started
            // again.
            m_bDone = false;

            // CalcDisplay must run before ScreenSize and the bounding boxes are read below.
            m_msgLabel.CalcDisplay();
            m_okLabel.CalcDisplay();

            // The message goes at y = -150 and the confirm label 50 units below its bottom. For a
            // 40-unit-tall message, the confirm label lands at -150 + 40 + 50 = -60.
            float offset = -150;
            m_msgLabel.ClientPosition = new Vector2(0, offset);

            offset += m_msgLabel.ScreenSize.Y + 50;
            m_okLabel.ClientPosition = new Vector2(0, offset);

            m_msgLabel.Color = TextColor_Normal;
            m_okLabel.Color = TextColor_Normal;
            m_okLabel.DropShadowColor = DropShadow_Normal;
            m_okLabel.Bounce = false;

            InputManager.Instance.AssignOnButtonDownDelegate(Input.InputManager.GamePadButton.A, OnConfirmButtonDown, this);
            // B, Back and Escape confirm as well, so there is no separate cancel path.
            InputManager.Instance.AssignOnButtonDownDelegate(Input.InputManager.GamePadButton.B, OnConfirmButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(Input.InputManager.GamePadButton.Back, OnConfirmButtonDown, this);

            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnConfirmKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnConfirmKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnConfirmKeyDown, this);
            
            if (m_background != null)
            {
                // Runs after the positions are set, so the background fits both labels.
                BoundingBox2D BB = BoundingBox2D.CreateMerged(m_msgLabel.ScreenBoundingBox, m_okLabel.ScreenBoundingBox);
                UpdateBackground(BB);
            }

            World.Instance.Add(m_msgLabel, "UI");
            World.Instance.Add(m_okLabel, "UI");


            // AllowDirectionalInput is always true, so this runs whenever a bounce curve is set.
            // If the mouse is already over the confirm label, the label starts highlighted.
            if (AllowDirectionalInput)
            {
                if(HighlightText_BounceCurveX != null || HighlightText_BounceCurveY != null)
                {
                    m_okLabel.BounceCurveX = HighlightText_BounceCurveX;
                    m_okLabel.BounceCurveY = HighlightText_BounceCurveY;

                    if (m_okLabel.ResolutionAdjustedScreenBoundingBox.Contains(InputManager.Instance.GetMousePosition()))
                    {
                        m_okLabel.Bounce = true;
                        m_okLabel.Color = TextColor_Highlight;
                        m_okLabel.DropShadowColor = DropShadow_Highlight;
                    }
                }
            }
        }

        public override void Stop()
        {
            World.Instance.Remove(m_msgLabel);
            World.Instance.Remove(m_okLabel);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnConfirmButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnConfirmButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnConfirmButtonDown, this);

            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnConfirmKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnConfirmKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnConfirmKeyDown, this);
            
            base.Stop();
        }

        /// <summary>
        /// Ignored while disabled, or when UseAnyController is off and the press comes from a
        /// controller other than PlayerIndex. The key handler does only the Enabled check.
        /// </summary>
        public void OnConfirmButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if(!Enabled || (!UseAnyController && controllerIndex != (int)PlayerIndex))
                return;

            DoConfirm();
        }

        /// <summary>
        /// m_bDone is set before OnConfirm, so an override already sees IsDone as true.
        /// </summary>
        private void DoConfirm()
        {
            m_bDone = true;
            OnConfirm();

            PlaySound_Select();
        }

        public void OnConfirmKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
        {
            if (!Enabled)
                return;

            DoConfirm();
        }



        /// <summary>
        /// Hook for subclasses to react to confirmation; the base version does nothing.
        /// </summary>
        protected virtual void OnConfirm()
        {
        }

        /// <summary>
        /// A left click must land on the confirm label, but a right click confirms anywhere. Other
        /// buttons fall through to the base handler.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left)
            {
                if (m_okLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    DoConfirm();

                    return true;
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                DoConfirm();

                return true;
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Entering the label highlights it. The sound plays only on the change, because Bounce
        /// stays true while the pointer remains inside. Outside the label, normal colours are
        /// restored on every move and the event goes to the base handler.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            if (m_okLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                if (!m_okLabel.Bounce)
                {
                    // don't allow turning off bouncing, if we're using directional input
                    m_okLabel.Bounce = AllowDirectionalInput;
                    m_okLabel.Color = TextColor_Highlight;
                    m_okLabel.DropShadowColor = DropShadow_Highlight;
                    PlaySound_Highlight();
                }

                return true;
            }
            else
            {
                m_okLabel.Color = TextColor_Normal;
                m_okLabel.DropShadowColor = DropShadow_Normal;
                m_okLabel.Bounce = false;
            }

            return base.MouseMotionEvent(screenCoordinates);
        }


        /// <summary>
        /// A touch only highlights the label; confirmation waits for the release in TouchUpEvent.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (m_okLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                m_okLabel.Bounce = AllowDirectionalInput;
                m_okLabel.Color = TextColor_Highlight;
                m_okLabel.DropShadowColor = DropShadow_Highlight;

                return true;
            }

            return base.TouchDownEvent(id, screenCoordinates);
        }

        /// <summary>
        /// Releasing over the label confirms. Releasing elsewhere drops the highlight and passes
        /// the event on.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (m_okLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                DoConfirm();

                return true;
            }

            m_okLabel.Bounce = false;
            m_okLabel.Color = TextColor_Normal;
            m_okLabel.DropShadowColor = DropShadow_Normal;

            return base.TouchUpEvent(id, screenCoordinates);
        }

        /// <summary>
        /// The null checks let the setter run before the constructor has created the labels.
        /// </summary>
        public override string FontName
        {
            get { return base.FontName; }
            set 
            { 
                base.FontName = value;

                if (m_msgLabel != null)
                {
                    m_msgLabel.FontName = value;
                }

                if (m_okLabel != null)
                {
                    m_okLabel.FontName = value;
                }
            }
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;


                if (m_msgLabel != null)
                {
                    m_msgLabel.Visible = value;
                }

                if (m_okLabel != null)
                {
                    m_okLabel.Visible = value;
                }
            }
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;


                if (m_msgLabel != null)
                {
                    m_msgLabel.Enabled = value;
                }

                if (m_okLabel != null)
                {
                    m_okLabel.Enabled = value;
                }
            }
        }

        /// <summary>
        /// Being always true, this makes mouse and touch highlights bounce, and the Start block
        /// depends only on the bounce curves.
        /// </summary>
        private bool AllowDirectionalInput
        {
            get
            {
                return true;
            }
        }
    }
}
