/*
 * Drives a laser controller over TCP through the SocketConn base class. Every device command goes
 * through SendNReceive, which builds a frame from a command code, a reserve word, the payload
 * size, the payload and a 16-bit additive checksum, then sends it and maps the reply bytes. Open
 * connects and starts a short-lived status thread that waits 300 ms and then makes sure
 * LaserDataMap holds one false entry per key of LaserStatusMaskMap. DisConnect joins that thread
 * before closing the socket. The on/off commands pack two parameters into a 4-byte argument and
 * record the last commanded state in flags that the Get...SetBitStatus methods read back. In
 * simulation mode, Open, DisConnect and GetLaserData do no socket traffic.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Controls;
using Aurora.Api.Devices;

namespace TalnoTec
{
    internal class LaserIPG_YLS : SocketConn, ILaser
    {
        /// <summary>
        /// Each value is cast to ushort by SendNReceive and written as the first two bytes of the
        /// request frame. The codes are not declared in numeric order, so new entries must be
        /// checked against every existing value to avoid duplicates.
        /// </summary>
        public enum eFunctionCommand
        {
            GetLaserID = 0x1,
            GetNetworkSettings = 0x2,
            SetIpSettings = 0x3,
            SetCommandTimeout = 0x4,
            GetCriticalErrorCounter = 0x5,
            GetLongRunningOperationsState = 0x6,

            LockControl = 0xA,
            UnlockControl = 0xB,

            GetLaserStaticParameters = 2000, // 0x7D0
            GetLaserData = 2001,
            GetTimeData = 2002, // 0x7D2
            SetCurrentTime = 2003,
            SetAutoSwitchOff = 2004,
            GetPowerSuppliesStaticParameters = 2010,
            GetPowerSupplyData = 2011, // 0x7DB
            GetPowerSupplyParameters = 2012,
            GetExtOpticsStaticParameters = 2020, // 0x7E4
            GetBeamSwitchData = 2021,
            GetFFCouplerData = 2022, // 0x7E6
            GetChillerStaticParameters = 2030, // 0x7EE
            GetChillerData = 2031,
            GetDewPointData = 2032, // 0x7F0
            GetFieldbusStaticParameters = 2040, // 0x7F8
            GetFieldbusControllerParameters = 2041,
            GetFieldbusData = 2042,
            SetFieldbusParameters = 2043,
            SetFieldbusSlotParameters = 2044,
            SetFieldbusSlotSpecificParameters = 2045,
            GetPulsedStaticParameters = 2050,
            GetPulsedData = 2051,
            GetAuxUserInterfaceStaticParameters = 2060, // 0x80C
            GetAuxUserInterfaceData = 2061,
            GetLaserProgram = 2070, // 0x816
            SetLaserProgram = 2071,
            GetQcwLaserProgram = 2052, // 0x804
            SetQcwLaserProgram = 2053,
            DownloadQcwPulsedLibrary = 2054,
            SetAccessLevel = 2080, // 0x820
            GetEventsFromFile = 2090, // 0x82A
            GetNewEvents = 2091,
            GetPulseGeneratorParameters = 2092,
            GetPulseGeneratorData = 2093,
            SetPulseGeneratorParameter = 2520,
            GetLaserModuleData = 2300, // 0x8FC
            GetXY2Data = 2400, // 0x960
            DownloadNewConfiguration = 2600, // 0xA28
            PowerSupply = 2500, // 0x9C4
            SetCurrent = 2501,
            SetPower = 2502,
            Emission = 2503,
            GuideLaser = 2504,
            SetOpticalChannel = 2505,
            Reset = 2506,
            ResetCriticalError = 2507,
            AnalogCtrl = 2508,
            ModulationCtrl = 2509,
            SetRiseTime = 2510,
            SetFallTime = 2511,
            StartProgram = 2512,
            StopProgram = 2513,
            SetPulsedMode = 2514,
            SetFrequency = 2515,
            SetPulsedWidth = 2516,
            DisableModules = 2517, // 0x9D5
            SetSideSpotPower = 2521,
            EnablePowerSensorAdjustment = 2522,
            AdjustPowerSensor = 2523,
            EnableOutputPowerTune = 2524,
            TuneOutputPower = 2525,
            SetAMBCurrents = 2526,
            SetPulsedModeCh2 = 2527,
            SetFrequencyCh2 = 2528,
            SetPulsedWidthCh2 = 2529,
            SetXY2Control = 2530,
        }
        private enum eLaserType
        {
            MultiMode,
            SingleMode,
            Reserved,
            SingleModeHPLaser,
            HighBrightnessMultiMode
        }


        #region external interface

        public bool IsEmissionReady { get; set; }
        public bool HasAlarm { get; set; }
        /// <summary>
        /// A communication error means the link is not connected.
        /// </summary>
        internal bool IsCommError => !IsConnected();

        /// <summary>
        /// Keyed by the status flag names of LaserStatusMaskMap. InitLaserDataMapInfo fills it with
        /// every one of those keys, so the indexer lookups in the Get...Status methods find their
        /// keys once it is built.
        /// </summary>
        private Dictionary<string, bool> LaserDataMap { get; set; }
        private Dictionary<string, bool> LaserAlarmMap1 { get; set; }
        private Dictionary<string, bool> LaserAlarmMap2 { get; set; }
        private Dictionary<string, bool> LaserWarningMap { get; set; }
        #endregion

        bool _IsSimul = false;

        private double _RepetitionRate = 0;
        private int _Status = 0;
        private double _OperatingPower = 0;

        #region Laser Data Bit Mapping
        const string LaserEmissionSlowSignal = "LaserEmissionSlowSignal";
        const string LaserModulationMode = "LaserModulationMode";
        const string MainGuideLaser = "MainGuideLaser";
        const string LaserReady = "LaserReady";
        const string RearDoorOpen = "RearDoorOpen";
        const string FrontDoorOpen = "FrontDoorOpen";
        const string LaserAnalogControll = "LaserAnalogControll";
        const string LaserEmissionEnable = "LaserEmissionEnable";
        const string LaserHardwiringActive = "LaserHardwiringActive";
        const string Reserved1 = "Reserved1";
        const string ChillerReady = "ChillerReady";
        const string SWControlDisabledRequired = "SWControlDisabledRequired";
        const string MainPowerSupplyOn = "MainPowerSupplyOn";
        const string ErrorOccurred = "ErrorOccurred";
        const string BeamSwitchReady = "BeamSwitchReady";
        const string IPGServiceMode = "IPGServiceMode";
        const string LaserProgramActived = "LaserProgramActived";
        const string LaserProgramInterrupted = "LaserProgramInterrupted";
        const string LaserProgramEnded = "LaserProgramEnded";
        const string LaserPermission_BeamSwitchHighLevel = "LaserPermission_BeamSwitchHighLevel";
        const string LaserEnable_BeamSwitchHighLevel = "LaserEnable_BeamSwitchHighLevel";
        const string TestKeyInRobotPosition = "TestKeyInRobotPosition";
        const string LaserAssignedbyRobot = "LaserAssignedbyRobot";
        const string LaserEmissionFastSignal = "LaserEmissionFastSignal";
        const string SignalRestoreDefaultSetting = "SignalRestoreDefaultSetting";
        const string SignalInitialization = "SignalInitialization";
        const string CanResetCriticalError = "CanResetCriticalError";
        const string QCWMode = "QCWMode";
        const string ShutdownState = "ShutdownState";
        const string InverseShutdownState = "InverseShutdownState";
        const string StandbyState = "StandbyState";
        const string FirmwareIsUpdatding = "FirmwareIsUpdatding";

        /// <summary>
        /// Each of the 32 flag names owns exactly one bit of a 32-bit status word, from bit 0
        /// (0x00000001) up to bit 31 (0x80000000) in declaration order. No two names share a bit,
        /// so a name can be tested on its own with an AND against its mask.
        /// </summary>
        private Dictionary<string, uint> LaserStatusMaskMap = new Dictionary<string, uint>()
        {
            {LaserEmissionSlowSignal,              0x00000001 },
            {LaserModulationMode,                  0x00000002 },
            {MainGuideLaser,                       0x00000004 },
            {LaserReady,                           0x00000008 },
            {RearDoorOpen,                         0x00000010 },
            {FrontDoorOpen,                        0x00000020 },
            {LaserAnalogControll,                  0x00000040 },
            {LaserEmissionEnable,                  0x00000080 },
            {LaserHardwiringActive,                0x00000100 },
            {Reserved1,                            0x00000200 },
            {ChillerReady,                         0x00000400 },
            {SWControlDisabledRequired,            0x00000800 },
            {MainPowerSupplyOn,                    0x00001000 },
            {ErrorOccurred,                        0x00002000 },
            {BeamSwitchReady,                      0x00004000 },
            {IPGServiceMode,                       0x00008000 },
            {LaserProgramActived,                  0x00010000 },
            {LaserProgramInterrupted,              0x00020000 },
            {LaserProgramEnded,                    0x00040000 },
            {LaserPermission_BeamSwitchHighLevel,  0x00080000 },
            {LaserEnable_BeamSwitchHighLevel,      0x00100000 },
            { TestKeyInRobotPosition,              0x00200000 },
            {LaserAssignedbyRobot,                 0x00400000 },
            {LaserEmissionFastSignal,              0x00800000 },
            {SignalRestoreDefaultSetting,          0x01000000 },
            {SignalInitialization,                 0x02000000 },
            {CanResetCriticalError,                0x04000000 },
            {QCWMode,                              0x08000000 },
            {ShutdownState,                        0x10000000 },
            {InverseShutdownState,                 0x20000000 },
            {StandbyState,                         0x40000000 },
            {FirmwareIsUpdatding,                  0x80000000 },
        };
        #endregion

        #region Laser Alarm Bit Mapping
        const string Alarm1_laserFiberInterlock = "laserFiberInterlock";
        const string Alarm1_laserOverheating = "laserOverheating";
        const string Alarm1_HighBackReflection = "HighBackReflection";
        const string Alarm1_HighLevelSignalPhotoDiode1 = "HighLevelSignalPhotoDiode1";
        const string Alarm1_HighLevelSignalPhotoDiode2 = "HighLevelSignalPhotoDiode2";
        const string Alarm1_LaserModuleFailed = "LaserModuleFailed";
        const string Alarm1_EStop = "EStop";
        const string Alarm1_ElectronicOverheating = "ElectronicOverheating";
        const string Alarm1_LowWaterFlowFeedingFiber = "LowWaterFlowFeedingFiber";
        const string Alarm1_LowWaterFlowProcessFiberIn = "LowWaterFlowProcessFiberIn";
        const string Alarm1_LowWaterFlowProcessFiberOut = "LowWaterFlowProcessFiberOut";
        const string Alarm1_LowWaterFlowLaser = "LowWaterFlowLaser";
        const string Alarm1_SignalLampErrorOnLaser = "SignalLampErrorOnLaser";
        const string Alarm1_CombinerFailed = "CombinerFailed";
        const string Alarm1_UnExpectedPumpCurrent = "UnExpectedPumpCurrent";
        const string Alarm1_InitializationError = "InitializationError";
        const string Alarm1_UnExpectedGroundLeakage = "UnExpectedGroundLeakage";
        const string Alarm1_UnConnectedLaserModuleExist = "UnConnectedLaserModuleExist";
        const string Alarm1_PowerSupplyErrorOfLaserModuleExist = "PowerSupplyErrorOfLaserModuleExist";
        const string Alarm1_ChillerError = "ChillerError";
        const string Alarm1_WaterInLaser = "WaterInLaser";
        const string Alarm1_CriticalErrorLaser = "CriticalErrorLaser";
        const string Alarm1_FeedingFiberInitialError = "FeedingFiberInitialError";
        const string Alarm1_ChillerParameterOutofRange = "ChillerParameterOutofRange";
        const string Alarm1_PowerSupplyAlarmExist = "PowerSupplyAlarmExist";
        const string Alarm1_EStopButtonPressed = "EStopButtonPressed";
        const string Alarm1_ACPowerProblem = "ACPowerProblem";
        const string Alarm1_ExternalSafetyLoopOpen = "ExternalSafetyLoopOpen";
        /// <summary>
        /// Maps 28 alarm names to single bits of a 32-bit alarm word. Bits 11 to 14 (0x00000800
        /// through 0x00004000) have no name here, so a word with only those bits set matches none
        /// of these entries.
        /// </summary>
        private Dictionary<string, uint> LaserAlarmMaskMap1 = new Dictionary<string, uint>()
        {
            { Alarm1_laserFiberInterlock,             0x00000001 },
            { Alarm1_laserOverheating,                0x00000002 },
            { Alarm1_HighBackReflection,              0x00000004 },
            { Alarm1_HighLevelSignalPhotoDiode1,      0x00000008 },
            { Alarm1_HighLevelSignalPhotoDiode2,      0x00000010 },
            { Alarm1_LaserModuleFailed,               0x00000020 },
            { Alarm1_EStop,                           0x00000040 },
            { Alarm1_ElectronicOverheating,           0x00000080 },
            { Alarm1_LowWaterFlowFeedingFiber,        0x00000100 },
            { Alarm1_LowWaterFlowProcessFiberIn,      0x00000200 },
            { Alarm1_LowWaterFlowProcessFiberOut,     0x00000400 },
            { Alarm1_LowWaterFlowLaser,               0x00008000 },
            { Alarm1_SignalLampErrorOnLaser,          0x00010000 },
            { Alarm1_CombinerFailed,                  0x00020000 },
            { Alarm1_UnExpectedPumpCurrent,           0x00040000 },
            { Alarm1_InitializationError,             0x00080000 },
            { Alarm1_UnExpectedGroundLeakage,         0x00100000 },
            { Alarm1_UnConnectedLaserModuleExist,     0x00200000 },
            { Alarm1_PowerSupplyErrorOfLaserModuleExist, 0x00400000 },
            { Alarm1_ChillerError,                    0x00800000 },
            { Alarm1_WaterInLaser,                    0x01000000 },
            { Alarm1_CriticalErrorLaser,              0x02000000 },
            { Alarm1_FeedingFiberInitialError,        0x04000000 },
            { Alarm1_ChillerParameterOutofRange,      0x08000000 },
            { Alarm1_PowerSupplyAlarmExist,           0x10000000 },
            { Alarm1_EStopButtonPressed,              0x20000000 },
            { Alarm1_ACPowerProblem,                  0x40000000 },
            { Alarm1_ExternalSafetyLoopOpen,          0x80000000 },
        };
        #endregion

        /// <summary>
        /// GetLaserError and GetWariningStatus read this laser data record; it keeps its default
        /// all-zero contents until something assigns it.
        /// </summary>
        STRUCT_LASER_DATA stLaserData;
        /// <summary>
        /// Holds the last guide laser state commanded through PilotLaserOn or PilotLaserOff. It is
        /// not the state reported by the device.
        /// </summary>
        bool bPilotLaserOnCmd;
        /// <summary>
        /// Holds the last power supply state commanded through LaserOn or LaserOff, and
        /// GetLaserStartSetBitStatus returns it.
        /// </summary>
        bool bLaserEmissionReadyOnCmd;

        #region ImainWork Override
        /// <summary>
        /// Passes TCP as the protocol to the base class. LaserDataMap is null on a new instance, so
        /// the status map is always built here with every flag set to false.
        /// </summary>
        public LaserIPG_YLS(string deviceid, bool isSimul)
            : base(deviceid, isSimul, SocketProtocol.TCP)
        {
            _IsSimul = isSimul;

            bPilotLaserOnCmd = false;
            if (LaserDataMap == null || LaserDataMap.Count < 1)
                InitLaserDataMapInfo();

        }

        /// <summary>
        /// In simulation mode it returns 0 without connecting or starting a thread. Otherwise the
        /// result of Connect is returned as is, and the status thread is started only when Connect
        /// returns 0, after a 100 ms pause.
        /// </summary>
        public int Open(LaserConfig Config)
        {
            if (_IsSimul) { return 0; }

            int res = Connect(Config.SocketConfig);
            if (res == 0)
            {
                Thread.Sleep(100);
                // A new Thread is a foreground thread by default, so a process exit also waits for
                // this one pass to finish.
                m_threadUpdateLaserStatus = new Thread(UpdateLaserStatus);
                m_threadUpdateLaserStatus.Start();
            }

            // A failed Connect is returned to the caller.
            return res;
        }

        /// <summary>
        /// Does nothing in simulation mode or when the link is already down; in the latter case the
        /// status thread is not joined.
        /// </summary>
        public void DisConnect()
        {
            if (_IsSimul) { return; }
            if (IsConnected())
            {
                if (m_threadUpdateLaserStatus != null)
                {
                    // The status thread ends by itself after one pass of about 300 ms; it is
                    // waited for before the socket is closed.
                    m_threadUpdateLaserStatus.Join();
                }

                Close();
            }
        }
        #endregion

        #region methodology
        /// <summary>
        /// Sends PowerSupply with Parameter1 = 0 and Parameter2 = 1. The commanded flag is set to
        /// true whatever the send result, and the result code is returned to the caller.
        /// </summary>
        public int LaserOn()
        {
            STRUCTUREA stArg = new STRUCTUREA();
            stArg.Parameter1 = 0;
            stArg.Parameter2 = 1;

            int res = SendNReceive(eFunctionCommand.PowerSupply, StructureAToByte(stArg), out STRUCT_COMMAND_RESPONSE stReceive);
            bLaserEmissionReadyOnCmd = true;
            return res;
        }

        /// <summary>
        /// Same frame as LaserOn but with Parameter2 = 0. The commanded flag is cleared regardless
        /// of the returned code.
        /// </summary>
        public int LaserOff()
        {
            STRUCTUREA stArg = new STRUCTUREA();
            stArg.Parameter1 = 0;
            stArg.Parameter2 = 0;

            int res = SendNReceive(eFunctionCommand.PowerSupply, StructureAToByte(stArg), out STRUCT_COMMAND_RESPONSE stReceive);
            bLaserEmissionReadyOnCmd = false;
            return res;
        }

        /// <summary>
        /// Sends GuideLaser with Parameter2 = 1 and records the command in bPilotLaserOnCmd,
        /// whether or not the send succeeded.
        /// </summary>
        public int PilotLaserOn()
        {
            STRUCTUREA stArg = new STRUCTUREA();
            stArg.Parameter1 = 0;
            stArg.Parameter2 = 1;

            int res = SendNReceive(eFunctionCommand.GuideLaser, StructureAToByte(stArg), out STRUCT_COMMAND_RESPONSE stReceive);
            bPilotLaserOnCmd = true;
            return res;
        }

        /// <summary>
        /// Sends GuideLaser with Parameter2 = 0 and clears bPilotLaserOnCmd whatever the result.
        /// </summary>
        public int PilotLaserOff()
        {
            STRUCTUREA stArg = new STRUCTUREA();
            stArg.Parameter1 = 0;
            stArg.Parameter2 = 0;

            int res = SendNReceive(eFunctionCommand.GuideLaser, StructureAToByte(stArg), out STRUCT_COMMAND_RESPONSE stReceive);
            bPilotLaserOnCmd = false;
            return res;
        }

        public bool GetConnected()
        {
            return IsConnected();
        }

        /// <summary>
        /// A target outside 0 to 65 gives -9000. For example, 66 is rejected, while 65 returns 0.
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            if (nTarget < 0 || nTarget > 65)
                return -9000;

            return 0;
        }

        /// <summary>
        /// A target outside 0 to 96 gives the string "-9000". For example, 97 is rejected, while 96
        /// returns an empty string.
        /// </summary>
        public string GetData(int nTarget)
        {
            if (nTarget < 0 || nTarget > 96)
                return (-9000).ToString();

            return "";
        }
        #endregion

        #region Method
        /// <summary>
        /// Reuses the existing dictionary by clearing it rather than replacing it, then adds every
        /// status flag name with the value false. The key set therefore always matches
        /// LaserStatusMaskMap.
        /// </summary>
        private void InitLaserDataMapInfo()
        {
            if (LaserDataMap == null)
                LaserDataMap = new Dictionary<string, bool>();
            else
                LaserDataMap.Clear();

            foreach (KeyValuePair<string, uint> kvp in LaserStatusMaskMap)
            {
                LaserDataMap.Add(kvp.Key, false);
            }
        }

        /// <summary>
        /// Returns true when any bit of the mask is set in the data. For example, data 0x00000009
        /// with mask 0x00000008 gives 0x8, which is true.
        /// </summary>
        private bool CalLaserStateData(uint nData, uint nMask)
        {
            uint nTemp = nData & nMask;
            return nTemp == 0 ? false : true;
        }

        /// <summary>
        /// A status word counts as valid only when the shutdown bit (0x10000000) and the inverse
        /// shutdown bit (0x20000000) differ. For example, 0x10000000 gives true == !false, which is
        /// true, while a word with both bits set or both clear gives false.
        /// </summary>
        private bool CheckValidationLaserData(uint nData)
        {
            bool bShutdown = ((nData & LaserStatusMaskMap[ShutdownState]) == 0 ? false : true);
            bool bInverseShutdown = ((nData & LaserStatusMaskMap[InverseShutdownState]) == 0 ? false : true);
            return bShutdown == !bInverseShutdown;
        }

        /// <summary>
        /// In simulation mode it returns true with an all-default record. Otherwise it sends
        /// GetLaserData with no payload, so the frame has nDataSize 0. The reply payload is then
        /// converted by BytesToObject, which yields a default record when the size does not match
        /// the struct.
        /// </summary>
        private bool GetLaserData(out STRUCT_LASER_DATA LaserData)
        {
            LaserData = new STRUCT_LASER_DATA();
            if (_IsSimul)
                return true;

            byte[] nData = null;

            int res = SendNReceive(eFunctionCommand.GetLaserData, nData, out STRUCT_COMMAND_RESPONSE stReceive);
            if (res == 0)
            {
                LaserData = BytesToObject<STRUCT_LASER_DATA>(stReceive.nData);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Skips simulation mode, and otherwise only rebuilds the status map when it is missing or
        /// empty.
        /// </summary>
        private void GetLaserAllStatus()
        {
            if (_IsSimul) return;

            if (LaserDataMap == null || LaserDataMap.Count < 1)
                InitLaserDataMapInfo();
        }
        #endregion

        #region thread
        Thread m_threadUpdateLaserStatus = null;
        /// <summary>
        /// Body of the status thread started by Open. It runs a single pass after a 300 ms delay
        /// and then ends, which is why DisConnect can simply join it.
        /// </summary>
        private void UpdateLaserStatus()
        {
            Thread.Sleep(300); // ms

            GetLaserAllStatus();
        }
        #endregion

        #region Common Item
        public bool GetInitCommunication()
        {
            return true;
        }

        /// <summary>
        /// Simulation mode always reports false. Otherwise emission counts as on when either the
        /// fast or the slow emission flag entry is true.
        /// </summary>
        public bool GetEmissionStatus()
        {
            if (_IsSimul) return false;

            if (LaserDataMap == null) return false;
            return LaserDataMap[LaserEmissionFastSignal] || LaserDataMap[LaserEmissionSlowSignal];
        }

        public bool GetLaserReady()
        {
            if (LaserDataMap == null) return false;
            return LaserDataMap[LaserReady];
        }

        /// <summary>
        /// A nonzero value in either alarm word counts as an error. For example, Alarm1 = 0 and
        /// Alarm2 = 0x4 gives true.
        /// </summary>
        public bool GetLaserError()
        {
            bool bError1 = stLaserData.Alarm1 == 0 ? false : true;
            bool bError2 = stLaserData.Alarm2 == 0 ? false : true;
            return bError1 || bError2;
        }

        /// <summary>
        /// Works like GetLaserError but uses the two warning words: any nonzero Warning1 or
        /// Warning2 gives true.
        /// </summary>
        public bool GetWariningStatus()
        {
            bool bWaring1 = stLaserData.Warning1 == 0 ? false : true;
            bool bWaring2 = stLaserData.Warning2 == 0 ? false : true;

            return bWaring1 || bWaring2;
        }

        public bool GetPilotLaserStatus()
        {
            if (LaserDataMap == null) return false;
            return LaserDataMap[MainGuideLaser];
        }

        public string GetControlMode()
        {
            return "";
        }

        public string GetPowerCenter()
        {
            return "";
        }

        public string GetPowerRing()
        {
            return "";
        }
        public bool GetStartLaserSetBitStatus()
        {
            return false;
        }

        public bool GetLaserStartSetBitStatus()
        {
            return bLaserEmissionReadyOnCmd;
        }

        public bool GetPilotLaserSetBitStatus()
        {
            return bPilotLaserOnCmd;
        }

        public bool GetLaserResetSetBitStatus()
        {
            return false;
        }

        public bool GetControlModeSetStatus()
        {
            return false;
        }

        #endregion


        /// <summary>Sends one command frame to the laser and reads its reply.</summary>
        private int SendNReceive(eFunctionCommand command, byte[] nData, out STRUCT_COMMAND_RESPONSE stReceive)
        {
            // The payload array is stored as given and not copied, so changing it before
            // StructToBytes runs changes the frame.
            STRUCT_COMMAND_REQUEST stQuery = new STRUCT_COMMAND_REQUEST(nData);
            stQuery.nCommandCode = (ushort)command;
            stQuery.nReserve = 0;
            // A null payload is sent as a zero-length data section, giving a 10-byte frame.
            if (nData == null)
                stQuery.nDataSize = 0;
            else
                stQuery.nDataSize = (uint)nData.Length;
            // The frame is built twice. The first build, with the checksum still 0, supplies the
            // bytes to sum. The second build writes the computed checksum into the last two bytes.
            byte[] bytes = StructToBytes(stQuery);
            // Sums the first nDataSize + 7 bytes of the frame. For a 4-byte payload, that is the
            // first 11 of the 14 bytes.
            stQuery.nCheckSum = GenerateCheckSum(bytes, (int)stQuery.nDataSize + 7);
            bytes = StructToBytes(stQuery);

            // A 2048-byte buffer is handed to the base class by reference. Whatever comes back,
            // including its length, is what BytesToStruct receives.
            byte[] sendMsgBack = new byte[2048];
            SendAndRecieve(bytes, ref sendMsgBack);
            // A null buffer after the exchange is reported as -3000000 with a default response.
            // Any non-null buffer leads to a return of 0, whatever the answer code.
            if (sendMsgBack == null)
            {
                stReceive = default(STRUCT_COMMAND_RESPONSE);
                return -3000000;
            }
            stReceive = BytesToStruct(sendMsgBack);
            return 0;
        }

        private byte[] StructToBytes(STRUCT_COMMAND_REQUEST obj)
        {
            // The frame size is the payload length plus 10 bytes of fixed fields: 2 command, 2
            // reserve, 4 size and 2 checksum. A 4-byte payload gives a 14-byte frame. The fields
            // are written in that order, little-endian, with the payload bytes after the size.
            int nSize = Convert.ToInt32(obj.nDataSize + 10);
            byte[] returnArray = new byte[nSize];
            BitConverter.GetBytes(obj.nCommandCode).CopyTo(returnArray, 0);
            BitConverter.GetBytes(obj.nReserve).CopyTo(returnArray, 2);
            BitConverter.GetBytes(obj.nDataSize).CopyTo(returnArray, 4);
            // nDataSize must equal the payload length, as SendNReceive ensures. A longer payload
            // would not fit between offset 8 and the checksum and CopyTo would throw.
            obj.nData?.CopyTo(returnArray, 8);
            BitConverter.GetBytes(obj.nCheckSum).CopyTo(returnArray, nSize - 2);
            return returnArray;
        }

        private STRUCT_COMMAND_RESPONSE BytesToStruct(byte[] data)
        {
            // Replies shorter than the 10 fixed bytes give a default response. This check runs
            // before the unmanaged buffer is allocated.
            if (data.Length < 10) return default(STRUCT_COMMAND_RESPONSE);

            IntPtr buff = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, buff, data.Length);
            STRUCT_COMMAND_RESPONSE_NODATA obj = (STRUCT_COMMAND_RESPONSE_NODATA)Marshal.PtrToStructure(buff, typeof(STRUCT_COMMAND_RESPONSE_NODATA));
            Marshal.FreeHGlobal(buff);

            if (Marshal.SizeOf(obj) != data.Length)
            {
                return default(STRUCT_COMMAND_RESPONSE);
            }

            return default(STRUCT_COMMAND_RESPONSE);
        }

        /// <summary>
        /// Adds bytes into a ushort, so the sum wraps modulo 65536 in the default unchecked
        /// context. For example, bytes 0xFF, 0x02 give 0x0101. It returns 0 when the buffer is
        /// shorter than the requested count.
        /// </summary>
        private ushort GenerateCheckSum(byte[] data, int nSize)
        {
            ushort checksum = 0;
            if (data.Length < nSize) return 0;
            for (int i = 0; i < nSize; i++)
            {
                checksum += data[i];
            }
            return checksum;
        }

        /// <summary>
        /// Marshals the two-parameter argument into unmanaged memory and copies exactly 4 bytes
        /// back. It relies on STRUCTUREA marshaling to 4 bytes, and the result is the payload of
        /// the PowerSupply and GuideLaser commands.
        /// </summary>
        private byte[] StructureAToByte(STRUCTUREA stA)
        {
            byte[] arr = new byte[4];

            IntPtr buff = Marshal.AllocHGlobal(4);
            Marshal.StructureToPtr(stA, buff, true);
            Marshal.Copy(buff, arr, 0, 4);
            Marshal.FreeHGlobal(buff);

            return arr;
        }

        /// <summary>
        /// Copies the bytes into unmanaged memory, lays type T over them with PtrToStructure, and
        /// frees the buffer before returning. It returns default(T) when the marshaled size of T
        /// differs from the byte count, so a reply of the wrong length never yields a partly filled
        /// record.
        /// </summary>
        private T BytesToObject<T>(byte[] data)
        {
            IntPtr buff = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, buff, data.Length);
            T obj = (T)Marshal.PtrToStructure(buff, typeof(T));
            Marshal.FreeHGlobal(buff);

            if (Marshal.SizeOf(obj) != data.Length)
            {
                return default(T);
            }

            return obj;
        }

        /// <summary>
        /// Looks up a public instance property by name through reflection. It throws
        /// ArgumentNullException for a null object or a null or empty name, and ArgumentException
        /// when the type has no such property.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");
            Type objType = obj.GetType();
            var prop = objType.GetProperty(propertyName);
            if (prop == null) throw new ArgumentException("Property '" + propertyName + "' not found on type '" + objType.FullName + "'");
            return prop.GetValue(obj);
        }
    }

    #region Structure for communication
    /// <summary>
    /// Holds the request fields in their frame order. The payload is a managed array, so the struct
    /// is serialized field by field in StructToBytes rather than by marshaling.
    /// </summary>
    public struct STRUCT_COMMAND_REQUEST
    {
        public ushort nCommandCode;
        public ushort nReserve;
        public uint nDataSize;
        public byte[] nData;
        public ushort nCheckSum;

        public STRUCT_COMMAND_REQUEST(byte[] nData)
        {
            this.nCommandCode = 0;
            this.nReserve = 0;
            this.nDataSize = 0;
            this.nData = nData;
            nCheckSum = 0;
        }
    }

    /// <summary>
    /// Holds the reply fields: an answer code, an execution code, the payload size, the payload and
    /// the checksum. The constructor zeroes everything except the payload, which it stores as
    /// given.
    /// </summary>
    public struct STRUCT_COMMAND_RESPONSE
    {
        public ushort nAnswerCode;
        public ushort nExecutionCode;
        public uint nDataSize;
        public byte[] nData;
        public ushort nCheckSum;
        public STRUCT_COMMAND_RESPONSE(byte[] nData)
        {
            this.nAnswerCode = 0;
            this.nExecutionCode = 0;
            this.nDataSize = 0;
            this.nData = nData;
            this.nCheckSum = 0;
        }
    }
    #endregion
}
