/*
 * Draws a full-window color overlay and drives the screen-wide announcement animations: round and
 * player banners, alliance events, and the game-over and victory sequences. The overlay color
 * comes either from a timed ChangeColorTo fade or from the three night curves, which Update
 * samples each frame. Render stretches the current sprite over the window in that color. The
 * fader, its sprite widget m_anim and the winning-general proxy are each added to the
 * "PlayerScroll" layer, and m_bAdded and m_bAddedAnim stop the fader and m_anim from being added
 * twice; RemovedFromWorld takes the widget and the proxy out along with the fader. In async games
 * GameWin and GameLose only set flags, and Update runs the held ending once the turn-complete
 * dialog is gone.
 */
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Console;
using AngelXNA.UI;
using AngelXNA.Actors;
using AngelXNA.Util;

using TBS.ScriptCommands;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;

using Curve = Microsoft.Xna.Framework.Curve;
using CurveKey = Microsoft.Xna.Framework.CurveKey;

namespace TBS
{
	public class ScreenFader : Actor
	{
		/// <summary>
		/// Camera scale the round animation is sized against; the Y value keeps a 16:9 ratio, 66 *
		/// 9 / 16 = 37.125.
		/// </summary>
		public static readonly float ROUNDANIM_CAMERA_SCALEX = 66;
		public static readonly float ROUNDANIM_CAMERA_SCALEY = ROUNDANIM_CAMERA_SCALEX * 9.0f / 16.0f;
		
		public const float FADETONIGHT_TIME = 2;
		/// <summary>
		/// Seconds left in the night fade, counted down from FADETONIGHT_TIME; zero or below means
		/// no night fade is running, and -1 means none has started.
		/// </summary>
		float m_nightTimer = -1;
		/// <summary>
		/// When set, Update takes the fader out of the world as soon as its ChangeColorTo has
		/// finished.
		/// </summary>
		bool m_bAutoRemove;
		/// <summary>
		/// Curves keyed in frames 0 to 60, which Update samples at 30 per second, giving alpha,
		/// blue and green; PostLoop Constant holds the frame-60 value past the end.
		/// </summary>
		Curve m_nightCurveA, m_nightCurveB, m_nightCurveG;
		UISpriteWidget m_anim;
		
		GeneralProxy m_generalProxy;
		Unit m_winningGeneral;
		UnitOwner m_winningPlayer;
		bool m_bIsGameWin, m_bIsGameLose;
		/// <summary>
		/// True while this fader is in the world through Fade or FadeToNight; it stops a second
		/// World.Add and is cleared on removal.
		/// </summary>
		bool m_bAdded;
		/// <summary>
		/// Same guard for m_anim, so each banner method adds the widget only the first time.
		/// </summary>
		bool m_bAddedAnim;
		/// <summary>
		/// Set when a game over arrives during an async game; Update then runs GameWinInternal or
		/// GameLoseInternal once no DialogAsyncTurnComplete is showing.
		/// </summary>
		bool m_bDelayAsyncGameOver;
		
		public bool IsGameWin{get{return m_bIsGameWin;}}
		public bool IsGameLose{get{return m_bIsGameLose;}}
		
		//-----------------------------------------------------------
		// Visible
		//-----------------------------------------------------------
		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				// Forwarded to m_anim so hiding the fader also hides the banner animation.
				base.Visible = value;
				if (m_anim != null)
				{
					m_anim.Visible = value;
				}
			}
		}
		//-----------------------------------------------------------
		// Enabled
		//-----------------------------------------------------------
		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				// Forwarded to m_anim so disabling the fader also disables the banner animation.
				base.Enabled = value;
				if (m_anim != null)
				{
					m_anim.Enabled = value;
				}
			}
		}
		
		//-----------------------------------------------------------
		// ScreenFader()
		//-----------------------------------------------------------
		public ScreenFader()
		{
			// Alpha reaches 0.3 at frame 15 and 1 at frame 40; blue and green rise by frame 15 and
			// fall back to 0 by 40, so the overlay passes through a dark blue-green tint and ends
			// as opaque black.
			m_nightCurveA = new Curve();
			m_nightCurveA.Keys.Add (new CurveKey(0, 0.0F));
			m_nightCurveA.Keys.Add (new CurveKey(15, 0.3F));
			m_nightCurveA.Keys.Add (new CurveKey(40, 1.0F));
			m_nightCurveA.Keys.Add (new CurveKey(60, 1.0F));
			m_nightCurveA.PostLoop = CurveLoopType.Constant;
			
			m_nightCurveB = new Curve();
			m_nightCurveB.Keys.Add (new CurveKey(0, 0.0F));
			m_nightCurveB.Keys.Add (new CurveKey(15, 0.3F));
			m_nightCurveB.Keys.Add (new CurveKey(40, 0.0F));
			m_nightCurveB.Keys.Add (new CurveKey(60, 0.0F));
			m_nightCurveB.PostLoop = CurveLoopType.Constant;
			
			m_nightCurveG = new Curve();
			m_nightCurveG.Keys.Add (new CurveKey(0, 0.0F));
			m_nightCurveG.Keys.Add (new CurveKey(15, 0.15F));
			m_nightCurveG.Keys.Add (new CurveKey(40, 0.0F));
			m_nightCurveG.Keys.Add (new CurveKey(60, 0.0F));
			m_nightCurveG.PostLoop = CurveLoopType.Constant;
			
			m_anim = new UISpriteWidget();
			m_anim.LoadUncachedASEFile("Anims\\UI\\menu_round.ase", 0);
			// Width is the base window width times 2.2 divided by the camera X scale; height is
			// twice that times 9/16, which is 1.125 times the width.
			float size = UISpriteWidget.BaseWindowWidth*2.2f / ROUNDANIM_CAMERA_SCALEX;
			m_anim.ScreenSize = new Vector2(size, size*2*9.0f/16.0f);
			m_anim.ClientDock = UISpriteWidget.ClientDockType.TopLeft;
			m_anim.BaseResolutionAdjustSize = UISpriteWidget.BaseResolutionAdjust.ByXY;
			m_anim.ClientPosition = new Vector2(-20, -20);
			// The sprite object exists only if the ASE file loaded, so blending is turned off only
			// in that case.
			if (m_anim.SpriteObject != null)
			{
				m_anim.SpriteObject.BlendEnable = false;
			}
			
			m_generalProxy = new GeneralProxy();
		}
		//-----------------------------------------------------------
		// Update()
		//-----------------------------------------------------------
		public override void Update(GameTime aTime)
		{
			base.Update(aTime);
			// Auto-removal waits until the timed fade is over, so a fade to transparent finishes
			// before the overlay leaves the world.
			if (m_bAutoRemove && !InChangeColorTo())
			{
				m_bAdded = false;
				World.Instance.Remove(this);
			}
			
			if (m_nightTimer > 0)
			{
				m_nightTimer -= (float)aTime.ElapsedGameTime.TotalSeconds;
				// Timer converted to a curve frame, 0 to 60 over two seconds; for example, after
				// 0.5 s the timer is 1.5 and t = 30 * 0.5 = 15.
				float t = 30*(FADETONIGHT_TIME - m_nightTimer);
				
				float a = m_nightCurveA.Evaluate(t);
				// Blue and green are scaled by alpha, which keeps them at or below it; at t = 15
				// this gives a = 0.3, b = 0.09, g = 0.045.
				float b = m_nightCurveB.Evaluate(t)*a;
				float r = 0;
				float g = m_nightCurveG.Evaluate(t)*a;
				Color = new Color(r,g,b,a);
			}
			
			// The deferred game over runs here, after GameWin or GameLose set the flag in an async
			// game.
			if (m_bDelayAsyncGameOver && !World.Instance.GameManager.HasDialog(typeof(DialogAsyncTurnComplete)))
			{
				m_bDelayAsyncGameOver = false;
				if (m_bIsGameLose)
				{
					GameLoseInternal();
				}
				else
				{
					GameWinInternal(m_winningPlayer);
				}
			}
		}
		//-----------------------------------------------------------
		// Render()
		//-----------------------------------------------------------
		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{
			Rectangle screenRect = new Rectangle(0, 0, aCamera.WindowWidth, aCamera.WindowHeight);
			// The current sprite is stretched over the whole window, tinted by the fader's Color.
			Texture2D t = GetCurrentSprite();
			if (t != null)
			{
				// A screen-space batch is started only if none is already active.
				if (!World.Instance.IsRenderBatchActive)
				{
					World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);
				}
				World.Instance.RenderStateManager.Draw(t, screenRect, null, Color, 0.0f, Vector2.Zero, SpriteEffects.None, 0);
			}
		}
		//-----------------------------------------------------------
		// Fade()
		//-----------------------------------------------------------
		public void Fade(Color from, Color to, float duration, bool autoRemoveOnFinish)
		{
			// From is applied unless a color change is running while the fader has no layer; in
			// that case the fade continues from the current color.
			if (!InChangeColorTo() || Layer != null)
			{
				Color = from;
			}
			m_bAutoRemove = autoRemoveOnFinish;
			if (!m_bAdded)
			{
				m_bAdded = true;
				World.Instance.Add(this, "PlayerScroll");
			}
			// A zero or negative duration sets the target color at once, as the game-over callers
			// do with -1.
			if (duration > 0)
			{
				ChangeColorTo(to, duration, true);
			}
			else
				Color = to;
		}
		//-----------------------------------------------------------
		// FadeToNight()
		//-----------------------------------------------------------
		public void FadeToNight()
		{
			// The night fade is never auto-removed, so the overlay stays at its final black until
			// Remove or removal from the world.
			m_bAutoRemove = false;
			if (!m_bAdded)
			{
				m_bAdded = true;
				World.Instance.Add(this, "PlayerScroll");
			}
			// Starts transparent and arms the timer; Update does the rest.
			Color = Color.Transparent;
			m_nightTimer = FADETONIGHT_TIME;
		}
		//-----------------------------------------------------------
		// FadeToNightSkip()
		//-----------------------------------------------------------
		public void FadeToNightSkip()
		{
			// Setting the timer just above zero lets the next Update jump past frame 60, where the
			// constant post-loop gives the final color; it has no effect once the timer is below
			// zero.
			if (m_nightTimer >= 0)
			{
				m_nightTimer = 0.0001f;
			}
		}
		//-----------------------------------------------------------
		// TestFadeToNight()
		//-----------------------------------------------------------
		[ConsoleMethod]
		public static void TestFadeToNight()
		{
			// Console hook that runs the night fade on the shared fader held by ScreenUtil.
			ScriptCommands.ScreenUtil.Fader.FadeToNight();
		}
		//-----------------------------------------------------------
		// RoundStart()
		//-----------------------------------------------------------
		public void RoundStart()
		{
			if (m_anim == null)
			{
				return;
			}
			// Every banner method also sets the resize mode back to ByXY, because the alliance
			// banners switch it to ByY.
			m_anim.PlayAnim("menu_round", false);
			m_anim.BaseResolutionAdjustSize = UISpriteWidget.BaseResolutionAdjust.ByXY;
			ResetTint();
			
			if (!m_bAddedAnim)
			{
				m_bAddedAnim = true;
				World.Instance.Add(m_anim, "PlayerScroll");
			}
		}
		//-----------------------------------------------------------
		// RoundPlayer()
		//-----------------------------------------------------------
		public void RoundPlayer(UnitArchetype.TeamColor t)
		{
			// The fight variant plays only while a round is starting and the player has map
			// placement 0; any other case, including no player, uses the no-fight variant.
			if (ScreenPlayLevel.IsStartingRound && ScreenPlayLevel.GetPlayer() != null && ScreenPlayLevel.GetPlayer().MapPlacement == 0)
			{
				m_anim.PlayAnim("menu_player_fight", false);
			}
			else
			{
				m_anim.PlayAnim("menu_player_nofight", false);
			}
			m_anim.BaseResolutionAdjustSize = UISpriteWidget.BaseResolutionAdjust.ByXY;
			// Tints are reset before part 44 takes the team color, so tints from an earlier banner
			// do not carry over.
			ResetTint();
			m_anim.SpriteObject.Parts[44].Tint = UnitArchetype.s_teamTints[(int)t];
			
			if (!m_bAddedAnim)
			{
				m_bAddedAnim = true;
				World.Instance.Add(m_anim, "PlayerScroll");
			}
		}
		//-----------------------------------------------------------
		// GameStart()
		//-----------------------------------------------------------
		public void GameStart()
		{
			// Clears the win and lose state and any held async ending before a new game.
			m_bIsGameWin = false;
			m_bIsGameLose = false;
			m_bDelayAsyncGameOver = false;
			m_winningPlayer = null;
			m_winningGeneral = null;
		}
		//-----------------------------------------------------------
		// GameLose()
		//-----------------------------------------------------------
		public void GameLose()
		{
			m_bIsGameWin = false;
			m_bIsGameLose = true;
			// In async games the ending is held until Update sees the turn-complete dialog close.
			if (ScreenPlayLevel.IsAsyncGame)
			{
				m_bDelayAsyncGameOver = true;
			}
			else
			{
				GameLoseInternal();
			}
		}
		//-----------------------------------------------------------
		// GameLoseInternal()
		//-----------------------------------------------------------
		public void GameLoseInternal()
		{
			// The dimming overlay, black at alpha 96 and applied at once, is skipped while a round
			// number or player banner is on screen.
			if ((ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_DISPLAY_PLAYER) &&
				(ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_DISPLAY_NUM))
			{
				Fade(Color.Transparent, new Color(0, 0, 0, 96), -1, false);
			}
			World.Instance.SoundManager.StopAll();
			ResetTint();
			m_anim.BaseResolutionAdjustSize = UISpriteWidget.BaseResolutionAdjust.ByXY;
			m_anim.PlayAnim("menu_gameover", false);
			
			if (!m_bAddedAnim)
			{
				m_bAddedAnim = true;
				World.Instance.Add(m_anim, "PlayerScroll");
			}
			// Runs after the game-over animation is set up.
			ScreenPlayLevel.GameOverPlayerLabel();
		}
		//-----------------------------------------------------------
		// GameWin()
		//-----------------------------------------------------------
		public void GameWin(UnitOwner winningPlayer)
		{
			m_bIsGameWin = true;
			m_bIsGameLose = false;
			m_winningPlayer = winningPlayer;
			if (ScreenPlayLevel.IsAsyncGame)
			{
				m_bDelayAsyncGameOver = true;
			}
			else
			{
				GameWinInternal(m_winningPlayer);
			}
		}
		//-----------------------------------------------------------
		// GameWinInternal()
		//-----------------------------------------------------------
		public void GameWinInternal(UnitOwner winningPlayer)
		{
			// The overlay is applied before the null checks below, so it still appears when the
			// victory animation cannot play.
			if ((ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_DISPLAY_PLAYER) &&
				(ScreenPlayLevel.RoundMode() != ScreenPlayLevel.Mode.ROUND_DISPLAY_NUM))
			{
				Fade(Color.Transparent, new Color(0, 0, 0, 96), -1, false);
			}
			
			// Without the widget, its sprite, the proxy or a winner, only the overlay is shown and
			// GameOverPlayerLabel is not called.
			if (m_anim == null || m_anim.SpriteObject == null || m_generalProxy == null ||
				winningPlayer == null)
			{
				return;
			}
			
			World.Instance.SoundManager.StopAll();
			
			ResetTint();
			m_anim.BaseResolutionAdjustSize = UISpriteWidget.BaseResolutionAdjust.ByXY;
			// Campaign games play "victory", all others "Victory_Multi"; part 90 then takes the
			// winner's color.
			if (ScreenPlayLevel.InCampaignMode)
			{
				m_anim.PlayAnim("victory", false);
			}
			else
			{
				m_anim.PlayAnim("Victory_Multi", false);
			}
			m_anim.SpriteObject.Parts[90].Tint = winningPlayer.Color;
			
			if (!m_bAddedAnim)
			{
				m_bAddedAnim = true;
				World.Instance.Add(m_anim, "PlayerScroll");
			}
			
			m_winningGeneral = winningPlayer.General;
			if (m_winningGeneral != null)
			{
				// The general leaves the film color environment and any running color change, and
				// is set to white at normal animation speed so it shows untinted in the victory
				// scene.
				Unit.RemoveGeneralFromFilmColorEnvironment(m_winningGeneral);
				m_winningGeneral.ClearChangeColorTo();
				m_winningGeneral.Color = Color.White;
				m_winningGeneral.AnimTimeScale = 1;
				m_winningGeneral.UpdateItemTint(Color.White);
				// The proxy draws this general again in the "PlayerScroll" layer.
				m_generalProxy.SourceActor = m_winningGeneral;
				
				if (m_winningGeneral.IsDemon() && m_winningGeneral.GetArchetype() != null)
				{
					m_winningGeneral.GetArchetype().Undemonify(m_winningGeneral);
				}
				World.Instance.Add(m_generalProxy, "PlayerScroll");
				
				// Face is refreshed with the owner's team color, or 0 when the general has no
				// owner.
				UnitArchetype_Shogun.UpdateFace(m_winningGeneral.SpriteObject, m_winningGeneral.GetOwner() != null ? m_winningGeneral.GetOwner().TeamColor : 0, false);
				if (m_winningGeneral.AnimSM != null && m_winningGeneral.SpriteObject != null)
				{
					// A no-interrupt state, whether current or active inside a sword chooser, is
					// overridden before the forced switch to "win".
					AnimState_NoInterrupt noInterrupt = m_winningGeneral.AnimSM.GetCurrentState() as AnimState_NoInterrupt;
					if (noInterrupt != null)
					{
						noInterrupt.Override();
					}
					else
					{
						AnimState_GeneralSwordChooser sw = m_winningGeneral.AnimSM.GetCurrentState() as AnimState_GeneralSwordChooser;
						if (sw != null && sw.ActiveState is AnimState_NoInterrupt)
						{
							(sw.ActiveState as AnimState_NoInterrupt).Override();
						}
					}
					m_winningGeneral.AnimSM.GoToState("win", true);
					// Advancing by zero seconds applies the new state before its camera track is
					// read.
					m_winningGeneral.SpriteObject.AdvanceAnim(0.0f);
					SpriteAnimData anim = m_winningGeneral.SpriteObject.Anims[m_winningGeneral.SpriteObject.GetAnimIndex("win")];
					SpriteAnimData.CameraTrack cameraTrack = (anim!=null) ? (anim.GetCameraTrack()) : null;
					if (cameraTrack != null)
					{
						// The camera box is centered on the track's position constants with the
						// track's scale constants as its size; the proxy position is those scales
						// times the sprite's original size, with Y negated.
						Vector2 generalCamSize = new Vector2(cameraTrack.m_scaleXConstant, cameraTrack.m_scaleYConstant);
						Vector2 generalCamPos = new Vector2(cameraTrack.m_scaleXConstant*m_winningGeneral.SpriteObject.OriginalSize.X, cameraTrack.m_scaleYConstant*m_winningGeneral.SpriteObject.OriginalSize.Y);
						Vector2 camPos = new Vector2(cameraTrack.m_posXConstant, cameraTrack.m_posYConstant);
						
						// Proxy size follows window height; for example, a window twice the base
						// height gives camScale 2 and a 56 by 56 proxy.
						float camScale = (float)World.Instance.Camera.WindowHeight/UISpriteWidget.BaseWindowHeight;
						m_generalProxy.Root = m_winningGeneral.SpriteObject.Parts[8];
						m_generalProxy.CamBB = new BoundingBox2D(camPos - .5f*generalCamSize, camPos + .5f*generalCamSize);
						m_generalProxy.Size = new Vector2(28*camScale, 28*camScale);
						m_generalProxy.Position = new Vector2(generalCamPos.X, -generalCamPos.Y);
					}
				}
			}
			
			ScreenPlayLevel.GameOverPlayerLabel();
		}
		
		//-----------------------------------------------------------
		// ResetTint()
		//-----------------------------------------------------------
		void ResetTint()
		{
			// Puts the four parts that the banner methods tint back to white.
			m_anim.SpriteObject.Parts[44].Tint = Color.White;
			m_anim.SpriteObject.Parts[90].Tint = Color.White;
			m_anim.SpriteObject.Parts[100].Tint = Color.White;
			m_anim.SpriteObject.Parts[101].Tint = Color.White;
		}
		//-----------------------------------------------------------
		// AllianceForm()
		//-----------------------------------------------------------
		public void AllianceForm(UnitArchetype.TeamColor t1, UnitArchetype.TeamColor t2)
		{
			ResetTint();
			m_anim.SpriteObject.Parts[100].Tint = UnitArchetype.s_teamTints[(int)t1];
			m_anim.SpriteObject.Parts[101].Tint = UnitArchetype.s_teamTints[(int)t2];
			m_anim.Enabled = true;
			// Alliance banners resize by Y only; the other banners set ByXY again.
			m_anim.BaseResolutionAdjustSize = UISpriteWidget.BaseResolutionAdjust.ByY;
			// When RandomInt returns 0 the first variant plays, otherwise the second.
			if (MathUtil.RandomInt(0, 2) == 0)
			{
				m_anim.PlayAnim("DeadlyAlliance_01", false);
			}
			else
			{
				m_anim.PlayAnim("DeadlyAlliance_02", false);
			}
			
			if (!m_bAddedAnim)
			{
				m_bAddedAnim = true;
				World.Instance.Add(m_anim, "PlayerScroll");
			}
		}
		//-----------------------------------------------------------
		// AllianceReject()
		//-----------------------------------------------------------
		public void AllianceReject(UnitArchetype.TeamColor t1, UnitArchetype.TeamColor t2)
		{
			ResetTint();
			m_anim.SpriteObject.Parts[100].Tint = UnitArchetype.s_teamTints[(int)t1];
			m_anim.SpriteObject.Parts[101].Tint = UnitArchetype.s_teamTints[(int)t2];
			m_anim.Enabled = true;
			m_anim.BaseResolutionAdjustSize = UISpriteWidget.BaseResolutionAdjust.ByY;
			// When RandomInt returns 0 the first reject variant plays, otherwise the second.
			if (MathUtil.RandomInt(0, 2) == 0)
			{
				m_anim.PlayAnim("DeadlyAlliance_Reject_01", false);
			}
			else
			{
				m_anim.PlayAnim("DeadlyAlliance_Reject_02", false);
			}
			
			if (!m_bAddedAnim)
			{
				m_bAddedAnim = true;
				World.Instance.Add(m_anim, "PlayerScroll");
			}
		}
		//-----------------------------------------------------------
		// AllianceBreak()
		//-----------------------------------------------------------
		public void AllianceBreak(UnitArchetype.TeamColor t1, UnitArchetype.TeamColor t2)
		{
			ResetTint();
			m_anim.SpriteObject.Parts[100].Tint = UnitArchetype.s_teamTints[(int)t1];
			m_anim.SpriteObject.Parts[101].Tint = UnitArchetype.s_teamTints[(int)t2];
			m_anim.Enabled = true;
			m_anim.BaseResolutionAdjustSize = UISpriteWidget.BaseResolutionAdjust.ByY;
			// When RandomInt returns 0 the first break variant plays, otherwise the second.
			if (MathUtil.RandomInt(0, 2) == 0)
			{
				m_anim.PlayAnim("DeadlyAlliance_Fail_01", false);
			}
			else
			{
				m_anim.PlayAnim("DeadlyAlliance_Fail_02", false);
			}
			
			if (!m_bAddedAnim)
			{
				m_bAddedAnim = true;
				World.Instance.Add(m_anim, "PlayerScroll");
			}
		}
		//-----------------------------------------------------------
		// Remove()
		//-----------------------------------------------------------
		public void Remove()
		{
			// Stops any running fade, then leaves the world only if this class added the fader.
			ClearChangeColorTo();
			if (m_bAdded)
			{
				World.Instance.Remove(this);
				m_bAdded = false;
			}
		}
		//-----------------------------------------------------------
		// RemovedFromWorld()
		//-----------------------------------------------------------
		public override void RemovedFromWorld()
		{
			base.RemovedFromWorld();
			m_bAdded = false;
			// The widget and the proxy go out with the fader, and the stored winner is dropped so
			// the next game starts clear.
			if (m_bAddedAnim)
			{
				m_bAddedAnim = false;
				World.Instance.Remove(m_anim);
			}
			World.Instance.Remove(m_generalProxy);
			m_winningGeneral = null;
			m_winningPlayer = null;
		}
		
		//-----------------------------------------------------------
		// GeneralProxy implementation
		//-----------------------------------------------------------
		class GeneralProxy : ActorProxy
		{
			/// <summary>
			/// Sprite part whose offset places the general on screen; GameWinInternal sets it to
			/// part 8.
			/// </summary>
			public SpritePart Root;
			/// <summary>
			/// Camera box from the "win" animation's camera track, used to map the root part's
			/// offset to window coordinates.
			/// </summary>
			public BoundingBox2D CamBB;
			
			public override void Render(Camera aCamera, GraphicsDevice aDevice)
			{
				if (SourceActor != null)
				{
					Sprite s = ((SpriteActor)SourceActor).SpriteObject;
					Vector2 origSize = ((SpriteActor)SourceActor).SpriteObject.Size;
					
					Vector2 offset = Root.PositionOffset;
					offset -= CamBB.Min;
					// Offset is turned into a 0 to 1 fraction of the box and then into pixels with
					// Y flipped; a box from (0,0) to (10,10) and an offset of (5,2.5) give
					// (640,540) on a 1280 by 720 window.
					Vector2 offsetAlpha = new Vector2(offset.X/(CamBB.Max.X-CamBB.Min.X), offset.Y/(CamBB.Max.Y-CamBB.Min.Y));
					offset.X = offsetAlpha.X*aCamera.WindowWidth;
					offset.Y = (aCamera.WindowHeight-offsetAlpha.Y*aCamera.WindowHeight);
					offset = aCamera.ScreenToWorld(offset);
					
					// The sprite is drawn at the proxy's size converted to world units, then its
					// earlier size is put back so the general itself is unchanged.
					s.Size = aCamera.ScreenSizeToWorldSize(this.Size);
					s.DirtyTransforms();
					
					PreRender();
					s.Render(aCamera, aDevice, offset, Vector2.One);
					PostRender();
					
					s.Size = origSize;
				}
			}
		}
	}
}
