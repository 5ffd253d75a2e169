/*
 * Bubble tip that applies while the player's selected unit has more than 10 health, and aims at
 * that unit's flag through SetTargetFlag.
 */
using AngelXNA;
using AngelXNA.Actors;

namespace TBS
{
    public class BT_FlagMultiples : BT_FlagHealthBase
    {
        public BT_FlagMultiples()
        {
            m_text = Properties.AllResources.TT_FLAGMULTIPLES;
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            // Exactly 10 health does not qualify.
            if (u != null && u.Health > 10)
            {
                SetTargetFlag(u);
                return true;
            }

            return false;
        }
    }
}
