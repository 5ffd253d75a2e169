/*
 * Tells other machines that a unit has started to fall, sending its network id, position and
 * velocity at that moment. CreatePacket copies those three values from a unit into the shared
 * static instance. Dispatch finds the unit by id, switches it to FALLING mode, then runs Fall with
 * the sent position and velocity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Actors;
using AngelXNA.Net;
using AngelXNA.Infrastructure;
using System.IO;

namespace TBS
{
    public class NetPkt_UnitFall : TBSNetPacket
    {
        /// <summary>
        /// A raw network id, not a designator, looked up directly through NetGameManager.
        /// </summary>
        int m_unitID;
        Vector2 m_pos;
        Vector2 m_vel;

        private static NetPkt_UnitFall s_instance = new NetPkt_UnitFall();
        public static NetPkt_UnitFall Instance
        {
            get
            {
                return NetPkt_UnitFall.s_instance;
            }
        }

        private NetPkt_UnitFall() : base(TBSNetPacket.PacketType.UNIT_FALL) { ; }

        public static NetPkt_UnitFall CreatePacket(Unit u)
        {
            s_instance.m_unitID = u.NetID;
            s_instance.m_pos = u.Position;
            // The velocity is sent so the receiver can continue the same fall instead of starting
            // from rest.
            s_instance.m_vel = u.LinearVelocity;

            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            this.m_unitID = reader.ReadInt32();
            this.m_pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            this.m_vel = new Vector2(reader.ReadSingle(), reader.ReadSingle());
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            
            writer.Write(this.m_unitID);
            writer.Write(this.m_pos.X);
            writer.Write(this.m_pos.Y);
            writer.Write(this.m_vel.X);
            writer.Write(this.m_vel.Y);
        }
        

        public override void Dispatch()
        {
            Unit unit = World.Instance.NetGameManager.FindNetGameObj(m_unitID) as Unit;
            if (unit == null)
            {
                // An id unknown on this machine is ignored.
                return;
            }

            // The mode is changed before Fall is called, so Fall runs with the unit already in
            // FALLING mode.
            unit.ChangeMode(Unit.Modes.FALLING);
            unit.Fall(this.m_pos, this.m_vel);
        }
    }
}
