/*
 * Shows a centered contact dialog on the pause-menu background: a title, the game name with the
 * version read from MainActivity, a description line and a Back entry, each placed at a multiple
 * of DlgLineSpace from the center. Start disables the first three list entries after base setup.
 * The touch and mouse release handlers set m_bDone whenever a release lands inside the background.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;

namespace TBS
{
    class DialogTechSupport : DialogMenuList
    {
        public DialogTechSupport(PlayerIndex pi)
            : base()
        {
            this.TextColor_Highlight  = TBS.TBSGameManager.DlgText_Selected;
            this.TextColor_Normal     = TBS.TBSGameManager.DlgText_Normal;
            this.TextColor_Disabled   = TBS.TBSGameManager.DlgText_Normal;

            this.DropShadow_Highlight = TBS.TBSGameManager.DlgDrpShdw_Highlight;
            this.DropShadow_Normal    = TBS.TBSGameManager.DlgDrpShdw_Normal;

            ClientDock   = UIWidget.ClientDockType.MiddleCenter;
            PlayerIndex  = pi;

            // Offsets are in DlgLineSpace units: the title at -3, the two info lines at -1.75 and
            // -0.75, and Back at +2.5. This leaves a wider gap between the text block and Back.
            AddTitle(0,       -TBS.TBSGameManager.DlgLineSpace * 3,    TBS.Properties.AllResources.DLG_CONTACTUS, "IGMenuTitle");

            AddMenuItemDisabled(0,       -TBS.TBSGameManager.DlgLineSpace * 1.75f,  @"Skulls of the Shogun " + this.GetVersion(), "ShowcardGothic");
            AddMenuItemDisabled(0,       -TBS.TBSGameManager.DlgLineSpace * 0.75f,  TBS.Properties.AllResources.DLG_CONTACTUS_DESC, "ShowcardGothic");

            AddMenuItem(0,       TBS.TBSGameManager.DlgLineSpace * 2.5f,  TBS.Properties.AllResources.FE_BACK, "ShowcardGothic");

            SoundCue_Select       = "2D_MenuSelect";
            SoundCue_Highlight    = "2D_MenuHighlight";
            SoundCue_Cancel       = "2D_MenuCancel";

            HighlightText_BounceCurveX = TBS.TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBS.TBSGameManager.UITextBounceCurveY;


            SetBackground("UI\\pause_menu"  , 140  , 60);
        }

        public override void Start()
        {
            base.Start();

            // These are set after base.Start has run, and nothing in this class enables them
            // again, so item selection stays off for the dialog's lifetime.
            m_menuItems[0].Enabled = false;
            m_menuItems[1].Enabled = false;
            m_menuItems[2].Enabled = false;
        }

        private string GetVersion()
        {
            string version = skullsoftheshogun.droid.MainActivity.Version;
            
            return version;
        }

        /// <summary>
        /// Any touch release inside the background sets m_bDone. True is returned in every case, so
        /// a release is reported as handled even when it falls outside the background.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if ((m_background.ResolutionAdjustedScreenBoundingBox).Contains(screenCoordinates))
            {
                m_bDone = true;
            }

            return true;
        }

        /// <summary>
        /// Mouse releases follow the same rule for any button, with the same unconditional true.
        /// </summary>
        public override bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if ((m_background.ResolutionAdjustedScreenBoundingBox).Contains(screenCoordinates))
            {
                m_bDone = true;
            }

            return true;
        }
    }
}
