namespace TalnoTec.Views
{
    internal enum ePowerCalibPhase
    {
        /// <summary>
        /// With Idle at -1, Init starts at 0 and the later phases follow as 1, 2 and 3.
        /// </summary>
        Idle = -1,
        Init,
        Collecting,     // 교정 데이터 수집 중
        LaserPowerSet,  
        Finish          // 교정 데이터 저장
    }

    public enum ePowerModelCalib
    {
        LUT,             // 완전 역보간
        Lin1Seg,         // 단일 선형 회귀
        Lin2Seg          // 2구간 선형 회귀
    }
}
