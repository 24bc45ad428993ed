// Stand-in for the RFID read/write processor: not part of the product. It serves the device's
// wire protocol on 127.0.0.1 so that T_Controller and the reader driver can run without a device.
// Start: dotnet run --project stubs/DeviceStandIn -- PORT
using System;
using System.Threading;

namespace DeviceStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: DeviceStandIn PORT");
                return 2;
            }

            using (var device = new T_StandInDevice())
            {
                device.Start(port);
                Console.WriteLine($"stand-in device on 127.0.0.1:{device.Port} (data channel {device.Port + 10}); Ctrl+C ends it");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
