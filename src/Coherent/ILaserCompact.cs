/*
 * Declares the contract for a compact laser driver. A config object opens the link, and error
 * flags can be read and reset. Output power is set through a value named as a percentage, with
 * conversion to and from watts through loaded calibration data. Mode, status and error registers
 * come back as snapshots in value structs, and the enums select the laser, the model and the
 * calibration type.
 */
using System.Collections.Generic;

namespace TalnoTec.Coherent
{
    #region enum

    public enum eCoherentIRLaser
    {
        /// <summary>
        /// 코어런트
        /// </summary>
        RapidLX = 0
    }

    /// <summary>
    /// 레이저 CompactMini모델
    /// </summary>
    public enum eLaserCoherentModel
    {
        /// <summary>
        /// 레이저 CompactMini모델
        /// </summary>
        CompactMini = 0
    }

    /// <summary>
    /// Calibration model types; one Watt2Power overload takes one of these to choose the conversion
    /// instead of the configured calibration method.
    /// </summary>
    public enum eModelType
    {
        LUT = 0,
        Lin1Seg = 1,
        Lin2Seg = 2
    }

    #endregion enum

    #region struct

    /// <summary>
    /// Because this and the other register types are structs, each Get...Info call returns a copy,
    /// and changing its fields does not change the driver's state.
    /// </summary>
    public struct STRUCT_ERROR_REGISTER
    {
        public bool bPeltier_Cooler_Over_Temp;
        public bool bPeltier_Cooler_Under_Temp;
        public bool bFiber_Over_Temp;
        public bool bFiber_Plug_Control_Error;
        public bool bError_During_Laser_On;
        public bool bPeltier_Cooler_Temp_Upper_40;
        public bool bPeltier_Cooler_Temp_Under_10;
        public bool bOver_Temp_Diode;
        public bool bUnder_Temp_Diode;
        public bool bUSB_Interface_Broken;
        public string ErrMsg;
    };

    public struct STRUCT_LASER_MODE_REGISTER
    {
        public bool bPeltierCooler_HeatingCooling;
        public bool bCurrent_Set_External;
        public bool bLaser_Control_External;
        public bool bPulserOn;
        public bool bVT100On;
    };

    public struct STRUCT_STATUS_REGISTER
    {
        public bool bPowerOn;
        public bool bLaserOn;
        public bool bErrorStatus;
        public bool bFatalError;
        public bool bEmission;
        public int PowerValue;
        public int Temp;
        public string SerialNumber;
    };

    #endregion struct

    interface ILaserCompact
    {
        double LaserTargetPower { get; set; }
        bool NeedConfigSave { get; set; }
        /// <summary>
        /// Returns an int result code rather than a bool; IsConnected reports the link state
        /// afterwards.
        /// </summary>
        int Connect(LaserCompactMiniConfig conn);

        int Disconnect();

        int Reconnect();

        bool IsConnected();

        bool IsNetworkError { get; }
        bool IsLaserError { get; }
        void ErrorReset();

        bool SetOutputPower(double powerPerc);

        void LoadLaserCalibrationData();

        List<(double, double)> GetPowerCalData();

        /// <summary>
        /// Has the same inputs as the overload below except for an explicit eModelType.
        /// </summary>
        double Watt2Power(double watt);

        double Watt2Power(double watt, eModelType calibType);

        double Power2Watt(double powerPerc);

        void SetLaserPowerCalibMethod(string powerCalibMethod);

        string GetLaserPowerCalibMethod();

        STRUCT_LASER_MODE_REGISTER GetLaserModeInfo();

        STRUCT_STATUS_REGISTER GetLaserStatusInfo();

        STRUCT_ERROR_REGISTER GetLaserErrMsgInfo();

        void Update();
    }

}
