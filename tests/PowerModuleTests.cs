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

        public PowerModuleStandIn() : base("127.0.6.1", "")
        {
            mLocator = new LocateDevices(new LocateParameters { openParameters = new OpenParameters() });
            mLocator.ConnectionPreferenceOrder = new[] { EnumeratedDeviceTarget.CommsType.Tcp };
            mLocator.SearchForDeviceAtIpAddress(new[] { "127.0.6.1" });
            for (int i = 0; i < 300 && !mLocator.ScanJustCompleted; i++) { Thread.Sleep(100); }
            AttachedDevice device = mLocator.AttachedDevices.First();
            Assert.True(mLocator.ConnectToDevice(device));
            Module = new TorridonPowerModule(device);
            Module.ScriptLineSent += (Text, Type) => Lines.Add(Type + " " + Text);
        }

        /// <summary>
        /// Sends a stand-in option (fixture, fault, external trigger).
        /// </summary>
        public void Option(string Text)
        {
            Assert.Equal("OK", Module.Device.ExecuteTerminalCommand("OPTION " + Text).TerminalResponse[0]);
        }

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
            Assert.Equal(new[] { "12v", "5v" }, mModule.Model_GetPortData().Select(p => p.PortName));
            Assert.True(mModule.Model_OutputModeSwitch_Present());
            Assert.Equal(new[] { "5V", "3V3" }, mModule.Model_GetOutputModeSwitchOptions());
            Assert.Equal(12000, mModule.Model_GetPort(0).NominalVoltage);
            Assert.Contains("COMMAND POWER?", mStandIn.Lines);
            Assert.Contains("RESPONSE OFF", mStandIn.Lines);
            // Limits give the allowed value nearest the request.
            ValueLimits limits = mModule.Model_GetPort(0).VoltageLimits;
            Assert.Equal(14400, limits.GetClosestValue(Int64.MaxValue));
            Assert.Equal(0, limits.GetClosestValue(Int32.MinValue));
            Assert.Equal(5000, limits.GetClosestValue(5000));
        }

        [Fact]
        public void OutputModeNamesThePortAndFixtureOrDisabledOutputGive98And96()
        {
            string mode = null;
            Assert.Equal(CommandResponse_Status.OK, mModule.SetOutputMode("3V3").Status);
            mModule.CheckCableStatus(ref mode);
            mModule.RefreshDetailedOutputMode();
            Assert.Equal(TorridonPowerModule.CableStatus.CONNECTED, mModule.CableState);
            Assert.Equal("3v3", mModule.Model_GetPort(1).PortName);
            Assert.Equal(3300, mModule.Model_GetPort(1).NominalVoltage);
            Assert.Equal("3V3", EnumHandler.GetDescriptionFromEnum(mModule.DetailedOutputMode));

            mStandIn.Option("FIXTURE 5V");
            CommandResponse response = mModule.SetOutputMode("3V3");
            Assert.Equal(CommandResponse_Status.ERROR, response.Status);
            Assert.Equal(98, response.ErrorCode);
            mModule.RefreshDetailedOutputMode();
            Assert.True(mModule.FixtureModeChangeFlag);
            Assert.Equal(OutputModeDetail.Fixture5V, mModule.DetailedOutputMode);
            Assert.Equal("5v", mModule.Model_GetPort(1).PortName);

            // Without the fixture the output is DISABLED until a mode is chosen.
            mStandIn.Option("FIXTURE NONE");
            mModule.GetOutputMode(out mode, true);
            Assert.Equal("DISABLED", mode);
            response = mModule.RunPowerUpEvent(true);
            Assert.Equal(CommandResponse_Status.ERROR, response.Status);
            Assert.Equal(96, response.ErrorCode);
            mModule.SetOutputMode("5V");
            Assert.Equal(CommandResponse_Status.OK, mModule.RunPowerUpEvent(true).Status);
            mModule.RunPowerUpEvent(false);
        }

        [Fact]
        public void LevelsAndLimitsSetTheMeasuredOutputs()
        {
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
            Assert.Equal(0, measured);
        }

        [Fact]
        public void SelfTestReportsTemperaturesAndFaultsUntilReset()
        {
            int temperature;
            List<string> faults, test;
            Assert.Equal(CommandResponse_Status.OK, mModule.GetPortTemperatureMeasurement("Unit", out temperature).Status);
            Assert.InRange(temperature, 1, mModule.UnitWarningTemp - 1);
            mStandIn.Option("FAULT 12v over current");
            mModule.GetFaultState(out faults);
            Assert.Equal(new[] { "12v over current" }, faults);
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
    }
}
