/*
 * Tells other machines that a unit took thorn damage, sending its network id and its health at
 * that time. CreatePacket fills the shared static instance. Dispatch runs ThornDamageNet only on
 * the copy of the unit that is remote on the receiving machine.
 */
using AngelXNA.Net;
using System.IO;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class NetPkt_UnitThornDmg : TBSNetPacket
    {
        /// <summary>
        /// -1 until CreatePacket or Read sets a real id.
        /// </summary>
        public int m_unitID = -1;
        public int m_health;

        private static NetPkt_UnitThornDmg s_instance = new NetPkt_UnitThornDmg();
        public static NetPkt_UnitThornDmg Instance
        {
            get { return s_instance; }
        }

        private NetPkt_UnitThornDmg() : base(PacketType.UNIT_THORNDAMAGE) { ; }

        public static NetPkt_UnitThornDmg CreatePacket(Unit u)
        {
            s_instance.m_unitID = u.NetID;
            s_instance.m_health = u.Health;
            
            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            m_unitID = reader.ReadInt32();
            m_health = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(m_unitID);
            writer.Write(m_health);
        }

        public override void Dispatch()
        {
            Unit u = World.Instance.NetGameManager.FindNetGameObj(m_unitID) as Unit;
            // Limited to remote copies of the unit, so the machine that controls it does not
            // process the thorn damage a second time.
            if (u != null && u.IsRemote)
            {
                u.ThornDamageNet();
            }
        }
    }
}
