/*
 * Hands a targeted map item to the instigating unit in Enter, then waits DRINK_TIME seconds of
 * Update time before it reports completion. IsFailed reports a missing target.
 */
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// The unit drinks an item (sake) lying near it: the item's bonuses are its own from then on
    /// (Unit.Items) and the item leaves the map. Uses one action.
    /// </summary>
    public class UnitAction_PickUpItem : UnitAction
    {
        /// <summary>
        /// Half a second: at 60 updates a second, with dt near 0.0167, this is about 30 updates.
        /// </summary>
        const float DRINK_TIME = 0.5f;

        private float m_timer;

        public UnitAction_PickUpItem()
        {
            m_type = UnitAction.Types.PICKUP_ITEM;
            m_name = AllResources.HUD_BTNHINT_ITEM;
            m_actionCost = 1;
        }

        public override UnitAction.Targets TargetType { get { return UnitAction.Targets.ITEMS; } }

        protected override void Enter()
        {
            m_timer = 0.0f;
            // With a null target, Enter returns with the timer at zero and nothing changed, and
            // IsFailed then reports true.
            UnitItem item = TargetItem;
            if (item == null)
                return;
            // The unit takes the item's Item before the map object is removed from the current
            // page, through the local reference read above.
            Instigator.Items.Add(item.Item);
            Instigator.ActionCount += 1;
            Map.Instance.CurrentPage.Remove(item);
            World.Instance.SoundManager.PlayInGameSound("ItemDrink", Instigator);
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
            return TargetItem == null;
        }

        public override bool IsComplete()
        {
            return m_timer >= DRINK_TIME;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            // The type test rejects anything that is not an item before IsPossibleTarget is asked.
            return target is UnitItem && target.IsPossibleTarget(UnitAction.Types.PICKUP_ITEM, instigator);
        }
    }
}
