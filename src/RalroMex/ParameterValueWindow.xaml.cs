using RalroMex.classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Threading;

namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для ParameterValueWindow.xaml
    /// </summary>
    public partial class ParameterValue : Window
    {
        /// <summary>
        /// These are static so that Change can hand the old value to the new window and read the
        /// outcome back after ShowDialog returns. Only one dialog at a time can use them.
        /// </summary>
        private static string OldValue = "";
        private static bool ParamChanged = false;

        /// <summary>
        /// Returns true only if the adapter name was actually written to the device during this
        /// dialog. Cancelling, closing, or a failed write all return false.
        /// </summary>
        public static bool Change(string oldVal, string title)
        {
            ParameterValue form = new ParameterValue();
            form.Title = title;

            OldValue = oldVal;
            ParamChanged = false;
            form.ShowDialog();

            return ParamChanged;
        }

        private int Result = 0;
        string fileName = "";
        Thread Thread_UpdateFW;
        public ParameterValue()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TBox_OldValue.Text = OldValue;
            TBox_NewValue.Text = "";
            TBox_NewValue.Focus();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Rejects any typed text that contains a character other than a digit, a Latin letter, an
        /// underscore or a hyphen.
        /// </summary>
        private void TBox_Value_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9A-Za-z_-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// A space is blocked here, on key down, as well as in the text input filter.
        /// </summary>
        private void TBox_Value_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            SetNewName();
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TBox_NewValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SetNewName();
            }
        }

        /// <summary>
        /// An empty box does nothing and shows no message. A name must be at least 4 characters
        /// long and start with a letter before the device is contacted.
        /// </summary>
        private void SetNewName()
        {
            if (string.IsNullOrEmpty(TBox_NewValue.Text)) return;
            if (TBox_NewValue.Text.Length < 4)
            {
                MessageBox.Show("Длина имени должна быть не менее 4 символов");
            }
            else if (!char.IsLetter(TBox_NewValue.Text[0]))
            {
                MessageBox.Show("Имя должно начинаться с буквы");
            }
            else
            {
                // The port is opened with the main window's settings only when it is closed.
                // SetAdapterName needs an open port.
                if (!Communication.Port.IsOpen)
                {
                    Communication.OpenPort(MainWindow.portName, MainWindow.baudRate, MainWindow.parity, MainWindow.dataBits, MainWindow.stopBits);
                }
                if (MainWindow.device.SetAdapterName(TBox_NewValue.Text))
                {
                    ParamChanged = true;
                    MessageBox.Show("Имя адаптера изменено на \"" + TBox_NewValue.Text + "\"");
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Не удалось изменить имя адаптера", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void Btn_Copy_Click(object sender, RoutedEventArgs e)
        {
            TBox_NewValue.Text = TBox_OldValue.Text;
        }

        private void Btn_UpdateSW_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "BIN files(*.bin*)|*.bin|All files(*.*)|*.*"
            };

            if (true == dialog.ShowDialog())
            {
                fileName = dialog.FileName;
                Btn_Copy.IsEnabled = false;
                Btn_UpdateSW.IsEnabled = false;
                Btn_Ok.Visibility = Visibility.Hidden;
                Btn_Cancel.Visibility = Visibility.Hidden;
                Label_Status.Visibility = Visibility.Visible;
                ProgBar_Process.Value = 0;
                ProgBar_Process.Visibility = Visibility.Visible;
                // Flashing runs on a worker thread. The buttons stay disabled or hidden until
                // ProgChipComplete restores them on the UI thread.
                Thread_UpdateFW = new Thread(ProgChip);
                Thread_UpdateFW.Start();
            }
        }

        /// <summary>
        /// Runs on the UI thread through the Dispatcher. It maps Result to a message: 0 is success,
        /// 1 is no file, 2 is too large, 3 is OTA start, 4 is packet, and 5 is the final image
        /// step.
        /// </summary>
        private void ProgChipComplete()
        {
            string message = "";
            MessageBoxImage ico = MessageBoxImage.Error;
            switch (Result)
            {
                case 0: message = "Выполнено успешно"; ico = MessageBoxImage.Information; break;
                case 1: message = "Файл не выбран"; break;
                case 2: message = "Размер прошивки больше размера памяти чипа"; break;
                case 3: message = "Ошибка инициализации OTA"; break;
                case 4: message = "Ошибка записи пакета"; break;
                case 5: message = "Ошибка записи образа прошивки"; break;
            }
            MessageBox.Show(message, "", MessageBoxButton.OK, ico);
            Btn_Cancel.Visibility = Visibility.Visible;
            Btn_Ok.Visibility = Visibility.Visible;
            Label_Status.Visibility = Visibility.Collapsed;
            Btn_Copy.IsEnabled = true;
            Btn_UpdateSW.IsEnabled = true;
            ProgBar_Process.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Protocol: send AT+OTA, stream packets, each checked by the device, then send END. Any
        /// reply containing ERROR, or any exception, ends the run with the matching Result code,
        /// and the port is closed.
        /// </summary>
        private void ProgChip()
        {
            if (fileName != null && fileName.Length > 0)
            {
                // Result is a field kept between runs, so it is reset to the success code first.
                Result = 0;
                int maxSize = 512;
                System.IO.FileStream file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                long size = file.Length;
                // Files of 3000000 bytes or more are refused with code 2 before the port is
                // touched.
                if (size < 3000000)
                {
                    string receiveString;
                    try
                    {
                        if (!Communication.Port.IsOpen) Communication.Port.Open();
                        Communication.Port.Write("AT+OTA\r\n");
                        // Waits one second for the device to answer before reading the line.
                        Thread.Sleep(1000);
                        receiveString = Communication.Port.ReadLine();
                    }
                    catch (Exception)
                    {
                        // No reply, or a failed write, counts the same as an ERROR reply.
                        receiveString = "ERROR"; // нет ответа на AT+OTA - как ответ ERROR
                    }
                    if (receiveString.IndexOf("ERROR") >= 0)
                    {
                        Result = 3;
                        file.Close();
                        Communication.Port.Close();
                        this.Dispatcher.Invoke(new Action(() => { ProgChipComplete(); }));
                    }
                    else
                    {
                        while (true)
                        {
                            try
                            {
                                byte[] buffer = new byte[maxSize];
                                // Reads at most maxSize - 1 bytes so the last slot is left for the
                                // CRC byte. For a 1200-byte file the packets carry 511, 511 and
                                // 178 data bytes, each sent with one CRC byte added.
                                int count = file.Read(buffer, 0, buffer.Length - 1);
                                if (count == 0)
                                {
                                    break;
                                }
                                else
                                {
                                    if (!Communication.Port.IsOpen) Communication.Port.Open();
                                    buffer[count] = CalcCRC8(buffer, count);
                                    Communication.Port.Write(buffer, 0, count + 1);
                                    // size counts the bytes not yet sent. It drives the progress
                                    // bar.
                                    size -= count;
                                    receiveString = Communication.Port.ReadLine();

                                    // A reply containing CRC means the device asks for the same
                                    // packet again. It is resent for as long as such replies come
                                    // back.
                                    while (receiveString.IndexOf("CRC") >= 0)
                                    {
                                        Communication.Port.Write(buffer, 0, count + 1);
                                        receiveString = Communication.Port.ReadLine();
                                    }
                                    if (receiveString.IndexOf("ERROR") >= 0)
                                    {
                                        Result = 4;
                                        file.Close();
                                        Communication.Port.Close();
                                        this.Dispatcher.Invoke(new Action(() => { ProgChipComplete(); }));
                                        return;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                Result = 4;
                                file.Close();
                                Communication.Port.Close();
                                this.Dispatcher.Invoke(new Action(() => { ProgChipComplete(); }));
                                return;
                            }
                            // Percent of the file sent. After the first 511 bytes of a 1200-byte
                            // file: 511 / 1200 * 100 ≈ 42.6. An empty file leaves the loop before
                            // this line, so there is no division by zero.
                            this.Dispatcher.Invoke(new Action(() => { ProgBar_Process.Value = (float)(file.Length - size) / file.Length * 100; }));

                        }
                        file.Close();
                        Communication.Port.Write("END\r\n");
                        // Gives the device 200 ms to check the image before the reply is read.
                        Thread.Sleep(200);
                        try
                        {
                            string receiveString2 = Communication.Port.ReadLine();
                            if (receiveString2.IndexOf("ERROR") >= 0)
                            {
                                Result = 5;
                                Communication.Port.Close();
                                this.Dispatcher.Invoke(new Action(() => { ProgChipComplete(); }));
                            }
                            else
                            {
                                Communication.Port.Close();
                                this.Dispatcher.Invoke(new Action(() => { ProgChipComplete(); }));
                            }
                        }
                        catch (Exception)
                        {
                            Result = 5;
                            Communication.Port.Close();
                            this.Dispatcher.Invoke(new Action(() => { ProgChipComplete(); }));
                        }
                    }
                }
                else
                {
                    Result = 2;
                    file.Close();
                    this.Dispatcher.Invoke(new Action(() => { ProgChipComplete(); }));
                }
            }
            else
            {
                Result = 1;
                this.Dispatcher.Invoke(new Action(() => { ProgChipComplete(); }));
            }
        }

        /// <summary>
        /// CRC-8 with polynomial 0x07, start value 0, MSB first and no final XOR, over the first
        /// len bytes only. Example: the single byte 0x01 gives 0x07.
        /// </summary>
        private byte CalcCRC8(byte[] data, int len)
        {
            byte crc = 0;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) > 0)
                    {
                        crc = (byte)((crc << 1) ^ 0x07);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return crc;
        }
    }
}
