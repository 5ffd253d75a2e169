/*
 * Saves and restores the level's turn state, builds the list of player and AI owners for a match,
 * and handles pause, physics walls, selection, picking and end-turn prompts for the level screen.
 * A save first copies turn data such as acted units, round, rice and allies into m_map, then hands
 * m_APTdata to a local, async or cloud save device. The device calls SaveAPTStream or
 * SaveCloudAPTStream to serialize the data, reselect the old selection and clear IsSaving and
 * IsAutoSave. LoadPlayers reads the ally positions and profile hashes that a save stored and
 * rebuilds m_players, opponents, teammates and dynamic allies from them. ConvertUnitOwnerToPlayer
 * and ConvertUnitOwnerToAI later swap entries of m_players in place and update every other owner's
 * opponent and teammate lists to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Input;
using AngelXNA.Util;
using AngelXNA.UI;
using AngelXNA.Messaging;
using AngelXNA.Net;
using AngelXNA.PlacementTool;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    public partial class ScreenPlayLevel : AngelXNA.UI.Screen, IMessageListener, IGestureListener
    {
        #region Save

        /// <summary>
        /// Saves the Level state in an APT file for:
        /// 1) network games
        /// 2) campaign games
        /// 3) hotseat games
        /// </summary>
        /// <param name="fileName">The filename to save as</param>
        /// <param name="bShowSaveIcon">If true, the save icon is shown while saving</param>
        public bool SaveAPTFile(string fileName, int playerIndex, bool bShowSaveIcon)
        {
            // m_APTdata is the object that gets serialized, so without it nothing is touched and
            // the save reports failure.
            if (m_APTdata == null)
            {
                return false;
            }

            // Low or missing storage is handled by game type: a non-async game that is outside
            // campaign mode, or is an autosave, gives up. An async game or a manual campaign save
            // goes to cloud storage instead. For example, a manual campaign save with too little
            // space sets bSaveToCloudStorage.
            ISaveDevice saveDevice = TBSGameManager.GetSaveDevice();
            bool bSaveToCloudStorage = false;
            if (saveDevice == null || saveDevice.FreeSpace < SAVEGAME_MAXDISKSPACE)
            {
                // not enough free space on the local device

                if (!IsAsyncGame && (!InCampaignMode || IsAutoSave))
                {
                    // user must free up space - don't save this game
                    return false;
                }
                else
                {
                    // continue saving but push all data onto the device immediately
                    bSaveToCloudStorage = true;
                }
            }

            // IsSaving stays set until a stream callback or the failure path below clears it, so
            // an async save keeps it true after this method returns.
            IsSaving = true;

            // The preparation steps write the turn state into m_map before serialization. An
            // exception here is caught and saving goes on with whatever was already written.
            try
            {
                // pre save (turn off animations, selection, pause things)
                Unit.PreSave();

                // make sure everyone can see all of the characters
                Unit.RestoreAllBrightnessInstant();

                // The selection is dropped before the data is written. PostSaveRestoreState
                // selects m_selectedObj again once the save finishes or fails.
                if (m_selectedObj != null)
                {
                    m_selectedObj.Deselect();
                }

                // The acted-unit list is rebuilt from scratch so it matches m_orders exactly, with
                // each order executor read as an Actor for its Name.
                m_map.ActedUnitNames.Clear();
                foreach (IOrderExecutor o in m_orders)
                {
                    m_map.ActedUnitNames.Add((o as Actor).Name);
                }

                m_map.RoundNumber = m_numRounds;
                m_map.CurrentTurnPlacement = m_selPlayerIndex;
                // Ledge kills are kept only in campaign mode; other modes store 0.
                m_map.SPNumLedgeKills = (InCampaignMode) ? m_deathByFallingCount : 0;
                m_map.TutorialProgress = TutorialTipManager.Instance.TipsCompleted;
                // An existing script name is kept; the map file name is used only when none is
                // set.
                if (string.IsNullOrEmpty(m_map.ScriptFileName))
                {
                    m_map.ScriptFileName = MapFileName;
                }

                // The static SavingFileName is the source name for the later checkpoint and cloud
                // copies, which can run after this method returns, so it must be set before the
                // device is called.
                ScreenPlayLevel.SavingFileName = fileName;

                foreach (UnitOwner owner in m_players)
                {
                    // Owners without a map placement (negative) store nothing. The index checks
                    // keep writes inside the saved arrays.
                    if(owner.MapPlacement >= 0)
                    {
                        if (owner.MapPlacement < m_map.PlayerRiceCounts.Length)
                            m_map.PlayerRiceCounts[owner.MapPlacement] = owner.Rice;

                        if(owner.MapPlacement < m_map.AllyMapPositions.Length)
                        {
                            // Only the first dynamic ally is stored, as its map placement, or -1
                            // when there is none. For example, an owner at placement 2 allied with
                            // the owner at placement 0 stores AllyMapPositions[2] = 0, which
                            // LoadPlayers reads back to relink them.
                            if (owner.DynamicAllies.Count > 0 && owner.DynamicAllies[0] != null)
                                m_map.AllyMapPositions[owner.MapPlacement] = owner.DynamicAllies[0].MapPlacement;
                            else
                                m_map.AllyMapPositions[owner.MapPlacement] = -1;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            {
                // For async devices, success means the save was handed off, not that the data is
                // already written.
                bool bSavingSucceeded = false;
                try
                {
                
                    if (bSaveToCloudStorage)
                    {
                        // The cloud path needs a cloud device that exists and is ready. Otherwise
                        // bSavingSucceeded stays false and the failure cleanup below runs.
                        if (World.Instance.GameManager.CloudSaveDevice != null && World.Instance.GameManager.CloudSaveDevice.IsReady)
                        {
                            World.Instance.GameManager.CloudSaveDevice.SaveAsync(World.Instance.GameManager.SavePath, SavingFileName, SaveCloudAPTStream, null);
                            bSavingSucceeded = true;
                        }
                    }
                    else
                    {
                        // An async device calls SaveAPTStream later, and that callback clears
                        // IsSaving and IsAutoSave, so none of that happens here.
                        if (saveDevice is IAsyncSaveDevice)
                        {
                            ((IAsyncSaveDevice)saveDevice).SaveAsync(World.Instance.GameManager.SavePath, fileName, SaveAPTStream, null);
                            bSavingSucceeded = true;
                        }
                        else if (saveDevice != null)
                        {
                            // On a blocking device the icon text depends on whether this is an
                            // autosave. The icon is shown only when bShowSaveIcon is true and is
                            // hidden again after Save returns.
                            if (ScreenPlayLevel.IsAutoSave)
                            {
                                AngelXNA.UI.SaveAsyncIcon.Instance.Text = TBS.Properties.AllResources.DLG_SAVEICON_AUTOSAVEINPROGRESS;
                            }
                            else
                            {
                                AngelXNA.UI.SaveAsyncIcon.Instance.Text = TBS.Properties.AllResources.DLG_SAVEICON_INPROGRESS;
                            }
                            AngelXNA.UI.SaveAsyncIcon.Instance.IsActive = bShowSaveIcon;

                            saveDevice.Save(World.Instance.GameManager.SavePath, fileName, SaveAPTStream, null);

                            AngelXNA.UI.SaveAsyncIcon.Instance.IsActive = false;
                            bSavingSucceeded = true;
                        }
                        else
                        {
                            // With no save device at all, the autosave flag is dropped and the
                            // save counts as failed.
                            ScreenPlayLevel.IsAutoSave = false;
                        }
                    }
                }
                catch (ThreadAbortException e)
                {
                    // A thread abort is passed on instead of being handled as an ordinary save
                    // failure below.
                    throw e;
                }
                catch (Exception)
                {
                    ScreenPlayLevel.IsAutoSave = false;
                    bSavingSucceeded = false;
                }

                // On failure the selection is restored and both save flags are cleared, so the
                // screen is no longer in the saving state.
                if (bSavingSucceeded == false)
                {
                    PostSaveRestoreState();
                    IsSaving = false;
                    IsAutoSave = false;
                    return false;
                }
            }
            // True means the save was written or handed to a device; for async devices the
            // callbacks finish the work later.
            return true;
        }

        /// <summary>
        /// This restores the state of the game by selecting the thing(s) that were selected and
        /// performing all "un-save-actions" that are associated with the save process.
        /// Used by both AND ASYNC save functions.
        /// </summary>
        private void PostSaveRestoreState()
        {
            // Undoes the Deselect done in SaveAPTFile. It is called on success from both stream
            // callbacks and on failure from SaveAPTFile.
            if (m_selectedObj != null)
            {
                m_selectedObj.Select();
            }
        }

        /// <summary>
        /// The save device calls this with the open target stream. With no stream or no data it
        /// only clears the save flags and leaves the selection as it is.
        /// </summary>
        private void SaveAPTStream(System.IO.Stream str, object userData)
        {
            if (str == null || m_APTdata == null)
            {
                IsSaving = false;
                IsAutoSave = false;
                return;
            }

            // Serialize the data structure using the BinarySizeOptimized format.
            // Instead of using the host device's serializer, use one of our own.
            // This should ensure that the resulting .bin will produce the same
            // results on any host device (PC, WP7, PS3).
            try
            {
                // The stream is closed even if serialization throws. In that case the exception
                // leaves this method before the state below is reset.
                FileUtil.SerializeBinarySizeOptimized(m_APTdata, str);
            }
            finally
            {
                str.Close();
            }

            PostSaveRestoreState();

            if (IsAutoSave && m_map != null)
            {
                // After an autosave the TurnStarted bit is added to the map's turn flags; the OR
                // keeps any flags already set.
                m_map.TurnStatus |= TerritoryMap.TurnStatusFlags.TurnStarted;
            }

            // IsAutoSave is cleared just below, so its value is kept here for the cloud-copy
            // check.
            bool wasAutosave = IsAutoSave;

            IsSaving = false;
            IsAutoSave = false;

            //  check if user wants to csave a copy
            if (SaveCheckpoint)
            {
                // A checkpoint request is one-shot. The copy runs on a thread pool thread, and the
                // early return means no cloud copy happens on this save.
                SaveCheckpoint = false;

                ThreadPool.QueueUserWorkItem(CopyCheckpointSave);
                return;
            }

            // manual campaign saves and async games are copied to the cloud
            if ((InCampaignMode && !wasAutosave) || IsAsyncGame)
            {
                // Cloud copies are made only for manual campaign saves and for async games, from
                // the file named by SavingFileName.
                this.CopyCloudSave(null);
            }
        }

        /// <summary>
        /// Cloud counterpart of SaveAPTStream: it serializes the same data the same way, then
        /// restores the selection and clears the flags. It does none of the autosave turn flag,
        /// checkpoint or cloud-copy steps.
        /// </summary>
        private void SaveCloudAPTStream(System.IO.Stream str, object userData)
        {
            if (str == null || m_APTdata == null)
            {
                IsSaving = false;
                IsAutoSave = false;
                return;
            }

            // Serialize the data structure using the BinarySizeOptimized format.
            // Instead of using the host device's serializer, use one of our own.
            // This should ensure that the resulting .bin will produce the same
            // results on any host device (PC, WP7, PS3).
            try
            {
                FileUtil.SerializeBinarySizeOptimized(m_APTdata, str);
            }
            finally
            {
                str.Close();
            }

            PostSaveRestoreState();

            IsSaving = false;
            IsAutoSave = false;
        }
        #endregion

        /// <summary>
        /// Queued by SaveAPTStream on the thread pool. It copies the just-written SavingFileName,
        /// inside the same save path, to a checkpoint name from GetSaveFileName, and does nothing
        /// when no local device is available.
        /// </summary>
        public void CopyCheckpointSave(object state)
        {
            string checkpointFile = ((TBSGameManager)World.Instance.GameManager).GetSaveFileName(true, 2, 5);
            ISaveDevice dev = TBSGameManager.GetSaveDevice();

            if (dev != null)
            {
                dev.Copy(World.Instance.GameManager.SavePath, SavingFileName, checkpointFile, null);
            }
        }

        public void CopyCloudSave(object state)
        {
            // Copies the local save named by SavingFileName into cloud storage. Nothing happens
            // without a cloud device.
            CloudSaveDevice dev = World.Instance.GameManager.CloudSaveDevice;
            if (dev != null)
            {
                dev.CopyFromDevice(TBSGameManager.GetSaveDevice(), World.Instance.GameManager.SavePath, SavingFileName, null);
            }
        }

        #region Pause Handling

        public void LoadPlayers()
        {
            // Net-game restore mode: a saved game was received and a map is loaded, so saved
            // profile hashes can decide which player takes which slot.
            bool bRestoringNetPlayers = World.Instance.IsNetGame && NetPkt_StartMap.Instance.SaveData != null && m_map != null;

            // The static UnitOwner.Players slots are cleared together with m_players, because the
            // army and team color checks below treat a null slot as free.
            m_players.Clear();
            // Clear out the player owners
            for (int i = 0; i < UnitOwner.Players.Length; i++)
            {
                UnitOwner.Players[i] = null;
            }

            // Clear out the redundant lists of AI owners
            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; i++)
            {
                // Each player's list of AI owners is emptied so a rebuild does not leave old
                // entries behind.
                TBSPlayer p = TBSPlayerList.Instance.Players[i];
                if (p != null)
                {
                    p.AIUnitOwners.Clear();
                }
            }

            // Debug mode fills every army with a confirmed hotseat player. For example, with
            // NumArmies = 4, player 0 gets army 0 and new hotseat players get armies 1, 2 and 3.
            if (s_bDebugArmiesPlayers)
            {
                TBSPlayerList.Instance.Players[0].Army = 0;
                for (int i = 0; i < ScreenPlayLevel.NumArmies - 1; i++)
                {
                    TBSPlayer p = TBSPlayerList.Instance.Players[0].CreateHotseatPlayer();
                    p.Army = i + 1;
                    p.State = TBSPlayer.PlayerState.CONFIRMED;
                }
            }

            // Every army without a human gets an AI. For example, 4 armies and 2 humans give numAI
            // = 2, HasAI = true and OnlyVsAI = false; OnlyVsAI is true only when exactly one human
            // is in the game.
            int numAI = NumArmies - TBSPlayerList.Instance.GetNumPlayersInGame();
            HasAI = (numAI > 0);
            OnlyVsAI = (NumArmies - numAI == 1);

            if (!s_bDebugArmiesAI)
            {
                for (int i = 0; i < TBSPlayerList.Instance.Players.Count; i++)
                {
                    TBSPlayer tbsPlayer = TBSPlayerList.Instance.Players[i];

                    //Check if the player object is initialized and signed in
                    if (tbsPlayer != null && (tbsPlayer.State == TBSPlayer.PlayerState.CONFIRMED || tbsPlayer.State == TBSPlayer.PlayerState.PLAYING))
                    {
                        bool bSkipPlayer = false;
                        // Players who already own an entry in m_players are not added twice.
                        if (HasTBSPlayer(tbsPlayer))
                        {
                            bSkipPlayer = true;
                        }

                        if (!bSkipPlayer)
                        {
                            // if the list has more profile names than players displace the tbsplayer
                            if (bRestoringNetPlayers && m_players.Count < m_map.ProfileNames.Count && !string.IsNullOrEmpty(m_map.ProfileNames[m_players.Count]))
                            {
                                TBSPlayer p = TBSPlayerList.Instance.GetPlayerByHash(m_map.ProfileNames[m_players.Count], true);
                                if (p != null)
                                {
                                    tbsPlayer = p;
                                    i--;
                                }
                            }

                            if (tbsPlayer != null)
                            {
                                // A player without an army gets the first free one, trying 0, 1,
                                // 2, 3 and then 5, since 4 is mapped to 5. If none is free in both
                                // UnitOwner.Players and the player list, the army stays negative.
                                if (tbsPlayer.Army < 0)
                                {
                                    // Assign an unused army to the player
                                    for (int army = 0; army <= 4; army++)
                                    {
                                        int army2 = (army == 4) ? 5 : army;
                                        if (UnitOwner.Players[army2] == null && TBSPlayerList.Instance.GetPlayerByArmy(army2) == null)
                                        {
                                            tbsPlayer.Army = army2;
                                            break;
                                        }
                                    }
                                }
                                // The owner index is the current count, so it always equals the
                                // owner's position in m_players.
                                tbsPlayer.UnitOwner = new UnitOwner_Player(tbsPlayer, m_players.Count);
                                tbsPlayer.UnitOwner.NetGamer = tbsPlayer.NetGamer;

                                m_players.Add(tbsPlayer.UnitOwner);

                                // Outside async games an AI is placed after each human while AI
                                // remain. For example, 2 humans and 2 AI give the order human, AI,
                                // human, AI.
                                if (!ScreenPlayLevel.IsAsyncGame && numAI > 0)
                                {
                                    UnitArchetype.TeamColor teamColor = GetAITeamColor(m_players.Count);
                                    m_players.Add(new UnitOwner_AI(m_players.Count, teamColor));
                                    numAI--;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // in debug mode, create a full playing field for each army
                numAI = ScreenPlayLevel.NumArmies;
            }

            // create the AI
            while (numAI > 0)
            {
                // Any AI not yet placed is appended. Its color comes from its position, which
                // GetAITeamColor uses in campaign mode.
                UnitArchetype.TeamColor teamColor = GetAITeamColor(m_players.Count);
                m_players.Add(new UnitOwner_AI(m_players.Count, teamColor));
                numAI--;
            }

            // add opponents
            // add teammates, if they exist
            bool bAddTeammates = true;
            if (InCampaignMode && MapScript != null)
            {
                // A campaign script may set up teammates itself. When MaybeSetupTeammates reports
                // that it did, the generic pairing below is skipped.
                bAddTeammates = !MapScript.MaybeSetupTeammates();
            }

            // Every ordered pair of owners is linked both ways. A negative team number makes
            // everyone an opponent, and otherwise equal team numbers make teammates. For example,
            // teams 0, 0, 1 make the first two teammates and both of them opponents of the third.
            for (int i = 0; i < m_players.Count && bAddTeammates != false; i++)
            {
                int teamNumber = m_players[i].GetTeamNumber();

                for (int j = 0; j < m_players.Count; j++)
                {
                    if (i != j)
                    {
                        if (teamNumber < 0 || teamNumber != m_players[j].GetTeamNumber())
                        {
                            m_players[i].AddOpponent(m_players[j]);
                        }
                        else
                        {
                            m_players[i].AddTeammate(m_players[j]);
                        }
                    }
                }
            }

            // if allies, add them to the list
            if (m_map != null)
            {
                // Allies saved by SaveAPTFile are relinked in both directions, but only when both
                // sides are human owners and the saved index is inside m_players.
                for (int i = 0; i < m_players.Count && i < m_map.AllyMapPositions.Length; i++)
                {
                    if (m_map.AllyMapPositions[i] >= 0 && m_map.AllyMapPositions[i] < m_players.Count)
                    {
                        UnitOwner_Player me = m_players[i] as UnitOwner_Player;
                        UnitOwner_Player ally = m_players[m_map.AllyMapPositions[i]] as UnitOwner_Player;
                        if (me != null && ally != null)
                        {
                            me.AddDynamicAlly(ally);
                            ally.AddDynamicAlly(me);
                        }
                    }
                }

                // ProfileNames gets one entry per owner, in m_players order: a gamertag hash for
                // signed-in non-guest players and an empty string for AI and guests. These are the
                // hashes read back when restoring a net game.
                m_map.ProfileNames.Clear();
                for (int i = 0; i < m_players.Count; i++)
                {
                    UnitOwner_Player owner = m_players[i] as UnitOwner_Player;
                    if (owner != null && owner.TBSPlayer != null && !owner.TBSPlayer.IsGuest)
                    {
                        m_map.ProfileNames.Add(WebUtil.GetStringHash(owner.TBSPlayer.Gamertag).ToString());
                    }
                    else
                    {
                        m_map.ProfileNames.Add("");
                    }
                }
            }
        }

        private bool HasTBSPlayer(TBSPlayer p)
        {
            // Only human owners count; AI owners are ignored even if they refer to the same
            // player.
            if (m_players != null)
            {
                for (int i = 0; i < m_players.Count; i++)
                {
                    if (m_players[i] is UnitOwner_Player
                        && m_players[i].TBSPlayer == p)
                        return true;
                }
            }

            return false;
        }

        private UnitArchetype.TeamColor GetAITeamColor(int pos)
        {
            // for campaign games, always assume the 2nd position in the player list is
            // the AI, grab its prefered team color from the array returned by the map
            if (InCampaignMode && MapScript != null)
            {
                // In campaign mode the map script picks the enemy color for this list position.
                return MapScript.GetEnemyColor(pos);
            }

            // For network and hotseat games, don't assume anything
            // just through an AI in the first slot that isn't held by another master player
            for (int i = 0; i < 5; i++)
            {
                // Army slots are tried in the order 0, 1, 2, 3, 5. The first slot with no owner
                // whose list player is missing, waiting or disconnected is used, and the army
                // number itself is returned as the color.
                int army = (i < 4) ? i : 5;
                TBSPlayer tbsPlayer = TBSPlayerList.Instance.GetPlayerByArmy(army);
                if (UnitOwner.Players[army] == null)
                {
                    if (tbsPlayer == null || tbsPlayer.State == TBSPlayer.PlayerState.WAITING || tbsPlayer.State == TBSPlayer.PlayerState.DISCONNECTED)
                    {
                        return (UnitArchetype.TeamColor)army;
                    }
                }
            }

            // fall back to blue
            return UnitArchetype.TeamColor.Blue;
        }

        public override bool IsPaused()
        {
            return m_bIsPaused;
        }

        public override void Pause()
        {
            // DisablePause keeps the game itself running (weather and unit actions), but input is
            // still paused and the tip, cursor and rumble are still reset.
            if (!DisablePause)
            {
                m_bIsPaused = true;

                // Pause weather system.
                if (s_roundOverlay != null)
                {
                    s_roundOverlay.Enabled = false;
                }

                UnitActionManager.Instance.Pause();
            }

            m_bInputPaused = true;
            TutorialTipManager.Instance.Visible = false;
            TBSMouseCursor.Instance.Cursor = TBSMouseCursor.CursorType.Normal;
            Rumble.Instance.Clear();
        }

        public override void Unpause()
        {
            // Unit actions are resumed only if Pause actually paused them. Input, weather and tips
            // are always turned back on.
            if (m_bIsPaused)
            {
                UnitActionManager.Instance.Unpause();
                m_bIsPaused = false;
            }

            m_bInputPaused = false;

            // Unpause weather system.
            if (s_roundOverlay != null)
            {
                s_roundOverlay.Enabled = true;
            }

            TutorialTipManager.Instance.Visible = true;

            // The current mouse position is passed to MouseMotionEvent as if the mouse had moved,
            // so cursor-based state matches where the mouse is now.
            MouseMotionEvent(AngelXNA.Input.InputManager.Instance.GetMousePosition());
        }
        #endregion

        #region Impose Boundaries
        public void CreatePhysicsBoundaries(Vector2 center, Vector2 dimensions, bool extraTopBuffer)
        {
            // Old walls are removed first, so calling this again replaces the boundary and never
            // stacks walls.
            DestroyPhysicsBoundaries();

            float height = 5;
            // The top wall normally sits 5 units above the top edge; extraTopBuffer subtracts
            // DEFAULT_ZOOM_MIN_DIST from that gap.
            if (extraTopBuffer)
            {
                height -= DEFAULT_ZOOM_MIN_DIST;
            }
            Vector2 pos = new Vector2(center.X, center.Y + 0.5f * dimensions.Y + height);
            // Each wall is a rectangle with density 1 whose thickness is
            // TOUCHUNITMOVE_TABLET_REPOSITIONDIST. For example, center (0,0) and dimensions
            // (20,10) put the top wall at (0,10), the bottom at (0,-10) and the sides at (10,0)
            // and (-10,0).
            Fixture fixture = FixtureFactory.CreateRectangle(Physics.World, dimensions.X, TOUCHUNITMOVE_TABLET_REPOSITIONDIST, 1.0f, pos);
            m_boundaryBodies.Add(fixture.Body);

            pos = new Vector2(center.X, center.Y - 0.5f * dimensions.Y - 5);
            fixture = FixtureFactory.CreateRectangle(Physics.World, dimensions.X, TOUCHUNITMOVE_TABLET_REPOSITIONDIST, 1.0f, pos);
            m_boundaryBodies.Add(fixture.Body);

            // The side walls sit exactly on the left and right edges because the offset is 0.
            float offset = 0;
            pos = new Vector2(center.X + 0.5f * dimensions.X + offset, center.Y);
            fixture = FixtureFactory.CreateRectangle(Physics.World, TOUCHUNITMOVE_TABLET_REPOSITIONDIST, dimensions.Y, 1.0f, pos);
            m_boundaryBodies.Add(fixture.Body);

            pos = new Vector2(center.X - 0.5f * dimensions.X - offset, center.Y);
            fixture = FixtureFactory.CreateRectangle(Physics.World, TOUCHUNITMOVE_TABLET_REPOSITIONDIST, dimensions.Y, 1.0f, pos);
            m_boundaryBodies.Add(fixture.Body);
        }

        public void DestroyPhysicsBoundaries()
        {
            for (int i = 0; i < m_boundaryBodies.Count; ++i)
            {
                // Every body created by CreatePhysicsBoundaries is removed, and the list is
                // cleared so HasBoundaries returns false afterwards.
                Physics.World.RemoveBody(m_boundaryBodies[i]);
            }
            m_boundaryBodies.Clear();

            // Farseer queues body removals, and ProcessChanges applies them at once instead of at
            // the next step.
            Physics.World.ProcessChanges();
        }

        public bool HasBoundaries()
        {
            return m_boundaryBodies.Count > 0;
        }
        #endregion

        #region Utility Methods

        public void SelectObject(ISelectable newSel)
        {
            // Default selection: no camera teleport, but the camera follows the new selection.
            SelectObject(newSel, false, true);
        }

        public void SelectObject(ISelectable newSel, bool bTeleport, bool bCamFollow)
        {
            // Selecting the same object again does nothing, so no Select, HUD update or network
            // packet is repeated.
            if (m_selectedObj == newSel)
            {
                return;
            }

            if (m_selectedObj != null)
            {
                m_selectedObj.Deselect();
                // The orders HUD is updated only for executors that already received orders this
                // turn.
                if (m_selectedObj is IOrderExecutor && HasBeenIssuedOrders(m_selectedObj as IOrderExecutor))
                {
                    OrdersHUD.Instance.Deselect(m_selectedObj as IOrderExecutor);
                }
            }

            m_selectedObj = newSel;

            if (m_selectedObj != null)
            {
                // The button hints bounce again for each new selection.
                ButtonHints.Instance.ForceButtonReBounce();

                m_selectedObj.Select();

                if (m_selectedObj is IOrderExecutor && HasBeenIssuedOrders(m_selectedObj as IOrderExecutor))
                {
                    OrdersHUD.Instance.Select(m_selectedObj as IOrderExecutor);
                }

                UnitOwner owner = GetCurrentPlayer();
                // Selection is sent to the other machines only in net games, and only by the local
                // player whose turn it is, so remote selections are not echoed back.
                if (owner != null && !owner.IsRemote && World.Instance.IsNetGame)
                {
                    World.Instance.NetGameManager.SendMachines(NetPkt_UnitSelect.CreatePacket(m_selectedObj));
                }
            }

            if (bCamFollow)
            {
                // A null or non-Actor selection is passed on as null, so the camera stops
                // following anything.
                World.Instance.Camera.SetFollowActor(m_selectedObj as Actor, CAM_FOLLOW_OFFSET, bTeleport);
            }
        }

        /// <summary>
        /// Actors spawned during play are added to m_APTdata.Actors so they are serialized with the
        /// save. The lock on m_APTdata guards the change to the list.
        /// </summary>
        public void SaveSpawnedActor(Actor a)
        {
            if (m_APTdata != null && !m_APTdata.Actors.Contains(a))
            {
                lock (m_APTdata)
                {
                    m_APTdata.Actors.Add(a);
                }
            }
        }

        public void RemoveSpawnedActor(Actor a)
        {
            if (m_APTdata != null && m_APTdata.Actors.Contains(a))
            {
                lock (m_APTdata)
                {
                    m_APTdata.Actors.Remove(a);
                }
            }
        }

        /// <summary>
        /// An actor is removed from the map, from the color managers and from the saved actor list,
        /// so it no longer appears in play or in later saves.
        /// </summary>
        public void RemoveActor(Actor a)
        {
            if (m_map != null)
            {
                m_map.Remove(a);
            }

            Unit.RemoveActorFromColorManagers(a);
            RemoveSpawnedActor(a);
        }

        public void SpawningCheckEndTurnPrompt()
        {
            // once we are done spawning we need to check for prompt the player to end their turn
            if (m_roundMode == Mode.ROUND_PLAY)
            {
                // After spawning, the check uses neither requirement, so the prompt depends only
                // on whether any orders remain.
                CheckEndTurnPrompt(false, false);
            }
        }

        public bool CheckEndTurnPrompt(bool bRequireNoActionsLeft, bool bRequireNoMoveLeft)
        {
            // No prompt appears in script-only rounds, when the script forbids battle, or while a
            // speech scroll is showing.
            if (m_roundMode == Mode.ROUND_SCRIPT_ONLY || (MapScript != null && MapScript.AllowBattle == false)
                    || ScriptCommands.SpeechScroll.IsActive)
            {
                return false;
            }

            // A tip that waits for a button press blocks the prompt, as does an open
            // save-in-progress dialog.
            TutorialTip activeTip = TutorialTipManager.Instance.GetActiveTip();
            if (activeTip != null && activeTip.RequireButtonPress && TutorialTipManager.Instance.IsTipActive())
            {
                return false;
            }

            if (World.Instance.GameManager != null
                    && World.Instance.GameManager.HasDialog(typeof (DialogSaveInProgress)))
            {
                return false;
            }

            bool bHasCompletedAction = false;
            bool bCantAct = !CanAnyUnitActOrMove();
            // The flags choose what counts as finished: with bRequireNoMoveLeft no unit can act or
            // move, with bRequireNoActionsLeft no unit can act, and otherwise no orders remain.
            if (bRequireNoMoveLeft)
            {
                bHasCompletedAction = bCantAct;
            }
            else if (bRequireNoActionsLeft)
            {
                bHasCompletedAction = !CanAnyUnitAct();
            }
            else
            {
                bHasCompletedAction = GetOrdersRemaining() == 0;
            }

            UnitOwner_Player owner = GetCurrentPlayer() as UnitOwner_Player;
            // The prompt also needs no pending unit actions and a local human player who has not
            // already asked to end the turn.
            if (bHasCompletedAction && !UnitActionManager.Instance.HasActions()
                    && owner != null && !owner.IsRemote && !owner.WantsEndTurn())
            {
                m_numEndTurnPrompts++;
                // The prompt is shown on the 1st call that qualifies and then on every 5th count.
                // For example, counts 1, 5 and 10 show the dialog, while 2 to 4 and 6 to 9 do not.
                // True is returned only when the dialog was added.
                if (m_numEndTurnPrompts == 1 || (m_numEndTurnPrompts % 5) == 0)
                {
                    World.Instance.GameManager.AddDialog(DialogEndTurn.Create(owner));
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Player AI Swapping

        // in campaign mode, the player will attempt to quit and free up an AI for his controller
        // all units belonging to that player will be made into an AI enemy
        //
        // for network mode, when a player disconnects he will be made into an AI, the game will
        // continue with the host taking control of the AI
        //
        // in hotseat mode if the player leaves the game ends
        public void ConvertUnitOwnerToPlayer(TBSPlayer player)
        {
            // The owner is matched by team color to the player's army. Only the first match is
            // replaced, by a player-controlled clone.
            if (player == null)
                return;

            for (int i = 0; i < m_players.Count; i++)
            {
                if ((int)(m_players[i].TeamColor) == player.Army)
                {
                    UnitOwner origOwner = m_players[i];
                    UnitOwner newOwner = origOwner.CloneAsPlayer(player);

                    m_players[i] = newOwner;
                    player.UnitOwner = newOwner;

                    for (int j = 0; j < m_players.Count; j++)
                    {
                        if (i != j)
                        {
                            // Every other owner's opponent and teammate lists point to the old
                            // object, so they are switched to the clone.
                            m_players[j].SwapOpponents(origOwner, newOwner);
                            m_players[j].SwapTeammates(origOwner, newOwner);
                        }
                    }

                    // update the button hint list if it is us switching from AI to Player owner
                    if (i == m_selPlayerIndex)
                    {
                        // Button hints follow the owner whose turn it is, so they are updated only
                        // when the replaced owner is the current one.
                        ButtonHints.Instance.SetUnitOwner(newOwner);
                    }

                    InfluenceMapManager.Instance.Enable();
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces the owner of the given color with an AI clone, unless it is defeated, and hands
        /// any AI owners its player was running over to the host player.
        /// </summary>
        public void ConvertUnitOwnerToAI(UnitArchetype.TeamColor army)
        {
            for (int i = 0; i < m_players.Count; i++)
            {
                if (m_players[i].TeamColor == army)
                {
                    UnitOwner origOwner = m_players[i];
                    UnitOwner newOwner = null;

                    // do not convert defeated owners into AI, it will just cause more work and end up
                    // NULLing the unit owner
                    if (!m_players[i].IsDefeated())
                    {
                        newOwner = m_players[i].CloneAsAI();
                    }

                    if (origOwner.TBSPlayer != null)
                    {
                        if (origOwner.TBSPlayer.AIUnitOwners.Count > 0)
                        {
                            // move all of the AI Owners to the Host's list
                            TBSPlayer hostPlayer = TBSPlayerList.Instance.GetHostPlayer();
                            if (hostPlayer != null)
                            {
                                // The AI owners are appended to the host's list. The loop then
                                // removes nulls, with v-- so the next entry is not skipped, and
                                // numbers each remaining one by its position. For example, a host
                                // with one AI taking two more ends with host indexes 0, 1 and 2.
                                hostPlayer.AIUnitOwners.AddRange(origOwner.TBSPlayer.AIUnitOwners);
                                for (int v = 0; v < hostPlayer.AIUnitOwners.Count; v++)
                                {
                                    UnitOwner_AI cai = hostPlayer.AIUnitOwners[v];
                                    if (cai == null)
                                    {
                                        hostPlayer.AIUnitOwners.RemoveAt(v--);
                                    }
                                    else
                                    {
                                        cai.TBSHostIndex = v;
                                        cai.NetGamer = hostPlayer.NetGamer;
                                    }
                                }
                            }
                        }

                        if (newOwner != null)
                        {
                            // The player's link to its owner is cleared only when an AI clone
                            // actually replaces it.
                            origOwner.TBSPlayer.UnitOwner = null;
                        }
                    }

                    if (newOwner != null)
                    {
                        m_players[i] = newOwner;

                        for (int j = 0; j < m_players.Count; j++)
                        {
                            if (i != j)
                            {
                                m_players[j].SwapOpponents(origOwner, newOwner);
                                m_players[j].SwapTeammates(origOwner, newOwner);
                            }
                        }

                        // update the button hint list if it is us
                        if (i == m_selPlayerIndex)
                        {
                            ButtonHints.Instance.SetUnitOwner(newOwner);
                        }
                    }

                    InfluenceMapManager.Instance.Enable();
                    break;
                }
            }
        }

        #endregion

        #region TBSPlayerList Event Handlers

        protected void OnPlayerSignInChange(object sender, GamerEventArgs e)
        {
        }

        protected void OnPlayerJoin(object sender, PlayerEventArgs e)
        {
        }

        protected void OnPlayerLeave(object sender, PlayerEventArgs e)
        {
            if (e.Player == null || e.Player.UnitOwner == null)
                return;

            // in a network game, when a player leaves we need to make him an AI if at any time
            // someone asks to moving to a new session we will convert them back
            if (!InCampaignMode && !ScreenPlayLevel.IsAsyncGame)
            {
                // Outside campaign and async games a leaving player's owner is queued for AI
                // conversion. The lock guards the list, and the Contains check keeps each owner in
                // it once.
                lock (m_mpPlayersAIConvert)
                {
                    if (!m_mpPlayersAIConvert.Contains(e.Player.UnitOwner))
                    {
                        m_mpPlayersAIConvert.Add(e.Player.UnitOwner);
                    }
                }
            }

            bool bWaiting = (m_roundMode == Mode.WAITING_FOR_NET_PLAYERS);

            // check if we have a local player (other than current) still in the game
            //  there could be a local player prompting for permission to leave
            TBSPlayer localPlayer = TBSPlayerList.Instance.GetFirstLocalPlayer();
            // If the first local player is no longer signed in to Live in a net game, the local
            // side itself has dropped, so only m_bDisconnectSelf is set.
            if (World.Instance.IsNetGame && localPlayer != null && !localPlayer.IsSignedInToLive)
            {
                //the local player (not the remote player) has been signed out 
                m_bDisconnectSelf = true;
                return;
            }

            // determine whether to show the Player Dropped or go back to the menu
            if (LoadingDisplay.Instance.IsActive)
            {
                // a load may be in progress, in which case we clean up the game after the load completes
                m_disconnectedNetPlayer = e.Player;
                return;
            }

            if (m_roundMode == Mode.WAITING_FOR_NET_PLAYERS || bWaiting)
            {
                // this is a result of a reload where the session was saved by another player
                // if a guest host, then this has ended the game
                if (!e.Player.IsGuest)
                {
                    m_disconnectedNetPlayer = e.Player;
                }
                return;
            }

            // The leave dialog is added only in a running net game for a disconnected player, and
            // only when none of the leave or transition dialogs is already open, so repeated
            // events do not stack dialogs.
            if (m_roundMode != Mode.ROUND_GAMEOVER && World.Instance.IsNetGame
                && e.Player.State == TBSPlayer.PlayerState.DISCONNECTED
                && !World.Instance.GameManager.HasDialog(typeof(DialogNetPlayerLeaveSaveGame))
                && !World.Instance.GameManager.HasDialog(typeof(DialogNetPlayerLeaveContinue))
                && !World.Instance.GameManager.HasDialog(typeof(DialogNetPlayerLeave))
                && !World.Instance.GameManager.HasDialog(typeof(DialogTransition)) )
            {
                World.Instance.GameManager.AddDialog(new DialogNetPlayerLeaveSaveGame(localPlayer, e.Player.Name));
            }
        }

        protected void OnPlayerControllerDisconnect(object sender, PlayerControllerDisconnectEventArgs e)
        {
            // The player stays in the list so that they can later control one of the AI owners.
            e.RemovePlayer = false; // don't remove the player, he will control one of the AI

            // The pause menu opens only for a playing player with an owner, when no pause menu is
            // open and no async data is being sent.
            if (e.Player != null && e.Player.State == TBSPlayer.PlayerState.PLAYING
                        && e.Player.UnitOwner != null && !World.Instance.GameManager.HasDialog(typeof(DialogPauseMenu))
                        && !IsSendingAsyncData())
            {
                World.Instance.GameManager.AddDialog(DialogPauseMenu.Create(e.Player, InCampaignMode));
            }
        }

        protected void OnLiveDisconnect(object sender, PlayerEventArgs e)
        {
            // The flag only marks the disconnect; the event itself does nothing else.
            m_bDisconnectSelf = true;
        }

        #endregion

        #region IGestureListener

        public ISelectable PickSelectable(Vector2 screenPos)
        {
            if (AngelXNA.Level.Map.Instance.CurrentPage == null)
            {
                return null;
            }

            // The screen point is converted to world space. Among selectable actors whose
            // TargetPick accepts that point, the one whose Position is nearest by squared distance
            // wins, and null is returned when none is hit.
            Vector2 clickPos = World.Instance.Camera.ScreenToWorld(screenPos);

            ISelectable closest = null;
            float closestDistSq = float.MaxValue;

            for (int i = 0; i < AngelXNA.Level.Map.Instance.CurrentPage.AllActors.Count; i++)
            {
                Actor a = AngelXNA.Level.Map.Instance.CurrentPage.AllActors[i];

                ISelectable sel = a as ISelectable;
                if (sel != null && sel.IsSelectable && ((ITargetable)sel).TargetPick(clickPos))
                {
                    float distSq = (a.Position - clickPos).LengthSquared();
                    if (closest == null ||  distSq < closestDistSq)
                    {
                        closestDistSq = distSq;
                        closest = sel;
                    }
                }
            }

            return closest;
        }

        public ITargetable PickTargetable(Vector2 screenPos)
        {
            if (AngelXNA.Level.Map.Instance.CurrentPage == null)
            {
                return null;
            }

            // Same nearest-hit search as PickSelectable, but any targetable actor counts,
            // selectable or not.
            Vector2 clickPos = World.Instance.Camera.ScreenToWorld(screenPos);

            ITargetable closest = null;
            float closestDistSq = float.MaxValue;

            for (int i = 0; i < AngelXNA.Level.Map.Instance.CurrentPage.AllActors.Count; i++)
            {
                Actor a = AngelXNA.Level.Map.Instance.CurrentPage.AllActors[i];

                ITargetable targ = a as ITargetable;
                if (targ != null && targ.TargetPick(clickPos))
                {
                    float distSq = (a.Position - clickPos).LengthSquared();
                    if (closest == null || distSq < closestDistSq)
                    {
                        closestDistSq = distSq;
                        closest = targ;
                    }
                }
            }

            return closest;
        }

        public ITargetable PickClosestValidTarget(Unit selUnit, UnitAction action, Vector2 screenPos)
        {
            if (action == null || selUnit == null)
                return null;
            // Only the action's own valid targets are considered, measured from GetPos. The null
            // check on closest makes the starting distance of 0 harmless.
            ITargetable closest = null;
            float closestDistSq = 0;

            Vector2 clickPos = World.Instance.Camera.ScreenToWorld(screenPos);

            for (int i = 0; i < action.ValidTargets.Count; i++)
            {
                ITargetable targ = action.ValidTargets[i];
                if (targ != null && targ.TargetPick(clickPos))
                {
                    float distSq = (targ.GetPos() - clickPos).LengthSquared();
                    if (closest == null || distSq < closestDistSq)
                    {
                        closest = targ;
                        closestDistSq = distSq;
                    }
                }
            }

            // if a unit is dead, check if the player intended to hit a skull instead
            Unit closestUnit = closest as Unit;
            // A dead unit that was hit is replaced by its skull when one exists, except for
            // resurrect, which needs the dead unit itself.
            if (closestUnit != null && closestUnit.IsDead() && action.ActionType != UnitAction.Types.RESURRECT)
            {
                // skulls are not on dead units for resurrection... allow to select the unit
                Skull sk = Skull.Find(closestUnit);
                if (sk != null)
                {
                    closest = sk;
                }
            }

            return closest;
        }

        public static Vector2 GetPlayerSelectStick()
        {
            ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            // The stick reads zero unless the level screen is current, enabled and not
            // input-paused, and a gamepad index for the player exists.
            if (level != null && level.Enabled && level.m_bInputPaused == false)
            {
                int gpIndex = GetPlayerGamePadIndex();
                if (gpIndex >= 0)
                {
                    return GamePad.GetState((PlayerIndex)gpIndex).ThumbSticks.Left;
                }
            }
            return Vector2.Zero;
        }

        private UnitAction.Types GetNextPrimaryAction(Unit u)
        {
            // If the current target-mode action is not among the primary actions, the search
            // starts from index 0.
            UnitAction.Types curAct = u.GetTargetModeAction();

            // find action index
            int curIndex = 0;
            for (int i = 0; i < u.PrimaryActions.Length; i++)
            {
                if (u.PrimaryActions[i].ActionType == curAct)
                {
                    curIndex = i;
                    break;
                }
            }

            // starting from the next index, look for the first valid action
            int newIndex = 0;
            // The other actions are checked in order, wrapping around. For example, with 3 actions
            // and the current one at index 1, indexes 2 and then 0 are tried. If none is valid,
            // newIndex is left on the last index tried, and with one action it stays 0.
            for (int i = 1; i < u.PrimaryActions.Length; i++)
            {
                newIndex = (curIndex + i) % u.PrimaryActions.Length;
                if (u.PrimaryActions[newIndex].IsValid(u))
                {
                    break;
                }
            }

            return u.PrimaryActions[newIndex].ActionType;
        }

        public bool UnitActionStart(Unit unit, UnitAction[] actions)
        {
            UnitAction firstAct = null;
            for (int i = 0; i < actions.Length; i++)
            {
                // Has a valid action to perform

                if (actions[i].IsValid(unit))
                {
                    // A valid action that needs no target starts at once, and this is the only
                    // case that returns true.
                    if (actions[i].TargetType == UnitAction.Targets.NONE)
                    {
                        unit.ActionStart(actions[i].ActionType);
                        return true;
                    }
                    else
                    {
                        // track first valid selection in case launching a target move doesn't return
                        // with anything
                        firstAct = actions[i];

                        if (actions[i].HasValidTargets())
                        {
                            break;
                        }
                    }
                }
            }


            // Target mode starts with the chosen action and its selected target is updated, yet
            // the method still returns false.
            if (firstAct != null)
            {
                unit.ActionTargetStart(firstAct.ActionType, true);
                unit.UpdateSelectedTarget(true);
            }

            return false;
        }
        #endregion
    }
}
