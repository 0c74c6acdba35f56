/*
 * Drives the CompactMini driver over the serial port of a CompactFake. Connect adopts or checks
 * the serial number, then initialises the laser, and a failed command marks a network error until
 * Reconnect. Set power is checked by read-back, Update polls the status registers and ErrorReset
 * clears them. Watts convert to percent through the calibration table or one of the linear models
 * held in the config.
 */
using Aurora.Api.Devices;
using Devices;
using TalnoTec.Coherent;
using Xunit;

namespace Laser.Tests
{
    /// <summary>The compact laser's driver, created and connected as LaserCompact.DoActivate does, against the fake.</summary>
    public class CompactMiniTests
    {
        /// <summary>
        /// With no serial number given, Connect takes the laser's own number into the config, as
        /// the first test checks.
        /// </summary>
        private static LaserCompactMiniConfig Config(CompactFake fake, string serialNumber = "")
        {
            var config = LaserCompactMiniConfig.GetDefaultConfig();
            config.SerialNumber = serialNumber;
            ((SerialConnConfig)config.ConnConfig).PortName = fake.PortPath;
            return config;
        }

        [Fact]
        public void ConnectTakesTheSerialNumberFromTheLaserAndInitialises()
        {
            using (var fake = new CompactFake("CM-4711"))
            {
                var config = Config(fake);
                var laser = new CompactMini("LASER1", false);
                // Initialisation leaves the fake with power off, VT100 echo off and control set to
                // external.
                Assert.Equal(0, laser.Connect(config));
                Assert.Equal("CM-4711", config.SerialNumber);
                Assert.True(laser.NeedConfigSave);
                Assert.Equal("CM-4711", laser.GetLaserStatusInfo().SerialNumber);
                Assert.False(fake.PowerOn);
                Assert.False(fake.Vt100On);
                Assert.True(fake.ControlExternal);
                laser.Disconnect();
            }
        }

        [Fact]
        public void AWrongSerialNumberFailsAndClosesThePort()
        {
            using (var fake = new CompactFake("CM-4711"))
            {
                var laser = new CompactMini("LASER1", false);
                // A number that does not match the laser's fails with DeviceNotFound. The fake's
                // VT100 echo stays on because initialisation never ran.
                Assert.Equal((int)ErrorConst.DeviceNotFound, laser.Connect(Config(fake, "CM-0815")));
                Assert.False(laser.IsConnected());
                Assert.True(laser.IsNetworkError);
                Assert.True(fake.Vt100On);
            }
        }

        [Fact]
        public void AReconnectAfterAFailedCommandInitialisesAgain()
        {
            using (var fake = new CompactFake("CM-4711"))
            {
                var laser = new CompactMini("LASER1", false);
                // The configured "4711" is accepted for the laser's "CM-4711", so the match is not
                // exact equality.
                Assert.Equal(0, laser.Connect(Config(fake, "4711")));
                // A silent fake leaves the command unanswered: SetOutputPower fails and the driver
                // flags a network error.
                fake.Silent = true;
                Assert.False(laser.SetOutputPower(30));
                Assert.True(laser.IsNetworkError);
                fake.Silent = false;
                // Reconnect initialises again and clears the network error.
                Assert.Equal(0, laser.Reconnect());
                Assert.False(laser.IsNetworkError);
                laser.Disconnect();
            }
        }

        [Fact]
        public void SetPowerIsCheckedByReadBack()
        {
            using (var fake = new CompactFake("CM-4711"))
            {
                var laser = new CompactMini("LASER1", false);
                laser.Connect(Config(fake, "4711"));
                // Power goes to the laser in tenths of a percent, 52.34 becoming 523, and is
                // confirmed by reading it back.
                Assert.True(laser.SetOutputPower(52.34));
                Assert.Equal(523, fake.SetPower);
                Assert.Equal(523, laser.GetLaserStatusInfo().PowerValue);
                // 105 % is above 100 and is refused, so the fake keeps the earlier 523.
                Assert.False(laser.SetOutputPower(105));
                Assert.Equal(523, fake.SetPower);
                laser.Disconnect();
            }
        }

        [Fact]
        public void ThePollReadsTheRegistersAndErrorResetClearsThem()
        {
            using (var fake = new CompactFake("CM-4711"))
            {
                var laser = new CompactMini("LASER1", false);
                laser.Connect(Config(fake));
                laser.SetOutputPower(20);
                // The two error bits set here give the two lines of the error message checked
                // below.
                fake.Errors = 0x81;
                fake.FatalError = true;
                fake.Temperature = 31;
                laser.Update();
                var status = laser.GetLaserStatusInfo();
                Assert.True(laser.IsLaserError);
                Assert.True(status.bErrorStatus && status.bFatalError && !status.bPowerOn);
                Assert.Equal(31, status.Temp);
                // 20 % was set earlier, read back as 200 tenths.
                Assert.Equal(200, status.PowerValue);
                Assert.True(laser.GetLaserModeInfo().bLaser_Control_External);
                Assert.Equal("Perltier Cooler : Over Temperature\r\nOver Temp Diode : Temp > 48℃", laser.GetLaserErrMsgInfo().ErrMsg);

                // After the reset the next poll finds no error bits, and the message is empty.
                laser.ErrorReset();
                laser.Update();
                Assert.False(laser.IsLaserError);
                Assert.False(laser.GetLaserStatusInfo().bErrorStatus);
                Assert.Equal("", laser.GetLaserErrMsgInfo().ErrMsg);
                laser.Disconnect();
            }
        }

        [Fact]
        public void WattsBecomePercentThroughTheTableAndTheLinearModels()
        {
            using (var fake = new CompactFake("CM-4711"))
            {
                var config = Config(fake);
                // The keys are copied into a list first because writing to a dictionary while
                // enumerating its Keys throws. Each key parses as a percent mapped to 0.2 W per
                // percent.
                foreach (var key in new System.Collections.Generic.List<string>(config.PowerValue.Keys))
                    config.PowerValue[key] = double.Parse(key) * 0.2;
                config.ModelType = (int)eModelType.Lin2Seg;
                config.ModelParamA0 = 2; config.ModelParamB0 = 1;
                config.ModelParamA1 = 3; config.ModelParamB1 = -10;
                var laser = new CompactMini("LASER1", false);
                laser.Connect(config);

                // On this table 10.041 W is 50.205 %, given as 50.2.
                Assert.Equal(50.2, laser.Watt2Power(10.041, eModelType.LUT));
                // Lin1Seg uses A0·W + B0: 2 × 10 + 1 = 21 %. For 60 W it gives 121 %, returned as
                // 100.
                Assert.Equal(21, laser.Watt2Power(10, eModelType.Lin1Seg));
                Assert.Equal(100, laser.Watt2Power(60, eModelType.Lin1Seg));
                // Without a model argument the config's Lin2Seg is used: 10 W gives 21 % on the
                // first segment, 30 W gives 3 × 30 − 10 = 80 % on the second. Power2Watt inverts
                // both.
                Assert.Equal(21, laser.Watt2Power(10));
                Assert.Equal(80, laser.Watt2Power(30));
                Assert.Equal(30, laser.Power2Watt(80), 6);
                Assert.Equal(10, laser.Power2Watt(21), 6);

                // The driver keeps the config object passed to Connect, so changing it and
                // reloading the calibration data switches the model.
                config.ModelType = (int)eModelType.LUT;
                config.ModelParamA0 = 0; config.ModelParamB0 = 0;
                laser.LoadLaserCalibrationData();
                // 52.04 % reads as 10.4 W, the table's value for 52 %.
                Assert.Equal(10.4, laser.Power2Watt(52.04), 6);
                laser.Disconnect();
            }
        }
    }
}
