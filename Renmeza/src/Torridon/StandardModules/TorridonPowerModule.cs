using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.Terminal;
// Inside TorridonPowerModule the simple name PowerModulePort is the inherited enum, so the port class is OutputPort.
using OutputPort = Renmeza.Torridon.StandardModules.PowerModulePort;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// Hosts the enum reached as TorridonPowerModule.PowerModulePort. Being inherited, it is not
    /// imported by "using static ...TorridonPowerModule", so a bare PowerModulePort there still
    /// names the port class (whose OUT_12V/OUT_5V constants equal these).
    /// </summary>
    public abstract class TorridonPowerModuleBase
    {
        public enum PowerModulePort
        {
            OUT_12V = 0,
            OUT_5V = 1
        }
    }

    /// <summary>
    /// A power module: two output ports, measurements, self test, recording, triggers and
    /// patterns, driven through the terminal commands of its AttachedDevice.
    ///
    /// Power-module command set (one line per command).
    /// &lt;port&gt; is a port name ("12v", "5v" or "3v3"; port 1 takes either of its names). Levels
    /// and limits are in mV, currents in mA, temperatures in degrees C, thresholds in uA / uW.
    /// A query ends in '?' and answers one line with the value (those marked * answer several
    /// lines); a setting or action answers "OK". A failure answers "FAIL: &lt;code&gt; &lt;text&gt;":
    /// code 96 = power-up refused, the output is DISABLED (forced to 3V) until a mode is chosen;
    /// code 98 = the output mode is fixed by the fixture.
    ///   MODE? | MODE 5V|3V3            output mode; MODE? may answer DISABLED
    ///   FIXTURE?                       NONE, or the mode the fitted fixture fixes
    ///   CABLE?                         CONNECTED, NOT_CONNECTED, OFF or OPEN_CIRCUIT
    ///   POWER? | POWER ON|OFF          outputs powered
    ///   POWER:TRIGGER? | POWER:TRIGGER MANUAL|EXTERNAL
    ///   LEVEL? &lt;port&gt; | LEVEL &lt;port&gt; &lt;mV&gt;             DC level
    ///   LIMIT? &lt;port&gt; | LIMIT &lt;port&gt; &lt;mV&gt;             output voltage limit (clamps the output)
    ///   PULLDOWN? &lt;port&gt; | PULLDOWN &lt;port&gt; ON|OFF
    ///   CAPACITANCE? &lt;port&gt; | CAPACITANCE &lt;port&gt; ON|OFF
    ///   MEASURE?  *                    "&lt;port&gt; VOLTAGE &lt;mV&gt;" and "&lt;port&gt; CURRENT &lt;mA&gt;" per port
    ///   TEMPERATURE? &lt;port&gt;|Unit
    ///   FAULT?  * | FAULT:RESET        fault lines, or "OK"
    ///   TEST?  *                       self-test failure lines, or "OK"
    ///   AVERAGE? | AVERAGE &lt;n&gt;        samples averaged per recorded sample: 0 2 4 ... 512 1k 2k ... 32k;
    ///                                  AVERAGE? answers "&lt;n&gt; SAMPLES"
    ///   RECORD:TRIGGER? | RECORD:TRIGGER &lt;mode&gt;     (model RecordTriggerModes)
    ///   RECORD:EDGE? | RECORD:EDGE &lt;type&gt;           (model RecordTriggerTypes)
    ///   CHANNEL? &lt;port&gt; VOLTAGE|CURRENT | CHANNEL &lt;port&gt; VOLTAGE|CURRENT ON|OFF
    ///   RECORD ON|OFF                  start (MANUAL) or arm (EXTERNAL) / stop recording
    ///   DEPTH? | DEPTH &lt;percent&gt;      part of the memory a recording uses
    ///   OFFSET? | OFFSET &lt;percent&gt;     part of a triggered recording taken before the trigger
    ///   STATUS?                        run/interrupt tokens, space separated: TRIGGERED (trigger
    ///                                  in seen), FIX_CHANGE (fixture changed the mode), COMPLETE (a
    ///                                  pattern run ended), M_BUFF / M_DONE / M_TRIG (armed, filling
    ///                                  or full pre-trigger buffer / triggered), R_PART / R_FULL
    ///                                  (memory holds a recording being filled / a complete one);
    ///                                  reading clears TRIGGERED, FIX_CHANGE and COMPLETE
    ///   RECORD:DATA?  *                "PERIOD &lt;us&gt;", a line of channel names ("12v VOLTAGE",
    ///                                  comma separated), then one comma-separated line per sample
    ///   PATTERN:TRIGGER? | PATTERN:TRIGGER ON|OFF    a run waits for the external trigger; ON also
    ///                                  arms a run of REPEATS passes at once (PATTERN:STATE? RUNNING
    ///                                  while it waits), OFF drops a run still waiting
    ///   PATTERN:EDGE? | PATTERN:EDGE &lt;type&gt;
    ///   TRIGOUT? | TRIGOUT &lt;mode&gt;    trigger-out action (model TriggerOutModes)
    ///   THRESHOLD? &lt;port&gt; CURRENT|POWER | THRESHOLD &lt;port&gt; CURRENT|POWER &lt;uA|uW&gt;   -1 = disabled
    ///   PATTERN? &lt;port&gt;  * | PATTERN &lt;port&gt; [&lt;ms&gt;:&lt;mV&gt; ...]   points, one "&lt;ms&gt;:&lt;mV&gt;" per line
    ///   REPEATS? | REPEATS &lt;n&gt;
    ///   PATTERN:RUN &lt;n&gt;|CYCLE | PATTERN:STOP | PATTERN:END | PATTERN:STATE? (RUNNING or STOPPED)
    /// Every command and reply line is raised through ScriptLineSent. In DemoMode nothing is sent.
    /// </summary>
    public partial class TorridonPowerModule : TorridonPowerModuleBase, ITorridonBaseModule
    {
        public delegate void ScriptLineSent_Handler(string Text, CommsLogLine_Type Type);

        public enum CableStatus
        {
            NotConnected,
            CONNECTED,
            OFF,
            OPEN_CIRCUIT
        }

        public enum OutputMeasureType
        {
            Voltage,
            Current,
            Power
        }

        public class OutputMeasurementValue
        {
            public OutputMeasurementValue(string PortName, OutputMeasureType MeasType, float Value)
            {
                this.PortName = PortName;
                this.MeasType = MeasType;
                this.Value = Value;
            }

            public string PortName { get; private set; }

            public OutputMeasureType MeasType { get; private set; }

            public float Value { get; set; }
        }

        public enum RecordChannelType
        {
            VOLTAGE,
            CURRENT
        }

        public enum ThresholdChannelType
        {
            CURRENT,
            POWER
        }

        /// <summary>
        /// Raised for every command line sent and every reply line received.
        /// </summary>
        public event ScriptLineSent_Handler ScriptLineSent;

        private readonly PowerModuleModel mModel;
        private readonly List<OutputPort> mPorts = new List<OutputPort>();
        // Replies to the queries last read, by query; a setting clears it.
        private readonly Dictionary<string, string> mLastRead = new Dictionary<string, string>();

        /// <summary>
        /// A module on Device, described by the model for its identified part number.
        /// </summary>
        /// <exception cref="ArgumentException">The library has no model for the part number.</exception>
        public TorridonPowerModule(AttachedDevice Device)
        {
            this.Device = Device;
            mModel = PowerModuleModel.Load(Device.IdentityInfo.PartNumber);
            if (mModel == null)
            {
                throw new ArgumentException("No power module model for part number " + Device.IdentityInfo.PartNumber);
            }
            for (int i = 0; i < 2; i++)
            {
                mPorts.Add(new OutputPort
                {
                    CurrentMeasureLimits = mModel.PortLimits(i, "", "CurrentLimits"),
                    PatternRepeatLimits = mModel.PortLimits(i, "", "RepeatLimits"),
                    UserOutputVoltageLimit = int.Parse(mModel.PortText(i, "", "UserLimit"))
                });
                ApplyOutputMode(i, "");
            }
        }

        public AttachedDevice Device { get; private set; }

        public DeviceIdentity IdentityInfo { get { return Device.IdentityInfo; } }

        public bool DemoMode { get; set; }

        public OutputModeDetail DetailedOutputMode { get; private set; }

        /// <summary>True while a fixture fixes the output mode (read by RefreshDetailedOutputMode).</summary>
        public bool FixtureModeChangeFlag { get; private set; }

        /// <summary>True when the last CheckCableStatus found a different cable state.</summary>
        public bool CableStatusChanged { get; private set; }

        public CableStatus CableState { get; private set; }

        public int FetWarningTemp { get { return mModel.Number("FetWarningTemp"); } }

        public int FetCutoffTemp { get { return mModel.Number("FetCutoffTemp"); } }

        public int UnitWarningTemp { get { return mModel.Number("UnitWarningTemp"); } }

        public int UnitCutoffTemp { get { return mModel.Number("UnitCutoffTemp"); } }

        #region Model

        public OutputPort Model_GetPort(int Port)
        {
            return mPorts[Port];
        }

        public List<OutputPort> Model_GetPortData()
        {
            return mPorts;
        }

        public int Model_GetGraphDisplayMin() { return mModel.Number("GraphDisplayMin"); }

        public bool Model_OutputVoltageLimit_Present() { return mModel.Flag("OutputVoltageLimit"); }

        public bool Model_TriggeringPresent() { return mModel.Flag("Triggering"); }

        public bool Model_PreTriggerOffset_Present() { return mModel.Flag("PreTriggerOffset"); }

        public bool Model_ThresholdRecordTrigger_Present() { return mModel.Flag("ThresholdRecordTrigger"); }

        public bool Model_MultiRangeThresh_Present() { return mModel.Flag("MultiRangeThresh"); }

        public bool Model_OutputPullDown_Present() { return mModel.Flag("OutputPullDown"); }

        public bool Model_OutputCapacitance_Present() { return mModel.Flag("OutputCapacitance"); }

        public bool Model_OutputModeSwitch_Present() { return mModel.Flag("OutputModeSwitch"); }

        public bool Model_MemorySizable_Present() { return mModel.Flag("MemorySizable"); }

        /// <summary>Recording memory, in the 2-unit words a voltage sample takes.</summary>
        public long Model_MemoryCapacity() { return mModel.Number("MemoryCapacity"); }

        /// <summary>Memory units one current sample takes.</summary>
        public int Model_CurrentMeasSize() { return mModel.Number("CurrentMeasSize"); }

        public List<string> Model_GetRecordTriggerModes() { return mModel.List("RecordTriggerModes"); }

        public List<string> Model_GetOutputModeSwitchOptions() { return mModel.List("OutputModeSwitchOptions"); }

        public List<string> Model_GetRecordTriggerTypes() { return mModel.List("RecordTriggerTypes"); }

        public List<string> Model_GetTriggerOutModes() { return mModel.List("TriggerOutModes"); }

        // Port names, nominal and voltage limits follow the output mode ("5V", "3V3").
        private void ApplyOutputMode(int Port, string OutputMode)
        {
            mPorts[Port].PortName = mModel.PortText(Port, OutputMode, "Name");
            mPorts[Port].NominalVoltage = int.Parse(mModel.PortText(Port, OutputMode, "Nominal"));
            mPorts[Port].VoltageLimits = mModel.PortLimits(Port, OutputMode, "VoltageLimits");
        }

        private OutputPort PortNamed(string PortName)
        {
            return mPorts.FirstOrDefault(p => p.PortName == PortName);
        }

        #endregion

        #region Commands

        private void LogLine(string Text, CommsLogLine_Type Type)
        {
            var handler = ScriptLineSent;
            if (handler != null) handler(Text, Type);
        }

        /// <summary>
        /// Sends one command and reads its reply; a setting clears the values last read.
        /// </summary>
        private CommandResponse Send(string Command)
        {
            if (DemoMode)
            {
                return new CommandResponse(Command, CommandResponse_Status.DEMO_MODE, null, 0);
            }
            LogLine(Command, CommsLogLine_Type.COMMAND);
            SynchronousResponseReader reply = Device.ExecuteTerminalCommand(Command);
            foreach (string line in reply.TerminalResponse)
            {
                LogLine(line, CommsLogLine_Type.RESPONSE);
            }
            if (!reply.Success)
            {
                LogLine(reply.Error, CommsLogLine_Type.RESPONSE);
                return new CommandResponse(Command, CommandResponse_Status.NO_RESPONSE, new List<string> { reply.Error }, 0);
            }
            if (!Command.Contains("?"))
            {
                mLastRead.Clear();
            }
            List<string> lines = reply.TerminalResponse;
            if (lines.Count > 0 && lines[0].StartsWith("FAIL"))
            {
                string code = new string(lines[0].Substring(4).TrimStart(':', ' ').TakeWhile(char.IsDigit).ToArray());
                return new CommandResponse(Command, CommandResponse_Status.ERROR, lines, code.Length > 0 ? int.Parse(code) : 0);
            }
            return new CommandResponse(Command, CommandResponse_Status.OK, lines, 0);
        }

        /// <summary>
        /// Sends a query and gives the first reply line (null if it failed). Unless ForceRead,
        /// answers from the reply last read when there is one.
        /// </summary>
        private CommandResponse Query(string Command, bool ForceRead, out string Value)
        {
            if (!ForceRead && mLastRead.TryGetValue(Command, out Value))
            {
                return new CommandResponse(Command, CommandResponse_Status.OK, new List<string> { Value }, 0);
            }
            CommandResponse response = Send(Command);
            Value = null;
            if (response.Status == CommandResponse_Status.OK && response.Lines.Count > 0)
            {
                Value = response.Lines[0].Trim();
                mLastRead[Command] = Value;
            }
            return response;
        }

        private CommandResponse Query(string Command, ref int Value)
        {
            string text;
            CommandResponse response = Query(Command, true, out text);
            int number;
            if (text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) Value = number;
            return response;
        }

        private CommandResponse Query(string Command, ref bool Value)
        {
            string text;
            CommandResponse response = Query(Command, true, out text);
            if (text != null) Value = text == "ON";
            return response;
        }

        private static string OnOff(bool Value)
        {
            return Value ? "ON" : "OFF";
        }

        #endregion

        #region Sync, output mode, cable and fixture

        /// <summary>
        /// Reads the output mode, power state, and each port's level, limit and pattern.
        /// </summary>
        public CommandResponse SyncFromDevice()
        {
            string mode;
            bool on;
            int value;
            var responses = new List<CommandResponse> { GetOutputMode(out mode, true), GetPowerUpState(out on, true) };
            foreach (var port in mPorts)
            {
                List<OutputPort.PowerModulePatternPoint> points;
                responses.Add(GetPortDcLevel(port.PortName, out value, true));
                value = port.UserOutputVoltageLimit;
                responses.Add(GetPortVoltageLimit(port.PortName, ref value));
                responses.Add(GetPatternPoints(port.PortName, out points, true));
            }
            return responses.FirstOrDefault(r => r.Status != CommandResponse_Status.OK) ?? responses[0];
        }

        /// <summary>
        /// The output mode: "5V", "3V3", "DISABLED", or "UNKNOWN" when it cannot be read. Port 1
        /// takes the name of the mode ("5v", "3v3").
        /// </summary>
        public CommandResponse GetOutputMode(out string Mode, bool ForceRead = false)
        {
            CommandResponse response = Query("MODE?", ForceRead, out Mode);
            Mode = Mode ?? "UNKNOWN";
            if (Mode == "5V" || Mode == "3V3") ApplyOutputMode(OutputPort.OUT_5V, Mode);
            return response;
        }

        public CommandResponse SetOutputMode(string Mode)
        {
            CommandResponse response = Send("MODE " + Mode);
            if (response.Status == CommandResponse_Status.OK) ApplyOutputMode(OutputPort.OUT_5V, Mode);
            return response;
        }

        /// <summary>
        /// Reads the output mode and the fixture into DetailedOutputMode and FixtureModeChangeFlag.
        /// </summary>
        public void RefreshDetailedOutputMode()
        {
            string mode, fixture;
            GetOutputMode(out mode, true);
            Query("FIXTURE?", true, out fixture);
            FixtureModeChangeFlag = fixture != null && fixture != "NONE";
            if (mode == "DISABLED") DetailedOutputMode = OutputModeDetail.Disabled;
            else if (mode == "5V") DetailedOutputMode = FixtureModeChangeFlag ? OutputModeDetail.Fixture5V : OutputModeDetail.Output5V;
            else if (mode == "3V3") DetailedOutputMode = FixtureModeChangeFlag ? OutputModeDetail.Fixture3V3 : OutputModeDetail.Output3V3;
            else DetailedOutputMode = OutputModeDetail.Unknown;
        }

        /// <summary>
        /// Reads the cable state into CableState and CableStatusChanged; with no cable connected
        /// (or an open circuit) the output mode becomes "UNKNOWN".
        /// </summary>
        public void CheckCableStatus(ref string OutputMode)
        {
            string text;
            Query("CABLE?", true, out text);
            CableStatus state = text == "CONNECTED" ? CableStatus.CONNECTED : text == "OFF" ? CableStatus.OFF
                : text == "OPEN_CIRCUIT" ? CableStatus.OPEN_CIRCUIT : CableStatus.NotConnected;
            CableStatusChanged = state != CableState;
            CableState = state;
            if (state == CableStatus.NotConnected || state == CableStatus.OPEN_CIRCUIT) OutputMode = "UNKNOWN";
        }

        #endregion

        #region Power, levels and limits

        /// <summary>
        /// Powers the outputs up or down. Power-up fails with ErrorCode 96 while the output is DISABLED.
        /// </summary>
        public CommandResponse RunPowerUpEvent(bool PowerUp)
        {
            return Send("POWER " + OnOff(PowerUp));
        }

        public CommandResponse GetPowerUpState(out bool PoweredUp, bool ForceRead = false)
        {
            string text;
            CommandResponse response = Query("POWER?", ForceRead, out text);
            PoweredUp = text == "ON";
            return response;
        }

        public CommandResponse GetPowerUpTriggerMode(out string Mode)
        {
            CommandResponse response = Query("POWER:TRIGGER?", true, out Mode);
            Mode = Mode ?? "";
            return response;
        }

        public CommandResponse SetPowerUpTriggerMode(string Mode)
        {
            return Send("POWER:TRIGGER " + Mode);
        }

        /// <summary>
        /// The port's DC level in mV, also kept in its DcVoltage.
        /// </summary>
        public CommandResponse GetPortDcLevel(string PortName, out int Level, bool ForceRead = false)
        {
            string text;
            CommandResponse response = Query("LEVEL? " + PortName, ForceRead, out text);
            var port = PortNamed(PortName);
            int level;
            if (text == null || !int.TryParse(text, out level)) level = port == null ? 0 : port.DcVoltage;
            else if (port != null) port.DcVoltage = level;
            Level = level;
            return response;
        }

        public CommandResponse SetPortDcLevel(string PortName, int Millivolts)
        {
            CommandResponse response = Send("LEVEL " + PortName + " " + Millivolts);
            var port = PortNamed(PortName);
            if (response.Status == CommandResponse_Status.OK && port != null) port.DcVoltage = Millivolts;
            return response;
        }

        /// <summary>
        /// The port's output voltage limit in mV, also kept in its UserOutputVoltageLimit.
        /// </summary>
        public CommandResponse GetPortVoltageLimit(string PortName, ref int Limit)
        {
            CommandResponse response = Query("LIMIT? " + PortName, ref Limit);
            var port = PortNamed(PortName);
            if (response.Status == CommandResponse_Status.OK && port != null) port.UserOutputVoltageLimit = Limit;
            return response;
        }

        public CommandResponse SetPortVoltageLimit(string PortName, int Limit)
        {
            CommandResponse response = Send("LIMIT " + PortName + " " + Limit);
            var port = PortNamed(PortName);
            if (response.Status == CommandResponse_Status.OK && port != null) port.UserOutputVoltageLimit = Limit;
            return response;
        }

        public CommandResponse GetOutputPulldownEnable(string PortName, ref bool Enabled)
        {
            return Query("PULLDOWN? " + PortName, ref Enabled);
        }

        public CommandResponse SetOutputPulldownEnable(string PortName, bool Enabled)
        {
            return Send("PULLDOWN " + PortName + " " + OnOff(Enabled));
        }

        public CommandResponse GetOutputCapacitanceEnable(string PortName, ref bool Enabled)
        {
            return Query("CAPACITANCE? " + PortName, ref Enabled);
        }

        public CommandResponse SetOutputCapacitanceEnable(string PortName, bool Enabled)
        {
            return Send("CAPACITANCE " + PortName + " " + OnOff(Enabled));
        }

        #endregion

        #region Measurements and self test

        /// <summary>
        /// Voltage (mV) and current (mA) of each port; empty when they cannot be read.
        /// </summary>
        public CommandResponse GetOutputMeasurements(out List<OutputMeasurementValue> Measurements)
        {
            CommandResponse response = Send("MEASURE?");
            Measurements = new List<OutputMeasurementValue>();
            if (response.Status == CommandResponse_Status.OK)
            {
                foreach (string line in response.Lines)
                {
                    string[] parts = line.Split(' ');
                    OutputMeasureType type;
                    float value;
                    if (parts.Length == 3 && Enum.TryParse(parts[1], true, out type) && float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        Measurements.Add(new OutputMeasurementValue(parts[0], type, value));
                    }
                }
            }
            return response;
        }

        private CommandResponse GetPortMeasurement(string PortName, OutputMeasureType Type, ref int Value)
        {
            List<OutputMeasurementValue> measurements;
            CommandResponse response = GetOutputMeasurements(out measurements);
            var measurement = measurements.FirstOrDefault(m => m.PortName == PortName && m.MeasType == Type);
            if (measurement == null && response.Status == CommandResponse_Status.OK)
            {
                return new CommandResponse(response.Command, CommandResponse_Status.ERROR, response.Lines, 0);
            }
            if (measurement != null) Value = (int)measurement.Value;
            return response;
        }

        public CommandResponse GetPortVoltageMeasurement(string PortName, ref int Millivolts)
        {
            return GetPortMeasurement(PortName, OutputMeasureType.Voltage, ref Millivolts);
        }

        public CommandResponse GetPortCurrentMeasurement(string PortName, ref int Milliamps)
        {
            return GetPortMeasurement(PortName, OutputMeasureType.Current, ref Milliamps);
        }

        /// <summary>
        /// Temperature of a port's output stage, or of the unit with PortName "Unit".
        /// </summary>
        public CommandResponse GetPortTemperatureMeasurement(string PortName, out int Temperature)
        {
            Temperature = 0;
            return Query("TEMPERATURE? " + PortName, ref Temperature);
        }

        /// <summary>
        /// The module's faults, or a single "OK".
        /// </summary>
        public CommandResponse GetFaultState(out List<string> Faults)
        {
            CommandResponse response = Send("FAULT?");
            Faults = response.Status == CommandResponse_Status.OK ? response.Lines : null;
            return response;
        }

        /// <summary>
        /// The module's self-test failures, or a single "OK".
        /// </summary>
        public CommandResponse GetTestState(out List<string> State)
        {
            CommandResponse response = Send("TEST?");
            State = response.Status == CommandResponse_Status.OK ? response.Lines : null;
            return response;
        }

        public CommandResponse ResetFaultState()
        {
            return Send("FAULT:RESET");
        }

        /// <summary>
        /// Writes Count readings of the output measurements to a CSV file, one line each.
        /// </summary>
        public void BeginDataStream(string FileName, int Count)
        {
            using (var writer = new StreamWriter(FileName))
            {
                writer.WriteLine("Port,Measurement,Value");
                for (int i = 0; i < Count; i++)
                {
                    List<OutputMeasurementValue> measurements;
                    GetOutputMeasurements(out measurements);
                    foreach (var m in measurements)
                    {
                        writer.WriteLine(m.PortName + "," + m.MeasType + "," + m.Value.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        #endregion
    }
}
