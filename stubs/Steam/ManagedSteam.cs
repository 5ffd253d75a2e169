// Stands in for ManagedSteam (the PC edition's Steamworks wrapper) for the members kept classes
// call: SteamUtil, GameManager, NetAsyncGameManager, UITextBoxPassword, Platform and the
// network screens. No Steam client runs here. Steam.Instance stays null until Steam.Initialize();
// the instance it then gives works offline: a local user, no friends, stats, achievements and
// lobby data kept in memory, no overlay or gamepad keyboard, and no callbacks from a client.
using System;
using System.Collections.Generic;
using System.IO;
using ManagedSteam.CallbackStructures;
using ManagedSteam.Exceptions;

namespace ManagedSteam
{
    public delegate void CallbackEvent<T>(T value);

    public static class SteamTypes
    {
        public struct SteamID : IEquatable<SteamID>
        {
            public static readonly SteamID Invalid = new SteamID(0UL);

            private readonly ulong m_value;

            public SteamID(ulong value)
            {
                m_value = value;
            }

            public ulong AsUInt64
            {
                get { return m_value; }
            }

            public bool Equals(SteamID other)
            {
                return m_value == other.m_value;
            }

            public override bool Equals(object obj)
            {
                return obj is SteamID && Equals((SteamID)obj);
            }

            public override int GetHashCode()
            {
                return m_value.GetHashCode();
            }

            public override string ToString()
            {
                return m_value.ToString();
            }

            public static bool operator ==(SteamID a, SteamID b)
            {
                return a.m_value == b.m_value;
            }

            public static bool operator !=(SteamID a, SteamID b)
            {
                return a.m_value != b.m_value;
            }
        }

        public struct GameID
        {
            private readonly ulong m_value;

            public GameID(ulong value)
            {
                m_value = value;
            }

            /// <summary>
            /// The application id: the low 24 bits.
            /// </summary>
            public uint AppID()
            {
                return (uint)(m_value & 0xFFFFFF);
            }
        }

        public struct FriendGameInfo
        {
            public GameID GameID;
            public SteamID SteamIDLobby;
        }

        [Flags]
        public enum FriendFlags
        {
            None = 0x00,
            Immediate = 0x04,
            All = 0xFFFF,
        }

        public enum GamepadTextInputMode
        {
            Normal = 0,
            Password = 1,
        }

        public enum GamepadTextInputLineMode
        {
            SingleLine = 0,
            MultipleLines = 1,
        }

        public enum LobbyComparison
        {
            EqualToOrLessThan = -2,
            LessThan = -1,
            Equal = 0,
            GreaterThan = 1,
            EqualToOrGreaterThan = 2,
            NotEqual = 3,
        }
    }

    public sealed class Steam
    {
        public delegate void ExceptionDelegate(Exception e);

        private static Steam s_instance;

        private Steam()
        {
            AppID = ReadAppId();
            User = new SteamUser();
            Stats = new SteamStats();
            Utils = new SteamUtils();
            Matchmaking = new SteamMatchmaking();
            Friends = new SteamFriends(User);
        }

        /// <summary>
        /// The running instance, or null before Initialize and after Shutdown.
        /// </summary>
        public static Steam Instance
        {
            get { return s_instance; }
        }

        public static Steam Initialize()
        {
            if (s_instance != null)
                throw new AlreadyLoadedException("Steam is already initialized.");
            s_instance = new Steam();
            return s_instance;
        }

        /// <summary>
        /// False: without a Steam client there is nothing to restart the game through.
        /// </summary>
        public static bool RestartAppIfNeeded(uint appId)
        {
            return false;
        }

        public event ExceptionDelegate ExceptionThrown;

        public uint AppID { get; private set; }
        public SteamUser User { get; private set; }
        public SteamStats Stats { get; private set; }
        public SteamUtils Utils { get; private set; }
        public SteamMatchmaking Matchmaking { get; private set; }
        public SteamFriends Friends { get; private set; }

        /// <summary>
        /// Delivers the callbacks the client queued; without a client none arrive.
        /// </summary>
        public void Update()
        {
        }

        public void Shutdown()
        {
            if (s_instance == this)
                s_instance = null;
        }

        /// <summary>
        /// The app id from steam_appid.txt in the working folder, as the Steam API reads it; 0
        /// if there is none.
        /// </summary>
        private static uint ReadAppId()
        {
            try
            {
                if (File.Exists("steam_appid.txt"))
                {
                    uint id;
                    if (uint.TryParse(File.ReadAllText("steam_appid.txt").Trim(), out id))
                        return id;
                }
            }
            catch (IOException)
            {
            }
            return 0;
        }
    }

    public sealed class SteamUser
    {
        private readonly SteamTypes.SteamID m_id;

        internal SteamUser()
        {
            // An individual public account id in the universe of local accounts, made from this
            // machine's user name.
            string name = Environment.UserName ?? "";
            uint accountId = 0;
            foreach (char c in name)
                accountId = accountId * 31 + c;
            m_id = new SteamTypes.SteamID(0x0110000100000000UL | accountId);
            PersonaName = string.IsNullOrEmpty(name) ? "Player" : name;
        }

        internal string PersonaName { get; private set; }

        public SteamTypes.SteamID GetSteamID()
        {
            return m_id;
        }
    }

    public sealed class SteamStats
    {
        private readonly Dictionary<string, int> m_stats = new Dictionary<string, int>();
        private readonly HashSet<string> m_achievements = new HashSet<string>();

        /// <summary>
        /// False for a stat never set.
        /// </summary>
        public bool GetStat(string name, out int value)
        {
            lock (m_stats)
            {
                return m_stats.TryGetValue(name, out value);
            }
        }

        public bool SetAchievement(string name)
        {
            lock (m_achievements)
            {
                m_achievements.Add(name);
            }
            return true;
        }

        /// <summary>
        /// Nothing to upload to; the values stay in memory.
        /// </summary>
        public bool StoreStats()
        {
            return true;
        }
    }

    public sealed class SteamUtils
    {
        public event CallbackEvent<GamepadTextInputDismissed> GamepadTextInputDismissed;

        /// <summary>
        /// The gamepad keyboard is part of Steam's Big Picture overlay, which is not here: false,
        /// and no dismissed callback follows.
        /// </summary>
        public bool ShowGamepadTextInput(SteamTypes.GamepadTextInputMode inputMode, SteamTypes.GamepadTextInputLineMode lineInputMode, string description, uint charMax)
        {
            return false;
        }

        /// <summary>
        /// The text of the last gamepad keyboard; none was ever shown here, so false and "".
        /// </summary>
        public bool GetEnteredGamepadTextInput(out string text, uint cchText)
        {
            text = "";
            return false;
        }
    }

    public sealed class SteamMatchmaking
    {
        private readonly List<KeyValuePair<string, string>> m_stringFilters = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, int>> m_nearFilters = new List<KeyValuePair<string, int>>();
        private readonly Dictionary<SteamTypes.SteamID, Dictionary<string, string>> m_lobbyData = new Dictionary<SteamTypes.SteamID, Dictionary<string, string>>();

        public event CallbackEvent<LobbyInvite> LobbyInvite;

        /// <summary>
        /// Filters wait for the next lobby list request.
        /// </summary>
        public void AddRequestLobbyListStringFilter(string keyToMatch, string valueToMatch, SteamTypes.LobbyComparison comparisonType)
        {
            lock (m_stringFilters)
            {
                m_stringFilters.Add(new KeyValuePair<string, string>(keyToMatch, valueToMatch));
            }
        }

        public void AddRequestLobbyListNearValueFilter(string keyToMatch, int valueToBeCloseTo)
        {
            lock (m_nearFilters)
            {
                m_nearFilters.Add(new KeyValuePair<string, int>(keyToMatch, valueToBeCloseTo));
            }
        }

        public bool SetLobbyData(SteamTypes.SteamID steamIDLobby, string key, string value)
        {
            if (steamIDLobby == SteamTypes.SteamID.Invalid)
                return false;
            lock (m_lobbyData)
            {
                Dictionary<string, string> data;
                if (!m_lobbyData.TryGetValue(steamIDLobby, out data))
                {
                    data = new Dictionary<string, string>();
                    m_lobbyData.Add(steamIDLobby, data);
                }
                data[key] = value;
            }
            return true;
        }
    }

    public sealed class SteamFriends
    {
        private readonly SteamUser m_user;

        internal SteamFriends(SteamUser user)
        {
            m_user = user;
        }

        public event CallbackEvent<GameRichPresenceJoinRequested> GameRichPresenceJoinRequested;
        public event CallbackEvent<GameLobbyJoinRequested> GameLobbyJoinRequested;
        public event CallbackEvent<GameOverlayActivated> GameOverlayActivated;

        /// <summary>
        /// No friends list without a Steam account online.
        /// </summary>
        public int GetFriendCount(SteamTypes.FriendFlags friendFlags)
        {
            return 0;
        }

        public SteamTypes.SteamID GetFriendByIndex(int friendIndex, SteamTypes.FriendFlags friendFlags)
        {
            return SteamTypes.SteamID.Invalid;
        }

        /// <summary>
        /// The local user's own name; others are unknown.
        /// </summary>
        public string GetFriendPersonaName(SteamTypes.SteamID steamIDFriend)
        {
            return steamIDFriend == m_user.GetSteamID() ? m_user.PersonaName : "[unknown]";
        }

        public bool GetFriendGamePlayed(SteamTypes.SteamID steamIDFriend, out SteamTypes.FriendGameInfo friendGameInfo)
        {
            friendGameInfo = new SteamTypes.FriendGameInfo();
            return false;
        }
    }
}

namespace ManagedSteam.CallbackStructures
{
    public struct LobbyInvite
    {
        public ManagedSteam.SteamTypes.SteamID SteamIDUser;
        public ManagedSteam.SteamTypes.SteamID SteamIDLobby;
    }

    public struct GameLobbyJoinRequested
    {
        public ManagedSteam.SteamTypes.SteamID LobbyID;
        public ManagedSteam.SteamTypes.SteamID FriendID;
    }

    public struct GameRichPresenceJoinRequested
    {
        public ManagedSteam.SteamTypes.SteamID SteamIDFriend;
        public string Connect;
    }

    public struct GameOverlayActivated
    {
        public bool Active;
    }

    public struct GamepadTextInputDismissed
    {
        public bool Submitted;
        public uint SubmittedTextLength;
    }

    public struct UserStatsReceived
    {
        public ulong GameID;
        public ManagedSteam.SteamTypes.SteamID SteamIDUser;
    }

    public struct UserStatsStored
    {
        public ulong GameID;
    }
}

namespace ManagedSteam.Exceptions
{
    public class AlreadyLoadedException : Exception
    {
        public AlreadyLoadedException(string message)
            : base(message)
        {
        }
    }

    public class SteamInitializeFailedException : Exception
    {
        public SteamInitializeFailedException(string message)
            : base(message)
        {
        }
    }

    public class SteamInterfaceInitializeFailedException : Exception
    {
        public SteamInterfaceInitializeFailedException(string message)
            : base(message)
        {
        }
    }
}
