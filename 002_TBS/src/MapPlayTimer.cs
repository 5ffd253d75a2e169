using System;
using AngelXNA.Level;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    /// <summary>
    /// The clock of a campaign level: counts the time spent playing rounds and keeps it in the
    /// level (TerritoryMap.PlayTime), so a saved game goes on from where it was. It shows as
    /// "mm:ss" (or "h:mm:ss") beside its caption while the player's campaign timer setting is on.
    /// </summary>
    public class MapPlayTimer : UILabel
    {
        private static MapPlayTimer s_instance;
        public static MapPlayTimer Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MapPlayTimer();
                return s_instance;
            }
        }

        private UILabel m_label;
        private float m_time;

        public MapPlayTimer()
        {
            FontName = "ShowcardGothicUIMed";
            m_label = new UILabel();
            m_label.FontName = "ShowcardGothicUIMed";
            m_label.Text = Properties.AllResources.UI_SETTINGS_CAMPAIGNTIMER;
            UserSettingOn = true;
        }

        /// <summary>
        /// The caption drawn beside the time.
        /// </summary>
        public UILabel Label
        {
            get { return m_label; }
        }

        /// <summary>
        /// The player's choice to see the timer, for this session.
        /// </summary>
        public bool UserSettingOn { get; set; }

        /// <summary>
        /// Seconds played on this level.
        /// </summary>
        public float Time
        {
            get { return m_time; }
            set
            {
                m_time = value;
                TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
                if (map != null)
                    map.PlayTime = value;
            }
        }

        public void StartGame()
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            m_time = (map != null) ? map.PlayTime : 0.0f;
            UserSettingOn = TBSOptionsCampaign.Instance.CampaignTimerEnabled;
            Text = FormatTime(m_time);
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            if (ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                Time = m_time + (float)aTime.ElapsedGameTime.TotalSeconds;
            }
            Text = FormatTime(m_time);
        }

        public override void Render(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
        {
            if (!UserSettingOn)
                return;
            base.Render(aCamera, aDevice);
        }

        /// <summary>
        /// 125 s gives "02:05"; 3725 s gives "1:02:05".
        /// </summary>
        public static string FormatTime(float seconds)
        {
            int secs = (int)seconds;
            if (secs >= 3600)
                return String.Format("{0}:{1:00}:{2:00}", secs / 3600, (secs / 60) % 60, secs % 60);
            return String.Format("{0:00}:{1:00}", (secs / 60) % 60, secs % 60);
        }
    }
}
