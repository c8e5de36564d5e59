// Starts one stand-in device on a serial pseudo-terminal and serves it until killed:
//   mono Devices.exe dynamixel /dev/ttyUSB0
//   mono Devices.exe fx3u /dev/ttyUSB1
//   mono Devices.exe fx2n /dev/ttyUSB2
using System;

namespace Devices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Devices.exe dynamixel|fx3u|fx2n PORT_PATH");
                return 2;
            }
            using (PtyLink link = new PtyLink(args[1]))
            {
                Console.WriteLine(args[0] + " on " + link.PortPath);
                switch (args[0].ToLowerInvariant())
                {
                    // Each device class adds its case here: Serve(link) returns when the link closes.
                    case "dynamixel":
                        new DynamixelServos().Serve(link);
                        return 0;
                    case "fx3u":
                        new Fx3uPlc().Serve(link);
                        return 0;
                    case "fx2n":
                        new Fx2nPlc().Serve(link);
                        return 0;
                    default:
                        Console.Error.WriteLine("unknown device: " + args[0]);
                        return 2;
                }
            }
        }
    }
}
