namespace TalnoTec.Amplitude
{
    /// <summary>
    /// 외부 제어(traser) / 내부 제어(s-pulse))
    /// </summary>
    public enum eLaserAlignment
    {
        /// <summary>
        /// 외부 제어 (traser)
        /// </summary>
        NO = 0,
        /// <summary>
        /// 내부 제어 (s-pulse)
        /// </summary>
        YES = 1
    }

    /// <summary>
    /// 분주 제어(s-pulse)
    /// </summary>
    public enum eLaserGate
    {
        /// <summary>
        /// OFF
        /// </summary>
        INTERNAL = 0,
        /// <summary>
        /// ON
        /// </summary>
        EXTERNAL = 1
    }

    /// <summary>
    /// Power 제어(s-pulse)
    /// </summary>
    public enum eLaserPowerTransmission
    {
        /// <summary>
        /// Power 제어(s-pulse)
        /// </summary>
        RF_POWER = 0,
        /// <summary>
        /// Power 제어(s-pulse)
        /// </summary>
        LASER_POWER_TRANS = 1,
        /// <summary>
        /// Power 제어(s-pulse)
        /// </summary>
        LASER_POWER = 2
    }

    /// <summary>
    /// 출력 상태(t-laser)
    /// </summary>
    public enum eLaserTransmission
    {
        /// <summary>
        /// Laser Run, Emission OFF, Shutter Close
        /// </summary>
        Software = 0,

        /// <summary>
        /// Laser Run, Emission ON, Shutter Open
        /// </summary>
        AnalogInput = 1
    }

    /// <summary>
    /// 분주 제어(t-laser)
    /// </summary>
    public enum eLaserTrigger
    {
        /// <summary>
        /// Internal
        /// </summary>
        INTERNAL = 0,
        /// <summary>
        /// External
        /// </summary>
        EXTERNAL = 1
    }
}
