// Stands in for SharpSerializer (Polenter.Serialization), which NuGet does not serve for this
// runtime: a small serializer of its own that writes and reads object graphs the way
// SharpSerializer does, in the binary size-optimized mode FileUtil asks for. It stores public
// instance properties with a public getter and setter (read-only collection properties are
// filled in place), skips properties marked with an attribute named
// ExcludeFromSerializationAttribute, records type names so polymorphic values come back as their
// own types, keeps shared and cyclic references, and handles simple values, enums, arrays (one or
// more dimensions), lists, dictionaries and structs such as the XNA math types (their public
// fields). Files written here are not readable by the original library, nor the reverse.
using System;
using System.IO;
using System.Text;
using Polenter.Serialization.Core;

namespace Polenter.Serialization
{
    public enum BinarySerializationMode
    {
        SizeOptimized,
    }

    /// <summary>
    /// Properties carrying this attribute are not serialized (fields never are; callers mark
    /// some anyway).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class ExcludeFromSerializationAttribute : Attribute
    {
    }

    public sealed class SharpSerializerBinarySettings
    {
        public SharpSerializerBinarySettings(BinarySerializationMode mode)
        {
            Mode = mode;
        }

        public BinarySerializationMode Mode { get; private set; }
    }

    public sealed class SharpSerializer
    {
        /// <summary>
        /// The binary size-optimized mode is the only one here.
        /// </summary>
        public SharpSerializer(SharpSerializerBinarySettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");
        }

        /// <summary>
        /// Writes the object graph to the stream and leaves the stream open.
        /// </summary>
        public void Serialize(object data, Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            Node root = new GraphWriter().Build("Root", data);
            BinaryFormat.Write(root, stream, Encoding.UTF8);
        }

        /// <summary>
        /// Reads an object graph written by Serialize and leaves the stream open.
        /// </summary>
        public object Deserialize(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            Node root = BinaryFormat.Read(stream, Encoding.UTF8);
            return new GraphReader().Build(root);
        }
    }
}
