using Renmeza.Torridon.Terminal;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// One way to reach a module: the transport and the path (USB device path, COM port, IP
    /// address, or the port of an array controller) that AttachedDevice opens.
    /// </summary>
    public class EnumeratedDeviceTarget
    {
        public enum CommsType
        {
            None = 0,
            Usb = 1,
            Serial = 2,
            Rest = 3,
            Tcp = 4,
            Telnet = 5,
            ArrayController = 6
        }

        public CommsType DeviceComms { get; set; }
        /// <summary>
        /// The path of whichever transport this is (the same text as UsbPath, SerialPort or
        /// EthernetPath).
        /// </summary>
        public string DevicePath { get; set; }
        public string UsbPath { get; set; }
        public string SerialPort { get; set; }
        public string EthernetPath { get; set; }
        /// <summary>
        /// TCP port from a UDP identity packet; null means the terminal's usual port.
        /// </summary>
        public string TcpPort { get; set; }
        /// <summary>
        /// Telnet port from a UDP identity packet; null means port 23.
        /// </summary>
        public string TelnetPort { get; set; }
        /// <summary>
        /// The port of the array controller that this module hangs off.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// The scan counter of its transport when this target was last seen.
        /// </summary>
        public int LastScanDetected { get; set; }
        /// <summary>
        /// Open parameters for a ReST target (user access control).
        /// </summary>
        public OpenParameters openParameters { get; set; }
    }
}
