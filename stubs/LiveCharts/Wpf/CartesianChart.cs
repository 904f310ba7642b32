// Stand-in for LiveCharts.Wpf 0.9 (not served here), written from the program's calls;
// holds only the members the program uses.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Defaults;

namespace LiveCharts.Wpf
{
    /// <summary>A chart element the program places in a Panel. It keeps Series, AxisX and
    /// AxisY and draws each visible line as a plain polyline: points spread evenly from
    /// left to right, Y scaled to AxisY[0].MinValue..MaxValue (or to the data when unset).
    /// No axes, labels, legends or animations are drawn.</summary>
    public class CartesianChart : FrameworkElement
    {
        /// <summary>A dependency property so that Series can be bound to the DataContext
        /// (the program sets Chart.DataContext to the object that holds its Series).</summary>
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                (d, e) => ((CartesianChart)d).OnSeriesReplaced((SeriesCollection)e.OldValue, (SeriesCollection)e.NewValue)));

        private readonly List<LineSeries> watched = new List<LineSeries>();
        private AxesCollection axisX;
        private AxesCollection axisY;

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        /// <summary>
        /// This stub only stores AxisX and redraws, and X positions come from the point index
        /// alone. In LiveCharts, the axis MinValue and MaxValue set the visible range.
        /// </summary>
        public AxesCollection AxisX
        {
            get { return axisX; }
            set { axisX = value; Redraw(); }
        }

        public AxesCollection AxisY
        {
            get { return axisY; }
            set { axisY = value; Redraw(); }
        }

        private void OnSeriesReplaced(SeriesCollection oldSeries, SeriesCollection newSeries)
        {
            if (oldSeries != null)
                oldSeries.CollectionChanged -= OnSeriesListChanged;
            if (newSeries != null)
                newSeries.CollectionChanged += OnSeriesListChanged;
            Rewatch();
        }

        private void OnSeriesListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rewatch();
            Redraw();
        }

        private void Rewatch()
        {
            foreach (LineSeries s in watched)
                s.Changed -= OnLineChanged;
            watched.Clear();
            SeriesCollection series = Series;
            if (series == null)
                return;
            foreach (LineSeries s in series)
            {
                if (s == null)
                    continue;
                s.Changed += OnLineChanged;
                watched.Add(s);
            }
        }

        private void OnLineChanged(object sender, EventArgs e)
        {
            Redraw();
        }

        private void Redraw()
        {
            if (CheckAccess())
                InvalidateVisual();
            else
                Dispatcher.BeginInvoke((Action)InvalidateVisual);
        }

        protected override void OnRender(DrawingContext dc)
        {
            SeriesCollection series = Series;
            double width = ActualWidth;
            double height = ActualHeight;
            if (series == null || width <= 0 || height <= 0)
                return;

            // Here AxisY[0] alone scales every line, while LiveCharts maps each series to the Y
            // axis chosen by its ScalesYAt.
            Axis y = axisY != null && axisY.Count > 0 ? axisY[0] : null;
            double min = y != null ? y.MinValue : double.NaN;
            double max = y != null ? y.MaxValue : double.NaN;
            if (double.IsNaN(min) || double.IsNaN(max))
            {
                double dataMin = double.PositiveInfinity;
                double dataMax = double.NegativeInfinity;
                foreach (LineSeries s in series)
                {
                    if (!IsDrawn(s))
                        continue;
                    foreach (object o in s.Values)
                    {
                        double v = ToDouble(o);
                        if (double.IsNaN(v))
                            continue;
                        dataMin = Math.Min(dataMin, v);
                        dataMax = Math.Max(dataMax, v);
                    }
                }
                if (double.IsNaN(min))
                    min = double.IsInfinity(dataMin) ? 0.0 : dataMin;
                if (double.IsNaN(max))
                    max = double.IsInfinity(dataMax) ? min + 1.0 : dataMax;
            }
            if (!(max > min))
                max = min + 1.0;

            dc.PushClip(new RectangleGeometry(new Rect(0, 0, width, height)));
            foreach (LineSeries s in series)
            {
                if (!IsDrawn(s) || s.Values.Count < 2 || s.StrokeThickness <= 0)
                    continue;
                int count = s.Values.Count;
                var geometry = new StreamGeometry();
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    bool open = false;
                    for (int i = 0; i < count; i++)
                    {
                        double v = ToDouble(s.Values[i]);
                        if (double.IsNaN(v) || double.IsInfinity(v))
                        {
                            open = false;
                            continue;
                        }
                        var p = new Point(width * i / (count - 1), height - height * (v - min) / (max - min));
                        if (open)
                            ctx.LineTo(p, true, false);
                        else
                            ctx.BeginFigure(p, false, false);
                        open = true;
                    }
                }
                geometry.Freeze();
                // Only the outline is drawn. LiveCharts, by default, also fills the area under a
                // line and draws point geometries.
                dc.DrawGeometry(null, new Pen(s.Stroke ?? Brushes.Gray, s.StrokeThickness), geometry);
            }
            dc.Pop();
        }

        private static bool IsDrawn(LineSeries s)
        {
            return s != null && s.Visibility == Visibility.Visible && s.Values != null;
        }

        private static double ToDouble(object o)
        {
            if (o is ObservableValue observable)
                return observable.Value;
            if (o is IConvertible number && !(o is string))
                return number.ToDouble(CultureInfo.InvariantCulture);
            return double.NaN;
        }
    }
}
