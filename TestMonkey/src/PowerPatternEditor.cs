/*
 * Shows and edits the two power ports' pattern points, one grid per port, above a step graph of
 * the same patterns. The grids and the graph read the pattern objects passed in. The owning screen
 * supplies the module, the absolute-pattern flag and the DC level inputs. Store checks every row
 * first and only then rewrites the patterns and hands them to the owner to send. Read asks the
 * owner to sync from the device, then refills the grids. Both finish through RedrawGraphics(true),
 * so the grids always end up showing the patterns' current order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Renmeza.Torridon.LookAndFeel;
using Renmeza.Torridon.StandardModules;
using PatternPoint = Renmeza.Torridon.StandardModules.PowerModulePort.PowerModulePatternPoint;

namespace TestMonkey
{
    /// <summary>
    /// The pattern editor: each port's pattern points (time in ms, level in mV) in a grid, where a
    /// row is added in the grid's last row and removed with Remove. Store puts the edited points,
    /// in time order, into the ports' patterns and sends them and the repeats to the module; Read
    /// reads them back. The graph shows the ports' patterns as the module holds them, with the DC
    /// levels set on the main screen.
    /// </summary>
    public class PowerPatternEditor : Form
    {
        /// <summary>
        /// Owning screen; its module, absolute-pattern flag and DC level inputs are used directly,
        /// not copied.
        /// </summary>
        private readonly PowerMainScreen mParent;
        /// <summary>
        /// Store clears and refills the Points lists of these objects themselves, so any other
        /// holder of the same objects sees the edits.
        /// </summary>
        private readonly PowerModulePattern[] mPatterns;
        /// <summary>
        /// Indexed like mPatterns, so grid p always edits port p.
        /// </summary>
        private readonly DataGridView[] mGrids;
        /// <summary>
        /// Group titles are also used in the warning text and in the graph title.
        /// </summary>
        private readonly GroupBox[] mGroups;
        private readonly NumericUpDown mRepeats;
        private readonly Panel mGraph;

        public PowerPatternEditor(PowerMainScreen Parent, PowerModulePattern Pattern5v, PowerModulePattern Pattern12v)
        {
            mParent = Parent;
            // Index 0 is the 12v port (port 0), index 1 the 5v/3v3 port (port 1), as on the module.
            mPatterns = new[] { Pattern12v, Pattern5v };
            Text = "Pattern Editor";
            Icon = Parent.Icon;
            ClientSize = new Size(720, 600);

            mGraph = new Panel { Name = "panelGraph", Dock = DockStyle.Top, Height = 230, BackColor = Color.White };
            mGraph.Paint += mGraph_Paint;
            mGraph.Resize += delegate { mGraph.Invalidate(); };

            TableLayoutPanel ports = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            ports.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            ports.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            mGrids = new DataGridView[2];
            mGroups = new GroupBox[2];
            for (int p = 0; p < 2; p++)
            {
                // Used only to name the controls; the visible title comes from the module's port
                // name in RedrawGraphics.
                string name = p == 0 ? "12v" : "5v";
                DataGridView grid = new DataGridView { Name = "gridPoints" + name, Dock = DockStyle.Fill, AllowUserToAddRows = true, AllowUserToDeleteRows = true, RowHeadersWidth = 24 };
                grid.Columns.Add("colTime", "Time (ms)");
                grid.Columns.Add("colVoltage", "Voltage (mV)");
                grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                Button remove = new Button { Name = "bRemove" + name, Text = "Remove", Dock = DockStyle.Bottom };
                // grid is declared inside the loop, so each Remove button captures its own grid
                // rather than the last one.
                remove.Click += delegate { RemoveSelectedRows(grid); };
                mGroups[p] = new GroupBox { Name = "group" + name, Dock = DockStyle.Fill };
                mGroups[p].Controls.Add(grid);
                mGroups[p].Controls.Add(remove);
                ports.Controls.Add(mGroups[p], p, 0);
                mGrids[p] = grid;
            }

            CheckBox absolute = new CheckBox { Name = "chkAbsolute", Text = "Absolute pattern", Checked = Parent.mAbsolutePattern, Location = new Point(8, 8), AutoSize = true };
            // Writes straight to the owner's flag, with no Store needed.
            absolute.CheckedChanged += delegate { mParent.mAbsolutePattern = absolute.Checked; };
            ValueLimits limits = Parent.mModule.Model_GetPort(PowerModulePort.OUT_5V).PatternRepeatLimits;
            // The range is the limits' closest values to the extremes of int, so the control can
            // never hold a repeat count the port rejects.
            mRepeats = new NumericUpDown { Name = "numericRepeats", Minimum = limits.GetClosestValue(int.MinValue), Maximum = limits.GetClosestValue(int.MaxValue), Width = 70 };
            // The maximum repeat count means cycle, so the label shows it. The label is created
            // first so that its PreferredWidth can place the numeric box just after it.
            Label repeatsLabel = new Label { Text = "Repeats (" + mRepeats.Maximum + " = cycle):", Location = new Point(160, 10), AutoSize = true };
            mRepeats.Location = new Point(repeatsLabel.Left + repeatsLabel.PreferredWidth + 4, 6);
            Button read = new Button { Name = "bRead", Text = "Read", Location = new Point(540, 5) };
            read.Click += delegate { ReadPatterns(); };
            Button store = new Button { Name = "bStore", Text = "Store", Location = new Point(630, 5) };
            store.Click += delegate { StorePatterns(); };
            Panel bar = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            bar.Controls.AddRange(new Control[] { absolute, repeatsLabel, mRepeats, read, store });

            Controls.Add(ports);
            Controls.Add(mGraph);
            Controls.Add(bar);
            // Fills the grids and the repeats before the form is first shown.
            RedrawGraphics(true);
        }

        /// <summary>
        /// Redraws the graph; ReloadPoints also refills the grids from the ports' patterns and the
        /// repeats from the module.
        /// </summary>
        public void RedrawGraphics(bool ReloadPoints)
        {
            if (ReloadPoints)
            {
                for (int p = 0; p < 2; p++)
                {
                    // Set on every reload, so the titles follow whatever names the module reports.
                    mGroups[p].Text = mParent.mModule.Model_GetPort(p).PortName + " pattern";
                    mGrids[p].Rows.Clear();
                    foreach (PatternPoint point in mPatterns[p].Points)
                    { mGrids[p].Rows.Add(point.Time, point.Voltage); }
                }
                int repeats;
                mParent.mModule.GetPatternRepeats(out repeats);
                // NumericUpDown throws when Value is outside Minimum to Maximum, so a count
                // reported above the maximum is shown as the maximum.
                mRepeats.Value = Math.Max(mRepeats.Minimum, Math.Min(mRepeats.Maximum, repeats));
            }
            mGraph.Invalidate();
        }

        private static void RemoveSelectedRows(DataGridView Grid)
        {
            // The rows of the selected cells; the grid's empty last row cannot be removed.
            foreach (DataGridViewRow row in Grid.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow).Distinct().ToList())
            {
                // Rows are gathered into a list before removal because removing a row changes
                // SelectedCells. Distinct stops a row with two selected cells from being removed
                // twice.
                if (!row.IsNewRow) Grid.Rows.Remove(row);
            }
        }

        private void StorePatterns()
        {
            // All rows of both grids are parsed before anything is changed, so one bad row leaves
            // both patterns and the module untouched.
            List<PatternPoint>[] edited = new List<PatternPoint>[2];
            for (int p = 0; p < 2; p++)
            {
                edited[p] = new List<PatternPoint>();
                foreach (DataGridViewRow row in mGrids[p].Rows)
                {
                    if (row.IsNewRow) continue;
                    int time, voltage;
                    // An empty cell or a value such as 1.5 fails TryParse and stops the whole
                    // store.
                    if (!int.TryParse(Convert.ToString(row.Cells[0].Value), out time) || !int.TryParse(Convert.ToString(row.Cells[1].Value), out voltage))
                    {
                        // Row.Index is zero-based, so the message adds one to match what the user
                        // counts.
                        MessageBox.Show(this, "Row " + (row.Index + 1) + " of the " + mGroups[p].Text + " needs a time (ms) and a voltage (mV) in whole numbers.", "Pattern Editor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    edited[p].Add(new PatternPoint(time, voltage));
                }
            }
            using (new DisplayWaitCursor(this))
            {
                for (int p = 0; p < 2; p++)
                {
                    mPatterns[p].Points.Clear();
                    // OrderBy is stable, so points with equal times keep their grid order.
                    mPatterns[p].Points.AddRange(edited[p].OrderBy(point => point.Time));
                }
                // The repeats are set before UpdateModulePatterns, which sends the patterns and
                // the repeats together.
                mParent.mModule.SetPatternRepeats((int)mRepeats.Value);
                mParent.UpdateModulePatterns();
            }
            // Reloading shows the points in the sorted order they were stored in.
            RedrawGraphics(true);
        }

        private void ReadPatterns()
        {
            using (new DisplayWaitCursor(this))
            {
                // Whatever the sync changes, the grids are refilled from mPatterns afterwards.
                mParent.SyncPatternsFromDevice();
            }
            RedrawGraphics(true);
        }

        private void mGraph_Paint(object sender, PaintEventArgs e)
        {
            // Each port steps to a point's level at its time (0 V before its first point); a pass
            // lasts until the last point of either port. The DC levels are the fainter lines.
            double lastMs = Math.Max(1, mPatterns.SelectMany(pattern => pattern.Points).Select(point => (double)point.Time).DefaultIfEmpty(0).Max());
            List<PointF[]> lines = new List<PointF[]>();
            // The DC lines are added first, in port order, so they take the first two, fainter
            // colours.
            foreach (NumericUpDown level in new[] { mParent.numeric12vDcLevel, mParent.numeric5vDcLevel })
            { lines.Add(new[] { new PointF(0, (float)level.Value), new PointF((float)lastMs, (float)level.Value) }); }
            foreach (PowerModulePattern pattern in mPatterns)
            {
                List<PointF> steps = new List<PointF> { new PointF(0, 0) };
                foreach (PatternPoint point in pattern.Points)
                {
                    // Each point adds a horizontal run at the previous level, then a vertical
                    // jump. Points (100, 3300) and (200, 0) give (0,0), (100,0), (100,3300),
                    // (200,3300), (200,0) and then (lastMs, 0).
                    steps.Add(new PointF(point.Time, steps[steps.Count - 1].Y));
                    steps.Add(new PointF(point.Time, point.Voltage));
                }
                // Holds the last level out to lastMs, so the shorter pattern still reaches the
                // right edge.
                steps.Add(new PointF((float)lastMs, steps[steps.Count - 1].Y));
                lines.Add(steps.ToArray());
            }
            // PLOT_LEFT leaves room for the axis labels, with small margins on the other sides.
            Rectangle plot = new Rectangle(PowerRecordViewer.PLOT_LEFT, 8, mGraph.ClientSize.Width - PowerRecordViewer.PLOT_LEFT - 12, mGraph.ClientSize.Height - 28);
            string title = "mV: " + mGroups[0].Text + " blue, " + mGroups[1].Text + " red (DC levels fainter)";
            // The colours match the lines by position: the DC levels for 12v and 5v, then the
            // patterns for 12v and 5v.
            PowerRecordViewer.DrawPlot(e.Graphics, Font, plot, title, lastMs, lines, new[] { Color.LightBlue, Color.LightSalmon, Color.Blue, Color.Red });
        }
    }
}
