namespace Renmeza.Torridon.BinaryCommands
{
    //Declaration of listing possible action command types
    public enum CmdRunActions : byte
    {
        HOT_SWAP = 0,

        FPGA_UPDATE = 1,

        FPGA_ABORT = 2,

    }

    /// <summary>
    /// Values are grouped by high nibble: 0x1x command and argument errors, 0x2x hardware, 0x3x
    /// software, 0x4x action faults.
    /// </summary>
    public enum CmdErrorReturn : byte
    {
        /// <summary>
        /// Zero means success, so a zeroed reply byte reads as no error.
        /// </summary>
        NONE = (byte)0x00,
        BAD_COMMAND = (byte)0x11,
        EXTRA_ARG = (byte)0x12,
        MISSING_ARG = (byte)0x13,
        HEX_ARG = (byte)0x14,
        BAD_ARG = (byte)0x15,
        HARDWARE = (byte)0x20,
        HW_NOT_PRESENT = (byte)0x21,
        MEAS_NOT_AVAILABLE = (byte)0x22,
        WRITE_VERIFY = (byte)0x23,
        NO_RESPONSE = (byte)0x24,
        SOFTWARE = (byte)0x30,
        SW_BOOT_VERSION = (byte)0x31,
        ACTION = (byte)0x40,
        ACTION_CHANGE = (byte)0x41
    }

    public enum CmdDevRequests : byte
    {
        JTAG_REQ_DATA = (byte)0x00,
        JTAG_REQ_ALGO = (byte)0x01,
        DEV_EXIT_MASTER = (byte)0x02
    }

}
