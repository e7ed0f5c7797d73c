using System.Collections.Generic;
using System.Linq;
using PatternPoint = Renmeza.Torridon.StandardModules.PowerModulePort.PowerModulePatternPoint;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// Output patterns (commands: see TorridonPowerModule.cs). A pattern sets each port to a
    /// point's voltage from the point's time (ms) on; a run ends at the last point's time and
    /// leaves each port at its last point's voltage as its DC level.
    /// </summary>
    public partial class TorridonPowerModule
    {
        /// <summary>
        /// The port's pattern points, also kept in its mPatternPoints. Unless ForceRead, gives
        /// mPatternPoints as they are.
        /// </summary>
        public CommandResponse GetPatternPoints(string PortName, out List<PatternPoint> Points, bool ForceRead)
        {
            var port = PortNamed(PortName);
            if (!ForceRead && port != null)
            {
                Points = port.mPatternPoints;
                return new CommandResponse("PATTERN? " + PortName, CommandResponse_Status.OK, null, 0);
            }
            CommandResponse response = Send("PATTERN? " + PortName);
            Points = new List<PatternPoint>();
            if (response.Status == CommandResponse_Status.OK)
            {
                foreach (string line in response.Lines)
                {
                    string[] parts = line.Split(':');
                    Points.Add(new PatternPoint(int.Parse(parts[0]), int.Parse(parts[1])));
                }
                if (port != null)
                {
                    port.mPatternPoints.Clear();
                    port.mPatternPoints.AddRange(Points);
                    Points = port.mPatternPoints;
                }
            }
            return response;
        }

        /// <summary>
        /// Sends the port's mPatternPoints (as the pattern editor left them) to the module.
        /// </summary>
        public CommandResponse StorePatternPoints(string PortName)
        {
            var port = PortNamed(PortName);
            return Send("PATTERN " + PortName + string.Concat(port.mPatternPoints.Select(p => " " + p.Time + ":" + p.Voltage)));
        }

        /// <summary>
        /// True when a port has no pattern points.
        /// </summary>
        public bool ArePatternsEmpty()
        {
            return mPorts.Any(p => p.mPatternPoints.Count == 0);
        }

        /// <summary>
        /// The highest pattern voltage of each port and each port's output voltage limit (mV).
        /// </summary>
        public void getMaxVoltages(out int Max12, out int Max5, out int Max12Limit, out int Max5Limit)
        {
            Max12 = mPorts[(int)PowerModulePort.OUT_12V].mPatternPoints.Select(p => p.Voltage).DefaultIfEmpty(0).Max();
            Max5 = mPorts[(int)PowerModulePort.OUT_5V].mPatternPoints.Select(p => p.Voltage).DefaultIfEmpty(0).Max();
            Max12Limit = mPorts[(int)PowerModulePort.OUT_12V].UserOutputVoltageLimit;
            Max5Limit = mPorts[(int)PowerModulePort.OUT_5V].UserOutputVoltageLimit;
        }

        /// <summary>
        /// The repeats a run is set for; the top of PatternRepeatLimits means until stopped.
        /// </summary>
        public CommandResponse GetPatternRepeats(out int Repeats)
        {
            Repeats = 1;
            return Query("REPEATS?", ref Repeats);
        }

        public CommandResponse SetPatternRepeats(int Repeats)
        {
            return Send("REPEATS " + Repeats);
        }

        public CommandResponse RunPatternOnce()
        {
            return RunPatternCount(1);
        }

        public CommandResponse RunPatternCount(int Count)
        {
            return Send("PATTERN:RUN " + Count);
        }

        /// <summary>
        /// Runs the pattern until it is stopped or ended.
        /// </summary>
        public CommandResponse RunPatternCycle()
        {
            return Send("PATTERN:RUN CYCLE");
        }

        /// <summary>
        /// Stops the run at once.
        /// </summary>
        public CommandResponse StopPattern()
        {
            return Send("PATTERN:STOP");
        }

        /// <summary>
        /// Ends the run when the current pass of the pattern is complete.
        /// </summary>
        public CommandResponse EndPattern()
        {
            return Send("PATTERN:END");
        }

        public CommandResponse GetPatternRunState(ref bool Running, bool ForceRead)
        {
            string text;
            CommandResponse response = Query("PATTERN:STATE?", ForceRead, out text);
            if (text != null) Running = text == "RUNNING";
            return response;
        }
    }
}
