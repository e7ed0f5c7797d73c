using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TestMonkey;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 6 and 7: recording and triggers, through the power-module screen's controls against
    /// the stand-in. Each test puts back what it changes.
    /// </summary>
    [Collection("TestMonkey")]
    public class TestMonkeyRecordingTriggerTests
    {
        private readonly TestMonkeyProgram mProgram;

        public TestMonkeyRecordingTriggerTests(TestMonkeyProgram Program)
        {
            mProgram = Program;
        }

        /// <summary>
        /// The screen, on its Control tab (buttons on a hidden tab do not click).
        /// </summary>
        private void OpenScreen()
        {
            mProgram.OpenScreen();
            Find<TabControl>("tabControl1").SelectedIndex = 0;
        }

        /// <summary>
        /// Reads mProgram.Screen, so OpenScreen must run first.
        /// </summary>
        private T Find<T>(string Name) where T : Control
        {
            return Ui.Find<T>(mProgram.Screen, Name);
        }

        private void Click(string Button)
        {
            Find<Button>(Button).PerformClick();
        }

        private bool WaitForStates(string Buffer, string Memory)
        {
            // Polls for up to 10 s until both labels match at the same moment, and returns false
            // if they never do.
            return Ui.WaitFor(() => Find<Label>("labBufferStatus").Text == Buffer && Find<Label>("labMemoryState").Text == Memory, 10000);
        }

        /// <summary>
        /// Ticks or clears the 12v voltage, 12v current, 5v voltage and 5v current boxes.
        /// </summary>
        private void SetChannels(params bool[] Checked)
        {
            // The values in Checked pair with these names by position. For example, going from
            // only 12v ticked to SetChannels(false, true, false, false) ticks 12i first and clears
            // 12v last, because the screen will not clear its last ticked box.
            string[] names = { "checkRecord12v", "checkRecord12i", "checkRecord5v", "checkRecord5i" };
            // Ticked first, so that no step clears every box.
            foreach (int i in Enumerable.Range(0, 4).OrderBy(i => !Checked[i])) Find<CheckBox>(names[i]).Checked = Checked[i];
        }

        /// <summary>
        /// Average is an index into the averaging list; index 7 reads back as "128 SAMPLES", which
        /// is 2 to the 7th.
        /// </summary>
        private void SetRecording(int Average, int Depth, int PreRecord)
        {
            Find<ComboBox>("comboAveMode").SelectedIndex = Average;
            Find<NumericUpDown>("numericMemoryDepth").Value = Depth;
            Find<NumericUpDown>("numericPreRecord").Value = PreRecord;
        }

        private string ViewRecord()
        {
            Click("bOpenRecord");
            PowerRecordViewer viewer = Application.OpenForms.OfType<PowerRecordViewer>().Single();
            return Ui.Find<Label>(viewer, "labStatus").Text;
        }

        [Fact]
        public void RecordingTakesTheChosenChannelsAndTheViewerShowsWhatWasRecorded()
        {
            Ui.Run(() =>
            {
                OpenScreen();
                SetRecording(7, 50, 50);
                SetChannels(true, false, false, false);
                Assert.Equal("128 SAMPLES", mProgram.Query("AVERAGE?"));
                Assert.Equal("50 50", mProgram.Query("DEPTH?") + " " + mProgram.Query("OFFSET?"));
                // Each channel is queried in array order, so the expected words follow that order.
                Assert.Equal("ON OFF OFF OFF", string.Join(" ", new[] { "12v VOLTAGE", "12v CURRENT", "5v VOLTAGE", "5v CURRENT" }.Select(c => mProgram.Query("CHANNEL? " + c))));

                // Started by hand, a recording fills the memory the depth gives: 4096 voltage samples.
                SetRecording(0, 50, 0);
                // With no pre-record, a manual start fills memory: 12v voltage alone takes 2
                // units, so 16384 / 2 = 8192 samples, half of which (depth 50) is 4096; averaging
                // index 0 keeps 4 µs.
                Click("bManualTrigger");
                Assert.True(WaitForStates("STOPPED", "FULL"));
                Assert.Equal("4096 samples of 12v VOLTAGE, every 4 \u00b5s", ViewRecord());

                // "View Record" again, with the viewer still open, shows the new recording.
                Find<CheckBox>("checkRecord12i").Checked = true;
                Click("bManualTrigger");
                Assert.True(Ui.WaitFor(() => mProgram.Query("STATUS?") == "R_FULL"));
                // Voltage and current take 2 + 4 = 6 units: 16384 / 6 = 2730, and depth 50 keeps
                // 1365.
                Assert.Equal("1365 samples of 12v VOLTAGE, 12v CURRENT, every 4 \u00b5s", ViewRecord());

                Application.OpenForms.OfType<PowerRecordViewer>().Single().Close();
                // These settings are the ones the other tests start from.
                SetChannels(true, true, true, true);
                SetRecording(0, 100, 0);
            });
        }

        [Fact]
        public void RecordTimeFollowsChannelsDepthAndAveragingAndTheLastChannelCannotBeCleared()
        {
            Ui.Run(() =>
            {
                OpenScreen();
                TextBox time = Find<TextBox>("tbRecordTime");
                SetChannels(true, true, true, true);
                // Memory of 16384 units at full depth: 2 a voltage sample, 4 a current one; 4 us a
                // sample, doubling with each averaging step.
                SetRecording(0, 1, 0);
                // Four channels take 12 units a sample, giving 1365 samples; 1% of that keeps 13,
                // and 13 × 4 µs = 52 µs.
                Assert.Equal("52 uS", time.Text);
                SetRecording(7, 50, 0);
                // Averaging index 7 makes a sample 4 µs × 128 = 512 µs; depth 50 keeps 682
                // samples, about 349 ms.
                Assert.Equal("349 mS", time.Text);

                SetChannels(true, false, false, false);
                // With 12v voltage alone there are 8192 samples, 4096 at depth 50; 4096 × 512 µs
                // is about 2097 ms.
                Assert.Equal("2097 mS", time.Text);
                SetRecording(15, 100, 0);
                // Index 15 makes a sample 4 µs × 32768 = 131072 µs; 8192 samples take about 1073
                // s.
                Assert.Equal("1073 S", time.Text);

                CheckBox last = Find<CheckBox>("checkRecord12v");
                // Clearing the only ticked box is undone: the box ticks again, the channel stays
                // on and a message is shown.
                last.Checked = false;
                Assert.True(last.Checked);
                Assert.Equal("ON", mProgram.Query("CHANNEL? 12v VOLTAGE"));
                Assert.Contains("Invalid Recording Channels: At least one recording channel must be enabled at all times.", Ui.Messages);

                SetChannels(true, true, true, true);
                SetRecording(0, 100, 0);
            });
        }

        [Fact]
        public void ExternallyTriggeredRecordingGoesThroughItsStatesAndCannotBeViewedWhileFilling()
        {
            Ui.Run(() =>
            {
                OpenScreen();
                ComboBox mode = Find<ComboBox>("comboRecordTriggerMode"), type = Find<ComboBox>("comboRecordTriggerType");
                // EXTERNAL enables the edge box, and MANUAL at the end disables it again.
                mode.SelectedItem = "EXTERNAL";
                Assert.True(type.Enabled);
                type.SelectedItem = "FALLING";
                Assert.Equal("EXTERNAL FALLING", mProgram.Query("RECORD:TRIGGER?") + " " + mProgram.Query("RECORD:EDGE?"));

                // 27 samples of 131 ms, half of them before the trigger.
                SetRecording(15, 2, 50);
                // With the mode on EXTERNAL, this button only arms the recording. It pre-fills its
                // 50% share of the 27 samples, then waits as READY for a trigger.
                Click("bManualTrigger");
                Assert.True(WaitForStates("PRE-FILL", "EMPTY"));
                Assert.True(WaitForStates("READY", "EMPTY"));
                mProgram.Query("OPTION TRIGGER");
                Assert.True(WaitForStates("TRIGGERED", "FILLING"));
                int messages = Ui.Messages.Count;
                Click("bOpenRecord");
                Assert.StartsWith("Unable to Display Data", Ui.Messages.Last());
                // Exactly one message is added: the refusal, and nothing more.
                Assert.Equal(messages + 1, Ui.Messages.Count);
                Click("bStopRecord");
                // Stopping by hand still leaves memory reported as FULL.
                Assert.True(WaitForStates("STOPPED", "FULL"));

                // The edge is put back while its box is still enabled, before MANUAL disables it.
                type.SelectedItem = "RISING";
                mode.SelectedItem = "MANUAL";
                Assert.False(type.Enabled);
                SetRecording(0, 100, 0);
            });
        }

        [Fact]
        public void PatternAndPowerUpTriggersAndTheTriggerInLight()
        {
            Ui.Run(() =>
            {
                OpenScreen();
                ComboBox pattern = Find<ComboBox>("comboPatternTriggerMode");
                Button run = Find<Button>("bRunPattern1"), stop = Find<Button>("bStopPattern");

                // EXTERNAL arms a run that waits for the trigger: Stop stays in place of Run.
                pattern.SelectedItem = "EXTERNAL";
                Find<ComboBox>("comboPatternTriggerType").SelectedItem = "FALLING";
                // With a condition that never holds, this waits the full 700 ms so the screen can
                // update the buttons.
                Ui.WaitFor(() => false, 700);
                Assert.True(stop.Visible && !run.Visible);
                // Armed and waiting for the falling edge, the pattern already reports RUNNING.
                Assert.Equal("ON RUNNING FALLING", mProgram.Query("PATTERN:TRIGGER?") + " " + mProgram.Query("PATTERN:STATE?") + " " + mProgram.Query("PATTERN:EDGE?"));
                Find<ComboBox>("comboPatternTriggerType").SelectedItem = "RISING";
                pattern.SelectedItem = "MANUAL";
                Ui.WaitFor(() => false, 500);
                Assert.True(run.Visible && !stop.Visible);
                // Going back to MANUAL disarms the run and swaps the buttons back.
                Assert.Equal("OFF STOPPED", mProgram.Query("PATTERN:TRIGGER?") + " " + mProgram.Query("PATTERN:STATE?"));

                // With power-up on the external trigger, a trigger powers the outputs, the buttons
                // follow and the trigger-in light flashes.
                Find<ComboBox>("comboPowerTriggerMode").SelectedItem = "EXTERNAL";
                Assert.Equal("EXTERNAL", mProgram.Query("POWER:TRIGGER?"));
                Label light = Find<Label>("labelTriggerInStatus");
                Button up = Find<Button>("bPowerUp"), down = Find<Button>("bPowerDown");
                mProgram.Query("OPTION TRIGGER");
                // The light goes LightGreen on the trigger, then back to Gray once the outputs are
                // up and only the power-down button is enabled.
                Assert.True(Ui.WaitFor(() => light.BackColor == Color.LightGreen, 5000));
                Assert.True(Ui.WaitFor(() => light.BackColor == Color.Gray && down.Enabled && !up.Enabled, 5000));
                Assert.Equal("ON", mProgram.Query("POWER?"));

                // Puts the power and the power trigger back as the other tests expect.
                down.PerformClick();
                Find<ComboBox>("comboPowerTriggerMode").SelectedItem = "MANUAL";
                Assert.Equal("OFF MANUAL", mProgram.Query("POWER?") + " " + mProgram.Query("POWER:TRIGGER?"));
            });
        }

        [Fact]
        public void ThresholdsGoInMicroUnitsComeBackInTheirUnitAndDisableAsMinusOne()
        {
            Ui.Run(() =>
            {
                OpenScreen();
                ComboBox action = Find<ComboBox>("comboTriggerOutAction");
                action.SelectedItem = "THRESHOLD";
                Assert.Equal("THRESHOLD", mProgram.Query("TRIGOUT?"));
                CheckBox currentOff = Find<CheckBox>("cb12vCurrThreshDisable"), powerOff = Find<CheckBox>("cb12vPowerThreshDisable");
                NumericUpDown current = Find<NumericUpDown>("numeric12vCurrentThresh"), power = Find<NumericUpDown>("numeric12vPowerThresh");
                ComboBox currentUnit = Find<ComboBox>("comboTrigOut12vCurrent"), powerUnit = Find<ComboBox>("comboTrigOut12vPower");
                // A disabled threshold has its value and unit boxes disabled too.
                Assert.True(currentOff.Checked && !current.Enabled && !currentUnit.Enabled);

                // Enabling sets the top of the range in the largest unit: 4000 A, 4000 * 14.4 W.
                currentOff.Checked = false;
                powerOff.Checked = false;
                // Thresholds are stored in micro-units: 4000 A is 4000000000 µA, and 4000 × 14.4 =
                // 57600 W is 57600000000 µW.
                Assert.Equal("4000000000 57600000000", mProgram.Query("THRESHOLD? 12v CURRENT") + " " + mProgram.Query("THRESHOLD? 12v POWER"));
                Assert.Equal("4000 A", current.Value + " " + currentUnit.Text);

                // Index 0 is a different unit in each list. Current 250 there is stored as 250000,
                // which is mA. Power 500 there is stored as 500, which is µW.
                currentUnit.SelectedIndex = 0;
                current.Value = 250;
                powerUnit.SelectedIndex = 0;
                power.Value = 500;
                Assert.Equal("250000 500", mProgram.Query("THRESHOLD? 12v CURRENT") + " " + mProgram.Query("THRESHOLD? 12v POWER"));
                // Changing the unit keeps the number and rescales it: 500 becomes 500000, which is
                // mW.
                powerUnit.SelectedIndex = 1;
                Assert.Equal("500000", mProgram.Query("THRESHOLD? 12v POWER"));

                // Read back (the action change syncs the screen), each shows in the unit its size takes.
                action.SelectedItem = "PATTERN";
                // Read back, 250000 µA shows as 250 mA and 500000 µW as 500 mW.
                Assert.Equal("250 mA 500 mW", current.Value + " " + currentUnit.Text + " " + power.Value + " " + powerUnit.Text);

                currentOff.Checked = true;
                powerOff.Checked = true;
                // Disabling sends -1 and sets the unit boxes back to A and W.
                Assert.Equal("-1 -1", mProgram.Query("THRESHOLD? 12v CURRENT") + " " + mProgram.Query("THRESHOLD? 12v POWER"));
                Assert.True(!current.Enabled && !power.Enabled && currentUnit.Text == "A" && powerUnit.Text == "W");
                action.SelectedItem = "NONE";
                Assert.Equal("NONE", mProgram.Query("TRIGOUT?"));
            });
        }
    }
}
