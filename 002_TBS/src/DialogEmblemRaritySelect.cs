/*
 * For one emblem, shows a row per rank with the owned count, a rank coin icon and an empty menu
 * item, ordered from the highest rank index at the top, plus a back entry. A rank row can be
 * picked only while more of that rank are owned than are equipped. Picking it sends the emblem and
 * rank to the open DialogEmblemSelect and marks this dialog done. Menu items are built in Start,
 * so the rank rows share indices with m_rankIcons and m_rankTexts. The selector graphic follows
 * the highlighted row.
 */
namespace TBS
{
    using AngelXNA;
    using AngelXNA.Actors;
    using AngelXNA.Infrastructure;
    using AngelXNA.UI;
    using Microsoft.Xna.Framework;
    using skullsoftheshogun.droid;
    using System;
    using System.Collections.Generic;
    using TBS.Properties;
    using TBS.ScriptCommands;
    using TBS.UI.Util;

    internal class DialogEmblemRaritySelect : DialogMenuList
    {
        protected const int BACKGROUND_POS_X = 240;
        protected const int BACKGROUND_POS_Y = 15;
        protected const int BACKGROUND_SIZE_X = 800;
        protected const int BACKGROUND_SIZE_Y = 700;
        protected const string BACKGROUND_PATH = "UI\\pause_menu";
        protected string HELP_TEXT_FONT = "CustardParse";
        protected const int HELP_TEXT_POS_X = 480;
        protected const int HELP_TEXT_POS_Y = 0x1e3;
        protected const string RANK_ICON_PATH_PREPEND = "UI\\Emblems\\coin";
        protected const int RANK_PAD_Y = 80;
        protected const int RANK_POS_X = 660;
        protected const int RANK_POS_Y = 200;
        protected const int RANK_SIZE_X = 80;
        protected const int RANK_SIZE_Y = 80;
        protected const int RANK_TEXT_POS_X = 610;
        protected const string RANK_FONT = "ShowcardGothic";
        protected UILabel m_helpText;
        protected int m_emblemIndex;
        protected List<EmblemIcon> m_rankIcons = new List<EmblemIcon>();
        protected List<UILabel> m_rankTexts = new List<UILabel>();
        protected UILabel m_selector;
        protected const int SELECTOR_OFFSET = 3;
        protected const string SELECTOR_PATH = "UI\\Emblems\\highlight_block_wide";
        /// <summary>
        /// 0xc4 is 196, the width of the selector image set in the constructor.
        /// </summary>
        protected const int SELECTOR_SIZE_X = 0xc4;
        protected const int TEXT_CHARACTER_LENGTH = 0x1b;
        protected const int TITLE_POS_X = 640;
        protected const int TITLE_POS_Y = 90;
        protected const string TITLE_FONT = "IGMenuTitle";

        public DialogEmblemRaritySelect(int emblemIndex)
        {
            // Stored first because the row loop below reads it to fetch counts and build icons.
            this.m_emblemIndex = emblemIndex;
            this.m_title = new UILabel();
            this.m_title.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_title.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_title.ScreenPosition = new Vector2(640f, 90f);
            this.m_title.FontName = "IGMenuTitle";
            this.m_title.Color = Color.Black;
            this.m_title.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            this.m_title.AddText(AllResources.DLG_EMBLEM_RANK_SELECT_TITLE);
            this.m_background = new UIWidget();
            this.m_background.SetSprite("UI\\pause_menu");
            this.m_background.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_background.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_background.ScreenPosition = new Vector2(240f, 15f);
            this.m_background.ScreenSize = new Vector2(800f, 700f);
            this.m_selector = new UILabel();
            this.m_selector.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            this.m_selector.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            this.m_selector.VerticalAlignment = UILabel.VerticalAlignmentType.Bottom;
            this.m_selector.AddImage("UI\\Emblems\\highlight_block_wide", Color.Black, new Vector2(196f, 86f));
            // There is one row per RankType value, and row i shows rank 3 - i. For example, with i
            // = 1 the row sits at Y 280 (200 + 80) and shows rank 2.
            for (int i = 0; i < Enum.GetValues(typeof(EmblemUtility.RankType)).Length; i++)
            {
                UILabel item = new UILabel();
                item.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                item.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                item.ScreenPosition = new Vector2(610f, (float)(200 + (i * 80)));
                item.FontName = "ShowcardGothic";
                item.DropShadowColor = Color.Black;
                item.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Right;
                item.VerticalAlignment = UILabel.VerticalAlignmentType.Bottom;
                item.AddText(TBSOptionsCampaign.Instance.Emblems.EmblemCounts[this.m_emblemIndex].RankCount[3 - i].ToString());
                this.m_rankTexts.Add(item);
                EmblemIcon icon = new EmblemIcon((uint)this.m_emblemIndex, (EmblemUtility.RankType)(3 - i), false, false);
                icon.SetScreenPosition(new Vector2(660f, (float)(200 + (i * 80))));
                icon.SetScreenSize(new Vector2(80f, 80f));
                this.m_rankIcons.Add(icon);
            }
            if (MainActivity.HighRes)
            {
                this.HELP_TEXT_FONT = "CustardTiny";
            }
            this.m_helpText = new UILabel();
            this.m_helpText.FontName = this.HELP_TEXT_FONT;
            this.m_helpText.Color = Color.Black;
            this.m_helpText.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_helpText.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_helpText.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            // Sets the help text with 27, the TEXT_CHARACTER_LENGTH value, as the fixed text
            // length.
            TextUtil.SetupTextLabelFixed(this.m_helpText, AllResources.DLG_EMBLEM_RARITY_HELP, 0x1b);
            this.m_helpText.ScreenPosition = new Vector2(480f, 483f);
        }

        /// <summary>
        /// True if any rank icon is unlocked. The locks are set by RefreshEnabledStatus, so this
        /// reflects the last refresh.
        /// </summary>
        protected bool HasEnabledEmblems()
        {
            for (int i = 0; i < this.m_rankIcons.Count; i++)
            {
                if (!this.m_rankIcons[i].GetLocked())
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual bool HasEmblemsPastEquipped(EmblemUtility.EmblemItem emblem, int rank)
        {
            EmblemUtility.EmblemEquipped[] emblems = TBSOptionsCampaign.Instance.EquippedEmblems.Emblems;
            int num = 0;
            // Counts the equipped slots holding this emblem at this rank and compares that with
            // the owned count. Example: 3 owned with 2 equipped leaves 1, so true; 2 owned with 2
            // equipped gives false.
            for (int i = 0; i < emblems.Length; i++)
            {
                if ((this.m_emblemIndex == emblems[i].EmblemIndex) && (((int)emblems[i].EmblemRank) == rank))
                {
                    num++;
                }
            }
            return ((emblem.RankCount[rank] - num) > 0);
        }

        protected override bool MenuBoundingBoxContains(int menuIndex, Vector2 screenCoordinates, float radius)
        {
            // The back entry uses only its own box. Rank rows have empty-text menu items, so their
            // rank text and coin icon also count as hits.
            if (menuIndex == (base.m_menuItems.Count - 1))
            {
                return base.MenuBoundingBoxContains(menuIndex, screenCoordinates, radius);
            }
            return ((base.MenuBoundingBoxContains(menuIndex, screenCoordinates, radius) || this.m_rankTexts[menuIndex].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates, radius)) || this.m_rankIcons[menuIndex].m_emblemIcon.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates, radius));
        }

        protected override void OnSelected(int menuIndex)
        {
            // Set for every choice, including back. Only rank rows pass on a result, converting
            // the row index back to a rank with 3 - menuIndex.
            this.m_bDone = true;
            if (menuIndex < (base.m_menuItems.Count - 1))
            {
                (AngelXNA.Infrastructure.World.Instance.GameManager.GetDialog(typeof(DialogEmblemSelect)) as DialogEmblemSelect).ReceiveEmblemRaritySelect(this.m_emblemIndex, 3 - menuIndex, false);
            }
        }

        protected virtual void RefreshElements()
        {
            for (int i = 0; i < this.m_rankIcons.Count; i++)
            {
                // Updates only the count texts. The enabled state and colors come from
                // RefreshEnabledStatus.
                this.m_rankTexts[i].ReplaceFirstText(TBSOptionsCampaign.Instance.Emblems.EmblemCounts[this.m_emblemIndex].RankCount[3 - i].ToString());
            }
            this.RefreshEnabledStatus();
        }

        protected virtual void RefreshEnabledStatus()
        {
            // Menu items exist only after Start, so calls made before then, such as through the
            // Enabled setter, do nothing.
            if (((base.m_menuItems != null) && (this.m_rankIcons != null)) && (base.m_menuItems.Count > 0))
            {
                for (int i = 0; i < this.m_rankIcons.Count; i++)
                {
                    bool flag = this.HasEmblemsPastEquipped(TBSOptionsCampaign.Instance.Emblems.EmblemCounts[this.m_emblemIndex], 3 - i);
                    base.m_menuItems[i].Enabled = flag;
                    this.m_rankIcons[i].SetLocked(!flag);
                    // A row is usable only if an unequipped copy of that rank remains. Otherwise
                    // its item is disabled, its icon locked and its count shown in dark red.
                    this.m_rankTexts[i].Color = flag ? Color.White : Color.DarkRed;
                }
            }
        }

        protected override void Highlight(int index, bool bPlaySound)
        {
            base.Highlight(index, bPlaySound);
            // The back entry's index lies past the rank rows, so highlighting it leaves the
            // selector where it was.
            if ((base.m_curMenuIndex >= 0) && (base.m_curMenuIndex < this.m_rankIcons.Count))
            {
                this.m_selector.ScreenPosition = new Vector2(640f, this.m_rankIcons[base.m_curMenuIndex].GetScreenPosition().Y);
            }
        }

        protected virtual void SetupRenderQueue()
        {
            for (int i = 0; i < this.m_rankIcons.Count; i++)
            {
                this.m_rankIcons[i].Start("UI");
                AngelXNA.Infrastructure.World.Instance.Add(this.m_rankTexts[i], "UI");
            }
            AngelXNA.Infrastructure.World.Instance.Add(this.m_helpText, "UI");
            AngelXNA.Infrastructure.World.Instance.Add(this.m_selector, "UI");
        }

        public override void Start()
        {
            // The cues are set before base.Start so they are already in place when it runs.
            base.SoundCue_Start = "UI_Dialog_Enter";
            base.SoundCue_Stop = "UI_Dialog_Exit";
            base.Start();
            // One blank item per rank row is added before the back entry, so menu index i matches
            // list index i and back is always the last item.
            for (int i = 0; i < this.m_rankIcons.Count; i++)
            {
                base.AddMenuItem(0f, 0f, "", "");
            }
            base.AddMenuItem(0f, 575f, AllResources.FE_BACK, "ShowcardGothic");
            base.m_menuItems[base.m_menuItems.Count - 1].ClientDock = UIWidget.ClientDockType.MiddleCenter;
            float num2 = ((float)AngelXNA.Infrastructure.World.Instance.Camera.WindowHeight) / ((float)UIWidget.BaseWindowHeight);
            // 0x23f is 575, the Y given above. Half the base window height is taken off for the
            // middle-center dock, then the result is scaled by the ratio of real to base window
            // height. A window twice the base height therefore doubles the offset.
            base.m_menuItems[base.m_menuItems.Count - 1].ClientPosition = new Vector2(0f, (float)num2 * (0x23f - (UIWidget.BaseWindowHeight / 2)));
            // Runs after the items exist so the guard in RefreshEnabledStatus passes.
            this.SetupRenderQueue();
            this.RefreshEnabledStatus();
        }

        public override void Stop()
        {
            // Removes what SetupRenderQueue added before letting the base class tear down.
            AngelXNA.Infrastructure.World.Instance.Remove(this.m_selector);
            AngelXNA.Infrastructure.World.Instance.Remove(this.m_helpText);
            for (int i = 0; i < this.m_rankIcons.Count; i++)
            {
                this.m_rankIcons[i].Stop();
                AngelXNA.Infrastructure.World.Instance.Remove(this.m_rankTexts[i]);
            }
            base.Stop();
        }

        /// <summary>
        /// The empty override keeps the base class's background update from running for this
        /// dialog.
        /// </summary>
        protected override void UpdateBackground()
        {
        }

        public override bool Enabled
        {
            get => 
                base.Enabled;
            // Re-enabling refreshes which rows can be picked. Disabling changes nothing beyond the
            // base state.
            set
            {
                base.Enabled = value;
                if (value)
                {
                    this.RefreshEnabledStatus();
                }
            }
        }
    }
}
