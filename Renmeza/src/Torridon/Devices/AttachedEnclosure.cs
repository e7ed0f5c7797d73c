namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// A multi-module enclosure, listed above its modules. It is known only through a module
    /// that reported the enclosure's serial number, and has no connection of its own.
    /// </summary>
    public class AttachedEnclosure : AttachedDevice
    {
        public AttachedEnclosure(AttachedDevice Member) : base()
        {
            IdentityInfo = new DeviceIdentity();
            IdentityInfo.SerialNumber = Member.IdentityInfo.EnclosureSerialNumber;
            IdentityInfo.Family = Member.IdentityInfo.Family;
            IdentityInfo.Name = "Enclosure";
            IdentityInfo.CalculatePartNumber();
        }
    }
}
