/*
 * Buffers gameplay metrics for one match in memory and writes them out as comma-separated lines
 * when the match ends. StartGame decides, from the inherited Enabled flag, whether this match is
 * logged and starts a stopwatch. Each AddMetric call records a timestamp taken from that
 * stopwatch. StopGame picks a new GUID-named file under Logs/PlayerTelemetry, writes a start line,
 * one line per buffered metric and an end line, then empties the buffer. Console commands flip
 * Enabled on the single shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Infrastructure.Console;
using AngelXNA.Infrastructure.Logging;
using AngelXNA.Util;
using System.Xml.Serialization;

namespace TBS
{
    public class PlayerTelemetryLog : FileLog
    {
        protected class MetricData
        {
            public string           m_idStr;
            public float            m_timeStamp;
            public int              m_player;
            public int              m_count;
            public string           m_name;
            public Vector2          m_pos;

            /// <summary>
            /// Builds "id, time, player, count, name, pos", leaving a field empty when it holds its
            /// default; for example id "Move", time 3.5, player 1, count -1, null name and zero
            /// position gives "Move, 3.5, 1, , , ".
            /// </summary>
            public override string ToString()
            {
                string str = m_idStr + ", " + m_timeStamp.ToString() + ", " + m_player.ToString();

                if (m_count >= 0)
                {
                    str += ", " + m_count.ToString();
                }
                else
                {
                    str += ", ";
                }

                if (m_name == null)
                {
                    str += ", ";
                }
                else
                {
                    str += ", " + m_name;
                }

                if (m_pos == Vector2.Zero)
                {
                    str += ", ";
                }
                else
                {
                    str += ", " + m_pos.ToString();
                }

                return str;
            }
        }

        private static PlayerTelemetryLog s_instance;
        private System.Diagnostics.Stopwatch m_stopWatch;
        private DateTime m_startTime;
        private bool m_bMatchLogEnabled;

        /// <summary>
        /// Created on first access; the console commands and all callers share this one object.
        /// </summary>
        public static PlayerTelemetryLog Instance { get { if (s_instance == null) s_instance = new PlayerTelemetryLog(); return s_instance; } }
        private List<MetricData> m_metrics = new List<MetricData>();

        /// <summary>
        /// No file name is given here; _filename is only assigned in StopGame, just before the
        /// first Log call.
        /// </summary>
        public PlayerTelemetryLog()
            : base((string)null)
        {

        }

        public void StartGame()
        {
            // Enabled is captured once, so toggling it mid-match takes effect only at the next
            // StartGame.
            m_bMatchLogEnabled = Enabled; // only log if enabled at start of match
            if (m_bMatchLogEnabled)
            {
                m_startTime = DateTime.Now;
                m_stopWatch = System.Diagnostics.Stopwatch.StartNew();
            }
        }

        public void StopGame()
        {
            if (!m_bMatchLogEnabled)
                return;

            if (m_stopWatch != null)
            {
                m_stopWatch.Stop();
                // Clearing the stopwatch makes metrics added after the match get the timestamp -1.
                m_stopWatch = null;
            }
            try
            {
                string logDir = "Logs" + Path.DirectorySeparatorChar + "PlayerTelemetry";
                FileUtil.MakeDirIfNeeded(logDir);
                Guid matchGuid = Guid.NewGuid();
                string name = matchGuid.ToString();
                _filename = logDir + Path.DirectorySeparatorChar + name + ".txt";
            }
            catch { }
            Log("Game log start, " + m_startTime.ToString() + ", " + Environment.MachineName);
            for (int ii = 0; ii < m_metrics.Count; ii++)
            {
                MetricData data = m_metrics[ii];
                Log(data.ToString());
            }
            m_metrics.Clear();
            Log("Game log End, " + DateTime.Now.ToString() + ", " + Environment.MachineName);
        }

        public void AddMetric(string idStr, int playerID)
        {
            // The defaults -1, null and Vector2.Zero are the values MetricData.ToString writes as
            // empty fields.
            AddMetric(idStr, playerID, -1, null, Vector2.Zero);
        }
        public void AddMetric(string idStr, int playerID, int count)
        {
            AddMetric(idStr, playerID, count, null, Vector2.Zero);
        }
        public void AddMetric(string idStr, int playerID, int count, string name)
        {
            AddMetric(idStr, playerID, count, name, Vector2.Zero);
        }
        public void AddMetric(string idStr, int playerID, int count, string name, Vector2 pos)
        {
            // While this flag is set, metrics are dropped and never reach the buffer.
            if (TBS.ScreenPlayLevel.AllowScriptOrder)
                return;

            MetricData data = new MetricData();
            if (m_stopWatch != null)
            {
                // Seconds since StartGame; -1 marks a metric recorded while no stopwatch runs.
                data.m_timeStamp = (float)m_stopWatch.Elapsed.TotalSeconds;
            }
            else
            {
                data.m_timeStamp = -1.0f;
            }
            data.m_idStr = idStr;
            data.m_player = playerID;
            data.m_count = count;
            data.m_name = name;
            data.m_pos = pos;
            m_metrics.Add(data);
        }
        #region Commands

        [ConsoleMethodAttribute]
        public static void Enable()
        {
            PlayerTelemetryLog.Instance.Enabled = true;
        }
        [ConsoleMethodAttribute]
        public static void Disable()
        {
            PlayerTelemetryLog.Instance.Enabled = false;
        }

        [ConsoleMethodAttribute]
        public static void Toggle()
        {
            PlayerTelemetryLog.Instance.Enabled = !PlayerTelemetryLog.Instance.Enabled;
        }

        #endregion Commands
    }
}
