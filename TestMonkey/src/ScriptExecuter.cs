using System;
using System.Drawing;
using System.Windows.Forms;
using Renmeza.Torridon.Devices;
using Renmeza.Torridon.StandardModules;
using Renmeza.Torridon.Terminal;

namespace TestMonkey
{
    /// <summary>
    /// The script window: commands typed here go straight to the module's terminal, and the log
    /// shows them with their replies beside the lines the screen sends. A command that is not a
    /// query may change the module's settings, so the screen is asked for a full sync after it.
    /// </summary>
    public class ScriptExecuter : Form
    {
        public delegate void FullSync_Handler();

        public event FullSync_Handler FullSync_Required;

        private readonly AttachedDevice mDevice;
        private readonly AbstractMainScreen mParent;
        private readonly ListBox mLog;
        private readonly TextBox mCommand;

        public ScriptExecuter(AttachedDevice Device, AbstractMainScreen Parent)
        {
            mDevice = Device;
            mParent = Parent;
            Text = "Script Execute";
            ClientSize = new Size(640, 420);
            mLog = new ListBox { Name = "listLog", Dock = DockStyle.Fill, HorizontalScrollbar = true, IntegralHeight = false };
            mCommand = new TextBox { Name = "tbCommand", Dock = DockStyle.Fill };
            Button send = new Button { Name = "bSend", Text = "Send", Dock = DockStyle.Right };
            Button sync = new Button { Name = "bFullSync", Text = "Full Sync", Dock = DockStyle.Right };
            Button events = new Button { Name = "bEventLog", Text = "Event Log", Dock = DockStyle.Right };
            send.Click += delegate { SendCommand(mCommand.Text); };
            sync.Click += delegate { RaiseFullSync(); };
            events.Click += delegate { mParent.ShowEventLog(); };
            Panel bar = new Panel { Dock = DockStyle.Bottom, Height = 26 };
            bar.Controls.AddRange(new Control[] { mCommand, send, sync, events });
            Controls.Add(mLog);
            Controls.Add(bar);
            AcceptButton = send;
        }

        /// <summary>
        /// The terminal timeout (ms) for the commands sent from this window.
        /// </summary>
        public uint Timeout { set { mDevice.LanTimeout = value; } }

        public void AppendLogLine(CommsLogLine Line)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<CommsLogLine>(AppendLogLine), Line);
                return;
            }
            mLog.Items.Add((Line.Type == CommsLogLine_Type.COMMAND ? "> " : "  ") + Line.Text);
            mLog.TopIndex = mLog.Items.Count - 1;
        }

        private void SendCommand(string Command)
        {
            if (Command.Trim().Length == 0) return;
            AppendLogLine(new CommsLogLine(CommsLogLine_Type.COMMAND, Command));
            SynchronousResponseReader reply = mDevice.ExecuteTerminalCommand(Command);
            foreach (string line in reply.TerminalResponse)
            {
                AppendLogLine(new CommsLogLine(CommsLogLine_Type.RESPONSE, line));
            }
            if (!reply.Success)
            {
                AppendLogLine(new CommsLogLine(CommsLogLine_Type.DTS_EXCEPTION, reply.Error));
            }
            mCommand.Clear();
            if (!Command.Trim().Split(' ')[0].EndsWith("?"))
            {
                RaiseFullSync();
            }
        }

        private void RaiseFullSync()
        {
            if (FullSync_Required != null) FullSync_Required();
        }
    }
}
