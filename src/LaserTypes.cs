using System;
using System.Runtime.InteropServices;

namespace TalnoTec
{
    #region Function Code (C#)
    public enum eFunctionCommand : byte
    {
        SetBaudRate = 0x10,
        GetBaudRate,
        SetInterfaceMode = 0x14,
        GetInterfaceMode,
        SetControlSignal = 0x1A,
        GetControlSignal,
        SetAnalogueSetPoint,
        GetAnalogueSignal,

        SetPulseWaveForm = 0x20,
        GetPulseWaveForm,

        SetPulseRate = 0x22,
        GetPulseRate,

        SetPulseBurstLength = 0x24,
        GetPulseBurstLength,

        SetPumpDutyFactor = 0x26,
        GetPumpDutyFactor,

        SetAllPulseGeneratorParameters = 0x2C,
        GetAllPulseGeneratorParameters = 0x2D,

        RestartPulseGenerator = 0x2F,

        QueryStatusLinesAndAlarms = 0x50,
        QueryLaserTemperatures,
        QueryLaserCurrents,
        QueryLaserVoltages,
        QueryHardwareInterface,

        QueryOperatingHours,

        QueryExternalPulseTriggerRepetitionRate,

        QueryExtendedLaserCurrents = 0x57,

        SetLaserIntoDiagnosisState = 0x60,
        ResetLaserFromDiagnosis,

        GetLaserSerialNumber,
        GetLaserPartNumber,

        GetLaserFirmwareDetails,
        GetLaserDescription,

        ResetCriticalError = 0x70,
        ShutdownLaser,
        RestoreDefaultSettings,
        SaveCurrentSettings
    }

    public enum eLaserStatus
    {
        STATUS_NONE = 0x00000000,
        STATUS_LASER_ON_STEP = 0x00000001,
        STATUS_LASER_READY = 0x00000002,
        STATUS_LASER_OFF_STEP = 0x00000003,
        STATUS_LASER_OFF = 0x00000004,
        STATUS_LASER_ERROR = 0x00000005,
        STATUS_LASER_INFO_CHANGE = 0x00000006
    }

    public enum eLaserType
    {
        ArmLaser = 0,
        TrueDiskLaser,
        TruFiber,
        TruPulse,
        CoherentHyperRapidLaser,
        LaserRapidLX,
        NL202,
        IPG_YLPN,
        IPG_YLS,
        Coherent_Arm_IO,
        Trumpf_IO,
    }

    public enum eLaserErr
    {
        OK = 0,
        COMMUNICATION_ERR = -17000,
        LASER_SETTING_MISSED = -17001,
    }

    public enum NODETYPE : byte
    {
        SBYTE = 0,
        FLOAT = 1,
        STRING = 2,
        UNS16 = 3,
        UNS32 = 4,
        UNS64 = 5,
        BYTE = 6,
        BOOL = 7,
    }

    public enum eTruFiberType
    {
        TruFiberP,
        TruFiberS,
        CalPercentToMeasuredVoltage,
        None
    }

    #endregion

    #region struct
    public struct STRUCT_COMMAND_RESPONSE_NODATA
    {
        public ushort nAnswerCode;
        public ushort nExecutionCode;
        public uint nDataSize;
        public ushort nCheckSum;
    }

    /// <summary>
    /// Структура для работы с данными лазера, передаваемыми при помощи RS-232.
    /// Пока структура взята из клиентского приложения к лазеру FY-527-D.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct STRUCT_LASER_DATA
    {
        public ushort Version;
        /// <summary>
        /// Диодный ток, установленный пользователем (18.0 - 25.5 A). Единицы измерения 0.1 A.
        /// Используется функциями GetSetILD() и SetSetILD().
        /// </summary>
        public ushort SetILD;		                                               // 3,1 2	

        /// <summary>
        /// Выходная мощность, установленная пользователем (10-150 Вт). Единицы измерения 1 мВт.
        /// Используется функциями GetSetPower() и SetSetPower().
        /// </summary>
        public uint SetPower;		                                              // 3,1 2

        /// <summary>
        /// Выходная мощность (0 - 150 Вт). Единицы измерения 0.001 Вт.
        /// Используется функцией GetOutputPower()
        /// </summary>
        public uint OutputPower;       // 3,1 6

        /// <summary>
        /// Средняя температура лазера. Единицы измерения 0.01 градуса Цельсия.
        /// Используется функцией GetMeanTemperature()
        /// </summary>
        public ushort TemperatureMean;              // 3,1 2	

        /// <summary>
        /// Минимальная температура лазера. Единицы измерения 0.01 градуса Цельсия.
        /// Используется функцией GetMinTemperature()
        /// </summary>
        public ushort TemperatureMin;              // 3,1 2

        /// <summary>
        /// Максимальная температура лазера. Единицы измерения 0.01 градуса Цельсия.
        /// Используется функцией GetMaxTemperature()
        /// </summary>
        public ushort TemperatureMax;              // 3,1 2	

        /// <summary>
        /// Температура входа модуля в диапазон нормальной работы. Единицы измерения 1 градус Цельсия.
        /// Используется функцией GetModuleMinTemp()
        /// </summary>
        public byte nModuleMinTemp;         // 3,1

        /// <summary>
        /// Температура входа модуля в диапазон нормальной работы. Единицы измерения 1 градус Цельсия.
        /// Используется функцией GetModuleMaxTemp()
        /// </summary>
        public byte nModuleMaxTemp;         // 3,1

        /// <summary>
        /// Расход воды. Единицы измерения 0.1 л/мин.
        /// Используется функцией GetWaterFlow()
        /// </summary>
        public ushort WaterFlow;                    // 3,1 2

        /// <summary>
        /// Регистр статуса (флаги лазера).
        /// Используется функцией Is_...()
        /// </summary>
        public uint Status1;                        // 3,1 4
        public uint Status2;                        // 3,1 4

        /// <summary>
        /// Регистры флагов предупреждений.
        /// Используется функцией Is_Alarm...()
        /// </summary>
        public uint Alarm1;		                    // 3,1 4
        public uint Alarm2;		                    // 3,1 4

        /// <summary>
        /// Регистры флагов ошибок.
        /// Используется функцией Is_Error...()
        /// </summary>
        public uint Warning1;		                // 3,1 4
        public uint Warning2;		                // 3,1 4

        /// <summary>
        /// Регистры Boolean Ready для модулей.
        /// </summary>
        public uint ModuleUnconnected1;             // 3,1 4
        public uint ModuleUnconnected2;             // 3,1 4
        public uint ModuleUnconnected3;             // 3,1 4
        public uint ModuleUnconnected4;             // 3,1 4
        public uint ModuleDisabled1;                // 3,1 4
        public uint ModuleDisabled2;                // 3,1 4
        public uint ModuleDisabled3;                // 3,1 4
        public uint ModuleDisabled4;                // 3,1 4
        public uint ModuleReserved1;                // 3,1 4
        public uint ModuleReserved2;                // 3,1 4
        public uint ModuleReserved3;                // 3,1 4
        public uint ModuleReserved4;                // 3,1 4
        public uint ModuleFatalDisabled1;           // 3,1 4
        public uint ModuleFatalDisabled2;           // 3,1 4
        public uint ModuleFatalDisabled3;           // 3,1 4
        public uint ModuleFatalDisabled4;           // 3,1 4
        public uint ModuleErrors1;                  // 3,1 4
        public uint ModuleErrors2;                  // 3,1 4
        public uint ModuleErrors3;                  // 3,1 4
        public uint ModuleErrors4;                  // 3,1 4
        public uint ModuleFibersInterlocks1;        // 3,1 4
        public uint ModuleFibersInterlocks2;        // 3,1 4
        public uint ModuleFibersInterlocks3;        // 3,1 4
        public uint ModuleFibersInterlocks4;        // 3,1 4

        /// <summary>
        /// Маска ввода дискретных сигналов для жесткой проводки.
        /// Используется функцией GetHardwiringInputs()
        /// </summary>
        public uint HardwiringInputs;               // 3,1 4

        /// <summary>
        /// Маска вывода дискретных сигналов для жесткой проводки.
        /// Используется функцией GetHardwiringOutputs()
        /// </summary>
        public uint HardwiringOutputs;              // 3,1 4

        /// <summary>
        /// Время нарастания функции управления PDM. Единицы измерения 1 мкс.
        /// </summary>
        public ushort RiseTime;                     // 3,1 2
        public ushort FallTime;                     // 3,1 2

        /// <summary>
        /// Номер выбранной программы.
        /// </summary>
        public ushort ProgramNumber;                // 3,1 2
        public ushort ProgramEndCode;               // 3,1 2

        /// <summary>
        /// Номер строки последней выполненной программы.
        /// </summary>
        public ushort ProgramErrorLine;             // 3,1 2

        /// <summary>
        /// Напряжение шины управления. Единица измерения 1 / 10 В.
        /// </summary>
        public ushort UControl;                     // 3,1 2

        /// <summary>
        /// Регистр состояния платы управления
        /// </summary>
        public uint ePCStatus;                        // 3,1 4

        /// <summary>
        /// Расход воды в охладительном контуре наводящего лазера полезного
        /// исследовательского излучения
        /// </summary>
        public ushort FFWaterFlow;                  // 3,1 2		

        /// <summary>
        /// Текущая мощность светового потока наводящего лазера полезного
        /// излучения для направлений CS1 и CS0 соответственно
        /// </summary>
        public ushort SideSpotLaserPower1;              // 3,1 2
        public ushort SideSpotLaserPower2;              // 3,1 2	

        /// <summary>
        /// Установленная мощность светового потока наводящего лазера полезного
        /// излучения для направлений CS1 и CS0 соответственно
        /// </summary>
        public ushort SetSideSpotLaserPower1;               // 3,1 2
        public ushort SetSideSpotLaserPower2;               // 3,1 2

        /// <summary>
        /// Пиковая достигнутая выходная мощность. Единицы измерения 1 мВт.
        /// </summary>
        public uint OutputPeakPower;                     // 3,1 4
        public uint CustomerOutputPower;

        /// <summary>
        /// Установленный глобальный коэффициент выходной мощности для жёсткой проводки. [0.8 - 1.2]
        /// </summary>
        public ushort OutputPowerTune;                  // 3,1 2

        /// <summary>
        /// Установленные токи ходной мощности сердцевины и кольца волоконного лазера. Диапазон: [0 - 100.0] A; Единицы измерения 0.01A
        /// </summary>
        public ushort SetCentralCoreCurrent;            // 3,1 2
        public ushort SetRingCoreCurrent;               // 3,1 2

        /// <summary>
        /// Счётчик смены параметров в ходе выполнения программ 
        /// </summary>
        public ushort ParamsChangedCounter;             // 3,1 2

        /// <summary>
        /// Уровень напряжения для центрального и кольцевых для of Ring compra
        /// </summary>
        public ushort ExtAnalogControlVoltage1;           // 3,1 2	
        public ushort ExtAnalogControlVoltage2;           // 3,1 2	
    }

    public struct STRUCTUREA
    {
        public ushort Parameter1;
        public ushort Parameter2;
    }

    public struct sNodeInfo
    {
        public int nExist;
        public string strNodeName;
        public string strDisplayNodeName;
        public string strKey;
        public int nNodeType;
        public int IsCallBack;
        public int priority;
        public int nDigit;
        public int nKey;
        public int nSettingValue;            // 1:On   0:Off

        public int nRet;
        public long lRet;
        public ushort n16Ret;
        public uint n32Ret;
        public ulong n64Ret;
        public bool bRet;
        public double dRet;
        public string strRet;
    }

    #endregion
}
