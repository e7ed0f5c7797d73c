/*
 * Lists Ethernet protocols with display texts; None is 3, so an unset value reads as Rest.
 */
using System.ComponentModel;

namespace Renmeza.Torridon.Devices
{
    public enum Ethernet_ConnectionType
    {
        [Description("ReST")]
        Rest = 0,

        [Description("TCP")]
        Tcp = 1,

        [Description("Telnet")]
        Telnet = 2,

        [Description("None")]
        None = 3
    }

}
