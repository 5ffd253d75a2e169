/*
 * An eagerly created singleton IDeveloperLog that forwards each message to the in-game developer
 * console, dropping messages while Enabled is false; Enabled starts true.
 */
using System;

namespace AngelXNA.Infrastructure.Logging
{
    public class ConsoleLog : IDeveloperLog
    {
        /// <summary>
        /// Private so that Instance is the only object.
        /// </summary>
        private ConsoleLog() { }

        static private ConsoleLog s_Instance = new ConsoleLog();
        static public ConsoleLog Instance
        {
            get { return s_Instance; }
        }

        public void Log(string message)
        {
            if (Enabled == false)
            {
                return;
            }

            Infrastructure.Console.DeveloperConsole.Instance.AddToConsoleLog(message);
        }

        public bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }
        private bool m_bEnabled = true;

    }
}
