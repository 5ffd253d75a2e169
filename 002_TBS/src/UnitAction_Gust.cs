/*
 * Pushes a chosen target away from the caster: a unit, a skull, an item, or a building, which is
 * instead stripped of its owner. Enter computes the push direction and starts the god animation.
 * Update waits for that animation to reach "magic_rush", applies a one-off impulse, and then
 * applies a steady force for a short time. Exit puts the target's physics back and removes the
 * shared effect actors. IsComplete holds the action open until both animations end and the
 * target's body has nearly stopped or a timeout passes. The two sprite actors are static, so every
 * gust instance moves and reuses the same pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerPhysics;
using BodyType = FarseerPhysics.Dynamics.BodyType;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class UnitAction_Gust : UnitAction
    {
        /// <summary>
        /// Impulse applied once, on the trigger frame. For a unit it is scaled by the archetype's
        /// m_attackImpulseReduce. With a reduce of 1, a hostile unit in a wall gets 250 * 0.4 =
        /// 100.
        /// </summary>
        private const float INITIAL_FORCE = 250;
        /// <summary>
        /// Force applied on each later frame until m_curForceTime reaches APPLY_FORCE_TIME. At 60
        /// frames per second that is about 72 frames of push.
        /// </summary>
        private const float ONGOING_FORCE = 300;
        private static float APPLY_FORCE_TIME = 1.2f;
        private const float GOD_SPEED = 50;
        /// <summary>
        /// Seconds since the trigger frame. Update adds dt on every later frame, even after the
        /// push window closes, so IsComplete can also use it as the physics timeout clock.
        /// </summary>
        private float m_curForceTime;
        /// <summary>
        /// Upper bound in seconds of m_curForceTime that IsComplete waits for a still-moving body
        /// before it reports completion anyway.
        /// </summary>
        private const float WAIT_FOR_PHYSICS_TIMEOUT = 8;
        /// <summary>
        /// Created and loaded by the first constructor call and shared by every instance
        /// afterwards.
        /// </summary>
        public static SpriteActor s_fxActor;
        public static SpriteActor s_godActor;
        /// <summary>
        /// Scales both the impulse and the ongoing force when m_bTargetInWall is set.
        /// </summary>
        private static float WALL_MULT = 0.4f;

        /// <summary>
        /// Only one comparer object exists, so setting its source here also changes the source for
        /// any comparer handed out earlier.
        /// </summary>
        public override IComparer<ITargetable> GetTargetSortCompare(ITargetable t)
        {
            s_compare.m_source = t;
            return s_compare;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.ALL; } }

        public override float FrameDist { get { return 22; } }

        /// <summary>
        /// Unit-length direction from the caster to the target. It stays zero when the two
        /// positions coincide, because normalising is skipped at zero length.
        /// </summary>
        private Vector2 m_gustDir = Vector2.Zero;
        public UnitAction_Gust()
        {
            m_type = UnitAction.Types.GUST;
            m_name = Properties.AllResources.ACTION_GUST;
            m_desc = Properties.AllResources.DLG_SPELLINFO_GUST ;
            m_actionCost = 1;
            if (s_fxActor == null)
            {
                s_fxActor = new SpriteActor();
                s_fxActor.ContentSlot = 0;
                (s_fxActor).LoadASEFile("Anims/Units/Gust.ase", true);
            }
            if (s_godActor == null)
            {
                s_godActor = new SpriteActor(new AnimStateMachine());
                s_godActor.ContentSlot = 0;
                (s_godActor).LoadASEFile("Anims/Units/FallGod.ase", true);

                // Intro chains into rush on its own. Update treats the first frame in "magic_rush"
                // as the moment the gust hits, so the push waits for the intro to finish.
                AnimState state = new AnimState_PlayCustom("Gust_Intro");
                state.NextStateName = "magic_rush";
                s_godActor.AnimSM.AddState("magic_start", state);

                state = new AnimState_PlayCustom("Gust_Rush");
                s_godActor.AnimSM.AddState("magic_rush", state);
            }
        }

        /// <summary>
        /// Guards against a second impulse. It is reset on each Enter so that a reused instance can
        /// trigger again.
        /// </summary>
        private bool m_bTriggered = false;
        /// <summary>
        /// Only hostile units inside a wall get the weaker push. Friendly units in walls are pushed
        /// at full strength.
        /// </summary>
        private bool m_bTargetInWall = false;
        protected override void Enter()
        {
            m_bTriggered = false;
            m_bTargetInWall = false;
            // With no target, Enter returns before the action count, animations or darkening
            // change.
            if (TargetUnit == null && TargetSkull == null && TargetBuilding == null && TargetItem == null)
                return;

            m_curForceTime = 0;
            // A dead unit is swapped for its skull. The next check requires a living unit, so
            // control then falls to the skull branch.
            if (TargetUnit != null && TargetUnit.IsDead() && TargetSkull == null)
                TargetSkull = Skull.Find(TargetUnit);
            if( TargetUnit != null && !TargetUnit.IsDead())
            {
                m_bTargetInWall = TargetUnit.IsInWall && !Instigator.IsFriendly(TargetUnit);
                m_gustDir = TargetUnit.Position - Instigator.Position;

                // A unit that is mid-avoidance is aimed at from its avoidance start point rather
                // than its current position.
                if (TargetUnit.GetMode() == Unit.Modes.AVOIDING_UNIT)
                    m_gustDir = TargetUnit.AvoidStartPos - Instigator.Position;

                // Example: an offset of (30, 40) has length 50 and becomes (0.6, 0.8).
                float m_magGustDir = m_gustDir.Length();
                if (m_magGustDir > 0)
                    m_gustDir /= m_magGustDir;
            }
            else if (TargetSkull != null)
            {
                m_gustDir = TargetSkull.Position - Instigator.Position;
                float m_magGustDir = m_gustDir.Length();
                if (m_magGustDir > 0)
                    m_gustDir /= m_magGustDir;
            }
            else if (TargetBuilding != null)
            {
                m_gustDir = TargetBuilding.GetHauntPosition() - Instigator.Position;
                float m_magGustDir = m_gustDir.Length();
                if (m_magGustDir > 0)
                    m_gustDir /= m_magGustDir;
            }
            else if (TargetItem != null)
            {
                m_gustDir = TargetItem.Position - Instigator.Position;
                float m_magGustDir = m_gustDir.Length();
                if (m_magGustDir > 0)
                    m_gustDir /= m_magGustDir;
            }

            Instigator.ActionCount += 1;
            Instigator.PlayAnim("Magic", false);

            // Places the god 10 units behind the caster along the gust. A caster at (100, 100)
            // pushing along (1, 0) puts the god at (90, 100).
            s_godActor.Position = Instigator.Position - m_gustDir * 10;
            // Copies only the sign of the caster's width, so the god faces the same way while
            // keeping its own size.
            s_godActor.Size = new Vector2(Instigator.Size.X < 0 ? -Math.Abs(s_godActor.Size.X) : Math.Abs(s_godActor.Size.X), s_godActor.Size.Y);
            s_godActor.AnimSM.GoToState("magic_start");

            World.Instance.Add(s_godActor, "Flames");
            // Paired with RestoreAllBrightness in Exit.
            Unit.DarkenEnvironment();
        }

        /// <summary>
        /// Pause and Unpause only toggle the shared actors. Update still decides what the action
        /// does.
        /// </summary>
        public override void Pause()
        {
            s_fxActor.Enabled = false;
            s_godActor.Enabled = false;
        }

        public override void Unpause()
        {
            s_fxActor.Enabled = true;
            s_godActor.Enabled = true;
        }

        /// <summary>
        /// Copy of the building's flame actors. Exit uses it to remove the flames that Update added
        /// to the world.
        /// </summary>
        private List<Actor> m_buildingFlames;
        protected override void Update(float dt)
        {
            bool starting = false;
            // Fires on the first Update after the god enters "magic_rush". The starting flag keeps
            // the ongoing-force block from also running on that same frame.
            if (s_godActor.AnimSM.IsInState("magic_rush") && !m_bTriggered)
            {
                m_bTriggered = true;
                starting = true;
                if (TargetUnit!=null && !TargetUnit.IsDead())
                {
                    // In an async game a remote unit's body type is left unchanged.
                    if (!ScreenPlayLevel.IsAsyncGame || !TargetUnit.IsRemote)
                        TargetUnit.Body.BodyType = BodyType.Dynamic;
                    float gustForce = INITIAL_FORCE * TargetUnit.GetArchetype().m_attackImpulseReduce;
                    if (m_bTargetInWall)
                        gustForce *= WALL_MULT;

                    // Zero friction lets the unit slide. Exit sets friction back to 0.2 unless the
                    // unit is falling.
                    for (int i = 0; i < TargetUnit.Body.FixtureList.Count; i++)
                        TargetUnit.Body.FixtureList[i].Friction = 0;

                    // A unit of the caster's own owner has its movement committed. Any other unit
                    // takes a zero-amount Damage call from the caster.
                    if (TargetUnit.GetOwner() == Instigator.GetOwner())
                        TargetUnit.CommitMovement();
                    else
                        TargetUnit.Damage(0, Instigator);
                    // A pushed unit is pulled out of any building it haunts or occupies, and its
                    // animation returns to the default state.
                    if (TargetUnit.HauntingBuilding != null)
                    {
                        TargetUnit.HauntingBuilding.CancelHaunting();
                        TargetUnit.ClearBuilding();
                        TargetUnit.ActionStop(Types.HAUNT);
                        if (TargetUnit.AnimSM != null)
                            TargetUnit.AnimSM.GoToState( TargetUnit.AnimSM.GetDefaultState().Name);
                    }
                    else if (TargetUnit.InsideBuilding != null)
                        TargetUnit.ClearBuilding();
                    /// if unit is in spirit wall, need to turn off collisions and put it back at the end!
                    if (TargetUnit.GetOwner() != null)
                        TargetUnit.GetOwner().SpiritWallMgr.DeactivatePhysics();

                    TargetUnit.AddImpulse(gustForce * m_gustDir);
                    s_fxActor.Position = TargetUnit.Position;
                }
                else if (TargetSkull != null)
                {
                    TargetSkull.AddImpulse(INITIAL_FORCE * m_gustDir);
                    s_fxActor.Position = TargetSkull.Position;
                }
                else if (TargetItem != null)
                {
                    TargetItem.AddImpulse(INITIAL_FORCE * m_gustDir);
                    s_fxActor.Position = TargetItem.Position;
                }
                else if (TargetBuilding != null)
                {
                    // OwningTeam equal to Max marks an unowned building. Such a building only gets
                    // the wind effect.
                    if (TargetBuilding.OwningTeam != UnitArchetype.TeamColor.Max)
                    {
                        if (m_buildingFlames == null)
                            m_buildingFlames = new List<Actor>();
                        m_buildingFlames.Clear();
                        // The flame list is copied before OnLost runs, so later steps work from
                        // the flames the building had when it was hit.
                        m_buildingFlames.AddRange(TargetBuilding.FlameActors);

                        // Counted before OnLost so the count reflects the building's state at the
                        // moment of the hit.
                        int killing = GetNumMonks();

                        TargetBuilding.OnLost();
                        /// STATS
                        if (Instigator != null && Instigator.GetOwner() != null && Instigator.GetOwner().StatManager != null)
                        {
                            // Adds one "Kills" stat to the caster's owner for each unit
                            // GetNumMonks counted.
                            for (int i = 0; i < killing; i++)
                                Instigator.GetOwner().StatManager.Add("Kills");
                        }

                        if (m_buildingFlames != null)
                        {
                            for (int i = 0; i < m_buildingFlames.Count; i++)
                            {
                                // Each flame is added to the "Units" layer, then over 1.2 s it
                                // drifts 20 units along the gust and fades to fully transparent.
                                World.Instance.Add(m_buildingFlames[i], "Units");
                                m_buildingFlames[i].MoveTo(m_buildingFlames[i].Position + 20 * m_gustDir, 1.2f);
                                m_buildingFlames[i].ChangeColorTo(new Color(0, 0, 0, 0), 1.2f);
                            }
                        }
                        // Resets the building's tint to white with multiply blending, and its
                        // animation to the default state.
                        TargetBuilding.TintColorBlendMode(Color.White, SpritePart.ColorBlendMode.Multiply);
                        if (TargetBuilding.AnimSM != null)
                        {
                            AnimState s = TargetBuilding.AnimSM.GetDefaultState();
                            if (s != null)
                                (TargetBuilding).AnimSM.GoToState(s.Name);
                        }
                    }

                    s_fxActor.Position = TargetBuilding.Position;
                }
                s_fxActor.AnimTimeScale = Instigator.AnimTimeScale;
                s_fxActor.PlayAnim("Wind FX", false);

                // The wind sprite starts at the caster and is turned to face the gust. atan2 gives
                // radians, so a direction of (0, 1) becomes 90 degrees.
                s_fxActor.Position = Instigator.Position;
                s_fxActor.Rotation = MathHelper.ToDegrees((float)Math.Atan2((double)m_gustDir.Y, (double)m_gustDir.X));
                World.Instance.Add((s_fxActor), "Flames");
            }
            // Runs on every frame after the trigger frame. Buildings get no ongoing force.
            if (m_bTriggered && !starting)
            {
                if (TargetUnit != null)
                {
                    m_curForceTime += dt;
                    if (m_curForceTime < APPLY_FORCE_TIME)
                    {
                        float gustForce = ONGOING_FORCE * TargetUnit.GetArchetype().m_attackImpulseReduce;
                        if (m_bTargetInWall)
                            gustForce *= WALL_MULT;
                        TargetUnit.ApplyForce(m_gustDir * gustForce);
                        // Keeps the unit's terrain type current while the force moves it.
                        TargetUnit.RefreshTerrainType();
                    }
                }
                else if( TargetSkull!=null )
                {
                    m_curForceTime += dt;
                    if (m_curForceTime < APPLY_FORCE_TIME)
                        TargetSkull.ApplyForce(m_gustDir * ONGOING_FORCE);
                }
                else if (TargetItem != null)
                {
                    m_curForceTime += dt;
                    if (m_curForceTime < APPLY_FORCE_TIME)
                        TargetItem.ApplyForce(m_gustDir * ONGOING_FORCE);
                }

            }

            // Keeps the camera framing the action on every update, both before and after the
            // trigger.
            FrameCamera(20);
        }

        /// <summary>
        /// Restores lighting, ends the caster's action and takes both shared actors out of the
        /// world before putting the target back.
        /// </summary>
        protected override void Exit()
        {
            Unit.RestoreAllBrightness();
            Instigator.ActionStop(ActionType);
            World.Instance.Remove(s_fxActor);
            World.Instance.Remove(s_godActor);

            if (TargetUnit != null)
            {
                // A falling unit keeps the dynamic body and zero friction set in Update.
                if (TargetUnit.GetMode() != Unit.Modes.FALLING)
                {
                    if (TargetUnit.Body != null)
                    {
                        for (int i = 0; i < TargetUnit.Body.FixtureList.Count; i++)
                            TargetUnit.Body.FixtureList[i].Friction = .2f;
                        TargetUnit.Body.BodyType = BodyType.Static;
                    }
                }
                // Records where the push left the unit as its new movement start point.
                TargetUnit.StartMovePosition = TargetUnit.Position;

                if (TargetUnit.GetOwner() != null)
                    TargetUnit.GetOwner().SpiritWallMgr.ForceUpdatePhysics();

                TargetUnit.ResetDynamics();
            }
            else if (TargetSkull != null)
            {
                TargetSkull.ResetDynamics();
            }
            else if (TargetItem != null)
            {
                TargetItem.ResetDynamics();
            }
            /// remember to remove the flames we added!
            else if (TargetBuilding != null)
            {
                // Removes the flames Update added, then drops the list so the next gust starts
                // fresh.
                if (m_buildingFlames != null)
                {
                    for (int i = 0; i < m_buildingFlames.Count; i++)
                        World.Instance.Remove(m_buildingFlames[i]);
                }
                m_buildingFlames = null;
            }
        }

        /// <summary>
        /// Counts the building owner's living units whose Shrine is this building. It returns 0 for
        /// an unowned building or a team slot with no player.
        /// </summary>
        private int GetNumMonks()
        {
            if (TargetBuilding == null || TargetBuilding.OwningTeam == UnitArchetype.TeamColor.Max ||
                UnitOwner.Players[(int)TargetBuilding.OwningTeam] == null)
                return 0;

            int killing = 0;
            UnitOwner gameplay = UnitOwner.Players[(int)TargetBuilding.OwningTeam];

            // this seems like a hack but I can't find any other way to guarantee deterministic count
            // between server/clients
            for (int i = 0; i < gameplay.AliveUnits.Count; i++)
            {
                if (gameplay.AliveUnits[i] != null && gameplay.AliveUnits[i].Shrine == TargetBuilding)
                    killing++;
            }

            return killing;
        }

        public override bool IsFailed() { return false; }
        public override bool IsComplete()
        {
            // Not finished while the wind sprite is playing or the god is still in either gust
            // state.
            if (s_fxActor.SpriteObject.IsPlaying || s_godActor.AnimSM.IsInState("magic_start") || s_godActor.AnimSM.IsInState("magic_rush"))
                return false;

            // wait for physics system to determine we're done!
            FarseerPhysics.Dynamics.Body b = null;
            if (TargetUnit != null)
            {
                b = TargetUnit.Body;
                // For an online remote owner with no net knockback, the action completes at once.
                if (TargetUnit.GetOwner() != null && TargetUnit.GetOwner().IsOnlineRemote)
                {
                    if (TargetUnit.GetNetMoveKnockback() <= 0)
                        return true; // since it might not have been "launched" in the forward sim, ignore it
                }

                // In an async game the action waits while the remote unit is still moving.
                if (ScreenPlayLevel.IsAsyncGame && TargetUnit.IsRemoteMoving())
                    return false;
            }
            else if (TargetSkull != null)
                b = TargetSkull.Body;
            else if (TargetItem != null)
                b = TargetItem.Body;

            if (b != null)
            {
                // An awake dynamic body counts as settled below speed 1. A faster body ends the
                // action only after m_curForceTime passes 8 s. A static or sleeping body, or no
                // body at all, counts as finished.
                if (!b.IsStatic && b.Awake)
                {
                    if (b.LinearVelocity.Length() < 1)
                        return true;
                    else
                        return m_curForceTime > WAIT_FOR_PHYSICS_TIMEOUT;
                }
                else
                    return true;
            }

            return true;
        }

        /// <summary>
        /// A target is valid when it accepts a gust from this caster and the gust collision test
        /// from the caster's collision point passes.
        /// </summary>
        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            if( instigator == null || target == null)
                return false;
            if (!target.IsPossibleTarget(Types.GUST, instigator))
                return false;
            return Unit.TestGustCollision(instigator.Position + instigator.CollisionOffset, instigator, target);
        }

        public override bool NeedsGleam { get { return true; } }

        public override bool CollisionValid(Unit instigator, ITargetable target)
        {
            return Unit.TestGustCollision(instigator.Position + instigator.CollisionOffset, instigator, target);
        }

        private static TargetGustSortCompare s_compare = new TargetGustSortCompare();
        /// <summary>
        /// Sort order: when both are units, enemies of the source come before its friendlies. Units
        /// come before anything else, and buildings come before skulls and items. Remaining ties go
        /// to the nearer target by squared distance. When both are units, m_source is cast to Unit.
        /// </summary>
        protected class TargetGustSortCompare : IComparer<ITargetable>
        {
            public ITargetable m_source;
            public TargetGustSortCompare() {}

            public int Compare(ITargetable t1, ITargetable t2)
            {
                // Two nulls compare equal. A single null is handled by the type checks, but it
                // reaches GetPos if neither side is a unit or a building.
                if (t1 == null && t2 == null)
                    return 0;

                Unit unit1 = t1 as Unit;
                Unit unit2 = t2 as Unit;
                if (unit1 != null && unit2 != null)
                {
                    bool areFriendlies1 = ((Unit)m_source).IsFriendly(unit1);
                    bool areFriendlies2 = ((Unit)m_source).IsFriendly(unit2);
                    if (!areFriendlies1)
                    {
                        if (areFriendlies2)
                            return -1;
                    }
                    if (areFriendlies1 && !areFriendlies2)
                        return 1;

                }
                if (unit1 != null && unit2 == null) return -1;
                if (unit1 == null && unit2 != null) return 1;

                Building building1 = t1 as Building;
                Building building2 = t2 as Building;
                if (building1 != null && building2 == null) return -1;
                if (building1 == null && building2 != null) return 1;

                float dist1 = ((m_source.GetPos()) - t1.GetPos()).LengthSquared();
                float dist2 = ((m_source.GetPos()) - t2.GetPos()).LengthSquared();
                if (dist1 < dist2)
                    return -1;
                else if (dist1 > dist2)
                    return 1;
                else
                    return 0;
            }
        }
    }
}
