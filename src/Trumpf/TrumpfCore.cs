/*
 * Drives a laser over OPC UA. Open builds a client session with user credentials, subscribes to
 * two device nodes, and walks the node tree under the Device node, writing each name to debug
 * output. Subscription notifications keep the latest good value as a string in one field,
 * whichever item reported it. LaserOff selects a device program by writing a program-number node
 * and turns the write status into an int code, while most other ILaser members throw
 * NotImplementedException.
 */
using Opc.Ua;
using Opc.Ua.Client;
using System;
using System.Collections.Generic;

namespace TalnoTec.Trumpf
{
    public class TrumpfCore : ILaser
    {
        private readonly Aurora.Api.Logger log = new Aurora.Api.Logger("TrumpfCore");
        /// <summary>
        /// Set by CreateSession and cleared by DisConnect; LaserOn, LaserOff and node browsing use
        /// it without a null check, so Open has to succeed first.
        /// </summary>
        private Session _session = null;
        /// <summary>
        /// Replaced by each CreateSubScription call; the previous one is dropped only when the
        /// session's RemoveSubscription reports success.
        /// </summary>
        private Subscription _subscription = null;
        private string strServerAddress = "opc.tcp://172.29.3.1:4840";
        private string strID = "060";
        private string strPW = "YOUR_PASSWORD";
        /// <summary>
        /// Latest good value from either monitored item, written from the notification callback; it
        /// stays null until the first good notification arrives.
        /// </summary>
        private string retMonitoring = null;

        /// <summary>
        /// The endpoint and credentials come from the fields above, not from Config. Returns -2000
        /// when CreateSession reports no session and 0 otherwise.
        /// </summary>
        public int Open(LaserConfig Config)
        {
            if (!CreateSession())
            {
                log.I("Session Create Fail", "Open");
                return -2000;
            }
            else
            {
                // CreateSubScription either returns true or throws, so Open continues to the
                // browse unless an exception leaves it.
                if (!(CreateSubScription()))
                {
                }
                // Only prints the node tree under the Device node and stores nothing in fields.
                ExplorerNodes(new NodeId("ns=2;s=Device"));
                

                _subscription = new Subscription(_session.DefaultSubscription) { PublishingEnabled = true, PublishingInterval = 50 };
               
                return 0;
            }
        }

        /// <summary>
        /// Registers a subscription that publishes every 50 ms with two monitored items: an input
        /// word sampled every 100 ms and the operating-hours counter sampled every 2000 ms, both
        /// routed to OnNotificationRead. The items are added and the subscription is attached to
        /// the session before Create sends it to the server.
        /// </summary>
        private bool CreateSubScription()
        {
            // On a repeat call, the earlier subscription is removed from the session first.
            if (_subscription != null)
            {
                if (_session.RemoveSubscription(_subscription)) _subscription = null;
            }

            _subscription = new Subscription(_session.DefaultSubscription) { PublishingEnabled = true, PublishingInterval = 50 };

            // 모니터링할 노드 리스트
            var nodes = new List<MonitoredItem>();
            nodes.Add(new MonitoredItem() { DisplayName = "Word 03", StartNodeId = "ns=2;s=Activation.MPI-Slot01.Input.Word03", SamplingInterval = 100 });
            nodes.Add(new MonitoredItem() { DisplayName = "Word 03", StartNodeId = "ns=2;s=PDCounter.OperatingHours", SamplingInterval = 2000 });

            nodes.ForEach(i => i.Notification += OnNotificationRead);
            _subscription.AddItems(nodes);
            _session.AddSubscription(_subscription);
            _subscription.Create();

            return true;
        }

        /// <summary>
        /// Drains every value queued on the item and keeps the last one with good status; bad
        /// values are skipped, so retMonitoring keeps its earlier value when none are good.
        /// </summary>
        private void OnNotificationRead(MonitoredItem item, MonitoredItemNotificationEventArgs e)
        {
            try
            {

                foreach (var val in item.DequeueValues())
                {
                    if (StatusCode.IsGood(val.StatusCode))
                    {
                        retMonitoring = val.Value.ToString();
                    }
                }

            }
            catch (Exception er)
            {
                throw er;
            }
        }

        /// <summary>
        /// Builds the client configuration in code, with a 15 s operation timeout, a 60 s default
        /// session timeout and untrusted certificates not auto-accepted. It then selects a secured
        /// endpoint for the server address and opens a session with the user name and password
        /// fields. Reading Result blocks until Session.Create finishes or throws.
        /// </summary>
        private bool CreateSession()
        {
            #region Application configuration object
            var config = new ApplicationConfiguration()
            {
                ApplicationName = "TrumpfOpcUaClient",
                ApplicationType = ApplicationType.Client,
                SecurityConfiguration = new SecurityConfiguration
                {
                    ApplicationCertificate = new CertificateIdentifier
                    {
                    },
                    AutoAcceptUntrustedCertificates = false
                },
                TransportQuotas = new TransportQuotas
                {
                    OperationTimeout = 15000
                },
                ClientConfiguration = new ClientConfiguration
                {
                    DefaultSessionTimeout = 60000,
                }
            };
            config.Validate(ApplicationType.Client);
            #endregion

            var endpointDescription = CoreClientUtils.SelectEndpoint(strServerAddress, true);
            var endpoint = new ConfiguredEndpoint(null, endpointDescription, EndpointConfiguration.Create(config));
            var userIdentity = new UserIdentity(strID, strPW);
            _session = Session.Create(config, endpoint, false, "TrumpfLaserSession", 60000, userIdentity, null).Result;
            // A bad keep-alive status from then on closes the session through SessionKeepAlive.
            _session.KeepAlive += SessionKeepAlive;

            if (_session == null)
                return false;

            return true;
        }

        /// <summary>
        /// Blocks until the close completes; _session still refers to the closed session
        /// afterwards.
        /// </summary>
        private void SessionKeepAlive(ISession session, KeepAliveEventArgs e)
        {
            if (ServiceResult.IsBad(e.Status))
            { session.CloseAsync().Wait(); }
        }

        /// <summary>
        /// Only a session that reports itself connected is closed and cleared, and the close is
        /// started without waiting for it.
        /// </summary>
        public void DisConnect()
        {
            if (_session != null)
            {
                if (_session.Connected)
                {
                    _session.CloseAsync();
                    _session = null;
                }
            }
        }

        public void ExplorerNodes(NodeId startNode)
        {
            BrowseTree(_session, startNode, 0);
        }

        /// <summary>
        /// Depth-first walk with no result limit that follows forward hierarchical references and
        /// their subtypes. Each child is printed indented two spaces per level; for example, a node
        /// two levels down prints four spaces, then " &gt;&gt; ", its display name and "(NodeId:
        /// ...)".
        /// </summary>
        private void BrowseTree(Session session, NodeId nodeId, int level)
        {
            // 현재 노드의 자식 노드들 가져오기
            ReferenceDescriptionCollection refCollection;
            byte[] continuation;
            session.Browse(null, null, nodeId, 0, BrowseDirection.Forward, ReferenceTypeIds.HierarchicalReferences, true, 3, out continuation, out refCollection);

            foreach (var reference in refCollection)
            {
                // 레벨에 따라 들여쓰기 표시
                var msg = string.Format("{0} >> {1} (NodeId: {2})", new string(' ', level * 2), reference.DisplayName.Text, reference.NodeId);
                System.Diagnostics.Debug.WriteLine(msg);

                // 외부로 나가지만 않으면 재귀 호출
                if (!reference.NodeId.IsAbsolute)
                    BrowseTree(session, ExpandedNodeId.ToNodeId(reference.NodeId, session.NamespaceUris), level + 1);
            }
        }

        /// <summary>
        /// True only while a session exists and reports itself connected.
        /// </summary>
        public bool GetConnected()
        {
            return _session != null && _session.Connected;
        }

        public string GetControlMode()
        {
            throw new NotImplementedException();
        }

        public bool GetControlModeSetStatus()
        {
            throw new NotImplementedException();
        }

        public string GetData(int nTarget)
        {
            throw new NotImplementedException();
        }

        public bool GetEmissionStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetInitCommunication()
        {
            throw new NotImplementedException();
        }

        public bool GetLaserError()
        {
            throw new NotImplementedException();
        }

        public bool GetLaserReady()
        {
            throw new NotImplementedException();
        }

        public bool GetLaserResetSetBitStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetLaserStartSetBitStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetPilotLaserSetBitStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetPilotLaserStatus()
        {
            throw new NotImplementedException();
        }

        public string GetPowerCenter()
        {
            throw new NotImplementedException();
        }

        public string GetPowerRing()
        {
            throw new NotImplementedException();
        }

        public bool GetStartLaserSetBitStatus()
        {
            throw new NotImplementedException();
        }

        public bool GetWariningStatus()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Writes the program number as an int to the program input word. Returns 0 when the server
        /// accepts the write and -4000000 when the result status is bad.
        /// </summary>
        public int LaserOff()
        {
            int value = 5; // Laser 종료 프로그램 번호
            //프로그램 번호를 변경합니다.
            WriteValue laserOffWrite = new WriteValue()
            {
                NodeId = new NodeId("ns=2;s=Activation.MPI-Slot01.Input.Word01.PROGRAM_No"),
                AttributeId = Attributes.Value,
                Value = new DataValue()
                {
                    Value = value,
                    StatusCode = StatusCodes.Good,
                    ServerTimestamp = DateTime.MinValue,
                    SourceTimestamp = DateTime.MinValue
                }
            };

            //장비에 쓰기(ProgramNumber의 설정값 변경)
            WriteValueCollection writes = new WriteValueCollection { laserOffWrite };
         
            _session.Write(null, writes, out StatusCodeCollection results, out DiagnosticInfoCollection diag);
            // results holds one status per write in request order, so index 0 belongs to the
            // single write.
            return StatusCode.IsBad(results[0]) ? -4000000 : 0;
        }

        /// <summary>
        /// Reads the nominal pulse power node and discards the value, returning 0 whether the read
        /// succeeds or throws.
        /// </summary>
        public int LaserOn()
        {
            try
            {
                DataValue value = _session.ReadValue(new NodeId("ns=2;s=PulseData.PulsePowerNominal"));

            }
            catch (Exception) 
            {
                return 0;
            }
            return 0;
        }

        public int PilotLaserOff()
        {
            throw new NotImplementedException();
        }

        public int PilotLaserOn()
        {
            throw new NotImplementedException();
        }

        public int SetData(int nTarget, int value)
        {
            throw new NotImplementedException();
        }
    }
}
