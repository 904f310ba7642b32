/*
 * Sets up the main window, finds usable COM ports, reads the adapter name of the chosen port, and
 * handles window chrome, exit and sensor-channel switching. Window_Loaded fills the unit-label
 * array and the text-box and sensor-field lists, then calls FindComPorts, which asks
 * GetComPortNames for port names by VID and opens each one to decide whether it joins Cbox_ports
 * after the fixed "ДЕМО" entry at index 0. GetAdapterName reads the selected port on a worker
 * thread and joins Thread_FindComPorts first, so a scan and a name read do not hold ports at the
 * same time. Port access goes through the shared portName, AdapterName and Communication state.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static RalroMex.IXRIVIO_426;
using RalroMex.classes;
using RalroMex.Properties;
using System.Collections.Generic;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Linq;
using HtmlAgilityPack;

namespace RalroMex
{
    public partial class MainWindow : Window
    {
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clamp the window to the primary screen so a layout larger than the display still
            // fits. For example, a 1000-pixel-high window on a 768-pixel screen is set to 768.
            double scrHeight = SystemParameters.PrimaryScreenHeight;
            double scrWidht = SystemParameters.PrimaryScreenWidth;

            if (scrHeight < Window_Main.Height)
            {
                Window_Main.Height = scrHeight;
            }
            if (scrWidht < Window_Main.Width)
            {
                Window_Main.Width = scrWidht;
            }

            // Runs on the UI thread here, so the Dispatcher.Invoke calls inside run at once and
            // each port is opened before the steps below. Thread_FindComPorts is still unset, so
            // the later GetAdapterName call has no scan to wait for.
            FindComPorts();

            // Labels_units must hold at least 11 slots, indices 0 to 10, for these assignments to
            // succeed.
            Labels_units[0] = Label_UnitsRange;
            Labels_units[1] = Label_UnitsCalibConc;
            Labels_units[2] = Label_UnitsDeadZone;
            Labels_units[3] = Label_Units_Limit1;
            Labels_units[4] = Label_Units_Limit2;
            Labels_units[5] = Label_Units_Limit3;
            Labels_units[6] = Label_Units_Hyster1;
            Labels_units[7] = Label_Units_Hyster2;
            Labels_units[8] = Label_Units_Hyster3;
            Labels_units[9] = Label_Units_Delta;
            Labels_units[10] = Label_UnitsThreshTC;

            // Each TBox pairs a text box with the regex for its allowed input and starts with an
            // empty originalText.
            TBoxesListDeviceInfo.Add(new TBox { tBoxInstance = TBox_SN, originalText = "", regex = Regex_DigitsOnly });
            TBoxesListDeviceInfo.Add(new TBox { tBoxInstance = TBox_MB_Addr, originalText = "", regex = Regex_DigitsOnly });
            TBoxesListDeviceInfo.Add(new TBox { tBoxInstance = TBox_ManufTime, originalText = "", regex = Regex_DigitsAndDots });
            TBoxesListDeviceInfo.Add(new TBox { tBoxInstance = TBox_VerifDate, originalText = "", regex = Regex_DigitsAndDots });
            TBoxesListDeviceInfo.Add(new TBox { tBoxInstance = TBox_Period, originalText = "", regex = Regex_DigitsOnly });
            TBoxesListDeviceInfo.Add(new TBox { tBoxInstance = TBox_VerifPeriod, originalText = "", regex = Regex_DigitsOnly });

            // Each entry pairs a field's grid with its lock grid and text box, plus two levels:
            // accessLevel for viewing and accessLevel_write for editing. Some fields can be viewed
            // at _User but written only at _Service or _Admin. With originalText empty, any
            // non-empty text in these boxes counts as an unsaved edit in Btn_Channel_1_Click.
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_SensorType, gridInstanceLock = Grid_SensorTypeLock, tBox = new TBox { tBoxInstance = TBox_SensorType, originalText = "", regex = Regex_GasFormula }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Gas, gridInstanceLock = Grid_GasLock, tBox = new TBox { tBoxInstance = TBox_GasFormula, originalText = "", regex = Regex_GasFormula }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_UnitsMeas, gridInstanceLock = Grid_UnitsMeasLock, tBox = new TBox { tBoxInstance = TBox_Units, originalText = "", regex = Regex_GasFormula }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_UnitsView, gridInstanceLock = Grid_UnitsViewLock, tBox = new TBox { tBoxInstance = TBox_UnitsDisplay, originalText = "", regex = Regex_GasFormula }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_DiscrMeas, gridInstanceLock = Grid_DiscrMeasLock, tBox = new TBox { tBoxInstance = TBox_DiscrMeas, originalText = "", regex = Regex_GasFormula }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_DiscrView, gridInstanceLock = Grid_DiscrViewLock, tBox = new TBox { tBoxInstance = TBox_DiscrView, originalText = "", regex = Regex_GasFormula }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Range, gridInstanceLock = Grid_RangeLock, tBox = new TBox { tBoxInstance = TBox_Range, originalText = "", regex = Regex_DigitsAndDots }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_ADC_Zero, gridInstanceLock = Grid_ADC_Zero_Lock, tBox = new TBox { tBoxInstance = TBox_ADC_Zero, originalText = "", regex = Regex_ADC }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_ADC_Span, gridInstanceLock = Grid_ADC_Span_Lock, tBox = new TBox { tBoxInstance = TBox_ADC_Span, originalText = "", regex = Regex_ADC }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_SensorGain, gridInstanceLock = Grid_Gain_Lock, tBox = new TBox { tBoxInstance = TBox_Gain, originalText = "", regex = Regex_GasFormula }, accessLevel = AccessLevels._Service, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_CalibConc, gridInstanceLock = Grid_CalibConc_Lock, tBox = new TBox { tBoxInstance = TBox_CalibConc, originalText = "", regex = Regex_DigitsAndDots }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_DeadZone, gridInstanceLock = Grid_DeadZone_Lock, tBox = new TBox { tBoxInstance = TBox_DeadZone, originalText = "", regex = Regex_DigitsAndDots }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_MolarMass, gridInstanceLock = Grid_MolarMass_Lock, tBox = new TBox { tBoxInstance = TBox_MolarMass, originalText = "", regex = Regex_DigitsAndDots }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_MesPID, gridInstanceLock = Grid_MesPID_Lock, tBox = new TBox { tBoxInstance = TBox_MesPID, originalText = "", regex = Regex_DigitsOnly }, accessLevel = AccessLevels._Admin, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_PerPID, gridInstanceLock = Grid_PerPID_Lock, tBox = new TBox { tBoxInstance = TBox_PerPID, originalText = "", regex = Regex_DigitsOnly }, accessLevel = AccessLevels._Admin, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_TH_TC, gridInstanceLock = Grid_TH_TC_Lock, tBox = new TBox { tBoxInstance = TBox_TH_TC, originalText = "", regex = Regex_DigitsOnly }, accessLevel = AccessLevels._Service, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Ex, gridInstanceLock = Grid_Ex_Lock, tBox = new TBox { tBoxInstance = TBox_Ex, originalText = "", regex = Regex_DigitsAndDots }, accessLevel = AccessLevels._Service, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Limit_1, gridInstanceLock = Grid_Limit_1_Lock, tBox = new TBox { tBoxInstance = TBox_Limit_1, originalText = "", regex = Regex_Limit_ }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Limit_2, gridInstanceLock = Grid_Limit_2_Lock, tBox = new TBox { tBoxInstance = TBox_Limit_2, originalText = "", regex = Regex_Limit_ }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Limit_3, gridInstanceLock = Grid_Limit_3_Lock, tBox = new TBox { tBoxInstance = TBox_Limit_3, originalText = "", regex = Regex_Limit_ }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Hysteresis_1, gridInstanceLock = Grid_Hysteresis_1_Lock, tBox = new TBox { tBoxInstance = TBox_Hysteresis_1, originalText = "", regex = Regex_DigitsAndDots }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Hysteresis_2, gridInstanceLock = Grid_Hysteresis_2_Lock, tBox = new TBox { tBoxInstance = TBox_Hysteresis_2, originalText = "", regex = Regex_DigitsAndDots }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Hysteresis_3, gridInstanceLock = Grid_Hysteresis_3_Lock, tBox = new TBox { tBoxInstance = TBox_Hysteresis_3, originalText = "", regex = Regex_DigitsAndDots }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Alarm_1, gridInstanceLock = Grid_Alarm_1_Lock, tBox = new TBox { tBoxInstance = TBox_Alarm_1, originalText = "", regex = Regex_HexValues }, accessLevel = AccessLevels._Admin, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Alarm_2, gridInstanceLock = Grid_Alarm_2_Lock, tBox = new TBox { tBoxInstance = TBox_Alarm_2, originalText = "", regex = Regex_HexValues }, accessLevel = AccessLevels._Admin, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_Alarm_3, gridInstanceLock = Grid_Alarm_3_Lock, tBox = new TBox { tBoxInstance = TBox_Alarm_3, originalText = "", regex = Regex_HexValues }, accessLevel = AccessLevels._Admin, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_WarmUpTime, gridInstanceLock = Grid_WarmUpTime_Lock, tBox = new TBox { tBoxInstance = TBox_WarmUpTime, originalText = "", regex = Regex_DigitsOnly }, accessLevel = AccessLevels._Service, accessLevel_write = AccessLevels._Service });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_CalibPeriod, gridInstanceLock = Grid_CalibPeriod_Lock, tBox = new TBox { tBoxInstance = TBox_CalibPeriod, originalText = "", regex = Regex_DigitsOnly }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });
            SensorDataFields.Add(new SensorDataField { gridInstance = Grid_CalibDate, gridInstanceLock = Grid_CalibDate_Lock, tBox = new TBox { tBoxInstance = TBox_CalibDate, originalText = "", regex = Regex_DigitsAndDots }, accessLevel = AccessLevels._User, accessLevel_write = AccessLevels._Admin });

            // The same 255 is written to Settings.Default.DevAddr on exit.
            device.MB_ADDR = 255;

            ChBox_LineVisible_1.IsChecked = true;
            ChBox_LineVisible_2.IsChecked = true;
            ChBox_LineVisible_3.IsChecked = true;
            ChBox_LineVisible_4.IsChecked = true;
            ChBox_LineVisible_5.IsChecked = true;
            ChBox_LineVisible_6.IsChecked = true;

            HideMenu();
            // Runs after both lists above are filled.
            SetAccessLevel(AccessLevels._User);
            ComponentsEnabled(0);
            TX_counter = 10;
            RX_counter = 0;
            ER_counter = 0;
            // Must come after FindComPorts, because it reads the selection that FindComPorts
            // restores from settings.
            GetAdapterName();
        }

        private void FindComPorts()
        {
            // Dispatcher.Invoke lets this method update the combo box both from Window_Loaded on
            // the UI thread and from the Thread_FindComPorts worker. "ДЕМО" always comes back at
            // index 0, which other handlers treat as no real port.
            Dispatcher.Invoke(() => {
                Cbox_ports.Items.Clear();
                Cbox_ports.Items.Add("ДЕМО");
            });
            // Only ports whose VID equals "303A" are probed.
            List<string> names = GetComPortNames("303A");

            int errCounterComPortAbsent = 0;

            foreach ( string port in names )
            {
                if (port != null)
                {
                    // Writes the shared portName field as a side effect of probing each port.
                    portName = port;
                    int result = Communication.OpenPort(portName, baudRate, parity, dataBits, stopBits);
                    // A port is left out only when OpenPort returns ERR_NO_RESPONSE. Any other
                    // result, success or another error, adds the port to the list. The counter
                    // grows only when the error text contains "не существует", meaning "does not
                    // exist".
                    if (result == ERR_NO_RESPONSE)
                    {
                        if (Communication.Error.Contains("не существует"))
                            errCounterComPortAbsent++;
                    }
                    else
                    {
                        Dispatcher.Invoke(() => {
                            Cbox_ports.Items.Add(port);
                        });
                    }
                    // Each port is closed after the probe so that later code can open it again.
                    Communication.ClosePort();
                }
            }

            Dispatcher.Invoke(() => {
                // Reselect the port saved on exit by exact text match. If that port is no longer
                // listed, nothing stays selected.
                Cbox_ports.SelectedIndex = -1;

                for (int i = 0; i < Cbox_ports.Items.Count; i++)
                {
                    if (Cbox_ports.Items[i].ToString() == Settings.Default.Port)
                    {
                        Cbox_ports.SelectedIndex = i;
                        break;
                    }
                }

                // With only the demo entry left, portName is cleared and the status label shows
                // the no-ports message in the error style.
                if (Cbox_ports.Items.Count == 1) // только ДЕМО
                {
                    portName = null;
                    Label_ProgStatus.Content = NoPortsAvailable_str;
                    Label_ProgStatus.Style = (Style)FindResource("LabelError");
                }
            });
        }

        /// <summary>
        /// Имена COM-портов USB-устройств с заданным VID (через WMI)
        /// </summary>
        private List<string> GetComPortNames(string vid)
        {
            // Any exception from WMI is swallowed. The list then holds only the names gathered
            // before the failure, and may be empty.
            List<string> names = new List<string>();
            try
            {
                // Класс устройств "Порты (COM и LPT)"
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\""))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // Missing DeviceID or Caption properties become empty strings, so the
                        // regex matches below fail with empty groups instead of throwing.
                        string deviceId = obj["DeviceID"]?.ToString() ?? "";
                        string caption = obj["Caption"]?.ToString() ?? "";
                        // The COM name comes from the "(COMn)" part of the caption. For example,
                        // "USB Serial Device (COM5)" gives "COM5". The VID and PID come from the
                        // device ID through vidPattern and pidPattern.
                        ComPort port = new ComPort
                        {
                            name = System.Text.RegularExpressions.Regex.Match(caption, @"\((COM\d+)\)").Groups[1].Value,
                            vid = System.Text.RegularExpressions.Regex.Match(deviceId, vidPattern).Groups[1].Value,
                            pid = System.Text.RegularExpressions.Regex.Match(deviceId, pidPattern).Groups[1].Value,
                            description = caption
                        };
                        // A device is kept only when its VID equals the requested one exactly and
                        // its caption held a COM name.
                        if (port.vid == vid && port.name != "")
                            names.Add(port.name);
                    }
                }
            }
            catch { }
            return names;
        }

        /// <summary>
        /// Чтение имени адаптера выбранного порта
        /// </summary>
        private void GetAdapterName()
        {
            // The label is cleared first, so a stale name never stays visible while a new read
            // runs or when no real port is chosen.
            TextBlock_AdapterName.Text = "";
            // An index of -1 means nothing is selected, and 0 is the demo entry, so there is no
            // port to query.
            if (Cbox_ports.SelectedIndex <= 0) return; // не выбран или ДЕМО
            string port = Cbox_ports.SelectedItem.ToString();
            // The scan thread is captured before the worker starts, so the worker waits for the
            // scan that was running at this moment.
            Thread findComPorts = Thread_FindComPorts;
            Thread_GetAdapterName = new Thread(() =>
            {
                if (findComPorts != null) findComPorts.Join(); // порт занят, пока идёт поиск портов
                // AdapterName is a shared field. It stays empty when the port fails to open, and
                // Btn_ChangeAdapterName_Click reads it as the current name.
                AdapterName = "";
                // OpenPort returns 0 on success here. The port is closed only on that path, after
                // the device name is read.
                if (Communication.OpenPort(port, baudRate, parity, dataBits, stopBits) == 0)
                {
                    device.GetAdapterName(ref AdapterName);
                    Communication.ClosePort();
                }
                // The worker cannot touch controls directly, so the result is sent back to the UI
                // thread.
                Dispatcher.Invoke(() => { TextBlock_AdapterName.Text = AdapterName; });
            });
            Thread_GetAdapterName.Start();
        }

        private void Cbox_ports_DropDownOpened(object sender, EventArgs e)
        {
            // At most one scan runs at a time. Reopening the list while a scan is alive keeps the
            // current items and does not start a second scan.
            if (Thread_FindComPorts != null && Thread_FindComPorts.IsAlive) return;
            Thread_FindComPorts = new Thread(FindComPorts);
            Thread_FindComPorts.Start();
        }

        private void Cbox_ports_DropDownClosed(object sender, EventArgs e)
        {
            // Closing the list refreshes the adapter name for whatever port is now selected.
            GetAdapterName();
        }

        private void Btn_ChangeAdapterName_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing for the demo entry or when no port is selected.
            if (Cbox_ports.SelectedIndex <= 0) return;
            portName = Cbox_ports.SelectedItem.ToString();
            // The shown name is read again only when ParameterValue.Change returns true.
            if (ParameterValue.Change(AdapterName, "Имя адаптера"))
                GetAdapterName();
        }

        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((TextBox)sender).Clear();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so the
            // check guards the call.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Btn_hide_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Btn_OpenWebPage_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(URL_ZENTARIA);
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Выйти из программы?", "", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Any exception from Abort is ignored so the exit can continue.
                if (Thread_GetDynamicValues != null)
                {
                    try
                    {
                        Thread_GetDynamicValues.Abort();
                    }
                    catch
                    {
                    }
                }

                // The combo box text is saved as the port name that FindComPorts tries to reselect
                // on the next start.
                Settings.Default.Port = Cbox_ports.Text;
                Settings.Default.DevAddr = 255;
                Settings.Default.Save();
                Close();
            }
        }

        /// <summary>
        /// нажатие на кнопку выбора канала 
        /// </summary>
        private void Btn_Channel_1_Click(object sender, RoutedEventArgs e)
        {
            // Shared by all six channel buttons, which are told apart by control name. An unknown
            // name falls back to channel 1.
            Button button = (Button)sender;
            SensorNumber number = SensorNumber._1;
            switch (button.Name)
            {
                case "Btn_Channel_1":
                    number = SensorNumber._1;
                    break;
                case "Btn_Channel_2":
                    number = SensorNumber._2;
                    break;
                case "Btn_Channel_3":
                    number = SensorNumber._3;
                    break;
                case "Btn_Channel_4":
                    number = SensorNumber._4;
                    break;
                case "Btn_Channel_5":
                    number = SensorNumber._5;
                    break;
                case "Btn_Channel_6":
                    number = SensorNumber._6;
                    break;
            }

            // Clicking the channel that is already selected does nothing.
            if (number == SelectedSensorNumber)
                return;

            bool messageToUser = false;

            // An edit is assumed whenever a text box differs from its originalText, or a combo-box
            // index differs from the matching register value of the selected sensor.
            foreach (SensorDataField field in SensorDataFields)
            {
                if (field.tBox.tBoxInstance.Text != field.tBox.originalText)
                    messageToUser = true;
            }

            if (Cbox_SensorType.SelectedIndex != SelectedSensor.Registers.Type)
            {
                messageToUser = true;
            }
            if (Cbox_SensorUnitsMeas.SelectedIndex != SelectedSensor.Registers.units_meas)
            {
                messageToUser = true;
            }
            if (Cbox_SensorUnitsView.SelectedIndex != SelectedSensor.Registers.units_view)
            {
                messageToUser = true;
            }

            if (Cbox_SensorDiscrMeas.SelectedIndex != SelectedSensor.Registers.discr_meas)
            {
                messageToUser = true;
            }
            if (Cbox_SensorDiscrView.SelectedIndex != SelectedSensor.Registers.discr_view)
            {
                messageToUser = true;
            }

            // Gain is compared by its position in gain_arr, not by value. A register value not
            // found in gain_arr gives -1, which is treated as index 0. For example, if the gain is
            // missing from gain_arr and the combo box shows index 0, gain does not count as
            // changed.
            int gain_index = Array.IndexOf(gain_arr, SelectedSensor.Registers.gain);
            gain_index = gain_index == -1 ? 0 : gain_index;

            if (Cbox_SensorGain.SelectedIndex != gain_index)
            {
                messageToUser = true;
            }

            if (messageToUser)
            {
                MessageBoxResult result =  MessageBox.Show("Настройки сенсора не записаны в газоанализатор. При переключении на другой канал данные в измененных полях будут утеряны. Продолжить?\nНажмите \"Нет\", если необходимо остаться.", "", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                // Any answer other than Yes keeps the current channel and the unsaved edits.
                if (result != MessageBoxResult.Yes)
                    return;
            }

            // The new button is stored before the menu update starts, and the dynamic-value thread
            // is aborted first. The settings menu is then rebuilt on its own thread, so the UI
            // thread is not blocked.
            SelectedSensorButton = button;
            Thread_GetDynamicValues.Abort();
            Thread UpdateSensorSettingsMenu = new Thread(UpdateSensorSettingsMenuTask);
            UpdateSensorSettingsMenu.Start();
        }
    }
}
