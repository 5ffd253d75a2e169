using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;

using AngelXNA.Infrastructure.Console;

using TBS.ScriptCommands;
using TBS.Properties;
using AngelXNA.Util;

#if __ANDROID__
using ExpansionDownloader.Client;
using ExpansionDownloader;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using ExpansionDownloader.Service;
using ExpansionDownloader.Database;

#endif

namespace TBS
{
    public partial class ScreenPlayLevel : Screen, IMessageListener, IGestureListener
    {
        #region Round Methods
        public void StartTurn()
        {
            m_numEndTurnPrompts = 0;

            m_orders.Clear();

            if (!ScreenPlayLevel.IsStartingRound || !ScreenPlayLevel.IsSaveGame)
            {
                m_map.TurnStatus = TerritoryMap.TurnStatusFlags.None;
            }

            if (m_bStartRound)
            {
                if (!ScreenPlayLevel.IsAsyncGame && !World.Instance.IsNetGame && !ScreenPlayLevel.IsStartingRound && !Platform.Instance.IsTrialMode)
                {
                    ScreenPlayLevel.IsAutoSave = true;
                    ScreenPlayLevel.SaveCheckpoint = ScreenPlayLevel.InCampaignMode && (ScreenPlayLevel.SaveCheckpoint || (ScreenPlayLevel.AutoSaveCheckpoint && ((m_numRounds % 5) == 4)));
                    ((TBSGameManager)World.Instance.GameManager).SaveGame(ScreenPlayLevel.InCampaignMode, NumArmies, 0, AllResources.DLG_LOAD_AUTOSAVEDESC, true);
                }
                else
                {
                    ScreenPlayLevel.SaveCheckpoint = false; // don't save checkpoint unless we successfully perform an autosave.
                }

                AsyncTurnLog.Instance.StartRound();
                WeatherManager.Instance.StartRound();
                IcePuddle.StaticStartRound();
                for (int i = 0; i < m_players.Count; ++i)
                {
                    m_players[i].StartRound();
                }
                m_bStartRound = false;

                Switchboard.Instance.Broadcast(Messages.StartRound);
            }

            AsyncTurnLog.Instance.StartTurn(m_players[m_selPlayerIndex]);

            UnitOwner curPlayer = m_players[m_selPlayerIndex];
            if (!IsLoadingSaveMidTurn())
            {
                curPlayer.UpdateCapture();
            }
            Building.DoStartTurn();

            WeatherManager.Instance.StartTurn();

            if (!IsLoadingSaveMidTurn())
            {
                curPlayer.StartTurn();
            }
            else
            {
                curPlayer.StartLoadSaveMidTurn();
            }

            Unit selUnit = curPlayer.GetSelectedUnit();
            if (selUnit == null)
            {
                selUnit = curPlayer.General;
                if (selUnit == null && curPlayer.AliveUnits.Count > 0)
                {
                    selUnit = curPlayer.AliveUnits[0];
                }
            }

            SelectedActor.Instance.SetSelection(selUnit, true);
            SelectObject(SelectedActor.Instance.CurrentSelection);

            // WaitTurnStart must occur after Player.StartTurn()
            // so IsWaiting can properly mean: 
            //      P1 { orders } P2 { STANDBY } P3 { STANDBY } P4
            for (int i = 0; i < m_players.Count; ++i)
            {
                if (i != m_selPlayerIndex)
                {
                    m_players[i].WaitTurnStart();
                }
            }

            DelegateSequencer.StartTurn();
            OrdersHUD.Instance.StartTurn();

            PlayerScroll.Instance.UserOverride = false;
            OrdersHUD.Instance.UserOverride = false;

            RoundTimer.Instance.StartTurn(curPlayer, TimeLimit);

            // Restore orders
            if (IsStartingRound && m_map.ActedUnitNames.Count > 0)
            {
                foreach (Actor a in m_map.AllActors)
                {
                    IOrderExecutor oe = a as IOrderExecutor;
                    if (oe != null &&
                        m_map.ActedUnitNames.Contains(a.Name) &&
                        !m_orders.Contains(oe))
                    {
                        m_orders.Add(oe);
                        OrdersHUD.Instance.RestoreOrders(oe);
                        oe.OnOrderIssue();

                        Unit u = a as Unit;
                        if (u != null) u.CanCancelOrderLogical = false;
                    }
                }

                m_map.ActedUnitNames.Clear();
            }

            // Restore player scroll / order list initial positions and button hints
            if (curPlayer.IsRemote)
            {
                ButtonHints.Instance.Location = PlayerScroll.LocationType.None;
            }
            else if (m_players[m_selPlayerIndex].IsScrollOnRight)
            {
                ButtonHints.Instance.Location = PlayerScroll.LocationType.Left;
            }
            else
            {
                ButtonHints.Instance.Location = PlayerScroll.LocationType.Right;
            }
            ButtonHints.Instance.SetUnitOwner(curPlayer);

            if (m_players[m_selPlayerIndex].IsScrollOnRight)
                PlayerScroll.Instance.Location = PlayerScroll.LocationType.Right;
            else PlayerScroll.Instance.Location = PlayerScroll.LocationType.Left;

            OrdersHUD.Instance.Location = OrdersHUD.LocationType.Top;

            Switchboard.Instance.Broadcast(Messages.StartTurn);

            // Speedup certain AI
            if (curPlayer.ShouldUseFastSpeed())
            {
                World.Instance.Camera.Speed = m_camRegSpeed * 3;
                World.Instance.Camera.Acceleration = (float)m_camRegAccel * 3;
                World.Instance.Camera.Deceleration = (float)m_camRegDecel * 3;
            }

            IsStartingRound = false;

            if (!IsAutoSave && m_map != null)
            {
                m_map.TurnStatus |= TerritoryMap.TurnStatusFlags.TurnStarted;
            }
        }

        public int GetNextTurnMapPos(int curMapPos)
        {
            curMapPos = (curMapPos + 1) % m_players.Count;
            if (m_players[curMapPos].Defeated)
            {
                curMapPos = (curMapPos + 1) % m_players.Count;
            }
            if (m_players[curMapPos].Defeated)
            {
                curMapPos = (curMapPos + 1) % m_players.Count;
            }
            if (m_players[curMapPos].Defeated)
            {
                curMapPos = (curMapPos + 1) % m_players.Count;
            }
            return curMapPos;
        }

        public void EndTurn(bool bExiting)
        {
            EndTurn(bExiting, false);
        }

        public void EndTurn(bool bExiting, bool bGameOver)
        {
            m_lastOrdered = null;

            SelectObject(null);

            DelegateSequencer.EndTurn();

            // Restore speed
            World.Instance.Camera.Speed = m_camRegSpeed;
            World.Instance.Camera.Acceleration = m_camRegAccel;
            World.Instance.Camera.Deceleration = m_camRegDecel;

            // Do turn end for current player
            if (m_selPlayerIndex >= 0 && m_selPlayerIndex < m_players.Count)
            {
                UnitOwner player = m_players[m_selPlayerIndex];
                player.EndTurn(bExiting);
            }

            for (int i = 0; i < m_players.Count; ++i)
            {
                if (i != m_selPlayerIndex)
                {
                    m_players[i].WaitTurnEnd();
                }
            }

            Building.DoEndTurn();
            WeatherManager.Instance.EndTurn();

            InfluenceMapManager.Instance.EndTurn();
            OrdersHUD.Instance.EndTurn();
            RoundTimer.Instance.EndTurn();

            PlayerScroll.Instance.Location = PlayerScroll.LocationType.None;
            ButtonHints.Instance.Location = PlayerScroll.LocationType.None;
            OrdersHUD.Instance.Location = OrdersHUD.LocationType.None;

            m_orders.Clear();

            bool bSusp = false;
            if (m_players.Count > 0)
            {
                int oldMapPos = m_selPlayerIndex;
                m_selPlayerIndex = GetNextTurnMapPos(m_selPlayerIndex);

                // Detect if back to starting player
                m_bStartRound = (m_selPlayerIndex <= oldMapPos);
                if (m_bStartRound)
                {
                    WeatherManager.Instance.EndRound();
                    AsyncTurnLog.Instance.EndRound();
                    for (int i = 0; i < m_players.Count; ++i)
                    {
                        m_players[i].EndRound();
                    }

                    // Don't increase if we're just checking for gameover!
                    if (!bGameOver)
                    {
                        ++m_numRounds;
                    }

                    if (m_map != null)
                    {
                        m_map.RoundNumber = m_numRounds;
                    }

                    m_roundNumLabel.Clear();
                    m_roundNumLabel.AddText(AllResources.HUD_ROUND_NUM + " " + m_numRounds.ToString());
                }

                if (!bExiting)
                {
                    bSusp = AsyncTurnLog.Instance.EndTurn(m_players[m_selPlayerIndex]);
                }

                Switchboard.Instance.Broadcast(Messages.EndTurn);
                if (m_bStartRound)
                {
                    Switchboard.Instance.Broadcast(Messages.EndRound);
                }

                if (!bExiting)
                {
                    for (int i = 0; i < m_players.Count; ++i)
                    {
                        m_players[i].UpdateNavReservations(false);
                    }
                    NavQuadTree.UpdateBlocking(0);
                    InfluenceMapManager.Instance.StartTurn(m_players[m_selPlayerIndex]);
                    m_players[m_selPlayerIndex].PreStartTurn();
                }
            }

            if (m_map != null)
            {
                m_map.TurnStatus = TerritoryMap.TurnStatusFlags.None;
            }

            if (bSusp)
            {
                GoToModeRoundGameOver(false);
            }
            else
            {
                ChangeMode(Mode.ROUND_EXIT);
            }
        }

        public void GameEventZoom(float zoomLevel)
        {
            World.Instance.Camera.ZoomLevel = zoomLevel;
            m_zoomVelocity = 0; // stop spinning on new!
        }

        protected void UpdatePlayerZoomInput(float dt)
        {
            PlayerIndex pi = (PlayerIndex)GetPlayerGamePadIndex();
            if (pi < 0)
                return;

            if (World.Instance.GameManager.GetCurrentDialog() == null && GamePad.GetState((PlayerIndex)pi).IsButtonDown(Buttons.LeftTrigger))
            {
                m_zoomVelocity = dt * s_zoomFactor * -GamePad.GetState((PlayerIndex)pi).Triggers.Left;
                m_bWasZooming = true;
            }
            else if (World.Instance.GameManager.GetCurrentDialog() == null && GamePad.GetState((PlayerIndex)pi).IsButtonDown(Buttons.RightTrigger))
            {
                m_zoomVelocity = dt * s_zoomFactor * GamePad.GetState((PlayerIndex)pi).Triggers.Right;
                m_bWasZooming = true;
            }
            else
            {
                m_bWasZooming = false;
            }

            UpdateZoomVelocity();

            
            if (GamePad.GetState((PlayerIndex)pi).IsButtonDown(Buttons.RightStick))
            {
                World.Instance.Camera.ClearOffset();
            }

            Vector2 vStick = GamePad.GetState((PlayerIndex)pi).ThumbSticks.Right;
            float lenStick = vStick.Length();
            if (lenStick >= InputManager.STICK_DEAD_ZONE)
            {
                m_bWasCamMoving = true;

                Vector2 vOffset = vStick * (CAM_SPEED * dt);

                World.Instance.Camera.AddOffset(vOffset);
            }
            else if (m_bWasCamMoving && lenStick < InputManager.STICK_DEAD_ZONE)
            {
                m_bWasCamMoving = false;
            }
            
            // Camera offset
            if (IsShiftKeyDown)
            {
                Vector2 vOffset = Vector2.Zero;
                if (InputManager.Instance.IsKeyDown(Keys.Left) ||
                    InputManager.Instance.IsKeyDown(Keys.A) ||
                    InputManager.Instance.IsKeyDown(Keys.NumPad4))
                {
                    m_bWasCamMoving = true;
                    vOffset = Vector2.Normalize(vOffset + -Vector2.UnitX);
                }
                else if (InputManager.Instance.IsKeyDown(Keys.Right) ||
                    InputManager.Instance.IsKeyDown(Keys.D) ||
                    InputManager.Instance.IsKeyDown(Keys.NumPad6))
                {
                    m_bWasCamMoving = true;
                    vOffset = Vector2.Normalize(vOffset + Vector2.UnitX);
                }

                if (InputManager.Instance.IsKeyDown(Keys.Up) ||
                    InputManager.Instance.IsKeyDown(Keys.W) ||
                    InputManager.Instance.IsKeyDown(Keys.NumPad8))
                {
                    m_bWasCamMoving = true;
                    vOffset = Vector2.Normalize(vOffset + Vector2.UnitY);
                }
                else if (InputManager.Instance.IsKeyDown(Keys.Down) ||
                    InputManager.Instance.IsKeyDown(Keys.S) ||
                    InputManager.Instance.IsKeyDown(Keys.NumPad2))
                {
                    m_bWasCamMoving = true;
                    vOffset = Vector2.Normalize(vOffset + -Vector2.UnitY);
                }

                if (vOffset != Vector2.Zero)
                {
                    World.Instance.Camera.AddOffset(vOffset * (CAM_SPEED * dt));
                }
            }
        }

        public override void SetZoomLevel(float newZoomLevel)
        {
            base.SetZoomLevel(newZoomLevel);
            m_players[m_selPlayerIndex].ZoomDistance = World.Instance.Camera.Position.Z;
        }

        public ISelectable GetSelected()
        {
            return m_selectedObj;
        }

        public Unit GetSelectedUnit()
        {
            return m_selectedObj as Unit;
        }

        public Actor GetSelectedActor()
        {
            return m_selectedObj as Actor;
        }

        public Unit GetControllableUnit()
        {
            Unit pu = m_selectedObj as Unit;
            if (pu != null && pu.GetOwner() == GetCurrentPlayer() &&
                !(pu.GetOwner() is UnitOwner_AI) &&
                !pu.IsRemote &&
                m_selectedObj == SelectedActor.Instance.GetSelection())
            {
                return pu;
            }

            return null;
        }

        public Building GetControllableBuilding()
        {
            Building bld = m_selectedObj as Building;
            if (bld != null && GetCurrentPlayer() != null &&
                bld.OwningTeam == GetCurrentPlayer().TeamColor &&
                !GetCurrentPlayer().IsRemote &&
                m_selectedObj == SelectedActor.Instance.GetSelection())
            {
                return bld;
            }

            return null;
        }

        public Mode GetMode()
        {
            return m_roundMode;
        }

        public static Mode RoundMode()
        {
            if (World.Instance.GameManager == null)
                return Mode.ROUND_PLAY;
            
            ScreenPlayLevel rlScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (rlScreen != null)
            {
                return rlScreen.m_roundMode;
            }

            return Mode.ROUND_SCRIPT_ONLY;
        }

        public UnitOwner GetPlayer(UnitArchetype.TeamColor team)
        {
            for (int i = 0; i < m_players.Count; ++i)
            {
                if (m_players[i].TeamColor == team)
                {
                    return m_players[i];
                }
            }
            return null;
        }

        public UnitOwner GetCurrentPlayer()
        {
            if (m_selPlayerIndex >= 0 && m_selPlayerIndex < m_players.Count)
            {
                return m_players[m_selPlayerIndex];
            }

            return null;
        }

        public static UnitOwner GetPlayer()
        {
            if (World.Instance.GameManager == null)
                return null;

            ScreenPlayLevel rlScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (rlScreen != null)
            {
                return rlScreen.GetCurrentPlayer();
            }

            return null;
        }
        #endregion

        #region Debugger Methods
        [ConsoleMethod] public static void KillEnemies() { KillEnemies(false); }
        public static void KillEnemies(bool bPlayFX)
        {
            ScreenPlayLevel rlScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (rlScreen == null) return;

            UnitOwner pOwner = rlScreen.GetPlayer(UnitArchetype.TeamColor.Red);
            if (pOwner != null)
            {
                for (int i = 0; i < pOwner.Opponents.Count; ++i)
                {
                    for (int j = 0; j < pOwner.Opponents[i].AliveUnits.Count; ++j)
                    {
                        pOwner.Opponents[i].AliveUnits[j].Die(bPlayFX);
                    }
                }
            }
            rlScreen.EndTurn(false);
        }

        [ConsoleMethod] public static void KillUnit(string unitName)
        {
            Unit pUnit = Actor.GetNamed(unitName) as Unit;
            if (pUnit != null)
            {
                pUnit.Die(false);
            }
        }

        [ConsoleMethod] public static void DamageUnit(string unitName, int dmg)
        {
            Unit pUnit = Actor.GetNamed(unitName) as Unit;
            if (pUnit != null)
            {
                pUnit.Damage(dmg, null);
            }
        }

        [ConsoleMethod] public static void KillPlayer(int mapPlacement)
        {
            UnitOwner pl = Util.GetPlayerByMapPos(mapPlacement);
            if (pl != null)
            {
                for (int i = 0; i < pl.AliveUnits.Count; ++i)
                {
                    pl.AliveUnits[i].Die(false);
                }
            }
        }

        [ConsoleMethod] public static void KillNonGeneralUnits(int mapPlacement, bool bPlayFX)
        {
            UnitOwner pl = Util.GetPlayerByMapPos(mapPlacement);
            if (pl != null)
            {
                for (int i = 0; i < pl.AliveUnits.Count; ++i)
                {
                    if (!(pl.AliveUnits[i].GetArchetype() is UnitArchetype_Shogun))
                    {
                        pl.AliveUnits[i].Die(bPlayFX);
                    }
                }
            }
        }

        public static void OnNextBookmarkKeyDown(object o, Keys key)
        {
            NextBookmark();
        }

        [ConsoleMethod] public static void NextBookmark()
        {
            if (MapScript != null)
            {
                MapScript.NextBookmark();
            }
        }
        #endregion

        public static Unit GetPlayerSelectedUnit()
        {
            UnitOwner owner = GetPlayer();
            if (owner == null)
                return null;

            return owner.GetSelectedUnit();
        }

        public static int GetPlayerGamePadIndex()
        {
            UnitOwner owner = ScreenPlayLevel.GetPlayer();
            if (owner != null && owner is UnitOwner_Player)
            {
                return (int)owner.ControlPlayerIndex;
            }
            return -1;
        }

        #region Player Input Delegation
        public void OnEndTurnButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            UnitOwner cur = GetCurrentPlayer();
            if (AllowInputWhileActing() && GetPlayerGamePadIndex() == controllerIndex && cur is UnitOwner_Player && !cur.IsRemote)
            {
                World.Instance.GameManager.AddDialog(DialogEndTurn.Create(cur));
            }
        }

        public static bool AllowAISpeedUp()
        {
            return !World.Instance.IsNetGame && !IsAsyncGame;
        }

        public void OnEndTurnButtonUp(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            StopAISpeedUp();
        }

        public void OnPrimaryButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (GetPlayerGamePadIndex() != controllerIndex)
                return;

            if (AllowInput())
                PlayerAction_Primary();
        }

        public void OnPrimaryButtonUp(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (GetPlayerGamePadIndex() != controllerIndex)
                return;

            if (AllowInput())
            {
                if (IsTargetingNoTargets)
                {
                    PlayerAction_Cancel();
                }
                else
                {
                    Unit pu = GetSelectedUnit();
                    if (pu != null && !pu.IsExecutingOrder)
                        pu.ShowAttackRadius(false);
                }
            }
        }

        public void OnCancelButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (GetPlayerGamePadIndex() != controllerIndex)
                return;

            if (AllowInput())
            {
                PlayerAction_Cancel();
            }
        }
        
        public void OnCancelKeyDown(object o, Keys key)
        {
            if (AllowInput())
            {
                PlayerAction_Cancel();
            }
        }

        public void OnSecondaryButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!AllowInput() || GetPlayerGamePadIndex() != controllerIndex)
                return;

            PlayerAction_Secondary();
        }

        public void OnSecondaryButtonUp(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (GetPlayerGamePadIndex() != controllerIndex)
                return;

            if (AllowInput())
            {
                if (IsTargetingNoTargets)
                {
                    PlayerAction_Cancel();
                }
                else
                {
                    Unit pu = GetSelectedUnit();
                    if (pu != null && !pu.IsExecutingOrder)
                        pu.ShowAcquireRadius(false);
                }
            }
        }

        public void OnSecondaryKeyDown(object o, Keys key)
        {
            if (!AllowInput())
                return;
            
            PlayerAction_Secondary();
        }

        public void OnSecondaryKeyUp(object o, Keys key)
        {
            if (AllowInput())
            {
                if (IsTargetingNoTargets)
                {
                    PlayerAction_Cancel();
                }
                else
                {
                    Unit pu = GetSelectedUnit();
                    if (pu != null && !pu.IsExecutingOrder)
                        pu.ShowAcquireRadius(false);
                }
            }
        }

        public static void OnMoveScrollUIButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (GetPlayerGamePadIndex() != controllerIndex)
                return;

            PlayerScroll.Instance.UserOverride = true;

            if (PlayerScroll.Instance.Location == PlayerScroll.LocationType.Left)
            {
                PlayerScroll.Instance.Location = PlayerScroll.LocationType.Right;
                ButtonHints.Instance.Location = PlayerScroll.LocationType.Left;
            }
            else
            {
                PlayerScroll.Instance.Location = PlayerScroll.LocationType.Left;
                ButtonHints.Instance.Location = PlayerScroll.LocationType.Right;
            }
        }

        public void OnTertiaryButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!AllowInput() || GetPlayerGamePadIndex() != controllerIndex)
                return;

            PlayerAction_Tertiary();
        }

        public void OnTertiaryKeyDown(object o, Keys key)
        {
            if (!AllowInput())
                return;
            
            PlayerAction_Tertiary();
        }

        public void OnInfoButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (AllowInputWhileActing() && GetPlayerGamePadIndex() == controllerIndex)
            {
                World.Instance.GameManager.AddDialog(DialogPlayerInfo.Create(GetCurrentPlayer()));
            }
        }

        public void OnInfoKeyDown(object o, Keys key)
        {
            if (!AllowInputWhileActing())
                return;

            UnitOwner cur = GetCurrentPlayer();
            if (cur != null && !cur.IsRemote)
            {
                World.Instance.GameManager.AddDialog(DialogPlayerInfo.Create(cur));
            }
        }

        public void OnStartButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (World.Instance.GameManager.GetCurrentDialog() != null || LoadingDisplay.Instance.IsActive)
                return;
            
            if (m_roundMode == Mode.ROUND_GAMEOVER)
                return;
            
            TBSPlayer newTbsPlayer = null;
            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; ++i)
            {
                if (TBSPlayerList.Instance.Players[i].ControllerIndex == controllerIndex && TBSPlayerList.Instance.Players[i].UnitOwner == null)
                {
                    newTbsPlayer = TBSPlayerList.Instance.Players[i];
                    break;
                }
            }

            if (newTbsPlayer != null)
            {
                if (!InCampaignMode && TBSPlayerList.Instance.CanJoinGame() && m_roundMode == Mode.ROUND_PLAY)
                {
                    World.Instance.GameManager.AddDialog(new DialogJoinInProgress(newTbsPlayer));
                }
                return;
            }
            else if (!ScreenPlayLevel.IsSendingAsyncData())
            {
                // Show pause menu
                World.Instance.GameManager.AddDialog(DialogPauseMenu.Create(TBSPlayerList.Instance.GetLocalPlayerByController((PlayerIndex)controllerIndex), ScreenPlayLevel.InCampaignMode));
            }
        }

        public static bool IsSendingAsyncData()
        {
            if (!IsAsyncGame)
                return false;

            return AsyncTurnLog.Instance.SendingTurn != AsyncTurnLog.SendTurnState.Playing;
        }

        public void OnBackButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            if (!Enabled || GetPlayerGamePadIndex() != controllerIndex)
                return;

            World.Instance.GameManager.AddDialog(DialogControls.Create((PlayerIndex)controllerIndex));
        }

        public void OnChangeSelectableKeyDown(object o, Keys key)
        {
            if (IsCtrlKeyDown)
            {
                ChangeUnit(CycleDirection.Left, false);
            }
            else if (!IsShiftKeyDown)
            {
                ChangeUnit(CycleDirection.Right, false);
            }
        }

        public void OnChangeUnitLeftKeyDown(object o, Keys key)
        {
            Unit pu = GetSelectedUnit();
            if (pu != null && pu.IsExecutingOrder)
                return;

            if (IsShiftKeyDown)
                return;

            ChangeUnit(CycleDirection.Left, false);
        }
        public void OnChangeUnitRightKeyDown(object o, Keys key)
        {
            Unit pu = GetSelectedUnit();
            if (pu != null && pu.IsExecutingOrder)
                return;

            if (IsShiftKeyDown)
                return;

            ChangeUnit(CycleDirection.Right, false);
        }
        public void OnChangeUnitUpKeyDown(object o, Keys key)
        {
            Unit pu = GetSelectedUnit();
            if (pu != null && pu.IsExecutingOrder)
                return;

            if (IsShiftKeyDown)
                return;

            ChangeUnit(CycleDirection.Up, false);
        }
        public void OnChangeUnitDownKeyDown(object o, Keys key)
        {
            Unit pu = GetSelectedUnit();
            if (pu != null && pu.IsExecutingOrder)
                return;

            if (IsShiftKeyDown)
                return;

            ChangeUnit(CycleDirection.Down, false);

        }

        public void CycleSelection()
        {
            if (CanCycle)
            {
                Unit pu = GetSelectedUnit();
                UnitAction ua = null;
                if (pu != null && pu.GetMode() == Unit.Modes.TARGET_SELECT)
                {
                    ua = pu.GetAction(pu.GetTargetModeAction());
                }
                if (pu != null && ua != null && ua.ValidTargets.Count > 0)
                {
                    CycleTarget(IsCtrlKeyDown);
                }
                else if (IsShiftKeyDown)
                {
                    ChangeUnit(ScreenPlayLevel.CycleDirection.Left, false);
                }
                else
                {
                    ChangeUnit(ScreenPlayLevel.CycleDirection.Right, false);
                }
            }
        }

        public ITargetable CycleTarget(bool findPrior)
        {
            Unit u = GetSelectedUnit();
            ITargetable newTarget = null;
            if (u != null && u.GetMode() == Unit.Modes.TARGET_SELECT)
            {
                UnitAction ua = u.GetAction(u.GetAction());
                if (ua != null)
                {
                    ITargetable curTarget = u.GetRawTarget();
                    int index = ua.ValidTargets.IndexOf(curTarget);
                    if (index >= 0)
                    {
                        index += (findPrior ? -1 : +1);
                        if (index < 0)
                        {
                            index = ua.ValidTargets.Count - 1;
                        }
                        else if (index >= ua.ValidTargets.Count)
                        {
                            index = 0;
                        }
                        newTarget = ua.ValidTargets[index];
                        if (newTarget != curTarget)
                        {
                            u.ActionTargetSelect(newTarget);
                        }
                    }
                }
            }
            return newTarget;
        }
        #endregion
    }
}
