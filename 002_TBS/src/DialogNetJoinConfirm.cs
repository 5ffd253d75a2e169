/*
 * A confirmation dialog for joining a network match, with continue and cancel options. It is
 * styled with the game's sounds, font, background and colours, and it is tied to one signed-in
 * gamer. A network session can be stored with it and is released when the dialog stops.
 */
namespace TBS
{
    using AngelXNA.UI;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Net;
    using TBS.Properties;

    public class DialogNetJoinConfirm : DialogConfirm
    {
        private SignedInGamer m_gamer;
        private NetworkSession m_session;

        protected DialogNetJoinConfirm(string msg, SignedInGamer gamer) : base(msg, AllResources.FE_MATCH_CONTINUE, AllResources.DLG_CANCEL)
        {
            base.SoundCue_Select = "2D_MenuSelect";
            base.SoundCue_Highlight = "2D_MenuHighlight";
            base.SoundCue_Cancel = "2D_MenuCancel";
            base.SoundCue_Start = "UI_Dialog_Enter";
            base.SoundCue_Stop = "UI_Dialog_Exit";
            base.FontName = "ShowcardGothicTitle";
            base.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            base.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            this.SetBackground(@"UI\dialogue_confirm", 90, 65);
            base.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            base.TextColor_Normal = TBSGameManager.DlgText_Normal;
            base.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            base.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            this.m_gamer = gamer;
            // The player index comes from the gamer passed in, so a null gamer throws here.
            base.PlayerIndex = gamer.PlayerIndex;
        }

        /// <summary>
        /// Chains through the session overload with a null session.
        /// </summary>
        public DialogNetJoinConfirm(SignedInGamer gamer) : this(gamer, (NetworkSession)null)
        {
        }

        public DialogNetJoinConfirm(SignedInGamer gamer, NetworkSession session) : this(AllResources.DLG_NETJOIN_CONFIRM, gamer)
        {
            this.m_session = session;
        }

        protected override void OnConfirm()
        {
            if (LoadingDisplay.Instance.IsActive)
            {
                // Clearing the done flag keeps the dialog open while loading is shown. Otherwise
                // the flag is left as it is.
                this.m_bDone = false;
            }
        }

        public override void Stop()
        {
            base.Stop();
            // The session reference is dropped only after the base teardown has run.
            this.m_session = null;
        }
    }
}
