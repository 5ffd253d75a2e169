/*
 * Turns a targeted skull into RICE_GAIN rice for the instigator's owner in Enter, then waits
 * PURIFY_TIME seconds of Update time before completing. IsFailed reports a missing skull.
 */
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// A fox monk purifies a skull: the skull is gone for good and its owner gains 50 rice.
    /// Uses one action.
    /// </summary>
    public class UnitAction_PurifySkull : UnitAction
    {
        /// <summary>
        /// Added once per purify: an owner with 120 rice has 170 afterwards.
        /// </summary>
        public const int RICE_GAIN = 50;
        const float PURIFY_TIME = 0.5f;

        private float m_timer;

        public UnitAction_PurifySkull()
        {
            m_type = UnitAction.Types.PURIFYSKULL;
            m_name = AllResources.ACTION_PURIFYSKULL;
            m_actionCost = 1;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.SKULLS; } }

        protected override void Enter()
        {
            m_timer = 0.0f;
            // Read once into a local so the same skull is used for the reward, the number's
            // position and Skull.Purify.
            Skull skull = TargetSkull;
            if (skull == null)
                return;
            Instigator.GetOwner().Rice += RICE_GAIN;
            // The floating number is placed at the skull's position, which is read before
            // Skull.Purify is called.
            DamageNumber.Rice(RICE_GAIN, skull.Position);
            Skull.Purify(skull);
            Instigator.ActionCount += 1;
            Instigator.PlayAnim("HEAL", false);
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
            return m_timer >= PURIFY_TIME;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            // Only skulls pass the type test, and IsPossibleTarget then decides using the
            // PURIFYSKULL type.
            return target is Skull && target.IsPossibleTarget(UnitAction.Types.PURIFYSKULL, instigator);
        }
    }
}
