using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Actors;
using AngelXNA.Net;
using AngelXNA.Infrastructure;
using System.IO;

namespace TBS
{
    /// <summary>
    /// Gathers a unit's owner identity, net id and archetype name into the shared static instance
    /// through CreatePacket. The extra fields are not part of the shown Read and Write, which only
    /// call the base class. Dispatch takes no action.
    /// </summary>
    public class NetPkt_UnitState : TBSNetPacket
    {
        public byte m_gamerID;
        public byte m_guestID;
        public bool m_bIsAI;
        public byte m_aiID;
        public string m_archetypeName;
        public int m_unitNetID;
        public Vector2 m_unitPos;

        private static NetPkt_UnitState s_instance = new NetPkt_UnitState();
        public static NetPkt_UnitState Instance
        {
            get
            {
                return NetPkt_UnitState.s_instance;
            }
        }

        public static NetPkt_UnitState CreatePacket(Unit u)
        {
            // Dereferences the owner's TBSPlayer and its NetGamer without null checks, so it
            // expects a networked human player or an AI owner that has them.
            s_instance.m_gamerID = u.GetOwner().TBSPlayer.NetGamer.Id;
            // Guest indexes from 0 to 3 are kept; anything else becomes 0xFF, as in the spawn
            // packet.
            if (u.GetOwner().TBSPlayer.GuestIndex >= 0 && u.GetOwner().TBSPlayer.GuestIndex < 4)
            {
                s_instance.m_guestID = (byte)u.GetOwner().TBSPlayer.GuestIndex;
            }
            else
            {
                s_instance.m_guestID = 0xFF;     // Invalid Guest ID indicator
            }

            if (u.GetOwner() is UnitOwner_AI)
            {
                s_instance.m_bIsAI = true;
                s_instance.m_aiID = (byte)((UnitOwner_AI)u.GetOwner()).TBSHostIndex;
            }
            else
            {
                s_instance.m_bIsAI = false;
                s_instance.m_aiID = 0;
            }

            s_instance.m_unitNetID = u.NetID;
            s_instance.m_archetypeName = u.ArchetypeName;
            return s_instance;
        }

        private NetPkt_UnitState() : base(TBSNetPacket.PacketType.ITEM_STATE) { ; }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

        }

        public override void Dispatch()
        {
    
        }
    }
}
