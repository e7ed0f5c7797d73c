/*
 * Starts the Windows Forms app: it turns on trace flushing and builds an InternalController, then
 * stops at once with a thrown exception if the controller's access check demands an exit.
 * Otherwise it runs the controller's selection screen as the main form. Both UI-thread exceptions
 * and exceptions escaping the run loop go to the controller's ExceptionThrown. After the loop
 * ends, normally or by exception, the finally block shuts the controller down.
 */
using System;
using System.Windows.Forms;
using Renmeza.Torridon.BaseForm;
using System.Diagnostics;
using System.Threading;

namespace TestMonkey
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must be called before any window is created, or Windows Forms throws
            // InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);

            //Collect crash output
            Trace.AutoFlush = true;
            Trace.TraceInformation("Entering Main");

            //Start access controller
            InternalController Controller = new InternalController();

            // When access control requires it, force the app to exit
            if (Controller.AccessControlRequiresExit == true)
            {
                Trace.TraceInformation("Access controller forced application to exit");
                MessageBox.Show("Access controller forced application to exit, contact help@vendor.example for help", "Access Control Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // This throw comes before the try block, so the finally shutdown does not run on
                // this path.
                throw new Exception("Access controller forced application to exit");
            }

            Trace.TraceInformation("Creating selection screen");
            var Screen = Controller.SelectionScreen;
            Screen.ScreenIcon = Properties.Resources.TestMonkey;

            //Run the app
            Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs t)
            {
                Trace.TraceInformation("THREAD EXCEPTION: " + t.Exception.Message);
                // With this handler attached before Run, UI-thread exceptions come here instead of
                // the default error dialog, and the message loop keeps running.
                Controller.ExceptionThrown(null, t.Exception);
            };

            try{
                Trace.TraceInformation("App.run beginning");
                Application.Run(Screen);
            }
            catch (Exception e)
            {

                // Exceptions reaching here have already ended the message loop.
                Trace.TraceInformation("APP EXCEPTION: " + e.Message);
                if (Controller != null)
                    Controller.ExceptionThrown(null, e);
                else
                    MessageBox.Show("Exception at app.run.\n" + e.Message, "Untrapped error" + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            finally
            {
                //Shut down the level below when done
                Trace.TraceInformation("App shutting down");
                if (Controller != null)
                {
                    Trace.TraceInformation("Shutting down internal controller");
                    // The closing handler gets null sender and args, so it must accept them; it
                    // runs before Close.
                    Controller.InternalController_FormClosing(null, null);
                    Controller.Close();
                }

            }

        } //main
    } //program class
} //namespace
