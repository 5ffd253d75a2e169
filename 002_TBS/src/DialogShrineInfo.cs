/*
 * Shows a shrine's info text in a dialog whose background is sized around the text, and reports
 * itself done after any mouse click, touch release, or registered key or gamepad press. Create
 * reuses one shared instance and sets its shrine and player before it is started. Start fills the
 * label, sizes the background, adds the widgets to the "UI" layer and registers input delegates.
 * Stop removes what Start added and drops the shrine and player references.
 */
using System;
using System.Collections.Generic;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using AngelXNA.Input;
using AngelXNA.Actors;
using AngelXNA.UI;

namespace TBS
{
    public class DialogShrineInfo : Dialog
    {
        /// <summary>
        /// Reset to false in Start and set to true by every input handler; IsDone returns it.
        /// </summary>
        bool m_bDone;

        /// <summary>
        /// The one shared instance; each Create call overwrites its shrine and player.
        /// </summary>
        static private DialogShrineInfo s_instance;

        Shrine m_shrine;
        UnitOwner m_player;

        UILabel m_infoLabel;

        UIWidget m_btn;

        /// <summary>
        /// Must run before Start, because Start calls GetInfoString on the shrine stored here.
        /// </summary>
        static public DialogShrineInfo Create(Shrine s, UnitOwner player)
        {
            if (s_instance == null)
            {
                s_instance = new DialogShrineInfo();
            }

            s_instance.m_shrine = s;
            s_instance.m_player = player;

            return s_instance;
        }

        /// <summary>
        /// Private, so instances come only from Create; the label and button built here are reused
        /// on every showing.
        /// </summary>
        DialogShrineInfo()
        {
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            // setup background
            this.SetBackground("UI\\gameover_menu", 85, 40);

            m_infoLabel = new UILabel();
            m_infoLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_infoLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
            m_infoLabel.Color = Color.Black;
            m_infoLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_infoLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_infoLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
            m_infoLabel.FontName = "ShowcardGothicUIBigger";
            m_infoLabel.ClientPosition = new Vector2(0, -150);

            this.SetBackground("UI\\gameover_menu", 85, 40);

            m_btn = new UIWidget();
            // Glyph for the A button, added to the world only when a gamepad is connected.
            m_btn.SetSprite(Screen.GetButtonImageName(InputManager.GamePadButton.A));
            m_btn.ScreenSize = new Vector2(48, 48);
            m_btn.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_btn.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
        }

        public override void Start()
        {
            base.Start();

            ButtonHints.Instance.SetDefaultHints();

            m_bDone = false;

            // The label is reused, so it is cleared first to keep text from an earlier showing
            // out.
            m_infoLabel.Clear();

            m_infoLabel.AddText(m_shrine.GetInfoString());

            // Computes the size from the new text; the bounds below read ScreenSize and need it
            // current.
            m_infoLabel.CalcDisplay();

            // Box centered on the label: position (640,300) and size (200,80) give
            // (540,260)-(740,340), widened to X 516..764 below.
            BoundingBox2D bounds = new BoundingBox2D(
                m_infoLabel.ScreenPosition - m_infoLabel.ScreenSize * 0.5f,
                m_infoLabel.ScreenPosition + m_infoLabel.ScreenSize * 0.5f);

            bounds.Min.X -= 24;
            bounds.Max.X += 24;

            UpdateBackground(bounds);

            World.Instance.Add(m_infoLabel, "UI");

            if (InputManager.Instance.IsGamePadConnected())
            {
                // Near the label's bottom-right corner: with the numbers above, (740-5, 340-30) =
                // (735,310).
                m_btn.ScreenPosition = m_infoLabel.ScreenPosition + m_infoLabel.ScreenSize * 0.5f + new Vector2(-5, -30);

                World.Instance.Add(m_btn, "UI");
            }

            // A, X, Back and B all go to one handler; Stop must remove the same four.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, OnButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnButtonDown, this);

            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack, OnKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order, OnKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, OnKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnKeyDown, this);

            // OnButtonDown compares against PlayerIndex, so other controllers are ignored; with no
            // player the previous index stays.
            if (m_player != null)
            {
                this.PlayerIndex = m_player.ControlPlayerIndex;
            }
        }

        public override void Stop()
        {
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, OnButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnButtonDown, this);

            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack, OnKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order, OnKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, OnKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnKeyDown, this);

            // The button is removed even when Start never added it because no gamepad was
            // connected.
            World.Instance.Remove(m_infoLabel);
            World.Instance.Remove(m_btn);

            base.Stop();

            // Cleared after base.Stop so the shared instance holds no shrine or player between
            // showings.
            m_player = null;
            m_shrine = null;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
        }

        /// <summary>
        /// Left and right clicks both end the dialog and consume the event; other buttons go to the
        /// base. While disabled it returns false without calling the base.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (Enabled == false)
                return false;

            if (button == InputManager.MouseButton.Left)
            {
                m_bDone = true;
                return true;
            }
            else if (button == InputManager.MouseButton.Right)
            {
                m_bDone = true;
                return true;
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Returns early while disabled or when the press comes from a controller other than
        /// PlayerIndex.
        /// </summary>
        public void OnButtonDown(Object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (Enabled == false || (int)PlayerIndex != controllerIndex)
                return;

            m_bDone = true;
        }

        /// <summary>
        /// Unlike gamepad presses, keys are not checked against a player.
        /// </summary>
        public void OnKeyDown(Object o, Microsoft.Xna.Framework.Input.Keys key)
        {
            if (Enabled == false)
                return;

            m_bDone = true;
        }

        /// <summary>
        /// Sets done even while disabled; the return value comes from the base.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            m_bDone = true;
            return base.TouchUpEvent(id, screenCoordinates);
        }

        public override bool IsDone()
        {
            return m_bDone;
        }
    }
}
