/*
 * Edits the settings of the selected gas sensor and of the device itself. Combo boxes and text
 * boxes are compared with the values last read, and any that differ get the
 * TextBox_ChangedSettings style until RemoveSelection or RemoveSelectionDeviceInfo restore the
 * normal style. Choosing a sensor type also limits which unit items and parameter grids can be
 * used. Writing gathers every field into regsToWrite, which either replaces the demo registers of
 * the chosen sensor or is sent by WriteSensorData on a worker thread; reads take the same
 * worker-thread route through UpdateSensorSettingsMenuTask and ReadDeviceInfo. Most device
 * exchanges abort Thread_GetDynamicValues beforehand, show Grid_BlackOut, marshal UI changes
 * through Dispatcher.Invoke and start a new polling thread at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using static RalroMex.IXRIVIO_426;
using System.Windows.Media.Effects;
using LiveCharts.Wpf;
using Microsoft.Win32;

namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Ком. компонент
        /// <summary>
        /// Shared handler for every settings combo box. The sender's Name picks the text box to
        /// mark, the register value last read (regVal) and the value the selection stands for
        /// (regTemp). If they differ, the text box gets the changed style; otherwise the normal
        /// style is restored. For the sensor type box it then rebuilds which unit items and
        /// parameter grids are enabled.
        /// </summary>
        private void Cbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The detached default TextBox means a sender with an unlisted name still runs without
            // error: regVal and regTemp both stay 0, so only this unused box is restyled.
            TextBox tBox = new TextBox();
            ushort   regTemp = 0;
            ushort   regVal      = 0;

            switch (((ComboBox)sender).Name)
            {
                case "Cbox_SensorType":
                    tBox = TBox_SensorType;
                    regVal = SelectedSensor.Registers.Type;
                    // For most boxes the SelectedIndex itself is the register value, so item order
                    // in the XAML must match the register encoding.
                    regTemp = (ushort)Cbox_SensorType.SelectedIndex;                    
                    break;
                case "Cbox_SensorGain":
                    tBox = TBox_Gain;
                    regVal = SelectedSensor.Registers.gain;
                    // Gain is the exception: the index is mapped through gain_arr to the real gain
                    // value before the comparison, and no selection (-1) counts as 0.
                    regTemp = Cbox_SensorGain.SelectedIndex == -1 ? (ushort)0 : gain_arr[Cbox_SensorGain.SelectedIndex];
                    break;
                case "Cbox_SensorUnitsMeas":
                    tBox = TBox_Units;
                    regVal = SelectedSensor.Registers.units_meas;
                    regTemp = (ushort)Cbox_SensorUnitsMeas.SelectedIndex;
                    break;
                case "Cbox_SensorUnitsView":
                    tBox = TBox_UnitsDisplay;
                    regVal = SelectedSensor.Registers.units_view;
                    regTemp = (ushort)Cbox_SensorUnitsView.SelectedIndex;
                    break;
                case "Cbox_SensorDiscrView":
                    tBox = TBox_DiscrView;
                    regVal = SelectedSensor.Registers.discr_view;
                    regTemp = (ushort)Cbox_SensorDiscrView.SelectedIndex;
                    break;
                case "Cbox_SensorDiscrMeas":
                    tBox = TBox_DiscrMeas;
                    regVal = SelectedSensor.Registers.discr_meas;
                    regTemp = (ushort)Cbox_SensorDiscrMeas.SelectedIndex;
                    break;
                case "Cbox_AutoCorr":
                    tBox = TBox_AutoCorr;
                    // The register side is the AutoCorrActive bit masked out of Switchable, so it
                    // is zero when the bit is off; the combo side is the selected index.
                    regVal = (ushort)(device.DeviceInfo.Switchable & (UInt16)SwitchableBits.AutoCorrActive);
                    regTemp = (ushort)Cbox_AutoCorr.SelectedIndex;
                    break;
            }
            //сравнение с текущим значением
            if (regVal != regTemp)
            {
                tBox.Style = (Style)this.FindResource("TextBox_ChangedSettings");
                // The settings-updated label is only shown here and never hidden in the else
                // branch; it stays visible until RemoveSelection or RemoveSelectionDeviceInfo
                // hides it.
                Label_SettingsUpdated.Visibility = Visibility.Visible;
            }
            else
            {
                tBox.Style = (Style)this.FindResource("TextBox_SensorData");
            }


            #region Выбор типа газового сенсора
            if (((ComboBox)sender).Name == "Cbox_SensorType")
            {
                // Every unit item except index 0 is disabled first, in both unit combo boxes, and
                // the switch below re-enables the ones the type allows. The loop indexes
                // Cbox_SensorUnitsView with the item count of Cbox_SensorUnitsMeas, so the view
                // box needs at least as many items.
                for (int i = 1; i < Cbox_SensorUnitsMeas.Items.Count; i++)
                {
                    ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[i]).IsEnabled = false;
                    ((ComboBoxItem)Cbox_SensorUnitsView.Items[i]).IsEnabled = false;
                }
                // All four optional grids are switched off before the switch, so any type that
                // does not turn a grid back on leaves it disabled.
                Grid_Ex.IsEnabled = false;
                Grid_MesPID.IsEnabled = false;
                Grid_PerPID.IsEnabled = false;
                Grid_TH_TC.IsEnabled = false;
                
                // The selected index is cast straight to SensorType. Enabled unit indices per
                // type: EC 1 to 4; TC, MIPEX, CUBIC and DYNAMENT 1, 4 and 5; PID 2 to 4; O2 only
                // 1; NS none. TC also enables Grid_Ex and Grid_TH_TC, the three infrared types
                // enable Grid_Ex, and PID enables Grid_MesPID and Grid_PerPID. An index of -1
                // matches no case, so everything stays disabled.
                switch ((SensorType)Cbox_SensorType.SelectedIndex)
                {
                    //Не сконфигурирован
                    case SensorType.NS:
                        Grid_Ex.IsEnabled = false;
                        break;
                    //электрохимический
                    case SensorType.EC:
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[2]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[2]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[3]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[3]).IsEnabled = true;

                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[4]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[4]).IsEnabled = true;
                        break;
                    //Термокондуктометрический
                    case SensorType.TC:
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[5]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[5]).IsEnabled = true;

                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[4]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[4]).IsEnabled = true;
                        Grid_Ex.IsEnabled = true;
                        Grid_TH_TC.IsEnabled = true;
                        break;
                    //Фотоионизационный
                    case SensorType.PID:
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[2]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[2]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[3]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[3]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[4]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[4]).IsEnabled = true;
                        Grid_Ex.IsEnabled = false;
                        Grid_MesPID.IsEnabled = true;
                        Grid_PerPID.IsEnabled = true;
                        break;
                    //Кислородный
                    case SensorType.O2:
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[1]).IsEnabled = true;
                        Grid_Ex.IsEnabled = false;
                        break;
                    //Инфракрасный MIPEX
                    case SensorType.MIPEX:
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[5]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[5]).IsEnabled = true;

                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[4]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[4]).IsEnabled = true;
                        Grid_Ex.IsEnabled = true;
                        break;
                    //Инфракрасный CUBIC
                    case SensorType.CUBIC:
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[5]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[5]).IsEnabled = true;

                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[4]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[4]).IsEnabled = true;
                        Grid_Ex.IsEnabled = true;
                        break;
                    //Инфракрасный DYNAMENT
                    case SensorType.DYNAMENT:
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[5]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[5]).IsEnabled = true;

                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[1]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsMeas.Items[4]).IsEnabled = true;
                        ((ComboBoxItem)Cbox_SensorUnitsView.Items[4]).IsEnabled = true;
                        Grid_Ex.IsEnabled = true;
                        break;
                }
            }
            #endregion
        }

        /// <summary>
        /// Проверка на внесение изменений в поля ввода, в котоых изначально содержались данные
        /// </summary>
        private void TBox_CheckChanges(object sender, KeyEventArgs e)
        {
            // Starts empty, so a text box found in neither list counts as changed as soon as it
            // holds any text.
            string _text = "";
            // Looks up the sender by control Name in the sensor fields and then in the device-info
            // boxes; a match in the second list overrides one in the first.
            foreach (var tBox in SensorDataFields)
            {
                if (tBox.tBox.tBoxInstance.Name == ((TextBox)sender).Name)
                {
                    _text = tBox.tBox.originalText;                    
                }
            }
            foreach (TBox tBox in TBoxesListDeviceInfo)
            {
                if (tBox.tBoxInstance.Name == ((TextBox)sender).Name)
                {
                    _text = tBox.originalText;
                }
            }            
            // Example: originalText "12.5" and the user types "12.50"; the strings differ, so the
            // box is marked changed even though the number is the same.
            if (((TextBox)sender).Text != _text)
            {
                ((TextBox)sender).Style = (Style)FindResource("TextBox_ChangedSettings");
            }
            else
            {
                ((TextBox)sender).Style = (Style)FindResource("TextBox_SensorData");
            }
        }

        /// <summary>
        /// Blocks the Space key in the gas formula box; PreviewKeyDown runs before the text is
        /// inserted, so marking the event handled stops the space reaching the box.
        /// </summary>
        private void TBox_GasFormula_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Запись данных, изменяемых пользователем, в выбранный сенсор
        /// </summary>
        private void Btn_WriteSensorData_Click(object sender, RoutedEventArgs e)
        {
            // A user-level session must pass the password dialog before writing. Polling is
            // aborted so it does not run while the dialog is open.
            if (accessLevel == AccessLevels._User)
            {
                Thread_GetDynamicValues.Abort(); //Остановка потока опроса динамических значений
                
                Password password = new Password();
                Point pos = Mouse.GetPosition(this);
                Point abspos = PointToScreen(pos);
                password.Left = abspos.X;
                password.Top = abspos.Y;
                // The dialog opens modally at the mouse position, converted from window to screen
                // coordinates.
                password.ShowDialog();             

                // The access level is taken again from the device's dynamic values after the
                // dialog closes; if it is still user level, polling is restarted and nothing is
                // written.
                SetAccessLevel((AccessLevels)device.DynamicValues.AccessLevel);
                if (accessLevel == AccessLevels._User)
                {
                    Thread_GetDynamicValues = new Thread(GetDynamicValues);
                    Thread_GetDynamicValues.Start();
                    return;
                }                
            }
            
            // Every field is parsed inside one try block, so any malformed or out-of-range value
            // cancels the whole write and leaves no partial register set to send.
            try
            {
                // The formula goes into a fixed 10-character buffer. Example: "CH4" fills slots 0
                // to 2 and leaves slots 3 to 9 as '\0'. A formula longer than 10 characters makes
                // Array.Copy throw, which lands in the catch below.
                char[] dev_cGas = new char[10];
                Array.Copy(TBox_GasFormula.Text.ToCharArray(), dev_cGas, TBox_GasFormula.Text.Length);
                //газовая формула
                regsToWrite.GasFormula_0 = dev_cGas[0];
                regsToWrite.GasFormula_1 = dev_cGas[1];
                regsToWrite.GasFormula_2 = dev_cGas[2];
                regsToWrite.GasFormula_3 = dev_cGas[3];
                regsToWrite.GasFormula_4 = dev_cGas[4];
                regsToWrite.GasFormula_5 = dev_cGas[5];
                regsToWrite.GasFormula_6 = dev_cGas[6];
                regsToWrite.GasFormula_7 = dev_cGas[7];
                regsToWrite.GasFormula_8 = dev_cGas[8];
                regsToWrite.GasFormula_9 = dev_cGas[9];
                //Входной диапазон АЦП
                regsToWrite.adc_zero = Convert.ToInt16(TBox_ADC_Zero.Text);
                regsToWrite.adc_span = Convert.ToInt16(TBox_ADC_Span.Text);
                //Тип хим. сенсора
                regsToWrite.Type = (ushort)Cbox_SensorType.SelectedIndex;
                //Коэффициент усиления
                regsToWrite.gain = Cbox_SensorGain.SelectedIndex == 0 ? (ushort)0 : Convert.ToUInt16(Cbox_SensorGain.Text);
                //Ед. изм.
                regsToWrite.units_meas = (ushort)Cbox_SensorUnitsMeas.SelectedIndex;
                //Ед. изм. на экране
                regsToWrite.units_view = (ushort)Cbox_SensorUnitsView.SelectedIndex;
                //Дискретность вывода концентрации
                regsToWrite.discr_view = (ushort)Cbox_SensorDiscrView.SelectedIndex;
                //Дискретность измерения концентрации
                regsToWrite.discr_meas = (ushort)Cbox_SensorDiscrMeas.SelectedIndex;
                //калибр. концентрация
                regsToWrite.calibConc = FloatToUint32(Convert.ToSingle(TBox_CalibConc.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                //Диапазон измерений
                regsToWrite.Range = FloatToUint32(Convert.ToSingle(TBox_Range.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                //Зона нечувствительности
                regsToWrite.DeadZone = FloatToUint32(Convert.ToSingle(TBox_DeadZone.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                //Мол. масса
                regsToWrite.MolarMass = FloatToUint32(Convert.ToSingle(TBox_MolarMass.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                //Пороги срабатывания сигализации
                regsToWrite.Limit_1 = FloatToUint32(Convert.ToSingle(TBox_Limit_1.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                regsToWrite.Limit_2 = FloatToUint32(Convert.ToSingle(TBox_Limit_2.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                regsToWrite.Limit_3 = FloatToUint32(Convert.ToSingle(TBox_Limit_3.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                //Гистерезис порогов сигнализации
                regsToWrite.Hysteresis_1 = FloatToUint32(Convert.ToSingle(TBox_Hysteresis_1.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                regsToWrite.Hysteresis_2 = FloatToUint32(Convert.ToSingle(TBox_Hysteresis_2.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                regsToWrite.Hysteresis_3 = FloatToUint32(Convert.ToSingle(TBox_Hysteresis_3.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                //Настройки сигнализации
                regsToWrite.Signaling_1 = UInt16.Parse(TBox_Alarm_1.Text.Remove(0, 2), System.Globalization.NumberStyles.HexNumber);
                regsToWrite.Signaling_2 = UInt16.Parse(TBox_Alarm_2.Text.Remove(0, 2), System.Globalization.NumberStyles.HexNumber);
                regsToWrite.Signaling_3 = UInt16.Parse(TBox_Alarm_3.Text.Remove(0, 2), System.Globalization.NumberStyles.HexNumber);
                //Время прогрева сенсора
                regsToWrite.Time_Warming = Convert.ToUInt16(TBox_WarmUpTime.Text);
                //Период калибровки
                regsToWrite.CalibPeriod = Convert.ToUInt16(TBox_CalibPeriod.Text);
                //Период дельта корректировки
                regsToWrite.DeltaPeriod = Convert.ToUInt16(TBox_DeltaPeriod.Text);
                //Время экспозиции
                regsToWrite.ex = FloatToUint32(Convert.ToSingle(TBox_Ex.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                //LMP
                regsToWrite.LMP1 = SelectedSensor.Registers.LMP1;
                regsToWrite.LMP2 = SelectedSensor.Registers.LMP2;
                //Фотоионизационный
                regsToWrite.Mes_PID = Convert.ToUInt16(TBox_MesPID.Text);
                regsToWrite.Per_PID = Convert.ToUInt16(TBox_PerPID.Text);
                regsToWrite.TH_TC = Convert.ToUInt16(TBox_TH_TC.Text);
                regsToWrite.Delta = FloatToUint32(Convert.ToSingle(TBox_Delta.Text.Replace(',', '.'), CultureInfo.InvariantCulture));
                // The calibration date is parsed with the current culture and stored as whole
                // seconds since the Unix epoch; for example, one day after the epoch gives 86400.
                regsToWrite.CalibDate = (uint)DateTime.Parse(TBox_CalibDate.Text).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Проверьте значения параметров!");
                // Restarts polling only if it was stopped above; in a session that was already
                // above user level the poll thread is still alive and is left running.
                ResumeGetDynamicValues();
                return;
            }

            // Demo mode has no device link: regsToWrite replaces the stored demo registers of the
            // chosen sensor, and Demo_Initvalues is run for the current access level.
            if (DemoMode)
            {
                SelectedSensor = device.Sensors[(int)SelectedSensorNumber];
                switch(SelectedSensorNumber)
                {
                    case SensorNumber._1:
                        device.Demo_Sensor_1 = regsToWrite;
                        break;
                    case SensorNumber._2:
                        device.Demo_Sensor_2 = regsToWrite;
                        break;
                    case SensorNumber._3:
                        device.Demo_Sensor_3 = regsToWrite;
                        break;
                    case SensorNumber._4:
                        device.Demo_Sensor_4 = regsToWrite;
                        break;
                    case SensorNumber._5:
                        device.Demo_Sensor_5 = regsToWrite;
                        break;
                    case SensorNumber._6:
                        device.Demo_Sensor_6 = regsToWrite;
                        break;
                }
                device.Demo_Initvalues(accessLevel);
                // SelectedSensor is fetched again after Demo_Initvalues, so the display below
                // reads device.Sensors as it is after that call.
                SelectedSensor = device.Sensors[(int)SelectedSensorNumber];

                Label_ProgStatus.Content = "Настройки сенсора записаны успешно";
                Label_ProgStatus.Style = (Style)this.FindResource("LabelStatus");
                DisplaySensorData(ref SelectedSensor.Registers);
                DisplayUnitsAndFormula();
                UpdateSelectedSensorData();
                // Clearing the changed marks comes after the new values are displayed, so every
                // field ends in the normal style.
                RemoveSelection();
                ResumeGetDynamicValues();
                return;
            }

            // In live mode polling is stopped here and restarted by WriteSensorData when it
            // finishes, success or not.
            Thread_GetDynamicValues.Abort(); //Остановка потока опроса динамических значений

            Thread thread = new Thread(WriteSensorData);
            // The write runs on a separate thread so the window stays responsive; every UI change
            // inside it goes through Dispatcher.Invoke.
            thread.Start();
        }
        /// <summary>
        /// Отправка новых значений выбранного сенсора в устройство
        /// </summary>
        private void WriteSensorData()
        {
            // Runs on the worker thread started by Btn_WriteSensorData_Click. It shows the
            // blackout overlay, sends regsToWrite for SelectedSensorNumber, and on success
            // re-reads that sensor before the display is refreshed.
            Dispatcher.Invoke(new Action(() =>
            {
                Grid_BlackOut.Visibility = Visibility.Visible;
                TextBlock_Reading.Text = "Запись настроек сенсора " + SelectedSensorNumber.ToString() + " ...";
            }));
            //запись настроек
            if (device.WriteSensorSettings(regsToWrite, SelectedSensorNumber) == 0) //< 0 - ошибка чтения
            {
                // The dynamic values are re-read and SelectedSensor is refreshed from
                // device.Sensors before the UI update below uses them.
                device.Read_DynamicValues(SelectedSensorNumber);

                SelectedSensor = device.Sensors[(int)SelectedSensorNumber];
                Dispatcher.Invoke(new Action(() =>
                {
                    Label_ProgStatus.Content = "Настройки сенсора записаны успешно";
                    Label_ProgStatus.Style = (Style)this.FindResource("LabelStatus");
                    DisplayUnitsAndFormula();
                    UpdateSelectedSensorData();
                    RemoveSelection();
                }));
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Label_ProgStatus.Content = "Не удалось записать настройки!";
                    Label_ProgStatus.Style = (Style)this.FindResource("LabelError");
                }));
            }
            // The overlay is hidden on both paths.
            Dispatcher.Invoke(new Action(() =>
            {
                Grid_BlackOut.Visibility = Visibility.Hidden;
            }));
            //Запуск потока
            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            // The polling thread is recreated without checking whether the old one is still alive.
            Thread_GetDynamicValues.Start();
        }
        /// <summary>
        /// Device-level counterpart of WriteSensorData: sends regsToWrite_deviceInfo, re-reads the
        /// device info on success and refreshes its fields. It does not stop polling itself, but
        /// always starts a new polling thread at the end.
        /// </summary>
        private void WriteDeviceInfo()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                Grid_BlackOut.Visibility = Visibility.Visible;
                TextBlock_Reading.Text = "Запись настроек ... ";
            }));

            if (device.WriteDeviceSettings(regsToWrite_deviceInfo) == 0) //< 0 - ошибка чтения
            {
                device.Read_DeviceInfo();
                Dispatcher.Invoke(new Action(() =>
                {
                    Label_ProgStatus.Content = "Настройки записаны успешно";
                    Label_ProgStatus.Style = (Style)this.FindResource("LabelStatus");
                    DisplayDeviceInfo();
                    RemoveSelectionDeviceInfo();
                }));
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Label_ProgStatus.Content = "Не удалось записать настройки!";
                    Label_ProgStatus.Style = (Style)this.FindResource("LabelError");
                }));
            }
            Dispatcher.Invoke(new Action(() =>
            {
                Grid_BlackOut.Visibility = Visibility.Hidden;
            }));
            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }

        /// <summary>
        /// Reading blocks the caller, so after polling is aborted the read runs on its own thread.
        /// </summary>
        private void Btn_ReadSensorData_Click(object sender, RoutedEventArgs e)
        {                       
            //stop poll thread            
            Thread_GetDynamicValues.Abort();
                        
            Thread thread = new Thread(UpdateSensorSettingsMenuTask);
            thread.Start();            
        }
        /// <summary>
        /// Runs on a worker thread. It reloads the selected sensor, shows it through SelectSensor
        /// and UpdateSelectedSensorData, and restarts polling only if that thread has stopped.
        /// </summary>
        private void UpdateSensorSettingsMenuTask()
        {
            Dispatcher.Invoke(new Action(() => {
                Grid_BlackOut.Visibility = Visibility.Visible;
                TextBlock_Reading.Text = "Чтение данных\t...";
            }));
            if (DemoMode)
            {
                // Demo mode only plays the progress bar: nProc 0 to 3 gives 25, 50, 75 and 100,
                // each 100 ms apart. Dispatcher.Invoke is synchronous, so each lambda reads nProc
                // before it is incremented.
                int nProc = 0;
                while (nProc < 4)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ProgressBar_Connecting.Value = (nProc + 1) * 25;
                    }));
                    Thread.Sleep(100);
                    nProc++;
                }
                Dispatcher.Invoke(new Action(() => {
                    SelectSensor(ref SelectedSensorButton);
                    UpdateSelectedSensorData();
                }));
            }
            else
            {

                // The local starts as SelectedSensorNumber, so a button name not in the switch
                // falls back to the current selection.
                SensorNumber SensorNumber = SelectedSensorNumber;
                
                // The button's Name is read inside Dispatcher.Invoke because the button is a UI
                // element owned by the window's thread.
                Dispatcher.Invoke(new Action(() =>
                {
                    switch(SelectedSensorButton.Name)
                    {
                        case "Btn_Channel_1":
                            SensorNumber = SensorNumber._1;
                            break;
                        case "Btn_Channel_2":
                            SensorNumber = SensorNumber._2;
                            break;
                        case "Btn_Channel_3":
                            SensorNumber = SensorNumber._3;
                            break;
                        case "Btn_Channel_4":
                            SensorNumber = SensorNumber._4;
                            break;
                        case "Btn_Channel_5":
                            SensorNumber = SensorNumber._5;
                            break;
                        case "Btn_Channel_6":
                            SensorNumber = SensorNumber._6;
                            break;
                    }
                }));
                int res = device.Read_Sensor(SensorNumber);
                if (res == 0)
                {
                    // The bit is cleared only after a successful read.
                    device.ClearNewRegValuesBit();
                    Dispatcher.Invoke(new Action(() => {
                        SelectSensor(ref SelectedSensorButton);
                        UpdateSelectedSensorData();
                    }));
                }
                else Dispatcher.Invoke(new Action(() => { System.Windows.MessageBox.Show("не удалось считать"); }));                
            }
            Dispatcher.Invoke(new Action(() =>
            {
                Grid_BlackOut.Visibility = Visibility.Hidden;
                TextBlock_Reading.Text = "";
            }));
            // This guard only restarts polling when the old thread exists and is no longer alive,
            // so a running poll thread is never doubled.
            if (Thread_GetDynamicValues != null && !Thread_GetDynamicValues.IsAlive)
            {
                Thread_GetDynamicValues = new Thread(GetDynamicValues);
                Thread_GetDynamicValues.Start();
            }
        }
        // Возобновить опрос, остановленный перед диалогом или записью, как в конце UpdateSensorSettingsMenuTask()
        private void ResumeGetDynamicValues()
        {
            // The same guard as at the end of UpdateSensorSettingsMenuTask: nothing happens while
            // the poll thread is still alive or if it was never created.
            if (Thread_GetDynamicValues != null && !Thread_GetDynamicValues.IsAlive)
            {
                Thread_GetDynamicValues = new Thread(GetDynamicValues);
                Thread_GetDynamicValues.Start();
            }
        }
        /// <summary>
        /// Runs on a worker thread and stops polling itself. Demo mode waits 500 ms and redisplays
        /// the stored device info; in live mode a read that does not return 0 leaves the fields
        /// unchanged with no message. Polling is restarted on every path.
        /// </summary>
        private void ReadDeviceInfo()
        {
            Thread_GetDynamicValues.Abort();
            Dispatcher.Invoke(new Action(() => {
                Grid_BlackOut.Visibility = Visibility.Visible;
                TextBlock_Reading.Text = "Чтение данных\t...";
            }));
            if (DemoMode)
            {
                Thread.Sleep(500);
                Dispatcher.Invoke(new Action(() =>
                {   
                    DisplayDeviceInfo();
                    RemoveSelectionDeviceInfo();
                }));
            }
            else
            {
                if (device.Read_DeviceInfo() == 0)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        DisplayDeviceInfo();
                        RemoveSelectionDeviceInfo();
                    }));
                }
            }
            Dispatcher.Invoke(new Action(() =>
            {
                Grid_BlackOut.Visibility = Visibility.Hidden;
                TextBlock_Reading.Text = "";
            }));
            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }
        /// <summary>
        /// Замена цвета рамки в поле ввода на стандартный
        /// </summary>
        private void RemoveSelection()
        {
            // Each element is read into a local, its text box gets the normal style and the
            // element is written back at the same index. The style change lands on the TextBox the
            // element refers to.
            for (int i = 0; i < SensorDataFields.Count; i++)
            {
                SensorDataField temp = SensorDataFields[i];
                temp.tBox.tBoxInstance.Style = (Style)this.FindResource("TextBox_SensorData");
                SensorDataFields[i] = temp;
            }
            for (int i = 0; i < TBoxesListDeviceInfo.Count; i++)
            {
                TBox temp = TBoxesListDeviceInfo[i];
                temp.tBoxInstance.Style = (Style)this.FindResource("TextBox_SensorData");
                TBoxesListDeviceInfo[i] = temp;
            }

            // The combo-box companion text boxes are not in either list, so they are reset one by
            // one.
            TBox_SensorType.Style =     (Style)FindResource("TextBox_SensorData");                        
            TBox_Units.Style =          (Style)FindResource("TextBox_SensorData");
            TBox_UnitsDisplay.Style =   (Style)FindResource("TextBox_SensorData");
            TBox_DiscrView.Style =      (Style)FindResource("TextBox_SensorData");
            TBox_DiscrMeas.Style =      (Style)FindResource("TextBox_SensorData");
            TBox_Gain.Style =           (Style)FindResource("TextBox_SensorData");

            
            // Hiding the label here pairs with Cbox_SelectionChanged, which only ever shows it.
            Label_SettingsUpdated.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Resets the device-info text boxes that combo boxes and direct edits can mark, and hides
        /// the settings-updated label.
        /// </summary>
        private void RemoveSelectionDeviceInfo()
        {
            TBox_SN.Style = (Style)FindResource("TextBox_SensorData");
            TBox_MB_Addr.Style = (Style)FindResource("TextBox_SensorData");
            TBox_ManufTime.Style = (Style)FindResource("TextBox_SensorData");
            TBox_VerifDate.Style = (Style)FindResource("TextBox_SensorData");
            TBox_Period.Style = (Style)FindResource("TextBox_SensorData");
            TBox_VerifPeriod.Style = (Style)FindResource("TextBox_SensorData");
            TBox_AutoCorr.Style = (Style)FindResource("TextBox_SensorData");
            Label_SettingsUpdated.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The same space filter as the gas formula box, for the other input boxes wired to this
        /// handler.
        /// </summary>
        private void TBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }
        /// <summary>
        /// Сервисный режим
        /// </summary>
        private void Btn_Service_Click(object sender, RoutedEventArgs e)
        {
            // Polling is stopped for the whole exchange and restarted at the end, whatever the
            // outcome.
            HideMenu();
            Thread_GetDynamicValues.Abort();
            // At user level the password dialog is shown and the new level is taken from the
            // device's dynamic values; at any higher level the user is asked whether to leave
            // service mode.
            if (accessLevel == AccessLevels._User)
            {
                Password password = new Password();
                Point pos = Mouse.GetPosition(this);
                Point abspos = PointToScreen(pos);
                password.Left = abspos.X;
                password.Top = abspos.Y;
                password.ShowDialog();
                SetAccessLevel((AccessLevels)device.DynamicValues.AccessLevel);
            }
            else
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Выйти из сервисного режима?", "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    if (DemoMode)
                    {
                        // Demo mode lowers the level locally, with no device call.
                        device.DynamicValues.AccessLevel = (ushort)AccessLevels._User;
                        SetAccessLevel(AccessLevels._User);
                    }
                    else
                    {
                        // In live mode password 0 is sent, and the window drops to user level only
                        // if the device returns 0.
                        if (device.EnterPassword(0) == 0) SetAccessLevel(AccessLevels._User);
                    }
                }
            }
            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }

        private void Btn_max_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximised and normal and swaps the button image; a minimised window
            // matches neither branch and nothing changes.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                Btn_max.Content = this.FindResource("Maximize_img");
            }
            else if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
                Btn_max.Content = this.FindResource("Restore_img");
            }
        }

        /// <summary>
        /// Runs on the UI thread. Polling is aborted, the overlay is shown with empty text while
        /// the modal date-time dialog is open at the mouse position, and polling restarts once the
        /// dialog closes.
        /// </summary>
        private void Btn_DateTime_Click(object sender, RoutedEventArgs e)
        {
            Thread_GetDynamicValues.Abort();
            TextBlock_Reading.Text = "";
            Grid_BlackOut.Visibility = Visibility.Visible;
            Point pos = Mouse.GetPosition(this);
            Point abspos = PointToScreen(pos);
            DateTimeEnter dateTimeEnter = new DateTimeEnter();
            dateTimeEnter.Left = abspos.X;
            dateTimeEnter.Top = abspos.Y;
            dateTimeEnter.ShowDialog();
            Grid_BlackOut.Visibility = Visibility.Hidden;            
            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }
        #endregion
    }
}
