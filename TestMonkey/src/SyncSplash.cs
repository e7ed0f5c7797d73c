using System.Drawing;
using System.Windows.Forms;

namespace TestMonkey
{
    /// <summary>
    /// A small borderless notice shown, centred on a point, while settings are read from the module.
    /// </summary>
    public class SyncSplash : Form
    {
        public SyncSplash(Point Centre)
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(260, 60);
            Location = new Point(Centre.X - Width / 2, Centre.Y - Height / 2);
            Text = "TestMonkey";
            Controls.Add(new Label { Text = "Reading settings from the module...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
