/*
 * Script command that completes once the named UnitItem is discovered.
 */
using AngelXNA;
using AngelXNA.Actors;

namespace TBS
{
    public class WaitForItemDiscovered : Command
    {
        private string m_itemName;

        public WaitForItemDiscovered(string itemName)
        {
            m_itemName = itemName;
        }

        public override bool IsComplete()
        {
            UnitItem item = Actor.GetNamed(m_itemName) as UnitItem;

            // A missing actor, or one that is not a UnitItem, counts as complete, so the script
            // never waits on it.
            if( item == null )
            {
                return true;
            }

            return item.IsDiscovered;
        }
    }
}
