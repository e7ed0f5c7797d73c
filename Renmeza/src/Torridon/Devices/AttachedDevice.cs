using System;
using System.Collections.Generic;
using System.Linq;
using Renmeza.Torridon.Terminal;
using Renmeza.Torridon.WinUsb;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// A module found by LocateDevices: who it is (IdentityInfo), the ways to reach it
    /// (AvailableConnectionTypes, in the preference order) and the connection opened through
    /// DeviceTarget. A target of type None (a module known from a UDP packet) stands for the first
    /// available connection. An array-controller sub-module talks through its ParentDevice's
    /// connection.
    /// </summary>
    public class AttachedDevice
    {
        private OpenParameters mOpenParameters;
        private EnumeratedDeviceTarget mCommsTarget;
        private bool mConnectionOpen;

        public AttachedDevice() : this(null)
        {
        }

        public AttachedDevice(OpenParameters Parameters)
        {
            mOpenParameters = Parameters;
            ConnectionSignature = new ConnectionSignature();
            IdentificationErrors = new List<string>();
            AvailableConnectionTypes = new Dictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget>();
        }

        public EnumeratedDeviceTarget DeviceTarget { get; set; }
        public ConnectionSignature ConnectionSignature { get; private set; }
        public DeviceIdentity IdentityInfo { get; set; }
        public List<string> IdentificationErrors { get; private set; }
        public Dictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> AvailableConnectionTypes { get; set; }
        public Usb_ConnectionType UsbConnectionType { get; set; }
        public uint UsbTimeout { get; set; }
        public uint SerialTimeout { get; set; }
        public uint LanTimeout { get; set; }
        /// <summary>
        /// The WinUSB device of a USB connection.
        /// </summary>
        public WinUsbDevice UsbComms { get; private set; }
        /// <summary>
        /// The terminal of the open connection; null for a USB device without a terminal.
        /// </summary>
        public ITerminalComms TerminalComms { get; set; }
        public bool IsMultiMode { get; set; }
        public bool MultiModeBootLoadRequested { get; set; }
        public bool IsController { get; set; }
        public bool HasBeenScannedForSubDevices { get; set; }
        public AttachedDevice ParentDevice { get; set; }
        public int NumberOfSubDevices { get; set; }
        public bool SupportsStreaming { get; private set; }
        /// <summary>
        /// Set when a terminal command timed out; the user of the device clears it.
        /// </summary>
        public bool TimeoutHasBeenFlagged { get; set; }

        public bool IsControllerSubDevice
        {
            get { return AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.ArrayController); }
        }

        public bool IsEnclosure
        {
            get { return this is AttachedEnclosure; }
        }

        /// <summary>
        /// Open while the connection was opened and not closed, and its terminal (if any) is open:
        /// an array controller's terminal is closed under it when its last sub-module closes.
        /// </summary>
        public bool ConnectionOpen
        {
            get { return mConnectionOpen && (TerminalComms == null || TerminalComms.IsPortOpen); }
            set { mConnectionOpen = value; }
        }

        public Device_ConnectionType ConnectionType
        {
            get
            {
                EnumeratedDeviceTarget target = ConnectionTarget();
                if (target == null) { return Device_ConnectionType.None; }
                switch (target.DeviceComms)
                {
                    case EnumeratedDeviceTarget.CommsType.Usb:
                        return UsbConnectionType == Usb_ConnectionType.TerminalWinUsb ? Device_ConnectionType.Terminal_OverUsb : Device_ConnectionType.Usb;
                    case EnumeratedDeviceTarget.CommsType.Serial:
                        return Device_ConnectionType.Terminal_OverSerial;
                    case EnumeratedDeviceTarget.CommsType.Rest:
                    case EnumeratedDeviceTarget.CommsType.Tcp:
                    case EnumeratedDeviceTarget.CommsType.Telnet:
                        return Device_ConnectionType.Terminal_OverEthernet;
                    case EnumeratedDeviceTarget.CommsType.ArrayController:
                        return Device_ConnectionType.Terminal_OverArray;
                }
                return Device_ConnectionType.None;
            }
        }

        public void EnableStreamingMode()
        {
            SupportsStreaming = true;
        }

        public void AddFormOfCommunication(EnumeratedDeviceTarget Target)
        {
            AvailableConnectionTypes[Target.DeviceComms] = Target;
        }

        /// <summary>
        /// A device that loses the connection it uses goes on with its first remaining one.
        /// </summary>
        public void RemoveFormOfCommunication(EnumeratedDeviceTarget Target)
        {
            AvailableConnectionTypes.Remove(Target.DeviceComms);
            if (DeviceTarget == Target && AvailableConnectionTypes.Count > 0)
            {
                DeviceTarget = AvailableConnectionTypes.Values.First();
            }
        }

        /// <summary>
        /// Opens a connection of the target's kind and checks that the module answers (a USB
        /// device: that it opens), then closes it; the device's own connection and list of
        /// connections are left as they are. LocateDevices also asks with targets of every kind in
        /// the preference order made from an IP address: those without their own path are false.
        /// </summary>
        public bool ConnectionExists(EnumeratedDeviceTarget Target)
        {
            ITerminalComms comms = CreateTerminalComms(Target);
            if (comms == null) { return false; }
            try
            {
                return comms.OpenPort() && (Target.DeviceComms == EnumeratedDeviceTarget.CommsType.Usb || comms.CheckComms());
            }
            finally
            {
                comms.Close();
            }
        }

        /// <summary>
        /// Opens the connection DeviceTarget names. The comms object is kept while the target stays
        /// the same, so sub-modules keep talking through the one terminal of their controller.
        /// </summary>
        public bool OpenConnection()
        {
            EnumeratedDeviceTarget target = ConnectionTarget();
            if (target == null) { return false; }
            DeviceTarget = target;
            if (target != mCommsTarget)
            {
                CloseConnection();
                UsbComms = null;
                TerminalComms = null;
                if (target.DeviceComms == EnumeratedDeviceTarget.CommsType.Usb)
                {
                    UsbComms = new WinUsbDevice(target.UsbPath, UsbTimeout);
                    if (UsbConnectionType == Usb_ConnectionType.TerminalWinUsb)
                    {
                        TerminalComms = new Renmeza.Torridon.Terminal.UsbComms(UsbComms, UsbTimeout);
                    }
                }
                else
                {
                    TerminalComms = CreateTerminalComms(target);
                    if (TerminalComms == null) { return false; }
                }
                mCommsTarget = target;
            }
            if (UsbComms != null && !UsbComms.IsOpen && !UsbComms.Open()) { return false; }
            if (TerminalComms != null && !TerminalComms.IsPortOpen && !TerminalComms.OpenPort()) { return false; }
            mConnectionOpen = true;
            return true;
        }

        public void CloseConnection()
        {
            if (TerminalComms != null) { TerminalComms.Close(); }
            if (UsbComms != null) { UsbComms.Close(); }
            mConnectionOpen = false;
        }

        /// <summary>
        /// Runs one command over the terminal. A reply that timed out sets TimeoutHasBeenFlagged.
        /// </summary>
        public SynchronousResponseReader ExecuteTerminalCommand(string Command)
        {
            if (TerminalComms == null)
            {
                return new SynchronousResponseReader(null, "NOT CONNECTED");
            }
            SynchronousResponseReader response = TerminalComms.RunCommand(Command);
            if (response.Error == "TIMEOUT")
            {
                TimeoutHasBeenFlagged = true;
            }
            return response;
        }

        private EnumeratedDeviceTarget ConnectionTarget()
        {
            if (DeviceTarget == null || DeviceTarget.DeviceComms == EnumeratedDeviceTarget.CommsType.None)
            {
                return AvailableConnectionTypes.Values.FirstOrDefault();
            }
            return DeviceTarget;
        }

        /// <summary>
        /// The terminal for a target: TCP on the port the target gives (else the terminal's usual
        /// one), Telnet on its port or 23, a sub-module through its controller's terminal with the
        /// target's Address as the port (null without a controller). OpenConnection opens USB
        /// itself; a USB target here is only checked by ConnectionExists.
        /// </summary>
        private ITerminalComms CreateTerminalComms(EnumeratedDeviceTarget Target)
        {
            int port;
            switch (Target.DeviceComms)
            {
                case EnumeratedDeviceTarget.CommsType.Usb:
                    return new Renmeza.Torridon.Terminal.UsbComms(new WinUsbDevice(Target.UsbPath, UsbTimeout), UsbTimeout);
                case EnumeratedDeviceTarget.CommsType.Serial:
                    return new UsartComms(Target.SerialPort, false, SerialTimeout);
                case EnumeratedDeviceTarget.CommsType.Rest:
                    return new RestComms(Target.EthernetPath, LanTimeout, Target.openParameters ?? mOpenParameters);
                case EnumeratedDeviceTarget.CommsType.Tcp:
                    if (!int.TryParse(Target.TcpPort, out port)) { port = -1; }
                    return new TCPComms(Target.EthernetPath, port, LanTimeout);
                case EnumeratedDeviceTarget.CommsType.Telnet:
                    if (!int.TryParse(Target.TelnetPort, out port)) { port = 23; }
                    return new TelnetComms(Target.EthernetPath, port, LanTimeout);
                case EnumeratedDeviceTarget.CommsType.ArrayController:
                    if (ParentDevice == null || (ParentDevice.TerminalComms == null && !ParentDevice.OpenConnection())) { return null; }
                    return new IntermediaryArrayComms(ParentDevice.TerminalComms, Target.Address);
            }
            return null;
        }
    }
}
