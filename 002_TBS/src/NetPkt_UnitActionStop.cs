/*
 * Tells other machines where a unit ended its move and how much movement it has left, so they can
 * commit the same result. Create fills the shared static instance from a unit and returns it.
 * Write and Read add the end position and remaining move after the base fields, in the same order.
 * Dispatch finds the unit by designator and hands both values to CommitMovementNet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Actors;
using AngelXNA.Net;
using AngelXNA.Infrastructure;
using System.IO;

namespace TBS
{
    public class NetPkt_UnitActionStop : TBSAsyncPacket
    {              
        public Vector2 m_instigatorEndPos;
        public float m_instigatorMoveLeft;

        private static NetPkt_UnitActionStop s_instance = new NetPkt_UnitActionStop();
        public static NetPkt_UnitActionStop Instance
        {
            get
            {
                return NetPkt_UnitActionStop.s_instance;
            }
        }

        /// <summary>
        /// Copies the shared instance so the snapshot is not changed by a later Create call.
        /// </summary>
        public NetPkt_UnitActionStop(NetPkt_UnitActionStop source) : base (source)
        {
            this.m_unit = source.m_unit;
            this.m_instigatorEndPos = source.m_instigatorEndPos;
            this.m_instigatorMoveLeft = source.m_instigatorMoveLeft;            
        }

        protected NetPkt_UnitActionStop(TBSNetPacket.PacketType pt) : base(pt) { ; }

        private NetPkt_UnitActionStop() : base(TBSNetPacket.PacketType.UNIT_ACTION_STOP) { ; }

        public static NetPkt_UnitActionStop Create(Unit u)
        {
            // Overwrites the shared instance. An earlier result of Create that has not been sent
            // yet now holds this unit's data.
            s_instance.m_unit = new NetObjDesignator(u);
            s_instance.m_instigatorEndPos = u.Position;
            s_instance.m_instigatorMoveLeft = u.MoveLeft;
            return s_instance;
        }
    
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            this.m_instigatorEndPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            this.m_instigatorMoveLeft = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(this.m_instigatorEndPos.X);
            writer.Write(this.m_instigatorEndPos.Y);
            writer.Write(this.m_instigatorMoveLeft);
        }
    
        public override void Dispatch()
        {
            // If the unit is not found here, the packet is dropped without effect.
            Unit instigator = FindObjByDesignator(ref m_unit) as Unit;
            if (instigator != null)
            {
                instigator.CommitMovementNet(this.m_instigatorEndPos, this.m_instigatorMoveLeft);
            }
        }        
    }
}
