/*
 * Shows the second buy-game page: a centered title and six centered labels on a background sprite,
 * arranged as three question-and-answer pairs across three columns. Create reuses one shared
 * instance and resets its mode and player on each call. Start adds the six labels and the title to
 * the "UI" layer after the base starts, and Stop removes them. Next queues the third page.
 */
using System.Collections.Generic;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using TBS.Properties;


namespace TBS
{
    public class DialogBuyGame2 : DialogBuyGame
    {
        static DialogBuyGame2 s_instance = null;
        public static DialogBuyGame2 Create(PlayerIndex player, bool bShowExit)
        {
            if (s_instance == null)
            {
                s_instance = new DialogBuyGame2();
            }
            s_instance.m_mode = bShowExit ? ButtonMode.ExitBuyNext : ButtonMode.LaterBuyNext;

            s_instance.PlayerIndex = player;
            return s_instance;
        }

        private UILabel m_title;
        List<UILabel> m_quotes = new List<UILabel>(6);

        private DialogBuyGame2()
        {
            m_bkgd.SetSprite("UI\\upsell_2");

            m_title = new UILabel();
            m_title.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_title.FontName = "TargetLabel";
            m_title.Color = Color.White;
            m_title.HorizontalAlignment = TextActor.Alignment.Center;
            m_title.AddText(AllResources.DLG_BUY2_TITLE);
            m_title.LineSpacing = -10;

            // Even indices hold the questions and are white, while odd indices hold the matching
            // answers in the header color from page one. Index 2k and index 2k+1 therefore form
            // one pair.
            for (int i = 0; i < 6; ++i)
            {
                UILabel lbl = new UILabel();
                lbl.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
                lbl.FontName = "ShowcardGothicUISmall";
                lbl.LineSpacing = -5;
                
                if (i % 2 == 0)
                {
                    lbl.Color = Color.White;
                }
                else
                {
                    lbl.Color = new Color(246, 243, 172);
                }
                lbl.HorizontalAlignment = TextActor.Alignment.Center;

                m_quotes.Add(lbl);
            }

            m_quotes[0].AddText(AllResources.DLG_BUY2_Q1);
            m_quotes[1].AddText(AllResources.DLG_BUY2_A1);
            m_quotes[2].AddText(AllResources.DLG_BUY2_Q2);
            m_quotes[3].AddText(AllResources.DLG_BUY2_A2);
            m_quotes[4].AddText(AllResources.DLG_BUY2_Q3);
            m_quotes[5].AddText(AllResources.DLG_BUY2_A3);


            // Each answer sits below its question in the same column, at x 227, 640 and 1048. The
            // answers are 78, 78 and 105 pixels lower: 250 to 328, 178 to 256 and 250 to 355.
            m_quotes[1].ScreenPosition = new Vector2(227, 328);
            m_quotes[3].ScreenPosition = new Vector2(640, 256);
            m_quotes[5].ScreenPosition = new Vector2(1048, 355);
            m_quotes[0].ScreenPosition = new Vector2(227, 250);
            m_quotes[2].ScreenPosition = new Vector2(640, 178);
            m_quotes[4].ScreenPosition = new Vector2(1048, 250);

            m_contLabel.ScreenPosition = new Vector2(1170, 600);
            m_exitLabel.ScreenPosition = new Vector2(420, 600);
            m_buyLabel.ScreenPosition = new Vector2(865, 600);
            m_title.ScreenPosition = new Vector2(640, 73);

        }
        public override void Start()
        {
            base.Start();
            for (int i = 0; i < m_quotes.Count; ++i)
            {
                World.Instance.Add(m_quotes[i], "UI");
            }
            World.Instance.Add(m_title, "UI");

        }
        public override void Stop()
        {
            base.Stop();
            for (int i = 0; i < m_quotes.Count; ++i)
            {
                World.Instance.Remove(m_quotes[i]);
            }
            World.Instance.Remove(m_title);
        }
        protected override void Next(int controllerIndex)
        {
            base.Next(controllerIndex);
            // Here the player for the next page is the controller index passed in, cast to
            // PlayerIndex, rather than this dialog's PlayerIndex. The exit choice again follows
            // this page's mode.
            World.Instance.GameManager.AddDialog(
                DialogBuyGame3.Create((PlayerIndex)controllerIndex, this.m_mode == ButtonMode.ExitBuyNext)
                );
        }
    }
}
