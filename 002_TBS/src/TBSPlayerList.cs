/*
 * Keeps one shared roster of local and networked players and moves each through the states
 * INVALID, JOINED, TEAMSELECT, CONFIRMED, PLAYING and DISCONNECTED as gamepads connect, gamers
 * sign in or out, and a game is loaded. Init prunes the roster, seeds at least one player and
 * subscribes once to the platform sign-in and sign-out events. After that, Update is polled: it
 * turns gamepad connect and disconnect transitions into INVALID placeholders or removals. Joins
 * and leaves are reported through events that reuse one shared argument object per event type.
 * Guests and hotseat players hang off a parent player, and removal renumbers the parent's later
 * guests and hotseat players. Sort fixes the play order, and list index 0 is treated as the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using TBS.ScriptCommands;
using AngelXNA.Util;
using System.Collections.ObjectModel;

namespace TBS
{
  public class TBSPlayerList
  {
    /// <summary>
    /// Guards Init so the static SignedIn and SignedOut handlers are subscribed only once, however
    /// often Init runs.
    /// </summary>
    private bool m_bRegisteredEvents;

    /// <summary>
    /// Raised by AddPlayer, by ConnectLocalPlayer, and by an INVALID player being revived through
    /// AddPlayer.
    /// </summary>
    public event PlayerEventHandler OnPlayerJoin;
    /// <summary>
    /// Raised from Update when a pad drops; the handler sees RemovePlayer preset to true, and
    /// whatever value it leaves there decides whether the player is removed.
    /// </summary>
    public event PlayerControllerDisconnectEventHandler OnPlayerControllerDisconnect;
    /// <summary>
    /// Raised only for players that were neither INVALID nor DISCONNECTED when they were removed or
    /// invalidated.
    /// </summary>
    public event PlayerEventHandler OnPlayerLeave;
    /// <summary>
    /// Raised from the sign-in handler when the activated gamer's player signs in again without
    /// Live.
    /// </summary>
    public event PlayerEventHandler OnLiveDisconnect;
    /// <summary>
    /// Raised on a level screen when an active player that is not the activated gamer changes Live
    /// sign-in status.
    /// </summary>
    public event GamerEventHandler OnSecondaryPlayerSignInChange;

    public ReadOnlyCollection<TBSPlayer> Players
    {
      // The wrapper is created on first use and wraps m_players itself, so later adds, removes and
      // sorts show through it.
      get
      {
        if (m_playersReadOnly == null)
        {
          m_playersReadOnly = new ReadOnlyCollection<TBSPlayer>(m_players);
        }
        return m_playersReadOnly;
      }
    }

    /// <summary>
    /// MAX_CONTROLLERS bounds every controller index test here and sizes m_bControllersActive;
    /// MAX_PLAYERS caps joins when no level screen is current.
    /// </summary>
    public const int    MAX_PLAYERS         = 4;
    public const int    MAX_ARMIES          = 8;
    public const int    MAX_PLACEMENTS      = 4;
    public const int    MAX_CONTROLLERS     = 4;
    public const byte   INVALID_GUEST_ID    = 255;

    /// <summary>
    /// Counts only PLAYING players, so JOINED or CONFIRMED players do not use up a slot. Example:
    /// with three players PLAYING on a menu screen, 3 &lt; MAX_PLAYERS (4) allows a join, while on
    /// a level with ScreenPlayLevel.NumArmies of 3 it does not.
    /// </summary>
    public bool CanJoinGame()
    {
      int active = 0;

      for (int i = 0; i < m_players.Count; ++i)
      {
        if (m_players[i].State == TBSPlayer.PlayerState.PLAYING)
          ++active;
      }

       ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
       if (screen != null)
         return (active < ScreenPlayLevel.NumArmies);

      return (active < MAX_PLAYERS);
    }
 
    /// <summary>
    /// Adds a placeholder for a connected controller that has no joined player yet, without raising
    /// OnPlayerJoin. A later AddPlayer call either revives it or replaces it in place.
    /// </summary>
    public void AddInvalidPlayer(TBSPlayer player)
    {
      if (player == null) return;
      if (m_players.Contains(player)) return;

      player.State = TBSPlayer.PlayerState.INVALID;
      m_players.Add(player);
      player.Team = -1;
    }

    /// <summary>
    /// Already-listed players are handled first: an INVALID one is revived to JOINED with a join
    /// event, and any other listed player is left unchanged.
    /// </summary>
    public void AddPlayer(TBSPlayer player)
    {
      if (player == null) return;

      if (m_players.Contains(player))
      {
        if (player.State == TBSPlayer.PlayerState.INVALID)
        {
          player.State = TBSPlayer.PlayerState.JOINED;
          player.Team = -1;
          if (OnPlayerJoin != null)
          {
            m_playerEventArgs.Player = player;
            OnPlayerJoin(this, m_playerEventArgs);
          }
        }
        return;
      }

      // A new player on a real pad takes over the first INVALID entry for the same controller, so
      // it keeps that slot's list position. Example: with [A(pad 0, JOINED), B(pad 1, INVALID)],
      // adding C on pad 1 gives [A, C], and B is dropped without OnPlayerLeave. Hotseat players
      // and players with out-of-range indices are always appended.
      bool newPlayer = false;
      if ((player.ControllerIndex >= 0) &&
          (player.ControllerIndex < MAX_CONTROLLERS) &&
          !player.IsHotseat)
      {
        for (int i = 0; i < m_players.Count; ++i)
        {
          if ((m_players[i] != null) &&
              (m_players[i].ControllerIndex == player.ControllerIndex) &&
              (m_players[i].State == TBSPlayer.PlayerState.INVALID))
          {
            m_players[i] = player;
            newPlayer = true;
            break;
          }
        }
      }

      player.State = TBSPlayer.PlayerState.JOINED;
      if (!newPlayer)
      {
        m_players.Add(player);
      }
      // A team of -1 means unassigned; Sort places such players with team 1.
      player.Team = -1;

      if (OnPlayerJoin != null)
      {
        m_playerEventArgs.Player = player;
        OnPlayerJoin(this, m_playerEventArgs);
      }
    }

    public void RemovePlayer(TBSPlayer player)
    {
      RemovePlayer(player, false);
    }

    /// <summary>
    /// With bDisconnected the player ends DISCONNECTED, otherwise INVALID. Either way it leaves
    /// m_players and is detached from its guest and hotseat parents.
    /// </summary>
    public void RemovePlayer(TBSPlayer player, bool bDisconnected)
    {
      if (player == null) return;

      // recurse remove guest players first
      for (int i = player.GuestPlayers.Count - 1; i >= 0; --i)
      {
        // Guests are always removed as INVALID, even when the parent disconnected. The loop walks
        // backward because each recursive call removes that guest from this list of GuestPlayers.
        RemovePlayer(player.GuestPlayers[i]);
      }

      // Make sure they were in the list, otherwise they already were invalidated
      bool bValid = (player.State != TBSPlayer.PlayerState.INVALID &&
                      player.State != TBSPlayer.PlayerState.DISCONNECTED);

      // set invalid
      if (bDisconnected)
      {
        player.State = TBSPlayer.PlayerState.DISCONNECTED;
      }
      else
      {
        player.State = TBSPlayer.PlayerState.INVALID;
      }

      // bValid was taken before the state was overwritten, so the leave event fires only for a
      // player that was active on entry.
      if (m_players.Contains(player))
      {
        if (OnPlayerLeave != null)
        {
          if (bValid)
          {
            m_playerEventArgs.Player = player;
            OnPlayerLeave(this, m_playerEventArgs);
          }
        }
        m_players.Remove(player);
      }

      if (player.GuestIndex >= 0)
      {
        TBSPlayer parent = player.GetGuestParent();
        if (parent != null)
        {
          // List.Remove shifts later guests down one slot, so starting at the removed index
          // reaches exactly the guests whose index must drop. Example: guests at 0, 1 and 2;
          // removing guest 1 renumbers the old guest 2 to 1.
          int index = player.GuestIndex;

          parent.GuestPlayers.Remove(player);

          // adjust indices of guests after the removed one
          for (int i = index; i < parent.GuestPlayers.Count; ++i)
          {
            if (parent.GuestPlayers[i] != null)
            {
              parent.GuestPlayers[i].GuestIndex--;
            }
          }
        }
      }

      if (player.HotseatIndex >= 0)
      {
        TBSPlayer parent = player.GetHotseatParent();
        if (parent != null)
        {
          int index = player.HotseatIndex;

          parent.HotseatPlayers.Remove(player);

          // adjust indices of hotseats after the removed one
          for (int i = index; i < parent.HotseatPlayers.Count; ++i)
          {
            if (parent.HotseatPlayers[i] != null)
            {
              parent.HotseatPlayers[i].HotseatIndex--;
            }
          }
        }
      }
    }

    /// <summary>
    /// Fully clears guests that are already INVALID or DISCONNECTED, dropping their gamers and
    /// their parent link. SetInvalidPlayer does not itself take them out of m_players.
    /// </summary>
    public void InvalidateGuests()
    {

      for (int i = 0; i < m_players.Count; ++i)
      {
        TBSPlayer player = m_players[i];
        if (player != null && player.IsGuest)
        {
          if (player.State == TBSPlayer.PlayerState.INVALID || player.State == TBSPlayer.PlayerState.DISCONNECTED)
          {
            SetInvalidPlayer(player);
          }
        }
      }
    }

    /// <summary>
    /// Looks up the guest parent before the helper resets the player, invalidates the player and
    /// its guests depth-first, then detaches the player from that parent.
    /// </summary>
    public void SetInvalidPlayer(TBSPlayer player)
    {
      if (player == null) return;

      TBSPlayer parent = player.GetGuestParent();

      SetInvalidPlayerHelper(player);

      if (parent != null)
      {
        parent.RemoveGuestPlayer(player);
      }
    }

    /// <summary>
    /// Unlike RemovePlayer, this leaves the entry in m_players and instead strips its team, gamer
    /// and network gamer.
    /// </summary>
    private void SetInvalidPlayerHelper(TBSPlayer player)
    {
      if (player == null) return;

      player.Team = -1;

      // Guests are handled first, from last to first, so each nested guest gets its own leave
      // event before its parent.
      for(int i = player.GuestPlayers.Count - 1; i >= 0; --i)
      {
        SetInvalidPlayerHelper(player.GuestPlayers[i]);
      }

      if (m_players.Contains(player))
      {
        if ((player.State != TBSPlayer.PlayerState.INVALID) &&
            (player.State != TBSPlayer.PlayerState.DISCONNECTED) &&
            (OnPlayerLeave != null))
        {
          m_playerEventArgs.Player = player;
          OnPlayerLeave(this, m_playerEventArgs);
        }
      }

      player.State = TBSPlayer.PlayerState.INVALID;
      player.Gamer = null;
      player.NetGamer = null;
    }

    /// <summary>
    /// Works only on players already in the list. It marks the player JOINED, binds it to the
    /// signed-in gamer on its pad, and makes it a guest of the activated gamer's player when it
    /// cannot play on its own. OnPlayerJoin is raised even when the player was already JOINED.
    /// </summary>
    public void ConnectLocalPlayer(TBSPlayer player)
    {
      if (player == null) return;
      if (!m_players.Contains(player)) return;

      player.State = TBSPlayer.PlayerState.JOINED;

      if (!player.IsHotseat)
      {
        // check for Live login & set gamer
        SignedInGamer gamer = null;
        foreach (SignedInGamer g in Gamer.SignedInGamers)
        {
          // A controller index of -1 or above 3 matches no signed-in gamer, so such a player keeps
          // its current Gamer.
          if ((g != null) && (g.PlayerIndex == (PlayerIndex)player.ControllerIndex))
          {
            gamer = g;
            break;
          }
        }

        // Binding a real gamer ends guest status; Tag gives the sign-out handler the way back from
        // the gamer to the player.
        if (gamer != null && player.Gamer != gamer)
        {
          TBSPlayer parent = player.GetGuestParent();
          if (parent != null)
          {
            parent.RemoveGuestPlayer(player);
          }
          gamer.Tag = player;
          player.Gamer = gamer;
        }
      }

      bool bLocalLiveSession = false;

      TBSPlayer host = null;
      if (!player.IsHotseat)
      {
        // Because && binds tighter than ||, this reads: no signed-in gamer, or (net game and no
        // online-session privilege and bLocalLiveSession). bLocalLiveSession is the local false,
        // so only the first two terms matter.
        if  ((player.GetSignedInGamer() == null) ||
             ((World.Instance.IsNetGame) && 
              (!player.GetSignedInGamer().Privileges.AllowOnlineSessions)) &&
              !bLocalLiveSession)
        {
              // see if there is a host player to assign to guest
          host = GetPlayerByGamer(World.Instance.GameManager.GetActivatedGamer());
          if (host != null)
          {
            host.AddGuestPlayer(player);
          }
        }
      }

      if (OnPlayerJoin != null)
      {
        m_playerEventArgs.Player = player;
        OnPlayerJoin(this, m_playerEventArgs);
      }
    }

    /// <summary>
    /// DISCONNECTED players still count here, unlike in HasOtherPlayerOnArmy and IsArmySelected;
    /// only INVALID entries are skipped. Returns the first match in list order.
    /// </summary>
    public TBSPlayer GetPlayerByArmy(int armyIndex)
    {
      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].Army == armyIndex) &&
            (m_players[i].State != TBSPlayer.PlayerState.INVALID))
        {
          return m_players[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Used to tell whether an army is taken by someone other than curPlayer, ignoring INVALID and
    /// DISCONNECTED entries.
    /// </summary>
    public bool HasOtherPlayerOnArmy(int armyIndex, TBSPlayer curPlayer)
    {
      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].Army == armyIndex) &&
            (m_players[i].State != TBSPlayer.PlayerState.INVALID) &&
            (m_players[i].State != TBSPlayer.PlayerState.DISCONNECTED) &&
            (curPlayer != m_players[i]))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A player counts as local when it has no network gamer or a local one. State is not checked,
    /// so INVALID placeholders are found too.
    /// </summary>
    public TBSPlayer GetLocalPlayerByController(PlayerIndex index)
    {
      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].NetGamer == null) ||
            (m_players[i].NetGamer.IsLocal))
        {
          if (m_players[i].ControllerIndex == (int)index)
          {
            return m_players[i];
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Matches by reference. A null gamer matches the first player that has no gamer.
    /// </summary>
    public TBSPlayer GetPlayerByGamer(Gamer gamer)
    {
      for (int i = 0; i < m_players.Count; ++i)
      {
        if (m_players[i].Gamer == gamer)
        {
          return m_players[i];
        }
      }
      return null;
    }

    /// <summary>
    /// With bRequireGamer, only the bound gamer's tag is compared; otherwise the player's own
    /// Gamertag property is used, which can also match players without a gamer.
    /// </summary>
    public TBSPlayer GetPlayerByGamertag(string gamertag, bool bRequireGamer)
    {
      for (int i = 0; i < m_players.Count; ++i)
      {
        if (bRequireGamer)
        {
          if ((m_players[i].Gamer != null) && (m_players[i].Gamer.Gamertag == gamertag))
          {
            return m_players[i];
          }
        }
        else
        {
          if (m_players[i].Gamertag == gamertag)
          {
            return m_players[i];
          }
        }
      }
      return null;
    }

    /// <summary>
    /// The hash parameter is compared as the decimal text of WebUtil.GetStringHash. Example: a hash
    /// of -42 matches only the string "-42".
    /// </summary>
    public TBSPlayer GetPlayerByHash(string hash, bool bRequireGamer)
    {
      for (int i = 0; i < m_players.Count; ++i)
      {
        if (bRequireGamer)
        {
          if (m_players[i].Gamer != null)
          {
            int bb = WebUtil.GetStringHash(m_players[i].Gamer.Gamertag);
            if (bb.ToString() == hash)
              return m_players[i];
          }
        }
        else
        {
          if (WebUtil.GetStringHash(m_players[i].Gamertag).ToString() == hash)
          {
            return m_players[i];
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Prefers the activated gamer's player. Failing that, it takes the first local player on pads
    /// 0–3, so hotseat or unbound entries with other indices are skipped. With no activated gamer,
    /// the null lookup returns the first player without a gamer.
    /// </summary>
    public TBSPlayer GetFirstLocalPlayer()
    {
      TBSPlayer player = GetPlayerByGamer(World.Instance.GameManager.GetActivatedGamer());
      if (player != null)
      {
        return player;
      }
      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].NetGamer == null) ||
            (m_players[i].NetGamer.IsLocal))
        {
          if ((m_players[i].ControllerIndex >= 0) && (m_players[i].ControllerIndex < TBSPlayerList.MAX_CONTROLLERS))
          {
            return m_players[i];
          }
        }
      }
      return null;
    }

    /// <summary>
    /// An active match wins at once; otherwise the last INVALID or DISCONNECTED match is returned,
    /// so a rejoining gamer can be found again.
    /// </summary>
    public TBSPlayer GetPlayerByNetID(byte netID)
    {
      TBSPlayer disconnectedPlayer = null;

      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].NetGamer != null) &&
            (m_players[i].NetGamer.Id == netID))
        {
          if ((m_players[i].State == TBSPlayer.PlayerState.DISCONNECTED) ||
              (m_players[i].State == TBSPlayer.PlayerState.INVALID))
          {
            disconnectedPlayer = m_players[i];
          }
          else
          {
            return m_players[i];
          }
        }
      }
      return disconnectedPlayer;
    }

    public TBSPlayer GetPlayerByNetID(byte netID, byte guestID)
    {
      TBSPlayer disconnectedPlayer = null;

      // A byte is never negative, so only values 0–3 select a guest. Any other value, such as
      // INVALID_GUEST_ID (255), selects the entry with GuestIndex below 0, which is the network
      // gamer's own player.
      bool isGuest = guestID >= 0 && guestID < MAX_CONTROLLERS;

      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].NetGamer != null) &&
            (m_players[i].NetGamer.Id == netID))
        {

          if((isGuest && m_players[i].GuestIndex == guestID) || (!isGuest && m_players[i].GuestIndex < 0))
          {
            if ((m_players[i].State == TBSPlayer.PlayerState.DISCONNECTED) ||
                (m_players[i].State == TBSPlayer.PlayerState.INVALID))
            {
              disconnectedPlayer = m_players[i];
            }
            else
            {
              return m_players[i];
            }

          }
        }
      }
      return disconnectedPlayer;
    }

    /// <summary>
    /// AI unit owners are held by the host player (list index 0); an id outside that player's list
    /// gives null.
    /// </summary>
    public UnitOwner_AI GetAIUnitOwner(int aiID)
    {
      TBSPlayer player = GetHostPlayer();
      if ((player != null) &&
          (aiID >= 0) &&
          (aiID < player.AIUnitOwners.Count))
      {
        return player.AIUnitOwners[aiID];
      }
      return null;
    }

    /// <summary>
    /// Host is simply the first entry, so Sort and the slot reuse in AddPlayer decide who it is.
    /// </summary>
    public TBSPlayer GetHostPlayer()
    {
      if (m_players.Count <= 0) return null;
      return m_players[0];
    }

    private bool IsGamerInNetSession(Gamer g)
    {
      return false;
    }

    /// <summary>
    /// Ignores INVALID and DISCONNECTED players. An empty list gives false, but a list holding only
    /// inactive players gives true.
    /// </summary>
    public bool CheckAllPlayersState(TBSPlayer.PlayerState state)
    {
      if (m_players.Count == 0)
      {
        return false;
      }
      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].State != TBSPlayer.PlayerState.INVALID) &&
            (m_players[i].State != TBSPlayer.PlayerState.DISCONNECTED) &&
            (m_players[i].State != state))
        {
          return false;
        }
      }
      return true;
    }

    public bool IsArmySelected(int army)
    {
      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].State != TBSPlayer.PlayerState.INVALID) &&
            (m_players[i].State != TBSPlayer.PlayerState.DISCONNECTED) &&
            (m_players[i].Army == army))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// In-game means CONFIRMED or PLAYING; GetNumPlayersConnected also counts JOINED and
    /// TEAMSELECT, and GetNumPlayersOnTeam counts TEAMSELECT, CONFIRMED and PLAYING but not JOINED.
    /// </summary>
    public int GetNumPlayersInGame()
    {
      int count = 0;
      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].State == TBSPlayer.PlayerState.CONFIRMED) ||
            (m_players[i].State == TBSPlayer.PlayerState.PLAYING))
        {
          ++count;
        }
      }
      return count;
    }

    public int GetNumPlayersConnected()
    {
      int count = 0;
      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].State == TBSPlayer.PlayerState.CONFIRMED) ||
            (m_players[i].State == TBSPlayer.PlayerState.PLAYING) ||
            (m_players[i].State == TBSPlayer.PlayerState.JOINED) ||
            (m_players[i].State == TBSPlayer.PlayerState.TEAMSELECT))
        {
          ++count;
        }
      }
      return count;
    }

    public int GetNumPlayersOnTeam(int teamNum)
    {
      int count = 0;
      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i].State == TBSPlayer.PlayerState.TEAMSELECT) ||
            (m_players[i].State == TBSPlayer.PlayerState.CONFIRMED) ||
            (m_players[i].State == TBSPlayer.PlayerState.PLAYING))
        {
          if (m_players[i].Team == teamNum)
          {
            ++count;
          }
        }
      }
      return count;
    }

    /// <summary>
    /// Keeps only non-guest players whose gamer is still signed in. The step back after
    /// RemovePlayer makes the entry that shifted into slot i the next one examined.
    /// </summary>
    public void Init()
    {
      for (int i = 0; i < m_players.Count; ++i)
      {
        if ((m_players[i] == null) || (m_players[i].IsGuest) ||
            (m_players[i].Gamer == null) || (!Gamer.SignedInGamers.Contains(m_players[i].Gamer as SignedInGamer)))
        {
          RemovePlayer(m_players[i]);
          --i;
        }
      }

      // Clearing the flags makes the next Update treat every connected pad as newly connected, so
      // placeholders are rebuilt for them.
      for (int i = 0; i < m_bControllersActive.Length; ++i)
      {
        m_bControllersActive[i] = false;
      }

      // An empty roster is seeded with one player, bound to the activated gamer and its pad when
      // there is one, else on pad 0.
      if (m_players.Count == 0)
      {
        TBSPlayer player = new TBSPlayer();

        SignedInGamer activatedGamer = World.Instance.GameManager.GetActivatedGamer();
        if (activatedGamer != null)
        {
          player.Gamer = activatedGamer;
          player.ControllerIndex = (int)(activatedGamer.PlayerIndex);
          activatedGamer.Tag = player;
        }
        else
        {
          player.ControllerIndex = 0;
        }
        
        AddPlayer(player);
      }

      if (!m_bRegisteredEvents)
      {
        SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(LocalPlayerSignIn);
        SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(LocalPlayerSignOut);
        m_bRegisteredEvents = true;
      }
    }

    /// <summary>
    /// Orders for play: by network id when both players have one and the ids differ, a parent
    /// before its own guest, guests of one parent by GuestIndex, then by controller index. Example:
    /// network ids 3 and 1 put the id-1 player first regardless of controllers.
    /// </summary>
    private class PlayerStartCompare : IComparer<TBSPlayer>
    {
      public PlayerStartCompare()
      {
      }

      public static PlayerStartCompare Instance = new PlayerStartCompare();

      public int Compare(TBSPlayer p1, TBSPlayer p2)
      {
        if (p1 == null || p2 == null || p1 == p2)
        {
          return 0;
        }

        if ((p1.NetGamer != null) && (p2.NetGamer != null))
        {
          if (p1.NetGamer.Id < p2.NetGamer.Id)
          {
            return -1;
          }
          else if (p1.NetGamer.Id > p2.NetGamer.Id)
          {
            return 1;
          }
        }

        if (p1.GuestPlayers.Contains(p2))
        {
          return -1;
        }
        else if (p2.GuestPlayers.Contains(p1))
        {
          return 1;
        }

        if ((p1.GetGuestParent() != null) &&
            (p1.GetGuestParent() == p2.GetGuestParent()))
        {
          if (p1.GuestIndex < p2.GuestIndex)
          {
            return -1;
          }
          else if (p1.GuestIndex > p2.GuestIndex)
          {
            return 1;
          }
          else
          {
            return 0;
          }
        }

        if (p1.ControllerIndex < p2.ControllerIndex)
        {
          return -1;
        }
        else if (p1.ControllerIndex > p2.ControllerIndex)
        {
          return 1;
        }
        return 0;
      }
    }

    public void Sort()
    {
      // Team deathmatch splits by team: Team 0 or less (including unassigned -1) goes to the first
      // group, every other team to the second. Each group is sorted, then the two are interleaved
      // starting with the first group.
      if (ScreenPlayLevel.Game == ScreenPlayLevel.GameType.TeamDeathMatch)
      {
        List<TBSPlayer> team1 = new List<TBSPlayer>();
        List<TBSPlayer> team2 = new List<TBSPlayer>();
        for (int i = 0; i < m_players.Count; ++i)
        {
          if (m_players[i].Team <= 0)
          {
            team1.Add(m_players[i]);
          }
          else
          {
            team2.Add(m_players[i]);
          }
        }

        lock (m_players)
        {
          int numPlayers = m_players.Count;
          m_players.Clear();
          SortUtil.InsertionSort<TBSPlayer>(team1, TBSPlayerList.PlayerStartCompare.Instance);
          SortUtil.InsertionSort<TBSPlayer>(team2, TBSPlayerList.PlayerStartCompare.Instance);
          bool firstTeam = true;
          // When one group runs out, the rest of the other follows in order. Example: team1 [A, B,
          // C] and team2 [D] give A, D, B, C.
          for (int i = 0; i < numPlayers; ++i)
          {
            // firstTeam alternates after each pick, so team-1 and team-2 players are placed in turn
            // while both teams still have players.
            if (team1.Count > 0)
            {
              if (firstTeam || (team2.Count <= 0))
              {
                m_players.Add(team1[0]);
                team1.RemoveAt(0);
                firstTeam = false;
                continue;
              }
            }

            if (team2.Count > 0)
            {
              m_players.Add(team2[0]);
              team2.RemoveAt(0);
              firstTeam = true;
            }
          }
        }
      }
      else
      {
        lock (m_players)
        {
          SortUtil.InsertionSort<TBSPlayer>(m_players, TBSPlayerList.PlayerStartCompare.Instance);
        }
      }
    }

    /// <summary>
    /// Reorders the live list with AsyncTBSPlayerComparer instead of PlayerStartCompare.
    /// </summary>
    public void SortAsyncPlayers()
    {
      lock (m_players)
      {
        SortUtil.InsertionSort<TBSPlayer>(m_players,
          AsyncTBSPlayerComparer.Instance);
      }
    }

    /// <summary>
    /// True while a sign-in change is waiting for its dialog to be shown by Update.
    /// </summary>
    public bool IsSignInChanged
    {
      get { return m_bReturnToStartMenu; }
    }

    public void Update()
    {
      if (m_bReturnToStartMenu)
      {
        // We may be in both a dialog and also the loading screen.  In that case, we want to wait
        // until the loading screen has finished showing before displaying the dialog.
        if (LoadingDisplay.Instance.IsActive)
        {
          // don't do anything yet - the loading screen is going away
          return;
        }
        
        m_bReturnToStartMenu = false;
        World.Instance.GameManager.AddDialog(DialogSignInChanged.Create());
      }

      // Acts only on transitions, comparing each pad's current connection with
      // m_bControllersActive.
      for (int i = 0; i < MAX_CONTROLLERS; ++i)
      {
        if (GamePad.GetState((PlayerIndex)i).IsConnected)
        {
          if (!m_bControllersActive[i])
          {
            m_bControllersActive[i] = true;

            SignedInGamer signedinGamer = FindSignedInGamer(i);
            // A pad whose signed-in gamer already has a player just moves that player to this
            // controller index; no join happens here.
            TBSPlayer p = signedinGamer != null ? GetPlayerByGamer(signedinGamer) : null;
            if (p != null)
            {
              p.ControllerIndex = i;
            }
            else if (CanJoinGame())
            {
              // if no player, default to a guest
              TBSPlayer player = GetLocalPlayerByController((PlayerIndex)i);
              if (player == null)
              {
                TBSPlayer host = null;
                if (World.Instance.GameManager.GetActivatedGamer() != null)
                {
                  host = GetPlayerByGamer(World.Instance.GameManager.GetActivatedGamer());
                }
                if (host != null)
                {
                  // A new pad becomes a guest of the activated gamer's player when there is one,
                  // else a bare player. Either way it enters as an INVALID placeholder, to be
                  // joined later by AddPlayer or ConnectLocalPlayer.
                  player = host.CreateGuestPlayer(i, true);
                }
                else
                {
                  player = new TBSPlayer();
                }

                if (player != null)
                {
                  player.ControllerIndex = i;
                  AddInvalidPlayer(player);
                }
              }
            }
          }
        }
        else if (m_bControllersActive[i])
        {
          m_bControllersActive[i] = false;
          // By default the player is removed only if no gamer is still signed in on that pad; the
          // disconnect handler can override this.
          bool disconnectPlayer = (FindSignedInGamer(i) == null);

          TBSPlayer player = GetLocalPlayerByController((PlayerIndex)i);
          if (player != null)
          {
            if (OnPlayerControllerDisconnect != null)
            {
              m_playerCtrlDisconnectEventArgs.Player = player;
              m_playerCtrlDisconnectEventArgs.RemovePlayer = true;
              OnPlayerControllerDisconnect(this, m_playerCtrlDisconnectEventArgs);
              disconnectPlayer = m_playerCtrlDisconnectEventArgs.RemovePlayer;
            }

            if (disconnectPlayer)
            {
              RemovePlayer(player);
            }
          }
        }
      }
    }

    /// <summary>
    /// Out-of-range controller numbers give null instead of indexing the signed-in gamer
    /// collection.
    /// </summary>
    private SignedInGamer FindSignedInGamer(int controller)
    {
      if (controller >= 0 && controller < MAX_CONTROLLERS)
      {
        return Gamer.SignedInGamers[(PlayerIndex)controller];
      }
      return null;
    }

    /// <summary>
    /// Only the first player on the gamer's controller is considered, since both branches below
    /// break. On a level screen, an active player already bound to a gamer with a different tag
    /// keeps that binding, and only Live-status changes are reported. In every other case the
    /// player is rebound to the new gamer.
    /// </summary>
    private void LocalPlayerSignIn(object sender, SignedInEventArgs e)
    {
      if (e.Gamer == null) return;

      TBSPlayer playerRef = null;
      Screen screen = World.Instance.GameManager.GetCurrentScreen();
      for (int i = 0; i < m_players.Count; ++i)
      {
        if (m_players[i].ControllerIndex == (int)e.Gamer.PlayerIndex)
        {
          playerRef = m_players[i];

          bool bUsingPlayerObjectBesidesMenu = ((screen is ScreenPlayLevel) ||
                                                (screen is ScreenArmySelect)) &&
                                               (m_players[i].State != TBSPlayer.PlayerState.INVALID) &&
                                               (m_players[i].State != TBSPlayer.PlayerState.DISCONNECTED);

          bool bOnArmySelectScreen = (screen as ScreenArmySelect != null);

          if (!bUsingPlayerObjectBesidesMenu || playerRef.Gamer == null || !(screen is ScreenPlayLevel) ||
              playerRef.Gamertag == e.Gamer.Gamertag)
          {
            if (playerRef.GetGuestParent() != null)
            {
              playerRef.GetGuestParent().RemoveGuestPlayer(playerRef);
            }

            // When the activated gamer's player comes back without Live, OnLiveDisconnect is
            // raised before the rebinding.
            if (playerRef.Gamer is SignedInGamer &&
                ((SignedInGamer)playerRef.Gamer).IsSignedInToLive != e.Gamer.IsSignedInToLive &&
                !e.Gamer.IsSignedInToLive &&
                World.Instance.GameManager.GetActivatedGamer() != null &&
                playerRef.Gamertag == World.Instance.GameManager.GetActivatedGamer().Gamertag)
            {
              m_playerEventArgs.Player = playerRef;
              if (OnLiveDisconnect != null)
              {
                OnLiveDisconnect(this, m_playerEventArgs);
              }
            }

            playerRef.Gamer = e.Gamer;
            e.Gamer.Tag = playerRef;

            if (bOnArmySelectScreen)
            {
              ((ScreenArmySelect)screen).UpdatePlayerLabels();
            }
            break;
          }
          else if (playerRef.Gamer != null)
          {
            if (bUsingPlayerObjectBesidesMenu)
            {
              bool bChangedGamertag = false;
              bool bForceSessionRecreate = false;

              if (playerRef.Gamer is SignedInGamer)
              {
                // Despite its name, this flag is set when the Live sign-in status differs, not
                // when the gamertag does.
                bChangedGamertag = (((SignedInGamer)playerRef.Gamer).IsSignedInToLive !=
                                    e.Gamer.IsSignedInToLive);
                bForceSessionRecreate = (bChangedGamertag && !e.Gamer.IsSignedInToLive);
              }

              if (bForceSessionRecreate &&
                  World.Instance.GameManager.GetActivatedGamer() != null &&
                  playerRef.Gamertag == World.Instance.GameManager.GetActivatedGamer().Gamertag)
              {
                m_playerEventArgs.Player = playerRef;
                if (OnLiveDisconnect != null)
                {
                  OnLiveDisconnect(this, m_playerEventArgs);
                }
              }
              else if (bChangedGamertag && OnSecondaryPlayerSignInChange != null)
              {
                m_gamerEventArgs.Player = playerRef;
                m_gamerEventArgs.Gamer = e.Gamer;
                OnSecondaryPlayerSignInChange(this, m_gamerEventArgs);
              }
            }

            break;
          }
        }
      }

      // A gamer on a pad with no player gets a new JOINED player, but only while CanJoinGame
      // allows it.
      if (playerRef == null)
      {
        if (CanJoinGame())
        {
          TBSPlayer player = new TBSPlayer();
          e.Gamer.Tag = player;
          player.Gamer = e.Gamer;
          player.ControllerIndex = (int)(e.Gamer.PlayerIndex);
          AddPlayer(player);
        }
      }
      else
      {
        // A Live-signed-in activated gamer returning in campaign mode gets a new local session, if
        // it is playing or the world map is showing.
        if ((World.Instance.GameManager.GetActivatedGamer() != null) &&
            playerRef.Gamertag == World.Instance.GameManager.GetActivatedGamer().Gamertag &&
            (playerRef.IsSignedInToLive && ScreenPlayLevel.InCampaignMode))
        {
          if (playerRef.State == TBSPlayer.PlayerState.PLAYING || screen is ScreenWorldMap)
          {
            ScreenWorldMap.CreateLocalSession();
          }
        }
        playerRef.State = playerRef.State;
      }

      if (UpdateSignInChange())
      {
        if (m_waitingForGamer != null)
        {
          if (m_waitingForGamer.Gamertag != e.Gamer.Gamertag)
          {
            m_bReturnToStartMenu = true;
          }
          m_waitingForGamer = null;
        }
      }
    }

    public void ClearWaitingForGamer()
    {
      m_waitingForGamer = null;
    }

    /// <summary>
    /// The activated gamer's player is never removed here. Any other tagged player is removed, and
    /// if its pad is still connected it is re-added as an INVALID placeholder at the end of the
    /// list, with its team reset.
    /// </summary>
    private void LocalPlayerSignOut(object sender, SignedOutEventArgs e)
    {
      SignedInGamer activatedGamer = World.Instance.GameManager.GetActivatedGamer();

      if ((!IsGamerInNetSession(e.Gamer)) && (activatedGamer != e.Gamer))
      {
        TBSPlayer player = e.Gamer.Tag as TBSPlayer;
        if (player != null)
        {
          RemovePlayer(player);
          if (((int)player.ControllerIndex >= 0) &&
              ((int)player.ControllerIndex < TBS.TBSPlayerList.MAX_CONTROLLERS))
          {
            if (GamePad.GetState((PlayerIndex)(int)player.ControllerIndex).IsConnected)
            {
              AddInvalidPlayer(player);
            }
          }
        }
      }

      UnitOwner playerSlot = TBS.ScriptCommands.Util.GetPlayerByMapPos(0);
      if (playerSlot != null)
      {
        if (UpdateSignInChange())
        {
          // delay processing if local player is the host, guests could still be
          //  in game
          if ((activatedGamer == null) || (e.Gamer == activatedGamer))
          {
            m_waitingForGamer = e.Gamer;
          }
        }
      }
    }

    private bool UpdateSignInChange()
    {
      return false;
    }

    public void EnterLoadGame()
    {
      EnterLoadGame(false);
    }

    /// <summary>
    /// In campaign mode, exactly one player is confirmed on army 0: the first non-guest matching
    /// the first signed-in gamer by reference or gamertag, or any non-guest if nobody is signed in.
    /// Every other non-INVALID player is set to DISCONNECTED.
    /// </summary>
    public void EnterLoadGame(bool bAllowGuests)
    {
      bool asignedInGamer = false;
      SignedInGamer firstGamer = World.Instance.GameManager.GetFirstSignedInGamer();

      for (int i = 0; i < m_players.Count; ++i)
      {
        TBSPlayer player = m_players[i];
        if (player != null)
        {
          // Campaign mode gives player 1 access to campaign
          if (ScreenPlayLevel.InCampaignMode)
          {
            if (!asignedInGamer)
            {
              if (player.Gamer == firstGamer || firstGamer == null || (firstGamer != null && player.Gamer != null && firstGamer.Gamertag == player.Gamer.Gamertag))
              {
                if (!player.IsGuest)
                {
                  asignedInGamer = true;
                  player.State = TBSPlayer.PlayerState.CONFIRMED;
                  player.Army = 0;
                  continue;
                }
              }
            }

            if (player.State != TBSPlayer.PlayerState.INVALID)
            {
              player.State = TBSPlayer.PlayerState.DISCONNECTED;
            }
          }
          // Other game modes give everyone access (except in split screen case giving a removed gamer access)
          else
          {
            // Outside campaign, JOINED and PLAYING players are confirmed. With bAllowGuests every
            // non-null entry is confirmed, INVALID and DISCONNECTED ones included.
            if (player.State == TBSPlayer.PlayerState.JOINED ||
                player.State == TBSPlayer.PlayerState.PLAYING ||
                bAllowGuests ||
                (player.Gamer == World.Instance.GameManager.GetFirstSignedInGamer() && !player.IsGuest))
            {
              TBSPlayerList.Instance.Players[i].State = TBSPlayer.PlayerState.CONFIRMED;
            }
          }
        }
      }
    }

    /// <summary>
    /// Binds the session's local network gamers to the local players signed in as them; the
    /// guests and hotseat players of such a player share its network gamer.
    /// </summary>
    public void SetNetGamersJoined(IEnumerable<Microsoft.Xna.Framework.Net.LocalNetworkGamer> localGamers)
    {
      if (localGamers == null) return;

      foreach (Microsoft.Xna.Framework.Net.LocalNetworkGamer netGamer in localGamers)
      {
        if (netGamer == null) continue;
        // Matches on the bound gamer's tag only. Players with no local network gamer in the
        // session keep whatever NetGamer they had.
        TBSPlayer player = GetPlayerByGamertag(netGamer.Gamertag, true);
        if (player == null) continue;

        player.NetGamer = netGamer;
        // Sharing one network gamer is why GetPlayerByNetID(netID, guestID) must tell guests apart
        // by GuestIndex.
        for (int i = 0; i < player.GuestPlayers.Count; ++i)
        {
          player.GuestPlayers[i].NetGamer = netGamer;
        }
        for (int i = 0; i < player.HotseatPlayers.Count; ++i)
        {
          player.HotseatPlayers[i].NetGamer = netGamer;
        }
      }
    }

    /// <summary>
    /// The one roster the rest of the game uses; EnterLoadGame writes through it too.
    /// </summary>
    public static TBSPlayerList Instance = new TBSPlayerList();

    /// <summary>
    /// Last seen connection state of each pad, indexed by controller number.
    /// </summary>
    private bool[] m_bControllersActive = new bool[MAX_CONTROLLERS];
    private List<TBSPlayer> m_players = new List<TBSPlayer>();
    private ReadOnlyCollection<TBSPlayer> m_playersReadOnly;
    /// <summary>
    /// The same argument objects are refilled on every raise, so a handler that keeps a reference
    /// will later see a different player.
    /// </summary>
    private PlayerEventArgs m_playerEventArgs = new PlayerEventArgs();
    private PlayerControllerDisconnectEventArgs m_playerCtrlDisconnectEventArgs = new PlayerControllerDisconnectEventArgs();
    private GamerEventArgs m_gamerEventArgs = new GamerEventArgs();

    /// <summary>
    /// Set when a sign-in change needs the dialog; Update clears it once the loading screen is
    /// gone.
    /// </summary>
    private bool m_bReturnToStartMenu;

    /// <summary>
    /// The gamer whose sign-out is waiting for a matching sign-in.
    /// </summary>
    private SignedInGamer m_waitingForGamer;
  }

  /// <summary>
  /// Orders the players of an async game by army (their seat in the game), players without an
  /// army last; a parent before its guests.
  /// </summary>
  public class AsyncTBSPlayerComparer : IComparer<TBSPlayer>
  {
    public static AsyncTBSPlayerComparer Instance = new AsyncTBSPlayerComparer();

    public int Compare(TBSPlayer p1, TBSPlayer p2)
    {
      // Nulls sort last. An army below 0 maps to int.MaxValue, so armies 2, -1 and 0 come out as
      // 0, 2, -1. Ties fall back to GuestIndex, where a parent's negative index comes first.
      if (p1 == p2) return 0;
      if (p1 == null) return 1;
      if (p2 == null) return -1;

      int army1 = p1.Army < 0 ? int.MaxValue : p1.Army;
      int army2 = p2.Army < 0 ? int.MaxValue : p2.Army;
      if (army1 != army2)
      {
        return army1.CompareTo(army2);
      }
      return p1.GuestIndex.CompareTo(p2.GuestIndex);
    }
  }
}
