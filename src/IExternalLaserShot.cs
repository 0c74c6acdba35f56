/*
 * Switches the laser shot on or off for a laser chosen by number and reads it back as an int.
 */
namespace TalnoTec
{
    public interface IExternalLaserShot
    {
        void SetLaserShot(int iLaserNo, bool bLaserShotOn);
        int GetLaserShot(int iLaserNo);
    }
}
