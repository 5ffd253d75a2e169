/*
 * Offers a joining player the AI-controlled teams on the current level that they could take over,
 * plus a cancel entry. The constructor walks the eight team colours and adds one menu item for
 * each replaceable owner. OnSelected walks the colours again in the same order to turn the chosen
 * menu index back into a colour, then gives that army to the player and converts the owner. If the
 * current screen is not a level screen, the dialog marks itself done at once.
 */
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Input;

namespace TBS
{
    /// <summary>
    /// Lets a player join an AI team in progress
    /// </summary>
    public class DialogJoinInProgress : DialogMenuList
    {
        /// <summary>
        /// The player who takes over the chosen team. Its controller index drives the menu.
        /// </summary>
        TBSPlayer m_player;
        /// <summary>
        /// Number of team items. Menu indices 0 to m_numTeams - 1 are teams, and index m_numTeams
        /// is cancel.
        /// </summary>
        int m_numTeams;

        #region Constructors

        /// <summary>
        /// ctor - needs a player to join
        /// </summary>
        public DialogJoinInProgress(TBSPlayer player)
        {
            #region Set up dialog as a menu list
            ClientDock = UIWidget.ClientDockType.MiddleCenter;
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            this.m_player = player;

            this.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            this.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            this.SetBackground("UI\\dialogue_confirm", 70, 60);
            this.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            this.TextColor_Normal = TBSGameManager.DlgText_Normal;
            this.TextColor_Disabled = TBSGameManager.DlgText_Disabled;
            this.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            this.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            #endregion

            ScreenPlayLevel campaignPlaygroundScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (campaignPlaygroundScreen == null)
            {
                m_bDone = true; // auto-close
                return;
            }

            m_numTeams = 0;

            #region Set up title block
            // The title sits three line spacings above centre. After adding two spacings, the
            // first team item lands one spacing above centre.
            int yVal = -TBSGameManager.DlgLineSpace * 3;
            this.AddTitle(0.0f, yVal, Properties.AllResources.DLG_LOCALPLAYER_JOIN, "ShowcardGothicTitle");
            yVal += TBSGameManager.DlgLineSpace * 2;
            #endregion

            #region AI team menu list
            // go through all the unit owners and find teams that could be replaced
            for (int i = 0; i < 8; ++i)
            {
                // Casts 0 to 7 to a team colour to fetch each owner.
                UnitOwner candidate = campaignPlaygroundScreen.GetPlayer((UnitArchetype.TeamColor)i);
                if (CanReplaceAI(candidate))
                {
                    this.AddMenuItem(0.0f, yVal, candidate.TeamColorString + " "+Properties.AllResources.DLG_LOCALPLAYER_TEAM,
                        "ShowcardGothicTitle");
                    m_numTeams++;
                    yVal += TBSGameManager.DlgLineSpace;
                }
            }
            this.AddMenuItem(0.0f, yVal, Properties.AllResources.DLG_LOCALPLAYER_CANCEL, "ShowcardGothicTitle");
            #endregion
        }
        #endregion

        public override void Start()
        {
            base.Start();
            // Set after base.Start so that only the joining player's controller works the menu.
            base.PlayerIndex = (PlayerIndex)m_player.ControllerIndex;
        }

        private bool CanReplaceAI(UnitOwner uo)
        {
            // AI owners qualify, except Oni owners. Null is rejected.
            return uo != null && uo is UnitOwner_AI && !(uo is UnitOwner_Oni);
        }

        protected override void OnSelected(int menuIndex)
        {
            // Cancel (index m_numTeams) matches no team and does nothing here.
            if (menuIndex < m_numTeams)
            {
                ScreenPlayLevel campaignPlaygroundScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if (campaignPlaygroundScreen == null)
                {
                    return;
                }
                // Counts replaceable owners in the same order as the constructor. For example, if
                // only colours 1 and 4 qualify, menu index 1 maps to colour 4.
                int idx = 0;
                for (int i = 0; i < 8; ++i)
                {                  
                    UnitOwner candidate = campaignPlaygroundScreen.GetPlayer((UnitArchetype.TeamColor)i);
                    if (CanReplaceAI(candidate))
                    {
                        if (menuIndex == idx)
                        {
                            // Army and state are set on the player before the screen converts the
                            // owner.
                            m_player.Army = i;
                            m_player.State = TBSPlayer.PlayerState.PLAYING;
                            campaignPlaygroundScreen.ConvertUnitOwnerToPlayer(m_player);
                            return;
                        }
                        idx++;
                    }
                }
            }
        }
    }
}
