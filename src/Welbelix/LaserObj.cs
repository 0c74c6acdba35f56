/*
 * Abstract contract for a laser driver covering connection, error and temperature queries, run and
 * stop commands, parameter setters and a parameter check. NL202Laser holds one instance through
 * this type. Most methods return bool for success, and GetLastError hands the last error back
 * through its ref arguments.
 */
namespace TalnoTec.Welbelix
{
    public abstract class LaserObj
    {
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract bool GetConnected();
        public abstract double GetTemperature(int diode);
        public abstract void SetError(int errorCode, string errorMsg);
        public abstract bool GetLastError(ref int ErrorCode, ref string ErrorMsg);

        public abstract bool RunLaser();
        public abstract bool StartBurstShot();
        public abstract bool StopLaser();
        public abstract bool StopShot();
        public abstract bool ResetFault();

        public abstract bool SetPumpLevel(double dValue);
        public abstract bool SetBurstCount(int nBurst);
        public abstract bool SetBurstMode(int nFireMode);
        public abstract bool SetRepetitionRate(int nRepetition);
        public abstract bool SetEnergyLevel(int nMod);
        public abstract bool SetWaveLength(int nWaveLength);
        public abstract bool SetAttenuator(double dValue);
        public abstract bool SetSyncMode(int nMode);
        /// <summary>
        /// Index-based access alongside the named setters; GetLaserParam reports only success and
        /// returns no parameter value.
        /// </summary>
        public abstract bool SetLaserParam(int nIndex, double dValue);
        public abstract bool GetLaserParam(int nIndex);

        public abstract void CheckLaserParmeter(int nSynMode,
                           int nBurstMode,
                           int nBurstCount,
                           int nWaveLength,
                           int nRepetitionRate,
                           double dAtt);
    }
}
