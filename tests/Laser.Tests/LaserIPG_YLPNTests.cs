using Devices;
using TalnoTec;
using Xunit;

namespace Laser.Tests
{
    /// <summary>The IPG YLP-N driver as Laser.DoActivate creates and opens it, against the fake YLP-N.</summary>
    public class LaserIPG_YLPNTests
    {
        private static LaserConfig Config(string port) => LaserNL202Tests.Config(port, eLaserType.IPG_YLPN);

        [Fact]
        public void OpensSwitchesReadsStatusAndSetsPower()
        {
            using (var fake = new YlpnFake())
            {
                var laser = new LaserIPG_YLPN("YLPN", false);
                Assert.Equal(0, laser.Open(Config(fake.PortPath)));
                Assert.True(laser.GetInitCommunication());

                laser.LaserOn();
                laser.PilotLaserOn();
                Assert.True(laser.GetLaserReady());
                Assert.True(fake.EmissionEnabled);
                Assert.True(fake.GuideLaser);
                Assert.False(laser.GetLaserError());

                Assert.Equal(0, laser.SetData((int)LaserIPG_YLPN.eSetCommand.OperatingPower, 40));
                Assert.Equal("40", laser.GetData((int)LaserIPG_YLPN.eReadCommand.OperatingPowerPercent));
                Assert.Equal("40", laser.GetPowerCenter());

                laser.LaserOff();
                Assert.False(laser.GetWariningStatus());
                Assert.False(fake.EmissionEnabled);
                laser.DisConnect();
                Assert.False(laser.GetConnected());
            }
        }

        [Fact]
        public void BadPortFailsOpenAndStatusBitsReadAsAlarmAndWarning()
        {
            using (var fake = new YlpnFake())
            {
                var laser = new LaserIPG_YLPN("YLPN", false);
                Assert.NotEqual(0, laser.Open(Config("/dev/no-such-port")));
                Assert.False(laser.GetInitCommunication());

                Assert.Equal(0, laser.Open(Config(fake.PortPath)));
                fake.Raise((int)LaserIPG_YLPN.eDeviceStatusBit.WaringExists);
                Assert.True(laser.GetWariningStatus());
                Assert.False(laser.GetLaserError());
                fake.Raise((int)LaserIPG_YLPN.eDeviceStatusBit.LaserModuleTemperatureAlarm);
                Assert.True(laser.GetLaserError());
                Assert.False(laser.GetLaserReady());

                Assert.Equal(0, laser.ResetAlarm());
                Assert.False(laser.GetLaserError());
                Assert.True(laser.GetLaserReady());
                laser.DisConnect();
            }
        }
    }
}
