/*
 * Drives a pulsed laser over a byte-framed request/reply protocol on a socket connection, and
 * exposes it through the Aurora laser interfaces. Every command goes through Exec. Exec builds a
 * frame of 0x1B, a length byte, 0x09, the command, its arguments, 0x0D and an 8-bit sum, then
 * sends it under a lock. It then reads bytes into a shared buffer until TryParseOneFrameFromBuffer
 * yields a matching reply or one second passes. After Open connects, a background thread polls the
 * alarm list and hardware-interface status about every half second, and the status getters read
 * those cached values. Laser enable, disable and pilot switching go through caller-supplied
 * delegates, not the protocol.
 */
using Aurora;
using Aurora.Api.Devices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace TalnoTec
{
    /// <summary>
    /// Offers two paths to the device: direct commands that block in Exec, and cached flags
    /// refreshed by StatusLoop. Several interface getters read only the cache, so they lag the
    /// hardware by up to one poll cycle.
    /// </summary>
    public class TruPulse : SocketConn, ILaser, ILaserControl, ILaserDiagnostics, ILaserPulse, ILaserSafety, IExternalController
    {
        /* ===========================
         *  Property
         * =========================== */
        public Func<bool, int> LaserEnableFunc { get; set; }
        /// <summary>
        /// The delegates switch the laser and pilot outside the serial protocol. They are invoked
        /// with no null check, so they must be assigned before LaserOn, LaserOff, the pilot
        /// methods, AlarmReset or SetMode4LaserOn run. LaserOn treats a return of 0 as success.
        /// </summary>
        public Func<bool, int> LaserDisableFunc { get; set; }
        public Func<bool, int> PilotOnOffFunc { get; set; }




        public bool LaserReady { get; private set; }
        public bool IsEmissionReady { get; private set; }
        public bool HasAlarm { get; private set; }

        /// <summary>
        /// Refreshed by StatusLoop from the high 16-bit word of the hardware-interface reply.
        /// TaskActive, LaserIsOn and LaserEmissionWarning are true when bits 8, 7 and 6 are 1.
        /// </summary>
        public bool TaskActive { get; private set; }
        public bool LaserIsOn { get; private set; }                // bit7
        public bool LaserEmissionWarning { get; private set; }     // bit6


        // ----- Command 0x02(ReadStatusHwInterface : High 2 byte) -----
        public bool Laser_Deactivated { get; private set; }   // bit5
        /// <summary>
        /// Bits 5 to 0 of the high word are read inverted. This flag, Laser_Deactivated above and
        /// the four below are true when their bit is 0, so a high word of 0x003F leaves all six
        /// false.
        /// </summary>
        public bool SystemAlarm { get; private set; }   // bit4
        public bool BeamDelivery { get; private set; }   // bit3
        public bool LaserTemperature { get; private set; }   // bit2
        public bool Alarm { get; private set; }   // bit1
        public bool Monitor { get; private set; }   // bit0

        // ----- Command 0x02(ReadStatusHwInterface : Low 2 byte(value & 0x00FF))-----
        public bool LaserEmissionGate { get; private set; }   // bit12
        /// <summary>
        /// Set from the second 16-bit word of the same reply, with bits read directly. For example,
        /// a low word of 0x0305 gives LaserEnable and PilotLaserEnable true, the other flags false,
        /// and SelectedWaveForm 5.
        /// </summary>
        public bool LaserDisable { get; private set; }   // bit 11
        public bool LaserPulseCW { get; private set; }   // bit10
        public bool PilotLaserEnable { get; private set; }   // bit9
        public bool LaserEnable { get; private set; }   // bit8
        public int SelectedWaveForm { get; private set; }   // bit7~0

        // ----- Command 0x02(ReadStatusHwInterface) -> ActiveAnalog / SimmerAnalog -----
        public uint ActiveAnalog_mV { get; private set; }   // (mV)
        /// <summary>
        /// Holds the third and fourth 16-bit words of the reply unscaled, so the unit comes only
        /// from the property names.
        /// </summary>
        public uint SimmerAnalog_mV { get; private set; }   // (mV)


        /* ===========================
         *  Field: Threading / Locker
         * =========================== */
        private readonly object _execLock = new object();
        /// <summary>
        /// Accumulates received bytes across Exec calls. Bytes left over after one reply stay for
        /// the next call. Only Exec and the parser it calls touch the buffer, both under _execLock.
        /// </summary>
        private readonly List<byte> _rxBuffer = new List<byte>();
        /// <summary>
        /// Serializes UpdateAlarmCodes. The readers of AlarmReasons do not take it.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Holds one "code: reason" string per alarm code from the last successful poll. It is
        /// empty when the device reported none.
        /// </summary>
        public List<string> AlarmReasons { get; private set; } = new List<string>();

        /// <summary>
        /// Open sets this false and DisConnect sets it true. StatusLoop checks it once per pass, so
        /// a stop request is noticed only between passes.
        /// </summary>
        private bool _stop = false;

        // SystemStatus 비트 마스크
        private readonly Dictionary<string, uint> StatusMask = new Dictionary<string, uint>{
                { "LaserEmissionSlowSignal",       1u << 0 },   // bit 0
                { "LaserReady",                    1u << 3 },   // bit 3
                { "ChillerReady",                  1u << 10 },   // bit 10
                { "ErrorOccurred",                 1u << 13 },   // bit 13
                { "BeamSwitchReady",               1u << 14 },   // bit 14
                { "ShutdownState",                 1u << 28 },   // bit 28
                { "StandbyState",                  1u << 30 }    // bit 30
            };

        // HasAlarm 비트 마스크 (Fault만 True)
        private readonly Dictionary<string, uint> AlarmMask = new Dictionary<string, uint>{
                { "laserFiberInterlock",               1u << 0 },    // bit 0
                { "laserOverheating",                  1u << 1 },    // bit 1
                { "HighBackReflection",                1u << 2 },    // bit 2
                { "LaserModuleFailed",                 1u << 5 },    // bit 5
                { "ChillerError",                      1u << 23 },   // bit 23
                { "CriticalErrorLaser",                1u << 25 },   // bit 25
                { "EStopButtonPressed",                1u << 29 }    // bit 29
            };

        /// <summary>
        /// When true, Open and DisConnect return at once, without connecting, starting the status
        /// thread or closing anything.
        /// </summary>
        private bool _IsSimul;
        /// <summary>
        /// Runs StatusLoop. It is created only by Open, after Connect returns 0.
        /// </summary>
        private Thread _statusThread;

        /// <summary>
        /// Passes the id and simulation flag to SocketConn, which owns the connection used by Send,
        /// Recieve and IsConnected.
        /// </summary>
        public TruPulse(string deviceId, bool isSimul) : base(deviceId, isSimul)
        {
            _IsSimul = isSimul;
        }

        /// <summary>
        /// Returns 0 in simulation. Otherwise it returns Connect's result, and the poller starts
        /// only when that result is 0.
        /// </summary>
        public int Open(LaserConfig cfg)
        {
            if (_IsSimul) return 0;
            int nRet = Connect(cfg.SocketConfig);

            if (nRet == 0)
            {
                // Cleared before the thread starts so that polling resumes on a reopen after
                // DisConnect.
                _stop = false;
                _statusThread = new Thread(StatusLoop) { IsBackground = true };
                _statusThread.Start();
            }
            return nRet;
        }

        /// <summary>
        /// Stops the poller before closing the socket. The order keeps the loop from issuing
        /// commands on a connection that is being closed.
        /// </summary>
        public void DisConnect()
        {
            if (_IsSimul) return;

            // 1) 상태 루프 먼저 중지 & 대기
            _stop = true;
            if (_statusThread != null && _statusThread.IsAlive)
            {
                // A poll pass can block for more than 800 ms, because each command may wait a full
                // second and the pass ends with a 400 ms sleep. If the join times out, Interrupt
                // breaks the thread out of its current wait. If that wait is inside the try block,
                // the ThreadInterruptedException is logged like any other error.
                if (!_statusThread.Join(800)) _statusThread.Interrupt();
            }

            // 2) 소켓 닫기
            if (IsConnected())
                Close();
        }
        /// <summary>
        /// Each pass sends two commands: the alarm query, then the hardware-interface query 100 ms
        /// later. It then decodes the reply bits into the cached properties and sleeps 400 ms.
        /// </summary>
        private void StatusLoop()
        {
            while (!_stop)
            {
                try
                {
                    // Only the alarm codes are used here. The leading status word is discarded. If
                    // this query throws, AlarmReasons keeps its previous contents.
                    var (raw, alarmCodes) = QueryStatusLinesAndAlarms();
                    Thread.Sleep(100);
                    UpdateAlarmCodes(alarmCodes);
                    // A failure here is logged and thrown, so the flags below keep the values of
                    // the last good poll.
                    var (HighRaw, LowRaw, ActiveAnalogRaw, SimmerAnalogRaw) = QueryStatusHwInterface();


                    TaskActive = (HighRaw & (1u << 8)) != 0;
                    LaserIsOn = (HighRaw & (1u << 7)) != 0;
                    LaserEmissionWarning = (HighRaw & (1u << 6)) != 0;
                    Laser_Deactivated = (HighRaw & (1u << 5)) == 0;
                    SystemAlarm = (HighRaw & (1u << 4)) == 0;
                    BeamDelivery = (HighRaw & (1u << 3)) == 0;
                    LaserTemperature = (HighRaw & (1u << 2)) == 0;
                    Alarm = (HighRaw & (1u << 1)) == 0;
                    Monitor = (HighRaw & (1u << 0)) == 0;


                    LaserEmissionGate = (LowRaw & (1u << 12)) != 0;
                    LaserDisable = (LowRaw & (1u << 11)) != 0;
                    LaserPulseCW = (LowRaw & (1u << 10)) != 0;
                    PilotLaserEnable = (LowRaw & (1u << 9)) != 0;
                    LaserEnable = (LowRaw & (1u << 8)) != 0;
                    // The cast keeps only the low 8 bits, so SelectedWaveForm ranges from 0 to
                    // 255.
                    SelectedWaveForm = (byte)(LowRaw & 0xFF);

                    this.ActiveAnalog_mV = ActiveAnalogRaw;
                    this.SimmerAnalog_mV = SimmerAnalogRaw;
                }
                catch (Exception ex)
                {
                    // Timeouts, send failures and laser error frames from either query end up
                    // here. They go only to the debug output, and the next pass tries again.
                    Debug.WriteLine($"StatusLoop: {ex.Message}");
                }

                // DisConnect interrupts this wait when the loop is slow to stop.
                try { Thread.Sleep(400); }
                catch (ThreadInterruptedException) { }
            }
        }
        /// <summary>
        /// Turns codes into "code: reason" strings using AlarmReasonTable. Unlisted codes become
        /// "Unknown alarm code", unlike GetAlarmReasonsString, which treats unlisted codes of 100
        /// and above differently.
        /// </summary>
        private void UpdateAlarmCodes(List<ushort> alarmCodes)
        {
            lock (locker)
            {
                if (alarmCodes != null && alarmCodes.Count > 0)
                {
                    var newAlarmReasons = new List<string>();
                    foreach (var code in alarmCodes)
                    {
                        if (AlarmReasonTable.TryGetValue(code, out var reason))
                            newAlarmReasons.Add($"{code}: {reason}");
                        else
                            newAlarmReasons.Add($"{code}: Unknown alarm code");
                    }

                    // 기존 리스트와 다를 때만 갱신
                    if (!AlarmReasons.SequenceEqual(newAlarmReasons))
                    {
                        // Only a changed set replaces the list, by swapping in a new object. A
                        // caller still holding the old list keeps the old contents.
                        AlarmReasons = newAlarmReasons;
                    }
                }
                else
                {
                    // 알람이 없을 때는 비우기
                    if (AlarmReasons.Count > 0)
                    {
                        // A poll with no alarms empties the existing list in place, so a caller
                        // holding the reference also sees it empty.
                        AlarmReasons.Clear();
                    }
                }
            }
        }


        /// <summary>
        /// Formats any code list on demand and does not touch AlarmReasons. For example, [41, 120,
        /// 7] gives "41: System fault: diode driver current, 120: System fault: internal laser
        /// fault, 7: Unknown alarm code".
        /// </summary>
        public string GetAlarmReasonsString(List<ushort> alarmCodes)
        {
            if (alarmCodes == null || alarmCodes.Count == 0)
                return "No active alarms";

            var reasons = new List<string>();
            foreach (var code in alarmCodes)
            {
                if (AlarmReasonTable.TryGetValue(code, out var reason))
                {
                    reasons.Add($"{code}: {reason}");
                }
                else if (code >= 100)
                {
                    reasons.Add($"{code}: System fault: internal laser fault");
                }
                else
                {
                    reasons.Add($"{code}: Unknown alarm code");
                }
            }
            return string.Join(", ", reasons);
        }

        // 알람 코드 테이블
        private static readonly Dictionary<ushort, string> AlarmReasonTable = new Dictionary<ushort, string>
        {
            { 40, "System fault: diode driver current" },
            { 41, "System fault: diode driver current" },
            { 42, "System fault: diode driver current" },
            { 43, "System fault: diode driver current" },
            { 44, "System fault: diode driver current" },
            { 45, "System fault: diode driver current" },
            { 46, "System fault: diode driver current" },
            { 47, "System fault: diode driver current" },
            { 48, "System fault: diode driver current" },
            { 49, "System fault: diode driver current" },

            { 50, "System fault: seed laser" },
            { 51, "System fault: seed laser" },
            { 52, "System fault: seed laser" },
            { 53, "System fault: seed laser" },

            { 65, "Beam delivery temperature sensor fault" },
            { 66, "Beam delivery temperature alarm" },

            { 80, "Base plate temperature alarm" },
            { 82, "Base plate temperature sensor fault" },

            { 93, "Power supply alarm" },

            { 95, "Fan alarm" },

            { 99, "Emergency stop alarm" }
        };



        /* ====================================================================
         *  High-Level Commands (Laser*)
         * ==================================================================== */

        // 0x45 SetInterfaceMode
        public bool SetInterfaceMode(byte mode)
        {
            // ExecAck returns true only for a protocol-OK reply whose first data byte is 0 or that
            // has no data. Timeouts and error frames throw instead of returning false.
            return ExecAck(eFunctionCommand.SetInterfaceMode, new byte[] { mode });
        }

        // 0x46 GetInterfaceMode
        public byte GetInterfaceMode()
        {
            // Returns the first data byte, or 0 if the reply carries no data.
            var r = Exec(eFunctionCommand.GetInterfaceMode);
            return r.DataByte(0);
        }

        // 0x2E SetControlSignal
        public bool SetControlSignal(bool laserEnable, bool pilotEnable, bool cwPulse)
        {
            // Packs the three switches into bits 0 to 2 of a 16-bit word sent big-endian. For
            // example, laserEnable with cwPulse gives 0x0005, sent as 00 05.
            ushort ctrl = 0;
            if (laserEnable) ctrl |= 0x0001; // bit0
            if (pilotEnable) ctrl |= 0x0002; // bit1
            if (cwPulse) ctrl |= 0x0004; // bit2

            byte[] payload = U16BE(ctrl);
            return ExecAck(eFunctionCommand.SetControlSignal, payload);
        }

        // 0x26 GetControlSignal
        public (bool laserEnable, bool pilotEnable, bool cwPulse) GetControlSignal()
        {
            // Decodes bits 0 to 2 of the first data byte. Any exception is logged and reported as
            // all three switches off, so the result cannot tell "off" from "query failed".
            try
            {
                var r = Exec(eFunctionCommand.GetControlSignal);
                byte d = r.DataByte(0);
                bool laserEnable = (d & 0x01) != 0;
                bool pilotEnable = (d & 0x02) != 0;
                bool cwPulse = (d & 0x04) != 0;

                return (laserEnable, pilotEnable, cwPulse);
            }
            catch (Exception ex)

            {
                Log.E("GetControlSignal + " + ex.Message, "GetControlSignal");
                return (false, false, false);
            }


        }

        // 0x39 SetAnalogueSetPoint
        public bool SetAnalogueSetPoint(ushort channel, ushort value)
        {
            // Builds four bytes: the channel, then the value, each big-endian. Channel 1 with
            // value 100 sends 00 01 00 64.
            byte[] payload = new byte[4];
            Array.Copy(U16BE(channel), 0, payload, 0, 2);
            Array.Copy(U16BE(value), 0, payload, 2, 2);
            return ExecAck(eFunctionCommand.SetAnalogueSetPoint, payload);
        }

        // 0x3E GetAnalogueSignal
        public (ushort channel, ushort value) GetAnalogueSignal(ushort channel)
        {
            try
            {
                // The value is read from data bytes 2 and 3. The channel returned is the one
                // requested, not one read from the reply. On any exception the result is (0, 0).
                var r = Exec(eFunctionCommand.GetAnalogueSignal, U16BE(channel));
                ushort value = r.DataU16BE(2);
                return (channel, value);
            }
            catch (Exception ex)
            {
                Log.E("GetAnaloguSignal + " + ex.Message, "GetAnalogueSignal");
                return (0, 0);
            }
        }

        // 0x47 SetPulseWaveform
        public bool SetPulseWaveform(ushort index)
        {
            // Unlike most setters, this one swallows exceptions and returns false after logging.
            try
            {
                return ExecAck(eFunctionCommand.SetPulseWaveForm, U16BE(index));
            }

            catch (Exception ex)
            {
                Log.E("SetPulseWaveform + " + ex.Message, "SetPulseWaveform");
                return false;
            }

        }

        // 0x52 GetPulseWaveform
        public (ushort selectedWaveform, uint totalWaveforms) GetPulseWaveform()
        {
            try
            {
                var r = Exec(eFunctionCommand.GetPulseWaveForm);
                // The reply carries a 16-bit selected index at bytes 0 and 1, then a 32-bit count
                // at bytes 2 to 5. Missing bytes read as 0.
                ushort selected = r.DataU16BE(0);
                uint total = r.DataU32BE(2);

                return (selected, total);
            }
            catch (Exception ex)

            {
                Log.E("GetPulseWaveform + " + ex.Message, "GetPulseWaveform");
                return (0, 0);
            }
        }

        // 0x48 SetPulseRate
        public bool SetPulseRate(uint prf) => ExecAck(eFunctionCommand.SetPulseRate, U32BE(prf));

        // 0x53 GetPulseRate
        public uint GetPulseRate() => Exec(eFunctionCommand.GetPulseRate).DataU32BE(0);

        // 0x49 SetPulseBurstLength
        public bool SetPulseBurstLength(uint pulses) => ExecAck(eFunctionCommand.SetPulseBurstLength, U32BE(pulses));

        // 0x54 GetPulseBurstLength
        public uint GetPulseBurstLength() => Exec(eFunctionCommand.GetPulseBurstLength).DataU32BE(0);

        // 0x4A SetPumpDutyFactor
        public bool SetPumpDutyFactor(ushort permille)
        {
            // The 16-bit value is sent big-endian, with no range check here.
            return ExecAck(eFunctionCommand.SetPumpDutyFactor, U16BE(permille));
        }

        // 0x55 GetPumpDutyFactor
        public ushort GetPumpDutyFactor()
        {
            return Exec(eFunctionCommand.GetPumpDutyFactor).DataU16BE(0);
        }

        // 0x4B SetAllPulseGeneratorParameters
        public bool SetAllPulseGenParams(PulseGenParams p)
        {
            // The payload is 12 bytes in this order: waveform (2), pulse rate (4), burst length
            // (4), duty (2). GetAllPulseGenParams reads the same offsets 0, 2, 6 and 10.
            var payload = new List<byte>(12);
            payload.AddRange(U16BE(p.Waveform));
            payload.AddRange(U32BE(p.PulseRate));
            payload.AddRange(U32BE(p.BurstLength));
            payload.AddRange(U16BE(p.DutyPermille));
            return ExecAck(eFunctionCommand.SetAllPulseGeneratorParameters, payload.ToArray());
        }

        // 0x56 GetAllPulseGeneratorParameters
        public PulseGenParams GetAllPulseGenParams()
        {
            // Exceptions propagate. A short reply yields zeros for the fields whose bytes are
            // missing.
            var r = Exec(eFunctionCommand.GetAllPulseGeneratorParameters);
            return new PulseGenParams()
            {
                Waveform = r.DataU16BE(0),
                PulseRate = r.DataU32BE(2),
                BurstLength = r.DataU32BE(6),
                DutyPermille = r.DataU16BE(10)
            };
        }

        // 0x4F RestartPulseGenerator
        public bool RestartPulseGenerator() => ExecAck(eFunctionCommand.RestartPulseGenerator);


        /* ====================================================================
         *  Status / Temperature /  Current / Voltage
         * ==================================================================== */
        // 0x01 QueryStatusLinesAndAlarms
        public (ushort status, List<ushort> alarmCodes) QueryStatusLinesAndAlarms()
        {
            // The first 16-bit word is the status, and each following 16-bit word is one alarm
            // code. Data 00 10 00 29 00 5F gives status 0x0010 and alarms [41, 95]. An odd
            // trailing byte adds a code of 0, because DataU16BE returns 0 when two bytes are not
            // available.
            var r = Exec(eFunctionCommand.QueryStatusLinesAndAlarms);
            ushort status = r.DataU16BE(0);
            List<ushort> alarms = new List<ushort>();
            for (int i = 2; i < r.DataLength; i += 2)
                alarms.Add(r.DataU16BE(i));
            return (status, alarms);
        }

        // 0x20 GetLaserTemperatures
        public Dictionary<string, double> GetLaserTemperatures()
        {
            // Each reading is a 16-bit count of tenths, so a raw value of 253 becomes 25.3.
            var r = Exec(eFunctionCommand.QueryLaserTemperatures);
            return new Dictionary<string, double>
            {
                ["Module1"] = r.DataU16BE(0) / 10d,
                ["Module2"] = r.DataU16BE(2) / 10d,
                ["Combiner"] = r.DataU16BE(4) / 10d,
                ["Controller"] = r.DataU16BE(6) / 10d
            };
        }

        // 0x21 GetLaserCurrents
        public Dictionary<string, double> GetLaserCurrents()
        {
            // Uses the same tenths scaling as the temperatures: a raw value of 1500 becomes 150.0.
            var r = Exec(eFunctionCommand.QueryLaserCurrents);
            return new Dictionary<string, double>
            {
                ["Pump1"] = r.DataU16BE(0) / 10d,
                ["Pump2"] = r.DataU16BE(2) / 10d,
                ["SeedLaser"] = r.DataU16BE(4) / 10d
            };
        }

        // 0x42 GetLaserVoltages
        public Dictionary<string, double> GetLaserVoltages()
        {
            // Keys are V1, V2 and so on, one per 16-bit word in the reply, each scaled by 0.1.
            var r = Exec(eFunctionCommand.QueryLaserVoltages);
            return ParsePairsAsDictionary(r, 0.1d, "V");
        }

        // 0x02 ReadStatusHwInterface
        public (uint HighRaw, uint LowRaw, uint ActiveAnalogRaw, uint SimmerAnalogRaw) QueryStatusHwInterface()
        {

            try
            {
                // The reply holds four 16-bit words: the high flags, the low flags, the active
                // analog value and the simmer analog value. Errors are logged and rethrown, so
                // StatusLoop skips decoding for that pass.
                var r = Exec(eFunctionCommand.QueryHardwareInterface);
                uint HighRaw = r.DataU16BE(0);
                uint LowRaw = r.DataU16BE(2);
                uint ActiveAnalogRaw = r.DataU16BE(4);
                uint SimmerAnalogRaw = r.DataU16BE(6);
                return (HighRaw, LowRaw, ActiveAnalogRaw, SimmerAnalogRaw);
            }
            catch (Exception ex)
            {
                Log.E("QueryStatusLinesAndAlarms : " + ex.Message, "QueryStatusHwInterface");
                throw;
            }

        }

        // 0x27 QueryExternalPulseTriggerRepetitionRate
        public uint GetExternalTriggerRateHz() =>
            Exec(eFunctionCommand.QueryExternalPulseTriggerRepetitionRate).DataU32BE(0);

        /* ====================================================================
         *  Extended Measurements / Diagnostics
         * ==================================================================== */

        // 0xB0 QueryExtendedLaserCurrents
        public Dictionary<string, double> GetExtendedLaserCurrents()
        {
            // Keys are Iext1, Iext2 and so on, one per 16-bit word in the reply, scaled by 0.1.
            var r = Exec(eFunctionCommand.QueryExtendedLaserCurrents);
            return ParsePairsAsDictionary(r, 0.1d, "Iext");
        }

        // 0xB1 SetLaserIntoDiagnosisState
        public bool SetLaserIntoDiagnosisState() => ExecAck(eFunctionCommand.SetLaserIntoDiagnosisState);

        // 0xB2 ResetLaserFromDiagnosis
        public bool ResetLaserFromDiagnosis() => ExecAck(eFunctionCommand.ResetLaserFromDiagnosis);

        /* ====================================================================
         *  Laser Information
         * ==================================================================== */

        public string GetSerialNumber() => ExecAscii(eFunctionCommand.GetLaserSerialNumber);
        /// <summary>
        /// Each of these returns the reply text decoded by ExecAscii. A reply with no data gives an
        /// empty string.
        /// </summary>
        public string GetPartNumber() => ExecAscii(eFunctionCommand.GetLaserPartNumber);
        public string GetFirmwareDetails() => ExecAscii(eFunctionCommand.GetLaserFirmwareDetails);
        public string GetLaserDescription() => ExecAscii(eFunctionCommand.GetLaserDescription);


        /* ====================================================================
         *  System
         * ==================================================================== */
        public bool ResetCriticalError() => ExecAck(eFunctionCommand.ResetCriticalError);
        /// <summary>
        /// Argument-less commands whose result is ExecAck's check of the reply's first data byte.
        /// </summary>
        public bool ShutdownLaser() => ExecAck(eFunctionCommand.ShutdownLaser);
        public bool RestoreDefaultSettings() => ExecAck(eFunctionCommand.RestoreDefaultSettings);
        public bool SaveCurrentSettings() => ExecAck(eFunctionCommand.SaveCurrentSettings);

        /* ====================================================================
         *  Low-Level Protocol: Exec / Parse / Frame build
         * ==================================================================== */
        private string ExecAscii(eFunctionCommand cmd)
        {
            // Reads data up to the first zero byte, or all of it if there is none, then removes CR
            // and LF anywhere and trims. Data "AB\r\n" followed by a 0 byte and more bytes yields
            // "AB".
            var r = Exec(cmd);
            if (r.Data == null || r.Data.Length == 0) return string.Empty;

            // NULL-terminated ASCII로 가정: 앞에서부터 첫 0x00까지
            int end = Array.FindIndex(r.Data, b => b == 0);
            if (end < 0) end = r.Data.Length;

            string s = System.Text.Encoding.ASCII.GetString(r.Data, 0, end);

            // 혹시 몰라 개행/CR 및 좌우 공백 제거(펌웨어 문자열 덕지덕지 방지)
            s = s.Replace("\r", "").Replace("\n", "").Trim();

            return s;
        }

        /// <summary>
        /// Used by every setter. A reply with a nonzero first data byte gives false, while errors
        /// during the exchange throw.
        /// </summary>
        private bool ExecAck(eFunctionCommand cmd, byte[] args = null)
        {
            return Exec(cmd, args).ResponseOk;
        }

        /// <summary>
        /// 공통 송수신 함수.
        /// - 송신 프레임 인코딩
        /// - _rxBuffer에 누적 수신
        /// - Timeout(1s) 내에 프레임 받으면 파싱 후 반환
        /// </summary>
        private Recv Exec(eFunctionCommand cmd, byte[] args = null)
        {
            // The lock lets StatusLoop and caller threads share the link, one request/reply at a
            // time. A command from the UI can wait behind a poll that is itself waiting up to a
            // second.
            lock (_execLock)
            {
                // --- 송신 프레임 구성 ---
                int tdLen = 2 + (args?.Length ?? 0);   // Data = Command + args
                // N counts the 0x09 byte, the command and its arguments. A command with no
                // arguments has N = 2 and a 6-byte frame. SetPulseRate, with 4 argument bytes, has
                // N = 6 and a 10-byte frame.
                int totalLen = 6 + (args?.Length ?? 0);   // Start(1) + N(1) + CheckStart(1) + Command(1) + args(L) + Stop(1) + Csum(1)

                byte[] frame = new byte[totalLen];
                int idx = 0;
                frame[idx++] = 0x1B;                             // Start
                frame[idx++] = (byte)tdLen;                      // N
                frame[idx++] = 0x09;                             // CheckStart
                frame[idx++] = (byte)cmd;                     // TheData[0] = command
                if (args != null && args.Length > 0)
                {
                    Buffer.BlockCopy(args, 0, frame, idx, args.Length);
                    idx += args.Length;
                }
                frame[idx++] = 0x0D;                             // Stop
                // Sums bytes from the start byte through the stop byte, keeping the low 8 bits.
                // For command byte 0x01 with no arguments: 0x1B + 0x02 + 0x09 + 0x01 + 0x0D =
                // 0x34, giving the frame 1B 02 09 01 0D 34.
                frame[idx++] = Checksum(frame, idx - 1);         // Checksum = [0]~[6+L-2]
                var result = Send(frame);
                // A failed send throws before anything is read, leaving _rxBuffer unchanged.
                if (result != 0)
                    throw new InvalidOperationException("Send failed");

                // --- 수신: _rxBuffer에서 1프레임 파싱 ---
                int start = Environment.TickCount;
                while (true)
                {
                    // 1) 버퍼에 있는 기존 바이트 안에 유효 프레임이 있는지 확인
                    if (TryParseOneFrameFromBuffer(out Recv parsed))
                    {
                        // The error frame has already been removed from the buffer, so the next
                        // call does not see it again.
                        if (!parsed.ProtocolOk)
                        {
                            // Laser-level 에러(0x00 + 0x3X) 는 Recv.Parse에서는 잡지 않고,
                            // 여기서 컨텍스트와 함께 예외로 감싸서 던진다.
                            string msg = DecodeResponseError(
                                parsed.ResponseValue,   // 2번째 바이트(센서 응답 코드)
                                parsed.Command,         // 4번째 바이트(0x00)
                                parsed.DataByte(0)      // DataX1
                            );

                            Debug.WriteLine(
                                $"[Laser Error] {cmd} => {msg}");

                            throw new InvalidOperationException(msg);
                        }

                        // A reply echoing command 0x00 is also accepted, so an OK reply with a
                        // zero command byte counts as the answer to whatever was sent.
                        if (parsed.Command == (byte)cmd || parsed.Command == 0x00)
                        {
                            return parsed;        // 이 명령에 대한 응답
                        }

                        // 명령이 다른(이전 명령) 프레임이면, 한 번 무시하고 계속 기다림
                        Debug.WriteLine(
                            $"[Warn] Unexpected frame for {cmd}, got CMD=0x{parsed.Command:X2}, ignore.");
                    }
                    else
                    {
                        // 2) 타임아웃 체크
                        int now = Environment.TickCount;
                        // Int subtraction in unchecked arithmetic keeps elapsed correct even when
                        // Environment.TickCount wraps around.
                        int elapsed = now - start;
                        if (elapsed >= 1000)
                        {
                            throw new TimeoutException(
                                $"Timeout waiting for response of CMD=0x{(byte)cmd:X2}");
                        }

                        // 3) 좀 더 많은 바이트를 소켓에서 읽어서 버퍼에 추가
                        //    일시적 수신 실패는 그냥 루프 계속 돌리고,
                        //    실제 타임아웃은 위에서 1초 기준으로 처리
                        if (Recieve(out byte[] chunk, 100) == 0 &&
                            chunk != null && chunk.Length > 0)
                        {
                            _rxBuffer.AddRange(chunk);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true with one validated frame removed from the buffer. It returns false when
        /// more bytes are needed, having dropped any leading bytes that cannot start a frame.
        /// </summary>
        private bool TryParseOneFrameFromBuffer(out Recv parsed)
        {
            parsed = default;

            while (true)
            {
                // 최소 Start+N 2바이트도 없으면 → 프레임 완성 불가
                if (_rxBuffer.Count < 2)
                    return false;

                // 1) 버퍼에서 첫 Start(0x1B) 위치 찾기
                int startIdx = _rxBuffer.FindIndex(b => b == 0x1B);
                // With no 0x1B anywhere, no byte in the buffer can begin a frame, so all of them
                // are discarded.
                if (startIdx < 0)
                {
                    // Start가 하나도 없으면 → 전부 쓰레기, 다 버리고 Data 대기
                    _rxBuffer.Clear();
                    return false;
                }

                // Start 앞의 쓰레기 제거
                if (startIdx > 0)
                    _rxBuffer.RemoveRange(0, startIdx);

                // Start 다시 확인 (방어)
                if (_rxBuffer.Count < 2)
                    return false;

                // A reply's length byte counts CmdStart, ResponseValue and Command plus the data.
                // The whole frame is therefore n + 4 bytes: for n = 5, 9 bytes carrying 2 data
                // bytes.
                byte n = _rxBuffer[1];
                // 전체 프레임 길이 = Start(1) + N(1) + N바이트(n) + Stop(1) + Csum(1)
                int totalLen = n + 4;

                // N이 말도 안 되게 작으면(=에이치 프레임 아님) 1바이트만 버리고 다시 스캔
                if (totalLen < 7 /*앱Header+Data+Start+Stop+Csum 최소*/)
                {
                    // An n below 3 cannot hold the three header bytes. Only the 0x1B is dropped,
                    // so that the next 0x1B in the buffer is tried as a start.
                    _rxBuffer.RemoveAt(0);
                    continue;
                }

                // 아직 이 프레임 전체가 안 들어왔으면 → 더 기다리기
                if (_rxBuffer.Count < totalLen)
                    return false;

                // 2) 프레임 추출
                byte[] raw = _rxBuffer.GetRange(0, totalLen).ToArray();
                // The frame's bytes are removed before parsing. If the frame then fails
                // validation, all n + 4 bytes are discarded and not rescanned for another start
                // byte.
                _rxBuffer.RemoveRange(0, totalLen);

                // 3) 프레임 파싱 & 체크섬 검증 (여기서 쓰레기 판단)
                try
                {
                    // Parse rechecks the start byte, length, stop byte and checksum, and throws on
                    // any mismatch.
                    parsed = Recv.Parse(raw);
                    return true;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("[Warn] Drop invalid frame: " + ex.Message);
                    // 이번 raw 프레임은 쓰레기 → 폐기하고,
                    // _rxBuffer에 남은 데이터에서 다음 Start를 다시 찾기
                    continue;
                }
            }
        }
        /* ====================================================================
         *  Low-Level Utils
         * ==================================================================== */

        private static byte Checksum(byte[] data, int lengthInclusive)
        {
            // 2’s complement: S += sum(data[0..lengthInclusive]); return (byte)(S & 0xFF)
            uint s = 0;
            // A plain 8-bit sum over indices 0 to lengthInclusive, both ends included. Callers
            // pass the index of the stop byte.
            for (int i = 0; i <= lengthInclusive; i++) s += data[i];
            return (byte)(s & 0xFF);
        }

        /// <summary>
        /// For example, 0x1234 becomes 12 34.
        /// </summary>
        private static byte[] U16BE(ushort v) => new byte[] { (byte)(v >> 8), (byte)(v & 0xFF) };
        /// <summary>
        /// For example, 1000 becomes 00 00 03 E8.
        /// </summary>
        private static byte[] U32BE(uint v) => new byte[] { (byte)(v >> 24), (byte)((v >> 16) & 0xFF), (byte)((v >> 8) & 0xFF), (byte)(v & 0xFF) };

        private Dictionary<string, double> ParsePairsAsDictionary(Recv r, double scale, string prefix)
        {
            var d = new Dictionary<string, double>();
            // An odd trailing data byte is ignored. Data 00 7B 00 C8 with scale 0.1 and prefix "V"
            // gives V1 = 12.3 and V2 = 20.0.
            int pairs = r.DataLength / 2;
            for (int i = 0; i < pairs; i++)
            {
                ushort v = r.DataU16BE(i * 2);
                d[$"{prefix}{i + 1}"] = v * scale;
            }
            return d;
        }

        /// <summary>
        /// Releases the disable line, waits 100 ms, raises the enable line and waits again. It
        /// returns 0 only when the two delegate results add up to 0, and -4000000 otherwise.
        /// </summary>
        public int LaserOn()
        {
            int nRtn = LaserDisableFunc(false);
            Thread.Sleep(100);
            nRtn += LaserEnableFunc(true);
            Thread.Sleep(100);
            return (nRtn == 0) ? 0 : -4000000;

        }

        /// <summary>
        /// These only call the delegates and return their result unchanged.
        /// </summary>
        public int LaserOff() { return LaserEnableFunc(false); }
        public int PilotLaserOn() { return PilotOnOffFunc(true); }
        public int PilotLaserOff() { return PilotOnOffFunc(false); }

        /// <summary>
        /// Each call sends the full control word, so turning CW/pulse on or off also clears the
        /// laser-enable and pilot bits. Exceptions from the exchange propagate.
        /// </summary>
        public int CwPulseOn() { return SetControlSignal(false, false, true) ? 0 : -2000; }
        public int CwPulseOff() { return SetControlSignal(false, false, false) ? 0 : -2000; }
        public bool GetInitCommunication() => true;
        /// <summary>
        /// Reads the cached LaserIsOn flag from the last poll, not the device.
        /// </summary>
        public bool GetEmissionStatus() { return LaserIsOn; }


        /// <summary>
        /// Returns the cached low-word LaserEnable bit, not the LaserReady property.
        /// </summary>
        public bool GetLaserReady()
        {
            return LaserEnable;
        }

        /// <summary>
        /// Returns false without a connection. With alarms present, it toggles the enable delegate
        /// several times and sends ResetCriticalError, leaving enable off. Delegate results and the
        /// reset's reply are ignored, so true means only that nothing threw. AlarmReasons updates
        /// on the next poll.
        /// </summary>
        public bool AlarmReset()
        {
            try
            {
                if (!IsConnected())
                    return false;
                if (AlarmReasons.Count > 0)
                {
                    LaserDisableFunc(false);
                    LaserEnableFunc(false);
                    Thread.Sleep(300);
                    LaserEnableFunc(true);
                    Thread.Sleep(200);
                    LaserEnableFunc(false);
                    Thread.Sleep(200);
                    LaserEnableFunc(true);
                    ResetCriticalError();
                    Thread.Sleep(200);
                    LaserEnableFunc(false);
                }

                return true;

            }
            catch (Exception ex)
            {
                Log.E("Laser Reset Fail : " + ex.Message, "AlarmReset");
                return false;
            }
        }
        /// <summary>
        /// Reflects AlarmReasons as of the last successful poll.
        /// </summary>
        public bool GetLaserError() { return AlarmReasons.Count > 0; }
        public bool GetWariningStatus() { return LaserEmissionWarning; }
        public bool GetPilotLaserStatus()
        {
            return PilotLaserEnable;
        }

        /// <summary>
        /// Queries the device on every call. Only mode 0x01 reports "Remote", so the mode 0x04 set
        /// by SetMode4LaserOn reads as "Local".
        /// </summary>
        public string GetControlMode() => GetInterfaceMode() == 0x01 ? "Remote" : "Local";

        public string GetPowerCenter() => "";
        public string GetPowerRing() => "";

        public bool GetStartLaserSetBitStatus() => false;
        /// <summary>
        /// Goes to the device through GetControlSignal. A failed query reads as false.
        /// </summary>
        public bool GetLaserStartSetBitStatus()
        {
            return GetControlSignal().laserEnable;
        }
        public bool GetPilotLaserSetBitStatus()
        {

            return PilotLaserEnable;
        }

        public bool GetLaserResetSetBitStatus() => false;
        /// <summary>
        /// Queries the device. Exceptions from the exchange propagate to the caller.
        /// </summary>
        public bool GetControlModeSetStatus() => GetInterfaceMode() == 0x01;
        public bool GetConnected() => IsConnected();

        /// <summary>
        /// SetData and GetData accept any target and do nothing.
        /// </summary>
        public int SetData(int nTarget, int value) => 0;
        public string GetData(int nTarget) => string.Empty;
        /// <summary>
        /// Returns the raw 32-bit value from the reply with no scaling.
        /// </summary>
        public double GetOperatingHours() => Exec(eFunctionCommand.QueryOperatingHours).DataU32BE(0);


        /// <summary>
        /// Exec calls this only for frames that fail ProtocolOk. A response value of 0 there means
        /// the 0x09 marker was wrong, and the reason is then taken from the first data byte.
        /// </summary>
        private string DecodeResponseError(byte responseCode, byte laserCmd, byte dataX1)
        {
            // responseCode == 0x00 → Laser-level error frame
            if (responseCode == 0x00)
            {
                switch (dataX1)
                {
                    case 0x00: return "Command not recognized (unknown or unsupported)";
                    case 0x02: return "Too few data bytes (missing parameters)";
                    case 0x03: return "Too many data bytes (payload too long)";
                    default: return $"Protocol error code {dataX1}";
                }
            }

            // responseCode != 0x00 → system-level/ISO 프로토콜 에러
            switch (responseCode)
            {
                case 0x09: return "OK";
                case 0x00: return "Protocol error: missing start byte (0x09)";
                case 0x02: return "Unknown command";
                case 0x03: return "Invalid stop byte (expected 0x0D)";
                case 0x04: return "Checksum error";
                case 0x05: return "Payload too long";
                case 0x06: return "Timeout: incomplete command received";
                default: return $"Unknown protocol error R={responseCode}";
            }
        }

        /// <summary>
        /// The order is: switch to interface mode 0x04 if needed, select waveform 0, write the
        /// simmer setpoint to channel 1 and the active setpoint to channel 0, set the laser-enable
        /// control bit, then run LaserOn. Setter results are ignored. Exceptions from every step
        /// except SetPulseWaveform propagate, stopping the sequence where they occur.
        /// </summary>
        public void SetMode4LaserOn(ushort simmer_mA = 100, ushort analog_mA = 2500)
        {

            // Set External Controle
            if (GetInterfaceMode() != 0x04)
                SetInterfaceMode(0x04);

            // Waveform
            SetPulseWaveform(0);

            SetAnalogueSetPoint(1, simmer_mA);
            SetAnalogueSetPoint(0, analog_mA);

            //Laser On
            SetControlSignal(true, false, false);

            LaserOn();
        }

        #region Internal Protocol
        /// <summary>
        /// One received frame as split by Parse. Data holds the bytes between Command and the stop
        /// byte.
        /// </summary>
        private struct Recv
        {
            public byte Start;       // 0x1B
            public byte N;           // =(AppHeader 3 + TheData L)
            public byte CmdStart;    // 0x09
            public byte ResponseValue; // 0=OK, else error code
            public byte Command;     // Echo of written command (for error frames often 0x00)
            public byte[] Data;      // TheData (after Command). For error frame: [0]=DataX1, [1]=AsciiErr
            public byte Stop;        // 0x0D
            public byte Csum;        // Checksum

            /// <summary>
            /// True when the marker byte is 0x09 and the response value is 0. Anything else makes
            /// Exec throw.
            /// </summary>
            public bool ProtocolOk => CmdStart == 0x09 && ResponseValue == 0x00;

            /// <summary>
            /// An OK reply with no data counts as acknowledged, as does one whose first data byte
            /// is 0.
            /// </summary>
            public bool ResponseOk => ProtocolOk && (DataLength == 0 || DataByte(0) == 0x00);

            public int DataLength => Data?.Length ?? 0;
            /// <summary>
            /// Indexes past the end read as 0 instead of throwing, so short replies decode to
            /// zeros.
            /// </summary>
            public byte DataByte(int idx) => (Data != null && idx < Data.Length) ? Data[idx] : (byte)0;
            public ushort DataU16BE(int idx)
            {
                // Returns 0 when fewer than two bytes remain from idx, for example idx 2 on 3 data
                // bytes.
                if (Data == null || Data.Length < idx + 2) return 0;
                return (ushort)((Data[idx] << 8) | Data[idx + 1]);
            }
            public uint DataU32BE(int idx)
            {
                if (Data == null || Data.Length < idx + 4) return 0;
                return ((uint)Data[idx] << 24) | ((uint)Data[idx + 1] << 16) | ((uint)Data[idx + 2] << 8) | Data[idx + 3];
            }

            /// <summary>
            /// Layout: start 0x1B, N, marker, response value, command, N - 3 data bytes, stop 0x0D,
            /// checksum. A 7-byte frame with N = 3 is the shortest and carries no data.
            /// </summary>
            public static Recv Parse(byte[] raw)
            {
                if (raw == null) throw new ArgumentNullException(nameof(raw));
                if (raw.Length < 7) throw new ArgumentException("Short RX");
                int i = 0; Recv f = new Recv();
                f.Start = raw[i++];
                if (f.Start != 0x1B) throw new ArgumentException("Invalid start byte");
                f.N = raw[i++];
                f.CmdStart = raw[i++];
                f.ResponseValue = raw[i++];
                f.Command = raw[i++];
                int tdLen = f.N - 3;
                if (tdLen < 0) throw new ArgumentException("Invalid length field");
                int expectTotal = 2 + f.N + 2;
                // The frame must be exactly N + 4 bytes, so TryParseOneFrameFromBuffer's n + 4
                // slice always satisfies this length check.
                if (raw.Length != expectTotal) throw new ArgumentException($"Frame length mismatch. Expected {expectTotal}, got {raw.Length}");
                f.Data = new byte[tdLen];
                if (tdLen > 0)
                {
                    Buffer.BlockCopy(raw, i, f.Data, 0, tdLen);
                    i += tdLen;
                }
                f.Stop = raw[i++];
                if (f.Stop != 0x0D) throw new ArgumentException("Invalid stop byte");
                f.Csum = raw[i++];
                // Sums bytes 0 through the stop byte, the same span Exec sums when sending, and
                // compares the result with the final byte.
                byte sum = Checksum(raw, expectTotal - 2); // [0] ~ [expectTotal-3]
                if (sum != f.Csum) throw new ArgumentException("Checksum mismatch");
                return f;
            }
        }
        #endregion
    }
}
