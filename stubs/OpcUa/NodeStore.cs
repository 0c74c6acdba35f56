// Stand-in for the OPC UA client library (namespaces Opc.Ua / Opc.Ua.Client), in-process, for the tests:
// the server side. A NodeStore is the address space of one server, registered under its endpoint URL; a session
// opened on that URL reads and writes its nodes. A fake device creates the store, declares its nodes with their
// types, reacts to the client's writes (Written) and sets the nodes it answers with (Set).
using System;
using System.Collections.Generic;
using System.Globalization;
using Opc.Ua.Client;

namespace Opc.Ua
{
    public class NodeStore
    {
        private static readonly object s_registryLock = new object();
        private static readonly Dictionary<string, NodeStore> s_stores = new Dictionary<string, NodeStore>(StringComparer.OrdinalIgnoreCase);

        private readonly object m_lock = new object();
        private readonly Dictionary<NodeId, Node> m_nodes = new Dictionary<NodeId, Node>();
        private readonly Dictionary<NodeId, List<MonitoredItem>> m_monitors = new Dictionary<NodeId, List<MonitoredItem>>();

        private class Node
        {
            public Type Type;
            public object Value;
        }

        private NodeStore(string url)
        {
            Url = url;
        }

        public string Url { get; }

        /// <summary>
        /// Raised after a client wrote a node, with the node id (as NodeId.ToString(), e.g. "ns=2;s=X") and the value as
        /// stored. Raised on the writing client's thread, inside its Write call and outside the store's lock: a handler
        /// may Set other nodes, and must not call into the driver. Exceptions go back to the writer.
        /// </summary>
        public event Action<string, object> Written;

        #region Registry
        /// <summary>A new, empty store for <paramref name="url"/>, replacing any earlier one (open sessions keep the old).</summary>
        public static NodeStore Create(string url)
        {
            NodeStore store = new NodeStore(url);
            lock (s_registryLock)
                s_stores[Key(url)] = store;
            return store;
        }

        /// <summary>The store for <paramref name="url"/>, or null if there is none (a session to it fails).</summary>
        public static NodeStore Find(string url)
        {
            NodeStore store;
            lock (s_registryLock)
                return s_stores.TryGetValue(Key(url), out store) ? store : null;
        }

        public static void Remove(string url)
        {
            lock (s_registryLock)
                s_stores.Remove(Key(url));
        }

        private static string Key(string url)
        {
            return (url ?? string.Empty).Trim().TrimEnd('/');
        }
        #endregion

        #region Device side
        /// <summary>Adds (or redefines) a node holding values of <paramref name="type"/>; null gives the type's default.</summary>
        public void Declare(string nodeId, Type type, object initial)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            NodeId id = ParseDeclared(nodeId);
            object value = initial == null ? DefaultOf(type) : ConvertOrThrow(initial, type, nodeId);
            lock (m_lock)
            {
                Node node;
                if (!m_nodes.TryGetValue(id, out node))
                {
                    node = new Node();
                    m_nodes.Add(id, node);
                }
                node.Type = type;
                Store(id, node, value, true);
            }
        }

        /// <summary>Sets a declared node, converted to its type; monitored items get the change if the value differs.</summary>
        public void Set(string nodeId, object value)
        {
            NodeId id = ParseDeclared(nodeId);
            lock (m_lock)
            {
                Node node = Find(id, nodeId);
                Store(id, node, ConvertOrThrow(value, node.Type, nodeId), false);
            }
        }

        /// <summary>The value of a declared node.</summary>
        public object Get(string nodeId)
        {
            NodeId id = ParseDeclared(nodeId);
            lock (m_lock)
                return Find(id, nodeId).Value;
        }
        #endregion

        #region Client side (Session, Subscription)
        internal StatusCode Write(NodeId nodeId, object value)
        {
            object stored;
            lock (m_lock)
            {
                if (nodeId == null || nodeId.IsNullNodeId)
                    return StatusCodes.BadNodeIdInvalid;
                Node node;
                if (!m_nodes.TryGetValue(nodeId, out node))
                    return StatusCodes.BadNodeIdUnknown;
                StatusCode status = ConvertTo(value, node.Type, out stored);
                if (StatusCode.IsBad(status))
                    return status;
                Store(nodeId, node, stored, false);
            }
            Action<string, object> written = Written;
            if (written != null)
                written(nodeId.ToString(), stored);
            return StatusCodes.Good;
        }

        internal DataValue Read(NodeId nodeId)
        {
            lock (m_lock)
            {
                if (nodeId == null || nodeId.IsNullNodeId)
                    return new DataValue { StatusCode = StatusCodes.BadNodeIdInvalid };
                Node node;
                if (!m_nodes.TryGetValue(nodeId, out node))
                    return new DataValue { StatusCode = StatusCodes.BadNodeIdUnknown };
                return NewDataValue(node.Value);
            }
        }

        /// <summary>Starts reporting the item's node to it; its current value first, if the node exists.</summary>
        internal void Attach(MonitoredItem item)
        {
            NodeId id = item.StartNodeId;
            if (id == null || id.IsNullNodeId)
                return;
            lock (m_lock)
            {
                List<MonitoredItem> items;
                if (!m_monitors.TryGetValue(id, out items))
                {
                    items = new List<MonitoredItem>();
                    m_monitors.Add(id, items);
                }
                items.Add(item);
                item.AttachedNodeId = id;

                Node node;
                if (m_nodes.TryGetValue(id, out node))
                    item.Enqueue(NewDataValue(node.Value));
            }
        }

        internal void Detach(MonitoredItem item)
        {
            lock (m_lock)
            {
                List<MonitoredItem> items;
                if (item.AttachedNodeId != null && m_monitors.TryGetValue(item.AttachedNodeId, out items))
                    items.Remove(item);
                item.AttachedNodeId = null;
            }
        }
        #endregion

        #region Helpers
        // Called under m_lock.
        private void Store(NodeId id, Node node, object value, bool always)
        {
            bool changed = always || !Equals(node.Value, value);
            node.Value = value;
            if (!changed)
                return;
            List<MonitoredItem> items;
            if (m_monitors.TryGetValue(id, out items))
            {
                foreach (MonitoredItem item in items)
                    item.Enqueue(NewDataValue(value));
            }
        }

        private Node Find(NodeId id, string text)
        {
            Node node;
            if (!m_nodes.TryGetValue(id, out node))
                throw new KeyNotFoundException("Node not declared: " + text);
            return node;
        }

        private static NodeId ParseDeclared(string text)
        {
            NodeId id = new NodeId(text);
            if (id.IsNullNodeId)
                throw new ArgumentException("Empty node id.", "nodeId");
            return id;
        }

        private static DataValue NewDataValue(object value)
        {
            DateTime now = DateTime.UtcNow;
            return new DataValue { Value = value, StatusCode = StatusCodes.Good, SourceTimestamp = now, ServerTimestamp = now };
        }

        private static object DefaultOf(Type type)
        {
            if (type == typeof(string))
                return string.Empty;
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        private static object ConvertOrThrow(object value, Type type, string nodeId)
        {
            object result;
            StatusCode status = ConvertTo(value, type, out result);
            if (StatusCode.IsBad(status))
                throw new ArgumentException(string.Format("{0}: cannot store {1} as {2} ({3}).", nodeId, value, type.Name, status));
            return result;
        }

        /// <summary>
        /// Converts a written value to the node's type, as a lenient server would: numbers to Boolean (non-zero is
        /// true), between numeric types, to and from text. A negative integer goes into an unsigned type of the same
        /// width (and back) with its bits kept, so an Int16 word fits a UInt16 node.
        /// </summary>
        internal static StatusCode ConvertTo(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
                return type.IsValueType ? StatusCodes.BadTypeMismatch : StatusCodes.Good;
            if (type.IsInstanceOfType(value))
            {
                result = value;
                return StatusCodes.Good;
            }
            try
            {
                if (type == typeof(bool))
                {
                    string text = value as string;
                    if (text == null)
                        result = Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
                    else if (text.Trim() == "1" || text.Trim() == "0")
                        result = text.Trim() == "1";
                    else
                        result = bool.Parse(text);
                    return StatusCodes.Good;
                }
                if (type == typeof(string))
                {
                    result = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return StatusCodes.Good;
                }
                result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return StatusCodes.Good;
            }
            catch (OverflowException)
            {
                int width = IntegerWidth(type);
                if (width > 0 && width == IntegerWidth(value.GetType()))
                {
                    result = Reinterpret(value, type, width);
                    return StatusCodes.Good;
                }
                return StatusCodes.BadOutOfRange;
            }
            catch (Exception)
            {
                return StatusCodes.BadTypeMismatch;
            }
        }

        private static int IntegerWidth(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                    return 8;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    return 16;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    return 32;
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return 64;
                default:
                    return 0;
            }
        }

        private static object Reinterpret(object value, Type type, int width)
        {
            ulong bits = value is ulong ? (ulong)value : unchecked((ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (width < 64)
                bits &= (1UL << width) - 1;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte: return unchecked((sbyte)bits);
                case TypeCode.Byte: return unchecked((byte)bits);
                case TypeCode.Int16: return unchecked((short)bits);
                case TypeCode.UInt16: return unchecked((ushort)bits);
                case TypeCode.Int32: return unchecked((int)bits);
                case TypeCode.UInt32: return unchecked((uint)bits);
                case TypeCode.Int64: return unchecked((long)bits);
                default: return bits;
            }
        }
        #endregion
    }
}
