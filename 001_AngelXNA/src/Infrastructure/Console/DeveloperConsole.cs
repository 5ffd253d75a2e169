using System.Collections.Generic;

namespace AngelXNA.Infrastructure.Console
{
    /// <summary>
    /// The in-game developer console's text log. AddToConsoleLog and Echo append a line; the
    /// oldest lines are dropped once MaxLines are held.
    /// </summary>
    public class DeveloperConsole
    {
        private const int MaxLines = 200;

        private static DeveloperConsole s_instance = new DeveloperConsole();
        public static DeveloperConsole Instance
        {
            get { return s_instance; }
        }

        private List<string> m_consoleLog = new List<string>();

        private DeveloperConsole()
        {
        }

        public void AddToConsoleLog(string line)
        {
            lock (m_consoleLog)
            {
                m_consoleLog.Add(line);
                if (m_consoleLog.Count > MaxLines)
                    m_consoleLog.RemoveRange(0, m_consoleLog.Count - MaxLines);
            }
        }

        /// <summary>
        /// Writes a command's reply to the console.
        /// </summary>
        public void Echo(string text)
        {
            AddToConsoleLog(text);
        }
    }
}
