/*
 * Runs the single-player campaign world map. It reads an overworld level file and fills two
 * parallel static lists, one of markers and one of level entries, giving each marker three
 * gold-skull objectives. A general icon walks between unlocked markers as the player picks one.
 * Start either runs a load through the loading display on the first visit or goes straight to
 * BkgdLoadCompleted, which adds the map actors and UI to the world, restores marker states from
 * saved campaign data, binds input and places the camera. Mouse, touch, gamepad and keyboard
 * handlers all lead to SelectMarker, StartLevel, Stats or a move back to the single-player select
 * screen. After a level is won, the static UnlockNext records best results, checks each objective
 * through GoldSkullUnlocked against the counters in the nested GoldSkullProgress, awards
 * achievements and saves.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Console;
using AngelXNA.UI;
using AngelXNA.Util;
using AngelXNA.Input;
using AngelXNA.Net;
using skullsoftheshogun.droid;
using AngelXNA.PlacementTool;
using AngelXNA.Level;

namespace TBS
{
    /// <summary>
    /// Most of the screen's state is static, so static helpers called from level code can use it;
    /// those helpers reach the live instance through GetScreen with the name WorldMap.
    /// </summary>
    public class ScreenWorldMap : AngelXNA.UI.Screen
    {
        /// <summary>
        /// Returns true, so every island branch in this class is taken: the four island markers are
        /// registered, the icon jumps across the 19/20 boundary, and reaching index 20 can request
        /// a camera transition.
        /// </summary>
        private static bool HasExpansionIsland() { return true; }
        
        
        /// <summary>
        /// Markers in campaign order, filled by LoadMapData. Index i here matches index i in
        /// s_mapList and in the saved campaign data array, and every index check in the class
        /// relies on that alignment. InitMarkers locks on this list while it rewrites states.
        /// </summary>
        private static List<WorldMapMarker> s_markers = new List<WorldMapMarker>();
        /// <summary>
        /// A GameTime with zero elapsed time, passed to the camera so it applies new position and
        /// zoom settings without advancing by any real frame time.
        /// </summary>
        private static GameTime s_zeroTime = new GameTime();

        /// <summary>
        /// Base rate for right-stick panning. UpdatePlayerZoom divides it by 1 + 5 × zoom level, so
        /// at zoom level 1 a full stick gives 50 / 6 ≈ 8.3 units per second.
        /// </summary>
        public const float CAM_SPEED = 50;
        
        private const float MAPSCROLL_MULT = 0.75f;
        /// <summary>
        /// Zoom level set whenever the player picks a marker, so each player selection replaces any
        /// zoom set by wheel, triggers or keys.
        /// </summary>
        private const float CAM_ZOOM_LEVEL = 0.9221f;

        /// <summary>
        /// Cleared by CreateLocalSession each time the map finishes loading.
        /// </summary>
        public static bool LeaderboardPostError = false;

        private TBSFEMenuButton m_startLabel;
        private TBSFEMenuButton m_backLabel;
        private TBSFEMenuButton m_statsLabel;
        private MapInfoWindow m_mapInfo;
        
        private ExpansionProgressLabel m_progressLabel;
        private UnitIcon m_unitIcon;
        private SpriteActor m_unitPoof;
        private CampaignInfoWindow m_campaignInfo;

        /// <summary>
        /// Set by Stop and cleared by Start; MouseMotionEvent changes no cursor while it is set.
        /// </summary>
        private bool m_bExiting;
        /// <summary>
        /// Selected marker index, valid for s_markers, s_mapList and the campaign data alike. It
        /// survives between visits, and CurrentMapIndex and UnlockNext read it to know which level
        /// was just played.
        /// </summary>
        private int m_curMarkerIndex;
        /// <summary>
        /// Edge latch for directional input: one marker step per press, released only when no
        /// direction is held.
        /// </summary>
        private bool m_bWasSelecting;
        /// <summary>
        /// Deserialized overworld level. Its actors supply markers, cameras and cloud sprites by
        /// name, and they are added to the world in BkgdLoadCompleted and removed in Stop.
        /// </summary>
        private APTFileData m_mapFileData;

        /// <summary>
        /// Camera that was live before this screen started; Stop reinstalls it.
        /// </summary>
        private Camera m_oldCam;
        /// <summary>
        /// Camera installed as the live world camera after setup or after a transition. The season
        /// cameras supply zoom ranges and act as transition endpoints.
        /// </summary>
        private ScenarioCamera m_bigCam;
        private ScenarioCamera m_beachCam;
        private ScenarioCamera m_springCam;
        private ScenarioCamera m_summerCam;
        private ScenarioCamera m_fallCam;

        /// <summary>
        /// Season camera chosen by the last UpdateCamera; its ZoomMaxDist sets the zoom level the
        /// big camera starts at.
        /// </summary>
        private Camera m_newCam;

        private SpriteActor m_springClouds;
        private SpriteActor m_summerClouds;
        private SpriteActor m_fallClouds;
        private SpriteActor m_winterClouds;
        private SpriteActor m_winterClouds2;
        private SpriteActor m_islandClouds;
        
        /// <summary>
        /// Cloud sprite of the newest unlocked region. It plays its parting animation during a
        /// transition, or is hidden when no transition runs.
        /// </summary>
        private SpriteActor m_clouds;

        /// <summary>
        /// Set by UnlockNext when a win opens the first level of a new region. The next
        /// BkgdLoadCompleted runs a three-second camera transition and clears it.
        /// </summary>
        private bool m_bTransitionCam;

        /// <summary>
        /// True from a left press on empty map until the next mouse up; while it holds,
        /// MouseMotionEvent keeps the grab cursor.
        /// </summary>
        protected bool m_bMapScrollGrab;
        protected Vector2 m_mouseGrabPos;
        /// <summary>
        /// Press position. MouseUpEvent compares the release point with it for exact equality, so
        /// only a click without any pointer movement counts as a tap for nearest-marker selection.
        /// </summary>
        protected Vector2 m_mouseDragStartPos;

        /// <summary>
        /// Trial flag from the last check. Update compares it with the platform's current flag when
        /// the overlay closes, to notice trial mode ending.
        /// </summary>
        bool m_bTrialMode;
        /// <summary>
        /// Platform overlay visibility on the previous frame. Update acts on the frame it changes
        /// from visible to hidden.
        /// </summary>
        bool m_bGuideWasVisible;

        /// <summary>
        /// One campaign level: the path handed to the map loader, the title shown in the info
        /// window, and the script object that SetMapScript returns.
        /// </summary>
        public struct MapData
        {
            public string       m_name;
            public string       m_desc;
            public MapScript   m_script;
            
            public MapData(string name, string desc, MapScript script)
            {
                m_name = name;
                m_desc = desc;
                m_script = script;
            }
        }

        /// <summary>
        /// Level entries in the same order as s_markers. LoadMapData rebuilds it, but only once per
        /// process because of s_bMapDataLoaded.
        /// </summary>
        protected static List<MapData> s_mapList;
        /// <summary>
        /// Number of non-INVALID objectives across all markers, as text. It is shown after the
        /// slash in the campaign skull tally.
        /// </summary>
        protected static string s_totalSkullStr;


        /// <summary>
        /// Id of the touch that went down on the start button, or -1. TouchUpEvent fires the button
        /// only when that same touch lifts inside it; the back and stats ids work the same way.
        /// </summary>
        private int m_startTouchId = -1;
        private int m_backTouchId = -1;
        private int m_statsTouchId = -1;

        /// <summary>
        /// Besides the screen itself, toggles every marker and every cloud sprite, because these
        /// live in the world outside the screen's own widgets. Entries that are still null before
        /// loading are skipped.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }

            set
            {
                base.Enabled = value;

                if (s_markers != null)
                {
                    for (int i = 0; i < s_markers.Count; ++i)
                    {
                        if (s_markers[i] != null)
                        {
                            s_markers[i].Enabled = value;
                        }
                    }
                }

                if (m_islandClouds != null)
                {
                    m_islandClouds.Enabled = value;
                }

                if (m_winterClouds != null)
                {
                    m_winterClouds.Enabled = value;
                }

                if (m_winterClouds2 != null)
                {
                    m_winterClouds2.Enabled = value;
                }

                if (m_fallClouds != null)
                {
                    m_fallClouds.Enabled = value;
                }

                if (m_summerClouds != null)
                {
                    m_summerClouds.Enabled = value;
                }

                if (m_springClouds != null)
                {
                    m_springClouds.Enabled = value;
                }
            }
        }

        public ScreenWorldMap() : base()
        {
        }

        /// <summary>
        /// Same value as CurrentMapIndex, but read from this instance instead of through the screen
        /// lookup.
        /// </summary>
        public int LastSelectedMapIndex()
        {
            return this.m_curMarkerIndex;
        }

        /// <summary>
        /// Sets each marker's state from saved campaign data. With bSetCurMarker true it also moves
        /// the selection to the highest unlocked index, snaps the icon there and tints it for that
        /// range; with false only the states change.
        /// </summary>
        public void InitMarkers(bool bSetCurMarker)
        {
            if (ScreenWorldMap.s_markers == null)
                return;

            // Holds the shared marker list while states are rewritten.
            lock (ScreenWorldMap.s_markers)
            {
                // The list has one entry or none until LoadMapData has filled it, so there is
                // nothing to set yet.
                if (ScreenWorldMap.s_markers.Count <= 1)
                    return;

                // Trial state and overlay visibility are refreshed here, so Update's later
                // comparison starts from this pass.
                m_bTrialMode = World.Instance.GameManager.IsGamerServiceInitialized && Platform.Instance.IsTrialMode;
                m_bGuideWasVisible = Platform.Instance.IsVisible;

                // Indices below this count as unlocked whatever the save says, so marker 0 can
                // always be selected.
                int FirstUnlockedMap = 1;
                // The marker named MarkerSpringMPDemo is set hidden and Secret on every pass.
                WorldMapMarker m = FindMapActor("MarkerSpringMPDemo") as WorldMapMarker;
                m.State = WorldMapMarker.StateType.Secret;
                m.Visible = false;

                // Start from 0, so a save with nothing unlocked still selects the first marker.
                if ( bSetCurMarker)
                    this.m_curMarkerIndex = 0;
                // Highest index whose saved flag is set. Only that marker can get false as the
                // third SetState argument below.
                int maxMap = GetHighestUnlockedMap();
                // Stops at the shorter of the saved data and the marker list; markers past that
                // bound keep the state they already had.
                for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length && i < ScreenWorldMap.s_markers.Count; ++i)
                {
                    if (i < FirstUnlockedMap || TBSOptionsCampaign.Instance.CampaignData[i].m_bUnlocked)
                    {
                        if (bSetCurMarker)
                        {
                            // The loop runs upward, so the last unlocked index wins. With 0 to 5
                            // unlocked, the selection lands on 5.
                            if (TBSOptionsCampaign.Instance.CampaignData[i].m_bUnlocked)
                                this.m_curMarkerIndex = i;
                        }

                        // True only for the newest unlocked marker while it lacks a completed
                        // result on normal or on casual; a negative best-rounds value means no
                        // result. Winning it on normal only still leaves this true, because casual
                        // is still negative. SetState then receives false as its third argument,
                        // while every other unlocked marker receives true.
                        bool UnlockAfterPause = ((TBSOptionsCampaign.Instance.CampaignData[i].m_bestRounds < 0 || 
                            TBSOptionsCampaign.Instance.CampaignData[i].m_bestRoundsCasual < 0) && maxMap== i);
                        ScreenWorldMap.s_markers[i].SetState(WorldMapMarker.StateType.Unlocked, bSetCurMarker, !UnlockAfterPause);
                    }
                    else
                    {
                        // Locked markers always receive true and false as the two flags, whatever
                        // bSetCurMarker is.
                        ScreenWorldMap.s_markers[i].SetState(WorldMapMarker.StateType.Locked, true, false);
                    }
                }

                if (bSetCurMarker)
                {
                    // Goes through the snap path of SelectMarker, which puts the icon on the
                    // marker and resets its facing.
                    this.SelectMarker(m_curMarkerIndex, false);
                    if (m_unitIcon != null)
                    {
                        // Index 20 and above is the island set. There the icon is tinted with the
                        // P1ShogunYoko archetype instead of P1General.
                        if ( m_curMarkerIndex >= 20)
                            UnitArchetypes.P1ShogunYoko.TintUnit(m_unitIcon.SpriteObject, UnitArchetype.TeamColor.Red);
                        else
                            UnitArchetypes.P1General.TintUnit(m_unitIcon.SpriteObject, UnitArchetype.TeamColor.Red);
                    }
                }
            }
        }

        /// <summary>
        /// Map sprite that walks toward GoalMarker one neighbouring index at a time. It chooses
        /// walk or idle animations and turns to face its direction of travel.
        /// </summary>
        public class UnitIcon : SpriteActor
        {
            /// <summary>
            /// World units per second; at 60 frames per second that is 0.25 units per frame.
            /// </summary>
            private const float GENERAL_MOVE_SPEED = 15;

            private int m_goalMarker;
            /// <summary>
            /// Setting a goal clears the arrived flag. Because of that, Update runs again even when
            /// the goal equals the current marker: it reaches the arrival branch at distance 0 and
            /// restores the idle pose.
            /// </summary>
            public int GoalMarker
            {
                get
                {
                    return m_goalMarker;
                }

                set
                {
                    m_goalMarker = value;
                    m_bArrived = false;
                }
            }

            private int m_currentMarker;
            /// <summary>
            /// Index of the marker the icon last reached, not the one it is heading for.
            /// MouseDoubleClickEvent uses it to tell whether the icon stands on a marker.
            /// </summary>
            public int CurrentMarker
            {
                get
                {
                    return m_currentMarker;
                }

                set
                {
                    m_currentMarker = value;
                }
            }

            /// <summary>
            /// Set on reaching GoalMarker. Together with Current == Goal it makes Update return at
            /// once.
            /// </summary>
            private bool m_bArrived;

            /// <summary>
            /// Loads the general's animation set and registers four states: idle and moving, each
            /// in a plain and a one-sword version. Update chooses between the pairs by trial mode
            /// and marker index.
            /// </summary>
            public UnitIcon()
                : base(new AnimStateMachine())
            {
                this.ContentSlot = 0;
                // Starts at -1. With that goal, Update computes a next index below the current
                // one, and the bounds check returns once it would reach -1, so the icon does not
                // move until a real goal is set.
                GoalMarker = -1;
                this.LoadASEFile("Anims\\Units\\General.ase", true);
                UnitArchetypes.P1General.TintUnit(SpriteObject, UnitArchetype.TeamColor.Red);

                AnimState anim = new AnimState_Idle("ACTIVATED_AP");
                m_animSM.AddState("idle", anim);

                anim = new AnimState_Idle("ACTIVATED_AP_1_sword");
                m_animSM.AddState("idle_1sword", anim);

                anim = new AnimState_PlayStagedLoop("Move_Enter_AP", "Move_Loop_AP", "Move_Exit_AP");
                m_animSM.AddState("moving", anim);

                anim = new AnimState_PlayStagedLoop("Move_Enter_AP_1_sword", "Move_Loop_AP_1_sword", "Move_Exit_AP_1_sword");
                m_animSM.AddState("moving_1sword", anim);

                m_animSM.GoToState("idle");

                // A positive X size here. Update makes it negative when travelling toward +X and
                // positive when travelling toward -X.
                Size = new Vector2(0.1f, 0.1f);
            }

            /// <summary>
            /// Moves toward the next marker on the path by speed × elapsed seconds, and lands
            /// exactly on the marker when it is closer than one step.
            /// </summary>
            public override void Update(GameTime aTime)
            {
                base.Update(aTime);

                // Check if we're done updating
                if (CurrentMarker == GoalMarker && m_bArrived)
                {
                    return;
                }

                int NextMarker = CurrentMarker;

                // Moving between the main campaign (0-19) and the island (20 and up) is not
                // walked: the icon jumps straight to the goal. From 18 to 21 it appears on marker
                // 21 in one frame. m_bArrived stays false, so the next frame runs the arrival
                // branch in place and sets the final idle state.
                if(ScreenWorldMap.HasExpansionIsland())
                if ((CurrentMarker <= 19 && GoalMarker > 19 || CurrentMarker > 19 && GoalMarker <= 19))
                {
                    m_animSM.GoToState("idle");
                    CurrentMarker = GoalMarker;
                    Position = s_markers[GoalMarker].Position;
                    return;
                }

                // Figure out the direction we need to go to get to the goal
                if (CurrentMarker < GoalMarker)
                {
                    ++NextMarker;
                }
                else if (CurrentMarker > GoalMarker)
                {
                    --NextMarker;
                }
                
                // bounds-check before using our result
                if (NextMarker < 0 || NextMarker >= ScreenWorldMap.s_markers.Count)
                    return;

                // Target of the current leg: the next marker along the path.
                Vector2 NextPos = ScreenWorldMap.s_markers[NextMarker].Position;
                Vector2 TowardMarker = NextPos - Position;

                // Convert the ms to seconds
                float dt = (float)aTime.ElapsedGameTime.TotalSeconds;
                float dist = TowardMarker.Length();
                // Distance allowed this frame; for example 15 × 0.016 s = 0.24 units.
                float Travel = GENERAL_MOVE_SPEED * dt;

                // Trial state comes from the current screen; if another screen is current, trial
                // counts as false.
                ScreenWorldMap screen = World.Instance.GameManager.GetCurrentScreen() as ScreenWorldMap;
                bool bTrialMode = screen != null && screen.m_bTrialMode;

                // The marker is within one step, so the icon is placed on it exactly and does not
                // overshoot.
                if (dist < Travel)
                {
                    Position = NextPos;
                    if (NextMarker == GoalMarker)
                    {
                        // Outside trial, from marker 4 onward, the plain idle is used. Markers
                        // 0-3, and every marker in trial, use the one-sword version.
                        if ( ! bTrialMode && NextMarker >= 4)
                            m_animSM.GoToState("idle");
                        else
                            m_animSM.GoToState("idle_1sword");
                        CurrentMarker = GoalMarker;
                        m_bArrived = true;
                    }
                    else
                    {
                        // An intermediate marker was reached; the next frame starts the following
                        // leg.
                        CurrentMarker = NextMarker;
                    }
                    return;
                }
                else
                {
                    // Normalises the leg direction, then moves exactly Travel units along it.
                    TowardMarker /= dist;
                    Position += TowardMarker * Travel;
                }

                // Same choice as the idle case: plain walk from marker 4 outside trial, otherwise
                // the one-sword walk.
                if (!bTrialMode && NextMarker >= 4)
                    m_animSM.GoToState("moving");
                else
                    m_animSM.GoToState("moving_1sword");

                // Flips only when the sign of Size.X disagrees with the direction of travel, so
                // the size is not rewritten every frame. Negative X size goes with moving toward
                // +X. Purely vertical travel keeps the current facing.
                if (TowardMarker.X > 0 && Size.X > 0)
                {
                    m_animSM.Direction = Vector2.UnitX;
                    Size = new Vector2(-Math.Abs(Size.X), Size.Y);
                }
                else if (TowardMarker.X < 0 && Size.X < 0)
                {
                    m_animSM.Direction = -Vector2.UnitX;
                    Size = new Vector2(Math.Abs(Size.X), Size.Y);
                }
            }
        }

        #region mapdata
        /// <summary>
        /// Set once both lists are built and never cleared, so later calls keep the first result.
        /// </summary>
        protected static bool s_bMapDataLoaded = false;
        /// <summary>
        /// Builds s_markers and s_mapList in campaign order from named actors in the overworld
        /// data, and gives each marker three gold-skull objectives. It then counts the objectives
        /// into s_totalSkullStr. The overworld file is read here too if the screen has not read it
        /// yet.
        /// </summary>
        private static void LoadMapData()
        {
            if (s_bMapDataLoaded)
                return;

            // Markers come from the registered WorldMap screen's data, not from a parameter, so
            // that screen has to be registered before this runs.
            ScreenWorldMap map = World.Instance.GameManager.GetScreen("WorldMap") as ScreenWorldMap;

            if (map == null || map.m_mapFileData == null)
            {
                Stream stream = FileUtil.OpenStream(Path.Combine(World.Instance.ContentDirectory, "Maps\\Overworld Map\\Overworld_Map.apt"));
                map.m_mapFileData = FileUtil.DeserializeBinarySizeOptimized(stream) as APTFileData;
            }

            // A new list each time, while markers are appended to the existing s_markers. The
            // loaded flag keeps this from running twice.
            s_mapList = new List<MapData>();
            lock (s_mapList)
            {
                WorldMapMarker marker;

                // Only the first marker is set to Unlocked here; InitMarkers sets the final states
                // later.
                marker = FindMapActor("MarkerBeach1") as WorldMapMarker;
                marker.State = WorldMapMarker.StateType.Unlocked;
                marker.m_objectives[0] = GoldSkullType.LEVELDEFEATED_NODEATHS;
                marker.m_objectives[1] = GoldSkullType.LEVELDEFEATED_UNITS_OWN_4;
                marker.m_objectives[2] = GoldSkullType.DEMON_OWN_2;
                s_markers.Add(marker);
                // Each marker is appended together with its level entry, so both lists share an
                // index. A new level has to be added as such a pair, in the same position in both
                // lists.
                s_mapList.Add(new MapData("beach\\beach_1", Properties.AllResources.MAP_TITLE_BEACH1, new Script_Beach1_Remix()));

                marker = FindMapActor("MarkerBeach2") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.LEVELDEFEATED_NODEATHS;
                marker.m_objectives[1] = GoldSkullType.KILL_LEDGED_5;
                marker.m_objectives[2] = GoldSkullType.KILL_NOLEDGES;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("beach\\beach_2", Properties.AllResources.MAP_TITLE_BEACH2, new Script_Beach2_Remix()));

                marker = FindMapActor("MarkerBeach3") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.LEVELDEFEATED_NODEATHS;
                marker.m_objectives[1] = GoldSkullType.LEVELDEFEATED_RICE_500;
                marker.m_objectives[2] = GoldSkullType.SHRINE_NOSUMMONS;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("beach\\beach_3", Properties.AllResources.MAP_TITLE_BEACH3, new Script_Beach3()));

                marker = FindMapActor("MarkerBeach4") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.GENERAL_NOTAWAKENED;
                marker.m_objectives[1] = GoldSkullType.GENERALKILLED_BYGENERAL;
                marker.m_objectives[2] = GoldSkullType.DEMON_OWN_2;
                s_markers.Add(marker);
                // Index 3 uses the file beach_5; file names need not follow their index.
                s_mapList.Add(new MapData("beach\\beach_5", Properties.AllResources.MAP_TITLE_BEACH5, new Script_Beach5()));

                // Indices 4-7 are spring, 8-11 summer, 12-15 fall and 16-19 winter. UpdateCamera,
                // UnlockNext and CompletedSeasonOnNormal rely on these blocks of four.
                marker = FindMapActor("MarkerSpring1") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.SHRINE_MONKS_OWN_2;
                marker.m_objectives[1] = GoldSkullType.LEVELDEFEATED_RICE_1000;
                marker.m_objectives[2] = GoldSkullType.LEVELDEFEATED_NODEATHS;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("spring\\Spring_1", Properties.AllResources.MAP_TITLE_SPRING1, new Script_Spring1()));

                marker = FindMapActor("MarkerSpring2") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.LEVELDEFEATED_NODEATHS;
                marker.m_objectives[1] = GoldSkullType.DEMON_OWN_GENERAL;
                marker.m_objectives[2] = GoldSkullType.KILLS_25;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("spring\\spring_2", Properties.AllResources.MAP_TITLE_SPRING2, new Script_Spring2()));

                marker = FindMapActor("MarkerSpring3") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.LEVELDEFEATED_UNITS_ENEMYOWN_4;
                marker.m_objectives[1] = GoldSkullType.THORNDAMAGE_3;
                marker.m_objectives[2] = GoldSkullType.DEMON_OWN_2;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("spring\\spring_3", Properties.AllResources.MAP_TITLE_SPRING3, new Script_Spring3()));

                marker = FindMapActor("MarkerSpring4") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.LEVELDEFEATED_NOENEMYMONKS;
                marker.m_objectives[1] = GoldSkullType.GENERALKILLED_BYGENERAL;
                marker.m_objectives[2] = GoldSkullType.SHRINE_MONKDEATH_1;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("spring\\spring_4", Properties.AllResources.MAP_TITLE_SPRING4, new Script_Spring4()));

                marker = FindMapActor("MarkerSummer1") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.LEVELDEFEATED_NODEATHS;
                marker.m_objectives[1] = GoldSkullType.GENERALKILLED_BYONI;
                marker.m_objectives[2] = GoldSkullType.TIME_4MIN;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("summer\\summer_1", Properties.AllResources.MAP_TITLE_SUMMER1, new Script_Summer1()));

                marker = FindMapActor("MarkerSummer2") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.KUROKAWA_DAMAGED;
                marker.m_objectives[1] = GoldSkullType.KILL_LEDGED_8;
                marker.m_objectives[2] = GoldSkullType.ALL_ONI_OFFENSIVE;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("summer\\summer_2", Properties.AllResources.MAP_TITLE_SUMMER2, new Script_Summer2()));

                marker = FindMapActor("MarkerSummer3") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.GENERALKILLED_BYGENERAL;
                marker.m_objectives[1] = GoldSkullType.LIGHTNING_SHIELD_DEATH_3;
                marker.m_objectives[2] = GoldSkullType.SHRINE_MONKS_OWN_2_DEMON;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("summer\\summer_3", Properties.AllResources.MAP_TITLE_SUMMER3, new Script_Summer3()));

                marker = FindMapActor("MarkerSummer4") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.KILLS_5_ONI;
                marker.m_objectives[1] = GoldSkullType.AVOID_ONI_ATTACK;
                marker.m_objectives[2] = GoldSkullType.GENERALKILLED_BYGENERAL;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("summer\\summer_4", Properties.AllResources.MAP_TITLE_SUMMER4, new Script_Summer4()));

                marker = FindMapActor("MarkerFall1") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.LEVELDEFEATED_UNITS_OWN_4;
                marker.m_objectives[1] = GoldSkullType.LEVELDEFEATED_ROUNDS_14;
                marker.m_objectives[2] = GoldSkullType.SHRINE_MONKS_OWN_2_CROW;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("fall\\fall_1", Properties.AllResources.MAP_TITLE_FALL1, new Script_Fall1()));

                marker = FindMapActor("MarkerFall2") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.SHRINE_OWN_ALL_CLEANSING;
                marker.m_objectives[1] = GoldSkullType.DEMON_OWN_4;
                marker.m_objectives[2] = GoldSkullType.SHRINE_CLEANSING_AVOID_ATTACK;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("fall\\fall_2", Properties.AllResources.MAP_TITLE_FALL2, new Script_Fall2()));

                marker = FindMapActor("MarkerFall3") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.GENERALKILLED_BYLEDGE;
                marker.m_objectives[1] = GoldSkullType.SHRINE_OWN_ALL_MONK;
                marker.m_objectives[2] = GoldSkullType.KILLS_5_CROW;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("fall\\fall_3", Properties.AllResources.MAP_TITLE_FALL3, new Script_Fall3()));

                marker = FindMapActor("MarkerFall4") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.GENERALKILLED_BYCLEANSINGSHRINE;
                marker.m_objectives[1] = GoldSkullType.LEVELDEFEATED_RICE_800;
                marker.m_objectives[2] = GoldSkullType.GENERALKILLED_BYGENERAL;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("fall\\fall_4", Properties.AllResources.MAP_TITLE_FALL4, new Script_Fall4()));

                marker = FindMapActor("MarkerWinter1") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.SHRINE_OWN_ALL;
                marker.m_objectives[1] = GoldSkullType.KILL_LEDGED_5;
                marker.m_objectives[2] = GoldSkullType.PLAYERGENERAL_ATTACKS_ONLY;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("winter\\winter_1", Properties.AllResources.MAP_TITLE_WINTER1, new Script_Winter1()));

                marker = FindMapActor("MarkerWinter2") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.LEVELDEFEATED_ROUNDS_10;
                marker.m_objectives[1] = GoldSkullType.LEVELDEFEATED_NODEATHS;
                marker.m_objectives[2] = GoldSkullType.AVOID_AVALANCHE;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("winter\\winter_2", Properties.AllResources.MAP_TITLE_WINTER2, new Script_Winter2()));

                marker = FindMapActor("MarkerWinter3") as WorldMapMarker;
                marker.m_objectives[0] = GoldSkullType.KILL_YUKI;
                marker.m_objectives[1] = GoldSkullType.GENERALKILLED_BYGENERAL;
                marker.m_objectives[2] = GoldSkullType.AVOID_YUKI_FREEZE;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("winter\\winter_3", Properties.AllResources.MAP_TITLE_WINTER3, new Script_Winter3()));

                marker = FindMapActor("MarkerWinter4") as WorldMapMarker;

                marker.m_objectives[0] = GoldSkullType.SKULLS_20;
                marker.m_objectives[1] = GoldSkullType.KILL_NOLEDGES;
                marker.m_objectives[2] = GoldSkullType.SHRINE_MONKS_OWN_EACH_DEMON;
                s_markers.Add(marker);
                s_mapList.Add(new MapData("winter\\winter_4", Properties.AllResources.MAP_TITLE_WINTER4, new Script_Winter4()));



                // Indices 20-23 form the island set. Since HasExpansionIsland returns true, this
                // branch always runs and both lists end with 24 entries.
                if (HasExpansionIsland())
                {
                    marker = FindMapActor("MarkerExpansion1") as WorldMapMarker;
                    marker.m_objectives[0] = GoldSkullType.DEMON_OWN_4;
                    marker.m_objectives[1] = GoldSkullType.LEVELDEFEATED_RICE_500;
                    marker.m_objectives[2] = GoldSkullType.KILL_NOLEDGES;
                    s_markers.Add(marker);
                    s_mapList.Add(new MapData("Island\\island_1", Properties.AllResources.MAP_TITLE_ISLAND1, new Script_Island1()));

                    marker = FindMapActor("MarkerExpansion2") as WorldMapMarker;
                    marker.m_objectives[0] = GoldSkullType.SHRINE_MONKS_OWN_2_DEMON;
                    marker.m_objectives[1] = GoldSkullType.LEVELDEFEATED_NODEATHS;
                    marker.m_objectives[2] = GoldSkullType.PLAYERGENERAL_ATTACKS_ONLY;
                    s_markers.Add(marker);
                    s_mapList.Add(new MapData("Island\\island_2", Properties.AllResources.MAP_TITLE_ISLAND2, new Script_Island2()));

                    marker = FindMapActor("MarkerExpansion3") as WorldMapMarker;
                    marker.m_objectives[0] = GoldSkullType.GENERAL_NOTAWAKENED;
                    marker.m_objectives[1] = GoldSkullType.SHRINE_CLEANSING_AVOID_ATTACK;
                    marker.m_objectives[2] = GoldSkullType.GENERALKILLED_BYGENERAL;
                    s_markers.Add(marker);
                    s_mapList.Add(new MapData("Island\\island_3", Properties.AllResources.MAP_TITLE_ISLAND3, new Script_Island3()));

                    marker = FindMapActor("MarkerExpansion4") as WorldMapMarker;
                    marker.m_objectives[0] = GoldSkullType.LEVELDEFEATED_NODEATHS;
                    marker.m_objectives[1] = GoldSkullType.KILLS_5_ONI;
                    marker.m_objectives[2] = GoldSkullType.SHRINE_MONKS_OWN_EACH_DEMON;
                    s_markers.Add(marker);
                    s_mapList.Add(new MapData("Island\\island_4", Properties.AllResources.MAP_TITLE_ISLAND4, new Script_Island4()));

                                     
                }
                else
                {
                    // Without the island, its markers are hidden and set to Secret, so the hit
                    // tests, which skip Secret markers, ignore them.
                    marker = FindMapActor("MarkerExpansion1") as WorldMapMarker;
                    if (marker != null)
                    {
                        marker.Visible = false;
                        marker.State = WorldMapMarker.StateType.Secret;
                    }

                    marker = FindMapActor("MarkerExpansion2") as WorldMapMarker;
                    if (marker != null)
                    {
                        marker.Visible = false;
                        marker.State = WorldMapMarker.StateType.Secret;
                    }

                    marker = FindMapActor("MarkerExpansion3") as WorldMapMarker;
                    if (marker != null)
                    {
                        marker.Visible = false;
                        marker.State = WorldMapMarker.StateType.Secret;
                    }

                    marker = FindMapActor("MarkerExpansion4") as WorldMapMarker;
                    if (marker != null)
                    {
                        marker.Visible = false;
                        marker.State = WorldMapMarker.StateType.Secret;
                    }
                }
            }
            s_bMapDataLoaded = true;

            // Counts only non-INVALID slots. If every marker's array holds just the three
            // objectives set above, the total is 24 × 3 = 72.
            int cntTotalSkulls = 0;
            for (int markerIter = 0; markerIter < ScreenWorldMap.s_markers.Count; ++markerIter)
            {
                for (int i = 0; i < ScreenWorldMap.s_markers[markerIter].m_objectives.Length; ++i)
                {
                    if (ScreenWorldMap.s_markers[markerIter].m_objectives[i] != ScreenWorldMap.GoldSkullType.INVALID)
                    {
                        ++cntTotalSkulls;
                    }
                }
            }
            s_totalSkullStr = cntTotalSkulls.ToString();
        }
        #endregion

        /// <summary>
        /// Returns the path of the entry just before levelName in campaign order. It returns null
        /// for the first entry, for an unknown name, or before the list exists. The comparison is
        /// exact and case-sensitive; for example beach\beach_2 gives beach\beach_1.
        /// </summary>
        public static string GetPreviousLevelName(string levelName)
        {
            if (s_mapList == null)
                return null;

            string prevLevelName = null;

            for (int iLevel = 0; iLevel < s_mapList.Count; ++iLevel)
            {
                if (s_mapList[iLevel].m_name == levelName)
                    return prevLevelName;

                prevLevelName = s_mapList[iLevel].m_name;
            }
            
            return null;
        }

        /// <summary>
        /// Finds a level by its exact path and returns the script object stored for it, or null
        /// when there is no match. As a side effect it selects that level's marker. The scripts are
        /// created once in LoadMapData, so every call for the same path returns the same instance.
        /// </summary>
        public static MapScript SetMapScript(string mapName)
        {
            if (!s_bMapDataLoaded)
                LoadMapData();
            
            int mapIndex = -1;
            for (int i = 0; i < ScreenWorldMap.s_mapList.Count; ++i)
            {
                if (ScreenWorldMap.s_mapList[i].m_name == mapName)
                {
                    mapIndex = i;
                    break;
                }
            }

            // Only a found index passes; -1 falls through to null.
            if (mapIndex >= 0 && mapIndex < ScreenWorldMap.s_mapList.Count)
            {
                // The CurrentMapIndex setter runs SelectMarker on the snap path, so the icon is
                // placed on this level's marker.
                ScreenWorldMap.CurrentMapIndex = mapIndex;

                return ScreenWorldMap.s_mapList[mapIndex].m_script;
            }

            return null;
        }

        
        /// <summary>
        /// Reads or moves the selection on the registered WorldMap screen. Without that screen, a
        /// read gives -1 and a write does nothing.
        /// </summary>
        public static int CurrentMapIndex
        {
            get
            {
                ScreenWorldMap map = World.Instance.GameManager.GetScreen("WorldMap") as ScreenWorldMap;
                if (map != null)
                {
                    return map.m_curMarkerIndex;
                }
                else
                {
                    return -1;
                }
            }

            set
            {
                ScreenWorldMap map = World.Instance.GameManager.GetScreen("WorldMap") as ScreenWorldMap;
                if (map != null)
                {
                    map.SelectMarker(value, false);
                }
            }
        }
        
        /// <summary>
        /// Leaves out the hour field under one hour: 3725 s gives 1:02:05, and 125 s gives 02:05.
        /// The int cast truncates fractions of a second.
        /// </summary>
        public static string GetFormattedTimeStringHoursOptional(float seconds)
        {
            int secs = (int)seconds;
            if (secs / 3600 >= 1)
            {
                return String.Format("{0}:{1:00}:{2:00}", secs / 3600, (secs / 60) % 60, secs % 60);
            }
            else
            {
                return String.Format("{0:00}:{1:00}", (secs / 60) % 60, secs % 60);
            }
        }
        
        /// <summary>
        /// Always shows hours: 125 s gives 0:02:05. Hours do not wrap, so 90000 s gives 25:00:00.
        /// </summary>
        public static string GetFormattedTimeString(float seconds)
        {
            int secs = (int)seconds;
            return String.Format("{0}:{1:00}:{2:00}", secs / 3600, (secs / 60) % 60, secs % 60);
        }

        /// <summary>
        /// Returns the marker's own array, so a caller that writes into it changes that marker's
        /// objectives. An index outside the marker list gives null.
        /// </summary>
        public static GoldSkullType[] GetGoldSkullObjectives(int mapIndex)
        {
            if (mapIndex >= 0 && mapIndex < ScreenWorldMap.s_markers.Count)
            {
                return ScreenWorldMap.s_markers[mapIndex].m_objectives;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// On the first visit (icon not yet built), everything is loaded through the loading
        /// display, with BkgdLoadWork as the load work and BkgdLoadCompleted as the completion
        /// handler. Later visits reuse the built objects and call BkgdLoadCompleted directly. The
        /// selection jumps to the newest unlocked marker on a first visit or after a sign-in
        /// change; otherwise it stays where it was.
        /// </summary>
        public override void Start()
        {
            m_bExiting = false;
            m_bTrialMode = World.Instance.GameManager.IsGamerServiceInitialized && Platform.Instance.IsTrialMode;
            m_bGuideWasVisible = Platform.Instance.IsVisible;

            // Saved so that Stop can reinstall the camera the previous screen used.
            m_oldCam = World.Instance.Camera;
            
            this.TouchPanEnabled = true;
            this.TouchZoomEnabled = true;

            if (m_unitIcon == null)
            {
                // A first visit always starts on the newest unlocked marker.
                m_bStartOnLastUnlocked = true;
                TBSGameManager.SetLoadingText();
                LoadingDisplay.Instance.ClearDisplay = true;
                LoadingDisplay.Instance.BackgroundImageName = null;
                LoadingDisplay.Instance.DoLoad += new LoadingDisplay.DoLoadEventHandler(BkgdLoadWork);
                LoadingDisplay.Instance.OnLoadCompleted +=new LoadingDisplay.LoadCompletedEventHandler(BkgdLoadCompleted);
                LoadingDisplay.Instance.StartLoad();
            }
            else
            {
                // A sign-in change can mean different saved progress, so the selection is reset to
                // the newest unlocked marker only in that case.
                m_bStartOnLastUnlocked = SignInChanged;
                BkgdLoadCompleted(null, EventArgs.Empty);
            }
			
			// Cleared after it has been read above, so only the first Start after a change sees
			// it.
			SignInChanged = false;
        }

        /// <summary>
        /// Passed to InitMarkers as bSetCurMarker when loading completes.
        /// </summary>
        private bool m_bStartOnLastUnlocked;

        /// <summary>
        /// Builds what does not need the world: it reads the overworld file, fills the static
        /// lists, and creates the buttons, windows, icon and poof, and wraps the named camera
        /// actors. Each object is created only if it is still null, so running it again after an
        /// aborted load keeps whatever already exists.
        /// </summary>
        private void BkgdLoadWork(object sender, EventArgs e)
        {
            if (m_mapFileData == null)
            {
                Stream stream = FileUtil.OpenStream(Path.Combine(World.Instance.ContentDirectory, "Maps\\Overworld Map\\Overworld_Map.apt"));
                m_mapFileData = FileUtil.DeserializeBinarySizeOptimized(stream) as APTFileData;
            }

            // Has to follow the file read, because LoadMapData finds markers in m_mapFileData
            // through FindMapActor.
            LoadMapData();

            if (m_startLabel == null)
            {
                // The three buttons are created with gamepad A, B and X, the same buttons
                // BkgdLoadCompleted binds to confirm, cancel and stats.
                m_startLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
                m_startLabel.FontName = "ShowcardGothicUIBigger";
                // Phone-resolution builds use the smaller font for all three buttons.
                if ( MainActivity.PhoneRes)
                    m_startLabel.FontName = "ShowcardGothicUIBig";
                m_startLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_startLabel.ClientDock = UIWidget.ClientDockType.TopLeft;
                m_startLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                m_startLabel.ScreenPosition = new Vector2(1180, 550);
                m_startLabel.Text = Properties.AllResources.FE_WORLDMAP_START;
                m_startLabel.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
                // This second position is the one that stays: 1180, 500 in base-resolution
                // coordinates.
                m_startLabel.ScreenPosition = new Vector2(1180,500);
            }

            if (m_backLabel == null)
            {
                m_backLabel = new TBSFEMenuButton(InputManager.GamePadButton.B);
                m_backLabel.ClientDock = UIWidget.ClientDockType.TopLeft;
                m_backLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                m_backLabel.FontName = "ShowcardGothicUIBigger";
                if ( MainActivity.PhoneRes)
                    m_backLabel.FontName = "ShowcardGothicUIBig";
                m_backLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_backLabel.Text = Properties.AllResources.FE_BACK;
                m_backLabel.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
                m_backLabel.ScreenPosition = new Vector2(1180, 640);
            }

            if (m_statsLabel == null)
            {
                m_statsLabel = new TBSFEMenuButton(InputManager.GamePadButton.X);
                m_statsLabel.FontName = "ShowcardGothicUIBigger";
                if ( MainActivity.PhoneRes)
                    m_statsLabel.FontName = "ShowcardGothicUIBig";
                m_statsLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                m_statsLabel.ClientDock = UIWidget.ClientDockType.TopLeft;
                m_statsLabel.HorizontalAlignment = TextActor.Alignment.Right;
                m_statsLabel.Text = Properties.AllResources.DLG_VICTORY_STATS;
                m_statsLabel.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
                m_statsLabel.ScreenPosition = new Vector2(1180, 570);
            }

            if (m_mapInfo == null)
            {
                m_mapInfo = new MapInfoWindow();
            }

            if (m_unitIcon == null)
            {
                m_unitIcon = new UnitIcon();
            }

            if (m_unitPoof == null)
            {
                // Effect played when the selection crosses the 19/20 boundary; it starts hidden in
                // BkgdLoadCompleted.
                m_unitPoof = new SpriteActor();
                m_unitPoof.LoadASEFile("Anims/EFX/new_poof.ase", true);
                m_unitPoof.Size = new Vector2(0.1f, 0.1f);
                m_unitPoof.BlendEnable = false;
                Shrine.TintPoof(m_unitPoof, UnitArchetype.TeamColor.Red);
            }

            // Label shown only while an island marker (index 20 or above) is selected.
            if (m_progressLabel == null)
                m_progressLabel = new ExpansionProgressLabel();
                

            if (m_campaignInfo == null)
            {
                m_campaignInfo = new CampaignInfoWindow();
            }

            if (m_bigCam == null)
            {
                // Five cameras are wrapped from camera data in the level file: the big one, plus
                // beach, spring, summer and fall. UpdateCamera uses winter and island progress
                // with the big camera.
                ScenarioCameraData data = FindMapActor("BigCamera") as ScenarioCameraData;
                m_bigCam = new WorldMapCamera(data);
            }

            if (m_beachCam == null)
            {
                ScenarioCameraData data = FindMapActor("BeachCamera") as ScenarioCameraData;
                m_beachCam = new WorldMapCamera(data);
            }

            if (m_springCam == null)
            {
                ScenarioCameraData data = FindMapActor("SpringCamera") as ScenarioCameraData;
                m_springCam = new WorldMapCamera(data);
            }

            if (m_summerCam == null)
            {
                ScenarioCameraData data = FindMapActor("SummerCamera") as ScenarioCameraData;
                m_summerCam = new WorldMapCamera(data);
            }

            if (m_fallCam == null)
            {
                ScenarioCameraData data = FindMapActor("FallCamera") as ScenarioCameraData;
                m_fallCam = new WorldMapCamera(data);
            }

            // Cloud sprites are looked up by name once. UpdateCamera shows or hides them by
            // progress, and the Enabled setter toggles them.
            if (m_springClouds == null)
            {
                m_springClouds = FindMapActor("SpringClouds") as SpriteActor;
            }

            if (m_summerClouds == null)
            {
                m_summerClouds = FindMapActor("SummerClouds") as SpriteActor;
            }

            if (m_fallClouds == null)
            {
                m_fallClouds = FindMapActor("FallClouds") as SpriteActor;
            }

            if (m_winterClouds == null)
            {
                m_winterClouds = FindMapActor("WinterClouds") as SpriteActor;
            }

            if (m_winterClouds2 == null)
            {
                m_winterClouds2 = FindMapActor("WinterClouds2") as SpriteActor;
            }

            if (m_islandClouds == null)
            {
                m_islandClouds = FindMapActor("IslandClouds") as SpriteActor;
            }

            
            // Waits up to 10000 ms, checking every 30 ms (about 333 checks), for a storage request
            // that is in progress before the load finishes. On timeout it carries on without
            // error.
            int maxCloudWaitTime = 10000;
            while (WebRequester.Instance.IsProcessingStorageRequest && maxCloudWaitTime > 0)
            {
                System.Threading.Thread.Sleep(30);
                maxCloudWaitTime -= 30;
            }
        }

		/// <summary>
		/// Reuses the wheel handler: a delta of 100 is half the largest wheel step (100 / 200).
		/// Zoom out passes -100.
		/// </summary>
		public void OnZoomInKeyDown(object o, Keys key)
		{
			this.MouseWheelEvent(100, 100);
		}
		
		public void OnZoomOutKeyDown(object o, Keys key)
		{
			this.MouseWheelEvent(-100, -100);
		}

        /// <summary>
        /// Returns true, so the five-press Start cheat and the four-touch hold cheat are always
        /// wired up.
        /// </summary>
        private static bool UseCheat()
        {
            return true;
        }

        /// <summary>
        /// Case-insensitive name lookup over the WorldMap screen's loaded actors. It returns the
        /// first match, or null when the screen, its data or a matching name is missing. Each call
        /// scans the whole actor list.
        /// </summary>
        private static Actor FindMapActor(string name)
        {
            ScreenWorldMap map = World.Instance.GameManager.GetScreen("WorldMap") as ScreenWorldMap;

            if (map == null || map.m_mapFileData == null)
            {
                return null;
            }
            else
            {
                for (int i = 0; i < map.m_mapFileData.Actors.Count; ++i)
                {
                    Actor a = map.m_mapFileData.Actors[i] as Actor;
                    if (a != null)
                    {
                        if (String.Compare(a.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return a;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Runs once loading ends, or directly on a revisit. It adds level layers, actors, icon and
        /// UI to the world, restores marker states and selection, binds input, starts music,
        /// refreshes totals and places the camera. Last it shows the trial-end and multiplayer
        /// prompts when they are due.
        /// </summary>
        private void BkgdLoadCompleted(object sender, EventArgs e)
        {
            // The base screen is started only now, once loading has finished.
            base.Start();

            // Marker states come from the save before the selection and UpdateCamera below, which
            // read IsUnlocked.
            InitMarkers(m_bStartOnLastUnlocked );

            // The two lower performance tiers cap overlays at 2 or 3; otherwise the cap is 100.
            if (PerformanceManager.Instance.Requires(RenderReqs.MIN_SUPPORT))
                OverlayActor.SetMaxOverlays(2);
            else if (PerformanceManager.Instance.Requires(RenderReqs.MED_SUPPORT))
                OverlayActor.SetMaxOverlays(3);
            else
                OverlayActor.SetMaxOverlays(100);

            if (m_mapFileData != null)
            {
                foreach (APTFileData.LayerData layer in m_mapFileData.Layers)
                {
                    // Layers whose name starts with PHONE_, in any case, are not created.
                    if (!layer.Name.StartsWith("PHONE_", StringComparison.OrdinalIgnoreCase))
                        World.Instance.CreateLayer(layer.DrawOrder, layer.Name);
                }

                for (int i = 0; i < m_mapFileData.Actors.Count; ++i)
                {
                    Actor a = m_mapFileData.Actors[i] as Actor;
                    if (a != null)
                    {
                        // On the two lower tiers, actors on the Texture2 layer are skipped, and an
                        // overlay is marked low-performance eligible only when its layer name
                        // contains stars.
                        if (PerformanceManager.Instance.Requires(RenderReqs.MED_SUPPORT) || PerformanceManager.Instance.Requires(RenderReqs.MIN_SUPPORT))
                        {
                            if (a.LayerName == "Texture2")
                                continue;
                            OverlayActor ol = a as OverlayActor;
                            if (ol != null)
                            {
                                if (a.LayerName.IndexOf("stars", StringComparison.OrdinalIgnoreCase) >= 0)
                                    ol.LowPerfEligible = true;
                                else
                                    ol.LowPerfEligible = false;
                            }
                        }

                        World.Instance.Add(a, a.LayerName);
                    }
                }
            }

            // The poof stays hidden until a player selection crosses the 19/20 boundary.
            m_unitPoof.Visible = false;
            World.Instance.Add(m_unitIcon, "GeneralIcon");
            World.Instance.Add(m_unitPoof, "GeneralIcon");
            World.Instance.Add(m_mapInfo, "UI");
            World.Instance.Add(m_campaignInfo, "UI");
            // The progress label is shown only when the selection is in the island range.
            this.m_progressLabel.Visible = m_curMarkerIndex >= 20;

            m_progressLabel.Add();

            World.Instance.Add(m_startLabel, "UI");
            World.Instance.Add(m_backLabel, "UI");
            World.Instance.Add(m_statsLabel, "UI");

            // Skull slots flagged by UnlockNext during the last level are handed to the info
            // window and cleared, so each one is passed on once.
            for (int i = 0; i < m_goldSkullsWon.Length; ++i)
            {
                if (m_goldSkullsWon[i])
                {
                    m_mapInfo.UnlockGoldSkull(i);
                    m_goldSkullsWon[i] = false;
                }
            }
            SelectMarker(m_curMarkerIndex, false);

            // Assign confirm/cancel input
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnConfirmButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, OnStatsButton, this);
            // The left shoulder doubles as confirm and the left trigger as cancel; the left
            // trigger also zooms out in UpdatePlayerZoom. Each binding in this block is removed
            // one-for-one in Stop, so a new binding here needs a matching removal there.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.LeftShoulder, OnConfirmButton, this);         
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.LeftTrigger, OnCancelButton, this);

            // Space and Enter confirm, Escape and B cancel, X opens stats, and plus or minus on
            // either keyboard block zoom.
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnConfirmKey, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnConfirmKey, this);

            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnCancelKey, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.B, OnCancelKey, this);

			InputManager.Instance.AssignOnKeyDownDelegate(Keys.X, OnStatsKey, this);

			InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemPlus, OnZoomInKeyDown, this);
			InputManager.Instance.AssignOnKeyDownDelegate(Keys.Add, OnZoomInKeyDown, this);
			InputManager.Instance.AssignOnKeyDownDelegate(Keys.OemMinus, OnZoomOutKeyDown, this);
			InputManager.Instance.AssignOnKeyDownDelegate(Keys.Subtract, OnZoomOutKeyDown, this);

            // The press count and touch timer restart on each visit.
            if (UseCheat())
            {
                m_cheatPressCount = 0;
                m_cheatTouchTimer = 0f;
                InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnCheatButton, this);
            }


            bool bCameraTransitioning = m_bTransitionCam;
 
            // Title music starts only when none of the three named tracks is playing and no region
            // transition is pending.
            if (!World.Instance.SoundManager.IsPlaying("TitleMusic") &&
                !World.Instance.SoundManager.IsPlaying("CutScene1Mix") &&
                !World.Instance.SoundManager.IsPlaying("UnlockSeason") && !bCameraTransitioning)
            {
                World.Instance.SoundManager.PlayMusic("TitleMusic");
            }
            // The first level is forced unlocked, and the change is saved unless in trial.
            if (TBSOptionsCampaign.Instance.CampaignData.Length > 0)
            {
                if (!TBSOptionsCampaign.Instance.CampaignData[0].m_bUnlocked)
                {
                    TBSOptionsCampaign.Instance.CampaignData[0].m_bUnlocked = true;
                    if (!Platform.Instance.IsTrialMode)
                        TBSOptionsCampaign.Save();
                }
            }

            float totalTime;
            float totalTimeCasual;
            int NewTotalSkulls;
            int allSkulls;

            // Called for its side effect of refreshing the campaign window; the out values are not
            // used here.
            UpdateCampaignInfo(out totalTime, out totalTimeCasual, out NewTotalSkulls, out allSkulls);

            // Clears LeaderboardPostError.
            ScreenWorldMap.CreateLocalSession();

            // A pending transition runs for 3 seconds and is cleared, so it plays once per
            // request.
            if (m_bTransitionCam)
            {
                UpdateCamera(3.0f);
                m_bTransitionCam = false;
            }
            else
            {
                UpdateCamera(0);
            }

            // Set by UnlockNext in trial after the second level; the buy dialog is queued once.
            if (m_bDemoOver)
            {
                World.Instance.GameManager.AddDialog(DialogBuyGame1.Create(GetFirstController(), false));
                m_bDemoOver = false;
            }
            
            // Shown once, after a campaign win, when at least 7 days have passed since the last
            // async match start. The completed-map condition holds whenever 3 or more maps are
            // completed on either difficulty; 4 while signed in also qualifies. The told flag is
            // saved at once.
            if (!TBSOptionsCampaign.Instance.HasBeenToldAboutMultiplayer && ScreenPlayLevel.LastPlayedAndWonCampaignLevel)
            {
                TimeSpan span = DateTime.Now - TBSOptionsCampaign.Instance.LastAsyncMatchStart;
                if (span.Days >= 7 && 
                    (( NetAsyncGameManager.IsParseSignedIn() && GetNumCompletedMapsAggregate() >= 4) || GetNumCompletedMapsAggregate() >= 3))
                {
                    TBSOptionsCampaign.Instance.HasBeenToldAboutMultiplayer = true;
                    TBSOptionsCampaign.Save();
                    World.Instance.GameManager.AddDialog(DialogTryMultiplayer.Create());
                }
            }
        }

        /// <summary>
        /// Chooses the season camera and clouds from the highest region with any unlocked marker.
        /// With a positive time and a previous camera, it runs a transition from the previous
        /// region's camera and parts the newest clouds. Otherwise it hides the newest clouds and
        /// installs the big camera at once, zoomed to the chosen region and centred on the icon
        /// within the camera extents.
        /// </summary>
        private void UpdateCamera(float transitionTime)
        {
            
            m_newCam = null;
            m_clouds = null;
            Camera oldCam = null;

            // Every camera starts from zoom 0 before one is chosen.
            m_beachCam.ZoomLevel = 0f;
            m_springCam.ZoomLevel = 0f;
            m_summerCam.ZoomLevel = 0f;
            m_fallCam.ZoomLevel = 0f;
            m_bigCam.ZoomLevel = 0f;

            // Indices 20-23 are read directly, so s_markers needs at least 24 entries when this
            // runs. Island and winter progress both use the big camera, with the fall camera as
            // the transition start.
            if (s_markers[23].IsUnlocked() ||s_markers[22].IsUnlocked() ||s_markers[21].IsUnlocked() ||s_markers[20].IsUnlocked())
            {
                m_newCam = m_bigCam;
                oldCam = m_fallCam;

                // Each branch shows the clouds of the newest region and of every later one, hides
                // those of earlier regions, and keeps the newest as m_clouds for the parting or
                // hiding step.
                m_islandClouds.Visible = true;
                m_islandClouds.PlayAnim(0, true);

                m_winterClouds.Visible = false;
                m_winterClouds2.Visible = false;

                m_fallClouds.Visible = false;
                m_summerClouds.Visible = false;
                m_springClouds.Visible = false;
                m_clouds = m_islandClouds;
            }
            else if (s_markers[19].IsUnlocked() || s_markers[18].IsUnlocked() || s_markers[17].IsUnlocked() || s_markers[16].IsUnlocked())
            {
                m_newCam = m_bigCam;
                oldCam = m_fallCam;

                m_islandClouds.Visible = true;
                m_islandClouds.PlayAnim(0, true);

                m_winterClouds.Visible = true;
                m_winterClouds.PlayAnim(0, true);
                m_winterClouds2.Visible = true;
                m_winterClouds2.PlayAnim(0, true);

                m_fallClouds.Visible = false;
                m_summerClouds.Visible = false;
                m_springClouds.Visible = false;
                
                // Winter has two cloud sprites; the steps below treat the second one together with
                // the first.
                m_clouds = m_winterClouds;
            }
            else if (s_markers[15].IsUnlocked() || s_markers[14].IsUnlocked() || s_markers[13].IsUnlocked() || s_markers[12].IsUnlocked())
            {
                m_newCam = m_fallCam;
                oldCam = m_summerCam;

                m_islandClouds.Visible = true;
                m_islandClouds.PlayAnim(0, true);
                
                m_winterClouds.Visible = true;
                m_winterClouds.PlayAnim(0, true);
                m_winterClouds2.Visible = true;
                m_winterClouds2.PlayAnim(0, true);

                m_fallClouds.Visible = true;
                m_fallClouds.PlayAnim(0, true);
                
                m_summerClouds.Visible = false;
                m_springClouds.Visible = false;

                m_clouds = m_fallClouds;
            }
            else if (s_markers[11].IsUnlocked() || s_markers[10].IsUnlocked() || s_markers[9].IsUnlocked() || s_markers[8].IsUnlocked())
            {
                m_newCam = m_summerCam;
                oldCam = m_springCam;

                m_islandClouds.Visible = true;
                m_islandClouds.PlayAnim(0, true);
                
                m_winterClouds.Visible = true;
                m_winterClouds.PlayAnim(0, true);
                m_winterClouds2.Visible = true;
                m_winterClouds2.PlayAnim(0, true);
                
                m_fallClouds.Visible = true;
                m_fallClouds.PlayAnim(0, true);
                
                m_summerClouds.Visible = true;
                m_summerClouds.PlayAnim(0, true);
                
                m_springClouds.Visible = false;
                m_clouds = m_summerClouds;
            }
            else if (s_markers[7].IsUnlocked() || s_markers[6].IsUnlocked() || s_markers[5].IsUnlocked() || s_markers[4].IsUnlocked())
            {
                m_newCam = m_springCam;
                oldCam = m_beachCam;

                m_islandClouds.Visible = true;
                m_islandClouds.PlayAnim(0, true);

                m_winterClouds.Visible = true;
                m_winterClouds.PlayAnim(0, true);
                m_winterClouds2.Visible = true;
                m_winterClouds2.PlayAnim(0, true);

                m_fallClouds.Visible = true;
                m_fallClouds.PlayAnim(0, true);
                
                m_summerClouds.Visible = true;
                m_summerClouds.PlayAnim(0, true);

                m_springClouds.Visible = true;
                m_springClouds.PlayAnim(0, true);
                
                m_clouds = m_springClouds;
            }
            else
            {
                // Nothing past the beach is unlocked: every cloud layer stays, the beach camera is
                // chosen, and oldCam and m_clouds stay null, so there is no transition and nothing
                // is hidden.
                m_islandClouds.Visible = true;
                m_islandClouds.PlayAnim(0, true);

                m_winterClouds.Visible = true;
                m_winterClouds.PlayAnim(0, true);
                m_winterClouds2.Visible = true;
                m_winterClouds2.PlayAnim(0, true);

                m_fallClouds.Visible = true;
                m_fallClouds.PlayAnim(0, true);

                m_summerClouds.Visible = true;
                m_summerClouds.PlayAnim(0, true);

                m_springClouds.Visible = true;
                m_springClouds.PlayAnim(0, true);
                
                m_newCam = m_beachCam;
            }

            // Pan momentum and targets are cleared on every camera involved, so none carries
            // motion from an earlier visit.
            if (oldCam != null)
            {
                oldCam.SetPanReleased(Vector2.Zero, 0f);
                oldCam.ClearTargetPosition();
            }

            if (m_newCam != null)
            {
                m_newCam.SetPanReleased(Vector2.Zero, 0f);
                m_newCam.ClearTargetPosition();
            }

            if (m_bigCam != null)
            {
                m_bigCam.SetPanReleased(Vector2.Zero, 0f);
                m_bigCam.ClearTargetPosition();

            }
            
            // A transition needs both a positive time and a previous camera; the beach case never
            // has one.
            if (transitionTime > 0f && oldCam != null)
            {
                TransitionCamera.Instance.SetPanReleased(Vector2.Zero, 0f);
                TransitionCamera.Instance.Transition(oldCam, m_newCam, transitionTime, OnCameraTransitionFinished);

                if (m_clouds != null)
                {
                    // The parting animation plays once, not in a loop.
                    m_clouds.PlayAnim("Clouds part", false);
                    if ( m_clouds == m_winterClouds)
                        m_winterClouds2.PlayAnim("Clouds part", false);
                }
            }
            else
            {
                if (m_clouds != null)
                {
                    m_clouds.Visible = false;
                    if ( m_clouds == m_winterClouds)
                        m_winterClouds2.Visible = false;
                }
                World.Instance.Camera = m_bigCam;
                // Maps the season camera's farthest distance into the big camera's range, inverted
                // so that 1 is closest. For a big range of 10 to 50 and a season maximum of 30: 1
                // - (30 - 10) / 40 = 0.5.
                World.Instance.Camera.ZoomLevel = 1f - (m_newCam.ZoomMaxDist - m_bigCam.ZoomMinDist) / (m_bigCam.ZoomMaxDist - m_bigCam.ZoomMinDist);

                // Turns the level back into a distance for the camera's Z: with the same numbers,
                // 50 - 40 × 0.5 = 30.
                float zoomScale = World.Instance.Camera.ZoomMaxDist - (World.Instance.Camera.ZoomMaxDist - World.Instance.Camera.ZoomMinDist) * World.Instance.Camera.ZoomLevel;
                Vector3 camPos = new Vector3(m_unitIcon.Position.X, m_unitIcon.Position.Y, zoomScale);
                // Keeps the start position inside the camera extents, so an icon near the map edge
                // does not show space beyond the map.
                BoundingBox2D? extents = World.Instance.Camera.GetExtents();
                if (extents.HasValue)
                {
                    camPos.X = MathHelper.Clamp(camPos.X, extents.Value.Min.X, extents.Value.Max.X);
                    camPos.Y = MathHelper.Clamp(camPos.Y, extents.Value.Min.Y, extents.Value.Max.Y);
                }
                World.Instance.Camera.Position = camPos;
                World.Instance.Camera.SetFollowActor(m_unitIcon, Vector2.Zero, true);
            }

            // Update returns early while loading, so the camera is stepped once with zero time to
            // apply the new settings.
            if (LoadingDisplay.Instance.IsActive)
            {
                World.Instance.Camera.Update(s_zeroTime);
            }
        }
        
        /// <summary>
        /// Hands over from the transition camera: the big camera takes the final position, drops
        /// pan and target, becomes the live camera, gets the region zoom from the same formula as
        /// UpdateCamera, and follows the icon.
        /// </summary>
        private void OnCameraTransitionFinished(TransitionCamera camera)
        {
            m_bigCam.Position = camera.Position;

            m_bigCam.SetPanReleased(Vector2.Zero, 0f);
            m_bigCam.ClearTargetPosition();

            World.Instance.Camera = m_bigCam;
            World.Instance.Camera.ZoomLevel = 1f - (m_newCam.ZoomMaxDist - m_bigCam.ZoomMinDist) / (m_bigCam.ZoomMaxDist - m_bigCam.ZoomMinDist);
            World.Instance.Camera.SetFollowActor(m_unitIcon, Vector2.Zero, false);
        }

        public static void CreateLocalSession()
        {
            LeaderboardPostError = false;
        }
        
        /// <summary>
        /// Each frame, unless loading: notices trial mode ending when the platform overlay closes,
        /// keeps title music running, applies zoom and right-stick pan, steps the selection on
        /// directional input, and times the four-touch cheat.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            if (LoadingDisplay.Instance.IsActive)
            {
                return;
            }
            
            // The base update is skipped entirely during loading.
            base.Update(aTime);

            bool bGuideVisible = Platform.Instance.IsVisible;

            // Trial mode is checked again only on the frame the overlay hides. If trial has ended,
            // markers are rebuilt and the selection moves to the newest unlocked marker.
            if (m_bGuideWasVisible && ! bGuideVisible )
            {
                bool bCurTrial = Platform.Instance.IsTrialMode;
                if (m_bTrialMode && !bCurTrial)
                {
                    InitMarkers(true);
                }
                m_bTrialMode = bCurTrial;
            }
            m_bGuideWasVisible = bGuideVisible;

            if (!World.Instance.SoundManager.IsPlaying("TitleMusic") &&
                !World.Instance.SoundManager.IsPlaying("CutScene1Mix") &&
                !World.Instance.SoundManager.IsPlaying("UnlockSeason"))
            {
                World.Instance.SoundManager.PlayMusic("TitleMusic");
            }

            this.UpdatePlayerZoom((float)aTime.ElapsedGameTime.TotalSeconds);

            if (!m_bWasSelecting)
            {
                // Down or left goes to a lower index, up or right to a higher one. The helpers
                // return -1 at either end, and also when the next marker is still appearing;
                // SelectMarker ignores -1.
                if (MapIsPressingDown(GetFirstController()) || MapIsPressingLeft(GetFirstController()))
                {
                    int nextMarker = GetPrevUnlockedMarker(m_curMarkerIndex);

                    SelectMarker(nextMarker, true);
                    m_bWasSelecting = true;
                }
                else if (MapIsPressingUp(GetFirstController()) || MapIsPressingRight(GetFirstController()))
                {
                    int nextMarker = GetNextUnlockedMarker(m_curMarkerIndex);

                    SelectMarker(nextMarker, true);
                    m_bWasSelecting = true;
                }
            }
            else
            {
                // Any direction still held keeps the latch set, so holding a stick moves only one
                // marker.
                if (MapIsPressingUp(GetFirstController()) || MapIsPressingRight(GetFirstController()) ||
                    MapIsPressingDown(GetFirstController()) || MapIsPressingLeft(GetFirstController()))
                {
                    ;
                }
                else
                {
                    m_bWasSelecting = false;
                }
            }

            // Four or more touches held for more than 5 s toggle between UnlockAll and LockAll.
            // The timer only grows while at least four touches are down and is not cleared when
            // they lift, so separate holds add up toward the 5 s.
            if (UseCheat() && InputManager.Instance.NumTouches >= 4 && Enabled)
            {
                m_cheatTouchTimer += (float)aTime.ElapsedGameTime.TotalSeconds;
                if (m_cheatTouchTimer > 5.0f)
                {
                    m_cheatTouchTimer = 0f;

                    InputManager.Instance.TouchReset();

                    if (!m_bCheatUnlocked)
                    {
                        UnlockAll();

                    }
                    else
                    {
                        LockAll();
                    }

                    m_bCheatUnlocked = !m_bCheatUnlocked;
                }
            }
        }

        /// <summary>
        /// Adds the zoom velocity to the camera zoom and multiplies it by s_zoomDecay on each call;
        /// once its size is below 0.0001 it is set to 0. Any active zoom makes the camera follow
        /// the icon again, unless a transition camera is live.
        /// </summary>
        public override void UpdateZoomVelocity()
        {
            if (Math.Abs(m_zoomVelocity) > .0001f)
            {
                if (World.Instance.Camera.FollowActor != m_unitIcon)
                {
                    if ( !(World.Instance.Camera is TransitionCamera))
                        World.Instance.Camera.SetFollowActor(m_unitIcon, Vector2.Zero, true);
                }

                SetZoomLevel(m_zoomVelocity + World.Instance.Camera.ZoomLevel);
                m_zoomVelocity *= s_zoomDecay;
            }
            else
            {
                m_zoomVelocity = 0.0f;
            }
        }

        /// <summary>
        /// Up is the left stick Y above 0.5, the d-pad, or W, the Up arrow or numpad 8. A failing
        /// gamepad read is caught and ignored, so the keyboard check still runs.
        /// </summary>
        public bool MapIsPressingUp(PlayerIndex player)
        {
            if (!InputManager.ShouldProcessInput())
            {
                return false;
            }
            else
            {
                try
                {
                    GamePadState gamepadState = GamePad.GetState(player);
                    Vector2 stickDir = gamepadState.ThumbSticks.Left;
                    if (stickDir.Y > 0.5f || GamePad.GetState(player).IsButtonDown(Buttons.DPadUp))
                    {
                        return true;
                    }
                }
                catch ( Exception )
                {
                }

                return InputManager.Instance.IsKeyDown(Keys.W) || InputManager.Instance.IsKeyDown(Keys.Up) || InputManager.Instance.IsKeyDown(Keys.NumPad8);
            }
        }

        /// <summary>
        /// Down is the left stick Y below -0.5, the d-pad, or S, the Down arrow or numpad 2;
        /// gamepad errors are handled as for up.
        /// </summary>
        public bool MapIsPressingDown(PlayerIndex player)
        {
            if (!InputManager.ShouldProcessInput())
            {
                return false;
            }
            else
            {
                try
                {
                    GamePadState gamepadState = GamePad.GetState(player);
                    Vector2 stickDir = gamepadState.ThumbSticks.Left;
                    if (stickDir.Y < -0.5f || GamePad.GetState(player).IsButtonDown(Buttons.DPadDown))
                    {
                        return true;
                    }
                }
                catch ( Exception )
                {
                }

                return InputManager.Instance.IsKeyDown(Keys.S) || InputManager.Instance.IsKeyDown(Keys.Down) || InputManager.Instance.IsKeyDown(Keys.NumPad2);
            }
        }

        /// <summary>
        /// Left is the left stick X below -0.5, the d-pad, or A, the Left arrow or numpad 4.
        /// </summary>
        public bool MapIsPressingLeft(PlayerIndex player)
        {
            if (!InputManager.ShouldProcessInput())
            {
                return false;
            }
            else
            {
                try
                {
                    GamePadState gamepadState = GamePad.GetState(player);
                    Vector2 stickDir = gamepadState.ThumbSticks.Left;
                    if (stickDir.X < -0.5f || GamePad.GetState(player).IsButtonDown(Buttons.DPadLeft))
                    {
                        return true;
                    }
                }
                catch ( Exception )
                {
                }

                return InputManager.Instance.IsKeyDown(Keys.A) || InputManager.Instance.IsKeyDown(Keys.Left) || InputManager.Instance.IsKeyDown(Keys.NumPad4);
            }
        }

        /// <summary>
        /// Right is the left stick X above 0.5, the d-pad, or D, the Right arrow or numpad 6.
        /// </summary>
        public bool MapIsPressingRight(PlayerIndex player)
        {
            if (!InputManager.ShouldProcessInput())
            {
                return false;
            }
            else
            {
                try
                {
                    GamePadState gamepadState = GamePad.GetState(player);
                    Vector2 stickDir = gamepadState.ThumbSticks.Left;
                    if (stickDir.X > 0.5f || GamePad.GetState(player).IsButtonDown(Buttons.DPadRight))
                    {
                        return true;
                    }
                }
                catch ( Exception )
                {
                }

                return InputManager.Instance.IsKeyDown(Keys.D) || InputManager.Instance.IsKeyDown(Keys.Right) || InputManager.Instance.IsKeyDown(Keys.NumPad6);
            }
        }

        /// <summary>
        /// The left trigger zooms out and the right trigger zooms in, scaled by how far the trigger
        /// is pressed; the left one wins if both are down. A right-stick click clears the camera
        /// offset. Right-stick input outside the dead zone pans by CAM_SPEED / (1 + 5 × zoom) × dt,
        /// so panning slows as the view closes in; full deflection at zoom 0 with dt 0.016 s moves
        /// 0.8 units.
        /// </summary>
        protected void UpdatePlayerZoom(float dt)
        {
            PlayerIndex player = GetFirstController();

			if(GamePad.GetState(player).IsButtonDown(Buttons.LeftTrigger))
			{
				m_zoomVelocity = dt * s_zoomFactor * -GamePad.GetState(player).Triggers.Left;
			}
			else if(GamePad.GetState(player).IsButtonDown(Buttons.RightTrigger))
			{
				m_zoomVelocity = dt * s_zoomFactor * GamePad.GetState(player).Triggers.Right;
			}
            UpdateZoomVelocity();

            if (GamePad.GetState(player).IsButtonDown(Buttons.RightStick))
            {
                World.Instance.Camera.ClearOffset();
            }

            Vector2 rightThumbStick = GamePad.GetState(player).ThumbSticks.Right;
            float rtsLen = rightThumbStick.Length();
            if (rtsLen >= InputManager.STICK_DEAD_ZONE)
            {
                Vector2 offset = rightThumbStick * (CAM_SPEED / (1 + 5f * World.Instance.Camera.ZoomLevel) * dt);
                World.Instance.Camera.AddOffset(offset);
            }         
        }

        /// <summary>
        /// Set by UnlockNext when a trial player wins index 1. BkgdLoadCompleted queues the buy
        /// dialog once and clears it.
        /// </summary>
        private bool m_bDemoOver;

        /// <summary>
        /// Set from outside when the signed-in profile changes. The next Start reads it and clears
        /// it.
        /// </summary>
        public static bool SignInChanged = false;

        /// <summary>
        /// Undoes BkgdLoadCompleted. It reinstalls the previous camera, aborts an unfinished load,
        /// removes map actors and UI from the world, and unbinds every input delegate bound there.
        /// </summary>
        public override void Stop()
        {
            m_bExiting = true;

            TBSMouseCursor.Instance.Cursor = TBSMouseCursor.CursorType.Normal;

            World.Instance.Camera.SetFollowActor(null, Vector2.UnitX, false);
            World.Instance.Camera = m_oldCam;

            if (LoadingDisplay.Instance.IsActive)
            {
                LoadingDisplay.Instance.AbortLoad();
                // A null icon makes the next Start take the full loading path again.
                m_unitIcon = null;
            }

            if (m_mapFileData != null)
            {
                for (int i = 0; i < m_mapFileData.Actors.Count; ++i)
                {
                    Actor a = m_mapFileData.Actors[i] as Actor;
                    if (a != null)
                    {
                        World.Instance.Remove(a);
                    }
                }
            }

            World.Instance.Remove(m_startLabel);
            World.Instance.Remove(m_backLabel);
            World.Instance.Remove(m_statsLabel);
            World.Instance.Remove(m_mapInfo);
            World.Instance.Remove(m_unitIcon);
            World.Instance.Remove(m_unitPoof);
            World.Instance.Remove(m_campaignInfo);
            if ( m_progressLabel != null)
                m_progressLabel.Remove();

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnConfirmButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, OnStatsButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.LeftShoulder, OnConfirmButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.LeftTrigger, OnCancelButton, this);

            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnConfirmKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnConfirmKey, this);

            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnCancelKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.B, OnCancelKey, this);

			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.X, OnStatsKey, this);

			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemPlus, OnZoomInKeyDown, this);
			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Add, OnZoomInKeyDown, this);
			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.OemMinus, OnZoomOutKeyDown, this);
			InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Subtract, OnZoomOutKeyDown, this);

            if (UseCheat())
            {
                InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnCheatButton, this);
            }

            base.Stop();
        }

        private int m_cheatPressCount;
        private float m_cheatTouchTimer;
        private bool m_bCheatUnlocked;
        /// <summary>
        /// Five Start presses from the first controller toggle between UnlockAll and LockAll. The
        /// count is not cleared over time, only when it fires or when the map loads again, so
        /// presses add up over a visit.
        /// </summary>
        private void OnCheatButton(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive || controllerIndex != (int)GetFirstController())
            {
                return;
            }

            ++m_cheatPressCount;

            if (m_cheatPressCount >= 5)
            {
                if (!m_bCheatUnlocked)
                {
                    UnlockAll();

                }
                else
                {
                    LockAll();
                }

                m_cheatPressCount = 0;
                m_bCheatUnlocked = !m_bCheatUnlocked;
            }
        }

        /// <summary>
        /// Gamepad handlers act only for the first controller. The keyboard handlers below have no
        /// controller check.
        /// </summary>
        private void OnConfirmButton(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive || controllerIndex != (int)GetFirstController())
            {
                return;
            }
            StartLevel();
        }

        private void OnConfirmKey(object o, Keys k)
        {
            if ( !Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            }
            StartLevel();
        }

        private void OnStatsButton(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive || controllerIndex != (int)GetFirstController())
            {
                return;
            }
            Stats();
        }

        private void OnStatsKey(object o, Keys k)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            }
            Stats();
        }

        /// <summary>
        /// Opens the game-over stats dialog with a null first argument and true as the second.
        /// </summary>
        private void Stats()
        {
			World.Instance.SoundManager.PlayInGameSound("2D_MenuSelect", this);
			
            World.Instance.GameManager.AddDialog(DialogSPGameOver.Create(null, true));
        }

        /// <summary>
        /// Goes back to the single-player select screen; Stop then tears this screen down.
        /// </summary>
        private void OnCancelButton(object o, InputManager.GamePadButton b, int controllerIndex)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive || controllerIndex != (int)GetFirstController())
            {
                return;
            }
			
			World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", this);
			
            World.Instance.GameManager.MoveTo("SinglePlayerSelect");
        }

        private void OnCancelKey(object o, Keys k)
        {
            if (!Enabled || LoadingDisplay.Instance.IsActive)
            {
                return;
            } 
			
			World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", this);
			
            World.Instance.GameManager.MoveTo("SinglePlayerSelect");
        }

        /// <summary>
        /// Called after a campaign level is won. It unlocks the next index, requests a camera
        /// transition when the win opens a new region for the first time, records best time and
        /// rounds for the difficulty played, grants gold skulls whose objectives are met, awards
        /// achievements, resets skull progress and saves.
        /// </summary>
        public static void UnlockNext(UnitOwner player)
        {
            ScreenWorldMap map = World.Instance.GameManager.GetScreen("WorldMap") as ScreenWorldMap;

            if (map == null)
            {
                return;
            }
            // The level just played is the current selection, so the next index is one higher.
            int nextLevel = map.m_curMarkerIndex + 1;
            bool bTrialMode = World.Instance.GameManager.IsGamerServiceInitialized && Platform.Instance.IsTrialMode;

            // In trial only index 1 can be unlocked this way. Winning marker 0 unlocks 1; winning
            // marker 1 in trial unlocks nothing and ends the demo instead.
            if (bTrialMode == false || nextLevel == 1)
            {
                if (nextLevel >= 0 && nextLevel < TBSOptionsCampaign.Instance.CampaignData.Length)
                    TBSOptionsCampaign.Instance.CampaignData[nextLevel].m_bUnlocked = true;
            }


            if (!bTrialMode)
            {
                // Indices 4, 8, 12, 16 and 20 are the first level of each region. The transition
                // is requested only if the level just won had no result on either difficulty;
                // these values are read before this win is recorded below, so replaying a level
                // does not repeat the transition.
                if (nextLevel == 4 || nextLevel == 8 || nextLevel == 12 || nextLevel == 16 || (nextLevel == 20 && HasExpansionIsland()))
                {
                    if (TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestRounds < 0
                        && TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestRoundsCasual < 0)
                        map.m_bTransitionCam = true;
                }
            }

            if (bTrialMode && nextLevel == 2)
            {
                map.m_bDemoOver = true;
            }

            TerritoryMap territoryMap = Map.Instance.CurrentPage as TerritoryMap;
            if (map.m_curMarkerIndex >= 0 && map.m_curMarkerIndex < TBSOptionsCampaign.Instance.CampaignData.Length)
            {
                float time = MapPlayTimer.Instance.Time;
                // Casual records are used when casual was used during the map or the difficulty
                // setting is Casual. A negative stored value means no record, so the first result
                // is always stored.
                if (territoryMap != null && territoryMap.UsedCasual || TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Casual)
                {
                    if (time < TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestTimeCasual ||
                        TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestTimeCasual < 0)
                    {
                        TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestTimeCasual = time;
                    }
                    // Round records need the territory map; without it, only the time is stored.
                    if (territoryMap != null && (territoryMap.RoundNumber < TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestRoundsCasual ||
                        TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestRoundsCasual < 0))
                    {
                        TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestRoundsCasual = territoryMap.RoundNumber;
                    }
                }
                else
                {
                    // Normal records follow the same rule: keep the lower value, or the first one.
                    if (time < TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestTime ||
                        TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestTime < 0)
                    {
                        TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestTime = time;
                    }
                    if (territoryMap != null)
                    {
                        if (territoryMap.RoundNumber < TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestRounds ||
                            TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestRounds < 0)
                        {
                            TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_bestRounds = territoryMap.RoundNumber;
                        }
                    }
                }

                // Set for any objective met in this run, even one already held, so the achievement
                // checks run again.
                bool bGotNewGoldSkull = false;

                // Each objective is checked against this run's end state; a skull is only ever
                // set, never cleared.
                for (int i = 0; i < ScreenWorldMap.s_markers[map.m_curMarkerIndex].m_objectives.Length; ++i)
                {
                    if (ScreenWorldMap.s_markers[map.m_curMarkerIndex].m_objectives[i] != GoldSkullType.INVALID &&
                        map.GoldSkullUnlocked(ScreenWorldMap.s_markers[map.m_curMarkerIndex].m_objectives[i],player))
                    {
                        if (!TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_goldSkulls[i])
                        {
                            TBSOptionsCampaign.Instance.CampaignData[map.m_curMarkerIndex].m_goldSkulls[i] = true;
                            // This only flags slot i. The info window receives it during the next
                            // BkgdLoadCompleted.
                            map.UnlockGoldSkull(i);
                        }

                        bGotNewGoldSkull = true;
                    }
                }

                float totalTime;
                float totalTimeCasual;
                int numSkulls;
                int allSkulls;

                map.UpdateCampaignInfo(out totalTime, out totalTimeCasual, out numSkulls, out allSkulls);

                if (bGotNewGoldSkull)
                {
                    // Thresholds of 15, 30 and 60 skulls are checked separately, so a single win
                    // can award more than one of them.
                    if (numSkulls >= 15)
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.GOLDSKULLS_15);
                    }
                    if (numSkulls >= 30)
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.GOLDSKULLS_30);
                    }
                    if (numSkulls >= 60)
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.GOLDSKULLS_60);
                    }
                    // allSkulls is the number of campaign entries × 3, from UpdateCampaignInfo.
                    if (numSkulls == allSkulls)
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.GOLDSKULLS_ALL_BONEIFIED_ED);
                    }
                }


                if (!bTrialMode)
                {
                    // Counts maps completed on normal only.
                    int numCompleted = 0;
                    for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length; ++i)
                    {
                        if (TBSOptionsCampaign.Instance.CampaignData[i].m_bestRounds >= 0)
                        {
                            ++numCompleted;
                        }
                    }

                    // Needs every map completed on normal, with a summed best time under 240 × 60
                    // = 14400 s, four hours.
                    if (TBSOptionsCampaign.Instance.CampaignData.Length == numCompleted && totalTime < 240 * 60)
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.TOTAL_TIME_LESS_THAN_X);
                    }

                    // Each call checks the block of four that starts at the given index, the first
                    // level of each region.
                    if (CompletedSeasonOnNormal(0))
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.COMPLETE_BEACH);
                    }

                    if (CompletedSeasonOnNormal(4))
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.COMPLETE_SPRING);
                    }

                    if (CompletedSeasonOnNormal(8))
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.COMPLETE_SUMMER);
                    }

                    if (CompletedSeasonOnNormal(12))
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.COMPLETE_FALL);
                    }
                    if (CompletedSeasonOnNormal(16))
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.COMPLETE_WINTER);
                    }
                    if (CompletedSeasonOnNormal(20))
                    {
                        AchievementManager.Instance.AwardAchievement(AchievementType.COMPLETE_ISLAND);
                    }
                }
            }

            ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.Reset();

            // Progress is saved under the script file name, or under the played map's file name
            // when the script has none.
            if (territoryMap != null && territoryMap.SaveProgress)
            {
                TBSOptionsCampaign.Instance.SaveProgress(territoryMap.ScriptFileName == null ? ScreenPlayLevel.MapFileName : territoryMap.ScriptFileName, player);
            }
            // Trial and full game save through different calls.
            if (bTrialMode)
            {
                TBSOptionsCampaign.SaveCloudTrial();
            }
            else
            {
                TBSOptionsCampaign.Save();
            }
        }

        /// <summary>
        /// True when each of the four entries starting at firstSeasonLevel has a normal best time
        /// of 0 or more. The range is cut at the end of the array, so a start at or past the end
        /// checks nothing and gives true. Without campaign options it gives false.
        /// </summary>
        public static bool CompletedSeasonOnNormal(int firstSeasonLevel)
        {
            if (TBSOptionsCampaign.Instance != null)
            {
                for (int i = firstSeasonLevel, limit = Math.Min(firstSeasonLevel + 4, TBSOptionsCampaign.Instance.CampaignData.Length); i < limit; ++i)
                {
                    if (TBSOptionsCampaign.Instance.CampaignData[i].m_bestTime < 0)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Posts aggregate scores when a gamer is given, a map is selected and the online service
        /// is available; then, for the current map, it posts the time in milliseconds with stats
        /// packed into a custom value. Playtime boards are skipped when the total time is 0 or
        /// less.
        /// </summary>
        public static void WriteLeaderboards(Gamer gamer, int completionNormal, int completionCasual, int aggregateCompletion, int totalSkulls, int totalTime, int totalTimeCasual, TerritoryMap map)
        {
            int playtimeScore = DialogLeaderboards.CalcPlayTimeScore(completionNormal, totalTime);
            int playtimeScoreCasual = DialogLeaderboards.CalcPlayTimeScore(completionCasual, totalTimeCasual);
            
            if (gamer != null)
            {
                // A map index below 0 means no selection, and nothing is posted.
                int mapIndex = ScreenWorldMap.CurrentMapIndex;
                if (mapIndex >= 0 && Guide.LiveAvailable)
                {
                    GameHelper.Instance.UpdateScore(DialogLeaderboards.leaderboardMapping[DialogLeaderboards.LeaderboardType.COMPLETION], aggregateCompletion, "");
                    GameHelper.Instance.UpdateScore(DialogLeaderboards.leaderboardMapping[DialogLeaderboards.LeaderboardType.GOLDSKULLS], totalSkulls, "");
                    if (totalTime > 0)
                    {
                        GameHelper.Instance.UpdateScore(DialogLeaderboards.leaderboardMapping[DialogLeaderboards.LeaderboardType.PLAYTIME], playtimeScore, "");
                    }
                    if (totalTimeCasual > 0)
                    {
                        GameHelper.Instance.UpdateScore(DialogLeaderboards.leaderboardMapping[DialogLeaderboards.LeaderboardType.PLAYTIME_CASUAL], playtimeScoreCasual, "");
                    }
                    
                    // The per-map board depends on the map index and on whether casual was used.
                    DialogLeaderboards.LeaderboardType eLeaderboard = DialogLeaderboards.GetTypeFromMapIdx(mapIndex, map.UsedCasual);
                    if (DialogLeaderboards.leaderboardMapping.ContainsKey(eLeaderboard))
                    {
                        string scoreId = DialogLeaderboards.leaderboardMapping[eLeaderboard];
                        TBSPlayer player = TBSPlayerList.Instance.GetPlayerByGamer(gamer);
                        StatManager playerStats = null;
                        if (player != null && player.UnitOwner != null)
                        {
                            playerStats = player.UnitOwner.StatManager;
                        }
                        
                        if (map != null && playerStats != null)
                        {
                            // Seven stats are packed into 64 bits, one byte each, starting at the
                            // low byte: skulls eaten, demons, kills, deaths, alive units, rice /
                            // 25, round. Each is masked to 0-255, so 300 kills store as 44 and
                            // 1000 rice stores as 40.
                            UInt64 customVal = (UInt64)(map.NumSkullsEaten[0] & 0xFF);
                            customVal |= (UInt64)((playerStats.GetStat("Demons") & 0xFF) << 8);
                            customVal |= (UInt64)((map.NumKills[0] & 0xFF) << 16);
                            // From here on each value is widened to 64 bits before shifting. A
                            // 32-bit shift count wraps modulo 32, so without the widening the
                            // 32-bit and 40-bit shifts would land back on the low bytes.
                            customVal |= ((UInt64)(map.NumDeaths[0] & 0xFF)) << 24;
                            customVal |= ((UInt64)((playerStats.Owner.AliveUnits.Count) & 0xFF)) << 32;
                            customVal |= ((UInt64)((playerStats.Owner.Rice / 25) & 0xFF)) << 40;
                            customVal |= ((UInt64)(map.RoundNumber & 0xFF)) << 48;
                            // Score is the level timer in milliseconds: 123.4 s posts 123400.
                            GameHelper.Instance.UpdateScore(scoreId, (long)(1000 * MapPlayTimer.Instance.Time), customVal.ToString());
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Makes sure a second player entry exists. It shares the first player's controller, gets
        /// the first player's Army value plus one, and is confirmed.
        /// </summary>
        private void SetupOpponent()
        {
            TBSPlayer player = null;
            if (TBSPlayerList.Instance.Players.Count == 1)
            {
                player = new TBSPlayer();
                TBSPlayerList.Instance.AddPlayer(player);
            }
            else
            {
                player = TBSPlayerList.Instance.Players[1];
            }
           
            player.ControllerIndex = TBSPlayerList.Instance.Players[0].ControllerIndex;
            player.Army = TBSPlayerList.Instance.Players[0].Army + 1;
            player.State = TBSPlayer.PlayerState.CONFIRMED;
        }

        /// <summary>
        /// Sets the campaign match rules (deathmatch, two armies, no time limit, no starting rice)
        /// and loads the selected level's path.
        /// </summary>
        private void StartLevel()
        {
            ScreenPlayLevel.InCampaignMode = true;
            ScreenPlayLevel.Game = ScreenPlayLevel.GameType.DeathMatch;
            
            ScreenPlayLevel.NumArmies = 2;
            ScreenPlayLevel.TimeLimit = ScreenPlayLevel.RoundTime.None;
            ScreenPlayLevel.StartingRice = 0;

            World.Instance.SoundManager.PlayInGameSound("2D_MenuSelect", this);			
            TBSPlayerList.Instance.EnterLoadGame();
            TBSGameManager.LoadMap(ScreenWorldMap.s_mapList[AngelXNA.Util.MathUtil.Clamp( m_curMarkerIndex, 0, ScreenWorldMap.s_mapList.Count)].m_name);
        }

        /// <summary>
        /// Moves the selection to index. The old marker goes back to Unlocked and the new one
        /// becomes Selected and fills the info window. Crossing the 19/20 boundary tints the icon
        /// again, with a poof for player choices. Player choices reset zoom and make the icon walk;
        /// other calls snap it. Indices outside the list, -1 included, are ignored.
        /// </summary>
        private void SelectMarker(int index, bool bPlayerSelected)
        {
            if (index < 0 || index >= ScreenWorldMap.s_markers.Count)
                return;

            if (m_curMarkerIndex >= 0 && m_curMarkerIndex < ScreenWorldMap.s_markers.Count)
            {
                // Same rule as in InitMarkers, so the old marker gets the same third flag it had
                // there.
                bool bUnlockAfterPause = ((TBSOptionsCampaign.Instance.CampaignData[m_curMarkerIndex].m_bestRounds < 0 ||
                                                  TBSOptionsCampaign.Instance.CampaignData[m_curMarkerIndex].m_bestRoundsCasual < 0) &&
                                                  GetHighestUnlockedMap() == m_curMarkerIndex);
                ScreenWorldMap.s_markers[m_curMarkerIndex].SetState(WorldMapMarker.StateType.Unlocked,false, !bUnlockAfterPause);
            }

            bool bShogunChanged = false;
            bool bGeneralChanged = false;


            // Crossing into the island range switches to the shogun tint; crossing back switches
            // to the general tint.
            if (m_curMarkerIndex < 20 && index >= 20)
                bShogunChanged = true;
            else if (m_curMarkerIndex >= 20 && index < 20)
                bGeneralChanged = true;

            m_curMarkerIndex = index;

            if (m_unitIcon != null)
            {
                if (bShogunChanged)
                    UnitArchetypes.P1ShogunYoko.TintUnit(m_unitIcon.SpriteObject, UnitArchetype.TeamColor.Red);
                else if (bGeneralChanged)
                    UnitArchetypes.P1General.TintUnit(m_unitIcon.SpriteObject, UnitArchetype.TeamColor.Red);
            }

            if (m_progressLabel != null)
            {
                m_progressLabel.Visible = m_curMarkerIndex >= 20;
            }

            if (m_curMarkerIndex >= 0 && m_curMarkerIndex < ScreenWorldMap.s_markers.Count && m_curMarkerIndex < ScreenWorldMap.s_mapList.Count)
            {
                if (bPlayerSelected)
                {
                    // The poof plays only when a player choice crosses the 19/20 boundary.
                    if ( bShogunChanged || bGeneralChanged)
                    {
                        m_unitPoof.Visible = true;
                        // Placed on the new marker, offset by -0.2 on Y.
                        m_unitPoof.Position = ScreenWorldMap.s_markers[m_curMarkerIndex].Position + new Vector2(0f, -0.2f);
                        m_unitPoof.PlayAnim("poof", false);
                    }
                }

                ScreenWorldMap.s_markers[m_curMarkerIndex].State = WorldMapMarker.StateType.Selected;
                if (m_mapInfo != null)
                {
                    m_mapInfo.SetMap(ScreenWorldMap.s_mapList[m_curMarkerIndex].m_desc,
                        TBSOptionsCampaign.Instance.CampaignData[m_curMarkerIndex],
                        ScreenWorldMap.s_markers[m_curMarkerIndex].m_objectives);
                }
            }

            if (bPlayerSelected)
            {
                World.Instance.SoundManager.PlayInGameSound("2D_MenuHighlight", this);
                // Each player pick replaces the current zoom with CAM_ZOOM_LEVEL.
                World.Instance.Camera.ZoomLevel = CAM_ZOOM_LEVEL;

                // Picks the icon up again as the follow target if panning or another step changed
                // it, but never while a transition camera is live.
                if (World.Instance.Camera.FollowActor != m_unitIcon)
                {
                    if ( !(World.Instance.Camera is TransitionCamera))
                        World.Instance.Camera.SetFollowActor(m_unitIcon, Vector2.Zero, true);
                }

                if (m_unitIcon != null)
                {
                    // The icon walks there, one marker at a time.
                    m_unitIcon.GoalMarker = m_curMarkerIndex;
                }
            }
            else
            {
                // Snap to marker position
                if (m_curMarkerIndex >= 0 && m_curMarkerIndex < ScreenWorldMap.s_markers.Count)
                {
                    // Snap path: the icon is placed on the marker with nothing left to walk.
                    if (m_unitIcon != null)
                    {
                        m_unitIcon.CurrentMarker = m_curMarkerIndex;
                        m_unitIcon.GoalMarker = m_curMarkerIndex;
                        m_unitIcon.Position = ScreenWorldMap.s_markers[m_curMarkerIndex].Position;

                        // Facing is reset to +X with a negative X size, the pair UnitIcon.Update
                        // uses for travel toward +X.
                        if (m_unitIcon.AnimSM != null)
                            m_unitIcon.AnimSM.Direction = Vector2.UnitX;
                        m_unitIcon.Size = new Vector2(-Math.Abs(m_unitIcon.Size.X), m_unitIcon.Size.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Used when a tap misses every marker. It decides whether the point lies toward the lower
        /// or the higher selectable neighbour of the current marker, by projecting it onto the line
        /// joining them, and returns that neighbour's index or -1.
        /// </summary>
        public int GetMarkerNearPoint(Vector2 screenCoordinates)
        {
            int nearMarker = -1;

            Vector2 worldPos = World.Instance.Camera.ScreenToWorld(screenCoordinates);

            float LineLength, t, Distance;

            // Despite their names, next ends up as the lower neighbour (index - 1) and last as the
            // higher one (index + 1); each stays equal to the current index when that neighbour is
            // Locked or Secret.
            int prev = m_curMarkerIndex;
            int next = prev;
            int last = prev;

            if (prev > 0 && ScreenWorldMap.s_markers[prev - 1].State != WorldMapMarker.StateType.Locked && ScreenWorldMap.s_markers[prev - 1].State != WorldMapMarker.StateType.Secret)
            {
                next = prev - 1;
            }

            if (prev < ScreenWorldMap.s_markers.Count - 1 && ScreenWorldMap.s_markers[prev + 1].State != WorldMapMarker.StateType.Locked && ScreenWorldMap.s_markers[prev + 1].State != WorldMapMarker.StateType.Secret)
            {
                last = prev + 1;
            }


            // All positions are measured from the lower neighbour, which is the current marker
            // itself when there is no lower one.
            Vector2 curPos = ScreenWorldMap.s_markers[prev].Position;
            Vector2 nextPos = ScreenWorldMap.s_markers[next].Position;
            Vector2 lastPos = ScreenWorldMap.s_markers[last].Position;

            // Put the position in the line space
            Vector2 toMouse = worldPos - nextPos;
            curPos -= nextPos; 
            lastPos -= nextPos; 

            // Length of the line from the lower end to the higher end; every projection below is
            // divided by it.
            LineLength = lastPos.Length();

            // No lower neighbour: the line runs from the current marker to the higher one, and the
            // point's projection onto that line decides.
            if (next == prev)
            {
                Distance = Vector2.Dot(toMouse, lastPos) / LineLength;
            }
            else if (last == prev)
            {
                Distance = Vector2.Dot(toMouse, lastPos) / LineLength;
            }
            else
            {
                // Both neighbours exist: t is where the current marker projects onto the
                // lower-to-higher line, clamped to that segment.
                t = Vector2.Dot(curPos, lastPos) / LineLength;
                t = MathUtil.Clamp(t, 0f, LineLength);
                Vector2 laneOffset = lastPos / LineLength * t;

                // Moving the origin to that projected point splits the line at the current marker.
                // For lower (0,0), higher (10,0), current (4,3) and a tap at (2,1): the origin
                // moves to (4,0), the result is -2 × 6 / 10 = -1.2, and the lower neighbour is
                // chosen.
                lastPos -= laneOffset; 
                toMouse -= laneOffset; 

                Distance = Vector2.Dot(toMouse, lastPos) / LineLength;
            }

            // With only a higher neighbour, any positive projection selects it.
            if (next == prev)
            {
                if (Distance > 0)
                {
                    nearMarker = last;
                }
            }
            else if (last == prev)
            {
                // With only a lower neighbour, a projection short of the current marker selects
                // it.
                if (Distance < LineLength)
                {
                    nearMarker = next;
                }
            }
            else
            {
                
                // With both, the sign picks the side; exactly 0 selects nothing.
                if (Distance < 0)
                {
                    nearMarker = next;
                }
                else if (Distance > 0)
                {
                    nearMarker = last;
                }
            }


            return nearMarker;
        }

        /// <summary>
        /// Returns the first higher index that is not Locked; Secret counts as reachable here. It
        /// returns -1 when there is none, or when that marker is still in its appear animation, so
        /// the player cannot step onto a marker while it is being revealed.
        /// </summary>
        private int GetNextUnlockedMarker(int index)
        {
            for (int i = index + 1; i < ScreenWorldMap.s_markers.Count; ++i)
            {
                if (ScreenWorldMap.s_markers[i].State != WorldMapMarker.StateType.Locked)
                {
                    if (ScreenWorldMap.s_markers[i].AnimSM.IsInState("appear"))
                        return -1;
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first lower index that is not Locked, or -1. It has no appear check, because
        /// lower markers have already been revealed.
        /// </summary>
        private int GetPrevUnlockedMarker(int index)
        {
            for (int i = index - 1; i >= 0; --i)
            {
                if (ScreenWorldMap.s_markers[i].State != WorldMapMarker.StateType.Locked)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The hit box is the marker position ± its full bounding-box width and height, twice the
        /// marker's size on each axis. The first selectable marker in index order wins.
        /// </summary>
        public int GetMarkerAtPoint(Vector2 screenCoordinates)
        {
            Vector2 worldPos = World.Instance.Camera.ScreenToWorld(screenCoordinates);
            for (int i = 0; i < ScreenWorldMap.s_markers.Count; ++i)
            {
                if (ScreenWorldMap.s_markers[i].State != WorldMapMarker.StateType.Locked && ScreenWorldMap.s_markers[i].State != WorldMapMarker.StateType.Secret)
                {
                    float adjX = ScreenWorldMap.s_markers[i].BoundingBox.Max.X - ScreenWorldMap.s_markers[i].BoundingBox.Min.X;
                    float adjY = ScreenWorldMap.s_markers[i].BoundingBox.Max.Y - ScreenWorldMap.s_markers[i].BoundingBox.Min.Y;
                    Vector2 adjust = new Vector2(adjX, adjY);
                    BoundingBox2D mouseBounds = new BoundingBox2D(ScreenWorldMap.s_markers[i].Position - adjust,ScreenWorldMap.s_markers[i].Position + adjust);
                    if (mouseBounds.Contains(worldPos))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// For the left button, the start, back and stats buttons are tried first (start only while
        /// it is enabled), then a marker hit; otherwise a map drag begins. The right button
        /// anywhere goes back.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled)
                return false;

            if (button == InputManager.MouseButton.Left)
            {
                {
                    if (m_startLabel.Enabled)
                    {
                        BoundingBox2D scaledInnerScreenBoundingBox = m_startLabel.ResolutionAdjustedScreenBoundingBox;

                        if (scaledInnerScreenBoundingBox.Contains(screenCoordinates))
                        {
                            OnConfirmKey(this, Keys.Enter);
                            return true;
                        }
                    }
                }

                {
                    BoundingBox2D scaledInnerScreenBoundingBox = m_backLabel.ResolutionAdjustedScreenBoundingBox;

                    if (scaledInnerScreenBoundingBox.Contains(screenCoordinates))
                    {
                        OnCancelKey(this, Keys.Escape);
                        return true;
                    }
                }

                {
                    BoundingBox2D scaledInnerScreenBoundingBox = m_statsLabel.ResolutionAdjustedScreenBoundingBox;

                    if (scaledInnerScreenBoundingBox.Contains(screenCoordinates))
                    {
                        // The key argument is not read by the stats handler.
                        OnStatsKey(this, Keys.C);
                        return true;
                    }
                }

                int markerAt = GetMarkerAtPoint(screenCoordinates);
                if (markerAt > -1)
                {
                    SelectMarker(markerAt, true);
                    return true;
                }
                else
                {
                    // A press on empty map becomes a drag, and the press point is kept for the tap
                    // test on release.
                    TBSMouseCursor.Instance.Cursor = TBSMouseCursor.CursorType.MapScrollActive;
                    m_bMapScrollGrab = true;
                    m_mouseGrabPos = screenCoordinates;
                    m_mouseDragStartPos = m_mouseGrabPos;
                }
            }
            else if (button == InputManager.MouseButton.Right)
            {
                OnCancelKey(this, Keys.Escape);
                return true;
            }

            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Runs on every mouse up while enabled. It hands the camera the total pointer travel since
        /// the press, converted to world units, as a pan release with this frame's time. A release
        /// exactly at the press point that hits no marker counts as a tap near the path.
        /// </summary>
        public override bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled)
                return false;

            Vector2 mousePos = InputManager.Instance.GetMousePosition();
            Vector2 posDif = mousePos - m_mouseGrabPos;
            
            Vector2 mapAmt = World.Instance.Camera.ScreenSizeToWorldSize(posDif);
            // Only the X component is negated before the release is passed to the camera.
            mapAmt.X = -mapAmt.X;

            World.Instance.Camera.SetPanReleased(mapAmt,  World.Instance.GetDT());
            m_bMapScrollGrab = false;

            if (GetMarkerAtPoint(screenCoordinates) == -1 && m_mouseDragStartPos == screenCoordinates)
            {
                int markerNear = GetMarkerNearPoint(screenCoordinates);
                if (markerNear != -1)
                {
                    SelectMarker(markerNear, true);
                    return true;
                }
            }

            return base.MouseUpEvent(screenCoordinates, button);
        }

        /// <summary>
        /// The delta is clamped to ±200 and scaled, so 200 or more sets the velocity to 0.1 ×
        /// s_zoomFactor, and 120 gives 0.06 × s_zoomFactor. A delta of 0 keeps the previous
        /// velocity. The event always counts as handled while enabled.
        /// </summary>
        public override bool MouseWheelEvent(int scrollValue, int delta)
        {
            if (!Enabled)
                return false;
            
            if (delta > 0)
				m_zoomVelocity = 0.1f * s_zoomFactor * MathUtil.Clamp(delta, 0, 200) / 200f;
			else if (delta < 0)
				m_zoomVelocity = 0.1f * s_zoomFactor * MathUtil.Clamp(delta, -200, 0) / 200f;
            UpdateZoomVelocity();
            
            return true;
        }
        
        /// <summary>
        /// Picks the cursor: the grab cursor while dragging, the normal cursor over buttons or over
        /// a selectable marker, and scroll-available elsewhere. Over a button the motion is also
        /// passed on to the base class.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            if (!Enabled)
                return false;

            if (!m_bExiting)
            {

                // update cursor if we are over the element
                if (m_bMapScrollGrab)
                {
                    TBSMouseCursor.Instance.Cursor = TBSMouseCursor.CursorType.MapScrollActive;
                    return true;
                }
                else if (m_startLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) ||
                    m_backLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates) ||
                    m_statsLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    TBSMouseCursor.Instance.Cursor = TBSMouseCursor.CursorType.Normal;
                }
                else
                {
                    bool bFoundOn = false;
                    // Uses the same doubled hit box as GetMarkerAtPoint.
                    Vector2 worldPos = World.Instance.Camera.ScreenToWorld(screenCoordinates);
                    for (int i = 0; i < ScreenWorldMap.s_markers.Count; ++i)
                    {
                        if (ScreenWorldMap.s_markers[i].State != WorldMapMarker.StateType.Locked && ScreenWorldMap.s_markers[i].State != WorldMapMarker.StateType.Secret)
                        {
                            float adjX = ScreenWorldMap.s_markers[i].BoundingBox.Max.X - ScreenWorldMap.s_markers[i].BoundingBox.Min.X;
                            float adjY = ScreenWorldMap.s_markers[i].BoundingBox.Max.Y - ScreenWorldMap.s_markers[i].BoundingBox.Min.Y;
                            Vector2 adjust = new Vector2(adjX, adjY);
                            BoundingBox2D mouseBounds = new BoundingBox2D(ScreenWorldMap.s_markers[i].Position - adjust, ScreenWorldMap.s_markers[i].Position + adjust);
                            if (mouseBounds.Contains(worldPos))
                            {
                                bFoundOn = true;
                                break;
                            }
                            
                        }
                    }

                    if (bFoundOn)
                    {
                        TBSMouseCursor.Instance.Cursor = TBSMouseCursor.CursorType.Normal;
                    }
                    else
                    {
                        TBSMouseCursor.Instance.Cursor = TBSMouseCursor.CursorType.MapScrollAvailable;
                    }

                    return true;
                }
            }

            return base.MouseMotionEvent(screenCoordinates);
        }

        /// <summary>
        /// Only the marker the icon currently stands on reacts, by being selected again and
        /// starting its level. A double click on a marker the icon is still walking to does nothing
        /// here, because CurrentMarker changes only on arrival.
        /// </summary>
        public override bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (!Enabled)
                return false;

            if (button == InputManager.MouseButton.Left)
            {
                Vector2 worldPos = World.Instance.Camera.ScreenToWorld(screenCoordinates);
                for (int i = 0; i < ScreenWorldMap.s_markers.Count; ++i)
                {
                    if (ScreenWorldMap.s_markers[i].State != WorldMapMarker.StateType.Locked && 
                        ScreenWorldMap.s_markers[i].State != WorldMapMarker.StateType.Secret &&
                        m_unitIcon.CurrentMarker == i)
                    {
                        float adjX = ScreenWorldMap.s_markers[i].BoundingBox.Max.X - ScreenWorldMap.s_markers[i].BoundingBox.Min.X;
                        float adjY = ScreenWorldMap.s_markers[i].BoundingBox.Max.Y - ScreenWorldMap.s_markers[i].BoundingBox.Min.Y;
                        Vector2 adjust = new Vector2(adjX, adjY);
                        BoundingBox2D mouseBounds = new BoundingBox2D(ScreenWorldMap.s_markers[i].Position - adjust, ScreenWorldMap.s_markers[i].Position + adjust);
                        if (mouseBounds.Contains(worldPos))
                        {
                            SelectMarker(i, true);
                            OnConfirmKey(this, Keys.Enter);
                            return true;
                        }

                    }
                }
            }

            return base.MouseDoubleClickEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Stops pan momentum unless the user is already panning, then records which button the
        /// touch started on, if any. Touches elsewhere go to the base class.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            if (!World.Instance.Camera.IsUserPanning)
            {
                World.Instance.Camera.SetPanReleased(Vector2.Zero, 0);
            }

            if (m_startLabel.Enabled)
            {
                BoundingBox2D scaledInnerScreenBoundingBox = m_startLabel.ResolutionAdjustedScreenBoundingBox;

                if (scaledInnerScreenBoundingBox.Contains(screenCoordinates))
                {
                    m_startTouchId = id;
                    return true;
                }
            }

            {
                BoundingBox2D scaledInnerScreenBoundingBox = m_backLabel.ResolutionAdjustedScreenBoundingBox;

                if (scaledInnerScreenBoundingBox.Contains(screenCoordinates))
                {
                    m_backTouchId = id;
                    return true;
                }
            }

            {
                BoundingBox2D scaledInnerScreenBoundingBox = m_statsLabel.ResolutionAdjustedScreenBoundingBox;

                if (scaledInnerScreenBoundingBox.Contains(screenCoordinates))
                {
                    m_statsTouchId = id;
                    return true;
                }
            }

            return base.TouchDownEvent(id, screenCoordinates);
        }

        /// <summary>
        /// A button fires only when the same touch id lifts inside it. Start also has to be
        /// enabled, but a touch lifting on it counts as handled either way. After any action all
        /// three ids are cleared; otherwise only ids equal to this touch are cleared. A double or
        /// tandem tap then selects the marker under the point, or failing that the nearest
        /// neighbour.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            bool bDoAction = false;

            if (m_startTouchId == id)
            {
                BoundingBox2D scaledInnerScreenBoundingBox = m_startLabel.ResolutionAdjustedScreenBoundingBox;

                if (scaledInnerScreenBoundingBox.Contains(screenCoordinates))
                {
                    if (m_startLabel.Enabled)
                        OnConfirmKey(this, Keys.Enter);
                    bDoAction = true;
                }
            }
            
            if (!bDoAction && m_backTouchId == id)
            {
                BoundingBox2D scaledInnerScreenBoundingBox = m_backLabel.ResolutionAdjustedScreenBoundingBox;

                if (scaledInnerScreenBoundingBox.Contains(screenCoordinates))
                {
                    OnCancelKey(this, Keys.Escape);
                    bDoAction = true;
                }
            }

            if (!bDoAction && m_statsTouchId == id)
            {
                BoundingBox2D scaledInnerScreenBoundingBox = m_statsLabel.ResolutionAdjustedScreenBoundingBox;

                if (scaledInnerScreenBoundingBox.Contains(screenCoordinates))
                {
                    OnStatsKey(this, Keys.Escape);
                    bDoAction = true;
                }
            }
            
            if (bDoAction)
            {
                m_startTouchId = -1;
                m_backTouchId = -1;
                m_statsTouchId = -1;
                return true;
            }
            else
            {
                if (m_startTouchId == id)
                {
                    m_startTouchId = -1;
                }

                if (m_backTouchId == id)
                {
                    m_backTouchId = -1;
                }

                if (m_statsTouchId == id)
                {
                    m_statsTouchId = -1;
                }
            }

            GestureManager.Touch touch = GestureManager.Instance.Find(id);

            if (touch != null)
            {
                if (touch.type == GestureManager.Touch.Type.TandemTap ||
                    touch.type == GestureManager.Touch.Type.DoubleTap)
                {
                    int markerAt = GetMarkerAtPoint(screenCoordinates);
                    if (markerAt > -1)
                    {
                        SelectMarker(markerAt, true);
                        return true;
                    }

                    int markerNear = GetMarkerNearPoint(screenCoordinates);
                    if (markerNear > -1)
                    {
                        SelectMarker(markerNear, true);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true without acting; marker selection for double taps happens in TouchUpEvent.
        /// </summary>
        public override bool TouchDoDoubleTap(GestureManager.Touch touch)
        {
            return true;
        }

        /// <summary>
        /// Returns true without acting; tandem taps are also handled in TouchUpEvent.
        /// </summary>
        public override bool TouchDoTandemTap(GestureManager.Touch touch1, GestureManager.Touch touch2)
        {
            
            return true;
        }

        /// <summary>
        /// Gold-skull objective kinds. INVALID marks an empty slot and is skipped by counting,
        /// display and checks. Where a name ends in a number, GoldSkullUnlocked uses it as an
        /// inclusive limit: ROUNDS_5 means at most 5 rounds, and RICE_500 means at least 500 rice.
        /// </summary>
        public enum GoldSkullType
        {
            INVALID,

            LEVELDEFEATED,
            LEVELDEFEATED_ROUNDS_5,
            LEVELDEFEATED_ROUNDS_9,
            LEVELDEFEATED_ROUNDS_10,
            LEVELDEFEATED_ROUNDS_14,
            LEVELDEFEATED_RICE_500,
            LEVELDEFEATED_RICE_800,
            LEVELDEFEATED_RICE_1000,
            LEVELDEFEATED_UNITS_OWN_3,
            LEVELDEFEATED_UNITS_OWN_4,
            LEVELDEFEATED_UNITS_ENEMYOWN_4,
            LEVELDEFEATED_NODEATHS,
            LEVELDEFEATED_NOENEMYMONKS,
            DEMON_OWN_2,
            DEMON_OWN_4,
            DEMON_OWN_GENERAL,
            GENERALKILLED_BYGENERAL,
            GENERALKILLED_BYFOXMONK,
            GENERALKILLED_BYONI,
            GENERALKILLED_BYLEDGE,
            GENERALKILLED_BYCLEANSINGSHRINE,
            SHRINE_OWN_ALL,
            SHRINE_OWN_ALL_CLEANSING,
            SHRINE_OWN_ALL_MONK,
            SHRINE_NOSUMMONS,
            SHRINE_MONKS_OWN_2,
            SHRINE_MONKS_OWN_2_CROW,
            SHRINE_MONKS_OWN_2_DEMON,
            SHRINE_MONKS_OWN_EACH_DEMON,
            SHRINE_MONKDEATH_1,
            SHRINE_CLEANSING_AVOID_ATTACK,
            SKULLS_20,
            KILLS_20,
            KILLS_25,
            KILLS_5_ONI,
            KILLS_5_CROW,
            KILL_LEDGED_5,
            KILL_LEDGED_8,
            KILL_NOLEDGES,
            TIME_4MIN,
            GENERAL_NOTAWAKENED,
            THORNDAMAGE_3,
            LIGHTNING_SHIELD_DEATH_3,
            KUROKAWA_DAMAGED,
            AVOID_ONI_ATTACK,
            AVOID_AVALANCHE,
            AVOID_YUKI_FREEZE,
            KILL_YUKI,
            ALL_ONI_OFFENSIVE,
            PLAYERGENERAL_ATTACKS_ONLY,
        }

        /// <summary>
        /// Per-level counters and flags, updated by game events during a campaign level and read by
        /// GoldSkullUnlocked when the level is won. Most event methods return at once outside
        /// campaign mode.
        /// </summary>
        public class GoldSkullProgress
        {
            /// <summary>
            /// Recounted from the AI owner's living units on each refresh or general kill, not
            /// incremented.
            /// </summary>
            public int NumEnemyMonksAlive;
            public int NumEnemyUnitsAlive;
            public int NumEnemyThornDamage { get; set; }
            public int NumEnemyMonkShrineDeath { get; set; }
            public int NumEnemyLightningShieldDeath { get; set; }
            public int NumOniPlayerAttacks { get; set; }
            public int NumPlayerOniKills { get; set; }
            public int NumCleansingShrinePlayerAttacks { get; set; }
            public int NumPlayerCrowKills { get; set; }
            public int NumAvalanchePlayerAttacks { get; set; }
            public int NumEnemyLedgeDeaths { get; set; }
            public int NumPlayerDeaths { get; set; }
            public bool EnemyGeneralLedgeDeath;
            public bool EnemyGeneralCleansingShrineDeath;
            public bool Summer2KurokawaDamaged { get; set; }
            public bool Summer2Section2OniOnly { get; set; }
            public bool PlayerFrozenByYuki { get; set; }
            public bool PlayerNonGeneralAttacked { get; set; }
            /// <summary>
            /// Starts true, so the KILL_YUKI objective stays unmet until a recount finds no living
            /// unit of that archetype.
            /// </summary>
            public bool Winter3YukiStillAlive = true;
            /// <summary>
            /// Whoever brought the AI shogun to its health limit; WasGeneralKilledByGeneral reads
            /// it on the Beach5 script.
            /// </summary>
            public Actor GeneralHealthLimitReached_Attacker;

            /// <summary>
            /// Clears per-level state; UnlockNext calls it after the skull checks.
            /// </summary>
            public void Reset()
            {
                NumEnemyMonksAlive = 0;
                NumEnemyUnitsAlive = 0;
                NumEnemyThornDamage = 0;
                NumEnemyMonkShrineDeath = 0;
                NumEnemyLightningShieldDeath = 0;
                NumOniPlayerAttacks = 0;
                NumCleansingShrinePlayerAttacks = 0;
                NumPlayerCrowKills = 0;
                NumAvalanchePlayerAttacks = 0;
                NumEnemyLedgeDeaths = 0;
                EnemyGeneralLedgeDeath = false;
                EnemyGeneralCleansingShrineDeath = false;
                Summer2KurokawaDamaged = false;
                Summer2KurokawaDamaged = false;
                PlayerFrozenByYuki = false;
                PlayerNonGeneralAttacked = false;
                Winter3YukiStillAlive = true;
                GeneralHealthLimitReached_Attacker = null;
            }

            /// <summary>
            /// When an AI general dies, recounts that owner's monks and units and the Yuki flag,
            /// and notes a death caused by a cleansing shrine.
            /// </summary>
            public void OnGeneralKilled(Unit general, Actor killer)
            {
                if (!ScreenPlayLevel.InCampaignMode)
                    return;

                if (general.GetOwner() is UnitOwner_AI)
                {
                    CalcNumEnemyMonksAlive(general.GetOwner());
                    CalcNumEnemyUnitsAlive(general.GetOwner());
                    UpdateYukiStillAlive(general.GetOwner());
                    if (killer is CleansingShrine)
                    {
                        EnemyGeneralCleansingShrineDeath = true;
                    }
                }
            }

            /// <summary>
            /// Recounts the same values for the owner at map position 1, when one exists.
            /// </summary>
            public void Refresh()
            {
                if (!ScreenPlayLevel.InCampaignMode)
                    return;

                UnitOwner aiPlayer = ScriptCommands.Util.GetPlayerByMapPos(1);
                if (aiPlayer != null)
                {
                    CalcNumEnemyMonksAlive(aiPlayer);
                    CalcNumEnemyUnitsAlive(aiPlayer);
                    UpdateYukiStillAlive(aiPlayer);
                }
            }

            public void OnThornDamage(Unit damaged)
            {
                if (!ScreenPlayLevel.InCampaignMode)
                    return;

                if (damaged.GetOwner() is UnitOwner_AI)
                {
                    ++NumEnemyThornDamage;
                }
            }

            /// <summary>
            /// Any attack by a player unit whose archetype is not the shogun archetype fails
            /// PLAYERGENERAL_ATTACKS_ONLY for the rest of the level.
            /// </summary>
            public void OnUnitAttack(Unit attacker, Unit target)
            {
                if (!ScreenPlayLevel.InCampaignMode || attacker == null || target == null)
                    return;

                if (attacker.GetOwner() is UnitOwner_Player && !(attacker.GetArchetype() is UnitArchetype_Shogun))
                {
                    PlayerNonGeneralAttacked = true;
                }
            }

            /// <summary>
            /// Damage is counted by source: an oni unit hitting the player, a crow monk killing an
            /// AI unit, a cleansing shrine hitting the player, or an avalanche hitting the player.
            /// </summary>
            public void OnUnitDamaged(Unit damaged, Actor attacker)
            {
                if (!ScreenPlayLevel.InCampaignMode)
                    return;

                Unit attacker_unit = attacker as Unit;
                if (attacker_unit != null)
                {
                    if (damaged.GetOwner() is UnitOwner_Player && attacker_unit.GetArchetype() is UnitArchetype_Oni)
                    {
                        ++NumOniPlayerAttacks;
                     }
                    // Counted only when this damage leaves the AI unit dead.
                    if (damaged.IsDead() && damaged.GetOwner() is UnitOwner_AI && attacker_unit.GetArchetype() is UnitArchetype_CrowMonk)
                    {
                        ++NumPlayerCrowKills;
                    }
                }
                else if (attacker is CleansingShrine)
                {
                    if (damaged.GetOwner() is UnitOwner_Player)
                    {
                        ++NumCleansingShrinePlayerAttacks;
                    }
                }
                else if (attacker is Weather_Avalanche)
                {
                    if (damaged.GetOwner() is UnitOwner_Player)
                    {
                        ++NumAvalanchePlayerAttacks;
                    }
                }
            }

            /// <summary>
            /// Each AI ledge death is counted. A fallen AI shogun also sets the ledge flag, and a
            /// unit whose last attacker was a crow monk also counts as a crow kill.
            /// </summary>
            public void OnDeathByFalling(Unit died)
            {
                if (!ScreenPlayLevel.InCampaignMode)
                    return;

                if (died.GetOwner() is UnitOwner_AI)
                {
                    ++NumEnemyLedgeDeaths;
                    if (died.GetArchetype() is UnitArchetype_Shogun)
                    {
                        EnemyGeneralLedgeDeath = true;
                    }
                    if (died.LastAttackedByUnit != null && died.LastAttackedByUnit.GetArchetype() is UnitArchetype_CrowMonk)
                    {
                        ++NumPlayerCrowKills;
                    }
                }
            }

            public void OnMonkShrineDeath(Unit died)
            {
                if (!ScreenPlayLevel.InCampaignMode)
                    return;

                if (died.GetOwner() is UnitOwner_AI)
                {
                    ++NumEnemyMonkShrineDeath;
                }
            }

            public void OnLightningShieldDeath(Unit died)
            {
                if (!ScreenPlayLevel.InCampaignMode)
                    return;

                if (died.GetOwner() is UnitOwner_AI)
                {
                    ++NumEnemyLightningShieldDeath;
                }
            }

            /// <summary>
            /// Unlike most events here, this is not limited to campaign mode. Only an AI unit of
            /// the shogun archetype is recorded, and a later call replaces the earlier attacker.
            /// </summary>
            public void OnHealthLimitReached(Unit u, Actor attacker)
            {
                if (u.GetOwner() is UnitOwner_AI && u.GetArchetype() is UnitArchetype_Shogun)
                {
                    GeneralHealthLimitReached_Attacker = attacker;
                }
            }

            /// <summary>
            /// Cleared first, then set again if any living AI unit has the winter goddess
            /// archetype.
            /// </summary>
            public void UpdateYukiStillAlive(UnitOwner aiPlayer)
            {
                Winter3YukiStillAlive = false;
                for (int iUnit = 0; iUnit < aiPlayer.AliveUnits.Count; ++iUnit)
                {
                    if (aiPlayer.AliveUnits[iUnit].GetArchetype() is UnitArchetype_WinterGoddess)
                    {
                        Winter3YukiStillAlive = true;
                        break;
                    }
                }
            }

            private void CalcNumEnemyMonksAlive(UnitOwner aiPlayer)
            {
                NumEnemyMonksAlive = 0;
                for (int i = 0; i < aiPlayer.AliveUnits.Count; ++i)
                {
                    if (aiPlayer.AliveUnits[i].GetArchetype() is UnitArchetype_Monk)
                    {
                        ++NumEnemyMonksAlive;
                    }
                }
            }

            private void CalcNumEnemyUnitsAlive(UnitOwner aiPlayer)
            {
                // With 5 living units this gives 4.
                NumEnemyUnitsAlive = aiPlayer.AliveUnits.Count - 1; // generals always alive, so dont count
            }

            public void OnFrozenByYuki()
            {
                PlayerFrozenByYuki = true;
            }
            public void OnSummer2KurokawaDamaged()
            {
                Summer2KurokawaDamaged = true;
            }
        }

        /// <summary>
        /// Checks one objective at level end against the winning player's state, the current
        /// territory map's GoldSkullProgress and its stats. Returns false for INVALID, for
        /// GENERALKILLED_BYFOXMONK and for any value not listed.
        /// </summary>
        public bool GoldSkullUnlocked(GoldSkullType objective, UnitOwner player)
        {
            switch (objective)
            {
            case GoldSkullType.LEVELDEFEATED:
                return true;
            case GoldSkullType.LEVELDEFEATED_ROUNDS_5:
                // Uses the PlayMap screen's round count; without that screen the count is 0, which
                // meets every round limit.
                return GetNumRounds() <= 5;
            case GoldSkullType.LEVELDEFEATED_ROUNDS_9:
                return GetNumRounds() <= 9;
            case GoldSkullType.LEVELDEFEATED_ROUNDS_10:
                return GetNumRounds() <= 10;
            case GoldSkullType.LEVELDEFEATED_ROUNDS_14:
                return GetNumRounds() <= 14;
            case GoldSkullType.LEVELDEFEATED_RICE_500:
                return player.Rice >= 500;
            case GoldSkullType.LEVELDEFEATED_RICE_800:
                return player.Rice >= 800;
            case GoldSkullType.LEVELDEFEATED_RICE_1000:
                return player.Rice >= 1000;
            case GoldSkullType.LEVELDEFEATED_UNITS_OWN_3:
                return player.AliveUnits.Count >= 3;
            case GoldSkullType.LEVELDEFEATED_UNITS_OWN_4:
                return player.AliveUnits.Count >= 4;
            case GoldSkullType.LEVELDEFEATED_UNITS_ENEMYOWN_4:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumEnemyUnitsAlive >= 4;
            case GoldSkullType.LEVELDEFEATED_NODEATHS:
                // Deaths are counted after scripted deaths are taken off.
                return GetNumDeaths(player) <= 0;
            case GoldSkullType.LEVELDEFEATED_NOENEMYMONKS:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumEnemyMonksAlive == 0;
            case GoldSkullType.DEMON_OWN_2:
                return GetNumDemons(player) >= 2;
            case GoldSkullType.DEMON_OWN_4:
                return GetNumDemons(player) >= 4;
            case GoldSkullType.DEMON_OWN_GENERAL:
                return IsGeneralDemon(player);
            case GoldSkullType.GENERALKILLED_BYGENERAL:
                return WasGeneralKilledByGeneral(player);
            case GoldSkullType.GENERALKILLED_BYFOXMONK:
                return false;
            case GoldSkullType.GENERALKILLED_BYONI:
                return WasGeneralKilledByOni(player);
            case GoldSkullType.GENERALKILLED_BYLEDGE:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.EnemyGeneralLedgeDeath;
            case GoldSkullType.GENERALKILLED_BYCLEANSINGSHRINE:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.EnemyGeneralCleansingShrineDeath;
            case GoldSkullType.SHRINE_OWN_ALL:
                // An equality test against the map total, so on a map with no shrines of that
                // kind, 0 == 0 makes it true.
                return GetOwnedShrines(player) == GetTotalShrines();
            case GoldSkullType.SHRINE_OWN_ALL_MONK:
                return GetOwnedMonkShrines(player) == GetTotalMonkShrines();
            case GoldSkullType.SHRINE_OWN_ALL_CLEANSING:
                return GetOwnedCleansingShrines(player) == GetTotalCleansingShrines();
            case GoldSkullType.SHRINE_NOSUMMONS:
                return GetNumSummons(player) <= 0;
            case GoldSkullType.SHRINE_MONKS_OWN_2:
                return GetNumMonks(player) >= 2;
            case GoldSkullType.SHRINE_MONKS_OWN_2_CROW:
                return GetNumCrowMonks(player) >= 2;
            case GoldSkullType.SHRINE_MONKS_OWN_2_DEMON:
                return GetNumDemonMonks(player) >= 2;
            case GoldSkullType.SHRINE_MONKS_OWN_EACH_DEMON:
                return HasOneOfEachMonkDemon(player);
            case GoldSkullType.SHRINE_MONKDEATH_1:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumEnemyMonkShrineDeath > 0;
            case GoldSkullType.SHRINE_CLEANSING_AVOID_ATTACK:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumCleansingShrinePlayerAttacks == 0;
            case GoldSkullType.SKULLS_20:
                return GetNumSkullsEaten(player) >= 20;
            case GoldSkullType.KILLS_20:
                return GetNumKills(player) >= 20;
            case GoldSkullType.KILLS_25:
                return GetNumKills(player) >= 25;
            case GoldSkullType.KILLS_5_ONI:
                return GetNumOniKills(player) >= 5;
            case GoldSkullType.KILLS_5_CROW:
                // Crow kills come from damage kills and from ledge deaths that followed a crow
                // monk attack.
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumPlayerCrowKills >= 5;
            case GoldSkullType.KILL_LEDGED_5:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumEnemyLedgeDeaths >= 5;
            case GoldSkullType.KILL_LEDGED_8:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumEnemyLedgeDeaths >= 8;
            case GoldSkullType.KILL_NOLEDGES:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumEnemyLedgeDeaths == 0;
            case GoldSkullType.TIME_4MIN:
                // 240 s is four minutes; the limit is inclusive.
                return MapPlayTimer.Instance.Time <= 240f;
            case GoldSkullType.GENERAL_NOTAWAKENED:
                return !IsGeneralAwakened(player);
            case GoldSkullType.THORNDAMAGE_3:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumEnemyThornDamage >= 3;
            case GoldSkullType.LIGHTNING_SHIELD_DEATH_3:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumEnemyLightningShieldDeath >= 3;
            case GoldSkullType.KUROKAWA_DAMAGED:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.Summer2KurokawaDamaged;
            case GoldSkullType.AVOID_ONI_ATTACK:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumOniPlayerAttacks == 0;
            case GoldSkullType.AVOID_AVALANCHE:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumAvalanchePlayerAttacks == 0;
            case GoldSkullType.AVOID_YUKI_FREEZE:
                return !((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.PlayerFrozenByYuki;
            case GoldSkullType.KILL_YUKI:
                return !((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.Winter3YukiStillAlive;
            case GoldSkullType.ALL_ONI_OFFENSIVE:
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.Summer2Section2OniOnly;
            case GoldSkullType.PLAYERGENERAL_ATTACKS_ONLY:
                return !((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.PlayerNonGeneralAttacked;
            default:
                return false;
            }
        }

        /// <summary>
        /// Maps each objective to its localized text; INVALID and unlisted values give an empty
        /// string.
        /// </summary>
        public static String GetGoldSkullText(GoldSkullType skullType)
        {
            switch (skullType)
            {
            case GoldSkullType.LEVELDEFEATED:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED;
            case GoldSkullType.LEVELDEFEATED_ROUNDS_5:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_ROUNDS_5;
            case GoldSkullType.LEVELDEFEATED_ROUNDS_9:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_ROUNDS_9;
            case GoldSkullType.LEVELDEFEATED_ROUNDS_10:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_ROUNDS_10;
            case GoldSkullType.LEVELDEFEATED_ROUNDS_14:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_ROUNDS_14;
            case GoldSkullType.LEVELDEFEATED_RICE_500:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_RICE_500;
            case GoldSkullType.LEVELDEFEATED_RICE_800:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_RICE_800;
            case GoldSkullType.LEVELDEFEATED_RICE_1000:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_RICE_1000;
            case GoldSkullType.LEVELDEFEATED_UNITS_OWN_3:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_UNITS_OWN_3;
            case GoldSkullType.LEVELDEFEATED_UNITS_OWN_4:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_UNITS_OWN_4;
            case GoldSkullType.LEVELDEFEATED_UNITS_ENEMYOWN_4:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_UNITS_ENEMYOWN_4;
            case GoldSkullType.LEVELDEFEATED_NODEATHS:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_NODEATHS;
            case GoldSkullType.LEVELDEFEATED_NOENEMYMONKS:
                return Properties.AllResources.GOLDSKULL_LEVELDEFEATED_NOENEMYMONKS;
            case GoldSkullType.DEMON_OWN_2:
                return Properties.AllResources.GOLDSKULL_DEMON_OWN_2;
            case GoldSkullType.DEMON_OWN_4:
                return Properties.AllResources.GOLDSKULL_DEMON_OWN_4;
            case GoldSkullType.DEMON_OWN_GENERAL:
                return Properties.AllResources.GOLDSKULL_DEMON_OWN_GENERAL;
            case GoldSkullType.GENERALKILLED_BYGENERAL:
                return Properties.AllResources.GOLDSKULL_GENERALKILLED_BYGENERAL;
            case GoldSkullType.GENERALKILLED_BYFOXMONK:
                return Properties.AllResources.GOLDSKULL_GENERALKILLED_BYFOXMONK;
            case GoldSkullType.GENERALKILLED_BYONI:
                return Properties.AllResources.GOLDSKULL_GENERALKILLED_BYONI;
            case GoldSkullType.GENERALKILLED_BYLEDGE:
                return Properties.AllResources.GOLDSKULL_GENERALKILLED_BYLEDGE;
            case GoldSkullType.GENERALKILLED_BYCLEANSINGSHRINE:
                return Properties.AllResources.GOLDSKULL_GENERALKILLED_BYCLEANSINGSHRINE;
            case GoldSkullType.SHRINE_OWN_ALL:
                return Properties.AllResources.GOLDSKULL_SHRINE_OWN_ALL;
            case GoldSkullType.SHRINE_OWN_ALL_MONK:
                return Properties.AllResources.GOLDSKULL_SHRINE_OWN_ALL_MONK;
            case GoldSkullType.SHRINE_OWN_ALL_CLEANSING:
                return Properties.AllResources.GOLDSKULL_SHRINE_OWN_ALL_CLEANSING;
            case GoldSkullType.SHRINE_NOSUMMONS:
                return Properties.AllResources.GOLDSKULL_SHRINE_NOSUMMONS;
            case GoldSkullType.SHRINE_MONKS_OWN_2:
                return Properties.AllResources.GOLDSKULL_SHRINE_MONKS_OWN_2;
            case GoldSkullType.SHRINE_MONKS_OWN_2_CROW:
                return Properties.AllResources.GOLDSKULL_SHRINE_MONKS_OWN_2_CROW;
            case GoldSkullType.SHRINE_MONKS_OWN_2_DEMON:
                return Properties.AllResources.GOLDSKULL_SHRINE_MONKS_OWN_2_DEMON;
            case GoldSkullType.SHRINE_MONKS_OWN_EACH_DEMON:
                return Properties.AllResources.GOLDSKULL_SHRINE_MONKS_OWN_EACH_DEMON;
            case GoldSkullType.SHRINE_MONKDEATH_1:
                return Properties.AllResources.GOLDSKULL_SHRINE_MONKDEATH_1;
            case GoldSkullType.SKULLS_20:
                return Properties.AllResources.GOLDSKULL_SKULLS_20;
            case GoldSkullType.KILLS_20:
                return Properties.AllResources.GOLDSKULL_KILLS_20;
            case GoldSkullType.KILLS_25:
                return Properties.AllResources.GOLDSKULL_KILLS_25;
            case GoldSkullType.KILLS_5_ONI:
                return Properties.AllResources.GOLDSKULL_KILLS_5_ONI;
            case GoldSkullType.KILLS_5_CROW:
                return Properties.AllResources.GOLDSKULL_KILLS_5_CROW;
            case GoldSkullType.KILL_LEDGED_5:
                return Properties.AllResources.GOLDSKULL_KILL_LEDGED_5;
            case GoldSkullType.KILL_LEDGED_8:
                return Properties.AllResources.GOLDSKULL_KILL_LEDGED_8;
            case GoldSkullType.KILL_NOLEDGES:
                return Properties.AllResources.GOLDSKULL_KILL_NOLEDGES;
            case GoldSkullType.TIME_4MIN:
                return Properties.AllResources.GOLDSKULL_TIME_4MIN;
            case GoldSkullType.GENERAL_NOTAWAKENED:
                return Properties.AllResources.GOLDSKULL_GENERAL_NOTAWAKENED;
            case GoldSkullType.THORNDAMAGE_3:
                return Properties.AllResources.GOLDSKULL_THORNDAMAGE_3;
            case GoldSkullType.LIGHTNING_SHIELD_DEATH_3:
                return Properties.AllResources.GOLDSKULL_LIGHTNING_SHIELD_DEATH_3;
            case GoldSkullType.KUROKAWA_DAMAGED:
                return Properties.AllResources.GOLDSKULL_KUROKAWA_DAMAGE;
            case GoldSkullType.AVOID_ONI_ATTACK:
                return Properties.AllResources.GOLDSKULL_AVOID_ONI_ATTACK;
            case GoldSkullType.SHRINE_CLEANSING_AVOID_ATTACK:
                return Properties.AllResources.GOLDSKULL_SHRINE_CLEANSING_AVOID_ATTACK;
            case GoldSkullType.AVOID_AVALANCHE:
                return Properties.AllResources.GOLDSKULL_AVOID_AVALANCHE;
            case GoldSkullType.AVOID_YUKI_FREEZE:
                return Properties.AllResources.GOLDSKULL_AVOID_YUKI_FREEZE;
            case GoldSkullType.KILL_YUKI:
                return Properties.AllResources.GOLDSKULL_KILL_YUKI;
            case GoldSkullType.ALL_ONI_OFFENSIVE:
                return Properties.AllResources.GOLDSKULL_ALL_ONI_OFFENSIVE;
            case GoldSkullType.PLAYERGENERAL_ATTACKS_ONLY:
                return Properties.AllResources.GOLDSKULL_PLAYERGENERAL_ATTACKS_ONLY;
            default:
                return "";
            }
        }

        /// <summary>
        /// Counts the player's living units that are demons.
        /// </summary>
        private int GetNumDemons(UnitOwner player)
        {
            int demons = 0;
            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i].IsDemon())
                {
                    ++demons;
                }
            }
            return demons;
        }

        /// <summary>
        /// Counts living units whose archetype is the monk archetype.
        /// </summary>
        private int GetNumMonks(UnitOwner player)
        {
            int monks = 0;
            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i].GetArchetype() is UnitArchetype_Monk)
                {
                    ++monks;
                }
            }
            return monks;
        }

        /// <summary>
        /// Counts living crow-monk units.
        /// </summary>
        private int GetNumCrowMonks(UnitOwner player)
        {
            int monks = 0;
            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i].GetArchetype() is UnitArchetype_CrowMonk)
                {
                    ++monks;
                }
            }
            return monks;
        }

        /// <summary>
        /// Counts living units that are both of the monk archetype and demons.
        /// </summary>
        private int GetNumDemonMonks(UnitOwner player)
        {
            int monks = 0;
            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i].GetArchetype() is UnitArchetype_Monk && player.AliveUnits[i].IsDemon())
                {
                    ++monks;
                }
            }
            return monks;
        }

        /// <summary>
        /// True only while the player's general exists, is a demon and is alive.
        /// </summary>
        private bool IsGeneralDemon(UnitOwner player)
        {
            return player.General != null && player.General.IsDemon() && ! player.General.IsDead();            
        }

        private bool IsGeneralAwakened(UnitOwner player)
        {
            return player.General != null && player.General.IsAwakenedShogun();
        }

        /// <summary>
        /// Reads the per-placement summon count. It gives 0 when there is no territory map, no
        /// player, or a placement outside 0 to s_MaxPlayers - 1.
        /// </summary>
        private int GetNumSummons(UnitOwner player)
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map != null && player != null && player.MapPlacement >= 0 && player.MapPlacement < TerritoryMap.s_MaxPlayers)
            {
                return map.NumSummons[player.MapPlacement];
            }
            return 0;
        }

        /// <summary>
        /// Counts the player's buildings that are shrines of any kind.
        /// </summary>
        private int GetOwnedShrines(UnitOwner player)
        {
            int cnt = 0;
            for (int i = 0; i < player.Buildings.Count; ++i)
            {
                if (player.Buildings[i] is Shrine)
                {
                    ++cnt;
                }
            }
            return cnt;
        }

        private int GetOwnedCleansingShrines(UnitOwner player)
        {
            int cnt = 0;
            for (int i = 0; i < player.Buildings.Count; ++i)
            {
                if (player.Buildings[i] is CleansingShrine)
                {
                    ++cnt;
                }
            }
            return cnt;
        }

        /// <summary>
        /// Treats fox, crow, salamander and monk shrines as monk shrines; GetTotalMonkShrines uses
        /// the same four types.
        /// </summary>
        private int GetOwnedMonkShrines(UnitOwner player)
        {
            int cnt = 0;
            for (int i = 0; i < player.Buildings.Count; ++i)
            {
                if (player.Buildings[i] is FoxShrine || player.Buildings[i] is CrowShrine || player.Buildings[i] is SalamanderShrine || player.Buildings[i] is MonkShrine)
                {
                    ++cnt;
                }
            }
            return cnt;
        }

        /// <summary>
        /// Every shrine on the current map; 0 without a territory map.
        /// </summary>
        private int GetTotalShrines()
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
            {
                return 0;
            }
            int cnt = 0;
            for (int i = 0; i < map.AllBuildings.Count; ++i)
            {
                if (map.AllBuildings[i] is Shrine)
                {
                    ++cnt;
                }
            }
            return cnt;
        }

        private int GetTotalCleansingShrines()
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
            {
                return 0;
            }
            int cnt = 0;
            for (int i = 0; i < map.AllBuildings.Count; ++i)
            {
                if (map.AllBuildings[i] is CleansingShrine)
                {
                    ++cnt;
                }
            }
            return cnt;
        }

        private int GetTotalMonkShrines()
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
            {
                return 0;
            }
            int cnt = 0;
            for (int i = 0; i < map.AllBuildings.Count; ++i)
            {
                if (map.AllBuildings[i] is FoxShrine || map.AllBuildings[i] is CrowShrine || map.AllBuildings[i] is SalamanderShrine || map.AllBuildings[i] is MonkShrine)
                {
                    ++cnt;
                }
            }
            return cnt;
        }

        /// <summary>
        /// Recorded player deaths minus the script's scripted-death count, floored at 0; 3 recorded
        /// with 2 scripted gives 1. The player argument is not used.
        /// </summary>
        private int GetNumDeaths(UnitOwner player)
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
            {
                return 0;
            }
            int cnt = map.GoldSkullProgress.NumPlayerDeaths;
            if (ScreenPlayLevel.MapScript != null)
            {
                cnt -= ScreenPlayLevel.MapScript.GetNumScriptedDeaths();
                if (cnt < 0)
                    cnt = 0;
            }
            return cnt;
        }

        /// <summary>
        /// Per-placement kill count, with the same guards as GetNumSummons.
        /// </summary>
        public static int GetNumKills(UnitOwner player)
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map != null && player != null && player.MapPlacement >= 0 && player.MapPlacement < TerritoryMap.s_MaxPlayers)
            {
                return map.NumKills[player.MapPlacement];
            }
            return 0;
        }

        public static int GetNumSkullsEaten(UnitOwner player)
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map != null && player != null && player.MapPlacement >= 0 && player.MapPlacement < TerritoryMap.s_MaxPlayers)
            {
                return map.NumSkullsEaten[player.MapPlacement];
            }
            return 0;
        }

        /// <summary>
        /// Only the player at placement 0 gets a value; every other player reads 0.
        /// </summary>
        public static int GetNumOniKills(UnitOwner player)
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map != null && player != null && player.MapPlacement == 0 && 
                ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress != null)
            {
                return ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.NumPlayerOniKills;
            }
            return 0;
        }

        /// <summary>
        /// Round number from the screen registered as PlayMap, or 0 when that screen is missing.
        /// </summary>
        private int GetNumRounds()
        {
            ScreenPlayLevel playLevel = World.Instance.GameManager.GetScreen("PlayMap") as ScreenPlayLevel;
            if (playLevel != null)
            {
                return playLevel.RoundNum;
            }
            return 0;
        }

        /// <summary>
        /// On most maps this is true when any opponent general's killer is this player's general.
        /// On the Beach5 script it instead checks who brought the enemy shogun to its health limit.
        /// </summary>
        private bool WasGeneralKilledByGeneral(UnitOwner player)
        {
            if (!(ScreenPlayLevel.MapScript is Script_Beach5))
            {
                for (int i = 0; i < player.Opponents.Count; ++i)
                {
                    if (player.Opponents[i].General != null)
                    {
                        Unit killer = player.Opponents[i].General.KilledByActor as Unit;
                        if (killer == player.General)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                Unit killer = ((TerritoryMap)Map.Instance.CurrentPage).GoldSkullProgress.GeneralHealthLimitReached_Attacker as Unit;
                return killer != null && killer == player.General;
            }
            return false;
        }

        private bool WasGeneralKilledByOni(UnitOwner player)
        {
            for (int i = 0; i < player.Opponents.Count; ++i)
            {
                if (player.Opponents[i].General != null)
                {
                    Unit killer = player.Opponents[i].General.KilledByActor as Unit;
                    if (killer != null && killer.GetArchetype() is UnitArchetype_Oni)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Needs at least one living demon each of fox monk, salamander monk and crow monk.
        /// </summary>
        private bool HasOneOfEachMonkDemon(UnitOwner player)
        {
            bool bHasFox = false;
            bool bHasSalamander = false;
            bool bHasCrow = false;
            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                if (player.AliveUnits[i].IsDemon())
                {
                    if (player.AliveUnits[i].GetArchetype() is UnitArchetype_FoxMonk)
                    {
                        bHasFox = true;
                    }
                    else if (player.AliveUnits[i].GetArchetype() is UnitArchetype_SalamanderMonk)
                    {
                        bHasSalamander = true;
                    }
                    else if (player.AliveUnits[i].GetArchetype() is UnitArchetype_CrowMonk)
                    {
                        bHasCrow = true;
                    }
                }
            }

            if (bHasFox && bHasSalamander && bHasCrow)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts entries with a normal result; a negative best-rounds value means not completed.
        /// </summary>
        public int GetNumCompletedMapsNormal()
        {
            int numCompleted = 0;
            for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length; ++i)
            {
                if (TBSOptionsCampaign.Instance.CampaignData[i].m_bestRounds >= 0)
                {
                    ++numCompleted;
                }
            }

            return numCompleted;
        }

        /// <summary>
        /// Counts entries with a casual result.
        /// </summary>
        public int GetNumCompletedMapsCasual()
        {
            int numCompleted = 0;
            for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length; ++i)
            {
                if (TBSOptionsCampaign.Instance.CampaignData[i].m_bestRoundsCasual >= 0)
                {
                    ++numCompleted;
                }
            }

            return numCompleted;
        }

        /// <summary>
        /// Counts entries completed on either difficulty, each entry once.
        /// </summary>
        public int GetNumCompletedMapsAggregate()
        {
            int numCompleted = 0;
            for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length; ++i)
            {
                if (TBSOptionsCampaign.Instance.CampaignData[i].m_bestRounds >= 0 ||
                    TBSOptionsCampaign.Instance.CampaignData[i].m_bestRoundsCasual >= 0)
                {
                    ++numCompleted;
                }
            }

            return numCompleted;
        }

        /// <summary>
        /// Index of the last unlocked entry, or 0 when none is unlocked or the data is missing.
        /// Gaps are allowed: with 0, 1 and 5 unlocked it returns 5.
        /// </summary>
        public int GetHighestUnlockedMap()
        {
            int i = 0;
            
            if (TBSOptionsCampaign.Instance.CampaignData != null)
            {
                for (int j = 0; j < TBSOptionsCampaign.Instance.CampaignData.Length; ++j)
                {
                    if (TBSOptionsCampaign.Instance.CampaignData[j].m_bUnlocked)
                        i = j;
                }
            }
            return i;
        }

        /// <summary>
        /// Sums the positive best times for each difficulty and counts held skulls across all saved
        /// entries; allSkulls is the entry count × 3. It also refreshes the campaign window with
        /// the total time for the current difficulty.
        /// </summary>
        public void UpdateCampaignInfo(out float totalTime, out float totalTimeCasual, out int totalSkulls, out int allSkulls)
        {
            totalTime = 0f;
            totalTimeCasual = 0f;
            totalSkulls = 0;
            allSkulls = TBSOptionsCampaign.Instance.CampaignData.Length * 3;
            for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length; ++i)
            {
                TBSOptionsCampaign.CampaignLevelData data = TBSOptionsCampaign.Instance.CampaignData[i];
                if (data.m_bestTime > 0f)
                {
                    totalTime += data.m_bestTime;
                }
                if (data.m_bestTimeCasual > 0f)
                {
                    totalTimeCasual += data.m_bestTimeCasual;
                }
                for (int j = 0; j < data.m_goldSkulls.Length; ++j)
                {
                    if (data.m_goldSkulls[j])
                    {
                        ++totalSkulls;
                    }
                }
            }

            // Created here if needed, so the refresh works even before BkgdLoadWork has run.
            if (m_campaignInfo == null)
            {
                m_campaignInfo = new CampaignInfoWindow();
            }

            if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
                m_campaignInfo.UpdateTime(GetFormattedTimeString(totalTime));
            else
                m_campaignInfo.UpdateTime(GetFormattedTimeString(totalTimeCasual));
            m_campaignInfo.UpdateSkulls(totalSkulls.ToString());
        }

        /// <summary>
        /// A text label with its own background widget; Visible, Add and Remove handle the pair
        /// together.
        /// </summary>
        private class ExpansionProgressLabel : UILabel
        {
            private UIWidget m_infoBkgd;

            public override bool Visible
            {
                get
                {
                    return base.Visible;
                }

                set
                {
                    base.Visible = value;
                    if (m_infoBkgd != null)
                    {
                        m_infoBkgd.Visible = value;
                    }            
                }
            }

            public ExpansionProgressLabel()
            {
                m_infoBkgd = new UIWidget();
                m_infoBkgd.SetSprite("UI\\spellselect_infomenu");
                m_infoBkgd.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                m_infoBkgd.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                m_infoBkgd.ClientDock = UIWidget.ClientDockType.BottomLeft;
                // The background is docked bottom-left at 995 × 110 in base-resolution units, and
                // the text is centred at x 508 within it.
                m_infoBkgd.ClientPosition = new Vector2(10, -120);
                m_infoBkgd.ScreenSize = new Vector2(995, 110);

                this.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                this.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                this.FontName = "ShowcardGothicUISmall";
                this.Color = Color.Black;
                this.ClientDock = UIWidget.ClientDockType.BottomLeft;
                this.ClientPosition = new Vector2(508, -63);
                this.HorizontalAlignment = TextActor.Alignment.Center;
                this.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
                this.AddText(Properties.AllResources.FE_WORLDMAP_PROGRESS);
            }

            public void Add()
            {
                World.Instance.Add(m_infoBkgd, "UI");
                World.Instance.Add(this, "UI");
            }

            public void Remove()
            {
                World.Instance.Remove(m_infoBkgd);
                World.Instance.Remove(this);
            }

        }

        /// <summary>
        /// Info panel for the selected level: title, best time, a separator line and three
        /// gold-skull slots.
        /// </summary>
        public class MapInfoWindow : UIWidget
        {
            /// <summary>
            /// Width and left edge shared with CampaignInfoWindow, so the two panels line up.
            /// </summary>
            public const int SCREEN_WIDTH = 295;
            public const int SCREEN_X = 20;

            private UILabel m_mapName;
            private UILabel m_bestTime;
            private UIWidget m_separator;

            private UISpriteWidget[] m_goldSkulls = new UISpriteWidget[3];
            
            public MapInfoWindow()
                : base()
            {
                this.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                this.SetSprite("UI\\pause_menu");

                this.ScreenPosition = new Vector2(SCREEN_X, 40);
                this.ScreenSize = new Vector2(SCREEN_WIDTH, 460);

                Vector2 yOffset = new Vector2(0, 65);
                Vector2 yOffset2 = new Vector2(0, 135);
                Vector2 separatorSize = new Vector2(this.ScreenSize.X - 40, 20);
                Vector2 separatorOffset = new Vector2(SCREEN_X, 250);
                Vector2 goldSkullSize = new Vector2(64, 64);
                float goldSkullOffset = 220;

                // High-resolution builds scale the panel size and every child offset by the screen
                // scale, but not the panel position.
                if ( MainActivity.HighRes)
                {
                    ScreenSize *= MainActivity.ScreenScale;
                    yOffset *= MainActivity.ScreenScale;
                    yOffset2 *= MainActivity.ScreenScale;
                    separatorSize *= MainActivity.ScreenScale;
                    separatorOffset *= MainActivity.ScreenScale;
                    goldSkullSize *= MainActivity.ScreenScale;
                    goldSkullOffset *= MainActivity.ScreenScale;
                }
                
                m_mapName = new UILabel();
                this.AddChild(m_mapName);
                this.m_mapName.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                this.m_mapName.FontName = "ShowcardGothicUIMed";
                this.m_mapName.ClientDock = UIWidget.ClientDockType.TopCenter;
                this.m_mapName.ClientPosition = yOffset;
                this.m_mapName.HorizontalAlignment = TextActor.Alignment.Center;
                this.m_mapName.Color = Color.Black;
                m_mapName.LineSpacing = -7;
                this.m_mapName.AddText("Map");

                // Skulls sit at quarter-width steps; at the base width of 295 they fall at x
                // 73.75, 147.5 and 221.25.
                float increment = this.ScreenSize.X / 4;
                for (int i = 0; i < m_goldSkulls.Length; ++i)
                {
                    m_goldSkulls[i] = new UISpriteWidget();
                    m_goldSkulls[i].LoadASEFile("Anims\\UI\\worldmap_goldskull.ase", true);
                    m_goldSkulls[i].SpriteObject.BlendEnable = false;
                    m_goldSkulls[i].BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                    this.AddChild(m_goldSkulls[i]);

                    m_goldSkulls[i].ClientPosition = new Vector2(i * increment + increment, goldSkullOffset);

                    m_goldSkulls[i].ScreenSize = goldSkullSize;
                }

                m_bestTime = new UILabel();
                this.AddChild(m_bestTime);
                this.m_bestTime.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                this.m_bestTime.FontName = "ShowcardGothicUIMed";
                this.m_bestTime.ClientDock = UIWidget.ClientDockType.TopCenter;
                this.m_bestTime.ClientPosition = yOffset2;
                this.m_bestTime.HorizontalAlignment = TextActor.Alignment.Center;
                m_bestTime.LineSpacing = -7;
                this.m_bestTime.Color = Color.Black;
                
                m_separator = new UIWidget();
                this.AddChild(m_separator);
                m_separator.SetSprite("UI\\black_line");
                m_separator.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                m_separator.ScreenSize = separatorSize;
                m_separator.ClientDock = UIWidget.ClientDockType.TopLeft;
                m_separator.ClientPosition = separatorOffset;
            }

            internal void UnlockGoldSkull(int i)
            {
                m_goldSkulls[i].PlayAnim("Unlocked", false);
            }

            /// <summary>
            /// Fills in the title, split over two lines when too wide, and the best time for the
            /// current difficulty, falling back to the other difficulty with its name in brackets.
            /// Each skull slot gets its locked or unlocked idle animation; slots whose objective is
            /// INVALID are hidden and disabled.
            /// </summary>
            public void SetMap(string mapName, TBSOptionsCampaign.CampaignLevelData data, ScreenWorldMap.GoldSkullType[] objectives)
            {
                this.m_mapName.Clear();
                string remainder = mapName;
                int lastSpaceIndex = -1;
                // Without an explicit newline, words are dropped from the end until the text fits
                // within the panel width minus 60. If no space is left, the text is cut at half
                // its length and the loop ends.
                if (!mapName.Contains("\n"))
                {
                    Vector2 textDimensions = FontCache.Instance.GetTextExtents(remainder, this.m_mapName.FontName);
                    while (textDimensions.X > this.ScreenSize.X - 60)
                    {

                        lastSpaceIndex = remainder.LastIndexOf(" ");
                        if (lastSpaceIndex > 0)
                        {
                            remainder = remainder.Substring(0, lastSpaceIndex);
                            textDimensions = FontCache.Instance.GetTextExtents(remainder, this.m_mapName.FontName);
                        }
                        else
                        {
                            lastSpaceIndex = remainder.Length / 2;
                            remainder = remainder.Substring(0, lastSpaceIndex);
                            textDimensions = FontCache.Instance.GetTextExtents(remainder, this.m_mapName.FontName);
                            break;
                        }
                    }
                }

                // The second line is the text after the last cut point. "Bay of Storms", if too
                // wide, becomes "Bay of" over "Storms".
                if (remainder != mapName)
                {
                    this.m_mapName.AddText(remainder);
                    this.m_mapName.NewLine();
                    this.m_mapName.AddText(mapName.Substring(lastSpaceIndex + 1));
                }
                else
                {
                    this.m_mapName.AddText(mapName);
                }

                this.m_bestTime.Clear();
                this.m_bestTime.AddText(Properties.AllResources.FE_WORLDMAP_BESTTIME);
                this.m_bestTime.NewLine();


                // On normal, a normal time is shown first; a casual time is shown only as a
                // labelled fallback.
                if (TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Normal)
                {
                    if (data.m_bestTime > 0)
                    {
                        this.m_bestTime.AddText(GetFormattedTimeString(data.m_bestTime));
                    }
                    else if (data.m_bestTimeCasual > 0)
                    {
                        this.m_bestTime.AddText(GetFormattedTimeString(data.m_bestTimeCasual));
                        this.m_bestTime.AddText(" (");
                        this.m_bestTime.AddText(Properties.AllResources.UI_SETTINGS_DIFFICULTY_EASY);
                        this.m_bestTime.AddText(")");
                    }
                    else
                    {
                        this.m_bestTime.AddText(Properties.AllResources.FE_WORLDMAP_NOTPLAYED);
                    }
                }                
                else
                {
                    // On casual the order is reversed: a casual time first, with the normal time
                    // as the labelled fallback.
                    if (data.m_bestTimeCasual > 0)
                    {
                        this.m_bestTime.AddText(GetFormattedTimeString(data.m_bestTimeCasual));
                    }
                    else if (data.m_bestTime > 0)
                    {
                        this.m_bestTime.AddText(GetFormattedTimeString(data.m_bestTime));
                        this.m_bestTime.AddText(" (");
                        this.m_bestTime.AddText(Properties.AllResources.UI_SETTINGS_DIFFICULTY_NORMAL);
                        this.m_bestTime.AddText(")");
                    }
                    else
                    {
                        this.m_bestTime.AddText(Properties.AllResources.FE_WORLDMAP_NOTPLAYED);
                    }
                }

                for (int i = 0; i < m_goldSkulls.Length; ++i)
                {
                    // A slot shows only when the saved data has an entry for it and its objective
                    // is set.
                    if (i < data.m_goldSkulls.Length && objectives[i] != GoldSkullType.INVALID)
                    {
                        m_goldSkulls[i].Visible = true;
                        m_goldSkulls[i].Enabled = true;
                        if (data.m_goldSkulls[i])
                        {
                            m_goldSkulls[i].PlayAnim("Unlocked_idle", true);
                            // Each held skull starts its idle loop a third of the duration later
                            // than the one before, so the three do not animate in step.
                            float startTime = m_goldSkulls[i].SpriteObject.GetCurrentAnim().GetDuration() / m_goldSkulls.Length;
                            m_goldSkulls[i].SpriteObject.GetCurrentAnim().SetTime(startTime * i);
                        }
                        else
                        {
                            m_goldSkulls[i].PlayAnim("Locked_idle", true);
                        }
                    }
                    else
                    {
                        m_goldSkulls[i].Visible = false;
                        m_goldSkulls[i].Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the number of gold skulls held out of the overall total, and the summed best time.
        /// </summary>
        private class CampaignInfoWindow : UIWidget
        {
            private UILabel m_total;
            private UILabel m_skullCount;
            private UILabel m_totalTime;
            private UISpriteWidget m_goldSkull;
            

            public CampaignInfoWindow()
                : base()
            {
                this.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                this.ScreenSize = new Vector2(MapInfoWindow.SCREEN_WIDTH, 150);
                this.ClientDock = UIWidget.ClientDockType.TopLeft;
                this.ScreenPosition = new Vector2(MapInfoWindow.SCREEN_X, 305);

                Vector2 yOffset = new Vector2(0, 25);
                Vector2 yOffset2 = new Vector2(0, 95);
                Vector2 goldSkullSize = new Vector2(32, 32);
                float goldSkullOffset = 76;

                if ( MainActivity.HighRes)
                {
                    ScreenSize *= MainActivity.ScreenScale;
                    // On high resolution the vertical position is scaled and moved down by 20, and
                    // the title moves up to y -40.
                    this.ScreenPosition =new Vector2(ScreenPosition.X, 20 + MainActivity.ScreenScale * ScreenPosition.Y);
                    yOffset = new Vector2(0, -40);
                    goldSkullSize *= MainActivity.ScreenScale;
                    goldSkullOffset = ScreenWorldMap.CAM_SPEED;
                }
            
                m_total = new UILabel();
                this.AddChild(m_total);
                this.m_total.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                this.m_total.FontName = "ShowcardGothicUIMed";
                this.m_total.ClientPosition = yOffset;
                this.m_total.ClientDock = UIWidget.ClientDockType.TopCenter;
                this.m_total.HorizontalAlignment = TextActor.Alignment.Center;
                this.m_total.Color = Color.Black;
                this.m_total.AddText(Properties.AllResources.DLG_LBOARDS_TOTAL);

                m_goldSkull = new UISpriteWidget();
                m_goldSkull.LoadASEFile("Anims\\UI\\worldmap_goldskull.ase", true);
                m_goldSkull.SpriteObject.BlendEnable = false;
                this.m_goldSkull.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                this.AddChild(m_goldSkull);
                m_goldSkull.ClientDock = UIWidget.ClientDockType.TopLeft;
                m_goldSkull.ScreenSize = goldSkullSize;
                
                m_goldSkull.SpriteObject.PlayAnim("Unlocked_idle", false);

                this.m_skullCount = new UILabel();
                m_goldSkull.AddChild(this.m_skullCount);
                this.m_skullCount.FontName = "ShowcardGothicUIMed";
                this.m_skullCount.ClientPosition = new Vector2(0, 0);
                this.m_skullCount.ClientDock = UIWidget.ClientDockType.MiddleLeft;
                this.m_skullCount.HorizontalAlignment = TextActor.Alignment.Left;
                this.m_skullCount.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
                this.m_skullCount.Color = Color.Black;
                this.m_skullCount.AddText("X ");
                this.m_skullCount.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;

                // Centres the skull icon and its count label together across the panel width.
                m_goldSkull.ClientPosition = new Vector2(0.5f * (this.ScreenSize.X - (m_goldSkull.ScreenSize.X + this.m_skullCount.ScreenSize.X)), goldSkullOffset);

                m_totalTime = new UILabel();
                this.AddChild(m_totalTime);
                this.m_totalTime.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                this.m_totalTime.FontName = "ShowcardGothicUIMed";
                this.m_totalTime.ClientDock = UIWidget.ClientDockType.TopCenter;
                this.m_totalTime.ClientPosition = yOffset2;
                this.m_totalTime.HorizontalAlignment = TextActor.Alignment.Center;
                this.m_totalTime.Color = Color.Black;
                this.m_totalTime.AddText(Properties.AllResources.FE_WORLDMAP_TIME);
                this.m_totalTime.AddText("-");
            }

            /// <summary>
            /// Rebuilds the "X n / total" text and centres it again, unless the label text already
            /// equals the argument.
            /// </summary>
            public void UpdateSkulls(string strNumSkulls)
            {
                if (this.m_skullCount.Text != strNumSkulls)
                {
                    float goldSkullOffset = 76;
                    
                    this.m_skullCount.Clear();
                    this.m_skullCount.AddText("X ");
                    this.m_skullCount.AddText(strNumSkulls);
                    this.m_skullCount.AddText(" / ");
                    this.m_skullCount.AddText(s_totalSkullStr);
                    m_goldSkull.ClientPosition = new Vector2(0.5f * (this.ScreenSize.X - (m_goldSkull.ScreenSize.X + this.m_skullCount.ScreenSize.X)), goldSkullOffset);
                }
            }

            /// <summary>
            /// Replaces the time line with the prefix text and the given time.
            /// </summary>
            public void UpdateTime(string strTime)
            {
                this.m_totalTime.Clear();
                this.m_totalTime.AddText(Properties.AllResources.FE_WORLDMAP_TIME);
                this.m_totalTime.AddText(strTime);

            }
        }
#region CHEAT KEY STATIC STUFF

        /// <summary>
        /// Console helper: unlocks every entry except the last, grants the first 29 set objectives
        /// in index order, then saves.
        /// </summary>
        [ConsoleMethod]
        public static void TestGoldSkull29()
        {
            int cnt = 0;
            for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length-1; ++i)
            {
                TBSOptionsCampaign.Instance.CampaignData[i].m_bUnlocked = true;
                for (int j = 0; j < s_markers[i].m_objectives.Length; ++j)
                {
                    if (s_markers[i].m_objectives[j] != GoldSkullType.INVALID)
                    {
                        ++cnt;
                        if (cnt <= 29)
                        {
                            TBSOptionsCampaign.Instance.CampaignData[i].m_goldSkulls[j] = true;
                        }
                    }
                }
            }

            TBSOptionsCampaign.Save();
        }

        /// <summary>
        /// Console helper: unlocks every entry, grants every set objective except the first one
        /// counted, then saves.
        /// </summary>
        [ConsoleMethod]
        public static void TestGoldSkull54()
        {
            int cnt = 0;
            for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length; ++i)
            {
                TBSOptionsCampaign.Instance.CampaignData[i].m_bUnlocked = true;
                for (int j = 0; j < s_markers[i].m_objectives.Length; ++j)
                {
                    if (s_markers[i].m_objectives[j] != GoldSkullType.INVALID)
                    {
                        ++cnt;
                        TBSOptionsCampaign.Instance.CampaignData[i].m_goldSkulls[j] = (cnt > 1);
                    }
                }
            }

            TBSOptionsCampaign.Save(); 
        }


        /// <summary>
        /// Locks one marker and its saved flag, saves, and picks the camera again when the map is
        /// the current screen. Throws for an index outside the marker list.
        /// </summary>
        [ConsoleMethod]
        public static void Lock(int mapNum)
        {
            if (mapNum >= 0 && mapNum < s_markers.Count)
            {
                s_markers[mapNum].State = WorldMapMarker.StateType.Locked;

                if (mapNum < TBSOptionsCampaign.Instance.CampaignData.Length)
                {
                    TBSOptionsCampaign.Instance.CampaignData[mapNum].m_bUnlocked = false;
                    TBSOptionsCampaign.Save();
                }

                ScreenWorldMap map = World.Instance.GameManager.GetCurrentScreen() as ScreenWorldMap;
                if (map != null)
                {
                    // Move camera appropriately
                    map.UpdateCamera(0f);
                }
            }
            else
            {
                throw new Exception("Unlock: Map index out of range");
            }
        }
        

        /// <summary>
        /// Console helper: unlocks every entry and writes a normal result of 5 s and 5 rounds for
        /// the first 19 entries.
        /// </summary>
        [ConsoleMethod]
        public static void TestWinter4Cheevo()
        {
            for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length; ++i)
            {
                TBSOptionsCampaign.Instance.CampaignData[i].m_bUnlocked = true;
                if (i < 19)
                {
                    TBSOptionsCampaign.Instance.CampaignData[i].m_bestTime = 5f;
                    TBSOptionsCampaign.Instance.CampaignData[i].m_bestRounds = 5;
                }
            }

            TBSOptionsCampaign.Save();
        }

        /// <summary>
        /// Same as TestWinter4Cheevo, and also grants every set objective on those 19 entries.
        /// </summary>
        public static void TestSpeedOfShogun()
        {
            for (int i = 0; i < TBSOptionsCampaign.Instance.CampaignData.Length; ++i)
            {
                TBSOptionsCampaign.Instance.CampaignData[i].m_bUnlocked = true;
                if (i < 19)
                {
                    TBSOptionsCampaign.Instance.CampaignData[i].m_bestTime = 5f;
                    TBSOptionsCampaign.Instance.CampaignData[i].m_bestRounds = 5;
                    
                    for (int iSkull = 0; iSkull < s_markers[i].m_objectives.Length; ++iSkull)
                    {
                        if (s_markers[i].m_objectives[iSkull] != GoldSkullType.INVALID)
                        {
                            TBSOptionsCampaign.Instance.CampaignData[i].m_goldSkulls[iSkull] = true;
                        }
                    }
                }
            }

            TBSOptionsCampaign.Save();
        }

        /// <summary>
        /// Unlocks one marker and its saved flag, saves, and picks the camera again when the map is
        /// the current screen. Throws for an index outside the marker list.
        /// </summary>
        [ConsoleMethod]
        public static void Unlock(int mapNum)
        {
            if (mapNum >= 0 && mapNum < s_markers.Count)
            {
                s_markers[mapNum].State = WorldMapMarker.StateType.Unlocked;

                if (mapNum < TBSOptionsCampaign.Instance.CampaignData.Length)
                {
                    TBSOptionsCampaign.Instance.CampaignData[mapNum].m_bUnlocked = true;
                    TBSOptionsCampaign.Save();
                }

                ScreenWorldMap map = World.Instance.GameManager.GetCurrentScreen() as ScreenWorldMap;
                if (map != null)
                {
                    // Move camera appropriately
                    map.UpdateCamera(0f);
                }
            }
            else
            {
                throw new Exception("Unlock: Map index out of range");
            }
        }

        /// <summary>
        /// Index 20 is the first island marker.
        /// </summary>
        public static void UnlockIsland1()
        {
            Unlock(20);
        }

        /// <summary>
        /// Markers with an index past the level list are set to Locked, the others to Unlocked;
        /// every saved entry is marked unlocked, then saved. Both cheat triggers call this.
        /// </summary>
        [ConsoleMethod]
        public static void UnlockAll()
        {
            int NumMaps = s_mapList.Count;
            
            for (int i = 0; i < s_markers.Count; ++i)
            {
                if (i < NumMaps)
                {
                    s_markers[i].State = WorldMapMarker.StateType.Unlocked;
                }
                else
                {
                    s_markers[i].State = WorldMapMarker.StateType.Locked;
                }

                if (i < TBSOptionsCampaign.Instance.CampaignData.Length)
                {
                    TBSOptionsCampaign.Instance.CampaignData[i].m_bUnlocked = true;
                }
            }

            TBSOptionsCampaign.Save();

            ScreenWorldMap map = World.Instance.GameManager.GetCurrentScreen() as ScreenWorldMap;
            if (map != null)
            {
                // Move camera appropriately
                map.UpdateCamera(0f);
            }
        }

        /// <summary>
        /// Keeps indices 0 and 1 unlocked and locks the rest, both on the markers and in the saved
        /// data.
        /// </summary>
        [ConsoleMethod]
        public static void LockAll()
        {
            int NumMaps = s_mapList.Count;
            
            for (int i = 0; i < s_markers.Count; ++i)
            {
                if ( i < 2)
                {
                    s_markers[i].State = WorldMapMarker.StateType.Unlocked;
                    TBSOptionsCampaign.Instance.CampaignData[i].m_bUnlocked = true;
                }
                else
                {
                    s_markers[i].State = WorldMapMarker.StateType.Locked;
                    TBSOptionsCampaign.Instance.CampaignData[i].m_bUnlocked = false;
                }
            }

            TBSOptionsCampaign.Save();

            ScreenWorldMap map = World.Instance.GameManager.GetCurrentScreen() as ScreenWorldMap;
            if (map != null)
            {
                // Move camera appropriately
                map.UpdateCamera(0f);
            }
        }
        #endregion

        #region MULTIPLE SKULL THING
        /// <summary>
        /// Flags slot index for the info window on the next BkgdLoadCompleted; the index has to be
        /// 0, 1 or 2, the size of m_goldSkullsWon.
        /// </summary>
        public void UnlockGoldSkull(int index)
        {
            m_goldSkullsWon[index] = true;
        }

        /// <summary>
        /// Gives false for an index outside the flag array.
        /// </summary>
        public bool IsSkullNewlyUnlocked(int index)
        {
            if (index >= 0 && index < m_goldSkullsWon.Length)
            {
                return m_goldSkullsWon[index];
            }
            return false;
        }
        

        /// <summary>
        /// One flag per objective slot, set during UnlockNext and cleared by BkgdLoadCompleted.
        /// </summary>
        public bool[] m_goldSkullsWon = new bool[3];
        #endregion

    }


}
