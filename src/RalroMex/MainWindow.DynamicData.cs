/*
 * Shows a multi-channel sensor device's data in the main window and handles connecting to and
 * disconnecting from it. Connecting uses either demo mode (port list index 0) or a serial port. A
 * connected session starts a background thread that runs GetDynamicValues or GetInfo. Each refresh
 * goes through UpdateDynamicData: it writes concentrations and ADC values, battery, clock, access
 * level and status text, and calls ShowAlarm last, which adds alarm lines to that text and
 * restyles the per-sensor buttons. SelectSensor and DisplayDeviceInfo share the same device object
 * and the window's selection and "_orig" fields.
 */
using System;
using System.Management;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LiveCharts;
using LiveCharts.Wpf;
using static RalroMex.IXRIVIO_426;
using RalroMex.classes;


namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Makes the given channel button the selected one and highlights the matching sensor on
        /// the scheme. The button is passed by ref and stored in SelectedSensorButton. Every
        /// channel and scheme button is first reset, so only the chosen pair stays highlighted. A
        /// scheme border is the active stroke if that sensor is enabled, or the disabled colour if
        /// not. The switch on button.Name then sets the label, SelectedSensorNumber, SelectedSensor
        /// and the scheme button.
        /// </summary>
        private void SelectSensor(ref Button button)
        {
            Btn_Channel_1.Style = (Style)FindResource("ButtonStyle2");
            Btn_Channel_2.Style = (Style)FindResource("ButtonStyle2");
            Btn_Channel_3.Style = (Style)FindResource("ButtonStyle2");
            Btn_Channel_4.Style = (Style)FindResource("ButtonStyle2");
            Btn_Channel_5.Style = (Style)FindResource("ButtonStyle2");
            Btn_Channel_6.Style = (Style)FindResource("ButtonStyle2");

            // Thickness 5 is the unselected border width; the chosen scheme button gets 7 at the
            // end of the method.
            Btn_Scheme_SensorTC1.BorderThickness = new Thickness(5);
            Btn_Scheme_SensorTC2.BorderThickness = new Thickness(5);
            Btn_Scheme_SensorO2.BorderThickness = new Thickness(5);
            Btn_Scheme_SensorEC1.BorderThickness = new Thickness(5);
            Btn_Scheme_SensorEC2.BorderThickness = new Thickness(5);
            Btn_Scheme_SensorEC3.BorderThickness = new Thickness(5);

            // Sensors[0]..[5] map in order to the scheme buttons TC1, TC2, O2, EC1, EC2, EC3,
            // matching the channel order in the switch below.
            if (device.Sensors[0].IsEnabled){ Btn_Scheme_SensorTC1.BorderBrush = (Brush)FindResource("Scheme.Stroke.Active"); }
            else { Btn_Scheme_SensorTC1.BorderBrush = (Brush)FindResource("Button.Disabled.Foreground"); }

            if (device.Sensors[1].IsEnabled) { Btn_Scheme_SensorTC2.BorderBrush = (Brush)FindResource("Scheme.Stroke.Active"); }
            else { Btn_Scheme_SensorTC2.BorderBrush = (Brush)FindResource("Button.Disabled.Foreground"); }

            if (device.Sensors[2].IsEnabled) { Btn_Scheme_SensorO2.BorderBrush = (Brush)FindResource("Scheme.Stroke.Active"); }
            else { Btn_Scheme_SensorO2.BorderBrush = (Brush)FindResource("Button.Disabled.Foreground"); }

            if (device.Sensors[3].IsEnabled) { Btn_Scheme_SensorEC1.BorderBrush = (Brush)FindResource("Scheme.Stroke.Active"); }
            else { Btn_Scheme_SensorEC1.BorderBrush = (Brush)FindResource("Button.Disabled.Foreground"); }

            if (device.Sensors[4].IsEnabled) { Btn_Scheme_SensorEC2.BorderBrush = (Brush)FindResource("Scheme.Stroke.Active"); }
            else { Btn_Scheme_SensorEC2.BorderBrush = (Brush)FindResource("Button.Disabled.Foreground"); }

            if (device.Sensors[5].IsEnabled) { Btn_Scheme_SensorEC3.BorderBrush = (Brush)FindResource("Scheme.Stroke.Active"); }
            else { Btn_Scheme_SensorEC3.BorderBrush = (Brush)FindResource("Button.Disabled.Foreground"); }

            // Starts as a new Button that is not in the visual tree. If button.Name matches no
            // case, the final border change lands on this detached button and nothing visible is
            // highlighted, and SelectedSensor keeps its earlier value.
            Button schemeButton = new Button();
            button.Style = (Style)FindResource("ButtonStyle_SelectedChannel");
            SelectedSensorButton = button;
            switch (button.Name)
            {
                case "Btn_Channel_1":
                    Label_ChannelData.Content = "Сенсор. Канал 1";
                    SelectedSensorNumber = SensorNumber._1;
                    SelectedSensor = device.Sensors[0];
                    schemeButton = Btn_Scheme_SensorTC1;
                    break;
                case "Btn_Channel_2":
                    Label_ChannelData.Content = "Сенсор. Канал 2";
                    SelectedSensorNumber = SensorNumber._2;
                    SelectedSensor = device.Sensors[1];
                    schemeButton = Btn_Scheme_SensorTC2;
                    break;
                case "Btn_Channel_3":
                    Label_ChannelData.Content = "Сенсор. Канал 3";
                    SelectedSensorNumber = SensorNumber._3;
                    SelectedSensor = device.Sensors[2];
                    schemeButton = Btn_Scheme_SensorO2;
                    break;
                case "Btn_Channel_4":
                    Label_ChannelData.Content = "Сенсор. Канал 4";
                    SelectedSensorNumber = SensorNumber._4;
                    SelectedSensor = device.Sensors[3];
                    schemeButton = Btn_Scheme_SensorEC1;
                    break;
                case "Btn_Channel_5":
                    Label_ChannelData.Content = "Сенсор. Канал 5";
                    SelectedSensorNumber = SensorNumber._5;
                    SelectedSensor = device.Sensors[4];
                    schemeButton = Btn_Scheme_SensorEC2;
                    break;
                case "Btn_Channel_6":
                    Label_ChannelData.Content = "Сенсор. Канал 6";
                    SelectedSensorNumber = SensorNumber._6;
                    SelectedSensor = device.Sensors[5];
                    schemeButton = Btn_Scheme_SensorEC3;
                    break;
            }
            // Picks which of the eight sensor-type combo items can be chosen for this channel.
            // Channels 1 and 2 allow items 0, 2, 3, 5, 6 and 7. Channel 3 allows items 0 and 4.
            // Channels 4 to 6 allow items 0 and 1. Item 0 is enabled on every channel. Each case
            // sets all eight items, so no setting from an earlier selection carries over.
            switch (button.Name)
            {
                case "Btn_Channel_1":
                    ((ComboBoxItem)Cbox_SensorType.Items[0]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[1]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[2]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[3]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[4]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[5]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[6]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[7]).IsEnabled = true;
                    break;
                case "Btn_Channel_2":
                    ((ComboBoxItem)Cbox_SensorType.Items[0]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[1]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[2]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[3]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[4]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[5]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[6]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[7]).IsEnabled = true;
                    break;
                case "Btn_Channel_3":
                    ((ComboBoxItem)Cbox_SensorType.Items[0]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[1]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[2]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[3]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[4]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[5]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[6]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[7]).IsEnabled = false;
                    break;
                case "Btn_Channel_4":
                    ((ComboBoxItem)Cbox_SensorType.Items[0]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[1]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[2]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[3]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[4]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[5]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[6]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[7]).IsEnabled = false;
                    break;
                case "Btn_Channel_5":
                    ((ComboBoxItem)Cbox_SensorType.Items[0]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[1]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[2]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[3]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[4]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[5]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[6]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[7]).IsEnabled = false;
                    break;
                case "Btn_Channel_6":
                    ((ComboBoxItem)Cbox_SensorType.Items[0]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[1]).IsEnabled = true;
                    ((ComboBoxItem)Cbox_SensorType.Items[2]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[3]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[4]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[5]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[6]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorType.Items[7]).IsEnabled = false;
                    break;
            }

            // Runs after both switches, so schemeButton already points at the scheme element for
            // the chosen channel.
            schemeButton.BorderThickness = new Thickness(7);
            schemeButton.BorderBrush = (Brush)FindResource("Theme.DetailsColorGreen");
        }

        /// <summary>
        /// Toggles the connection. A missing port selection does nothing. A connected session is
        /// torn down. Otherwise the code connects either in demo mode (port index 0) or to the
        /// named serial port.
        /// </summary>
        private void Btn_connect_Click(object sender, RoutedEventArgs e)
        {
            if (Cbox_ports.SelectedItem == null) return;
            if (DeviceIsConnected)  // Требуется отключиться
            {
                // Stops the polling thread before the port closes, so the thread does not keep
                // using a closed port. Any exception from Abort, for example when the thread was
                // never created, is swallowed.
                try { Thread_GetDynamicValues.Abort(); } catch { }
                Communication.ClosePort();
                DeviceIsConnected = false;
                DemoMode = false;
                // Clears the error, transmit and receive counters so the next session starts
                // counting from zero; ComponentsEnabled(0) then disables the session controls.
                ER_counter = 0;
                TX_counter = 0;
                RX_counter = 0;
                ComponentsEnabled(0);
            }
            else                    // Требуется подключиться
            {
                // If assigning 255 to MB_ADDR throws, the address falls back to 1 and the address
                // text box is set to match.
                try { device.MB_ADDR = 255; }
                catch
                {
                    device.MB_ADDR = 1;
                    TBox_DevAddr.Text = "1";
                }

                // Index 0 of the port list is the demo entry, not a real port name.
                if (Cbox_ports.SelectedIndex == 0) // Демо-режим
                {
                    DemoMode = true;
                    DeviceIsConnected = true;
                    // The demo values must be loaded before DisplayAllData and SelectSensor,
                    // because SelectSensor reads Sensors[i].IsEnabled to colour the scheme
                    // borders.
                    device.Demo_Initvalues(AccessLevels._User);
                    ComponentsEnabled(1);
                    DisplayAllData();
                    // Channel 1 is selected by default so that SelectedSensor is set before
                    // UpdateSelectedSensorData reads it.
                    SelectSensor(ref Btn_Channel_1);
                    UpdateSelectedSensorData();
                    // A new thread is created on each connect; the earlier one was aborted on
                    // disconnect.
                    Thread_GetDynamicValues = new Thread(GetDynamicValues);
                    Thread_GetDynamicValues.Start();
                }
                else // Реальный режим
                {
                    DemoMode = false;
                    portName = Cbox_ports.Text;
                    // OpenPort returning 0 means success; on success GetInfo runs on its own
                    // thread so the UI thread is not blocked while device info is read. Any other
                    // result shows Communication.Error in a message box.
                    if (Communication.OpenPort(portName, baudRate, parity, dataBits, stopBits) == 0)
                    {
                        Thread thread = new Thread(GetInfo);
                        thread.Start();
                    }
                    else
                    {
                        MessageBox.Show(Communication.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes every live field from device.DynamicValues. Status text is cleared and rebuilt
        /// on each call: switchable flags first, then BitState, then ErrorsHard, then demo notes,
        /// and ShowAlarm appends last. ShowAlarm must stay after the clear, or its lines would be
        /// wiped.
        /// </summary>
        private void UpdateDynamicData()
        {
            // Отобразить концентарции
            DispayConcentration();

            // Обновить состояние периферии
            TBox_MotoHours.Text = device.DeviceInfo.TimeWork.ToString();
            // Temperature arrives in tenths of a degree: 235 becomes 23.5 and shows as "23.5°C".
            // The comma is replaced so cultures with a comma decimal separator still show a dot.
            Label_Temperature.Content = string.Format("{0:0.0°C}", (device.DynamicValues.Temperature / 10.0f)).Replace(',', '.');
            // The same UnixTime is shown as time and date on two lines, e.g. "14:05" and
            // "03/02/24".
            Btn_DateTime.Content = CastingHelper.FromUnixTimeSeconds(device.DynamicValues.UnixTime).ToString("HH:mm") + Environment.NewLine + CastingHelper.FromUnixTimeSeconds(device.DynamicValues.UnixTime).ToString("dd/MM/yy");

            // Заполнить кату прогресса на сенсорах
            // и построить график тренда
            int p1 = (int)(100 * Uint32ToFloat(device.Sensors[0].Registers.Concentration) / Uint32ToFloat(device.Sensors[0].Registers.Range));
            // Each percentage is concentration over range times 100, truncated to int. For
            // example, a concentration of 12.5 with a range of 50 gives 25.
            int p2 = (int)(100 * Uint32ToFloat(device.Sensors[1].Registers.Concentration) / Uint32ToFloat(device.Sensors[1].Registers.Range));
            int p3 = (int)(100 * Uint32ToFloat(device.Sensors[2].Registers.Concentration) / Uint32ToFloat(device.Sensors[2].Registers.Range));
            int p4 = (int)(100 * Uint32ToFloat(device.Sensors[3].Registers.Concentration) / Uint32ToFloat(device.Sensors[3].Registers.Range));
            int p5 = (int)(100 * Uint32ToFloat(device.Sensors[4].Registers.Concentration) / Uint32ToFloat(device.Sensors[4].Registers.Range));
            int p6 = (int)(100 * Uint32ToFloat(device.Sensors[5].Registers.Concentration) / Uint32ToFloat(device.Sensors[5].Registers.Range));
            // ShowADC chooses what is passed to mc.AddValue: raw adc register values, or the
            // percentages above. The second argument is the channel index 0 to 5.
            if (ShowADC)
            {
                mc.AddValue(device.Sensors[0].Registers.adc, 0);
                mc.AddValue(device.Sensors[1].Registers.adc, 1);
                mc.AddValue(device.Sensors[2].Registers.adc, 2);
                mc.AddValue(device.Sensors[3].Registers.adc, 3);
                mc.AddValue(device.Sensors[4].Registers.adc, 4);
                mc.AddValue(device.Sensors[5].Registers.adc, 5);
            }
            else
            {
                mc.AddValue(p1, 0);
                mc.AddValue(p2, 1);
                mc.AddValue(p3, 2);
                mc.AddValue(p4, 3);
                mc.AddValue(p5, 4);
                mc.AddValue(p6, 5);
            }

            // Состояние батареи
            if (device.DynamicValues.BAT_Percent <= 100)
            {
                // Percentages above 100 are treated as invalid and shown as "??" with an empty
                // bar. Voltage comes in millivolts, so 3700 shows as "3.7 V".
                Label_Charge.Content = string.Format("{0:0}", (float)(device.DynamicValues.BAT_Percent)).Replace(',', '.') + "%";
                Label_Voltage.Content = string.Format("{0:0.0 V}", (device.DynamicValues.BAT_Voltage / 1000.0f)).Replace(',', '.');
                PrBar_Charge.Value = device.DynamicValues.BAT_Percent;
            }
            else
            {
                Label_Charge.Content = "??";
                Label_Voltage.Content = "??";
                PrBar_Charge.Value = 0;
            }

            // BatteryLevels packs two thresholds: the high byte is the warning level and the low
            // byte is the alarm level. For example, 0x1E0A gives warning 30 and alarm 10, so a
            // charge of 25 fails the first test, passes neither test for red, and shows yellow
            // with the medium label style.
            ushort warningChargeLevel = (ushort)((device.DeviceInfo.BatteryLevels & 0xFF00) >> 8);
            ushort alarmChargeLevel = (ushort)(device.DeviceInfo.BatteryLevels & 0x00FF);
            // This runs even when the charge was shown as "??". A value above 100 is always at or
            // above the warning level, so it gets the green style.
            if (device.DynamicValues.BAT_Percent >= warningChargeLevel)     // Выше порогов
            {
                PrBar_Charge.BorderBrush = (Brush)FindResource("Theme.DetailsColorGreen");
                PrBar_Charge.Foreground = (Brush)FindResource("Theme.DetailsColorGreen");
                Label_Charge.Style = (Style)FindResource("LabelChargeHigh");
            }
            else if (device.DynamicValues.BAT_Percent <= alarmChargeLevel)  // Ниже порога тревоги
            {
                PrBar_Charge.BorderBrush = (Brush)FindResource("Theme.DetailsColorRed");
                PrBar_Charge.Foreground = (Brush)FindResource("Theme.DetailsColorRed");
                Label_Charge.Style = (Style)FindResource("LabelChargeLow");
            }
            else // Ниже порога предупрежления, но выше порога тревоги
            {
                PrBar_Charge.BorderBrush = Brushes.Yellow;
                PrBar_Charge.Foreground = Brushes.Yellow;
                Label_Charge.Style = (Style)FindResource("LabelChargeMedium");
            }


            // Состояние текущего уровня доступа
            if ((int)accessLevel != device.DynamicValues.AccessLevel)
            {
                accessLevel = (AccessLevels)device.DynamicValues.AccessLevel;
                if (device.DynamicValues.AccessLevel == (int)AccessLevels._User) SetAccessLevel(AccessLevels._User);
                else if (device.DynamicValues.AccessLevel == (int)AccessLevels._Admin) SetAccessLevel(AccessLevels._Admin);
                else if (device.DynamicValues.AccessLevel == (int)AccessLevels._Service) SetAccessLevel(AccessLevels._Service);
                else SetAccessLevel(AccessLevels._User);
            }

            // Состояние сигнализации
            TBlock_Status.Text = "";
            // Each switchable flag that is set adds one line, tested one by one, so several can
            // appear together.
            if ((ushort)(device.DynamicValues.Switchable & (UInt16)SwitchableBits.AutoCorrActive) > 0) TBlock_Status.Text += "Включена автокорректировка нуля" + Environment.NewLine;
            if ((ushort)(device.DynamicValues.Switchable & 2) > 0) TBlock_Status.Text += "Однократный сигнал каждую минуту" + Environment.NewLine;
            if ((ushort)(device.DynamicValues.Switchable & (UInt16)SwitchableBits.Mute) > 0) TBlock_Status.Text += "СИРЕНА ОТКЛЮЧЕНА" + Environment.NewLine;
            // Masking with a single bit gives either 0 or that bit, so each case matches exactly
            // one flag. Bits 11 to 15 have no case and add no text.
            for (int i = 0; i < 16; i++)
            {
                ushort bitMask = (ushort)(1u << i);
                ushort bitState = (ushort)(device.DynamicValues.BitState & bitMask);
                switch (bitState)
                {
                    case 0: break;
                    case 0x0001: TBlock_Status.Text += "Сервисный режим" + Environment.NewLine; break;
                    case 0x0002: TBlock_Status.Text += "Устройство в режиме меню" + Environment.NewLine; break;
                    case 0x0004: TBlock_Status.Text += "Включен фонарик" + Environment.NewLine; break;
                    case 0x0008: TBlock_Status.Text += "Насадка подключена" + Environment.NewLine; break;
                    case 0x0010: TBlock_Status.Text += "Побудитель расхода включен" + Environment.NewLine; break;
                    case 0x0020: TBlock_Status.Text += "Режим тишины включен" + Environment.NewLine; break;
                    case 0x0040: TBlock_Status.Text += "Сигнал клавиш включен" + Environment.NewLine; break;
                    case 0x0080: TBlock_Status.Text += "Bluetooth включен" + Environment.NewLine; break;
                    case 0x0100: TBlock_Status.Text += "ИК-порт включен" + Environment.NewLine; break;
                    case 0x0200: TBlock_Status.Text += "IR WiFi включен" + Environment.NewLine; break;
                    case 0x0400: TBlock_Status.Text += "Подключено зарядное устройство" + Environment.NewLine; break;
                }
            }

            // Состояние ошибок
            for (int i = 0; i < 16; i++)
            {
                ushort bitMask = (ushort)(1u << i);
                ushort bitState = (ushort)(device.DynamicValues.ErrorsHard & bitMask);
                switch (bitState)
                {
                    case 0: break;
                    case 0x0001: TBlock_Status.Text += "НЕТ СВЯЗИ С ПЛАТОЙ СЕНСОРОВ" + Environment.NewLine; break;
                    case 0x0002: TBlock_Status.Text += "НЕТ СВЯЗИ С ПЛАТОЙ ПИТАНИЯ" + Environment.NewLine; break;
                    case 0x0004: TBlock_Status.Text += "НЕТ ОБМЕНА С БАРОМЕТРОМ" + Environment.NewLine; break;
                    case 0x0008: TBlock_Status.Text += "НЕТ ОБМЕНА С АКСЕЛЕРОМЕТРОМ" + Environment.NewLine; break;
                    case 0x0010: TBlock_Status.Text += "ОШИБКА КОНФИГУРАЦИИ" + Environment.NewLine; break;
                    case 0x0020: TBlock_Status.Text += "ОШИБКА АРХИВИРОВАНИЯ" + Environment.NewLine; break;
                    case 0x0040: TBlock_Status.Text += "ТРЕБУЕТСЯ КАЛИБРОВКА" + Environment.NewLine; break;
                    case 0x0080: TBlock_Status.Text += "ТРЕБУЕТСЯ ПОВЕРКА" + Environment.NewLine; break;
                    case 0x0100: TBlock_Status.Text += "ВРЕМЯ И ДАТА НЕ УСТАНОВЛЕНЫ" + Environment.NewLine; break;
                }
            }

            // Demo mode always adds the auto-correction line, and adds the sound line when
            // SoundIsOff is set.
            if (DemoMode)
            {
                TBlock_Status.Text += "Включена автокорректировка" + Environment.NewLine;
                if (SoundIsOff) TBlock_Status.Text += "Звук выключен" + Environment.NewLine;
            }
            // Тревоги
            ShowAlarm();
        }

        /// <summary>
        /// Decodes per-sensor alarm state and restyles the scheme buttons and concentration labels.
        /// It only appends to TBlock_Status, so UpdateDynamicData must clear that text first.
        /// </summary>
        private void ShowAlarm()
        {
            Label[] labels = { Label_Ch1_Concentration, Label_Ch2_Concentration, Label_Ch3_Concentration, Label_Ch4_Concentration, Label_Ch5_Concentration, Label_Ch6_Concentration };
            Button[] buttons = { Btn_Scheme_SensorTC1, Btn_Scheme_SensorTC2, Btn_Scheme_SensorO2, Btn_Scheme_SensorEC1, Btn_Scheme_SensorEC2, Btn_Scheme_SensorEC3 };
            // Joins the low two bytes of Status1 with the low two bytes of Status2 into one 32-bit
            // value. On a little-endian machine Status1 fills the low 16 bits and Status2 the high
            // 16, giving four bits per sensor starting with sensor 0.
            uint alarmsState = BitConverter.ToUInt32(new byte[] { BitConverter.GetBytes(device.DynamicValues.Status1)[0], BitConverter.GetBytes(device.DynamicValues.Status1)[1], BitConverter.GetBytes(device.DynamicValues.Status2)[0], BitConverter.GetBytes(device.DynamicValues.Status2)[1] }, 0);
            byte alarmFlagAlarm = 1;
            byte alarmFlagWarning = 2;
            byte alarmFlagError = 3;
            byte byteMask = 0x0F;

            for (int i = 0; i < device.Sensors.Length; i++) // для сенсоров
            {
                // Within a sensor's four bits, bits 0 and 1 are errCode and bits 2 and 3 are the
                // flag. For example, 0x6 (0110) gives flag 1 (alarm) with errCode 2, shown as
                // "превышение порога 2". 0xB (1011) gives flag 2 (warning) with errCode 3, shown
                // as "необходима калибровка".
                byte sensAlarmFlags = (byte)(alarmsState & byteMask);
                if (sensAlarmFlags == 0)
                {
                    // An all-zero nibble resets both the button and the label to their normal
                    // styles.
                    buttons[i].Style = (Style)FindResource("ButtonStyleRound");
                    labels[i].Style = (Style)FindResource("LabelConcentration");
                    // Состояние : нет тревог
                }
                else
                {
                    byte errCode = (byte)((sensAlarmFlags) & 0x03);
                    byte flag = (byte)((sensAlarmFlags & 0x0C) >> 2);
                    // The alarm and warning branches change only the button style, so the label
                    // keeps whatever style it had before. A nonzero errCode with flag 0 matches no
                    // branch, so the button and label keep their previous styles.
                    if (flag == alarmFlagAlarm)
                    {
                        buttons[i].Style = (Style)FindResource("ButtonRoundStyleLimit");

                        TBlock_Status.Text += "ТРЕВОГА сенсор " + device.Sensors[i].GasFormula + ": превышение порога " + errCode + Environment.NewLine;
                    }
                    else if (flag == alarmFlagWarning)
                    {
                        buttons[i].Style = (Style)FindResource("ButtonRoundStyleWarning");

                        string err = "";
                        switch (errCode)
                        {
                            case 0x01: err = "прогрев"; break;
                            case 0x02: err = "превышение диапазона"; break;
                            case 0x03: err = "необходима калибровка"; break;
                        }
                        TBlock_Status.Text += "ПРЕДУПРЕЖДЕНИЕ сенсор " + device.Sensors[i].GasFormula + ": " + err + Environment.NewLine;
                    }
                    else if (flag == alarmFlagError)
                    {
                        buttons[i].Style = (Style)FindResource("ButtonRoundStyleError");
                        labels[i].Style = (Style)FindResource("LabelConcentrationAlarm");

                        // In the error branch, errCode 0 means no connection and 1 means a
                        // calibration error; codes 2 and 3 give an empty description.
                        string err = "";
                        switch (errCode)
                        {
                            case 0x00: err = "нет связи"; break;
                            case 0x01: err = "ошибка калибровки"; break;
                            case 0x02: err = ""; break;
                            case 0x03: err = ""; break;
                        }
                        TBlock_Status.Text += "ОШИБКА сенсора " + device.Sensors[i].GasFormula + ": " + err + Environment.NewLine;
                    }
                }
                // Shifts the next sensor's four bits into the low nibble for the next pass.
                alarmsState >>= 4;
            }
        }

        /// <summary>
        /// Maps the number of decimal places to a format string. For example, 2 gives "{0:0.00}",
        /// so 1.234 shows as "1.23". Values above 3 keep the default "{0:0}" and show no decimals.
        /// </summary>
        public static string GetStringFormat(byte discret)
        {
            string stringFormat = "{0:0}";
            switch (discret)
            {
                case 0: stringFormat = "{0:0}"; break;
                case 1: stringFormat = "{0:0.0}"; break;
                case 2: stringFormat = "{0:0.00}"; break;
                case 3: stringFormat = "{0:0.000}"; break;
            }
            return stringFormat;
        }

        /// <summary>
        /// Вывод в поля отображения концентраций (из прибора)
        /// </summary>

        private void DispayConcentration()
        {
            // Each channel's decimal places come from its own discr_view register, so channels can
            // show different precision. A disabled channel shows "--" instead of a value.
            string stringFormat = GetStringFormat((byte)device.Sensors[0].Registers.discr_view);
            if (device.Sensors[0].IsEnabled) Label_Ch1_Concentration.Content = string.Format(stringFormat, Uint32ToFloat(device.DynamicValues.Concentration_1)).Replace(',', '.');
            else Label_Ch1_Concentration.Content = "--";

            stringFormat = GetStringFormat((byte)device.Sensors[1].Registers.discr_view);
            if (device.Sensors[1].IsEnabled) Label_Ch2_Concentration.Content = string.Format(stringFormat, Uint32ToFloat(device.DynamicValues.Concentration_2)).Replace(',', '.');
            else Label_Ch2_Concentration.Content = "--";

            stringFormat = GetStringFormat((byte)device.Sensors[2].Registers.discr_view);
            if (device.Sensors[2].IsEnabled) Label_Ch3_Concentration.Content = string.Format(stringFormat, Uint32ToFloat(device.DynamicValues.Concentration_3)).Replace(',', '.');
            else Label_Ch3_Concentration.Content = "--";

            stringFormat = GetStringFormat((byte)device.Sensors[3].Registers.discr_view);
            if (device.Sensors[3].IsEnabled) Label_Ch4_Concentration.Content = string.Format(stringFormat, Uint32ToFloat(device.DynamicValues.Concentration_4)).Replace(',', '.');
            else Label_Ch4_Concentration.Content = "--";

            stringFormat = GetStringFormat((byte)device.Sensors[4].Registers.discr_view);
            if (device.Sensors[4].IsEnabled) Label_Ch5_Concentration.Content = string.Format(stringFormat, Uint32ToFloat(device.DynamicValues.Concentration_5)).Replace(',', '.');
            else Label_Ch5_Concentration.Content = "--";

            stringFormat = GetStringFormat((byte)device.Sensors[5].Registers.discr_view);
            if (device.Sensors[5].IsEnabled) Label_Ch6_Concentration.Content = string.Format(stringFormat, Uint32ToFloat(device.DynamicValues.Concentration_6)).Replace(',', '.');
            else Label_Ch6_Concentration.Content = "--";

            // Отображение АЦП
            if (device.Sensors[0].IsEnabled) Label_Ch1_ADC.Content = device.DynamicValues.ADC_1.ToString(); else Label_Ch1_ADC.Content = "--";
            if (device.Sensors[1].IsEnabled) Label_Ch2_ADC.Content = device.DynamicValues.ADC_2.ToString(); else Label_Ch2_ADC.Content = "--";
            if (device.Sensors[2].IsEnabled) Label_Ch3_ADC.Content = device.DynamicValues.ADC_3.ToString(); else Label_Ch3_ADC.Content = "--";
            if (device.Sensors[3].IsEnabled) Label_Ch4_ADC.Content = device.DynamicValues.ADC_4.ToString(); else Label_Ch4_ADC.Content = "--";
            if (device.Sensors[4].IsEnabled) Label_Ch5_ADC.Content = device.DynamicValues.ADC_5.ToString(); else Label_Ch5_ADC.Content = "--";
            if (device.Sensors[5].IsEnabled) Label_Ch6_ADC.Content = device.DynamicValues.ADC_6.ToString(); else Label_Ch6_ADC.Content = "--";
        }

        // Отображение полей информации об устройстве
        private void DisplayDeviceInfo()
        {
            // Заполнение полей
            TBox_SN.Text = device.DeviceInfo.SN.ToString();
            TBox_MB_Addr.Text = device.DeviceInfo.MB_addr.ToString();
            TBox_ManufTime.Text = CastingHelper.FromUnixTimeSeconds(device.DeviceInfo.ManufDate).ToString("dd/MM/yy");
            TBox_VerifDate.Text = CastingHelper.FromUnixTimeSeconds(device.DeviceInfo.VerifDate).ToString("dd/MM/yy");
            TBox_MotoHours.Text = device.DeviceInfo.TimeWork.ToString();
            TBox_Period.Text = device.DeviceInfo.Period.ToString();
            TBox_VerifPeriod.Text = device.DeviceInfo.VerifPeriod.ToString();
            byte[] bufferArray;
            // The version is split into bytes and the second byte is printed first, each padded to
            // two digits. On a little-endian machine 0x0103 shows as "v.01.03".
            bufferArray = BitConverter.GetBytes(device.DeviceInfo.HW_vers);			TBox_HW_Vers.Text = "v." + string.Format("{0:00}", bufferArray[1]) + "." + string.Format("{0:00}", bufferArray[0]);
            bufferArray = BitConverter.GetBytes(device.DeviceInfo.BL_vers);			TBox_BL_Vers.Text = "v." + string.Format("{0:00}", bufferArray[1]) + "." + string.Format("{0:00}", bufferArray[0]);
            bufferArray = BitConverter.GetBytes(device.DeviceInfo.FW_vers);			TBox_FW_Vers.Text = "v." + string.Format("{0:00}", bufferArray[1]) + "." + string.Format("{0:00}", bufferArray[0]);

            // Запоминание исходных параметров
            TBox_SN_orig = TBox_SN.Text;
            TBox_MB_Addr_orig = TBox_MB_Addr.Text;
            TBox_ManufTime_orig = TBox_ManufTime.Text;
            TBox_VerifDate_orig = TBox_VerifDate.Text;
            TBox_Period_orig = TBox_Period.Text;
            TBox_VerifPeriod_orig = TBox_VerifPeriod.Text;
            // The tooltip offers the opposite action: when the mute bit is set, it says the sound
            // can be turned on, and the mute icon is shown.
            if ((device.DeviceInfo.Switchable & (UInt16)SwitchableBits.Mute) > 0) { Btn_Mute.ToolTip = "Включить звук"; Img_Mute.Source = new BitmapImage(new Uri(@"icons/icons8-mute-26.png", UriKind.RelativeOrAbsolute)); }
            else { Btn_Mute.ToolTip = "Включить режим без звука"; Img_Mute.Source = new BitmapImage(new Uri(@"icons/icons8-speaker-26.png", UriKind.RelativeOrAbsolute)); }
            // Combo box index 1 stands for auto-correction on and index 0 for off.
            if ((device.DeviceInfo.Switchable & (UInt16)SwitchableBits.AutoCorrActive) > 0) Cbox_AutoCorr.SelectedIndex = 1;
            else Cbox_AutoCorr.SelectedIndex = 0;
            if (device.UpdateNeeded) Btn_Update_SW_Warning.Visibility = Visibility.Visible;
            else Btn_Update_SW_Warning.Visibility = Visibility.Collapsed;


            // Each TBox record is copied out, its originalText set to the box's current text, and
            // the record stored back in its list slot. Writing it back is what keeps the change if
            // TBox is a value type.
            for (int i = 0; i < TBoxesListDeviceInfo.Count; i++)
            {
                TBox tBoxRecord = TBoxesListDeviceInfo[i];
                tBoxRecord.originalText = TBoxesListDeviceInfo[i].tBoxInstance.Text;
                TBoxesListDeviceInfo[i] = tBoxRecord;
            }

        }

    }
}
