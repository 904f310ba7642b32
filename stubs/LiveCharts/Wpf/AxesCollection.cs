// Stand-in for LiveCharts.Wpf 0.9 (not served here), written from the program's calls;
// holds only the members the program uses.
using System.Collections.ObjectModel;

namespace LiveCharts.Wpf
{
    /// <summary>The axes of one direction, filled by a collection initialiser.</summary>
    public class AxesCollection : Collection<Axis>
    {
    }
}
