/*
 * Lists USB connection kinds with display texts; None is 4, so an unset value reads as
 * DirectWinUsb.
 */
using System.ComponentModel;

namespace Renmeza.Torridon.Devices
{
    public enum Usb_ConnectionType
    {
        [Description("Direct")]
        DirectWinUsb = 0,

        [Description("Terminal")]
        TerminalWinUsb = 1,

        [Description("4550 Boot")]
        UsbBoot4550 = 2,

        [Description("87J50 Boot")]
        UsbBoot87J50 = 3,

        [Description("None")]
        None = 4

    }

}
