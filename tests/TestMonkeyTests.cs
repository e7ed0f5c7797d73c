using System;
using System.Linq;
using System.Windows.Forms;
using Renmeza.Torridon.Terminal;
using TestMonkey;
using Xunit;

namespace Tests
{
    /// <summary>
    /// TestMonkey as Program.Main joins it (controller, selection screen, power-module screen)
    /// against a stand-in module on 127.0.0.1, shared by the tests of the windows, which drive
    /// them through their controls by name.
    /// </summary>
    public class TestMonkeyProgram : IDisposable
    {
        public const string Address = "127.0.0.1", Serial = "2000-01-901";
        /// <summary>
        /// Field initialisers run before the constructor body, so the StandIn is listening by the
        /// time the constructor opens its connection.
        /// </summary>
        private StandIn mStandIn = new StandIn(Address, "--serial " + Serial);
        /// <summary>
        /// A connection apart from the program's own, so a Query neither goes through the screen
        /// nor waits on it.
        /// </summary>
        private readonly TCPComms mDirect = new TCPComms(Address, -1, 3000);
        public InternalController Controller;
        public PowerMainScreen Screen;

        public TestMonkeyProgram()
        {
            mDirect.OpenPort();
            // Created on the UI thread so its windows belong to the thread that Ui.Run uses.
            Ui.Run(() => Controller = new InternalController());
        }

        /// <summary>
        /// What the stand-in answers, asked over a connection of the test's own.
        /// </summary>
        public string Query(string Command)
        {
            // Reopens after SetStandInRunning(false) has closed the connection.
            if (!mDirect.IsPortOpen) mDirect.OpenPort();
            // Response lines are joined with spaces; "POWER?" gives "ON" or "OFF".
            return string.Join(" ", mDirect.RunCommand(Command).TerminalResponse);
        }

        /// <summary>
        /// Searches for the stand-in from the selection screen and connects to it.
        /// </summary>
        public void OpenScreen()
        {
            // A live screen is reused, so the tests do not reconnect each time.
            if (Screen != null && !Screen.IsDisposed) return;
            Form selection = Controller.SelectionScreen;
            selection.Show();
            Ui.Find<TextBox>(selection, "tbIpAddress").Text = Address;
            Ui.Find<Button>(selection, "bSearchIp").PerformClick();
            TreeView modules = Ui.Find<TreeView>(selection, "treeModules");
            // The search fills the tree later, so messages are pumped until the first node
            // appears, for at most 30 s.
            Assert.True(Ui.WaitFor(() => modules.Nodes.Count > 0));
            modules.SelectedNode = modules.Nodes[0];
            Ui.Find<Button>(selection, "bConnect").PerformClick();
            // Exactly one power screen may be open.
            Screen = Application.OpenForms.OfType<PowerMainScreen>().Single();
            // Returns only once the first 12 V reading is shown.
            Assert.True(Ui.WaitFor(() => Ui.Find<TextBox>(Screen, "tb12vValue").Text != ""));
        }

        /// <summary>
        /// Stops the stand-in, so that the module stops answering, or starts it again (afresh).
        /// </summary>
        public void SetStandInRunning(bool Running)
        {
            if (Running)
            {
                mStandIn = new StandIn(Address, "--serial " + Serial);
            }
            else
            {
                // Closed first so the next Query opens a fresh connection to the restarted
                // StandIn.
                mDirect.Close();
                mStandIn.Dispose();
            }
        }

        public void Dispose()
        {
            Ui.Run(() =>
            {
                if (Screen != null) Screen.Close();
                // The closing handler is called directly, with null sender and arguments, before
                // Close.
                Controller.InternalController_FormClosing(null, null);
                Controller.Close();
            });
            mDirect.Close();
            mStandIn.Dispose();
        }
    }

    [CollectionDefinition("TestMonkey")]
    public class TestMonkeyCollection : ICollectionFixture<TestMonkeyProgram> { }

    /// <summary>
    /// Jobs 1-5: access control, finding and connecting, outputs, measurements.
    /// </summary>
    [Collection("TestMonkey")]
    public class TestMonkeyTests
    {
        private readonly TestMonkeyProgram mProgram;

        public TestMonkeyTests(TestMonkeyProgram Program)
        {
            mProgram = Program;
        }

        [Fact]
        public void SecondControllerIsRefused()
        {
            Ui.Run(() =>
            {
                // The fixture's controller was the first to start, so it holds access; a second
                // one is told to exit.
                Assert.False(mProgram.Controller.AccessControlRequiresExit);
                Assert.True(new InternalController().AccessControlRequiresExit);
            });
        }

        [Fact]
        public void SelectionScreenFindsTheModuleAtAnIpAddress()
        {
            Ui.Run(() =>
            {
                mProgram.OpenScreen();
                TreeView modules = Ui.Find<TreeView>(mProgram.Controller.SelectionScreen, "treeModules");
                // StartsWith, since the node text may go on after the module name.
                Assert.StartsWith(TestMonkeyProgram.Serial + " - Power Module (QTL2000-01)", modules.Nodes[0].Text);
            });
        }

        [Fact]
        public void ConnectingOpensThePowerScreenTitledWithSerialAndName()
        {
            Ui.Run(() =>
            {
                mProgram.OpenScreen();
                Assert.Equal("TestMonkey 2 - " + TestMonkeyProgram.Serial + " - Power Module", mProgram.Screen.Text);
                Assert.False(mProgram.Controller.SelectionScreen.Visible);
            });
        }

        [Fact]
        public void OutputsPowerLevelsLimitAndModeReachTheModule()
        {
            Ui.Run(() =>
            {
                mProgram.OpenScreen();
                PowerMainScreen screen = mProgram.Screen;
                Ui.Find<Button>(screen, "bPowerUp").PerformClick();
                Assert.Equal("ON", mProgram.Query("POWER?"));
                NumericUpDown level = Ui.Find<NumericUpDown>(screen, "numeric12vDcLevel");
                level.Value = 9000;
                Assert.Equal("9000", mProgram.Query("LEVEL? 12v"));

                // A level over the user limit is refused and the box goes back.
                Ui.Find<NumericUpDown>(screen, "numeric12vOutputVoltageLimit").Value = 10000;
                Assert.Equal("10000", mProgram.Query("LIMIT? 12v"));
                // With the limit at 10000, 11000 is refused: the module keeps 9000, the box
                // returns to 9000 and the refusal message is recorded.
                level.Value = 11000;
                Assert.Equal("9000", mProgram.Query("LEVEL? 12v"));
                Assert.Equal(9000, level.Value);
                Assert.Contains("User voltage limit reached: The user output limit on this port is 10000mV", Ui.Messages);

                Ui.Find<Button>(screen, "bPowerDown").PerformClick();
                Assert.Equal("OFF", mProgram.Query("POWER?"));

                // A fixture that fixes the mode: the change fails with 98 and the combo reverts.
                ComboBox mode = Ui.Find<ComboBox>(screen, "comboOutputMode");
                // Set through the fixture's own connection, so the screen learns of it only when
                // the mode change fails.
                mProgram.Query("OPTION FIXTURE 5V");
                mode.SelectedItem = "3V3";
                Assert.Equal("5V", mode.Text);
                Assert.Equal("5V", mProgram.Query("MODE?"));
                Assert.Contains(Ui.Messages, message => message.StartsWith("Unable to change mode"));

                // With the output DISABLED power-up fails with 96, and the override dialog picks 3V3.
                mProgram.Query("OPTION FIXTURE NONE");
                // Ui.OverrideChoice presses "b3V3" in the override dialog, so the module ends in
                // 3V3 and the channel label follows.
                Ui.Find<Button>(screen, "bPowerUp").PerformClick();
                Assert.Equal("3V3", mProgram.Query("MODE?"));
                Assert.Equal("3v3 Channel", Ui.Find<Label>(screen, "lab5v").Text);
                // Restores mode, limit and power for the tests that follow.
                mode.SelectedItem = "5V";
                Ui.Find<NumericUpDown>(screen, "numeric12vOutputVoltageLimit").Value = 14400;
                mProgram.Query("POWER OFF");
            });
        }

        [Fact]
        public void MeasurementsReachTheTextBoxes()
        {
            Ui.Run(() =>
            {
                mProgram.OpenScreen();
                mProgram.Query("LEVEL 12v 6000");
                mProgram.Query("POWER ON");
                TextBox volts = Ui.Find<TextBox>(mProgram.Screen, "tb12vValue"), amps = Ui.Find<TextBox>(mProgram.Screen, "tb12iValue");
                // Readings arrive after the command, so the check waits, for at most 30 s, for
                // both boxes to match.
                Assert.True(Ui.WaitFor(() => volts.Text == "6000 mV" && amps.Text == "240 mA"), volts.Text + " " + amps.Text);
                mProgram.Query("POWER OFF");
            });
        }
    }
}
