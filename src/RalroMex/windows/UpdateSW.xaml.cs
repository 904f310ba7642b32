/*
 * Programs a device's firmware over a shared serial port in two ways. ProgChip streams a binary
 * image in blocks, each ending in a CRC-8 byte. ProgSens streams an Intel HEX image, flattened by
 * HEXFile, in chunks of up to 256 bytes. Btn_Start_Click starts one of these for a user-chosen
 * file, or CheckUpdates downloads a version list and both images and runs ProgSens followed by
 * ProgChip. The worker thread records an outcome code in Result and calls ProgChipComplete on the
 * UI thread through Dispatcher.Invoke, which resets the buttons and shows the status text for that
 * code.
 */
using Microsoft.Win32;
using RalroMex.classes;
using RalroMex.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для UpdateSW.xaml
    /// </summary>
    public partial class UpdateSW : Window
    {
        /// <summary>
        /// Btn_Start_Click writes the textbox path into this dialog's FileName, so a path restored
        /// from settings works without the dialog ever being shown.
        /// </summary>
        OpenFileDialog oDiag = new OpenFileDialog();

        /// <summary>
        /// CheckUpdates requires this marker (trailing space included) in the version text and
        /// reads the six characters at the offset equal to its length as the version field.
        /// </summary>
        public const string IXRIVIO_426_Main = "IXRIVIO_426_Main ";
        public const string IXRIVIO_426_Sens = "IXRIVIO_426_Sens ";

        /// <summary>
        /// Outcome codes are -1 (not run), 0 (success), 1 (no file), 2 (image too large or
        /// unreadable), 3 (start handshake failed), 4 (block write failed) and 5 (final END
        /// failed). The worker thread writes this value and ProgChipComplete reads it on the UI
        /// thread.
        /// </summary>
        public int Result = -1;

        private string TBox_FilePath_DefaultValue = "Выберите файл";
        IXRIVIO_426 pg = MainWindow.device;
        /// <summary>
        /// Shared port object: the programming methods open it on demand and close it only after a
        /// successful run.
        /// </summary>
        private SerialPort port = Communication.Port;

        private Thread Thread_Programming;
        /// <summary>
        /// Set by the constructor; when true, Window_Loaded starts CheckUpdates as soon as the
        /// window loads.
        /// </summary>
        private bool DownloadSWFromServer = false;
        /// <summary>
        /// When true, a successful ProgSens run starts ProgChip instead of finishing. The manual
        /// .hex path clears this flag so only the sensor image is written.
        /// </summary>
        private bool StartMainUpdate = false;
        /// <summary>
        /// HEX path consumed by ProgSens; an empty string makes ProgSens skip programming entirely.
        /// </summary>
        private string FileNameSensSW = "";

        public UpdateSW(bool downloadSWFromServer)
        {
            DownloadSWFromServer = downloadSWFromServer;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Falls back to the placeholder text, which Btn_Start_Click treats as "no file
            // selected".
            if (Settings.Default.SW_Path != "" && Settings.Default.SW_Path != null) TBox_FilePath.Text = Settings.Default.SW_Path;
            else TBox_FilePath.Text = TBox_FilePath_DefaultValue;
            if (DownloadSWFromServer) CheckUpdates();
        }

        private void Btn_Choose_Click(object sender, RoutedEventArgs e)
        {
            oDiag = new Microsoft.Win32.OpenFileDialog();
            oDiag.Filter = "HEX files(*.hex*), BIN files(*.bin*)|*.hex;*.bin|All files(*.*)|*.*";

            if (oDiag.ShowDialog() == true)
            {
                TBox_FilePath.Text = oDiag.FileName;
            }
        }

        FileStream file;
        private void Btn_Start_Click(object sender, RoutedEventArgs e)
        {
            // The placeholder is detected by exact text match, so it can never be mistaken for a
            // real path.
            if (TBox_FilePath.Text == TBox_FilePath_DefaultValue)
            {
                MessageBox.Show("Файл не выбран");
                return;
            }
            else
            {
                oDiag.FileName = TBox_FilePath.Text;
                // The extension comparison below is case-sensitive, so ".HEX" or ".BIN" falls into
                // the unsupported-format branch.
                string extention = System.IO.Path.GetExtension(oDiag.FileName);
                if (string.IsNullOrEmpty(extention))
                {
                    MessageBox.Show("Неподдерживаемый формат файла", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    // A .hex file is taken to be the sensor-module image. After confirmation,
                    // ProgSens runs alone with the chain to ProgChip disabled.
                    if (extention == ".hex")
                    {
                        MessageBoxResult Result = MessageBox.Show("Данный файл содержит ПО для модуля сенсоров. Обновить ПО модуля сенсоров?", "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (Result != MessageBoxResult.Yes) return;
                        FileNameSensSW = oDiag.FileName;
                        StartMainUpdate = false;
                        Thread_Programming = new System.Threading.Thread(ProgSens);
                        Thread_Programming.Start();
                    }
                    else if (extention == ".bin")
                    {
                        try
                        {
                            // The stream is opened on the UI thread so open errors are reported
                            // before any thread starts. ProgChip reads from this shared field and
                            // closes it.
                            file = new FileStream(oDiag.FileName, FileMode.Open, FileAccess.Read);
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        Thread_Programming = new System.Threading.Thread(ProgChip);
                        Thread_Programming.Start();
                    }
                    else
                    {
                        MessageBox.Show("Неподдерживаемый формат файла", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    // Reached only after a thread was started. The buttons stay disabled until
                    // ProgChipComplete re-enables them.
                    ProgBar_Process.Value = 0;
                    Btn_Choose.IsEnabled = false;
                    Btn_Start.IsEnabled = false;
                    Label_Status.Content = "Выполняется загрузка ПО ... Дождитесь окончания процесса загрузки!";
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread for 200 ms and returns 0; it contains no await, so it
        /// completes synchronously.
        /// </summary>
        public async Task<int> ProgChip_async()
        {
            Thread.Sleep(200);
            return 0;
        }

        /// <summary>
        /// Worker-thread body for the binary image. It sends a start frame and checks the reply,
        /// then streams the file in blocks that each carry a trailing CRC-8 byte. Each reply is
        /// checked, and a reply containing CRC makes it resend the same block. It finishes by
        /// sending END and checking the final reply. For example, a 1300-byte file goes out as
        /// blocks of 511, 511 and 278 data bytes, each plus one CRC byte.
        /// </summary>
        public void ProgChip()
        {
            if (file != null)
            {
                int blocksSize = 512;
                Int64 size = file.Length;
                // Images of 3,000,000 bytes or more are refused with code 2 without touching the
                // port.
                if (size < 3000000)
                {
                    Result = 0;
                    // Fixed eight-byte start frame; the reply line decides whether streaming
                    // begins.
                    byte[] data = { 0x01, 0x06, 0x00, 0x09, 0x07, 0xAE, 0xDA, 0x44 };
                    string ans;
                    try
                    {
                        if (!port.IsOpen) port.Open();
                        port.Write(data, 0, data.Length);
                            Thread.Sleep(200);

                        // Any exception from open, write or this ReadLine (including a read
                        // timeout) is treated as a failed start and yields code 3.
                        ans = port.ReadLine();
                    }
                    catch (Exception)
                    {
                        Result = 3;
                        file.Close();
                        this.Dispatcher.Invoke(() =>
                        {
                            ProgChipComplete();
                        });
                        return;
                    }
                    if (ans.IndexOf("ERROR") >= 0)
                    {
                        Result = 3;
                        file.Close();
                        port.Write("END\r\n");
                        this.Dispatcher.Invoke(() =>
                        {
                            ProgChipComplete();
                        });
                        return;
                    }

                    while (true)
                    {
                        byte[] blocks = new byte[blocksSize];
                        // One byte less than the buffer is requested so the slot at index readSize
                        // is always free for the CRC.
                        int readSize = file.Read(blocks, 0, blocks.Length - 1);
                        if (readSize == 0)
                        {
                            break;
                        }

                        try
                        {
                            if (!port.IsOpen) port.Open();
                            blocks[readSize] = CalcCRC8(blocks, readSize);
                            port.Write(blocks, 0, readSize + 1);
                            // size counts bytes still unsent and drives the progress bar below.
                            size -= readSize;

                            ans = port.ReadLine();
                            // The block is resent, unchanged, as long as each reply contains CRC.
                            while (ans.IndexOf("CRC") >= 0)
                            {
                                port.Write(blocks, 0, readSize + 1);
                                ans = port.ReadLine();
                            }
                            if (ans.IndexOf("ERROR") >= 0)
                            {
                                Result = 4;
                                port.Write("END\r\n");
                                file.Close();
                                this.Dispatcher.Invoke(() =>
                                {
                                    ProgChipComplete();
                                });
                                return;
                            }
                        }
                        catch (Exception)
                        {
                            Result = 4;
                            file.Close();
                            this.Dispatcher.Invoke(() =>
                            {
                                ProgChipComplete();
                            });
                            return;
                        }
                        // Progress example: for a 1300-byte file after the first 511-byte block,
                        // size is 789, giving (1300-789)/1300*100 ≈ 39.3.
                        this.Dispatcher.Invoke(() => { ProgBar_Process.Value = (((float)file.Length - (float)size) / (float)file.Length) * 100; });
                    }
                    // The image stream is closed before END is sent, whatever the final reply is.
                    file.Close();
                    port.Write("END\r\n");
                    Thread.Sleep(200);
                    try
                    {
                        ans = port.ReadLine();
                        if (ans.IndexOf("ERROR") >= 0)
                        {
                            Result = 5;
                            this.Dispatcher.Invoke(() =>
                            {
                                ProgChipComplete();
                            });
                            return;
                        }
                        // The port is closed only when the final reply has no ERROR.
                        port.Close();
                    }
                    catch (Exception) { Result = 5; }
                }
                else
                {
                    Result = 2;
                }

            }
            else
            {
                Result = 1;
            }

            this.Dispatcher.Invoke(() =>
            {
                ProgChipComplete();
            });

            return;
        }

        /// <summary>
        /// Runs on the UI thread after every programming run. It deletes the downloaded newfile.hex
        /// and newfile.bin from the working directory and swallows any exception, so the buttons
        /// are re-enabled and the status is set even if deletion fails. Codes outside 0–5 leave the
        /// status text unchanged.
        /// </summary>
        private void ProgChipComplete()
        {
            try
            {
                if (File.Exists("newfile.hex"))
                {
                    File.Delete("newfile.hex");
                }
                if (File.Exists("newfile.bin"))
                {
                    // CheckUpdates opens newfile.bin into the file field, and ProgSens can fail
                    // before ProgChip closes it. Closing the stream first releases the handle so
                    // the delete can succeed.
                    file.Close();
                    File.Delete("newfile.bin");
                }
            }
            catch (Exception ex)
            {
                string e = ex.Message;
            }

            Btn_Choose.IsEnabled = true;
            Btn_Start.IsEnabled = true;

            switch (Result)
            {
                case 0:
                    Label_Status.Content = "Выполнено успешно";
                    break;
                case 1:
                    Label_Status.Content = "Файл не выбран";
                    break;
                case 2:
                    Label_Status.Content = "Размер прошивки больше размера памяти чипа";
                    break;
                case 3:
                    Label_Status.Content = "Ошибка инициализации OTA";
                    break;
                case 4:
                    Label_Status.Content = "Ошибка записи пакета";
                    break;
                case 5:
                    Label_Status.Content = "Ошибка записи образа прошивки";
                    break;
            }
        }

        /// <summary>
        /// MSB-first CRC-8 with polynomial 0x07, start value 0 and no final XOR, over the first len
        /// bytes. Example: the single byte 0x01 shifts left seven times to 0x80, and the eighth
        /// shift gives (0x100 ^ 0x07) truncated to 0x07.
        /// </summary>
        private byte CalcCRC8(byte[] data, int len)
        {
            byte crc = 0;
            for (int i = 0; i < len; i++)
            {
                crc = (byte)(crc ^ data[i]);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) > 0)
                    {
                        crc = (byte)((crc << 1) ^ 0x07);
                    }
                    else
                    {
                        crc = (byte)(crc << 1);
                    }
                }
            }

            return crc;
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closing is ignored while a programming thread is alive.
            if (Thread_Programming != null && Thread_Programming.IsAlive == true) return;
            Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Begin dragging the window
                DragMove();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Any exception from aborting the thread is ignored so that closing and saving
                // still proceed.
                if (Thread_Programming != null && Thread_Programming.IsAlive == true) Thread_Programming.Abort();
            }
            catch { }

            // The path is saved even when it is the placeholder; on the next load it is still
            // recognised as "no file".
            Settings.Default.SW_Path = TBox_FilePath.Text;
            Settings.Default.Save();
        }

        /// <summary>
        /// Runs on the UI thread, so the downloads block the window. It reads the version list and
        /// compares it with the device's FW_vers, then asks the user whether to continue. If so, it
        /// downloads both images into the working directory, opens the binary into the file field
        /// and starts ProgSens with StartMainUpdate set, so ProgChip runs after a successful sensor
        /// update.
        /// </summary>
        public void CheckUpdates()
        {
            System.Net.WebClient Client = new System.Net.WebClient();
            string docText = "";
            try
            {
                docText = Client.DownloadString("http://firmware-server.example:8112/Config.txt");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            if (docText.Contains(IXRIVIO_426_Main))
            {
                try
                {
                    // The first two characters of the version field are dropped and the remaining
                    // four are parsed as hex. For example, "0102" gives 0x0102, which is displayed
                    // as "v.01.02".
                    string version = docText.Substring(IXRIVIO_426_Main.Length, 6);
                    UInt16 new_vers = UInt16.Parse(version.Remove(0, 2), System.Globalization.NumberStyles.HexNumber);
                    // BitConverter.GetBytes is little-endian here, so index 1 is the major (high)
                    // byte and index 0 the minor. {0:00} prints each byte in decimal padded to two
                    // digits, so 0x0A shows as "10".
                    string current_vers = "v." + String.Format("{0:00}", BitConverter.GetBytes(MainWindow.device.DeviceInfo.FW_vers)[1]) + "." + String.Format("{0:00}", BitConverter.GetBytes(MainWindow.device.DeviceInfo.FW_vers)[0]);
                    string new_vers_str = "v." + String.Format("{0:00}", BitConverter.GetBytes(new_vers)[1]) + "." + String.Format("{0:00}", BitConverter.GetBytes(new_vers)[0]);
                    // An equal or older server version still lets the user force the download
                    // after a second prompt.
                    if (new_vers > MainWindow.device.DeviceInfo.FW_vers)
                    {
                        MessageBoxResult Result = MessageBox.Show("Доступна новая версия ПО " + new_vers_str + ". Текущая версия " + current_vers + ".\r\nОбновить?", "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (Result != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                    else
                    {
                        MessageBoxResult Result = MessageBox.Show("Текущая версия ПО газоанализатора актуальна. Все равно загрузить?", "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (Result != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
            }
            else
            {
                // Text without the marker is rejected and nothing is downloaded.
                MessageBox.Show("Неверный формат файла версий");
                return;
            }

            try
            {
                Client.DownloadFile("http://firmware-server.example:8112/main.bin", "newfile.bin");
                Client.DownloadFile("http://firmware-server.example:8112/sens.hex", "newfile.hex");

                // Opening the binary here hands it to ProgChip through the shared file field, just
                // as Btn_Start_Click does for a .bin file.
                file = new FileStream("newfile.bin", FileMode.Open);
                FileNameSensSW = "newfile.hex";
            }
            catch (System.Exception ex1)
            {
                MessageBox.Show(ex1.Message, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            ProgBar_Process.Value = 0;
            Btn_Choose.IsEnabled = false;
            Btn_Start.IsEnabled = false;
            Label_Status.Content = "Выполняется загрузка ПО ... Дождитесь окончания процесса загрузки!";

            bool download_sens = true;
            if (download_sens)
            {
                // Makes ProgSens start ProgChip after a successful sensor update.
                StartMainUpdate = true;
                Thread_Programming = new System.Threading.Thread(ProgSens);
                Thread_Programming.Start();
            }
            else
            {
                Thread_Programming = new System.Threading.Thread(ProgChip);
                Thread_Programming.Start();
            }
        }

        private void Btn_download_Click(object sender, RoutedEventArgs e)
        {
            CheckUpdates();
        }

        /// <summary>
        /// Worker-thread body for the HEX image. It parses the file with a 0x8000 address limit,
        /// sends a start frame and waits 2 s for a reply beginning with OK. It then sends
        /// data_bytes in chunks of up to 256 bytes, advancing index when a reply contains OK and
        /// aborting with code 4 when a reply starts with ERROR. It ends by sending END.
        /// </summary>
        private void ProgSens()
        {
            // This timeout is set on the shared port and stays in effect for a ProgChip run
            // chained afterwards.
            port.ReadTimeout = 750;
            string ans = "";
            if (FileNameSensSW.Length > 0)
            {
                int blocksSize = 0x100;
                List<byte> hex_list = new List<byte>();
                HEXFile file_ = new HEXFile(FileNameSensSW);
                // A parse failure or address-limit violation yields code 2, which is shown as the
                // image-size message.
                if (file_.GetHexFromFile(hex_list, 0x8000))
                {
                    // Fixed eight-byte start frame, distinct from the one ProgChip sends.
                    byte[] data = { 0x01, 0x06, 0x00, 0x09, 0x57, 0xAF, 0x27, 0x84 };
                    try
                    {
                        if (!port.IsOpen) port.Open();
                        port.Write(data, 0, data.Length);
                        Thread.Sleep(2000);
                        ans = port.ReadLine();
                    } catch { }

                    // A swallowed exception above leaves ans empty, so any failure of the start
                    // exchange ends up as code 3.
                    if (ans.StartsWith("OK"))
                    {
                        // The byte count is padded to even with 0xFF; for example, 513 bytes
                        // become 514.
                        if(hex_list.Count % 2 == 1) hex_list.Add(0xFF);
                        int index = 0;
                        byte[] data_bytes = hex_list.ToArray();

                        // hex_list serves only as a countdown of remaining bytes; the bytes
                        // actually sent come from the data_bytes snapshot at index. For example,
                        // 514 bytes go out as 256, 256 and 2.
                        while (hex_list.Count > 0)
                        {
                            int dataSize;
                            if (hex_list.Count > blocksSize)
                            {
                                dataSize = blocksSize;
                                hex_list.RemoveRange(0, blocksSize);
                            }
                            else
                            {
                                dataSize = hex_list.Count;
                                hex_list.RemoveRange(0, hex_list.Count);
                            }


                            try
                            {
                                port.Write(data_bytes, index, dataSize);
                                ans = port.ReadLine();
                            }
                            catch
                            {
                                Result = 4;
                                this.Dispatcher.Invoke(() =>
                                {
                                    ProgChipComplete();
                                });
                                return;
                            }

                            if (ans.Contains("OK")) index += dataSize;
                            else if (ans.StartsWith("ERROR"))
                            {
                                Result = 4;
                                port.Write("END\r\n");
                                this.Dispatcher.Invoke(() =>
                                {
                                    ProgChipComplete();
                                });
                                return;
                            }

                            // Progress is index over the padded length, so it counts only
                            // acknowledged chunks.
                            this.Dispatcher.Invoke(() => { ProgBar_Process.Value = ((float)index / (float)data_bytes.Length) * 100; });
                        }

                        try
                        {
                            port.Write("END\r\n");
                            Thread.Sleep(200);
                            ans = port.ReadLine();
                        }
                        catch { ans = "ERROR"; }
                        if (ans.StartsWith("ERROR"))
                        {
                            Result = 5;
                            this.Dispatcher.Invoke(() =>
                            {
                                ProgChipComplete();
                                });
                            return;
                        }
                            Result = 0;
                        port.Close();
                    }
                    else
                    {
                        Result = 3;
                    }
                }
                else
                {
                    Result = 2;
                }
            }

            // When chaining, completion is left to ProgChip, which eventually calls
            // ProgChipComplete itself.
            if (Result == 0 && StartMainUpdate)
            {
                Thread_Programming = new System.Threading.Thread(ProgChip);
                Thread_Programming.Start();
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgChipComplete();
                });
            }
        }

    }

    /// <summary>
    /// Reads and writes Intel HEX text. GetHexFromFile appends the bytes of data records to a list
    /// in file order, and SaveFileHex writes a list out as 16-byte data records followed by an end
    /// record. The crc field is a running byte sum that ConvertByteToStringHex feeds as it formats
    /// each byte.
    /// </summary>
    class HEXFile
    {
        private string fileName;

        public HEXFile(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// Running sum of the bytes in the record being written; it is reset after each record.
        /// </summary>
        private byte crc = 0;
        /// <summary>
        /// Set to one past the in-record offset of the last byte that is not 0xFF; the upper
        /// (segment) address is not included.
        /// </summary>
        public UInt16 max_addr = 0;

        /// <summary>
        /// Each record is ':' followed by the length, a 16-bit offset, type 00, the data and a
        /// checksum. For example, 20 bytes give records at offsets 0x0000 (16 bytes) and 0x0010 (4
        /// bytes), then the end record. Offsets come from j truncated to 16 bits.
        /// </summary>
        public bool SaveFileHex(List<byte> data)
        {
            StreamWriter writeSW = new StreamWriter(fileName, false);
            byte dataLen = 0x10;
            byte dataAddrH = 0x00;
            string end = ":00000001FF";
            crc = 0;
            byte tempLen;

            for (int j = 0; j < data.Count; j += dataLen)
            {
                string temp = ":";
                if ((data.Count - j) >= dataLen)
                    tempLen = dataLen;
                else
                    tempLen = (byte)(data.Count - j);
                temp += ConvertByteToStringHex(tempLen);
                temp += ConvertByteToStringHex((byte)(j >> 8));
                temp += ConvertByteToStringHex((byte)j);
                temp += ConvertByteToStringHex(dataAddrH);

                for (int i = 0; i < tempLen; i++)
                {
                    temp += ConvertByteToStringHex(data[j + i]);
                }

                // Checksum is the two's complement of the byte sum of length, address, type and
                // data; a sum of 0 gives 0x100, which truncates to 00.
                crc = (byte)(0x100 - crc);
                temp += ConvertByteToStringHex(crc);
                writeSW.WriteLine(temp);
                crc = 0;
            }
            writeSW.WriteLine(end);
            writeSW.Close();
            return true;
        }

        /// <summary>
        /// Fields are read at fixed positions: length at 1–2, offset at 3–6, type at 7–8 and data
        /// from 9. Data bytes are appended in file order; record addresses are used only for the
        /// limit check and for max_addr. It returns false on a short line, an address at or above
        /// maxlen, an unknown record type or any parse exception.
        /// </summary>
        public bool GetHexFromFile(List<byte> data, UInt16 maxlen)
        {
            StreamReader readSW = null;
            try
            {
                readSW = new StreamReader(fileName);
                int upper_address = 0;

                while (!readSW.EndOfStream)
                {
                    string temp = readSW.ReadLine();

                    // 11 characters is the length of an empty record such as ":00000001FF".
                    if (temp.Length < 11) { readSW.Close(); return false; }

                    int dataLen = Convert.ToInt16(temp.Substring(1, 2), 16);
                    int offset_address = Convert.ToUInt16(temp.Substring(3, 4), 16);

                    // Only a record's start address is checked; with maxlen 0x8000, a record
                    // starting at 0x7FF0 passes.
                    if ((offset_address + upper_address) >= maxlen) { readSW.Close(); return false; }

                    int mode = Convert.ToInt16(temp.Substring(7, 2), 16);
                    switch (mode)
                    {
                        case 0:
                            for (int i = 0; i < dataLen; i++)
                            {
                                byte temp_data = (byte)Convert.ToInt16(temp.Substring(9 + (i * 2), 2), 16);
                                if(temp_data != 0xFF) max_addr = (UInt16)(offset_address + i + 1);
                                data.Add(temp_data);
                            }
                            break;
                        case 0x01:
                            readSW.Close();
                            return true;
                        case 0x02:
                            // Type 02 value times 16; for example, "1000" gives 0x10000, which
                            // makes any later record exceed a 0x8000 limit.
                            upper_address = ((Convert.ToInt16(temp.Substring(9, 2), 16) << 8) + Convert.ToInt16(temp.Substring(11, 2), 16)) << 4;
                            break;
                        // Types 03, 04 and 05 are accepted without effect, so type 04 does not
                        // change upper_address.
                        case 0x03:
                            break;
                        case 0x04:
                            break;
                        case 0x05:
                            break;
                        default:
                            readSW.Close();
                            return false;
                    }
                }
                readSW.Close();
                return true;
            }
            catch (Exception)
            {
                // файла нет или строка не в формате HEX
                readSW?.Close();
                return false;
            }
        }

        /// <summary>
        /// As well as returning two uppercase hex digits, it adds the value into crc, which
        /// SaveFileHex relies on for each record's checksum.
        /// </summary>
        private string ConvertByteToStringHex(byte value)
        {
            crc += value;
            string temp = Convert.ToString(value, 16).ToUpper();
            if (temp.Length == 1)
                temp = "0" + temp;
            return temp;
        }
    }

}
