using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Told once one of the player's units has become a demon (by eating skulls).
    /// </summary>
    public class TT_Demon : TBSTutorialTip
    {
        public TT_Demon()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            AddText(AllResources.TT_DEMON);
        }

        public override bool HasRequirements()
        {
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            if (player == null)
                return false;
            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i].IsDemon())
                    return true;
            }
            return false;
        }
    }
}
