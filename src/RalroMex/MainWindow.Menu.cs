/*
 * Handles the main window's menu and toolbar commands for a device with six sensor channels. These
 * commands save the whole device or a single sensor to .cfxml XML files, load a sensor file back
 * into the editor, open modal tool windows, mute, reset, switch autocorrection and chart modes,
 * and start a software update. Most commands stop the background polling thread
 * Thread_GetDynamicValues before they talk to the device or open a modal window, then start a
 * fresh thread afterwards. Protected commands show a Password dialog while the level is _User,
 * then re-read the level from device.DynamicValues and give up if it is unchanged. Device saving
 * and the update flow share file_name, ResumeReadDynamicThread and downloadFromServer: a handler
 * fills them and starts ReadCoefTableAndSaveSettings on a worker thread. That worker reads every
 * coefficient table, writes the file, and then either restarts polling or opens UpdateSW on the UI
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading;
using static RalroMex.IXRIVIO_426;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IO;
using System.ComponentModel;
using RalroMex.classes;
using System.Xml;
using LiveCharts;
using LiveCharts.Wpf;
using HtmlAgilityPack;
using Microsoft.Win32;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Windows.Input;

namespace RalroMex
{
    /// <summary>
    /// Main window of PG ZENTARIA-426 configurator
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read coefficient tables from device and save settings to file
        /// </summary>
        public void ReadCoefTableAndSaveSettings()
        {
            //Show progress bar
            this.Dispatcher.Invoke(() =>
            {
                // The method runs on a worker thread, so every UI change goes through
                // Dispatcher.Invoke; this block resets the bar to 0 and shows it over the blackout
                // grid before the first read.
                TextBlock_Reading.Text = "Сохранение конфигурации ...";
                ProgressBar_Connecting.Value = 0;

                ProgressBar_Connecting.Visibility = Visibility.Visible;
                Grid_BlackOut.Visibility = Visibility.Visible;
            });

            // error becomes true on the first failing read. Because res then stays non-zero, every
            // later check also fails, so no further reads are attempted and control falls through
            // to the error message.
            bool error = false;
            // Twelve reads run in a fixed order: linearization tables for sensors 1 to 6, then
            // correction tables for sensors 1 to 6. A return value of 0 means success.
            int res = device.Read_LinCoef(SensorNumber._1);
            if(res == 0)
            {
                this.Dispatcher.Invoke(() => 
                {
                    // Each successful read adds 8 before the next one starts. After eleven such
                    // steps the bar stands at 88 just before the last correction read.
                    ProgressBar_Connecting.Value += 8;
                });
                res = device.Read_LinCoef(SensorNumber._2);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar_Connecting.Value += 8;
                });
                res = device.Read_LinCoef(SensorNumber._3);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar_Connecting.Value += 8;
                });
                res = device.Read_LinCoef(SensorNumber._4);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar_Connecting.Value += 8;
                });
                res = device.Read_LinCoef(SensorNumber._5);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar_Connecting.Value += 8;
                });
                res = device.Read_LinCoef(SensorNumber._6);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar_Connecting.Value += 8;
                });
                // Correction tables are read only after all six linearization reads succeeded.
                res = device.Read_CorrCoef(SensorNumber._1);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar_Connecting.Value += 8;
                });
                res = device.Read_CorrCoef(SensorNumber._2);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar_Connecting.Value += 8;
                });
                res = device.Read_CorrCoef(SensorNumber._3);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar_Connecting.Value += 8;
                });
                res = device.Read_CorrCoef(SensorNumber._4);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar_Connecting.Value += 8;
                });
                res = device.Read_CorrCoef(SensorNumber._5);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar_Connecting.Value += 8;
                });
                res = device.Read_CorrCoef(SensorNumber._6);
            }
            else error = true;

            if (res == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    // The bar is set to 100 rather than raised by another 8, because 11 × 8 leaves
                    // it at 88.
                    ProgressBar_Connecting.Value = 100;
                });
            }
            else error = true;

            // If any table read failed, the message is shown from this worker thread and no file
            // is written.
            if(error)
            {
                MessageBox.Show("Не удалось считать таблицы коэффициентов", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                try
                {
                    // Bundles the device info and the first six sensor objects into one
                    // serializable object. Sensors must hold at least six entries, or the indexer
                    // throws before the file is opened.
                    ConfigFile c = new ConfigFile
                    {
                        General = device.DeviceInfo,
                        Sensor1 = device.Sensors[0],
                        Sensor2 = device.Sensors[1],
                        Sensor3 = device.Sensors[2],
                        Sensor4 = device.Sensors[3],
                        Sensor5 = device.Sensors[4],
                        Sensor6 = device.Sensors[5]
                    };

                    // FileMode.Create truncates an existing file of that name. file_name was set
                    // by SaveConfig or Btn_Upgrade_SW_Click before this thread started.
                    using (Stream fs = new FileStream(file_name, FileMode.Create))
                    {
                        XmlSerializer xSer = new XmlSerializer(typeof(ConfigFile));
                        xSer.Serialize(fs, c);
                    }
                }
                catch (Exception x)
                {
                    // A serialization or I/O failure counts as an error, which below restarts
                    // polling instead of going on to the software update.
                    MessageBox.Show(x.Message);
                    error = true;
                }
            }

            //Hide progress bar
            this.Dispatcher.Invoke(() =>
            {
                // The overlay is hidden on every path, success or failure.
                TextBlock_Reading.Text = "";
                ProgressBar_Connecting.Value = 0;

                ProgressBar_Connecting.Visibility = Visibility.Hidden;
                Grid_BlackOut.Visibility = Visibility.Hidden;
            });
            // ResumeReadDynamicThread is true on the plain save path, so polling restarts there.
            // On the update path it is false, and only a fully successful save leads to UpdateSW;
            // an error on either path restarts polling.
            if (ResumeReadDynamicThread || error)
            {
                ResumeReadDynamicThread = false;
                // A new Thread object is needed because a Thread that has been started or aborted
                // cannot be started again.
                Thread_GetDynamicValues = new Thread(GetDynamicValues);
                Thread_GetDynamicValues.Start();
            }
            else
            {
                // UpdateSW opens a modal window, so it has to run on the UI thread.
                this.Dispatcher.Invoke(() => { UpdateSW(); });
                
            }            
        }

        /// <summary>
        /// Считывает таблицы коэффициентов и сохраняет все настройки в файл
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveConfig(object sender, CancelEventArgs e)
        {
            //Kill thread
            Thread_GetDynamicValues.Abort();

            // This runs as the dialog's FileOk handler, so the name is already confirmed. It is
            // stored in the shared file_name field that the worker reads.
            file_name = (sender as SaveFileDialog).FileName;
            // Tells the worker to restart polling when it finishes, since this is not the update
            // flow.
            ResumeReadDynamicThread = true;

            //Read correction coef for each sensor in device
            Thread thr = new Thread(ReadCoefTableAndSaveSettings);
            // The twelve coefficient reads are device I/O, so they run on their own thread while
            // this handler returns and the dialog closes.
            thr.Start();
        }

        //Кнопка сохранения конфигурации в файл
        /// <summary>
        /// Save device configuration to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_SaveConfig_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();

            // Saving needs more than user level. Polling is stopped, the Password dialog opens at
            // the cursor, and the level is read back from the device afterwards. If it is still
            // _User, polling restarts and the command ends.
            if (accessLevel == AccessLevels._User)
            {
                Thread_GetDynamicValues.Abort();
                Password p = new Password();

                Point mouse = Mouse.GetPosition(this);
                // Mouse.GetPosition gives window coordinates; PointToScreen converts them so the
                // dialog's top-left corner lands at the cursor.
                Point position = PointToScreen(mouse);
                p.Left = position.X;
                p.Top = position.Y;

                p.ShowDialog();

                // The new level comes from device.DynamicValues, not from a value returned by the
                // dialog.
                SetAccessLevel((AccessLevels)device.DynamicValues.AccessLevel);

                if (accessLevel == AccessLevels._User)
                {
                    Thread_GetDynamicValues = new Thread(GetDynamicValues);
                    Thread_GetDynamicValues.Start();
                    return;
                }
            }

            //Check for config folder
            string folder = AppDomain.CurrentDomain.BaseDirectory + "\\" + folderNameConfig;

            // dir2save starts as the base directory and gets the config folder name appended only
            // when that folder exists, so the dialog falls back to the base directory.
            string dir2save = AppDomain.CurrentDomain.BaseDirectory;

            //Check folder with configs
            try
            {
                // A missing access right is ignored silently and other failures are reported.
                // Either way, the existence check below decides the start directory.
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
            }
            catch (UnauthorizedAccessException x)
            {

            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }

            if (Directory.Exists(folder))
                dir2save += folderNameConfig;

            //На диск
            SaveFileDialog sDiag = new SaveFileDialog
            {
                InitialDirectory = dir2save,
                RestoreDirectory = false,
                Filter = "*.cfxml|*.cfxml"
            };
            // SaveConfig does the work inside FileOk and starts the worker, which restarts polling
            // itself.
            sDiag.FileOk += SaveConfig;
            // The default name is the serial number plus the current local time as
            // day-month-year_hour-minute, with the .cfxml extension.
            sDiag.FileName = device.DeviceInfo.SN.ToString() + "_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm") + ".cfxml";
            // Only a cancelled dialog restarts polling here; after a confirmed name the worker
            // thread takes over that job.
            if (sDiag.ShowDialog() != true) ResumeGetDynamicValues();
        }

        /// <summary>
        /// Open archive
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Archive_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();

            // Polling stays stopped while the modal Archive window is open, and a new thread is
            // created after it closes.
            Thread_GetDynamicValues.Abort();

            //Show blackout without the text, that is displayed only during reading device or saving settings
            TextBlock_Reading.Text = "";
            // The text is cleared first so only the dimming layer shows, not the saving caption.
            Grid_BlackOut.Visibility = Visibility.Visible;

            Archive a = new Archive();
            Point mouse = Mouse.GetPosition(this);
            Point position = PointToScreen(mouse);
            a.Left = position.X;
            a.Top = position.Y;

            // ShowDialog blocks this handler until the window closes.
            a.ShowDialog();

            Grid_BlackOut.Visibility = Visibility.Hidden;

            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }

        /// <summary>
        /// Save sensor configuration to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_SensorSaveConfig_Click(object sender, RoutedEventArgs e)
        {
            //Check for config folder
            string folder = AppDomain.CurrentDomain.BaseDirectory + "\\" + folderNameConfig;

            string dir2save = AppDomain.CurrentDomain.BaseDirectory;

            // Same access gate as the device save, but this handler does not call HideMenu.
            if (accessLevel == AccessLevels._User)
            {
                Thread_GetDynamicValues.Abort();
                Password p = new Password();

                Point mouse = Mouse.GetPosition(this);
                Point position = PointToScreen(mouse);
                p.Left = position.X;
                p.Top = position.Y;

                p.ShowDialog();

                SetAccessLevel((AccessLevels)device.DynamicValues.AccessLevel);

                if (accessLevel == AccessLevels._User)
                {
                    Thread_GetDynamicValues = new Thread(GetDynamicValues);
                    Thread_GetDynamicValues.Start();
                    return;
                }
            }

            try
            {
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
            }
            catch (UnauthorizedAccessException x)
            {
                
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }

            if (Directory.Exists(folder))
                dir2save += folderNameConfig;

            //Save
            SaveFileDialog sDiag = new SaveFileDialog
            {
                InitialDirectory = dir2save,
                RestoreDirectory = false,
                Filter = "*.cfxml|*.cfxml"
            };
            // SaveSensorConfig writes the file synchronously inside FileOk, so no worker thread is
            // involved.
            sDiag.FileOk += SaveSensorConfig;
            // The default name puts _Sensor_ and the selected sensor's GasFormula between the
            // serial number and the timestamp.
            sDiag.FileName = device.DeviceInfo.SN.ToString() + "_Sensor_" + SelectedSensor.GasFormula + "_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm") + ".cfxml";
            sDiag.ShowDialog();
            // Polling resumes whether the dialog was confirmed or cancelled.
            ResumeGetDynamicValues();
        }

        /// <summary>
        /// Save sensor configuration to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveSensorConfig(object sender, CancelEventArgs e)
        {
            // A local variable that shadows the file_name field, so the field used by the
            // device-config worker is left untouched.
            string file_name;

            //Save settings to file
            try
            {
                file_name = (sender as SaveFileDialog).FileName;
                using (Stream fs = new FileStream(file_name, FileMode.Create))
                {
                    // Only the selected sensor's Registers object is written, as a
                    // Registers_Sensor document.
                    XmlSerializer xSer = new XmlSerializer(typeof(Registers_Sensor));
                    xSer.Serialize(fs, SelectedSensor.Registers);
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
                // Returning here means the success message appears only after a write that
                // completed without an exception.
                return;
            }

            MessageBox.Show("Файл сохранён");
        }

        /// <summary>
        /// Open sensor configuration from file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenSensorConfig(object sender, CancelEventArgs e)
        {
            string file_name;

            //Read file
            file_name = (sender as OpenFileDialog).FileName;
            try
            {
                // DTD processing is prohibited and no XmlResolver is set, so a file containing a
                // DTD fails to load and external entities are not fetched.
                using (Stream fs = new FileStream(file_name, FileMode.Open))
                using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    XmlSerializer xSer = new XmlSerializer(typeof(Registers_Sensor));
                    // The result replaces the shared regsToWrite field only if deserialization
                    // completes.
                    regsToWrite = (Registers_Sensor)xSer.Deserialize(reader);
                }

                
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
                // On a read or parse error, regsToWrite keeps its previous value and the displayed
                // fields are not refreshed.
                return;
            }

            //display sensor data
            DisplaySensorData(ref regsToWrite);

            // After the load, each field whose text differs from its originalText gets the
            // TextBox_ChangedSettings style, and the rest return to TextBox_SensorData. Example: a
            // field shown as 20 that loads as 25 is highlighted; one that loads as 20 is not.
            for (int i = 0; i < SensorDataFields.Count; i++)
            {
                SensorDataField SDF = SensorDataFields[i];
                if (SensorDataFields[i].tBox.tBoxInstance.Text != SensorDataFields[i].tBox.originalText)
                    SDF.tBox.tBoxInstance.Style = (Style)this.FindResource("TextBox_ChangedSettings");
                else
                    SDF.tBox.tBoxInstance.Style = (Style)this.FindResource("TextBox_SensorData");

                SensorDataFields[i] = SDF;
            }               
        }

        /// <summary>
        /// Open sensor configuration from file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_SensorOpenConfig_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog sDiag = new OpenFileDialog
            {
                Filter = "*.cfxml|*.cfxml"
            };
            // Loading happens in OpenSensorConfig during FileOk; this command neither stops
            // polling nor checks the access level.
            sDiag.FileOk += OpenSensorConfig;
            sDiag.ShowDialog();
        }

        /// <summary>
        /// Edit linearization coeffients
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_SensorOpenCoefs_Click(object sender, RoutedEventArgs e)
        {
            Thread_GetDynamicValues.Abort();

            //Show blackout without the text, that is displayed only during reading device or saving settings
            TextBlock_Reading.Text = "";
            Grid_BlackOut.Visibility = Visibility.Visible;

            LinearCoef l = new LinearCoef();

            Point mouse = Mouse.GetPosition(this);
            Point position = PointToScreen(mouse);

            // The window's width is subtracted so its right edge, not its left, sits at the
            // cursor.
            l.Left = position.X - l.Width;
            l.Top = position.Y;

            l.ShowDialog();

            Grid_BlackOut.Visibility = Visibility.Hidden;

            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }

        /// <summary>
        /// Enable/disable sound
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Mute_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();

            // Unlike the other gated commands, polling is stopped before the access check, so
            // every path below, including the early return, has to start it again.
            Thread_GetDynamicValues.Abort();

            if (accessLevel == AccessLevels._User)
            {
                //Show block dialog
                Password p = new Password();

                Point mouse = Mouse.GetPosition(this);
                Point position = PointToScreen(mouse);
                p.Left = position.X;
                p.Top = position.Y;

                p.ShowDialog();

                SetAccessLevel((AccessLevels)device.DynamicValues.AccessLevel);

                if (accessLevel == AccessLevels._User)
                {
                    Thread_GetDynamicValues = new Thread(GetDynamicValues);
                    Thread_GetDynamicValues.Start();
                    return;
                }
            }

            // In demo mode no device is queried; only the local SoundIsOff flag, the tooltip and
            // the icon are toggled.
            if (DemoMode)
            {
                if(SoundIsOff)
                {
                    SoundIsOff = false;
                    Btn_Mute.ToolTip = "Включить режим без звука";
                    Img_Mute.Source = new BitmapImage(new Uri("icons/icons8-speaker-26.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    SoundIsOff = true;
                    Btn_Mute.ToolTip = "Включить звук";
                    Img_Mute.Source = new BitmapImage(new Uri("icons/icons8-mute-26.png", UriKind.RelativeOrAbsolute));
                }
            }
            else
            {
                bool isMuted;

                // The current state is read from the device and inverted. The tooltip and icon
                // change only when both the query and the Mute call return 0, so on failure the UI
                // keeps showing the old state.
                if (device.IsMuted(out isMuted) == 0)
                {
                    if (isMuted)
                    {
                        if (device.Mute(false) == 0)
                        {
                            Btn_Mute.ToolTip = "Включить режим без звука";
                            string s = ((System.Windows.Controls.Image)this.FindResource("Sound_img")).Source.ToString();
                            Img_Mute.Source = new BitmapImage(new Uri("icons/icons8-speaker-26.png", UriKind.RelativeOrAbsolute));
                        }
                    }
                    else
                    {
                        if (device.Mute(true) == 0)
                        {
                            Btn_Mute.ToolTip = "Включить звук";
                            Img_Mute.Source = new BitmapImage(new Uri("icons/icons8-mute-26.png", UriKind.RelativeOrAbsolute));
                        }
                    }
                }
            }

            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }

        /// <summary>
        /// Select sensor by pressing the corresponding button of device scheme
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Scheme_SensorTC1_Click(object sender, RoutedEventArgs e)
        {
            Button b;
            // One handler serves the six scheme buttons: each name maps in order to channel
            // buttons 1 to 6, and an unknown name returns without selecting anything.
            switch ((sender as Button).Name)
            {
                case "Btn_Scheme_SensorTC1":
                    b = Btn_Channel_1;
                    break;
                case "Btn_Scheme_SensorTC2":
                    b = Btn_Channel_2;
                    break;
                case "Btn_Scheme_SensorO2":
                    b = Btn_Channel_3;
                    break;
                case "Btn_Scheme_SensorEC1":
                    b = Btn_Channel_4;
                    break;
                case "Btn_Scheme_SensorEC2":
                    b = Btn_Channel_5;
                    break;
                case "Btn_Scheme_SensorEC3":
                    b = Btn_Channel_6;
                    break;
                default:
                    return;
            }
            // Selection goes through the matching channel button, passed by reference, and then
            // the selected sensor's data is refreshed.
            SelectSensor(ref b);
            UpdateSelectedSensorData();
        }

        /// <summary>
        /// Upgrade SW
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Upgrade_SW_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();

            // Same password gate as the device save.
            if (accessLevel == AccessLevels._User)
            {
                Thread_GetDynamicValues.Abort();
                Password p = new Password();

                Point mouse = Mouse.GetPosition(this);
                Point position = PointToScreen(mouse);
                p.Left = position.X;
                p.Top = position.Y;

                p.ShowDialog();

                SetAccessLevel((AccessLevels)device.DynamicValues.AccessLevel);

                if (accessLevel == AccessLevels._User)
                {
                    Thread_GetDynamicValues = new Thread(GetDynamicValues);
                    Thread_GetDynamicValues.Start();
                    return;
                }
            }

            // The update is refused below minCharge percent. Example: with minCharge 30, a battery
            // at 29 is refused and one at 30 goes ahead.
            if (device.DynamicValues.BAT_Percent < minCharge)
            {
                MessageBox.Show("Заряд аккумулятора должен быть не менее " + minCharge.ToString() + "% для обновления ПО.");
                ResumeGetDynamicValues();
            }
            else
            {
                bool configSaved = false;

                // Polling stays stopped from here until the worker finishes or the location dialog
                // is cancelled.
                Thread_GetDynamicValues.Abort();
                //Check for config folder
                string folder = AppDomain.CurrentDomain.BaseDirectory + folderNameConfig;

                //Check folder with configs
                try
                {
                    // Any failure to create the folder is ignored. The existence check below then
                    // chooses between saving automatically and asking the user for a location.
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                }
                catch (Exception x)
                {

                }

                //Save configuration in a readout folder
                if (Directory.Exists(folder))
                {
                    // When the folder exists, the configuration is saved there automatically
                    // before the update, named like the manual save.
                    file_name = folder + "\\" + device.DeviceInfo.SN.ToString() + "_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm") + ".cfxml";

                    // False makes the worker open UpdateSW after a successful save instead of
                    // restarting polling.
                    ResumeReadDynamicThread = false;
                    // downloadFromServer depends on which button triggered the command: only the
                    // one named Btn_Update_SW_Warning sets it, and UpdateSW passes it to the
                    // update window.
                    if ((sender as Button).Name == "Btn_Update_SW_Warning")
                    {
                        downloadFromServer = true;
                    }
                    else
                    {
                        downloadFromServer = false;
                    }

                    //Read correction coef for each sensor in device
                    Thread thr1 = new Thread(ReadCoefTableAndSaveSettings);
                    thr1.Start();
                }
                //Ask for location
                else
                {
                    SaveFileDialog sDiag = new SaveFileDialog
                    {
                        RestoreDirectory = false,
                        Filter = "*.cfxml|*.cfxml"
                    };
                    // The FileOk lambda only records the chosen path and sets configSaved. The
                    // save itself runs on the worker after ShowDialog returns.
                    sDiag.FileOk += (s, n) =>
                    {
                        file_name = sDiag.FileName;
                        configSaved = true;
                    };
                    sDiag.FileName = device.DeviceInfo.SN.ToString() + "_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm") + ".cfxml";
                    sDiag.ShowDialog();

                    //If success
                    if (configSaved)
                    {
                        ResumeReadDynamicThread = false;
                        if ((sender as Button).Name == "Btn_Update_SW_Warning")
                        {
                            downloadFromServer = true;
                        }
                        else
                        {
                            downloadFromServer = false;
                        }

                        //Read correction coef for each sensor in device
                        Thread thr1 = new Thread(ReadCoefTableAndSaveSettings);
                        thr1.Start();
                    }
                    //Its not worth the bother
                    else
                    {
                        // Cancelling the location dialog abandons the update and restarts polling.
                        Thread_GetDynamicValues = new Thread(GetDynamicValues);
                        Thread_GetDynamicValues.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after a successful save on the update path. A Result of -1 from
        /// the update window resumes polling. Any other result, while connected, closes the
        /// communication port and puts the window back into the disconnected state with zeroed
        /// counters and ComponentsEnabled(0).
        /// </summary>
        private void UpdateSW()
        {
            UpdateSW u = new UpdateSW(downloadFromServer);
            u.ShowDialog();
            if (u.Result == -1)
            {
                Thread_GetDynamicValues = new Thread(GetDynamicValues);
                Thread_GetDynamicValues.Start();
            }
            else
            {
                if (DeviceIsConnected)
                {
                    try
                    {
                        // Any exception from aborting is discarded so the disconnect steps below
                        // still run.
                        Thread_GetDynamicValues.Abort();
                    }
                    catch { }

                    Communication.ClosePort();
                    DeviceIsConnected = false;
                    DemoMode = false;
                    ER_counter = 0;
                    TX_counter = 0;
                    RX_counter = 0;
                    ComponentsEnabled(0);
                }
            }
        }
        
        /// <summary>
        /// Hide menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_Main_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideMenu();
        }

        /// <summary>
        /// Reset counters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_NullCounters_Click(object sender, RoutedEventArgs e)
        {
            ER_counter = 0;
            TX_counter = 0;
            RX_counter = 0;

            // The labels are refreshed here so they show the zeroed values at once.
            Label_TX.Content = string.Format("TX: {0}", TX_counter);
            Label_RX.Content = string.Format("RX: {0}", RX_counter);
            Label_ERR.Content = string.Format("ERR: {0}", ER_counter);
        }

        /// <summary>
        /// Open window with Exposition limits
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_LMP_Click(object sender, RoutedEventArgs e)
        {
            // Same modal pattern as the archive: stop polling, dim the window, show the dialog at
            // the cursor, then start a new polling thread.
            Thread_GetDynamicValues.Abort();

            //Show blackout without the text, that is displayed only during reading device or saving settings
            TextBlock_Reading.Text = "";
            Grid_BlackOut.Visibility = Visibility.Visible;

            LMP l = new LMP();
            Point mouse = Mouse.GetPosition(this);
            Point position = PointToScreen(mouse);
            l.Left = position.X;
            l.Top = position.Y;

            l.ShowDialog();

            Grid_BlackOut.Visibility = Visibility.Hidden;

            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
            
        }
        
        /// <summary>
        /// Open window with battery thresholds
        /// </summary>
        private void Btn_BatterySettings_Click(object sender, RoutedEventArgs e)
        {
            // Same modal pattern, used for the BatterySettings window.
            Thread_GetDynamicValues.Abort();
            TextBlock_Reading.Text = "";
            Grid_BlackOut.Visibility = Visibility.Visible;

            BatterySettings b = new BatterySettings();
            Point position = PointToScreen(Mouse.GetPosition(this));
            b.Left = position.X;
            b.Top = position.Y;
            b.ShowDialog();

            Grid_BlackOut.Visibility = Visibility.Hidden;
            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }

        /// <summary>
        /// Set the chart range in ADC mode
        /// </summary>
        private void Btn_SetChartRange_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both values are parsed with the current culture's number format. If the second
                // fails after the first succeeded, Chart_AxisY_MinValue is already changed but the
                // axis is left as it was.
                Chart_AxisY_MinValue = Convert.ToDouble(TBox_AxisY_MinValue.Text);
                Chart_AxisY_MaxValue = Convert.ToDouble(TBox_AxisY_MaxValue.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Проверьте значения!");
                return;
            }
            // The range is split into eight equal steps. Example: min 0 and max 4000 give a step
            // of 500.
            Chart_Step = (Chart_AxisY_MaxValue - Chart_AxisY_MinValue) / 8;
            Chart_AxisY.MinValue = Chart_AxisY_MinValue;
            Chart_AxisY.MaxValue = Chart_AxisY_MaxValue;
            Y_Sep.Step = Chart_Step;
        }

        /// <summary>
        /// Display values in ADC or in percentage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_ShowADC_Click(object sender, RoutedEventArgs e)
        {
            // Percent mode uses a fixed 0–100 axis with steps of 10 and hides the range editor.
            // ADC mode restores the stored range and step and shows the editor filled with those
            // numbers.
            if (ShowADC)
            {
                ShowADC = false;
                (sender as Button).Content = "Показать АЦП";
                Chart_AxisY.Title = "Концентрация, % диапазона измерения";
                Chart_AxisY.MinValue = 0;
                Chart_AxisY.MaxValue = 100;
                Y_Sep.Step = 10;
                SP_ChartRange.Visibility = Visibility.Collapsed;
            }
            else
            {
                ShowADC = true;
                (sender as Button).Content = "Показать концентрацию";
                Chart_AxisY.Title = "АЦП";
                Chart_AxisY.MinValue = Chart_AxisY_MinValue;
                Chart_AxisY.MaxValue = Chart_AxisY_MaxValue;
                Y_Sep.Step = Chart_Step;
                TBox_AxisY_MinValue.Text = Chart_AxisY_MinValue.ToString();
                TBox_AxisY_MaxValue.Text = Chart_AxisY_MaxValue.ToString();
                SP_ChartRange.Visibility = Visibility.Visible;
            }
            // This runs after either branch, so it happens on every switch of mode.
            mc.NullifyAllValues();
        }

        /// <summary>
        /// Change password of the current access level
        /// </summary>
        private void Btn_ChangePassword_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();
            // Users cannot change a password; the command returns without touching polling.
            if (accessLevel == AccessLevels._User) return;

            Thread_GetDynamicValues.Abort();
            // The true argument differs from the access dialogs elsewhere in this file, which use
            // the parameterless constructor.
            Password p = new Password(true);
            Point position = PointToScreen(Mouse.GetPosition(this));
            p.Left = position.X;
            p.Top = position.Y;
            p.ShowDialog();

            Thread_GetDynamicValues = new Thread(GetDynamicValues);
            Thread_GetDynamicValues.Start();
        }

        /// <summary>
        /// Enable/disable zero autocorrection
        /// </summary>
        private void Btn_Autocorrection_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();
            // on is the requested new state: true when the AutoCorrActive bit is currently clear.
            // Example: with that bit clear, on is true, autocorrection is switched on and the
            // combo box moves to index 1.
            bool on = (device.DeviceInfo.Switchable & (UInt16)SwitchableBits.AutoCorrActive) == 0;
            int err = 0;
            // Demo mode flips the bit locally with XOR. For a real device, the command is sent
            // with polling paused, and err keeps its result.
            if (DemoMode)
                device.DeviceInfo.Switchable ^= (UInt16)SwitchableBits.AutoCorrActive;
            else
            {
                Thread_GetDynamicValues.Abort();
                err = device.Autocorrection(on);
                Thread_GetDynamicValues = new Thread(GetDynamicValues);
                Thread_GetDynamicValues.Start();
            }
            // err stays 0 in demo mode, so that path always reports success.
            Label_ProgStatus.Content = err != 0 ? "Не удалось изменить автокорректировку" : on ? "Автокорректировка включена" : "Автокорректировка выключена";
            Label_ProgStatus.Style = (Style)FindResource(err != 0 ? "LabelError" : "LabelStatus");
            // The combo box changes only when the command succeeded.
            if (err == 0) Cbox_AutoCorr.SelectedIndex = on ? 1 : 0;
        }

        /// <summary>
        /// Factory mode: all fields of the sensor and the factory settings (from the service level)
        /// </summary>
        private void Btn_FactoryMode_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();
            // The check depends on the enum order: _Service and any level declared after it pass.
            if (accessLevel < AccessLevels._Service) return;
            FactoryModeOn = !FactoryModeOn;
            // The device's current level is applied again after the toggle, so the new
            // FactoryModeOn value is already set when SetAccessLevel runs.
            SetAccessLevel((AccessLevels)device.DynamicValues.AccessLevel);
        }

        /// <summary>
        /// Upgrade SW from the title bar
        /// </summary>
        private void Btn_UpdateSW_Click(object sender, RoutedEventArgs e)
        {
            // This button is passed on as sender because the upgrade handler sets
            // downloadFromServer from the sender's Name.
            Btn_Upgrade_SW_Click(sender, e);
        }

        private void Btn_switchTheme_Click(object sender, RoutedEventArgs e)
        {
            // Only the main border's background switches between black and white.
            dark = !dark;
            Border_MainWindow.Background = dark ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.White;
        }

        private void Btn_help_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(program.Title, "О программе", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Reset device to default
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            HideMenu();

            if (accessLevel == AccessLevels._User)
            {
                Thread_GetDynamicValues.Abort();
                Password p = new Password();

                Point mouse = Mouse.GetPosition(this);
                Point position = PointToScreen(mouse);
                p.Left = position.X;
                p.Top = position.Y;

                p.ShowDialog();

                SetAccessLevel((AccessLevels)device.DynamicValues.AccessLevel);

                if (accessLevel == AccessLevels._User)
                {
                    Thread_GetDynamicValues = new Thread(GetDynamicValues);
                    Thread_GetDynamicValues.Start();
                    return;
                }
            }

            // The confirmation comes after the access gate; answering No skips both branches
            // below.
            MessageBoxResult dialogResult = MessageBox.Show("После перезагрузки прибора связь будет прервана. Продолжить?", "Перезагрузка прибора", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (dialogResult == MessageBoxResult.Yes)
            {
                // Demo mode only simulates the disconnect: polling is aborted, counters are zeroed
                // and components are disabled, with no device call.
                if (DemoMode)
                {
                    try
                    {
                        Thread_GetDynamicValues.Abort();
                    }
                    catch { }
                    DeviceIsConnected = false;
                    ER_counter = 0;
                    TX_counter = 0;
                    RX_counter = 0;
                    ComponentsEnabled(0);
                }
                else if (DeviceIsConnected)
                {
                    // A real device is sent the reset command, but DeviceIsConnected stays true
                    // here, so polling resumes below.
                    device.ResetDevice();
                }
            }
            // Polling resumes whenever the device is still marked connected, including after No.
            // In demo mode DeviceIsConnected was cleared, so nothing restarts.
            if (DeviceIsConnected) ResumeGetDynamicValues();
        }
    }
}
