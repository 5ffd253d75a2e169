using System.Diagnostics;
using System.Globalization;

namespace AngelXNA.Util
{
    /// <summary>
    /// Counts frames for the debug overlay, which calls GetString once per drawn frame. The text
    /// gives the frames counted over the last whole second of real time, e.g. "60 fps"; it is
    /// empty until a first second has passed.
    /// </summary>
    public static class FrameRateCounter
    {
        private static Stopwatch s_clock;
        private static int s_frames;
        private static string s_text = "";

        public static string GetString()
        {
            if (s_clock == null)
            {
                s_clock = Stopwatch.StartNew();
            }

            ++s_frames;
            double seconds = s_clock.Elapsed.TotalSeconds;
            if (seconds >= 1.0)
            {
                int fps = (int)(s_frames / seconds + 0.5);
                s_text = fps.ToString(CultureInfo.InvariantCulture) + " fps";
                s_frames = 0;
                s_clock.Restart();
            }
            return s_text;
        }
    }
}
