/*
 * Runs the settings screen: it shows a settings list box and a confirm label, and leaves the
 * screen on any back or confirm input. Start builds the widgets once, positions them and starts
 * the options menu animation, but input handlers and widgets are only attached once Update sees
 * that the TBSScreenMenu transition has ended. m_bTransitionFinished is shared by Update and Stop,
 * so Stop only detaches and saves what StartAfterTransition actually attached. Leaving goes
 * through Back, which shows a restart dialog instead of navigating when the language changed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA.Util;
using TBS.Properties;
using skullsoftheshogun.droid;

namespace TBS
{
	public class ScreenSettings : ScreenMenu
	{
        // Operations related to hit testing
        TBSFEMenuButton m_confirmLabel; // This instance holds the hit test bounds
        /// <summary>
        /// Created lazily in the first Start and kept across later visits, so settings widgets are
        /// built only once.
        /// </summary>
        SettingsListBox m_options;
        /// <summary>
        /// Set false by each Start and true by StartAfterTransition; Update and Stop both branch on
        /// it.
        /// </summary>
        bool m_bTransitionFinished;

        /// <summary>
        /// The setter forwards the enabled state to the list box; the null check covers calls made
        /// before the first Start has created it.
        /// </summary>
        public override Boolean Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                if (m_options != null) m_options.Enabled = value;
            }
        }

		public ScreenSettings() : base()
		{
		}

		/// <summary>
		/// Widget construction is guarded by the null check, so later visits reuse the same label
		/// and list box and only refresh the controller, the layout and the transition state.
		/// </summary>
		public override void Start()
		{
			if (m_options == null)
			{
			    m_confirmLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
				m_confirmLabel.HorizontalAlignment = TextActor.Alignment.Right;
				m_confirmLabel.Text = AllResources.UI_SETTINGS_CONFIRM;
                m_confirmLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;

                m_confirmLabel.ClientDock = UIWidget.ClientDockType.BottomCenter;
                m_confirmLabel.ClientPosition = new Vector2(-160, -205);

                m_options = new SettingsListBox();
                m_options.FadeIn = true;

                // Applied after the default position, so on phone resolutions this offset replaces
                // the (-160, -205) one.
                if (MainActivity.PhoneRes)
                    m_confirmLabel.ClientPosition = new Vector2(-115, -145);
            }

            // Refreshed on every Start, because the first controller may differ between visits.
            m_options.PlayerIndex = Screen.GetFirstController();

            // Reuses the resize layout so the list box is positioned for the current window before
            // it is shown.
            this.OnGraphicsDeviceReset();

            TBSScreenMenu.Menu(TBSScreenMenu.MenuAnim.Options);
            TBSScreenMenu.AddBkgd();
            // Cleared here so the next Update waits for the menu transition before attaching input
            // and widgets.
            m_bTransitionFinished = false;
		}

        /// <summary>
        /// Scales fixed base-resolution offsets by the window/base ratio around the window centre;
        /// for example, with a window twice the base size, HighRes puts the list box at x = W/2 -
        /// 1020 and y = H/2 - 600. If no branch matches, the previous ScreenPosition is kept.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            bool bPortrait = false;

            if (MainActivity.HighRes)
            {
                float xratio = (float)World.Instance.Camera.WindowWidth / (float)UIWidget.BaseWindowWidth;
                float yratio = (float)World.Instance.Camera.WindowHeight / (float)UIWidget.BaseWindowHeight;
                m_options.ScreenPosition = new Vector2(World.Instance.Camera.WindowWidth / 2 - 510 * xratio, World.Instance.Camera.WindowHeight / 2 - 300 * yratio);
            }

            // Runs after the HighRes branch, so when both flags are set the phone offset of 230
            // wins.
            if (MainActivity.PhoneRes)
            {
                float xratio = (float)World.Instance.Camera.WindowWidth / (float)UIWidget.BaseWindowWidth;
                float yratio = (float)World.Instance.Camera.WindowHeight / (float)UIWidget.BaseWindowHeight;
                m_options.ScreenPosition = new Vector2(World.Instance.Camera.WindowWidth / 2 - 510 * xratio, World.Instance.Camera.WindowHeight / 2 - 230 * yratio);
            }

            if (bPortrait)
            {
                float xratio = (float)World.Instance.Camera.WindowWidth / (float)UIWidget.BaseWindowWidth;
                float yratio = (float)World.Instance.Camera.WindowHeight / (float)UIWidget.BaseWindowHeight;
                m_options.ScreenPosition = new Vector2(World.Instance.Camera.WindowWidth / 2 - 510 * xratio, World.Instance.Camera.WindowHeight / 2 - 185 * yratio);
            }
        }

        /// <summary>
        /// Called once per visit from Update; base.Start is deferred until here so the menu only
        /// comes alive after the transition.
        /// </summary>
        private void StartAfterTransition()
        {
            base.Start();

            // A and Start also leave the screen, since the confirm label is bound to A; every
            // binding here is mirrored by a removal in Stop.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);

            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, new InputManager.DelegateOnKeyEvent(OnBackKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, new InputManager.DelegateOnKeyEvent(OnBackKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.B, new InputManager.DelegateOnKeyEvent(OnBackKeyDown), this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, new InputManager.DelegateOnKeyEvent(OnBackKeyDown), this);

            // Widgets join the UI layer only now, which is why Stop removes them only when the
            // transition has finished.
            World.Instance.Add(m_options, "UI");
            World.Instance.Add(m_confirmLabel, "UI");
            
            m_options.HasFocus = true;

            m_bTransitionFinished = true;
        }

        /// <summary>
        /// Until the transition ends, base.Update is skipped entirely, so the base menu does not
        /// update during the animation.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            if (!m_bTransitionFinished)
            {
                if (TBSScreenMenu.IsInTransition()) return;
                StartAfterTransition();
            }

            base.Update(aTime);
        }

		/// <summary>
		/// The background is removed unconditionally because Start always adds it, even if the
		/// transition never finished.
		/// </summary>
		public override void Stop()
		{
            TBSScreenMenu.RemoveBkgd();
            if (m_bTransitionFinished)
            {
                World.Instance.Remove(m_options);
                World.Instance.Remove(m_confirmLabel);

                InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
                InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
                InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
                InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, new InputManager.DelegateOnKeyEvent(OnBackKeyDown), this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, new InputManager.DelegateOnKeyEvent(OnBackKeyDown), this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.B, new InputManager.DelegateOnKeyEvent(OnBackKeyDown), this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, new InputManager.DelegateOnKeyEvent(OnBackKeyDown), this);

                // Options are saved only when the screen was fully started, the game is not
                // exiting and trial mode is off.
                if (!((AngelGame)World.Instance.Game).IsExiting)
                {
                    if (!AngelXNA.Util.Platform.Instance.IsTrialMode)
                    {
                        TBSOptionsCampaign.Save();
                        TBSOptionsLocalDevice.Save();
                    }
                }
            }

            m_options.HasFocus = false;

			base.Stop();
		}

		/// <summary>
		/// A changed language blocks leaving: the restart dialog is added and no navigation or
		/// base.Back happens.
		/// </summary>
		public override void Back()
		{
			if (m_options.IsLanguageChanged())
			{
				World.Instance.GameManager.AddDialog(new DialogRestartRequired(true));
			}
			else
			{
				World.Instance.GameManager.MoveTo("HelpAndOptions");
				base.Back();
			}
		}

		/// <summary>
		/// Presses from any controller other than the first are ignored.
		/// </summary>
		void OnBackButtonDown(Object o, InputManager.GamePadButton b, int controllerIndex)
		{
			if (! this.Enabled || controllerIndex != (int)Screen.GetFirstController()) return;

			Back();
		}

		/// <summary>
		/// Like the button handler, this does nothing while the screen is disabled.
		/// </summary>
		void OnBackKeyDown(Object o, Keys k)
		{
			if (! this.Enabled) return;

			Back();
		}

        /// <summary>
        /// A left click inside the confirm label acts like the back button and consumes the event;
        /// other clicks fall through to the base menu.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (button == InputManager.MouseButton.Left)
            {
                if (m_confirmLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                    { Back(); return true; }
            }
            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Touches outside the confirm label return false without reaching the base handler.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (m_confirmLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            { Back(); return true; }
            return false;
        }
	}
}
