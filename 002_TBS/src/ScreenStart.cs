/*
 * Runs the main start menu: it builds the labelled items, routes their selection messages to the
 * matching screen or dialog, and turns the back button or Escape into an exit confirmation. The
 * purchase item is added only in trial mode. MaybeSetupNonTrialMenu rebuilds the whole item list
 * when the recorded purchase state disagrees with the current trial check, which it runs from
 * Start, when the screen is re-enabled, and when gamer services finish initializing. Start
 * subscribes to the Switchboard messages and input delegates that Stop removes. Update also opens
 * pending profile or save dialogs and jumps to AsyncGameList when a launch session id is waiting.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Input;
using Microsoft.Xna.Framework;
using AngelXNA.Util;
using AngelXNA.Messaging;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using TBS.Properties;

namespace TBS
{
    public class ScreenStart : TBSScreenMenu, IMessageListener
    {
		/// <summary>
		/// Records whether the list currently holds the purchase item; MaybeSetupNonTrialMenu
		/// compares it with the current trial check to decide on a rebuild.
		/// </summary>
		private bool m_bHasPurchaseMenuItem;
		/// <summary>
		/// Last seen gamer-service state, so Update reacts only to the change from uninitialized to
		/// initialized.
		/// </summary>
		private bool m_bGamerServiceInit;
        /// <summary>
        /// Each message's Name is a Switchboard subject subscribed in Start, and ReceiveMessage
        /// compares incoming messages against these same static instances with ==.
        /// </summary>
        private static class Messages
        {
			public static Message_MenuItem SelectSP = new Message_MenuItem("SelectSingleplayer");
            public static Message_MenuItem SelectMP = new Message_MenuItem("SelectMultiplayer");
			public static Message_MenuItem SelectPurchase = new Message_MenuItem("SelectPurchase");
			public static Message_MenuItem SelectProfile = new Message_MenuItem("SelectProfile");
			public static Message_MenuItem SelectAchievements = new Message_MenuItem("SelectAchievements");
			public static Message_MenuItem SelectLeaderboards = new Message_MenuItem("SelectLeaderboards");
			public static Message_MenuItem SelectHelp = new Message_MenuItem("SelectHelp");
			public static Message_MenuItem SelectQuit = new Message_MenuItem("SelectQuit");
		}
		
        public ScreenStart() : base()
        {
            // Items are built once in the constructor, with trial status read straight from
            // Platform.
            m_bShowBack = false;
            AddScreenStartMenuItems();
        }
		
		public override bool Enabled 
		{ 
			get 
			{
				return base.Enabled;
			}
			set
			{
				// Only a real change does anything; re-enabling while the screen is active and the
				// game is not exiting re-runs the trial menu check.
				if(Enabled != value)
				{
					base.Enabled = value;
		
					if(value && IsActive() && !World.Instance.Game.IsExiting)
					{
						MaybeSetupNonTrialMenu();
					}
				}
			}
		} 	
		
		protected void AddScreenStartMenuItems()
		{		
			// Here trial status comes from the platform alone, while MaybeSetupNonTrialMenu also
			// requires gamer services to be initialized.
			m_bHasPurchaseMenuItem = Platform.Instance.IsTrialMode;
			
			int x = TBSGameManager.FEMenuStartX;
			int y = TBSGameManager.FEMenuStartY;
			int line = 0;
			int space = TBSGameManager.FELineSpace;
			
			string defaultFont = "ShowcardGothicTitle";

			// The resolution flags move the menu down; on phone resolutions the code also switches
			// font, shifts the menu right by 60 and tightens line spacing by 2.
			if(skullsoftheshogun.droid.MainActivity.HighRes)
			{
				y += 180;
			}

			if(skullsoftheshogun.droid.MainActivity.PhoneRes)
			{
				defaultFont = "ShowcardGothic";
				y += 70;
				x += 60;
				space -= 2;
			}
			
			// Items are spaced by pre-incrementing line. With y 100 and space 40, multiplayer sits
			// at 100 and campaign at 140; without the purchase item, profile and help sit at 180
			// and 220, and with it purchase takes 180 while the rest move to 220 and 260.
			AddMenuItem(x, y, AllResources.FE_START_MULTIPLAYER, defaultFont, Messages.SelectMP, TBSGameManager.FELabelAlign);
			AddMenuItem(x, y + (space * ++line), AllResources.FE_START_CAMPAIGN, defaultFont, Messages.SelectSP, TBSGameManager.FELabelAlign);
            
            // Relies on the multiplayer label being the first entry in m_menuItems.
            AchievementAndLeaderboardManager.Instance.RegisterVersusLabel((UILabel) m_menuItems[0].m_label);

			if (m_bHasPurchaseMenuItem)
			{
				string fontName = "ShowcardGothicTitle";
				// Unlock texts of 17 or more characters use another font and drop 5 units; y is
				// restored right after, so only this item moves.
				if(AllResources.UI_UNLOCK_FULL_GAME_PHONE.Length >= 17)
				{
					fontName = "ShowcardGothicUIBig";
					y+= 5;
				}
				
				AddMenuItem(x, y + (space * ++line), AllResources.UI_UNLOCK_FULL_GAME_PHONE, fontName, Messages.SelectPurchase, TBSGameManager.FELabelAlign);
				if(AllResources.UI_UNLOCK_FULL_GAME_PHONE.Length >= 17)
				{
					y-= 5;
				}
			}
			
			AddMenuItem(x, y + (space * ++line), AllResources.DLG_PROFILE, defaultFont, Messages.SelectProfile, TBSGameManager.FELabelAlign);
			AddMenuItem(x, y + (space * ++line), AllResources.UI_HELP, defaultFont, Messages.SelectHelp, TBSGameManager.FELabelAlign);
		}
	
        protected void MaybeSetupNonTrialMenu()
        {
            // Until gamer services are initialized this check reads as not trial.
            // ProcessTrialAchievements runs on every call, but the list is rebuilt only on a
            // mismatch.
            bool isActuallyTrial = World.Instance.GameManager.IsGamerServiceInitialized && Platform.Instance.IsTrialMode;

            AchievementManager.Instance.ProcessTrialAchievements(isActuallyTrial);

            if (m_bHasPurchaseMenuItem != isActuallyTrial)
            {
                m_bHasPurchaseMenuItem = isActuallyTrial;

                // Old labels must leave the World before Clear, because Clear only empties the
                // list; the rebuilt items are then re-highlighted at the previous index.
                for (int i = 0; i < m_menuItems.Count; i++)
                    World.Instance.Remove(m_menuItems[i].m_label);

                m_menuItems.Clear();

                AddScreenStartMenuItems();
                Highlight(m_curMenuIndex, false);
            }
		}

		/// <summary>
		/// Static because SignedIn is a static event; the flag keeps later screen instances from
		/// attaching OnSignIn a second time.
		/// </summary>
		private static bool s_bRegisteredSignInHandler = false;

		public static void RegisterSignIn()
		{
			if(!s_bRegisteredSignInHandler)
			{
				SignedInGamer.SignedIn += OnSignIn;
				s_bRegisteredSignInHandler = true;
			}
		}
		
		public override void Start()
		{
			// Plays the Root animation before base.Start, as the splash does with its own
			// animation.
			TBSScreenMenu.Menu(TBSScreenMenu.MenuAnim.Root);
			
			base.Start();
			
            // Snapshot taken after base.Start; Update compares against it to catch initialization
            // that finishes later.
            m_bGamerServiceInit = World.Instance.GameManager.IsGamerServiceInitialized;
			
			ScreenPlayLevel.InCampaignMode = false;
		
			RequestSaveDevice();
			RegisterSignIn();
			
			// Picks the first signed-in gamer on every entry; OnSignIn replaces it when someone
			// signs in later.
			World.Instance.GameManager.SetActivatedGamer(World.Instance.GameManager.GetFirstSignedInGamer());

			// just in case they hang around too long
			PublisherLogo.CleanupLogo();

            TBSPlayerList.Instance.Init();

			World.Instance.Camera.Position = new Vector3(0,0,50);
			// Runs after the player list init and camera placement; because it may rebuild items,
			// the color loop below works on the final list.
			MaybeSetupNonTrialMenu();
			
			Switchboard.Instance.Subscribe(Messages.SelectSP.Name, this);
			Switchboard.Instance.Subscribe(Messages.SelectMP.Name, this);
			Switchboard.Instance.Subscribe(Messages.SelectPurchase.Name, this);
			Switchboard.Instance.Subscribe(Messages.SelectProfile.Name, this);
			Switchboard.Instance.Subscribe(Messages.SelectHelp.Name, this);
			Switchboard.Instance.Subscribe(Messages.SelectQuit.Name, this);
			
			for (int i = 0; i < m_menuItems.Count; i++)
			{
				// Disabled wins over highlighted. Coming from the splash, each label starts fully
				// transparent and fades to its color over 0.7; otherwise the color is set
				// immediately.
				Color targetColor = TextColor_Normal;

				if (!m_menuItems[i].m_label.Enabled)
				{
					targetColor = TextColor_Disabled;
				}
				else if (i == m_curMenuIndex)
				{
					targetColor = TextColor_Highlight;
				}

                if (World.Instance.GameManager.GetPreviousScreen() is ScreenSplash)
                {
                    m_menuItems[i].m_label.Color = new Color(0, 0, 0, 0);
                    m_menuItems[i].m_label.ChangeColorTo(targetColor, 0.7f, true);
                }
                else
                {
                    m_menuItems[i].m_label.Color = targetColor;
                }
			}
			
			// Setup back key to trigger a quit dialog
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnPhoneBackBtn, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);
		}
		
		protected override void InitHighlight()
		{
			base.InitHighlight();
			for (int i = 0; i < m_menuItems.Count; i++)
			{               
               // Only the current item that is still fading gets retargeted to the highlight
               // color, so a fade begun in Start ends highlighted; the loop breaks because just
               // one index can match.
               if (m_curMenuIndex == i && m_menuItems[i].m_label.Enabled && m_menuItems[i].m_label.InChangeColorTo())
               {
                  m_menuItems[i].m_label.ChangeColorTo(TextColor_Highlight, 0.7f, true);
                  break;
               }
            }	
		}
		public override void Stop()
		{
			// Unsubscribes the same six subjects and removes the two input delegates that Start
			// added.
			base.Stop();
			Switchboard.Instance.Unsubscribe(Messages.SelectSP.Name, this);
			Switchboard.Instance.Unsubscribe(Messages.SelectMP.Name, this);
			Switchboard.Instance.Unsubscribe(Messages.SelectPurchase.Name,this);
			Switchboard.Instance.Unsubscribe(Messages.SelectProfile.Name,this);
			Switchboard.Instance.Unsubscribe(Messages.SelectHelp.Name,this);
			Switchboard.Instance.Unsubscribe(Messages.SelectQuit.Name,this);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnPhoneBackBtn, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);
		}

        private void OnPhoneBackBtn(object sender, InputManager.GamePadButton b, int controllerIndex)
        {
            // Ignored while disabled; otherwise it queues an exit confirmation for the first
            // controller.
            if (!Enabled)
                return;

            World.Instance.GameManager.AddDialog(DialogExitConfirm.Create(Screen.GetFirstController()));
        }

        private void OnBackKeyDown(object sender, Keys k)
        {
            // Escape reuses the gamepad path with the first controller's index, so both inputs
            // share the Enabled check.
            OnPhoneBackBtn(sender, InputManager.GamePadButton.Back, (int)GetFirstController());
        }

        private static void RequestSaveDevice()
        {
			// Requests a device only when none exists, so the calls from Start and from each
			// sign-in do not repeat the request.
			if (World.Instance.GameManager.SaveDevice == null)
			    World.Instance.GameManager.RequestSaveDevice();
        }

        private static void OnSignIn(object sender, SignedInEventArgs e)
        {
            // Static handler attached by RegisterSignIn; it makes sure a save device exists and
            // makes the newly signed-in gamer the activated one.
            RequestSaveDevice();
			World.Instance.GameManager.SetActivatedGamer(e.Gamer);
        }

		public void ReceiveMessage(Message message) 
		{
			if(message == Messages.SelectSP)
			{
				World.Instance.GameManager.MoveTo("SinglePlayerSelect");
			}
			else if(message == Messages.SelectMP)
			{
				World.Instance.GameManager.MoveTo("MultiplayerSelect");
			}
			else if(message == Messages.SelectPurchase)
			{
				// Purchase does nothing once the platform no longer reports trial mode.
				if (Platform.Instance.IsTrialMode)
				{
					DialogBuyGame.BuyGame((int)Screen.GetFirstController());
				}
			}
			else if(message == Messages.SelectProfile)
			{
				World.Instance.GameManager.MoveTo("ProfileOverview");
			}
			else if(message == Messages.SelectHelp)
			{
				World.Instance.GameManager.MoveTo("HelpAndOptions");
			}
            else if (message == Messages.SelectQuit)
            {
				// In trial mode, quit shows a buy dialog instead of the exit confirmation.
				if (Platform.Instance.IsTrialMode)
				{
					World.Instance.GameManager.AddDialog(DialogBuyGame1.Create(Screen.GetFirstController(), true));
					return;
				}
				World.Instance.GameManager.AddDialog(DialogExitConfirm.Create(Screen.GetFirstController()));
			}
			
		}

		public override void Update(GameTime aTime) 
		{ 
            // Fires once, when gamer services become ready after Start, and re-runs the trial menu
            // check.
            if (!m_bGamerServiceInit && World.Instance.GameManager.IsGamerServiceInitialized)
            {
                m_bGamerServiceInit = true;
                MaybeSetupNonTrialMenu();
            }
            
            base.Update(aTime);

			if(PerformanceManager.Instance.NeedsAssessment())
			{
				// The assessment result feeds the graphic quality settings in the same frame.
				PerformanceManager.Instance.Assess(World.Instance.Camera, World.Instance.GraphicsDevice);
				ClientGame.ApplyGraphicQuality();
			}
				
			// The profile error takes precedence; at most one of these dialogs opens per frame,
			// and the other flag stays set for a later frame.
			if(ShowProfileError)
			{
				ShowProfileError = false;
				World.Instance.GameManager.AddDialog(new DialogLoadProfileError());
			}
			else if(ShowSaveNotification)
			{
				ShowSaveNotification = false;
				World.Instance.GameManager.AddDialog(new DialogSaveIconNotify(Screen.GetFirstController()));
			}
			
			// A waiting launch session sends the player to AsyncGameList, but only once gamer
			// services are ready and no dialog is open; the check repeats every frame until both
			// hold.
			if(m_bGamerServiceInit && !String.IsNullOrEmpty(((TBSGameManager)World.Instance.GameManager).AsyncLaunchSessionId))
			{
				if (World.Instance.GameManager.GetCurrentDialog() == null)
				{
					World.Instance.GameManager.MoveTo("AsyncGameList");
				}
			}
		}

		
		/// <summary>
		/// Public static flags that Update consumes, clearing each one when it opens the matching
		/// dialog.
		/// </summary>
		public static bool ShowSaveNotification;
		public static bool ShowProfileError;
    }
   
}
