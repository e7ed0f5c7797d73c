using System;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// An FPGA version such as "1.2" or "1.2.3". A text that is not such a version throws
    /// (callers fall back to "0.0").
    /// </summary>
    public class FpgaVersionNumber
    {
        private readonly Version mVersion;

        public FpgaVersionNumber(string Version)
        {
            mVersion = System.Version.Parse(Version.Trim());
        }

        public override string ToString()
        {
            return mVersion.ToString();
        }
    }
}
