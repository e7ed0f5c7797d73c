// Stand-in for the hardware module: recording, triggers, thresholds and patterns of a simulated
// power module (see SimulatedModule.Power.cs). Recordings and pattern runs follow the clock: each
// command first brings them up to the present. A recording samples the module's own outputs at the
// averaging rate into the memory the depth gives; a pattern run changes the output levels.
// Stand-in option, sent as a command: OPTION TRIGGER gives an external trigger pulse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DeviceStandIn
{
    public partial class SimulatedModule
    {
        // The model's memory (words) and the memory units one current sample takes.
        const int MemoryCapacity = 8192, CurrentMeasSize = 4;
        static readonly string[] Averages = { "0", "2", "4", "8", "16", "32", "64", "128", "256", "512", "1k", "2k", "4k", "8k", "16k", "32k" };

        bool mTriggered, mComplete;

        // Recording
        enum RecordState { Idle, Armed, Recording, Done }
        int mAverage;
        string mRecordTrigger = "MANUAL", mRecordEdge = "RISING";
        readonly bool[,] mChannel = { { true, true }, { true, true } }, mRecordMask = new bool[2, 2];
        float mDepth = 100;
        int mOffset, mCapacity, mPreTrigger;
        RecordState mRecord;
        readonly List<int[]> mSamples = new List<int[]>();
        List<string> mRecordChannels = new List<string>();
        double mNextSample;

        // Triggers, thresholds and patterns
        bool mPatternTrigger, mRunning;
        string mPatternEdge = "RISING", mTrigOut = "NONE";
        readonly long[,] mThreshold = { { -1, -1 }, { -1, -1 } };
        readonly List<int[]>[] mPattern = { new List<int[]>(), new List<int[]>() };
        int mRepeats = 1, mPasses;
        double mRunStart = double.NaN, mRunEnd = double.PositiveInfinity;

        void AddRecordingAndPatternCommands()
        {
            Add("AVERAGE?", a => Lines(Averages[mAverage] + " SAMPLES"));
            Set("AVERAGE", a => mAverage = Averages.Contains(a[0]) ? Array.IndexOf(Averages, a[0]) : Fail());
            Add("RECORD:TRIGGER?", a => Lines(mRecordTrigger));
            Set("RECORD:TRIGGER", a => mRecordTrigger = a[0]);
            Add("RECORD:EDGE?", a => Lines(mRecordEdge));
            Set("RECORD:EDGE", a => mRecordEdge = a[0]);
            Add("CHANNEL?", a => Lines(OnOff(mChannel[Port(a[0]), Channel(a[1])])));
            Set("CHANNEL", a => mChannel[Port(a[0]), Channel(a[1])] = IsOn(a[2]));
            Set("RECORD", a =>
            {
                if (IsOn(a[0])) StartRecording();
                else if (mRecord != RecordState.Idle) mRecord = mSamples.Count > 0 ? RecordState.Done : RecordState.Idle;
            });
            Add("DEPTH?", a => Lines(mDepth.ToString(CultureInfo.InvariantCulture)));
            Set("DEPTH", a => mDepth = float.Parse(a[0], CultureInfo.InvariantCulture));
            Add("OFFSET?", a => Lines(mOffset.ToString()));
            Set("OFFSET", a => mOffset = int.Parse(a[0]));
            Add("STATUS?", a =>
            {
                var tokens = new List<string>();
                if (mTriggered) tokens.Add("TRIGGERED");
                if (mFixChange) tokens.Add("FIX_CHANGE");
                if (mComplete) tokens.Add("COMPLETE");
                if (mRecord == RecordState.Armed) tokens.Add(mSamples.Count < mPreTrigger ? "M_BUFF" : "M_DONE");
                if (mRecord == RecordState.Recording) tokens.Add("M_TRIG R_PART");
                if (mRecord == RecordState.Done) tokens.Add("R_FULL");
                mTriggered = mFixChange = mComplete = false;
                return Lines(string.Join(" ", tokens));
            });
            Add("RECORD:DATA?", a => Lines("PERIOD " + (int)Math.Round(PeriodMs * 1000), string.Join(",", mRecordChannels))
                .Concat(mSamples.Select(s => string.Join(",", s))).ToList());

            Add("PATTERN:TRIGGER?", a => Lines(OnOff(mPatternTrigger)));
            Set("PATTERN:TRIGGER", a =>
            {
                // ON arms a run of the set repeats that waits for the trigger; OFF drops a run still waiting.
                mPatternTrigger = IsOn(a[0]);
                if (mPatternTrigger && !mRunning) { mPasses = mRepeats; mRunning = true; }
                else if (!mPatternTrigger && mRunning && double.IsNaN(mRunStart)) mRunning = false;
            });
            Add("PATTERN:EDGE?", a => Lines(mPatternEdge));
            Set("PATTERN:EDGE", a => mPatternEdge = a[0]);
            Add("TRIGOUT?", a => Lines(mTrigOut));
            Set("TRIGOUT", a => mTrigOut = a[0]);
            Add("THRESHOLD?", a => Lines(mThreshold[Port(a[0]), Threshold(a[1])].ToString()));
            Set("THRESHOLD", a => mThreshold[Port(a[0]), Threshold(a[1])] = long.Parse(a[2]));
            Add("PATTERN?", a => mPattern[Port(a[0])].Select(p => p[0] + ":" + p[1]).ToList());
            Set("PATTERN", a => mPattern[Port(a[0])] = a.Skip(1).Select(s => s.Split(':').Select(int.Parse).ToArray()).OrderBy(p => p[0]).ToList());
            Add("REPEATS?", a => Lines(mRepeats.ToString()));
            Set("REPEATS", a => mRepeats = int.Parse(a[0]));
            Set("PATTERN:RUN", a =>
            {
                mPasses = a[0] == "CYCLE" ? 0 : int.Parse(a[0]);
                mRunning = true;
                mRunStart = double.NaN;
                mRunEnd = double.PositiveInfinity;
                if (!mPatternTrigger) StartRun(Now);
            });
            Set("PATTERN:STOP", a => { if (mRunning) FinishRun(Now); });
            Set("PATTERN:END", a =>
            {
                // Ends at the end of the current pass (at once while it waits for its trigger).
                if (mRunning && double.IsNaN(mRunStart)) FinishRun(Now);
                else if (mRunning) mRunEnd = Math.Min(mRunEnd, CycleMs == 0 ? Now : mRunStart + (Math.Floor((Now - mRunStart) / CycleMs) + 1) * CycleMs);
                Advance(Now);
            });
            Add("PATTERN:STATE?", a => Lines(mRunning ? "RUNNING" : "STOPPED"));

            Set("OPTION TRIGGER", a => ExternalTrigger());
        }

        static int Channel(string Name) { return Name == "VOLTAGE" ? 0 : Name == "CURRENT" ? 1 : Fail(); }

        static int Threshold(string Name) { return Name == "CURRENT" ? 0 : Name == "POWER" ? 1 : Fail(); }

        void ExternalTrigger()
        {
            mTriggered = true;
            if (mRunning && double.IsNaN(mRunStart)) StartRun(Now);
            if (mPowerTrigger == "EXTERNAL" && mMode != "DISABLED") mPowered = true;
            if (mRecord == RecordState.Armed && mRecordTrigger == "EXTERNAL") mRecord = RecordState.Recording;
        }

        #region Patterns

        // One pass of the pattern lasts until the latest point time of either port.
        double CycleMs { get { return mPattern.Max(p => p.Count == 0 ? 0 : p[p.Count - 1][0]); } }

        void StartRun(double Time)
        {
            mRunStart = Time;
            mRunEnd = mPasses == 0 ? double.PositiveInfinity : Time + mPasses * CycleMs;
        }

        // A run that ends leaves each patterned port at the voltage it has then, as its DC level.
        void FinishRun(double Time)
        {
            for (int p = 0; p < 2; p++)
            {
                if (mPattern[p].Count > 0 && !double.IsNaN(mRunStart)) mLevel[p] = Output(p, Time);
            }
            mRunning = false;
            mRunStart = double.NaN;
            mRunEnd = double.PositiveInfinity;
            mComplete = true;
        }

        // The level a port is driven to at Time: during a run the pattern point in force (0 before
        // the port's first point), otherwise its DC level.
        int Output(int Port, double Time)
        {
            var points = mPattern[Port];
            if (!mRunning || double.IsNaN(mRunStart) || points.Count == 0) return mLevel[Port];
            double cycle = CycleMs, t = Time - mRunStart;
            if (Time >= mRunEnd) t = cycle;
            else if (cycle > 0) t = t % cycle;
            int level = 0;
            foreach (var point in points)
            {
                if (point[0] <= t) level = point[1];
            }
            return level;
        }

        #endregion

        #region Recording

        // 4 us per sample without averaging, doubling with each averaging step.
        double PeriodMs { get { return 0.004 * (1 << mAverage); } }

        // The memory takes MemoryCapacity * 2 units at full depth: 2 per voltage, CurrentMeasSize per current.
        void StartRecording()
        {
            mSamples.Clear();
            mRecordChannels = new List<string>();
            Array.Copy(mChannel, mRecordMask, 4);
            int units = 0;
            for (int p = 0; p < 2; p++)
            {
                if (mChannel[p, 0]) { mRecordChannels.Add(PortName(p) + " VOLTAGE"); units += 2; }
                if (mChannel[p, 1]) { mRecordChannels.Add(PortName(p) + " CURRENT"); units += CurrentMeasSize; }
            }
            mCapacity = units == 0 ? 0 : (int)(MemoryCapacity * 2 * mDepth / 100) / units;
            mPreTrigger = mCapacity * mOffset / 100;
            mNextSample = Now;
            mRecord = mRecordTrigger == "EXTERNAL" ? RecordState.Armed : RecordState.Recording;
        }

        // Samples the outputs up to Time, ending in time order the pattern runs that are over.
        void Advance(double Time)
        {
            while (mRunning && mRunEnd <= Time)
            {
                Sample(mRunEnd);
                FinishRun(mRunEnd);
            }
            Sample(Time);
        }

        void Sample(double Time)
        {
            if (mRecord == RecordState.Armed && Time - mNextSample > (mPreTrigger + 1) * PeriodMs)
            {
                // Armed, only the last pre-trigger samples are kept.
                mNextSample += Math.Floor((Time - mNextSample) / PeriodMs - mPreTrigger) * PeriodMs;
            }
            while ((mRecord == RecordState.Armed || mRecord == RecordState.Recording) && mNextSample <= Time)
            {
                var sample = new List<int>();
                for (int p = 0; p < 2; p++)
                {
                    int mv = Measured(p, mNextSample);
                    if (mRecordMask[p, 0]) sample.Add(mv);
                    if (mRecordMask[p, 1]) sample.Add(mv / LoadOhms[p]);
                }
                mSamples.Add(sample.ToArray());
                mNextSample += PeriodMs;
                if (mRecord == RecordState.Armed && mSamples.Count > mPreTrigger) mSamples.RemoveAt(0);
                if (mRecord == RecordState.Recording && mSamples.Count >= mCapacity) mRecord = RecordState.Done;
            }
        }

        #endregion
    }
}
