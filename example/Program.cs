// The start: does the host's part for one device of the plug-in, as the machine-control program would. It builds the
// host's environment, creates the device named on the command line with its config read from a JSON file, registers
// and activates it, drives it once, prints what comes back, and deactivates it.
//   dotnet run --project example -- DEVICE CONFIG.json
using System;
using System.IO;
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Newtonsoft.Json;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example DEVICE CONFIG.json");
                return 2;
            }
            var env = new AuroraEnvironment();
            var manager = (DeviceManager)env.DeviceManager;
            string json = File.ReadAllText(args[1]);
            T Config<T>() => JsonConvert.DeserializeObject<T>(json, DeviceManager.JsonSettings);

            Device device;
            IDeviceConfig config;
            Action drive;
            switch (args[0])
            {
                case "TruPulse":
                {
                    // The machine's part for a TruPulse Laser: once the driver exists (updateCore), it gets the laser
                    // enable, disable and pilot lines; here the fake's lines port (its port + 1: "enable 1" -> "ok").
                    var laser = new TalnoTec.Laser("TruPulse", false);
                    var cfg = Config<TalnoTec.LaserConfig>();
                    Func<string, Func<bool, int>> line = name => on =>
                    {
                        using (var c = new System.Net.Sockets.TcpClient(cfg.SocketConfig.Address.IpAddress, cfg.SocketConfig.Address.PortNumber + 1))
                        {
                            new StreamWriter(c.GetStream()) { AutoFlush = true }.Write($"{name} {(on ? 1 : 0)}\n");
                            string reply = new StreamReader(c.GetStream()).ReadLine();
                            Console.WriteLine($"line {name} {(on ? 1 : 0)}: {reply}");
                            return reply == "ok" ? 0 : -1;
                        }
                    };
                    laser.updateCore += (s, e) => { laser.ExtLaserEnable = line("enable"); laser.ExtLaserDisable = line("disable"); laser.ExtPilotOnOff = line("pilot"); };
                    device = laser;
                    config = cfg;
                    drive = () =>
                    {
                        Console.WriteLine($"laser on: {laser.LaserOn()}");
                        System.Threading.Thread.Sleep(1000);
                        Console.WriteLine($"ready {laser.GetLaserReady()}, emission {laser.GetEmissionStatus()}, error {laser.GetLaserError()}");
                        Console.WriteLine($"operating hours: {((TalnoTec.TruPulse)laser.getCore()).GetOperatingHours()}");
                        Console.WriteLine($"laser off: {laser.LaserOff()}");
                    };
                    if (!OperatingSystem.IsWindows())
                    {
                        Console.WriteLine("Laser.DoActivate names WPF's Application.Current, so a Laser does not activate on this system");
                        return 1;
                    }
                    break;
                }
                default:
                    Console.Error.WriteLine("unknown device: " + args[0]);
                    return 2;
            }

            manager.Add(device, config);
            int ret = device.Activate();
            Console.WriteLine($"activate {args[0]}: {ret}");
            if (ret != 0) return 1;
            drive();
            device.Deactivate();
            Console.WriteLine("deactivated");
            return 0;
        }
    }
}
