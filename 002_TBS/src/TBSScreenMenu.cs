/*
 * Runs the animated background and the shared behaviour behind every main-menu screen. One static
 * MenuBackground sprite is shared by all menu instances and owns a MenuAnimStateMachine. Menu()
 * stores a goal in s_goalMenuAnim, and each time the machine asks for a next state it reads that
 * goal again, so the background steps through transition animations until it reaches the goal's
 * resting state. Start adds the background and registers the cheat handlers, then either finishes
 * setup at once or waits in Update until no transition is playing before calling
 * StartAfterTransition and fading in the labels. Stop undoes the registrations, and RemoveBkgd
 * keeps the background alive between menu screens.
 */
namespace TBS
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using AngelXNA;
	using AngelXNA.UI;
	using AngelXNA.Actors;
	using AngelXNA.Input;
	using AngelXNA.Infrastructure;

	// ----------------------------------------------------------------
	// TBSScreenMenu
	// Base functionality for main menu screens
	public class TBSScreenMenu : ScreenMenu
	{
		/// <summary>
		/// Shared by every menu screen; StartAfterTransition creates it on first use and never
		/// rebuilds it afterwards.
		/// </summary>
		protected static UISpriteWidget s_icon = null;

		/// <summary>
		/// Both sign-in widgets are created once and then added to or removed from the "UI" layer
		/// by each screen whose m_bShowSignIn is set.
		/// </summary>
		static private AndroidSignInWidget s_storeSignIn = null;
		static private ParseSignInWidget s_signIn = null;

		/// <summary>
		/// The single background shared by all menus. AddBkgd, AddBkgdLoading and AddCreditsBkgd
		/// create it lazily, and after that only its layer or world membership changes.
		/// </summary>
		static private MenuBackground s_bkgdAnim = null;
		/// <summary>
		/// Static, so every call to GetNextState resolves against the latest goal. Its default of
		/// None maps to "root" through GetMenuAnimStateName.
		/// </summary>
		static private MenuAnim s_goalMenuAnim;
		/// <summary>
		/// Static press counter for the sound toggle; Start resets it to zero.
		/// </summary>
		static private int m_cheatDisableGrossSoundsPressCount = 0;

		/// <summary>
		/// False while Start is waiting for a previous screen's transition.
		/// CheckIfTransitionFinished sets it and runs the deferred setup exactly once.
		/// </summary>
		protected bool m_bTransitionFinished;
		protected bool m_bShowButtons = true;
		/// <summary>
		/// Read by both StartAfterTransition and Stop, so it must not change while the screen is
		/// active or the widgets would be added without being removed.
		/// </summary>
		protected bool m_bShowSignIn = true;
		protected bool m_bShowBack = true;
		/// <summary>
		/// When set, Update restarts the title music on any frame where it is not playing.
		/// </summary>
		protected bool m_bPlayTitleMusic = true;

		/// <summary>
		/// Goals for the background. Every value except None has a resting-state name in
		/// GetMenuAnimStateName.
		/// </summary>
		public enum MenuAnim
		{
			None = 0,
			Title,
			Root,
			Campaign,
			MP,
			Options,
			CreateGame,
			ArmySelect,
			Credits,
			ProfileOverview,
		}

		// Pseudo finite state machine to handle all the different menu anims
		// asks our background class for all its anims and transition anims
		private class MenuAnimStateMachine : AnimStateMachine
		{
			/// <summary>
			/// Returns one step toward the goal, not the whole route. Example with current
			/// "campaign" and goal MP: the campaign branch gives "campaign_to_root". When that
			/// ends, the "_to_root" branch gives "root_to_mp". Its Target is MP, so the check below
			/// then returns "mp".
			/// </summary>
			public string GetNextStateName(MenuAnim goal)
			{
				string curStateName = m_curState != null ? m_curState.Name : null;
				// A machine with no current state starts from "root".
				if (String.IsNullOrEmpty(curStateName))
					return "root";

				// if we are currently in a transition, go to the target of that
				// transition (we don't want to get interrupted mid-transition)
				if (m_curState is MenuTransitionAnimState &&
					((MenuTransitionAnimState)m_curState).Target == goal)
				{
					return GetMenuAnimStateName(goal);
				}

				// Credits is left directly for the goal's resting state, with no transition
				// animation.
				if (curStateName == "credits")
					return GetMenuAnimStateName(goal);

				// move toward our goal state
				// ** NOTE ** this code moves back and forth along a straight line.  
				// You can enable more efficient pathways if it makes sense, but of course
				// then you would have to update the movie as well.
				if (goal == MenuAnim.Title)
				{
					// jump straight in
					return "titleLoop";
				}
				else if (goal == MenuAnim.Credits)
				{
					return "credits";
				}
				else if (curStateName == "title"
					|| curStateName == "titleLoop"
					|| curStateName == "root_to_title")
				{
					// From the title only Root and ArmySelect have routes. Any other goal falls
					// through to the final return, so the background stays where it is.
					if (goal == MenuAnim.Root)
						return "title_to_root";  // transition from title to root menu
					if (goal == MenuAnim.ArmySelect)
						return "armyselect"; // jump to ArmySelect
				}
				else if (curStateName == "root"
					|| curStateName.EndsWith("_to_root"))
				{
					if (goal == MenuAnim.Campaign)
						return "root_to_campaign";
					if (goal == MenuAnim.MP)
						return "root_to_mp";
					if (goal == MenuAnim.Options)
						return "root_to_options";
					// Create game and army select are only reachable through the multiplayer menu,
					// so both go there first.
					if (goal == MenuAnim.CreateGame || goal == MenuAnim.ArmySelect)
						return "root_to_mp";
					if (goal == MenuAnim.ProfileOverview)
						return "root_to_profile";
				}
				else if ((curStateName == "campaign"
					|| curStateName == "root_to_campaign")
					&& goal != MenuAnim.Campaign)
				{
					return "campaign_to_root";
				}
				else if ((curStateName == "mp"
					|| curStateName == "root_to_mp"
					|| curStateName == "armyselect_to_mp"
					|| curStateName == "creategame_to_mp"))
				{
					// Army select is reached in two hops, mp to create game and then create game
					// to army select.
					if (goal == MenuAnim.CreateGame || goal == MenuAnim.ArmySelect)
						return "mp_to_creategame";
					if (goal != MenuAnim.MP)
						return "mp_to_root";
				}
				else if ((curStateName == "options"
					|| curStateName == "root_to_options")
					&& goal != MenuAnim.Options)
				{
					return "options_to_root";
				}
				else if ((curStateName == "profile"
					|| curStateName == "root_to_profile")
					&& goal != MenuAnim.ProfileOverview)
				{
					return "profile_to_root";
				}
				else if (curStateName == "creategame"
					|| curStateName == "mp_to_creategame"
					|| curStateName == "armyselect_to_creategame")
				{
					// From create game, every goal except CreateGame and ArmySelect first returns
					// to mp and continues from there.
					if (goal == MenuAnim.ArmySelect)
						return "creategame_to_armyselect";
					if (goal != MenuAnim.CreateGame)
						return "creategame_to_mp";
				}
				else if (curStateName == "armyselect"
					|| curStateName == "creategame_to_armyselect")
				{
					if (goal == MenuAnim.CreateGame)
						return "armyselect_to_creategame";
					if (goal != MenuAnim.ArmySelect)
						return "armyselect_to_mp";
				}

				// No route applies, so the current state is kept. For a resting state this means
				// the background stays put.
				return curStateName;
			}

			/// <summary>
			/// Maps a goal to the name of its resting state. None and any unlisted value give
			/// "root".
			/// </summary>
			public string GetMenuAnimStateName(MenuAnim m)
			{
				if (m == MenuAnim.Title)
					return "title";
				if (m == MenuAnim.Root)
					return "root";
				if (m == MenuAnim.Campaign)
					return "campaign";
				if (m == MenuAnim.MP)
					return "mp";
				if (m == MenuAnim.Options)
					return "options";
				if (m == MenuAnim.CreateGame)
					return "creategame";
				if (m == MenuAnim.ArmySelect)
					return "armyselect";
				if (m == MenuAnim.Credits)
					return "credits";
				if (m == MenuAnim.ProfileOverview)
					return "profile";

				return "root";
			}

			// have to allow this to override so we can refresh our goal state
			protected override AnimState GetNextState()
			{
				// Because the goal is static, a goal changed by Menu() during a transition is used
				// the next time the base machine asks for a state.
				return GetState(GetNextStateName(s_goalMenuAnim));
			}
		}

		// custom transition state to handle transitioning between different menus
		private class MenuTransitionAnimState : AnimState_PlayCustom
		{
			public MenuAnim Target;
			public string SoundCue_Name;
			/// <summary>
			/// Frame on which SoundCue_Name plays. For "root_to_options" the cue "UI_Dialog_Enter"
			/// plays on the first update where the current frame is 15 or higher.
			/// </summary>
			public int SoundCue_Frame;
			bool m_bSoundCueTriggered;

			public MenuTransitionAnimState(string animName, MenuAnim m)
				: base(animName)
			{
				Target = m;
				Looping = false;
				BlendEnable = false;
			}

			public override void OnEnter()
			{
				base.OnEnter();

				// Reset on every entry so the cue plays again each time the transition is reused.
				m_bSoundCueTriggered = false;
			}

			public override void OnUpdate(float dt)
			{
				base.OnUpdate(dt);

				if (!m_bSoundCueTriggered)
				{
					if (!String.IsNullOrEmpty(SoundCue_Name))
					{
						SpriteAnim cur = m_owner.Sprite.GetCurrentAnim();
						// Uses >= rather than == so the cue still fires when a large dt skips past
						// the exact frame.
						if (cur != null && cur.GetFrame() >= SoundCue_Frame)
						{
							World.Instance.SoundManager.PlayInGameSound(SoundCue_Name, this);
							m_bSoundCueTriggered = true;
						}
					}
				}
			}
		}

		// handles the menu title background animation 
		private class MenuBackground : SpriteActor
		{
			bool m_bAddedToWorld;
			/// <summary>
			/// Index of the title part read by the three GetTitle* methods. Each returns a neutral
			/// default when there is no sprite or fewer parts than this index needs.
			/// </summary>
			static private int m_titlePartIdx = 1;

			public bool IsAddedToWorld
			{
				get { return m_bAddedToWorld; }
			}

			public Vector2 GetTitlePos()
			{
				if (SpriteObject != null)
				{
					if (m_titlePartIdx < SpriteObject.Parts.Count)
						return SpriteObject.Parts[m_titlePartIdx].Position;
				}

				return Vector2.Zero;
			}

			public Vector2 GetTitleSize()
			{
				if (SpriteObject != null)
				{
					if (m_titlePartIdx < SpriteObject.Parts.Count)
						return SpriteObject.Parts[m_titlePartIdx].Scale;
				}

				return Vector2.Zero;
			}

			public Color GetTitleColor()
			{
				if (SpriteObject != null)
				{
					if (m_titlePartIdx < SpriteObject.Parts.Count)
						return SpriteObject.Parts[m_titlePartIdx].Color;
				}

				return Color.Transparent;
			}

			public MenuBackground()
				: base(new MenuAnimStateMachine())
			{
				LoadUncachedASEFile("Anims\\CUTSCENES\\SPLASHSCREEN_4.ase");

				// Empty, so every animation is registered under its bare name.
				string innerAnimSuffix = "";
                // Display regular SOTS HD logo
                SpriteObject.Parts[1].Visible = true;
                // Hide the alternate logo
                SpriteObject.Parts[226].Visible = false;
                // For Korean (ISO code "ko"), three parts are found by texture name and their
                // textures are swapped before any state is registered.
                if (TBS.Properties.AllResources.Culture.TwoLetterISOLanguageName == "ko")
                {
                    SpriteObject.ReplacePartTexture(
                        SpriteObject.FindPart("Cutscenes\\logo_bone"),
                        "Cutscenes\\logo_bone_ko");
                    SpriteObject.ReplacePartTexture(
                        SpriteObject.FindPart("Cutscenes\\SOTS_HD_LOGO_OUTLINE"),
                        "Cutscenes\\SOTS_HD_LOGO_OUTLINE_ko");
                    SpriteObject.ReplacePartTexture(
                        SpriteObject.FindPart("Cutscenes\\SOTS_LOGO"),
                        "Cutscenes\\SOTS_LOGO_ko");
                }
                

				AnimState loopState = new AnimState_PlayCustom("00" + innerAnimSuffix);
				loopState.Looping = true;
				loopState.BlendEnable = false;
				// set default state to loop because it's always safe to jump here
				AnimSM.AddDefaultState("titleLoop", loopState);

				// Plays once and names "titleLoop" as its follow-on.
				AnimState titleState = new AnimState_PlayCustom("0a" + innerAnimSuffix);
				titleState.NextStateName = "titleLoop";
				titleState.Looping = false;
				titleState.BlendEnable = false;
				// this is the first title state, but if we're alrd transitioning from the title, we will transition toward root
				AnimSM.AddState("title", titleState);

				AnimState rootState = new AnimState_PlayCustom("03" + innerAnimSuffix);
				rootState.BlendEnable = false;
				AnimSM.AddState("root", rootState);

				AnimState campaignState = new AnimState_PlayCustom("09" + innerAnimSuffix);
				campaignState.BlendEnable = false;
				AnimSM.AddState("campaign", campaignState);

				// The multiplayer rest state uses a staged loop built from two animations.
				AnimState mpState = new AnimState_PlayStagedLoop("06a" + innerAnimSuffix, "06b" + innerAnimSuffix);
				mpState.BlendEnable = false;
				AnimSM.AddState("mp", mpState);

				AnimState creategameState = new AnimState_PlayCustom("12" + innerAnimSuffix);
				creategameState.BlendEnable = false;
				AnimSM.AddState("creategame", creategameState);

				AnimState optionsState = new AnimState_PlayCustom("15" + innerAnimSuffix);
				optionsState.BlendEnable = false;
				AnimSM.AddState("options", optionsState);

				AnimState profileOverviewState = new AnimState_PlayCustom("22" + innerAnimSuffix);
				profileOverviewState.BlendEnable = false;
				AnimSM.AddState("profile", profileOverviewState);

				AnimState armySelectState = new AnimState_PlayCustom("18" + innerAnimSuffix);
				armySelectState.BlendEnable = false;
				AnimSM.AddState("armyselect", armySelectState);

				//------------------------

				AnimState titleToRootAnimState = new MenuTransitionAnimState("01" + innerAnimSuffix, TBSScreenMenu.MenuAnim.Root);
				AnimSM.AddState("title_to_root", titleToRootAnimState);

				AnimState rootToCampaignAnimState = new MenuTransitionAnimState("07" + innerAnimSuffix, TBSScreenMenu.MenuAnim.Campaign);
				AnimSM.AddState("root_to_campaign", rootToCampaignAnimState);

				AnimState rootToMultiPlayerAnimState = new MenuTransitionAnimState("04" + innerAnimSuffix, TBSScreenMenu.MenuAnim.MP);
				AnimSM.AddState("root_to_mp", rootToMultiPlayerAnimState);

				AnimState rootToOptionsAnimState = new MenuTransitionAnimState("13" + innerAnimSuffix, TBSScreenMenu.MenuAnim.Options);
				((MenuTransitionAnimState)rootToOptionsAnimState).SoundCue_Name = "UI_Dialog_Enter";
				((MenuTransitionAnimState)rootToOptionsAnimState).SoundCue_Frame = 15;
				AnimSM.AddState("root_to_options", rootToOptionsAnimState);

				AnimState multiPlayerToRootAnimState = new MenuTransitionAnimState("05" + innerAnimSuffix, TBSScreenMenu.MenuAnim.Root);
				AnimSM.AddState("mp_to_root", multiPlayerToRootAnimState);

				AnimState optionsToRootAnimState = new MenuTransitionAnimState("14" + innerAnimSuffix, TBSScreenMenu.MenuAnim.Root);
				AnimSM.AddState("options_to_root", optionsToRootAnimState);

				AnimState campaignToRootAnimState = new MenuTransitionAnimState("08" + innerAnimSuffix, TBSScreenMenu.MenuAnim.Root);
				AnimSM.AddState("campaign_to_root", campaignToRootAnimState);

				AnimState mpToCreateGameAnimState = new MenuTransitionAnimState("10" + innerAnimSuffix, TBSScreenMenu.MenuAnim.CreateGame);
				AnimSM.AddState("mp_to_creategame", mpToCreateGameAnimState);

				AnimState createGameToMPAnimState = new MenuTransitionAnimState("11" + innerAnimSuffix, TBSScreenMenu.MenuAnim.MP);
				AnimSM.AddState("creategame_to_mp", createGameToMPAnimState);

				AnimState rootToProfileAnimState = new MenuTransitionAnimState("20" + innerAnimSuffix, TBSScreenMenu.MenuAnim.ProfileOverview);
				AnimSM.AddState("root_to_profile", rootToProfileAnimState);

				AnimState profileToRootAnimState = new MenuTransitionAnimState("21" + innerAnimSuffix, TBSScreenMenu.MenuAnim.Root);
				AnimSM.AddState("profile_to_root", profileToRootAnimState);

				AnimState createGameToArmySelectAnimState = new MenuTransitionAnimState("16" + innerAnimSuffix, TBSScreenMenu.MenuAnim.ArmySelect);
				AnimSM.AddState("creategame_to_armyselect", createGameToArmySelectAnimState);

				AnimState armySelectToCreateGameAnimState = new MenuTransitionAnimState("17" + innerAnimSuffix, TBSScreenMenu.MenuAnim.CreateGame);
				AnimSM.AddState("armyselect_to_creategame", armySelectToCreateGameAnimState);

				AnimState armySelectToMPAnimState = new MenuTransitionAnimState("19" + innerAnimSuffix, TBSScreenMenu.MenuAnim.MP);
				AnimSM.AddState("armyselect_to_mp", armySelectToMPAnimState);

				// Credits loops and is not a transition, so IsInTransition is false while it
				// plays.
				AnimState creditsAnimState = new AnimState_PlayCustom("CREDITS");
				creditsAnimState.BlendEnable = false;
				creditsAnimState.Looping = true;
				AnimSM.AddState("credits", creditsAnimState);

				//------------------------

				AnimSM.GoToState("root");
			}

			/// <summary>
			/// Updates the machine and the sprite with zero time, then syncs the camera, so the
			/// first rendered frame already shows the current state.
			/// </summary>
			public override void AddedToWorld()
			{
				base.AddedToWorld();

				// Tracked so the Add* helpers can choose between adding the actor and moving it to
				// another layer.
				m_bAddedToWorld = true;

				if (SpriteObject != null)
				{
					m_animSM.Update(0.0f);
					SpriteObject.AdvanceAnim(0.0f);

					UpdateCamera();
				}
			}

			void UpdateCamera()
			{
				if (SpriteObject == null || SpriteObject.Camera == null)
					return;

				SpriteObject.Camera.UpdateGameCamera();
			}

			public override void RemovedFromWorld()
			{
				base.RemovedFromWorld();

				m_bAddedToWorld = false;
			}

			public override void Update(GameTime aTime)
			{
				base.Update(aTime);

				UpdateCamera();
			}

			public override void Render(Camera aCamera, GraphicsDevice aDevice)
			{
				if (SpriteObject == null)
				{
					base.Render(aCamera, aDevice);
					return;
				}

				// Draws the sprite at the actor's position with unit scale. The base renderer is
				// used only when no sprite is loaded.
				SpriteObject.Render(aCamera, aDevice, Position, Vector2.One);
			}
		}

		public TBSScreenMenu()
			: base()
		{
			TextColor_Highlight = Color.White;
			// Normal text is light grey, and disabled text is darker and slightly transparent.
			TextColor_Normal = new Color(196, 196, 196, 255);
			TextColor_Disabled = new Color(100, 100, 100, 230);

			ClientDock = UIWidget.ClientDockType.BottomRight;

			SoundCue_Select = "2D_MenuSelect";
			SoundCue_Highlight = "2D_MenuHighlight";
			SoundCue_Cancel = "2D_MenuCancel";

			HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
			HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
		}

		protected override void OnAddLabel(UILabel l)
		{
		}

		/// <summary>
		/// When the previous screen is ScreenWaitForTransition or ScreenSettings and the game is
		/// not restoring from a tombstone, Start returns early. It then skips cheat registration,
		/// AddBkgd and StartAfterTransition, and Update later finishes setup through
		/// CheckIfTransitionFinished.
		/// </summary>
		public override void Start()
		{			
			// idle time is used for a "demo reel" mode if the player doesn't do anything, so 
			// when we pop to a menu we want to reset that counter
			InputManager.Instance.IdleTimeReset();
			
			Screen prev = World.Instance.GameManager.GetPreviousScreen();
			TBSGameManager tbsGM = World.Instance.GameManager as TBSGameManager;
			if (tbsGM != null && !tbsGM.LoadingFromTombstone)
			{
				if ((prev is ScreenWaitForTransition || prev is ScreenSettings))
				{
					m_bTransitionFinished = false;
					return;
				}
				else
				{
					m_bTransitionFinished = true;
				}
			}
			else
			{
				m_bTransitionFinished = true;
			}

			if (tbsGM != null && tbsGM.LoadingFromTombstone)
			{
				// After a tombstone restore, the world camera is placed at a fixed position before
				// the background is added.
				World.Instance.Camera.Position = new Vector3(0, 0, 50);
			}

			m_cheatDisableGrossSoundsPressCount = 0;

			// pressing G with right shift held (or the back button) five times toggles gross sounds
			InputManager.Instance.AssignOnKeyDownDelegate(Keys.G, OnGrossCheatKey, this);
			InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnGrossCheatBtn, this);

			// The background must be in the world before StartAfterTransition, because AddBkgd
			// puts it into the goal's resting state.
			AddBkgd();

			StartAfterTransition();
		}

		/// <summary>
		/// Holds the deferred part of startup. base.Start runs here, so the base menu setup waits
		/// until the transition has finished.
		/// </summary>
		public virtual void StartAfterTransition()
		{			
			if (s_icon == null)
			{
				s_icon = new UISpriteWidget();
				s_icon.ContentSlot = 0;
				s_icon.LoadASEFile("Anims\\UI\\Skull_Cursor_menu.ase");
				s_icon.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                s_icon.ScreenSize = new Vector2(12, 12);
                s_icon.PlayAnim("Idle");
			}

			base.Start();
			UpdateControllerLabels();
			UpdateSelectedIcon();

			if (s_storeSignIn == null)
			{
				s_storeSignIn = new AndroidSignInWidget();
				s_storeSignIn.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
				s_storeSignIn.ClientDock = UIWidget.ClientDockType.TopLeft;
				s_storeSignIn.ClientPosition = new Vector2(20, 10);
			}
			if ( m_bShowSignIn )
			{
				World.Instance.Add(s_storeSignIn, "UI");
			}

			if (s_signIn == null)
			{
				s_signIn = new ParseSignInWidget();
				s_signIn.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
				s_signIn.ClientDock = UIWidget.ClientDockType.BottomLeft;
				s_signIn.ClientPosition = new Vector2(20, -10);
			}
			if ( m_bShowSignIn )
			{
				World.Instance.Add(s_signIn, "UI");
			}
		}

		public static bool IsAttractMode()
		{
			// Always false.
			return false;
		}

		public override void Update(GameTime aTime)
		{
			// Runs before base.Update so deferred setup finishes before the base menu updates this
			// frame.
			CheckIfTransitionFinished();

			base.Update(aTime);

			if ( m_bPlayTitleMusic )
			{
				UpdateTitleMusic();
			}
			UpdateControllerLabels();
			UpdateSelectedIcon();
		}

		protected virtual void CheckIfTransitionFinished()
		{
			// Has no effect once the flag is set. With no background at all, IsInTransition is
			// false and setup completes on the first Update.
			if (!m_bTransitionFinished &&
				!IsInTransition())
			{
				m_bTransitionFinished = true;
				StartAfterTransition();
				// Labels fade in only on this deferred path, not when Start finishes immediately.
				FadeInList();
			}
		}

		public static void UpdateTitleMusic()
		{
			if (!World.Instance.SoundManager.IsPlaying("TitleMusic"))
			{
				World.Instance.SoundManager.PlayMusic("TitleMusic");
			}
		}

		public override void Stop()
		{
			// Cleared so that a later Start defaults to the waiting state until it decides
			// otherwise.
			m_bTransitionFinished = false;

			// Removes the background only when RemoveBkgd's next- or current-screen rules call for
			// it.
			RemoveBkgd();

			if ( m_bShowSignIn )
			{
				World.Instance.Remove(s_storeSignIn);
			}

			if ( m_bShowSignIn )
			{
				World.Instance.Remove(s_signIn);
			}

			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.G, OnGrossCheatKey, this);
			InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnGrossCheatBtn, this);

			base.Stop();
		}

		void OnGrossCheatKey(object sender, Keys k)
		{
			// G counts as a press only while this menu is enabled and Right Shift is held.
			if (this.Enabled)
			{
				if (InputManager.Instance.IsKeyDown(Keys.RightShift))
				{
					CheatGrossDisableSounds();
				}
			}
		}

		void OnGrossCheatBtn(object o, InputManager.GamePadButton b, int controllerIndex)
		{
			if (this.Enabled)
			{
				// Counts only while Back is still held on the controller that raised the event.
				if (GamePad.GetState((PlayerIndex)controllerIndex).IsButtonDown(Buttons.Back))
				{
					CheatGrossDisableSounds();
				}
			}
		}

		void CheatGrossDisableSounds()
		{
			// The fifth press (count 5 > 4) resets the count to zero, plays a confirmation sound
			// and flips the static flag. Five more presses flip it back.
			m_cheatDisableGrossSoundsPressCount++;
			if (m_cheatDisableGrossSoundsPressCount > 4)
			{
				m_cheatDisableGrossSoundsPressCount = 0;
				World.Instance.SoundManager.PlayInGameSound("TutorialActionPerform", this);
				TBS.UnitAction_PickUpSkull.DisableGrossSounds = !TBS.UnitAction_PickUpSkull.DisableGrossSounds;
			}
		}

		public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
		{
			if (this.Enabled)
			{
				// check for cheat
				if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back))
				{
					CheatGrossDisableSounds();
				}
			}

			return base.TouchDownEvent(id, screenCoordinates);
		}

		private bool ThumbstickMoved(PlayerIndex playerIndex)
		{
			GamePadState state;

			try
			{
				state = GamePad.GetState(playerIndex);
				if (state.IsConnected)
				{
					// A squared length above 0.05 means a stick magnitude of about 0.224.
					// Exceptions are swallowed, and a disconnected pad reports false.
					return (state.ThumbSticks.Left.LengthSquared() > 0.05f ||
						state.ThumbSticks.Right.LengthSquared() > 0.05f);
				}
			}
			catch
			{
			}

			return false;
		}

		public override void Render(Camera aCamera, GraphicsDevice aDevice)
		{
			base.Render(aCamera, aDevice);
		}

		public static void Menu(MenuAnim m)
		{
			Menu(m, false);
		}

		/// <summary>
		/// Without bOverride, a call during a transition only stores the goal, and GetNextState
		/// picks it up when the machine next asks for a state. With no background yet, the goal
		/// waits for AddBkgd.
		/// </summary>
		public static void Menu(MenuAnim m, bool bOverride)
		{
			// set a goal, then add the menu background to the world - it will see that 
			// it's widely different from the current state and begin an appropriate 
			// transition animation
			s_goalMenuAnim = m;

			if (s_bkgdAnim != null)
			{
				// if we're not already in a transition state
				if (!(s_bkgdAnim.AnimSM.GetCurrentState() is MenuTransitionAnimState &&
					!bOverride))
				{
					// we only want to queue up a state transition when we're in a non-transition state
					s_bkgdAnim.AnimSM.GoToState(
						((MenuAnimStateMachine)s_bkgdAnim.AnimSM).GetNextStateName(s_goalMenuAnim));
				}
			}
		}

		void UpdateControllerLabels()
		{
		}

		void UpdateSelectedIcon()
		{
		}

		Vector2 GetIconScreenPos(UILabel menuLabel)
		{
			// For left-aligned labels the position shifts left by half the label width, and for
			// right-aligned labels it shifts right. Centred labels keep x. All positions then move
			// 24 down. Example: a left-aligned label at x 400 with width 200 gives x 300.
			Vector2 pos = menuLabel.ResolutionAdjustedScreenPosition;

			switch ((menuLabel as UILabel).HorizontalAlignment)
			{
				case TextActor.Alignment.Left:
					pos.X -= menuLabel.ResolutionAdjustedScreenSize.X / 2.0f;
					break;
				case TextActor.Alignment.Right:
					pos.X += menuLabel.ResolutionAdjustedScreenSize.X / 2.0f;
					break;
			}

			pos.Y += 24.0f;

			return pos;
		}

		public static void AddBkgd()
		{
			// Shared lazy creation, also used by AddBkgdLoading and AddCreditsBkgd.
			if (s_bkgdAnim == null)
			{
				s_bkgdAnim = new MenuBackground();
			}

			if (!s_bkgdAnim.IsAddedToWorld)
			{
				// this will cause us to drop into a transition animation if necessary
				World.Instance.Add(s_bkgdAnim, "");
                // On first add, passes the goal's resting state name and true to GoToState.
                // Returning screens therefore show their menu's rest pose.
                s_bkgdAnim.AnimSM.GoToState(((MenuAnimStateMachine)s_bkgdAnim.AnimSM).GetMenuAnimStateName(s_goalMenuAnim), true);
			}
			else
			{
				// signal our background animation to drop into a transition anim if necessary
				World.Instance.UpdateLayer(s_bkgdAnim, "");
				World.Instance.ProcessDeferredLayerChanges();
			}
		}

		/// <summary>
		/// Same as AddBkgd, but uses the "LoadingDisplay" layer that IsBkgdLoading tests for.
		/// </summary>
		public static void AddBkgdLoading()
		{
			if (s_bkgdAnim == null)
			{
				s_bkgdAnim = new MenuBackground();
			}

			if (!s_bkgdAnim.IsAddedToWorld)
			{
				// this will cause us to drop into a transition animation if necessary
				World.Instance.Add(s_bkgdAnim, "LoadingDisplay");
                s_bkgdAnim.AnimSM.GoToState(((MenuAnimStateMachine)s_bkgdAnim.AnimSM).GetMenuAnimStateName(s_goalMenuAnim), true);
            }
			else
			{
				// signal our background animation to drop into a transition anim if necessary
				World.Instance.UpdateLayer(s_bkgdAnim, "LoadingDisplay");
				World.Instance.ProcessDeferredLayerChanges();
			}
		}

		/// <summary>
		/// Uses the "UI" layer and does not force a state, so credits rely on the goal set through
		/// Menu.
		/// </summary>
		public static void AddCreditsBkgd()
		{
			if (s_bkgdAnim == null)
			{
				s_bkgdAnim = new MenuBackground();
			}

			if (!s_bkgdAnim.IsAddedToWorld)
			{
				// this will cause us to drop into a transition animation if necessary
				World.Instance.Add(s_bkgdAnim, "UI");
			}
			else
			{
				// signal our background animation to drop into a transition anim if necessary
				World.Instance.UpdateLayer(s_bkgdAnim, "UI");
				World.Instance.ProcessDeferredLayerChanges();
			}
		}

		public static bool IsBkgdLoading()
		{
			return s_bkgdAnim != null && s_bkgdAnim.IsAddedToWorld && s_bkgdAnim.LayerName == "LoadingDisplay";
		}
		public static void UpdateBkgdLoading()
		{
			// Returns the background from any non-default layer, such as the loading layer, to the
			// default layer.
			if (s_bkgdAnim != null && s_bkgdAnim.IsAddedToWorld && s_bkgdAnim.LayerName != "")
			{
				// signal our background animation to drop into a transition anim if necessary
				World.Instance.UpdateLayer(s_bkgdAnim, "");
				World.Instance.ProcessDeferredLayerChanges();
			}
		}

		public static void RemoveBkgd()
		{
			// The background stays in the world between menu screens so its animation carries on.
			// It is removed only when heading to the world map, a level or a cutscene, or when
			// leaving a level.
			if (s_bkgdAnim != null && s_bkgdAnim.IsAddedToWorld)
			{
				Screen next = World.Instance.GameManager.GetNextScreen();
				Screen cur = World.Instance.GameManager.GetCurrentScreen();
				if (next is ScreenWorldMap ||
					next is ScreenPlayLevel ||
					next is ScreenCutscene ||
					cur is ScreenPlayLevel)
				{
					World.Instance.Remove(s_bkgdAnim);
				}
			}
		}

        protected override void InitHighlight()
        {
            base.InitHighlight();
        }

        protected override void Highlight(int highlightIndex, bool bPlaySound)
        {
			base.Highlight(highlightIndex, bPlaySound);
        }

		public static bool IsInState(string stateName)
		{
			// False when there is no background or no current state.
			if (s_bkgdAnim == null)
				return false;

			AnimState curState = s_bkgdAnim.AnimSM.GetCurrentState();
			return curState != null && curState.Name == stateName;
		}

		public static bool IsInTransition()
		{
			if (s_bkgdAnim == null)
				return false;

			return s_bkgdAnim.AnimSM.GetCurrentState() is MenuTransitionAnimState;
		}

		public static void SkipIntro()
		{
			if (s_bkgdAnim == null)
				return;

			// Skips the intro only while the one-shot "title" state is playing. Any other state is
			// left alone.
			if (s_bkgdAnim.AnimSM.IsInState("title"))
			{
				s_bkgdAnim.AnimSM.GoToState("titleLoop", false);
			}
		}

		protected virtual void FadeInList()
		{
			if (m_menuItems == null)
				return;

			// Disabled colour takes precedence over highlight. Each label starts fully transparent
			// and fades to its colour over 0.3 seconds.
			for (int i = 0; i < m_menuItems.Count; i++)
			{
				Color textColor = TextColor_Normal;
				if (!m_menuItems[i].m_label.Enabled)
				{
					textColor = TextColor_Disabled;
				}
				else
					if (i == m_curMenuIndex)
					{
						textColor = TextColor_Highlight;
					}

				m_menuItems[i].m_label.Color = new Color(0, 0, 0, 0);
				m_menuItems[i].m_label.ChangeColorTo(textColor, 0.3f, true);
			}
		}

		public bool WantsMultiLine(string menuText)
		{			
			if (menuText == null)
				return false;

			// Null is never split, and only text longer than 20 characters is.
			return (menuText.Length > 20);
		}

		/// <summary>
		/// Doubles lineHeight through the ref parameter when the text already has a newline or gets
		/// split. Example: "Continue the campaign now" (25 chars) finds its space at 21 and becomes
		/// "Continue the campaign" plus "\r\n" plus " now", with the leading space kept. A length
		/// above 20 keeps start index 19 in range.
		/// </summary>
		public void AddMultiLineMenuItem(float x, float y, string menuText, string font, Message_MenuItem msg, TextActor.Alignment alignment, ref int lineHeight)
		{
			string s = menuText;
			if (menuText.Contains("\n"))
			{
				lineHeight = lineHeight * 2;
			}
			else
				if (WantsMultiLine(menuText))
				{
					int splitIndex = menuText.IndexOf(" ", 19);
					lineHeight = lineHeight * 2;
					// With no space from index 19 on, the last earlier space is used. With no
					// space at all, the text splits at half its length.
					if (splitIndex < 0)
					{
						// couldn't find a space.  split down the middle
						splitIndex = menuText.LastIndexOf(" ");

						// just a really really long word.  do nothing.
						if (splitIndex < 0)
							splitIndex = menuText.Length / 2;
					}

					s = menuText.Substring(0, splitIndex) + "\r\n" + menuText.Substring(splitIndex, menuText.Length - splitIndex);
				}

			AddMenuItem(x, y, s, font, msg, alignment);
            // Applies tighter line spacing to the label AddMenuItem just appended, which is the
            // last item in the list.
            m_menuItems[m_menuItems.Count - 1].m_label.LineSpacing = -10;
		}
	}
}
