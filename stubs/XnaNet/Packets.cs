// Stands in for XNA 4's Microsoft.Xna.Framework.Net PacketWriter and PacketReader: a BinaryWriter
// and a BinaryReader over an in-memory packet, so packets really carry the values written.
// Written from the engine's callers; not XNA's code.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Collects the values of one packet; sending a packet takes its bytes and empties the writer.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        /// <summary>
        /// The bytes written so far; the writer is emptied.
        /// </summary>
        internal byte[] TakeData()
        {
            Flush();
            MemoryStream ms = (MemoryStream)BaseStream;
            byte[] data = ms.ToArray();
            ms.SetLength(0);
            return data;
        }
    }

    /// <summary>
    /// Reads the values of the last packet received into it, from Position.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        /// <summary>
        /// Replaces the content with a received packet and moves to its start.
        /// </summary>
        internal void SetData(byte[] data)
        {
            MemoryStream ms = (MemoryStream)BaseStream;
            ms.SetLength(0);
            ms.Write(data, 0, data.Length);
            ms.Position = 0;
        }
    }
}
