/*
 * Maps each readable item to an int index by name. Indices 0 through 56 cover status flags,
 * program state, power, pulse and cooling values; 66 through 75 cover the OW words; and 90 through
 * 95 cover the parts of the last message. No name here uses 57–65 or 76–89.
 */
namespace TalnoTec
{
    /* * Trumpf laser (OPC UA) data read node no * */
    public class csReadNodeNo
    {
        /// <summary>
        /// Declared static readonly rather than const, so the values are read at run time and
        /// cannot be used as switch case labels or in other constant expressions.
        /// </summary>
        public static readonly int EXT_ACTIVATION_ACTIVE = 0;
        public static readonly int LASER_WARNING_LAMP_IS_ON = 1;
        public static readonly int LASER_READY = 2;
        public static readonly int LASER_IS_ON = 3;
        public static readonly int LASER_ASSIGNED = 4;
        public static readonly int PILOT_LASER_IS_ON = 5;
        public static readonly int PROG_COMPLETED = 6;
        public static readonly int FAULT_LASER = 7;
        public static readonly int PROG_ACTIVE = 8;
        public static readonly int PROG_CANCELLED = 9;
        public static readonly int PROGRAM_NO = 10;
        public static readonly int PROGRAM_LINE_NO = 11;
        public static readonly int LASER_ON_PHASE = 12;
        public static readonly int LIGHTPATH_BLOCKED = 13;
        public static readonly int LLK_OPEN = 14;
        public static readonly int LLR_OFF = 15;
        public static readonly int MAINTENANCE = 16;
        public static readonly int MONITORING = 17;
        public static readonly int POWER_LIMIT = 18;
        public static readonly int AUXILIARYHEATING_ACTIVE = 19;
        public static readonly int FIRMWAREUPDATE_ACTIVE = 20;
        public static readonly int SIK_OPEN = 21;
        public static readonly int SLEEPMODE_ACTIVE = 22;
        public static readonly int SYNC_OPEN = 23;
        public static readonly int SYS_READY = 24;
        public static readonly int SYS_LASER_ESTOP_OPEN = 25;
        public static readonly int PULSE_POWER = 26;
        public static readonly int PULSE_POWER_NOMINAL = 27;
        public static readonly int CW_POWER = 28;
        public static readonly int POWER = 29;
        public static readonly int ENERGEY = 30;
        public static readonly int FREQUENCY = 31;
        public static readonly int FREQUENCY_NOMINAL = 32;
        public static readonly int PULSE_DURATION = 33;
        public static readonly int PULSE_DURATION_NOMINAL = 34;
        public static readonly int PULSE_NUMBER = 35;
        public static readonly int PULSE_NUMBER_NOMINAL = 36;
        public static readonly int COOLING_DI_PRESSURE_DIFF = 37;
        public static readonly int COOLING_DI_RETURN_PRESSURE = 38;
        public static readonly int COOLING_PRESSURE_OUT_EXT = 39;
        public static readonly int COOLING_PRESSURE_IN_EXT = 40;
        public static readonly int COOLING_TEMP_WATER_IN_EXT = 41;
        public static readonly int COOLING_PWM_X30_MV = 42;
        public static readonly int COOLING_TEMP_TANK_SET_TRACKING = 43;
        public static readonly int COOLING_TEMP_COOLING_WATER = 44;
        public static readonly int COOLING_PRESSURE_PUMP = 45;
        public static readonly int COOLING_FC_MAX_FREQUENCY = 46;
        public static readonly int COOLING_FC_FREQUENCY_PUMP = 47;
        public static readonly int COLLING_TEMP_X80 = 48;
        public static readonly int COLLING_PRES_X90 = 49;
        public static readonly int COLLING_SPEED_FAN = 50;
        /// <summary>
        /// Indices 51 to 56 follow the cooling group and end the consecutive run at 56.
        /// </summary>
        public static readonly int LASER_CONTROL_IS_ON = 51;
        public static readonly int MACHINE_COOLING_READY = 52;
        public static readonly int PROCESS_FAULT = 53;
        public static readonly int PROCESS_MONITORING = 54;
        public static readonly int EMISSION_ON = 55;
        public static readonly int LASER_POWER = 56;
        /// <summary>
        /// The OW words sit at 60 plus the word number, from OW06 = 66 to OW15 = 75.
        /// </summary>
        public static readonly int OW06 = 66;
        public static readonly int OW07 = 67;
        public static readonly int OW08 = 68;
        public static readonly int OW09 = 69;
        public static readonly int OW10 = 70;
        public static readonly int OW11 = 71;
        public static readonly int OW12 = 72;
        public static readonly int OW13 = 73;
        public static readonly int OW14 = 74;
        public static readonly int OW15 = 75;
        /// <summary>
        /// The six LASTMESSAGE indices, 90 to 95, form one block after a gap from 75.
        /// </summary>
        public static readonly int LASTMESSAGE_TYPE = 90;
        public static readonly int LASTMESSAGE_COMPID = 91;
        public static readonly int LASTMESSAGE_COMPNUM = 92;
        public static readonly int LASTMESSAGE_MSGCODE = 93;
        public static readonly int LASTMESSAGE_SHORTTEXT = 94;
        public static readonly int LASTMESSAGE_TIMESTAMP = 95;
    }
}
