/*
 * Synchronizes the rain weather across machines: its stage, the turns to wait, and the unit hit by
 * rain damage, if any, together with the damage amount. CreatePacket fills the shared static
 * instance. Dispatch moves the local rain to the sent stage, refreshes its damaged-unit list, then
 * applies the sent damage to the sent unit.
 */
using AngelXNA.Net;
using System.IO;
using AngelXNA.Infrastructure;

namespace TBS
{
    public class NetPkt_WeatherRain : TBSNetPacket
    {
        /// <summary>
        /// Sent as a single byte, so stage values must fit in 0–255.
        /// </summary>
        Weather_Rain.Stage m_stage;
        int m_waitTurns;
        int m_dmgUnitNetID;
        /// <summary>
        /// The damage is computed on the sender and sent here so every machine applies the same
        /// amount.
        /// </summary>
        int m_randDmg;

        private static NetPkt_WeatherRain s_instance = new NetPkt_WeatherRain();
        public static NetPkt_WeatherRain Instance
        {
            get
            {
                return NetPkt_WeatherRain.s_instance;
            }
        }

        private NetPkt_WeatherRain() : base(TBSNetPacket.PacketType.WEATHER_RAIN) { ; }

        public static TBSNetPacket CreatePacket(Weather_Rain.Stage s, int turns, int dmgUnitNetID, int randDmg)
        {
            s_instance.m_stage = s;
            s_instance.m_waitTurns = turns;
            s_instance.m_dmgUnitNetID = dmgUnitNetID;
            s_instance.m_randDmg = randDmg;
            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            this.m_stage = (Weather_Rain.Stage)reader.ReadByte();
            this.m_waitTurns = reader.ReadInt32();

            this.m_dmgUnitNetID = reader.ReadInt32();
            this.m_randDmg = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write((byte)this.m_stage);
            writer.Write(this.m_waitTurns);
            writer.Write(this.m_dmgUnitNetID);
            writer.Write(this.m_randDmg);
        }

        public override void Dispatch()
        {
            Weather_Rain rain = WeatherManager.Instance.GetWeather(WeatherManager.WeatherType.Rain) as Weather_Rain;
            // Ignored when this machine has no rain weather of the expected type.
            if (rain == null)
            {
                return;
            }

            rain.GoToStage(m_stage, m_waitTurns);

            rain.DamageUnit(null, 0);     // call this on remotes to force update of the DamagedUnit list.

            // Only ids above 0 name a damaged unit. For example, an id of 0 changes the stage and
            // refreshes the list but damages nothing.
            if (m_dmgUnitNetID > 0)
            {
                Unit u = World.Instance.NetGameManager.FindNetGameObj(m_dmgUnitNetID) as Unit;
                 if (u != null)
                {
                    rain.DamageUnit(u, m_randDmg);
                }
            }
        }
    }
}
