using System.Runtime.InteropServices;

namespace Renmeza.Torridon.WinUsb
{
    /// <summary>
    /// Pack = 1 removes padding, giving 4 + 1 + 2 + 1 = 8 bytes for interop.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct WINUSB_PIPE_INFORMATION
    {
        internal USBD_PIPE_TYPE PipeType;
        internal byte PipeId;
        internal ushort MaximumPacketSize;  // Maximum packet size for this pipe
        internal byte Interval;             // Polling interval in ms if this is interrupt pipe
    }
}
