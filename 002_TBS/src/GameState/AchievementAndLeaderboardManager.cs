using AngelXNA.UI;

namespace TBS
{
    /// <summary>
    /// Keeps the start menu's versus entry, the label the async game notifications are shown
    /// beside.
    /// </summary>
    public class AchievementAndLeaderboardManager
    {
        private static AchievementAndLeaderboardManager s_instance;

        public static AchievementAndLeaderboardManager Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new AchievementAndLeaderboardManager();
                return s_instance;
            }
        }

        private UILabel m_versusLabel;

        public UILabel VersusLabel
        {
            get { return m_versusLabel; }
        }

        public void RegisterVersusLabel(UILabel label)
        {
            m_versusLabel = label;
        }
    }
}
