using System.Collections.Generic;

namespace AngelXNA.Util
{
    /// <summary>
    /// Posts scores to the online leaderboards. No leaderboard service is reached from here:
    /// each board keeps the last score posted to it, with its tag, for this run.
    /// </summary>
    public class GameHelper
    {
        private struct ScoreEntry
        {
            public long m_score;
            public string m_tag;
        }

        private static GameHelper s_instance = new GameHelper();
        public static GameHelper Instance
        {
            get { return s_instance; }
        }

        private Dictionary<string, ScoreEntry> m_scores = new Dictionary<string, ScoreEntry>();

        private GameHelper()
        {
        }

        /// <summary>
        /// Posts a score to the board named leaderboardId; tag is extra data carried with it.
        /// </summary>
        public void UpdateScore(string leaderboardId, long score, string tag)
        {
            ScoreEntry entry;
            entry.m_score = score;
            entry.m_tag = tag;
            lock (m_scores)
            {
                m_scores[leaderboardId] = entry;
            }
        }
    }
}
