/*
 * Edits two coefficient tables for each of six sensors on the connected device: a 20-row linear
 * table of concentration/coefficient pairs and a 20-row temperature correction table of
 * temperature/A/B triples. When the window loads, a background thread reads both tables for every
 * sensor. The UI thread then selects the main window's current sensor, shows its values and keeps
 * a copy of the displayed text, so later edits are highlighted against it. Writing validates the
 * visible tab's text, scales it into raw 16-bit registers and hands them to a worker thread that
 * writes and reads back. Tables can also be saved to and loaded from XML files, but a loaded table
 * is only shown and highlighted until Write is pressed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для LinearCoef.xaml
    /// </summary>
    public partial class LinearCoef : System.Windows.Window
    {
        #region Данные для потока записи/чтения
        /// <summary>
        /// Worker threads for writing, single-sensor reading and the initial read of all sensors,
        /// kept in fields so Btn_close_Click can stop them.
        /// </summary>
        private Thread Thread_WiteCoefTable;
        private Thread Thread_ReadCoefTable;
        private Thread Thread_ReadAll;
        #endregion

        #region Локальные массивы кнопок и текстбоксов
        /// <summary>
        /// Sensor selector buttons. The index must equal the numeric value of
        /// IXRIVIO_426.SensorNumber, because SelectSensor casts the enum to pick the button.
        /// </summary>
        private Button[] Buttons = new Button[6];
        /// <summary>
        /// Columns of the 20-row tables. Element i of each array is row i, and the loops in this
        /// class walk all five arrays in parallel with one index, so they must stay the same length
        /// and in row order.
        /// </summary>
        private TextBox[] TextBoxes_Conc = new TextBox[20];
        private TextBox[] TextBoxes_Coef = new TextBox[20];
        private TextBox[] TextBoxes_Tempr = new TextBox[20];
        private TextBox[] TextBoxes_CoefA = new TextBox[20];
        private TextBox[] TextBoxes_CoefB = new TextBox[20];

        /// <summary>
        /// Text shown when the table was last displayed from the device. The CheckParamsChanged
        /// methods compare the current text against these to mark edited cells.
        /// </summary>
        private String[] String_OrigConc = new string[20];
        private String[] String_OrigCoef = new string[20];
        private String[] String_OrigTemp = new string[20];
        private String[] String_OrigCoefA = new string[20];
        private String[] String_OrigCoefB = new string[20];
        #endregion

        /// <summary>
        /// Shared device object held by the main window; every coefficient read and write in this
        /// window goes through it.
        /// </summary>
        private IXRIVIO_426 pg = MainWindow.device;
        /// <summary>
        /// Raw linear table of 40 words, as 20 pairs: concentration times 100, then coefficient
        /// times 1000. SelectSensor replaces it with the selected sensor's own array.
        /// </summary>
        private ushort[] CoefTableLinear = new ushort[40];
        /// <summary>
        /// Raw correction table of 60 words, as 20 triples: temperature times 10 and B times 1000
        /// as signed 16-bit values stored in ushort, and A times 1000 unsigned.
        /// </summary>
        private ushort[] CoefTableCorr = new ushort[60];

        /// <summary>
        /// Sensor whose tables are shown and written. WriteCoefTable and ReadCoefTable copy it into
        /// a local when they start.
        /// </summary>
        private IXRIVIO_426.SensorNumber SelectedSensorNumber = IXRIVIO_426.SensorNumber._1;   // текущий номер сенсора
        /// <summary>
        /// Set at the end of the constructor. TabControl_SelectionChanged checks it because
        /// DisplayData would index text box arrays that are still empty if it ran earlier.
        /// </summary>
        private bool ComponentsInitialized = false;             // Признак окончания инициализации компонентов
        /// <summary>
        /// True while a table loaded from a file is on screen, so a tab switch does not overwrite
        /// it with device data. Sensor selection and successful reads or writes clear it.
        /// </summary>
        private bool ConfigIsOpen = false;                      // Открыт файл конфигурации
        /// <summary>
        /// Last table deserialized by OpenSensorConfig.
        /// </summary>
        private TestStruct_t tableToOpen = new TestStruct_t();  // Считанная таблица из файла
        
        // Регулярные выражения для проверки вводимых данных
        private readonly Regex Regex_DigitsAndDots = new Regex("[^0-9.]+");
        private readonly Regex Regex_DigitsOnly = new Regex("[^0-9]+");
        private readonly Regex Regex_HexValues = new Regex("[^0-9A-Fa-fx]+");
        private readonly Regex Regex_Temper = new Regex("[^0-9-]+");
        /// <summary>
        /// Each regex matches a run of disallowed characters, so a match means the typed text is
        /// rejected. This one also allows the minus sign, for columns that may be negative.
        /// </summary>
        private readonly Regex Regex_DigitsAndDotsAndDash = new Regex("[^0-9.-]+");


        /// <summary>
        /// File format for saved tables. XmlSerializer writes the two public arrays in the same raw
        /// register encoding the device uses.
        /// </summary>
        public struct TestStruct_t
        {
            public ushort[] LinearCoefTable;    // Линейная аппроксимация
            public ushort[] CorrTempTable;      // Температурная компенсация
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public LinearCoef()
        {
            // Must run first, so the named XAML controls exist before they are gathered into the
            // arrays below.
            InitializeComponent();
            //==============================================================
            //  Инициализация элементов GUI
            //==============================================================
            Buttons[0] = Btn_Sensor1;
            Buttons[1] = Btn_Sensor2;
            Buttons[2] = Btn_Sensor3;
            Buttons[3] = Btn_Sensor4;
            Buttons[4] = Btn_Sensor5;
            Buttons[5] = Btn_Sensor6;

            // Описание стоблца КОНЦЕНТРАЦИЯ
            TextBoxes_Conc[0] = TBox_Conc0;
            TextBoxes_Conc[1] = TBox_Conc1;
            TextBoxes_Conc[2] = TBox_Conc2;
            TextBoxes_Conc[3] = TBox_Conc3;
            TextBoxes_Conc[4] = TBox_Conc4;
            TextBoxes_Conc[5] = TBox_Conc5;
            TextBoxes_Conc[6] = TBox_Conc6;
            TextBoxes_Conc[7] = TBox_Conc7;
            TextBoxes_Conc[8] = TBox_Conc8;
            TextBoxes_Conc[9] = TBox_Conc9;
            TextBoxes_Conc[10] = TBox_Conc10;
            TextBoxes_Conc[11] = TBox_Conc11;
            TextBoxes_Conc[12] = TBox_Conc12;
            TextBoxes_Conc[13] = TBox_Conc13;
            TextBoxes_Conc[14] = TBox_Conc14;
            TextBoxes_Conc[15] = TBox_Conc15;
            TextBoxes_Conc[16] = TBox_Conc16;
            TextBoxes_Conc[17] = TBox_Conc17;
            TextBoxes_Conc[18] = TBox_Conc18;
            TextBoxes_Conc[19] = TBox_Conc19;

            // Описание столбца КОЭФФИЦИЕНТЫ
            TextBoxes_Coef[0] = TBox_Coef0;
            TextBoxes_Coef[1] = TBox_Coef1;
            TextBoxes_Coef[2] = TBox_Coef2;
            TextBoxes_Coef[3] = TBox_Coef3;
            TextBoxes_Coef[4] = TBox_Coef4;
            TextBoxes_Coef[5] = TBox_Coef5;
            TextBoxes_Coef[6] = TBox_Coef6;
            TextBoxes_Coef[7] = TBox_Coef7;
            TextBoxes_Coef[8] = TBox_Coef8;
            TextBoxes_Coef[9] = TBox_Coef9;
            TextBoxes_Coef[10] = TBox_Coef10;
            TextBoxes_Coef[11] = TBox_Coef11;
            TextBoxes_Coef[12] = TBox_Coef12;
            TextBoxes_Coef[13] = TBox_Coef13;
            TextBoxes_Coef[14] = TBox_Coef14;
            TextBoxes_Coef[15] = TBox_Coef15;
            TextBoxes_Coef[16] = TBox_Coef16;
            TextBoxes_Coef[17] = TBox_Coef17;
            TextBoxes_Coef[18] = TBox_Coef18;
            TextBoxes_Coef[19] = TBox_Coef19;

            // Описание стоблца ТЕМПЕРАТУРА
            TextBoxes_Tempr[0] = TBox_Temp_00;
            TextBoxes_Tempr[1] = TBox_Temp_01;
            TextBoxes_Tempr[2] = TBox_Temp_02;
            TextBoxes_Tempr[3] = TBox_Temp_03;
            TextBoxes_Tempr[4] = TBox_Temp_04;
            TextBoxes_Tempr[5] = TBox_Temp_05;
            TextBoxes_Tempr[6] = TBox_Temp_06;
            TextBoxes_Tempr[7] = TBox_Temp_07;
            TextBoxes_Tempr[8] = TBox_Temp_08;
            TextBoxes_Tempr[9] = TBox_Temp_09;
            TextBoxes_Tempr[10] = TBox_Temp_10;
            TextBoxes_Tempr[11] = TBox_Temp_11;
            TextBoxes_Tempr[12] = TBox_Temp_12;
            TextBoxes_Tempr[13] = TBox_Temp_13;
            TextBoxes_Tempr[14] = TBox_Temp_14;
            TextBoxes_Tempr[15] = TBox_Temp_15;
            TextBoxes_Tempr[16] = TBox_Temp_16;
            TextBoxes_Tempr[17] = TBox_Temp_17;
            TextBoxes_Tempr[18] = TBox_Temp_18;
            TextBoxes_Tempr[19] = TBox_Temp_19;

            // Описание столбца A
            TextBoxes_CoefA[0] = TBox_CoefA_00;
            TextBoxes_CoefA[1] = TBox_CoefA_01;
            TextBoxes_CoefA[2] = TBox_CoefA_02;
            TextBoxes_CoefA[3] = TBox_CoefA_03;
            TextBoxes_CoefA[4] = TBox_CoefA_04;
            TextBoxes_CoefA[5] = TBox_CoefA_05;
            TextBoxes_CoefA[6] = TBox_CoefA_06;
            TextBoxes_CoefA[7] = TBox_CoefA_07;
            TextBoxes_CoefA[8] = TBox_CoefA_08;
            TextBoxes_CoefA[9] = TBox_CoefA_09;
            TextBoxes_CoefA[10] = TBox_CoefA_10;
            TextBoxes_CoefA[11] = TBox_CoefA_11;
            TextBoxes_CoefA[12] = TBox_CoefA_12;
            TextBoxes_CoefA[13] = TBox_CoefA_13;
            TextBoxes_CoefA[14] = TBox_CoefA_14;
            TextBoxes_CoefA[15] = TBox_CoefA_15;
            TextBoxes_CoefA[16] = TBox_CoefA_16;
            TextBoxes_CoefA[17] = TBox_CoefA_17;
            TextBoxes_CoefA[18] = TBox_CoefA_18;
            TextBoxes_CoefA[19] = TBox_CoefA_19;

            // Описание столбца B
            TextBoxes_CoefB[0] = TBox_CoefB_00;
            TextBoxes_CoefB[1] = TBox_CoefB_01;
            TextBoxes_CoefB[2] = TBox_CoefB_02;
            TextBoxes_CoefB[3] = TBox_CoefB_03;
            TextBoxes_CoefB[4] = TBox_CoefB_04;
            TextBoxes_CoefB[5] = TBox_CoefB_05;
            TextBoxes_CoefB[6] = TBox_CoefB_06;
            TextBoxes_CoefB[7] = TBox_CoefB_07;
            TextBoxes_CoefB[8] = TBox_CoefB_08;
            TextBoxes_CoefB[9] = TBox_CoefB_09;
            TextBoxes_CoefB[10] = TBox_CoefB_10;
            TextBoxes_CoefB[11] = TBox_CoefB_11;
            TextBoxes_CoefB[12] = TBox_CoefB_12;
            TextBoxes_CoefB[13] = TBox_CoefB_13;
            TextBoxes_CoefB[14] = TBox_CoefB_14;
            TextBoxes_CoefB[15] = TBox_CoefB_15;
            TextBoxes_CoefB[16] = TBox_CoefB_16;
            TextBoxes_CoefB[17] = TBox_CoefB_17;
            TextBoxes_CoefB[18] = TBox_CoefB_18;
            TextBoxes_CoefB[19] = TBox_CoefB_19;

            // From here on, event handlers can use the control arrays.
            ComponentsInitialized = true;

        }

        #region Кнопки управления окном

        // Закрыть окно
        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Any exception while stopping the workers is ignored, so the window still closes.
            try
            {
                Thread_WiteCoefTable?.Abort();
                Thread_ReadCoefTable?.Abort();
                Thread_ReadAll?.Abort();
            }
            catch
            {
            }
            this.Close();
        }

        // Переключение окна мышкой
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Загрузка окна. Считывание таблицы
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The twelve device reads run off the UI thread, and ReadAll sends its screen updates
            // back through the Dispatcher.
            Thread_ReadAll = new Thread(ReadAll);
            Thread_ReadAll.Start();
        }

        #endregion

        #region Методы

        /// <summary>
        /// Вывод считанных данных на экран
        /// </summary>
        private void DisplayData()
        {
            // Running index into the raw arrays: two words per linear row and three per correction
            // row, so 20 rows consume exactly 40 and 60 words.
            byte iMass = 0;

            // Вывод линейной аппроксимации
            for (int i = 0; i < TextBoxes_Conc.Length; i++)
            {
                ushort tmp = CoefTableLinear[iMass++];
                float val = Convert.ToSingle(tmp);
                // Fixed-point decode. For example, raw 1250 becomes "12.50", and raw 1500 in the
                // next word becomes "1.500". Commas from the current culture are replaced, so the
                // text always uses the dot that Btn_Write_Click parses.
                TextBoxes_Conc[i].Text = string.Format("{0:0.00}", (val / 100.0f)).Replace(',', '.');
                tmp = CoefTableLinear[iMass++];
                val = Convert.ToSingle(tmp);
                TextBoxes_Coef[i].Text = string.Format("{0:0.000}", (val / 1000.0f)).Replace(',', '.');
            }
            // Keeps the freshly displayed device values as the comparison base and resets the
            // linear cells to the unchanged style.
            MemorizeOriginalParams_Linear();
            iMass = 0;
            // Вывод данных температурной коррекции
            for (int i = 0; i < TextBoxes_Conc.Length; i++)
            {
                // The word is reinterpreted as signed first, so raw 65436 becomes -100 and shows
                // as "-10.0". A is decoded unsigned, and B is signed like temperature.
                Int16 tmp = (Int16)CoefTableCorr[iMass++];
                float val = Convert.ToSingle(tmp);
                TextBoxes_Tempr[i].Text = string.Format("{0:0.0}", (val / 10.0f)).Replace(',', '.');
                TextBoxes_CoefA[i].Text = string.Format("{0:0.000}", (CoefTableCorr[iMass++] / 1000.0f)).Replace(',', '.');
                tmp = (Int16)CoefTableCorr[iMass++];
                val = Convert.ToSingle(tmp);
                TextBoxes_CoefB[i].Text = string.Format("{0:0.000}", (val / 1000.0f)).Replace(',', '.');
            }
            MemorizeOriginalParams_Temper();
        }
        /// <summary>
        /// Вывод данных на экран из структуры открываемой таблицы
        /// </summary>
        private void DisplayData(ref TestStruct_t regs)
        {
            // Same decoding as DisplayData() but from a file table. It leaves the kept originals
            // untouched, so the later checks highlight every cell that differs from the device
            // values.
            byte iMass = 0;

            // Вывод линейной аппроксимации
            for (int i = 0; i < TextBoxes_Conc.Length; i++)
            {
                // Linear values are unsigned, so no signed reinterpretation is needed.
                TextBoxes_Conc[i].Text = string.Format("{0:0.00}", (regs.LinearCoefTable[iMass++] / 100.0f)).Replace(',', '.');
                TextBoxes_Coef[i].Text = string.Format("{0:0.000}", (regs.LinearCoefTable[iMass++] / 1000.0f)).Replace(',', '.');
            }
            iMass = 0;
            // Вывод данных температурной коррекции
            for (int i = 0; i < TextBoxes_Conc.Length; i++)
            {
                Int16 tmp = (Int16)regs.CorrTempTable[iMass++];
                float val = Convert.ToSingle(tmp);
                TextBoxes_Tempr[i].Text = string.Format("{0:0.0}", (val / 10.0f)).Replace(',', '.');
                TextBoxes_CoefA[i].Text = string.Format("{0:0.000}", (regs.CorrTempTable[iMass++] / 1000.0f)).Replace(',', '.');
                tmp = (Int16)regs.CorrTempTable[iMass++];
                val = Convert.ToSingle(tmp);
                TextBoxes_CoefB[i].Text = string.Format("{0:0.000}", (val / 1000.0f)).Replace(',', '.');
            }
        }

        /// <summary>
        /// Выбор текущего сенсора
        /// </summary>
        private void SelectSensor(IXRIVIO_426.SensorNumber sensorNumber)
        {
            // The enum's numeric value indexes both Buttons and pg.Sensors.
            SelectedSensorNumber = sensorNumber;
            Button btn = Buttons[(int)sensorNumber];
            // Array assignment shares the sensor's arrays, so DisplayData shows whatever the
            // device object currently holds in them.
            CoefTableLinear = pg.Sensors[(int)sensorNumber].CoefTableLinear_arr;
            CoefTableCorr = pg.Sensors[(int)sensorNumber].CoefTableCorr_arr;
            for (int i = 0; i < Buttons.Length; i++)
            {
                // Clears every button's highlight before marking the selected one.
                Buttons[i].Background = System.Windows.Media.Brushes.Transparent;
            }
            btn.Background = (System.Windows.Media.Brush)FindResource("Theme.Data.BackGroundColor");
            DisplayData();
        }

        #endregion

        // Событие кнопки смены сенсора
        private void Btn_Sensor1_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves all six sensor buttons and tells them apart by control name. An
            // unrecognized name keeps the previous sensor.
            switch ((sender as Button).Name)
            {
                case "Btn_Sensor1": SelectedSensorNumber = IXRIVIO_426.SensorNumber._1; break;
                case "Btn_Sensor2": SelectedSensorNumber = IXRIVIO_426.SensorNumber._2; break;
                case "Btn_Sensor3": SelectedSensorNumber = IXRIVIO_426.SensorNumber._3; break;
                case "Btn_Sensor4": SelectedSensorNumber = IXRIVIO_426.SensorNumber._4; break;
                case "Btn_Sensor5": SelectedSensorNumber = IXRIVIO_426.SensorNumber._5; break;
                case "Btn_Sensor6": SelectedSensorNumber = IXRIVIO_426.SensorNumber._6; break;
            }
            SelectSensor(SelectedSensorNumber);
            // Clears change highlighting in every row of all five columns.
            for (int i = 0; i < String_OrigTemp.Length; i++)
            {
                TextBoxes_Conc[i].Style = (Style)FindResource("TextBox_CoefTable");
                TextBoxes_Coef[i].Style = (Style)FindResource("TextBox_CoefTable");
                TextBoxes_Tempr[i].Style = (Style)FindResource("TextBox_CoefTable");
                TextBoxes_CoefA[i].Style = (Style)FindResource("TextBox_CoefTable");
                TextBoxes_CoefB[i].Style = (Style)FindResource("TextBox_CoefTable");
            }
            // Switching sensors drops the file view, so later tab changes redisplay device data.
            ConfigIsOpen = false;
        }
        /// <summary>
        /// Событие кнопки "Сохранить файл конфигурации"
        /// </summary>
        private void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            // The gas formula and the device serial number go into the suggested file name.
            string gasFormula = pg.Sensors[(int)SelectedSensorNumber].GasFormula;
            string programData = AppDomain.CurrentDomain.BaseDirectory + "\\" + MainWindow.folderNameConfig;
            string path = AppDomain.CurrentDomain.BaseDirectory;
            // Tries to create the configuration folder under the application directory. A
            // permission error is ignored, and the dialog then starts in the application directory
            // itself. Any other error aborts the save.
            try
            {
                if (!System.IO.Directory.Exists(programData))
                    System.IO.Directory.CreateDirectory(programData); // Попытка создать папку ProgramData. При отсутствии прав на Программные файлы
            }
            catch (UnauthorizedAccessException) // Нет прав создавать папки на диске C:
            {
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            // The folder is used only if it exists now, either from before or just created.
            if (System.IO.Directory.Exists(programData))
                path += MainWindow.folderNameConfig;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = path;
            saveFileDialog.RestoreDirectory = false;
            saveFileDialog.Filter = @"*.cfxml|*.cfxml";
            // Saving happens in the FileOk handler, which runs only after the user confirms a file
            // name.
            saveFileDialog.FileOk += SaveSensorConfig;
            // The default name combines the serial number, the gas formula and a timestamp to the
            // minute.
            saveFileDialog.FileName = pg.DeviceInfo.SN.ToString() + "_Sensor_" + gasFormula +
                                      "_CoefTable" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm") + ".cfxml";
            saveFileDialog.ShowDialog();
        }
        /// <summary>
        /// Событие кнопки "Открыть файл конфигурации"
        /// </summary>
        private void Btn_Open_Click(object sender, RoutedEventArgs e)
        {
            var openDialog = new OpenFileDialog();
            openDialog.Filter = @"*.cfxml|*.cfxml";
            // Loading happens in OpenSensorConfig once a file is confirmed.
            openDialog.FileOk += OpenSensorConfig;
            openDialog.ShowDialog();
        }
        /// <summary>
        /// Сохранение таблицы на диск
        /// </summary>
        private void SaveSensorConfig(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The ref locals point at the device object's array fields. The saved data is
            // therefore the sensor's register arrays as last read or written, not edits still
            // sitting in the text boxes.
            ref ushort[] linearCoeffTable = ref pg.Sensors[(int)SelectedSensorNumber].CoefTableLinear_arr;
            ref ushort[] corrTempTable = ref pg.Sensors[(int)SelectedSensorNumber].CoefTableCorr_arr;

            TestStruct_t deviceRegisters = new TestStruct_t
            {
                LinearCoefTable = linearCoeffTable,
                CorrTempTable = corrTempTable
            };

            try
            {
                string filename = (sender as SaveFileDialog).FileName;
                // FileMode.Create overwrites an existing file. On any failure the message is shown
                // and the success notice is skipped.
                using (System.IO.Stream writer = new System.IO.FileStream(filename, System.IO.FileMode.Create))
                {
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(TestStruct_t));
                    serializer.Serialize(writer, deviceRegisters);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            System.Windows.MessageBox.Show("Файл сохранён");
        }
        /// <summary>
        /// Открывает файл таблицы с диска
        /// </summary>
        private void OpenSensorConfig(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string filename = (sender as OpenFileDialog).FileName;
            try
            {
                // DTD processing is prohibited and no resolver is set, so a file containing a DTD
                // fails with an exception, which is shown below.
                using (System.IO.Stream reader = new System.IO.FileStream(filename, System.IO.FileMode.Open))
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(reader, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(TestStruct_t));
                    tableToOpen = (TestStruct_t)serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            // Rejects files whose arrays are missing or shorter than the 40 and 60 words
            // DisplayData(ref) reads. Longer arrays are accepted, and their extra words are
            // ignored.
            if ((tableToOpen.LinearCoefTable?.Length ?? 0) < 40 || (tableToOpen.CorrTempTable?.Length ?? 0) < 60)
            {
                System.Windows.MessageBox.Show("Неподдерживаемый формат файла");
                return;
            }

            // Shows the file's values, highlights cells that differ from the device values, and
            // sets ConfigIsOpen so switching tabs keeps them on screen.
            DisplayData(ref tableToOpen);
            CheckParamsChangedLinear();
            CheckParamsChangedTempCorr();
            ConfigIsOpen = true;
        }

        // Функции для определения работы с текстом

        private void MemorizeOriginalParams_Linear()
        {
            // Keeps the displayed text of both linear columns and resets their style to unchanged.
            for (int i = 0; i < String_OrigConc.Length; i++)
            {
                String_OrigConc[i] = TextBoxes_Conc[i].Text;
                String_OrigCoef[i] = TextBoxes_Coef[i].Text;
                TextBoxes_Conc[i].Style = (Style)FindResource("TextBox_CoefTable");
                TextBoxes_Coef[i].Style = (Style)FindResource("TextBox_CoefTable");
            }
        }
        /// <summary>
        /// Same for the three correction columns.
        /// </summary>
        private void MemorizeOriginalParams_Temper()
        {
            for (int i = 0; i < String_OrigConc.Length; i++)
            {
                String_OrigTemp[i] = TextBoxes_Tempr[i].Text;
                String_OrigCoefA[i] = TextBoxes_CoefA[i].Text;
                String_OrigCoefB[i] = TextBoxes_CoefB[i].Text;
                TextBoxes_Tempr[i].Style = (Style)FindResource("TextBox_CoefTable");
                TextBoxes_CoefA[i].Style = (Style)FindResource("TextBox_CoefTable");
                TextBoxes_CoefB[i].Style = (Style)FindResource("TextBox_CoefTable");
            }
        }
        private void CheckParamsChangedLinear()
        {
            // Cells are compared as text, so "1.5" typed over "1.500" still counts as changed.
            for (int i = 0; i < String_OrigConc.Length; i++)
            {
                if (TextBoxes_Conc[i].Text != String_OrigConc[i])
                {
                    TextBoxes_Conc[i].Style = (Style)FindResource("TextBox_ChangedSettingsCenter");
                }
                else
                {
                    TextBoxes_Conc[i].Style = (Style)FindResource("TextBox_CoefTable");
                }
                if (TextBoxes_Coef[i].Text != String_OrigCoef[i])
                {
                    TextBoxes_Coef[i].Style = (Style)FindResource("TextBox_ChangedSettingsCenter");
                }
                else
                {
                    TextBoxes_Coef[i].Style = (Style)FindResource("TextBox_CoefTable");
                }
            }
        }
        private void CheckParamsChangedTempCorr()
        {
            for (int i = 0; i < String_OrigTemp.Length; i++)
            {
                if (TextBoxes_Tempr[i].Text != String_OrigTemp[i])
                {
                    TextBoxes_Tempr[i].Style = (Style)FindResource("TextBox_ChangedSettingsCenter");
                }
                else
                {
                    TextBoxes_Tempr[i].Style = (Style)FindResource("TextBox_CoefTable");
                }
                if (TextBoxes_CoefA[i].Text != String_OrigCoefA[i])
                {
                    TextBoxes_CoefA[i].Style = (Style)FindResource("TextBox_ChangedSettingsCenter");
                }
                else
                {
                    TextBoxes_CoefA[i].Style = (Style)FindResource("TextBox_CoefTable");
                }
                if (TextBoxes_CoefB[i].Text != String_OrigCoefB[i])
                {
                    TextBoxes_CoefB[i].Style = (Style)FindResource("TextBox_ChangedSettingsCenter");
                }
                else
                {
                    TextBoxes_CoefB[i].Style = (Style)FindResource("TextBox_CoefTable");
                }
            }
        }
        /// <summary>
        /// Обработка ввода данных таблицы
        /// </summary>
        private void TBox_Conc0_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Re-highlights after every key release, so the marking follows edits at once.
            CheckParamsChangedLinear();
        }
        /// <summary>
        /// Запрет вставлять текст из буфера
        /// </summary>
        private void ProhibitPaste(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Pasted text would bypass the per-character check in NumberValidationTextBox, so
            // paste is swallowed.
            if (e.Command == System.Windows.Input.ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Проверка ввода пользователя
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Picks the allowed characters by column: temperature and B accept a minus sign, the
            // other columns only digits and a dot.
            Regex regex = Regex_DigitsAndDots;
            if (TextBoxes_Conc.Contains(sender as TextBox))
            {
                regex = Regex_DigitsAndDots;
            }
            else if (TextBoxes_Coef.Contains(sender as TextBox))
            {
                regex = Regex_DigitsAndDots;
            }
            else if (TextBoxes_Tempr.Contains(sender as TextBox))
            {
                regex = Regex_DigitsAndDotsAndDash;
            }
            else if (TextBoxes_CoefA.Contains(sender as TextBox))
            {
                regex = Regex_DigitsAndDots;
            }
            else if (TextBoxes_CoefB.Contains(sender as TextBox))
            {
                regex = Regex_DigitsAndDotsAndDash;
            }
            // A match means the typed text holds a disallowed character, so the input is marked
            // handled and not inserted.
            e.Handled = regex.IsMatch(e.Text);
            // A second dot or a second minus in the same cell is also refused; for example, typing
            // "." into "1.5" is blocked.
            if ((sender as TextBox).Text.Contains(".") && e.Text.Contains(".")) { e.Handled = true; }
            if ((sender as TextBox).Text.Contains("-") && e.Text.Contains("-")) { e.Handled = true; }
            if (e.Text.Contains("<") && (sender as TextBox).Text.Length != 0) { e.Handled = true; }
            if (e.Text.Contains(">") && (sender as TextBox).Text.Length != 0) { e.Handled = true; }
        }
        private void WriteCoefTable()
        {
            // Runs on a worker thread and reads the sensor number and TableArr into locals first.
            int err = 0;
            IXRIVIO_426.SensorNumber sensorNumber = SelectedSensorNumber;
            ushort[] tableArr = TableArr;
            // Linear was set by Btn_Write_Click from the selected tab. After a successful write,
            // the same table is read back so the device object holds what the device returns.
            if (Linear)
            {
                err = pg.Write_LinCoef(sensorNumber, ref tableArr);
                if (err == 0) err = pg.Read_LinCoef(sensorNumber);
            }
            else
            {
                err = pg.Write_CorrCoef(sensorNumber, ref tableArr);
                if (err == 0) err = pg.Read_CorrCoef(sensorNumber);
            }
            // Control updates must run on the UI thread. On success, the redisplay also renews the
            // kept originals, so cells lose their changed highlight.
            Dispatcher.Invoke(() =>
            {
                if (err == 0)
                {
                    ConfigIsOpen = false;
                    DisplayData();
                    Label_Result.Content = "Записано успешно";
                    Label_Result.Foreground = System.Windows.Media.Brushes.Green;
                }
                else
                {
                    Label_Result.Content = "Ошибка записи коэффициентов";
                    Label_Result.Foreground = System.Windows.Media.Brushes.Red;
                }
                Label_Reading.Visibility = System.Windows.Visibility.Hidden;
            });
        }

        private void ReadCoefTable()
        {
            // Reads both tables of the selected sensor. The correction read is skipped if the
            // linear read fails.
            int err = 0;
            IXRIVIO_426.SensorNumber sensorNumber = SelectedSensorNumber;
            err = pg.Read_LinCoef(sensorNumber);
            if (err == 0) err = pg.Read_CorrCoef(sensorNumber);
            Dispatcher.Invoke(() =>
            {
                if (err == 0)
                {
                    ConfigIsOpen = false;
                    DisplayData();
                    Label_Result.Content = "Считано успешно";
                    Label_Result.Foreground = System.Windows.Media.Brushes.Green;
                }
                else
                {
                    Label_Result.Content = "Ошибка чтения";
                    Label_Result.Foreground = System.Windows.Media.Brushes.Red;
                }
                Label_Reading.Visibility = System.Windows.Visibility.Hidden;
            });
        }

        private void ReadAll()
        {
            Dispatcher.Invoke(() =>
            {
                Label_Reading.Content = "Чтение ...";
                Label_Reading.Visibility = System.Windows.Visibility.Visible;
            });
            // Return codes are not checked here. The sequence ends by selecting and showing the
            // main window's sensor.
            pg.Read_LinCoef(IXRIVIO_426.SensorNumber._1);
            pg.Read_LinCoef(IXRIVIO_426.SensorNumber._2);
            pg.Read_LinCoef(IXRIVIO_426.SensorNumber._3);
            pg.Read_LinCoef(IXRIVIO_426.SensorNumber._4);
            pg.Read_LinCoef(IXRIVIO_426.SensorNumber._5);
            pg.Read_LinCoef(IXRIVIO_426.SensorNumber._6);
            pg.Read_CorrCoef(IXRIVIO_426.SensorNumber._1);
            pg.Read_CorrCoef(IXRIVIO_426.SensorNumber._2);
            pg.Read_CorrCoef(IXRIVIO_426.SensorNumber._3);
            pg.Read_CorrCoef(IXRIVIO_426.SensorNumber._4);
            pg.Read_CorrCoef(IXRIVIO_426.SensorNumber._5);
            pg.Read_CorrCoef(IXRIVIO_426.SensorNumber._6);
            Dispatcher.Invoke(() =>
            {
                Label_Reading.Visibility = System.Windows.Visibility.Hidden;
                // Switches to the linear tab; SelectSensor then fills the display and the kept
                // originals.
                TabItem_Linear.IsSelected = true;
                SelectSensor(MainWindow.SelectedSensorNumber);
            });
        }

        /// <summary>
        /// Raw words prepared by Btn_Write_Click for WriteCoefTable: 40 for the linear tab or 60
        /// for correction, in a new array for each write.
        /// </summary>
        private ushort[] TableArr = new ushort[20];
        /// <summary>
        /// Tells which table TableArr holds. It is set on the UI thread before the worker starts.
        /// </summary>
        private bool Linear = true;

        private void Btn_Write_Click(object sender, RoutedEventArgs e)
        {
            // Writing needs service access. The password dialog opens at the mouse position, and
            // if access is still not service afterwards, nothing is written.
            if (pg.DynamicValues.AccessLevel != (int)IXRIVIO_426.AccessLevels._Service)
            {
                Password pass = new Password();
                System.Windows.Point _p = Mouse.GetPosition(this);
                System.Windows.Point pos = this.PointToScreen(_p);
                pass.Left = pos.X;
                pass.Top = pos.Y;
                pass.ShowDialog();
                if (pg.DynamicValues.AccessLevel != (int)IXRIVIO_426.AccessLevels._Service)
                {
                    return;
                }
            }
            try
            {
                if (TabItem_Linear.IsSelected)
                {
                    Linear = true;
                    TableArr = new ushort[40];
                    int iMass = 0;
                    for (int i = 0; i < TextBoxes_Conc.Length; i++)
                    {
                        // Empty cells count as 0. Parsing uses the invariant culture after commas
                        // are turned into dots.
                        float tmp = (TextBoxes_Conc[i].Text == "") ? 0 : float.Parse(TextBoxes_Conc[i].Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                        // 655.35 × 100 = 65535, the largest ushort, so larger concentrations would
                        // not fit one register.
                        if (tmp > 655.35f)
                        {
                            System.Windows.MessageBox.Show("Значение концентрации не должно превышать 655.35");
                            return;
                        }
                        // Scaled and then truncated toward zero by the cast; for example, 12.5
                        // becomes 1250.
                        tmp *= 100.0f;
                        TableArr[iMass++] = (ushort)tmp;
                        tmp = (TextBoxes_Coef[i].Text == "") ? 0 : float.Parse(TextBoxes_Coef[i].Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                        // Coefficients must be 0 or within 0.1 to 10. For example, 0.05 is
                        // rejected, and 10 becomes 10000 after scaling.
                        if (tmp < 0 || (tmp > 0 && tmp < 0.1f) || tmp > 10.0f)
                        {
                            System.Windows.MessageBox.Show("Значение коэффициентов должно быть от 0.1 до 10.");
                            return;
                        }
                        tmp *= 1000.0f;
                        TableArr[iMass++] = (ushort)tmp;
                    }
                }
                else if (TabItem_Corr.IsSelected)
                {
                    Linear = false;
                    TableArr = new ushort[60];
                    int iMass = 0;
                    for (int i = 0; i < TextBoxes_Tempr.Length; i++)
                    {
                        // Temperature is cast to short before ushort, so negatives keep their
                        // two's complement form; for example, -10.0 becomes -100 and then 65436.
                        float tmp = (TextBoxes_Tempr[i].Text == "") ? 0 : float.Parse(TextBoxes_Tempr[i].Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                        tmp *= 10.0f;
                        TableArr[iMass++] = (ushort)(short)tmp;
                        tmp = (TextBoxes_CoefA[i].Text == "") ? 0 : float.Parse(TextBoxes_CoefA[i].Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                        // A has only an upper limit of 30, which gives at most 30000 after
                        // scaling.
                        if (tmp > 30.0f)
                        {
                            System.Windows.MessageBox.Show("Значение коэффициентов не должно превышать 30.0");
                            return;
                        }
                        TableArr[iMass++] = (ushort)(tmp * 1000.0f);
                        tmp = (TextBoxes_CoefB[i].Text == "") ? 0 : float.Parse(TextBoxes_CoefB[i].Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                        // B is limited to ±30, which is ±30000 after scaling and inside the short
                        // range. It is then stored like temperature.
                        if (tmp > 30.0f || tmp < -30.0f)
                        {
                            System.Windows.MessageBox.Show("Значение коэффициентов не должно превышать 30.0");
                            return;
                        }
                        tmp *= 1000.0f;
                        TableArr[iMass++] = (ushort)(short)tmp;
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors, such as a cell holding only "." or "-", show the exception message
                // and abort the write.
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }

            // The status label stays visible until the worker hides it through the Dispatcher.
            Label_Reading.Content = "Запись ...";
            Label_Reading.Visibility = System.Windows.Visibility.Visible;
            Thread_WiteCoefTable = new Thread(WriteCoefTable);
            Thread_WiteCoefTable.Start();
        }

        private void Btn_Read_Click(object sender, RoutedEventArgs e)
        {
            if (TabItem_Linear.IsSelected) Linear = true; else if (TabItem_Corr.IsSelected) Linear = false;
            Label_Reading.Content = "Чтение ...";
            Label_Reading.Visibility = System.Windows.Visibility.Visible;
            // ReadCoefTable reads both tables of the selected sensor.
            Thread_ReadCoefTable = new Thread(ReadCoefTable);
            Thread_ReadCoefTable.Start();
        }

        private void TBox_Conc0_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            // Space is refused at key level in the table cells.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void TBox_Temper_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            CheckParamsChangedTempCorr();
        }

        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skipped while the constructor is still wiring controls. If a file view is open, the
            // loaded values stay; otherwise the device values are redisplayed, which also renews
            // the kept originals.
            if (ComponentsInitialized)
            {
                if (!ConfigIsOpen) DisplayData();
            }
        }

        private void Btn_clear_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the visible tab's cells on screen and sends nothing to the device. Cells
            // that were nonzero become highlighted as changed.
            if (TabItem_Linear.IsSelected)
            {
                for (int i = 0; i < TextBoxes_Conc.Length; i++)
                {
                    TextBoxes_Conc[i].Text = string.Format("{0:0.00}", (0)).Replace(',', '.');
                    TextBoxes_Coef[i].Text = string.Format("{0:0.000}", (0)).Replace(',', '.');
                }
                CheckParamsChangedLinear();
            }
            else if (TabItem_Corr.IsSelected)
            {
                for (int i = 0; i < TextBoxes_Conc.Length; i++)
                {
                    TextBoxes_Tempr[i].Text = string.Format("{0:0.0}", (0)).Replace(',', '.');
                    TextBoxes_CoefA[i].Text = string.Format("{0:0.000}", (0)).Replace(',', '.');
                    TextBoxes_CoefB[i].Text = string.Format("{0:0.000}", (0)).Replace(',', '.');
                }
                CheckParamsChangedTempCorr();
            }
        }
    }
}
