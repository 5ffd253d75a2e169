/*
 * Variant of the discovered-item tip that swaps in drink instructions for the input device. It
 * keeps the parent's item lookup and layer handling.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Level;
using AngelXNA.UI;
using TBS.Properties;

namespace TBS
{
    public class TT_ItemDrink : TT_ItemDiscovered
    {
        public TT_ItemDrink()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
        }

        public override void Start()
        {
            // Clear runs before content is added, so what the TT_ItemDiscovered constructor added
            // is not shown alongside the device-specific text.
            Clear();
            // Gamepad and touch share the TT_ITEMDRINK text and differ only in the icon.
            if (InputManager.Instance.IsGamePadConnected())
            {
                AddText(AllResources.TT_ITEMDRINK);
                AddImage(AngelXNA.UI.Screen.GetButtonImageName(InputManager.GamePadButton.X));
            }
            else if (InputManager.Instance.IsTouchConnected())
            {
                AddText(AllResources.TT_ITEMDRINK);
                AddImage("Mobile\\usebtn_icon");
            }
            else
            {
                AddText(AllResources.TT_ITEMDRINK_KEYBD);
            }
            base.Start();
        }
    }
}
