using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using AngelXNA.Infrastructure;
using AngelXNA.Net;

using TBS.UI.Util;

namespace TBS
{
    /// <summary>
    /// A seat in a game: who plays it (controller, gamer, network gamer), how far it got
    /// joining the game, its army and team, and the guests and hotseat players it brought.
    /// A guest plays on its own controller under its parent's gamer; a hotseat player shares
    /// its parent's controller.
    /// </summary>
    public class TBSPlayer
    {
        public enum PlayerState : byte
        {
            INVALID = 0,
            UNJOINED,
            AVAILABLE,
            JOINED,
            TEAMSELECT,
            CONFIRMED,
            WAITING,
            PLAYING,
            DISCONNECTED,
        }

        public const int MAX_EQUIPPED_EMBLEMS = 3;

        private TBSPlayer m_guestParent;
        private TBSPlayer m_hotseatParent;
        private string m_name;

        public PlayerState State = PlayerState.INVALID;
        public int ControllerIndex = -1;
        public int Army = -1;
        public int Team = -1;
        public int GuestIndex = -1;
        public int HotseatIndex = -1;

        public Gamer Gamer;
        public Microsoft.Xna.Framework.Net.NetworkGamer NetGamer;
        public UnitOwner UnitOwner;

        public List<TBSPlayer> GuestPlayers = new List<TBSPlayer>();
        public List<TBSPlayer> HotseatPlayers = new List<TBSPlayer>();
        /// <summary>
        /// AI armies this player's machine runs.
        /// </summary>
        public List<UnitOwner_AI> AIUnitOwners = new List<UnitOwner_AI>();

        public int XP;
        public int Prestige;
        public int[] EmblemIndices = new int[] { -1, -1, -1 };
        public int[] EmblemRanks = new int[] { 0, 0, 0 };

        public bool IsGuest
        {
            get { return GuestIndex >= 0; }
        }

        public bool IsHotseat
        {
            get { return HotseatIndex >= 0; }
        }

        /// <summary>
        /// The gamer's tag; a guest or hotseat player is named after its parent and number.
        /// </summary>
        public string Gamertag
        {
            get
            {
                if (Gamer != null)
                    return Gamer.Gamertag;
                if (m_guestParent != null)
                    return m_guestParent.Gamertag + " (" + (GuestIndex + 1) + ")";
                if (m_hotseatParent != null)
                    return m_hotseatParent.Gamertag + " (" + (HotseatIndex + 2) + ")";
                if (NetGamer != null)
                    return NetGamer.Gamertag;
                return m_name;
            }
        }

        /// <summary>
        /// Name shown in game.
        /// </summary>
        public string Name
        {
            get { return string.IsNullOrEmpty(m_name) ? Gamertag : m_name; }
            set { m_name = value; }
        }

        public bool IsSignedInToLive
        {
            get
            {
                SignedInGamer g = GetSignedInGamer();
                return g != null && g.IsSignedInToLive;
            }
        }

        public TBSPlayer GetGuestParent()
        {
            return m_guestParent;
        }

        public TBSPlayer GetHotseatParent()
        {
            return m_hotseatParent;
        }

        public SignedInGamer GetSignedInGamer()
        {
            return Gamer as SignedInGamer;
        }

        /// <summary>
        /// The gamer signed in on this player's controller, whoever plays the seat.
        /// </summary>
        public SignedInGamer GetControllerSignedInGamer()
        {
            if (ControllerIndex < 0 || ControllerIndex > 3)
                return null;
            return Gamer.SignedInGamers[(PlayerIndex)ControllerIndex];
        }

        public void AddGuestPlayer(TBSPlayer guest)
        {
            if (guest == null || GuestPlayers.Contains(guest))
                return;
            guest.m_guestParent = this;
            guest.GuestIndex = GuestPlayers.Count;
            guest.NetGamer = NetGamer;
            GuestPlayers.Add(guest);
        }

        /// <summary>
        /// Later guests move down one index.
        /// </summary>
        public void RemoveGuestPlayer(TBSPlayer guest)
        {
            int index = GuestPlayers.IndexOf(guest);
            if (index < 0)
                return;
            GuestPlayers.RemoveAt(index);
            for (int i = index; i < GuestPlayers.Count; ++i)
                GuestPlayers[i].GuestIndex = i;
            guest.m_guestParent = null;
            guest.GuestIndex = -1;
        }

        /// <summary>
        /// Adds a guest on another controller to the player list; a placeholder guest waits
        /// INVALID until it is confirmed.
        /// </summary>
        public TBSPlayer CreateGuestPlayer(int controllerIndex, bool bPlaceholder)
        {
            TBSPlayer guest = new TBSPlayer();
            guest.ControllerIndex = controllerIndex;
            AddGuestPlayer(guest);
            if (bPlaceholder)
                TBSPlayerList.Instance.AddInvalidPlayer(guest);
            else
                TBSPlayerList.Instance.AddPlayer(guest);
            return guest;
        }

        /// <summary>
        /// Adds a player sharing this player's controller to the player list.
        /// </summary>
        public TBSPlayer CreateHotseatPlayer()
        {
            TBSPlayer hotseat = new TBSPlayer();
            hotseat.m_hotseatParent = this;
            hotseat.HotseatIndex = HotseatPlayers.Count;
            hotseat.ControllerIndex = ControllerIndex;
            hotseat.NetGamer = NetGamer;
            HotseatPlayers.Add(hotseat);
            TBSPlayerList.Instance.AddPlayer(hotseat);
            return hotseat;
        }

        /// <summary>
        /// Takes experience, prestige and equipped emblems from the local profile.
        /// </summary>
        public void FillProfileDataFromLocal()
        {
            TBSOptionsCampaign profile = TBSOptionsCampaign.Instance;
            XP = (int)profile.m_experience;
            Prestige = (int)profile.m_prestigeCount;
            EmblemUtility.EmblemEquipped[] equipped = profile.EquippedEmblems.Emblems;
            for (int i = 0; i < EmblemIndices.Length; ++i)
            {
                if (i < equipped.Length && equipped[i] != null && equipped[i].IsValidEmblemEquip(profile.Emblems))
                {
                    EmblemIndices[i] = equipped[i].EmblemIndex;
                    EmblemRanks[i] = (int)equipped[i].EmblemRank;
                }
                else
                {
                    EmblemIndices[i] = -1;
                    EmblemRanks[i] = 0;
                }
            }
        }

        /// <summary>
        /// A local player signed in to the async server is shown under that name.
        /// </summary>
        public void UpdateLocalPlayerName()
        {
            if (IsGuest || IsHotseat)
                return;
            if (NetAsyncGameManager.IsParseSignedIn() && !string.IsNullOrEmpty(NetAsyncGameManager.ParseUserName))
                m_name = NetAsyncGameManager.ParseUserName;
            else
                m_name = null;
        }

        /// <summary>
        /// Refreshes this player's profile from the local one and publishes it to the online
        /// profile service.
        /// </summary>
        public void UploadSteamProfileData()
        {
            FillProfileDataFromLocal();
            TBSOptionsCampaign.Instance.SaveUserProfileToParse();
        }
    }
}
