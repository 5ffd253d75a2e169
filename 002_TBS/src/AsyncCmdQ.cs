/*
 * These are the commands replayed during asynchronous matches, plus two helpers for ordering and
 * storing match progress. Each command stores names, seats or positions when it is built, and
 * looks up the live actors through Map.Instance only when it runs. Work is split across the
 * Command lifecycle methods Enter, Update, IsComplete, Exit and Reset. AsyncCmdQ holds these
 * commands, and GetCurrentCommand reports which one is running. AsyncMessageComparer orders
 * AsyncGameMessage objects by sequence number. TBSAsyncBlob_Player saves the last sequence number
 * a player saw, as a base64 JSON string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Messaging;
using AngelXNA.Net;

namespace TBS
{
    /// <summary>
    /// This class serves as a variant of CmdQ for use in Async matches.
    /// </summary>
    public class AsyncCmdQ : CmdQ
    {
        public int MapPlacement = -1;

        /// <summary>
        /// noAdd is passed straight to the CmdQ constructor, and this class adds no logic of its
        /// own to it.
        /// </summary>
        public AsyncCmdQ(bool noAdd) : base(noAdd) {}

        /// <summary>
        /// Clears all of the commands from the queue and starts at index 0.
        /// </summary>
        public void Clear()
        {
            m_commands.Clear();
            // The index is reset together with the list, so that after new commands are added,
            // execution starts again from the first one.
            m_curCommand = 0;
        }

        /// <summary>
        /// Gets the command object that is currently in execution.
        /// </summary>
        public Command GetCurrentCommand()
        {
            // The bounds check makes the method return null for an empty queue, and for an index
            // that has moved past the last command.
            if (CommandIndex >= 0 && CommandIndex < m_commands.Count)
            {
                return m_commands[CommandIndex];
            }
            else
            {
                return null;
            }
        }


    }

    /// <summary>
    /// Replays a recorded move. A plain actor is tweened with Actor.MoveTo and reports completion
    /// through a Switchboard message. A Unit walks to the destination by AI pathfinding, driven
    /// from Update, and falls back to a straight-line tween if pathfinding fails.
    /// </summary>
    public class AsyncMoveTo : Command, IMessageListener
    {
        string m_actorStr;
        Actor m_actor;
        Unit m_unit;
        Vector2 m_destPos;
        bool m_bInProgress;
        bool m_bPathFailed;
        bool m_bDead;

        public override void Restore()
        {
        }

        public AsyncMoveTo(string actorToMove, Vector2 destPos, bool bDead) : base(true)
        {
            m_actorStr = actorToMove;
            m_destPos = destPos;
            // bDead records that the unit should be dead when it arrives, and Enter kills a living
            // unit in that case.
            m_bDead = bDead;
            m_bInProgress = false;
        }

        public override void Enter()
        {
            // The actor is looked up by name at Enter rather than at construction, so it only
            // needs to exist by the time this command runs.
            m_actor = Map.Instance.FindActorByName(m_actorStr);
            m_bPathFailed = false;

            if (m_actor != null)
            {
                m_unit = m_actor as Unit;
                if (m_unit == null)
                {
                    // The subscription is made before MoveTo starts, so the finish message cannot
                    // be missed; ReceiveMessage removes it again once the message arrives.
                    Switchboard.Instance.Subscribe("MoveToCommand_Finished", this);
                    // The duration is the distance divided by 14. For example, a move of 70 units
                    // takes 5 seconds.
                    m_actor.MoveTo(m_destPos, (m_actor.Position - m_destPos).Length() / 14f, true, "MoveToCommand_Finished");

                    // The sign of Size.X sets which way the sprite faces, and decorative actors
                    // use the opposite convention. Moving right, a decorative actor must end with
                    // a negative X and any other actor with a positive X; moving left, the reverse
                    // applies.
                    bool bDecorative = (m_actor is UnitDecorative);
                    if (m_destPos.X > m_actor.Position.X)
                    {
                        if ((bDecorative && m_actor.Size.X > 0) || (!bDecorative && m_actor.Size.X < 0))
                        {
                            m_actor.Size = new Vector2(-m_actor.Size.X, m_actor.Size.Y);
                        }
                    }
                    else
                    {
                        if ((bDecorative && m_actor.Size.X < 0) || (!bDecorative && m_actor.Size.X > 0))
                        {
                            m_actor.Size = new Vector2(-m_actor.Size.X, m_actor.Size.Y);
                        }
                    }

                    SpriteActor sa = m_actor as SpriteActor;
                    if (sa != null)
                    {
                        sa.PlayAnim("Move_Loop_AP", true);
                    }

                    m_bInProgress = true;
                }
                else
                {
                    // For a Unit, Enter only prepares the unit and leaves m_bInProgress false. The
                    // first Update then sees that flag and starts the AI move.
                    m_unit.ResetDynamics();

                    if (m_unit.Body != null)
                    {
                        // The body is kept awake for the whole move; Exit allows sleeping again.
                        m_unit.Body.SleepingAllowed = false;
                    }

                    if (!m_unit.IsDead() && m_bDead)
                    {
                        // After this, Update takes the dead branch and snaps the body straight to
                        // the destination instead of walking it there.
                        m_unit.Die(true);
                    }
                    m_bInProgress = false;
                }
            }
            else
            {
                m_bInProgress = false;
            }
        }

        public void ReceiveMessage(Message message)
        {
            // The sender is checked because every AsyncMoveTo shares the same message name, so
            // finish messages from other actors must be ignored.
            if (message.Sender == m_actor && message.Name == "MoveToCommand_Finished")
            {
                m_bInProgress = false;
                Switchboard.Instance.Unsubscribe("MoveToCommand_Finished", this);
                SpriteActor sa = m_actor as SpriteActor;
                if (sa != null)
                {
                    sa.PlayAnim("neutral_non_playable", true);
                }
            }
        }

        public override bool IsComplete()
        {
            if (m_unit == null)
            {
                // For a non-Unit actor, completion comes from polling the tween directly. The
                // m_bInProgress flag is used only when the actor was never found.
                if (m_actor != null)
                {
                    return !m_actor.InMoveTo();
                }
                else
                {
                    return !m_bInProgress;
                }
            }
            else
            {
                if (m_unit.IsDead())
                {
                    return !m_bInProgress;
                }
                else
                {
                    // A living unit whose first Update has not yet run is never complete, even if
                    // it happens to be standing at the destination already.
                    if (!m_bInProgress)
                    {
                        return false;
                    }

                    // the pathfinding failed, so we fell back to linear motion
                    if (m_bPathFailed)
                    {
                        return !m_unit.InMoveTo();
                    }
                    else
                    {
                        // AI is done
                        return m_unit.IsPathFinished();
                    }
                }
            }
        }

        public override void Update(float dt)
        {
            // Non-Unit actors need no per-frame work, because their tween and the finish message
            // carry the whole move.
            if (m_unit == null)
            {
                return;
            }

            if (m_unit.IsDead())
            {
                m_bInProgress = false;
                // A dead unit is not walked. Both the actor and its physics body are placed at the
                // destination at once, with the body shifted by the collision offset and its
                // velocity cleared.
                m_unit.Position = m_destPos;

                if (m_unit.Body != null)
                {
                    m_unit.Body.Position = m_destPos + Unit.DEFAULT_COLLISION_OFFSET;
                    m_unit.Body.LinearVelocity = Vector2.Zero;
                }
            }
            else
            {
                if (!m_bInProgress)
                {
                    m_bInProgress = true;

                    // Movement is enabled and any earlier AI order is stopped before the new
                    // AIMoveTo, so the unit starts from a clean order.
                    m_unit.EnableMovement();
                    m_unit.AIStop();
                    m_unit.AIMoveTo(m_destPos);
                }
            }
            
            bool bPathfinding = m_unit.IsPathfinding();
            bool bPathFinished = m_unit.IsPathFinished();
            bool bPathFailed = m_unit.IsPathFailed();

            bool bAIDone = (bPathFinished || bPathFailed);

            if (!m_bPathFailed)
            {
                // This restarts the path in two cases. One is when none of the three path flags
                // are set. The other is when pathfinding is running but not finished while the
                // boid has stopped moving. The early return gives the restarted path a frame
                // before the failure check below runs.
                if ((!bPathfinding && !bPathFinished && !bPathFailed) ||
                    (bPathfinding && !bAIDone && !m_unit.Boid.IsMoving))
                {
                    // unit got knocked off pathfinding, so reset it
                    m_unit.AIStop();
                    m_unit.AIMoveTo(m_destPos);
                    return;
                }
            }

            // the AI failed, so just move there
            if (bPathFailed || !m_unit.IsExecutingOrder)
            {
                if (!m_bPathFailed)
                {
                    m_bPathFailed = true;
                    m_unit.AIStop();
                    // Physics is suspended so the body does not fight the linear tween; Exit
                    // resumes it only when this fallback ran.
                    m_unit.SuspendPhysics();

                    // The duration is the distance divided by 10, and no finish message is given.
                    // For example, 30 units takes 3 seconds.
                    m_actor.MoveTo(m_destPos, (m_unit.Position - m_destPos).Length() / 10, true);
                }
            }
        }

        /// <summary>
        /// Exit always leaves a living unit stopped, with movement disabled and standing exactly on
        /// the destination, whether the move finished, fell back or was cut short.
        /// </summary>
        public override void Exit(bool bIsLevelExiting)
        {
            if (m_unit != null)
            {
                if (m_unit.Body != null)
                {
                    m_unit.Body.SleepingAllowed = true;
                }

                if (!m_unit.IsDead())
                {
                    m_unit.AIStop();
                    m_unit.DisableMovement(true);
                    if (m_bPathFailed)
                    {
                        m_unit.ResumePhysics();
                    }

                    // The unit is snapped only if it is off by more than sqrt(1e-5), about 0.003
                    // units, which avoids needless body moves for tiny errors.
                    if ((m_unit.Position - m_destPos).LengthSquared() > 1e-5f)
                    {
                        m_unit.Position = m_destPos;

                        if (m_unit.Body != null)
                        {
                            m_unit.Body.Position = m_destPos + Unit.DEFAULT_COLLISION_OFFSET;
                            m_unit.Body.LinearVelocity = Vector2.Zero;
                        }
                    }

                    m_unit.RefreshTerrainType();
                }
            }
            // The Switchboard subscription is removed here as well, which covers an exit that
            // happens before the finish message arrived.
            Switchboard.Instance.Unsubscribe("MoveToCommand_Finished", this);
            // Reset clears the cached references, so a later Enter looks the actor up by name
            // again.
            Reset();
        }

        public override void Reset()
        {
            m_actor = null;
            m_unit = null;
            m_bInProgress = false;
        }
    }

    /// <summary>
    /// Replays a unit action received over the network. It finds the acting unit and the target by
    /// name, selects the unit and starts the action, then waits until the unit leaves ACTION mode.
    /// </summary>
    public class AsyncAction : Command
    {
        internal string m_unitName;
        internal string m_targetName;
        internal UnitAction.Types m_actionType;
        internal NetPkt_UnitAction m_pkt;

        Unit m_unit;

        public AsyncAction(string unitName, UnitAction.Types actionType, string targetName, TBSNetPacket pkt)
            : base(true)
        {
            m_unitName = unitName;
            m_targetName = targetName;
            m_actionType = actionType;
            // The cast yields null when the packet is not a NetPkt_UnitAction, and that null is
            // passed on to ActionStartNet.
            m_pkt = pkt as NetPkt_UnitAction;
        }

        public override void Enter()
        {
            m_unit = Map.Instance.FindActorByName(m_unitName) as Unit;

            if (m_unit == null)
            {
                return;
            }

            SelectedActor.Instance.SetSelection(m_unit);

            // The target can be null if no actor has that name or the actor is not ITargetable;
            // the action is started anyway.
            ITargetable target = Map.Instance.FindActorByName(m_targetName) as ITargetable;

            m_unit.ActionStartNet(m_actionType, target, m_pkt);
        }

        public override bool IsComplete()
        {
            // The command also completes at once when the unit was not found at Enter.
            return (m_unit == null || (m_unit.GetMode() != Unit.Modes.ACTION));
        }

        public override void Exit(bool bIsLevelExiting)
        {
            if (m_unit != null)
            {
                if (!bIsLevelExiting)
                {
                    // The AI move state is reset only when the level is still running.
                    m_unit.AIMoveReset();
                }
                m_unit = null;
            }
        }
    }

    /// <summary>
    /// Moves a unit into a building, or out of one when the building name is null or empty, which
    /// sets InsideBuilding to null. The command finishes within its first check.
    /// </summary>
    public class AsyncBuildingOccupy : Command
    {
        string m_unitName;
        internal string m_bldgName;

        public AsyncBuildingOccupy(string unitName, string bldgName)
            : base(true)
        {
            m_unitName = unitName;
            m_bldgName = bldgName;
        }

        public override void Enter()
        {
            Unit unit = Map.Instance.FindActorByName(m_unitName) as Unit;
            Building bldg = string.IsNullOrEmpty(m_bldgName) ? null : Map.Instance.FindActorByName(m_bldgName) as Building;

            if (unit == null)
            {
                return;
            }

            unit.InsideBuilding = bldg;
            if (bldg != null)
            {
                // The physics body goes to the haunt position and the actor goes to that position
                // minus its CollisionOffset, so the collision point sits on the haunt spot.
                unit.Position = bldg.GetHauntPosition() - unit.CollisionOffset;
                if (unit.Body != null)
                {
                    unit.Body.Position = bldg.GetHauntPosition();
                }
            }
            // The terrain type is refreshed after the move, in both the entering and the leaving
            // case.
            unit.RefreshTerrainType();
        }

        public override bool IsComplete()
        {
            return true;
        }

        public override void Exit(bool bIsLevelExiting)
        {
        }
    }

    /// <summary>
    /// Replays a unit spawn. Update retries each frame until any running FX have finished. It then
    /// spawns the unit under the recorded name and links it to its shrine or plays the Oni summon
    /// FX, and the command waits until those effects and any "cheer" animation are done.
    /// </summary>
    public class AsyncSpawn : Command
    {
        int m_aiIndex;
        string m_unitName;
        string m_shrineName;
        string m_archetypeName;
        int m_ownerRice;
        Vector2 m_unitPos;

        bool m_bDone;
        bool m_bWaitForOniFX;
        bool m_bSpawned;
        Unit m_spawnedUnit;
        float m_oldCamZoom;

        public AsyncSpawn(int aiIndex, string unitName, string shrineName, string archName, Vector2 pos, int ownerRice)
            : base(true)
        {
            m_aiIndex = aiIndex;
            m_unitName = unitName;
            m_shrineName = shrineName;
            m_archetypeName = archName;
            m_unitPos = pos;
            m_ownerRice = ownerRice;
        }

        public override void Enter()
        {
            base.Enter();

            // Starts false; an Update that bails out early (unknown archetype, no owner) sets it
            // so the command still finishes.
            m_bDone = false;
            m_bWaitForOniFX = false;
            m_bSpawned = false;

            // The zoom is saved so Exit can restore it, and the camera frames a 20 by 20 box
            // centred on the spawn point.
            m_oldCamZoom = World.Instance.Camera.ZoomLevel;
            World.Instance.Camera.Frame(new AngelXNA.Infrastructure.BoundingBox2D(m_unitPos - Vector2.One * 10, m_unitPos + Vector2.One * 10), 25);
        }

        public override void Update(float dt)
        {
            if (!m_bSpawned)
            {
                UnitOwner owner = null;
                UnitArchetype archetype = null;

                // An unknown archetype name, or an archetype that is not a UnitArchetype, ends the
                // command without spawning anything.
                if (ActorArchetype.AllArchetypes.ContainsKey(m_archetypeName))
                {
                    archetype = ActorArchetype.AllArchetypes[m_archetypeName] as UnitArchetype;
                }

                if (archetype == null)
                {
                    m_bDone = true;
                    return;
                }

                ScreenPlayLevel playLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                // The owner is chosen in this order. An Oni archetype goes to the Oni player, but
                // only on a ScreenPlayLevel. A valid index goes to the host's AI owner at that
                // index. Anything else goes to the local player, so an aiIndex of -1, for example,
                // gives GetPlayer().
                if (archetype is UnitArchetype_Oni && playLevel != null)
                {
                    owner = playLevel.GetOrCreateOniPlayer(false);
                }
                else if (m_aiIndex >= 0 && m_aiIndex < TBSPlayerList.Instance.GetHostPlayer().AIUnitOwners.Count)
                {
                    owner = TBSPlayerList.Instance.GetHostPlayer().AIUnitOwners[m_aiIndex];
                }
                else
                {
                    owner = ScreenPlayLevel.GetPlayer();
                }

                // The owner should never be null but just in case...
                if (owner == null)
                {
                    m_bDone = true;
                    return;
                }

                // Wait for the FX to play out
                if (!DelegateSequencer.AllGroupsFinished())
                {
                    // Returning before m_bSpawned is set makes the next Update repeat the
                    // archetype and owner lookups and wait again.
                    return;
                }

                bool bSummon = false;
                // Only these four archetypes count as summons. They add to the owner's "Summons"
                // stat and take the recorded rice value.
                if (archetype is UnitArchetype_Infantry ||
                    archetype is UnitArchetype_Cavalry ||
                    archetype is UnitArchetype_Archer ||
                    archetype is UnitArchetype_Rifleman)
                {
                    bSummon = true;
                    owner.StatManager.Add("Summons");
                }

                m_bSpawned = true;

                if (bSummon)
                {
                    // The rice total is set to the recorded absolute value rather than having a
                    // cost subtracted.
                    owner.Rice = m_ownerRice;
                }

                m_spawnedUnit = owner.SpawnUnit(archetype, m_unitPos, null);
                
                if (m_spawnedUnit != null)
                {
                    // The unit gets the recorded name so that later commands can find it by that
                    // name.
                    m_spawnedUnit.Name = m_unitName;

                    // Find the shrine and tell it to handle any necessary FX/SFX
                    Shrine theShrine = Map.Instance.FindActorByName(m_shrineName) as Shrine;
                    if (theShrine != null)
                    {
                        // Every shrine gets OnSpawn, but only these four shrine types are stored
                        // on the unit as its Shrine.
                        if (theShrine is FoxShrine || theShrine is CrowShrine || theShrine is SalamanderShrine || theShrine is MonkShrine)
                        {
                            m_spawnedUnit.Shrine = theShrine;
                        }

                        theShrine.OnSpawn(m_spawnedUnit);
                    }
                    else if (archetype is UnitArchetype_Oni)
                    {
                        // An Oni spawned without a shrine plays the summon FX. The command then
                        // stays busy until IsSpawnFXPlaying reports false, and StopSpawnFX is
                        // called.
                        UnitAction_SummonOni.PlaySpawnFX(m_spawnedUnit.Position, UnitArchetype.TeamColor.Oni);
                        m_bWaitForOniFX = true;
                    }
                }
            }


            if (m_bWaitForOniFX)
            {
                if (UnitAction_SummonOni.IsSpawnFXPlaying())
                {
                    m_bDone = false;
                }
                else
                {
                    UnitAction_SummonOni.StopSpawnFX();
                    m_bDone = true;
                }
            }
            else
            {
                // Without Oni FX, the command is done as soon as the spawn was attempted, even if
                // SpawnUnit returned null.
                m_bDone = m_bSpawned;
            }
        }

        public override void Exit(bool bIsLevelExiting)
        {
            m_spawnedUnit = null;

            // The camera target and offset are cleared and the zoom saved in Enter is restored.
            World.Instance.Camera.ClearTargetPosition();
            World.Instance.Camera.ClearOffset();
            World.Instance.Camera.ZoomLevel = m_oldCamZoom;
        }

        public override void Reset()
        {
            m_spawnedUnit = null;
        }

        public override bool IsComplete()
        {
            // Besides m_bDone, completion waits while the spawned unit's animation state machine
            // is in the "cheer" state.
            return (m_bDone && (m_spawnedUnit == null || !m_spawnedUnit.AnimSM.IsInState("cheer")));
        }
    }

    /// <summary>
    /// Creates a skull for a named unit, giving it the recorded name and position. All the work
    /// happens in Enter, and the command is complete immediately.
    /// </summary>
    public class AsyncCreateSkull : Command
    {
        string m_unitName;
        string m_skullName;
        Vector2 m_unitPos;

        public AsyncCreateSkull(string unitName, string skullName, Vector2 pos)
            : base(true)
        {
            m_unitName = unitName;
            m_skullName = skullName;
            m_unitPos = pos;
        }

        public override void Enter()
        {
            Unit unit = Map.Instance.FindActorByName(m_unitName) as Unit;

            if (unit == null)
            {
                return;
            }

            // The skull is created from the unit and then renamed and moved, so its position comes
            // from the recording rather than from where the unit is now.
            Skull skull = Skull.Create(unit, -1);
            if (skull != null)
            {
                skull.Name = m_skullName;
                skull.Position = m_unitPos;
            }
        }

        public override bool IsComplete()
        {
            return true;
        }
    }

    /// <summary>
    /// Waits a fixed time, counted by adding up dt in Update. For example, with a length of 1.5 and
    /// a dt of 0.5 it completes after the third Update. A length of zero or less completes without
    /// any Update.
    /// </summary>
    public class AsyncDelay : Command
    {
        float m_length;
        float m_curTime;

        public AsyncDelay(float time)
            : base(true)
        {
            m_length = time;
        }

        public override void Enter()
        {
            m_curTime = 0;
        }

        public override void Update(float dt)
        {
            m_curTime += dt;
        }

        public override bool IsComplete()
        {
            return (m_curTime >= m_length);
        }

        public override void Exit(bool bIsLevelExiting)
        {
            // Resetting on exit means the same instance starts from zero if it runs again.
            Reset();
        }

        public override void Reset()
        {
            m_curTime = 0;
        }
    }

    /// <summary>
    /// Replays a resignation by killing the local player's general. The camera frames the general,
    /// and the command waits for the death animation to finish before restoring the zoom.
    /// </summary>
    public class AsyncResign : Command
    {
        float m_oldCamZoom;
        /// <summary>
        /// This flag starts true, so that IsComplete and Exit do nothing when Enter found no living
        /// general.
        /// </summary>
        bool m_bAlreadyDead = true;

        public AsyncResign()
            : base(true)
        {
        }

        public override void Enter()
        {
            m_bAlreadyDead = true;
            UnitOwner player = ScreenPlayLevel.GetPlayer();

            if (player != null && player.General != null)
            {
                if (!player.General.IsDead())
                {
                    m_bAlreadyDead = false;
                    m_oldCamZoom = World.Instance.Camera.ZoomLevel;
                    World.Instance.Camera.Frame(player.General.BoundingBox, 25);
                    player.General.Die(true);
                }
            }
        }

        public override bool IsComplete()
        {
            UnitOwner player = ScreenPlayLevel.GetPlayer();

            if (player == null || player.General == null || m_bAlreadyDead)
            {
                return true;
            }

            // The command stays incomplete until the general's animation state is the death
            // animation and the sprite has stopped playing.
            if (!((UnitAnimSM)player.General.AnimSM).IsGeneralDeathAnim() || player.General.SpriteObject.IsPlaying)
            {
                return false;
            }

            return true;
        }

        public override void Exit(bool bIsLevelExiting)
        {
            // The camera is restored only when Enter changed it, which is why m_oldCamZoom is read
            // only in this case.
            if (!m_bAlreadyDead)
            {
                World.Instance.Camera.ClearTargetPosition();
                World.Instance.Camera.ClearOffset();
                World.Instance.Camera.ZoomLevel = m_oldCamZoom;
            }
        }

        public override void Reset()
        {
        }
    }

    /// <summary>
    /// Replays an alliance offer between two seats. It shows an accept dialog only when the
    /// recipient's Gamer is a SignedInGamer; otherwise it does nothing.
    /// </summary>
    public class AsyncAllianceOffer : ScriptCommands.InstantCommand
    {
        int m_seatFrom;
        int m_seatTo;
        int m_rice;

        public AsyncAllianceOffer(int seatFrom, int seatTo, int rice)
            : base(true)
        {
            m_seatFrom = seatFrom;
            m_seatTo = seatTo;
            m_rice = rice;
        }

        public override void Enter()
        {
            UnitOwner from = ScriptCommands.Util.GetPlayerByMapPos(m_seatFrom);
            UnitOwner to = ScriptCommands.Util.GetPlayerByMapPos(m_seatTo);
            if (from != null && to != null)
            {
                // If the recipient is a bot, it will make the proper decision on its own
                // Otherwise, the recipient needs to decide - if it's the local player, 
                // it's time for a dialog
                SignedInGamer gamer = to.TBSPlayer.Gamer as SignedInGamer;
                if (gamer != null)
                {
                    World.Instance.GameManager.AddDialog(DialogAllianceAccept.Create(from, to, m_rice));
                }
            }
        }
    }

    public class AsyncAllianceAccept : ScriptCommands.InstantCommand
    {
        int m_seatFrom;
        int m_seatTo;
        int m_rice;

        public AsyncAllianceAccept(int seatFrom, int seatTo, int rice)
            : base(true)
        {
            m_seatFrom = seatFrom;
            m_seatTo = seatTo;
            m_rice = rice;
        }

        public override void Enter()
        {
            UnitOwner from = ScriptCommands.Util.GetPlayerByMapPos(m_seatFrom);
            UnitOwner to = ScriptCommands.Util.GetPlayerByMapPos(m_seatTo);
            if (from != null && to != null)
            {
                // The alliance is added in both directions and the rice moves from the offering
                // seat to the receiving one. For example, with an m_rice of 50, to gains 50 and
                // from loses 50.
                to.AddDynamicAlly(from);
                from.AddDynamicAlly(to);
                to.Rice += m_rice;
                from.Rice -= m_rice;

                World.Instance.GameManager.AddDialog(DialogAllianceMsg.Create(from, to, DialogAllianceMsg.Message.Accepted));
            }
        }
    }

    /// <summary>
    /// Removes a dynamic alliance in both directions between the two seats and shows a Broken
    /// message. Nothing happens if either seat has no player.
    /// </summary>
    public class AsyncAllianceBreak : ScriptCommands.InstantCommand
    {
        int m_seatFrom;
        int m_seatTo;

        public AsyncAllianceBreak(int seatFrom, int seatTo)
            : base(true)
        {
            m_seatFrom = seatFrom;
            m_seatTo = seatTo;
        }

        public override void Enter()
        {
            UnitOwner from = ScriptCommands.Util.GetPlayerByMapPos(m_seatFrom);
            UnitOwner to = ScriptCommands.Util.GetPlayerByMapPos(m_seatTo);
            if (from != null && to != null)
            {
                to.RemoveDynamicAlly(from);
                from.RemoveDynamicAlly(to);

                World.Instance.GameManager.AddDialog(DialogAllianceMsg.Create(from, to, DialogAllianceMsg.Message.Broken));
            }
        }
    }

    /// <summary>
    /// Shows a Rejected message when both seats have players; no alliance state is changed.
    /// </summary>
    public class AsyncAllianceReject : ScriptCommands.InstantCommand
    {
        int m_seatFrom;
        int m_seatTo;

        public AsyncAllianceReject(int seatFrom, int seatTo)
            : base(true)
        {
            m_seatFrom = seatFrom;
            m_seatTo = seatTo;
        }

        public override void Enter()
        {
            UnitOwner from = ScriptCommands.Util.GetPlayerByMapPos(m_seatFrom);
            UnitOwner to = ScriptCommands.Util.GetPlayerByMapPos(m_seatTo);
            if (from != null && to != null)
            {
                // Unlike the Accept and Broken messages, this passes the recipient as the first
                // argument and the offering seat second.
                World.Instance.GameManager.AddDialog(DialogAllianceMsg.Create(to, from, DialogAllianceMsg.Message.Rejected));
            }
        }
    }

    /// <summary>
    /// Sets an item's enabled state, with visibility tied to it, and optionally marks the item as
    /// discovered. Discovery is only ever turned on here, never off.
    /// </summary>
    public class AsyncItemState : ScriptCommands.InstantCommand
    {
        string m_itemName;
        bool m_bEnabled;
        bool m_bDiscovered;
        public AsyncItemState(string name, bool en, bool dis)
            : base(true)
        {
            m_itemName = name;
            m_bEnabled = en;
            m_bDiscovered = dis;
        }

        public override void Enter()
        {
            UnitItem item = AngelXNA.Level.Map.Instance.FindActorByName(m_itemName) as UnitItem;
            if (item != null)
            {
                item.Enabled = m_bEnabled;
                item.Visible = m_bEnabled;
                if (m_bDiscovered)
                {
                    item.Discover();
                }
            }
        }
    }

    /// <summary>
    /// An IComparer object that compares two AsyncGameMessage objects.
    /// </summary>
    public class AsyncMessageComparer : IComparer<AsyncGameMessage>
    {
        /// <summary>
        /// The comparer holds no state, so one shared instance can serve every sort.
        /// </summary>
        public static AsyncMessageComparer Instance = new AsyncMessageComparer();

        public int Compare(AsyncGameMessage a, AsyncGameMessage b)
        {
            // When either argument is null, or the sequence numbers are equal, the two messages
            // compare as equal and the method returns 0.
            if (a != null && b != null)
            {
                if (a.SequenceNumber < b.SequenceNumber)
                {
                    return -1;
                }
                else if (a.SequenceNumber > b.SequenceNumber)
                {
                    return 1;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Keeps track of sequence numbers for a per-player queue.
    /// </summary>
    public class TBSAsyncBlob_Player : AsyncDataBlob
    {
        /// <summary>
        /// The last sequence number a player saw before ending his turn.
        /// </summary>
        public int LastSeenSeqNum = 0;

        /// <summary>
        /// LastSeenSeqNum is base64-encoded to avoid problems with the web
        /// server trying to parse it.
        /// </summary>
        public override void ReadJSON(object o)
        {
            string s = o as string;
            // The value is set to 0 before any parsing, so every early return below leaves it at
            // 0.
            LastSeenSeqNum = 0;
            if (s == null)
            {
                return;
            }
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(s);
            }
            catch (FormatException)
            {
                // Text that is not valid base64 leaves the value at 0.
                return;
            }
            s = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            
            // Old version did not use the string, so in cases where we don't
            // have a BLOB, we'll never catch up!  So set it to 0 by default.
            string[] fields = s.Split(',');
            // Only the first comma-separated field is used. For example, "MTI=" decodes to "12"
            // and gives 12, while "12,x" would also give 12.
            if (fields.Length < 1 || !Int32.TryParse(fields[0], out LastSeenSeqNum))
            {
                LastSeenSeqNum = 0;
            }
        }

        /// <summary>
        /// LastSeenSeqNum is base64-encoded to avoid problems with the web
        /// server trying to parse it.
        /// </summary>
        public override void WriteJSON(StringBuilder strBldr)
        {
            // The number is written as decimal text and base64-encoded, so 12 becomes "MTI=";
            // ReadJSON reverses these steps.
            string s = LastSeenSeqNum.ToString();
            AngelXNA.Util.WebUtil.JSON.WriteString(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s)), strBldr);
        }
    }

}
