namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// Where a module was seen: the paths by which it was found and its MAC address.
    /// </summary>
    public class ConnectionSignature
    {
        public string UsbPort { get; set; }
        public string SerialPort { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public string ArrayPort { get; set; }
        public ConnectionSignature ControllerIdentity { get; set; }

        /// <summary>
        /// Takes every value that Other has set.
        /// </summary>
        public void Merge(ConnectionSignature Other)
        {
            if (Other == null || Other == this) { return; }
            if (Other.UsbPort != null) { UsbPort = Other.UsbPort; }
            if (Other.SerialPort != null) { SerialPort = Other.SerialPort; }
            if (Other.IpAddress != null) { IpAddress = Other.IpAddress; }
            if (Other.MacAddress != null) { MacAddress = Other.MacAddress; }
            if (Other.ArrayPort != null) { ArrayPort = Other.ArrayPort; }
            if (Other.ControllerIdentity != null) { ControllerIdentity = Other.ControllerIdentity; }
        }
    }
}
