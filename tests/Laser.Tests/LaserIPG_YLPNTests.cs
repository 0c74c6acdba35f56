/*
 * Opens the IPG YLP-N driver on the serial port of a YlpnFake as Laser.DoActivate does. The tests
 * switch emission and guide laser, set and read power, and read the device status bits as alarm,
 * warning and ready. A bad port fails open and refuses the commands that follow, and numbers
 * travel with a decimal point under any culture.
 */
using System.Globalization;
using Devices;
using TalnoTec;
using Xunit;

namespace Laser.Tests
{
    /// <summary>The IPG YLP-N driver as Laser.DoActivate creates and opens it, against the fake YLP-N.</summary>
    public class LaserIPG_YLPNTests
    {
        /// <summary>
        /// Shares the config builder of the NL202 tests, with only the laser type changed.
        /// </summary>
        private static LaserConfig Config(string port) => LaserNL202Tests.Config(port, eLaserType.IPG_YLPN);

        [Fact]
        public void OpensSwitchesReadsStatusAndSetsPower()
        {
            using (var fake = new YlpnFake())
            {
                var laser = new LaserIPG_YLPN("YLPN", false);
                // Open returns 0 and marks communication as initialised.
                Assert.Equal(0, laser.Open(Config(fake.PortPath)));
                Assert.True(laser.GetInitCommunication());

                Assert.Equal(0, laser.LaserOn());
                Assert.Equal(0, laser.PilotLaserOn());
                Assert.True(laser.GetLaserReady());
                Assert.True(fake.EmissionEnabled);
                Assert.True(fake.GuideLaser);
                Assert.False(laser.GetLaserError());

                // Power set as OperatingPower reads back as the percent value "40", the same text
                // GetPowerCenter returns.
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
                // Without a port, Open fails, LaserOn returns −17000 and PilotLaserOn returns
                // −2000.
                Assert.NotEqual(0, laser.Open(Config("/dev/no-such-port")));
                Assert.False(laser.GetInitCommunication());
                Assert.Equal(-17000, laser.LaserOn());
                Assert.Equal(-2000, laser.PilotLaserOn());

                Assert.Equal(0, laser.Open(Config(fake.PortPath)));
                // A raised warning bit reads as a warning but not as an error.
                fake.Raise((int)LaserIPG_YLPN.eDeviceStatusBit.WaringExists);
                Assert.True(laser.GetWariningStatus());
                Assert.False(laser.GetLaserError());
                fake.Raise((int)LaserIPG_YLPN.eDeviceStatusBit.LaserModuleTemperatureAlarm);
                Assert.True(laser.GetLaserError());
                // An unanswered status query also reads as an error.
                fake.Silent = true;
                Assert.True(laser.GetLaserError());
                fake.Silent = false;
                // Ready stays false while the temperature alarm bit is still set.
                Assert.False(laser.GetLaserReady());

                // ResetAlarm clears the bits, and ready comes back.
                Assert.Equal(0, laser.ResetAlarm());
                Assert.False(laser.GetLaserError());
                Assert.True(laser.GetLaserReady());
                laser.DisConnect();
            }
        }

        [Fact]
        public void CommaDecimalCultureSendsAndReadsDotDecimals()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var fake = new YlpnFake())
                {
                    var laser = new LaserIPG_YLPN("YLPN", false);
                    Assert.Equal(0, laser.Open(Config(fake.PortPath)));
                    // Under the German comma culture, values must still be sent and parsed with a
                    // dot.
                    Assert.Equal(0, laser.SetPower(40.5));
                    Assert.Equal(0, laser.SetPulseRepetitionRate(62.5));
                    Assert.Equal(40.5, laser.GetPower());
                    Assert.Equal(62.5, laser.GetPulseRepetitionRate());
                    Assert.Equal(24.5, laser.GetTemperature());
                    Assert.True(laser.GetPRRRange(out float min, out float max));
                    // The pulse repetition rate range as reported by the fake.
                    Assert.Equal((20.5f, 80f), (min, max));
                    laser.DisConnect();
                }
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }
    }
}
