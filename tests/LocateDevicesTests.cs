/*
 * Exercises LocateDevices discovery against StandIn instances created with a loopback address and
 * an option string for serial, UDP reply, controller modules or enclosure position. Tests start a
 * search, poll until ScanJustCompleted, and check the listed AttachedDevice identities, connection
 * types in preference order, parent links and events. Each test closes its locator at the end.
 * PlayedTerminal answers *IDN? from a fixed reply table, so the identity parser and its error list
 * can be checked without a network.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.Terminal;
using Torridon_Updater_2;
using Xunit;
using CommsType = Renmeza.Torridon.Devices.EnumeratedDeviceTarget.CommsType;

namespace Tests
{
    public class LocateDevicesTests
    {
        /// <summary>
        /// A null Parameters value uses the parameterless constructor, which is how a test shows
        /// the ReST probe failing. The order lists ArrayController, but plain modules are expected
        /// to offer only Rest, Tcp and Telnet.
        /// </summary>
        static LocateDevices Locator(LocateParameters Parameters)
        {
            LocateDevices locator = Parameters == null ? new LocateDevices() : new LocateDevices(Parameters);
            locator.ConnectionPreferenceOrder = new[] { CommsType.Rest, CommsType.Tcp, CommsType.Telnet, CommsType.ArrayController };
            return locator;
        }

        /// <summary>
        /// The default locator carries an empty OpenParameters, which the tests rely on for the
        /// ReST probe to succeed.
        /// </summary>
        static LocateDevices Locator() { return Locator(new LocateParameters { openParameters = new OpenParameters() }); }

        /// <summary>
        /// Polls up to 300 times at 100 ms, about 30 seconds. It returns false on timeout so the
        /// caller's Assert.True fails instead of the test hanging.
        /// </summary>
        static bool WaitFor(Func<bool> Condition)
        {
            for (int i = 0; i < 300; i++)
            {
                if (Condition()) { return true; }
                Thread.Sleep(100);
            }
            return false;
        }

        static void Search(LocateDevices Locator, params string[] Addresses)
        {
            // The search runs in the background, so completion is observed through
            // ScanJustCompleted and not through the call's return.
            Locator.SearchForDeviceAtIpAddress(Addresses);
            Assert.True(WaitFor(() => Locator.ScanJustCompleted));
        }

        /// <summary>
        /// Keeps the order of AttachedDevices, which the tests use to check how controllers,
        /// enclosures and their modules are listed.
        /// </summary>
        static string[] Serials(LocateDevices Locator) { return Locator.AttachedDevices.Select(d => d.IdentityInfo.SerialNumber).ToArray(); }

        [Fact]
        public void SearchAtAnAddressIdentifiesTheModuleAndConnectsByPreference()
        {
            using (new StandIn("127.0.0.11", "--serial 2000-01-011"))
            {
                LocateDevices locator = Locator();
                int found = 0;
                // The event may be raised on another thread, hence Interlocked here and the
                // WaitFor check below.
                locator.NewDeviceWasDiscovered += (s, e) => Interlocked.Increment(ref found);
                Search(locator, "127.0.0.11");
                AttachedDevice device = Assert.Single(locator.AttachedDevices);
                Assert.Equal("2000-01-011", device.IdentityInfo.PrimarySerialNumber);
                Assert.Equal("Power Module", device.IdentityInfo.Name);
                Assert.Equal(1.10m, device.IdentityInfo.FirmwareVer);
                // The keys come out in preference order. ArrayController is absent because this
                // module is not a controller.
                Assert.Equal(new[] { CommsType.Rest, CommsType.Tcp, CommsType.Telnet }, device.AvailableConnectionTypes.Keys.ToArray());
                Assert.True(WaitFor(() => found == 1));

                // Sending *SERIAL? after connecting confirms the connection reaches this module.
                // Close must then leave the device's connection shut.
                Assert.True(locator.ConnectToDevice(device));
                Assert.Equal(new[] { "2000-01-011" }, device.ExecuteTerminalCommand("*SERIAL?").TerminalResponse);
                locator.Close();
                Assert.False(device.ConnectionOpen);

                // Without open parameters the ReST probe fails, so the module is found over TCP only.
                LocateDevices plain = Locator(null);
                Search(plain, "127.0.0.11");
                Assert.Equal(new[] { CommsType.Tcp, CommsType.Telnet }, Assert.Single(plain.AttachedDevices).AvailableConnectionTypes.Keys.ToArray());
                plain.Close();

                // With no preference order set, every Ethernet transport is probed.
                LocateDevices unordered = new LocateDevices(new LocateParameters { openParameters = new OpenParameters() });
                Search(unordered, "127.0.0.11");
                Assert.Equal(new[] { CommsType.Rest, CommsType.Tcp, CommsType.Telnet }, Assert.Single(unordered.AttachedDevices).AvailableConnectionTypes.Keys.ToArray());
                unordered.Close();
            }
        }

        [Fact]
        public void UdpQueryIdentifiesTheModuleFromItsPacket()
        {
            using (new StandIn("127.0.0.12", "--serial 2000-01-012"))
            {
                LocateDevices locator = Locator();
                // With UDP on, the identity is filled from the module's packet: serial, part,
                // firmware and bootloader numbers, FPGA list, MAC and TCP port. HasBeenIdentified
                // stays false.
                locator.UdpEnabled = true;
                Search(locator, "127.0.0.12");
                AttachedDevice device = Assert.Single(locator.AttachedDevices);
                DeviceIdentity id = device.IdentityInfo;
                Assert.Empty(device.IdentificationErrors);
                Assert.False(id.HasBeenIdentified);
                Assert.Equal("2000-01-012", id.SerialNumber);
                Assert.Equal("QTL2000-01", id.PartNumber);
                Assert.Equal("FW100", id.FirmwareNumber);
                Assert.Equal(1.02m, id.BootloaderVer);
                Assert.Equal("FPGA1", Assert.Single(id.FpgaNumbers).FpgaNumber);
                // Expected MAC form: a 02-00 prefix, then four lower-case hex bytes joined by
                // dashes.
                Assert.Matches("^02-00(-[0-9a-f]{2}){4}$", device.ConnectionSignature.MacAddress);
                Assert.Equal("5025", device.AvailableConnectionTypes[CommsType.Tcp].TcpPort);

                Assert.True(locator.ConnectToDevice(device));
                // Connecting picks Rest because it comes first in the preference order.
                Assert.Equal(CommsType.Rest, device.DeviceTarget.DeviceComms);
                Assert.Equal(new[] { "2000-01-012" }, device.ExecuteTerminalCommand("*SERIAL?").TerminalResponse);
                locator.Close();
            }

            // A module that gives no UDP reply is found over its terminal instead.
            using (new StandIn("127.0.0.17", "--serial 2000-01-017 --no-udp"))
            {
                LocateDevices locator = Locator();
                locator.UdpEnabled = true;
                Search(locator, "127.0.0.17");
                Assert.Equal(new[] { CommsType.Rest, CommsType.Tcp, CommsType.Telnet }, Assert.Single(locator.AttachedDevices).AvailableConnectionTypes.Keys.ToArray());
                locator.Close();
            }
        }

        [Fact]
        public void ScansEndCleanlyWithoutUsbOrSerialAndDropAModuleThatIsGone()
        {
            LocateDevices locator = Locator();
            // Usb and Serial come first here. The scan must still finish with no errors when
            // neither kind of device is present.
            locator.ConnectionPreferenceOrder = new[] { CommsType.Usb, CommsType.Serial, CommsType.Tcp, CommsType.Telnet };
            int removed = 0;
            locator.DeviceWasRemoved += (s, e) => Interlocked.Increment(ref removed);
            List<string> errors;
            using (new StandIn("127.0.0.13", "--serial 2000-01-013"))
            {
                Search(locator, "127.0.0.13");
                // RefreshList is expected to return an empty collection, and the rescan it starts
                // keeps the module that is still answering.
                Assert.Empty(locator.RefreshList());
                Assert.True(WaitFor(() => locator.ScanJustCompleted));
                Assert.Equal(new[] { "2000-01-013" }, Serials(locator));
            }
            // The StandIn has been disposed by this point, so this rescan is expected to drop the
            // module and raise DeviceWasRemoved exactly once.
            int scan = locator.ScanForDevices(5, out errors, null);
            Assert.True(WaitFor(() => locator.ScanJustCompleted));
            Assert.Empty(errors);
            Assert.Equal(ScanStautus.Complete, locator.GetStatusOfScan(scan));
            Assert.Empty(locator.AttachedDevices);
            Assert.True(WaitFor(() => removed == 1));
            locator.Close();
        }

        [Fact]
        public void ControllerScanListsItsModulesAfterItInPortOrder()
        {
            // Modules are given for ports 2 and 1 in that order. They must be listed after the
            // controller sorted by port, as 141 then 142.
            using (new StandIn("127.0.0.14", "--serial 2000-09-014 --module \"2=2000-01-142,QTL2000-01,Power Module\" --module \"1=2000-01-141,QTL2000-01,Power Module\""))
            {
                LocateDevices locator = Locator();
                int completed = 0;
                locator.ControllerScanComplete += (s, e) => Interlocked.Increment(ref completed);
                Search(locator, "127.0.0.14");
                AttachedDevice controller = Assert.Single(locator.AttachedDevices);
                Assert.True(controller.IsController);

                string error;
                // Returns a scan id for GetStatusOfScan and leaves error null on success.
                // Completion is signalled through ControllerScanComplete.
                int scan = locator.SearchForControllerSubDevices(controller, true, out error);
                Assert.Null(error);
                Assert.True(WaitFor(() => completed == 1));
                Assert.Equal(ScanStautus.Complete, locator.GetStatusOfScan(scan));
                Assert.Equal(new[] { "2000-09-014", "2000-01-141", "2000-01-142" }, Serials(locator));
                Assert.Equal(2, controller.NumberOfSubDevices);
                // Index 2 is the port-2 module. It records the controller as its parent and
                // answers *SERIAL? with its own serial once connected.
                AttachedDevice module = locator.AttachedDevices[2];
                Assert.Same(controller, module.ParentDevice);
                Assert.True(locator.ConnectToDevice(module));
                Assert.Equal(new[] { "2000-01-142" }, module.ExecuteTerminalCommand("*SERIAL?").TerminalResponse);
                locator.Close();

                // Modules that the preference order leaves out are not listed, and the scan still
                // completes.
                LocateDevices tcpOnly = Locator();
                tcpOnly.ConnectionPreferenceOrder = new[] { CommsType.Tcp };
                Search(tcpOnly, "127.0.0.14");
                scan = tcpOnly.SearchForControllerSubDevices(Assert.Single(tcpOnly.AttachedDevices), true, out error);
                Assert.True(WaitFor(() => tcpOnly.GetStatusOfScan(scan) == ScanStautus.Complete));
                Assert.Single(tcpOnly.AttachedDevices);
                tcpOnly.Close();
            }
        }

        [Fact]
        public void ModulesOfAnEnclosureAreListedUnderItByPosition()
        {
            // Both modules report enclosure 1999-04-015, at positions 2 and 1. The enclosure is
            // expected to be listed first, with its part number QTL1999-04 formed from the
            // serial's first two groups, then its modules by position.
            using (new StandIn("127.0.0.15", "--serial 2000-01-152 --enclosure 1999-04-015,2"))
            using (new StandIn("127.0.0.16", "--serial 2000-01-151 --enclosure 1999-04-015,1"))
            {
                LocateDevices locator = Locator();
                Search(locator, "127.0.0.15", "127.0.0.16");
                Assert.Equal(new[] { "1999-04-015", "2000-01-151", "2000-01-152" }, Serials(locator));
                AttachedDevice enclosure = locator.AttachedDevices[0];
                Assert.True(enclosure.IsEnclosure);
                Assert.Equal("QTL1999-04", enclosure.IdentityInfo.PartNumber);
                Assert.Same(enclosure, locator.AttachedDevices[2].ParentDevice);
                locator.Close();
            }
        }

        /// <summary>A terminal that answers the commands it was given and times out on any other.</summary>
        class PlayedTerminal : ITerminalComms
        {
            /// <summary>
            /// Keyed by the exact command text. Any other command gets the timeout reply below.
            /// </summary>
            public readonly Dictionary<string, string[]> Replies = new Dictionary<string, string[]>();

            public override SynchronousResponseReader RunCommand(string Command)
            {
                string[] reply;
                // An unknown command yields a reader with no lines and error text "TIMEOUT", so
                // *SERIAL? always times out here.
                return Replies.TryGetValue(Command, out reply) ? new SynchronousResponseReader(reply.ToList(), null) : new SynchronousResponseReader(null, "TIMEOUT");
            }

            public override bool IsPortOpen { get { return true; } }
            public override uint Timeout { get; set; }
            public override bool OpenPort() { return true; }
            public override void Close() { }
            public override bool CheckComms() { return true; }
            public override bool SetToBootloaderMode() { return true; }
            /// <summary>
            /// Asynchronous commands are not supported and return null.
            /// </summary>
            public override AsyncResponseReader BeginTerminalCommand(string Command, ReaderType ReadType, ReaderParseMode ParseMode) { return null; }
        }

        [Theory]
        [InlineData("Name: Power Module|Serial#: 2000-01-005|Processor: FW1,1.5|FPGA: 2.1", "QTL2000-01", "")]
        [InlineData("Family:|Name: M|Part#: P1|Processor: FW1,x|Serial#: 12345678901234567", "P1",
            "*IDN? Family field is empty|*IDN? Processor field had invalid Version Number: x|*IDN? Serial# field is corrupted")]
        [InlineData("Name: M", null, "*IDN? failed to calculate Part Number")]
        public void IdnFieldsAreParsedAndFaultsRecorded(string Idn, string PartNumber, string Errors)
        {
            PlayedTerminal terminal = new PlayedTerminal();
            // Each '|' in the test data separates one line of the *IDN? reply.
            terminal.Replies["*IDN?"] = Idn.Split('|');
            // ConnectionOpen is set so identification runs on the given terminal without opening a
            // port.
            AttachedDevice device = new AttachedDevice { TerminalComms = terminal, ConnectionOpen = true };
            Assert.True(new LocateDevices().IdentifyTerminalDevice(device, false));
            // Empty entries are removed, so an empty Errors string means no errors are expected.
            // Case two expects an empty Family, a bad version "x" and a 17-digit serial flagged as
            // corrupted.
            Assert.Equal(Errors.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries), device.IdentificationErrors);
            Assert.Equal(PartNumber, device.IdentityInfo.PartNumber);
            // *SERIAL? timed out: the Serial# line stands in, and the timeout is flagged.
            Assert.Equal(device.IdentityInfo.IDNSerialNumber, device.IdentityInfo.SerialNumber);
            Assert.True(device.TimeoutHasBeenFlagged);
        }

        [Theory]
        [InlineData("QTL2000-01", "FW1", "QTL2000-01")]
        [InlineData(null, "FW1", "FW:FW1")]
        [InlineData("NOT_PRESENT", "NOT_PRESENT", "BLANK")]
        public void UpdaterLabelsADeviceByPartThenFirmwareNumber(string PartNumber, string FirmwareNumber, string Label)
        {
            // The label is the part number when there is one. Otherwise it is "FW:" plus the
            // firmware number, and NOT_PRESENT in both fields gives BLANK.
            AttachedDevice device = new AttachedDevice { IdentityInfo = new DeviceIdentity { PartNumber = PartNumber, FirmwareNumber = FirmwareNumber } };
            Assert.Equal(Label, new DisplayedDevice(device).ToString());
        }
    }
}
