/*
 * Carries the data of one connections-changed notification: the module and the scan that saw it
 * are fixed at construction, while the added and lost lists start empty and are filled through
 * ConnectionAdded and ConnectionLost.
 */
using System;
using System.Collections.Generic;

namespace Renmeza.Torridon.Devices
{
    /// <summary>
    /// The module whose connections changed, the scan that saw it, and the connections added or
    /// lost.
    /// </summary>
    public class ConnectionsChangedEventArgs : EventArgs
    {
        public ConnectionsChangedEventArgs(AttachedDevice Device, int ScanId)
        {
            this.Device = Device;
            this.ScanId = ScanId;
            AddedConnections = new List<EnumeratedDeviceTarget>();
            LostConnections = new List<EnumeratedDeviceTarget>();
        }

        public AttachedDevice Device { get; private set; }
        public int ScanId { get; private set; }
        public List<EnumeratedDeviceTarget> AddedConnections { get; private set; }
        public List<EnumeratedDeviceTarget> LostConnections { get; private set; }

        /// <summary>
        /// Appends without a duplicate check, so a target reported twice is listed twice.
        /// </summary>
        public void ConnectionAdded(EnumeratedDeviceTarget Target)
        {
            AddedConnections.Add(Target);
        }

        public void ConnectionLost(EnumeratedDeviceTarget Target)
        {
            LostConnections.Add(Target);
        }
    }
}
