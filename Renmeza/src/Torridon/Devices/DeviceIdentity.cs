using System;
using System.Collections.Generic;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// What a module says about itself, from *IDN? and *SERIAL? over its terminal, from a UDP
    /// identity packet, or from its USB identify string. Two identities are equal when they name
    /// the same module, that is when their serial numbers are the same (and not null).
    /// </summary>
    public class DeviceIdentity
    {
        /// <summary>
        /// A field, not a property: the legacy USB parse reads it with Decimal.TryParse(..., out).
        /// </summary>
        public decimal BootloaderVer;

        public DeviceIdentity()
        {
            FpgaNumbers = new List<FpgaIdentity>();
        }

        public string SerialNumber { get; set; }
        /// <summary>
        /// The Serial# line of *IDN?. Used as the serial number when *SERIAL? cannot be run.
        /// </summary>
        public string IDNSerialNumber { get; set; }
        public string Family { get; set; }
        public string Name { get; set; }
        public string PartNumber { get; set; }
        public string FirmwareNumber { get; set; }
        public decimal FirmwareVer { get; set; }
        public string BootloaderNumber { get; set; }
        public string ImageFirmwareNumber { get; set; }
        /// <summary>
        /// -1 when the Image line of *IDN? could not be split into number and version.
        /// </summary>
        public decimal ImageFirmwareVer { get; set; }
        public bool BootLoaderWasRequested { get; set; }
        public List<FpgaIdentity> FpgaNumbers { get; private set; }
        public string NetBios { get; set; }
        public string EnclosureSerialNumber { get; set; }
        public string EnclosurePosition { get; set; }
        public string Alias { get; set; }
        public bool HasBeenIdentified { get; set; }

        /// <summary>
        /// The serial number shown to the user and used as the module's key: the *SERIAL? (or
        /// UDP, or USB) serial number, or the *IDN? Serial# when that is all there is.
        /// </summary>
        public string PrimarySerialNumber
        {
            get { return String.IsNullOrEmpty(SerialNumber) ? IDNSerialNumber : SerialNumber; }
        }

        /// <summary>
        /// True for a module that sits in a multi-module enclosure, i.e. one that reported the
        /// serial number of its enclosure.
        /// </summary>
        public bool PartOfMultiDeviceEnclosure
        {
            get { return !String.IsNullOrEmpty(EnclosureSerialNumber); }
        }

        /// <summary>
        /// Splits the *IDN? "Enclosure#" value "enclosure serial number,position" at its first ','.
        /// Without a ',' the whole value is the enclosure serial number and the position is "".
        /// </summary>
        public void CalculateEnclosureSerialNumberAndPosition(string EnclosureField)
        {
            int index = EnclosureField.IndexOf(',');
            if (index == -1)
            {
                EnclosureSerialNumber = EnclosureField;
                EnclosurePosition = "";
            }
            else
            {
                EnclosureSerialNumber = EnclosureField.Substring(0, index).Trim();
                EnclosurePosition = EnclosureField.Substring(index + 1).Trim();
            }
        }

        /// <summary>
        /// Keeps a part number the module gave (*IDN? Part#); otherwise takes it from the serial
        /// number, which is the part number followed by '-' and a number: QTL940-08-383 and
        /// 940-08-383 are both part QTL940-08 (a number without its leading 'Q' gets "QTL", as in
        /// the USB identify parse). Returns false when there is neither.
        /// </summary>
        public bool CalculatePartNumber()
        {
            if (!String.IsNullOrEmpty(PartNumber)) { return true; }
            string serial = String.IsNullOrEmpty(IDNSerialNumber) ? SerialNumber : IDNSerialNumber;
            if (serial == null) { return false; }
            int index = serial.LastIndexOf('-');
            if (index < 1) { return false; }
            PartNumber = (serial[0] == 'Q' ? "" : "QTL") + serial.Substring(0, index);
            return true;
        }

        /// <summary>
        /// Takes every value that Other knows and this identity does not, or knows anew.
        /// </summary>
        public void Merge(DeviceIdentity Other)
        {
            if (Other == null || Other == this) { return; }
            if (Other.SerialNumber != null) { SerialNumber = Other.SerialNumber; }
            if (Other.IDNSerialNumber != null) { IDNSerialNumber = Other.IDNSerialNumber; }
            if (Other.Family != null) { Family = Other.Family; }
            if (Other.Name != null) { Name = Other.Name; }
            if (Other.PartNumber != null) { PartNumber = Other.PartNumber; }
            if (Other.FirmwareNumber != null)
            {
                FirmwareNumber = Other.FirmwareNumber;
                FirmwareVer = Other.FirmwareVer;
            }
            if (Other.BootloaderNumber != null)
            {
                BootloaderNumber = Other.BootloaderNumber;
                BootloaderVer = Other.BootloaderVer;
            }
            if (Other.ImageFirmwareNumber != null)
            {
                ImageFirmwareNumber = Other.ImageFirmwareNumber;
                ImageFirmwareVer = Other.ImageFirmwareVer;
            }
            if (Other.FpgaNumbers.Count > 0)
            {
                FpgaNumbers.Clear();
                FpgaNumbers.AddRange(Other.FpgaNumbers);
            }
            if (Other.NetBios != null) { NetBios = Other.NetBios; }
            if (Other.EnclosureSerialNumber != null) { EnclosureSerialNumber = Other.EnclosureSerialNumber; }
            if (Other.EnclosurePosition != null) { EnclosurePosition = Other.EnclosurePosition; }
            if (Other.Alias != null) { Alias = Other.Alias; }
            BootLoaderWasRequested = BootLoaderWasRequested || Other.BootLoaderWasRequested;
            HasBeenIdentified = HasBeenIdentified || Other.HasBeenIdentified;
        }

        public bool Equals(DeviceIdentity Other)
        {
            if (ReferenceEquals(this, Other)) { return true; }
            return Other != null && SerialNumber != null && SerialNumber == Other.SerialNumber;
        }

        public override bool Equals(object Other)
        {
            return Equals(Other as DeviceIdentity);
        }

        public override int GetHashCode()
        {
            return SerialNumber == null ? 0 : SerialNumber.GetHashCode();
        }
    }
}
