using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    /// <summary>
    /// The turn clock of games with a time limit. It counts down from the limit for the player
    /// whose turn it is; when it runs out during a local player's turn, that turn ends.
    /// </summary>
    public class RoundTimer : TextActor
    {
        private static RoundTimer s_instance;
        public static RoundTimer Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new RoundTimer();
                return s_instance;
            }
        }

        private UnitOwner m_player;
        private float m_timeLeft;
        private bool m_bRunning;
        private bool m_bHasRunOut;

        public RoundTimer() : base("ShowcardGothicUIMed", "", Alignment.Center)
        {
        }

        /// <summary>
        /// Whether the last turn ended by running out of time.
        /// </summary>
        public bool HasRunOut
        {
            get { return m_bHasRunOut; }
        }

        public float TimeLeft
        {
            get { return m_timeLeft; }
        }

        /// <summary>
        /// Seconds of a limit; 0 for no limit, -1 for the "any" and "limited" choices of a search.
        /// </summary>
        public static int GetTimeLimitSeconds(ScreenPlayLevel.RoundTime limit)
        {
            switch (limit)
            {
                case ScreenPlayLevel.RoundTime.TwentySeconds: return 20;
                case ScreenPlayLevel.RoundTime.ThirtySeconds: return 30;
                case ScreenPlayLevel.RoundTime.FortyFiveSeconds: return 45;
                case ScreenPlayLevel.RoundTime.SixtySeconds: return 60;
                case ScreenPlayLevel.RoundTime.NinetySeconds: return 90;
                case ScreenPlayLevel.RoundTime.OneTwentySeconds: return 120;
                case ScreenPlayLevel.RoundTime.Any:
                case ScreenPlayLevel.RoundTime.Limited: return -1;
                default: return 0;
            }
        }

        /// <summary>
        /// The limit of a number of seconds; a number that is no limit choice gives None.
        /// </summary>
        public static ScreenPlayLevel.RoundTime GetTimeLimit(int seconds)
        {
            switch (seconds)
            {
                case 20: return ScreenPlayLevel.RoundTime.TwentySeconds;
                case 30: return ScreenPlayLevel.RoundTime.ThirtySeconds;
                case 45: return ScreenPlayLevel.RoundTime.FortyFiveSeconds;
                case 60: return ScreenPlayLevel.RoundTime.SixtySeconds;
                case 90: return ScreenPlayLevel.RoundTime.NinetySeconds;
                case 120: return ScreenPlayLevel.RoundTime.OneTwentySeconds;
                default: return ScreenPlayLevel.RoundTime.None;
            }
        }

        public void StartTurn(UnitOwner player, ScreenPlayLevel.RoundTime limit)
        {
            m_player = player;
            int seconds = GetTimeLimitSeconds(limit);
            m_bRunning = seconds > 0;
            m_timeLeft = seconds;
            m_bHasRunOut = false;
            Enabled = m_bRunning;
            DisplayString = m_bRunning ? seconds.ToString() : "";
        }

        public void EndTurn()
        {
            m_bRunning = false;
            DisplayString = "";
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            if (!Enabled || !m_bRunning)
                return;

            m_timeLeft -= (float)aTime.ElapsedGameTime.TotalSeconds;
            if (m_timeLeft <= 0.0f)
            {
                m_timeLeft = 0.0f;
                m_bRunning = false;
                m_bHasRunOut = true;
                if (m_player != null && !m_player.IsRemote && !UnitActionManager.Instance.HasActions())
                {
                    ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                    if (playScreen != null)
                        playScreen.EndTurn(false);
                }
            }
            DisplayString = ((int)System.Math.Ceiling(m_timeLeft)).ToString();

            Camera camera = World.Instance.Camera;
            if (camera != null)
                Position = camera.ScreenToWorld(new Vector2(camera.WindowWidth * 0.5f, 80.0f));
        }
    }
}
