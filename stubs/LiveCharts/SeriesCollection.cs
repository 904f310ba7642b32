// Stand-in for LiveCharts.Wpf 0.9 (not served here), written from the program's calls;
// holds only the members the program uses.
using System.Collections.ObjectModel;
using LiveCharts.Wpf;

namespace LiveCharts
{
    /// <summary>The lines of a chart. The program adds LineSeries, reads Count and
    /// indexes it (then uses .Values or casts the element to LineSeries).</summary>
    public class SeriesCollection : ObservableCollection<LineSeries>
    {
    }
}
