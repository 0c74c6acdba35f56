/*
 * Runs LaserSatsumaDisplay against a Satsuma Modbus TCP fake. After Activate, a background scan
 * fills the DiscreteInputs and InputRegisteres arrays, so the tests wait on the arrays with
 * WaitFor instead of reading them at once. Config keeps scans fast with ScanIntervalMS 10 and
 * RetryCount 2. One test checks that queued writes reach the fake's holding registers and come
 * back through the scan. The other checks that the comm error appears only once the retries run
 * out and clears on the next successful activation.
 */
using System;
using System.Threading;
using Aurora.Api.Devices;
using Devices;
using TalnoTec.Amplitude;
using Xunit;

namespace Laser.Tests
{
    public class SatsumaTests
    {
        private static LaserSatsumaConfig Config(int port)
        {
            var config = new LaserSatsumaConfig { RetryCount = 2, ScanIntervalMS = 10 };
            ((ModbusTcpIpConnConfig)config.ConnConfig).Address.PortNumber = port;
            return config;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Tries at most 200 times, 10 ms apart, then checks once more, so a condition that
            // turns true on the last pass still passes.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(10);
            Assert.True(condition());
        }

        [Fact]
        public void ScanFillsTheCachesAndQueuedWritesReadBack()
        {
            using (var fake = new Satsuma(0))
            {
                var laser = new LaserSatsumaDisplay(false) { DeviceId = "Satsuma" };
                Assert.Equal(0, laser.Activate(Config(fake.Port)));

                // The input registers come last in a scan, so once they are in, the rest of the first scan is too.
                WaitFor(() => laser.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_PREAMP1_LD_TEMP] == 2500);
                Assert.True(laser.DiscreteInputs[(int)LaserSatsumaDisplay.e_DISCRETE_INPUT.e_KEY]);
                Assert.Equal(1000, laser.GetPulsePickerFrequency());

                laser.SetPulsePickerFrequency(2000);
                laser.SetGate(eLaserGate.INTERNAL);
                WaitFor(() => laser.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_PULSE_PICKER_FREQUENCY] == 2000);
                Assert.Equal(2000, laser.GetPulsePickerFrequency());
                Assert.Equal(2000, fake.HoldingRegisters[3]);
                Assert.True(laser.GetGate());
                // The fake holds 2000 in holding register 3, and the display's write slot 3 reads
                // -1.
                Assert.Equal(-1, laser.HoldingRegisteres_For_Write[3]);
                Assert.False(laser.IsCommError);
                laser.Deactivate();
            }
        }

        [Fact]
        public void CommErrorOnlyAfterTheRetriesRunOutAndUntilTheNextActivation()
        {
            var fake = new Satsuma(0);
            int port = fake.Port;
            var config = Config(port);
            var laser = new LaserSatsumaDisplay(false) { DeviceId = "Satsuma" };
            Assert.Equal(0, laser.Activate(config));
            WaitFor(() => laser.DiscreteInputs[0]);

            fake.Dispose();
            WaitFor(() => laser.IsCommError);
            // With 2 retries configured the display's count stops at 2 + 1 = 3 before IsCommError
            // is raised.
            Assert.Equal(config.RetryCount + 1, laser.RetryCount);
            laser.Deactivate();

            var unreachable = new LaserSatsumaDisplay(false) { DeviceId = "Satsuma2" };
            // With nothing listening on the port, Activate returns a negative code, sets
            // IsCommError at once and leaves the device unactivated.
            Assert.True(unreachable.Activate(config) < 0);
            Assert.True(unreachable.IsCommError);
            Assert.False(unreachable.IsActivated);

            // Once the laser answers, the next activation scans again.
            using (new Satsuma(port))
            {
                // A new fake on the same port lets the same object activate again, and IsCommError
                // goes back to false.
                Assert.Equal(0, unreachable.Activate(config));
                WaitFor(() => unreachable.DiscreteInputs[0]);
                Assert.False(unreachable.IsCommError);
                unreachable.Deactivate();
            }
        }
    }
}
