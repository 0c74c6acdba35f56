/*
 * Exercises the IPG, Coherent ARM and Trumpf lasers that are switched through the IO board. Each
 * test takes the board registered in the DeviceManager, opens a driver on it and puts a fake laser
 * on the board's IO unit. The fake's Fault, Warning and EmergencyStop lines feed the drivers'
 * status. Pilot, emission, ready and error are read back through board bits, and refused commands
 * return NG.
 */
using System;
using System.Threading;
using Aurora;
using Aurora.Api.Manager;
using AuroraIO;
using AuroraIO.AJINEXTEK.AjinIO;
using AuroraIO.Vendor.PAIX;
using Devices;
using TalnoTec;
using Xunit;

namespace Laser.Tests
{
    /// <summary>The lasers wired to the IO board, each driver made as Laser.DoActivate makes it: with the device the
    /// host holds as "IO_Board", opened with the laser's config, and a fake laser behind the board.</summary>
    public class IoBoardLaserTests : IDisposable
    {
        /// <summary>
        /// The value the drivers return for a refused command.
        /// </summary>
        private const int NG = -4000000;
        private readonly IODevice _board;

        public IoBoardLaserTests()
        {
            var env = new AuroraEnvironment();
            ((DeviceManager)env.DeviceManager).Add(new IODevice(), null);
            // The IODevice registers itself under the name "IO_Board", the name Laser.DoActivate
            // looks up.
            _board = env.DeviceManager["IO_Board"] as IODevice;
        }

        // Ends a status loop that a failed test left running.
        public void Dispose() => _board._iOUnit.Close();

        /// <summary>
        /// Only the laser type is set; each driver's Open takes the rest from its defaults.
        /// </summary>
        private static LaserConfig Config(eLaserType type) => new LaserConfig { Type = type };

        /// <summary>
        /// The driver's status loop copies laser-ready to the board output asynchronously, so this
        /// waits up to 2 s for the bit.
        /// </summary>
        private bool LaserReadyMirrored() =>
            SpinWait.SpinUntil(() => _board._iOUnit.GetOutput((int)PAIXIO.ePDOAddress.LASER_READY), 2000);

        private static void SwitchPilot(ILaser laser)
        {
            // Each driver sets the pilot bit on and off, and reads it back through its status
            // getters.
            Assert.Equal(0, laser.PilotLaserOn());
            Assert.True(laser.GetPilotLaserStatus());
            Assert.Equal(0, laser.PilotLaserOff());
            Assert.False(laser.GetPilotLaserSetBitStatus());
        }

        // Laser off ends the emission; DisConnect ends the status loop and closes the board's unit.
        private static void SwitchOffAndDisconnect(ILaser laser)
        {
            Assert.Equal(0, laser.LaserOff());
            Assert.False(laser.GetEmissionStatus());
            Assert.False(laser.GetLaserStartSetBitStatus());
            laser.DisConnect();
            Assert.False(laser.GetConnected());
        }

        [Fact]
        public void IpgLaserSwitchesThroughTheBoard()
        {
            // The fake is constructed on the same IO unit as the driver, so both see the same
            // bits.
            var laser = new LaserIPG_IO("Laser", false, _board);
            var fake = new IpgIoLaser(_board._iOUnit);
            Assert.Equal(0, laser.Open(Config(eLaserType.IPG_YLS)));

            SwitchPilot(laser);

            Assert.Equal(0, laser.LaserOn());
            Assert.True(laser.GetEmissionStatus());
            Assert.True(laser.GetLaserReady());
            Assert.True(laser.GetLaserStartSetBitStatus());
            Assert.False(laser.GetLaserError());
            fake.Warning = true;
            // The fake's warning line shows through GetWariningStatus.
            Assert.True(laser.GetWariningStatus());
            SwitchOffAndDisconnect(laser);
        }

        [Fact]
        public void IpgLaserOnWithoutProtectionLineFailsAndSwitchesBackOff()
        {
            var laser = new LaserIPG_IO("Laser", false, _board);
            // A faulted IPG laser lacks the protection line, so LaserOn is refused.
            var fake = new IpgIoLaser(_board._iOUnit) { Fault = true };
            Assert.Equal(0, laser.Open(Config(eLaserType.IPG_YLS)));

            Assert.True(laser.GetLaserError());
            Assert.Equal(NG, laser.LaserOn());
            // After the refusal both the start bit and the monitor command output are off again.
            Assert.False(laser.GetLaserStartSetBitStatus());
            Assert.False(_board._iOUnit.GetOutput((int)IOModuleInfo.eADOAddress.RLS_MONITOR_ON_CMD));
            laser.DisConnect();
        }

        [Fact]
        public void ArmLaserSwitchesThroughTheBoard()
        {
            var laser = new LaserArm_IO("Laser", false, _board);
            var fake = new ArmIoLaser(_board._iOUnit);
            Assert.Equal(0, laser.Open(Config(eLaserType.Coherent_Arm_IO)));

            SwitchPilot(laser);

            Assert.Equal(0, laser.LaserOn());
            Assert.True(laser.GetEmissionStatus());
            Assert.True(laser.GetLaserReady());
            // The ARM driver mirrors laser-ready onto the board's LASER_READY output.
            Assert.True(LaserReadyMirrored());
            fake.Warning = true;
            Assert.True(laser.GetWariningStatus());
            SwitchOffAndDisconnect(laser);
        }

        [Fact]
        public void ArmLaserOnFailsOnLaserErrorAndEmergencyStop()
        {
            var laser = new LaserArm_IO("Laser", false, _board);
            var fake = new ArmIoLaser(_board._iOUnit) { Fault = true };
            Assert.Equal(0, laser.Open(Config(eLaserType.Coherent_Arm_IO)));

            Assert.True(laser.GetLaserError());
            // With the laser in error, LaserOn is refused and emission stays off.
            Assert.Equal(NG, laser.LaserOn());
            Assert.False(laser.GetEmissionStatus());

            fake.Fault = false;
            fake.EmergencyStop = true;
            // An emergency stop refuses both switching on and switching off.
            Assert.Equal(NG, laser.LaserOn());
            Assert.Equal(NG, laser.LaserOff());
            laser.DisConnect();
        }

        [Fact]
        public void TrumpfLaserPilotStatusAndLaserOffThroughTheBoard()
        {
            var laser = new LaserTrumpf_IO("Laser", false, _board);
            var fake = new TrumpfIoLaser(_board._iOUnit);
            Assert.Equal(0, laser.Open(Config(eLaserType.Trumpf_IO)));

            SwitchPilot(laser);

            // The requests LaserOn raises; LaserOn itself reads the program number through WPF, which does not run here.
            _board._iOUnit.WriteDoBit((int)PAIXIO.ePTDOAddress.DO_LASER_READY_REQ, true);
            _board._iOUnit.WriteDoBit((int)PAIXIO.ePTDOAddress.DO_LASER_EMISSION_ON_REQ, true);
            // The requests raised by hand are enough for the driver to report emission and mirror
            // ready.
            Assert.True(laser.GetEmissionStatus());
            Assert.True(LaserReadyMirrored());
            // While emission is on, the pilot laser is refused.
            Assert.Equal(NG, laser.PilotLaserOn());
            fake.Warning = true;
            // On the Trumpf board the warning line also reads as a laser error.
            Assert.True(laser.GetLaserError());
            Assert.True(laser.GetWariningStatus());
            SwitchOffAndDisconnect(laser);
        }

        [Fact]
        public void TrumpfLaserErrorLineWithoutWarning()
        {
            var laser = new LaserTrumpf_IO("Laser", false, _board);
            var fake = new TrumpfIoLaser(_board._iOUnit) { Fault = true };
            Assert.Equal(0, laser.Open(Config(eLaserType.Trumpf_IO)));

            // The fault line alone reads as an error without a warning, unlike the reverse in the
            // previous test.
            Assert.True(laser.GetLaserError());
            Assert.False(laser.GetWariningStatus());
            laser.DisConnect();
        }
    }
}
