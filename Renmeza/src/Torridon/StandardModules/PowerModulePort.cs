using System;
using System.Collections.Generic;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// One output port of a power module as the module model describes it, with the values last
    /// read from or written to the device. Port 0 is the "12v" port, port 1 the "5v" or "3v3"
    /// port (named after the output mode). Levels and limits are in mV, currents in mA.
    /// </summary>
    public class PowerModulePort
    {
        // Must equal TorridonPowerModule.PowerModulePort.OUT_12V / OUT_5V (the enum of the same
        // name): PowerMainScreen.SettingChanges.cs imports TorridonPowerModule's nested types with
        // "using static", so its bare PowerModulePort.OUT_* bind to these.
        public const int OUT_12V = 0;
        public const int OUT_5V = 1;

        /// <summary>
        /// A pattern point: from Time (ms from the start of the pattern) the port outputs Voltage (mV).
        /// </summary>
        public class PowerModulePatternPoint
        {
            public PowerModulePatternPoint(int Time, int Voltage)
            {
                this.Time = Time;
                this.Voltage = Voltage;
            }

            public int Time { get; private set; }

            public int Voltage { get; private set; }
        }

        public PowerModulePort()
        {
            mPatternPoints = new List<PowerModulePatternPoint>();
            OutputPattern = new PowerModulePattern(mPatternPoints);
        }

        public string PortName { get; internal set; }

        /// <summary>The DC level last read from or set on the device.</summary>
        public int DcVoltage { get; internal set; }

        public int NominalVoltage { get; internal set; }

        /// <summary>The output voltage limit: the model's default until read from or set on the device.</summary>
        public int UserOutputVoltageLimit { get; internal set; }

        /// <summary>Range of the current thresholds.</summary>
        public ValueLimits CurrentMeasureLimits { get; internal set; }

        /// <summary>Range of the output voltage limit.</summary>
        public ValueLimits VoltageLimits { get; internal set; }

        /// <summary>Range of the pattern repeats; its top means "run until stopped".</summary>
        public ValueLimits PatternRepeatLimits { get; internal set; }

        /// <summary>This port's pattern, for the pattern editor (its Points are mPatternPoints).</summary>
        public PowerModulePattern OutputPattern { get; private set; }

        /// <summary>The pattern points last read from the device or edited, in time order.</summary>
        public List<PowerModulePatternPoint> mPatternPoints;
    }

    /// <summary>
    /// The pattern of one port, as the pattern editor edits it.
    /// </summary>
    public class PowerModulePattern
    {
        public PowerModulePattern(List<PowerModulePort.PowerModulePatternPoint> Points)
        {
            this.Points = Points;
        }

        public List<PowerModulePort.PowerModulePatternPoint> Points { get; private set; }
    }

    /// <summary>
    /// The range of values a setting allows.
    /// </summary>
    public class ValueLimits
    {
        private readonly long mMin, mMax;

        public ValueLimits(long Min, long Max)
        {
            mMin = Min;
            mMax = Max;
        }

        /// <summary>
        /// The allowed value nearest to Requested.
        /// </summary>
        public long GetClosestValue(long Requested)
        {
            return Math.Max(mMin, Math.Min(mMax, Requested));
        }
    }
}
