/*
 * Implements Platform by forwarding each call to the XNA Guide and SignedInGamer APIs, casting
 * integer player indexes to PlayerIndex on the way. The achievement calls wrap the caller's state
 * in a GamerAsyncState that carries the gamer. Each matching End method reads that gamer back from
 * result.AsyncState, so it needs the IAsyncResult returned by its own Begin call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using AXUtil = AngelXNA.Util;

namespace AngelXNA.Util
    {
    public class PlatformXBL : Platform
        {
        #region Guide Properties

        public override bool IsTrialMode
            { get { return Guide.IsTrialMode; } }

        public override bool IsVisible
            { get { return Guide.IsVisible; } }

        public override bool SimulateTrialMode
            { 
            get { return Guide.SimulateTrialMode; } 
            set { Guide.SimulateTrialMode = value; } 
            }
        #endregion

        #region Guide Interface Methods

        /// <summary>
        /// playerIndex is cast straight to PlayerIndex without any range check.
        /// </summary>
        public override IAsyncResult BeginShowKeyboardInput(
            int playerIndex,
            string title,
            string description,
            string defaultText,
            AsyncCallback callback,
            object state)
            {
            return Guide.BeginShowKeyboardInput(
                (PlayerIndex)playerIndex,
                title,
                description,
                defaultText,
                callback,
                state);
            }

        public override IAsyncResult BeginShowKeyboardInput(
            int playerIndex,
            string title,
            string description,
            string defaultText,
            AsyncCallback callback,
            object state,
            bool usePasswordMode)
            {
            return Guide.BeginShowKeyboardInput(
                (PlayerIndex)playerIndex,
                title,
                description,
                defaultText,
                callback,
                state,
                usePasswordMode);             
            }

        /// <summary>
        /// This overload passes no player index to Guide.
        /// </summary>
        public override IAsyncResult BeginShowMessageBox(
            string title,
            string text,
            IEnumerable<string> buttons,
            int focusButton,
            MessageBoxIcon icon,
            AsyncCallback callback,
            object state)
            {
            return Guide.BeginShowMessageBox(
                title,
                text,
                buttons,
                focusButton,
                icon,
                callback,
                state);
            }

        public override IAsyncResult BeginShowMessageBox(
            int playerIndex,
            string title,
            string text,
            IEnumerable<string> buttons,
            int focusButton,
            MessageBoxIcon icon,
            AsyncCallback callback,
            object state)
            {
            return Guide.BeginShowMessageBox(
                (PlayerIndex)playerIndex,
                title,
                text,
                buttons,
                focusButton,
                icon,
                callback,
                state);
            }

        public override string EndShowKeyboardInput(IAsyncResult result)
            {
            return Guide.EndShowKeyboardInput(result);
            }

        public override int? EndShowMessageBox(IAsyncResult result)
            {
            return Guide.EndShowMessageBox(result); 
            }

        /// <summary>
        /// gamer must be a Gamer; the explicit cast throws InvalidCastException for any other
        /// non-null object.
        /// </summary>
        public override void ShowGamerCard(int playerIndex, object gamer)
            {
            Guide.ShowGamerCard((PlayerIndex)playerIndex, (Gamer)gamer); 
            }

        public override void ShowMarketplace(int playerIndex)
            {
            Guide.ShowMarketplace((PlayerIndex)playerIndex);
            }

        public override void ShowPlayers(int playerIndex)
            {
            }

        public override void ShowSignIn(int paneCount, bool onlineOnly)
            {
            Guide.ShowSignIn(paneCount, onlineOnly);    
            }

        public override void DelayNotifications(TimeSpan delay)
            {
            Guide.DelayNotifications(delay);
            }

        #endregion

        /// <summary>
        /// gamer must be a SignedInGamer; the as-cast yields null for anything else, and the call
        /// then throws. The callback sees the GamerAsyncState as result.AsyncState, not the
        /// caller's own state object.
        /// </summary>
        public override IAsyncResult BeginAwardAchievement(object gamer, string achievementKey, AsyncCallback callback, object state)
            {
            SignedInGamer g = gamer as SignedInGamer;
            return g.BeginAwardAchievement(achievementKey, callback, new GamerAsyncState(gamer, state));
            }

        /// <summary>
        /// Same wrapping as BeginAwardAchievement, so EndGetAchievements can find the gamer again.
        /// </summary>
        public override IAsyncResult BeginGetAchievements(object gamer, AsyncCallback callback, object asyncState)
            {
            SignedInGamer g = gamer as SignedInGamer;
            return g.BeginGetAchievements(callback, new GamerAsyncState(gamer, asyncState));
            }

        /// <summary>
        /// Recovers the gamer from the GamerAsyncState attached by BeginAwardAchievement, so the
        /// result must come from that method.
        /// </summary>
        public override void EndAwardAchievement(IAsyncResult result)
            {
            SignedInGamer g = (result.AsyncState as GamerAsyncState).Gamer as SignedInGamer;
            g.EndAwardAchievement(result);
            }

        /// <summary>
        /// The result must come from BeginGetAchievements, whose wrapper holds the gamer whose
        /// achievements are returned.
        /// </summary>
        public override AchievementCollection EndGetAchievements(IAsyncResult result)
            {
            SignedInGamer g = (result.AsyncState as GamerAsyncState).Gamer as SignedInGamer;
            return g.EndGetAchievements(result);
            }
        }
    }
