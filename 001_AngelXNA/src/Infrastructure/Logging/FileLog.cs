using System;
using System.IO;

namespace AngelXNA.Infrastructure.Logging
{
    /// <summary>
    /// Appends each message as one line to the file named by _filename, creating the file on
    /// first use. While _filename is null or empty nothing is written, so a derived log may pick
    /// its file name later. Enabled starts true; messages logged while it is false are dropped.
    /// </summary>
    public class FileLog : IDeveloperLog
    {
        protected string _filename;

        public FileLog(string filename)
        {
            _filename = filename;
        }

        public bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }
        private bool m_bEnabled = true;

        public void Log(string message)
        {
            if (Enabled == false || String.IsNullOrEmpty(_filename))
            {
                return;
            }

            lock (this)
            {
                File.AppendAllText(_filename, message + Environment.NewLine);
            }
        }
    }
}
