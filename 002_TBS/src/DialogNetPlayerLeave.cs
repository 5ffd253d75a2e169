/*
 * Defines the dialogs shown around network play: a remote player leaving the match, several join
 * failures, and a confirmation for joining with another profile. Each constructor passes a
 * resource message and button labels to DialogMessage or DialogConfirm, then applies the same
 * sound cues, font, bounce curves, background and colours from TBSGameManager. The two
 * player-leave dialogs keep a TBSPlayer and take their controller from it in Start. The others
 * bind to the first controller in the constructor. Three of the join errors send the game to
 * "StartMenu" when confirmed.
 */
using System;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;

namespace TBS
{
    /// <summary>
    /// One-button message. The text is the leaving player's name, a space, then the
    /// DLG_NETPLAYERLEAVE_CONTINUENOEXIT resource. For example, "Player2" gives "Player2 " followed
    /// by that resource string.
    /// </summary>
    public class DialogNetPlayerLeave : DialogMessage
    {
        /// <summary>
        /// Start reads ControllerIndex from this player, so it must be non-null by the time the
        /// dialog starts.
        /// </summary>
        private TBSPlayer m_player = null;

        public DialogNetPlayerLeave(TBSPlayer player, string leavingPlayerName)
            : base(leavingPlayerName+" "+Properties.AllResources.DLG_NETPLAYERLEAVE_CONTINUENOEXIT, Properties.AllResources.FE_MATCH_CONTINUE)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
            m_player = player;
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            SetBackground("UI\\dialogue_confirm", 70, 65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
        }

        /// <summary>
        /// PlayerIndex is set after base.Start, so this controller is the one in effect once Start
        /// returns.
        /// </summary>
        public override void Start()
        {
            base.Start();
            // The cast maps ControllerIndex 0 to PlayerIndex.One, 1 to PlayerIndex.Two, and so on.
            PlayerIndex = (Microsoft.Xna.Framework.PlayerIndex)m_player.ControllerIndex;
        }
    }

    /// <summary>
    /// Two-button variant of the dialog above. The first button is FE_MATCH_CONTINUE and the
    /// second, cancel, is DLG_PAUSE_QUITMENU.
    /// </summary>
    public class DialogNetPlayerLeaveContinue : DialogConfirm
    {
        private TBSPlayer m_player = null;

        public DialogNetPlayerLeaveContinue(TBSPlayer player, string leavingPlayerName)
            : base(leavingPlayerName + " " + Properties.AllResources.DLG_NETPLAYERLEAVE_CONTINUE, Properties.AllResources.FE_MATCH_CONTINUE, Properties.AllResources.DLG_PAUSE_QUITMENU)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
            m_player = player;
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            SetBackground("UI\\dialogue_confirm", 70, 65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
        }

        public override void Start()
        {
            base.Start();
            PlayerIndex = (Microsoft.Xna.Framework.PlayerIndex)m_player.ControllerIndex;
        }

        /// <summary>
        /// Cancel means "quit to menu" here. The dialog marks itself done and queues the quit
        /// confirmation for the same player. It does not call the base OnCancel.
        /// </summary>
        protected override void OnCancel()
        {
            m_bDone = true;
            World.Instance.GameManager.AddDialog(DialogQuitGameConfirm.Create(m_player));
        }
    }

    public class DialogNetJoinError : DialogMessage
    {
        /// <summary>
        /// There is no player to bind to, so the dialog listens to the first controller. This is
        /// set once in the constructor instead of in Start.
        /// </summary>
        public DialogNetJoinError()
            : base(Properties.AllResources.DLG_NETJOIN_ERROR, Properties.AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            SetBackground("UI\\dialogue_confirm", 100, 65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = Screen.GetFirstController();
        }

        /// <summary>
        /// OK leaves the join flow entirely by moving to "StartMenu". The base OnConfirm is not
        /// called.
        /// </summary>
        protected override void OnConfirm()
        {
            World.Instance.GameManager.MoveTo("StartMenu");
        }
    }

    public class DialogNetJoinOnlinePrivilegeError : DialogMessage
    {
        /// <summary>
        /// The signed-in gamer's Gamertag is formatted into the DLG_NETJOIN_ONLINEPERMISSIONS
        /// resource. sg is dereferenced while the base arguments are built, so a null gamer fails
        /// before the constructor body runs.
        /// </summary>
        public DialogNetJoinOnlinePrivilegeError(Microsoft.Xna.Framework.GamerServices.SignedInGamer sg)
            : base(String.Format(Properties.AllResources.DLG_NETJOIN_ONLINEPERMISSIONS, sg.Gamertag), Properties.AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            SetBackground("UI\\dialogue_confirm", 130, 65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = Screen.GetFirstController();
        }

        /// <summary>
        /// Like DialogNetJoinError, OK returns to "StartMenu".
        /// </summary>
        protected override void OnConfirm()
        {
            World.Instance.GameManager.MoveTo("StartMenu");
        }
    }

    /// <summary>
    /// Same shape and behaviour as DialogNetJoinError; only the message resource differs.
    /// </summary>
    public class DialogNetJoinErrorPlaying : DialogMessage
    {
        public DialogNetJoinErrorPlaying()
            : base(Properties.AllResources.DLG_NETJOIN_PLAYING, Properties.AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            SetBackground("UI\\dialogue_confirm", 100, 65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = Screen.GetFirstController();
        }

        protected override void OnConfirm()
        {
            World.Instance.GameManager.MoveTo("StartMenu");
        }
    }

    /// <summary>
    /// OnConfirm is not overridden here, so pressing OK gets whatever DialogMessage does. It does
    /// not move to "StartMenu" as the join errors above do.
    /// </summary>
    public class DialogNetJoinMaxPlayersError : DialogMessage
    {
        public DialogNetJoinMaxPlayersError()
            : base(Properties.AllResources.DLG_NETJOIN_MAXPLAYERS, Properties.AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            SetBackground("UI\\dialogue_confirm", 100, 75);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = Screen.GetFirstController();
        }
    }

    /// <summary>
    /// Also has no OnConfirm override, so it behaves like DialogNetJoinMaxPlayersError apart from
    /// its message.
    /// </summary>
    public class DialogNetJoinNotEnoughSlotsError : DialogMessage
    {
        public DialogNetJoinNotEnoughSlotsError()
            : base(Properties.AllResources.DLG_NETJOIN_TOOMANYLOCALPLAYERS, Properties.AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            SetBackground("UI\\dialogue_confirm", 100, 75);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = Screen.GetFirstController();
        }
    }

    /// <summary>
    /// Takes its buttons and styling from DialogNetJoinConfirm and passes the gamer through. It
    /// only adds the first-controller binding.
    /// </summary>
    public class DialogNetJoinOtherProfileConfirm : DialogNetJoinConfirm
    {
        public DialogNetJoinOtherProfileConfirm(Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer)
            : base(Properties.AllResources.DLG_NETJOIN_OTHERPROFILE_CONFIRM, gamer)
        {
            PlayerIndex = Screen.GetFirstController();
        }
    }
}
