/*
 * Shows a sign-in/sign-out toggle for player one's Guide sign-in, placed top-left with the Start
 * icon always drawn before the label. Update hides the widget whenever Guide.LiveAvailable is
 * false, reads player one's signed-in gamer and rebuilds the label only when the signed-in state
 * has changed. Pressing Start, or lifting a touch inside the widget, signs out when signed in and
 * otherwise opens the sign-in guide. While MainActivity.FirstRun is set, the next Update clears it
 * and opens the sign-in guide once by itself.
 */
using System;
using System.Linq;
using AngelXNA.UI;
using AngelXNA.Input;
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.Infrastructure;

namespace TBS
{
    class AndroidSignInWidget : TBSFEMenuButton
    {
        /// <summary>
        /// Signed-in state the current label was built for; UpdateLabel compares it with signedIn
        /// so the text is rebuilt only on a change.
        /// </summary>
        private bool wasSignedIn = false;
        private bool signedIn = false;

        /// <summary>
        /// Passing true forces the Start icon into the label even with no gamepad connected; with
        /// left alignment the base Text setter writes icon, space, then text.
        /// </summary>
        public AndroidSignInWidget() : base( InputManager.GamePadButton.Start, true )
        {
            HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
            VerticalAlignment = UILabel.VerticalAlignmentType.Top;
            FontName = "CustardParse";
        }

        public override void Update(Microsoft.Xna.Framework.GameTime aTime)
        {
            SignedInGamer gamer = AngelXNA.Infrastructure.GameManager.GetSignedInGamer(Microsoft.Xna.Framework.PlayerIndex.One);

            this.Visible = Guide.LiveAvailable;
            signedIn = gamer != null && gamer.IsSignedInToLive;

            UpdateLabel();

            base.Update(aTime);
            
            // FirstRun is cleared before the guide is shown, so the automatic prompt runs once
            // even if ShowSignIn throws, which the empty catch ignores. Resetting Guide.IsVisible
            // afterwards keeps the IsVisible check in SignIn from blocking later requests.
            if ( skullsoftheshogun.droid.MainActivity.FirstRun )
            {
                skullsoftheshogun.droid.MainActivity.FirstRun = false;
                if ( !Guide.IsVisible )
                {
                    try
                    {
                        Guide.ShowSignIn(1, false);
                    }
                    catch
                    {
                    }
                    Guide.IsVisible = false;
                }
            }
        }

        public override void AddedToWorld()
        {
            SignedInGamer gamer = AngelXNA.Infrastructure.GameManager.GetSignedInGamer(Microsoft.Xna.Framework.PlayerIndex.One);

            signedIn = gamer != null && gamer.IsSignedInToLive;
            // Setting wasSignedIn opposite to signedIn makes UpdateLabel see a change, so the
            // label is always built when the widget is added.
            wasSignedIn = !signedIn;
            UpdateLabel();

            base.AddedToWorld();

            // The delegate is removed again in RemovedFromWorld, so Start only toggles sign-in
            // while the widget is in the world.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnStartBtn, this);
        }

        public override void RemovedFromWorld()
        {
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnStartBtn, this);
            base.RemovedFromWorld();
        }

        private void OnStartBtn( object o, AngelXNA.Input.InputManager.GamePadButton btn, int controllerIndex )
        {
            if (signedIn)
            {
                SignOut();
            }
            else
            {
                SignIn();
            }
        }

        private void UpdateLabel()
        {
            if (wasSignedIn == signedIn)
                return;

            wasSignedIn = signedIn;
            Clear();

            if (signedIn)
            {
                Text = TBS.Properties.AllResources.DLG_GPLAY_SIGNOUT; 
            }
            else
            {
                Text = TBS.Properties.AllResources.DLG_GPLAY_SIGNIN;
            }
        }

        public override bool TouchUpEvent(int id, Microsoft.Xna.Framework.Vector2 screenCoordinates)
        {
            // Touches are ignored while the widget is disabled, when there is no current screen,
            // or when that screen is disabled.
            if (!Enabled || 
                World.Instance.GameManager.GetCurrentScreen() == null ||
                !World.Instance.GameManager.GetCurrentScreen().Enabled)
            {
                return false;
            }

            if (ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                if (signedIn)
                {
                    SignOut();
                }
                else
                {
                    SignIn();
                }
            }

            // The base call drops the highlight and returns false, so the touch is not reported as
            // consumed.
            return base.TouchUpEvent(id, screenCoordinates);
        }

        private void SignIn()
        {
            if (!Guide.IsVisible)
            {
                Guide.ShowSignIn(1, false);
            }
        }

        private void SignOut()
        {
            SignedInGamer gamer = AngelXNA.Infrastructure.GameManager.GetSignedInGamer(Microsoft.Xna.Framework.PlayerIndex.One);
            
            if (gamer != null)
            {
                gamer.SignOut();
            }
        }
    }
}
