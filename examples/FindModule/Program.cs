// Example of the Torridon library: finds the module at the address given on the command line,
// prints its identity and runs one terminal command on it.
//   mono FindModule.exe 127.0.0.1 "*IDN?"
using System;
using System.Linq;
using System.Threading;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.Terminal;

namespace FindModule
{
    internal static class Program
    {
        private static int Main(string[] Args)
        {
            if (Args.Length != 2)
            {
                Console.WriteLine("usage: FindModule.exe ADDRESS COMMAND");
                return 2;
            }
            // ReST is only found with open parameters; the preference order picks the
            // connection tried first (and is the list of kinds that are searched at all).
            LocateDevices locator = new LocateDevices(new LocateParameters { openParameters = new OpenParameters() });
            locator.ConnectionPreferenceOrder = new[] { EnumeratedDeviceTarget.CommsType.Tcp,
                EnumeratedDeviceTarget.CommsType.Telnet, EnumeratedDeviceTarget.CommsType.Rest };
            try
            {
                locator.SearchForDeviceAtIpAddress(new[] { Args[0] });
                for (int i = 0; i < 300 && !locator.ScanJustCompleted; i++) { Thread.Sleep(100); }
                AttachedDevice device = locator.AttachedDevices.FirstOrDefault();
                if (device == null)
                {
                    Console.WriteLine("No module found at " + Args[0]);
                    return 1;
                }
                DeviceIdentity id = device.IdentityInfo;
                Console.WriteLine("Serial number: " + id.PrimarySerialNumber);
                Console.WriteLine("Name:          " + id.Name);
                Console.WriteLine("Part number:   " + id.PartNumber);
                Console.WriteLine("Firmware:      " + id.FirmwareNumber + " " + id.FirmwareVer);
                Console.WriteLine("Connections:   " + string.Join(", ", device.AvailableConnectionTypes.Keys));
                if (!locator.ConnectToDevice(device))
                {
                    Console.WriteLine("Cannot connect");
                    return 1;
                }
                SynchronousResponseReader reply = device.ExecuteTerminalCommand(Args[1]);
                Console.WriteLine(Args[1] + (reply.Success ? "" : " (" + reply.Error + ")"));
                foreach (string line in reply.TerminalResponse) { Console.WriteLine("  " + line); }
                return reply.Success ? 0 : 1;
            }
            finally
            {
                locator.Close();
            }
        }
    }
}
