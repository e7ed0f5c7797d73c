// Stand-in for the hardware module: one simulated module, its identity, its state and its
// terminal command table. Later files add command sets (as another part of this partial class).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Renmeza.Torridon.Terminal;

namespace DeviceStandIn
{
    public partial class SimulatedModule
    {
        public const string Family = "Torridon";
        public const string Processor = "FW100,1.10";
        public const string Bootloader = "BL100,1.02";
        public const string Fpga = "FPGA1,1.0";

        public readonly string Serial;
        public readonly string PartNumber;
        public readonly string Name;
        public readonly string MacAddress;
        public string Enclosure;
        public bool BootMode;

        /// <summary>
        /// Array controller only (null otherwise): the modules on its ports.
        /// </summary>
        public SortedDictionary<string, SimulatedModule> SubModules;

        /// <summary>
        /// Command name -> handler of the rest of the line (the arguments); the reply lines.
        /// </summary>
        protected readonly Dictionary<string, Func<string, List<string>>> mCommands = new Dictionary<string, Func<string, List<string>>>(StringComparer.OrdinalIgnoreCase);
        private readonly object mLock = new object();

        public SimulatedModule(string Serial, string PartNumber, string Name)
        {
            this.Serial = Serial;
            this.PartNumber = PartNumber;
            this.Name = Name;
            // A locally administered address made from the serial number, so two stand-ins differ.
            MacAddress = string.Join(":", MacBytes.Select(b => b.ToString("x2")));

            mCommands["hello?"] = a => Lines("Hello, this is " + Name + " " + Serial);
            mCommands["version"] = a => Lines("Firmware Version: " + Processor, "Bootloader Version: " + Bootloader);
            mCommands["*IDN?"] = a => Identity();
            mCommands["*SERIAL?"] = a => Lines(Serial);
            mCommands["*MAC?"] = a => Lines(MacAddress);
            mCommands["conf term user"] = a => Lines("OK");
            mCommands["conf mode boot"] = a => { BootMode = true; return Lines("OK"); };
            mCommands["conf:list:modules?"] = a => SubModules == null ? Lines("FAIL: not an array controller") : SubModules.Select(m => m.Key + ": " + m.Value.Serial).ToList();
            AddCommands();
        }

        /// <summary>
        /// Where a later part of this class adds its commands to mCommands.
        /// </summary>
        partial void AddCommands();

        public byte[] MacBytes
        {
            get
            {
                uint hash = 2166136261;
                foreach (char c in Serial) { hash = (hash ^ c) * 16777619; }
                // No 0x0D byte, so the raw address never holds the CR LF that splits a UDP packet.
                return new byte[] { 0x02, 0x00 }.Concat(BitConverter.GetBytes(hash).Select(b => b == 13 ? (byte)14 : b)).ToArray();
            }
        }

        /// <summary>
        /// The reply lines to one command line. An array controller routes a line ending in
        /// " &lt;port&gt;" to the module on that port and puts "&lt;port&gt; " before each reply line.
        /// </summary>
        public List<string> Execute(string CommandLine)
        {
            string line = CommandLine.Trim();
            Match routed = Regex.Match(line, @"^(.*) <([^>]+)>$");
            if (SubModules != null && routed.Success)
            {
                SimulatedModule module;
                string port = routed.Groups[2].Value;
                List<string> reply = SubModules.TryGetValue(port, out module) ? module.Execute(routed.Groups[1].Value) : Lines(ITerminalComms.PortNotResponding);
                return reply.Select(l => "<" + port + "> " + l).ToList();
            }
            lock (mLock)
            {
                // The longest command name the line starts with; the rest of the line is its argument.
                for (int end = line.Length; end > 0; end = line.LastIndexOf(' ', end - 1))
                {
                    Func<string, List<string>> handler;
                    if (mCommands.TryGetValue(line.Substring(0, end), out handler))
                    {
                        return handler(line.Substring(end).Trim());
                    }
                }
            }
            return Lines("FAIL: unknown command " + line);
        }

        private List<string> Identity()
        {
            List<string> lines = Lines("Family: " + Family, "Name: " + Name, "Part#: " + PartNumber, "Processor: " + Processor,
                "Bootloader: " + Bootloader, "FPGA: " + Fpga, "Serial#: " + Serial);
            if (Enclosure != null) { lines.Add("Enclosure#: " + Enclosure); }
            if (BootMode) { lines.Add("[BootLoad]"); }
            return lines;
        }

        /// <summary>
        /// The UDP identity packet LocateDevices.IdentifyEthernetDevice parses: two lines it skips,
        /// then "key byte, value, CR LF" entries, the first (the MAC address) as raw bytes.
        /// </summary>
        public byte[] UdpIdentity(int TcpPort, int TelnetPort)
        {
            List<byte> packet = new List<byte>(Encoding.ASCII.GetBytes(Name + "\r\n" + MacAddress + "\r\n"));
            Action<byte, byte[]> add = (key, value) => { packet.Add(key); packet.AddRange(value); packet.Add(13); packet.Add(10); };
            add(0x02, MacBytes);
            foreach (var entry in new Dictionary<byte, string> { { 0x80, Processor }, { 0x81, Bootloader }, { 0x82, Fpga }, { 0x83, Serial },
                { 0x84, "" }, { 0x85, TcpPort.ToString() }, { 0x89, Name }, { 0x8A, TelnetPort.ToString() } })
            {
                add(entry.Key, Encoding.ASCII.GetBytes(entry.Value));
            }
            return packet.ToArray();
        }

        protected static List<string> Lines(params string[] Text)
        {
            return Text.ToList();
        }
    }
}
