// Stands in for Microsoft.Xna.Framework.GamerServices.Guide, GamerServicesDispatcher,
// GamerServicesComponent and MessageBoxIcon (XNA 4 / MonoGame Android gamer services).
// There is no system overlay here: sign-in completes locally with no LIVE, message boxes and
// keyboard input complete at once, and the title always runs as a trial (unpaid).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert,
    }

    public static class Guide
    {
        private static bool s_bSimulateTrialMode = true;

        /// <summary>
        /// True: nothing was bought here. Only a test setting SimulateTrialMode changes it.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return s_bSimulateTrialMode; }
        }

        public static bool SimulateTrialMode
        {
            get { return s_bSimulateTrialMode; }
            set { s_bSimulateTrialMode = value; }
        }

        /// <summary>
        /// Whether a system overlay is showing; the game sets it while its own overlays are open.
        /// </summary>
        public static bool IsVisible { get; set; }

        /// <summary>
        /// No LIVE service is reachable.
        /// </summary>
        public static bool LiveAvailable
        {
            get { return false; }
        }

        /// <summary>
        /// Signs the local profile in at PlayerIndex.One. An online-only sign-in needs LIVE and
        /// signs nobody in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (onlineOnly)
                return;
            SignedInGamer.SignInLocal(PlayerIndex.One);
        }

        /// <summary>
        /// No system keyboard: the default text is taken as entered.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            return BeginShowKeyboardInput(player, title, description, defaultText, callback, state, false);
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state, bool usePasswordMode)
        {
            return GamerServicesAsyncResult.Complete(defaultText ?? "", callback, state);
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)GamerServicesAsyncResult.End(result);
        }

        /// <summary>
        /// No system message box: it closes at once without a button chosen (null).
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(PlayerIndex.One, title, text, buttons, focusButton, icon, callback, state);
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            if (buttons == null)
                throw new ArgumentNullException("buttons");
            return GamerServicesAsyncResult.Complete(null, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)GamerServicesAsyncResult.End(result);
        }

        public static void DelayNotifications(TimeSpan delay)
        {
        }

        /// <summary>
        /// No store here: the title stays a trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static void ShowGamerCard(PlayerIndex player, Gamer gamer)
        {
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }

        public static void ShowAchievements()
        {
        }

        public static void ShowLeaderboard()
        {
        }
    }

    /// <summary>
    /// Starts and pumps gamer services. Initializing signs the local profile in at
    /// PlayerIndex.One on the next Update, which raises SignedInGamer.SignedIn.
    /// </summary>
    public static class GamerServicesDispatcher
    {
        private static bool s_bSignInPending;

        public static bool IsInitialized { get; private set; }

        public static IntPtr WindowHandle { get; set; }

        public static void Initialize(IServiceProvider serviceProvider)
        {
            if (IsInitialized)
                return;
            IsInitialized = true;
            s_bSignInPending = true;
        }

        public static void Update()
        {
            if (!IsInitialized)
                return;
            if (s_bSignInPending)
            {
                s_bSignInPending = false;
                SignedInGamer.SignInLocal(PlayerIndex.One);
            }
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
            GamerServicesDispatcher.WindowHandle = game.Window != null ? game.Window.Handle : IntPtr.Zero;
            GamerServicesDispatcher.Initialize(game.Services);
        }

        public override void Update(GameTime gameTime)
        {
            GamerServicesDispatcher.Update();
            base.Update(gameTime);
        }
    }
}
