/*
 * Builds and starts the screen that plays a level. The constructor creates the round title labels,
 * three hidden emblem icons, the network wait label, the button hint strings and several pools of
 * loading tips. Start resets per-game state, subscribes to player-list events, sets up physics and
 * the scroll render layers, picks a loading background and tips, then hands work to
 * LoadingDisplay, whose DoLoad event runs BkgdLoadWork. BkgdLoadWork preloads assets once, loads
 * the map, sets each player's rice, adds the HUD actors and calls the StartGame hooks of
 * subsystems and players in order, ending with the selected player's turn start. m_bLoadError is
 * shared: once set, the load stops early. AllowInput and AllowInputWhileActing decide when the
 * local player may act.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Input;
using AngelXNA.Messaging;
using AngelXNA.UI;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using TBS.Properties;
using TBS.UI;
using TBS.UI.Util;

namespace TBS
{
    public partial class ScreenPlayLevel : Screen, IMessageListener, IGestureListener
    {
        /// <summary>
        /// Instance fields start from the CAM_SPEED, CAM_ACCEL and CAM_DECEL constants, so one
        /// screen can change them without changing the constants.
        /// </summary>
        private float m_camRegSpeed = CAM_SPEED;
        private float m_camRegAccel = CAM_ACCEL;
        private float m_camRegDecel = CAM_DECEL;

        /// <summary>
        /// Entries are reached through m_selPlayerIndex. AllowInputWhileActing checks that index
        /// against Count before it reads an entry.
        /// </summary>
        protected List<UnitOwner> m_players = new List<UnitOwner>();

        /// <summary>
        /// Used for remote players, whose controllers should be upgraded to AI controllers should they quit the game. 
        /// </summary>
        /// <remarks>
        /// We don't want to populate this if net host ends, in which case we want these players to count as having definitely lost the game when the host quits in the earlier stage.
        /// </remarks>
        protected List<UnitOwner> m_mpPlayersAIConvert = new List<UnitOwner>();

        /// <summary>
        /// Emptied on each background load, so orders never carry over from an earlier game.
        /// </summary>
        private List<IOrderExecutor> m_orders = new List<IOrderExecutor>();

        /// <summary>
        /// Capacity 10 only preallocates; the list still grows past it.
        /// </summary>
        protected List<ITargetable> m_pickTargets = new List<ITargetable>(10);

        protected List<UnitAction> m_pickActions = new List<UnitAction>(10);

        protected List<ISelectable> m_selectables = new List<ISelectable>();

        /// <summary>
        /// The constructor loop reads Capacity, so this 3 sets how many emblem icons are created.
        /// </summary>
        protected List<EmblemIcon> m_equippedEmblems = new List<EmblemIcon>(3);

        /// <summary>
        /// Has one flag per icon in m_equippedEmblems, which also holds 3.
        /// </summary>
        protected bool[] m_showEquippedEmblems = new bool[3];

        /// <summary>
        /// Boundary definition for player movement, consisting of entries for each edge of the map.
        /// </summary>
        protected List<FarseerPhysics.Dynamics.Body> m_boundaryBodies = new List<FarseerPhysics.Dynamics.Body>(4);

        /// <summary>
        /// Contains elapsed time information about the various major update and draw methods, to support profiling
        /// for bottleneck determination.
        /// </summary>
        Dictionary<string, float> m_profilingData = new Dictionary<string, float>(10);

        /// <summary>
        /// Creates only UI objects and strings. Game state is reset in Start, which runs for each
        /// play of the level.
        /// </summary>
        public ScreenPlayLevel()
        {
            #region Round display label
            m_roundNumLabel = new UILabel();
            this.m_roundNumLabel.Visible = true;
            this.m_roundNumLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
            this.m_roundNumLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_roundNumLabel.HorizontalAlignment = TextActor.Alignment.Center;
            this.m_roundNumLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Bottom;
            this.m_roundNumLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            this.m_roundNumLabel.FontName = "RoundTitle";
            this.m_roundNumLabel.ClientPosition = Vector2.Zero;
            this.m_roundNumLabel.DropShadowColor = Color.Black;
            // The earlier zero position is replaced here. This offset of -5 is multiplied by the
            // screen scale, but the player and team labels below use fixed offsets of -30 and 180.
            this.m_roundNumLabel.ClientPosition = new Vector2(0f, -5f * skullsoftheshogun.droid.MainActivity.ScreenScale);

            m_roundPlayerLabel = new UILabel();
            this.m_roundPlayerLabel.Visible = true;
            this.m_roundPlayerLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            // Font size follows resolution only when the game manager allows it. Position is still
            // adjusted either way.
            if (TBSGameManager.AllowRoundTitlePlayerFontScaling())
                this.m_roundPlayerLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_roundPlayerLabel.HorizontalAlignment = TextActor.Alignment.Center;
            this.m_roundPlayerLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
            this.m_roundPlayerLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            this.m_roundPlayerLabel.FontName = "RoundTitlePlayer";
            this.m_roundPlayerLabel.LineSpacing = 0;
            this.m_roundPlayerLabel.ClientPosition = new Vector2(0f, -30);
            this.m_roundPlayerLabel.DropShadowColor = Color.Black;

            m_roundTeamLabel = new UILabel();
            this.m_roundTeamLabel.Visible = true;
            this.m_roundTeamLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_roundTeamLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_roundTeamLabel.HorizontalAlignment = TextActor.Alignment.Center;
            this.m_roundTeamLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
            this.m_roundTeamLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            this.m_roundTeamLabel.FontName = "TargetLabel";
            this.m_roundTeamLabel.LineSpacing = 0;
            this.m_roundTeamLabel.ClientPosition = new Vector2(0f, 180);
            this.m_roundTeamLabel.DropShadowColor = Color.Black;
            #endregion
            
            #region Boss Intro
            // The list is still empty, so Count would be 0. Capacity (3) gives the number of
            // icons, with ids 0, 1 and 2.
            for (int i = 0; i < m_equippedEmblems.Capacity; ++i )
            {
                EmblemIcon emblem = new EmblemIcon((uint)i, EmblemUtility.RankType.Normal, false, false);
                // Icons start hidden and are shown later through m_showEquippedEmblems.
                emblem.SetVisible(false);
                emblem.SetScreenSize(new Vector2(250f, 250f));
                m_equippedEmblems.Add(emblem);
            }
            #endregion

            #region Net wait label
            // The text is added once here. The label is reused every time the screen waits for
            // network players.
            m_waitNetLabel = new UILabel();
            this.m_waitNetLabel.Visible = true;
            this.m_waitNetLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;

            if (TBSGameManager.AllowRoundTitlePlayerFontScaling())
                this.m_waitNetLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            this.m_waitNetLabel.HorizontalAlignment = TextActor.Alignment.Center;
            this.m_waitNetLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Bottom;
            this.m_waitNetLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            this.m_waitNetLabel.FontName = "RoundTitlePlayer";
            this.m_waitNetLabel.ClientPosition = Vector2.Zero;
            this.m_waitNetLabel.DropShadowColor = Color.Black;
            // Text comes from AllResources, so it follows the current resource culture.
            this.m_waitNetLabel.AddText(AllResources.HUD_ROUND_WAITFORPLAYERS);
            #endregion
            #region Button hints
            m_btnHintConfirm = AllResources.HUD_BTNHINT_CONFIRM;
            m_btnHintCancel = AllResources.HUD_BTNHINT_CANCEL;
            m_btnHintCancelOrder = AllResources.HUD_BTNHINT_CANCELORDER;
            m_btnHintCancelMove = AllResources.HUD_BTNHINT_CANCELMOVE;
            m_btnHintDeactivate = AllResources.HUD_BTNHINT_DEACTIVATE;
            m_btnHintSpells = AllResources.HUD_BTNHINT_SPELLS;
            m_btnHintActivate = AllResources.HUD_BTNHINT_ACTIVATE;
            m_btnHintResume = AllResources.HUD_BTNHINT_RESUME;
            m_btnHintAwaken = AllResources.HUD_BTNHINT_AWAKEN;
            m_btnHintEatSkullItemHaunt = AllResources.HUD_BTNHINT_EATSKULL_ITEM_HAUNT;
            m_btnHintEatSkullItem = AllResources.HUD_BTNHINT_EATSKULL_ITEM;
            m_btnHintItemHaunt = AllResources.HUD_BTNHINT_ITEM_HAUNT;
            m_btnHintEatSkullHaunt = AllResources.HUD_BTNHINT_EATSKULL_HAUNT;
            m_btnHintEatSkull = AllResources.HUD_BTNHINT_EATSKULL;
            m_btnHintItem = AllResources.HUD_BTNHINT_ITEM;
            m_btnHintHaunt = AllResources.HUD_BTNHINT_HAUNT;
            m_btnHintInfo = AllResources.HUD_BTNHINT_INFO;
            m_btnHintSummon = AllResources.HUD_BTNHINT_SUMMON;
            #endregion
            // The second casual-mode line is added for every language except the four two-letter
            // codes listed.
            string lang = AllResources.Culture.TwoLetterISOLanguageName;
            string tryCasual = AllResources.LOADTIP_TRYCASUAL;
            if (lang != "it" && lang != "es" && lang != "ja" && lang != "pt")
                tryCasual += "\n" + AllResources.LOADTIP_TRYCASUAL_2;            
            
            // General pool, placed first in every set that GetLoadingTips returns. Its last entry
            // is the casual tip built above.
            m_loadTips  = new string[] {
                AllResources.LOADTIP_1,
                AllResources.LOADTIP_2,
                AllResources.LOADTIP_3,
                AllResources.LOADTIP_4,
                AllResources.LOADTIP_5,
                AllResources.LOADTIP_6,
                AllResources.LOADTIP_7,
                AllResources.LOADTIP_8,
                AllResources.LOADTIP_9,
                AllResources.LOADTIP_10,
                AllResources.LOADTIP_11,
                AllResources.LOADTIP_12,
                AllResources.LOADTIP_13,
                AllResources.LOADTIP_15,
                AllResources.LOADTIP_16,
                AllResources.LOADTIP_17,
                AllResources.LOADTIP_18,
                AllResources.LOADTIP_19,
                AllResources.LOADTIP_20,
                AllResources.LOADTIP_21,
                AllResources.LOADTIP_AUTOSAVE,
                tryCasual
            };

            // The themed pools below are added or left out by GetLoadingTips, according to
            // campaign progress.
            m_loadTips_Fox = new string[3] {
                AllResources.LOADTIP_FOX_1,
                AllResources.LOADTIP_FOX_2,
                AllResources.LOADTIP_FOX_3
            };

            m_loadTips_Sal = new string[3] {
                AllResources.LOADTIP_SAL_1,
                AllResources.LOADTIP_SAL_2,
                AllResources.LOADTIP_SAL_3
            };

            m_loadTips_Crow = new string[6] {
                AllResources.LOADTIP_CROW_1,
                AllResources.LOADTIP_CROW_2,
                AllResources.LOADTIP_CROW_3,
                AllResources.LOADTIP_CROW_4,
                AllResources.LOADTIP_CROW_5,
                AllResources.LOADTIP_CROW_6,
            };

            m_loadTips_Tan = new string[4] {
                AllResources.LOADTIP_TANUKI_1,
                AllResources.LOADTIP_TANUKI_2,
                AllResources.LOADTIP_TANUKI_3,
                AllResources.LOADTIP_TANUKI_4
            };

            // Together with the humor pool, this pool comes last in every set that GetLoadingTips
            // returns.
            m_loadTips_Platform = new string[3] {
                AllResources.LOADTIP_PHONE_1,
                AllResources.LOADTIP_PHONE_2,
                AllResources.LOADTIP_PHONE_3                
            };

            m_loadTips_Humor = new string[1] {
                AllResources.LOADTIP_HUMOR_1                
            };
        }

        /// <summary>
        /// Walks the campaign entries from last to first and stops at the first unlocked one. That
        /// entry's index is divided by 4 (integer division) to get the stage. Example: if entry 9
        /// is the highest unlocked, 9 / 4 = 2, so the stage with value 2 is returned. If no entry
        /// is unlocked, or CampaignData is empty, Stage.Beach is returned.
        /// </summary>
        public static Stage GetHightestUnlockedStage()
        {
            int lvlsPerStage = 4; 
            Stage currHighestUnlockedStage = Stage.Beach, x;
            int total = TBSOptionsCampaign.Instance.CampaignData.Length;
            for (int lvl = total - 1; lvl >= 0; --lvl)
            {
                if (TBSOptionsCampaign.Instance.CampaignData[lvl].m_bUnlocked)
                {
                    x = (Stage)(lvl / lvlsPerStage);
                    currHighestUnlockedStage = x;
                    break;
                }
             }
            return currHighestUnlockedStage;
        }

        /// <summary>
        /// Outside campaign mode the stage is -1, which gives every pool. In the campaign, the fox,
        /// sal and crow pools are added as the stage rises. Stages 3 and 4 share one set. Stage 5
        /// swaps those three pools for the tanuki pool. Any stage value not listed also gets every
        /// pool.
        /// </summary>
        public string[][] GetLoadingTips()
        {
            int stage = InCampaignMode ? (int)GetHightestUnlockedStage() : -1;
            switch (stage)
            {
                case 0: return new string[][] { m_loadTips, m_loadTips_Humor, m_loadTips_Platform };
                case 1: return new string[][] { m_loadTips, m_loadTips_Fox, m_loadTips_Humor, m_loadTips_Platform };
                case 2: return new string[][] { m_loadTips, m_loadTips_Fox, m_loadTips_Sal, m_loadTips_Humor, m_loadTips_Platform };
                case 3: case 4: return new string[][] { m_loadTips, m_loadTips_Fox, m_loadTips_Sal, m_loadTips_Crow, m_loadTips_Humor, m_loadTips_Platform };
                case 5: return new string[][] { m_loadTips, m_loadTips_Tan, m_loadTips_Humor, m_loadTips_Platform };
                case -1: default: return new string[][] { m_loadTips, m_loadTips_Fox, m_loadTips_Sal, m_loadTips_Crow, m_loadTips_Tan, m_loadTips_Humor, m_loadTips_Platform };
            }
        }

        /// <summary>
        /// Blocks input while UnitActionManager still has queued actions. Otherwise it gives the
        /// same answer as AllowInputWhileActing.
        /// </summary>
        public bool AllowInput()
        {
            if (UnitActionManager.Instance.HasActions())
                return false;

            return AllowInputWhileActing();
        }

        /// <summary>
        /// True only when all of these hold: the screen is enabled, input is not paused, no dialog
        /// is open, the selected index is in range, that player is a local UnitOwner_Player, the
        /// round is in ROUND_PLAY and no script runs. The range test comes before indexing, so
        /// short-circuit evaluation keeps an index of -1 from throwing.
        /// </summary>
        public bool AllowInputWhileActing() // Can happen simultaneously with unit actions
        {
            return Enabled && !m_bInputPaused && World.Instance.GameManager.GetCurrentDialog() == null
                && m_selPlayerIndex >= 0 && m_selPlayerIndex < m_players.Count && m_players[m_selPlayerIndex] is UnitOwner_Player 
                && !m_players[m_selPlayerIndex].IsRemote && m_roundMode == Mode.ROUND_PLAY && !IsRunningScript;
        }

        public override void Start()
        {
            base.Start();

            // The flags below are reset on every Start, because the same screen object can be
            // started again for a new game.
            Unit.CollectionModeReset();
            WasNetGame = World.Instance.IsNetGame;

            SaveGameStartRoundNum = -1;
            OnlyVsAI = false;
            IsAutoSave = false;
            TouchPanEnabled = true;
            TouchZoomEnabled = true;
            this.m_bTabletDrag = false;

            // The clear takes the lock on the list itself, so any code that locks the list never
            // sees it half-cleared.
            lock (this.m_mpPlayersAIConvert)
            {
                m_mpPlayersAIConvert.Clear();
            }
            m_disconnectedNetPlayer = null;
            // Handlers are added each time Start runs.
            TBSPlayerList.Instance.OnPlayerJoin += OnPlayerJoin;
            TBSPlayerList.Instance.OnPlayerLeave += OnPlayerLeave;
            TBSPlayerList.Instance.OnPlayerControllerDisconnect += OnPlayerControllerDisconnect;
            TBSPlayerList.Instance.OnLiveDisconnect += OnLiveDisconnect;
            TBSPlayerList.Instance.OnSecondaryPlayerSignInChange += OnPlayerSignInChange;

            AutoSaveCheckpoint = true;
            IsStartingRound = false;
            MaxOrders = 5;
            DisableOrdersHUD = false;
            DisableUnitSelect = false;
            DisableMissing = false;
            PlayerScroll.Instance.ShowRice = true;
            // Leftover actions from an earlier game would make AllowInput return false, so the
            // manager is emptied first.
            UnitActionManager.Instance.Clear();

            World.Instance.SoundManager.Stop("TitleMusic");
            Physics.Init();
            // The handler is attached after Physics.Init, so it goes on the contact manager of the
            // world that is current after init.
            Physics.World.ContactManager.PreSolve += Unit.PhysicsPreSolve;

            m_curZoomLevel = 0;
            m_bWasZooming = false;
            m_bWasCamMoving = false;

            m_bIsPaused = false;
            m_bWaitingForGameOver = false;
            m_numRounds = 1;
            // -1 means no player is selected. AllowInputWhileActing returns false until a valid
            // index is set.
            m_selPlayerIndex = -1;

            World.Instance.SoundManager.Stop("TitleMusic");

            // Case n picks image n + 1; for example, 9 picks loadingbkgd_10. Case 0, and any value
            // not listed, uses the base image.
            switch (MathUtil.RandomInt(0, 15))
            {
                case 1: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_2"; break;
                case 2: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_3"; break;
                case 3: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_4"; break;
                case 4: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_5"; break;
                case 5: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_6"; break;
                case 6: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_7"; break;
                case 7: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_8"; break;
                case 8: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_9"; break;
                case 9: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_10"; break;
                case 10: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_11"; break;
                case 11: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_12"; break;
                case 12: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_13"; break;
                case 13: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_14"; break;
                case 14: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd_15"; break;
                case 0:
                default: LoadingDisplay.Instance.BackgroundImageName = "UI/loadingbkgd"; break;
            }
            // Both layers are created only if missing. Their draw orders are then set explicitly
            // and sorting is turned off, so the background layer (998) sits next to the scroll
            // layer (999) and just below it in order.
            World.Instance.MaybeCreateLayer(999, "PlayerScroll"); // Lazy creation
            World.Instance.MaybeCreateLayer(998, "PlayerScrollBkgd"); // Lazy creation
            World.Instance.SetLayerDrawOrder("PlayerScroll", 999);
            World.Instance.SetLayerSort("PlayerScroll", false);
            World.Instance.SetLayerDrawOrder("PlayerScrollBkgd", 998);
            World.Instance.SetLayerSort("PlayerScrollBkgd", false);
            TBSGameManager.SetLoadingText();
            LoadingDisplay.Instance.ClearDisplay = true;
            // Tips are chosen now, from the campaign progress as it stands at this point.
            LoadingDisplay.Instance.LoadingMessages = GetLoadingTips();
            LoadingDisplay.Instance.DoLoad += BkgdLoadWork;
            LoadingDisplay.Instance.OnLoadConfirmed += BkgdLoadConfirmed;
            // Loading starts only after both handlers are attached, so BkgdLoadWork is hooked up
            // when DoLoad fires.
            LoadingDisplay.Instance.StartLoad();
        }
        private void BkgdLoadWork(object sender, EventArgs e)
        {
            // Preloading happens once per screen object. Later Starts skip it because m_bPreLoaded
            // stays true.
            if (!m_bPreLoaded)
            {
                PreloadASEFiles();
                PreloadUIDialogs();
                m_bPreLoaded = true;
            }

            FileUtil.CreateBinarySizeOptimizedSerializer();
            Terrain.LoadContent();
            // If the map fails to load, or loads as null, m_bLoadError is set and the method
            // returns before any actor is added or any StartGame hook runs.
            if (!LoadAPTFile(MapFileName, IsSaveGame) || m_map == null)
            {
                m_bLoadError = true;
                return;
            }

            InitRenderingResources();
            
            foreach (UnitOwner player in m_players)
            {
                // A save game restores each player's stored rice, but only when their placement is
                // a valid index into PlayerRiceCounts. For example, placement 2 with 4 counts uses
                // index 2, while placement -1 falls through. Otherwise a player gets StartingRice,
                // except in a campaign map that saves progress, where rice is left as it is.
                if (IsSaveGame && player.MapPlacement >= 0 && player.MapPlacement < m_map.PlayerRiceCounts.Length)
                    player.Rice = m_map.PlayerRiceCounts[player.MapPlacement];
                else if (!InCampaignMode || !m_map.SaveProgress)
                    player.Rice = StartingRice;
            }

            {
                if (InCampaignMode)
                {
                    // Makes sure the gold skull progress exists before later code reads it.
                    if (m_map.GoldSkullProgress == null)
                        m_map.GoldSkullProgress = new ScreenWorldMap.GoldSkullProgress();
                    // On a fresh campaign start, not a checkpoint restart and not in trial mode,
                    // deletes the file named by GetSaveFileName(true, 2, 5). Nothing is deleted
                    // when that name is empty or no save device is available.
                    if (!IsRestartingCheckpoint && !Platform.Instance.IsTrialMode)
                    {
                        String gameData = ((TBSGameManager)World.Instance.GameManager).GetSaveFileName(true, 2, 5);
                        ISaveDevice device = TBSGameManager.GetSaveDevice();
                        if (!string.IsNullOrEmpty(gameData) && device != null)
                            device.Delete(World.Instance.GameManager.SavePath, gameData);
                    }
                }

                if (m_bLoadError)
                    return;

                // Each selection actor goes on the OrderFlames layer, and its proxy goes on the
                // PlayerScroll layer.
                World.Instance.Add(SelectedActor.Instance, "OrderFlames");
                World.Instance.Add(SelectedActor.Proxy, "PlayerScroll");
                World.Instance.Add(SelectedTargetActor.Instance, "OrderFlames");
                World.Instance.Add(SelectedTargetActor.Proxy, "PlayerScroll");
                World.Instance.Add(KnockbackIndicator.Instance, "OrderFlames");
                // The knockback indicator is added hidden.
                KnockbackIndicator.Instance.Visible = false;
                World.Instance.Add(OrdersHUD.Instance, "UI");
                World.Instance.Add(RoundTimer.Instance, "UI");
                World.Instance.Add(MobileButton_AIFastForward.Instance, "UI");
                World.Instance.Add(MobileButton_StoryForward.Instance, "UI");
                World.Instance.Add(MobileButton_EndTurn.Instance, "UI");
                World.Instance.Add(MobileButton_Cycle.Instance, "UI");
                World.Instance.Add(MobileButton_Order.Instance, "UI");
                World.Instance.Add(MobileButton_Attack.Instance, "UI");
                World.Instance.Add(MobileButton_Acquire.Instance, "UI");
                World.Instance.Add(MobileButton_Cancel.Instance, "UI");
                World.Instance.Add(MobileButton_PlayerInfoMenu.Instance, "UI");
                World.Instance.Add(MobileButton_PauseMenu.Instance, "UI");
                World.Instance.Add(MobileUnitDragArrow.Instance, "OrderFlames");
                // Async games get the async chat button and record when the match started. Other
                // network games get the online chat button. Local games get neither.
                if (IsAsyncGame)
                {
                    World.Instance.Add(MobileButton_AsyncChat.Instance, "UI");
                    TBSOptionsCampaign.Instance.LastAsyncMatchStart = DateTime.Now;
                }
                else if (World.Instance.IsNetGame)
                    World.Instance.Add(MobileButton_OnlineChat.Instance, "UI");
                World.Instance.Add(MobileButton_SelectionInfoBubble.Instance, "UI");
                World.Instance.Add(PlayerScroll.Instance, "PlayerScroll");
                // The scroll, hints and orders HUD start with location None.
                PlayerScroll.Instance.Location = PlayerScroll.LocationType.None;
                ButtonHints.Instance.Location = PlayerScroll.LocationType.None;
                OrdersHUD.Instance.Location = OrdersHUD.LocationType.None;
                m_orders.Clear();

                m_bStartRound = true;
                TutorialTipManager.Instance.SoundCue_MessageStart = "TutorialPopupStart";
                TutorialTipManager.Instance.SoundCue_MessageStop = "TutorialPopupStop";
                TutorialTipManager.Instance.SoundCue_ActionStart = "TutorialActionStart";
                TutorialTipManager.Instance.SoundCue_ActionStop = "TutorialActionPerform";

                UnitAction_Attack.ResetSloMoStats();
                if (m_bLoadError)
                    return;

                
                // Set before the StartGame hooks run.
                IsStartingRound = true;
                Building.StaticStartGame();
                UnitItem.DoStartGame();
                Terrain.StartGame();
                Skull.StartGame();
                WeatherManager.Instance.StartGame();
                SpriteAnimInstanceCache.StaticStartGame();

                // The play timer is added and started only in campaign mode.
                if (InCampaignMode)
                {
                    World.Instance.Add(MapPlayTimer.Instance, "UI");
                    MapPlayTimer.Instance.StartGame();
                }

                // Set up the players
                {
                    // Every player gets StartGame before the static Unit, shrine and selection
                    // hooks run.
                    for (int i = 0; i < m_players.Count; ++i)
                    {
                        UnitOwner player = m_players[i];
                        player.StartGame();
                    }

                    Unit.StaticStartGame();
                    CleansingShrine.StaticStartGame();
                    SelectedActor.Instance.StartGame();

                    if (m_bLoadError)
                        return;

                    // Needs the full player list before StartTurn. m_selPlayerIndex must be a
                    // valid index by now, because Start left it at -1 and it is used to index
                    // m_players here.
                    InfluenceMapManager.Instance.StartGame(m_players);
                    AsyncTurnLog.Instance.StartGame();
                    // The ledge kill count is restored from the map only for a campaign save game.
                    // In every other case it starts at 0.
                    m_deathByFallingCount = IsSaveGame && InCampaignMode ? m_map.SPNumLedgeKills : 0;
                    InfluenceMapManager.Instance.StartTurn(m_players[m_selPlayerIndex]);
                    m_players[m_selPlayerIndex].PreStartTurn();

                    // The overlay and film grain are static and are created only once, but
                    // GameStart runs on each load.
                    if (s_roundOverlay == null)
                        s_roundOverlay = new ScreenFader();
                    s_roundOverlay.GameStart();

                    if (s_filmGrain == null)
                        s_filmGrain = new FilmGrain();

                    if (InCampaignMode)
                    {
                        // Film grain is drawn only in campaign mode, on layer 990, which is
                        // created if missing.
                        RenderLayer layer = World.Instance.MaybeCreateLayer(990, "FilmGrain"); // Lazy creation
                        World.Instance.Add(s_filmGrain, layer.DrawOrder);
                        // The campaign options are saved only when the casual difficulty update
                        // reports a change, and never in trial mode.
                        if (!Platform.Instance.IsTrialMode)
                            if (TBSOptionsCampaign.Instance.UpdateCasualDifficultyFlags())
                                TBSOptionsCampaign.Save();
                    }
                    // The start-round sound is the last step, after players and subsystems are set
                    // up.
                    World.Instance.SoundManager.PlayInGameSound("2D_StartRound", this);
                }
            }
        }
    }
}
