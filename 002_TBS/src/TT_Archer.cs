/*
 * Tutorial tip that only supplies the archer attack text, leaving everything else to the base
 * class.
 */
namespace TBS
{
    public class TT_Archer : TBSTutorialTip
    {
        public TT_Archer()
        {
            AddText(Properties.AllResources.TT_ARCHERATTACK);
        }
    }
}
