/*
 * Lists the output-mode states RefreshDetailedOutputMode derives from the MODE? and FIXTURE?
 * replies, each with display text in its Description attribute.
 */
using System.ComponentModel;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// The output mode with who set it (TorridonPowerModule.DetailedOutputMode).
    /// </summary>
    public enum OutputModeDetail
    {
        /// <summary>
        /// Set when MODE? gives anything other than 5V, 3V3 or DISABLED, including no reply.
        /// </summary>
        [Description("Unknown")]
        Unknown,

        [Description("5V")]
        Output5V,

        [Description("3V3")]
        Output3V3,

        [Description("5V (set by fixture)")]
        Fixture5V,

        [Description("3V3 (set by fixture)")]
        Fixture3V3,

        [Description("Disabled: select 5V or 3V3")]
        Disabled
    }
}
