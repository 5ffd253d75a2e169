// Stands in for XNA 4's Microsoft.Xna.Framework.Net sessions (NetworkSession, NetworkGamer,
// LocalNetworkGamer, NetworkMachine, AvailableNetworkSession(Collection), NetworkSessionProperties,
// the session enums and event args). Plain stand-in: no game server or network transport is
// rebuilt; sessions live in this process, and every NetworkSession object is one machine's view
// of a session, so a host and the machines that joined it can play inside one program.
// Written from the engine's and the game's callers; not XNA's code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;
using SteamID = ManagedSteam.SteamTypes.SteamID;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked
    }

    public enum NetworkSessionState
    {
        Creating,
        Lobby,
        Playing,
        Ended
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
        Chat = 4
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        RemovedByHost,
        Disconnected
    }

    /// <summary>
    /// Eight optional integers describing a session; a search matches sessions whose values
    /// equal the search's non-null values.
    /// </summary>
    public class NetworkSessionProperties
    {
        private readonly int?[] m_values = new int?[8];

        public int Count
        {
            get { return m_values.Length; }
        }

        public int? this[int index]
        {
            get { return m_values[index]; }
            set { m_values[index] = value; }
        }

        internal bool Matches(NetworkSessionProperties search)
        {
            if (search == null)
                return true;
            for (int i = 0; i < m_values.Length; i++)
            {
                if (search.m_values[i].HasValue && search.m_values[i] != m_values[i])
                    return false;
            }
            return true;
        }

        internal NetworkSessionProperties Clone()
        {
            NetworkSessionProperties copy = new NetworkSessionProperties();
            Array.Copy(m_values, copy.m_values, m_values.Length);
            return copy;
        }
    }

    /// <summary>
    /// One machine taking part in a session; gamers on the same machine share it.
    /// </summary>
    public sealed class NetworkMachine
    {
        internal NetworkMachine()
        {
        }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> list)
            : base(list)
        {
        }
    }

    /// <summary>
    /// A gamer of a session as one machine sees it.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession m_session;
        internal readonly SessionCore.Entry m_entry;

        internal NetworkGamer(NetworkSession session, SessionCore.Entry entry, NetworkMachine machine)
            : base(entry.m_gamertag)
        {
            m_session = session;
            m_entry = entry;
            Machine = machine;
        }

        public byte Id
        {
            get { return m_entry.m_id; }
        }

        public NetworkMachine Machine { get; private set; }

        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }

        public bool IsHost
        {
            get { return m_session.Host == this; }
        }

        public bool IsGuest
        {
            get { return m_entry.m_bGuest; }
        }

        public bool HasLeftSession
        {
            get { return m_entry.m_bLeft; }
        }

        /// <summary>
        /// Only a local gamer can change its own ready state; every machine sees the change.
        /// </summary>
        public bool IsReady
        {
            get { return m_entry.m_bReady; }
            set
            {
                if (!IsLocal)
                    throw new InvalidOperationException("Only a local gamer can set IsReady.");
                m_entry.m_bReady = value;
            }
        }
    }

    public delegate void ReceiveDataHandler(LocalNetworkGamer gamer, NetworkGamer sender, PacketReader reader);

    /// <summary>
    /// A gamer signed in on this machine: it sends packets and receives the ones sent to it.
    /// </summary>
    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly Queue<KeyValuePair<byte, byte[]>> m_inbox = new Queue<KeyValuePair<byte, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, SessionCore.Entry entry, NetworkMachine machine, SignedInGamer signedInGamer)
            : base(session, entry, machine)
        {
            SignedInGamer = signedInGamer;
        }

        public SignedInGamer SignedInGamer { get; private set; }

        public bool IsDataAvailable
        {
            get
            {
                lock (SessionCore.s_lock)
                {
                    return m_inbox.Count > 0;
                }
            }
        }

        internal void Deliver(byte senderId, byte[] data)
        {
            m_inbox.Enqueue(new KeyValuePair<byte, byte[]>(senderId, data));
        }

        /// <summary>
        /// Loads the oldest waiting packet into the reader; returns its size in bytes.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<byte, byte[]> packet;
            lock (SessionCore.s_lock)
            {
                if (m_inbox.Count == 0)
                    throw new InvalidOperationException("No packet is waiting.");
                packet = m_inbox.Dequeue();
                sender = m_session.FindGamer(packet.Key);
            }
            data.SetData(packet.Value);
            return packet.Value.Length;
        }

        /// <summary>
        /// Sends the writer's packet to every gamer of the session, this one included; the writer
        /// is emptied.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            m_session.Send(this, data.TakeData(), null);
        }

        /// <summary>
        /// Sends the writer's packet to one gamer; the writer is emptied.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            if (recipient == null)
                throw new ArgumentNullException("recipient");
            m_session.Send(this, data.TakeData(), recipient.m_entry);
        }

        /// <summary>
        /// Hands every packet waiting for the session's local gamers to the handler, one at a
        /// time through the reader.
        /// </summary>
        public static void ReceiveSteamData(NetworkSession session, PacketReader reader, ReceiveDataHandler handler)
        {
            if (session == null)
                return;
            List<LocalNetworkGamer> gamers = new List<LocalNetworkGamer>(session.LocalGamers);
            for (int i = 0; i < gamers.Count; i++)
            {
                while (gamers[i].IsDataAvailable)
                {
                    NetworkGamer sender;
                    gamers[i].ReceiveData(reader, out sender);
                    handler(gamers[i], sender, reader);
                }
            }
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class HostChangedEventArgs : EventArgs
    {
        public HostChangedEventArgs(NetworkGamer oldHost, NetworkGamer newHost)
        {
            OldHost = oldHost;
            NewHost = newHost;
        }

        public NetworkGamer OldHost { get; private set; }
        public NetworkGamer NewHost { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    /// <summary>
    /// A session found by NetworkSession.Find, ready to be joined.
    /// </summary>
    public sealed class AvailableNetworkSession
    {
        internal readonly SessionCore m_core;
        internal readonly List<SignedInGamer> m_localGamers;

        internal AvailableNetworkSession(SessionCore core, List<SignedInGamer> localGamers)
        {
            m_core = core;
            m_localGamers = localGamers;
            LobbyId = core != null ? core.m_lobbyId : SteamID.Invalid;
        }

        /// <summary>
        /// The open session with that lobby id; one that is not open has no gamers.
        /// </summary>
        public AvailableNetworkSession(SteamID lobbyId)
            : this(SessionCore.FindOpen(lobbyId), null)
        {
            LobbyId = lobbyId;
        }

        public SteamID LobbyId { get; private set; }

        public int CurrentGamerCount
        {
            get
            {
                lock (SessionCore.s_lock)
                {
                    return m_core != null && m_core.m_state != NetworkSessionState.Ended ? m_core.m_entries.Count : 0;
                }
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
            : base(list)
        {
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// The shared state of one session; every machine's NetworkSession looks at it.
    /// </summary>
    internal sealed class SessionCore
    {
        internal static readonly object s_lock = new object();
        internal static readonly List<SessionCore> s_open = new List<SessionCore>();
        private static ulong s_nextLobby = 1;

        internal sealed class Entry
        {
            public byte m_id;
            public string m_gamertag;
            public NetworkSession m_owner;
            public bool m_bGuest;
            public bool m_bReady;
            public bool m_bLeft;
        }

        public NetworkSessionType m_type;
        public NetworkSessionState m_state = NetworkSessionState.Lobby;
        public NetworkSessionProperties m_properties;
        public int m_maxGamers;
        public int m_privateSlots;
        public int m_guestSlots;
        public bool m_bAllowHostMigration;
        public bool m_bAllowJoinInProgress;
        public Entry m_host;
        public SteamID m_lobbyId;
        public readonly List<Entry> m_entries = new List<Entry>();
        public readonly List<NetworkSession> m_views = new List<NetworkSession>();
        private int m_nextId;

        public SessionCore()
        {
            lock (s_lock)
            {
                m_lobbyId = new SteamID(0x0186000000000000UL | s_nextLobby++);
            }
        }

        internal static SessionCore FindOpen(SteamID lobbyId)
        {
            lock (s_lock)
            {
                for (int i = 0; i < s_open.Count; i++)
                {
                    if (s_open[i].m_lobbyId == lobbyId)
                        return s_open[i];
                }
            }
            return null;
        }

        public int OpenPublicSlots
        {
            get { return m_maxGamers - m_privateSlots - m_guestSlots - m_entries.Count; }
        }

        public Entry NewEntry(NetworkSession owner, SignedInGamer gamer)
        {
            if (m_nextId > byte.MaxValue)
                throw new InvalidOperationException("The session has run out of gamer ids.");
            Entry e = new Entry();
            e.m_id = (byte)m_nextId++;
            e.m_gamertag = gamer.Gamertag;
            e.m_owner = owner;
            e.m_bGuest = gamer.IsGuest;
            m_entries.Add(e);
            return e;
        }
    }

    /// <summary>
    /// One machine's view of a session. Changes made by any machine are seen at once; the events
    /// they cause are raised on each machine by its Update.
    /// </summary>
    public class NetworkSession : IDisposable
    {
        private readonly SessionCore m_core;
        private readonly Dictionary<byte, NetworkGamer> m_gamers = new Dictionary<byte, NetworkGamer>();
        private readonly Dictionary<NetworkSession, NetworkMachine> m_machines = new Dictionary<NetworkSession, NetworkMachine>();
        private readonly List<NetworkGamer> m_allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> m_localGamers = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> m_remoteGamers = new List<NetworkGamer>();
        private readonly Queue<Action> m_events = new Queue<Action>();
        private bool m_bDisposed;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<HostChangedEventArgs> HostChanged;

        private NetworkSession(SessionCore core)
        {
            m_core = core;
            AllGamers = new GamerCollection<NetworkGamer>(m_allGamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(m_localGamers);
            RemoteGamers = new GamerCollection<NetworkGamer>(m_remoteGamers);
        }

        #region Making, finding and joining sessions
        /// <summary>
        /// Hosts a new session with the given signed-in gamers; the first one is the host. Local
        /// sessions cannot be found by other machines.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            List<SignedInGamer> gamers = CheckGamers(localGamers);
            if (maxGamers < gamers.Count || maxGamers < 1)
                throw new ArgumentOutOfRangeException("maxGamers");
            if (privateGamerSlots < 0 || privateGamerSlots > maxGamers)
                throw new ArgumentOutOfRangeException("privateGamerSlots");

            SessionCore core = new SessionCore();
            core.m_type = sessionType;
            core.m_maxGamers = maxGamers;
            core.m_privateSlots = privateGamerSlots;
            core.m_properties = sessionProperties != null ? sessionProperties.Clone() : new NetworkSessionProperties();

            NetworkSession session = new NetworkSession(core);
            lock (SessionCore.s_lock)
            {
                core.m_views.Add(session);
                session.AddViewGamers(gamers);
                core.m_host = core.m_entries[0];
                if (sessionType != NetworkSessionType.Local)
                    SessionCore.s_open.Add(core);
            }
            return session;
        }

        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            if (maxLocalGamers < 1)
                throw new ArgumentOutOfRangeException("maxLocalGamers");
            List<SignedInGamer> gamers = new List<SignedInGamer>();
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                if (gamers.Count < maxLocalGamers)
                    gamers.Add(g);
            }
            return Find(sessionType, gamers, searchProperties);
        }

        /// <summary>
        /// The open sessions of that type with room for the gamers whose properties match.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            if (sessionType == NetworkSessionType.Local)
                throw new ArgumentException("Local sessions cannot be searched for.", "sessionType");
            List<SignedInGamer> gamers = CheckGamers(localGamers);

            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            lock (SessionCore.s_lock)
            {
                for (int i = 0; i < SessionCore.s_open.Count; i++)
                {
                    SessionCore core = SessionCore.s_open[i];
                    bool bJoinable = core.m_state == NetworkSessionState.Lobby ||
                        (core.m_state == NetworkSessionState.Playing && core.m_bAllowJoinInProgress);
                    if (core.m_type == sessionType && bJoinable && core.OpenPublicSlots >= gamers.Count &&
                        core.m_properties.Matches(searchProperties))
                    {
                        found.Add(new AvailableNetworkSession(core, gamers));
                    }
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            if (availableSession == null)
                throw new ArgumentNullException("availableSession");

            JoinResult result = new JoinResult(asyncState);
            try
            {
                List<SignedInGamer> gamers = availableSession.m_localGamers;
                if (gamers == null)
                {
                    gamers = new List<SignedInGamer>();
                    foreach (SignedInGamer g in Gamer.SignedInGamers)
                    {
                        if (gamers.Count == 0)
                            gamers.Add(g);
                    }
                }
                result.m_session = Join(availableSession.m_core, CheckGamers(gamers), false);
            }
            catch (Exception e)
            {
                result.m_error = e;
            }
            if (callback != null)
                callback(result);
            return result;
        }

        /// <summary>
        /// The joined session; throws what the join failed with.
        /// </summary>
        public static NetworkSession EndJoin(IAsyncResult result)
        {
            JoinResult jr = (JoinResult)result;
            if (jr.m_error != null)
                throw new InvalidOperationException(jr.m_error.Message, jr.m_error);
            return jr.m_session;
        }

        /// <summary>
        /// A lobby the player asked to join, waiting to be joined; Invalid when there is none.
        /// </summary>
        public static SteamID JoinLobbyId { get; set; } = SteamID.Invalid;

        public SteamID GetLobbyId()
        {
            return m_core.m_lobbyId;
        }

        /// <summary>
        /// Joins the session with that lobby id with up to maxLocalGamers signed-in gamers; an
        /// invited machine may take the private seats.
        /// </summary>
        public static NetworkSession JoinInvited(int maxLocalGamers, SteamID lobbyId, AvailableNetworkSession availableSession)
        {
            SessionCore core = availableSession != null && availableSession.m_core != null ? availableSession.m_core : SessionCore.FindOpen(lobbyId);
            List<SignedInGamer> gamers = new List<SignedInGamer>();
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                if (gamers.Count < maxLocalGamers)
                    gamers.Add(g);
            }
            return Join(core, CheckGamers(gamers), true);
        }

        /// <summary>
        /// Marks an invite to that lobby as handled. Joins go through JoinLobbyId and JoinInvited,
        /// so nothing more is kept.
        /// </summary>
        public static void TriggerInviteAccepted(SteamID friend, SteamID lobbyId)
        {
        }

        /// <summary>
        /// Every machine reads the session's properties where the host keeps them, so they are
        /// always current and nothing has to be fetched.
        /// </summary>
        public void DownloadSessionProperties()
        {
            CheckNotDisposed();
        }

        /// <summary>
        /// The host's properties are the ones every machine reads, so there is nothing to send.
        /// </summary>
        public void UploadSessionProperties()
        {
            CheckNotDisposed();
        }

        /// <summary>
        /// Gamer ids are given by the session itself and never change, so they need no refresh.
        /// </summary>
        public void RefreshPlayerNetIDs()
        {
            CheckNotDisposed();
        }

        /// <summary>
        /// True while the session can be found and joined by other machines.
        /// </summary>
        public bool HasLobby()
        {
            return !m_bDisposed && m_core.m_type != NetworkSessionType.Local && m_core.m_state != NetworkSessionState.Ended;
        }

        /// <summary>
        /// Seats taken by guests of the gamers; they are not open to others.
        /// </summary>
        public void SetGuestSlotCount(int count)
        {
            CheckNotDisposed();
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            lock (SessionCore.s_lock)
            {
                m_core.m_guestSlots = count;
            }
        }

        /// <summary>
        /// Takes the session from play back to the lobby after a match.
        /// </summary>
        public void ReturnToLobby()
        {
            CheckNotDisposed();
            lock (SessionCore.s_lock)
            {
                if (m_core.m_state == NetworkSessionState.Playing)
                    m_core.m_state = NetworkSessionState.Lobby;
            }
        }

        private static NetworkSession Join(SessionCore core, List<SignedInGamer> localGamers, bool bInvited)
        {
            if (core == null)
                throw new InvalidOperationException("The session is no longer available.");
            NetworkSession session = new NetworkSession(core);
            lock (SessionCore.s_lock)
            {
                if (core.m_state == NetworkSessionState.Ended || core.m_entries.Count == 0)
                    throw new InvalidOperationException("The session is no longer available.");
                if (core.m_state == NetworkSessionState.Playing && !core.m_bAllowJoinInProgress)
                    throw new InvalidOperationException("The session does not allow joining in progress.");
                if (core.OpenPublicSlots + (bInvited ? core.m_privateSlots : 0) < localGamers.Count)
                    throw new InvalidOperationException("Session full. The session does not have any open public slots.");

                core.m_views.Add(session);
                for (int i = 0; i < core.m_entries.Count; i++)
                    session.AddGamer(core.m_entries[i], null, true);
                session.AddViewGamers(localGamers);
            }
            return session;
        }

        private static List<SignedInGamer> CheckGamers(IEnumerable<SignedInGamer> localGamers)
        {
            if (localGamers == null)
                throw new ArgumentNullException("localGamers");
            List<SignedInGamer> gamers = new List<SignedInGamer>();
            foreach (SignedInGamer g in localGamers)
            {
                if (g != null)
                    gamers.Add(g);
            }
            if (gamers.Count == 0)
                throw new InvalidOperationException("A signed-in gamer is needed to take part in a session.");
            return gamers;
        }

        private sealed class JoinResult : IAsyncResult
        {
            public NetworkSession m_session;
            public Exception m_error;
            private readonly System.Threading.ManualResetEvent m_event = new System.Threading.ManualResetEvent(true);

            public JoinResult(object state)
            {
                AsyncState = state;
            }

            public object AsyncState { get; private set; }
            public System.Threading.WaitHandle AsyncWaitHandle { get { return m_event; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
        #endregion

        #region Gamers
        /// <summary>
        /// Adds the signed-in gamers as this machine's gamers; every machine learns of them.
        /// Called under the lock.
        /// </summary>
        private void AddViewGamers(List<SignedInGamer> gamers)
        {
            for (int i = 0; i < gamers.Count; i++)
            {
                SessionCore.Entry entry = m_core.NewEntry(this, gamers[i]);
                for (int v = 0; v < m_core.m_views.Count; v++)
                    m_core.m_views[v].AddGamer(entry, entry.m_owner == m_core.m_views[v] ? gamers[i] : null, true);
            }
        }

        /// <summary>
        /// Makes this machine's object for a gamer of the session and queues GamerJoined.
        /// </summary>
        private void AddGamer(SessionCore.Entry entry, SignedInGamer signedInGamer, bool bRaiseJoined)
        {
            if (m_gamers.ContainsKey(entry.m_id))
                return;

            NetworkMachine machine;
            if (!m_machines.TryGetValue(entry.m_owner, out machine))
            {
                machine = new NetworkMachine();
                m_machines.Add(entry.m_owner, machine);
            }

            NetworkGamer gamer;
            if (entry.m_owner == this)
            {
                LocalNetworkGamer local = new LocalNetworkGamer(this, entry, machine, signedInGamer);
                m_localGamers.Add(local);
                gamer = local;
            }
            else
            {
                gamer = new NetworkGamer(this, entry, machine);
                m_remoteGamers.Add(gamer);
            }
            m_gamers.Add(entry.m_id, gamer);
            m_allGamers.Add(gamer);

            if (bRaiseJoined)
            {
                m_events.Enqueue(delegate
                {
                    EventHandler<GamerJoinedEventArgs> handler = GamerJoined;
                    if (handler != null)
                        handler(this, new GamerJoinedEventArgs(gamer));
                });
            }
        }

        /// <summary>
        /// Adds another signed-in gamer of this machine to the session.
        /// </summary>
        public void AddLocalGamer(SignedInGamer gamer)
        {
            if (gamer == null)
                throw new ArgumentNullException("gamer");
            lock (SessionCore.s_lock)
            {
                CheckNotDisposed();
                for (int i = 0; i < m_localGamers.Count; i++)
                {
                    if (m_localGamers[i].SignedInGamer == gamer)
                        throw new InvalidOperationException("The gamer is already in the session.");
                }
                if (m_core.OpenPublicSlots < 1)
                    throw new InvalidOperationException("Session full. The session does not have any open public slots.");
                AddViewGamers(new List<SignedInGamer> { gamer });
            }
        }

        internal NetworkGamer FindGamer(byte id)
        {
            NetworkGamer gamer;
            m_gamers.TryGetValue(id, out gamer);
            return gamer;
        }

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        public NetworkGamer Host
        {
            get
            {
                lock (SessionCore.s_lock)
                {
                    return m_core.m_host != null ? FindGamer(m_core.m_host.m_id) : null;
                }
            }
        }

        public bool IsHost
        {
            get
            {
                NetworkGamer host = Host;
                return host != null && host.IsLocal;
            }
        }
        #endregion

        #region Session settings
        public NetworkSessionType SessionType
        {
            get { return m_core.m_type; }
        }

        public NetworkSessionState SessionState
        {
            get { return m_bDisposed ? NetworkSessionState.Ended : m_core.m_state; }
        }

        /// <summary>
        /// Shared by every machine of the session.
        /// </summary>
        public NetworkSessionProperties SessionProperties
        {
            get { return m_core.m_properties; }
        }

        public int MaxGamers
        {
            get { return m_core.m_maxGamers; }
            set
            {
                CheckHost();
                if (value < 1 || value < m_core.m_entries.Count)
                    throw new ArgumentOutOfRangeException("value");
                m_core.m_maxGamers = value;
            }
        }

        public int PrivateGamerSlots
        {
            get { return m_core.m_privateSlots; }
            set
            {
                CheckHost();
                if (value < 0 || value > m_core.m_maxGamers)
                    throw new ArgumentOutOfRangeException("value");
                m_core.m_privateSlots = value;
            }
        }

        public bool AllowHostMigration
        {
            get { return m_core.m_bAllowHostMigration; }
            set { CheckHost(); m_core.m_bAllowHostMigration = value; }
        }

        public bool AllowJoinInProgress
        {
            get { return m_core.m_bAllowJoinInProgress; }
            set { CheckHost(); m_core.m_bAllowJoinInProgress = value; }
        }

        /// <summary>
        /// The host moves the session from the lobby into play.
        /// </summary>
        public void StartGame()
        {
            CheckHost();
            lock (SessionCore.s_lock)
            {
                if (m_core.m_state != NetworkSessionState.Lobby)
                    throw new InvalidOperationException("The game can only start from the lobby.");
                m_core.m_state = NetworkSessionState.Playing;
            }
        }

        private void CheckHost()
        {
            CheckNotDisposed();
            if (!IsHost)
                throw new InvalidOperationException("Only the host can do this.");
        }

        private void CheckNotDisposed()
        {
            if (m_bDisposed)
                throw new ObjectDisposedException("NetworkSession");
        }
        #endregion

        #region Packets and updates
        /// <summary>
        /// Delivers a packet to one gamer, or to every gamer of the session when to is null.
        /// </summary>
        internal void Send(LocalNetworkGamer from, byte[] data, SessionCore.Entry to)
        {
            lock (SessionCore.s_lock)
            {
                CheckNotDisposed();
                for (int i = 0; i < m_core.m_entries.Count; i++)
                {
                    SessionCore.Entry entry = m_core.m_entries[i];
                    if (to != null && entry != to)
                        continue;
                    LocalNetworkGamer target = entry.m_owner.FindGamer(entry.m_id) as LocalNetworkGamer;
                    if (target != null)
                        target.Deliver(from.Id, data);
                }
            }
        }

        /// <summary>
        /// Raises the events of the changes made since the last update.
        /// </summary>
        public void Update()
        {
            CheckNotDisposed();
            while (true)
            {
                Action raise;
                lock (SessionCore.s_lock)
                {
                    if (m_events.Count == 0)
                        break;
                    raise = m_events.Dequeue();
                }
                raise();
            }
        }

        /// <summary>
        /// Leaves the session: this machine's gamers leave it. When the host leaves, another
        /// machine's gamer becomes host if migration is allowed; otherwise the session ends.
        /// </summary>
        public void Dispose()
        {
            lock (SessionCore.s_lock)
            {
                if (m_bDisposed)
                    return;
                m_bDisposed = true;

                m_core.m_views.Remove(this);
                bool bHostLeft = false;
                for (int i = m_core.m_entries.Count - 1; i >= 0; i--)
                {
                    SessionCore.Entry entry = m_core.m_entries[i];
                    if (entry.m_owner != this)
                        continue;
                    entry.m_bLeft = true;
                    m_core.m_entries.RemoveAt(i);
                    bHostLeft |= entry == m_core.m_host;
                    for (int v = 0; v < m_core.m_views.Count; v++)
                        m_core.m_views[v].RemoveGamer(entry);
                }

                if (m_core.m_entries.Count == 0)
                {
                    m_core.m_state = NetworkSessionState.Ended;
                    SessionCore.s_open.Remove(m_core);
                }
                else if (bHostLeft)
                {
                    if (m_core.m_bAllowHostMigration)
                    {
                        SessionCore.Entry oldHost = m_core.m_host;
                        m_core.m_host = m_core.m_entries[0];
                        for (int v = 0; v < m_core.m_views.Count; v++)
                            m_core.m_views[v].QueueHostChanged(oldHost, m_core.m_host);
                    }
                    else
                    {
                        m_core.m_host = null;
                        m_core.m_state = NetworkSessionState.Ended;
                        SessionCore.s_open.Remove(m_core);
                    }
                }
            }
        }

        /// <summary>
        /// The gamer leaves the lists; its object stays known by id for packets still waiting.
        /// </summary>
        private void RemoveGamer(SessionCore.Entry entry)
        {
            NetworkGamer gamer;
            if (!m_gamers.TryGetValue(entry.m_id, out gamer))
                return;
            m_allGamers.Remove(gamer);
            m_remoteGamers.Remove(gamer);
        }

        private void QueueHostChanged(SessionCore.Entry oldHost, SessionCore.Entry newHost)
        {
            NetworkGamer newGamer = FindGamer(newHost.m_id);
            NetworkGamer oldGamer = FindGamer(oldHost.m_id);
            m_events.Enqueue(delegate
            {
                EventHandler<HostChangedEventArgs> handler = HostChanged;
                if (handler != null)
                    handler(this, new HostChangedEventArgs(oldGamer, newGamer));
            });
        }
        #endregion
    }
}
