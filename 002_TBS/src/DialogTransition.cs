/*
 * Full-screen transition played between screens, drawn over any open dialogs. Two shared instances
 * work as a pair. The "in" instance plays a randomly picked cover animation and, once it has
 * finished, moves to the next screen and queues the "out" instance. The "out" instance plays a
 * reveal animation and then just ends. Both instances share one sprite actor, and mouse and touch
 * presses are swallowed while a transition is showing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.UI;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.Util;


namespace TBS
{
    public class DialogTransition : Dialog
    {	
		// Singleton
		private static DialogTransition s_instanceIn;
		private static DialogTransition s_instanceOut;
		public static void Transition(string screenName)
		{
			// Only one transition may be queued at a time; a request while one exists is dropped.
			if(World.Instance.GameManager.HasDialog(typeof(DialogTransition))){ return; }
			World.Instance.GameManager.AddDialog(DialogTransition.Create(screenName));
		}
		public static DialogTransition Create(string nextScreenName)
		{
			// The first call builds both instances. Their constructor also creates the shared
			// sprite that is counted next.
			if(s_instanceIn == null)
			{ 
				s_instanceIn = new DialogTransition(); 
				s_instanceOut = new DialogTransition(); 
			}
						
			int nInAnims = 0;
			int nOutAnims = 0;
			if(s_anim.SpriteObject != null)
			{
				for(int i=0; i<s_anim.SpriteObject.Anims.Count; ++i)
				{
					// Names starting with transition_out are checked first because they also start
					// with transition, so each anim is counted once as either an in or an out
					// anim.
					if(s_anim.SpriteObject.Anims[i].Name.StartsWith("transition_out"))
						++nOutAnims;
					else if(s_anim.SpriteObject.Anims[i].Name.StartsWith("transition"))
						++nInAnims;
				}
			}
				
			s_instanceIn.m_nextScreenName = nextScreenName;
			// The out instance has no next screen, so its Cancel only marks it done and chains
			// nothing further.
			s_instanceOut.m_nextScreenName = null;
			s_instanceIn.m_animName = "transition_0" + MathUtil.RandomInt(0, nInAnims);
			s_instanceOut.m_animName = "transition_out_0" + MathUtil.RandomInt(0, nOutAnims);
			return s_instanceIn;
		}	
		
		// This dialog will render over existing dialogs
		public override bool DisplayExistingDialogs
		{
			get { return true; }
		}

		// Transition anim
		private class TransitionAnimActor : UISpriteWidget
		{
			public string AnimName;
			public TransitionAnimActor()
			{
				ClientDock = UIWidget.ClientDockType.TopLeft;
				BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
				LoadUncachedASEFile(@"Anims\UI\menu_transitions.ase", 0);
				if(SpriteObject != null)
				{
					SpriteObject.BlendEnable = false;
				}
			}
			public override void AddedToWorld()
			{
				base.AddedToWorld();
				
				ClientPosition = Vector2.Zero;
			
				// Width is the base window width times 2.2, divided by the round-anim camera X
				// scale. Height is width times 2 times 9/16, so a width of 1000 gives a height of
				// 1125.
				float width = UIWidget.BaseWindowWidth * 2.2f / ScreenFader.ROUNDANIM_CAMERA_SCALEX;
				ScreenSize = new Vector2(width, width * 2.0f * 9.0f / 16.0f);
				
				if(SpriteObject != null)
				{
					// Advancing by zero and updating the camera sets up the first frame before the
					// named anim starts.
					SpriteObject.AdvanceAnim(0.0f);
					if(SpriteObject.Camera != null)
					{
						SpriteObject.Camera.UpdateGameCamera();
					}
				}
				
				PlayAnimNoBlend(AnimName, false);	
			}
			
			public override void Update(GameTime aTime)
			{
				if(m_sprite != null)
				{
					// The step is capped at 0.033 seconds, so a long frame, such as one spent
					// loading a screen, moves the animation on by at most about one 30 fps frame.
					float dt = Math.Min((float)aTime.ElapsedGameTime.TotalSeconds, 0.033f);
					m_sprite.AdvanceAnim(dt);
					
					UpdateSize();
					
					if(m_sprite.Camera != null)
					{
						m_sprite.Camera.UpdateGameCamera();
					}
				}
			}
		}
		private static TransitionAnimActor s_anim;
		private string m_nextScreenName;
		private string m_animName;
		private bool m_bDone;
		private bool m_bAnimEnd;

		//Construction ==============================================================
        public DialogTransition()
        {
			// Any controller's input is accepted, since a transition belongs to no single player.
			UseAnyController = true;
			
			if(s_anim == null)
			{
				s_anim = new TransitionAnimActor();
			}
        }
		
		//Handle Dialog Interface ==============================================================
		
		public override bool IsDone()
		{
			return m_bDone;
		}
		
		public override void Start()
		{
			// Only the "in" animation, whose name lacks "out", cuts the Default sound category and
			// unmutes it for the coming screen.
			if(!m_animName.Contains("out"))
			{
				World.Instance.SoundManager.StopCategory("Default", SoundManager.AudioStopOptions.Immediate);
				World.Instance.SoundManager.Unmute("Default");
			}
			m_bDone = false;
			m_bAnimEnd = false;
			base.Start();
			
			s_anim.AnimName = m_animName;
		
			World.Instance.Add(s_anim, "LoadingDisplay");	
		}
		
		public override void Stop()
		{
			World.Instance.Remove(s_anim);
			base.Stop();
		}
		
		public override void Update(GameTime aTime)
		{
			base.Update(aTime);	
			
			// The end must be seen on two separate updates: the first sets m_bAnimEnd and the next
			// calls Cancel, so the final frame is shown before the screen changes.
			if(!m_bDone && s_anim != null && s_anim.IsAtEndOfAnim())
			{
				if(m_bAnimEnd)
				{
					Cancel();
				}
				else
				{
					m_bAnimEnd = true;
				}
			}
		}
				
		protected void Cancel()
		{	
			m_bDone = true;			
			if(!String.IsNullOrEmpty(m_nextScreenName))
			{
				// The screen switch happens first, then the reveal half is queued on top of the
				// new screen.
				World.Instance.GameManager.MoveTo(m_nextScreenName);
				World.Instance.GameManager.AddDialog(s_instanceOut);
			}
		}
				
		public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
		{
			// Returning true swallows every press, so nothing underneath reacts while the
			// transition plays.
			return true;
		}
		public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
		{
			return true;
		}
	}
}
