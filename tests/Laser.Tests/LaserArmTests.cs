/*
 * Runs the LaserArm driver over UDP against a fake ARM laser in a separate network namespace, and
 * asks the fake directly for its settings. The driver runs switching sequences in the background,
 * so the tests poll with Until until the sequence step returns to SEQ_NONE. They then check the
 * final status, the driver's getters and the fake's own answers. Cases covered are normal
 * switching and reconnecting, a laser that answers each write late, and a laser in error that must
 * not be switched.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Aurora.Api.Devices;
using TalnoTec;
using Xunit;

namespace Laser.Tests
{
    public class LaserArmTests
    {
        /// <summary>
        /// The fake ARM laser as a test host: a network namespace joined to this machine by a veth pair on
        /// 10.231.77.0/30 (this end .1, the laser .2), the fake started in it with `ip netns exec`. The driver binds
        /// its UDP port on every address here, so the laser must sit on another host. All is removed on dispose.
        /// </summary>
        private sealed class ArmHost : IDisposable
        {
            private const string Ns = "laserarm-test", HostIf = "larm-test-h", LaserIf = "larm-test-n";
            private const string HostAddress = "10.231.77.1", LaserAddress = "10.231.77.2";
            private readonly Process _fake;
            /// <summary>
            /// A UDP port that was free when picked, on which the fake listens.
            /// </summary>
            private readonly int _port;

            public ArmHost(string error = null, int writeDelay = 0)
            {
                // Clears leftovers of an earlier run before creating the namespace and veth pair
                // again.
                Dispose();
                try
                {
                    Ip($"netns add {Ns}");
                    Ip($"link add {HostIf} type veth peer name {LaserIf} netns {Ns}");
                    Ip($"addr add {HostAddress}/30 dev {HostIf}");
                    Ip($"link set {HostIf} up");
                    Ip($"-n {Ns} addr add {LaserAddress}/30 dev {LaserIf}");
                    Ip($"-n {Ns} link set {LaserIf} up");
                    // Binding to port 0 lets the system pick a free port, which is then released
                    // for the fake to use.
                    using (var free = new UdpClient(0)) _port = ((IPEndPoint)free.Client.LocalEndPoint).Port;

                    var start = new ProcessStartInfo("/usr/sbin/ip") { RedirectStandardOutput = true };
                    // The fake is the Devices assembly run with "arm", the laser address and the
                    // port. The optional error text and write delay follow.
                    foreach (string a in new[] { "netns", "exec", Ns, "dotnet", typeof(Devices.ArmLaser).Assembly.Location,
                                 "arm", LaserAddress, _port.ToString() })
                        start.ArgumentList.Add(a);
                    // The error argument is positional, so an empty one is passed when only a
                    // delay is given.
                    if (error != null || writeDelay > 0) start.ArgumentList.Add(error ?? "");
                    if (writeDelay > 0) start.ArgumentList.Add(writeDelay.ToString());
                    _fake = Process.Start(start);
                    // The fake's first line on stdout signals that it listens. Null means it
                    // exited first, and after 20 s without that line the start fails.
                    var ready = _fake.StandardOutput.ReadLineAsync();
                    if (!ready.Wait(20000) || ready.Result == null) throw new InvalidOperationException("the fake ARM laser did not start");
                }
                catch
                {
                    // Removes whatever was set up before the failure, then rethrows it.
                    Dispose();
                    throw;
                }
            }

            /// <summary>The config as the host gives it to Laser.DoActivate, pointed at the fake.</summary>
            public LaserConfig Config()
            {
                var config = new LaserConfig { Type = eLaserType.ArmLaser };
                config.SocketConfig.Address.IpAddress = LaserAddress;
                config.SocketConfig.Address.PortNumber = _port;
                return config;
            }

            /// <summary>Sends one command to the fake from a port of its own and gives the answer after the echo.</summary>
            public string Ask(string command)
            {
                // Binding to the host end of the veth gives a route to the fake and a port other
                // than the driver's.
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(HostAddress), 0)))
                {
                    // Without an answer within 1 s, Receive throws instead of blocking.
                    udp.Client.ReceiveTimeout = 1000;
                    byte[] bytes = Encoding.ASCII.GetBytes(command + "\r\n");
                    udp.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Parse(LaserAddress), _port));
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    string reply = Encoding.ASCII.GetString(udp.Receive(ref from));
                    // The reply echoes the command up to ';'. The answer after it is returned
                    // without its trailing line end.
                    return reply.Substring(reply.IndexOf(';') + 1).TrimEnd();
                }
            }

            public void Dispose()
            {
                if (_fake != null && !_fake.HasExited)
                {
                    // Kill(true) ends the whole process tree started through ip.
                    _fake.Kill(true);
                    _fake.WaitForExit(5000);
                }
                // A run that crashed may have left the namespace, a fake in it, or the veth pair.
                foreach (string pid in Ip($"netns pids {Ns}", false).Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    Process.GetProcessById(int.Parse(pid)).Kill();
                // Unchecked, because on a clean machine the namespace and link do not exist.
                Ip($"netns del {Ns}", false);
                Ip($"link del {HostIf}", false);
            }

            private static string Ip(string args, bool check = true)
            {
                var start = new ProcessStartInfo("/usr/sbin/ip", args) { RedirectStandardOutput = true, RedirectStandardError = true };
                using (var ip = Process.Start(start))
                {
                    // Both streams are read before the wait so the exit code is read only after ip
                    // has finished writing.
                    string output = ip.StandardOutput.ReadToEnd(), error = ip.StandardError.ReadToEnd();
                    ip.WaitForExit();
                    // A failing checked call throws with ip's error output.
                    if (check && ip.ExitCode != 0) throw new InvalidOperationException($"ip {args}: {error}");
                    return output;
                }
            }
        }

        private static bool Until(Func<bool> done, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < timeoutMs) Thread.Sleep(50);
            // Checks once more after the loop, so a success just at the timeout still counts.
            return done();
        }

        private static LaserArm.eLaserStatus RunToEnd(LaserArm arm, int timeoutMs = 10000)
        {
            // A sequence is over when its step is back at SEQ_NONE; the status it ended with is
            // then returned.
            Assert.True(Until(() => arm.nSequence == LaserArm.eSeqStep.SEQ_NONE, timeoutMs));
            return arm.GetLaserStatus();
        }

        [Fact]
        public void SwitchesTheLaserReadsItAndReconnects()
        {
            using (var host = new ArmHost())
            {
                var arm = new LaserArm("laser", false, SocketProtocol.NonStop);
                try
                {
                    Assert.Equal(0, arm.Open(host.Config()));
                    Assert.True(Until(arm.GetInitCommunication));

                    // The first LaserOn starts the sequence and returns 1. A second one while it
                    // runs returns 0.
                    Assert.Equal(1, arm.LaserOn());
                    Assert.Equal(0, arm.LaserOn());
                    Assert.Equal(LaserArm.eLaserStatus.STATUS_LASER_READY, RunToEnd(arm));
                    Assert.True(arm.GetEmissionStatus());
                    Assert.True(arm.GetLaserIsOn());
                    Assert.True(arm.GetLaserReady());
                    // Emission puts the laser in REMOTE control, while the pilot laser below puts
                    // it in LOCAL.
                    Assert.Equal("REMOTE", arm.GetControlMode());
                    Assert.Equal("1", host.Ask("?ems"));

                    Assert.Equal(1, arm.LaserOff());
                    Assert.Equal(LaserArm.eLaserStatus.STATUS_LASER_OFF, RunToEnd(arm));
                    Assert.False(arm.GetEmissionStatus());
                    Assert.Equal("0", host.Ask("?ems"));

                    Assert.Equal(1, arm.PilotLaserOn());
                    Assert.Equal(LaserArm.eLaserStatus.STATUS_NONE, RunToEnd(arm));
                    Assert.True(arm.GetPilotLaserStatus());
                    Assert.Equal("LOCAL", arm.GetControlMode());
                    Assert.Equal("1", host.Ask("?abo"));
                    Assert.Equal(1, arm.PilotLaserOff());
                    Assert.Equal(LaserArm.eLaserStatus.STATUS_NONE, RunToEnd(arm));
                    Assert.False(arm.GetPilotLaserStatus());
                    Assert.Equal("0", host.Ask("?abo"));

                    // The driver returns readings as text, some with their unit appended.
                    Assert.Equal("12.5 l/m", arm.GetData(7));
                    Assert.Equal("12.8 l/m", arm.GetData(9));
                    Assert.Equal("23.5", arm.GetData(10));
                    Assert.Equal("23.1 ℃", arm.GetData(11));
                    Assert.Equal("45.6 %", arm.GetData(13));

                    // Once disconnected the driver polls no more, even when the laser changes.
                    arm.DisConnect();
                    Assert.False(arm.GetConnected());
                    // Changing the laser behind the driver's back: after the reopen the driver
                    // must find emission on.
                    Assert.Equal("OK", host.Ask("!spm 2"));
                    Assert.Equal("OK", host.Ask("!spo 1"));
                    Thread.Sleep(1000);
                    Assert.False(arm.GetEmissionStatus());

                    Assert.Equal(0, arm.Open(host.Config()));
                    Assert.True(Until(arm.GetEmissionStatus));
                }
                finally
                {
                    arm.DisConnect();
                }
                // DisConnect switched emission off at the laser.
                Assert.Equal("0", host.Ask("?ems"));
            }
        }

        [Fact]
        public void ASlowLaserIsSwitchedStepByStep()
        {
            // The laser answers each setting 500 ms late: a step's write is still pending when the next step writes.
            using (var host = new ArmHost(writeDelay: 500))
            {
                var arm = new LaserArm("laser", false, SocketProtocol.NonStop);
                try
                {
                    Assert.Equal(0, arm.Open(host.Config()));
                    // LOCAL control shows the first poll after opening has been answered.
                    Assert.True(Until(() => arm.GetControlMode() == "LOCAL"));

                    Assert.Equal(1, arm.PilotLaserOn());
                    // Longer timeouts, as each step waits for the late answer to its write.
                    Assert.Equal(LaserArm.eLaserStatus.STATUS_NONE, RunToEnd(arm, 20000));
                    Assert.Equal("1", host.Ask("?abo"));

                    Assert.Equal(1, arm.LaserOn());
                    Assert.Equal(LaserArm.eLaserStatus.STATUS_LASER_READY, RunToEnd(arm, 30000));
                    Assert.Equal("1", host.Ask("?ems"));
                    // The write is accepted and returns 1 before the laser answers it.
                    Assert.Equal(1, arm.SetData(2, 0));   // still pending when the driver disconnects
                }
                finally
                {
                    arm.DisConnect();
                }
                // Disconnecting with a write still pending still leaves emission off.
                Assert.Equal("0", host.Ask("?ems"));
            }
        }

        [Fact]
        public void LaserInErrorIsNeitherSwitchedOnNorOff()
        {
            // The fake starts in error with this text.
            using (var host = new ArmHost("E21 FLOW LOW"))
            {
                var arm = new LaserArm("laser", false, SocketProtocol.NonStop);
                try
                {
                    Assert.Equal(0, arm.Open(host.Config()));
                    Assert.True(Until(arm.GetLaserError));
                    // The error text comes back raw, line end included.
                    Assert.True(Until(() => arm.GetData(16) == "E21 FLOW LOW\r\n"));

                    Assert.Equal(1, arm.LaserOn());
                    // The sequence ends in STATUS_LASER_ERROR. The fake still reports spm 1 and
                    // mains 0, so nothing was switched.
                    Assert.Equal(LaserArm.eLaserStatus.STATUS_LASER_ERROR, RunToEnd(arm));
                    Assert.Equal("1", host.Ask("?spm"));
                    Assert.Equal("0", host.Ask("?mains"));
                    Assert.Equal(1, arm.LaserOff());
                    Assert.Equal(LaserArm.eLaserStatus.STATUS_LASER_ERROR, RunToEnd(arm));
                }
                finally
                {
                    arm.DisConnect();
                }
            }
        }
    }
}
