/*
 * Shows a small centered menu with three entries (forge, fuse and back) over a pause-menu
 * background. A help label under the entries changes to match the highlighted one. Choosing forge
 * or fuse pushes the matching emblem dialog onto the game manager. The help label joins the UI
 * layer in Start and leaves it in Stop, around the base list's own setup and teardown.
 */
namespace TBS
{
    using AngelXNA;
    using AngelXNA.UI;
    using System;
    using TBS.Properties;
    using TBS.UI.Util;

    internal class DialogEmblemCraftingPick : DialogMenuList
    {
        private const int BACKGROUND_SIZE_X = 700;
        /// <summary>
        /// 0x1a9 is 425, the background height the constructor also uses.
        /// </summary>
        private const int BACKGROUND_SIZE_Y = 0x1a9;
        private const string BACKGROUND_PATH = "UI\\pause_menu";
        private const int HELP_TEXT_POS_Y = 420;
        private const int MENU_TEXT_PAD_Y = 60;
        private const int MENU_TEXT_START_Y = 230;
        protected UILabel m_helpText;
        private string HELP_TEXT_FONT = "CustardSmall";
        private const int TEXT_LENGTH = 0x1a;

        public DialogEmblemCraftingPick()
        {
            base.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            base.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            base.TextColor_Normal = TBSGameManager.DlgText_Normal;
            base.TextColor_Disabled = TBSGameManager.DlgText_Normal;
            base.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            base.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            this.m_background = new UIWidget();
            this.m_background.SetSprite("UI\\pause_menu");
            this.m_background.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            this.m_background.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_background.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            // The sprite is docked at the middle center and offset by minus half its 700 by 425
            // size (350, about 212), which places it around the dock point.
            this.m_background.ClientPosition = new Microsoft.Xna.Framework.Vector2(-350f, -212f);
            this.m_background.ScreenSize = new Microsoft.Xna.Framework.Vector2(700f, 425f);
            string fontForm = "ShowcardGothicUIIOSBig";
            this.HELP_TEXT_FONT = "CustardPlayerName";
            // High-resolution devices swap both fonts: the help label gets CustardTiny and the
            // menu items get ShowcardGothicUIBig. Otherwise the defaults set just above stay.
            if (skullsoftheshogun.droid.MainActivity.HighRes)
            {
                this.HELP_TEXT_FONT = "CustardTiny";
                fontForm = "ShowcardGothicUIBig";
            }
            this.m_helpText = new UILabel();
            this.m_helpText.FontName = this.HELP_TEXT_FONT;
            this.m_helpText.Color = Microsoft.Xna.Framework.Color.Black;
            this.m_helpText.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            this.m_helpText.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_helpText.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_helpText.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            // 0x1a4 is 420, the HELP_TEXT_POS_Y value. Subtracting half the base window height
            // turns that top-based Y into an offset from the middle-center dock.
            this.m_helpText.ClientPosition = new Microsoft.Xna.Framework.Vector2(0f, (float)(0x1a4 - (UIWidget.BaseWindowHeight / 2)));
            // The order of these three calls fixes the menu indices that OnSelected and Highlight
            // test: 0 is forge, 1 is fuse, 2 is back.
            base.AddMenuItem(0f, 0f, AllResources.DLG_FORGE_EMBLEMS, fontForm);
            base.AddMenuItem(0f, 0f, AllResources.DLG_FUSE_EMBLEMS, fontForm);
            base.AddMenuItem(0f, 0f, AllResources.FE_BACK, fontForm);
            for (int i = 0; i < base.m_menuItems.Count; i++)
            {
                base.m_menuItems[i].BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                base.m_menuItems[i].BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                // Items are stacked 60 apart starting at Y 230 in base-window terms, then shifted
                // by half the base window height to suit the middle-center dock. Item 1 lands at
                // 290 minus that half.
                base.m_menuItems[i].ClientPosition = new Microsoft.Xna.Framework.Vector2(0f, (float)(230 + (i * 60) - (UIWidget.BaseWindowHeight / 2)));
            }
            base.SoundCue_Select = "2D_MenuSelect";
            base.SoundCue_Highlight = "2D_MenuHighlight";
            base.SoundCue_Cancel = "2D_MenuCancel";
            base.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            base.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
        }

        /// <summary>
        /// Hit-tests against the resolution-adjusted box, which matches the ByXY size and position
        /// adjustment each item was given.
        /// </summary>
        protected override bool MenuBoundingBoxContains(int menuIndex, Microsoft.Xna.Framework.Vector2 screenCoordinates, float radius) => 
            base.m_menuItems[menuIndex].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates, radius);

        protected override void OnSelected(int menuIndex)
        {
            // Index 2, the back entry, adds no dialog here. Both dialogs are created with a null
            // gamer, which makes Create fall back to player one.
            if (menuIndex == 0)
            {
                AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog(DialogEmblemForge.Create(null));
            }
            else if (menuIndex == 1)
            {
                AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog(DialogEmblemFuse.Create(null));
            }
        }

        protected override void Highlight(int index, bool bPlaySound)
        {
            base.Highlight(index, bPlaySound);
            // The help text follows m_curMenuIndex as it stands after base.Highlight has run, and
            // is emptied for the back entry.
            if (base.m_curMenuIndex == 0)
            {
                this.m_helpText.Clear();
                this.m_helpText.AddText(AllResources.DLG_FORGE_HELP);
            }
            else if (base.m_curMenuIndex == 1)
            {
                this.m_helpText.Clear();
                this.m_helpText.AddText(AllResources.DLG_FUSE_HELP);
            }
            else
            {
                this.m_helpText.Clear();
            }
        }

        public override void Start()
        {
            base.Start();
            // The label is added after base.Start and removed before base.Stop, so its time in the
            // UI layer is nested within the list's.
            AngelXNA.Infrastructure.World.Instance.Add(this.m_helpText, "UI");
        }

        public override void Stop()
        {
            AngelXNA.Infrastructure.World.Instance.Remove(this.m_helpText);
            base.Stop();
        }

        /// <summary>
        /// The empty override keeps the base class's background update from running for this
        /// dialog.
        /// </summary>
        protected override void UpdateBackground()
        {
        }
    }
}
