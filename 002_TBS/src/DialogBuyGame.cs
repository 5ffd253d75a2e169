/*
 * A full-screen buy-game prompt: a background image plus buy, exit and optional next labels,
 * driven by gamepad, keyboard, mouse and touch. The mode, set by subclasses, picks the exit text
 * (quit or later), whether the next label and its A and Space bindings exist, and whether exit
 * quits the whole game. Start adds the widgets and registers input delegates, and Stop removes the
 * same set and then processes trial achievements. Buying goes through the static BuyGame. It makes
 * sure gamer services are up, requires a signed-in, non-guest Live gamer on the controller
 * (otherwise it opens a sign-in dialog), then opens the marketplace. Its return value decides
 * whether the dialog closes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Console;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Actors;
using AngelXNA.Util;

namespace TBS
{
    public class DialogBuyGame : Dialog
    {
        // Enum for what button modes are available
        protected enum ButtonMode
        {
            /// <summary>
            /// Exit quits the game and the next label is shown.
            /// </summary>
            ExitBuyNext,
            /// <summary>
            /// No next label, exit just closes, and Space buys.
            /// </summary>
            LaterBuy,
            /// <summary>
            /// Exit just closes and the next label is shown.
            /// </summary>
            LaterBuyNext
        }
        protected bool m_bDone;
        /// <summary>
        /// Subclasses set this before Start. Stop reads it again to undo the same bindings, so it
        /// must not change while the dialog is up.
        /// </summary>
        protected ButtonMode m_mode;

        //Labels for stuff
        protected UIWidget m_bkgd;
        protected TBSFEMenuButton m_buyLabel;
        protected TBSFEMenuButton m_contLabel;
        protected TBSFEMenuButton m_exitLabel;

        protected DialogBuyGame()
        {
            m_bkgd = new UIWidget();
            // Each label is tied to a gamepad button: Y buys, X exits, A goes next.
            m_buyLabel = new TBSFEMenuButton(InputManager.GamePadButton.Y);
            m_exitLabel = new TBSFEMenuButton(InputManager.GamePadButton.X);
            m_contLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);

            m_contLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
            m_exitLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
            m_buyLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
            
            m_bkgd.ClientDock = UIWidget.ClientDockType.TopLeft;
            m_bkgd.ClientPosition = Vector2.Zero;
            // Covers the whole base window, scaled in both X and Y.
            m_bkgd.ScreenSize = new Vector2(UIWidget.BaseWindowWidth, UIWidget.BaseWindowHeight);
            m_bkgd.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_bkgd.SetSprite("UI/buygame");

            m_buyLabel.HorizontalAlignment = TextActor.Alignment.Right;
            m_buyLabel.FontName = GetButtonLabelFont();
            m_buyLabel.ClientDock = UIWidget.ClientDockType.TopLeft;
            m_buyLabel.ScreenPosition = new Vector2(780, 670);
            m_buyLabel.LineSpacing = -5;
            // The exit label gets its text in Start, because that text depends on the mode.
            m_buyLabel.Text = MaybeSplitString(Properties.AllResources.UI_UNLOCK_FULL_GAME);

            m_exitLabel.HorizontalAlignment = TextActor.Alignment.Right;
            m_exitLabel.FontName = GetButtonLabelFont();
            m_exitLabel.ClientDock = UIWidget.ClientDockType.TopLeft;
            m_exitLabel.ScreenPosition = new Vector2(350, 670);
            m_exitLabel.LineSpacing = -5;

            m_contLabel.HorizontalAlignment = TextActor.Alignment.Right;
            m_contLabel.FontName = GetButtonLabelFont();
            m_contLabel.Text = Properties.AllResources.DLG_BUY_NEXT;
            m_contLabel.ClientDock = UIWidget.ClientDockType.TopLeft;
            m_contLabel.ScreenPosition = new Vector2(1170, 670);
            m_contLabel.LineSpacing = -5;
        }

        /// <summary>
        /// True only for non-null text longer than 18 characters.
        /// </summary>
        public static bool WantsMultiLine(String labelText)
        {
            return (labelText != null && labelText.Length > 18);
        }

        public String MaybeSplitString(String labelText)
        {
            String res = labelText;
            if (WantsMultiLine(labelText))
            {
                // Looks for a space at or after index 17. Example: "Unlock the Full Game" has 20
                // characters and no space from index 17 on, so the last space, at 15, is used.
                int splitPoint = labelText.IndexOf(" ", 17);
                if(splitPoint < 0) //If there's no space index after the 17th letter, backtrack to the last space.
                {
                    splitPoint = labelText.LastIndexOf(" ");
                    if(splitPoint < 0) //If there's no space at all, just split at the halfway point
                    {
                        // With no space at all, a 20-character string splits at 10.
                        splitPoint = labelText.Length / 2;
                    }
                }
                // The space at splitPoint starts the second line, so the example becomes "Unlock
                // the Full" and " Game".
                res = labelText.Substring(0, splitPoint) + "\r\n" + labelText.Substring(splitPoint, labelText.Length - splitPoint);
            }
            return res;
        }

        protected string GetButtonLabelFont()
        {
            // Portuguese, French, German and Spanish use the medium font; every other language
            // uses the bigger one.
            string language = Properties.AllResources.Culture.TwoLetterISOLanguageName;

            if (language == "pt" ||
                language == "fr" ||
                language == "de" ||
                language == "es")
            {
                return "ShowcardGothicUIMed";
            }
            else
            {
                return "ShowcardGothicUIBigger";
            }
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        public override void Start()
        {
            base.Start(); //gives it PlayerIndex

            m_bDone = false;

            // Centres the background on the screen in world coordinates and sizes it to the
            // camera's view.
            m_bkgd.Position = World.Instance.Camera.ScreenToWorld(World.Instance.Camera.WindowWidth / 2, World.Instance.Camera.WindowHeight / 2);
            m_bkgd.Size = World.Instance.Camera.GetWorldDimensions();

            World.Instance.Add(m_bkgd, "UI");

            if (m_mode == ButtonMode.ExitBuyNext)
            {
                m_exitLabel.Text = Properties.AllResources.FE_START_QUIT;
            }
            else
            {
                m_exitLabel.Text = Properties.AllResources.DLG_BUY_LATER;
            }

            // The next label and its A and Space bindings exist only in the two modes that have
            // Next.
            if (m_mode == ButtonMode.ExitBuyNext || m_mode == ButtonMode.LaterBuyNext)
            {
                World.Instance.Add(m_contLabel, "UI");

                InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnNextButton, this); //OR KEY DOWN
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnNextKey, this);
            }
            else
            {
                // In LaterBuy, Space is bound to buying instead.
                InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnBuyGameKey, this);
            }

            World.Instance.Add(m_buyLabel, "UI");
            World.Instance.Add(m_exitLabel, "UI");

            // Y buys, X and B exit; on the keyboard Space and Enter buy and Escape exits.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, OnBuyGameButton, this); //OR KEY DOWN
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, OnExitButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnExitButton, this);

            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnBuyGameKey, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnBuyGameKey, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnExitKey, this);


        }

        public override void Stop()
        {
            base.Stop();

            // Mirrors Start's branch, so each delegate Start added is removed.
            if (m_mode == ButtonMode.ExitBuyNext || m_mode == ButtonMode.LaterBuyNext)
            {
                World.Instance.Remove(m_contLabel);

                InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnNextButton, this);
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnNextKey, this);
            }
            else
            {
                InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnBuyGameKey, this);
            }

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, OnBuyGameButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, OnExitButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnExitButton, this);

            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnBuyGameKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnBuyGameKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnExitKey, this);

            World.Instance.Remove(m_bkgd);
            World.Instance.Remove(m_buyLabel);
            World.Instance.Remove(m_exitLabel);
  
            // Runs after the widgets are removed, on every stop.
            AchievementManager.Instance.ProcessTrialAchievements();
        }

        //Gamepad
        private void OnBuyGameButton(Object o, InputManager.GamePadButton b, int controllerIndex)
        {
            // Presses from other controllers, or while disabled, are ignored.
            if (!Enabled || controllerIndex != (int)PlayerIndex)
                return;

            // The dialog closes only when BuyGame returns true; after a sign-in dialog or a
            // failure message box it stays open.
            m_bDone = BuyGame(controllerIndex);
        }

        //Keyboard
        private void OnBuyGameKey(Object o, Keys k)
        {
            if (!Enabled)
                return;

            // The keyboard acts for the first controller.
            m_bDone = BuyGame((int)Screen.GetFirstController());
        }

        /// <summary>
        /// Static so it can be called without a dialog; it plays the select sound first.
        /// </summary>
        public static bool BuyGame(int controllerIndex)
        {
            World.Instance.SoundManager.PlayInGameSound("2D_MenuSelect", null);

            try
            {
                // Gamer services are started only when needed.
                if (!World.Instance.GameManager.IsGamerServiceInitialized)
                {
                    World.Instance.GameManager.InitGamerService();
                }

                TBSPlayer controllingPlayer = TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)controllerIndex);
                // A missing player, a missing gamer, a gamer not signed in to Live, or a guest all
                // lead to the sign-in dialog.
                if (
                        controllingPlayer == null ||
                        controllingPlayer.GetSignedInGamer() == null ||
                         !controllingPlayer.GetSignedInGamer().IsSignedInToLive ||
                         controllingPlayer.GetSignedInGamer().IsGuest)
                {
                    // Stays false when there is no player or gamer, so the sign-in dialog is told
                    // only about a real guest.
                    bool bIsGuest = false;
                    if (controllingPlayer != null && controllingPlayer.GetSignedInGamer() != null)
                    {
                        bIsGuest = controllingPlayer.GetSignedInGamer().IsGuest;
                    }

                    World.Instance.GameManager.AddDialog(new DialogSignInToBuyGame((PlayerIndex)controllerIndex, bIsGuest));
                    return false;
                }


                try
                {
                    // Returns true once ShowMarketplace returns without throwing.
                    Platform.Instance.ShowMarketplace(controllerIndex);
                    return true;
                }
                catch
                {
                    //Notify the user why the marketplace failed.
                    System.Collections.Generic.List<string> buttons = new System.Collections.Generic.List<string>();
                    buttons.Add(Properties.AllResources.DLG_OK);

                    // The message box is asynchronous, with a single OK button and no callback;
                    // returning false keeps the dialog open.
                    Guide.BeginShowMessageBox(" ", Properties.AllResources.DLG_BUYGAME_FAIL,
                                             buttons, 0, MessageBoxIcon.Error, null, null);
                    return false;
                }
            }
            catch (Exception e)
            {
                // Outer failures, including in gamer-service setup, are logged with any inner
                // message, and true is returned, so the dialog closes.
                DeveloperConsole.Instance.AddToConsoleLog(e.Message);
                if (e.InnerException != null)
                {
                    DeveloperConsole.Instance.AddToConsoleLog(e.InnerException.Message);
                }
                return true;
            }
        }

        private void OnNextButton(Object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || controllerIndex != (int)PlayerIndex)
                return;

            Next(controllerIndex);
        }

        private void OnNextKey(Object o, Keys k)
        {
            if (!Enabled)
                return;

            Next((int)Screen.GetFirstController());
        }

        //NOTE: By default, presses anything but buy game just blows the dialog away.
        // Overload this to add additional functionality for continuing dialogs that
        // can hook into the exit buy game dialogs or whatnot.
        protected virtual void Next(int controllerIndex)
        {
            World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", this);
            m_bDone = true;
        }

        private void OnExitButton(Object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || controllerIndex != (int)PlayerIndex)
                return;

            Exit();
        }

        private void OnExitKey(Object o, Keys k)
        {
            if (!Enabled)
                return;

            Exit();
        }

        private void Exit()
        {
            World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", this);

            // If this is the trial dialog, exit the game
            if (m_mode == ButtonMode.ExitBuyNext)
            {
                // Quits the whole game in ExitBuyNext mode; other modes only close the dialog.
                World.Instance.Game.Exit();
            }
            // Otherwise, just be done.
            else
            {
                m_bDone = true;
            }
        }

        /// <summary>
        /// Override this to handle click events.
        /// </summary>
        /// <param name="screenCoordinates">mouse position</param>
        /// <returns>true if the event should stop propogating</returns>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // A left click is tested against buy, then exit, then next, and only the first hit
            // acts.
            if (button == InputManager.MouseButton.Left)
            {
                BoundingBox2D buyLabel = m_buyLabel.ResolutionAdjustedScreenBoundingBox;
                if (buyLabel.Contains(screenCoordinates))
                {
                    m_bDone = BuyGame((int)Screen.GetFirstController());
                }
                else
                {
                    BoundingBox2D exitLabel = m_exitLabel.ResolutionAdjustedScreenBoundingBox;
                    if (exitLabel.Contains(screenCoordinates))
                    {
                        Exit();
                    }
                    else if (m_contLabel != null)
                    {
                        BoundingBox2D contLabel = m_contLabel.ResolutionAdjustedScreenBoundingBox;
                        if (contLabel.Contains(screenCoordinates))
                        {
                            Next((int)Screen.GetFirstController());
                        }
                    }
                }
            }

            // The base result is returned whether or not a label was hit.
            return base.MouseDownEvent(screenCoordinates, button);
        }
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            // A touch release acts as a left click at the same point.
            return MouseDownEvent(screenCoordinates, AngelXNA.Input.InputManager.MouseButton.Left);
        }




    }
} // namespace TBS
