/*
 * A single shared leaderboard dialog: Create sets which player controls it and which board it
 * shows, then the game manager runs it. Start registers cancel handlers for B, Back and Escape,
 * adds the title, table and back button to the UI layer, and fills the table. Stop removes exactly
 * those handlers and widgets. IsDone turns true once cancel is pressed, the back button is clicked
 * or touched, or the mouse is right-clicked. Each board's text comes from the campaign progress in
 * TBSOptionsCampaign, and leaderboardMapping together with CalcPlayTimeScore gives a board its
 * score id and a sortable number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;

using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Shows a campaign leaderboard: overall completion, gold skulls, total play time, or the
    /// best time of one level. Without an online leaderboard service the boards hold the scores
    /// of this profile.
    /// </summary>
    public class DialogLeaderboards : Dialog
    {
        /// <summary>
        /// The numbers run in order from COMPLETION = 0, so LEVEL_FIRST is 4. With N campaign
        /// levels the normal level boards are 4 to 3+N and the casual ones are 4+N to 3+2N. For
        /// example, with 10 levels the casual boards are 14 to 23.
        /// </summary>
        public enum LeaderboardType
        {
            COMPLETION = 0,
            GOLDSKULLS,
            PLAYTIME,
            PLAYTIME_CASUAL,
            /// <summary>
            /// One board per campaign level, then one per level on casual.
            /// </summary>
            LEVEL_FIRST,
            /// <summary>
            /// The casual block starts right after the normal block, so level i on casual is always
            /// LEVEL_CASUAL_FIRST + i.
            /// </summary>
            LEVEL_CASUAL_FIRST = LEVEL_FIRST + TBSOptionsCampaign.NUM_CAMPAIGN_LEVELS,
            LEVEL_CASUAL_LAST = LEVEL_CASUAL_FIRST + TBSOptionsCampaign.NUM_CAMPAIGN_LEVELS - 1,
        }

        /// <summary>
        /// Score id of each board.
        /// </summary>
        public static Dictionary<LeaderboardType, string> leaderboardMapping = CreateMapping();

        /// <summary>
        /// Fills in ids for the four overall boards and two per level. The digits use the invariant
        /// culture, so the ids do not change with the device locale.
        /// </summary>
        private static Dictionary<LeaderboardType, string> CreateMapping()
        {
            Dictionary<LeaderboardType, string> map = new Dictionary<LeaderboardType, string>();
            map[LeaderboardType.COMPLETION] = "completion";
            map[LeaderboardType.GOLDSKULLS] = "goldskulls";
            map[LeaderboardType.PLAYTIME] = "playtime";
            map[LeaderboardType.PLAYTIME_CASUAL] = "playtime_casual";
            for (int i = 0; i < TBSOptionsCampaign.NUM_CAMPAIGN_LEVELS; ++i)
            {
                // Adding an int to an enum value gives another enum value. For example, i = 3 maps
                // LEVEL_FIRST + 3 to "level_3" and LEVEL_CASUAL_FIRST + 3 to "level_3_casual".
                map[LeaderboardType.LEVEL_FIRST + i] = "level_" + i.ToString(CultureInfo.InvariantCulture);
                map[LeaderboardType.LEVEL_CASUAL_FIRST + i] = "level_" + i.ToString(CultureInfo.InvariantCulture) + "_casual";
            }
            return map;
        }

        private static DialogLeaderboards s_instance;

        public static DialogLeaderboards Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new DialogLeaderboards();
                return s_instance;
            }
        }

        /// <summary>
        /// Create always returns the same instance, so a view chosen earlier with SetView carries
        /// over. The player index and board type set here are read later by Start and the cancel
        /// handler.
        /// </summary>
        public static DialogLeaderboards Create(PlayerIndex playerIndex, LeaderboardType type)
        {
            DialogLeaderboards dlg = Instance;
            dlg.PlayerIndex = playerIndex;
            dlg.m_type = type;
            return dlg;
        }

        public static LeaderboardType GetTypeFromMapIdx(int mapIdx, bool bCasual)
        {
            // The index is clamped to the valid level range: -2 becomes 0, and anything past the
            // last level becomes the last level. The result therefore always lands inside the
            // normal or casual block.
            int idx = Math.Max(0, Math.Min(mapIdx, TBSOptionsCampaign.NUM_CAMPAIGN_LEVELS - 1));
            return (bCasual ? LeaderboardType.LEVEL_CASUAL_FIRST : LeaderboardType.LEVEL_FIRST) + idx;
        }

        /// <summary>
        /// Completion decides first, then the shorter total time (in seconds).
        /// </summary>
        public static int CalcPlayTimeScore(int completion, int totalTime)
        {
            // The score is completion times 1,000,000 plus a remainder that grows as the time
            // shrinks, so completion always ranks first. For example, completion 80 with 3600 s
            // gives 80,000,000 + 996,399 = 80,996,399. Times are clamped to 0..999999, and
            // completion must stay below 2148 for the product to fit in an int.
            const int MAX_TIME = 999999;
            int time = Math.Max(0, Math.Min(totalTime, MAX_TIME));
            return completion * (MAX_TIME + 1) + (MAX_TIME - time);
        }

        /// <summary>
        /// m_type picks the title and rows in Start, m_view is passed to the table when rows are
        /// written, and m_bDone is set by the cancel input.
        /// </summary>
        private LeaderboardType m_type;
        private int m_view;
        private bool m_bDone;

        private UILabel m_title;
        private LeaderboardUITable m_table;
        private TBSFEMenuButton m_back;

        /// <summary>
        /// The widgets are built once here and reused each time the shared dialog is shown.
        /// </summary>
        private DialogLeaderboards()
        {
            m_title = new UILabel();
            m_title.HorizontalAlignment = TextActor.Alignment.Center;
            m_title.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_title.Color = TBSGameManager.DlgText_Normal;
            m_title.FontName = "IGMenuTitle";
            m_title.ClientPosition = new Vector2(0, -260);

            m_table = new LeaderboardUITable(false, new Color(0, 0, 0, 48));
            m_table.ScreenSize = new Vector2(900, 420);
            m_table.ClientPosition = new Vector2(190, 160);

            m_back = new TBSFEMenuButton(InputManager.GamePadButton.B);
            m_back.HasFrame = false;
            m_back.ClientDock = UIWidget.ClientDockType.BottomCenter;
            m_back.HorizontalAlignment = TextActor.Alignment.Center;
            m_back.Text = AllResources.FE_BACK;
            m_back.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            m_back.TextColor_Normal = TBSGameManager.DlgText_Normal;
            m_back.TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            m_back.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            m_back.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            m_back.ClientPosition = new Vector2(0, -60);

            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            SetBackground("UI\\pause_menu", 180, 150);
        }

        /// <summary>
        /// 0 shows the whole board, 1 the rows around the player's own score.
        /// </summary>
        public void SetView(int view)
        {
            m_view = view;
        }

        public override void Start()
        {
            base.Start();

            // The instance is reused, so the flag must be cleared; otherwise a dialog that was
            // closed before would close again straight away.
            m_bDone = false;

            // These three registrations use this dialog as owner and must match the three removals
            // in Stop.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            m_title.Clear();
            m_title.AddText(GetTitle(m_type));

            World.Instance.Add(m_title, "UI");
            World.Instance.Add(m_table, "UI");
            World.Instance.Add(m_back, "UI");

            // The table is filled only after the title text is set and the widgets are added to
            // the world.
            ReadLeaderboard(m_table, m_type);
        }

        public override void Stop()
        {
            base.Stop();

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnCancelButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnCancelKeyDown, this);

            World.Instance.Remove(m_title);
            World.Instance.Remove(m_table);
            World.Instance.Remove(m_back);
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        public void OnCancelButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            // Input is ignored while the dialog is disabled, and also when it comes from another
            // controller unless any controller may drive it.
            if (!Enabled || (!UseAnyController && PlayerIndex != (PlayerIndex)controllerIndex))
                return;
            m_bDone = true;
        }

        public void OnCancelKeyDown(object o, Keys key)
        {
            if (Enabled)
                m_bDone = true;
        }

        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // A right click anywhere, or a click on the back button, closes the dialog. The event
            // is always reported as handled, so clicks do not reach what lies beneath.
            if (button == InputManager.MouseButton.Right || m_back.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                m_bDone = true;
            return true;
        }

        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (m_back.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                m_bDone = true;
            return true;
        }

        private static string GetTitle(LeaderboardType type)
        {
            // Both difficulties share one title for total time, and every per-level board uses the
            // same level-time title.
            switch (type)
            {
                case LeaderboardType.COMPLETION: return AllResources.DLG_LBOARDS_OVERALL;
                case LeaderboardType.GOLDSKULLS: return AllResources.DLG_LBOARDS_SKULLS;
                case LeaderboardType.PLAYTIME:
                case LeaderboardType.PLAYTIME_CASUAL: return AllResources.DLG_LBOARDS_TOTALTIME;
                default: return AllResources.DLG_LBOARDS_TIME;
            }
        }

        /// <summary>
        /// The score of this profile on a board, as shown; null when it has none.
        /// </summary>
        public static string GetLocalScoreText(LeaderboardType type)
        {
            // Each case builds its text from the saved campaign data; a negative best time or best
            // round count means the level has no result.
            TBSOptionsCampaign.CampaignLevelData[] data = TBSOptionsCampaign.Instance.CampaignData;
            switch (type)
            {
                case LeaderboardType.COMPLETION:
                {
                    int won = 0;
                    for (int i = 0; i < data.Length; ++i)
                        if (data[i].m_bestRounds >= 0 || data[i].m_bestRoundsCasual >= 0)
                            ++won;
                    // A level counts once if it was won on either difficulty. Integer division
                    // rounds down, so 2 of 3 levels gives 66%.
                    return (won * 100 / data.Length).ToString(CultureInfo.InvariantCulture) + "%";
                }
                case LeaderboardType.GOLDSKULLS:
                {
                    int skulls = 0;
                    for (int i = 0; i < data.Length; ++i)
                        for (int j = 0; j < data[i].m_goldSkulls.Length; ++j)
                            if (data[i].m_goldSkulls[j])
                                ++skulls;
                    return skulls.ToString(CultureInfo.InvariantCulture);
                }
                case LeaderboardType.PLAYTIME:
                case LeaderboardType.PLAYTIME_CASUAL:
                {
                    // The total is shown only when every level has a time on that difficulty; a
                    // single missing level makes the whole result null.
                    bool bCasual = type == LeaderboardType.PLAYTIME_CASUAL;
                    float total = 0;
                    for (int i = 0; i < data.Length; ++i)
                    {
                        float t = bCasual ? data[i].m_bestTimeCasual : data[i].m_bestTime;
                        if (t < 0)
                            return null;
                        total += t;
                    }
                    return ScreenWorldMap.GetFormattedTimeString(total);
                }
                default:
                {
                    // The board's offset from the start of its block gives the level. For example,
                    // LEVEL_CASUAL_FIRST + 2 is casual level 2; an index outside the campaign data
                    // gives null.
                    bool bCasual = type >= LeaderboardType.LEVEL_CASUAL_FIRST;
                    int idx = (int)type - (int)(bCasual ? LeaderboardType.LEVEL_CASUAL_FIRST : LeaderboardType.LEVEL_FIRST);
                    if (idx < 0 || idx >= data.Length)
                        return null;
                    float t = bCasual ? data[idx].m_bestTimeCasual : data[idx].m_bestTime;
                    return t < 0 ? null : ScreenWorldMap.GetFormattedTimeString(t);
                }
            }
        }

        /// <summary>
        /// Fills a table with the rows of a board.
        /// </summary>
        public void ReadLeaderboard(LeaderboardUITable table, LeaderboardType type)
        {
            if (table == null)
                return;
            // The table's lock is held while its rows are rewritten, so the start call and the row
            // update stay together.
            lock (table)
            {
                // A non-zero view asks the table for the rows around the player's own score.
                table.RowUpdateStart(m_view != 0);
                string score = GetLocalScoreText(type);
                if (score != null)
                {
                    TBSPlayer player = TBSPlayerList.Instance.GetFirstLocalPlayer();
                    // If there is no local player or the player's name is empty, the generic
                    // player label is used.
                    string name = (player != null && !string.IsNullOrEmpty(player.Name)) ? player.Name : AllResources.DLG_LBOARDS_PLAYER;
                    // Only this profile's score appears, always at rank 1; if there is no score,
                    // the table keeps no rows.
                    table.RowUpdate(player, "1", name, score);
                }
            }
        }
    }
}
