using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.StandardModules;

namespace TestMonkey
{
    /// <summary>
    /// Base of a module's main screen: the module and the controller that opened it, the event
    /// log, reporting of errors and command responses, and the switch between live and demo mode
    /// when the module stops answering (a command to it timed out).
    /// </summary>
    public abstract class AbstractMainScreen : Form
    {
        protected const int PUSH_CHART_LENGTH = 100;

        protected ScriptLogViewer mEventView;
        protected InternalController mControllerClass;
        protected bool mFormClosing;
        protected bool mFormLoading;
        protected bool mConnected;
        protected Dictionary<Timer, bool> mPreviousEnabledStates;

        protected AbstractMainScreen(ITorridonBaseModule Module, InternalController Controller)
        {
            mControllerClass = Controller;
            mFormLoading = true;
            mConnected = true;
            mPreviousEnabledStates = new Dictionary<Timer, bool>();
            this.Module = Module;
            Load += OnLoad;
            // A command that timed out flags the device: the module has stopped answering.
            Timer connectionWatch = new Timer { Interval = 1000, Enabled = true };
            connectionWatch.Tick += delegate
            {
                if (mConnected && this.Module.Device.TimeoutHasBeenFlagged)
                {
                    mConnected = false;
                    StopAllTimers();
                    DeviceDisconnected();
                }
            };
            FormClosing += delegate { mFormClosing = true; };
            FormClosed += delegate
            {
                connectionWatch.Dispose();
                if (mEventView != null) mEventView.Dispose();
            };
        }

        public abstract ITorridonBaseModule Module { get; set; }

        protected abstract void OnLoad(object sender, EventArgs e);

        protected internal abstract void StopAllTimers();

        public abstract void DeviceDisconnected();

        internal abstract void SwitchToDemoMode();

        internal abstract void SwitchToLiveMode(AttachedDevice Device);

        /// <summary>
        /// Restarts the timers that StopAllTimers stopped, as they were.
        /// </summary>
        internal void RestoreTimers()
        {
            foreach (KeyValuePair<Timer, bool> timer in mPreviousEnabledStates)
            {
                timer.Key.Enabled = timer.Value;
            }
            mConnected = true;
        }

        /// <summary>
        /// Shows the event log that records the messages and script lines of this screen.
        /// </summary>
        internal void ShowEventLog()
        {
            if (mEventView != null && !mEventView.IsDisposed)
            {
                mEventView.Show();
                mEventView.BringToFront();
            }
        }

        /// <summary>
        /// Logs the message and shows it; a fatal error is one the screen cannot carry on from as
        /// it should.
        /// </summary>
        protected void ExceptionThrown(string Message, bool Fatal = false, Exception Exc = null)
        {
            string text = Exc == null ? Message : Message + "\n\n" + Exc.Message;
            Trace.TraceError(Exc == null ? Message : Message + ": " + Exc);
            LogEventMessage(text, CommsLogLine_Type.DTS_EXCEPTION);
            MessageBox.Show(this, text, Fatal ? "Error" : "Warning", MessageBoxButtons.OK, Fatal ? MessageBoxIcon.Error : MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Logs a command's response and reports a failure; a module that no longer answers is
        /// handled as a disconnection.
        /// </summary>
        protected void LogCmdResponse(CommandResponse Response)
        {
            if (Response == null || Response.Status == CommandResponse_Status.DEMO_MODE)
            {
                return;
            }
            string text = Response.Command + ": " + Response.Status + (Response.Lines.Count > 0 ? " " + string.Join(" ", Response.Lines) : "");
            if (Response.Status == CommandResponse_Status.OK)
            {
                LogEventMessage(text, CommsLogLine_Type.END_USER);
            }
            else if (Response.Status == CommandResponse_Status.NO_RESPONSE)
            {
                // A module that stopped answering is handled by the connection watch.
                LogEventMessage(text, CommsLogLine_Type.DTS_EXCEPTION);
            }
            else
            {
                ExceptionThrown("The module refused the command " + text);
            }
        }

        protected void LogEventMessage(string Message, CommsLogLine_Type Type)
        {
            Trace.TraceInformation(Message);
            if (mEventView != null && !mEventView.IsDisposed)
            {
                mEventView.LogLine(Message, Type);
            }
        }
    }
}
