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
        /// <summary>The device and its config registered in a new host environment, on the given port.</summary>
        internal static NL202Laser Register(string port, out LaserConfig config)
        {
            config = LaserConfig.GetDeviceConfig(eLaserDeviceType.NL202);
            ((SerialConnConfig)config.ConnConfig).PortName = port;
            ((SerialConnConfig)config.ConnConfig).ReadTimeout = 300;
            var laser = new NL202Laser("NL202", eLaserDeviceType.NL202, false);
            ((DeviceManager)new AuroraEnvironment().DeviceManager).Add(laser, config);
            return laser;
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
            var laser = Register("/dev/null", out var config);
            ((SerialConnConfig)config.ConnConfig).PortNum = 17;
            Assert.Equal(-17000, laser.Activate());
            Assert.False(laser.IsActivated);

            using (var pty = new Pty())
            {
                ((SerialConnConfig)config.ConnConfig).PortNum = 1;
                ((SerialConnConfig)config.ConnConfig).PortName = pty.SlavePath;
                Assert.Equal(0, laser.Activate());
                var device = Task.Run(() =>
                {
                    pty.Master.Read(new byte[64], 0, 64);
                    pty.Master.Write(Encoding.ASCII.GetBytes("= " + new string('x', 36) + "\r\n"));
                });
                Assert.True(laser.GetLaserParam((int)eLaserParamIndex.FAULT_MSG));
                device.Wait();
                int code = 0;
                string message = null;
                laser.GetLastError(ref code, ref message);
                Assert.Equal(new string('x', 28), message);
                laser.Deactivate();
            }
        }
    }
}
