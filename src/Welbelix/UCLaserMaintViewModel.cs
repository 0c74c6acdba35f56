/*
 * View model for a maintenance panel of one NL202Laser, found through IDeviceManager by device id
 * together with its LaserConfig. Values read from the device are held in the GetLaserStatus*
 * properties, which UpdateControlInfo and UpdateErrorInfo fill. They are refreshed at
 * construction, when the view becomes visible, when this laser's activation changes, and after
 * most commands. The command handlers take a string parameter and switch on it, while the values
 * to write come from SetLaserStatus. Command log lines go to a logger named "LaserMaint", the same
 * name used to build the source of the embedded HislogViewModel.
 */
using Aurora.Api.Manager;
using Aurora.View;
using static TalnoTec.Welbelix.LaserDeviceNL202;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace TalnoTec.Welbelix
{
    public class UCLaserMaintViewModel : NotifyPropertyChangedBase
    {
        protected readonly Aurora.Api.Logger LOG = new Aurora.Api.Logger("UCLaserMaintViewModel");

        public string SerialNumber { get; set; }

        protected readonly IDeviceManager _deviceManager;

        protected readonly string _deviceId;

        /// <summary>
        /// Null if the device under _deviceId isn't an NL202Laser. The constructor and most
        /// handlers use it unchecked; only StartLaser and StopLaser check for null.
        /// </summary>
        protected readonly NL202Laser _laser;

        /// <summary>
        /// Values to write to the laser. DoControlCommand sends one field per SetLaserStatus.*
        /// case. This object is separate from the read-backs, so a write appears in the
        /// GetLaserStatus* properties only after the next UpdateControlInfo.
        /// </summary>
        public NL202Status SetLaserStatus { get; set; }

        public double TempValue { get; set; } = 0.0;

        private int _getLaserStatusState;

        /// <summary>
        /// Raw state from GetState. The setter also raises IsServoOn, because that property is
        /// derived from this field and has no setter of its own.
        /// </summary>
        public int GetLaserStatusState
        {
            get
            {
                return _getLaserStatusState;
            }
            set
            {
                SetProperty(ref _getLaserStatusState, value);
                NotifyPropertyChanged(nameof(IsServoOn));
            }
        }

        /// <summary>
        /// True only for LASER_RUNNING; LASER_ERROR or LASER_NOTINITIALIZED both give false.
        /// </summary>
        public bool IsServoOn => _getLaserStatusState == (int)State.LASER_RUNNING;

        private int _getLaserStatusEnergyLevel;

        /// <summary>
        /// This and the following GetLaserStatus* properties hold values read from the device. In
        /// this class they are set only by the update methods and the start and stop handlers, each
        /// through SetProperty so the bound view is notified.
        /// </summary>
        public int GetLaserStatusEnergyLevel
        {
            get
            {
                return _getLaserStatusEnergyLevel;
            }
            set
            {
                SetProperty(ref _getLaserStatusEnergyLevel, value);
            }
        }

        private double _getLaserStatusPumpLevel;

        public double GetLaserStatusPumpLevel
        {
            get
            {
                return _getLaserStatusPumpLevel;
            }
            set
            {
                SetProperty(ref _getLaserStatusPumpLevel, value);
            }
        }

        private int _getLaserStatusQSWAdjustDelay;

        public int GetLaserStatusQSWAdjustDelay
        {
            get
            {
                return _getLaserStatusQSWAdjustDelay;
            }
            set
            {
                SetProperty(ref _getLaserStatusQSWAdjustDelay, value);
            }
        }

        private int _getLaserStatusSyncMode;

        public int GetLaserStatusSyncMode
        {
            get
            {
                return _getLaserStatusSyncMode;
            }
            set
            {
                SetProperty(ref _getLaserStatusSyncMode, value);
            }
        }

        private int _getLaserStatusBurstMode;

        public int GetLaserStatusBurstMode
        {
            get
            {
                return _getLaserStatusBurstMode;
            }
            set
            {
                SetProperty(ref _getLaserStatusBurstMode, value);
            }
        }
        private int _getLaserStatusBurstCount;

        public int GetLaserStatusBurstCount
        {
            get
            {
                return _getLaserStatusBurstCount;
            }
            set
            {
                SetProperty(ref _getLaserStatusBurstCount, value);
            }
        }

        private int _getLaserStatusRepetitionRate;

        public int GetLaserStatusRepetitionRate
        {
            get
            {
                return _getLaserStatusRepetitionRate;
            }
            set
            {
                SetProperty(ref _getLaserStatusRepetitionRate, value);
            }
        }

        private double _getLaserStatusTemperature_TTec1;

        /// <summary>
        /// Filled from GetTemperature(0); the SH1 value below comes from GetTemperature(1).
        /// </summary>
        public double GetLaserStatusTemperature_TTec1
        {
            get
            {
                return _getLaserStatusTemperature_TTec1;
            }
            set
            {
                SetProperty(ref _getLaserStatusTemperature_TTec1, value);
            }
        }

        private double _getLaserStatusTemperature_SH1;

        public double GetLaserStatusTemperature_SH1
        {
            get
            {
                return _getLaserStatusTemperature_SH1;
            }
            set
            {
                SetProperty(ref _getLaserStatusTemperature_SH1, value);
            }
        }

        private int _getLaserStatusWaveLength;

        public int GetLaserStatusWaveLength
        {
            get
            {
                return _getLaserStatusWaveLength;
            }
            set
            {
                SetProperty(ref _getLaserStatusWaveLength, value);
            }
        }


        private double _getLaserStatusAttenTrans;

        public double GetLaserStatusAttenTrans
        {
            get
            {
                return _getLaserStatusAttenTrans;
            }
            set
            {
                SetProperty(ref _getLaserStatusAttenTrans, value);
            }
        }

        private int _getLaserStatusFaultCode;

        /// <summary>
        /// The fault code and message are filled only by UpdateErrorInfo, never by
        /// UpdateControlInfo, so control commands leave them as they were.
        /// </summary>
        public int GetLaserStatusFaultCode
        {
            get
            {
                return _getLaserStatusFaultCode;
            }
            set
            {
                SetProperty(ref _getLaserStatusFaultCode, value);
            }
        }

        private string _getLaserStatusFaultMsg;

        public string GetLaserStatusFaultMsg
        {
            get
            {
                return _getLaserStatusFaultMsg;
            }
            set
            {
                SetProperty(ref _getLaserStatusFaultMsg, value);
            }
        }

        private int _getLaserStatusShotCount;

        public int GetLaserStatusShotCount
        {
            get
            {
                return _getLaserStatusShotCount;
            }
            set
            {
                SetProperty(ref _getLaserStatusShotCount, value);
            }
        }

        /// <summary>
        /// History view fed from a HislogSourceLogger named "LaserMaint". Its filter is collapsed
        /// and its auto-scroll is hidden.
        /// </summary>
        public HislogViewModel LaserLogViewModel { get; }

        public ICommand CMD_VisibleChanged { get; }

        public ICommand CMD_SaveConfigs { get; }

        public ICommand CMD_StartLaser { get; }

        public ICommand CMD_StopLaser { get; }

        public ICommand CMD_Communication { get; }

        public ICommand CMD_Control { get; }

        public ICommand CMD_Error { get; }

        public ICommand CMD_Log { get; }

        public ICommand CMD_ClearLog { get; }

        /// <summary>
        /// Target of AddLog. Its second name, "LaserMaint", matches the source name given to
        /// LaserLogViewModel.
        /// </summary>
        private Aurora.Api.Logger LaserLog = new Aurora.Api.Logger("Laser", "LaserMaint");

        /// <summary>
        /// Separate list seeded with one "Initialized" item by the constructor. AddLog does not
        /// write to it, and "Clear Log" in DoLogCommand empties it.
        /// </summary>
        private ObservableCollection<LogItem> laserSetupLog;
        public ObservableCollection<LogItem> LaserSetupLog
        {
            get => laserSetupLog;
            set => SetProperty(ref laserSetupLog, value);
        }

        /// <summary>
        /// Time is taken from DateTime.Now (local time) when the item is constructed.
        /// </summary>
        public class LogItem
        {
            public DateTime Time { get; set; }
            public string Log { get; set; }

            public LogItem(string logString)
            {
                Time = DateTime.Now;
                Log = logString;
            }
        }


        private LaserConfig _config;

        /// <summary>
        /// Set from GetDeviceConfig in the constructor; null if that config isn't a LaserConfig.
        /// SaveConfigs saves by device id and does not use this property.
        /// </summary>
        public LaserConfig Config { get => _config; set => _config = value; }

        /// <summary>
        /// Read live from the device on each get. The binding learns of a change only when the
        /// constructor's event subscription raises this property.
        /// </summary>
        public bool IsActivated
        {
            get => _laser.IsActivated;
        }


        /// <summary>
        /// _laser must be fetched before the UpdateControlInfo call and before the subscription,
        /// since both use it. If the device isn't an NL202Laser, that first UpdateControlInfo
        /// fails.
        /// </summary>
        public UCLaserMaintViewModel(IDeviceManager devMngr, string deviceId)
        {
            _deviceManager = devMngr;
            _deviceId = deviceId;
            _config = _deviceManager.GetDeviceConfig(deviceId) as LaserConfig;
            _laser = _deviceManager.GetDevice(_deviceId) as NL202Laser;
            laserSetupLog = new ObservableCollection<LogItem>();
            laserSetupLog.Add(new LogItem("Initialized"));

            SetLaserStatus = new NL202Status();
            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_SaveConfigs = new DelegateCommand(SaveConfigs);

            CMD_StartLaser = new DelegateCommand(StartLaser);
            CMD_StopLaser = new DelegateCommand(StopLaser);

            CMD_Communication = new DelegateCommand(DoCommunicationCommand);
            CMD_Control = new DelegateCommand(DoControlCommand);
            CMD_Error = new DelegateCommand(DoErrorCommand);
            CMD_Log = new DelegateCommand(DoLogCommand);
            CMD_ClearLog = new DelegateCommand(ClearLog);

            HislogSourceLogger source = new HislogSourceLogger("LaserMaint", 500);
            LaserLogViewModel = new HislogViewModel(source, 11);
            LaserLogViewModel.FilterVisibility = Visibility.Collapsed;
            LaserLogViewModel.AutoScrollVisibility = Visibility.Hidden;

            // Reads the device once at construction whether or not it is activated; fault info is
            // not read here.
            UpdateControlInfo();
            // Activation and deactivation events arrive on another thread. Only those for this
            // laser's id are kept, and they are marshalled to the dispatcher before IsActivated is
            // raised for the binding and HandleActivationChange refreshes the read-backs.
            Aurora.ApplicationExt.AuroraEnv(Application.Current).EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED")
                .Merge(Aurora.ApplicationExt.AuroraEnv(Application.Current).EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                .Select(msg => msg.Param as string)
                .Where(x => x == _laser.DeviceId)
                .ObserveOnDispatcher()
                .Subscribe(x => { NotifyPropertyChanged(nameof(IsActivated)); HandleActivationChange(_laser.IsActivated); });
                
        }

        /// <summary>
        /// Finds CMD_Clear on the history view model by reflection and executes it with null. If
        /// that property does not exist, GetProperty returns null and the GetValue call throws.
        /// </summary>
        private void ClearLog(object obj)
        {
            var viewCommand = LaserLogViewModel.GetType().GetProperty("CMD_Clear").GetValue(LaserLogViewModel);
            (viewCommand as ICommand).Execute(null);
        }

        /// <summary>
        /// Runs on the dispatcher after an activation or deactivation event for this laser. Only
        /// activation causes a refresh; after deactivation the read-back properties keep their last
        /// values. Derived classes can override this to react further.
        /// </summary>
        protected virtual void HandleActivationChange(bool value)
        {
            if (value == true)
            {
                UpdateErrorInfo();
                UpdateControlInfo();
            }
        }

        /// <summary>
        /// code and msg are passed by ref, so the properties receive whatever GetLastError leaves
        /// in them; the initial values show through only if it does not assign them.
        /// </summary>
        protected void UpdateErrorInfo()
        {
            int code = 0;
            string msg = "";
            _laser.GetLastError(ref code, ref msg);
            GetLaserStatusFaultCode = code;
            GetLaserStatusFaultMsg = msg;
        }



        /// <summary>
        /// Reads thirteen values in a fixed order. Each assignment goes through a property setter,
        /// so the view is notified value by value, and the state assignment also raises IsServoOn.
        /// </summary>
        protected void UpdateControlInfo()
        {
            GetLaserStatusState = _laser.GetState();
            GetLaserStatusEnergyLevel = _laser.GetEnergyLevel();
            GetLaserStatusPumpLevel = _laser.GetPumpLevel();
            GetLaserStatusQSWAdjustDelay = _laser.GetQSWadjDelay();
            GetLaserStatusSyncMode = _laser.GetSyncMode();
            GetLaserStatusBurstMode = _laser.GetBurstMode();
            GetLaserStatusBurstCount = _laser.GetBurstCount();
            GetLaserStatusRepetitionRate = _laser.GetRepetitionRate();
            GetLaserStatusTemperature_TTec1 = _laser.GetTemperature(0);
            GetLaserStatusTemperature_SH1 = _laser.GetTemperature(1);
            GetLaserStatusWaveLength = _laser.GetWaveLength();
            GetLaserStatusAttenTrans = _laser.GetAttTrans();
            GetLaserStatusShotCount = _laser.GetShotCnt();
        }

        /// <summary>
        /// obj must be a boxed bool: a value of any other type throws on the cast, and null throws
        /// on unboxing. When the view is shown, control values are refreshed first, then error
        /// info; hiding it changes nothing.
        /// </summary>
        private void VisibleChanged(object obj)
        {
            bool value = (bool)obj;
            if (value == true)
            {
                
                UpdateControlInfo();
                UpdateErrorInfo();
            }
            else
            {
                // do nothing
            }
        }

        /// <summary>
        /// Saves the device manager's stored config for this id, then shows the success dialog once
        /// SaveDeviceConfig returns without throwing.
        /// </summary>
        protected void SaveConfigs(object obj)
        {
            LOG.V("SaveConfigs", "SaveConfigs");
            _deviceManager.SaveDeviceConfig(_deviceId);
            MessageUtil.ShowSaveSuccessDialog();
        }

        /// <summary>
        /// Start and stop do nothing when the laser is missing or inactive. Both read the state
        /// back afterwards.
        /// </summary>
        protected void StartLaser(object obj)
        {
            LOG.V("StartLaser", "StartLaser");

            if (_laser != null && _laser.IsActivated == true)
            {
                _laser.RunLaser();
                GetLaserStatusState = _laser.GetState();
            }
        }

        protected void StopLaser(object obj)
        {
            LOG.V("StopLaser", "StopLaser");

            if (_laser != null && _laser.IsActivated == true)
            {
                _laser.StopLaser();
                GetLaserStatusState = _laser.GetState();
            }
        }

        /// <summary>
        /// A null obj is dropped. Anything else is logged as its ToString() text through LaserLog,
        /// so a command string such as "Reset" becomes a log line as it stands.
        /// </summary>
        protected void AddLog(object obj)
        {
            if (obj == null)
                return;
            LaserLog.I(obj.ToString());
        }

        /// <summary>
        /// "Reset" resets the fault; the test cases set code 100 with "test error" or clear it with
        /// code 0. An unknown string returns early and skips the refresh and AddLog. A non-string
        /// obj, null included, skips the switch but still refreshes error info.
        /// </summary>
        protected void DoErrorCommand(object obj)
        {
            if (obj is string)
            {
                switch ((obj as string))
                {
                    case "Reset":
                        _laser.ResetFault();
                        break;
                    case "Set Error (Test)":
                        _laser.SetError(100, "test error");
                        UpdateErrorInfo();
                        break;
                    case "Clear Error (Test)":
                        _laser.SetError(0, "");
                        UpdateErrorInfo();
                        break;
                    default:
                        LOG.E("Unhandled : " + obj?.ToString());
                        return;
                }
            }

            UpdateErrorInfo();
            AddLog(obj);
        }

        /// <summary>
        /// "Connect" activates and "Disconnect" deactivates the device, and the read-backs are
        /// refreshed at once. After a Connect they are read again by HandleActivationChange when
        /// this laser's activated event reaches the dispatcher.
        /// </summary>
        protected void DoCommunicationCommand(object obj)
        {
            if (obj is string)
            {
                switch ((obj as string))
                {
                    case "Connect":
                        _laser.Activate();
                        break;
                    case "Disconnect":
                        _laser.Deactivate();
                        break;
                    default:
                        LOG.E("Unhandled : " + obj?.ToString());
                        return;
                }
            }

            UpdateControlInfo();
            UpdateErrorInfo();
            AddLog(obj);
        }

        /// <summary>
        /// "Clear Log" empties LaserSetupLog, not the history view; ClearLog clears that. "Add Log"
        /// logs the literal text "Add Log". Neither case refreshes device values.
        /// </summary>
        protected void DoLogCommand(object obj)
        {
            if (obj is string)
            {
                switch ((obj as string))
                {
                    case "Clear Log":
                        LaserSetupLog.Clear();
                        break;
                    case "Add Log":
                        AddLog(obj);
                        break;
                    default:
                        LOG.E("Unhandled : " + obj?.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// obj as string gives null for a non-string, which lands in default and returns without a
        /// refresh. Every recognized case ends in the single UpdateControlInfo call after the
        /// switch.
        /// </summary>
        protected void DoControlCommand(object obj)
        {
            switch (obj as string)
            {
                // Logs only; the actual read is the UpdateControlInfo call after the switch.
                case "Update All":
                    AddLog(obj);
                    break;

                // Writes seven fields by calling this method once per field. Each nested call
                // refreshes, and the outer call refreshes again, so one "Set All" runs
                // UpdateControlInfo 8 times.
                case "Set All":
                    AddLog(obj);
                    DoControlCommand("SetLaserStatus.EnergyLevel");
                    DoControlCommand("SetLaserStatus.PumpLevel");
                    DoControlCommand("SetLaserStatus.SyncMode");
                    DoControlCommand("SetLaserStatus.BurstMode");
                    DoControlCommand("SetLaserStatus.BurstCount");
                    DoControlCommand("SetLaserStatus.RepetitionRate");
                    DoControlCommand("SetLaserStatus.WaveLength");
                    break;
                // Unlike StartLaser and StopLaser, these cases call the device without first
                // checking for a missing or inactive laser.
                case "Start":
                    AddLog(obj);
                    _laser.RunLaser();
                    break;
                case "Stop":
                    AddLog(obj);
                    _laser.StopLaser();
                    break;
                case "SetLaserStatus.QSWAdjustDelay":
                    break;
                // Each write case sends one SetLaserStatus field and logs the command with its
                // value. For example, an EnergyLevel of 5 logs "SetLaserStatus.EnergyLevel : 5".
                case "SetLaserStatus.EnergyLevel":
                    _laser.SetEnergyLevel(SetLaserStatus.EnergyLevel);
                    AddLog($"{obj?.ToString()} : {SetLaserStatus.EnergyLevel.ToString()}");
                    break;
                case "SetLaserStatus.PumpLevel":
                    _laser.SetPumpLevel(SetLaserStatus.PumpLevel);
                    AddLog($"{obj?.ToString()} : {SetLaserStatus.PumpLevel.ToString()}");
                    break;
                case "SetLaserStatus.SyncMode":
                    _laser.SetSyncMode(SetLaserStatus.SyncMode);
                    AddLog($"{obj?.ToString()} : {SetLaserStatus.SyncMode.ToString()}");
                    break;
                case "SetLaserStatus.BurstMode":
                    _laser.SetBurstMode(SetLaserStatus.BurstMode);
                    AddLog($"{obj?.ToString()} : {SetLaserStatus.BurstMode.ToString()}");
                    break;
                case "SetLaserStatus.BurstCount":
                    _laser.SetBurstCount(SetLaserStatus.BurstCount);
                    AddLog($"{obj?.ToString()} : {SetLaserStatus.BurstCount.ToString()}");
                    break;
                case "SetLaserStatus.RepetitionRate":
                    _laser.SetRepetitionRate(SetLaserStatus.RepetitionRate);
                    AddLog($"{obj?.ToString()} : {SetLaserStatus.RepetitionRate.ToString()}");
                    break;
                case "SetLaserStatus.Temperature_TTec1":
                    break;
                case "SetLaserStatus.Temperature_SH1":
                    break;
                case "SetLaserStatus.WaveLength":
                    _laser.SetWaveLength(SetLaserStatus.WaveLength);
                    AddLog($"{obj?.ToString()} : {SetLaserStatus.WaveLength.ToString()}");
                    break;
                case "SetLaserState":
                    break;
                default:
                    LOG.E("Unhandled : " + obj?.ToString());
                    return;
            }

            UpdateControlInfo();
        }
    }
}
