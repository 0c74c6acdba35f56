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
                case "NL202Laser":
                {
                    // Port: the fake's printed path as ConnConfig.PortName in the JSON (example/nl202.json).
                    var nl202 = new TalnoTec.Welbelix.NL202Laser("NL202", TalnoTec.Welbelix.eLaserDeviceType.NL202, false);
                    device = nl202;
                    config = Config<TalnoTec.Welbelix.LaserConfig>();
                    drive = () =>
                    {
                        var monitor = TalnoTec.Welbelix.LaserMonitor.Builder(nl202.DeviceId).Build(manager);
                        monitor.Start();
                        Console.WriteLine($"run: {nl202.RunLaser()}");
                        for (int i = 0; i < 100 && nl202.GetState() != 1; i++) System.Threading.Thread.Sleep(100);
                        Console.WriteLine($"state {nl202.GetState()}, pump level {nl202.GetPumpLevel()}, wavelength {nl202.GetWaveLength()}, " +
                            $"rate {nl202.GetRepetitionRate()} Hz, TTec1 {nl202.GetTemperature(0)}, SH1 {nl202.GetTemperature(1)}, shots {nl202.GetShotCnt()}");
                        Console.WriteLine($"stop: {nl202.StopLaser()}");
                        monitor.Stop();
                        Console.WriteLine($"sequence running: {monitor.IsRunning}");
                    };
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
