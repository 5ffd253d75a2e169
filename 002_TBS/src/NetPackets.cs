/*
 * Keeps a turn-based game in step across networked machines by sending packets for buildings,
 * turns, settings, items, skulls, lobby joins and map start. Each packet type keeps one static
 * instance, and CreatePacket fills it from local state and returns it. Because the instance is
 * shared, it must be written before the next CreatePacket call of that type, and any field a call
 * leaves unset keeps its earlier value. Write and Read put the base header first, then the same
 * fields in the same order and widths. Dispatch then applies the received values on the receiving
 * machine.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Net;
using AngelXNA.UI;

namespace TBS
{
    /// <summary>
    /// Tells peers that a unit entered or left a building; the unit travels in the inherited m_unit
    /// designator and the building in m_bldg.
    /// </summary>
    public class NetPkt_BuildingOccupied : TBSAsyncPacket
    {
        static NetPkt_BuildingOccupied s_instance = new NetPkt_BuildingOccupied();
        public static NetPkt_BuildingOccupied Instance { get { return s_instance; } }

        public TBSAsyncPacket.NetObjDesignator m_bldg;
        /// <summary>
        /// True when the unit leaves the building; it is the inverse of the occupied flag given to
        /// CreatePacket.
        /// </summary>
        public bool m_bClear;

        /// <summary>
        /// Lets a derived packet reuse this layout under its own packet type; the private
        /// constructor below fixes BLDG_OCCUPIED for the shared instance.
        /// </summary>
        protected NetPkt_BuildingOccupied(PacketType pt) : base(pt) { }

        public static NetPkt_BuildingOccupied CreatePacket(Unit u, Building b, bool bOcc)
        {
            s_instance.m_unit = new NetObjDesignator(u);
            s_instance.m_bldg = new NetObjDesignator(b);
            s_instance.m_bClear = !bOcc;

            return s_instance;
        }

        private NetPkt_BuildingOccupied() : base(PacketType.BLDG_OCCUPIED) { }

        /// <summary>
        /// Reads in exactly the order Write emits: base header, unit designator, building
        /// designator, then the one-byte flag.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            ReadDesignator(reader, ref m_unit);
            ReadDesignator(reader, ref m_bldg);

            m_bClear = reader.ReadBoolean();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            WriteDesignator(writer, ref m_unit);
            WriteDesignator(writer, ref m_bldg);

            writer.Write(m_bClear);
        }

        /// <summary>
        /// Does nothing unless both the unit and the building resolve to objects of the expected
        /// types. A clear sets InsideBuilding to null whichever building the unit is in, not only
        /// when it is this one.
        /// </summary>
        public override void Dispatch()
        {
            Unit u = FindObjByDesignator(ref m_unit) as Unit;
            Building b = FindObjByDesignator(ref m_bldg) as Building;
            if ((u != null) && (b != null))
            {
                if (m_bClear)
                {
                    u.InsideBuilding = null;
                }
                else
                {
                    u.InsideBuilding = b;
                }
            }
        }
    }

    /// <summary>
    /// Carries a building's occupancy as raw net IDs, with -1 standing for no unit.
    /// </summary>
    public class NetPkt_BuildingState : TBSNetPacket
    {
        public static NetPkt_BuildingState Instance { get { return s_instance; } }
        static NetPkt_BuildingState s_instance = new NetPkt_BuildingState();

        public int m_unitID = -1;
        public int m_bldgID = -1;
        public bool m_bClear;

        private NetPkt_BuildingState() : base(PacketType.BLDG_STATE) { }

        /// <summary>
        /// The unit ID is -1 when the building has no occupier, and m_bClear is IsOccupied
        /// inverted.
        /// </summary>
        public static NetPkt_BuildingState CreatePacket(Building b)
        {
            s_instance.m_unitID = (b.Occupier != null) ? b.Occupier.NetID : -1;
            s_instance.m_bldgID = b.NetID;
            s_instance.m_bClear = !b.IsOccupied;

            return s_instance;
        }

        /// <summary>
        /// Two Int32 IDs then a bool, matching Write.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            m_unitID = reader.ReadInt32();
            m_bldgID = reader.ReadInt32();
            m_bClear = reader.ReadBoolean();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(m_unitID);
            writer.Write(m_bldgID);
            writer.Write(m_bClear);
        }

        public override void Dispatch()
        {
            Unit u = World.Instance.NetGameManager.FindNetGameObj(m_unitID) as Unit;
            Building b = World.Instance.NetGameManager.FindNetGameObj(m_bldgID) as Building;
        }
    }

    /// <summary>
    /// Announces that a unit owner, AI or player, has finished its turn.
    /// </summary>
    public class NetPkt_EndTurn : TBSNetPacket
    {
        static NetPkt_EndTurn s_instance = new NetPkt_EndTurn();
        public static NetPkt_EndTurn Instance { get { return s_instance; } }

        /// <summary>
        /// Only one identity is meaningful per packet: m_aiID when m_bIsAI is set, otherwise
        /// m_gamerID with m_guestID, where 255 marks a player who is not a guest.
        /// </summary>
        private bool m_bIsAI = false;
        private byte m_aiID = 0;
        private byte m_gamerID = 0;
        private byte m_guestID = 0;

        private NetPkt_EndTurn() : base(TBSNetPacket.PacketType.END_TURN) { }

        /// <summary>
        /// For a player whose own TBSPlayer has no net gamer, the gamer ID is taken from the guest
        /// parent, so a guest is named by its host's gamer ID plus its guest slot. Returns null
        /// when a player owner has no TBSPlayer. An owner that is neither AI nor player leaves
        /// every field as the previous call set it.
        /// </summary>
        public static NetPkt_EndTurn CreatePacket(UnitOwner unitOwner)
        {
            if (unitOwner is UnitOwner_AI)
            {
                s_instance.m_bIsAI = true;
                // TBSHostIndex is narrowed to a byte for the wire.
                s_instance.m_aiID = (byte)(((UnitOwner_AI)unitOwner).TBSHostIndex);
            }
            else if (unitOwner is UnitOwner_Player)
            {
                s_instance.m_bIsAI = false;
                TBSPlayer tp = unitOwner.TBSPlayer;
                if (tp == null)
                {
                    return null;
                }
                if (tp.NetGamer == null)
                {
                    tp = tp.GetGuestParent();
                }
                if (tp.NetGamer != null)
                {
                    s_instance.m_gamerID = tp.NetGamer.Id;
                }

                // Guest slots 0 to 3 are sent as they are; anything else becomes 255. Example:
                // GuestIndex 2 sends 2, GuestIndex -1 sends 255.
                if ((unitOwner.TBSPlayer.GuestIndex >= 0) && (unitOwner.TBSPlayer.GuestIndex < 4))
                {
                    s_instance.m_guestID = (byte)unitOwner.TBSPlayer.GuestIndex;
                }
                else
                {
                    s_instance.m_guestID = (byte)255;
                }
            }
            return s_instance;
        }

        /// <summary>
        /// The flag decides the layout: an AI packet is the flag plus one byte, a player packet is
        /// the flag plus two bytes, so Read must branch the same way Write did.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            
            m_bIsAI = reader.ReadBoolean();
            if (m_bIsAI)
            {
                m_aiID = reader.ReadByte();
            }
            else
            {
                m_gamerID = reader.ReadByte();
                m_guestID = reader.ReadByte();
            }
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(m_bIsAI);
            if (m_bIsAI)
            {
                writer.Write(m_aiID);
            }
            else
            {
                writer.Write(m_gamerID);
                writer.Write(m_guestID);
            }
        }

        /// <summary>
        /// Ignored outside a net game.
        /// </summary>
        public override void Dispatch()
        {
            if (!World.Instance.IsNetGame)
            {
                return;
            }

            // Resolves the owner from the AI index or from the gamer and guest pair; uo stays null
            // when no match is found.
            UnitOwner uo = null;
            if (m_bIsAI)
            {
                uo = TBSPlayerList.Instance.GetAIUnitOwner(m_aiID);
            }
            else
            {
                TBSPlayer tp = TBSPlayerList.Instance.GetPlayerByNetID(m_gamerID, m_guestID);
                if (tp != null)
                {
                    uo = tp.UnitOwner;
                }
            }

            // Open alliance dialogs are cleared on every end turn in a net game, even when the
            // owner cannot be found or is local.
            DialogAllianceMsg alliMsg = World.Instance.GameManager.GetDialog(typeof(DialogAllianceMsg)) as DialogAllianceMsg;
            if (alliMsg != null)
            {
                alliMsg.Clear();
            }

            DialogAllianceAccept alliAccept = World.Instance.GameManager.GetDialog(typeof(DialogAllianceAccept)) as DialogAllianceAccept;
            if (alliAccept != null)
            {
                alliAccept.Clear();
            }

            // Only owners marked remote are told to end their turn; a packet naming a local owner
            // has no further effect.
            if ((uo != null) && uo.IsRemote)
            {
                uo.SetWantsEndTurn();
            }
        }
    }

    /// <summary>
    /// Sends the host's game type and army count.
    /// </summary>
    public class NetPkt_GameMode : TBSNetPacket
    {
        private ScreenPlayLevel.GameType m_mode;
        private int m_numArmies;

        static NetPkt_GameMode s_instance = new NetPkt_GameMode();
        public static NetPkt_GameMode Instance { get { return s_instance; } }

        private NetPkt_GameMode() : base(TBSNetPacket.PacketType.GAME_MODE) { }

        public static NetPkt_GameMode CreatePacket()
        {
            s_instance.m_mode = ScreenPlayLevel.Game;
            s_instance.m_numArmies = ScreenPlayLevel.NumArmies;

            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // The game type is sent as one byte, so its values must fit in 0 to 255, while the
            // army count goes as a full Int32.
            m_mode = (ScreenPlayLevel.GameType)reader.ReadByte();
            m_numArmies = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write((byte)m_mode);
            writer.Write(m_numArmies);
        }

        /// <summary>
        /// Copies the received values into the static settings of ScreenPlayLevel.
        /// </summary>
        public override void Dispatch()
        {
            try
            {
                ScreenPlayLevel.Game = m_mode;
                ScreenPlayLevel.NumArmies = m_numArmies;
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Syncs an item's enabled and discovered flags; the item is named by the inherited m_unit
    /// designator even though it is a UnitItem.
    /// </summary>
    public class NetPkt_ItemState : TBSAsyncPacket
    {
        static NetPkt_ItemState s_instance = new NetPkt_ItemState();
        public static NetPkt_ItemState Instance { get { return s_instance; } }

        public bool m_bEnabled = false;
        public bool m_bDiscovered = false;

        private NetPkt_ItemState() : base(TBSNetPacket.PacketType.ITEM_STATE) { }

        public static NetPkt_ItemState CreatePacket(UnitItem item)
        {
            s_instance.m_unit = new NetObjDesignator(item);
            s_instance.m_bEnabled = item.Enabled;
            s_instance.m_bDiscovered = item.IsDiscovered;

            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            m_bEnabled = reader.ReadBoolean();
            m_bDiscovered = reader.ReadBoolean();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(m_bEnabled);
            writer.Write(m_bDiscovered);
        }

        /// <summary>
        /// Visibility follows the enabled flag. Discovery only moves one way: a true flag calls
        /// Discover, and a false flag leaves the item as it is.
        /// </summary>
        public override void Dispatch()
        {
            UnitItem item = FindObjByDesignator(ref m_unit) as UnitItem;
            if (item == null)
            {
                return;
            }

            item.Enabled = m_bEnabled;
            item.Visible = m_bEnabled;

            if (m_bDiscovered)
            {
                item.Discover();
            }
        }
    }

    /// <summary>
    /// Sent with the host's army count and moves the receiving machine to army selection.
    /// </summary>
    public class NetPkt_JoinGameInit : TBSNetPacket
    {
        static NetPkt_JoinGameInit s_instance = new NetPkt_JoinGameInit();
        public static NetPkt_JoinGameInit Instance { get { return s_instance; } }

        public int m_numArmies;

        private NetPkt_JoinGameInit() : base(TBSNetPacket.PacketType.JOINGAME_INIT) { }

        public static NetPkt_JoinGameInit CreatePacket()
        {
            s_instance.m_numArmies = ScreenPlayLevel.NumArmies;
            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            m_numArmies = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(m_numArmies);
        }

        /// <summary>
        /// A count of zero or less keeps the local NumArmies. The screen change is skipped while
        /// the loading display is active.
        /// </summary>
        public override void Dispatch()
        {
            if (m_numArmies > 0)
            {
                ScreenPlayLevel.NumArmies = m_numArmies;
            }

            if (!LoadingDisplay.Instance.IsActive)
            {
                World.Instance.GameManager.MoveTo("NetArmySelect");
            }
        }
    }

    /// <summary>
    /// Adds a guest or hotseat player to a game that is already running.
    /// </summary>
    public class NetPkt_JoinInProgress : TBSNetPacket
    {
        /// <summary>
        /// Marks a guest or controller index outside the range 0 to 3.
        /// </summary>
        public const byte INVALID_CONTROLLERINDEX = 255;

        static NetPkt_JoinInProgress s_instance = new NetPkt_JoinInProgress();
        public static NetPkt_JoinInProgress Instance { get { return s_instance; } }

        public byte m_gamerID;
        public byte m_guestID;
        public byte m_controller;
        public byte m_army;

        private NetPkt_JoinInProgress() : base(TBSNetPacket.PacketType.JOINGAME_INPROGRESS) { }

        /// <summary>
        /// Returns null for a null player. The gamer ID comes from the player's own net gamer, else
        /// from its guest parent's; when neither exists, the value from the previous call remains.
        /// Guest and controller indices outside 0 to 3 become 255, and the army is cast to a byte.
        /// </summary>
        public static NetPkt_JoinInProgress CreatePacket(TBSPlayer player)
        {
            if (player == null)
            {
                return null;
            }

            if (player.NetGamer != null)
            {
                s_instance.m_gamerID = player.NetGamer.Id;
            }
            else if ((player.GetGuestParent() != null) && 
                     (player.GetGuestParent().NetGamer != null))
            {
                s_instance.m_gamerID = player.GetGuestParent().NetGamer.Id;
            }

            s_instance.m_guestID = INVALID_CONTROLLERINDEX;
            if ((player.GuestIndex >= 0) && (player.GuestIndex < 4))
            {
                s_instance.m_guestID = (byte)player.GuestIndex;
            }

            s_instance.m_controller = INVALID_CONTROLLERINDEX;
            if ((player.ControllerIndex >= 0) && (player.ControllerIndex < 4))
            {
                s_instance.m_controller = (byte)player.ControllerIndex;
            }

            s_instance.m_army = (byte)player.Army;

            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            m_gamerID = reader.ReadByte();
            m_guestID = reader.ReadByte();
            m_controller = reader.ReadByte();
            m_army = reader.ReadByte();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(m_gamerID);
            writer.Write(m_guestID);
            writer.Write(m_controller);
            writer.Write(m_army);
        }

        /// <summary>
        /// Ignored once the number of players in the game has reached NumArmies. Only guests are
        /// handled: a guest ID of 4 or more, including 255, makes the packet do nothing.
        /// </summary>
        public override void Dispatch()
        {
            if (TBSPlayerList.Instance.GetNumPlayersInGame() >= ScreenPlayLevel.NumArmies)
            {
                return;
            }

            if (m_guestID < 4)
            {
                // The guest's host is found by gamer ID alone.
                TBSPlayer guestOwner = TBSPlayerList.Instance.GetPlayerByNetID(m_gamerID);
                if (guestOwner != null)
                {
                    // Controller 255 becomes -1. When the index equals the host's own controller,
                    // the new player shares that controller as a hotseat player; otherwise it
                    // becomes a guest on its own controller. Example: with the host on controller
                    // 0, packet controller 0 calls CreateHotseatPlayer and packet controller 2
                    // calls CreateGuestPlayer(2, false).
                    int nControllerIndex = -1;
                    if (m_controller < 4)
                    {
                        nControllerIndex = m_controller;
                    }
                    TBSPlayer guest = null;
                    if (nControllerIndex == guestOwner.ControllerIndex)
                    {
                        guest = guestOwner.CreateHotseatPlayer();
                    }
                    else
                    {
                        guest = guestOwner.CreateGuestPlayer(nControllerIndex, false);
                    }
                    // The new player gets its army, the PLAYING state and a unit owner only when
                    // the current screen is the play level; otherwise it is left as the create
                    // call returned it.
                    ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                    if (level != null && guest != null)
                    {
                        guest.Army = m_army;
                        guest.State = TBSPlayer.PlayerState.PLAYING;
                        level.ConvertUnitOwnerToPlayer(guest);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tells peers to issue orders for one object, named by its net ID.
    /// </summary>
    public class NetPkt_OrderIssue : TBSNetPacket
    {
        static NetPkt_OrderIssue s_instance = new NetPkt_OrderIssue();
        public static NetPkt_OrderIssue Instance { get { return s_instance; } }

        public int m_id;

        private NetPkt_OrderIssue() : base(TBSNetPacket.PacketType.ORDER_ISSUE) { }

        /// <summary>
        /// The executor must also be an INetGameObject, since its NetID is read through that
        /// interface.
        /// </summary>
        public static NetPkt_OrderIssue CreatePacket(IOrderExecutor orderable)
        {
            s_instance.m_id = (orderable as INetGameObject).NetID;
            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            m_id = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(m_id);
        }

        /// <summary>
        /// Acts only on objects that implement IOrderExecutor and are marked remote.
        /// </summary>
        public override void Dispatch()
        {
            INetGameObject netObj = World.Instance.NetGameManager.FindNetGameObj(m_id);
            IOrderExecutor exec = netObj as IOrderExecutor;
            if ((exec != null) && netObj.IsRemote)
            {
                ScreenPlayLevel.IssueOrders(exec);
            }
        }
    }

    /// <summary>
    /// Carries a lobby player's army, team and selection stage.
    /// </summary>
    public class NetPkt_PlayerSelect : TBSNetPacket
    {
        /// <summary>
        /// Backed by byte so the state fits the one byte written on the wire.
        /// </summary>
        public enum State : byte
        {
            Select,
            TeamSelect,
            Confirm,
            Fail,
        }

        static NetPkt_PlayerSelect s_instance = new NetPkt_PlayerSelect();
        public static NetPkt_PlayerSelect Instance { get { return s_instance; } }

        public byte m_gamerID;
        public byte m_guestID;
        public byte m_army;
        /// <summary>
        /// 0xff stands for no team: it is sent for any negative Team and turned back into -1 on
        /// receipt.
        /// </summary>
        public byte m_team = 0xff;
        public State m_state;

        private NetPkt_PlayerSelect() : base(TBSNetPacket.PacketType.JOINGAME_PLAYER_SELECT) { }

        /// <summary>
        /// Derives the stage from the player state: TEAMSELECT gives TeamSelect, CONFIRMED gives
        /// Confirm, and every other state gives Select.
        /// </summary>
        public static NetPkt_PlayerSelect CreatePacket(TBSPlayer player)
        {
            State state = State.Select;
            if (player.State == TBSPlayer.PlayerState.TEAMSELECT)
            {
                state = State.TeamSelect;
            }
            else if (player.State == TBSPlayer.PlayerState.CONFIRMED)
            {
                state = State.Confirm;
            }

            return CreatePacket(player, state);
        }

        /// <summary>
        /// Dereferences player.NetGamer, so the player must have a net gamer. A guest is named by
        /// that ID plus its slot 0 to 3, with 255 for players who are not guests.
        /// </summary>
        public static NetPkt_PlayerSelect CreatePacket(TBSPlayer player, State state)
        {
            s_instance.m_gamerID = player.NetGamer.Id;

            if ((player.GuestIndex >= 0) && (player.GuestIndex < 4))
            {
                s_instance.m_guestID = (byte)player.GuestIndex;
            }
            else
            {
                s_instance.m_guestID = 0xff;
            }

            s_instance.m_army = (byte)player.Army;
            s_instance.m_team = (player.Team < 0) ? (byte)0xff : (byte)player.Team;
            s_instance.m_state = state;

            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            m_gamerID = reader.ReadByte();
            m_guestID = reader.ReadByte();
            m_army = reader.ReadByte();
            m_team = reader.ReadByte();
            m_state = (State)reader.ReadByte();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(m_gamerID);
            writer.Write(m_guestID);
            writer.Write(m_army);
            writer.Write(m_team);
            writer.Write((byte)m_state);
        }

        /// <summary>
        /// Army and team are applied at every stage, including Fail, which changes no state. Select
        /// only demotes a CONFIRMED or TEAMSELECT player back to JOINED and leaves other states
        /// untouched, while Confirm and TeamSelect set their state directly.
        /// </summary>
        public override void Dispatch()
        {
            TBSPlayer tbsPlayer = TBSPlayerList.Instance.GetPlayerByNetID(m_gamerID, m_guestID);
            if (tbsPlayer != null)
            {
                tbsPlayer.Army = m_army;
                tbsPlayer.Team = (m_team == 0xff) ? -1 : m_team;

                if (m_state == State.Confirm)
                {
                    tbsPlayer.State = TBSPlayer.PlayerState.CONFIRMED;
                }
                else if (m_state == State.TeamSelect)
                {
                    tbsPlayer.State = TBSPlayer.PlayerState.TEAMSELECT;
                }
                else if (m_state == State.Select)
                {
                    if ((tbsPlayer.State == TBSPlayer.PlayerState.CONFIRMED) ||
                        (tbsPlayer.State == TBSPlayer.PlayerState.TEAMSELECT))
                    {
                        tbsPlayer.State = TBSPlayer.PlayerState.JOINED;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Names a local player, by gamer and guest ID, that is to be removed.
    /// </summary>
    public class NetPkt_RemoveLocalPlayer : TBSNetPacket
    {
        public byte m_gamerID;
        public byte m_guestID;

        static NetPkt_RemoveLocalPlayer s_instance = new NetPkt_RemoveLocalPlayer();
        public static NetPkt_RemoveLocalPlayer Instance { get { return s_instance; } }

        private NetPkt_RemoveLocalPlayer() : base(TBSNetPacket.PacketType.JOINGAME_REMOVE_LOCAL_PLAYER) { }

        /// <summary>
        /// Returns null when the player or its net gamer is missing, so callers must check before
        /// sending.
        /// </summary>
        public static NetPkt_RemoveLocalPlayer CreatePacket(TBSPlayer player)
        {
            if ((player == null) || (player.NetGamer == null))
            {
                return null;
            }

            s_instance.m_gamerID = player.NetGamer.Id;

            if ((player.GuestIndex >= 0) && (player.GuestIndex < 4))
            {
                s_instance.m_guestID = (byte)player.GuestIndex;
            }
            else
            {
                s_instance.m_guestID = 0xff; // INVALID_CONTROLLERINDEX
            }

            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            m_gamerID = reader.ReadByte();
            m_guestID = reader.ReadByte();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(m_gamerID);
            writer.Write(m_guestID);
        }

        public override void Dispatch()
        {
        }
    }

    /// <summary>
    /// Places a skull for a unit on peers, carrying the unit's position and the skull's net ID.
    /// </summary>
    public class NetPkt_SkullCreate : TBSAsyncPacket
    {
        static NetPkt_SkullCreate s_instance = new NetPkt_SkullCreate();
        public static NetPkt_SkullCreate Instance { get { return s_instance; } }

        public Vector2 m_unitPos;
        public TBSAsyncPacket.NetObjDesignator m_skull;

        private NetPkt_SkullCreate() : base(TBSNetPacket.PacketType.SKULL_CREATE) { }

        /// <summary>
        /// The position is taken from the unit, not from the skull.
        /// </summary>
        public static NetPkt_SkullCreate CreatePacket(Unit u, Skull s)
        {
            s_instance.m_unit = new TBSAsyncPacket.NetObjDesignator(u);
            s_instance.m_unitPos = u.Position;
            s_instance.m_skull = new TBSAsyncPacket.NetObjDesignator(s);

            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // X then Y as floats, the same order Write uses, then the skull designator.
            m_unitPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            ReadDesignator(reader, ref m_skull);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(m_unitPos.X);
            writer.Write(m_unitPos.Y);
            WriteDesignator(writer, ref m_skull);
        }

        public override void Dispatch()
        {
            // The unit is looked up by the raw net ID inside the designator rather than through
            // FindObjByDesignator.
            Unit u = World.Instance.NetGameManager.FindNetGameObj(m_unit.m_netID) as Unit;
            if (u == null)
            {
                return;
            }

            // An existing skull for the unit is moved and given the sender's net ID instead of a
            // second one being created. Otherwise a new skull is created with that ID, and
            // UpdateNetID is called once the create returns, even when it returned null.
            Skull skull = Skull.Find(u);
            if (skull != null)
            {
                skull.Position = m_unitPos;
                skull.NetID = m_skull.m_netID;
            }
            else
            {
                skull = Skull.Create(u, m_skull.m_netID);
                if (skull != null)
                {
                    skull.Position = m_unitPos;
                }

                World.Instance.NetGameManager.UpdateNetID();
            }

            // Make client consistent with the host
            // On the host, skulls are destroyed as a result of a unit was defeated
            if (u.SkullConsumed || 
                ((u.GetOwner() != null) && u.GetOwner().IsDefeated() && !u.GetOwner().DeadUnits.Contains(u)))
            {
                Skull.Destroy(u);
            }
        }
    }

    /// <summary>
    /// Works like NetPkt_SkullCreate but uses raw net IDs and checks neither for an existing skull
    /// nor for a defeated owner.
    /// </summary>
    public class NetPkt_SkullState : TBSNetPacket
    {
        static NetPkt_SkullState s_instance = new NetPkt_SkullState();
        public static NetPkt_SkullState Instance { get { return s_instance; } }

        public int m_unitNetID;
        public Vector2 m_unitPos;
        public int m_skullNetID;

        private NetPkt_SkullState() : base(TBSNetPacket.PacketType.SKULL_STATE) { }

        public static NetPkt_SkullState CreatePacket(Unit u, Skull s)
        {
            s_instance.m_unitNetID = u.NetID;
            s_instance.m_unitPos = u.Position;
            s_instance.m_skullNetID = s.NetID;

            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Int32 unit ID, two floats, then Int32 skull ID, matching Write.
            m_unitNetID = reader.ReadInt32();
            m_unitPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            m_skullNetID = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(m_unitNetID);
            writer.Write(m_unitPos.X);
            writer.Write(m_unitPos.Y);
            writer.Write(m_skullNetID);
        }

        /// <summary>
        /// Always calls Skull.Create, and calls UpdateNetID even when no skull came back.
        /// </summary>
        public override void Dispatch()
        {
            Unit u = World.Instance.NetGameManager.FindNetGameObj(m_unitNetID) as Unit;
            if (u == null)
            {
                return;
            }

            Skull skull = Skull.Create(u, m_skullNetID);
            if (skull != null)
            {
                skull.Position = m_unitPos;
            }

            World.Instance.NetGameManager.UpdateNetID();
        }
    }

    /// <summary>
    /// Starts the chosen map or saved game on each machine, carrying the level settings and, for a
    /// saved game, the raw save bytes.
    /// </summary>
    public class NetPkt_StartMap : TBSNetPacket
    {
        public byte[] SaveData { get { return m_saveData; } }

        static NetPkt_StartMap s_instance = new NetPkt_StartMap();
        public static NetPkt_StartMap Instance { get { return s_instance; } }

        /// <summary>
        /// When set, the next CreatePacket_Join rebuilds the packet from the current level settings
        /// and then clears the flag.
        /// </summary>
        public bool IsNewHost { get; set; }

        private string m_levelName = "";
        private ScreenPlayLevel.GameType m_gameMode;
        private byte m_numArmies;
        private ScreenPlayLevel.RoundTime m_roundTime;
        private int m_startingRice;
        /// <summary>
        /// -1 means no save data; a positive value is the byte count of m_saveData that follows on
        /// the wire.
        /// </summary>
        private int m_saveDataSize;
        private byte[] m_saveData;

        private NetPkt_StartMap() : base(TBSNetPacket.PacketType.START_MAP) { }

        /// <summary>
        /// Captures the current static game settings and narrows the army count to a byte. With
        /// bFromSave and a ready save device, the save is loaded through LoadStream and its length
        /// recorded. In every other case the size stays -1, and a map load follows on receipt.
        /// </summary>
        public static NetPkt_StartMap CreatePacket_Initial(string levelName, int numArmies, bool bFromSave)
        {
            s_instance.m_levelName = levelName;
            s_instance.m_numArmies = (byte)numArmies;
            s_instance.m_gameMode = ScreenPlayLevel.Game;
            s_instance.m_roundTime = ScreenPlayLevel.TimeLimit;
            s_instance.m_startingRice = ScreenPlayLevel.StartingRice;
            s_instance.m_saveDataSize = -1;
            s_instance.m_saveData = null;

            if (bFromSave)
            {
                ISaveDevice saveDevice = TBSGameManager.GetSaveDevice();
                if ((saveDevice != null) && saveDevice.IsReady)
                {
                    saveDevice.Load(World.Instance.GameManager.SavePath, levelName, s_instance.LoadStream, null);
                    s_instance.m_saveDataSize = (s_instance.m_saveData != null) ? s_instance.m_saveData.Length : -1;
                }
            }

            return s_instance;
        }

        /// <summary>
        /// Reuses the last filled packet for later joiners and rebuilds it only when IsNewHost is
        /// set.
        /// </summary>
        public static NetPkt_StartMap CreatePacket_Join()
        {
            if (s_instance.IsNewHost)
            {
                CreatePacket_Initial(ScreenPlayLevel.MapFileName, ScreenPlayLevel.NumArmies, ScreenPlayLevel.IsSaveGame);
                s_instance.IsNewHost = false;
            }

            return s_instance;
        }

        /// <summary>
        /// Callback for the save device: copies the whole stream into a buffer sized to the
        /// stream's length.
        /// </summary>
        private void LoadStream(Stream str, object userData)
        {
            try
            {
                BinaryReader reader = new BinaryReader(str);
                m_saveData = new byte[str.Length];
                reader.Read(m_saveData, 0, (int)str.Length);
            }
            catch
            {
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // ReadString expects the length-prefixed form produced by BinaryWriter.Write(string).
            m_levelName = reader.ReadString();
            m_gameMode = (ScreenPlayLevel.GameType)reader.ReadByte();
            m_numArmies = reader.ReadByte();
            m_roundTime = (ScreenPlayLevel.RoundTime)reader.ReadByte();
            m_startingRice = reader.ReadInt32();
            m_saveDataSize = reader.ReadInt32();
            m_saveData = null;
            try
            {
                // Save data is only read in a net game and only for 1 to 200000 bytes; larger data
                // in a net game is skipped and the size reset to -1, and outside a net game the
                // bytes stay unread in the stream while m_saveDataSize keeps the sent value.
                if (World.Instance.IsNetGame &&
                    (m_saveDataSize > 0) && 
                    (m_saveDataSize <= 200000))
                {
                    m_saveData = new byte[m_saveDataSize];
                    reader.Read(m_saveData, 0, m_saveDataSize);
                }
                else if (World.Instance.IsNetGame && (m_saveDataSize > 0))
                {
                    // Reads and discards the oversized payload in 4096-byte chunks so the stream
                    // ends up past it; a read of zero bytes ends the loop early. Example: 500000
                    // bytes take 122 full chunks plus one of 288.
                    byte[] skip = new byte[4096];
                    int remaining = m_saveDataSize;
                    while (remaining > 0)
                    {
                        int n = reader.Read(skip, 0, Math.Min(remaining, skip.Length));
                        if (n <= 0)
                        {
                            break;
                        }
                        remaining -= n;
                    }
                    m_saveDataSize = -1;
                }
            }
            catch
            {
                // Any read failure leaves the packet with no save data.
                m_saveDataSize = -1;
                m_saveData = null;
            }
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // Enums and the army count go out as single bytes. The save bytes are written raw
            // after their size, which is the only length they carry.
            writer.Write(m_levelName);
            writer.Write((byte)m_gameMode);
            writer.Write(m_numArmies);
            writer.Write((byte)m_roundTime);
            writer.Write(m_startingRice);
            writer.Write(m_saveDataSize);
            if (m_saveDataSize > 0)
            {
                writer.Write(m_saveData);
            }
        }

        public override void Dispatch()
        {
            if (World.Instance.GameManager.GetCurrentScreen() is ScreenPlayLevel)
            {
                return; // This packet has already been dispatched, or the level has been started because it's not net game
            }

            // Every listed player in JOINED or TEAMSELECT becomes CONFIRMED before the list is
            // sorted; other states and null entries are skipped.
            for (int i = 0; i < TBSPlayerList.Instance.Players.Count; i++)
            {
                TBSPlayer tp = TBSPlayerList.Instance.Players[i];
                if (tp != null)
                {
                    if ((tp.State == TBSPlayer.PlayerState.JOINED) ||
                        (tp.State == TBSPlayer.PlayerState.TEAMSELECT))
                    {
                        tp.State = TBSPlayer.PlayerState.CONFIRMED;
                    }
                }
            }
            TBSPlayerList.Instance.Sort();

            // The received settings are written to the static level settings, and the armies are
            // fixed up, before either load call is made.
            ScreenPlayLevel.NumArmies = m_numArmies;
            ScreenPlayLevel.Game = m_gameMode;
            ScreenPlayLevel.TimeLimit = m_roundTime;
            ScreenPlayLevel.StartingRice = m_startingRice;
            ScreenArmySelect.FixUpArmies();

            // A positive size loads a saved game; outside a net game the flag is also positive
            // when the bytes were not read in Read.
            if (m_saveDataSize > 0)
            {
                TBSGameManager.LoadGame(m_levelName, false);
            }
            else
            {
                TBSGameManager.LoadMap(m_levelName);
            }
        }
    }
}
