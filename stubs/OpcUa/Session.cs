// Stand-in for the OPC UA client library (namespaces Opc.Ua / Opc.Ua.Client), in-process, for the tests:
// the client session. Session.Create opens a session on the NodeStore registered for the endpoint's URL (and fails
// when there is none); Read and Write go straight to the store; subscriptions deliver the store's changes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Opc.Ua.Client
{
    public interface ISession
    {
        double SessionTimeout { get; }

        int KeepAliveInterval { get; set; }

        bool KeepAliveStopped { get; }

        Task<StatusCode> CloseAsync();
    }

    public delegate void KeepAliveEventHandler(ISession session, KeepAliveEventArgs e);

    public class KeepAliveEventArgs : EventArgs
    {
        public KeepAliveEventArgs(ServiceResult status)
        {
            Status = status;
        }

        public ServiceResult Status { get; }
    }

    public static class CoreClientUtils
    {
        /// <summary>No discovery here: the endpoint is the URL itself.</summary>
        public static EndpointDescription SelectEndpoint(string discoveryUrl, bool useSecurity)
        {
            return new EndpointDescription(discoveryUrl);
        }
    }

    public class Session : ISession
    {
        private readonly object m_lock = new object();
        private readonly List<Subscription> m_subscriptions = new List<Subscription>();
        private volatile bool m_connected = true;

        private Session(NodeStore store, string sessionName, double sessionTimeout)
        {
            Store = store;
            SessionName = sessionName;
            SessionTimeout = sessionTimeout;
            KeepAliveInterval = 5000;
            DefaultSubscription = new Subscription();
            NamespaceUris = new NamespaceTable();
        }

        /// <summary>A completed task with the session, or a faulted one (BadNotConnected) if no store has the URL.</summary>
        public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint,
            bool updateBeforeConnect, string sessionName, uint sessionTimeout, IUserIdentity identity,
            IList<string> preferredLocales)
        {
            string url = endpoint == null ? null : endpoint.EndpointUrl;
            NodeStore store = NodeStore.Find(url);
            if (store == null)
            {
                return Task.FromException<Session>(new ServiceResultException(
                    new ServiceResult(StatusCodes.BadNotConnected, "No server at " + url)));
            }
            return Task.FromResult(new Session(store, sessionName, sessionTimeout));
        }

        internal NodeStore Store { get; }

        public string SessionName { get; }

        public bool Connected
        {
            get { return m_connected; }
        }

        public double SessionTimeout { get; }

        public int KeepAliveInterval { get; set; }

        public bool KeepAliveStopped
        {
            get { return false; }
        }

        // Never raised: the in-process server does not go away under an open session.
#pragma warning disable CS0067
        public event KeepAliveEventHandler KeepAlive;
#pragma warning restore CS0067

        /// <summary>The settings a new subscription copies.</summary>
        public Subscription DefaultSubscription { get; }

        public NamespaceTable NamespaceUris { get; }

        public bool AddSubscription(Subscription subscription)
        {
            lock (m_lock)
            {
                if (subscription == null || m_subscriptions.Contains(subscription))
                    return false;
                subscription.Session = this;
                m_subscriptions.Add(subscription);
                return true;
            }
        }

        /// <summary>Stops the subscription's deliveries and detaches it.</summary>
        public bool RemoveSubscription(Subscription subscription)
        {
            lock (m_lock)
            {
                if (subscription == null || !m_subscriptions.Remove(subscription))
                    return false;
            }
            subscription.Delete();
            subscription.Session = null;
            return true;
        }

        public StatusCode Close()
        {
            Subscription[] subscriptions;
            lock (m_lock)
            {
                m_connected = false;
                subscriptions = m_subscriptions.ToArray();
                m_subscriptions.Clear();
            }
            foreach (Subscription subscription in subscriptions)
            {
                subscription.Delete();
                subscription.Session = null;
            }
            return StatusCodes.Good;
        }

        public Task<StatusCode> CloseAsync()
        {
            return Task.FromResult(Close());
        }

        /// <summary>Writes each value, converted to its node's type: Good, or a Bad code for that item.</summary>
        public ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite,
            out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            CheckConnected();
            results = new StatusCodeCollection();
            diagnosticInfos = new DiagnosticInfoCollection();
            foreach (WriteValue item in nodesToWrite)
            {
                if (item == null || item.AttributeId != Attributes.Value)
                    results.Add(StatusCodes.BadAttributeIdInvalid);
                else
                    results.Add(Store.Write(item.NodeId, item.Value == null ? null : item.Value.Value));
            }
            return new ResponseHeader();
        }

        /// <summary>Reads each node: its value with Good, or an empty value with a Bad code.</summary>
        public ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn,
            ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            CheckConnected();
            results = new DataValueCollection();
            diagnosticInfos = new DiagnosticInfoCollection();
            foreach (ReadValueId item in nodesToRead)
            {
                if (item == null || item.AttributeId != Attributes.Value)
                    results.Add(new DataValue { StatusCode = StatusCodes.BadAttributeIdInvalid });
                else
                    results.Add(Store.Read(item.NodeId));
            }
            return new ResponseHeader();
        }

        /// <summary>Reads one node; throws ServiceResultException for a Bad result.</summary>
        public DataValue ReadValue(NodeId nodeId)
        {
            CheckConnected();
            DataValue value = Store.Read(nodeId);
            if (StatusCode.IsBad(value.StatusCode))
                throw new ServiceResultException(new ServiceResult(value.StatusCode));
            return value;
        }

        /// <summary>The store has no node hierarchy: there is nothing below any node.</summary>
        public ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, NodeId nodeToBrowse,
            uint maxResultsToReturn, BrowseDirection browseDirection, NodeId referenceTypeId, bool includeSubtypes,
            uint nodeClassMask, out byte[] continuationPoint, out ReferenceDescriptionCollection references)
        {
            CheckConnected();
            continuationPoint = null;
            references = new ReferenceDescriptionCollection();
            return new ResponseHeader();
        }

        private void CheckConnected()
        {
            if (!m_connected)
                throw new ServiceResultException(new ServiceResult(StatusCodes.BadSessionClosed));
        }
    }
}
