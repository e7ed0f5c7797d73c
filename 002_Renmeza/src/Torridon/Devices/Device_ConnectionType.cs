using System;
using System.ComponentModel;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// Numeric values may be stored or compared, so keep existing numbers when adding members.
    /// </summary>
    public enum Device_ConnectionType
    {
        /// <summary>
        /// Description text is what is shown to the user, not the member name.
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
        ArrayController = 4

    }

}
