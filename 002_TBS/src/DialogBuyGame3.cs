/*
 * Shows the third and last buy-game page: a centered title, a right-aligned prompt and twelve
 * centered award labels on a background sprite, with the continue label given new text. Create
 * reuses one shared instance and resets its mode and player on each call. Start adds the labels to
 * the "UI" layer and shows or hides the continue label to match the current mode, and Stop removes
 * what Start added. Next passes on to the base dialog only in ExitBuyNext mode, and it queues no
 * further page.
 */
using System.Collections.Generic;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class DialogBuyGame3 : DialogBuyGame
    {
        /// <summary>
        /// This sets both the list's starting capacity and how many award labels the constructor
        /// creates. The twelve ScreenPosition and AddText lines below index 0 to 11 directly, so
        /// changing this value means changing those lines too.
        /// </summary>
        private const int NUMQUOTES = 12;
    
        static DialogBuyGame3 s_instance = null;
        public static DialogBuyGame3 Create(PlayerIndex player, bool bShowExit)
        {
            if (s_instance == null)
            {
                s_instance = new DialogBuyGame3();
            }
            s_instance.m_mode = bShowExit ? ButtonMode.ExitBuyNext : ButtonMode.LaterBuyNext;

            s_instance.PlayerIndex = player;
            return s_instance;
        }

        private UILabel m_title;
        private UILabel m_prompt;
        List<UILabel> m_awards = new List<UILabel>(NUMQUOTES);

        private DialogBuyGame3()
        {
            m_bkgd.SetSprite("UI\\upsell_3");
            // Only this page, among the buy pages, replaces the continue label's text.
            m_contLabel.Text = AllResources.DLG_BUY_CONTINUE;

            m_title = new UILabel();
            m_prompt = new UILabel();
            m_title.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_prompt.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;

            // The prompt takes the font returned by GetButtonLabelFont, so it is set in the same
            // font as that method gives for button labels.
            m_prompt.FontName = GetButtonLabelFont();

            m_title.FontName = "TargetLabel";
            m_title.Color = Color.White;
            m_title.HorizontalAlignment = TextActor.Alignment.Center;
            m_title.AddText(AllResources.DLG_BUY3_TITLE);
            m_title.LineSpacing = -10;

            m_prompt.Color = Color.White;
            m_prompt.HorizontalAlignment = TextActor.Alignment.Right;
            m_prompt.AddText(AllResources.DLG_BUY3_PROMPT);

            for (int i = 0; i < NUMQUOTES; ++i)
            {
                UILabel lbl = new UILabel();
                lbl.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
                lbl.LineSpacing = -6;
                // Indices 0 to 3 form the top row and use the small font. The eight labels in the
                // lower rows use the tiny font.
                if (i < 4)
                {
                    lbl.FontName = "ShowcardGothicUISmall";
                }
                else
                {
                    lbl.FontName = "ShowcardGothicUITiny";
                }
                lbl.Color = Color.White;
                lbl.HorizontalAlignment = TextActor.Alignment.Center;
                lbl.VerticalAlignment = UILabel.VerticalAlignmentType.Center;

                m_awards.Add(lbl);
            }

            // The labels form three rows: four near y 208 to 215, three near y 358 to 360, and
            // five at y 490. Each label is centered both horizontally and vertically on its point.
            m_awards[0].ScreenPosition = new Vector2(180, 215);
            m_awards[1].ScreenPosition = new Vector2(498, 208);
            m_awards[2].ScreenPosition = new Vector2(808, 208);
            m_awards[3].ScreenPosition = new Vector2(1108, 215);
            m_awards[4].ScreenPosition = new Vector2(375, 360);
            m_awards[5].ScreenPosition = new Vector2(648, 358);
            m_awards[6].ScreenPosition = new Vector2(923, 360);
            m_awards[7].ScreenPosition = new Vector2(192, 490);
            m_awards[8].ScreenPosition = new Vector2(415, 490);
            m_awards[9].ScreenPosition = new Vector2(641, 490);
            m_awards[10].ScreenPosition = new Vector2(866, 490);
            m_awards[11].ScreenPosition = new Vector2(1088, 490);


            // When the unlock text wants multiple lines, the buy label rises from y 620 to 600. On
            // this page it sits at x 1170, where pages one and two put continue, because continue
            // moves to x 750.
            if (DialogBuyGame3.WantsMultiLine(AllResources.UI_UNLOCK_FULL_GAME))
            {
                m_buyLabel.ScreenPosition = new Vector2(1170, 600);
            }
            else
            {
                m_buyLabel.ScreenPosition = new Vector2(1170, 620);
            }

            m_exitLabel.ScreenPosition = new Vector2(420, 620);
            m_contLabel.ScreenPosition = new Vector2(750, 620);
            m_title.ScreenPosition = new Vector2(640, 73);
            m_prompt.ScreenPosition = new Vector2(1045, 555);

            m_awards[0].AddText(AllResources.DLG_BUY3_B1);
            m_awards[1].AddText(AllResources.DLG_BUY3_B2);
            m_awards[2].AddText(AllResources.DLG_BUY3_B3);
            m_awards[3].AddText(AllResources.DLG_BUY3_B4);
            m_awards[4].AddText(AllResources.DLG_BUY3_B5);
            m_awards[5].AddText(AllResources.DLG_BUY3_B6);
            m_awards[6].AddText(AllResources.DLG_BUY3_B7);
            m_awards[7].AddText(AllResources.DLG_BUY3_B8);
            m_awards[8].AddText(AllResources.DLG_BUY3_B9);
            m_awards[9].AddText(AllResources.DLG_BUY3_B10);
            m_awards[10].AddText(AllResources.DLG_BUY3_B11);
            m_awards[11].AddText(AllResources.DLG_BUY3_B12);
        }
        public override void Start()
        {
            base.Start();
            for (int i = 0; i < m_awards.Count; ++i)
            {
                World.Instance.Add(m_awards[i], "UI");
            }
            World.Instance.Add(m_title, "UI");
            World.Instance.Add(m_prompt, "UI");

            // Both branches set visibility and enablement because the shared instance keeps these
            // settings between uses. LaterBuy and LaterBuyNext hide and disable continue, while
            // every other mode shows and enables it.
            if (m_mode == ButtonMode.LaterBuy || m_mode == ButtonMode.LaterBuyNext)
            {
                m_contLabel.Visible = false;
                m_contLabel.Enabled = false;
            }
            else
            {
                m_contLabel.Visible = true;
                m_contLabel.Enabled = true;
            }



        }
        public override void Stop()
        {
            base.Stop();
            for (int i = 0; i < m_awards.Count; ++i)
            {
                World.Instance.Remove(m_awards[i]);
            }
            World.Instance.Remove(m_title);
            World.Instance.Remove(m_prompt);
        }
        protected override void Next(int controllerIndex)
        {
            // In LaterBuyNext mode Next does nothing, not even the base handling. Only ExitBuyNext
            // reaches base.Next.
            if (m_mode == ButtonMode.ExitBuyNext)
            {
                base.Next(controllerIndex);
            }
        }
    }
}
