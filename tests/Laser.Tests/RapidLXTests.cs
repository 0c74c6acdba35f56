/*
 * Reaches the RapidLX fake over TCP in two ways. ActivatedDevice adds a LaserRapidLX device with a
 * LaserRapidLXConfig aimed at the fake's port to a new environment's DeviceManager, activates it
 * and hands back the activation code. OpenedDriver opens a LaserRapid driver on a LaserConfig
 * socket port and asserts that the open succeeded. Each fake is created with 0, and the tests
 * connect to whatever Port it reports. The tests cover setting and reading back state, faults and
 * alarm reset, decimal points under de-DE, and calls after the connection is refused or the fake
 * is disposed.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Aurora;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using Devices;
using TalnoTec;
using TalnoTec.Coherent;
using Xunit;

namespace Laser.Tests
{
    public class RapidLXTests
    {
        private static LaserRapidLX ActivatedDevice(int port, out int ret)
        {
            var manager = (DeviceManager)new AuroraEnvironment().DeviceManager;
            var config = new LaserRapidLXConfig();
            ((SocketConnConfig)config.ConnConfig).Address.PortNumber = port;
            var device = new LaserRapidLX("RapidLX", false);
            manager.Add(device, config);
            ret = device.Activate();
            return device;
        }

        private static ILaser OpenedDriver(int port)
        {
            var config = new LaserConfig { Type = eLaserType.LaserRapidLX };
            config.SocketConfig.Address.PortNumber = port;
            ILaser laser = new LaserRapid("Laser", false, SocketProtocol.NonStop);
            Assert.Equal(0, laser.Open(config));
            return laser;
        }

        [Fact]
        public void DeviceFromItsConfigSwitchesSetsAndReadsTheStateBack()
        {
            using (var fake = new RapidLX(0))
            {
                var laser = ActivatedDevice(fake.Port, out int ret);
                Assert.Equal(0, ret);
                Assert.Equal(0, laser.SetEmission(true));
                Assert.Equal(0, laser.SetPower(12.5));
                Assert.Equal(0, laser.SetRepRate(200));
                Assert.Equal(0, laser.SetBurst(3));
                Assert.Equal(0, laser.SetTrigger(2));
                // UpdateStatus refreshes the properties read below. After it, the values set above
                // read back, and Flow and Temp show the fake's 2.5 and 0.0.
                laser.UpdateStatus();
                Assert.True(laser.State);
                Assert.Equal((12.5, 200, 3, 2, 2.5, 0.0), (laser.Power, laser.RepRate, laser.Burst, laser.Trigger, laser.Flow, laser.Temp));

                Assert.Equal(0, laser.SetEmission(false));
                // Trip(7) shows as Fault 7 only after an UpdateStatus; SetAlarmReset brings it to
                // 0 on the next update, and emission stays off from the earlier
                // SetEmission(false).
                fake.Trip(7);
                laser.UpdateStatus();
                Assert.Equal("7", laser.Fault);
                Assert.Equal(0, laser.SetAlarmReset());
                laser.UpdateStatus();
                Assert.Equal("0", laser.Fault);
                Assert.False(laser.State);
                laser.Deactivate();
                Assert.False(laser.IsConnected());
            }
        }

        [Fact]
        public void PowerAndReadingsKeepTheirPointOnACommaDecimalMachine()
        {
            var culture = CultureInfo.CurrentCulture;
            // Switches this thread to de-DE and restores the saved culture in finally, so a
            // failing assert does not leave the comma culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var fake = new RapidLX(0))
                {
                    var laser = ActivatedDevice(fake.Port, out int ret);
                    Assert.Equal(0, laser.SetPower(12.5));
                    // The fake must hold 12.5 and the readings must parse back as 12.5 and 2.5
                    // under de-DE; the same check then runs for the LaserRapid driver on the same
                    // fake.
                    Assert.Equal(12.5, fake.Power);
                    laser.UpdateStatus();
                    Assert.Equal((12.5, 2.5), (laser.Power, laser.Flow));
                    laser.Deactivate();

                    var driver = (LaserRapid)OpenedDriver(fake.Port);
                    Assert.Equal(0, driver.SetPower(7.5));
                    Assert.Equal(7.5, fake.Power);
                    driver.UpdateStatus();
                    Assert.Equal((7.5, 2.5), (driver.Power, driver.Flow));
                    driver.DisConnect();
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DeviceRefusesCommandsWhenNotActivatedOrAfterTheLinkDrops()
        {
            // Starting a listener on port 0 and stopping it at once yields a loopback port with
            // nothing listening. Activation there fails, and SetEmission then returns
            // NetErrorSendCommand.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int closedPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var refused = ActivatedDevice(closedPort, out int ret);
            Assert.NotEqual(0, ret);
            Assert.Equal((int)ErrorConst.NetErrorSendCommand, refused.SetEmission(true));

            var fake = new RapidLX(0);
            var laser = ActivatedDevice(fake.Port, out ret);
            Assert.Equal(0, ret);
            // Disposing the fake drops the link. One UpdateStatus is then enough for IsConnected
            // to turn false, and later commands return NetErrorSendCommand.
            fake.Dispose();
            laser.UpdateStatus();
            Assert.False(laser.IsConnected());
            Assert.Equal((int)ErrorConst.NetErrorSendCommand, laser.SetEmission(true));
        }

        [Fact]
        public void FacadeDriverSwitchesEmissionAndReadsStatusFromTheLaser()
        {
            using (var fake = new RapidLX(0))
            {
                ILaser laser = OpenedDriver(fake.Port);
                Assert.Equal(0, laser.LaserOn());
                Assert.Equal(1, fake.State);
                Assert.True(laser.GetEmissionStatus());
                Assert.True(laser.GetLaserReady());
                Assert.Equal(0, ((LaserRapid)laser).SetPower(12.5));
                // The expected text is 12.5 formatted in the thread's current culture.
                Assert.Equal(12.5.ToString(), laser.GetPowerCenter());
                Assert.Equal(0, laser.LaserOff());
                Assert.False(laser.GetEmissionStatus());
                laser.DisConnect();
                Assert.False(laser.GetConnected());
            }
        }

        [Fact]
        public void FacadeDriverReportsFaultAndWarningAndFailsOnceTheLinkDrops()
        {
            var fake = new RapidLX(0);
            ILaser laser = OpenedDriver(fake.Port);
            Assert.False(laser.GetLaserError());
            Assert.False(laser.GetWariningStatus());
            // The warning and the fault read back without any UpdateStatus call on this driver,
            // and ready stays false until SetAlarmReset clears the alarm.
            fake.Warn(3);
            fake.Trip(7);
            Assert.True(laser.GetLaserError());
            Assert.True(laser.GetWariningStatus());
            Assert.False(laser.GetLaserReady());
            Assert.Equal(0, ((LaserRapid)laser).SetAlarmReset());
            Assert.True(laser.GetLaserReady());

            fake.Dispose();
            laser.GetEmissionStatus();
            // With the fake disposed, LaserOn returns -17000 instead of 0.
            Assert.Equal(-17000, laser.LaserOn());
            laser.DisConnect();
        }
    }
}
