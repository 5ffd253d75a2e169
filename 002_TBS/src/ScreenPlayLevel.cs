using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using AngelXNA.PlacementTool;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.AI;
using AngelXNA.Messaging;
using AngelXNA.Actors;

namespace TBS
{
    /// <summary>
    /// Screen that displays the actual game level.
    /// </summary>
    public partial class ScreenPlayLevel : Screen, IMessageListener, IGestureListener
    {
        /// <summary>
        /// Max disk space a user save the game status is 200k.
        /// </summary>
        public const long SAVEGAME_MAXDISKSPACE = 200000;
        
        #region Animation Data

        private const float ANIM_ROUND_TEXTIN = 0.25f;
        private const float ANIM_ROUND_TEXTOUT = 1.3f;
        private const float ANIM_ROUND_LENGTH = 1.875f;

        private const float ANIM_PLAYER_TURN1_TEXTIN = 0.175f;
        private const float ANIM_PLAYER_TURN1_TEXTOUT = 1.525f;
        private const float ANIM_PLAYER_TURN1_LENGTH = 3.25f;

        private const float ANIM_PLAYER_TEXTIN = 0.1167f;
        private const float ANIM_PLAYER_TEXTOUT = 1.0333f;
        private const float ANIM_PLAYER_LENGTH = 1.1667f;

        private const float ANIM_LOSE_LENGTH = 4.89f;

        private const float ANIM_WIN_LENGTH = 6.515151f;
        private const float ANIM_WIN_TEXTIN = 4.51515f;
        private const float ANIM_WIN_TEXTOUT = 6.030303f;
        private const float EMBLEM_SPACER_X = 250f;
        private const float EMBLEM_SIZE = 250f;
        private const float EMBLEM_POS_Y = 140f;

        #endregion

        #region Touch Input Data

        /// <summary>
        /// The minimum amount of time to wait prior to dragging the unit to be moved.
        /// </summary>
        protected const float TOUCHUNITMOVE_TABLET_REPOSITIONTIME_MIN = 0.07f;

        /// <summary>
        /// The max amount of time to wait prior to dragging the unit to be moved.
        /// </summary>
        protected const float TOUCHUNITMOVE_TABLET_REPOSITIONTIME_MAX = 0.6f;

        /// <summary>
        /// The distance the unit is repositioned whe the drag starts.
        /// </summary>
        protected const float TOUCHUNITMOVE_TABLET_REPOSITIONDIST = 10;

        /// <summary>
        /// The max distance is touch moves for unit movement.
        /// </summary>
        protected const float TOUCHUNITMOVE_ANALOGDISTMAX = 88f;

        #endregion

        #region All public statics must be resetted in Unload!

        //********************************************************************
        public static bool ScreenMoveEnabled;
        /// <summary>
        /// Static state outlives the screen instance, so it must be reset on unload or it leaks
        /// into the next level.
        /// </summary>
        public static Vector2 ScreenMovePosition;


        public static Vector2 DragUnitMoveStart;
        public static Vector2 DragUnitMoveHoldPos;
        public static Vector2 DragUnitMoveDir;
        public static int DragUnitMoveTouchId;
		public static bool IsInDragUnitMove;
        public const float DEFAULT_ZOOM_DIST = 35f;
        public const float DEFAULT_ZOOM_MIN_DIST = 12f;
        //********************************************************************

        #endregion

        private static bool s_bDebugArmiesAI;
        private static bool s_bDebugArmiesPlayers;

        #region Field Variables

        protected TerritoryMap m_map;

        // Game Data
        private IOrderExecutor m_lastOrdered;
        protected APTFileData m_APTdata;
        protected bool m_bLoadError;
        protected bool m_bPreLoaded;

        private TBSPlayer m_disconnectedNetPlayer;
        private bool m_bDisconnectSelf;

        // Round Data
        protected int m_numRounds;
        protected Mode m_roundMode;
        protected float m_roundModeTimer;

        protected bool m_bStartRound;

        // Player Data
        protected int m_selPlayerIndex;
        protected int m_numEndTurnPrompts;

        // Camera Data
        protected bool m_bWasCamMoving;

        // Player/Unit/Doodad Selection
        protected bool m_bMapScrollGrab;
        protected Vector2 m_mouseGrabPos;
        protected bool m_bTabletDrag;
        protected ISelectable m_selectedObj;

        //ending game over
        private static ScreenFader s_roundOverlay;

        // Post-process Filters
        private static FilmGrain s_filmGrain;

        protected float m_touchUnitMoveHoldTimer;

        // UI pointers
        protected UILabel m_waitNetLabel;

        // Transition overlays over level
        protected UILabel m_roundNumLabel;
        protected UILabel m_roundPlayerLabel;
        protected UILabel m_roundTeamLabel;

        protected int m_emblemsDisplayedCounter;

        // Misc Data
        protected bool m_bIsPaused;
        protected bool m_bInputPaused;
        protected bool m_bDebugCollision;
        protected bool m_bWaitingForGameOver;
        protected int m_deathByFallingCount;
        protected bool m_bAISpeedUp;
        protected TBSOptionsCampaign.AISpeedType m_oldAISpeed;

        public static bool LastPlayedAndWonCampaignLevel;
        #endregion

        #region Properties
        /// <summary>
        /// True when a TeamDeathMatch game is played.
        /// </summary>
        /// <returns></returns>
        public static bool IsTeamMode()
        {
            // Team mode is derived only from the static game type, so it applies to whichever
            // level is played next.
            return (Game == GameType.TeamDeathMatch);
        }

        /// <summary>
        /// Sets whether a timed turn limit is enabled for any game played.
        /// </summary>
        public static RoundTime TimeLimit { get; set; }

        /// <summary>
        /// The kind of network session real-time games are made and searched in. Local network
        /// play (SystemLink) needs no online sign-in.
        /// </summary>
        public static Microsoft.Xna.Framework.Net.NetworkSessionType SessionType { get; set; } = Microsoft.Xna.Framework.Net.NetworkSessionType.SystemLink;

        /// <summary>
        /// Sets the amount of starting rice for each player during any game played.
        /// </summary>
        public static int StartingRice { get; set; }

        /// <summary>
        /// Sets the game type to use for victory conditions (CTF or regular) for any game to play.
        /// </summary>
        public static GameType Game { get; set; }

        /// <summary>
        /// Sets the number of horde armies for any game to play.
        /// </summary>
        public static int NumArmies { get; set; }

        /// <summary>
        /// Sets whether to save game state automatically at the beginning of the next round.
        /// </summary>
        public static bool SaveCheckpoint { get; set; }

        /// <summary>
        /// Sets whether a checkpoint save game state is copied as an auto save game.
        /// </summary>
        public static bool AutoSaveCheckpoint { get; set; }

        /// <summary>
        /// If not null, a copy the save game state to this file at the beginning of the next round.
        /// </summary>
        public static string SavingFileName { get; set; }

        /// <summary>
        /// Is given save game file an autosave game?
        /// </summary>
        public static bool IsAutoSave { get; set; }

        /// <summary>
        /// Is a game saved?
        /// </summary>
        public static bool IsSaveGame { get; set; }

        /// <summary>
        /// Is a cloud save?
        /// </summary>
        public static bool TryCloudSave { get; set; }
        public static bool IsCloudSave { get; set; }

        /// <summary>
        /// Set true while saving the game.
        /// </summary>
        public static bool IsSaving { get; set; }

        /// <summary>
        /// True while starting a round, but before starting the user turn.
        /// </summary>
        public static bool IsStartingRound { get; set; }

        /// <summary>
        /// True while a the map is loading, but before the AP file is is not yet loaded.
        /// </summary>
        public static bool IsLoadingMap { get; set; }

        /// <summary>
        /// True while restarting the map.
        /// </summary>
        public static bool IsRestartingMap { get; set; }

        /// <summary>
        /// True while restarting at the last checkpoint.
        /// </summary>
        public static bool IsRestartingCheckpoint { get; set; }

        /// <summary>
        /// True while AI is in play.
        /// </summary>
        public static bool HasAI { get; set; }

        /// <summary>
        /// True while AI is the only player in play.
        /// </summary>
        public static bool OnlyVsAI { get; set; }

        /// <summary>
        /// True while playing asynchronous multiplayer?
        /// </summary>
        public static bool IsAsyncGame { get; set; }

        /// <summary>
        /// True if any net play game is running / was running.
        /// </summary>
        public static bool WasNetGame { get; set; }

        /// <summary>
        /// The round num viewed DURING last async step
        /// </summary>
        public static int SaveGameStartRoundNum { get; set; }

        public static string MapFileName
        {
            get
            {
                return s_APTFileName;
            }
            set
            {
                // Assigning a map file marks the session as a fresh map, not a save game. Set
                // IsSaveGame and TryCloudSave after this when loading a save.
                s_APTFileName = value;
                IsSaveGame = false;
                TryCloudSave = false;
            }
        }

        public static MapScript MapScript { get; set; }

        /// <summary>
        /// If true, this script has issued a high-priority units need-orders flag.
        /// </summary>
        public static bool AllowScriptOrder { get; set; }

        /// <summary>
        /// Disables frusturm-wide selecting of units when ordering.
        /// </summary>
        public static bool DisableUnitSelect { get; set; }

        /// <summary>
        /// Disables missing functions of different hud elements when something is missing from a tut level
        /// </summary>
        public static bool DisableMissing { get; set; }

        public static bool InCampaignMode { get; set; }

        /// <summary>
        /// True if executing a game script of any kind.
        /// </summary>
        public static bool IsRunningGameScript
        {
            get
            {
                // A script-only round counts as scripting. So does a map script that forbids
                // battle.
                return (ScreenPlayLevel.RoundMode() == Mode.ROUND_SCRIPT_ONLY || (ScreenPlayLevel.MapScript != null && !ScreenPlayLevel.MapScript.AllowBattle));
            }
        }

        /// <summary>
        /// True if executing an async game play back script
        /// </summary>
        public static bool IsRunningAsyncScript
        {
            get { return AsyncTurnLog.Instance.IsPlaying; }
        }

        /// <summary>
        /// True if at all scripting in any form is occuring.
        /// </summary>
        public static bool IsRunningScript
        {
            get {
                // This is IsRunningGameScript combined with async turn playback.
                return (ScreenPlayLevel.RoundMode() == Mode.ROUND_SCRIPT_ONLY || (ScreenPlayLevel.MapScript != null && !ScreenPlayLevel.MapScript.AllowBattle)
                        || AsyncTurnLog.Instance.IsPlaying);
            }
        }
        
        /// <summary>
        /// True if executing a script command to easy fade out to turn off the script.
        /// </summary>
        public static bool IsStoppingScript
        {
            get;
            set;
        }

        /// <summary>
        /// Set true while in Beauty Mode.
        /// </summary>
        public static bool BeautyMode { get; set; }

        /// <summary>
        /// Disables drawing of the orders HUD when set true.
        /// </summary>
        public static bool DisableOrdersHUD { get; set; }

        public List<UnitOwner> Players
        {
            get { return m_players; }
        }

        public static bool GameOverAnim
        {
            get
            {
                if (s_roundOverlay == null)
                {
                    return false;
                }
                // This is true only while the round overlay is playing a win or lose sequence. It
                // is false before the overlay exists.
                return s_roundOverlay.IsGameLose || s_roundOverlay.IsGameWin;
            }
        }

        public bool IsShiftKeyDown
        {
            get
            {
                return InputManager.Instance.IsKeyDown(Keys.LeftShift) || InputManager.Instance.IsKeyDown(Keys.RightShift);
            }
        }

        public bool IsCtrlKeyDown
        {
            get
            {
                return InputManager.Instance.IsKeyDown(Keys.LeftControl) || InputManager.Instance.IsKeyDown(Keys.RightControl);
            }
        }

        public bool WasCamMoving
        {
            get { return m_bWasCamMoving; }
        }

        public bool WasCamZooming
        {
            get { return m_bWasZooming; }
        }

        public int RoundNum
        {
            get { return m_numRounds; }
        }

        public IOrderExecutor LastOrdered
        {
            get { return m_lastOrdered; }
        }

        public static NavigationGrid NavGraph { get; set; }
        public static NavigationQuadTree NavQuadTree { get; set; }

        public bool CanCycle
        {
            get { return m_canCycle; }
        }

        public bool CanOrder
        {
            get { return m_canOrder; }
        }

        public bool CanCancelMove
        {
            get { return m_canCancelMove; }
        }

        public bool CanCancelOrder
        {
            get { return m_canCancelOrder; }
        }

        public bool CanActivate
        {
            get { return m_canActivate; }
        }

        public bool CanDeactivate
        {
            get { return m_canDeactivate; }
        }

        public bool CanAttack
        {
            get { return m_canAttack; }
        }

        public bool CanSpell
        {
            get { return m_canSpell; }
        }

        public bool CanPickUpSkull
        {
            get { return m_canPickUpSkull; }
        }

        public bool CanPickUpItem
        {
            get { return m_canPickUpItem; }
        }

        public bool CanHaunt
        {
            get { return m_canHaunt; }
        }

        public bool CanSummon
        {
            get { return m_canSummon; }
        }

        public bool CanInfo
        {
            get { return m_canInfo; }
        }

        public bool IsTargetingNoTargets
        {
            get {
                Unit unit = GetSelectedUnit();
                // Returns true when the selected unit is choosing a target but has no target yet.
                return unit != null && unit.GetMode() == Unit.Modes.TARGET_SELECT && unit.GetRawTarget() == null;
            }
        }
#endregion

        #region Issue Order Methods

        /// <summary>
        /// Issue an order to a IOrderExecutor.  Can only be an order if the owner is the current player.
        /// </summary>
        /// <param name="u"></param>
        public static void IssueOrders(IOrderExecutor u)
        {
            // Outside a running game manager, or when another screen is current, the order is
            // dropped silently.
            if (World.Instance.GameManager == null)
            {
                return;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null)
            {
                return;
            }
            // Executors that accept multiple orders are added again on each issue, so m_orders can
            // hold duplicates. Those duplicates use up OrdersPerTurn and are counted again in the
            // AP sums.
            if (u.AcceptsMultipleOrders || !playScreen.m_orders.Contains(u))
            {
                OrdersHUD.Instance.IssueOrders(u);
                playScreen.m_orders.Add(u);
                u.OnOrderIssue();
            }
        }

        public static void CancelOrders(IOrderExecutor u)
        {
            if (World.Instance.GameManager == null)
            {
                return;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null)
            {
                return;
            }

            // Cancelling removes only one entry, so an executor issued orders more than once stays
            // listed for its remaining entries.
            if (playScreen.m_orders.Contains(u))
            {
                OrdersHUD.Instance.CancelOrders(u);
                playScreen.m_orders.Remove(u);
                u.OnOrderCancel();
            }
        }

        /// <summary>
        /// Checks if an IOrderExecutor can be issued orders.
        /// </summary>
        /// <param name="u"></param>
        /// <returns>True if this IOrderExecutor has not been issued orders and the executer is owned by the current player.</returns>
        public static bool CanBeIssuedOrders(IOrderExecutor u)
        {
            // Null and non-orderable executors are rejected before anything else, even when script
            // orders are allowed.
            if (World.Instance.GameManager == null || u == null || !u.IsOrderable)
            {
                return false;
            }

            // A script order flag skips the ownership and order-count checks entirely. It still
            // honours the IsOrderable check above.
            if (AllowScriptOrder)
            {
                return true;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null || playScreen.GetCurrentPlayer() == null || playScreen.GetCurrentPlayer() != u.GetOwner())
            {
                return false;
            }

            if (playScreen.m_orders.Contains(u))
            {
                Unit unit = u as Unit;
                // An executor that already holds an order can take another only while it has
                // actions or movement left. Non-unit executors always pass this check. This path
                // does not consume a fresh order slot.
                return unit == null || (unit.ActionCount < unit.ActionsPerRound || unit.MoveLeft > 0);
            }

            // A new executor needs a free order slot, so it is rejected once the player has issued
            // OrdersPerTurn orders.
            return playScreen.m_orders.Count < playScreen.GetCurrentPlayer().OrdersPerTurn;
        }

        /// <summary>
        /// Checks if an IOrderExecutor has already been issued orders.  Only returns true if
        /// the executor belongs to the current player.
        /// </summary>
        /// <param name="u"></param>
        /// <returns>True if the IOrderExecutor has orders.</returns>
        public static bool HasBeenIssuedOrders(IOrderExecutor u)
        {
            if (World.Instance.GameManager == null || u == null || !u.IsOrderable)
            {
                return false;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            // Executors owned by other players always report no orders, even when they are in the
            // list.
            if (playScreen == null || playScreen.GetCurrentPlayer() == null || playScreen.GetCurrentPlayer() != u.GetOwner())
            {
                return false;
            }

            return playScreen.m_orders.Contains(u);
        }

        public static bool IsLastOrdered(IOrderExecutor u)
        {
            // Unlike its siblings, this method does not check GameManager for null, and it
            // dereferences u before any null test.
            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null || playScreen.GetCurrentPlayer() == null || playScreen.GetCurrentPlayer() != u.GetOwner())
            {
                return false;
            }
            return playScreen.m_lastOrdered == u;
        }

        public static void SetLastOrdered(IOrderExecutor u)
        {
            // There is no GameManager null check here either, so this must run only while a game
            // manager exists.
            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;

            // A null argument always clears the last ordered executor. A non-null one is stored
            // only if the current player owns it.
            if (playScreen != null && (u == null || (playScreen.GetCurrentPlayer() != null && playScreen.GetCurrentPlayer() == u.GetOwner())))
            {
                if (u != null)
                {
                    Unit prevUnit = playScreen.m_lastOrdered as Unit;
                    if (prevUnit != null && prevUnit != u)
                    {
                        // Once another unit is ordered, the previous one loses its logical ability
                        // to cancel its order, so only the most recent order stays cancellable.
                        prevUnit.CanCancelOrderLogical = false;
                    }
                }
                playScreen.m_lastOrdered = u;
            }
        }

        /// <summary>
        /// Check if map cursor can select the last selected actor.  This comes into play when cancelling out of a targeting selected Unit.
        /// </summary>
        /// <returns></returns>
        public static bool CanSelect()
        {
            // There is no GameManager null check here either, so this must run only while a game
            // manager exists.
            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;

            if (playScreen == null)
            {
                return false;
            }

            //Hybrid unit handling
            Actor act = playScreen.GetSelectedActor();
            // An executor that is still carrying out an order locks the cursor on it. A unit
            // choosing a target does the same.
            if (act is IOrderExecutor && ((IOrderExecutor)act).IsExecutingOrder)
            {
                return false;
            }
            
            Unit unit = act as Unit;
            if (unit != null && unit.GetMode() == Unit.Modes.TARGET_SELECT)
            {
                return false;
            }

            bool bRoundInPlay;
            bRoundInPlay = (RoundMode() == Mode.ROUND_PLAY);
            // Selection needs the round in play, and also needs any scenario camera to be free of
            // a centre actor it is tracking.
            return bRoundInPlay
                 && (!(World.Instance.Camera is ScenarioCamera) || ((ScenarioCamera)World.Instance.Camera).CenterActor == null);
        }

        /// <summary>
        /// Returns the number of orders that the player can still issue, or -1 if not in a proper game state.
        /// </summary>
        /// <returns></returns>
        public static int GetOrdersRemaining()
        {
            if (World.Instance.GameManager == null)
            {
                return -1;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null || playScreen.GetCurrentPlayer() == null)
            {
                return -1;
            }
            // Returns -1 when there is no game manager, screen or current player. Callers must
            // treat -1 as "not in play", not as zero orders.
            return playScreen.OrdersRemaining;
        }
        public int OrdersRemaining
        {
            get
            {
                // This can go negative if duplicate orders from multi-order executors push
                // m_orders past OrdersPerTurn. It assumes a current player exists.
                return GetCurrentPlayer().OrdersPerTurn - m_orders.Count;
            }
        }

        /// <summary>
        /// Returns the number of AP (actions and orders) that the player can still use, or -1 if not in a proper game state.
        /// </summary>
        /// <returns></returns>
        public static int GetAPRemaining()
        {
            if (World.Instance.GameManager == null)
            {
                return -1;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null || playScreen.GetCurrentPlayer() == null)
            {
                return -1;
            }

            // Unissued orders count as AP first, then each ordered unit adds its unused actions.
            // Example: OrdersPerTurn 4, two units ordered with ActionsPerRound 2 and ActionCount 1
            // and 2, gives (4 - 2) + 1 + 0 = 3.
            int apLeft = playScreen.GetCurrentPlayer().OrdersPerTurn - playScreen.m_orders.Count;
            for (int i = 0; i < playScreen.m_orders.Count; i++)
            {
                Unit unit = playScreen.m_orders[i] as Unit;
                if (unit != null)
                {
                    // Math.Max keeps a unit whose ActionCount has passed ActionsPerRound from
                    // lowering the total below the unissued orders.
                    apLeft += Math.Max(0, unit.ActionsPerRound - unit.ActionCount);
                }
            }

            return apLeft;
        }

        /// <summary>
        /// Returns the number of bonus AP (actions in excess of units' one free action) that the player can still use, or -1 if not in a proper game state.
        /// </summary>
        /// <returns></returns>
        public static int GetBonusAPRemaining()
        {
            if (World.Instance.GameManager == null)
            {
                return -1;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null || playScreen.GetCurrentPlayer() == null)
            {
                return -1;
            }

            int bonusApLeft = 0;
            for (int i = 0; i < playScreen.m_orders.Count; i++)
            {
                Unit unit = playScreen.m_orders[i] as Unit;
                // Only units with more than one action per round can add bonus AP. Non-unit
                // executors in the order list add nothing.
                if (unit != null && unit.ActionsPerRound > 1)
                {
                    // Counts every unused action above the first free one. Example: ActionsPerRound
                    // 3, ActionCount 0 or 1 gives 3 - 1 = 2; with ActionCount 2 it gives 3 - 2 = 1,
                    // because Math.Max always counts the free action as taken.
                    bonusApLeft += Math.Max(0, unit.ActionsPerRound - Math.Max(1, unit.ActionCount));
                }
            }

            return bonusApLeft;
        }

        /// <summary>
        /// Returns the number of actions that the player has already used, or -1 if not in a proper game state.
        /// </summary>
        /// <returns></returns>
        public static int GetActionsUsed()
        {
            if (World.Instance.GameManager == null)
            {
                return -1;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null || playScreen.GetCurrentPlayer() == null)
            {
                return -1;
            }

            int actionsUsed = 0;
            for (int i = 0; i < playScreen.m_orders.Count; i++)
            {
                Unit unit = playScreen.m_orders[i] as Unit;
                if (unit != null)
                {
                    actionsUsed += unit.ActionCount;
                }
            }

            return actionsUsed;
        }

        public static bool IgnoreLeftStickDirection()
        {
            if (World.Instance.GameManager == null)
            {
                return false;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            // Stick direction is ignored whenever the screen cannot take player input: when it is
            // disabled or input is paused, when there is no player or the player is AI, or when
            // the round is outside ROUND_PLAY.
            if (playScreen == null || !playScreen.Enabled || playScreen.m_bInputPaused || playScreen.GetCurrentPlayer() == null ||
                    playScreen.GetCurrentPlayer() is UnitOwner_AI || playScreen.m_roundMode != Mode.ROUND_PLAY)
            {
                return true;
            }
            // Returns whether unit selection is disabled.
            return DisableUnitSelect;
        }

        /// <summary>
        /// Return true if the current player has orders left to give or an ordered unit that can still act.
        /// </summary>
        /// <returns></returns>
        public static bool CanAnyUnitAct()
        {
            if (World.Instance.GameManager == null)
            {
                return false;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null || playScreen.GetCurrentPlayer() == null)
            {
                return false;
            }

            UnitOwner owner = playScreen.GetCurrentPlayer();
            // A free order slot means a fresh unit can still be ordered, so this returns true
            // without checking units.
            if (playScreen.m_orders.Count < owner.OrdersPerTurn)
            {
                return true;
            }

            bool hasActUnit = false;
            for (int i = 0; i < playScreen.m_orders.Count; i++)
            {
                Unit unit = playScreen.m_orders[i] as Unit;
                // Only action points count here. A unit with movement left but no actions does not
                // count, unlike CanAnyUnitActOrMove.
                if (unit != null && unit.ActionCount < unit.ActionsPerRound)
                {
                    hasActUnit = true;
                    break;
                }
            }

            return hasActUnit;
        }

        /// <summary>
        /// Return true if player still has an orderable unit owner that still can act or still can move.
        /// </summary>
        /// <returns></returns>
        public static bool CanAnyUnitActOrMove()
        {
            if (World.Instance.GameManager == null)
            {
                return false;
            }

            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null || playScreen.GetCurrentPlayer() == null)
            {
                return false;
            }

            UnitOwner owner = playScreen.GetCurrentPlayer();
            // A free order slot means a fresh unit can still be ordered, so this returns true
            // without checking units.
            if (playScreen.m_orders.Count < owner.OrdersPerTurn)
            {
                return true;
            }

            bool hasActUnit = false;
            for (int i = 0; i < playScreen.m_orders.Count; i++)
            {
                Unit unit = playScreen.m_orders[i] as Unit;
                // Movement left is enough here even when all of the unit's actions are spent.
                if (unit != null && (unit.ActionCount < unit.ActionsPerRound || unit.MoveLeft > 0))
                {
                    hasActUnit = true;
                    break;
                }
            }
            return hasActUnit;
        }

        #endregion

        // Override pause setting while net playing to ensure pause is disabled.
        /// <summary>
        /// Property disables pause while net playing.
        /// </summary>
        public bool DisablePause
        {
            get
            {
                return World.Instance.IsNetGame;
            }
        }
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // During net play the screen can never be disabled, so a false assignment is
                // turned into true and any drag state is kept.
                if (DisablePause && value == false)
                {
                    base.Enabled = true;
                }
                else
                {
                    base.Enabled = value;

                    if (value == false)
                    {
                        // Disabling the screen ends any unit drag and screen move, so they do not
                        // resume with stale state when the screen is enabled again.
                        IsInDragUnitMove = false;
                        ScreenMoveEnabled = false;
                    }
                }
            }
        }

        static TextActor s_timerTextActor;

        // hint texts
        private string m_btnHintConfirm;
        private string m_btnHintCancel;
        private string m_btnHintCancelOrder;
        private string m_btnHintCancelMove;
        private string m_btnHintDeactivate;
        private string m_btnHintSpells;
        private string m_btnHintActivate;
        private string m_btnHintResume;
        private string m_btnHintAwaken;
        private string m_btnHintEatSkullItemHaunt;
        private string m_btnHintEatSkullItem;
        private string m_btnHintItemHaunt;
        private string m_btnHintEatSkullHaunt;
        private string m_btnHintEatSkull;
        private string m_btnHintItem;
        private string m_btnHintHaunt;
        private string m_btnHintInfo;
        private string m_btnHintSummon;

        // loading tips
        private string[] m_loadTips;
        private string[] m_loadTips_Fox;
        private string[] m_loadTips_Sal;
        private string[] m_loadTips_Crow;
        private string[] m_loadTips_Tan;
        private string[] m_loadTips_Platform;
        private string[] m_loadTips_Humor;

        // hint states
        protected bool m_canCycle;
        protected bool m_canOrder;
        protected bool m_canCancelMove;
        protected bool m_canCancelOrder;
        protected bool m_canActivate;
        protected bool m_canDeactivate;
        protected bool m_canAttack;
        protected bool m_canSpell;
        protected bool m_canPickUpSkull;
        protected bool m_canPickUpItem;
        protected bool m_canHaunt;
        protected bool m_canSummon;
        protected bool m_canInfo;
    }
}
