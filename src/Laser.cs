/*
 * Holds the settings for one laser device, a helper for percent-to-power calibration tables, a
 * JSON store of power profiles, and the Laser device itself. Laser.DoActivate reads a LaserConfig,
 * builds a driver object for the configured eLaserType, and opens it unless the config asks for
 * simulation. Most public commands then go through that driver; they return fixed values in
 * simulation and a failure code or value when the device is not activated. Calibration tables are
 * tab-delimited CSV files with a percent column and a calibrated-power column, searched segment by
 * segment and interpolated linearly. Each power profile method rereads PowerProfileTest.json,
 * edits the object tree and writes it back whole.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using AuroraDeviceCommon.Utils;
using AuroraIO;
using TalnoTec.Trumpf;

namespace TalnoTec
{
    /// <summary>
    /// Device settings: connection settings for socket or serial links, the laser type, per-device
    /// simulation, and type-specific values. The attributes control how a property editor names,
    /// groups and shows each setting.
    /// </summary>
    public class LaserConfig : IDeviceConfig
    {
        /// <summary>
        /// Logger tagged Laser, used here only by the fallback branch in the constructor.
        /// </summary>
        protected Logger Log = new Logger("Laser");

        /// <summary>
        /// Set in the constructor to either SocketConfig or SerialConfig, according to Type.
        /// </summary>
        public IConnConfig ConnConfig { get; set; }

        public eLaserType Type { get; set; }

        [PropertyTools.DataAnnotations.VisibleBy("SocketConfig", false)]
        public SocketConnConfig SocketConfig { get; set; }

        [PropertyTools.DataAnnotations.VisibleBy("SerialConfig", false)]
        public SerialConnConfig SerialConfig { get; set; }

        [PropertyTools.DataAnnotations.DisplayName("Simulation Mode (this device)")]
        public bool IsSimul { get; set; } = false;

        [PropertyTools.DataAnnotations.Category("TruFiber")]
        public eTruFiberType TruFiberType { get; set; }

        /// <summary>
        /// Default single power step for this device: 100% to 100% over 1 ms, from
        /// PowerProfileParam's field defaults.
        /// </summary>
        public PowerProfileParam powerProfileParam { get; set; } = new PowerProfileParam();

        [PropertyTools.DataAnnotations.Category("Trumpf_IO")]
        public string Program_No { get; set; } = "1";

        /// <summary>
        /// Passed as a string to the LaserTruFiber constructor when Type is TruFiber.
        /// </summary>
        [PropertyTools.DataAnnotations.Category("Trumpf_OPC")]
        public string Opcua_Slot_No { get; set; } = "1";
        public LaserConfig()
        {
            SocketConfig = new SocketConnConfig();
            SerialConfig = new SerialConnConfig();

            // ArmLaser, TrueDiskLaser, LaserRapidLX and IPG_YLS use the socket settings;
            // CoherentHyperRapidLaser, NL202 and IPG_YLPN use the serial settings. Any other type,
            // including TruFiber, TruPulse and the I/O-board types, logs an error and falls back
            // to the serial settings.
            switch (Type)
            {
                case eLaserType.ArmLaser:
                    ConnConfig = SocketConfig;
                    break;
                case eLaserType.TrueDiskLaser:
                    ConnConfig = SocketConfig;
                    break;
                case eLaserType.CoherentHyperRapidLaser:
                    ConnConfig = SerialConfig;
                    break;
                case eLaserType.LaserRapidLX:
                    ConnConfig = SocketConfig;
                    break;
                case eLaserType.NL202:
                    ConnConfig = SerialConfig;
                    break;
                case eLaserType.IPG_YLPN:
                    ConnConfig = SerialConfig;
                    break;
                case eLaserType.IPG_YLS:
                    ConnConfig = SocketConfig;
                    break;
                default:
                    Log.E($"Check Laser Type Setting");
                    ConnConfig = SerialConfig;
                    break;
            }


        }
    }

    /// <summary>
    /// One step of a power profile, holding a start and an end power percentage and a time in
    /// milliseconds; the defaults are 100%, 100% and 1 ms. Each property locks on the instance for
    /// its read or write, and the numbered display names fix the order a property editor shows them
    /// in.
    /// </summary>
    public class PowerProfileParam
    {
        double m_startPowerPercent = 100;
        double m_endPowerPercent = 100;
        double m_time = 1;

        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("1. Start Power(%)")]
        [Description("Start Power(%)")]
        public double StartPowerPercent
        {
            get { lock (this) { return m_startPowerPercent; } }
            set { lock (this) { m_startPowerPercent = value; } }
        }

        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("2. End Power(%)")]
        [Description("End Power(%)")]
        public double EndPowerPercent
        {
            get { lock (this) { return m_endPowerPercent; } }
            set { lock (this) { m_endPowerPercent = value; } }
        }

        [Browsable(true)]
        [ReadOnly(false)]
        [DisplayName("3. Time(msec)")]
        [Description("Time(msec)")]
        public double Time
        {
            get { lock (this) { return m_time; } }
            set { lock (this) { m_time = value; } }
        }

        /// <summary>
        /// Copies the three backing fields from acopy into this instance; acopy must not be null.
        /// PowerProfile.Copy and the profile copy methods in Laser use it to duplicate steps by
        /// value.
        /// </summary>
        public void Copy(PowerProfileParam acopy)
        {
            m_startPowerPercent = acopy.m_startPowerPercent;
            m_endPowerPercent = acopy.m_endPowerPercent;
            m_time = acopy.m_time;
        }
    }

    /// <summary>
    /// Holds two calibration tables, one for the center beam (beam code 1) and one for the ring
    /// beam (beam code 2), plus the file each one came from. As built by InitializeTable, each
    /// table has a percent column (0), a desired-power column (1) and a calibrated-power column
    /// (2); the Calibrate methods read only columns 0 and 2.
    /// </summary>
    public class LaserPowerCalibrationParam
    {
        private DataTable m_centerCalibrationTable;
        private DataTable m_ringCalibrationTable;

        private string m_centerBeamPath;
        private string m_ringBeamPath;

        public DataTable CenterCalibrationTable { get => m_centerCalibrationTable; set => m_centerCalibrationTable = value; }
        public DataTable RingCalibrationTable { get => m_ringCalibrationTable; set => m_ringCalibrationTable = value; }
        public string CenterBeamPath { get => m_centerBeamPath; set => m_centerBeamPath = value; }
        public string RingBeamPath { get => m_ringBeamPath; set => m_ringBeamPath = value; }

        /// <summary>
        /// These values match the uint beam codes taken by InitializeTable, SaveTable and the
        /// Calibrate methods; code 3 makes InitializeTable return an empty table.
        /// </summary>
        public enum beamMode { Center =1, Ring = 2 , Error = 3 };

        public LaserPowerCalibrationParam()
        {
        }

        /// <summary>
        /// Loads both tables through LoadTable and does no other setup.
        /// </summary>
        public void Initialize(string centerBeamPath, string ringBeamPath)
        {
            LoadTable(centerBeamPath, ringBeamPath);
        }

        /// <summary>
        /// Builds a fresh table in which each row's desired and calibrated power both equal
        /// maxPower times the percent. For example, maxPower 2000 with interval 25 gives rows (0,
        /// 0, 0), (25, 500, 500), (50, 1000, 1000), (75, 1500, 1500) and (100, 2000, 2000). The
        /// result goes only to dataTable; the stored tables change only through SaveTable or
        /// LoadTable.
        /// </summary>
        public void InitializeTable(double maxPower, double interval, out DataTable dataTable, uint beam = 0)
        {
            DataTable newDataTable = new DataTable();
            // Beam code 3 (beamMode.Error) yields a table with no columns and no rows.
            if (beam == 3)
            {
                dataTable = newDataTable;
                return;
            }

            newDataTable.Columns.Add(new DataColumn("Index", typeof(double)));
            newDataTable.Columns.Add(new DataColumn("DesiredPower", typeof(double)));
            newDataTable.Columns.Add(new DataColumn("CalibratedPower", typeof(double)));
            double datum = 0.0;
            // interval must be positive, or this loop never ends. Percents start at 0 and stop
            // before 100, so an interval that does not divide 100, such as 30, gives 0, 30, 60 and
            // 90 before the fixed 100 row. Steps are summed as doubles, so fractional intervals
            // can leave a row just below 100 next to it.
            while (datum < 100.0)
            {
                System.Data.DataRow newDataRow = newDataTable.NewRow();
                newDataRow.ItemArray = new object[] { datum, maxPower * datum / 100.0, maxPower * datum / 100.0 };
                newDataTable.Rows.Add(newDataRow);
                datum += interval;
            }
            // 맨 마지막
            {
                // The 100% row is always added separately, so the table ends at exactly maxPower
                // whatever the interval.
                System.Data.DataRow newDataRow = newDataTable.NewRow();
                newDataRow.ItemArray = new object[] { 100, maxPower, maxPower };
                newDataTable.Rows.Add(newDataRow);
            }

            dataTable = newDataTable;
        }

        /// <summary>
        /// Replaces both tables only when both file extensions contain CSV in any letter case;
        /// otherwise the tables and stored paths stay as they were. Files are read as
        /// tab-delimited, the same format SaveTable writes. A null path throws, because
        /// Path.GetExtension returns null for it.
        /// </summary>
        public void LoadTable(string centerBeamPath, string ringBeamPath)
        {
            if (Path.GetExtension(centerBeamPath).ToUpper().Contains("CSV") && Path.GetExtension(ringBeamPath).ToUpper().Contains("CSV"))
            {
                CenterCalibrationTable = ExcelManagementUnit.ImportDataFromCsv(centerBeamPath, true, '\t');
                RingCalibrationTable = ExcelManagementUnit.ImportDataFromCsv(ringBeamPath, true, '\t');
                m_centerBeamPath = centerBeamPath;
                m_ringBeamPath = ringBeamPath;
            }
            else
            {
                
            }
        }

        /// <summary>
        /// Stores dataTable as the center table (beam 1) or the ring table (beam 2) and writes it
        /// tab-delimited to that beam's current path. LoadTable or the path setters must therefore
        /// have set the path first. Any other beam code does nothing.
        /// </summary>
        public void SaveTable(DataTable dataTable, uint beam = 1)
        {
            string savePath;
            if (beam == 1)
            {
                savePath = CenterBeamPath;
                CenterCalibrationTable = dataTable;
                ExcelManagementUnit.ExportToCSV(savePath, CenterCalibrationTable, "\t", true);
            }
            if (beam == 2)
            {
                savePath = RingBeamPath;
                RingCalibrationTable = dataTable;
                ExcelManagementUnit.ExportToCSV(savePath, RingCalibrationTable, "\t", true);
            }
        }

        /// <summary>
        /// Inverse linear interpolation: for the line through (x1, y1) and (x2, y2), it returns the
        /// x whose y equals volt, computed as x1 + (volt - y1) / a. Callers pass the column they
        /// searched as the y pair, so the result comes from the other column. Equal y1 and y2 give
        /// a slope of zero and a non-finite result.
        /// </summary>
        public double LinearInterpolation(double x1, double x2, double y1, double y2, double volt)
        {
            double a = (y2 - y1) / (x2 - x1);
            double watt = (volt - y1 + (a * x1)) / a;
            return watt;
        }

        /// <summary>
        /// Looks up volt in the calibrated column (2) and returns the matching percent from column
        /// 0, interpolated between the two rows whose calibrated values bracket it; the search is
        /// the same as in CalibrateWattToPercent. The chosen table must be loaded or set, because a
        /// null table throws. Beam codes other than 1 and 2 return 0.
        /// </summary>
        public double CalibrateVoltToVolt(double volt, uint beam = 1)
        {
            DataTable table;
            if (beam == 1)
                table = CenterCalibrationTable;
            else if (beam == 2)
                table = RingCalibrationTable;
            else
                return 0;

            int datum_col = 0;
            int volt_col = 2;
            double y1 = 0.0;
            double y2 = 0.0;
            double x1 = 0.0;
            double x2 = 0.0;

            // The lower bound starts at 0 rather than at row 0's value, so a value at or below 0
            // never matches. Cells that fail to parse count as 0.
            for (int index = 1; index < table.Rows.Count; ++index)
            {
                double.TryParse(Convert.ToString(table.Rows[index][volt_col]), out x2);
                // A segment matches when the value is above the previous row's entry and at or
                // below this row's, so a value equal to a row's entry uses the segment that ends
                // at that row. For example, rows (25, _, 480) and (50, _, 1000) with value 740
                // give 25 + (740 - 480) * 25 / 520 = 37.5 percent.
                if (x1 < volt && volt <= x2)
                {
                    double.TryParse(Convert.ToString(table.Rows[index - 1][datum_col]), out y1);
                    double.TryParse(Convert.ToString(table.Rows[index][datum_col]), out y2);
                    return LinearInterpolation(y1, y2, x1, x2, volt);
                }
                else
                {
                    x1 = x2;
                }
            }
            // Reached when the value is above the last row's entry, so 0 stands both for out of
            // range and for a genuine result of 0.
            return 0;
        }

        /// <summary>
        /// Same lookup as CalibrateVoltToVolt: power is searched in the calibrated column (2), and
        /// the percent from column 0 is returned. The result is 0 when power is out of range or the
        /// beam code is not 1 or 2.
        /// </summary>
        public double CalibrateWattToPercent(double power, uint beam = 1)
        {
            DataTable table;
            if (beam == 1)
                table = CenterCalibrationTable;
            else if (beam == 2)
                table = RingCalibrationTable;
            else
                return 0;

            int datum_col = 0;
            int volt_col = 2;
            double y1 = 0.0;
            double y2 = 0.0;
            double x1 = 0.0;
            double x2 = 0.0;

            for (int index = 1; index < table.Rows.Count; ++index)
            {
                double.TryParse(Convert.ToString(table.Rows[index][volt_col]), out x2);
                if (x1 < power && power <= x2)
                {
                    double.TryParse(Convert.ToString(table.Rows[index - 1][datum_col]), out y1);
                    double.TryParse(Convert.ToString(table.Rows[index][datum_col]), out y2);
                    return LinearInterpolation(y1, y2, x1, x2, power);
                }
                else
                {
                    x1 = x2;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reverse of CalibrateWattToPercent: searches the percent column (0) for power and returns
        /// the column 2 value, interpolated between the bracketing rows. With rows (25, _, 480) and
        /// (50, _, 1000), an input of 37.5 gives 480 + 12.5 * 520 / 25 = 740. Inputs at or below 0,
        /// or above the last percent, return 0.
        /// </summary>
        public double CalibratePercentToWatt(double power, uint beam = 1)
        {
            DataTable table;
            if (beam == 1)
                table = CenterCalibrationTable;
            else if (beam == 2)
                table = RingCalibrationTable;
            else
                return 0;

            int datum_col = 0;
            int volt_col = 2;
            double y1 = 0.0;
            double y2 = 0.0;
            double x1 = 0.0;
            double x2 = 0.0;

            for (int index = 1; index < table.Rows.Count; ++index)
            {
                double.TryParse(Convert.ToString(table.Rows[index][datum_col]), out x2);
                if (x1 < power && power <= x2)
                {
                    double.TryParse(Convert.ToString(table.Rows[index - 1][volt_col]), out y1);
                    double.TryParse(Convert.ToString(table.Rows[index][volt_col]), out y2);
                    return LinearInterpolation(y1, y2, x1, x2, power);
                }
                else
                {
                    x1 = x2;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Root of the power profile JSON: a list of profile lists, each holding profiles, each holding
    /// PowerProfileParam steps. Newtonsoft.Json maps it by public property names.
    /// </summary>
    public class TopRootObject
    {
        public List<PowerProfilesList> PowerProfilesLists { get; set; }
    }

    public class PowerProfilesList
    {
        private List<PowerProfile> m_powerProfiles = new List<PowerProfile>();

        public List<PowerProfile> PowerProfiles
        {
            // The lock guards only the list reference; the getter returns the live list, not a
            // copy.
            get { lock (this) { return m_powerProfiles; } }
            set { lock (this) { m_powerProfiles = value; } }
        }
    }

    /// <summary>
    /// A profile as a list of PowerProfileParam steps; the copy methods in Laser read only its
    /// first step.
    /// </summary>
    public class PowerProfile
    {
        private List<PowerProfileParam> m_powerProfileParams = new List<PowerProfileParam>();

        public List<PowerProfileParam> PowerProfileParams
        {
            get { lock (this) { return m_powerProfileParams; } }
            set { lock (this) { m_powerProfileParams = value; } }
        }

        /// <summary>
        /// Appends a by-value copy of each of acopy's steps after any steps this profile already
        /// holds; the list is not cleared first.
        /// </summary>
        public void Copy(PowerProfile acopy)
        {
            for (int i = 0; i < acopy.m_powerProfileParams.Count; i++)
            {
                m_powerProfileParams.Add(new PowerProfileParam());
                m_powerProfileParams[m_powerProfileParams.Count - 1].Copy(acopy.m_powerProfileParams[i]);
            }
        }
    }
    /// <summary>
    /// Device wrapper that builds the concrete ILaser driver for the configured type on activation
    /// and forwards commands to it. Until activation succeeds, commands return COMMUNICATION_ERR or
    /// a failure value. In simulation, most calls return fixed results without touching the driver.
    /// </summary>
    public class Laser : Device
    {
        protected Logger Log = new Logger("Laser");
        /// <summary>
        /// Driver created by DoActivate; it is null until then, or after an activation whose type
        /// built none. DoDeactivate disconnects it but keeps the reference.
        /// </summary>
        private ILaser _Laser;

        /// <summary>
        /// Simulation flag from the constructor, combined by OR with the config's own flag on each
        /// activation.
        /// </summary>
        private bool _IsSimulBySetting;
        /// <summary>
        /// Callbacks handed to the TruPulse controller. The lambdas built in DoActivate read these
        /// properties when called, so they may be set after activation but must be set before the
        /// controller uses them.
        /// </summary>
        public Func<bool, int> ExtLaserEnable { get; set; }
        public Func<bool, int> ExtLaserDisable { get; set; }
        public Func<bool, int> ExtPilotOnOff { get; set; }
        public Laser(string deviceId, bool isSimul)
        {
            this.CommType = CommunicationType.Null;
            _IsSimulBySetting = isSimul;
            this.DeviceId = deviceId;
        }

        public bool IsLaser { get; set; }
        public LaserConfig Config { get; set; }
        LaserObj _laserObj { get; set; }
        #region Device 상속
        /// <summary>
        /// Order of steps: take the config, recompute IsSimul, stop if already active, build the
        /// driver for Config.Type, then open it.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            // A config that is not a LaserConfig makes this null, and the next line then throws.
            this.Config = config as LaserConfig;

            this.IsSimul = Config.IsSimul || _IsSimulBySetting;

            // This check comes after Config and IsSimul are refreshed, so re-activating an active
            // device updates those two but keeps the existing driver.
            if (IsActivated) return (int)eLaserErr.OK;

            IExternalController externalController;
            IODevice ioDevice;
            switch (Config.Type)
            {
                case eLaserType.ArmLaser: //ARM
                    _Laser = new LaserArm(DeviceId, IsSimul, SocketProtocol.NonStop);
                    break;

                case eLaserType.TrueDiskLaser: //Trumpf
                    _Laser = new LaserTrueDisk(DeviceId, IsSimul, SocketProtocol.NonStop);
                    break;

                case eLaserType.TruFiber: //Trumpf TruFiber
                    _Laser = new LaserTruFiber(DeviceId, IsSimul, Config.Opcua_Slot_No, SocketProtocol.NonStop);
                    break;

                case eLaserType.TruPulse:
                    externalController = new TruPulse(DeviceId, IsSimul);
                    // Each lambda reads its Ext property when invoked, not when wired, so later
                    // assignments to ExtLaserEnable and the others take effect.
                    externalController.LaserEnableFunc = (on => ExtLaserEnable(on));
                    externalController.LaserDisableFunc = (on => ExtLaserDisable(on));
                    externalController.PilotOnOffFunc = (on => ExtPilotOnOff(on));
                    _Laser = externalController as ILaser;
                    // Raised with this device as sender and null event args after _Laser is
                    // assigned, so subscribers can read the new driver through getCore.
                    updateCore?.Invoke(this, null); //machine의 laser 설정을 위한 함수 호출
                    break;

                // Only _laserObj is set for this type. _Laser keeps its previous value, so a first
                // activation fails the null check below with LASER_SETTING_MISSED.
                case eLaserType.CoherentHyperRapidLaser:
                    _laserObj = new LaserCoherent();
                    break;
                case eLaserType.LaserRapidLX: //Femto 2W
                    _Laser = new LaserRapid(DeviceId, IsSimul, SocketProtocol.NonStop);
                    break;
                case eLaserType.NL202:
                    _Laser = new LaserNL202(DeviceId, IsSimul);
                    break;
                case eLaserType.IPG_YLPN:
                    _Laser = new LaserIPG_YLPN(DeviceId, IsSimul);
                    break;
                case eLaserType.IPG_YLS:
                    // The three I/O-board types fetch the device registered as IO_Board from the
                    // running application's device manager; a device of another type is passed on
                    // as null.
                    ioDevice = Aurora.ApplicationExt.AuroraEnv(Application.Current).DeviceManager["IO_Board"] as IODevice;
                    _Laser = new LaserIPG_IO(DeviceId, IsSimul, ioDevice);
                    break;
                case eLaserType.Coherent_Arm_IO:
                    ioDevice = Aurora.ApplicationExt.AuroraEnv(Application.Current).DeviceManager["IO_Board"] as IODevice;
                    _Laser = new LaserArm_IO(DeviceId, IsSimul, ioDevice);
                    break;
                case eLaserType.Trumpf_IO:
                    ioDevice = Aurora.ApplicationExt.AuroraEnv(Application.Current).DeviceManager["IO_Board"] as IODevice;
                    _Laser = new LaserTrumpf_IO(DeviceId, IsSimul, ioDevice);
                    break;
                default:
                    _laserObj = null;
                    Log.E($"Check Laser Type Setting");
                    break;
            }

            // Also reached from the default branch and from the Coherent branch.
            if (_Laser == null)
            {
                Log.E($"LaserObj is Null");
                return (int)(eLaserErr.LASER_SETTING_MISSED);
            }

            // Only the config's own flag skips Open. When simulation comes from the constructor
            // argument alone, the driver, built with IsSimul true, is still opened.
            if (Config.IsSimul)
            {
                return (int)eLaserErr.OK;
            }
            else
            {
                return _Laser.Open(Config);
            }
        }

        /// <summary>
        /// In simulation nothing is closed. Otherwise the driver is disconnected but not released,
        /// so it stays in place for the next activation.
        /// </summary>
        protected override int DoDeactivate()
        {
            if (IsSimul)
            {
                return (int)eLaserErr.OK;
            }

            if (_Laser != null)
            {
                _Laser.DisConnect();
            }

            return (int)eLaserErr.OK;
        }
        #endregion
        public event EventHandler updateCore;
        /// <summary>
        /// Unlike the commands below, this does not check IsActivated; it only needs a driver from
        /// an earlier DoActivate.
        /// </summary>
        public int Open(LaserConfig Config)
        {
            if (IsSimul)
                return (int)eLaserErr.OK;

            if (_Laser == null)
                return (int)eLaserErr.COMMUNICATION_ERR;

            return _Laser.Open(Config);
        }

        public void DisConnect()
        {
            if (IsSimul)
                return;

            if (_Laser == null)
                return;

            _Laser.DisConnect();
        }
        /// <summary>
        /// The command methods share one pattern: simulation returns OK, an inactive device or
        /// missing driver returns COMMUNICATION_ERR, and otherwise the driver's own result is
        /// returned.
        /// </summary>
        public int LaserOn()
        {
            if (IsSimul)
                return (int)eLaserErr.OK;

            if (!IsActivated || _Laser == null)
                return (int)eLaserErr.COMMUNICATION_ERR;

            return _Laser.LaserOn();
        }
        public int LaserOff()
        {
            if (IsSimul)
                return (int)eLaserErr.OK;

            if (!IsActivated || _Laser == null)
                return (int)eLaserErr.COMMUNICATION_ERR;

            return _Laser.LaserOff();
        }
        public int PilotLaserOn()
        {
            if (IsSimul)
                return (int)eLaserErr.OK;

            if (!IsActivated || _Laser == null)
                return (int)eLaserErr.COMMUNICATION_ERR;

            return _Laser.PilotLaserOn();
        }

        public int PilotLaserOff()
        {
            if (IsSimul)
                return (int)eLaserErr.OK;

            if (!IsActivated || _Laser == null)
                return (int)eLaserErr.COMMUNICATION_ERR;

            return _Laser.PilotLaserOff();
        }

        /// <summary>
        /// The query methods follow the same pattern with bool results, returning false when the
        /// device is inactive or has no driver.
        /// </summary>
        public bool GetInitCommunication()
        {
            if (IsSimul)
                return true;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetInitCommunication();

        }
        /// <summary>
        /// In simulation the status queries return true, except the warning and error queries
        /// below, which report none.
        /// </summary>
        public bool GetEmissionStatus()
        {
            if (IsSimul)
                return true;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetEmissionStatus();
        }
        public bool GetPilotLaserStatus()
        {
            if (IsSimul)
                return true;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetPilotLaserStatus();
        }

        public bool GetLaserReady()
        {
            if (IsSimul)
                return true;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetLaserReady();

        }
        public bool GetWariningStatus()
        {
            if (IsSimul)
                return false;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetWariningStatus();
        }
        public bool GetLaserError()
        {
            if (IsSimul)
                return false;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetLaserError();
        }

        public bool GetStartLaserSetBitStatus()
        {
            if (IsSimul)
                return true;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetStartLaserSetBitStatus();
        }

        public bool GetLaserStartSetBitStatus()
        {
            if (IsSimul)
                return true;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetLaserStartSetBitStatus();
        }

        public bool GetPilotLaserSetBitStatus()
        {
            if (IsSimul)
                return true;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetPilotLaserSetBitStatus();
        }

        public bool GetLaserResetSetBitStatus()
        {
            if (IsSimul)
                return true;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetLaserResetSetBitStatus();

        }

        /// <summary>
        /// Simulation reports LOCAL; an inactive device gives an empty string.
        /// </summary>
        public string GetControlMode()
        {
            if (IsSimul)
                return "LOCAL";

            if (!IsActivated || _Laser == null)
                return "";

            return _Laser.GetControlMode();
        }

        public bool GetControlModeSetStatus()
        {
            if (IsSimul)
                return true;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetControlModeSetStatus();

        }

        /// <summary>
        /// Returns the power as text: "1" in simulation and "0" when inactive. GetPowerRing, by
        /// contrast, returns an empty string in both cases.
        /// </summary>
        public string GetPowerCenter()
        {
            if (IsSimul)
                return "1";

            if (!IsActivated || _Laser == null)
                return "0";

            return _Laser.GetPowerCenter();

        }

        public string GetPowerRing()
        {
            if (IsSimul)
                return "";

            if (!IsActivated || _Laser == null)
                return "";

            return _Laser.GetPowerRing();
        }
        public bool GetConnected()
        {
            if (IsSimul)
                return true;

            if (!IsActivated || _Laser == null)
                return false;

            return _Laser.GetConnected();
        }
        public int SetData(int nTarget, int value)
        {
            if (IsSimul)
                return (int)eLaserErr.OK;

            if (!IsActivated || _Laser == null)
                return (int)eLaserErr.COMMUNICATION_ERR;

            return _Laser.SetData(nTarget, value);
        }

        /// <summary>
        /// Skips the simulation check, so a simulated device also hands out its driver once active.
        /// On failure, _laser is left unchanged.
        /// </summary>
        public int GetLaserDevice(ref ILaser _laser)
        { 
            if (!IsActivated || _Laser == null)
                return (int)eLaserErr.COMMUNICATION_ERR;

            _laser = _Laser;
            return (int)eLaserErr.OK;
        }

        /// <summary>
        /// Returns the driver with no checks; it is null before activation or after an activation
        /// that built none.
        /// </summary>
        public ILaser getCore() => _Laser;
        #region Power Profile

        /// <summary>
        /// Relative path, resolved against the process's current working directory; every profile
        /// method reads and rewrites this one file.
        /// </summary>
        string pathPowerProfile = "PowerProfileTest.json";

        /// <summary>
        /// Throws if the file does not exist, and returns null when the file holds the JSON literal
        /// null.
        /// </summary>
        public TopRootObject LoadPowerProfile()
        {
            string JsonString = File.ReadAllText(pathPowerProfile);

            return JsonConvert.DeserializeObject<TopRootObject>(JsonString);
        }

        /// <summary>
        /// Creates the file when it is missing. Appends one new profile list holding one profile
        /// with one default step (100%, 100%, 1 ms), then writes the whole tree back indented.
        /// </summary>
        public void AddPowerProfile()
        {
            var temp = new TopRootObject();
            if (File.Exists(pathPowerProfile))
            {
                string JsonString = File.ReadAllText(pathPowerProfile);
                temp = JsonConvert.DeserializeObject<TopRootObject>(JsonString);
            }
            else
            {
                temp.PowerProfilesLists = new List<PowerProfilesList>();
            }

            PowerProfilesList pro = new PowerProfilesList();
            PowerProfile profile = new PowerProfile();
            PowerProfileParam param = new PowerProfileParam();
            profile.PowerProfileParams.Add(param);
            pro.PowerProfiles.Add(profile);
            temp.PowerProfilesLists.Add(pro);

            string json = JsonConvert.SerializeObject(temp, Formatting.Indented);

            File.WriteAllText(pathPowerProfile, json);
        }

        /// <summary>
        /// Appends a duplicate of the list at profileListSelectedIndex to the end. An index out of
        /// range, or a profile with no steps, throws before anything is written.
        /// </summary>
        public void CopyPowerProfile(int profileListSelectedIndex)
        {
            string JsonString = File.ReadAllText(pathPowerProfile);
            var temp = JsonConvert.DeserializeObject<TopRootObject>(JsonString);

            var pro = new PowerProfilesList();
            for (int i = 0; i < temp.PowerProfilesLists[profileListSelectedIndex].PowerProfiles.Count; i++)
            {
                PowerProfile profile = new PowerProfile();
                profile.PowerProfileParams.Add(new PowerProfileParam());
                // Only step 0 of each source profile is carried into the duplicate.
                profile.PowerProfileParams[0].Copy(temp.PowerProfilesLists[profileListSelectedIndex].PowerProfiles[i].PowerProfileParams[0]);
                pro.PowerProfiles.Add(profile);
            }
            temp.PowerProfilesLists.Add(pro);

            string json = JsonConvert.SerializeObject(temp, Formatting.Indented);

            File.WriteAllText(pathPowerProfile, json);
        }

        public void SavePowerProfile(int profileListSelectedIndex)
        {
            string JsonString = File.ReadAllText(pathPowerProfile);
            var temp = JsonConvert.DeserializeObject<TopRootObject>(JsonString);
        }

        /// <summary>
        /// Removes the whole profile list at the index. Any failure, such as a missing file or a
        /// bad index, is logged, and the file stays untouched because the write comes last.
        /// </summary>
        public void DeleteProfiles(int profileListSelectedIndex)
        {
            try
            {
                string JsonString = File.ReadAllText(pathPowerProfile);
                var temp = JsonConvert.DeserializeObject<TopRootObject>(JsonString);
                temp.PowerProfilesLists.RemoveAt(profileListSelectedIndex);
                string json = JsonConvert.SerializeObject(temp, Formatting.Indented);

                File.WriteAllText(pathPowerProfile, json);
            }
            catch (Exception ex)
            {
                Log.E(ex.Message ?? "");
            }
        }

        /// <summary>
        /// Appends a new profile with one default step to the list at profileListSelectedIndex.
        /// </summary>
        public void AddPowerProfileParam(int profileListSelectedIndex)
        {
            var temp = new TopRootObject();
            if (File.Exists(pathPowerProfile))
            {
                string JsonString = File.ReadAllText(pathPowerProfile);
                temp = JsonConvert.DeserializeObject<TopRootObject>(JsonString);
            }
            else
            {
                // Execution continues after logging. With no file, PowerProfilesLists is null and
                // the indexing below throws NullReferenceException.
                Log.E($"PowerPorfile Jason file이 존재하지 않습니다.");
            }
            PowerProfile pro = new PowerProfile();
            PowerProfileParam param = new PowerProfileParam();


            pro.PowerProfileParams.Add(param);
            temp.PowerProfilesLists[profileListSelectedIndex].PowerProfiles.Add(pro);

            string json = JsonConvert.SerializeObject(temp, Formatting.Indented);

            File.WriteAllText(pathPowerProfile, json);
        }

        /// <summary>
        /// Appends a copy of the chosen profile's first step as a new profile at the end of the
        /// same list.
        /// </summary>
        public void CopyProfileParam(int profileListSelectedIndex, int listboxProfileListSelectedIndex)
        {
            string JsonString = File.ReadAllText(pathPowerProfile);
            var temp = JsonConvert.DeserializeObject<TopRootObject>(JsonString);

            PowerProfile profile = new PowerProfile();
            profile.PowerProfileParams.Add(new PowerProfileParam());
            // Throws if either index is out of range or the source profile has no steps; the file
            // is then not rewritten.
            profile.PowerProfileParams[0].Copy(temp.PowerProfilesLists[profileListSelectedIndex].PowerProfiles[listboxProfileListSelectedIndex].PowerProfileParams[0]);
            temp.PowerProfilesLists[profileListSelectedIndex].PowerProfiles.Add(profile);
            
            string json = JsonConvert.SerializeObject(temp, Formatting.Indented);

            File.WriteAllText(pathPowerProfile, json);
        }

        /// <summary>
        /// Removes one profile from the chosen list. Errors are logged and leave the file as it
        /// was.
        /// </summary>
        public void DeleteProfileParam(int profileListSelectedIndex, int listboxProfileListSelectedIndex)
        {
            try
            {
                string JsonString = File.ReadAllText(pathPowerProfile);
                var temp = JsonConvert.DeserializeObject<TopRootObject>(JsonString);
                temp.PowerProfilesLists[profileListSelectedIndex].PowerProfiles.RemoveAt(listboxProfileListSelectedIndex);
                string json = JsonConvert.SerializeObject(temp, Formatting.Indented);

                File.WriteAllText(pathPowerProfile, json);
            }
            catch (Exception ex)
            {
                Log.E(ex.Message ?? "");
            }
        }
        #endregion
    }

    /// <summary>
    /// Object built for CoherentHyperRapidLaser and stored in Laser._laserObj rather than _Laser.
    /// Open, Close and Initialize report success without any I/O, and every other override throws
    /// NotImplementedException.
    /// </summary>
    internal class LaserCoherent : LaserObj
    {
        public override int Open(LaserConfig Config)
        {
            return (int)eLaserErr.OK;
        }
        public override void Close()
        {
        }

        public override int Initialize(LaserConfig config)
        {
            return (int)eLaserErr.OK;
        }

        public override bool GetConnected()
        {
            throw new NotImplementedException();
        }

        public override double GetTemperature(int diode)
        {
            throw new NotImplementedException();
        }

        public override void SetError(int errorCode, string errorMsg)
        {
            throw new NotImplementedException();
        }

        public override bool GetLastError(ref int ErrorCode, ref string ErrorMsg)
        {
            throw new NotImplementedException();
        }

        public override bool RunLaser()
        {
            throw new NotImplementedException();
        }

        public override bool StartBurstShot()
        {
            throw new NotImplementedException();
        }

        public override bool StopLaser()
        {
            throw new NotImplementedException();
        }

        public override bool StopShot()
        {
            throw new NotImplementedException();
        }

        public override bool ResetFault()
        {
            throw new NotImplementedException();
        }

        public override bool SetPumpLevel(double dValue)
        {
            throw new NotImplementedException();
        }

        public override bool SetBurstCount(int nBurst)
        {
            throw new NotImplementedException();
        }

        public override bool SetBurstMode(int nFireMode)
        {
            throw new NotImplementedException();
        }

        public override bool SetRepetitionRate(int nRepetition)
        {
            throw new NotImplementedException();
        }

        public override bool SetEnergyLevel(int nMod)
        {
            throw new NotImplementedException();
        }

        public override bool SetWaveLength(int nWaveLength)
        {
            throw new NotImplementedException();
        }

        public override bool SetAttenuator(double dValue)
        {
            throw new NotImplementedException();
        }

        public override bool SetSyncMode(int nMode)
        {
            throw new NotImplementedException();
        }

        public override bool SetLaserParam(int nIndex, double dValue)
        {
            throw new NotImplementedException();
        }

        public override bool GetLaserParam(int nIndex)
        {
            throw new NotImplementedException();
        }

        public override void CheckLaserParmeter(int nSynMode, int nBurstMode, int nBurstCount, int nWaveLength, int nRepetitionRate, double dAtt)
        {
            throw new NotImplementedException();
        }

        public override int SetData(int nTarget, int value)
        {
            throw new NotImplementedException();
        }

        public override string GetData(int nTarget)
        {
            throw new NotImplementedException();
        }

        public override void GetLaserPower(out List<double> lsPower)
        {
            throw new NotImplementedException();
        }

        public override int GetLaserError()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Integer codes 0 to 7, one per listed value type. As const fields, they are compile-time
    /// constants and can be used in switch cases.
    /// </summary>
    public class csNodeType
    {
        public const int INT = 0;
        public const int DOUBLE = 1;
        public const int STRING = 2;
        public const int UINT16 = 3;
        public const int UINT32 = 4;
        public const int UINT64 = 5;
        public const int BYTE = 6;
        public const int BOOL = 7;
    }

}
