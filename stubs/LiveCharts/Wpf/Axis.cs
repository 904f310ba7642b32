// Stand-in for LiveCharts.Wpf 0.9 (not served here), written from the program's calls;
// holds only the members the program uses.
using System.Windows;

namespace LiveCharts.Wpf
{
    /// <summary>An axis of a CartesianChart. MinValue/MaxValue are NaN until set
    /// (NaN: the chart fits the data).</summary>
    public class Axis : FrameworkElement
    {
        public string Title { get; set; }
        public double MinValue { get; set; } = double.NaN;
        public double MaxValue { get; set; } = double.NaN;
        public Separator Separator { get; set; }
    }
}
