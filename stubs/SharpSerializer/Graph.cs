// Part of the SharpSerializer stand-in (Polenter.Serialization): the intermediate property tree
// and the conversion between objects and that tree.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace Polenter.Serialization.Core
{
    internal enum NodeKind : byte
    {
        Null = 0,
        Simple = 1,
        Complex = 2,
        Reference = 3,
        Collection = 4,
        Dictionary = 5,
        SingleArray = 6,
        MultiArray = 7,
    }

    /// <summary>
    /// One serialized value: its name (property name, or null for items), its kind, its type
    /// name and its content.
    /// </summary>
    internal class Node
    {
        public NodeKind Kind;
        public string Name;
        public string TypeName;
        public object SimpleValue;
        /// <summary>Reference id of a reference-type object (0: none), or the target of a Reference.</summary>
        public int RefId;
        public List<Node> Properties;
        public List<Node> Items;
        /// <summary>Dictionary entries: key, value, key, value...</summary>
        public List<Node> Entries;
        public int[] Lengths;
        public int[] LowerBounds;
    }

    internal static class SerializationTypes
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> s_properties = new ConcurrentDictionary<Type, PropertyInfo[]>();
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentDictionary<string, Type> s_typesByName = new ConcurrentDictionary<string, Type>();

        public static bool IsSimple(Type t)
        {
            if (t.IsPrimitive || t.IsEnum)
                return true;
            return t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan)
                || t == typeof(Guid) || t == typeof(DateTimeOffset) || typeof(Type).IsAssignableFrom(t);
        }

        public static bool IsDictionary(Type t)
        {
            return typeof(IDictionary).IsAssignableFrom(t);
        }

        public static bool IsCollection(Type t)
        {
            if (t.IsArray || IsDictionary(t) || t == typeof(string))
                return false;
            return typeof(IList).IsAssignableFrom(t) || GetCollectionItemType(t) != null;
        }

        /// <summary>
        /// The T of an ICollection&lt;T&gt; the type implements, or null.
        /// </summary>
        public static Type GetCollectionItemType(Type t)
        {
            foreach (Type i in t.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))
                    return i.GetGenericArguments()[0];
            }
            return null;
        }

        /// <summary>
        /// Public instance properties that are serialized: a public getter, no index, and a
        /// public setter unless the property holds a collection or dictionary (filled in place).
        /// Where a property hides another of the same name, the most derived one counts.
        /// </summary>
        public static PropertyInfo[] GetProperties(Type type)
        {
            return s_properties.GetOrAdd(type, FindProperties);
        }

        private static PropertyInfo[] FindProperties(Type type)
        {
            Dictionary<string, PropertyInfo> byName = new Dictionary<string, PropertyInfo>();
            List<string> order = new List<string>();
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0)
                    continue;
                MethodInfo getter = p.GetGetMethod();
                if (getter == null)
                    continue;
                if (typeof(Delegate).IsAssignableFrom(p.PropertyType) || p.PropertyType.IsPointer || p.PropertyType.IsByRef)
                    continue;
                if (p.GetSetMethod() == null && !(IsCollection(p.PropertyType) || IsDictionary(p.PropertyType)))
                    continue;
                if (HasExcludeAttribute(p))
                    continue;

                PropertyInfo existing;
                if (byName.TryGetValue(p.Name, out existing))
                {
                    if (p.DeclaringType.IsSubclassOf(existing.DeclaringType))
                        byName[p.Name] = p;
                }
                else
                {
                    byName.Add(p.Name, p);
                    order.Add(p.Name);
                }
            }
            PropertyInfo[] result = new PropertyInfo[order.Count];
            for (int i = 0; i < order.Count; ++i)
                result[i] = byName[order[i]];
            return result;
        }

        /// <summary>
        /// True for an attribute named ExcludeFromSerializationAttribute, whichever assembly
        /// defines it.
        /// </summary>
        private static bool HasExcludeAttribute(PropertyInfo p)
        {
            foreach (Attribute a in Attribute.GetCustomAttributes(p, true))
            {
                if (a.GetType().Name == "ExcludeFromSerializationAttribute")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Public instance fields of a struct (XNA math types keep their data in fields).
        /// </summary>
        public static FieldInfo[] GetStructFields(Type type)
        {
            return s_fields.GetOrAdd(type, t => t.GetFields(BindingFlags.Public | BindingFlags.Instance));
        }

        public static string GetTypeName(Type t)
        {
            return t.AssemblyQualifiedName;
        }

        /// <summary>
        /// Finds a type by its assembly-qualified name, matching assemblies by simple name so a
        /// rebuilt assembly with another version still resolves.
        /// </summary>
        public static Type GetType(string name)
        {
            return s_typesByName.GetOrAdd(name, ResolveType);
        }

        private static Type ResolveType(string name)
        {
            Type t = Type.GetType(name, ResolveAssembly, null, false);
            if (t == null)
                throw new DeserializingException("Type not found: " + name);
            return t;
        }

        private static Assembly ResolveAssembly(AssemblyName name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(a.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase))
                    return a;
            }
            try
            {
                return Assembly.Load(new AssemblyName(name.Name));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class DeserializingException : Exception
    {
        public DeserializingException(string message)
            : base(message)
        {
        }

        public DeserializingException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Object graph to property tree.
    /// </summary>
    internal class GraphWriter
    {
        private readonly Dictionary<object, int> m_refIds = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

        public Node Build(string name, object value)
        {
            Node node = ToNode(value);
            node.Name = name;
            return node;
        }

        private Node ToNode(object value)
        {
            Node node = new Node();
            if (value == null)
            {
                node.Kind = NodeKind.Null;
                return node;
            }

            Type type = value.GetType();
            node.TypeName = SerializationTypes.GetTypeName(type);
            if (SerializationTypes.IsSimple(type))
            {
                node.Kind = NodeKind.Simple;
                node.SimpleValue = value;
                return node;
            }

            if (!type.IsValueType)
            {
                int id;
                if (m_refIds.TryGetValue(value, out id))
                {
                    node.Kind = NodeKind.Reference;
                    node.TypeName = null;
                    node.RefId = id;
                    return node;
                }
                node.RefId = m_refIds.Count + 1;
                m_refIds.Add(value, node.RefId);
            }

            if (type.IsArray)
            {
                Array array = (Array)value;
                node.Items = new List<Node>(array.Length);
                foreach (object item in array)
                    node.Items.Add(ToNode(item));
                if (array.Rank == 1 && array.GetLowerBound(0) == 0)
                {
                    node.Kind = NodeKind.SingleArray;
                }
                else
                {
                    node.Kind = NodeKind.MultiArray;
                    node.Lengths = new int[array.Rank];
                    node.LowerBounds = new int[array.Rank];
                    for (int d = 0; d < array.Rank; ++d)
                    {
                        node.Lengths[d] = array.GetLength(d);
                        node.LowerBounds[d] = array.GetLowerBound(d);
                    }
                }
                return node;
            }

            if (SerializationTypes.IsDictionary(type))
            {
                node.Kind = NodeKind.Dictionary;
                node.Entries = new List<Node>();
                foreach (DictionaryEntry e in (IDictionary)value)
                {
                    node.Entries.Add(ToNode(e.Key));
                    node.Entries.Add(ToNode(e.Value));
                }
                AddOwnProperties(node, value, type, true);
                return node;
            }

            if (SerializationTypes.IsCollection(type))
            {
                node.Kind = NodeKind.Collection;
                node.Items = new List<Node>();
                foreach (object item in (IEnumerable)value)
                    node.Items.Add(ToNode(item));
                AddOwnProperties(node, value, type, true);
                return node;
            }

            node.Kind = NodeKind.Complex;
            AddOwnProperties(node, value, type, false);
            return node;
        }

        /// <summary>
        /// Properties of a complex value; for a collection only those its own (non-framework)
        /// classes add. A struct with public fields is stored by those fields.
        /// </summary>
        private void AddOwnProperties(Node node, object value, Type type, bool bCollection)
        {
            node.Properties = new List<Node>();
            if (type.IsValueType)
            {
                FieldInfo[] fields = SerializationTypes.GetStructFields(type);
                if (fields.Length > 0)
                {
                    foreach (FieldInfo f in fields)
                    {
                        Node child = ToNode(f.GetValue(value));
                        child.Name = f.Name;
                        node.Properties.Add(child);
                    }
                    return;
                }
            }
            PropertyInfo[] props = SerializationTypes.GetProperties(type);
            foreach (PropertyInfo p in props)
            {
                if (bCollection && IsFrameworkType(p.DeclaringType))
                    continue;
                Node child = ToNode(p.GetValue(value, null));
                child.Name = p.Name;
                node.Properties.Add(child);
            }
        }

        internal static bool IsFrameworkType(Type t)
        {
            return t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// Property tree to object graph.
    /// </summary>
    internal class GraphReader
    {
        private readonly Dictionary<int, object> m_objects = new Dictionary<int, object>();

        public object Build(Node root)
        {
            return ToObject(root, null);
        }

        /// <summary>
        /// Creates the value of a node. A read-only collection property passes its existing
        /// instance, which is cleared and filled instead.
        /// </summary>
        private object ToObject(Node node, object existing)
        {
            switch (node.Kind)
            {
                case NodeKind.Null:
                    return null;
                case NodeKind.Reference:
                    {
                        object target;
                        if (!m_objects.TryGetValue(node.RefId, out target))
                            throw new DeserializingException("Reference to unknown object " + node.RefId);
                        return target;
                    }
                case NodeKind.Simple:
                    return node.SimpleValue;
            }

            Type type = SerializationTypes.GetType(node.TypeName);
            switch (node.Kind)
            {
                case NodeKind.SingleArray:
                    {
                        Array array = Array.CreateInstance(type.GetElementType(), node.Items.Count);
                        Register(node, array);
                        for (int i = 0; i < node.Items.Count; ++i)
                            array.SetValue(ToObject(node.Items[i], null), i);
                        return array;
                    }
                case NodeKind.MultiArray:
                    {
                        Array array = Array.CreateInstance(type.GetElementType(), node.Lengths, node.LowerBounds);
                        Register(node, array);
                        int[] index = (int[])node.LowerBounds.Clone();
                        for (int i = 0; i < node.Items.Count; ++i)
                        {
                            array.SetValue(ToObject(node.Items[i], null), index);
                            for (int d = index.Length - 1; d >= 0; --d)
                            {
                                if (++index[d] < node.LowerBounds[d] + node.Lengths[d])
                                    break;
                                index[d] = node.LowerBounds[d];
                            }
                        }
                        return array;
                    }
                case NodeKind.Dictionary:
                    {
                        IDictionary dict = (existing as IDictionary) ?? (IDictionary)CreateInstance(type);
                        dict.Clear();
                        Register(node, dict);
                        FillProperties(node, dict, type);
                        for (int i = 0; i + 1 < node.Entries.Count; i += 2)
                            dict[ToObject(node.Entries[i], null)] = ToObject(node.Entries[i + 1], null);
                        return dict;
                    }
                case NodeKind.Collection:
                    {
                        object collection = existing ?? CreateInstance(type);
                        Register(node, collection);
                        FillProperties(node, collection, type);
                        FillCollection(collection, node.Items);
                        return collection;
                    }
                case NodeKind.Complex:
                    {
                        object obj = CreateInstance(type);
                        Register(node, obj);
                        return FillProperties(node, obj, type);
                    }
            }
            throw new DeserializingException("Unknown node kind " + node.Kind);
        }

        private void Register(Node node, object obj)
        {
            if (node.RefId != 0)
                m_objects[node.RefId] = obj;
        }

        private void FillCollection(object collection, List<Node> items)
        {
            IList list = collection as IList;
            if (list != null)
            {
                list.Clear();
                foreach (Node item in items)
                    list.Add(ToObject(item, null));
                return;
            }
            Type itemType = SerializationTypes.GetCollectionItemType(collection.GetType());
            Type collectionInterface = typeof(ICollection<>).MakeGenericType(itemType);
            collectionInterface.GetMethod("Clear").Invoke(collection, null);
            MethodInfo add = collectionInterface.GetMethod("Add");
            foreach (Node item in items)
                add.Invoke(collection, new object[] { ToObject(item, null) });
        }

        /// <summary>
        /// Sets the stored properties (or struct fields) on a new instance; names the type no
        /// longer has, and properties stored as null, are skipped. Returns the instance (a boxed
        /// struct for value types).
        /// </summary>
        private object FillProperties(Node node, object obj, Type type)
        {
            if (node.Properties == null || node.Properties.Count == 0)
                return obj;

            if (type.IsValueType && SerializationTypes.GetStructFields(type).Length > 0)
            {
                foreach (Node child in node.Properties)
                {
                    FieldInfo f = type.GetField(child.Name, BindingFlags.Public | BindingFlags.Instance);
                    object v = ToObject(child, null);
                    if (f != null)
                        f.SetValue(obj, v);
                }
                return obj;
            }

            PropertyInfo[] props = SerializationTypes.GetProperties(type);
            foreach (Node child in node.Properties)
            {
                PropertyInfo p = null;
                foreach (PropertyInfo candidate in props)
                {
                    if (candidate.Name == child.Name)
                    {
                        p = candidate;
                        break;
                    }
                }
                if (p == null)
                {
                    ToObject(child, null);
                    continue;
                }
                // A property stored as null keeps what the constructor set.
                if (child.Kind == NodeKind.Null)
                    continue;
                if (p.GetSetMethod() == null)
                {
                    object current = p.GetValue(obj, null);
                    if (current != null && (child.Kind == NodeKind.Collection || child.Kind == NodeKind.Dictionary))
                        ToObject(child, current);
                    continue;
                }
                p.SetValue(obj, ToObject(child, null), null);
            }
            return obj;
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException e)
            {
                throw new DeserializingException("Type " + type.FullName + " has no parameterless constructor", e);
            }
        }
    }
}
