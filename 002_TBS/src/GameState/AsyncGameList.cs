using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using AngelXNA.Infrastructure;
using AngelXNA.Net;
using AngelXNA.UI;

namespace TBS
{
    /// <summary>
    /// The local player's async games as the async game server knows them: the list, whose
    /// turn each game waits for, and the requests on it (create, search for a match, leave,
    /// invite). Requests run one at a time; Status tells which one is running.
    /// </summary>
    public class AsyncGameList
    {
        public enum ListStatus
        {
            /// <summary>
            /// Nothing running; the list is as last fetched.
            /// </summary>
            Idle,
            WaitToConnect,
            ConnectionEstablished,
            WaitToUpdate,
            GetList,
            GetSessionData,
            GetInvites,
            RefreshMatchmaking,
            CreateGame,
            Search,
            LeaveGame,
        }

        public enum SessionStatus
        {
            /// <summary>
            /// The game's data is not known yet.
            /// </summary>
            GetData,
            /// <summary>
            /// The game waits for players to join.
            /// </summary>
            FindPlayers,
            PlayTurn,
            WaitTurn,
            GameOver,
        }

        public class SessionStatusEventArgs : EventArgs
        {
            public SessionStatus Status;

            public SessionStatusEventArgs(SessionStatus status)
            {
                Status = status;
            }
        }

        /// <summary>
        /// Seconds between refreshes of the list while connected and not in an async game's
        /// level (a fetch reads into the session the turn in play holds and writes to the server).
        /// </summary>
        public const float REFRESH_TIME = 60.0f;
        /// <summary>
        /// Seconds a match search waits for an opponent before the game is queued.
        /// </summary>
        public const int SEARCH_GIVEUP_SECONDS = 30;

        private static AsyncGameList s_instance;

        public static AsyncGameList Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new AsyncGameList();
                return s_instance;
            }
        }

        /// <summary>
        /// The sender is the session whose status changed.
        /// </summary>
        public event EventHandler<SessionStatusEventArgs> NotifyPlayTurn;
        public event EventHandler<SessionStatusEventArgs> NotifyStatusUpdate;

        private ListStatus m_status = ListStatus.WaitToConnect;
        private List<AsyncGameSession> m_sessions = new List<AsyncGameSession>();
        private Dictionary<string, SessionStatus> m_sessionStatus = new Dictionary<string, SessionStatus>();
        private List<string> m_invites = new List<string>();
        private int m_pendingRequests;
        private float m_refreshTimer;
        private UILabel m_label;
        private string m_labelText;
        private string m_notifiedSessionId;

        public ListStatus Status
        {
            get { return m_status; }
        }

        public bool CreateFailed { get; private set; }
        public bool SearchFailed { get; private set; }
        /// <summary>
        /// The search found no game to join; a new game was made that waits for players.
        /// </summary>
        public bool SearchQueued { get; private set; }
        public bool LeaveFailed { get; private set; }
        /// <summary>
        /// The game the last create or search ended in.
        /// </summary>
        public AsyncGameSession LastCreatedSession { get; private set; }

        /// <summary>
        /// The local player's id on the server, hashed as the roster's AsyncPlayer.Xuid is.
        /// </summary>
        public ulong Xuid
        {
            get
            {
                NetAsyncGameManager mgr = Manager;
                SignedInGamer gamer = World.Instance.GameManager != null ? World.Instance.GameManager.GetFirstSignedInGamer() : null;
                if (mgr == null || gamer == null)
                    return 0;
                return (ulong)AngelXNA.Util.WebUtil.GetStringHash(NetAsyncGameManager.ParseUserObjId);
            }
        }

        private static NetAsyncGameManager Manager
        {
            get { return World.Instance.GameManager as NetAsyncGameManager; }
        }

        #region List

        public int NumSessions
        {
            get { return m_sessions.Count; }
        }

        /// <summary>
        /// Games not over yet.
        /// </summary>
        public int NumOngoingSessions
        {
            get
            {
                int n = 0;
                foreach (AsyncGameSession s in m_sessions)
                {
                    if (!s.HasEnded)
                        ++n;
                }
                return n;
            }
        }

        public AsyncGameSession GetSession(int index)
        {
            return (index >= 0 && index < m_sessions.Count) ? m_sessions[index] : null;
        }

        public AsyncGameSession GetFirstSession()
        {
            return GetSession(0);
        }

        public AsyncGameSession GetSessionById(string sessionId)
        {
            foreach (AsyncGameSession s in m_sessions)
            {
                if (s.SessionId == sessionId)
                    return s;
            }
            return null;
        }

        public int GetSessionIndex(AsyncGameSession s)
        {
            if (s == null)
                return -1;
            for (int i = 0; i < m_sessions.Count; ++i)
            {
                if (m_sessions[i] == s || m_sessions[i].SessionId == s.SessionId)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The next game of the list; -1 when index is the last.
        /// </summary>
        public int GetNextSessionIndex(int index)
        {
            return (index + 1 < m_sessions.Count) ? index + 1 : -1;
        }

        public int GetPrevSessionIndex(int index)
        {
            return (index - 1 >= 0 && m_sessions.Count > 0) ? Math.Min(index - 1, m_sessions.Count - 1) : -1;
        }

        /// <summary>
        /// Position of the game (from 1) and count, as shown to the player.
        /// </summary>
        public void GetViewSessionIndex(AsyncGameSession s, out int currentSession, out int totalSessions)
        {
            currentSession = GetSessionIndex(s) + 1;
            totalSessions = m_sessions.Count;
        }

        public SessionStatus GetSessionStatus(AsyncGameSession s)
        {
            SessionStatus status;
            if (s != null && m_sessionStatus.TryGetValue(s.SessionId, out status))
                return status;
            return SessionStatus.GetData;
        }

        /// <summary>
        /// Whose turn a game waits for, from its start data: armies take turns in order, from the
        /// army after the one that played last; a player still to pick an army plays next.
        /// </summary>
        public static SessionStatus CalcSessionStatus(AsyncGameSession s, ulong localXuid)
        {
            TBSAsyncBlob_StartGame data = s != null ? s.CustomData as TBSAsyncBlob_StartGame : null;
            AsyncPlayer me = s != null ? s.GetPlayerByXuid(localXuid) : null;
            if (data == null || me == null)
                return SessionStatus.GetData;
            if (s.HasEnded || data.GetPlayerState(me) != TBSAsyncBlob_StartGame.PlayerState.Playing)
                return SessionStatus.GameOver;

            int myArmy = data.GetPlayerArmy(me);
            if (myArmy < 0)
                return SessionStatus.PlayTurn;

            // The armies of the players still in the game.
            List<int> armies = new List<int>();
            if (s.Roster != null)
            {
                foreach (AsyncPlayer p in s.Roster)
                {
                    int army = data.GetPlayerArmy(p);
                    if (army >= 0 && data.GetPlayerState(p) == TBSAsyncBlob_StartGame.PlayerState.Playing)
                        armies.Add(army);
                }
            }
            armies.Sort();

            if (data.LastTurnMapPos < 0)
                return (armies.Count > 0 && armies[0] == myArmy) ? SessionStatus.PlayTurn : SessionStatus.WaitTurn;

            int next = -1;
            foreach (int army in armies)
            {
                if (army > data.LastTurnMapPos)
                {
                    next = army;
                    break;
                }
            }
            if (next < 0 && armies.Count > 0)
                next = armies[0];

            if (next == myArmy && next != data.LastTurnMapPos)
                return SessionStatus.PlayTurn;
            // Alone in the game with seats open: the others have to join first.
            if (s.SeatsAvailable > 0 && armies.Count <= 1)
                return SessionStatus.FindPlayers;
            return SessionStatus.WaitTurn;
        }

        /// <summary>
        /// Takes a fetched game into the list and tells of a changed status.
        /// </summary>
        public void UpdateSessionState(AsyncGameSession s)
        {
            if (s == null)
                return;
            int index = GetSessionIndex(s);
            if (index < 0)
                m_sessions.Add(s);
            else
                m_sessions[index] = s;

            SessionStatus oldStatus = GetSessionStatus(s);
            SessionStatus newStatus = CalcSessionStatus(s, Xuid);
            m_sessionStatus[s.SessionId] = newStatus;
            UpdateLabel();

            if (newStatus == oldStatus)
                return;
            ScreenAsyncGameList screen = World.Instance.GameManager.GetScreen("AsyncGameList") as ScreenAsyncGameList;
            screen.UpdateCurrentSession(s, newStatus);
            if (newStatus == SessionStatus.GameOver)
            {
                SortSessions();
                screen.SessionFinished(s);
            }
            if (NotifyStatusUpdate != null)
                NotifyStatusUpdate(s, new SessionStatusEventArgs(newStatus));
            if (newStatus == SessionStatus.PlayTurn && oldStatus != SessionStatus.GetData)
            {
                if (NotifyPlayTurn != null)
                    NotifyPlayTurn(s, new SessionStatusEventArgs(newStatus));
                OfferNotifiedGame(s);
            }
        }

        /// <summary>
        /// Refetches the list; without bForce only when the last fetch is old.
        /// </summary>
        public void UpdateList(SignedInGamer gamer, bool bForce)
        {
            NetAsyncGameManager mgr = Manager;
            if (mgr == null || gamer == null)
                return;
            if (IsBusy() || (!bForce && m_refreshTimer < REFRESH_TIME && m_status == ListStatus.Idle))
                return;

            m_refreshTimer = 0.0f;
            m_status = ListStatus.GetList;
            mgr.GetAsyncGameSessions(mgr.GetUniqueGamerID(gamer).ToString(), OnGetSessions);
        }

        private bool IsBusy()
        {
            return m_status == ListStatus.GetList || m_status == ListStatus.GetSessionData || m_status == ListStatus.GetInvites ||
                m_status == ListStatus.CreateGame || m_status == ListStatus.Search || m_status == ListStatus.LeaveGame ||
                m_status == ListStatus.RefreshMatchmaking;
        }

        private void OnGetSessions(List<AsyncGameSession> sessions)
        {
            NetAsyncGameManager mgr = Manager;
            if (sessions == null || mgr == null)
            {
                m_status = ListStatus.Idle;
                return;
            }

            m_sessions.Clear();
            m_sessions.AddRange(sessions);
            m_status = ListStatus.GetSessionData;
            m_pendingRequests = sessions.Count;
            if (m_pendingRequests == 0)
            {
                GetInvites();
                return;
            }
            foreach (AsyncGameSession s in sessions)
            {
                mgr.GetAsyncMessages(s, OnGetSessionData);
            }
        }

        private void OnGetSessionData(AsyncGameSession s)
        {
            if (s != null)
                UpdateSessionState(s);
            if (--m_pendingRequests <= 0)
                GetInvites();
        }

        private void GetInvites()
        {
            NetAsyncGameManager mgr = Manager;
            m_status = ListStatus.GetInvites;
            mgr.GetInvites(OnGetInvites);
        }

        /// <summary>
        /// Games the player was invited to are joined.
        /// </summary>
        private void OnGetInvites(List<NetAsyncGameManager.InviteMessage> invites)
        {
            NetAsyncGameManager mgr = Manager;
            SignedInGamer gamer = World.Instance.GameManager.GetFirstSignedInGamer();
            if (invites == null || invites.Count == 0 || gamer == null)
            {
                SortSessions();
                m_status = ListStatus.Idle;
                return;
            }

            m_pendingRequests = invites.Count;
            List<AsyncGameSession> joinedGames = new List<AsyncGameSession>();
            foreach (NetAsyncGameManager.InviteMessage invite in invites)
            {
                string msgId = invite.m_msgId;
                mgr.JoinSession(gamer, invite.m_sessionId, delegate(AsyncGameSession joined)
                {
                    if (joined != null)
                    {
                        mgr.DeleteUserMessage(msgId);
                        joinedGames.Add(joined);
                    }
                    if (--m_pendingRequests <= 0)
                        FetchGameData(joinedGames);
                });
            }
        }

        /// <summary>
        /// A game just made or joined comes back without its game data (a join answers with the
        /// roster alone): the list is fetched once more, which reads it into the same objects,
        /// before the request ends.
        /// </summary>
        private void FetchGameData(List<AsyncGameSession> games)
        {
            Manager.GetAsyncGameSessions(NetAsyncGameManager.ParseUserObjId, delegate(List<AsyncGameSession> sessions)
            {
                foreach (AsyncGameSession s in games)
                    UpdateSessionState(s);
                SortSessions();
                m_status = ListStatus.Idle;
            });
        }

        /// <summary>
        /// Games waiting for the local player first, ended games last, then the latest changed.
        /// </summary>
        private void SortSessions()
        {
            m_sessions.Sort(delegate(AsyncGameSession a, AsyncGameSession b)
            {
                bool aPlay = GetSessionStatus(a) == SessionStatus.PlayTurn;
                bool bPlay = GetSessionStatus(b) == SessionStatus.PlayTurn;
                if (aPlay != bPlay)
                    return aPlay ? -1 : 1;
                bool aOver = GetSessionStatus(a) == SessionStatus.GameOver;
                bool bOver = GetSessionStatus(b) == SessionStatus.GameOver;
                if (aOver != bOver)
                    return aOver ? 1 : -1;
                return b.LastModified.CompareTo(a.LastModified);
            });
        }

        #endregion

        #region Create, search, leave

        public void CreateInvite(string gamertag)
        {
            if (!string.IsNullOrEmpty(gamertag) && !m_invites.Contains(gamertag))
                m_invites.Add(gamertag);
        }

        public void ClearInvites()
        {
            m_invites.Clear();
        }

        public int NumInvites
        {
            get { return m_invites.Count; }
        }

        public List<string> GetInvitedGamertags()
        {
            return new List<string>(m_invites);
        }

        /// <summary>
        /// The start data of a new game from the settings of the create screen.
        /// </summary>
        public static TBSAsyncBlob_StartGame CreateStartData(IList<string> invites)
        {
            TBSAsyncBlob_StartGame data = new TBSAsyncBlob_StartGame();
            data.MapFileName = ScreenPlayLevel.MapFileName;
            data.GameType = (int)ScreenPlayLevel.Game;
            data.NumArmies = ScreenPlayLevel.NumArmies;
            data.StartingRice = ScreenPlayLevel.StartingRice;
            data.RandomSeed = new Random().Next();
            data.LastMatchmakingRequestTime = DateTime.UtcNow;
            if (invites.Count > 0) data.InvitedGamertag1 = invites[0];
            if (invites.Count > 1) data.InvitedGamertag2 = invites[1];
            if (invites.Count > 2) data.InvitedGamertag3 = invites[2];
            return data;
        }

        /// <summary>
        /// Makes a game with the create screen's settings for ScreenAsyncGameList.NumCreatePlayers
        /// players, and invites the invited players to it.
        /// </summary>
        public void CreateGame()
        {
            NetAsyncGameManager mgr = Manager;
            SignedInGamer gamer = World.Instance.GameManager.GetFirstSignedInGamer();
            CreateFailed = false;
            LastCreatedSession = null;
            if (mgr == null || gamer == null)
            {
                CreateFailed = true;
                return;
            }

            m_status = ListStatus.CreateGame;
            List<string> invites = new List<string>(m_invites);
            int maxPlayers = Math.Max(2, ScreenAsyncGameList.NumCreatePlayers);
            TBSOptionsCampaign.Instance.LastAsyncMatchStart = DateTime.Now;

            mgr.CreateSession(gamer, maxPlayers, gamer.Gamertag, CreateStartData(invites), delegate(AsyncGameSession created)
            {
                OnCreated(created, invites);
            });
        }

        private void OnCreated(AsyncGameSession created, List<string> invites)
        {
            NetAsyncGameManager mgr = Manager;
            if (created == null)
            {
                CreateFailed = true;
                m_status = ListStatus.Idle;
                return;
            }

            LastCreatedSession = created;

            SignedInGamer gamer = World.Instance.GameManager.GetFirstSignedInGamer();
            string from = gamer != null ? gamer.Gamertag : NetAsyncGameManager.ParseUserName;
            foreach (string to in invites)
                mgr.SendInvite(from, to, created, null);
            m_invites.Clear();
            FetchGameData(new List<AsyncGameSession> { created });
        }

        /// <summary>
        /// Joins a game that has a free seat; with none, a new game is made that waits for
        /// players (the search is queued).
        /// </summary>
        public void Search()
        {
            NetAsyncGameManager mgr = Manager;
            SignedInGamer gamer = World.Instance.GameManager.GetFirstSignedInGamer();
            SearchFailed = false;
            SearchQueued = false;
            LastCreatedSession = null;
            if (mgr == null || gamer == null)
            {
                SearchFailed = true;
                return;
            }

            m_status = ListStatus.Search;
            int maxPlayers = Math.Max(2, ScreenPlayLevel.NumArmies);
            mgr.InitiateMatch(mgr.GetUniqueGamerID(gamer).ToString(), SEARCH_GIVEUP_SECONDS, 2, maxPlayers, delegate(AsyncGameSession found)
            {
                if (found != null)
                {
                    mgr.JoinSession(gamer, found, OnSearchJoined);
                    return;
                }
                // Nobody waiting: this player's game waits for the next searcher.
                SearchQueued = true;
                mgr.CreateSession(gamer, maxPlayers, gamer.Gamertag, CreateStartData(new List<string>()), OnSearchJoined);
            });
        }

        private void OnSearchJoined(AsyncGameSession session)
        {
            if (session == null)
            {
                SearchFailed = true;
                SearchQueued = false;
            }
            else
            {
                LastCreatedSession = session;
                UpdateSessionState(session);
                SortSessions();
            }
            m_status = ListStatus.Idle;
        }

        public void LeaveSession(AsyncGameSession s)
        {
            NetAsyncGameManager mgr = Manager;
            SignedInGamer gamer = World.Instance.GameManager.GetFirstSignedInGamer();
            LeaveFailed = false;
            if (mgr == null || gamer == null || s == null)
            {
                LeaveFailed = true;
                return;
            }

            m_status = ListStatus.LeaveGame;
            mgr.LeaveSession(gamer, s, delegate(AsyncGameSession left)
            {
                if (left == null)
                {
                    LeaveFailed = true;
                }
                else
                {
                    int index = GetSessionIndex(s);
                    if (index >= 0)
                        m_sessions.RemoveAt(index);
                    m_sessionStatus.Remove(s.SessionId);
                    UpdateLabel();
                }
                m_status = ListStatus.Idle;
            });
        }

        /// <summary>
        /// A new game with the settings and players of a finished one.
        /// </summary>
        public void Rematch(AsyncGameSession s)
        {
            TBSAsyncBlob_StartGame data = s != null ? s.CustomData as TBSAsyncBlob_StartGame : null;
            if (data == null)
                return;

            ScreenPlayLevel.MapFileName = data.MapFileName;
            ScreenPlayLevel.Game = (ScreenPlayLevel.GameType)data.GameType;
            ScreenPlayLevel.NumArmies = data.NumArmies;
            ScreenPlayLevel.StartingRice = data.StartingRice;
            ScreenAsyncGameList.NumCreatePlayers = s.MaxPlayers;

            ClearInvites();
            ulong me = Xuid;
            if (s.Roster != null)
            {
                foreach (AsyncPlayer p in s.Roster)
                {
                    if (p.Xuid != me)
                        CreateInvite(p.Gamertag);
                }
            }
            CreateGame();
        }

        #endregion

        #region Notifications

        /// <summary>
        /// The menu item the list counts its waiting games on.
        /// </summary>
        public void RegisterLabel(UILabel label)
        {
            m_label = label;
            m_labelText = label != null ? label.Text : null;
            UpdateLabel();
        }

        public int NumPlayTurnSessions
        {
            get
            {
                int n = 0;
                foreach (SessionStatus status in m_sessionStatus.Values)
                {
                    if (status == SessionStatus.PlayTurn)
                        ++n;
                }
                return n;
            }
        }

        private void UpdateLabel()
        {
            if (m_label == null || m_labelText == null)
                return;
            int n = NumPlayTurnSessions;
            m_label.Clear();
            m_label.AddText(n > 0 ? m_labelText + " (" + n + ")" : m_labelText);
        }

        /// <summary>
        /// A game became the local player's turn: away from the list and from a battle, the
        /// player is asked whether to go to it.
        /// </summary>
        private void OfferNotifiedGame(AsyncGameSession s)
        {
            GameManager gm = World.Instance.GameManager;
            Screen cur = gm.GetCurrentScreen();
            if (cur is ScreenAsyncGameList || cur is ScreenPlayLevel || gm.GetCurrentDialog() != null)
                return;
            m_notifiedSessionId = s.SessionId;
            gm.AddDialogDeferred(new DialogTrayAsyncInterruptConfirm());
        }

        /// <summary>
        /// Opens the game list on the notified game.
        /// </summary>
        public void GotoNotifiedGame()
        {
            if (string.IsNullOrEmpty(m_notifiedSessionId))
                return;
            ((TBSGameManager)World.Instance.GameManager).AsyncLaunchSessionId = m_notifiedSessionId;
            m_notifiedSessionId = null;
            DialogTransition.Transition("AsyncGameList");
        }

        #endregion

        public void Update(GameTime aTime)
        {
            NetAsyncGameManager mgr = Manager;
            if (mgr == null)
                return;

            m_refreshTimer += (float)aTime.ElapsedGameTime.TotalSeconds;

            if (!mgr.IsConnectedToAsyncServer)
            {
                if (!IsBusy())
                    m_status = ListStatus.WaitToConnect;
                return;
            }

            if (m_status == ListStatus.WaitToConnect)
            {
                m_status = ListStatus.ConnectionEstablished;
            }
            else if (m_status == ListStatus.Idle && m_refreshTimer >= REFRESH_TIME && NetAsyncGameManager.IsParseSignedIn()
                && !(ScreenPlayLevel.IsAsyncGame && World.Instance.GameManager.GetCurrentScreen() is ScreenPlayLevel))
            {
                UpdateList(World.Instance.GameManager.GetFirstSignedInGamer(), false);
            }
        }
    }
}
