// Stand-in for LiveCharts.Wpf 0.9 (not served here), written from the program's calls;
// holds only the members the program uses.
namespace LiveCharts.Defaults
{
    /// <summary>One point of a line: the program builds it from a double and reads Value.</summary>
    public class ObservableValue
    {
        public ObservableValue(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }
}
