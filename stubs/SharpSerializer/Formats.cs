// Part of the SharpSerializer stand-in (Polenter.Serialization): the binary format of the
// property tree. The binary form writes each type name and property name once and then
// refers to it by number.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Polenter.Serialization.Core
{
    internal static class SimpleValues
    {
        public static void Write(BinaryWriter w, object value)
        {
            Type t = value.GetType();
            if (t.IsEnum)
            {
                w.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            if (value is Type)
            {
                w.Write(SerializationTypes.GetTypeName((Type)value));
                return;
            }
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: w.Write((bool)value); return;
                case TypeCode.Char: w.Write((ushort)(char)value); return;
                case TypeCode.SByte: w.Write((sbyte)value); return;
                case TypeCode.Byte: w.Write((byte)value); return;
                case TypeCode.Int16: w.Write((short)value); return;
                case TypeCode.UInt16: w.Write((ushort)value); return;
                case TypeCode.Int32: w.Write((int)value); return;
                case TypeCode.UInt32: w.Write((uint)value); return;
                case TypeCode.Int64: w.Write((long)value); return;
                case TypeCode.UInt64: w.Write((ulong)value); return;
                case TypeCode.Single: w.Write((float)value); return;
                case TypeCode.Double: w.Write((double)value); return;
                case TypeCode.Decimal: w.Write((decimal)value); return;
                case TypeCode.DateTime: w.Write(((DateTime)value).ToBinary()); return;
                case TypeCode.String: w.Write((string)value); return;
            }
            if (value is TimeSpan) { w.Write(((TimeSpan)value).Ticks); return; }
            if (value is Guid) { w.Write(((Guid)value).ToByteArray()); return; }
            if (value is DateTimeOffset)
            {
                DateTimeOffset d = (DateTimeOffset)value;
                w.Write(d.Ticks);
                w.Write(d.Offset.Ticks);
                return;
            }
            if (value is IntPtr) { w.Write(((IntPtr)value).ToInt64()); return; }
            if (value is UIntPtr) { w.Write(((UIntPtr)value).ToUInt64()); return; }
            throw new InvalidOperationException("Not a simple type: " + t);
        }

        public static object Read(BinaryReader r, Type t)
        {
            if (t.IsEnum)
                return Enum.ToObject(t, r.ReadInt64());
            if (typeof(Type).IsAssignableFrom(t))
                return SerializationTypes.GetType(r.ReadString());
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.Char: return (char)r.ReadUInt16();
                case TypeCode.SByte: return r.ReadSByte();
                case TypeCode.Byte: return r.ReadByte();
                case TypeCode.Int16: return r.ReadInt16();
                case TypeCode.UInt16: return r.ReadUInt16();
                case TypeCode.Int32: return r.ReadInt32();
                case TypeCode.UInt32: return r.ReadUInt32();
                case TypeCode.Int64: return r.ReadInt64();
                case TypeCode.UInt64: return r.ReadUInt64();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.Double: return r.ReadDouble();
                case TypeCode.Decimal: return r.ReadDecimal();
                case TypeCode.DateTime: return DateTime.FromBinary(r.ReadInt64());
                case TypeCode.String: return r.ReadString();
            }
            if (t == typeof(TimeSpan)) return new TimeSpan(r.ReadInt64());
            if (t == typeof(Guid)) return new Guid(r.ReadBytes(16));
            if (t == typeof(DateTimeOffset)) return new DateTimeOffset(r.ReadInt64(), new TimeSpan(r.ReadInt64()));
            if (t == typeof(IntPtr)) return new IntPtr(r.ReadInt64());
            if (t == typeof(UIntPtr)) return new UIntPtr(r.ReadUInt64());
            throw new DeserializingException("Not a simple type: " + t);
        }
    }

    internal static class BinaryFormat
    {
        private static readonly byte[] s_magic = { (byte)'S', (byte)'S', (byte)'B', 1 };

        public static void Write(Node root, Stream stream, Encoding encoding)
        {
            BinaryWriter w = new BinaryWriter(stream, encoding, true);
            w.Write(s_magic);
            new Writer(w).WriteNode(root);
            w.Flush();
        }

        public static Node Read(Stream stream, Encoding encoding)
        {
            BinaryReader r = new BinaryReader(stream, encoding, true);
            byte[] magic = r.ReadBytes(s_magic.Length);
            for (int i = 0; i < s_magic.Length; ++i)
            {
                if (magic.Length != s_magic.Length || magic[i] != s_magic[i])
                    throw new DeserializingException("Not a binary stream of this serializer");
            }
            return new Reader(r).ReadNode();
        }

        private class Writer
        {
            private readonly BinaryWriter m_w;
            private readonly Dictionary<string, int> m_names = new Dictionary<string, int>();

            public Writer(BinaryWriter w)
            {
                m_w = w;
            }

            /// <summary>
            /// 0 and the text for a string not seen before, else its number (1 + order seen);
            /// null is written as -1.
            /// </summary>
            private void WriteName(string name)
            {
                if (name == null)
                {
                    m_w.Write7BitEncodedInt(-1);
                    return;
                }
                int index;
                if (m_names.TryGetValue(name, out index))
                {
                    m_w.Write7BitEncodedInt(index);
                    return;
                }
                m_w.Write7BitEncodedInt(0);
                m_w.Write(name);
                m_names.Add(name, m_names.Count + 1);
            }

            public void WriteNode(Node node)
            {
                m_w.Write((byte)node.Kind);
                WriteName(node.Name);
                switch (node.Kind)
                {
                    case NodeKind.Null:
                        return;
                    case NodeKind.Reference:
                        m_w.Write7BitEncodedInt(node.RefId);
                        return;
                    case NodeKind.Simple:
                        WriteName(node.TypeName);
                        SimpleValues.Write(m_w, node.SimpleValue);
                        return;
                }
                WriteName(node.TypeName);
                m_w.Write7BitEncodedInt(node.RefId);
                if (node.Kind == NodeKind.MultiArray)
                {
                    m_w.Write7BitEncodedInt(node.Lengths.Length);
                    for (int d = 0; d < node.Lengths.Length; ++d)
                    {
                        m_w.Write7BitEncodedInt(node.Lengths[d]);
                        m_w.Write(node.LowerBounds[d]);
                    }
                }
                WriteList(node.Properties);
                WriteList(node.Items);
                WriteList(node.Entries);
            }

            private void WriteList(List<Node> nodes)
            {
                int count = nodes == null ? 0 : nodes.Count;
                m_w.Write7BitEncodedInt(count);
                for (int i = 0; i < count; ++i)
                    WriteNode(nodes[i]);
            }
        }

        private class Reader
        {
            private readonly BinaryReader m_r;
            private readonly List<string> m_names = new List<string>();

            public Reader(BinaryReader r)
            {
                m_r = r;
            }

            private string ReadName()
            {
                int index = m_r.Read7BitEncodedInt();
                if (index == -1)
                    return null;
                if (index == 0)
                {
                    string name = m_r.ReadString();
                    m_names.Add(name);
                    return name;
                }
                if (index > m_names.Count)
                    throw new DeserializingException("Bad name index " + index);
                return m_names[index - 1];
            }

            public Node ReadNode()
            {
                Node node = new Node();
                node.Kind = (NodeKind)m_r.ReadByte();
                node.Name = ReadName();
                switch (node.Kind)
                {
                    case NodeKind.Null:
                        return node;
                    case NodeKind.Reference:
                        node.RefId = m_r.Read7BitEncodedInt();
                        return node;
                    case NodeKind.Simple:
                        node.TypeName = ReadName();
                        node.SimpleValue = SimpleValues.Read(m_r, SerializationTypes.GetType(node.TypeName));
                        return node;
                    case NodeKind.Complex:
                    case NodeKind.Collection:
                    case NodeKind.Dictionary:
                    case NodeKind.SingleArray:
                    case NodeKind.MultiArray:
                        break;
                    default:
                        throw new DeserializingException("Bad node kind " + (int)node.Kind);
                }
                node.TypeName = ReadName();
                node.RefId = m_r.Read7BitEncodedInt();
                if (node.Kind == NodeKind.MultiArray)
                {
                    int rank = m_r.Read7BitEncodedInt();
                    node.Lengths = new int[rank];
                    node.LowerBounds = new int[rank];
                    for (int d = 0; d < rank; ++d)
                    {
                        node.Lengths[d] = m_r.Read7BitEncodedInt();
                        node.LowerBounds[d] = m_r.ReadInt32();
                    }
                }
                node.Properties = ReadList();
                node.Items = ReadList();
                node.Entries = ReadList();
                return node;
            }

            private List<Node> ReadList()
            {
                int count = m_r.Read7BitEncodedInt();
                List<Node> nodes = new List<Node>(count);
                for (int i = 0; i < count; ++i)
                    nodes.Add(ReadNode());
                return nodes;
            }
        }
    }
}
