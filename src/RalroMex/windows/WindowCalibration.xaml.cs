/*
 * Runs a window for zero and span calibration of six sensor channels, showing each channel's raw
 * ADC reading, current concentration and stored calibration concentration. On load it starts a
 * background thread that calls pg.Read_DynamicValues about once a second and updates the
 * connection status, plus a 2-second UI timer that redraws the readings from pg.Sensors. A
 * calibration click first copies the checkbox states and entered values into the shared arrays,
 * then aborts the polling thread and starts the Calibration thread. That thread calls the device,
 * colours each checked channel's grid by its result, and starts a new polling thread when it is
 * done. In demo mode no device calls are made, and the two outcomes alternate.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;

namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для WindowCalibration.xaml
    /// </summary>
    public partial class WindowCalibration : Window
    {
        /// <summary>
        /// Runs on the UI thread every 2000 ms and keeps running during calibration, so the
        /// readings stay visible while the polling thread is stopped.
        /// </summary>
        DispatcherTimer TimerUpdate;
        /// <summary>
        /// Loops forever; every calibration run aborts it and replaces it, so this field always
        /// points to the latest poller.
        /// </summary>
        Thread Thread_GetDynamicValues;
        /// <summary>
        /// Created but not started in Window_Loaded, so the IsAlive checks in the click handlers
        /// have an object to test before the first calibration.
        /// </summary>
        Thread Thread_Calibration;

        /// <summary>
        /// Index 0..5 maps to channels 1..6 and to the same index in pg.Sensors; filled in
        /// Window_Loaded and used by Calibration to colour results.
        /// </summary>
        readonly Grid[] Grids_arr = new Grid[6];
        /// <summary>
        /// Filled from the checkboxes on the UI thread just before the calibration thread starts,
        /// then read by it; it is not changed while that thread runs.
        /// </summary>
        private bool[] checked_arr = new bool[6];
        /// <summary>
        /// True for a channel whose entered span concentration differs bit-for-bit from the stored
        /// calibConc register; only such channels are written before span calibration.
        /// </summary>
        private bool[] valChange_arr = new bool[6];
        /// <summary>
        /// Span concentrations parsed from the text boxes; a disabled sensor's slot is not updated
        /// and keeps its earlier value.
        /// </summary>
        private float[] calibValues = new float[6];

        /// <summary>
        /// Chooses which routine Calibration runs: true for span (write concentrations, then
        /// Calibrate_Span), false for Calibrate_Zero.
        /// </summary>
        private bool calibSpan = false;
        readonly int Poll_Period_ms = 1000;
        /// <summary>
        /// Last return code of Read_DynamicValues; zero means connected. It is static, so a failure
        /// code stays in place until a later read succeeds.
        /// </summary>
        static int ReadDynamicDataError;

        /// <summary>
        /// Baseline text of each calibration box, as set by DisplayCalibConcentration;
        /// TBox_CheckChanges compares typed text against it to highlight edits.
        /// </summary>
        string TBox_Calb_1_orig = "";
        string TBox_Calb_2_orig = "";
        string TBox_Calb_3_orig = "";
        string TBox_Calb_4_orig = "";
        string TBox_Calb_5_orig = "";
        string TBox_Calb_6_orig = "";
        /// <summary>
        /// Format strings for each channel, "{0:0}" until Window_Loaded replaces them with the ones
        /// built from the sensor's discr_meas register.
        /// </summary>
        string format_1 = "{0:0}";
        string format_2 = "{0:0}";
        string format_3 = "{0:0}";
        string format_4 = "{0:0}";
        string format_5 = "{0:0}";
        string format_6 = "{0:0}";

        /// <summary>
        /// Field initializers run before the constructor, so this captures whatever
        /// MainWindow.device refers to when the window object is created.
        /// </summary>
        IXRIVIO_426 pg = MainWindow.device;

        #region DemoSettings
        /// <summary>
        /// Flips on every demo calibration; it starts false, so the first demo run reports full
        /// success and the next reports mixed results.
        /// </summary>
        bool DemoCalibFail = false;
        #endregion

        public WindowCalibration() { InitializeComponent(); }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Stops the timer first so no tick redraws controls while the window is closing; any
            // exception from aborting either thread is swallowed so Close still runs.
            TimerUpdate.Stop();
            try
            {
                Thread_GetDynamicValues.Abort();
                Thread_Calibration.Abort();
            }
            catch (Exception) { }
            Close();
        }

        #region Events

        // Кнопку каналов
        private void Btn_Channel_1_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves all six channel buttons and tells them apart by control name.
            // Each toggles its channel's checkbox and clears the previous result colour from that
            // channel's grid.
            switch ((sender as Button).Name)
            {
                case "Btn_Channel_1":
                    ChBox_Ch_1.IsChecked = !ChBox_Ch_1.IsChecked;
                    Grid_Ch_1.Background = Brushes.Transparent;
                    break;
                case "Btn_Channel_2":
                    ChBox_Ch_2.IsChecked = !ChBox_Ch_2.IsChecked;
                    Grid_Ch_2.Background = Brushes.Transparent;
                    break;
                case "Btn_Channel_3":
                    ChBox_Ch_3.IsChecked = !ChBox_Ch_3.IsChecked;
                    Grid_Ch_3.Background = Brushes.Transparent;
                    break;
                case "Btn_Channel_4":
                    ChBox_Ch_4.IsChecked = !ChBox_Ch_4.IsChecked;
                    Grid_Ch_4.Background = Brushes.Transparent;
                    break;
                case "Btn_Channel_5":
                    ChBox_Ch_5.IsChecked = !ChBox_Ch_5.IsChecked;
                    Grid_Ch_5.Background = Brushes.Transparent;
                    break;
                case "Btn_Channel_6":
                    ChBox_Ch_6.IsChecked = !ChBox_Ch_6.IsChecked;
                    Grid_Ch_6.Background = Brushes.Transparent;
                    break;
                default:
                    break;
            }
        }

        // Панель управления
        /// <summary>
        /// Вызов диалога перемещения окна
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by its border, since the Border handles the mouse-down
            // instead of a standard title bar.
            if (e.LeftButton == MouseButtonState.Pressed) { DragMove(); }
        }


        /// <summary>
        /// Hides the ADC columns unless the access level is exactly _Service; any other level,
        /// including unknown values, collapses them to zero width.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Запретить смотреть ADC для Юзера
            if (!(MainWindow.device.DynamicValues.AccessLevel == (int)IXRIVIO_426.AccessLevels._Service))
            {
                Column_ADC_0.Width = new GridLength(0);
                Column_ADC_1.Width = new GridLength(0);
                Column_ADC_2.Width = new GridLength(0);
                Column_ADC_3.Width = new GridLength(0);
                Column_ADC_4.Width = new GridLength(0);
                Column_ADC_5.Width = new GridLength(0);
                Column_ADC_6.Width = new GridLength(0);
            }

            // Запуск таймера обновления таблицы
            TimerUpdate = new DispatcherTimer();
            // The tick handler runs on the UI thread, so it may touch controls directly, unlike
            // the polling thread.
            TimerUpdate.Tick += new EventHandler(TimerUpdate_Tick);
            TimerUpdate.Interval = TimeSpan.FromMilliseconds(2000);
            TimerUpdate.Start();

            Thread_Calibration = new Thread(Calibration);

            // The poller is started before Grids_arr and the format strings are set up; its own UI
            // updates only touch the status and processing labels, so that order does not affect
            // it.
            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();

            Grids_arr[0] = Grid_Ch_1;
            Grids_arr[1] = Grid_Ch_2;
            Grids_arr[2] = Grid_Ch_3;
            Grids_arr[3] = Grid_Ch_4;
            Grids_arr[4] = Grid_Ch_5;
            Grids_arr[5] = Grid_Ch_6;
            
            // Disabled sensors show "--" instead of a gas formula; the following blocks also
            // uncheck and disable their buttons and grids.
            if (pg.Sensors[0].IsEnabled) ChBox_Ch_1.Content = pg.Sensors[0].GasFormula;
            else ChBox_Ch_1.Content = "--";
            if (pg.Sensors[1].IsEnabled) ChBox_Ch_2.Content = pg.Sensors[1].GasFormula;
            else ChBox_Ch_2.Content = "--";
            if (pg.Sensors[2].IsEnabled) ChBox_Ch_3.Content = pg.Sensors[2].GasFormula;
            else ChBox_Ch_3.Content = "--";
            if (pg.Sensors[3].IsEnabled) ChBox_Ch_4.Content = pg.Sensors[3].GasFormula;
            else ChBox_Ch_4.Content = "--";
            if (pg.Sensors[4].IsEnabled) ChBox_Ch_5.Content = pg.Sensors[4].GasFormula;
            else ChBox_Ch_5.Content = "--";
            if (pg.Sensors[5].IsEnabled) ChBox_Ch_6.Content = pg.Sensors[5].GasFormula;
            else ChBox_Ch_6.Content = "--";

            if (!pg.Sensors[0].IsEnabled)
            {
                ChBox_Ch_1.IsChecked = false;
                Btn_Channel_1.IsEnabled = false;
                Grid_Ch_1.IsEnabled = false;
            }
            if (!pg.Sensors[1].IsEnabled)
            {
                ChBox_Ch_2.IsChecked = false;
                Btn_Channel_2.IsEnabled = false;
                Grid_Ch_2.IsEnabled = false;
            }
            if (!pg.Sensors[2].IsEnabled)
            {
                ChBox_Ch_3.IsChecked = false;
                Btn_Channel_3.IsEnabled = false;
                Grid_Ch_3.IsEnabled = false;
            }
            if (!pg.Sensors[3].IsEnabled)
            {
                ChBox_Ch_4.IsChecked = false;
                Btn_Channel_4.IsEnabled = false;
                Grid_Ch_4.IsEnabled = false;
            }
            if (!pg.Sensors[4].IsEnabled)
            {
                ChBox_Ch_5.IsChecked = false;
                Btn_Channel_5.IsEnabled = false;
                Grid_Ch_5.IsEnabled = false;
            }
            if (!pg.Sensors[5].IsEnabled)
            {
                ChBox_Ch_6.IsChecked = false;
                Btn_Channel_6.IsEnabled = false;
                Grid_Ch_6.IsEnabled = false;
            }

            // The formats must be set before the two Display calls below, because both format
            // concentrations with them.
            format_1 = MainWindow.GetStringFormat((byte)pg.Sensors[0].Registers.discr_meas);
            format_2 = MainWindow.GetStringFormat((byte)pg.Sensors[1].Registers.discr_meas);
            format_3 = MainWindow.GetStringFormat((byte)pg.Sensors[2].Registers.discr_meas);
            format_4 = MainWindow.GetStringFormat((byte)pg.Sensors[3].Registers.discr_meas);
            format_5 = MainWindow.GetStringFormat((byte)pg.Sensors[4].Registers.discr_meas);
            format_6 = MainWindow.GetStringFormat((byte)pg.Sensors[5].Registers.discr_meas);

            DisplayCalibConcentration();
            DisplayConcentration();
        }

        /// <summary>
        /// Any exception while redrawing is swallowed so one bad read does not stop the timer from
        /// firing again.
        /// </summary>
        private void TimerUpdate_Tick(object sender, EventArgs e)
        {
            try { DisplayConcentration(); }
            catch (Exception) { }
        }

        /// <summary>
        /// Maps a decimal-places code to a format string: 0 gives "{0:0}", 1 "{0:0.0}", 2
        /// "{0:0.00}", 3 "{0:0.000}"; any other value falls back to "{0:0}". For example, 2 turns
        /// 1.5 into "1.50".
        /// </summary>
        private string GetValueFormat(ushort discr_view)
        {
            string format = "{0:0}";
            switch (discr_view)
            {
                case 0:
                    format = "{0:0}";
                    break;
                case 1:
                    format = "{0:0.0}";
                    break;
                case 2:
                    format = "{0:0.00}";
                    break;
                case 3:
                    format = "{0:0.000}";
                    break;
            }
            return format;
        }
        /// <summary>
        /// Fills each calibration box from the sensor's calibConc register, converting it to float
        /// with MainWindow.Uint32ToFloat, and resets every box's baseline and style. Any unsaved
        /// typing is therefore replaced, and the change highlight is cleared.
        /// </summary>
        private void DisplayCalibConcentration()
        {
            if (pg.Sensors[0].IsEnabled)
            {
                // string.Format uses the current culture, so a comma culture gives "12,5"; Replace
                // turns it into "12.5", which the input filter accepts and the InvariantCulture
                // parse in Btn_CalibSpan_Click reads back.
                TBox_Calb_1.Text = string.Format(format_1, MainWindow.Uint32ToFloat(pg.Sensors[0].Registers.calibConc)).Replace(',', '.');
                Label_Units_1.Content = pg.Sensors[0].UnitsMeas;
            }
            else
            {
                TBox_Calb_1.Text = "--";
                Label_Units_1.Content = "--";
            }
            if (pg.Sensors[1].IsEnabled)
            {
                TBox_Calb_2.Text = string.Format(format_2, MainWindow.Uint32ToFloat(pg.Sensors[1].Registers.calibConc)).Replace(',', '.');
                Label_Units_2.Content = pg.Sensors[1].UnitsMeas;
            }
            else
            {
                TBox_Calb_2.Text = "--";
                Label_Units_2.Content = "--";
            }
            if (pg.Sensors[2].IsEnabled)
            {
                TBox_Calb_3.Text = string.Format(format_3, MainWindow.Uint32ToFloat(pg.Sensors[2].Registers.calibConc)).Replace(',', '.');
                Label_Units_3.Content = pg.Sensors[2].UnitsMeas;
            }
            else
            {
                TBox_Calb_3.Text = "--";
                Label_Units_3.Content = "--";
            }
            if (pg.Sensors[3].IsEnabled)
            {
                TBox_Calb_4.Text = string.Format(format_4, MainWindow.Uint32ToFloat(pg.Sensors[3].Registers.calibConc)).Replace(',', '.');
                Label_Units_4.Content = pg.Sensors[3].UnitsMeas;
            }
            else
            {
                TBox_Calb_4.Text = "--";
                Label_Units_4.Content = "--";
            }
            if (pg.Sensors[4].IsEnabled)
            {
                TBox_Calb_5.Text = string.Format(format_5, MainWindow.Uint32ToFloat(pg.Sensors[4].Registers.calibConc)).Replace(',', '.');
                Label_Units_5.Content = pg.Sensors[4].UnitsMeas;
            }
            else
            {
                TBox_Calb_5.Text = "--";
                Label_Units_5.Content = "--";
            }
            if (pg.Sensors[5].IsEnabled)
            {
                TBox_Calb_6.Text = string.Format(format_6, MainWindow.Uint32ToFloat(pg.Sensors[5].Registers.calibConc)).Replace(',', '.');
                Label_Units_6.Content = pg.Sensors[5].UnitsMeas;
            }
            else
            {
                TBox_Calb_6.Text = "--";
                Label_Units_6.Content = "--";
            }

            // These baselines must be taken after the text is set above, otherwise
            // TBox_CheckChanges would compare against stale text and highlight unchanged boxes.
            TBox_Calb_1_orig = TBox_Calb_1.Text;
            TBox_Calb_2_orig = TBox_Calb_2.Text;
            TBox_Calb_3_orig = TBox_Calb_3.Text;
            TBox_Calb_4_orig = TBox_Calb_4.Text;
            TBox_Calb_5_orig = TBox_Calb_5.Text;
            TBox_Calb_6_orig = TBox_Calb_6.Text;
            TBox_Calb_1.Style = FindResource("TextBox_CoefTable") as Style;
            TBox_Calb_2.Style = FindResource("TextBox_CoefTable") as Style;
            TBox_Calb_3.Style = FindResource("TextBox_CoefTable") as Style;
            TBox_Calb_4.Style = FindResource("TextBox_CoefTable") as Style;
            TBox_Calb_5.Style = FindResource("TextBox_CoefTable") as Style;
            TBox_Calb_6.Style = FindResource("TextBox_CoefTable") as Style;
        }


        /// <summary>
        /// Redraws raw ADC values and formatted concentrations from whatever register values
        /// pg.Sensors holds; it is called by the timer, on load and by the Update button.
        /// </summary>
        private void DisplayConcentration()
        {
            if (pg.Sensors[0].IsEnabled) Label_ADC_1.Content = Convert.ToString(pg.Sensors[0].Registers.adc);
            else Label_ADC_1.Content = "--";
            if (pg.Sensors[1].IsEnabled) Label_ADC_2.Content = Convert.ToString(pg.Sensors[1].Registers.adc);
            else Label_ADC_2.Content = "--";
            if (pg.Sensors[2].IsEnabled) Label_ADC_3.Content = Convert.ToString(pg.Sensors[2].Registers.adc);
            else Label_ADC_3.Content = "--";
            if (pg.Sensors[3].IsEnabled) Label_ADC_4.Content = Convert.ToString(pg.Sensors[3].Registers.adc);
            else Label_ADC_4.Content = "--";
            if (pg.Sensors[4].IsEnabled) Label_ADC_5.Content = Convert.ToString(pg.Sensors[4].Registers.adc);
            else Label_ADC_5.Content = "--";
            if (pg.Sensors[5].IsEnabled) Label_ADC_6.Content = Convert.ToString(pg.Sensors[5].Registers.adc);
            else Label_ADC_6.Content = "--";

            // The same comma-to-dot replacement as the calibration boxes keeps the display style
            // the same regardless of culture.
            if (pg.Sensors[0].IsEnabled) Label_Conc_1.Content = string.Format(format_1, MainWindow.Uint32ToFloat(pg.Sensors[0].Registers.Concentration)).Replace(',', '.');
            else Label_Conc_1.Content = "--";
            if (pg.Sensors[1].IsEnabled) Label_Conc_2.Content = string.Format(format_2, MainWindow.Uint32ToFloat(pg.Sensors[1].Registers.Concentration)).Replace(',', '.');
            else Label_Conc_2.Content = "--";
            if (pg.Sensors[2].IsEnabled) Label_Conc_3.Content = string.Format(format_3, MainWindow.Uint32ToFloat(pg.Sensors[2].Registers.Concentration)).Replace(',', '.');
            else Label_Conc_3.Content = "--";
            if (pg.Sensors[3].IsEnabled) Label_Conc_4.Content = string.Format(format_4, MainWindow.Uint32ToFloat(pg.Sensors[3].Registers.Concentration)).Replace(',', '.');
            else Label_Conc_4.Content = "--";
            if (pg.Sensors[4].IsEnabled) Label_Conc_5.Content = string.Format(format_5, MainWindow.Uint32ToFloat(pg.Sensors[4].Registers.Concentration)).Replace(',', '.');
            else Label_Conc_5.Content = "--";
            if (pg.Sensors[5].IsEnabled) Label_Conc_6.Content = string.Format(format_6, MainWindow.Uint32ToFloat(pg.Sensors[5].Registers.Concentration)).Replace(',', '.');
            else Label_Conc_6.Content = "--";
        }

        /// <summary>
        /// Runs on the calibration thread. It writes the entered concentration for each channel
        /// that is both checked and changed, in index order. After a nonzero result it skips the
        /// rest and returns that code. For example, if channels 0 and 2 qualify, 0 returns 0 and 2
        /// returns 5, channels 3..5 are skipped and 5 is returned.
        /// </summary>
        private int SetCalibConcValues()
        {
            int error = 0;
            for (int nSensor = 0; nSensor < checked_arr.Length; nSensor++)
            {
                if ((error == 0) && checked_arr[nSensor] && valChange_arr[nSensor])
                {
                    error = pg.WriteCalibConc((IXRIVIO_426.SensorNumber)nSensor, calibValues[nSensor]);

                    // Waits 100 ms after each write before re-reading that sensor, so its
                    // registers, including calibConc, are refreshed for the later
                    // DisplayCalibConcentration.
                    Thread.Sleep(100);
                    pg.Read_Sensor((IXRIVIO_426.SensorNumber)nSensor);
                }
            }
            return error;
        }

        private void Btn_CalibZero_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click while a calibration thread is still running, so two runs never
            // share the arrays and calibSpan at once.
            if (Thread_Calibration.IsAlive) return;
            if (MessageBox.Show("Перед корректировкой нуля убедитесь, что НЕ подаете газ. Продолжить?",
               "Корректировка нуля", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Must be set before the thread starts, because Calibration reads it to choose the
                // zero routine.
                calibSpan = false;

                for (int i = 0; i < checked_arr.Length; i++)
                {
                    // Clears the result colours of every channel, checked or not, so only this
                    // run's results are shown.
                    Grids_arr[i].Background = Brushes.Transparent;
                }

                Label_Processing.Content = "Выполняется ...";
                Label_Processing.Visibility = Visibility.Visible;

                #region DeviceConnectionScope
                if (MainWindow.DemoMode)
                {
                    // Demo mode makes no device calls and shows a fixed pattern: alternately all
                    // channels succeed, or channels 2, 3 and 6 fail.
                    if (DemoCalibFail)
                    {
                        DemoCalibFail = false;
                        MessageBox.Show("Выполнено с ошибками", "Завершено", MessageBoxButton.OK, MessageBoxImage.Information);
                        Grid_Ch_1.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_2.Background = FindResource("Theme.CalibFailed") as Brush;
                        Grid_Ch_3.Background = FindResource("Theme.CalibFailed") as Brush;
                        Grid_Ch_4.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_5.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_6.Background = FindResource("Theme.CalibFailed") as Brush;
                    }
                    else
                    {
                        DemoCalibFail = true;
                        MessageBox.Show("Выполнено успешно", "Завершено", MessageBoxButton.OK, MessageBoxImage.Information);
                        Grid_Ch_1.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_2.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_3.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_4.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_5.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_6.Background = FindResource("Theme.CalibSuccess") as Brush;
                    }
                    Label_Processing.Visibility = Visibility.Hidden;
                }
                else
                {
                    // The checkbox states are copied on the UI thread because the calibration
                    // thread cannot read WPF controls directly.
                    checked_arr[0] = (bool)ChBox_Ch_1.IsChecked;
                    checked_arr[1] = (bool)ChBox_Ch_2.IsChecked;
                    checked_arr[2] = (bool)ChBox_Ch_3.IsChecked;
                    checked_arr[3] = (bool)ChBox_Ch_4.IsChecked;
                    checked_arr[4] = (bool)ChBox_Ch_5.IsChecked;
                    checked_arr[5] = (bool)ChBox_Ch_6.IsChecked;

                    // Stops polling so Read_DynamicValues does not run while the calibration
                    // thread uses pg; Calibration starts a new poller when it finishes or fails.
                    Thread_GetDynamicValues.Abort();
                    Thread_Calibration = new Thread(Calibration);
                    Thread_Calibration.Start();
                }
                #endregion
            }
        }

        /// <summary>
        /// Runs on its own thread and reaches controls only through Dispatcher.Invoke. In span mode
        /// the concentration write comes first, and a write error ends the run before any
        /// calibration call. Every exit path starts a new polling thread, because the click handler
        /// aborted the old one.
        /// </summary>
        private void Calibration()
        {
            // The pg calibration call fills this per-channel result array, which decides each
            // checked channel's colour below.
            bool[] status = new bool[6];

            int error = 0;
            if (calibSpan)
            {
                error = SetCalibConcValues();
                // On a write failure the boxes are reloaded from the registers, so they show what
                // the device holds, not what was typed.
                if (error != 0)
                {
                    Dispatcher.Invoke(new Action(() => {
                        Label_Processing.Visibility = Visibility.Hidden;
                        DisplayCalibConcentration();
                    }));
                    Thread_GetDynamicValues = new Thread(GetDynamicValues);
                    Thread_GetDynamicValues.Start();
                    return;
                }
            }

            if (calibSpan)
            {
                error = pg.Calibrate_Span(ref checked_arr, ref status);
            }
            else
            {
                error = pg.Calibrate_Zero(ref checked_arr, ref status);
            }

            // Unchecked channels keep the transparent background set by the click handler.
            for (int nSensor = 0; nSensor < checked_arr.Length; nSensor++)
            {
                if (checked_arr[nSensor])
                {
                    // The lambdas capture the loop variable nSensor. This works only because
                    // Dispatcher.Invoke runs them before the loop moves on; BeginInvoke would let
                    // them read a later index.
                    if (status[nSensor])
                        Dispatcher.Invoke(new Action(() => { Grids_arr[nSensor].Background = FindResource("Theme.CalibSuccess") as Brush; }));
                    else
                        Dispatcher.Invoke(new Action(() => { Grids_arr[nSensor].Background = FindResource("Theme.CalibFailed") as Brush; }));
                }
            }
            // In span mode the boxes are reloaded so they show the calibConc values read back by
            // SetCalibConcValues.
            Dispatcher.Invoke(new Action(() => {
                Label_Processing.Visibility = Visibility.Hidden;
                if (calibSpan)
                {
                    DisplayCalibConcentration();
                }
            }));
            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }

        private void Btn_CalibSpan_Click(object sender, RoutedEventArgs e)
        {
            // A user at the _User level must pass the Password dialog first; if the level is still
            // _User after the dialog closes, the span run is cancelled.
            if (Thread_Calibration.IsAlive) return;
            if (MainWindow.device.DynamicValues.AccessLevel == (int)IXRIVIO_426.AccessLevels._User)
            {
                Password pwd = new Password();
                // The dialog opens at the mouse pointer: the window-relative point is converted to
                // screen coordinates for its Left and Top.
                var point = Mouse.GetPosition(this);
                var nexPoint = PointToScreen(point);
                pwd.Left = nexPoint.X; // задаем координаты появления окна
                pwd.Top = nexPoint.Y;
                pwd.ShowDialog();

                if (pg.DynamicValues.AccessLevel == (int)IXRIVIO_426.AccessLevels._User) return;
            }
            if (MessageBox.Show("Перед корректировкой диапазона убедитесь, что подаете газ указанной концентрации. Продолжить?",
                "Корректировка диапазона", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    // Disabled sensors show "--", so they are skipped here to avoid a parse error.
                    // A text like "1.2" parses, but "1.2.3" or an empty box throws, shows the
                    // message and starts nothing.
                    if (pg.Sensors[0].IsEnabled) calibValues[0] = Convert.ToSingle(TBox_Calb_1.Text, CultureInfo.InvariantCulture);
                    if (pg.Sensors[1].IsEnabled) calibValues[1] = Convert.ToSingle(TBox_Calb_2.Text, CultureInfo.InvariantCulture);
                    if (pg.Sensors[2].IsEnabled) calibValues[2] = Convert.ToSingle(TBox_Calb_3.Text, CultureInfo.InvariantCulture);
                    if (pg.Sensors[3].IsEnabled) calibValues[3] = Convert.ToSingle(TBox_Calb_4.Text, CultureInfo.InvariantCulture);
                    if (pg.Sensors[4].IsEnabled) calibValues[4] = Convert.ToSingle(TBox_Calb_5.Text, CultureInfo.InvariantCulture);
                    if (pg.Sensors[5].IsEnabled) calibValues[5] = Convert.ToSingle(TBox_Calb_6.Text, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }

                // Set only after parsing succeeds, so a failed parse leaves the previous mode
                // untouched.
                calibSpan = true;

                for (int i = 0; i < checked_arr.Length; i++)
                {
                    Grids_arr[i].Background = Brushes.Transparent;
                }

                Label_Processing.Content = "Выполняется ...";
                Label_Processing.Visibility = Visibility.Visible;

                #region DeviceConnectionScope
                if (MainWindow.DemoMode)
                {
                    if (DemoCalibFail)
                    {
                        DemoCalibFail = false;
                        MessageBox.Show("Выполнено с ошибками", "Завершено", MessageBoxButton.OK, MessageBoxImage.Information);
                        Grid_Ch_1.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_2.Background = FindResource("Theme.CalibFailed") as Brush;
                        Grid_Ch_3.Background = FindResource("Theme.CalibFailed") as Brush;
                        Grid_Ch_4.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_5.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_6.Background = FindResource("Theme.CalibFailed") as Brush;
                    }
                    else
                    {
                        DemoCalibFail = true;
                        MessageBox.Show("Выполнено успешно", "Завершено", MessageBoxButton.OK, MessageBoxImage.Information);
                        Grid_Ch_1.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_2.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_3.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_4.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_5.Background = FindResource("Theme.CalibSuccess") as Brush;
                        Grid_Ch_6.Background = FindResource("Theme.CalibSuccess") as Brush;
                    }
                    Label_Processing.Visibility = Visibility.Hidden;
                }
                else
                {
                    checked_arr[0] = (bool)ChBox_Ch_1.IsChecked;
                    checked_arr[1] = (bool)ChBox_Ch_2.IsChecked;
                    checked_arr[2] = (bool)ChBox_Ch_3.IsChecked;
                    checked_arr[3] = (bool)ChBox_Ch_4.IsChecked;
                    checked_arr[4] = (bool)ChBox_Ch_5.IsChecked;
                    checked_arr[5] = (bool)ChBox_Ch_6.IsChecked;

                    // Values are converted to the register's raw uint form so the change test
                    // compares bit patterns. For example, entering "50" when calibConc already
                    // holds 50.0 gives equal bits, so that channel is not rewritten.
                    uint[] uintTempValues = { MainWindow.FloatToUint32(calibValues[0]),
                        MainWindow.FloatToUint32(calibValues[1]),
                        MainWindow.FloatToUint32(calibValues[2]),
                        MainWindow.FloatToUint32(calibValues[3]),
                        MainWindow.FloatToUint32(calibValues[4]),
                        MainWindow.FloatToUint32(calibValues[5])
                        };

                    for (int i = 0; i < uintTempValues.Length; i++)
                    {
                        if (uintTempValues[i] == pg.Sensors[i].Registers.calibConc)
                            valChange_arr[i] = false;
                        else
                            valChange_arr[i] = true;
                    }

                    Thread_GetDynamicValues.Abort();
                    Thread_Calibration = new Thread(Calibration);
                    Thread_Calibration.Start();
                }
                #endregion
            }
        }

        /// <summary>
        /// Sets all six channel checkboxes to the state of the master checkbox.
        /// </summary>
        private void ChBox_CheckAll_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)((CheckBox)sender).IsChecked)
            {
                ChBox_Ch_1.IsChecked = true;
                ChBox_Ch_2.IsChecked = true;
                ChBox_Ch_3.IsChecked = true;
                ChBox_Ch_4.IsChecked = true;
                ChBox_Ch_5.IsChecked = true;
                ChBox_Ch_6.IsChecked = true;
            }
            else
            {
                ChBox_Ch_1.IsChecked = false;
                ChBox_Ch_2.IsChecked = false;
                ChBox_Ch_3.IsChecked = false;
                ChBox_Ch_4.IsChecked = false;
                ChBox_Ch_5.IsChecked = false;
                ChBox_Ch_6.IsChecked = false;
            }
        }
        #endregion

        #region Threads
        /// <summary>
        /// Manual refresh; since DisplayCalibConcentration resets the edit boxes, it also discards
        /// unsent edits.
        /// </summary>
        private void Btn_Update_Click(object sender, RoutedEventArgs e)
        {
            DisplayConcentration();
            DisplayCalibConcentration();
        }

        /// <summary>
        /// Чтение динамических данных
        /// </summary>
        public void GetDynamicValues()
        {
            // Runs until aborted. Each pass reads from the device (skipped in demo mode), sleeps
            // out the rest of the period, then posts the connection status to the UI.
            while (true)
            {
                try
                {
                    int wait_delta = 0;

                #region DeviceConnectionScope
                    if (!MainWindow.DemoMode)
                    {
                        System.Diagnostics.Stopwatch time_stopwatch = new System.Diagnostics.Stopwatch();
                        time_stopwatch.Start();

                        ReadDynamicDataError = pg.Read_DynamicValues();

                        time_stopwatch.Stop();
                        // The elapsed time is subtracted so each cycle takes about Poll_Period_ms.
                        // A 300 ms read sleeps 700 ms; a 1500 ms read is clamped to 1000 so the
                        // sleep is 0, never negative.
                        wait_delta = (int)time_stopwatch.ElapsedMilliseconds;
                        if (wait_delta > Poll_Period_ms)
                        {
                            wait_delta = Poll_Period_ms;
                        }
                    }
                #endregion

                    Thread.Sleep(Poll_Period_ms - wait_delta);
                }
                catch (Exception) { }

                #region UpdateStatusScope
                // Demo mode always shows as connected. On failure the processing label shows the
                // no-connection text, and the next successful read hides it again.
                if ((ReadDynamicDataError == 0) || MainWindow.DemoMode)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Label_Status.Style = FindResource("LabelStatus") as Style;
                        Label_Status.Content = "Устройство подключено";
                        Label_Processing.Visibility = Visibility.Hidden;
                    }));
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Label_Status.Style = FindResource("LabelError") as Style;
                        Label_Status.Content = "Нет связи с устройством";
                        Label_Processing.Content = "Нет связи с устройством";
                        Label_Processing.Visibility = Visibility.Visible;
                    }));
                }
                #endregion
            }
        }
        #endregion

        #region EditFields

        // Блокировка такого рода шняжек
        private void ProhibitPaste(object sender, ExecutedRoutedEventArgs e)
        {
            // Blocks paste so clipboard text cannot get past the per-character filter in
            // NumberValidationTextBox.
            if (e.Command == ApplicationCommands.Paste) e.Handled = true;
        }

        // Блокировка ввода всякой херни в поля, тока цифры
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that holds a character other than a digit or a dot. The
            // number of dots is not limited, so a bad number is caught only when
            // Btn_CalibSpan_Click parses it.
            Regex regex = new Regex("[^0-9.]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        // Блокировка нажати пробела   
        private void TBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space has to be blocked here, because WPF text boxes do not report it through
            // PreviewTextInput, so the regex filter never sees it.
            if (e.Key == Key.Space) e.Handled = true;
        }

        // Контроллер изменений введеных значений
        private void TBox_CheckChanges(object sender, KeyEventArgs e)
        {
            // Если значения изменились - подсвечиваем рамку поля жёлтым
            string temp = "";
            // Chooses the baseline by box name; an unknown name leaves it empty, so any text in
            // that box counts as changed.
            switch ((sender as TextBox).Name)
            {
                case "TBox_Calb_1":
                    temp = TBox_Calb_1_orig;
                    break;
                case "TBox_Calb_2":
                    temp = TBox_Calb_2_orig;
                    break;
                case "TBox_Calb_3":
                    temp = TBox_Calb_3_orig;
                    break;
                case "TBox_Calb_4":
                    temp = TBox_Calb_4_orig;
                    break;
                case "TBox_Calb_5":
                    temp = TBox_Calb_5_orig;
                    break;
                case "TBox_Calb_6":
                    temp = TBox_Calb_6_orig;
                    break;
                default:
                    break;
            }
            // The test compares strings, not numbers. For a baseline of "50.0", typing "55.0"
            // highlights the box and retyping "50.0" clears it, but "50" also highlights even
            // though the value is the same.
            if ((sender as TextBox).Text != temp)
            {
                (sender as TextBox).Style = FindResource("TextBox_ChangedSettingsCenter") as Style;
            }
            else
            {
                (sender as TextBox).Style = FindResource("TextBox_CoefTable") as Style;
            }
        }

        #endregion
    }
}
