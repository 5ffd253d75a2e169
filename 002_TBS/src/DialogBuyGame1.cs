/*
 * Shows the first page of a buy-game sequence: a background sprite, a title, a header and five
 * text labels in one column, plus positions for the base dialog's buy, exit and continue labels.
 * Create hands out one shared instance, which builds its labels once and then only resets the
 * button mode and player on each call. Start adds this page's seven labels to the world's "UI"
 * layer after the base dialog starts, and Stop removes the same seven. Next hands control to the
 * second page, carrying over the player and whether the exit choice is shown.
 */
using System.Collections.Generic;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class DialogBuyGame1 : DialogBuyGame
    {
        /// <summary>
        /// The first Create call builds the instance, and every later call reuses it, so the
        /// constructor's labels and layout are made only once.
        /// </summary>
        static DialogBuyGame1 s_instance = null;
        public static Dialog Create(PlayerIndex player, bool bShowExit)
        {
            if (s_instance == null)
            {
                s_instance = new DialogBuyGame1();
            }
            // The mode is reset on every call because the instance is shared. True for bShowExit
            // gives ExitBuyNext and false gives LaterBuyNext, and Next reads the mode back to
            // choose the following page's mode.
            s_instance.m_mode = bShowExit ? ButtonMode.ExitBuyNext : ButtonMode.LaterBuyNext;

            s_instance.PlayerIndex = player;
            return s_instance;
        }

        private UILabel m_title;
        private UILabel m_header;

        private UILabel m_b1;
        private UILabel m_b2;
        private UILabel m_b3;
        private UILabel m_b4;
        private UILabel m_b5;



        private DialogBuyGame1()
        {
            m_bkgd.SetSprite("UI\\upsell_1");
            m_title = new UILabel();
            m_header = new UILabel();
            m_b1 = new UILabel();
            m_b2 = new UILabel();
            m_b3 = new UILabel();
            m_b4 = new UILabel();
            m_b5 = new UILabel();

            // The five labels sit at x 695 (XOFFS is 0) and step down by OFFS from BASEY. That
            // gives y values of 250, 310, 370, 430 and 490.
            int OFFS = 60;
            int XOFFS = 0;
            int BASEY = 250;
            m_b1.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_b2.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_b3.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_b4.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_b5.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;

            m_header.FontName = "ShowcardGothicUIBig";
            m_b1.FontName = "ShowcardGothicUIMed";
            m_b2.FontName = "ShowcardGothicUIMed";
            m_b3.FontName = "ShowcardGothicUIMed";
            m_b4.FontName = "ShowcardGothicUIMed";
            m_b5.FontName = "ShowcardGothicUIMed";
            m_b1.LineSpacing = -7;
            m_b2.LineSpacing = -7;
            m_b3.LineSpacing = -7;
            m_b4.LineSpacing = -7;
            m_b5.LineSpacing = -7;


            m_title.FontName = "TargetLabel";
            m_title.Color = Color.White;
            m_title.AddText(AllResources.DLG_BUY1_DOWNLOAD);
            m_title.LineSpacing = -10;

            m_header.Color = new Color(246, 243, 172);
            m_header.ScreenPosition = new Vector2(675, 200);
            m_header.AddText(AllResources.DLG_BUY1_H1);

            m_b1.Color = Color.White;
            m_b1.ScreenPosition = new Vector2(695 + XOFFS, BASEY);
            m_b1.AddText(AllResources.DLG_BUY1_B1);
            m_b2.Color = Color.White;
            m_b2.ScreenPosition = new Vector2(695 + XOFFS, BASEY + OFFS);
            m_b2.AddText(AllResources.DLG_BUY1_B2);
            m_b3.Color = Color.White;
            m_b3.ScreenPosition = new Vector2(695 + XOFFS, BASEY + OFFS * 2);
            m_b3.AddText(AllResources.DLG_BUY1_B3);
            m_b4.Color = Color.White;
            m_b4.ScreenPosition = new Vector2(695 + XOFFS, BASEY + OFFS * 3);
            m_b4.AddText(AllResources.DLG_BUY1_B4);
            m_b5.Color = Color.White;
            m_b5.ScreenPosition = new Vector2(695 + XOFFS, BASEY + OFFS * 4);
            m_b5.AddText(AllResources.DLG_BUY1_B5);

            m_title.ScreenPosition = new Vector2(550, 90);

            // When WantsMultiLine is true for the unlock text, the buy label is placed at y 600
            // instead of 620. That is 20 pixels higher, while the exit and continue labels stay on
            // the 620 row.
            if (DialogBuyGame1.WantsMultiLine(AllResources.UI_UNLOCK_FULL_GAME))
            {
                m_buyLabel.ScreenPosition = new Vector2(865, 600);
            }
            else
            {
                m_buyLabel.ScreenPosition = new Vector2(865, 620);
            }
            
            m_exitLabel.ScreenPosition = new Vector2(420, 620);
            m_contLabel.ScreenPosition = new Vector2(1170, 620);

        }
        /// <summary>
        /// The base Next runs first, and then the second page is queued for this dialog's
        /// PlayerIndex. That page shows the exit choice only when this page is in ExitBuyNext mode.
        /// </summary>
        protected override void Next(int controllerIndex)
        {
            base.Next(controllerIndex);
            World.Instance.GameManager.AddDialog(
                DialogBuyGame2.Create(PlayerIndex, this.m_mode == ButtonMode.ExitBuyNext)
                );
        }
        public override void Start()
        {
            // base.Start runs before the labels are added. Stop mirrors this order and removes
            // exactly the labels added here.
            base.Start();
            World.Instance.Add(m_title, "UI");
            World.Instance.Add(m_header, "UI");
            World.Instance.Add(m_b1, "UI");
            World.Instance.Add(m_b2, "UI");
            World.Instance.Add(m_b3, "UI");
            World.Instance.Add(m_b4, "UI");
            World.Instance.Add(m_b5, "UI");

        }
        public override void Stop()
        {
            base.Stop();
            World.Instance.Remove(m_title);
            World.Instance.Remove(m_header);
            World.Instance.Remove(m_b1);
            World.Instance.Remove(m_b2);
            World.Instance.Remove(m_b3);
            World.Instance.Remove(m_b4);
            World.Instance.Remove(m_b5);
        }
    }
}
