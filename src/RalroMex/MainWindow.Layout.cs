/*
 * Builds the whole main window in code. Most named controls are fields created when the window
 * object is constructed. InitializeComponent removes the system chrome, attaches event handlers,
 * nests the controls into panels and lays them out. The root grid has a header row, a middle row
 * split into menu and main area, a status row, and a blackout grid spanning all of them. Most
 * panels are filled by AddChildren and then arranged by PlaceChildren, which assigns cells in
 * child order, so the order of AddChildren arguments decides each control's row and column. Sensor
 * parameter fields are small grids ending in a lock grid, which a separate loop stretches over
 * every column but the caption's.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;


namespace RalroMex
{
    public partial class MainWindow : Window
    {
        // Элементы разметки главного окна ----------------------------------------------------------------------------------
        internal MainWindow Window_Main;
        /// <summary>
        /// Set as the window's Content and receives MouseLeftButtonDown. Its child is an unnamed
        /// root grid with rows Auto/Star/Auto and columns Auto/Star: the header spans row 0, the
        /// menu takes row 1 column 0, the main area row 1 column 1, the status bar spans row 2, and
        /// the blackout spans everything.
        /// </summary>
        internal Border Border_MainWindow = new Border { Name = "Border_MainWindow" };

        // Заголовок окна
        internal Grid Grid_Head = new Grid { Name = "Grid_Head" };
        /// <summary>
        /// The header row order is title, site, theme, help, update, hide, maximize, close;
        /// PlaceChildren gives each its own column in one row.
        /// </summary>
        internal Button Btn_switchTheme = new Button { Name = "Btn_switchTheme", Content = "Тема" };
        internal Button Btn_help = new Button { Name = "Btn_help", Content = "О программе" };
        /// <summary>
        /// Handled by Btn_UpdateSW_Click, which is not the handler shared by Btn_Upgrade_SW and the
        /// two device-info update buttons.
        /// </summary>
        internal Button Btn_UpdateSW = new Button { Name = "Btn_UpdateSW", Content = "Обновить ПО" };
        internal Button Btn_hide = new Button { Name = "Btn_hide", Content = "Свернуть" };
        internal Button Btn_max = new Button { Name = "Btn_max", Content = "Развернуть" };
        internal Button Btn_close = new Button { Name = "Btn_close", Content = "Выйти" };
        /// <summary>
        /// First child of Grid_Head and the stretch element, so header column 0 and row 0 get Star
        /// sizing: the title takes the free width and the buttons keep their natural size to its
        /// right.
        /// </summary>
        internal Label Label_ProgName = new Label { Name = "Label_ProgName" };
        internal Button Btn_OpenWebPage = new Button { Name = "Btn_OpenWebPage", Content = "Сайт" };

        // Меню
        internal Grid Grid_Menu = new Grid { Name = "Grid_Menu" };
        /// <summary>
        /// Added to Grid_Menu before PlaceChildren runs. PlaceChildren(Grid_Menu, 1) then finds one
        /// column already present and adds none, so every menu child sits in this column, and its
        /// width is whatever is set on this object.
        /// </summary>
        internal ColumnDefinition column_border = new ColumnDefinition { Name = "column_border" };
        /// <summary>
        /// Row 0 of the menu, above Grid_Buttons (row 1) and Grid_ServiceModeOn (row 2).
        /// </summary>
        internal Button Btn_HideButtons = new Button { Name = "Btn_HideButtons" };
        /// <summary>
        /// Holds four buttons in one column, one per row: open, save, archive, calibrate.
        /// </summary>
        internal Grid Grid_Buttons = new Grid { Name = "Grid_Buttons" };
        internal Button Btn_OpenConfig = new Button { Name = "Btn_OpenConfig", Content = "Открыть конфигурацию" };
        internal Button Btn_SaveConfig = new Button { Name = "Btn_SaveConfig", Content = "Сохранить конфигурацию" };
        internal Button Btn_Archive = new Button { Name = "Btn_Archive", Content = "Архив" };
        internal Button Btn_Calibrate = new Button { Name = "Btn_Calibrate", Content = "Корректировка" };
        /// <summary>
        /// Eight buttons in one column, in the order they are passed to AddChildren, from
        /// Btn_Service down to Btn_DoNotTouch.
        /// </summary>
        internal Grid Grid_ServiceModeOn = new Grid { Name = "Grid_ServiceModeOn" };
        internal Button Btn_Service = new Button { Name = "Btn_Service", Content = "Сервисный режим" };
        /// <summary>
        /// Its Click handler, Btn_Upgrade_SW_Click, also serves Btn_Update_SW_Warnin and
        /// Btn_Update_SW_Warning.
        /// </summary>
        internal Button Btn_Upgrade_SW = new Button { Name = "Btn_Upgrade_SW", Content = "Обновить ПО" };
        /// <summary>
        /// Gets no text content. Its Content is a horizontal StackPanel holding Img_Mute followed
        /// by Label_Mute.
        /// </summary>
        internal Button Btn_Mute = new Button { Name = "Btn_Mute" };
        internal Image Img_Mute = new Image { Name = "Img_Mute" };
        internal TextBlock Label_Mute = new TextBlock { Name = "Label_Mute" };
        internal Button Btn_Reset = new Button { Name = "Btn_Reset", Content = "Перезагрузка" };
        internal Button Btn_ChangePassword = new Button { Name = "Btn_ChangePassword", Content = "Сменить пароль" };
        internal Button Btn_Autocorrection = new Button { Name = "Btn_Autocorrection", Content = "Автокорректировка" };
        internal Button Btn_FactoryMode = new Button { Name = "Btn_FactoryMode", Content = "Заводской режим" };
        internal Button Btn_DoNotTouch = new Button { Name = "Btn_DoNotTouch", Content = "Не трогать" };

        // Основная область
        internal Grid Grid_Main = new Grid { Name = "Grid_Main" };
        /// <summary>
        /// The three device images share one unnamed grid with no row or column definitions, so
        /// they occupy the same cell. They are drawn in the order TOP, BOT, CAP, each over the
        /// previous one.
        /// </summary>
        internal Image Img_PG_TOP = new Image { Name = "Img_PG_TOP" };
        internal Image Img_PG_BOT = new Image { Name = "Img_PG_BOT" };
        internal Image Img_PG_CAP = new Image { Name = "Img_PG_CAP" };

        // Схема расположения сенсоров
        internal Grid Grid_Scheme = new Grid { Name = "Grid_Scheme" };
        /// <summary>
        /// All six scheme buttons are wired to Btn_Scheme_SensorTC1_Click, so the sender is the
        /// only thing that tells them apart. With three columns, TC1, EC1 and O2 fill row 0 and
        /// EC2, TC2 and EC3 fill row 1.
        /// </summary>
        internal Button Btn_Scheme_SensorTC1 = new Button { Name = "Btn_Scheme_SensorTC1" };
        internal Button Btn_Scheme_SensorEC1 = new Button { Name = "Btn_Scheme_SensorEC1" };
        internal Button Btn_Scheme_SensorO2 = new Button { Name = "Btn_Scheme_SensorO2" };
        internal Button Btn_Scheme_SensorEC2 = new Button { Name = "Btn_Scheme_SensorEC2" };
        internal Button Btn_Scheme_SensorTC2 = new Button { Name = "Btn_Scheme_SensorTC2" };
        internal Button Btn_Scheme_SensorEC3 = new Button { Name = "Btn_Scheme_SensorEC3" };

        // График
        internal Grid Grid_Chart = new Grid { Name = "Grid_Chart" };
        /// <summary>
        /// Its 18 children are placed with as many columns as children, which gives a single row.
        /// Each chart line takes three adjacent cells: checkbox, label, toggle button.
        /// </summary>
        internal Grid Grid_ChartButtons = new Grid { Name = "Grid_ChartButtons" };
        /// <summary>
        /// InitializeComponent attaches no handler to the checkboxes; only the toggle buttons get a
        /// Click handler.
        /// </summary>
        internal CheckBox ChBox_LineVisible_1 = new CheckBox { Name = "ChBox_LineVisible_1" };
        internal Label Label_LineVisible_1 = new Label { Name = "Label_LineVisible_1" };
        internal CheckBox ChBox_LineVisible_2 = new CheckBox { Name = "ChBox_LineVisible_2" };
        internal Label Label_LineVisible_2 = new Label { Name = "Label_LineVisible_2" };
        internal CheckBox ChBox_LineVisible_3 = new CheckBox { Name = "ChBox_LineVisible_3" };
        internal Label Label_LineVisible_3 = new Label { Name = "Label_LineVisible_3" };
        internal CheckBox ChBox_LineVisible_4 = new CheckBox { Name = "ChBox_LineVisible_4" };
        internal Label Label_LineVisible_4 = new Label { Name = "Label_LineVisible_4" };
        internal CheckBox ChBox_LineVisible_5 = new CheckBox { Name = "ChBox_LineVisible_5" };
        internal Label Label_LineVisible_5 = new Label { Name = "Label_LineVisible_5" };
        internal CheckBox ChBox_LineVisible_6 = new CheckBox { Name = "ChBox_LineVisible_6" };
        internal Label Label_LineVisible_6 = new Label { Name = "Label_LineVisible_6" };
        /// <summary>
        /// All six toggle buttons share Btn_LineVisibleToggle_Click.
        /// </summary>
        internal Button Btn_LineVisibleToggle_1 = new Button { Name = "Btn_LineVisibleToggle_1", Content = "Вкл./выкл." };
        internal Button Btn_LineVisibleToggle_2 = new Button { Name = "Btn_LineVisibleToggle_2", Content = "Вкл./выкл." };
        internal Button Btn_LineVisibleToggle_3 = new Button { Name = "Btn_LineVisibleToggle_3", Content = "Вкл./выкл." };
        internal Button Btn_LineVisibleToggle_4 = new Button { Name = "Btn_LineVisibleToggle_4", Content = "Вкл./выкл." };
        internal Button Btn_LineVisibleToggle_5 = new Button { Name = "Btn_LineVisibleToggle_5", Content = "Вкл./выкл." };
        internal Button Btn_LineVisibleToggle_6 = new Button { Name = "Btn_LineVisibleToggle_6", Content = "Вкл./выкл." };
        /// <summary>
        /// Two columns in one row: Btn_ShowADC in column 0, SP_ChartRange in column 1.
        /// </summary>
        internal Grid Grid_ChartRange = new Grid { Name = "Grid_ChartRange" };
        internal Button Btn_ShowADC = new Button { Name = "Btn_ShowADC", Content = "Показать АЦП" };
        /// <summary>
        /// A StackPanel with its default vertical orientation, holding the minimum box, the maximum
        /// box and the set button.
        /// </summary>
        internal StackPanel SP_ChartRange = new StackPanel { Name = "SP_ChartRange" };
        /// <summary>
        /// Wired directly rather than through WireTextBox. It gets TBox_PreviewKeyDown and
        /// NumberValidationTextBox, but no KeyUp TBox_CheckChanges handler and no command-preview
        /// handler. TBox_AxisY_MaxValue is wired the same way.
        /// </summary>
        internal TextBox TBox_AxisY_MinValue = new TextBox { Name = "TBox_AxisY_MinValue" };
        internal TextBox TBox_AxisY_MaxValue = new TextBox { Name = "TBox_AxisY_MaxValue" };
        internal Button Btn_SetChartRange = new Button { Name = "Btn_SetChartRange", Content = "Установить" };
        /// <summary>
        /// Third child of Grid_Chart and its stretch element, so row 2 and the single column of
        /// Grid_Chart take the free space. Grid_Chart is itself the stretch element of Grid_Main,
        /// in column 2.
        /// </summary>
        internal LiveCharts.Wpf.CartesianChart Chart = new LiveCharts.Wpf.CartesianChart { Name = "Chart" };
        /// <summary>
        /// Each axis gets its separator first and is then placed alone in a new AxesCollection,
        /// which replaces the chart's axis list.
        /// </summary>
        internal LiveCharts.Wpf.Axis Chart_AxisX = new LiveCharts.Wpf.Axis { Name = "Chart_AxisX" };
        internal LiveCharts.Wpf.Separator X_Sep = new LiveCharts.Wpf.Separator { Name = "X_Sep" };
        internal LiveCharts.Wpf.Axis Chart_AxisY = new LiveCharts.Wpf.Axis { Name = "Chart_AxisY" };
        internal LiveCharts.Wpf.Separator Y_Sep = new LiveCharts.Wpf.Separator { Name = "Y_Sep" };

        // Дисплей прибора
        internal Grid Grid_DeviceDisplay = new Grid { Name = "Grid_DeviceDisplay" };
        /// <summary>
        /// Grid_DeviceDisplay gets 48 children in six columns, so the argument order forms eight
        /// rows: this status row (date button, temperature, charge, voltage, charge bar, battery
        /// settings), then channel buttons, gas types, units, concentrations, ADC values, Z labels
        /// and S labels. Channel n therefore always lands in column n-1.
        /// </summary>
        internal Button Btn_DateTime = new Button { Name = "Btn_DateTime" };
        internal Label Label_Temperature = new Label { Name = "Label_Temperature" };
        internal Label Label_Charge = new Label { Name = "Label_Charge" };
        internal Label Label_Voltage = new Label { Name = "Label_Voltage" };
        /// <summary>
        /// Row 0, column 4 of the device display.
        /// </summary>
        internal ProgressBar PrBar_Charge = new ProgressBar { Name = "PrBar_Charge" };
        internal Button Btn_BatterySettings = new Button { Name = "Btn_BatterySettings", Content = "Настройки батареи" };
        internal Label Label_Ch1_GasType = new Label { Name = "Label_Ch1_GasType" };
        internal Label Label_Ch1_Units = new Label { Name = "Label_Ch1_Units" };
        internal Label Label_Z1 = new Label { Name = "Label_Z1" };
        internal Label Label_Ch1_Concentration = new Label { Name = "Label_Ch1_Concentration" };
        internal Label Label_Ch1_ADC = new Label { Name = "Label_Ch1_ADC" };
        internal Label Label_S1 = new Label { Name = "Label_S1" };
        internal Label Label_Ch2_GasType = new Label { Name = "Label_Ch2_GasType" };
        internal Label Label_Ch2_Units = new Label { Name = "Label_Ch2_Units" };
        internal Label Label_Z2 = new Label { Name = "Label_Z2" };
        internal Label Label_Ch2_Concentration = new Label { Name = "Label_Ch2_Concentration" };
        internal Label Label_Ch2_ADC = new Label { Name = "Label_Ch2_ADC" };
        internal Label Label_S2 = new Label { Name = "Label_S2" };
        internal Label Label_Ch3_GasType = new Label { Name = "Label_Ch3_GasType" };
        internal Label Label_Ch3_Units = new Label { Name = "Label_Ch3_Units" };
        internal Label Label_Z3 = new Label { Name = "Label_Z3" };
        internal Label Label_Ch3_Concentration = new Label { Name = "Label_Ch3_Concentration" };
        internal Label Label_Ch3_ADC = new Label { Name = "Label_Ch3_ADC" };
        internal Label Label_S3 = new Label { Name = "Label_S3" };
        internal Label Label_Ch4_GasType = new Label { Name = "Label_Ch4_GasType" };
        internal Label Label_Ch4_Units = new Label { Name = "Label_Ch4_Units" };
        internal Label Label_Z4 = new Label { Name = "Label_Z4" };
        internal Label Label_Ch4_Concentration = new Label { Name = "Label_Ch4_Concentration" };
        internal Label Label_Ch4_ADC = new Label { Name = "Label_Ch4_ADC" };
        internal Label Label_S4 = new Label { Name = "Label_S4" };
        /// <summary>
        /// Declared before the Ch5 gas type, but the layout follows only the AddChildren order,
        /// which puts this label in row 4, column 4.
        /// </summary>
        internal Label Label_Ch5_Concentration = new Label { Name = "Label_Ch5_Concentration" };
        internal Label Label_Ch5_ADC = new Label { Name = "Label_Ch5_ADC" };
        internal Label Label_S5 = new Label { Name = "Label_S5" };
        internal Label Label_Ch5_GasType = new Label { Name = "Label_Ch5_GasType" };
        internal Label Label_Ch5_Units = new Label { Name = "Label_Ch5_Units" };
        internal Label Label_Z5 = new Label { Name = "Label_Z5" };
        internal Label Label_Ch6_Concentration = new Label { Name = "Label_Ch6_Concentration" };
        internal Label Label_Ch6_ADC = new Label { Name = "Label_Ch6_ADC" };
        internal Label Label_S6 = new Label { Name = "Label_S6" };
        internal Label Label_Ch6_GasType = new Label { Name = "Label_Ch6_GasType" };
        internal Label Label_Ch6_Units = new Label { Name = "Label_Ch6_Units" };
        internal Label Label_Z6 = new Label { Name = "Label_Z6" };
        /// <summary>
        /// All six channel buttons share Btn_Channel_1_Click and fill row 1 of the device display.
        /// </summary>
        internal Button Btn_Channel_1 = new Button { Name = "Btn_Channel_1", Content = "Канал 1" };
        internal Button Btn_Channel_2 = new Button { Name = "Btn_Channel_2", Content = "Канал 2" };
        internal Button Btn_Channel_3 = new Button { Name = "Btn_Channel_3", Content = "Канал 3" };
        internal Button Btn_Channel_4 = new Button { Name = "Btn_Channel_4", Content = "Канал 4" };
        internal Button Btn_Channel_5 = new Button { Name = "Btn_Channel_5", Content = "Канал 5" };
        internal Button Btn_Channel_6 = new Button { Name = "Btn_Channel_6", Content = "Канал 6" };

        // Настройки сенсора
        internal Border Border_SensorInfo = new Border { Name = "Border_SensorInfo" };
        /// <summary>
        /// Child of Border_SensorInfo. Its nine children sit one per row in a single column, with
        /// Grid_SensorDataFields last, in row 8.
        /// </summary>
        internal Grid Grid_SensorData = new Grid { Name = "Grid_SensorData" };
        internal Label Label_ChannelData = new Label { Name = "Label_ChannelData" };
        internal Button Btn_SensorSaveConfig = new Button { Name = "Btn_SensorSaveConfig", Content = "Сохранить" };
        internal Button Btn_SensorOpenConfig = new Button { Name = "Btn_SensorOpenConfig", Content = "Открыть" };
        internal Button Btn_SensorOpenCoefs = new Button { Name = "Btn_SensorOpenCoefs", Content = "Таблица коэффициентов" };
        internal Button Btn_LMP = new Button { Name = "Btn_LMP", Content = "LMP" };
        internal Label Label_SettingsUpdated = new Label { Name = "Label_SettingsUpdated" };
        /// <summary>
        /// Row 6 of Grid_SensorData, directly above Btn_ReadSensorData.
        /// </summary>
        internal Button Btn_WriteSensorData = new Button { Name = "Btn_WriteSensorData", Content = "Записать" };
        internal Button Btn_ReadSensorData = new Button { Name = "Btn_ReadSensorData", Content = "Считать" };
        /// <summary>
        /// Gets seven Auto-width columns from the ColDef_SensorData fields and 18 Auto rows, 0 to
        /// 17. InitializeComponent itself positions only Grid_DeltaPeriod (column 4) and
        /// Btn_CalibDate (column 5); every other child keeps the default row 0, column 0.
        /// </summary>
        internal Grid Grid_SensorDataFields = new Grid { Name = "Grid_SensorDataFields" };
        /// <summary>
        /// Its width, like those of the six following definitions, is set to Auto by the loop over
        /// all column definitions after they are added.
        /// </summary>
        internal ColumnDefinition ColDef_SensorData_1 = new ColumnDefinition { Name = "ColDef_SensorData_1" };
        internal ColumnDefinition ColDef_SensorData_2 = new ColumnDefinition { Name = "ColDef_SensorData_2" };
        internal ColumnDefinition ColDef_SensorData_3 = new ColumnDefinition { Name = "ColDef_SensorData_3" };
        internal ColumnDefinition ColDef_SensorData_4 = new ColumnDefinition { Name = "ColDef_SensorData_4" };
        internal ColumnDefinition ColDef_SensorData_5 = new ColumnDefinition { Name = "ColDef_SensorData_5" };
        internal ColumnDefinition ColDef_SensorData_6 = new ColumnDefinition { Name = "ColDef_SensorData_6" };
        internal ColumnDefinition ColDef_SensorData_7 = new ColumnDefinition { Name = "ColDef_SensorData_7" };
        /// <summary>
        /// Children are caption, TBox_SensorType, Cbox_SensorType and the lock. The combo box gets
        /// no column of its own, so it shares the text box's Star column 1 and, being added later,
        /// is drawn over it.
        /// </summary>
        internal Grid Grid_SensorType = new Grid { Name = "Grid_SensorType" };
        internal TextBox TBox_SensorType = new TextBox { Name = "TBox_SensorType" };
        /// <summary>
        /// Filled with eight items, so selection indices run 0 to 7; SelectionChanged goes to the
        /// shared Cbox_SelectionChanged.
        /// </summary>
        internal ComboBox Cbox_SensorType = new ComboBox { Name = "Cbox_SensorType" };
        /// <summary>
        /// Each lock grid must be the last child of its field grid. The layout loop takes the last
        /// child as the lock, gives it no column of its own, then moves it to column 1 spanning
        /// every remaining column, which covers all but the caption.
        /// </summary>
        internal Grid Grid_SensorTypeLock = new Grid { Name = "Grid_SensorTypeLock" };
        /// <summary>
        /// Caption, text box and lock only, so the field has two columns. The lock sits in column 1
        /// with span 1, over the text box.
        /// </summary>
        internal Grid Grid_Gas = new Grid { Name = "Grid_Gas" };
        /// <summary>
        /// Wired with TBox_GasFormula_PreviewKeyDown instead of TBox_PreviewKeyDown, with number
        /// validation still on.
        /// </summary>
        internal TextBox TBox_GasFormula = new TextBox { Name = "TBox_GasFormula" };
        internal Grid Grid_GasLock = new Grid { Name = "Grid_GasLock" };
        internal Grid Grid_UnitsMeas = new Grid { Name = "Grid_UnitsMeas" };
        internal TextBox TBox_Units = new TextBox { Name = "TBox_Units" };
        /// <summary>
        /// Gets the same six unit items as Cbox_SensorUnitsView. The loop creates a separate
        /// ComboBoxItem for each box because a WPF element can have only one parent.
        /// </summary>
        internal ComboBox Cbox_SensorUnitsMeas = new ComboBox { Name = "Cbox_SensorUnitsMeas" };
        internal Grid Grid_UnitsMeasLock = new Grid { Name = "Grid_UnitsMeasLock" };
        internal Grid Grid_UnitsView = new Grid { Name = "Grid_UnitsView" };
        internal TextBox TBox_UnitsDisplay = new TextBox { Name = "TBox_UnitsDisplay" };
        internal ComboBox Cbox_SensorUnitsView = new ComboBox { Name = "Cbox_SensorUnitsView" };
        internal Grid Grid_UnitsViewLock = new Grid { Name = "Grid_UnitsViewLock" };
        /// <summary>
        /// Items "0" to "0.000" have indices 0 to 3, each equal to its count of decimal places.
        /// Cbox_SensorDiscrView gets the same list in separate item objects.
        /// </summary>
        internal Grid Grid_DiscrMeas = new Grid { Name = "Grid_DiscrMeas" };
        internal TextBox TBox_DiscrMeas = new TextBox { Name = "TBox_DiscrMeas" };
        internal ComboBox Cbox_SensorDiscrMeas = new ComboBox { Name = "Cbox_SensorDiscrMeas" };
        internal Grid Grid_DiscrMeasLock = new Grid { Name = "Grid_DiscrMeasLock" };
        internal Grid Grid_DiscrView = new Grid { Name = "Grid_DiscrView" };
        internal TextBox TBox_DiscrView = new TextBox { Name = "TBox_DiscrView" };
        internal ComboBox Cbox_SensorDiscrView = new ComboBox { Name = "Cbox_SensorDiscrView" };
        internal Grid Grid_DiscrViewLock = new Grid { Name = "Grid_DiscrViewLock" };
        internal Grid Grid_Range = new Grid { Name = "Grid_Range" };
        internal TextBox TBox_Range = new TextBox { Name = "TBox_Range" };
        internal Label Label_UnitsRange = new Label { Name = "Label_UnitsRange" };
        internal Grid Grid_RangeLock = new Grid { Name = "Grid_RangeLock" };
        internal Grid Grid_ADC_Zero = new Grid { Name = "Grid_ADC_Zero" };
        internal TextBox TBox_ADC_Zero = new TextBox { Name = "TBox_ADC_Zero" };
        internal Grid Grid_ADC_Zero_Lock = new Grid { Name = "Grid_ADC_Zero_Lock" };
        internal Grid Grid_ADC_Span = new Grid { Name = "Grid_ADC_Span" };
        internal TextBox TBox_ADC_Span = new TextBox { Name = "TBox_ADC_Span" };
        internal Grid Grid_ADC_Span_Lock = new Grid { Name = "Grid_ADC_Span_Lock" };
        internal Grid Grid_SensorGain = new Grid { Name = "Grid_SensorGain" };
        internal TextBox TBox_Gain = new TextBox { Name = "TBox_Gain" };
        /// <summary>
        /// Filled from gain_arr, one item per value in array order, showing gain.ToString(). It
        /// shares Cbox_SelectionChanged with the other sensor combo boxes.
        /// </summary>
        internal ComboBox Cbox_SensorGain = new ComboBox { Name = "Cbox_SensorGain" };
        internal Grid Grid_Gain_Lock = new Grid { Name = "Grid_Gain_Lock" };
        internal Grid Grid_CalibConc = new Grid { Name = "Grid_CalibConc" };
        internal TextBox TBox_CalibConc = new TextBox { Name = "TBox_CalibConc" };
        internal Label Label_UnitsCalibConc = new Label { Name = "Label_UnitsCalibConc" };
        internal Grid Grid_CalibConc_Lock = new Grid { Name = "Grid_CalibConc_Lock" };
        internal Grid Grid_DeadZone = new Grid { Name = "Grid_DeadZone" };
        internal TextBox TBox_DeadZone = new TextBox { Name = "TBox_DeadZone" };
        internal Label Label_UnitsDeadZone = new Label { Name = "Label_UnitsDeadZone" };
        internal Grid Grid_DeadZone_Lock = new Grid { Name = "Grid_DeadZone_Lock" };
        internal Grid Grid_MolarMass = new Grid { Name = "Grid_MolarMass" };
        internal TextBox TBox_MolarMass = new TextBox { Name = "TBox_MolarMass" };
        internal Label Label_Units_MolarMass = new Label { Name = "Label_Units_MolarMass" };
        internal Grid Grid_MolarMass_Lock = new Grid { Name = "Grid_MolarMass_Lock" };
        internal Grid Grid_MesPID = new Grid { Name = "Grid_MesPID" };
        internal TextBox TBox_MesPID = new TextBox { Name = "TBox_MesPID" };
        internal Label Label_Units_MesPID = new Label { Name = "Label_Units_MesPID" };
        internal Grid Grid_MesPID_Lock = new Grid { Name = "Grid_MesPID_Lock" };
        internal Grid Grid_PerPID = new Grid { Name = "Grid_PerPID" };
        internal TextBox TBox_PerPID = new TextBox { Name = "TBox_PerPID" };
        internal Label Label_Units_PerPID = new Label { Name = "Label_Units_PerPID" };
        internal Grid Grid_PerPID_Lock = new Grid { Name = "Grid_PerPID_Lock" };
        internal Grid Grid_TH_TC = new Grid { Name = "Grid_TH_TC" };
        /// <summary>
        /// Unlike most captions, which are unnamed labels created inline, this caption is a field
        /// with its text set at declaration.
        /// </summary>
        internal Label Label_TH_TC = new Label { Name = "Label_TH_TC", Content = "Порог ТК" };
        internal TextBox TBox_TH_TC = new TextBox { Name = "TBox_TH_TC" };
        internal Label Label_UnitsThreshTC = new Label { Name = "Label_UnitsThreshTC" };
        internal Grid Grid_TH_TC_Lock = new Grid { Name = "Grid_TH_TC_Lock" };
        /// <summary>
        /// Example of the field layout: caption column 0 (Auto), Btn_Lim1_Sign column 1 (Auto),
        /// TBox_Limit_1 column 2 (Star), units label column 3 (Auto). The lock then goes to column
        /// 1 with span 3, covering everything after the caption.
        /// </summary>
        internal Grid Grid_Limit_1 = new Grid { Name = "Grid_Limit_1" };
        /// <summary>
        /// The three sign buttons and the three alarm edit buttons all share Btn_Alarm1_Edit_Click.
        /// </summary>
        internal Button Btn_Lim1_Sign = new Button { Name = "Btn_Lim1_Sign" };
        internal TextBox TBox_Limit_1 = new TextBox { Name = "TBox_Limit_1" };
        internal Label Label_Units_Limit1 = new Label { Name = "Label_Units_Limit1" };
        internal Grid Grid_Limit_1_Lock = new Grid { Name = "Grid_Limit_1_Lock" };
        internal Grid Grid_Limit_2 = new Grid { Name = "Grid_Limit_2" };
        internal Button Btn_Lim2_Sign = new Button { Name = "Btn_Lim2_Sign" };
        internal TextBox TBox_Limit_2 = new TextBox { Name = "TBox_Limit_2" };
        internal Label Label_Units_Limit2 = new Label { Name = "Label_Units_Limit2" };
        internal Grid Grid_Limit_2_Lock = new Grid { Name = "Grid_Limit_2_Lock" };
        internal Grid Grid_Limit_3 = new Grid { Name = "Grid_Limit_3" };
        internal Button Btn_Lim3_Sign = new Button { Name = "Btn_Lim3_Sign" };
        internal TextBox TBox_Limit_3 = new TextBox { Name = "TBox_Limit_3" };
        internal Label Label_Units_Limit3 = new Label { Name = "Label_Units_Limit3" };
        internal Grid Grid_Limit_3_Lock = new Grid { Name = "Grid_Limit_3_Lock" };
        internal Grid Grid_Hysteresis_1 = new Grid { Name = "Grid_Hysteresis_1" };
        internal TextBox TBox_Hysteresis_1 = new TextBox { Name = "TBox_Hysteresis_1" };
        internal Label Label_Units_Hyster1 = new Label { Name = "Label_Units_Hyster1" };
        internal Grid Grid_Hysteresis_1_Lock = new Grid { Name = "Grid_Hysteresis_1_Lock" };
        internal Grid Grid_Hysteresis_2 = new Grid { Name = "Grid_Hysteresis_2" };
        internal TextBox TBox_Hysteresis_2 = new TextBox { Name = "TBox_Hysteresis_2" };
        internal Label Label_Units_Hyster2 = new Label { Name = "Label_Units_Hyster2" };
        internal Grid Grid_Hysteresis_2_Lock = new Grid { Name = "Grid_Hysteresis_2_Lock" };
        internal Grid Grid_Hysteresis_3 = new Grid { Name = "Grid_Hysteresis_3" };
        internal TextBox TBox_Hysteresis_3 = new TextBox { Name = "TBox_Hysteresis_3" };
        internal Label Label_Units_Hyster3 = new Label { Name = "Label_Units_Hyster3" };
        internal Grid Grid_Hysteresis_3_Lock = new Grid { Name = "Grid_Hysteresis_3_Lock" };
        /// <summary>
        /// Columns are caption (Auto), text box (Star) and edit button (Auto). The lock spans
        /// columns 1 and 2, over both the text box and the button.
        /// </summary>
        internal Grid Grid_Alarm_1 = new Grid { Name = "Grid_Alarm_1" };
        internal TextBox TBox_Alarm_1 = new TextBox { Name = "TBox_Alarm_1" };
        internal Button Btn_Alarm_1_Edit = new Button { Name = "Btn_Alarm_1_Edit", Content = "Сигнализация" };
        internal Grid Grid_Alarm_1_Lock = new Grid { Name = "Grid_Alarm_1_Lock" };
        internal Grid Grid_Alarm_2 = new Grid { Name = "Grid_Alarm_2" };
        internal TextBox TBox_Alarm_2 = new TextBox { Name = "TBox_Alarm_2" };
        internal Button Btn_Alarm_2_Edit = new Button { Name = "Btn_Alarm_2_Edit", Content = "Сигнализация" };
        internal Grid Grid_Alarm_2_Lock = new Grid { Name = "Grid_Alarm_2_Lock" };
        internal Grid Grid_Alarm_3 = new Grid { Name = "Grid_Alarm_3" };
        internal TextBox TBox_Alarm_3 = new TextBox { Name = "TBox_Alarm_3" };
        internal Button Btn_Alarm_3_Edit = new Button { Name = "Btn_Alarm_3_Edit", Content = "Сигнализация" };
        internal Grid Grid_Alarm_3_Lock = new Grid { Name = "Grid_Alarm_3_Lock" };
        internal Grid Grid_WarmUpTime = new Grid { Name = "Grid_WarmUpTime" };
        internal TextBox TBox_WarmUpTime = new TextBox { Name = "TBox_WarmUpTime" };
        internal Label Label_WarmUpSeconds = new Label { Name = "Label_WarmUpSeconds" };
        internal Grid Grid_WarmUpTime_Lock = new Grid { Name = "Grid_WarmUpTime_Lock" };
        internal Grid Grid_Delta = new Grid { Name = "Grid_Delta" };
        internal TextBox TBox_Delta = new TextBox { Name = "TBox_Delta" };
        internal Label Label_Units_Delta = new Label { Name = "Label_Units_Delta" };
        internal Grid Grid_Delta_Lock = new Grid { Name = "Grid_Delta_Lock" };
        /// <summary>
        /// After the field layout loop it is moved to column 4 of Grid_SensorDataFields, the only
        /// field grid given a column there.
        /// </summary>
        internal Grid Grid_DeltaPeriod = new Grid { Name = "Grid_DeltaPeriod" };
        internal TextBox TBox_DeltaPeriod = new TextBox { Name = "TBox_DeltaPeriod" };
        internal Label Label_DeltaSeconds = new Label { Name = "Label_DeltaSeconds" };
        internal Grid Grid_DeltaPeriod_Lock = new Grid { Name = "Grid_DeltaPeriod_Lock" };
        internal Grid Grid_CalibPeriod = new Grid { Name = "Grid_CalibPeriod" };
        internal TextBox TBox_CalibPeriod = new TextBox { Name = "TBox_CalibPeriod" };
        internal Label Label_CalibPeriodDays = new Label { Name = "Label_CalibPeriodDays" };
        internal Grid Grid_CalibPeriod_Lock = new Grid { Name = "Grid_CalibPeriod_Lock" };
        /// <summary>
        /// Caption, text box and lock give two columns. Both the caption and the text box carry a
        /// ToolTip object taken from the ToolTip_ fields below.
        /// </summary>
        internal Grid Grid_CalibDate = new Grid { Name = "Grid_CalibDate" };
        internal Label Label_CalibDate = new Label { Name = "Label_CalibDate", Content = "Дата корректировки" };
        /// <summary>
        /// Assigned as Label_CalibDate's ToolTip; its content is not set in InitializeComponent.
        /// </summary>
        internal ToolTip ToolTip_Label_CalibDate = new ToolTip { Name = "ToolTip_Label_CalibDate" };
        internal TextBox TBox_CalibDate = new TextBox { Name = "TBox_CalibDate" };
        internal ToolTip ToolTip_TBox_CalibDate = new ToolTip { Name = "ToolTip_TBox_CalibDate" };
        internal Grid Grid_CalibDate_Lock = new Grid { Name = "Grid_CalibDate_Lock" };
        internal Grid Grid_Ex = new Grid { Name = "Grid_Ex" };
        internal Label Label_Ex = new Label { Name = "Label_Ex", Content = "Время экспозиции" };
        internal TextBox TBox_Ex = new TextBox { Name = "TBox_Ex" };
        internal Label Label_Units_Ex = new Label { Name = "Label_Units_Ex" };
        internal Grid Grid_Ex_Lock = new Grid { Name = "Grid_Ex_Lock" };
        /// <summary>
        /// Last child of Grid_SensorDataFields and not a Grid, so the lock loop skips it. It is
        /// placed in column 5.
        /// </summary>
        internal Button Btn_CalibDate = new Button { Name = "Btn_CalibDate", Content = "Текущая дата корректировки" };

        // Информация о приборе
        internal Grid Grid_DeviceInfo = new Grid { Name = "Grid_DeviceInfo" };
        /// <summary>
        /// Grid_DeviceInfo has one column, so its 31 children each get their own row in argument
        /// order. This label is row 0, and the four factory/read/write buttons end the list in rows
        /// 27 to 30.
        /// </summary>
        internal Label Label_DeviceInfo = new Label { Name = "Label_DeviceInfo" };
        /// <summary>
        /// This button is in row 1 and Btn_Update_SW_Warning is in row 10; both use
        /// Btn_Upgrade_SW_Click.
        /// </summary>
        internal Button Btn_Update_SW_Warnin = new Button { Name = "Btn_Update_SW_Warnin", Content = "Обновить ПО" };
        /// <summary>
        /// Wired through WireTextBox with TBox_GasFormula_PreviewKeyDown and number validation,
        /// like TBox_MB_Addr, TBox_Period and TBox_VerifPeriod.
        /// </summary>
        internal TextBox TBox_SN = new TextBox { Name = "TBox_SN" };
        /// <summary>
        /// The hardware, bootloader and firmware version boxes and TBox_MotoHours are never passed
        /// to WireTextBox, so InitializeComponent attaches no handlers to them.
        /// </summary>
        internal TextBox TBox_HW_Vers = new TextBox { Name = "TBox_HW_Vers" };
        internal TextBox TBox_BL_Vers = new TextBox { Name = "TBox_BL_Vers" };
        internal TextBox TBox_FW_Vers = new TextBox { Name = "TBox_FW_Vers" };
        internal Button Btn_Update_SW_Warning = new Button { Name = "Btn_Update_SW_Warning", Content = "Обновить ПО" };
        internal TextBox TBox_MB_Addr = new TextBox { Name = "TBox_MB_Addr" };
        /// <summary>
        /// Shares Btn_setDateNow_Click with Btn_DT_VerifDate. Each button sits in the row just
        /// above its date text box.
        /// </summary>
        internal Button Btn_DT_ManufDate = new Button { Name = "Btn_DT_ManufDate", Content = "Текущая дата" };
        /// <summary>
        /// WireTextBox is called with numberValidation false, so this box and TBox_VerifDate get no
        /// NumberValidationTextBox handler.
        /// </summary>
        internal TextBox TBox_ManufTime = new TextBox { Name = "TBox_ManufTime" };
        internal Button Btn_DT_VerifDate = new Button { Name = "Btn_DT_VerifDate", Content = "Текущая дата" };
        internal TextBox TBox_VerifDate = new TextBox { Name = "TBox_VerifDate" };
        internal TextBox TBox_MotoHours = new TextBox { Name = "TBox_MotoHours" };
        internal TextBox TBox_Period = new TextBox { Name = "TBox_Period" };
        internal TextBox TBox_VerifPeriod = new TextBox { Name = "TBox_VerifPeriod" };
        /// <summary>
        /// Shares one cell of an unnamed grid with Cbox_AutoCorr. The combo box is added second, so
        /// it is drawn over this box.
        /// </summary>
        internal TextBox TBox_AutoCorr = new TextBox { Name = "TBox_AutoCorr" };
        /// <summary>
        /// Item 0 is off and item 1 is on. It uses the shared Cbox_SelectionChanged.
        /// </summary>
        internal ComboBox Cbox_AutoCorr = new ComboBox { Name = "Cbox_AutoCorr" };
        internal Button Btn_SaveFactorySettings = new Button { Name = "Btn_SaveFactorySettings", Content = "Сохранить заводские настройки" };
        internal Button Btn_ResetToFactorySettings = new Button { Name = "Btn_ResetToFactorySettings", Content = "Восстановить заводские настройки" };
        internal Button Btn_UpdateDeviceInfo = new Button { Name = "Btn_UpdateDeviceInfo", Content = "Считать" };
        internal Button Btn_WriteDeviceInfo = new Button { Name = "Btn_WriteDeviceInfo", Content = "Записать" };

        // Строка состояния
        internal Grid Grid_Status = new Grid { Name = "Grid_Status" };
        /// <summary>
        /// Grid_Status puts its 17 children in a single row, one column each. Label_ProgStatus, at
        /// index 10, gets the Star width.
        /// </summary>
        internal Label Label_DeviceStatus = new Label { Name = "Label_DeviceStatus" };
        internal Label Label_StatusResult = new Label { Name = "Label_StatusResult" };
        internal TextBlock TBlock_Status = new TextBlock { Name = "TBlock_Status" };
        internal Ellipse Connected_Dot_0 = new Ellipse { Name = "Connected_Dot_0" };
        /// <summary>
        /// Handles DropDownOpened and DropDownClosed. No items are added to it in
        /// InitializeComponent.
        /// </summary>
        internal ComboBox Cbox_ports = new ComboBox { Name = "Cbox_ports" };
        internal Button Btn_connect = new Button { Name = "Btn_connect" };
        internal Label Label_DevAddr = new Label { Name = "Label_DevAddr", Content = "Адрес" };
        /// <summary>
        /// Wired directly with TBox_PreviewKeyDown and NumberValidationTextBox, so it has no KeyUp
        /// or command-preview handler.
        /// </summary>
        internal TextBox TBox_DevAddr = new TextBox { Name = "TBox_DevAddr" };
        internal Button Btn_ChangeAdapterName = new Button { Name = "Btn_ChangeAdapterName", Content = "Имя адаптера" };
        internal TextBlock TextBlock_AdapterName = new TextBlock { Name = "TextBlock_AdapterName" };
        /// <summary>
        /// Column 10 of the status row and its stretch element. Column 11 holds an unnamed log
        /// TextBox created locally with a MouseDoubleClick handler, reachable only through
        /// Grid_Status.Children.
        /// </summary>
        internal Label Label_ProgStatus = new Label { Name = "Label_ProgStatus" };
        internal Label Label_AccessLevel = new Label { Name = "Label_AccessLevel" };
        internal Label Label_TX = new Label { Name = "Label_TX" };
        internal Label Label_RX = new Label { Name = "Label_RX" };
        internal Label Label_ERR = new Label { Name = "Label_ERR" };
        /// <summary>
        /// The last status child, in column 16.
        /// </summary>
        internal Button Btn_NullCounters = new Button { Name = "Btn_NullCounters", Content = "Сбросить счётчики" };

        // Затемнение окна во время обмена
        internal Grid Grid_BlackOut = new Grid { Name = "Grid_BlackOut", Visibility = Visibility.Hidden };
        /// <summary>
        /// Grid_BlackOut starts Hidden, spans all three rows and both columns of the root grid, and
        /// is added last, so when shown it is drawn over everything else. Its five children sit one
        /// per row in a single column, rows 0 to 4.
        /// </summary>
        internal Label Label_Reading = new Label { Name = "Label_Reading" };
        internal TextBlock TextBlock_Reading = new TextBlock { Name = "TextBlock_Reading" };
        internal ProgressBar ProgressBar_Connecting = new ProgressBar { Name = "ProgressBar_Connecting" };
        internal TextBlock TextBlock_WriteAllDetails = new TextBlock { Name = "TextBlock_WriteAllDetails" };
        internal Label Label_NoConnection = new Label { Name = "Label_NoConnection" };



        /// <summary>
        /// Метод построения разметки окна и подключения обработчиков событий
        /// </summary>
        private void InitializeComponent()
        {
            Window_Main = this;
            Name = "Window_Main";
            WindowStyle = WindowStyle.None; // заголовок окна - Grid_Head
            Loaded += Window_Loaded;

            // Рамка окна
            Content = Border_MainWindow;
            Border_MainWindow.MouseLeftButtonDown += Border_MouseLeftButtonDown;
            Grid Grid_Root = new Grid();
            Border_MainWindow.Child = Grid_Root;
            AddChildren(Grid_Root, Grid_Head, Grid_Menu, Grid_Main, Grid_Status, Grid_BlackOut);
            // Заголовок сверху, меню слева, основная область в середине, строка состояния снизу, затемнение поверх всего
            Grid_Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid_Root.RowDefinitions.Add(new RowDefinition());
            Grid_Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid_Root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid_Root.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumnSpan(Grid_Head, 2);
            Grid.SetRow(Grid_Menu, 1);
            Grid.SetRow(Grid_Main, 1);
            Grid.SetColumn(Grid_Main, 1);
            Grid.SetRow(Grid_Status, 2);
            Grid.SetColumnSpan(Grid_Status, 2);
            Grid.SetRowSpan(Grid_BlackOut, 3);
            Grid.SetColumnSpan(Grid_BlackOut, 2);

            // Заголовок окна
            Btn_switchTheme.Click += Btn_switchTheme_Click;
            Btn_help.Click += Btn_help_Click;
            Btn_UpdateSW.Click += Btn_UpdateSW_Click;
            Btn_hide.Click += Btn_hide_Click;
            Btn_max.Click += Btn_max_Click;
            Btn_close.Click += Btn_close_Click;
            Btn_OpenWebPage.Click += Btn_OpenWebPage_Click;
            AddChildren(Grid_Head, Label_ProgName, Btn_OpenWebPage, Btn_switchTheme, Btn_help, Btn_UpdateSW, Btn_hide, Btn_max, Btn_close);
            PlaceChildren(Grid_Head, Grid_Head.Children.Count, Label_ProgName);

            // Меню
            Grid_Menu.ColumnDefinitions.Add(column_border);
            Btn_HideButtons.Click += Btn_HideButtons_Click;
            Btn_OpenConfig.Click += Btn_OpenConfig_Click;
            Btn_SaveConfig.Click += Btn_SaveConfig_Click;
            Btn_Archive.Click += Btn_Archive_Click;
            Btn_Calibrate.Click += Btn_Calibrate_Click;
            AddChildren(Grid_Buttons, Btn_OpenConfig, Btn_SaveConfig, Btn_Archive, Btn_Calibrate);
            PlaceChildren(Grid_Buttons, 1);

            Btn_Service.Click += Btn_Service_Click;
            Btn_Upgrade_SW.Click += Btn_Upgrade_SW_Click;
            Btn_Mute.Click += Btn_Mute_Click;
            StackPanel SP_Mute = new StackPanel { Orientation = Orientation.Horizontal };
            AddChildren(SP_Mute, Img_Mute, Label_Mute);
            Btn_Mute.Content = SP_Mute;
            Btn_Reset.Click += Btn_Reset_Click;
            Btn_ChangePassword.Click += Btn_ChangePassword_Click;
            Btn_Autocorrection.Click += Btn_Autocorrection_Click;
            Btn_FactoryMode.Click += Btn_FactoryMode_Click;
            Btn_DoNotTouch.Click += Btn_DoNotTouch_Click;
            AddChildren(Grid_ServiceModeOn, Btn_Service, Btn_Upgrade_SW, Btn_Mute, Btn_Reset, Btn_ChangePassword, Btn_Autocorrection, Btn_FactoryMode, Btn_DoNotTouch);
            PlaceChildren(Grid_ServiceModeOn, 1);
            AddChildren(Grid_Menu, Btn_HideButtons, Grid_Buttons, Grid_ServiceModeOn);
            PlaceChildren(Grid_Menu, 1);

            // Основная область
            Grid_Main.MouseLeftButtonDown += Grid_Main_MouseLeftButtonDown;
            Grid Grid_PG = new Grid(); // изображение прибора: части одна поверх другой
            AddChildren(Grid_PG, Img_PG_TOP, Img_PG_BOT, Img_PG_CAP);
            AddChildren(Grid_Main, Grid_PG, Grid_Scheme, Grid_Chart, Grid_DeviceDisplay, Border_SensorInfo, Grid_DeviceInfo);
            PlaceChildren(Grid_Main, Grid_Main.Children.Count, Grid_Chart);

            // Схема расположения сенсоров - один обработчик на все кнопки
            Btn_Scheme_SensorTC1.Click += Btn_Scheme_SensorTC1_Click;
            Btn_Scheme_SensorEC1.Click += Btn_Scheme_SensorTC1_Click;
            Btn_Scheme_SensorO2.Click += Btn_Scheme_SensorTC1_Click;
            Btn_Scheme_SensorEC2.Click += Btn_Scheme_SensorTC1_Click;
            Btn_Scheme_SensorTC2.Click += Btn_Scheme_SensorTC1_Click;
            Btn_Scheme_SensorEC3.Click += Btn_Scheme_SensorTC1_Click;
            AddChildren(Grid_Scheme, Btn_Scheme_SensorTC1, Btn_Scheme_SensorEC1, Btn_Scheme_SensorO2, Btn_Scheme_SensorEC2, Btn_Scheme_SensorTC2, Btn_Scheme_SensorEC3);
            PlaceChildren(Grid_Scheme, 3);

            // Кнопки видимости линий графика
            Btn_LineVisibleToggle_1.Click += Btn_LineVisibleToggle_Click;
            Btn_LineVisibleToggle_2.Click += Btn_LineVisibleToggle_Click;
            Btn_LineVisibleToggle_3.Click += Btn_LineVisibleToggle_Click;
            Btn_LineVisibleToggle_4.Click += Btn_LineVisibleToggle_Click;
            Btn_LineVisibleToggle_5.Click += Btn_LineVisibleToggle_Click;
            Btn_LineVisibleToggle_6.Click += Btn_LineVisibleToggle_Click;
            AddChildren(Grid_ChartButtons,
                ChBox_LineVisible_1, Label_LineVisible_1, Btn_LineVisibleToggle_1, ChBox_LineVisible_2, Label_LineVisible_2, Btn_LineVisibleToggle_2,
                ChBox_LineVisible_3, Label_LineVisible_3, Btn_LineVisibleToggle_3, ChBox_LineVisible_4, Label_LineVisible_4, Btn_LineVisibleToggle_4,
                ChBox_LineVisible_5, Label_LineVisible_5, Btn_LineVisibleToggle_5, ChBox_LineVisible_6, Label_LineVisible_6, Btn_LineVisibleToggle_6);
            PlaceChildren(Grid_ChartButtons, Grid_ChartButtons.Children.Count);

            // Диапазон графика
            Btn_ShowADC.Click += Btn_ShowADC_Click;
            TBox_AxisY_MinValue.PreviewKeyDown += TBox_PreviewKeyDown;
            TBox_AxisY_MinValue.PreviewTextInput += NumberValidationTextBox;
            TBox_AxisY_MaxValue.PreviewKeyDown += TBox_PreviewKeyDown;
            TBox_AxisY_MaxValue.PreviewTextInput += NumberValidationTextBox;
            Btn_SetChartRange.Click += Btn_SetChartRange_Click;
            AddChildren(SP_ChartRange, TBox_AxisY_MinValue, TBox_AxisY_MaxValue, Btn_SetChartRange);
            AddChildren(Grid_ChartRange, Btn_ShowADC, SP_ChartRange);
            PlaceChildren(Grid_ChartRange, 2);

            // Оси графика
            Chart_AxisX.Separator = X_Sep;
            Chart_AxisY.Separator = Y_Sep;
            Chart.AxisX = new LiveCharts.Wpf.AxesCollection { Chart_AxisX };
            Chart.AxisY = new LiveCharts.Wpf.AxesCollection { Chart_AxisY };
            AddChildren(Grid_Chart, Grid_ChartButtons, Grid_ChartRange, Chart);
            PlaceChildren(Grid_Chart, 1, Chart);

            // Дисплей прибора
            Btn_DateTime.Click += Btn_DateTime_Click;
            Btn_BatterySettings.Click += Btn_BatterySettings_Click;
            Btn_Channel_1.Click += Btn_Channel_1_Click;
            Btn_Channel_2.Click += Btn_Channel_1_Click;
            Btn_Channel_3.Click += Btn_Channel_1_Click;
            Btn_Channel_4.Click += Btn_Channel_1_Click;
            Btn_Channel_5.Click += Btn_Channel_1_Click;
            Btn_Channel_6.Click += Btn_Channel_1_Click;
            AddChildren(Grid_DeviceDisplay, // по столбцу на канал
                Btn_DateTime, Label_Temperature, Label_Charge, Label_Voltage, PrBar_Charge, Btn_BatterySettings,
                Btn_Channel_1, Btn_Channel_2, Btn_Channel_3, Btn_Channel_4, Btn_Channel_5, Btn_Channel_6,
                Label_Ch1_GasType, Label_Ch2_GasType, Label_Ch3_GasType, Label_Ch4_GasType, Label_Ch5_GasType, Label_Ch6_GasType,
                Label_Ch1_Units, Label_Ch2_Units, Label_Ch3_Units, Label_Ch4_Units, Label_Ch5_Units, Label_Ch6_Units,
                Label_Ch1_Concentration, Label_Ch2_Concentration, Label_Ch3_Concentration, Label_Ch4_Concentration, Label_Ch5_Concentration, Label_Ch6_Concentration,
                Label_Ch1_ADC, Label_Ch2_ADC, Label_Ch3_ADC, Label_Ch4_ADC, Label_Ch5_ADC, Label_Ch6_ADC,
                Label_Z1, Label_Z2, Label_Z3, Label_Z4, Label_Z5, Label_Z6,
                Label_S1, Label_S2, Label_S3, Label_S4, Label_S5, Label_S6);
            PlaceChildren(Grid_DeviceDisplay, 6);

            // Настройки сенсора
            Border_SensorInfo.Child = Grid_SensorData;
            Btn_SensorSaveConfig.Click += Btn_SensorSaveConfig_Click;
            Btn_SensorOpenConfig.Click += Btn_SensorOpenConfig_Click;
            Btn_SensorOpenCoefs.Click += Btn_SensorOpenCoefs_Click;
            Btn_LMP.Click += Btn_LMP_Click;
            Btn_WriteSensorData.Click += Btn_WriteSensorData_Click;
            Btn_ReadSensorData.Click += Btn_ReadSensorData_Click;
            AddChildren(Grid_SensorData, Label_ChannelData, Btn_SensorSaveConfig, Btn_SensorOpenConfig, Btn_SensorOpenCoefs, Btn_LMP,
                Label_SettingsUpdated, Btn_WriteSensorData, Btn_ReadSensorData, Grid_SensorDataFields);
            PlaceChildren(Grid_SensorData, 1);

            Grid_SensorDataFields.ColumnDefinitions.Add(ColDef_SensorData_1);
            Grid_SensorDataFields.ColumnDefinitions.Add(ColDef_SensorData_2);
            Grid_SensorDataFields.ColumnDefinitions.Add(ColDef_SensorData_3);
            Grid_SensorDataFields.ColumnDefinitions.Add(ColDef_SensorData_4);
            Grid_SensorDataFields.ColumnDefinitions.Add(ColDef_SensorData_5);
            Grid_SensorDataFields.ColumnDefinitions.Add(ColDef_SensorData_6);
            Grid_SensorDataFields.ColumnDefinitions.Add(ColDef_SensorData_7);
            foreach (ColumnDefinition column in Grid_SensorDataFields.ColumnDefinitions)
                column.Width = GridLength.Auto;
            for (int row = 0; row < 18; row++) // строки 1-17 - поля (SensorDataField_Show)
                Grid_SensorDataFields.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Выпадающие списки: пункты по номерам значений регистров (SensorType, SensorUnits, разрядность, gain_arr)
            foreach (string item in new[] { "Не сконфигурирован", "Электрохимический", "Термокондуктометрический", "Фотоионизационный", "Кислородный", "Инфракрасный MIPEX", "Инфракрасный CUBIC", "Инфракрасный DYNAMENT" })
                Cbox_SensorType.Items.Add(new ComboBoxItem { Content = item });
            foreach (string item in new[] { "-", "%об.д.", "ppm", "ppb", "мг/м3", "%НКПР" })
            {
                Cbox_SensorUnitsMeas.Items.Add(new ComboBoxItem { Content = item });
                Cbox_SensorUnitsView.Items.Add(new ComboBoxItem { Content = item });
            }
            foreach (string item in new[] { "0", "0.0", "0.00", "0.000" })
            {
                Cbox_SensorDiscrMeas.Items.Add(new ComboBoxItem { Content = item });
                Cbox_SensorDiscrView.Items.Add(new ComboBoxItem { Content = item });
            }
            foreach (ushort gain in gain_arr)
                Cbox_SensorGain.Items.Add(new ComboBoxItem { Content = gain.ToString() });
            Cbox_AutoCorr.Items.Add(new ComboBoxItem { Content = "Выкл." });
            Cbox_AutoCorr.Items.Add(new ComboBoxItem { Content = "Вкл." });
            Cbox_SensorType.SelectionChanged += Cbox_SelectionChanged;
            Cbox_SensorUnitsMeas.SelectionChanged += Cbox_SelectionChanged;
            Cbox_SensorUnitsView.SelectionChanged += Cbox_SelectionChanged;
            Cbox_SensorDiscrMeas.SelectionChanged += Cbox_SelectionChanged;
            Cbox_SensorDiscrView.SelectionChanged += Cbox_SelectionChanged;
            Cbox_SensorGain.SelectionChanged += Cbox_SelectionChanged;

            // Поля ввода параметров сенсора
            WireTextBox(TBox_GasFormula, TBox_GasFormula_PreviewKeyDown, true);
            WireTextBox(TBox_Range, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_ADC_Zero, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_ADC_Span, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_CalibConc, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_DeadZone, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_MolarMass, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_MesPID, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_PerPID, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_TH_TC, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Limit_1, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Limit_2, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Limit_3, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Hysteresis_1, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Hysteresis_2, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Hysteresis_3, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Alarm_1, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Alarm_2, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Alarm_3, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_WarmUpTime, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Delta, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_DeltaPeriod, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_CalibPeriod, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_CalibDate, TBox_PreviewKeyDown, true);
            WireTextBox(TBox_Ex, TBox_PreviewKeyDown, true);

            // Кнопки знака порогов и редактирования аварий - один обработчик
            Btn_Lim1_Sign.Click += Btn_Alarm1_Edit_Click;
            Btn_Lim2_Sign.Click += Btn_Alarm1_Edit_Click;
            Btn_Lim3_Sign.Click += Btn_Alarm1_Edit_Click;
            Btn_Alarm_1_Edit.Click += Btn_Alarm1_Edit_Click;
            Btn_Alarm_2_Edit.Click += Btn_Alarm1_Edit_Click;
            Btn_Alarm_3_Edit.Click += Btn_Alarm1_Edit_Click;
            Btn_CalibDate.Click += Btn_CalibDate_Click;

            // Подсказки даты калибровки
            Label_CalibDate.ToolTip = ToolTip_Label_CalibDate;
            TBox_CalibDate.ToolTip = ToolTip_TBox_CalibDate;

            AddChildren(Grid_SensorType, new Label { Content = "Тип хим. сенсора" }, TBox_SensorType, Cbox_SensorType, Grid_SensorTypeLock);
            AddChildren(Grid_Gas, new Label { Content = "Газовая формула" }, TBox_GasFormula, Grid_GasLock);
            AddChildren(Grid_UnitsMeas, new Label { Content = "Ед. изм." }, TBox_Units, Cbox_SensorUnitsMeas, Grid_UnitsMeasLock);
            AddChildren(Grid_UnitsView, new Label { Content = "Ед. изм. на экране" }, TBox_UnitsDisplay, Cbox_SensorUnitsView, Grid_UnitsViewLock);
            AddChildren(Grid_DiscrMeas, new Label { Content = "Дискретность измерения концентрации" }, TBox_DiscrMeas, Cbox_SensorDiscrMeas, Grid_DiscrMeasLock);
            AddChildren(Grid_DiscrView, new Label { Content = "Дискретность вывода концентрации" }, TBox_DiscrView, Cbox_SensorDiscrView, Grid_DiscrViewLock);
            AddChildren(Grid_Range, new Label { Content = "Диапазон измерений" }, TBox_Range, Label_UnitsRange, Grid_RangeLock);
            AddChildren(Grid_ADC_Zero, new Label { Content = "АЦП Z" }, TBox_ADC_Zero, Grid_ADC_Zero_Lock);
            AddChildren(Grid_ADC_Span, new Label { Content = "АЦП S" }, TBox_ADC_Span, Grid_ADC_Span_Lock);
            AddChildren(Grid_SensorGain, new Label { Content = "Коэффициент усиления" }, TBox_Gain, Cbox_SensorGain, Grid_Gain_Lock);
            AddChildren(Grid_CalibConc, new Label { Content = "Калибр. концентрация" }, TBox_CalibConc, Label_UnitsCalibConc, Grid_CalibConc_Lock);
            AddChildren(Grid_DeadZone, new Label { Content = "Зона нечувствительности" }, TBox_DeadZone, Label_UnitsDeadZone, Grid_DeadZone_Lock);
            AddChildren(Grid_MolarMass, new Label { Content = "Мол. масса" }, TBox_MolarMass, Label_Units_MolarMass, Grid_MolarMass_Lock);
            AddChildren(Grid_MesPID, new Label { Content = "Измерение ФИД" }, TBox_MesPID, Label_Units_MesPID, Grid_MesPID_Lock);
            AddChildren(Grid_PerPID, new Label { Content = "Период ФИД" }, TBox_PerPID, Label_Units_PerPID, Grid_PerPID_Lock);
            AddChildren(Grid_TH_TC, Label_TH_TC, TBox_TH_TC, Label_UnitsThreshTC, Grid_TH_TC_Lock);
            AddChildren(Grid_Limit_1, new Label { Content = "Порог 1" }, Btn_Lim1_Sign, TBox_Limit_1, Label_Units_Limit1, Grid_Limit_1_Lock);
            AddChildren(Grid_Limit_2, new Label { Content = "Порог 2" }, Btn_Lim2_Sign, TBox_Limit_2, Label_Units_Limit2, Grid_Limit_2_Lock);
            AddChildren(Grid_Limit_3, new Label { Content = "Порог 3" }, Btn_Lim3_Sign, TBox_Limit_3, Label_Units_Limit3, Grid_Limit_3_Lock);
            AddChildren(Grid_Hysteresis_1, new Label { Content = "Гистерезис 1" }, TBox_Hysteresis_1, Label_Units_Hyster1, Grid_Hysteresis_1_Lock);
            AddChildren(Grid_Hysteresis_2, new Label { Content = "Гистерезис 2" }, TBox_Hysteresis_2, Label_Units_Hyster2, Grid_Hysteresis_2_Lock);
            AddChildren(Grid_Hysteresis_3, new Label { Content = "Гистерезис 3" }, TBox_Hysteresis_3, Label_Units_Hyster3, Grid_Hysteresis_3_Lock);
            AddChildren(Grid_Alarm_1, new Label { Content = "Сигнализация на порог 1" }, TBox_Alarm_1, Btn_Alarm_1_Edit, Grid_Alarm_1_Lock);
            AddChildren(Grid_Alarm_2, new Label { Content = "Сигнализация на порог 2" }, TBox_Alarm_2, Btn_Alarm_2_Edit, Grid_Alarm_2_Lock);
            AddChildren(Grid_Alarm_3, new Label { Content = "Сигнализация на порог 3" }, TBox_Alarm_3, Btn_Alarm_3_Edit, Grid_Alarm_3_Lock);
            AddChildren(Grid_WarmUpTime, new Label { Content = "Время прогрева сенсора" }, TBox_WarmUpTime, Label_WarmUpSeconds, Grid_WarmUpTime_Lock);
            AddChildren(Grid_Delta, new Label { Content = "Δ" }, TBox_Delta, Label_Units_Delta, Grid_Delta_Lock);
            AddChildren(Grid_DeltaPeriod, new Label { Content = "Период Δ" }, TBox_DeltaPeriod, Label_DeltaSeconds, Grid_DeltaPeriod_Lock);
            AddChildren(Grid_CalibPeriod, new Label { Content = "Период калибровки" }, TBox_CalibPeriod, Label_CalibPeriodDays, Grid_CalibPeriod_Lock);
            AddChildren(Grid_CalibDate, Label_CalibDate, TBox_CalibDate, Grid_CalibDate_Lock);
            AddChildren(Grid_Ex, Label_Ex, TBox_Ex, Label_Units_Ex, Grid_Ex_Lock);

            AddChildren(Grid_SensorDataFields,
                Grid_SensorType, Grid_Gas, Grid_UnitsMeas, Grid_UnitsView, Grid_DiscrMeas, Grid_DiscrView,
                Grid_Range, Grid_ADC_Zero, Grid_ADC_Span, Grid_SensorGain, Grid_CalibConc, Grid_DeadZone,
                Grid_MolarMass, Grid_MesPID, Grid_PerPID, Grid_TH_TC,
                Grid_Limit_1, Grid_Limit_2, Grid_Limit_3,
                Grid_Hysteresis_1, Grid_Hysteresis_2, Grid_Hysteresis_3,
                Grid_Alarm_1, Grid_Alarm_2, Grid_Alarm_3,
                Grid_WarmUpTime, Grid_Delta, Grid_DeltaPeriod, Grid_CalibPeriod, Grid_CalibDate, Grid_Ex,
                Btn_CalibDate);
            // Не из списка полей (SensorDataField_Show) - в строке 0
            Grid.SetColumn(Grid_DeltaPeriod, 4);
            Grid.SetColumn(Btn_CalibDate, 5);

            // Поле сенсора: подпись, кнопки, единицы и поле ввода (выпадающий список - поверх него) по столбцам, блокировка - поверх всех, кроме подписи
            foreach (UIElement child in Grid_SensorDataFields.Children)
                if (child is Grid field)
                {
                    UIElement fieldLock = field.Children[field.Children.Count - 1];
                    foreach (UIElement element in field.Children)
                    {
                        if (!(element is ComboBox) && element != fieldLock)
                            field.ColumnDefinitions.Add(new ColumnDefinition { Width = element is TextBox ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
                        Grid.SetColumn(element, field.ColumnDefinitions.Count - 1);
                    }
                    Grid.SetColumn(fieldLock, 1);
                    Grid.SetColumnSpan(fieldLock, field.ColumnDefinitions.Count - 1);
                }

            // Информация о приборе
            Btn_Update_SW_Warnin.Click += Btn_Upgrade_SW_Click;
            Btn_Update_SW_Warning.Click += Btn_Upgrade_SW_Click;
            WireTextBox(TBox_SN, TBox_GasFormula_PreviewKeyDown, true);
            WireTextBox(TBox_MB_Addr, TBox_GasFormula_PreviewKeyDown, true);
            Btn_DT_ManufDate.Click += Btn_setDateNow_Click;
            WireTextBox(TBox_ManufTime, TBox_GasFormula_PreviewKeyDown, false);
            Btn_DT_VerifDate.Click += Btn_setDateNow_Click;
            WireTextBox(TBox_VerifDate, TBox_GasFormula_PreviewKeyDown, false);
            WireTextBox(TBox_Period, TBox_GasFormula_PreviewKeyDown, true);
            WireTextBox(TBox_VerifPeriod, TBox_GasFormula_PreviewKeyDown, true);
            Cbox_AutoCorr.SelectionChanged += Cbox_SelectionChanged;
            Btn_SaveFactorySettings.Click += Btn_SaveFactorySettings_Click;
            Btn_ResetToFactorySettings.Click += Btn_ResetToFactorySettings_Click;
            Btn_UpdateDeviceInfo.Click += Btn_UpdateDeviceInfo_Click;
            Btn_WriteDeviceInfo.Click += Btn_WriteDeviceInfo_Click;
            Grid Grid_AutoCorr = new Grid(); // выпадающий список поверх своего поля
            AddChildren(Grid_AutoCorr, TBox_AutoCorr, Cbox_AutoCorr);
            AddChildren(Grid_DeviceInfo,
                Label_DeviceInfo, Btn_Update_SW_Warnin, new Label { Content = "Серийный номер" }, TBox_SN,
                new Label { Content = "Версия HW" }, TBox_HW_Vers, new Label { Content = "Версия BL" }, TBox_BL_Vers, new Label { Content = "Версия ПО" }, TBox_FW_Vers,
                Btn_Update_SW_Warning, new Label { Content = "Адрес устройства" }, TBox_MB_Addr,
                new Label { Content = "Дата производства" }, Btn_DT_ManufDate, TBox_ManufTime, new Label { Content = "Дата поверки" }, Btn_DT_VerifDate, TBox_VerifDate,
                new Label { Content = "Моточасы" }, TBox_MotoHours, new Label { Content = "Период, c" }, TBox_Period,
                new Label { Content = "Период поверки" }, TBox_VerifPeriod, new Label { Content = "Автокорректировка" }, Grid_AutoCorr,
                Btn_SaveFactorySettings, Btn_ResetToFactorySettings, Btn_UpdateDeviceInfo, Btn_WriteDeviceInfo);
            PlaceChildren(Grid_DeviceInfo, 1);

            // Строка состояния
            Cbox_ports.DropDownOpened += Cbox_ports_DropDownOpened;
            Cbox_ports.DropDownClosed += Cbox_ports_DropDownClosed;
            Btn_connect.Click += Btn_connect_Click;
            TBox_DevAddr.PreviewKeyDown += TBox_PreviewKeyDown;
            TBox_DevAddr.PreviewTextInput += NumberValidationTextBox;
            Btn_ChangeAdapterName.Click += Btn_ChangeAdapterName_Click;
            TextBox TBox_Log = new TextBox();
            TBox_Log.MouseDoubleClick += TextBox_MouseDoubleClick;
            Btn_NullCounters.Click += Btn_NullCounters_Click;
            AddChildren(Grid_Status,
                Label_DeviceStatus, Label_StatusResult, TBlock_Status, Connected_Dot_0, Cbox_ports, Btn_connect,
                Label_DevAddr, TBox_DevAddr, Btn_ChangeAdapterName, TextBlock_AdapterName, Label_ProgStatus, TBox_Log,
                Label_AccessLevel, Label_TX, Label_RX, Label_ERR, Btn_NullCounters);
            PlaceChildren(Grid_Status, Grid_Status.Children.Count, Label_ProgStatus);

            // Затемнение окна во время обмена
            AddChildren(Grid_BlackOut, Label_Reading, TextBlock_Reading, ProgressBar_Connecting, TextBlock_WriteAllDetails, Label_NoConnection);
            PlaceChildren(Grid_BlackOut, 1);
        }



        /// <summary>
        /// Метод подключения обработчиков к полю ввода
        /// </summary>
        private void WireTextBox(TextBox box, KeyEventHandler previewKeyDown, bool numberValidation)
        {
            // Every box passed in gets the KeyUp change check, whatever the other arguments are.
            box.KeyUp += TBox_CheckChanges;
            // A null handler is allowed and skips the PreviewKeyDown subscription.
            if (previewKeyDown != null) box.PreviewKeyDown += previewKeyDown;
            // Only boxes passed true get the text-input handler; the manufacture and verification
            // date boxes pass false.
            if (numberValidation) box.PreviewTextInput += NumberValidationTextBox;
            // PreviewExecuted is a routed event of CommandManager with no CLR event on TextBox, so
            // it is attached with AddHandler. ProhibitPaste then runs before any routed command
            // executed on the box.
            box.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(ProhibitPaste));
        }



        /// <summary>
        /// Метод добавления элементов в панель
        /// </summary>
        private static void AddChildren(Panel panel, params UIElement[] elements)
        {
            // Children are appended in argument order. That order gives the indices PlaceChildren
            // uses, and a later child is drawn over earlier ones in the same cell. WPF throws if
            // an element that already has a parent is added, so each element can be passed only
            // once across all panels.
            foreach (UIElement element in elements)
                panel.Children.Add(element);
        }



        /// <summary>
        /// Метод размещения элементов сетки: каждому своя ячейка, по columns в строке; строки и столбцы - по содержимому,
        /// кроме строки и столбца элемента stretch, которые занимают оставшееся место
        /// </summary>
        private static void PlaceChildren(Grid grid, int columns, UIElement stretch = null)
        {
            // Adds Auto columns until there are `columns` of them, but never more than there are
            // children, and keeps any existing columns. For example, Grid_Menu already holds
            // column_border and gets no extra column for columns = 1.
            while (grid.ColumnDefinitions.Count < columns && grid.ColumnDefinitions.Count < grid.Children.Count)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Child i goes to row i / columns and column i % columns. Grid_DeviceDisplay's 48
            // children with columns = 6 give rows 0 to 7, and child 13 lands in row 2, column 1.
            for (int i = 0; i < grid.Children.Count; i++)
            {
                // A new row is appended at the start of each group of `columns` children, so
                // ceil(n / columns) rows are added. The computed row indices assume the grid had
                // no rows before, and columns must be at least 1 or the modulo divides by zero.
                if (i % columns == 0) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(grid.Children[i], i / columns);
                Grid.SetColumn(grid.Children[i], i % columns);
            }
            // Without a stretch element, every added row and column stays Auto-sized.
            if (stretch == null) return;
            // The stretch element's row and column are read back after placement. For Grid_Chart
            // with columns = 1, Chart at index 2 gets row 2 and column 0 set to Star.
            grid.RowDefinitions[Grid.GetRow(stretch)].Height = new GridLength(1, GridUnitType.Star);
            // Only the stretch element's column becomes Star; all other columns keep their Auto
            // width.
            grid.ColumnDefinitions[Grid.GetColumn(stretch)].Width = new GridLength(1, GridUnitType.Star);
        }
    }
}
