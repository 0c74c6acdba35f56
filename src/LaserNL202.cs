/*
 * Drives a laser over a serial port with text commands and keeps the last values it read in an
 * NL202Status cache; in simulation mode it fills that cache with random values and changes it
 * directly instead. Setters and run/stop calls turn a SendParam and a number into a command string
 * in GetSendCommand, then send it through SetLaserParam. Queries go through GetLaserParam, which
 * sends a GetReadCommand string, reads the reply and parses it into the cache. The Get* accessors
 * only return cached fields, so a value is current only after its GetLaserParam call. Sends made
 * through SetLaserParam and every GetLaserParam query hold one static named mutex, so callers and
 * instances take turns on the port.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Aurora.Api.Devices;

namespace TalnoTec
{
    /// <summary>
    /// Builds ILaser on SerialConn, whose Open, Close, IsConnected, Read and Write it calls for the
    /// port. _IsSimul is set once in the constructor and decides, in every method that checks it,
    /// whether the port is used at all.
    /// </summary>
    internal class LaserNL202 : SerialConn, ILaser
    {
        private bool _IsSimul = false;
        /// <summary>
        /// isSimul also goes to the base. In simulation the cache starts with State -1, which
        /// matches none of the 0–3 codes the status getters test, until RunLaser or StopLaser set 1
        /// or 0.
        /// </summary>
        public LaserNL202(string deviceid, bool isSimul) : base(deviceid, isSimul, null)
        {
            _IsSimul = isSimul;
            if (_IsSimul)
            {
                _NL202Status.State = -1;
                _NL202Status.AttenTrans = new Random().NextDouble();
                // Each field gets a fresh Random. Next(0, 2) yields 0 or 1 because the upper bound
                // is exclusive, which matches the two-valued modes; Next(0, 10) yields 0 to 9.
                _NL202Status.BurstCount = new Random().Next(0, 2);
                _NL202Status.BurstMode = new Random().Next(0, 2);
                _NL202Status.EnergyLevel = new Random().Next(0, 10);
                _NL202Status.FaultCode = new Random().Next(0, 100);
                // The message is built from the code just drawn, so GetLastError returns a
                // matching pair.
                _NL202Status.FaultMsg = "Random Fault Message : " + _NL202Status.FaultCode.ToString();
                _NL202Status.PumpLevel = new Random().NextDouble();
                _NL202Status.QSWAdjustDelay = new Random().Next(0, 10);
                _NL202Status.RepetitionRate = new Random().Next(0, 10);
                _NL202Status.ShotCount = new Random().Next(0, 10);
                _NL202Status.SyncMode = new Random().Next(0, 2);
                // NextDouble is below 1, so both simulated temperatures fall in the range from 0
                // to below 20.
                _NL202Status.Temperature_SH1 = new Random().NextDouble() * 20.0;
                _NL202Status.Temperature_TTec1 = new Random().NextDouble() * 20.0;
                _NL202Status.WaveLength = new Random().Next(0, 10);
            }
        }

        /// <summary>
        /// These values are the nTarget indices used by GetData and GetLaserParam(int), and
        /// GetReadCommand and the parse switch use the same order. NL202_Get_MaxCnt only bounds the
        /// range and has no command.
        /// </summary>
        public enum ReadParam
        {
            //< Common Command
            NL202_Get_State = 0,        //< 현재 Laser 상태(동작/정지/초기화)
            NL202_Get_FaultCode,        //< 현재 Laser 오류 Code 읽음
            NL202_Get_FaultMsg, //< 현재 Laser 오류 Msg 읽음
                                //< Laser 세부 Command
            NL202_Get_PumpLevel,    //< pump Energy 상태 읽음
            NL202_Get_Wavelenth,//< 현재 Laser 파장 읽음
            NL202_Get_EnergyLevel,//< 현재 Laser Energy 세기 읽음
            NL202_Get_TTec1,        //< TEC 1 온도
            NL202_Get_BurstMode,//< 버스트 상태 읽음
            NL202_Get_QSWAdjDelay,//< RQW 상태 읽음
            NL202_Get_BurstLenth,//< 버스트 개수 읽음
            NL202_Get_SyncMode, //< SyncMode 읽음
            NL202_Get_SH1Temp,
            NL202_Get_AttnTrans,//< Attn 투과 값 읽음
            NL202_Get_RepetitionRate,   //< 반복주파수 읽음
            NL202_Get_ShotCnt,  //< 썻던 SHOT 개수 읽음
            NL202_Get_MaxCnt            //< 최대값 의미
        };

        /// <summary>
        /// NL202_Set_MaxCnt bounds SetLaserParam(int). A value that its case in GetSendCommand does
        /// not accept produces an empty string, and therefore a failed send.
        /// </summary>
        public enum SendParam
        {
            NL202_Set_Run = 0, //< 현재 Laser Diode 동작
            NL202_Set_Stop, //< 현재 Laser Diode 정지
            NL202_Set_ResetFAULT,   //< 현재 Laser 오류 초기화
                                    //< Laser 세부 Command
            NL202_Set_OutLev,   //< 상태 조절
            NL202_Set_PumpLevel,//< Pump 에너지 조절
            NL202_Set_Wavelength,//< 파장 조절
            NL202_Set_BurstMode,//< 버스트 모드 온오프
            NL202_Set_Burstlenth,   //< 버스트 갯수
            NL202_Set_TriggerBurst, //< 버스트 시작 트리거
            NL202_Set_AdjDelay, //< RQW ON조절
            NL202_Set_TTec1,    //< TEC 1 온도
            NL202_Set_SyncMode, //< SyncMode 변경
            NL202_Set_SH1Temp,
            NL202_Set_AttnTrans,//< Attn 값 조절
            NL202_Set_RepetitionRate,//< 반복주파수 조절
            NL202_Set_MaxCnt    //< 최대값 의미
        };

        /// <summary>
        /// Opens only when not yet connected and PortNum lies in 0..MAX_PORT_NUMBER, and then
        /// returns the base Open result. An already open port returns 0 without reopening. A closed
        /// connection with PortNum 17 returns FAIL. Simulation returns before Config is touched.
        /// </summary>
        public int Open(LaserConfig Config)
        {
            if (_IsSimul)
                return 0;

            var conf = Config.SerialConfig;

            if (!IsConnected())
                if (conf.PortNum >= 0 && conf.PortNum <= MAX_PORT_NUMBER)
                    return Open(conf);
            return IsConnected() ? 0 : FAIL;
        }

        public void DisConnect()
        {
            if (_IsSimul)
                return;
            Close();
        }

        public bool GetConnected()
        {
            return IsConnected();
        }
        /// <summary>
        /// nTarget is a SendParam index; returns 0, or FAIL when the index has no command.
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            // The int value widens to double and GetSendCommand truncates it back. In simulation
            // SetLaserParam returns true, so this returns 0 for any index.
            return SetLaserParam(nTarget, value) ? 0 : FAIL;
        }
        /// <summary>
        /// nTarget is a ReadParam index: reads it from the laser and returns the cached value, or ""
        /// when the index is out of range.
        /// </summary>
        public string GetData(int nTarget)
        {
            // A failed or out-of-range read returns "" rather than a stale cached value. A read
            // that got no bytes still counts as success and returns whatever the cache holds.
            if (!GetLaserParam(nTarget))
                return "";
            switch ((ReadParam)nTarget)
            {
                // Coded fields come back as their numbers, for example "1" for Running, or "0" for
                // a 1064 nm wavelength.
                case ReadParam.NL202_Get_State: return GetState().ToString();
                case ReadParam.NL202_Get_FaultCode: return _NL202Status.FaultCode.ToString();
                case ReadParam.NL202_Get_FaultMsg: return _NL202Status.FaultMsg;
                case ReadParam.NL202_Get_PumpLevel: return GetPumpLevel().ToString();
                case ReadParam.NL202_Get_Wavelenth: return GetWaveLength().ToString();
                case ReadParam.NL202_Get_EnergyLevel: return GetEnergyLevel().ToString();
                case ReadParam.NL202_Get_TTec1: return GetTemperature(0).ToString();
                case ReadParam.NL202_Get_BurstMode: return GetBurstMode().ToString();
                case ReadParam.NL202_Get_QSWAdjDelay: return GetQSWadjDelay().ToString();
                case ReadParam.NL202_Get_BurstLenth: return GetBurstCount().ToString();
                case ReadParam.NL202_Get_SyncMode: return GetSyncMode().ToString();
                case ReadParam.NL202_Get_SH1Temp: return GetTemperature(1).ToString();
                case ReadParam.NL202_Get_AttnTrans: return GetAttTrans().ToString();
                case ReadParam.NL202_Get_RepetitionRate: return GetRepetitionRate().ToString();
                case ReadParam.NL202_Get_ShotCnt: return GetShotCnt().ToString();
            }
            // For indices 0–14 every value has a case above, and GetLaserParam already rejected
            // the rest.
            return "";
        }
        public int LaserOn()
        {
            // The RunLaser result is dropped, so this returns 1 whether or not the command was
            // sent.
            RunLaser();
            return 1;
        }
        public int LaserOff()
        {
            StopLaser();
            return 1;
        }
        public int PilotLaserOn()
        {
            // Sends nothing to the laser.
            return 1;
        }
        public int PilotLaserOff()
        {
            return 1;
        }
        /// <summary>
        /// The status getters read State (0 Idle, 1 Running, 2 Error, 3 NotInitialized) and, for
        /// the error, FaultCode from the laser.
        /// </summary>
        public bool GetInitCommunication()
        {
            // Refreshes State first. A NotInitialized reply or a closed port gives false. If the
            // query fails, the previously cached State decides.
            GetLaserParam(ReadParam.NL202_Get_State);
            return IsConnected() && GetState() != 3;
        }
        public bool GetEmissionStatus()
        {
            GetLaserParam(ReadParam.NL202_Get_State);
            // True only for Running (1).
            return GetState() == 1;
        }
        public bool GetLaserReady()
        {
            GetLaserParam(ReadParam.NL202_Get_State);
            // Idle and Running count as ready; Error, NotInitialized and the simulation's initial
            // -1 do not.
            return GetState() == 0 || GetState() == 1;
        }
        public bool GetLaserError()
        {
            // These are two separate queries, each taking the mutex on its own, so State and
            // FaultCode can come from different moments. Either one can signal an error.
            GetLaserParam(ReadParam.NL202_Get_State);
            GetLaserParam(ReadParam.NL202_Get_FaultCode);
            return GetState() == 2 || _NL202Status.FaultCode != 0;
        }
        public bool GetWariningStatus()
        {
            // This method and the pilot, control-mode, power and set-bit accessors below return
            // fixed values without touching the port.
            return false;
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

        public int RS232_ReadBytes(ref byte[] readBuff, int size)
        {
            // size is not passed on; Read fills readBuff, and GetLaserParam treats the returned
            // number as the reply length.
            return Read(readBuff);
        }

        public int RS232_SendBuf(byte[] sendBuff, int length)
        {
            // Maps the base Write bool to this class's int convention: 0 for success, FAIL (-1)
            // otherwise.
            if (Write(sendBuff, length) == true)
            {
                return 0;
            }
            else
            {
                return FAIL;
            }
        }

        public int RS232_SendByte(byte sendByte)
        {
            byte[] buf = new byte[1];
            buf[0] = sendByte;
            return RS232_SendBuf(buf, 1);
        }

        /// <summary>
        /// An empty command string means the index or value has no command; nothing is written
        /// then, and FAIL is returned.
        /// </summary>
        public int RS232_SendString(SendParam index, double dValue = 0.0d)
        {
            var str = GetSendCommand(index, dValue);
            if (str.Length > 0)
            {
                // The literals in GetSendCommand are ASCII, so each character becomes one byte.
                byte[] sendbyte = System.Text.Encoding.UTF8.GetBytes(str);
                return RS232_SendBuf(sendbyte, sendbyte.Length);
            }
            else
                return FAIL;
        }

        /// <summary>
        /// Query form. GetLaserParam does not check its return value and reads a reply either way.
        /// </summary>
        public int RS232_SendString(ReadParam index)
        {
            var str = GetReadCommand(index);
            if (str.Length > 0)
            {
                byte[] sendbyte = Encoding.UTF8.GetBytes(str);
                return RS232_SendBuf(sendbyte, sendbyte.Length);
            }
            else
                return FAIL;
        }
        /// <summary>
        /// Every command has the form /?EXE/name, optionally followed by /argument, and ends in CR
        /// LF. Numeric arguments are cast to int, so 45.7 becomes 45 and -0.5 becomes 0. Coded
        /// arguments accept only the listed codes; any other code breaks out to the empty string.
        /// </summary>
        public string GetSendCommand(SendParam index, double dValue)
        {
            switch (index)
            {
                case SendParam.NL202_Set_Run:
                    return "/?EXE/Run\r\n";
                case SendParam.NL202_Set_Stop:
                    return "/?EXE/Stop\r\n";
                case SendParam.NL202_Set_ResetFAULT:
                    return "/?EXE/ResetFAULT\r\n";
                case SendParam.NL202_Set_OutLev:
                    // These codes match the EnergyLevel parse: 0 OFF, 1 Adjustment, 2 Maximum. A 3
                    // gives "".
                    if ((int)dValue == 0)
                        return "/?EXE/SetOutLev/OFF\r\n";
                    else if ((int)dValue == 1)
                        return "/?EXE/SetOutLev/Adjustment\r\n";
                    else if ((int)dValue == 2)
                        return "/?EXE/SetOutLev/Maximum\r\n";
                    break;
                case SendParam.NL202_Set_PumpLevel:
                    return "/?EXE/SetPumpLevel/" + (int)dValue + "\r\n";
                case SendParam.NL202_Set_Wavelength:
                    // 0 is 1064 nm and 1 is 532 nm, the same mapping GetLaserParam applies when
                    // reading.
                    if ((int)dValue == 0)
                        return "/?EXE/SetWavelength/1064nm\r\n";
                    else if ((int)dValue == 1)
                        return "/?EXE/SetWavelength/532nm\r\n";
                    break;
                case SendParam.NL202_Set_BurstMode:
                    if ((int)dValue == 0)
                        return "/?EXE/SetBurstMode/OFF\r\n";
                    else if ((int)dValue == 1)
                        return "/?EXE/SetBurstMode/ON\r\n";
                    break;
                case SendParam.NL202_Set_Burstlenth:
                    // BurstCount is zero-based on this side: a caller's 4 is sent as length 5, and
                    // reading BurstLength subtracts the 1 again.
                    return "/?EXE/SetBurstLength/" + ((int)dValue + 1) + "\r\n";
                case SendParam.NL202_Set_TriggerBurst:
                    return "/?EXE/TriggerBurst/Trigger\r\n";
                case SendParam.NL202_Set_AdjDelay:
                    return "/?EXE/SetAdjDelay/" + (int)dValue + "\r\n";
                case SendParam.NL202_Set_TTec1:
                    return "/?EXE/SetTTec1/" + (int)dValue + "\r\n";
                case SendParam.NL202_Set_SyncMode:
                    // 0 is Internal and 1 is External; StopShot sends 1 to switch to External.
                    if ((int)dValue == 0)
                        return "/?EXE/SetSyncMode/Internal\r\n";
                    else if ((int)dValue == 1)
                        return "/?EXE/SetSyncMode/External\r\n";
                    break;
                case SendParam.NL202_Set_SH1Temp:
                    return "/?EXE/SetSH1Temp/" + (int)dValue + "\r\n";
                // Unlike the other numeric arguments, this one keeps two rounded decimals: 0.456
                // is sent as 0.46.
                case SendParam.NL202_Set_AttnTrans:
                    // Sent with a decimal point, whatever the current culture.
                    return "/?EXE/SetAttnTrans/" + dValue.ToString("F2", CultureInfo.InvariantCulture) + "\r\n";
                case SendParam.NL202_Set_RepetitionRate:
                    return "/?EXE/SetRepetitionRate/" + (int)dValue + "\r\n";
                default:
                    return "";
            }
            // Reached only through the break of a coded case whose value matched none of its
            // codes.
            return "";
        }
        /// <summary>
        /// Each ReadParam value has its own query string. The default branch, which includes
        /// NL202_Get_MaxCnt, yields "", so RS232_SendString returns FAIL.
        /// </summary>
        public string GetReadCommand(ReadParam index)
        {
            switch (index)
            {
                case ReadParam.NL202_Get_State:
                    return "/?RDVAR/State\r\n";
                case ReadParam.NL202_Get_FaultCode:
                    return "/?RDVAR/FaultCode\r\n";
                case ReadParam.NL202_Get_FaultMsg:
                    return "/?RDVAR/FaultMsg\r\n";
                case ReadParam.NL202_Get_PumpLevel:
                    return "/?RDVAR/PumpLevel\r\n";
                case ReadParam.NL202_Get_Wavelenth:
                    return "/?RDVAR/Wavelength\r\n";
                case ReadParam.NL202_Get_EnergyLevel:
                    return "/?RDVAR/EnergyLevel\r\n";
                case ReadParam.NL202_Get_TTec1:
                    return "/?RDVAR/Temperature_TTec1\r\n";
                case ReadParam.NL202_Get_BurstMode:
                    return "/?RDVAR/BurstMode\r\n";
                case ReadParam.NL202_Get_QSWAdjDelay:
                    return "/?RDVAR/QSWAdjDelay\r\n";
                case ReadParam.NL202_Get_BurstLenth:
                    return "/?RDVAR/BurstLength\r\n";
                case ReadParam.NL202_Get_SyncMode:
                    return "/?RDVAR/SyncMode\r\n";
                case ReadParam.NL202_Get_SH1Temp:
                    return "/?RDVAR/SH1Temp\r\n";
                case ReadParam.NL202_Get_AttnTrans:
                    return "/?RDVAR/AttenTrans\r\n";
                case ReadParam.NL202_Get_RepetitionRate:
                    return "/?RDVAR/RepetitionRate\r\n";
                case ReadParam.NL202_Get_ShotCnt:
                    return "/?RDVAR/TotalOpticalShots\r\n";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Error Set
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMsg"></param>
        public void SetError(int errorCode, string errorMsg)
        {
            // Only simulation stores the given error. On hardware the call does nothing, and
            // FaultCode and FaultMsg change only through GetLaserParam.
            if (_IsSimul)
            {
                _NL202Status.FaultCode = errorCode;
                _NL202Status.FaultMsg = errorMsg;
            }
        }

        /// <summary>
        /// Error Get
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMsg"></param>
        public bool GetLastError(ref int errorCode, ref string errorMsg)
        {
            // Returns cached values without querying. On hardware they are only as fresh as the
            // last FaultCode and FaultMsg reads, and FaultMsg stays null until the first FaultMsg
            // read.
            errorCode = _NL202Status.FaultCode;
            errorMsg = _NL202Status.FaultMsg;
            return true;
        }

        /// <summary>
        /// Laser RQW ON
        /// </summary>
        public bool RunLaser()
        {
            if (_IsSimul)
            {
                // In simulation only the cached State changes, to Running.
                _NL202Status.State = 1;
                return true;
            }
            return SetLaserParam(SendParam.NL202_Set_Run, 0);
        }

        /// <summary>
        /// Laser Burst Shot
        /// </summary>
        /// <returns></returns>
        public bool StartBurstShot()
        {
            // Simulation reports success without changing the cache.
            if (_IsSimul)
                return true;
            return SetLaserParam(SendParam.NL202_Set_TriggerBurst, 0);
        }

        /// <summary>
        /// Laser RQW Off
        /// </summary>
        public bool StopLaser()
        {
            if (_IsSimul)
            {
                // In simulation only the cached State changes, to Idle.
                _NL202Status.State = 0;
                return true;
            }
            return SetLaserParam(SendParam.NL202_Set_Stop, 0);
        }
        /// <summary>
        /// On hardware this sends Stop, then SyncMode External (1), then Run, with pauses of 500,
        /// 500 and 700 ms. A call therefore blocks at least 1.7 s and leaves the laser running on
        /// external sync. Simulation only sets State to Idle.
        /// </summary>
        public bool StopShot()
        {
            if (_IsSimul)
            {
                _NL202Status.State = 0;
                return true;
            }
            var bRet = SetLaserParam(SendParam.NL202_Set_Stop, 0);
            System.Threading.Thread.Sleep(500);
            // bRet is overwritten at each step, so only the result of the Run send is returned.
            bRet = SetLaserParam(SendParam.NL202_Set_SyncMode, 1);
            System.Threading.Thread.Sleep(500);
            bRet = SetLaserParam(SendParam.NL202_Set_Run, 0);
            System.Threading.Thread.Sleep(700);
            return bRet;
        }

        /// <summary>
        /// 레이저 오류를 초기화
        /// </summary>
        /// <returns></returns>
        public bool ResetFault()
        {
            if (_IsSimul)
            {
                // Clears both code and message so GetLaserError sees FaultCode 0.
                SetError(0, "");
                return true;
            }
            return SetLaserParam(SendParam.NL202_Set_ResetFAULT, 0);
        }
        public bool SetPumpLevel(double dValue)
        {
            if (_IsSimul)
            {
                _NL202Status.PumpLevel = dValue;
                return true;
            }
            // On hardware the level is sent truncated to an integer, and the cache keeps its old
            // PumpLevel until NL202_Get_PumpLevel is read again. In simulation the exact double is
            // stored.
            return SetLaserParam(SendParam.NL202_Set_PumpLevel, dValue);
        }
        public bool SetBurstCount(int nBurst)
        {
            if (_IsSimul)
            {
                _NL202Status.BurstCount = nBurst;
                return true;
            }
            // nBurst is zero-based; GetSendCommand adds 1 before sending.
            return SetLaserParam(SendParam.NL202_Set_Burstlenth, nBurst);
        }

        /// <summary>
        /// Off/ON
        /// </summary>
        /// <param name="nFireMode"></param>
        /// <returns></returns>
        public bool SetBurstMode(int nFireMode)
        {
            if (_IsSimul)
            {
                _NL202Status.BurstMode = nFireMode;
                return true;
            }
            return SetLaserParam(SendParam.NL202_Set_BurstMode, nFireMode);
        }
        /// <summary>
        /// Hz
        /// </summary>
        /// <param name="nRepetition"></param>
        /// <returns></returns>
        public bool SetRepetitionRate(int nRepetition)
        {
            if (_IsSimul)
            {
                _NL202Status.RepetitionRate = nRepetition;
                return true;
            }
            return SetLaserParam(SendParam.NL202_Set_RepetitionRate, nRepetition);
        }
        public bool SetEnergyLevel(int nMod)
        {
            if (_IsSimul)
            {
                _NL202Status.EnergyLevel = nMod;
                return true;
            }
            // Energy levels go out as the OutLev command, so nMod must be 0, 1 or 2. Any other
            // value returns false without sending.
            return SetLaserParam(SendParam.NL202_Set_OutLev, nMod);
        }
        public bool SetWaveLength(int nWaveLength)
        {
            if (_IsSimul)
            {
                _NL202Status.WaveLength = nWaveLength;
                return true;
            }
            // nWaveLength is the 0/1 code, not nanometres; on hardware, passing 532 produces no
            // command and returns false.
            return SetLaserParam(SendParam.NL202_Set_Wavelength, nWaveLength);
        }
        public bool SetAttenuator(double dValue)
        {
            if (_IsSimul)
            {
                _NL202Status.AttenTrans = dValue;
                return true;
            }
            // Sent with two decimals; the cached AttenTrans changes only on the next
            // NL202_Get_AttnTrans read.
            return SetLaserParam(SendParam.NL202_Set_AttnTrans, dValue);
        }
        public bool SetSyncMode(int nMode)
        {
            if (_IsSimul)
            {
                _NL202Status.SyncMode = nMode;
                return true;
            }
            return SetLaserParam(SendParam.NL202_Set_SyncMode, nMode);
        }
        public double GetTemperature(int diode)
        {
            // Index 0 gives the TEC 1 reading, 1 the SH1 reading, and any other index gives 0.
            // Both values are whatever was last read or simulated.
            if (diode == 0) return _NL202Status.Temperature_TTec1;
            else if (diode == 1) return _NL202Status.Temperature_SH1;
            return 0;
        }

        /// <summary>
        /// The cache of decoded values, written by GetLaserParam on hardware and directly by the
        /// setters in simulation. Coded fields hold codes, not device text: WaveLength is 0 for
        /// 1064 nm and 1 for 532 nm, and BurstCount is one less than the laser's burst length.
        /// </summary>
        public class NL202Status
        {
            public int State { get; set; }
            public int EnergyLevel { get; set; }
            public double PumpLevel { get; set; }
            public int QSWAdjustDelay { get; set; }
            public int SyncMode { get; set; }
            public int BurstMode { get; set; }
            public int BurstCount { get; set; }
            public int RepetitionRate { get; set; }
            public double Temperature_TTec1 { get; set; }
            public double Temperature_SH1 { get; set; }
            public int WaveLength { get; set; }
            public double AttenTrans { get; set; }
            public int FaultCode { get; set; }
            public string FaultMsg { get; set; }
            public int ShotCount { get; set; }
        }

        /// <summary>
        /// The highest port number Open accepts; the check is inclusive, so ports 0 to 16 pass.
        /// </summary>
        protected const int MAX_PORT_NUMBER = 16;
        public const int MAX_SLAVES = 5;
        protected NL202Status _NL202Status = new NL202Status();
        public bool _isLaserOn = false;
        public bool _checkLaserStandby = false;
        public bool _checkLaserMotorMoving = false;

        /// <summary>
        /// The size of the reply buffer in GetLaserParam, so at most 32 bytes of a reply are
        /// decoded.
        /// </summary>
        public const short BUF_MAX = 32;



        /// <summary>
        /// The failure code for Open, SetData and the RS232 send methods, which return 0 on
        /// success.
        /// </summary>
        protected const short FAIL = -1;
        protected string LOG_TAG = "NL202";

        /// <summary>
        /// Static and named, so every instance of this class shares it, and on Windows any process
        /// opening a mutex named MutexLaser also waits on it. It starts unowned. SetLaserParam
        /// holds it for one send, and GetLaserParam for one query and its read.
        /// </summary>
        static System.Threading.Mutex _mutexLaser = new Mutex(false, "MutexLaser");

        public bool SetLaserParam(int nIndex, double dValue)
        {
            // In simulation every index returns true, even an out-of-range one, and nothing is
            // stored.
            if (_IsSimul)
                return true;

            // The range check keeps int callers inside the SendParam values that have commands.
            if (nIndex >= 0 && nIndex < (int)SendParam.NL202_Set_MaxCnt)
                return SetLaserParam((SendParam)nIndex, dValue);
            else
                return false;
        }
        /// <summary>
        /// Holds the mutex for exactly one send. Returns false when the write fails or the value
        /// has no command string.
        /// </summary>
        public bool SetLaserParam(SendParam nIndex, double dValue)
        {
            // Direct calls in simulation change nothing in the cache; the public setters store
            // their values themselves before getting here.
            if (_IsSimul)
                return true;
            // WaitOne blocks with no timeout. ReleaseMutex must run on the same thread, because a
            // Mutex belongs to the thread that acquired it.
            _mutexLaser.WaitOne();
            var nRet = RS232_SendString(nIndex, dValue);
            _mutexLaser.ReleaseMutex();
            return nRet == 0;
        }

        /// <summary>
        /// Laser Node Index를 받아 값을 읽은 후 파라미터에 넣는다.
        /// </summary>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public bool GetLaserParam(int nIndex)
        {
            // The upper bound excludes NL202_Get_MaxCnt, so valid indices run from 0 to 14.
            if (nIndex >= 0 && nIndex < (int)ReadParam.NL202_Get_MaxCnt)
                return GetLaserParam((ReadParam)nIndex);
            else
                return false;
        }
        /// <summary>
        /// Sends one query and parses the reply into _NL202Status while holding the mutex. It
        /// returns true even when nothing was read, and false when the reply is too short or does
        /// not parse; the cached value then stays unchanged.
        /// </summary>
        public bool GetLaserParam(ReadParam nIndex)
        {
            string s = "";
            string tempStr = "";
            double val = 0.0;
            int nVal = 0;
            int n = 0;
            var sp = new byte[BUF_MAX];
            _mutexLaser.WaitOne();
            try
            {
                // This pause runs after the mutex is taken, so each query sleeps at least 150 ms
                // while every other mutex user waits. The read starts 50 ms after the send.
                System.Threading.Thread.Sleep(100);
                RS232_SendString(nIndex);
                System.Threading.Thread.Sleep(50);

                // 4095 is passed, but RS232_ReadBytes does not use it.
                n = RS232_ReadBytes(ref sp, 4095);
                // Zero or negative n skips parsing, leaves the cache as it was and still returns
                // true.
                if (n > 0)
                {
                    // The 0 byte after the reply is not part of the decoded string, which is cut
                    // by n. A count at or past the buffer size is clamped to 32.
                    if (n < sp.Length)
                        sp[n] = 0;
                    else
                        n = sp.Length;
                    s = Encoding.UTF8.GetString(sp, 0, n);
                    switch (nIndex)
                    {
                        case ReadParam.NL202_Get_State:
                            // Each reply type strips a fixed-length prefix and suffix around the
                            // value. The offsets differ per variable, for example (4, n-7) for State
                            // and (2, n-4) for numbers. A reply shorter than the trimmed length throws
                            // ArgumentOutOfRangeException, caught below.
                            tempStr = s.Substring(4, n - 7);
                            // Text other than these four names leaves State unchanged, so the
                            // previous code stands.
                            if (tempStr == "Idle")
                                _NL202Status.State = 0;
                            else if (tempStr == "Running")
                                _NL202Status.State = 1;
                            else if (tempStr == "Error")
                                _NL202Status.State = 2;
                            else if (tempStr == "NotInitialized")
                                _NL202Status.State = 3;
                            break;
                        case ReadParam.NL202_Get_FaultCode:
                            tempStr = s.Substring(2, n - 4);
                            nVal = System.Convert.ToInt32(tempStr);
                            _NL202Status.FaultCode = nVal;
                            break;
                        case ReadParam.NL202_Get_FaultMsg:
                            tempStr = s.Substring(2, n - 4);
                            _NL202Status.FaultMsg = tempStr;
                            break;
                        case ReadParam.NL202_Get_PumpLevel:
                            tempStr = s.Substring(2, n - 4);
                            // The invariant culture makes "12.5" parse as 12.5 even where the
                            // current culture uses a decimal comma.
                            val = System.Convert.ToDouble(tempStr, CultureInfo.InvariantCulture);
                            _NL202Status.PumpLevel = val;
                            break;
                        case ReadParam.NL202_Get_Wavelenth:
                            // Wavelength trims four trailing characters instead of two. 532 maps
                            // to 1 and 1064 to 0. Any other number also gives 0, because nVal
                            // starts at 0.
                            tempStr = s.Substring(2, n - 6);
                            int tempVal = System.Convert.ToInt32(tempStr);
                            if (tempVal == 532)
                                nVal = 1;
                            else if (tempVal == 1064)
                                nVal = 0;
                            _NL202Status.WaveLength = nVal;
                            break;
                        case ReadParam.NL202_Get_EnergyLevel:
                            // Text replies for energy level, burst mode and sync mode drop three
                            // leading characters, where numeric replies drop two. Unmatched text
                            // leaves the field unchanged.
                            tempStr = s.Substring(3, n - 5);
                            if (tempStr == "OFF")
                                _NL202Status.EnergyLevel = 0;
                            else if (tempStr == "Adjustment")
                                _NL202Status.EnergyLevel = 1;
                            else if (tempStr == "Maximum")
                                _NL202Status.EnergyLevel = 2;

                            break;
                        case ReadParam.NL202_Get_TTec1:
                            tempStr = s.Substring(2, n - 4);
                            val = System.Convert.ToDouble(tempStr, CultureInfo.InvariantCulture);
                            _NL202Status.Temperature_TTec1 = val;
                            break;
                        case ReadParam.NL202_Get_BurstMode:
                            tempStr = s.Substring(3, n - 5);
                            if (tempStr == "OFF")
                                _NL202Status.BurstMode = 0;
                            else if (tempStr == "ON")
                                _NL202Status.BurstMode = 1;
                            break;
                        case ReadParam.NL202_Get_QSWAdjDelay:
                            tempStr = s.Substring(2, n - 4);
                            nVal = System.Convert.ToInt32(tempStr);
                            _NL202Status.QSWAdjustDelay = nVal;
                            break;
                        case ReadParam.NL202_Get_BurstLenth:
                            tempStr = s.Substring(2, n - 4);
                            nVal = System.Convert.ToInt32(tempStr);
                            // Stored minus one, so a reply of 5 caches BurstCount 4, the value
                            // SetBurstCount would send back as 5.
                            _NL202Status.BurstCount = nVal - 1;
                            break;
                        case ReadParam.NL202_Get_SyncMode:
                            tempStr = s.Substring(3, n - 5);
                            if (tempStr == "Internal")
                                _NL202Status.SyncMode = 0;
                            else if (tempStr == "External")
                                _NL202Status.SyncMode = 1;
                            break;
                        case ReadParam.NL202_Get_SH1Temp:
                            tempStr = s.Substring(2, n - 4);
                            val = System.Convert.ToDouble(tempStr, CultureInfo.InvariantCulture);
                            _NL202Status.Temperature_SH1 = val;
                            break;
                        case ReadParam.NL202_Get_AttnTrans:
                            tempStr = s.Substring(2, n - 4);
                            val = System.Convert.ToDouble(tempStr, CultureInfo.InvariantCulture);
                            _NL202Status.AttenTrans = val;
                            break;
                        case ReadParam.NL202_Get_RepetitionRate:
                            tempStr = s.Substring(2, n - 4);
                            val = System.Convert.ToDouble(tempStr, CultureInfo.InvariantCulture);
                            // Parsed as a double and truncated, so 9.9 caches 9.
                            _NL202Status.RepetitionRate = (int)val;
                            break;
                        case ReadParam.NL202_Get_ShotCnt:
                            tempStr = s.Substring(2, n - 4);
                            nVal = System.Convert.ToInt32(tempStr);
                            _NL202Status.ShotCount = nVal;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A reply too short for its prefix and tail, or with no number where one is
                // expected, leaves the cached value as it was.
                Log.E(LOG_TAG + " :: GetLaserParam " + nIndex.ToString() + " : " + ex.Message, "GetLaserParam");
                return false;
            }
            finally
            {
                // The mutex is released on every path, including the exception return.
                _mutexLaser.ReleaseMutex();
            }
            return true;
        }

        /// <summary>
        /// Compares each wanted value with the cache, not with a fresh read, and sends only those
        /// that differ. On hardware the setters do not update the cache, so a second call before
        /// any GetLaserParam reads sends the same values again.
        /// </summary>
        public void CheckLaserParmeter(int nSynMode, int nBurstMode, int nBurstCount, int nWaveLength, int nRepetitionRate, double dAtt)
        {
            if (_IsSimul)
                return;
            if (nSynMode != GetSyncMode())
                SetSyncMode(nSynMode);
            if (nBurstMode != GetBurstMode())
                SetBurstMode(nBurstMode);
            if (nBurstCount != GetBurstCount())
                SetBurstCount(nBurstCount);
            if (nWaveLength != GetWaveLength())
                SetWaveLength(nWaveLength);
            if (nRepetitionRate != GetRepetitionRate())
                SetRepetitionRate(nRepetitionRate);
            // The doubles are compared exactly, so any difference in the last digit sends the
            // attenuator again.
            if (dAtt != GetAttTrans())
                SetAttenuator(dAtt);

            // Starts the laser only when the cached State is Idle. Running is left alone, and
            // Error, NotInitialized and -1 are not started.
            if (GetState() == 0)
                RunLaser();
        }

        /// <summary>
        /// This accessor and the ones below return the cache without touching the port.
        /// </summary>
        public int GetState()
        {
            return _NL202Status.State;
        }
        public double GetPumpLevel()
        {
            return _NL202Status.PumpLevel;
        }
        public int GetBurstCount()
        {
            return _NL202Status.BurstCount;
        }
        public int GetBurstMode()
        {
            return _NL202Status.BurstMode;
        }
        public double GetAttTrans()
        {
            return _NL202Status.AttenTrans;
        }
        public int GetRepetitionRate()
        {
            return _NL202Status.RepetitionRate;
        }
        public int GetWaveLength()
        {
            return _NL202Status.WaveLength;
        }
        public int GetEnergyLevel()
        {
            return _NL202Status.EnergyLevel;
        }
        public int GetSyncMode()
        {
            return _NL202Status.SyncMode;
        }
        public int GetQSWadjDelay()
        {
            return _NL202Status.QSWAdjustDelay;
        }
        public int GetShotCnt()
        {
            return _NL202Status.ShotCount;
        }
    }
}
