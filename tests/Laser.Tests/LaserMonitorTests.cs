/*
 * Checks the status sequence built by LaserMonitor.Builder for a device id. The sequence is
 * started against a device registered on an NL202Fake port, and the tests poll the device's cached
 * readings until they match the fake. The first test faults the fake before anything runs. It then
 * checks state, fault code and message, pump level, delay, both temperatures and repetition rate,
 * and that Stop ends the sequence within two seconds. The second test registers two devices on one
 * DeviceManager and runs one sequence per device id, so each sequence must refresh its own device.
 */
using System.Diagnostics;
using System.Threading;
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Devices;
using TalnoTec.Welbelix;
using Xunit;

namespace Laser.Tests
{
    /// <summary>The NL202 status sequence as the host builds and runs it, against the fake NL202.</summary>
    public class LaserMonitorTests
    {
        [Fact]
        public void RefreshesTheCacheFromTheLaserAndEndsWhenStopped()
        {
            using (var fake = new NL202Fake())
            {
                var laser = NL202LaserTests.Register(fake.PortPath, out _);
                // The fault is set before the sequence starts, so the refreshed cache already
                // holds state 2, code 7 and message Overheat when the asserts below read it.
                fake.Fault(7, "Overheat");

                ISequence sequence = LaserMonitor.Builder("NL202").Build(AuroraEnvironment.Current.DeviceManager);
                sequence.Start();
                Assert.Equal(0, laser.Activate());
                // Waits up to six seconds for the cached repetition rate to equal the fake's; the
                // loop itself never fails, so a sequence that never refreshes shows up in the
                // asserts that follow.
                var watch = Stopwatch.StartNew();
                while (laser.GetRepetitionRate() != fake.RepetitionRate && watch.ElapsedMilliseconds < 6000) Thread.Sleep(50);

                int code = 0;
                string message = null;
                laser.GetLastError(ref code, ref message);
                Assert.Equal((2, 7, "Overheat"), (laser.GetState(), code, message));
                Assert.Equal((50, 100, 30.5, 150.0, 1000), (laser.GetPumpLevel(), laser.GetQSWadjDelay(), laser.GetTemperature(0), laser.GetTemperature(1), laser.GetRepetitionRate()));

                // Restarting the watch times Stop alone, which must leave the sequence not running
                // in under two seconds.
                watch.Restart();
                sequence.Stop();
                Assert.False(sequence.IsRunning);
                Assert.True(watch.ElapsedMilliseconds < 2000);
                laser.Deactivate();
            }
        }

        [Fact]
        public void TwoSequencesEachRefreshTheirOwnLaser()
        {
            using (var fake = new NL202Fake())
            using (var otherFake = new NL202Fake())
            {
                var laser = NL202LaserTests.Register(fake.PortPath, out _);
                var manager = (DeviceManager)AuroraEnvironment.Current.DeviceManager;
                // The second device gets its own id and joins the same manager, so both sequences
                // are built from one manager and each is told its device by id.
                var other = NL202LaserTests.Register(otherFake.PortPath, out _, "NL202-2", manager);
                ISequence sequence = LaserMonitor.Builder("NL202").Build(manager);
                ISequence otherSequence = LaserMonitor.Builder("NL202-2").Build(manager);
                sequence.Start();
                otherSequence.Start();
                Assert.Equal(0, laser.Activate());
                Assert.Equal(0, other.Activate());
                // Waits up to ten seconds until both caches read 1000, the rate a fresh fake also
                // gives in the first test; the assert after the loop fails if either device stayed
                // behind.
                var watch = Stopwatch.StartNew();
                while ((laser.GetRepetitionRate() != 1000 || other.GetRepetitionRate() != 1000) && watch.ElapsedMilliseconds < 10000) Thread.Sleep(50);
                Assert.Equal((1000, 1000), (laser.GetRepetitionRate(), other.GetRepetitionRate()));

                sequence.Stop();
                otherSequence.Stop();
                laser.Deactivate();
                other.Deactivate();
            }
        }
    }
}
