// Stands in for SharpSerializer (Polenter.Serialization), which NuGet does not serve for this
// runtime: a small serializer of its own that writes and reads object graphs the way
// SharpSerializer does. It stores public instance properties with a public getter and setter
// (read-only collection properties are filled in place), skips properties marked with an
// attribute named ExcludeFromSerializationAttribute, records type names so polymorphic values
// come back as their own types, keeps shared and cyclic references, and handles simple values,
// enums, arrays (one or more dimensions), lists, dictionaries and structs such as the XNA math
// types (their public fields). Two formats: binary (SizeOptimized and Burst read and write the
// same compact stream) and XML. Files written here are not readable by the original library.
using System;
using System.IO;
using System.Text;
using Polenter.Serialization.Advanced;
using Polenter.Serialization.Core;

namespace Polenter.Serialization
{
    public enum BinarySerializationMode
    {
        SizeOptimized,
        Burst,
    }

    /// <summary>
    /// Properties carrying this attribute are not serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ExcludeFromSerializationAttribute : Attribute
    {
    }

    public abstract class SharpSerializerSettings<T> where T : AdvancedSharpSerializerSettings, new()
    {
        private T m_advancedSettings;

        protected SharpSerializerSettings()
        {
            IncludeAssemblyVersionInTypeName = true;
            IncludeCultureInTypeName = true;
            IncludePublicKeyTokenInTypeName = true;
        }

        public T AdvancedSettings
        {
            get
            {
                if (m_advancedSettings == null)
                    m_advancedSettings = new T();
                return m_advancedSettings;
            }
            set { m_advancedSettings = value; }
        }

        public bool IncludeAssemblyVersionInTypeName { get; set; }
        public bool IncludeCultureInTypeName { get; set; }
        public bool IncludePublicKeyTokenInTypeName { get; set; }
    }

    public sealed class SharpSerializerBinarySettings : SharpSerializerSettings<AdvancedSharpSerializerBinarySettings>
    {
        public SharpSerializerBinarySettings()
        {
            Encoding = Encoding.UTF8;
        }

        public SharpSerializerBinarySettings(BinarySerializationMode mode)
            : this()
        {
            Mode = mode;
        }

        public BinarySerializationMode Mode { get; set; }
        public Encoding Encoding { get; set; }
    }

    public sealed class SharpSerializerXmlSettings : SharpSerializerSettings<AdvancedSharpSerializerXmlSettings>
    {
        public SharpSerializerXmlSettings()
        {
            Encoding = Encoding.UTF8;
            Culture = System.Globalization.CultureInfo.InvariantCulture;
        }

        public Encoding Encoding { get; set; }
        public System.Globalization.CultureInfo Culture { get; set; }
    }

    public sealed class SharpSerializer
    {
        private readonly SharpSerializerBinarySettings m_binarySettings;
        private readonly SharpSerializerXmlSettings m_xmlSettings;
        private readonly AdvancedSharpSerializerSettings m_advanced;

        /// <summary>
        /// XML serialization with default settings.
        /// </summary>
        public SharpSerializer()
            : this(new SharpSerializerXmlSettings())
        {
        }

        public SharpSerializer(bool binarySerialization)
        {
            if (binarySerialization)
            {
                m_binarySettings = new SharpSerializerBinarySettings();
                m_advanced = m_binarySettings.AdvancedSettings;
            }
            else
            {
                m_xmlSettings = new SharpSerializerXmlSettings();
                m_advanced = m_xmlSettings.AdvancedSettings;
            }
        }

        public SharpSerializer(SharpSerializerXmlSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");
            m_xmlSettings = settings;
            m_advanced = settings.AdvancedSettings;
        }

        public SharpSerializer(SharpSerializerBinarySettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");
            m_binarySettings = settings;
            m_advanced = settings.AdvancedSettings;
        }

        /// <summary>
        /// Name of the root element (XML) or root entry (binary).
        /// </summary>
        public string RootName
        {
            get { return m_advanced.RootName; }
            set { m_advanced.RootName = value; }
        }

        public void Serialize(object data, string filename)
        {
            using (Stream stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                Serialize(data, stream);
            }
        }

        public void Serialize(object data, Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            Node root = new GraphWriter(m_advanced).Build(RootName, data);
            if (m_binarySettings != null)
                BinaryFormat.Write(root, stream, m_binarySettings.Encoding ?? Encoding.UTF8);
            else
                XmlFormat.Write(root, stream, m_xmlSettings.Encoding ?? Encoding.UTF8);
        }

        public object Deserialize(string filename)
        {
            using (Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return Deserialize(stream);
            }
        }

        public object Deserialize(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            Node root;
            if (m_binarySettings != null)
                root = BinaryFormat.Read(stream, m_binarySettings.Encoding ?? Encoding.UTF8);
            else
                root = XmlFormat.Read(stream);
            return new GraphReader(m_advanced).Build(root);
        }
    }
}

namespace Polenter.Serialization.Advanced
{
    using System.Collections.Generic;

    public class AdvancedSharpSerializerSettings
    {
        public AdvancedSharpSerializerSettings()
        {
            RootName = "Root";
            PropertiesToIgnore = new PropertiesToIgnore();
            AttributesToIgnore = new List<Type>();
            AttributesToIgnore.Add(typeof(ExcludeFromSerializationAttribute));
        }

        public string RootName { get; set; }

        /// <summary>
        /// Properties left out by declaring type and name.
        /// </summary>
        public PropertiesToIgnore PropertiesToIgnore { get; private set; }

        /// <summary>
        /// Properties carrying one of these attributes (matched by type name too) are left out.
        /// </summary>
        public IList<Type> AttributesToIgnore { get; set; }
    }

    public sealed class AdvancedSharpSerializerBinarySettings : AdvancedSharpSerializerSettings
    {
    }

    public sealed class AdvancedSharpSerializerXmlSettings : AdvancedSharpSerializerSettings
    {
    }

    public sealed class PropertiesToIgnore
    {
        private readonly List<KeyValuePair<Type, string>> m_entries = new List<KeyValuePair<Type, string>>();

        public void Add(Type type, string propertyName)
        {
            m_entries.Add(new KeyValuePair<Type, string>(type, propertyName));
        }

        public bool Contains(Type type, string propertyName)
        {
            foreach (KeyValuePair<Type, string> e in m_entries)
            {
                if (e.Value == propertyName && e.Key.IsAssignableFrom(type))
                    return true;
            }
            return false;
        }
    }
}
