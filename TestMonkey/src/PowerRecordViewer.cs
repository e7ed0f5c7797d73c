using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Renmeza.Torridon.LookAndFeel;
using Renmeza.Torridon.StandardModules;

namespace TestMonkey
{
    /// <summary>
    /// The record viewer: reads the recording from the module's memory and charts each recorded
    /// channel against time, one band per channel. Refresh reads it again, and so does each
    /// "View Record" (which shows the one viewer the screen keeps and brings it to the front).
    /// </summary>
    public class PowerRecordViewer : Form
    {
        private static readonly Color[] ChannelColors = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange };

        private readonly TorridonPowerModule mModule;
        private readonly Panel mGraph;
        private readonly Label mStatus;
        private TorridonPowerModule.RecordedData mData;

        public PowerRecordViewer(PowerMainScreen Parent, TorridonPowerModule Module)
        {
            mModule = Module;
            Text = "Recorded Data";
            Icon = Parent.Icon;
            ClientSize = new Size(760, 520);
            mGraph = new Panel { Name = "panelGraph", Dock = DockStyle.Fill, BackColor = Color.White };
            mGraph.Paint += mGraph_Paint;
            mGraph.Resize += delegate { mGraph.Invalidate(); };
            mStatus = new Label { Name = "labStatus", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            Button refresh = new Button { Name = "bRefresh", Text = "Refresh", Dock = DockStyle.Right };
            refresh.Click += delegate { ReadRecording(); };
            Panel bar = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            bar.Controls.AddRange(new Control[] { mStatus, refresh });
            Controls.Add(mGraph);
            Controls.Add(bar);
        }

        public new void BringToFront()
        {
            ReadRecording();
            base.BringToFront();
        }

        /// <summary>
        /// Reads the recording from the module and shows it, or says why there is nothing to show.
        /// </summary>
        private void ReadRecording()
        {
            using (new DisplayWaitCursor(this))
            {
                CommandResponse response = mModule.GetRecordedData(out mData);
                if (response.Status != CommandResponse_Status.OK)
                {
                    mStatus.Text = "Reading the recording failed: " + response.Status + " " + string.Join(" ", response.Lines);
                    mData = null;
                }
                else if (mData.Samples.Count == 0)
                {
                    mStatus.Text = "No recorded data";
                    mData = null;
                }
                else
                {
                    mStatus.Text = mData.Samples.Count + " samples of " + string.Join(", ", mData.Channels) + ", every " + mData.SamplePeriod + " \u00b5s";
                }
            }
            mGraph.Invalidate();
        }

        private void mGraph_Paint(object sender, PaintEventArgs e)
        {
            if (mData == null) return;
            int bandHeight = mGraph.ClientSize.Height / mData.Channels.Count;
            double lastMs = (mData.Samples.Count - 1) * mData.SamplePeriod / 1000.0;
            for (int c = 0; c < mData.Channels.Count; c++)
            {
                PointF[] line = mData.Samples.Select((s, i) => new PointF((float)(i * mData.SamplePeriod / 1000.0), s[c])).ToArray();
                string unit = mData.Channels[c].EndsWith("CURRENT") ? " (mA)" : " (mV)";
                Rectangle plot = new Rectangle(PLOT_LEFT, c * bandHeight + 6, mGraph.ClientSize.Width - PLOT_LEFT - 10, bandHeight - 26);
                DrawPlot(e.Graphics, Font, plot, mData.Channels[c] + unit, lastMs, new List<PointF[]> { line }, new[] { ChannelColors[c % ChannelColors.Length] });
            }
        }

        // Room left of a plot for its value labels.
        internal const int PLOT_LEFT = 60;

        /// <summary>
        /// Draws the lines (x in ms, y in mV or mA) in a plot box that runs from 0 to LastMs, with
        /// its title inside, the value range (from zero) on the left and the time range below.
        /// </summary>
        internal static void DrawPlot(Graphics G, Font TextFont, Rectangle Plot, string Title, double LastMs, List<PointF[]> Lines, Color[] Colors)
        {
            if (Plot.Width < 2 || Plot.Height < 2) return;
            double min = Math.Min(0, Lines.SelectMany(l => l).Select(p => (double)p.Y).DefaultIfEmpty(0).Min());
            double max = Math.Max(1, Lines.SelectMany(l => l).Select(p => (double)p.Y).DefaultIfEmpty(0).Max());
            max += (max - min) * 0.15;
            if (LastMs <= 0) LastMs = 1;

            G.DrawRectangle(Pens.Black, Plot);
            G.DrawString(Title, TextFont, Brushes.Black, Plot.Left + 3, Plot.Top + 3);
            using (StringFormat right = new StringFormat { Alignment = StringAlignment.Far })
            {
                G.DrawString(max.ToString("0"), TextFont, Brushes.Black, Plot.Left - 3, Plot.Top, right);
                G.DrawString(min.ToString("0"), TextFont, Brushes.Black, Plot.Left - 3, Plot.Bottom - TextFont.Height, right);
                G.DrawString(LastMs.ToString("0.###") + " ms", TextFont, Brushes.Black, Plot.Right, Plot.Bottom + 2, right);
            }
            G.DrawString("0 ms", TextFont, Brushes.Black, Plot.Left, Plot.Bottom + 2);

            for (int i = 0; i < Lines.Count; i++)
            {
                if (Lines[i].Length < 2) continue;
                PointF[] points = Lines[i].Select(p => new PointF(
                    (float)(Plot.Left + p.X / LastMs * Plot.Width),
                    (float)(Plot.Bottom - (p.Y - min) / (max - min) * Plot.Height))).ToArray();
                using (Pen pen = new Pen(Colors[i], 2))
                { G.DrawLines(pen, points); }
            }
        }
    }
}
