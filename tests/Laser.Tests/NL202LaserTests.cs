/*
 * Runs the NL202Laser device as the host does. Register takes the NL202 default config from
 * LaserConfig.GetDeviceConfig, points its serial connection at a port, and adds the device with
 * that config to a DeviceManager, either a new environment's or the one passed in, so Activate
 * opens with it. Answered plays the laser on a Pty: one task reads the query off the master side
 * and writes a scripted reply, while the read under test runs on another task. The tests cover
 * run, stop and parameter checks against NL202Fake, failed activation, truncated and rejected
 * replies, and decimal points under a comma culture.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Aurora;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using Devices;
using TalnoTec.Welbelix;
using Xunit;

namespace Laser.Tests
{
    /// <summary>The NL202 device activated by the host from its LaserConfig, against the fake NL202.</summary>
    public class NL202LaserTests
    {
        /// <summary>The device and its config registered in a new host environment (or the given one), on the given port.</summary>
        internal static NL202Laser Register(string port, out LaserConfig config, string deviceId = "NL202", DeviceManager manager = null)
        {
            // The config comes back through the out parameter so a test can change its port name
            // or number in place before a later Activate, as the bad-port test does.
            config = LaserConfig.GetDeviceConfig(eLaserDeviceType.NL202);
            ((SerialConnConfig)config.ConnConfig).PortName = port;
            ((SerialConnConfig)config.ConnConfig).ReadTimeout = 300;
            var laser = new NL202Laser(deviceId, eLaserDeviceType.NL202, false);
            (manager ?? (DeviceManager)new AuroraEnvironment().DeviceManager).Add(laser, config);
            return laser;
        }

        /// <summary>Runs the read on its own thread while the far end of the pty answers its query with the reply;
        /// false when the read fails or does not end.</summary>
        internal static bool Answered(Pty pty, string reply, Func<bool> read)
        {
            // The device side reads once into a 64-byte buffer and then writes the reply; it does
            // not check what the query said, so any query gets the scripted answer.
            var device = Task.Run(() =>
            {
                pty.Master.Read(new byte[64], 0, 64);
                pty.Master.Write(Encoding.ASCII.GetBytes(reply));
            });
            // The read runs on its own task so that a read that never returns is cut off by the
            // five-second wait instead of blocking the test.
            var call = Task.Run(read);
            // Result is read only when Wait returned true, so a timed-out read gives false without
            // blocking, and a read that returns false also gives false.
            bool done = call.Wait(5000) && call.Result;
            // The device task gets up to one more second to finish; its outcome does not change
            // the result.
            device.Wait(1000);
            return done;
        }

        [Fact]
        public void RunsSetsReadsAndChecksParameters()
        {
            using (var fake = new NL202Fake())
            {
                var laser = Register(fake.PortPath, out _);
                Assert.Equal(0, laser.Activate());
                Assert.True(laser.RunLaser());
                Assert.True(laser.GetLaserParam((int)eLaserParamIndex.STATE));
                Assert.Equal((int)LaserDeviceNL202.State.LASER_RUNNING, laser.GetState());
                Assert.True(laser.SetPumpLevel(65));
                Assert.True(laser.GetLaserParam((int)eLaserParamIndex.PUMP_LEVEL));
                Assert.Equal(65, laser.GetPumpLevel());

                Assert.True(laser.StopLaser());
                laser.GetLaserParam((int)eLaserParamIndex.STATE);
                // CheckLaserParmeter is called after StopLaser, yet the state read after it is
                // running again, and the fake ends with the sync, burst, wavelength, rate and
                // attenuation settings asserted below.
                laser.CheckLaserParmeter(1, 1, 4, 1, 500, 0.5);
                laser.GetLaserParam((int)eLaserParamIndex.STATE);
                Assert.Equal((int)LaserDeviceNL202.State.LASER_RUNNING, laser.GetState());
                Assert.Equal(("External", "ON", 5, "532", 500, 0.5), (fake.SyncMode, fake.BurstMode, fake.BurstLength, fake.Wavelength, fake.RepetitionRate, fake.AttenTrans));
                laser.Deactivate();
            }
        }

        [Fact]
        public void BadPortFailsActivationAndALongReplyIsCut()
        {
            // Register on /dev/null with PortNum 17 makes Activate return -17000 and leaves the
            // device unactivated; the same config object is then repointed at a Pty with PortNum
            // 1, and the next Activate succeeds.
            var laser = Register("/dev/null", out var config);
            ((SerialConnConfig)config.ConnConfig).PortNum = 17;
            Assert.Equal(-17000, laser.Activate());
            Assert.False(laser.IsActivated);

            using (var pty = new Pty())
            {
                ((SerialConnConfig)config.ConnConfig).PortNum = 1;
                ((SerialConnConfig)config.ConnConfig).PortName = pty.SlavePath;
                Assert.Equal(0, laser.Activate());
                // The reply carries 36 characters after the equals sign and space, but the last
                // error message holds only the first 28 of them.
                Assert.True(Answered(pty, "= " + new string('x', 36) + "\r\n", () => laser.GetLaserParam((int)eLaserParamIndex.FAULT_MSG)));
                int code = 0;
                string message = null;
                laser.GetLastError(ref code, ref message);
                Assert.Equal(new string('x', 28), message);
                laser.Deactivate();
            }
        }

        [Fact]
        public void AShortOrBadReplyFailsItsReadAndFreesThePortAndAnUnmappedValueFails()
        {
            using (var pty = new Pty())
            {
                var laser = Register(pty.SlavePath, out _);
                Assert.Equal(0, laser.Activate());
                // A bare ST reply and a non-numeric value for the fault code both fail their
                // reads. A 50.5 reply for the pump level then succeeds on the same port, so failed
                // reads leave the port usable and the pump level keeps its fraction.
                Assert.False(Answered(pty, "ST\r\n", () => laser.GetLaserParam((int)eLaserParamIndex.STATE)));
                Assert.False(Answered(pty, "= x\r\n", () => laser.GetLaserParam((int)eLaserParamIndex.FAULT_CODE)));
                Assert.True(Answered(pty, "= 50.5\r\n", () => laser.GetLaserParam((int)eLaserParamIndex.PUMP_LEVEL)));
                Assert.Equal(50.5, laser.GetPumpLevel());
                // Setting energy level 3 is refused with false.
                Assert.False(laser.SetEnergyLevel(3));
                laser.Deactivate();
            }
        }

        [Fact]
        public void ACommaDecimalCultureSendsAndReadsDecimalPoints() => LaserNL202Tests.InCommaCulture(() =>
        {
            using (var fake = new NL202Fake())
            {
                var laser = Register(fake.PortPath, out _);
                Assert.Equal(0, laser.Activate());
                // Under de-DE the attenuator set to 0.25 reaches the fake as 0.25 and reads back
                // as 0.25 through ATT_TRANS, and TTEC1 parses as 30.5.
                Assert.True(laser.SetAttenuator(0.25));
                laser.GetLaserParam((int)eLaserParamIndex.ATT_TRANS);
                laser.GetLaserParam((int)eLaserParamIndex.TTEC1);
                Assert.Equal((0.25, 0.25, 30.5), (fake.AttenTrans, laser.GetAttTrans(), laser.GetTemperature(0)));
                laser.Deactivate();
            }
        });
    }
}
