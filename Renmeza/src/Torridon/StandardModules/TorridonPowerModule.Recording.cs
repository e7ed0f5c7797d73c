using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// Recording, triggers and thresholds (commands: see TorridonPowerModule.cs).
    /// </summary>
    public partial class TorridonPowerModule
    {
        /// <summary>
        /// A recording read back from the module: one row of values (mV or mA) per sample.
        /// </summary>
        public class RecordedData
        {
            public RecordedData()
            {
                Channels = new List<string>();
                Samples = new List<int[]>();
            }

            /// <summary>Time between samples, in us.</summary>
            public int SamplePeriod { get; internal set; }

            /// <summary>The channel of each column, e.g. "12v VOLTAGE", "5v CURRENT".</summary>
            public List<string> Channels { get; private set; }

            public List<int[]> Samples { get; private set; }
        }

        /// <summary>True when a recording cannot be viewed before it is complete.</summary>
        public bool DisallowMidwayRecordViewing { get { return mModel.Flag("DisallowMidwayRecordViewing"); } }

        private CommandResponse Query(string Command, ref string Value)
        {
            string text;
            CommandResponse response = Query(Command, true, out text);
            if (text != null) Value = text;
            return response;
        }

        /// <summary>
        /// The averaging: the samples averaged, a space, then the module's description ("32 SAMPLES").
        /// </summary>
        public CommandResponse GetRecordAverageMode(out string Mode)
        {
            Mode = "";
            return Query("AVERAGE?", ref Mode);
        }

        /// <summary>
        /// Sets the samples averaged: "0", "2", ... "512", "1k", ... "32k".
        /// </summary>
        public CommandResponse SetRecordAverageMode(string Mode)
        {
            return Send("AVERAGE " + Mode);
        }

        public CommandResponse GetRecordTriggerMode(ref string Mode)
        {
            return Query("RECORD:TRIGGER?", ref Mode);
        }

        public CommandResponse SetRecordTriggerMode(string Mode)
        {
            return Send("RECORD:TRIGGER " + Mode);
        }

        public CommandResponse GetRecordTriggerType(ref string Type)
        {
            return Query("RECORD:EDGE?", ref Type);
        }

        public CommandResponse SetRecordTriggerType(string Type)
        {
            return Send("RECORD:EDGE " + Type);
        }

        public CommandResponse GetRecordChannelEnableState(string PortName, RecordChannelType Channel, ref bool Enabled)
        {
            return Query("CHANNEL? " + PortName + " " + Channel, ref Enabled);
        }

        public CommandResponse SetRecordChannelEnableState(string PortName, RecordChannelType Channel, bool Enabled)
        {
            return Send("CHANNEL " + PortName + " " + Channel + " " + OnOff(Enabled));
        }

        /// <summary>
        /// Starts (trigger mode MANUAL) or arms (EXTERNAL) a recording, or stops it.
        /// </summary>
        public CommandResponse SetRecordState(bool Recording)
        {
            return Send("RECORD " + OnOff(Recording));
        }

        /// <summary>
        /// Sets the part of the memory a recording uses, in percent.
        /// </summary>
        public CommandResponse SetRecordLimit(float DepthPercent)
        {
            return Send("DEPTH " + DepthPercent.ToString(CultureInfo.InvariantCulture));
        }

        public CommandResponse GetRecordDepth(out float Depth)
        {
            string text;
            CommandResponse response = Query("DEPTH?", true, out text);
            Depth = 0;
            if (text != null) float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out Depth);
            return response;
        }

        /// <summary>
        /// The part of a triggered recording taken before the trigger, in percent.
        /// </summary>
        public CommandResponse GetTriggerOffset(ref int Offset)
        {
            return Query("OFFSET?", ref Offset);
        }

        public CommandResponse SetTriggerOffset(int Offset)
        {
            return Send("OFFSET " + Offset);
        }

        /// <summary>
        /// The run/interrupt tokens (TRIGGERED, FIX_CHANGE, COMPLETE, M_BUFF, M_DONE, M_TRIG,
        /// R_PART, R_FULL), space separated; "" when they cannot be read.
        /// </summary>
        public CommandResponse CheckRunInterruptStatus(ref string RunMode)
        {
            RunMode = "";
            return Query("STATUS?", ref RunMode);
        }

        /// <summary>
        /// Reads back the recording in the module's memory.
        /// </summary>
        public CommandResponse GetRecordedData(out RecordedData Data)
        {
            CommandResponse response = Send("RECORD:DATA?");
            Data = new RecordedData();
            List<string> lines = response.Lines;
            if (response.Status == CommandResponse_Status.OK && lines.Count >= 2 && lines[0].StartsWith("PERIOD "))
            {
                Data.SamplePeriod = int.Parse(lines[0].Substring(7), CultureInfo.InvariantCulture);
                Data.Channels.AddRange(lines[1].Split(','));
                foreach (string line in lines.Skip(2))
                {
                    Data.Samples.Add(line.Split(',').Select(v => int.Parse(v, CultureInfo.InvariantCulture)).ToArray());
                }
            }
            return response;
        }

        public CommandResponse GetPatternRunExternalTriggerEnable(ref bool Enabled)
        {
            return Query("PATTERN:TRIGGER?", ref Enabled);
        }

        public CommandResponse SetPatternRunExternalTriggerEnable(bool Enabled)
        {
            return Send("PATTERN:TRIGGER " + OnOff(Enabled));
        }

        public CommandResponse GetPatternRunExternalTriggerType(ref string Type)
        {
            return Query("PATTERN:EDGE?", ref Type);
        }

        public CommandResponse SetPatternRunExternalTriggerType(string Type)
        {
            return Send("PATTERN:EDGE " + Type);
        }

        public CommandResponse GetTriggerOutMode(ref string Mode)
        {
            return Query("TRIGOUT?", ref Mode);
        }

        public CommandResponse SetTriggerOutMode(string Mode)
        {
            return Send("TRIGOUT " + Mode);
        }

        /// <summary>
        /// A trigger-out threshold in uA (CURRENT) or uW (POWER); -1 = disabled.
        /// </summary>
        public CommandResponse GetTriggerOutThreshold(string PortName, ThresholdChannelType Channel, out long Value)
        {
            string text;
            CommandResponse response = Query("THRESHOLD? " + PortName + " " + Channel, true, out text);
            Value = -1;
            if (text != null) long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out Value);
            return response;
        }

        /// <summary>
        /// Sets a trigger-out threshold of Value in the unit Multiplier gives (mA or A, uW, mW or
        /// W); -1 disables it.
        /// </summary>
        public CommandResponse SetTriggerOutThreshold(string PortName, ThresholdChannelType Channel, int Value, UnitValueMultiplier Multiplier)
        {
            long micro = Value == -1 ? -1 : Multiplier == UnitValueMultiplier.BASE ? Value * 1000000L : Multiplier == UnitValueMultiplier.MILLI ? Value * 1000L : Value;
            return Send("THRESHOLD " + PortName + " " + Channel + " " + micro);
        }
    }
}
