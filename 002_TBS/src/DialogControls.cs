using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Input;
using TBS.Properties;
using AngelXNA;
using AngelXNA.Actors;
using TBS.UI;

namespace TBS
{
	// generalized class that delegates to a game controller-specific display
	public class DialogControls : Dialog
	{
		public static DialogControls Create(PlayerIndex player)
		{
			if (InputManager.Instance.IsGamePadConnected())
				return DialogControlsGamepad.Create( player );
			else if (InputManager.Instance.IsKeyboardConnected() && InputManager.Instance.IsMouseConnected())
				return DialogControlsPC.Create( player );
			else
				return DialogControlsPhone.Create( player );
		}
			
		protected DialogControls()
		{
			m_bkgd = new UIWidget();
			m_bkgd.ClientDock = UIWidget.ClientDockType.TopLeft;
			m_bkgd.ClientPosition = Vector2.Zero;
			m_bkgd.ScreenSize = new Vector2( UIWidget.BaseWindowWidth, UIWidget.BaseWindowHeight );
			m_bkgd.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
			
			m_contLabel = new UILabel();

			#if __WFORMS__
			string fontPrefix = "Showcard";
			#else
			string fontPrefix = "";
			#endif

			m_contLabel.HorizontalAlignment = TextActor.Alignment.Center;
			m_contLabel.FontName = fontPrefix + "GothicUIBigger";
			m_contLabel.Color = Color.Black;
			m_contLabel.ClientDock = UIWidget.ClientDockType.BottomCenter;
			m_contLabel.ClientPosition = new Vector2( 0, -155 );

			SoundCue_Start = "UI_Dialog_Enter";
			SoundCue_Stop = "UI_Dialog_Exit";
		}
		
		#region Dialog overrides
		
		public override bool IsDone ()
		{
			return m_bDone;
		}

		public override void Start ()
		{
			base.Start ();

			PlayerScroll.Instance.Enabled = false;
			PlayerScroll.Instance.Visible = false;
			
			m_bDone = false;
			World.Instance.Add( m_bkgd, "UI" );
			World.Instance.Add( m_contLabel, "UI" );
			
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.A, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.B, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.X, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Y, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.DPadDown, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.DPadLeft, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.DPadRight, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.DPadUp, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.LeftShoulder, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.RightShoulder, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.RightTrigger, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.LeftTrigger, OnButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.RightStick, OnButtonDown, this, true );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.LeftStick, OnButtonDown, this );

			InputManager.Instance.AssignOnKeyDownDelegate( Keys.Space, OnKeyDown, this );
			InputManager.Instance.AssignOnKeyDownDelegate( Keys.Escape, OnKeyDown, this );
		}
		
		public override void Stop ()
		{
			base.Stop ();
			
			PlayerScroll.Instance.Enabled = true;
			PlayerScroll.Instance.Visible = true;

			World.Instance.Remove( m_bkgd );
			World.Instance.Remove( m_contLabel );
			
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.A, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.B, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.X, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Y, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.DPadDown, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.DPadLeft, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.DPadRight, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.DPadUp, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.LeftShoulder, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.RightShoulder, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.RightTrigger, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.LeftTrigger, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.RightStick, OnButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.LeftStick, OnButtonDown, this );

			InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Space, OnKeyDown, this );
			InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Escape, OnKeyDown, this );
		}
		
		protected void OnButtonDown( object o, InputManager.GamePadButton b, int controllerIndex )
		{
			if (!Enabled || controllerIndex != (int) PlayerIndex)
			    return;
				
			World.Instance.SoundManager.PlayInGameSound( "2D_MenuCancel", this );
			m_bDone = true;
		}
				
		protected void OnKeyDown( object o, Keys k )
		{
			if (!Enabled)
			    return;
			
			World.Instance.SoundManager.PlayInGameSound( "2D_MenuCancel", this );
			m_bDone = true;
		}
		
		public override bool MouseDownEvent (Vector2 screenCoordinates, InputManager.MouseButton button)
		{
			if (button == InputManager.MouseButton.Left)
			{
				World.Instance.SoundManager.PlayInGameSound( "2D_MenuCancel", this );
				m_bDone = true;
				return true;
			}
			else if (button == InputManager.MouseButton.Right)
			{
				World.Instance.SoundManager.PlayInGameSound( "2D_MenuCancel", this );
				m_bDone = true;
				return true;
			}
			return base.MouseDownEvent( screenCoordinates, button );
		}

		public override bool TouchDownEvent (int id, Vector2 screenCoordinates)
		{
			return true;
		}
		
		public override bool TouchUpEvent (int id, Vector2 screenCoordinates)
		{
			World.Instance.SoundManager.PlayInGameSound( "2D_MenuCancel", this );
			m_bDone = true;
			return true;
		}
		#endregion
		
		protected UIWidget m_bkgd;
		protected UILabel m_contLabel;
		protected bool m_bDone;
	}

	// game controller-specific implementation
	public class DialogControlsGamepad : DialogControls
	{
		public static DialogControlsGamepad Create(PlayerIndex player)
		{
			if (s_instance == null)
				s_instance = new DialogControlsGamepad();
			
			s_instance.PlayerIndex = player;
			return s_instance;
		}

		private DialogControlsGamepad()
		{
			m_bkgd.SetSprite( "UI/controllerlayout" );
			m_contLabel.AddText( AllResources.UI_LOAD_CONTINUEBTN );
			
			m_zoomLabel = CreateLabel( AllResources.DLG_CONTROLS_TRIGGERS, TextActor.Alignment.Center );
			m_endTurnLabel = CreateLabel( AllResources.DLG_CONTROLS_ENDTURN, TextActor.Alignment.Right );
			m_playerInfoLabel = CreateLabel( AllResources.DLG_CONTROLS_PLAYERINFO, TextActor.Alignment.Left );
			m_LStickLabel = CreateLabel( AllResources.DLG_CONTROLS_MOVESELECT, TextActor.Alignment.Right );
			m_RStickLabel = CreateLabel( AllResources.DLG_CONTROLS_CAMERA, TextActor.Alignment.Center );
			m_DPadLabel = CreateLabel( AllResources.DLG_CONTROLS_CYCLEUNITS, TextActor.Alignment.Center );
			m_useLabel = CreateLabel( AllResources.DLG_CONTROLS_EATSKULL_HAUNT, TextActor.Alignment.Left );
			m_attackLabel = CreateLabel( AllResources.HUD_BTNHINT_ATTACK, TextActor.Alignment.Left );
			m_cancelLabel = CreateLabel( AllResources.DLG_CONTROLS_CANCEL, TextActor.Alignment.Left );
			m_orderLabel = CreateLabel( AllResources.DLG_CONTROLS_ORDER, TextActor.Alignment.Left );
			m_controlsLabel = CreateLabel( AllResources.UI_HELP_CONTROLS, TextActor.Alignment.Center );
			m_pauseLabel = CreateLabel( AllResources.DLG_CONTROLS_PAUSE, TextActor.Alignment.Center );
			
			m_zoomLabel.Color = Color.White;

			m_useLabel.Color = new Color( 178, 154, 19 );
			m_attackLabel.Color = new Color( 46, 117, 178 );
			m_cancelLabel.Color = new Color( 214, 53, 19 );
			m_orderLabel.Color = new Color( 94, 151, 17 );

			m_useLabel.DropShadowColor = Color.Black;
			m_attackLabel.DropShadowColor = Color.Black;
			m_cancelLabel.DropShadowColor = Color.Black;
			m_orderLabel.DropShadowColor = Color.Black;

			m_zoomLabel.ScreenPosition = new Vector2( 652, 183 );
			m_endTurnLabel.ScreenPosition = new Vector2( 426, 230 );
			m_playerInfoLabel.ScreenPosition = new Vector2( 882, 211 );
			m_LStickLabel.ScreenPosition = new Vector2( 395, 303 );
			m_RStickLabel.ScreenPosition = new Vector2( 980, 415 );
			m_DPadLabel.ScreenPosition = new Vector2( 265, 395 );
			m_useLabel.ScreenPosition = new Vector2( 936, 252 );
			m_attackLabel.ScreenPosition = new Vector2( 936, 281 );
			m_cancelLabel.ScreenPosition = new Vector2( 936, 308 );
			m_orderLabel.ScreenPosition = new Vector2( 936, 340 );
			
			if (AllResources.Culture.TwoLetterISOLanguageName == "ru")
			{
				// In Russian, the words are longer
			    m_controlsLabel.ScreenPosition = new Vector2( 560, 260 );
				m_pauseLabel.ScreenPosition = new Vector2( 720, 260 );
			}
			else
			{
			    m_controlsLabel.ScreenPosition = new Vector2( 585, 260 );
				m_pauseLabel.ScreenPosition = new Vector2( 710, 260 );
			}

		}

		private UILabel CreateLabel( string s, TextActor.Alignment align )
		{
			UILabel label = new UILabel();
			
			#if __WFORMS__
			string fontPrefix = "Showcard";
			#else
			string fontPrefix = "";
			#endif

			label.FontName = fontPrefix + "GothicUIMed";
			label.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
			label.HorizontalAlignment = align;
			label.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
			label.Color = Color.Black;
			label.LineSpacing = -10;
			label.AddText( s );

			return label;
		}

		public override void Start()
		{
			base.Start();
			World.Instance.Add( m_zoomLabel, "UI" );
			World.Instance.Add( m_endTurnLabel, "UI" );
			World.Instance.Add( m_playerInfoLabel, "UI" );
			World.Instance.Add( m_LStickLabel, "UI" );
			World.Instance.Add( m_RStickLabel, "UI" );
			World.Instance.Add( m_DPadLabel, "UI" );
			World.Instance.Add( m_useLabel, "UI" );
			World.Instance.Add( m_attackLabel, "UI" );
			World.Instance.Add( m_cancelLabel, "UI" );
			World.Instance.Add( m_orderLabel, "UI" );
			World.Instance.Add( m_controlsLabel, "UI" );
			World.Instance.Add( m_pauseLabel, "UI" );
		}

		public override void Stop()
		{
			base.Stop();

			World.Instance.Remove( m_zoomLabel );
			World.Instance.Remove( m_endTurnLabel );
			World.Instance.Remove( m_playerInfoLabel );
			World.Instance.Remove( m_LStickLabel );
			World.Instance.Remove( m_RStickLabel );
			World.Instance.Remove( m_DPadLabel );
			World.Instance.Remove( m_useLabel );
			World.Instance.Remove( m_attackLabel );
			World.Instance.Remove( m_cancelLabel );
			World.Instance.Remove( m_orderLabel );
			World.Instance.Remove( m_controlsLabel );
			World.Instance.Remove( m_pauseLabel );
		}

		UILabel m_zoomLabel;
		UILabel m_endTurnLabel;
		UILabel m_playerInfoLabel;
		UILabel m_LStickLabel;
		UILabel m_RStickLabel;
		UILabel m_DPadLabel;
		UILabel m_useLabel;
		UILabel m_attackLabel;
		UILabel m_cancelLabel;
		UILabel m_orderLabel;
		UILabel m_controlsLabel;
		UILabel m_pauseLabel;

		static DialogControlsGamepad s_instance;
	}
}
