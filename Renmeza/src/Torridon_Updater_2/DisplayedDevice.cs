/*
 * Wraps an attached device for display, labelling it by part number, else firmware number with an
 * "FW:" prefix, else "BLANK", and passes a multi-mode boot-load request flag straight through to
 * the device.
 */
namespace Torridon_Updater_2
{
	internal class DisplayedDevice
	{
		private Renmeza.Torridon.Devices.AttachedDevice mDevice;
		internal DisplayedDevice(Renmeza.Torridon.Devices.AttachedDevice Device)
		{
			this.mDevice = Device;
		}
		public override string ToString()
		{
			string label = this.mDevice.IdentityInfo.PartNumber;
			// The value "NOT_PRESENT" counts as missing, like null, so a device with no part
			// number but firmware "A1" shows as "FW:A1".
			if (label == null || label == "NOT_PRESENT")
			{
				label = this.mDevice.IdentityInfo.FirmwareNumber;
				if (label == null || label == "NOT_PRESENT")
				{
					label = "BLANK";
				}
				else
				{
					label = "FW:" + label;
				}
			}
			return label;
		}
		public void setBLRequested(bool value)
		{
			// Writes directly to the wrapped device.
			this.mDevice.MultiModeBootLoadRequested = value;
		}
		public Renmeza.Torridon.Devices.AttachedDevice Device
		{
			get
			{
				return this.mDevice;
			}
		}
	}
}
