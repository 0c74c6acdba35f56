/*
 * Drives an NL202 laser through a serial command layer, or imitates it when built for simulation.
 * Each control call either sends one command to the device or, in simulation, writes the new value
 * straight into a cached status object. The cached status is refreshed from the device only by the
 * per-parameter query methods, and the getters read that cache without touching the device. All
 * sends and queries hold one named system mutex, so commands from different callers do not
 * interleave on the port. In simulation, Connect must be called before the state reads as idle.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Threading;

using Aurora.Api;
using MathNet.Numerics.Statistics;
using Microsoft.Win32;

namespace TalnoTec.Welbelix
{
    public class LaserDeviceNL202 : LaserObj
    {
        /// <summary>
        /// Prefix put in front of the log messages written by this class.
        /// </summary>
        protected string LOG_TAG = "LaserDeviceNL202";
        protected Logger LOG = new Logger("LaserDeviceNL202");

        protected string _deviceId;
        /// <summary>
        /// Serial command layer that every real-device send and query goes through; it is built
        /// from the same device id and config that the constructor receives.
        /// </summary>
        protected NL202 _deviceNL202;

        protected bool _exitDevice;

        protected int _laserState;
        protected bool _isConnected;
        /// <summary>
        /// Cached device values: the query parser fills it on a real device, the simulated setters
        /// fill it in simulation, and every getter reads only this object.
        /// </summary>
        protected NL202Status _NL202Status;

        /// <summary>
        /// Fixed at construction; nearly every operation below branches on it and, in simulation,
        /// never reaches the serial port.
        /// </summary>
        protected bool _isSimul;

        public bool _isLaserOn = false;
        public bool _checkLaserStandby = false;
        public bool _checkLaserMotorMoving = false;

        /// <summary>
        /// A named mutex is system-wide, so every instance of this class, and any process opening
        /// the same name, shares this one lock around serial traffic.
        /// </summary>
        private static Mutex _mutexLaser = new Mutex(false, "MutexLaser");


        /// <summary>
        /// Numeric codes stored in NL202Status.State; the query parser maps the device's state
        /// words onto them, and simulation also uses -1, which matches no member, for "not
        /// connected".
        /// </summary>
        public enum State : int
        {
            LASER_IDLE = 0,
            LASER_RUNNING,
            LASER_ERROR,
            LASER_NOTINITIALIZED
        }

        public enum ShotDevice : int
        {
            SHOT_DEVICE_SCANNER = 0,
            SHOT_DEVICE_SLIT,
        }

        /// <summary>
        /// Holds values in the form the parser stores them, which for several fields is a code
        /// rather than the device's text: EnergyLevel 0/1/2 for OFF/Adjustment/Maximum, WaveLength
        /// 0 for 1064 and 1 for 532, SyncMode 0/1 for Internal/External, and BurstMode 0/1 for
        /// OFF/ON.
        /// </summary>
        public class NL202Status
        {
            public int State { get; set; }             // IDLE, RUNNING, ERROR, NOTINITIALIZED
            public int EnergyLevel { get; set; }       // OFF, Adjustment, Max
            public double PumpLevel { get; set; }      // Pump Level 35%~100%
            public int QSWAdjustDelay { get; set; }    // 0~300
            public int SyncMode { get; set; }          // Internal, External
            public int BurstMode { get; set; }         // OFF, ON
            public int BurstCount { get; set; }        // 1~20
            public int RepetitionRate { get; set; }    // 1~2000
            public double Temperature_TTec1 { get; set; }  // TTec 25~35
            public double Temperature_SH1 { get; set; }    // SH 140~160
            public int WaveLength { get; set; }        // 532, 1064
            public double AttenTrans { get; set; }     // 0.0~1.0
            public int FaultCode { get; set; }
            public string FaultMsg { get; set; }
            public int ShotCount { get; set; }
        }

        /// <summary>
        /// On a real device, the status object starts with all values at their defaults until
        /// queries fill it; in simulation, it is filled with random values instead.
        /// </summary>
        public LaserDeviceNL202(string deviceId, LaserConfig config, bool isSimulation)
        {
            _deviceId = deviceId;
            _deviceNL202 = new NL202(_deviceId, config);
            _NL202Status = new NL202Status();
            _isSimul = isSimulation;

            if (_isSimul)
            {
                // -1 marks a simulated laser that is not yet connected; Connect replaces it with
                // LASER_IDLE.
                _NL202Status.State = -1;
                _NL202Status.AttenTrans = new Random().NextDouble();
                _NL202Status.BurstCount = new Random().Next(0, 2);
                _NL202Status.BurstMode = new Random().Next(0, 2);
                _NL202Status.EnergyLevel = new Random().Next(0, 10);
                _NL202Status.FaultCode = new Random().Next(0, 100);
                _NL202Status.FaultMsg = "Random Fault Message : " + _NL202Status.FaultCode.ToString();
                _NL202Status.PumpLevel = new Random().NextDouble();
                _NL202Status.QSWAdjustDelay = new Random().Next(0, 10);
                _NL202Status.RepetitionRate = new Random().Next(0, 10);
                _NL202Status.ShotCount = new Random().Next(0, 10);
                _NL202Status.SyncMode = new Random().Next(0, 2);
                _NL202Status.Temperature_SH1 = new Random().NextDouble() * 20;
                _NL202Status.Temperature_TTec1 = new Random().NextDouble() * 20;
                _NL202Status.WaveLength = new Random().Next(0, 10);
            }
        }

        /// <summary>
        /// Sets only the connection flag and, in simulation, the state; on a real device it sends
        /// no command and leaves the cached state as it was.
        /// </summary>
        public override void Connect()
        {
            if (_isSimul)
            {
                _isConnected = true;
                _NL202Status.State = (int)State.LASER_IDLE;
            }
            else
            {
                int nRet;
                // Returns 0 both when the port opens and when it is already open; a port number
                // outside 0 to 16 returns FAIL.
                nRet = _deviceNL202.RS232_OpenComport();

                if (nRet == 0)
                {
                    _isConnected = true;

                    LOG.I(LOG_TAG + " :: Laser Connect OK", "Connect");
                }
                else
                {
                    _isConnected = false;
                    LOG.E(LOG_TAG + " :: Laser Connect Fail", "Connect");
                }
            }
        }

        /// <summary>
        /// Simulation puts the state back to -1, as at construction; the real branch closes the
        /// port and clears the flag without touching the cached state.
        /// </summary>
        public override void Disconnect()
        {
            if (_isSimul)
            {
                _isConnected = false;

                _NL202Status.State = -1;
            }
            else
            {
                _deviceNL202.RS232_CloseComport();
                _isConnected = false;
            }
        }

        /// <summary>
        /// The error is always logged, but only simulation stores it; on a real device the fault
        /// values change only through a FaultCode or FaultMsg query.
        /// </summary>
        public override void SetError(int errorCode, string errorMsg)
        {
            LOG.V(LOG_TAG + " :: SetError " + errorCode.ToString() + ", " + errorMsg, "SetError");

            if (_isSimul)
            {
                _NL202Status.FaultCode = errorCode;
                _NL202Status.FaultMsg = errorMsg;
            }
        }

        /// <summary>
        /// Copies whatever the cache holds and reports true in every case, even when no fault was
        /// ever read.
        /// </summary>
        public override bool GetLastError(ref int errorCode, ref string errorMsg)
        {
            errorCode = _NL202Status.FaultCode;
            errorMsg = _NL202Status.FaultMsg;

            return true;
        }

        /// <summary>
        /// On a real device the cached state stays as it was until a State query, so GetState can
        /// still report idle right after a successful run.
        /// </summary>
        public override bool RunLaser()
        {
            LOG.V("RunLaser", "RunLaser");

            if (_isSimul)
            {
                _NL202Status.State = (int)State.LASER_RUNNING;
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_Run, 0);
        }

        /// <summary>
        /// Simulation accepts the trigger without changing any cached value.
        /// </summary>
        public override bool StartBurstShot()
        {
            LOG.V("StartBurstShot", "StartBurstShot");

            if (_isSimul)
                return true;
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_TriggerBurst, 0);
        }

        public override bool StopLaser()
        {
            LOG.V("StopLaser", "StopLaser");

            if (_isSimul)
            {
                _NL202Status.State = (int)State.LASER_IDLE;
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_Stop, 0);
        }

        /// <summary>
        /// On a real device this stops the laser, switches it to sync mode 1 (External in the
        /// command table), and runs it again, blocking the caller for about 1.7 seconds in pauses
        /// alone.
        /// </summary>
        public override bool StopShot()
        {
            LOG.V("StopShot", "StopShot");

            if (_isSimul)
            {
                _NL202Status.State = (int)State.LASER_IDLE;
                return true;
            }
            else
            {
                // Each send overwrites the flag, so the result reflects only the last step, the Run.
                bool _bSend = false;

                _bSend = SetLaserParam(NL202.SendParam.NL202_Set_Stop, 0);
                Thread.Sleep(500);

                // Leaves the device in external sync, while the cached SyncMode keeps its old
                // value until the next SyncMode query.
                _bSend = SetLaserParam(NL202.SendParam.NL202_Set_SyncMode, 1);
                Thread.Sleep(500);

                _bSend = SetLaserParam(NL202.SendParam.NL202_Set_Run, 0);
                Thread.Sleep(700);

                return _bSend;
            }
                
        }

        public override bool ResetFault()
        {
            LOG.V("ResetFault", "ResetFault");

            if (_isSimul)
            {
                SetError(0, "");
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_ResetFAULT, 0);
        }

        /// <summary>
        /// The device command carries the level truncated to an integer, so 72.9 is sent as 72,
        /// while simulation stores 72.9 unchanged.
        /// </summary>
        public override bool SetPumpLevel(double dValue)
        {
            LOG.V("SetPumpLevel", "SetPumpLevel");

            if (_isSimul)
            {
                _NL202Status.PumpLevel = dValue;
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_PumpLevel, dValue);
        }

        /// <summary>
        /// The count is zero-based here: the command adds 1, so 4 is sent as a burst length of 5,
        /// and a BurstLength query of 5 is cached back as 4.
        /// </summary>
        public override bool SetBurstCount(int nBurst)
        {
            LOG.V("SetBurstCount", "SetBurstCount");

            if (_isSimul)
            {
                _NL202Status.BurstCount = nBurst;
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_Burstlenth, nBurst);
            
        }

        public override bool SetBurstMode(int nFireMode)
        {
            LOG.V("SetBurstMode", "SetBurstMode");

            if (_isSimul)
            {
                _NL202Status.BurstMode = nFireMode;
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_BurstMode, nFireMode);
        }

        public override bool SetRepetitionRate(int nRepetition)
        {
            LOG.V("SetRepetitionRate", "SetRepetitionRate");

            if (_isSimul)
            {
                _NL202Status.RepetitionRate = nRepetition;
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_RepetitionRate, nRepetition);
        }

        /// <summary>
        /// Only codes 0, 1 and 2 have a command; any other code produces no command text and
        /// returns false on a real device, but is stored as given in simulation.
        /// </summary>
        public override bool SetEnergyLevel(int nMod)
        {
            LOG.V("SetEnergyLevel", "SetEnergyLevel");

            if (_isSimul)
            {
                _NL202Status.EnergyLevel = nMod;
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_OutLev, nMod);
        }

        /// <summary>
        /// Code 0 selects 1064 nm and code 1 selects 532 nm; any other code has no command and
        /// returns false on a real device.
        /// </summary>
        public override bool SetWaveLength(int nWaveLength)
        {
            LOG.V("SetWaveLength", "SetWaveLength");

            if (_isSimul)
            {
                _NL202Status.WaveLength = nWaveLength;
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_Wavelength, nWaveLength);
        }

        /// <summary>
        /// The value is sent rounded to two decimals, so 0.123 goes out as 0.12.
        /// </summary>
        public override bool SetAttenuator(double dValue)
        {
            LOG.V("SetAttenuator", "SetAttenuator");

            if (_isSimul)
            {
                _NL202Status.AttenTrans = dValue;
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_AttnTrans, dValue);
        }

        public override bool SetSyncMode(int nMode)
        {
            LOG.V("SetSyncMode", "SetSyncMode");

            if (_isSimul)
            {
                _NL202Status.SyncMode = nMode;
                return true;
            }
            else
                return SetLaserParam(NL202.SendParam.NL202_Set_SyncMode, nMode);
        }

        /// <summary>
        /// Reports only the flag set by Connect and Disconnect; it does not probe the port.
        /// </summary>
        public override bool GetConnected()
        {
            return _isConnected;
        }

        /// <summary>
        /// Selector 0 returns the TTec1 reading and 1 returns the SH1 reading, both from the cache;
        /// any other selector returns 0.
        /// </summary>
        public override double GetTemperature(int diode)
        {
            if (diode == 0)
                return _NL202Status.Temperature_TTec1;
            else if (diode == 1)
                return _NL202Status.Temperature_SH1;
            else
                return 0;
        }

        /// <summary>
        /// Accepts only 0 through NL202_Set_MaxCnt - 1, so 14 (RepetitionRate) is sent but 15
        /// returns false; in simulation any index returns true before the range check.
        /// </summary>
        public override bool SetLaserParam(int nIndex, double dValue)
        {
            LOG.V("SetLaserParam", "SetLaserParam");

            if (_isSimul)
            {
                return true;
            }
            else if (nIndex >= 0 && nIndex < (int)NL202.SendParam.NL202_Set_MaxCnt)
            {
                return SetLaserParam((NL202.SendParam)nIndex, dValue);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Every setter on a real device ends here: one command line is written under the shared
        /// mutex, and the cached status is not updated.
        /// </summary>
        public bool SetLaserParam(NL202.SendParam nIndex, double dValue)
        {
            LOG.V("SetLaserParam", "SetLaserParam");

            if (_isSimul)
            {
                return true;
            }
            else
            {
                _mutexLaser.WaitOne();

                int nRet = _deviceNL202.RS232_SendString(nIndex, dValue);

                _mutexLaser.ReleaseMutex();

                // False when the write fails or the value has no command string.
                return nRet == 0;
            }
        }

        /// <summary>
        /// Accepts only 0 through NL202_Get_MaxCnt - 1, then queries the typed parameter; an index
        /// outside that range returns false with no serial traffic.
        /// </summary>
        public override bool GetLaserParam(int nIndex)
        {
            if (nIndex >= 0 && nIndex < (int)NL202.ReadParam.NL202_Get_MaxCnt)
            {
                return GetLaserParam((NL202.ReadParam)nIndex);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a read query and parses the reply into the cached status; returns true also when
        /// no reply arrives, and false when the reply is too short or does not parse.
        /// </summary>
        public bool GetLaserParam(NL202.ReadParam nIndex)
        {
            string szValue = "";
            string szValue2 = "";
            double dValue = 0;
            int nValue = 0;

            int nLength = 0;
            // The buffer holds 32 bytes, but the read is given 4095 as its size; a longer reply
            // is cut to the buffer.
            Byte[] szRecv = new Byte[NL202.BUF_MAX];

            // The lock is held across the query, the wait and the read, so a reply cannot be
            // consumed by or mixed with another caller's command.
            _mutexLaser.WaitOne();
            try
            {
                Thread.Sleep(100);  // Wait till Shot laser device done.

                _deviceNL202.RS232_SendString(nIndex);
                // Pause between writing the query and reading, giving the device time to answer.
                Thread.Sleep(50);

                nLength = _deviceNL202.RS232_ReadBytes(ref szRecv, 4095);

                if (nLength > 0)
                {
                    // A full buffer is clamped to its 32 bytes; otherwise a 0 is written after the
                    // reply, though the decode below uses only nLength bytes.
                    if (nLength < szRecv.Length)
                        szRecv[nLength] = 0;
                    else
                        nLength = szRecv.Length;
                    szValue = Encoding.ASCII.GetString(szRecv, 0, nLength);

                    switch (nIndex)
                    {
                        case NL202.ReadParam.NL202_Get_State:
                            // Drops 4 characters at the front and 3 at the end; a 13-byte reply
                            // yields the 6 characters from index 4 to 9. A word matching none of
                            // the four states leaves State unchanged.
                            szValue2 = szValue.Substring(4, nLength - 7);
                            if (szValue2 == "Idle")
                                _NL202Status.State = (int)State.LASER_IDLE;
                            else if (szValue2 == "Running")
                                _NL202Status.State = (int)State.LASER_RUNNING;
                            else if (szValue2 == "Error")
                                _NL202Status.State = (int)State.LASER_ERROR;
                            else if (szValue2 == "NotInitialized")
                                _NL202Status.State = (int)State.LASER_NOTINITIALIZED;
                            break;
                        case NL202.ReadParam.NL202_Get_FaultCode:
                            // Most numeric replies drop 2 characters at each end; a 6-byte reply
                            // yields the 2 characters at index 2 and 3.
                            szValue2 = szValue.Substring(2, nLength - 4);
                            nValue = Convert.ToInt32(szValue2);
                            _NL202Status.FaultCode = nValue;
                            break;
                        case NL202.ReadParam.NL202_Get_FaultMsg:
                            szValue2 = szValue.Substring(2, nLength - 4);
                            _NL202Status.FaultMsg = szValue2;
                            break;
                        case NL202.ReadParam.NL202_Get_PumpLevel:
                            szValue2 = szValue.Substring(2, nLength - 4);
                            dValue = Convert.ToDouble(szValue2, CultureInfo.InvariantCulture);
                            _NL202Status.PumpLevel = dValue;
                            break;
                        case NL202.ReadParam.NL202_Get_Wavelenth:
                            // Drops 2 characters at the front and 4 at the end; a reply of 532
                            // maps to code 1, 1064 to code 0, and any other number caches code 0.
                            szValue2 = szValue.Substring(2, nLength - 6);
                            int nValue1 = Convert.ToInt32(szValue2);
                            if (nValue1 == 532)
                            {
                                nValue = 1;
                            }
                            else if (nValue1 == 1064)
                            {
                                nValue = 0;
                            }
                            _NL202Status.WaveLength = nValue;
                            break;
                        case NL202.ReadParam.NL202_Get_EnergyLevel:
                            // Drops 3 characters at the front and 2 at the end, the same framing
                            // as the BurstMode and SyncMode replies; an unknown word leaves the
                            // cached code unchanged.
                            szValue2 = szValue.Substring(3, nLength - 5);
                            if (szValue2 == "OFF")
                                _NL202Status.EnergyLevel = 0;
                            else if (szValue2 == "Adjustment")
                                _NL202Status.EnergyLevel = 1;
                            else if (szValue2 == "Maximum")
                                _NL202Status.EnergyLevel = 2;
                            break;
                        case NL202.ReadParam.NL202_Get_TTec1:
                            szValue2 = szValue.Substring(2, nLength - 4);
                            dValue = Convert.ToDouble(szValue2, CultureInfo.InvariantCulture);
                            _NL202Status.Temperature_TTec1 = dValue;
                            break;
                        case NL202.ReadParam.NL202_Get_BurstMode:
                            szValue2 = szValue.Substring(3, nLength - 5);
                            if (szValue2 == "OFF")
                                _NL202Status.BurstMode = 0;
                            else if (szValue2 == "ON")
                                _NL202Status.BurstMode = 1;
                            break;
                        case NL202.ReadParam.NL202_Get_QSWAdjDelay:
                            szValue2 = szValue.Substring(2, nLength - 4);
                            nValue = Convert.ToInt32(szValue2);
                            _NL202Status.QSWAdjustDelay = nValue;
                            break;
                        case NL202.ReadParam.NL202_Get_BurstLenth:
                            szValue2 = szValue.Substring(2, nLength - 4);
                            nValue = Convert.ToInt32(szValue2);
                            // Undoes the +1 that the send command adds, keeping BurstCount
                            // zero-based.
                            _NL202Status.BurstCount = nValue - 1;
                            break;
                        case NL202.ReadParam.NL202_Get_SyncMode:
                            szValue2 = szValue.Substring(3, nLength - 5);
                            if (szValue2 == "Internal")
                                _NL202Status.SyncMode = 0;
                            else if (szValue2 == "External")
                                _NL202Status.SyncMode = 1;
                            break;
                        case NL202.ReadParam.NL202_Get_SH1Temp:
                            szValue2 = szValue.Substring(2, nLength - 4);
                            dValue = Convert.ToDouble(szValue2, CultureInfo.InvariantCulture);
                            _NL202Status.Temperature_SH1 = dValue;
                            break;
                        case NL202.ReadParam.NL202_Get_AttnTrans:
                            szValue2 = szValue.Substring(2, nLength - 4);
                            dValue = Convert.ToDouble(szValue2, CultureInfo.InvariantCulture);
                            _NL202Status.AttenTrans = dValue;
                            break;
                        case NL202.ReadParam.NL202_Get_RepetitionRate:
                            szValue2 = szValue.Substring(2, nLength - 4);
                            dValue = Convert.ToDouble(szValue2, CultureInfo.InvariantCulture);
                            // Parsed as a decimal and truncated, so a reply of 12.7 is cached as
                            // 12.
                            _NL202Status.RepetitionRate = (int)dValue;
                            break;
                        case NL202.ReadParam.NL202_Get_ShotCnt:
                            szValue2 = szValue.Substring(2, nLength - 4);
                            nValue = Convert.ToInt32(szValue2);
                            _NL202Status.ShotCount = nValue;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A reply too short for its prefix and tail, or with no number where one is
                // expected, leaves the cached value as it was.
                LOG.E(LOG_TAG + " :: GetLaserParam " + nIndex.ToString() + " : " + ex.Message, "GetLaserParam");
                return false;
            }
            finally
            {
                _mutexLaser.ReleaseMutex();
            }

            return true;
        }

        /// <summary>
        /// Brings the device in line with the requested settings by sending only those that differ
        /// from the cache, then starts the laser if the cache says idle; in simulation it does
        /// nothing.
        /// </summary>
        public override void CheckLaserParmeter(int nSynMode, int nBurstMode, int nBurstCount, int nWaveLength, int nRepetitionRate, double dAtt)
        {
            LOG.V("CheckLaserParmeter", "CheckLaserParmeter");

            if (_isSimul)
                return;
            
            // Comparisons use the cached values, which real sends do not update, so they match the
            // device only as far as recent queries have refreshed them.
            if (nSynMode != GetSyncMode())
            {
                SetSyncMode(nSynMode);
            }

            if (nBurstMode != GetBurstMode())
            {
                SetBurstMode(nBurstMode);
            }

            if (nBurstCount != GetBurstCount())
            {
                SetBurstCount(nBurstCount);
            }

            if (nWaveLength != GetWaveLength())
            {
                SetWaveLength(nWaveLength);
            }

            if (nRepetitionRate != GetRepetitionRate())
            {
                SetRepetitionRate(nRepetitionRate);
            }

            // Exact floating-point comparison against the cached transmission, which the device
            // reports after two-decimal rounding on send.
            if (dAtt != GetAttTrans())
            {
                SetAttenuator(dAtt);
            }

            // Runs the laser only when the cached state is idle; a state of -1 or an unknown reply
            // does not trigger a run.
            if (GetState() == (int)LaserDeviceNL202.State.LASER_IDLE)
            {
                RunLaser();
            }
        }

        /// <summary>
        /// The getters from here on return cached values only and never send a query.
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
