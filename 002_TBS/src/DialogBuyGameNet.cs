/*
 * Shows a buy-game dialog with a background sprite, a title label and a smaller subtext label, and
 * gives the base buy and exit labels a big font. Create takes no exit flag: it reuses one shared
 * instance, always sets LaterBuy mode and then sets the player. Start and Stop add and remove the
 * two extra labels on the "UI" layer after the base calls.
 */
using System.Collections.Generic;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using TBS.Properties;


namespace TBS
{
    public class DialogBuyGameNet : DialogBuyGame
    {
        static DialogBuyGameNet s_instance = null;
        public static DialogBuyGameNet Create(PlayerIndex player)
        {
            if (s_instance == null)
            {
                s_instance = new DialogBuyGameNet();
            }
            s_instance.m_mode = ButtonMode.LaterBuy;

            s_instance.PlayerIndex = player;
            return s_instance;
        }

        private UILabel m_achieveLabel;
        private UILabel m_warningLabel;

        private DialogBuyGameNet()
        {
            m_bkgd.SetSprite("UI/buygame");
            m_achieveLabel = new UILabel();
            m_achieveLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_achieveLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_achieveLabel.Color = Color.Black;
            
            m_achieveLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            m_achieveLabel.LineSpacing = -25;
            m_achieveLabel.AddText(AllResources.DLG_BUY_NET);

            m_warningLabel = new UILabel();
            m_warningLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_warningLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_warningLabel.FontName = "ShowcardGothicUIMed";
            m_warningLabel.Color = Color.Black;
            m_warningLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
            // The subtext sits at x 857, y 410, below the title at x 790, y 170. Buy and exit
            // share the y 560 row, at x 1050 and x 700.
            m_warningLabel.ScreenPosition = new Vector2(857, 410);
            m_warningLabel.AddText(AllResources.DLG_BUY_NET_SUBTEXT);
            m_warningLabel.LineSpacing = -10;
            
            // Only this dialog changes the buy and exit fonts, and the continue label is not
            // positioned here.
            m_buyLabel.FontName = "ShowcardGothicUIBig";
            m_exitLabel.FontName = "ShowcardGothicUIBig";
            m_achieveLabel.FontName = "IGMenuTitle";
            m_buyLabel.ScreenPosition = new Vector2(1050, 560);
            m_exitLabel.ScreenPosition = new Vector2(700, 560);
            m_achieveLabel.ScreenPosition = new Vector2(790, 170);
        }

        public override void Start()
        {
            base.Start();
            World.Instance.Add(m_achieveLabel, "UI");
            World.Instance.Add(m_warningLabel, "UI");
        }

        public override void Stop()
        {
            base.Stop();
            World.Instance.Remove(m_achieveLabel);
            World.Instance.Remove(m_warningLabel);
        }

    }
}
