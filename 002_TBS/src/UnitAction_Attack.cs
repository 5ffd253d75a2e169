/*
 * Runs one unit's attack on another as a timed state machine: the melee rush or projectile flight,
 * the damage or miss, an optional counter attack, the walk back to starting spots and the weapon
 * sheathing. Enter rolls both miss flags, decides whether a counter is due, picks slow motion,
 * broadcasts the attack message and moves into ATTACKING. Update then drives the current state
 * each frame, and the state helpers call NextState themselves when their phase is done. Exit
 * restores animations, physics bodies and time scales. The effect actors, the miss random
 * generator and the slow-motion counters are static, so all attacks share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using AngelXNA.Level;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Messaging;
using AngelXNA.Infrastructure.Console;

namespace TBS
{
    /// <summary>
    /// Lifecycle is Enter, then Update once per frame, then Exit. IsFailed reports the FAILED
    /// state, which is reached when the target is gone during the attack or counter. Subclasses can
    /// hook PreAttack and PreCounter, and can override the virtual attack, counter and return
    /// steps.
    /// </summary>
    public class UnitAction_Attack : UnitActionDamaging
    {
        /// <summary>
        /// Broadcast once per attack from Enter. Attacker is stored in the base message's sender
        /// field, so setting either one changes the same value.
        /// </summary>
        public class Message : AngelXNA.Messaging.Message
        {
            public Unit Target { get; internal set; }
            /// <summary>
            /// Reads back null whenever the sender is not a Unit.
            /// </summary>
            public Unit Attacker { get { return _sender as Unit; } set { this._sender = value; } }

            /// <summary>
            /// Starts with no sender and no target; Enter fills both on the shared instance before
            /// each broadcast.
            /// </summary>
            public Message()
                : base(Messages.UnitAttack.Name, null)
            {
                this.Target = null;
            }
        }

        /// <summary>
        /// Speeds are in world units per second and are multiplied by the frame's dt. For example,
        /// 20 × 0.016 s moves 0.32 units in one frame. The first speed serves melee rushes, counter
        /// rushes and returns; the second serves projectiles.
        /// </summary>
        private const float ATTACK_MOVE_SPEED = 20.0f;
        private const float PROJECTILE_MOVE_SPEED = 60.0f;

        /// <summary>
        /// A melee attacker stops rushing within 6 units of its target. A melee counter stops
        /// within 6 units, but only against a ranged instigator. A projectile counts as arrived
        /// within 1 unit.
        /// </summary>
        private const float ATTACK_DIST_THRESHOLD = 6.0f;
        private const float COUNTER_DIST_THRESHOLD = 6.0f;
        private const float PROJECTILE_DIST_THRESHOLD = 1.0f;

        /// <summary>
        /// Seconds spent in COMPLETED after which IsComplete stops waiting for flying bodies to
        /// settle.
        /// </summary>
        private const float WAIT_FOR_PHYSICS_TIMEOUT = 4.0f;

        /// <summary>
        /// One message object is reused by every attack; its Attacker and Target are overwritten
        /// before each broadcast.
        /// </summary>
        private static Message s_attackMsg = new Message();

        /// <summary>
        /// SLOMO_ANIM is the animation time scale used during a slow-motion hit. SLOMO_MOVE scales
        /// movement speeds, so a rush runs at 10 instead of 20 and a projectile at 30 instead of
        /// 60. Damage lands once the hit animation's frame passes SLOMO_STARTFRAME, and normal
        /// speed returns after SLOMO_ENDFRAME.
        /// </summary>
        private const float SLOMO_ANIM = 0.15f;
        private const float SLOMO_MOVE = 0.5f;
        private const int SLOMO_STARTFRAME = 0;
        private const int SLOMO_ENDFRAME = 4;

        /// <summary>
        /// A Salamander Monk's fireball is only launched once its current animation passes this
        /// frame.
        /// </summary>
        private const int FIREBALL_ATTACKFRAME = 38;

        /// <summary>
        /// Public and static, so every miss roll draws from one sequence. RandomSeed replaces it,
        /// which makes a run of rolls repeatable.
        /// </summary>
        public static System.Random s_missRandom = new System.Random();

        /// <summary>
        /// Normal flow is INVALID to ATTACKING, then either COUNTER_ATTACKING and
        /// COUNTER_ATTACK_RETURN or just ATTACK_RETURN, then TRIGGER_SHEATHING_ANIMS, an optional
        /// WAIT_FOR_SHEATHING_ANIMS, and finally COMPLETED. FAILED is entered when the target is
        /// null during the attack or counter phase.
        /// </summary>
        enum States
        {
            INVALID,
            ATTACKING,
            ATTACK_RETURN,
            COUNTER_ATTACKING,
            COUNTER_ATTACK_RETURN,
            TRIGGER_SHEATHING_ANIMS,
            WAIT_FOR_SHEATHING_ANIMS,
            FAILED,
            COMPLETED
        };
        private States m_state;
        /// <summary>
        /// Reset to zero by every ChangeState and compared against the per-state delays and the
        /// physics timeout.
        /// </summary>
        private float m_stateTimer;

        /// <summary>
        /// The instigator's spot is refreshed from its physics body on every return frame. The
        /// target's spot can be re-captured when a counter starts after a ranged knockback, so the
        /// target walks back to where it landed.
        /// </summary>
        private Vector2 m_instigatorOrigPos;
        private Vector2 m_targetOrigPos;

        /// <summary>
        /// Rolled in Enter, or overwritten from a network packet in NetSetup, so both peers see the
        /// same outcome.
        /// </summary>
        private bool m_bAttackerMissed;
        private bool m_bTargetMissed;
        /// <summary>
        /// True while an online remote target still reports pending network knockback; the counter
        /// waits until it clears.
        /// </summary>
        private bool m_bRemoteTargetStillMoving;

        /// <summary>
        /// Starts true when the instigator cannot knock the target back, because no remote
        /// knockback will come. Once true it stays true for this attack.
        /// </summary>
        private bool m_bRemoteTargetStartedMoving;

        private static SpriteActor s_arrowActor;
        private static ParticleActor s_fireballActor;
        /// <summary>
        /// Points at one of the shared static actors, the arrow or the fireball. Removing it from
        /// the world removes that shared actor.
        /// </summary>
        private Actor m_projectileActor;

        private static SpriteActor s_hitFXActor;
        private static ParticleActor s_sparkParticleFX;

        /// <summary>
        /// Phase flags for the attack. "Started" means the rush finished or the projectile
        /// launched; "Hit" means damage or a miss has been applied.
        /// </summary>
        private bool m_bAttackStarted;
        private bool m_bAttackHit;

        /// <summary>
        /// The same two phase flags, for the counter.
        /// </summary>
        private bool m_bCounterStarted;
        private bool m_bCounterHit;

        /// <summary>
        /// Cleared by Rumble when a counter knocks the instigator back, so the instigator is not
        /// walked home against the impulse.
        /// </summary>
        private bool m_bAttackerNeedsReturn;
        private bool m_bTargetNeedsReturn;

        /// <summary>
        /// Set once per attack by TestCounter or NetSetup. CanStillCounter requires it, so a
        /// counter cannot begin unless it was decided at the start.
        /// </summary>
        private bool m_bTargetNeedsCounter;

        /// <summary>
        /// Chosen in Enter at most one at a time: the attack kill or knockback case sets the first,
        /// the counter kill case sets the second.
        /// </summary>
        private bool m_bSloMoAttack;
        private bool m_bSloMoCounter;

        /// <summary>
        /// Recorded in Enter. It switches CanStillCounter to a range check against the instigator's
        /// start position, and it triggers the wait for a remote knockback before an ice counter.
        /// </summary>
        private bool m_bTargetStartedOnIce;

        /// <summary>
        /// Decided once in Enter. It gates both the stun sound on the hit and the stun applied when
        /// ATTACKING ends.
        /// </summary>
        private bool m_bShouldStun;

        /// <summary>
        /// Seconds a state must run before its update starts. Defaults are set in Enter, and a fast
        /// local AI sets all four to zero.
        /// </summary>
        private float m_attackDelay;
        private float m_attackReturnDelay;

        private float m_counterDelay;
        private float m_counterReturnDelay;

        /// <summary>
        /// True when the last hit or counter check found the target able to counter.
        /// </summary>
        private bool m_LastAttackCountered;

        public bool LastAttackCountered { get { return m_LastAttackCountered; } }

        /// <summary>
        /// Ranged attacks call this when the projectile launches, before it flies. Melee attacks
        /// call it only on a landed hit, just before damage.
        /// </summary>
        protected virtual void PreAttack()
        { }

        /// <summary>
        /// Called only when a counter lands, before its damage is applied.
        /// </summary>
        protected virtual void PreCounter()
        { }

        public bool AttackerMissed
        {
            get { return m_bAttackerMissed; }
            set { m_bAttackerMissed = value; }
        }

        public bool TargetMissed
        {
            get { return m_bTargetMissed; }
            set { m_bTargetMissed = value; }
        }

        public override UnitAction.Targets TargetType
        {
            get { return Targets.ENEMIES_ALIVE; }
        }

        public override bool FrameActors
        {
            get { return false; }
        }

        public override bool NeedsGleam
        {
            get { return true; }
        }

        /// <summary>
        /// The first instance creates and configures the shared hit-shard, arrow, fireball and
        /// spark actors; later instances reuse them.
        /// </summary>
        public UnitAction_Attack()
        {
            m_desc = TBS.Properties.AllResources.DLG_SPELLINFO_FIREBALL;
            m_type = Types.ATTACK;
            m_name = TBS.Properties.AllResources.ACTION_ATTACK;
            m_actionCost = 1;

            if (s_hitFXActor == null)
            {
                s_hitFXActor = new SpriteActor();
                s_hitFXActor.ContentSlot = 0;
                s_hitFXActor.LoadASEFile("Anims\\Units\\Attack_Shard.ase", true);
                s_hitFXActor.SpriteObject.BlendEnable = false;
            }

            if (s_arrowActor == null)
            {
                s_arrowActor = new SpriteActor();
                s_arrowActor.ContentSlot = 0;
                s_arrowActor.LoadASEFile("Anims\\Units\\arrow.ase", true);
                s_arrowActor.SpriteObject.BlendEnable = false;
            }
            if (s_fireballActor == null)
            {
                // The fireball emits with unlimited lifetime while in flight. On arrival its
                // lifetime is cut to 0.1 s so it fades out rather than being removed.
                s_fireballActor = new ParticleActor();
                s_fireballActor.ContentSlot = 0;
                s_fireballActor.SetSprite("FX\\yellow_sphere");
                s_fireballActor.ParticlesPerSecond = 125.0f;
                s_fireballActor.SystemLifetime = 0.0f;      // Infinite
                s_fireballActor.ParticleLifetime = 0.4f;
                s_fireballActor.Spread = 3.0f;
                s_fireballActor.EndScale = 0.2f;
                s_fireballActor.Gravity = new Vector2(0.0f, 0.0f);
                s_fireballActor.MaxParticles = 50;
                s_fireballActor.MinSpeed = 0.0f;
                s_fireballActor.MaxSpeed = 5.0f;
                s_fireballActor.BlendMode = ParticleActor.SpriteBlendMode.Additive;
                s_fireballActor.InitialRotationSpread = 75.0f;
                s_fireballActor.AngularVelocity = 0.0f;
                s_fireballActor.AngularVelocitySpread = 0.0f;
                s_fireballActor.EmitBoxRegion = 2.0f * Vector2.One;
            }

            if (s_sparkParticleFX == null)
            {
                // A short 0.25 s upward-thrown spark burst. It stays disabled and hidden until
                // Rumble enables it at the point of impact.
                s_sparkParticleFX = new ParticleActor();
                s_sparkParticleFX.ContentSlot = 0;
                s_sparkParticleFX.SetSprite("FX\\river_reflect_1");
                s_sparkParticleFX.ParticlesPerSecond = 20.0f;
                s_sparkParticleFX.SystemLifetime = 0.25f;
                s_sparkParticleFX.ParticleLifetime = 0.4f;
                s_sparkParticleFX.Spread = 45.0f;
                s_sparkParticleFX.EndScale = 0.2f;
                s_sparkParticleFX.EndColor = new Color(255, 255, 255, 0);
                s_sparkParticleFX.MaxParticles = 15;
                s_sparkParticleFX.MinSpeed = 30.0f;
                s_sparkParticleFX.MaxSpeed = 40.0f;
                s_sparkParticleFX.InitialVelocity = new Vector2(0.0f, 45.0f);
                s_sparkParticleFX.BlendMode = ParticleActor.SpriteBlendMode.Additive;
                s_sparkParticleFX.InitialRotationSpread = 90.0f;
                s_sparkParticleFX.Size = new Vector2(4.66f, 5);
                s_sparkParticleFX.Gravity = new Vector2(0.0f, -150.0f);
            }
        }

        /// <summary>
        /// Order matters here. Misses are rolled before TestCounter because the attacker's miss is
        /// passed into it, and everything is set up before NextState moves INVALID to ATTACKING and
        /// starts the rush animation.
        /// </summary>
        protected override void Enter()
        {
            if (ScreenPlayLevel.InCampaignMode)
            {
                ((TerritoryMap)(Map.Instance.CurrentPage as Map.Page)).GoldSkullProgress.OnUnitAttack(Instigator, TargetUnit);
            }

            m_stateTimer = 0.0f;

            s_hitFXActor.AnimTimeScale = 1.0f;

            m_bRemoteTargetStillMoving = false;

            m_bRemoteTargetStartedMoving = false;
            if (Instigator != null)
            {
                // When the instigator cannot knock the target back, there is no remote knockback
                // to wait for, so the remote target is treated as already moving.
                m_bRemoteTargetStartedMoving = !Instigator.CanKnockback(TargetUnit);

                // Stays blocked until ChangeState leaves ATTACKING or Exit runs.
                Instigator.BlockRemoteMovement(true);

                m_instigatorOrigPos = Instigator.Position;

                World.Instance.SoundManager.PlayInGameSound(Instigator.GetArchetype().GetAttackYellSoundCue(), this);
            }
            if (TargetUnit != null)
            {
                // Turns the target to face its attacker.
                TargetUnit.AnimSM.Direction = Instigator.Position - TargetUnit.Position;
            }

            World.Instance.Add(s_hitFXActor, "Flames");
            s_hitFXActor.Visible = false;

            World.Instance.Add(s_sparkParticleFX, "Flames");
            s_sparkParticleFX.Enabled = false;
            s_sparkParticleFX.Visible = false;

            m_state = States.INVALID;

            float distToTarget = 0;
            if (TargetUnit != null)
            {
                if (TargetUnit.Body != null)
                {
                    if (!ScreenPlayLevel.IsAsyncGame || !TargetUnit.IsRemote)
                    {
                        // A dynamic body lets knockback impulses move the target. A remote target
                        // in an async game keeps its body type, so its motion comes from the
                        // network instead.
                        TargetUnit.Body.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
                    }
                }

                distToTarget = (TargetUnit.Position - Instigator.Position).Length();

                m_targetOrigPos = TargetUnit.Position;

                // Sliding on ice changes how CanStillCounter judges range later.
                m_bTargetStartedOnIce = TargetUnit.GetTerrainType() == Terrain.Types.ICE;
            }

            // Both sides are rolled up front, the target's as a counter, even if no counter ends
            // up happening. Each positive miss chance uses one draw from the shared generator.
            m_bAttackerMissed = TestMiss(Instigator, TargetUnit, false, distToTarget);
            m_bTargetMissed = TestMiss(TargetUnit, Instigator, true, distToTarget);
          
            // Passing the attacker's miss lets TestCounter allow a counter against Shogun of the
            // Dead only when that attack missed.
            m_bTargetNeedsCounter = TestCounter(Instigator, TargetUnit, m_bAttackerMissed);

            // Melee attackers rush out and must walk back, while ranged attackers stay put. The
            // target only walks back when it is melee countering a ranged attacker, since it had
            // to rush over to it.
            m_bAttackerNeedsReturn = !Instigator.GetArchetype().m_bRangedAttack;
            m_bTargetNeedsReturn = !TargetUnit.GetArchetype().m_bRangedAttack && Instigator.GetArchetype().m_bRangedAttack;

            m_bAttackStarted = false;
            m_bAttackHit = false;

            m_bCounterStarted = false;
            m_bCounterHit = false;

            m_attackDelay = 0.0f;
            m_counterDelay = 0.0f;
            // Returns wait 0.4 s after the attack and 0.25 s after a counter, and ranged attacks
            // wait 0.4 s before firing. A fast local AI zeroes all four.
            m_attackReturnDelay = 0.4f;
            m_counterReturnDelay = 0.25f;

            m_bShouldStun = ShouldStun();

            // Resynced in Exit, or earlier by Rumble when a counter knocks the instigator back.
            Instigator.UnsyncPhysics();

            if (Instigator.GetArchetype().m_bRangedAttack)
            {
                m_attackDelay = 0.4f;
            }

            if (Instigator.GetOwner() is UnitOwner_AI && !Instigator.IsRemote && Instigator.ShouldUseFastSpeed())
            {
                m_attackDelay = 0.0f;
                m_counterDelay = 0.0f;
                m_attackReturnDelay = 0.0f;
                m_counterReturnDelay = 0.0f;
            }

            m_bSloMoAttack = false;
            m_bSloMoCounter = false;

            // Slow motion is only considered offline with no time limit. Each qualifying attack
            // bumps the static attack counter used for cooldowns.
            if (!World.Instance.IsNetGame && ScreenPlayLevel.TimeLimit == 0)
            {
                s_slomoStat_NumAttacks++;

                int targetDmg;
                int instigatorDmg;
                if (CalcTargetDamage(Instigator, TargetUnit, out targetDmg, out instigatorDmg))
                {
                    // Cooldowns are measured in attacks since the last slow motion. With LastSlomo
                    // at -1 after a reset, the general case needs attack 8, a killing blow needs
                    // attack 5, and a killing blow on a Shogun needs attack 3. After a slow motion
                    // at attack 10, those become 19, 16 and 14.
                    bool bSloMoCooldown = s_slomoStat_LastSlomo < (s_slomoStat_NumAttacks - 8);
                    bool bTargetSloMoCooldown = (TargetUnit.GetArchetype() is UnitArchetype_Shogun && s_slomoStat_LastSlomo < (s_slomoStat_NumAttacks - 3)) || s_slomoStat_LastSlomo < (s_slomoStat_NumAttacks - 5);
                    bool bInstigatorSloMoCooldown = s_slomoStat_LastSlomo < (s_slomoStat_NumAttacks - 5);
                    // Checked in priority order: the target dying to the attack, then the
                    // instigator dying to the counter, then a knockback onto dangerous ground.
                    if (bTargetSloMoCooldown && (TargetUnit.Health - targetDmg) <= 0)
                    {
                        // killing blow, slow down the kill
                        m_bSloMoAttack = true;
                    }
                    else if (bInstigatorSloMoCooldown && (Instigator.Health - instigatorDmg) <= 0)
                    {
                        // killing blow from a counter hit, slow down the counter
                        m_bSloMoCounter = true;
                    }
                    else if (bSloMoCooldown && Instigator.CanKnockback(TargetUnit))
                    {
                        // Terrain damage values from 33 to 45 always qualify. Larger values
                        // qualify only when the attacker has a positive miss chance.
                        int terrainDmgValue = InfluenceMapManager.Instance.GetTerrainDamageValue(TargetUnit.CollisionPosition);
                        if ((terrainDmgValue >= 33 && terrainDmgValue <= 45) || (terrainDmgValue >= 45 && GetMissPercent(Instigator, TargetUnit, false, distToTarget) > 0))
                        {
                            m_bSloMoAttack = true;
                        }
                    }

                    if (m_bSloMoAttack || m_bSloMoCounter)
                    {
                        // Recording this attack's number restarts every cooldown.
                        s_slomoStat_LastSlomo = s_slomoStat_NumAttacks;
                    }
                }
            }

            s_attackMsg.Attacker = Instigator;
            s_attackMsg.Target = TargetUnit;
            Switchboard.Instance.BroadcastImmediate(s_attackMsg);

            NextState();
        }

        private bool AttackAnimProceed()
        {
            // An AI attacker waits until the camera has it on screen, so the player sees the
            // attack. Players' units and a null instigator proceed at once.
            return Instigator == null || !(Instigator.GetOwner() is UnitOwner_AI) || World.Instance.Camera.IsOnScreen(Instigator, 0.0f);
        }

        /// <summary>
        /// Runs at most one state branch per frame, and each branch waits out its delay first. The
        /// attack and counter helpers call NextState themselves; the return and sheathing branches
        /// call it here.
        /// </summary>
        protected override void Update(float dt)
        {
            m_stateTimer += dt;

            if (m_bAttackerNeedsReturn && TargetUnit != null && TargetUnit.Body != null && TargetUnit.Body.LinearVelocity != Vector2.Zero)
            {
                // During a melee attack, a sliding target's terrain type is kept current while its
                // body moves.
                TargetUnit.RefreshTerrainType();
            }

            if (!m_bRemoteTargetStartedMoving && TargetUnit != null && TargetUnit.GetOwner() != null && TargetUnit.GetOwner().IsOnlineRemote)
            {
                // A remote target counts as moving once network knockback appears, or after 0.3 s
                // in COUNTER_ATTACKING as a fallback.
                m_bRemoteTargetStartedMoving = TargetUnit.GetNetMoveKnockback() > 0 || (m_state == States.COUNTER_ATTACKING && m_stateTimer > 0.3f);
            }

            if (m_state == States.ATTACKING && m_stateTimer > m_attackDelay && AttackAnimProceed())
            {
                UpdateAttackAnim(dt);
            }
            else if (m_state == States.ATTACK_RETURN && m_stateTimer > m_attackReturnDelay)
            {
                if (UpdateReturnAttacker(dt))
                    NextState();
            }
            else if (m_state == States.COUNTER_ATTACKING && m_stateTimer > m_counterDelay)
            {
                UpdateCounterAttack(dt);
            }
            else if (m_state == States.COUNTER_ATTACK_RETURN && m_stateTimer > m_counterReturnDelay)
            {
                // Both calls run every frame, so attacker and target walk back together. The state
                // advances only when both report they are home.
                bool bAttackerDone = UpdateReturnAttacker(dt);
                bool bTargetDone = UpdateReturnTarget(dt);
                if (bAttackerDone && bTargetDone)
                    NextState();
            }
            else if (m_state == States.TRIGGER_SHEATHING_ANIMS)
            {
                // The weapon is sheathed only by a live, unfrozen, unstunned instigator with no
                // actions left. NextState then checks whether the animation was actually entered.
                if (!Instigator.IsDead() && !Instigator.IsFrozen && (Instigator.ActionCount >= Instigator.ActionsPerRound) &&
                    !UnitFX.HasFX(UnitFX.FXType.Stun, Instigator))
                {
                    Instigator.AnimSM.GoToState("put_away_weapon");
                }
                NextState();
            }
            else if (m_state == States.WAIT_FOR_SHEATHING_ANIMS)
            {
                // A frozen instigator never leaves the sheathing state, so it is not waited on.
                if (!Instigator.AnimSM.IsInState("put_away_weapon") || Instigator.IsFrozen)
                    NextState();
            }

            if ((m_state == States.ATTACKING && m_bSloMoAttack) || (m_state == States.COUNTER_ATTACKING && m_bSloMoCounter))
            {
                // During a slow-motion phase FrameCamera is passed SLOMO_ENDFRAME (4); otherwise
                // it is passed 16.
                FrameCamera(SLOMO_ENDFRAME);
            }
            else
            {
                FrameCamera(16.0f);
            }
        }

        /// <summary>
        /// Undoes what Enter and the phases set up. It removes the shared effects, puts animations
        /// back to default, unblocks and resyncs the instigator, restores the target's body, resets
        /// time scales, stops the action, removes the projectile and clears camera framing.
        /// </summary>
        protected override void Exit()
        {
            World.Instance.Remove(s_hitFXActor);
            World.Instance.Remove(s_sparkParticleFX);

            if (Instigator != null && !Instigator.IsDead() && !Instigator.IsFrozen)
                Instigator.AnimSM.GoToState(Instigator.AnimSM.GetDefaultState().Name);

            if (TargetUnit != null)
            {
                // A target that can no longer counter, or any target of an Oni, goes back to its
                // default animation. Its counter-animation handler is synced first only if it is
                // alive and either the instigator can still act or the target is an Oni.
                if (!CanStillCounter(TargetUnit, true) || (Instigator != null && Instigator.GetArchetype() is UnitArchetype_Oni))
                {
                    if (Instigator != null && (Instigator.CanAct() || TargetUnit.GetArchetype() is UnitArchetype_Oni) && !TargetUnit.IsDead())
                        TargetUnit.SyncCounterAttackAnimHandler();

                    TargetUnit.AnimSM.GoToState(TargetUnit.AnimSM.GetDefaultState().Name);
                }
                else if (!TargetUnit.IsDead())
                {
                    // A target that could still counter keeps its current animation. The exception
                    // is an Oni target that started on ice, which is reset to its default state.
                    TargetUnit.SyncCounterAttackAnimHandler();
                    if (m_bTargetStartedOnIce && TargetUnit.GetArchetype() is UnitArchetype_Oni)
                    {
                        TargetUnit.AnimSM.GoToState(TargetUnit.AnimSM.GetDefaultState().Name);
                    }
                }
            }

            if (Instigator != null)
            {
                Instigator.BlockRemoteMovement(false);

                Instigator.SyncPhysics();

                // Archetypes flagged this way lose their remaining movement once they attack.
                if (Instigator.GetArchetype() != null && Instigator.GetArchetype().m_bConsumeMoveAfterAttack)
                   Instigator.CompleteMove();
            }

            if (TargetUnit != null)
            {
                if (TargetUnit.Body != null)
                {
                    if (!TargetUnit.IsDead())
                    {
                        // Re-enables bodies that the counter rush or the walk back disabled; dead
                        // targets stay disabled.
                        TargetUnit.Body.Enabled = true;
                    }

                    // A falling target keeps its dynamic body so the fall plays out, and the fall
                    // is counted. A target carrying out an order keeps the movable body the order
                    // gave it.
                    if (TargetUnit.GetMode() != Unit.Modes.FALLING)
                    {
                        TargetUnit.Body.BodyType = TargetUnit.IsExecutingOrder ? FarseerPhysics.Dynamics.BodyType.Dynamic : FarseerPhysics.Dynamics.BodyType.Static;
                    }
                    else
                    {
                        s_slomoStat_NumFalls++;
                    }
                }

                // Runs after the body type is settled.
                TargetUnit.ResetDynamics();

                if (TargetUnit.GetOwner() != null)
                    TargetUnit.GetOwner().SpiritWallMgr.ForceUpdatePhysics();

                // Restores normal speed in case the slow-motion phase ended before its own reset
                // ran.
                if (m_bSloMoAttack || m_bSloMoCounter)
                    TargetUnit.AnimTimeScale = 1.0f;
            }

            if (Instigator != null)
            {
                if (m_bSloMoAttack || m_bSloMoCounter)
                    Instigator.AnimTimeScale = 1.0f;
                Instigator.ActionStop(UnitAction.Types.ATTACK);
            }

            if (m_projectileActor != null)
            {
                // For the fireball this removes the shared actor from the world; InitProjectile
                // adds it back on the next launch.
                World.Instance.Remove(m_projectileActor);
                m_projectileActor = null;
            }

            FrameClear();
        }

        public override bool IsFailed()
        {
            return m_state == States.FAILED;
        }

        private bool ShouldStun()
        {
            // Checked once in Enter, so the result holds even if the stone form ends during the
            // attack.
            return UnitFX.HasFX(UnitFX.FXType.StoneForm, TargetUnit) && Instigator != null && Instigator.GetArchetype() != null && !Instigator.GetArchetype().m_bRangedAttack && !(Instigator.GetArchetype() is UnitArchetype_ShogunOfTheDead); // Tenko gets stunned by any melee attack or counter attack
        }

        /// <summary>
        /// Called from ChangeState when ATTACKING ends, so the stun lands after the hit and before
        /// any counter. The stun also ends the instigator's move.
        /// </summary>
        private void CheckStun()
        {
            if (m_bShouldStun)
            {
                Instigator.CompleteMove();
                UnitFX.AddEffect(Instigator, new UnitFX_Stun(Instigator));
                World.Instance.SoundManager.PlayInGameSound("Spell_Tanuki_Stoneskin_Stun", Instigator);
            }
        }

        /// <summary>
        /// Returns false until COMPLETED is reached, and returns true at once if there is no
        /// target. Otherwise it waits on Shogun death animations and remote movement in async
        /// games. It then waits for the target, and for the instigator if the target's archetype
        /// knocks back on counter, to slow below 1 unit per second. After the timeout, the two
        /// speed waits are skipped.
        /// </summary>
        public override bool IsComplete()
        {
            if (m_state != States.COMPLETED)
                return false;

            if (Instigator.GetArchetype() is UnitArchetype_Shogun)
            {
                var instigatorAnim = (UnitAnimSM)Instigator.AnimSM;
                if (instigatorAnim.IsGeneralDeathAnim() && Instigator.SpriteObject.IsPlaying)
                    return false;
            }

            if (TargetUnit != null)
            {
                if (TargetUnit.GetArchetype() is UnitArchetype_Shogun)
                {
                    var targetAnim = (UnitAnimSM)TargetUnit.AnimSM;
                    if (targetAnim.IsGeneralDeathAnim() && TargetUnit.SpriteObject.IsPlaying)
                        return false;
                }

                if (ScreenPlayLevel.IsAsyncGame && TargetUnit.IsRemoteMoving())
                {
                    // The AttackComplete packet hasn't arrived yet
                    return false;
                }

                if (m_state == States.COMPLETED || m_state == States.FAILED)
                {
                    if (m_stateTimer > WAIT_FOR_PHYSICS_TIMEOUT)
                    {
                        return true;
                    }
                }

                // Don't let action finish while target is flying
                if (TargetUnit.Body != null && !TargetUnit.Body.IsStatic && TargetUnit.Body.Awake)
                {
                    Vector2 velocity = TargetUnit.Body.LinearVelocity;

                    // For example, a velocity of (0.6, 0.7) has length of about 0.92, so it counts
                    // as landed.
                    if (velocity.Length() >= 1.0f)
                    {
                        return false;
                    }
                }

                // Don't move on until both units have landed on counter attack
                if (Instigator != null && TargetUnit.GetArchetype() != null && TargetUnit.GetArchetype().m_bImpulseOnCounter)
                {
                    if (ScreenPlayLevel.IsAsyncGame && Instigator.IsRemoteMoving())
                    {
                        // The AttackComplete packet hasn't arrived yet
                        return false;
                    }

                    if (Instigator.Body != null && !Instigator.Body.IsStatic && Instigator.Body.Awake)
                    {
                        float v = Instigator.Body.LinearVelocity.Length();
                        if (v >= 1.0f)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Ranged attacks go through fire, flight to within 1 unit, and a final NextState. Melee
        /// attacks go through a rush until close and the rush animation ends, a hit once the hit
        /// animation starts, and a NextState when it finishes.
        /// </summary>
        protected virtual void UpdateAttackAnim(float dt)
        {
            if (TargetUnit == null)
            {
                ChangeState(States.FAILED);
                return;
            }

            if (Instigator.GetArchetype().m_bRangedAttack)
            {
                if (m_bAttackStarted == false)
                {
                    bool bShouldFire = true;
                    if (Instigator.GetArchetype() is UnitArchetype_SalamanderMonk)
                    {
                        var anim = Instigator.SpriteObject.GetCurrentAnim();
                        // Other ranged archetypes fire on the first eligible frame.
                        bShouldFire = anim.GetFrame() > FIREBALL_ATTACKFRAME;
                    }

                    if (bShouldFire)
                    {
                        m_bAttackStarted = true;

                        PreAttack();

                        InitProjectile(Instigator, TargetUnit);
                    }
                }
                else if (m_bAttackHit == false)
                {
                    Vector2 dist = TargetUnit.Position - m_projectileActor.Position;

                    float len = dist.Length();
                    if (len < PROJECTILE_DIST_THRESHOLD)
                    {
                        // Setting the hit flag here means the following frame calls NextState.
                        m_bAttackHit = true;

                        if (m_bAttackerMissed == false)
                        {
                            Instigator.ApplyDamage(TargetUnit, false);

                            Rumble(Instigator, TargetUnit);

                            TargetHit();
                        }
                        else
                        {
                            m_projectileActor.Visible = false;

                            Miss(Instigator, TargetUnit);
                        }

                        // The fireball is left to fade out after a 0.1 s lifetime; the arrow is
                        // removed at once.
                        if (m_projectileActor == s_fireballActor)
                        {
                            s_fireballActor.SystemLifetime = 0.1f;
                        }
                        else if (m_projectileActor != null)
                        {
                            World.Instance.Remove(m_projectileActor);
                            m_projectileActor = null;
                        }
                    }
                    else
                    {
                        // The step is clamped to the remaining distance so it never overshoots. At
                        // 60 units per second and dt 0.05, the step is 3 units; with only 2 units
                        // left it moves 2.
                        float dt_dist = GetAttackProjectileMoveSpeed() * dt;
                        if (dt_dist > len)
                            dt_dist = len;
                        dist *= (dt_dist / len);
                        m_projectileActor.Position += dist;
                    }
                }
                else
                {
                    NextState();
                }
            }
            else
            {
                Vector2 distVec = TargetUnit.Position - Instigator.Position;
                float length = distVec.Length();
                if (m_bAttackStarted == false)
                {
                    // Start attack rush anim
                    if (!Instigator.AnimSM.IsInState("attack_rush") && !Instigator.AnimSM.IsInState("attack_hit"))
                        Instigator.AnimSM.GoToState("attack_rush");

                    // Rushing alone is not enough: the rush animation must also have played to its
                    // end. Slow motion then scales the instigator, the hit shard and the target
                    // together.
                    if (length < ATTACK_DIST_THRESHOLD && Instigator.AnimSM.IsInState("attack_rush") && Instigator.IsAtEndOfAnim())
                    {
                        m_bAttackStarted = true;

                        Instigator.AnimSM.GoToState("attack_hit");

                        if (m_bSloMoAttack)
                        {
                            Instigator.AnimTimeScale = SLOMO_ANIM;
                            s_hitFXActor.AnimTimeScale = SLOMO_ANIM;
                            if (TargetUnit != null) TargetUnit.AnimTimeScale = SLOMO_ANIM;
                        }
                    }
                    else if (length >= ATTACK_DIST_THRESHOLD)
                    {
                        // This step is not clamped. At 20 units per second, one frame moves about
                        // 0.3 units, well inside the 6-unit stopping window. Within the window the
                        // attacker stands still until its rush animation ends.
                        float dt_dist = GetAttackSpeed() * dt;
                        distVec *= (dt_dist / length);
                        Instigator.Position += distVec;
                    }
                }
                else if (m_bAttackHit == false)
                {
                    // check if we're at the end of the rush anim to start doing damage
                    var anim = Instigator.SpriteObject.GetCurrentAnim();
                    // Damage lands once the hit animation is past frame 0.
                    if (anim.GetFrame() > SLOMO_STARTFRAME)
                    {
                        m_bAttackHit = true;

                        if (m_bAttackerMissed == false)
                        {
                            PreAttack();

                            Instigator.ApplyDamage(TargetUnit, false);

                            Rumble(Instigator, TargetUnit);

                            TargetHit();
                        }
                        else
                        {
                            Miss(Instigator, TargetUnit);
                        }
                    }
                }
                else
                {
                    if (m_bSloMoAttack)
                    {
                        var anim = Instigator.SpriteObject.GetCurrentAnim();
                        if (anim.GetFrame() > SLOMO_ENDFRAME)
                        {
                            // Normal speed blends back in over 0.2 s once the hit animation passes
                            // frame 4.
                            Instigator.BlendToAnimTimeScale(1.0f, 0.2f);
                            s_hitFXActor.BlendToAnimTimeScale(1.0f, 0.2f);
                            if (TargetUnit != null) TargetUnit.BlendToAnimTimeScale(1.0f, 0.2f);
                        }
                    }
                    
                    // Make sure we've finished the attack hit anim
                    if (!Instigator.AnimSM.IsInState("attack_hit") || Instigator.IsAtEndOfAnim())
                        NextState();
                }
            }
        }

        protected virtual void UpdateDefendAnim(float dt)
        {
            // Forwards straight to UpdateCounterAttack.
            UpdateCounterAttack(dt);
        }

        /// <summary>
        /// First waits out any remote knockback, then the ice-counter hold. It then rechecks
        /// whether a counter is still possible, and finally runs ranged or melee counter phases
        /// like UpdateAttackAnim, with the roles reversed.
        /// </summary>
        protected virtual void UpdateCounterAttack(float dt)
        {
            if (TargetUnit == null)
            {
                ChangeState(States.FAILED);
                return;
            }

            if (m_bRemoteTargetStillMoving)
            {
                // Recomputed every frame while the wait lasts. When it clears, a target knocked
                // back by a ranged attacker takes its landing spot as the place to return to.
                m_bRemoteTargetStillMoving = TargetUnit.GetOwner() != null && TargetUnit.GetOwner().IsOnlineRemote && TargetUnit.GetNetMoveKnockback() > 0;
                if (m_bRemoteTargetStillMoving)
                    return;

                if (Instigator.GetArchetype().m_bRangedAttack && Instigator.GetArchetype().m_attackImpulseMax > 0.0f)
                    m_targetOrigPos = TargetUnit.Position;
            }

            // Restart online games with an ice counter before the target has been knocked back
            if (m_bTargetStartedOnIce && TargetUnit.GetOwner() != null && TargetUnit.GetOwner().IsOnlineRemote && 
                !m_bRemoteTargetStartedMoving && TargetUnit.GetArchetype() != null && 
                TargetUnit.GetArchetype().m_bImpulseOnCounter && TargetUnit.CanKnockback(Instigator))
            {
                // Stays in this frame's early return until Update marks the remote target as
                // started moving.
                m_bRemoteTargetStillMoving = TargetUnit.GetOwner() != null && TargetUnit.GetOwner().IsOnlineRemote && TargetUnit.GetNetMoveKnockback() > 0;
                return;
            }

            if (!CanStillCounter(TargetUnit, true) || Instigator.IsDead())
            {
                // Stepping on to the return state leaves the counter undone, and it is recorded as
                // not countered.
                NextState();
                m_LastAttackCountered = false;
                return;
            }
            else
            {
                m_LastAttackCountered = true;
            }

            if (TargetUnit.GetArchetype().m_bRangedAttack)
            {
                if (m_bCounterStarted == false)
                {
                    // The rush animation is requested every frame until the projectile launches.
                    TargetUnit.AnimSM.GoToState("attack_rush");

                    bool bShouldFire = true;
                    if (TargetUnit.GetArchetype() is UnitArchetype_SalamanderMonk)
                    {
                        var anim = TargetUnit.SpriteObject.GetCurrentAnim();
                        bShouldFire = anim.GetFrame() > FIREBALL_ATTACKFRAME;
                    }

                    if (bShouldFire)
                    {
                        m_bCounterStarted = true;

                        InitProjectile(TargetUnit, Instigator);
                    }
                }
                else
                {
                    Vector2 dist = Instigator.Position - m_projectileActor.Position;

                    float len = dist.Length();
                    // Unlike the attack, the counter calls NextState in the same frame the
                    // projectile arrives. The instigator flinches only when the counter dealt
                    // damage.
                    if (len < PROJECTILE_DIST_THRESHOLD)
                    {
                        if (m_bTargetMissed == false)
                        {
                            PreCounter();

                            int iDmg = TargetUnit.ApplyDamage(Instigator, true);

                            Rumble(TargetUnit, Instigator);

                            if (iDmg > 0)
                                Instigator.AnimSM.GoToState("hit_counter");
                        }
                        else
                        {
                            m_projectileActor.Visible = false;

                            Miss(TargetUnit, Instigator);
                        }

                        if (m_projectileActor == s_fireballActor)
                        {
                            s_fireballActor.SystemLifetime = 0.1f;
                        }
                        else if (m_projectileActor != null)
                        {
                            World.Instance.Remove(m_projectileActor);
                            m_projectileActor = null;
                        }

                        NextState();
                    }
                    else
                    {
                        float dt_dist = GetCounterProjectileMoveSpeed() * dt;
                        if (dt_dist > len)
                            dt_dist = len;
                        dist *= (dt_dist / len);
                        m_projectileActor.Position += dist;
                    }
                }
            }
            else
            {
                if (m_bCounterStarted == false)
                {
                    // Start attack anim, rush to target
                    if (!TargetUnit.AnimSM.IsInState("attack_rush") && !TargetUnit.AnimSM.IsInState("attack_hit"))
                        TargetUnit.AnimSM.GoToState("attack_rush");

                    Vector2 distVec = Instigator.Position - TargetUnit.Position;
                    float length = distVec.Length();

                    // Against a melee instigator, which is already adjacent after its rush, the
                    // target counters in place. Against a ranged instigator it rushes until within
                    // 6 units.
                    bool bBeginHit = !(Instigator.GetArchetype().m_bRangedAttack) || (length < COUNTER_DIST_THRESHOLD);
                    if (bBeginHit && TargetUnit.AnimSM.IsInState("attack_rush") && TargetUnit.IsAtEndOfAnim())
                    {
                        m_bCounterStarted = true;

                        TargetUnit.AnimSM.GoToState("attack_hit");

                        if (m_bSloMoCounter)
                        {
                            Instigator.AnimTimeScale = SLOMO_ANIM;
                            s_hitFXActor.AnimTimeScale = SLOMO_ANIM;
                            TargetUnit.AnimTimeScale = SLOMO_ANIM;
                        }
                    }
                    else if (!bBeginHit)
                    {
                        // Disable physics collision at the end of the rush so we can overlap the target briefly
                        if (TargetUnit.Body != null && (TargetUnit.Body.Enabled || TargetUnit.Body.BodyType != FarseerPhysics.Dynamics.BodyType.Static))
                        {
                            // Left disabled and static until the walk back or Exit restores it.
                            TargetUnit.Body.Enabled = false;
                            TargetUnit.Body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;
                        }

                        // Rush to target for melee hit
                        float dt_dist = ATTACK_MOVE_SPEED * dt;
                        // The counter rush always moves at the base speed; slow motion and AI
                        // speed do not apply to it.
                        distVec *= (dt_dist / length);
                        TargetUnit.Position += distVec;
                    }
                }
                else if (m_bCounterHit == false)
                {
                    var anim = Instigator.SpriteObject.GetCurrentAnim();
                    // The counter lands once the instigator's current animation frame is past 0.
                    if (anim.GetFrame() > 0)
                    {
                        m_bCounterHit = true;

                        if (m_bTargetMissed == false)
                        {
                            PreCounter();

                            int iDmg = TargetUnit.ApplyDamage(Instigator, true);

                            Rumble(TargetUnit, Instigator);

                            // A frozen instigator does not play the flinch.
                            if (iDmg > 0 && !Instigator.IsFrozen)
                                Instigator.AnimSM.GoToState("hit_counter");
                        }
                        else
                        {
                            Miss(TargetUnit, Instigator);
                        }
                    }
                }
                else
                {
                    if (m_bSloMoCounter)
                    {
                        var anim = Instigator.SpriteObject.GetCurrentAnim();
                        if (anim.GetFrame() > SLOMO_ENDFRAME)
                        {
                            // Unlike the attack, normal speed is restored at once instead of
                            // blended.
                            Instigator.AnimTimeScale = 1.0f;
                            s_hitFXActor.AnimTimeScale = 1.0f;
                            TargetUnit.AnimTimeScale = 1.0f;
                        }
                    }
                    
                    // Make sure we've finished the counter attack hit anim
                    if (!TargetUnit.AnimSM.IsInState("attack_hit") || TargetUnit.IsAtEndOfAnim())
                        NextState();
                }
            }
        }

        /// <summary>
        /// On a landed attack, the target plays hit_counter if it will counter and plain hit
        /// otherwise, and the choice is recorded.
        /// </summary>
        private void TargetHit()
        {
            if (m_bShouldStun)
            {
                World.Instance.SoundManager.PlayInGameSound("Spell_Tanuki_Stoneskin_Hit", Instigator);
            }

            if (CanStillCounter(TargetUnit, true))
            {
                TargetUnit.AnimSM.GoToState("hit_counter");
                m_LastAttackCountered = true;
            }
            else
            {
                TargetUnit.AnimSM.GoToState("hit");
                m_LastAttackCountered = false;
            }
        }

        /// <summary>
        /// Reports true immediately when no return is needed or the instigator is dead. The home
        /// spot is re-read each frame from the physics body minus its collision offset. At 20 units
        /// per second and dt 0.05, the step is 1 unit; with 0.4 left it moves 0.4 and returns true.
        /// </summary>
        protected virtual bool UpdateReturnAttacker(float dt)
        {
            if (!m_bAttackerNeedsReturn || Instigator.IsDead())
                return true;

            if (Instigator.Body != null)
            {
                m_instigatorOrigPos = Instigator.Body.Position - Instigator.CollisionOffset;
            }
            Vector2 distToOrigPos = m_instigatorOrigPos - Instigator.Position;

            float speed = GetReturnSpeed();
            float dt_dist = speed * dt;

            float len = distToOrigPos.Length();

            bool bFinal = false;
            if (len < dt_dist)
            {
                dt_dist = len;
                bFinal = true;
            }

            // Guards the division. With zero distance the unit does not move, and the call reports
            // it is home whenever dt is positive.
            if (len > 0)
                distToOrigPos /= len;

            Instigator.Position += (distToOrigPos * dt_dist);

            return bFinal;
        }

        protected virtual bool UpdateReturnTarget(float dt)
        {
            // A target that does not need to return, is dead or is falling counts as home at once.
            if (!m_bTargetNeedsReturn || TargetUnit.IsDead() || TargetUnit.GetMode() == Unit.Modes.FALLING)
                return true;

            Vector2 distToOrigPos = m_targetOrigPos - TargetUnit.Position;

            float speed = GetReturnSpeed();
            float dt_dist = speed * dt;

            float len = distToOrigPos.Length();

            bool bFinal = false;
            if (len < dt_dist)
            {
                dt_dist = len;
                bFinal = true;
            }

            if (len > 0)
                distToOrigPos /= len;

            if (TargetUnit.Body != null && (TargetUnit.Body.Enabled || TargetUnit.Body.BodyType != FarseerPhysics.Dynamics.BodyType.Static))
            {
                // The body is kept disabled and static so physics does not push back while the
                // target is walked home; Exit restores it.
                TargetUnit.Body.Enabled = false;
                TargetUnit.Body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;
            }
            TargetUnit.Position += (distToOrigPos * dt_dist);

            return bFinal;
        }

        /// <summary>
        /// After ATTACKING, a counter follows only if the target can still counter and the
        /// instigator is alive. After sheathing is triggered, the state waits only if the
        /// put_away_weapon animation was actually entered.
        /// </summary>
        private void NextState()
        {
            switch (m_state)
            {
                case States.INVALID:
                    ChangeState(States.ATTACKING);
                    break;

                case States.ATTACKING:
                    if (CanStillCounter(TargetUnit, true) && !Instigator.IsDead())
                    {
                        ChangeState(States.COUNTER_ATTACKING);
                    }
                    else
                    {
                        ChangeState(States.ATTACK_RETURN);
                    }
                    break;

                case States.ATTACK_RETURN:
                    ChangeState(States.TRIGGER_SHEATHING_ANIMS);
                    break;

                case States.COUNTER_ATTACKING:
                    ChangeState(States.COUNTER_ATTACK_RETURN);
                    break;

                case States.COUNTER_ATTACK_RETURN:
                    ChangeState(States.TRIGGER_SHEATHING_ANIMS);
                    break;

                case States.TRIGGER_SHEATHING_ANIMS:
                    if (Instigator.AnimSM.IsInState("put_away_weapon"))
                    {
                        ChangeState(States.WAIT_FOR_SHEATHING_ANIMS);
                    }
                    else
                    {
                        ChangeState(States.COMPLETED);
                    }
                    break;
                case States.WAIT_FOR_SHEATHING_ANIMS:
                    ChangeState(States.COMPLETED);
                    break;
            }
        }

        private void ChangeState(States newState)
        {
            // Side effects run only on a real change, but the timer below resets even when the
            // state stays the same.
            if (m_state != newState)
            {
                if (m_state == States.ATTACKING)
                {
                    // Leaving ATTACKING spends the action, lets remote movement through again and
                    // applies any stone-form stun.
                    ++Instigator.ActionCount;
                    Instigator.BlockRemoteMovement(false);
                    CheckStun();
                }

                if (newState == States.ATTACKING)
                {
                    Instigator.AnimSM.GoToState("attack_rush");
                }
                else if (newState == States.COUNTER_ATTACKING)
                {
                    // On entering the counter, remote knockback is sampled once. If none is
                    // pending, the target's current spot becomes its return point after a ranged
                    // knockback.
                    m_bRemoteTargetStillMoving = TargetUnit.GetOwner() != null && TargetUnit.GetOwner().IsOnlineRemote && TargetUnit.GetNetMoveKnockback() > 0;
                    if (!m_bRemoteTargetStillMoving)
                    {
                        if (Instigator.GetArchetype().m_bRangedAttack && Instigator.GetArchetype().m_attackImpulseMax > 0.0f)
                            m_targetOrigPos = TargetUnit.Position;
                    }

                    TargetUnit.AnimSM.GoToState("attack_rush");

                    if (TargetUnit.Body != null)
                    {
                        // Zeroing the target's velocity keeps leftover knockback from carrying it
                        // during its own counter.
                        TargetUnit.Body.LinearVelocity = Vector2.Zero;
                    }
                }

                if ((m_state == States.ATTACKING && m_bSloMoAttack) || (m_state == States.COUNTER_ATTACKING && m_bSloMoCounter))
                {
                    // Leaving a slow-motion phase resets all three time scales.
                    Instigator.AnimTimeScale = 1.0f;
                    s_hitFXActor.AnimTimeScale = 1.0f;
                    if (TargetUnit != null) TargetUnit.AnimTimeScale = 1.0f;
                }
            }

            m_state = newState;
            m_stateTimer = 0.0f;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            // Rejects a null instigator, anything that is not a Unit, and self-targeting.
            // Everything else depends on whether the instigator can attack through collision.
            if (instigator == null || !(target is Unit) || instigator == target)
                return false;

            return instigator.CanAttackThruCollision(target as Unit);
        }

        /// <summary>
        /// Console command that previews the sparks at the current selection. Rumble later resets
        /// only lifetime, rotation and position, so the other values changed here stay on the
        /// shared actor.
        /// </summary>
        [ConsoleMethod]
        public static void TestSpark(float lifetime)
        {
            s_sparkParticleFX.Enabled = true;
            s_sparkParticleFX.Visible = true;

            s_sparkParticleFX.SystemLifetime = lifetime;
            s_sparkParticleFX.MinSpeed = 30.0f;
            s_sparkParticleFX.MaxSpeed = 70.0f;
            s_sparkParticleFX.Rotation = 90.0f;
            s_sparkParticleFX.MaxParticles = 50;
            s_sparkParticleFX.ParticlesPerSecond = 50.0f;
            s_sparkParticleFX.Gravity = new Vector2(0.0f, -10.0f);
            s_sparkParticleFX.ParticleLifetime = lifetime;

            s_sparkParticleFX.Position = SelectedActor.Instance.GetSelection().SelectHighlightPosition;

            // Removing and adding again restarts the effect in the Flames layer.
            World.Instance.Remove(s_sparkParticleFX);
            World.Instance.Add(s_sparkParticleFX, "Flames");
        }

        /// <summary>
        /// Shows the hit shard 1.5 units above the victim, turned along the hit direction, and
        /// bursts the sparks. It then applies knockback from the instigator, or from a counter by
        /// an archetype that knocks back on counter. Finally it shakes the camera, rumbles
        /// controllers of local human players and plays the hit sound.
        /// </summary>
        protected virtual void Rumble(Unit attacker, Unit target)
        {
            s_hitFXActor.Visible = true;
            s_hitFXActor.Position = target.Position + Vector2.UnitY * 1.5f;

            Vector2 dir = target.Position - attacker.Position;
            dir.Normalize();

            // Atan2 gives radians. A hit straight along +Y gives 90 degrees.
            s_hitFXActor.Rotation = MathHelper.ToDegrees((float)Math.Atan2(dir.Y, dir.X));

            s_hitFXActor.PlayAnim(0, false);

            s_sparkParticleFX.Enabled = true;
            s_sparkParticleFX.Visible = true;

            s_sparkParticleFX.SystemLifetime = 0.25f;
            // Sparks point 90 degrees below the hit direction; a hit along +X gives -90.
            s_sparkParticleFX.Rotation = s_hitFXActor.Rotation - 90.0f;

            s_sparkParticleFX.Position = target.Position;

            if(attacker == Instigator && attacker.CanKnockback(target))
            {
                ApplyKnockback(target, CalcKnockback(attacker, target));
            }
            else if (target == Instigator && attacker.GetArchetype().m_bImpulseOnCounter && attacker.CanKnockback(target))
            {
                // The instigator is knocked away instead of walked home, and its physics is
                // resynced before the impulse is added.
                m_bAttackerNeedsReturn = false;
                Instigator.SyncPhysics();
                ApplyKnockback(target, CalcKnockback(attacker, target));
            }

            World.Instance.Camera.Shake(3.0f, 0.4f);

            bool bAttackerIsHuman = !attacker.IsRemote && attacker.GetOwner() is UnitOwner_Player;
            bool bTargetIsHuman = !target.IsRemote && target.GetOwner() is UnitOwner_Player;

            if (ScreenPlayLevel.IsAsyncGame)
            {
                // In async games, "human" means owned by the local player recorded in the turn
                // log.
                bAttackerIsHuman = attacker.GetOwner() == AsyncTurnLog.Instance.GetLocalUnitOwner();
                bTargetIsHuman = target.GetOwner() == AsyncTurnLog.Instance.GetLocalUnitOwner();
            }

            if (bAttackerIsHuman)
                AngelXNA.Infrastructure.Rumble.Instance.SetRumble(attacker.GetOwner().ControlPlayerIndex, 0.8f, 0.8f, 0.25f);
            if (bTargetIsHuman)
                AngelXNA.Infrastructure.Rumble.Instance.SetRumble(target.GetOwner().ControlPlayerIndex, 0.8f, 0.8f, 0.25f);

            World.Instance.SoundManager.PlayInGameSound(attacker.GetArchetype().GetHitSoundCue(), target);
        }

        public override TBSNetPacket CreateNetPacket()
        {
            // Returns the same shared packet instance every time, refilled from scratch. The
            // knocked-back flag is always false here, and its position is the instigator's start
            // position.
            NetPkt_UnitAction_Attack msg = NetPkt_UnitAction_Attack.Instance;
            msg.m_action = (byte)ActionType;
            
            msg.m_bInstigatorKnockedBack = false;
            msg.m_instigatorKnockedBackPos = Vector2.Zero;

            if (Instigator != null)
            {
                msg.m_unit = new TBSAsyncPacket.NetObjDesignator(Instigator);
                msg.m_instigatorOwnerRice = Instigator.GetOwner().Rice;
                msg.m_instigatorStartPos = Instigator.StartActionPosition;
                msg.m_instigatorCancelMovePos = Instigator.CancelMovePosition;

                msg.m_instigatorKnockedBackPos = Instigator.StartActionPosition;
            }
            else
            {
                msg.m_instigatorOwnerRice = 0;
                msg.m_instigatorStartPos = Vector2.Zero;
                msg.m_instigatorCancelMovePos = Vector2.Zero;
            }
            if (TargetUnit != null)
            {
                msg.m_target = new TBSAsyncPacket.NetObjDesignator(TargetUnit);
            }

            // Sending the rolled outcomes lets the other peer replay the same misses and counter
            // decision.
            msg.m_bAttackerMiss = m_bAttackerMissed;
            msg.m_bTargetMiss = m_bTargetMissed;
            msg.m_bTargetNeedsCounter = m_bTargetNeedsCounter;

            return msg;
        }

        public override void NetSetup(NetPkt_UnitAction pkt)
        {
            NetPkt_UnitAction_Attack msg = pkt as NetPkt_UnitAction_Attack;
            if (msg != null)
            {
                m_bAttackerMissed = msg.m_bAttackerMiss;
                m_bTargetMissed = msg.m_bTargetMiss;
                m_bTargetNeedsCounter = msg.m_bTargetNeedsCounter;

                // A missed attack brings no knockback, so a remote target is treated as already
                // moving and the counter does not wait for one.
                if (!m_bRemoteTargetStartedMoving && m_bAttackerMissed)
                    m_bRemoteTargetStartedMoving = true;
            }
        }

        private int GetMissPercent(Unit hitter, Unit hitee, bool bCounter, float dist)
        {
            if (hitter == null || hitee == null)
                return 0;

            // An attack always asks the hitter for its miss chance. A counter asks only when the
            // original attacker it is hitting back at is ranged. A counter against a melee
            // instigator has a zero chance here.
            bool bWasRanged = hitter.GetArchetype().m_bRangedAttack && hitee.GetArchetype().m_bRangedAttack;
            bool bIsRanged = !(hitter.GetArchetype().m_bRangedAttack) && hitee.GetArchetype().m_bRangedAttack;
            if (!bCounter || bWasRanged || bIsRanged)
            {
                // The attacker's distance counts from where its action started; a countering
                // target's start position is left from its own last action, so its current one is used.
                return hitter.GetMissPercent(hitee, true, !bCounter);
            }
            return 0;
        }

        public static int RandomInt(int min, int max)
        {
            // The upper bound of Next is exclusive, so RandomInt(0, 100) gives 0 through 99.
            return s_missRandom.Next(min, max);
        }

        public static void RandomSeed(int seed)
        {
            s_missRandom = new Random(seed);
        }

        private bool TestMiss(Unit hitter, Unit hitee, bool bCounter, float dist)
        {
            // A zero chance consumes no draw, which keeps reseeded sequences aligned. A chance of
            // 30 misses on rolls 0 through 30.
            var missPercent = GetMissPercent(hitter, hitee, bCounter, dist);

            if (missPercent > 0)
            {
                var rand = RandomInt(0, 100);
                return (rand <= missPercent);
            }

            return false;
        }

        public static bool TestCounter(Unit attacker, Unit target)
        {
            return TestCounter(attacker, target, false);
        }

        /// <summary>
        /// A Shogun of the Dead attacker can be countered only when it missed. For a player's unit
        /// still choosing or starting its action, distance is measured from where its action began;
        /// otherwise from its current position.
        /// </summary>
        public static bool TestCounter(Unit attacker, Unit target, bool bMiss)
        {
            if (attacker == null || target == null || ((attacker.GetArchetype() is UnitArchetype_ShogunOfTheDead) && !bMiss))
                return false;

            float dist = 0;
            if (attacker.GetOwner() is UnitOwner_Player && (attacker.GetMode() == Unit.Modes.TARGET_SELECT || attacker.GetMode() == Unit.Modes.ACTION))
            {
                dist = (target.Position - attacker.StartActionPosition).Length();
            }
            else
            {
                dist = (target.Position - attacker.Position).Length();
            } 

            // A ranged target counters only ranged attackers. Range is inclusive at both ends, so
            // with a range of 1 to 10 a distance of exactly 10 still counts.
            if (!target.IsDead() && target.GetMode() != Unit.Modes.FALLING &&
                (!target.GetArchetype().m_bRangedAttack || attacker.GetArchetype().m_bRangedAttack) &&
                target.GetArchetype().m_bHasCounterAttack && (dist <= target.AttackRangeMax && dist >= target.AttackRangeMin) && !target.IsSleepingShogun()
                && target.CanAttackThruCollision(attacker) && target.HauntingBuilding == null && !UnitFX.HasFX(UnitFX.FXType.Bind, target))
            {
                return true;
            }
            return false;
        }

        private bool CanStillCounter(Unit target, bool bTestIce)
        {
            // Rechecked during the action. It requires the counter decided at the start, and a
            // target that is alive, not falling and not bound.
            if (m_bTargetNeedsCounter && target != null && !target.IsDead() && target.GetMode() != Unit.Modes.FALLING &&
                !UnitFX.HasFX(UnitFX.FXType.Bind, target))
            {
                // A target at or below a positive damage limit cannot counter; a limit of 3 with
                // health 3 blocks it.
                if (target.HealthDamageLimit > 0 && target.Health <= target.HealthDamageLimit)
                {
                    return false;
                }

                if (bTestIce)
                {
                    Vector2 targetPos;
                    // An online remote target is judged at its network position when one is
                    // available.
                    if (!target.GetOwner().IsOnlineRemote || !target.GetNetMovePosition(out targetPos))
                        targetPos = target.Position;

                    // Check for oni pushing us away
                    // Also check for extended melee range when we're out of the ice
                    if (m_bTargetStartedOnIce && !target.GetArchetype().m_bRangedAttack)
                    {
                        return (Instigator.StartActionPosition - targetPos).Length() <= target.GetArchetype().m_attackRangeMax;
                    }

                    return true;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        private void Miss(Unit hitter, Unit hitee)
        {
            // Shows the miss number over the unit that dodged and plays the attacker's miss sound.
            if (hitee != null)
                DamageNumber.Miss(hitee.Position);

            if (hitter != null)
                World.Instance.SoundManager.PlayInGameSound(hitter.GetArchetype().GetMissSoundCue(), this);
        }

        private float GetAISpeed()
        {
            // Fast AI uses the projectile speed of 60; otherwise it uses 20.
            if (Instigator.ShouldUseFastSpeed())
                return PROJECTILE_MOVE_SPEED;
            else
                return ATTACK_MOVE_SPEED;
        }

        private float GetAttackSpeed()
        {
            // Slow motion gives 10, a local AI uses GetAISpeed, and everyone else uses 20.
            if (m_bSloMoAttack)
                return SLOMO_MOVE * ATTACK_MOVE_SPEED;

            if (Instigator.GetOwner() is UnitOwner_AI && !Instigator.IsRemote)
                return GetAISpeed();
            else
                return ATTACK_MOVE_SPEED;
        }

        private float GetReturnSpeed()
        {
            // Slow motion does not apply to returns.
            if (Instigator.GetOwner() is UnitOwner_AI && !Instigator.IsRemote)
                return GetAISpeed();
            else
                return ATTACK_MOVE_SPEED;
        }

        private float GetAttackProjectileMoveSpeed()
        {
            // Slow motion gives 30, a local AI with the campaign's Fast AI option gives 180, and
            // everyone else gets 60. The counter version checks ShouldUseFastSpeed instead of the
            // option.
            if (m_bSloMoAttack)
                return SLOMO_MOVE * PROJECTILE_MOVE_SPEED;

            if (Instigator.GetOwner() is UnitOwner_AI && !Instigator.IsRemote && TBSOptionsCampaign.Instance.AISpeed == TBSOptionsCampaign.AISpeedType.Fast)
                return 3 * PROJECTILE_MOVE_SPEED;
            else
                return PROJECTILE_MOVE_SPEED;
        }

        private float GetCounterProjectileMoveSpeed()
        {
            if (m_bSloMoCounter)
                return SLOMO_MOVE * PROJECTILE_MOVE_SPEED;

            if (Instigator.GetOwner() is UnitOwner_AI && !Instigator.IsRemote && Instigator.ShouldUseFastSpeed())
                return 3 * PROJECTILE_MOVE_SPEED;
            else
                return PROJECTILE_MOVE_SPEED;
        }

        /// <summary>
        /// Archers and Riflemen fire the arrow, and Salamander Monks fire the fireball. Other
        /// archetypes get no projectile, and the method returns without adding one.
        /// </summary>
        private void InitProjectile(Unit attacker, Unit target)
        {
            if (attacker == null || target == null)
                return;

            if (m_projectileActor != null)
            {
                World.Instance.Remove(m_projectileActor);
                m_projectileActor = null;
            }

            Vector2 dist = target.Position - attacker.Position;

            float len = dist.Length();

            if (attacker.GetArchetype() is UnitArchetype_Archer || attacker.GetArchetype() is UnitArchetype_Rifleman)
            {
                float projectileMoveSpeed = attacker == Instigator ? GetAttackProjectileMoveSpeed() : GetCounterProjectileMoveSpeed();
                // The arrow animation is scaled so it finishes as the arrow arrives. For example,
                // 31 units at 60 per second takes 0.5 s; with a 1 s animation the time scale
                // becomes 2. At 1 unit or less the time scale stays 1.
                float perProjectileTime = (len - 1.0f) / projectileMoveSpeed;
                float arrowDuration = s_arrowActor.SpriteObject.Anims[0].GetDuration();
                if (perProjectileTime > 0)
                    s_arrowActor.AnimTimeScale = arrowDuration / perProjectileTime;
                else
                    s_arrowActor.AnimTimeScale = 1.0f;
                s_arrowActor.PlayAnim(0, false);
                s_arrowActor.SpriteObject.Parts[0].Tint = attacker.GetOwner().Color;
                m_projectileActor = s_arrowActor;
                m_projectileActor.Size = new Vector2(0.8f, 0.8f);
                World.Instance.SoundManager.PlayInGameSound("Arrow", attacker);
            }
            else if (attacker.GetArchetype() is UnitArchetype_SalamanderMonk)
            {
                m_projectileActor = s_fireballActor;
                m_projectileActor.Size = new Vector2(7.0f, 7.0f);
                s_fireballActor.Color = new Color(255, 50, 0, 255);
                s_fireballActor.EndColor = new Color(250, 0, 0, 50);
                // Unlimited lifetime and a Reset restart the shared fireball after its previous
                // 0.1 s fade.
                s_fireballActor.SystemLifetime = 0.0f;
                s_fireballActor.Reset();

                World.Instance.SoundManager.PlayInGameSound("Salamander_Fireball", attacker);
            }
            if (m_projectileActor == null)
                return;

            m_projectileActor.Visible = true;

            m_projectileActor.Position = attacker.Position;
            if (len > 0)
            {
                dist /= len;
                // For a shot along +X, the arrow is rotated 180 degrees and the fireball 0; the
                // fireball uses the negated angle.
                if (m_projectileActor == s_arrowActor)
                    m_projectileActor.Rotation = MathHelper.ToDegrees((float)Math.Atan2(dist.Y, dist.X)) + 180.0f;

                else
                    m_projectileActor.Rotation = MathHelper.ToDegrees(-(float)Math.Atan2(dist.Y, dist.X));
            }
            else
            {
                m_projectileActor.Rotation = 0.0f;
            }

            World.Instance.Add(m_projectileActor, "Units");
        }

        /// <summary>
        /// Predicts both sides' damage, for example for the slow-motion choice in Enter. Counter
        /// damage is computed from the target's health after the attack. A lightning shield on the
        /// instigator adds 2 to the target's damage only when a counter is expected. A shield on
        /// the target adds 2 to the instigator's damage.
        /// </summary>
        public override bool CalcTargetDamage(Unit instigator, Unit target, out int targetDmg, out int instigatorDmg)
        {
            targetDmg = 0;
            instigatorDmg = 0;

            if(instigator == null || target == null)
                return false;

            targetDmg = instigator.CalcDamage(target, false);
            if (TestCounter(instigator, target))
            {
                instigatorDmg = target.CalcDamageWithHealth(instigator, true, target.Health - targetDmg);
                if (UnitFX.HasFX(UnitFX.FXType.LightningShield, instigator))
                {
                    targetDmg += 2;
                }
            }

            if (UnitFX.HasFX(UnitFX.FXType.LightningShield, target))
            {
                var bTargetDying = target.Health - targetDmg <= 0;
                var bShogunFight = (target.GetArchetype() is UnitArchetype_Shogun && instigator.GetArchetype() is UnitArchetype_Shogun);
                // For example, a Shogun with 2 health killing a shielded Shogun takes no extra 2
                // from the shield.
                bool bShogunSoftLock = bTargetDying && bShogunFight && instigator.Health <= 2;

                if (!bShogunSoftLock)
                    instigatorDmg += 2;
            }

            return true;
        }

        public static void ResetSloMoStats()
        {
            // LastSlomo starts at -1, which makes the first cooldowns end at attacks 8, 5 and 3.
            s_slomoStat_NumAttacks = 0;
            s_slomoStat_NumFalls = 0;
            s_slomoStat_LastSlomo = -1;
        }

        private static int s_slomoStat_NumAttacks = 0;
        private static int s_slomoStat_NumFalls = 0;
        private static int s_slomoStat_LastSlomo = -1;

        public override bool CollisionValid(Unit instigator, ITargetable target)
        {
            // The same collision test as IsTargetValid, without its null and self checks.
            return instigator.CanAttackThruCollision(target as Unit);
        }

        /// <summary>
        /// The push points from the attacker to the target, or to where the target began avoiding.
        /// Force falls off with distance: at 5 units with a max range of 10, t is 0.5, so impulses
        /// of 100 to 300 give 200. A demon's push is halved against units in a wall and otherwise
        /// multiplied by 1.2, and the target's reduce factor scales the result.
        /// </summary>
        public static Vector2 CalcKnockback(Unit attacker, Unit target)
        {
            Vector2 hitDir;
            if (target.GetMode() == Unit.Modes.AVOIDING_UNIT)
                hitDir = (target.AvoidStartPos - attacker.Position);
            else
                hitDir = (target.Position - attacker.Position);

            float hitDirLen = hitDir.Length();


            float t = 1 - (hitDirLen / attacker.AttackRangeMax);
            float force = t * (attacker.GetArchetype().m_attackImpulseMax - attacker.GetArchetype().m_attackImpulseMin) + attacker.GetArchetype().m_attackImpulseMin;
            
            if (attacker.IsDemon())
            {
                if (target.IsInWall)
                    force *= 0.5f;
                else
                    force *= 1.2f;
            }
                
            if(target.GetArchetype().m_attackImpulseReduce != 1)
                force *= target.GetArchetype().m_attackImpulseReduce;

            // Rescales the direction so its length equals the computed force.
            hitDir *= (force / hitDirLen);

            return hitDir;
        }

        public static void ApplyKnockback(Unit target, Vector2 hitDir)
        {
            if (target == null)
                return;

            // A target inside a building it is not haunting is taken out before the impulse is
            // applied.
            if (target.HauntingBuilding == null && target.InsideBuilding != null)
            {
                target.ClearBuilding();
            }
            target.AddImpulse(hitDir);
        }
    }
}
