using Aurora.Api;

namespace TalnoTec.Welbelix
{
    #region enum

    /// <remarks>
    /// 연결장치 종류. NL202 - 0, NL100 - 1, SNP - 2, NL1000 - 3, NL1000-IE - 4 
    /// </remarks>
    public enum eLaserDeviceType
    {
        UNKNOWN = -1,
        /// <summary>
        /// 연결장치 종류. NL202 - 0, NL100 - 1, SNP - 2, NL1000 - 3, NL1000-IE - 4 
        /// </summary>
        NL202 = 0
    }
    #endregion enum
}
