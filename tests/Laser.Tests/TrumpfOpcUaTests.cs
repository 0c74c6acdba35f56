/*
 * Tests drive the Trumpf laser drivers (TruDisk and TruFiber) against an in-process OPC UA fake
 * and check their handshakes. Each test starts a fake laser server for a model, slot and power
 * value, points a driver at its URL, and opens it. Laser state changes reach the driver
 * asynchronously, so assertions poll through Until. A try/finally disconnects every opened driver
 * even when an assertion fails. The last test checks TrumpfCore against a NodeStore registered for
 * a fixed URL instead of a fake laser.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Aurora.Api.Devices;
using Devices;
using Opc.Ua;
using TalnoTec;
using TalnoTec.Trumpf;
using Xunit;

namespace Laser.Tests
{
    public class TrumpfOpcUaTests
    {
        /// <summary>
        /// Polls the condition every 20 ms and gives up after 5000 ms. For example, a condition
        /// that turns true after about 100 ms returns true after roughly five sleeps, and one that
        /// never holds returns false.
        /// </summary>
        private static bool Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The timeout is checked only after a false result, so a condition that is already
                // true returns at once without sleeping.
                if (watch.ElapsedMilliseconds > 5000)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        // Laser off, pilot laser on and off, each handshake accepted once the one before has ended.
        private static void SwitchOffAndPilot(ILaser laser)
        {
            Assert.True(Until(() => laser.LaserOff() == 1));
            // Switch-off counts as done only when emission and the start set bit are both clear,
            // so the pilot laser step never begins during the off handshake.
            Assert.True(Until(() => !laser.GetEmissionStatus() && !laser.GetLaserStartSetBitStatus()));
            Assert.True(Until(() => laser.PilotLaserOn() == 1));
            Assert.True(Until(() => laser.GetPilotLaserStatus()));
            Assert.True(Until(() => laser.PilotLaserOff() == 1));
            Assert.True(Until(() => !laser.GetPilotLaserStatus()));
        }

        [Fact]
        public void TrueDiskSwitchesThroughItsHandshakes()
        {
            var config = new LaserConfig { Type = eLaserType.TrueDiskLaser };
            using (var fake = new TrumpfOpcUaLaser(TrumpfOpcUaLaser.Model.TruDisk, "4", 2000))
            {
                // The driver reaches the fake only through strServerAddress, which is set before
                // Open.
                var laser = new LaserTrueDisk("Laser", config.IsSimul, SocketProtocol.NonStop) { strServerAddress = fake.Url };
                Assert.Equal(0, laser.Open(config));
                try
                {
                    Assert.Equal(1, laser.LaserOn());
                    Assert.True(Until(() => laser.nLaserStatus == eLaserStatus.STATUS_LASER_READY));
                    Assert.True(laser.GetLaserReady() && laser.GetEmissionStatus() && laser.GetWariningStatus());
                    // The fake was created with power 2000, and the driver reports it with two
                    // decimals.
                    Assert.True(Until(() => laser.GetPowerCenter() == "2000.00"));

                    SwitchOffAndPilot(laser);

                    // No node for the light path on this laser: the server refuses the write.
                    var refused = Assert.Throws<ServiceResultException>(() => laser.SetData(csWriteNodeNo.LIGHT_PATH_NO, 1));
                    // The server's refusal reaches the test as a ServiceResultException whose
                    // status code is bad.
                    Assert.True(StatusCode.IsBad(refused.StatusCode));
                }
                finally
                {
                    laser.DisConnect();
                }
                // After DisConnect the driver reports itself as not connected.
                Assert.False(laser.GetConnected());
                Assert.Equal(0, laser.Open(config)); // the session was closed
                laser.DisConnect();
            }
        }

        [Fact]
        public void TruFiberSwitchesThroughItsHandshakes()
        {
            var config = new LaserConfig { Type = eLaserType.TruFiber, Opcua_Slot_No = "2" };
            using (var fake = new TrumpfOpcUaLaser(TrumpfOpcUaLaser.Model.TruFiber, "2", 1500))
            {
                // The slot number passed to the driver matches the fake's slot "2".
                var laser = new LaserTruFiber("Laser", config.IsSimul, config.Opcua_Slot_No, SocketProtocol.NonStop) { strServerAddress = fake.Url };
                Assert.Equal(0, laser.Open(config));
                try
                {
                    Assert.Equal(1, laser.LaserOn());
                    Assert.True(Until(() => laser.nLaserStatus == eLaserStatus.STATUS_LASER_READY));
                    Assert.True(laser.GetLaserReady() && laser.GetEmissionStatus());
                    Assert.True(laser.GetStartLaserSetBitStatus() && laser.GetLaserStartSetBitStatus());
                    // Once the laser is ready, the start bits stay set and the reset bit stays
                    // clear.
                    Assert.False(laser.GetLaserResetSetBitStatus());
                    // The power value 1500 from the fake is read back through the POWER node as
                    // "1500.00".
                    Assert.True(Until(() => laser.GetData(csReadNodeNo.POWER) == "1500.00"));

                    SwitchOffAndPilot(laser);
                }
                finally
                {
                    laser.DisConnect();
                }
                Assert.False(laser.GetConnected());
            }
        }

        // The sequence runs again after a reconnect; a program end long after the last step waits its own 10 s.
        [Fact]
        public void TruFiberSequenceAfterReconnectAndProgramEnd()
        {
            using (var fake = new TrumpfOpcUaLaser(TrumpfOpcUaLaser.Model.TruFiber, "1", 1000))
            {
                var laser = new LaserTruFiber("Laser", false, "1", SocketProtocol.NonStop) { strServerAddress = fake.Url };
                Assert.Equal(0, laser.Open(new LaserConfig { Type = eLaserType.TruFiber }));
                try
                {
                    // Reconnecting before LaserOn checks that the sequence still works on a new
                    // session.
                    laser.ReconnectServer();
                    Assert.Equal(1, laser.LaserOn());
                    Assert.True(Until(() => laser.nLaserStatus == eLaserStatus.STATUS_LASER_READY));

                    // Waiting 10.5 s puts the program end more than 10 s after the laser became
                    // ready.
                    Thread.Sleep(10500);
                    laser.SetProgEnd();
                    // Half a second after the program end, the laser is still ready and the reset
                    // bit is still clear.
                    Thread.Sleep(500);
                    Assert.Equal(eLaserStatus.STATUS_LASER_READY, laser.nLaserStatus);
                    Assert.False(laser.GetLaserResetSetBitStatus());
                }
                finally
                {
                    laser.DisConnect();
                }
            }
        }

        [Fact]
        public void MissingServersNodesAndFaultsSurfaceAsErrors()
        {
            var config = new LaserConfig { Type = eLaserType.TruFiber, Opcua_Slot_No = "4" };
            using (var fake = new TrumpfOpcUaLaser(TrumpfOpcUaLaser.Model.TruDisk, "4", 1000))
            {
                // Adding "/none" to the URL points both drivers at a path where no server answers.
                var disk = new LaserTrueDisk("Laser", false, SocketProtocol.NonStop) { strServerAddress = fake.Url + "/none" };
                var fiber = new LaserTruFiber("Laser", false, config.Opcua_Slot_No, SocketProtocol.NonStop) { strServerAddress = fake.Url + "/none" };
                // Open returns -4000000 for an address with no server, for both driver types.
                Assert.Equal(-4000000, disk.Open(config));
                Assert.Equal(-4000000, fiber.Open(config));

                // The chained assignment points both drivers back at the fake's real URL.
                disk.strServerAddress = fiber.strServerAddress = fake.Url;
                Assert.Equal(0, disk.Open(config));
                Assert.Equal(0, fiber.Open(config));
                try
                {
                    // This laser has no light path word.
                    var refused = Assert.Throws<ServiceResultException>(() => fiber.SetData(csWriteNodeNo.INPUT_WORD1_LIGHTPATH_NO, 1));
                    Assert.Equal(StatusCodes.BadNodeIdUnknown, refused.StatusCode.Code);

                    // Writing FAULT_EXT on the disk driver makes the fake report a fault, which
                    // reaches the driver as the error status.
                    Assert.Equal(1, disk.SetData(csWriteNodeNo.FAULT_EXT, 1));
                    Assert.True(Until(() => disk.nLaserStatus == eLaserStatus.STATUS_LASER_ERROR && disk.GetLaserError()));
                }
                finally
                {
                    disk.DisConnect();
                    fiber.DisConnect();
                }
            }
        }

        [Fact]
        public void TrumpfCoreLaserOffWritesTheProgramNumberOrFails()
        {
            const string url = "opc.tcp://172.29.3.1:4840", programNo = "ns=2;s=Activation.MPI-Slot01.Input.Word01.PROGRAM_No";
            var core = new TrumpfCore();
            Assert.False(core.GetConnected());
            // The store is registered under this URL, and the finally block removes it even if an
            // assertion fails.
            NodeStore store = NodeStore.Create(url);
            try
            {
                Assert.Equal(0, core.Open(new LaserConfig()));
                // LaserOff returns -4000000 while the program number node is not declared.
                Assert.Equal(-4000000, core.LaserOff()); // the server has no such node
                // Declaring the node as ushort with no value lets the next LaserOff write succeed.
                store.Declare(programNo, typeof(ushort), null);
                Assert.Equal(0, core.LaserOff());
                // LaserOff wrote program number 5 into the declared node.
                Assert.Equal((ushort)5, store.Get(programNo));
                core.DisConnect();
                Assert.False(core.GetConnected());
            }
            finally
            {
                NodeStore.Remove(url);
            }
        }
    }
}
