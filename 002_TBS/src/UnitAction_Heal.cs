/*
 * Heals a living allied unit, or purifies a skull for 50 rice. The effect applies at once in
 * Enter. The effect sprite and goddess animation that follow are only a display. IsComplete waits
 * until both animations stop, and Exit then removes the shared actors. Target sorting puts units
 * ahead of skulls and the weakest living allies first. CalcTargetHealing predicts the heal, capped
 * at the target's maximum health.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class UnitAction_Heal : UnitActionHealing
    {
        public static SpriteActor s_fxActor;
        public static SpriteActor s_godActor;
        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.ALLIES_ALIVE; } }

        public UnitAction_Heal()
        {
            m_type = UnitAction.Types.HEAL;
            m_name = Properties.AllResources.ACTION_HEAL;
            m_desc = Properties.AllResources.DLG_SPELLINFO_HEAL;
            m_actionCost = 1;

            // Both sprite actors are static, loaded by the first constructor call and shared by
            // every instance.
            if (s_fxActor == null)
            {
                s_fxActor = new SpriteActor();
                s_fxActor.ContentSlot = 0;
                (s_fxActor).LoadASEFile("Anims\\Units\\Heal.ase", true);
            }
            if (s_godActor == null)
            {
                s_godActor = new SpriteActor(new AnimStateMachine());
                s_godActor.ContentSlot = 0;
                (s_godActor).LoadASEFile("Anims\\Units\\SpringGoddess.ase", true);
            }
        }

        protected override void Enter()
        {
            // Neither kind of target means nothing is healed, played or charged.
            if (TargetUnit == null && TargetSkull == null)
                return;
            if (TargetUnit != null)
            {
                s_fxActor.Position = TargetUnit.Position;
                // Healing happens here, before any animation plays.
                TargetUnit.Heal(Instigator.HealStat);
            }
            else
            {
                s_fxActor.Position = TargetSkull.Position;
                // The skull branch credits 50 rice to the caster's owner, shows the amount at the
                // skull, and then purifies it.
                Instigator.GetOwner().Rice += 50;
                DamageNumber.Rice(50, TargetSkull.Position);
                Skull.Purify(TargetSkull);
            }
            s_fxActor.AnimTimeScale = Instigator.AnimTimeScale;
            s_fxActor.PlayAnim(0, false);
            s_godActor.PlayAnim("Magic_1_2_3", false);

            // Places the goddess beside the caster on the side it faces.
            SetGodActorPosition(Instigator);

            World.Instance.Add(s_fxActor, "Flames");
            World.Instance.Add(s_godActor, "Flames");

            Instigator.ActionCount += 1;
            Instigator.PlayAnim("HEAL", false);

            World.Instance.SoundManager.PlayInGameSound("Spell_Fox_Heal", Instigator);

        }

        protected override void Exit()
        {
            Instigator.ActionStop(ActionType);
            World.Instance.Remove(s_fxActor);
            World.Instance.Remove(s_godActor);
        }

        public override bool IsFailed() { return false; }
        public override bool IsComplete()
        {
            // The action ends only when both the effect animation and the goddess animation have
            // stopped.
            return !s_fxActor.SpriteObject.IsPlaying && !s_godActor.SpriteObject.IsPlaying;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            if (instigator == null || target == null)
                return false;
            return target.IsPossibleTarget(Types.HEAL,instigator);
        }

        private static TargetHealthSortCompare s_compare = new TargetHealthSortCompare();
        public override IComparer<ITargetable> GetTargetSortCompare(ITargetable t) { return s_compare; }

        protected class TargetHealthSortCompare : IComparer<ITargetable>
        {
            public TargetHealthSortCompare()
            { }

            /// <summary>
            /// Sort order: a unit comes before a skull. Living units come before dead ones, and
            /// between living units the lower health comes first, so 3 before 7. Pairs with no unit
            /// compare equal.
            /// </summary>
            public int Compare(ITargetable t1, ITargetable t2)
            {
                Unit u1 = t1 as Unit;
                Unit u2 = t2 as Unit;
                Skull s1 = t1 as Skull;
                Skull s2 = t2 as Skull;
                if (u1 == null || u2 == null)
                {
                    if (u1 != null && s2 != null)
                        return -1;
                    if (s1 != null && u2 != null)
                        return 1;
                    else
                        return 0;
                }

                if (u1.Health > 0 && u2.Health > 0)
                {
                    if (u1.Health < u2.Health)
                        return -1;
                    else if (u1.Health > u2.Health)
                        return 1;
                    else
                        return 0;
                }
                else if (u1.Health > 0 && u2.Health <= 0)
                    return -1;
                else if (u1.Health <= 0 && u2.Health > 0)
                    return 1;
                else
                    return 0;
            }
        }

        public override bool NeedsGleam { get { return true; } }


        /// <summary>
        /// Predicts the heal: the caster's HealStat clamped to the missing health. With HealStat 5,
        /// Health 8 and HealthMax 10 the result is 2. A full-health unit gives 0 and returns false.
        /// Skull targets return false, and healthMaxRaise is always 0.
        /// </summary>
        public override bool CalcTargetHealing(Unit instigator, ITargetable target, out int healAmt, out int healthMaxRaise)
        {
            healAmt = 0;
            healthMaxRaise = 0;

            Unit u = target as Unit;
            if (u == null || instigator == null)
                return false;

            healAmt = instigator.HealStat;
            if (u.Health + healAmt > u.HealthMax)
                healAmt = u.HealthMax - u.Health;
            
            return healAmt > 0;
        }

        /// <summary>
        /// A negative width means the unit faces left. The goddess then goes at offset (-5, 6) with
        /// a mirrored width, otherwise at (5, 6) with a positive width.
        /// </summary>
        static public void SetGodActorPosition(Unit u)
        {
            if (u.Size.X < 0)
            {
                (s_godActor).Position = u.Position + new Vector2(-5,6);
                s_godActor.Size = new Vector2(-Math.Abs(s_godActor.Size.X), s_godActor.Size.Y);

            }
            else
            {
                (s_godActor).Position = u.Position + new Vector2(5,6);
                s_godActor.Size = new Vector2(Math.Abs(s_godActor.Size.X), s_godActor.Size.Y);

            }
        }

    }
}
