/*
 * Finds modules attached over USB, serial ports, Ethernet (REST, TCP, Telnet and UDP discovery
 * replies) and behind array controllers, and keeps an ordered list of them with the connections
 * each can use. Every scan runs on a BackgroundWorker, and the workers, the UDP receive callback
 * and sub-device scans only push candidates into a concurrent queue. A 100 ms timer drains that
 * queue into DeviceDiscovered, which merges a candidate into a known device or inserts it beside
 * its parent, then raises events on pool threads. Vanished paths go through DeviceConnectionLost
 * and TryRemoveConnection, and per-serial-number monitors serialise module conversations during
 * identification and probing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;

using Renmeza.Torridon.Terminal;
using Renmeza.Torridon.WinUsb;

namespace Renmeza.Torridon.Devices {
    /// <summary>
    /// Callers start scans with ScanForDevices, SearchForDeviceAtIpAddress or
    /// SearchForControllerSubDevices, each of which returns a scan ID. Progress is read through
    /// GetStatusOfScan and ScanJustCompleted, and results through AttachedDevices and the events.
    /// Close stops everything and closes the connections still held.
    /// </summary>
    public class LocateDevices {
        /// <summary>
        /// Shared by three events with different senders: NewDeviceWasDiscovered and
        /// DeviceWasRemoved pass the affected device as sender, while DeviceConnectionsWereChanged
        /// passes this LocateDevices instance. All of them are raised through BeginInvoke, so
        /// handlers run on pool threads, not on the thread that started the scan.
        /// </summary>
        public delegate void DeviceConnectionChangedHandler(object sender, ConnectionsChangedEventArgs e);
        //Events for Device Connections(/Connections Lost) and completion of Scans
        public event DeviceConnectionChangedHandler NewDeviceWasDiscovered;
        /// <summary>
        /// Raised when a known device gains connection types in DeviceDiscovered, or when it loses
        /// one in TryRemoveConnection but keeps at least one other.
        /// </summary>
        public event DeviceConnectionChangedHandler DeviceConnectionsWereChanged;
        /// <summary>
        /// Raised once the last connection of a device is gone and it has been taken out of the
        /// attached list. Children removed along with a controller, and an emptied enclosure, get
        /// no event of their own.
        /// </summary>
        public event DeviceConnectionChangedHandler DeviceWasRemoved;
        public event EventHandler ControllerScanComplete;  //Sender: Array Controller,  EventArgs: EventArgs.Empty

        /// <summary>
        /// Ordered so that each child sits after its parent (see FindNewPosition). Written by the
        /// timer thread in DeviceDiscovered and by scan workers through TryRemoveConnection, always
        /// under mAttachedDevicesLock. Readers that need a stable copy use the AttachedDevices
        /// property.
        /// </summary>
        private List<AttachedDevice> mAttachedDevices;
        /// <summary>
        /// Targets that answered a probe but failed identification. Entries are added during scans
        /// and dropped by ClearAllFoundDevices.
        /// </summary>
        private List<EnumeratedDeviceTarget> mFailedTargets;
        /// <summary>
        /// Hand-off queue between the producers (the USB, serial and Ethernet workers,
        /// ScanForSubDevices and UdpPacketRecieved) and the single consumer CheckFoundDevices.
        /// ClearAllFoundDevices swaps in a new instance, so anything still waiting in the old one
        /// is dropped without being closed or listed.
        /// </summary>
        private ConcurrentQueue<AttachedDevice> mFoundDevices;
        /// <summary>
        /// One CR LF terminated record from a UDP discovery reply: the first byte after the line
        /// break is the key and the remaining bytes form the value, as split by
        /// IdentifyEthernetDevice.
        /// </summary>
        private struct UdpLine
        { public byte Key; public string Value; }
        /// <summary>
        /// Every address ever scanned, kept across scans so that ScanForDevices can probe them
        /// again. ClearAllFoundDevices only resets their Connected flags, and
        /// IdentifyEthernetDevice replaces a record outright whenever a UDP reply comes from that
        /// address.
        /// </summary>
        private ConcurrentDictionary<string, IpAddressInfo> mKnownIpAddresses;
        /// <summary>
        /// Per-address record shared by reference between mKnownIpAddresses and the dictionaries
        /// handed to Ethernet scans, so a flag set during a scan is seen through both unless the
        /// stored record has since been replaced.
        /// </summary>
        private class IpAddressInfo
        {
            /// <summary>
            /// Unknown on creation. IdentifyEthernetDevice stores Yes for addresses that answered
            /// UDP, and LocateEthernetDevice stores No after identifying a device by direct
            /// probing; No stops LocateEthernetDevice from trying a unicast UDP query there again.
            /// </summary>
            internal UdpSupported SupportsUdp ;
            /// <summary>
            /// Ethernet connection types that worked at this address, in the order they were found.
            /// LocateEthernetDevice tries only these, in this order, on later scans instead of the
            /// full preference order.
            /// </summary>
            private List<EnumeratedDeviceTarget.CommsType> mConnections ;
            private object ConnectionsLock;
            /// <summary>
            /// True while a listed device is believed to answer at this address.
            /// ScanForEthernetDevices uses it to choose between rechecking a known device and
            /// probing the address from scratch.
            /// </summary>
            internal bool Connected = false;

            internal IpAddressInfo()
            {
                SupportsUdp = UdpSupported.Unknown;
                mConnections = new List<EnumeratedDeviceTarget.CommsType>();
                ConnectionsLock = new object();
            }

            /// <summary>
            /// The lock covers only reading or replacing the list reference. Additions made through
            /// the returned list, as in IdentifyEthernetDevice, run outside it.
            /// </summary>
            internal List<EnumeratedDeviceTarget.CommsType> Connections {
                get { lock (ConnectionsLock) { return mConnections; } }
                set { lock (ConnectionsLock) { mConnections = value; } }
            }
        }
        /// <summary>
        /// Three states so that an address never tried differs from one that was tried and failed:
        /// Unknown and Yes both still allow a unicast UDP attempt, only No rules it out.
        /// </summary>
        private enum UdpSupported
        {
            Unknown = 0,
            Yes = 1,
            No = 2
        }

        /// <summary>
        /// Address to Connected snapshot built when an Ethernet worker completes.
        /// EthernetSearchResults hands it out once and resets it to null, so a second read before
        /// the next Ethernet scan ends gives null.
        /// </summary>
        private Dictionary<string, bool> mEthernetSearchResults = null;
        /// <summary>
        /// Null means every connection type is searched and kept in discovery order. Once set,
        /// scans skip transports missing from it and SortDeviceConnectionTypes drops such
        /// connection types from devices, which can leave a new device with none and so unlisted.
        /// </summary>
        private EnumeratedDeviceTarget.CommsType[] mConnectionPreferenceOrder;
        /// <summary>
        /// Each Start*Scan call makes a fresh worker and stores it here, so these always name the
        /// newest worker. Completion handlers compare their sender with the field to tell whether
        /// they still own the matching in-progress flag.
        /// </summary>
        private BackgroundWorker mUsbScanner, mSerialScanner, mEthernetScanner;
        /// <summary>
        /// One reusable worker per controller, keyed by IdentityInfo.SerialNumber and created on
        /// the first request. Unlike the transport workers, it is never replaced.
        /// </summary>
        private ConcurrentDictionary<string, BackgroundWorker> mArrayControllerScanners;
        /// <summary>
        /// Last error per controller, keyed by IdentityInfo.PrimarySerialNumber. Filled by
        /// LocateArraySubTargets and by exceptions out of ScanForSubDevices, and cleared when the
        /// next sub-device scan of that controller starts.
        /// </summary>
        private ConcurrentDictionary<string, string> mArrayControllerScansErrors;
        /// <summary>
        /// Status per scan ID; entries are never removed. TryAdd keeps the first status recorded
        /// for an ID and each completion handler overwrites it, so when one ID covers several
        /// workers the first to finish sets Complete or Cancelled while the others may still run.
        /// </summary>
        private ConcurrentDictionary<int, ScanStautus> mScansProgress;
        /// <summary>
        /// Paths and ports that yielded an identified device. The next scan of the same kind
        /// compares them with what the system now reports, to spot devices that have gone.
        /// </summary>
        private List<string> mKnownUsbPaths, mKnownSerialPorts;
        /// <summary>
        /// mLockedUsbDevices is replaced by each USB scan with the list returned by
        /// FindAttachedDevicesAndPaths.
        /// </summary>
        private List<string> mLockedUsbDevices, mLockedSerialDevices;
        /// <summary>
        /// Bundles the client and remote endpoint so both reach UdpPacketRecieved through
        /// AsyncState. Being a struct, it is boxed as a copy there, so EndReceive writes the
        /// sender's endpoint into that copy and not into mUdp.EP.
        /// </summary>
        private struct UdpState {
            public UdpClient UdpClient;
            public IPEndPoint EP;
        }
        /// <summary>
        /// The broadcast listener. BroadcastUdpDiscoveryMessage and ScanForEthernetDevices close
        /// and null it before each new broadcast, which also ends the receive loop running on the
        /// old client.
        /// </summary>
        private UdpState mUdp;
        /// <summary>
        /// Polls mFoundDevices every 100 ms on a pool thread; scan starts and UDP queries switch it
        /// on.
        /// </summary>
        private System.Timers.Timer mCheckFoundDevicesTimer;
        /// <summary>
        /// These counters and flags are read across threads without a lock, so they are volatile.
        /// Increments such as ++ and -- are still read-modify-write and are not atomic, so the
        /// UDP packet count, changed by concurrent receive callbacks, uses Interlocked.
        /// </summary>
        private volatile int
            mUsbScanCounter, mSerialScanCounter, mEthernetScanCounter,
            mUdpPacketsBeingProcessed,
            mCurrentScanPriority, mCurrentScanId;
        /// <summary>
        /// Number of running sub-device workers. Changed only under
        /// mArrayControllerScansInProgressLock, but ScanForDevices and StopScans read it without
        /// that lock.
        /// </summary>
        private int mArrayControllerScansInProgress ;
        /// <summary>
        /// Defaults are 1000, 1000 and 3000. Devices built by the USB, serial, Ethernet and UDP
        /// paths copy the values current when they are created, and mLanTimeout also serves as the
        /// UDP socket receive timeout in milliseconds.
        /// </summary>
        private uint mUsbTimeout, mSerialTimeout, mLanTimeout;
        /// <summary>
        /// Set through properties. mForceIdentification makes DeviceDiscovered call IdentifyDevice
        /// on devices not yet identified; mKeepConnectionOpen stops the identify and locate methods
        /// from closing connections; mUdpEnabled gates all UDP discovery and mUdpBroadcastEnabled
        /// additionally gates broadcasts.
        /// </summary>
        private bool
                mForceIdentification, mKeepConnectionOpen, mSupportsStreamMode,
                mUdpEnabled, mUdpBroadcastEnabled;
        /// <summary>
        /// mScanCancelled is set by StopScans, cleared by each Start*Scan and read-and-cleared by
        /// ScanWasCancelled. mUdpBroadcastWorking turns true on the first received broadcast reply
        /// and nothing here resets it. mScanInProgress is set by every worker start and cleared
        /// only by ScanJustCompleted.
        /// </summary>
        private volatile bool
                mScanCancelled, mLockInBoot, mUdpBroadcastWorking,
                mDeviceBeingProcessed,
                mUsbScanInProgress, mSerialScanInProgress, mEthernetScanInProgress, mUdpScanInProgress, mScanInProgress;
        /// <summary>
        /// mAttachedDevicesLock is taken again on the same thread by nested calls such as
        /// DeviceDiscovered to InsertDevice to FindNewPosition to FindChildren, which works because
        /// Monitor locks are re-entrant. mStartScansLock makes the scan-starting methods run one at
        /// a time.
        /// </summary>
        private object
                mAttachedDevicesLock, mKnownUsbPathsLock, mKnownSerialPortsLock, mFailedTargetsLock,
                mUdpIdentitfyLock, mSerialLock, mPingLock, mArrayControllerScansInProgressLock, mStartScansLock;
        /// <summary>
        /// Scoped guard for talking to modules, always used in a using block. With a serial number
        /// it holds the generic lock and then that module's lock; with null it holds the generic
        /// lock and briefly enters and leaves every module lock. Because each module-lock holder
        /// also holds the generic lock, guards in the process run one at a time whatever serial
        /// number they name.
        /// </summary>
        public class LockDeviceCommunications : IDisposable
        {
            /// <summary>
            /// Static, so all LocateDevices instances share one set; Initialise, called from every
            /// LocateDevices constructor, replaces these collections.
            /// </summary>
            private static ConcurrentDictionary<string, object> mCommunicationLocks ;
            private static List<string> mLockLog;
            /// <summary>
            /// Serialises additions to mLockLog, a running record of every enter and release tagged
            /// with the caller's descriptor; entries are only ever appended.
            /// </summary>
            private static object mLogLock;
            /// <summary>
            /// mSerialNumberInLock stays null on the generic-only path, which tells Dispose to
            /// release just one lock.
            /// </summary>
            private string mSerialNumberInLock, mDescriptor;

            /// <summary>
            /// Must run before the first guard is built, since the constructor indexes the ""
            /// entry; LocateDevices.Initialise calls it.
            /// </summary>
            internal static void Initialise()
            {
                mCommunicationLocks = new ConcurrentDictionary<string, object>();
                mCommunicationLocks.TryAdd("", new object());  //Generic Lock, where we don't know the module
                mLockLog = new List<string>();
                mLogLock = new object();
            }
            /// <summary>
            /// Always takes the generic lock before any module lock, and Dispose releases in
            /// reverse, so two guards cannot each hold a lock the other is waiting for. Blocks
            /// until the locks are free.
            /// </summary>
            internal LockDeviceCommunications(string SerialNumber, string Descriptor)
            {
                mDescriptor = Descriptor;
                // A known serial number gets its own lock, created on first use with TryAdd so
                // concurrent first callers end up sharing one object.
                if (SerialNumber != null)
                {
                    mCommunicationLocks.TryAdd(SerialNumber, new object());  //Add a lock for this Module if one doesn't already exist

                    Monitor.Enter(mCommunicationLocks[""]);  //Lock the generic lock
                    lock (mLogLock) { mLockLog.Add(mDescriptor + " : Lock(gen)"); }
                    Monitor.Enter(mCommunicationLocks[SerialNumber]);  //Then lock the specific Module
                    lock (mLogLock) { mLockLog.Add(mDescriptor + " : Lock(" + SerialNumber + ")"); }
                }
                else
                {
                    Monitor.Enter(mCommunicationLocks[""]);  //Lock the generic lock
                    lock (mLogLock) { mLockLog.Add(mDescriptor + " : Lock(gen)"); }

                    foreach (var kvp in mCommunicationLocks)  //We don't know which Module we want to talk to, so get all of the locks
                    {
                        if (kvp.Key != "")
                        {
                            // Each module lock is entered and left at once; afterwards only the
                            // generic lock is held, which is why Dispose releases only that one on
                            // this path.
                            Monitor.Enter(kvp.Value);
                            lock (mLogLock) { mLockLog.Add(mDescriptor + " : Lock(" + kvp.Key + ")"); }

                            //We don't need the locks, just to ensure that each of them does/doesn't exist, so immediately release them afterwards
                            Monitor.Exit(kvp.Value);
                            lock (mLogLock) { mLockLog.Add(mDescriptor + " : Release(" + kvp.Key + ")"); }
                        }
                    }
                }

                // Recorded only after every Enter has returned, and read by Dispose to decide
                // which locks to release.
                mSerialNumberInLock = SerialNumber;
            }
            /// <summary>
            /// Must run on the constructing thread, because Monitor.Exit requires the caller to own
            /// the lock; a second Dispose would throw SynchronizationLockException for the same
            /// reason.
            /// </summary>
            public void Dispose()
            {
                if (mSerialNumberInLock != null)
                {
                    //Release the locks in the reverse order that they were gained
                    Monitor.Exit(mCommunicationLocks[mSerialNumberInLock]);
                    lock (mLogLock) { mLockLog.Add(mDescriptor + " : Release(" + mSerialNumberInLock + ")"); }
                    Monitor.Exit(mCommunicationLocks[""]);
                    lock (mLogLock) { mLockLog.Add(mDescriptor + " : Release(gen)"); }
                }
                else  //We have to look for all Modules, so only a single lock was obtained
                {
                    Monitor.Exit(mCommunicationLocks[""]);
                    lock (mLogLock) { mLockLog.Add(mDescriptor + " : Release(gen)"); }
                }
            }
        }

        /// <summary>
        /// Null when built with the parameterless constructor; getOpenParameters then returns null.
        /// </summary>
        private LocateParameters locateParameters;

        /// <summary>
        /// Keeps the parameters whose openParameters are passed to every AttachedDevice built by
        /// the USB, serial and Ethernet paths.
        /// </summary>
        public LocateDevices(LocateParameters lps){
            locateParameters = lps;
            Initialise();
        }
        public LocateDevices() {
            //Default constructor for backwards compatibility, assume QRS
            locateParameters = null;
            Initialise();
        }
        /// <summary>
        /// Resets all state to defaults. The timer is created but not started; scan methods enable
        /// it. The static communication locks are reset too, which affects every other
        /// LocateDevices instance.
        /// </summary>
        private void Initialise() {
            mUsbScanCounter = 0;
            mSerialScanCounter = 0;
            mEthernetScanCounter = 0;
            mUdpPacketsBeingProcessed = 0;
            mArrayControllerScansInProgress = 0;
            mUsbTimeout = 1000;
            mSerialTimeout = 1000;
            mLanTimeout = 3000;

            // Lower numbers mean higher priority: ScanForDevices refuses a request while scans run
            // unless its priority is strictly lower. The starting value only matters before the
            // first scan sets it.
            mCurrentScanPriority = 10;
            // Incremented by every scan request, including refused ones, so each caller gets a
            // distinct ID to poll.
            mCurrentScanId = 0;

            mFoundDevices = new ConcurrentQueue<AttachedDevice>();
            mAttachedDevices = new List<AttachedDevice>();
            mFailedTargets = new List<EnumeratedDeviceTarget>();
            mKnownIpAddresses = new ConcurrentDictionary<string, IpAddressInfo>();
            mScansProgress = new ConcurrentDictionary<int, ScanStautus>();

            mEthernetSearchResults = null;

            mKnownUsbPaths = new List<string>();
            mKnownSerialPorts = new List<string>();

            mLockedUsbDevices = new List<string>();
            mLockedSerialDevices = new List<string>();

            mForceIdentification = false;
            mKeepConnectionOpen = false;
            mSupportsStreamMode = false;

            mUdpBroadcastWorking = false;

            mScanCancelled = false;
            mDeviceBeingProcessed = false;
            mUsbScanInProgress = false;
            mSerialScanInProgress = false;
            mEthernetScanInProgress = false;
            mUdpScanInProgress = false;
            mScanInProgress = false;

            mAttachedDevicesLock = new object();
            mFailedTargetsLock = new object();
            mKnownUsbPathsLock = new object();
            mKnownSerialPortsLock = new object();
            mUdpIdentitfyLock = new object();
            mSerialLock = new object();
            mPingLock = new object();
            mArrayControllerScansInProgressLock = new object();
            mStartScansLock = new object();

            mArrayControllerScanners = new ConcurrentDictionary<string, BackgroundWorker>();
            mArrayControllerScansErrors = new ConcurrentDictionary<string, string>();

            // Elapsed handlers run on pool threads; CheckFoundDevices guards against overlapping
            // ticks with mDeviceBeingProcessed.
            mCheckFoundDevicesTimer = new System.Timers.Timer(100);
            mCheckFoundDevicesTimer.Elapsed += CheckFoundDevices;

            LockDeviceCommunications.Initialise();
        }

        /// <summary>
        /// Read-and-clear: returns whether StopScans ran since the last scan start, then resets, so
        /// only the first read after a cancellation sees true.
        /// </summary>
        public bool ScanWasCancelled { get { bool tmp = mScanCancelled; mScanCancelled = false; return tmp; } }
        public EnumeratedDeviceTarget.CommsType[] ConnectionPreferenceOrder { set { mConnectionPreferenceOrder = value; } }
        /// <summary>
        /// The copy is made under mAttachedDevicesLock, so the timer thread cannot change the list
        /// during CopyTo.
        /// </summary>
        public AttachedDevice[] AttachedDevices {
            get {
                lock (mAttachedDevicesLock) {
                    AttachedDevice[] foundDevices = new AttachedDevice[mAttachedDevices.Count];
                    mAttachedDevices.CopyTo(foundDevices);
                    return foundDevices;
                }
            }
        }
        /// <summary>
        /// Count of locked paths reported by the most recent USB scan.
        /// </summary>
        public int LockedUsbDevices { get { return mLockedUsbDevices.Count; } }
        public int LockedSerialDevices { get { return mLockedSerialDevices.Count; } }
        public bool ForceIdentification { set { mForceIdentification = value; } }
        public bool SupportsStreaming { get { return mSupportsStreamMode; } }
        /// <summary>
        /// When true, USB devices in the UsbBoot4550 mode are locked in boot and identified; when
        /// false IdentifyUSBDevice fails them.
        /// </summary>
        public bool LockLegacyBootDevices { get { return mLockInBoot; } set { mLockInBoot = value; } }
        public bool KeepConnectionOpen { get { return mKeepConnectionOpen; } set { mKeepConnectionOpen = value; } }
        /// <summary>
        /// The timeout values are copied into each new device when it is built, so a change affects
        /// only devices created afterwards.
        /// </summary>
        public uint UsbTimeout { get { return mUsbTimeout; } set { mUsbTimeout = value; } }
        public uint SerialTimeout { get { return mSerialTimeout; } set { mSerialTimeout = value; } }
        public uint LanTimeout { get { return mLanTimeout; } set { mLanTimeout = value; } }
        public bool UdpEnabled { get { return mUdpEnabled;  } set { mUdpEnabled = value; } }
        public bool UdpBroadcastEnabled { get { return mUdpBroadcastEnabled; } set { mUdpBroadcastEnabled = value; } }
        /// <summary>
        /// True while any UdpPacketRecieved call is running; ScanJustCompleted waits for the count
        /// to fall to zero.
        /// </summary>
        public bool UdpPacketBeingProcessed { get { return mUdpPacketsBeingProcessed > 0; } }
        /// <summary>
        /// One-way: nothing here turns streaming mode back off. Devices built afterwards get
        /// EnableStreamingMode, and USB identification uses the streaming lock call.
        /// </summary>
        public void EnableStreamingMode() {
            mSupportsStreamMode = true;
        }
        /// <summary>
        /// One-shot: returns true once per scan, clearing mScanInProgress as it does. Needs all
        /// three transport workers finished, no UDP packet being handled, an empty queue and no
        /// tick in progress; sub-device scans and an open UDP listener are not counted. With the
        /// Ethernet worker done but two devices still queued it returns false until a timer tick
        /// has listed them.
        /// </summary>
        public bool ScanJustCompleted { get {
            if (mScanInProgress && !mUsbScanInProgress && !mSerialScanInProgress && !mEthernetScanInProgress
                    && mUdpPacketsBeingProcessed < 1 && (mFoundDevices.Count < 1) && !mDeviceBeingProcessed) {
                //All of the scans have completed, and all available devices have been found
                mScanInProgress = false;
                return true;
            }
            return false;
        } }
        /// <summary>
        /// Reports the first busy scan in this order: USB, serial, Ethernet, sub-modules. UDP
        /// listening is not reported, and null means none of the four is running.
        /// </summary>
        public string ScanStatus { get {
            if (mUsbScanInProgress) { return "Scanning for USB Modules..."; }
            if (mSerialScanInProgress) { return "Scanning for Serial Modules..."; }
            if (mEthernetScanInProgress) { return "Scanning for Ethernet Modules..."; }
            lock (mArrayControllerScansInProgressLock) {
                if (mArrayControllerScansInProgress > 0) { return "Scanning for Sub-Modules..."; }
            }
            return null;
        } }
        /// <summary>
        /// Read-and-clear, see mEthernetSearchResults; the returned dictionary is a snapshot, not
        /// live state.
        /// </summary>
        public Dictionary<string, bool> EthernetSearchResults { 
            get {
                Dictionary<string, bool> results = mEthernetSearchResults;
                mEthernetSearchResults = null;
                return results; 
        } }
        /// <summary>
        /// Opens the connection only when the device reports it closed; an already-open device
        /// returns true without any check that it still answers.
        /// </summary>
        public bool ConnectToDevice(AttachedDevice Device) {
            bool result = true;
            if (!Device.ConnectionOpen) {
                result = Device.OpenConnection();
            } else {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Stops the current scans without waiting, then probes only the given addresses. An
        /// address given twice (after trimming) is probed once.
        /// </summary>
        public int SearchForDeviceAtIpAddress(String[] IpAddresses) {
            int result;
            lock(mStartScansLock){
                // Cancels any running scan without waiting, so old workers may still be finishing;
                // their completion handlers no longer own the in-progress flags once
                // StartEthernetScan replaces the worker. No priority check is made, so this always
                // pre-empts.
                StopScans(-1, false);
                mCurrentScanId++;

                Dictionary<String, IpAddressInfo> addressesToScan = new Dictionary<String, IpAddressInfo>();
                foreach (String Address in IpAddresses) {
                    // Fresh records (UDP support Unknown, no known connection types, not
                    // connected) send every listed address through the full direct probe in
                    // LocateEthernetDevice, whatever earlier scans learned about it.
                    addressesToScan[Address.Trim()] = new IpAddressInfo();
                }
                StartEthernetScan(addressesToScan);
                // The timer must run for anything the scan queues to reach the attached list.
                mCheckFoundDevicesTimer.Enabled = true;
                result = mCurrentScanId;  //Capture the current Scan ID here in case it is incremented before we end the function
            }
            return result;
        }
        /// <summary>
        /// Scans one controller for its sub-devices on that controller's dedicated worker. If the
        /// worker is already busy, the new scan ID is recorded as NotStarted and the running scan
        /// carries on. UserSet picks priority 0 over 1 without comparing against the current
        /// priority.
        /// </summary>
        public int SearchForControllerSubDevices(AttachedDevice ArrayController, bool UserSet, out string Error) {
            lock(mStartScansLock){
                Error = null;

                mScanCancelled = false;
                mCurrentScanId++;
                BackgroundWorker subDeviceWorker;
                // Workers are keyed by SerialNumber while errors use PrimarySerialNumber. The
                // handlers attached below capture the ArrayController object from the first
                // request for this serial number and keep using it for later scans.
                if (!mArrayControllerScanners.ContainsKey(ArrayController.IdentityInfo.SerialNumber)) {
                    subDeviceWorker = new BackgroundWorker();
                    subDeviceWorker.WorkerSupportsCancellation = true;
                    // A scan that throws keeps the scan ID that ScanForSubDevices set first as its
                    // Result, so it still completes; its error is kept for ErrorForControllerScan.
                    subDeviceWorker.DoWork += (object sender, DoWorkEventArgs work) => {
                        try { ScanForSubDevices(sender, work); } catch (Exception eSubScan) { mArrayControllerScansErrors[ArrayController.IdentityInfo.PrimarySerialNumber] = eSubScan.Message; }
                    };
                    // Runs on the thread that called RunWorkerAsync if it had a synchronization
                    // context, such as a Windows Forms UI thread, otherwise on a pool thread.
                    // complete.Result is the scan ID that ScanForSubDevices copied from its
                    // argument.
                    subDeviceWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs complete) => {
                        lock(mArrayControllerScansInProgressLock){
                            mArrayControllerScansInProgress--;
                        }
                        // Cancellation is judged from CancellationPending at completion time, so a
                        // scan that ended just before StopScans reached it still reads as
                        // Cancelled.
                        if ( ((BackgroundWorker)sender).CancellationPending ) {
                            mScansProgress.TryUpdate((int)complete.Result, ScanStautus.Cancelled, mScansProgress[(int)complete.Result]);
                        } else {
                            mScansProgress.TryUpdate((int)complete.Result, ScanStautus.Complete, mScansProgress[(int)complete.Result]);
                        }
                        // The event fires only if the controller is still in the attached list,
                        // found by identity equality; a controller removed meanwhile gets no
                        // completion event.
                        AttachedDevice Controller = DeviceWithIdentity(ArrayController.IdentityInfo);
                        if (Controller != null) {
                            OnControllerScanComplete(Controller, EventArgs.Empty);
                        }
                    };
                    mArrayControllerScanners.TryAdd(ArrayController.IdentityInfo.SerialNumber, subDeviceWorker);
                } else {
                    subDeviceWorker = mArrayControllerScanners[ArrayController.IdentityInfo.SerialNumber];
                }

                try {
                    // Checked because RunWorkerAsync throws InvalidOperationException on a busy
                    // worker.
                    if (!subDeviceWorker.IsBusy) {
                        string value;
                        if (mArrayControllerScansErrors.ContainsKey(ArrayController.IdentityInfo.PrimarySerialNumber)) {
                            mArrayControllerScansErrors.TryRemove(ArrayController.IdentityInfo.PrimarySerialNumber, out value);  //Clear the error now that we're going to try again
                        }

                        if (UserSet) {
                            mCurrentScanPriority = 0;
                        } else {
                            mCurrentScanPriority = 1;
                        }
                        lock(mArrayControllerScansInProgressLock){
                            // Counted before the worker starts, so StopScans and ScanStatus see
                            // the scan from the moment this method returns.
                            mArrayControllerScansInProgress++;
                        }
                        mScansProgress.TryAdd(mCurrentScanId, ScanStautus.Running);
                        // The argument layout {scan ID, controller} must match the unpacking in
                        // ScanForSubDevices.
                        subDeviceWorker.RunWorkerAsync(new object[]{ mCurrentScanId, ArrayController });
                    } else {
                        mScansProgress.TryAdd(mCurrentScanId, ScanStautus.NotStarted);
                    }
                } catch (Exception eSubScan) {
                    Error = "Unable to search for Modules connected via " + ArrayController.IdentityInfo.PrimarySerialNumber + ":\n\t" + eSubScan.Message;
                    mScansProgress.TryAdd(mCurrentScanId, ScanStautus.NotStarted);
                }

                return mCurrentScanId;
            }
        }
        /// <summary>
        /// Returns the last error stored for this controller, or null. Errors persist after the
        /// scan until the next sub-device scan of the same controller begins.
        /// </summary>
        public string ErrorForControllerScan(AttachedDevice ArrayController) {
            if ( mArrayControllerScansErrors.ContainsKey(ArrayController.IdentityInfo.PrimarySerialNumber) ) {
                return mArrayControllerScansErrors[ArrayController.IdentityInfo.PrimarySerialNumber];
            }
            return null;
        }
        /// <summary>
        /// IDs never handed out and IDs whose status was never recorded both read as NotStarted.
        /// </summary>
        public ScanStautus GetStatusOfScan(int ScanId) {
            if (!mScansProgress.ContainsKey(ScanId)) { return ScanStautus.NotStarted; }
            return mScansProgress[ScanId];
        }
        /// <summary>
        /// Cancels and waits for all scans while pumping messages, then closes every listed and
        /// queued device, ignoring failures. Queued devices are dequeued here, so they never reach
        /// the attached list.
        /// </summary>
        public void Close() {
            StopScans(-1, true);
            lock (mAttachedDevicesLock) {
                if (mAttachedDevices != null) {
                    foreach (AttachedDevice dev in mAttachedDevices) {
                        try {  //We're already in the process of shutting down, so there isn't a great point in over-reacting to failures
                            dev.CloseConnection();
                        } catch { }
                    }
                }
            }
            if (mFoundDevices != null && mFoundDevices.Count>0) {
                AttachedDevice foundDev;
                while (mFoundDevices.TryDequeue(out foundDev)) {
                    try {  //We're already in the process of shutting down, so there isn't a great point in over-reacting to failures
                        foundDev.CloseConnection();
                    } catch { }
                }
            }
        }
        /// <summary>
        /// Starts USB, Ethernet and serial scans in that order under mStartScansLock and returns
        /// the new scan ID. ConnectionsToSearch null means all types; otherwise a transport runs
        /// only if it is listed there and in the preference order. Start failures go into
        /// ErrorMessages per transport without stopping the others.
        /// </summary>
        public int ScanForDevices(int ScanPriority, out List<string> ErrorMessages, List<EnumeratedDeviceTarget.CommsType> ConnectionsToSearch) {
            lock (mStartScansLock){
                ErrorMessages = new List<string>();
                mCurrentScanId++;

                // Example: an automatic sub-device scan set priority 1; a request with priority 0
                // passes because 1 <= 0 is false, while another request with priority 1 is refused
                // and recorded as NotStarted.
                if (mUsbScanInProgress || mSerialScanInProgress || mEthernetScanInProgress || (mArrayControllerScansInProgress > 0)) {
                    //Only interrupt the current scan if we have higher priority 
                    if (mCurrentScanPriority <= ScanPriority) {
                        ErrorMessages.Add("Scan of higher priority in progress");
                        mScansProgress.TryAdd(mCurrentScanId, ScanStautus.NotStarted);
                        return mCurrentScanId;
                    }
                }

                // Replaces any running scan without waiting; old workers wind down at their next
                // cancellation check.
                StopScans(-1, false);

                mCurrentScanPriority = ScanPriority;

                // Each transport passes two filters: the preference order (null allows all) and
                // ConnectionsToSearch (null allows all).
                if ((mConnectionPreferenceOrder == null) || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Usb)) {
                    if ( ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Usb) ) {
                        try {
                            StartUsbScan();
                        } catch (Exception eUsb) {
                            ErrorMessages.Add("Unable to search for Modules connected over USB:\n\t" + eUsb.Message);
                        }
                    }
                }

                // REST, TCP and Telnet share one Ethernet worker, so that scan starts when any one
                // of the three passes both filters.
                if (    (   ((mConnectionPreferenceOrder == null) || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Rest)) &&
                            ( ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Rest) ) )
                        || ( ((mConnectionPreferenceOrder == null) || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Tcp)) &&
                            ( ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Tcp) ) )
                        || ( ((mConnectionPreferenceOrder == null) || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Telnet)) &&
                            ( ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Telnet) ) ) ) {
                    try {
                        // ToDictionary copies the key set but not the records, so the scan updates
                        // the same IpAddressInfo objects that mKnownIpAddresses holds. With no
                        // addresses known yet, only the UDP broadcast can find Ethernet devices.
                        StartEthernetScan(mKnownIpAddresses.ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
                    } catch (Exception eEthernet) {
                        ErrorMessages.Add("Unable to scan for Modules connected over LAN/Ethernet:\n\t" + eEthernet.Message);
                    }
                }

                if ((mConnectionPreferenceOrder == null) || mConnectionPreferenceOrder.Contains(EnumeratedDeviceTarget.CommsType.Serial)) {
                    if (ConnectionsToSearch == null || ConnectionsToSearch.Contains(EnumeratedDeviceTarget.CommsType.Serial) ) {
                        // Delays the serial start by 100 ms while still holding mStartScansLock,
                        // so other scan requests wait too.
                        Thread.Sleep(100);
                        try {
                            StartSerialScan();
                        } catch (Exception eSerial) {
                            ErrorMessages.Add("Unable to scan for Modules connected over Serial:\n\t" + eSerial.Message);
                        }
                    }
                }
                // Enabled even when every transport failed to start; the timer then simply finds
                // an empty queue.
                mCheckFoundDevicesTimer.Enabled = true;

                return mCurrentScanId;
            }
        }
        /// <summary>
        /// DoWork handler for the USB worker, also callable directly with a null sender, in which
        /// case it cannot be cancelled. Finds WinUSB paths, retires paths that vanished, then
        /// probes each path in parallel and queues every device that identifies.
        /// </summary>
        public void ScanForUsbDevices(object sender, DoWorkEventArgs e) {
            BackgroundWorker Worker = null;
            if (sender != null) {  Worker = (sender as BackgroundWorker); }

            //Scan for attached WinUSB devices
            Dictionary<String, String> usbPaths;
            // Together with the serial and Ethernet counters this feeds TryRemoveConnection, which
            // only removes targets whose LastScanDetected is below the current counter.
            mUsbScanCounter++;
            List<EnumeratedDeviceTarget> ConnectedUsbDevices = new List<EnumeratedDeviceTarget>();

            object deviceListLock = new object();
            // Set first so even an early cancelled return hands the scan ID back to the completion
            // handler.
            e.Result = e.Argument;  //Indicates the scan ID to the async completion method

            //Find all connected WinUSB (Direct USB connection) and Serial over USB (Terminal USB connection) devices
            usbPaths = WinUsbInterface.FindAttachedDevicesAndPaths(out mLockedUsbDevices);

            if (Worker != null && Worker.CancellationPending) { return; }

            //See if any of the currently known Usb endpoints are missing, if so remove them if the scan isn't locked
            lock (mKnownUsbPathsLock)
            {
                // Walks backwards because DeviceConnectionLost can reach TryRemoveConnection,
                // which removes entries from this same list on this thread (re-entering
                // mKnownUsbPathsLock), so forward indices would skip items.
                for (int i = mKnownUsbPaths.Count - 1; i >= 0; i--)
                {
                    string usbPath = mKnownUsbPaths[i];
                    // A path missing from the enumeration still counts as present while it appears
                    // on the locked list returned for this scan.
                    if (!usbPaths.ContainsKey(usbPath) && !mLockedUsbDevices.Contains(usbPath))
                    {
                        DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.Usb, usbPath);
                    }
                }
            }

            if (Worker != null && Worker.CancellationPending) { return; }

            // Paths are probed in parallel, but IdentifyUSBDevice takes a communication guard, so
            // the conversations themselves happen one at a time.
            Parallel.ForEach(usbPaths, Path => {
                EnumeratedDeviceTarget LocatedTarget = LocateUsbTargets(Path);

                if (LocatedTarget != null) {
                    if (Worker != null && Worker.CancellationPending) { return; }  //Required to allow us to cancel an ongoing scan

                    // Built afresh each time; a later timer tick merges it with any listed device
                    // that has the same connection or identity.
                    AttachedDevice LocatedDevice = new AttachedDevice(getOpenParameters());
                    LocatedDevice.DeviceTarget = LocatedTarget;
                    // The enumeration's Key is the device path used for the target and the
                    // serial-number lookup; its Value becomes the signature's UsbPort.
                    LocatedDevice.ConnectionSignature.UsbPort = Path.Value;
                    LocatedDevice.UsbConnectionType = Usb_ConnectionType.DirectWinUsb;
                    LocatedDevice.UsbTimeout = mUsbTimeout;
                    LocatedDevice.SerialTimeout = mSerialTimeout;
                    LocatedDevice.LanTimeout = mLanTimeout;
                    LocatedDevice.IdentityInfo = new DeviceIdentity();
                    // The serial number read here keys the communication guard during
                    // identification, and IdentifyUSBDevice needs IdentityInfo to be non-null on
                    // entry.
                    LocatedDevice.IdentityInfo.SerialNumber = WinUsbInterface.FindAttachedDevicesInformation(Path.Key, UsbTimeout);
                    if (mSupportsStreamMode) { LocatedDevice.EnableStreamingMode(); }

                    try {
                        // The USB target is attached to the device only after identification
                        // succeeds.
                        if (IdentifyUSBDevice(LocatedDevice, true)) {
                            LocatedDevice.AddFormOfCommunication(LocatedTarget);
                            // Runs after identification, so a serial number containing QTL1944
                            // sets IsMultiMode even where IdentifyUSBDevice had just cleared it.
                            if (LocatedDevice.IdentityInfo.SerialNumber != null && LocatedDevice.IdentityInfo.SerialNumber.Contains("QTL1944")) {
                                LocatedDevice.IsMultiMode = true;
                            }
                            mFoundDevices.Enqueue(LocatedDevice);

                            // Remembered only after success, so a path whose device failed
                            // identification is never reported lost later.
                            lock (mKnownUsbPathsLock) {
                                if (!mKnownUsbPaths.Contains(LocatedTarget.UsbPath)) {
                                    mKnownUsbPaths.Add(LocatedTarget.UsbPath);
                                }
                            }
                        } else {
                            lock (mFailedTargetsLock) {
                                mFailedTargets.Add(LocatedTarget);
                            }
                        }
                    } finally {
                        // Closes in every case, including after a successful identification; the
                        // queued device reopens through ConnectToDevice when next used.
                        LocatedDevice.CloseConnection();
                    }
                }
            } );
        }
        /// <summary>
        /// DoWork handler for the serial worker, shaped like ScanForUsbDevices but driven by the
        /// system's COM port names and with no locked-port exception.
        /// </summary>
        public void ScanForSerialDevices(object sender, DoWorkEventArgs e) {
            BackgroundWorker Worker = null;
            if (sender != null) {  Worker = (sender as BackgroundWorker); }

            mSerialScanCounter++;
            List<EnumeratedDeviceTarget> ConnectedSerialDevices = new List<EnumeratedDeviceTarget>();
            object deviceListLock = new object();
            e.Result = e.Argument;  //Indicates the scan ID to the async completion method

            //Search over USB to the Serial converter on each compatible board
            List<string> comPorts = SerialPort.GetPortNames().ToList();

            if (Worker != null && Worker.CancellationPending) { return; }

            //See if any of the currently known Serial endpoints are missing, if so remove them if the scan isn't locked
            lock (mKnownSerialPortsLock)
            {
                // Backwards for the same reason as the USB loop: losses remove entries from this
                // list on this thread.
                for (int i = mKnownSerialPorts.Count - 1; i >= 0; i--)
                {
                    string comPort = mKnownSerialPorts[i];
                    if (!comPorts.Contains(comPort))
                    {
                        DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.Serial, comPort);
                    }
                }
            }

            // The condition needs both to be running, so the wait ends as soon as either the USB
            // or the Ethernet scan finishes.
            while (mUsbScanInProgress && mEthernetScanInProgress) { Thread.Sleep(100); }  //Delay Serial to help USB be faster, Ethernet is not that fast anyway
            if (Worker != null && Worker.CancellationPending) { return; }

            // Every port the system lists is probed, whatever is attached to it;
            // LocateSerialTargets holds the generic communication guard for its whole probe, so
            // ports are opened one at a time despite the parallel loop.
            Parallel.ForEach(comPorts, ComPort => {
                EnumeratedDeviceTarget LocatedTarget = LocateSerialTargets(ComPort);

                if (LocatedTarget == null) {  //Serial device not available, or it has recently been disconnected
                    // A port that still exists but no longer answers drops its device just like a
                    // vanished port.
                    if (mKnownSerialPorts.Contains(ComPort)) {
                        DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.Serial, ComPort);
                    }
                } else {
                    if (Worker != null && Worker.CancellationPending) { return; }  //Required to allow us to cancel an ongoing scan

                    // No IdentityInfo is set here; IdentifyTerminalDevice creates one and, on
                    // failure, puts back the null it found.
                    AttachedDevice LocatedDevice = new AttachedDevice(getOpenParameters());
                    LocatedDevice.DeviceTarget = LocatedTarget;
                    LocatedDevice.ConnectionSignature.SerialPort = ComPort;
                    LocatedDevice.UsbTimeout = mUsbTimeout;
                    LocatedDevice.SerialTimeout = mSerialTimeout;
                    LocatedDevice.LanTimeout = mLanTimeout;

                    try {
                        if (IdentifyTerminalDevice(LocatedDevice, true)) {
                            LocatedDevice.AddFormOfCommunication(LocatedTarget);

                            mFoundDevices.Enqueue(LocatedDevice);

                            lock (mKnownSerialPortsLock) {
                                if (!mKnownSerialPorts.Contains(LocatedTarget.SerialPort)) {
                                    mKnownSerialPorts.Add(LocatedTarget.SerialPort);
                                }
                            }
                        } else {
                            lock (mFailedTargetsLock) {
                                mFailedTargets.Add(LocatedTarget);
                            }
                        }
                    } finally {
                        LocatedDevice.CloseConnection();
                    }
                }
            });
        }
        /// <summary>
        /// DoWork handler for the Ethernet worker. Closes any previous UDP listener, merges the
        /// given addresses into mKnownIpAddresses, sends a broadcast, then in parallel rechecks
        /// addresses with a connected device or probes the rest, and finally removes Ethernet
        /// connections that did not answer.
        /// </summary>
        private void ScanForEthernetDevices(object sender, DoWorkEventArgs e) {
            BackgroundWorker Worker = null;
            if (sender != null) { Worker = (sender as BackgroundWorker); }

            // The argument is {scan ID, address dictionary}, built by StartEthernetScan.
            object[] passedObjects = ((object[])e.Argument);
            e.Result = passedObjects[0];  //Indicates the scan ID to the async completion method
            Dictionary<string, IpAddressInfo> AddressesToScan = (Dictionary<string, IpAddressInfo>)passedObjects[1];

            object deviceListLock = new object();
            // Targets stamped with this counter count as seen in this scan, which
            // TryRemoveConnection respects.
            mEthernetScanCounter++;

            //Cancel any existing UDP scan
            if (mUdp.UdpClient != null) {
                // Closing the client ends its pending BeginReceive: UdpPacketRecieved then gets
                // ObjectDisposedException from EndReceive and stops listening.
                mUdp.UdpClient.Close();
                mUdp.UdpClient = null;
            }

            lock (deviceListLock) {
                foreach (KeyValuePair<string, IpAddressInfo> kvp in AddressesToScan) {
                    // Existing entries keep their stored record even when AddressesToScan carries
                    // a fresh one for the same address, as after SearchForDeviceAtIpAddress.
                    if (!mKnownIpAddresses.ContainsKey(kvp.Key)) {
                        mKnownIpAddresses.TryAdd(kvp.Key, kvp.Value);
                    }
                }
            }

            //First Broadcast a UDP message to find ethernet modules
            BroadcastUdpDiscoveryMessage();

            // The broadcast call above returns right after sending; replies are handled by
            // UdpPacketRecieved on other threads while the direct probes below run.
            if (Worker != null && Worker.CancellationPending) { return; }

            ConcurrentQueue<AttachedDevice> EthernetConnectionsLost = new ConcurrentQueue<AttachedDevice>();
            EnumeratedDeviceTarget.CommsType[] EthernetConnections = new EnumeratedDeviceTarget.CommsType[]{ EnumeratedDeviceTarget.CommsType.Tcp, EnumeratedDeviceTarget.CommsType.Rest, EnumeratedDeviceTarget.CommsType.Telnet };
            lock (deviceListLock) {
                // Each address takes one of two paths: a known connected device is rechecked,
                // anything else is probed from scratch unless UDP replies will bring it in.
                Parallel.ForEach(AddressesToScan, Entry => {
                    if (Entry.Value.Connected) {
                        AttachedDevice Device = DeviceWithIpAddress(Entry.Key);
                        // Marked connected but no listed device uses this address, so the flag is
                        // reset and the address waits for the next scan.
                        if (Device == null) {
                            Entry.Value.Connected = false;
                        } else {
                            if (Worker != null && Worker.CancellationPending) { return; }  //Required to allow us to cancel an ongoing scan
                            foreach (EnumeratedDeviceTarget.CommsType EthernetConnection in EthernetConnections) {
                                if (Device.AvailableConnectionTypes.ContainsKey(EthernetConnection)) {
                                    EnumeratedDeviceTarget ConnectionTarget = Device.AvailableConnectionTypes[EthernetConnection];
                                    bool connected = Entry.Value.Connected;
                                    // Only connections not yet confirmed in this scan are tested.
                                    // Example: counter 5, target stamped 4, so ConnectionExists is
                                    // called; on success every Ethernet connection is stamped 5
                                    // and the next type in the loop skips the test, since 5 < 5 is
                                    // false.
                                    if (ConnectionTarget.LastScanDetected < mEthernetScanCounter) {
                                        // If the tested connection is gone, the device is queued
                                        // for removal and its other Ethernet types are not checked
                                        // this round.
                                        if (!Device.ConnectionExists(ConnectionTarget)) {
                                            EthernetConnectionsLost.Enqueue(Device);  //Remove the connection but still allow the device to connect on other paths
                                            break;
                                        } else {
                                            foreach (EnumeratedDeviceTarget.CommsType connectionType in Device.AvailableConnectionTypes.Keys) {
                                                if (connectionType == EnumeratedDeviceTarget.CommsType.Tcp || connectionType == EnumeratedDeviceTarget.CommsType.Rest || connectionType == EnumeratedDeviceTarget.CommsType.Telnet) {
                                                    Device.AvailableConnectionTypes[connectionType].LastScanDetected = mEthernetScanCounter;
                                                }
                                            }
                                            connected = true;
                                            // Re-queued only when the stored record says not
                                            // connected. The stored record can differ from
                                            // Entry.Value because IdentifyEthernetDevice replaces
                                            // records; DeviceDiscovered then merges the device
                                            // back with the refreshed signature.
                                            if (!mKnownIpAddresses[Entry.Key].Connected) {  //It's already connected
                                                Device.ConnectionSignature.IpAddress = ConnectionTarget.EthernetPath;
                                                mFoundDevices.Enqueue(Device);
                                            }
                                        }
                                    }
                                    // Written to the stored record, which is the same object as
                                    // Entry.Value unless it has been replaced.
                                    mKnownIpAddresses[Entry.Key].Connected = connected;
                                }
                                if (Worker != null && Worker.CancellationPending) { return; }  //Required to allow us to cancel an ongoing scan
                            }
                        }
                    } else if (!(Entry.Value.SupportsUdp == UdpSupported.Yes && mUdpBroadcastWorking)) {  //Not previously known to be connected
                        // May ping, send a unicast UDP query, probe REST, TCP and Telnet, and
                        // identify; returns null when nothing answered.
                        AttachedDevice LocatedDevice = LocateEthernetDevice(Entry.Key, Entry.Value);
                        if (LocatedDevice != null) {
                            Entry.Value.Connected = true;
                            mFoundDevices.Enqueue(LocatedDevice);
                        }
                    }
                } );
            }

            if (Worker != null && Worker.CancellationPending) { return; }

            //Remove any lost connections
            AttachedDevice Disconnected;
            // Reached only when the scan was not cancelled, so a cancelled Ethernet scan removes
            // nothing.
            while (EthernetConnectionsLost.TryDequeue(out Disconnected)) {
                foreach (EnumeratedDeviceTarget.CommsType EthernetConnection in Disconnected.AvailableConnectionTypes.Keys.ToArray()) {
                    if ((EthernetConnection == EnumeratedDeviceTarget.CommsType.Tcp || EthernetConnection == EnumeratedDeviceTarget.CommsType.Rest || EthernetConnection == EnumeratedDeviceTarget.CommsType.Telnet) && Disconnected.AvailableConnectionTypes.ContainsKey(EthernetConnection)) {
                        DeviceConnectionLost(Disconnected.AvailableConnectionTypes[EthernetConnection]);
                    }
                }  //Keys that the first DeviceConnectionLost already removed (it rechecks every connection) are skipped
            }
        }
        /// <summary>
        /// DoWork handler for a controller's worker. Retires every child currently listed under the
        /// controller, asks the controller for its module list, identifies each entry through it,
        /// closes all connections, then queues the children one at a time.
        /// </summary>
        public void ScanForSubDevices(object sender, DoWorkEventArgs e) {
            BackgroundWorker Worker = null;
            if (sender != null){ Worker = (sender as BackgroundWorker); }
            // The argument is {scan ID, controller}, built by SearchForControllerSubDevices.
            object[] passedObjects = ((object[])e.Argument);
            e.Result = passedObjects[0];  //Indicates the scan ID to the async completion method
            AttachedDevice Controller = (AttachedDevice)passedObjects[1];
            if (!Controller.IsController) { return; }  //Should never fail, but just in case

            //Find any sub-devices by querying the list of children supported
            List<AttachedDevice> SubDevices = new List<AttachedDevice>();

            // Every rescan first removes the array-controller connection of each known child,
            // delisting children reached only through the controller and raising removal events;
            // whatever still answers is then added back as new.
            AttachedDevice[] knownChildren = FindChildren(Controller);
            for (int i = knownChildren.Length - 1; i >= 0; i--) {  //Called before LocateSubDevices so that no connection types are double cleared
                DeviceConnectionLost(EnumeratedDeviceTarget.CommsType.ArrayController, knownChildren[i].DeviceTarget.Address, Controller.IdentityInfo.PrimarySerialNumber);
            }

            if ( Worker!=null && Worker.CancellationPending )
            {
                return;
            }

            // LocateArraySubTargets returns an empty list on any reported failure, leaving the
            // reason in mArrayControllerScansErrors.
            foreach (EnumeratedDeviceTarget LocatedTarget in LocateArraySubTargets(Controller, true) ) {
                if ( Worker!=null && Worker.CancellationPending )
                {
                    return;
                }
                // Reached only through the controller: its target carries the controller port
                // address, its signature links to the controller's signature, and ParentDevice
                // points at the controller so DeviceDiscovered and FindNewPosition place it
                // underneath.
                AttachedDevice LocatedDevice = new AttachedDevice();
                LocatedDevice.DeviceTarget = LocatedTarget;
                LocatedDevice.ConnectionSignature.ArrayPort = LocatedTarget.Address;
                LocatedDevice.ConnectionSignature.ControllerIdentity = Controller.ConnectionSignature;
                LocatedDevice.AddFormOfCommunication(LocatedTarget);
                LocatedDevice.ParentDevice = Controller;
                if (mSupportsStreamMode) { LocatedDevice.EnableStreamingMode(); }

                try {
                    if ( IdentifyTerminalDevice(LocatedDevice, true) ) {
                        SubDevices.Add(LocatedDevice);
                    } else {
                        lock (mFailedTargetsLock) {
                            mFailedTargets.Add(LocatedTarget);
                        }
                    }
                } catch{  //Every device should have connected, but we can still proceed if one doesn't
                }
            }

            // Connections are closed only after every child has been tried, and here without
            // regard to KeepConnectionOpen.
            foreach(AttachedDevice device in SubDevices) {
                device.CloseConnection();
            }
            Controller.CloseConnection();

            foreach (AttachedDevice device in SubDevices) {
                mFoundDevices.Enqueue(device);
                // Each child must reach mAttachedDevices before the next one is queued, so they
                // are inserted in order. A child that DeviceDiscovered drops or merges into another
                // is waited for only until it has left the queue and been processed.
                while (!mAttachedDevices.Contains(device) && (mFoundDevices.Contains(device) || mDeviceBeingProcessed)) { Thread.Sleep(50); }  //Ensure that a sub-device cannot be added to the collection before the device that it is a sub-device of
            }

            // Not set when the scan returns early on cancellation or when the device is not a
            // controller; it is set even if some children failed.
            Controller.HasBeenScannedForSubDevices = true;
        }
        /// <summary>
        /// Each call makes a new worker. The IsBusy test below applies only to this new worker, so
        /// it is always false there. A previous worker still finishing leaves the in-progress
        /// flag to the new one.
        /// </summary>
        private void StartUsbScan() {
            mScanCancelled = false;
            mUsbScanner = new BackgroundWorker();
            mUsbScanner.WorkerSupportsCancellation = true;
            mUsbScanner.DoWork += ScanForUsbDevices;
            // Only the newest worker clears mUsbScanInProgress; an older worker finishing after a
            // restart still marks its own scan ID.
            mUsbScanner.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs complete) => {
                if (sender == mUsbScanner) { mUsbScanInProgress = false; }
                if ( ((BackgroundWorker)sender).CancellationPending ) {
                    mScansProgress.TryUpdate((int)complete.Result, ScanStautus.Cancelled, mScansProgress[(int)complete.Result]);
                } else {
                    mScansProgress.TryUpdate((int)complete.Result, ScanStautus.Complete, mScansProgress[(int)complete.Result]);
                }
            };

            if (!mUsbScanner.IsBusy) { 
                mUsbScanInProgress = true;
                mScansProgress.TryAdd(mCurrentScanId, ScanStautus.Running);
                // The scan ID goes in as the argument and comes back as e.Result.
                mUsbScanner.RunWorkerAsync(mCurrentScanId);
                // Set after the worker starts; only ScanJustCompleted clears it.
                mScanInProgress = true;
            } else {
                mScansProgress.TryAdd(mCurrentScanId, ScanStautus.NotStarted);
            }
        }
        /// <summary>
        /// Same pattern as StartUsbScan, for the serial worker.
        /// </summary>
        private void StartSerialScan() {
            mScanCancelled = false;
            mSerialScanner = new BackgroundWorker();
            mSerialScanner.WorkerSupportsCancellation = true;
            mSerialScanner.DoWork += ScanForSerialDevices;
            mSerialScanner.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs complete) => {
                if (sender == mSerialScanner) { mSerialScanInProgress = false; }
                if ( ((BackgroundWorker)sender).CancellationPending ) {
                    mScansProgress.TryUpdate((int)complete.Result, ScanStautus.Cancelled, mScansProgress[(int)complete.Result]);
                } else {
                    mScansProgress.TryUpdate((int)complete.Result, ScanStautus.Complete, mScansProgress[(int)complete.Result]);
                }
            };

            if (!mSerialScanner.IsBusy) {
                mSerialScanInProgress = true;
                mScansProgress.TryAdd(mCurrentScanId, ScanStautus.Running);
                mSerialScanner.RunWorkerAsync(mCurrentScanId);
                mScanInProgress = true;
            } else {
                mScansProgress.TryAdd(mCurrentScanId, ScanStautus.NotStarted);
            }
        }
        /// <summary>
        /// Same pattern as StartUsbScan, but the worker takes both the scan ID and the addresses to
        /// probe.
        /// </summary>
        private void StartEthernetScan(Dictionary<string, IpAddressInfo> AddressesToScan) {
            mScanCancelled = false;
            mEthernetScanner = new BackgroundWorker();
            mEthernetScanner.WorkerSupportsCancellation = true;
            mEthernetScanner.DoWork += ScanForEthernetDevices;
            mEthernetScanner.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs complete) => {
                if (sender == mEthernetScanner) { mEthernetScanInProgress = false; }
                if ( ((BackgroundWorker)sender).CancellationPending ) {
                    mScansProgress.TryUpdate((int)complete.Result, ScanStautus.Cancelled, mScansProgress[(int)complete.Result]);
                } else {
                    mScansProgress.TryUpdate((int)complete.Result, ScanStautus.Complete, mScansProgress[(int)complete.Result]);
                }
                // Snapshots the Connected flag of every known address, not only those in this
                // scan. UDP replies that arrive after this point are not reflected.
                mEthernetSearchResults = mKnownIpAddresses.ToDictionary(entry => entry.Key, entry => entry.Value.Connected);
            };
            
            if (!mEthernetScanner.IsBusy) {
                object[] passedObjects = new object[]{ mCurrentScanId, AddressesToScan };
                mEthernetScanInProgress = true;
                mScansProgress.TryAdd(mCurrentScanId, ScanStautus.Running);
                mEthernetScanner.RunWorkerAsync(passedObjects);
                mScanInProgress = true;
            } else {
                mScansProgress.TryAdd(mCurrentScanId, ScanStautus.NotStarted);
            }
        }
        /// <summary>
        /// ScanId -1 stops whatever is running; any other ID stops only if it is still the current
        /// scan, so a caller holding an old ID cannot stop a newer scan. Cancellation is
        /// cooperative: workers stop at their next CancellationPending check, so a probe already
        /// under way finishes first.
        /// </summary>
        public void StopScans(int ScanId, bool WaitForTermination) {
            if ( (ScanId != -1) && (ScanId != mCurrentScanId) ) { return; }  //Do not stop the current scan if a previous one is ordered to be stopped

            // UdpPacketRecieved and IdentifyEthernetDevice drop replies once this is false, and
            // the receive loop ends on its next callback.
            mUdpScanInProgress = false;  //Also stops the UDP listnening in the Ethernet Scan

            mScanCancelled = true;
            if (mUsbScanner != null && mUsbScanner.IsBusy) {
                mUsbScanner.CancelAsync();
            }
            if (mSerialScanner != null && mSerialScanner.IsBusy) {
                mSerialScanner.CancelAsync();
            }
            if (mEthernetScanner != null && mEthernetScanner.IsBusy) {
                mEthernetScanner.CancelAsync();
            }
            // Every controller worker gets CancelAsync, busy or not; RunWorkerAsync clears the
            // pending flag again for its next run.
            foreach(string serialNumber in mArrayControllerScanners.Keys) {
                mArrayControllerScanners[serialNumber].CancelAsync();
            }
            // Application.DoEvents pumps messages so that completion handlers marshalled to a UI
            // thread can run and clear the flags; waiting on that thread without it would never
            // see them drop. Any exception from pumping ends the wait early.
            while ( WaitForTermination && (mUsbScanInProgress || mSerialScanInProgress || mEthernetScanInProgress || (mArrayControllerScansInProgress > 0)) ) {
                try {
                    Application.DoEvents();
                    Thread.Sleep(10);  //Wait for the scans to halt at their next cancelation check
                } catch {
                    break;
                }
            }
        }
        /// <summary>
        /// Forgets every listed and queued device without closing them or raising removal events.
        /// Known addresses stay but are marked disconnected, so the next Ethernet scan probes them
        /// from scratch.
        /// </summary>
        public void ClearAllFoundDevices() {
            mFoundDevices = new ConcurrentQueue<AttachedDevice>();
            lock (mAttachedDevicesLock) {
                mAttachedDevices.Clear();
            }
            mFailedTargets.Clear();
            mKnownUsbPaths.Clear();
            mKnownSerialPorts.Clear();
            foreach (string key in mKnownIpAddresses.Keys) {
                mKnownIpAddresses[key].Connected = false;
            }
        }
        /// <summary>
        /// Waits for running scans to stop, clears everything, then starts a full scan at priority
        /// 0 and returns its start errors; it does not wait for the new scan to finish.
        /// </summary>
        public List<string> RefreshList() {
            StopScans(-1, true);  //Ensure that any ongoing scan has stopped
            ClearAllFoundDevices();  //Start Fresh
            List<string> ErrorMessages;
            ScanForDevices(0, out ErrorMessages, null);
            return ErrorMessages;
        }
        /// <summary>
        /// Dispatches by connection type; any type not listed returns true without talking to the
        /// device. The connection is closed afterwards even when KeepConnectionOpen is set.
        /// </summary>
        public bool IdentifyDevice(AttachedDevice Device) {
            bool result = true;
            switch (Device.ConnectionType) {
                case Device_ConnectionType.Usb:
                result = IdentifyUSBDevice(Device, true);
                    break;
                case Device_ConnectionType.Terminal_OverUsb:
                case Device_ConnectionType.Terminal_OverSerial:
                case Device_ConnectionType.Terminal_OverEthernet:
                case Device_ConnectionType.Terminal_OverArray:
                    result = IdentifyTerminalDevice(Device, true);
                    break;
            }
            Device.CloseConnection();
            return result;
        }
        /// <summary>
        /// Sends *IDN? and parses its "Key: value" lines into IdentityInfo, then reads *SERIAL?
        /// and, for devices with an Ethernet connection, *MAC?. Field problems go to
        /// IdentificationErrors without failing. The result is false only when the connection
        /// fails, *IDN? fails to run or its first line contains "fail", and then the previous
        /// IdentityInfo is restored.
        /// </summary>
        public bool IdentifyTerminalDevice(AttachedDevice Device, bool CloseConnection) {
            bool result = true;
            // Captured before a new identity may be created, so a failure on a device that had
            // none restores null.
            DeviceIdentity previousIdentity = Device.IdentityInfo;
            if (Device.IdentityInfo == null) { Device.IdentityInfo = new DeviceIdentity(); }
            // Keyed by the serial number known before identification; new devices have none, which
            // takes the generic-lock path.
            using (new LockDeviceCommunications(Device.IdentityInfo.SerialNumber, "Thread " + Thread.CurrentThread.ManagedThreadId + " Identify Terminal") ) {
                try {
                    if (ConnectToDevice(Device)) {
                        SynchronousResponseReader rawIdn = Device.ExecuteTerminalCommand("*IDN?");
                        List<string> lines = rawIdn.TerminalResponse;
                        if (rawIdn.Success) {
                            // A reply whose first line contains "fail" in any case marks failure,
                            // yet *SERIAL? and *MAC? below still run; the identity they fill in is
                            // discarded when the finally block restores the previous one.
                            if (lines[0].ToLower().Contains("fail")) {
                                result = false;
                            } else {
                                foreach (string Line in lines) {
                                    string TrimmedLine = Line.Trim();
                                    // Each matched branch removes everything up to and including
                                    // the first colon. Example: "Name: Array Controller" becomes
                                    // "Array Controller" and sets IsController. With no colon,
                                    // index is -1 and Remove(0, 0) keeps the whole line.
                                    int index = TrimmedLine.IndexOf(':');
                                    // Keys match only at the start of the trimmed line, and the
                                    // first matching branch in this chain wins.
                                    if (TrimmedLine.IndexOf("Family")==0) {
                                        TrimmedLine = TrimmedLine.Remove(0, index + 1);
                                        TrimmedLine = TrimmedLine.Trim();
                                        Device.IdentityInfo.Family = TrimmedLine;
                                        if (TrimmedLine == null || TrimmedLine == "") {
                                            Device.IdentificationErrors.Add("*IDN? Family field is empty");
                                        }
                                    } else if (TrimmedLine.IndexOf("Name")==0) {
                                        TrimmedLine = TrimmedLine.Remove(0, index + 1);
                                        TrimmedLine = TrimmedLine.Trim();
                                        Device.IdentityInfo.Name = TrimmedLine;
                                        if (TrimmedLine == null || TrimmedLine == "") {
                                            Device.IdentificationErrors.Add("*IDN? Name field is empty");
                                        } else if (TrimmedLine.Contains("Array Controller")) {
                                            Device.IsController = true;
                                        }
                                    } else if (TrimmedLine.IndexOf("Part#")==0) {
                                        TrimmedLine = TrimmedLine.Remove(0, index + 1);
                                        TrimmedLine = TrimmedLine.Trim();
                                        Device.IdentityInfo.PartNumber = TrimmedLine;
                                        if (TrimmedLine == null || TrimmedLine == "") {
                                            Device.IdentificationErrors.Add("*IDN? Part# field is empty");
                                        }
                                    } else if (TrimmedLine.IndexOf("Processor")==0) {
                                        TrimmedLine = TrimmedLine.Remove(0, index + 1);
                                        TrimmedLine = TrimmedLine.Trim();
                                        if (TrimmedLine == null || TrimmedLine == "") {
                                            Device.IdentificationErrors.Add("*IDN? Processor field is empty");
                                        } else {
                                            // The value splits at the first ',' into
                                            // "number,version". With no comma, it is all number
                                            // and the empty version is reported invalid.
                                            index = TrimmedLine.IndexOf(',');
                                            string VersionNumber = index < 0 ? "" : TrimmedLine.Substring(index + 1);
                                            TrimmedLine = index < 0 ? TrimmedLine : TrimmedLine.Substring(0, index);
                                            Device.IdentityInfo.FirmwareNumber = TrimmedLine;
                                            try {
                                                // Parsed with the "en" culture so '.' is the decimal
                                                // separator on any machine locale. Example:
                                                // "AB12,2.05" gives number "AB12" and version 2.05.
                                                Device.IdentityInfo.FirmwareVer = Convert.ToDecimal(VersionNumber, System.Globalization.CultureInfo.GetCultureInfo("en"));
                                            } catch {
                                                Device.IdentificationErrors.Add("*IDN? Processor field had invalid Version Number: " + VersionNumber);
                                            }
                                            if (TrimmedLine == null || TrimmedLine == "") {
                                                Device.IdentificationErrors.Add("*IDN? Processor field has an empty Processor Number");
                                            }
                                        }
                                    } else if (TrimmedLine.IndexOf("Bootloader")==0) {
                                        TrimmedLine = TrimmedLine.Remove(0, index + 1);
                                        TrimmedLine = TrimmedLine.Trim();
                                        // "NOT PRESENT" clears the bootloader number; any other
                                        // value is split at its first comma into number and
                                        // version.
                                        index = TrimmedLine.IndexOf(',');
                                        if (TrimmedLine == null || TrimmedLine == "") {
                                            Device.IdentificationErrors.Add("*IDN? Bootloader field is empty");
                                        } else if (TrimmedLine == "NOT PRESENT") {
                                            Device.IdentityInfo.BootloaderNumber = null;
                                        } else {
                                            string VersionNumber = TrimmedLine.Substring(index + 1);
                                            TrimmedLine = TrimmedLine.Substring(0, index);
                                            Device.IdentityInfo.BootloaderNumber = TrimmedLine;
                                            try {
                                                Device.IdentityInfo.BootloaderVer = Convert.ToDecimal(VersionNumber, System.Globalization.CultureInfo.GetCultureInfo("en"));
                                            } catch {
                                                Device.IdentificationErrors.Add("*IDN? Bootloader field had invalid Version Number: " + VersionNumber);
                                            }
                                            if (TrimmedLine == null || TrimmedLine == "") {
                                                Device.IdentificationErrors.Add("*IDN? Bootloader field has an empty Bootloader Number");
                                            }
                                        }
                                    } else if (TrimmedLine.IndexOf("Image")==0) {
                                        // The inner split sits in a try: if it throws, as with a
                                        // value that has no comma where index -1 makes
                                        // Substring(0, -1) throw, the image version is set to -1
                                        // and no error is added.
                                        TrimmedLine = TrimmedLine.Remove(0, index + 1);
                                        TrimmedLine = TrimmedLine.Trim();
                                        if (TrimmedLine == null || TrimmedLine == "") {
                                            Device.IdentificationErrors.Add("*IDN? Image field is empty");
                                        } else {
                                            index = TrimmedLine.IndexOf(',');
                                            try {
                                                string VersionNumber = TrimmedLine.Substring(index + 1);
                                                TrimmedLine = TrimmedLine.Substring(0, index);
                                                Device.IdentityInfo.ImageFirmwareNumber = TrimmedLine;
                                                try {
                                                    Device.IdentityInfo.ImageFirmwareVer = Convert.ToDecimal(VersionNumber, System.Globalization.CultureInfo.GetCultureInfo("en"));
                                                } catch {
                                                    Device.IdentificationErrors.Add("*IDN? Image field had invalid Version Number: " + VersionNumber);
                                                }
                                                if (TrimmedLine == null || TrimmedLine == "") {
                                                    Device.IdentificationErrors.Add("*IDN? Image field has empty Image Firmware Number");
                                                }
                                            } catch {
                                                Device.IdentityInfo.ImageFirmwareVer = -1;
                                            }
                                        }
                                    } else if (TrimmedLine.IndexOf("Serial#")==0) {
                                        TrimmedLine = TrimmedLine.Remove(0, index + 1);
                                        TrimmedLine = TrimmedLine.Trim();
                                        // Stored even when over 16 characters; the length only
                                        // adds an error.
                                        Device.IdentityInfo.IDNSerialNumber = TrimmedLine;
                                        if (TrimmedLine == null || TrimmedLine == "") {
                                            Device.IdentificationErrors.Add("*IDN? Serial# field is empty");
                                        } else if (TrimmedLine.Length > 16) {
                                            Device.IdentificationErrors.Add("*IDN? Serial# field is corrupted");
                                        }
                                    } else if (TrimmedLine.IndexOf("[BootLoad]")==0) {
                                        // A line starting with "[BootLoad]" only sets
                                        // BootLoaderWasRequested.
                                        Device.IdentityInfo.BootLoaderWasRequested = true;
                                    } else if (TrimmedLine.IndexOf("FPGA")==0) {
                                        // The list is cleared on each FPGA line, so a reply with
                                        // several FPGA lines keeps only the last.
                                        Device.IdentityInfo.FpgaNumbers.Clear();
                                        TrimmedLine = TrimmedLine.Remove(0, index + 1);
                                        TrimmedLine = TrimmedLine.Trim();
                                        if (TrimmedLine == null || TrimmedLine == "") {
                                            Device.IdentificationErrors.Add("*IDN? FPGA field is empty");
                                        } else {
                                            index = TrimmedLine.IndexOf(',');
                                            FpgaIdentity FPGA;
                                            // With a comma the value is "number,version"; without
                                            // one the whole value is a version with a null number.
                                            // An unparsable version becomes "0.0".
                                            if (index != -1) {
                                                string VersionNumber = TrimmedLine.Substring(index + 1);
                                                TrimmedLine = TrimmedLine.Substring(0, index);
                                                FPGA = new FpgaIdentity();
                                                FPGA.FpgaNumber = TrimmedLine;
                                                try {
                                                    FPGA.FpgaVersion = new FpgaVersionNumber(VersionNumber);
                                                } catch {
                                                    FPGA.FpgaVersion = new FpgaVersionNumber("0.0");
                                                }
                                                Device.IdentityInfo.FpgaNumbers.Add(FPGA);
                                            } else {
                                                FPGA = new FpgaIdentity();
                                                FPGA.FpgaNumber = null;
                                                try {
                                                    FPGA.FpgaVersion = new FpgaVersionNumber(TrimmedLine);
                                                } catch {
                                                    FPGA.FpgaVersion = new FpgaVersionNumber("0.0");
                                                }
                                                Device.IdentityInfo.FpgaNumbers.Add(FPGA);
                                            }
                                        }
                                    } else if (TrimmedLine.IndexOf("Enclosure#")==0) {
                                        TrimmedLine = TrimmedLine.Remove(0, index + 1);
                                        TrimmedLine = TrimmedLine.Trim();
                                        // The raw value goes to
                                        // CalculateEnclosureSerialNumberAndPosition before the
                                        // empty check, so an empty field is passed on as well.
                                        Device.IdentityInfo.CalculateEnclosureSerialNumberAndPosition(TrimmedLine);
                                        if (TrimmedLine == null || TrimmedLine == "") {
                                            Device.IdentificationErrors.Add("*IDN? Enclosure# field is empty");
                                        }
                                    }
                                }
                                // The part-number error is added only when no other error exists
                                // yet, so it never hides a more specific one.
                                if (!Device.IdentityInfo.CalculatePartNumber() && Device.IdentificationErrors.Count==0) {
                                    Device.IdentificationErrors.Add("*IDN? failed to calculate Part Number");
                                }
                            }
                        } else {
                            Device.IdentificationErrors.Add("*IDN? command failed to execute over " + Device.ConnectionType.ToString());
                            // Returns early, but the finally block still closes the connection.
                            return false;  //Connected to something that can't even identify itself - give user the choice
                        }

                        // Reached only after a successful *IDN?. A reply of up to 16 characters
                        // replaces SerialNumber; if the command did not succeed at all, the serial
                        // from *IDN? is used instead. None of these outcomes changes the result.
                        try {
                            SynchronousResponseReader rawSerialNumber = Device.ExecuteTerminalCommand("*SERIAL?");
                            lines = rawSerialNumber.TerminalResponse;
                            if (rawSerialNumber.Success) {
                                if (lines != null && lines.Count>0) {
                                    if (!lines[0].ToLower().Contains("fail")) {
                                        if (lines[0].Length > 16) {
                                            Device.IdentificationErrors.Add("*SERIAL? return value is corrupted");
                                        } else {
                                            Device.IdentityInfo.SerialNumber = lines[0];
                                        }
                                    } else {
                                        Device.IdentificationErrors.Add("*SERIAL? failed");
                                    }
                                } else {
                                    Device.IdentificationErrors.Add("*SERIAL? return value is empty");
                                }
                            } else {
                                Device.IdentityInfo.SerialNumber = Device.IdentityInfo.IDNSerialNumber;
                            }
                        } catch (Exception e1) {
                            Device.IdentificationErrors.Add("*SERIAL? failed: " + e1.Message);
                        }

                        try {
                            // *MAC? is only asked of devices that already have an Ethernet
                            // connection type. The reply must be exactly 17 characters, the length
                            // of "00:11:22:33:44:55", and is stored lower-cased in the connection
                            // signature.
                            if (Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.Tcp) || 
                                    Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.Rest) ||
                                    Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.Telnet)) {
                                SynchronousResponseReader rawMacAddress = Device.ExecuteTerminalCommand("*MAC?");
                                lines = rawMacAddress.TerminalResponse;
                                if (rawMacAddress.Success) {
                                    if (lines != null && lines.Count>0) {
                                        if (!lines[0].ToLower().Contains("fail")) {
                                            if (lines[0].Length != 17) {
                                                Device.IdentificationErrors.Add("*MAC? return value is corrupted");
                                            } else {
                                                Device.ConnectionSignature.MacAddress = lines[0].ToLower();
                                            }
                                        } else {
                                            Device.IdentificationErrors.Add("*MAC? failed");
                                        }
                                    } else {
                                        Device.IdentificationErrors.Add("*MAC? return value is empty");
                                    }
                                }
                            }
                        } catch (Exception e2) {
                            Device.IdentificationErrors.Add("*MAC? failed: " + e2.Message);
                        }
                    } else {
                        Device.IdentificationErrors.Add("Failed to open connection to the device");
                        result = false;
                    }
                } finally {
                    // Connections close only when neither KeepConnectionOpen nor the caller asks
                    // to keep them. The identity is restored on failure and marked identified on
                    // success, whichever path returned.
                    if (!mKeepConnectionOpen && CloseConnection) {
                        Device.CloseConnection();
                    }
                    if (!result) {
                        Device.IdentityInfo = previousIdentity;
                    } else {
                        Device.IdentityInfo.HasBeenIdentified = true;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Classifies the device by vendor and product ID, then identifies it according to the
        /// resulting USB connection type: direct devices are locked into a USB mode and answered
        /// through a terminal or a binary identity string, while boot-mode devices return a boot
        /// identity. Any exception counts as failure, and on failure the previous IdentityInfo is
        /// put back.
        /// </summary>
        private bool IdentifyUSBDevice(AttachedDevice Device, bool CloseConnection) {
            bool result = true;
            bool locked = false;
            DeviceIdentity previousIdentity = Device.IdentityInfo;
            // Requires IdentityInfo to be non-null on entry, since its serial number keys the
            // guard; ScanForUsbDevices sets one before calling.
            using (new LockDeviceCommunications(Device.IdentityInfo.SerialNumber, "Thread " + Thread.CurrentThread.ManagedThreadId + " Identify USB") ) {
                try {
                    if (ConnectToDevice(Device)) {
                        // Any other vendor returns false at once; the finally block below still
                        // runs.
                        switch (Device.UsbComms.VendorId) {
                            case 0x16d0:
                                // Product IDs not listed fall through to the direct WinUSB
                                // handling.
                                switch (Device.UsbComms.ProductId) {
                                        //We don't support the 1355 advanced boot because DFU can only support 1 mode_pid and we can't therefore identify boot or DFU unless the user can be bothered to reset

                                    case 0x03f6:  //Torridon.bin single port PID, boot mode
                                        Device.UsbConnectionType = Usb_ConnectionType.UsbBoot4550;
                                        break;
                                    case 0x0442:  //Torridon.bin 87J50 PID, boot mode
                                        Device.UsbConnectionType = Usb_ConnectionType.UsbBoot87J50;
                                        break;
                                    case 0x0449:
                                        Device.UsbConnectionType = Usb_ConnectionType.DirectWinUsb;
                                        // This product ID clears IsMultiMode; ScanForUsbDevices
                                        // may set it again afterwards from the serial number.
                                        Device.IsMultiMode = false;
                                        break;
                                    default:  //Storage devices and Serial devices
                                        Device.UsbConnectionType = Usb_ConnectionType.DirectWinUsb;
                                        break;
                                }
                                break;
                            default:
                                return false;
                        }
                        switch (Device.UsbConnectionType) {
                            case Usb_ConnectionType.DirectWinUsb:
                                bool UsbModeLocked = false;
                                // Streaming mode uses its own lock call; either call returns false
                                // when the mode could not be locked, which fails identification.
                                if (mSupportsStreamMode) {
                                    UsbModeLocked = Device.UsbComms.TorridonBin_LockUsbMode_Stream();
                                } else {
                                    UsbModeLocked = Device.UsbComms.commonIO.TorridonBin_LockUsbMode();
                                }
                                if (UsbModeLocked) {
                                    // Recorded so the finally block unlocks the mode before
                                    // closing.
                                    locked = true;
                                    if (Device.UsbComms.TorridonBin_HasTerminal()) {
                                        Device.TerminalComms = new Renmeza.Torridon.Terminal.UsbComms(Device.UsbComms, mUsbTimeout);
                                        Device.UsbConnectionType = Usb_ConnectionType.TerminalWinUsb;
                                        // IdentifyTerminalDevice takes its own guard on this same
                                        // thread while this one is held; Monitor locks are
                                        // re-entrant, so it does not block.
                                        result = IdentifyTerminalDevice(Device, CloseConnection);
                                    } else {
                                        string IdentityStr;
                                        if (Device.UsbComms.TorridonBin_Identify(out IdentityStr) ) {
                                            // A fresh identity replaces the one holding the serial
                                            // number read during the scan; the parsers fill it
                                            // from the identity string.
                                            Device.IdentityInfo = new DeviceIdentity();
                                            // The parser is chosen by "proc" appearing anywhere in
                                            // the reply, in any case.
                                            if (IdentityStr.ToLower().Contains("proc")) {  //Parse old style responses - e.g. RM1107 Torridon PCIe FC (rev B / 3)
                                                if (!ParseLegacyUsbIdn(IdentityStr, Device)) {
                                                    result = false;
                                                }
                                            } else {  //Parse standard inidentify responses
                                                if (!ParseStandardUsbIdn(IdentityStr, Device)) {
                                                    result = false;
                                                }
                                            }
                                        } else {
                                            result = false;
                                        }
                                    }
                                } else {
                                    result = false;
                                }
                                break;
                            case Usb_ConnectionType.UsbBoot4550:
                                // Boot-mode devices of this kind are only identified when
                                // LockLegacyBootDevices is set; otherwise identification fails.
                                if (mLockInBoot) {
                                    Device.UsbComms.TorridonBin_4550LockInBoot();
                                    string ident;
                                    decimal bootVersion;
                                    // The boot identity call's return value is not used; when it
                                    // fails, ident stays null, ident.Trim() throws and the catch
                                    // makes the result false.
                                    IdentifyTorridonBin4550Boot(Device.UsbComms, out ident, out bootVersion);
                                    Device.IdentityInfo = new DeviceIdentity();
                                    Device.IdentityInfo.BootloaderVer = bootVersion;
                                    if (ident.Trim() != "") {
                                        Device.IdentityInfo.FirmwareNumber = ident.Trim();
                                    } else {
                                        Device.IdentityInfo.FirmwareNumber = "NOT_PRESENT";
                                    }

                                    LegacyDeviceIdentity idn = LegacyIdentity.IdentifyFromDeviceFwNumber(ident.Trim());
                                    if (idn != null) {
                                        Device.IdentityInfo.PartNumber = idn.PartNumber;
                                        Device.IdentityInfo.Family = idn.Family;
                                        Device.IdentityInfo.Name = idn.DeviceName;
                                    }
                                    // The serial number from before identification is carried
                                    // over, so previousIdentity must be non-null here.
                                    Device.IdentityInfo.SerialNumber = previousIdentity.SerialNumber;
                                } else {
                                    result = false;
                                }
                                break;
                            case Usb_ConnectionType.UsbBoot87J50:
                                string IdentityString;
                                // The return value is ignored here as well: a failed read leaves
                                // IdentityString null, and ParseStandardUsbBootIdn then fails
                                // inside its own try and returns false.
                                IdentifyTorridonBin87J50Boot(Device.UsbComms, out IdentityString);
                                Device.IdentityInfo = new DeviceIdentity();
                                if (!ParseStandardUsbBootIdn(IdentityString, Device)) {
                                    result = false;
                                }
                                break;
                            default:
                                result = false;
                                break;
                        }
                    } else {
                        result = false;
                    }
                } catch {
                    // Exceptions from any step, including nested identification, become a false
                    // result rather than escaping to the scan.
                    result = false;
                } finally {
                    // When the connection is kept open, ConnectionOpen is set true; otherwise the
                    // USB mode is unlocked first if this call locked it, then the connection
                    // closes.
                    if (!mKeepConnectionOpen && CloseConnection) {
                        if (locked) {
                            Device.UsbComms.TorridonBin_UnlockUsbMode();
                        }
                        Device.CloseConnection();
                    } else {
                        Device.ConnectionOpen = true;
                    }
                }
            }

            // Done after the guard is released; a nested IdentifyTerminalDevice has already marked
            // the identity on its own success.
            if (!result) {
                Device.IdentityInfo = previousIdentity;
            } else {
                Device.IdentityInfo.HasBeenIdentified = true;
            }
            return result;
        }
        /// <summary>
        /// Turns a UDP discovery reply into an AttachedDevice whose Ethernet connections come from
        /// the reply itself, and stores a new IpAddressInfo for the sender. Returns null for
        /// replies with fewer than three records or when UDP scanning has stopped.
        /// </summary>
        private AttachedDevice IdentifyEthernetDevice(Byte[] RecievedContent, String IpAddress) {
            List<UdpLine> ExtractedLines;
            lock (mUdpIdentitfyLock)
            {  //This function may be called Asynchronously and becomes non-Async when being called during scans, so locking the entire function is necessary - Identification attempts to lock inside
                ExtractedLines = new List<UdpLine>();

                int index;
                // Replaces the stored record for this address at the end, so UDP support becomes
                // Yes and Connected true whatever was known before.
                IpAddressInfo Info = new IpAddressInfo();
                Info.SupportsUdp = UdpSupported.Yes;
                Info.Connected = true;

                //Loop throught the package to get strings (indicated by <CR><LF> line endings) and pair up the Keys and Values in the format of: {Key},\"{Value}\",<13><10>
                int i = 0;
                List<byte> currentString = new List<byte>();
                UdpLine currentLine = new UdpLine();
                // Phase counts CR LF pairs seen so far. Records ending at the first and second
                // pair are discarded, the record ending at the third is kept as hex text, and
                // every later one as trimmed ASCII.
                int Phase = 0;
                bool expectKey = false;
                // Example: "H" CR LF "Ax" CR LF, key 0x02 and six bytes, CR LF, key 0x83 "SN" CR
                // LF. The first two records are dropped, key 0x02 gets its six bytes as
                // BitConverter hex such as "00-1A-...", and key 0x83 gets "SN". Bytes after the
                // final CR LF are never stored.
                while (i < RecievedContent.Length) {
                    // A CR not followed by LF is treated as an ordinary byte.
                    if (RecievedContent[i] == 13 && i + 1 < RecievedContent.Length && RecievedContent[i + 1] == 10) { //New Line
                        if (Phase > 1) {  //End of this entry
                            if (Phase == 2) {
                                currentLine.Value = BitConverter.ToString(currentString.ToArray());
                                ExtractedLines.Add(currentLine);
                            } else {
                                currentLine.Value = UTF8Encoding.ASCII.GetString(currentString.ToArray()).Trim();
                                ExtractedLines.Add(currentLine);
                            }
                        }
                        currentLine = new UdpLine();
                        currentString = new List<byte>();
                        expectKey = true;
                        i += 2;
                        Phase++;
                    } else {
                        if (expectKey) {
                            currentLine.Key = RecievedContent[i];
                            expectKey = false;
                        } else {
                            currentString.Add(RecievedContent[i]);
                        }
                        i++;
                    }
                }

                if (ExtractedLines.Count < 3) { return null; }  //There seems to have been 'interference' in the UDP broadcast (probably an old Renmeza app, possibly on a different IP channel)
                // Replies that arrive after StopScans, or outside a LocateUdpDevice query, are
                // dropped here.
                if (!mUdpScanInProgress) { return null; }

                //Parse all of the found information to update or create a new AttachedDevice
                AttachedDevice LocatedDevice = new AttachedDevice(getOpenParameters());
                LocatedDevice.DeviceTarget = new EnumeratedDeviceTarget();
                LocatedDevice.ConnectionSignature.IpAddress = IpAddress;
                LocatedDevice.DeviceTarget.EthernetPath = IpAddress;
                LocatedDevice.DeviceTarget.DevicePath = IpAddress;
                LocatedDevice.UsbTimeout = mUsbTimeout;
                LocatedDevice.SerialTimeout = mSerialTimeout;
                LocatedDevice.LanTimeout = mLanTimeout;
                // The primary target has no transport; usable connections come only from the 0x84,
                // 0x85 and 0x8A records below.
                LocatedDevice.DeviceTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.None;
                LocatedDevice.IdentityInfo = new DeviceIdentity();

                foreach (UdpLine Line in ExtractedLines) {
                    // Unknown keys are ignored. A repeated key overwrites single fields but adds
                    // again to the FPGA list and to Info.Connections.
                    switch (Line.Key) {
                        case 0x02:
                            LocatedDevice.ConnectionSignature.MacAddress = Line.Value.ToLower();
                            break;
                        case 0x04:
                            LocatedDevice.IdentityInfo.NetBios = Line.Value;
                            break;
                        case 0x80:
                            if (Line.Value == null || Line.Value == "") {
                                LocatedDevice.IdentificationErrors.Add("UDP FW field is empty");
                            } else {
                                // Without a comma nothing is stored and no error is added.
                                // Example: "AB,1.5" gives number "AB" and version 1.5.
                                index = Line.Value.IndexOf(',');
                                if (index > -1) {
                                    String FwNumber = Line.Value.Substring(0, index);
                                    String FwVersionText = Line.Value.Substring(index + 1);
                                    try {
                                        decimal FwVersion = Convert.ToDecimal(FwVersionText, System.Globalization.CultureInfo.GetCultureInfo("en"));
                                        LocatedDevice.IdentityInfo.FirmwareNumber = FwNumber;
                                        LocatedDevice.IdentityInfo.FirmwareVer = FwVersion;
                                    } catch {
                                        LocatedDevice.IdentificationErrors.Add("UDP FW field had invalid Version Number: " + FwVersionText);
                                    }
                                    if (FwNumber == null || FwNumber == "") {
                                        LocatedDevice.IdentificationErrors.Add("UDP FW field has empty FW Number");
                                    }
                                }
                            }
                            break;
                        case 0x81:
                            if (Line.Value == null || Line.Value == "") {
                                LocatedDevice.IdentificationErrors.Add("UDP Bootloader field is empty");
                            } else if (Line.Value == "NOT PRESENT") {
                                LocatedDevice.IdentityInfo.BootloaderNumber = null;
                            } else {
                                index = Line.Value.IndexOf(',');
                                if (index > -1) {
                                    String BootNumber = Line.Value.Substring(0, index);
                                    String BootVersionText = Line.Value.Substring(index + 1);
                                    try {
                                        decimal BootVersion = Convert.ToDecimal(BootVersionText, System.Globalization.CultureInfo.GetCultureInfo("en"));
                                        LocatedDevice.IdentityInfo.BootloaderNumber = BootNumber;
                                        LocatedDevice.IdentityInfo.BootloaderVer = BootVersion;
                                    } catch {
                                        LocatedDevice.IdentificationErrors.Add("UDP Bootloader field had invalid Version Number: " + BootVersionText);
                                    }
                                    if (BootNumber == null || BootNumber == "") {
                                        LocatedDevice.IdentificationErrors.Add("UDP Bootloader field has empty Bootloader Number");
                                    }
                                }
                            }
                            break;
                        case 0x82:
                            if (Line.Value == null || Line.Value == "") {
                                LocatedDevice.IdentificationErrors.Add("UDP FPGA field is empty");
                            } else {
                                // Same rules as the FPGA line of *IDN?, except that each record
                                // adds to the list instead of clearing it.
                                index = Line.Value.IndexOf(',');
                                FpgaIdentity FPGA = new FpgaIdentity();
                                if (index > -1) {
                                    String FPGANumber = Line.Value.Substring(0, index);
                                    String FPGAVer = Line.Value.Substring(index + 1);
                                    FpgaVersionNumber FPGAVersion;
                                    try {
                                        FPGAVersion = new FpgaVersionNumber(FPGAVer);
                                    } catch {
                                        FPGAVersion = new FpgaVersionNumber("0.0");
                                    }
                                    FPGA.FpgaNumber = FPGANumber;
                                    FPGA.FpgaVersion = FPGAVersion;
                                } else {
                                    FPGA.FpgaNumber = null;
                                    try {
                                        FPGA.FpgaVersion = new FpgaVersionNumber(Line.Value);
                                    } catch {
                                        FPGA.FpgaVersion = new FpgaVersionNumber("0.0");
                                    }
                                }
                                LocatedDevice.IdentityInfo.FpgaNumbers.Add(FPGA);
                            }
                            break;
                        case 0x83:
                            // Stored before the checks, so an over-long value is kept along with
                            // its error.
                            LocatedDevice.IdentityInfo.SerialNumber = Line.Value;
                            if (Line.Value == null || Line.Value == "") {
                                LocatedDevice.IdentificationErrors.Add("UDP Serial Number field is empty");
                            } else if (Line.Value.Length > 16) {
                                LocatedDevice.IdentificationErrors.Add("UDP Serial Number field is corrupted");
                            }
                            break;
                        case 0x84:
                            EnumeratedDeviceTarget ReSTTarget = new EnumeratedDeviceTarget();
                            ReSTTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.Rest;
                            ReSTTarget.EthernetPath = IpAddress;
                            ReSTTarget.DevicePath = IpAddress;
                            ReSTTarget.LastScanDetected = mEthernetScanCounter;
                            LocatedDevice.AddFormOfCommunication( ReSTTarget );
                            Info.Connections.Add(EnumeratedDeviceTarget.CommsType.Rest);
                            break;
                        case 0x85:
                            EnumeratedDeviceTarget TCPTarget = new EnumeratedDeviceTarget();
                            TCPTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.Tcp;
                            TCPTarget.EthernetPath = IpAddress;
                            TCPTarget.DevicePath = IpAddress;
                            // The port is kept as the record's text.
                            TCPTarget.TcpPort = Line.Value;
                            TCPTarget.LastScanDetected = mEthernetScanCounter;
                            LocatedDevice.AddFormOfCommunication( TCPTarget );
                            Info.Connections.Add(EnumeratedDeviceTarget.CommsType.Tcp);
                            break;
                        case 0x86:
                            LocatedDevice.IdentityInfo.EnclosureSerialNumber = Line.Value;
                            if (Line.Value == null || Line.Value == "") {
                                LocatedDevice.IdentificationErrors.Add("UDP Enclosure Serial Number field is empty");
                            }
                            break;
                        case 0x87:
                            LocatedDevice.IdentityInfo.EnclosurePosition = Line.Value;
                            if (Line.Value == null || Line.Value == "") {
                                LocatedDevice.IdentificationErrors.Add("UDP Enclosure Position field is empty");
                            }
                            break;
                        case 0x88:
                            LocatedDevice.IdentityInfo.Alias = Line.Value;
                            if (Line.Value == null || Line.Value == "") {
                                LocatedDevice.IdentificationErrors.Add("UDP Alias field is empty");
                            }
                            break;
                        case 0x89:
                            LocatedDevice.IdentityInfo.Name = Line.Value;
                            if (Line.Value == null || Line.Value == "") {
                                LocatedDevice.IdentificationErrors.Add("UDP Name field is empty");
                            } else if (Line.Value.Contains("Array Controller")) {
                                LocatedDevice.IsController = true;
                            }
                            break;
                        case 0x8A:
                            EnumeratedDeviceTarget TelnetTarget = new EnumeratedDeviceTarget();
                            TelnetTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.Telnet;
                            TelnetTarget.EthernetPath = IpAddress;
                            TelnetTarget.DevicePath = IpAddress;
                            TelnetTarget.TelnetPort = Line.Value;
                            TelnetTarget.LastScanDetected = mEthernetScanCounter;
                            LocatedDevice.AddFormOfCommunication( TelnetTarget );
                            Info.Connections.Add(EnumeratedDeviceTarget.CommsType.Telnet);
                            break;
                    }
                }

                if (!LocatedDevice.IdentityInfo.CalculatePartNumber()) {
                    LocatedDevice.IdentificationErrors.Add("UDP failed to calculate Part Number");
                }
                // Replaces any existing record, including one that LocateEthernetDevice had marked
                // SupportsUdp No.
                mKnownIpAddresses.AddOrUpdate(IpAddress, Info, (Ip, oldInfo) => { return Info; } );
                return LocatedDevice;
            }
        }
        /// <summary>
        /// Sends one command packet and turns the reply, minus its first three bytes, into an ASCII
        /// identity string with 0xff bytes mapped to NUL and spaces and NULs trimmed from both
        /// ends. An empty result becomes a fixed 48-character placeholder. Returns false when the
        /// send fails or throws.
        /// </summary>
        private bool IdentifyTorridonBin87J50Boot(WinUsbDevice Device, out string IdentityStr) {
            // Sized to the device's packet size; bytes after the first five stay zero.
            byte[] outBuffer = new byte[Device.MaxOutPacketSize];
            byte[] InboundBuffer = null;
            bool Result = false;
            byte[] inBuffer = new byte[Device.MaxInPacketSize];
            bool unprogrammed = false;
            IdentityStr = null;

            outBuffer[0] = 0x01;
            outBuffer[1] = 0x00;
            outBuffer[2] = 0x00;
            outBuffer[3] = 0x00;
            outBuffer[4] = 0x00;
            try {
                Result = Device.SendCommand(outBuffer, out InboundBuffer);
                if (Result) {
                    // Replies shorter than three bytes make the array size negative; the exception
                    // is caught and the method returns false.
                    byte[] idBytes = new byte[InboundBuffer.Length - 3];
                    Array.Copy(InboundBuffer, 3, idBytes, 0, InboundBuffer.Length - 3);
                    for (int i = 0; i < idBytes.Length; i++) {
                        if (idBytes[i] == 0xff) {
                            idBytes[i] = 0x00;
                        }
                    }
                    IdentityStr = System.Text.Encoding.ASCII.GetString(idBytes);
                    IdentityStr = IdentityStr.Trim(new char[] { ' ', '\0' });
                    if (IdentityStr.Length == 0 | unprogrammed) {  //Invalid buffer - device not fully programmed
                        // Sized for ParseStandardUsbBootIdn, which reads three 16-character
                        // slices: two placeholder slices, then an all-space slice that leaves the
                        // serial number unset.
                        IdentityStr = "NOT_PRESENT     NOT_PRESENT                     ";
                    }
                    Result = true;
                }
            } catch {
                Result = false;
                IdentityStr = null;
            }
            return Result;
        }
        /// <summary>
        /// Sends two commands: the first returns an identity string from byte 5 onward, the second
        /// a boot version. Any 0xff byte in the copied identity marks it unprogrammed and replaces
        /// it with 48 spaces. The returned result is that of the second command.
        /// </summary>
        private bool IdentifyTorridonBin4550Boot(WinUsbDevice Device, out string IdentityStr, out decimal BootVersion) {
            byte[] outBuffer = new byte[Device.MaxOutPacketSize];
            byte[] InboundBuffer = null;
            byte[] inBuffer = new byte[Device.MaxInPacketSize];
            bool unprogrammed = false;
            bool Result = false;
            int count = 0;
            IdentityStr = null;
            BootVersion = 0.0M;

            outBuffer[0] = 0x04;
            outBuffer[1] = 0x0f;
            outBuffer[2] = 0x01;
            outBuffer[3] = 0x00;
            outBuffer[4] = 0x00;
            try {
                Result = Device.SendCommand(outBuffer, out InboundBuffer);
                // Copies the reply from byte 5 into inBuffer, which is MaxInPacketSize long, so
                // unfilled trailing bytes stay zero and are trimmed as NULs below.
                for(int i=5; i<InboundBuffer.Length; i++) {
                    inBuffer[count++] = InboundBuffer[i];
                }
                if (Result) {
                    foreach ( byte b in inBuffer ) {
                        if (b == 0xff) {
                            unprogrammed = true;
                            break;
                        }
                    }
                    IdentityStr = System.Text.Encoding.ASCII.GetString(inBuffer);
                    IdentityStr = IdentityStr.Trim(new char[] { ' ', '\0' });
                    if (IdentityStr.Length == 0 | unprogrammed) {  //Invalid buffer - device not fully programmed
                        // The caller trims this to an empty string, which becomes "NOT_PRESENT"
                        // there.
                        IdentityStr = "                                                ";
                    }
                    Result = true;
                }

                outBuffer[0] = 0x00;
                outBuffer[1] = 0x04;
                outBuffer[2] = 0x00;
                outBuffer[3] = 0x00;
                outBuffer[4] = 0x00;
                Result = Device.SendCommand(outBuffer, out InboundBuffer);
                if (Result) {
                    // Byte 3 is the whole part and byte 2 tenths. Example: byte 3 = 2 and byte 2 =
                    // 5 give 2.5; byte 2 = 15 gives 2 + 1.5 = 3.5.
                    BootVersion += (int)InboundBuffer[3];
                    BootVersion += ((decimal)InboundBuffer[2] / 10.0M);
                }
            } catch {
                Result = false;
                IdentityStr = null;
            }
            return Result;
        }
        /// <summary>
        /// Parses replies of the form name,part,PROC=...&amp;FPGA=...&amp;BOOT=... Everything after
        /// ",PROC" is the key/value part, and before it one or two comma fields give the part
        /// number. Any exception, including a null string, a pair without '=' or an unparsable PROC
        /// version, makes it return false.
        /// </summary>
        private bool ParseLegacyUsbIdn(String IdentityStr, AttachedDevice Device) {
            bool result = false;
            String[] toks = null, titlesAndValues = null;

            try {
                if (IdentityStr == null) {throw new ArgumentNullException();}
                const int PARTNO_LOC = 0;
                const int KEY_VALUES = 2; //Param2 , as passed from the device
                IdentityStr = IdentityStr.Trim(new char[] { '\n', '\r' });
                toks = new String[3];
                // Example: "Board,PN1,PROC=3.2&BOOT=2.1" gives part "PN1", firmware version 3.2
                // and bootloader version 2.1. Three or more fields before ",PROC" return false.
                int pos = IdentityStr.IndexOf(",PROC");
                if (pos == -1) {
                    return false;
                }
                toks[KEY_VALUES] = IdentityStr.Substring(pos + 1);
                String[] nameAndPartNo = IdentityStr.Substring(0, pos).Split(',');
                if (nameAndPartNo.Length == 2) {toks[PARTNO_LOC] = nameAndPartNo[1];} else if(nameAndPartNo.Length == 1) {toks[PARTNO_LOC] = nameAndPartNo[0];} else {return false;}

                LegacyDeviceIdentity idn = LegacyIdentity.IdentifyFromDevicePartNumber(toks[PARTNO_LOC].Trim());
                if (idn != null) {
                    Device.IdentityInfo.Name = idn.DeviceName;
                    Device.IdentityInfo.Family = idn.Family;
                } else {
                    // Part numbers the lookup does not know leave Family unset.
                    Device.IdentityInfo.Name = "Other Torridon Device";
                }

                Device.IdentityInfo.PartNumber = toks[PARTNO_LOC].Trim();
                Device.IdentityInfo.FpgaNumbers.Clear();
                foreach (String titlesAndValue in toks[KEY_VALUES].Split('&')) {
                    titlesAndValues = titlesAndValue.Split('=');
                    if (titlesAndValues[0].Contains("PROC")) {
                        // Values starting with 'Q' carry "number,version"; others are a bare
                        // version.
                        if (titlesAndValues[1][0] == 'Q') { //Have to parse "QTL3.1,1.10"
                            pos = titlesAndValues[1].IndexOf(',');
                            if (pos != -1) {
                                Device.IdentityInfo.FirmwareNumber = titlesAndValues[1].Substring(0, pos);
                                Device.IdentityInfo.FirmwareVer = Convert.ToDecimal(titlesAndValues[1].Substring(pos + 1), System.Globalization.CultureInfo.GetCultureInfo("en"));
                            } 
                        } else { //Parse "3.2"
                            Device.IdentityInfo.FirmwareVer = Convert.ToDecimal(titlesAndValues[1], System.Globalization.CultureInfo.GetCultureInfo("en"));
                        }
                    } else if (titlesAndValues[0].Contains("FPGA")) {
                        // The list is cleared before every FPGA entry, so the number is always
                        // "FPGA1" and only the last entry survives.
                        Device.IdentityInfo.FpgaNumbers.Clear();
                        FpgaIdentity FPGA = new FpgaIdentity();
                        FPGA.FpgaNumber = "FPGA" + Convert.ToString(Device.IdentityInfo.FpgaNumbers.Count + 1, System.Globalization.CultureInfo.GetCultureInfo("en"));
                        FPGA.FpgaVersion = new FpgaVersionNumber(titlesAndValues[1]);
                        Device.IdentityInfo.FpgaNumbers.Add(FPGA);
                    } else if (titlesAndValues[0].Contains("BOOT")) {
                        if (titlesAndValues[1][0] == 'Q') {
                            //Parse  "QTL3.1,1.10"
                            pos = titlesAndValues[1].IndexOf(',');
                            if (pos != -1) {
                                Device.IdentityInfo.BootloaderNumber = titlesAndValues[1].Substring(0, pos);
                                Device.IdentityInfo.BootloaderVer = Convert.ToDecimal(titlesAndValues[1].Substring(pos + 1), System.Globalization.CultureInfo.GetCultureInfo("en"));
                            }
                        } else {  //Parse "3.2"
                            // Bootloader versions that do not parse become 0 instead of failing
                            // the parse, unlike PROC versions.
                            if (!Decimal.TryParse(titlesAndValues[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.GetCultureInfo("en"), out Device.IdentityInfo.BootloaderVer)) {
                                Device.IdentityInfo.BootloaderVer = Convert.ToDecimal(0);
                            }
                        }
                    }
                }
                result = true;
            } catch {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Reads fixed 16-character slices at offsets 0, 15 and 31 as processor, firmware and
        /// bootloader numbers, adds the three-letter prefix where a slice does not start with 'Q',
        /// and splits "number,version" at the comma. Returns false on any exception.
        /// </summary>
        private bool ParseStandardUsbIdn(String IdentityStr, AttachedDevice Device) { 
            string procNumStr = null, fwNumStr = null, bootloadNumStr = null, fwVerStr = "0", bootloadVerStr = "0";
            try {
                // Strings of 16 to 31 characters leave the firmware slice null, so IndexOf below
                // throws and the method returns false; in effect at least 32 characters are needed
                // for true.
                if (IdentityStr.Length < 16) { return false; }
                procNumStr = IdentityStr.Substring(0, 16).Trim(new char[] { '\0', ' ' });
                if (IdentityStr.Length >= 32) { fwNumStr = IdentityStr.Substring(15, 16).Trim(new char[] { '\0', ' ' }); }
                if (IdentityStr.Length >= 48) { bootloadNumStr = IdentityStr.Substring(31, 16).Trim(new char[] { '\0', ' ' }); }
                if (procNumStr != null && procNumStr.Length > 0 && procNumStr != "NOT_PRESENT" && procNumStr[0] != 'Q') { procNumStr = "QTL" + procNumStr; }
                if (fwNumStr != null && fwNumStr.Length > 0 && fwNumStr != "NOT_PRESENT" && fwNumStr[0] != 'Q') { fwNumStr = "QTL" + fwNumStr; }
                // A missing or empty bootloader slice becomes "NOT_PRESENT" with version 0.
                if (bootloadNumStr != null && bootloadNumStr.Length > 0) {
                    if (bootloadNumStr[0] != 'Q') { bootloadNumStr = "QTL" + bootloadNumStr; }
                } else { bootloadNumStr = null; }
                int pos = fwNumStr.IndexOf(',');
                if (pos != -1) { string tmp = fwNumStr.Substring(pos + 1); fwNumStr = fwNumStr.Substring(0, pos); fwVerStr = tmp; }
                if (bootloadNumStr != null && bootloadNumStr.Length > 0) {
                    pos = bootloadNumStr.IndexOf(',');
                    if (pos != -1) { string tmp = bootloadNumStr.Substring(pos + 1); bootloadNumStr = bootloadNumStr.Substring(0, pos); bootloadVerStr = tmp; }
                } else { bootloadNumStr = "NOT_PRESENT"; bootloadVerStr = "0"; }

                LegacyDeviceIdentity idn = LegacyIdentity.IdentifyFromDevicePartNumber(procNumStr);
                if (idn != null) {
                    Device.IdentityInfo.Name = idn.DeviceName;
                    Device.IdentityInfo.Family = idn.Family;
                } else {
                    Device.IdentityInfo.Name = "Other Torridon Device";
                    Device.IdentityInfo.Family = "Torridon System";
                }

                Device.IdentityInfo.PartNumber = procNumStr;
                Device.IdentityInfo.FirmwareNumber = fwNumStr;
                Device.IdentityInfo.FirmwareVer = Convert.ToDecimal(fwVerStr, System.Globalization.CultureInfo.GetCultureInfo("en"));
                Device.IdentityInfo.BootloaderNumber = bootloadNumStr;
                Device.IdentityInfo.BootloaderVer = Convert.ToDecimal(bootloadVerStr, System.Globalization.CultureInfo.GetCultureInfo("en"));
                // This format carries no FPGA information, so any earlier entries are cleared.
                Device.IdentityInfo.FpgaNumbers.Clear();
            } catch {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads up to three 16-character slices: bootloader "number,version", firmware
        /// "number,version", then serial number. Blank slices or ones starting with NUL mean
        /// "NOT_PRESENT". On any exception the identity is set to null and false returned.
        /// </summary>
        private bool ParseStandardUsbBootIdn(String IdentityStr, AttachedDevice Device) {
            bool result = false;
            try {
                int bytesToProcess = 16;
                LegacyDeviceIdentity idn = null;
                if (IdentityStr.Length < 16) { bytesToProcess = IdentityStr.Length; }
                if (bytesToProcess > 0) {
                    string tmp = IdentityStr.Substring(0, bytesToProcess);
                    if (tmp[0] != (char)0 && tmp.Trim().Length > 0) {
                        int pos = tmp.IndexOf(',');
                        if (pos != -1) {
                            if (tmp[0] != 'Q') { Device.IdentityInfo.BootloaderNumber = "QTL" + tmp.Substring(0, pos); } else { Device.IdentityInfo.BootloaderNumber = tmp.Substring(0, pos); }
                            // The version runs from after the comma to one character before the
                            // slice's end. Example: "B12,1.2" padded with spaces to 16 gives pos
                            // 3, then 11 characters from index 4, trimmed to 1.2.
                            Device.IdentityInfo.BootloaderVer = Convert.ToDecimal(IdentityStr.Substring(pos + 1, tmp.Length - pos - 2).Trim(), System.Globalization.CultureInfo.GetCultureInfo("en"));
                        } else {
                            if (tmp[0] != 'Q') { Device.IdentityInfo.BootloaderNumber = "QTL" + tmp.Substring(0, bytesToProcess).Trim(); } else { Device.IdentityInfo.BootloaderNumber = tmp.Substring(0, bytesToProcess).Trim(); }
                        }
                    } else {
                        Device.IdentityInfo.BootloaderNumber = "NOT_PRESENT";
                        Device.IdentityInfo.BootloaderVer = 0.0M;
                    }
                    IdentityStr = IdentityStr.Remove(0, bytesToProcess);
                }
                bytesToProcess = 16;
                if (IdentityStr.Length < 16) { bytesToProcess = IdentityStr.Length; }
                if (bytesToProcess > 0) {
                    string tmp = IdentityStr.Substring(0, bytesToProcess);
                    if (tmp[0] != (char)0 && tmp.Trim().Length > 0) {
                        int pos = tmp.IndexOf(',');
                        if (pos != -1) {
                            Device.IdentityInfo.FirmwareNumber = tmp.Substring(0, pos);
                            Device.IdentityInfo.FirmwareVer = Convert.ToDecimal(tmp.Substring(pos + 1, tmp.Length - pos - 2).Trim(), System.Globalization.CultureInfo.GetCultureInfo("en"));
                        } else {
                            // A firmware slice without a comma is marked "NOT_VALID" rather than
                            // missing.
                            Device.IdentityInfo.FirmwareNumber = "NOT_VALID";
                            Device.IdentityInfo.FirmwareVer = 0.0M;
                        }
                    } else {
                        Device.IdentityInfo.FirmwareNumber = "NOT_PRESENT";
                        Device.IdentityInfo.FirmwareVer = 0.0M;
                    }
                    IdentityStr = IdentityStr.Remove(0, bytesToProcess);
                }

                // PartNumber is normally still null on the fresh identity, so the lookup usually
                // goes by firmware number.
                if ( Device.IdentityInfo.PartNumber != null && Device.IdentityInfo.PartNumber != "NOT_PRESENT" ) {
                    idn = LegacyIdentity.IdentifyFromDevicePartNumber(Device.IdentityInfo.PartNumber);
                } else if ( Device.IdentityInfo.FirmwareNumber != null && Device.IdentityInfo.FirmwareNumber != "NOT_PRESENT") {
                    idn = LegacyIdentity.IdentifyFromDeviceFwNumber(Device.IdentityInfo.FirmwareNumber);
                }
                if (idn != null) {
                    Device.IdentityInfo.Family = idn.Family;
                    Device.IdentityInfo.Name = idn.DeviceName;
                    Device.IdentityInfo.PartNumber = idn.PartNumber;
                }

                // The part number is the prefix plus the serial up to its last '-'. Example:
                // "12-34-567" gives "12-34" after the prefix. A serial without '-' makes
                // Substring(0, -1) throw, which fails the whole parse.
                String serialNo = IdentityStr.Substring(0, Math.Min(16, IdentityStr.Length)).Trim();
                if ( serialNo.Length>0 && serialNo[0]!=(char)0 ) {  //Have some text
                    int position = serialNo.LastIndexOf('-');
                    Device.IdentityInfo.PartNumber = "QTL" + serialNo.Substring(0, position);
                    Device.IdentityInfo.SerialNumber = serialNo.Trim(new char[] { (char)00 });  //QTL940-08-383 - trims are beacuse otherwise the FPGA string is ripped off
                }

                result = true;
            } catch {
                result = false;
            }
            if (!result) {
                // IdentifyUSBDevice restores the previous identity afterwards when this returns
                // false.
                Device.IdentityInfo = null;
            }
            return result;
        }

        /// <summary>
        /// Runs on the timer thread under mAttachedDevicesLock. Finds an existing entry by
        /// connection, then by identity; a match absorbs the new identity, signature and any new
        /// connection types, otherwise the device is inserted as new, with an enclosure created
        /// first when needed. Events go out asynchronously after the list has changed.
        /// </summary>
        private void DeviceDiscovered(AttachedDevice Device) {
            lock (mAttachedDevicesLock){
                AttachedDevice Original = DeviceWithMatchingConnection(Device);  //Try to find the original device by the same Connection Signature
                if (Original == null) {
                    Original = DeviceWithIdentity(Device.IdentityInfo);
                    // XOR: an identity match counts only if both are controller sub-devices or
                    // neither is.
                    if (Original != null && Original.IsControllerSubDevice ^ Device.IsControllerSubDevice) { Original = null; }  //Array Controller SubDevices and normal devices are both reported and saved together, so need to differentiate between them
                }
                if (Original != null) {  //Have seen this device before
                    //Update the Original device with any new identity information, Connection Signature and disciovered connections
                    Original.IdentityInfo.Merge(Device.IdentityInfo);
                    Original.ConnectionSignature.Merge(Device.ConnectionSignature);
                    // Identifying talks to the device while mAttachedDevicesLock is held, so every
                    // other list user waits for it.
                    if (!Original.IdentityInfo.HasBeenIdentified && mForceIdentification) { IdentifyDevice(Original); }  //Do this last so that we can tell that the device already has a connection

                    bool newConnectionsWereAdded = false;
                    ConnectionsChangedEventArgs ConnectionsFound = new ConnectionsChangedEventArgs(Original, mCurrentScanId);
                    // Every discovered type is added again, not only new ones, but only new types
                    // are reported. ArrayController connections are not in the switch, so they are
                    // never copied onto an existing device.
                    foreach (KeyValuePair<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> newlyDiscoveredConnection in Device.AvailableConnectionTypes) {
                        EnumeratedDeviceTarget.CommsType type = newlyDiscoveredConnection.Key;
                        EnumeratedDeviceTarget target = newlyDiscoveredConnection.Value;
                        //Call the Add MEthods etc again to ensure that they are in the correct orders off connection preference
                        if (!Original.AvailableConnectionTypes.ContainsKey(type)) {
                            newConnectionsWereAdded = true;
                            ConnectionsFound.ConnectionAdded(target);
                        }
                        switch (type) {
                            case EnumeratedDeviceTarget.CommsType.Usb:
                                Original.AddFormOfCommunication(target);
                                Original.UsbConnectionType = Device.UsbConnectionType;
                                break;
                            case EnumeratedDeviceTarget.CommsType.Serial:
                                Original.AddFormOfCommunication(target);
                                break;
                            case EnumeratedDeviceTarget.CommsType.Rest:
                                Original.AddFormOfCommunication(target);
                                break;
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                Original.AddFormOfCommunication(target);
                                break;
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                                Original.AddFormOfCommunication(target);
                                break;
                        }
                    }
                    if (newConnectionsWereAdded) {
                        // Re-sorting puts the merged connections back in preference order and
                        // drops types the order does not list.
                        Original.AvailableConnectionTypes = SortDeviceConnectionTypes(Original.AvailableConnectionTypes);
                        OnDeviceConnectionsChanged(ConnectionsFound);  //Call the connections changed method to indicate to subscribers that the device had failed to identify and now might be able to, and that devices can connect via a new path
                    }
                } else {  //New Device
                    Device.AvailableConnectionTypes = SortDeviceConnectionTypes(Device.AvailableConnectionTypes);
                    if (Device.AvailableConnectionTypes.Count < 1) {  //Must have device connections - could happen if using a Terminal_Any constructor and the method inappropriately associated Serial and Ethernet devices together (doesn't Renmeza_Identify() for both and is absent at the moment)
                        return;
                    } else {
                        ConnectionsChangedEventArgs ConnectionsFound = new ConnectionsChangedEventArgs(Device, mCurrentScanId);
                        if (!Device.IdentityInfo.HasBeenIdentified && mForceIdentification) { IdentifyDevice(Device); }  //Do this last so that we can tell that the device already has a connection
                        if (Device.AvailableConnectionTypes.ContainsKey(EnumeratedDeviceTarget.CommsType.ArrayController)) {
                            // ParentDevice must already be set for array-controller children, as
                            // ScanForSubDevices does.
                            Device.ParentDevice.NumberOfSubDevices++;
                        }
                        foreach (EnumeratedDeviceTarget target in Device.AvailableConnectionTypes.Values) {
                            ConnectionsFound.ConnectionAdded(target);
                        }
                        // Devices in a multi-module enclosure are placed under an enclosure entry
                        // found by enclosure serial number, replacing any parent set earlier.
                        if (Device.IdentityInfo.PartOfMultiDeviceEnclosure) {  //The device is part of a multi-Module Enclosure (e.g. QTL1999-04)
                            AttachedDevice Enclosure = FindEnclosure(Device.IdentityInfo);
                            if (Enclosure == null) {  //The Enclosure is not yet known - Create it
                                Enclosure = new AttachedEnclosure(Device);
                                //We can't presume to know anything about enclosure connections other than the router that we are aware of the Enclosure through (if available)
                                Enclosure.AvailableConnectionTypes = new Dictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget>();
                                // The enclosure is inserted before its first child, so that
                                // child's FindNewPosition can find it as parent.
                                InsertDevice(Enclosure);
                            }
                            Device.ParentDevice = Enclosure;
                        }
                        InsertDevice(Device);
                        OnNewDeviceFound(Device, ConnectionsFound);
                    }
                }
            }
        }
        /// <summary>
        /// The position is computed and used under one lock hold, so no other insert can shift the
        /// index in between.
        /// </summary>
        private void InsertDevice(AttachedDevice Device) {
            lock (mAttachedDevicesLock){
                int NewPosition = FindNewPosition(Device);
                mAttachedDevices.Insert(NewPosition, Device);
            }
        }
        /// <summary>
        /// Children go after their parent, ordered among siblings by controller port Address or by
        /// EnclosurePosition; an enclosure with a parent goes after all siblings. A parentless
        /// controller or enclosure takes the index of its first listed child, landing above it.
        /// Everything else is appended. Example: parent at 3 with siblings "1" and "3"; a new "2"
        /// returns 3 + 1 + 1 = 5.
        /// </summary>
        private int FindNewPosition(AttachedDevice Device) {
            if (Device.ParentDevice != null) {  //We assume that Enclosures and Z2000 Test Boards will have no Parent devices
                // DevicePosition matches by SerialNumber and returns -1 when the parent is not
                // listed, which puts the child near the start of the list.
                int parentPostion = DevicePosition(Device.ParentDevice);
                AttachedDevice[] SiblingDevices = FindChildren(Device.ParentDevice);
                if (Device.IsEnclosure) {
                    return parentPostion + SiblingDevices.Length + 1;
                } else if (Device.IsControllerSubDevice) {  //Sort based on power connection
                    for (int i = 0; i < SiblingDevices.Length; i++) {
                        // String comparison, not numeric: "10" sorts before "9".
                        if (Device.DeviceTarget.Address.CompareTo(SiblingDevices[i].DeviceTarget.Address) < 0) {
                            return (parentPostion + i + 1);
                        }
                    }
                } else {  //Sort based on slot connection
                    for (int i = 0; i < SiblingDevices.Length; i++) {
                        if (Device.IdentityInfo.EnclosurePosition.CompareTo(SiblingDevices[i].IdentityInfo.EnclosurePosition) < 0) {
                            return (parentPostion + i + 1);
                        }
                    }
                }
                return (parentPostion + SiblingDevices.Length + 1);
            } else if (Device.IsController || Device.IsEnclosure) {  //Keep it from sorting info sections of enclosures and controllers, so that their childrent are grouped together properly
                int parentPostion = -1;
                lock (mAttachedDevicesLock){
                    for (int i = 0; i < mAttachedDevices.Count; i++) {
                        if (mAttachedDevices[i].ParentDevice == Device) {
                            parentPostion = i;
                            break;
                        }
                    }
                }
                if (parentPostion > -1) {
                    return parentPostion;
                }
            }
            // Read outside the lock here, but every call comes through InsertDevice, which already
            // holds it.
            return mAttachedDevices.Count;
        }
        /// <summary>
        /// Ranks by index in the preference order, with unlisted types at int.MaxValue, so two
        /// unlisted types give false. Needs a non-null preference order.
        /// </summary>
        private bool CompareConnections(EnumeratedDeviceTarget.CommsType Comm1, EnumeratedDeviceTarget.CommsType Comm2) {
            //Returns true if Comm1 has a higher priority than Comm2
            int Comm1Pos = int.MaxValue, Comm2Pos = int.MaxValue;
            for (int i = 0; i < mConnectionPreferenceOrder.Length; i++) {
                if (mConnectionPreferenceOrder[i] == Comm1) { Comm1Pos = i; }
                if (mConnectionPreferenceOrder[i] == Comm2) { Comm2Pos = i; }
            }
            return (Comm1Pos < Comm2Pos);
        }
        /// <summary>
        /// Builds a new dictionary by inserting connections in preference order, leaving out types
        /// the order does not list; with no order the connections are copied as they are.
        /// </summary>
        private Dictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> SortDeviceConnectionTypes(Dictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> Connections) {
            Dictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> newConnections = new Dictionary<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget>();
            if (mConnectionPreferenceOrder != null) {
                foreach (EnumeratedDeviceTarget.CommsType conn in mConnectionPreferenceOrder) {
                    if (Connections.ContainsKey(conn)) {
                        newConnections.Add(conn, Connections[conn]);
                    }
                }
            } else {
                foreach (KeyValuePair<EnumeratedDeviceTarget.CommsType, EnumeratedDeviceTarget> connPair in Connections) {
                    newConnections.Add(connPair.Key, connPair.Value);
                }
            }
            return newConnections;
        }

        /// <summary>
        /// No I/O: builds a USB target from the path key and never returns null.
        /// </summary>
        private EnumeratedDeviceTarget LocateUsbTargets(KeyValuePair<string, string> Paths) {
            EnumeratedDeviceTarget foundTarget = new EnumeratedDeviceTarget();
            foundTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.Usb;
            foundTarget.UsbPath = Paths.Key;
            foundTarget.DevicePath = Paths.Key;
            return foundTarget;
        }
        /// <summary>
        /// Opens the port, checks it answers and sends "version"; only a first reply line
        /// containing "Firmware Version" yields a target, otherwise null. The port is always
        /// closed, and exceptions are not caught here, so they reach the serial worker.
        /// </summary>
        private EnumeratedDeviceTarget LocateSerialTargets(string ComPort) {
            Renmeza.Torridon.Terminal.UsartComms commsObj = null;
            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate Serial") ) {
                try {
                    commsObj = new Renmeza.Torridon.Terminal.UsartComms(ComPort, false, mSerialTimeout);
                    commsObj.OpenPort();
                    if ( commsObj.CheckComms() ) {  //Checks that the device is responding to commmands ( identification also checks this )
                        SynchronousResponseReader rawLines = commsObj.RunCommand("version");
                        List<String> lines = rawLines.TerminalResponse;
                        if (rawLines.Success && lines.Count > 0 && lines[0].Contains("Firmware Version")) {
                            EnumeratedDeviceTarget foundTarget= new EnumeratedDeviceTarget();
                            foundTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.Serial;
                            foundTarget.SerialPort = ComPort;
                            foundTarget.DevicePath = ComPort;
                            return foundTarget;
                        }
                    }
                } finally {
                    if (commsObj != null) { commsObj.Close(); }
                }
            }
            return null;
        }
        /// <summary>
        /// Probes one address directly: resolves it, pings it, optionally asks it over unicast UDP,
        /// then probes REST, TCP and Telnet and identifies the device on the first target that
        /// answered. Returns the identified device or null.
        /// </summary>
        private AttachedDevice LocateEthernetDevice(string IpAddress, IpAddressInfo InfoFromScan) {
            //Locate TCP Target then retrieve serial number and create a new AttachedDevice else ex
            List<EnumeratedDeviceTarget> EthernetConnections = new List<EnumeratedDeviceTarget>();
            bool identifyNewIps = true;
            bool connectionFound = false;
            AttachedDevice LocatedDevice = new AttachedDevice(getOpenParameters());
            LocatedDevice.UsbTimeout = mUsbTimeout;
            LocatedDevice.SerialTimeout = mSerialTimeout;
            LocatedDevice.LanTimeout = mLanTimeout;
            IPAddress ip;
            LocatedDevice.ConnectionSignature.IpAddress = IpAddress;

            // Host names are resolved too; the first address returned is used, and a failed lookup
            // returns null.
            try { ip = Dns.GetHostAddresses(IpAddress)[0]; } catch { return null; }

            bool verified;
            try {
                PingReply reply;
                using (Ping sender = new Ping()) {
                    // mPingLock lets only one ping run at a time across the parallel probes.
                    lock(mPingLock){
                        reply = sender.Send(ip);
                    }
                }
                if (reply.Status == IPStatus.Success) {
                    verified = true;
                } else {
                    verified = false;
                }
            } catch (System.NotSupportedException) {  //Ping not supported on Android phones but TCP is
                verified = true;
            } catch {  //some other network error
                verified = false;
            }
            if (!verified) {
                return null;
            }
            // Unicast UDP is tried only when UDP is enabled, no broadcast reply has been seen, the
            // address is not marked No, and no broadcast listener is open. A UDP answer ends the
            // probe here.
            if (mUdpEnabled) {
                if (!mUdpBroadcastWorking) { //Use as an alternative to broadcasts
                    if (InfoFromScan.SupportsUdp != UdpSupported.No) {
                        if (mUdp.UdpClient == null) {
                            AttachedDevice UdpDevice = LocateUdpDevice(ip);
                            if (UdpDevice != null) {
                                return UdpDevice;
                            }
                        }
                    }
                }
            }
            if (InfoFromScan.Connections.Count < 1) {
                List<EnumeratedDeviceTarget.CommsType> Connections = new List<EnumeratedDeviceTarget.CommsType>();
                // Without a preference order every Ethernet type is probed. The first type that
                // answers a real probe stops full probing. Later types are only added if
                // ConnectionExists reports them.
                foreach (EnumeratedDeviceTarget.CommsType preferenceOrderType in mConnectionPreferenceOrder ?? new EnumeratedDeviceTarget.CommsType[]{ EnumeratedDeviceTarget.CommsType.Rest, EnumeratedDeviceTarget.CommsType.Tcp, EnumeratedDeviceTarget.CommsType.Telnet }) {
                    if (!connectionFound) {
                        switch (preferenceOrderType) {
                            case EnumeratedDeviceTarget.CommsType.Rest:
                                foreach (EnumeratedDeviceTarget foundTarget in LocateRestTargets(IpAddress)) {
                                    foundTarget.LastScanDetected = mEthernetScanCounter;
                                    EthernetConnections.Add(foundTarget);
                                    Connections.Add(preferenceOrderType);
                                    connectionFound = true;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                foreach (EnumeratedDeviceTarget foundTarget in LocateTcpTargets(IpAddress)) {
                                    foundTarget.LastScanDetected = mEthernetScanCounter;
                                    EthernetConnections.Add(foundTarget);
                                    Connections.Add(preferenceOrderType);
                                    connectionFound = true;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                                foreach (EnumeratedDeviceTarget foundTarget in LocateTelnetTargets(IpAddress)) {
                                    foundTarget.LastScanDetected = mEthernetScanCounter;
                                    EthernetConnections.Add(foundTarget);
                                    Connections.Add(preferenceOrderType);
                                    connectionFound = true;
                                }
                                break;
                        }
                    } else {
                        EnumeratedDeviceTarget Target = new EnumeratedDeviceTarget();
                        Target.EthernetPath = IpAddress;
                        Target.DevicePath = IpAddress;
                        Target.DeviceComms = preferenceOrderType;
                        if (LocatedDevice.ConnectionExists(Target)) {
                            Target.LastScanDetected = mEthernetScanCounter;
                            EthernetConnections.Add(Target);
                            Connections.Add(preferenceOrderType);
                        }
                    }
                }
                // Stores the types that worked, so later scans of this record try only these, in
                // this order.
                InfoFromScan.Connections = Connections; 
            } else {
                // Later scans try only the types that worked before and set Connected on the
                // record when one answers.
                foreach (EnumeratedDeviceTarget.CommsType connectionType in InfoFromScan.Connections) {
                    if (!connectionFound) {
                        switch (connectionType) {
                            case EnumeratedDeviceTarget.CommsType.Rest:
                                foreach (EnumeratedDeviceTarget foundTarget in LocateRestTargets(IpAddress)) {
                                    foundTarget.LastScanDetected = mEthernetScanCounter;
                                    EthernetConnections.Add(foundTarget);
                                    InfoFromScan.Connected = true;
                                    connectionFound = true;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                foreach (EnumeratedDeviceTarget foundTarget in LocateTcpTargets(IpAddress)) {
                                    foundTarget.LastScanDetected = mEthernetScanCounter;
                                    EthernetConnections.Add(foundTarget);
                                    InfoFromScan.Connected = true;
                                    connectionFound = true;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                                foreach (EnumeratedDeviceTarget foundTarget in LocateTelnetTargets(IpAddress)) {
                                    foundTarget.LastScanDetected = mEthernetScanCounter;
                                    EthernetConnections.Add(foundTarget);
                                    InfoFromScan.Connected = true;
                                    connectionFound = true;
                                }
                                break;
                        }
                    } else {
                        EnumeratedDeviceTarget Target = new EnumeratedDeviceTarget();
                        Target.EthernetPath = IpAddress;
                        Target.DevicePath = IpAddress;
                        Target.DeviceComms = connectionType;
                        if (LocatedDevice.ConnectionExists(Target)) {
                            Target.LastScanDetected = mEthernetScanCounter;
                            EthernetConnections.Add(Target);
                            InfoFromScan.Connected = true;
                        }
                    }
                }
            }

            // The first target is used for identification, which is tried twice before that target
            // is recorded as failed and the next is tried. After one succeeds, remaining targets
            // are added for types the device does not have yet.
            foreach (EnumeratedDeviceTarget foundTarget in EthernetConnections) {
                if (identifyNewIps) {
                    LocatedDevice.DeviceTarget = foundTarget;
                    if (IdentifyTerminalDevice(LocatedDevice, true) ) {
                        // Identification may already have added connection types; the target is
                        // added only when none exist.
                        if (LocatedDevice.AvailableConnectionTypes.Count == 0) {
                            LocatedDevice.AddFormOfCommunication( foundTarget );
                        }
                        identifyNewIps = false;
                    } else if (IdentifyTerminalDevice(LocatedDevice, true) ) {
                        if (LocatedDevice.AvailableConnectionTypes.Count == 0) {
                            LocatedDevice.AddFormOfCommunication( foundTarget );
                        }
                        identifyNewIps = false;
                    } else {
                        lock (mFailedTargetsLock) { mFailedTargets.Add(foundTarget); }
                    }
                } else if(!LocatedDevice.AvailableConnectionTypes.ContainsKey(foundTarget.DeviceComms)) {
                    LocatedDevice.AddFormOfCommunication( foundTarget );
                }
            }

            if (!identifyNewIps) {  //So long as they didnt locate a Renmeza device previously unknown to us
                // Marks the stored record, which ScanForEthernetDevices added before this runs, so
                // later probes of this address skip unicast UDP.
                mKnownIpAddresses[IpAddress].SupportsUdp = UdpSupported.No; 
                return LocatedDevice;  //Return the last found AttachedDevice so we don't loose the details - one day support multiple new devices
            }
            return null;
        }
        /// <summary>
        /// Sends one unicast discovery message to the address and waits for a single reply, bounded
        /// by the LAN timeout; a SocketException, including the timeout, returns null. The reply
        /// goes through IdentifyEthernetDevice like a broadcast reply.
        /// </summary>
        public AttachedDevice LocateUdpDevice(IPAddress AbsoluteAddress) {
            //Use UDP to talk to a module (used when broadcasts aren't allowed due to security restrictions)
            UdpState udp = new UdpState();
            udp.UdpClient = new UdpClient();
            udp.UdpClient.Client.ReceiveTimeout = (int)mLanTimeout;
            udp.EP = new IPEndPoint(AbsoluteAddress, 30303);
            //Bind to any port so that we can listen for a response if sending to 255.255.255.255
            IPEndPoint listeningEP = new IPEndPoint(IPAddress.Any, 0);
            udp.UdpClient.Client.Bind(listeningEP);
            udp.UdpClient.EnableBroadcast = false;
            udp.UdpClient.MulticastLoopback = false;
            mCheckFoundDevicesTimer.Enabled = true;
            try {
                // The flag is shared with UdpPacketRecieved; it is set so IdentifyEthernetDevice
                // accepts this reply and cleared in finally, which applies to broadcast listening
                // too.
                mUdpScanInProgress = true;
                //Create the PING message
                byte[] message = ASCIIEncoding.ASCII.GetBytes("Discovery: Who is out there?");
                //Send the message then wait for a response up to the Timeout
                udp.UdpClient.Send(message, message.Length, new IPEndPoint(AbsoluteAddress, 30303));
                // Receive fills udp.EP with the sender's endpoint, whose address keys the device.
                Byte[] RecieveContent = udp.UdpClient.Receive(ref udp.EP);
                return IdentifyEthernetDevice(RecieveContent, udp.EP.Address.ToString());
            } catch (SocketException) {  //No UDP response
                return null;
            } finally {
                mUdpScanInProgress = false;
                udp.UdpClient.Close();
                udp.UdpClient = null;
            }
        }
        /// <summary>
        /// Returns null unless the parameterised constructor supplied parameters.
        /// </summary>
        protected OpenParameters getOpenParameters() {
            OpenParameters retVal = null;
            if( locateParameters != null ){
                retVal = locateParameters.openParameters;
            }
            return retVal;
        }
        /// <summary>
        /// Opens a REST connection, checks it answers and sends "version"; a first reply line
        /// containing "Firmware Version" yields one target. Any failure returns the empty list.
        /// Holds the generic communication guard throughout.
        /// </summary>
        private List<EnumeratedDeviceTarget> LocateRestTargets(string RestName) {
            Renmeza.Torridon.Terminal.RestComms commsObj = null;
            List<EnumeratedDeviceTarget> foundTargets = new List<EnumeratedDeviceTarget>();
            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate ReST") ) {
                try {
                    commsObj = new Renmeza.Torridon.Terminal.RestComms(RestName, mLanTimeout, getOpenParameters());
                    commsObj.OpenPort();
                    if (commsObj == null) {  //Serial device not available, or it has recently been disconnected
                        return foundTargets;  //null;
                    }
                    if (commsObj.CheckComms()) {  //Checks that the device is responding to commmands ( identification also checks this )
                        try {
                            SynchronousResponseReader rawLines = commsObj.RunCommand("version");
                            List<String> lines = rawLines.TerminalResponse;
                            if (rawLines.Success && lines[0].Contains("Firmware Version")) {
                                // The stored path is the IP the connection resolved, which may
                                // differ from the name that was passed.
                                string foundIp = commsObj.TargetIp.ToString();
                                EnumeratedDeviceTarget foundTarget = new EnumeratedDeviceTarget();
                                foundTarget.EthernetPath = foundIp;
                                foundTarget.DevicePath = foundIp;
                                foundTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.Rest;
                                // Each target gets its own copy of the open parameters.
                                foundTarget.openParameters = getOpenParameters().Clone();
                                foundTargets.Add(foundTarget);
                            } else {
                                return foundTargets;  //Locating the ReST connection also wasn't enough to get the user a device
                            }
                        } catch {
                            return foundTargets;  //Locating the ReST connection also wasn't enough to get the user a device
                        }
                    } else {
                        return foundTargets;  //Locating the ReST connection wasn't enough to get the user a device
                    }
                } catch {
                    commsObj = null;
                } finally {
                    if (commsObj != null) { commsObj.Close(); }
                }
            }
            return foundTargets;
        }
        /// <summary>
        /// Same flow as LocateRestTargets over TCP, with -1 passed as the port argument.
        /// </summary>
        private List<EnumeratedDeviceTarget> LocateTcpTargets(string TcpName) {
            Renmeza.Torridon.Terminal.TCPComms commsObj = null;
            List<EnumeratedDeviceTarget> foundTargets = new List<EnumeratedDeviceTarget>();
            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate TCP") ) {
                try {
                    commsObj = new Renmeza.Torridon.Terminal.TCPComms(TcpName, -1, mLanTimeout);
                    commsObj.OpenPort();
                    if (commsObj == null) {  //Serial device not available, or it has recently been disconnected
                        return foundTargets;  //null;
                    }
                    if (commsObj.CheckComms()) {  //Checks that the device is responding to commmands ( identification also checks this )
                        SynchronousResponseReader rawLines = commsObj.RunCommand("version");
                        List<String> lines = rawLines.TerminalResponse;
                        if (rawLines.Success && lines[0].Contains("Firmware Version")) {
                            string foundIp = commsObj.TargetIp.ToString();
                            EnumeratedDeviceTarget foundTarget = new EnumeratedDeviceTarget();
                            foundTarget.EthernetPath = foundIp;
                            foundTarget.DevicePath = foundIp;
                            foundTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.Tcp;
                            foundTargets.Add(foundTarget);
                        } else {
                            return foundTargets;  //Locating the ReST connection also wasn't enough to get the user a device
                        }
                    } else {
                        return foundTargets;  //Locating the ReST connection wasn't enough to get the user a device
                    }
                } catch {
                    commsObj = null;
                } finally {
                    if (commsObj != null) { commsObj.Close(); }
                }
            }
            return foundTargets;
        }
        /// <summary>
        /// Same flow over Telnet on port 23; here a false OpenPort returns early.
        /// </summary>
        private List<EnumeratedDeviceTarget> LocateTelnetTargets(string TelnetName) {
            Renmeza.Torridon.Terminal.TelnetComms commsObj = null;
            List<EnumeratedDeviceTarget> foundTargets = new List<EnumeratedDeviceTarget>();
            using (new LockDeviceCommunications(null, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate Telnet") ) {
                try {
                    commsObj = new Renmeza.Torridon.Terminal.TelnetComms(TelnetName, 23, mLanTimeout);
                    if (commsObj == null) {  //Serial device not available, or it has recently been disconnected
                        return foundTargets;  //null;
                    }

                    if (!commsObj.OpenPort()) {
                        return foundTargets;  //null;
                    }

                    if (commsObj.CheckComms()) {  //Checks that the device is responding to commmands ( identification also checks this )

                        SynchronousResponseReader rawLines = commsObj.RunCommand("version");
                        List<String> lines = rawLines.TerminalResponse;
                        if (rawLines.Success && lines[0].Contains("Firmware Version")) {
                            string foundIp = commsObj.TargetIp.ToString();
                            EnumeratedDeviceTarget foundTarget = new EnumeratedDeviceTarget();
                            foundTarget.EthernetPath = foundIp;
                            foundTarget.DevicePath = foundIp;
                            foundTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.Telnet;
                            foundTargets.Add(foundTarget);
                        } else {
                            return foundTargets;  //Locating the ReST connection also wasn't enough to get the user a device
                        }
                    } else {
                        return foundTargets;  //Locating the ReST connection wasn't enough to get the user a device
                    }
                } catch {
                    commsObj = null;
                } finally {
                    if (commsObj != null) {commsObj.Close();}
                }
            }
            return foundTargets;
        }
        /// <summary>
        /// Sends conf:list:modules? to the controller and makes one target per reply line, using
        /// the text before the first colon as the controller port address. A first line starting
        /// with FAIL yields nothing; later bad lines record an error but the other lines are still
        /// used. Exceptions are not caught here.
        /// </summary>
        private List<EnumeratedDeviceTarget> LocateArraySubTargets(AttachedDevice Controller, bool CloseConnection) {
            List<EnumeratedDeviceTarget> foundTargets = new List<EnumeratedDeviceTarget>();
            string Error = null;
            using (new LockDeviceCommunications(Controller.IdentityInfo.SerialNumber, "Thread " + Thread.CurrentThread.ManagedThreadId + " Locate Sub Devices") ) {
                try {
                    if (ConnectToDevice(Controller)) {
                        SynchronousResponseReader rawLines = Controller.ExecuteTerminalCommand("conf:list:modules?");
                        List<String> lines = rawLines.TerminalResponse;
                        if (rawLines.Success) {
                            if (lines != null && lines.Count>0) {
                                if (lines[0].IndexOf("FAIL") == 0) {
                                    Error = "conf:list:modules? command failed on " + Controller.IdentityInfo.PrimarySerialNumber;
                                } else {
                                    foreach(string line in lines) {
                                        if (line.IndexOf("FAIL") == 0) {
                                            Error = "conf:list:modules? contained a failure on " + Controller.IdentityInfo.PrimarySerialNumber;
                                        } else {
                                            // Example: a line "A1:rest" gives Address "A1".
                                            int index = line.IndexOf(':');
                                            if (index!=-1) {
                                                string address = line.Substring(0, index);
                                                EnumeratedDeviceTarget foundTarget = new EnumeratedDeviceTarget();
                                                foundTarget.DeviceComms = EnumeratedDeviceTarget.CommsType.ArrayController;
                                                foundTarget.DevicePath = null;
                                                foundTarget.Address = address;
                                                foundTargets.Add(foundTarget);
                                            } else {
                                                Error = "conf:list:modules? contained an invalid response on " + Controller.IdentityInfo.PrimarySerialNumber;
                                            }
                                        }
                                    }
                                }
                            } 
                        } else {
                            // An "Invalid Response" error records no error text.
                            if (rawLines.Error != "Invalid Response") {
                                Error = "No response for conf:list:modules? on " + Controller.IdentityInfo.PrimarySerialNumber;
                            }
                        }
                    } else {
                        Error = "Failed to open a " + Controller.DeviceTarget.DeviceComms + " connection to " + Controller.IdentityInfo.PrimarySerialNumber;
                    }
                } finally {
                    if (!mKeepConnectionOpen && CloseConnection) {
                        Controller.CloseConnection();
                    }
                    if (Error != null) {
                        // A new error replaces any earlier one for this controller.
                        mArrayControllerScansErrors.AddOrUpdate(Controller.IdentityInfo.PrimarySerialNumber, Error, (string key, string oldValue) => { return Error; });
                    }
                }
            }
            return foundTargets;
        }
        /// <summary>
        /// Closes any previous listener, then, when UDP and broadcasts are both enabled, binds a
        /// new client to any local port, posts an asynchronous receive and sends the discovery
        /// message to 255.255.255.255. Returns whether the message was sent. The listener stays
        /// open until the next broadcast or Ethernet scan closes it.
        /// </summary>
        public bool BroadcastUdpDiscoveryMessage() {
            //Cancel any existing UDP scans before commencing new ones
            if (mUdp.UdpClient != null) {
                mUdp.UdpClient.Close();
                mUdp.UdpClient = null;
            }

            IPAddress BroadcastAddress = IPAddress.Parse("255.255.255.255");

            if (mUdpEnabled && mUdpBroadcastEnabled) {
                if (mUdp.UdpClient == null) {
                    mUdp.UdpClient = new UdpClient();
                    // ReceiveTimeout applies only to synchronous Receive, so it does not end the
                    // asynchronous listening started below.
                    mUdp.UdpClient.Client.ReceiveTimeout = (int)mLanTimeout;
                    mUdp.EP = new IPEndPoint(BroadcastAddress, 30303);
                    //Bind to any port so that we can listen for a response if sending to 255.255.255.255
                    IPEndPoint listeningEP = new IPEndPoint(IPAddress.Any, 0);
                    mUdp.UdpClient.Client.Bind(listeningEP);
                }
                mUdp.UdpClient.EnableBroadcast = true;
                mUdp.UdpClient.MulticastLoopback = false;
                mCheckFoundDevicesTimer.Enabled = true;

                // Posted before the send, so a receive is already pending when replies come in.
                mUdp.UdpClient.BeginReceive(new AsyncCallback(UdpPacketRecieved), mUdp);

                mUdpScanInProgress = true;
                //Create the PING message
                byte[] message = ASCIIEncoding.ASCII.GetBytes("Discovery: Who is out there?");
                //Send the message then wait for a response up to the Timeout
                mUdp.UdpClient.Send(message, message.Length, new IPEndPoint(BroadcastAddress, 30303));
                return true;
            } else {
                return false;
            }
        }
        /// <summary>
        /// Compares each listed device's ParentDevice.IdentityInfo with the given parent's using
        /// ==, and returns a snapshot array.
        /// </summary>
        public AttachedDevice[] FindChildren(AttachedDevice ParentDevice) {
            List<AttachedDevice> Children = new List<AttachedDevice>();
            lock (mAttachedDevicesLock){
                foreach (var Device in mAttachedDevices) {
                    if (Device.ParentDevice != null && Device.ParentDevice.IdentityInfo == ParentDevice.IdentityInfo) {
                        Children.Add(Device);
                    }
                }
                return Children.ToArray();
            }
        }
        /// <summary>
        /// First looks for a listed device with an equal signature (by ==), then for one sharing
        /// any of this device's connections. An array-controller connection on a device without a
        /// ParentDevice throws.
        /// </summary>
        public AttachedDevice DeviceWithMatchingConnection(AttachedDevice OriginalDevice) {
            AttachedDevice match = null;
            lock (mAttachedDevicesLock){
                //Try to find it exactly first
                foreach (AttachedDevice Device in mAttachedDevices) {
                    if (Device.ConnectionSignature == OriginalDevice.ConnectionSignature) {
                        return Device;
                    }
                }
            }
            foreach (var Connection in OriginalDevice.AvailableConnectionTypes) {
                //Try to find eaching connecting - cant be the same controller because signatures are different
                if (Connection.Key == EnumeratedDeviceTarget.CommsType.ArrayController) {
                    if ( OriginalDevice.ParentDevice == null ) {
                        throw new Exception(OriginalDevice.IdentityInfo.SerialNumber + " is connected through an Array Controller that cannot be identified");
                    } else {
                        match = DeviceWithConnection(OriginalDevice.AvailableConnectionTypes[EnumeratedDeviceTarget.CommsType.ArrayController], OriginalDevice.ParentDevice.IdentityInfo.SerialNumber);
                        if ( match != null) {
                            return match;
                        }
                    }
                } else {
                    match = DeviceWithConnection(Connection.Value);
                    if (match != null) {
                        return match;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Matches on the field that identifies each transport: USB path, serial port, Ethernet
        /// path, or controller port Address plus parent serial number. An array-controller lookup
        /// without a parent serial number throws.
        /// </summary>
        private AttachedDevice DeviceWithConnection(EnumeratedDeviceTarget Connection, string ParentSerialNumber = null) {
            lock (mAttachedDevicesLock){
                foreach (var Device in mAttachedDevices) {
                    EnumeratedDeviceTarget KnownConnection;
                    if (Device.AvailableConnectionTypes.ContainsKey(Connection.DeviceComms)) {
                        KnownConnection = Device.AvailableConnectionTypes[Connection.DeviceComms];
                        switch (Connection.DeviceComms) {
                            case EnumeratedDeviceTarget.CommsType.Usb:
                                if (KnownConnection.UsbPath == Connection.UsbPath) {
                                    return Device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Serial:
                                if (KnownConnection.SerialPort == Connection.SerialPort) {
                                    return Device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Rest:
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                if (KnownConnection.EthernetPath == Connection.EthernetPath) {
                                    return Device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.ArrayController:
                                if (ParentSerialNumber == null) {
                                    throw new Exception("The array controller for the device at port " + Connection.Address + " cannot be found");
                                } else {
                                    // Listed devices with an array-controller connection are
                                    // expected to have a ParentDevice.
                                    if (KnownConnection.Address == Connection.Address && Device.ParentDevice.IdentityInfo.SerialNumber == ParentSerialNumber) {
                                        return Device;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// String-path twin of the overload above, used by the scans when a path disappears.
        /// </summary>
        public AttachedDevice DeviceWithConnection(EnumeratedDeviceTarget.CommsType Type, string Path, string ParentSerialNumber = null) {
            lock (mAttachedDevicesLock){
                foreach (var Device in mAttachedDevices) {
                    EnumeratedDeviceTarget KnownConnection;
                    if (Device.AvailableConnectionTypes.ContainsKey(Type)) {
                        KnownConnection = Device.AvailableConnectionTypes[Type];
                        switch (Type) {
                            case EnumeratedDeviceTarget.CommsType.Usb:
                                if (KnownConnection.UsbPath == Path) {
                                    return Device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Serial:
                                if (KnownConnection.SerialPort == Path) {
                                    return Device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.Rest:
                            case EnumeratedDeviceTarget.CommsType.Telnet:
                            case EnumeratedDeviceTarget.CommsType.Tcp:
                                if (KnownConnection.EthernetPath == Path) {
                                    return Device;
                                }
                                break;
                            case EnumeratedDeviceTarget.CommsType.ArrayController:
                                if (ParentSerialNumber == null) {
                                    throw new Exception("The array controller for the device at port " + Path + " cannot be found");
                                } else {
                                    if (KnownConnection.Address == Path && Device.ParentDevice.IdentityInfo.SerialNumber == ParentSerialNumber) {
                                        return Device;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Checks all listed devices in parallel while holding the lock; if more than one matches,
        /// whichever write lands last is returned. The break only leaves the inner loop for that
        /// device.
        /// </summary>
        private AttachedDevice DeviceWithIpAddress(string IpAddress) {
            AttachedDevice FoundDevice = null;
            lock (mAttachedDevicesLock){
                Parallel.ForEach(mAttachedDevices, Device => {
                    foreach (var Connection in Device.AvailableConnectionTypes) {
                        if (Connection.Value.EthernetPath!=null && Connection.Value.EthernetPath == IpAddress) {
                            FoundDevice = Device;
                            break;
                        }
                    }
                } );
            }
            return FoundDevice;
        }
        /// <summary>
        /// First listed device whose IdentityInfo Equals the target.
        /// </summary>
        public AttachedDevice DeviceWithIdentity(DeviceIdentity Target) {
            lock (mAttachedDevicesLock){
                foreach (AttachedDevice Device in mAttachedDevices) {
                    if (Device.IdentityInfo.Equals(Target)) {
                        return Device;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// First listed device whose PrimarySerialNumber equals the child's EnclosureSerialNumber.
        /// </summary>
        public AttachedDevice FindEnclosure(DeviceIdentity Child) {
            lock (mAttachedDevicesLock){
                foreach (AttachedDevice Device in mAttachedDevices) {
                    if (Device.IdentityInfo.PrimarySerialNumber == Child.EnclosureSerialNumber) {
                        return Device;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Index of the first listed device with the same SerialNumber, or -1.
        /// </summary>
        private int DevicePosition(AttachedDevice Device) {
            lock (mAttachedDevicesLock){
                for (int i = 0; i < mAttachedDevices.Count; i++) {
                    if (mAttachedDevices[i].IdentityInfo.SerialNumber == Device.IdentityInfo.SerialNumber) {
                        return i;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Removes one connection unless it was seen in the current scan of its kind, and delists
        /// the device when no connections remain. Returns true when it acted. Example: Ethernet
        /// counter 5; a target stamped 5 is kept and false returned, one stamped 4 is removed.
        /// </summary>
        private bool TryRemoveConnection(AttachedDevice Device, EnumeratedDeviceTarget Target) {
            bool DeviceStillExists = false;
            ConnectionsChangedEventArgs ConnectionsLost = new ConnectionsChangedEventArgs(Device, mCurrentScanId);
            ConnectionsLost.ConnectionLost(Target);
            lock (mAttachedDevicesLock){
                switch (Target.DeviceComms) {
                    case EnumeratedDeviceTarget.CommsType.Usb:
                        if (Target.LastScanDetected < mUsbScanCounter) {  //Ignore devices that were detected in the current scan
                            lock (mKnownUsbPathsLock){
                                mKnownUsbPaths.Remove(Target.UsbPath);
                            }
                            DeviceStillExists = true;
                        }
                        break;
                    case EnumeratedDeviceTarget.CommsType.Serial:
                        if (Target.LastScanDetected < mSerialScanCounter) {  //Ignore devices that were detected in the current scan
                            lock (mKnownSerialPortsLock){
                                mKnownSerialPorts.Remove(Target.SerialPort);
                            }
                            DeviceStillExists = true;
                        }
                        break;
                    case EnumeratedDeviceTarget.CommsType.Rest:
                    case EnumeratedDeviceTarget.CommsType.Telnet:
                    case EnumeratedDeviceTarget.CommsType.Tcp:
                        if (Target.LastScanDetected < mEthernetScanCounter) {  //Ignore devices that were detected in the current scan
                            DeviceStillExists = true;
                            mKnownIpAddresses[Target.EthernetPath].Connected = false;
                        }
                        break;
                    // Array-controller connections are always removed, decrementing the parent's
                    // child count.
                    case EnumeratedDeviceTarget.CommsType.ArrayController:
                        //Controllers/hubs aren't searched for continuously - we know what they are connected to, so we only need to act if we knew about a specific type of sub module but it is no longer present
                        //No need to remove the connection type in this case as children are removed instead - the parent controller will be redetected if it becomes available
                        Device.ParentDevice.NumberOfSubDevices--;
                        DeviceStillExists = true;  //Connection has been removed
                        break;
                    default:
                        break;
                }
                if (DeviceStillExists) {
                    try {
                        // The catch covers a type that is no longer present.
                        Device.RemoveFormOfCommunication(Device.AvailableConnectionTypes[Target.DeviceComms]);
                    } catch (Exception) { }  //Remove it if the device is still attached
                    // With no connections left the device is delisted and DeviceWasRemoved raised;
                    // otherwise subscribers get DeviceConnectionsWereChanged.
                    if (Device.AvailableConnectionTypes.Count < 1) {
                        if (Device.IsController) { //Might be two array controllers connected to each other in a daisy chain - break the loop
                            foreach (AttachedDevice child in FindChildren(Device)) {
                                //If we remove the controller AFTER the child element in the list, then we are just removing the parent pointer from the child
                                mAttachedDevices.Remove(child);
                                //Before we close the connection of the parent, we update the child devices
                            }
                            Device.NumberOfSubDevices = 0;  //Remove all array controller sub devices - stops ref to null
                        }
                        // Checked before the device itself is removed, so a length of 1 means this
                        // device is the enclosure's last child.
                        if (Device.IdentityInfo.PartOfMultiDeviceEnclosure && FindChildren(Device.ParentDevice).Length == 1) {  //Remove the parent here
                            mAttachedDevices.Remove(Device.ParentDevice);
                        }
                        mAttachedDevices.Remove(Device);
                        OnDeviceWasRemoved(Device, ConnectionsLost);
                    } else {
                        OnDeviceConnectionsChanged(ConnectionsLost);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// After the lost connection is removed, every remaining connection of the device is tried
        /// too, from last to first; each survives only if it was confirmed in the current scan of
        /// its kind.
        /// </summary>
        private void DeviceConnectionLost(EnumeratedDeviceTarget Connection, string ParentSerialNumber = null) {
            if (Connection == null) { return; }
            AttachedDevice Device =  DeviceWithConnection(Connection, ParentSerialNumber);
            if ( TryRemoveConnection(Device, Connection) ) {
                EnumeratedDeviceTarget[] Connections = Device.AvailableConnectionTypes.Values.ToArray();
                for (int i = Connections.Length - 1; i >= 0; i--) {
                    TryRemoveConnection(Device, Connections[i]);
                }
            }
        }
        /// <summary>
        /// Same as the overload above, but finds the device by type and path; an unknown path is
        /// ignored.
        /// </summary>
        private void DeviceConnectionLost(EnumeratedDeviceTarget.CommsType Type, string PathLost, string ParentSerialNumber = null) {
            //Find the Device with the specified connection
            AttachedDevice Device =  DeviceWithConnection(Type, PathLost, ParentSerialNumber);
            if (Device == null) { return; }
            if ( TryRemoveConnection(Device, Device.AvailableConnectionTypes[Type]) ) {
                EnumeratedDeviceTarget[] Connections = Device.AvailableConnectionTypes.Values.ToArray();
                for (int i = Connections.Length - 1; i >= 0; i--) {
                    TryRemoveConnection(Device, Connections[i]);
                }
            }
        }
        /// <summary>
        /// Elapsed handler of the 100 ms timer. Skips the tick if another is still processing,
        /// otherwise drains the queue completely into DeviceDiscovered.
        /// </summary>
        private void CheckFoundDevices(object sender, EventArgs e) {
            if (mDeviceBeingProcessed) { return; }
            AttachedDevice FoundDevice;
            // Set before a device leaves the queue (ScanJustCompleted reads the queue first), so a
            // device being listed is never missed by both checks.
            mDeviceBeingProcessed = true;
            while (mFoundDevices.TryDequeue(out FoundDevice)) {
                if (FoundDevice != null) {
                    DeviceDiscovered(FoundDevice);
                }
            }
            mDeviceBeingProcessed = false;
        }
        /// <summary>
        /// Callback for each broadcast reply. Once UDP scanning has stopped it returns without
        /// posting another receive, which ends the listening loop. Otherwise it posts the next
        /// receive before parsing, so the next reply can arrive while this one is handled.
        /// </summary>
        public void UdpPacketRecieved(IAsyncResult ar) {
            // Counted first so ScanJustCompleted sees work in progress from the moment the
            // callback starts.
            Interlocked.Increment(ref mUdpPacketsBeingProcessed);
            try {
                if ( !mUdpScanInProgress ) //Cancelled
                {
                    return;
                }
                // The state is a boxed copy of mUdp, so the endpoint EndReceive fills in belongs
                // to this copy.
                UdpState Udp = (UdpState)ar.AsyncState;
                Byte[] RecieveContent = Udp.UdpClient.EndReceive(ar, ref Udp.EP);
                // Only a packet received marks broadcasts as working. Later scans then skip direct
                // probes of addresses that answered over UDP.
                mUdpBroadcastWorking = true;
                Udp.UdpClient.BeginReceive(new AsyncCallback(UdpPacketRecieved), Udp);
                if ( mUdpScanInProgress ){
                    AttachedDevice Device = IdentifyEthernetDevice(RecieveContent, Udp.EP.Address.ToString());
                    // Same multi-mode rule as the USB scan, applied after identification.
                    if (Device != null && Device.IdentityInfo.SerialNumber != null && Device.IdentityInfo.SerialNumber.Contains("QTL1944")) {
                        Device.IsMultiMode = true;
                    }
                    if (Device != null) {
                        mFoundDevices.Enqueue(Device);
                    }
                }
            } catch (ObjectDisposedException) {
                //At the user's request, Udp reception has been cancelled
            } catch (NullReferenceException) {
                //No UDP listening is occouring
            } finally {
                Interlocked.Decrement(ref mUdpPacketsBeingProcessed);
            }
        }
        /// <summary>
        /// Each subscriber is started separately with BeginInvoke, so handlers run concurrently on
        /// pool threads and may finish out of order; their exceptions end up in EndAsyncEvent.
        /// </summary>
        protected virtual void OnNewDeviceFound(AttachedDevice DeviceAdded, ConnectionsChangedEventArgs e) {
            DeviceConnectionChangedHandler handler = NewDeviceWasDiscovered;
            if (NewDeviceWasDiscovered != null) {
                Delegate[] Methods = handler.GetInvocationList();
                for ( int i = 0; i < Methods.Count(); i++ ) {
                    ((DeviceConnectionChangedHandler)Methods[i]).BeginInvoke(DeviceAdded, e, new AsyncCallback(EndAsyncEvent), null);
                }
            }
        }
        /// <summary>
        /// The sender is this LocateDevices, unlike the other device events.
        /// </summary>
        protected virtual void OnDeviceConnectionsChanged(ConnectionsChangedEventArgs e) {
            DeviceConnectionChangedHandler handler = DeviceConnectionsWereChanged;
            if (DeviceConnectionsWereChanged != null) {
                Delegate[] Methods = handler.GetInvocationList();
                for ( int i = 0; i < Methods.Count(); i++ ) {
                    ((DeviceConnectionChangedHandler)Methods[i]).BeginInvoke(this, e, new AsyncCallback(EndAsyncEvent), null);
                }
            }
        }
        /// <summary>
        /// Same pattern; the removed device is the sender.
        /// </summary>
        protected virtual void OnDeviceWasRemoved(AttachedDevice DeviceLost, ConnectionsChangedEventArgs e) {
            DeviceConnectionChangedHandler handler = DeviceWasRemoved;
            if (DeviceWasRemoved != null) {
                Delegate[] Methods = handler.GetInvocationList();
                for ( int i = 0; i < Methods.Count(); i++ ) {
                    ((DeviceConnectionChangedHandler)Methods[i]).BeginInvoke(DeviceLost, e, new AsyncCallback(EndAsyncEvent), null);
                }
            }
        }
        /// <summary>
        /// Same pattern for the plain EventHandler; the controller is the sender.
        /// </summary>
        protected virtual void OnControllerScanComplete(AttachedDevice ArrayController, EventArgs e) {
            EventHandler handler = ControllerScanComplete;
            if (ControllerScanComplete != null) {
                Delegate[] Methods = handler.GetInvocationList();
                for ( int i = 0; i < Methods.Count(); i++ ) {
                    ((EventHandler)Methods[i]).BeginInvoke(ArrayController, e, new AsyncCallback(EndAsyncEvent), null);
                }
            }
        }

        /// <summary>
        /// Completes each BeginInvoke call. EndInvoke rethrows any exception from the handler, and
        /// the empty catch discards it. Delegate BeginInvoke and the Remoting AsyncResult type are
        /// available only on .NET Framework.
        /// </summary>
        private void EndAsyncEvent(IAsyncResult result) {
            System.Runtime.Remoting.Messaging.AsyncResult asyncResult = (System.Runtime.Remoting.Messaging.AsyncResult)result;
            try {
                if ( asyncResult.AsyncDelegate is DeviceConnectionChangedHandler ) {
                    ((DeviceConnectionChangedHandler)asyncResult.AsyncDelegate).EndInvoke(result);
                } else {
                    ((EventHandler)asyncResult.AsyncDelegate).EndInvoke(result);
                }
            } catch {  //Might be null, but using EventHandler just in case
            }
        }
    }
}
