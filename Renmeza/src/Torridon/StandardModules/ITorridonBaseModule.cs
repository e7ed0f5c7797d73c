using Renmeza.Torridon.Devices;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// A module program screens drive, on its connected device.
    /// </summary>
    public interface ITorridonBaseModule
    {
        AttachedDevice Device { get; }

        /// <summary>
        /// While true, nothing is sent to the device.
        /// </summary>
        bool DemoMode { get; set; }
    }
}
