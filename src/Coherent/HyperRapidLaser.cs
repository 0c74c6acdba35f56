/*
 * Drives a laser over a serial line with a text protocol where each command ends in "\r\n". A
 * query is the command prefixed with '?', and the reply is cleaned into a string or parsed as an
 * invariant-culture number. Any failure comes back as -100, an empty string or null.
 * UpdateMonitoringValue polls a fixed set of readings into private fields, which the simple
 * getters return without talking to the device. CheckAlarm refreshes the stored laser state that
 * GetAlarms reports. In simulation mode many methods skip the port and read or write local fields
 * instead.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using AuroraIO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.Linq;

using System.Diagnostics;
using System.IO.Ports;
using Aurora;
using System.Text;


namespace TalnoTec.Coherent
{
    #region generated code by GenerateDriverCode.exe

    public class HyperRapidLaser : SerialPortDevice
    {
        /// <summary>
        /// Identifier passed in at construction; it is only stored and returned by GetLaserNo.
        /// </summary>
        private int _LaserNo;
        private const int MAX_DIODE_NUMBER = 3;

        /// <summary>
        /// GetData accepts only reads of 1 to 49 bytes, which leaves room for the zero byte it
        /// writes after the data.
        /// </summary>
        private const int MAX_RECV_BUFF_SIZE = 50;


        /// <summary>
        /// Connection settings handed to Activate; DoActivate casts the IDeviceConfig back to this
        /// type, so another config type would lead to a null dereference there.
        /// </summary>
        public class Config : IDeviceConfig
        {
            public IConnConfig ConnConfig { get; set; }

            public Config()
            {
                // Defaults are 19200 baud, 8 data bits, no parity, one stop bit, port 1 and a CRLF
                // line ending.
                ConnConfig = new SerialConnConfig()
                {
                    BaudRate = 19200,
                    DataBits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.None,
                    PortNum = 1,
                    NewLine = "\r\n"
                };
            }

            /// <summary>
            /// Builds a new instance on every call, so callers can change it without touching other
            /// configs.
            /// </summary>
            public static Config GetDefaultConfig()
            {
                return new Config();
            }
        }

        #region constructor
        /// <summary>
        /// Starts with the failure counter at zero and the stored laser state at READY. GetAlarms
        /// therefore reports the power-off alarm until CheckAlarm has seen the ON state.
        /// </summary>
        public HyperRapidLaser(string deviceId, int laserNo, bool isSimulation)
            : base(deviceId, isSimulation)
        {
            _FailCount = 0;
            _LaserState = (int)_tagLaserState.LASER_STATE_READY;
            _LaserNo = laserNo;

        }
        #endregion

        #region IDevice.Activate & Deactivate

        /// <summary>
        /// Returns 0 at once when the port is already open, so Init does not run again in that
        /// case. Otherwise it opens the port from the config and, if that succeeds, reads the
        /// current AOM percentage through Init.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            // In simulation an already open port also forces the stored state to ON, which clears
            // the alarm in GetAlarms.
            if (IsPortOpen())
            {
                if (IsSimul == true)
                {
                    _LaserState = (int)_tagLaserState.LASER_STATE_ON;
                }
                return 0;
            }

            int res = Open((config as Config).ConnConfig as SerialConnConfig);
            if (res == 0)
                return Init();

            return res;
        }

        /// <summary>
        /// Caches the device's AOM percentage in LaserPower; a failed query leaves -100 there.
        /// </summary>
        int Init()
        {
            LaserPower = GetOutputAomPercentage();
            return 0;
        }



        /// <summary>
        /// Clears the cached power flag before closing, so IsLaserOn reports false after
        /// deactivation.
        /// </summary>
        protected override int DoDeactivate()
        {
            IsLaserPowerOn = false;

            return Close();
        }
        #endregion

        #region public Function
        /// <summary>
        /// Refreshes every cached monitoring field in turn, with one query per value. It returns
        /// false without touching the fields when the device is not activated. A failed query
        /// stores -100 in the matching field.
        /// </summary>
        public bool UpdateMonitoringValue()
        {
            if (!IsActivated) return false;
            ///General
            //Laser Power On
            if (GetLaserState() == (int)_tagLaserState.LASER_STATE_ON)
            {
                IsLaserPowerOn = true;
            }
            else
            {
                IsLaserPowerOn = false;
            }


            // In simulation GetLaserState always reports ON, so the power flag is true and the key
            // switch is forced on. The other fields keep their old values.
            if (IsSimul)
            {
                IsKeySwitch = true;
                return true;
            }

            // Key Switch
            IsKeySwitch = (GetMonitorData("K") == 1.0) ? true : false;
            AttenuatorTransmission = GetMonitorData(CMD_TATT);
            HeadOperatingHours = GetMonitorData(CMD_HEAD_OPERATINGHOURS);
            ModuleOperatingHours = GetMonitorData(CMD_MODULE_OPERATINGHOURS);
            SeederOperatingHours = GetMonitorData(CMD_SEEDER_OPERATINGHOURS);
            SeederDiode = GetMonitorData(CMD_SEEDER_DIODE);
            for (int i = 0; i < MAX_DIODE_NUMBER; i++)
            {
                // Builds the commands "D1H", "D2H" and "D3H", so array index 0 holds diode 1.
                DiodeOperatingHours[i] = GetMonitorData(string.Format("{0}{1}{2}", CMD_DIODE_OPERATINGHOURS, (i + 1), 'H'));
            }

            return true;
        }

        /// <summary>
        /// Sends one query and returns the cleaned reply text, or an empty string when the reply is
        /// missing or empty, or in simulation.
        /// </summary>
        string GetMonitorDataString(string strCMD)
        {
            if (IsSimul) return string.Empty;

            // Every query goes out with a '?' prefix; RL, for example, becomes "?RL".
            strCMD = '?' + strCMD;
            string retVal = SendCMD(strCMD);
            // SendCMD returns null when the device is inactive, the port is closed or the command
            // is empty.
            if (retVal == null)
            {
                Log.E(strCMD + " 명령 실행에 실패했습니다.", "GetMonitorDataString");
                return string.Empty;
            }
            if (string.IsNullOrEmpty(retVal))
            {
                Log.FuncE(strCMD + "명령 실행에 대한 응답에 오류가 있습니다.", "GetMonitorDataString");
                return string.Empty;
            }
            // Removes the echoed query from the reply. For example, "?RL 45.5" becomes "45.5".
            if (retVal.Contains(strCMD))
            {
                retVal = retVal.Replace(strCMD, "");
                retVal = retVal.Trim(' ');
            }
            retVal = retVal.Trim('\t', '\n', '\r', ' ');
            return retVal;
        }
        /// <summary>
        /// Parses the cleaned reply as a floating-point number with the invariant culture. An empty
        /// or unparsable reply gives -100, so callers that test "== 1" read a failed query as
        /// false.
        /// </summary>
        double GetMonitorData(string strSend)
        {
            string strVal = GetMonitorDataString(strSend);
            if (string.IsNullOrEmpty(strVal)) return -100;

            double tmp;
            if (double.TryParse(strVal, NumberStyles.Float, CultureInfo.InvariantCulture, out tmp))
            {
                return tmp;
            }
            else
                return -100;
        }

        /// <summary>
        /// Reads raw bytes from the port and returns the text from the first '?' onward, with the
        /// prompt text and whitespace removed.
        /// </summary>
        string GetData()
        {
            // Once more than five reads in a row have failed, the next call deactivates the device
            // and returns empty.
            if (_FailCount > 5)
            {
                Deactivate();
                Log.E("Fail count is bigger than 5", "GetData");
                return string.Empty;
            }

            Byte[] pBuff = new Byte[MAX_RECV_BUFF_SIZE];
            int wReturn = Read(pBuff);
            // A read of 0 bytes, or one that fills the whole buffer, counts as a failure; any
            // accepted read resets the counter.
            if (wReturn > 0 && wReturn < MAX_RECV_BUFF_SIZE)
            {
                pBuff[wReturn] = 0;
                _FailCount = 0;
            }
            else
            {
                _FailCount++;
                return string.Empty;
            }

            string readData = System.Text.Encoding.Default.GetString(pBuff);
            // With no '?' in the data the whole buffer text is kept.
            int startIndex = readData.IndexOf("?");
            if (startIndex < 0) startIndex = 0;
            string strReturn = readData.Substring(startIndex);
            strReturn = strReturn.Replace("HyperNX>", "");
            strReturn = strReturn.Trim('\t', '\n', '\r', ' ');
            return strReturn;
        }

        string SendCMD(string strCMD, string strVal) => SendCMD(string.Format("{0}={1}", strCMD, strVal));
        /// <summary>
        /// Booleans go out as 1 or 0, so SendCMD("S", true) sends "S=1".
        /// </summary>
        string SendCMD(string strCMD, bool bVal) => SendCMD(strCMD, (bVal ? 1 : 0));
        string SendCMD(string strCMD, int iVal) => SendCMD(string.Format("{0}={1}", strCMD, iVal));
        /// <summary>
        /// Doubles use three decimals and a '.' separator; SendCMD("RL", 45.5) sends "RL=45.500".
        /// </summary>
        string SendCMD(string strCMD, double dVal) => SendCMD(string.Format(CultureInfo.InvariantCulture, "{0}={1:0.000}", strCMD, dVal));
        /// <summary>
        /// Base of all the overloads: it appends CRLF and returns the reply line from
        /// WriteAndReadLine, or null when nothing could be sent.
        /// </summary>
        string SendCMD(string strCMD)
        {
            if (!IsActivated) return null;
            if (!IsPortOpen()) return null;
            if (strCMD.Length == 0) return null;
            strCMD += "\r\n";
            return WriteAndReadLine(strCMD);
        }


        #endregion

        #region General Fucntion
        /// <summary>
        /// Count of consecutive failed reads in GetData; it is reset by any successful read.
        /// </summary>
        int _FailCount;
        /// <summary>
        /// Last state read by CheckAlarm, held as the int value of _tagLaserState, or -100 after a
        /// failed query.
        /// </summary>
        int _LaserState;

        double HeadOperatingHours;
        double ModuleOperatingHours;
        double SeederOperatingHours;
        double SeederDiode;

        bool IsKeySwitch;
        bool IsLaserPowerOn;

        bool IsShutterOpen = false;
        double LaserPower = 0;
        double AttenuatorTransmission = 0;
        /// <summary>
        /// One slot per diode, filled only by UpdateMonitoringValue.
        /// </summary>
        double[] DiodeOperatingHours = new double[MAX_DIODE_NUMBER];

        #endregion

        #region Monitorin
        /// <summary>
        /// Takes a 1-based diode number and returns the cached value, not a new query; numbers
        /// outside 1 to 3 log an error and return -100.
        /// </summary>
        public double GetDiodeOperatingHours(int iDiodeNo)
        {
            if (IsSimul) return 0;

            if (iDiodeNo < 1 || iDiodeNo > MAX_DIODE_NUMBER)
            {
                Log.FuncE("존재하지 않는 번호입니다.", "GetDiodeOperatingHours");
                return -100;
            }
            return DiodeOperatingHours[iDiodeNo - 1];
        }
        #endregion

        public bool GetSwitchOnState()
        {
            return IsKeySwitch;
        }

        /// <summary>
        /// Returns the flag cached by UpdateMonitoringValue, DoDeactivate or a simulated
        /// SetLaserOn; the device is not queried here.
        /// </summary>
        public bool IsLaserOn()
        {
            if (IsSimul) return IsLaserPowerOn;

            return IsLaserPowerOn;
        }

        /// <summary>
        /// Sends "HB=&lt;seconds&gt;" and returns the raw reply.
        /// </summary>
        public string SetHeartBeatTimeout(int iSecs)
        {
            if (IsSimul) return string.Empty;
            return SendCMD(CMD_HEARTBEAT, iSecs);
        }
        public double GetHeadOperatingHours() => HeadOperatingHours;
        public double GetModuleOperatingHours() => ModuleOperatingHours;
        public double GetSeederOperatingHours() => SeederOperatingHours;
        public double GetSeederDiode() => SeederDiode;
        public bool IsKeySwitchOn() => IsKeySwitch;
        public double GetAttenuatorTransmission() => AttenuatorTransmission;

        /// <summary>
        /// Sends "FACK=1", the same command that ResetSystemFault sends.
        /// </summary>
        public string ClearSystemFault() => SendCMD("FACK", 1);

        public double GetPM()
        {
            if (IsSimul) return 0;

            return GetMonitorData(CMD_PM);
        }

        /// <summary>
        /// Tun pON and pOFF mode -> pON period pON mode, pOFF period pOFF mode
        /// If mode is Fixed, Single Pulse Period and Pulse Count take meaning
        /// </summary>
        /// <param name="dVal"></param>
        public string SetPM(double dVal)
        {
            if (IsSimul) return string.Empty;

            return SendCMD(CMD_PM, dVal);
        }
        /// <summary>
        /// Simulation reports a fixed 5.0; otherwise the value comes from a live query.
        /// </summary>
        public double GetOutputPower()
        {
            if (IsSimul)
            {
                return 5.0;
            }

            return GetMonitorData(CMD_OUTPUTPOWER);
        }

        /// <summary>
        /// In simulation this returns the value last stored by SetOutputAomPercentage.
        /// </summary>
        public double GetOutputAomPercentage()
        {
            if (IsSimul) return LaserPower;

            return GetMonitorData(CMD_OUTPUTAOMPERCENTAGE);
        }
        public bool IsInternalShutterOpened()
        {
            if (IsSimul)
                return IsShutterOpen;

            // Only an exact reply of 1 counts as open, so a failed query reads as closed.
            return GetMonitorData(CMD_SHUTTEROPEN) == 1;
        }
        /// <summary>
        /// Returns true when any reply came back; the reply's content is not checked.
        /// </summary>
        public bool SetInternalShutterOpen(bool bOpen)
        {
            if (IsSimul)
            {
                IsShutterOpen = bOpen;
                return true;
            }
            return SendCMD(CMD_SHUTTEROPEN, bOpen) != null;
        }
        /// <summary>
        /// Sends START or STOP; success means only that SendCMD returned a non-null reply.
        /// </summary>
        public bool SetLaserOn(bool bOn)
        {
            if (IsSimul)
            {
                IsLaserPowerOn = bOn;
                return true;
            }

            return SendCMD(bOn ? CMD_LASER_ON : CMD_LASER_OFF) != null;
        }
        /// <summary>
        /// Simulation always reports ON. Otherwise the parsed reply is cast to int, so a failed
        /// query gives -100, which matches none of the enum values.
        /// </summary>
        public int GetLaserState()
        {
            if (IsSimul)
            {
                return (int)_tagLaserState.LASER_STATE_ON;
            }

            return (int)GetMonitorData(CMD_STATE);
        }
        /// <summary>
        /// Values are BOOT = -1, READY = 0, ON = 1 and FAULT = 2.
        /// </summary>
        public enum _tagLaserState
        {
            LASER_STATE_BOOT = -1, LASER_STATE_READY, LASER_STATE_ON, LASER_STATE_FAULT
        };


        /// <summary>
        /// The single alarm code GetAlarms can report.
        /// </summary>
        public const int _SEQ_M1_LASER_POWER_OFF_ALARM = 15801;

        /// <summary>
        /// Must be called before GetAlarms to bring the stored state up to date, because GetAlarms
        /// does not query the device itself.
        /// </summary>
        public void CheckAlarm()
        {
            _LaserState = GetLaserState();
        }
        /// <summary>
        /// Returns the power-off alarm when the device is not activated or the stored state is
        /// anything but ON, including BOOT, FAULT and -100. Otherwise it returns an empty list.
        /// </summary>
        public List<int> GetAlarms()
        {
            if (!IsActivated)
            {
                return new List<int> { _SEQ_M1_LASER_POWER_OFF_ALARM };
            }
            if (_LaserState != (int)_tagLaserState.LASER_STATE_ON)
            {
                return new List<int> { _SEQ_M1_LASER_POWER_OFF_ALARM };
            }
            else
            {
                return new List<int>();
            }
        }
        public int GetLaserNo()
        {
            return _LaserNo;
        }
        #region Constants
        /// <summary>
        /// Command texts sent to the device; queries add '?' and setters add "=value".
        /// </summary>
        public const string CMD_HEARTBEAT = "HB";
        public const string CMD_SYSTEMFAULT = "F";
        public const string CMD_SYSTEMFAULT_DESC = "FNAME";
        public const string CMD_DIODE_OPERATINGHOURS = "D";
        public const string CMD_HEAD_OPERATINGHOURS = "HH";
        public const string CMD_MODULE_OPERATINGHOURS = "MOH";
        public const string CMD_SEEDER_OPERATINGHOURS = "SH";
        public const string CMD_ATTENUATOR_TRANSMISSION = "TATT";
        public const string CMD_OUTPUTPOWER = "POUT";
        public const string CMD_OUTPUTAOMPERCENTAGE = "RL";
        public const string CMD_SHUTTEROPEN = "S";
        public const string CMD_LASER_ON = "START";
        public const string CMD_LASER_OFF = "STOP";
        public const string CMD_STATE = "STATE";
        public const string CMD_PM = "PM";
        public const string CMD_HELP = "HELP";
        public const string CMD_SEEDER_DIODE = "SH";
        public const string CMD_AUTOIP_ON = "AUTOIP";
        public const string CMD_DHCP_ENABLE = "DHCP";
        public const string CMD_DNS_ADDRESS = "DNS";
        public const string CMD_MAC_ADDRESS = "MAC";
        public const string CMD_SUBNET = "SUBNET";
        public const string CMD_GATEWAY = "GATEWAY";
        public const string CMD_IPADDRESS = "IP";
        public const string CMD_AUTOIPMAX = "IPMAX";
        public const string CMD_AUTOIPMIN = "IPMIN";
        public const string CMD_LASTIP = "LASTIP";
        public const string CMD_HOSTNAME = "HOSTNAME";
        public const string CMD_SESSIONS = "SESSIONS";
        public const string CMD_FV = "FV";
        public const string CMD_HSV = "HSV";
        public const string CMD_HSN = "HSN";
        public const string CMD_LM = "LM";
        public const string CMD_EP = "EP";
        public const string CMD_TIME = "TIME";
        public const string CMD_TIMEZONE = "TIMEZONE";
        public const string CMD_PROMPT = "PROMPT";
        public const string CMD_LOCKOUT = "LOCKOUT";
        public const string CMD_TATT = "TATT";
        public const string CMD_RL = "RL";
        public const string CMD_PATTSET = "PATTSET";

        /// <summary>
        /// These boolean queries treat only a reply of exactly 1 as true.
        /// </summary>
        public bool IsAutoIpOn() => (GetMonitorData(CMD_AUTOIP_ON) == 1);
        public bool IsDhcpEnabled() => (GetMonitorData(CMD_DHCP_ENABLE) == 1);
        /// <summary>
        /// These string queries return the cleaned reply, or empty on failure.
        /// </summary>
        public string GetDnsAddress() => GetMonitorDataString(CMD_DNS_ADDRESS);
        public string GetMacAddress() => GetMonitorDataString(CMD_MAC_ADDRESS);
        public string GetSubnet() => GetMonitorDataString(CMD_SUBNET);
        public string GetGateway() => GetMonitorDataString(CMD_GATEWAY);
        public string GetIpAddress() => GetMonitorDataString(CMD_IPADDRESS);
        public string GetAutoIpMax() => GetMonitorDataString(CMD_AUTOIPMAX);
        public string GetAutoIpMin() => GetMonitorDataString(CMD_AUTOIPMIN);
        public string GetLastUsedIp() => GetMonitorDataString(CMD_LASTIP);
        public string GetHostName() => GetMonitorDataString(CMD_HOSTNAME);
        public string GetFpgaVersion() => GetMonitorDataString(CMD_FV);
        public string GetHeadSerialNo() => GetMonitorDataString(CMD_HSN);
        public string GetLaserModelInfo() => GetMonitorDataString(CMD_LM);
        /// <summary>
        /// A failed query casts to -100.
        /// </summary>
        public int GetEnhancedProtocolStatus() => (int)GetMonitorData(CMD_EP);

        public bool IsExternalModulationModeOn() => (GetMonitorData("EM") == 1);
        public string SetExternalModulationModeOn(bool bOn) => SendCMD("EM", bOn);


        public string GetSystemWarning() => GetMonitorDataString("W");
        public string GetSystemFault() => GetMonitorDataString(CMD_SYSTEMFAULT);
        /// <summary>
        /// The code is zero-padded to three digits, so 7 sends "?FNAME=007".
        /// </summary>
        public string GetSystemFaultDescription(int iCode) => GetMonitorDataString(string.Format("{0}={1:D3}", CMD_SYSTEMFAULT_DESC, iCode));

        public string ResetSystemFault() => SendCMD("FACK", 1);
        public string ClearSystemFaultHistory() => SendCMD("FHC");

        #region Settings
        public string GetHelp() => GetMonitorDataString(CMD_HELP);
        public string SetAutoIpOn(bool bOn) => SendCMD(CMD_AUTOIP_ON, bOn);
        public string SetDhcpEnable(bool bEnable) => SendCMD(CMD_DHCP_ENABLE, bEnable);
        public string SetDnsAddress(string strAddress) => SendCMD(CMD_DNS_ADDRESS, strAddress);
        public string SetSubnet(string strAddress) => SendCMD(CMD_SUBNET, strAddress);
        public string SetGateway(string strAddress) => SendCMD(CMD_GATEWAY, strAddress);
        public string SetIpAddress(string strAddress) => SendCMD(CMD_IPADDRESS, strAddress);
        public string SetAutoIpMax(string strAddress) => SendCMD(CMD_AUTOIPMAX, strAddress);
        public string SetAutoIpMin(string strAddress) => SendCMD(CMD_AUTOIPMIN, strAddress);
        public string SetHostName(string strName) => SendCMD(CMD_HOSTNAME, strName);
        public string GetAllActiveConnectionToLaser() => GetMonitorDataString(CMD_SESSIONS);
        public string GetFirmwareVersion() => GetMonitorDataString(CMD_HSV);
        /// <summary>
        /// The reply from the setters is returned unchanged; null means the command was not sent.
        /// </summary>
        public string SetEnhancedProtocolStatus(int iOption) => SendCMD(CMD_EP, iOption);
        public string GetTimeOnLaser() => GetMonitorDataString(CMD_TIME);
        public string GetLaserTimeZone() => GetMonitorDataString(CMD_TIMEZONE);
        public string SetLaserTimeZone(string strTimeZone) => SendCMD(CMD_TIMEZONE, strTimeZone);
        public string SetHidePrompt(bool bHide) => SendCMD(CMD_PROMPT, bHide);
        public bool IsLockedOut() => (GetMonitorData(CMD_LOCKOUT) == 1);
        public string SetLockOutOn(bool bOn) => SendCMD(CMD_LOCKOUT, bOn);
        /// <summary>
        /// Uses the same HB command as SetHeartBeatTimeout but as a query.
        /// </summary>
        public int GetHeartBeatTimeout() => (int)GetMonitorData(CMD_HEARTBEAT);


        #endregion
        #region Diagnostic
        //System Faults
        public string ClearSystemWarningHistory() => SendCMD("WHC");
        /// <summary>
        /// The code is padded to three digits as in GetSystemFaultDescription, so 12 queries
        /// "?WNAME=012".
        /// </summary>
        public string GetSystemWarningDescription(int iCode) => GetMonitorDataString(string.Format("WNAME={0:D3}", iCode));
        /// <summary>
        /// Only sensors 1 and 2 are accepted, which query "BT1" and "BT2"; any other number logs
        /// and returns -100.
        /// </summary>
        public double GetHousingTemp(int iTempNo)
        {
            if (iTempNo != 1 && iTempNo != 2)
            {
                Log.FuncE("존재하지 않는 번호입니다.", "GetHousingTemp");
                return -100;
            }
            return GetMonitorData(string.Format("BT{0}", iTempNo));
        }

        public double GetAmplifierDewPoint() => GetMonitorData("H1DP");
        public double GetAmplifierHumidity() => GetMonitorData("H1H");
        public double GetAmplifierTemperature() => GetMonitorData("H1T");
        public double GetHarmonicDewPoint() => GetMonitorData("H2DP");
        public double GetHarmonicHumidity() => GetMonitorData("H2H");
        public double GetHarmonicTemperature() => GetMonitorData("H2T");
        public double GetAmbientDewPoint() => GetMonitorData("H3DP");
        public double GetAmbientHumidity() => GetMonitorData("H3H");
        public double GetAmbientTemperature() => GetMonitorData("H3T");
        /// <summary>
        /// Count reads are truncated to int, so a failed read gives -100.
        /// </summary>
        public int GetBurstNumber() => (int)GetMonitorData("BURST");
        public string SetBurstNumber(int iNo) => SendCMD("BURST", iNo);
        public int GetBurstMaxNumber() => (int)GetMonitorData("BURSTMAX");
        /// <summary>
        /// Valid diodes are 1 to 3; diode 2, for example, queries "?D2C".
        /// </summary>
        public double GetActualDiodeCurrent(int iDiodeNo)
        {
            if (iDiodeNo < 1 || iDiodeNo > MAX_DIODE_NUMBER)
            {
                Log.FuncE("존재하지 않는 번호입니다.", "GetActualDiodeCurrent");
                return -100;
            }
            return GetMonitorData(string.Format("D{0}C", iDiodeNo));
        }
        #endregion

        #region Power Attenuator
        public double GetAttenuatorPower() => GetMonitorData("PATT");
        public double GetClosedLoopAttenuatorSetPower() => GetMonitorData(CMD_PATTSET);
        /// <summary>
        /// The power is sent with three decimals; true means only that a reply arrived.
        /// </summary>
        public bool SetClosedLoopAttenuatorPower(double dPower) => (SendCMD(CMD_PATTSET, dPower) != null);

        public bool IsPowerRegulationEnabled() => (GetMonitorData("PRENABLE") == 1);
        #endregion

        #region Pulse Control
        /// <summary>
        /// In simulation the value is stored in LaserPower, which GetOutputAomPercentage then
        /// returns.
        /// </summary>
        public bool SetOutputAomPercentage(double dVal)
        {
            if (IsSimul)
            {
                LaserPower = dVal;
                return true;
            }

            return SendCMD(CMD_OUTPUTAOMPERCENTAGE, dVal) != null;
        }
        /// <summary>
        /// In simulation only the cached transmission changes; no command is sent.
        /// </summary>
        public bool SetTransmission(double dVal)
        {
            if (IsSimul)
            {
                AttenuatorTransmission = dVal;
                return true;
            }

            return SendCMD(CMD_TATT, dVal) != null;
        }

        /// <summary>
        /// This method has no simulation branch, so in simulation the empty reply gives -100.
        /// </summary>
        public double GetTransmission()
        {
            return GetMonitorData(CMD_TATT);
        }

        /// <summary>
        /// PMmode Pulsemode -1 disable, 0 = pON/pOFF, 1 = fixed mode
        /// -1 don't care the congiu values
        /// 0 Two way trigger pass input pulses to the laser, frequency divider power pulse set
        /// </summary>

        public int GetPulseMode() => (int)GetMonitorData(CMD_PM);
        /// <summary>
        /// Shares the PM command with SetPM but sends an integer mode, such as "PM=1" instead of
        /// "PM=1.000".
        /// </summary>
        public string SetPulseMode(int iMode) => SendCMD(CMD_PM, iMode);

        public double GetRepRate() => GetMonitorData("RR");
        public double GetMasterRepRate() => GetMonitorData("RRAMP");
        public double GetMasterRepRateSetValue() => GetMonitorData("RRAMPSET");
        /// <summary>
        /// The rate goes out with three decimals and a '.' separator.
        /// </summary>
        public string SetMasterRepRate(double dVal) => SendCMD("RRAMPSET", dVal);
        public double GetMaxEffectiveRepRate() => GetMonitorData("RREFFMAX");
        /// <summary>
        /// The divider is read back as an int, so a failed query gives -100.
        /// </summary>
        public int GetRepRateDivider() => (int)GetMonitorData("RRD");
        public string SetRepRateDivider(int iPulse) => SendCMD("RRD", iPulse);
        public double GetRepRateMax() => GetMonitorData("RRMAX");
        public double GetRepRateMin() => GetMonitorData("RRMIN");

        #region SHG/THG Crystal
        public double GetShgTemperature() => GetMonitorData("SHGT");
        public double GetShgTemperatureSetValue() => GetMonitorData("SHGTSET");
        public double GetThgTemperature() => GetMonitorData("THGT");
        public double GetThgTemperatureSetValue() => GetMonitorData("THGTSET");
        #endregion

        #region External Shutter
        /// <summary>
        /// External shutter mode counts as on only when the reply is exactly 1.
        /// </summary>
        public bool IsExternalShutterModeOn() => GetMonitorData("SMOD") == 1;
        public bool SetExternalShutterModeOn(bool bOn) => SendCMD("SMOD", bOn) != null;
        #endregion

        public double GetWaterFlow() => GetMonitorData("WF");
        public double GetWaterTemperature() => GetMonitorData("WT");

        public string GetSystemFaultList() => GetMonitorDataString("FAULTS");
        public string GetSystemFaultHistory() => GetMonitorDataString("FH");
        public string GetSystemWarningHistory() => GetMonitorDataString("WH");

        public bool SetPowerRegulationEnable(bool bOn) => (SendCMD("PRENABLE", bOn) != null);

        /// <summary>
        /// Servo status values are truncated to int, and a failed query gives -100.
        /// </summary>
        public int GetShgTemperatureServoStatus() => (int)GetMonitorData("SHGS");
        public int GetThgTemperatureServoStatus() => (int)GetMonitorData("THGS");
        #endregion




        #endregion
    }
    #endregion
}
