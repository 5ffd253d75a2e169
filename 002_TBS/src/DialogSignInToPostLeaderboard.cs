/*
 * A shared confirm dialog that asks the player to sign in before leaderboard scores are posted.
 * Create copies the completion, skull and time totals and a write callback onto the shared
 * instance. Start initialises the gamer service if needed and resets the waiting flag. Confirming
 * opens the platform sign-in prompt and sets that flag.
 */
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Util;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using TBS.Properties;

namespace TBS
{
    // Dialog asking the user if they want to sign in with Gamercenter and post leaderboards.
    public class DialogSignInToPostLeaderboard : DialogConfirm
    {
        static DialogSignInToPostLeaderboard s_instance;

        TBSPlayer m_player;
        int m_completion;
        int m_completionCasual;
        int m_aggregateCompletion;
        int m_totalSkulls;
        int m_totalTime;
        int m_totalTimeCasual;
        LeaderboardWriteFunc m_func;
        bool m_waitingForSignin;
        bool m_alreadySignedInFixNetworkSessionOnly;

        /// <summary>
        /// Each call overwrites every value from the previous request, so only the latest set of
        /// totals and callback is kept.
        /// </summary>
        public static DialogSignInToPostLeaderboard Create( TBSPlayer player, int completion, int completionCasual, int aggregateCompletion, int totalSkulls, int totalTime, int totalTimeCasual, LeaderboardWriteFunc func )
        {
            if ( s_instance == null )
            {
                s_instance = new DialogSignInToPostLeaderboard();
            }

            s_instance.m_player = player;
            s_instance.m_completion = completion;
            s_instance.m_completionCasual = completionCasual;
            s_instance.m_aggregateCompletion = aggregateCompletion;
            s_instance.m_totalSkulls = totalSkulls;
            s_instance.m_totalTime = totalTime;
            s_instance.m_totalTimeCasual = totalTimeCasual;
            s_instance.m_func = func;

            return s_instance;
        }

        /// <summary>
        /// This constructor is public, so calling it directly creates an instance separate from the
        /// one Create shares.
        /// </summary>
        public DialogSignInToPostLeaderboard()
            : base( AllResources.DLG_LBOARDS_POST_SIGNIN, AllResources.FE_NET_SIGNIN, AllResources.DLG_LOCALPLAYER_CANCEL )
        {
            SetBackground( "UI\\dialogue_confirm", 65, 60 );


            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;

            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";

            FontName = "ShowcardGothicTitle";
        }

        /// <summary>
        /// base.Start is skipped when m_alreadySignedInFixNetworkSessionOnly is true. PlayerIndex
        /// is taken from the player's controller only when a player was supplied; otherwise the
        /// earlier index stays.
        /// </summary>
        public override void Start()
        {
            if ( !m_alreadySignedInFixNetworkSessionOnly )
            {
                base.Start();
            }

            if ( m_player != null )
            {
                PlayerIndex = (Microsoft.Xna.Framework.PlayerIndex)m_player.ControllerIndex;
            }

            if ( !World.Instance.GameManager.IsGamerServiceInitialized )
            {
                World.Instance.GameManager.InitGamerService();
            }

            m_waitingForSignin = false;
        }

        public override void Update( GameTime aTime )
        {
            base.Update( aTime );
        }

        protected override void OnConfirm()
        {
            // Clearing m_bDone keeps the dialog from finishing on confirm.
            m_bDone = false;
            try
            {
                // m_waitingForSignin is set only if ShowSignIn returns without throwing. Any
                // exception is swallowed, leaving the flag false.
                Platform.Instance.ShowSignIn( 1, true );
                m_waitingForSignin = true;
            }
            catch { }
        }

        /// <summary>
        /// The callback signature for writing scores: a Gamer, the six totals in the same order
        /// Create takes them, and a TerritoryMap.
        /// </summary>
        public delegate void LeaderboardWriteFunc( Gamer gamer, int completion, int completionCasual, int aggregateCompletion, int totalSkulls, int totalTime, int totalTimeCasual, TerritoryMap map );
    }
}
