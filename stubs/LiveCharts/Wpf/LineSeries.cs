// Stand-in for LiveCharts.Wpf 0.9 (not served here), written from the program's calls;
// holds only the members the program uses.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>One line of a chart: its points and its look. Visibility and IsEnabled
    /// come from FrameworkElement. A CartesianChart draws Values with Stroke and
    /// StrokeThickness; AreaLimit, PointGeometrySize and Fill are only kept.</summary>
    public class LineSeries : FrameworkElement
    {
        private IList values;
        private Brush stroke;
        private double strokeThickness = 1.0;

        /// <summary>The points (the program puts a ChartValues&lt;ObservableValue&gt; here and
        /// then uses Add, RemoveAt, Count and Cast through this non-generic list).</summary>
        public IList Values
        {
            get { return values; }
            set
            {
                if (values is INotifyCollectionChanged oldList)
                    oldList.CollectionChanged -= OnValuesChanged;
                values = value;
                if (values is INotifyCollectionChanged newList)
                    newList.CollectionChanged += OnValuesChanged;
                RaiseChanged();
            }
        }

        public double AreaLimit { get; set; } = double.NaN;

        public double PointGeometrySize { get; set; }

        public double StrokeThickness
        {
            get { return strokeThickness; }
            set { strokeThickness = value; RaiseChanged(); }
        }

        public Brush Stroke
        {
            get { return stroke; }
            set { stroke = value; RaiseChanged(); }
        }

        public Brush Fill { get; set; }

        /// <summary>Tells the chart that shows this line to draw again.</summary>
        internal event EventHandler Changed;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
                RaiseChanged();
        }

        private void OnValuesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
