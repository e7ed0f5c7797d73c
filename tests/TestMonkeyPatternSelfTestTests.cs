using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Renmeza.Torridon.StandardModules;
using TestMonkey;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 8 and 9 on the power-module screen against the stand-in: patterns (the editor, run
    /// once / count / cycle, stop and end, the absolute-pattern prompt) and self test (temperature
    /// warning and trip, faults, their pop-ups, fault reset). Each test puts back the power, the
    /// DC levels, the patterns and the stand-in's temperatures and faults it changes.
    /// </summary>
    [Collection("TestMonkey")]
    public class TestMonkeyPatternSelfTestTests
    {
        private readonly TestMonkeyProgram mProgram;

        public TestMonkeyPatternSelfTestTests(TestMonkeyProgram Program)
        {
            mProgram = Program;
        }

        #region Patterns

        [Fact]
        public void PatternStoredInTheEditorRunsItsCountOnTheOutputs()
        {
            RunOnScreen(screen =>
            {
                SetPower(false);
                StorePattern("0:3000 500:6000 1000:4000", "0:1000 500:2000", 2);
                Assert.Equal("0:3000 500:6000 1000:4000", mProgram.Query("PATTERN? 12v"));
                Assert.Equal("0:1000 500:2000", mProgram.Query("PATTERN? 5v"));
                Assert.Equal("2", mProgram.Query("REPEATS?"));

                // With the outputs off, Run offers to power them up and runs nothing.
                int seen = Ui.Messages.Count;
                Button run = Ui.Find<Button>(screen, "bRunPattern1");
                run.PerformClick();
                Assert.Contains("Outputs must be enabled to run a pattern\n\nOK to enable the outputs?", Ui.Messages.Skip(seen));
                Assert.Equal("ON", mProgram.Query("POWER?"));
                Assert.Equal("STOPPED", mProgram.Query("PATTERN:STATE?"));

                // Two passes: 3000, 6000, 3000 again, then the run ends at the last point, 4000.
                run.PerformClick();
                TextBox volts = Ui.Find<TextBox>(screen, "tb12vValue");
                Assert.True(Ui.WaitFor(() => volts.Text == "6000 mV", 3000), volts.Text);
                Assert.True(Ui.WaitFor(() => volts.Text == "3000 mV", 3000), volts.Text);
                Assert.True(Ui.WaitFor(() => mProgram.Query("PATTERN:STATE?") == "STOPPED", 3000));
                Assert.Equal("4000", mProgram.Query("LEVEL? 12v"));
                Assert.True(Ui.WaitFor(() => screen.numeric12vDcLevel.Value == 4000 && volts.Text == "4000 mV", 3000), volts.Text);
            });
        }

        [Fact]
        public void CycleRunsUntilStoppedAndEndFinishesThePass()
        {
            RunOnScreen(screen =>
            {
                SetPower(true);
                // The top of the repeats box means cycle.
                StorePattern("0:3000 500:6000 1000:4000", "0:1000", 0);
                Button run = Ui.Find<Button>(screen, "bRunPattern1"), stop = Ui.Find<Button>(screen, "bStopPattern");
                CheckBox endMode = Ui.Find<CheckBox>(screen, "checkPatEndMode");
                try
                {
                    // Stop ends the cycle at once, wherever it is (never at the last point).
                    run.PerformClick();
                    Assert.True(stop.Visible);
                    Ui.WaitFor(() => false, 1300);
                    Assert.Equal("RUNNING", mProgram.Query("PATTERN:STATE?"));
                    stop.PerformClick();
                    Assert.Equal("STOPPED", mProgram.Query("PATTERN:STATE?"));
                    Assert.NotEqual("4000", mProgram.Query("LEVEL? 12v"));
                    Assert.True(run.Visible);

                    // With "Stop at end of pattern" the run goes on to the end of its pass.
                    endMode.Checked = true;
                    run.PerformClick();
                    Ui.WaitFor(() => false, 200);
                    stop.PerformClick();
                    Assert.Equal("RUNNING", mProgram.Query("PATTERN:STATE?"));
                    Assert.True(Ui.WaitFor(() => mProgram.Query("PATTERN:STATE?") == "STOPPED", 1500));
                    Assert.Equal("4000", mProgram.Query("LEVEL? 12v"));
                    Assert.True(Ui.WaitFor(() => screen.numeric12vDcLevel.Value == 4000, 3000));
                }
                finally
                {
                    endMode.Checked = false;
                }
            });
        }

        [Fact]
        public void AbsolutePatternOffersItsFirstLevelsAndALimitWarningCanCancelTheRun()
        {
            RunOnScreen(screen =>
            {
                SetPower(true);
                screen.numeric12vDcLevel.Value = 5000;
                // 14500 mV is over any 12v limit the model allows.
                PowerPatternEditor editor = StorePattern("0:3000 500:14500", "0:1000", 1);
                CheckBox absolute = Ui.Find<CheckBox>(editor, "chkAbsolute");
                int seen = Ui.Messages.Count;
                try
                {
                    absolute.Checked = true;
                    Ui.Answer = Text => Text.StartsWith("This is an absolute pattern") ? DialogResult.Yes : DialogResult.No;
                    Ui.Find<Button>(screen, "bRunPattern1").PerformClick();
                    Assert.Contains("This is an absolute pattern, do you wish to set the initial output voltages to those in the pattern?", Ui.Messages.Skip(seen));
                    Assert.Equal("3000", mProgram.Query("LEVEL? 12v"));
                    Assert.Equal("1000", mProgram.Query("LEVEL? 5v"));
                    Assert.Contains(Ui.Messages.Skip(seen), Text => Text.StartsWith("Warning, some of the points in the pattern exceed the defined maximum output voltage values"));
                    Assert.Equal("STOPPED", mProgram.Query("PATTERN:STATE?"));
                }
                finally
                {
                    Ui.Answer = Text => DialogResult.OK;
                    absolute.Checked = false;
                }
            });
        }

        #endregion

        #region Self test

        [Fact]
        public void FaultAndTemperatureWarningShowTheirPopUpsAndResetClearsTheFault()
        {
            RunOnScreen(screen =>
            {
                SetPower(false);
                Label faults = Ui.Find<Label>(screen, "labFaults"), temperature = Ui.Find<Label>(screen, "labTempStatus");
                int seen = Ui.Messages.Count;
                mProgram.Query("OPTION FAULT Overcurrent on 12v");
                mProgram.Query("OPTION TEMPERATURE 12v " + ((TorridonPowerModule)screen.Module).FetWarningTemp);
                Assert.True(Ui.WaitFor(() => faults.Text == "FAILURE\nDETECTED" && temperature.Text == "Temperature\nHIGH", 5000), faults.Text + " " + temperature.Text);
                Assert.False(Ui.Find<Button>(screen, "bPowerUp").Enabled);
                Click(faults);
                Click(temperature);
                Assert.Equal(new[] { "* Overcurrent on 12v", "* 12V FET Temperature is elevated" }, Ui.Messages.Skip(seen));

                mProgram.Query("OPTION TEMPERATURE 12v 35");
                Ui.Find<Button>(screen, "bFaultReset").PerformClick();
                Assert.Equal("OK", mProgram.Query("FAULT?"));
                Assert.True(Ui.WaitFor(() => faults.Text == "Test Status\nOK" && temperature.Text == "Temperature\nOK", 5000), faults.Text + " " + temperature.Text);
                Assert.True(Ui.Find<Button>(screen, "bPowerUp").Enabled);
            });
        }

        [Fact]
        public void TemperatureWarnsFromTheWarningLevelAndTripsAtTheCutOff()
        {
            RunOnScreen(screen =>
            {
                SetPower(false);
                TorridonPowerModule module = (TorridonPowerModule)screen.Module;
                Label temperature = Ui.Find<Label>(screen, "labTempStatus");
                Button powerUp = Ui.Find<Button>(screen, "bPowerUp");
                Action<string, int, string> expect = (Port, Degrees, Text) =>
                {
                    mProgram.Query("OPTION TEMPERATURE " + Port + " " + Degrees);
                    Assert.True(Ui.WaitFor(() => temperature.Text == Text, 5000), Port + " " + Degrees + ": " + temperature.Text);
                };
                // A warning (from the warning level, below the cut-off) leaves power-up to the
                // user; a trip (from the cut-off) blocks it.
                expect("12v", module.FetWarningTemp, "Temperature\nHIGH");
                expect("12v", module.FetWarningTemp - 1, "Temperature\nOK");
                expect("12v", module.FetCutoffTemp - 1, "Temperature\nHIGH");
                Assert.True(powerUp.Enabled);
                expect("12v", module.FetCutoffTemp, "Temperature\nFAIL");
                Assert.False(powerUp.Enabled);
                expect("12v", 35, "Temperature\nOK");
                expect("Unit", module.UnitWarningTemp, "Temperature\nHIGH");
                expect("Unit", module.UnitCutoffTemp, "Temperature\nFAIL");
                int seen = Ui.Messages.Count;
                Click(temperature);
                Assert.Equal(new[] { "* Unit Temperature near cut-off level" }, Ui.Messages.Skip(seen));
            });
        }

        #endregion

        /// <summary>
        /// Runs Test on the UI thread with the screen open, then puts back the stand-in's
        /// temperatures and faults, the patterns (none, one repeat), the DC levels and the power.
        /// </summary>
        private void RunOnScreen(Action<PowerMainScreen> Test)
        {
            Ui.Run(() =>
            {
                mProgram.OpenScreen();
                PowerMainScreen screen = mProgram.Screen;
                decimal level12 = screen.numeric12vDcLevel.Value, level5 = screen.numeric5vDcLevel.Value;
                bool powered = mProgram.Query("POWER?") == "ON";
                string[] temperatures = { mProgram.Query("TEMPERATURE? 12v"), mProgram.Query("TEMPERATURE? 5v"), mProgram.Query("TEMPERATURE? Unit") };
                try
                {
                    Test(screen);
                }
                finally
                {
                    mProgram.Query("OPTION TEMPERATURE 12v " + temperatures[0]);
                    mProgram.Query("OPTION TEMPERATURE 5v " + temperatures[1]);
                    mProgram.Query("OPTION TEMPERATURE Unit " + temperatures[2]);
                    mProgram.Query("OPTION FAULT NONE");
                    mProgram.Query("PATTERN:STOP");
                    // A trip or fault leaves both power buttons off until the faults are reset.
                    if (!Ui.Find<Button>(screen, "bPowerUp").Enabled && !Ui.Find<Button>(screen, "bPowerDown").Enabled)
                    {
                        Ui.Find<Button>(screen, "bFaultReset").PerformClick();
                    }
                    StorePattern("", "", 1).Close();
                    screen.numeric12vDcLevel.Value = level12;
                    screen.numeric5vDcLevel.Value = level5;
                    SetPower(powered);
                }
            });
        }

        /// <summary>
        /// Opens the pattern editor from the screen, puts each port's points ("ms:mV ...") and the
        /// repeats (0: the top, which means cycle) in it and stores them.
        /// </summary>
        private PowerPatternEditor StorePattern(string Points12v, string Points5v, int Repeats)
        {
            Ui.Find<Button>(mProgram.Screen, "bEditPatterns").PerformClick();
            PowerPatternEditor editor = Application.OpenForms.OfType<PowerPatternEditor>().Single();
            string[] points = { Points12v, Points5v }, grids = { "gridPoints12v", "gridPoints5v" };
            for (int p = 0; p < 2; p++)
            {
                DataGridView grid = Ui.Find<DataGridView>(editor, grids[p]);
                grid.Rows.Clear();
                foreach (string point in points[p].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    grid.Rows.Add(point.Split(':'));
                }
            }
            NumericUpDown repeats = Ui.Find<NumericUpDown>(editor, "numericRepeats");
            repeats.Value = Repeats == 0 ? repeats.Maximum : Repeats;
            Ui.Find<Button>(editor, "bStore").PerformClick();
            return editor;
        }

        /// <summary>
        /// Powers the outputs up or down with the screen's button, or straight on the stand-in
        /// when the screen already shows that state.
        /// </summary>
        private void SetPower(bool On)
        {
            Button button = Ui.Find<Button>(mProgram.Screen, On ? "bPowerUp" : "bPowerDown");
            if (button.Enabled) button.PerformClick();
            else mProgram.Query(On ? "POWER ON" : "POWER OFF");
        }

        private static void Click(Control Target)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Target, new object[] { EventArgs.Empty });
        }
    }
}
