// Stand-in for the OPC UA client library (namespaces Opc.Ua / Opc.Ua.Client), in-process, for the tests:
// node ids and the browse types, with the members the plug-in calls.
using System;
using System.Collections.Generic;

namespace Opc.Ua
{
    /// <summary>
    /// A node id written as "ns=&lt;index&gt;;s=&lt;name&gt;" (also "i=", "g=", "b=" ids; no "ns=" means namespace 0, no
    /// type prefix means a string id). Parsing never throws; null or "" gives a null node id. Equal by value.
    /// </summary>
    public class NodeId : IEquatable<NodeId>
    {
        public NodeId(string text)
        {
            IdType = 's';
            Identifier = string.Empty;
            if (string.IsNullOrWhiteSpace(text))
                return;

            string rest = text.Trim();
            if (rest.StartsWith("ns=", StringComparison.Ordinal))
            {
                int end = rest.IndexOf(';');
                ushort index;
                if (end > 3 && ushort.TryParse(rest.Substring(3, end - 3), out index))
                {
                    NamespaceIndex = index;
                    rest = rest.Substring(end + 1);
                }
            }
            if (rest.Length >= 2 && rest[1] == '=' && "sigb".IndexOf(rest[0]) >= 0)
            {
                IdType = rest[0];
                rest = rest.Substring(2);
            }
            Identifier = rest;
        }

        public ushort NamespaceIndex { get; }

        /// <summary>'s' string, 'i' numeric, 'g' guid, 'b' opaque.</summary>
        public char IdType { get; }

        public string Identifier { get; }

        public bool IsNullNodeId
        {
            get { return Identifier.Length == 0; }
        }

        public static implicit operator NodeId(string text)
        {
            return text == null ? null : new NodeId(text);
        }

        public bool Equals(NodeId other)
        {
            return other != null && NamespaceIndex == other.NamespaceIndex && IdType == other.IdType &&
                   Identifier == other.Identifier;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NodeId);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(NamespaceIndex, IdType, Identifier);
        }

        public override string ToString()
        {
            string id = IdType + "=" + Identifier;
            return NamespaceIndex == 0 ? id : "ns=" + NamespaceIndex + ";" + id;
        }
    }

    public class ExpandedNodeId
    {
        public ExpandedNodeId(NodeId nodeId)
        {
            InnerNodeId = nodeId;
        }

        public NodeId InnerNodeId { get; }

        /// <summary>True for a node on another server; never the case here.</summary>
        public bool IsAbsolute
        {
            get { return false; }
        }

        public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable)
        {
            return nodeId == null ? null : nodeId.InnerNodeId;
        }

        public override string ToString()
        {
            return InnerNodeId == null ? string.Empty : InnerNodeId.ToString();
        }
    }

    public class NamespaceTable
    {
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId HierarchicalReferences = new NodeId("i=33");
    }

    public enum BrowseDirection
    {
        Forward = 0,
        Inverse = 1,
        Both = 2
    }

    [Flags]
    public enum NodeClass
    {
        Unspecified = 0,
        Object = 1,
        Variable = 2,
        Method = 4
    }

    public class ViewDescription
    {
    }

    public class LocalizedText
    {
        public LocalizedText(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public override string ToString()
        {
            return Text;
        }
    }

    public class ReferenceDescription
    {
        public LocalizedText DisplayName { get; set; }

        public ExpandedNodeId NodeId { get; set; }
    }

    public class ReferenceDescriptionCollection : List<ReferenceDescription>
    {
    }
}
