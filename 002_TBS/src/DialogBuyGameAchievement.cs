/*
 * A buy-game prompt tied to an achievement, always in LaterBuy mode: exit reads as later and only
 * closes, there is no next label, and Space buys. It adds an achievement title label and a subtext
 * label, and moves the base buy and exit labels closer together with a bigger font. Create reuses
 * one instance, resetting the mode and controller on each call. Start and Stop add and remove the
 * two extra labels after the base has handled its own widgets and input.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Actors;

namespace TBS
{
	public class DialogBuyGameAchievement : DialogBuyGame
	{
        private static DialogBuyGameAchievement s_instance;

        //Labels for stuff that isn't in DialogBuyGame
        UILabel m_achieveLabel;
        UILabel m_warningLabel;

        public static DialogBuyGameAchievement Create(PlayerIndex player)
        {
            if (s_instance == null)
            {
                s_instance = new DialogBuyGameAchievement();
            }

            // Set on every Create so the base Start and Stop read LaterBuy.
            s_instance.m_mode = ButtonMode.LaterBuy;

            s_instance.PlayerIndex = player;

            return s_instance;
        }


        private DialogBuyGameAchievement()
        {
            // Uses the same background sprite path as the base.
            m_bkgd.SetSprite("UI/buygame");

            m_achieveLabel = new UILabel();
            m_achieveLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_achieveLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_achieveLabel.Color = Color.Black;
            m_achieveLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_achieveLabel.LineSpacing = -25;
            m_achieveLabel.AddText(Properties.AllResources.DLG_BUY_ACHIEVEMENT);

            m_warningLabel = new UILabel();
            m_warningLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_warningLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_warningLabel.FontName = "ShowcardGothicUIMed";
            m_warningLabel.Color = Color.Black;
            m_warningLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_warningLabel.ScreenPosition = new Vector2(857f, 410f);
            m_warningLabel.AddText(Properties.AllResources.DLG_BUY_CHEEVO_SUBTEXT);
            m_warningLabel.LineSpacing = -10;

            m_buyLabel.FontName = "ShowcardGothicUIBig";
            m_exitLabel.FontName = "ShowcardGothicUIBig";
            m_achieveLabel.FontName = "IGMenuTitle";
            
            // Places both button labels at Y 560 instead of the base 670, with exit at X 700 and
            // buy at X 1050.
            m_buyLabel.ScreenPosition = new Vector2(1050, 560);
            m_exitLabel.ScreenPosition = new Vector2(700, 560);
            m_achieveLabel.ScreenPosition = new Vector2(790, 170);

        }

        public override void Start()
        {
            base.Start();
            // Added after the base widgets and bindings are in place.
            World.Instance.Add(m_achieveLabel, "UI");
            World.Instance.Add(m_warningLabel, "UI");
        }

        public override void Stop()
        {
            base.Stop();
            // Removed after the base Stop, which has already run the trial achievement processing.
            World.Instance.Remove(m_achieveLabel);
            World.Instance.Remove(m_warningLabel);
        }
	}
} // namespace TBS
