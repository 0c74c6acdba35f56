/*
 * Wraps a serial fiber laser driver as a framework device. DoActivate creates the driver and
 * connects it with the device config; in simulation mode it also sets up random sources, which
 * Update later uses to fake power and temperature readings. The connection, network and laser
 * error checks raise alarms. Each alarm code combines a fixed prefix, the laser Index and a small
 * code, and ClearAlarms maps every raised code back to the action that clears it: an error reset
 * or a reconnect. Most methods pass straight through to the driver, so they need DoActivate to
 * have run, because the driver field is only set there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aurora.Api;
using System.Windows;
using Aurora;
using Aurora.Api.Devices;
using System.Threading;
using System.Collections.Concurrent;

namespace TalnoTec.Coherent
{
    /// <summary>
    /// One device per laser; several instances can run side by side and are kept apart in the alarm
    /// table by Index.
    /// </summary>
    public class LaserCompact : Aurora.Api.Device
    {
        protected readonly Aurora.Api.Logger Log;
        private ILaserCompact _laser;
        public LaserCompactMiniConfig _rawConfig;
        /// <summary>
        /// Set from the constructor and ORed with the config's IsSimul flag in DoActivate, so
        /// either one turns simulation on.
        /// </summary>
        protected bool _isSimulBySetting = false;
        /// <summary>
        /// Returned by SetOutputPower when the driver rejects the power value.
        /// </summary>
        protected const short FAIL = -1;

        /// <summary>
        /// Last requested output in percent; it is stored even in simulation so Update can report
        /// it back as the measured power.
        /// </summary>
        private double _powerPerc;

        #region Random Simulation
        private System.Random _randomInt;
        /// <summary>
        /// Normal distribution with mean 0 and standard deviation 0.1; scaled by magForGaussian, it
        /// gives noise with a spread of 0.5 percentage points.
        /// </summary>
        private MathNet.Numerics.Distributions.Normal _randomValue;
        private const double magForGaussian = 5.0;
        #endregion

        /// <summary>
        /// Multiple lasers are connected, and to distinguish them, that value is added to the alarm code to make the alarm unique for each laser
        /// eg) Laser Index 13 --> alarmCode --> [32000+1300+errCode of Laser]
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Thousands part of every alarm code this class raises; see CreateEigenAlarmCode.
        /// </summary>
        private const int _alarmPrefix = 32; // laser alarm prefix

        /// <summary>
        /// Held by ClearAlarms so that two callers do not walk and clear the alarm list at the same
        /// time.
        /// </summary>
        private object _alarmObject = new object();
        /// <summary>
        /// Guards Reconnect; it is taken with TryEnter, so a second caller returns at once instead
        /// of waiting.
        /// </summary>
        private readonly object _alarmLockReconnectObj = new object();

        /// <summary>
        /// Only records identity and settings; the driver is created later in DoActivate, while
        /// Index is fixed here for the alarm codes.
        /// </summary>
        public LaserCompact(string deviceId, bool isSimulBySetting = false, int laserIndex = 0)
        {
            DeviceId = deviceId;
            CommType = CommunicationType.Serial;
            Type = DeviceType.FiberLaser;

            _isSimulBySetting = isSimulBySetting;

            Index = laserIndex;
            Log = new Aurora.Api.Logger($"Compact_{deviceId}");
        }

        /// <summary>
        /// Expects a LaserCompactMiniConfig and returns the driver's Connect result, where 0 means
        /// success on hardware; in simulation the result is returned without being checked or
        /// logged.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            _rawConfig = config as LaserCompactMiniConfig;
            IsSimul = _rawConfig.IsSimul || _isSimulBySetting;
            _laser = new CompactMini(DeviceId, IsSimul);
            var ret = _laser.Connect(_rawConfig);

            if (!IsSimul)
            {
                if (ret == 0)
                {
                    // When the driver reports that the config needs saving, the config is saved
                    // through the device manager (its serial number is logged below). The
                    // serial-number event is then published, and the flag is cleared so the next
                    // activation does not save again.
                    if (_laser.NeedConfigSave)
                    {
                        Application.Current.AuroraEnv().DeviceManager.SaveDeviceConfig(DeviceId);
                        EventPublisher.Publish(new EventMessage("LaserCompactMini", LaserEvent.EVENT_ID_SerialNumberUpdate, null));
                        _laser.NeedConfigSave = false;
                        Log.I($"Serial number ({_rawConfig.SerialNumber}) is saved");
                    }
                    Log.I("Activated Laser : " + DeviceId);
                }
                else
                {
                    Log.E("Activate Laser : " + DeviceId + " Fail");
                }
            }
            else
            {
                // The random sources exist only in simulation; Update's simulated branch uses them
                // and only runs after activation.
                _randomInt = new System.Random();
                _randomValue = new MathNet.Numerics.Distributions.Normal(0, 0.1);
            }

            return ret;
        }

        /// <summary>
        /// In simulation the driver is not disconnected and 0 is returned.
        /// </summary>
        protected override int DoDeactivate()
        {
            Log.I("Deactivate Laser : " + DeviceId);
            if (!IsSimul) return _laser.Disconnect();
            else return 0;
        }

        /// <summary>
        /// 외부에서 강제 접속 시도
        /// </summary>
        /// <returns></returns>
        public int Reconnect()
        {
            // Returns -4000000 in three cases: another thread is already reconnecting, the link is
            // reported fine so there is nothing to do, or the driver's reconnect fails. Only a
            // successful reconnect returns 0.
            if (!Monitor.TryEnter(_alarmLockReconnectObj))
                return -4000000;

            try
            {
                if (IsCommError || !_laser.IsConnected())
                {
                    if (_laser.Reconnect() == 0)
                    {
                        // Both connection alarms are cleared on success, whichever of them
                        // IsNetworkError raised.
                        ClearAlarm(CreateEigenAlarmCode(99));
                        ClearAlarm(CreateEigenAlarmCode(98));
                        return 0;
                    }
                    else
                        return -4000000;
                }
                else
                    return -4000000;
            }
            finally
            {
                Monitor.Exit(_alarmLockReconnectObj);
            }
        }

        public bool IsConnected()
        {
            // Before activation the driver may not exist, so false is returned without touching
            // IsCommError.
            if(!IsActivated)
            {
                return false;
            }
            // Each call refreshes the shared IsCommError flag from the driver.
            IsCommError = !_laser.IsConnected();


            return !IsCommError;
        }

        public bool IsNetworkError()
        {
            if (_laser == null)
            {
                Log.E($"{DeviceId} is null");
                return true;
            }

            // Either the driver's network-error flag or a lost connection counts as a
            // communication error.
            IsCommError = _laser.IsNetworkError || !_laser.IsConnected();
            if(IsCommError)
            {
                // Code 98 means not connected, and 99 means connected but with a network error
                // reported. Neither is cleared here; Reconnect clears both.
                if(!_laser.IsConnected())
                {
                    AddAlarm(CreateEigenAlarmCode(98), false);
                }
                else
                {
                    AddAlarm(CreateEigenAlarmCode(99), false);
                }
                // 98, 99는 connection으로 인한 error
            }

            return IsCommError;
        }

        public STRUCT_STATUS_REGISTER GetLaserStatusInfo()
        {
            return _laser.GetLaserStatusInfo();
        }

        public STRUCT_LASER_MODE_REGISTER GetLaserModeInfo()
        {
            return _laser.GetLaserModeInfo();
        }

        public STRUCT_ERROR_REGISTER GetLaserErrMsgInfo()
        {
            return _laser.GetLaserErrMsgInfo();
        }

        public bool IsLaserError()
        {
            // The driver flag alone decides the return value. The status register is read only to
            // choose which alarms to raise, and both 10 (error) and 11 (fatal) can be raised
            // together.
            var isErr = _laser.IsLaserError; // stStatus rgstr

            if(isErr)
            {
                var stStatus_rgst = GetLaserStatusInfo();
                if(stStatus_rgst.bErrorStatus)
                {
                    AddAlarm(CreateEigenAlarmCode(10), false);
                }

                if (stStatus_rgst.bFatalError)
                {
                    AddAlarm(CreateEigenAlarmCode(11), false);
                }
            }

            return isErr;
        }

        public void ErrorReset()
        {
            // The laser is reset first, then alarms 10 and 11 raised by IsLaserError are cleared.
            _laser.ErrorReset();
            ClearAlarm(CreateEigenAlarmCode(10), CreateEigenAlarmCode(11));
        }

        public int SetOutputPower(double powerPerc)
        {
            // Stored before the mode check so that the simulated Update can echo it; the driver's
            // bool result is mapped to 0 or FAIL.
            _powerPerc = powerPerc;
            if (!IsSimul)
            {
                return _laser.SetOutputPower(powerPerc) == true ? 0 : FAIL;
            }
            else
                return 0;
        }

        public int LoadLaserCalibrationData()
        {
            // The device config is reloaded first and the driver's calibration is loaded after it;
            // 0 is returned either way.
            Application.Current.AuroraEnv().DeviceManager.LoadDeviceConfig(DeviceId);

            _laser.LoadLaserCalibrationData();
            return 0;
        }

        public List<(double, double)> GetPowerCalData()
        {
            // Returns null when the device has not been activated yet.
            return _laser?.GetPowerCalData();
        }

        public double Watt2Power(double watt)
        {
            return _laser.Watt2Power(watt);
        }

        public double Watt2Power(double watt, eModelType calibType)
        {
            return _laser.Watt2Power(watt, calibType);
        }

        public double Power2Watt(double dPowerPerc)
        {
            // Converts only in simulation; on hardware it logs a warning and returns 0.
            if (IsSimul)
            {
                return _laser.Power2Watt(dPowerPerc);
            }
            else
            {
                Log.W("Only for Sim mode", "Power2Watt");
                return 0;
            }
        }


        public void SetLaserPowerCalibMethod(string powerCalibMethod)
        {
          _laser?.SetLaserPowerCalibMethod(powerCalibMethod);
        }

        public string GetLaserPowerCalibMethod()
        {
            return _laser?.GetLaserPowerCalibMethod();
        }

        public void Update()
        {
            if (!IsActivated) return;

            if (!IsSimul)
            {
                _laser.Update();
            }
            else
            {
                // Fakes the register in 0.1 % units. A requested 25.5 % becomes 255; a noise
                // sample of -0.1 is scaled to -0.5, rounded and multiplied by 10 to give -5, so
                // the register reads 250.
                var powerPerc = (int)(Math.Round(_powerPerc, 1) * 10);
                // The cast holds because DoActivate always creates a CompactMini.
                var clsRegister = (_laser as CompactMini).m_Register;
                clsRegister.m_stStatus_Regster.PowerValue = powerPerc + (int)(Math.Round(_randomValue.Sample() * magForGaussian,1) * 10.0);
                // Temperature is a whole number from 0 to 50, since Next excludes its upper bound.
                clsRegister.m_stStatus_Regster.Temp = _randomInt.Next(0, 51);
            }
        }

        #region Alarms
        public override void ClearAlarms()
        {
            if (IsActivated)
            {
                lock (_alarmObject)
                {
                    // A copy is iterated because ErrorReset, Reconnect and ClearAlarm are called
                    // inside the loop.
                    int[] alarmArray = GetAlarmList().ToArray();
                    foreach (var fullErrCode in alarmArray)
                    {
                        // The last two digits give the code back: with Index 2, code 10 is stored
                        // as 32210, and 32210 % 100 is 10.
                        var errCode = fullErrCode % 100;
                        switch (errCode)
                        {
                            case 10:
                            case 11:
                                ErrorReset();
                                break;

                            case 98:
                            case 99:
                                // Connection alarms go away only if Reconnect succeeds; otherwise
                                // they stay in the list.
                                Reconnect();
                                break;

                            default:
                                ClearAlarm(fullErrCode);
                                break;
                        }
                    }
                }
            }
            else
                base.ClearAlarms();
        }
        #endregion

        private int CreateEigenAlarmCode(int alarmCode)
        {
            // Index 0 with code 99 gives 32099.
            return (_alarmPrefix * 1000) + (Index * 100) + alarmCode;
        }
    }
}
