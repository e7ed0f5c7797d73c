using System.Linq;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// Names the devices whose USB identify or boot string gives only a part or firmware number.
    /// The table holds one row per such device, and only the one the code names (the old-style
    /// identify reply "RM1107 Torridon PCIe FC"); the look-ups return null for any other.
    /// </summary>
    public static class LegacyIdentity
    {
        private static readonly LegacyDeviceIdentity[] mDevices = new LegacyDeviceIdentity[] {
            new LegacyDeviceIdentity("RM1107", null, "Torridon PCIe FC", "Torridon System")
        };

        public static LegacyDeviceIdentity IdentifyFromDevicePartNumber(string PartNumber)
        {
            return mDevices.FirstOrDefault(d => d.PartNumber == PartNumber);
        }

        public static LegacyDeviceIdentity IdentifyFromDeviceFwNumber(string FwNumber)
        {
            return mDevices.FirstOrDefault(d => d.FirmwareNumber == FwNumber);
        }
    }

    /// <summary>
    /// One row of the legacy table.
    /// </summary>
    public class LegacyDeviceIdentity
    {
        public LegacyDeviceIdentity(string PartNumber, string FirmwareNumber, string DeviceName, string Family)
        {
            this.PartNumber = PartNumber;
            this.FirmwareNumber = FirmwareNumber;
            this.DeviceName = DeviceName;
            this.Family = Family;
        }

        public string PartNumber { get; private set; }
        public string FirmwareNumber { get; private set; }
        public string DeviceName { get; private set; }
        public string Family { get; private set; }
    }
}
