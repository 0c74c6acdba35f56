/*
 * Drives the control view for one laser device. Commands bound to the view call into the
 * HyperRapidLaser device and into the external shutter and laser-shot interfaces. A one-second
 * DispatcherTimer polls the device and copies its state into bindable properties, and
 * VisibleChanged starts the timer when the view is shown and stops it when hidden. Each poll
 * publishes the connection status first and goes no further until the device is activated. Every
 * command except Connect is ignored until then. Each button press and each change of key switch or
 * shutter state is recorded, newest first, in a short log.
 */
using AuroraDeviceCommon.Views;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using Aurora;
using Aurora.View;

namespace TalnoTec.Coherent
{
    /// <summary>
    /// Assumes the device handed to the base class is a HyperRapidLaser, because every handler
    /// casts _Device with as and then calls into the result.
    /// </summary>
    public class UCCoherentHyperRapidLaserDeviceViewModel : BaseDeviceViewModel
    {
        /// <summary>
        /// Each command wraps one private handler below, and none of those handlers reads its
        /// object parameter.
        /// </summary>
        public ICommand CMD_Connect { get; }
        public ICommand CMD_SetShutter { get; }
        public ICommand CMD_SetInternalShutter { get; }
        public ICommand CMD_StartSystem { get; }
        public ICommand CMD_StopSystem { get; }
        public ICommand CMD_ClearSystem { get; }
        public ICommand CMD_SetTransmission { get; }
        public ICommand CMD_SetPower { get; }
        public ICommand CMD_UmacLaserPowerOn { get; }
        public ICommand CMD_UmacLaserPowerOff { get; }




        /// <summary>
        /// These backing fields are public, so assigning them directly skips the SetProperty call
        /// that the matching property makes.
        /// </summary>
        public bool _IsConnection;


        public string _LaserConnect;
        public bool _IsSystemActivated;
        public string _curSystemStatus;
        public bool _IsKeySwitchOn;
        public bool _IsShutterOpened;
        public bool _IsInternalShutterOpened;
        public bool _IsSystemReady;
        public double _CurOutputPower;
        public double _CurTransmission;
        public bool IsConnection { get { return _IsConnection; } set { SetProperty(ref _IsConnection, value); } }
        public string LaserConnect { get { return _LaserConnect; } set { SetProperty(ref _LaserConnect, value); } }
        public bool IsSystemActivated { get { return _IsSystemActivated; } set { SetProperty(ref _IsSystemActivated, value); } }
        public string curSystemStatus { get { return _curSystemStatus; } set { SetProperty(ref _curSystemStatus, value); } }
        public bool IsKeySwitchOn { get { return _IsKeySwitchOn; } set { SetProperty(ref _IsKeySwitchOn, value); } }
        public bool IsShutterOpened {
            get 
            { 
                return _IsShutterOpened; 
            } 
            set 
            { 
                SetProperty(ref _IsShutterOpened, value); 
            } 
        }
        public bool IsInternalShutterOpened { get { return _IsInternalShutterOpened; } set { SetProperty(ref _IsInternalShutterOpened, value); } }
        public bool IsSystemReady { get { return _IsSystemReady; } set { SetProperty(ref _IsSystemReady, value); } }
        public double CurOutputPower { get { return _CurOutputPower; } set { SetProperty(ref _CurOutputPower, value); } }
        public double CurTransmission { get { return _CurTransmission; } set { SetProperty(ref _CurTransmission, value); } }

        /// <summary>
        /// OutputPower and Transmission hold the values to request, which SetPower and
        /// SetTransmission send to the device. CurOutputPower and CurTransmission hold what the
        /// monitor reads back.
        /// </summary>
        public double _OutputPower;
        public double _Transmission;
        public string _CurAmp;
        public double OutputPower { get { return _OutputPower; } set { SetProperty(ref _OutputPower, value); } }
        public double Transmission { get { return _Transmission; } set { SetProperty(ref _Transmission, value); } }
        public string CurAmp { get { return _CurAmp; } set { SetProperty(ref _CurAmp, value); } }



        /// <summary>
        /// Set in the constructor to tick every 1000 ms; VisibleChanged alone starts and stops it.
        /// </summary>
        private readonly DispatcherTimer MonitorTimer;

        // Integration
        private readonly IExternalShutter _ExternalShutter;
        /// <summary>
        /// The external shutter and the laser shot are addressed by the number from GetLaserNo, not
        /// by the device object.
        /// </summary>
        private readonly IExternalLaserShot _ExternalShot;
        private string LaserDeviceId;


        /// <summary>
        /// Newest entries sit at index 0 because AddLaserLog inserts at the front.
        /// </summary>
        private ObservableCollection<string> _LaserLogMessage;
        public ObservableCollection<string> LaserLogMessage { get { return _LaserLogMessage; } }
        private bool _ScreenEnable = true;
        public bool ScreenEnable { get { return _ScreenEnable; } set { SetProperty(ref _ScreenEnable, value); } }
        /// <summary>
        /// Backing fields are set directly rather than through the properties. The timer is created
        /// but not started, so polling begins only when VisibleChanged reports the view as visible.
        /// </summary>
        public UCCoherentHyperRapidLaserDeviceViewModel(IAuroraEnvironment aurora, Aurora.Api.Device laser, IExternalShutter externalShutter, IExternalLaserShot externalShot) : base(aurora, laser)
        {
            CMD_Connect = new DelegateCommand(Connect);
            CMD_SetShutter = new DelegateCommand(SetShutter);
            CMD_SetInternalShutter = new DelegateCommand(SetInternalShutter);
            CMD_StartSystem = new DelegateCommand(StartSystem);
            CMD_StopSystem = new DelegateCommand(StopSystem);
            CMD_ClearSystem = new DelegateCommand(ClearSystem);
            CMD_SetTransmission = new DelegateCommand(SetTransmission);
            CMD_SetPower = new DelegateCommand(SetPower);
            CMD_UmacLaserPowerOn = new DelegateCommand(SetUmacLaserPowerOn);
            CMD_UmacLaserPowerOff = new DelegateCommand(SetUmacLaserPowerOff);

            _ExternalShutter = externalShutter;
            _ExternalShot = externalShot;
            LaserDeviceId = laser.DeviceId;

            _IsKeySwitchOn = false;
            _IsShutterOpened = false;
            _IsSystemReady = false;
            _OutputPower = 0;
            _CurOutputPower = 0;
            _CurTransmission = 0;
            _CurAmp = "";
            _LaserConnect = "";
            _IsSystemActivated = false;
            _curSystemStatus = "";


            _LaserLogMessage = new ObservableCollection<string>();


            MonitorTimer = new DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(1000);
        }

        private void AddLaserLog(string _message)
        {
            // Trims before inserting, so the log settles at 101 entries. For example, with 101
            // entries the one at index 100 is removed, leaving 100, and the insert brings it back
            // to 101. With exactly 100 entries nothing is removed.
            if (LaserLogMessage.Count > 100) LaserLogMessage.RemoveAt(100);

            LaserLogMessage.Insert(0, _message);
        }

        /// <summary>
        /// obj must be a boxed bool, because the cast below throws for anything else. Stopping the
        /// timer on hide means no device reads happen while the view is off screen.
        /// </summary>
        protected override void VisibleChanged(object obj)
        {
            bool IsVisible = (bool)obj;

            if(IsVisible == true)
            {
                MonitorTimer.Start();
            }
            else
            {
                MonitorTimer.Stop();
               
            }
        }

        private bool IsShutterOpenend()
        {
            // The shutter state comes from the external shutter interface for this laser's number,
            // not from the laser itself.
            var laser = (_Device as HyperRapidLaser);

            return _ExternalShutter.IsExternalShutterOpened(laser.GetLaserNo());
        }

        private void OnMonitoring(object sender, EventArgs e)
        {



            // The connection status is written before the activation check, so the view still
            // shows "Disconnected" on ticks where nothing else is refreshed.
            IsConnection = _Device.IsActivated;
            if (IsConnection == true) LaserConnect = "Connected";
            else LaserConnect = "Disconnected";

            if (_Device.IsActivated == false) return;


            HyperRapidLaser laser = (_Device as HyperRapidLaser);
            // UpdateMonitoringValue is called before any of the state and value reads that follow.
            laser.UpdateMonitoringValue();


                // States not listed here leave every flag and the status text as they were. Fault
                // clears only IsSystemReady and the status text, and keeps IsSystemActivated from
                // the previous state.
                switch (laser.GetLaserState())
                {
                    case (int)HyperRapidLaser._tagLaserState.LASER_STATE_BOOT:
                        IsSystemActivated = false;
                        IsSystemReady = false;
                        curSystemStatus = "Boot";
                        break;
                    case (int)HyperRapidLaser._tagLaserState.LASER_STATE_READY:
                        IsSystemActivated = false;
                        IsSystemReady = true;
                        curSystemStatus = "Ready";
                        break;
                    case (int)HyperRapidLaser._tagLaserState.LASER_STATE_ON:
                        IsSystemActivated = true;
                        IsSystemReady = false;
                        curSystemStatus = "On";
                        // While the laser is On, each tick sets PM back to 2 if it differs. This
                        // means the mode shown below reads "Internal & Gated" whenever the laser
                        // stays On.
                        if (laser.GetPM() != 2) laser.SetPM(2);
                        break;
                    case (int)HyperRapidLaser._tagLaserState.LASER_STATE_FAULT:
                        IsSystemReady = false;
                        curSystemStatus = "Fault";
                        break;
                }


            // Comparing before assigning means the log gets one entry per transition rather than
            // one per tick.
            if (IsKeySwitchOn != laser.IsKeySwitchOn())
            {
                IsKeySwitchOn = laser.IsKeySwitchOn();
                if (IsKeySwitchOn) AddLaserLog("IsKeySwitchOn : On");
                else AddLaserLog("IsKeySwitchOn : Off");
            }

            // IsShutterOpenend may run twice here, once to compare and once more to take the new
            // value.
            if (IsShutterOpened != IsShutterOpenend())
            {
                IsShutterOpened = IsShutterOpenend();
                if (IsShutterOpened) AddLaserLog("IsShutterOpened : On");
                else AddLaserLog("IsShutterOpened : Off");
            }

            if (IsInternalShutterOpened != laser.IsInternalShutterOpened())
            {
                IsInternalShutterOpened = laser.IsInternalShutterOpened();
                if (IsInternalShutterOpened) AddLaserLog("IsInternalShutterOpened : On");
                else AddLaserLog("IsInternalShutterOpened : Off");
            }

            // Assigns only when the read-back differs from the stored value.
            if (_CurOutputPower != laser.GetOutputAomPercentage())
            {
                CurOutputPower = laser.GetOutputAomPercentage();
            }

            if (_CurTransmission != laser.GetTransmission())
            {
                CurTransmission = laser.GetTransmission();
            }
            // Only PM value 2 maps to "Internal & Gated"; every other value shows "Internal".
            CurAmp = laser.GetPM() == 2 ? "Internal & Gated" : "Internal";

            laser.GetLaserState();
        }
        private void Connect(object obj)
        {
            // Connect does nothing once the device is activated. The result of Activate appears in
            // the view on the next tick.
            if (_Device.IsActivated == true) return;
            AddLaserLog("Connect Click");
            HyperRapidLaser laser = (_Device as HyperRapidLaser);
            laser.Activate();
        }

        private void SetShutter(object obj)
        {
            if (_Device.IsActivated == false) return;
            AddLaserLog("SetShutter Click");
            HyperRapidLaser laser = (_Device as HyperRapidLaser);

            // Sends whatever IsShutterOpened currently holds. The next tick overwrites that
            // property with the read-back from the external shutter, so the property returns to
            // the real state if the shutter does not follow.
            _ExternalShutter.SetExternalShutterOpen(laser.GetLaserNo(), IsShutterOpened);
        }
        private void SetInternalShutter(object obj)
        {
            if (_Device.IsActivated == false) return;
            AddLaserLog("SetInternalShutter Click");
            HyperRapidLaser laser = (_Device as HyperRapidLaser);

            // Like SetShutter, this sends the current IsInternalShutterOpened value, which the
            // next tick replaces with the laser's own read-back.
            laser.SetInternalShutterOpen(IsInternalShutterOpened);
        }
        private void StartSystem(object obj)
        {
            if (_Device.IsActivated == false) return;
            AddLaserLog("StartSystem Click");
            HyperRapidLaser laser = (_Device as HyperRapidLaser);
            // StartSystem and StopSystem only request the change. The resulting state reaches the
            // view through the state switch on a later tick.
            laser.SetLaserOn(true);
        }

        private void StopSystem(object obj)
        {
            if (_Device.IsActivated == false) return;
            AddLaserLog("StopSystem Click");
            HyperRapidLaser laser = (_Device as HyperRapidLaser);
            laser.SetLaserOn(false);
        }
        private void ClearSystem(object obj)
        {
            if (_Device.IsActivated == false) return;
            AddLaserLog("ClearSystem Click");
            HyperRapidLaser laser = (_Device as HyperRapidLaser);
            laser.ClearSystemFault();
        }
        private void SetTransmission(object obj)
        {
            if (_Device.IsActivated == false) return;
            AddLaserLog("SetTransmission Click");
            HyperRapidLaser laser = (_Device as HyperRapidLaser);
            // Sends the requested value held in _Transmission, not the read-back in
            // CurTransmission.
            laser.SetTransmission(_Transmission);
        }
        private void SetPower(object obj)
        {
            if (_Device.IsActivated == false) return;
            AddLaserLog("SetPower Click");
            HyperRapidLaser laser = (_Device as HyperRapidLaser);
            // Sends the requested _OutputPower. CurOutputPower follows on the next tick through
            // GetOutputAomPercentage.
            laser.SetOutputAomPercentage(_OutputPower);
        }

        private void SetUmacLaserPowerOn(object obj)
        {
            if (_Device.IsActivated == false) return;
            AddLaserLog("SetPower Click");
            HyperRapidLaser laser = (_Device as HyperRapidLaser);
            // The on sequence opens the external shutter before enabling the laser shot. The off
            // handler below closes the shutter before disabling the shot.
            _ExternalShutter.SetExternalShutterOpen(laser.GetLaserNo(), true);
            _ExternalShot.SetLaserShot(laser.GetLaserNo(), true);
        }
        private void SetUmacLaserPowerOff(object obj)
        {
            if (_Device.IsActivated == false) return;
            AddLaserLog("SetPower Click");
            HyperRapidLaser laser = (_Device as HyperRapidLaser);
            _ExternalShutter.SetExternalShutterOpen(laser.GetLaserNo(), false);
            _ExternalShot.SetLaserShot(laser.GetLaserNo(), false);
        }
    }
}
