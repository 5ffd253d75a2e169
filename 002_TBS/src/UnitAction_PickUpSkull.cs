using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// The unit eats a skull lying near it: the skull follows it from then on, heals it and may
    /// unlock actions or turn it into a demon (Unit.AddSkull). Uses one action.
    /// </summary>
    public class UnitAction_PickUpSkull : UnitAction
    {
        const float EAT_TIME = 0.5f;

        /// <summary>
        /// Mutes the eating sounds (a menu option).
        /// </summary>
        public static bool DisableGrossSounds = false;

        private float m_timer;

        public UnitAction_PickUpSkull()
        {
            m_type = UnitAction.Types.PICKUP_SKULL;
            m_name = AllResources.ACTION_PICKUPSKULL;
            m_actionCost = 1;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.SKULLS; } }

        protected override void Enter()
        {
            m_timer = 0.0f;
            if (TargetSkull == null)
                return;
            Instigator.AddSkull(TargetSkull, true);
            if (!DisableGrossSounds)
                World.Instance.SoundManager.PlayInGameSound("SkullEat", Instigator);
        }

        protected override void Update(float dt)
        {
            m_timer += dt;
        }

        protected override void Exit()
        {
            Instigator.ActionStop(ActionType);
        }

        public override bool IsFailed()
        {
            return TargetSkull == null;
        }

        public override bool IsComplete()
        {
            return m_timer >= EAT_TIME;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            return target is Skull && target.IsPossibleTarget(UnitAction.Types.PICKUP_SKULL, instigator);
        }
    }
}
