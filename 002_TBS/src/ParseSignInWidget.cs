/*
 * Shows the Parse account state at the bottom-left and lets the player sign in, see the account
 * name or sign out through the Back button, a left click or a touch. Update polls
 * NetAsyncGameManager to notice when a sign-in starts and finishes, animates a dot pattern while
 * it runs, caches the user name once signed in and times out the sign-out prompt. Signing out
 * takes two activations: the first swaps the name for a sign-out prompt for 2.5 seconds, and a
 * second within that time signs out. A static event handler resets campaign experience and reloads
 * cloud progress when a different user signs in.
 */
using System;
using System.Linq;
using AngelXNA.UI;
using AngelXNA.Input;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using AngelXNA.Net;
using AngelXNA.Actors;
using AngelXNA;

namespace TBS
{
    class ParseSignInWidget : TBSFEMenuButton
    {
        /// <summary>
        /// The event handler is attached only once, guarded by the static flag, so only the first
        /// instance constructed has its ParseSignedIn attached; later instances do not subscribe.
        /// </summary>
        public ParseSignInWidget() : base( InputManager.GamePadButton.Back )
        {
            HorizontalAlignment = TextActor.Alignment.Left;
            VerticalAlignment = UILabel.VerticalAlignmentType.Bottom;
            FontName = "CustardParse";
            
            if (!s_bInitSignInCallback)
            {
                NetAsyncGameManager.ParseSignedIn += ParseSignedIn;
                s_bInitSignInCallback = true;
            }
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            if (NetAsyncGameManager.IsParseSigningIn())
            {
                // update animated "..." label
                m_signInAnimTimer += (float)aTime.ElapsedGameTime.TotalSeconds;

                // Every full second while signing in, the pattern advances one step, from one dot
                // to two to three to four spaces and back to one, so a full cycle takes about four
                // seconds. A string outside these four values is left unchanged.
                if (m_signInAnimTimer > 1.0f)
                {
                    if ( m_signInAnimStr == ".   " )
                        m_signInAnimStr = "..  ";
                    else if ( m_signInAnimStr == "..  " )
                        m_signInAnimStr = "... ";
                    else if ( m_signInAnimStr == "... " )
                        m_signInAnimStr = "    ";
                    else if ( m_signInAnimStr == "    " )
                        m_signInAnimStr = ".   ";

                    m_signInAnimTimer = 0.0f;
                    UpdateLabel();
                }
            }

            // A finish is detected either when Parse reports signed in but no name is cached yet,
            // or when signing in has stopped while m_bWaitForSignIn was set. The second case also
            // covers a sign-in that ended without Parse reporting signed in, and ParseUserName is
            // copied in both cases.
            if ((NetAsyncGameManager.IsParseSignedIn() &&
                 string.IsNullOrEmpty(m_parseUserName)) ||
                (!NetAsyncGameManager.IsParseSigningIn() &&
                 m_bWaitForSignIn))
            {
                // sign-in finished
                m_bWaitForSignIn = false;
                m_parseUserName = NetAsyncGameManager.ParseUserName;

                UpdateLabel();
            }
            else if (NetAsyncGameManager.IsParseSigningIn() &&
                !m_bWaitForSignIn)
            {
                // sign-in started
                m_bWaitForSignIn = true;
                UpdateLabel();
            }

            // pop down sign out prompt if showed for a certain amount of time
            if (m_bSignOutPrompt)
            {
                m_signOutPromptTimer += (float)aTime.ElapsedGameTime.TotalSeconds;
                // At 60 frames per second the prompt falls back to the user name after about 150
                // frames, just over 2.5 seconds.
                if (m_signOutPromptTimer > 2.5f)
                {
                    m_bSignOutPrompt = false;
                    UpdateLabel();
                }
            }
        }

        public override void AddedToWorld()
        {
            // Cached state is reset on every add; the empty name lets the first Update reload
            // ParseUserName when Parse is already signed in.
            m_bWaitForSignIn = false;
            m_bSignOutPrompt = false;
            m_parseUserName = "";

            // The animation is seeded here only when a sign-in is already running; otherwise the
            // pattern keeps whatever SignIn last set.
            if (NetAsyncGameManager.IsParseSigningIn())
            {
                m_signInAnimStr = ".   ";
                m_signInAnimTimer = 0.0f;
            }

            UpdateLabel();

            base.AddedToWorld();

            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnStartBtn, this);
        }

        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnStartBtn, this);
        }

        private void OnStartBtn( object o, AngelXNA.Input.InputManager.GamePadButton btn, int controllerIndex )
        {
            // only check for sign-in if we are not in a dialog
            if (World.Instance.GameManager.GetCurrentDialog() != null ||
                controllerIndex != (int)AngelXNA.UI.Screen.GetFirstController())
            {
                return;
            }

            SignIn();
        }

        /// <summary>
        /// Picks one text in priority order: the animation while signing in, the sign-in prompt
        /// when not signed in, the sign-out prompt while it is shown, otherwise the cached name.
        /// The animation goes through AddText directly and so gets no icon; the other texts go
        /// through the base Text setter, which adds the Back icon when a gamepad is connected.
        /// </summary>
        private void UpdateLabel()
        {
            Clear();

            if (NetAsyncGameManager.IsParseSigningIn())
            {
                AddText(m_signInAnimStr);
            }
            else if ( !NetAsyncGameManager.IsParseSignedIn() )
            {
                Text = TBS.Properties.AllResources.DLG_PARSE_SIGNIN; 
            }
            else if (m_bSignOutPrompt)
            {
                Text = TBS.Properties.AllResources.FE_SIGNOUT; 
            }
            else
            {
                Text = m_parseUserName;
            }
        }

        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            // When input must be ignored, the normal look is forced so the button does not stay
            // highlighted while it cannot be used.
            if (!Enabled || 
                World.Instance.GameManager.GetCurrentScreen() == null ||
                !World.Instance.GameManager.GetCurrentScreen().Enabled)
            {
                // set colors to normal
                Color = TextColor_Normal;
                DropShadowColor = DropShadow_Normal;
                Bounce = false;

                return false;
            }

            return base.MouseMotionEvent( screenCoordinates );
        }

        public override bool MouseDownEvent(Microsoft.Xna.Framework.Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled || 
                World.Instance.GameManager.GetCurrentScreen() == null ||
                !World.Instance.GameManager.GetCurrentScreen().Enabled)
            {
                return false;
            }

            if (button == InputManager.MouseButton.Left)
            {
                if (ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    SignIn();
                }
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// A double click is handled as another press, so it can advance the two-step sign-out.
        /// </summary>
        public override bool MouseDoubleClickEvent(Microsoft.Xna.Framework.Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return MouseDownEvent(screenCoordinates, button);
        }

        public override bool TouchUpEvent(int id, Microsoft.Xna.Framework.Vector2 screenCoordinates)
        {
            if (!Enabled || 
                World.Instance.GameManager.GetCurrentScreen() == null ||
                !World.Instance.GameManager.GetCurrentScreen().Enabled)
            {
                return false;
            }

            if (ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                SignIn();
            }

            return base.TouchUpEvent(id, screenCoordinates);
        }

        /// <summary>
        /// Handles all three actions on activation: showing the sign-out prompt, signing out, or
        /// opening the login dialog.
        /// </summary>
        private void SignIn()
        {
            // if we are signed in and not in pop-down (2.5sec) state - pop down the username as signing out prompt
            // otherwise sign out...
            if (!string.IsNullOrEmpty(m_parseUserName) && !m_bSignOutPrompt)
            {
                m_bSignOutPrompt = true;
                m_signOutPromptTimer = 0.0f;

                UpdateLabel();
            }
            else
            {
                // Any exception from signing out, opening the dialog or rebuilding the player list
                // is caught and dropped, leaving the label as far as it was updated.
                try
                {
                    Clear();
                    m_signInAnimStr = ".   ";
                    m_signInAnimTimer = 0.0f;
                    AddText(m_signInAnimStr);

                    // A cached name here means the prompt is already showing, so this is the
                    // second activation. The name is cleared before ParseSignOut, and Update later
                    // refills it from Parse.
                    if (!string.IsNullOrEmpty(m_parseUserName))
                    {
                        m_parseUserName = "";
                        NetAsyncGameManager.ParseSignOut();

                    }
                    else
                    {
                        // let the person login with parse
                        World.Instance.GameManager.AddDialog(DialogParseLogin.Create(PlayerIndex.One));
                    }

                    // The player list is re-initialized after both paths, including right after
                    // the login dialog opens and before the login completes.
                    TBSPlayerList.Instance.Init();
                    UpdateLabel();
                }
                catch (Exception)
                {
                }
            }
        }

        private void ParseSignedIn()
        {
            // True only when a different, non-empty name was stored earlier. For example, a stored
            // "a" with a new "b" triggers the reset, while a first sign-in (stored empty) or the
            // same user again skips both the reset and the cloud load.
            bool bSignedInOtherDuringCampaign = 
                !string.IsNullOrEmpty(TBSOptionsCampaign.Instance.ParseLastUserName) &&
                TBSOptionsCampaign.Instance.ParseLastUserName != NetAsyncGameManager.ParseUserName;

            //reset any experience for a previous user
            if (bSignedInOtherDuringCampaign)
            {
                TBSOptionsCampaign.Instance.ResetProfileExperience();

                TBSPlayer localPlayer = TBSPlayerList.Instance.GetFirstLocalPlayer();
                if (localPlayer != null)
                {
                    localPlayer.FillProfileDataFromLocal();
                    localPlayer.UpdateLocalPlayerName();
                }
            }

            // The new name is stored before LoadCloud runs, so the next comparison is made against
            // this user.
            TBSOptionsCampaign.Instance.ParseLastUserName = NetAsyncGameManager.ParseUserName;

            //load campaign progress if necessary
            if (bSignedInOtherDuringCampaign)
                TBSOptionsCampaign.LoadCloud();
        }

        private string m_parseUserName = "";
        /// <summary>
        /// True while the sign-out prompt replaces the user name; an activation while it is set
        /// signs out.
        /// </summary>
        private bool m_bSignOutPrompt = false;
        /// <summary>
        /// Set from the frame a sign-in is seen starting until Update sees it finish.
        /// </summary>
        private bool m_bWaitForSignIn = false;
        /// <summary>
        /// Seconds the sign-out prompt has been shown, compared against 2.5 in Update.
        /// </summary>
        private float m_signOutPromptTimer = 0.0f;
        /// <summary>
        /// Seconds since the dot pattern last advanced; reset on every step and whenever the
        /// animation restarts.
        /// </summary>
        private float m_signInAnimTimer = 0.0f;
        /// <summary>
        /// Current four-character dot pattern; only AddedToWorld, SignIn and the Update cycle
        /// assign it.
        /// </summary>
        private string m_signInAnimStr;
        private static bool s_bInitSignInCallback = false;
    }
}
