/*
 * Names the int indices a caller writes to: single flags 0 through 11, program and light path
 * numbers at 12 and 13, and input words IW03 to IW20 at 14 through 31. A second set of INPUT_
 * names aliases each of these same values, so either spelling addresses the same index.
 */
namespace TalnoTec
{
    /// <summary>
    /// Laser데이터를 쓰기위한 Node번호에 대한 정의
    /// </summary>
    public class csWriteNodeNo
    {
        /// <summary>
        /// const values are copied into calling code when it is compiled, so a changed value
        /// reaches other assemblies only after they are rebuilt.
        /// </summary>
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
        /// The IW words sit at the word number plus 11: IW03 is 14 and IW20 is 31.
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

        // The names the TruFiber driver uses for the same nodes.
        public const int INPUT_BIT_WORD0_EXTACTIV = EXT_ACTIVATION;
        /// <summary>
        /// Each alias is defined from its base constant, so changing a base value moves the alias
        /// with it. Because they share values, an alias and its base cannot both be case labels in
        /// one switch.
        /// </summary>
        public const int INPUT_BIT_WORD0_RESET = LASER_RESET;
        public const int INPUT_BIT_WORD0_LASERON = LASER_ON;
        public const int INPUT_BIT_WORD0_PROGSTOP = PROG_STOP;
        public const int INPUT_BIT_WORD0_PSTARTDYN = PSTART_DYN;
        public const int INPUT_BIT_WORD0_REQUEST_LASER = REQUEST_LASER;
        public const int INPUT_BIT_WORD0_PSTARTSTATICAL = PSTART_STATICAL;
        public const int INPUT_BIT_WORD0_INQUIRY_1 = INQUIRY_1;
        public const int INPUT_BIT_WORD0_INQUIRY_2 = INQUIRY_2;
        public const int INPUT_BIT_WORD0_PILOT_LASER_ON = PILOT_LASER_ON;
        public const int INPUT_BIT_WORD0_FAULT_EXT = FAULT_EXT;
        public const int INPUT_BIT_WORD0_LOCK_OPERATING_PANEL = LOCK_OPERATING_PANEL;
        /// <summary>
        /// These two resolve to 12 and 13, the same indices as PROGRAM_NO and LIGHT_PATH_NO.
        /// </summary>
        public const int INPUT_WORD1_PROGRAM_NO = PROGRAM_NO;
        public const int INPUT_WORD1_LIGHTPATH_NO = LIGHT_PATH_NO;
        /// <summary>
        /// INPUT_WORDn equals IWnn, so INPUT_WORD3 is 14 and INPUT_WORD20 is 31.
        /// </summary>
        public const int INPUT_WORD3 = IW03;
        public const int INPUT_WORD4 = IW04;
        public const int INPUT_WORD5 = IW05;
        public const int INPUT_WORD6 = IW06;
        public const int INPUT_WORD7 = IW07;
        public const int INPUT_WORD8 = IW08;
        public const int INPUT_WORD9 = IW09;
        public const int INPUT_WORD10 = IW10;
        public const int INPUT_WORD11 = IW11;
        public const int INPUT_WORD12 = IW12;
        public const int INPUT_WORD13 = IW13;
        public const int INPUT_WORD14 = IW14;
        public const int INPUT_WORD15 = IW15;
        public const int INPUT_WORD16 = IW16;
        public const int INPUT_WORD17 = IW17;
        public const int INPUT_WORD18 = IW18;
        public const int INPUT_WORD19 = IW19;
        public const int INPUT_WORD20 = IW20;
    }
}
