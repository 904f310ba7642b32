// Stand-in for LiveCharts.Wpf 0.9 (not served here), written from the program's calls;
// holds only the members the program uses.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>The points of one line. Observable so that a chart redraws when the
    /// program adds or removes a point.</summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
    }
}
