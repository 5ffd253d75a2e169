/*
 * Shows a confirmation warning before the player switches away from the account name stored in
 * TBSOptionsCampaign.Instance.ParseLastUserName; the message is formatted with that old name first
 * and the new name second. The constructor that was used fixes the mode: with an email the dialog
 * creates a new user, without one it signs in. When the player confirms, OnConfirm passes the
 * stored name, password and, in create mode, email to NetAsyncGameManager. Both constructors apply
 * the same background, colors, sounds and font.
 */
namespace TBS
{
    using AngelXNA.Infrastructure;
    using AngelXNA.Net;
    using AngelXNA.UI;

    internal class DialogParseChangeUserWarn : DialogConfirm
    {
        /// <summary>
        /// True only when the three-argument constructor ran; OnConfirm uses it to choose between
        /// ParseCreateUser and ParseSignIn.
        /// </summary>
        private bool m_bCreate;
        /// <summary>
        /// Set only in create mode; the two-argument constructor leaves it null, and OnConfirm
        /// never reads it on the sign-in path.
        /// </summary>
        private string m_email;
        private string m_newUserName;
        private string m_pswd;

        public DialogParseChangeUserWarn(string newUserName, string pswd, string email) : base(string.Format(Properties.AllResources.DLG_PARSE_CHANGEUSERWARN, TBSOptionsCampaign.Instance.ParseLastUserName, newUserName), Properties.AllResources.FE_NET_SIGNIN, Properties.AllResources.FE_MATCH_CANCEL)
        {
            this.m_bCreate = true;
            this.m_newUserName = newUserName;
            this.m_pswd = pswd;
            this.m_email = email;
            base.SetBackground(@"UI\dialogue_confirm", 90, 100);
            base.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            base.TextColor_Normal = TBSGameManager.DlgText_Normal;
            base.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            base.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            base.SoundCue_Start = "UI_Dialog_Enter";
            base.SoundCue_Stop = "UI_Dialog_Exit";
            base.FontName = "ShowcardGothicTitle";
        }

        public DialogParseChangeUserWarn(string newUserName, string pswd) : base(string.Format(Properties.AllResources.DLG_PARSE_CHANGEUSERWARN, TBSOptionsCampaign.Instance.ParseLastUserName, newUserName), Properties.AllResources.FE_NET_SIGNIN, Properties.AllResources.FE_MATCH_CANCEL)
        {
            this.m_bCreate = false;
            this.m_newUserName = newUserName;
            this.m_pswd = pswd;
            base.SetBackground(@"UI\dialogue_confirm", 90, 100);
            base.TextColor_Highlight = TBSGameManager.DlgText_Selected;
            base.TextColor_Normal = TBSGameManager.DlgText_Normal;
            base.DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            base.DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            base.SoundCue_Start = "UI_Dialog_Enter";
            base.SoundCue_Stop = "UI_Dialog_Exit";
            base.FontName = "ShowcardGothicTitle";
        }

        /// <summary>
        /// Returns a fixed vertical position for the message instead of the one the base class
        /// would compute.
        /// </summary>
        protected override float CalculateMsgY()
        {
            return -190f;
        }

        /// <summary>
        /// Runs only on confirm, so cancelling sends nothing; each confirm issues one request whose
        /// result arrives through NetAsyncGameManager.
        /// </summary>
        protected override void OnConfirm()
        {
            if (this.m_bCreate)
            {
                NetAsyncGameManager.ParseCreateUser(this.m_newUserName, this.m_pswd, this.m_email);
            }
            else
            {
                NetAsyncGameManager.ParseSignIn(this.m_newUserName, this.m_pswd);
            }
        }
    }
}
