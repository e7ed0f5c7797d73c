// Stand-in for the hardware module: the power-module command set of a simulated module, as
// Renmeza.Torridon.StandardModules.TorridonPowerModule defines it (see its doc comment), for the
// QTL2000-01 model (Torridon StandardModules/Models): output mode, power, levels and limits,
// measurements and self test (recording, triggers and patterns: SimulatedModule.Recording.cs).
// It keeps the settings it is sent; measurements follow the outputs it holds (voltage = level
// when powered, clamped at the limit; current from a fixed load per port).
// Stand-in options, sent as commands: OPTION FIXTURE 5V|3V3|NONE fits a fixture (which fixes the
// output mode) or removes it (which leaves the output DISABLED); OPTION FAULT <text>|NONE injects
// a fault or clears them; OPTION TEMPERATURE <port>|Unit <degrees C> sets a temperature it reports.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DeviceStandIn
{
    public partial class SimulatedModule
    {
        static readonly int[] LoadOhms = { 25, 20 };
        // Temperatures of port 0, port 1 and the unit.
        readonly int[] mTemperature = { 35, 33, 30 };

        readonly Stopwatch mClock = Stopwatch.StartNew();

        string mMode = "5V", mFixture = "NONE", mPowerTrigger = "MANUAL";
        bool mPowered, mFixChange;
        readonly int[] mLevel = { 12000, 5000 }, mLimit = { 14400, 6000 };
        readonly bool[] mPulldown = new bool[2], mCapacitance = new bool[2];
        readonly List<string> mFaults = new List<string>();

        partial void AddCommands()
        {
            Add("MODE?", a => Lines(mMode));
            Add("MODE", a =>
            {
                if (a[0] != "5V" && a[0] != "3V3") throw new ArgumentException();
                if (mFixture != "NONE") return Lines("FAIL: 98 Output mode fixed by the fixture");
                mMode = a[0];
                return Lines("OK");
            });
            Add("FIXTURE?", a => Lines(mFixture));
            Add("CABLE?", a => Lines("CONNECTED"));
            Add("POWER?", a => Lines(OnOff(mPowered)));
            Add("POWER", a =>
            {
                if (IsOn(a[0]) && mMode == "DISABLED") return Lines("FAIL: 96 Output DISABLED (forced to 3V): select 5V or 3V3");
                mPowered = IsOn(a[0]);
                return Lines("OK");
            });
            Add("POWER:TRIGGER?", a => Lines(mPowerTrigger));
            Set("POWER:TRIGGER", a => mPowerTrigger = a[0]);
            Add("LEVEL?", a => Lines(mLevel[Port(a[0])].ToString()));
            Set("LEVEL", a => mLevel[Port(a[0])] = int.Parse(a[1]));
            Add("LIMIT?", a => Lines(mLimit[Port(a[0])].ToString()));
            Set("LIMIT", a => mLimit[Port(a[0])] = int.Parse(a[1]));
            Add("PULLDOWN?", a => Lines(OnOff(mPulldown[Port(a[0])])));
            Set("PULLDOWN", a => mPulldown[Port(a[0])] = IsOn(a[1]));
            Add("CAPACITANCE?", a => Lines(OnOff(mCapacitance[Port(a[0])])));
            Set("CAPACITANCE", a => mCapacitance[Port(a[0])] = IsOn(a[1]));
            Add("MEASURE?", a => Enumerable.Range(0, 2).SelectMany(p => new[] {
                PortName(p) + " VOLTAGE " + Measured(p, Now), PortName(p) + " CURRENT " + Measured(p, Now) / LoadOhms[p] }).ToList());
            Add("TEMPERATURE?", a => Lines(mTemperature[a[0] == "Unit" ? 2 : Port(a[0])].ToString()));
            Add("FAULT?", a => mFaults.Count > 0 ? mFaults.ToList() : Lines("OK"));
            Set("FAULT:RESET", a => mFaults.Clear());
            Add("TEST?", a => Lines("OK"));

            Set("OPTION FIXTURE", a =>
            {
                if (a[0] != "5V" && a[0] != "3V3" && a[0] != "NONE") throw new ArgumentException();
                mFixture = a[0];
                mMode = mFixture == "NONE" ? "DISABLED" : mFixture;
                if (mFixture == "NONE") mPowered = false;
                mFixChange = true;
            });
            Set("OPTION FAULT", a => { if (a[0] == "NONE") mFaults.Clear(); else mFaults.Add(string.Join(" ", a)); });
            Set("OPTION TEMPERATURE", a => mTemperature[a[0] == "Unit" ? 2 : Port(a[0])] = int.Parse(a[1]));
            AddRecordingAndPatternCommands();
        }

        /// <summary>
        /// Adds a command whose handler gets the arguments split at spaces; a bad argument answers a failure.
        /// </summary>
        void Add(string Name, Func<string[], List<string>> Handler)
        {
            mCommands[Name] = args =>
            {
                Advance(Now);
                try
                {
                    return Handler(args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    return Lines("FAIL: Invalid argument");
                }
            };
        }

        /// <summary>
        /// Adds a setting or action, which answers "OK".
        /// </summary>
        void Set(string Name, Action<string[]> Handler)
        {
            Add(Name, a => { Handler(a); return Lines("OK"); });
        }

        double Now { get { return mClock.Elapsed.TotalMilliseconds; } }

        string PortName(int Port) { return Port == 0 ? "12v" : mMode == "3V3" ? "3v3" : "5v"; }

        static int Port(string Name) { return Name == "12v" ? 0 : Name == "5v" || Name == "3v3" ? 1 : Fail(); }

        static int Fail() { throw new ArgumentException(); }

        static string OnOff(bool Value) { return Value ? "ON" : "OFF"; }

        static bool IsOn(string Value)
        {
            if (Value != "ON" && Value != "OFF") Fail();
            return Value == "ON";
        }

        int Measured(int Port, double Time)
        {
            return mPowered ? Math.Min(Output(Port, Time), mLimit[Port]) : 0;
        }
    }
}
