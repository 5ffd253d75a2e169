using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ManagedSteam;

namespace AngelXNA.Util {
	/// <summary>
	/// Platform-neutral front for system UI, trial state and achievements. Base class for the
	/// platform specific implementations; mostly abstract. Callers go through Instance, which
	/// always yields the Steam implementation.
	/// </summary>
	public abstract partial class Platform {
		#region Nested Types
		/// <summary>
		/// Pairs a gamer object with the caller's own async state so both can travel through one
		/// state argument. Stored so End methods can find the gamer that started the async call;
		/// callbacks must read the caller's own state through AsyncState, since the IAsyncResult
		/// state is this wrapper.
		/// </summary>
		protected class GamerAsyncState {
			/// <summary>
			/// Gets the gamer instance.
			/// </summary>
			public object Gamer;

			/// <summary>
			/// Gets the original async state.
			/// </summary>
			public object AsyncState;

			public GamerAsyncState() {
			}

			/// <summary>
			/// Instantiates a new GamerAsyncState.
			/// </summary>
			public GamerAsyncState( object gamer, object state ) {
				Gamer = gamer;
				AsyncState = state;
			}
		}
		#endregion

		private static Platform s_instance;

		#region Public Properties
		/// <summary>
		/// Gets a value indicating whether the game runs in trial mode.
		/// </summary>
		public abstract bool IsTrialMode { get; }

		/// <summary>
		/// Gets a value indicating whether game UI is showing.
		/// </summary>
		public abstract bool IsVisible { get; }

		/// <summary>
		/// Gets or sets whether trial mode is simulated.
		/// </summary>
		public abstract bool SimulateTrialMode { get; set; }
		#endregion

		#region Public Functions
		/// <summary>
		/// Displays a keyboard with the options provided.
		/// </summary>
		public abstract IAsyncResult BeginShowKeyboardInput( int playerIndex, string title, string description, string defaultText, AsyncCallback callback, object state );

		/// <summary>
		/// Displays a keyboard with the options provided.
		/// </summary>
		public abstract IAsyncResult BeginShowKeyboardInput( int playerIndex, string title, string description, string defaultText, AsyncCallback callback, object state, bool usePasswordMode );

		/// <summary>
		/// Displays a message box with the options provided.
		/// </summary>
		public abstract IAsyncResult BeginShowMessageBox( string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state );

		/// <summary>
		/// Displays a message box with the options provided.
		/// </summary>
		public abstract IAsyncResult BeginShowMessageBox( int playerIndex, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state );

		/// <summary>
		/// Wraps Guide.DelayNotifications.
		/// </summary>
		public abstract void DelayNotifications( TimeSpan delay );

		/// <summary>
		/// Completes an asynchronous call and returns the text provided by the user.
		/// </summary>
		public abstract string EndShowKeyboardInput( IAsyncResult result );

		/// <summary>
		/// Completes an asynchronous call and returns the button pressed by the user.
		/// </summary>
		public abstract int? EndShowMessageBox( IAsyncResult result );

		/// <summary>
		/// Wraps Guide.ShowGamerCard.
		/// </summary>
		public abstract void ShowGamerCard( int playerIndex, object gamer );

		/// <summary>
		/// Wraps Guide.ShowMarketplace.
		/// </summary>
		public abstract void ShowMarketplace( int playerIndex );

		/// <summary>
		/// Wraps Guide.ShowPlayers.
		/// </summary>
		public abstract void ShowPlayers( int playerIndex );

		/// <summary>
		/// Wraps Guide.ShowSignIn.
		/// </summary>
		public abstract void ShowSignIn( int paneCount, bool onlineOnly );

		/// <summary>
		/// Begins an asynchronous call to SignedInGamer.BeginAwardAchievement.
		/// </summary>
		public abstract IAsyncResult BeginAwardAchievement( object gamer, string achievementKey, AsyncCallback callback, object state );

		/// <summary>
		/// Begins an asynchronous call to SignedInGamer.BeginGetAchievements.
		/// </summary>
		public abstract IAsyncResult BeginGetAchievements( object gamer, AsyncCallback callback, object asyncState );

		/// <summary>
		/// Wraps SignedInGamer.EndAwardAchievements.
		/// </summary>
		public abstract void EndAwardAchievement( IAsyncResult result );

		/// <summary>
		/// Wraps SignedInGamer.EndGetAchievements.
		/// </summary>
		public abstract AchievementCollection EndGetAchievements( IAsyncResult result );
		#endregion

		/// <summary>
		/// Created lazily on first access and kept for the life of the process; no other platform
		/// can be swapped in.
		/// </summary>
		public static Platform Instance {
			get {
				if( s_instance == null ) {
					s_instance = new PlatformSteam();
				}
				return s_instance; 
			}
		}
	}


    /// <summary>
    /// Steam implementation. Everything except awarding achievements is a no-op: Begin and End
    /// methods return null, so callers must accept null results and expect no callback.
    /// </summary>
    public class PlatformSteam : Platform {

        /// <summary>
        /// Trial mode is never reported here, and setting SimulateTrialMode is ignored.
        /// </summary>
        public override bool IsTrialMode {
            get { return false; }
        }

        public override bool IsVisible {
            get { return false; }
        }

        public override bool SimulateTrialMode {
            get { return false; }
            set { }
        }

        public override System.IAsyncResult BeginShowKeyboardInput(int playerIndex, string title, string description, string defaultText, System.AsyncCallback callback, object state) {
            return null;
        }

        public override System.IAsyncResult BeginShowKeyboardInput(int playerIndex, string title, string description, string defaultText, System.AsyncCallback callback, object state, bool usePasswordMode) {
            return null;
        }

        public override System.IAsyncResult BeginShowMessageBox(string title, string text, System.Collections.Generic.IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, System.AsyncCallback callback, object state) {
            return null;
        }

        public override System.IAsyncResult BeginShowMessageBox(int playerIndex, string title, string text, System.Collections.Generic.IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, System.AsyncCallback callback, object state) {
            return null;
        }

        public override void DelayNotifications(TimeSpan delay) {
        }

        public override string EndShowKeyboardInput(System.IAsyncResult result) {
            return null;
        }

        public override int? EndShowMessageBox(IAsyncResult result) {
            return null;
        }

        public override void ShowGamerCard(int playerIndex, object gamer) {
        }

        public override void ShowMarketplace(int playerIndex) {
        }

        public override void ShowPlayers(int playerIndex) {
        }

        public override void ShowSignIn(int paneCount, bool onlineOnly) {
        }

        /// <summary>
        /// Sets and stores the achievement at once instead of running asynchronously. The callback
        /// is never invoked and the return is always null. When Steam is not initialized the award
        /// is silently dropped.
        /// </summary>
        public override System.IAsyncResult BeginAwardAchievement(object gamer, string achievementKey, System.AsyncCallback callback, object state) {
            if( Steam.Instance != null ) {
                Steam.Instance.Stats.SetAchievement( achievementKey );
                Steam.Instance.Stats.StoreStats();
            }
            return null;
        }

        /// <summary>
        /// No achievement list is available here, and EndGetAchievements always returns null.
        /// </summary>
        public override  System.IAsyncResult BeginGetAchievements(object gamer, System.AsyncCallback callback, object asyncState) {
            return null;
        }

        public override void EndAwardAchievement(System.IAsyncResult result) {
        }

        public override AchievementCollection EndGetAchievements(IAsyncResult result) {
            return null;
        }
    }
}
