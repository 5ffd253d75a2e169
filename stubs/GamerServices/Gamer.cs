// Stands in for Microsoft.Xna.Framework.GamerServices (XNA 4 / MonoGame Android gamer services):
// Gamer, SignedInGamer (with the SteamId of the PC edition), their collection, profile,
// privileges, friends and the sign-in events.
// No sign-in service is rebuilt: one local profile of this machine signs in, never to LIVE.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A player known to gamer services.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection s_signedInGamers = new SignedInGamerCollection();

        protected Gamer()
        {
        }

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; protected set; }

        public string DisplayName
        {
            get { return Gamertag; }
        }

        public object Tag { get; set; }

        public bool IsDisposed { get; protected set; }

        /// <summary>
        /// The gamers signed in on this machine, at most one per PlayerIndex.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return s_signedInGamers; }
        }

        /// <summary>
        /// The signed-in gamer with that gamertag; other gamers cannot be looked up without LIVE.
        /// </summary>
        public static Gamer GetFromGamertag(string gamertag)
        {
            foreach (SignedInGamer g in s_signedInGamers)
            {
                if (g.Gamertag == gamertag)
                    return g;
            }
            return null;
        }

        /// <summary>
        /// A local profile has only local data: no reputation, score, motto or bio.
        /// </summary>
        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }

        public override string ToString()
        {
            return Gamertag;
        }
    }

    /// <summary>
    /// A profile signed in on this machine.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        /// <summary>
        /// Awarded achievement keys per gamertag: they belong to the profile and outlast a
        /// sign-out (for the life of the process).
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> s_awardedAchievements = new Dictionary<string, HashSet<string>>();

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges(false);
        }

        public PlayerIndex PlayerIndex { get; private set; }

        /// <summary>
        /// Always false: there is no LIVE service behind this profile.
        /// </summary>
        public bool IsSignedInToLive
        {
            get { return false; }
        }

        public bool IsGuest
        {
            get { return false; }
        }

        public GamerPrivileges Privileges { get; private set; }

        /// <summary>
        /// The Steam account behind the profile: the running Steam user's, or SteamID.Invalid
        /// while Steam is not started.
        /// </summary>
        public ManagedSteam.SteamTypes.SteamID SteamId
        {
            get
            {
                ManagedSteam.Steam steam = ManagedSteam.Steam.Instance;
                return steam != null ? steam.User.GetSteamID() : ManagedSteam.SteamTypes.SteamID.Invalid;
            }
        }

        /// <summary>
        /// Signs the local profile in at that index and raises SignedIn; nothing happens if a
        /// profile is already signed in there.
        /// </summary>
        internal static SignedInGamer SignInLocal(PlayerIndex index)
        {
            SignedInGamer gamer = SignedInGamers[index];
            if (gamer != null)
                return gamer;

            gamer = new SignedInGamer(LocalGamertag(index), index);
            SignedInGamers.Add(gamer);
            EventHandler<SignedInEventArgs> handler = SignedIn;
            if (handler != null)
                handler(null, new SignedInEventArgs(gamer));
            return gamer;
        }

        private static string LocalGamertag(PlayerIndex index)
        {
            string name = Environment.UserName;
            if (string.IsNullOrEmpty(name))
                name = "Player";
            return index == PlayerIndex.One ? name : name + " (" + ((int)index + 1) + ")";
        }

        /// <summary>
        /// Signs this profile out: it leaves SignedInGamers, is disposed and SignedOut is raised.
        /// </summary>
        public void SignOut()
        {
            if (IsDisposed)
                return;
            SignedInGamers.Remove(this);
            IsDisposed = true;
            EventHandler<SignedOutEventArgs> handler = SignedOut;
            if (handler != null)
                handler(null, new SignedOutEventArgs(this));
        }

        /// <summary>
        /// Friends come from LIVE; a local profile has none.
        /// </summary>
        public FriendCollection GetFriends()
        {
            return new FriendCollection(new List<FriendGamer>());
        }

        public IAsyncResult BeginAwardAchievement(string achievementKey, AsyncCallback callback, object state)
        {
            if (achievementKey == null)
                throw new ArgumentNullException("achievementKey");
            lock (s_awardedAchievements)
            {
                HashSet<string> awarded;
                if (!s_awardedAchievements.TryGetValue(Gamertag, out awarded))
                {
                    awarded = new HashSet<string>();
                    s_awardedAchievements.Add(Gamertag, awarded);
                }
                awarded.Add(achievementKey);
            }
            return GamerServicesAsyncResult.Complete(achievementKey, callback, state);
        }

        public void EndAwardAchievement(IAsyncResult result)
        {
            GamerServicesAsyncResult.End(result);
        }

        /// <summary>
        /// The achievements this profile was awarded, each earned.
        /// </summary>
        public IAsyncResult BeginGetAchievements(AsyncCallback callback, object state)
        {
            List<Achievement> list = new List<Achievement>();
            lock (s_awardedAchievements)
            {
                HashSet<string> awarded;
                if (s_awardedAchievements.TryGetValue(Gamertag, out awarded))
                {
                    foreach (string key in awarded)
                        list.Add(new Achievement(key, true));
                }
            }
            list.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
            return GamerServicesAsyncResult.Complete(new AchievementCollection(list), callback, state);
        }

        public AchievementCollection EndGetAchievements(IAsyncResult result)
        {
            return (AchievementCollection)GamerServicesAsyncResult.End(result);
        }
    }

    /// <summary>
    /// The signed-in gamers, readable by position or by PlayerIndex.
    /// </summary>
    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection()
            : base(new List<SignedInGamer>())
        {
        }

        /// <summary>
        /// The gamer signed in at that index, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                lock (Items)
                {
                    foreach (SignedInGamer g in Items)
                    {
                        if (g.PlayerIndex == index)
                            return g;
                    }
                }
                return null;
            }
        }

        internal void Add(SignedInGamer gamer)
        {
            lock (Items)
            {
                Items.Add(gamer);
            }
        }

        internal void Remove(SignedInGamer gamer)
        {
            lock (Items)
            {
                Items.Remove(gamer);
            }
        }
    }

    public class GamerPrivileges
    {
        internal GamerPrivileges(bool bOnline)
        {
            AllowOnlineSessions = bOnline;
        }

        /// <summary>
        /// Online sessions need LIVE; a local profile is not allowed them.
        /// </summary>
        public bool AllowOnlineSessions { get; private set; }
    }

    public class GamerProfile
    {
        internal GamerProfile()
        {
            Motto = "";
            Bio = "";
            Region = RegionInfo.CurrentRegion;
        }

        public float Reputation { get; private set; }
        public int GamerScore { get; private set; }
        public string Motto { get; private set; }
        public string Bio { get; private set; }
        public RegionInfo Region { get; private set; }
    }

    public class FriendGamer : Gamer
    {
        internal FriendGamer(string gamertag)
            : base(gamertag)
        {
        }
    }

    public class FriendCollection : ReadOnlyCollection<FriendGamer>
    {
        internal FriendCollection(IList<FriendGamer> list)
            : base(list)
        {
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }
}
