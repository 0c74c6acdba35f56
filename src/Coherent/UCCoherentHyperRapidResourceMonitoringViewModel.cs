/*
 * Shows operating-hour counters for the seeder diode, diodes 1 to 3 and a module of a
 * HyperRapidLaser. The counters are read once at construction and then once a second while the
 * view is visible. VisibleChanged starts and stops the DispatcherTimer. Each tick refreshes the
 * device's monitoring values and re-reads all five counters, but only when the device is
 * activated.
 */
using AuroraDeviceCommon.Views;
using System;
using System.Windows.Threading;

namespace TalnoTec.Coherent
{
    public class UCCoherentHyperRapidResourceMonitoringViewModel : BaseDeviceViewModel
    {
        private double _SeederDiodeElapsedTime = 0.0;
        private double _Diode1ElapsedTime = 0.0;
        private double _Diode2ElapsedTime = 0.0;
        private double _Diode3ElapsedTime = 0.0;
        private double _ThgElapsedTime = 0.0;

        private readonly DispatcherTimer MonitorTimer;


        public UCCoherentHyperRapidResourceMonitoringViewModel(Aurora.IAuroraEnvironment aurora, Aurora.Api.Device laser) : base(aurora, laser)
        {
            // This first read happens at construction and, unlike the timer tick, does not check
            // IsActivated.
            UpdateElapsedTimes();

            MonitorTimer = new DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(1000);
        }

        public double SeederDiodeElapsedTime
        {
            get { return _SeederDiodeElapsedTime; }
            set { SetProperty(ref _SeederDiodeElapsedTime, value); }
        }

        public double Diode1ElapsedTime
        {
            get { return _Diode1ElapsedTime; }
            set { SetProperty(ref _Diode1ElapsedTime, value); }
        }

        public double Diode2ElapsedTime
        {
            get { return _Diode2ElapsedTime; }
            set { SetProperty(ref _Diode2ElapsedTime, value); }
        }

        public double Diode3ElapsedTime
        {
            get { return _Diode3ElapsedTime; }
            set { SetProperty(ref _Diode3ElapsedTime, value); }
        }

        public double ThgElapsedTime
        {
            get { return _ThgElapsedTime; }
            set { SetProperty(ref _ThgElapsedTime, value); }
        }

        /// <summary>
        /// Each counter is assigned through its property, so SetProperty is called on every
        /// refresh.
        /// </summary>
        private void UpdateElapsedTimes()
        {
            HyperRapidLaser laser = _Device as HyperRapidLaser;
            
            SeederDiodeElapsedTime = laser.GetSeederDiode();
            Diode1ElapsedTime = laser.GetDiodeOperatingHours(1);
            Diode2ElapsedTime = laser.GetDiodeOperatingHours(2);
            Diode3ElapsedTime = laser.GetDiodeOperatingHours(3);
            ThgElapsedTime = laser.GetModuleOperatingHours();
        }

        /// <summary>
        /// obj must be a boxed bool; the timer runs only while the view is visible.
        /// </summary>
        protected override void VisibleChanged(object obj)
        {
            bool IsVisible = (bool)obj;

            if (IsVisible == true)
            {
                MonitorTimer.Start();
            }
            else
            {
                MonitorTimer.Stop();
            }
        }

        private void OnMonitoring(object sender, EventArgs e)
        {
            // An inactive device skips both the monitoring refresh and the counter reads, so the
            // last values stay on screen.
            if (_Device.IsActivated == false) return;

            (_Device as HyperRapidLaser).UpdateMonitoringValue();
            UpdateElapsedTimes();
        }
    }
}
