/*
 * Defines the commands that level scripts queue up: speech scenes built from string resources,
 * camera cuts and framing, screen fades, unit and player flags, kills, and waits that finish on
 * messages, timers or polled game state. The classes override some of Enter, Update, IsComplete,
 * Skip, Exit, Reset and Restore, so each carries its own small state between those calls. Most
 * commands look up their target at Enter time, by name through Actor.GetNamed or by map position
 * through Util.GetPlayerByMapPos, and do nothing when the lookup fails. Shared state lives in
 * singletons: World.Instance.Camera, TransitionCamera.Instance, the lazily built ScreenUtil.Fader
 * and the static DamageNumber and ScreenPlayLevel settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Diagnostics.Contracts;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using AngelXNA.Level;
using AngelXNA.UI;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using World = AngelXNA.Infrastructure.World;


namespace TBS.ScriptCommands
{
    /// <summary>
    /// A command queue filled during construction with one SpeechBubble per numbered resource
    /// string whose key contains the scene ID. The bubbles are queued in line-number order.
    /// </summary>
    public class SpeechScene : CmdQ
    {
        /// <summary>
        /// This overload allows line numbers 0 through 9, so resource lines numbered 10 or higher
        /// are dropped.
        /// </summary>
        public SpeechScene(string sceneID)
            : this(sceneID, 10)
        {
        }

        public SpeechScene(string sceneID, int maxLines) :
            base()
        {
            // These are parallel arrays indexed by line number: slot i holds the text and speaker
            // of line i. Unfilled slots stay null, so gaps in the numbering are skipped below.
            string[] speechList = new string[maxLines];
            string[] actorList = new string[maxLines];

            // createIfNotExists and tryParents are both false, so only an already loaded set for
            // that exact culture is returned. Otherwise the result is null and AddStrings adds
            // nothing.
            System.Resources.ResourceSet rs =
                Properties.AllResources.ResourceManager.GetResourceSet(Properties.AllResources.Culture, false, false);

            AddStrings(sceneID, rs, speechList, actorList);

            // Walking from 0 upward adds the bubbles in line order, whatever order the resource
            // keys were enumerated in.
            for (int i = 0; i < speechList.Length; ++i)
            {
                if (speechList[i] != null)
                {
                    Add(new SpeechBubble(actorList[i], speechList[i]));
                }
            }

            // internalRemoveLast is handed the number of bubbles this queue now holds.
            MapScript.s_internalDefaultScript.internalRemoveLast(m_commands.Count);
        }

        /// <summary>
        /// Parses each matching key as scene ID, underscore, speaker, underscore, line number.
        /// Example: with scene "Intro" and key "Intro_Guard_3", the last underscore is at 11, so
        /// last becomes 12. The index parses "3", and the speaker is Substring(6, 12 - 5 - 2) =
        /// "Guard".
        /// </summary>
        private void AddStrings(string sceneID, System.Resources.ResourceSet rs, string[] speechList, string[] actorList)
        {
            // With no resource set there are no lines, and both arrays stay all null.
            if (rs == null)
                return;

            System.Collections.IDictionaryEnumerator en = rs.GetEnumerator();
            while (en.MoveNext())
            {
                string theKey = en.Key.ToString();
                // The speaker slice below counts sceneID.Length + 1 characters from the start of
                // the key, so it yields the speaker only when the key begins with the scene ID and
                // an underscore.
                if (theKey.Contains(sceneID))
                {
                    try
                    {
                        int last = theKey.LastIndexOf('_');
                        if (last < 0)
                        {
                            // With no underscore, last becomes Length - 1 after the increment, so
                            // only the final character is parsed as the line number.
                            last = theKey.Length - 2;
                        }
                        last++;
                        // A suffix that is not an integer, or an index outside 0..maxLines-1,
                        // throws here, and the empty catch skips that key.
                        int index = int.Parse(theKey.Substring(last, theKey.Length - last));
                        // When two keys share a line number, whichever the enumerator yields first
                        // is kept.
                        if (speechList[index] == null)
                        {
                            actorList[index] = theKey.Substring(sceneID.Length + 1, last - sceneID.Length - 2);
                            speechList[index] = en.Value.ToString();
                        }
                    }
                    catch
                    {
                    }
                }

            }
        }

        /// <summary>
        /// Skip and Restore are empty overrides with no base call, so skipping or restoring this
        /// queue runs none of the base behaviour.
        /// </summary>
        public override void Skip()
        {
        }

        public override void Restore()
        {
        }
    }

    /// <summary>
    /// Switches World.Instance.Camera to a new ScenarioCamera built from the named
    /// ScenarioCameraData. The switch is either an instant cut or a blend through the shared
    /// TransitionCamera. The command counts as complete once that camera is installed.
    /// </summary>
    public class UseCamera : Command
    {
        /// <summary>
        /// BATTLE also sets the new camera's zoom from the player's zoom distance in Enter; SCENE
        /// leaves the zoom as built.
        /// </summary>
        public enum CamPurpose
        {
            BATTLE,
            SCENE,
        };

        private string m_cameraStr;
        private float m_duration;
        private bool m_updatePosition;
        /// <summary>
        /// This is null after Reset or when the data lookup fails, and IsComplete treats null as
        /// finished.
        /// </summary>
        private ScenarioCamera m_newCamera;
        /// <summary>
        /// Set only when a timed transition is started. OnTransitionFinished compares against it,
        /// so clearing it in Reset makes a late callback do nothing.
        /// </summary>
        private TransitionCamera m_transitionCamera;
        private ScenarioCameraData m_newCamData;
        private CamPurpose m_purpose;

        /// <summary>
        /// Cuts to the camera at once.
        /// </summary>
        public UseCamera(string newCamera)
            : this(newCamera, -1f)
        {
        }
        /// <summary>
        /// A duration of zero or less cuts immediately, as the one-argument overload's -1 does.
        /// </summary>
        public UseCamera(string newCamera, float duration)
            : this(newCamera, duration, true)
        {
        }
        /// <summary>
        /// updatePosition is passed straight into the ScenarioCamera constructor in Enter.
        /// </summary>
        public UseCamera(string newCamera, float duration, bool updatePosition)
            : this(newCamera, duration, updatePosition, CamPurpose.SCENE)
        {
        }
        public UseCamera(string newCamera, float duration, bool updatePosition, CamPurpose purpose)
            : base()
        {
            m_cameraStr = newCamera;
            m_duration = duration;
            m_updatePosition = updatePosition;
            m_purpose = purpose;
        }

        public override void Enter()
        {
            // The lookup happens at Enter rather than in the constructor, so the camera data actor
            // only has to exist when the command runs.
            m_newCamData = Actor.GetNamed(m_cameraStr) as ScenarioCameraData;
            if (m_newCamData == null)
            {
                // With no data, the command logs and keeps the current camera. m_newCamera is
                // null, so IsComplete reports done at once.
                AngelXNA.Infrastructure.Logging.Log.Instance.Log("UseCamera ScriptCommand ERROR: could not find camera data named " + m_cameraStr);
                m_newCamera = null;
            }
            else
            {
                // The new camera is built with the current world camera as an argument, before any
                // switch happens.
                m_newCamera = new ScenarioCamera(m_newCamData, World.Instance.Camera, m_updatePosition);

                // keep the camera near the correct zoom distance when battle completes
                m_newCamera.ZoomMinDist = 12f;
                if (m_purpose == CamPurpose.BATTLE)
                {
                   // The relative zoom is applied only when a player is found; otherwise the
                   // camera keeps the zoom it was built with.
                   UnitOwner player = ScreenPlayLevel.GetPlayer();
                   if (player != null)
                   {
                      m_newCamera.ZoomLevel = m_newCamera.CalcRelativeZoom(player.ZoomDistance);
                   }
                }

                // A positive duration starts a timed blend from the current camera. The new camera
                // is installed by OnTransitionFinished, not here.
                if (m_duration > 0)
                {
                    m_transitionCamera = TransitionCamera.Instance;
                    m_transitionCamera.Transition(World.Instance.Camera, m_newCamera, m_duration, OnTransitionFinished);
                }
                else
                {
                    World.Instance.Camera = m_newCamera;
                }
            }
        }

        /// <summary>
        /// Callback for the transition. It installs the new camera only if the reporting transition
        /// is the one this command started and the command has not been reset since.
        /// </summary>
        public void OnTransitionFinished(TransitionCamera camera)
        {
            if (camera == m_transitionCamera)
            {
                World.Instance.Camera = m_newCamera;
            }
        }

        public override bool IsComplete()
        {
            // Completes either because there was nothing to switch to or because the new camera is
            // now the world camera. Until that assignment happens, this stays false.
            return (m_newCamera == null || m_newCamera == World.Instance.Camera);
        }

        public override void Exit(bool bIsLevelExiting)
        {
            // If the command is left before the transition reports back, the target camera is
            // installed anyway, so leaving early still ends on the requested camera.
            if (m_newCamera != null && m_newCamera != World.Instance.Camera)
            {
                World.Instance.Camera = m_newCamera;
            }

            // Reset drops the references, which also makes any later OnTransitionFinished call
            // ignore this command.
            Reset();
        }

        public override void Reset()
        {
            m_newCamera = null;
            m_transitionCamera = null;
            m_newCamData = null;
        }
    }

    /// <summary>
    /// Frames the camera around a set of actors, given by name, by reference or by finder
    /// delegates. Each actor's position is padded by a square buffer.
    /// </summary>
    public class CameraFrameActors : InstantCommand
    {
        private Actor[] m_actors;
        private string[] m_actorNames;
        private Util.FindActor[] m_actorFuncs;
        private Vector2 m_space;

        public CameraFrameActors(float worldBufferSpace, params string[] actorNames)
        {
            m_actorNames = actorNames;
            // The buffer is used as the same half-extent on both axes around each actor's
            // position.
            m_space = new Vector2(worldBufferSpace, worldBufferSpace);
        }

        public CameraFrameActors(float worldBufferSpace, params Actor[] actors)
        {
            m_actors = actors;
            m_space = new Vector2(worldBufferSpace, worldBufferSpace);
        }

        public CameraFrameActors(float worldBufferSpace, params Util.FindActor[] actorFuncs)
        {
            m_actorFuncs = actorFuncs;
            m_space = new Vector2(worldBufferSpace, worldBufferSpace);
        }

        public override void Enter()
        {
            // This stays null until the first actor is found, so a set with no resolvable actors
            // leaves the camera alone.
            BoundingBox2D? bb = null;
            // Only one source is used: names first, then actors, then finder functions, whichever
            // is first non-null and non-empty. Each constructor fills just one of them.
            if (m_actorNames != null && m_actorNames.Length > 0)
            {
                for (int i = 0; i < m_actorNames.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(m_actorNames[i]))
                    {
                        Actor actor = Actor.GetNamed(m_actorNames[i]);
                        if (actor != null)
                        {
                            // Each actor adds a box from Position - buffer to Position + buffer.
                            // Example: buffer 2 with actors at (0,0) and (10,4) gives boxes
                            // (-2,-2)-(2,2) and (8,2)-(12,6), merged into (-2,-2)-(12,6).
                            BoundingBox2D box = new BoundingBox2D(actor.Position - m_space, actor.Position + m_space);

                            if (!bb.HasValue)
                            {
                                bb = box;
                            }
                            else
                            {
                                bb = BoundingBox2D.CreateMerged((BoundingBox2D)bb, box);
                            }
                        }
                    }
                }
            }
            else if (m_actors != null && m_actors.Length > 0)
            {
                for (int i = 0; i < m_actors.Length; ++i)
                {
                    if (m_actors[i] != null)
                    {
                        BoundingBox2D box = new BoundingBox2D(m_actors[i].Position - m_space, m_actors[i].Position + m_space);

                        if (!bb.HasValue)
                        {
                            bb = box;
                        }
                        else
                        {
                            bb = BoundingBox2D.CreateMerged((BoundingBox2D)bb, box);
                        }
                    }
                }
            }
            else if (m_actorFuncs != null && m_actorFuncs.Length > 0)
            {
                for (int i = 0; i < m_actorFuncs.Length; ++i)
                {
                    // Finder delegates are called here at Enter time, so they see the actors as
                    // they are now. A null result is skipped.
                    Actor actor = m_actorFuncs[i]();
                    if (actor != null)
                    {
                        BoundingBox2D box = new BoundingBox2D(actor.Position - m_space, actor.Position + m_space);

                        if (!bb.HasValue)
                        {
                            bb = box;
                        }
                        else
                        {
                            bb = BoundingBox2D.CreateMerged((BoundingBox2D)bb, box);
                        }
                    }
                }
            }

            if (bb.HasValue)
            {
                World.Instance.Camera.Frame((BoundingBox2D)bb, 0f);
            }
        }

        public override void Skip()
        {
        }
    }

    /// <summary>
    /// Undoes framing: clears the camera's target position and makes it follow the currently
    /// selected actor with the level's follow offset.
    /// </summary>
    public class CameraFrameClear : InstantCommand
    {
        public CameraFrameClear()
        {
        }

        public override void Enter()
        {
            World.Instance.Camera.ClearTargetPosition();
            // If the current selection is not an Actor, the as-cast hands null to SetFollowActor.
            World.Instance.Camera.SetFollowActor(SelectedActor.Instance.CurrentSelection as Actor,
                                                    ScreenPlayLevel.CAM_FOLLOW_OFFSET, true);
        }
    }

    /// <summary>
    /// Moves one actor to a named world layer. The actor is found by name or by a finder delegate.
    /// </summary>
    public class ChangeLayer : InstantCommand
    {
        private string m_actorName;
        private string m_layerName;
        private Util.FindActor m_func;

        public ChangeLayer(Util.FindActor func, string layer)
        {
            m_func = func;
            m_layerName = layer;
        }

        public ChangeLayer(string actor, string layer)
        {
            m_actorName = actor;
            m_layerName = layer;
        }

        public override void Enter()
        {
            // A name lookup runs first; m_func is called only when that fails and a finder was
            // given.
            Actor actor = Actor.GetNamed(m_actorName);
            if (actor == null && m_func != null)
            {
                actor = m_func();
            }

            if (actor != null)
            {
                World.Instance.UpdateLayer(actor, m_layerName);
            }
        }

        public override void Restore()
        {
        }
    }

    // some useful base class for level scripts to use.
    public abstract class ProcessAllies : Command
    {
        /// <summary>
        /// Called once for each alive unit of the player at map position 0, in AliveUnits order,
        /// from Enter.
        /// </summary>
        protected abstract void Process(Unit u);

        public override void Enter()
        {
            // Only the player at map position 0 is processed. If no such player exists, nothing
            // happens.
            UnitOwner player = Util.GetPlayerByMapPos(0);
            if (player != null)
            {
                for (int i = 0; i < player.AliveUnits.Count; ++i)
                {
                    Process(player.AliveUnits[i]);
                }
            }
        }
    }

    /// <summary>
    /// Makes every alive ally cheer, then waits until their animations settle.
    /// </summary>
    public class HealAll : ProcessAllies
    {
        protected override void Process(Unit u)
        {
            u.Cheer();
        }

        /// <summary>
        /// Completes when every alive unit of map position 0 is in one of the listed resting or
        /// haunt states. With no player or no units, it is complete at once.
        /// </summary>
        public override bool IsComplete()
        {
            bool bDidHealAll = true;
            UnitOwner player = Util.GetPlayerByMapPos(0);
            if (player != null)
            {
                ReadOnlyCollection<Unit> units = player.AliveUnits;
                for (int i = 0; i < units.Count; ++i)
                {
                    AnimStateMachine animSM = units[i].AnimSM;
                    // A unit without an animation state machine ends the scan and reports
                    // complete, whatever the earlier units showed.
                    if (animSM == null)
                    {
                        bDidHealAll = true;
                        break;
                    }
                    // The running AND keeps the command pending while any single unit is in
                    // another state. Example: three units that are idle, sleeping and in some
                    // other state give false.
                    bDidHealAll = bDidHealAll && (animSM.IsInState("idle") || animSM.IsInState("idle_activated_AP") ||
                                 animSM.IsInState("idle_activated_noAP") || animSM.IsInState("non_playable") ||
                                 animSM.IsInState("sleeping") || animSM.IsInState("haunt") || animSM.IsInState("haunt_idle"));
                }
            }
            return bDidHealAll;
        }

        public override void Restore()
        {
        }
    }

    public class KillEnemies : InstantCommand
    {
        private bool m_bPlayFX;
        private bool m_bIgnoreGeneral;

        public KillEnemies()
            : this(false, false)
        {
        }

        public KillEnemies(bool bIgnoreGeneral, bool bPlayFX)
        {
            m_bIgnoreGeneral = bIgnoreGeneral;
            m_bPlayFX = bPlayFX;
        }

        public override void Enter()
        {
            // With bIgnoreGeneral set, KillNonGeneralUnits is called with 1 as its first argument;
            // otherwise KillEnemies is used. The default constructor passes false for both flags,
            // so it takes the KillEnemies path with bPlayFX false.
            if (m_bIgnoreGeneral)
            {
                ScreenPlayLevel.KillNonGeneralUnits(1, m_bPlayFX);
            }
            else
            {
                ScreenPlayLevel.KillEnemies(m_bPlayFX);
            }
        }

        public override void Restore()
        {
        }
    }

    public class KillAllOni : InstantCommand
    {
        public override void Enter()
        {
            // Reads slot 4 of UnitOwner.Players and kills by that owner's own MapPlacement. An
            // empty slot does nothing.
            UnitOwner owner = UnitOwner.Players[4];
            if (owner != null)
            {
                ScreenPlayLevel.KillPlayer(owner.MapPlacement);
            }
        }

        public override void Restore()
        {
        }
    }

    public class KillPlayer : InstantCommand
    {
        private int m_mapPos;

        public KillPlayer(int mapPos)
        {
            m_mapPos = mapPos;
        }

        public override void Enter()
        {
            ScreenPlayLevel.KillPlayer(m_mapPos);
        }

        public override void Restore()
        {
        }
    }

    public class SetOrderable : InstantCommand
    {
        private string actorName;
        private bool orderable;
        public SetOrderable(string actor, bool value)
        {
            this.actorName = actor;
            this.orderable = value;
        }

        public override void Enter()
        {
            Unit unit = Actor.GetNamed(actorName) as Unit;
            if (unit != null)
            {
                // The flag is stored inverted: orderable true clears ScriptNonOrderable. Missing
                // names and actors that are not a Unit are ignored.
                unit.ScriptNonOrderable = !orderable;
            }
        }
    }

    /// <summary>
    /// Runs a parameterless delegate once, when the command is entered.
    /// </summary>
    public class CallFunc : InstantCommand
    {
        public delegate void NoArgsFunc();
        NoArgsFunc func;
        public CallFunc(NoArgsFunc f)
        {
            func = f;
        }

        public override void Enter()
        {
            func();
        }
    }

    /// <summary>
    /// Waits for one UnitDamaged message whose sender is the named unit. It can also require a
    /// named attacker, and can require that the unit still be alive.
    /// </summary>
    public class WaitForUnitDamage : WaitForMsg
    {
        private string m_unitName;
        private string m_attackerName;
        private bool m_bAllowIfDead;
        public WaitForUnitDamage(string unitName, string attackerName, bool allowIfDead)
            : base(Messages.UnitDamaged, 1)
        {
            m_unitName = unitName;
            m_attackerName = attackerName;
            m_bAllowIfDead = allowIfDead;
        }
        public WaitForUnitDamage(string unitName, string attackerName)
            : this(unitName, attackerName, true)
        {
        }
        /// <summary>
        /// The single-name form accepts any attacker (the attacker name is empty) and counts damage
        /// even if the unit has died.
        /// </summary>
        public WaitForUnitDamage(string unitName)
            : this(unitName, "", true)
        {
        }

        /// <summary>
        /// Hashes the message name, unit name, attacker name and required count with the 23/37
        /// multiply-add pattern, so two waits with the same settings hash alike.
        /// </summary>
        public override int GetHashCode()
        {
           int iRtn = 23;
           iRtn = iRtn * 37 + WebUtil.GetStringHash(m_msgName);
           iRtn = iRtn * 37 + WebUtil.GetStringHash(m_unitName);
           iRtn = iRtn * 37 + WebUtil.GetStringHash(m_attackerName);
           iRtn = iRtn * 37 + m_requiredCount;

           return iRtn;
        }

        public override void ReceiveMessage(AngelXNA.Messaging.Message message)
        {
            Unit u = message.Sender as Unit;
            if (u != null)
            {
                // if the message has no attacker name, then accept it as is.
                if (!string.IsNullOrEmpty(m_attackerName))
                {
                    // Only Message_Damage carries an attacker, so once an attacker filter is set,
                    // any other message type is refused.
                    Message_Damage dmg = message as Message_Damage;

                    // if the attack is not the right attacker, then refuse to accept the message.
                    if (dmg == null || dmg.Attacker == null || dmg.Attacker.Name != m_attackerName)
                    {
                        return;
                    }
                }

                // if the unit is the one with the right name, then accept the message.
                if (u.Name == m_unitName && (m_bAllowIfDead || !u.IsDead()))
                {
                    // Only messages that pass every filter reach the base handling, which was set
                    // up with a count of 1.
                    base.ReceiveMessage(message);
                }
            }
        }
    }
    /// <summary>
    /// Waits for one UnitDeath message sent by the unit with the given name. Messages from other
    /// senders are ignored.
    /// </summary>
    public class WaitForUnitDeath : WaitForMsg
    {
        private string m_unitName;
        public WaitForUnitDeath(string unitName)
            : base(Messages.UnitDeath, 1)
        {
            m_unitName = unitName;
        }

        public override void ReceiveMessage(AngelXNA.Messaging.Message message)
        {
            Unit u = message.Sender as Unit;
            if (u != null && u.Name == m_unitName)
            {
                base.ReceiveMessage(message);
            }
        }
    }

    /// <summary>
    /// A message sent under the UnitsLeft name that carries how many units remain.
    /// </summary>
    public class MessageUnitsLeft : AngelXNA.Messaging.Message
    {
        public int UnitsLeft { get; set; }

        public MessageUnitsLeft(int numUnits, object sender)
            : base(Messages.UnitsLeft.Name, sender)
        {
            UnitsLeft = numUnits;
        }
    }
    /// <summary>
    /// Polls rather than listening: it completes once the player at mapPos has at most numUnits
    /// alive. Example: numUnits 2 stays pending at 3 alive units and completes at 2. If no player
    /// sits at mapPos, it never completes.
    /// </summary>
    public class WaitForUnitsLeft : Command
    {
        private int m_mapPos;
        private int m_unitsLeft;
        public WaitForUnitsLeft(int mapPos, int numUnits)
        {
            m_mapPos = mapPos;
            m_unitsLeft = numUnits;
        }

        public override bool IsComplete()
        {
            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            return (player != null && player.AliveUnits.Count <= m_unitsLeft);
        }
    }

    /// <summary>
    /// Waits for a span of time by adding up each frame's dt. Example: length 1.5 with dt 0.5
    /// completes after the third Update.
    /// </summary>
    public class Timer : Command
    {
        private float m_length;
        private float m_curTime;
        public Timer(float time)
        {
            m_length = time;
        }
        public override void Enter()
        {
            // Restarting from zero on Enter lets the same Timer instance run again.
            m_curTime = 0f;
        }

        public override void Update(float dt)
        {
            m_curTime += dt;
        }

        public override bool IsComplete()
        {
            return m_curTime >= m_length;
        }

        public override void Exit(bool bIsLevelExiting)
        {
            Reset();
        }
        public override void Reset()
        {
            m_curTime = 0f;
        }
        public override void Restore()
        {
        }
    }

    /// <summary>
    /// Completes once the player's selected unit is strictly closer than the given distance to the
    /// named actor, or at once if that actor does not exist.
    /// </summary>
    public class PlayerInRange : Command
    {
        private float m_distSq;
        private string m_targetActorName;
        private Actor m_targetActor;
        private bool m_inRange;
        public PlayerInRange(string name, float dist)
        {
            m_targetActorName = name;
            // The distance is squared so the check can compare LengthSquared without a square
            // root. Example: dist 3 stores 9, and a unit at offset (2,2), with squared length 8,
            // counts as in range.
            m_distSq = dist * dist;
        }

        public override void Enter()
        {
            m_targetActor = Actor.GetNamed(m_targetActorName);
            m_inRange = false;
        }

        public override void Update(float dt)
        {
            if (m_targetActor != null && !m_inRange)
            {
                Unit selected = ScreenPlayLevel.GetPlayerSelectedUnit();
                if (selected != null)
                {
                    if ((selected.Position - m_targetActor.Position).LengthSquared() < m_distSq)
                    {
                        // Latched: once set, it stays true even if the unit moves away again,
                        // until Reset.
                        m_inRange = true;
                    }
                }
            }
        }

        public override bool IsComplete()
        {
            if (m_targetActor == null || m_inRange)
            {
                return true;
            }

            return false;
        }

        public override void Exit(bool bIsLevelExiting)
        {
            Reset();
        }

        public override void Reset()
        {
            m_targetActor = null;
            m_inRange = false;
        }

        public override void Restore()
        {
        }
    }

    public class CreateBoundaries : InstantCommand
    {
        private bool m_bExtraTopBuffer;
        /// <summary>
        /// The parameterless form turns the extra top buffer on.
        /// </summary>
        public CreateBoundaries()
            : this(true)
        {
        }

        public CreateBoundaries(bool extraTopBuffer)
        {
            m_bExtraTopBuffer = extraTopBuffer;
        }

        public override void Enter()
        {
            ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            ScenarioCamera camera = World.Instance.Camera as ScenarioCamera;
            // Prefers the rectangle of the active ScenarioCamera's data. If the camera is some
            // other type, the current map page's position and size are used instead. Nothing
            // happens outside a ScreenPlayLevel.
            if (level != null && camera != null)
            {
                level.CreatePhysicsBoundaries(camera.Data.Position, camera.Data.Size, m_bExtraTopBuffer);
            }
            else if (level != null && Map.Instance.CurrentPage != null) {
                level.CreatePhysicsBoundaries(Map.Instance.CurrentPage.Position, Map.Instance.CurrentPage.Size, m_bExtraTopBuffer);
            }
        }
    }

    public class DestroyBoundaries : InstantCommand
    {
        public override void Enter()
        {
            ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (level != null)
            {
                level.DestroyPhysicsBoundaries();
            }
        }
    }

    /// <summary>
    /// Shared storage for commands that switch a per-player ability on or off. The subclasses write
    /// the inverse of m_enable into a Disabled flag on the player at m_mapPos, and do nothing if
    /// that player is missing.
    /// </summary>
    public abstract class SetPlayerBool : InstantCommand
    {
        protected int m_mapPos;
        protected bool m_enable;
        public SetPlayerBool(int mapPos, bool enable)
        {
            m_mapPos = mapPos;
            m_enable = enable;
        }
    }

    public class EatSkullAvailable : SetPlayerBool
    {
        public EatSkullAvailable(int mapPos, bool enable) : base(mapPos, enable) { }
        public override void Enter()
        {
            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            if (player != null)
            {
                player.EatSkullDisabled = !m_enable;
            }
        }
    }

    public class HauntAvailable : SetPlayerBool
    {
        public HauntAvailable(int mapPos, bool enable) : base(mapPos, enable) { }
        public override void Enter()
        {
            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            if (player != null)
            {
                player.HauntDisabled = !m_enable;
            }
        }
    }

    public class SecondaryInputAvailable : SetPlayerBool
    {
        public SecondaryInputAvailable(int mapPos, bool enable) : base(mapPos, enable) { }
        public override void Enter()
        {
            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            if (player != null)
            {
                player.SecondaryInputDisabled = !m_enable;
            }
        }
    }

    public class TertiaryInputAvailable : SetPlayerBool
    {
        public TertiaryInputAvailable(int mapPos, bool enable) : base(mapPos, enable) { }
        public override void Enter()
        {
            UnitOwner player = Util.GetPlayerByMapPos(m_mapPos);
            if (player != null)
            {
                player.TertiaryInputDisabled = !m_enable;
            }
        }
    }

    public class SetOrdersPerTurn : InstantCommand
    {
        private int m_ordersPerTurn;
        public SetOrdersPerTurn(int numOrders)
        {
            m_ordersPerTurn = numOrders;
        }
        public override void Enter()
        {
            ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (level == null)
            {
                return;
            }
            // Every player of the current level gets the same limit, and the static MaxOrders is
            // updated to match. Outside a ScreenPlayLevel nothing changes, including MaxOrders.
            for (int i = 0; i < level.Players.Count; ++i)
            {
                level.Players[i].OrdersPerTurn = m_ordersPerTurn;
            }
            ScreenPlayLevel.MaxOrders = m_ordersPerTurn;
        }
    }

    public class SetActorVisible : InstantCommand
    {
        protected string m_actorName;
        protected bool m_bEnable;
        public SetActorVisible(string actorName, bool bEnable)
        {
            m_actorName = actorName;
            m_bEnable = bEnable;
        }

        public override void Enter()
        {
            Actor actor = Actor.GetNamed(m_actorName);
            if (actor != null)
            {
                // Visible and Enabled are set together, so hiding an actor also disables it.
                actor.Visible = m_bEnable;
                actor.Enabled = m_bEnable;
            }
        }
    }

    public class SetTriggerEnabled : InstantCommand
    {
        protected string m_triggerName;
        protected bool m_bEnable;
        public SetTriggerEnabled(string triggerName, bool bEnable)
        {
            m_triggerName = triggerName;
            m_bEnable = bEnable;
        }

        public override void Enter()
        {
            TriggerActor actor = Actor.GetNamed(m_triggerName) as TriggerActor;
            if (actor != null)
            {
                // Non-trigger actors and missing names are ignored; only TriggerEnabled changes.
                actor.TriggerEnabled = m_bEnable;
            }
        }

        public override void Restore()
        {
        }
    }

    /// <summary>
    /// Holds the one ScreenFader shared by every fade command here, created on first access.
    /// </summary>
    public class ScreenUtil
    {
        static ScreenFader s_fader;
        public static ScreenFader Fader
        {
            get
            {
                if (s_fader == null)
                {
                    s_fader = new ScreenFader();
                }
                return s_fader;
            }
        }
    }

    /// <summary>
    /// Starts the night fade and then waits a fixed 2 seconds of Update time.
    /// </summary>
    public class FadeToNight : Command
    {
        /// <summary>
        /// -1 marks the command as not yet entered; IsComplete already reads true in that state.
        /// </summary>
        private float m_timer = -1f;

        public override void Enter()
        {
            ScreenUtil.Fader.FadeToNight();
            m_timer = 2.0f;
        }

        public override bool IsComplete()
        {
            return m_timer <= 0.0f;
        }

        /// <summary>
        /// Before Enter the timer is negative, so the base Skip runs. FadeToNightSkip is called
        /// either way.
        /// </summary>
        public override void Skip()
        {
            if (m_timer < 0.0f)
            {
                base.Skip();
            }
            ScreenUtil.Fader.FadeToNightSkip();
        }

        public override void Restore()
        {
            base.Restore();
        }

        public override void Reset()
        {
            base.Reset();
            // Returns the timer to the not-entered marker.
            m_timer = -1.0f;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            m_timer -= dt;
        }
    }

    public class TriggerFadeToBlack : InstantCommand
     {
        private float m_duration;
        public TriggerFadeToBlack(float duration)
        {
            m_duration = duration;
        }
        public override void Enter()
        {
            // Starts a fade from transparent to opaque black over the duration.
            ScreenUtil.Fader.Fade(Color.Transparent, Color.Black, m_duration, false);
        }
        public override void Restore()
        {
        }
    }
    public class TriggerFadeFromBlack : InstantCommand
    {
        private float m_duration;
        /// <summary>
        /// The two-second fade most levels open with.
        /// </summary>
        public TriggerFadeFromBlack() : this(2.0f)
        {
        }
        public TriggerFadeFromBlack(float duration)
        {
            m_duration = duration;
        }
        public override void Enter()
        {
            // The reverse of TriggerFadeToBlack, from black to transparent. It passes true as the
            // last argument where the fade to black passes false.
            ScreenUtil.Fader.Fade(Color.Black, Color.Transparent, m_duration, true);
        }
        public override void Restore()
        {
        }
    }
    public class TriggerScreenColor : InstantCommand
    {
        private float m_duration;
        private Color m_color;
        public TriggerScreenColor(float duration, Color c)
        {
            m_duration = duration;
            m_color = c;
        }
        public override void Enter()
        {
            // Fades from transparent to the given colour; TriggerFadeToBlack makes the same call
            // with black.
            ScreenUtil.Fader.Fade(Color.Transparent, m_color, m_duration, false);
        }
    }

    public class AIObjectiveMoveEnable : InstantCommand
    {
        private string m_aiNameStr;
        private bool m_bEnable;
        public AIObjectiveMoveEnable(string aiUnitName, bool bEnable)
        {
            m_aiNameStr = aiUnitName;
            m_bEnable = bEnable;
        }

        public override void Enter()
        {
            Unit ai = Actor.GetNamed(m_aiNameStr) as Unit;
            if (ai != null)
            {
                // Writes m_bEnable directly, unlike the neighbouring AI commands, which store its
                // inverse into a Disable flag.
                ai.AIAllowMovement = m_bEnable;
            }
        }
    }
    public class AIBldgHauntEnable : InstantCommand
    {
        private string m_bldgNameStr;
        private bool m_bEnable;
        public AIBldgHauntEnable(string bldgName, bool bEnable)
        {
            m_bldgNameStr = bldgName;
            m_bEnable = bEnable;
        }

        public override void Enter()
        {
            BuildingHauntable bldg = Actor.GetNamed(m_bldgNameStr) as BuildingHauntable;
            if (bldg != null)
            {
                bldg.AIDisableHaunt = !m_bEnable;
            }
        }
    }
    public class AIAvoidLedgesEnable : InstantCommand
    {
        private int m_mapPos;
        private bool m_bEnable;
        public AIAvoidLedgesEnable(int mapPos, bool bEnable)
        {
            m_mapPos = mapPos;
            m_bEnable = bEnable;
        }

        public override void Enter()
        {
            // Applies only when the player at mapPos is a UnitOwner_AI. Other owner types are left
            // unchanged.
            UnitOwner_AI ai = Util.GetPlayerByMapPos(m_mapPos) as UnitOwner_AI;
            if (ai != null)
            {
                ai.DisableAvoidLedges = !m_bEnable;
            }
        }
    }
    public class AIItemEnable : InstantCommand
    {
        private string m_itemNameStr;
        private bool m_bEnable;
        public AIItemEnable(string itemName, bool bEnable)
        {
            m_itemNameStr = itemName;
            m_bEnable = bEnable;
        }

        public override void Enter()
        {
            UnitItem item = Actor.GetNamed(m_itemNameStr) as UnitItem;
            if (item != null)
            {
                item.AIDisablePickUp = !m_bEnable;
            }
        }
    }
    public class AIStrategyOverride : InstantCommand
    {
        private AIObjectiveList.StrategyPriority m_strategy;
        public AIStrategyOverride(AIObjectiveList.StrategyPriority strategy)
        {
            m_strategy = strategy;
        }

        public override void Enter()
        {
            // Always targets the player at map position 1, and only when that owner is a
            // UnitOwner_AI.
            UnitOwner_AI ai = Util.GetPlayerByMapPos(1) as UnitOwner_AI;
            if (ai != null)
            {
                ai.AIObjectives.ScriptOverrideStrategy = m_strategy;
            }
        }
    }

    /// <summary>
    /// Sets the threshold that WaitForUnitDamageLimit compares against the named unit's health.
    /// </summary>
    public class HealthDamageLimit : InstantCommand
    {
        string m_unitNameStr;
        int m_limit;
        public HealthDamageLimit(string unitName, int limit)
        {
            m_unitNameStr = unitName;
            m_limit = limit;
        }

        public override void Enter()
        {
            Unit u = Actor.GetNamed(m_unitNameStr) as Unit;
            if (u != null)
            {
                u.HealthDamageLimit = m_limit;
            }
        }
    }
    /// <summary>
    /// Completes on a UnitDamageLimit message from the named unit. When polled, it also completes
    /// once the unit's health has fallen to its HealthDamageLimit or below.
    /// </summary>
    public class WaitForUnitDamageLimit : WaitForMsg
    {
        protected string m_unitName;
        public WaitForUnitDamageLimit(string unitName)
            : base(Messages.UnitDamageLimit, 1)
        {
            m_unitName = unitName;
        }

        /// <summary>
        /// Uses the same 23/37 hash as WaitForUnitDamage, without the attacker.
        /// </summary>
        public override int GetHashCode()
        {
           int iRtn = 23;
           iRtn = iRtn * 37 + WebUtil.GetStringHash(m_msgName);
           iRtn = iRtn * 37 + WebUtil.GetStringHash(m_unitName);
           iRtn = iRtn * 37 + m_requiredCount;

           return iRtn;
        }

        public override void ReceiveMessage(AngelXNA.Messaging.Message message)
        {
            Unit u = message.Sender as Unit;
            if (u != null && u.Name == m_unitName)
            {
                base.ReceiveMessage(message);
            }
        }

        public override bool IsComplete()
        {
            if (base.IsComplete())
            {
                return true;
            }

            Unit u = Actor.GetNamed(m_unitName) as Unit;
            // Example: limit 5 with health 4 completes here, while health 6 keeps waiting. On this
            // path, the gold skull progress of the current page, cast to TerritoryMap, is told
            // about the unit and its last attacker each time the check succeeds.
            if (u != null && u.HealthDamageLimit >= u.Health)
            {
                ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.OnHealthLimitReached(u, u.LastAttackedByUnit);
                return true;
            }

            return false;
        }
    }
    public class RemoveSkulls : InstantCommand
    {
        public RemoveSkulls()
        {
        }
        public override void Enter()
        {
            // Clears skulls from every occupied player slot.
            for (int i = 0; i < UnitOwner.Players.Length; ++i)
            {
                UnitOwner owner = UnitOwner.Players[i];
                if( owner != null )
                {
                    owner.RemoveAllSkulls();
                }
            }
        }
        public override void Restore() { }
    }
    public class PlayerScrollDisableRice : InstantCommand
    {
        public PlayerScrollDisableRice()
        {
        }
        public override void Enter()
        {
            // Only hides the rice display; nothing here turns it back on.
            PlayerScroll.Instance.ShowRice = false;
        }
    }

    public class AddSkulls : InstantCommand
    {
        string m_unitNameStr;
        int m_numSkulls;
        public override void Restore()
        {
        }
        public AddSkulls(string unitName, int numSkulls)
        {
            m_unitNameStr = unitName;
            m_numSkulls = numSkulls;
        }
        public override void Enter()
        {
            Unit u = Actor.GetNamed(m_unitNameStr) as Unit;
            if (u != null)
            {
                // Damage numbers are switched off while the skulls are added and turned back on
                // afterwards. Each skull is placed at the unit's position, and a count of zero or
                // less adds none.
                DamageNumber.DisplayEnabled = false;

                for (int i = 0; i < m_numSkulls; ++i)
                {
                    Skull skull = Skull.Create(null, -1);
                    skull.Position = u.Position;
                    u.AddSkull(skull, false);
                }

                DamageNumber.DisplayEnabled = true;
            }
        }
    }
    public class PowerUpDemon : InstantCommand
    {
        string m_unitNameStr;
        public override void Restore()
        {
        }
        public PowerUpDemon(string unitName)
        {
            m_unitNameStr = unitName;
        }
        public override void Enter()
        {
            Unit u = Actor.GetNamed(m_unitNameStr) as Unit;
            if (u != null)
            {
                DamageNumber.DisplayEnabled = false;

                u.PowerUpDemon();

                
            }
            // This re-enable sits outside the null check, so DisplayEnabled ends true even when
            // the unit is not found.
            DamageNumber.DisplayEnabled = true;
        }
    }
    public class AssociateMonkWithShrine : InstantCommand
    {
        string m_unitNameStr;
        string m_shrineNameStr;
        public override void Restore()
        {
        }
        public AssociateMonkWithShrine(string unitName, string shrineName)
        {
            m_unitNameStr = unitName;
            m_shrineNameStr = shrineName;
        }
        public override void Enter()
        {
            Unit u = Actor.GetNamed(m_unitNameStr) as Unit;
            Shrine s = Actor.GetNamed(m_shrineNameStr) as Shrine;
            // The link is made only when both names resolve, to a Unit and a Shrine respectively.
            if (u != null && s != null)
            {
                u.Shrine = s;
            }
        }
    }
}
