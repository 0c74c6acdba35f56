/*
 * Activates the HyperRapid device from its Config against a serial HyperRapidFake. Tests switching
 * the laser, reading monitor values, setting shutter, AOM percentage and transmission, and
 * stopping. Values keep a decimal point under a comma culture. A fault raises an alarm that
 * ClearSystemFault resets, and an unanswered query reads as −100.
 */
using System.Globalization;
using Aurora.Api.Devices;
using Devices;
using TalnoTec.Coherent;
using Xunit;

namespace Laser.Tests
{
    /// <summary>The HyperRapid device, activated from its Config as the host does, against the fake.</summary>
    public class HyperRapidLaserTests
    {
        private static HyperRapidLaser.Config Config(HyperRapidFake fake)
        {
            var config = new HyperRapidLaser.Config();
            ((SerialConnConfig)config.ConnConfig).PortName = fake.PortPath;
            return config;
        }

        [Fact]
        public void ActivateStartShutterPowerAndStop()
        {
            using (var fake = new HyperRapidFake())
            {
                var laser = new HyperRapidLaser("HYPERRAPID1", 1, false);
                // Activate returns 0 once the port opens and the device answers.
                Assert.Equal(0, laser.Activate(Config(fake)));

                Assert.True(laser.SetLaserOn(true));
                Assert.Equal((int)HyperRapidLaser._tagLaserState.LASER_STATE_ON, laser.GetLaserState());
                // Monitoring refreshes the on, key switch and operating-hours values that the
                // getters below return.
                Assert.True(laser.UpdateMonitoringValue());
                Assert.True(laser.IsLaserOn() && laser.IsKeySwitchOn());
                Assert.Equal(1234.5, laser.GetHeadOperatingHours());
                // The hours for diode 2, as served by the fake.
                Assert.Equal(102, laser.GetDiodeOperatingHours(2));

                Assert.True(laser.SetInternalShutterOpen(true));
                Assert.True(laser.IsInternalShutterOpened());
                Assert.True(laser.SetOutputAomPercentage(42.5));
                Assert.Equal(42.5, laser.GetOutputAomPercentage());
                Assert.True(laser.SetTransmission(80));
                Assert.Equal(80, laser.GetTransmission());

                Assert.True(laser.SetLaserOn(false));
                // Switching off returns the device to READY rather than to an off state.
                Assert.Equal((int)HyperRapidLaser._tagLaserState.LASER_STATE_READY, laser.GetLaserState());
                Assert.Equal(0, laser.Deactivate());
                // With no fault present, ClearSystemFault gives null.
                Assert.Null(laser.ClearSystemFault());
            }
        }

        [Fact]
        public void ValuesKeepTheirPointOnACommaDecimalMachine()
        {
            var culture = CultureInfo.CurrentCulture;
            // German formats decimals with a comma, so culture-dependent formatting would send
            // "42,5". The fake must still receive and return 42.5.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var fake = new HyperRapidFake())
                {
                    var laser = new HyperRapidLaser("HYPERRAPID1", 1, false);
                    laser.Activate(Config(fake));
                    Assert.True(laser.SetOutputAomPercentage(42.5));
                    Assert.Equal(42.5, fake.Values["RL"]);
                    Assert.Equal(42.5, laser.GetOutputAomPercentage());
                    laser.UpdateMonitoringValue();
                    Assert.Equal(1234.5, laser.GetHeadOperatingHours());
                    laser.Deactivate();
                }
            }
            finally
            {
                // Restores the culture, which would otherwise leak into other tests on this
                // thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AFaultIsClearedAndUnansweredQueriesReadAsMinus100()
        {
            using (var fake = new HyperRapidFake())
            {
                var laser = new HyperRapidLaser("HYPERRAPID1", 1, false);
                laser.Activate(Config(fake));
                // A STATE of 2 with the key switch at 0 makes CheckAlarm report the power-off
                // alarm and nothing else.
                fake.Values["STATE"] = 2;
                fake.Values["K"] = 0;
                laser.CheckAlarm();
                Assert.Equal(new[] { HyperRapidLaser._SEQ_M1_LASER_POWER_OFF_ALARM }, laser.GetAlarms());
                laser.UpdateMonitoringValue();
                Assert.False(laser.IsKeySwitchOn());

                // With a fault present, clearing gives a non-null result and the state returns to
                // READY.
                Assert.NotNull(laser.ClearSystemFault());
                Assert.Equal((int)HyperRapidLaser._tagLaserState.LASER_STATE_READY, laser.GetLaserState());
                // The fake does not answer the water-flow query, so the driver returns −100.
                Assert.Equal(-100, laser.GetWaterFlow());
                laser.Deactivate();
            }
        }
    }
}
