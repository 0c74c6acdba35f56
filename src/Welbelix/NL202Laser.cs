/*
 * Exposes an NL202 laser as a Device by building a LaserDeviceNL202 from the LaserConfig on
 * activation and forwarding each call to it. DoActivate has to run before the other calls do
 * anything: it stores the config, creates the device object, connects it and sets IsSimul.
 * DoDeactivate disconnects the object and clears IsSimul. Every public method first checks
 * IsActivated and then checks that _laserObj is a LaserDeviceNL202, and returns a fixed fallback
 * if either check fails: false for bool results, -1 for most numbers, and nothing for void calls.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using System;
using System.Diagnostics;
using System.Reflection;

namespace TalnoTec.Welbelix
{
    public class NL202Laser : Device
    {
        public const int MAX_SLAVES = 5;

        /// <summary>
        /// Type passed to the constructor; it is stored apart from the config's LaserType and not
        /// compared with it here.
        /// </summary>
        protected eLaserDeviceType _laserType { get; set; }
        protected string LOG_TAG = "Laser";
        protected readonly Logger LOG = new Logger("Laser");
        /// <summary>
        /// Simulation flag from the caller's settings; it is ORed with the config's IsSimul, so
        /// either flag alone switches simulation on.
        /// </summary>
        protected bool _isSimulBySetting;

        protected LaserConfig _config;
        /// <summary>
        /// Null until the first DoActivate and replaced on every later one; the is-check in each
        /// method also fails while it is null.
        /// </summary>
        protected LaserObj _laserObj;
        protected bool _isConnected = false;

        /// <summary>
        /// Returns the name of the calling method by reading the stack frame one level up; it is
        /// used to prefix the enter log lines.
        /// </summary>
        private string GetFuncName()
        {
            StackFrame frame = new StackFrame(1);
            var method = frame.GetMethod();
            return method.Name;
        }

        /// <summary>
        /// Sets identity fields only; nothing is connected until DoActivate runs.
        /// </summary>
        public NL202Laser(string deviceId, eLaserDeviceType type, bool isSimulBySetting)
        {
            this.DeviceId = deviceId;
            this.Type = DeviceType.Laser;
            this.CommType = Aurora.Api.CommunicationType.Serial;
            _laserType = type;
            _isSimulBySetting = isSimulBySetting;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            LOG.I(GetFuncName() + " enter");

            _config = config as LaserConfig;
            // The device object and IsSimul get the same OR of the two simulation flags, so the
            // two always agree after activation.
            _laserObj = new LaserDeviceNL202(DeviceId, _config, _isSimulBySetting || _config.IsSimul);

            // Connect returns nothing, so success is read back through GetConnected: connected
            // maps to 0 and not connected to the COMMUNICATION_ERR code.
            _laserObj.Connect();
            IsSimul = _isSimulBySetting || _config.IsSimul;

            return _laserObj.GetConnected() ? 0 : (int)eLaserErr.COMMUNICATION_ERR;
        }

        protected override int DoDeactivate()
        {
            LOG.I(GetFuncName() + " enter");

            // The device object is disconnected but kept until the next DoActivate replaces it;
            // IsSimul goes back to false until activation sets it again.
            _laserObj.Disconnect();
            IsSimul = false;

            return 0;
        }

        /// <summary>
        /// Returns false while deactivated without asking the device object, even though that
        /// object outlives deactivation.
        /// </summary>
        public bool GetConnected()
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetConnected();

            return false;
        }

        /// <summary>
        /// -1 means no reading, either because the laser is not activated or because the object is
        /// not an NL202. The diode index is passed through without a range check.
        /// </summary>
        public double GetTemperature(int diode)
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetTemperature(diode);

            return -1;
        }

        /// <summary>
        /// On both fallback paths the ref arguments keep whatever values the caller passed in, and
        /// false is returned.
        /// </summary>
        public bool GetLastError(ref int errorCode, ref string errorMsg)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetLastError(ref errorCode, ref errorMsg);

            return false;
        }

        /// <summary>
        /// Does nothing when not activated, so an error recorded at that point is lost.
        /// </summary>
        public void SetError(int errorCode, string errorMsg)
        {
            if (IsActivated == false)
                return;

            if (_laserObj is LaserDeviceNL202)
            {
                (_laserObj as LaserDeviceNL202).SetError(errorCode, errorMsg);
            }
        }

        /// <summary>
        /// False here can mean not activated, wrong device object, or a failure reported by the
        /// device; the caller cannot tell these apart. The command and setter methods below follow
        /// the same pattern.
        /// </summary>
        public bool RunLaser()
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).RunLaser();

            return false;
        }

        public bool StartBurstShot()
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).StartBurstShot();

            return false;
        }

        public bool StopLaser()
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).StopLaser();

            return false;
        }

        public bool StopShot()
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).StopShot();

            return false;
        }

        public bool ResetFault()
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).ResetFault();

            return false;
        }

        /// <summary>
        /// The value is forwarded as given, with no range check at this layer; the int setters
        /// below do the same.
        /// </summary>
        public bool SetPumpLevel(double dValue)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).SetPumpLevel(dValue);

            return false;
        }

        public bool SetBurstCount(int nBurst)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).SetBurstCount(nBurst);

            return false;
        }

        public bool SetBurstMode(int nFireMode)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).SetBurstMode(nFireMode);

            return false;
        }

        public bool SetRepetitionRate(int nRepetition)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).SetRepetitionRate(nRepetition);

            return false;
        }

        public bool SetEnergyLevel(int nMod)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).SetEnergyLevel(nMod);

            return false;
        }

        public bool SetWaveLength(int nWaveLength)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).SetWaveLength(nWaveLength);

            return false;
        }

        public bool SetAttenuator(double dValue)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).SetAttenuator(dValue);

            return false;
        }

        public bool SetSyncMode(int nMode)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).SetSyncMode(nMode);

            return false;
        }

        /// <summary>
        /// Calls through the abstract LaserObj instead of casting. Virtual dispatch still reaches
        /// the LaserDeviceNL202 override, so the result matches the cast form used elsewhere.
        /// </summary>
        public bool SetLaserParam(int nIndex, double dValue)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return _laserObj.SetLaserParam(nIndex, dValue);

            return false;
        }

        /// <summary>
        /// Returns only whether the read succeeded; no parameter value comes back through this
        /// call.
        /// </summary>
        public bool GetLaserParam(int nIndex)
        {
            if (IsActivated == false)
                return false;

            if (_laserObj is LaserDeviceNL202)
                return _laserObj.GetLaserParam(nIndex);

            return false;
        }

        /// <summary>
        /// Void, so neither a check result nor the inactive path is reported back to the caller.
        /// </summary>
        public void CheckLaserParmeter(int nSynMode,
                           int nBurstMode,
                           int nBurstCount,
                           int nWaveLength,
                           int nRepetitionRate,
                           double dAtt)
        {
            if (IsActivated == false)
                return;

            if (_laserObj is LaserDeviceNL202)
            {
                (_laserObj as LaserDeviceNL202).CheckLaserParmeter(nSynMode,nBurstMode, nBurstCount, nWaveLength, nRepetitionRate, dAtt);
            }
        }

        /// <summary>
        /// This and the getters below exist only on LaserDeviceNL202, not on LaserObj, which is why
        /// they need the cast. The -1 fallback displays as Not Initialized through
        /// LaserStateConverter.
        /// </summary>
        public int GetState()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetState();

            return -1;
        }

        /// <summary>
        /// Returns -1 when not activated but 0 when the device object is not an NL202; GetAttTrans
        /// below splits its fallbacks the same way.
        /// </summary>
        public double GetPumpLevel()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetPumpLevel();

            return 0;
        }

        public int GetBurstMode()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetBurstMode();

            return -1;
        }

        /// <summary>
        /// Uses the same -1 fallback for both guards, like the remaining int getters.
        /// </summary>
        public int GetBurstCount()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetBurstCount();

            return -1;
        }

        public double GetAttTrans()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetAttTrans();

            return 0;
        }

        public int GetRepetitionRate()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetRepetitionRate();

            return -1;
        }

        public int GetWaveLength()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetWaveLength();

            return -1;
        }

        public int GetEnergyLevel()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetEnergyLevel();

            return -1;
        }

        public int GetSyncMode()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetSyncMode();

            return -1;
        }

        /// <summary>
        /// Uses the same -1 fallback; the value is whatever LaserDeviceNL202 reports.
        /// </summary>
        public int GetQSWadjDelay()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetQSWadjDelay();

            return -1;
        }

        /// <summary>
        /// Returns -1 on either fallback, so a real count of 0 is still distinguishable from "no
        /// data".
        /// </summary>
        public int GetShotCnt()
        {
            if (IsActivated == false)
                return -1;

            if (_laserObj is LaserDeviceNL202)
                return (_laserObj as LaserDeviceNL202).GetShotCnt();

            return -1;
        }
    }
}
