// Stand-in for LiveCharts.Wpf 0.9 (not served here), written from the program's calls;
// holds only the members the program uses.
using System.Windows;

namespace LiveCharts.Wpf
{
    /// <summary>Grid-line settings of an Axis (the program sets Name, Step and IsEnabled).
    /// The program always names it LiveCharts.Wpf.Separator in full, so it does not clash
    /// with System.Windows.Controls.Separator.</summary>
    public class Separator : FrameworkElement
    {
        public double Step { get; set; } = double.NaN;
    }
}
