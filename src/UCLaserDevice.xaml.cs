/*
 * Shows live laser status in a WPF control and forwards its button commands to a Laser device
 * looked up by id. The view model creates a DispatcherTimer only for a real device, and the
 * control's IsVisibleChanged event starts it when shown and stops it when hidden. Each tick copies
 * every laser status getter into a bindable property that raises change notification through
 * SetProperty. The connect, laser and pilot commands return at once in simulation; otherwise each
 * calls the matching laser method and ignores any result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;


using Aurora.Api.Devices;

namespace TalnoTec
{
    /// <summary>
    /// UCLaserDevice.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCLaserDevice : UserControl
    {
        public UCLaserDevice()
        {
            this.InitializeComponent();
            // The host sets the DataContext (a UCLaserDeviceViewModel); visibility starts and stops its timer.
            IsVisibleChanged += (s, e) => (DataContext as UCLaserDeviceViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }
    }


    public class UCLaserDeviceViewModel : NotifyPropertyChangedBase
    {
        private bool _bInitComm;
        private bool _bEmission;
        private bool _bPilotLaser;
        private bool _bLaserReady;
        private bool _bLaserWarning;
        private bool _bLaserError;
        private bool _bStartLaser;
        private bool _bLaserOn;
        private bool _bPilotLaserOn;
        private bool _bResetLaserOn;
        private bool _bGetModeLocal;
        private bool _bGetModeRemote;
        private bool _bSetModeLocal;
        private bool _bSetModeRemote;
        private string _strPowerCenter;
        private string _strPowerRing;

        /// <summary>
        /// Null in simulation mode, because the constructor creates it only for a real device, so
        /// every use goes through ?.
        /// </summary>
        private readonly DispatcherTimer _CurrentStatusUpdateTimer;
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Result of an as-cast on the device manager lookup, so it is null when the id maps to a
        /// device that is not a Laser.
        /// </summary>
        private readonly Laser laser;

        private Logger Log = new Logger("Laser");

        /// <summary>
        /// The bGet* flags show the mode the laser reports, and the bSet* flags show the state of
        /// the mode command.
        /// </summary>
        public bool bInitComm { get => _bInitComm; set => SetProperty(ref _bInitComm, value); }
        public bool bEmission { get { return _bEmission; } set { SetProperty(ref _bEmission, value); } }
        public bool bPilotLaser { get { return _bPilotLaser; } set { SetProperty(ref _bPilotLaser, value); } }
        public bool bLaserReady { get { return _bLaserReady; } set { SetProperty(ref _bLaserReady, value); } }
        public bool bLaserWarning { get { return _bLaserWarning; } set { SetProperty(ref _bLaserWarning, value); } }
        public bool bLaserError { get { return _bLaserError; } set { SetProperty(ref _bLaserError, value); } }

        public bool bStartLaser { get { return _bStartLaser; } set { SetProperty(ref _bStartLaser, value); } }
        public bool bLaserOn { get { return _bLaserOn; } set { SetProperty(ref _bLaserOn, value); } }
        public bool bPilotLaserOn { get { return _bPilotLaserOn; } set { SetProperty(ref _bPilotLaserOn, value); } }
        public bool bResetLaserOn { get { return _bResetLaserOn; } set { SetProperty(ref _bResetLaserOn, value); } }

        public bool bGetModeLocal { get { return _bGetModeLocal; } set { SetProperty(ref _bGetModeLocal, value); } }
        public bool bGetModeRemote { get { return _bGetModeRemote; } set { SetProperty(ref _bGetModeRemote, value); } }

        public bool bSetModeLocal { get { return _bSetModeLocal; } set { SetProperty(ref _bSetModeLocal, value); } }
        public bool bSetModeRemote { get { return _bSetModeRemote; } set { SetProperty(ref _bSetModeRemote, value); } }

        public String strPowerCenter { get { return _strPowerCenter; } set { SetProperty(ref _strPowerCenter, value); } }
        public String strPowerRing { get { return _strPowerRing; } set { SetProperty(ref _strPowerRing, value); } }

        public UCLaserDeviceViewModel(IAuroraEnvironment aurora, string deviceId)
        {
            _deviceManager = aurora.DeviceManager;
            laser = _deviceManager[deviceId] as Laser;

            // Actions
            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_Connect = new DelegateCommand(Connect);
            CMD_DisConnect = new DelegateCommand(DisConnect);
            CMD_LaserON = new DelegateCommand(LaserON);
            CMD_LaserOFF = new DelegateCommand(LaserOFF);
            CMD_PilotLaserON = new DelegateCommand(PilotLaserON);
            CMD_PilotLaserOFF = new DelegateCommand(PilotLaserOFF);


            // Init status
            bInitComm = false;

            // Starts every flag false and both power strings at a zero reading. The view then
            // shows an idle laser before the first tick, and in simulation, where no timer ever
            // updates these values.
            bEmission = false;
            bPilotLaser = false;
            bLaserReady = false;
            bLaserWarning = false;
            bLaserError = false;
            bStartLaser = false;
            bLaserOn = false;
            bPilotLaserOn = false;
            bResetLaserOn = false;

            bGetModeLocal = false;
            bGetModeRemote = false;
            bSetModeLocal = false;
            bSetModeRemote = false;

            strPowerCenter = "0.000V";
            strPowerRing = "0.000V";


            if (laser.IsSimul == false)
            {
                _CurrentStatusUpdateTimer = new DispatcherTimer();
                _CurrentStatusUpdateTimer.Tick += OnCurrentStatusUpdateTimer;
                // DispatcherTimer raises Tick on the dispatcher thread, so every 100 ms the UI
                // thread makes fourteen laser getter calls.
                _CurrentStatusUpdateTimer.Interval = TimeSpan.FromMilliseconds(100);
            }
        }

        public ICommand CMD_VisibleChanged { get; }

        public ICommand CMD_Connect { get; }
        public ICommand CMD_DisConnect { get; }
        public ICommand CMD_LaserON { get; }
        public ICommand CMD_LaserOFF { get; }
        public ICommand CMD_PilotLaserON { get; }
        public ICommand CMD_PilotLaserOFF { get; }

        /// <summary>
        /// Receives the new IsVisible value from the control's handler, boxed as object. The cast
        /// throws if any other type arrives. In simulation the timer is null, so both branches do
        /// nothing.
        /// </summary>
        private void VisibleChanged(object obj)
        {
            if ((bool)obj)
            {
                _CurrentStatusUpdateTimer?.Start();
            }
            else
            {
                _CurrentStatusUpdateTimer?.Stop();
            }
        }
        private void OnCurrentStatusUpdateTimer(object sender, EventArgs e)
        {
            // Polls only while the laser reports it is activated and not simulated. Otherwise the
            // timer stops itself and stays stopped until the control becomes visible again, so a
            // later Connect alone does not resume updates.
            if (laser.IsActivated && laser.IsSimul == false)
            {
                try
                {
                    // If any getter throws, the rest are skipped. Properties assigned before it
                    // keep their new values, and later ones keep the previous tick's values.
                    bInitComm = laser.GetInitCommunication();
                    bEmission = laser.GetEmissionStatus();
                    bPilotLaser = laser.GetPilotLaserStatus();
                    bLaserReady = laser.GetLaserReady();
                    bLaserWarning = laser.GetWariningStatus();
                    bLaserError = laser.GetLaserError();
                    bStartLaser = laser.GetStartLaserSetBitStatus();
                    bLaserOn = laser.GetLaserStartSetBitStatus();
                    bPilotLaserOn = laser.GetPilotLaserSetBitStatus();
                    bResetLaserOn = laser.GetLaserResetSetBitStatus();
                    string mode = laser.GetControlMode();
                    // The comparison ignores case. A mode string matching neither word, such as an
                    // empty one, leaves both flags false.
                    bGetModeLocal = string.Equals(mode, "LOCAL", StringComparison.OrdinalIgnoreCase);
                    bGetModeRemote = string.Equals(mode, "REMOTE", StringComparison.OrdinalIgnoreCase);
                    bSetModeRemote = laser.GetControlModeSetStatus();
                    // Local set mode is shown as the inverse of the remote flag, so exactly one of
                    // the two is true.
                    bSetModeLocal = !bSetModeRemote;
                    strPowerCenter = laser.GetPowerCenter();
                    strPowerRing = laser.GetPowerRing();
                }
                catch (Exception ex)
                {
                    Log.E($"[OnCurrentStatusUpdateTimer]{ex.Message}");
                }
            }
            else
            {
                _CurrentStatusUpdateTimer?.Stop();
                Log.D($"[OnCurrentStatusUpdateTimer]Check Scanner device Connect");
            }
        }

        /// <summary>
        /// Opens the device with the Config it already holds.
        /// </summary>
        private void Connect(object obj)
        {
            if (laser.IsSimul == true) return;

            if (laser != null)
            {
                laser.Open(laser.Config);
            }
        }

        private void DisConnect(object obj)
        {
            if (laser.IsSimul == true) return;

            if (laser != null)
            {
                laser.DisConnect();
            }
        }

        /// <summary>
        /// Sends the laser's switch-on sequence and ignores any result, so a failed switch-on shows
        /// up only through the polled status flags.
        /// </summary>
        private void LaserON(object obj)
        {
            if (laser.IsSimul == true) return;

            if (laser != null)
            {
                laser.LaserOn();
            }
        }

        private void LaserOFF(object obj)
        {
            if (laser.IsSimul == true) return;

            if (laser != null)
            {
                laser.LaserOff();
            }
        }

        /// <summary>
        /// The pilot on and off commands follow the same guard-then-call pattern as the main laser
        /// commands, and also ignore any result.
        /// </summary>
        private void PilotLaserON(object obj)
        {
            if (laser.IsSimul == true) return;

            if (laser != null)
            {
                laser.PilotLaserOn();
            }
        }

        private void PilotLaserOFF(object obj)
        {
            if (laser.IsSimul == true) return;

            if (laser != null)
            {
                laser.PilotLaserOff();
            }
        }
    }
}
