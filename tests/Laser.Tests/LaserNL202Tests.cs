/*
 * Drives the LaserNL202 driver directly through Open with a LaserConfig, against an NL202Fake or a
 * raw Pty. Config fills in the serial port and a read timeout of 300. InCommaCulture, also used by
 * NL202LaserTests, swaps CurrentCulture to de-DE for one test and restores it in finally, even
 * when an assert throws. The tests cover the run and stop cycle with a parameter write and
 * readback, failing opens, a faulted laser, a short reply on the pty, and decimal points under a
 * comma culture.
 */
using System;
using System.Globalization;
using Devices;
using TalnoTec;
using Xunit;

namespace Laser.Tests
{
    /// <summary>The NL202 driver as Laser.DoActivate creates and opens it, against the fake NL202.</summary>
    public class LaserNL202Tests
    {
        /// <summary>A serial laser's config as the host passes it, on the given port.</summary>
        internal static LaserConfig Config(string port, eLaserType type = eLaserType.NL202)
        {
            var config = new LaserConfig { Type = type };
            config.SerialConfig.PortName = port;
            config.SerialConfig.ReadTimeout = 300;
            return config;
        }

        /// <summary>Runs the test under a culture that writes a decimal comma.</summary>
        internal static void InCommaCulture(Action test)
        {
            var culture = CultureInfo.CurrentCulture;
            // CurrentCulture is per thread, and de-DE formats 0.25 as 0,25, so any
            // culture-dependent formatting or parsing in the driver would show up as a wrong value
            // in the test.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { test(); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void OpensRunsReadsStatusAndSetsAParameter()
        {
            using (var fake = new NL202Fake())
            {
                var laser = new LaserNL202("NL202", false);
                Assert.Equal(0, laser.Open(Config(fake.PortPath)));
                Assert.True(laser.GetInitCommunication());
                Assert.False(laser.GetEmissionStatus());

                // LaserOn must both report emission and move the fake into its Running state.
                laser.LaserOn();
                Assert.True(laser.GetEmissionStatus());
                Assert.Equal("Running", fake.State);
                Assert.True(laser.GetLaserReady());
                Assert.False(laser.GetLaserError());

                // SetData returns 0 on success, and the pump level written as 70 comes back from
                // GetData as the string 70.
                Assert.Equal(0, laser.SetData((int)LaserNL202.SendParam.NL202_Set_PumpLevel, 70));
                Assert.Equal("70", laser.GetData((int)LaserNL202.ReadParam.NL202_Get_PumpLevel));

                laser.LaserOff();
                Assert.False(laser.GetEmissionStatus());
                laser.DisConnect();
                Assert.False(laser.GetConnected());
            }
        }

        [Fact]
        public void BadPortFailsOpenAndAFaultReadsAsError()
        {
            using (var fake = new NL202Fake())
            {
                var laser = new LaserNL202("NL202", false);
                // A port path that does not exist fails Open with a non-zero code.
                var config = Config("/dev/no-such-port");
                Assert.NotEqual(0, laser.Open(config));
                config.SerialConfig.PortName = fake.PortPath;
                // With the fake's real path but PortNum 17, Open still fails and leaves the driver
                // disconnected; PortNum 1 on the same config then opens.
                config.SerialConfig.PortNum = 17;
                Assert.NotEqual(0, laser.Open(config));
                Assert.False(laser.GetConnected());

                config.SerialConfig.PortNum = 1;
                Assert.Equal(0, laser.Open(config));
                // Faulting the fake after Open raises the error flag, drops ready, and makes the
                // fault message readable through NL202_Get_FaultMsg.
                fake.Fault(42, "Interlock open");
                Assert.True(laser.GetLaserError());
                Assert.False(laser.GetLaserReady());
                Assert.Equal("Interlock open", laser.GetData((int)LaserNL202.ReadParam.NL202_Get_FaultMsg));
                // While the fault stands, LaserOn does not start emission, setting MaxCnt returns
                // non-zero, and reading MaxCnt gives an empty string.
                laser.LaserOn();
                Assert.False(laser.GetEmissionStatus());
                Assert.NotEqual(0, laser.SetData((int)LaserNL202.SendParam.NL202_Set_MaxCnt, 1));
                Assert.Equal("", laser.GetData((int)LaserNL202.ReadParam.NL202_Get_MaxCnt));
                laser.DisConnect();
            }
        }

        [Fact]
        public void AShortReplyFailsItsReadAndFreesThePort()
        {
            // The Pty has no laser behind it, so the test plays the laser itself through
            // NL202LaserTests.Answered.
            using (var pty = new Pty())
            {
                var laser = new LaserNL202("NL202", false);
                Assert.Equal(0, laser.Open(Config(pty.SlavePath)));
                // A bare ST reply fails the read; the full reply ST: Running; then succeeds on the
                // same port, showing the failed read left the port usable, and it maps Running to
                // state 1.
                Assert.False(NL202LaserTests.Answered(pty, "ST\r\n", () => laser.GetLaserParam(LaserNL202.ReadParam.NL202_Get_State)));
                Assert.True(NL202LaserTests.Answered(pty, "ST: Running;\r\n", () => laser.GetLaserParam(LaserNL202.ReadParam.NL202_Get_State)));
                Assert.Equal(1, laser.GetState());
                laser.DisConnect();
            }
        }

        [Fact]
        public void ACommaDecimalCultureSendsAndReadsDecimalPoints() => InCommaCulture(() =>
        {
            using (var fake = new NL202Fake())
            {
                var laser = new LaserNL202("NL202", false);
                Assert.Equal(0, laser.Open(Config(fake.PortPath)));
                // Under de-DE the attenuator value 0.25 must reach the fake as 0.25 and the TTec1
                // reading must parse as 30.5, in both directions independent of the comma culture.
                Assert.True(laser.SetAttenuator(0.25));
                laser.GetLaserParam(LaserNL202.ReadParam.NL202_Get_TTec1);
                Assert.Equal((0.25, 30.5), (fake.AttenTrans, laser.GetTemperature(0)));
                laser.DisConnect();
            }
        });
    }
}
