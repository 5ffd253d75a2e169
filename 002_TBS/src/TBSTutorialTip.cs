/*
 * Tutorial tips for the turn-based game, built on TutorialTip. TBSTutorialTip sets shared defaults
 * and uses RequireButtonPress to choose between two modes. One is a blocking mode with a dimmed
 * backdrop and a bouncing continue button, dismissed by click, right-click or touch. The other is
 * a non-blocking speech-bubble mode that slides in and is drawn by hand. Start lifts the selected
 * unit and its target onto the "TutorialTip" layer and Stop puts them back, so each Start needs a
 * matching Stop. Subclasses supply text and images and decide from the level's player, selected
 * unit and order counts when a tip may appear (HasRequirements) and when it is done
 * (HasPerformed).
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Anim;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using AngelXNA.Util;
using TBS.ScriptCommands;
using AngelXNA.Input;
using TBS.Properties;
using Curve = Microsoft.Xna.Framework.Curve;
using CurveKey = Microsoft.Xna.Framework.CurveKey;

namespace TBS
{
	/// <summary>
	/// A tutorial tip that supports TBS features like being selected
	/// </summary>
	public class TBSTutorialTip : TutorialTip
	{
		#region Static Members
		/// <summary>
		/// Shared by all tips and built lazily by the first constructor: a slide-in curve for the
		/// non-blocking mode and a cycling scale curve for the continue button.
		/// </summary>
		protected static Curve s_tipPosYCurve = null;
		protected static Curve s_btnBounceCurve = null;
		#endregion

		private const int YOFFSET = -110;

		#region Add one
		//Add any extra features such as highlighting the selected unit or not being able to select units while this is up
		protected bool DisableUnitSelect = false;
		/// <summary>
		/// When set, Start moves the player's selected unit onto the "TutorialTip" layer and Stop
		/// restores its saved draw order; InitActionRequired clears both highlight flags.
		/// </summary>
		protected bool HighlightSelectedActor = true;
		protected bool HighlightTargetActor = true;

		//Actors that have been manipulated to ensure that they are drawn while this is up (Like the selected actor or the target actor) 
		protected Actor m_selActor = null;
		protected Actor m_trgActor = null;

		//Layers for the above manipulations
		protected int m_oldSelLayer = 0;
		protected int m_oldTrgLayer = 0;
		#endregion

		#region Background Data
		/// <summary>
		/// Built once by the first constructor and shared by every instance; the backdrop and
		/// button are used only in button-press mode, the bubble texture only in the other mode.
		/// </summary>
		private static Microsoft.Xna.Framework.Graphics.Texture2D s_bgTexture = null;
		private static UIWidget s_bkgd = null;
		private static UISpriteWidget s_continueButton = null;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public TBSTutorialTip() : base()
		{
			// These defaults give a blocking tip that needs a continue press; subclass
			// constructors run after this one and may change any of them.
			RequireButtonPress = true;
			BackgroundColor = Color.Transparent;
			DisableScreen = true;
			DisplayDuration = 5.5f;
			FontName = "TutorialTip";
			LineSpacing = 0;
			HorizontalAlignment = TextActor.Alignment.Left;
			VerticalAlignment = UILabel.VerticalAlignmentType.Top;

			ClientDock = AngelXNA.UI.UIWidget.ClientDockType.MiddleCenter;
			ClientPosition = new Vector2(0, -110);

			//Prepare background:
			if (s_bkgd == null)
			{
				// The backdrop is black at alpha 148 of 255; after the two adjustments below it
				// sits at (-2,-2) with size 1284x784, scaled by screen width.
				s_bkgd = new AngelXNA.UI.UIWidget();
				s_bkgd.SetSprite("white");
				s_bkgd.Color = new Color(0, 0, 0, 148);
				s_bkgd.ScreenSize = new Vector2(1282, 782);
				s_bkgd.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.TopLeft;
				s_bkgd.ClientPosition = Vector2.Zero;
				s_bkgd.ClientPosition = new Vector2(-2, -2);
				s_bkgd.ScreenSize += new Vector2(2, 2);
				s_bkgd.BaseResolutionAdjustSize = AngelXNA.UI.UIWidget.BaseResolutionAdjust.ByX;
			}
			//Prepare Speech Bubble:
			if (s_bgTexture == null)
			{
				s_bgTexture = World.Instance.LoadContent<Texture2D>(@"FX\SpeechBubble");
			}
			//Preparing button:
			if (s_continueButton == null)
			{
				s_continueButton = new AngelXNA.UI.UISpriteWidget();
				s_continueButton.LoadASEFile("Anims\\UI\\Buttons.ase", true);
				s_continueButton.PlayAnim("AIFastForward_Idle", false);
				s_continueButton.BaseResolutionAdjustPosition = AngelXNA.UI.UIWidget.BaseResolutionAdjust.None;
				s_continueButton.BaseResolutionAdjustSize = AngelXNA.UI.UIWidget.BaseResolutionAdjust.None;
				// Fixed size and position that ignore base-resolution scaling, docked bottom right
				// using the MobileButton layout constants.
				s_continueButton.ScreenSize = new Vector2(MobileButton.BTN_SIZE, MobileButton.BTN_SIZE);
				s_continueButton.ClientDock = UIWidget.ClientDockType.BottomRight;
				s_continueButton.ClientPosition = new Vector2(-MobileButton.OFFSET_X - MobileButton.BTN_SIZE / 2, -MobileButton.OFFSET_Y);
			}

			//Animate the text at the start
			if (s_tipPosYCurve == null)
			{
				// Scale rises from 0 to an overshoot of 1.1 at time 0.2 and settles at 1.0 by 0.3;
				// past the last key, XNA's default Constant loop holds it at 1.0.
				s_tipPosYCurve = new Curve();

				s_tipPosYCurve.Keys.Add(new CurveKey(0f, 0.0f));
				s_tipPosYCurve.Keys.Add(new CurveKey(0.2f, 1.1f));
				s_tipPosYCurve.Keys.Add(new CurveKey(0.3f, 1.0f));
			}

			//Animate the button 
			if (s_btnBounceCurve == null)
			{
				// Cycle looping repeats the 1.0 to 1.25 to 1.0 pulse every 0.6 units of time, so
				// the button keeps bouncing for as long as it is shown.
				s_btnBounceCurve = new Curve();
				s_btnBounceCurve.PreLoop = CurveLoopType.Cycle;
				s_btnBounceCurve.PostLoop = CurveLoopType.Cycle;

				s_btnBounceCurve.Keys.Add(new CurveKey(0f, 1.0f));
				s_btnBounceCurve.Keys.Add(new CurveKey(0.3f, 1.25f));
				s_btnBounceCurve.Keys.Add(new CurveKey(0.6f, 1.0f));
			}

		}

		/// <summary>
		/// A tip may trigger only on a ScreenPlayLevel that is not paused, is in ROUND_PLAY or
		/// ROUND_ENTER mode, and whose current player is a UnitOwner_Player.
		/// </summary>
		public override bool Triggerable
		{
			get
			{
				ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
				if (level == null || level.IsPaused() ||
					(level.GetMode() != ScreenPlayLevel.Mode.ROUND_PLAY && level.GetMode() != ScreenPlayLevel.Mode.ROUND_ENTER) ||
					!(level.GetCurrentPlayer() is UnitOwner_Player))
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Turns the tip into a non-blocking prompt: the screen stays usable, no continue press is
		/// needed, DisplayDuration is -1, the background is half-transparent black, and nothing is
		/// highlighted. Callers that need another duration, such as TT_EndTurn, assign it after
		/// this call.
		/// </summary>
		protected void InitActionRequired()
		{
			DisableScreen = false;
			DisplayDuration = -1f;
			RequireButtonPress = false;
			BackgroundColor = new Color(0, 0, 0, 128);
			PostPerformDisplayDuration = 0.25f;
			NextTipDelay = 0.25f;
			HighlightSelectedActor = false;
			HighlightTargetActor = false;
		}

		public override void Start()
		{
			// The dimming backdrop goes with the continue button only; Stop removes it under the
			// same condition.
			if (RequireButtonPress)
				World.Instance.Add(s_bkgd, "TutorialTipBkgd");

			if (DisableUnitSelect)
				ScreenPlayLevel.DisableUnitSelect = true;

			// The unit's draw order is saved before it is lifted, so Stop can put it back with
			// UpdateLayer.
			if (HighlightSelectedActor)
			{
				m_selActor = ScreenPlayLevel.GetPlayerSelectedUnit();
				if (m_selActor != null)
				{
					m_oldSelLayer = m_selActor.Layer.DrawOrder;
					World.Instance.UpdateLayer(m_selActor, ("TutorialTip"));
				}
			}

			if (HighlightTargetActor)
			{
				// The target is read from the selected unit whatever HighlightSelectedActor is; a
				// GetRawTarget result that is not an Actor is left unhighlighted.
				Unit selUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
				if (selUnit != null)
					m_trgActor = selUnit.GetRawTarget() as Actor;

				if (m_trgActor != null)
				{
					m_oldTrgLayer = m_trgActor.Layer.DrawOrder;
					World.Instance.UpdateLayer(m_trgActor, "TutorialTip");
				}
			}

			base.Start();

			// Runs after base.Start; when s_button exists it gets the shared bounce curve on both
			// axes.
			if (RequireButtonPress && s_button != null)
			{
				//Animate the buttons
				s_button.Bounce = true;
				s_button.BounceCurveX = s_btnBounceCurve;
				s_button.BounceCurveY = s_btnBounceCurve;
			}
		}

		public override void Update(GameTime aTime)
		{
			base.Update(aTime);
			// Button mode updates the two button widgets, while the other mode animates the tip's
			// own position instead.
			if (RequireButtonPress)
			{
				//update continue button
				if (s_button != null)
				{
					s_button.Update(aTime);
				}

				if (s_continueButton != null)
				{
					s_continueButton.Update(aTime);
					s_continueButton.ClientPosition = s_continueButton.ClientPosition;
				}
			}
			else
			{
				// Only non-blocking tips slide: Y is -110 scaled by the curve, for example -121 at
				// DisplayTime 0.2 and -110 from 0.3 on.
				if (!DisableScreen)
				{
					//Do a small little slide up and down
					ClientPosition = new Vector2(0, -110f * s_tipPosYCurve.Evaluate(DisplayTime));
				}

			}
		}

		public override void Stop()
		{
			// Mirrors Start: each change made there under a flag is undone here under the same
			// flag before base.Stop.
			if (RequireButtonPress)
				World.Instance.Remove(s_bkgd);


			if (DisableUnitSelect)
				ScreenPlayLevel.DisableUnitSelect = false;

			if (HighlightSelectedActor && m_selActor != null)
			{
				World.Instance.UpdateLayer(m_selActor, m_oldSelLayer);
				m_selActor = null;
			}

			if (HighlightTargetActor && m_trgActor != null)
			{
				World.Instance.UpdateLayer(m_trgActor, m_oldTrgLayer);
				m_trgActor = null;
			}

			base.Stop();
		}

		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{
			// BeginEvent and EndEvent bracket the whole method and must stay paired on every path.
			PIXTools.BeginEvent("TutorialTip:Render");
			if (RequireButtonPress)
			{
				// The continue button is drawn over the base tip, and only when no gamepad is
				// connected.
				base.Render(aCamera, aDevice);

				//Draw the continue button CB
				if (s_continueButton != null && !InputManager.Instance.IsGamePadConnected())
				{
					s_continueButton.Render(aCamera, aDevice);
				}
			}
			else
			{
				// The bubble is 60 by 40 larger than the tip's resolution-adjusted size and
				// centered on its position. For example, a 200x100 tip gives a 260x140 fill. With
				// t = 2 the border is 264x146, drawn from 2 left and 2 up, so the white rim shows
				// 2 on the left, top and right and 4 below.
				float borderWidth = 1.0f;
				Vector2 srcSize = new Vector2(this.ResolutionAdjustedScreenSize.X + borderWidth*60, this.ResolutionAdjustedScreenSize.Y + borderWidth*40);
				Vector2 srcPos = this.ResolutionAdjustedScreenPosition - srcSize/2;
				float t = 2.0f;
				Vector2 borderSize = srcSize + new Vector2(2.0f * t, 3.0f * t);
				Vector2 fillSize = srcSize;
				Vector2 offset = new Vector2(-t, -t);
				// Each scale is the target size divided by the texture size, so the bubble texture
				// is stretched to exactly those pixel sizes.
				Vector2 textureSize = new Vector2(s_bgTexture.Width, s_bgTexture.Height);

				// The white border is drawn first, then the black fill over it, then the label
				// text on top; reordering would hide the fill or the text.
				World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);

				//Draw border in white
				World.Instance.RenderStateManager.Draw(s_bgTexture, srcPos + offset, null, Color.White, 0, Vector2.Zero, borderSize / textureSize, SpriteEffects.None, 0);

				//Draw fill
				World.Instance.RenderStateManager.Draw(s_bgTexture, srcPos, null, Color.Black, 0, Vector2.Zero, fillSize / textureSize, SpriteEffects.None, 0);

				LabelRender(aCamera, aDevice);
			}

			PIXTools.EndEvent();
		}

		/// <summary>
		/// Handles mobile touches. (id is 0 based)
		/// </summary>
		/// <returns>true if this event is consumed by the tip.</returns>
		public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
		{
			//check continue button
			if (RequireButtonPress && (s_continueButton != null && s_continueButton.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) ||
				s_button != null && s_button.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates)))
			{
				// Moving DisplayTime one past DisplayDuration is how each dismissal path here ends
				// the tip; a touch is consumed only in button-press mode.
				DisplayTime = DisplayDuration + 1;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles mouse click events.
		/// @param pos The float position of the click in screen coordinates.
		/// </summary>
		public override bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
		{
			//Update continue button
			if (RequireButtonPress)
			{
				//Right mouse button
				if (button == InputManager.MouseButton.Right)
				{
					// A right click anywhere dismisses a button-press tip, but a left click must
					// hit the continue button or s_button.
					DisplayTime = DisplayDuration + 1;
					return true;
				}
				//Left mouse button
				else if (button == InputManager.MouseButton.Left)
				{
					//check continue button:
					if (s_continueButton != null && s_continueButton.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) ||
						s_button != null && s_button.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
					{
						DisplayTime = DisplayDuration + 1;
						return true;
					}
				}
			}
			// Non-button tips never consume mouse clicks, which leaves them to the game.
			return false;
		}
	}

	/// <summary>
	/// End-turn prompt shown once enough orders are used. It is done when an EndRound message
	/// arrives, when a positive display time runs out, or when the AI is up or a game script is
	/// running.
	/// </summary>
	public class TT_EndTurn : TBSTutorialTip, IMessageListener
	{
		private bool m_bGotMessage = false;
		private int m_ordersUsed;
		private float m_delayTime;

		/// <summary>
		/// Defaults are a 5 second delay after the last tip and DisplayDuration -1, which disables
		/// the timeout exit in HasPerformed.
		/// </summary>
		protected TT_EndTurn( int ordersUsed ) : this( ordersUsed, 5f, -1f ) { }
		protected TT_EndTurn( int ordersUsed, float delayTime, float displayDuration )
		{
			InitActionRequired();
			m_ordersUsed = ordersUsed;
			m_delayTime = delayTime;

			// DisplayDuration is set after InitActionRequired so the caller's value replaces the
			// -1 assigned there.
			m_hasRequirementsDuration = 1.5f;
			DisplayDuration = displayDuration;
		}

		public override bool Triggerable
		{
			get
			{
				// Replaces the base checks and needs only the level's player to be
				// UnitOwner_Player, whatever the mode or pause state.
				return (ScreenPlayLevel.GetPlayer() is UnitOwner_Player);
			}
		}

		public override void Start()
		{
			// Contents are rebuilt on each Start so the image matches the input device connected
			// at that moment.
			Clear();

			AddText(AllResources.TT_ENDTURN);
			if (AngelXNA.Input.InputManager.Instance.IsGamePadConnected())
			{
				AddImage(Screen.GetButtonImageName(AngelXNA.Input.InputManager.GamePadButton.Y));
			}
			else
			{
				AddImage("Mobile" + "/" + "endturn_icon");
			}

			PlaySound = true;

			base.Start();
			// The flag is reset before subscribing so an EndRound from an earlier display doesn't
			// count; Stop unsubscribes to match.
			m_bGotMessage = false;
			Switchboard.Instance.Subscribe(Messages.EndRound.Name, this);
		}

		public override void Stop()
		{
			Switchboard.Instance.Unsubscribe(Messages.EndRound.Name, this);
			base.Stop();
		}

		public void ReceiveMessage(Message message)
		{
			if (message != null && message.Name == Messages.EndRound.Name)
				m_bGotMessage = true;
		}

		/// <summary>
		/// Waits m_delayTime seconds after the manager's last seen tip before checking anything
		/// else.
		/// </summary>
		public override bool HasRequirements()
		{
			//delay the tip slightly after the last one
			if ((DateTime.Now - TutorialTipManager.Instance.LastTipSeenTime).TotalSeconds < m_delayTime)
				return false;

			UnitOwner owner = ScreenPlayLevel.GetPlayer();
			if (owner != null)
			{
				// Not while the selected unit is acting or choosing a target.
				Unit u = owner.GetSelectedUnit();
				if(u != null)
				{
					if (u.GetMode() == Unit.Modes.ACTION || u.GetMode() == Unit.Modes.TARGET_SELECT)
						return false;
				}
				
				// Orders used is OrdersPerTurn minus remaining; for example, 3 per turn with 1
				// left is 2 used, which meets an m_ordersUsed of 2.
				if ((owner.OrdersPerTurn - ScreenPlayLevel.GetOrdersRemaining()) >= m_ordersUsed)
				{
					return true;
				}
			}

			return false;
		}

		public override bool HasPerformed()
		{
			if (m_bGotMessage)
				return true;

			// Only a positive DisplayDuration can time out, and PlaySound is cleared on this exit.
			if (DisplayDuration > 0 && DisplayTimeComplete)
			{
				PlaySound = false;
				return true;
			}

			//if its the ai turn, take any excuse to remove the tip
			UnitOwner owner = ScreenPlayLevel.GetPlayer();
			// && binds first, so a running game script ends the tip whatever the owner is.
			if (owner != null && owner is UnitOwner_AI || ScreenPlayLevel.IsRunningGameScript)
				return true;

			return false;
		}
	}

	/// <summary>
	/// Explains the move radius while the selected unit executes an order, pausing the radius
	/// through the static Unit flag and lifting its preview actor onto the "TutorialTip" layer.
	/// </summary>
	public class TT_MoveRadius : TBSTutorialTip
	{
		int m_moveLayer = 0;
		RadiusActor m_moveActor = null;

		public TT_MoveRadius()
		{
			AddText(AllResources.TT_MOVERADIUS);
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (u != null && u.IsExecutingOrder)
				return true;

			return false;
		}

		public override void Start()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (u != null)
			{
				// Stop clears the pause and restores the saved draw order only if m_moveActor was
				// set here.
				Unit.s_bMoveRadiusPause = true;
				m_moveActor = u.MoveRadiusPreviewActor;
				m_moveLayer = m_moveActor.Layer.DrawOrder;
				World.Instance.UpdateLayer(m_moveActor, ("TutorialTip"));
			}

			base.Start();
		}

		public override void Stop()
		{
			if (m_moveActor != null)
			{
				Unit.s_bMoveRadiusPause = false;
				World.Instance.UpdateLayer(m_moveActor, m_moveLayer);
				m_moveActor = null;
			}

			base.Stop();
		}
	}

	/// <summary>
	/// Action prompt that is done once the selected cavalry unit is executing an order; Start first
	/// preselects the living actor named "Cavalry".
	/// </summary>
	public class TT_UseCavalry : TBSTutorialTip
	{
		public TT_UseCavalry()
		{
			AddText(AllResources.TT_USECAVALRY);
			InitActionRequired();
		}

		public override bool HasPerformed()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (u != null && u.IsExecutingOrder && u.GetArchetype() is UnitArchetype_Cavalry)
				return true;

			return false;
		}

		public override void Start()
		{
			Unit cav = Actor.GetNamed("Cavalry") as Unit;
			// SetSelection is skipped when no living unit has that name, which leaves the current
			// selection as it is.
			if(cav != null && ! cav.IsDead())
				SelectedActor.Instance.SetSelection(cav, true);

			base.Start();
		}
	}

	public class TT_MoveAnotherUnit : TBSTutorialTip
	{
		public TT_MoveAnotherUnit()
		{
			AddText(AllResources.TT_MOVEANOTHERUNIT);
			DisableScreen = false;
		}

		public override bool HasRequirements()
		{
			//delay the tip slightly after the last one
			if ((DateTime.Now - TutorialTipManager.Instance.LastTipSeenTime).TotalSeconds < 10)
				return false;

			UnitOwner owner = ScreenPlayLevel.GetPlayer();
			// After a 10 second delay, this needs exactly one order used this turn, a single
			// opponent with exactly two living units, and no selected unit mid-order.
			if (owner != null && owner.OrdersPerTurn - 1 == ScreenPlayLevel.GetOrdersRemaining() && owner.Opponents.Count == 1 && owner.Opponents[0].AliveUnits.Count == 2)
			{
				Unit u = owner.GetSelectedUnit();
				if (u == null || !u.IsExecutingOrder)
				{
					return true;
				}
			}

			return false;
		}
	}

	public class TT_DeactivateNoAct : TBSTutorialTip
	{
		public TT_DeactivateNoAct()
		{
			InitActionRequired();
		}

		public override bool HasRequirements()
		{
			//delay the tip slightly after the last one
			if ((DateTime.Now - TutorialTipManager.Instance.LastTipSeenTime).TotalSeconds < 8)
				return false;

			UnitOwner owner = ScreenPlayLevel.GetPlayer();
			if (owner != null)
			{
				Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
				if(u != null && u.IsExecutingOrder && u.GetArchetype() is UnitArchetype_Infantry)
				{
					// Fires when a selected infantry unit mid-order has moved more than 90% of
					// MoveLeft from where the move began, for example past 4.5 with MoveLeft 5.
					if((u.Position - u.StartMovePosition).Length() > 0.9f * u.MoveLeft)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Done once the selected infantry unit stops executing its order.
		/// </summary>
		public override bool HasPerformed()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (u != null && !u.IsExecutingOrder && u.GetArchetype() is UnitArchetype_Infantry)
				return true;

			return false;
		}

		public override void Start()
		{
			// The prompt image is chosen by device, gamepad first, then mouse, then touch, and is
			// rebuilt on each Start so it follows the device present now.
			Clear();

			AddText(AllResources.TT_DEACTIVATE_NOACT1);
			if (AngelXNA.Input.InputManager.Instance.IsGamePadConnected())
			{
				AddImage(Screen.GetButtonImageName(AngelXNA.Input.InputManager.GamePadButton.X));
			}
			else if(AngelXNA.Input.InputManager.Instance.IsMouseConnected())
			{
				AddImage("UI" + "/" + "MouseRightBtn");
			}
			else
			{
				AddImage("Mobile" + "/" + "hold_icon_mobile");
			}

			AddText(AllResources.TT_DEACTIVATE_NOACT2);
			base.Start();
		}
	}

	public class TT_EndTurnGentle : TBSTutorialTip
	{
		/// <summary>
		/// Unlike TT_EndTurn, contents are built once here, so the image reflects the device
		/// present at construction.
		/// </summary>
		public TT_EndTurnGentle()
		{
			AddText(AllResources.TT_ENDTURN);
			if (AngelXNA.Input.InputManager.Instance.IsGamePadConnected())
			{
				AddImage(Screen.GetButtonImageName(AngelXNA.Input.InputManager.GamePadButton.Y));
			}
			else
			{
				AddImage("Mobile" + "/" + "endturn_icon");
			}

			DisableScreen = false;
			RequireButtonPress = false;
		}

		public override bool Triggerable
		{
			get
			{
				return (ScreenPlayLevel.GetPlayer() is UnitOwner_Player);
			}
		}

		public override bool HasRequirements()
		{
			//delay the tip slightly after the last one
			if ((DateTime.Now - TutorialTipManager.Instance.LastTipSeenTime).TotalSeconds < 8)
				return false;

			UnitOwner owner = ScreenPlayLevel.GetPlayer();
			// Shown 8 seconds after the last tip once at least two orders are used, for example
			// OrdersPerTurn 3 with 1 remaining.
			if (owner != null && (owner.OrdersPerTurn - ScreenPlayLevel.GetOrdersRemaining()) >= 2)
			{
				return true;
			}

			return false;
		}

		public override bool HasPerformed()
		{
			//if its the ai turn, take any excuse to remove the tip
			UnitOwner owner = ScreenPlayLevel.GetPlayer();
			// Reports done only when the level's player is an AI owner.
			if (owner != null && owner is UnitOwner_AI)
				return true;

			return false;
		}
	}

	public class TT_SelectTheGeneral : TBSTutorialTip
	{
		public TT_SelectTheGeneral()
		{
			InitActionRequired();
			AddText(AllResources.TT_SELECTGENERAL);
		}

		public override bool HasPerformed()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Done as soon as a unit with the Shogun archetype is selected.
			if (u != null && u.GetArchetype() is UnitArchetype_Shogun)
				return true;

			return false;
		}
	}

	public class TT_GeneralPowerful : TBSTutorialTip
	{

		public TT_GeneralPowerful()
		{
			AddText(AllResources.TT_GENERALPOWERFUL1);
			AddImage("UI" + "\\" + "scroll_attack");
			AddText(AllResources.TT_GENERALPOWERFUL2);
			AddImage("UI" + "\\" + "scroll_defense");
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Needs a selected Shogun with the selection locked.
			if (u != null && u.GetArchetype() is UnitArchetype_Shogun && SelectedActor.Instance.IsLocked)
				return true;

			return false;
		}

		public override void Start()
		{
			// PlayerScroll is lifted to the tip layer while shown, and Stop restores its default
			// layer.
			PlayerScroll.Instance.UpdateLayer("TutorialTip");
			base.Start();
		}

		public override void Stop()
		{
			PlayerScroll.Instance.RestoreDefaultLayer();
			base.Stop();
		}
	}

	public class TT_GeneralLose : TBSTutorialTip
	{
		public TT_GeneralLose()
		{
			AddText(AllResources.TT_GENERALLOSE);
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (u != null && u.GetArchetype() is UnitArchetype_Shogun && SelectedActor.Instance.IsLocked)
				return true;

			return false;
		}
	}
	
	/// <summary>
	/// Base for the attack tips: it lifts the selected unit's flag and its target's flag onto
	/// "TutorialTip", and Stop returns both to the "Units" layer by name rather than a saved draw
	/// order.
	/// </summary>
	public class TT_ShowFlags : TBSTutorialTip
	{
		UnitFlag m_selFlag = null;
		UnitFlag m_trgFlag = null;

		public TT_ShowFlags()
		{
			HighlightSelectedActor = true;
			HighlightTargetActor = true;
		}

		public override void Start()
		{
			Unit selUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if(selUnit != null && selUnit.Flag != null)
			{
				m_selFlag = selUnit.Flag;
				World.Instance.UpdateLayer(m_selFlag, ("TutorialTip"));
			}

			if (selUnit != null && selUnit.GetTarget() != null && selUnit.GetTarget().Flag != null)
			{
				m_trgFlag = selUnit.GetTarget().Flag;
				World.Instance.UpdateLayer(m_trgFlag, "TutorialTip");
			}

			base.Start();
		}

		public override void Stop()
		{
			if(m_selFlag != null)
			{
				World.Instance.UpdateLayer(m_selFlag, "Units");
				m_selFlag = null;
			}

			if (m_trgFlag != null)
			{
				World.Instance.UpdateLayer(m_trgFlag, "Units");
				m_trgFlag = null;
			}

			base.Stop();
		}
	}

	public class TT_AttackTargetHealth : TT_ShowFlags
	{
		public TT_AttackTargetHealth()
		{
			AddText(AllResources.TT_ATTACKTARGETHEALTH);
		}

		public override bool HasRequirements()
		{
			Unit selUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			// The selected unit must be choosing an attack target and already have one.
			if (selUnit != null && selUnit.GetTargetModeAction() == UnitAction.Types.ATTACK && selUnit.GetTarget() != null)
			{
				return true;
			}

			return false;
		}
	}

	public class TT_AttackDeathFlag : TT_ShowFlags
	{
		public TT_AttackDeathFlag()
		{
			AddText(AllResources.TT_ATTACKDEATHFLAG);
		}

		public override bool HasRequirements()
		{
			Unit selUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (selUnit != null && selUnit.GetTargetModeAction() == UnitAction.Types.ATTACK && selUnit.GetTarget() != null)
			{
				UnitAction_Attack attack = selUnit.GetAction(UnitAction.Types.ATTACK) as UnitAction_Attack;
				int dmg = 0;
				int hitchance = 0;
				// True only when the computed damage would take the target to 0 health or less,
				// for example Health 3 and dmg 3; if CalcTargetDamage returns false the tip stays
				// hidden.
				if (attack != null && attack.CalcTargetDamage(selUnit, selUnit.GetTarget(), out dmg, out hitchance))
				{
					if(selUnit.GetTarget().Health - dmg <= 0)
						return true;
				}
			}

			return false;
		}
	}

	public class TT_WeakenedAttack : TBSTutorialTip
	{
		UnitFlag m_selFlag = null;

		public TT_WeakenedAttack()
		{
			HighlightSelectedActor = true;
			HighlightTargetActor = true;
			AddText(AllResources.TT_WEAKENEDATTACK);
		}

		public override bool HasRequirements()
		{
			Unit selUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Any selected unit choosing an attack while at 3 health or less.
			if (selUnit != null && selUnit.GetTargetModeAction() == UnitAction.Types.ATTACK && selUnit.Health <= 3)
			{
				return true;
			}

			return false;
		}

		public override void Start()
		{
			// Lifts only the selected unit's flag; the target actor itself is lifted by the base
			// highlighting.
			Unit selUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (selUnit != null && selUnit.Flag != null)
			{
				m_selFlag = selUnit.Flag;
				World.Instance.UpdateLayer(m_selFlag, ("TutorialTip"));
			}

			base.Start();
		}

		public override void Stop()
		{
			if (m_selFlag != null)
			{
				World.Instance.UpdateLayer(m_selFlag, "Units");
				m_selFlag = null;
			}

			base.Stop();
		}
	}

	/// <summary>
	/// Non-blocking tip shown whenever any unit is selected.
	/// </summary>
	public class TT_Scroll1 : TBSTutorialTip
	{
		public TT_Scroll1()
		{
			AddText(AllResources.TT_SCROLL1A);
			AddImage("UI" + "\\" + "scroll_attack");
			AddText(AllResources.TT_SCROLL1B);
			AddImage("UI" + "\\" + "scroll_defense");

			RequireButtonPress = false;
			DisableScreen = false;
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (u != null)
				return true;

			return false;
		}

		public override void Start()
		{
			base.Start();
		}

		public override void Stop()
		{
			base.Stop();
		}
	}

	/// <summary>
	/// Same trigger as TT_Scroll1, with three text parts around the attack and defense scroll
	/// images.
	/// </summary>
	public class TT_UnitStats : TBSTutorialTip
	{

		public TT_UnitStats()
		{
			AddText(AllResources.TT_UNITSTATSA);
			AddImage("UI" + "\\" + "scroll_attack");
			AddText(AllResources.TT_UNITSTATSB);
			AddImage("UI" + "\\" + "scroll_defense");
			AddText(AllResources.TT_UNITSTATSC);

			RequireButtonPress = false;
			DisableScreen = false;
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (u != null)
				return true;

			return false;
		}

		public override void Start()
		{
			base.Start();
		}

		public override void Stop()
		{
			base.Stop();
		}
	}

	public class TT_GeneralNotActivatable : TBSTutorialTip
	{
		public TT_GeneralNotActivatable()
		{
			AddText(AllResources.TT_GENERALNOTACTIVATABLE);
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			// A selected Shogun for which IsOrderable reports false.
			if (u != null && u.GetArchetype() is UnitArchetype_Shogun && ! u.IsOrderable)
				return true;

			return false;
		}
	}

	public class TT_General2AP : TBSTutorialTip
	{
		public TT_General2AP()
		{
			AddText(AllResources.TT_GENERAL2AP);
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Only a selected Shogun qualifies.
			if (u == null || !(u.GetArchetype() is UnitArchetype_Shogun))
				return false;

			// Shows once the Shogun has used an action and may take more than one per round.
			if (u.ActionCount > 0 && u.ActionsPerRound > 1)
				return true;

			if (u.IsAwakenedShogun() && !u.IsExecutingOrder)
			{
				// Otherwise, for an awakened Shogun not mid-order, shows when GetMoveRemaining is
				// below MoveLeft or MoveLeft is below the archetype's m_moveRange.
				if (u.GetMoveRemaining() < u.MoveLeft ||
					u.MoveLeft < u.GetArchetype().m_moveRange )
				{
					return true;
				}
			}

			return false;
		}
	}
}
