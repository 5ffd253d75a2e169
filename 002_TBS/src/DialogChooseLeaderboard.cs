/*
 * A leaderboard-category menu backed by one shared dialog instance. Create reuses that instance
 * and refreshes its player index. If the game requires a title update, Create starts the update
 * and returns null instead, so callers must handle a null dialog. The first four entries clear
 * m_bDone and add a DialogLeaderboards or the level picker on top of this menu. The fifth entry,
 * Back, matches no branch in OnSelected, so m_bDone is left as the base class set it.
 */
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Util;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;
using TBS.Properties;

namespace TBS
{
    // Dialog to select a leaderboard: completion or skulls and level.
    public class DialogChooseLeaderboard : DialogMenuList
    {
        /// <summary>
        /// The single reused instance; the menu items are built once in the constructor and kept
        /// for later openings.
        /// </summary>
        static DialogChooseLeaderboard s_instance;

        public static DialogChooseLeaderboard Create( PlayerIndex playerIndex )
        {
            if ( s_instance == null )
            {
                s_instance = new DialogChooseLeaderboard();
            }

            ClientGame game = (ClientGame)World.Instance.Game;
            // This check runs after the instance exists, so a refused request still leaves
            // s_instance built. It returns null without updating PlayerIndex.
            if ( game.IsTitleUpdateRequired() )
            {
                game.TitleUpdate( true );
                return null;

            }

            s_instance.PlayerIndex = playerIndex;
            return s_instance;
        }

        private DialogChooseLeaderboard()
        {            
            ClientDock = AngelXNA.UI.UIWidget.ClientDockType.MiddleCenter;

            const string fontName = "ShowcardGothicTitle";

            int lineSpace = TBSGameManager.DlgLineSpace;
            // The layout is anchored two line spaces above centre. For example, with lineSpace 40,
            // hBase is -80, the title sits at -160 and the five entries at -80, -40, 0, 40 and 80.
            int hBase = MathUtil.Round( -lineSpace * 2f );
            AddTitle( 0, hBase - 80, AllResources.DLG_PAUSE_LEADERBOARDS, "IGMenuTitle" );

            AddMenuItem( 0, hBase, AllResources.DLG_LBOARDS_COMPLETION, fontName );
            AddMenuItem( 0, hBase + lineSpace, AllResources.DLG_LBOARDS_GOLDSKULLS, fontName );
            AddMenuItem( 0, hBase + lineSpace * 2, AllResources.DLG_LBOARDS_BESTTIME, fontName );
            AddMenuItem( 0, hBase + lineSpace * 3, AllResources.DLG_LBOARDS_LEVELTIME, fontName );
            AddMenuItem( 0, hBase + lineSpace * 4, AllResources.DLG_BACK, fontName );

            m_title.Color = Color.Black;
            m_title.DropShadowColor = Color.Gray;
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SetBackground( "UI\\pause_menu", 100, 90 );
            m_background.ClientPosition = new Vector2( 0, 40 );

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
        }

        protected override void OnSelected( int menuIndex )
        {
            if ( 0 == menuIndex )
            {
                // Clearing m_bDone keeps this menu from reporting done while the chosen
                // leaderboard dialog is added above it.
                m_bDone = false;
                World.Instance.GameManager.AddDialog( DialogLeaderboards.Create( base.PlayerIndex, DialogLeaderboards.LeaderboardType.COMPLETION));
            }
            else if ( 1 == menuIndex )
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog( DialogLeaderboards.Create( base.PlayerIndex, DialogLeaderboards.LeaderboardType.GOLDSKULLS ) );
            }
            else if ( 2 == menuIndex )
            {
                m_bDone = false;
                World.Instance.GameManager.AddDialog( DialogLeaderboards.Create( base.PlayerIndex, DialogLeaderboards.LeaderboardType.PLAYTIME ) );
            }
            else if ( 3 == menuIndex )
            {
                m_bDone = false;
                // The level-time entry opens the level picker when there is no current map (index
                // below zero) or the profile overview screen is showing. Otherwise it goes
                // straight to the current map's leaderboard, chosen from the map index and whether
                // campaign difficulty is Casual.
                int index = ScreenWorldMap.CurrentMapIndex;
                if ( World.Instance.GameManager.GetCurrentScreen() is ScreenProfileOverview || index < 0)
                {
                    World.Instance.GameManager.AddDialog( DialogChooseLevelLeaderboard.Create( base.PlayerIndex ) );
                }
                else
                {
                    bool bCasual = ( TBSOptionsCampaign.Instance.Difficulty == TBSOptionsCampaign.DifficultyType.Casual );
                    World.Instance.GameManager.AddDialog( DialogLeaderboards.Create( base.PlayerIndex, DialogLeaderboards.GetTypeFromMapIdx( index, bCasual ) ) );
                }
            }
        }
    }
}
