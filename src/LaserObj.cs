/*
 * Declares the abstract contract a laser driver class fills in: open and close, status and error
 * queries, run, stop and burst control, the individual parameter setters, and index-based
 * SetData/GetData and SetLaserParam/GetLaserParam access. Only Initialize has a body, and it
 * returns 0 unless a subclass overrides it.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Xml.Serialization;
using Aurora.Api.Devices;

namespace TalnoTec
{
    /// <summary>
    /// Laser class
    /// </summary>
    public abstract class LaserObj
    {
        /// <summary>
        /// Each instance creates its own logger under the name "Laser", available to subclasses.
        /// </summary>
        protected Aurora.Api.Logger Log = new Aurora.Api.Logger("Laser");
        public abstract int Open(LaserConfig Config);

        public abstract void Close();
 
        public abstract bool GetConnected();

        public abstract double GetTemperature(int diode);

        public abstract void SetError(int errorCode, string errorMsg);
        public abstract bool GetLastError(ref int ErrorCode, ref string ErrorMsg);
        /// <summary>
        /// What nTarget selects is left to each subclass.
        /// </summary>
        public abstract int SetData(int nTarget, int value);
        public abstract string GetData(int nTarget);

        public abstract bool RunLaser();

        public abstract bool StartBurstShot();

        public abstract bool StopLaser();

        public abstract bool StopShot();

        public abstract bool ResetFault();

        public abstract void GetLaserPower(out List<double> lsPower);


        /// <summary>
        /// Returns an int, while the other status-style queries here return bool.
        /// </summary>
        public abstract int GetLaserError();
        public abstract bool SetPumpLevel(double dValue);

        public abstract bool SetBurstCount(int nBurst);

        public abstract bool SetBurstMode(int nFireMode);

        public abstract bool SetRepetitionRate(int nRepetition);

        public abstract bool SetEnergyLevel(int nMod);

        public abstract bool SetWaveLength(int nWaveLength);

        public abstract bool SetAttenuator(double dValue);

        public abstract bool SetSyncMode(int nMode);

        public abstract bool SetLaserParam(int nIndex, double dValue);

        public abstract bool GetLaserParam(int nIndex);

        public abstract void CheckLaserParmeter(int nSynMode, int nBurstMode, int nBurstCount, int nWaveLength, int nRepetitionRate, double dAtt);

        /// <summary>
        /// The default does no setup and reports success with 0.
        /// </summary>
        public virtual int Initialize(LaserConfig config)
        {
            return 0;
        }
    }
}
