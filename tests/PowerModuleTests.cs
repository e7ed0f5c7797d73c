using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.LookAndFeel;
using Renmeza.Torridon.StandardModules;
using Renmeza.Torridon.Terminal;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A power module on the stand-in, found and connected as the program does it:
    /// LocateDevices -> AttachedDevice -> TorridonPowerModule.
    /// </summary>
    public class PowerModuleStandIn : StandIn, IDisposable
    {
        public readonly TorridonPowerModule Module;
        public readonly List<string> Lines = new List<string>();
        private readonly LocateDevices mLocator;

        /// <summary>
        /// An empty option string starts a default power module with no fixture, fault or enclosure
        /// options.
        /// </summary>
        public PowerModuleStandIn() : base("127.0.6.1", "")
        {
            mLocator = new LocateDevices(new LocateParameters { openParameters = new OpenParameters() });
            mLocator.ConnectionPreferenceOrder = new[] { EnumeratedDeviceTarget.CommsType.Tcp };
            mLocator.SearchForDeviceAtIpAddress(new[] { "127.0.6.1" });
            // Polls for up to about 30 seconds. First() throws if the scan found nothing, failing
            // fixture setup.
            for (int i = 0; i < 300 && !mLocator.ScanJustCompleted; i++) { Thread.Sleep(100); }
            AttachedDevice device = mLocator.AttachedDevices.First();
            Assert.True(mLocator.ConnectToDevice(device));
            Module = new TorridonPowerModule(device);
            // Each line is logged as type then text, such as "COMMAND POWER?" or "RESPONSE OFF",
            // as checked in the first test.
            Module.ScriptLineSent += (Text, Type) => Lines.Add(Type + " " + Text);
        }

        /// <summary>
        /// Sends a stand-in option (fixture, fault, external trigger).
        /// </summary>
        public void Option(string Text)
        {
            // The StandIn answers an accepted option with "OK" as the first response line.
            Assert.Equal("OK", Module.Device.ExecuteTerminalCommand("OPTION " + Text).TerminalResponse[0]);
        }

        public string Status()
        {
            string status = null;
            // The status text is filled by reference. Tests look in it for flags such as
            // FIX_CHANGE, R_PART, R_FULL, M_BUFF and M_DONE.
            Module.CheckRunInterruptStatus(ref status);
            return status;
        }

        /// <summary>
        /// This class lists IDisposable again, so xUnit's interface call maps to this method, and
        /// the locator is closed before the base disposal runs.
        /// </summary>
        public new void Dispose()
        {
            mLocator.Close();
            base.Dispose();
        }
    }

    public class PowerModuleTests : IClassFixture<PowerModuleStandIn>
    {
        private readonly PowerModuleStandIn mStandIn;
        private readonly TorridonPowerModule mModule;

        /// <summary>
        /// xUnit passes the same fixture instance to every test in the class.
        /// </summary>
        public PowerModuleTests(PowerModuleStandIn StandIn)
        {
            mStandIn = StandIn;
            mModule = StandIn.Module;
        }

        [Fact]
        public void ModuleTakesItsModelFromThePartNumberAndSyncs()
        {
            Assert.Equal("Power Module", mModule.IdentityInfo.Name);
            Assert.Equal(CommandResponse_Status.OK, mModule.SyncFromDevice().Status);
            // The port names and the output mode switch come from the model chosen by the module's
            // part number.
            Assert.Equal(new[] { "12v", "5v" }, mModule.Model_GetPortData().Select(p => p.PortName));
            Assert.True(mModule.Model_OutputModeSwitch_Present());
            Assert.Equal(new[] { "5V", "3V3" }, mModule.Model_GetOutputModeSwitchOptions());
            Assert.Equal(12000, mModule.Model_GetPort(0).NominalVoltage);
            Assert.Contains("COMMAND POWER?", mStandIn.Lines);
            Assert.Contains("RESPONSE OFF", mStandIn.Lines);
            // Limits give the allowed value nearest the request.
            ValueLimits limits = mModule.Model_GetPort(0).VoltageLimits;
            // GetClosestValue clamps to the range: a huge request gives the 14400 maximum, a
            // negative one gives 0, and 5000 is already allowed.
            Assert.Equal(14400, limits.GetClosestValue(Int64.MaxValue));
            Assert.Equal(0, limits.GetClosestValue(Int32.MinValue));
            Assert.Equal(5000, limits.GetClosestValue(5000));
        }

        [Fact]
        public void OutputModeNamesThePortAndFixtureOrDisabledOutputGive98And96()
        {
            string mode = null;
            // Choosing 3V3 renames port 1 to "3v3" with a nominal 3300 mV, and the cable is
            // reported connected.
            Assert.Equal(CommandResponse_Status.OK, mModule.SetOutputMode("3V3").Status);
            mModule.CheckCableStatus(ref mode);
            mModule.RefreshDetailedOutputMode();
            Assert.Equal(TorridonPowerModule.CableStatus.CONNECTED, mModule.CableState);
            Assert.Equal("3v3", mModule.Model_GetPort(1).PortName);
            Assert.Equal(3300, mModule.Model_GetPort(1).NominalVoltage);
            Assert.Equal("3V3", EnumHandler.GetDescriptionFromEnum(mModule.DetailedOutputMode));

            // A 5V fixture overrides the choice: SetOutputMode fails with code 98, FIX_CHANGE is
            // raised, and port 1 becomes "5v".
            mStandIn.Option("FIXTURE 5V");
            CommandResponse response = mModule.SetOutputMode("3V3");
            Assert.Equal(CommandResponse_Status.ERROR, response.Status);
            Assert.Equal(98, response.ErrorCode);
            Assert.Contains("FIX_CHANGE", mStandIn.Status());
            mModule.RefreshDetailedOutputMode();
            Assert.True(mModule.FixtureModeChangeFlag);
            Assert.Equal(OutputModeDetail.Fixture5V, mModule.DetailedOutputMode);
            Assert.Equal("5v", mModule.Model_GetPort(1).PortName);

            // Without the fixture the output is DISABLED until a mode is chosen.
            mStandIn.Option("FIXTURE NONE");
            mModule.GetOutputMode(out mode, true);
            Assert.Equal("DISABLED", mode);
            // Power-up is refused with code 96 while the output is DISABLED, and succeeds once a
            // mode is set.
            response = mModule.RunPowerUpEvent(true);
            Assert.Equal(CommandResponse_Status.ERROR, response.Status);
            Assert.Equal(96, response.ErrorCode);
            mModule.SetOutputMode("5V");
            Assert.Equal(CommandResponse_Status.OK, mModule.RunPowerUpEvent(true).Status);
            // Power is switched off so the next test starts with outputs off.
            mModule.RunPowerUpEvent(false);
        }

        [Fact]
        public void LevelsAndLimitsSetTheMeasuredOutputs()
        {
            // Values passed by ref must be assigned first.
            int level, measured = 0, current = 0, limit = 0;
            bool on, pulldown = false;
            mModule.SetPortDcLevel("12v", 11000);
            mModule.SetPortVoltageLimit("12v", 14400);
            mModule.RunPowerUpEvent(true);
            mModule.GetPowerUpState(out on, true);
            mModule.GetPortDcLevel("12v", out level, true);
            mModule.GetPortVoltageMeasurement("12v", ref measured);
            mModule.GetPortCurrentMeasurement("12v", ref current);
            Assert.True(on);
            Assert.Equal(11000, level);
            Assert.Equal(11000, mModule.Model_GetPort(0).DcVoltage);
            Assert.Equal(11000, measured);
            // Current here is the voltage divided by 25: 11000/25 = 440, as 12000 gives 480 and
            // 9000 gives 360 in the recording test.
            Assert.Equal(440, current);

            // The voltage limit clamps the output and is the port's user limit.
            mModule.SetPortVoltageLimit("12v", 10000);
            mModule.GetPortVoltageLimit("12v", ref limit);
            List<TorridonPowerModule.OutputMeasurementValue> measurements;
            mModule.GetOutputMeasurements(out measurements);
            Assert.Equal(10000, limit);
            Assert.Equal(10000, mModule.Model_GetPort(0).UserOutputVoltageLimit);
            Assert.Equal(10000, measurements.Single(m => m.PortName == "12v" && m.MeasType == TorridonPowerModule.OutputMeasureType.Voltage).Value);

            mModule.SetOutputPulldownEnable("5v", true);
            mModule.GetOutputPulldownEnable("5v", ref pulldown);
            Assert.True(pulldown);
            mModule.RunPowerUpEvent(false);
            mModule.GetPortVoltageMeasurement("12v", ref measured);
            // With power off, the 12v output measures 0.
            Assert.Equal(0, measured);
        }

        [Fact]
        public void SelfTestReportsTemperaturesAndFaultsUntilReset()
        {
            int temperature;
            List<string> faults, test;
            Assert.Equal(CommandResponse_Status.OK, mModule.GetPortTemperatureMeasurement("Unit", out temperature).Status);
            // A healthy unit reads above zero and below its warning temperature.
            Assert.InRange(temperature, 1, mModule.UnitWarningTemp - 1);
            mStandIn.Option("FAULT 12v over current");
            mModule.GetFaultState(out faults);
            Assert.Equal(new[] { "12v over current" }, faults);
            // Resetting clears the injected fault, and both fault and test state then read "OK".
            mModule.ResetFaultState();
            mModule.GetFaultState(out faults);
            mModule.GetTestState(out test);
            Assert.Equal(new[] { "OK" }, faults);
            Assert.Equal(new[] { "OK" }, test);
        }

        [Fact]
        public void DemoModeSendsNothingAndIsNotOk()
        {
            int sent = mStandIn.Lines.Count;
            // The finally block restores live mode so later tests on the shared module still send
            // commands.
            mModule.DemoMode = true;
            try
            {
                Assert.Equal(CommandResponse_Status.DEMO_MODE, mModule.RunPowerUpEvent(true).Status);
                Assert.Equal(CommandResponse_Status.DEMO_MODE, mModule.SyncFromDevice().Status);
                Assert.Equal(sent, mStandIn.Lines.Count);
            }
            finally
            {
                mModule.DemoMode = false;
            }
        }

        [Fact]
        public void RecordingSamplesFollowTheOutputs()
        {
            string average;
            float depth;
            TorridonPowerModule.RecordedData data;
            mModule.SetPortDcLevel("12v", 12000);
            mModule.SetPortVoltageLimit("12v", 14400);
            mModule.RunPowerUpEvent(true);
            mModule.SetRecordAverageMode("1k");
            mModule.SetRecordLimit(20);
            // Disabling 5v current leaves three channels per sample. It is re-enabled after the
            // read so later tests see all channels.
            mModule.SetRecordChannelEnableState("5v", TorridonPowerModule.RecordChannelType.CURRENT, false);
            mModule.GetRecordAverageMode(out average);
            mModule.GetRecordDepth(out depth);
            Assert.StartsWith("1k ", average);
            Assert.Equal(20, depth);

            mModule.SetRecordState(true);
            Assert.Contains("R_PART", mStandIn.Status());
            // The pause lets early samples be taken at 12000 before the level drops, so the first
            // and last samples differ.
            Thread.Sleep(200);
            mModule.SetPortDcLevel("12v", 9000);
            // Waits up to about 10 seconds for R_FULL before reading the data back.
            for (int i = 0; i < 100 && !mStandIn.Status().Contains("R_FULL"); i++) { Thread.Sleep(100); }
            mModule.GetRecordedData(out data);
            mModule.SetRecordChannelEnableState("5v", TorridonPowerModule.RecordChannelType.CURRENT, true);
            mModule.RunPowerUpEvent(false);

            // 4 us doubled per averaging step; 16384 memory units * 20% / (2 + 4 + 2) units a sample.
            Assert.Equal(4096, data.SamplePeriod);
            Assert.Equal(new[] { "12v VOLTAGE", "12v CURRENT", "5v VOLTAGE" }, data.Channels);
            Assert.Equal(409, data.Samples.Count);
            Assert.Equal(new[] { 12000, 480, 5000 }, data.Samples.First());
            Assert.Equal(new[] { 9000, 360, 5000 }, data.Samples.Last());
        }

        [Fact]
        public void ExternalTriggerStartsAnArmedRecording()
        {
            // In EXTERNAL mode the record is armed: M_BUFF shows while pre-trigger data fills and
            // M_DONE when it is ready. The TRIGGER option then fires it.
            mModule.SetRecordTriggerMode("EXTERNAL");
            mModule.SetTriggerOffset(50);
            mModule.SetRecordAverageMode("1k");
            mModule.SetRecordLimit(20);
            mModule.SetRecordState(true);
            Assert.Contains("M_BUFF", mStandIn.Status());
            string status = "";
            for (int i = 0; i < 100 && !status.Contains("M_DONE"); i++) { Thread.Sleep(100); status = mStandIn.Status(); }
            mStandIn.Option("TRIGGER");
            status = mStandIn.Status();
            mModule.SetRecordState(false);
            mModule.SetRecordTriggerMode("MANUAL");
            Assert.Contains("TRIGGERED", status);
            Assert.Contains("M_TRIG", status);
            Assert.Contains("R_PART", status);
            // After stopping, the status is expected to read only R_FULL.
            Assert.Equal("R_FULL", mStandIn.Status());
        }

        [Fact]
        public void ThresholdsRoundTripInTheirUnitsAndMinusOneDisables()
        {
            // Each case is unit, value, multiplier and expected read-back. 250 mA reads 250000,
            // and 4000 A reads 4000000000, beyond int range, hence long. 500 µW reads 500, and -1
            // stays -1 as the disabled mark whatever the multiplier.
            var cases = new[] {
                Tuple.Create(TorridonPowerModule.ThresholdChannelType.CURRENT, 250, UnitValueMultiplier.MILLI, 250000L),
                Tuple.Create(TorridonPowerModule.ThresholdChannelType.CURRENT, 4000, UnitValueMultiplier.BASE, 4000000000L),
                Tuple.Create(TorridonPowerModule.ThresholdChannelType.POWER, 500, UnitValueMultiplier.MICRO, 500L),
                Tuple.Create(TorridonPowerModule.ThresholdChannelType.POWER, -1, UnitValueMultiplier.BASE, -1L) };
            foreach (var c in cases)
            {
                long value;
                mModule.SetTriggerOutThreshold("12v", c.Item1, c.Item2, c.Item3);
                mModule.GetTriggerOutThreshold("12v", c.Item1, out value);
                Assert.Equal(c.Item4, value);
            }
        }

        /// <summary>
        /// Arguments are pairs of time and 12v level. Port 1 gets a single point of 5000 at time 0,
        /// and both ports are stored to the module.
        /// </summary>
        private void StorePattern(params int[] Points12v)
        {
            var port = mModule.Model_GetPort(0);
            port.mPatternPoints.Clear();
            for (int i = 0; i < Points12v.Length; i += 2)
            {
                port.mPatternPoints.Add(new PowerModulePort.PowerModulePatternPoint(Points12v[i], Points12v[i + 1]));
            }
            mModule.Model_GetPort(1).mPatternPoints.Clear();
            mModule.Model_GetPort(1).mPatternPoints.Add(new PowerModulePort.PowerModulePatternPoint(0, 5000));
            mModule.StorePatternPoints("12v");
            mModule.StorePatternPoints("5v");
        }

        private bool PatternRunning()
        {
            bool running = false;
            mModule.GetPatternRunState(ref running, true);
            return running;
        }

        [Fact]
        public void StoredPatternRunsAndChangesTheMeasuredOutput()
        {
            List<PowerModulePort.PowerModulePatternPoint> points;
            var seen = new HashSet<int>();
            int level, measured = 0;
            StorePattern(0, 6000, 300, 9000, 600, 7000);
            // Clearing the local points before SyncFromDevice shows that the listed times come
            // back from the module.
            mModule.Model_GetPort(0).mPatternPoints.Clear();
            mModule.SyncFromDevice();
            mModule.GetPatternPoints("12v", out points, false);
            Assert.Equal(new[] { 0, 300, 600 }, points.Select(p => p.Time));
            Assert.False(mModule.ArePatternsEmpty());

            mModule.SetPortVoltageLimit("12v", 14400);
            mModule.RunPowerUpEvent(true);
            mModule.RunPatternOnce();
            // Samples every 20 ms while the pattern runs, up to 100 times. The 9000 midpoint must
            // appear among the readings.
            for (int i = 0; i < 100 && PatternRunning(); i++)
            {
                mModule.GetPortVoltageMeasurement("12v", ref measured);
                seen.Add(measured);
                Thread.Sleep(20);
            }
            mModule.GetPortDcLevel("12v", out level, true);
            mModule.RunPowerUpEvent(false);
            Assert.Contains(9000, seen);
            Assert.Contains("COMPLETE", mStandIn.Status());
            // After one pass the DC level is left at the last point, 7000.
            Assert.Equal(7000, level);
        }

        [Fact]
        public void CycleRunsUntilEndedWhileACountStops()
        {
            int repeats;
            StorePattern(0, 6000, 100, 9000);
            // Two repeats of a 100 ms pattern end within 800 ms, while a cycle keeps running until
            // EndPattern.
            mModule.RunPatternCount(2);
            Thread.Sleep(800);
            Assert.False(PatternRunning());
            mModule.RunPatternCycle();
            Thread.Sleep(800);
            Assert.True(PatternRunning());
            mModule.EndPattern();
            Thread.Sleep(300);
            Assert.False(PatternRunning());

            // The top of the repeat limits means cycle.
            mModule.SetPatternRepeats(1000);
            // The read-back is expected to equal the top of port 1's PatternRepeatLimits, found by
            // asking GetClosestValue for int.MaxValue.
            mModule.GetPatternRepeats(out repeats);
            Assert.Equal(mModule.Model_GetPort(1).PatternRepeatLimits.GetClosestValue(int.MaxValue), repeats);
        }
    }
}
