/*
 * Runs one frame of the play-level screen. Early exits come first: while loading, after a load
 * error, or when a disconnect or player-leave event is handled, the rest of the frame is skipped.
 * After those checks it converts queued players to AI under a lock and decides whether the battle
 * has finished. It then advances a round-mode state machine whose label animations are timed by
 * m_roundModeTimer. Button hints are rebuilt from the current selection, tablet drag holds are
 * tracked, and physics is stepped only in the play and script-only modes. SkipRoundAnims,
 * GetWinner, GetAwardXPPlayer, UpdatePhase and IsLoadingSaveMidTurn are helpers called from here
 * or from other parts of the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AngelXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Colors = AngelXNA.Util.Colors;

namespace TBS
{
	public partial class ScreenPlayLevel : AngelXNA.UI.Screen, AngelXNA.Messaging.IMessageListener, AngelXNA.Input.IGestureListener
	{
        /// <summary>
        /// Because of the early returns below, no timer, script, camera or physics work happens on
        /// a frame that handles a load error, a self-disconnect or a player leaving. Game-over
        /// detection runs before the round-mode branches, so a finished battle is acted on in the
        /// same frame.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime aTime)
        {
            // if the loading display is active, we won't update or draw
            if (AngelXNA.UI.LoadingDisplay.Instance.IsActive)
            {
                return;
            }

			// if there was a load error, we bail back to main screen
			if (m_bLoadError)
			{
				// The screen change happens before the error dialog is added, so the dialog is
				// queued after the move to the main screen.
				AngelXNA.Infrastructure.World.Instance.GameManager.MoveToMainScreen ();
				AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog (DialogLoadGameError.Create (AngelXNA.UI.Screen.GetFirstController ()));
				return;
			}
			
			// check for disconnection
			if (m_bDisconnectSelf)
			{
				// A dialog is raised only if the game is not over and no disconnect, XBL or
				// transition dialog is already up, so repeated disconnect flags do not stack
				// dialogs.
				if (m_roundMode != Mode.ROUND_GAMEOVER &&
					! AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog (typeof (DialogNetPlayerDisconnected)) &&
                    ! AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog(typeof(DialogNetPlayerDisconnectedCampaign)) &&
                    ! AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog(typeof(DialogNetPlayerDisconnectedAsync)) &&
					! AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog (typeof (DialogXBLDisconnect)) &&
					! AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog (typeof (DialogTransition)))
				{
                    // Dialog choice: campaign gets the campaign variant; async gets the async
                    // variant unless an async turn-complete dialog is showing; a net game gets the
                    // net variant; anything else gets the XBL disconnect dialog.
                    if (InCampaignMode || IsAsyncGame)
                    {
                        if (InCampaignMode)
                        {
                            AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog(new DialogNetPlayerDisconnectedCampaign());
                        }
                        else if (! AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog(typeof(DialogAsyncTurnComplete)))
                        {
                            AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog(new DialogNetPlayerDisconnectedAsync());
                        }
                    }
                    else if (AngelXNA.Infrastructure.World.Instance.IsNetGame)
					{
						AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog (new DialogNetPlayerDisconnected ());
					}
					else
					{
						AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog (new DialogXBLDisconnect (false)); // don't return to main menu
					}					
				}
                // The waiting mode has no per-frame work in the mode switch below, so the round
                // display is started here rather than leaving the screen waiting.
                if (m_roundMode == Mode.WAITING_FOR_NET_PLAYERS)
                {
                    GoToModeRoundDisplayNum();
                }
				// Both flags are cleared, so a player-leave notice pending in the same frame is
				// dropped along with the self-disconnect.
				m_bDisconnectSelf = false;
				m_disconnectedNetPlayer = null;
				return;
			}
			
			// check for net players leaving
			if (m_disconnectedNetPlayer != null)
			{
				// Same guard as the self-disconnect check, but the campaign and async disconnect
				// dialogs are not tested here.
				if (m_roundMode != Mode.ROUND_GAMEOVER &&
					! AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog (typeof (DialogNetPlayerDisconnected)) &&
					! AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog (typeof (DialogXBLDisconnect)) &&
					! AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog (typeof (DialogTransition)))
				{
					if (TBSPlayerList.Instance.GetNumPlayersInGame() > 1) // if not single player, we'll toast give them a chance to quit
					{
						// Both leave dialogs get the first local player and the leaving player's
						// Name; only the dialog type differs.
						AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog (new DialogNetPlayerLeave (TBSPlayerList.Instance.GetFirstLocalPlayer(), m_disconnectedNetPlayer.Name));
					}
					else
					{
						AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog (new DialogNetPlayerLeaveContinue (TBSPlayerList.Instance.GetFirstLocalPlayer(), m_disconnectedNetPlayer.Name));
					}
				}
				// Cleared whether or not a dialog was shown, so each leave event is reported at
				// most once.
				m_disconnectedNetPlayer = null;
				return;
			}

            // Count is read before the lock is taken, so an entry added after this check is
            // handled on the next frame.
            if (m_mpPlayersAIConvert.Count > 0)
            {
                bool lockTaken = false;

                try
                {
                    // The list itself is the lock object; the ref overload sets lockTaken only
                    // when the lock is acquired, and the finally block releases it only in that
                    // case.
                    Monitor.Enter(m_mpPlayersAIConvert, ref lockTaken);

                    for (int i = 0; i < m_mpPlayersAIConvert.Count; ++i)
                    {
                        if (m_mpPlayersAIConvert[i] != null)
                        {
                            // Only entries still present in m_players are converted; null entries
                            // and players not found are skipped, and a player queued twice is
                            // converted twice.
                            for (int j = 0; j < m_players.Count; ++j)
                            {
                                if (m_mpPlayersAIConvert[i] == m_players[j])
                                {
                                    ConvertUnitOwnerToAI(m_mpPlayersAIConvert[i].TeamColor);
                                    break;
                                }
                            }
                        }
                    }

                    // Cleared while still locked, so every queued entry is dropped, converted or
                    // not.
                    m_mpPlayersAIConvert.Clear();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(m_mpPlayersAIConvert);
                    }
                }
            }
			
			// wait for the guide to go away
			if (!DisablePause && Guide.IsVisible && AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentDialog () == null)
			{
				// Added only when no dialog is current, so once the stub dialog is up it is not
				// added again on later frames.
				AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog (DialogStubWaitForGuide.Create ());
			}

			for (int i = 0; i < m_players.Count; ++i)
			{
				m_players[i].DebugDisplay ();
			}

            // dt is in seconds and is the step used by every timer, manager and physics update
            // below.
            float dt = (float)aTime.ElapsedGameTime.TotalSeconds;

            if(Enabled)
                WeatherManager.Instance.Update(dt);

            Unit.UpdateActorColorMgr();

			// see if we're done (one player left)
			bool gameOver = false;
			// UpdateDeadUnits runs for every player, but the || short-circuits, so once one player
			// passes the opponents check the check is not called for later players.
			for (int i = 0; i < m_players.Count; ++i)
			{
				m_players[i].UpdateDeadUnits ();
				gameOver = gameOver || m_players[i].AreAllOpponentsDefeatedExceptOni ();
			}

            // isFarmGameDefeat is the flag that ends the battle below; each game type sets it by
            // its own rule.
            bool isFarmGameDefeat = false;

            if(InCampaignMode)
            {
                // the farming and tutorial battle has different game over criteria
                isFarmGameDefeat = gameOver && m_players[0].IsDefeated();
            }
            else if (IsAsyncGame &&
                     NumArmies > 2)
            {
                // Async games with more than two armies: ends when the local owner is defeated,
                // more than one opponent or more than one human is still undefeated, and the next
                // player in turn order after them is not AI. Example: four armies, local owner
                // beaten, two opponents alive, next seat human, so the flag is true.
                UnitOwner localUnitOwner = AsyncTurnLog.Instance.GetLocalUnitOwner();

                if(localUnitOwner != null)
                    isFarmGameDefeat = AsyncTurnLog.Instance.GetLocalUnitOwner().IsDefeated() &&
                                       (AsyncTurnLog.Instance.GetLocalUnitOwner().GetNumUndefeatedOpponents(false) > 1 || GetNumUndefeatedHumanPlayers() > 1) &&
                                       !(m_players[GetNextTurnMapPos(AsyncTurnLog.Instance.GetLocalUnitOwner().MapPlacement)] is UnitOwner_AI);
            }

            // Fallback for every game type when the rule above gave false: gameOver counts, except
            // when already in script-only or game-over mode.
            if (!isFarmGameDefeat)
                isFarmGameDefeat = gameOver && m_roundMode != Mode.ROUND_SCRIPT_ONLY && m_roundMode != Mode.ROUND_GAMEOVER;
			
            // Ending waits for the unit action queue to empty, so running attack or move
            // animations finish first.
            bool anyUnitActions = UnitActionManager.Instance.HasActions();
            
            if (isFarmGameDefeat && !anyUnitActions)
			{
                // An incomplete map script decides the outcome. If BattleFinishedGotoScriptMode
                // returns true, the turn is ended when no actions remain, the mode becomes
                // script-only and BattleFinished is broadcast. If it returns false, nothing
                // happens this frame.
                if (MapScript != null && !MapScript.IsComplete())
                {
                    if (!anyUnitActions && MapScript.BattleFinishedGotoScriptMode())
                    {
                        if(!UnitActionManager.Instance.HasActions())
                            EndTurn(false, true);

                        ChangeMode(Mode.ROUND_SCRIPT_ONLY);

                        AngelXNA.Messaging.Switchboard.Instance.Broadcast(Messages.BattleFinished);
                    }
                }
                else if (!m_bWaitingForGameOver)
                {
                    // m_bWaitingForGameOver makes this one-shot; zoom level 0 is the same
                    // zoomed-out value ROUND_EXIT uses.
                    GoToModeRoundGameOver(false);
                    m_bWaitingForGameOver = true;
                    AngelXNA.Infrastructure.World.Instance.Camera.ZoomLevel = 0.0f;
                }				
			}

			// Tips are forced visible every frame before they are updated.
			AngelXNA.UI.TutorialTipManager.Instance.Visible = true;			
			AngelXNA.UI.TutorialTipManager.Instance.Update(dt);

			// update shared board elements
			Terrain.Update (dt);

			// update m_roundModeTimer
			m_roundModeTimer += dt;
			
			// Each branch is the per-frame work of the current round mode; m_roundModeTimer,
			// advanced just above, times the label animations.
			if (ScreenPlayLevel.Mode.WAITING_FOR_NET_PLAYERS == m_roundMode)
			{
				// waiting...
			}
            else if (ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY == m_roundMode)
            {                
                // Nothing runs while saving. Unit actions take priority, so the map script only
                // advances on frames with an empty action queue.
                if (!IsSaving)
                {
                    DelegateSequencer.Update(dt);

                    // give battle actions priority
                    if (UnitActionManager.Instance.HasActions())
                        UnitActionManager.Instance.Update(dt);
                    else
                        MapScriptUpdate(dt);
                }
            }
			else if (ScreenPlayLevel.Mode.ROUND_DISPLAY_NUM == m_roundMode)
			{
				// fade label text out when necessary
				if (m_roundModeTimer >= ANIM_ROUND_TEXTOUT && m_roundNumLabel.Visible)
				{
					// Round-number label: shown once the timer passes ANIM_ROUND_TEXTIN and
					// removed from the world at ANIM_ROUND_TEXTOUT; the Visible checks keep each
					// change to a single frame.
					AngelXNA.Infrastructure.World.Instance.Remove (m_roundNumLabel);
					m_roundNumLabel.Visible = false;
				}
				else if (m_roundModeTimer >= ANIM_ROUND_TEXTIN && ! m_roundNumLabel.Visible)
				{
					// show label text when necessary
					m_roundNumLabel.Visible = true;
				}

				// wait for the defined amount of time
				if (m_roundModeTimer >= ANIM_ROUND_LENGTH)
				{
					// After ANIM_ROUND_LENGTH seconds the per-player display follows.
					GoToModeRoundDisplayPlayer ();
				}
			}
			else if (ScreenPlayLevel.Mode.ROUND_DISPLAY_PLAYER == m_roundMode)
			{
				// fade label text out when necessary
				float textIn = ANIM_PLAYER_TEXTIN;
				float textOut = ANIM_PLAYER_TEXTOUT;
				float labelLength = ANIM_PLAYER_LENGTH;
				// At the start of a round, the player with MapPlacement 0 uses the TURN1 timings
				// instead of the normal player-label timings.
				if (IsStartingRound && GetPlayer () != null && GetPlayer ().MapPlacement == 0)
				{
					textIn = ANIM_PLAYER_TURN1_TEXTIN;
					textOut = ANIM_PLAYER_TURN1_TEXTOUT;
					labelLength = ANIM_PLAYER_TURN1_LENGTH;
				}

				// At textOut the player and team labels are removed, even in non-team mode, and
				// every equipped emblem is hidden and stopped before the emblem counter is reset.
				if (m_roundModeTimer >= textOut && m_roundPlayerLabel.Visible)
				{
                    // remove the texts
					AngelXNA.Infrastructure.World.Instance.Remove (m_roundPlayerLabel);
                    AngelXNA.Infrastructure.World.Instance.Remove(m_roundTeamLabel);

                    m_roundPlayerLabel.Visible = false;
                    m_roundTeamLabel.Visible = false;
                    
                    for (int i = 0; i < m_equippedEmblems.Count; i++)
                    {
                        m_equippedEmblems[i].SetVisible(false);
                        m_equippedEmblems[i].Stop();
                    }
                    m_emblemsDisplayedCounter = 0;
				}
				else if (m_roundModeTimer >= textIn && ! m_roundPlayerLabel.Visible)
				{
					// show the label
					m_roundPlayerLabel.Visible = true;

                    // show both if its team mode
                    if (IsTeamMode()) 
                    {
                        // The team label is shown alongside the player label only in team mode.
                        m_roundTeamLabel.Visible = true;
                    }
				}

				// wait for the defined amount of time
				if (m_roundModeTimer >= labelLength)
				{
					// StartTurn runs before the switch to ROUND_ENTER; SkipRoundAnims does the
					// same three steps in the same order.
					StartTurn ();
					GoToModeRoundEnter();
                    AngelXNA.UI.TutorialTipManager.Instance.Update(0.0f); // dirty, but flushes any pending tutorial tip messages.
				}
			}
			else if (ScreenPlayLevel.Mode.ROUND_ENTER == m_roundMode)
			{
                // Nothing runs while saving. While the sequencer is in its start-turn stage only
                // it updates; after that the camera zooms to the selected player's distance and
                // play begins once zooming stops.
                if (!IsSaving)
                {
                    if (DelegateSequencer.IsInStartTurn())
                    {
                        DelegateSequencer.Update(dt);
                    }
                    else
                    {
                        // update camera zoom
                        if (m_selPlayerIndex >= 0 && m_selPlayerIndex < m_players.Count)
                        {
                            // With an out-of-range player index, m_curZoomLevel keeps its last
                            // value.
                            m_curZoomLevel = AngelXNA.Infrastructure.World.Instance.Camera.CalcRelativeZoom(m_players[m_selPlayerIndex].ZoomDistance);
                        }
                        
                        // Zoom is only applied when no dialog is open; IsZooming then reflects
                        // whatever level was last set.
                        if (AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentDialog() == null)
                        {
                            AngelXNA.Infrastructure.World.Instance.Camera.ZoomLevel = m_curZoomLevel;
                        }

                        if (!AngelXNA.Infrastructure.World.Instance.Camera.IsZooming)
                        {
                            // camera has reached desired level
                            // check if unit still valid (in case they died last round)
                            Unit selUnit = GetControllableUnit();
                            // If the remembered controllable unit died, the selection moves to the
                            // player's GetSelectedUnit and SelectObject is applied to it.
                            if (selUnit != null && selUnit.IsDead())
                            {
                                SelectedActor.Instance.SetSelection(m_players[m_selPlayerIndex].GetSelectedUnit(), true);
                                SelectObject(SelectedActor.Instance.CurrentSelection);
                            }

                            // go into round play mode
                            ChangeMode(Mode.ROUND_PLAY);
                        }
                    }
                }
			}
			else if (ScreenPlayLevel.Mode.ROUND_PLAY == m_roundMode)
			{
                // The sequencer always updates in play mode. Units, zoom input and the player
                // phase update only without a map script or when it allows battle, while
                // MapScriptUpdate runs at the end every frame.
                DelegateSequencer.Update(dt);

                if (MapScript == null || MapScript.AllowBattle)
                {
                    // update units
                    UnitActionManager.Instance.Update(dt);

                    // update camera zoom
                    if (ScreenPlayLevel.Mode.ROUND_PLAY == m_roundMode)
                    {
                        UpdatePlayerZoomInput(dt);
                    }

                    // update player					
                    if (UpdatePhase(aTime))
                    {
                        // Even when UpdatePhase asks to end the turn, EndTurn waits for the action
                        // queue to empty; the phase is asked again next frame.
                        if (!UnitActionManager.Instance.HasActions())
                        {
                            // all the players want to end turn										
                            EndTurn(false);
                            AngelXNA.UI.TutorialTipManager.Instance.ClearTip();
                        }
                    }
                }

                MapScriptUpdate(dt);
			}
			else if (ScreenPlayLevel.Mode.ROUND_EXIT == m_roundMode)
			{
				// don't move on until all sad/glad/mad have finished animating
                if (UnitActionManager.Instance.HasActions())
                {
                    // update action manager
                    UnitActionManager.Instance.Update(dt);
                }
                else
                {
					// reset camera zoom
					m_curZoomLevel = 0.0f;
					// The zoom target is set to 0 every frame; the next display starts only once
					// the camera stops zooming, and m_bStartRound chooses the round-number display
					// over the player display.
					AngelXNA.Infrastructure.World.Instance.Camera.ZoomLevel = m_curZoomLevel;

					// if we're zoomed back out to far, go to next screen
					if (! AngelXNA.Infrastructure.World.Instance.Camera.IsZooming)
					{
                        // round mode based on whether it was a start round or not 
                        if (m_bStartRound)
                        {
                            GoToModeRoundDisplayNum();
                        }
                        else
						    GoToModeRoundDisplayPlayer ();
					}
				}
			}
			else if (ScreenPlayLevel.Mode.ROUND_GAMEOVER == m_roundMode)
			{
				// go to next screen after a delay (allows animation to complete)
				if ((s_roundOverlay.IsGameWin && m_roundModeTimer > ANIM_WIN_LENGTH) || 
					(!s_roundOverlay.IsGameWin && m_roundModeTimer > ANIM_LOSE_LENGTH))
				{
					// A win waits ANIM_WIN_LENGTH and a loss ANIM_LOSE_LENGTH. The label and
					// emblems are then cleared and the result dialog is chosen.
					AngelXNA.Infrastructure.World.Instance.Remove (m_roundPlayerLabel);
					m_roundPlayerLabel.Visible = false;

                    for (int i = 0; i < m_equippedEmblems.Count; i++)
                    {
                        m_equippedEmblems[i].Stop();
                        m_equippedEmblems[i].SetVisible(false);
                    }
                    m_emblemsDisplayedCounter = 0;

					if (InCampaignMode)
					{
						// Campaign: a UnitOwner_Player winner exits and clears the map script,
						// then shows stats with that owner as both winner and XP player; any other
						// result, including null, shows the lose dialog.
						UnitOwner winner = GetWinner();
						if (winner is UnitOwner_Player)
						{
                            if (MapScript != null)
                            {
                                MapScript.Exit(true);
                                MapScript = null;
                            }

							AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog (DialogGameStats.Create (winner, winner, true));
						}
						else
						{
							AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog (DialogSPLose.Create (winner));
						}
					}
					else if (!AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog (typeof (DialogGameStats)))
					{
						// Show Game Stats
						AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog (DialogGameStats.Create (GetWinner (), GetAwardXPPlayer(), false));
					}
				}
				else if (s_roundOverlay.IsGameWin)
				{
					// fade label text out when necessary
					if (m_roundModeTimer > ANIM_WIN_TEXTOUT)
					{
						// Until the win delay expires, the player label is shown after
						// ANIM_WIN_TEXTIN and hidden after ANIM_WIN_TEXTOUT.
						m_roundPlayerLabel.Visible = false;
					}
					else if (m_roundModeTimer > ANIM_WIN_TEXTIN)
					{
						m_roundPlayerLabel.Visible = true;
					}
				}
			}

			// Film grain is shown only in campaign mode while a game script is running.
			if (s_filmGrain != null)
				s_filmGrain.Show = InCampaignMode && IsRunningGameScript;
	

			// Update button hints
			UpdateButtonHints ();

			//some tablet dragging stuff inside

			if (m_bTabletDrag)
			{
				// While the drag touch stays within TOUCHUNITMOVE_TABLET_REPOSITIONDIST of the
				// hold position, the hold timer grows. When the touch moves further or is lost
				// after a hold lasting between the MIN and MAX times, the drag start is moved; the
				// hold point then resets.
				Vector2 pos = Vector2.Zero;

				if (IsInDragUnitMove)
				{
					if (AngelXNA.Input.InputManager.Instance.GetTouchPosition(DragUnitMoveTouchId, out pos) &&
						(pos - DragUnitMoveHoldPos).Length() <= TOUCHUNITMOVE_TABLET_REPOSITIONDIST)
					{
						m_touchUnitMoveHoldTimer += dt;
					}
					else
					{
						if (m_touchUnitMoveHoldTimer >= TOUCHUNITMOVE_TABLET_REPOSITIONTIME_MIN &&
							m_touchUnitMoveHoldTimer <= TOUCHUNITMOVE_TABLET_REPOSITIONTIME_MAX)
						{
							float len = DragUnitMoveDir.Length();

							if (len > 0)
							{
								// dir is the unit direction of the drag, kept so only the distance
								// is remapped.
								Vector2 dir = DragUnitMoveDir/len;

								//MovementAnalogFix
								if (len < 1.0f)
									len = MathHelper.Clamp(len - AngelXNA.Input.InputManager.STICK_DEAD_ZONE, 0.0f, 1.0f);

								// Lengths below 1 lose the stick dead zone and are clamped to 0–1,
								// then mapped linearly: 0 gives ANALOGDISTMIN and 1 gives
								// ANALOGDISTMAX. A length of 1 or more is not clamped, so 2 gives
								// 2·MAX − MIN.
								len = (TOUCHUNITMOVE_ANALOGDISTMAX - TOUCHUNITMOVE_ANALOGDISTMIN) * len + TOUCHUNITMOVE_ANALOGDISTMIN;

								// The start goes behind the touch along dir, so the start-to-touch
								// vector equals dir times the remapped length.
								DragUnitMoveStart = pos - dir * len;
							}
						}

						DragUnitMoveHoldPos = pos;
						m_touchUnitMoveHoldTimer = 0.0f;
					}
				}
				else
					m_touchUnitMoveHoldTimer = 0.0f;
			}

			// The influence map updates every frame after game logic; the two overlay channels
			// only add debug drawing.
			InfluenceMapManager.Instance.Update();

			if (AngelXNA.Util.Overlay.Instance.IsChannelEnabled(AngelXNA.Util.Overlay.Channel.RENDER_INFLUENCE_MAP))
			{
				NavGraph.DebugDisplay ();
			}
			if (AngelXNA.Util.Overlay.Instance.IsChannelEnabled(AngelXNA.Util.Overlay.Channel.RENDER_NAV_QUAD_TREE))
			{
				NavQuadTree.DebugDisplay ();
			}

			// update physics
			if (AngelXNA.Physics.World != null)
			{
				// Physics is frozen during round displays, enter, exit and game over. An exception
				// from Step is written to the Android log and ends the frame normally.
				if (m_roundMode == ScreenPlayLevel.Mode.ROUND_PLAY || m_roundMode == ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY)
				{
					try {
						AngelXNA.Physics.World.Step (dt);
					}
					catch (Exception e) {
						Android.Util.Log.Error ("ScreenPlayLevel.Update", String.Format ("Physics Error !! :{0}", e.ToString ()));
					}
				}
			}
        }


		/// <summary>
		/// Does at once what ROUND_DISPLAY_PLAYER does when its timer runs out: clears labels and
		/// emblems, starts the turn and enters ROUND_ENTER. It does nothing in ROUND_ENTER or while
		/// the overlay shows a win or loss. Only emblems that are currently visible are hidden and
		/// stopped here.
		/// </summary>
		public void SkipRoundAnims ()
		{
			// don't skip at the very initial screen as we want to get animations out into player's hands
			if (m_roundMode == Mode.ROUND_ENTER || s_roundOverlay.IsGameWin || s_roundOverlay.IsGameLose)
			{
				return;
			}
			
			if (m_roundNumLabel.Visible)
			{
				AngelXNA.Infrastructure.World.Instance.Remove (m_roundNumLabel);
				m_roundNumLabel.Visible = false;
			}

			if (m_roundPlayerLabel.Visible)
			{
				AngelXNA.Infrastructure.World.Instance.Remove (m_roundPlayerLabel);
                AngelXNA.Infrastructure.World.Instance.Remove(m_roundTeamLabel);

                m_roundPlayerLabel.Visible = false;
                m_roundTeamLabel.Visible = false;
            }
            for (int i = 0; i < m_equippedEmblems.Count; i++)
            {
                if (m_equippedEmblems[i].GetVisible())
                {
                    m_equippedEmblems[i].SetVisible(false);
                    m_equippedEmblems[i].Stop();
                }
            }
            m_emblemsDisplayedCounter = 0;

            StartTurn();
            GoToModeRoundEnter();
            AngelXNA.UI.TutorialTipManager.Instance.Update(0.0f); // dirty, but flushes any pending tutorial tip messages.
        }
		
		/// <summary>
		/// Returns the first undefeated player in list order, or null if all are defeated; with
		/// several survivors the lowest index is returned, so it names a single winner only once
		/// one player remains.
		/// </summary>
		private UnitOwner GetWinner ()
		{
			for (int i = 0; i < m_players.Count; ++i)
			{
				if (!m_players[i].IsDefeated ())
				{
					return m_players[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the local player's owner when XP should be given, else null, and null with no
		/// local player. Example: a campaign save against AI only, RoundNum 5 and
		/// SaveGameStartRoundNum 4, differ by 1, so the first clause fails and null results unless
		/// the game is async or was a net game. Outside campaign, OnlyVsAI alone is enough.
		/// </summary>
		public UnitOwner GetAwardXPPlayer ()
		{
			TBSPlayer localPlayer = TBSPlayerList.Instance.GetFirstLocalPlayer ();
			if (localPlayer == null)
			{
				return null;
			}
			
			bool didWin = InCampaignMode && GetWinner () == localPlayer.UnitOwner;
			if (((didWin || OnlyVsAI) && (!IsSaveGame || (RoundNum - SaveGameStartRoundNum >= 2))) || IsAsyncGame
				|| WasNetGame || (! InCampaignMode && OnlyVsAI))
			{
				return localPlayer.UnitOwner;
			}
		
			return null;
		}
		
		/// <summary>
		/// Does nothing while a dialog is open. During async log playback only the turn log
		/// advances and the map script is skipped; each call that finds the script complete calls
		/// GoToModeRoundGameOver(false).
		/// </summary>
		private void MapScriptUpdate (float dt)
		{
			if (AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentDialog () != null)
			{
				return;
			}
			
            if (IsAsyncGame && AsyncTurnLog.Instance.IsPlaying)
            {
                AsyncTurnLog.Instance.Update(dt);
                return;
            }

            if (MapScript != null)
			{
				MapScript.Update (dt);


                if (MapScript.IsComplete())
                {
                    GoToModeRoundGameOver(false);
                }
			}
		}

		/// <summary>
		/// Rebuilds the four hints and every m_can flag from scratch each frame; m_canCycle is
		/// always left true. Texts are not reset, so on the early returns only Active changes.
		/// Nothing else is set when there is no selected unit, no current player, the unit belongs
		/// to another player, or it is in ACTION mode.
		/// </summary>
		private void UpdateButtonHints ()
		{
			ButtonHints.Instance.A.Active = false;
			ButtonHints.Instance.X.Active = false;
			ButtonHints.Instance.Y.Active = false;
			ButtonHints.Instance.B.Active = false;
            m_canCycle = true;
			m_canOrder = false;
			m_canCancelMove = false;
			m_canCancelOrder = false;
			m_canActivate = false;
            m_canDeactivate = false;
            m_canAttack = false;
			m_canSpell = false;
			m_canPickUpSkull = false;
			m_canPickUpItem = false;
			m_canHaunt = false;
            m_canSummon = false;
            m_canInfo = false;

			// Case: Building selected
			Building selBldg = GetSelectedActor () as Building;
			if (selBldg != null)
			{
				// Any building gets the info hint on Y; only a summon shrine also gets A, active
				// when the shrine can be ordered. X and B texts are blanked and stay inactive, and
				// this path returns before the IsTargetingNoTargets mask at the end.
				if (selBldg is SummonShrine)
				{
					ButtonHints.Instance.A.Active = CanBeIssuedOrders (selBldg as Shrine);
					ButtonHints.Instance.A.Text = m_btnHintSummon;
					m_canSummon = true;
				}
				else
				{
					ButtonHints.Instance.A.Text = "";
				}
				ButtonHints.Instance.X.Text = "";
				ButtonHints.Instance.B.Text = "";
				
				ButtonHints.Instance.Y.Active = true;
				ButtonHints.Instance.Y.Text = m_btnHintInfo;
                m_canInfo = true;

				return;
			}

			// Case: Not a unit
			Unit selUnit = GetSelectedUnit ();
			UnitOwner player = GetPlayer ();
			if (selUnit == null || player == null || player != selUnit.GetOwner ())
			{
				return;
			}

			// Ignore ones we don't show
			if (selUnit.GetMode () == Unit.Modes.ACTION)
			{
				return;
			}

			// Get types
			UnitAction.Types targetMode = selUnit.GetTargetModeAction ();
			// With NONE no specific action is chosen; each hint section below splits on
			// IsExecutingOrder and on whether a target mode is set.
			bool bHasTargetMode = targetMode != UnitAction.Types.NONE;

			// Case: Executing a command
			if (selUnit.IsExecutingOrder)
			{
				// Case: Specific mode (primary)
				if (bHasTargetMode)
				{
					// Case: primary
					if (selUnit.IsPrimaryAction (targetMode))
					{
						// In a primary target mode, X and A both confirm; attack mode sets
						// m_canAttack and any other primary mode sets m_canSpell.
						ButtonHints.Instance.X.Active = true;
						ButtonHints.Instance.X.Text = m_btnHintConfirm;
						ButtonHints.Instance.A.Active = true;
						ButtonHints.Instance.A.Text = m_btnHintConfirm;

						m_canAttack = targetMode == UnitAction.Types.ATTACK;
						m_canSpell = !m_canAttack;
					}
				}
				else
				{
					// Case: Basic
					if (selUnit.ActionCount < selUnit.ActionsPerRound)
					{
						for (int i = 0; i < selUnit.PrimaryActions.Length; ++i)
						{
							if (selUnit.PrimaryActions[i].HasValidTargets ())
							{
								ButtonHints.Instance.X.Active = true;

								m_canAttack = selUnit.PrimaryActions[i] is UnitAction_Attack;
								m_canSpell = !m_canAttack;

								break;
							}
						}
						if (selUnit.HasAdditionalPrimaryActions ())
						{
							ButtonHints.Instance.X.Text = m_btnHintSpells;
							m_canSpell = true;
						}
						else if (selUnit.BasePrimaryActionCount > 0)
						{
							ButtonHints.Instance.X.Text = selUnit.PrimaryActions[selUnit.BasePrimaryActionCount - 1].PurchaseName;
						}
					}
					else
					{
						ButtonHints.Instance.X.Text = "";
					}
				}
			}
			else
			{
				ButtonHints.Instance.X.Text = "";
			}
			
			// Case: Executing a command
			if (selUnit.IsExecutingOrder)
			{
				// Case: Specific mode (secondary)
				if (bHasTargetMode)
				{					
					// Case: Secondary
					if (selUnit.IsSecondaryAction (targetMode))
					{
						ButtonHints.Instance.Y.Active = true;
						ButtonHints.Instance.Y.Text = m_btnHintConfirm;
						ButtonHints.Instance.A.Active = true;
						ButtonHints.Instance.A.Text = m_btnHintConfirm;

						// Only skull pickup, item pickup and haunt set a flag; other secondary
						// modes just confirm.
						switch (targetMode)
						{
							case UnitAction.Types.PICKUP_SKULL: m_canPickUpSkull = true; break;
							case UnitAction.Types.PICKUP_ITEM: m_canPickUpItem = true; break;
							case UnitAction.Types.HAUNT: m_canHaunt = true; break;
						}
					}
				}
				else
				{
					// Case: Basic
					if (selUnit.ActionCount < selUnit.ActionsPerRound)
					{
						// When secondary input is disabled Y stays inactive. Otherwise the pickup
						// action's targets are split into skulls and items, and the Y text picks
						// one of seven hints from the skull, item and haunt flags.
						UnitAction pickUpAction = selUnit.GetAction (UnitAction.Types.PICKUP_SKULL);
						UnitAction hauntAction = selUnit.GetAction (UnitAction.Types.HAUNT);

						if (! player.SecondaryInputDisabled)
						{
							if (pickUpAction != null)
							{
								ButtonHints.Instance.Y.Active = pickUpAction.ValidTargets.Count > 0;
								for (int i = 0; i < pickUpAction.ValidTargets.Count; ++i)
								{
									if (pickUpAction.ValidTargets[i] is Skull)
										m_canPickUpSkull = true;
									if (pickUpAction.ValidTargets[i] is UnitItem)
										m_canPickUpItem = true;
								}
							}
							if (hauntAction != null)
							{
								m_canHaunt = hauntAction.ValidTargets.Count > 0;
							}

							if (m_canPickUpSkull)
							{
								ButtonHints.Instance.Y.Active = true;
								if (m_canPickUpItem)
								{
									if (m_canHaunt)
										ButtonHints.Instance.Y.Text = m_btnHintEatSkullItemHaunt;
									else
										ButtonHints.Instance.Y.Text = m_btnHintEatSkullItem;
								}
								else
								{
									if (m_canHaunt)
										ButtonHints.Instance.Y.Text = m_btnHintEatSkullHaunt;
									else
										ButtonHints.Instance.Y.Text = m_btnHintEatSkull;
								}
							}
							else if (m_canPickUpItem)
							{
								ButtonHints.Instance.Y.Active = true;
								if (m_canHaunt)
									ButtonHints.Instance.Y.Text = m_btnHintItemHaunt;
								else
									ButtonHints.Instance.Y.Text = m_btnHintItem;
							}
							else if (m_canHaunt)
							{
								ButtonHints.Instance.Y.Active = true;
								ButtonHints.Instance.Y.Text = m_btnHintHaunt;
							}
							else
							{
								ButtonHints.Instance.Y.Text = m_btnHintEatSkullItemHaunt;
							}
						}
					}
					else
					{
						ButtonHints.Instance.Y.Text = "";
					}
				}
			}
			else
			{
				ButtonHints.Instance.Y.Text = "";
			}

            // Activate / deactivate
            // Case: Executing a command
			if (selUnit.IsExecutingOrder)
			{
				// Case: Specific button mode set
				if (! bHasTargetMode)
				{
					ButtonHints.Instance.A.Active = true;
					ButtonHints.Instance.A.Text = m_btnHintDeactivate;
                    m_canDeactivate = true;
				}
			}
			else
			{
				// An idle unit can take orders only if CanBeIssuedOrders allows it and it has
				// actions or movement left. The text is resume for an already-ordered unit, awaken
				// for a Shogun whose owner's shogun is inactive (indexed by MapPlacement), else
				// activate.
				bool bCanOrder = CanBeIssuedOrders (selUnit) &&
                                 (selUnit.ActionCount < selUnit.ActionsPerRound ||
                                  selUnit.MoveLeft > 0);
                ButtonHints.Instance.A.Active = bCanOrder;
				if (HasBeenIssuedOrders (selUnit))
				{
					ButtonHints.Instance.A.Text = m_btnHintResume;
					m_canActivate = bCanOrder;
				}
				else if (selUnit.GetArchetype() is UnitArchetype_Shogun &&
						 !((TerritoryMap)(AngelXNA.Level.Map.Instance.CurrentPage)).PlayerShogunActive[selUnit.GetOwner().MapPlacement])
				{
					ButtonHints.Instance.A.Text = m_btnHintAwaken;
					m_canOrder = bCanOrder;
				}
				else
				{
					ButtonHints.Instance.A.Text = m_btnHintActivate;
					m_canOrder = bCanOrder;
				}
			}

			// Cancel
			// Case: Executing a command
			if (selUnit.IsExecutingOrder)
			{
				// Case: Specific button mode set
				if (bHasTargetMode)
				{
					// Cancel: in a target mode B cancels it; otherwise cancelling a move is
					// offered before cancelling an order, and only one of the two flags is set.
					ButtonHints.Instance.B.Active = true;
					ButtonHints.Instance.B.Text = m_btnHintCancel;
				}
				else
				{
					if (selUnit.CanCancelMove)
					{
						ButtonHints.Instance.B.Active = true;
						ButtonHints.Instance.B.Text = m_btnHintCancelMove;
						m_canCancelMove = true;
					}
					else if (selUnit.CanCancelOrder)
					{
						ButtonHints.Instance.B.Active = true;
						ButtonHints.Instance.B.Text = m_btnHintCancelOrder;
						m_canCancelOrder = true;
					}
					else
					{
						ButtonHints.Instance.B.Text = "";
					}
				}
			}
			else
			{
				ButtonHints.Instance.B.Text = "";
			}

			// IsTargetingNoTargets disables A, X and Y but not B, and leaves the m_can flags
			// untouched.
			ButtonHints.Instance.A.Active = ButtonHints.Instance.A.Active && !IsTargetingNoTargets;
			ButtonHints.Instance.X.Active = ButtonHints.Instance.X.Active && !IsTargetingNoTargets;
			ButtonHints.Instance.Y.Active = ButtonHints.Instance.Y.Active && !IsTargetingNoTargets;
		}

		/// <summary>
		/// True means the turn should end: the selected player's phase finished, or it wants to end
		/// the turn. An async game whose selected player has beaten all opponents is the exception
		/// and returns false; an out-of-range index also gives false.
		/// </summary>
		public bool UpdatePhase (GameTime aTime)
		{
			if (m_selPlayerIndex >= 0 && m_selPlayerIndex < m_players.Count)
			{
				if (m_players[m_selPlayerIndex].UpdatePhase (aTime))
				{
					return true;
				}

				if (m_players[m_selPlayerIndex].WantsEndTurn ())
				{
					if (IsAsyncGame && m_players[m_selPlayerIndex].AreAllOpponentsDefeatedExceptOni())
					{
						return false;
					}

					return true;
				}
			}
			
			return false;
		}

		public static bool IsLoadingSaveMidTurn ()
		{
			// True only when the current page is a TerritoryMap, a save is being loaded at a
			// starting round, and the TurnStarted bit is set; the mask compare ignores the other
			// status flags.
			TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
			return map != null &&
				   IsSaveGame && IsStartingRound &&
				   (map.TurnStatus & TerritoryMap.TurnStatusFlags.TurnStarted) == TerritoryMap.TurnStatusFlags.TurnStarted;
		}
   	}
}
