using System.Collections.Generic;

namespace TalnoTec
{
    /// <summary>
    /// Read-only diagnostics & manufacturing info.
    /// </summary>
    public interface ILaserDiagnostics
    {
        /// <summary>
        /// Keys name the individual sensors. Values are in the unit noted on each line.
        /// </summary>
        Dictionary<string, double> GetLaserTemperatures();   // in °C
        Dictionary<string, double> GetLaserCurrents();       // in A
        Dictionary<string, double> GetLaserVoltages();       // in V
        Dictionary<string, double> GetExtendedLaserCurrents(); // in A

        uint GetExternalTriggerRateHz();                    // EPRR
        double GetOperatingHours();                          // Hours

        string GetSerialNumber();
        string GetPartNumber();
        string GetFirmwareDetails();
        string GetLaserDescription();
    }
}
