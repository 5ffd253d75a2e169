/*
 * Runs a freezing spell centred on the caster. Enter gathers nearby opponent units nearest first
 * and freezes each one whose line from the caster is not screened by an already-frozen unit of the
 * same owner. It then pads the list with decoy actors to a multiple of NUM_MISSILES. Update fires
 * the list in volleys of five missiles, waiting for each volley to land and replaying the cast
 * between volleys. Static fields carry the current target and hit result from SpellCanAttack
 * through RayCastClosestPoint and its callback, so those calls run one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using TBS.ScriptCommands;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    public class UnitAction_SpellWinterGoddess : UnitActionDamaging
    {
        /// <summary>
        /// Enemies farther than this from the caster are not collected.
        /// </summary>
        private const float SPELL_RADIUS = 75.0f;
        /// <summary>
        /// The first value is the wait after a volley lands before the next cast replays. The
        /// second is the wait after the last volley before IsComplete can succeed.
        /// </summary>
        private const float CASTTIME_DELAY = 1.5f;
        private const float CASTTIME_END = 2.0f;
        /// <summary>
        /// Enter pads the target list to a multiple of this, so every volley fires all five
        /// missiles.
        /// </summary>
        private const int NUM_MISSILES = 5;

        /// <summary>
        /// Read only by CalcSplashDamage. Missiles here apply a bind effect rather than calling
        /// Damage.
        /// </summary>
        public static readonly int TARGET_DAMAGE = 4;
        public static readonly int SPLASH_DAMAGE = 3;
        public static readonly float DAMAGE_RADIUS = 15.0f;

        private RadiusActor m_radiusActor;
        private RadiusProxy m_radiusProxy;

        /// <summary>
        /// Counts down in Update. The next recast or volley happens only once it is at or below
        /// zero.
        /// </summary>
        private float m_enemyTimer;
        /// <summary>
        /// Set after a volley when entries remain, so the next timer expiry replays the cast
        /// animation and sounds instead of firing.
        /// </summary>
        private bool m_bRecast;

        public override UnitAction.Targets TargetType
        {
            get
            {
                return UnitAction.Targets.NONE;
            }
        }
        public override bool FrameActors
        {
            get { return false; }
        }
        public override bool CheckForOrders
        {
            get { return false; }
        }

        public UnitAction_SpellWinterGoddess()
        {
            m_type = Types.SPELL_WINTERGODDESS;
            m_name = "";
            m_desc = "";
            m_riceCost = 0;
            m_actionCost = 0;

            if (m_radiusActor == null)
            {
                // A slowly rotating dotted ring shown at the caster during the spell. The proxy
                // below mirrors it at low alpha on the Flames layer.
                m_radiusActor = new RadiusActor(new Microsoft.Xna.Framework.Color(170, 0, 0, 80), "Units\\radius_dotted", "white", 0, 4);
                m_radiusActor.Visible = true;
                m_radiusActor.Size = new Vector2(150, 150);
                m_radiusActor.RotateSpeed = -0.15f;
            }
            if (m_radiusProxy == null)
            {
                m_radiusProxy = new RadiusProxy();
                m_radiusProxy.SourceActor = m_radiusActor;
                m_radiusProxy.ProxyAlpha = 0.1f;
            }

            m_fxSprite = new SpriteActor();
            m_fxSprite.ContentSlot = TBSGameManager.LevelContentSlot;
            m_fxSprite.LoadASEFile("Anims\\EFX\\Blizzard_Attack.ase", true);
        }

        private List<IceParticles> m_iceParticles = new List<IceParticles>();
        private List<Actor> m_dummyTargets = new List<Actor>();
        private SpriteActor m_fxSprite = new SpriteActor();
        /// <summary>
        /// Holds real units and decoy actors together. m_curEnemy is the index of the first entry
        /// of the next volley.
        /// </summary>
        List<Actor> m_enemies = new List<Actor>(10);
        int m_curEnemy = -1;

        protected override void Enter()
        {
            m_bRecast = false;
            Instigator.AnimSM.GoToState("attack_rush");

            // The five missiles and six decoys are built once and kept for later casts.
            if (m_iceParticles.Count == 0)
            {
                for (int ii = 0; ii < NUM_MISSILES; ii++)
                {
                    IceParticles ip = new IceParticles();
                    ip.Visible = false;
                    ip.Enabled = false;
                    m_iceParticles.Add(ip);
                }
            }
            if (m_dummyTargets.Count == 0)
            {
                // Six named scene actors act as decoys. At most five are ever used, which happens
                // when no enemy qualifies.
                m_dummyTargets.Add(Actor.GetNamed("YukiTarget1"));
                m_dummyTargets.Add(Actor.GetNamed("YukiTarget2"));
                m_dummyTargets.Add(Actor.GetNamed("YukiTarget3"));
                m_dummyTargets.Add(Actor.GetNamed("YukiTarget4"));
                m_dummyTargets.Add(Actor.GetNamed("YukiTarget5"));
                m_dummyTargets.Add(Actor.GetNamed("YukiTarget6"));
            }
            
            // Missiles start hidden and disabled. Target enables each one when it is fired.
            for (int ii = 0; ii < m_iceParticles.Count; ii++)
            {
                m_iceParticles[ii].Visible = false;
                m_iceParticles[ii].Enabled = false;
                World.Instance.Add(m_iceParticles[ii], "Units");
            }
            World.Instance.Add(m_fxSprite, "YukiSpell");
            m_fxSprite.Position = Instigator.Position;
            m_fxSprite.Size = new Vector2(15,15);
            m_fxSprite.PlayAnim(0, false);

            
            m_radiusActor.Position = Instigator.Position;
            World.Instance.Add(m_radiusActor, "TargetHighlights");
            World.Instance.Add(m_radiusProxy, "Flames");

            m_enemies.Clear();
            s_distSortedEnemies.Clear();

            World.Instance.SoundManager.PlayDialogue("Dia_WG_Laugh", this.Instigator);
            World.Instance.SoundManager.PlayInGameSound("Spell_YukiVortex", this.Instigator);

            World.Instance.Camera.Frame(Instigator.BoundingBox, SPELL_RADIUS);

            // Pairs every living opponent unit within SPELL_RADIUS with its distance, ready for
            // sorting.
            for (int ii = 0; ii < Instigator.GetOwner().Opponents.Count; ii++)
            {
                UnitOwner enemyOwner = Instigator.GetOwner().Opponents[ii];
                for (int tt = 0; tt < enemyOwner.AliveUnits.Count; tt++)
                {
                    float dist = (enemyOwner.AliveUnits[tt].Position - Instigator.Position).Length();
                    if (dist > SPELL_RADIUS)
                        continue;
                    
                    s_distSortedEnemies.Add(new DistanceUnitPair(dist, enemyOwner.AliveUnits[tt]));
                }
            }
            
            // The nearest-first order matters. Each accepted unit is frozen before farther ones
            // are tested, so SpellCanAttack can find a nearer frozen unit of the same owner
            // blocking the line to a farther one.
            s_distSortedEnemies.InsertionSort<TBS.ScriptCommands.DistanceUnitPair>((IComparer<DistanceUnitPair>)TBS.ScriptCommands.DistUnitComparer.Instance);
           for (int ii = 0; ii < s_distSortedEnemies.Count; ii++)
            {
                DistanceUnitPair du = s_distSortedEnemies.ElementAt(ii);

                    if (SpellCanAttack(du.m_unit))
                    {
                        du.m_unit.IsFrozen = true;
                        m_enemies.Add(du.m_unit);
                    }
            }
            // The gold-skull tracker is told at most once per cast, when any frozen unit has a
            // player owner.
            if (ScreenPlayLevel.InCampaignMode)
            {
                for (int ii = 0; ii < m_enemies.Count; ii++)
                {
                    Unit unit = m_enemies[ii] as Unit;
                    if (unit != null && unit.GetOwner() is UnitOwner_Player)
                    {
                        ((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).GoldSkullProgress.OnFrozenByYuki();
                        break;
                    }
                }
            }
           
            m_curEnemy = 0;
            // The first volley waits for the cast animation time.
            m_enemyTimer = CalcAnimTime();


            // Shuffles the decoys by swapping each slot, from the last down to the second, with a
            // randomly chosen index, so the decoys used vary between casts.
            for (int ii = m_dummyTargets.Count - 1; ii > 0; ii--)
            {
                int rnd = AngelXNA.Util.MathUtil.RandomInt(0, ii + 1);
                Actor temp = m_dummyTargets[ii];
                m_dummyTargets[ii] = m_dummyTargets[rnd];
                m_dummyTargets[rnd] = temp;
            }
            // Inserts decoys at random positions until the list is non-empty and a multiple of
            // NUM_MISSILES. For example, 7 frozen enemies get 3 decoys, making 10 entries and two
            // volleys; 0 enemies get 5 decoys and one volley.
            int dtCount = 0;
            while (m_enemies.Count <= 0 || (m_enemies.Count % NUM_MISSILES) != 0)
            {
                int randPos = AngelXNA.Util.MathUtil.RandomInt(0, m_enemies.Count);
                m_enemies.Insert(randPos, m_dummyTargets[dtCount++]);
            }
        }

        /// <summary>
        /// Sums the full Attack_Enter duration and 21 frames of Attack at that animation's FPS. At
        /// 30 FPS the second part is 0.7 s, and a missing animation adds nothing.
        /// </summary>
        private float CalcAnimTime()
        {
            float time = 0;
            SpriteAnimData animData = Instigator.SpriteObject.FindAnim("Attack_Enter");
            if (animData != null)
            {
                time += animData.GetDuration();
            }

            animData = Instigator.SpriteObject.FindAnim("Attack");
            if (animData != null)
            {
                time += 21.0f / animData.FPS;
            }
            return time;
        }

        protected override void Update(float dt)
        {
            base.Update(dt);
            // Acts only when the timer has run out and entries remain, and otherwise counts the
            // timer down. Once m_curEnemy passes the end, the timer keeps falling from
            // CASTTIME_END so IsComplete can finish.
            if (m_enemyTimer <= 0 && m_curEnemy >= 0 && m_curEnemy < m_enemies.Count)
            {
                if (m_bRecast)
                {
                    m_bRecast = false;
                    World.Instance.SoundManager.PlayDialogue("Dia_WG_Laugh", this.Instigator);
                    World.Instance.SoundManager.PlayInGameSound("Spell_YukiVortex", this.Instigator);

                    Instigator.AnimSM.GoToState("attack_rush");
                    m_fxSprite.PlayAnim(0, false);
                    m_enemyTimer = CalcAnimTime();
                }
                else
                {
                    // Each volley waits until every missile has landed and finished its explosion.
                    // Until then the timer stays expired and this check repeats every frame.
                    if (AllParticlesComplete())
                    {
                        Instigator.AnimSM.GoToState("attack_hit");

                        // Sends missile index last at entry ep, for up to five entries starting at
                        // m_curEnemy. Each starts from a fixed offset from the caster.
                        for (int ep = m_curEnemy, last = 0; ep < m_enemies.Count && last < NUM_MISSILES; ep++, last++)
                        {
                            m_iceParticles[last].Position = Instigator.Position + new Vector2(-0.74f, 14.84f);
                            m_iceParticles[last].Target(m_enemies[ep]);
                        }

                        m_curEnemy += NUM_MISSILES;

                        // With 10 entries, the first volley covers 0 to 4 and sets m_curEnemy to
                        // 5, so a recast follows after 1.5 s. The second covers 5 to 9, sets it to
                        // 10 and starts the 2 s end wait.
                        if (m_curEnemy >= m_enemies.Count)
                        {
                            m_enemyTimer = CASTTIME_END;
                        }
                        else
                        {
                            m_bRecast = true;
                            m_enemyTimer = CASTTIME_DELAY;
                        }
                    }
                }
            }
            else
            {
                m_enemyTimer -= dt;
            }
        }

        private bool AllParticlesComplete()
        {
            for (int particle = 0; particle < m_iceParticles.Count; particle++)
            {
                if (m_iceParticles[particle].IsComplete == false)
                {
                    return false;
                }
            }

            return true;
        }

        protected override void Exit()
        {
            // Takes out what Enter added and returns the caster to idle and the camera to its
            // stored zoom and offset. When the current page is a TerritoryMap, it also flags that
            // this spell ran this turn.
            World.Instance.Remove(m_radiusActor);
            World.Instance.Remove(m_radiusProxy);

            Instigator.ActionStop(ActionType);
            Instigator.AnimSM.GoToState("idle");
            m_enemies.Clear();

            World.Instance.Camera.ClearTargetPosition();
            AngelXNA.Infrastructure.World.Instance.Camera.ZoomLevel = m_oldCamZoom;
            AngelXNA.Infrastructure.World.Instance.Camera.ClearOffset();
            AngelXNA.Infrastructure.World.Instance.Camera.AddOffset(m_oldCamOffset);

            TerritoryMap tm = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            if (tm != null)
            {
                tm.TurnStatus |= TerritoryMap.TurnStatusFlags.WinterGoddessSpell;
            }

            for (int ii = 0; ii < m_iceParticles.Count; ii++)
            {
                World.Instance.Remove(m_iceParticles[ii]);
            }
            World.Instance.Remove(m_fxSprite);
            s_distSortedEnemies.Clear();
        }

        public override bool IsFailed()
        {
            return false;
        }

        /// <summary>
        /// Finishes only after the effect sprite stops and, once every volley has fired, the end
        /// timer has run out.
        /// </summary>
        public override bool IsComplete()
        {
            if (m_fxSprite.SpriteObject != null && m_fxSprite.SpriteObject.IsPlaying)
            {
                return false;
            }
            if (m_enemies.Count <= 0)
            {
                return m_enemyTimer <= 0;
            }
            return (m_curEnemy >= m_enemies.Count && m_enemyTimer <= 0);
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            Unit targetUnit = target as Unit;
            if (targetUnit == null)
            {
                return false;
            }
            return (targetUnit.IsDead() == false);
        }

        /// <summary>
        /// Preview numbers: 4 for the main target and 3 for units strictly within DAMAGE_RADIUS of
        /// it. It returns 0 and false for null arguments, units friendly to the caster or units out
        /// of range.
        /// </summary>
        public override bool CalcSplashDamage(Unit instigator, Unit mainTarget, Unit splashTarget, out int splashDmg)
        {
            splashDmg = 0;
            if (instigator == null || mainTarget == null || splashTarget == null || instigator.IsFriendly(splashTarget))
            {
                return false;
            }

            if (mainTarget == splashTarget)
            {
                splashDmg = TARGET_DAMAGE;
                return true;
            }

            float dist = (mainTarget.Position - splashTarget.Position).Length();
            if (dist < DAMAGE_RADIUS)
            {
                splashDmg = SPLASH_DAMAGE;
                return true;
            }

            return false;
        }

        public override bool CalcTargetDamage(Unit instigator, Unit target, out int targetDmg, out int instigatorDmg)
        {
            targetDmg = 0;
            instigatorDmg = 0;
            return false;
        }
        /// <summary>
        /// A unit qualifies when the attack collision test from the caster's collision point passes
        /// and the ray to the target's collision point meets no other frozen unit owned by the
        /// target's owner.
        /// </summary>
        public bool SpellCanAttack(Unit target)
        {
            Vector2 contactPt = Vector2.Zero;
            if (!Unit.TestAttackCollision(Instigator.Position + Instigator.CollisionOffset, Instigator, target, Instigator.GetArchetype().CanAttackThruCollision(), null, out contactPt))
            {
                return false;
            }

            // The callback reads this to skip the target's own fixture and to compare owners.
            s_rayCastTarget = target;

            return !RayCastClosestPoint(Instigator.Position + Instigator.CollisionOffset, target.Position + target.CollisionOffset, out contactPt);
        }

        /// <summary>
        /// Bitmask of the Character collision category, looked up from the map on every read.
        /// </summary>
        static int s_characterFlag { get { return (int)AngelXNA.Level.Map.Instance.CollisionCategory("Character"); } }

        /// <summary>
        /// The lock makes calls that lock the physics world take turns over it and over the static
        /// result fields. Results are zeroed first, so a ray that meets nothing returns
        /// Vector2.Zero and false. An exception from the ray cast is swallowed and leaves that
        /// zeroed result.
        /// </summary>
        public static bool RayCastClosestPoint(Vector2 start, Vector2 end, out Vector2 collisionPt)
        {
            lock (AngelXNA.Physics.World)
            {
                s_bRayCastCollisionPoint = Vector2.Zero;
                s_bRayCastCollisionNormal = Vector2.Zero;
                try
                {
                    AngelXNA.Physics.World.RayCast(RayCastCallbackClosest, start, end);
                }
                catch
                {
                }

                collisionPt = s_bRayCastCollisionPoint;
                return s_bRayCastCollisionNormal != Vector2.Zero;
            }
        }

        private static Vector2 s_bRayCastCollisionPoint;
        private static Vector2 s_bRayCastCollisionNormal;
        private static Fixture s_rayCastFixture;
        private static Unit s_rayCastTarget;
        private static List<DistanceUnitPair> s_distSortedEnemies= new List<DistanceUnitPair>(10);

        /// <summary>
        /// Returning -1 ignores a fixture and lets the ray continue, while returning the hit
        /// fraction clips the ray there, so the stored hit ends up as the nearest qualifying one.
        /// Only Character-category fixtures other than the target count, and only when their unit
        /// is frozen and shares the target's owner.
        /// </summary>
        private static float RayCastCallbackClosest(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            if (fixture == null || fraction > 1.0f)
            {
                return -1.0f;
            }
            if (((int)fixture.CollisionFilter.CollisionCategories & s_characterFlag) != 0 && s_rayCastTarget != fixture.UserData)
            {
                Unit fixtureUnit = fixture.UserData as Unit;
                if (fixtureUnit != null && fixtureUnit.GetOwner() == s_rayCastTarget.GetOwner() && fixtureUnit.IsFrozen)
                {
                    s_bRayCastCollisionPoint = point;
                    s_bRayCastCollisionNormal = normal;
                    s_rayCastFixture = fixture;

                    //we return the fraction to keep the ray tracing on track
                    return fraction;
                }
            }

            return -1.0f;
        }

        //Blizzard missiles
        private class IceParticles : ParticleActor
        {
            /// <summary>
            /// A separate sprite that travels with the emitter and plays the explosion. m_bComplete
            /// turns false when fired and true on arrival.
            /// </summary>
            private SpriteActor m_missile;
            private Actor m_target;
            private bool m_bComplete;

            /// <summary>
            /// Starts complete, so AllParticlesComplete lets the first volley fire. Emitter
            /// settings are copied from the scene actor named IceParticles, and that template is
            /// hidden and disabled. Without it, the emitter keeps base defaults.
            /// </summary>
            public IceParticles()
                : base()
            {
                m_bComplete = true;

                ParticleActor particle = Actor.GetNamed("IceParticles") as ParticleActor;
                if (particle != null)
                {
                    particle.Visible = false;
                    particle.Enabled = false;

                    this.Size = particle.Size;
                    this.Color = particle.Color;
                    this.ParticlesPerSecond = particle.ParticlesPerSecond;
                    this.SystemLifetime = particle.SystemLifetime;
                    this.ParticleLifetime = particle.ParticleLifetime;
                    this.Spread = particle.Spread;
                    this.EndScale = particle.EndScale;
                    this.EndColor = particle.EndColor;
                    this.Gravity = particle.Gravity;
                    this.MaxParticles = particle.MaxParticles;
                    this.MinSpeed = particle.MinSpeed;
                    this.MaxSpeed = particle.MaxSpeed;
                    this.BlendMode = particle.BlendMode;
                    this.InitialRotationSpread = particle.InitialRotationSpread;
                    this.AngularVelocity = particle.AngularVelocity;
                    this.AngularVelocitySpread = particle.AngularVelocitySpread;
                    this.InitialVelocity = particle.InitialVelocity;
                    this.EmitBoxRegion = particle.EmitBoxRegion;
                    this.SetSprite(particle.Sprite);
                }

                m_missile = new SpriteActor();
                m_missile.LoadASEFile("Anims\\EFX\\IceMissle.ase", true);
            }

            /// <summary>
            /// True only after arrival and once the missile's explosion animation has stopped.
            /// </summary>
            public bool IsComplete
            {
                get
                {
                    if (m_bComplete == false)
                    {
                        return false;
                    }

                    return m_missile.SpriteObject.IsPlaying == false;
                }
            }

            /// <summary>
            /// Aims the emitter and missile along the line to the target, then restarts the emitter
            /// with Reset. A target at the same position leaves both at rotation 0.
            /// </summary>
            public void Target(Actor target)
            {
                m_bComplete = false;
                this.Visible = true;
                this.Enabled = true;

                Vector2 dir = target.Position - this.Position;
                float dist = dir.Length();
                if (dist > 0)
                {
                    dir = dir / dist;
                    float radians = (float)System.Math.Atan2(dir.Y, dir.X);
                    this.Rotation = MathHelper.ToDegrees(-radians);
                    m_missile.Rotation = MathHelper.ToDegrees(radians);
                }
                else
                {
                    this.Rotation = 0;
                    m_missile.Rotation = 0;
                }

                m_missile.Position = Position + new Vector2(0, 0.001f);
                m_missile.PlayAnim(0, false);

                m_target = target;

                this.SystemLifetime = 0;
                Reset();
            }

            /// <summary>
            /// The missile sprite joins and leaves the world together with its emitter.
            /// </summary>
            public override void AddedToWorld()
            {
                base.AddedToWorld();
                World.Instance.Add(m_missile, "Units");
            }

            public override void RemovedFromWorld()
            {
                base.RemovedFromWorld();
                World.Instance.Remove(m_missile);
            }

            /// <summary>
            /// Moves toward the target at 100 units per second, about 1.67 units per frame at 60
            /// FPS. When a step would reach or pass the target, it is clamped to land exactly on
            /// it. On first arrival the missile binds a Unit target, plays Explode_1, shortens the
            /// system lifetime, plays a freeze or rock-hit sound and marks itself complete.
            /// </summary>
            public override void Update(Microsoft.Xna.Framework.GameTime aTime)
            {
                Vector2 dir = m_target.Position - this.Position;
                float dist = dir.Length();
                float delta = (float)aTime.ElapsedGameTime.TotalSeconds * 100;
                if (dist > 0)
                {
                    dir = dir / dist;

                }

                if (delta >= dist)
                {
                    delta = dist;
                    if (m_bComplete == false)
                    {
                        if (m_target is Unit)
                        {
                            UnitFX.AddEffect((Unit)m_target, new UnitFX_Bind((Unit)m_target));
                        }

                        m_missile.PlayAnim("Explode_1", false);
                        this.SystemLifetime = 0.01f;
                        if (m_target is Unit)
                        {
                            World.Instance.SoundManager.PlayInGameSound("Spell_Freeze", this);
                        }
                        else
                        {
                            World.Instance.SoundManager.PlayInGameSound("Spell_YukiHitRock", this);
                        }

                        m_bComplete = true;
                    }
                }
                Position += (dir * delta);
                m_missile.Position = Position + new Vector2(0, 0.001f);

                base.Update(aTime);
            }
        }

  
    }
}
