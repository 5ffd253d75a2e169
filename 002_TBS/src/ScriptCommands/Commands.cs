/*
 * Defines the level-script commands that drive scripted sequences: each derives from Command and
 * does its work in Enter, Update, IsComplete and Exit, with Skip, Restore and Reset overrides,
 * while much of the coordination runs through Switchboard messages. SpawnMsg and SendMsg broadcast
 * messages, and WaitForMsg and its subclass count incoming ones, mirroring the counts into the
 * tutorial pending-message list keyed by GetHashCode. MoveTo moves an actor either by AI pathing
 * or by a timed Actor.MoveTo that reports back with a MoveToCommand_Finished message, and
 * MoveAlliesTo and MoveUnitsToStartPositions build sets of MoveTo children under CmdAll. Teleport
 * snaps actors into place, and the battle commands toggle MapScript.AllowBattle and restore view
 * state.
 */
using System;
using System.Collections.Generic;
using AngelXNA.Messaging;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using TBS.UI;
using AngelXNA.UI;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Logging;
using AngelXNA.Level;
using System.Collections;
using AngelXNA.Util;

namespace TBS.ScriptCommands
{
	/// <summary>
	/// Orders DistanceUnitPair values by ascending m_dist; equal distances compare as 0, so a sort
	/// with this comparer leaves ties in no guaranteed order.
	/// </summary>
	public class DistUnitComparer : IComparer<DistanceUnitPair>
	{
		public int Compare(DistanceUnitPair x, DistanceUnitPair y)
		{
			if (x.m_dist < y.m_dist)
			{
				return -1;
			}
			else if (x.m_dist > y.m_dist)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// One shared instance suffices because the comparer holds no state.
		/// </summary>
		public static DistUnitComparer Instance = new DistUnitComparer();
	}

	/// <summary>
	/// A command that reports complete as soon as it is entered; the noAdd flag is only passed
	/// through to the base constructor.
	/// </summary>
	public class InstantCommand : Command
	{
		public InstantCommand()
			: base()
		{
		}

		public InstantCommand(bool noAdd)
			: base(noAdd)
		{
		}

		public override bool IsComplete()
		{
			return true;
		}
	}

	/// <summary>
	/// Broadcasts a spawn request for one owner and then holds the script until
	/// SpawnPoint.WaitCount falls to zero; on a normal exit it broadcasts a follow-up end-of-move
	/// message for the same owner.
	/// </summary>
	public class SpawnMsg : Command
	{
		/// <summary>
		/// Set from the team argument and used as the map position for the owner lookup.
		/// </summary>
		int m_mapPos;
		String m_msg;
		UnitArchetype.TeamColor m_newTeamColor;

		public override void Restore()
		{
			return;
		}

		public SpawnMsg(int team, String msg) : this( team, msg, UnitArchetype.TeamColor.Blue )
		{
		}

		public SpawnMsg(int team, String msg, UnitArchetype.TeamColor teamColor)
		{
			m_mapPos = team;
			m_msg = msg;
			m_newTeamColor = teamColor;
		}

		/// <summary>
		/// Finds the owner at m_mapPos; if there is none, a new AI player is spawned there with
		/// m_newTeamColor, given the owner at map position 1 as its only enemy. Enter and Exit both
		/// call this, so each does its own lookup.
		/// </summary>
		private UnitOwner GetPlayer()
		{
			UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
			if (player == null)
			{
				ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
				List<UnitOwner> enemies = new List<UnitOwner>(1);
				enemies.Add(Util.GetPlayerByMapPos(1));
				player = screen.SpawnAIPlayer(m_mapPos, m_newTeamColor, enemies, false);
			}
			return player;
		}

		public override void Enter()
		{
			UnitOwner player = GetPlayer();
			if (player != null)
			{
				// The message carries m_msg, this command and the owner, and is delivered at once
				// rather than queued.
				Switchboard.Instance.BroadcastImmediate(new Message_Spawn(m_msg, this, player));
			}
		}

		public override bool IsComplete()
		{
			// WaitCount is a static count read through the class, so this waits on the shared
			// total across spawn points, not on the spawns this command requested.
			return SpawnPoint.WaitCount == 0;
		}

		public override void Exit(bool bIsLevelExiting)
		{
			// When the level itself is exiting, the end-of-move broadcast is skipped.
			if (bIsLevelExiting)
			{
				return;
			}

			UnitOwner player = GetPlayer();
			if (player != null)
			{
				Switchboard.Instance.BroadcastImmediate(new Message_SpawnEndMoveTo(m_msg, this, player));
			}
		}
	}

	/// <summary>
	/// Runs in one of two modes. A Unit without forced no-pathing uses AI pathing: Enter only
	/// records the target, Update issues AIMoveTo once the unit is free, and IsComplete waits for
	/// the path to finish or fail. Any other actor, or a unit with forced no-pathing, is moved by
	/// Actor.MoveTo over a timed duration, and the MoveToCommand_Finished message clears
	/// m_bInProgress.
	/// </summary>
	public class MoveTo : Command, IMessageListener
	{
		/// <summary>
		/// With ALIVE, IsComplete returns true at once whenever it takes the non-pathing branch,
		/// including when the unit is missing or dead.
		/// </summary>
		public enum Reqs
		{
			NONE,
			ALIVE
		}

		String m_actorStr;
		String m_destActorStr;
		Actor m_actor;
		Unit m_unit;
		Vector2 m_destPos;
		/// <summary>
		/// Fallback finders, consulted only when the name lookup returns no actor.
		/// </summary>
		Util.FindActor m_findFunc;
		Util.FindActor m_findDest;
		MoveToPoint.FacingDir m_facingDirOnArrival;
		bool m_bOffscreenTeleport;
		bool m_bForceNoPathing;
		bool m_bFaceMovementDir;
		bool m_bInProgress;
		Reqs m_requirements;
		/// <summary>
		/// A negative value means the duration is derived from distance in Enter.
		/// </summary>
		float m_customDuration = -1;
		/// <summary>
		/// Holds the inverse of forceSmoothMove: when true, Enter picks smoothing by actor type;
		/// when false, smoothing stays on.
		/// </summary>
		bool m_bAutoChooseSmooth = true;
		public bool DisableUnitMovementAnims;

		public override void Restore()
		{
			return;
		}

		public MoveTo(String actorToMove, string destActor) : this( actorToMove, destActor, false, -1 )
		{
		}

		public MoveTo(String actorToMove, String destActor, Reqs reqs) : this(actorToMove, destActor, false, -1)
		{
			m_requirements = reqs;
		}

		public MoveTo(Util.FindActor func, String destActor) : this(String.Empty, destActor, false, -1)
		{
			m_findFunc = func;
		}

		public MoveTo(Util.FindActor func, String destActor, Reqs reqs) : this(String.Empty, destActor, false, -1)
		{
			m_findFunc = func;
			m_requirements = reqs;
		}

		public MoveTo(Util.FindActor func, Util.FindActor destFunc) : this(String.Empty, null, false, -1)
		{
			m_findFunc = func;
			m_findDest = destFunc;
		}

		/// <summary>
		/// A fixed-position move always forces no-pathing. Because Enter treats a destination equal
		/// to Vector2.Zero as missing, a target at the origin makes Enter log an error instead of
		/// moving.
		/// </summary>
		public MoveTo(String actorToMove, Vector2 destPos) : this(actorToMove, null, false, -1)
		{
			m_destPos = destPos;
			m_bForceNoPathing = true;
		}

		public MoveTo(String actorToMove, String destActor, bool bOffscreenTeleport) : this( actorToMove, destActor, bOffscreenTeleport, -1 )
		{
		}

		public MoveTo(String actorToMove, String destActor, bool bOffscreenTeleport, float customDuration) : this( actorToMove, destActor, bOffscreenTeleport, customDuration, false )
		{
		}

		public MoveTo(String actorToMove, String destActor, bool bOffscreenTeleport, float customDuration, bool bForceNoPathing) : this(actorToMove, destActor, bOffscreenTeleport, customDuration, bForceNoPathing, true)
		{
		}

		public MoveTo(String actorToMove, String destActor, bool bOffscreenTeleport, float customDuration, bool bForceNoPathing, bool bFaceMovementDir) : this(actorToMove, destActor, bOffscreenTeleport, customDuration, bForceNoPathing, bFaceMovementDir, false)
		{
		}

		/// <summary>
		/// The full constructor every chained overload ends in; m_destPos starts at zero and is
		/// filled in by Enter from the destination actor when one is found.
		/// </summary>
		public MoveTo(String actorToMove, String destActor, bool bOffscreenTeleport, float customDuration, bool bForceNoPathing, bool bFaceMovementDir, bool forceSmoothMove)
		{
			m_actorStr = actorToMove;
			m_destActorStr = destActor;
			m_bOffscreenTeleport = bOffscreenTeleport;
			m_customDuration = customDuration;
			m_bForceNoPathing = bForceNoPathing;
			m_bFaceMovementDir = bFaceMovementDir;
			m_bInProgress = false;
			m_bAutoChooseSmooth = !forceSmoothMove;
			m_destPos = Vector2.Zero;
		}

		public override void Enter()
		{
			// The name is tried first and the finder only if no actor has that name.
			m_actor = Actor.GetNamed(m_actorStr);
			if (m_actor == null && m_findFunc != null)
			{
				m_actor = m_findFunc();
			}
			Actor destActor = Actor.GetNamed(m_destActorStr);
			if (destActor == null && m_findDest != null)
			{
				destActor = m_findDest();
			}
			if( destActor != null )
			{
				m_destPos = destActor.Position;
			}
			// Requires both an actor and a non-zero destination; otherwise it logs which lookups
			// failed and leaves m_bInProgress false, so IsComplete reports done in its non-pathing
			// branch.
			if (m_actor != null && m_destPos != Vector2.Zero)
			{
				if (destActor is MoveToPoint)
				{
					m_facingDirOnArrival = ((MoveToPoint)destActor).FacingDirection;
				}
				else
				{
					m_facingDirOnArrival = MoveToPoint.FacingDir.NONE;
				}

				m_unit = m_actor as Unit;
				// A unit that is haunting a building is pulled out first: the haunting is
				// cancelled, the building cleared, the haunt action stopped, and the animation
				// returned to its default state.
				if (m_unit != null && m_unit.HauntingBuilding != null)
				{
					m_unit.HauntingBuilding.CancelHaunting();
					m_unit.ClearBuilding();
					m_unit.ActionStop(UnitAction.Types.HAUNT);
					if (m_unit.AnimSM != null)
					{
						m_unit.AnimSM.GoToState(m_unit.AnimSM.GetDefaultState().Name);
					}
				}
				
				// Timed move branch, taken by non-units and by units with forced no-pathing.
				if (m_unit == null || m_bForceNoPathing)	// units follow paths and stop when they hit the target or can't get any closer
				{
					if (m_bForceNoPathing && m_unit != null)
					{
						// Physics stays suspended for the whole scripted move; Exit resumes and
						// resyncs it.
						m_unit.SuspendPhysics();
						m_unit.DisableMovementAnims = DisableUnitMovementAnims;
					}
					// Sets the flip sense used below: for UnitDecorative and SeasonGod, facing
					// right means a negative Size.X, while other actors face right with a positive
					// Size.X. The flip code runs only when m_unit is null.
					bool bDoNotFlipUnits = m_actor is UnitDecorative || m_actor is SeasonGod || m_actor is Unit;
					bool smoothMove = true;
					if (m_bAutoChooseSmooth)
					{
						// In automatic mode, decorative units and units move without smoothing and
						// all other actors move smoothly.
						smoothMove = ! (m_actor is UnitDecorative || m_actor is Unit);
					}
					// The subscription is made before the move starts so that the finish message
					// cannot be missed; Exit unsubscribes.
					Switchboard.Instance.Subscribe("MoveToCommand_Finished", this);
					if (m_customDuration < 0)
					{
						// The default speed is 14 world units per second; a unit with an archetype
						// uses 0.1 × m_playerMoveSpeed instead. Duration is distance over speed: a
						// distance of 70 at speed 14 takes 5 seconds, and with m_playerMoveSpeed
						// 200 the speed becomes 20 and the move takes 3.5 seconds.
						float unitRelativePlayerSpeed = 14.0f;
						if (m_unit != null && m_unit.GetArchetype() != null && ! DisableUnitMovementAnims)
						{
							unitRelativePlayerSpeed = 0.1f * m_unit.GetArchetype().m_playerMoveSpeed;
						}
						m_actor.MoveTo(this.m_destPos, (m_actor.Position - m_destPos).Length() / unitRelativePlayerSpeed, smoothMove, "MoveToCommand_Finished");
					}
					else
					{
						m_actor.MoveTo(m_destPos, m_customDuration, smoothMove, "MoveToCommand_Finished");
					}
					if( m_bFaceMovementDir )
					{
						if( m_unit != null )
						{
							if( ! DisableUnitMovementAnims)
							{
								// Units turn through their animation state machine's direction
								// rather than by flipping Size.
								m_unit.AnimSM.Direction = m_destPos - m_unit.Position;
							}
						}
						else
						{
							if( m_destPos.X > m_actor.Position.X )
							{
								if( bDoNotFlipUnits && m_actor.Size.X > 0 || !bDoNotFlipUnits && m_actor.Size.X < 0 )
								{
									m_actor.Size = new Vector2(-m_actor.Size.X, m_actor.Size.Y);
								}
							}
							else if( bDoNotFlipUnits && m_actor.Size.X < 0 || !bDoNotFlipUnits && m_actor.Size.X > 0 )
							{
								m_actor.Size = new Vector2(-m_actor.Size.X, m_actor.Size.Y);
							}
							SpriteActor spriteActor = m_actor as SpriteActor;
							if (spriteActor != null)
							{
								// Plays the looping move animation; FinishActorMove switches the
								// sprite back to "neutral_non_playable".
								spriteActor.PlayAnim("Move_Loop_AP", true);
							}
						}
					}
					// Stays true until ReceiveMessage sees this actor's finish message.
					m_bInProgress = true;
				}
				else
				{
					// Left false so that Update starts the AI path on a later frame.
					m_bInProgress = false;
				}
			}
			else
			{
				Log.Instance.Log("MoveTo ScriptCommand ERROR: " + ((m_actor != null) ? "found " : "couldn't find ") + m_actorStr + ", " + ((destActor != null) ? "found " : "couldn't find ") + m_destActorStr);
				m_bInProgress = false;
			}
		}

		/// <summary>
		/// Undoes the timed-move setup: it clears the unit's anim direction and re-enables movement
		/// anims, returns a non-unit sprite to its neutral animation, and applies the arrival
		/// facing from the MoveToPoint. Only a UnitDecorative is flipped, with RIGHT meaning a
		/// negative Size.X.
		/// </summary>
		private void FinishActorMove()
		{
			if (m_actor == null)
			{
				return;
			}
			if (m_unit != null && m_bForceNoPathing && ! DisableUnitMovementAnims)
			{
				m_unit.AnimSM.Direction = Vector2.Zero;
				m_unit.DisableMovementAnims = false;
			}
			if( m_bFaceMovementDir )
			{
				SpriteActor spriteActor = m_actor as SpriteActor;
				if (spriteActor != null && m_unit == null)
				{
					spriteActor.PlayAnim("neutral_non_playable", true);
				}
			}

			if (m_facingDirOnArrival == MoveToPoint.FacingDir.RIGHT)
			{
				if (m_actor is UnitDecorative && m_actor.Size.X > 0)
				{
					m_actor.Size = new Vector2(-m_actor.Size.X, m_actor.Size.Y);
				}
			}
			else if (m_facingDirOnArrival == MoveToPoint.FacingDir.LEFT)
			{
				if (m_actor is UnitDecorative && m_actor.Size.X < 0)
				{
					m_actor.Size = new Vector2(-m_actor.Size.X, m_actor.Size.Y);
				}
			}
		}

		/// <summary>
		/// True for a Unit or a UnitDecorative; IsUnitMoveToActive relies on it.
		/// </summary>
		public bool IsUnit	// does not include duders
		{
			get { return m_unit != null || m_actor is UnitDecorative; }
		}

		#region IMessageListener Members

		public void ReceiveMessage(Message message)
		{
			// Every MoveTo subscribed to this name receives each finish message, so the sender
			// check picks out the message for this command's own actor.
			if (message.Sender == m_actor && message.Name == "MoveToCommand_Finished")
			{
				m_bInProgress = false;
				FinishActorMove();
			}
		}

		#endregion

		/// <summary>
		/// In the timed branch the command is done once the move has finished, or at once under
		/// Reqs.ALIVE. In the pathing branch it also needs m_bInProgress, so it cannot finish
		/// before Update has actually issued the path.
		/// </summary>
		public override bool IsComplete()
		{
			if (m_unit == null || m_unit.IsDead() || m_bForceNoPathing) // units follow paths and stop when they hit the target or can't get any closer
			{
				return ! m_bInProgress || m_requirements == Reqs.ALIVE;
			}
			else
			{
				return m_bInProgress && (m_unit.IsPathFinished() || m_unit.IsPathFailed());
			}
		}

		public override void Update(float dt)
		{
			// Starts the path exactly once: only when the move has not started and the unit is
			// alive, not falling and not mid-action. It then stops any current order, enables
			// movement, resets the AI and issues AIMoveTo.
			if(m_unit != null && !m_bForceNoPathing && !m_bInProgress && !m_unit.IsDead() && m_unit.GetMode() != Unit.Modes.FALLING && m_unit.GetMode() != Unit.Modes.ACTION)
			{
				m_bInProgress = true;
				if (m_unit.IsExecutingOrder)
				{
					m_unit.OrderExecuteStop();
				}
				m_unit.EnableMovement();
				m_unit.AIStop();
				m_unit.AIMoveTo(m_destPos);
			}
            // In forced mode the unit's animation state machine is advanced here every frame.
            if (m_bForceNoPathing && m_unit != null && !DisableUnitMovementAnims)
            {
                m_unit.AnimSM.Update(dt);
            }
			// When the unit's bounding box lies wholly outside the camera view, the unit is
			// snapped to the destination. The view spans half the world dimensions on each side of
			// the camera: with the camera at (0,0) and dimensions 40×30, a box whose Min.X is 21
			// counts as off screen.
			if (m_bOffscreenTeleport && m_unit != null )
			{
				BoundingBox2D bbox = m_unit.BoundingBox;
				Vector2 camSize = World.Instance.Camera.GetWorldDimensions() * 0.5f;
				Vector2 camPos = new Vector2(World.Instance.Camera.Position.X, World.Instance.Camera.Position.Y);
				if (bbox.Min.X > camPos.X + camSize.X
				|| bbox.Max.X < camPos.X - camSize.X
				|| bbox.Min.Y > camPos.Y + camSize.Y
				|| bbox.Max.Y < camPos.Y - camSize.Y)
				{
					m_unit.Position = m_destPos;
					if (m_unit.Body != null)
					{
						m_unit.Body.Position = m_destPos + Unit.DEFAULT_COLLISION_OFFSET;
					}
					m_unit.AIStop();
					m_unit.DisableMovement(false);
				}
			}
		}

		/// <summary>
		/// For a living unit, Exit applies the arrival facing, snaps the unit to the destination if
		/// needed, and ends whichever movement mode was used. A plain actor is unsubscribed,
		/// finished and placed exactly. Reset at the end makes the next Enter look the actors up
		/// again.
		/// </summary>
		public override void Exit(bool bIsLevelExiting)
		{
			if (m_unit != null)
			{
				if( m_unit.IsDead() )
				{
					// no need to do anything
				}
				else
				{
					// Units face right with a negative Size.X, so a turn is made only when the
					// sign disagrees with the requested facing; Update(0) applies it at once.
					if (m_facingDirOnArrival == MoveToPoint.FacingDir.RIGHT && m_unit.Size.X > 0 || m_facingDirOnArrival == MoveToPoint.FacingDir.LEFT && m_unit.Size.X < 0)
					{
						m_unit.AnimSM.Direction = new Vector2((m_facingDirOnArrival==MoveToPoint.FacingDir.RIGHT) ? 1 : -1, 0);
						m_unit.AnimSM.Update(0);
					}
                    // The unit snaps if the path is unfinished or it is more than √3 away: 1.5
                    // units gives 2.25 and it stays, while 2 units gives 4 and it is moved.
                    if (!m_unit.IsPathFinished() || (m_unit.Position - m_destPos).LengthSquared() > 3)
					{
						m_unit.Position = m_destPos;
						if (m_unit.Body != null)
						{
							m_unit.Body.Position = m_destPos + Unit.DEFAULT_COLLISION_OFFSET;
						}
					}
					if (m_bForceNoPathing)
					{
						m_unit.ResumePhysics();
						m_unit.SyncPhysics();
						Switchboard.Instance.Unsubscribe("MoveToCommand_Finished", this);
						m_actor.ClearMoveTo();
						m_actor.Position = m_destPos;
					}
					else
					{
						m_unit.AIStop();
						m_unit.DisableMovement(false);
					}
					if( m_unit.InsideBuilding != null )
					{
						m_unit.ClearBuilding();
					}
				}
			}
			else if (m_actor != null)
			{
				Switchboard.Instance.Unsubscribe("MoveToCommand_Finished", this);
				FinishActorMove();
				m_actor.ClearMoveTo();
				m_actor.Position = m_destPos;
			}
			Reset();
		}

		/// <summary>
		/// Clears only the looked-up actors and the progress flag; m_destPos and any subscription
		/// are left as they are.
		/// </summary>
		public override void Reset()
		{			
			m_actor = null;
			m_unit = null;
			m_bInProgress = false;
		}

		/// <summary>
		/// True while a unit or decorative unit is still moving under this command.
		/// </summary>
		public override bool IsUnitMoveToActive()
		{
			return IsUnit && !IsComplete();
		}
	}

	/// <summary>
	/// Rebuilds its children on each Enter, creating one MoveTo toward m_destActorStr for each
	/// living unit of the owner at map position 0.
	/// </summary>
	public class MoveAlliesTo : CmdAll
	{
		String m_destActorStr;

		public MoveAlliesTo(String destActor) : base()
		{
			m_destActorStr = destActor;
		}

		public override void Enter()
		{
			UnitOwner player = Util.GetPlayerByMapPos(0);
			if (player != null)
			{
				m_commands.Clear();
				m_commandsComplete.Clear();
				for (int i = 0; i < player.AliveUnits.Count; i++)
				{
					Add(new MoveTo(player.AliveUnits[i].Name, m_destActorStr));
				}
			}			
			// Removes as many trailing entries from the default script as there are child
			// commands, so the count has to match the MoveTo objects built just above.
			MapScript.s_internalDefaultScript.internalRemoveLast(m_commands.Count);
			base.Enter();
		}

		public override void Exit(bool bIsLevelExiting)
		{
			base.Exit(bIsLevelExiting);
		}		

		/// <summary>
		/// Skip builds the children and exits straight away, with no Update between the two calls.
		/// </summary>
		public override void Skip()
		{
			Enter();
			Exit(false);
		}

		public override void Restore()
		{
			return;
		}		
	}

	/// <summary>
	/// For each chosen unit, Enter records the current position as the destination, shifts the unit
	/// by m_startOffset with physics suspended, and adds a fixed-position MoveTo back. For example,
	/// a unit at (10,5) with an offset of (-20,0) is placed at (-10,5) and moves back to (10,5).
	/// </summary>
	public class MoveUnitsToStartPositions : CmdAll
	{
		Vector2 m_startOffset;
		int m_mapPos;
		string[] m_unitNames;

		public MoveUnitsToStartPositions(Vector2 startOffset) : this( 0, startOffset ) {}

		public MoveUnitsToStartPositions(int mapPos, Vector2 startOffset)
			: base()
		{
			m_mapPos = mapPos;
			m_startOffset = startOffset;
		}

		/// <summary>
		/// Name-list form: names that do not resolve to a Unit are skipped, and m_mapPos is not
		/// used.
		/// </summary>
		public MoveUnitsToStartPositions( Vector2 startOffset, params string[] unitNames ) : base()
		{
			m_startOffset = startOffset;
			m_unitNames = unitNames;
		}
		
		public override void Enter()
		{
			m_commands.Clear();
			m_commandsComplete.Clear();
			if( m_unitNames == null )
			{
				UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
				if (player != null)
				{
					for (int i = 0; i < player.AliveUnits.Count; i++)
					{
						Unit unit = player.AliveUnits[i];
						unit.SuspendPhysics();
						Vector2 destPos = unit.Position;
						unit.Position += m_startOffset;
						MoveTo cmd = new MoveTo(unit.Name, destPos);
						Add(cmd);
					}
				}
			}
			else
			{
				for (int i = 0; i < m_unitNames.Length; i++)
				{
					Unit unit = Actor.GetNamed(m_unitNames[i]) as Unit;
					if( unit != null )
					{
						unit.SuspendPhysics();
						Vector2 destPos = unit.Position;
						unit.Position += m_startOffset;
						MoveTo cmd = new MoveTo(unit.Name, destPos);
						Add(cmd);
					}
				}
			}

			// Trims the same number of trailing entries from the default script as there are child
			// MoveTo commands created in this Enter.
			MapScript.s_internalDefaultScript.internalRemoveLast(m_commands.Count);
			base.Enter();
		}

		public override void Skip()
		{
			Enter();
			Exit(false);
		}

		public override void Restore()
		{
			return;
		}
	}

	/// <summary>
	/// Instantly places an actor at another actor's position plus m_offset. Unlike MoveTo, the
	/// source finder takes precedence over the name, while the destination name is tried before its
	/// finder.
	/// </summary>
	public class Teleport : InstantCommand
	{
		String m_actorStr;
		String m_destActorStr;
		Vector2 m_offset;
		Util.FindActor m_findDestActorFunc;
		Util.FindActor m_findSrcActorFunc;

		public override void Restore()
		{
			return;
		}

		public Teleport(Util.FindActor findSrcFunc, String destActor) : this(String.Empty, destActor)
		{
			m_findSrcActorFunc = findSrcFunc;
		}

		public Teleport(Util.FindActor findSrcFunc, Util.FindActor findDestfunc) : this(String.Empty, findDestfunc)
		{
			m_findSrcActorFunc = findSrcFunc;
		}

		public Teleport(String actorToMove, Util.FindActor findDestfunc) : this( actorToMove, String.Empty, Vector2.Zero )
		{
			m_findDestActorFunc = findDestfunc;
		}

		public Teleport(String actorToMove, Util.FindActor findDestfunc, Vector2 offset) : this(actorToMove, String.Empty, offset)
		{
			m_findDestActorFunc = findDestfunc;
		}

		public Teleport(String actorToMove, String destActor) : this( actorToMove, destActor, Vector2.Zero )
		{			
		}

		public Teleport(String actorToMove, String destActor, Vector2 offset)
		{
			m_actorStr = actorToMove;
			m_destActorStr = destActor;
			m_offset = offset;
		}

		public override void Enter()
		{
			Actor srcActor = null;
			if( m_findSrcActorFunc != null )
			{
				srcActor = m_findSrcActorFunc();
			}
			else
			{
				srcActor = Actor.GetNamed( m_actorStr );
			}

			Actor destActor = Actor.GetNamed(m_destActorStr);
			if (destActor == null && m_findDestActorFunc != null)
			{
				destActor = m_findDestActorFunc();
			}

			// The facing comes from a MoveToPoint destination, or else from the offset's X sign.
			// An offset of (3,0) leaves the actor to the right of the target facing LEFT, back
			// toward it; an X of zero gives no facing.
			MoveToPoint.FacingDir fd = MoveToPoint.FacingDir.NONE;

			if (srcActor != null && destActor != null)
			{
				Vector2 destPos = destActor.Position + m_offset;

				if (destActor is MoveToPoint)
				{
					fd = ((MoveToPoint)destActor).FacingDirection;
				}
				else if (m_offset != Vector2.Zero)
				{
					if (m_offset.X > 0)
					{
						fd = MoveToPoint.FacingDir.LEFT;
					}
					else if ( m_offset.X < 0 )
					{
						fd = MoveToPoint.FacingDir.RIGHT;
					}
				}

				Unit unit = srcActor as Unit;
				if( unit != null )
				{
					TeleportUnit( unit, destPos );
				}
				else
				{
					srcActor.Position = destPos;
				}

				// Units turn through the AnimSM direction, updated at once. UnitDecorative and
				// SeasonGod face right with a negative Size.X, and other actors face right with a
				// positive one.
				if (fd == MoveToPoint.FacingDir.RIGHT)
				{
					if (unit != null)
					{
						unit.AnimSM.Direction = new Vector2(1, 0);
						unit.AnimSM.Update(0);
					}
					else if (srcActor is UnitDecorative || srcActor is SeasonGod)
					{
						if (srcActor.Size.X > 0)
						{
							srcActor.Size = new Vector2(-srcActor.Size.X, srcActor.Size.Y);
						}
					}
					else if (srcActor.Size.X < 0 )
					{
						srcActor.Size = new Vector2(-srcActor.Size.X, srcActor.Size.Y);
					}
				}
				else if (fd == MoveToPoint.FacingDir.LEFT)
				{
					if (unit != null)
					{
						unit.AnimSM.Direction = new Vector2(-1, 0);
						unit.AnimSM.Update(0);
					}
					else if (srcActor is UnitDecorative || srcActor is SeasonGod)
					{
						if (srcActor.Size.X < 0)
						{
							srcActor.Size = new Vector2(-srcActor.Size.X, srcActor.Size.Y);
						}
					}
					else if (srcActor.Size.X > 0)
					{
						srcActor.Size = new Vector2(-srcActor.Size.X, srcActor.Size.Y);
					}
				}
			}
		}

		/// <summary>
		/// Returns on a null unit. Otherwise it stops the AI and moves the unit, its physics body
		/// and its avoid-sensor body, the two bodies offset by DEFAULT_COLLISION_OFFSET. Any Skull
		/// found for the unit is moved with its body to destPos without the offset.
		/// </summary>
		public static void TeleportUnit( Unit unit, Vector2 destPos )
		{
			if( ! (unit != null) )
			{
				return;
			}
			unit.AIStop();
			unit.Position = destPos;
			if (unit.Body != null)
			{
				unit.Body.Position = destPos + Unit.DEFAULT_COLLISION_OFFSET;
			}
			if (unit.AvoidSensorBody != null)
			{
				unit.AvoidSensorBody.Position = destPos + Unit.DEFAULT_COLLISION_OFFSET;
			}
			Skull skull = Skull.Find(unit);
			if (skull != null)
			{
				skull.Position = destPos;
				if (skull.Body != null)
				{
					skull.Body.Position = destPos;
				}
			}
		}
	}

	/// <summary>
	/// Broadcasts its message immediately on Enter and completes in the same step.
	/// </summary>
	public class SendMsg : InstantCommand
	{
		Message m_msg;
		public string MsgName
		{
			get
			{
				if (m_msg == null)
					return null;
				return m_msg.Name;
			}
		}

		public SendMsg(Message msg)
		{
			m_msg = msg;
		}

		public SendMsg(string msgName)
		{
			m_msg = new Message(msgName, this);
		}

		public override void Enter()
		{
			// This compares references, so the "UnitGroupMove" sound is stopped only when the held
			// message is that very Messages.ModeLevelComplete object.
			if( m_msg == Messages.ModeLevelComplete )
			{
				World.Instance.SoundManager.Stop("UnitGroupMove", null, SoundManager.AudioStopOptions.Immediate);
			}

			Switchboard.Instance.BroadcastImmediate(m_msg);
		}
	}

	public class StartBattle : SendMsg
	{
		/// <summary>
		/// The bookmark is added to the default script when this command is constructed, not when
		/// it is entered.
		/// </summary>
		public StartBattle() : base(Messages.StartBattle)
		{
			MapScript.s_internalDefaultScript.AddBookmark();
		}

		public override void Restore()
		{
			return;
		}
	}

	/// <summary>
	/// Subscribes on Enter and completes once m_count reaches m_requiredCount. It also records
	/// received messages in the tutorial's pending list under its hash and consumes from that list
	/// on Enter and Exit, so counts carry over between commands with the same name and required
	/// count.
	/// </summary>
	public class WaitForMsg : Command, IMessageListener
	{
		protected int m_count = 0;
		protected int m_requiredCount;

		public override void Restore()
		{
			return;
		}

		protected string m_msgName = "";
		public WaitForMsg(string msgName) : this( msgName, 1 )
		{
		}

		public WaitForMsg(string msgName, int num)
		{
			m_msgName = msgName;
			m_requiredCount = num;
		}

		public WaitForMsg(Message msg) : this(msg.Name, 1)
		{
		}

		public WaitForMsg(Message msg, int num) : this(msg.Name, num)
		{
		}

		/// <summary>
		/// Combines the name hash and required count, so two waits with the same name and count
		/// share pending entries. With a string hash h and a count of 1, the result is (851 + h) ×
		/// 37 + 1, and overflow wraps in the default unchecked context.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 23;
			hash = hash * 37 + WebUtil.GetStringHash(m_msgName);
			hash = hash * 37 + m_requiredCount;
			return hash;
		}

		public override void Enter()
		{
			Switchboard.Instance.Subscribe(m_msgName, this);
			// The pending count taken before its decrement becomes the starting count: a stored
			// count of 3 starts m_count at 3 and leaves 2 behind. The -1 returned for no entry is
			// clamped to 0.
			m_count = ConsumePendingMessage();
			if(m_count <0)
			{
				m_count = 0;
			}
		}

		#region IMessageListener Members
		
		public virtual void ReceiveMessage(Message message)
		{
			if (message.Name == m_msgName)
			{
				// Every matching message is counted, whether or not tutorial data exists.
				m_count++;
				if (TutorialTipManager.Instance.TipsCompleted != null)
				{
					if (TutorialTipManager.Instance.TipsCompleted.PendingMessages != null)
					{
						int tagHash = GetHashCode();
						List<TutorialData.MessageCount> pending = TutorialTipManager.Instance.TipsCompleted.PendingMessages;
						bool bFound = false;
						// Every entry with a matching hash is read, incremented and written back
						// to the list; if none matched, a new entry with a count of 1 is added.
						for(int i = 0; i < pending.Count; i++)
						{
							if (pending[i].MsgHash == tagHash)
							{
								TutorialData.MessageCount data = pending[i];
								data.MsgCount++;
								pending[i] = data;
								bFound = true;
							}
						}
						if (!bFound)
						{
							TutorialData.MessageCount data = new TutorialData.MessageCount(tagHash, 1);
							pending.Add(data);

						}
					}
				}
			}
		}
		
		#endregion

		public override bool IsComplete()
		{
			return m_count >= m_requiredCount;
		}

		public override void Exit(bool bIsLevelExiting)
		{
			// Consumes one pending record before unsubscribing; for example, a single received
			// message that completed this wait leaves a count of 1, which is removed here.
			ConsumePendingMessage();
			Switchboard.Instance.Unsubscribe(m_msgName, this);
		}

		/// <summary>
		/// Works on the first entry matching this hash: it decrements the count, removes the entry
		/// once the count reaches zero or below, and returns the count from before the decrement.
		/// It returns -1 when there is no tutorial data, no list, or no match.
		/// </summary>
		public int ConsumePendingMessage()
		{
			if (TutorialTipManager.Instance.TipsCompleted != null)
			{
				if (TutorialTipManager.Instance.TipsCompleted.PendingMessages != null)
				{
					int tagHash = GetHashCode();
					List<TutorialData.MessageCount> pending = TutorialTipManager.Instance.TipsCompleted.PendingMessages;
					for (int i = 0; i < pending.Count; i++)
					{
						TutorialData.MessageCount data = pending[i];
						if (pending[i].MsgHash == tagHash)
						{
							int curCount = data.MsgCount;
							data.MsgCount--;
							if (data.MsgCount <= 0)
							{
								pending.RemoveAt(i);
								i--;
							}
							else
							{
								pending[i] = data;
							}
							return curCount;
						}
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Zeroes only the local count; the tutorial pending list keeps its entries.
		/// </summary>
		public override void Reset()
		{
			m_count = 0;
		}
	}

	public class WaitForBattleFinished : WaitForMsg
	{
		public WaitForBattleFinished() : base( Messages.BattleFinished )
		{
		}

		/// <summary>
		/// Also waits until UnitActionManager has no actions left.
		/// </summary>
		public override bool IsComplete()
		{
			return base.IsComplete() && !UnitActionManager.Instance.HasActions();
		}

		/// <summary>
		/// After the base skip, the enemies are killed.
		/// </summary>
		public override void Skip()
		{
			base.Skip();
			ScreenPlayLevel.KillEnemies();
		}

		/// <summary>
		/// Deselects the player's selected unit, and kills the enemies when the script is skipping
		/// forward.
		/// </summary>
		public override void Exit(bool bIsLevelExiting)
		{
			base.Exit(bIsLevelExiting);
			Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
			if (unit != null)
			{
				unit.Deselect();
			}
			if( MapScript.IsSkippingForward )
			{
				ScreenPlayLevel.KillEnemies();
			}
		}
	}

	public class SuspendBattle : InstantCommand
	{
		public SuspendBattle() : this( true )
		{
		}

		/// <summary>
		/// By default a bookmark is added to the default script at construction; Enter then turns
		/// battle off.
		/// </summary>
		public SuspendBattle(bool bAddBookmark)
		{
			if (bAddBookmark)
			{
				MapScript.s_internalDefaultScript.AddBookmark();
			}
		}

		public override void Enter()
		{
			ScreenPlayLevel.MapScript.AllowBattle = false;
		}
	}

	public class ContinueBattle : InstantCommand
	{
		public ContinueBattle():this(true)
		{			
		}

		/// <summary>
		/// Like SuspendBattle, this may add a bookmark at construction time.
		/// </summary>
		public ContinueBattle(bool bAddBookmark)
		{
			if (bAddBookmark)
			{
				MapScript.s_internalDefaultScript.AddBookmark();
			}
		}

		public override void Enter()
		{
			ScreenPlayLevel.MapScript.AllowBattle = true;

			// resume unit idle anims
			TerritoryMap territory = Map.Instance.CurrentPage as TerritoryMap;
			if( territory != null )
			{
				for( int i = 0 ; i < territory.AllUnits.Count ; i++ )
				{
					// Every unit on the current TerritoryMap page is returned to its default
					// animation state.
					territory.AllUnits[i].AnimSM.GoToState(territory.AllUnits[i].AnimSM.GetDefaultState().Name);
				}
			}

			UnitOwner player = ScreenPlayLevel.GetPlayer();
			if (player != null)
			{
				// resume the zoom level to whatever it usually is
				World.Instance.Camera.ZoomLevel = World.Instance.Camera.CalcRelativeZoom(player.ZoomDistance);

				// resume ranged counter animations
				Unit unit = player.GetSelectedUnit();
				// The counter-attack animation is resynced only when the selected unit is in
				// target selection and its target is alive.
				if (unit != null && unit.GetMode() == Unit.Modes.TARGET_SELECT)
				{
					Unit target = unit.GetTarget();
					if (target != null && !target.IsDead())
					{
						target.SyncCounterAttackAnimHandler();
					}
				}
			}

			// resume skull
			Actor skull = SelectedActor.Instance.GetSelection() as Actor;
			// The camera follows whatever actor SelectedActor currently holds, using
			// CAM_FOLLOW_OFFSET.
			if (skull != null)
			{
				World.Instance.Camera.SetFollowActor(skull, ScreenPlayLevel.CAM_FOLLOW_OFFSET, false);
			}
		}
	}

	/// <summary>
	/// Does nothing on entry and holds the script until UnitActionManager reports no actions.
	/// </summary>
	public class WaitForNoUnitActions : Command
	{
		public override bool IsComplete()
		{
			return !UnitActionManager.Instance.HasActions();
		}
	}
}
