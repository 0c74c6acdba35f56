/*
 * Names nineteen consecutive int indices, 0 through 18, for the values a caller reads: status
 * items, control mode, water flow, water temperature and humidity for a main unit and two modules,
 * the error message and two power readings.
 */
namespace TalnoTec
{
    /// <summary>
    /// COH fiber Laser 데이터를 읽기 위해  Node번호에 대한 정의
    /// </summary>
    public class csReadCOH
    {
        /// <summary>
        /// Being const, these values can serve as switch case labels.
        /// </summary>
        public const int INIT_COMMUNICATION = 0;
        public const int EMS_STATUS = 1;
        public const int MAINS_STATUS = 2;
        public const int WARNING_STATUS = 3;
        public const int ERROR_STATUS = 4;
        public const int PILOT_LASER_STATE = 5;
        public const int CONTROL_MODE = 6;
        public const int WATER_FLOW_MAIN = 7;
        public const int WATER_FLOW_MODULE_1 = 8;
        public const int WATER_FLOW_MODULE_2 = 9;
        public const int WATER_TEMP_MAIN = 10;
        public const int WATER_TEMP_MODULE_1 = 11;
        public const int WATER_TEMP_MODULE_2 = 12;
        public const int HUMIDITY_MAIN = 13;
        public const int HUMIDITY_MODULE_1 = 14;
        public const int HUMIDITY_MODULE_2 = 15;
        public const int ERROR_MESSAGE = 16;
        public const int LASER_POWER_CENTER = 17;
        public const int LASER_POWER_RING = 18;
    }
}
