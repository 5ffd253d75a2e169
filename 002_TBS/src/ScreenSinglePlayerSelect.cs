/*
 * Runs the single-player menu, whose five entries cover starting or resuming the campaign,
 * loading, deleting and going back. Start checks whether any campaign entry is unlocked and swaps
 * the labels of the first two items to match, so OnSelect must read index 0 and 1 through
 * m_bCampaignStarted. It also greys out load and delete in trial mode or without a save device,
 * and fixes ScreenPlayLevel's static settings for a campaign game. Starting a new campaign over an
 * existing one goes through a shared confirm dialog that resets campaign progress and deletes old
 * battle saves before the intro.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Util;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Input;
using AngelXNA.UI;
using TBS.Properties;
using skullsoftheshogun.droid;

namespace TBS
{
	public class ScreenSinglePlayerSelect : TBSScreenMenu
	{
		/// <summary>
		/// True when at least one campaign entry is unlocked; recomputed on every Start and used by
		/// OnSelect to decide what indices 0 and 1 mean.
		/// </summary>
		private bool m_bCampaignStarted;

		/// <summary>
		/// Items are stacked one line space apart starting from the front-end menu origin; for
		/// example, on PhoneRes with a line space L, the origin moves by (+60, +70) and items sit
		/// at Y, Y+(L-2), up to Y+4(L-2).
		/// </summary>
		public ScreenSinglePlayerSelect() : base()
		{
            int nMenuStartX = TBSGameManager.FEMenuStartX;
            int nMenuStartY = TBSGameManager.FEMenuStartY;
            string sFont = "ShowcardGothicTitle";
            int nLineSpace = TBSGameManager.FELineSpace;

            // HighRes and PhoneRes add up if both are set, giving a total vertical shift of 250.
            if (MainActivity.HighRes)
            {
                nMenuStartY += 180;
            }

            if (MainActivity.PhoneRes)
            {
                sFont = "ShowcardGothic";
                nMenuStartY += 70;
                nMenuStartX += 60;
                nLineSpace -= 2;
            }

            // The labels set here are only initial; Start overwrites the text of items 0 and 1 on
            // every visit.
            AddMenuItem(nMenuStartX, nMenuStartY, AllResources.FE_SINGLEPLAYER_NEW, sFont, null, TBSGameManager.FELabelAlign);
            AddMenuItem(nMenuStartX, nMenuStartY + nLineSpace, AllResources.FE_SINGLEPLAYER_RESUME, sFont, null, TBSGameManager.FELabelAlign);
            AddMenuItem(nMenuStartX, nMenuStartY + nLineSpace * 2, AllResources.FE_SINGLEPLAYER_LOAD, sFont, null, TBSGameManager.FELabelAlign);
            AddMenuItem(nMenuStartX, nMenuStartY + nLineSpace * 3, AllResources.FE_CAMPAIGN_DELETEGAME, sFont, null, TBSGameManager.FELabelAlign);
            AddMenuItem(nMenuStartX, nMenuStartY + nLineSpace * 4, AllResources.FE_BACK, sFont, null, TBSGameManager.FELabelAlign);
		}

		/// <summary>
		/// The campaign animation is requested before base.Start.
		/// </summary>
		public override void Start()
		{
            TBSScreenMenu.Menu(TBSScreenMenu.MenuAnim.Campaign);
			base.Start();

			m_bCampaignStarted = false;
			// Stops at the first unlocked entry; an empty CampaignData array leaves the campaign
			// counted as not started.
			for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length; ++i)
			{
				if (TBSOptionsCampaign.Instance.CampaignData[i].m_bUnlocked)
				{
					m_bCampaignStarted = true;
					break;
				}
			}

			// Resume/New
			m_menuItems[0].m_label.Clear();
			m_menuItems[1].m_label.Clear();
			// With progress, Resume takes slot 0 and New moves to slot 1; without it, slot 1 holds
			// a disabled Resume, which OnSelect ignores.
			if (m_bCampaignStarted)
			{
				m_menuItems[0].m_label.AddText(AllResources.FE_SINGLEPLAYER_RESUME );
				m_menuItems[1].m_label.AddText(AllResources.FE_SINGLEPLAYER_NEW );
				((Renderable)(m_menuItems[1].m_label)).Enabled = true;
				((Actor)(m_menuItems[1].m_label)).Color = (m_curMenuIndex == 1 ? TextColor_Highlight : TextColor_Normal) ;
			}
			else
			{
				m_menuItems[0].m_label.AddText(AllResources.FE_SINGLEPLAYER_NEW );
				m_menuItems[1].m_label.AddText(AllResources.FE_SINGLEPLAYER_RESUME );
				((Renderable)(m_menuItems[1].m_label)).Enabled = false;
				((Actor)(m_menuItems[1].m_label)).Color = TextColor_Disabled;
			}

            // Load and delete share one condition: both need a non-trial game and a save device.
            if (!Platform.Instance.IsTrialMode && TBSGameManager.GetSaveDevice() != null)
            {
                ((Renderable)(m_menuItems[2].m_label)).Enabled = true;
                ((Actor)(m_menuItems[2].m_label)).Color = (m_curMenuIndex == 2 ? TextColor_Highlight : TextColor_Normal);
                ((Renderable)(m_menuItems[3].m_label)).Enabled = true;
                ((Actor)(m_menuItems[3].m_label)).Color = (m_curMenuIndex == 3 ? TextColor_Highlight : TextColor_Normal);
            }
            else
            {
                ((Renderable)(m_menuItems[2].m_label)).Enabled = false;
                ((Actor)(m_menuItems[2].m_label)).Color = TextColor_Disabled;
                ((Renderable)(m_menuItems[3].m_label)).Enabled = false;
                ((Actor)(m_menuItems[3].m_label)).Color = TextColor_Disabled;
            }

            // The camera is placed at a fixed position each time the screen starts.
            World.Instance.Camera.Position = new Vector3(0, 0, 50);

			InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
			InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
			InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, new InputManager.DelegateOnKeyEvent(OnBackKeyDown), this);

			// These statics configure the next campaign match: two-army deathmatch, no time limit
			// and no starting rice.
			ScreenPlayLevel.InCampaignMode = true;
			ScreenPlayLevel.Game = ScreenPlayLevel.GameType.DeathMatch;
			ScreenPlayLevel.NumArmies = 2;
			ScreenPlayLevel.TimeLimit = ScreenPlayLevel.RoundTime.None;
			ScreenPlayLevel.StartingRice = 0;
            ScreenWorldMap.CreateLocalSession();
		}

		/// <summary>
		/// Removes exactly the three bindings Start added, with the same delegates and owner.
		/// </summary>
		public override void Stop()
		{
			InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
			InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, new InputManager.DelegateOnButtonEvent(OnBackButtonDown), this);
			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, new InputManager.DelegateOnKeyEvent(OnBackKeyDown), this);

			base.Stop();
		}

		public override void Back()
		{
			World.Instance.GameManager.MoveTo("StartMenu");
			base.Back();
		}

		public void OnBackButtonDown(Object o, InputManager.GamePadButton b, int controllerIndex)
		{
			if (!this.Enabled || controllerIndex != (int)Screen.GetFirstController()) return;
			
			Back();
		}

		public void OnBackKeyDown(Object o, Keys k)
		{
			if (!this.Enabled) return;

			Back();
		}

		/// <summary>
		/// Both flags are set before any branch, so every choice, including Back, leaves campaign
		/// mode on and async play off.
		/// </summary>
		public override void OnSelect(int index)
		{
			ScreenPlayLevel.InCampaignMode = true;
            ScreenPlayLevel.IsAsyncGame = false;
			if ( index == 2 )
			{
				World.Instance.GameManager.AddDialog(DialogLoadMenu.Create(Screen.GetFirstController()));
			}
			else if ( index == 3 )
			{
                World.Instance.GameManager.AddDialog(DialogDeleteMenu.Create(Screen.GetFirstController()));
			}
			else if ( index == 4 )
			{
				Back();
			}
            else
            {
                // With no progress, index 0 plays the intro and index 1 does nothing.
                if (m_bCampaignStarted)
                {
                    if (index == 0)
                    {
                        World.Instance.GameManager.MoveTo("WorldMap");
                    }
                    else if (index == 1)
                    {
                        World.Instance.GameManager.AddDialog(DialogConfirmNewCampaign.Create());
                    }
                }
                else if (index == 0)
                {
                    World.Instance.GameManager.MoveTo("CutsceneIntro");
                }
            }
		}

		/// <summary>
		/// A confirm dialog shown only when New is picked while a campaign is already in progress.
		/// </summary>
		class DialogConfirmNewCampaign : DialogConfirm
		{
			static DialogConfirmNewCampaign s_instance;
			/// <summary>
			/// One instance is shared across uses; only the player index is refreshed on each call.
			/// </summary>
			public static DialogConfirmNewCampaign Create()
			{
				if ( s_instance == null ) s_instance = new DialogConfirmNewCampaign();
				s_instance.PlayerIndex = Screen.GetFirstController();
				return s_instance;
			}

			/// <summary>
			/// Sets the dialog's text, background, colours, font and sound cues from the game's
			/// shared dialog style.
			/// </summary>
			public DialogConfirmNewCampaign() : base(AllResources.DLG_SINGLEPLAYER_NEWCAMPAIGN, AllResources.DLG_CONFIRM, AllResources.DLG_CANCEL)
			{
				SetBackground("UI\\dialogue_confirm", 75, 60);
				TextColor_Highlight = TBSGameManager.DlgText_Selected;
				TextColor_Normal = TBSGameManager.DlgText_Normal;
				DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
				DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
				HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
				HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

				FontName = "ShowcardGothicTitle";

				SoundCue_Select = "2D_MenuSelect";
				SoundCue_Highlight = "2D_MenuHighlight";
				SoundCue_Cancel = "2D_MenuCancel";
				SoundCue_Start = "UI_Dialog_Enter";
				SoundCue_Stop = "UI_Dialog_Exit";
			}

			/// <summary>
			/// Order matters: progress is reset and saved first, then the map index and markers are
			/// reset, then battle saves are deleted and finally the intro starts.
			/// </summary>
			protected override void OnConfirm()
			{
				TBSOptionsCampaign.Instance.ResetCampaignLevels();
				TBSOptionsCampaign.Save();

				// reset the level to show in the level select
				ScreenWorldMap.CurrentMapIndex = 0;

				// find screen and force marker reset
				ScreenWorldMap sWM = World.Instance.GameManager.GetScreen("WorldMap") as ScreenWorldMap;
				// The world map screen may not be registered, in which case no marker reset is
				// done.
				if ( sWM != null )
				{
					sWM.InitMarkers(true);
				}

                // clean up any old battle data
                try
                {
                    TBSGameManager.SaveGameData[] saveGameData = ((TBSGameManager)(World.Instance.GameManager)).GetSaveGameData(true, 2); // 2 == BattleFile
                    ISaveDevice saveDevice = TBSGameManager.GetSaveDevice();
                    if (saveGameData != null && saveDevice != null)
                    {
                        for (int curGame = 0; curGame < saveGameData.Length; ++curGame)
                        {
                            // Every returned entry except the first is deleted locally, and from
                            // the cloud device when it is ready.
                            if (curGame != 0)
                            {
                                saveDevice.Delete(World.Instance.GameManager.SavePath, saveGameData[curGame].m_map);
                                if (World.Instance.GameManager.CloudSaveDevice != null && World.Instance.GameManager.CloudSaveDevice.IsReady)
                                    World.Instance.GameManager.CloudSaveDevice.DeleteAsync(World.Instance.GameManager.SavePath, saveGameData[curGame].m_map, null);
                            }
                        }
                    }
                }
                catch { }

				// Reached even if battle cleanup threw, because the empty catch swallows any
				// exception.
				World.Instance.GameManager.MoveTo("CutsceneIntro");
			}
		}
	}
}
