/*
 * A status panel for one laser, made of a user control and its view model. The control starts the
 * view model's timer when it becomes visible and stops it when hidden. On each 100 ms tick the
 * view model copies the status, mode and error registers into bindable properties. The error text
 * is colored black when empty and blinks between red and yellow while a message is present. A
 * reset command clears the device's alarms and then resets the laser error.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Aurora;
using Aurora.View;

namespace TalnoTec.Views
{
    /// <summary>
    /// UCLaserCompactInfo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCLaserCompactInfo : UserControl
    {
        public UCLaserCompactInfo()
        {
            InitializeComponent();
            // The DataContext comes from the host or the device panel; visibility starts and stops its timer.
            IsVisibleChanged += (s, e) => (DataContext as UCLaserCompactInfoViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }
    }

    /// <summary>
    /// Takes the device directly instead of looking it up by id; all reads go through it on the UI
    /// thread via the timer.
    /// </summary>
    public class UCLaserCompactInfoViewModel : NotifyPropertyChangedBase
    {
        #region Commands
        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_AlarmReset { get; }
        #endregion

        #region Command Actions
        private string _laserInfo;
        public string LaserInfo { get => _laserInfo;
            set => SetProperty(ref _laserInfo, value); }

        private string _serialNumber;
        public string SerialNumber { 
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value); }

        /// <summary>
        /// Mirrors the device's activation on every tick, even when the other properties are left
        /// unchanged.
        /// </summary>
        private bool _isActivated;
        public bool IsActivated{ get => _isActivated;
            set => SetProperty(ref _isActivated, value); }

        private string _laserModePeltierCtrl;
        public string LaserModePeltierCtrl { get => _laserModePeltierCtrl;
            set => SetProperty(ref _laserModePeltierCtrl, value); }

        private bool _isPeltierCtrlHeatingCooling;
        public bool IsPeltierCtrlHeatingCooling { get => _isPeltierCtrlHeatingCooling;
            set => SetProperty(ref _isPeltierCtrlHeatingCooling, value); }

        private bool _isCurrentSetExternal;
        public bool IsCurrentSetExternal { get => _isCurrentSetExternal;
            set => SetProperty(ref _isCurrentSetExternal, value); }

        private bool _isLaserCtrlExternal;
        public bool IsLaserCtrlExternal { get => _isLaserCtrlExternal;
            set => SetProperty(ref _isLaserCtrlExternal, value); }

        private bool _isPulseOn;
        public bool IsPulseOn { get => _isPulseOn; set => SetProperty(ref _isPulseOn, value); }

        private bool _isVT100On;
        public bool IsVT100On { get => _isVT100On; set => SetProperty(ref _isVT100On, value); }

        private double _laserActualPower;
        public double LaserActualPower { get => _laserActualPower;
            set => SetProperty(ref _laserActualPower, value); }

        private int _laserActualTemp;
        public int LaserActualTemp { get => _laserActualTemp;
            set => SetProperty(ref _laserActualTemp, value); }

        private string _errorMsg;
        public string ErrorMsg { get => _errorMsg;
            set => SetProperty(ref _errorMsg, value); }

        /// <summary>
        /// A color name as a string for binding: "Black", "Red" or "Yellow".
        /// </summary>
        private string _ErrorMsgFgColor;
        public string ErrorMsgFgColor { get => _ErrorMsgFgColor;
            set => SetProperty(ref _ErrorMsgFgColor, value); }

        private bool _isPowerOn;
        public bool IsPowerOn { get => _isPowerOn; set => SetProperty(ref _isPowerOn, value); }

        private bool _isLaserOn;
        public bool IsLaserOn { get => _isLaserOn; set => SetProperty(ref _isLaserOn, value); }

        private bool _isLaserErrStatus;
        public bool IsLaserErrStatus { get => _isLaserErrStatus; 
            set => SetProperty(ref _isLaserErrStatus, value); }

        private bool _isLaserFatalErr;
        public bool IsLaserFatalErr { get => _isLaserFatalErr; 
            set => SetProperty(ref _isLaserFatalErr, value); }

        private bool _isLaserEmission;
        public bool IsLaserEmission { get => _isLaserEmission; 
            set => SetProperty(ref _isLaserEmission, value); }

        private readonly System.Windows.Threading.DispatcherTimer MonitorTimer;
        #endregion


        private TalnoTec.Coherent.LaserCompact _laser;
        /// <summary>
        /// Time since the error color last changed; it is started in the constructor and restarted
        /// each time the color is updated.
        /// </summary>
        private Stopwatch swErrMsg = new Stopwatch();

        public UCLaserCompactInfoViewModel(TalnoTec.Coherent.LaserCompact laser)
        {
            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_AlarmReset = new DelegateCommand(OnAlarmReset);

            _laser = laser;
            // Init sets the display defaults before the timer is created, so the panel shows "off"
            // states until the first tick.
            Init();
            MonitorTimer = new System.Windows.Threading.DispatcherTimer();
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
            MonitorTimer.Tick += OnMonitoring;
            swErrMsg.Restart();
        }

        private void VisibleChanged(object obj)
        {
            var b = (bool)obj;
            if (b)
                MonitorTimer.Start();
            else
                MonitorTimer.Stop();
        }

        private void OnAlarmReset(object obj)
        {
            var alarms = _laser.GetAlarmList();
            // ClearAlarms runs only when alarms exist, and ErrorReset is called in every case,
            // which clears alarms 10 and 11 again if they are still raised.
            if (alarms != null && alarms.Count > 0)
            {
                _laser.ClearAlarms();
            }
            _laser.ErrorReset();
        }

        private void Init()
        {
            LaserInfo = $"Laser Info: {_laser.DeviceId}";
            LaserModePeltierCtrl = "Peltier Ctrl : Only Cooling";
            // Sets the backing field directly, so no change notification is raised for the initial
            // color.
            _ErrorMsgFgColor = "Black";
            IsPowerOn = false;
            IsLaserOn = false;
            IsLaserErrStatus = false;
            IsLaserFatalErr = false;
            IsLaserEmission = false;
            IsPeltierCtrlHeatingCooling = false;
            IsCurrentSetExternal = false;
            IsLaserCtrlExternal = false;
            IsPulseOn = false;
            IsVT100On = false;
        }

        private void OnMonitoring(object sender, EventArgs e)
        {
            IsActivated = _laser.IsActivated;
            // When the device is not activated, all values except IsActivated keep what the last
            // tick wrote.
            if (IsActivated)
            {
                _laser.Update();
                #region Laser Status
                var stStatusReg = _laser.GetLaserStatusInfo();

                // A register value of 255 is shown as 25.5 %.
                LaserActualPower = stStatusReg.PowerValue * 0.1; // *0.1 --> 0.1% Unit
                LaserActualTemp = stStatusReg.Temp;
                SerialNumber = stStatusReg.SerialNumber;
                IsPowerOn = stStatusReg.bPowerOn;
                IsLaserOn = stStatusReg.bLaserOn;
                IsLaserErrStatus = stStatusReg.bErrorStatus;
                IsLaserFatalErr = stStatusReg.bFatalError;
                IsLaserEmission = stStatusReg.bEmission;

                var stModeReg = _laser.GetLaserModeInfo();

                IsPeltierCtrlHeatingCooling = stModeReg.bPeltierCooler_HeatingCooling;
                IsCurrentSetExternal = stModeReg.bCurrent_Set_External;
                IsLaserCtrlExternal = stModeReg.bLaser_Control_External;
                IsPulseOn = stModeReg.bPulserOn;
                IsVT100On = stModeReg.bVT100On;

                var stErrReg = _laser.GetLaserErrMsgInfo();
                
                // The message is assigned only when its text differs from the shown one.
                if(ErrorMsg != stErrReg.ErrMsg)
                    ErrorMsg = stErrReg.ErrMsg;

                // Runs on the first tick after more than 500 ms. With an error message present,
                // the color goes from black to red, then red to yellow, then yellow back to red,
                // and so on; an empty message sets it to black.
                if (swErrMsg.ElapsedMilliseconds > 500)
                {
                    if (stErrReg.ErrMsg == string.Empty)
                    {
                        if (ErrorMsgFgColor != "Black")
                            ErrorMsgFgColor = "Black";
                    }
                    else
                    {
                        if (ErrorMsgFgColor != "Red")
                            ErrorMsgFgColor = "Red";
                        else
                            ErrorMsgFgColor = "Yellow";
                    }

                    // Restarted only here, so the color changes at most once per interval.
                    swErrMsg.Restart();
                }
                #endregion
            }
        }
    }
}
