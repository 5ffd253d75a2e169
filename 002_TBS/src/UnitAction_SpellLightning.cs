/*
 * Casts a lightning spell on a chosen enemy. Enter collects every living opponent unit within
 * DAMAGE_RADIUS of the target. Update deals damage once, when the shared god sprite's animation
 * reaches its rush state. IsComplete keeps the action open until that animation chain ends and any
 * hit Shogun-archetype unit finishes its general death animation. Enter must run first, because it
 * places the god sprite, adds it to the world and fills the hit list that Update and IsComplete
 * read.
 */
namespace TBS
{
    public class UnitAction_SpellLightning : UnitActionDamaging
    {
        public const int RICE_COST = 100;
        public const int TARGET_DAMAGE = 4;
        public const int SPLASH_DAMAGE = 3;
        /// <summary>
        /// Measured from the target's position with a strict less-than. A unit 14.9 away is hit,
        /// and one exactly 15.0 away is not.
        /// </summary>
        public const float DAMAGE_RADIUS = 15.0f;

        /// <summary>
        /// Built by the first constructor call and shared by every instance. Its animation state
        /// decides both when Update deals damage and when IsComplete returns true.
        /// </summary>
        private static AngelXNA.Actors.SpriteActor s_godActor;
        private bool m_bDamaged;
        /// <summary>
        /// The last Shogun-archetype unit in the hit list, whether or not it died. IsComplete waits
        /// on its death animation.
        /// </summary>
        private Unit m_hitGeneral;
        private System.Collections.Generic.List<Unit> m_enemies = new System.Collections.Generic.List<Unit>();

        public override TBS.UnitAction.Targets TargetType { get { return UnitAction.Targets.ENEMIES_ALIVE; } }
        public override bool FrameActors { get { return false; } }

        public System.Collections.Generic.List<Unit> Enemies { get { return m_enemies; } }

        public UnitAction_SpellLightning()
        {
            m_type = Types.SPELL_LIGHTNING;
            m_name = TBS.Properties.AllResources.ACTION_GODOFLIGHTNING;
            m_desc = TBS.Properties.AllResources.DLG_SPELLINFO_LIGHTNING;
            m_riceCost = RICE_COST;
            m_actionCost = 1;

            // Builds the state chain once. magic_start plays Appear and then moves to magic_rush,
            // which plays Magic_Rush and then moves to magic_stop. magic_stop plays Disappear and
            // names no next state.
            if (s_godActor == null)
            {
                s_godActor = new AngelXNA.Actors.SpriteActor(new AngelXNA.Actors.AnimStateMachine());
                s_godActor.ContentSlot = 0;
                s_godActor.LoadASEFile("Anims\\Units\\SummerGod.ase", true);
                s_godActor.Size *= 1.5f;

                AngelXNA.Actors.AnimState state;
                state = new AngelXNA.Actors.AnimState_PlayCustom("Appear");
                state.NextStateName = "magic_rush";

                s_godActor.AnimSM.AddState("magic_start", state);

                state = new AngelXNA.Actors.AnimState_PlayCustom("Magic_Rush");
                state.NextStateName = "magic_stop";

                s_godActor.AnimSM.AddState("magic_rush", state);

                state = new AngelXNA.Actors.AnimState_PlayCustom("Disappear");

                s_godActor.AnimSM.AddState("magic_stop", state);
            }
        }

        protected override void Enter()
        {
            if (ScreenPlayLevel.InCampaignMode)
            {
                ((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).GoldSkullProgress.OnUnitAttack(this.Instigator, this.TargetUnit);
            }

            s_godActor.AnimSM.GoToState("magic_start");
            // Keeps the target's X and places the god DAMAGE_RADIUS + 7 = 22 units along +Y from
            // it.
            s_godActor.Position = new Microsoft.Xna.Framework.Vector2(TargetUnit.Position.X, TargetUnit.Position.Y + DAMAGE_RADIUS + 7);

            AngelXNA.Infrastructure.World.Instance.Add(s_godActor, "Flames");
            // Resetting these lets the same action object be cast again. If m_bDamaged stayed
            // true, a later cast would deal no damage.
            m_bDamaged = false;
            m_hitGeneral = null;

            Instigator.ActionCount++;
            Instigator.PlayAnim("Magic", false);

            // Paired with RestoreAllBrightness in Exit.
            Unit.DarkenEnvironment();

            m_enemies.Clear();

            // Skips units whose owner is in the instigator's DynamicAllies. The target itself is
            // at distance 0, so it joins the list unless that filter removes it.
            for (int opponentIndex = 0; opponentIndex < Instigator.GetOwner().Opponents.Count; ++opponentIndex)
            {
                for (int unitIndex = 0; unitIndex < Instigator.GetOwner().Opponents[opponentIndex].AliveUnits.Count; ++unitIndex)
                {
                    Unit unit = Instigator.GetOwner().Opponents[opponentIndex].AliveUnits[unitIndex];
                    if (unit != null && !Instigator.GetOwner().DynamicAllies.Contains(unit.GetOwner()))
                    {
                        float dist = (TargetUnit.Position - unit.Position).Length();
                        if (dist < DAMAGE_RADIUS)
                        {
                            unit.LastAttackedByUnit = Instigator;
                            m_enemies.Add(unit);
                        }
                    }
                }
            }
        }

        public override void Pause()
        {
            s_godActor.Enabled = false;
        }
        public override void Unpause()
        {
            s_godActor.Enabled = true;
        }

        protected override void Update(float dt)
        {
            // The camera is reframed every frame on target + (-25, -20) to target + (25, 40), a 50
            // by 60 area that reaches past the god sprite placed 22 units along +Y.
            Microsoft.Xna.Framework.Vector2 camBb_lt = new Microsoft.Xna.Framework.Vector2(-25, -20);
            Microsoft.Xna.Framework.Vector2 camBb_rb = new Microsoft.Xna.Framework.Vector2(25, 40);
            AngelXNA.Infrastructure.BoundingBox2D camBB = new AngelXNA.Infrastructure.BoundingBox2D(TargetUnit.Position + camBb_lt, TargetUnit.Position + camBb_rb);
            AngelXNA.Infrastructure.World.Instance.Camera.Frame(camBB, 0f);

            // Damage lands on the first frame the god animation is in magic_rush. m_bDamaged
            // blocks any repeat for the rest of that state.
            if (!m_bDamaged && s_godActor.AnimSM.IsInState("magic_rush"))
            {
                m_bDamaged = true;

                int numKills = 0;
                for (int ii = 0; ii < m_enemies.Count; ii++)
                {
                    Unit doomee = m_enemies[ii];
                    LightningBolt lb = new LightningBolt(s_godActor, doomee);

                    if (doomee.GetArchetype() is UnitArchetype_Shogun)
                    {
                        m_hitGeneral = doomee;
                    }
                    // The chosen target takes TARGET_DAMAGE (4), and every other listed unit takes
                    // SPLASH_DAMAGE (3).
                    if (doomee == TargetUnit)
                    {
                        doomee.Damage(TARGET_DAMAGE, Instigator);
                    }
                    else
                    {
                        doomee.Damage(SPLASH_DAMAGE, Instigator);
                    }

                    if (doomee.IsDead())
                    {
                        numKills++;
                        if (doomee.GetArchetype() is UnitArchetype_Shogun)
                        {
                            Instigator.GetOwner().StatManager.Add("GeneralKills");
                        }
                    }
                    else
                    {
                        doomee.AnimSM.GoToState("hit");
                    }
                }
                // Adds one Kills stat per death. For example, three units killed add Kills three
                // times.
                if (Instigator != null && Instigator.GetOwner() != null && Instigator.GetOwner().StatManager != null)
                {
                    for (int ii = 0; ii < numKills; ii++)
                    {
                        Instigator.GetOwner().StatManager.Add("Kills");
                    }
                }

                // Needs at least five kills from this single cast and a player-controlled caster.
                if (numKills >= 5 && Instigator.GetOwner() is UnitOwner_Player)
                {
                    AchievementManager.Instance.AwardAchievement(AchievementType.KILL_X_WITH_RAIDENSPELL, Instigator.GetOwner().TBSPlayer);
                }

            }
        }

        protected override void Exit()
        {
            m_enemies.Clear();
            TBS.Unit.RestoreAllBrightness();
            Instigator.ActionStop(ActionType);
            AngelXNA.Infrastructure.World.Instance.Remove(s_godActor);

            this.FrameClear();

            m_hitGeneral = null;
        }

        public override bool IsFailed()
        {
            return false;
        }

        /// <summary>
        /// Stays incomplete while the god sprite is in any of its three states. After that it
        /// completes, unless a hit Shogun-archetype unit is still playing its general death
        /// animation.
        /// </summary>
        public override bool IsComplete()
        {
            if (s_godActor.AnimSM.IsInState("magic_start") ||
                s_godActor.AnimSM.IsInState("magic_rush") ||
                s_godActor.AnimSM.IsInState("magic_stop"))
            {
                return false;
            }
            if (m_hitGeneral == null)
            {
                return true;
            }

            if (((UnitAnimSM)m_hitGeneral.AnimSM).IsGeneralDeathAnim() && m_hitGeneral.SpriteObject.IsPlaying)
            {
                return false;
            }
            return true;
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
        /// Preview damage for one unit. It returns false and 0 for a null argument, a unit friendly
        /// to the caster, or a unit at or beyond DAMAGE_RADIUS. Otherwise the main target gets 4
        /// and others get 3, each raised by 2 under a LightningShield effect; a shielded splash
        /// unit, for example, shows 5.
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
                if (UnitFX.HasFX(UnitFX.FXType.LightningShield, splashTarget))
                {
                    splashDmg = splashDmg + 2;
                }
                return true;
            }

            float dist = (mainTarget.Position - splashTarget.Position).Length();
            if (dist < DAMAGE_RADIUS)
            {
                splashDmg = SPLASH_DAMAGE;
                if (UnitFX.HasFX(UnitFX.FXType.LightningShield, splashTarget))
                {
                    splashDmg = splashDmg + 2;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports no direct damage. This spell's preview numbers come only from CalcSplashDamage.
        /// </summary>
        public override bool CalcTargetDamage(Unit instigator, Unit target, out int targetDmg, out int instigatorDmg)
        {
            targetDmg = 0;
            instigatorDmg = 0;
            return false;
        }
    }
}
