using System;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    /// <summary>
    /// The scroll at the side of the screen for the player whose turn it is: his rice and the
    /// offense and defense of his selected unit. It sits at the left or right edge (Location) and is
    /// hidden when the location is None, when a script disables it or when the user put it away.
    /// Rice counts toward the player's amount over time; SyncRice shows the amount at once.
    /// </summary>
    public class PlayerScroll : Actor
    {
        public enum LocationType
        {
            None,
            Left,
            Right,
        }

        const string FONT_NAME = "ShowcardGothicUIMed";
        const string DEFAULT_LAYER = "PlayerScroll";
        const float RICE_COUNT_PER_SECOND = 200.0f;
        const float SCREEN_MARGIN = 20.0f;
        const float LINE_HEIGHT = 30.0f;

        private static PlayerScroll s_instance;
        public static PlayerScroll Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new PlayerScroll();
                return s_instance;
            }
        }

        /// <summary>
        /// False until the scroll has been made for a level.
        /// </summary>
        public static bool IsAvailable()
        {
            return s_instance != null;
        }

        private LocationType m_location = LocationType.None;
        private bool m_bIsRendering;
        private float m_displayRice;
        private UnitOwner m_player;
        private TextActor m_riceWidget;
        private TextActor m_offenseWidget;
        private TextActor m_defenseWidget;

        public PlayerScroll()
        {
            m_riceWidget = new TextActor(FONT_NAME, "");
            m_offenseWidget = new TextActor(FONT_NAME, "");
            m_defenseWidget = new TextActor(FONT_NAME, "");
            ShowRice = true;
        }

        public LocationType Location
        {
            get { return m_location; }
            set { m_location = value; }
        }

        /// <summary>
        /// True only while the scroll draws; actors drawn into it skip their world-only effects.
        /// </summary>
        public bool IsRendering
        {
            get { return m_bIsRendering; }
        }

        public bool ScriptDisableScroll { get; set; }

        /// <summary>
        /// Set when the user put the scroll away; cleared at each turn start.
        /// </summary>
        public bool UserOverride { get; set; }

        public bool ShowRice { get; set; }

        public Actor OffenseWidget
        {
            get { return m_offenseWidget; }
        }

        public Actor DefenseWidget
        {
            get { return m_defenseWidget; }
        }

        public bool IsShown
        {
            get { return Visible && m_location != LocationType.None && !ScriptDisableScroll && !UserOverride; }
        }

        public void UpdateLayer(string layerName)
        {
            if (IsAddedToWorld)
                World.Instance.UpdateLayer(this, layerName);
        }

        public void RestoreDefaultLayer()
        {
            UpdateLayer(DEFAULT_LAYER);
        }

        public void SyncRice()
        {
            m_player = ScreenPlayLevel.GetPlayer();
            if (m_player != null)
                m_displayRice = m_player.Rice;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            if (!Enabled)
                return;

            UnitOwner player = ScreenPlayLevel.GetPlayer();
            if (player != m_player)
            {
                m_player = player;
                SyncRice();
            }

            if (m_player != null)
            {
                float dt = (float)aTime.ElapsedGameTime.TotalSeconds;
                float step = RICE_COUNT_PER_SECOND * dt;
                if (Math.Abs(m_player.Rice - m_displayRice) <= step)
                    m_displayRice = m_player.Rice;
                else
                    m_displayRice += Math.Sign(m_player.Rice - m_displayRice) * step;
            }
            m_riceWidget.DisplayString = (ShowRice && m_player != null) ? ((int)m_displayRice).ToString() : "";

            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            m_offenseWidget.DisplayString = u != null ? u.OffenseStat.ToString() : "";
            m_defenseWidget.DisplayString = u != null ? u.DefenseStat.ToString() : "";

            PlaceWidgets();
        }

        private void PlaceWidgets()
        {
            Camera camera = World.Instance.Camera;
            if (camera == null)
                return;
            float x = (m_location == LocationType.Right) ? camera.WindowWidth - SCREEN_MARGIN * 4 : SCREEN_MARGIN;
            float y = camera.WindowHeight * 0.5f;
            m_riceWidget.Position = camera.ScreenToWorld(new Vector2(x, y - LINE_HEIGHT));
            m_offenseWidget.Position = camera.ScreenToWorld(new Vector2(x, y));
            m_defenseWidget.Position = camera.ScreenToWorld(new Vector2(x, y + LINE_HEIGHT));
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (!IsShown)
                return;

            m_bIsRendering = true;
            m_riceWidget.Render(aCamera, aDevice);
            m_offenseWidget.Render(aCamera, aDevice);
            m_defenseWidget.Render(aCamera, aDevice);
            m_bIsRendering = false;
        }
    }
}
