/*
 * An eagerly created singleton IDeveloperLog that writes each message as a line to standard
 * output, skipping it while Enabled is false; Enabled starts true.
 */
using System;

namespace AngelXNA.Infrastructure.Logging
{
    public class SystemLog : IDeveloperLog
    {
        private SystemLog() { }

        static private SystemLog s_Instance = new SystemLog();
        static public SystemLog Instance
        {
            get { return s_Instance; }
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

            // Qualified with System because Console alone would resolve to the
            // Infrastructure.Console namespace inside this namespace.
            System.Console.WriteLine(message);
        }
    }
}
