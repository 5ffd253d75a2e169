#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Windows.ApplicationModel.Store;
#region Xbox LIVE Framework Includes
using Gamer = Microsoft.Xna.Framework.GamerServices.Gamer;
using Windows.UI.Xaml; 
#endregion
#endregion

namespace AngelXNA.Util
{
    /// <summary>
    /// Platform-specific class for XBOX LIVE OW games.
    /// </summary>
    public class PlatformXBLOW : Platform
    {
        #region Public Functions
        /// <summary>
        /// Reads the current app's license from the store each time; no value is cached here.
        /// </summary>
        public Windows.ApplicationModel.Store.LicenseInformation GetLicense()
        {
            return Windows.ApplicationModel.Store.CurrentApp.LicenseInformation;
        }

        /// <summary>
        /// Gets a value indicating whether the game runs in trial mode.
        /// </summary>
        public override bool IsTrialMode
        {
            get
            {
                
                {
                    // Reports the real store license, so SimulateTrialMode has no effect on this
                    // value.
                    return GetLicense().IsTrial;
                }

            }
        }

        /// <summary>
        /// Gets a value indicating whether game UI is showing.
        /// </summary>
        public override bool IsVisible
        {
            // Always false, so callers never see game UI as showing on this platform.
            get { return false; }
        }

        /// <summary>
        /// Gets or sets whether trial mode is simulated.
        /// </summary>
        public override bool SimulateTrialMode { get; set; }

        /// <summary>
        /// Displays a keyboard with the options provided.
        /// </summary>
        public override IAsyncResult BeginShowKeyboardInput(int playerIndex, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            
            {
                // Forwards to Guide; the int player index is cast directly to PlayerIndex.
                return Microsoft.Xna.Framework.GamerServices.Guide.BeginShowKeyboardInput((PlayerIndex)playerIndex, title, description, defaultText, callback, state);
            }

            
        }

        /// <summary>
        /// Not supported on this platform; returns null.
        /// </summary>
        public override IAsyncResult BeginShowKeyboardInput(int playerIndex, string title, string description, string defaultText, AsyncCallback callback, object state, bool usePasswordMode)
        {




        {
                // Callers get null instead of an IAsyncResult and must not pass it to an End
                // method expecting real work.
                return null;
            }
        }

        /// <summary>
        /// Not supported on this platform; returns null.
        /// </summary>
        public override IAsyncResult BeginShowMessageBox(string title, string text,
                                                         IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon,
                                                         AsyncCallback callback, object state)
        {





        {
                return null;
            }
        

            
        }

        /// <summary>
        /// Not supported on this platform; returns null.
        /// </summary>
        public override IAsyncResult BeginShowMessageBox(int playerIndex, string title, string text,
                                           IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon,
                                           AsyncCallback callback, object state)
        {

        
        {
                return null;
            }

                    }

        /// <summary>
        /// Does nothing on this platform.
        /// </summary>
        public override void DelayNotifications(TimeSpan delay)
        {

        {

            }

            
        }

        /// <summary>
        /// Not supported on this platform; returns an empty string.
        /// </summary>
        public override string EndShowKeyboardInput(IAsyncResult result)
        {

        

        {
                // Returns an empty string whatever result is passed in.
                return "";
            }

        }

        /// <summary>
        /// Not supported on this platform; always returns the first button.
        /// </summary>
        public override int? EndShowMessageBox(IAsyncResult result)
        {




        {
                // Returns 0, the index of the first button, whatever result is passed in.
                return 0;
            }
      

            

        }

        /// <summary>
        /// Does nothing on this platform.
        /// </summary>
        public override void ShowGamerCard(int playerIndex, object gamer)
        {

        {

            }

            
        }

        /// <summary>
        /// Requests the purchase of the full app from the store.
        /// </summary>
        public async override void ShowMarketplace(int playerIndex)
        {
            // async void: the purchase runs after this method returns, and callers cannot await it
            // or catch its errors.
            await CurrentApp.RequestAppPurchaseAsync(false);
        }

        /// <summary>
        /// Does nothing on this platform.
        /// </summary>
        public override void ShowPlayers(int playerIndex)
        {

        {

            }

            
        }

        /// <summary>
        /// Starts the Xbox LIVE sign-in.
        /// </summary>
        public override void ShowSignIn(int paneCount, bool onlineOnly)
        {

        {
	            // paneCount and onlineOnly are ignored; sign-in always goes through the
	            // dispatcher.
	            GamerServicesDispatcher.XBLOWSignin();

            }

            
        }

        /// <summary>
        /// Begins an asynchronous call to SignedInGamer.BeginAwardAchievement.
        /// </summary>
        public override IAsyncResult BeginAwardAchievement(object gamer, string achievementKey, AsyncCallback callback, object state)
        {

        
        {
                // A gamer that is not a SignedInGamer becomes null and the next line throws.
                SignedInGamer signedInGamer = gamer as SignedInGamer;
                // Always awards with 100 as the second argument; the caller's state is wrapped so
                // End can recover the gamer.
                return signedInGamer.BeginAwardAchievement(achievementKey, 100, callback, new GamerAsyncState(gamer, state));
            }

        }

        /// <summary>
        /// Begins an asynchronous call to SignedInGamer.BeginGetAchievements.
        /// </summary>
        public override IAsyncResult BeginGetAchievements(object gamer, AsyncCallback callback, object asyncState)
        {

        

        {
                SignedInGamer signedInGamer = gamer as SignedInGamer;
                // The caller's state is wrapped with the gamer so EndGetAchievements can find it
                // again.
                return signedInGamer.BeginGetAchievements(callback, new GamerAsyncState(gamer, asyncState));
            }

        }

        /// <summary>
        /// Wraps SignedInGamer.EndAwardAchievements.
        /// </summary>
        public override void EndAwardAchievement(IAsyncResult result)
        {

        

        {
                // Only results started by BeginAwardAchievement carry a GamerAsyncState; any other
                // result gives null here and throws.
                SignedInGamer signedInGamer = (result.AsyncState as GamerAsyncState).Gamer as SignedInGamer;
                signedInGamer.EndAwardAchievement(result);
            }

        }

        /// <summary>
        /// Wraps SignedInGamer.EndGetAchievements.
        /// </summary>
        public override AchievementCollection EndGetAchievements(IAsyncResult result)
        {

        

        {
                // Expects a result from BeginGetAchievements, whose state is a GamerAsyncState
                // holding the gamer.
                SignedInGamer signedInGamer = (result.AsyncState as GamerAsyncState).Gamer as SignedInGamer;
                return signedInGamer.EndGetAchievements(result);
            }

        }
        #endregion
    }
}
