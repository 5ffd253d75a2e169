using System;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework;

namespace AngelXNA
{
    /// <summary>
    /// Base of the game class: command line, version string, exception text for crash logs and
    /// the exit flag.
    /// </summary>
    public class AngelGame : Game
    {
        /// <summary>
        /// Held by every writer of the crash log file.
        /// </summary>
        public static readonly object s_errorWriteLock = new object();

        /// <summary>
        /// Screen density factor the game sets from its platform.
        /// </summary>
        protected float mScreenScale = 1.0f;

        private bool m_bExiting;

        /// <summary>
        /// True once the game has started to exit.
        /// </summary>
        public bool IsExiting
        {
            get { return m_bExiting; }
        }

        /// <summary>
        /// Version of the program, e.g. "1.0.0.0".
        /// </summary>
        public static string VersionStr
        {
            get
            {
                Assembly asm = Assembly.GetEntryAssembly() ?? typeof(AngelGame).Assembly;
                Version v = asm.GetName().Version;
                return v != null ? v.ToString() : "";
            }
        }

        /// <summary>
        /// True when the program was started with the argument, given bare or after '-' or '/'
        /// ("nomusic", "-nomusic", "/nomusic"), in any case.
        /// </summary>
        public static bool HasCommandLineArg(string arg)
        {
            string[] args = Environment.GetCommandLineArgs();
            // The first entry is the program itself.
            for (int i = 1; i < args.Length; ++i)
            {
                string a = args[i].TrimStart('-', '/');
                if (string.Equals(a, arg, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The messages of the exception and its inner exceptions, outermost first, one a line.
        /// </summary>
        public static string GetExceptionMessageStack(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception ex = e; ex != null; ex = ex.InnerException)
                sb.AppendLine(ex.GetType().FullName + ": " + ex.Message);
            return sb.ToString();
        }

        /// <summary>
        /// The stack traces of the exception and its inner exceptions, innermost first, where the
        /// fault began.
        /// </summary>
        public static string GetExceptionCallStack(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            Exception inner = e;
            while (inner != null && inner.InnerException != null)
                inner = inner.InnerException;
            for (Exception ex = inner; ex != null; ex = FindOuter(e, ex))
            {
                sb.AppendLine(ex.GetType().FullName + ":");
                sb.AppendLine(ex.StackTrace);
            }
            return sb.ToString();
        }

        private static Exception FindOuter(Exception outermost, Exception ex)
        {
            for (Exception cur = outermost; cur != null; cur = cur.InnerException)
            {
                if (cur.InnerException == ex)
                    return cur;
            }
            return null;
        }

        /// <summary>
        /// Called when the platform reports that a title update is required.
        /// </summary>
        public virtual void TitleUpdate()
        {
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            OnExiting(sender, (EventArgs)args);
            base.OnExiting(sender, args);
        }

        protected virtual void OnExiting(object sender, EventArgs args)
        {
            m_bExiting = true;
        }
    }
}
