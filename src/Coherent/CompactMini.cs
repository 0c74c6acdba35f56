/*
 * Drives a serial-connected laser with short text commands ended by a carriage return, and
 * converts between watts and a percent setpoint. CompactMini opens the port, checks the reported
 * serial number against the configuration, then sends a fixed setup sequence. Update then polls
 * the error, mode, status, temperature and set-power replies, and CLASS_REGISTER splits each hex
 * register value into flags and an error text. STRUCT_LASER_POWERMODEL holds the model type and
 * the two-slot coefficients; with the lookup table loaded from configuration, they drive
 * Power2Watt and Watt2Power. IsNetworkError is shared state: a failed command read sets it, and
 * the connect path clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Aurora.Api;
using Aurora.Api.Devices;
using AuroraDeviceCommon.Utils;
using Config = System.Configuration.Configuration;

namespace TalnoTec.Coherent
{
    /// <summary>
    /// Calibration model: the type picks lookup table, single line or two-segment line. The A and B
    /// arrays hold slope and offset (percent = A * watt + B), index 0 for the first segment and 1
    /// for the second.
    /// </summary>
    public struct STRUCT_LASER_POWERMODEL
    {
        public eModelType _modelType;

        public double[] _paramA;
        public double[] _paramB;

        /// <summary>
        /// Copies only the first two elements of each array; a null array gives zeros and an array
        /// shorter than two throws. The arrays are always newly allocated, so later edits to the
        /// caller's arrays do not reach the model.
        /// </summary>
        public STRUCT_LASER_POWERMODEL(eModelType modelType, double[] paramA = null, double[] paramB = null)
        {
            _modelType = modelType;

            _paramA = new double[2];
            _paramB = new double[2];

            for (int i = 0; i < 2; i++)
            {
                if (paramA == null)
                {
                    _paramA[i] = 0;
                }
                else
                {
                    _paramA[i] = paramA[i];
                }

                if (paramB == null)
                {
                    _paramB[i] = 0;
                }
                else
                {
                    _paramB[i] = paramB[i];
                }
            }
        }
    }

    /// <summary>
    /// Holds the last decoded status, error and mode registers; each Set_ method overwrites only
    /// the flags it covers, from one 16-bit value.
    /// </summary>
    class CLASS_REGISTER
    {
        public STRUCT_STATUS_REGISTER m_stStatus_Regster;
        public STRUCT_ERROR_REGISTER m_stError_Register;
        public STRUCT_LASER_MODE_REGISTER m_stMode_Register;

        /// <summary>
        /// Resets all three registers and the serial number; ConnectAndInit calls it before every
        /// connect attempt so flags from an earlier session are not reported.
        /// </summary>
        public void Clear_Register()
        {
            m_stStatus_Regster = new STRUCT_STATUS_REGISTER();
            m_stError_Register = new STRUCT_ERROR_REGISTER();
            m_stMode_Register = new STRUCT_LASER_MODE_REGISTER();
            m_stStatus_Regster.SerialNumber = string.Empty;
        }

        /// <summary>
        /// Maps bits 0 to 4 onto the five status flags; higher bits are ignored. Example: 0x13
        /// (binary 10011) sets power on, laser on and emission, and clears both error flags.
        /// </summary>
        public void Set_Status_Register(Int16 sValue)
        {
            bool bValue = false;

            for (var i = 0; i <= 4; i++)
            {
                // Math.Pow(2, i) gives the mask for bit i; the largest mask used in these methods,
                // 512 for bit 9, fits in Int16.
                bValue = (sValue & Convert.ToInt16(Math.Pow(2, i))) != 0x00;

                switch (i)
                {
                    case 0: //Power On?
                        m_stStatus_Regster.bPowerOn = bValue;
                        break;
                    case 1: //Laser On?
                        m_stStatus_Regster.bLaserOn = bValue;
                        break;
                    case 2: //Error Status?
                        m_stStatus_Regster.bErrorStatus = bValue;
                        break;
                    case 3: //Fatal Error?
                        m_stStatus_Regster.bFatalError = bValue;
                        break;
                    case 4:
                        m_stStatus_Regster.bEmission = bValue;
                        break;
                }
            }
        }

        /// <summary>
        /// Same bit walk as Set_Status_Register for the five mode flags; for example 0x04 leaves
        /// only the external laser-control flag set.
        /// </summary>
        public void Set_Laser_Mode_Register(Int16 sValue)
        {
            bool bValue = false;

            for (var i = 0; i <= 4; i++)
            {
                bValue = (sValue & Convert.ToInt16(Math.Pow(2, i))) != 0x00;

                switch (i)
                {
                    case 0: //Pelvier Heating/Cooling?
                        m_stMode_Register.bPeltierCooler_HeatingCooling = bValue;
                        break;
                    case 1: //Set Laser Current Extrenal?
                        m_stMode_Register.bCurrent_Set_External = bValue;
                        break;
                    case 2: //Control Laser Externally?
                        m_stMode_Register.bLaser_Control_External = bValue;

                        break;
                    case 3: //Pulser On?
                        m_stMode_Register.bPulserOn = bValue;
                        break;
                    case 4: //VT100 ON?
                        m_stMode_Register.bVT100On = bValue;
                        break;
                }
            }
        }

        /// <summary>
        /// Decodes bits 0 to 9 into error flags and builds ErrMsg with one CR LF ended line per set
        /// bit, in bit order. Example: 0x0081 sets bits 0 and 7, giving the Peltier
        /// over-temperature line followed by the diode over-temperature line.
        /// </summary>
        public void Set_Error_Register(Int16 sValue)
        {
            bool bValue = false;

            // ErrMsg is rebuilt on every call, so bits that have cleared drop out of the text.
            m_stError_Register.ErrMsg = string.Empty;
            for (var i = 0; i <= 9; i++)
            {
                bValue = (sValue & Convert.ToInt16(Math.Pow(2, i))) != 0x00;

                switch (i)
                {
                    case 0: //Peltier Cooler Over Temp?
                        m_stError_Register.bPeltier_Cooler_Over_Temp = bValue;
                        if (bValue) m_stError_Register.ErrMsg += $"Perltier Cooler : Over Temperature\r\n";
                        break;
                    case 1: //Peltier Cooler Under Temp?
                        m_stError_Register.bPeltier_Cooler_Under_Temp = bValue;
                        if (bValue) m_stError_Register.ErrMsg += $"Peltier Cooler : Under Temperature\r\n";
                        break;
                    case 2: //Fiber Over Temp?
                        m_stError_Register.bFiber_Over_Temp = bValue;
                        if (bValue) m_stError_Register.ErrMsg += $"Fiber Over Temperature\r\n";
                        break;
                    case 3: //Fiber Plug Control Error(?)
                        m_stError_Register.bFiber_Plug_Control_Error = bValue;
                        if (bValue) m_stError_Register.ErrMsg += $"Fiber Plug Control Error\r\n";
                        break;
                    case 4: //Error During Laser On?
                        m_stError_Register.bError_During_Laser_On = bValue;
                        if (bValue) m_stError_Register.ErrMsg += $"Error During Laser Error\r\n";
                        break;
                    case 5: //Temp Over 40
                        m_stError_Register.bPeltier_Cooler_Temp_Upper_40 = bValue;
                        if (bValue) m_stError_Register.ErrMsg += $"Over Temp Peltier Cooler : Temp > 40℃\r\n";
                        break;
                    case 6: //Temp under 10
                        m_stError_Register.bPeltier_Cooler_Temp_Under_10 = bValue;
                        if (bValue) m_stError_Register.ErrMsg += $"Under Temp Peltier Cooler : Temp < 10℃\r\n";
                        break;
                    case 7: //Diode Temp
                        m_stError_Register.bOver_Temp_Diode = bValue;
                        if (bValue) m_stError_Register.ErrMsg += $"Over Temp Diode : Temp > 48℃\r\n";

                        break;
                    case 8:
                        m_stError_Register.bUnder_Temp_Diode = bValue;
                        if (bValue) m_stError_Register.ErrMsg += $"Under Temp Diode : Temp < 5℃\r\n";
                        break;
                    case 9:
                        m_stError_Register.bUSB_Interface_Broken = bValue;
                        if (bValue) m_stError_Register.ErrMsg += $"USB Interface Broken While Operation\r\n";
                        break;
                }
            }
            // Removes the last two characters, the CR LF after the final line; skipped when no bit
            // is set so the length passed is never negative.
            if (m_stError_Register.ErrMsg.Length != 0)
                m_stError_Register.ErrMsg = Utils.StrLeft(m_stError_Register.ErrMsg, m_stError_Register.ErrMsg.Length - 2);

        }
    }

    /// <summary>
    /// Serial driver for the laser built on SerialConn. Connect stores the configuration that
    /// ConnectAndInit, Reconnect and LoadLaserCalibrationData read, so Connect must be called
    /// before them.
    /// </summary>
    internal class CompactMini : SerialConn, ILaserCompact
    {
        #region..Commands
        /// <summary>
        /// Laser_CMD_Send appends the carriage return to each command. The set-power command is
        /// followed by the setpoint in tenths of a percent, for example Sti375 for 37.5%.
        /// </summary>
        public const string CMD_SetLaserPower = "Sti";                       // "S" means fixed
        public const string CMD_GetInternalSetPower = "Rdk";
        public const string CMD_GetSerialNumber = "Rdn";
        public const string CMD_SetPowerOff = "Stp0";
        public const string CMD_SetPowerOn = "Stp1";
        public const string CMD_SetVT100ModeOff = "Wrv0";
        public const string CMD_SetVT100ModeOn = "Wrv1";
        public const string CMD_SourceForLaserControlByInternal = "Wrml0";   // 0: Internal      1: External
        public const string CMD_SourceForLaserControlByExternal = "Wrml1";   // 0: Internal      1: External
        public const string CMD_SourceForPresettingLaserCurrentByInternal = "Wrmc0";   // 0: Internal      1: External
        public const string CMD_SourceForPresettingLaserCurrentByExternal = "Wrmc1";   // 0: Internal      1: External
        public const string CMD_GetLaserMode = "Rdm";
        public const string CMD_ResetError = "Str";
        public const string CMD_GetErrorRegister = "Rde";
        public const string CMD_GetStatusRegister = "Rdx";
        public const string CMD_GetTemperature = "Rdh";
        #endregion..

        #region..Private Members
        private SerialConnConfig _connConfig = null;  //.. Set in Connect Method
        private LaserCompactMiniConfig _rawConfig = null;
        /// <summary>
        /// Active conversion model; it starts as LUT with zero coefficients and is overwritten from
        /// configuration by LoadLaserCalibrationData.
        /// </summary>
        public STRUCT_LASER_POWERMODEL stPowerModel;
        /// <summary>
        /// Lookup table of (percent, watt) pairs in configuration order, searched linearly in both
        /// conversion directions.
        /// </summary>
        public List<(double, double)> _powerCalData = new List<(double, double)>();
        private bool _isSimul = false;
        public double LaserTargetPower { get; set; }
        public bool NeedConfigSave { get; set; } = false;
        public bool IsNetworkError { get; private set; } = false;
        public bool IsLaserError { get; private set; } = false;
        /// <summary>
        /// ASCII carriage return; it ends each command and is passed to ReadExisting as the reply
        /// terminator.
        /// </summary>
        const int asciiCR = 13;
        /// <summary>
        /// Register snapshot written by Update and SetOutputPower and returned by the Get...Info
        /// methods.
        /// </summary>
        public CLASS_REGISTER m_Register = new CLASS_REGISTER();
        #endregion..

        /// <summary>
        /// Starts with a LUT model; the real coefficients and table arrive only when ConnectAndInit
        /// loads the configuration.
        /// </summary>
        public CompactMini(string deviceId, bool isSimul = false) : base(deviceId, isSimul, null)
        {
            stPowerModel = new STRUCT_LASER_POWERMODEL(eModelType.LUT);
            _isSimul = isSimul;
        }

        bool ILaserCompact.IsConnected()
        {
            return base.IsConnected();
        }
        /// <summary>
        /// Keeps the whole config for serial number and calibration, and its connection part for
        /// Open. A ConnConfig that is not a SerialConnConfig gives null here.
        /// </summary>
        public int Connect(LaserCompactMiniConfig conn)
        {
            _connConfig = conn.ConnConfig as SerialConnConfig;
            _rawConfig = conn;
            return ConnectAndInit();
        }

        /// <summary>
        /// Calibration is reloaded and registers cleared before the port check, so an already open
        /// port returns success with fresh calibration but without checking the serial number
        /// again. A new open reads the serial number; an empty configured number adopts the reply
        /// and sets NeedConfigSave. Any exception ends as NetErrorSendCommand with IsNetworkError
        /// set.
        /// </summary>
        public int ConnectAndInit()
        {
            try
            {
                LoadLaserCalibrationData();
                m_Register.Clear_Register();

                if (IsPortOpen())
                {
                    return (int)ErrorConst.None;
                }

                bool bInitRes = false;
                int iRes = Open(_connConfig);
                if (iRes == (int)ErrorConst.None)
                {
                    // A failure from before this connect must not fail the new init sequence.
                    IsNetworkError = false;
                    string SN = Laser_CMD_Send(CMD_GetSerialNumber);

                    if (String.IsNullOrEmpty(_rawConfig.SerialNumber))
                    {
                        _rawConfig.SerialNumber = SN;
                        NeedConfigSave = true;
                    }

                    // Contains rather than equality lets the reply carry extra text around the
                    // number. An empty reply from a failed read always takes the mismatch path,
                    // which closes the port and returns DeviceNotFound.
                    if ((SN.Length > 0) && (SN.Contains(_rawConfig.SerialNumber)))
                    {
                        m_Register.m_stStatus_Regster.SerialNumber = _rawConfig.SerialNumber;
                        bInitRes = LaserInit();
                    }
                    else
                    {
                        Close();
                        Log.E($"SN mismatch: {_rawConfig.SerialNumber} ≠ {SN}", "ConnectAndInit");
                        bInitRes = false;
                    }
                }

                if (bInitRes)
                {
                    IsNetworkError = false;
                    return (int)ErrorConst.None;
                }
                else
                {
                    IsNetworkError = true;
                    return (int)ErrorConst.DeviceNotFound;
                }
            }
            catch
            {
                IsNetworkError = true;
                return (int)ErrorConst.NetErrorSendCommand;
            }
        }

        /// <summary>
        /// Clears only the laser-error flag; IsNetworkError stays until ConnectAndInit resets it
        /// after a successful open.
        /// </summary>
        public int Disconnect()
        {
            IsLaserError = false;
            return Close();
        }

        /// <summary>
        /// A failed close is only logged and the connect attempt runs anyway; ConnectAndInit
        /// returns early if the port is still open.
        /// </summary>
        public int Reconnect()
        {
            if (Disconnect() != (int)ErrorConst.None)
            {
                Log.E("Reconnect: Port Close is failed", "Reconnect");
            }

            return ConnectAndInit();
        }

        /// <summary>
        /// The trimmed reply must be exactly OK; an empty reply from a failed read is logged as a
        /// failed reset.
        /// </summary>
        public void ErrorReset()
        {
            if (Laser_CMD_Send(CMD_ResetError) != "OK")
                Log.E("Error Reset Fail", "ErrorReset");
        }

        /// <summary>
        /// Skips sending when the cached setpoint already equals the request. Otherwise it sends
        /// the setpoint, waits 10 ms and reads it back. It returns true only when the read-back
        /// matches; if the read fails, the cached value stays unchanged and the result is false.
        /// </summary>
        public bool SetOutputPower(double powerPerc)
        {
            //.. Round콛드가 part가 0.5이상일때 1로 올림하여 계산되어 power가 확 증가되는 문제 있음. 
            //.. 따라서, Round(*, 1) 인자를 추가하여 소수점 첫째짜리까지 값을 유지하게 하고 *10해주어 정수화 하는 방식으로 Round함수 고유 방식 문제 회피
            int iValue = (int)(Math.Round(powerPerc, 1) * 10);

            if (m_Register.m_stStatus_Regster.PowerValue == iValue) return true; //.. 일치하면 굳이 내부 파워를 설정하지 말자!

            Laser_CMD_Send(string.Format("{0}{1}", CMD_SetLaserPower, iValue));
            Thread.Sleep(10);

            string sRes = Laser_CMD_Send(CMD_GetInternalSetPower);
            if (sRes != string.Empty)
            {
                if (int.TryParse(sRes, out var iRes))
                {
                    m_Register.m_stStatus_Regster.PowerValue = iRes;
                }
            }

            return m_Register.m_stStatus_Regster.PowerValue == iValue;
        }

        #region..Private Methods
        /// <summary>
        /// Returns the reply with CR, LF and spaces trimmed at both ends, or an empty string on a
        /// read failure, so callers treat empty as no data.
        /// </summary>
        private string Laser_CMD_Send(string strCMD)
        {
            string sCommand = strCMD + Convert.ToChar(asciiCR);

            // On a read failure IsNetworkError stays set until ConnectAndInit opens the port
            // again, so LaserInit reports failure if any command in its sequence failed.
            if (!ReadExisting(sCommand, out var strRes, Convert.ToChar(asciiCR)))
            {
                IsNetworkError = true;
                return string.Empty;
            }

            return strRes.Trim("\r\n ".ToCharArray());
        }

        /// <summary>
        /// Sends the setup sequence: power off, VT100 off, laser-control source, internal current
        /// preset source, then a mode read. Replies are not checked; only the network flag decides
        /// the result. With the local flag fixed at false, the external laser-control command is
        /// the one sent.
        /// </summary>
        private bool LaserInit()
        {
            bool bExternalControl = false;

            Laser_CMD_Send(CMD_SetPowerOff);
            Laser_CMD_Send(CMD_SetVT100ModeOff);

            if (bExternalControl) Laser_CMD_Send(CMD_SourceForLaserControlByInternal);
            else Laser_CMD_Send(CMD_SourceForLaserControlByExternal);

            Laser_CMD_Send(CMD_SourceForPresettingLaserCurrentByInternal);
            // The mode reply is discarded here; Update decodes the mode register later.
            Laser_CMD_Send(CMD_GetLaserMode);

            return !IsNetworkError;
        }
        #endregion..

        #region..Implement Get Laser Attributes Methods

        /// <summary>
        /// These getters return the register values last decoded by Update.
        /// </summary>
        public STRUCT_LASER_MODE_REGISTER GetLaserModeInfo()
        {
            return m_Register.m_stMode_Register;
        }

        public STRUCT_STATUS_REGISTER GetLaserStatusInfo()
        {
            return m_Register.m_stStatus_Regster;
        }

        public STRUCT_ERROR_REGISTER GetLaserErrMsgInfo()
        {
            return m_Register.m_stError_Register;
        }

        /// <summary>
        /// Copies the model type and coefficients from configuration, then rebuilds the table. A
        /// count other than 1001 is only warned about. Keys use double.Parse under the current
        /// culture; a bad key throws and is logged, and the table keeps the entries added before
        /// it. A null configuration throws before the table is cleared, so the old data stays.
        /// </summary>
        public void LoadLaserCalibrationData()
        {
            try
            {
                stPowerModel._modelType = (eModelType)_rawConfig.ModelType;
                stPowerModel._paramA[0] = _rawConfig.ModelParamA0;
                stPowerModel._paramB[0] = _rawConfig.ModelParamB0;
                stPowerModel._paramA[1] = _rawConfig.ModelParamA1;
                stPowerModel._paramB[1] = _rawConfig.ModelParamB1;

                _powerCalData.Clear();

                if (_rawConfig.PowerValue.Count != 1001)
                {
                    Log.W($"Total No. of Config's Power Measure Data is not equal to 1001!: ${_rawConfig.PowerValue.Count}", "LoadLaserCalibrationData");
                }

                foreach (var item in _rawConfig.PowerValue)
                {
                    _powerCalData.Add((double.Parse(item.Key), item.Value));
                }
            }
            catch (Exception ex)
            {
                Log.W($"LoadLaserCalibrationData() is failed: " + ex.Message, "LoadLaserCalibrationData");
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a caller's changes alter later conversions.
        /// </summary>
        public List<(double, double)> GetPowerCalData()
        {
            return _powerCalData;
        }

        /// <summary>
        /// Converts with the active model type.
        /// </summary>
        public double Watt2Power(double watt)
        {
            return Watt2PowerLogic(watt, stPowerModel._modelType);
        }

        /// <summary>
        /// Picks the formula by calibType but still uses the active model's coefficients and table.
        /// </summary>
        public double Watt2Power(double watt, eModelType calibType)
        {
            return Watt2PowerLogic(watt, calibType);
        }

        /// <summary>
        ///  Task에서 Laser 출력은 Percentage를 지정한다.
        ///  Task Logic에서는 Watt출력을 지정하는 코드가 산재하므로, Watt을 Percentage로
        ///  변환하는 코드가 필요. 그 기능을 제공한다. Q Switch는 pulse에 따라 출력 power가
        ///  다른 경우가 있다.
        /// </summary>
        /// <returns>watt</returns>
        public double Power2Watt(double powerPerc)
        {
            // An empty table returns 0 for every model, including the linear ones that do not use
            // it.
            if (_powerCalData.Count == 0) return 0.0;
            try
            {
                double retWatt = 0;

                // Each case inverts the matching formula in Watt2PowerLogic. Negative results are
                // clamped to 0, but no upper limit is applied.
                switch (stPowerModel._modelType)
                {
                    // LUT takes the watt of the table entry nearest in percent, the inverse of
                    // the search in Watt2PowerLogic.
                    case eModelType.LUT:
                        {
                            // Strict less-than keeps the first of equally close entries. Because
                            // the search starts at 10000, an entry farther away than that never
                            // matches, and 0 W is returned.
                            double err_min = 10000.0;
                            foreach (var item in _powerCalData)
                            {
                                if (Math.Abs(item.Item1 - powerPerc) < err_min)
                                {
                                    retWatt = item.Item2;
                                    err_min = Math.Abs(item.Item1 - powerPerc);
                                }
                            }
                            break;
                        }
                    // A _paramA[0] of 0 gives infinity or NaN rather than an exception.
                    case eModelType.Lin1Seg:
                        {
                            // Example: A0 = 2, B0 = 4 and 50% give (50 - 4) / 2 = 23 W.
                            retWatt = (powerPerc - stPowerModel._paramB[0]) / stPowerModel._paramA[0];
                            break;
                        }
                    case eModelType.Lin2Seg:
                        {
                            // Segments are split by percent at 50% here; Watt2PowerLogic converts
                            // the same 50% into a watt threshold.
                            if (powerPerc < 50.0)
                            {
                                retWatt = (powerPerc - stPowerModel._paramB[0]) / stPowerModel._paramA[0];
                            }
                            else
                            {
                                retWatt = (powerPerc - stPowerModel._paramB[1]) / stPowerModel._paramA[1];
                            }

                            break;
                        }
                }

                if (retWatt < 0)
                {
                    retWatt = 0;
                }

                return retWatt;
            }
            catch (Exception ex)
            {
                Log.E("Exception: " + ex.Message, "Power2Watt");
                return 0.0;
            }
        }

        /// <returns>power물리적 단위 1%, 0.1W</returns>
        private double Watt2PowerLogic(double watt, eModelType modelType)
        {
            // Maps watts to percent with the chosen model, clamps the result to 0..100 and rounds
            // it to one decimal. Exceptions are logged and give 0.
            try
            {
                //근래 펌웨어는 화면에 settig된 power가 저장된다. Jitter계산상으로 1%단위 controling이 필요하므로
                //소수점 첫째자리까지 power값을 사용하겠다. 1% = 0.1W 
                double pwr = 0;

                switch (modelType)
                {
                    case eModelType.LUT:     //Look up table
                        {
                            double diff;
                            // target 값

                            double err_min = 10000.0;
                            double n_target = 0;
                            foreach (var item in _powerCalData)
                            {
                                // Searches by watt and takes the percent key of the nearest entry;
                                // ties keep the earlier entry and an empty table leaves 0.
                                diff = Math.Abs(item.Item2 - watt);

                                if (diff < err_min)
                                {
                                    n_target = item.Item1;
                                    err_min = diff;
                                }
                            }

                            pwr = n_target;
                            break;
                        }
                    case eModelType.Lin1Seg:
                        {
                            // Example: A0 = 2, B0 = 4 and 23 W give 2 * 23 + 4 = 50%.
                            pwr = stPowerModel._paramA[0] * watt + stPowerModel._paramB[0];
                            break;
                        }
                    case eModelType.Lin2Seg:
                        {
                            const double highLevelPower = 50.0;
                            // Watt value at which the second line reaches 50%. Example: A1 = 1.5
                            // and B1 = 5 give (50 - 5) / 1.5 = 30 W, so 20 W uses segment one and
                            // 40 W gives 1.5 * 40 + 5 = 65%.
                            double thresholdWatt = (highLevelPower - stPowerModel._paramB[1]) / stPowerModel._paramA[1];

                            if (watt < thresholdWatt)
                            {
                                pwr = stPowerModel._paramA[0] * watt + stPowerModel._paramB[0];
                            }
                            else
                            {
                                pwr = stPowerModel._paramA[1] * watt + stPowerModel._paramB[1];
                            }
                            break;
                        }
                }

                // 보정된 Power가 [0~100] 범위를 넘지않도록 한다.
                if (pwr < 0.0)
                    pwr = 0.0;
                else if (pwr > 100.0)
                    pwr = 100.0;

                // Rounds after the clamp; for example 37.46 returns 37.5.
                return Math.Round(pwr, 1);
            }
            catch (Exception ex)
            {
                Log.E("Exception: " + ex.Message, "Watt2PowerLogic");
                return 0.0;
            }
        }

        /// <summary>
        ///
        /// Watt로 레이져출력이 Setting되지만 EEPROM을 저장하면 Watt 값이 refresh후에는 Power(%) 
        /// 로만 evaluation 되어 보여지는 것을 적절히 대처하기 위해.
        /// 
        /// COHERENT사 경우 (Power, Watt) 교정 방식이 3 종류 존재한다
        /// 1. LUT 방식: Power 1000개 vs Watt 1000개의 Table 보관하며 Watt로 지정하여 이 Table 수치에 최근접한 Power로 설정
        /// 2. 1차수 선형 방식 (Linear 방식): Power = gWatt * Watt + get_uiPowerB
        /// 3. 2 Segment 1차수 선형 방식 (Lin2Seg 방식): PowerS1 = g_dWatt_S1 * Watt + gPowerB_S1 (Watt < 임계점), PowerS2 = g_dWatt_S2 * Watt + gPowerB_S2 (Watt > 임계점)
        /// </summary>
        public void SetLaserPowerCalibMethod(string powerCalibMethod)
        {
            // Names are compared exactly, case-sensitively, with the enum names, and the current
            // name returns at once. Linear models are accepted only when A0 is at least 0.3 for
            // one segment or 0.5 for two; otherwise the model stays as it is. The change is made
            // only in memory: LoadLaserCalibrationData, run on every ConnectAndInit, restores the
            // configured type.
            if (string.Equals(powerCalibMethod, stPowerModel._modelType.ToString()))
            {
                return;
            }

            if (powerCalibMethod == eModelType.LUT.ToString())
            {
                stPowerModel._modelType = eModelType.LUT;
            }
            else if (powerCalibMethod == eModelType.Lin1Seg.ToString())
            {
                if (stPowerModel._paramA[0] < 0.3)
                {
                    Log.W("Please check the Laser calib. status. Perhaps, there is no calibration model", "SetLaserPowerCalibMethod");
                }
                else stPowerModel._modelType = eModelType.Lin1Seg;
            }
            else if (powerCalibMethod == eModelType.Lin2Seg.ToString())
            {
                if (stPowerModel._paramA[0] < 0.5)
                {
                    Log.W("Please check the Laser calib. status. Perhaps, there is no calibration model", "SetLaserPowerCalibMethod");
                }
                else stPowerModel._modelType = eModelType.Lin2Seg;
            }
            else
            {
                Log.E("Not supported CalibMethod: " + powerCalibMethod, "SetLaserPowerCalibMethod");
            }
        }

        /// <summary>
        /// Returns the enum name, the same text SetLaserPowerCalibMethod compares against.
        /// </summary>
        public string GetLaserPowerCalibMethod()
        {
            return stPowerModel._modelType.ToString();
        }


        #endregion..

        /// <summary>
        /// Polls in a fixed order with 10 ms pauses: error, mode, status, temperature and set
        /// power. An empty reply skips that register and keeps its last values; the failed read
        /// also sets IsNetworkError through Laser_CMD_Send. Register replies are hex and have the h
        /// removed before parsing.
        /// </summary>
        public void Update()
        {
            Int16 sRes = 0;
            string sRet = Laser_CMD_Send(CMD_GetErrorRegister);
            if (sRet != string.Empty)
            {
                sRes = Utils.Hex2short(sRet.Replace("h", string.Empty));
                // A positive register value marks the laser as in error; Disconnect clears this
                // flag.
                IsLaserError = sRes > 0;
                m_Register.Set_Error_Register(sRes);
            }

            Thread.Sleep(10);
            sRet = Laser_CMD_Send(CMD_GetLaserMode);
            if (sRet != string.Empty)
            {
                sRes = Utils.Hex2short(sRet.Replace("h", string.Empty));
                m_Register.Set_Laser_Mode_Register(sRes);
            }

            Thread.Sleep(10);
            sRet = Laser_CMD_Send(CMD_GetStatusRegister);
            if (sRet != string.Empty)
            {
                sRes = Utils.Hex2short(sRet.Replace("h", string.Empty));
                m_Register.Set_Status_Register(sRes);
            }

            Thread.Sleep(10);
            sRet = Laser_CMD_Send(CMD_GetTemperature);
            if (sRet != string.Empty)
            {
                // Temperature and set power come back as decimal integers; an unparsable reply
                // keeps the old value.
                if (int.TryParse(sRet, out int iRes)) m_Register.m_stStatus_Regster.Temp = iRes;
            }

            Thread.Sleep(10);
            sRet = Laser_CMD_Send(CMD_GetInternalSetPower);
            if (sRet != string.Empty)
            {
                if (int.TryParse(sRet, out int iRes)) m_Register.m_stStatus_Regster.PowerValue = iRes;
            }
        }
    }
}
