/*
 * Runs a WPF window that reads the event archive of the device shared from MainWindow and shows it
 * in a data grid with date filtering. It can also save the archive to PDF or CSV, load it from
 * CSV, and edit the archive recording settings. Each read button sets ArchiveRead and starts
 * ReadArchive on a worker thread, which works out the record count from freshly read device info,
 * asks the device to read, polls progress and rebinds the grid through Dispatcher.Invoke. Saving a
 * PDF and writing settings follow the same pattern: handlers on the UI thread check or parse
 * input, then a worker thread drives the device and posts progress back to the UI thread. The
 * device object owns the record list, so every view refresh rebinds dGrid.ItemsSource to
 * pg.Archive_GetRecordsList(). Window_Loaded has to run first, because it fills the text box
 * arrays that DisplayArchiveSettings indexes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Text.RegularExpressions;


namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для Archive.xaml
    /// </summary>
    public partial class Archive : Window
    {
        #region переменные

        /// <summary>
        /// Worker thread of the latest archive read started by a read button or by ReadRecords;
        /// each start replaces it.
        /// </summary>
        private Thread Thread_ReadArchive;

        /// <summary>
        /// Device shared with the main window. Records, device info, sensors and access level are
        /// all read through it, from both the UI thread and the worker threads.
        /// </summary>
        private IXRIVIO_426 pg = MainWindow.device;

        /// <summary>
        /// Captions placed in TextBlock_Reading while a long operation is running.
        /// </summary>
        private readonly string SavingFile_str = "Сохранение ...";
        private readonly string ReadingArc_str = "Чтение архива ...";
        private readonly string WritingSettings_str = "Запись настроек ...";
        private readonly string ReadingSettings_str = "Чтение настроек ...";
        /// <summary>
        /// Window_Loaded creates this folder relative to the current directory, while the save
        /// methods look for it under the application base directory.
        /// </summary>
        private readonly string folderName = "Archive";

        /// <summary>
        /// Window_Loaded fills these so that index i (0..5) holds the delta and delta-period boxes
        /// of sensor i.
        /// </summary>
        private TextBox[] TBoxes_Delta = new TextBox[6];
        private TextBox[] TBoxes_DeltaPeriod = new TextBox[6];

        private bool ENG = false;

        /// <summary>
        /// Record count used by the ArchiveReadID mode, set by ReadRecords from TBox_CountRec; the
        /// start value 65535 is the largest ushort.
        /// </summary>
        private ushort ArchiveCountRec = 65535;

        /// <summary>
        /// Decides how ReadArchive computes the count to request; each read entry point sets it
        /// before starting the thread.
        /// </summary>
        private ArchiveReadAction ArchiveRead = ArchiveReadAction.ArchiveReadAll;

        /// <summary>
        /// Each pattern matches any run of characters outside the allowed set, so a match means the
        /// typed text is rejected.
        /// </summary>
        private readonly Regex Regex_DigitsOnly = new Regex(@"[^0-9]+");
        private readonly Regex Regex_DigitsAndDots = new Regex(@"[^0-9.]+");

        #endregion

        #region Методы

        public Archive()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window closes in every case, whether or not an archive read thread is still running.
        /// </summary>
        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            if (Thread_ReadArchive != null)
                if (!Thread_ReadArchive.IsAlive)//Процесс чтения архива завершен
                    Close();
            //Недавно получен архив или процесс начал работу 
            Close();
        }

        /// <summary>
        /// Lets the window be dragged by its border; DragMove is only valid while the left button
        /// is down.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            #region Доступность элементов интерфейса в зависимости от режима доступа 

            // User level may not save CSV. Any level other than Service also loses the settings
            // group and the last-record labels, and the left column shrinks to 180 so the hidden
            // group takes no space.
            if (pg.DynamicValues.AccessLevel == (int)IXRIVIO_426.AccessLevels._User)//Запрет сохранения полного архива для нижнего уровня доступа
            {
                Btn_SaveToXls.Visibility = Visibility.Hidden;
            }

            if (pg.DynamicValues.AccessLevel != (int)IXRIVIO_426.AccessLevels._Service)
            {
                Label_LastRec.Visibility = Visibility.Hidden;
                Label_LastRecNum.Visibility = Visibility.Hidden;
                GBox_Settings.Visibility = Visibility.Hidden;
                Column_Left.Width = new GridLength(180);//Скрытие столбца для показа настроек
            }

            #endregion

            // Device info is read here because the labels below use NewRecords, CountRecord and
            // LastRecNumber.
            pg.Read_DeviceInfo();
            this.DataContext = this;
            #region Связывание dGrid и pg.Archive_GetRecordsList()
            dGrid.ItemsSource = pg.Archive_GetRecordsList();
            #endregion
            #region Надпись на кнопках отображения новых записей и записей архива
            // Both counts are capped by LastRecNumber: with NewRecords 50 and LastRecNumber 30,
            // NewRec is 30. ReadArchive and Btn_UpdateInfo_Click repeat the same cap.
            ushort NewRec = (pg.DeviceInfo.NewRecords > pg.DeviceInfo.LastRecNumber) ? (ushort)pg.DeviceInfo.LastRecNumber : pg.DeviceInfo.NewRecords;
            ushort AllRec = (pg.DeviceInfo.CountRecord > pg.DeviceInfo.LastRecNumber) ? (ushort)pg.DeviceInfo.LastRecNumber : pg.DeviceInfo.CountRecord;
            Label_RecNumTotal.Content = AllRec;
            Label_NewRecords.Content = NewRec;
            Label_LastRecNum.Content = pg.DeviceInfo.LastRecNumber.ToString();
            Btn_ReadNewRecords.Content = "Считать новые " + System.Environment.NewLine + NewRec.ToString() + " записей";
            Btn_ReadAllRecords.Content = "Считать весь архив " + System.Environment.NewLine + AllRec.ToString() + " записей";
            #endregion
            // Puts the event and status descriptions from IXRIVIO_426 into the help box, one after
            // the other.
            RBox_Descriptor.Document.Blocks.Add(new Paragraph(new Run(IXRIVIO_426.eventsDescription + System.Environment.NewLine + IXRIVIO_426.statusDescription)));

            // A failure to create the folder is ignored here; the save methods try again with
            // their own path.
            try
            {
                if (!Directory.Exists(folderName))
                    Directory.CreateDirectory(folderName);
            }
            catch(Exception ex)
            { /*Сообщение здесь выдавать не нужно*/}

            #region Инициализация массивов дельт, дельт периодов и периодов
            // These arrays have to be filled before DisplayArchiveSettings runs, because its loop
            // indexes them.
            TBoxes_Delta[0] = TBox_Delta1;
            TBoxes_Delta[1] = TBox_Delta2;
            TBoxes_Delta[2] = TBox_Delta3;
            TBoxes_Delta[3] = TBox_Delta4;
            TBoxes_Delta[4] = TBox_Delta5;
            TBoxes_Delta[5] = TBox_Delta6;
            TBoxes_DeltaPeriod[0] = TBox_DeltaPeriod1;
            TBoxes_DeltaPeriod[1] = TBox_DeltaPeriod2;
            TBoxes_DeltaPeriod[2] = TBox_DeltaPeriod3;
            TBoxes_DeltaPeriod[3] = TBox_DeltaPeriod4;
            TBoxes_DeltaPeriod[4] = TBox_DeltaPeriod5;
            TBoxes_DeltaPeriod[5] = TBox_DeltaPeriod6;
            #endregion

            DisplayArchiveSettings();
        }

        /// <summary>
        /// Fills the settings panel from the sensor data already held by pg, without reading the
        /// device. WriteSettings calls it after rereading the sensors, so the panel then shows what
        /// the device holds.
        /// </summary>
        private void DisplayArchiveSettings()
        {
            #region Отображение настроек сенсоров
            Label_Delta1.Content = ("Δ " + pg.Sensors[0].GasFormula + ", " + pg.Sensors[0].UnitsView);
            Label_Delta2.Content = ("Δ " + pg.Sensors[1].GasFormula + ", " + pg.Sensors[1].UnitsView);
            Label_Delta3.Content = ("Δ " + pg.Sensors[2].GasFormula + ", " + pg.Sensors[2].UnitsView);
            Label_Delta4.Content = ("Δ " + pg.Sensors[3].GasFormula + ", " + pg.Sensors[3].UnitsView);
            Label_Delta5.Content = ("Δ " + pg.Sensors[4].GasFormula + ", " + pg.Sensors[4].UnitsView);
            Label_Delta6.Content = ("Δ " + pg.Sensors[5].GasFormula + ", " + pg.Sensors[5].UnitsView);
            Label_PeriodDelta1.Content = ("Период Δ " + pg.Sensors[0].GasFormula + ", c");
            Label_PeriodDelta2.Content = ("Период Δ " + pg.Sensors[1].GasFormula + ", c");
            Label_PeriodDelta3.Content = ("Период Δ " + pg.Sensors[2].GasFormula + ", c");
            Label_PeriodDelta4.Content = ("Период Δ " + pg.Sensors[3].GasFormula + ", c");
            Label_PeriodDelta5.Content = ("Период Δ " + pg.Sensors[4].GasFormula + ", c");
            Label_PeriodDelta6.Content = ("Период Δ " + pg.Sensors[5].GasFormula + ", c");
            TBox_Period.Text = pg.DeviceInfo.Period.ToString();
            // The format for sensor 0 is fetched before the loop. Each iteration then fetches the
            // format for the next sensor, and after the last sensor (i = 5) the format is set to
            // an empty string.
            string format = MainWindow.GetStringFormat((byte)pg.Sensors[0].Registers.discr_view);
            for (int i = 0; i < 6; i++)
            {
                // A disabled sensor shows "--" for its period but still shows its delta.
                TBoxes_DeltaPeriod[i].Text = (pg.Sensors[i].IsEnabled) ? pg.Sensors[i].Registers.DeltaPeriod.ToString() : "--";
                // Delta is stored as raw float bits in a UInt32. The comma is replaced by a dot so
                // the text matches what NumberValidationTextBox accepts and what
                // Btn_WriteSettings_Click parses with the invariant culture.
                TBoxes_Delta[i].Text = string.Format(format, Uint32ToFloat(pg.Sensors[i].Registers.Delta)).Replace(',', '.');
                format = (i > 4) ? "" : MainWindow.GetStringFormat((byte)pg.Sensors[i + 1].Registers.discr_view);
            }
            // Each sensor's labels and boxes follow that sensor's IsEnabled flag.
            Label_Delta1.IsEnabled = Label_PeriodDelta1.IsEnabled = TBox_Delta1.IsEnabled = TBox_DeltaPeriod1.IsEnabled = pg.Sensors[0].IsEnabled;
            Label_Delta2.IsEnabled = Label_PeriodDelta2.IsEnabled = TBox_Delta2.IsEnabled = TBox_DeltaPeriod2.IsEnabled = pg.Sensors[1].IsEnabled;
            Label_Delta3.IsEnabled = Label_PeriodDelta3.IsEnabled = TBox_Delta3.IsEnabled = TBox_DeltaPeriod3.IsEnabled = pg.Sensors[2].IsEnabled;
            Label_Delta4.IsEnabled = Label_PeriodDelta4.IsEnabled = TBox_Delta4.IsEnabled = TBox_DeltaPeriod4.IsEnabled = pg.Sensors[3].IsEnabled;
            Label_Delta5.IsEnabled = Label_PeriodDelta5.IsEnabled = TBox_Delta5.IsEnabled = TBox_DeltaPeriod5.IsEnabled = pg.Sensors[4].IsEnabled;
            Label_Delta6.IsEnabled = Label_PeriodDelta6.IsEnabled = TBox_Delta6.IsEnabled = TBox_DeltaPeriod6.IsEnabled = pg.Sensors[5].IsEnabled;
            #endregion
        }

        /// <summary>
        /// Reinterprets the 32 bits as an IEEE 754 single rather than converting the number:
        /// 0x3F800000 gives 1.0f, while a cast would give 1065353216. GetBytes and ToSingle use the
        /// same machine byte order, so the two steps match.
        /// </summary>
        public static float Uint32ToFloat(UInt32 val_32)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(val_32), 0);
        }

        /// <summary>
        /// Switches between maximized and normal and swaps the button image to match; the minimized
        /// state is left unchanged.
        /// </summary>
        private void Btn_max_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                Btn_max.Content = this.FindResource("Maximize_img");
            }
            else
                if (this.WindowState == WindowState.Normal)
                {
                    this.WindowState = WindowState.Maximized;
                    Btn_max.Content = this.FindResource("Restore_img");
                }
        }

        /// <summary>
        /// Rebuilds the grid filter from both date pickers whenever either one changes. The lambdas
        /// read the pickers each time they run, so they always use the current dates.
        /// </summary>
        private void MakeDateFilter(object sender, SelectionChangedEventArgs e)
        {
            #region Создание предиката для фильтрации по дате
            Predicate<object> predicate;
            if (dateFromFilter.SelectedDate != null)//Задаём фильтр "С"
            {
                if (dateToFilter.SelectedDate != null)//Задаём фильтр "С" и "ДО"
                {
                    // The To date is moved one day later so records on the To day itself pass: a
                    // record at 15:00 on that day lies before midnight of the next day. Record
                    // DateTime strings must be in dd.MM.yyyy HH:mm:ss form, or ParseExact throws.
                    predicate = (object x) => (DateTime.ParseExact(((IXRIVIO_426.ArchiveRecord)(x)).DateTime, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) <= dateToFilter.SelectedDate.Value.AddDays(1))
                         && (DateTime.ParseExact(((IXRIVIO_426.ArchiveRecord)(x)).DateTime, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) >= dateFromFilter.SelectedDate);
                }
                else//Задаём фильтр "С", но не задаём фильтр "ДО"
                {
                    predicate = (object x) => (DateTime.ParseExact(((IXRIVIO_426.ArchiveRecord)(x)).DateTime, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) >= dateFromFilter.SelectedDate);//"С" и без "ДО"
                }
            }
            else
            {
                if (dateToFilter.SelectedDate != null)//Задаём фильтр "ДО", но не задаём фильтр "С"
                {
                    predicate = (object x) => (DateTime.ParseExact(((IXRIVIO_426.ArchiveRecord)(x)).DateTime, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) <= dateToFilter.SelectedDate.Value.AddDays(1));//без "С" и "ДО"
                }
                else//ни "С", ни "ДО" не задаём
                {
                    // A null filter shows every record.
                    predicate = null;
                }
            }
            #endregion

            dGrid.Items.Filter = predicate;
        }

        /// <summary>
        /// Appends one line at the end of the event log and scrolls to it. Any exception is
        /// swallowed, so logging never interrupts the caller.
        /// </summary>
        private void AddToLog(string val)
        {
            try
            {
                TextRange tr = new TextRange(RBox_EventLog.Document.ContentEnd, RBox_EventLog.Document.ContentEnd);
                tr.Text = val + "\n";
                RBox_EventLog.ScrollToEnd();
            }
            catch { }
        }

        /// <summary>
        /// Body of the worker thread started by Btn_SaveToPdf_Click. Every UI access, including the
        /// save dialog, goes through Dispatcher.Invoke because the window's controls belong to the
        /// UI thread.
        /// </summary>
        private void SavePdf()
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                TextBlock_Reading.Text = SavingFile_str;
                Label_Reading.Visibility = Visibility.Visible;
                ProgressBar_Connecting.Value = 0;
                ProgressBar_Connecting.Visibility = Visibility.Visible;
            }));

            // The default name is the serial number plus the current time to the minute, in the
            // form SN_yyyy_MM_dd_HH_mm.PDF.
            string FileName = pg.DeviceInfo.SN.ToString() + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm") + ".PDF";
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\" + folderName;
            string path_forInitial = AppDomain.CurrentDomain.BaseDirectory;

            // An access-denied error is ignored silently and other errors are shown. In both cases
            // the dialog starts in the base directory if the folder does not exist.
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
            catch (UnauthorizedAccessException ex)
            { }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            if (Directory.Exists(path))
                path_forInitial += folderName;

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog()
            {
                FileName = FileName,
                InitialDirectory = path_forInitial,
                Filter = ".pdf|*.pdf"
            };

            // ShowDialog returns bool?, and only an explicit false (cancel) hides the progress UI
            // and ends here.
            if (this.Dispatcher.Invoke(() => dlg.ShowDialog(this)) == false)//Выбор места сохранения
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    Label_Reading.Visibility = Visibility.Hidden;
                    ProgressBar_Connecting.Visibility = Visibility.Collapsed;
                }));
                return;
            }
            else
            {
                // Archive_SavePdf starts the save, and the loop below polls until it finishes,
                // scaling saved records to the bar. For example, 50 of 200 rows with Maximum 100
                // gives 50. Btn_SaveToPdf_Click starts this thread only when dGrid.Items.Count is
                // above zero.
                pg.Archive_SavePdf(dlg.FileName);
                while (pg.Archive_SavePdfInProcess())
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        ProgressBar_Connecting.Value = (pg.Archive_GetSavedRecordsNumber() * ProgressBar_Connecting.Maximum) / dGrid.Items.Count;
                    }));
                }

                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    Label_Reading.Visibility = Visibility.Collapsed;
                    ProgressBar_Connecting.Visibility = Visibility.Collapsed;
                    // SavePdfError is checked once the loop has ended, and a non-null error is
                    // shown to the user.
                    if (pg.SavePdfError != null)
                        MessageBox.Show(pg.SavePdfError.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }));
            }
        }

        /// <summary>
        /// Loads records from a CSV file into the device's list. The result text from pg.ReadCSV is
        /// logged on both success and failure, and the grid is rebound either way.
        /// </summary>
        private void ReadCSV()
        {
            Microsoft.Win32.OpenFileDialog openCsvFile = new Microsoft.Win32.OpenFileDialog();
            openCsvFile.Filter = ".csv|*.csv";

            if (openCsvFile.ShowDialog() == true)
            {
                string str;
                if (!pg.ReadCSV(openCsvFile.FileName, out str))
                    MessageBox.Show(str, "", MessageBoxButton.OK, MessageBoxImage.Error);

                RefreshItemsSource();
                AddToLog(str);
            }
        }

        /// <summary>
        /// Clears both date pickers and the event selection, then removes any filter directly.
        /// </summary>
        private void Btn_ClearFilter_Click(object sender, RoutedEventArgs e)
        {
            CBox_Events.SelectedItem = null;
            dateFromFilter.SelectedDate = null;
            dateToFilter.SelectedDate = null;
            dGrid.Items.Filter = null;
        }

        private void Btn_ReadFromFile_Click(object sender, RoutedEventArgs e)
        {
            ReadCSV();
        }

        /// <summary>
        /// Empties the device's record list. Setting ItemsSource to null first makes the rebind in
        /// RefreshItemsSource a real change of source.
        /// </summary>
        private void Btn_ClearDatagrid_Click(object sender, RoutedEventArgs e)
        {
            pg.Archive_ClearRecordsList();
            dGrid.ItemsSource = null;
            RefreshItemsSource();
            AddToLog("Таблица очищена");
        }

        /// <summary>
        /// Rebinds the grid to the device's current list, then refreshes both the items and the
        /// default collection view so filtering and sorting apply to the new content.
        /// </summary>
        private void RefreshItemsSource()
        {
            dGrid.ItemsSource = pg.Archive_GetRecordsList();
            dGrid.Items.Refresh();
            dGrid.UpdateLayout();
            CollectionViewSource.GetDefaultView(dGrid.ItemsSource).Refresh();
        }

        /// <summary>
        /// Shows the progress UI at once, and starts SavePdf on a new thread only when the grid
        /// view has rows.
        /// </summary>
        private void Btn_SaveToPdf_Click(object sender, RoutedEventArgs e)
        {
            TextBlock_Reading.Text = SavingFile_str;
            Label_Reading.Visibility = Visibility.Visible;
            ProgressBar_Connecting.Value = 0;
            ProgressBar_Connecting.Visibility = Visibility.Visible;

            #region Сохранение pdf
            if (dGrid.Items.Count > 0)
            {
                Thread myThread = new Thread(new ThreadStart(SavePdf));
                myThread.Start();
            }
            else
            {
                Label_Reading.Visibility = Visibility.Hidden;
                MessageBox.Show("Данные для сохранения отсутствуют\nСчитайте архив", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion
        }

        /// <summary>
        /// CSV export needs the Service level. The level is reread from the device, and if it is
        /// lower a Password dialog opens at the mouse position. Export goes on only if the level is
        /// Service once the dialog closes.
        /// </summary>
        private void Btn_SaveToXls_Click(object sender, RoutedEventArgs e)
        {
            pg.ReadAccessLevel();
            if (pg.DynamicValues.AccessLevel != (int)IXRIVIO_426.AccessLevels._Service)
            {
                Password PassW = new Password();
                System.Windows.Point mousePosition = System.Windows.Input.Mouse.GetPosition(this);
                System.Windows.Point point = this.PointToScreen(mousePosition);
                PassW.Left = point.X;
                PassW.Top = point.Y;

                PassW.ShowDialog();
                if (pg.DynamicValues.AccessLevel != (int)IXRIVIO_426.AccessLevels._Service) { return; }
            }

            #region Сохранение csv
            if (dGrid.Items.Count > 0)
            {
                TextBlock_Reading.Text = SavingFile_str;
                Label_Reading.Visibility = Visibility.Visible;

                string path = AppDomain.CurrentDomain.BaseDirectory + "\\" + folderName;
                string path_forInitial = AppDomain.CurrentDomain.BaseDirectory;

                try
                {
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                }
                catch (UnauthorizedAccessException ex)
                { }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                if (Directory.Exists(path))
                    path_forInitial += folderName;

                // The default CSV name is the serial number plus the current date, with no time
                // part.
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog()
                {
                    InitialDirectory = path_forInitial,
                    FileName = pg.DeviceInfo.SN.ToString() + "_" + DateTime.Now.ToString("yyyy_MM_dd"),
                    Filter = ".csv|*.csv"
                };

                if (dlg.ShowDialog() == true)
                {
                    string str;
                    // SaveCSV returns its result text through str in both outcomes; a failure is
                    // also shown in a message box.
                    if (!pg.SaveCSV(dlg.FileName, out str))
                    {
                        MessageBox.Show(str, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    AddToLog(str);
                }

                Label_Reading.Visibility = Visibility.Hidden;
            }
            else
                MessageBox.Show("Нет записей для сохранения\nСчитайте архив", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            #endregion
        }

        private void Btn_ClearLog_Click(object sender, RoutedEventArgs e)
        {
            RBox_EventLog.Document.Blocks.Clear();
            AddToLog("Журнал очищен\n");
        }

        /// <summary>
        /// Each read button sets the mode first, then starts ReadArchive on a new thread, which
        /// reads ArchiveRead.
        /// </summary>
        private void Btn_ReadAllRecords_Click(object sender, RoutedEventArgs e)
        {
            ArchiveRead = ArchiveReadAction.ArchiveReadAll;
            Thread_ReadArchive = new Thread(new ThreadStart(ReadArchive));
            Thread_ReadArchive.Start();
        }

        private void Btn_ReadNewRecords_Click(object sender, RoutedEventArgs e)
        {
            ArchiveRead = ArchiveReadAction.ArchiveReadNew;
            Thread_ReadArchive = new Thread(new ThreadStart(ReadArchive));
            Thread_ReadArchive.Start();
        }

        private void Btn_ReadRecordsID_Click(object sender, RoutedEventArgs e)
        {
            ReadRecords();
        }

        /// <summary>
        /// Takes the requested count from TBox_CountRec and caps it at what the device holds, then
        /// shows the capped value in the box. For example, 500 with CountRecord 300 and
        /// LastRecNumber 200 gives 200. Empty, non-numeric or over-65535 text makes
        /// Convert.ToUInt16 throw, which is shown, and the read stops.
        /// </summary>
        private void ReadRecords()
        {
            ArchiveRead = ArchiveReadAction.ArchiveReadID;

            try
            {
                ArchiveCountRec = Convert.ToUInt16(TBox_CountRec.Text);

                if (ArchiveCountRec > pg.DeviceInfo.CountRecord)
                    ArchiveCountRec = pg.DeviceInfo.CountRecord;
                if (ArchiveCountRec > pg.DeviceInfo.LastRecNumber)
                    ArchiveCountRec = (UInt16)pg.DeviceInfo.LastRecNumber;

                TBox_CountRec.Text = ArchiveCountRec.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // In demo mode the grid is filled with generated records on the UI thread, and no
            // device read or thread is started.
            if (MainWindow.DemoMode)
            {
                dGrid.ItemsSource = pg.Demo_InitArchiveRecords(ArchiveCountRec);
                dGrid.Items.Refresh();
                Label_Reading.Visibility = Visibility.Hidden;
            }
            else
            {
                Thread_ReadArchive = new Thread(new ThreadStart(ReadArchive));
                Thread_ReadArchive.Start();
            }
        }

        #region CreateListByExample
        /// <summary>
        /// Returns an empty List&lt;T&gt; whose T is inferred from the argument, so a typed list
        /// can be made even for an anonymous type; only the argument's type matters.
        /// </summary>
        private static List<T> CreateListByExample<T>(T obj)
        {
            return new List<T>();
        }
        #endregion

        /// <summary>
        /// Serializable container holding a record list together with the device serial number and
        /// the last record number.
        /// </summary>
        [Serializable]
        public class FullArchive
        {
            public List<IXRIVIO_426.ArchiveRecord> records;
            public UInt32 deviceSerialNumber;
            public UInt32 lastNumber;

            public FullArchive()
            {
                records = new List<IXRIVIO_426.ArchiveRecord>();
                deviceSerialNumber = new UInt32();
                lastNumber = new UInt32();
            }
        }

        /// <summary>
        /// ArchiveReadAll requests every stored record, ArchiveReadNew the device's new-record
        /// count, and ArchiveReadID the count taken from TBox_CountRec.
        /// </summary>
        private enum ArchiveReadAction
        {
            ArchiveReadAll,
            ArchiveReadNew,
            ArchiveReadID
        };

        /// <summary>
        /// Worker-thread body: shows progress, rereads device info, picks the count for the mode,
        /// asks the device to read, polls until the read is done and rebinds the grid. If device
        /// info cannot be read, it hides the progress UI and stops without reading.
        /// </summary>
        private void ReadArchive()
        {
            // Starts from the value set by ReadRecords; only the All and New modes overwrite it
            // below.
            uint countRec = ArchiveCountRec;

            this.Dispatcher.Invoke(new System.Action(() =>
            {
                Label_Reading.Visibility = Visibility.Visible;
                TextBlock_Reading.Text = ReadingArc_str;
                ProgressBar_Connecting.Value = 0;
                ProgressBar_Connecting.Visibility = Visibility.Visible;
                for (int i = 0; i < 5; i++)
                {
                    ProgressBar_Connecting.Value += 20;
                }
                dGrid.Items.Refresh();
            }));

            if (pg.Read_DeviceInfo() != 0)//Проблемы со связью
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    dGrid.Items.Refresh();
                    Label_Reading.Visibility = Visibility.Hidden;
                }));
            }
            else
            {
                #region Количество записей, доступное для считывания
                ushort NewRec = (pg.DeviceInfo.NewRecords > pg.DeviceInfo.LastRecNumber) ? (ushort)pg.DeviceInfo.LastRecNumber : pg.DeviceInfo.NewRecords;
                ushort AllRec = (pg.DeviceInfo.CountRecord > pg.DeviceInfo.LastRecNumber) ? (ushort)pg.DeviceInfo.LastRecNumber : pg.DeviceInfo.CountRecord;
                #endregion
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    Label_LastRecNum.Content = pg.DeviceInfo.LastRecNumber.ToString();
                    Label_NewRecords.Content = NewRec.ToString();
                    Label_RecNumTotal.Content = AllRec.ToString();
                    Btn_ReadNewRecords.Content = "Считать новые " + NewRec.ToString() + " записей";
                    Btn_ReadAllRecords.Content = "Считать весь архив " + System.Environment.NewLine + AllRec.ToString() + " записей";
                }));
                #region Ограничение количества запрашиваемых записей исходя из количества полученных с устройства + проверка на переполнение памяти
                // All mode uses the stored count capped by LastRecNumber and writes it back to
                // TBox_CountRec, so a later ReadRecords starts from it.
                if (ArchiveRead == ArchiveReadAction.ArchiveReadAll)
                {
                    countRec = (pg.DeviceInfo.CountRecord > pg.DeviceInfo.LastRecNumber) ? pg.DeviceInfo.LastRecNumber : (uint)pg.DeviceInfo.CountRecord;
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        TBox_CountRec.Text = countRec.ToString();
                    }));
                }
                else if (ArchiveRead == ArchiveReadAction.ArchiveReadNew)
                {
                    // New mode uses the stored count when NewRecords is larger than CountRecord,
                    // and NewRecords otherwise; each is capped by LastRecNumber. For example,
                    // NewRecords 500, CountRecord 300 and LastRecNumber 400 give 300.
                    if (pg.DeviceInfo.NewRecords > pg.DeviceInfo.CountRecord)
                        countRec = (pg.DeviceInfo.CountRecord > pg.DeviceInfo.LastRecNumber) ? pg.DeviceInfo.LastRecNumber : (uint)pg.DeviceInfo.CountRecord;
                    else
                        countRec = (pg.DeviceInfo.NewRecords > pg.DeviceInfo.LastRecNumber) ? pg.DeviceInfo.LastRecNumber : pg.DeviceInfo.NewRecords;
                }
                #endregion

                // Archive_Read returns 0 when the read has started, and only then is progress
                // polled.
                int read = pg.Archive_Read(countRec);
                if (read == 0)
                {
                    // Progress assumes 40 bytes per record: 10 records expect 400 bytes, so 200
                    // bytes received gives 50. Math.Max keeps the divisor at least 1 when the
                    // count is 0.
                    int bytesCountExpected = 40 * (int)countRec;
                    while (pg.Archive_ReadingInProcess())//Процесс чтения архива устройства
                    {
                        // Polls every 200 ms.
                        Thread.Sleep(200);
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            ProgressBar_Connecting.Value = ((pg.Archive_GetBytesReceived() * 100) / Math.Max(bytesCountExpected, 1));
                        }));
                    }
                }

                // Once the list holds at least NewRecords records, the device's new-record counter
                // is reset and device info is reread, so the labels below show the reset counter.
                if (pg.Archive_GetRecordsList().Count >= pg.DeviceInfo.NewRecords)
                {
                    pg.Archive_NullifyNewRecCounter();
                    pg.Read_DeviceInfo();
                }
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    dGrid.ItemsSource = pg.Archive_GetRecordsList();
                    dGrid.Items.Refresh();
                    Label_Reading.Visibility = Visibility.Hidden;
                    // The save buttons appear once there are rows; the CSV button stays hidden at
                    // User level.
                    if (dGrid.Items.Count > 0)
                    {
                        Btn_SaveToPdf.Visibility = Visibility.Visible;
                        if (pg.DynamicValues.AccessLevel != (int)IXRIVIO_426.AccessLevels._User)
                            Btn_SaveToXls.Visibility = Visibility.Visible;
                    }
                    NewRec = (pg.DeviceInfo.NewRecords > pg.DeviceInfo.LastRecNumber) ? (ushort)pg.DeviceInfo.LastRecNumber : pg.DeviceInfo.NewRecords;
                    AllRec = (pg.DeviceInfo.CountRecord > pg.DeviceInfo.LastRecNumber) ? (ushort)pg.DeviceInfo.LastRecNumber : pg.DeviceInfo.CountRecord;
                    Label_LastRecNum.Content = pg.DeviceInfo.LastRecNumber.ToString();
                    Label_NewRecords.Content = NewRec.ToString();
                    Label_RecNumTotal.Content = AllRec.ToString();
                    Btn_ReadNewRecords.Content = "Считать новые " + System.Environment.NewLine + NewRec.ToString() + " записей";
                    Btn_ReadAllRecords.Content = "Считать весь архив " + System.Environment.NewLine + AllRec.ToString() + " записей";
                    AddToLog("Получено " + dGrid.Items.Count.ToString() + " записей.");
                }));
            }
        }

        /// <summary>
        /// Runs before typed text reaches a box. The count box and any box whose name contains
        /// Period accept digits only, and the rest accept digits and dots. Typing 'a' into a delta
        /// box matches [^0-9.]+, so Handled is true and the character is dropped.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            #region Определяем, над каким текстовым полем происходит действие

            var regex = Regex_DigitsAndDots;

            if (((TextBox)sender).Name == "TBox_CountRec")
            {//Буфер считываемых записей архива
                regex = Regex_DigitsOnly;
            }
            else if (((TextBox)sender).Name.Contains("Period"))//Если работаем с периодами
            {//Периоды
                regex = Regex_DigitsOnly;
            }
            #endregion

            e.Handled = regex.IsMatch(e.Text);
            // A second dot is rejected when the box already contains one, so 1.5 cannot become
            // 1.5.2.
            if (((TextBox)sender).Text.Contains(".") && e.Text.Contains("."))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rereads device info on the UI thread and refreshes the counts and button captions, with
        /// the same LastRecNumber cap as Window_Loaded.
        /// </summary>
        private void Btn_UpdateInfo_Click(object sender, RoutedEventArgs e)
        {
            pg.Read_DeviceInfo();
            ushort NewRec = (pg.DeviceInfo.NewRecords > pg.DeviceInfo.LastRecNumber) ? (ushort)pg.DeviceInfo.LastRecNumber : pg.DeviceInfo.NewRecords;
            ushort AllRec = (pg.DeviceInfo.CountRecord > pg.DeviceInfo.LastRecNumber) ? (ushort)pg.DeviceInfo.LastRecNumber : pg.DeviceInfo.CountRecord;
            Label_RecNumTotal.Content = AllRec.ToString();
            Label_NewRecords.Content = NewRec.ToString();
            Label_LastRecNum.Content = pg.DeviceInfo.LastRecNumber.ToString();
            Btn_ReadNewRecords.Content = "Считать новые " + System.Environment.NewLine + NewRec.ToString() + " записей";
            Btn_ReadAllRecords.Content = "Считать весь архив " + System.Environment.NewLine + AllRec.ToString() + " записей";
        }

        /// <summary>
        /// Pressing Enter in the count box starts the same read as the ID button.
        /// </summary>
        private void TBox_CountRec_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ReadRecords();
        }

        /// <summary>
        /// Record properties named by a single digit 1 to 6 hold values for sensors 0 to 5. Their
        /// columns get the gas formula and units as header, and are collapsed when the sensor is
        /// disabled. Any other one-character name keeps its default header.
        /// </summary>
        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            var descriptor = e.PropertyDescriptor as System.ComponentModel.PropertyDescriptor;
            if (descriptor != null)
            {
                if (descriptor.DisplayName.Length == 1)
                {
                    switch (descriptor.DisplayName)
                    {
                        case "1":
                            {
                                e.Column.Header = pg.Sensors[0].GasFormula + ", " + pg.Sensors[0].UnitsView;
                                if (!pg.Sensors[0].IsEnabled)
                                    e.Column.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "2":
                            {
                                e.Column.Header = pg.Sensors[1].GasFormula + ", " + pg.Sensors[1].UnitsView;
                                if (!pg.Sensors[1].IsEnabled)
                                    e.Column.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "3":
                            {
                                e.Column.Header = pg.Sensors[2].GasFormula + ", " + pg.Sensors[2].UnitsView;
                                if (!pg.Sensors[2].IsEnabled)
                                    e.Column.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "4":
                            {
                                e.Column.Header = pg.Sensors[3].GasFormula + ", " + pg.Sensors[3].UnitsView;
                                if (!pg.Sensors[3].IsEnabled)
                                    e.Column.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "5":
                            {
                                e.Column.Header = pg.Sensors[4].GasFormula + ", " + pg.Sensors[4].UnitsView;
                                if (!pg.Sensors[4].IsEnabled)
                                    e.Column.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case "6":
                            {
                                e.Column.Header = pg.Sensors[5].GasFormula + ", " + pg.Sensors[5].UnitsView;
                                if (!pg.Sensors[5].IsEnabled)
                                    e.Column.Visibility = Visibility.Collapsed;
                                break;
                            }
                        default:
                            { break; }
                    }
                }
                else
                {
                    // Longer property names use their display name as the header.
                    e.Column.Header = descriptor.DisplayName ?? descriptor.Name;
                }
            }
        }

        /// <summary>
        /// Запрет на вставку символов из буфера обмена
        /// </summary>
        private void ProhibitPaste(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
                e.Handled = true;
        }

        /// <summary>
        /// Запрет ввода символа "Пробел"
        /// </summary>
        private void TBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void TBox_CheckChanges(object sender, KeyEventArgs e)
        {
        }

        private void Btn_ReadSettings_Click(object sender, RoutedEventArgs e)
        {
            DisplayArchiveSettings();
        }        

        /// <summary>
        /// Parses every input on the UI thread before WriteSettings starts; any parse error is
        /// shown and nothing more is written. The period is written to the device once here, and
        /// only after that succeeds are the values copied into period, deltas and deltaPeriods for
        /// the worker thread.
        /// </summary>
        private void Btn_WriteSettings_Click(object sender, RoutedEventArgs e)
        {
            int err;
            try
            {
                err = (pg.Archive_WritePeriod(Convert.ToUInt16(TBox_Period.Text)));
                if (err != 0)
                {
                    MessageBox.Show("Не удалось записать настройки");
                    return;
                }
                else
                {
                    period = Convert.ToUInt16(TBox_Period.Text);
                }

                for (int i = 0; i < 6; i++)
                {
                    if (pg.Sensors[i].IsEnabled)
                    {
                        // Commas become dots and the invariant culture is used, so 0,5 and 0.5
                        // both give 0.5f. Disabled sensors keep their earlier array entries, which
                        // WriteSettings skips.
                        deltas[i] = Convert.ToSingle(TBoxes_Delta[i].Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                        deltaPeriods[i] = Convert.ToUInt16(TBoxes_DeltaPeriod[i].Text);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            Thread myThread = new Thread(new ThreadStart(WriteSettings));
            myThread.Start();


        }

        /// <summary>
        /// Values passed from Btn_WriteSettings_Click to the WriteSettings thread; index i belongs
        /// to sensor i.
        /// </summary>
        private ushort period = 0;
        private float[] deltas = new float[6];
        private ushort[] deltaPeriods = new ushort[6];

        /// <summary>
        /// Writes the period, then each enabled sensor's delta and delta period, stopping at the
        /// first error. It then rereads device info and the enabled sensors so the panel shows
        /// device values. err keeps the first write error, or else the first read error, and
        /// decides the final message.
        /// </summary>
        private void WriteSettings()
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                Label_Reading.Visibility = Visibility.Visible;
                TextBlock_Reading.Text = WritingSettings_str;
                ProgressBar_Connecting.Value = 0;
                ProgressBar_Connecting.Visibility = Visibility.Collapsed;
            }));

            int err = pg.Archive_WritePeriod(period);
            if (err == 0)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (pg.Sensors[i].IsEnabled)
                    {
                        err = pg.Archive_DeltaAndPeriod((IXRIVIO_426.SensorNumber)i, deltas[i], deltaPeriods[i]);
                        if (err != 0)
                        {
                            break;
                        }
                    }
                }
            }

            this.Dispatcher.Invoke(new System.Action(() =>
            {
                TextBlock_Reading.Text = ReadingSettings_str;
            }));
            pg.Read_DeviceInfo();
            for (int i = 0; i < 6; i++)
            {
                if (pg.Sensors[i].IsEnabled)
                {
                    int errRead = pg.Read_Sensor((IXRIVIO_426.SensorNumber)i);
                    if (errRead != 0)
                    {
                        // A read error replaces err only when every write succeeded, so the
                        // reported error is the earliest one.
                        if (err == 0)
                            err = errRead;
                        break;
                    }
                }
            }

            this.Dispatcher.Invoke(new System.Action(() =>
            {
                Label_Reading.Visibility = Visibility.Hidden;

                if (err != 0)
                {
                    MessageBox.Show("Не удалось записать настройки", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show("Настройки записаны успешно", "Успешно", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // Redraws the settings panel on the UI thread from the sensor data just reread.
                DisplayArchiveSettings();
            }));
        }

        #endregion

    }
}
