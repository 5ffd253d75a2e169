/*
 * Message and confirm dialogs for network and online failures. Each is built from localized text
 * with the same sound cues, colours and bounce curves, and is bound to the first controller the
 * screen reports. The player-left dialogs disconnect the net game when they start and recheck
 * their visibility every frame through one shared check, so they stay hidden while a sign-in
 * change is pending. The online-disconnect dialog can return to the start menu on OK, and the
 * async retry dialog broadcasts messages so that listeners retry the turn send or leave it.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.Util;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// A dialog that informs the user that a player has left the game they were in.
    /// </summary>
    public class DialogNetPlayerDisconnected : DialogMessage
    {
        /// <summary>
        /// Shows the player-left message with a single OK button.
        /// </summary>
        public DialogNetPlayerDisconnected()
            : base(UILabel.Xbox(AllResources.DLG_NETPLAYERLEAVE_DISCONNECTED), AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            FontName = "ShowcardGothicTitle";

            SetBackground("UI\\dialogue_confirm", 70, 75);
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            
            // No player is passed in, so input is taken from the first controller the screen
            // reports.
            PlayerIndex = AngelXNA.UI.Screen.GetFirstController();
        }

        public override void Start()
        {
            base.Start();
            // Disconnects as soon as the dialog starts, so the session ends before the player
            // presses OK.
            World.Instance.NetGameManager.Disconnect();
            Visible = ShouldBeVisible();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            // Visibility is rechecked every frame, so the dialog reappears once the conditions in
            // ShouldBeVisible clear.
            Visible = ShouldBeVisible();
        }

        /// <summary>
        /// True only when the platform does not report itself visible, the sign-in state has not
        /// changed, and no DialogSignInChanged is open; the campaign and async variants reuse this
        /// check.
        /// </summary>
        internal static bool ShouldBeVisible()
        {
            return !Platform.Instance.IsVisible && !TBSPlayerList.Instance.IsSignInChanged &&       // Changed Controller Status
                    !World.Instance.GameManager.HasDialog(typeof(DialogSignInChanged));
        }
    }

    /// <summary>
    /// A dialog that informs the user that the connection to Xbox LIVE was lost.
    /// </summary>
    public class DialogXBLDisconnect : DialogMessage
    {
        /// <summary>
        /// Whether OK returns to the start menu; the parameterless constructor sets it to true.
        /// </summary>
        private bool m_bMainMenu = true;
        public DialogXBLDisconnect()
            : this(true)
        {
        }

        /// <summary>
        /// Pass false to stay on the current screen after OK.
        /// </summary>
        public DialogXBLDisconnect(bool bMainMenu)
            : base(UILabel.Xbox(AllResources.DLG_XBL_DISCONNECT), AllResources.DLG_OK)
        {
            m_bMainMenu = bMainMenu;
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            FontName = "ShowcardGothicTitle";

            SetBackground("UI\\dialogue_confirm", 70, 75);
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            PlayerIndex = AngelXNA.UI.Screen.GetFirstController();
        }
        protected override void OnConfirm()
        {
            base.OnConfirm();
            // Disconnects on OK rather than on start, unlike the player-left dialogs.
            World.Instance.NetGameManager.Disconnect();
            if (m_bMainMenu)
            {
                // Goes to the start menu only when the dialog was constructed with bMainMenu true.
                World.Instance.GameManager.MoveTo("StartMenu");
            }
        }
    }
    /// <summary>
    /// A dialog that informs the user that connecting to Xbox LIVE failed.
    /// </summary>
    public class DialogXBLConnectFail : DialogMessage
    {
        /// <summary>
        /// Shows only the connection-failure message with OK and adds no confirm handling of its
        /// own.
        /// </summary>
        public DialogXBLConnectFail()
            : base(UILabel.Xbox(AllResources.DLG_XBL_CONNECTFAIL), AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = AngelXNA.UI.Screen.GetFirstController();
            FontName = "ShowcardGothicTitle";
            SetBackground("UI\\dialogue_confirm", 115, 75);
        }
    }
    /// <summary>
    /// A dialog that informs the user that the sending of an async turn has failed but can be retried
    /// </summary>
    public class DialogAsyncConnectTurnRetry : DialogConfirm
    {
        /// <summary>
        /// Offers retry or cancel after an async turn fails to send.
        /// </summary>
        public DialogAsyncConnectTurnRetry()
            : base(UILabel.Xbox(AllResources.FE_ASYNC_SENDTURNFAILED), 
                    AllResources.DLG_RETRY, AllResources.FE_MATCH_CANCEL)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = AngelXNA.UI.Screen.GetFirstController();
            FontName = "ShowcardGothicTitle";
            SetBackground("UI\\dialogue_confirm", 115, 75);
        }
        protected override void OnConfirm()
        {
            // Retry is requested by broadcasting a message, so whichever listener handles
            // "AsyncTurnSendRetry" does the resend.
            Switchboard.Instance.Broadcast(new Message("AsyncTurnSendRetry"));
        }
        protected override void OnCancel()
        {
            // If the turn still needs sending, a broadcast sends the player to the async game
            // list; otherwise the pending send state is reset.
            if (AsyncTurnLog.Instance.NeedsTurnSend)
            {
                Switchboard.Instance.Broadcast(new Message("AsyncGameList"));
            }
            else
            {
                AsyncTurnLog.Instance.SendTurnStateReset();
            }
        }
    }

    /// <summary>
    /// A dialog that informs the user that the match ended because another player has left.
    /// </summary>
    public class DialogNetPlayerDisconnectedCampaign : DialogMessage
    {
        /// <summary>
        /// Campaign version of the player-left dialog, with the same disconnect-on-start and
        /// per-frame visibility check.
        /// </summary>
        public DialogNetPlayerDisconnectedCampaign()
            : base(UILabel.Xbox(AllResources.DLG_NETPLAYERLEAVE_DISCONNECTEDCAMPAIGN), AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            FontName = "ShowcardGothicTitle";
            SetBackground("UI\\dialogue_confirm", 110, 100);

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = AngelXNA.UI.Screen.GetFirstController();
        }

        public override void Start()
        {
            base.Start();
            // Disconnects when the dialog starts, like DialogNetPlayerDisconnected.
            World.Instance.NetGameManager.Disconnect();
            Visible = DialogNetPlayerDisconnected.ShouldBeVisible();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            Visible = DialogNetPlayerDisconnected.ShouldBeVisible();
        }
    }
    /// <summary>
    /// A dialog that informs the user that a player has left the game they were in.
    /// </summary>
    public class DialogNetPlayerDisconnectedAsync : DialogMessage
    {
        /// <summary>
        /// Async-game version of the player-left dialog, with the same disconnect and visibility
        /// handling.
        /// </summary>
        public DialogNetPlayerDisconnectedAsync()
            : base(UILabel.Xbox(AllResources.DLG_NETPLAYERLEAVE_DISCONNECTEDASYNC), AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            FontName = "ShowcardGothicTitle";
            SetBackground("UI\\dialogue_confirm", 110, 100);

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = AngelXNA.UI.Screen.GetFirstController();
        }

        public override void Start()
        {
            base.Start();
            World.Instance.NetGameManager.Disconnect();
            Visible = DialogNetPlayerDisconnected.ShouldBeVisible();
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            Visible = DialogNetPlayerDisconnected.ShouldBeVisible();
        }
    }
    /// <summary>
    /// A dialog that informs the user that the sending of an async turn has failed and was disconnected because of it
    /// </summary>
    public class DialogAsyncDisconnectedGameOverFail : DialogMessage
    {
        public DialogAsyncDisconnectedGameOverFail()
            : base(AllResources.FE_ASYNC_SENDTURNFAILED + "\r\n" + UILabel.Xbox(AllResources.DLG_XBL_CONNECTFAIL), AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            SetBackground("UI\\dialogue_confirm", 110, 100);

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = AngelXNA.UI.Screen.GetFirstController();
            FontName = "ShowcardGothicTitle";
        }
    }

    /// <summary>
    /// A dialog that informs the user that the sending of several async turns has failed
    /// </summary>
    public class DialogAsyncMultipleTurnsGameOverFail : DialogMessage
    {
        /// <summary>
        /// Reports that several async turns failed to send; OK only dismisses it.
        /// </summary>
        public DialogAsyncMultipleTurnsGameOverFail()
            : base(AllResources.FE_ASYNC_SENDTURNFAILED_MULTIPLE, AllResources.DLG_OK)
        {
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            SetBackground("UI\\dialogue_confirm", 110, 100);

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            PlayerIndex = AngelXNA.UI.Screen.GetFirstController();
            FontName = "ShowcardGothicTitle";
        }
    }
}
