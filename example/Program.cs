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
        /// <summary>
        /// Exit codes: 2 for a missing argument or an unknown device name, 1 when the device cannot
        /// be activated on this system or Activate returns nonzero, and 0 once the device has been
        /// driven and deactivated.
        /// </summary>
        public static int Main(string[] args)
        {
            // Both the device name and the config path are required; with fewer than two arguments
            // nothing is built and the code is 2.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example DEVICE CONFIG.json");
                return 2;
            }
            // The environment is created first: it makes the device manager that Add and the
            // parameterless Activate below rely on.
            var env = new AuroraEnvironment();
            // The cast is needed because Add, used to register the device, is declared on
            // DeviceManager and not on IDeviceManager.
            var manager = (DeviceManager)env.DeviceManager;
            string json = File.ReadAllText(args[1]);
            // Each case deserializes the same file text into the type it asks for. With
            // DeviceManager.JsonSettings (TypeNameHandling.Auto), a "$type" entry in the file can
            // pick a concrete class, which is what lets Config<IDeviceConfig>() work for an
            // interface.
            T Config<T>() => JsonConvert.DeserializeObject<T>(json, DeviceManager.JsonSettings);

            Device device;
            IDeviceConfig config;
            Action drive;
            // Each case either returns early or sets all three of device, config and drive. drive
            // runs only after registration and a successful activation.
            switch (args[0])
            {
                case "Laser":
                {
                    // Laser.DoActivate names WPF's Application (for the IO-board types): it fails on Linux for every type.
                    if (!OperatingSystem.IsWindows())
                    {
                        Console.WriteLine("Laser cannot activate on Linux: its DoActivate names WPF's Application");
                        return 1;
                    }
                    var laser = new TalnoTec.Laser("Laser", false);
                    device = laser;
                    config = Config<TalnoTec.LaserConfig>();
                    // The status getters are printed between on and off, so their values reflect
                    // the laser while it is switched on.
                    drive = () =>
                    {
                        Console.WriteLine($"laser on: {laser.LaserOn()}");
                        Console.WriteLine($"status: emission {laser.GetEmissionStatus()}, ready {laser.GetLaserReady()}, error {laser.GetLaserError()}, warning {laser.GetWariningStatus()}, power {laser.GetPowerCenter()}");
                        Console.WriteLine($"laser off: {laser.LaserOff()}, emission {laser.GetEmissionStatus()}");
                    };
                    break;
                }
                // No device is built for this name, so this case ends with code 1 without checking
                // the system.
                case "LaserCompact":
                    Console.WriteLine("LaserCompact cannot activate on Linux: its DoActivate names WPF's Application");
                    return 1;
                case "LaserRapidLX":
                {
                    var rapidLX = new TalnoTec.Coherent.LaserRapidLX("RapidLX", false);
                    device = rapidLX;
                    config = Config<IDeviceConfig>(); // LaserRapidLXConfig is internal: the file names it by "$type"
                    drive = () =>
                    {
                        Console.WriteLine($"emission on: {rapidLX.SetEmission(true)}");
                        Console.WriteLine($"power 12.5: {rapidLX.SetPower(12.5)}, rep rate 200: {rapidLX.SetRepRate(200)}, burst 3: {rapidLX.SetBurst(3)}");
                        // UpdateStatus is called before the properties are printed, and again
                        // after emission is switched off and before State is read a second time.
                        rapidLX.UpdateStatus();
                        Console.WriteLine($"status: state {rapidLX.State}, power {rapidLX.Power}, rep rate {rapidLX.RepRate}, burst {rapidLX.Burst}, fault {rapidLX.Fault}, warning {rapidLX.Warning}, flow {rapidLX.Flow}");
                        Console.WriteLine($"emission off: {rapidLX.SetEmission(false)}");
                        rapidLX.UpdateStatus();
                        Console.WriteLine($"status: state {rapidLX.State}");
                    };
                    break;
                }
                case "LaserSatsumaDisplay":
                    // This constructor takes no id, so DeviceId is set here; manager.Add keys the
                    // device by DeviceId, and the parameterless Activate looks its config up by
                    // it.
                    var satsuma = new TalnoTec.Amplitude.LaserSatsumaDisplay(false) { DeviceId = "Satsuma" };
                    // Kept in its own typed variable so that drive can read ScanIntervalMS.
                    var satsumaConfig = Config<TalnoTec.Amplitude.LaserSatsumaConfig>();
                    device = satsuma;
                    config = satsumaConfig;
                    drive = () =>
                    {
                        satsuma.SetPulsePickerFrequency(2500);
                        satsuma.SetGate(TalnoTec.Amplitude.eLaserGate.INTERNAL);
                        // Waits three scan intervals plus 200 ms before the inputs and registers
                        // are read; for example, ScanIntervalMS 100 gives 3 × 100 + 200 = 500 ms.
                        System.Threading.Thread.Sleep(3 * satsumaConfig.ScanIntervalMS + 200);
                        Console.WriteLine($"oscillator ready {satsuma.DiscreteInputs[0]}, key {satsuma.DiscreteInputs[2]}, " +
                            $"gate coil {satsuma.GetGate()}, pulse picker set {satsuma.GetPulsePickerFrequency()} " +
                            $"read {satsuma.InputRegisteres[10]}, comm error {satsuma.IsCommError}");
                    };
                    break;
                case "HyperRapidLaser":
                {
                    var laser = new TalnoTec.Coherent.HyperRapidLaser("HYPERRAPID1", 1, false);
                    device = laser;
                    config = Config<TalnoTec.Coherent.HyperRapidLaser.Config>();
                    drive = () =>
                    {
                        Console.WriteLine($"start: {laser.SetLaserOn(true)}, state {laser.GetLaserState()}");
                        // The monitoring values are refreshed here, before the on, key switch and
                        // head hours getters are printed.
                        laser.UpdateMonitoringValue();
                        Console.WriteLine($"on {laser.IsLaserOn()}, key switch {laser.IsKeySwitchOn()}, head hours {laser.GetHeadOperatingHours()}");
                        Console.WriteLine($"shutter open: {laser.SetInternalShutterOpen(true)} -> {laser.IsInternalShutterOpened()}");
                        Console.WriteLine($"power 42.5 %: {laser.SetOutputAomPercentage(42.5)} -> {laser.GetOutputAomPercentage()}");
                        Console.WriteLine($"stop: {laser.SetLaserOn(false)}, state {laser.GetLaserState()}");
                    };
                    break;
                }
                case "TruPulse":
                {
                    // The machine's part for a TruPulse Laser: once the driver exists (updateCore), it gets the laser
                    // enable, disable and pilot lines; here the fake's lines port (its port + 1: "enable 1" -> "ok").
                    var laser = new TalnoTec.Laser("TruPulse", false);
                    // Read before the lambda below, which captures it to find the address and port
                    // of the line connection.
                    var cfg = Config<TalnoTec.LaserConfig>();
                    // line(name) returns a setter for one line. Each call opens a new TCP
                    // connection to the config's address at port + 1 (5000 → 5001), sends "name 1"
                    // or "name 0" and a newline, and reads one reply line. It returns 0 when the
                    // reply is "ok" and -1 otherwise. AutoFlush makes sure the command is sent
                    // before ReadLine waits.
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
                    // Subscribed before the device is activated, so the three line setters are
                    // assigned when updateCore is raised.
                    laser.updateCore += (s, e) => { laser.ExtLaserEnable = line("enable"); laser.ExtLaserDisable = line("disable"); laser.ExtPilotOnOff = line("pilot"); };
                    device = laser;
                    config = cfg;
                    drive = () =>
                    {
                        Console.WriteLine($"laser on: {laser.LaserOn()}");
                        System.Threading.Thread.Sleep(1000);
                        Console.WriteLine($"ready {laser.GetLaserReady()}, emission {laser.GetEmissionStatus()}, error {laser.GetLaserError()}");
                        // The cast throws InvalidCastException if the core that getCore returns is
                        // not a TruPulse.
                        Console.WriteLine($"operating hours: {((TalnoTec.TruPulse)laser.getCore()).GetOperatingHours()}");
                        Console.WriteLine($"laser off: {laser.LaserOff()}");
                    };
                    // This check comes after the handler is attached but before manager.Add, so on
                    // other systems nothing is registered or activated.
                    if (!OperatingSystem.IsWindows())
                    {
                        Console.WriteLine("Laser.DoActivate names WPF's Application.Current, so a Laser does not activate on this system");
                        return 1;
                    }
                    break;
                }
                case "NL202Laser":
                {
                    // Port: the fake's printed path as ConnConfig.PortName in the JSON (example/nl202.json).
                    var nl202 = new TalnoTec.Welbelix.NL202Laser("NL202", TalnoTec.Welbelix.eLaserDeviceType.NL202, false);
                    device = nl202;
                    config = Config<TalnoTec.Welbelix.LaserConfig>();
                    drive = () =>
                    {
                        // The monitor is built inside drive, after activation, from the device's
                        // id and the manager it was registered with.
                        var monitor = TalnoTec.Welbelix.LaserMonitor.Builder(nl202.DeviceId).Build(manager);
                        monitor.Start();
                        Console.WriteLine($"run: {nl202.RunLaser()}");
                        // Polls every 100 ms, up to 100 times (about 10 s), until the state is 1
                        // and the repetition rate is nonzero. If the limit is reached, the values
                        // are printed anyway.
                        for (int i = 0; i < 100 && (nl202.GetState() != 1 || nl202.GetRepetitionRate() == 0); i++) System.Threading.Thread.Sleep(100);
                        Console.WriteLine($"state {nl202.GetState()}, pump level {nl202.GetPumpLevel()}, wavelength {nl202.GetWaveLength()}, " +
                            $"rate {nl202.GetRepetitionRate()} Hz, TTec1 {nl202.GetTemperature(0)}, SH1 {nl202.GetTemperature(1)}, shots {nl202.GetShotCnt()}");
                        Console.WriteLine($"stop: {nl202.StopLaser()}");
                        monitor.Stop();
                        // Printed after Stop, which in the shown sequence waits up to 10 s for the
                        // run thread to end.
                        Console.WriteLine($"sequence running: {monitor.IsRunning}");
                    };
                    break;
                }
                // Same code as the usage error: the name matches none of the cases.
                default:
                    Console.Error.WriteLine("unknown device: " + args[0]);
                    return 2;
            }

            // Registration must come before Activate: the parameterless Activate gets its config
            // from the manager by DeviceId.
            manager.Add(device, config);
            int ret = device.Activate();
            Console.WriteLine($"activate {args[0]}: {ret}");
            // If activation fails, drive is not run and Deactivate is not called.
            if (ret != 0) return 1;
            drive();
            // The return value of Deactivate is not checked; the program ends with 0 after it
            // either way.
            device.Deactivate();
            Console.WriteLine("deactivated");
            return 0;
        }
    }
}
