using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace AngelXNA.Util
{
    /// <summary>
    /// Named, coloured profiling markers around stretches of rendering. Events nest: each
    /// BeginEvent is closed by one EndEvent, innermost first. No profiler is attached on this
    /// platform, so the open events are only kept on a stack.
    /// </summary>
    public static class PIXTools
    {
        private struct PIXEvent
        {
            public Color m_color;
            public string m_name;
        }

        private static Stack<PIXEvent> s_events = new Stack<PIXEvent>();

        public static void BeginEvent(string name)
        {
            BeginEvent(Color.White, name);
        }

        public static void BeginEvent(Color color, string name)
        {
            PIXEvent e;
            e.m_color = color;
            e.m_name = name;
            lock (s_events)
            {
                s_events.Push(e);
            }
        }

        /// <summary>
        /// Closes the innermost open event; throws PIXToolsException when none is open.
        /// </summary>
        public static void EndEvent()
        {
            lock (s_events)
            {
                if (s_events.Count == 0)
                    throw new PIXToolsException("EndEvent called with no open event");
                s_events.Pop();
            }
        }
    }
}
