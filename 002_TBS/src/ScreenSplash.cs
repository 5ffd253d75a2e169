/*
 * Shows the title screen after the intro animation and waits for any input before moving on to
 * StartMenu. Start builds a bouncing prompt label once, plays the title menu animation, and binds
 * fourteen gamepad buttons and four keys. Stop unbinds that same set with the same delegates and
 * removes the label from the World. Update reveals the label only once the menu reaches the
 * titleLoop state. A key pressed during the intro skips it, while a button press continues
 * straight away.
 */
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.UI;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using TBS.Properties;

namespace TBS
{
    public class ScreenSplash : TBSScreenMenu
    {
		/// <summary>
		/// Created on the first Start and kept for later Starts; it is added to the World on each
		/// Start and removed on each Stop.
		/// </summary>
		private UILabel m_label;
		
        /// <summary>
        /// The splash shows no menu buttons and starts with title music off; Update turns the music
        /// flag on only after the intro finishes.
        /// </summary>
        public ScreenSplash() : base()
        {
            m_bShowButtons = false;
            m_bPlayTitleMusic = false;
        }

        public override void Start()
        {
            // Gamer services are initialized here, before Start binds OnButton, which reads the
            // first signed-in gamer.
            World.Instance.GameManager.InitGamerService();			
            m_bPlayTitleMusic = false;

			// The null check builds the label once per screen instance, so restarting the screen
			// reuses the same label and text.
			if(m_label == null)
			{
				m_label = new UILabel();
				m_label.FontName = "ShowcardGothicTitle";
				m_label.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.BottomCenter;
				// Docked bottom-center and offset 200 units from that dock point; the bounce
				// curves come from the game manager, so this prompt moves like other UI text.
				m_label.ClientPosition = new Vector2(0.0f, 200.0f);
				m_label.HorizontalAlignment = TextActor.Alignment.Center;
				m_label.Color = Color.White;
				m_label.AddText(AllResources.FE_PRESS_START);
				m_label.Bounce = true;
				m_label.BounceCurveX = TBSGameManager.UITextBounceCurveX;
				m_label.BounceCurveY = TBSGameManager.UITextBounceCurveY;
			}
			
			// Starts the title animation before base.Start; DoneWithIntro later watches that
			// animation's state.
			TBSScreenMenu.Menu(TBSScreenMenu.MenuAnim.Title);
			
			base.Start();
			
			// Hidden right after base.Start so the prompt cannot appear before the intro reaches
			// titleLoop.
			m_label.Visible = false;
			World.Instance.Add(m_label);
			
			// Every listed button maps to the same OnButton, with this as owner; Stop must remove
			// each pair exactly as it is assigned here.
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.A, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.B, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.X, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Y, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Start, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Back, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.DPadUp, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.DPadDown, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.DPadRight, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.DPadLeft, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.RightStickRight, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.RightStickLeft, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.RightStickUp, OnButton, this);
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.RightStickDown, OnButton, this);

			// Keys go to OnKey instead, which differs from the button path by skipping the intro
			// first.
			InputManager.Instance.AssignOnKeyDownDelegate( Keys.Space, OnKey, this );
			InputManager.Instance.AssignOnKeyDownDelegate( Keys.Enter, OnKey, this );
			InputManager.Instance.AssignOnKeyDownDelegate( Keys.Escape, OnKey, this );
			InputManager.Instance.AssignOnKeyDownDelegate( Keys.X, OnKey, this );
        }
		
        /// <summary>
        /// True once the title menu animation has reached its looping state, meaning the intro is
        /// over.
        /// </summary>
        bool DoneWithIntro()
        {
            // We must be in the titleLook by now...
            return TBSScreenMenu.IsInState("titleLoop");
        }
		
		public override void Update(GameTime aTime)
		{
			base.Update(aTime);
						
			// Checked every frame, so once the intro is done the label stays visible and the music
			// flag stays on for the rest of this screen.
			if(DoneWithIntro())
			{
				// In intro; enable start button
				m_bPlayTitleMusic = true;
				m_label.Visible = true;
			}

            if (!IsInTransition())
            {
                HandleOnlineLaunchInvite();
            }
		}
		
		public static void HandleOnlineLaunchInvite()
		{
		}
		
		public override void Stop()
		{
			// Removes the label and all eighteen input bindings added by Start before calling
			// base.Stop; any pair left out would stay registered with InputManager.
			World.Instance.Remove(m_label);
			
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.A, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.B, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.X, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Y, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Start, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Back, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.DPadUp, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.DPadDown, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.DPadRight, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.DPadLeft, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.RightStickRight, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.RightStickLeft, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.RightStickUp, OnButton, this);
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.RightStickDown, OnButton, this);
			
			InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Space, OnKey, this );
			InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Enter, OnKey, this );
			InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Escape, OnKey, this );
			InputManager.Instance.RemoveOnKeyDownDelegate( Keys.X, OnKey, this );
			
			base.Stop();
			
		}
				
		/// <summary>
		/// Any button continues immediately, even mid-intro, but only while the screen is enabled;
		/// the first signed-in gamer becomes the activated gamer first.
		/// </summary>
		void OnButton(object o, InputManager.GamePadButton b, int controllerIndex)
		{
			HandleOnlineLaunchInvite();

            if (!Enabled)
                return;

            World.Instance.GameManager.SetActivatedGamer(World.Instance.GameManager.GetFirstSignedInGamer());
			Continue();
		}

		/// <summary>
		/// A key during the intro only skips it, and a later key once titleLoop is reached
		/// continues. For example, pressing Space twice first skips the intro, then moves to
		/// StartMenu.
		/// </summary>
		void OnKey(object o, Keys k)
		{
            if (!Enabled)
                return;

			if (!DoneWithIntro())
			{
				TBSScreenMenu.SkipIntro();

				return;
			}
			
			Continue();
		}

// Dependent on User-Input

		public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
		{
			// Mouse clicks continue without checking Enabled or the intro state; returning true
			// reports the event as handled.
			Continue();
			return true;
		}

		public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
		{
			// Touch behaves like a mouse click: any touch continues at once.
			Continue();
			return true;
		}

		/// <summary>
		/// Shared by every input path; it plays the select sound, then asks the game manager to
		/// switch to the StartMenu screen.
		/// </summary>
		void Continue()
		{
			PlaySound_Select();
			World.Instance.GameManager.MoveTo("StartMenu");
		}
    }
}
