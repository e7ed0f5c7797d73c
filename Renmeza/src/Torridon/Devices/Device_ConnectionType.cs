/*
 * Lists device connection kinds, each with a display text in its Description attribute.
 */
using System;
using System.ComponentModel;

namespace Renmeza.Torridon.Devices
{
    public enum Device_ConnectionType
    {
        /// <summary>
        /// As 0, None is the default value of this type.
        /// </summary>
        [Description("None")]
        None = 0,

        [Description("USB")]
        Usb = 1,

        [Description("Serial")]
        Serial = 2,

        [Description("Ethernet")]
        Ethernet = 3,

        [Description("Array Controller")]
        ArrayController = 4,

        /// <summary>
        /// Values 5 to 8 are a terminal over transports 1 to 4, in the same order.
        /// </summary>
        [Description("Terminal over USB")]
        Terminal_OverUsb = 5,

        [Description("Terminal over Serial")]
        Terminal_OverSerial = 6,

        [Description("Terminal over Ethernet")]
        Terminal_OverEthernet = 7,

        [Description("Terminal over Array Controller")]
        Terminal_OverArray = 8

    }

}
