// Stand-in for the OPC UA client library (namespaces Opc.Ua / Opc.Ua.Client), in-process, for the tests:
// subscriptions and monitored items. Create (after Session.AddSubscription) queues each item's current value, then
// every change of its node; a publisher thread of the subscription raises the items' Notification every
// PublishingInterval ms, never on the thread that wrote. Exceptions thrown by handlers are ignored.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Opc.Ua.Client
{
    public delegate void MonitoredItemNotificationEventHandler(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e);

    public class MonitoredItemNotificationEventArgs : EventArgs
    {
        public MonitoredItemNotificationEventArgs(object notificationValue)
        {
            NotificationValue = notificationValue;
        }

        /// <summary>A MonitoredItemNotification with the newest value.</summary>
        public object NotificationValue { get; }
    }

    public class MonitoredItem
    {
        private const int MaxQueueSize = 100;

        private readonly object m_lock = new object();
        private readonly List<DataValue> m_queue = new List<DataValue>();
        private bool m_notify;

        public MonitoredItem()
        {
            SamplingInterval = -1;
        }

        public string DisplayName { get; set; }

        public NodeId StartNodeId { get; set; }

        /// <summary>Carried only: every change is queued, whatever the interval.</summary>
        public int SamplingInterval { get; set; }

        public event MonitoredItemNotificationEventHandler Notification;

        /// <summary>Returns the values queued since the last call, oldest first, and empties the queue.</summary>
        public IList<DataValue> DequeueValues()
        {
            lock (m_lock)
            {
                List<DataValue> values = new List<DataValue>(m_queue);
                m_queue.Clear();
                return values;
            }
        }

        /// <summary>The node the store reports to this item (set by NodeStore.Attach).</summary>
        internal NodeId AttachedNodeId { get; set; }

        internal void Enqueue(DataValue value)
        {
            lock (m_lock)
            {
                m_queue.Add(value);
                if (m_queue.Count > MaxQueueSize)
                    m_queue.RemoveAt(0);
                m_notify = true;
            }
        }

        /// <summary>Raises Notification once if values came since the last time (publisher thread).</summary>
        internal void Publish()
        {
            DataValue newest;
            lock (m_lock)
            {
                if (!m_notify)
                    return;
                m_notify = false;
                newest = m_queue.Count > 0 ? m_queue[m_queue.Count - 1] : null;
            }
            MonitoredItemNotificationEventHandler handlers = Notification;
            if (handlers == null)
                return;
            MonitoredItemNotificationEventArgs args =
                new MonitoredItemNotificationEventArgs(new MonitoredItemNotification { Value = newest });
            foreach (MonitoredItemNotificationEventHandler handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(this, args);
                }
                catch (Exception)
                {
                    // A handler's fault is its own; delivery goes on.
                }
            }
        }
    }

    public class Subscription
    {
        private readonly object m_lock = new object();
        private readonly List<MonitoredItem> m_items = new List<MonitoredItem>();
        private Thread m_publisher;
        private ManualResetEvent m_stop;

        public Subscription()
        {
            PublishingEnabled = true;
            PublishingInterval = 1000;
            KeepAliveCount = 10;
            LifetimeCount = 1000;
        }

        /// <summary>A subscription with the settings of <paramref name="template"/> and no items.</summary>
        public Subscription(Subscription template)
            : this()
        {
            if (template != null)
            {
                PublishingEnabled = template.PublishingEnabled;
                PublishingInterval = template.PublishingInterval;
                KeepAliveCount = template.KeepAliveCount;
                LifetimeCount = template.LifetimeCount;
            }
        }

        public bool PublishingEnabled { get; set; }

        public int PublishingInterval { get; set; }

        public uint KeepAliveCount { get; set; }

        public uint LifetimeCount { get; set; }

        /// <summary>The session it was added to; null before AddSubscription and after removal.</summary>
        public Session Session { get; internal set; }

        /// <summary>Adds items; once the subscription is created they are monitored at once.</summary>
        public void AddItems(IEnumerable<MonitoredItem> items)
        {
            lock (m_lock)
            {
                foreach (MonitoredItem item in items)
                {
                    m_items.Add(item);
                    if (m_publisher != null)
                        Session.Store.Attach(item);
                }
            }
        }

        /// <summary>Starts monitoring the items and the publisher thread.</summary>
        public void Create()
        {
            lock (m_lock)
            {
                Session session = Session;
                if (session == null)
                    throw new InvalidOperationException("The subscription has not been added to a session.");
                if (!session.Connected)
                    throw new ServiceResultException(new ServiceResult(StatusCodes.BadSessionClosed));
                if (m_publisher != null)
                    return;

                foreach (MonitoredItem item in m_items)
                    session.Store.Attach(item);

                ManualResetEvent stop = new ManualResetEvent(false);
                m_stop = stop;
                m_publisher = new Thread(() => PublishLoop(stop));
                m_publisher.IsBackground = true;
                m_publisher.Name = "OPC UA publisher";
                m_publisher.Start();
            }
        }

        /// <summary>Stops delivery (waits for the publisher unless called on it) and detaches the items.</summary>
        internal void Delete()
        {
            Thread publisher;
            lock (m_lock)
            {
                publisher = m_publisher;
                if (publisher == null)
                    return;
                m_stop.Set();
                m_publisher = null;
                foreach (MonitoredItem item in m_items)
                    Session.Store.Detach(item);
            }
            if (publisher != Thread.CurrentThread)
                publisher.Join(2000);
        }

        private void PublishLoop(ManualResetEvent stop)
        {
            while (!stop.WaitOne(Math.Max(1, PublishingInterval)))
            {
                if (!PublishingEnabled)
                    continue;
                MonitoredItem[] items;
                lock (m_lock)
                    items = m_items.ToArray();
                foreach (MonitoredItem item in items)
                {
                    if (stop.WaitOne(0))
                        return;
                    item.Publish();
                }
            }
        }
    }
}
