/*
 * Declares byte-sized codes for run actions, command error results and device requests, so each
 * value fits in one byte.
 */
namespace Renmeza.Torridon.BinaryCommands
{
    //Declaration of listing possible action command types
    public enum CmdRunActions : byte
    {
        HOT_SWAP = 0,

        FPGA_UPDATE = 1,

        FPGA_ABORT = 2,

    }

    public enum CmdErrorReturn : byte
    {
        NONE = 0x00,
        /// <summary>
        /// Error codes are grouped by their high hex digit: 0x1_ for command and argument faults,
        /// 0x2_ for hardware, 0x3_ for software and 0x4_ for actions.
        /// </summary>
        BAD_COMMAND = 0x11,
        EXTRA_ARG = 0x12,
        MISSING_ARG = 0x13,
        HEX_ARG = 0x14,
        BAD_ARG = 0x15,
        HARDWARE = 0x20,
        HW_NOT_PRESENT = 0x21,
        MEAS_NOT_AVAILABLE = 0x22,
        WRITE_VERIFY = 0x23,
        NO_RESPONSE = 0x24,
        SOFTWARE = 0x30,
        SW_BOOT_VERSION = 0x31,
        ACTION = 0x40,
        ACTION_CHANGE = 0x41
    }

    public enum CmdDevRequests : byte
    {
        JTAG_REQ_DATA = 0x00,
        JTAG_REQ_ALGO = 0x01,
        DEV_EXIT_MASTER = 0x02
    }

}
