using Aurora.Api;

namespace TalnoTec.Welbelix
{
    #region enum

    /// <remarks>
    /// 연결장치 종류. NL202 - 0, NL100 - 1, SNP - 2, NL1000 - 3, NL1000-IE - 4 
    /// </remarks>
    public enum eLaserDeviceType
    {
        /// <summary>
        /// -1 lies outside the device numbering, where NL202 is 0, so it cannot collide with a real
        /// device.
        /// </summary>
        UNKNOWN = -1,
        /// <summary>
        /// 연결장치 종류. NL202 - 0, NL100 - 1, SNP - 2, NL1000 - 3, NL1000-IE - 4 
        /// </summary>
        NL202 = 0
    }

    /// <summary>The parameters the status sequence reads, numbered as NL202.ReadParam.</summary>
    public enum eLaserParamIndex
    {
        /// <summary>
        /// Each member takes its number from NL202.ReadParam, so casting between the two keeps the
        /// parameter. A new member needs a matching ReadParam entry.
        /// </summary>
        STATE = NL202.ReadParam.NL202_Get_State,
        FAULT_CODE = NL202.ReadParam.NL202_Get_FaultCode,
        FAULT_MSG = NL202.ReadParam.NL202_Get_FaultMsg,
        PUMP_LEVEL = NL202.ReadParam.NL202_Get_PumpLevel,
        WAVELENGTH = NL202.ReadParam.NL202_Get_Wavelenth,
        ENERGYLEVEL = NL202.ReadParam.NL202_Get_EnergyLevel,
        TTEC1 = NL202.ReadParam.NL202_Get_TTec1,
        BURSTMODE = NL202.ReadParam.NL202_Get_BurstMode,
        QSWADJ_DELAY = NL202.ReadParam.NL202_Get_QSWAdjDelay,
        BURSTLENTH = NL202.ReadParam.NL202_Get_BurstLenth,
        SYNCMODE = NL202.ReadParam.NL202_Get_SyncMode,
        SH1TEMP = NL202.ReadParam.NL202_Get_SH1Temp,
        ATT_TRANS = NL202.ReadParam.NL202_Get_AttnTrans,
        REPETITION_RATE = NL202.ReadParam.NL202_Get_RepetitionRate,
        SHOT_COUNTER = NL202.ReadParam.NL202_Get_ShotCnt,
    }
    #endregion enum
}
