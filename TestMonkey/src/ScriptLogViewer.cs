using System;
using System.Drawing;
using System.Windows.Forms;
using Renmeza.Torridon.StandardModules;

namespace TestMonkey
{
    /// <summary>
    /// A log window: each line with its time and type. In event mode it is the screen's event log,
    /// which hides rather than closes so that it keeps logging.
    /// </summary>
    public class ScriptLogViewer : Form
    {
        private readonly ListBox mLines;
        private bool mEventMode;

        public ScriptLogViewer(InternalController Controller)
        {
            Text = "Script Log";
            ClientSize = new Size(600, 400);
            mLines = new ListBox { Name = "listLog", Dock = DockStyle.Fill, HorizontalScrollbar = true, IntegralHeight = false };
            Controls.Add(mLines);
            FormClosing += ScriptLogViewer_FormClosing;
        }

        public bool EventMode
        {
            set { Text = value ? "Event Log" : "Script Log"; mEventMode = value; }
        }

        public void LogLine(string Text, CommsLogLine_Type Type)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, CommsLogLine_Type>(LogLine), Text, Type);
                return;
            }
            mLines.Items.Add(DateTime.Now.ToString("HH:mm:ss") + "  " + Type + "  " + Text);
            mLines.TopIndex = mLines.Items.Count - 1;
        }

        private void ScriptLogViewer_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (mEventMode && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
