/*
 * Implements an action that takes up to three rice from a targeted rice paddy and credits it to
 * the caster's owner. Enter moves a shared effect sprite onto the paddy, transfers the rice, shows
 * the amount and starts the effect, caster animation and sound. IsComplete waits for that effect
 * animation to stop. Exit then removes the effect and, if the paddy has no turns left, evicts any
 * unit haunting it. The effect sprite is static, so all instances share the one sprite loaded by
 * the first constructor.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using System.Collections.Generic;
using TBS.Properties;

// Derive from UnitAction class for Crow's "StealRice".  This UnitAction class works on the RicePaddy
//   building class.

namespace TBS
{
    public class UnitAction_StealRice : UnitAction
    {
        /// <summary>
        /// Created only once, by the first constructor; Enter, Exit and IsComplete all use it
        /// without a null check.
        /// </summary>
        static SpriteActor s_fxActor = null;

        public override Targets TargetType
        {
            get { return Targets.BUILDINGS; }
        }

        // Constructor for "UnitAction_StealRice" script function.

        public UnitAction_StealRice()
        {
            m_type = Types.STEAL_RICE;
            m_name = AllResources.ACTION_STEALRICE;
            m_desc = AllResources.DLG_SPELLINFO_STEALRICE;
            m_actionCost = 1;
            
            if (s_fxActor == null)
            {
                s_fxActor = new SpriteActor();
                s_fxActor.ContentSlot = ContentSlotCategories.CATEGORY_ANIMATIONS;
                s_fxActor.LoadASEFile("Anims/Units/StealRice.ase", true);
            }
        }

        // Starts stealing rice from the targeted RicePaddy.

        protected override void Enter()
        {
            RicePaddy paddy = TargetBuilding as RicePaddy;
            // A target that is not a RicePaddy gives no rice, plays no effect and does not
            // increment ActionCount.
            if (paddy == null)
                return;

            s_fxActor.Position = paddy.Position;

            // Asks for 3 rice; the owner is credited with whatever StealRice returns, and that
            // same value is shown, so the displayed and added amounts always match.
            int steal = paddy.StealRice(3);
            Instigator.GetOwner().Rice += steal;
            DamageNumber.Rice(steal, paddy.Position);

            s_fxActor.AnimTimeScale = Instigator.AnimTimeScale;
            s_fxActor.PlayAnim(0, false);
            World.Instance.Add(s_fxActor, WorldLayers.FLAMES);

            Instigator.ActionCount++;
            Instigator.PlayAnim("Magic", false);

            World.Instance.SoundManager.PlayInGameSound("Spell_Crow_RiceSteal", Instigator);
        }

        // Cleanup after "rice steal"

        protected override void Exit()
        {
            Instigator.ActionStop(ActionType);
            World.Instance.Remove(s_fxActor);

            RicePaddy paddy = TargetBuilding as RicePaddy;
            // Once the steal leaves the paddy with no turns left, its haunter is released on both
            // sides, the HAUNT action is stopped and its animation is reset to the default state.
            if (paddy != null && paddy.TurnsLeft <= 0 &&
                paddy.Occupier != null && paddy.Occupier.HauntingBuilding == paddy)
            {
                Unit occupier = paddy.Occupier;
                paddy.CancelHaunting();
                occupier.HauntingBuilding = null;
                occupier.ActionStop(Types.HAUNT);
                if (occupier.AnimSM != null)
                    occupier.AnimSM.GoToState(occupier.AnimSM.GetDefaultState().Name);
            }
        }

        public override bool IsFailed()
        {
            return false;
        }

        // "UnitAction_StealRice" is complete when fx actor is done.

        public override bool IsComplete()
        {
            return !s_fxActor.SpriteObject.IsPlaying;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            if (instigator == null || target == null)
                return false;
            return target.IsPossibleTarget(Types.STEAL_RICE, instigator);
        }

        public override bool NeedsGleam
        {
            get { return true; }
        }
    }
}
