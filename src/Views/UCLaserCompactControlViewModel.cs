/*
 * View model for a panel that sets the laser output as a percent or in watts and shows the
 * measured power. The panel looks up the device by id. A DispatcherTimer ticks every 100 ms while
 * the view is visible; each tick calls the device's Update and reads the power from the status
 * register. Watt entries are converted to percent with the device's calibration before the same
 * output call is made.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Aurora;
using Aurora.View;

namespace TalnoTec.Views
{
    public class UCLaserCompactControlViewModel : NotifyPropertyChangedBase
    {
        #region Commands
        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_LaserPowerSet { get; }
        public ICommand CMD_LaserPowerWattSet { get; }
        #endregion

        #region Command Actions
        private TalnoTec.Coherent.LaserCompact _laser;
        private double _laserTargetPower;
        public double LaserTargetPower { get => _laserTargetPower;
            set => SetProperty(ref _laserTargetPower, value); }

        private double _laserTargetPowerWatt;
        public double LaserTargetPowerWatt { get => _laserTargetPowerWatt;
            set => SetProperty(ref _laserTargetPowerWatt, value); }

        private double _laserActualPower;
        public double LaserActualPower { get => _laserActualPower; 
            set => SetProperty(ref _laserActualPower, value); }

        private readonly System.Windows.Threading.DispatcherTimer MonitorTimer;
        private Aurora.Api.Logger Log = new Aurora.Api.Logger("Laser Compact Control VM");
        #endregion

        #region Variables For View Control
        private bool _isUCViewEnabled = true;

        public bool IsUCViewEnabled
        {
            get => _isUCViewEnabled;
            set => SetProperty(ref _isUCViewEnabled, value);
        }
        #endregion


        public UCLaserCompactControlViewModel(IAuroraEnvironment aurora, string deviceId)
        {
            // Looks up the device by id in the device manager; every other method here uses it as
            // a LaserCompact.
            _laser = aurora.DeviceManager.GetDevice(deviceId) as TalnoTec.Coherent.LaserCompact;

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_LaserPowerSet = new DelegateCommand(LaserPowerSet);
            CMD_LaserPowerWattSet = new DelegateCommand(LaserPowerWattSet);
            IsUCViewEnabled = true;
            MonitorTimer = new System.Windows.Threading.DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
        }

        private void VisibleChanged(object obj)
        {
            // obj is the bool NewValue from the view's IsVisibleChanged, so the timer runs only
            // while the panel is visible.
            var b = (bool)obj;
            if (b)
                MonitorTimer.Start();
            else
                MonitorTimer.Stop();
        }

        

        private void OnMonitoring(object sender, EventArgs e)
        {
            // Skips the tick before activation, because Update and the status read need the
            // driver.
            if (!_laser.IsActivated)
                return;

            _laser.Update();
            // The register gives power in 0.1 % units, so 255 is shown as 25.5.
            var stStatusReg = _laser.GetLaserStatusInfo();
            LaserActualPower = stStatusReg.PowerValue * 0.1; // *0.1 --> 0.1% Unit
        }

        private void LaserPowerWattSet(object obj)
        {
            // The watt entry is converted with the laser's calibration and written back to
            // LaserTargetPower, so the percent field shows the value that is sent.
            LaserTargetPower = _laser.Watt2Power(LaserTargetPowerWatt);
            _laser.SetOutputPower(LaserTargetPower);
            Log.I($"[{_laser.DeviceId}] : [{LaserTargetPowerWatt:f1} [W] ({LaserTargetPower:f1} [%])]");
        }

        private void LaserPowerSet(object obj)
        {
            _laser.SetOutputPower(LaserTargetPower);
            Log.I($"LASER {_laser.DeviceId} SET [{LaserTargetPower:f1}%]");
        }
    }
}
