using Aurora.Api;
using Aurora.Api.Devices;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Windows;

namespace TalnoTec
{
    /// <summary>
    /// Drives the laser over the serial ASCII protocol inherited from SerialConn. Commands are
    /// formatted "$code;value\r", and replies are parsed as "code;payload".
    /// </summary>
    class LaserIPG_YLPN : SerialConn, ILaser
    {
        bool _IsSimul = false;
        int _Status = 0;
        double _OperatingPower = 0;
        double _RepetitionRate = 0.0;

        #region Public interface
        public bool IsEmissionReady { get; set; } = false;
        public bool HasAlarm { get; set; } = false;
        #endregion
        #region Private fields
        /// <summary>
        /// A communication error simply means the port is not connected. No reply timeout is
        /// tracked here.
        /// </summary>
        internal bool IsCommError => !IsConnected();

        #endregion
        #region Constructor/Destructor
        public LaserIPG_YLPN(string deviceid, bool isSimul)
            : base(deviceid, isSimul, null)
        {
            _IsSimul = isSimul;
        }
        #endregion

        #region Public interface
        public int Open(LaserConfig Config)
        {
            if (_IsSimul == true) return 0;
            return base.Open(Config.SerialConfig);
        }

        public void DisConnect()
        {
            if (_IsSimul == true) return;
            Close();
        }

        /// <summary>
        /// Returns the result of SetEmissionEnable: 0, -17000 when not connected, or -2000 when the
        /// write fails.
        /// </summary>
        public int LaserOn()
        {
            return this.SetEmissionEnable(true);
        }

        public int LaserOff()
        {
            return this.SetEmissionEnable(false);
        }
        /// <summary>
        /// Sends the guide-beam command without the simulation or connection checks that the other
        /// setters have.
        /// </summary>
        public int PilotLaserOn()
        {
            return this.SetGuideLaser(true) ? 0 : -2000;
        }
        public int PilotLaserOff()
        {
            return this.SetGuideLaser(false) ? 0 : -2000;
        }
        public bool GetConnected()
        {
            return this.IsConnected();
        }

        public int SetData(int nTarget, int value)
        {
            // Accepts 0 to 65 and casts directly to eSetCommand. Codes with no enum member are
            // still sent raw. 97 (ResetCriticalErrorAlarms) falls outside the range and is refused
            // with -9000.
            if (nTarget < 0 || nTarget > 65) return -9000;
            return this.SendCommand((eSetCommand)nTarget, value) ? 0 : -2000;
        }

        public string GetData(int nTarget)
        {
            // The upper bound is CriticalErrorCode (96), so Vendor (99) cannot be read through
            // this path. Failures are reported as the string "-9000", not as null.
            if (nTarget < 0 || nTarget > (int)eReadCommand.CriticalErrorCode) return (-9000).ToString();
            float val;
            return SendNReceive((eReadCommand)nTarget, out val) ? val.ToString() : (-9000).ToString();
        }

        /// <summary>
        /// Ready, error and warning read the status word (UpdateStatus); the getters this serial
        /// variant has no source for stay constant.
        /// </summary>
        public bool GetInitCommunication()
        {
            return !IsCommError;
        }

        public bool GetEmissionStatus()
        {
            return false;
        }
        public bool GetLaserReady()
        {
            UpdateStatus();
            return IsEmissionReady;
        }
        public bool GetLaserError()
        {
            UpdateStatus();
            return HasAlarm;
        }
        public bool GetWariningStatus()
        {
            UpdateStatus();
            return (_Status & (1 << (int)eDeviceStatusBit.WaringExists)) != 0;
        }
        public bool GetPilotLaserStatus()
        {
            return false;
        }
        public string GetControlMode()
        {
            return "";
        }
        public string GetPowerCenter()
        {
            return GetPower().ToString();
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
            return false;
        }
        public bool GetPilotLaserSetBitStatus()
        {
            return false;
        }
        public bool GetLaserResetSetBitStatus()
        {
            return false;
        }
        public bool GetControlModeSetStatus()
        {
            return false;
        }
        /// <summary>
        /// Decodes the device status word into alarm and ready flags. Any one of bits 0 to 5 set
        /// raises HasAlarm. Example: status 0x41 gives bits 0 and 6, so HasAlarm and
        /// IsEmissionReady are both true.
        /// </summary>
        public void UpdateStatus()
        {
            if (_IsSimul == true || IsCommError)
                return;
            // A failed read keeps the previous status word and flags.
            int status;
            if (!GetDeviceStatus(out status)) return;
            _Status = status;

            // BitArray over a single int gives 32 bits, least significant bit first, so the enum
            // values map directly to bit positions.
            var bitArr = new BitArray(new int[] { _Status });
            HasAlarm = bitArr[(int)eDeviceStatusBit.RackReflectionAlarm] |
                        bitArr[(int)eDeviceStatusBit.LaserModuleTemperatureAlarm] |
                        bitArr[(int)eDeviceStatusBit.LaserRemoteHeadTemperatureAlarm] |
                        bitArr[(int)eDeviceStatusBit.SystemAlarm] |
                        bitArr[(int)eDeviceStatusBit.MainSupply24VAlarm] |
                        bitArr[(int)eDeviceStatusBit.HKSupplyAlarm];
            IsEmissionReady = bitArr[(int)eDeviceStatusBit.LaserEmissionReady];
        }

        /// <summary>
        /// Emission ON - Operation mode. Before at least one of Power, PWM, AM, FM, PAM, 
        /// PFM mode on should be activated
        /// </summary>
        /// <remarks>42 (EEON); 43 (EEOFF)</remarks>
        public int SetEmissionEnable(bool isEnable)
        {
            if (_IsSimul == true) return 0;
            // -17000 means not connected, and -2000 means the write failed. The other setters use
            // the same codes.
            if (IsCommError == true) return (int)eLaserErr.COMMUNICATION_ERR;

            eSetCommand cmd = isEnable ? eSetCommand.EEON : eSetCommand.EEOFF;
            return SendCommand(cmd) ? 0 : -2000;
        }
        /// <summary>
        /// Laser operation with the certain percentage power. 
        /// If RedButton is pressed then the laser will not be RESETed.
        /// </summary>
        /// <remarks>30</remarks>
        public int SetEmission(bool isOn)
        {
            if (_IsSimul == true) return 0;
            if (IsCommError == true) return (int)eLaserErr.COMMUNICATION_ERR;

            eSetCommand cmd = isOn ? eSetCommand.LaserEmissionOn : eSetCommand.LaserEmissionOff;
            return SendCommand(cmd) ? 0 : -2000;
        }
        /// <summary>
        /// Sets Operation power (%)
        /// </summary>
        /// <remarks>32-Operating Power</remarks>
        public int SetPower(double power)
        {
            if (_IsSimul == true)
            {
                _OperatingPower = power;
                return 0;
            }
            if (IsCommError == true) return (int)eLaserErr.COMMUNICATION_ERR;

            return SetOperatingPower((float)power) ? 0 : -2000;
        }
        /// <summary>
        /// Reads operation power in percentage
        /// </summary>
        /// <remarks>34</remarks>
        public double GetPower()
        {
            if (_IsSimul == true)
                return _OperatingPower;
            if (IsCommError == true) return -1;

            float value;
            if (GetOperatingPowerInPercent(out value))
                return value;

            return -1;
        }
        /// <summary>
        /// Reads Current Power
        /// </summary>
        /// <remarks>(34)</remarks>
        public double GetPowerInWatt()
        {
            if (_IsSimul == true) return _OperatingPower;
            if (IsCommError == true) return -1;

            float value;
            if (GetOperatingPowerInWatt(out value))
                return value;

            return -1;
        }
        /// <summary>
        /// Reads Pulse Energy
        /// </summary>
        /// <remarks>36</remarks>
        public double GetPulseEnergy()
        {
            if (_IsSimul == true)
                return 0;
            if (IsCommError == true) return -1;
            float value;
            if (GetOperatingPulseEnergy(out value))
                return value;

            return -1;
        }
        /// <summary>
        /// Sets Repetition Rate: PRR mode actual Pulse Repetition Rate
        /// </summary>
        /// <param name="repetitionRate"></param>
        /// <remarks>28</remarks>
        public int SetPulseRepetitionRate(double repetitionRate)
        {
            if (_IsSimul == true)
            {
                _RepetitionRate = repetitionRate;
                return 0;
            }
            
            // Calls the float overload below, since the argument is cast to float. That is not
            // recursion into this method.
            if (IsCommError == true) return (int)eLaserErr.COMMUNICATION_ERR;

            // The value is sent with one decimal place, so 12.34 goes out as "12.3".
            return SetPulseRepetitionRate((float)repetitionRate) ? 0 : -2000;
        }
        /// <summary>
        /// Reads Repetition Rate
        /// </summary>
        /// <remarks>29</remarks>
        public double GetPulseRepetitionRate()
        {
            // Simulation returns 0, not the stored _RepetitionRate.
            if (_IsSimul == true)
                return 0;
            if (IsCommError == true) return -1;
            float value;
            if (GetPulseRepetitionRate(out value))
                return value;

            return -1;
        }
        /// <summary>
        /// Reads Current temperature
        /// </summary>
        /// <remarks>5</remarks>
        public double GetTemperature()
        {
            if (_IsSimul == true)
                return 0;
            if (IsCommError == true) return -1;

            float temperature;
            if (GetDeviceTemperature(out temperature))
                return temperature;

            return -1;
        }

        /// <summary>
        /// Clears all the alarms
        /// </summary>
        /// <remarks>50</remarks>
        public int ResetAlarm()
        {
            if (_IsSimul == true) return 0;
            if (IsCommError == true) return (int)eLaserErr.COMMUNICATION_ERR;

            return SendCommand(eSetCommand.ResetAlarms) ? 0 : -2000;
        }

        #endregion

        #region Internal code
        #region Communication wrappers
        /// <summary>
        /// Read command with integer parameter and short return value
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, int parameter, out short retValue)
        {
            // Sends the command with a parameter and expects the reply code to echo cmd. Fails on
            // an empty reply, a mismatched code, or a payload that is not a short.
            retValue = 0;
            string sCmd = GetCommand((int)cmd, parameter);
            string received = WriteAndReadLine(sCmd);

            if (string.IsNullOrEmpty(received)) return false;

            string retVal;
            if (!ParseCommand(received, out retVal, cmd))
                return false;

            if (!short.TryParse(retVal, out retValue)) return false;

            return true;
        }
        /// <summary>
        /// Read command with integer parameter and string return value
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, int parameter, out string retValue)
        {
            // This overload ignores cmd and always sends ReadAPDModeDescription. It also never
            // checks for an empty reply, because ParseCommand already rejects empty input.
            string sCmd = GetCommand((int)eReadCommand.ReadAPDModeDescription, parameter);
            string received = WriteAndReadLine(sCmd);

            return ParseCommand(received, out retValue, eReadCommand.ReadAPDModeDescription);
        }
        /// <summary>
        /// Read command with short return value
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, out short retValue)
        {
            retValue = 0;
            string retStr;
            if (!SendNReceive(cmd, out retStr)) return false;
            if (!short.TryParse(retStr, out retValue)) return false;

            return true;
        }
        /// <summary>
        /// Read command with int return value
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, out int retValue)
        {
            retValue = 0;
            string retStr;
            if (!SendNReceive(cmd, out retStr)) return false;
            if (!int.TryParse(retStr, out retValue)) return false;

            return true;
        }
        /// <summary>
        /// Read command with float return value
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, out float retValue)
        {
            retValue = 0;
            string retStr;
            if (!SendNReceive(cmd, out retStr)) return false;
            if (!float.TryParse(retStr, NumberStyles.Float, CultureInfo.InvariantCulture, out retValue)) return false;

            return true;
        }
        /// <summary>
        /// Read command with string return value
        /// </summary>
        private bool SendNReceive(eReadCommand cmd, out string returnStr)
        {
            // Shared reader for every parameterless query. Null is returned when the reply is
            // empty or the echoed code does not match.
            returnStr = null;
            string sCmd = GetCommand((int)cmd);
            string received = WriteAndReadLine(sCmd);

            if (string.IsNullOrEmpty(received)) return false;

            return ParseCommand(received, out returnStr, cmd);
        }
        /// <summary>
        /// The first field must equal the requested code. When a reply carries only the code, the
        /// result is true with a null payload, and the typed TryParse callers then fail. Everything
        /// after the code is returned, so "18;1.0;2.0" yields "1.0;2.0".
        /// </summary>
        private bool ParseCommand(string receive, out string returnStr, eReadCommand cmdCode)
        {
            returnStr = null;
            if (string.IsNullOrEmpty(receive)) return false;

            string[] spld = receive.Split(new[] { ';' }, 2);
            int retCode;
            // Rejects replies whose leading field is not an integer, which also covers error or
            // garbage lines.
            if (!int.TryParse(spld[0], out retCode)) return false;
            if (retCode != (int)cmdCode) return false;
            if (spld.Length < 2) return true;
            returnStr = spld[1];

            return true;
        }

        #region Command contructors
        private bool SendCommand(eSetCommand cmdCode)
        {
            // Write-only commands do not wait for or check any reply. The return value only
            // reflects whether the write itself succeeded.
            return Write(GetCommand((int)cmdCode));
        }
        private bool SendCommand(eSetCommand cmdCode, short value)
        {
            return Write(GetCommand((int)cmdCode, (int)value));
        }
        private bool SendCommand(eSetCommand cmdCode, int value)
        {
            return Write(GetCommand((int)cmdCode, value));
        }
        private bool SendCommand(eSetCommand cmdCode, float value, int digitsAfterPoint=1)
        {
            return Write(GetCommand((int)cmdCode, value, digitsAfterPoint));
        }
        private string GetCommand(int cmdCode)
        {
            // Example: code 42 gives "$42;\r".
            return string.Format("${0};\r", cmdCode);
        }
        /// <summary>
        /// One or two decimals use fixed formats: 32 with 50f gives "$32;50.0\r". Any other
        /// precision uses the default float format. All of these use a dot as the decimal
        /// separator, whatever the current culture.
        /// </summary>
        private string GetCommand(int cmdCode, float value, int digitsAfterPoint = 1)
        {
            if (digitsAfterPoint == 1)
            {
                return string.Format(CultureInfo.InvariantCulture, "${0};{1:0.0}\r", cmdCode, value);
            }
            else if (digitsAfterPoint == 2)
            {
                return string.Format(CultureInfo.InvariantCulture, "${0};{1:0.00}\r", cmdCode, value);
            }
            
            return string.Format(CultureInfo.InvariantCulture, "${0};{1}\r", cmdCode, value);
        }
        private string GetCommand(int cmdCode, int value)
        {
            return string.Format("${0};{1}\r", cmdCode, value);
        }
        #endregion
        #endregion

        #region Command wrappers
        /// <summary>
        /// Guide Laser - Enables the Guide Laser
        /// </summary>
        /// <remarks>40 (GuideLaserOn); 41 (GuideLaserOff)</remarks>
        internal bool SetGuideLaser(bool bOn)
        {
            eSetCommand cmd = bOn ? eSetCommand.GuideLaserOn : eSetCommand.GuideLaserOff;
            return SendCommand(cmd);
        }
        /// <summary>
        /// Enables selected operation mode 
        /// </summary>
        /// <remarks>24 (OperatingMode)</remarks>
        internal bool SetOperatingMode(int mode)
        {
            return SendCommand(eSetCommand.OperatingMode, mode);
        }
        /// <summary>
        /// Defines the operating mode which will be activated once StartMode button is pressed.
        /// </summary>
        /// <remarks>26 (StartOperatingMode)</remarks>
        internal bool SetStartOperatingMode(int mode)
        {
            return SendCommand(eSetCommand.StartOperatingMode, mode);
        }
        /// <summary>
        /// Set Operating Power
        /// </summary>
        /// <remarks>32 (OperatingPower)</remarks>
        internal bool SetOperatingPower(float value)
        {
            return SendCommand(eSetCommand.OperatingPower, value, 1);
        }
        /// <summary>
        /// Allows to define the Operating Mode:
        /// bit0 Power control; bit2 AuxOFF control; bit3 Guide laser control; bit7 Emission modulation control;
        /// bit8 Set PRR; bit10 BitStream1 mode; bit12 PRR controlled by Sync Line; bit13 EmissionEnable control
        /// bit14 APDMode controlled; bit15 Automatic latch; bit19 Sweep PRR mode; bit20 Follow PRR mode
        /// bit21 Manual PrePump mode; bit22 Manual residual; 
        /// bit 25 = Guide Laser for safety function; bit 26 = Discharge circuit for safety function
        /// </summary>
        /// <remarks>(23) Operating Mode</remarks>
        internal bool GetOperatingMode(out int mode)
        {
            return SendNReceive(eReadCommand.OperatingMode, out mode);
        }
        /// <summary>
        /// Allows to read the Start Operating Power
        /// </summary>
        /// <remarks>(27) Start Operating Power</remarks>
        internal bool GetStartOperationMode(out int mode)
        {
            return SendNReceive(eReadCommand.StartOperatingMode, out mode);
        }
        /// <summary>
        /// Allows to get the installed options
        /// </summary>
        /// <remarks>(25) Installed Options</remarks>
        internal bool GetInstalledOptions(out int options)
        {
            return SendNReceive(eReadCommand.InstalledOptions, out options);
        }
        /// <summary>
        /// Allows to read the operating pulse energy
        /// </summary>
        /// <remarks>(36)</remarks>
        internal bool GetOperatingPulseEnergy(out float energy)
        {
            return SendNReceive(eReadCommand.OperatingPulseEnergy, out energy);
        }
        /// <summary>
        /// Allows to read the operating power (%)
        /// </summary>
        /// <remarks>(34) OperatingPower</remarks>
        internal bool GetOperatingPowerInPercent(out float value)
        {
            return SendNReceive(eReadCommand.OperatingPowerWatt, out value);
        }
        /// <summary>
        /// Allows to read the operating power (Watt)
        /// </summary>
        /// <remarks>(34) OperatingPower</remarks>
        internal bool GetOperatingPowerInWatt(out float value)
        {
            return SendNReceive(eReadCommand.OperatingPowerWatt, out value);
        }
        /// <summary>
        /// Set Pulse repetition rate
        /// </summary>
        /// <remarks>(28) SetPRR</remarks>
        internal bool SetPulseRepetitionRate(float value)
        {
            return SendCommand(eSetCommand.SetPRR, value, 1);
        }
        /// <summary>
        /// Read Pulse repetition rate
        /// </summary>
        /// <remarks>(29) ReadPRR</remarks>
        internal bool GetPulseRepetitionRate(out float value)
        {
            return SendNReceive(eReadCommand.ReadPRR, out value);
        }
        /// <summary>
        /// Allows to read the laser PRR range
        /// </summary>
        /// <remarks>(18) PRRRange</remarks>
        internal bool GetPRRRange(out float min, out float max)
        {
            // The payload is expected to be "min;max".
            min = 0; max = 0;
            string retVal;
            if (!SendNReceive(eReadCommand.PRRRange, out retVal))
                return false;

            string[] spld = retVal.Split(';');
            if (spld.Length < 2) return false;
            if (!float.TryParse(spld[0], NumberStyles.Float, CultureInfo.InvariantCulture, out min)) return false;
            if (!float.TryParse(spld[1], NumberStyles.Float, CultureInfo.InvariantCulture, out max)) return false;

            return true;
        }
        /// <summary>
        /// Allows to read the actual pulse repetition rate registered in the laser controller
        /// </summary>
        /// <remarks>(38) PRRMonitor</remarks>
        internal bool GetPRRMonitor(out float prr)
        {
            return SendNReceive(eReadCommand.PRRMonitor, out prr);
        }
        /// <summary>
        /// Allows to read the nominal pulse duration
        /// </summary>
        /// <remarks>(15) NominalPulseDuration (nsec)</remarks>
        internal bool GetNominalPulseDuration(out float duration)
        {
            return SendNReceive(eReadCommand.NominalPulseDuration, out duration);
        }
        /// <summary>
        /// Allows to read the nominal average power (W)
        /// </summary>
        /// <remarks>(14) NominalAveragePower </remarks>
        internal bool GetNominalAveragePower(out float value)
        {
            return SendNReceive(eReadCommand.NominalAveragePower, out value);
        }
        /// <summary>
        /// Allows to read the nominal peak power (W)
        /// </summary>
        /// <remarks>(17) NominalPeakPower </remarks>
        internal bool GetNominalPeakPower(out float value)
        {
            return SendNReceive(eReadCommand.NominalPeakPower, out value);
        }
        /// <summary>
        /// Allows to read nominal pulse energy (microjoule)
        /// </summary>
        /// <remarks>(16) NominalPulseEnergy</remarks>
        internal bool GetNominalPulseEnergy(out float value)
        {
            return SendNReceive(eReadCommand.NominalPulseEnergy, out value);
        }
        /// <summary>
        /// Allows to read Device Temperature (C)
        /// </summary>
        /// <remarks>(5) DeviceTemperature</remarks>
        internal bool GetDeviceTemperature(out float temperature)
        {
            return SendNReceive(eReadCommand.DeviceTemperature, out temperature);
        }
        /// <summary>
        /// Allows to read Head Temperature (C)
        /// </summary>
        /// <remarks>(19) HeadTemperature</remarks>
        internal bool GetHeadTemperature(out float temperature)
        {
            return SendNReceive(eReadCommand.HeadTemperature, out temperature);
        }
        /// <summary>
        /// Allows to read the temperature range
        /// </summary>
        /// <remarks>(58) ModuleTemperatureRange</remarks>
        internal bool GetModuleTemperatureRange(out float min, out float max)
        {
            min = 0; max = 0;
            string retVal;
            if (!SendNReceive(eReadCommand.ModuleTemperatureRange, out retVal))
                return false;

            string[] spld = retVal.Split(';');
            if (spld.Length < 2) return false;
            if (!float.TryParse(spld[0], NumberStyles.Float, CultureInfo.InvariantCulture, out min)) return false;
            if (!float.TryParse(spld[1], NumberStyles.Float, CultureInfo.InvariantCulture, out max)) return false;

            return true;
        }
        /// <summary>
        /// Allows to activate the selected APD mode
        /// </summary>
        /// <remarks>(69) SetAPDModeIndex</remarks>
        internal bool SetAPDModeIndex(short index)
        {
            return SendCommand(eSetCommand.SetAPDModeIndex, index);
        }
        /// <summary>
        /// Allows to save actual APD mode if allowed by setup settings
        /// </summary>
        /// <remarks>(54) SaveAPDModeIndex</remarks>
        internal bool SaveAPDModeIndex()
        {
            return SendCommand(eSetCommand.SaveAPDModeIndex);
        }
        /// <summary>
        /// Allows to read number of APD modes
        /// </summary>
        /// <remarks>(55) NumberOfAPDModes</remarks>
        internal bool GetNumberOfAPDModes(out short value)
        {
            return SendNReceive(eReadCommand.ReadTheNumberOfAPDModes, out value);
        }
        /// <summary>
        /// Allows to read the APD mode description
        /// </summary>
        /// <param name="apdModeIndex">APD Mode Index</param>
        /// <param name="desc">APD Mode Description</param>
        /// <remarks>(56) ReadAPDModeDescription</remarks>
        internal bool GetAPDModeDescription(out string desc, int apdModeIndex)
        {
            return SendNReceive(eReadCommand.ReadAPDModeDescription, apdModeIndex,out desc);
        }
        /// <summary>
        /// Allows to read the current APD mode index
        /// </summary>
        /// <remarks>(68) APDModeIndex</remarks>
        internal bool GetCurrentAPDModeIndex(out short value)
        {
            return SendNReceive(eReadCommand.ReadAPDModeIndex, out value);
        }
        /// <summary>
        /// Allows to set PrePump level
        /// </summary>
        /// <remarks>(64) PrePump</remarks>
        internal bool SetPrePump(short level)
        {
            return SendCommand(eSetCommand.PrePump, level);
        }
        /// <summary>
        /// Allows to read the actual PrePump level
        /// </summary>
        /// <remarks>(65) PrePump</remarks>
        internal bool GetPrePump(out short level)
        {
            return SendNReceive(eReadCommand.PrePump, out level);
        }
        /// <summary>
        /// Allows to read the maximum PrePump level
        /// </summary>
        /// <remarks>(63) MaximumPrePump</remarks>
        internal bool GetMaximumPrePump(out short level)
        {
            return SendNReceive(eReadCommand.MaximumPrePump, out level);
        }
        /// <summary>
        /// Allows to read current Back Reflection counter
        /// </summary>
        /// <remarks>(12) BRCounter</remarks>
        internal bool GetBRCounter(out int counter)
        {
            return SendNReceive(eReadCommand.BRCounter, out counter);
        }
        /// <summary>
        /// Allows to read accumulated Back Reflection counter
        /// </summary>
        /// <remarks>(13) SessionBRCounter</remarks>
        internal bool GetSessionBRCounter(out int counter)
        {
            return SendNReceive(eReadCommand.SessionBRCounter, out counter);
        }
        /// <summary>
        /// Allows to read Main Supply Voltage (volt)
        /// </summary>
        /// <remarks>(21) MainSupplyVoltage</remarks>
        internal bool GetMainSupplyVoltage(out float voltage)
        {
            return SendNReceive(eReadCommand.MainSupplyVoltage, out voltage);
        }
        /// <summary>
        /// Allows to read 24V Housekeeping voltage (volt)
        /// </summary>
        /// <remarks>(22) HouseKeepingVoltage24V</remarks>
        internal bool Get24VHousekeepingVoltage(out float voltage)
        {
            return SendNReceive(eReadCommand.HouseKeepingVoltage24V, out voltage);
        }
        /// <summary>
        /// Allows to read Device ID
        /// </summary>
        /// <remarks>(1) DeviceID</remarks>
        internal bool GetDeviceID(out string id)
        {
            return SendNReceive(eReadCommand.DeviceID, out id);
        }
        /// <summary>
        /// Allows to read Serial Number
        /// </summary>
        /// <remarks>(2) DeviceSN</remarks>
        internal bool GetDeviceSN(out string serialNumber)
        {
            return SendNReceive(eReadCommand.DeviceSN, out serialNumber);
        }
        /// <summary>
        /// Allows to read firmware revision
        /// </summary>
        /// <remarks>(3) FWRevision</remarks>
        internal bool GetFWRevision(out string revision)
        {
            return SendNReceive(eReadCommand.FWRevision, out revision);
        }
        /// <summary>
        /// Allows to read Vendor
        /// </summary>
        /// <remarks>(99) Vendor</remarks>
        internal bool GetVendor(out string vendor)
        {
            return SendNReceive(eReadCommand.Vendor, out vendor);
        }
        /// <summary>
        /// Allows to read Device status
        /// </summary>
        /// <remarks>(4) DeviceStatus</remarks>
        internal bool GetDeviceStatus(out int status)
        {
            return SendNReceive(eReadCommand.DeviceStatus, out status);
        }
        /// <summary>
        /// Allows to read Digital Interface status
        /// </summary>
        /// <remarks>(10) DigitalInterfaceStatus</remarks>
        internal bool GetDigitalInterfaceStatus(out int status)
        {
            return SendNReceive(eReadCommand.DigitalInterfaceStatus, out status);
        }
        /// <summary>
        /// Allows to read Extended status: BRCounter is limited, AlarmCounters added
        /// </summary>
        /// <remarks>(11) ExtendedStatus</remarks>
        internal bool GetExtendedStatus(out int status)
        {
            return SendNReceive(eReadCommand.ExtendedStatus, out status);
        }
        /// <summary>
        /// Allows to read individual Alrm counters
        /// </summary>
        /// <param name="type">parameter: 1 - 24Main Supply; 2 - 24HouseKeeping Supply; 3 - System; 4 - Temperature</param>
        /// <param name="count">Alarm counter</param>
        /// <remarks>(70) AlarmCounters</remarks>
        internal bool GetAlarmCounters(eAlarmCounterType type, out short count)
        {
            return SendNReceive(eReadCommand.AlarmCounters, (int)type, out count);
        }
        /// <summary>
        /// Allows to read Critical Error counter
        /// </summary>
        /// <remarks>(95) CriticalErrorCounter</remarks>
        internal bool ReadCriticalErrorCounter(out short count)
        {
            return SendNReceive(eReadCommand.CriticalErrorCounter, out count);
        }
        /// <summary>
        /// Allows to read Critical Error code
        /// </summary>
        /// <remarks>(96) CriticalErrorCode</remarks>
        internal bool ReadCriticalErrorCode(out int code)
        {
            return SendNReceive(eReadCommand.CriticalErrorCode, out code);
        }
        /// <summary>
        /// Allows to reset Critical Error alarms
        /// </summary>
        /// <remarks>(97) ResetCriticalErrorAlarms</remarks>
        internal void ResetCriticalErrorAlarms(int code)
        {
            SendCommand(eSetCommand.ResetCriticalErrorAlarms, code);
        }
        #endregion
        #endregion

        #region Enums
        /// <summary>
        /// Bit positions within the operating-mode word that is read with code 23 and written with
        /// code 24.
        /// </summary>
        public enum eOperatingModeBit : int
        {
            PowerControl = 0,
            AuxOFFControl = 2,
            GuideLaserControl = 3,
            EmissionModulationControl = 7,
            JumpPRRMode = 8,
            BitStream1Mode = 10,
            PRRControlledBySyncLine = 12,
            EmissionEnableControl = 13,
            APDModeControlled = 14,
            AutomaticLatch = 15,
            SweepPRRMode = 19,
            FollowPRRMode = 20,
            ManualPrePumpMode = 21,
            ManualResidual = 22,
            GuideLaserSafetyFunction = 25,
            DischargeCircuitSafetyFunction = 26
        }

        /// <summary>
        /// Codes written by the set commands. The integer values are sent on the wire, so they must
        /// not be renumbered.
        /// </summary>
        public enum eSetCommand : int
        {
            /// <summary>
            /// Allows to enable operating mode
            /// </summary>
            OperatingMode = 24,
            /// <summary>
            /// Allows to enable operating mode after starting mode button is pressed
            /// </summary>
            StartOperatingMode = 26,
            /// <summary>
            /// Allows to reset critical error alarms
            /// </summary>
            ResetCriticalErrorAlarms = 97,
            /// <summary>
            /// Allows to set PRR
            /// </summary>
            SetPRR = 28,
            LaserEmissionOn = 30,
            LaserEmissionOff = 31,
            /// <summary>
            /// Allows to change the percentage power delivering by the laser
            /// </summary>
            OperatingPower = 32,


            /// <summary>
            /// Allows to turn on the guide laser light
            /// </summary>
            GuideLaserOn = 40,
            GuideLaserOff = 41,

            /// <summary>
            /// Allows to enable emission for cutting: activated one of control modes: EmissionEnableBit = 13, EmissionModulationBit = 7;
            /// </summary>
            EEON = 42,
            EEOFF = 43,

            /// <summary>
            /// Allows to reset all alarms
            /// </summary>
            ResetAlarms = 50,

            /// <summary>
            /// Allows to set active APD mode by index - range of available APD modes is from 1st to 100th mode
            /// </summary>
            SetAPDModeIndex = 69,
            /// <summary>
            /// Allows to save APD mode setting if APD Mode Control is activated
            /// </summary>
            SaveAPDModeIndex = 54,

            /// <summary>
            /// Allows to set the PrePump level
            /// </summary>
            PrePump = 64,

        }

        /// <summary>
        /// Codes for the queries. DeviceSN and FWRevision take their values implicitly from
        /// DeviceID as 2 and 3. OperatingPowerWatt and OperatingPowerPercent both equal 34.
        /// </summary>
        public enum eReadCommand : int
        {
            /// <summary>
            /// Allows to read Device ID (8511: YC-G Series; 8512: YLP-N Series; 8513: YLP-F Series; 8514: YLP-K Series; 8515: YLP-FE Series; 8516: YLP-P Series; 8517: YLP-S Series) 
            /// </summary>
            DeviceID = 1,
            /// <summary>
            /// Allows to read Serial Number
            /// </summary>
            DeviceSN,
            /// <summary>
            /// Allows to read firmware revision
            /// </summary>
            FWRevision,
            /// <summary>
            /// Allows to read Vendor
            /// </summary>
            Vendor = 99,
            /// <summary>
            /// Allows to read Device status
            /// </summary>
            DeviceStatus = 4,
            /// <summary>
            /// Allows to read Device Temperature (C)
            /// </summary>
            DeviceTemperature = 5,
            /// <summary>
            /// Allows to read Digital Interface status
            /// </summary>
            DigitalInterfaceStatus = 10,
            /// <summary>
            /// Allows to read Extended status: BRCounter is limited, AlarmCounters added
            /// </summary>
            ExtendedStatus = 11,
            /// <summary>
            /// Allows to read current Back Reflection counter
            /// </summary>
            BRCounter = 12,
            /// <summary>
            /// Allows to read accumulated Back Reflection counter
            /// </summary>
            SessionBRCounter = 13,
            /// <summary>
            /// Allows to read nominal average power (W)
            /// </summary>
            NominalAveragePower = 14,
            /// <summary>
            /// Allows to read nominal pulse duration
            /// </summary>
            NominalPulseDuration = 15,
            /// <summary>
            /// Allows to read nominal pulse energy (microjoule)
            /// </summary>
            NominalPulseEnergy = 16,
            /// <summary>
            /// Allows to read nominal peak power (W)
            /// </summary>
            NominalPeakPower = 17,
            /// <summary>
            /// Allows to read the laser PRR range
            /// </summary>
            PRRRange = 18,
            /// <summary>
            /// Allows to read Head Temperature (C)
            /// </summary>
            HeadTemperature = 19,
            /// <summary>
            /// Allows to read Main Supply Voltage (volt)
            /// </summary>
            MainSupplyVoltage = 21,
            /// <summary>
            /// Allows to read 24V Housekeeping Voltage (volt)
            /// </summary>
            HouseKeepingVoltage24V = 22,
            /// <summary>
            /// Allows to read operation mode
            /// </summary>
            OperatingMode = 23,
            /// <summary>
            /// Allows to get the installed options
            /// </summary>
            InstalledOptions = 25,
            /// <summary>
            /// Allows to read the Start Operating Power
            /// </summary>
            StartOperatingMode = 27,
            /// <summary>
            /// Allows to read the Operating Power
            /// </summary>
            OperatingPowerWatt = 34,
            /// <summary>
            /// Allows to read the Operating Power percentage
            /// </summary>
            OperatingPowerPercent = 34,
            /// <summary>
            /// Allows to read the operating pulse energy
            /// </summary>
            OperatingPulseEnergy = 36,
            /// <summary>
            /// Allows to read the actual Pulse repetition rate
            /// </summary>
            PRRMonitor = 38,
            /// <summary>
            /// Allows to read individual Alrm counters
            /// </summary>
            AlarmCounters = 70,
            /// <summary>
            /// Allows to read the temperature range
            /// </summary>
            ModuleTemperatureRange = 58,
            /// <summary>
            /// Allows to read the nominal frequency
            /// </summary>
            NominalFrequency = 59,
            /// <summary>
            /// Allows to read Critical Error counter
            /// </summary>
            CriticalErrorCounter = 95,
            /// <summary>
            /// Allows to read Critical Error code
            /// </summary>
            CriticalErrorCode = 96,
            /// <summary>
            /// Allows to read the Pulse repetition rate
            /// </summary>
            ReadPRR = 29,
            /// <summary>
            /// Allows to read number of APD modes.
            /// </summary>
            ReadTheNumberOfAPDModes = 55,
            /// <summary>
            /// Allows to read APD mode description based on index parameter
            /// </summary>
            ReadAPDModeDescription = 56,
            /// <summary>
            /// Allows to read the current APD mode index
            /// </summary>
            ReadAPDModeIndex = 68,
            /// <summary>
            /// Allows to read the maximum PrePump level
            /// </summary>
            MaximumPrePump = 63,
            /// <summary>
            /// Allows to read PrePump level
            /// </summary>
            PrePump = 65,

        }

        /// <summary>
        /// Bit positions in the status word read with code 4. UpdateStatus relies on bits 0 to 6.
        /// </summary>
        public enum eDeviceStatusBit : int
        {
            RackReflectionAlarm = 0,
            LaserModuleTemperatureAlarm = 1,
            LaserRemoteHeadTemperatureAlarm = 2,
            SystemAlarm = 3,
            MainSupply24VAlarm = 4,
            HKSupplyAlarm = 5,
            LaserEmissionReady = 6,
            /// <summary>
            /// A_FUNC: for service only
            /// </summary>
            WaringExists = 7,
            GuideLaserSafetyLimiterCircuit = 11,
            SafetyDischargeCircuit = 12
        }

        /// <summary>
        /// Parameter values for the AlarmCounters query (code 70).
        /// </summary>
        public enum eAlarmCounterType  : int
        {
            MainSupply24V = 1,
            HouseKeepingSupply24V = 2,
            System = 3,
            Temperature = 4,
            HeadTemperature = 5
        }
        #endregion
    }
}
