/*
 * Controls a laser source through an OPC UA server by writing command nodes and watching status
 * nodes. The constructor fills two 100-entry tables, ReadNode for status and WriteNode for
 * commands. ConnectServer opens the session, and RegistReadNodes subscribes to each configured
 * entry so that two notification handlers keep cached values in those tables. Open starts a thread
 * that runs the step machine held in nSequence: LaserOn, LaserOff and the pilot methods only pick
 * a first step, and the thread then writes bits and waits, with timeouts, for cached feedback.
 * Reads and writes on the session are serialized by sessionLock, and a last group of methods
 * batches named parameter writes.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Opc.Ua;
using Opc.Ua.Client;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace TalnoTec.Trumpf
{
    /// <summary>
    /// Implements ILaser. The base constructor receives the device id, simulation flag and protocol
    /// type, while the OPC UA session, subscription, node tables and sequence thread are all held
    /// in this class.
    /// </summary>
    public class LaserTruFiber : SocketConn, ILaser
    {
        /// <summary>
        /// Simulation flag. When it is set, UpdatesDatasIfChanged, GetLaserReady and
        /// GetProgramCompleted return true at once without touching the server.
        /// </summary>
        private bool _IsSimul;
        /// <summary>
        /// Current step of the sequence thread. Public command methods set a start step from the
        /// caller's thread, and TruFiberThread_Seq advances it on each 20 ms pass until it returns
        /// to SEQ_NONE.
        /// </summary>
        private eSeqStep nSequence = eSeqStep.SEQ_NONE;
        /// <summary>
        /// Outcome read by callers. Sequences set a *_STEP value when they start, and most set
        /// READY, INFO_CHANGE, NONE or ERROR when they end; laser off and pilot off leave their
        /// step value in place. The idle fault check in the thread can set ERROR at any time.
        /// </summary>
        public eLaserStatus nLaserStatus = eLaserStatus.STATUS_NONE;
        /// <summary>
        /// True only while a session object exists and reports itself connected. SetData, SetDWord
        /// and SetMultiWord return 0 without writing while this is false.
        /// </summary>
        public bool IsConnect => _session == null ? false : _session.Connected;
        /// <summary>
        /// Created by ConnectServer and replaced on each reconnect. All Read and Write requests on
        /// it are made under sessionLock.
        /// </summary>
        private Session _session = null;
        /// <summary>
        /// Single subscription that carries every monitored read and write node. RegistReadNodes
        /// removes the previous subscription from the session before it builds a new one.
        /// </summary>
        private Subscription _subscription = null;

        /// <summary>
        /// Filled by BrowseTree. Each recursive level overwrites it, so after ExplorerNodes returns
        /// it holds the children of the last node browsed.
        /// </summary>
        public ReferenceDescriptionCollection references;
        /// <summary>
        /// Endpoint URL and user credentials that ConnectServer uses to select an endpoint and to
        /// build the user name identity.
        /// </summary>
        public string strServerAddress = "opc.tcp://203.0.113.1:4840";
        public string strID = "060";
        public string strPW = "<password>";
        /// <summary>
        /// Set while ReconnectServer runs, so that further failing keep-alive callbacks do not
        /// start a second reconnect on top of the first.
        /// </summary>
        private bool _isReconnecting = false;

        /// <summary>
        /// When true, the laser-on sequence also raises PSTART_STATICAL and waits for PROG_ACTIVE,
        /// and the ready and emission getters test PROG_ACTIVE. When false, the sequence stops at
        /// LASER_READY and the getters test that bit. SetIsSeqRunning changes it.
        /// </summary>
        public bool AutoProgramStart { get; set; } = true;
        /// <summary>
        /// Sequence thread. Open starts it, and DisConnect stops it by setting m_bStopSeq and then
        /// joining it.
        /// </summary>
        private Thread m_threadTruFiberSeq = null;
        /// <summary>
        /// Volatile, so the sequence thread sees DisConnect's stop request on its next loop test
        /// without needing a lock.
        /// </summary>
        private volatile bool m_bStopSeq = false;
        /// <summary>
        /// Start time of the current wait step. Each step resets it when it issues a command, so
        /// its timeout counts from that moment and not from the start of the sequence.
        /// </summary>
        private DateTime dtCheckTime = DateTime.Now;

        /// <summary>
        /// Node id lists built by the constructor only when isCallBack is false. They hold each
        /// configured entry whose IsCallBack flag is 0, in table order and in the form that
        /// ReadNodeListValue takes.
        /// </summary>
        private List<Opc.Ua.NodeId> readNodeIdList = null;
        private List<Opc.Ua.NodeId> writeNodeIdList = null;

        /// <summary>
        /// Indexed by csReadNodeNo and csWriteNodeNo constants. Entries with nExist 1 are
        /// configured and subscribed, and they keep the last notified value in nRet, dRet, n16Ret,
        /// n32Ret, n64Ret or strRet, chosen by nNodeType.
        /// </summary>
        public sNodeInfo[] ReadNode = new sNodeInfo[100];
        public sNodeInfo[] WriteNode = new sNodeInfo[100];

        /// <summary>
        /// readNodeLock guards cached ReadNode values against OnNotificationRead, and writeNodeLock
        /// does the same for WriteNode against OnNotificationWrite. The two locks are independent,
        /// so a write-node update never waits on a read-node getter.
        /// </summary>
        protected readonly object readNodeLock = new object();
        protected readonly object writeNodeLock = new object();
        /// <summary>
        /// Held for the whole network round trip of each Read or Write, so one slow request on any
        /// thread delays every other session request until it returns.
        /// </summary>
        protected readonly object sessionLock = new object();

        /// <summary>
        /// slotNo is appended after "MPI-Slot0" in every slot-based node path. isCallBack only sets
        /// each entry's IsCallBack flag and decides whether the node id lists are built.
        /// </summary>
        public LaserTruFiber(string deviceid, bool isSimul, string slotNo, SocketProtocol type, bool isCallBack = false) : base(deviceid, isSimul, type)
        {
            this._IsSimul = isSimul;
            nLaserStatus = eLaserStatus.STATUS_NONE;
            nSequence = eSeqStep.SEQ_NONE;
            // Gives all 100 entries of both tables their defaults: not configured, scale factor 1
            // and priority 1. RegistReadNodes turns priority 1 into a 200 ms sampling interval.
            // The entries set up below override only the fields they need.
            for (int i = 0; i < 100; i++)
            {
                ReadNode[i].nExist = 0;
                ReadNode[i].IsCallBack = (isCallBack) ? 1 : 0;
                ReadNode[i].nDigit = 1;
                ReadNode[i].priority = 1;

                WriteNode[i].nExist = 0;
                WriteNode[i].IsCallBack = (isCallBack) ? 1 : 0;
                WriteNode[i].nDigit = 1;
                WriteNode[i].priority = 1;
            }

            // Namespace index 2 with a string identifier. Example with slotNo "3": slot becomes
            // "MPI-Slot03", and LASER_READY becomes
            // "ns=2;s=Production.MPI-Slot03.Output.Word00.LASER_READY".
            string Header = "ns=2;s=";
            string slot = string.Format("MPI-Slot0{0}", slotNo);

            // Word00 output bits. priority 0 selects the 100 ms sampling interval in
            // RegistReadNodes, while entries that keep the default priority of 1 are sampled every
            // 200 ms.
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].strNodeName = Header + @"Production." + slot + ".Output.Word00.EXT_ACTIVATION_ACTIVE";
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].strDisplayNodeName = "EXT ACTIVATION ACTIVE";
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].nExist = 1;
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].strKey = "0";
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].priority = 0;

            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].strNodeName = Header + @"Production." + slot + ".Output.Word00.LASER_WARNINGLAMP_IS_ON";
            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].strDisplayNodeName = "LASER WARNING LAMP IS ON";
            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].nExist = 1;
            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].strKey = "1";
            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].priority = 0;

            ReadNode[csReadNodeNo.LASER_READY].strNodeName = Header + @"Production." + slot + ".Output.Word00.LASER_READY";
            ReadNode[csReadNodeNo.LASER_READY].strDisplayNodeName = "LASER READY";
            ReadNode[csReadNodeNo.LASER_READY].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.LASER_READY].nExist = 1;
            ReadNode[csReadNodeNo.LASER_READY].strKey = "2";
            ReadNode[csReadNodeNo.LASER_READY].priority = 0;

            ReadNode[csReadNodeNo.LASER_IS_ON].strNodeName = Header + @"Production." + slot + ".Output.Word00.LASER_IS_ON";
            ReadNode[csReadNodeNo.LASER_IS_ON].strDisplayNodeName = "LASER IS ON";
            ReadNode[csReadNodeNo.LASER_IS_ON].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.LASER_IS_ON].nExist = 1;
            ReadNode[csReadNodeNo.LASER_IS_ON].strKey = "3";
            ReadNode[csReadNodeNo.LASER_IS_ON].priority = 0;

            ReadNode[csReadNodeNo.LASER_ASSIGNED].strNodeName = Header + @"Production." + slot + ".Output.Word00.LASER_ASSIGNED";
            ReadNode[csReadNodeNo.LASER_ASSIGNED].strDisplayNodeName = "LASER ASSIGNED";
            ReadNode[csReadNodeNo.LASER_ASSIGNED].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.LASER_ASSIGNED].nExist = 1;
            ReadNode[csReadNodeNo.LASER_ASSIGNED].strKey = "4";
            ReadNode[csReadNodeNo.LASER_ASSIGNED].priority = 0;

            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].strNodeName = Header + @"Production." + slot + ".Output.Word00.PILOT_LASER_IS_ON";
            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].strDisplayNodeName = "PILOT LASER IS ON";
            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].nExist = 1;
            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].strKey = "5";
            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].priority = 0;

            ReadNode[csReadNodeNo.PROG_COMPLETED].strNodeName = Header + @"Production." + slot + ".Output.Word00.PROG_COMPLETED";
            ReadNode[csReadNodeNo.PROG_COMPLETED].strDisplayNodeName = "PROG COMPLETED";
            ReadNode[csReadNodeNo.PROG_COMPLETED].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.PROG_COMPLETED].nExist = 1;
            ReadNode[csReadNodeNo.PROG_COMPLETED].strKey = "6";
            ReadNode[csReadNodeNo.PROG_COMPLETED].priority = 0;

            ReadNode[csReadNodeNo.FAULT_LASER].strNodeName = Header + @"Production." + slot + ".Output.Word00.FAULT_LASER";
            ReadNode[csReadNodeNo.FAULT_LASER].strDisplayNodeName = "FAULT LASER";
            ReadNode[csReadNodeNo.FAULT_LASER].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.FAULT_LASER].nExist = 1;
            ReadNode[csReadNodeNo.FAULT_LASER].strKey = "7";
            ReadNode[csReadNodeNo.FAULT_LASER].priority = 0;

            ReadNode[csReadNodeNo.PROG_ACTIVE].strNodeName = Header + @"Production." + slot + ".Output.Word00.PROG_ACTIV";
            ReadNode[csReadNodeNo.PROG_ACTIVE].strDisplayNodeName = "PROG ACTIVE";
            ReadNode[csReadNodeNo.PROG_ACTIVE].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.PROG_ACTIVE].nExist = 1;
            ReadNode[csReadNodeNo.PROG_ACTIVE].strKey = "8";
            ReadNode[csReadNodeNo.PROG_ACTIVE].priority = 0;

            ReadNode[csReadNodeNo.PROG_CANCELLED].strNodeName = Header + @"Production." + slot + ".Output.Word00.PROG_CANCELLED";
            ReadNode[csReadNodeNo.PROG_CANCELLED].strDisplayNodeName = "PROG CANCELLED";
            ReadNode[csReadNodeNo.PROG_CANCELLED].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.PROG_CANCELLED].nExist = 1;
            ReadNode[csReadNodeNo.PROG_CANCELLED].strKey = "9";
            ReadNode[csReadNodeNo.PROG_CANCELLED].priority = 0;

            // Program number and program line are read from top-level nodes rather than from the
            // slot's output words, so their paths do not depend on slotNo.
            ReadNode[csReadNodeNo.PROGRAM_NO].strNodeName = Header + @"ProgramNo";
            ReadNode[csReadNodeNo.PROGRAM_NO].strDisplayNodeName = "PROGRAM NO";
            ReadNode[csReadNodeNo.PROGRAM_NO].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.PROGRAM_NO].nExist = 1;
            ReadNode[csReadNodeNo.PROGRAM_NO].strKey = "10";
            ReadNode[csReadNodeNo.PROGRAM_NO].priority = 0;

            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].strNodeName = Header + @"ProgramLineNo";
            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].strDisplayNodeName = "PROGRAM LINE NO";
            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].nExist = 1;
            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].strKey = "11";
            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].priority = 0;

            // MAINTENANCE comes from Word03. Like POWER_LIMIT, SIK_OPEN and the pulse, cooling and
            // message entries, it keeps priority 1 and therefore the slower 200 ms sampling.
            ReadNode[csReadNodeNo.MAINTENANCE].strNodeName = Header + @"Production." + slot + ".Output.Word03.MAINTENANCE";
            ReadNode[csReadNodeNo.MAINTENANCE].strDisplayNodeName = "MAINTENANCE";
            ReadNode[csReadNodeNo.MAINTENANCE].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.MAINTENANCE].nExist = 1;
            ReadNode[csReadNodeNo.MAINTENANCE].strKey = "16";

            ReadNode[csReadNodeNo.MONITORING].strNodeName = Header + @"Production." + slot + ".Output.Word00.MONITORING";
            ReadNode[csReadNodeNo.MONITORING].strDisplayNodeName = "MONITORING";
            ReadNode[csReadNodeNo.MONITORING].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.MONITORING].nExist = 1;
            ReadNode[csReadNodeNo.MONITORING].strKey = "17";
            ReadNode[csReadNodeNo.MONITORING].priority = 0;

            ReadNode[csReadNodeNo.POWER_LIMIT].strNodeName = Header + @"Production." + slot + ".Output.Word00.POWER_LIMIT";
            ReadNode[csReadNodeNo.POWER_LIMIT].strDisplayNodeName = "POWER LIMIT";
            ReadNode[csReadNodeNo.POWER_LIMIT].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.POWER_LIMIT].nExist = 1;
            ReadNode[csReadNodeNo.POWER_LIMIT].strKey = "18";

            ReadNode[csReadNodeNo.SIK_OPEN].strNodeName = Header + @"Production." + slot + ".Output.Word00.SIK_OPEN";
            ReadNode[csReadNodeNo.SIK_OPEN].strDisplayNodeName = "SIK OPEN";
            ReadNode[csReadNodeNo.SIK_OPEN].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.SIK_OPEN].nExist = 1;
            ReadNode[csReadNodeNo.SIK_OPEN].strKey = "21";

            // Emergency-stop state comes from a system-wide node, not from the slot's output
            // words.
            ReadNode[csReadNodeNo.SYS_LASER_ESTOP_OPEN].strNodeName = Header + @"SystemState.ESTOP_OPEN";
            ReadNode[csReadNodeNo.SYS_LASER_ESTOP_OPEN].strDisplayNodeName = "SYS LASER ESTOP OPEN";
            ReadNode[csReadNodeNo.SYS_LASER_ESTOP_OPEN].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.SYS_LASER_ESTOP_OPEN].nExist = 1;
            ReadNode[csReadNodeNo.SYS_LASER_ESTOP_OPEN].strKey = "25";

            // nDigit 1000 multiplies each FLOAT notification before it is cached. A server value
            // of 0.75 is stored in dRet as 750, and GetData formats it as "750.00".
            ReadNode[csReadNodeNo.PULSE_POWER].strNodeName = Header + @"PulseData.PulsePower";
            ReadNode[csReadNodeNo.PULSE_POWER].strDisplayNodeName = "PULSE POWER";
            ReadNode[csReadNodeNo.PULSE_POWER].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.PULSE_POWER].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_POWER].nDigit = 1000;
            ReadNode[csReadNodeNo.PULSE_POWER].strKey = "26";

            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].strNodeName = Header + @"PulseData.PulsePowerNominal";
            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].strDisplayNodeName = "PULSE POWER NOMINAL";
            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].nDigit = 1000;
            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].strKey = "27";

            ReadNode[csReadNodeNo.CW_POWER].strNodeName = Header + @"PulseData.CwPower";
            ReadNode[csReadNodeNo.CW_POWER].strDisplayNodeName = "CW POWER";
            ReadNode[csReadNodeNo.CW_POWER].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.CW_POWER].nExist = 1;
            ReadNode[csReadNodeNo.CW_POWER].strKey = "28";

            ReadNode[csReadNodeNo.POWER].strNodeName = Header + @"PulseData.Power";
            ReadNode[csReadNodeNo.POWER].strDisplayNodeName = "POWER";
            ReadNode[csReadNodeNo.POWER].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.POWER].nExist = 1;
            ReadNode[csReadNodeNo.POWER].strKey = "29";

            ReadNode[csReadNodeNo.ENERGEY].strNodeName = Header + @"PulseData.Energy";
            ReadNode[csReadNodeNo.ENERGEY].strDisplayNodeName = "ENERGY";
            // Typed UNS64, so OnNotificationRead parses it with ulong.Parse and stores it in
            // n64Ret rather than in dRet.
            ReadNode[csReadNodeNo.ENERGEY].nNodeType = (byte)NODETYPE.UNS64;
            ReadNode[csReadNodeNo.ENERGEY].nExist = 1;
            ReadNode[csReadNodeNo.ENERGEY].strKey = "30";

            ReadNode[csReadNodeNo.FREQUENCY].strNodeName = Header + @"PulseData.Frequency";
            ReadNode[csReadNodeNo.FREQUENCY].strDisplayNodeName = "FREQUENCY";
            ReadNode[csReadNodeNo.FREQUENCY].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.FREQUENCY].nExist = 1;
            ReadNode[csReadNodeNo.FREQUENCY].strKey = "31";

            ReadNode[csReadNodeNo.FREQUENCY_NOMINAL].strNodeName = Header + @"PulseData.FrequencyNominal";
            ReadNode[csReadNodeNo.FREQUENCY_NOMINAL].strDisplayNodeName = "FREQUENCY NOMINAL";
            ReadNode[csReadNodeNo.FREQUENCY_NOMINAL].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.FREQUENCY_NOMINAL].nExist = 1;
            ReadNode[csReadNodeNo.FREQUENCY_NOMINAL].strKey = "32";

            ReadNode[csReadNodeNo.PULSE_DURATION].strNodeName = Header + @"PulseData.PulseDuration";
            ReadNode[csReadNodeNo.PULSE_DURATION].strDisplayNodeName = "PULSE DURATION";
            ReadNode[csReadNodeNo.PULSE_DURATION].nNodeType = (byte)NODETYPE.UNS32;
            ReadNode[csReadNodeNo.PULSE_DURATION].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_DURATION].strKey = "33";

            ReadNode[csReadNodeNo.PULSE_DURATION_NOMINAL].strNodeName = Header + @"PulseData.PulseDurationNominal";
            ReadNode[csReadNodeNo.PULSE_DURATION_NOMINAL].strDisplayNodeName = "PULSE DURATION NOMINAL";
            ReadNode[csReadNodeNo.PULSE_DURATION_NOMINAL].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.PULSE_DURATION_NOMINAL].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_DURATION_NOMINAL].strKey = "34";

            ReadNode[csReadNodeNo.PULSE_NUMBER].strNodeName = Header + @"PulseData.PulseNumber";
            ReadNode[csReadNodeNo.PULSE_NUMBER].strDisplayNodeName = "PULSE NUMBER";
            ReadNode[csReadNodeNo.PULSE_NUMBER].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.PULSE_NUMBER].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_NUMBER].strKey = "35";

            ReadNode[csReadNodeNo.PULSE_NUMBER_NOMINAL].strNodeName = Header + @"PulseData.PulseNumberNominal";
            ReadNode[csReadNodeNo.PULSE_NUMBER_NOMINAL].strDisplayNodeName = "PULSE NUMBER NOMINAL";
            ReadNode[csReadNodeNo.PULSE_NUMBER_NOMINAL].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.PULSE_NUMBER_NOMINAL].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_NUMBER_NOMINAL].strKey = "36";

            ReadNode[csReadNodeNo.COOLING_DI_PRESSURE_DIFF].strNodeName = Header + @"Cooling.DIPressureDiff";
            ReadNode[csReadNodeNo.COOLING_DI_PRESSURE_DIFF].strDisplayNodeName = "DI PRESSURE DIFF";
            ReadNode[csReadNodeNo.COOLING_DI_PRESSURE_DIFF].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_DI_PRESSURE_DIFF].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_DI_PRESSURE_DIFF].strKey = "37";

            // Output words 06 to 15 are read as whole 16-bit values into n16Ret, with no bit
            // split.
            ReadNode[csReadNodeNo.OW06].strNodeName = Header + @"Production." + slot + ".Output.Word06";
            ReadNode[csReadNodeNo.OW06].strDisplayNodeName = "OW06";
            ReadNode[csReadNodeNo.OW06].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.OW06].nExist = 1;
            ReadNode[csReadNodeNo.OW06].strKey = "66";
            ReadNode[csReadNodeNo.OW06].priority = 0;

            ReadNode[csReadNodeNo.OW07].strNodeName = Header + @"Production." + slot + ".Output.Word07";
            ReadNode[csReadNodeNo.OW07].strDisplayNodeName = "OW07";
            ReadNode[csReadNodeNo.OW07].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.OW07].nExist = 1;
            ReadNode[csReadNodeNo.OW07].strKey = "67";
            ReadNode[csReadNodeNo.OW07].priority = 0;

            ReadNode[csReadNodeNo.OW08].strNodeName = Header + @"Production." + slot + ".Output.Word08";
            ReadNode[csReadNodeNo.OW08].strDisplayNodeName = "OW08";
            ReadNode[csReadNodeNo.OW08].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.OW08].nExist = 1;
            ReadNode[csReadNodeNo.OW08].strKey = "68";
            ReadNode[csReadNodeNo.OW08].priority = 0;

            ReadNode[csReadNodeNo.OW09].strNodeName = Header + @"Production." + slot + ".Output.Word09";
            ReadNode[csReadNodeNo.OW09].strDisplayNodeName = "OW09";
            ReadNode[csReadNodeNo.OW09].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.OW09].nExist = 1;
            ReadNode[csReadNodeNo.OW09].strKey = "69";
            ReadNode[csReadNodeNo.OW09].priority = 0;

            ReadNode[csReadNodeNo.OW10].strNodeName = Header + @"Production." + slot + ".Output.Word10";
            ReadNode[csReadNodeNo.OW10].strDisplayNodeName = "OW10";
            ReadNode[csReadNodeNo.OW10].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.OW10].nExist = 1;
            ReadNode[csReadNodeNo.OW10].strKey = "70";
            ReadNode[csReadNodeNo.OW10].priority = 0;

            ReadNode[csReadNodeNo.OW11].strNodeName = Header + @"Production." + slot + ".Output.Word11";
            ReadNode[csReadNodeNo.OW11].strDisplayNodeName = "OW11";
            ReadNode[csReadNodeNo.OW11].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.OW11].nExist = 1;
            ReadNode[csReadNodeNo.OW11].strKey = "71";
            ReadNode[csReadNodeNo.OW11].priority = 0;

            ReadNode[csReadNodeNo.OW12].strNodeName = Header + @"Production." + slot + ".Output.Word12";
            ReadNode[csReadNodeNo.OW12].strDisplayNodeName = "OW12";
            ReadNode[csReadNodeNo.OW12].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.OW12].nExist = 1;
            ReadNode[csReadNodeNo.OW12].strKey = "72";
            ReadNode[csReadNodeNo.OW12].priority = 0;

            ReadNode[csReadNodeNo.OW13].strNodeName = Header + @"Production." + slot + ".Output.Word13";
            ReadNode[csReadNodeNo.OW13].strDisplayNodeName = "OW13";
            ReadNode[csReadNodeNo.OW13].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.OW13].nExist = 1;
            ReadNode[csReadNodeNo.OW13].strKey = "73";
            ReadNode[csReadNodeNo.OW13].priority = 0;

            ReadNode[csReadNodeNo.OW14].strNodeName = Header + @"Production." + slot + ".Output.Word14";
            ReadNode[csReadNodeNo.OW14].strDisplayNodeName = "OW14";
            ReadNode[csReadNodeNo.OW14].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.OW14].nExist = 1;
            ReadNode[csReadNodeNo.OW14].strKey = "74";
            ReadNode[csReadNodeNo.OW14].priority = 0;

            ReadNode[csReadNodeNo.OW15].strNodeName = Header + @"Production." + slot + ".Output.Word15";
            ReadNode[csReadNodeNo.OW15].strDisplayNodeName = "OW15";
            ReadNode[csReadNodeNo.OW15].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.OW15].nExist = 1;
            ReadNode[csReadNodeNo.OW15].strKey = "75";
            ReadNode[csReadNodeNo.OW15].priority = 0;

            // LastMessage entries describe the most recent device message. The two STRING entries
            // keep the notification's text exactly as it arrives.
            ReadNode[csReadNodeNo.LASTMESSAGE_TYPE].strNodeName = Header + @"LastMessage.Type";
            ReadNode[csReadNodeNo.LASTMESSAGE_TYPE].strDisplayNodeName = "LASTMESSAGE_TYPE";
            ReadNode[csReadNodeNo.LASTMESSAGE_TYPE].nNodeType = (byte)NODETYPE.SBYTE;
            ReadNode[csReadNodeNo.LASTMESSAGE_TYPE].nExist = 1;
            ReadNode[csReadNodeNo.LASTMESSAGE_TYPE].strKey = "90";

            ReadNode[csReadNodeNo.LASTMESSAGE_COMPID].strNodeName = Header + @"LastMessage.CompID";
            ReadNode[csReadNodeNo.LASTMESSAGE_COMPID].strDisplayNodeName = "LASTMESSAGE_COMPID";
            ReadNode[csReadNodeNo.LASTMESSAGE_COMPID].nNodeType = (byte)NODETYPE.BYTE;
            ReadNode[csReadNodeNo.LASTMESSAGE_COMPID].nExist = 1;
            ReadNode[csReadNodeNo.LASTMESSAGE_COMPID].strKey = "91";

            ReadNode[csReadNodeNo.LASTMESSAGE_COMPNUM].strNodeName = Header + @"LastMessage.CompNUM";
            ReadNode[csReadNodeNo.LASTMESSAGE_COMPNUM].strDisplayNodeName = "LASTMESSAGE_COMPNUM";
            ReadNode[csReadNodeNo.LASTMESSAGE_COMPNUM].nNodeType = (byte)NODETYPE.BYTE;
            ReadNode[csReadNodeNo.LASTMESSAGE_COMPNUM].nExist = 1;
            ReadNode[csReadNodeNo.LASTMESSAGE_COMPNUM].strKey = "92";

            ReadNode[csReadNodeNo.LASTMESSAGE_MSGCODE].strNodeName = Header + @"LastMessage.MsgCode";
            ReadNode[csReadNodeNo.LASTMESSAGE_MSGCODE].strDisplayNodeName = "LASTMESSAGE_MSGCODE";
            ReadNode[csReadNodeNo.LASTMESSAGE_MSGCODE].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.LASTMESSAGE_MSGCODE].nExist = 1;
            ReadNode[csReadNodeNo.LASTMESSAGE_MSGCODE].strKey = "93";

            ReadNode[csReadNodeNo.LASTMESSAGE_SHORTTEXT].strNodeName = Header + @"LastMessage.ShortText";
            ReadNode[csReadNodeNo.LASTMESSAGE_SHORTTEXT].strDisplayNodeName = "LASTMESSAGE_SHORTTEXT";
            ReadNode[csReadNodeNo.LASTMESSAGE_SHORTTEXT].nNodeType = (byte)NODETYPE.STRING;
            ReadNode[csReadNodeNo.LASTMESSAGE_SHORTTEXT].nExist = 1;
            ReadNode[csReadNodeNo.LASTMESSAGE_SHORTTEXT].strKey = "94";

            ReadNode[csReadNodeNo.LASTMESSAGE_TIMESTAMP].strNodeName = Header + @"LastMessage.Timestamp";
            ReadNode[csReadNodeNo.LASTMESSAGE_TIMESTAMP].strDisplayNodeName = "LASTMESSAGE_TIMESTAMP";
            ReadNode[csReadNodeNo.LASTMESSAGE_TIMESTAMP].nNodeType = (byte)NODETYPE.STRING;
            ReadNode[csReadNodeNo.LASTMESSAGE_TIMESTAMP].nExist = 1;
            ReadNode[csReadNodeNo.LASTMESSAGE_TIMESTAMP].strKey = "95";

            // Write nodes use the Activation tree and the slot's Input words. Their subscription
            // copies let the sequence confirm that a written bit has actually reached the server.
            Header = @"ns=2;s=";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV].strNodeName = Header + @"Activation." + slot + ".Input.Word00.EXT_ACTIVATION";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV].strDisplayNodeName = "EXT ACTIVATION";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV].strKey = "100";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].strNodeName = Header + @"Activation." + slot + ".Input.Word00.RESET";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].strDisplayNodeName = "LASER RESET";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].strKey = "101";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LASERON].strNodeName = Header + @"Activation." + slot + ".Input.Word00.LASER_ON";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LASERON].strDisplayNodeName = "LASER ON";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LASERON].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LASERON].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LASERON].strKey = "102";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LASERON].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP].strNodeName = Header + @"Activation." + slot + ".Input.Word00.PROG_STOP";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP].strDisplayNodeName = "PROG STOP";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP].strKey = "103";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTDYN].strNodeName = Header + @"Activation." + slot + ".Input.Word00.PSTART_DYN";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTDYN].strDisplayNodeName = "PSTART DYN";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTDYN].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTDYN].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTDYN].strKey = "104";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTDYN].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER].strNodeName = Header + @"Activation." + slot + ".Input.Word00.REQUEST_LASER";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER].strDisplayNodeName = "REQUEST LASER";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER].strKey = "105";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER].priority = 0;

            // PSTART_STATICAL, INQUIRY_1, INQUIRY_2 and LOCK_OPERATING_PANEL keep priority 1 and
            // are sampled every 200 ms. The command bits above them are sampled every 100 ms.
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTSTATICAL].strNodeName = Header + @"Activation." + slot + ".Input.Word00.PSTART_STATICAL";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTSTATICAL].strDisplayNodeName = "PSTART STATICAL";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTSTATICAL].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTSTATICAL].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PSTARTSTATICAL].strKey = "106";

            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_INQUIRY_1].strNodeName = Header + @"Activation." + slot + ".Input.Word00.INQUIRY_1";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_INQUIRY_1].strDisplayNodeName = "INQUIRY 1";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_INQUIRY_1].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_INQUIRY_1].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_INQUIRY_1].strKey = "107";

            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_INQUIRY_2].strNodeName = Header + @"Activation." + slot + ".Input.Word00.INQUIRY_2";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_INQUIRY_2].strDisplayNodeName = "INQUIRY 2";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_INQUIRY_2].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_INQUIRY_2].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_INQUIRY_2].strKey = "108";

            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PILOT_LASER_ON].strNodeName = Header + @"Activation." + slot + ".Input.Word00.PILOT_LASER_ON";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PILOT_LASER_ON].strDisplayNodeName = "PILOT LASER ON";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PILOT_LASER_ON].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PILOT_LASER_ON].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PILOT_LASER_ON].strKey = "109";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PILOT_LASER_ON].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_FAULT_EXT].strNodeName = Header + @"Activation." + slot + ".Input.Word00.FAULT_EXT";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_FAULT_EXT].strDisplayNodeName = "FAULT EXT";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_FAULT_EXT].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_FAULT_EXT].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_FAULT_EXT].strKey = "110";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_FAULT_EXT].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LOCK_OPERATING_PANEL].strNodeName = Header + @"Activation." + slot + ".Input.Word00.LOCK_OPERATING_PANEL";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LOCK_OPERATING_PANEL].strDisplayNodeName = "LOCK OPERATING PANEL";
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LOCK_OPERATING_PANEL].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LOCK_OPERATING_PANEL].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LOCK_OPERATING_PANEL].strKey = "111";

            // Word01 carries the program number as a UNS16. The laser-on sequence writes 0 here,
            // and both pilot sequences write 35.
            WriteNode[csWriteNodeNo.INPUT_WORD1_PROGRAM_NO].strNodeName = Header + @"Activation." + slot + ".Input.Word01.PROGRAM_No";
            WriteNode[csWriteNodeNo.INPUT_WORD1_PROGRAM_NO].strDisplayNodeName = "PROGRAM NO";
            WriteNode[csWriteNodeNo.INPUT_WORD1_PROGRAM_NO].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD1_PROGRAM_NO].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD1_PROGRAM_NO].strKey = "112";
            WriteNode[csWriteNodeNo.INPUT_WORD1_PROGRAM_NO].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD1_LIGHTPATH_NO].strNodeName = Header + @"Activation." + slot + ".Input.Word01.LIGH_PATH_No";
            WriteNode[csWriteNodeNo.INPUT_WORD1_LIGHTPATH_NO].strDisplayNodeName = "LIGHT PATH NO";
            WriteNode[csWriteNodeNo.INPUT_WORD1_LIGHTPATH_NO].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD1_LIGHTPATH_NO].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD1_LIGHTPATH_NO].strKey = "112";
            WriteNode[csWriteNodeNo.INPUT_WORD1_LIGHTPATH_NO].priority = 0;

            // Input words 03 to 20 are plain 16-bit words. SetPowerInInputWord3 and
            // SetPowerInInputWord4 write the first two, and SetDWord or SetMultiWord fill
            // consecutive words low word first.
            WriteNode[csWriteNodeNo.INPUT_WORD3].strNodeName = Header + @"Activation." + slot + ".Input.Word03";
            WriteNode[csWriteNodeNo.INPUT_WORD3].strDisplayNodeName = "IW03";
            WriteNode[csWriteNodeNo.INPUT_WORD3].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD3].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD3].strKey = "113";
            WriteNode[csWriteNodeNo.INPUT_WORD3].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD4].strNodeName = Header + @"Activation." + slot + ".Input.Word04";
            WriteNode[csWriteNodeNo.INPUT_WORD4].strDisplayNodeName = "IW04";
            WriteNode[csWriteNodeNo.INPUT_WORD4].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD4].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD4].strKey = "114";
            WriteNode[csWriteNodeNo.INPUT_WORD4].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD5].strNodeName = Header + @"Activation." + slot + ".Input.Word05";
            WriteNode[csWriteNodeNo.INPUT_WORD5].strDisplayNodeName = "IW05";
            WriteNode[csWriteNodeNo.INPUT_WORD5].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD5].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD5].strKey = "115";
            WriteNode[csWriteNodeNo.INPUT_WORD5].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD6].strNodeName = Header + @"Activation." + slot + ".Input.Word06";
            WriteNode[csWriteNodeNo.INPUT_WORD6].strDisplayNodeName = "IW06";
            WriteNode[csWriteNodeNo.INPUT_WORD6].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD6].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD6].strKey = "116";
            WriteNode[csWriteNodeNo.INPUT_WORD6].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD7].strNodeName = Header + @"Activation." + slot + ".Input.Word07";
            WriteNode[csWriteNodeNo.INPUT_WORD7].strDisplayNodeName = "IW07";
            WriteNode[csWriteNodeNo.INPUT_WORD7].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD7].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD7].strKey = "117";
            WriteNode[csWriteNodeNo.INPUT_WORD7].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD8].strNodeName = Header + @"Activation." + slot + ".Input.Word08";
            WriteNode[csWriteNodeNo.INPUT_WORD8].strDisplayNodeName = "IW08";
            WriteNode[csWriteNodeNo.INPUT_WORD8].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD8].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD8].strKey = "118";
            WriteNode[csWriteNodeNo.INPUT_WORD8].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD9].strNodeName = Header + @"Activation." + slot + ".Input.Word09";
            WriteNode[csWriteNodeNo.INPUT_WORD9].strDisplayNodeName = "IW09";
            WriteNode[csWriteNodeNo.INPUT_WORD9].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD9].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD9].strKey = "119";
            WriteNode[csWriteNodeNo.INPUT_WORD9].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD10].strNodeName = Header + @"Activation." + slot + ".Input.Word10";
            WriteNode[csWriteNodeNo.INPUT_WORD10].strDisplayNodeName = "IW10";
            WriteNode[csWriteNodeNo.INPUT_WORD10].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD10].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD10].strKey = "120";
            WriteNode[csWriteNodeNo.INPUT_WORD10].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD11].strNodeName = Header + @"Activation." + slot + ".Input.Word11";
            WriteNode[csWriteNodeNo.INPUT_WORD11].strDisplayNodeName = "IW11";
            WriteNode[csWriteNodeNo.INPUT_WORD11].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD11].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD11].strKey = "121";
            WriteNode[csWriteNodeNo.INPUT_WORD11].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD12].strNodeName = Header + @"Activation." + slot + ".Input.Word12";
            WriteNode[csWriteNodeNo.INPUT_WORD12].strDisplayNodeName = "IW12";
            WriteNode[csWriteNodeNo.INPUT_WORD12].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD12].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD12].strKey = "122";
            WriteNode[csWriteNodeNo.INPUT_WORD12].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD13].strNodeName = Header + @"Activation." + slot + ".Input.Word13";
            WriteNode[csWriteNodeNo.INPUT_WORD13].strDisplayNodeName = "IW13";
            WriteNode[csWriteNodeNo.INPUT_WORD13].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD13].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD13].strKey = "123";
            WriteNode[csWriteNodeNo.INPUT_WORD13].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD14].strNodeName = Header + @"Activation." + slot + ".Input.Word14";
            WriteNode[csWriteNodeNo.INPUT_WORD14].strDisplayNodeName = "IW14";
            WriteNode[csWriteNodeNo.INPUT_WORD14].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD14].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD14].strKey = "124";
            WriteNode[csWriteNodeNo.INPUT_WORD14].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD15].strNodeName = Header + @"Activation." + slot + ".Input.Word15";
            WriteNode[csWriteNodeNo.INPUT_WORD15].strDisplayNodeName = "IW15";
            WriteNode[csWriteNodeNo.INPUT_WORD15].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD15].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD15].strKey = "125";
            WriteNode[csWriteNodeNo.INPUT_WORD15].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD16].strNodeName = Header + @"Activation." + slot + ".Input.Word16";
            WriteNode[csWriteNodeNo.INPUT_WORD16].strDisplayNodeName = "IW16";
            WriteNode[csWriteNodeNo.INPUT_WORD16].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD16].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD16].strKey = "126";
            WriteNode[csWriteNodeNo.INPUT_WORD16].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD17].strNodeName = Header + @"Activation." + slot + ".Input.Word17";
            WriteNode[csWriteNodeNo.INPUT_WORD17].strDisplayNodeName = "IW17";
            WriteNode[csWriteNodeNo.INPUT_WORD17].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD17].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD17].strKey = "127";
            WriteNode[csWriteNodeNo.INPUT_WORD17].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD18].strNodeName = Header + @"Activation." + slot + ".Input.Word18";
            WriteNode[csWriteNodeNo.INPUT_WORD18].strDisplayNodeName = "IW18";
            WriteNode[csWriteNodeNo.INPUT_WORD18].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD18].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD18].strKey = "128";
            WriteNode[csWriteNodeNo.INPUT_WORD18].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD19].strNodeName = Header + @"Activation." + slot + ".Input.Word19";
            WriteNode[csWriteNodeNo.INPUT_WORD19].strDisplayNodeName = "IW19";
            WriteNode[csWriteNodeNo.INPUT_WORD19].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD19].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD19].strKey = "129";
            WriteNode[csWriteNodeNo.INPUT_WORD19].priority = 0;

            WriteNode[csWriteNodeNo.INPUT_WORD20].strNodeName = Header + @"Activation." + slot + ".Input.Word20";
            WriteNode[csWriteNodeNo.INPUT_WORD20].strDisplayNodeName = "IW20";
            WriteNode[csWriteNodeNo.INPUT_WORD20].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.INPUT_WORD20].nExist = 1;
            WriteNode[csWriteNodeNo.INPUT_WORD20].strKey = "130";
            WriteNode[csWriteNodeNo.INPUT_WORD20].priority = 0;

            // With isCallBack set, every entry is flagged as a callback node and both id lists
            // stay null. Otherwise each list gets one NodeId per configured, non-callback entry,
            // in table order.
            if (isCallBack)
            {
                readNodeIdList = null;
                writeNodeIdList = null;
            }
            else
            {
                readNodeIdList = new List<Opc.Ua.NodeId>();
                for (int i = 0; i < 100; i++)
                {
                    if (ReadNode[i].nExist != 1)
                        continue;
                    if (ReadNode[i].IsCallBack == 1)
                        continue;
                    Opc.Ua.NodeId node = new Opc.Ua.NodeId(ReadNode[i].strNodeName);
                    readNodeIdList.Add(node);
                }

                writeNodeIdList = new List<Opc.Ua.NodeId>();

                for (int i = 0; i < 100; i++)
                {
                    if (WriteNode[i].nExist != 1)
                        continue;
                    if (WriteNode[i].IsCallBack == 1)
                        continue;
                    Opc.Ua.NodeId node = new Opc.Ua.NodeId(WriteNode[i].strNodeName);
                    writeNodeIdList.Add(node);
                }
            }
        }

        /// <summary>
        /// Returns 0 after a fresh connection and a started sequence thread, and -4000000
        /// otherwise. ConnectServer's result 2 for an already open session also takes the failure
        /// branch, so no second thread starts. Config is not read.
        /// </summary>
        public int Open(LaserConfig Config)
        {
            if (1 == ConnectServer())
            {
                // Cleared before the thread starts, because DisConnect leaves it true after
                // stopping the previous thread.
                m_bStopSeq = false;
                m_threadTruFiberSeq = new Thread(new ThreadStart(TruFiberThread_Seq));
                m_threadTruFiberSeq.Start();
                return 0;
            }
            else
            {
                return -4000000;
            }
        }

        /// <summary>
        /// Order matters here. While connected it pulses PROG_STOP for 500 ms and drops the run
        /// bits so the device is left idle. It then stops and joins the sequence thread, and only
        /// after that removes the subscription and closes the session. Any exception, including one
        /// from a failed write, ends the method silently.
        /// </summary>
        public void DisConnect()
        {
            try
            {
                if (IsConnect == true)
                {
                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP, 1);
                    Thread.Sleep(500);
                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP, 0);
                    // Bits are cleared in the reverse of the laser-on order: program start first,
                    // then request and laser on, and external activation last.
                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_PSTARTSTATICAL, 0);
                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_PSTARTDYN, 0);
                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER, 0);
                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_LASERON, 0);
                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV, 0);
                }
                if (m_threadTruFiberSeq != null)
                {
                    m_bStopSeq = true;
                    // Join waits until the loop sees m_bStopSeq, which can take one 20 ms sleep
                    // plus the writes of the step currently running.
                    m_threadTruFiberSeq.Join();
                }
                try
                {
                    // When the session is already down, nothing is closed here, and ConnectServer
                    // later creates a new session object.
                    if (IsConnect == true)
                    {
                        _session.RemoveSubscription(_subscription);
                        _session.Close();
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            catch
            { }

        }

        public bool GetConnected()
        {
            return IsConnect;
        }

        /// <summary>
        /// Splits a 32-bit value across WriteNode[nTarget] and WriteNode[nTarget + 1] in one Write
        /// request, low word first. For example, 0x00012345 sends 0x2345 to the first node and 1 to
        /// the second. Returns 0 when not connected and 1 after the write; server errors come back
        /// as exceptions.
        /// </summary>
        public int SetDWord(int nTarget, int value)
        {
            if (IsConnect == false)
            {
                return 0;
            }
            try
            {
                List<Opc.Ua.NodeId> list = new List<Opc.Ua.NodeId>();
                list.Add(new Opc.Ua.NodeId(WriteNode[nTarget].strNodeName));
                list.Add(new Opc.Ua.NodeId(WriteNode[nTarget + 1].strNodeName));
                WriteNodesValue(list, value);
            }
            catch (Exception e)
            {
                throw e;
            }

            return 1;
        }

        /// <summary>
        /// Writes wordCount consecutive WriteNode entries, starting at StartNode, in one request,
        /// taking 16 bits each from value, low word first. For example, 0x0004000300020001 with
        /// wordCount 4 sends 1, 2, 3 and 4. The 0/1 return and exception rules are the same as for
        /// SetData.
        /// </summary>
        public int SetMultiWord(int StartNode, int wordCount, ulong value)
        {
            if (IsConnect == false)
            {
                return 0;
            }
            try
            {
                List<Opc.Ua.NodeId> list = new List<Opc.Ua.NodeId>();
                for (int i = 0; i < wordCount; i++)
                    list.Add(new Opc.Ua.NodeId(WriteNode[StartNode + i].strNodeName));
                WriteNodesValue(list, value);
            }
            catch (Exception e)
            {
                throw e;
            }

            return 1;
        }

        /// <summary>
        /// nTarget indexes WriteNode directly with a csWriteNodeNo constant, unlike GetData, which
        /// expects write entries offset by 100. Returns 0 without writing when disconnected and 1
        /// after a successful write. A bad status or transport error is rethrown; in the sequence
        /// thread that ends the sequence with STATUS_LASER_ERROR.
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            if (IsConnect == false)
            {
                return 0;
            }
            try
            {
                Opc.Ua.NodeId node = new Opc.Ua.NodeId(WriteNode[nTarget].strNodeName);
                WriteNodeValue(node, value);
            }
            catch (Exception e)
            {
                throw e;
            }
            return 1;
        }

        /// <summary>
        /// Formats a cached subscription value as text, with no server round trip. nTarget 0 to 99
        /// selects ReadNode, and larger values select WriteNode[nTarget - 100], so write entry 11
        /// is asked for as 111. Returns "Not Exist" for entries without nExist 1. A negative
        /// nTarget falls into the write branch and throws IndexOutOfRangeException.
        /// </summary>
        public string GetData(int nTarget)
        {
            string ret = "Not Exist";
            try
            {
                int work;
                if (0 <= nTarget && nTarget < 100)
                {
                    lock (readNodeLock)
                    {
                        work = nTarget;
                        if (ReadNode[work].nExist != 1)
                            return ret;
                        switch (ReadNode[work].nNodeType)
                        {
                            case (byte)NODETYPE.SBYTE:
                                ret = string.Format("{0:D0}", ReadNode[work].nRet);
                                break;
                            case (byte)NODETYPE.FLOAT:
                                // F2 fixes two decimals and uses the current culture, so a FLOAT
                                // value of 12.5 reads back as "12.50".
                                ret = string.Format("{0:F2}", ReadNode[work].dRet);
                                break;
                            case (byte)NODETYPE.STRING:
                                ret = ReadNode[work].strRet;
                                break;
                            case (byte)NODETYPE.UNS16:
                                ret = string.Format("{0:D0}", ReadNode[work].n16Ret);
                                break;
                            case (byte)NODETYPE.UNS32:
                                ret = string.Format("{0:D0}", (int)ReadNode[work].n32Ret);
                                break;
                            case (byte)NODETYPE.UNS64:
                                ret = string.Format("{0:D0}", ReadNode[work].n64Ret);
                                break;
                            case (byte)NODETYPE.BOOL:
                                // Booleans come out as "1" or "0", which matches int.ToString() of
                                // the values that UpdatesDatas compares against.
                                ret = (ReadNode[work].nRet == 1) ? "1" : "0";
                                break;
                            case (byte)NODETYPE.BYTE:
                                ret = string.Format("{0:D0}", ReadNode[work].nRet);
                                break;
                        }
                    } //ReadNode lock
                } //Read Node
                else
                {
                    // Taken under writeNodeLock because OnNotificationWrite updates these entries
                    // from the subscription's notification thread.
                    lock (writeNodeLock)
                    {
                        work = nTarget - 100;
                        if (WriteNode[work].nExist != 1)
                            return ret;
                        switch (WriteNode[work].nNodeType)
                        {
                            case (byte)NODETYPE.SBYTE:
                                ret = string.Format("{0:D0}", WriteNode[work].nRet);
                                break;
                            case (byte)NODETYPE.FLOAT:
                                ret = string.Format("{0:F2}", WriteNode[work].dRet);
                                break;
                            case (byte)NODETYPE.STRING:
                                ret = WriteNode[work].strRet;
                                break;
                            case (byte)NODETYPE.UNS16:
                                ret = string.Format("{0:D0}", WriteNode[work].n16Ret);
                                break;
                            case (byte)NODETYPE.UNS32:
                                ret = string.Format("{0:D0}", (int)WriteNode[work].n32Ret);
                                break;
                            case (byte)NODETYPE.UNS64:
                                ret = string.Format("{0:D0}", (int)WriteNode[work].n64Ret);
                                break;
                            case (byte)NODETYPE.BOOL:
                                ret = (WriteNode[work].nRet == 1) ? "1" : "0";
                                break;
                            case (byte)NODETYPE.BYTE:
                                ret = string.Format("{0:D0}", WriteNode[work].nRet);
                                break;
                        }
                    } //WriteNode lock
                }//Write Node
            }
            catch (Exception e)
            {
                throw e;
            }

            return ret;
        }

        /// <summary>
        /// Writes each changed parameter, waits up to 3 s in total for the subscription to echo the
        /// new values, and then sends the sequence to SEQ_LASER_ON_DEACTIVATE so the program
        /// restarts with them. Returns whether anything was written. In simulation it returns true
        /// without doing anything.
        /// </summary>
        public bool UpdatesDatasIfChanged(List<(int nNodeNo, int nValue, bool bWriteNode)> values)
        {
            if (_IsSimul == true)
                return true;

            //Read data보다 Parameter 값이 변경된 것이 있으면 Send함
            bool bSendFlag = false;
            foreach (var item in values)
            {
                // bWriteNode picks the cache to compare with: true reads WriteNode through the 100
                // offset, and false reads ReadNode at the same index. The comparison is on text,
                // and the value itself is always written to WriteNode[nNodeNo].
                if (GetData(item.nNodeNo + (item.bWriteNode ? 100 : 0)) != item.nValue.ToString())
                {
                    // SetData returns 0 while disconnected, but the item still counts as sent and
                    // is waited for below.
                    SetData(item.nNodeNo, item.nValue);
                    Log.D($"Data Changed; {item.nNodeNo};{item.nValue}", "UpdatesDatasIfChanged");
                    bSendFlag = true;
                }
            }

            if (bSendFlag == true)
            {
                Log.D("Laser On Deactive Request. Because of Parameter Changed.", "UpdatesDatasIfChanged");
                // One stopwatch covers all items, so 3000 ms is the total wait. Once it has
                // passed, each remaining item that has not echoed is checked once, logged and
                // skipped.
                Stopwatch swSendParameterWaitTime = Stopwatch.StartNew();
                foreach (var item in values)
                {
                    while (true)
                    {
                        if (GetData(item.nNodeNo + (item.bWriteNode == true ? 100 : 0)) == item.nValue.ToString())
                        {
                            Log.D($"Data Completion Checked.;{item.nNodeNo};{item.nValue.ToString()}", "UpdatesDatasIfChanged");
                            break;
                        }
                        else
                        {
                            if (swSendParameterWaitTime.ElapsedMilliseconds > 3000)
                            {
                                Log.E($"Data doesn't change yet. but, it need to pass.. {item.nNodeNo};{item.nValue.ToString()}", "UpdatesDatasIfChanged");
                                break;
                            }
                        }
                        Thread.Sleep(10);
                    }
                }

                // Assigned even while another step is running, and it replaces that step. The
                // sequence thread then drops PSTART_STATICAL and waits for PROG_COMPLETED.
                nSequence = eSeqStep.SEQ_LASER_ON_DEACTIVATE;
            }

            return bSendFlag;
        }

        /// <summary>
        /// Same write-and-wait as UpdatesDatasIfChanged, but it also runs in simulation and leaves
        /// nSequence alone, so no program restart is requested.
        /// </summary>
        public bool UpdatesDatas(List<(int nNodeNo, int nValue, bool bWriteNode)> values)
        {
            bool bSendFlag = false;
            foreach (var item in values)
            {
                if (GetData(item.nNodeNo + (item.bWriteNode ? 100 : 0)) != item.nValue.ToString())
                {
                    SetData(item.nNodeNo, item.nValue);
                    Log.D($"Data Changed; {item.nNodeNo};{item.nValue}", "UpdatesDatas");
                    bSendFlag = true;
                }
            }

            if (bSendFlag == true)
            {
                Log.D("Laser On Deactive Request. Because of Parameter Changed.", "UpdatesDatas");
                Stopwatch swSendParameterWaitTime = Stopwatch.StartNew();
                foreach (var item in values)
                {
                    while (true)
                    {
                        if (GetData(item.nNodeNo + (item.bWriteNode == true ? 100 : 0)) == item.nValue.ToString())
                        {
                            Log.D($"Data Completion Checked.;{item.nNodeNo};{item.nValue.ToString()}", "UpdatesDatas");
                            break;
                        }
                        else
                        {
                            if (swSendParameterWaitTime.ElapsedMilliseconds > 3000)
                            {
                                Log.E($"Data doesn't change yet. but, it need to pass.. {item.nNodeNo};{item.nValue.ToString()}", "UpdatesDatas");
                                break;
                            }
                        }
                        Thread.Sleep(10);
                    }
                }

            }

            return bSendFlag;
        }

        /// <summary>
        /// Only requests the sequence. Returns 0 if another sequence is running and 1 once the
        /// start step is queued. Progress and outcome are read from nLaserStatus, which ends at
        /// STATUS_LASER_READY or STATUS_LASER_ERROR.
        /// </summary>
        public int LaserOn()
        {
            if (nSequence != eSeqStep.SEQ_NONE) return 0;


            nSequence = eSeqStep.SEQ_LASER_ON_START;

            return 1;
        }

        /// <summary>
        /// Queues the program-stop sequence under the same SEQ_NONE rule. On success it clears
        /// request, laser on and external activation, and nLaserStatus stays at
        /// STATUS_LASER_OFF_STEP.
        /// </summary>
        public int LaserOff()
        {
            if (nSequence != eSeqStep.SEQ_NONE) return 0;


            nSequence = eSeqStep.SEQ_LASER_OFF_START;

            return 1;
        }

        /// <summary>
        /// Queues the pilot-on sequence. It selects program 35 and ends with nLaserStatus at
        /// STATUS_NONE once the pilot feedback is seen.
        /// </summary>
        public int PilotLaserOn()
        {
            if (nSequence != eSeqStep.SEQ_NONE) return 0;
            nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_START;
            return 1;
        }

        /// <summary>
        /// Queues the pilot-off sequence. Returns 0 while another sequence is running.
        /// </summary>
        public int PilotLaserOff()
        {
            if (nSequence != eSeqStep.SEQ_NONE) return 0;
            nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_START;
            return 1;
        }

        /// <summary>
        /// Returns a constant, because no initial handshake state is kept for this device.
        /// </summary>
        public bool GetInitCommunication()
        {
            return false;
        }

        /// <summary>
        /// Emission is reported from cached status only: PROG_ACTIVE when AutoProgramStart is set,
        /// and LASER_READY otherwise.
        /// </summary>
        public bool GetEmissionStatus()
        {
            return GetLaserEmissionEnable();
        }

        /// <summary>
        /// True when either FAULT_LASER or SIK_OPEN is set in the cache.
        /// </summary>
        public bool GetWariningStatus()
        {
            return GetLaserError();
        }

        /// <summary>
        /// Cached PILOT_LASER_IS_ON feedback, not the state of the pilot command bit.
        /// </summary>
        public bool GetPilotLaserStatus()
        {
            return GetPilotLaserOn();
        }

        //internal methods
        public string GetControlMode()
        {
            return "";
        }

        /// <summary>
        /// Callers get an empty string here and null from GetPowerRing, because no power values are
        /// read for this device.
        /// </summary>
        public string GetPowerCenter()
        {
            return GetCenterPower();
        }

        public string GetPowerRing()
        {
            return GetRingPower();
        }
        /// <summary>
        /// Reads the LASER_ON input node live from the server instead of from the subscription
        /// cache. It holds readNodeLock for the whole round trip, so read-node notifications wait
        /// meanwhile. A failed read gives null from ReadNodeValue, and the .Value access then
        /// throws.
        /// </summary>
        public bool GetStartLaserSetBitStatus()
        {
            lock (readNodeLock)
            {
                Opc.Ua.NodeId node = new Opc.Ua.NodeId(WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_LASERON].strNodeName);
                return Convert.ToBoolean(ReadNodeValue(node).Value);
            }
        }
        /// <summary>
        /// Same live read, for the REQUEST_LASER input bit.
        /// </summary>
        public bool GetLaserStartSetBitStatus()
        {
            lock (readNodeLock)
            {
                Opc.Ua.NodeId node = new Opc.Ua.NodeId(WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER].strNodeName);
                return Convert.ToBoolean(ReadNodeValue(node).Value);
            }
        }

        /// <summary>
        /// Answers from the cached PILOT_LASER_IS_ON output, not from the PILOT_LASER_ON input bit.
        /// </summary>
        public bool GetPilotLaserSetBitStatus()
        {
            return GetPilotLaserOn();
        }

        /// <summary>
        /// Same live read, for the RESET input bit.
        /// </summary>
        public bool GetLaserResetSetBitStatus()
        {
            lock (readNodeLock)
            {
                Opc.Ua.NodeId node = new Opc.Ua.NodeId(WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].strNodeName);
                return Convert.ToBoolean(ReadNodeValue(node).Value);
            }
        }

        public bool GetControlModeSetStatus()
        {
            return false;
        }

        /// <summary>
        /// Returns 2 when a session is already connected, 1 after creating a session and
        /// subscribing, and 0 when no connected session results. Errors during creation are caught
        /// and written only to the debug output, so the IsConnect check below decides the result.
        /// </summary>
        public int ConnectServer()
        {
            int ret = 1;
            // A live session short-circuits everything, and the existing subscription is left as
            // it is.
            if (_session != null && _session.Connected)
            {
                ret = 2;
            }
            else
            {
                try
                {
                    // Client configuration built in code with a 5000 ms default session timeout.
                    // Validate checks it before use and throws on an invalid setup, which the
                    // catch below logs.
                    var config = new ApplicationConfiguration()
                    {
                        ApplicationName = "OPCClientTest",
                        ApplicationType = ApplicationType.Client,
                        SecurityConfiguration = new SecurityConfiguration
                        {
                            ApplicationCertificate = new CertificateIdentifier(),
                            AutoAcceptUntrustedCertificates = false
                        },
                        ClientConfiguration = new ClientConfiguration
                        {
                            DefaultSessionTimeout = 5000
                        }
                    };

                    config.Validate(ApplicationType.Client);

                    // With AutoAcceptUntrustedCertificates set to false above, this handler is not
                    // attached. When attached, it accepts only certificates whose validation error
                    // is BadCertificateUntrusted.
                    if (config.SecurityConfiguration.AutoAcceptUntrustedCertificates)
                    {
                        config.CertificateValidator.CertificateValidation += (s, ex) =>
                        {
                            ex.Accept = (ex.Error.StatusCode == StatusCodes.BadCertificateUntrusted);
                        };
                    }

                    // The session logs in with strID and strPW as a user name identity.
                    var userIdentity = new Opc.Ua.UserIdentity(strID, strPW);

                    var endpointConfiguration = EndpointConfiguration.Create(config);
                    // Sets a 3000 ms limit for each service call on this endpoint.
                    endpointConfiguration.OperationTimeout = 3000;

                    // The false argument is useSecurity, so an endpoint is chosen from the
                    // server's list without requiring message security.
                    var selectedEndpoint = CoreClientUtils.SelectEndpoint(strServerAddress, false);
                    var endPoint = new ConfiguredEndpoint(null, selectedEndpoint, endpointConfiguration);

                    // Blocks on the asynchronous Create. true makes the client refresh the
                    // endpoint description before it connects, and 5000 is the requested session
                    // timeout in milliseconds.
                    _session = Session.Create(config, endPoint, true, "session", 5000, userIdentity, null).GetAwaiter().GetResult();
                    // A keep-alive is sent every 2000 ms, and KeepAliveSessionFunc decides from
                    // each result whether to reconnect.
                    _session.KeepAliveInterval = 2000;
                    _session.KeepAlive += KeepAliveSessionFunc;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("TruDisk.ConnectServer() - Exception : " + ex.Message);
                }
                // Checked after the catch, so that both a thrown exception and a session that did
                // not connect end here with 0.
                if (!IsConnect)
                {
                    return 0;
                }

                // Half-second pause before subscribing. The return value of RegistReadNodes does
                // not affect ret, so a failed subscription still reports 1.
                Thread.Sleep(500);

                RegistReadNodes();

                ret = 1;
            }

            return ret;
        }

        /// <summary>
        /// Starts ReconnectServer on a bad keep-alive status, or when the session reports that its
        /// keep-alive stopped, unless a reconnect is already under way. It runs on the library's
        /// keep-alive thread, so the whole reconnect, including the thread join and the new
        /// Session.Create, happens on that thread.
        /// </summary>
        private void KeepAliveSessionFunc(ISession session, KeepAliveEventArgs e)
        {
            if (ServiceResult.IsBad(e.Status))
            {
                Log.E("KeepAlive failed: " + e.Status, "KeepAliveSessionFunc");

                if (!_isReconnecting)
                {
                    ReconnectServer();
                }
            }
            else if (session.KeepAliveStopped)
            {
                Log.E($"timeout : {session.SessionTimeout} / KeepAliveInterval : {session.KeepAliveInterval}", "KeepAliveSessionFunc");

                if (!_isReconnecting)
                {
                    ReconnectServer();
                }
            }
        }

        /// <summary>
        /// Unhooks the keep-alive handler from the old session first, so its callbacks no longer
        /// reach this object. It then tears down through DisConnect and builds a new session and
        /// sequence thread through Open, whose result is not checked.
        /// </summary>
        public void ReconnectServer()
        {
            _isReconnecting = true;
            Log.D("Laser TruFiber Reconnecting", "ReconnectServer");
            _session.KeepAlive -= KeepAliveSessionFunc;
            // DisConnect skips its bit writes when the session is already down, but still stops
            // and joins the thread.
            DisConnect();
            Open(null);
            _isReconnecting = false;
        }

        /// <summary>
        /// Returns 0 without a connected session, -2000 if any subscription call throws, and 1
        /// otherwise. Write nodes are monitored as well as read nodes, so the sequence can see the
        /// server's copy of each command bit in WriteNode[..].nRet.
        /// </summary>
        public int RegistReadNodes()
        {
            try
            {
                if (_session == null || _session.Connected == false)
                {
                    return 0;
                }

                if (this._subscription != null)
                {
                    _session.RemoveSubscription(this._subscription);
                    this._subscription = null;
                }

                // Publishes every 50 ms. With KeepAliveCount 40, an empty keep-alive comes after
                // 2000 ms without changes, and LifetimeCount 120 lets the server drop the
                // subscription after 120 intervals, 6000 ms, without publish requests.
                this._subscription = new Subscription(_session.DefaultSubscription)
                {
                    PublishingEnabled = true,
                    PublishingInterval = 50,
                    KeepAliveCount = 40,
                    LifetimeCount = 120
                };

                List<MonitoredItem> readList = new List<MonitoredItem>();
                List<MonitoredItem> writeList = new List<MonitoredItem>();
                // Every entry whose nExist is not 0 is monitored here, whatever its IsCallBack
                // flag.
                for (int i = 0; i < 100; i++)
                {
                    if (ReadNode[i].nExist == 0)
                        continue;
                    // DisplayName is the key the notification handlers use to find the entry
                    // again. The first entry with a matching name receives the value, so names
                    // should not repeat within one table.
                    readList.Add(new MonitoredItem()
                    {
                        DisplayName = ReadNode[i].strDisplayNodeName,
                        StartNodeId = ReadNode[i].strNodeName,
                        SamplingInterval = (ReadNode[i].priority == 0) ? 100 : 200  //sampling interval
                    });
                }
                for (int i = 0; i < 100; i++)
                {
                    if (WriteNode[i].nExist == 0)
                        continue;
                    writeList.Add(new MonitoredItem()
                    {
                        DisplayName = WriteNode[i].strDisplayNodeName,
                        StartNodeId = WriteNode[i].strNodeName,
                        SamplingInterval = (WriteNode[i].priority == 0) ? 100 : 200  //sampling interval
                    });
                }

                // Read items update ReadNode and write items update WriteNode, each under its own
                // lock.
                readList.ForEach(i => i.Notification += OnNotificationRead);

                writeList.ForEach(i => i.Notification += OnNotificationWrite);

                this._subscription.AddItems(readList);
                this._subscription.AddItems(writeList);

                // The subscription is attached to the session before Create sends it and its items
                // to the server.
                this._session.AddSubscription(_subscription);
                this._subscription.Create();
            }
            catch (Exception)
            {
                // The exception is discarded, so the caller only sees -2000.
                return -2000;
            }
            return 1;
        }

        /// <summary>
        /// Writes one node's Value attribute with full diagnostics requested, and returns the
        /// Variant that was sent, not a value read back. A bad status becomes a
        /// ServiceResultException for the caller.
        /// </summary>
        private Opc.Ua.Variant WriteNodeValue(Opc.Ua.NodeId nodeId, object value)
        {
            try
            {
                Opc.Ua.WriteValueCollection writeValues = new Opc.Ua.WriteValueCollection();
                {
                    Opc.Ua.WriteValue writeValue = new Opc.Ua.WriteValue();
                    writeValue.NodeId = nodeId;
                    writeValue.AttributeId = Attributes.Value;
                    // The Variant takes the runtime type of value, so SetData's int goes to the
                    // server as an Int32.
                    writeValue.Value.WrappedValue = new Variant(value);

                    writeValues.Add(writeValue);
                }
                Opc.Ua.RequestHeader requestHeader = new Opc.Ua.RequestHeader();
                requestHeader.ReturnDiagnostics = (uint)DiagnosticsMasks.All;
                StatusCodeCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                lock (sessionLock)
                {
                    ResponseHeader responseHeader = _session.Write(
                    requestHeader,
                    writeValues,
                    out results,
                    out diagnosticInfos);

                    // ValidateResponse throws if the result count differs from the request, which
                    // guarantees that results[0] exists below.
                    ClientBase.ValidateResponse(results, writeValues);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, writeValues);

                    if (StatusCode.IsBad(results[0]))
                    {
                        throw ServiceResultException.Create(results[0], 0, diagnosticInfos, responseHeader.StringTable);
                    }
                    return writeValues[0].Value.WrappedValue;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Writes one 16-bit slice of value to each node, in order, in a single request. 16 * i
        /// binds tighter than &gt;&gt;, so node i gets bits 16i to 16i+15; with value 0x0001FFFF,
        /// node 0 gets 0xFFFF and node 1 gets 1.
        /// </summary>
        private bool WriteNodesValue(List<Opc.Ua.NodeId> nodesId, int value)
        {
            try
            {
                Opc.Ua.WriteValueCollection writeValues = new Opc.Ua.WriteValueCollection();
                for (int i = 0; i < nodesId.Count; i++)
                {
                    Opc.Ua.WriteValue writeValue = new Opc.Ua.WriteValue();
                    writeValue.NodeId = nodesId[i];
                    writeValue.AttributeId = Attributes.Value;
                    // Masked to 16 bits and then cast to short, so a slice of 0xFFFF travels as
                    // Int16 -1 and a slice of 0x8000 as -32768.
                    short item = (short)((value >> 16 * i) & 0xFFFF);
                    writeValue.Value.WrappedValue = new Variant(item);
                    writeValues.Add(writeValue);
                }
                Opc.Ua.RequestHeader requestHeader = new Opc.Ua.RequestHeader();
                requestHeader.ReturnDiagnostics = (uint)DiagnosticsMasks.All;
                StatusCodeCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                lock (sessionLock)
                {
                    ResponseHeader responseHeader = _session.Write(
                    requestHeader,
                    writeValues,
                    out results,
                    out diagnosticInfos);

                    ClientBase.ValidateResponse(results, writeValues);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, writeValues);

                    // Only the first node's status decides whether an exception is thrown.
                    if (StatusCode.IsBad(results[0]))
                    {
                        throw ServiceResultException.Create(results[0], 0, diagnosticInfos, responseHeader.StringTable);
                    }
                    return true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Same as the int overload, but for up to four 16-bit slices of a 64-bit value;
        /// SetMultiWord uses it.
        /// </summary>
        private bool WriteNodesValue(List<Opc.Ua.NodeId> nodesId, ulong value)
        {
            try
            {
                Opc.Ua.WriteValueCollection writeValues = new Opc.Ua.WriteValueCollection();
                for (int i = 0; i < nodesId.Count; i++)
                {
                    Opc.Ua.WriteValue writeValue = new Opc.Ua.WriteValue();
                    writeValue.NodeId = nodesId[i];
                    writeValue.AttributeId = Attributes.Value;
                    short item = (short)((value >> 16 * i) & 0xFFFF);
                    writeValue.Value.WrappedValue = new Variant(item);
                    writeValues.Add(writeValue);
                }
                Opc.Ua.RequestHeader requestHeader = new Opc.Ua.RequestHeader();
                requestHeader.ReturnDiagnostics = (uint)DiagnosticsMasks.All;
                StatusCodeCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                lock (sessionLock)
                {
                    ResponseHeader responseHeader = _session.Write(
                    requestHeader,
                    writeValues,
                    out results,
                    out diagnosticInfos);

                    ClientBase.ValidateResponse(results, writeValues);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, writeValues);

                    if (StatusCode.IsBad(results[0]))
                    {
                        throw ServiceResultException.Create(results[0], 0, diagnosticInfos, responseHeader.StringTable);
                    }
                    return true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs on the subscription's notification thread for each read item. Each queued value
        /// with a good status is parsed from its text form according to the entry's nNodeType,
        /// multiplied by nDigit and stored under readNodeLock. Values with a bad status are
        /// dropped, and the cache keeps its last value.
        /// </summary>
        private void OnNotificationRead(MonitoredItem item, MonitoredItemNotificationEventArgs e)
        {
            try
            {
                // DequeueValues yields every value queued since the last notification, so several
                // changes can be applied in one call, and the last one stays cached.
                foreach (var value in item.DequeueValues())
                {
                    if (StatusCode.IsGood(value.StatusCode))
                    {
                        lock (readNodeLock)
                        {
                            // The entry is found by a linear search on DisplayName. A name with no
                            // configured entry leaves work at -1, and the value is ignored.
                            int work = -1;
                            for (int i = 0; i < 100; i++)
                            {
                                if (ReadNode[i].nExist == 1 && ReadNode[i].strDisplayNodeName == item.DisplayName)
                                {
                                    work = i;
                                    break;
                                }
                            }
                            if (0 <= work && work < 100)
                            {
                                // Every value goes through ToString and back, so parsing follows
                                // the current culture. A parse failure is rethrown out of the
                                // handler, and the remaining queued values of this item are not
                                // applied.
                                string str = value.Value.ToString();
                                switch (ReadNode[work].nNodeType)
                                {
                                    case (byte)NODETYPE.SBYTE:
                                        ReadNode[work].nRet = int.Parse(str) * ReadNode[work].nDigit;
                                        break;
                                    case (byte)NODETYPE.FLOAT:
                                        ReadNode[work].dRet = double.Parse(str) * ReadNode[work].nDigit;
                                        break;
                                    case (byte)NODETYPE.STRING:
                                        ReadNode[work].strRet = str;
                                        break;
                                    case (byte)NODETYPE.UNS16:
                                        // The product is truncated to ushort. With the default
                                        // nDigit of 1, a word 1234 is cached as 1234.
                                        ReadNode[work].n16Ret = (ushort)(int.Parse(str) * ReadNode[work].nDigit);
                                        break;
                                    case (byte)NODETYPE.UNS32:
                                        ReadNode[work].n32Ret = (uint)(uint.Parse(str) * ReadNode[work].nDigit);
                                        break;
                                    case (byte)NODETYPE.UNS64:
                                        ReadNode[work].n64Ret = ulong.Parse(str) * (ulong)ReadNode[work].nDigit;
                                        break;
                                    case (byte)NODETYPE.BOOL:
                                        // bool.ToString gives "True" or "False", so any other text
                                        // counts as 0.
                                        if (str == "True")
                                            ReadNode[work].nRet = 1;
                                        else
                                            ReadNode[work].nRet = 0;
                                        break;
                                    case (byte)NODETYPE.BYTE:
                                        ReadNode[work].nRet = byte.Parse(str) * ReadNode[work].nDigit;
                                        break;
                                }
                            }
                        } //ReadNode lock
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Mirror of OnNotificationRead for command nodes. It keeps WriteNode's cached value equal
        /// to what the server holds, which is what the sequence steps ending in _CHK wait for after
        /// each write.
        /// </summary>
        private void OnNotificationWrite(MonitoredItem item, MonitoredItemNotificationEventArgs e)
        {
            try
            {
                foreach (var value in item.DequeueValues())
                {
                    if (StatusCode.IsGood(value.StatusCode))
                    {
                        lock (writeNodeLock)
                        {
                            int work = -1;
                            for (int i = 0; i < 100; i++)
                            {
                                // Matching uses WriteNode display names only. They are separate
                                // from ReadNode's even where the same text appears in both tables,
                                // such as "PROGRAM NO".
                                if (WriteNode[i].nExist == 1 && WriteNode[i].strDisplayNodeName == item.DisplayName)
                                {
                                    work = i;
                                    break;
                                }
                            }
                            if (0 <= work && work < 100)
                            {
                                string str = value.Value.ToString();
                                switch (WriteNode[work].nNodeType)
                                {
                                    case (byte)NODETYPE.SBYTE:
                                        WriteNode[work].nRet = int.Parse(str) * WriteNode[work].nDigit;
                                        break;
                                    case (byte)NODETYPE.FLOAT:
                                        WriteNode[work].dRet = double.Parse(str) * WriteNode[work].nDigit;
                                        break;
                                    case (byte)NODETYPE.STRING:
                                        WriteNode[work].strRet = str;
                                        break;
                                    case (byte)NODETYPE.UNS16:
                                        WriteNode[work].n16Ret = (ushort)(int.Parse(str) * WriteNode[work].nDigit);
                                        break;
                                    case (byte)NODETYPE.UNS32:
                                        WriteNode[work].n32Ret = (uint)(uint.Parse(str) * WriteNode[work].nDigit);
                                        break;
                                    case (byte)NODETYPE.UNS64:
                                        WriteNode[work].n64Ret = ulong.Parse(str) * (ulong)WriteNode[work].nDigit;
                                        break;
                                    case (byte)NODETYPE.BOOL:
                                        if (str == "True")
                                            WriteNode[work].nRet = 1;
                                        else
                                            WriteNode[work].nRet = 0;
                                        break;
                                    case (byte)NODETYPE.BYTE:
                                        WriteNode[work].nRet = byte.Parse(str) * WriteNode[work].nDigit;
                                        break;
                                }
                            }
                        } //WriteNode lock
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Steps of the sequence thread, grouped as laser on (including the parameter-change branch
        /// entered at SEQ_LASER_ON_DEACTIVATE), laser off, pilot on and pilot off. Each group ends
        /// by returning to SEQ_NONE, where the thread idles and new commands are accepted.
        /// </summary>
        public enum eSeqStep : int
        {
            SEQ_NONE = 0,
            SEQ_LASER_ON_START,
            SEQ_LASER_ON_EXT_ACTIVE_CHK,
            SEQ_LASER_RESET_ON_CHK,
            SEQ_LASER_RESET_ON_DELAY,
            SEQ_LASER_RESET_OFF_CHK,
            SEQ_LASER_ON_LASER_ON_CHK,
            SEQ_LASER_ON_READY_CHK,
            SEQ_LASER_ON_STATICAL_ON_CHK,
            SEQ_LASER_ON_PROG_ACTIVE_CHK,
            SEQ_LASER_ON_DEACTIVATE,
            SEQ_LASER_ON_CHANGE_PROG_INFO,

            SEQ_LASER_OFF_START,
            SEQ_LASER_OFF_PROG_STOP_ON_CHK,
            SEQ_LASER_OFF_PROG_STOP_ON_DELAY,
            SEQ_LASER_OFF_PROG_STOP_OFF_CHK,

            SEQ_LASER_PILOT_LASER_ON_START,
            SEQ_LASER_PILOT_LASER_ON_EXT_ACTIVE_CHK,
            SEQ_LASER_PILOT_LASER_ON_RESET_ON_CHK,
            SEQ_LASER_PILOT_LASER_ON_RESET_ON_DELAY,
            SEQ_LASER_PILOT_LASER_ON_RESET_OFF_CHK,
            SEQ_LASER_PILOT_LASER_ON_PILOT_LASER_ON_CHK,

            SEQ_LASER_PILOT_LASER_OFF_START,
            SEQ_LASER_PILOT_LASER_OFF_CHK,
            SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_ON_CHK,
            SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_DELAY,
            SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_OFF_CHK,
        }

        /// <summary>
        /// Polls every 20 ms and handles one step per pass, so each step either issues writes and
        /// moves on, or tests cached feedback and waits. Most waits time out nLeadTime seconds
        /// after dtCheckTime and end at SEQ_NONE with STATUS_LASER_ERROR; an exception in any pass
        /// does the same.
        /// </summary>
        public void TruFiberThread_Seq()
        {
            // The pilot steps compare this value in milliseconds, and two of them double it to
            // 20000 ms.
            int nLeadTime = 10;    //10sec;

            while (!m_bStopSeq)
            {
                Thread.Sleep(20);

                try
                {
                    // While idle, a cached fault or a blocked light path marks the status as
                    // error. Nothing in this check clears it again; only a later sequence assigns
                    // a new status.
                    if (nSequence == eSeqStep.SEQ_NONE)
                    {
                        if (ReadNode[csReadNodeNo.FAULT_LASER].nRet == 1 || ReadNode[csReadNodeNo.LIGHTPATH_BLOCKED].nRet == 1)
                        {
                            nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                        }
                    }

                    switch (nSequence)
                    {
                        case eSeqStep.SEQ_NONE:
                            {
                            }
                            break;
                        // Laser on begins by raising external activation and moving to the step
                        // that waits for its confirmation.
                        case eSeqStep.SEQ_LASER_ON_START:
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ON_STEP;
                                SetData(csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV, 1);
                                dtCheckTime = DateTime.Now;
                                nSequence = eSeqStep.SEQ_LASER_ON_EXT_ACTIVE_CHK;
                            }
                            break;
                        // Waits for EXT_ACTIVATION_ACTIVE. After 10 s without it, the sequence
                        // ends in error.
                        case eSeqStep.SEQ_LASER_ON_EXT_ACTIVE_CHK:
                            {
                                if (ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].nRet == 1)
                                {
                                    dtCheckTime = DateTime.Now;
                                    // Program number 0 and pilot off are written before RESET is
                                    // raised.
                                    SetData(csWriteNodeNo.INPUT_WORD1_PROGRAM_NO, 0);
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_PILOT_LASER_ON, 0);
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_RESET, 1);
                                    nSequence = eSeqStep.SEQ_LASER_RESET_ON_CHK;
                                }
                                else
                                {
                                    // Here nLeadTime is in seconds, compared with TotalSeconds
                                    // since dtCheckTime.
                                    if (nLeadTime < DateTime.Now.Subtract(dtCheckTime).TotalSeconds)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // Waits for the subscription to report the server's RESET input as 1,
                        // which confirms that the write arrived.
                        case eSeqStep.SEQ_LASER_RESET_ON_CHK:
                            {
                                if (WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].nRet == 1)
                                {
                                    dtCheckTime = DateTime.Now;
                                    nSequence = eSeqStep.SEQ_LASER_RESET_ON_DELAY;
                                }
                                else
                                {
                                    if (nLeadTime < DateTime.Now.Subtract(dtCheckTime).TotalSeconds)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // Holds RESET until the cached fault clears or 0.5 s pass, then drops it.
                        // With FAULT_LASER already 0, it moves on in the first pass.
                        case eSeqStep.SEQ_LASER_RESET_ON_DELAY:
                            {
                                if ((ReadNode[csReadNodeNo.FAULT_LASER].nRet == 0) || (DateTime.Now.Subtract(dtCheckTime).TotalSeconds > 0.5))
                                {
                                    dtCheckTime = DateTime.Now;
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_RESET, 0);
                                    nSequence = eSeqStep.SEQ_LASER_RESET_OFF_CHK;
                                }
                                else
                                {
                                    if (nLeadTime < DateTime.Now.Subtract(dtCheckTime).TotalSeconds)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // After RESET reads back 0, LASER_ON is raised.
                        case eSeqStep.SEQ_LASER_RESET_OFF_CHK:
                            {
                                if (WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].nRet == 0)
                                {
                                    dtCheckTime = DateTime.Now;
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_LASERON, 1);
                                    nSequence = eSeqStep.SEQ_LASER_ON_LASER_ON_CHK;
                                }
                                else
                                {
                                    if (nLeadTime < DateTime.Now.Subtract(dtCheckTime).TotalSeconds)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // LASER_IS_ON confirms that the device accepted laser on, and
                        // REQUEST_LASER is then raised.
                        case eSeqStep.SEQ_LASER_ON_LASER_ON_CHK:
                            {
                                if (ReadNode[csReadNodeNo.LASER_IS_ON].nRet == 1)
                                {
                                    dtCheckTime = DateTime.Now;
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER, 1);
                                    nSequence = eSeqStep.SEQ_LASER_ON_READY_CHK;
                                }
                                else
                                {
                                    if (nLeadTime < DateTime.Now.Subtract(dtCheckTime).TotalSeconds)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // At LASER_READY the path splits on AutoProgramStart. True also starts the
                        // program with PSTART_STATICAL and waits for PROG_ACTIVE; false reports
                        // ready straight away. SEQ_LASER_ON_CHANGE_PROG_INFO also returns here.
                        case eSeqStep.SEQ_LASER_ON_READY_CHK:
                            {
                                if (ReadNode[csReadNodeNo.LASER_READY].nRet == 1)
                                {
                                    Log.D("Laser Ready OK");
                                    if (AutoProgramStart == true)
                                    {
                                        dtCheckTime = DateTime.Now;
                                        SetData(csWriteNodeNo.INPUT_BIT_WORD0_PSTARTSTATICAL, 1);
                                        Log.D("Laser Pstart Statical OK");
                                        nSequence = eSeqStep.SEQ_LASER_ON_PROG_ACTIVE_CHK;
                                    }
                                    else
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_READY;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                                else
                                {
                                    if (nLeadTime < DateTime.Now.Subtract(dtCheckTime).TotalSeconds)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // PROG_ACTIVE ends the laser-on sequence with a ready status.
                        case eSeqStep.SEQ_LASER_ON_PROG_ACTIVE_CHK:
                            {
                                if (ReadNode[csReadNodeNo.PROG_ACTIVE].nRet == 1)
                                {
                                    nLaserStatus = eLaserStatus.STATUS_LASER_READY;
                                    nSequence = eSeqStep.SEQ_NONE;
                                }
                                else
                                {
                                    if (nLeadTime < DateTime.Now.Subtract(dtCheckTime).TotalSeconds)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // Entered from UpdatesDatasIfChanged. With the program running, dropping
                        // PSTART_STATICAL stops it, and the next step waits for PROG_COMPLETED.
                        case eSeqStep.SEQ_LASER_ON_DEACTIVATE:
                            {
                                if (ReadNode[csReadNodeNo.PROG_ACTIVE].nRet == 1)
                                {
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_PSTARTSTATICAL, 0);
                                    dtCheckTime = DateTime.Now;
                                    nSequence = eSeqStep.SEQ_LASER_ON_CHANGE_PROG_INFO;
                                }
                                else
                                {
                                    //Param 변경 시점에 이미 비활성 상태면 Fail
                                    nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                    nSequence = eSeqStep.SEQ_NONE;
                                }
                            }
                            break;
                        // Also entered from SetProgEnd. PROG_COMPLETED sets
                        // STATUS_LASER_INFO_CHANGE and returns to the ready check, which restarts
                        // the program when AutoProgramStart is true. After 10 s without it, RESET
                        // is raised and left at 1, and the status becomes error.
                        case eSeqStep.SEQ_LASER_ON_CHANGE_PROG_INFO:
                            {
                                if (ReadNode[csReadNodeNo.PROG_COMPLETED].nRet == 1)
                                {
                                    nLaserStatus = eLaserStatus.STATUS_LASER_INFO_CHANGE;
                                    nSequence = eSeqStep.SEQ_LASER_ON_READY_CHK;
                                }
                                else
                                {
                                    if (nLeadTime < DateTime.Now.Subtract(dtCheckTime).TotalSeconds)
                                    {
                                        SetData(csWriteNodeNo.INPUT_BIT_WORD0_RESET, 1);
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // Laser off: stops the program start, raises PROG_STOP and turns the pilot
                        // off in one pass, then waits for PROG_STOP to echo.
                        case eSeqStep.SEQ_LASER_OFF_START:
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_OFF_STEP;
                                SetData(csWriteNodeNo.INPUT_BIT_WORD0_PSTARTSTATICAL, 0);
                                SetData(csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP, 1);
                                SetData(csWriteNodeNo.INPUT_BIT_WORD0_PILOT_LASER_ON, 0);
                                dtCheckTime = DateTime.Now;
                                nSequence = eSeqStep.SEQ_LASER_OFF_PROG_STOP_ON_CHK;
                            }
                            break;
                        case eSeqStep.SEQ_LASER_OFF_PROG_STOP_ON_CHK:
                            {
                                if (WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP].nRet == 1)
                                {
                                    dtCheckTime = DateTime.Now;
                                    nSequence = eSeqStep.SEQ_LASER_OFF_PROG_STOP_ON_DELAY;
                                }
                                else
                                {
                                    if (nLeadTime < DateTime.Now.Subtract(dtCheckTime).TotalSeconds)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // Keeps PROG_STOP high until PROG_ACTIVE drops or 0.5 s pass. The step has
                        // no timeout of its own, because the 0.5 s branch moves on in any case.
                        case eSeqStep.SEQ_LASER_OFF_PROG_STOP_ON_DELAY:
                            {
                                if ((ReadNode[csReadNodeNo.PROG_ACTIVE].nRet == 0) || (DateTime.Now.Subtract(dtCheckTime).TotalSeconds > 0.5))
                                {
                                    dtCheckTime = DateTime.Now;
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP, 0);
                                    nSequence = eSeqStep.SEQ_LASER_OFF_PROG_STOP_OFF_CHK;
                                }
                            }
                            break;
                        // Once PROG_STOP reads back 0, the remaining bits are cleared in the
                        // reverse of the laser-on order. nLaserStatus is not changed on this path.
                        case eSeqStep.SEQ_LASER_OFF_PROG_STOP_OFF_CHK:
                            {
                                if (WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP].nRet == 0)
                                {
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER, 0);
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_LASERON, 0);
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV, 0);
                                    nSequence = eSeqStep.SEQ_NONE;
                                }
                                else
                                {
                                    if (nLeadTime < DateTime.Now.Subtract(dtCheckTime).TotalSeconds)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;

                        // Pilot on: in one pass, external activation goes on, laser on goes off
                        // and program 35 is selected.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_START:
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ON_STEP;
                                SetData(csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV, 1);
                                SetData(csWriteNodeNo.INPUT_BIT_WORD0_LASERON, 0);
                                SetData(csWriteNodeNo.INPUT_WORD1_PROGRAM_NO, 35);
                                dtCheckTime = DateTime.Now;
                                nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_EXT_ACTIVE_CHK;
                            }
                            break;
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_EXT_ACTIVE_CHK:
                            {
                                if (ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].nRet == 1)
                                {
                                    dtCheckTime = DateTime.Now;
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_RESET, 1);
                                    nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_ON_CHK;
                                }
                                else
                                {
                                    // The pilot steps compare timeouts in milliseconds, and
                                    // nLeadTime * 1000 is 10000 ms.
                                    if (((DateTime.Now.Subtract(dtCheckTime)).TotalMilliseconds) > nLeadTime * 1000)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_ON_CHK:
                            {
                                if (WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].nRet == 1)
                                {
                                    dtCheckTime = DateTime.Now;
                                    nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_ON_DELAY;
                                }
                                else
                                {
                                    // Twice the lead time here, 20000 ms, for the RESET echo.
                                    if (((DateTime.Now.Subtract(dtCheckTime)).TotalMilliseconds) > nLeadTime * 1000 * 2)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // Fixed 500 ms RESET pulse. No feedback is checked before RESET is
                        // dropped.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_ON_DELAY:
                            {
                                if ((DateTime.Now.Subtract(dtCheckTime)).TotalMilliseconds > 500)
                                {
                                    dtCheckTime = DateTime.Now;
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_RESET, 0);
                                    nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_OFF_CHK;
                                }
                            }
                            break;
                        // After RESET reads back 0, REQUEST_LASER and PILOT_LASER_ON are raised
                        // together.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_OFF_CHK:
                            {
                                if (WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_RESET].nRet == 0)
                                {
                                    dtCheckTime = DateTime.Now;
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER, 1);
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_PILOT_LASER_ON, 1);
                                    nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_PILOT_LASER_ON_CHK;
                                }
                                else
                                {
                                    if (((DateTime.Now.Subtract(dtCheckTime)).TotalMilliseconds) > nLeadTime * 1000 * 2)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // Success reports STATUS_NONE rather than a ready status.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_PILOT_LASER_ON_CHK:
                            {
                                if (ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].nRet == 1)
                                {
                                    nLaserStatus = eLaserStatus.STATUS_NONE;
                                    nSequence = eSeqStep.SEQ_NONE;
                                }
                                else
                                {
                                    if (((DateTime.Now.Subtract(dtCheckTime)).TotalMilliseconds) > nLeadTime * 1000)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // Pilot off: clears laser on, request and pilot bits and selects program
                        // 35. The status shows STATUS_LASER_ON_STEP for the whole sequence and is
                        // not changed at the end.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_START:
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ON_STEP;
                                SetData(csWriteNodeNo.INPUT_BIT_WORD0_LASERON, 0);
                                SetData(csWriteNodeNo.INPUT_WORD1_PROGRAM_NO, 35);
                                SetData(csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER, 0);
                                SetData(csWriteNodeNo.INPUT_BIT_WORD0_PILOT_LASER_ON, 0);
                                dtCheckTime = DateTime.Now;
                                nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_CHK;
                            }
                            break;
                        // When PILOT_LASER_IS_ON drops, REQUEST_LASER is raised again for a 500 ms
                        // pulse.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_CHK:
                            {
                                if (ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].nRet == 0)
                                {
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER, 1);
                                    dtCheckTime = DateTime.Now;
                                    nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_ON_CHK;
                                }
                                else
                                {
                                    if (((DateTime.Now.Subtract(dtCheckTime)).TotalMilliseconds) > nLeadTime * 1000)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        // Waits for the REQUEST_LASER echo before the pulse timer starts.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_ON_CHK:
                            {
                                if (WriteNode[csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER].nRet == 1)
                                {
                                    dtCheckTime = DateTime.Now;
                                    nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_DELAY;
                                }
                                else
                                {
                                    if (((DateTime.Now.Subtract(dtCheckTime)).TotalMilliseconds) > nLeadTime * 1000)
                                    {
                                        nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                        nSequence = eSeqStep.SEQ_NONE;
                                    }
                                }
                            }
                            break;
                        case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_DELAY:
                            {
                                if ((DateTime.Now.Subtract(dtCheckTime)).TotalMilliseconds > 500)
                                {
                                    SetData(csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER, 0);
                                    nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_OFF_CHK;
                                }
                            }
                            break;
                        // The last step drops external activation with no feedback check.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_OFF_CHK:
                            {
                                SetData(csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV, 0);
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;
                    }
                }
                catch
                {
                    // An exception from any write ends the sequence as an error, and the loop
                    // keeps running.
                    nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                    nSequence = eSeqStep.SEQ_NONE;
                }
            }
        }

        /// <summary>
        /// Synchronous read of one node's Value attribute under sessionLock. Returns the DataValue
        /// with both timestamps, or logs and returns null when the read fails, the status is bad or
        /// there is no session.
        /// </summary>
        public Opc.Ua.DataValue ReadNodeValue(Opc.Ua.NodeId nodeId)
        {
            try
            {
                Opc.Ua.ReadValueIdCollection nodesToRead = new Opc.Ua.ReadValueIdCollection();
                Opc.Ua.ReadValueId item = new Opc.Ua.ReadValueId()
                {
                    NodeId = nodeId,
                    AttributeId = Attributes.Value
                };
                nodesToRead.Add(item);
                Opc.Ua.RequestHeader requestHeader = new Opc.Ua.RequestHeader()
                {
                    Timestamp = DateTime.UtcNow,
                    TimeoutHint = 10000,
                    ReturnDiagnostics = 0
                };

                lock (sessionLock)
                {
                    ResponseHeader responseHeader = _session.Read(
                    null,
                    0,
                    TimestampsToReturn.Both,
                    nodesToRead,
                    out DataValueCollection results,
                    out DiagnosticInfoCollection diagnosticInfos);

                    ClientBase.ValidateResponse(results, nodesToRead);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToRead);

                    // A bad status is turned into an exception, so the catch below handles it the
                    // same way as a transport error.
                    if (StatusCode.IsBad(results[0].StatusCode))
                    {
                        ServiceResult result = ClientBase.GetResult(results[0].StatusCode, 0, diagnosticInfos, responseHeader);
                        throw new ServiceResultException(result);
                    }
                    return results[0];
                }
            }
            catch (Exception ex)
            {
                Log.I("TruFiber ReadNode Exception ; " + ex.Message, "ReadNodeValue");
                // Null reaches the caller in place of an exception.
                return null;
            }
        }

        /// <summary>
        /// Reads all given nodes in one request and returns the values in request order. Unlike
        /// ReadNodeValue it rethrows failures, and a single bad status fails the whole call.
        /// </summary>
        public List<Opc.Ua.DataValue> ReadNodeListValue(List<Opc.Ua.NodeId> nodeIdList)
        {
            try
            {
                Opc.Ua.ReadValueIdCollection nodesToRead = new Opc.Ua.ReadValueIdCollection();
                foreach (var nodeId in nodeIdList)
                {
                    Opc.Ua.ReadValueId item = new Opc.Ua.ReadValueId()
                    {
                        NodeId = nodeId,
                        AttributeId = Attributes.Value
                    };
                    nodesToRead.Add(item);
                }

                DataValueCollection datavalues = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                lock (sessionLock)
                {
                    ResponseHeader responseHeader = _session.Read(
                    null,
                    0,
                    TimestampsToReturn.Both,
                    nodesToRead,
                    out datavalues,
                    out diagnosticInfos);

                    ClientBase.ValidateResponse(datavalues, nodesToRead);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToRead);

                    foreach (var v in datavalues)
                    {
                        if (StatusCode.IsBad(v.StatusCode))
                        {
                            ServiceResult result = ClientBase.GetResult(v.StatusCode, 0, diagnosticInfos, responseHeader);
                            throw new ServiceResultException(result);
                        }
                    }

                    return datavalues;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same rule as GetLaserReady, but without the simulation shortcut.
        /// </summary>
        public bool GetLaserEmissionEnable()
        {
            lock (readNodeLock)
            {
                if (AutoProgramStart == true)
                {
                    return (ReadNode[csReadNodeNo.PROG_ACTIVE].nRet == 1 ? true : false);
                }
                else
                {
                    return (ReadNode[csReadNodeNo.LASER_READY].nRet == 1 ? true : false);
                }
            }
        }

        /// <summary>
        /// Live read of the EMISSION_ON node under readNodeLock. A null result from ReadNodeValue
        /// makes the .Value access throw.
        /// </summary>
        public bool GetLaserEmissionOn()
        {
            lock (readNodeLock)
            {
                Opc.Ua.NodeId node = new Opc.Ua.NodeId(ReadNode[csReadNodeNo.EMISSION_ON].strNodeName);
                return (Convert.ToBoolean(ReadNodeValue(node).Value) ? true : false);
            }
        }

        public bool GetPilotLaserOn()
        {
            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].nRet == 1 ? true : false);
            }
        }

        /// <summary>
        /// Builds a bit mask, bit 0 for FAULT_LASER and bit 1 for SIK_OPEN, and returns true for
        /// any non-zero mask. For example, SIK_OPEN alone gives 2, which returns true.
        /// </summary>
        public bool GetLaserError()
        {
            int nLaserError = 0;
            lock (readNodeLock)
            {
                nLaserError += (ReadNode[csReadNodeNo.FAULT_LASER].nRet == 1 ? 1 : 0);
                nLaserError += (ReadNode[csReadNodeNo.SIK_OPEN].nRet == 1 ? 1 << 1 : 0);
            }

            return (nLaserError == 0 ? false : true);
        }

        public bool GetExternalActivation()
        {
            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].nRet == 1 ? true : false);
            }
        }

        public bool GetLaserIsOn()
        {
            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.LASER_IS_ON].nRet == 1 ? true : false);
            }
        }

        public bool GetLaserAssigned()
        {
            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.LASER_ASSIGNED].nRet == 1 ? true : false);
            }
        }

        /// <summary>
        /// True in simulation. Otherwise it tests PROG_ACTIVE when AutoProgramStart is set and
        /// LASER_READY when it is not, the same condition the laser-on sequence ends on.
        /// </summary>
        public bool GetLaserReady()
        {
            if (_IsSimul == true)
                return true;

            lock (readNodeLock)
            {
                if (AutoProgramStart == true)
                {
                    return (ReadNode[csReadNodeNo.PROG_ACTIVE].nRet == 1 ? true : false);
                }
                else
                {
                    return (ReadNode[csReadNodeNo.LASER_READY].nRet == 1 ? true : false);
                }
            }
        }

        public bool GetProgramActive()
        {
            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.PROG_ACTIVE].nRet == 1 ? true : false);
            }
        }

        /// <summary>
        /// True in simulation; otherwise the cached PROG_COMPLETED bit.
        /// </summary>
        public bool GetProgramCompleted()
        {
            if (_IsSimul == true)
                return true;

            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.PROG_COMPLETED].nRet == 1 ? true : false);
            }
        }

        public bool GetProgramCancelled()
        {
            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.PROG_CANCELLED].nRet == 1 ? true : false);
            }
        }

        public int GetProgramNo()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.PROGRAM_NO].n16Ret;
            }
        }

        public bool GetMonitoring()
        {
            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.MONITORING].nRet == 1 ? true : false);
            }
        }

        public bool GetFaultLaser()
        {
            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.FAULT_LASER].nRet == 1 ? true : false);
            }
        }

        public bool GetEStopOpen()
        {
            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.SYS_LASER_ESTOP_OPEN].nRet == 1 ? true : false);
            }
        }

        /// <summary>
        /// Returns true only when the cached message type equals 1. Any other value, including a
        /// negative one, gives false.
        /// </summary>
        public bool GetLastMessageType()
        {
            lock (readNodeLock)
            {
                return (ReadNode[csReadNodeNo.LASTMESSAGE_TYPE].nRet == 1 ? true : false);
            }
        }
        /// <summary>
        /// These message fields come from the subscription cache, as last notified.
        /// </summary>
        public int GetLastMessageCompID()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.LASTMESSAGE_COMPID].nRet;
            }
        }
        public int GetLastMessageCompNum()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.LASTMESSAGE_COMPNUM].nRet;
            }
        }
        public int GetLastMessageMsgCode()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.LASTMESSAGE_MSGCODE].n16Ret;
            }
        }
        public string GetLastMessageShortText()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.LASTMESSAGE_SHORTTEXT].strRet;
            }
        }
        public string GetLastMessageTimeStamp()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.LASTMESSAGE_TIMESTAMP].strRet;
            }
        }

        /// <summary>
        /// Polls the cached PROG_ACTIVE bit every 10 ms without taking readNodeLock, and gives up
        /// with false after 10000 ms.
        /// </summary>
        public bool WaitLaserActivate()
        {
            DateTime dtStart = DateTime.Now;
            while (!(ReadNode[csReadNodeNo.PROG_ACTIVE].nRet == 1))
            {
                Thread.Sleep(10);

                if (10000 < DateTime.Now.Subtract(dtStart).TotalMilliseconds)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Changes AutoProgramStart, which the ready-check step and GetLaserReady read the next
        /// time they run.
        /// </summary>
        public void SetIsSeqRunning(bool bOn)
        {
            //Stop시 Star Set Bit OFF해서 Timeout 발생 막기 위해
            Log.D($"Set Is Seq Runng {bOn}");
            AutoProgramStart = bOn;
        }

        public int GetProgramLineNo()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.PROGRAM_LINE_NO].n16Ret;
            }
        }

        /// <summary>
        /// no indexes WriteNode directly, without GetData's 100 offset, and the cached UNS16 value
        /// is returned. For other node types, n16Ret keeps whatever it last held.
        /// </summary>
        public int GetWriteInputWord(int no)
        {
            lock (writeNodeLock)
            {
                return WriteNode[no].n16Ret;
            }
        }

        /// <summary>
        /// Takes readNodeLock but returns a constant empty string.
        /// </summary>
        public string GetCenterPower()
        {
            lock (readNodeLock)
            {
                return "";
            }
        }

        public string GetRingPower()
        {
            return null;
        }



        /// <summary>
        /// These direct bit setters bypass the sequence thread and its timeouts, and they return
        /// SetData's 0 or 1.
        /// </summary>
        public int SetExternalActivation(bool bOn)
        {
            return SetData(csWriteNodeNo.INPUT_BIT_WORD0_EXTACTIV, (bOn ? 1 : 0));
        }
        public int SetLaserReset(bool bOn)
        {
            return SetData(csWriteNodeNo.INPUT_BIT_WORD0_RESET, (bOn ? 1 : 0));
        }
        public int SetLaserOn(bool bOn)
        {
            return SetData(csWriteNodeNo.INPUT_BIT_WORD0_LASERON, (bOn ? 1 : 0));
        }
        public int SetRequestLaser(bool bOn)
        {
            return SetData(csWriteNodeNo.INPUT_BIT_WORD0_REQUEST_LASER, (bOn ? 1 : 0));
        }

        public int SetProgramStartDynamic(bool bOn)
        {
            return SetData(csWriteNodeNo.INPUT_BIT_WORD0_PSTARTDYN, (bOn ? 1 : 0));
        }
        public int SetPStartStatical(bool bOn)
        {
            return SetData(csWriteNodeNo.INPUT_BIT_WORD0_PSTARTSTATICAL, (bOn ? 1 : 0));
        }
        public int SetProgramStop(bool bOn)
        {
            return SetData(csWriteNodeNo.INPUT_BIT_WORD0_PROGSTOP, (bOn ? 1 : 0));
        }

        /// <summary>
        /// Unlike LaserOff, this skips the SEQ_NONE check and replaces whatever step is running.
        /// </summary>
        public void SetReset()
        {
            //LaserOff과 동일한 기능으로 사용
            nSequence = eSeqStep.SEQ_LASER_OFF_START;
        }

        /// <summary>
        /// Resets the wait timer and jumps straight into waiting for PROG_COMPLETED, again without
        /// checking the current step.
        /// </summary>
        public void SetProgEnd()
        {
            dtCheckTime = DateTime.Now;
            nSequence = eSeqStep.SEQ_LASER_ON_CHANGE_PROG_INFO;
        }

        /// <summary>
        /// Writes the UNS16 program-number word directly. The laser-on and pilot sequences
        /// overwrite it with 0 and 35.
        /// </summary>
        public int SetProgramNo(int no)
        {
            return SetData(csWriteNodeNo.INPUT_WORD1_PROGRAM_NO, no);
        }

        /// <summary>
        /// Raw writes of input words 03 and 04; the value is sent exactly as given.
        /// </summary>
        public int SetPowerInInputWord3(int value1)
        {
            return SetData(csWriteNodeNo.INPUT_WORD3, value1);
        }

        public int SetPowerInInputWord4(int value1)
        {
            return SetData(csWriteNodeNo.INPUT_WORD4, value1);
        }



        /// <summary>
        /// Logs the node tree below startNode through the current session, so it needs a connected
        /// session.
        /// </summary>
        public void ExplorerNodes(Opc.Ua.NodeId startNode)
        {
            this.BrowseTree(_session, startNode, 0);
        }

        /// <summary>
        /// Browses forward hierarchical references to Variable and Object nodes, logs each one
        /// indented by two spaces per level, and recurses into local node ids. For example, a node
        /// two levels down is logged with four leading spaces.
        /// </summary>
        private void BrowseTree(Session session, Opc.Ua.NodeId nodeId, int level)
        {
            byte[] continuationPoint;
            session.Browse(
                null,
                null,
                nodeId,
                0u,
                BrowseDirection.Forward,
                ReferenceTypeIds.HierarchicalReferences,
                true,
                (uint)(NodeClass.Variable | NodeClass.Object),
                out continuationPoint,
                out references);

            foreach (ReferenceDescription rd in references)
            {
                Log.I(string.Format("{0} : {1} (NodeId: {2})", new string(' ', level * 2), rd.DisplayName.Text, rd.NodeId), "BrowseTree");

                // Ids flagged as absolute are logged but not followed.
                if (!rd.NodeId.IsAbsolute)
                {
                    // 네임스페이스 인덱스 해결
                    BrowseTree(session, ExpandedNodeId.ToNodeId(rd.NodeId, session.NamespaceUris), level + 1);
                }
            }
        }

        /// <summary>
        /// Prefix that RegistParameter puts in front of each parameter name. SetHeader replaces it,
        /// and null or empty input keeps the current value.
        /// </summary>
        private string Header = @"ns=2;s=Activation.MPI-Slot03.Input.";
        public void SetHeader(string header)
        {
            if (string.IsNullOrEmpty(header))
                return;
            Header = header;
        }

        /// <summary>
        /// values maps each registered name to the same WriteValue object that octNodes holds, so
        /// WriteIW changes what SendOCT sends. octRequest is reused for every batch.
        /// </summary>
        private Dictionary<string, Opc.Ua.WriteValue> values = new Dictionary<string, Opc.Ua.WriteValue>();
        private RequestHeader octRequest = new Opc.Ua.RequestHeader();
        private WriteValueCollection octNodes = new WriteValueCollection();
        /// <summary>
        /// Status code that SendOCT uses when no parameter is registered.
        /// </summary>
        private uint ExceptionEmptyNodes = 10001;
        /// <summary>
        /// Call this before registering a new parameter set. Both collections are cleared together
        /// so they stay in step.
        /// </summary>
        public void ClearRegist()
        {
            values.Clear();
            octNodes.Clear();
        }

        /// <summary>
        /// Returns false for a name that was never registered. The double is stored as a Variant,
        /// so the node receives a Double.
        /// </summary>
        public bool WriteIW(string IW, double position)
        {
            if (values.ContainsKey(IW))
            {
                values[IW].Value.WrappedValue = position;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends every registered value in one Write request under sessionLock. Throws when nothing
        /// is registered and on a bad status of the first entry. The call order is RegistParameter,
        /// then WriteIW, then SendOCT.
        /// </summary>
        public void SendOCT()
        {
            if (!(octNodes.Count() > 0))
            {
                throw ServiceResultException.Create(ExceptionEmptyNodes, "Parameter가 등록되지 않음");
            }

            StatusCodeCollection results = null;
            DiagnosticInfoCollection diagnosticInfos = null;

            lock (sessionLock)
            {
                ResponseHeader responseHeader = _session.Write(
                octRequest,
                octNodes,
                out results,
                out diagnosticInfos);

                ClientBase.ValidateResponse(results, octNodes);
                ClientBase.ValidateDiagnosticInfos(diagnosticInfos, octNodes);

                if (StatusCode.IsBad(results[0]))
                {
                    throw ServiceResultException.Create(results[0], 0, diagnosticInfos, responseHeader.StringTable);
                }
            }
        }

        /// <summary>
        /// Builds the node id from Header plus nodeName, adds a WriteValue for it to the batch, and
        /// records it under nodeName. A repeated name makes values.Add throw after octNodes already
        /// holds the new entry.
        /// </summary>
        public void RegistParameter(string nodeName)
        {
            // Example: with the default Header, "Word03" becomes
            // "ns=2;s=Activation.MPI-Slot03.Input.Word03".
            var nodeId = string.Concat(Header, nodeName);
            try
            {
                Opc.Ua.NodeId node = new Opc.Ua.NodeId(nodeId);
                octRequest.ReturnDiagnostics = (uint)DiagnosticsMasks.All;
                Opc.Ua.WriteValue writeValue = new Opc.Ua.WriteValue();
                writeValue.NodeId = node;
                writeValue.AttributeId = Attributes.Value;
                octNodes.Add(writeValue);
                values.Add(nodeName, writeValue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
