using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.UI;

namespace skullsoftheshogun.droid
{
    /// <summary>
    /// Program start. The Android activity of the phone edition has no host here; a desktop
    /// window takes its place. The window size stands in for the device screen: the statics the
    /// game reads (ScreenScale, HighRes, PhoneRes) are set from it before the game is created.
    /// </summary>
    public class MainActivity : Android.App.Activity
    {
        public const int DEFAULT_WINDOW_WIDTH = 1280;
        public const int DEFAULT_WINDOW_HEIGHT = 720;

        /// <summary>
        /// Scale of the window against the 720-line base resolution; 1 unless HighRes.
        /// </summary>
        public static float ScreenScale = 1.0f;

        /// <summary>
        /// Window taller than the 720-line base resolution.
        /// </summary>
        public static bool HighRes;

        /// <summary>
        /// Window shorter than the 720-line base resolution (phone screens).
        /// </summary>
        public static bool PhoneRes;

        /// <summary>
        /// True until the first sign-in prompt of this run has been shown.
        /// </summary>
        public static bool FirstRun = true;

        public static int WindowWidth = DEFAULT_WINDOW_WIDTH;
        public static int WindowHeight = DEFAULT_WINDOW_HEIGHT;

        public static string Version
        {
            get
            {
                Version v = typeof(MainActivity).Assembly.GetName().Version;
                return v != null ? v.ToString() : "1.0";
            }
        }

        /// <summary>
        /// Sets the screen statics from a window size.
        /// </summary>
        public static void SetScreenSize(int width, int height)
        {
            WindowWidth = width;
            WindowHeight = height;
            HighRes = height > UIWidget.BaseWindowHeight;
            PhoneRes = height < UIWidget.BaseWindowHeight;
            ScreenScale = HighRes ? (float)height / UIWidget.BaseWindowHeight : 1.0f;
        }

        /// <summary>
        /// The expansion files are part of the build here; there is nothing to fetch.
        /// </summary>
        public void StartGetExpansionFiles()
        {
        }

        /// <summary>
        /// Reads "-width N" and "-height N" from the command line; the base resolution otherwise.
        /// </summary>
        public static void ParseScreenSize(string[] args, out int width, out int height)
        {
            width = DEFAULT_WINDOW_WIDTH;
            height = DEFAULT_WINDOW_HEIGHT;
            for (int i = 0; args != null && i < args.Length - 1; ++i)
            {
                int value;
                if (!int.TryParse(args[i + 1], out value) || value <= 0)
                    continue;
                string name = args[i].TrimStart('-', '/').ToLowerInvariant();
                if (name == "width")
                    width = value;
                else if (name == "height")
                    height = value;
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            int width, height;
            ParseScreenSize(args, out width, out height);
            SetScreenSize(width, height);
            Game.Activity = new MainActivity();

            using (TBS.ClientGame game = new TBS.ClientGame(args))
            {
                // A window of the chosen size stands in for the device's full screen.
                GraphicsDeviceManager gdm = game.Services.GetService(typeof(IGraphicsDeviceManager)) as GraphicsDeviceManager;
                if (gdm != null)
                {
                    gdm.IsFullScreen = false;
                    gdm.PreferredBackBufferWidth = width;
                    gdm.PreferredBackBufferHeight = height;
                }
                game.Run();
            }
        }
    }
}
