using Renmeza.Torridon.Terminal;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// What LocateDevices passes to every connection it opens. Without open parameters no ReST
    /// connection is ever found.
    /// </summary>
    public class LocateParameters
    {
        public OpenParameters openParameters { get; set; }
    }
}
