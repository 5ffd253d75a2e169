/*
 * Shrine tutorial tip that picks its text for the input device at Start. It qualifies once the
 * player owns a SummonShrine and has at least 100 rice.
 */
using AngelXNA;
using AngelXNA.Input;
using TBS.Properties;


namespace TBS
{
    public class TT_BuyUnits : TBSSummonShrineTutorialTip
    {
        public TT_BuyUnits() :
            base()
        {
        }

        public override void Start()
        {
            // Gamepad is checked before touch; with neither, only the keyboard text is shown.
            if (InputManager.Instance.IsGamePadConnected())
            {
                AddText(AllResources.TT_BUYUNITS1);
                AddImage(AngelXNA.UI.Screen.GetButtonImageName(InputManager.GamePadButton.A));
                AddText(AllResources.TT_BUYUNITS2);
            }
            else if (InputManager.Instance.IsTouchConnected())
            {
                AddText(AllResources.TT_BUYUNITS_TOUCH);
                AddImage("Mobile\\issueorder_icon_mobile");
            }
            else
            {
                AddText(AllResources.TT_BUYUNITS_KEYBD);
            }

            base.Start();
        }

        /// <summary>
        /// Unlike the base check, this also needs 100 or more rice: with 99 rice it returns false
        /// even if a shrine exists.
        /// </summary>
        public override bool HasRequirements()
        {
            UnitOwner player = TBS.ScreenPlayLevel.GetPlayer();

            if (player != null && player.Rice >= 100)
            {
                for (int i = 0; i < player.Buildings.Count; i++)
                {
                    if (player.Buildings[i] is SummonShrine)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
