/*
 * Holds a USB interface descriptor as nine single-byte fields.
 */
using System.Runtime.InteropServices;

namespace Renmeza.Torridon.WinUsb
{

    /// <summary>
    /// Sequential layout with Pack = 1 keeps the fields in order without padding, making the struct
    /// nine bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct USB_INTERFACE_DESCRIPTOR
    {
        internal byte Length;
        internal byte DescriptorType;
        internal byte InterfaceNumber;
        internal byte AlternateSetting;
        internal byte NumEndpoints;
        internal byte InterfaceClass;
        internal byte InterfaceSubClass;
        internal byte InterfaceProtocol;
        internal byte Interface;
    }


}
