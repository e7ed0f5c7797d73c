/*
 * Tests that drive the power-module screen's script window, its Version and Send Full State menu
 * items, help, the debug log, a lost connection, Change Device and Exit. Every step runs inside
 * Ui.Run on the single UI thread, through the TestMonkeyProgram fixture shared with the other
 * tests of the "TestMonkey" collection. Each test first calls OpenScreen, which reuses a live
 * screen or connects again. Message boxes are answered by Ui.Answer and their texts gathered in
 * Ui.Messages, which the assertions search. Tests put the module and Ui.Answer back as they found
 * them, because later tests see the same module and screen.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TestMonkey;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Job 10: the script window, the event and debug logs, help, version, send full state,
    /// change device, exit, and a module that stops answering.
    /// </summary>
    [Collection("TestMonkey")]
    public class TestMonkeyRestTests
    {
        /// <summary>
        /// The one fixture instance for the collection, passed in by xUnit.
        /// </summary>
        private readonly TestMonkeyProgram mProgram;

        public TestMonkeyRestTests(TestMonkeyProgram Program)
        {
            mProgram = Program;
        }

        /// <summary>
        /// Searches only the items one level under each top-level menu; the name must occur exactly
        /// once there, or Single throws.
        /// </summary>
        private static void Menu(Form Screen, string Name)
        {
            Ui.Find<MenuStrip>(Screen, "menuMain").Items.Cast<ToolStripMenuItem>()
                .SelectMany(menu => menu.DropDownItems.Cast<ToolStripItem>()).Single(item => item.Name == Name).PerformClick();
        }

        [Fact]
        public void ScriptWindowSendsCommandsAndSyncsAfterASettingOnly()
        {
            Ui.Run(() =>
            {
                mProgram.OpenScreen();
                Menu(mProgram.Screen, "cmdScriptExecute");
                // Single expects exactly one script window, which is why this test closes it
                // before it ends.
                ScriptExecuter script = Application.OpenForms.OfType<ScriptExecuter>().Single();
                ListBox log = Ui.Find<ListBox>(script, "listLog");
                Ui.Find<TextBox>(script, "tbCommand").Text = "*SERIAL?";
                Ui.Find<Button>(script, "bSend").PerformClick();
                // Answers are written to the log indented by two spaces.
                Assert.Contains("  " + TestMonkeyProgram.Serial, log.Items.Cast<string>());

                // A setting sent from the script window brings the screen in line with the module.
                Ui.Find<TextBox>(script, "tbCommand").Text = "LEVEL 12v 8000";
                Ui.Find<Button>(script, "bSend").PerformClick();
                Assert.Equal(8000, Ui.Find<NumericUpDown>(mProgram.Screen, "numeric12vDcLevel").Value);

                // A query with an argument is answered without a full sync.
                int syncs = 0;
                // Subscribed only after the setting above, so only the query that follows can be
                // counted.
                script.FullSync_Required += () => syncs++;
                Ui.Find<TextBox>(script, "tbCommand").Text = "LEVEL? 12v";
                Ui.Find<Button>(script, "bSend").PerformClick();
                // The answer to the query is the latest log line, holding the 8000 set above.
                Assert.Equal("  8000", log.Items.Cast<string>().Last());
                Assert.Equal(0, syncs);

                Ui.Find<Button>(script, "bEventLog").PerformClick();
                // The event log is found by its window title.
                Form events = Application.OpenForms.Cast<Form>().Single(form => form.Text == "Event Log");
                Assert.True(events.Visible);
                script.Close();
                // Puts the 12 V level back to 12000 through the fixture's own connection, for the
                // tests that follow on the same module.
                mProgram.Query("LEVEL 12v 12000");
            });
        }

        [Fact]
        public void MenuCommandsAnswerAndLogsAndHelpAreThere()
        {
            Ui.Run(() =>
            {
                mProgram.OpenScreen();
                Menu(mProgram.Screen, "cmdShowVersion");
                // Ui.Messages is never cleared, so this matches a message from any earlier test as
                // well.
                Assert.Contains(Ui.Messages, message => message.StartsWith("Version: "));
                Menu(mProgram.Screen, "cmdSendFullState");
                Assert.Contains("Sorry, this function is not yet available for Power modules", Ui.Messages);

                // Reads the screen's private help provider by reflection to learn the help file's
                // name.
                HelpProvider help = (HelpProvider)typeof(PowerMainScreen).GetField("helpProvider1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mProgram.Screen);
                // The help file is looked for beside the program.
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(PowerMainScreen).Assembly.CodeBase).LocalPath), Path.GetFileName(help.HelpNamespace))));
                // Flushes the trace listeners so the log file holds what was written so far before
                // it is read.
                Trace.Flush();
                Assert.NotEmpty(File.ReadAllText(Path.Combine(Application.CommonAppDataPath, "DebugLog.txt")));
            });
        }

        [Fact]
        public void ModuleThatStopsAnsweringGoesBackToLiveOrOnInDemoMode()
        {
            Ui.Run(() =>
            {
                mProgram.OpenScreen();
                PowerMainScreen screen = mProgram.Screen;
                TextBox volts = Ui.Find<TextBox>(screen, "tb12vValue");
                // The finally block puts back the default answer and a running StandIn even when
                // an assertion fails, so later tests do not meet a silent module.
                try
                {
                    // Retry once the module answers again: the screen goes back to live.
                    mProgram.SetStandInRunning(false);
                    // On the connection-lost box the module is restarted and powered on before
                    // Retry is returned, so the retry finds it answering; any other box gets OK.
                    Ui.Answer = text =>
                    {
                        if (!text.StartsWith("The connection to")) return DialogResult.OK;
                        mProgram.SetStandInRunning(true);
                        mProgram.Query("POWER ON");
                        return DialogResult.Retry;
                    };
                    // WaitFor keeps messages pumping, which lets Ui's timer answer the boxes; on
                    // failure the box's text is shown.
                    Assert.True(Ui.WaitFor(() => volts.Text == "12000 mV"), volts.Text);
                    Assert.DoesNotContain("Demo Mode", screen.Text);

                    // Cancel: the screen carries on in demo mode, sending nothing.
                    mProgram.SetStandInRunning(false);
                    Ui.Answer = text => text.StartsWith("The connection to") ? DialogResult.Cancel : DialogResult.OK;
                    Assert.True(Ui.WaitFor(() => screen.Text.EndsWith(" (Demo Mode)")));
                    // DemoMode is read through the module's concrete type.
                    Assert.True(((Renmeza.Torridon.StandardModules.TorridonPowerModule)mProgram.Screen.Module).DemoMode);
                }
                finally
                {
                    Ui.Answer = text => DialogResult.OK;
                    mProgram.SetStandInRunning(true);
                }

                // Change device goes back to the selection screen; connecting again is live.
                Menu(screen, "cmdChangeDevice");
                // Change Device disposes the power screen.
                Assert.True(screen.IsDisposed);
                Assert.True(mProgram.Controller.SelectionScreen.Visible);
                // Screen is disposed, so OpenScreen searches and connects again.
                mProgram.OpenScreen();
                Assert.False(((Renmeza.Torridon.StandardModules.TorridonPowerModule)mProgram.Screen.Module).DemoMode);

                // Exit closes the screen and the selection screen, which ends the program.
                Form selection = mProgram.Controller.SelectionScreen;
                Menu(mProgram.Screen, "cmdExit");
                Assert.True(mProgram.Screen.IsDisposed && selection.IsDisposed);
            });
        }
    }
}
