/*
 * Four device-level safety commands, each reporting success as a bool.
 */
namespace TalnoTec
{
    public interface ILaserSafety
    {
        bool ResetCriticalError();
        bool ShutdownLaser();
        bool RestoreDefaultSettings();
        bool SaveCurrentSettings();
    }
}
