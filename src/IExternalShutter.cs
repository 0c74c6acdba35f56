/*
 * Opens, closes and queries an outside shutter for each laser number, and switches a display
 * laser.
 */
namespace TalnoTec
{
    public interface IExternalShutter
    {
        void SetExternalShutterOpen(int iLaserNo, bool bOpen);
        bool IsExternalShutterOpened(int iLaserNo);
        void SetDispLaser(bool bOn);
    }
}
