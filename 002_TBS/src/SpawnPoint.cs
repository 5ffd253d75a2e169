/*
 * Provides a scripted map actor that spawns a unit of a chosen archetype. The spawn happens when a
 * Message_Spawn carrying its SpawnMessage name arrives, or when another message with "Oni" in its
 * name arrives. The unit is spawned for the message's owner, or for the level's Oni player. A
 * spawned unit can be sent walking to a named actor. While any point has such a walker en route,
 * the shared s_waitCount stays above zero and the level's physics boundaries are removed. They are
 * rebuilt when the count drops back to zero, either because a walker arrives or fails its path in
 * Update, or because a Message_SpawnEndMoveTo teleports it. In the editor the point does not
 * register; it draws a crosshair and a preview unit instead.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Messaging;
using AngelXNA.PlacementTool;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Xml.Serialization;
using TBS;
using System.ComponentModel;
using Polenter.Serialization;
using TBS.ScriptCommands;
//*****************************************************************************
//	Class: SpawnPoint
//
//  Scripted actor that spawns Units based on Messages
//
//*****************************************************************************
namespace TBS
{
    [APTSizable(false)]
    [APTCategory("Script")]
    [APTExport]
    public class SpawnPoint : Actor, IMessageListener
    {
        #region Data Members
        protected string m_spawnMessage = "";
        /// <summary>
        /// Holds only runtime instances, added by the constructor; UnregisterAll empties it.
        /// </summary>
        protected static List<SpawnPoint> s_spawnPoints = new List<SpawnPoint>();
        /// <summary>
        /// Number of spawn points that currently have a walker en route, shared by all points;
        /// boundaries are rebuilt when it returns to 0.
        /// </summary>
        public static int s_waitCount;

        public enum ArchetypeType
        {
            INFANTRY,
            CAVALRY,
            ARCHER,
            GENERAL,
            FOXMONK,
            CROWMONK,
            SALMONK,
            GUARD,
            ONI,
            SHOGUN,
            RIFLEMAN,
            TANUKIMONK,
            MAX
        }
        /// <summary>
        /// The value 0 is INFANTRY.
        /// </summary>
        protected ArchetypeType m_archetypeToSpawn = 0;
        protected bool m_bPlaySpawnFX = false;
        /// <summary>
        /// Set when the poof effect is added to the world; Update removes the effect once its
        /// animation stops playing.
        /// </summary>
        protected bool m_bStartedFX = false;
        /// <summary>
        /// Created by the PlayFX setter and reused for every spawn from this point.
        /// </summary>
        protected SpriteActor m_fxActor;
        #endregion

        #region Properties
        [Category("SpawnPoint")]
        public ArchetypeType ArchetypeToSpawn
        {
            get { return m_archetypeToSpawn; }
            // In the editor the preview unit is rebuilt with a null owner, so it always shows the
            // P2 variant of the archetype.
            set
            {
                if (m_archetypeToSpawn == value)
                    return;

                m_archetypeToSpawn = value;

                if (World.Instance.IsEditor)
                {
                    Unit u = new Unit();
                    u.ArchetypeName = GetArchetypeName(null);
                    u.Position = Position - Unit.DEFAULT_COLLISION_OFFSET;
                    m_editorActor = u;
                }
            }
        }
        [Category("SpawnPoint")]
        public bool PlayFX
        {
            get { return m_bPlaySpawnFX; }
            // The effect sprite is loaded only the first time FX is enabled; turning FX off keeps
            // the loaded actor.
            set
            {
                if (m_bPlaySpawnFX != value)
                {
                    m_bPlaySpawnFX = value;
                    if (m_bPlaySpawnFX && m_fxActor == null)
                    {
                        m_fxActor = new SpriteActor();
                        m_fxActor.LoadASEFile("Anims/EFX/new_poof.ase", true);
                        if (m_fxActor.SpriteObject != null)
                        {
                            m_fxActor.SpriteObject.BlendEnable = false; // Allow render in water (G3)
                        }
                    }
                }
            }
        }
        [Category("SpawnPoint")]
        public string SpawnMessage
        {
            get { return m_spawnMessage; }
            // Unsubscribes the old name before subscribing the new one, so the point hears only
            // its current message. The equality check skips this when the name does not change.
            set
            {
                if (m_spawnMessage == value)
                    return;
                Switchboard.Instance.Unsubscribe(m_spawnMessage, this);
                Switchboard.Instance.Subscribe(value, this);
                m_spawnMessage = value;
            }
        }
        [Category("SpawnPoint")]
        public string SpawnedActorName { get; set; }
        [Category("SpawnPoint"), Description("Optional. If specified, spawned character will move to the actor.")]
        public string MoveToActorName { get; set; }
        [Category("SpawnPoint"), Description("Optional. If greater than 0, counts spawns and prevents spawning when limit is reached.")]
        public int MaxSpawns { get; set; }
        [Browsable(false)]
        public int CurrentSpawns { get; set; }

        /// <summary>
        /// Read-only view of the shared walker count, left out of both serializers.
        /// </summary>
        [ExcludeFromSerialization]
        [XmlIgnore]
        public static int WaitCount
        {
            get { return s_waitCount; }
        }

        [ExcludeFromSerialization]
        [XmlIgnore]
        public bool FlipImage
        {
            get
            {
                return Size.X < 0;
            }
            set
            {
                // Outside the editor, assigning this property does nothing.
                if (World.Instance.IsEditor)
                {
                    if (value)
                    {
                        // Downward facing image, useful for making the character appear to emerge from water objects
                        //   or bridges that are overlaid on the unit.
                        m_editorActor.Size = new Vector2(-System.Math.Abs(m_editorActor.Size.X), m_editorActor.Size.Y);
                        this.Size = new Vector2(-4.5f, 3.75f);
                    }
                    else
                    {
                        m_editorActor.Size = new Vector2(System.Math.Abs(m_editorActor.Size.X), m_editorActor.Size.Y);
                        this.Size = new Vector2(4.5f, 3.75f);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the preview unit's width sign in step with this actor's. The null check matters
        /// because the constructor sets Size before the preview unit exists.
        /// </summary>
        public override Vector2 Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                base.Size = value;
                if (World.Instance.IsEditor && m_editorActor != null)
                {
                    if (value.X < 0)
                        m_editorActor.Size = new Vector2(-System.Math.Abs(m_editorActor.Size.X), m_editorActor.Size.Y);
                    else
                        m_editorActor.Size = new Vector2(System.Math.Abs(m_editorActor.Size.X), m_editorActor.Size.Y);
                }
            }
        }
        #endregion

        #region Operations
        /// <summary>
        /// Drops the effect and walker references. It does not touch s_waitCount; UnregisterAll
        /// resets that after unregistering every point.
        /// </summary>
        protected virtual void Unregister()
        {
            m_fxActor = null;
            m_waitingForUnit = null;
        }

        /// <summary>
        /// Unregisters every runtime point, removes its message subscription and resets the shared
        /// walker count to 0.
        /// </summary>
        public static void UnregisterAll()
        {
            for (int i = 0; i < s_spawnPoints.Count; i++)
            {
                s_spawnPoints[i].Unregister();
                Switchboard.Instance.Unsubscribe(s_spawnPoints[i].SpawnMessage, s_spawnPoints[i]);
            }
            s_spawnPoints.Clear();
            s_waitCount = 0;
        }

        #endregion

        /// <summary>
        /// Starts at the unit collision size with a translucent green colour. The constructor
        /// subscribes to nothing; subscription happens only when SpawnMessage is assigned.
        /// </summary>
        public SpawnPoint()
        {
            this.Size = Unit.COLLISION_ELLIPSE_SIZE;
            this.Color = new Color(0x00, 0xFF, 0x00, 0x80);
            if (World.Instance.IsEditor)
            {
                Unit u = new Unit();
                u.ArchetypeName = GetArchetypeName(null);
                u.Position = Position - Unit.DEFAULT_COLLISION_OFFSET;
                m_editorActor = u;
                SetSprite("Editor\\crosshair");
            }
            else
            {
                s_spawnPoints.Add(this);
            }
        }

        /// <summary>
        /// Maps the archetype to a name with a P1 to P4 prefix, based on the owner's MapPlacement 0
        /// to 3. A null owner or placement 1 gives P2. Example: CAVALRY with placement 2 gives
        /// "P3Cavalry". Placement 0 has no GUARD or SHOGUN names. Placement -1, or a UnitOwner_Oni
        /// whose placement is not 0 or 1, maps only ONI, to "Oni". Any unmatched case, including
        /// MAX, returns "".
        /// </summary>
        public string GetArchetypeName(UnitOwner owner)
        {
            if (owner == null || owner.MapPlacement == 1)
            {
                switch (ArchetypeToSpawn)
                {
                    case ArchetypeType.INFANTRY: return "P2Infantry";
                    case ArchetypeType.CAVALRY: return "P2Cavalry";
                    case ArchetypeType.ARCHER: return "P2Archer";
                    case ArchetypeType.GENERAL: return "P2General";
                    case ArchetypeType.FOXMONK: return "P2FoxMonk";
                    case ArchetypeType.CROWMONK: return "P2CrowMonk";
                    case ArchetypeType.SALMONK: return "P2SalamanderMonk";
                    case ArchetypeType.GUARD: return "P2Guard";
                    case ArchetypeType.ONI: return "P2Oni";
                    case ArchetypeType.SHOGUN: return "P2ShogunOfTheDead";
                    case ArchetypeType.RIFLEMAN: return "P2Rifleman";
                    case ArchetypeType.TANUKIMONK: return "P2TanukiMonk";
                }
            }
            else if (owner.MapPlacement == 0)
            {
                switch (ArchetypeToSpawn)
                {
                    case ArchetypeType.INFANTRY: return "P1Infantry";
                    case ArchetypeType.CAVALRY: return "P1Cavalry";
                    case ArchetypeType.ARCHER: return "P1Archer";
                    case ArchetypeType.GENERAL: return "P1General";
                    case ArchetypeType.FOXMONK: return "P1FoxMonk";
                    case ArchetypeType.CROWMONK: return "P1CrowMonk";
                    case ArchetypeType.SALMONK: return "P1SalamanderMonk";
                    case ArchetypeType.ONI: return "P1Oni";
                    case ArchetypeType.RIFLEMAN: return "P1Rifleman";
                    case ArchetypeType.TANUKIMONK: return "P1TanukiMonk";
                }
            }
            else if (owner.MapPlacement == -1 || owner is UnitOwner_Oni)
            {
                switch (ArchetypeToSpawn)
                {
                    case ArchetypeType.ONI: return "Oni";
                }
            }
            else if (owner.MapPlacement == 2)
            {
                switch (ArchetypeToSpawn)
                {
                    case ArchetypeType.INFANTRY: return "P3Infantry";
                    case ArchetypeType.CAVALRY: return "P3Cavalry";
                    case ArchetypeType.ARCHER: return "P3Archer";
                    case ArchetypeType.GENERAL: return "P3General";
                    case ArchetypeType.FOXMONK: return "P3FoxMonk";
                    case ArchetypeType.CROWMONK: return "P3CrowMonk";
                    case ArchetypeType.SALMONK: return "P3SalamanderMonk";
                    case ArchetypeType.GUARD: return "P3Guard";
                    case ArchetypeType.ONI: return "P3Oni";
                    case ArchetypeType.SHOGUN: return "P3ShogunOfTheDead";
                    case ArchetypeType.RIFLEMAN: return "P3Rifleman";
                    case ArchetypeType.TANUKIMONK: return "P3TanukiMonk";
                }
            }
            else if (owner.MapPlacement == 3)
            {
                switch (ArchetypeToSpawn)
                {
                    case ArchetypeType.INFANTRY: return "P4Infantry";
                    case ArchetypeType.CAVALRY: return "P4Cavalry";
                    case ArchetypeType.ARCHER: return "P4Archer";
                    case ArchetypeType.GENERAL: return "P4General";
                    case ArchetypeType.FOXMONK: return "P4FoxMonk";
                    case ArchetypeType.CROWMONK: return "P4CrowMonk";
                    case ArchetypeType.SALMONK: return "P4SalamanderMonk";
                    case ArchetypeType.GUARD: return "P4Guard";
                    case ArchetypeType.ONI: return "P4Oni";
                    case ArchetypeType.SHOGUN: return "P4ShogunOfTheDead";
                    case ArchetypeType.RIFLEMAN: return "P4Rifleman";
                    case ArchetypeType.TANUKIMONK: return "P4TanukiMonk";
                }
            }
            return "";
        }

        /// <summary>
        /// Handles three kinds of message. A spawn message spawns a unit, an end-move message
        /// finishes this point's walk at once, and any other message with "Oni" in its name spawns
        /// for the Oni player.
        /// </summary>
        public void ReceiveMessage(Message message)
        {
            Message_Spawn spawnMessage = message as Message_Spawn;
            if (spawnMessage != null && spawnMessage.Name == m_spawnMessage && spawnMessage.Owner != null)
            {
                // A MaxSpawns of 0 or less means unlimited; CurrentSpawns is counted here by the
                // caller, not inside Spawn.
                if (MaxSpawns > 0 && CurrentSpawns >= MaxSpawns)
                {
                    return;
                }
                Unit u = Spawn(spawnMessage.Owner);
                CurrentSpawns += 1;
                MaybeMoveToActor(u);
                return;
            }

            Message_SpawnEndMoveTo logMessage = message as Message_SpawnEndMoveTo;
            if (logMessage != null && logMessage.Name == m_spawnMessage && logMessage.Owner != null)
            {
                // Teleports the tracked walker straight to its target instead of waiting for it to
                // arrive. It then releases its share of the wait count, and the last release
                // rebuilds the boundaries. With no walker tracked, the message does nothing.
                if (m_waitingForUnit != null)
                {
                    Actor moveToActor = Actor.GetNamed(MoveToActorName);
                    if (moveToActor != null)
                    {
                        Teleport.TeleportUnit(m_waitingForUnit, moveToActor.Position);
                    }
                    m_waitingForUnit = null;
                    s_waitCount--;
                    if (s_waitCount == 0)
                    {
                        CreateBoundaries();
                    }
                }
            }

            // Reached only for messages that are neither spawn type. The owner comes from the
            // current level's Oni player rather than from the message.
            if (message != null && spawnMessage == null && logMessage == null)
            {
                if (message.Name.Contains("Oni"))
                {
                    if (MaxSpawns > 0 && CurrentSpawns >= MaxSpawns)
                    {
                        return;
                    }
                    ScreenPlayLevel oldWorld = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                    if (oldWorld != null)
                    {
                        UnitOwner match = oldWorld.GetOrCreateOniPlayer(false);
                        Unit u = Spawn(match);
                        CurrentSpawns += 1;
                        MaybeMoveToActor(u);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the archetype lookup yields null. Otherwise the unit is spawned at
        /// this point's position, under SpawnedActorName when that is not empty.
        /// </summary>
        protected virtual Unit Spawn(UnitOwner owner)
        {
            UnitArchetype archetype = (UnitArchetype)UnitArchetype.AllArchetypes[GetArchetypeName(owner)];
            if (archetype != null)
            {
                Unit u = null;
                if (SpawnedActorName != null && SpawnedActorName != string.Empty)
                {
                    u = owner.SpawnUnit(archetype, this.Position, null, -1, SpawnedActorName);
                }
                else
                {
                    u = owner.SpawnUnit(archetype, this.Position, null);
                }

                // The shared effect actor is moved to the unit, plays "Summoned Unit" once, is
                // tinted in the owner's team colour and is added to the "Flames" layer.
                if (m_bPlaySpawnFX)
                {
                    m_bStartedFX = true;
                    m_fxActor.Position = u.Position;
                    m_fxActor.PlayAnim("Summoned Unit", false);
                    Shrine.TintPoof(m_fxActor, owner.TeamColor);
                    World.Instance.Add(m_fxActor, "Flames");
                }

                u.AuthoredFacingDir = (Size.X > 0 ? MoveToPoint.FacingDir.RIGHT : MoveToPoint.FacingDir.LEFT);
                ((UnitAnimSM)u.AnimSM).InitAuthoredDirection();
                // An Oni that is waiting for its turn is put in the "eyes" state. Otherwise, if
                // the unit starts in a no-interrupt or general sword-chooser state, that state is
                // overridden and the unit is sent to its default state.
                if (u.IsOniWaitingForTurn)
                {
                    u.AnimSM.GoToState("eyes");
                }
                else
                {
                    bool bLocked = false;
                    AnimState_NoInterrupt noInterruptState = u.AnimSM.GetCurrentState() as AnimState_NoInterrupt;
                    AnimState_GeneralSwordChooser genState = u.AnimSM.GetCurrentState() as AnimState_GeneralSwordChooser;
                    if (noInterruptState != null)
                    {
                        bLocked = true;
                        noInterruptState.Override();
                    }
                    else if (genState != null)
                    {
                        bLocked = true;
                        genState.Override();
                    }
                    if (bLocked)
                    {
                        u.AnimSM.GoToState(u.AnimSM.GetDefaultState().Name);
                    }
                }
                // Spawning for an owner clears that owner's Defeated flag.
                owner.Defeated = false;
                
                return u;
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the unit is null, no target is named or the target actor is not found.
        /// While skipping forward, the unit is teleported and nothing waits for it.
        /// </summary>
        protected void MaybeMoveToActor(Unit u)
        {
            if (u != null && !string.IsNullOrEmpty(MoveToActorName))
            {
                Actor moveToActor = Actor.GetNamed(MoveToActorName);
                if (moveToActor != null)
                {
                    if (MapScript.IsSkippingForward)
                    {
                        Teleport.TeleportUnit(u, moveToActor.Position);
                    }
                    else
                    {
                        // The first walker to start, when the count is 0, destroys the level's
                        // physics boundaries; they stay down until the count returns to 0.
                        if (s_waitCount == 0)
                        {
                            ScreenPlayLevel oldWorld = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                            if (oldWorld != null)
                            {
                                oldWorld.DestroyPhysicsBoundaries();
                            }
                        }
                        u.EnableMovement();
                        u.AIStop();
                        u.AIMoveTo(moveToActor.Position);
                        // The count rises only when this point is not already tracking a walker,
                        // so each point adds at most one to s_waitCount.
                        if (m_waitingForUnit == null)
                        {
                            s_waitCount++;
                        }
                        // Only one walker is tracked per point. A second spawn before the first
                        // arrives overwrites this reference, and the count rises only once.
                        m_waitingForUnit = u;
                    }
                }
            }
        }

        /// <summary>
        /// Once the effect animation has stopped, it is removed from the world. A walker whose path
        /// has finished or failed releases the wait count, and the last release rebuilds the
        /// boundaries.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            if(m_bStartedFX && !m_fxActor.SpriteObject.IsPlaying)
            {
                m_bStartedFX = false;
                World.Instance.Remove(m_fxActor);
            }

            if (m_waitingForUnit != null)
            {
                if (m_waitingForUnit.IsPathFailed() || m_waitingForUnit.IsPathFinished())
                {
                    s_waitCount--;
                    m_waitingForUnit = null;
                    if (s_waitCount == 0)
                    {
                        CreateBoundaries();
                    }
                }
            }
        }


        /// <summary>
        /// Draws only in the editor, so at runtime the point is invisible. The preview unit is
        /// moved to this point's position each frame before it is drawn.
        /// </summary>
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (World.Instance.IsEditor)
            {
                base.Render(aCamera, aDevice);
                if (m_editorActor != null)
                {
                    m_editorActor.Position = this.Position;
                    m_editorActor.Render(aCamera, aDevice);
                }
            }
        }


        /// <summary>
        /// The unit this point is waiting on to finish walking; while it is set, this point counts
        /// once in s_waitCount.
        /// </summary>
        protected Unit m_waitingForUnit;

        /// <summary>
        /// Preview unit shown in the editor; it is null at runtime.
        /// </summary>
        protected Actor m_editorActor;


        /// <summary>
        /// Rebuilds boundaries only if the current screen is a play level that has none. It uses
        /// the scenario camera's rectangle when the camera is a ScenarioCamera, and the current map
        /// page's rectangle otherwise.
        /// </summary>
        private static void CreateBoundaries()
        {
            ScreenPlayLevel oldWorld = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (oldWorld != null)
            {
                if (!oldWorld.HasBoundaries())
                {
                    ScenarioCamera cam = World.Instance.Camera as ScenarioCamera;
                    if (cam != null)
                    {
                        oldWorld.CreatePhysicsBoundaries(cam.Data.Position, cam.Data.Size, true);
                    }
                    else
                    {
                        oldWorld.CreatePhysicsBoundaries(Map.Instance.CurrentPage.Position, Map.Instance.CurrentPage.Size, true);
                    }
                }
            }
        }
    }
}
