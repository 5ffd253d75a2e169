/*
 * Shrine tutorial tip that shows the shrine-haunted text and inherits the shrine requirement.
 */
using AngelXNA;
using TBS.Properties;


namespace TBS
{
    public class TT_ShrineHaunted : TBSSummonShrineTutorialTip
    {
        public TT_ShrineHaunted() :
            base()
        {
            AddText(AllResources.TT_SHRINEHAUNTED);
        }
    }
}
