#region USING_DIRECTIVES


using AngelXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using TBS.Properties;
using AngelXNA.UI;
#if Android
using Android.Util;
#endif

#endregion

namespace TBS
{
   public class OptionSelectorStartingRice : UIOptionSelectorBox
   {
      #region Constructors

      public OptionSelectorStartingRice ()
      {
         FontName = "ShowcardGothicUIBigger";

         SetArrowSprite ("UI\\selector_arrow_left", 12);

         Text = AllResources.FE_STARTINGRICE;

         SoundCue_Select = "2D_MenuHighlight";

         ScreenPosition = SettingsListBox.SCREENPOS;
         HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
         HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

         AddOptionText ("0");
         AddOptionText ("100");
         AddOptionText ("200");
         AddOptionText ("300");
         AddOptionText ("400");
         AddOptionText ("500");
         AddOptionText ("1000");

         SelectedOption = 0;
      }

      #endregion
      #region Public Methods

      public int GetStartingRice ()
      {
         switch (m_selOptIndex)
         {
         case 0:
            {
               return 0;
            }
         case 1:
            {
               return 100;
            }
         case 2:
            {
               return 200;
            }
         case 3:
            {
               return 300;
            }
         case 4:
            {
               return 400;
            }
         case 5:
            {
               return 500;
            }
         case 6:
            {
               return 1000;
            }
         default:
            {
               break;
            }
         }

         return 0;
      }

      #endregion
   }
}
