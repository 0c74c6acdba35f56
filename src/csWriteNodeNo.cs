namespace TalnoTec
{
    /// <summary>
    /// Laser데이터를 쓰기위한 Node번호에 대한 정의
    /// </summary>
    public class csWriteNodeNo
    {
        public const int EXT_ACTIVATION = 0;
        public const int LASER_RESET = 1;
        public const int LASER_ON = 2;
        public const int PROG_STOP = 3;
        public const int PSTART_DYN = 4;
        public const int REQUEST_LASER = 5;
        public const int PSTART_STATICAL = 6;
        public const int INQUIRY_1 = 7;
        public const int INQUIRY_2 = 8;
        public const int PILOT_LASER_ON = 9;
        public const int FAULT_EXT = 10;
        public const int LOCK_OPERATING_PANEL = 11;
        public const int PROGRAM_NO = 12;
        public const int LIGHT_PATH_NO = 13;
        /// <summary>
        /// The IW03 to IW20 entries occupy 14 to 31 with no gaps, so each IWnn maps to node nn +
        /// 11.
        /// </summary>
        public const int IW03 = 14;
        public const int IW04 = 15;
        public const int IW05 = 16;
        public const int IW06 = 17;
        public const int IW07 = 18;
        public const int IW08 = 19;
        public const int IW09 = 20;
        public const int IW10 = 21;
        public const int IW11 = 22;
        public const int IW12 = 23;
        public const int IW13 = 24;
        public const int IW14 = 25;
        public const int IW15 = 26;
        public const int IW16 = 27;
        public const int IW17 = 28;
        public const int IW18 = 29;
        public const int IW19 = 30;
        public const int IW20 = 31;
    }
}
