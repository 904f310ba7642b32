/*
 * Handles the device-settings part of the main window: input filtering for text boxes, reading and
 * writing device info, saving and restoring factory settings, calibration, alarm editing, chart
 * line toggles, collapsing the side menu, and loading a saved configuration file and writing it to
 * the device. Slow device work runs on new threads, and before a write the polling thread
 * Thread_GetDynamicValues is aborted, then restarted directly, through ResumeGetDynamicValues, or
 * through a GetInfo re-read. At the _User access level a write first shows the Password dialog and
 * reads the access level back from device.DynamicValues; if it is still _User, polling restarts
 * and nothing is written. A configuration goes from Btn_OpenConfig_Click through ODiag_FileOk into
 * CfgToWrite, and then to WriteAllSettings on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using HtmlAgilityPack;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using LiveCharts;
using LiveCharts.Wpf;



namespace RalroMex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Text input filter for the settings boxes. If the chosen regex matches the typed text,
        /// the event is marked handled and the input is rejected, so each regex describes what to
        /// block.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Starts with a default regex. A box found by Name in SensorDataFields, then in
            // TBoxesListDeviceInfo, then among the two axis boxes replaces it, so the last match
            // wins.
            Regex regex = Regex_DigitsAndDots;
            foreach (var field in SensorDataFields) { if (((TextBox)(sender)).Name == field.tBox.tBoxInstance.Name) regex = field.tBox.regex; }
            foreach (var field in TBoxesListDeviceInfo) { if (((TextBox)(sender)).Name == field.tBoxInstance.Name) regex = field.regex; }

            // The Y axis limit boxes always use Regex_ADC, even if they also appear in one of the
            // lists above.
            if (((TextBox)(sender)).Name == "TBox_AxisY_MinValue" || ((TextBox)(sender)).Name == "TBox_AxisY_MaxValue")
            {
                regex = Regex_ADC;
            }

            e.Handled = regex.IsMatch(e.Text);

            // Every box except the calibration date box allows only one '.'. The check looks at
            // the whole current Text, so with "1.5" in the box a second '.' is refused wherever
            // the caret is.
            if (((TextBox)(sender)).Name != TBox_CalibDate.Name)
            {
                if (((TextBox)(sender)).Text.Contains(".") && e.Text.Contains("."))
                {
                    e.Handled = true;
                }
            }

            // Applies to every box, the calibration date included: once the text holds a '-',
            // another '-' is refused.
            if (((TextBox)(sender)).Text.Contains("-") && e.Text.Contains("-"))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Blocks the Paste command so clipboard text cannot get past the per-character filter in
        /// NumberValidationTextBox.
        /// </summary>
        private void ProhibitPaste(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste) e.Handled = true;
        }

        /////////////////////////////////DEVICE INFO
        //считывание всех значений
        private void Btn_UpdateDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            // ReadDeviceInfo runs on its own thread so the UI stays responsive. The thread is not
            // joined, and the handler returns at once.
            Thread thread_readDevInfo = new Thread(ReadDeviceInfo);
            thread_readDevInfo.Start();
        }
        /// <summary>
        /// Validates the device-info boxes, converts them into regsToWrite_deviceInfo and starts
        /// WriteDeviceInfo on a worker thread. In demo mode it only reports success.
        /// </summary>
        private void Btn_WriteDeviceInfo_Click(object sender, RoutedEventArgs e) //запись значений
        {
            // Writes at the _User level need a password. Polling is stopped while the modal dialog
            // is open.
            if (accessLevel == IXRIVIO_426.AccessLevels._User)
            {
                Thread_GetDynamicValues.Abort();

                Password window = new Password();
                Point ptLoc = Mouse.GetPosition(this);
                Point ptScreen = PointToScreen(ptLoc);
                window.Left = ptScreen.X;
                window.Top = ptScreen.Y;
                window.ShowDialog();

                // The new access level is read from the device values after the dialog closes. If
                // it is still _User, polling restarts and the write is dropped.
                SetAccessLevel((IXRIVIO_426.AccessLevels)MainWindow.device.DynamicValues.AccessLevel);
                if (accessLevel == IXRIVIO_426.AccessLevels._User)
                {
                    Thread_GetDynamicValues = new Thread(GetDynamicValues);
                    Thread_GetDynamicValues.Start();
                    return;
                }
            }

            // Refreshes Switchable from the device first, so that copying it below keeps every bit
            // except AutoCorrActive as the device reports it.
            MainWindow.device.ReadSwitchable();

            // Any parse failure lands in the catch: empty text, non-digits, or overflow such as
            // 70000 in a UInt16 field.
            try
            {
                regsToWrite_deviceInfo.SN = Convert.ToUInt32(TBox_SN.Text);
                regsToWrite_deviceInfo.MB_addr = Convert.ToUInt16(TBox_MB_Addr.Text);

                regsToWrite_deviceInfo.Period = Convert.ToUInt16(TBox_Period.Text);
                regsToWrite_deviceInfo.VerifPeriod = Convert.ToUInt16(TBox_VerifPeriod.Text);
                // Dates become seconds since 1970-01-01 with no time-zone adjustment. For example,
                // 2 January 1970 gives 86400. DateTime.Parse uses the current culture.
                regsToWrite_deviceInfo.ManufDate = (UInt32)DateTime.Parse(TBox_ManufTime.Text).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                regsToWrite_deviceInfo.VerifDate = (UInt32)DateTime.Parse(TBox_VerifDate.Text).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

                regsToWrite_deviceInfo.Switchable = MainWindow.device.DeviceInfo.Switchable;

                // The auto-correction combo box index is compared with LineVisible_Spec.On. "On"
                // sets the AutoCorrActive bit, and any other index clears it.
                if (Cbox_AutoCorr.SelectedIndex == (int)LineVisible_Spec.On)
                {
                    regsToWrite_deviceInfo.Switchable |= (UInt16)SwitchableBits.AutoCorrActive;
                }
                else
                {
                    // unchecked lets the complemented flag be narrowed to UInt16 without an
                    // overflow error. The result is a mask with every bit set except
                    // AutoCorrActive.
                    regsToWrite_deviceInfo.Switchable &= unchecked((UInt16)~SwitchableBits.AutoCorrActive);
                }
            }
            catch (System.Exception)
            {
                // On bad input polling resumes and nothing is written. Fields already assigned in
                // regsToWrite_deviceInfo keep their new values.
                MessageBox.Show("Проверьте значения!");
                ResumeGetDynamicValues();
                return;
            }

            // The comparison is done in seconds. Equal dates pass, and only a verification date
            // earlier than the manufacture date is refused.
            if (regsToWrite_deviceInfo.ManufDate > regsToWrite_deviceInfo.VerifDate)
            {
                MessageBox.Show("Дата поверки не должна быть ранее даты изготовления!");
                ResumeGetDynamicValues();
            }
            else
            {
                // Demo mode shows the success status without any device I/O.
                if (MainWindow.DemoMode == true)
                {
                    Label_ProgStatus.Content = "Настройки записаны успешно";
                    Label_ProgStatus.Style = (Style)FindResource("LabelStatus");

                    RemoveSelectionDeviceInfo();
                    ResumeGetDynamicValues();
                }
                else
                {
                    // Polling is stopped before the write thread starts, so the two threads do not
                    // run against the device at the same time.
                    Thread_GetDynamicValues.Abort();
                    Thread thread_writeDevInfo = new Thread(WriteDeviceInfo);
                    thread_writeDevInfo.Start();
                }
            }
        }

        /// <summary>
        /// Shared by both "today" buttons and told apart by Name. The date is written as dd.MM.yy
        /// and compared with the stored original text; a difference gives the changed style. If the
        /// text matches, the current style is left as it is.
        /// </summary>
        private void Btn_setDateNow_Click(object sender, RoutedEventArgs e)
        {
            if (((Button)sender).Name == "Btn_DT_ManufDate")
            {
                TBox_ManufTime.Text = DateTime.Now.ToString("dd.MM.yy");

                if (TBox_ManufTime.Text != TBox_ManufTime_orig)
                {
                    TBox_ManufTime.Style = (Style)FindResource("TextBox_ChangedSettings");
                }
            }
            else if (((Button)sender).Name == "Btn_DT_VerifDate")
            {
                TBox_VerifDate.Text = DateTime.Now.ToString("dd.MM.yy");

                if (TBox_VerifDate.Text != TBox_VerifDate_orig)
                {
                    TBox_VerifDate.Style = (Style)FindResource("TextBox_ChangedSettings");
                }
            }
        }

        /// <summary>
        /// The calibration date uses slashes (dd/MM/yy). TBox_CheckChanges is then called directly,
        /// with null event args, to update the changed-state styling.
        /// </summary>
        private void Btn_CalibDate_Click(object sender, RoutedEventArgs e)
        {
            TBox_CalibDate.Text = DateTime.Now.ToString("dd/MM/yy");
            TBox_CheckChanges(TBox_CalibDate, null);
        }

        /// <summary>
        /// Asks for confirmation, then reports the bool result of SaveFactorySettings in the status
        /// label with the matching style.
        /// </summary>
        private void Btn_SaveFactorySettings_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Сохранить текущие настройки прибора как заводские?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            bool saved = device.SaveFactorySettings();
            Label_ProgStatus.Content = saved ? "Заводские настройки сохранены" : "Не удалось сохранить заводские настройки";
            Label_ProgStatus.Style = (Style)FindResource(saved ? "LabelStatus" : "LabelError");
        }

        private void Btn_ResetToFactorySettings_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Восстановить заводские настройки прибора?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            // After a successful reset, polling stops and GetInfo re-reads everything from the
            // device. On failure only the status label changes and polling continues.
            if (device.ResetToFactorySettings())
            {
                Thread_GetDynamicValues.Abort();
                Thread thread_getInfo = new Thread(GetInfo);
                thread_getInfo.Start();
            }
            else
            {
                Label_ProgStatus.Content = "Не удалось восстановить заводские настройки";
                Label_ProgStatus.Style = (Style)FindResource("LabelError");
            }
        }

        /// <summary>
        /// Collapses the menu, stops polling and shows the blackout overlay. It then opens the
        /// calibration window modally at the cursor and starts a fresh polling thread once the
        /// window closes.
        /// </summary>
        private void Btn_Calibrate_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();
            Thread_GetDynamicValues.Abort();
            TextBlock_Reading.Text = "";
            Grid_BlackOut.Visibility = Visibility.Visible;
            Point ptLoc, ptScreen;

            var secondWindow = new WindowCalibration();
            ptLoc = Mouse.GetPosition(this);
            ptScreen = PointToScreen(ptLoc);
            secondWindow.Left = ptScreen.X;
            secondWindow.Top = ptScreen.Y;
            secondWindow.ShowDialog();

            Grid_BlackOut.Visibility = Visibility.Hidden;
            Thread_GetDynamicValues.Abort();
            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }

        /// <summary>
        /// Performs a blocking HTTP GET with no proxy and a 360000 ms (six minute) timeout. It
        /// returns the whole body as a string, or null when no response stream is available;
        /// exceptions from GetResponse reach the caller.
        /// </summary>
        public static string GetContent(string url)
        {
            WebRequest request = WebRequest.Create(url);
            request.Proxy = null;
            request.Method = "GET";
            request.Timeout = 360000;
            request.ContentType = "application/x-www-form-urlencoded";

            using (WebResponse response = request.GetResponse())
            {
                Stream stream = response.GetResponseStream();
                if (stream == null) return null;
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// Deletes newfile.bin and newfile.hex from the current working directory if they exist.
        /// </summary>
        private void Btn_DoNotTouch_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists("newfile.bin"))
            {
                File.Delete("newfile.bin");
            }

            if (File.Exists("newfile.hex"))
            {
                File.Delete("newfile.hex");
            }
        }

        /// <summary>
        /// Shows a field's grid at (row, column) and advances the cursor. The post-increment test
        /// moves to row 1 and four columns right after row 17. For example, row 16 becomes 17, but
        /// row 17 fails 17 &lt; 17, so row becomes 1 and column goes up by 4.
        /// </summary>
        private void SensorDataField_Show(SensorDataField field, ref int row, ref int column)
        {
            field.gridInstance.Visibility = Visibility.Visible;
            field.gridInstance.SetValue(Grid.RowProperty, row);
            field.gridInstance.SetValue(Grid.ColumnProperty, column);
            if (!(row++ < 17))
            {
                row = 1;
                column += 4;
            }
        }

        /// <summary>
        /// Each button is paired with its check box and the chart series at the LineVisible_Spec
        /// index. Any other sender name keeps the freshly created placeholders, so the toggle
        /// changes nothing on screen.
        /// </summary>
        private void Btn_LineVisibleToggle_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox_LineVisible = new CheckBox();
            LineSeries lineSeries = new LineSeries();

            switch (((Button)sender).Name)
            {
                case "Btn_LineVisibleToggle_1":
                    checkBox_LineVisible = ChBox_LineVisible_1;
                    lineSeries = (LineSeries)mc.Series[(int)LineVisible_Spec.Griduvaemoe];
                    break;
                case "Btn_LineVisibleToggle_2":
                    checkBox_LineVisible = ChBox_LineVisible_2;
                    lineSeries = (LineSeries)mc.Series[(int)LineVisible_Spec.RealData];
                    break;
                case "Btn_LineVisibleToggle_3":
                    checkBox_LineVisible = ChBox_LineVisible_3;
                    lineSeries = (LineSeries)mc.Series[(int)LineVisible_Spec.TargetValue];
                    break;
                case "Btn_LineVisibleToggle_4":
                    checkBox_LineVisible = ChBox_LineVisible_4;
                    lineSeries = (LineSeries)mc.Series[(int)LineVisible_Spec.Lim1OverFlag];
                    break;
                case "Btn_LineVisibleToggle_5":
                    checkBox_LineVisible = ChBox_LineVisible_5;
                    lineSeries = (LineSeries)mc.Series[(int)LineVisible_Spec.Lim2OverFlag];
                    break;
                case "Btn_LineVisibleToggle_6":
                    checkBox_LineVisible = ChBox_LineVisible_6;
                    lineSeries = (LineSeries)mc.Series[(int)LineVisible_Spec.ErrorFlag];
                    break;
            }

            // The check box state drives the series visibility. When visible, the check box
            // background takes the series stroke brush; when hidden, it is transparent.
            if (checkBox_LineVisible.IsChecked == true)
            {
                checkBox_LineVisible.IsChecked = false;
                lineSeries.Visibility = Visibility.Hidden;
                checkBox_LineVisible.Background = Brushes.Transparent;
            }
            else
            {
                checkBox_LineVisible.IsChecked = true;
                lineSeries.Visibility = Visibility.Visible;
                checkBox_LineVisible.Background = lineSeries.Stroke;
            }
        }

        /// <summary>
        /// Runs on a worker thread. It writes the general settings, then for sensors 1 to 6 in
        /// order: the registers, the correction table and the linear table. Each step runs only if
        /// every earlier one returned 0. UI updates go through Dispatcher.Invoke. The 18 successful
        /// steps add 5 each to the progress bar (90), and the final step sets it to 100.
        /// </summary>
        private void WriteAllSettings()
        {
            int prg = 5;
            int err;

            err = device.WriteDeviceSettings(CfgToWrite.General);
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись общих настроек: успешно\r"; ProgressBar_Connecting.Value += prg; });
                // The coefficient arrays are passed by ref, so the device write methods can
                // replace the arrays held in CfgToWrite.
                err = device.WriteSensorSettings(CfgToWrite.Sensor1.Registers, IXRIVIO_426.SensorNumber._1);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись настроек сенсора 1: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.Write_CorrCoef(IXRIVIO_426.SensorNumber._1, ref CfgToWrite.Sensor1.CoefTableCorr_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { ProgressBar_Connecting.Value += prg; });
                err = device.Write_LinCoef(IXRIVIO_426.SensorNumber._1, ref CfgToWrite.Sensor1.CoefTableLinear_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись таблиц коэффициентов сенсора 1: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.WriteSensorSettings(CfgToWrite.Sensor2.Registers, IXRIVIO_426.SensorNumber._2);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись настроек сенсора 2: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.Write_CorrCoef(IXRIVIO_426.SensorNumber._2, ref CfgToWrite.Sensor2.CoefTableCorr_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { ProgressBar_Connecting.Value += prg; });
                err = device.Write_LinCoef(IXRIVIO_426.SensorNumber._2, ref CfgToWrite.Sensor2.CoefTableLinear_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись таблиц коэффициентов сенсора 2: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.WriteSensorSettings(CfgToWrite.Sensor3.Registers, IXRIVIO_426.SensorNumber._3);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись настроек сенсора 3: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.Write_CorrCoef(IXRIVIO_426.SensorNumber._3, ref CfgToWrite.Sensor3.CoefTableCorr_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { ProgressBar_Connecting.Value += prg; });
                err = device.Write_LinCoef(IXRIVIO_426.SensorNumber._3, ref CfgToWrite.Sensor3.CoefTableLinear_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись таблиц коэффициентов сенсора 3: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.WriteSensorSettings(CfgToWrite.Sensor4.Registers, IXRIVIO_426.SensorNumber._4);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись настроек сенсора 4: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.Write_CorrCoef(IXRIVIO_426.SensorNumber._4, ref CfgToWrite.Sensor4.CoefTableCorr_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { ProgressBar_Connecting.Value += prg; });
                err = device.Write_LinCoef(IXRIVIO_426.SensorNumber._4, ref CfgToWrite.Sensor4.CoefTableLinear_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись таблиц коэффициентов сенсора 4: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.WriteSensorSettings(CfgToWrite.Sensor5.Registers, IXRIVIO_426.SensorNumber._5);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись настроек сенсора 5: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.Write_CorrCoef(IXRIVIO_426.SensorNumber._5, ref CfgToWrite.Sensor5.CoefTableCorr_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { ProgressBar_Connecting.Value += prg; });
                err = device.Write_LinCoef(IXRIVIO_426.SensorNumber._5, ref CfgToWrite.Sensor5.CoefTableLinear_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись таблиц коэффициентов сенсора 5: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.WriteSensorSettings(CfgToWrite.Sensor6.Registers, IXRIVIO_426.SensorNumber._6);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись настроек сенсора 6: успешно\r"; ProgressBar_Connecting.Value += prg; });
                err = device.Write_CorrCoef(IXRIVIO_426.SensorNumber._6, ref CfgToWrite.Sensor6.CoefTableCorr_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { ProgressBar_Connecting.Value += prg; });
                err = device.Write_LinCoef(IXRIVIO_426.SensorNumber._6, ref CfgToWrite.Sensor6.CoefTableLinear_arr);
            }
            if (err == 0)
            {
                this.Dispatcher.Invoke(() => { TextBlock_WriteAllDetails.Text += "Запись таблиц коэффициентов сенсора 6: успешно\r"; ProgressBar_Connecting.Value = 100; });
            }

            // Runs whatever the outcome: it shows success or failure from the last err, then
            // clears and hides the progress UI and the blackout overlay.
            this.Dispatcher.Invoke(() =>
            {
                if (err == 0) { MessageBox.Show("Настройки прибора записаны успешно", "", MessageBoxButton.OK, MessageBoxImage.Information); }
                else { MessageBox.Show("Ошибка записи настроек", "", MessageBoxButton.OK, MessageBoxImage.Error); }
                TextBlock_Reading.Text = "";
                ProgressBar_Connecting.Visibility = Visibility.Hidden;
                Grid_BlackOut.Visibility = Visibility.Hidden;
                TextBlock_WriteAllDetails.Text = "";
                TextBlock_WriteAllDetails.Visibility = Visibility.Collapsed;
            });

            // GetInfo re-reads the device even after a failed write. The UI state then reflects
            // what the device actually holds.
            Thread thread_getInfo = new Thread(GetInfo);
            thread_getInfo.Start();
        }

        /// <summary>
        /// Runs when a file is confirmed in the open dialog. It deserializes a ConfigFile from XML
        /// into CfgToWrite, then asks whether to write it.
        /// </summary>
        private void ODiag_FileOk(object sender, CancelEventArgs e)
        {
            MessageBoxResult result;
            string filename = (sender as OpenFileDialog).FileName;

            try
            {
                using (Stream fs = new FileStream(filename, FileMode.Open))
                {
                    XmlSerializer formatter = new XmlSerializer(typeof(ConfigFile));

                    // CfgToWrite is assigned only after Deserialize succeeds. A missing file,
                    // access error or bad XML shows the exception message and leaves the previous
                    // configuration in place.
                    CfgToWrite = (ConfigFile)formatter.Deserialize(fs);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            // Answering No keeps the loaded configuration in CfgToWrite without writing it.
            result = MessageBox.Show("Записать настройки?", "", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Same password gate as the device-info write. If the level is still _User after
                // the dialog, polling restarts and the loaded configuration is not written.
                if (accessLevel == IXRIVIO_426.AccessLevels._User)
                {
                    Thread_GetDynamicValues.Abort();

                    Password window = new Password();
                    Point ptLoc = Mouse.GetPosition(this);
                    Point ptScreen = PointToScreen(ptLoc);
                    window.Left = ptScreen.X;
                    window.Top = ptScreen.Y;
                    window.ShowDialog();

                    SetAccessLevel((IXRIVIO_426.AccessLevels)MainWindow.device.DynamicValues.AccessLevel);
                    if (accessLevel == IXRIVIO_426.AccessLevels._User)
                    {
                        Thread_GetDynamicValues = new Thread(GetDynamicValues);
                        Thread_GetDynamicValues.Start();
                        return;
                    }
                }

                // Resets and shows the progress UI on the UI thread before WriteAllSettings starts
                // adding to ProgressBar_Connecting.Value.
                ProgressBar_Connecting.Value = 0;
                ProgressBar_Connecting.Visibility = Visibility.Visible;
                TextBlock_Reading.Text = "Запись настроек ...";
                TextBlock_WriteAllDetails.Text = "";
                TextBlock_WriteAllDetails.Visibility = Visibility.Visible;
                Grid_BlackOut.Visibility = Visibility.Visible;
                Thread_GetDynamicValues.Abort();

                Thread thread_writeAll = new Thread(WriteAllSettings);
                thread_writeAll.Start();
            }
        }

        //Кнопка Открыть конфигурацию
        private void Btn_OpenConfig_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();
            // Config folder under the application base directory. Errors while creating it are
            // ignored; if the folder does not exist afterwards, the dialog opens in the base
            // directory.
            string FolderName = AppDomain.CurrentDomain.BaseDirectory + "\\" + MainWindow.folderNameConfig;
            string initialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try {
                if (!Directory.Exists(FolderName))
                     Directory.CreateDirectory(FolderName);
            } catch { }
            if (Directory.Exists(FolderName))
                initialDirectory += MainWindow.folderNameConfig; 

            OpenFileDialog oDiag = new OpenFileDialog()
            {
                InitialDirectory = initialDirectory,
                RestoreDirectory = false,
                Filter = "*.cfxml|*.cfxml"
            };
            // FileOk fires only when the user confirms a file, so cancelling the dialog does
            // nothing.
            oDiag.FileOk += new CancelEventHandler(ODiag_FileOk);
            oDiag.ShowDialog();
        }

        /// <summary>
        /// Collapses the menu to 52 px and gives each button a tooltip; ShowMenu clears those
        /// tooltips again. The mute tooltip follows the Mute bit of the device's Switchable
        /// register: when the bit is set, it offers to turn sound on.
        /// </summary>
        private void HideMenu()
        {
            ButtonsAreHidden = true;
            Btn_OpenConfig.ToolTip = "Открыть конфигурацию";
            Btn_SaveConfig.ToolTip = "Сохранить конфигурацию";
            Btn_Archive.ToolTip = "Архив";
            Btn_Calibrate.ToolTip = "Корректировка";
            Btn_Service.ToolTip = "Сервисный режим";
            Btn_Upgrade_SW.ToolTip = "Обновить ПО";
            Btn_Reset.ToolTip = "Перезагрузка";
            Btn_ChangePassword.ToolTip = "Сменить пароль";
            if ((device.DeviceInfo.Switchable & (UInt16)SwitchableBits.Mute) > 0)
                Btn_Mute.ToolTip = "Включить звук";
            else
                Btn_Mute.ToolTip = "Включить режим без звука";
            Btn_HideButtons.Content = FindResource("DoubleRight_img");
            Btn_HideButtons.ToolTip = "Показать меню";

            ChangeMenuWidth(52);
        }

        /// <summary>
        /// Expands the menu to 252 px and removes the button tooltips. The mute wording moves to
        /// Label_Mute, using the same Mute bit test as HideMenu.
        /// </summary>
        private void ShowMenu()
        {
            ButtonsAreHidden = false;
            Btn_OpenConfig.ToolTip = null;
            Btn_SaveConfig.ToolTip = null;
            Btn_Archive.ToolTip = null;
            Btn_Calibrate.ToolTip = null;
            Btn_Service.ToolTip = null;
            Btn_Upgrade_SW.ToolTip = null;
            Btn_Mute.ToolTip = null;
            Btn_Reset.ToolTip = null;
            Btn_ChangePassword.ToolTip = null;
            Btn_HideButtons.Content = FindResource("DoubleLeft_img");
            Btn_HideButtons.ToolTip = "Скрыть меню";
            if ((device.DeviceInfo.Switchable & (UInt16)SwitchableBits.Mute) > 0)
                Label_Mute.Text = "Включить звук";
            else
                Label_Mute.Text = "Включить режим без звука";

            ChangeMenuWidth(252);
        }

        /// <summary>
        /// Animates Grid_Menu's width from its current ActualWidth to the target over 0.15 s. It
        /// returns early when the width already matches. The finished animation holds the target
        /// width.
        /// </summary>
        private void ChangeMenuWidth(int width)
        {
            if (Grid_Menu.ActualWidth == width) return;
            
            DoubleAnimation sbAnimation = new System.Windows.Media.Animation.DoubleAnimation()
            {
                From = Grid_Menu.ActualWidth,
                To = width,
                Duration = TimeSpan.FromSeconds(.15)
            };
            Grid_Menu.BeginAnimation(WidthProperty, sbAnimation);
        }

        /// <summary>
        /// ButtonsAreHidden is kept by HideMenu and ShowMenu, so each click switches to the other
        /// state.
        /// </summary>
        private void Btn_HideButtons_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonsAreHidden)
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }
        /// <summary>
        /// Shared by six buttons: the Edit and Lim buttons for the same threshold map to the same
        /// register, text box and title. The register value from SelectedSensor is the reference
        /// for the changed-state styling.
        /// </summary>
        private void Btn_Alarm1_Edit_Click(object sender, RoutedEventArgs e)
        {
            AlarmSettings window = new AlarmSettings();
            TextBox tBoxAlarmInstance = new TextBox();
            ushort alarmReg = 0;
            string alarmWindowTitle = "Сигнализация на порог 1";

            switch (((Button)sender).Name)
            {
                case "Btn_Alarm_1_Edit":
                    alarmReg = SelectedSensor.Registers.Signaling_1;
                    tBoxAlarmInstance = TBox_Alarm_1;
                    alarmWindowTitle = "Сигнализация на порог 1";
                    break;
                case "Btn_Lim1_Sign":
                    alarmReg = SelectedSensor.Registers.Signaling_1;
                    tBoxAlarmInstance = TBox_Alarm_1;
                    alarmWindowTitle = "Сигнализация на порог 1";
                    break;
                case "Btn_Alarm_2_Edit":
                    alarmReg = SelectedSensor.Registers.Signaling_2;
                    tBoxAlarmInstance = TBox_Alarm_2;
                    alarmWindowTitle = "Сигнализация на порог 2";
                    break;
                case "Btn_Lim2_Sign":
                    alarmReg = SelectedSensor.Registers.Signaling_2;
                    tBoxAlarmInstance = TBox_Alarm_2;
                    alarmWindowTitle = "Сигнализация на порог 2";
                    break;
                case "Btn_Alarm_3_Edit":
                    alarmReg = SelectedSensor.Registers.Signaling_3;
                    tBoxAlarmInstance = TBox_Alarm_3;
                    alarmWindowTitle = "Сигнализация на порог 3";
                    break;
                case "Btn_Lim3_Sign":
                    alarmReg = SelectedSensor.Registers.Signaling_3;
                    tBoxAlarmInstance = TBox_Alarm_3;
                    alarmWindowTitle = "Сигнализация на порог 3";
                    break;
            }

            ushort alarmReg_tBox_value = 0;
            try
            {
                // Skips the first two characters (the "0x" prefix) and parses the rest as hex, so
                // "0x00A5" gives 165. Text shorter than two characters or invalid hex throws, is
                // caught, and leaves 0.
                alarmReg_tBox_value = UInt16.Parse(tBoxAlarmInstance.Text.Remove(0, 2), System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception) { }
            window.Signaling_Value = alarmReg_tBox_value;

            window.WindowTitle = alarmWindowTitle;

            TextBlock_Reading.Text = "";
            Grid_BlackOut.Visibility = Visibility.Visible;

            Point ptLoc = Mouse.GetPosition(this);
            Point ptScreen = PointToScreen(ptLoc);
            // Places the dialog so that its right edge is at the mouse cursor.
            window.Left = ptScreen.X - window.Width;
            window.Top = ptScreen.Y;
            window.ShowDialog();

            // When the dialog is applied, the value is written back as 0x plus four hex digits
            // (165 becomes "0x00A5"). The box is styled as changed only when the value differs
            // from the device register, and its tooltip is rebuilt by SetTooltipSig. The blackout
            // overlay is hidden either way.
            if (window.ApplyChanges == true)
            {
                tBoxAlarmInstance.Text = "0x" + String.Format("{0:X4}", window.Signaling_Value);
                if (window.Signaling_Value == alarmReg)
                {
                    tBoxAlarmInstance.Style = (Style)FindResource("TextBox_SensorData");
                }
                else
                {
                    tBoxAlarmInstance.Style = (Style)FindResource("TextBox_ChangedSettings");
                }

                SetTooltipSig(tBoxAlarmInstance, window.Signaling_Value);
            }

            Grid_BlackOut.Visibility = Visibility.Hidden;
        }

        async private void ReadCoefTableAndSaveSettingsAsync()
        {
        }
    }
}
