/*
 * Holds a match-setup network packet as one static instance that is reused for every send. Each
 * CreatePacket overload overwrites every field on that instance and returns it, so a caller should
 * write a packet before the next CreatePacket call replaces its contents. Write emits the base
 * packet first and then the seven setup fields. Read must consume them in the same order. Dispatch
 * does nothing, so a receiver has to read the public fields itself.
 */
using System.IO;
using AngelXNA.Util;

namespace TBS
{
	public class NetPkt_JoinGameBkgdMatchSetup : TBSNetPacket
	{
		private NetPkt_JoinGameBkgdMatchSetup()
			: base( PacketType.JOINGAME_BKDGMATCHSETUP )
		{
		}

		public static NetPkt_JoinGameBkgdMatchSetup Instance
		{
			get
			{
				return s_instance;
			}
		}

		/// <summary>
		/// The ownership flag and the new owner id are only meaningful together. The overload that
		/// takes an owner id sets both, and the other overload resets them to false and 0.
		/// </summary>
		public bool m_bTransferOwnership = false;
		public ulong m_newOwnerSteamId = 0;
		public int m_gameMode = 0;
		public int m_numArmies = 0;
		public int m_timeLimit = 0;
		public int m_mapHash = 0;
		public int m_startingRice = 0;

		private static NetPkt_JoinGameBkgdMatchSetup s_instance = new NetPkt_JoinGameBkgdMatchSetup();

		/// <summary>
		/// Ownership-transfer form. It records the new owner's id along with the game mode, army
		/// count, time limit, map hash and starting rice.
		/// </summary>
		public static NetPkt_JoinGameBkgdMatchSetup CreatePacket( ulong newOwnerId, int gameType, int numArmies, int timeLimit, int mapHash, int rice )
		{
			s_instance.m_bTransferOwnership = true;
			s_instance.m_newOwnerSteamId = newOwnerId;
			s_instance.m_gameMode = gameType;
			s_instance.m_numArmies = numArmies;
			s_instance.m_timeLimit = timeLimit;
			s_instance.m_mapHash = mapHash;
			s_instance.m_startingRice = rice;

			return s_instance;
		}

		/// <summary>
		/// Plain form. It clears the transfer flag and owner id so that values from an earlier
		/// transfer packet do not leak into this one.
		/// </summary>
		public static NetPkt_JoinGameBkgdMatchSetup CreatePacket( int gameType, int numArmies, int timeLimit, int mapHash, int rice )
		{
			s_instance.m_bTransferOwnership = false;
			s_instance.m_newOwnerSteamId = 0;
			s_instance.m_gameMode = gameType;
			s_instance.m_numArmies = numArmies;
			s_instance.m_timeLimit = timeLimit;
			s_instance.m_mapHash = mapHash;
			s_instance.m_startingRice = rice;

			return s_instance;
		}

		/// <summary>
		/// Field order here must mirror Write exactly. After the base header, the payload is a
		/// 1-byte bool, an 8-byte ulong and five 4-byte ints, so 29 bytes in total.
		/// </summary>
		public override void Read( BinaryReader reader )
		{
			base.Read( reader );
			
			m_bTransferOwnership = reader.ReadBoolean();
			m_newOwnerSteamId = reader.ReadUInt64();
			m_gameMode = reader.ReadInt32();
			m_numArmies = reader.ReadInt32();
			m_timeLimit = reader.ReadInt32();
			m_mapHash = reader.ReadInt32();
			m_startingRice = reader.ReadInt32();
		}

		public override void Write( BinaryWriter writer )
		{
			base.Write( writer );
			writer.Write( m_bTransferOwnership );
			writer.Write( m_newOwnerSteamId );
			writer.Write( m_gameMode );
			writer.Write( m_numArmies );
			writer.Write( m_timeLimit );
			writer.Write( m_mapHash );
			writer.Write( m_startingRice );
		}

		/// <summary>
		/// Nothing happens on dispatch; the packet only carries data.
		/// </summary>
		public override void Dispatch()
		{
		}
	}
}
