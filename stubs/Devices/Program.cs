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
                case "arm": fake = new ArmLaser(args[1], int.Parse(args[2]), args.Length > 3 ? args[3] : null); break;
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
