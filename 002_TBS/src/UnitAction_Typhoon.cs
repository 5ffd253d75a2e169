/*
 * Implements a rice-costing wind spell that pushes enemy units away from the caster along the line
 * through the target. Enter computes a unit direction from caster to target and collects opposing
 * units in front of the caster whose widened collision ellipse crosses a segment DIST long in that
 * direction. It also turns off spirit wall physics and starts a shared god sprite's three-state
 * animation. Update applies impulses and damage once, when the god sprite reaches its loop state,
 * and drifts that sprite along the direction. IsComplete waits for the animations, for pushed
 * units to settle and for a minimum time. Exit restores bodies, brightness and spirit walls, and
 * awards an achievement for three or more fall deaths counted during the spell.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Level;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using AngelXNA.Messaging;
using TBS.Properties;
using FarseerPhysics.Dynamics;
using TBS.ScriptCommands;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    // "UnitAction_Typhoon" is known as Brute's Gust of Wind.  It shoves enemies away along the line
    //    from the caster through the target.

    public class UnitAction_Typhoon : UnitActionDamaging, IMessageListener
    {
        public const int RICE_COST = 100;

        /// <summary>
        /// WIDTH is added to the collision ellipse's half-size on each axis for hit tests; DIST is
        /// the length of the hit segment from the caster.
        /// </summary>
        public const float WIDTH = 7f;
        public const float DIST = 20f;

        private const int TARGET_DAMAGE = 2;
        private const int SPLASH_DAMAGE = 2;
        const float FORCE = 500;
        /// <summary>
        /// GOD_SPEED is the god sprite's drift in world units per second during magic_rush.
        /// WAIT_FOR_PHYSICS_TIMEOUT is the minimum number of seconds after Enter before IsComplete
        /// may return true.
        /// </summary>
        const float GOD_SPEED = 50F;
        const float WAIT_FOR_PHYSICS_TIMEOUT = 4.3F;

        /// <summary>
        /// Shared by all instances and built once with its own state machine; its states set the
        /// timing of the whole spell.
        /// </summary>
        public static SpriteActor s_godActor;
        /// <summary>
        /// Units chosen in Enter to be pushed; Update, IsComplete and Exit all walk this list, and
        /// it is cleared at both the start and the end of the spell.
        /// </summary>
        List<Unit> m_enemies = new List<Unit>(10);
        Vector2 m_dir;
        /// <summary>
        /// Makes the push and damage happen only once, though the god sprite stays in magic_rush
        /// for many frames.
        /// </summary>
        bool m_bTriggered;
        float m_forceTime;

        /// <summary>
        /// Incremented for each DeathByFalling message received between Enter and Exit.
        /// </summary>
        int m_numFalls;

        public override Targets TargetType
        {
            get { return Targets.ENEMIES_ALIVE; }
        }

        public override float FrameDist
        {
            get { return DIST + 5F; }
        }

        public List<Unit> Enemies
        {
            get { return m_enemies; }
        }

        public UnitAction_Typhoon()
        {
            m_type = Types.TYPHOON;
            m_name = AllResources.ACTION_TYPHOON;
            m_desc = AllResources.DLG_SPELLINFO_TYPHOON;
            m_actionCost = 1;
            m_riceCost = RICE_COST;

            if (s_godActor == null)
            {
                s_godActor = new SpriteActor(new AnimStateMachine());
                s_godActor.ContentSlot = AngelXNA.Infrastructure.ContentSlotCategories.CATEGORY_ANIMATIONS;
                s_godActor.LoadASEFile("Anims/Units/FallGod.ase", true);

                // Add custom animation for "Typhoon".  Uses custom animation states and transitions.
                // Allows the spell effect to seamlessly loop.

                AnimState state;
                // The intro leads into the loop and the loop into the exit state; magic_stop names
                // no next state, so the chain ends there.
                state = new AnimState_PlayCustom("Typhoon_Intro");
                state.NextStateName = "magic_rush";
                s_godActor.AnimSM.AddState("magic_start", state);

                state = new AnimState_PlayCustom("Typhoon_Loop");
                state.NextStateName = "magic_stop";
                s_godActor.AnimSM.AddState("magic_rush", state);

                state = new AnimState_PlayCustom("Typhoon_Exit");
                s_godActor.AnimSM.AddState("magic_stop", state);
            }
        }

        // Start "Gust of Wind"

        protected override void Enter()
        {
            m_numFalls = 0;
            m_forceTime = 0;

            // The subscription lasts until Exit, so ReceiveMessage counts only falls reported
            // during the spell.
            Switchboard.Instance.Subscribe(Messages.DeathByFalling.Name, this);
            if (ScreenPlayLevel.InCampaignMode)
                ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.OnUnitAttack(Instigator, TargetUnit);
            m_enemies.Clear();
            m_bTriggered = false;

            Vector2 pos1 = Instigator.Position + Instigator.CollisionOffset;
            Vector2 pos2 = TargetUnit.Position + TargetUnit.CollisionOffset;

            // A target that is avoiding another unit is aimed at from where its avoidance started.
            
            if ( TargetUnit.GetMode() == Unit.Modes.AVOIDING_UNIT )
                pos2 = TargetUnit.AvoidStartPos + TargetUnit.CollisionOffset;
            
            // m_dir becomes a unit vector; if both points coincide it stays zero and the segment
            // collapses to a point. Example: caster at (0,0) and target at (3,4) give len 5, m_dir
            // (0.6,0.8) and pos2 (12,16).
            m_dir = pos2 - pos1;
            float len = m_dir.Length();
            if (len > 0)
                m_dir /= len;
            pos2 = pos1 + m_dir * DIST;

            // Spirit wall physics stays off for the spell and is forced back on at the end of
            // Exit.
            foreach(UnitOwner player in UnitOwner.Players) {
                if(player != null){
                    player.SpiritWallMgr.DeactivatePhysics();
                }
            }

            for (int p = 0; p < Instigator.GetOwner().Opponents.Count; p++)
            {
                for (int i = 0; i < Instigator.GetOwner().Opponents[p].AliveUnits.Count; i++)
                {
                    Unit u = Instigator.GetOwner().Opponents[p].AliveUnits[i];

                    // "Gust of Wind" cannnot attack friendlies.
                    if (Instigator.GetOwner().DynamicAllies.Contains(u.GetOwner()) || !u.IsPossibleTarget(ActionType, Instigator))
                        continue;

                    // Each half-axis is the unit's collision half-size plus WIDTH, so a unit
                    // counts as hit if the segment passes within about WIDTH of its collision
                    // ellipse.
                    BoundingEllipse be = new BoundingEllipse((u.Position + u.CollisionOffset), Unit.COLLISION_ELLIPSE_SIZE.X * 0.5f + WIDTH, Unit.COLLISION_ELLIPSE_SIZE.Y * 0.5f + WIDTH);
                    Vector2 ip1, ip2;
                    if (be.LineIntersect(pos1, pos2, out ip1, out ip2))
                    {
                        // See if unit is in front or behind the spell's shockwave.
                        Vector2 d = (u.Position + u.CollisionOffset) - pos1;
                        MathUtil.NormalizeSafe(ref d);
                        // A dot product of zero or more keeps units level with or ahead of the
                        // caster; units behind it are skipped even when their ellipse touches the
                        // segment's start.
                        if (Vector2.Dot(d, m_dir) >= 0)
                        {
                            u.LastAttackedByUnit = Instigator;
                            m_enemies.Add(u);
                        }
                    }
                }
            }

            Instigator.ActionCount++;
            Instigator.PlayAnim("Magic", false);

            // The god sprite starts 10 units behind the caster, and the sign of its width flips it
            // to face the target's side.
            s_godActor.Position = Instigator.Position - m_dir * 10;
            s_godActor.Size = new Vector2(Instigator.Position.X < TargetUnit.Position.X ? -Math.Abs(s_godActor.Size.X) : Math.Abs(s_godActor.Size.X), s_godActor.Size.Y);

            s_godActor.AnimSM.GoToState("magic_start");

            World.Instance.Add(s_godActor, WorldLayers.FLAMES);

            // Paired with RestoreAllBrightness in Exit.
            Unit.DarkenEnvironment();
        }

        // Pause animations that were started from "Gust of Wind"

        public override void Pause()
        {
            // Pause and Unpause toggle both shared effect sprites, so their animations halt and
            // resume together.
            UnitAction_Gust.s_fxActor.Enabled = false;
            s_godActor.Enabled = false;
        }

        // Resume paused animations from "Gust of Wind".

        public override void Unpause()
        {
            UnitAction_Gust.s_fxActor.Enabled = true;
            s_godActor.Enabled = true;
        }

        protected override void Update(float dt)
        {
            m_forceTime += dt;
            // All push and damage work waits until the god sprite's intro has finished and it has
            // entered magic_rush.
            if (s_godActor.AnimSM.IsInState("magic_rush"))
            {
                if (!m_bTriggered)
                {
                    m_bTriggered = true;
                    int numKills = 0;
                    for (int i = 0; i < m_enemies.Count; i++)
                    {
                        Unit u = m_enemies[i];
                        // A unit that is haunting or inside a building is first detached from it,
                        // so the impulse can move it.
                        if (u.HauntingBuilding != null)
                        {
                            u.HauntingBuilding.CancelHaunting();
                            u.ClearBuilding();
                            u.ActionStop(Types.HAUNT);
                            u.AnimSM.GoToState(u.AnimSM.GetDefaultState().Name);
                        }
                        else if (u.InsideBuilding != null)
                            u.ClearBuilding();

                        if (u.Body != null)
                        {
                            // Outside async games the body is always made dynamic; in async games
                            // only when the target unit is not remote.
                            if (!ScreenPlayLevel.IsAsyncGame || !TargetUnit.IsRemote)
                                u.Body.BodyType = BodyType.Dynamic;
                        }

                        // The impulse is FORCE times the archetype's reduction factor; for
                        // example, a factor of 0.5 gives 250 along m_dir.
                        u.AddImpulse(m_dir * (FORCE * u.GetArchetype().m_attackImpulseReduce));
                        
                        // The main target takes TARGET_DAMAGE and the others SPLASH_DAMAGE, the
                        // same values CalcSplashDamage predicts before any shield bonus.
                        if (u == TargetUnit)
                            u.Damage(TARGET_DAMAGE, Instigator);
                        else
                            u.Damage(SPLASH_DAMAGE, Instigator);
                        
                        if (u.IsDead())
                        {
                            numKills++;
                            // Killing a Shogun also adds a GENERAL_KILLS stat; every kill also
                            // adds one KILLS in the loop below.
                            if (u.GetArchetype() is UnitArchetype_Shogun)
                                Instigator.GetOwner().StatManager.Add(StatManager.GENERAL_KILLS);
                        }
                        else
                            u.AnimSM.GoToState("hit");
                    }

                    if (Instigator != null && Instigator.GetOwner() != null && Instigator.GetOwner().StatManager != null)
                    {
                        for (int i = 0; i < numKills; i++)
                            Instigator.GetOwner().StatManager.Add(StatManager.KILLS);
                    }

                    UnitAction_Gust.s_fxActor.AnimTimeScale = Instigator.AnimTimeScale;
                    UnitAction_Gust.s_fxActor.PlayAnim("Wind FX", false);
                    UnitAction_Gust.s_fxActor.Position = Instigator.Position;
                    // Turns the wind effect toward m_dir in degrees; for m_dir (0.6,0.8) that is
                    // about 53.13.
                    UnitAction_Gust.s_fxActor.Rotation = MathHelper.ToDegrees((float)Math.Atan2(m_dir.Y, m_dir.X));
                    World.Instance.Add(UnitAction_Gust.s_fxActor, WorldLayers.FLAMES);
                }
            // Runs on every frame in magic_rush, not only on the trigger frame, so the god sprite
            // keeps drifting.
            s_godActor.Position += m_dir * (GOD_SPEED * dt);
            }
        }

        protected override void Exit()
        {
            Unit.RestoreAllBrightness();
            Switchboard.Instance.Unsubscribe(Messages.DeathByFalling.Name, this);

            Instigator.ActionStop(ActionType);
            World.Instance.Remove(UnitAction_Gust.s_fxActor);
            World.Instance.Remove(s_godActor);

            for (int i = 0; i < m_enemies.Count; i++)
            {
                if (m_enemies[i].Body != null)
                {
                    // Enable the physics body for all affected enemy units.

                    m_enemies[i].Body.Enabled = true;

                    // Restore affected enemy unit's physics body to its original type.
                    if (m_enemies[i].GetMode() != Unit.Modes.FALLING)
                        m_enemies[i].Body.BodyType = BodyType.Static;
                }

                // Restore rendering flags and settings for the affected enemy unit.
                m_enemies[i].ResetDynamics();
            }

            // m_numFalls counts every DeathByFalling message received while subscribed, so three
            // or more award the ledge achievement to a player-owned caster.
            if (m_numFalls >= 3 && Instigator.GetOwner() is UnitOwner_Player)
                AchievementManager.Instance.AwardAchievement(AchievementType.LEDGE_X_WITH_TYPHOON, Instigator.GetOwner().TBSPlayer);

            m_enemies.Clear();
            foreach (var player in UnitOwner.Players) {
                if(player != null){
                    player.SpiritWallMgr.ForceUpdatePhysics();
                }
            }
        }

        public override bool IsFailed()
        {
            return false;
        }

        public override bool IsComplete()
        {
            // Completion first waits for the wind effect and for every god-sprite state to finish.
            if (UnitAction_Gust.s_fxActor.SpriteObject.IsPlaying ||
                s_godActor.AnimSM.IsInState("magic_start") ||
                s_godActor.AnimSM.IsInState("magic_rush") ||
                s_godActor.AnimSM.IsInState("magic_stop"))
                return false;

            bool moving = false;
            for (int i = 0; i < m_enemies.Count; i++)
            {
                Unit u = m_enemies[i];
                if (u != null)
                {
                    if (u.Body != null && ! u.Body.IsStatic && u.Body.Awake)
                    {
                        // A speed above 1 counts as still moving.
                        if (u.Body.LinearVelocity.Length() > 1f)
                        {
                            //if net game && unit is remoteOwned, we don't care if remote unit is moving,
                            //only if their anim sm has been knocked to 'hit'
                            //because movement will not be same b/w network units
                            
                            if(u.GetOwner() != null && 
                               u.GetOwner().IsOnlineRemote &&
                               u.GetNetMoveKnockback() <= 0 )
                                continue;
                            
                            moving = true;
                            break;
                        }
                    }
                    if (ScreenPlayLevel.IsAsyncGame && u.IsRemoteMoving())
                    {
                        moving = true;
                        break;
                    }
                }
            }

            // Even when nothing moves, completion is held until more than WAIT_FOR_PHYSICS_TIMEOUT
            // seconds have passed since Enter.
            if (moving || m_forceTime <= WAIT_FOR_PHYSICS_TIMEOUT)
                return false;

            // Wait for Shogun's general-revealing death animation to finish.
            for (int i = 0; i < m_enemies.Count; i++)
            {
                if (m_enemies[i].GetArchetype() is UnitArchetype_Shogun &&
                    ((UnitAnimSM)m_enemies[i].AnimSM).IsGeneralDeathAnim() && m_enemies[i].SpriteObject.IsPlaying)
                    return false;
            }

            return true;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            if (instigator == null || target == null)
                return false;
            return target.IsPossibleTarget(UnitAction.Types.TYPHOON, instigator);
        }

        public override bool NeedsGleam
        {
            get { return true; }
        }

        public override bool CalcSplashDamage(Unit instigator, Unit mainTarget, Unit splashTarget, out int splashDmg)
        {
            splashDmg = 0;

            // Friendly or missing units get no splash. Otherwise the same segment and ellipse test
            // as Enter is used, but aimed at the target's current position with no avoidance
            // adjustment.
            if (instigator == null || mainTarget == null || splashTarget == null || instigator.IsFriendly(splashTarget))
                return false;

            Vector2 pos1 = instigator.Position + instigator.CollisionOffset;
            Vector2 pos2 = mainTarget.Position + mainTarget.CollisionOffset;
            Vector2 dir = pos2 - pos1;
            float len = dir.Length();
            if (len > 0)
                dir /= len;
            pos2 = pos1 + dir * DIST;
            Vector2 ip1, ip2;
            BoundingEllipse be = new BoundingEllipse((splashTarget.Position + splashTarget.CollisionOffset), Unit.COLLISION_ELLIPSE_SIZE.X * 0.5f + WIDTH, Unit.COLLISION_ELLIPSE_SIZE.Y * 0.5f + WIDTH);
            if (be.LineIntersect(pos1, pos2, out ip1, out ip2))
            { 
                if (splashTarget != mainTarget)
                {
                    // If splashed unit is behind the caster skip calculating Splash dmg.
                    Vector2 d = (splashTarget.Position + splashTarget.CollisionOffset) - pos1;
                    MathUtil.NormalizeSafe(ref d);
                    if (Vector2.Dot(d, dir) < 0)
                        return false;
                }
                if (splashTarget == mainTarget)
                    splashDmg = TARGET_DAMAGE;
                else
                    splashDmg = SPLASH_DAMAGE;

                // A unit with LightningShield FX is predicted to take 2 more; for example, a
                // splash unit with it reports 4.
                if (UnitFX.HasFX(UnitFX.FXType.LightningShield, splashTarget))
                    splashDmg += 2;

                return true;
            }
            return false;
        }

        public override bool CalcTargetDamage(Unit instigator, Unit target, out int targetDmg, out int instigatorDmg)
        {
            targetDmg = 0;
            instigatorDmg = 0;
            // Reports no direct damage; CalcSplashDamage covers the main target too and gives it
            // TARGET_DAMAGE.
            return false;
        }

        public void ReceiveMessage(Message message)
        {
            // Counts each message without inspecting it; only DeathByFalling is subscribed, and
            // only between Enter and Exit.
            m_numFalls++;
        }
    }
}
