/*
 * Runs the forge step for one emblem, where the player spends copies of one rank to gain one copy
 * of the next rank up. It reuses the rarity-select dialog's rank rows, drops its first row, and
 * adds four widgets to each remaining row: an arrow, a red cost label, the result rank's icon and
 * a "+1" label. Choosing a row opens DialogForgeConfirm. Confirming there broadcasts
 * CONFIRM_FORGE_STRING, which ReceiveMessage handles by changing the campaign emblem counts and
 * refreshing both this dialog and DialogEmblemForge. Start subscribes to that message and Stop
 * unsubscribes, so a confirm only reaches this dialog while it is running.
 */
using System;
using System.Collections.Generic;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using TBS.ScriptCommands;
using TBS.UI.Util;

namespace TBS
{
    class DialogEmblemForgeSelect : DialogEmblemRaritySelect, IMessageListener
    {
        #region CONSTANTS

        /// <summary>
        /// Red used for the "-N" cost labels while a row can be forged; disabled rows switch it to
        /// dark gray.
        /// </summary>
        private static readonly Color COMBINE_TEXT_COLOR = new Color(0xe5, 32, 32, 0xff);

        private const int BACKGROUND_SIZE_X_NEW = 800;
        private const int BACKGROUND_SIZE_Y_NEW = 690;

        /// <summary>
        /// Hides the base class constant, so every position computed in this class starts from x =
        /// 240.
        /// </summary>
        protected new const int BACKGROUND_POS_X_NEW = 240;

        private const int RANK_POS_X_NEW = BACKGROUND_POS_X_NEW + 300;
        private const int RANK_POS_Y_NEW = 216;

        private const int RANK_SIZE_X_NEW = 96;
        private const int RANK_SIZE_Y_NEW = 96;
        private const int RANK_PAD_X = 100;
        /// <summary>
        /// Rows are stacked one icon height apart, so row i sits at y = 216 + 96 * i; for example,
        /// row 2 is at y = 408.
        /// </summary>
        private const int RANK_PAD_Y_NEW = RANK_SIZE_Y_NEW;

        /// <summary>
        /// Moves each rank count 50 pixels left of its rank icon.
        /// </summary>
        private const Int32 TEXT_POS_OFFSET = -50;

        private const string COMBINE_ICON_PATH_NAME = "UI\\Emblems\\arrow_number";

        /// <summary>
        /// Lifts the floating -2 / +1 numbers 5 pixels above the labels they start from.
        /// </summary>
        private readonly Vector2 DAMAGE_OFFSET = new Vector2(0, -5);

        private const int HELP_TEXT_POS_X_NEW = 465;
        private const int HELP_TEXT_POS_Y_NEW = 483;

        private const string SELECTOR_PATH_NEW = "UI\\Emblems\\highlight_block_wider";
        private const int SELECTOR_SIZE_X_NEW = 434;
        private const int SELECTOR_SIZE_Y_NEW = 99;

        public const string CONFIRM_FORGE_STRING = "ConfirmForge";
        private const string FORGE_SOUND = "UI_RankingGetEmblem";

        #endregion

        #region VARIABLES, OBJECTS, PROPERTIES

        /// <summary>
        /// Row chosen in OnSelected, kept until the confirm message arrives in ReceiveMessage.
        /// </summary>
        protected int m_selectedIndex;

        /// <summary>
        /// The four lists run in parallel: entry i of each belongs to forge row i.
        /// </summary>
        protected List<UILabel> m_combineSprites = new List<UILabel>();
        protected List<UILabel> m_combineTexts = new List<UILabel>();
        protected List<EmblemIcon> m_resultIcons = new List<EmblemIcon>();
        protected List<UILabel> m_resultTexts = new List<UILabel>();

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Builds one row for every RankType value except one. Row i turns rank 2 - i into rank 3 -
        /// i, so the top row forges the highest source rank.
        /// </summary>
        public DialogEmblemForgeSelect(int emblemIndex) : base(emblemIndex)
        {
            //for arrow and number
            for (int i = 0; i < Enum.GetValues(typeof(EmblemUtility.RankType)).Length - 1; i++)
            {
                UILabel arrowLabel = new UILabel();
                arrowLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
                arrowLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
                arrowLabel.HorizontalAlignment = TextActor.Alignment.Center;
                arrowLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                // Centred on the background: 240 + 800 / 2 = 640. The cost text below is placed at
                // the same point, so it is drawn on top of the arrow.
                arrowLabel.ScreenPosition = new Vector2(BACKGROUND_POS_X_NEW + BACKGROUND_SIZE_X_NEW / 2, RANK_POS_Y_NEW + i * RANK_PAD_Y_NEW);
                arrowLabel.AddImage(COMBINE_ICON_PATH_NAME, new Vector2(RANK_SIZE_X_NEW, RANK_SIZE_Y_NEW));
                m_combineSprites.Add(arrowLabel);

                //for the rank text
                UILabel combineLabel = new UILabel();
                combineLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
                combineLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
                combineLabel.ScreenPosition = new Vector2(BACKGROUND_POS_X_NEW + BACKGROUND_SIZE_X_NEW / 2, RANK_POS_Y_NEW + i * RANK_PAD_Y_NEW);
                combineLabel.FontName = RANK_FONT;
                combineLabel.Color = COMBINE_TEXT_COLOR;
                combineLabel.DropShadowColor = Color.Black;
                combineLabel.HorizontalAlignment = TextActor.Alignment.Center;
                combineLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                // For example, row 0 shows the requirement for rank 2 with a leading minus sign.
                combineLabel.AddText("-" + EmblemUtility.RANK_FORGE_REQUIREMENTS[(2 - i)].ToString());
                m_combineTexts.Add(combineLabel);

                //add an emblem icon for the new symbol
                EmblemIcon resultIcon = new EmblemIcon((uint)m_emblemIndex, (EmblemUtility.RankType)(3 - i), false, false);
                // Placed 150 pixels right of the arrow, at x = 790.
                resultIcon.SetScreenPosition(new Vector2(BACKGROUND_POS_X_NEW + BACKGROUND_SIZE_X_NEW / 2 + 150, RANK_POS_Y_NEW + i * RANK_PAD_Y_NEW));
                resultIcon.SetScreenSize(new Vector2(RANK_SIZE_X_NEW, RANK_SIZE_Y_NEW));
                m_resultIcons.Add(resultIcon);

                //add the result +1 or damage
                UILabel damagetLabel = new UILabel();
                damagetLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
                damagetLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
                // Right-aligned at x = 740, so the "+1" ends just left of the result icon.
                damagetLabel.ScreenPosition = new Vector2(BACKGROUND_POS_X_NEW + BACKGROUND_SIZE_X_NEW / 2 + 100, RANK_POS_Y_NEW + i * RANK_PAD_Y_NEW);
                damagetLabel.FontName = RANK_FONT;
                damagetLabel.DropShadowColor = Color.Black;
                damagetLabel.HorizontalAlignment = TextActor.Alignment.Right;
                damagetLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                damagetLabel.AddText("+1");
                m_resultTexts.Add(damagetLabel);
            }
        }

        #endregion

        #region UPDATE, START, STOP

        /// <summary>
        /// ModifyBaseElements indexes the base rank lists, so it has to run after base.Start.
        /// RefreshEnabledStatus then colours the rows after the base rows have been removed and
        /// re-laid out.
        /// </summary>
        public override void Start()
        {
            base.Start();
            ModifyBaseElements();
            SetupText();
            RefreshEnabledStatus();
            Switchboard.Instance.Subscribe(CONFIRM_FORGE_STRING, this);  
        }

        /// <summary>
        /// Adds the four extra widgets of each row to the "UI" layer. Stop removes the same widgets
        /// again.
        /// </summary>
        protected override void SetupRenderQueue()
        {
            base.SetupRenderQueue();

            for (int i = 0; i < m_combineSprites.Count; i++)
            {
                World.Instance.Add(m_combineSprites[i], "UI");
                World.Instance.Add(m_combineTexts[i], "UI");
                m_resultIcons[i].Start("UI");
                World.Instance.Add(m_resultTexts[i], "UI");
            }
        }

        #endregion

        #region CLASS METHODS

        protected override void RefreshEnabledStatus()
        {
            // Skips the refresh until the base menu and rank lists exist and hold at least one
            // item.
            if (m_menuItems != null && m_rankIcons != null && m_menuItems.Count > 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    // A row is enabled only when the count of its source rank (2 - i) reaches that
                    // rank's forge requirement. All parts of a disabled row turn gray or locked.
                    Boolean bEnabled = TBSOptionsCampaign.Instance.Emblems.EmblemCounts[m_emblemIndex].RankCount[2 - i] >=  EmblemUtility.RANK_FORGE_REQUIREMENTS[2 - i];
                    m_menuItems[i].Enabled = bEnabled;
                    m_rankTexts[i].Color = bEnabled ? Color.White : Color.DarkGray;
                    m_rankIcons[i].SetLocked(!bEnabled);
                    m_combineTexts[i].Color = bEnabled ? COMBINE_TEXT_COLOR : Color.DarkGray;
                    m_combineSprites[i].SetImagesPartsColor(bEnabled ? Color.White : Color.DarkGray);
                    m_resultTexts[i].Color = bEnabled ? Color.White : Color.DarkGray;
                    m_resultIcons[i].SetLocked(!bEnabled);
                }
            }
        }

        /// <summary>
        /// Any owned copy of the rank counts here, whatever is equipped.
        /// </summary>
        protected override bool HasEmblemsPastEquipped(EmblemUtility.EmblemItem emblem, int rank)
        {
            return emblem.RankCount[rank] > 0;
        }

        /// <summary>
        /// Replaces the base layout with the wider forge layout. Removing entry 0 from the rank
        /// texts, rank icons and menu items shifts the remaining entries so that index i lines up
        /// with forge row i.
        /// </summary>
        private void ModifyBaseElements()
        {
            m_background.ScreenSize = new Vector2(BACKGROUND_SIZE_X_NEW, BACKGROUND_SIZE_Y_NEW);
            m_background.ScreenPosition = new Vector2(BACKGROUND_POS_X_NEW, 15);

            // The first row's text leaves the world and its icon is stopped before the lists drop
            // it, so nothing is left drawing.
            World.Instance.Remove(m_rankTexts[0]);
            m_rankIcons[0].Stop();
            m_rankTexts.RemoveAt(0);
            m_rankIcons.RemoveAt(0);
            m_menuItems.RemoveAt(0);

            for (int i = 0; i < m_rankTexts.Count; i++)
            {
                // Count text at x = 540 - 50 = 490, icon at x = 540, both on the row's y.
                m_rankTexts[i].ScreenPosition = new Vector2(RANK_POS_X_NEW + TEXT_POS_OFFSET, RANK_POS_Y_NEW + i * RANK_PAD_Y_NEW);
                m_rankIcons[i].SetScreenSize(new Vector2(RANK_SIZE_X_NEW, RANK_SIZE_Y_NEW));
                m_rankIcons[i].SetScreenPosition(new Vector2(BACKGROUND_POS_X_NEW + 300, RANK_POS_Y_NEW + i * RANK_PAD_Y_NEW));
            }

            // Swaps the selector image for the wider highlight block, so it can cover a whole
            // forge row.
            m_selector.Clear();
            m_selector.AddImage(SELECTOR_PATH_NEW, Color.Black, new Vector2(SELECTOR_SIZE_X_NEW, SELECTOR_SIZE_Y_NEW));

            m_helpText.ScreenPosition = new Vector2(HELP_TEXT_POS_X_NEW, HELP_TEXT_POS_Y_NEW);


        }

        private void SetupText()
        {
            m_title.ReplaceFirstText(Properties.AllResources.DLG_FORGE_EMBLEMS);
        }

        /// <summary>
        /// Moves the selector onto the highlighted row and shows help text for that row's result
        /// rank.
        /// </summary>
        protected override void Highlight(int index, Boolean bPlaySound)
        {
            base.Highlight(index, bPlaySound);
            if (m_curMenuIndex >= 0 && m_curMenuIndex < m_rankIcons.Count)
            {
                // Centres the selector on the row's arrow, which sits in the middle of the row.
                m_selector.ScreenPosition = m_combineSprites[m_curMenuIndex].ScreenPosition;
                m_selector.Visible = true;
                // Builds the resource name from the result rank 3 - index in upper case; index 1,
                // for example, reads the resource named after RankType value 2. The property is
                // looked up as non-public and static.
                string helpString = typeof(Properties.AllResources).GetProperty("DLG_FORGE_SELECT_HELP_" + ((EmblemUtility.RankType)(2 - m_curMenuIndex + 1)).ToString().ToUpper(), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null) as string;
                m_helpText.Clear();
                m_helpText.AddText(helpString);
            }
            else
            {
                m_selector.Visible = false;
                m_helpText.Clear();
                // With no row highlighted, the "none" help appears only when no row can be forged.
                if (!HasEnabledEmblems())
                {
                    m_helpText.AddText(Properties.AllResources.DLG_FORGE_SELECT_HELP_NONE);
                }
            }
}

        /// <summary>
        /// Rank count labels read RankCount[2 - i], matching the source rank of each forge row.
        /// </summary>
        protected override void RefreshElements()
        {
            for (int i = 0; i < m_rankTexts.Count; i++)
            {
                m_rankTexts[i].ReplaceFirstText(TBSOptionsCampaign.Instance.Emblems.EmblemCounts[m_emblemIndex].RankCount[2 - i].ToString());
            }
            RefreshEnabledStatus();
        }

        protected override void OnSelected(int menuIndex)
        {
            //special case where we want to go back to main dialog
            if (menuIndex == m_menuItems.Count - 1)
            {
                // The last menu item acts as back and closes this dialog.
                m_bDone = true;
            }
            else
            {
                m_bDone = false;
                // Stored so the confirm message can tell which row to forge.
                m_selectedIndex = menuIndex;
                World.Instance.GameManager.AddDialog(DialogForgeConfirm.Create());
            }
        }

        /// <summary>
        /// Carries out the forge once DialogForgeConfirm broadcasts its confirm message.
        /// </summary>
        public void ReceiveMessage(Message message)
        {
            if (message.Name == CONFIRM_FORGE_STRING)
            {
                // Ignores a stale or out-of-range row index.
                if (m_selectedIndex >= 0 && m_selectedIndex < m_menuItems.Count)
                {
                    // For example, row 0 takes 2 from RankCount[2] and adds 1 to RankCount[3].
                    TBSOptionsCampaign.Instance.Emblems.EmblemCounts[m_emblemIndex].RankCount[2 - m_selectedIndex] -= 2;
                    TBSOptionsCampaign.Instance.Emblems.EmblemCounts[m_emblemIndex].RankCount[3 - m_selectedIndex] += 1;
                    // Floating numbers start at the source count (-2) and at the "+1" label (+1).
                    DamageNumber.Damage(-2, m_rankTexts[m_selectedIndex].Position + DAMAGE_OFFSET, "UI");
                    DamageNumber.Heal(1, m_resultTexts[m_selectedIndex].Position + DAMAGE_OFFSET, "UI");
                    World.Instance.SoundManager.PlayInGameSound(FORGE_SOUND, null);
                    m_bDone = false;
                    // Refreshing the elements also re-runs RefreshEnabledStatus, so a row whose
                    // count falls below its requirement is disabled before the highlight is
                    // redrawn.
                    RefreshElements();
                    Highlight(m_selectedIndex, false);
                    (World.Instance.GameManager.GetDialog(typeof(DialogEmblemForge)) as DialogEmblemForge).RefreshRankCounts(m_emblemIndex);
                }
            }
        }

        protected override bool MenuBoundingBoxContains(int menuIndex, Vector2 screenCoordinates, float radius)
        {
            // The back item keeps the base hit test only.
            if (menuIndex == m_menuItems.Count - 1)
            {
                return base.MenuBoundingBoxContains(menuIndex, screenCoordinates, radius);
            }

            // Forge rows also accept hits on the rank icon, arrow, "+1" label and result icon, so
            // the whole row can be clicked.
            if (base.MenuBoundingBoxContains(menuIndex, screenCoordinates, radius) ||
                m_rankIcons[menuIndex].m_emblemIcon.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates, radius) ||
                m_combineSprites[menuIndex].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates, radius) ||
                m_resultTexts[menuIndex].ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates, radius) ||
                m_resultIcons[menuIndex].m_emblemIcon.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates, radius))
            {
                return true;
            }

            return false;

        }

        public override void Stop()
        {
            // Unsubscribes and removes this class's widgets. It then asks DialogEmblemForge to
            // refresh its icon for this emblem, which has to be open in the game manager.
            base.Stop();
            Switchboard.Instance.Unsubscribe(CONFIRM_FORGE_STRING, this);
            for (int i = 0; i < m_combineSprites.Count; i++)
            {
                World.Instance.Remove(m_combineSprites[i]);
                World.Instance.Remove(m_combineTexts[i]);
                m_resultIcons[i].Stop();
                World.Instance.Remove(m_resultTexts[i]);
            }
            (World.Instance.GameManager.GetDialog(typeof(DialogEmblemForge)) as DialogEmblemForge).RefreshEmblemIcon(m_emblemIndex);
        }

        /// <summary>
        /// DebugDraw has no body, so Update does the same as the base class.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            DebugDraw();
        }

        protected void DebugDraw()
        {
        }

        #endregion
    }
}
