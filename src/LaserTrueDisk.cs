/*
 * Controls a device exposed as OPC UA nodes, such as activation, reset, laser-on, program-start
 * and pilot bits, plus live pulse and cooling readings. ConnectServer opens a session, and
 * RegistReadNodes subscribes to every configured node. The notification handlers copy incoming
 * values into the ReadNode and WriteNode tables, which the getters and GetData read back as cached
 * values. Open also starts a background thread that steps through the on, off and pilot sequences:
 * it writes control bits, then waits for status bits or for the server to echo those bits, with
 * timeouts. LaserOn, LaserOff, PilotLaserOn and PilotLaserOff only post a first step while the
 * thread is idle, and the thread reports the outcome in nLaserStatus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Opc.Ua;
using Opc.Ua.Client;

using System.Security.Cryptography.X509Certificates;
using Aurora.Api.Devices;
using TalnoTec;
using System.Threading;

namespace TalnoTec
{
    /// <summary>
    /// Implements ILaser on top of SocketConn. The base constructor receives the device id,
    /// simulation flag and protocol. Device reads and writes in this class go through the OPC UA
    /// session held below.
    /// </summary>
    class LaserTrueDisk : SocketConn, ILaser
    {
        // Client Tcp Server Connect
        private Session _session = null;
        /// <summary>
        /// The one subscription that carries the monitored items for both node tables.
        /// RegistReadNodes removes and replaces it on each call, and DisConnect removes it before
        /// closing the session.
        /// </summary>
        private Subscription _subscription = null;

        /// <summary>
        /// Endpoint URL handed to EndpointDescription in ConnectServer. Because it is a public
        /// field, a caller can change it before Open; it is read only when a new session is
        /// created.
        /// </summary>
        public string strServerAddress = "opc.tcp://192.0.2.1:4840";
        /// <summary>
        /// These two strings become the UserIdentity for the session in ConnectServer, so they must
        /// hold the right values before Open is called.
        /// </summary>
        public string strID = "070";
        public string strPW = "CHANGE_ME";

        /// <summary>
        /// Set from _session.Connected in ConnectServer and cleared by DisConnect. SetData returns
        /// 0 without writing while it is false, so the sequence thread's writes do nothing when
        /// there is no session.
        /// </summary>
        public bool IsConnect = false;
        /// <summary>
        /// Decides how the on sequence ends. When true, LaserOn pulses PSTART_DYN once the device
        /// is ready and waits for PROG_ACTIVE. GetLaserEmissionEnable also switches the bit it
        /// tests to match.
        /// </summary>
        public bool AutoProgramStart { get; set; } = false;

        // Seq Thread
        public enum eSeqStep
        {
            /// <summary>
            /// Idle state. LaserOn, LaserOff, PilotLaserOn and PilotLaserOff accept a request only
            /// in this state, and the thread's fault check runs only here.
            /// </summary>
            SEQ_NONE = 0,
            SEQ_LASER_ON_START,  // on
            /// <summary>
            /// Waits for the EXT_ACTIVATION_ACTIVE read bit after EXT_ACTIVATION has been written
            /// high.
            /// </summary>
            SEQ_LASER_ON_EXT_ACTIVE_CHK,
            /// <summary>
            /// Waits until the subscription reports the LASER_RESET write node back as 1.
            /// </summary>
            SEQ_LASER_RESET_ON_CHK,
            /// <summary>
            /// Holds reset high until FAULT_LASER reads 0 or half a second has passed.
            /// </summary>
            SEQ_LASER_RESET_ON_DELAY,
            /// <summary>
            /// Waits for the LASER_RESET echo to return to 0, then raises LASER_ON.
            /// </summary>
            SEQ_LASER_RESET_OFF_CHK,
            SEQ_LASER_ON_LASER_ON_CHK,
            /// <summary>
            /// After REQUEST_LASER, waits for LASER_READY.
            /// </summary>
            SEQ_LASER_ON_READY_CHK,
            /// <summary>
            /// Only entered when AutoProgramStart is set. Waits for the PSTART_DYN echo, then
            /// clears that bit.
            /// </summary>
            SEQ_LASER_ON_DYNAMIC_ON_CHK,
            SEQ_LASER_ON_PROG_ACTIVE_CHK,

            SEQ_LASER_OFF_START,  // off
            /// <summary>
            /// The off sequence starts by waiting for the PROG_STOP echo. It then holds the stop
            /// bit until PROG_ACTIVE drops or half a second passes, and finally waits for the echo
            /// to return to 0.
            /// </summary>
            SEQ_LASER_OFF_PROG_STOP_ON_CHK,
            SEQ_LASER_OFF_PROG_STOP_ON_DELAY,
            SEQ_LASER_OFF_PROG_STOP_OFF_CHK,

            SEQ_LASER_PILOT_LASER_ON_START,  // 파일럿 레이저 on
            /// <summary>
            /// The pilot-on steps mirror the laser-on reset handshake. The reset hold is a fixed
            /// 500 ms, and the last step waits for PILOT_LASER_IS_ON.
            /// </summary>
            SEQ_LASER_PILOT_LASER_ON_EXT_ACTIVE_CHK,
            SEQ_LASER_PILOT_LASER_ON_RESET_ON_CHK,
            SEQ_LASER_PILOT_LASER_ON_RESET_ON_DELAY,
            SEQ_LASER_PILOT_LASER_ON_RESET_OFF_CHK,
            SEQ_LASER_PILOT_LASER_ON_PILOT_LASER_ON_CHK,

            SEQ_LASER_PILOT_LASER_OFF_START, // 파일럿 레이저 off
            /// <summary>
            /// The pilot-off steps wait for PILOT_LASER_IS_ON to drop, then pulse REQUEST_LASER for
            /// 500 ms before clearing EXT_ACTIVATION.
            /// </summary>
            SEQ_LASER_PILOT_LASER_OFF_CHK,
            SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_ON_CHK,
            SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_DELAY,
            SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_OFF_CHK,
        }
        /// <summary>
        /// Outcome of the last sequence as set by the worker thread. It moves to an *_STEP value
        /// when a sequence starts and ends at READY, NONE or LASER_ERROR. The idle fault check can
        /// also switch it to LASER_ERROR at any time.
        /// </summary>
        public eLaserStatus nLaserStatus;
        /// <summary>
        /// Keeps the isSimul constructor argument, which is also passed to the base class.
        /// </summary>
        private bool _IsSimul;
        /// <summary>
        /// Current step of the state machine. The public request methods write it from the caller's
        /// thread, and TrueDiskThread_Seq advances it on its own thread.
        /// </summary>
        private eSeqStep nSequence;
        /// <summary>
        /// Worker thread created in Open and joined in DisConnect.
        /// </summary>
        private System.Threading.Thread m_threadTrueDiskSeq = null;
        /// <summary>
        /// Volatile so the worker loop sees the stop request DisConnect sets. The loop checks it
        /// once per 20 ms pass.
        /// </summary>
        private volatile bool m_bStopSeq = false;

        /// <summary>
        /// Built only when the constructor runs with isCallBack false. They then hold a NodeId for
        /// every existing entry of each table, in table order.
        /// </summary>
        private List<NodeId> readNodeIdList = null;
        private List<NodeId> writeNodeIdList = null;
        /// <summary>
        /// Fixed tables of 100 slots each, indexed by the csReadNodeNo and csWriteNodeNo constants.
        /// Each slot holds the node's string id, its display name, its type and the last value
        /// received (nRet, dRet, n16Ret, n32Ret, n64Ret or strRet, depending on nNodeType).
        /// </summary>
        public sNodeInfo[] ReadNode = new sNodeInfo[100];
        public sNodeInfo[] WriteNode = new sNodeInfo[100];
        /// <summary>
        /// readNodeLock guards ReadNode values between the subscription callback and the getters.
        /// writeNodeLock does the same for WriteNode. GetData takes one or the other depending on
        /// the index range.
        /// </summary>
        protected readonly object readNodeLock = new object();
        protected readonly object writeNodeLock = new object();

        /// <summary>
        /// Fills both node tables and, in polling mode, builds the NodeId lists. It does not
        /// connect; Open does that later.
        /// </summary>
        public LaserTrueDisk(string deviceid, bool isSimul, SocketProtocol type, bool isCallBack = true) : base(deviceid, isSimul, type)
        {
            this._IsSimul = isSimul;
            nLaserStatus = eLaserStatus.STATUS_NONE;
            nSequence = eSeqStep.SEQ_NONE;


            // OPC List
            // READ Value
            for (int i = 0; i < 100; i++)
            {
                // Every slot of both tables starts absent, with callback mode taken from
                // isCallBack, a scale factor of 1 and priority 1. The blocks below overwrite only
                // the named slots. Slots never named keep nExist 0 and are skipped by every loop
                // that checks it.
                ReadNode[i].nExist = 0;
                ReadNode[i].IsCallBack = isCallBack ? 1 : 0;
                ReadNode[i].nDigit = 1;
                ReadNode[i].priority = 1;

                WriteNode[i].nExist = 0;
                WriteNode[i].IsCallBack = isCallBack ? 1 : 0;
                WriteNode[i].nDigit = 1;
                WriteNode[i].priority = 1;
            }

            string addr;
            // READ List

            addr = "ns=2;s=";
            // Node names are OPC UA string identifiers in namespace 2: the "ns=2;s=" prefix plus a
            // path. NodeId parses this whole string in SetData, GetProgramActive and the polling
            // lists, and MonitoredItem parses it in RegistReadNodes.
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.EXT_ACTIVATION_ACTIV";
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].strDisplayNodeName = "EXT ACTIVATION ACTIVE";
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].nExist = 1;
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].strKey = "0";
            // Priority 0 gives a 100 ms sampling interval in RegistReadNodes. Slots that do not
            // set priority keep the constructor default of 1 and are sampled every 1000 ms.
            ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].priority = 0;

            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.LASER_WARNINGLAMP_IS_ON";
            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].strDisplayNodeName = "LASER WARNING LAMP IS ON";
            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].nExist = 1;
            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].strKey = "1";
            ReadNode[csReadNodeNo.LASER_WARNING_LAMP_IS_ON].priority = 0;

            ReadNode[csReadNodeNo.LASER_READY].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.LASER_READY";
            ReadNode[csReadNodeNo.LASER_READY].strDisplayNodeName = "LASER READY";
            ReadNode[csReadNodeNo.LASER_READY].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.LASER_READY].nExist = 1;
            ReadNode[csReadNodeNo.LASER_READY].strKey = "2";
            ReadNode[csReadNodeNo.LASER_READY].priority = 0;

            ReadNode[csReadNodeNo.LASER_IS_ON].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.LASER_IS_ON";
            ReadNode[csReadNodeNo.LASER_IS_ON].strDisplayNodeName = "LASER IS ON";
            ReadNode[csReadNodeNo.LASER_IS_ON].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.LASER_IS_ON].nExist = 1;
            ReadNode[csReadNodeNo.LASER_IS_ON].strKey = "3";
            ReadNode[csReadNodeNo.LASER_IS_ON].priority = 0;

            ReadNode[csReadNodeNo.LASER_ASSIGNED].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.LASER_ASSIGNED";
            ReadNode[csReadNodeNo.LASER_ASSIGNED].strDisplayNodeName = "LASER ASSIGNED";
            ReadNode[csReadNodeNo.LASER_ASSIGNED].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.LASER_ASSIGNED].nExist = 1;
            ReadNode[csReadNodeNo.LASER_ASSIGNED].strKey = "4";
            ReadNode[csReadNodeNo.LASER_ASSIGNED].priority = 0;

            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.PILOT_LASER_IS_ON";
            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].strDisplayNodeName = "PILOT LASER IS ON";
            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].nExist = 1;
            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].strKey = "5";
            ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].priority = 0;

            ReadNode[csReadNodeNo.PROG_COMPLETED].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.PROG_COMPLETED";
            ReadNode[csReadNodeNo.PROG_COMPLETED].strDisplayNodeName = "PROG COMPLETED";
            ReadNode[csReadNodeNo.PROG_COMPLETED].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.PROG_COMPLETED].nExist = 1;
            ReadNode[csReadNodeNo.PROG_COMPLETED].strKey = "6";
            ReadNode[csReadNodeNo.PROG_COMPLETED].priority = 0;

            ReadNode[csReadNodeNo.FAULT_LASER].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.FAULT_LASER";
            ReadNode[csReadNodeNo.FAULT_LASER].strDisplayNodeName = "FAULT LASER";
            ReadNode[csReadNodeNo.FAULT_LASER].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.FAULT_LASER].nExist = 1;
            ReadNode[csReadNodeNo.FAULT_LASER].strKey = "7";
            ReadNode[csReadNodeNo.FAULT_LASER].priority = 0;

            ReadNode[csReadNodeNo.PROG_ACTIVE].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.PROG_ACTIV";
            ReadNode[csReadNodeNo.PROG_ACTIVE].strDisplayNodeName = "PROG ACTIVE";
            ReadNode[csReadNodeNo.PROG_ACTIVE].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.PROG_ACTIVE].nExist = 1;
            ReadNode[csReadNodeNo.PROG_ACTIVE].strKey = "8";
            ReadNode[csReadNodeNo.PROG_ACTIVE].priority = 0;

            ReadNode[csReadNodeNo.PROG_CANCELLED].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.PROG_CANCELLED";
            ReadNode[csReadNodeNo.PROG_CANCELLED].strDisplayNodeName = "PROG CANCELLED";
            ReadNode[csReadNodeNo.PROG_CANCELLED].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.PROG_CANCELLED].nExist = 1;
            ReadNode[csReadNodeNo.PROG_CANCELLED].strKey = "9";
            ReadNode[csReadNodeNo.PROG_CANCELLED].priority = 0;

            // UNS16 values land in n16Ret. GetProgramNo returns that cached field, while
            // GetProgramLineNo reads its node live from the server.
            ReadNode[csReadNodeNo.PROGRAM_NO].strNodeName = addr + "ProgramNo";
            ReadNode[csReadNodeNo.PROGRAM_NO].strDisplayNodeName = "PROGRAM NO";
            ReadNode[csReadNodeNo.PROGRAM_NO].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.PROGRAM_NO].nExist = 1;
            ReadNode[csReadNodeNo.PROGRAM_NO].strKey = "10";
            ReadNode[csReadNodeNo.PROGRAM_NO].priority = 0;

            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].strNodeName = addr + "ProgramLineNo";
            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].strDisplayNodeName = "PROGRAM LINE NO";
            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].nExist = 1;
            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].strKey = "11";
            ReadNode[csReadNodeNo.PROGRAM_LINE_NO].priority = 0;

            // No priority is set here, so MAINTENANCE keeps priority 1 and is sampled every 1000
            // ms rather than 100 ms.
            ReadNode[csReadNodeNo.MAINTENANCE].strNodeName = addr + "Production.MPI-Slot04.Output.Word03.MAINTENANCE";
            ReadNode[csReadNodeNo.MAINTENANCE].strDisplayNodeName = "MAINTENANCE";
            ReadNode[csReadNodeNo.MAINTENANCE].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.MAINTENANCE].nExist = 1;
            ReadNode[csReadNodeNo.MAINTENANCE].strKey = "16";

            ReadNode[csReadNodeNo.MONITORING].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.MONITORING";
            ReadNode[csReadNodeNo.MONITORING].strDisplayNodeName = "MONITORING";
            ReadNode[csReadNodeNo.MONITORING].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.MONITORING].nExist = 1;
            ReadNode[csReadNodeNo.MONITORING].strKey = "17";
            ReadNode[csReadNodeNo.MONITORING].priority = 0;

            ReadNode[csReadNodeNo.POWER_LIMIT].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.POWER_LIMIT";
            ReadNode[csReadNodeNo.POWER_LIMIT].strDisplayNodeName = "POWER LIMIT";
            ReadNode[csReadNodeNo.POWER_LIMIT].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.POWER_LIMIT].nExist = 1;
            ReadNode[csReadNodeNo.POWER_LIMIT].strKey = "18";

            ReadNode[csReadNodeNo.SIK_OPEN].strNodeName = addr + "Production.MPI-Slot04.Output.Word00.SIK_OPEN";
            ReadNode[csReadNodeNo.SIK_OPEN].strDisplayNodeName = "SIK OPEN";
            ReadNode[csReadNodeNo.SIK_OPEN].nNodeType = (byte)NODETYPE.BOOL;
            ReadNode[csReadNodeNo.SIK_OPEN].nExist = 1;
            ReadNode[csReadNodeNo.SIK_OPEN].strKey = "21";

            ReadNode[csReadNodeNo.PULSE_POWER].strNodeName = addr + "PulseData.PulsePower";
            ReadNode[csReadNodeNo.PULSE_POWER].strDisplayNodeName = "PULSE POWER";
            ReadNode[csReadNodeNo.PULSE_POWER].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.PULSE_POWER].nExist = 1;
            // OnNotificationRead multiplies each received value by nDigit. A reported 2.5 is
            // therefore stored as 2500.0 in dRet, and GetData then formats it with two decimals as
            // "2500.00".
            ReadNode[csReadNodeNo.PULSE_POWER].nDigit = 1000; // kW unit
            ReadNode[csReadNodeNo.PULSE_POWER].strKey = "26";

            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].strNodeName = addr + "PulseData.PulsePowerNominal";
            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].strDisplayNodeName = "PULSE POWER NOMINAL";
            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].nDigit = 1000; // kW unit
            ReadNode[csReadNodeNo.PULSE_POWER_NOMINAL].strKey = "27";

            ReadNode[csReadNodeNo.CW_POWER].strNodeName = addr + "PulseData.CwPower";
            ReadNode[csReadNodeNo.CW_POWER].strDisplayNodeName = "CW POWER";
            ReadNode[csReadNodeNo.CW_POWER].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.CW_POWER].nExist = 1;
            ReadNode[csReadNodeNo.CW_POWER].strKey = "28";

            ReadNode[csReadNodeNo.POWER].strNodeName = addr + "PulseData.Power";
            ReadNode[csReadNodeNo.POWER].strDisplayNodeName = "POWER";
            ReadNode[csReadNodeNo.POWER].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.POWER].nExist = 1;
            ReadNode[csReadNodeNo.POWER].strKey = "29";

            // UNS64 values are parsed with ulong.Parse and stored in n64Ret. GetData formats them
            // for read slots without narrowing.
            ReadNode[csReadNodeNo.ENERGEY].strNodeName = addr + "PulseData.Energy";
            ReadNode[csReadNodeNo.ENERGEY].strDisplayNodeName = "ENERGY";
            ReadNode[csReadNodeNo.ENERGEY].nNodeType = (byte)NODETYPE.UNS64;
            ReadNode[csReadNodeNo.ENERGEY].nExist = 1;
            ReadNode[csReadNodeNo.ENERGEY].strKey = "30";

            ReadNode[csReadNodeNo.FREQUENCY].strNodeName = addr + "PulseData.Frequency";
            ReadNode[csReadNodeNo.FREQUENCY].strDisplayNodeName = "FREQUENCY";
            ReadNode[csReadNodeNo.FREQUENCY].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.FREQUENCY].nExist = 1;
            ReadNode[csReadNodeNo.FREQUENCY].strKey = "31";

            ReadNode[csReadNodeNo.FREQUENCY_NOMINAL].strNodeName = addr + "PulseData.FrequencyNominal";
            ReadNode[csReadNodeNo.FREQUENCY_NOMINAL].strDisplayNodeName = "FREQUENCY NOMINAL";
            ReadNode[csReadNodeNo.FREQUENCY_NOMINAL].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.FREQUENCY_NOMINAL].nExist = 1;
            ReadNode[csReadNodeNo.FREQUENCY_NOMINAL].strKey = "32";

            ReadNode[csReadNodeNo.PULSE_DURATION].strNodeName = addr + "PulseData.PulseDuration";
            ReadNode[csReadNodeNo.PULSE_DURATION].strDisplayNodeName = "PULSE DURATION";
            ReadNode[csReadNodeNo.PULSE_DURATION].nNodeType = (byte)NODETYPE.UNS32;
            ReadNode[csReadNodeNo.PULSE_DURATION].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_DURATION].strKey = "33";

            ReadNode[csReadNodeNo.PULSE_DURATION_NOMINAL].strNodeName = addr + "PulseData.PulseDurationNominal";
            ReadNode[csReadNodeNo.PULSE_DURATION_NOMINAL].strDisplayNodeName = "PULSE DURATION NOMINAL";
            ReadNode[csReadNodeNo.PULSE_DURATION_NOMINAL].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.PULSE_DURATION_NOMINAL].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_DURATION_NOMINAL].strKey = "34";

            ReadNode[csReadNodeNo.PULSE_NUMBER].strNodeName = addr + "PulseData.PulseNumber";
            ReadNode[csReadNodeNo.PULSE_NUMBER].strDisplayNodeName = "PULSE NUMBER";
            ReadNode[csReadNodeNo.PULSE_NUMBER].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.PULSE_NUMBER].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_NUMBER].strKey = "35";

            ReadNode[csReadNodeNo.PULSE_NUMBER_NOMINAL].strNodeName = addr + "PulseData.PulseNumberNominal";
            ReadNode[csReadNodeNo.PULSE_NUMBER_NOMINAL].strDisplayNodeName = "PULSE NUMBER NOMINAL";
            ReadNode[csReadNodeNo.PULSE_NUMBER_NOMINAL].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.PULSE_NUMBER_NOMINAL].nExist = 1;
            ReadNode[csReadNodeNo.PULSE_NUMBER_NOMINAL].strKey = "36";

            ReadNode[csReadNodeNo.COOLING_DI_PRESSURE_DIFF].strNodeName = addr + "Cooling.DIPressureDiff";
            ReadNode[csReadNodeNo.COOLING_DI_PRESSURE_DIFF].strDisplayNodeName = "DI PRESSURE DIFF";
            ReadNode[csReadNodeNo.COOLING_DI_PRESSURE_DIFF].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_DI_PRESSURE_DIFF].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_DI_PRESSURE_DIFF].strKey = "37";

            ReadNode[csReadNodeNo.COOLING_DI_RETURN_PRESSURE].strNodeName = addr + "Cooling.DIReturnPressure";
            ReadNode[csReadNodeNo.COOLING_DI_RETURN_PRESSURE].strDisplayNodeName = "DI RETURN PRESSURE";
            ReadNode[csReadNodeNo.COOLING_DI_RETURN_PRESSURE].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_DI_RETURN_PRESSURE].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_DI_RETURN_PRESSURE].strKey = "38";

            // The prefix changes, so the names below resolve to strings of the form
            // "ns=2;s=[B0/01]." followed by the item name. The same pattern repeats for the two
            // later prefixes.
            addr = "ns=2;s=[B0/01].";
            ReadNode[csReadNodeNo.COOLING_PRESSURE_OUT_EXT].strNodeName = addr + "Rd_CCB_PressureOut_Ext";
            ReadNode[csReadNodeNo.COOLING_PRESSURE_OUT_EXT].strDisplayNodeName = "CCB PRESSURE OUT EXT ";
            ReadNode[csReadNodeNo.COOLING_PRESSURE_OUT_EXT].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_PRESSURE_OUT_EXT].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_PRESSURE_OUT_EXT].strKey = "39";

            ReadNode[csReadNodeNo.COOLING_PRESSURE_IN_EXT].strNodeName = addr + "Rd_CCB_PressureIn_Ext";
            ReadNode[csReadNodeNo.COOLING_PRESSURE_IN_EXT].strDisplayNodeName = "CCB PRESSURE IN EXT ";
            ReadNode[csReadNodeNo.COOLING_PRESSURE_IN_EXT].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_PRESSURE_IN_EXT].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_PRESSURE_IN_EXT].strKey = "40";

            ReadNode[csReadNodeNo.COOLING_TEMP_WATER_IN_EXT].strNodeName = addr + "Rd_CCB_TempWaterIn_Ext";
            ReadNode[csReadNodeNo.COOLING_TEMP_WATER_IN_EXT].strDisplayNodeName = "CCB TEMP WATER IN EXT ";
            ReadNode[csReadNodeNo.COOLING_TEMP_WATER_IN_EXT].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_TEMP_WATER_IN_EXT].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_TEMP_WATER_IN_EXT].strKey = "41";

            ReadNode[csReadNodeNo.COOLING_PWM_X30_MV].strNodeName = addr + "Rd_CCB_PWM_X30_MV";
            ReadNode[csReadNodeNo.COOLING_PWM_X30_MV].strDisplayNodeName = "CCB PWM X30 MV ";
            ReadNode[csReadNodeNo.COOLING_PWM_X30_MV].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_PWM_X30_MV].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_PWM_X30_MV].strKey = "42";

            ReadNode[csReadNodeNo.COOLING_TEMP_TANK_SET_TRACKING].strNodeName = addr + "Rd_CCB_TempTank_Set_Tracking";
            ReadNode[csReadNodeNo.COOLING_TEMP_TANK_SET_TRACKING].strDisplayNodeName = "CCB TEMP TANK SET TRACKING ";
            ReadNode[csReadNodeNo.COOLING_TEMP_TANK_SET_TRACKING].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_TEMP_TANK_SET_TRACKING].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_TEMP_TANK_SET_TRACKING].strKey = "43";

            ReadNode[csReadNodeNo.COOLING_TEMP_COOLING_WATER].strNodeName = addr + "Rd_CCB_TempCoolingWater";
            ReadNode[csReadNodeNo.COOLING_TEMP_COOLING_WATER].strDisplayNodeName = "CCB TEMP COOLING WATER ";
            ReadNode[csReadNodeNo.COOLING_TEMP_COOLING_WATER].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_TEMP_COOLING_WATER].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_TEMP_COOLING_WATER].strKey = "44";

            ReadNode[csReadNodeNo.COOLING_PRESSURE_PUMP].strNodeName = addr + "Rd_CCB_PressurePump";
            ReadNode[csReadNodeNo.COOLING_PRESSURE_PUMP].strDisplayNodeName = "CCG PRESSURE PUMP ";
            ReadNode[csReadNodeNo.COOLING_PRESSURE_PUMP].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_PRESSURE_PUMP].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_PRESSURE_PUMP].strKey = "45";

            ReadNode[csReadNodeNo.COOLING_FC_MAX_FREQUENCY].strNodeName = addr + "Rd_CCB_FC_MaxFrequency";
            ReadNode[csReadNodeNo.COOLING_FC_MAX_FREQUENCY].strDisplayNodeName = "CCG FC MAX FREQUENCY ";
            ReadNode[csReadNodeNo.COOLING_FC_MAX_FREQUENCY].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_FC_MAX_FREQUENCY].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_FC_MAX_FREQUENCY].strKey = "46";

            ReadNode[csReadNodeNo.COOLING_FC_FREQUENCY_PUMP].strNodeName = addr + "Rd_CCB_FC_FrequencyPump";
            ReadNode[csReadNodeNo.COOLING_FC_FREQUENCY_PUMP].strDisplayNodeName = "CCG FC PREQUENCY PUMP ";
            ReadNode[csReadNodeNo.COOLING_FC_FREQUENCY_PUMP].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COOLING_FC_FREQUENCY_PUMP].nExist = 1;
            ReadNode[csReadNodeNo.COOLING_FC_FREQUENCY_PUMP].strKey = "47";

            addr = "ns=2;s=[CE/01].";
            ReadNode[csReadNodeNo.COLLING_TEMP_X80].strNodeName = addr + "Rd_ILD_Temp_X80";
            ReadNode[csReadNodeNo.COLLING_TEMP_X80].strDisplayNodeName = "CCG ILD TEMP X80";
            ReadNode[csReadNodeNo.COLLING_TEMP_X80].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COLLING_TEMP_X80].nExist = 1;
            ReadNode[csReadNodeNo.COLLING_TEMP_X80].strKey = "48";

            ReadNode[csReadNodeNo.COLLING_PRES_X90].strNodeName = addr + "Rd_ILD_Pres_X90";
            ReadNode[csReadNodeNo.COLLING_PRES_X90].strDisplayNodeName = "CCG ILD TEMP X90";
            ReadNode[csReadNodeNo.COLLING_PRES_X90].nNodeType = (byte)NODETYPE.FLOAT;
            ReadNode[csReadNodeNo.COLLING_PRES_X90].nExist = 1;
            ReadNode[csReadNodeNo.COLLING_PRES_X90].strKey = "49";

            addr = "ns=2;s=[DC/01].";
            ReadNode[csReadNodeNo.COLLING_SPEED_FAN].strNodeName = addr + "Rd_CMD3_Speed_Fan1";
            ReadNode[csReadNodeNo.COLLING_SPEED_FAN].strDisplayNodeName = "CCG SPEED FAN";
            ReadNode[csReadNodeNo.COLLING_SPEED_FAN].nNodeType = (byte)NODETYPE.UNS16;
            ReadNode[csReadNodeNo.COLLING_SPEED_FAN].nExist = 1;
            ReadNode[csReadNodeNo.COLLING_SPEED_FAN].strKey = "50";

            // Register to TrueDisk
            addr = "ns=2;s=";
            // Write slots are also subscribed in RegistReadNodes. OnNotificationWrite stores each
            // value the server reports back in nRet, which is what the sequence steps test to
            // confirm that a write took effect.
            WriteNode[csWriteNodeNo.EXT_ACTIVATION].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.EXT_ACTIVATION";
            WriteNode[csWriteNodeNo.EXT_ACTIVATION].strDisplayNodeName = "EXT ACTIVATION";
            WriteNode[csWriteNodeNo.EXT_ACTIVATION].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.EXT_ACTIVATION].nExist = 1;
            WriteNode[csWriteNodeNo.EXT_ACTIVATION].strKey = "100";
            WriteNode[csWriteNodeNo.EXT_ACTIVATION].priority = 0;

            WriteNode[csWriteNodeNo.LASER_RESET].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.RESET";
            WriteNode[csWriteNodeNo.LASER_RESET].strDisplayNodeName = "LASER RESET";
            WriteNode[csWriteNodeNo.LASER_RESET].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.LASER_RESET].nExist = 1;
            WriteNode[csWriteNodeNo.LASER_RESET].strKey = "101";
            WriteNode[csWriteNodeNo.LASER_RESET].priority = 0;

            WriteNode[csWriteNodeNo.LASER_ON].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.LASER_ON";
            WriteNode[csWriteNodeNo.LASER_ON].strDisplayNodeName = "LASER ON";
            WriteNode[csWriteNodeNo.LASER_ON].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.LASER_ON].nExist = 1;
            WriteNode[csWriteNodeNo.LASER_ON].strKey = "102";
            WriteNode[csWriteNodeNo.LASER_ON].priority = 0;

            WriteNode[csWriteNodeNo.PROG_STOP].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.PROG_STOP";
            WriteNode[csWriteNodeNo.PROG_STOP].strDisplayNodeName = "PROG STOP";
            WriteNode[csWriteNodeNo.PROG_STOP].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.PROG_STOP].nExist = 1;
            WriteNode[csWriteNodeNo.PROG_STOP].strKey = "103";
            WriteNode[csWriteNodeNo.PROG_STOP].priority = 0;

            WriteNode[csWriteNodeNo.PSTART_DYN].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.PSTART_DYN";
            WriteNode[csWriteNodeNo.PSTART_DYN].strDisplayNodeName = "PSTART DYN";
            WriteNode[csWriteNodeNo.PSTART_DYN].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.PSTART_DYN].nExist = 1;
            WriteNode[csWriteNodeNo.PSTART_DYN].strKey = "104";
            WriteNode[csWriteNodeNo.PSTART_DYN].priority = 0;

            WriteNode[csWriteNodeNo.REQUEST_LASER].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.REQUEST_LASER";
            WriteNode[csWriteNodeNo.REQUEST_LASER].strDisplayNodeName = "REQUEST LASER";
            WriteNode[csWriteNodeNo.REQUEST_LASER].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.REQUEST_LASER].nExist = 1;
            WriteNode[csWriteNodeNo.REQUEST_LASER].strKey = "105";
            WriteNode[csWriteNodeNo.REQUEST_LASER].priority = 0;

            WriteNode[csWriteNodeNo.PSTART_STATICAL].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.PSTART_STATICAL";
            WriteNode[csWriteNodeNo.PSTART_STATICAL].strDisplayNodeName = "PSTART STATICAL";
            WriteNode[csWriteNodeNo.PSTART_STATICAL].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.PSTART_STATICAL].nExist = 1;
            WriteNode[csWriteNodeNo.PSTART_STATICAL].strKey = "106";

            WriteNode[csWriteNodeNo.INQUIRY_1].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.INQUIRY_1";
            WriteNode[csWriteNodeNo.INQUIRY_1].strDisplayNodeName = "INQUIRY 1";
            WriteNode[csWriteNodeNo.INQUIRY_1].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INQUIRY_1].nExist = 1;
            WriteNode[csWriteNodeNo.INQUIRY_1].strKey = "107";

            WriteNode[csWriteNodeNo.INQUIRY_2].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.INQUIRY_2";
            WriteNode[csWriteNodeNo.INQUIRY_2].strDisplayNodeName = "INQUIRY 2";
            WriteNode[csWriteNodeNo.INQUIRY_2].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.INQUIRY_2].nExist = 1;
            WriteNode[csWriteNodeNo.INQUIRY_2].strKey = "108";

            WriteNode[csWriteNodeNo.PILOT_LASER_ON].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.PILOT_LASER_ON";
            WriteNode[csWriteNodeNo.PILOT_LASER_ON].strDisplayNodeName = "PILOT LASER ON";
            WriteNode[csWriteNodeNo.PILOT_LASER_ON].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.PILOT_LASER_ON].nExist = 1;
            WriteNode[csWriteNodeNo.PILOT_LASER_ON].strKey = "109";
            WriteNode[csWriteNodeNo.PILOT_LASER_ON].priority = 0;

            WriteNode[csWriteNodeNo.FAULT_EXT].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.FAULT_EXT";
            WriteNode[csWriteNodeNo.FAULT_EXT].strDisplayNodeName = "FAULT EXT";
            WriteNode[csWriteNodeNo.FAULT_EXT].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.FAULT_EXT].nExist = 1;
            WriteNode[csWriteNodeNo.FAULT_EXT].strKey = "110";
            WriteNode[csWriteNodeNo.FAULT_EXT].priority = 0;

            WriteNode[csWriteNodeNo.LOCK_OPERATING_PANEL].strNodeName = addr + "Activation.MPI-Slot04.Input.Word00.LOCK_OPERATING_PANEL";
            WriteNode[csWriteNodeNo.LOCK_OPERATING_PANEL].strDisplayNodeName = "LOCK OPERATING PANEL";
            WriteNode[csWriteNodeNo.LOCK_OPERATING_PANEL].nNodeType = (byte)NODETYPE.BOOL;
            WriteNode[csWriteNodeNo.LOCK_OPERATING_PANEL].nExist = 1;
            WriteNode[csWriteNodeNo.LOCK_OPERATING_PANEL].strKey = "111";

            // SetProgramNo and the sequences write this as a plain int through SetData. Its echo
            // is read back into n16Ret.
            WriteNode[csWriteNodeNo.PROGRAM_NO].strNodeName = addr + "Activation.MPI-Slot04.Input.Word01.PROGRAM_No";
            WriteNode[csWriteNodeNo.PROGRAM_NO].strDisplayNodeName = "PROGRAM NO";
            WriteNode[csWriteNodeNo.PROGRAM_NO].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.PROGRAM_NO].nExist = 1;
            WriteNode[csWriteNodeNo.PROGRAM_NO].strKey = "112";
            WriteNode[csWriteNodeNo.PROGRAM_NO].priority = 0;

            // IW03 to IW08 address whole input words rather than single bits, so any SetData value
            // is written to the word as a whole.
            WriteNode[csWriteNodeNo.IW03].strNodeName = addr + "Activation.MPI-Slot04.Input.Word03";
            WriteNode[csWriteNodeNo.IW03].strDisplayNodeName = "IW03";
            WriteNode[csWriteNodeNo.IW03].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.IW03].nExist = 1;
            WriteNode[csWriteNodeNo.IW03].strKey = "113";
            WriteNode[csWriteNodeNo.IW03].priority = 0;

            WriteNode[csWriteNodeNo.IW04].strNodeName = addr + "Activation.MPI-Slot04.Input.Word04";
            WriteNode[csWriteNodeNo.IW04].strDisplayNodeName = "IW04";
            WriteNode[csWriteNodeNo.IW04].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.IW04].nExist = 1;
            WriteNode[csWriteNodeNo.IW04].strKey = "114";
            WriteNode[csWriteNodeNo.IW04].priority = 0;

            WriteNode[csWriteNodeNo.IW05].strNodeName = addr + "Activation.MPI-Slot04.Input.Word05";
            WriteNode[csWriteNodeNo.IW05].strDisplayNodeName = "IW05";
            WriteNode[csWriteNodeNo.IW05].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.IW05].nExist = 1;
            WriteNode[csWriteNodeNo.IW05].strKey = "115";
            WriteNode[csWriteNodeNo.IW05].priority = 0;

            WriteNode[csWriteNodeNo.IW06].strNodeName = addr + "Activation.MPI-Slot04.Input.Word06";
            WriteNode[csWriteNodeNo.IW06].strDisplayNodeName = "IW06";
            WriteNode[csWriteNodeNo.IW06].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.IW06].nExist = 1;
            WriteNode[csWriteNodeNo.IW06].strKey = "116";
            WriteNode[csWriteNodeNo.IW06].priority = 0;

            WriteNode[csWriteNodeNo.IW07].strNodeName = addr + "Activation.MPI-Slot04.Input.Word07";
            WriteNode[csWriteNodeNo.IW07].strDisplayNodeName = "IW07";
            WriteNode[csWriteNodeNo.IW07].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.IW07].nExist = 1;
            WriteNode[csWriteNodeNo.IW07].strKey = "117";
            WriteNode[csWriteNodeNo.IW07].priority = 0;

            WriteNode[csWriteNodeNo.IW08].strNodeName = addr + "Activation.MPI-Slot04.Input.Word08";
            WriteNode[csWriteNodeNo.IW08].strDisplayNodeName = "IW08";
            WriteNode[csWriteNodeNo.IW08].nNodeType = (byte)NODETYPE.UNS16;
            WriteNode[csWriteNodeNo.IW08].nExist = 1;
            WriteNode[csWriteNodeNo.IW08].strKey = "118";
            WriteNode[csWriteNodeNo.IW08].priority = 0;

            // In callback mode every slot has IsCallBack 1, so RegistReadNodes subscribes all
            // existing nodes and no polling lists are needed.
            if (isCallBack)
            {
                readNodeIdList = null;
                writeNodeIdList = null;
            }
            else // polling 
            {
                // With isCallBack false every slot has IsCallBack 0, so the IsCallBack test never
                // skips a slot here. Each existing node gets a NodeId in the list, ready for
                // ReadNodeListValue.
                readNodeIdList = new List<NodeId>();
                for (int i = 0; i < 100; i++)
                {
                    if (ReadNode[i].nExist == 0)
                        continue;
                    if (ReadNode[i].IsCallBack == 1)
                        continue;

                    NodeId nodeId = new NodeId(ReadNode[i].strNodeName);
                    readNodeIdList.Add(nodeId);
                }
                writeNodeIdList = new List<NodeId>();
                for (int i = 0; i < 100; i++)
                {
                    if (WriteNode[i].nExist == 0)
                        continue;
                    if (WriteNode[i].IsCallBack == 1)
                        continue;

                    NodeId nodeId = new NodeId(WriteNode[i].strNodeName);
                    writeNodeIdList.Add(nodeId);
                }
            }
        }

        /// <summary>
        /// Connects and then starts the sequence thread. It returns 0 on success and -4000000
        /// whenever ConnectServer does not return 1; that includes its result of 2 for a session
        /// that is already connected, and in that case no new thread is started.
        /// </summary>
        public int Open(LaserConfig Config)
        {
            if (ConnectServer() != 1)
                return -4000000;

            // TrueDisk ConnectThread Start
            m_bStopSeq = false;
            // The thread starts only after the session and subscription exist, so its first passes
            // already see subscribed values. A second Open after a DisConnect creates a new
            // thread.
            m_threadTrueDiskSeq = new System.Threading.Thread(this.TrueDiskThread_Seq);
            m_threadTrueDiskSeq.Start();

            return 0;
        }

        /// <summary>
        /// Puts the device into a stopped state, stops the worker thread, then closes the session.
        /// Exceptions inside are swallowed by the outer catch, and IsConnect ends false either way.
        /// </summary>
        public void DisConnect()
        {
            try
            {
                if (IsConnect)
                {
                    // PROG_STOP is held high for 500 ms and then dropped, giving the device a stop
                    // pulse before the start, request and laser-on bits are cleared.
                    SetData(csWriteNodeNo.PROG_STOP, 1); // PROG_STOP
                    System.Threading.Thread.Sleep(500);
                    SetData(csWriteNodeNo.PROG_STOP, 0);

                    SetData(csWriteNodeNo.PSTART_STATICAL, 0); // PSTART_STATICAL
                    SetData(csWriteNodeNo.PSTART_DYN, 0); // PSTART_DYN
                    SetData(csWriteNodeNo.REQUEST_LASER, 0); // REQUEST_LASER
                    SetData(csWriteNodeNo.LASER_ON, 0); // LASER_ON

                    // EXT_ACTIVATION is cleared last, after every other control bit is already
                    // low.
                    SetData(csWriteNodeNo.EXT_ACTIVATION, 0); // EXT_ACTIVATION
                }

                // The control bits are written before the thread is stopped, so the thread may
                // still be running a step while they change. Join returns once the loop finishes
                // its current pass and sees m_bStopSeq.
                if (m_threadTrueDiskSeq != null)
                {
                    m_bStopSeq = true;
                    m_threadTrueDiskSeq.Join();
                }

                try
                {
                    if (IsConnect)
                    {
                        // The subscription is removed before Close so no further notifications
                        // reach the handlers for this session.
                        _session.RemoveSubscription(_subscription);
                        _session.Close();

                        IsConnect = false;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch
            {
                
            }
            // Runs even if an exception was swallowed above, so callers always see the client as
            // disconnected afterwards.
            IsConnect = false;
        }

        public bool GetConnected()
        {
            return IsConnect;
        }

        /// <summary>
        /// Writes one value to WriteNode[nTarget], where nTarget is the 0-based write index, unlike
        /// GetData, which takes it plus 100. It returns 0 without writing when not connected and 1
        /// after a successful write. A failed write throws from WriteNodeValue.
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            if (!IsConnect)
                return 0;
            try
            {
                // The NodeId is built from the slot's name on each call. The cached nRet is not
                // updated here; it changes only when the server echoes the value through
                // OnNotificationWrite.
                NodeId writeNode = new NodeId(WriteNode[nTarget].strNodeName);
                WriteNodeValue(writeNode, value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return 1;
        }

        /// <summary>
        /// Returns the cached value of one node as text. Indices 0 to 99 address ReadNode, and 100
        /// to 199 address WriteNode slot index minus 100. An absent slot returns "Not Exist", and
        /// an unrecognised type returns that text too.
        /// </summary>
        public string GetData(int nTarget)
        {
            string ret = "Not Exist";

            try
            {
                int num;
                // Example: GetData(100 + csWriteNodeNo.LASER_ON) fails this test and falls to the
                // else branch, which subtracts 100 to reach the LASER_ON write slot. Only 0 to 199
                // map to a slot.
                if (nTarget >= 0 && nTarget < 100)
                {
                    lock (readNodeLock)
                    {
                        num = nTarget;

                        if (ReadNode[num].nExist != 1)
                        {
                            return ret;
                        }

                        switch (ReadNode[num].nNodeType)
                        {
                            case (byte)NODETYPE.SBYTE:
                                // Integer kinds are formatted with "D0" (no zero padding), FLOAT
                                // with two decimals, and BOOL as "1" or "0". The Get*Status
                                // methods compare against these exact strings.
                                ret = String.Format("{0:D0}", ReadNode[num].nRet);
                                break;
                            case (byte)NODETYPE.FLOAT:
                                ret = String.Format("{0:F2}", ReadNode[num].dRet);
                                break;
                            case (byte)NODETYPE.STRING:
                                ret = ReadNode[num].strRet;
                                break;
                            case (byte)NODETYPE.UNS16:
                                ret = String.Format("{0:D0}", ReadNode[num].n16Ret);
                                break;
                            case (byte)NODETYPE.UNS32:
                                ret = String.Format("{0:D0}", (int)ReadNode[num].n32Ret);
                                break;
                            case (byte)NODETYPE.UNS64:
                                ret = String.Format("{0:D0}", ReadNode[num].n64Ret);
                                break;
                            case (byte)NODETYPE.BOOL:
                                ret = ReadNode[num].nRet == 1 ? "1" : "0";
                                break;
                            case (byte)NODETYPE.BYTE:
                                ret = String.Format("{0:D0}", ReadNode[num].nRet);
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    lock (writeNodeLock)
                    {

                        num = nTarget - 100;

                        if (WriteNode[num].nExist != 1)
                        {
                            return ret;
                        }

                        switch (WriteNode[num].nNodeType)
                        {
                            case (byte)NODETYPE.SBYTE:
                                ret = String.Format("{0:D0}", WriteNode[num].nRet);
                                break;
                            case (byte)NODETYPE.FLOAT:
                                ret = String.Format("{0:F2}", WriteNode[num].dRet);
                                break;
                            case (byte)NODETYPE.STRING:
                                ret = WriteNode[num].strRet;
                                break;
                            case (byte)NODETYPE.UNS16:
                                ret = String.Format("{0:D0}", WriteNode[num].n16Ret);
                                break;
                            case (byte)NODETYPE.UNS32:
                                ret = String.Format("{0:D0}", (int)WriteNode[num].n32Ret);
                                break;
                            case (byte)NODETYPE.UNS64:
                                ret = String.Format("{0:D0}", (int)WriteNode[num].n64Ret);
                                break;
                            case (byte)NODETYPE.BOOL:
                                ret = WriteNode[num].nRet == 1 ? "1" : "0";
                                break;
                            case (byte)NODETYPE.BYTE:
                                ret = String.Format("{0:D0}", WriteNode[num].nRet);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Posts the first step of the on sequence if the thread is idle. It returns 1 when
        /// accepted and 0 when another sequence is in progress. The result is reported later
        /// through nLaserStatus, not by this call.
        /// </summary>
        public int LaserOn()
        {
            if (nSequence != eSeqStep.SEQ_NONE) return 0;
            nSequence = eSeqStep.SEQ_LASER_ON_START;

            return 1;
        }
        public int LaserOff()
        {
            if (nSequence != eSeqStep.SEQ_NONE) return 0;
            nSequence = eSeqStep.SEQ_LASER_OFF_START;

            return 1;
        }

        /// <summary>
        /// Same acceptance rule as LaserOn, but starts the pilot-on sequence, which ends with
        /// nLaserStatus at STATUS_NONE rather than READY.
        /// </summary>
        public int PilotLaserOn()
        {
            if (nSequence != eSeqStep.SEQ_NONE) return 0;
            nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_START;
            return 1;
        }
        public int PilotLaserOff()
        {
            if (nSequence != eSeqStep.SEQ_NONE) return 0;
            nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_START;
            return 1;
        }

        /// <summary>
        /// Returns a constant false; it queries nothing.
        /// </summary>
        public bool GetInitCommunication()
        {
            return false;
        }

        public bool GetEmissionStatus()
        {
            return GetLaserIsOn();
        }

        /// <summary>
        /// Reads the cached warning-lamp bit through GetData, so the result is true only for the
        /// exact string "1".
        /// </summary>
        public bool GetWariningStatus()
        {
            return GetData(csReadNodeNo.LASER_WARNING_LAMP_IS_ON) == "1";
        }

        public bool GetPilotLaserStatus()
        {
            return GetPilotLaserOn();
        }
        public string GetControlMode()
        {
            return "";
        }

        /// <summary>
        /// Returns the POWER reading as formatted by GetData, for example "350.00". Its nDigit is
        /// 1, so no scaling is applied.
        /// </summary>
        public string GetPowerCenter()
        {
            return GetData(csReadNodeNo.POWER);
        }
        public string GetPowerRing()
        {
            return "";
        }

        /// <summary>
        /// The four *SetBitStatus methods report the server's echo of a write node, not the last
        /// value this client sent. A bit written a moment ago can still read false until its
        /// notification arrives.
        /// </summary>
        public bool GetStartLaserSetBitStatus()
        {
            return GetData(100 + csWriteNodeNo.LASER_ON) == "1";
        }

        public bool GetLaserStartSetBitStatus()
        {
            return GetData(100 + csWriteNodeNo.REQUEST_LASER) == "1";
        }

        public bool GetPilotLaserSetBitStatus()
        {
            return GetData(100 + csWriteNodeNo.PILOT_LASER_ON) == "1";
        }

        public bool GetLaserResetSetBitStatus()
        {
            return GetData(100 + csWriteNodeNo.LASER_RESET) == "1";
        }

        public bool GetControlModeSetStatus()
        {
            return false;
        }

        /// <summary>
        /// Opens an OPC UA session if none is connected and subscribes the configured nodes. It
        /// returns 2 when a connected session already exists, 0 when the session cannot be created
        /// or is not connected, and 1 after subscribing. Exceptions from Session.Create are caught
        /// and logged to the debug output.
        /// </summary>
        public int ConnectServer()
        {
            if (_session != null && _session.Connected == true)
                return 2;
            try
            {
                // Create ApplicationConfig
                ApplicationConfiguration config = new ApplicationConfiguration()
                {
                    ApplicationName = "OPCClientTest",
                    ApplicationType = ApplicationType.Client,
                    SecurityConfiguration = new SecurityConfiguration
                    {
                        // application certificate to be auto generated, use a certificate.pfx to use a trusted cert.
                        ApplicationCertificate = new CertificateIdentifier(),
                        AutoAcceptUntrustedCertificates = false
                    },
                    ClientConfiguration = new ClientConfiguration
                    {
                        DefaultSessionTimeout = 60000
                    }
                };
                // Validate completes the configuration for a client application, including the
                // certificate validator used below. An invalid configuration throws and lands in
                // the catch, which returns 0.
                config.Validate(ApplicationType.Client);

                // AutoAcceptUntrustedCertificates is set false just above, so this handler is not
                // attached. If that setting is enabled, the handler accepts a certificate only
                // when its error is BadCertificateUntrusted.
                if (config.SecurityConfiguration.AutoAcceptUntrustedCertificates)
                {
                    config.CertificateValidator.CertificateValidation +=
                    new CertificateValidationEventHandler((s, ev) =>
                    {
                        ev.Accept = (ev.Error.StatusCode == StatusCodes.BadCertificateUntrusted);
                    });
                }
                UserIdentity userIdentity = new UserIdentity(strID, strPW); // OPTONAL Custom ID/PW
                ConfiguredEndpoint endpoint = new ConfiguredEndpoint(null, new EndpointDescription(strServerAddress));
                // Creates the session against the configured endpoint with a 60000 ms session
                // timeout and the user identity above, blocking on the async call until it
                // completes or throws.
                _session = Session.Create(config, endpoint, true, "session", 60000, userIdentity, null).GetAwaiter().GetResult();

                // IsConnect mirrors the new session's Connected flag, so SetData writes are
                // enabled only from this point on.
                IsConnect = _session.Connected;
            }
            catch (Exception ex)
            {
                IsConnect = false;
                System.Diagnostics.Debug.WriteLine("TruDisk.ConnectServer() - Exception : " + ex.Message);
            }

            if (!IsConnect)
                return 0;

            // Registination
            System.Threading.Thread.Sleep(500);
            // Subscriptions are set up once the session is live. An exception from RegistReadNodes
            // is not caught here and propagates to the caller of ConnectServer.
            RegistReadNodes();


            return 1;
        }

        /// <summary>
        /// Builds a new subscription with one monitored item per existing node whose IsCallBack is
        /// 1, from both tables, and attaches OnNotificationRead or OnNotificationWrite to each
        /// item. It returns 0 without a connected session and 1 once the subscription has been
        /// created on the server.
        /// </summary>
        public int RegistReadNodes()
        {
            try
            {
                if (_session == null)
                    return 0;
                if (_session.Connected != true)
                    return 0;

                // Removing the previous subscription first keeps repeated calls from leaving
                // duplicate items that would feed the same slots twice.
                if (_subscription != null)
                {
                    _session.RemoveSubscription(_subscription);
                    _subscription = null;
                }
                // Copies the session's default subscription settings, then sets the server to
                // publish changes every 50 ms, faster than the 100 ms sampling of priority-0
                // nodes.
                _subscription = new Subscription(_session.DefaultSubscription)
                {
                    PublishingEnabled = true,
                    PublishingInterval = 50
                };

                // read callback registration
                List<MonitoredItem> listRead = new List<MonitoredItem>();
                for (int i = 0; i < 100; i++)
                {
                    if (ReadNode[i].nExist == 0)
                        continue;

                    if (ReadNode[i].IsCallBack != 1)
                        continue;

                    listRead.Add(new MonitoredItem
                    {
                        DisplayName = ReadNode[i].strDisplayNodeName,
                        StartNodeId = ReadNode[i].strNodeName,
                        SamplingInterval = ReadNode[i].priority == 0 ? 100 : 1000,
                    });
                }

                List<MonitoredItem> listWrite = new List<MonitoredItem>();
                for (int i = 0; i < 100; i++)
                {
                    if (WriteNode[i].nExist == 0)
                        continue;

                    if (WriteNode[i].IsCallBack != 1)
                        continue;

                    listWrite.Add(new MonitoredItem
                    {
                        DisplayName = WriteNode[i].strDisplayNodeName,
                        StartNodeId = WriteNode[i].strNodeName,
                        SamplingInterval = WriteNode[i].priority == 0 ? 100 : 1000
                    });
                }

                // The handlers match notifications back to table slots by DisplayName, so display
                // names must be unique within each table. If two slots shared one, the lower index
                // would receive every value.
                listRead.ForEach(i =>
                   i.Notification += new MonitoredItemNotificationEventHandler(OnNotificationRead));
                listWrite.ForEach(i =>
                    i.Notification += new MonitoredItemNotificationEventHandler(OnNotificationWrite));

                // Items are added before the subscription joins the session, and Create then sends
                // the subscription and its monitored items to the server in one step.
                _subscription.AddItems(listRead);
                _subscription.AddItems(listWrite);
                _session.AddSubscription(_subscription);

                _subscription.Create();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return 1;
        }

        /// <summary>
        /// Writes one value to the Value attribute of a node and returns the Variant that was sent.
        /// It throws if the response does not match the request or the single result status is bad.
        /// </summary>
        private Variant WriteNodeValue(NodeId nodeId, Object value)
        {
            try
            {
                // build the value to write.
                WriteValueCollection valuesToWrite = new WriteValueCollection();
                WriteValue valueToWrite = new WriteValue();

                valueToWrite.NodeId = nodeId;
                valueToWrite.AttributeId = Attributes.Value;
                // The Variant takes the runtime type of the boxed argument. Through SetData that
                // is an int, whatever type the target node declares.
                valueToWrite.Value.WrappedValue = new Variant(value);

                valuesToWrite.Add(valueToWrite);

                // write the node attributes.
                RequestHeader requestHeader = new RequestHeader();
                // Asks the server for every available diagnostic detail, so a failure can carry
                // symbolic ids and localized text into the exception thrown below.
                requestHeader.ReturnDiagnostics = (uint)(
                    DiagnosticsMasks.ServiceAll |
                    DiagnosticsMasks.OperationAll |
                    DiagnosticsMasks.OperationSymbolicId |
                    DiagnosticsMasks.OperationLocalizedText |
                    DiagnosticsMasks.OperationInnerStatusCode |
                    DiagnosticsMasks.OperationInnerDiagnostics);

                StatusCodeCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                ResponseHeader responseHeader = _session.Write(
                    requestHeader,
                    valuesToWrite,
                    out results,
                    out diagnosticInfos);

                // ValidateResponse throws when the result count does not match the one value sent,
                // which makes results[0] safe to read below.
                ClientBase.ValidateResponse(results, valuesToWrite);
                ClientBase.ValidateDiagnosticInfos(diagnosticInfos, valuesToWrite);

                // A bad status for the write becomes a ServiceResultException built from the
                // result code, the diagnostics and the response string table, so callers can tell
                // why the server refused it.
                if (StatusCode.IsBad(results[0]))
                {
                    throw ServiceResultException.Create(results[0], 0, diagnosticInfos, responseHeader.StringTable);
                }
                return valueToWrite.Value.WrappedValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Handles subscription notifications for read nodes. Each good value is converted by the
        /// slot's nNodeType, scaled by nDigit and stored under readNodeLock.
        /// </summary>
        private void OnNotificationRead(MonitoredItem item, MonitoredItemNotificationEventArgs e)
        {
            try
            {
                // DequeueValues returns every value queued on the item since the last call. When
                // several arrive together they are applied in order, so the last one stays in the
                // slot.
                foreach (DataValue value in item.DequeueValues())
                {
                    // Values with a non-good status are skipped, so the slot keeps its previous
                    // value rather than being reset.
                    if (StatusCode.IsGood(value.StatusCode))
                    {
                        lock (readNodeLock)
                        {

                            // Finds the slot by comparing display names with the item's
                            // DisplayName. That name was copied from the same slot in
                            // RegistReadNodes.
                            int useNum = -1;
                            for (int i = 0; i < 100; i++)
                            {
                                if (ReadNode[i].nExist == 0)
                                    continue;
                                if (ReadNode[i].strDisplayNodeName != item.DisplayName)
                                    continue;
                                useNum = i;
                                break;
                            }
                            // If no existing slot matches, the value is skipped and the loop moves
                            // on to the next queued value.
                            if (!(0 <= useNum && useNum < 100))
                                continue;

                            // Every type is converted by parsing the value's ToString text. The
                            // conversion is exact for the integer kinds and gives the same figure
                            // for floats.
                            string strVal = value.Value.ToString();
                            switch (ReadNode[useNum].nNodeType)
                            {
                                case (byte)NODETYPE.SBYTE:
                                    ReadNode[useNum].nRet = int.Parse(strVal) * ReadNode[useNum].nDigit;
                                    break;
                                case (byte)NODETYPE.FLOAT:
                                    ReadNode[useNum].dRet = double.Parse(strVal) * ReadNode[useNum].nDigit;
                                    break;
                                case (byte)NODETYPE.STRING:
                                    ReadNode[useNum].strRet = strVal;
                                    break;
                                case (byte)NODETYPE.UNS16:
                                    // The product is computed as an int and then cast. With nDigit
                                    // 1, a reported 42 stays 42 in n16Ret.
                                    ReadNode[useNum].n16Ret = (UInt16)(int.Parse(strVal) * ReadNode[useNum].nDigit);
                                    break;
                                case (byte)NODETYPE.UNS32:
                                    ReadNode[useNum].n32Ret = (UInt32)(uint.Parse(strVal) * ReadNode[useNum].nDigit);
                                    break;
                                case (byte)NODETYPE.UNS64:
                                    ReadNode[useNum].n64Ret = ulong.Parse(strVal) * (ulong)ReadNode[useNum].nDigit;
                                    break;
                                case (byte)NODETYPE.BOOL:
                                    // A boolean Variant renders as "True" or "False", so any other
                                    // text, including a non-boolean value, stores 0.
                                    if (strVal == "True")
                                        ReadNode[useNum].nRet = 1;
                                    else
                                        ReadNode[useNum].nRet = 0;
                                    break;
                                case (byte)NODETYPE.BYTE:
                                    ReadNode[useNum].nRet = byte.Parse(strVal) * ReadNode[useNum].nDigit;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same flow as OnNotificationRead, but for write nodes under writeNodeLock. This is how
        /// the sequence steps learn that a value they wrote has been accepted and reported back by
        /// the server.
        /// </summary>
        private void OnNotificationWrite(MonitoredItem item, MonitoredItemNotificationEventArgs e)
        {
            try
            {
                foreach (DataValue value in item.DequeueValues())
                {
                    if (StatusCode.IsGood(value.StatusCode))
                    {
                        lock (writeNodeLock)
                        {

                            int useNum = -1;
                            for (int i = 0; i < 100; i++)
                            {
                                if (WriteNode[i].nExist == 0)
                                    continue;
                                if (WriteNode[i].strDisplayNodeName != item.DisplayName)
                                    continue;
                                useNum = i;
                                break;
                            }
                            if (!(0 <= useNum && useNum < 100))
                                continue;

                            string strVal = value.Value.ToString();
                            switch (WriteNode[useNum].nNodeType)
                            {
                                case (byte)NODETYPE.SBYTE:
                                    WriteNode[useNum].nRet = int.Parse(strVal) * WriteNode[useNum].nDigit;
                                    break;
                                case (byte)NODETYPE.FLOAT:
                                    WriteNode[useNum].dRet = double.Parse(strVal) * WriteNode[useNum].nDigit;
                                    break;
                                case (byte)NODETYPE.STRING:
                                    WriteNode[useNum].strRet = strVal;
                                    break;
                                case (byte)NODETYPE.UNS16:
                                    WriteNode[useNum].n16Ret = (UInt16)(int.Parse(strVal) * ReadNode[useNum].nDigit);
                                    break;
                                case (byte)NODETYPE.UNS32:
                                    WriteNode[useNum].n32Ret = (UInt32)(uint.Parse(strVal) * ReadNode[useNum].nDigit);
                                    break;
                                case (byte)NODETYPE.UNS64:
                                    WriteNode[useNum].n64Ret = ulong.Parse(strVal) * (ulong)ReadNode[useNum].nDigit;
                                    break;
                                case (byte)NODETYPE.BOOL:
                                    if (strVal == "True")
                                        WriteNode[useNum].nRet = 1;
                                    else
                                        WriteNode[useNum].nRet = 0;
                                    break;
                                case (byte)NODETYPE.BYTE:
                                    WriteNode[useNum].nRet = byte.Parse(strVal) * WriteNode[useNum].nDigit;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Worker loop started by Open. Every 20 ms it checks for faults while idle and then runs
        /// one step of the current sequence. Each step either acts, waits for a condition, or gives
        /// up after a timeout, and then sets the next step. It exits once m_bStopSeq is true.
        /// </summary>
        public void TrueDiskThread_Seq()
        {
            // The step timeout in seconds. Steps that compare seconds use it as-is; pilot steps
            // compare milliseconds against 10000, or 20000 where the value is doubled.
            int waitTimeSec = 10;
            // Reset at each step transition, so every timeout measures only the time spent in the
            // current step.
            DateTime LastTime = DateTime.Now;
            while (!m_bStopSeq)
            {
                // One step is evaluated per pass, so a 10 s timeout spans about 500 passes. A
                // LaserOn request is picked up within roughly 20 ms.
                System.Threading.Thread.Sleep(20);
                try
                {
                    // The fault check runs only while idle. Once it sets LASER_ERROR, the status
                    // stays there until the next sequence sets a new status.
                    if (nSequence == eSeqStep.SEQ_NONE) // Error check
                    {
                        if (ReadNode[csReadNodeNo.FAULT_LASER].nRet == 1
                            || ReadNode[csReadNodeNo.LIGHTPATH_BLOCKED].nRet == 1)
                        {
                            nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                        }
                    }
                    switch (nSequence)
                    {
                        default:
                        case eSeqStep.SEQ_NONE:
                            break;

                        // Sets the ON_STEP status, raises EXT_ACTIVATION and moves straight to
                        // waiting for its confirmation. No condition is checked in this step.
                        case eSeqStep.SEQ_LASER_ON_START:
                            nLaserStatus = eLaserStatus.STATUS_LASER_ON_STEP;
                            SetData(csWriteNodeNo.EXT_ACTIVATION, 1);

                            LastTime = DateTime.Now;
                            nSequence = eSeqStep.SEQ_LASER_ON_EXT_ACTIVE_CHK;
                            break;

                        case eSeqStep.SEQ_LASER_ON_EXT_ACTIVE_CHK:
                            if (ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].nRet == 1)
                            {
                                LastTime = DateTime.Now;
                                // With activation confirmed, the program number is set to 0 and
                                // the pilot bit cleared before reset is raised, so the on sequence
                                // never leaves the pilot path active.
                                SetData(csWriteNodeNo.PROGRAM_NO, 0); // PROGRAM NO
                                SetData(csWriteNodeNo.PILOT_LASER_ON, 0); // PILOT LASER ON

                                SetData(csWriteNodeNo.LASER_RESET, 1);

                                nSequence = eSeqStep.SEQ_LASER_RESET_ON_CHK;
                            }
                            else if (waitTimeSec < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // WriteNode nRet changes only when the server echoes the write. This step
                        // therefore waits for the server to report LASER_RESET as 1, not merely
                        // for the local write call to return.
                        case eSeqStep.SEQ_LASER_RESET_ON_CHK:
                            if (WriteNode[csWriteNodeNo.LASER_RESET].nRet == 1)
                            {
                                LastTime = DateTime.Now;
                                nSequence = eSeqStep.SEQ_LASER_RESET_ON_DELAY;
                            }
                            else if (waitTimeSec < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // Advances as soon as FAULT_LASER reads 0, or after 0.5 s at the latest.
                        // Reset is therefore held high for at most about half a second plus one 20
                        // ms pass before it is dropped.
                        case eSeqStep.SEQ_LASER_RESET_ON_DELAY: // or fault_laser off
                            if (ReadNode[csReadNodeNo.FAULT_LASER].nRet == 0
                                || 0.5 < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                LastTime = DateTime.Now;
                                SetData(csWriteNodeNo.LASER_RESET, 0);

                                nSequence = eSeqStep.SEQ_LASER_RESET_OFF_CHK;
                            }
                            else if (waitTimeSec < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // LASER_ON is raised only after the reset bit has been reported low again,
                        // so reset and laser-on are never requested together in this sequence.
                        case eSeqStep.SEQ_LASER_RESET_OFF_CHK:
                            if (WriteNode[csWriteNodeNo.LASER_RESET].nRet == 0)
                            {
                                LastTime = DateTime.Now;
                                SetData(csWriteNodeNo.LASER_ON, 1);        // LASER_ON

                                nSequence = eSeqStep.SEQ_LASER_ON_LASER_ON_CHK;
                            }
                            else if (waitTimeSec < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // Once LASER_IS_ON reports 1, REQUEST_LASER is raised and the sequence
                        // waits for LASER_READY.
                        case eSeqStep.SEQ_LASER_ON_LASER_ON_CHK:
                            if (ReadNode[csReadNodeNo.LASER_IS_ON].nRet == 1)
                            {
                                LastTime = DateTime.Now;
                                SetData(csWriteNodeNo.REQUEST_LASER, 1);        // REQUEST_LASER

                                nSequence = eSeqStep.SEQ_LASER_ON_READY_CHK;
                            }
                            else if (waitTimeSec < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // When LASER_READY is reported, the sequence either ends with READY status
                        // or, with AutoProgramStart set, goes on to pulse the dynamic program
                        // start. For example, AutoProgramStart false and READY at 2 s ends here
                        // with STATUS_LASER_READY.
                        case eSeqStep.SEQ_LASER_ON_READY_CHK:
                            if (ReadNode[csReadNodeNo.LASER_READY].nRet == 1)
                            {
                                if (AutoProgramStart) // 프로그램 start
                                {
                                    LastTime = DateTime.Now;
                                    SetData(csWriteNodeNo.PSTART_DYN, 1);
                                    nSequence = eSeqStep.SEQ_LASER_ON_DYNAMIC_ON_CHK;
                                }
                                else
                                {
                                    nLaserStatus = eLaserStatus.STATUS_LASER_READY;
                                    nSequence = eSeqStep.SEQ_NONE;
                                }
                            }
                            else if (waitTimeSec < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;
                        // PSTART_DYN is cleared as soon as its echo shows 1, so the start bit
                        // stays high only until the server confirms it.
                        case eSeqStep.SEQ_LASER_ON_DYNAMIC_ON_CHK:
                            if (WriteNode[csWriteNodeNo.PSTART_DYN].nRet == 1)
                            {
                                SetData(csWriteNodeNo.PSTART_DYN, 0); // Program start reset

                                LastTime = DateTime.Now;
                                nSequence = eSeqStep.SEQ_LASER_ON_PROG_ACTIVE_CHK;
                            }
                            else if (waitTimeSec < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;
                        // With auto start, READY status is given only when the program reports
                        // active. GetLaserEmissionEnable tests the same PROG_ACTIVE bit in that
                        // mode.
                        case eSeqStep.SEQ_LASER_ON_PROG_ACTIVE_CHK:
                            if (ReadNode[csReadNodeNo.PROG_ACTIVE].nRet == 1)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_READY;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            else if (waitTimeSec < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // The off sequence raises PROG_STOP and clears the pilot bit in the same
                        // pass, then waits for the stop echo.
                        case eSeqStep.SEQ_LASER_OFF_START:
                            nLaserStatus = eLaserStatus.STATUS_LASER_OFF_STEP;
                            SetData(csWriteNodeNo.PROG_STOP, 1);
                            SetData(csWriteNodeNo.PILOT_LASER_ON, 0); // PILOT LASER ON

                            LastTime = DateTime.Now;
                            nSequence = eSeqStep.SEQ_LASER_OFF_PROG_STOP_ON_CHK;
                            break;

                        case eSeqStep.SEQ_LASER_OFF_PROG_STOP_ON_CHK:
                            if (WriteNode[csWriteNodeNo.PROG_STOP].nRet == 1)
                            {
                                LastTime = DateTime.Now;
                                nSequence = eSeqStep.SEQ_LASER_OFF_PROG_STOP_ON_DELAY;
                            }
                            else if (waitTimeSec < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // This step has no timeout branch. The 0.5 s condition guarantees it
                        // advances even if PROG_ACTIVE never drops.
                        case eSeqStep.SEQ_LASER_OFF_PROG_STOP_ON_DELAY:
                            if (ReadNode[csReadNodeNo.PROG_ACTIVE].nRet == 0
                                || 0.5 < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                LastTime = DateTime.Now;
                                SetData(csWriteNodeNo.PROG_STOP, 0);

                                nSequence = eSeqStep.SEQ_LASER_OFF_PROG_STOP_OFF_CHK;
                            }
                            break;

                        // After PROG_STOP is reported low, the request, laser-on and activation
                        // bits are cleared in that order and the thread goes idle. nLaserStatus
                        // keeps the OFF_STEP value set when the sequence started.
                        case eSeqStep.SEQ_LASER_OFF_PROG_STOP_OFF_CHK:
                            if (WriteNode[csWriteNodeNo.PROG_STOP].nRet == 0)
                            {
                                SetData(csWriteNodeNo.REQUEST_LASER, 0);
                                SetData(csWriteNodeNo.LASER_ON, 0);
                                SetData(csWriteNodeNo.EXT_ACTIVATION, 0);

                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            else if (waitTimeSec < DateTime.Now.Subtract(LastTime).TotalSeconds)
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // Pilot-on raises activation, makes sure LASER_ON is low and selects
                        // program number 1 in one pass, then waits for activation to be confirmed.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_START:
                            nLaserStatus = eLaserStatus.STATUS_LASER_ON_STEP;
                            SetData(csWriteNodeNo.EXT_ACTIVATION, 1);
                            SetData(csWriteNodeNo.LASER_ON, 0);

                            SetData(csWriteNodeNo.PROGRAM_NO, 1); // PROGRAM NO

                            LastTime = DateTime.Now;
                            nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_EXT_ACTIVE_CHK;
                            break;

                        // The pilot steps express their timeouts in milliseconds. Here waitTimeSec
                        // * 1000 gives 10000 ms, the same 10 s as the main sequence.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_EXT_ACTIVE_CHK:
                            if (ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].nRet == 1)
                            {
                                LastTime = DateTime.Now;
                                SetData(csWriteNodeNo.LASER_RESET, 1);
                                
                                nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_ON_CHK;
                            }
                            else if (((DateTime.Now.Subtract(LastTime)).TotalMilliseconds) > (waitTimeSec * 1000))
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }

                            break;

                        // This wait, and the reset-off wait below, allow twice the normal time: 10
                        // * 1000 * 2 = 20000 ms.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_ON_CHK:
                            if (WriteNode[csWriteNodeNo.LASER_RESET].nRet == 1)
                            {
                                LastTime = DateTime.Now;
                                nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_ON_DELAY;
                            }
                            else if (((DateTime.Now.Subtract(LastTime)).TotalMilliseconds) > (waitTimeSec * 1000 * 2))
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // Unlike the main on sequence, reset is held for a fixed 500 ms without
                        // checking FAULT_LASER, and this step has no timeout branch.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_ON_DELAY:
                            if ((((DateTime.Now.Subtract(LastTime)).TotalMilliseconds) > 500))
                            {
                                LastTime = DateTime.Now;
                                SetData(csWriteNodeNo.LASER_RESET, 0);

                                nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_OFF_CHK;
                            }
                            break;

                        // Once reset is reported low, REQUEST_LASER and PILOT_LASER_ON are raised
                        // in the same pass.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_RESET_OFF_CHK:
                            if (WriteNode[csWriteNodeNo.LASER_RESET].nRet == 0)
                            {
                                LastTime = DateTime.Now;
                                SetData(csWriteNodeNo.REQUEST_LASER, 1);        // REQUEST_LASER
                                SetData(csWriteNodeNo.PILOT_LASER_ON, 1);        // PILOT_LASER_ON

                                nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_PILOT_LASER_ON_CHK;
                            }
                            else if (((DateTime.Now.Subtract(LastTime)).TotalMilliseconds) > (waitTimeSec * 1000 * 2))
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // Success here sets STATUS_NONE rather than READY, so callers follow the
                        // pilot state through GetPilotLaserStatus rather than nLaserStatus.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_ON_PILOT_LASER_ON_CHK:
                            if (ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].nRet == 1)
                            {
                                nLaserStatus = eLaserStatus.STATUS_NONE;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            else if (((DateTime.Now.Subtract(LastTime)).TotalMilliseconds) > (waitTimeSec * 1000))
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;

                        // Pilot-off clears laser-on, program number, request and pilot bits in one
                        // pass before waiting for the pilot to report off. The status is set to
                        // ON_STEP while it runs.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_START:
                            nLaserStatus = eLaserStatus.STATUS_LASER_ON_STEP;
                            SetData(csWriteNodeNo.LASER_ON, 0);
                            SetData(csWriteNodeNo.PROGRAM_NO, 0); // PROGRAM NO

                            SetData(csWriteNodeNo.REQUEST_LASER, 0);
                            SetData(csWriteNodeNo.PILOT_LASER_ON, 0); // PILOT LASER ON

                            LastTime = DateTime.Now;
                            nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_CHK;
                            break;

                        // After the pilot reports off, REQUEST_LASER is raised again, starting a
                        // request pulse that the next two steps complete.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_CHK:
                            if (ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].nRet == 0)
                            {
                                SetData(csWriteNodeNo.REQUEST_LASER, 1);
                                LastTime = DateTime.Now;
                                nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_ON_CHK;
                            }
                            else if (((DateTime.Now.Subtract(LastTime)).TotalMilliseconds) > (waitTimeSec * 1000))
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;
                        // Waits for the server to echo REQUEST_LASER as 1 before timing the pulse,
                        // with a 10000 ms limit.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_ON_CHK:
                            if (WriteNode[csWriteNodeNo.REQUEST_LASER].nRet == 1)
                            {
                                LastTime = DateTime.Now;
                                nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_DELAY;
                            }
                            else if (((DateTime.Now.Subtract(LastTime)).TotalMilliseconds) > (waitTimeSec * 1000))
                            {
                                nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                                nSequence = eSeqStep.SEQ_NONE;
                            }
                            break;
                        // Holds the request high for 500 ms from the echo, then drops it. This
                        // step has no timeout.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_DELAY:
                            if ((((DateTime.Now.Subtract(LastTime)).TotalMilliseconds) > 500))
                            {
                                SetData(csWriteNodeNo.REQUEST_LASER, 0);

                                nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_OFF_CHK;
                            }
                            break;
                        // Clears EXT_ACTIVATION without waiting for any echo and returns to idle.
                        // nLaserStatus stays at the ON_STEP value set when the sequence started.
                        case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_OFF_CHK:
                            SetData(csWriteNodeNo.EXT_ACTIVATION, 0); // EXT_ACTIVATION

                            nSequence = eSeqStep.SEQ_NONE;
                            break;
                    }
                }
                catch
                {
                    // Any exception in a step lands here, for example a failed write that SetData
                    // let propagate. The current sequence is abandoned with LASER_ERROR, and the
                    // loop keeps running for later requests.
                    nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
                    nSequence = eSeqStep.SEQ_NONE;
                }
            }
        }

        /// <summary>
        /// Reads one node's Value attribute straight from the server, bypassing the subscription
        /// cache. It throws on a mismatched response or a bad status, and otherwise returns the
        /// DataValue with both timestamps.
        /// </summary>
        public DataValue ReadNodeValue(NodeId nodeId)
        {
            try
            {
                // build a list of nodes to be read.
                ReadValueIdCollection nodesToRead = new ReadValueIdCollection();
                ReadValueId nodeToRead = new ReadValueId();
                nodeToRead.NodeId = nodeId;
                nodeToRead.AttributeId = Attributes.Value;

                nodesToRead.Add(nodeToRead);

                // read the current value.
                DataValueCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                // maxAge 0 asks the server for a current value rather than a cached one. The null
                // request header uses the session defaults.
                ResponseHeader responseHeader = _session.Read(
                    null,
                    0,
                    TimestampsToReturn.Both,
                    nodesToRead,
                    out results,
                    out diagnosticInfos);

                ClientBase.ValidateResponse(results, nodesToRead);
                ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToRead);

                // A bad read status is turned into a ServiceResultException that carries the
                // diagnostics and response header, so no DataValue with a bad status is returned.
                if (StatusCode.IsBad(results[0].StatusCode))
                {
                    ServiceResult result = ClientBase.GetResult(results[0].StatusCode, 0, diagnosticInfos, responseHeader);
                    throw new ServiceResultException(result);
                }
                return results[0];
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Reads several nodes in one request, for example the polling lists built in the
        /// constructor. The results come back in the same order as nodeIdList.
        /// </summary>
        public List<DataValue> ReadNodeListValue(List<NodeId> nodeIdList)
        {
            try
            {
                // build a list of nodes to be read.
                ReadValueIdCollection nodesToRead = new ReadValueIdCollection();
                foreach (var nodeId in nodeIdList)
                {
                    ReadValueId nodeToRead = new ReadValueId();
                    nodeToRead.NodeId = nodeId;
                    nodeToRead.AttributeId = Attributes.Value;

                    nodesToRead.Add(nodeToRead);
                }
                // read the current value.
                DataValueCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                ResponseHeader responseHeader = _session.Read(
                    null,
                    0,
                    TimestampsToReturn.Both,
                    nodesToRead,
                    out results,
                    out diagnosticInfos);

                ClientBase.ValidateResponse(results, nodesToRead);
                ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToRead);

                // The first result with a bad status aborts the whole call with an exception, so
                // callers get either every value or none.
                foreach (var dataVal in results)
                {
                    if (StatusCode.IsBad(dataVal.StatusCode))
                    {
                        ServiceResult result = ClientBase.GetResult(dataVal.StatusCode, 0, diagnosticInfos, responseHeader);
                        throw new ServiceResultException(result);
                    }
                }
                return results;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reports whether emission is allowed from cached bits: PROG_ACTIVE when AutoProgramStart
        /// is set, otherwise LASER_READY. These are the same bits the on sequence waits for before
        /// reporting READY.
        /// </summary>
        public bool GetLaserEmissionEnable() // True : emit ok, false emit ng
        {
            if (AutoProgramStart)
            {
                return ReadNode[csReadNodeNo.PROG_ACTIVE].nRet == 1 ? true : false;
            }
            else
            {
                return ReadNode[csReadNodeNo.LASER_READY].nRet == 1 ? true : false;
            }
        }
        public bool GetPilotLaserOn()
        {
            return ReadNode[csReadNodeNo.PILOT_LASER_IS_ON].nRet == 1 ? true : false;
        }
        /// <summary>
        /// Builds a bit mask: 0x01 for FAULT_LASER and 0x02 for SIK_OPEN. Any set bit means an
        /// error. Example: both active gives 3, so the result is true; only SIK_OPEN gives 2, also
        /// true.
        /// </summary>
        public bool GetLaserError()
        {
            int err = 0;

            err += ReadNode[csReadNodeNo.FAULT_LASER].nRet == 1 ? 0x01 : 0x00;
            err += ReadNode[csReadNodeNo.SIK_OPEN].nRet == 1 ? 0x02 : 0x00;
            return err == 0 ? false : true;
        }


        /////////////// variable inquiry function
        public bool GetExternalActivation()
        {
            // Takes readNodeLock so the value cannot change while OnNotificationRead is storing
            // into the same table.
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.EXT_ACTIVATION_ACTIVE].nRet == 1 ? true : false;
            }
        }

        public bool GetLaserIsOn()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.LASER_IS_ON].nRet == 1 ? true : false;
            }
        }
        public bool GetLaserAssigned()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.LASER_ASSIGNED].nRet == 1 ? true : false;
            }
        }
        public bool GetLaserReady()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.LASER_READY].nRet == 1 ? true : false;
            }
        }
        /// <summary>
        /// Unlike the neighbouring getters, this one reads PROG_ACTIVE live from the server while
        /// holding readNodeLock. Subscription updates to ReadNode wait until the read returns, and
        /// a failed read throws to the caller.
        /// </summary>
        public bool GetProgramActive()
        {
            lock (readNodeLock)
            {
                NodeId node = new NodeId(ReadNode[csReadNodeNo.PROG_ACTIVE].strNodeName);
                return Convert.ToBoolean(ReadNodeValue(node).Value);
            }
        }
        public bool GetProgramCompleted()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.PROG_COMPLETED].nRet == 1 ? true : false;
            }
        }
        public bool GetProgramCancelled()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.PROG_CANCELLED].nRet == 1 ? true : false;
            }
        }
        /// <summary>
        /// Returns the cached UNS16 value that OnNotificationRead stored in n16Ret. It stays 0
        /// until the first notification arrives.
        /// </summary>
        public int GetProgramNo()
        {
            lock (readNodeLock)
            {
                return ReadNode[csReadNodeNo.PROGRAM_NO].n16Ret;
            }
        }
        /// <summary>
        /// Reads the program line number live from the server and converts it with Convert.ToInt32,
        /// holding readNodeLock for the duration of the network call.
        /// </summary>
        public int GetProgramLineNo()
        {
            lock (readNodeLock)
            {
                NodeId node = new NodeId(ReadNode[csReadNodeNo.PROGRAM_LINE_NO].strNodeName);
                return Convert.ToInt32(ReadNodeValue(node).Value);
            }
        }


        //////////////////// variable control function
        public int SetExternalActivation(bool bOn)
        {
            // The Set* wrappers map true to 1 and false to 0 and return SetData's result: 0 when
            // not connected, 1 after a write. They bypass the sequence thread, so calling them
            // while a sequence runs changes bits under it.
            return SetData(csWriteNodeNo.EXT_ACTIVATION, bOn ? 1 : 0);
        }
        public int SetLaserReset(bool bOn)
        {
            return SetData(csWriteNodeNo.LASER_RESET, bOn ? 1 : 0);
        }
        public int SetLaserOn(bool bOn)
        {
            return SetData(csWriteNodeNo.LASER_ON, bOn ? 1 : 0);
        }
        public int SetRequestLaser(bool bOn)
        {
            return SetData(csWriteNodeNo.REQUEST_LASER, bOn ? 1 : 0);
        }
        public int SetProgramStartDynamic(bool bOn)
        {
            return SetData(csWriteNodeNo.PSTART_DYN, bOn ? 1 : 0);
        }
        public int SetProgramStop(bool bOn)
        {
            return SetData(csWriteNodeNo.PROG_STOP, bOn ? 1 : 0);
        }
        public int SetProgramNo(int no)
        {
            // Writes the given program number unchanged; no range check is made here.
            return SetData(csWriteNodeNo.PROGRAM_NO, no);
        }
    }
}
