/*
 * Holds the state of the main WPF window as fields of this partial class: worker thread handles,
 * traffic counters, register and config objects to be written, chart axis settings and saved
 * text-box values. The constructor loads the XAML controls, binds the program-name label to the
 * Title of the shared Program instance, and hands the chart the series of a MovingChart. It then
 * makes the window its own data context, so bindings without another source resolve against the
 * window object.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static RalroMex.IXRIVIO_426;
using static System.Diagnostics.Debug;
using System.Diagnostics;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace RalroMex
{
    public partial class MainWindow : Window
    {
        private const int minCharge = 15;
        /// <summary>
        /// Program manager
        /// </summary>
        private Program program = Program.Instance;

        private Thread Thread_GetDynamicValues;
        private Thread Thread_GetAdapterName;
        private Thread Thread_FindComPorts;
        private readonly string NoPortsAvailable_str = "Нет доступных портов";

        /// <summary>
        /// Both patterns capture exactly four uppercase hex digits after the prefix; in a text
        /// containing VID_0403 the first group holds 0403.
        /// </summary>
        private const string vidPattern = @"VID_([0-9A-F]{4})";
        private const string pidPattern = @"PID_([0-9A-F]{4})";

        private int TX_counter = 0;
        private int RX_counter = 0;
        private int ER_counter = 0;

        private readonly int Poll_Period_ms = 1000;


        //Регистры, куда будут писаться значения из полей ввода
        IXRIVIO_426.Registers_Sensor regsToWrite = new IXRIVIO_426.Registers_Sensor();
        private IXRIVIO_426.Registers_General regsToWrite_deviceInfo = new Registers_General();

        // Create a chart  
        MovingChart mc = new MovingChart( 6 );
        IXRIVIO_426.AccessLevels accessLevel = IXRIVIO_426.AccessLevels._User;
        Stopwatch stopWatch = new Stopwatch();

        /// <summary>
        /// Собираем вывод DeviceInfo в кучу
        /// </summary>
        List<TBox> TBoxesListDeviceInfo = new List<TBox>();

        private List<SensorDataField> SensorDataFields = new List<SensorDataField>();

        /// <summary>button that is assigned to a sensor</summary>
        private Button SelectedSensorButton = new Button();
        /// <summary>
        /// Six gain values are addressed by index from 0, so index 3 yields gain 4.
        /// </summary>
        private readonly ushort[] gain_arr = { 0, 1, 2, 4, 8, 16 };
        private string TBox_SN_orig = "";
        private string TBox_MB_Addr_orig= "";
        private string TBox_ManufTime_orig = "";
        private string TBox_VerifDate_orig = "";
        private string TBox_Period_orig = "";
        private string TBox_VerifPeriod_orig = "";

        private ConfigFile CfgToWrite = new ConfigFile();

        bool ButtonsAreHidden = false;

        string file_name = "";

        bool ResumeReadDynamicThread = false;
        bool SoundIsOff = false;
        bool downloadFromServer = false;
        bool ShowADC = false;

        #region Параметры чарта
        /// <summary>
        /// The Y axis spans -32768 to 32768, so a step of 8192 divides it into 8 intervals.
        /// </summary>
        double Chart_AxisY_MinValue = -32768;
        double Chart_AxisY_MaxValue = 32768;
        double Chart_Step = 8192;
        #endregion Chart parameters

        private  readonly string URL_ZENTARIA = "https://manufacturer.example";
        bool dark = true;

        public MainWindow()
        {
            // This must run first, because Label_ProgName and Chart are null until the XAML is
            // loaded.
            InitializeComponent();
            Label_ProgName.DataContext = program;
            Chart.DataContext = mc;
            Chart.Series = mc.Series;
            // The label's own DataContext set above takes precedence, so Title is read from the
            // Program instance and not from the window.
            Label_ProgName.SetBinding(ContentProperty, nameof(Program.Title));
            this.DataContext = this;
        }
    }
}
