/*
 * Runs a network game search in the background and shows its state as one line of text docked at
 * the bottom centre of the screen, through one lazily created instance. Start stops any earlier
 * search, builds the session properties, subscribes to the search events, starts the search thread
 * and adds the label to the UI layer; Stop undoes each of these. A failed search is retried unless
 * the failure came from sign-in, and a found session is joined asynchronously through EndJoin.
 * Update, not EndJoin, changes screens: on Joined it stops and moves to "NetArmySelect".
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Net;
using AngelXNA.UI;

namespace TBS
{
    /// <summary>
    /// Keeps looking for a network game in the background after a search from the join
    /// screens found none, with a status line over the menus. When a game turns up it is
    /// joined, and the game goes on to army select.
    /// </summary>
    public class MatchmakingStatusWidget : UILabel
    {
        public enum StatusType
        {
            Idle,
            Searching,
            Joining,
            Joined,
            Failed,
        }

        /// <summary>
        /// Created on the first read of Instance and kept for the rest of the run.
        /// </summary>
        private static MatchmakingStatusWidget s_instance;

        public static MatchmakingStatusWidget Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MatchmakingStatusWidget();
                return s_instance;
            }
        }

        /// <summary>
        /// Besides choosing the text, this decides whether Stop stops the search thread, which it
        /// does only while the status is Searching.
        /// </summary>
        private StatusType m_status = StatusType.Idle;
        /// <summary>
        /// Keeps the label from being added to the world twice, or removed when it was never added.
        /// </summary>
        private bool m_bAdded;
        private NetworkSessionProperties m_netProps;

        public StatusType Status
        {
            get { return m_status; }
        }

        private MatchmakingStatusWidget()
        {
            FontName = "ShowcardGothicUIMed";
            ClientDock = UIWidget.ClientDockType.BottomCenter;
            ClientPosition = new Vector2(0, -40);
            HorizontalAlignment = TextActor.Alignment.Center;
            Color = TBSGameManager.DlgText_Selected;
        }

        /// <summary>
        /// The search properties of the filters; a null filter matches any game.
        /// </summary>
        public static NetworkSessionProperties CreateSearchProperties(int? gameType, int? numArmies, int? timeLimit, int? mapHash)
        {
            // All four slots are written, nulls included, so each filter is set explicitly on
            // every search.
            NetworkSessionProperties props = new NetworkSessionProperties();
            props[(int)TBSNetGameManager.SessionProperties.GAMETYPE] = gameType;
            props[(int)TBSNetGameManager.SessionProperties.NUM_ARMIES] = numArmies;
            props[(int)TBSNetGameManager.SessionProperties.TIMELIMIT] = timeLimit;
            props[(int)TBSNetGameManager.SessionProperties.MAPTYPE_HASHCODE] = mapHash;
            return props;
        }

        public void Start(int? gameType, int? numArmies, int? timeLimit, int? mapHash)
        {
            // Stopping first means a second Start does not subscribe the handlers twice or leave
            // an earlier search thread running; it also takes the label out, and the label is
            // added again below.
            Stop();

            m_netProps = CreateSearchProperties(gameType, numArmies, timeLimit, mapHash);

            NetGameSearch.Instance.OnSuccess += OnSearchSuccess;
            NetGameSearch.Instance.OnFailure += OnSearchFailure;

            // Holds at most one gamer, and stays empty when no gamer is activated.
            List<SignedInGamer> gamers = new List<SignedInGamer>(1);
            SignedInGamer gamer = World.Instance.GameManager.GetActivatedGamer();
            if (gamer != null)
                gamers.Add(gamer);

            // If StartThread throws, the status becomes Failed but the label is still added below,
            // so the failure text shows; the handlers stay subscribed until Stop.
            try
            {
                NetGameSearch.Instance.StartThread(ScreenPlayLevel.SessionType, gamers, m_netProps, new NetGameSearch.AvailNetSessionFilter(ScreenNetJoinGame.FilterSession));
                SetStatus(StatusType.Searching);
            }
            catch (InvalidOperationException)
            {
                SetStatus(StatusType.Failed);
            }

            if (!m_bAdded)
            {
                World.Instance.Add(this, "UI");
                m_bAdded = true;
            }
        }

        public void Stop()
        {
            NetGameSearch.Instance.OnSuccess -= OnSearchSuccess;
            NetGameSearch.Instance.OnFailure -= OnSearchFailure;
            if (m_status == StatusType.Searching)
                NetGameSearch.Instance.StopThread();
            SetStatus(StatusType.Idle);

            if (m_bAdded)
            {
                World.Instance.Remove(this);
                m_bAdded = false;
            }
        }

        private void SetStatus(StatusType status)
        {
            m_status = status;
            // Clear drops the old text first; Idle and Joined add none, so they leave the label
            // empty.
            Clear();
            switch (status)
            {
                case StatusType.Searching:
                    AddText(Properties.AllResources.FE_NET_MSG_SEARCHING);
                    break;
                case StatusType.Joining:
                    AddText(Properties.AllResources.FE_NET_MSG_JOINING);
                    break;
                case StatusType.Failed:
                    AddText(Properties.AllResources.FE_NET_JOINFAILED);
                    break;
            }
        }

        /// <summary>
        /// Keeps searching until a game is found or the search is stopped.
        /// </summary>
        private void OnSearchFailure(object sender, NetGameSearch.SearchFailedEventArgs e)
        {
            // A sign-in error cannot be fixed by searching again, so the search ends with Failed;
            // every other failure lets it go on.
            if (e.SignInError)
            {
                e.ContinueSearch = false;
                SetStatus(StatusType.Failed);
                return;
            }
            e.ContinueSearch = true;
        }

        private void OnSearchSuccess(object sender, NetGameSearch.SearchSuccessEventArgs e)
        {
            // A game that started meanwhile is not left for a found one.
            if (World.Instance.GameManager.GetCurrentScreen() is ScreenPlayLevel)
            {
                Stop();
                return;
            }

            // BeginJoin returns at once and EndJoin runs when the join completes; until then the
            // label reads Joining.
            SetStatus(StatusType.Joining);
            try
            {
                NetworkSession.BeginJoin(e.AvailableSession, EndJoin, null);
            }
            catch (InvalidOperationException)
            {
                SetStatus(StatusType.Failed);
            }
        }

        private void EndJoin(IAsyncResult asyncResult)
        {
            try
            {
                // EndJoin throws here if the join did not succeed; the catch then stops the search
                // thread and shows the failure text.
                World.Instance.NetGameManager.NetworkSession = NetworkSession.EndJoin(asyncResult);
                World.Instance.NetGameManager.HookUpNetworkSessionEvents(World.Instance.NetGameManager.NetworkSession);
                // The session's local gamers are marked joined before the status turns Joined, so
                // the player list is filled before Update moves to army select.
                TBSPlayerList.Instance.SetNetGamersJoined(World.Instance.NetGameManager.NetworkSession.LocalGamers);
                SetStatus(StatusType.Joined);
            }
            catch (InvalidOperationException)
            {
                NetGameSearch.Instance.StopThread();
                SetStatus(StatusType.Failed);
            }
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            // Joined from a menu: on to army select, as a join from the join screen does.
            if (m_status == StatusType.Joined)
            {
                // Stop runs before the screen change and resets the status to Idle, so this branch
                // runs only once per join.
                Stop();
                World.Instance.GameManager.MoveTo("NetArmySelect");
            }
        }
    }
}
