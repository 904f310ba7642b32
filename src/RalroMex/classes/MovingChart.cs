/*
 * Keeps a set of LiveCharts line series as fixed-length scrolling windows of readings, and exposes
 * an animated LastLecture value for binding. The constructor fills each series with 61 zeros.
 * AddValue runs on the UI dispatcher: it appends a reading, drops the oldest one, and calls
 * SetLecture, which starts a background task that moves LastLecture toward that reading.
 * LastLecture is shared by all series, so whichever series was updated most recently drives it.
 */
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace RalroMex
{
    internal class MovingChart : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every series; SetLecture reads and writes it under lectureLock.
        /// </summary>
        double _lastLecture;
        int _lecture; // номер последнего перехода показания: прежние переходы прекращаются
        readonly object lectureLock = new object();

        readonly double xMin = 0.0;
        /// <summary>
        /// With xMin at 0, the fill loops run 61 times, so each series starts with 61 points and
        /// AddValue keeps that length.
        /// </summary>
        readonly double xMax = 60.0;

        static readonly Random random = new Random();

        public SeriesCollection Series { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public MovingChart(int count)
        {
            Series = new SeriesCollection();

            for (int i = 0; i < count; i++)
            {
                var brush = PickBrush();

                Series.Add(new LineSeries
                {
                    Values = new ChartValues<ObservableValue>(),
                    AreaLimit = -10,
                    PointGeometrySize = 4,
                    StrokeThickness = 2,
                    Stroke = brush,
                    Fill = brush
                });
            }

            for (int i = 0; i <= xMax - xMin; i++)
            {
                for (int j = 0; j < Series.Count; j++)
                    Series[j].Values.Add(new ObservableValue(0.0));
            }
        }

        /// <summary>
        /// Picks a random predefined brush by reflecting over the static properties of Brushes; the
        /// caller uses the same brush for both stroke and fill.
        /// </summary>
        Brush PickBrush()
        {
            var propInfo = typeof(Brushes).GetProperties();

            int index = random.Next(propInfo.Length);

            Brush result = (Brush)propInfo[index].GetValue(null, null);
            return result;
        }

        public void AddValue(double Value, int nChart)
        {

            // Runs on the dispatcher because the series are bound to the chart. Adding before
            // RemoveAt(0) keeps the window length unchanged.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                Series[nChart].Values.Add(new ObservableValue(Value));
                Series[nChart].Values.RemoveAt(0);
                SetLecture(nChart);
            }));
        }

        void SetLecture(int nChart)
        {
            double target = Series[nChart].Values.Cast<ObservableValue>().Last().Value;
            double step;
            int lecture;
            lock (lectureLock)
            {
                // Example: last lecture 10 and target 30 give step 5, so the task shows 15, 20, 25
                // and 30 at 100 ms intervals.
                step = (target - _lastLecture) / 4;
                lecture = ++_lecture;
            }

            System.Threading.Tasks.Task.Run(() =>
            {
                for (int k = 0; k < 4; k++)
                {
                    System.Threading.Thread.Sleep(100);
                    // A newer SetLecture call increments _lecture, so an older task stops changing
                    // LastLecture once its number no longer matches.
                    lock (lectureLock) if (lecture == _lecture) LastLecture += step;
                }

                lock (lectureLock) if (lecture == _lecture) LastLecture = target;
            });
        }

        public double LastLecture
        {
            get { return _lastLecture; }
            set
            {
                _lastLecture = value;
                OnPropertyChanged("LastLecture");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Pushes 61 zeros through AddValue, so the whole window scrolls to zero and LastLecture
        /// moves toward zero.
        /// </summary>
        public void NullifyValues(int nChart)
        {
            for (int j = 0; j <= xMax - xMin; j++)
                AddValue(0.0, nChart);
        }

        public void NullifyAllValues()
        {
            for (int i = 0; i < Series.Count; i++)
            {
                for (int j = 0; j <= xMax - xMin; j++)
                    AddValue(0.0, i);
            }
        }


    }
}
