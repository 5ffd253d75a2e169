using System.IO;
using System.Linq;
using AngelXNA.Net;

namespace TBS
{
	// Base netgame packet class
	public class TBSNetPacket : NetGamePacket
	{
		private static TBSNetPacket s_instance = new TBSNetPacket(); // used for reading packets
		public enum DataType
		{
			Net,	// this flavor is the default netgame packet, accessed by threads
			Async,	// 'local' game flavor of netgames - they are a quick hack, and they are NOT SAFE!
		};

		/// <summary>
		/// Values are implicit and sequential from 0, so inserting or reordering entries changes
		/// the byte sent for every later type.
		/// </summary>
		public enum PacketType
		{
			JOINGAME_INIT = 0,
			JOINGAME_PLAYER_SELECT,
			JOINGAME_ADD_LOCAL_PLAYER,
			JOINGAME_REMOVE_LOCAL_PLAYER,
			JOINGAME_INPROGRESS,
			START_MAP,
			START_PLAYER_LOADED,
			START_ALL_READY,
			UNIT_FALL,
			UNIT_MOVE,
			UNIT_SELECT,
			UNIT_ACTION,
			UNIT_ACTION_ATTACK,
			UNIT_SPAWN,
			UNIT_THORNDAMAGE,
			BLDG_OCCUPIED,
			ITEM_STATE,
			UNIT_STATE,
			BLDG_STATE,
			SKULL_STATE,
			SKULL_CREATE,
			ORDER_ISSUE,
			END_TURN,
			WEATHER_RAIN,
			ALLIANCE_OFFER,
			ALLIANCE_REJECT,
			ALLIANCE_ACCEPT,
			ALLIANCE_BREAK,
			GAME_MODE,
			BLOCK_VOICE,
			UNIT_ACTION_STOP,
			CHAT_MSG,
			JOINGAME_BKDGMATCHSETUP,
		};
		private PacketType m_pktType;

		// this determines how the game parses packets
		public DataType Data = DataType.Net;


		// readonly property
		public PacketType PktType
		{
			get { return m_pktType; }
		}


		/// <summary>
		/// Backs the shared base singleton, whose type is 0 (JOINGAME_INIT) until CreatePacket sets
		/// it.
		/// </summary>
		private TBSNetPacket() : base()
		{
		}
		protected TBSNetPacket(PacketType type)
		{
			m_pktType = type;
		}
		/// <summary>
		/// Copies the type and Data so a copy can outlive the next read into the singleton.
		/// </summary>
		protected TBSNetPacket(TBSNetPacket source)
		{
			m_pktType = source.m_pktType;
			Data = source.Data;
		}


		// override these to handle the packet data post-parsing
		// NOTE: dispatching async for netplay would be a disaster!
		public virtual void Dispatch()
		{
		}

		// override these to stream data to and from the packet
		public override void Read(BinaryReader reader)
		{
		}
		public override void Write(BinaryWriter writer)
		{
			// The type goes out as a single byte, so enum values must stay below 256. Each value's
			// position in PacketType is its wire id, so both ends must share the same enum order.
			writer.Write((byte)m_pktType);
		}


		// singleton - not thread safe, packets are usually read and dispatched from a non-mono thread
		public static TBSNetPacket Instance
		{
			get { return s_instance; }
		}

		// singleton - not thread safe
		public static TBSNetPacket CreatePacket(PacketType type)
		{
			// the write and dispatch methods will handle the packet appropriately
			s_instance.m_pktType = type;
			return s_instance;
		}

		/// <summary>
		/// Returns a shared per-type instance, so the next read of the same type overwrites it.
		/// Dispatch it before reading again, or copy it with the copy constructor. Returns null for
		/// a type with no case below, e.g. JOINGAME_BKDGMATCHSETUP; by then only the type byte has
		/// been consumed.
		/// </summary>
		public static TBSNetPacket ReadNet(BinaryReader reader)
		{
			PacketType type = (PacketType)reader.ReadByte();
			TBSNetPacket pkt = GetPacketInstance(type);
			if (pkt != null)
			{
				// Data is set before Read because designator packets choose their encoding from
				// it.
				pkt.Data = DataType.Net;
				pkt.Read(reader);
			}
			return pkt;
		}
		public static TBSNetPacket ReadAsync(BinaryReader reader)
		{
			PacketType type = (PacketType)reader.ReadByte();
			TBSNetPacket pkt = GetPacketInstance(type);
			if (pkt != null)
			{
				pkt.Data = DataType.Async;
				pkt.Read(reader);
			}
			return pkt;
		}

		/// <summary>
		/// Every mapped type gives back the one static instance of its class; none allocate.
		/// START_PLAYER_LOADED and START_ALL_READY have no payload and reuse the base singleton
		/// with its type set.
		/// </summary>
		private static TBSNetPacket GetPacketInstance(PacketType type)
		{
			TBSNetPacket pkt = null;
			switch (type)
			{
				// join game packets
				case PacketType.JOINGAME_INIT:				pkt = NetPkt_JoinGameInit.Instance;			break;
				case PacketType.JOINGAME_PLAYER_SELECT:		pkt = NetPkt_PlayerSelect.Instance;			break;
				case PacketType.JOINGAME_ADD_LOCAL_PLAYER:	pkt = NetPkt_AddLocalPlayer.Instance;		break;
				case PacketType.JOINGAME_REMOVE_LOCAL_PLAYER:pkt = NetPkt_RemoveLocalPlayer.Instance;	break;
				case PacketType.JOINGAME_INPROGRESS:		pkt = NetPkt_JoinInProgress.Instance;		break;

				// start game packets
				case PacketType.START_PLAYER_LOADED:		pkt = CreatePacket(PacketType.START_PLAYER_LOADED);		break;
				case PacketType.START_ALL_READY:			pkt = CreatePacket(PacketType.START_ALL_READY);			break;
				case PacketType.START_MAP:					pkt = NetPkt_StartMap.Instance;			break;

				// movement / action
				case PacketType.UNIT_FALL:					pkt = NetPkt_UnitFall.Instance;			break;
				case PacketType.UNIT_MOVE:					pkt = NetPkt_UnitMove.Instance;			break;

				case PacketType.UNIT_ACTION:				pkt = NetPkt_UnitAction.Instance;		break;
				case PacketType.UNIT_ACTION_ATTACK:			pkt = NetPkt_UnitAction_Attack.Instance;break;
				case PacketType.UNIT_SPAWN:					pkt = NetPkt_UnitSpawn.Instance;		break;
				case PacketType.UNIT_THORNDAMAGE:			pkt = NetPkt_UnitThornDmg.Instance;		break;
				case PacketType.BLDG_OCCUPIED:				pkt = NetPkt_BuildingOccupied.Instance;	break;

				case PacketType.ITEM_STATE:					pkt = NetPkt_ItemState.Instance;	break;
				case PacketType.UNIT_STATE:					pkt = NetPkt_UnitState.Instance;	break;
				case PacketType.SKULL_STATE:				pkt = NetPkt_SkullState.Instance;	break;
				case PacketType.BLDG_STATE:					pkt = NetPkt_BuildingState.Instance; break;
				case PacketType.SKULL_CREATE:				pkt = NetPkt_SkullCreate.Instance;	break;

				case PacketType.UNIT_SELECT:				pkt = NetPkt_UnitSelect.Instance;	break;
				case PacketType.UNIT_ACTION_STOP:			pkt = NetPkt_UnitActionStop.Instance; break;


				case PacketType.ORDER_ISSUE:				pkt = NetPkt_OrderIssue.Instance;		break;
				case PacketType.END_TURN:					pkt = NetPkt_EndTurn.Instance;	break;

				case PacketType.WEATHER_RAIN:				pkt = NetPkt_WeatherRain.Instance;		break;

				case PacketType.ALLIANCE_OFFER:				pkt = NetPkt_AllianceOffer.Instance;	break;
				case PacketType.ALLIANCE_REJECT:			pkt = NetPkt_AllianceReject.Instance;	break;
				case PacketType.ALLIANCE_ACCEPT:			pkt = NetPkt_AllianceAccept.Instance;	break;
				case PacketType.ALLIANCE_BREAK:				pkt = NetPkt_AllianceBreak.Instance;	break;

				case PacketType.GAME_MODE:					pkt = NetPkt_GameMode.Instance;		break;

				case PacketType.BLOCK_VOICE:				pkt = NetPkt_BlockVoice.Instance;		break;
				case PacketType.CHAT_MSG:					pkt = NetPkt_ChatMsg.Instance;			break;
			}
			return pkt;
		}


		// finds a unit in the current map with matching net-ID
		protected Unit FindUnit(int netID)
		{
			if (AngelXNA.Level.Map.Instance.CurrentPage == null)
				return null;

			// Linear scan by net id; the first match wins. The cast throws if the current page is
			// not a TerritoryMap.
			for (int n = 0; n < ((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).AllUnits.Count; n++)
			{
				Unit unit = ((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).AllUnits[n];
				if (unit != null && unit.NetID == netID)
					return unit;
			}
			return null;
		}
	}


	// the local or guest players joined
	public class NetPkt_AddLocalPlayer : TBSNetPacket
	{
		public const byte INVALID_CONTROLLERINDEX = 255;
		public const byte INVALID_TEAM = 255;

		// must match TBSPlayer or will crash on non-windows
		public byte m_gamerID;
		public byte m_guestID;
		public bool m_bHotseat;
		public byte m_controller;
		public byte m_army;
		public byte m_team;
		public TBSPlayer.PlayerState m_state;


		// singleton
		private static NetPkt_AddLocalPlayer s_instance = new NetPkt_AddLocalPlayer();
		public static NetPkt_AddLocalPlayer Instance
		{
			get { return s_instance; }
		}

		private NetPkt_AddLocalPlayer()
			: base(PacketType.JOINGAME_ADD_LOCAL_PLAYER)
		{
		}
		public static NetPkt_AddLocalPlayer CreatePacket(byte gamerId, byte guestId, bool bIsHotseat, int controllerIndex, int army, int team, TBSPlayer.PlayerState state)
		{
			s_instance.m_gamerID = gamerId;
			s_instance.m_guestID = guestId;
			s_instance.m_bHotseat = bIsHotseat;

			// Only controller indices 0 to 3 are sent; anything else becomes
			// INVALID_CONTROLLERINDEX.
			byte controller = INVALID_CONTROLLERINDEX;
			if (controllerIndex >= 0 && controllerIndex < 4)
				controller = (byte)controllerIndex;
			s_instance.m_controller = controller;

			// dirty flag
			s_instance.m_army = (byte)army;

			// also a dirty flag
			if ((team == 0 || team == 1))
				s_instance.m_team = (byte)team;
			else
				s_instance.m_team = INVALID_TEAM;

			s_instance.m_state = state;

			return s_instance;
		}
		public static NetPkt_AddLocalPlayer CreatePacket(byte gamerId, byte guestId, bool bIsHotseat, int controllerIndex)
		{
			// Defaults: army 0, team -1 (sent as INVALID_TEAM), state JOINED.
			return CreatePacket(gamerId, guestId, bIsHotseat, controllerIndex, 0, -1, TBSPlayer.PlayerState.JOINED);
		}
		public static NetPkt_AddLocalPlayer CreatePacket(TBSPlayer player)
		{
			byte guestId = INVALID_CONTROLLERINDEX;
			if (player.GuestIndex >= 0 && player.GuestIndex < 4)
				guestId = (byte)player.GuestIndex;

			return CreatePacket(player.NetGamer.Id, guestId, player.IsHotseat, player.ControllerIndex, player.Army, player.Team, player.State);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			// Field order here must match Write exactly; the stream has no tags or lengths.
			m_gamerID = reader.ReadByte();
			m_guestID = reader.ReadByte();
			m_bHotseat = reader.ReadBoolean();
			m_controller = reader.ReadByte();
			m_army = reader.ReadByte();
			m_team = reader.ReadByte();
			m_state = (TBSPlayer.PlayerState)reader.ReadByte();
		}
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			writer.Write(m_gamerID);
			writer.Write(m_guestID);
			writer.Write(m_bHotseat);
			writer.Write(m_controller);
			writer.Write(m_army);
			writer.Write(m_team);
			writer.Write((byte)m_state);
		}

		// add the guest and remote players
		public override void Dispatch()
		{
			int numArmies = ScreenPlayLevel.NumArmies;
			// A full roster silently drops the packet, before any guest is created.
			if (TBSPlayerList.Instance.GetNumPlayersConnected() >= numArmies)
			{
				// technically not an error - it's probably from the netgame notices (create netgamer, create player, create warlord)
				return;
			}

			// guestid should be less than 4, or this is ignored
			if (m_guestID < 0 || m_guestID >= 4)
				return;

			// get the master (non-guest) player corresponding to this guy's net id
			TBSPlayer masterPlayer = TBSPlayerList.Instance.GetPlayerByNetID(m_gamerID);
			if (masterPlayer == null)
				return;

			// set the controller - replace others with this index if already exists
			int controllerIndex = -1;
			// INVALID_CONTROLLERINDEX (255) maps back to -1, meaning no controller.
			if (m_controller >= 0 && m_controller < 4)
				controllerIndex = m_controller;

			// add guest players until this one gets added
			int guestCount = m_guestID - masterPlayer.GuestPlayers.Count;
			for (int n = 0; n < guestCount; n++)
				masterPlayer.CreateGuestPlayer(controllerIndex, true);

			TBSPlayer player = TBSPlayerList.Instance.GetPlayerByNetID(m_gamerID, m_guestID);
			if (player != null)
			{
				// guest exists, update him (even though the new controller is likely the same)
				player.ControllerIndex = controllerIndex;
				TBSPlayerList.Instance.AddPlayer(player);				// this signals the adding of a local player
			}

			// this is a new assignment
			else if (controllerIndex == masterPlayer.ControllerIndex || m_bHotseat)	// either from master controller, or guest but is a hotseat player.
				player = masterPlayer.CreateHotseatPlayer();
			else
				player = masterPlayer.CreateGuestPlayer(controllerIndex, false);

			if (player != null)
			{
				// may be a rejoin - set state to joined
				player.State = m_state;
				player.Army = m_army;
				// INVALID_TEAM keeps the player's existing team.
				if (m_team == 0 || m_team == 1)
					player.Team = m_team;
			}

			// update PlayLevel if exists
			var level = AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
			if (level != null && player != null)
			{
				player.State = TBSPlayer.PlayerState.PLAYING;
				level.ConvertUnitOwnerToPlayer(player);
			}

			// update army game if exists
			var armyGame = AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() as ScreenArmySelect;
			if (armyGame != null)
			{
				armyGame.UpdatePlayerLabels();
			}
		}
	}


	// sent when a unit makes an alliance
	public class NetPkt_AllianceAccept : TBSNetPacket
	{
		// enum for state of the attack order
		public enum State : byte { Select, Confirm, Fail }
		
		// must exactly match TBSPlayer's definitions
		public byte m_fromGamerID;
		public byte m_fromGuestID;
		public byte m_toGamerID;
		public byte m_toGuestID;


		public int m_tributeRice;

		// singleton
		private static NetPkt_AllianceAccept s_instance = new NetPkt_AllianceAccept();
		public static NetPkt_AllianceAccept Instance
		{
			get { return s_instance; }
		}

		private NetPkt_AllianceAccept()
			: base(PacketType.ALLIANCE_ACCEPT)
		{
		}

		// input must be normalized
		public static NetPkt_AllianceAccept CreatePacket(TBSPlayer player, TBSPlayer target, int tributeRice)
		{
			// Async games identify sides by map placement with guest 0 instead of a net gamer. 255
			// marks a side with no UnitOwner, and the byte cast keeps only the low 8 bits of the
			// placement.
			if (ScreenPlayLevel.IsAsyncGame)
			{
				s_instance.m_fromGamerID = (byte)(player.UnitOwner != null ? player.UnitOwner.MapPlacement : 255);
				s_instance.m_fromGuestID = 0;
				s_instance.m_toGamerID = (byte)(target.UnitOwner != null ? target.UnitOwner.MapPlacement : 255);
				s_instance.m_toGuestID = 0;
			}
			else
			{
				s_instance.m_fromGamerID = player.NetGamer.Id;
				// Guest indices outside 0 to 3 are sent as 255.
				if (player.GuestIndex >= 0 && player.GuestIndex < 4)
					s_instance.m_fromGuestID = (byte)player.GuestIndex;
				else
					s_instance.m_fromGuestID = 255;

				s_instance.m_toGamerID = target.NetGamer.Id;
				if (target.GuestIndex >= 0 && target.GuestIndex < 4)
					s_instance.m_toGuestID = (byte)target.GuestIndex;
				else
					s_instance.m_toGuestID = 255;
			}
			s_instance.m_tributeRice = tributeRice;
			return s_instance;
		}


		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			m_fromGamerID = reader.ReadByte();
			m_fromGuestID = reader.ReadByte();
			m_toGamerID = reader.ReadByte();
			m_toGuestID = reader.ReadByte();
			// Tribute is a 4-byte signed int, written after the four id bytes.
			m_tributeRice = reader.ReadInt32();
		}
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			writer.Write(m_fromGamerID);
			writer.Write(m_fromGuestID);
			writer.Write(m_toGamerID);
			writer.Write(m_toGuestID);
			writer.Write(m_tributeRice);
		}

		// update the rest of the game.
		// NOTE: data prevalidated before packet is sent
		public override void Dispatch()
		{
			TBSPlayer player = TBSPlayerList.Instance.GetPlayerByNetID(m_fromGamerID, m_fromGuestID);
			TBSPlayer target = TBSPlayerList.Instance.GetPlayerByNetID(m_toGamerID, m_toGuestID);
			// A packet that names an unknown player, or a player without a UnitOwner, is ignored.
			if (player != null && target != null && player.UnitOwner != null && target.UnitOwner != null)
			{
				// final sanity check - should never happen
				if (player.UnitOwner is UnitOwner_Player)
				{
					UnitOwner_Player owner = (UnitOwner_Player)player.UnitOwner;
					owner.OfferedAllianceThisTurn = false;
				}

				// NOTE: need event hook if we want to refresh claimed screen while accept screen is up
				target.UnitOwner.AddDynamicAlly(player.UnitOwner);
				player.UnitOwner.AddDynamicAlly(target.UnitOwner);
				
				// send tribute from offerer to accepter
				if (m_tributeRice > 0)
				{
					target.UnitOwner.Rice += m_tributeRice;
					player.UnitOwner.Rice -= m_tributeRice;
				}
				
				// show ui-notice to indicate result
				AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog(DialogAllianceMsg.Create(player.UnitOwner, target.UnitOwner, DialogAllianceMsg.Message.Accepted));
			}
		}
	}


	// sent when a unit breaks an alliance with another unit (or deletes a unit that has alliances)
	public class NetPkt_AllianceBreak : TBSNetPacket
	{
		// enum for state of the attack order
		public enum State : byte { Select, Confirm, Fail }

		// must exactly match TBSPlayer's definitions
		public byte m_fromGamerID;
		public byte m_fromGuestID;
		public byte m_toGamerID;
		public byte m_toGuestID;
		
		// singleton
		private static NetPkt_AllianceBreak s_instance = new NetPkt_AllianceBreak();
		public static NetPkt_AllianceBreak Instance
		{
			get { return s_instance; }
		}

		private NetPkt_AllianceBreak()
			: base(PacketType.ALLIANCE_BREAK)
		{
		}

		// input must be normalized
		public static NetPkt_AllianceBreak CreatePacket(TBSPlayer player, TBSPlayer target)
		{
			if (ScreenPlayLevel.IsAsyncGame)
			{
				s_instance.m_fromGamerID = (byte)(player.UnitOwner != null ? player.UnitOwner.MapPlacement : 255);
				s_instance.m_fromGuestID = 0;
				s_instance.m_toGamerID = (byte)(target.UnitOwner != null ? target.UnitOwner.MapPlacement : 255);
				s_instance.m_toGuestID = 0;
			}
			else
			{
				s_instance.m_fromGamerID = player.NetGamer.Id;
				if (player.GuestIndex >= 0 && player.GuestIndex < 4)
					s_instance.m_fromGuestID = (byte)player.GuestIndex;
				else
					s_instance.m_fromGuestID = 255;

				s_instance.m_toGamerID = target.NetGamer.Id;
				if (target.GuestIndex >= 0 && target.GuestIndex < 4)
					s_instance.m_toGuestID = (byte)target.GuestIndex;
				else
					s_instance.m_toGuestID = 255;
			}

			return s_instance;
		}


		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			m_fromGamerID = reader.ReadByte();
			m_fromGuestID = reader.ReadByte();
			m_toGamerID = reader.ReadByte();
			m_toGuestID = reader.ReadByte();
		}
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			writer.Write(m_fromGamerID);
			writer.Write(m_fromGuestID);
			writer.Write(m_toGamerID);
			writer.Write(m_toGuestID);
		}

		// update the rest of the game.
		// NOTE: data prevalidated before packet is sent
		public override void Dispatch()
		{
			TBSPlayer player = TBSPlayerList.Instance.GetPlayerByNetID(m_fromGamerID, m_fromGuestID);
			TBSPlayer target = TBSPlayerList.Instance.GetPlayerByNetID(m_toGamerID, m_toGuestID);
			if (player != null && target != null && player.UnitOwner != null && target.UnitOwner != null)
			{
				// final sanity check - should never happen
				if (player.UnitOwner is UnitOwner_Player)
				{
					UnitOwner_Player owner = (UnitOwner_Player)player.UnitOwner;
					owner.OfferedAllianceThisTurn = false;
				}
				if (target.UnitOwner is UnitOwner_Player)
				{
					UnitOwner_Player owner = (UnitOwner_Player)target.UnitOwner;
					owner.OfferedAllianceThisTurn = false;
				}
				
				// NOTE: need event hook if we want to refresh claimed screen while accept screen is up
				target.UnitOwner.RemoveDynamicAlly(player.UnitOwner);
				player.UnitOwner.RemoveDynamicAlly(target.UnitOwner);

				// show ui-notice to indicate result
				AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog(DialogAllianceMsg.Create(player.UnitOwner, target.UnitOwner, DialogAllianceMsg.Message.Broken));
			}
		}
	}


	// sent when a unit offers an alliance
	public class NetPkt_AllianceOffer : TBSNetPacket
	{
		// must exactly match TBSPlayer's definitions
		public byte m_fromGamerID;
		public byte m_fromGuestID;
		public byte m_toGamerID;
		public byte m_toGuestID;

		public int m_tributeRice;

		// singleton
		private static NetPkt_AllianceOffer s_instance = new NetPkt_AllianceOffer();
		public static NetPkt_AllianceOffer Instance
		{
			get { return s_instance; }
		}

		private NetPkt_AllianceOffer()
			: base(PacketType.ALLIANCE_OFFER)
		{
		}

		// input must be normalized
		public static NetPkt_AllianceOffer CreatePacket(TBSPlayer player, TBSPlayer target, int tributeRice)
		{
			if (ScreenPlayLevel.IsAsyncGame)
			{
				s_instance.m_fromGamerID = (byte)(player.UnitOwner != null ? player.UnitOwner.MapPlacement : 255);
				s_instance.m_fromGuestID = 0;
				s_instance.m_toGamerID = (byte)(target.UnitOwner != null ? target.UnitOwner.MapPlacement : 255);
				s_instance.m_toGuestID = 0;
			}
			else
			{
				s_instance.m_fromGamerID = player.NetGamer.Id;
				if (player.GuestIndex >= 0 && player.GuestIndex < 4)
					s_instance.m_fromGuestID = (byte)player.GuestIndex;
				else
					s_instance.m_fromGuestID = 255;

				s_instance.m_toGamerID = target.NetGamer.Id;
				if (target.GuestIndex >= 0 && target.GuestIndex < 4)
					s_instance.m_toGuestID = (byte)target.GuestIndex;
				else
					s_instance.m_toGuestID = 255;
			}
			s_instance.m_tributeRice = tributeRice;
			return s_instance;
		}


		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			m_fromGamerID = reader.ReadByte();
			m_fromGuestID = reader.ReadByte();
			m_toGamerID = reader.ReadByte();
			m_toGuestID = reader.ReadByte();
			m_tributeRice = reader.ReadInt32();
		}
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			writer.Write(m_fromGamerID);
			writer.Write(m_fromGuestID);
			writer.Write(m_toGamerID);
			writer.Write(m_toGuestID);
			writer.Write(m_tributeRice);
		}

		// update local warlord with the pending order
		public override void Dispatch()
		{
			TBSPlayer player = TBSPlayerList.Instance.GetPlayerByNetID(m_fromGamerID, m_fromGuestID);
			TBSPlayer target = TBSPlayerList.Instance.GetPlayerByNetID(m_toGamerID, m_toGuestID);
			if (player != null && target != null && player.UnitOwner != null && target.UnitOwner != null)
			{
				// don't allow recursion - in 3 player game, the offered player alliance offer screen could pop twice
				if (m_tributeRice >= 0 && target.NetGamer.IsLocal && !AngelXNA.Infrastructure.World.Instance.GameManager.HasDialog(typeof(DialogAllianceAccept)))
				{
					// show views first, in case the 'target' is a battled unit, or similar
					AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog(DialogAllianceAccept.Create(player.UnitOwner, target.UnitOwner, m_tributeRice));
				}
			}
		}
	}


	// sent when a unit rejects an alliance
	public class NetPkt_AllianceReject : TBSNetPacket
	{
		// must exactly match TBSPlayer's definitions
		public byte m_fromGamerID;
		public byte m_fromGuestID;
		public byte m_toGamerID;
		public byte m_toGuestID;
		
		// singleton
		private static NetPkt_AllianceReject s_instance = new NetPkt_AllianceReject();
		public static NetPkt_AllianceReject Instance
		{
			get { return s_instance; }
		}

		private NetPkt_AllianceReject()
			: base(PacketType.ALLIANCE_REJECT)
		{
		}

		// input must be normalized
		public static NetPkt_AllianceReject CreatePacket(TBSPlayer player, TBSPlayer target)
		{
			if (ScreenPlayLevel.IsAsyncGame)
			{
				s_instance.m_fromGamerID = (byte)(player.UnitOwner != null ? player.UnitOwner.MapPlacement : 255);
				s_instance.m_fromGuestID = 0;
				s_instance.m_toGamerID = (byte)(target.UnitOwner != null ? target.UnitOwner.MapPlacement : 255);
				s_instance.m_toGuestID = 0;
			}
			else
			{
				s_instance.m_fromGamerID = player.NetGamer.Id;
				if (player.GuestIndex >= 0 && player.GuestIndex < 4)
					s_instance.m_fromGuestID = (byte)player.GuestIndex;
				else
					s_instance.m_fromGuestID = 255;

				s_instance.m_toGamerID = target.NetGamer.Id;
				if (target.GuestIndex >= 0 && target.GuestIndex < 4)
					s_instance.m_toGuestID = (byte)target.GuestIndex;
				else
					s_instance.m_toGuestID = 255;
			}

			return s_instance;
		}


		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			m_fromGamerID = reader.ReadByte();
			m_fromGuestID = reader.ReadByte();
			m_toGamerID = reader.ReadByte();
			m_toGuestID = reader.ReadByte();
		}
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			writer.Write(m_fromGamerID);
			writer.Write(m_fromGuestID);
			writer.Write(m_toGamerID);
			writer.Write(m_toGuestID);
		}

		// update the rest of the game.
		// NOTE: data prevalidated before packet is sent
		public override void Dispatch()
		{
			TBSPlayer player = TBSPlayerList.Instance.GetPlayerByNetID(m_fromGamerID, m_fromGuestID);
			TBSPlayer target = TBSPlayerList.Instance.GetPlayerByNetID(m_toGamerID, m_toGuestID);
			if (player != null && target != null && player.UnitOwner != null && target.UnitOwner != null)
			{
				// final sanity check - should never happen
				if (player.UnitOwner is UnitOwner_Player)
				{
					UnitOwner_Player owner = (UnitOwner_Player)player.UnitOwner;
					owner.OfferedAllianceThisTurn = false;
				}

				// show ui-notice to indicate result
				AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog(DialogAllianceMsg.Create(target.UnitOwner, player.UnitOwner, DialogAllianceMsg.Message.Rejected));
			}
		}
	}


	// sent when a warlord declines voice or sends a request not to be assailed by a sender
	public class NetPkt_BlockVoice : TBSNetPacket
	{
		public byte m_blockerID;
		public byte m_blockedID;
		public bool m_bBlock;

		// singleton
		private static NetPkt_BlockVoice s_instance = new NetPkt_BlockVoice();
		public static NetPkt_BlockVoice Instance
		{
			get { return s_instance; }
		}

		private NetPkt_BlockVoice()
			: base(PacketType.BLOCK_VOICE)
		{
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			m_blockerID = reader.ReadByte();
			m_blockedID = reader.ReadByte();
			m_bBlock = reader.ReadBoolean();
		}
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			writer.Write(m_blockerID);
			writer.Write(m_blockedID);
			writer.Write(m_bBlock);
		}

		public override void Dispatch()
		{
		}
	}


	// text-chat message packet
	public class NetPkt_ChatMsg : TBSNetPacket
	{
		public string m_playerName;
		public string m_msg;

		// singleton
		private static NetPkt_ChatMsg s_instance = new NetPkt_ChatMsg();
		public static NetPkt_ChatMsg Instance
		{
			get { return s_instance; }
		}

		private NetPkt_ChatMsg()
			: base(PacketType.CHAT_MSG)
		{
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			// Strings are length-prefixed by BinaryReader/BinaryWriter. Write throws if either
			// field is null, so set both before sending.
			m_playerName = reader.ReadString();
			m_msg = reader.ReadString();
		}
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.Write(m_playerName);
			writer.Write(m_msg);
		}

		public override void Dispatch()
		{
		}
	}


	// base class for allowing hotseat mode to skip the id system and use name strings instead
	public abstract class TBSAsyncPacket : TBSNetPacket
	{
		public NetObjDesignator m_unit;

		protected TBSAsyncPacket(PacketType pktType)
			: base(pktType)
		{
		}
		/// <summary>
		/// Copies the designator value, since NetObjDesignator is a struct.
		/// </summary>
		protected TBSAsyncPacket(TBSAsyncPacket source)
			: base(source)
		{
			m_unit = source.m_unit;
		}


		// convenience methods
		public void ReadDesignator(BinaryReader reader, ref NetObjDesignator designator)
		{
			// Async designators are a length-prefixed string and Net designators a 4-byte int. If
			// Data holds neither value, nothing is read.
			if (Data == DataType.Async)
			{
				designator.m_name = reader.ReadString();
			}
			else if (Data == DataType.Net)
			{
				designator.m_netID = reader.ReadInt32();
			}
		}
		// convenience methods
		public void WriteDesignator(BinaryWriter writer, ref NetObjDesignator designator)
		{
			if (Data == DataType.Async)
			{
				// BinaryWriter.Write(string) throws on null, so a missing name goes out as "".
				// FindObjByDesignator treats that as no object.
				if (designator.m_name == null)
					writer.Write("");
				else
					writer.Write(designator.m_name);
			}
			else if (Data == DataType.Net)
			{
				writer.Write(designator.m_netID);
			}
		}

		/// <summary>
		/// Data must be settled before base.Read and ReadDesignator, because the designator's
		/// encoding depends on it. In a netgame this forces the id encoding even if the packet came
		/// in through ReadAsync.
		/// </summary>
		public override void Read(BinaryReader reader)
		{
			if (AngelXNA.Infrastructure.World.Instance.IsNetGame)
				Data = DataType.Net;

			base.Read(reader);

			ReadDesignator(reader, ref m_unit);
		}
		/// <summary>
		/// Forced the same way as Read, so a netgame always writes the 4-byte net id. The reader
		/// must make the same choice or the stream falls out of step.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			if (AngelXNA.Infrastructure.World.Instance.IsNetGame)
				Data = DataType.Net;

			base.Write(writer);

			WriteDesignator(writer, ref m_unit);
		}


		public AngelXNA.Actors.Actor FindObjByDesignator(ref NetObjDesignator designator)
		{
			// An empty name resolves to null rather than a lookup. Net ids are looked up through
			// the NetGameManager, and any object that is not an Actor comes back as null.
			if (Data == DataType.Async)
			{
				if (!string.IsNullOrEmpty(designator.m_name))
					return AngelXNA.Actors.Actor.GetNamed(designator.m_name);
			}
			else if (Data == DataType.Net)
			{
				return AngelXNA.Infrastructure.World.Instance.NetGameManager.FindNetGameObj(designator.m_netID) as AngelXNA.Actors.Actor;
			}
			return null;
		}
		public static AngelXNA.Actors.Actor FindAsyncObjByDesignator(NetObjDesignator designator)
		{
			if (!string.IsNullOrEmpty(designator.m_name))
				return AngelXNA.Actors.Actor.GetNamed(designator.m_name);
			return null;
		}


		// NOTE: this works for netids, named netgameobjects, but probably not for generic actor named objects
		public struct NetObjDesignator
		{
			internal string m_name;
			internal int m_netID;

			/// <summary>
			/// Only Actors carry both a name and a net id. Any other object gets a null name and
			/// net id -1.
			/// </summary>
			public NetObjDesignator(AngelXNA.Net.INetGameObject netObj)
			{
				if (netObj is AngelXNA.Actors.Actor)
				{
					m_name = ((AngelXNA.Actors.Actor)netObj).Name;
					m_netID = netObj.NetID;
				}
				else
				{
					m_name = null;
					m_netID = -1;
				}
			}
		}
	}
}
