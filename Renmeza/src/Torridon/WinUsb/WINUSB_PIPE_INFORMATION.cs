using System.Runtime.InteropServices;

namespace Renmeza.Torridon.WinUsb
{
    /// <summary>
    /// Natural alignment, as in the native struct: 4 + 1 (+1 padding) + 2 + 1 (+3 padding) = 12 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINUSB_PIPE_INFORMATION
    {
        internal USBD_PIPE_TYPE PipeType;
        internal byte PipeId;
        internal ushort MaximumPacketSize;  // Maximum packet size for this pipe
        internal byte Interval;             // Polling interval in ms if this is interrupt pipe
    }
}
