using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Devices;
using TalnoTec;
using Xunit;

namespace Laser.Tests
{
    /// <summary>The TruPulse driver as Laser.DoActivate creates it, its enable and pilot lines wired to the fake's.</summary>
    public class TruPulseTests : IDisposable
    {
        private readonly TruPulseFake _fake = new TruPulseFake();
        private readonly TruPulse _laser;

        public TruPulseTests()
        {
            IExternalController ext = new TruPulse("TruPulse", false);
            // Each callback hands its line change to the fake, so LaserOn and LaserOff can be
            // checked on the fake's LaserEnableLine and LaserDisableLine.
            ext.LaserEnableFunc = on => _fake.SetLaserEnable(on);
            ext.LaserDisableFunc = on => _fake.SetLaserDisable(on);
            ext.PilotOnOffFunc = on => _fake.SetPilot(on);
            _laser = (TruPulse)ext;
        }

        public void Dispose()
        {
            _laser.DisConnect();
            _fake.Dispose();
        }

        private int Open(int port) =>
            _laser.Open(new LaserConfig { Type = eLaserType.TruPulse, SocketConfig = { Address = { IpAddress = "127.0.0.1", PortNumber = port }, ConnectTimeout = 500 } });

        private static bool Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 2000) Thread.Sleep(20);
            return condition();
        }

        [Fact]
        public void OpenStartsTheStatusLoopWhichReadsLinesAndAlarms()
        {
            Assert.Equal(0, Open(_fake.Port));
            Assert.True(_laser.GetConnected());
            // Right after Open nothing is ready, piloted or in error until the fake's lines or
            // alarms change.
            Assert.False(_laser.GetLaserReady() || _laser.GetPilotLaserStatus() || _laser.GetLaserError());

            _fake.SetLaserEnable(true);
            _fake.SetPilot(true);
            Assert.True(Until(() => _laser.GetLaserReady() && _laser.GetPilotLaserStatus()));
            _fake.RaiseAlarm(99);
            Assert.True(Until(_laser.GetLaserError));
            Assert.Contains("99: Emergency stop alarm", _laser.AlarmReasons);
        }

        [Fact]
        public void ALostHardwareInterfaceReplyKeepsTheLastStatus()
        {
            Open(_fake.Port);
            _fake.SetLaserEnable(true);
            Assert.True(Until(_laser.GetLaserReady));

            // With the fake leaving that query unanswered, no alarm appears and ready never drops
            // for the full two seconds, so the last status is kept.
            _fake.Unanswered = 0x54;
            Assert.False(Until(() => _laser.Alarm || _laser.SystemAlarm || !_laser.GetLaserReady()));
        }

        [Fact]
        public void DisConnectWhileTheLaserIsSilentEndsTheStatusLoop()
        {
            Open(_fake.Port);
            _fake.Unanswered = 0x50;
            Thread.Sleep(600);
            _laser.GetPulseRate();      // waits for the status loop's unanswered query to time out
            Thread.Sleep(450);          // the loop is in its next query, so DisConnect's wait times out
            _laser.DisConnect();
            Thread.Sleep(1000);         // the interrupted loop ends (without killing the test process)
            Assert.False(_laser.GetConnected());
        }

        [Fact]
        public void LaserOnAndOffGoThroughTheLines()
        {
            Open(_fake.Port);
            // The disable line is raised first, and LaserOn must drop it while raising enable.
            _fake.SetLaserDisable(true);

            Assert.Equal(0, _laser.LaserOn());
            Assert.True(_fake.LaserEnableLine && !_fake.LaserDisableLine);
            Assert.True(Until(() => _laser.GetEmissionStatus() && _laser.GetWariningStatus()));

            Assert.Equal(0, _laser.LaserOff());
            // LaserOff clears the enable line, and emission and warning fall back within two
            // seconds.
            Assert.False(_fake.LaserEnableLine);
            Assert.True(Until(() => !_laser.GetEmissionStatus() && !_laser.GetWariningStatus()));
        }

        [Fact]
        public void PulseRateIsSetAndReadBack()
        {
            Open(_fake.Port);
            Assert.True(_laser.SetPulseRate(123456));
            Assert.Equal(123456u, _laser.GetPulseRate());
        }

        [Fact]
        public void DiagnosticsReadTemperaturesSerialNumberAndOperatingHours()
        {
            Open(_fake.Port);
            Assert.Equal(25.3, _laser.GetLaserTemperatures()["Module1"]);
            Assert.Equal(31.2, _laser.GetLaserTemperatures()["Controller"]);
            Assert.Equal("SN123", _laser.GetSerialNumber());
            // The hours are changed on the fake after Open, and the next GetOperatingHours call
            // returns the new 70000.
            _fake.OperatingHours = 70000;
            Assert.Equal(70000d, _laser.GetOperatingHours());
        }

        [Fact]
        public void RefusedRepliesAndAMissingLaserFailTheCall()
        {
            var unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            // The listener is started and stopped to get a loopback port with nothing listening,
            // so Open returns non-zero; the same driver then opens on the fake.
            Assert.NotEqual(0, Open(port));

            Open(_fake.Port);
            // Waveform 99 and set point (5, 100) are refused with false and the waveform stays 0;
            // waveform 7 is accepted and reads back.
            Assert.False(_laser.SetPulseWaveform(99));
            Assert.False(_laser.SetAnalogueSetPoint(5, 100));
            Assert.Equal(0, _laser.GetPulseWaveform().selectedWaveform);
            Assert.True(_laser.SetPulseWaveform(7));
            Assert.Equal((ushort)7, _laser.GetPulseWaveform().selectedWaveform);
        }
    }
}
