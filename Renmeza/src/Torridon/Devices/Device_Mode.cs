/*
 * Lists device modes with display texts; an unset value is 0, which is BootloaderMode.
 */
using System.ComponentModel;

namespace Renmeza.Torridon.Devices
{
    public enum Device_Mode
    {
        [Description("Bootload")]
        BootloaderMode = 0,

        [Description("Run")]
        RunMode = 1,

        [Description("None")]
        None = 2
    }

}
