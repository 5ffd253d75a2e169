/*
 * Tutorial hints for a turn-based battle: speech-bubble tips pinned to actors, plain screen tips,
 * and script commands that wait on game conditions. Each tip is polled through HasRequirements,
 * which tests the player's selected unit and, for bubble tips, stores the actor the bubble points
 * at. Start then builds the bubble and fills its label with text and an icon for the gamepad,
 * mouse or touch input in use, HasPerformed decides when the tip is done, and Stop tears it down.
 * TT_CommandWrapper and TT_WaitForCommand let a script Command run as a tip, with a second command
 * as the trigger.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using AngelXNA.Input;
using AngelXNA.UI;

namespace TBS
{
	#region BubbleTip
	//-- Base class for bubble tips.
	public class BubbleTip : TBSTutorialTip
	{
		/// <summary>
		/// Set by HasRequirements or SetTargetFlag and read by Start; no bubble is built while it
		/// is null, and Stop clears it.
		/// </summary>
		protected AngelXNA.Actors.Actor m_targetActor = null;
		protected string m_text = null;
		protected TBS.ScriptCommands.SpeechBubbleActor m_speechBubble = null;
		protected TBS.ScriptCommands.SpeechBubbleActor.TailDir m_preferredDir;

		/// <summary>
		/// False by default, so Render draws nothing and only the bubble actor added to the "UI"
		/// layer is seen.
		/// </summary>
		protected bool m_bUseBaseRendering = false;
		protected TBS.ScriptCommands.SpeechBubbleActor.Category m_category = TBS.ScriptCommands.SpeechBubbleActor.Category.ENVIRO_HINT;

		/// <summary>
		/// Passed to the bubble twice in its constructor. It also makes Start set a display time
		/// and a bubble duration, and lets Stop leave the bubble in the world.
		/// </summary>
		protected bool m_bAllowOtherTutorialTipsToTrigger = false;

		public BubbleTip()
		{
			HighlightSelectedActor = false;
			HighlightTargetActor = false;
			RequireButtonPress = false;
			DisableScreen = false;
			DisplayDuration = 3.3f;	// Longer for bubble tips since they're more passive
            PlaySound = false;
			m_bUseBaseRendering = false;

			m_category = TBS.ScriptCommands.SpeechBubbleActor.Category.ENVIRO_HINT;
			m_preferredDir = TBS.ScriptCommands.SpeechBubbleActor.TailDir.DOWN;
		}

		public override void Start()
		{
			if( m_targetActor != null )
			{
				// Make a speech bubble actor

				TBS.ScriptCommands.SpeechBubble.BubbleType eType = TBS.ScriptCommands.SpeechBubble.BubbleType.ENVIRO_HINT;
				// Only the SPEECH category maps to the SCRIPTBLOCKING_IGNOREINPUT bubble type;
				// every other category keeps ENVIRO_HINT.
				if( m_category == TBS.ScriptCommands.SpeechBubbleActor.Category.SPEECH	) 
					eType = TBS.ScriptCommands.SpeechBubble.BubbleType.SCRIPTBLOCKING_IGNOREINPUT;

				m_speechBubble = new TBS.ScriptCommands.SpeechBubbleActor(m_targetActor, m_text, m_bAllowOtherTutorialTipsToTrigger, eType, m_bAllowOtherTutorialTipsToTrigger, m_preferredDir);
				if (m_bAllowOtherTutorialTipsToTrigger)
				{
					// Example: BT_AttackReminder has DisplayDuration 3.5, so DisplayTime becomes
					// 4.5 and the bubble's own Duration is 3.5.
					DisplayTime = DisplayDuration + 1f;
					if (DisplayDuration > 0.0f)
					{
						m_speechBubble.Duration = DisplayDuration;
					}
				}

				//-- Add the speech bubble to the level
				World.Instance.Add( m_speechBubble, "UI" );
			}

			// Subclass Start overrides call this first and then write to m_speechBubble, so they
			// rely on HasRequirements having set m_targetActor.
			base.Start();

		}
		
		public override void Stop()
		{
			m_targetActor = null;

			// A bubble that may share the screen, with a non-negative duration, is not removed
			// here and is left to run out its own Duration. Any other bubble is removed at once.
			if (DisplayDuration < 0.0f || !m_bAllowOtherTutorialTipsToTrigger)
			{
				World.Instance.Remove(m_speechBubble);
			}

			base.Stop();
		}

		
		public override void Render( Camera aCamera, GraphicsDevice aDevice)
		{
			if( m_bUseBaseRendering )
				base.Render( aCamera, aDevice );
		}
	}
	#endregion

	#region BT_Selector
	public class BT_Selector : BubbleTip
	{
		public BT_Selector()
		{
			m_preferredDir = TBS.ScriptCommands.SpeechBubbleActor.TailDir.RIGHT;
			InitActionRequired();
			DisplayDuration = 4f; 
		}

		/// <summary>
		/// Shown while the player has a selected unit that is not executing an order, with the tail
		/// pointing at the selection marker actor.
		/// </summary>
		public override bool HasRequirements()
		{
			// Get the selected unit, if any
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if( selectedUnit != null && !selectedUnit.IsExecutingOrder )	// Show it only if we haven't already issued orders to them
			{
				m_targetActor = SelectedActor.Instance;
				return true;
			}
			
			return false;
		}

		public override bool HasPerformed()
		{
			// Ends after its display time, or earlier once the selected unit starts executing an
			// order.
			if (DisplayTimeComplete)
			{
				return true;
			}

			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if( selectedUnit != null && selectedUnit.IsExecutingOrder )
			{
				return true;
			}
			return false;
		}

		public override void Start()
		{
			base.Start();
			// The shoulder-button image goes before the text only when a gamepad is connected;
			// mouse and touch get the text alone.
			if (InputManager.Instance.IsGamePadConnected() )
			{
				m_speechBubble.TextLabel.AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.RightShoulder));
			}

			m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_SELECTOR);
			m_speechBubble.UpdateSize();
		}

	}
	public class BT_Activate : BubbleTip
	{
		protected BT_Activate()
		{
			m_preferredDir = TBS.ScriptCommands.SpeechBubbleActor.TailDir.UP;
			InitActionRequired();
		}

		public override bool HasRequirements()
		{
			// Stays hidden while BT_Selector is the active tip, so the two bubbles never point at
			// the selection marker together.
			if (AngelXNA.UI.TutorialTipManager.Instance.GetActiveTip() is BT_Selector)
			{
				return false;
			}
			if (SelectedActor.Instance.Visible)
			{
				Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
				// Requires a visible selection marker and a selected unit that the local player
				// owns, is idle, and can still act.
				if (selectedUnit != null && selectedUnit.GetOwner() == ScreenPlayLevel.GetPlayer() && !selectedUnit.IsExecutingOrder && selectedUnit.CanAct())
				{
					m_targetActor = SelectedActor.Instance;
					return true;
				}

			}
			return false;
		}

		public override bool HasPerformed()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if( selectedUnit != null && selectedUnit.IsExecutingOrder )
			{
				return true;
			}
			return false;
		}

		public override void Start()
		{
			base.Start();

			// Cleared before filling, unlike the other bubble tips, which append to whatever the
			// bubble was built with.
			m_speechBubble.TextLabel.Clear();
			if (InputManager.Instance.IsGamePadConnected())
			{
				m_speechBubble.TextLabel.AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.X));
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_ORDER);
			}
			else if (InputManager.Instance.IsMouseConnected())
			{
				m_speechBubble.TextLabel.AddImage("UI/MouseLeftBtn");
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_DOUBLECLICKORDER);
			}
			else
			{
				// TOUCH
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_DOUBLETAPORDER);
				m_speechBubble.TextLabel.AddImage("Mobile\\issueorder_icon_mobile");
			}

			m_speechBubble.UpdateSize();
		}

		public override void Update(Microsoft.Xna.Framework.GameTime aTime)
		{
			base.Update(aTime);

			Unit selectedUnit = SelectedActor.Instance.CurrentSelection as Unit;
			// Hides the bubble each frame whenever the current selection is not a Unit owned by
			// the local player. The tip itself keeps running.
			m_speechBubble.Visible = selectedUnit != null && selectedUnit.GetOwner() == ScreenPlayLevel.GetPlayer();
		}
	}
	public class BT_LeaveUnit : BubbleTip
	{
		protected BT_LeaveUnit()
		{
			m_preferredDir = TBS.ScriptCommands.SpeechBubbleActor.TailDir.UP;
			InitActionRequired();
		}

		public override bool HasRequirements()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Matches a player unit that has been ordered but has no action left, is not choosing
			// an action, and still has at least PLAYER_MOVE_THRESHOLD of movement.
			if( selectedUnit != null && selectedUnit.GetOwner() is UnitOwner_Player && // If unit is player owned
				selectedUnit.IsExecutingOrder && !selectedUnit.CanAct() && 
				selectedUnit.GetMode() != Unit.Modes.ACTION &&	// And is not issuing orders
				selectedUnit.MoveLeft >= Unit.PLAYER_MOVE_THRESHOLD  )	// And can move
			{
				// No hint once every opponent is beaten.
				if (selectedUnit.GetOwner() != null && selectedUnit.GetOwner().AreAllOpponentsDefeated())
				{
					return false;
				}
				m_targetActor = selectedUnit;
				return true;
			}
			return false;
		}

		public override bool HasPerformed()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Done once the selected unit stops executing its order.
			if( selectedUnit != null && !selectedUnit.IsExecutingOrder )
			{
				return true;
			}
			return false;
		}

		public override void Start()
		{
			base.Start();

			if (InputManager.Instance.IsGamePadConnected())
			{
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_DEACTIVATE1);
				m_speechBubble.TextLabel.AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.X));
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_DEACTIVATE2);
			}
			else if (InputManager.Instance.IsMouseConnected())
			{
				m_speechBubble.TextLabel.AddImage("UI/MouseRightBtn");
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_DEACTIVATE_KEYBD);
			}
			else
			{
				// TOUCH
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_DEACTIVATE_TOUCH1);
				m_speechBubble.TextLabel.AddImage("Mobile/hold_icon_mobile");
				m_speechBubble.TextLabel.NewLine();
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_DEACTIVATE_TOUCH2);
			}

			m_speechBubble.UpdateSize();
		}
	}

	#region TT_SelectNewUnit
	public class TT_SelectNewUnitBase : TBSTutorialTip
	{
		/// <summary>
		/// The unit selected when the tip was first polled or started; selecting any other non-null
		/// unit completes the tip.
		/// </summary>
		Unit m_startUnit;

		public TT_SelectNewUnitBase()
		{
			InitActionRequired();
			m_hasRequirementsDuration = 2.0f;
			DisplayDuration = 5f;
		}

		public override bool HasRequirements()
		{
			// The first poll captures the current selection. Later polls only pass while that same
			// unit stays selected and idle, so changing selection before the tip shows blocks it
			// until Stop resets the field.
			if( m_startUnit == null )
				m_startUnit = ScreenPlayLevel.GetPlayerSelectedUnit();

			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if( selectedUnit != null && !selectedUnit.IsExecutingOrder && m_startUnit == ScreenPlayLevel.GetPlayerSelectedUnit() )	// Show it only if we haven't already issued orders to them
			{
				return true;
			}
			return false;
		}

		public override void Start()
		{
			base.Start();
			// Captured again at Start so HasPerformed compares against the selection that was
			// current when the tip appeared.
			m_startUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
		}

		public override void Stop()
		{
			m_startUnit = null;
			base.Stop();
		}

		public override bool HasPerformed()
		{
			if (DisplayTimeComplete)
			{
				return true;
			}

			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			// A null selection does not count as performed; only a different, real unit does.
			return selectedUnit != null && m_startUnit != selectedUnit;	// Something new selected
		}
	}
	public class TT_SelectUnitGamepad : TT_SelectNewUnitBase
	{
		public TT_SelectUnitGamepad()
		{
			AddText(Properties.AllResources.TT_SELECTNEWUNIT1);
			AddImage(Screen.GetButtonImageName(AngelXNA.Input.InputManager.GamePadButton.RightShoulder));
			NewLine();
			AddText(Properties.AllResources.TT_SELECTNEWUNIT2);
		}

		public override bool HasRequirements()
		{
			// Both InputManager and XNA's GamePad state for the first controller must report a
			// gamepad connected.
			if( !InputManager.Instance.IsGamePadConnected() || !GamePad.GetState(Screen.GetFirstController()).IsConnected )
				return false;

			return base.HasRequirements();
		}
	}

	public class TT_SelectUnitKeyboard : TT_SelectNewUnitBase
	{
		public TT_SelectUnitKeyboard()
		{
			AddText(Properties.AllResources.TT_TABSELECT1);
			AddImage("UI/MouseLeftBtn");
			AddText(Properties.AllResources.TT_TABSELECT2);
		}

		public override bool HasRequirements()
		{
			// The keyboard and mouse variant is the complement: it is ruled out whenever the first
			// controller is connected.
			if( GamePad.GetState(Screen.GetFirstController()).IsConnected )
				return false;

			return base.HasRequirements();
		}
	}

	#endregion
	public class BT_AttackReminder : BubbleTip
	{
		bool m_bRequireInRange;

		public BT_AttackReminder( bool requireInRange )
		{
			m_preferredDir = TBS.ScriptCommands.SpeechBubbleActor.TailDir.UP;
			DisplayDuration = 3.5f;
			m_bAllowOtherTutorialTipsToTrigger = true;

			m_bRequireInRange = requireInRange;
		}

		public override bool HasRequirements()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if ( selectedUnit != null && selectedUnit.IsExecutingOrder && selectedUnit.CanAct())
			{
				if( m_bRequireInRange )
				{
					UnitAction att = selectedUnit.GetAction(UnitAction.Types.ATTACK);

                    if (att != null && att.IsValid(selectedUnit) && att.ValidTargets.Count > 0)
					{
						// The first entry of the attack action's valid target list becomes the
						// bubble anchor.
						m_targetActor = att.ValidTargets[0] as AngelXNA.Actors.Actor;
						return true;
					}
				}
				else
				{
					// Without the range check, the bubble points at the first alive unit of the
					// owner at map position 1, once that owner has any alive units.
					UnitOwner player = TBS.ScriptCommands.Util.GetPlayerByMapPos(1);
					if( player.AliveUnits.Count > 0 )
					{
						m_targetActor = player.AliveUnits[0];
						return true;
					}
				}
			}
			return false;
		}

		public override void Start()
		{
			base.Start();
			if (InputManager.Instance.IsGamePadConnected())
			{
				m_speechBubble.TextLabel.AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.B));
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_ATTACK);
			}
			else if (InputManager.Instance.IsMouseConnected())
			{
				m_speechBubble.TextLabel.AddImage("UI/MouseLeftBtn");
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_ATTACK);
			}
			else
			{
				m_speechBubble.TextLabel.AddImage("Mobile\\attackbtn_icon");
				m_speechBubble.TextLabel.AddText(Properties.AllResources.TT_ATTACK);
			}
			m_speechBubble.UpdateSize();
		}
	}

	public class TT_AttackMissReminder : TBSTutorialTip
	{
		/// <summary>
		/// Shared by every instance, so one reminder's cooldown also holds back the others. -1000
		/// makes the first check pass at any game time from zero.
		/// </summary>
		static float s_lastTimeSeen = -1000f;
		float m_minTimeBetween;

		public TT_AttackMissReminder() : this(-1f) 
		{
		}


		public TT_AttackMissReminder(float minTimeBetween )
		{
			DisableScreen = false;
			DisplayDuration = 4.5f;
			RequireButtonPress = false;
			HighlightSelectedActor = false;
			HighlightTargetActor = false;

			AddText(Properties.AllResources.TT_ATTACKMISSREMINDER);

			// Seconds that must pass since the reminder was last seen. Example: with 10 and a last
			// sighting at 50 s, it shows again only after 60 s. The default of -1 allows a showing
			// at any later check.
			m_minTimeBetween = minTimeBetween;
		}

		public override bool HasRequirements()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Only for a unit that has been issued orders, is choosing a target, has a target, and
			// has a miss chance above zero against it.
			if (selectedUnit != null && 
				ScreenPlayLevel.HasBeenIssuedOrders(selectedUnit) &&
				selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT && selectedUnit.GetTarget() != null 
				&& selectedUnit.GetMissPercent(selectedUnit.GetTarget()) > 0 &&
				s_lastTimeSeen + m_minTimeBetween < World.Instance.GetElapsedSeconds() )
			{
				return true;
			}
			return false;
		}

		public override bool HasPerformed()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Done once the selected unit leaves target selection, whether by attacking or backing
			// out.
			return (selectedUnit != null && selectedUnit.GetMode() != Unit.Modes.TARGET_SELECT);	// They've pressed Attack/selected the target
		}

		public override void Start()
		{
			// Stamped before base.Start so the cooldown counts from this showing.
			s_lastTimeSeen = World.Instance.GetElapsedSeconds();
			base.Start();
		}
		public static void ResetLastSeen()
		{
			s_lastTimeSeen = -1000f;
		}

		/// <summary>
		/// Lets other code start the cooldown without the tip having been shown.
		/// </summary>
		public static void UpdateLastSeen()
		{
			s_lastTimeSeen = World.Instance.GetElapsedSeconds();
		}
	}

	#endregion

	#region TTScriptCommand
	public class TT_CommandWrapper : TBSTutorialTip
	{
		protected Command m_command = null;

        bool m_bUserSkipped = false;

        public TT_CommandWrapper(Command c) : this(c, true)
        {
        }

		public TT_CommandWrapper( Command c, bool removeLast ) 
		{
			m_command = c;

			DisableScreen = false;
			// A negative DisplayDuration, so the tip lasts until HasPerformed reports the command
			// finished or skipped.
			DisplayDuration = -1;
			RequireButtonPress = false;
			PlaySound = false;
			ClearWhenPaused = false;

			HighlightSelectedActor = false;
			HighlightTargetActor = false;
            // With a non-null command and removeLast set, internalRemoveLast(1) is called on the
            // shared default script. From then on this tip drives the command through Enter,
            // Update and Exit.
            if (c != null)
            {
                if (removeLast)
                {
                    MapScript.s_internalDefaultScript.internalRemoveLast(1);
                }
            }
		}

		public override void Start()
		{
			base.Start();
			if (m_command != null)
			{
				m_command.Enter();
			}

            m_bUserSkipped = false;
            // Start on a gamepad and Enter on a keyboard both mark the tip as skipped. Stop
            // removes both delegates.
            InputManager.Instance.AssignOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.Start, OnEndTurnButtonDown, this, true);
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnEndTurnKeyDown, this, true);
        }

        public void Skip()
        {
            m_bUserSkipped = true;
        }

		public void OnEndTurnButtonDown( object o, InputManager.GamePadButton button, int controllerIndex)
		{
            Skip();
		}
		public void OnEndTurnKeyDown( object o, Keys k)
		{
            Skip();
		}
        
		public override bool HasPerformed()
		{
			// A null command is complete at once.
			return m_bUserSkipped || m_command == null || m_command.IsComplete();
		}

		public override void Update(Microsoft.Xna.Framework.GameTime aTime)
		{
			// Skips the base update completely. The command only advances while a current screen
			// exists and is not paused, and only after Start has called Enter.
			if (World.Instance.GameManager.GetCurrentScreen() == null || World.Instance.GameManager.GetCurrentScreen().IsPaused())
			{
				return;
			}
			if (!HasBeenStarted)
			{
				return;
			}

			if (m_command != null)
			{
                // Game-time seconds for this frame; while paused, no time reaches the command.
                m_command.Update((float)aTime.ElapsedGameTime.TotalSeconds);
			}
		}

		/// <summary>
		/// Empty, so the wrapper draws nothing itself.
		/// </summary>
		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{

		}

		public override void Stop()
		{
			base.Stop();
			if (m_command != null)
			{
				// Exit runs after base.Stop, and for every stop, including a user skip before the
				// command completed.
				m_command.Exit(false);
			}

			InputManager.Instance.RemoveOnButtonDownDelegate(AngelXNA.Input.InputManager.GamePadButton.Start, OnEndTurnButtonDown, this);
			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnEndTurnKeyDown, this);
		}
	}
	public class TT_WaitForCommand : TT_CommandWrapper
    {
        /// <summary>
        /// Trigger condition: entered in the constructor, then ticked from HasRequirements on every
        /// poll until it reports complete.
        /// </summary>
        protected Command m_waitOnCommand = null;
		protected Type m_playerType;
		private string m_saveID;

        /// <summary>
        /// The wait command does all the work itself once the player's turn comes.
        /// </summary>
        public TT_WaitForCommand(string ID, Command wait) : this(ID, wait, null)
        {
        }

        public TT_WaitForCommand(string ID, Command wait, Command c) : this(ID, wait, c, typeof(UnitOwner_Player))
        {
        }

		public TT_WaitForCommand( string ID, Command wait, Command c, Type playerType) : this( ID, wait, c, playerType, true )
		{
		}

		public TT_WaitForCommand( string ID, Command wait, Command c, Type playerType, bool removeLast) : base(c, removeLast)
        {
			m_waitOnCommand = wait;
			m_playerType = playerType;
			m_saveID = ID;
			if( wait != null )
			{
				// This runs after the base constructor, which may already have called
				// internalRemoveLast(1) for the main command. A non-null wait command therefore
				// calls it a second time.
				MapScript.s_internalDefaultScript.internalRemoveLast(1);

				m_waitOnCommand.Enter();
			}
        }

		public override bool HasRequirements()
		{
			// Ticks the wait command with the world's frame delta on each poll. Once complete, it
			// is exited and the tip becomes eligible.
			m_waitOnCommand.Update(World.Instance.GetDT());
			if (m_waitOnCommand.IsComplete())
			{
				m_waitOnCommand.Exit(false);
				return true;
			}
			return false;
		}

		public override bool Triggerable
		{
			get
			{
				ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
				// Only offered during round play on an unpaused level, while no game script is
				// running.
				if (level == null || level.IsPaused() || level.GetMode() != ScreenPlayLevel.Mode.ROUND_PLAY || ScreenPlayLevel.IsRunningGameScript)
				{
					return false;
				}

				Type playerType = level.GetCurrentPlayer().GetType();
				// The current player's runtime type must be m_playerType or derive from it. By
				// default that is UnitOwner_Player.
				if (playerType != m_playerType && !playerType.IsSubclassOf(m_playerType))
				{
					return false;
				}

                return true;
			}
		}

		public override int GetID()
		{
			// The ID comes from the hash of the save ID string, so two tips built with the same
			// string share an ID.
			return WebUtil.GetStringHash(m_saveID);
		}

		public override bool UsesDefaultID()
		{
			return false;
		}


    }

    public class WaitForNoBubbles : Command
    {
        public override bool IsComplete()
        {
            // Finished once no speech bubble actor is active.
            return !TBS.ScriptCommands.SpeechBubbleActor.AnyBubbleActive;
        }
    }

    public class WaitForTutorialTip : Command
    {
        AngelXNA.UI.TutorialTip m_tip;

        public WaitForTutorialTip(AngelXNA.UI.TutorialTip tip)
        {
            m_tip = tip;
        }

        public override bool IsComplete()
        {
            // Completes when the wrapped tip reports Complete.
            return m_tip.Complete;
        }
    }

    public class ApplyDamage : TBS.ScriptCommands.InstantCommand
    {
        string m_actor;
        int m_damage;

        public ApplyDamage(string actorName, int damageAmt)
        {
            m_actor = actorName;
            m_damage = damageAmt;
        }

        public	override void Enter()
        {
            // Looks up the actor by name. If no actor has that name, or it is not a Unit, the
            // command does nothing.
            Unit u = AngelXNA.Actors.Actor.GetNamed( m_actor ) as Unit;
            if (u != null)
            {
                u.Damage(m_damage, null, false);
            }
        }
        /// <summary>
        /// Empty, so restoring the command does not undo the damage.
        /// </summary>
        public	override void Restore()
        {
        }
    }

	#endregion

	#region Levels

	public class BT_LedgeBetterAngle : BubbleTip
	{
		public BT_LedgeBetterAngle()
		{
			m_text = Properties.AllResources.BEACH_1_X_ANY_LEDGETIP;
			m_category = TBS.ScriptCommands.SpeechBubbleActor.Category.SPEECH;
			DisplayDuration = 4.5f;
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();

			if (u == null)
			{
				return false;
			}
			if (u.GetTargetModeAction() == UnitAction.Types.ATTACK)
			{
				Unit target = u.GetTarget();
				// Only for an attack aimed at the actor named "InfLedge1", while the
				// "InfLedge1_Fight" actor exists within 4 units of it.
				if( target != null && target.Name == "InfLedge1" )
				{
					Actor a = Actor.GetNamed("InfLedge1_Fight");
					if (a == null || (target.Position - a.Position).Length() > 4f)
					{
						return false;
					}

					// Unit vector from attacker to target. Example: attacker at (0,0) and target
					// at (3,4) gives (0.6,0.8).
					Vector2 fromU_ToTarget = target.Position - u.Position;
					fromU_ToTarget.Normalize();

					Vector2 pt;
					int colFlag = 8;
					// Vector2.One times the direction is the direction itself, so the ray runs 7
					// units past the target. Example: the target at (3,4) casts to (7.2,9.6). The
					// tip shows, on the attacker, only when the cast against flag 8 hits nothing.
					if (!AngelXNA.Physics.RayCastClosestPoint(target.Position, target.Position + 7f * Vector2.One * fromU_ToTarget, colFlag, null, out pt))
					{
						m_targetActor = u;
						return true;
					}
				}
			}


			return false;
		}
	}


	public class BT_StayBehindInfantry : BubbleTip
	{
		public BT_StayBehindInfantry()
		{
			m_text = Properties.AllResources.BEACH_1_X_INF_BEHIND;
			m_category = TBS.ScriptCommands.SpeechBubbleActor.Category.SPEECH;
			DisplayDuration = 4.0f;
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (u != null && u.IsExecutingOrder)
			{
				// Only shogun or cavalry units that are executing an order.
				if (u.GetArchetype() is UnitArchetype_Shogun || u.GetArchetype() is UnitArchetype_Cavalry)
				{
					m_targetActor = TBS.ScriptCommands.Util.FindPlayerInfantry();
					// Points at the player infantry found by Util, and only when it stands further
					// left (smaller X) than the selected unit.
					if (m_targetActor != null && m_targetActor.Position.X < u.Position.X)
					{
						return true;
					}
				}
			}

			return false;
		}

		public override void Start()
		{
            base.Start();
		}

	}

	public class BT_WeakFinishEmOff : BubbleTip
	{
		public BT_WeakFinishEmOff()
		{
			m_text = Properties.AllResources.BEACH_1_X_ALLY_WEAKTIP;
			m_category = TBS.ScriptCommands.SpeechBubbleActor.Category.SPEECH;
			DisplayDuration = 4.0f;
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			// The selected unit must be active and able to act, not an archer, at 3 health or
			// less, and not choosing an action.
			if (u != null && u.IsExecutingOrder && u.CanAct() && !(u.GetArchetype() is UnitArchetype_Archer) && u.Health <= 3 && u.GetMode() != Unit.Modes.ACTION)
			{
				UnitOwner player = ScreenPlayLevel.GetPlayer();
				if (player.Opponents[0] != null)
				{
					// Scans only the first opponent's alive units. A unit at 1 health or less
					// qualifies, as does cavalry at exactly 2. The bubble sits on the player's own
					// unit.
					for (int i = 0; i < player.Opponents[0].AliveUnits.Count; ++i)
					{
						if (player.Opponents[0].AliveUnits[i].Health <= 1 ||
							(player.Opponents[0].AliveUnits[i].Health == 2 && player.Opponents[0].AliveUnits[i].GetArchetype() is UnitArchetype_Cavalry))
						{
							m_targetActor = u;
							return true;
						}
					}
				}
			}

			return false;
		}

		public override void Start()
		{
			base.Start();
		}


	}

	#endregion

	#region Skull Tips
	public class BT_FlagHealthBase : BubbleTip
	{
		/// <summary>
		/// A sprite part of the target's flag; while set, Update keeps the bubble beside it instead
		/// of at the unit.
		/// </summary>
		SpritePart m_part = null;

		public BT_FlagHealthBase()
		{
			DisplayDuration = 3f;
			m_preferredDir = TBS.ScriptCommands.SpeechBubbleActor.TailDir.RIGHT;
		}

		public override void Update(GameTime aTime)
		{
			if (m_part != null)
			{
				Unit u = m_targetActor as Unit;
				if (u != null)
				{
					// Nudges the bubble one unit left when the tail points right, and one unit
					// right otherwise.
					Vector2 offset = new Vector2(m_preferredDir == TBS.ScriptCommands.SpeechBubbleActor.TailDir.RIGHT ? -1 : 1, 0);
					// Works out the part's place relative to the unit: the flag's position minus
					// the unit's, plus the part's own position and the nudge.
					m_speechBubble.Offset = m_part.Position + u.Flag.Position - u.Position + offset;
				}
			}
			base.Update(aTime);
		}

		public void SetTargetFlag(Unit u)
		{
			m_targetActor = u;
			// Sets the bubble target and caches the flag sprite's part at index 9. It throws if
			// the unit has no flag or fewer than ten parts.
			m_part = u.Flag.SpriteObject.Parts[9];
		}

		public override bool HasPerformed()
		{
			// Never done before the display time ends. After that, it finishes as soon as the unit
			// is gone or not choosing a target.
			if (DisplayTimeComplete)
			{
				Unit u = m_targetActor as Unit;
				if (u == null)
				{
					return true;
				}

				return u.GetMode() != Unit.Modes.TARGET_SELECT;
			}
			return false;
		}
	}
	public class BT_SkullEatenHealth : BT_FlagHealthBase
	{
		public BT_SkullEatenHealth()
		{
			m_text = Properties.AllResources.TT_SKULLEATEN2;
			DisplayDuration = 5.0f;
			m_preferredDir = TBS.ScriptCommands.SpeechBubbleActor.TailDir.DOWN;
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Shows when the selected unit holds exactly one skull.
			if (u != null && u.NumSkulls == 1)
			{
				SetTargetFlag(u);
				return true;
			}
			return false;
		}
	}

	public class WaitForEnemySkullAndNoneEaten : Command
	{
        /// <summary>
        /// Always true, so this command opts out of caching.
        /// </summary>
        public override bool DisallowCaching
        {
            get { return true; }
        }

		public override bool IsComplete()
		{
			// Stays incomplete whenever Util finds a player unit for FindPlayerUnitWithSkulls(1).
			if (TBS.ScriptCommands.Util.FindPlayerUnitWithSkulls(1) != null) // We already ate one.
            {
                return false;
            }

			Unit selected = ScreenPlayLevel.GetPlayerSelectedUnit();

			// Otherwise completes for an idle, not-acting selected unit while Util finds a skull
			// that can be eaten.
			if (selected != null && selected.GetMode() != Unit.Modes.ACTION && !selected.IsExecutingOrder && TBS.ScriptCommands.Util.FindEatableSkull() != null)
			{
				return true;
			}

			return false;
		}
	}

	public class WaitForAllySkull : Command
	{
		public override bool IsComplete()
		{
			Unit selected = ScreenPlayLevel.GetPlayerSelectedUnit();

            // Unlike the enemy-skull wait, this check does not care whether the unit is executing
            // an order.
            if (selected != null && selected.GetMode() != Unit.Modes.ACTION && TBS.ScriptCommands.Util.FindAllySkull() != null)
			{
				return true;
			}

			return false;
		}
	}

	public class WaitForTimeBetweenTips : Command
	{
		float m_seconds;
		public WaitForTimeBetweenTips(float seconds)
		{
			m_seconds = seconds;
		}

		public override bool IsComplete()
		{
			// Measured with the wall clock from the manager's last tip time, so paused time counts
			// too. Example: with 5, it completes once more than 5 real seconds have passed.
			return (DateTime.Now - TutorialTipManager.Instance.LastTipSeenTime).TotalSeconds > m_seconds;
		}
	}

	public class WaitForActivatedHasAP : Command
	{
		public override bool IsComplete()
		{
			Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Completes while the selected unit is executing an order and can still act.
			if (selectedUnit != null && selectedUnit.IsExecutingOrder && selectedUnit.CanAct())
			{
				return true;
			}
			return false;
		}
	}
	public class WaitForSkullReminderCriteria : Command
	{
		public override bool IsComplete()
		{
			Unit selected = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Needs a selected unit at 3 health or less, not choosing an action, with an eatable
			// skull present, that is executing an order and can still act.
			if (selected != null 
				&& selected.Health <= 3 
				&& selected.GetMode() != Unit.Modes.ACTION 
				&& TBS.ScriptCommands.Util.FindEatableSkull() != null
				&& selected.IsExecutingOrder && selected.CanAct())
			{
				return true;
			}
			return false;
		}
	}
	#endregion

    public class TT_WallStrategy : TBSTutorialTip
    {
        AngelXNA.Actors.Actor m_wallActor1;
        int m_wallLayer;
        /// <summary>
        /// The selected unit owner's wall manager; its original draw order is saved in m_wallLayer
        /// so Stop can put it back.
        /// </summary>
        SpiritWallManager m_mgr;

        public TT_WallStrategy()
        {
            m_hasRequirementsDuration = 1.0f;
            AddText(Properties.AllResources.TT_WALLDEFENSE);
        }

		public override void Start()
		{
			m_mgr = null;
            // Reads the selection again at Start instead of relying on what HasRequirements saw.
            m_wallActor1 = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (m_wallActor1 != null)
			{
				Unit u = m_wallActor1 as Unit;
				if (u != null && u.GetOwner() != null)
				{
					m_mgr = u.GetOwner().SpiritWallMgr;
					if (m_mgr != null)
					{
						m_wallLayer = m_mgr.Layer.DrawOrder;

						RenderLayer rl = World.Instance.GetLayer("TutorialTip");
						if (rl != null)
						{
							// Lifts the wall to the "TutorialTip" layer's draw order, when that
							// layer exists.
							m_mgr.UpdateLayer(rl.DrawOrder);
						}
					}
				}
			}

			UnitOwner p = ScreenPlayLevel.GetPlayer();
			if (p != null)
			{
				for (int j = 0; j < p.AliveUnits.Count; ++j)
				{
					Unit unit = p.AliveUnits[j];
					if (unit.IsInWall)
					{
						// Each alive player unit standing in the wall moves to the tip layer, and
						// the layer is set to sort while the tip shows.
						World.Instance.UpdateLayer(unit, "TutorialTip");
					}
				}
			}


            World.Instance.SetLayerSort("TutorialTip", true);

            base.Start();
        }

		public override void Stop()
		{
			if (m_mgr != null)
			{
				// Undoes Start: the wall gets its saved draw order back, in-wall units return to
				// "Units", and sorting on the tip layer is turned off.
				m_mgr.UpdateLayer(m_wallLayer);
				m_mgr = null;
			}

			UnitOwner p = ScreenPlayLevel.GetPlayer();
			if (p != null)
			{
				for (int j = 0; j < p.AliveUnits.Count; ++j)
				{
					Unit u = p.AliveUnits[j];
					if (u.IsInWall)
					{
						// Every in-wall unit goes back to "Units", whichever layer it was on
						// before Start.
						World.Instance.UpdateLayer(u, "Units");
					}
				}
			}


			m_wallActor1 = null;
			World.Instance.SetLayerSort("TutorialTip", false);

			base.Stop();
		}

		public override bool HasRequirements()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (u == null || !u.IsInWall || u.GetMode() == Unit.Modes.ACTION || u.GetMode() == Unit.Modes.TARGET_SELECT)
			{
				return false;
			}

			// A squared distance under 12 means the unit has moved less than about 3.46 units from
			// where its move started, which is too short to trigger.
			if ((u.Position - u.StartMovePosition).LengthSquared() < 12f)
			{
				return false;
			}

			UnitOwner p = ScreenPlayLevel.GetPlayer();
			// Needs at least two of the player's units in the wall.
			return TBS.ScriptCommands.Util.GetNumUnitsInWall(p) >= 2;
		}

		public override bool HasPerformed()
		{
			Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
			// Done only once a selected archer is acting with the attack action.
			if (u != null && u.GetArchetype() is UnitArchetype_Archer && u.GetMode() == Unit.Modes.ACTION && u.GetAction() == UnitAction.Types.ATTACK)
			{
				return true;
			}
			return false;
		}


    }




}
