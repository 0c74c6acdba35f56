namespace TalnoTec
{
    /// <summary>
    /// COH fiber Laser 쓰기 위해  Node번호에 대한 정의
    /// </summary>
    public class csWriteCOH
    {
        public const int SYSTEM_START = 0;
        public const int LASER_START = 1;
        public const int PILOT_LASER = 2;
        public const int LASER_RESET = 3;
        public const int CONTROL_MODE = 4;
    }
}
