// Fake lasers (stand-ins for the devices): `dotnet run --project stubs/Devices -- NAME [ARGS]` runs one until it is
// stopped. Each fake prints where it listens (address or port path) on its first line.
using System;
using System.Threading;

namespace Devices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "";
            IDisposable fake;
            switch (name)
            {
                case "satsuma":
                    var satsuma = new Satsuma(args.Length > 1 ? int.Parse(args[1]) : 0);
                    Console.WriteLine("127.0.0.1:" + satsuma.Port);
                    fake = satsuma;
                    break;
                case "compact":
                    var compact = new CompactFake(args.Length > 1 ? args[1] : "CM-0001");
                    Console.WriteLine(compact.PortPath);
                    fake = compact;
                    break;
                case "hyperrapid":
                    var hyperRapid = new HyperRapidFake();
                    Console.WriteLine(hyperRapid.PortPath);
                    fake = hyperRapid;
                    break;
                case "rapidlx":
                    var rapidLX = new RapidLX(args.Length > 1 ? int.Parse(args[1]) : 0);
                    Console.WriteLine($"rapidlx: 127.0.0.1:{rapidLX.Port}");
                    fake = rapidLX;
                    break;
                case "trupulse":
                    var trupulse = new TruPulseFake(args.Length > 1 ? int.Parse(args[1]) : 0);
                    Console.WriteLine($"trupulse on 127.0.0.1:{trupulse.Port}, enable/pilot lines on 127.0.0.1:{trupulse.LinesPort}");
                    fake = trupulse;
                    break;
                case "nl202":
                    fake = new NL202Fake();
                    Console.WriteLine(((SerialLineFake)fake).PortPath);
                    break;
                case "ylpn":
                    fake = new YlpnFake();
                    Console.WriteLine(((SerialLineFake)fake).PortPath);
                    break;
                    break;
                case "arm":
                    fake = new ArmLaser(args[1], int.Parse(args[2]), args.Length > 3 && args[3] != "" ? args[3] : null,
                        args.Length > 4 ? int.Parse(args[4]) : 0);
                    break;
                default:
                    Console.Error.WriteLine("usage: Devices NAME [ARGS]; NAME is one of the fakes in stubs/Devices");
                    return 2;
            }
            Thread.Sleep(Timeout.Infinite);
            GC.KeepAlive(fake);
            return 0;
        }
    }
}
