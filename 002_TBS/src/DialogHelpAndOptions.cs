/*
 * Builds three menu dialogs on DialogMenuList: a list of the players in the current asynchronous
 * game session, a gamercard view for one of those players, and a help-and-options menu that opens
 * further dialogs. Each keeps one static instance, made on the first Create call, and later calls
 * reuse it, so state persists between showings. Choosing a roster name in the player list passes
 * that player's xuid and gamertag to DialogViewGamerCard.Create and adds the result to the game
 * manager. The player list and the card fill their rows in Start from the current session or
 * profile, while the help menu's rows are fixed in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;

namespace TBS
{

    public class DialogSelectGamerCard : DialogMenuList
    {
        #region Singleton
        /// <summary>
        /// The instance lives for the rest of the program, and only PlayerIndex changes between
        /// calls, so rows from an earlier showing remain until Start rebuilds them.
        /// </summary>
        public static Dialog Create(PlayerIndex pi)
        {
            if (s_instance == null)
                s_instance = new DialogSelectGamerCard();
            s_instance.PlayerIndex = pi;

            return s_instance;
        }

        static DialogSelectGamerCard s_instance;
        protected DialogSelectGamerCard()
        {
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            ClientDock = UIWidget.ClientDockType.TopCenter;

            int sy = -110;
            int lineSpace = TBSGameManager.DlgLineSpace;
            // The title sits at -190, which is 80 above the first roster row that Start places at
            // -110.
            AddTitle(0, sy - 80, TBS.Properties.AllResources.DLG_GAMERCARDS_VIEW, "IGMenuTitle");

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SetBackground("UI\\pause_menu", 70, 60);
        }
        #endregion

        bool m_bActive;

        public override void Start()
        {
            // Stays false while the item list is rebuilt, so IsActive reports false until the rows
            // are in place and base.Start is about to run.
            m_bActive = false;
            // Rows from a previous showing are removed here because the instance is reused.
            m_menuItems.Clear();

            int y = -110;
            int lineSpace = TBSGameManager.DlgLineSpace;
            // The turn log's session is preferred, and the async game list's session is the
            // fallback when none is set.
            AngelXNA.Net.AsyncGameSession session = AsyncTurnLog.Instance.Session;
            if (session == null) session = ScreenAsyncGameList.GetSession();

            // (QCT) Additional sanity check
            // This can occur if the user quits before the Session has been established.
            if ((ScreenPlayLevel.IsAsyncGame) && (session != null) && (session.Roster != null))
            {

                // Null roster slots are skipped without advancing y, so the listed names stay
                // evenly spaced.
                for (int index = 0; index < session.Roster.Count; index++)
                {
                    if (session.Roster[index] != null)
                    {
                        AddMenuItem(0, y, session.Roster[index].Gamertag, "ShowcardGothicUIBigger");
                        y += lineSpace;
                    }
                }
            }
            // Back is always added last, so with no async game, no session or no roster it is the
            // only row.
            AddMenuItem(0, y, TBS.Properties.AllResources.FE_BACK,"ShowcardGothicUIBigger");

            m_bActive = true;
            base.Start();
        }
        /// <summary>
        /// m_bActive drops only after base.Stop has run.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            m_bActive = false;
        }
        public override bool IsActive()
        {
            return m_bActive;
        }

        /// <summary>
        /// The menu index is used directly as a roster index. The bounds and null checks mean an
        /// index at or beyond Roster.Count opens nothing here, such as Back's index when no slots
        /// were skipped. Any exception from creating or adding the card dialog is swallowed.
        /// </summary>
        protected override void OnSelected(int menuIndex)
        {
            if (ScreenPlayLevel.IsAsyncGame == true)
            {
                AngelXNA.Net.AsyncGameSession session = AsyncTurnLog.Instance.Session;
                if (session == null) session = ScreenAsyncGameList.GetSession();

                if (session != null && session.Roster != null && menuIndex >= 0 && menuIndex < session.Roster.Count && session.Roster[menuIndex] != null)
                {
                    try { World.Instance.GameManager.AddDialog(DialogViewGamerCard.Create(PlayerIndex, session.Roster[menuIndex].Xuid, session.Roster[menuIndex].Gamertag)); }
                    catch { }
                }
            }
        }
    }

    public class DialogViewGamerCard : DialogMenuList
    {
        /// <summary>
        /// Indices into m_menuItems that match the order in which the constructor adds the six info
        /// rows; Back follows at index 6.
        /// </summary>
        const int ROW_NAME = 0;
        const int ROW_REP = 1;
        const int ROW_GAMERSCORE = 2;
        const int ROW_MOTTO = 3;
        const int ROW_LOCATION = 4;
        const int ROW_BIO = 5;

        #region Singleton
        /// <summary>
        /// Stores the target on the shared instance; nothing is loaded until Start.
        /// </summary>
        public static Dialog Create(PlayerIndex pi, ulong xuid, string gamertag)
        {
            if (s_instance == null)
                s_instance = new DialogViewGamerCard();
            s_instance.PlayerIndex = pi;
            s_instance.m_xuid = xuid;
            s_instance.m_gamertag = gamertag;
            return s_instance;
        }

        static DialogViewGamerCard s_instance;
        protected DialogViewGamerCard()
        {
            // Every state uses the normal colour and no drop shadow, so the info rows read as
            // plain text rather than as choices.
            TextColor_Highlight = TBSGameManager.DlgText_Normal;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            TextColor_Disabled = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = Color.Transparent;
            DropShadow_Normal = Color.Transparent;

            ClientDock = UIWidget.ClientDockType.TopCenter;

            int sy = -200;

            // Rows are packed 20 tighter than the standard dialog spacing, starting at -200, with
            // the title 70 above them.
            int lineSpace = TBSGameManager.DlgLineSpace - 20;
            AddTitle(0, sy - 70, "", "IGMenuTitle");

            AddMenuItemDisabled(0, sy, "", "ShowcardGothicUIBig");
            sy += lineSpace;
            AddMenuItemDisabled(0, sy, "", "ShowcardGothicUIBig");
            sy += lineSpace;
            AddMenuItemDisabled(0, sy, "", "ShowcardGothicUIBig");
            sy += lineSpace;
            AddMenuItemDisabled(0, sy, "", "ShowcardGothicUIMed");
            sy += lineSpace;

            AddMenuItemDisabled(0, sy, "", "ShowcardGothicUIMed");
            sy += lineSpace;

            AddMenuItemDisabled(0, sy, "", "ShowcardGothicUISmall");
            // The bio row gets negative line spacing so its wrapped lines sit close together.
            m_menuItems[m_menuItems.Count - 1].LineSpacing = -5;
            // Nine shortened line steps are reserved below the bio for its wrapped text before
            // Back is placed; for example, a lineSpace of 30 puts Back 216 below the bio row.
            sy += (lineSpace - 6) * 9;

            AddMenuItem(0, sy, TBS.Properties.AllResources.FE_BACK, "ShowcardGothicUIBigger");

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SetBackground("UI\\pause_menu", 140, 75);
        }
        #endregion

        string m_gamertag;
        ulong m_xuid;

        /// <summary>
        /// Empties the six info rows and, when asked, the title; Back keeps its text.
        /// </summary>
        private void Clear(bool bClearTitle)
        {
            if (bClearTitle)
                m_title.Clear();
            m_menuItems[ROW_NAME].Clear();
            m_menuItems[ROW_REP].Clear();
            m_menuItems[ROW_GAMERSCORE].Clear();
            m_menuItems[ROW_MOTTO].Clear();
            m_menuItems[ROW_LOCATION].Clear();
            m_menuItems[ROW_BIO].Clear();
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            // After the base sets the enabled state, the six info rows are forced back to
            // disabled, so among the items only Back can be enabled.
            set
            {
                base.Enabled = value;
                m_menuItems[ROW_NAME].Enabled = false;
                m_menuItems[ROW_REP].Enabled = false;
                m_menuItems[ROW_GAMERSCORE].Enabled = false;
                m_menuItems[ROW_MOTTO].Enabled = false;
                m_menuItems[ROW_LOCATION].Enabled = false;
                m_menuItems[ROW_BIO].Enabled = false;
            }
        }

        public override void Start()
        {
            // Text from a previously viewed card is cleared first; with a null gamertag the dialog
            // shows an empty card with only Back.
            Clear(true);
            if (m_gamertag != null)
            {
                m_title.AddText(m_gamertag);
                GetProfile();
            }
            base.Start();
        }

        StringBuilder m_strBuilder = new StringBuilder();
        /// <summary>
        /// Word-wraps s into lines of at most maxLength characters. It breaks before the last space
        /// in each window, or cuts hard when the window has no space. For example, "aaa bbb ccc"
        /// with maxLength 5 becomes "aaa\n bbb\n ccc", because each following line begins with the
        /// space it broke on. A null string or null label leaves the label untouched.
        /// </summary>
        private void SetupTextLabel(UILabel textLabel, string s, int maxLength)
        {
            if (s == null || textLabel == null)
                return;

            textLabel.Clear();

            if (s.Length <= maxLength)
            {
                textLabel.AddText(s);
                return;
            }

            // Any exception during wrapping leaves the label empty, since it was cleared above.
            try
            {
                int nLookRightIndex = maxLength;
                int iFirstChar = 0;
                // The shared builder is emptied so that text from an earlier call does not carry
                // over.
                m_strBuilder.Remove(0, m_strBuilder.Length);
                while (iFirstChar + maxLength < s.Length)
                {
                    // Searches backward over the positions iFirstChar+1 to iFirstChar+maxLength,
                    // so a space that is found moves iFirstChar forward by at least one.
                    int nWrapIndex = s.LastIndexOf(' ', nLookRightIndex, maxLength);
                    if (nWrapIndex <= 0)
                        nWrapIndex = Math.Min(iFirstChar + maxLength, s.Length);
                    m_strBuilder.Append(s.Substring(iFirstChar, nWrapIndex - iFirstChar));
                    m_strBuilder.Append("\n");

                    iFirstChar = nWrapIndex;
                    nLookRightIndex = iFirstChar + maxLength;
                }
                if (iFirstChar < s.Length)
                    m_strBuilder.Append(s.Substring(iFirstChar, s.Length - iFirstChar));
                textLabel.AddText(m_strBuilder.ToString());
            }
            catch { }
        }

        /// <summary>
        /// Maps reputation to five stars in bands of 20, with the unfilled stars wrapped in gray
        /// tags. For example, 55 falls in the 40 to 60 band and yields three plain stars and two
        /// gray ones. Values at or below 20, including negative ones, still show one star.
        /// </summary>
        string GetReputationString(float rep)
        {
            string stars = TBS.Properties.AllResources.DLG_GAMERCARD_REP;
            if (rep <= 20)
                stars += "*<gray>****</gray>";
            else if (rep <= 40)
                stars += "**<gray>***</gray>";
            else if (rep <= 60)
                stars += "***<gray>**</gray>";
            else if (rep <= 80)
                stars += "****<gray>*</gray>";
            else
                stars += "*****";
            return stars;
        }

        /// <summary>
        /// Looks up the gamer by gamertag through XNA GamerServices, then fills the reputation,
        /// gamerscore, motto, location and bio rows; motto and bio are wrapped at 30 characters. If
        /// the gamer or profile is null, or any call throws, the rows stay as Start cleared them.
        /// </summary>
        void GetProfile()
        {
            try
            {
                Microsoft.Xna.Framework.GamerServices.Gamer gamer = Microsoft.Xna.Framework.GamerServices.Gamer.GetFromGamertag(m_gamertag);
                Microsoft.Xna.Framework.GamerServices.GamerProfile profile = gamer != null ? gamer.GetProfile() : null;
                if (profile != null)
                {
                    m_menuItems[ROW_REP].AddText(GetReputationString(profile.Reputation));
                    m_menuItems[ROW_GAMERSCORE].AddText(TBS.Properties.AllResources.DLG_GAMERCARD_SCORE + profile.GamerScore.ToString());
                    TBS.ScriptCommands.TextUtil.SetupTextLabel(m_menuItems[ROW_MOTTO], profile.Motto, 30);
                    m_menuItems[ROW_LOCATION].AddText(profile.Region.DisplayName);
                    TBS.ScriptCommands.TextUtil.SetupTextLabel(m_menuItems[ROW_BIO], profile.Bio, 30);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Display the help menu for the game with the basic game controls 
    /// </summary>
    public class DialogHelpAndOptions : DialogMenuList
    {
        #region Singleton
        /// <summary>
        /// Returns the shared instance; its rows are built once in the constructor, so only the
        /// player index changes.
        /// </summary>
        public static DialogHelpAndOptions Create(PlayerIndex player)
        {
            if (s_instance == null)
                s_instance = new DialogHelpAndOptions();
            s_instance.PlayerIndex = player;

            return s_instance;
        }

        static DialogHelpAndOptions s_instance;
        private DialogHelpAndOptions()
        {
            ClientDock = UIWidget.ClientDockType.TopCenter;
            int lineSpace = TBSGameManager.DlgLineSpace + 9;
            string fontText = "ShowcardGothicUIBigger";
            SetBackground("UI\\pause_menu", 80, 80);

            // Six rows spaced lineSpace apart start at -2.5 lineSpace so they centre on 0; a
            // lineSpace of 50 puts them from -125 to 125.
            int sy = (int)Math.Round(-lineSpace * 2.5f);

            AddMenuItem(0, sy, TBS.Properties.AllResources.UI_HELP_CONTROLS, fontText);
            AddMenuItem(0, sy + lineSpace, TBS.Properties.AllResources.UI_HELP_HOWTOPLAY, fontText);
            AddMenuItem(0, sy + (lineSpace * 2), TBS.Properties.AllResources.UI_HELP_SETTINGS, fontText);
            AddMenuItem(0, sy + (lineSpace * 3), TBS.Properties.AllResources.UI_HELP_CREDITS, fontText);
            AddMenuItem(0, sy + (lineSpace * 4), TBS.Properties.AllResources.FE_TECHSUPPORT, fontText);
            AddMenuItem(0, sy + (lineSpace * 5), TBS.Properties.AllResources.DLG_BACK, fontText);

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
        }
        #endregion

        /// <summary>
        /// Each handled row clears m_bDone and then adds the chosen dialog; index 5, Back, has no
        /// case and does nothing here.
        /// </summary>
        protected override void OnSelected(int menuIndex)
        {
            switch (menuIndex)
            {
                case 0: //Controls
                    m_bDone = false;
                    // Gamepad and touch input each get their own controls screen, and any other
                    // input type falls through to the PC version.
                    if (m_selectType == ScreenMenu.SelectInputType.Gamepad)
                        World.Instance.GameManager.AddDialog(DialogControlsGamepad.Create(PlayerIndex));
                    else if (m_selectType == ScreenMenu.SelectInputType.Touch)
                        World.Instance.GameManager.AddDialog(DialogControlsPhone.Create(PlayerIndex));
                    else
                        World.Instance.GameManager.AddDialog(DialogControlsPC.Create(PlayerIndex));
                    break;
                case 1: //How to Play
                    m_bDone = false;
                    World.Instance.GameManager.AddDialog(DialogHowToPlay.Create(PlayerIndex));
                    break;
                case 2: //Settings(sound/vibration settings)
                    m_bDone = false;
                    World.Instance.GameManager.AddDialog(DialogSettings.Create(PlayerIndex));
                    break;
                case 3:
                    m_bDone = false;
                    // Credits and tech support are constructed fresh on each selection rather than
                    // taken from a Create method.
                    World.Instance.GameManager.AddDialog( new DialogCredits( PlayerIndex));
                    break;
                case 4:
                    m_bDone = false;
                    World.Instance.GameManager.AddDialog(new DialogTechSupport(PlayerIndex));
                    break;
            }
        }
    }
}
