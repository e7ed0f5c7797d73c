namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// One FPGA of a module: its number (null when the module gave only a version) and version.
    /// </summary>
    public class FpgaIdentity
    {
        public string FpgaNumber { get; set; }
        public FpgaVersionNumber FpgaVersion { get; set; }
    }
}
