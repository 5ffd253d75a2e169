/*
 * Shows the single-player defeat screen with a continue button and a load button, using one shared
 * instance that Create refreshes each time it is shown. Start puts both buttons in the UI layer
 * and binds gamepad A and Start plus Space and Enter to accepting, and gamepad Y to opening the
 * load menu. Stop removes exactly those bindings and both buttons, so the two calls must come in
 * pairs. Mouse and touch releases are hit-tested against the same buttons and routed into the same
 * handlers. Accepting sets a done flag, which IsDone reports, and switches to the world map only
 * once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Input;

namespace TBS
{
    public class DialogSPLose : Dialog
    {
        /// <summary>
        /// Offsets from each button's docked corner: load sits in the bottom-left dock and continue
        /// in the bottom-right, so the X values mirror each other and both use the same Y.
        /// </summary>
        private const int SCREEN_LOAD_X = 70;
        private const int SCREEN_CONTINUE_X = -70;
        private const int SCREEN_BUTTON_Y = -80;

        /// <summary>
        /// Single shared dialog; Create never builds a second one, so fields from an earlier
        /// showing stay until Create or Start overwrites them.
        /// </summary>
        private static DialogSPLose s_instance;
        private TBSFEMenuButton m_continueBtn;
        private TBSFEMenuButton m_loadBtn;
        /// <summary>
        /// Set once the player accepts and reported by IsDone; it blocks repeat transitions, and
        /// Start resets it for each showing.
        /// </summary>
        private bool m_bDone;
        private UnitOwner m_winningPlayer;

        /// <summary>
        /// Points the shared dialog at the first controller and records the winning side, which
        /// Stop clears again.
        /// </summary>
        public static DialogSPLose Create(UnitOwner player)
        {
            if (s_instance == null)
                s_instance = new DialogSPLose();

            s_instance.PlayerIndex = AngelXNA.UI.Screen.GetFirstController();
            s_instance.m_winningPlayer = player;
            return s_instance;
        }

        private DialogSPLose()
        {
            SoundCue_Start = "2D_StartRound";
            SoundCue_Stop = "2D_MenuSelect";

            m_continueBtn = new TBSFEMenuButton(InputManager.GamePadButton.A);
            m_continueBtn.HorizontalAlignment = TextActor.Alignment.Right;
            m_continueBtn.ClientDock = UIWidget.ClientDockType.BottomRight;
            m_continueBtn.ClientPosition = new Vector2(SCREEN_CONTINUE_X, SCREEN_BUTTON_Y);
            m_continueBtn.Text = Properties.AllResources.FE_MATCH_CONTINUE;
            m_continueBtn.FrameColor = new Color(16, 16, 16, 255);

            m_loadBtn = new TBSFEMenuButton(InputManager.GamePadButton.Y);
            m_loadBtn.HorizontalAlignment = TextActor.Alignment.Left;
            m_loadBtn.ClientDock = UIWidget.ClientDockType.BottomLeft;
            m_loadBtn.ClientPosition = new Vector2(SCREEN_LOAD_X, SCREEN_BUTTON_Y);
            m_loadBtn.Text = Properties.AllResources.FE_LOAD_GAME;
            m_loadBtn.FrameColor = new Color(16, 16, 16, 255);
        }

        public override void Start()
        {
            base.Start();

            m_bDone = false;

            World.Instance.Add(m_continueBtn, "UI");
            World.Instance.Add(m_loadBtn, "UI");

            // Start and A share the accept handler, so either one confirms the loss; every
            // delegate assigned here is removed in Stop with the same button, handler and owner.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnAcceptButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, OnLoadButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnAcceptButtonDown, this);

            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnAcceptKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnAcceptKeyDown, this);

            // Offers casual play once: with the flag clear, a win balance of -2 or lower (for
            // example -3) queues the hint dialog, while -1 does not. The flag is set first, so
            // later losses never queue it again.
            if (TBSOptionsCampaign.Instance.HasBeenToldAboutCasual == false
              && TBSOptionsCampaign.Instance.PlayerWinBalance <= -2)
            {
                TBSOptionsCampaign.Instance.HasBeenToldAboutCasual = true;

                // Dialog telling the player that losing is not that bad.
                World.Instance.GameManager.AddDialog(DialogTryCasual.Create());
            }
        }

        public override void Stop()
        {
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnAcceptButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, OnLoadButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnAcceptButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnAcceptKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnAcceptKeyDown, this);

            World.Instance.Remove(m_continueBtn);
            World.Instance.Remove(m_loadBtn);

            base.Stop();
            m_winningPlayer = null;
        }

        public void OnLoadButtonDown(Object o, InputManager.GamePadButton button, int controllerIndex)
        {
            // Only the first controller can open the load menu, and only while this dialog is
            // enabled; presses from any other controller index are ignored.
            if ((this.Enabled == false) || (controllerIndex != (int)AngelXNA.UI.Screen.GetFirstController()))
                return;

            World.Instance.GameManager.AddDialog(DialogLoadMenu.Create(AngelXNA.UI.Screen.GetFirstController()));
        }

        public void OnAcceptButtonDown(Object o, InputManager.GamePadButton button, int controllerIndex)
        {
            OnAccept(o);
        }

        public void OnAcceptKeyDown(Object o, Keys key)
        {
            OnAccept(o);
        }

        public void OnAccept(Object o)
        {
            // If we already did the transition return out early so we don't do it more than once
            if (m_bDone)
                return;

            m_bDone = true;
            DialogTransition.Transition("WorldMap");
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        public override bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left)
            {
                // Left click tests the continue button first, then the load button. A hit is
                // passed on as a press from the first controller, so it passes the controller
                // check in OnLoadButtonDown.
                BoundingBox2D bb = m_continueBtn.ResolutionAdjustedScreenBoundingBox;
                if (bb.Contains(screenCoordinates) == true)
                {
                    OnAcceptButtonDown(this, InputManager.GamePadButton.A, (int)AngelXNA.UI.Screen.GetFirstController());
                    return true;
                }

                bb = m_loadBtn.ResolutionAdjustedScreenBoundingBox;
                if (bb.Contains(screenCoordinates) == true)
                {
                    OnLoadButtonDown(this, InputManager.GamePadButton.A, (int)AngelXNA.UI.Screen.GetFirstController());
                    return true;
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                // A right click anywhere counts as continue.
                OnAcceptButtonDown(this, InputManager.GamePadButton.A, (int)AngelXNA.UI.Screen.GetFirstController());
                return true;
            }

            // Left clicks that miss both buttons, and any other mouse button, go to the base
            // dialog.
            return base.MouseUpEvent(screenCoordinates, button);
        }

        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            // Touch releases use the same hit order as left clicks but always return true, so this
            // dialog consumes every touch, even one that misses both buttons.
            BoundingBox2D bb = m_continueBtn.ResolutionAdjustedScreenBoundingBox;
            if (bb.Contains(screenCoordinates) == true)
                OnAcceptButtonDown(this, InputManager.GamePadButton.A, (int)AngelXNA.UI.Screen.GetFirstController());
            else if (m_loadBtn.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) == true)
                OnLoadButtonDown(this, InputManager.GamePadButton.A, (int)AngelXNA.UI.Screen.GetFirstController());
            
            return true;
        }
    }
}
