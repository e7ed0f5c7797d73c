// Stand-in for the framework's charting library (System.Windows.Forms.DataVisualization.Charting),
// which mono implements only as a shell: the chart areas, series, their points and collections,
// holding only the members TestMonkey calls. Chart.cs draws them.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { FastLine = 6 }

    [Flags]
    public enum AreaAlignmentOrientations { Vertical = 1 }

    [Flags]
    public enum AreaAlignmentStyles { All = 15 }

    public class Axis
    {
        public double Minimum { get; set; } = double.NaN;

        public double Maximum { get; set; } = double.NaN;

        public string Title { get; set; } = "";
    }

    // Areas are always drawn stacked with aligned plots, so the alignment settings are only kept.
    public class ChartArea
    {
        public ChartArea() { AxisY = new Axis(); }

        public string Name { get; set; }

        public Axis AxisY { get; private set; }

        public string AlignWithChartArea { get; set; }

        public AreaAlignmentOrientations AlignmentOrientation { get; set; }

        public AreaAlignmentStyles AlignmentStyle { get; set; }
    }

    public class Series
    {
        internal Series(Chart Owner, string Name)
        {
            this.Name = Name;
            Points = new DataPointCollection(Owner);
        }

        public string Name { get; private set; }

        public Color Color { get; set; }

        public string ChartArea { get; set; }

        public int BorderWidth { get; set; } = 1;

        public SeriesChartType ChartType { get; set; }

        public DataPointCollection Points { get; private set; }
    }

    public class DataPointCollection
    {
        private readonly Chart mOwner;

        internal DataPointCollection(Chart Owner) { mOwner = Owner; }

        // The Y values in order; an empty cell is NaN.
        internal List<double> Values { get; } = new List<double>();

        // Replaces the points with one per item of the source, its Y taken from the named field
        // (found regardless of case); an empty cell (null or DBNull) gives no value.
        public void DataBindY(IEnumerable DataSource, string YFields)
        {
            Values.Clear();
            PropertyDescriptor field = null;
            foreach (object item in DataSource)
            {
                if (field == null)
                    field = TypeDescriptor.GetProperties(item).Find(YFields, true);
                object value = field.GetValue(item);
                Values.Add(value == null || value is DBNull ? double.NaN : Convert.ToDouble(value));
            }
            mOwner.Invalidate();
        }

        public void Clear()
        {
            Values.Clear();
            mOwner.Invalidate();
        }
    }

    public class ChartAreaCollection
    {
        // The areas in the order they were added, which is the order they are drawn in.
        internal List<ChartArea> Items { get; } = new List<ChartArea>();

        public ChartArea this[string Name] { get { return Items.First(a => a.Name == Name); } }

        public void Add(ChartArea Area) { Items.Add(Area); }

        public ChartArea Add(string Name)
        {
            ChartArea area = new ChartArea { Name = Name };
            Items.Add(area);
            return area;
        }
    }

    public class SeriesCollection
    {
        private readonly Chart mOwner;

        internal SeriesCollection(Chart Owner) { mOwner = Owner; }

        internal List<Series> Items { get; } = new List<Series>();

        public Series this[string Name] { get { return Items.First(s => s.Name == Name); } }

        public Series Add(string Name)
        {
            Series series = new Series(mOwner, Name);
            Items.Add(series);
            mOwner.Invalidate();
            return series;
        }

        public void Clear()
        {
            Items.Clear();
            mOwner.Invalidate();
        }
    }

    // Legends are not drawn; TestMonkey only clears them.
    public class LegendCollection
    {
        public void Clear() { }
    }
}
