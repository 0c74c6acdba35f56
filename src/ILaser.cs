/*
 * Defines the common device contract. Open takes a LaserConfig and returns an int code, and
 * DisConnect and GetConnected manage the link. SetData and GetData address a value by an integer
 * target, while the other members switch main and pilot emission and report status as bools or
 * strings.
 */
namespace TalnoTec
{
    public interface ILaser
    {
        int Open(LaserConfig Config);
        void DisConnect();
        bool GetConnected();

        int SetData(int nTarget, int value);
        string GetData(int nTarget);

        int LaserOn();
        int LaserOff();
        int PilotLaserOn();
        int PilotLaserOff();

        bool GetInitCommunication();
        bool GetEmissionStatus();
        bool GetLaserReady();
        bool GetLaserError();
        bool GetWariningStatus();
        bool GetPilotLaserStatus();
        string GetControlMode();
        string GetPowerCenter();
        string GetPowerRing();
        bool GetStartLaserSetBitStatus();
        bool GetLaserStartSetBitStatus();
        bool GetPilotLaserSetBitStatus();
        bool GetLaserResetSetBitStatus();
        bool GetControlModeSetStatus();
    }
}
