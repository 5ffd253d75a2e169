using System;
using System.Collections.Generic;
using Windows.UI.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AngelXNA.Util
{
    /// <summary>
    /// Base class for platform specific implementation. Mostly abstract.
    /// </summary>
    public abstract class Platform
    {
        #region Nested Types
        /// <summary>
        /// Helper class for wrapping async states to include Gamer instance.
        /// </summary>
        public class GamerAsyncState
        {
            /// <summary>
            /// Gets the gamer instance.
            /// </summary>
            public object Gamer { get; private set; }

            /// <summary>
            /// Gets the original async state.
            /// </summary>
            public object AsyncState { get; private set; }

            /// <summary>
            /// Instantiates a new GamerAsyncState.
            /// </summary>
            public GamerAsyncState(object gamer, object asyncState)
            {
                // Stored so End methods can find the gamer that started the async call.
                Gamer = gamer;
                // Holds the caller's own state; callbacks must read it through this property,
                // since the IAsyncResult state is this wrapper.
                AsyncState = asyncState;
            }
        }
        #endregion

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
        public abstract IAsyncResult BeginShowKeyboardInput(int playerIndex, string title, string description, string defaultText, AsyncCallback callback, object state);

        /// <summary>
        /// Displays a keyboard with the options provided.
        /// </summary>
        public abstract IAsyncResult BeginShowKeyboardInput(int playerIndex, string title, string description, string defaultText, AsyncCallback callback, object state, bool usePasswordMode);

        /// <summary>
        /// Displays a message box with the options provided.
        /// </summary>
        public abstract IAsyncResult BeginShowMessageBox(string title, string text,
                                                         IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon,
                                                         AsyncCallback callback, object state);

        /// <summary>
        /// Displays a message box with the options provided.
        /// </summary>
        public abstract IAsyncResult BeginShowMessageBox(int playerIndex, string title, string text,
                                           IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon,
                                           AsyncCallback callback, object state);

        /// <summary>
        /// Wraps Guide.DelayNotifications.
        /// </summary>
        public abstract void DelayNotifications(TimeSpan delay);

        /// <summary>
        /// Completes an asynchronous call and returns the text provided by the user.
        /// </summary>
        public abstract string EndShowKeyboardInput(IAsyncResult result);

        /// <summary>
        /// Completes an asynchronous call and returns the button pressed by the user.
        /// </summary>
        public abstract int? EndShowMessageBox(IAsyncResult result);

        /// <summary>
        /// Wraps Guide.ShowGamerCard.
        /// </summary>
        public abstract void ShowGamerCard(int playerIndex, object gamer);

        /// <summary>
        /// Wraps Guide.ShowMarketplace.
        /// </summary>
        public abstract void ShowMarketplace(int playerIndex);

        /// <summary>
        /// Wraps Guide.ShowPlayers.
        /// </summary>
        public abstract void ShowPlayers(int playerIndex);

        /// <summary>
        /// Wraps Guide.ShowSignIn.
        /// </summary>
        public abstract void ShowSignIn(int paneCount, bool onlineOnly);

        /// <summary>
        /// Begins an asynchronous call to SignedInGamer.BeginAwardAchievement.
        /// </summary>
        public abstract IAsyncResult BeginAwardAchievement(object gamer, string achievementKey, AsyncCallback callback,
                                                           object state);

        /// <summary>
        /// Begins an asynchronous call to SignedInGamer.BeginGetAchievements.
        /// </summary>
        public abstract IAsyncResult BeginGetAchievements(object gamer, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Wraps SignedInGamer.EndAwardAchievements.
        /// </summary>
        public abstract void EndAwardAchievement(IAsyncResult result);

        /// <summary>
        /// Wraps SignedInGamer.EndGetAchievements.
        /// </summary>
        public abstract AchievementCollection EndGetAchievements(IAsyncResult result);
        #endregion
    }
}
