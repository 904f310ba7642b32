/*
 * Describes one multi-sensor gas detector: register and command constants, an archive record type,
 * CSV export and import of archive records, and a demo mode. The constructor sets default state
 * and builds the Demo_* register sets. Demo_Initvalues copies those sets into DeviceInfo, Sensors
 * and DynamicValues, and Demo_InitArchiveRecords fills recordsList with synthetic rows. SaveCSV
 * writes a header from DeviceInfo and the six Sensors slots, then one row per entry of
 * recordsList. ReadCSV parses a file in that same layout back into recordsList, so the two methods
 * must keep the same column order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Data;
using System.IO;
using System.Windows;
using System.IO.Ports;
using System.Runtime.Remoting.Messaging;
using HtmlAgilityPack;
using LiveCharts;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace RalroMex
{
    /// <summary>
    /// Class describes device PG ZENTARIA 426
    /// </summary>
    public partial class IXRIVIO_426
    {
        // Static part: values of registers address
        private static readonly UInt16 RegAddr_DeviceInfo = 0; //Start address of registers with information about device
        private static readonly UInt16 RegAddr_DynRegs = 100;  //Start address of registers with dynamic values
        private static readonly UInt16 RegAddr_Sensor_1 = 200; //Start address of sensors config registers
        
        public static readonly UInt16 RegAddr_Delta = 250; // delta pressure
        public static readonly UInt16 RegAddr_DeltaPeriod = 252; // period of measurement del. pressure
        
        /// <summary>
        /// The linearization table starts 40 registers before the correction table (2040 - 2000 =
        /// 40), which matches the 40-element CoefTableLinear_arr each sensor gets in the
        /// constructor.
        /// </summary>
        private static readonly UInt16 RegAddr_Linear_1 = 2000; //Start address of table of sensor coefs for linearization 
        private static readonly UInt16 RegAddr_Corr_1 = 2040;   //Start address of table of sensor coefs for correction
        
        //static values device info static registers 
        public static readonly UInt16 RegAddr_SN = 1;
        public static readonly UInt16 RegAddr_MbAddr = 7;
        public static readonly UInt16 RegAddr_Cmd = 9;
        public static readonly UInt16 RegAddr_DateMake = 12;
        public static readonly UInt16 RegAddr_PswrdAdmin = 14;
        public static readonly UInt16 RegAddr_PswrdService = 15;
        public static readonly UInt16 RegAddr_Switchable = 18;
        public static readonly UInt16 RegAddr_Time = 19;
        public static readonly UInt16 RegAddr_VerifDate = 21;
        public static readonly UInt16 RegAddr_LastRec = 23;
        public static readonly UInt16 RegAddr_StartRec = 25;
        public static readonly UInt16 RegAddr_CountRec = 26;
        public static readonly UInt16 RegAddr_Period = 27;
        public static readonly UInt16 RegAddr_NewRec = 28;
        public static readonly UInt16 RegAddr_AccessLevelPassword = 29;
        public static readonly UInt16 RegAddr_BatLevels = 30;
        public static readonly UInt16 RegAddr_VerifPeriod = 31;
        
						
	public static readonly UInt16 RegAddr_BitState = 122;

  	#region Commands definitions
        
        //Only write on address RegAddr_UnlockWriting
        private static readonly UInt16 CMD_AllowWriting = 0x50FA;
        
        //Only write on address RegAddr_Cmd
        private static readonly UInt16 CMD_Reset = 0x1234;
        private static readonly UInt16 CMD_BuzzOff = 0xB0FF;
        private static readonly UInt16 CMD_BuzzOn = 0xB5E7;
        private static readonly UInt16 CMD_SetPassword = 0x5E7A;
        private static readonly UInt16 CMD_CALIBRATE_ZERO = 0xC000;
        private static readonly UInt16 CMD_CALIBRATE_RANGE = 0xC500;
        private static readonly UInt16 CMD_UNCONTROL_CALIB = 0xCA1B;

        private static readonly UInt16 CND_UPDI_ENABLE = 0x57AF;   // Разрешаем UPDI Интерфейс 
        private static readonly UInt16 CND_OTA_ENABLE = 0x07AE;   //  Включение режима ОТА (OverTheAir)       
                                                                                                                                // Разрешение работы с Ble и WiFi

        private static readonly UInt16 CMD_RESET_TO_SYSTEM = 0xA11E;    // перезагрузка в OTA - bootloader 
        private static readonly UInt16 CMD_SET_TIME = 0x5E77;
        private static readonly UInt16 CMD_DISPLAY_REFRESH = 0x7F75;
        private static readonly UInt16 CMD_STOP_WARM = 0x57A7;
        private static readonly UInt16 CMD_CLEAR_OPEN_CASE_FLAG = 0xC1EA;

        private static readonly UInt16 CMD_SAVE_FACTORY = 0xFAC5;
        private static readonly UInt16 CMD_RESET_TO_FACTORY = 0xFAC0;


        private static readonly UInt16 CalibZeroInProcess = 0xC0FF;  //Status bit1 in process calibration zero
        private static readonly UInt16 CalibRangeInProcess = 0xC5FF; //Status bit2 in process calibration range

        // Relative registers of Sensors

        private static readonly UInt16 RegAddrRelative_LMP1 = 244;  //Lamp type
        private static readonly UInt16 RegAddrRelative_LMP2 = 245;  //Lamp lifetime
        private static readonly UInt16 RegAddrRelative_CalibConc = 214;

        #endregion

        /// <summary>
        /// Class for decoding of archive events
        /// </summary>
        [Serializable]
        public class ArchiveRecord
        {
            /// <summary>
            /// Every column is a string, so records can be written to and read from CSV without any
            /// numeric parsing. DisplayName supplies the header text for consumers that read
            /// DisplayNameAttribute, such as data-bound grids. RecSize is not part of the CSV
            /// layout.
            /// </summary>
            [DisplayName("№ п/п")]
            public string ID { get; set; }
            [DisplayName("Размер")]
            public string RecSize { get; set; }
            [DisplayName("Событие")]
            public string Event { get; set; }
            [DisplayName("Дата и время")]
            public string DateTime { get; set; }
            [DisplayName("Статус")]
            public string Status { get; set; }
            [DisplayName("1")]
            public string Ch_1_Concentration { get; set; }
            [DisplayName("2")]
            public string Ch_2_Concentration { get; set; }
            [DisplayName("3")]
            public string Ch_3_Concentration { get; set; }
            [DisplayName("4")]
            public string Ch_4_Concentration { get; set; }
            [DisplayName("5")]
            public string Ch_5_Concentration { get; set; }
            [DisplayName("6")]
            public string Ch_6_Concentration { get; set; }
            [DisplayName("Заряд, %")]
            public string Charge { get; set; }
            [DisplayName("Температура, °C")]
            public string Temperature { get; set; }
            [DisplayName("Атм. давление, кПа")]
            public string Pressure { get; set; }
        }
        /// <summary>
        /// Legend of event codes as one string, with each entry ended by a bare carriage return.
        /// </summary>
        public readonly static string eventsDescription = "Расшифровка кодов событий:\r" +
            "    A1 - Порог 1\r" +
            "    A2 - Порог 2\r" +
            "    A3 - Порог 3\r" +
            "    OV - Превышение\r" +
            "    ON - Включение устройства\r" +
            "    OF - Выключение устройства\r" +
            "    CL - Корректировка\r" +
            "    PD - Периодическая запись\r" +
            "    DT - Изменение значения концентрации\r" +
            "    CG - Была изменена конфигурация\r" +
            "    CN - Подключено зарядное устройство\r" +
            "    CF - Отключено зарядное устройство\r" +
            "    CC - Зарядка завершена\r" +
            "    25 - заряд батареи 25 %\t\r" +
            "    ST - установлены Дата и Время\r" +
            "    PN - включен побудитель расхода\r" +
            "    PF - выключен побудитель расхода\r" +
            "    P1 - Ошибка побудителя расхода: попадание воды\r" +
            "    P2 - Ошибка побудителя расхода\r" +
            "    P3 - Ошибка: нет связи с побудетелем расхода\r" +
            "    P4 - Ошибка побудителя расхода: линия заблокирована\r" +
            "    P5 - Ошибка: побудитель расхода снят\r" +
            "    P6 - Расход нормальный\r";
        /// <summary>
        /// Legend of status letters in the same carriage-return-separated form as the event legend.
        /// </summary>
        public readonly static string statusDescription = "Расшифровка кодов статуса:\r" +
            "    - - Работает в штатном режиме\r" +
            "    П - Побудитель расхода включен\r" +
            "    К - Требуется корректировка\r" +
            "    В - Дата и время не установлены\r" +
            "    Б - Bluetooth включен\r" +
            "    А - Авария\r" +
            "    Ф - Фонарь\r" +
            "    Т - Режим без звука\r" +
            "    О - Ошибка\r" +
            "    Н - Насадка подключена\r" +
            "    С - Сервисный режим\r" +
            "    Д - Режим администрирования\r" +
            "    W - WiFi включен\r" +
            "    I - IRDA включен\r" +
            "    З - внеш.пит.\r";
    
        /// <summary>
        /// Запись событий в файл CSV
        /// </summary>
        /// <param name="fileName">имя файла</param>
        /// <param name="resultMessage">Сообщение о результате сохранения</param>
        public bool SaveCSV(String fileName, out string resultMessage)
        {
          // Placeholder for a disabled sensor slot: seven "--" cells, the same count an enabled
          // slot writes (formula, units, range, three limits, calibration date). The "--" in the
          // second cell is what ReadCSV checks to leave the channel out.
          string ConcWasNotMeasured = "--;--;--;--;--;--;--;\r";
            // The header is joined with bare "\r" separators and becomes part of the first element
            // passed to File.WriteAllLines. On reading, File.ReadAllLines treats a lone "\r" as a
            // line break, so each header part comes back as its own line.
            string Header =
                $"Архив сформирован {DateTime.Now} конфигуратором версии {Program.Version}\r" +
                $"ПГ ЭРИС 414-1 Серийный номер: {DeviceInfo.SN}\r" +
                $"Дата производства: {CastingHelper.FromUnixTimeSeconds(DeviceInfo.ManufDate):dd/MM/yyyy} Дата поверки: {CastingHelper.FromUnixTimeSeconds(DeviceInfo.VerifDate):dd/MM/yyyy}\r" +
                $";газ;ед.изм.;диапазон;порог 1;порог 2;порог 3;дата корректировки\r";
 
            // Writes a "Сенсор N:" line for every slot, enabled or not. ReadCSV rebuilds the
            // channel list from these lines, in slot order.
            for (int i = 0; i < Sensors.Length; i++)
            {
                if (Sensors[i].IsEnabled)
                    Header += $"Сенсор {i + 1}:;{Sensors[i].GasFormula};{Sensors[i].UnitsView};" +
                              $"{Uint32ToFloat(Sensors[i].Registers.Range):0}" + ";" +
                              $"{Uint32ToFloat(Sensors[i].Registers.Limit_1):0}" + ";" +
                              $"{Uint32ToFloat(Sensors[i].Registers.Limit_2):0}" + ";" +
                              $"{Uint32ToFloat(Sensors[i].Registers.Limit_3):0}" + ";" +
                              $"{CastingHelper.FromUnixTimeSeconds(Sensors[i].Registers.CalibDate).ToString("dd/MM/yyyy")};\r";
                else
                    Header += $"Сенсор {i + 1}:;" + ConcWasNotMeasured;
            }
            Header += "\r";
 
            // The two-column legend comes before the table. None of its lines begins with "Сенсор
            // ", so ReadCSV passes over it without adding channels.
            Header += eventsAndStatusDescriptionCSV;
 
            // ReadCSV looks for this exact "Номер;Событие;" prefix to find where the data table
            // starts.
            String str = Header +
                         "\rНомер;Событие;Дата и время;Статус;";
            // Adds one concentration column title per enabled sensor, in slot order, which is the
            // order the data rows below use.
            for (int i = 0; i < Sensors.Length; i++)
            {
                if (Sensors[i].IsEnabled)
                {
                    str += Sensors[i].GasFormula + ", " + Sensors[i].UnitsView + ";";
                }
            }
            // This title row ends with a trailing ';', but data rows do not. ReadCSV never parses
            // the title row, so the difference has no effect.
            str += "Заряд аккумулятора;Температура;Давление;";
 
            List<string> TableRows = new List<string> { str };
            // Each row is ID;Event;DateTime;Status, then concentrations for enabled slots only,
            // then charge, temperature and pressure. Sensors[0] through Sensors[5] are indexed
            // directly, so the array needs at least six elements; the constructor creates exactly
            // six.
            for (int i = 0; i < recordsList.Count; i++)
            {
                str = $"{recordsList[i].ID};{recordsList[i].Event};{recordsList[i].DateTime};{recordsList[i].Status}";
                // The skip pattern must match the header loop above. If a column is written for a
                // disabled slot, every later cell in the row shifts and ReadCSV reads the wrong
                // values.
                if (Sensors[0].IsEnabled) str += $";{recordsList[i].Ch_1_Concentration}";
                if (Sensors[1].IsEnabled) str += $";{recordsList[i].Ch_2_Concentration}";
                if (Sensors[2].IsEnabled) str += $";{recordsList[i].Ch_3_Concentration}";
                if (Sensors[3].IsEnabled) str += $";{recordsList[i].Ch_4_Concentration}";
                if (Sensors[4].IsEnabled) str += $";{recordsList[i].Ch_5_Concentration}";
                if (Sensors[5].IsEnabled) str += $";{recordsList[i].Ch_6_Concentration}";
                // These three cells are always last, and ReadCSV locates them relative to the
                // concentration columns.
                str += $";{recordsList[i].Charge};{recordsList[i].Temperature};{recordsList[i].Pressure:0.00}";
                TableRows.Add(str);
            }
            try
            {
                // Encoding.Default is the system ANSI code page on .NET Framework, so how the
                // Cyrillic text is stored depends on the machine. ReadCSV uses the same encoding,
                // so a file round-trips on the same system.
                File.WriteAllLines(fileName, TableRows, Encoding.Default);
                resultMessage = $"Файл {fileName} сохранён";
                return true;
            }
            catch (Exception ex)
            {
                // File errors such as a locked file or a bad path do not throw to the caller; they
                // come back as false plus this message.
                resultMessage = $"Не удалось сохранить файл: \r{ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Чтение записей из файла CSV, сохранённого SaveCSV
        /// </summary>
        /// <param name="fileName">имя файла</param>
        /// <param name="resultMessage">Сообщение о результате чтения</param>
        public bool ReadCSV(String fileName, out string resultMessage)
        {
            try
            {
                // Both the bare "\r" header separators and the CRLF row endings split lines here,
                // so the header, legend and table rows all come back as separate lines.
                string[] lines = File.ReadAllLines(fileName, Encoding.Default);
                List<int> channels = new List<int>(); // каналы, концентрации которых есть в таблице
                // row is declared outside the loop because the table parser below continues from
                // where the header scan stops.
                int row = 0;
                // Scans the header until the column-title line, collecting the zero-based slot of
                // every enabled sensor.
                for (; row < lines.Length && !lines[row].StartsWith("Номер;Событие;"); row++)
                {
                    string[] cells = lines[row].Split(';');
                    // The && short-circuits, so lines without a ';' (one cell) never reach
                    // cells[1]. A slot counts as enabled unless its second cell is the "--"
                    // placeholder.
                    if (cells[0].StartsWith("Сенсор ") && cells[1] != "--")
                        channels.Add(cells[0][7] - '1');
                }
                // Reaching the end without the title line means the file has no table. recordsList
                // is left as it was.
                if (row == lines.Length)
                {
                    resultMessage = $"В файле {fileName} нет таблицы архива";
                    return false;
                }
                // Example: with slots 1, 2 and 3 enabled, channels is [0, 1, 2] and n = 7.
                // cells[7] is then the charge, cells[8] the temperature and cells[9] the pressure.
                int n = 4 + channels.Count; // столбец заряда: после номера, события, даты, статуса и концентраций
                List<ArchiveRecord> records = new List<ArchiveRecord>();
                // The pre-increment first steps past the title line, so parsing begins with the
                // first data row.
                while (++row < lines.Length)
                {
                    // Skips blank lines, such as one left by a trailing line break at the end of
                    // the file.
                    if (lines[row] == "") continue;
                    string[] cells = lines[row].Split(';');
                    // Slots with no column in the file keep null concentrations.
                    string[] conc = new string[6];
                    // Maps file columns back to slots. With channels [0, 2], cells[4] goes to
                    // conc[0] and cells[5] goes to conc[2].
                    for (int i = 0; i < channels.Count; i++)
                        conc[channels[i]] = cells[4 + i];
                    // A row with fewer than n + 3 cells throws IndexOutOfRangeException. The catch
                    // below turns that into false, and because rows are gathered in a local list
                    // first, recordsList is unchanged.
                    records.Add(new ArchiveRecord
                    {
                        ID = cells[0], Event = cells[1], DateTime = cells[2], Status = cells[3],
                        Ch_1_Concentration = conc[0], Ch_2_Concentration = conc[1], Ch_3_Concentration = conc[2],
                        Ch_4_Concentration = conc[3], Ch_5_Concentration = conc[4], Ch_6_Concentration = conc[5],
                        Charge = cells[n], Temperature = cells[n + 1], Pressure = cells[n + 2]
                    });
                }
                // recordsList is replaced only after every row has parsed, so a failed read never
                // leaves a partly filled archive.
                recordsList.Clear();
                recordsList.AddRange(records);
                resultMessage = "Архив считан из файла";
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = $"Не удалось считать файл: \r{ex.Message}";
                return false;
            }
        }
     /// <summary>
     /// Reinterprets the float's bits as an integer without numeric conversion; for example, 1.0f
     /// becomes 0x3F800000. Both helpers use the same machine byte order, so a value converted one
     /// way and then back is exact.
     /// </summary>
     private static UInt32 FloatToUint32(float val_float)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(val_float), 0);
        }
        /// <summary>
        /// Inverse of FloatToUint32. Every float-valued register field (concentrations, range,
        /// limits) is stored in this bit form.
        /// </summary>
        private static float Uint32ToFloat(UInt32 val_32)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(val_32), 0);
        }
        #region Демо

        /// <summary>
        /// Инициализация значений для ДЕМО-режима
        /// </summary>
        /// <param name="accessLevel"></param>
        public void Demo_Initvalues(AccessLevels accessLevel)
        {
            // Copies the demo register sets built by the constructor into the live device state.
            // The assignments rely on those sets already existing.
            DeviceInfo = Demo_DeviceInfo;
            Sensors[0].Registers = Demo_Sensor_1;
            Sensors[1].Registers = Demo_Sensor_2;
            Sensors[2].Registers = Demo_Sensor_3;
            Sensors[3].Registers = Demo_Sensor_4;
            Sensors[4].Registers = Demo_Sensor_5;
            Sensors[5].Registers = Demo_Sensor_6;

            // Refreshes the demo clock to the current time as whole seconds since 1970-01-01,
            // replacing the fixed UnixTime given in the constructor.
            Demo_DynamicRegs.UnixTime = (uint)DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            DynamicValues = Demo_DynamicRegs;
            // The requested access level is stored as a 16-bit register value.
            DynamicValues.AccessLevel = (ushort)accessLevel;
            CopyDynamicValues();
            // Enables five of the six slots; the sixth matches Demo_Sensor_6, which has no gas
            // configured.
            Sensors[0].IsEnabled = true;
            Sensors[1].IsEnabled = true;
            Sensors[2].IsEnabled = true;
            Sensors[3].IsEnabled = true;
            Sensors[4].IsEnabled = true;
            Sensors[5].IsEnabled = false;
            // Builds each sensor's display strings from its newly assigned registers. This must
            // come after the register assignments above.
            for (int i = 0; i < Sensors.Length; i++)
            {
                Get_UnitsString(ref Sensors[i]);
                Get_GasFormulaString(ref Sensors[i].Registers, ref Sensors[i].GasFormula);
            }
            // Both dates are set to two months ago, overwriting the fixed ManufDate from
            // Demo_DeviceInfo. Sensor calibration dates use the same two-month offset.
            DateTime baseDateTime = DateTime.Now.AddMonths(-2);
            DeviceInfo.ManufDate = (UInt32)baseDateTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds; //Product manufacturing date in Unix format
            DeviceInfo.VerifDate = (UInt32)baseDateTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds; //Last verification date in Unix format
            // Marks the demo device as switchable through the Switchable register field.
            DeviceInfo.Switchable = 1;
        }

  

        /// <summary>
        /// Init archive records fow show in archive table
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<ArchiveRecord> Demo_InitArchiveRecords(UInt16 count)
        {
            // Creates a new list instead of clearing the existing one, so any list returned by an
            // earlier call keeps its old contents.
            recordsList = new List<ArchiveRecord>();
            // Records are one minute apart and end one minute before now. For count = 3, the
            // timestamps are now-3, now-2 and now-1 minutes.
            var baseDateTime = DateTime.Now.AddMinutes(-count);
            for (int i = 0; i < count; i++)
            {
                ArchiveRecord record = new ArchiveRecord()
                {
                    ID = i.ToString(),
                    RecSize = "40",
                    Event = "PD",
                    DateTime = baseDateTime.AddMinutes(i).ToString(@"dd.MM.yyyy HH:mm:ss"),
                    Status = "БB",
                    Ch_1_Concentration = "0",
                    Ch_2_Concentration = "0",
                    Ch_3_Concentration = "20.9",
                    Ch_4_Concentration = "0",
                    Ch_5_Concentration = "0",
                    Ch_6_Concentration = "0",
                    Charge = Demo_DynamicRegs.BAT_Percent + "%",
                    Temperature = Demo_DynamicRegs.Temperature / 10 + " °C",
                };
                recordsList.Add(record);
            }
            // Returns the same list object now held in recordsList.
            return recordsList;
        }

			#endregion
        /// <summary>
        /// Sets defaults for the live state and builds every Demo_* register set. Demo_Initvalues
        /// and Demo_InitArchiveRecords read those sets, so they are only usable after construction.
        /// </summary>
        public IXRIVIO_426()
        {
      
            // Default bus address used until another value is assigned.
            MB_ADDR = 1; //Default value
            DynamicValues = new Registers_Dynamic();
            DeviceInfo = new Registers_General();
            // Six sensor slots, each with a 40-word linearization table and a 60-word correction
            // table. SaveCSV and Demo_Initvalues index all six slots directly.
            Sensors = new SensorStruct_t[6] {
                new SensorStruct_t { CoefTableLinear_arr = new UInt16[40], CoefTableCorr_arr = new UInt16[60] },
                new SensorStruct_t { CoefTableLinear_arr = new UInt16[40], CoefTableCorr_arr = new UInt16[60] },
                new SensorStruct_t { CoefTableLinear_arr = new UInt16[40], CoefTableCorr_arr = new UInt16[60] },
                new SensorStruct_t { CoefTableLinear_arr = new UInt16[40], CoefTableCorr_arr = new UInt16[60] },
                new SensorStruct_t { CoefTableLinear_arr = new UInt16[40], CoefTableCorr_arr = new UInt16[60] },
                new SensorStruct_t { CoefTableLinear_arr = new UInt16[40], CoefTableCorr_arr = new UInt16[60] }
            };
            // Archive-reading state starts idle: no records counted and an empty, non-null data
            // buffer.
            UpdateNeeded = false;
            CountRec = 0;
            readArchiveInProcess = false;
            data_archive = new byte[0];
            // Fixed-width two-column legend for plain-text display. Space padding lines up the
            // status column and tabs pad the line ends; the last seven event codes have no status
            // beside them.
            eventsAndStatusDescription =
                "Расшифровка кодов событий:                             Расшифровка кодов статуса:\t\t\r" +
                "    A1 - Порог 1                                           - - Работает в штатном режиме\t\r" +
                "    A2 - Порог 2                                           П - Побудитель расхода включен\t\r" +
                "    A3 - Порог 3                                           К - Требуется корректировка\t\t\r" +
                "    OV - Превышение                                        В - Дата и время не установлены\t\r" +
                "    ON - Включение устройства                              Б - Bluetooth включен\t\t\t\r" +
                "    OF - Выключение устройства                             А - Авария\t\t\t\t\t\t\r" +
                "    CL - Корректировка                                     Ф - Фонарь\t\t\t\t\t\t\r" +
                "    PD - Периодическая запись                              Т - Режим без звука\t\t\t\t\r" +
                "    DT - Изменение значения концентрации                   О - Ошибка\t\t\t\t\t\t\r" +
                "    CG - Была изменена конфигурация                        Н - Насадка подключена\t\t\t\r" +
                "    CN - Подключено зарядное устройство                    С - Сервисный режим\t\t\t\t\r" +
                "    CF - Отключено зарядное устройство                     Д - Режим администрирования\t\t\r" +
                "    CС - Зарядка завершена                                 W - WiFi включен\t\t\t\t\r" +
                "    25 - заряд батареи 25 %                                I - IRDA включен\t\t\t\t\r" +
                "    ST - установлены Дата и Время                          З - внеш.пит.\t\t\t\t\t\r" +
                "    PN - включен побудитель расхода                                                        \r" +
                "    PF - выключен побудитель расхода\t\t\t\t\t\t\t\t\t\t\t\t\t\t\r" +
                "    P1 - Ошибка побудителя расхода: попадание воды\t\t\t\t\t\t\t\t\t\t\t\r" +
                "    P2 - Ошибка побудителя расхода\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\r" +
                "    P3 - Ошибка: нет связи с побудетелем расхода\t\t\t\t\t\t\t\t\t\t\t\r" +
                "    P4 - Ошибка побудителя расхода: линия заблокирована\t\t\t\t\t\t\t\t\t\r" +
                "    P5 - Ошибка: побудитель расхода снят\t\t\t\t\t\t\t\t\t\t\t\t\t\r" +
                "    P6 - Расход нормальный\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\r";
            // CSV form of the legend that SaveCSV places in the header. The ";;;;;;" in each line
            // pushes the status legend six cells to the right in a spreadsheet.
            eventsAndStatusDescriptionCSV =
                "Расшифровка кодов событий:\t\t\t\t\t;;;;;;Расшифровка кодов статуса:\t\r" +
                "    A1 - Порог 1\t\t\t\t\t\t\t;;;;;;    - - Работает в штатном режиме\t\t\r" +
                "    A2 - Порог 2\t\t\t\t\t\t\t;;;;;;    П - Побудитель расхода включен\t\r" +
                "    A3 - Порог 3\t\t\t\t\t\t\t;;;;;;    К - Требуется корректировка\t\t\r" +
                "    OV - Превышение\t\t\t\t\t\t;;;;;;    В - Дата и время не установлены\t\r" +
                "    ON - Включение устройства\t\t\t\t;;;;;;    Б - Bluetooth включен\t\t\t\t\r" +
                "    OF - Выключение устройства\t\t\t\t;;;;;;    А - Авария\t\t\t\t\t\t\r" +
                "    CL - Корректировка\t\t\t\t\t\t;;;;;;    Ф - Фонарь\t\t\t\t\t\t\r" +
                "    PD - Периодическая запись\t\t\t\t;;;;;;    Т - Режим без звука\t\t\t\t\r" +
                "    DT - Изменение значения концентрации\t;;;;;;    О - Ошибка\t\t\t\t\t\t\r" +
                "    CG - Была изменена конфигурация\t\t;;;;;;    Н - Насадка подключена\t\t\t\r" +
                "    CN - Подключено зарядное устройство\t;;;;;;    С - Сервисный режим\t\t\t\t\r" +
                "    CF - Отключено зарядное устройство\t\t;;;;;;    Д - Режим администрирования\t\t\r" +
                "    CC - Зарядка завершена\t\t            ;;;;;;    W - WiFi включен\t\t\t\t\t\r" +
                "    25 - заряд батареи 25%\t\t\t\t\t;;;;;;    I - IRDA включен\t\t\t\t\t\r" +
                "    ST - установлены Дата и Время\t\t\t;;;;;;    З - внеш.пит.\t\t\t\t\t\t\r" +
                "    PN - включен побудитель расхода\t\t;;;;;;                      \t\t\t  \t\r" +
                "    PF - выключен побудитель расхода\t\t\t\t\t\t\t\t\t\t\t\t\t\r" +
                "    P1 - Ошибка побудителя расхода: попадание воды\t\t\t\t\t\t\t\t\t\t\r" +
                "    P2 - Ошибка побудителя расхода \t\t\t\t\t\t\t\t\t\t\t\t\t\r" +
                "    P3 - Ошибка: нет связи с побудетелем расхода\t\t\t\t\t\t\t\t\t\t\r" +
                "    P4 - Ошибка побудителя расхода: линия заблокирована\t\t\t\t\t\t\t\t\r" +
                "    P5 - Ошибка: побудитель расхода снят\t\t\t\t\t\t\t\t\t\t\t\t\r" +
                "    P6 - Расход нормальный\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\r";
            // Starts with Russian text, no PDF save in progress and the record counter at zero.
            ENG = false;
            recNum = 0;
            SavingPdfInProcess = false;

            // Demo identity and counters. ManufDate is replaced by Demo_Initvalues, and VerifDate
            // is set only there.
            Demo_DeviceInfo = new Registers_General()
            {
                ID = 4105,
                SN = 426090625,
                HW_vers = 0x0101,
                BL_vers = 0x0103,
                FW_vers = 0x0132,
                MB_addr = 1,
                Status = 0,
                Cmd = 0,
                TimeWork = 604800,
                ManufDate = 604800,
                Password_admin = 1234,
                Password_service = 4321,
                TimeSet = 0,
                LastRecNumber = 999,
                CountRecord = 1000,
                VerifPeriod = 365,
                NewRecords = 100
            };
            // Concentrations are stored as float bits, the same form the live registers use.
            // UnixTime is overwritten with the current time in Demo_Initvalues.
            Demo_DynamicRegs = new Registers_Dynamic()
            {
                Concentration_1 = FloatToUint32(0.00f),
                Concentration_2 = FloatToUint32(0.07f),
                Concentration_3 = FloatToUint32(20.9f),
                Concentration_4 = FloatToUint32(0.2f),
                Concentration_5 = FloatToUint32(0.0f),
                Concentration_6 = FloatToUint32(0.0f),

                ADC_1 = -150,
                ADC_2 = 9,
                ADC_3 = 60,
                ADC_4 = -6,
                ADC_5 = 0,
                ADC_6 = 96,
                Temperature = 246, //24.6 C
                Status = 0,
                UnixTime = 1703254816,
                BAT_Percent = 50, //Bat percents remaining
                BAT_Voltage = 3600, //Bat voltage in mV
            };
            // Formula characters are padded with '\0' up to eight; all float settings are stored
            // through FloatToUint32.
            Demo_Sensor_1 = new Registers_Sensor()  //CH4
            {
                Type = 2,
                GasFormula_0 = 'C',
                GasFormula_1 = 'H',
                GasFormula_2 = '4',
                GasFormula_3 = '\0',
                GasFormula_4 = '\0',
                GasFormula_5 = '\0',
                GasFormula_6 = '\0',
                GasFormula_7 = '\0',

                adc = -1,
                adc_zero = -3,
                adc_span = 2000,
                gain = 4,
                units_meas = 1,
                units_view = 5,
                discr_view = 1,
                discr_meas = 2,
                calibConc = FloatToUint32(2.20f),
                Range = FloatToUint32(100),
                DeadZone = FloatToUint32(1.5f),
                MolarMass = FloatToUint32(16.04f),
                Limit_1 = FloatToUint32(5.0f),
                Hysteresis_1 = FloatToUint32(2.0f),
                Signaling_1 = 0,
                Limit_2 = FloatToUint32(20.0f),
                Hysteresis_2 = FloatToUint32(3.0f),
                Signaling_2 = 0,
                Limit_3 = FloatToUint32(0.0f),
                Hysteresis_3 = FloatToUint32(3.0f),
                Signaling_3 = 0,
                Time_Warming = 120,
                CalibPeriod = 360,
                LMP1 = 0xA00D,
                LMP2 = 0x0083,
                ex = FloatToUint32(4.4f),
            };
            // Each sensor's calibration date is taken as two months before the moment of
            // construction, in whole Unix seconds.
            DateTime baseDateTime = DateTime.Now;
            baseDateTime = baseDateTime.AddMonths(-2);
            Demo_Sensor_1.CalibDate = (uint)baseDateTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            // Only four formula characters are given here; the remaining formula fields keep their
            // default values.
            Demo_Sensor_2 = new Registers_Sensor()  //C3H8
            {
                Type = 6,
                GasFormula_0 = 'C',
                GasFormula_1 = '3',
                GasFormula_2 = 'H',
                GasFormula_3 = '8',

                adc = 9,
                adc_zero = 6,
                adc_span = 1500,
                gain = 1,
                units_meas = 1,
                units_view = 1,
                discr_view = 2,
                discr_meas = 2,
                calibConc = FloatToUint32(0.85f),
                Range = FloatToUint32(1.7f),
                DeadZone = FloatToUint32(0.04f),
                MolarMass = FloatToUint32(44.1f),
                Limit_1 = FloatToUint32(0.17f),
                Hysteresis_1 = FloatToUint32(0.01f),
                Signaling_1 = 0,
                Limit_2 = FloatToUint32(0.34f),
                Hysteresis_2 = FloatToUint32(0.01f),
                Signaling_2 = 0,
                Limit_3 = FloatToUint32(0.0f),
                Hysteresis_3 = FloatToUint32(0.0f),
                Signaling_3 = 0,
                Time_Warming = 120,
                CalibPeriod = 360,
                ex = FloatToUint32(1.7f),
            };
            baseDateTime = DateTime.Now;
            baseDateTime = baseDateTime.AddMonths(-2);
            Demo_Sensor_2.CalibDate = (uint)baseDateTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            // Unlike the two sensors before it, this set also fills Concentration, with the same
            // 20.9 used for its calibration.
            Demo_Sensor_3 = new Registers_Sensor()  //O2
            {
                Type = 4,
                GasFormula_0 = 'O',
                GasFormula_1 = '2',
                GasFormula_2 = '\0',
                GasFormula_3 = '\0',
                GasFormula_4 = '\0',
                GasFormula_5 = '\0',
                GasFormula_6 = '\0',
                GasFormula_7 = '\0',

                adc = 60,
                adc_zero = -5,
                adc_span = 1900,
                gain = 1,
                units_meas = 1,
                units_view = 1,
                discr_meas = 1,
                discr_view = 1,
                calibConc = FloatToUint32(20.9f),
                Range = FloatToUint32(30.0f),
                DeadZone = FloatToUint32(0.5f),
                MolarMass = FloatToUint32(32),
                Limit_1 = FloatToUint32(19.5f),
                Hysteresis_1 = FloatToUint32(0),
                Signaling_1 = 1,
                Limit_2 = FloatToUint32(23.5f),
                Hysteresis_2 = FloatToUint32(0),
                Signaling_2 = 0,
                Limit_3 = FloatToUint32(18f),
                Hysteresis_3 = FloatToUint32(0f),
                Signaling_3 = 0,
                Concentration = FloatToUint32(20.9f),
                Time_Warming = 120,
                CalibPeriod = 360,
            };
            baseDateTime = DateTime.Now;
            baseDateTime = baseDateTime.AddMonths(-2);
            Demo_Sensor_3.CalibDate = (uint)baseDateTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            Demo_Sensor_4 = new Registers_Sensor()  //H2S
            {
                Type = 1,
                GasFormula_0 = 'H',
                GasFormula_1 = '2',
                GasFormula_2 = 'S',
                GasFormula_3 = '\0',
                GasFormula_4 = '\0',
                GasFormula_5 = '\0',
                GasFormula_6 = '\0',
                GasFormula_7 = '\0',

                adc = -4,
                adc_zero = -7,
                adc_span = 12478,
                gain = 1,
                units_meas = 2,
                units_view = 2,
                discr_view = 1,
                discr_meas = 1,
                calibConc = FloatToUint32(50.0f),
                Range = FloatToUint32(100),
                DeadZone = FloatToUint32(1.5f),
                MolarMass = FloatToUint32(34.1f),
                Limit_1 = FloatToUint32(2.0f),
                Hysteresis_1 = FloatToUint32(0.0f),
                Signaling_1 = 0,
                Limit_2 = FloatToUint32(7.0f),
                Hysteresis_2 = FloatToUint32(20.0f),
                Signaling_2 = 0,
                Limit_3 = FloatToUint32(0.0f),
                Hysteresis_3 = FloatToUint32(30.0f),
                Signaling_3 = 0,
                Time_Warming = 120,
                CalibPeriod = 360,
            };
            baseDateTime = DateTime.Now;
            baseDateTime = baseDateTime.AddMonths(-2);
            Demo_Sensor_4.CalibDate = (uint)baseDateTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            Demo_Sensor_5 = new Registers_Sensor()  //SO2
            {
                Type = 1,
                GasFormula_0 = 'S',
                GasFormula_1 = 'O',
                GasFormula_2 = '2',
                GasFormula_3 = '\0',
                GasFormula_4 = '\0',
                GasFormula_5 = '\0',
                GasFormula_6 = '\0',
                GasFormula_7 = '\0',

                adc = 10,
                adc_zero = 6,
                adc_span = 12456,
                gain = 1,
                units_meas = 2,
                units_view = 4,
                discr_view = 1,
                discr_meas = 1,
                calibConc = FloatToUint32(10.0f),
                Range = FloatToUint32(20),
                DeadZone = FloatToUint32(0.5f),
                MolarMass = FloatToUint32(64.7f),
                Limit_1 = FloatToUint32(10.0f),
                Hysteresis_1 = FloatToUint32(0.0f),
                Signaling_1 = 0,
                Limit_2 = FloatToUint32(20.0f),
                Hysteresis_2 = FloatToUint32(0.0f),
                Signaling_2 = 0,
                Limit_3 = FloatToUint32(0.0f),
                Hysteresis_3 = FloatToUint32(0.0f),
                Signaling_3 = 0,
                Time_Warming = 120,
                CalibPeriod = 360,
            };
            baseDateTime = DateTime.Now;
            baseDateTime = baseDateTime.AddMonths(-2);
            Demo_Sensor_5.CalibDate = (uint)baseDateTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            // Empty slot: type 0, "--" as the formula and all numeric settings zero.
            // Demo_Initvalues leaves this slot disabled.
            Demo_Sensor_6 = new Registers_Sensor()  //Пусто
            {
                Type = 0,
                GasFormula_0 = '-',
                GasFormula_1 = '-',

                adc = 0,
                adc_zero = 0,
                adc_span = 0,
                gain = 0,
                units_meas = 0,
                units_view = 0,
                discr_view = 0,
                calibConc = FloatToUint32(0),
                Range = FloatToUint32(0),
                DeadZone = FloatToUint32(0),
                MolarMass = FloatToUint32(0),
                Limit_1 = FloatToUint32(0),
                Hysteresis_1 = FloatToUint32(0),
                Signaling_1 = 0,
                Limit_2 = FloatToUint32(0),
                Hysteresis_2 = FloatToUint32(0),
                Signaling_2 = 0,
                Limit_3 = FloatToUint32(0),
                Hysteresis_3 = FloatToUint32(0),
                Signaling_3 = 0,
                Concentration = FloatToUint32(0),
            };
        }
    }
}
