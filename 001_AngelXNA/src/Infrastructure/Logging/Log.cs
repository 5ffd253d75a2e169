using System.Collections.Generic;

namespace AngelXNA.Infrastructure.Logging
{
    /// <summary>
    /// The engine's main log. Instance hands each message to every log it holds: the system log
    /// (standard output) and the developer console's log. Its Enabled starts true; messages
    /// logged while it is false are dropped, and each held log still applies its own Enabled.
    /// </summary>
    public static class Log
    {
        private class CompoundLog : IDeveloperLog
        {
            private List<IDeveloperLog> m_logs = new List<IDeveloperLog>();

            public CompoundLog(params IDeveloperLog[] logs)
            {
                m_logs.AddRange(logs);
            }

            public bool Enabled
            {
                get { return m_bEnabled; }
                set { m_bEnabled = value; }
            }
            private bool m_bEnabled = true;

            public void Log(string message)
            {
                if (Enabled == false)
                {
                    return;
                }

                for (int i = 0; i < m_logs.Count; ++i)
                {
                    m_logs[i].Log(message);
                }
            }
        }

        private static IDeveloperLog s_Instance = new CompoundLog(SystemLog.Instance, ConsoleLog.Instance);
        public static IDeveloperLog Instance
        {
            get { return s_Instance; }
        }
    }
}
