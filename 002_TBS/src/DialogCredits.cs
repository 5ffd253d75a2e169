/*
 * Scrolling credits dialog that moves its title and body labels upward every frame and finishes
 * once the body has passed the top of the screen or the player cancels. Start records the camera
 * position and whether it is running from the front end, a level or a cutscene, switches the menu
 * art and music, and binds cancel keys and buttons. Stop reverses these based on the same flags.
 * Touch, mouse and stick input let the player drag, scroll, speed up or slow down the roll, and a
 * quick double tap ends it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AngelXNA;
using System.Collections.Generic;
using AngelXNA.UI;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Messaging;


namespace TBS
{
    public class DialogCredits : Dialog
    {
		// Text positions
		private UILabel m_title;
		private UILabel m_text;
		
		private bool m_bFrontEnd;
		private bool m_bCutscene;
		
		private bool m_bDone;
		
		/// <summary>
		/// Restored in Stop only when not on the front end.
		/// </summary>
		private Vector3 m_oldCamPos;
		
		/// <summary>
		/// Set only when credits open over the help and options screen, so its options can be shown
		/// again in Stop.
		/// </summary>
		private ScreenHelpAndOptions m_optionsScreen;
		
		// Touch and Mouse
		private int m_touchID = -1;
		private Vector2 m_touchPos;
		/// <summary>
		/// Time of the last tap, used for double tap detection; -1 disables the check until a fresh
		/// tap.
		/// </summary>
		private float m_lastTouchTime;
		private bool m_bMouseDown;
		private Vector2 m_mousePos;
		
			
		//Construction ==============================================================

        public DialogCredits(PlayerIndex player)
        {			
			m_title = new UILabel();
			m_title.FontName = "RoundTitlePlayer";
			m_title.Color = Color.White;
			m_title.ClientDock = UIWidget.ClientDockType.TopCenter;
			m_title.HorizontalAlignment = TextActor.Alignment.Center;
			m_title.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
			m_title.AddText(TBS.Properties.AllResources.CREDITS_TITLE);
			
			m_text = new UILabel();
			m_text.FontName = "ShowcardGothicUIBigger";
			m_text.Color = Color.White;
			m_text.ClientDock = UIWidget.ClientDockType.TopCenter;
			m_text.HorizontalAlignment = TextActor.Alignment.Center;
			m_text.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
			m_text.LineSpacing = -5;
			m_text.AddText(TBS.Properties.AllResources.CREDITS);
			
			SoundCue_Select = "2D_MenuSelect";
			SoundCue_Highlight = "2D_MenuHighlight";
			SoundCue_Cancel = "2D_MenuCancel";	
			
			PlayerIndex = player;
        }
		
		//Handle Dialog Interface ==============================================================

		public override bool IsDone()
		{
			return m_bDone;
		}
		
		public override void Start()
		{			
			// Reset on every Start because the dialog object may be started more than once.
			m_touchID = -1;
			m_lastTouchTime = -1.0f;
			
			//Save camera in case in cutscene
			m_oldCamPos = World.Instance.Camera.Position;
			
			base.Start();

			m_optionsScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenHelpAndOptions;
			if(m_optionsScreen != null) m_optionsScreen.SetOptionsVisible(false);
				
			m_bDone = false;
			TBSScreenMenu.AddCreditsBkgd();
			TBSScreenMenu.Menu(TBSScreenMenu.MenuAnim.Credits, true);
			
			// Read after base.Start and the options lookup. Both flags steer music and cleanup in
			// Stop, so they must be set before any of that runs.
			m_bFrontEnd = !(World.Instance.GameManager.GetCurrentScreen() is ScreenPlayLevel);
			m_bCutscene = World.Instance.GameManager.GetCurrentScreen() is ScreenCutscene;
			
			// Reset here so each showing scrolls from the top again, with the body 200 units below
			// the title.
			m_title.ClientPosition = new Vector2(0f, 0f);
			m_text.ClientPosition = new Vector2(0f, 200f);
		
			World.Instance.Add(m_title, "UI");
			World.Instance.Add(m_text, "UI");
			
			InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnCancelButtonDown, this);
			InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
			InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnCancelButtonDown, this);
			InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnCancelKeyDown, this);
			InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnCancelKeyDown, this);
			InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);
			
			if(!m_bFrontEnd)
			{
			    World.Instance.SoundManager.Unmute("Music");
			}
			
			if(!m_bCutscene)
			{
			    // Outside cutscenes the current music is cut at once and the Outro track takes
			    // over; in a cutscene its own music is left playing.
			    World.Instance.SoundManager.StopCategory("Music", SoundManager.AudioStopOptions.Immediate);
			    World.Instance.SoundManager.PlayMusic("Outro", this);
			}
		}

		public override void Stop()
		{
			if(m_optionsScreen	!= null)
			{
				m_optionsScreen.SetOptionsVisible(true);
				m_optionsScreen = null;
			}

			if(m_bFrontEnd)
			{
				TBSScreenMenu.AddBkgd();
			}
			else
			{
				// Only leaving a level needs the camera and music put back; the front end instead
				// gets its menu background and root menu.
				World.Instance.Camera.Position = m_oldCamPos;
				World.Instance.SoundManager.Mute("Music");
			}

			TBSScreenMenu.RemoveBkgd();
			if(m_bFrontEnd)
			{
				TBSScreenMenu.Menu(TBSScreenMenu.MenuAnim.Root, true);
			}
		
			if(!m_bCutscene)
			{
			    World.Instance.SoundManager.Stop("Outro", this, SoundManager.AudioStopOptions.Immediate);
			}
			
			World.Instance.Remove(m_title);
			World.Instance.Remove(m_text);
			
			// These mirror the bindings in Start one for one; a missed removal would leave the
			// handlers firing after the dialog closes.
			InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnCancelButtonDown, this);
			InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
			InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnCancelButtonDown, this);
			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnCancelKeyDown, this);
			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnCancelKeyDown, this);
			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);
			
			base.Stop();
		}

		public override void Update(GameTime aTime)
		{
			base.Update(aTime);
			
			// Scroll rate in units per second, scaled by frame time below. At 60 fps the default
			// 85 moves about 1.4 units per frame. Holding the left stick up raises it to 250 and
			// pushing it down lowers it to 40.
			float speed = 85f;		
			try
			{
				GamePadState state = GamePad.GetState(Screen.GetFirstController());
				GamePadThumbSticks sticks = state.ThumbSticks;
				if(sticks.Left.Y > InputManager.STICK_DEAD_ZONE)
				{
					speed = 250f;
				}
				else if(GamePad.GetState(Screen.GetFirstController()).ThumbSticks.Left.Y < -InputManager.STICK_DEAD_ZONE)
				{
					speed = 40f;
				}
			}
			catch
			{
			}
			m_title.ClientPosition -= new Vector2(0f, (float)(aTime.ElapsedGameTime.TotalSeconds) * speed);
			m_text.ClientPosition -= new Vector2(0f, (float)(aTime.ElapsedGameTime.TotalSeconds) * speed);
			
			// Finishes once the bottom edge of the body text, its Y position plus its height, is
			// above the top of the screen at 0.
			if(m_text.ResolutionAdjustedScreenPosition.Y + m_text.ResolutionAdjustedScreenSize.Y < 0f)
			{
				m_bDone = true;
				if(m_bCutscene) { Switchboard.Instance.Broadcast(new Message("StartMenu"));}	
			}
		}

		public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
		{
			if(m_touchID == -1)
			{
				m_touchID = id;
				m_touchPos = screenCoordinates;
				// A second tap within 0.4 seconds of the recorded tap time ends the credits. For
				// example, a down at 10.0 and up at 10.2 record 10.2, and a down at 10.5 is 0.3
				// later, so the roll stops.
				if((m_lastTouchTime > 0.0f) && (World.Instance.GetElapsedSeconds() - m_lastTouchTime < 0.4f))
				{
					World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", this);
					m_bDone = true;
				}
				else
				{
					m_lastTouchTime = World.Instance.GetElapsedSeconds();
				}
			}
			return true;
		}
		
		public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
		{
			if(m_touchID == id)
			{
				// Only vertical drag moves the text. Any movement clears the tap time, so a drag
				// never counts toward a double tap.
				Vector2 change = new Vector2(0f, screenCoordinates.Y - m_touchPos.Y);
				m_title.ClientPosition += change;
				m_text.ClientPosition += change;
				m_touchPos = screenCoordinates;
				m_lastTouchTime = -1.0f;
			}
			return true;
		}
		
		public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
		{
			if(m_touchID == id)
			{
				m_touchID = -1;
				// A quick release moves the tap time to the moment of release, so the 0.4 second
				// window for the second tap starts when the finger lifts.
				if((m_lastTouchTime > 0.0f) && (World.Instance.GetElapsedSeconds() - m_lastTouchTime  < 0.4f))
				{
					m_lastTouchTime = World.Instance.GetElapsedSeconds();
				}
			}
			else
			{
				// A release from a touch that is not being tracked, including one that began
				// before the dialog started, closes the credits.
				World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", this);
				m_bDone = true;
			}
			return true;
		}
				
		public void OnCancelButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
		{
			// Ignored while disabled, and, unless any controller is allowed, when the press comes
			// from a pad other than this dialog's player.
			if(!Enabled || (!UseAnyController && PlayerIndex != (PlayerIndex)controllerIndex))
			{
				return;
			}			
			
			Cancel();
		}
		
		public void OnCancelKeyDown(object o, Keys key)
		{
			if(!Enabled)
			{
				return;
			}			
			Cancel();
		}
		
		protected void Cancel()
		{
			if(SoundCue_Cancel != null && SoundCue_Cancel.Length > 0)
			{
				World.Instance.SoundManager.PlayInGameSound(SoundCue_Cancel, this);
			}
			
			m_bDone = true;
			// In a cutscene, finishing also asks for the start menu to be shown.
			if(m_bCutscene) { Switchboard.Instance.Broadcast(new Message("StartMenu"));}	
		}
		
		public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
		{
			if(!Enabled)
			{
				return false;
			}
			// A right click cancels; any other button starts a drag.
			if(button == InputManager.MouseButton.Right)
			{
				Cancel();
				return true;
			}	
			
			m_bMouseDown = true;
			m_mousePos = screenCoordinates;
			return true;
		}
		
		public override bool MouseMotionEvent(Vector2 screenCoordinates)
		{
			if(m_bMouseDown)
			{
				Vector2 change = new Vector2(0f, screenCoordinates.Y - m_mousePos.Y);
				m_title.ClientPosition += change;
				m_text.ClientPosition += change;
				m_mousePos = screenCoordinates;
			}
			return base.MouseMotionEvent(screenCoordinates);
		}
		
		public override bool MouseWheelEvent(int scrollValue, int delta)
		{
			// The wheel delta is scaled by 0.1, so a delta of 120 moves both labels 12 units, with
			// positive values moving the text down.
			Vector2 change = new Vector2(0f, delta * 0.1f);
			m_title.ClientPosition += change;
			m_text.ClientPosition += change;
			return base.MouseWheelEvent(scrollValue, delta);
		}
		
		public override bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
		{
			if(button == InputManager.MouseButton.Left)
			{
				m_bMouseDown = false;
			}
			
			return base.MouseUpEvent(screenCoordinates, button);
		}
    }
}
