/*
 * Holds the main window's shared static state and helper types: fixed serial link settings, flags
 * for demo, factory mode and connection, the selected sensor with its coefficient buffers, and the
 * device object. The sensor error and warning enums use single-bit values, so several can be
 * combined in one register value. Each Regex field matches runs of characters outside an allowed
 * set for a text box. TBox and SensorDataField pair an input box with its text, filter and access
 * levels, and ConfigFile groups the general registers with six sensor records.
 */
using HtmlAgilityPack;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Microsoft.Win32;
using RalroMex.Properties;
using System.IO.Ports;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RalroMex
{
	public partial class MainWindow : Window
	{
		public static bool DemoMode = false;
		public static bool FactoryModeOn = false;
		public static string portName = "";
        /// <summary>
        /// Fixed 8N1 framing at 115200 baud; among the link settings only portName is writable.
        /// </summary>
        public static readonly int baudRate = 115200;
        public static readonly int dataBits = 8;
        public static readonly Parity parity = Parity.None;
        public static readonly StopBits stopBits = StopBits.One;
        static bool DeviceIsConnected = false;
        static int ReadDynamicDataError = 0;
        enum ERROR_SENSOR
        {
            /// <summary>
            /// Each value is a distinct power of two, so 0x0003 means both NOT_ANSWER and
            /// FAIL_CALIBR.
            /// </summary>
            NOT_ANSWER = 0x0001,
            FAIL_CALIBR = 0x0002,
            RESERV = 0x0004
        }
        enum WARNING_SENSOR
        {
            WARMING = 0x0001,
            OVERRANGE = 0x0002,
            NEED_CALIB = 0x0004,
            RESERV = 0x0008
        }
        enum ALARM_SENSOR
        {
            /// <summary>
            /// A plain level from 0 to 3, not bit flags.
            /// </summary>
            _NO = 0,
            _1 = 1,
            _2 = 2,
            _3 = 3
        }
        // Линии графика по каналам; On - пункт "Вкл." в списке автокорректировки
        enum LineVisible_Spec
        {
            Griduvaemoe = 0,
            RealData = 1,
            TargetValue = 2,
            Lim1OverFlag = 3,
            Lim2OverFlag = 4,
            ErrorFlag = 5,
            /// <summary>
            /// On has the same value as RealData, so the number 1 maps to both names.
            /// </summary>
            On = 1
        }
        // Биты регистра Switchable
        enum SwitchableBits
        {
            AutoCorrActive = 0x0001,
            /// <summary>
            /// Bit 0x0002 has no name in this enum.
            /// </summary>
            Mute = 0x0004
        }
        public static IXRIVIO_426.SensorNumber SelectedSensorNumber = IXRIVIO_426.SensorNumber._1;
        /// <summary>
        /// The tables are sized at 40 and 60 elements here, so they exist before any sensor data is
        /// stored in them.
        /// </summary>
        public static IXRIVIO_426.SensorStruct_t SelectedSensor = new IXRIVIO_426.SensorStruct_t {
            CoefTableLinear_arr = new ushort[40],
            CoefTableCorr_arr = new ushort[60]
        };
        /// <summary>
        /// Eleven slots, each null until assigned.
        /// </summary>
        readonly static Label[] Labels_units = new Label[11];
        public struct ConfigFile
        {
            public IXRIVIO_426.Registers_General General;
            public IXRIVIO_426.SensorStruct_t Sensor1;
            public IXRIVIO_426.SensorStruct_t Sensor2;
            public IXRIVIO_426.SensorStruct_t Sensor3;
            public IXRIVIO_426.SensorStruct_t Sensor4;
            public IXRIVIO_426.SensorStruct_t Sensor5;
            public IXRIVIO_426.SensorStruct_t Sensor6;
        }
        struct ComPort
        {
            public string name;
            public string vid;
            public string pid;
            public string description;
        }
        public static IXRIVIO_426 device = new IXRIVIO_426();
        public static string folderNameConfig = "Config";

        /// <summary>
        /// Regex_ADC allows a minus sign for signed values, and Regex_HexValues allows 'x' for a 0x
        /// prefix; in "12a-3", Regex_DigitsOnly matches "a-".
        /// </summary>
        static readonly Regex Regex_Limit_ = new Regex("[^0-9.><]+");
        static readonly Regex Regex_GasFormula = new Regex("[^0-9A-Z]+");
        static readonly Regex Regex_ADC = new Regex("[^0-9-]+");
        static readonly Regex Regex_DigitsAndDots = new Regex("[^0-9.]+");
        static readonly Regex Regex_DigitsOnly = new Regex("[^0-9]+");
        static readonly Regex Regex_HexValues = new Regex("[^0-9A-Fa-fx]+");

        public struct SensorDataField
        {
            public Grid gridInstanceLock;
            public Grid gridInstance;
            public TBox tBox;
            /// <summary>
            /// Read and write rights are kept apart, so a field can be visible at a level where it
            /// is not editable.
            /// </summary>
            public IXRIVIO_426.AccessLevels accessLevel;
            public IXRIVIO_426.AccessLevels accessLevel_write;
        }
        public struct TBox
        {
            public TextBox tBoxInstance;
            public string originalText;
            public Regex regex;
        }
        public static string AdapterName = "";
    }
}
