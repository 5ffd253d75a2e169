/*
 * Finishes setting up the play screen once background loading reports it is done, and defines the
 * control bindings the screen relies on. BkgdLoadConfirmed first checks that the map and APT data
 * arrived and calls AssignInputHandlers. It then sets the camera's zoom range and pan speed from
 * the map's size, moves local confirmed players into play and subscribes to the messages the
 * screen reacts to. Next it either hands control to the map script or starts the normal round flow
 * and builds physics boundaries. Last, it clears the restart flags and starts the music.
 * AssignInputHandlers maps gamepad buttons, configurable keys and fixed keys onto this screen's
 * handlers.
 */
using System;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Level;
using AngelXNA.Messaging;
using AngelXNA.UI;
using Microsoft.Xna.Framework.Input;

namespace TBS
{
    public partial class ScreenPlayLevel : Screen, IMessageListener, IGestureListener
    {
        /// <summary>
        /// Event handler run when background loading completes. Nothing below runs unless the load
        /// succeeded, so a failed load leaves input unbound and the camera untouched.
        /// </summary>
        private void BkgdLoadConfirmed(object sender, EventArgs e)
        {
            // A missing map or missing APT data is treated the same as a reported error: the flag
            // is set so there is one failure state, and setup stops here.
            if (m_bLoadError || m_map == null || m_APTdata == null)
            {
                m_bLoadError = true;
                return;
            }

            AssignInputHandlers();

            // Insert Beauty Mode Here ....
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.F12, OnBeautyModeKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.N, OnNextBookmarkKeyDown, this);

            World.Instance.Camera.ZoomEnabled = true;
            World.Instance.Camera.Position = new Vector3(5f, 5f, 5f);
            // Z is half the map height, so a 200-unit-tall map starts the camera 100 units up.
            // The ZoomMaxDist line below then makes this height the furthest zoom-out allowed.
            World.Instance.Camera.Position = new Vector3(m_map.Position.X, m_map.Position.Y, m_map.Size.Y * 0.5f);
            // The zoom range runs from the fixed minimum up to the starting height set above.
            World.Instance.Camera.ZoomMinDist = DEFAULT_ZOOM_MIN_DIST;
            
            World.Instance.Camera.ZoomMaxDist = World.Instance.Camera.Position.Z;


            // Each player in m_players starts at the same default zoom distance, whatever the map
            // size.
            for (int x = 0; x < m_players.Count; ++x)
                m_players[x].ZoomDistance = DEFAULT_ZOOM_DIST;

            // Pan speed, acceleration and deceleration start at the constants. Campaign levels
            // keep them, and other levels may scale them below.
            m_camRegSpeed = CAM_SPEED;
            m_camRegAccel = CAM_ACCEL;
            m_camRegDecel = CAM_DECEL;
            if (!InCampaignMode)
            {
                // A null current page keeps the default camera constants.
                TerritoryMap map = (TerritoryMap)Map.Instance.CurrentPage;
                if (map != null)
                {
                    // The larger map dimension decides the scaling. Maps under 100 units get no
                    // boost, and larger maps count only their size beyond 100.
                    float coveredArea = Math.Max(map.Size.X, map.Size.Y);
                    if (coveredArea < 100)
                    {
                        coveredArea = 0;
                    }
                    else
                    {
                        coveredArea = coveredArea - 100f;
                    }

                    // Example: a 200 by 150 map gives 100 / 155 ≈ 0.65, so speed lands about 65%
                    // of the way from CAM_SPEED to 250. The value is clamped only at 0, so a map
                    // over 255 units gives more than 1, and Lerp then extrapolates past 250, 500
                    // and 700.
                    float lerpVal = Math.Max(coveredArea / 155f, 0f);
                    m_camRegSpeed = MathHelper.Lerp(CAM_SPEED, 250f, lerpVal);
                    m_camRegAccel = MathHelper.Lerp(CAM_ACCEL, 500f, lerpVal);
                    m_camRegDecel = MathHelper.Lerp(CAM_DECEL, 700f, lerpVal);
                }
            }

            // These values go to the camera that exists now, before any ScenarioCamera replacement
            // further down.
            World.Instance.Camera.Speed = m_camRegSpeed;
            World.Instance.Camera.Acceleration = m_camRegAccel;
            World.Instance.Camera.Deceleration = m_camRegDecel;

            World.Instance.SoundManager.PlayInGameSound("2D_StartRound", this);

            if (InCampaignMode)
            {
                // Fade in introduction tutorial tips
                TutorialTipManager.Instance.Enabled = true;
                TutorialTipManager.Instance.PrepareLayers();
            }

			
            // A player is promoted only if it has no NetGamer or a local one, and only from
            // CONFIRMED to PLAYING. Remote players, and players in any other state, keep their
            // state.
            for (int x = 0; x < TBSPlayerList.Instance.Players.Count; ++x)
            {
                if (TBSPlayerList.Instance.Players[x].NetGamer == null || TBSPlayerList.Instance.Players[x].NetGamer.IsLocal)
                {
                    if (TBSPlayerList.Instance.Players[x].State == TBSPlayer.PlayerState.CONFIRMED)
                    {
                        TBSPlayerList.Instance.Players[x].State = TBSPlayer.PlayerState.PLAYING;
                    }
                }
            }
			
			TBSPlayerList.Instance.GetFirstLocalPlayer().FillProfileDataFromLocal();

            // Registers this screen with the Switchboard for these five message names, so those
            // messages are delivered to it as an IMessageListener.
            Switchboard.Instance.Subscribe(Messages.StartBattle.Name, this);
            Switchboard.Instance.Subscribe(Messages.ModeScriptOnly.Name, this);
            Switchboard.Instance.Subscribe(Messages.ModeLevelComplete.Name, this);
            Switchboard.Instance.Subscribe(Messages.DeathByFalling.Name, this);
            Switchboard.Instance.Subscribe(Messages.DisplayEquippedEmblem.Name, this);

            // Script takes precedence
            if(MapScript != null)
            {
                // With a map script, the screen switches to script-only mode first, and the script
                // is reset before it either resumes or starts.
                ChangeMode(Mode.ROUND_SCRIPT_ONLY);
                MapScript.Reset();
                // A positive ScriptCommand resumes the script at that stored command index instead
                // of entering it, and the round number is shown only if the script asks for it at
                // that point. Zero or a negative value starts the script from the beginning.
                if (m_map.ScriptCommand > 0)
                {
                    MapScript.RestoreToIndex(m_map.ScriptCommand);
                    if (MapScript.ShouldDisplayRoundNum())
                        GoToModeRoundDisplayNum();
                }
                else
                {
                    MapScript.Enter();
                    // Runs one script update with zero elapsed time straight after Enter.
                    MapScriptUpdate(0);
                }
            }

            else
            {
                // In a net game the round display starts once every machine has loaded the map.
                if(!World.Instance.IsNetGame)
                    GoToModeRoundDisplayNum();
                else
                    WaitForNetPlayers();

                // Physics boundaries are built only on this non-script path. A "MainCamera" actor
                // of type ScenarioCameraData supplies both the bounded area and a ScenarioCamera
                // built around the existing camera. Without that actor, the current page's
                // position and size are used.
                ScenarioCameraData camData = Actor.GetNamed("MainCamera") as ScenarioCameraData;
                if (camData != null)
                {
                    CreatePhysicsBoundaries(camData.Position, camData.Size, true);
                    World.Instance.Camera = new ScenarioCamera(camData, World.Instance.Camera);
                    // The minimum zoom is set again because this is a new camera object.
                    World.Instance.Camera.ZoomMinDist = DEFAULT_ZOOM_MIN_DIST;
                }
                else
                    CreatePhysicsBoundaries(Map.Instance.CurrentPage.Position, Map.Instance.CurrentPage.Size, true);
				
            }

            // The restart flags are cleared only after all the setup above, on both the script and
            // non-script paths.
            IsRestartingMap = false;
            IsRestartingCheckpoint = false;

            WeatherManager.Instance.StartMusic();
        }
		
		
		
		//// Functions mostly to assign callback delegates to certain input.
        public void AssignInputHandlers()
        {
            //////////////////////////////////////// End Turn
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, OnEndTurnButtonDown, this);
            // Each action is bound for both gamepad and keyboard. Key codes from
            // TBSOptionsCampaign are read as enum values at the moment of binding, so a later
            // change to those options does not alter bindings made here.
            InputManager.Instance.AssignOnButtonUpDelegate(InputManager.GamePadButton.Y, OnEndTurnButtonUp, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_EndTurn, OnEndTurnKeyDown, this);
            InputManager.Instance.AssignOnKeyUpDelegate(TBSOptionsCampaign.Instance.Key_EndTurn, OnEndTurnKeyUp, this);
            //////////////////////////////////////// Attack
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, OnPrimaryButtonDown, this);
            InputManager.Instance.AssignOnButtonUpDelegate(InputManager.GamePadButton.X, OnPrimaryButtonUp, this);
            
			// Attack has a configurable key plus NumPad1, and both share the same press and
			// release handlers.
			InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack, OnPrimaryKeyDown, this);
            InputManager.Instance.AssignOnKeyUpDelegate(TBSOptionsCampaign.Instance.Key_Attack, OnPrimaryKeyUp, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.NumPad1, OnPrimaryKeyDown, this);
            InputManager.Instance.AssignOnKeyUpDelegate(Keys.NumPad1, OnPrimaryKeyUp, this);
            //////////////////////////////////////// Use
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnSecondaryButtonDown, this);
            InputManager.Instance.AssignOnButtonUpDelegate(InputManager.GamePadButton.B, OnSecondaryButtonUp, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Use, OnSecondaryKeyDown, this);
            InputManager.Instance.AssignOnKeyUpDelegate(TBSOptionsCampaign.Instance.Key_Use, OnSecondaryKeyUp, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.NumPad3, OnSecondaryKeyDown, this);
            InputManager.Instance.AssignOnKeyUpDelegate(Keys.NumPad3, OnSecondaryKeyUp, this);
            //////////////////////////////////////// Order
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnTertiaryButtonDown, this);
            // Order and Cancel bind only press handlers, with no release counterpart.
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order, OnTertiaryKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.NumPad0, OnTertiaryKeyDown, this);
            //////////////////////////////////////// Cancel
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, OnCancelKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Decimal, OnCancelKeyDown, this);
            //////////////////////////////////////// Change Selectable - For Units And Sub CObjs
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_ChangeUnits, OnChangeSelectableKeyDown, this);
            //////////////////////////////////////// Chat Buttons
            if (IsAsyncGame)
            {
                // An async game gets the async chat button's handler. Otherwise, only a game that
                // was networked gets the online chat handler, and a local game binds no chat key.
                // Both cases use Key_AsyncChat.
                InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_AsyncChat, MobileButton_AsyncChat.Instance.OnChatKeyDown, this);
            }
            else if (WasNetGame)
            {
                InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_AsyncChat, MobileButton_OnlineChat.Instance.OnChatKeyDown, this);
            }
            //////////////////////////////////////// Change Selection of Units or SubObjs
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.DPadLeft, OnChangeUnitLeftButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.DPadRight, OnChangeUnitRightButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.DPadUp, OnChangeUnitUpButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.DPadDown, OnChangeUnitDownButtonDown, this);
            // Unit selection accepts three key sets for each direction: the configured keys, the
            // arrow keys, and NumPad 4, 6, 8 and 2.
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Left, OnChangeUnitLeftKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Right, OnChangeUnitRightKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Up, OnChangeUnitUpKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Down, OnChangeUnitDownKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Left, OnChangeUnitLeftKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Right, OnChangeUnitRightKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Up, OnChangeUnitUpKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Down, OnChangeUnitDownKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.NumPad4, OnChangeUnitLeftKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.NumPad6, OnChangeUnitRightKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.NumPad8, OnChangeUnitUpKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.NumPad2, OnChangeUnitDownKeyDown, this);
            //////////////////////////////////////// Quit Game
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnStartButtonDown, this);            
            // Escape goes to OnQuitGameKeyDown, while the Start and BigButton gamepad buttons both
            // go to OnStartButtonDown.
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnQuitGameKeyDown, this);
            //////////////////////////////////////// Access Pause Menu
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.BigButton, OnStartButtonDown, this);
            //////////////////////////////////////// Stat Overlay
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.RightTrigger, OnInfoButtonDown, this);
            // The stat overlay opens from RightTrigger, the configured key and NumPad9.
            InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_PlayerInfo, OnInfoKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.NumPad9, OnInfoKeyDown, this);
            //////////////////////////////////////// Camera Zoom In / Out
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemPlus, OnZoomInKeyDown, this);
            // Both the main-row plus and minus keys and the numpad Add and Subtract keys zoom the
            // camera.
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Add, OnZoomInKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemMinus, OnZoomOutKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Subtract, OnZoomOutKeyDown, this);
        }
    }
}
