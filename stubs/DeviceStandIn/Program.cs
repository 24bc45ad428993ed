// Stand-in for the RFID read/write processor: not part of the product. It serves the device's
// wire protocol on 127.0.0.1 so that T_Controller and the reader driver can run without a device.
// Start: dotnet run --project stubs/DeviceStandIn -- PORT
//    or: dotnet run --project stubs/DeviceStandIn -- /dev/pts/N   (the device end of a serial line)
using System;
using System.Threading;

namespace DeviceStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DeviceStandIn PORT | SERIAL-DEVICE-PATH");
                return 2;
            }

            using (var device = new T_StandInDevice())
            {
                if (int.TryParse(args[0], out int port))
                {
                    device.Start(port);
                    Console.WriteLine($"stand-in device on 127.0.0.1:{device.Port} (data channel {device.Port + 10}); Ctrl+C ends it");
                }
                else
                {
                    device.StartSerial(args[0]);
                    Console.WriteLine($"stand-in device on serial line {args[0]}; Ctrl+C ends it");
                }
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
