using System.IO;

namespace AngelXNA.Net
{
    /// <summary>
    /// A message of the real-time network game. Write puts the packet's fields into a packet
    /// writer; Read takes them back, in the same order, from a packet reader.
    /// </summary>
    public abstract class NetGamePacket
    {
        public abstract void Read(BinaryReader reader);
        public abstract void Write(BinaryWriter writer);
    }
}
