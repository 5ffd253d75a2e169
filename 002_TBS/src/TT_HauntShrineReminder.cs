/*
 * Shrine tip with reminder text; its requirement always passes, even when the player owns no
 * shrine.
 */
using AngelXNA;
using TBS.Properties;


namespace TBS
{
    public class TT_HauntShrineReminder : TBSSummonShrineTutorialTip
    {
        public TT_HauntShrineReminder() :
            base()
        {
            AddText(AllResources.TT_HAUNTSHRINEREMINDER);
        }

        public override bool HasRequirements()
        {
            return true;
        }
    }
}
