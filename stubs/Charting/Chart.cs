// Stand-in for the framework's charting library (System.Windows.Forms.DataVisualization.Charting),
// which mono implements only as a shell. It holds only the members TestMonkey calls. It draws
// each chart area as a horizontal band of the control, stacked top to bottom in the order the
// areas were added, with the plots' left and right edges aligned and each series as a line.
using System.ComponentModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : Control, ISupportInitialize
    {
        // Room left of each plot for the axis title and labels, and above and below it.
        private const int LEFT_MARGIN = 60;
        private const int MARGIN = 8;

        public Chart()
        {
            ChartAreas = new ChartAreaCollection();
            Series = new SeriesCollection(this);
            Legends = new LegendCollection();
            BackColor = Color.White;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public ChartAreaCollection ChartAreas { get; private set; }

        public SeriesCollection Series { get; private set; }

        public LegendCollection Legends { get; private set; }

        public void BeginInit() { }

        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int count = ChartAreas.Items.Count;
            if (count == 0)
                return;
            Graphics g = e.Graphics;
            int bandHeight = ClientSize.Height / count;
            for (int i = 0; i < count; i++)
            {
                Rectangle plot = new Rectangle(LEFT_MARGIN, i * bandHeight + MARGIN,
                    ClientSize.Width - LEFT_MARGIN - MARGIN, bandHeight - 2 * MARGIN);
                if (plot.Width > 1 && plot.Height > 1)
                    DrawArea(g, ChartAreas.Items[i], plot);
            }
        }

        private void DrawArea(Graphics g, ChartArea area, Rectangle plot)
        {
            // A NaN limit is taken from the data; the range starts from zero as the framework's does.
            double min = 0, max = 0;
            foreach (Series series in Series.Items)
            {
                if (series.ChartArea != area.Name)
                    continue;
                foreach (double value in series.Points.Values)
                {
                    if (double.IsNaN(value))
                        continue;
                    min = Math.Min(min, value);
                    max = Math.Max(max, value);
                }
            }
            if (!double.IsNaN(area.AxisY.Minimum))
                min = area.AxisY.Minimum;
            if (!double.IsNaN(area.AxisY.Maximum))
                max = area.AxisY.Maximum;
            if (max <= min)
                max = min + 1;

            using (Pen gridPen = new Pen(Color.LightGray))
            using (StringFormat right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
            {
                for (int step = 0; step <= 4; step++)
                {
                    double value = min + (max - min) * step / 4;
                    float y = plot.Bottom - plot.Height * step / 4f;
                    g.DrawLine(gridPen, plot.Left, y, plot.Right, y);
                    g.DrawString(value.ToString("0.##"), Font, Brushes.Black, plot.Left - 3, y, right);
                }
            }
            g.DrawRectangle(Pens.Black, plot);

            if (!string.IsNullOrEmpty(area.AxisY.Title))
            {
                var state = g.Save();
                g.TranslateTransform(plot.Left - LEFT_MARGIN + 2, plot.Top + plot.Height / 2f);
                g.RotateTransform(-90);
                using (StringFormat centre = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString(area.AxisY.Title, Font, Brushes.Black, new RectangleF(-plot.Height / 2f, 0, plot.Height, Font.Height), centre);
                g.Restore(state);
            }

            var clip = g.Save();
            g.SetClip(plot);
            foreach (Series series in Series.Items)
            {
                if (series.ChartArea != area.Name)
                    continue;
                var values = series.Points.Values;
                float xStep = values.Count > 1 ? (float)plot.Width / (values.Count - 1) : 0;
                using (Pen pen = new Pen(series.Color, series.BorderWidth))
                {
                    // Empty cells leave a gap: a segment is drawn only between two values.
                    for (int i = 1; i < values.Count; i++)
                    {
                        if (double.IsNaN(values[i - 1]) || double.IsNaN(values[i]))
                            continue;
                        g.DrawLine(pen,
                            plot.Left + (i - 1) * xStep, (float)(plot.Bottom - (values[i - 1] - min) / (max - min) * plot.Height),
                            plot.Left + i * xStep, (float)(plot.Bottom - (values[i] - min) / (max - min) * plot.Height));
                    }
                }
            }
            g.Restore(clip);
        }
    }
}
