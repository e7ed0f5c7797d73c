namespace Renmeza.Torridon.BinaryCommands
{
    /// <summary>
    /// The binary command channel of a Torridon device over its WinUSB bulk pipes (the layout is
    /// defined here once).
    /// A packet, both ways: byte 0 the command code, byte 1 zero, bytes 2-3 the length of the body
    /// that follows (little-endian), then the body. Host to device, the body holds the arguments
    /// (ints in the host's little-endian order, as BitConverter writes them). The device answers
    /// every command with one packet that echoes the command code; its body starts with a status
    /// byte (CmdErrorReturn, NONE = success) at byte 4, followed by the reply data from byte 5.
    /// </summary>
    internal static class BinaryPacket
    {
        internal const int HeaderSize = 4;
        internal const int StatusIndex = 4;
        internal const int DataIndex = 5;

        /// <summary>
        /// A device request: status, request (CmdDevRequests) at 5, address at 6-9, size at 10-13.
        /// </summary>
        internal const int RequestLength = 14;

        /// <summary>
        /// Lock-in-boot command of the 4550 bootloader, sent in that bootloader's own 5-byte
        /// command form (command byte, four zero bytes) as IdentifyTorridonBin4550Boot does.
        /// </summary>
        internal const byte Boot4550LockInBoot = 0x0A;

        internal static bool IsOk(byte[] Reply)
        {
            return Reply != null && Reply[StatusIndex] == (byte)CmdErrorReturn.NONE;
        }
    }

    internal enum CmdBinaryCommand : byte
    {
        LOCK_USB_MODE = 0x01,
        LOCK_USB_MODE_STREAM = 0x02,
        UNLOCK_USB_MODE = 0x03,
        /// <summary>Reply data: one byte, non-zero when the device has a terminal.</summary>
        HAS_TERMINAL = 0x04,
        /// <summary>Reply data: the identity string in ASCII.</summary>
        IDENTIFY = 0x05,
        /// <summary>Arguments: the action (CmdRunActions); FPGA_UPDATE adds algo size and data size (int32 each).</summary>
        RUN_ACTION = 0x06,
        /// <summary>Reply: the status alone when no request is pending, else a whole device request.</summary>
        GET_DEVICE_REQUEST = 0x07,
        /// <summary>Arguments: a chunk of the JTAG algo / data.</summary>
        JTAG_ALGO = 0x08,
        JTAG_DATA = 0x09,
        /// <summary>Arguments: ASCII text for the terminal (a command line ended by CR LF).</summary>
        TERMINAL_WRITE = 0x0A,
        /// <summary>Reply data: the ASCII terminal output since the last read, possibly none.</summary>
        TERMINAL_READ = 0x0B
    }
}
