/*
 * Runs the level screen's player input, message handling, round banner modes and end-of-game
 * rewards. PlayerAction_Primary, _Secondary, _Tertiary and _Cancel each check for a selected
 * shrine or unit first and then act on the controllable unit; each returns after its first branch
 * that applies. ReceiveMessage and the GoToModeRound* methods move m_roundMode between
 * script-only, round-number, player-banner, enter and game-over states, and they share
 * s_roundOverlay and its labels. SetupEquippedEmblems must run before ShowNextEquippedEmblem,
 * because it fills the shown flags and the start counter that each DisplayEquippedEmblem message
 * then walks one slot at a time. GoToModeRoundGameOver works out the winners and losers, then
 * awards experience, emblems and achievements.
 */
using System.Collections.Generic;

using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.UI;

using Microsoft.Xna.Framework;

namespace TBS
{
public partial class ScreenPlayLevel : Screen, IMessageListener, IGestureListener
{
    #region Methods - PlayerAction

    /// <summary>
    /// Counts the entries whose type the unit reports as primary, and counts a duplicate type once
    /// per entry. A null unit or list gives 0. For example, with three actions of which two are
    /// primary, the result is 2.
    /// </summary>
    public int UnitPrimaryActionCount(Unit unit, List<UnitAction> actions)
    {
        if (unit == null || actions == null)
        {
            return 0;
        }

        int count = 0;

        for (int i = 0; i < actions.Count; i++)
        {
            if (unit.IsPrimaryAction(actions[i].ActionType))
            {
                ++count;
            }
        }

        return count;
    }

    // Player action. 
    // * If selected unit is an enemy, view their move and attack radii
    // * If selected unit is the controlable unit, do selected action.
    public void PlayerAction_Primary()
    {
        // When CheckEndTurnPrompt returns true the input is consumed here and no unit logic runs.
        if (CheckEndTurnPrompt(true, true))
        {
            return;
        }

        // View attack reticule
        Unit selectedUnit = GetSelectedUnit();
        // A selected unit that is not executing an order is handled before the controllable unit.
        // Primary input then only shows that unit's attack radius.
        if (selectedUnit != null && !selectedUnit.IsExecutingOrder)
        {
            selectedUnit.ShowAttackRadius(true);
            return;
        }

        // Primary attack current unit
        Unit controlUnit = GetControllableUnit();
        // With no controllable unit, or one already in ACTION mode, the input is ignored and no
        // sound plays.
        if (controlUnit == null || controlUnit.GetMode() == Unit.Modes.ACTION)
        {
            return;
        }

        if (!controlUnit.IsExecutingOrder)
        {
            World.Instance.SoundManager.PlayInGameSound("TargetAttack_Cancel", controlUnit);
            return;
        }

        // A pending target-mode action is confirmed only if it is a primary action. Any other
        // pending action swallows the input without a sound.
        UnitAction.Types action = controlUnit.GetTargetModeAction();
        if (action != UnitAction.Types.NONE)
        {
            if (controlUnit.IsPrimaryAction(action))
            {
                controlUnit.ActionStart(action);
            }

            return;
        }

        // Bring up spell dialog box if unit has any additional primary spells
        if (controlUnit.IsExecutingOrder && controlUnit.HasAdditionalPrimaryActions())
        {
            if (controlUnit.ActionCount >= controlUnit.ActionsPerRound)
            {
                World.Instance.SoundManager.PlayInGameSound("TargetAttack_Cancel", controlUnit);
                return;
            }

            World.Instance.GameManager.AddDialog(DialogSpellSelect.Create(controlUnit));
            return;
        }

        // UnitActionStart returns true once an action from the list has started, which ends the
        // input.
        if (UnitActionStart(controlUnit, controlUnit.PrimaryActions))
        {
            return;
        }

        // None of the actions were started
        if (!controlUnit.IsExecutingOrder)
        {
            World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", controlUnit);
        }
        else
        {
            World.Instance.SoundManager.PlayInGameSound("TargetAttack_Cancel", controlUnit);
        }
    }

    // Secondary attack current unit
    public void PlayerAction_Secondary()
    {
        if (CheckEndTurnPrompt(true, true))
        {
            return;
        }

        // Shrine actions:
        Shrine selectedShrine = m_selectedObj as Shrine;
        if (selectedShrine != null)
        {
            World.Instance.GameManager.AddDialog(DialogShrineInfo.Create(selectedShrine, GetCurrentPlayer()));
            return;
        }

        // View move reticule
        Unit selectedUnit = GetSelectedUnit();
        // A selected unit that is not executing an order only shows its acquire radius on
        // secondary input.
        if (selectedUnit != null && !selectedUnit.IsExecutingOrder)
        {
            selectedUnit.ShowAcquireRadius(true);
            return;
        }

        Unit controlUnit = GetControllableUnit();
        if (controlUnit == null || controlUnit.GetMode() == Unit.Modes.ACTION)
        {
            return;
        }

        // Secondary input is refused, with a cancel sound, when the unit has no order in progress
        // or its owner has secondary input disabled.
        if (!controlUnit.IsExecutingOrder || controlUnit.GetOwner().SecondaryInputDisabled)
        {
            World.Instance.SoundManager.PlayInGameSound("TargetAttack_Cancel", controlUnit);
            return;
        }

        // A pending target action is started only when it is a secondary action. Otherwise the
        // input is dropped silently.
        UnitAction.Types action = controlUnit.GetTargetModeAction();
        if (action != UnitAction.Types.NONE)
        {
            if (controlUnit.IsSecondaryAction(action))
            {
                controlUnit.ActionStart(action);
            }

            return;
        }

        // The cancel sound plays only when a secondary action was tried and none started.
        bool bActionCancelled = false;
        if (controlUnit.GetMode() != Unit.Modes.ACTION)
        {
            if (UnitActionStart(controlUnit, controlUnit.SecondaryActions))
            {
                return;
            }
            bActionCancelled = true;
        }

        if (bActionCancelled)
        {
            World.Instance.SoundManager.PlayInGameSound("TargetAttack_Cancel", controlUnit);
        }
    }

    // Tertiary attack current unit
    public void PlayerAction_Tertiary()
    {
        if (CheckEndTurnPrompt(true, true))
        {
            return;
        }

        // Shrine actions:
        Shrine selectedShrine = m_selectedObj as Shrine;
        // On a selected shrine, tertiary input buys from it instead of driving a unit.
        if (selectedShrine != null)
        {
            selectedShrine.Purchase();
            return;
        }
        
        Unit controlUnit = GetControllableUnit();
        if (controlUnit == null || controlUnit.GetMode() == Unit.Modes.ACTION)
        {
            return;
        }

        // Blocks the unit once the player's order count has reached OrdersPerTurn and this unit
        // cannot be issued orders. It shows no-orders if the unit was never ordered, or no-move if
        // it was ordered and MoveLeft is 0; in any other case it returns without a message.
        if (!CanBeIssuedOrders(controlUnit) && 
            GetPlayer() != null && 
            m_orders.Count >= GetPlayer().OrdersPerTurn)
        {
            if (!HasBeenIssuedOrders(controlUnit))
            {
                controlUnit.ErrorMsgNoOrders();
            }
            else if (controlUnit.MoveLeft == 0)
            {
                controlUnit.ErrorMsgNoMove(false);
            }
            return;
        }

        if (controlUnit.GetOwner().TertiaryInputDisabled)
        {
            World.Instance.SoundManager.PlayInGameSound("TargetAttack_Cancel", controlUnit);
            return;
        }

        // Unlike the primary and secondary paths, any pending target action is started here,
        // whatever its type.
        UnitAction.Types action = controlUnit.GetTargetModeAction();
        if (action != UnitAction.Types.NONE)
        {
            controlUnit.ActionStart(action);
            return;
        }

        // The result of UnitActionStart is ignored, so a failed tertiary action plays no sound.
        if (controlUnit.GetMode() != Unit.Modes.ACTION)
        {            
            UnitActionStart(controlUnit, controlUnit.TertiaryActions);
        }
    }

    // Cancels move
    public void PlayerAction_Cancel()
    {
        // Any unit
        Unit controlUnit = GetControllableUnit();
        if (controlUnit == null || controlUnit.GetMode() == Unit.Modes.ACTION)
        {
            return;
        }

        // Cancel targeting reticule
        if (controlUnit.GetTargetModeAction() != UnitAction.Types.NONE)
        {
            controlUnit.ActionTargetCancel();
            return;
        }

        // A moving boid has its UI target cleared and its AI stopped before ORDER_CANCEL starts.
        if (controlUnit.CanCancelMove || controlUnit.CanCancelOrder)
        {
            // Movement
            if (controlUnit.Boid != null && controlUnit.Boid.IsMoving)
            {
                controlUnit.Boid.PlayerUITarget = null;
                controlUnit.AIStop();
            }

            controlUnit.ActionStart(UnitAction.Types.ORDER_CANCEL);
            return;
        }

        // Nothing was cancellable, so only the menu cancel sound plays.
        World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", controlUnit);
    }
    #endregion

    #region Methods - Other

    // Message dispatch
    public void ReceiveMessage(Message message)
    {
        // StartBattle acts only in ROUND_SCRIPT_ONLY mode. IsStoppingScript stays true for the
        // whole block and is cleared at its end.
        if (message == Messages.StartBattle && m_roundMode == Mode.ROUND_SCRIPT_ONLY)
        {
            IsStoppingScript = true;
            // bNoFlip begins true unless a save is being restored, and it is cleared below when a
            // new round is opened.
            bool bNoFlip = !MapScript.RestoringFromSaveGame;

            // Don't reset while restoring from save game
            if (!MapScript.RestoringFromSaveGame)
            {
                // The current turn is ended only when play has moved past the first player or
                // orders exist. Otherwise the selection is left as it is.
                if (m_selPlayerIndex != 0 || m_orders.Count != 0)
                {
                    EndTurn (false);   // Always end current player's round if any orders exist

                    // When no round is started, this closes the round: weather and each player run
                    // EndRound, and the counter advances. For example, m_numRounds 3 becomes 4,
                    // and the map and the round label both show 4.
                    if (!m_bStartRound)
                    {
                        m_bStartRound = true;
                        bNoFlip = false;
                        WeatherManager.Instance.EndRound();
                        for (int i = 0; i < m_players.Count; i++)
                        {
                            m_players[i].EndRound();
                        }
                        m_numRounds++;
                        if (m_map != null)
                        {
                            m_map.RoundNumber = m_numRounds;
                        }                        

                        m_roundNumLabel.Clear();
                        m_roundNumLabel.AddText(TBS.Properties.AllResources.HUD_ROUND_NUM + " " + m_numRounds.ToString());
                    }

                    // We just switched from script mode to battle.
                    // Reset all spirit wall positions to force an update
                    for (int i = 0; i < m_players.Count; ++i)
                    {
                        UnitOwner uoOwner = m_players[i];
                        if (uoOwner == null)
                        {
                            continue;
                        }

                        IList<Unit> lstAliveUnits = uoOwner.AliveUnits;
                        for (int j = 0; j < lstAliveUnits.Count; ++j)
                        {
                            lstAliveUnits[j].SpiritWallPosDirty = true;
                        }
                    }

                    // Selection goes back to the first player before StartTurn, so the new battle
                    // turn begins with player 0.
                    m_selPlayerIndex = 0;
                    // set the MapScript's command index to that of the player, incase the player changed it while dialog was up
                    MapScript.UpdateRestoreCommandIndex();
                    StartTurn();
                }
            }
            // Each unit on the map is returned to its animation state machine's default state, but
            // only when not restoring and no new round was opened above.
            if (bNoFlip)
            {
                for (int i = 0; i < m_map.AllUnits.Count; i++)
                {
                    m_map.AllUnits[i].AnimSM.GoToState(m_map.AllUnits[i].AnimSM.GetDefaultState().Name);
                }
            }
            // Every StartBattle handled here ends in the round-number banner.
            GoToModeRoundDisplayNum();
            IsStoppingScript = false;
        }
        else if (message == Messages.ModeScriptOnly)
        {
            // The overlay is removed only if a round-number or player banner is currently showing.
            if (m_roundMode == Mode.ROUND_DISPLAY_NUM ||
                m_roundMode == Mode.ROUND_DISPLAY_PLAYER)
            {
                s_roundOverlay.Remove();
            }

            ChangeMode ( Mode.ROUND_SCRIPT_ONLY );			
        }
        else if (message == Messages.ModeLevelComplete)
        {
            // The level-complete path skips the early-loser test and sets the camera ZoomLevel to
            // 0.
            GoToModeRoundGameOver ( false );
            m_bWaitingForGameOver = true;   // Set flag to goto gameover round when script command queue is empty
            World.Instance.Camera.ZoomLevel = 0.0f;
        }
        else if (message == Messages.DeathByFalling)
        {
            // Falling deaths are counted only while the current player is a UnitOwner_Player.
            if (GetCurrentPlayer() is UnitOwner_Player)
            {
                ++m_deathByFallingCount;
            }
        }
        else if (message.Name == Messages.DisplayEquippedEmblem.Name)
        {
            ShowNextEquippedEmblem();
         }
    }

    /// <summary>
    /// Only acts when AISpeed is not already Fast. A second call therefore leaves the saved speed
    /// untouched, and StopAISpeedUp can restore the value from before the first call.
    /// </summary>
    protected void StartAISpeedUp()
    {
        if (TBSOptionsCampaign.Instance.AISpeed != TBSOptionsCampaign.AISpeedType.Fast)
        {
            m_bAISpeedUp = true;
            m_oldAISpeed = TBSOptionsCampaign.Instance.AISpeed;
            TBSOptionsCampaign.Instance.AISpeed = TBSOptionsCampaign.AISpeedType.Fast;

            Unit unit = GetSelectedUnit();
            if (unit != null)
            {
                // The selected unit's move speed is refreshed so the new speed takes effect right
                // away.
                unit.AIUpdateMoveSpeed();
            }
        }
    }
    
    /// <summary>
    /// Restores the saved AISpeed only after a speed-up actually happened. The selected unit's move
    /// speed is not refreshed here.
    /// </summary>
    protected void StopAISpeedUp()
    {
        if (m_bAISpeedUp)
        {
            m_bAISpeedUp = false;
            TBSOptionsCampaign.Instance.AISpeed = m_oldAISpeed;
        }
    }

    /// <summary>
    /// Does nothing if already in this mode.
    /// </summary>
    private void GoToModeRoundDisplayNum ()
    {
        if (m_roundMode == Mode.ROUND_DISPLAY_NUM)
            return;

        // Coming from the player banner, the overlay is already faded in, so only other modes fade
        // it in (to alpha 96 of 255) and start the round display.
        if (m_roundMode != Mode.ROUND_DISPLAY_PLAYER)
        {
            s_roundOverlay.Fade(Color.Transparent, new Color(0, 0, 0, 96), -1.0f, false );
            s_roundOverlay.RoundStart();
        }

        ChangeMode(Mode.ROUND_DISPLAY_NUM);
		
		World.Instance.SoundManager.PlayInGameSound("2D_StartRound", this);
	    
    }

	/// <summary>
	/// Picks label text in priority order: Oni owners show their team color string, AI in campaign
	/// shows the enemy text, and non-AI owners with a TBSPlayer show their name. Everything else
	/// shows team color plus the player text.
	/// </summary>
	private void SetPlayerLabel(UILabel label, UnitOwner player)
	{
		label.Clear();
		label.FontName = "RoundTitlePlayer";
		
        if (player is UnitOwner_Oni)
        {
            label.AddText(player.TeamColorString);
        }
        else if (InCampaignMode && player is UnitOwner_AI)
        {
            label.AddText(TBS.Properties.AllResources.HUD_ROUND_ENEMY);
        }
        else if (player.TBSPlayer != null && !(player is UnitOwner_AI))
        {
            if (player.TBSPlayer.IsGuest)
            {
                label.AddText(player.TBSPlayer.Name);
            }
            else
            {
                // For non-guests the utility writes name, prestige and rank into the label. When
                // it reports more than 18 characters, the font changes to FEMenuLabel.
                int fPrestige = player.TBSPlayer.Prestige;
                uint level = UI.Util.ExperienceUtility.GetLevelFromExperience((uint)player.TBSPlayer.XP);
                int numTotalChars = UI.Util.ExperienceUtility.SetNameLabelPrestigeAndRank(label, (uint)fPrestige, player.TBSPlayer.Name, level);
                if (numTotalChars > 18)
                {
                    label.FontName = "FEMenuLabel";
                }
            }
        }
        else
        {
            label.AddText(player.TeamColorString + " " + TBS.Properties.AllResources.HUD_ROUND_PLAYER);
        }
	}
	
    /// <summary>
    /// Decides which emblem slots to show for the player and sets where ShowNextEquippedEmblem
    /// starts.
    /// </summary>
    private void SetupEquippedEmblems(UnitOwner player)
    {
        int emblemsToDisplayCount = 0;
        
        //Only perform for human players
        if (player is UnitOwner_Player && player.TBSPlayer != null && !player.TBSPlayer.IsGuest)
        {
            uint level = UI.Util.ExperienceUtility.GetLevelFromExperience((uint)player.TBSPlayer.XP);
            // Slot i is shown only if i is below the equippable count and its emblem index is not
            // -1. For example, with 2 equippable slots and indices [5, -1, 7], only slot 0 shows,
            // the count is 1 and the counter starts at 0.
            int numEquippableEmblems = UI.Util.EmblemUtility.GetNumEquippableEmblems(level, (uint)player.TBSPlayer.Prestige);
            int firstEmblemIndex = -1;
            
            for (int i = 0; i < m_showEquippedEmblems.Length; ++i)
            {
                m_showEquippedEmblems[i] = (i < numEquippableEmblems) ? player.TBSPlayer.EmblemIndices[i] > -1 : false;
                
                if (m_showEquippedEmblems[i])
                {
                    m_equippedEmblems[i].SetEmblemNum((uint)player.TBSPlayer.EmblemIndices[i]);
                    m_equippedEmblems[i].SetRank((UI.Util.EmblemUtility.RankType)player.TBSPlayer.EmblemRanks[i]);
                    emblemsToDisplayCount++;
                    if (firstEmblemIndex < 0)
                    {
                        firstEmblemIndex = i;
                    }
                }
            }
            // Start at the first shown emblem, or 0 if there is none
            m_emblemsDisplayedCounter = (firstEmblemIndex <= -1) ? 0 : firstEmblemIndex;
        }
        else
        {
            // No emblems to show in this case
            for (int i = 0; i < m_showEquippedEmblems.Length; ++i)
            {
                // On this path every slot is hidden, and m_emblemsDisplayedCounter keeps its
                // previous value.
                m_showEquippedEmblems[i] = false;
            }
        }

        // Runs on both paths so that the positions match the current flags.
        PositionEquippedEmblems(emblemsToDisplayCount);
    }
    
    /// <summary>
    /// Centres the shown emblems on x = 640, 250 units apart. For example, a count of 3 starts at
    /// 640 - 250 = 390, giving 390, 640 and 890; a count of 1 gives 640, and 0 places nothing.
    /// </summary>
    private void PositionEquippedEmblems(int emblemsToDisplayCount)
    {
        float EMBLEM_SPACE = 250.0f;
        float x = 640.0f + (emblemsToDisplayCount-1) * -0.5f * EMBLEM_SPACE;
        
        // j walks every slot and i counts only the shown ones. The loop ends because the count
        // passed in equals the number of true flags.
        for (int i = 0, j = 0; i < emblemsToDisplayCount; ++j)
        {
            if (!m_showEquippedEmblems[j])
            {
                continue;
            }
            
            m_equippedEmblems[j].SetScreenPosition(new Vector2(x + i*EMBLEM_SPACE, EMBLEM_POS_Y));
            ++i;
        }
    }
    
    /// <summary>
    /// Reveals the next shown emblem from the counter and moves past it. For example, with flags
    /// [true, false, true] and counter 0, the first call shows slot 0, the second skips slot 1 and
    /// shows slot 2, and later calls do nothing.
    /// </summary>
    private void ShowNextEquippedEmblem()
    {
        // find the next one to show
        while (m_emblemsDisplayedCounter >= 0 && m_emblemsDisplayedCounter < m_showEquippedEmblems.Length && !m_showEquippedEmblems[m_emblemsDisplayedCounter])
        {
            m_emblemsDisplayedCounter++;
        }
        
        if (m_emblemsDisplayedCounter >= 0 && m_emblemsDisplayedCounter < m_showEquippedEmblems.Length && m_showEquippedEmblems[m_emblemsDisplayedCounter])
        {
            if (m_emblemsDisplayedCounter >= 0 && m_emblemsDisplayedCounter < m_equippedEmblems.Count && m_equippedEmblems[m_emblemsDisplayedCounter] != null)
            {
                m_equippedEmblems[m_emblemsDisplayedCounter].SetVisible(true);
            }
            m_emblemsDisplayedCounter++;
        }
    }

    private void GoToModeRoundDisplayPlayer()
    {
        if (m_roundMode == Mode.ROUND_DISPLAY_PLAYER)
        {
            return;
        }

        // The banner label always describes the player at m_selPlayerIndex.
        SetPlayerLabel(m_roundPlayerLabel, m_players[m_selPlayerIndex]);

        if (IsTeamMode())
        {
            m_roundTeamLabel.Clear();
            // in async games don't show the team number until the 2nd round
            if (!IsAsyncGame || m_numRounds > 1)
            {
                if (m_players[m_selPlayerIndex].GetTeamNumber() == 0)
                {
                    m_roundTeamLabel.AddText(TBS.Properties.AllResources.FE_MATCH_TEAM1);
                }
                else
                {
                    m_roundTeamLabel.AddText(TBS.Properties.AllResources.FE_MATCH_TEAM2);
                }
            }
            
        }

        // Emblems are refreshed for the player on every player-banner entry.
        SetupEquippedEmblems(m_players[m_selPlayerIndex]);

        // The fade is skipped when coming from the round-number banner, because that overlay is
        // already visible.
        if (m_roundMode != Mode.ROUND_DISPLAY_NUM)
        {
            s_roundOverlay.Fade(Color.Transparent, new Color(0, 0, 0, 96), -1.0f, false);
        }

        s_roundOverlay.RoundPlayer(m_players[m_selPlayerIndex].TeamColor);

        ChangeMode ( Mode.ROUND_DISPLAY_PLAYER );
		World.Instance.SoundManager.PlayInGameSound("2D_StartPlayer", this);
    }

    /// <summary>
    /// Does nothing if already entering the round.
    /// </summary>
    private void GoToModeRoundEnter()
    {
        if( m_roundMode == Mode.ROUND_ENTER )
            return;

        // The overlay is removed when coming from any mode except ROUND_DISPLAY_NUM, since the
        // first test is covered by the second.
        if (m_roundMode == Mode.ROUND_DISPLAY_PLAYER ||
            m_roundMode != Mode.ROUND_DISPLAY_NUM)
        {
            s_roundOverlay.Remove();
        }

        ChangeMode( Mode.ROUND_ENTER );
    }

    /// <summary>
    /// Eligible players are non-guest human players with a TBSPlayer, and only in net or async
    /// games. In async games the player must be the local owner or one of its teammates; in net
    /// games the player must not be remote.
    /// </summary>
    private bool ShouldAwardOnlineMPCheevo(UnitOwner player)
    {
        if (player != null && player.TBSPlayer != null && player is UnitOwner_Player && !player.TBSPlayer.IsGuest)
        {
            // Check to see if the player is not on the local machine
            if (World.Instance.IsNetGame || IsAsyncGame)
            {
                if (IsAsyncGame)
                {
                    if (player == AsyncTurnLog.Instance.GetLocalUnitOwner() ||
                        player.Teammates.Contains(AsyncTurnLog.Instance.GetLocalUnitOwner()))
                    {
                        return true;
                    }

                    return false;
                }

                return !player.IsRemote;
            }
        }

        return false;
    }

     /// <summary>
     /// Uses the same eligibility rules, but applies to any non-campaign game, local or networked.
     /// </summary>
     private bool ShouldAwardMPCheevo(UnitOwner player)
     {
        if (player != null && player.TBSPlayer != null && player is UnitOwner_Player && !player.TBSPlayer.IsGuest)
        {
            if (!InCampaignMode)
            {
                if (IsAsyncGame)
                {
                    if (player == AsyncTurnLog.Instance.GetLocalUnitOwner() ||
                        player.Teammates.Contains(AsyncTurnLog.Instance.GetLocalUnitOwner()))
                    {
                        return true;
                    }

                    return false;
                }

                // Check to see if the player is not on the local machine
                return !player.IsRemote;
            }
        }

        return false;
     }

    /// <summary>
    /// Uses the Defeated property rather than IsDefeated().
    /// </summary>
    public int GetNumUndefeatedHumanPlayers()
    {
        return GetNumUndefeatedHumanPlayers(false);
    }
	
	/// <summary>
	/// Counts only UnitOwner_Player entries. bCheckAliveUnits chooses IsDefeated() when true and
	/// the Defeated property when false.
	/// </summary>
	public int GetNumUndefeatedHumanPlayers(bool bCheckAliveUnits)
	{
		int count = 0;
		
		for (int i = 0; i < m_players.Count; ++i)
		{
            if (m_players[i] is UnitOwner_Player)
            {
                if (bCheckAliveUnits)
                {
                    if (!m_players[i].IsDefeated())
					{
						count++;
					}                    
                }
                else
                {
                    if (!m_players[i].Defeated)
                    {
                        count++;
                    }
                }                   
            }
		}
		return count;
	}
    
    /// <summary>
    /// Runs once; later calls return while the mode is already ROUND_GAMEOVER.
    /// </summary>
    public void GoToModeRoundGameOver(bool bTestEarlyLoser)
    {
        if (m_roundMode == Mode.ROUND_GAMEOVER)
        {
            return;
        }

        // Make sure the OrdersHUD element is no longer added to the World.
        World.Instance.Remove(OrdersHUD.Instance);

        // Set player icon color and text
        UnitOwner winningPlayer = GetWinner();
        // The winners list holds the winning player plus its human teammates. Every other player
        // goes into lstLosingPlayerOwners, and non-guest humans among them also go into
        // lstLosingPlayers. With no winner, all three lists stay empty.
        List<UnitOwner> winners = new List<UnitOwner>();
        List<TBSPlayer> lstLosingPlayers = new List<TBSPlayer>();
        List<UnitOwner> lstLosingPlayerOwners = new List<UnitOwner>();
        bool bAwardNonMPExp = false;
        if (winningPlayer != null)
        {
            winners.Add(winningPlayer);        // Add main winning player
            for (int i = 0; i < winningPlayer.Teammates.Count; ++i)
            {
                UnitOwner uoTeammate = winningPlayer.Teammates[i];
                if (uoTeammate != null && uoTeammate is UnitOwner_Player)
                {
                    winners.Add(uoTeammate);   // Add winning teammates
                }
            }
            for (int i = 0; i < m_players.Count; ++i)
            {
                if (!winners.Contains(m_players[i]))
                {
                    lstLosingPlayerOwners.Add(m_players[i]);
                }

                if (m_players[i] is UnitOwner_Player && !winners.Contains(m_players[i]) && m_players[i].TBSPlayer != null && !m_players[i].TBSPlayer.IsGuest)
                {
                    lstLosingPlayers.Add(m_players[i].TBSPlayer);
                }
            }
        }

        // The player chosen for XP is flagged to earn experience, and marked as won if it is among
        // the winners, before the award is calculated from those flags and the losers.
        UnitOwner awardXPPlayer = GetAwardXPPlayer();
        if (awardXPPlayer != null)
        {
            awardXPPlayer.StatManager.m_earnExperience = true;
            if (winners.Contains(awardXPPlayer))
            {
                awardXPPlayer.StatManager.m_won = true;
            }
            AwardExperienceAndEmblems(awardXPPlayer, lstLosingPlayers, lstLosingPlayerOwners);
            bAwardNonMPExp = true;
        }

        if (InCampaignMode)
        {
            // In campaign on Normal, before the player has been told about casual, an AI win
            // decrements PlayerWinBalance. Any other outcome, including no winner, resets it to 0.
            if (!TBSOptionsCampaign.Instance.HasBeenToldAboutCasual && TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
            {
                if (winningPlayer is UnitOwner_AI)
                {
                    TBSOptionsCampaign.Instance.PlayerWinBalance--;                            
                }
                else 
                {
                    TBSOptionsCampaign.Instance.PlayerWinBalance = 0;
                }
            }

            LastPlayedAndWonCampaignLevel = (winningPlayer is UnitOwner_Player);
        }

        // Try to unlock next
        bool bSaveCampaignOptions = false;
        // Unlocks the next campaign level only if the first player survived.
        // TBSOptionsCampaign.Save runs only when that unlock did not.
        if (InCampaignMode && 
            m_players.Count > 0 && 
            !m_players[0].IsDefeated())
        {
            ScreenWorldMap.UnlockNext(m_players[0]);
            bSaveCampaignOptions = true;
        }
        
        if (!bSaveCampaignOptions)
        {
            TBSOptionsCampaign.Save();
        }

        // The user profile is uploaded only after experience was awarded above.
        if (bAwardNonMPExp)
        {
            TBSOptionsCampaign.Instance.SaveUserProfileToParse();
        }

        // Show winning info in overlay label
        m_roundPlayerLabel.Clear();

        bool bOutnumberedPlayerWon = false;
        // Check whether the local player was defeated while opponents remain
        if (IsAsyncGame || (!InCampaignMode && bTestEarlyLoser != false))
        {
            if (NumArmies > 2)
            {
                UnitOwner losingPlayer = null;

                if (IsAsyncGame)
                {
                    losingPlayer = AsyncTurnLog.Instance.GetLocalUnitOwner();
                }
                else
                {
                    TBSPlayer firstLocalPlayer = TBSPlayerList.Instance.GetFirstLocalPlayer();
                    if (firstLocalPlayer != null)
                    {
                        losingPlayer = firstLocalPlayer.UnitOwner;
                    }
                }

                if (losingPlayer != null)
                {
                    // Set when the local owner, which is the async local owner or else the first
                    // local player, is defeated while opponents remain or more than one human
                    // player is still undefeated.
                    bOutnumberedPlayerWon = losingPlayer.IsDefeated() && (losingPlayer.GetNumUndefeatedOpponents(false) > 0 || GetNumUndefeatedHumanPlayers() > 1);
                }
            }
        }

        // The lose screen shows for an AI campaign win or when the flag above is set. In team mode
        // the label shows team 2 when the winner's Team is 1, and team 1 otherwise, including when
        // there is no winner.
        if ((InCampaignMode && winningPlayer is UnitOwner_AI) || bOutnumberedPlayerWon == true)
        {
            s_roundOverlay.GameLose();
        }
        else if (IsTeamMode())
        {
            s_roundOverlay.GameWin(winningPlayer);
			m_roundPlayerLabel.FontName = "RoundTitlePlayer";
            if (winningPlayer != null && winningPlayer.TBSPlayer != null && winningPlayer.TBSPlayer.Team == 1)
			{
				m_roundPlayerLabel.AddText(TBS.Properties.AllResources.FE_MATCH_TEAM2);
			}
			else
			{
				m_roundPlayerLabel.AddText(TBS.Properties.AllResources.FE_MATCH_TEAM1);
			}
        }
        else
        {
            s_roundOverlay.GameWin(winningPlayer);
            if (winningPlayer != null && !InCampaignMode)
            {
				SetPlayerLabel(m_roundPlayerLabel, winningPlayer);
            }			
        }
		
      
        ChangeMode(Mode.ROUND_GAMEOVER);
        World.Instance.SoundManager.PlayInGameSound("2D_StartRound", this);
        // FinishGame is called for every game type, not only async ones.
        AsyncTurnLog.Instance.FinishGame();
        if (!InCampaignMode)
        {
            List<UnitOwner> winningMPTeam = new List<UnitOwner>();
            // Set to true when any teammate of the winner is still undefeated, and it triggers the
            // teammate-lives achievement. Only the human teammates among them join winningMPTeam.
            bool alliedPlayerEliminated = false;
            // Setup winning team
            if (winningPlayer != null)
            {
                winningMPTeam.Add(winningPlayer);
                for (int i = 0; i < winningPlayer.Teammates.Count; ++i)
                {
                    UnitOwner uoTeammate = winningPlayer.Teammates[i];
                    if (uoTeammate != null && !uoTeammate.IsDefeated())
                    {
                        alliedPlayerEliminated = true;
                        if (uoTeammate is UnitOwner_Player)
                        {
                            winningMPTeam.Add(uoTeammate);
                        }             
                    }
                }
            }

            for (int i = 0; i < winningMPTeam.Count; ++i)
            {
                UnitOwner uoWinner = winningMPTeam[i];
                
                // Awards that need only the local multiplayer rules: the 20-second timer and
                // teammate survival.
                if (ShouldAwardMPCheevo(uoWinner))
                {
                    // Award 20sec match cheevo
                    if (TimeLimit == RoundTime.TwentySeconds)
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.MP_WIN_20SEC_TIMER, uoWinner.TBSPlayer);
                    }

                    // Team deathmatch, a teammate of the winner survived
                    if (alliedPlayerEliminated)
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.MP_TEAM_DEATHMATCH_TEAMMATE_LIVES, uoWinner.TBSPlayer);
                    }
                }

                // Online-only awards: completing a match with four armies, any win, and 30 or more
                // rounds combined with 30 or more kills by the winner.
                if (ShouldAwardOnlineMPCheevo(uoWinner))
                {
                    // Complete match in online 4 player mode
                    if (NumArmies == 4)
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.MP_COMPLETE_4_PLAYER_MATCH, uoWinner.TBSPlayer);
                    }

                    // Win match one way or another
                    AchievementManager.Instance.AwardAchievement(AchievementType.MP_WIN_ANY, uoWinner.TBSPlayer);

                    // Match lasted at least 30 rounds and gave out 30 killing blows
                    if (RoundNum >= 30)
                    {
                        int fKillingBlows = ScreenWorldMap.GetNumKills(uoWinner);
                        
                        if (fKillingBlows >= 30)
                        {
                            AchievementManager.Instance.AwardAchievement(AchievementType.MP_OVER_X_ROUNDS_X_DEATHS, uoWinner.TBSPlayer);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stats are fetched and totalled once, then fetched again. The second total is the one added
    /// to campaign experience and used for emblems.
    /// </summary>
    private void AwardExperienceAndEmblems(UnitOwner player, List<TBSPlayer> losingPlayers, List<UnitOwner> losingUnitOwners)
    {
        uint beforeTotalExperience = TBSOptionsCampaign.Instance.m_experience;
        UI.Util.ExperienceUtility.ExperienceStats stats = player.StatManager.GetExperienceStats();
        stats.CalculateTotalExperience();

        // Need to get stats after calculating killing blows
        UI.Util.ExperienceUtility.ExperienceStats postStats = player.StatManager.GetExperienceStats();
        TBSOptionsCampaign.Instance.m_experience += postStats.CalculateTotalExperience();

        List<int> emblemsEarned = UI.Util.ExperienceUtility.CalculateEmblemsEarned(postStats, losingPlayers, losingUnitOwners);
        // Earned emblems are merged in at rank one.
        TBSOptionsCampaign.Instance.Emblems = UI.Util.EmblemUtility.EmblemData.AddRankOneEmblems(TBSOptionsCampaign.Instance.Emblems, emblemsEarned);

        // Achievement check
        int numEmblems = 0;
        for (int i = 0; i < TBSOptionsCampaign.Instance.Emblems.EmblemCounts.Length; ++i)
        {
            numEmblems += TBSOptionsCampaign.Instance.Emblems.EmblemCounts[i].GetEmblemCount();
        }

        // The achievement needs more than 100 emblems summed over all counts, so 100 is not enough
        // and 101 is.
        if (numEmblems > 100)
        {
            AchievementManager.Instance.AwardAchievement(AchievementType.ACQUIRE_XXX_EMBLEMS);
        }

        // The experience from before this award, the final stats and the earned emblems are stored
        // on the player's StatManager.
        player.StatManager.m_oldExperience = beforeTotalExperience;
        player.StatManager.m_experienceStats = postStats;
        player.StatManager.m_emblemsEarned = emblemsEarned;
    }
#endregion
}
}
