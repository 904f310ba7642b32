/*
 * Runs the device operations of IXRIVIO_426 through the serial port that DeviceStandIn opens to a
 * fresh Python device process. Each test calls the methods the windows use, then checks the result
 * codes and the values left in the object's fields. Where only a read shows the effect, the test
 * reads back through Read_* or Communication.ModbusRTU. Each test gets its own process, so writes
 * such as the new password or address do not carry over to other tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using RalroMex.classes;
using Xunit;
using static RalroMex.IXRIVIO_426;

namespace RalroMex.Tests
{
    /// <summary>
    /// The device jobs through IXRIVIO_426, as the windows call them, against the device stand-in
    /// </summary>
    public class DeviceTests : DeviceStandIn
    {
        [Fact]
        public void ConnectReadsIdAndDeviceInfo()
        {
            Assert.Equal(ERR_NONE, device.Read_ID());
            Assert.Equal(ERR_NONE, device.Read_DeviceInfo());
            // These values come from the Python process's starting registers.
            Assert.Equal(426123456u, device.DeviceInfo.SN);
            Assert.Equal(0x0132, device.DeviceInfo.FW_vers);
            Assert.Equal(30u, device.DeviceInfo.LastRecNumber);
        }

        [Fact]
        public void ReadSensor()
        {
            // SensorNumber._2 fills Sensors[1]; the array is zero-based.
            Assert.Equal(ERR_NONE, device.Read_Sensor(SensorNumber._2));
            Assert.Equal(ERR_NONE, device.Read_Sensor(SensorNumber._6));

            SensorStruct_t o2 = device.Sensors[1];
            Assert.True(o2.IsEnabled);
            Assert.Equal("O2", o2.GasFormula);
            Assert.Equal("%об.д.", o2.UnitsView);
            Assert.Equal(30.0f, Float(o2.Registers.Range));
            Assert.Equal(20.9f, Float(o2.Registers.Concentration));
            Assert.Equal(1704067200u, o2.Registers.CalibDate);
            Assert.False(device.Sensors[5].IsEnabled);
        }

        [Fact]
        public void WriteSensorSettingsLandInTheSensorsRegisters()
        {
            device.Read_Sensor(SensorNumber._3);
            Registers_Sensor regs = device.Sensors[2].Registers;
            regs.Limit_1 = Float(12.5f);
            regs.MolarMass = Float(34.5f);

            Assert.Equal(ERR_NONE, device.WriteSensorSettings(regs, SensorNumber._3));

            // сенсор 3: регистры 600..; Limit_1 +22, старшее слово первым
            Assert.Equal(ERR_NONE, Communication.ModbusRTU.ReadRegister(622, out ushort high));
            Assert.Equal(ERR_NONE, Communication.ModbusRTU.ReadRegister(623, out ushort low));
            // The two 16-bit registers joined high word first give back the float's bits.
            Assert.Equal(Float(12.5f), (uint)(high << 16 | low));
            // A fresh read shows that MolarMass was written and that the other sensor fields were
            // left as they were.
            device.Read_Sensor(SensorNumber._3);
            Assert.Equal(34.5f, Float(device.Sensors[2].Registers.MolarMass));
            Assert.Equal("H2S", device.Sensors[2].GasFormula);
        }

        [Fact]
        public void WriteDeviceInfo()
        {
            device.Read_DeviceInfo();
            Registers_General settings = device.DeviceInfo;
            settings.SN = 426000777;
            settings.VerifDate = 1710000000;
            settings.Period = 120;

            Assert.Equal(ERR_NONE, device.WriteDeviceSettings(settings));

            // After the write the object talks at address 1, so the reads that follow go there.
            Assert.Equal(1, device.MB_ADDR);
            device.Read_DeviceInfo();
            Assert.Equal(426000777u, device.DeviceInfo.SN);
            Assert.Equal(1710000000u, device.DeviceInfo.VerifDate);
            Assert.Equal(120, device.DeviceInfo.Period);

            // адрес не меняется: регистры снова закрыты на запись, бит новых значений сброшен
            Communication.ModbusRTU.WriteRegister(122, 0x0800);
            // The dynamic values are refreshed after register 122 is set, so the next write starts
            // from the current state.
            device.Read_DynamicValues();
            Assert.Equal(ERR_NONE, device.WriteDeviceSettings(device.DeviceInfo));
            Assert.Equal(ERR_NONE, Communication.ModbusRTU.ReadRegister(9, out ushort cmd));
            Assert.Equal(0, cmd);
            Assert.Equal(ERR_NONE, Communication.ModbusRTU.ReadRegister(122, out ushort bits));
            Assert.Equal(0, bits);
        }

        [Fact]
        public void PasswordSetsAccessLevelAndChangesIt()
        {
            Assert.Equal(ERR_NONE, device.EnterPassword(1234));
            Assert.Equal(ERR_NONE, device.ReadAccessLevel());
            Assert.Equal((ushort)AccessLevels._Admin, device.DynamicValues.AccessLevel);

            // Allowed only because the Admin level is still in force.
            Assert.Equal(ERR_NONE, device.ChangePassword(5555));
            device.EnterPassword(0);
            device.ReadAccessLevel();
            Assert.Equal((ushort)AccessLevels._User, device.DynamicValues.AccessLevel);
            // At User level a password change is refused with ERR_ACCESS.
            Assert.Equal(ERR_ACCESS, device.ChangePassword(1));

            device.EnterPassword(5555);
            device.ReadAccessLevel();
            Assert.Equal((ushort)AccessLevels._Admin, device.DynamicValues.AccessLevel);
        }

        [Fact]
        public void MuteAndAutocorrection()
        {
            Assert.Equal(ERR_NONE, device.Mute(true));
            Assert.Equal(ERR_NONE, device.IsMuted(out bool muted));
            Assert.True(muted);
            Assert.Equal(ERR_NONE, device.Autocorrection(true));
            // Mute and Autocorrection both update DeviceInfo.Switchable, so two bits are set after
            // both calls.
            Assert.Equal(0b101, device.DeviceInfo.Switchable);

            Assert.Equal(ERR_NONE, device.Mute(false));
            Assert.Equal(ERR_NONE, device.Autocorrection(false));
            // An explicit read confirms that both bits really went back to 0 in the device.
            device.ReadSwitchable();
            Assert.Equal(0, device.DeviceInfo.Switchable);
        }

        [Fact]
        public void ZeroAndSpanCalibration()
        {
            bool[] sensors = { true, false, true, false, false, false };
            bool[] results = new bool[6];

            Assert.Equal(ERR_NONE, device.Calibrate_Zero(ref sensors, ref results));
            // Only the chosen sensors come back true in results.
            Assert.Equal(sensors, results);

            sensors = new[] { false, true, false, false, false, false };
            // results still holds true for sensors 1 and 3 from the zero calibration. The equality
            // shows that the span call overwrites every entry, not only the chosen one.
            Assert.Equal(ERR_NONE, device.Calibrate_Span(ref sensors, ref results));
            Assert.Equal(sensors, results);
        }

        [Fact]
        public void BatteryThresholds()
        {
            Assert.Equal(ERR_NONE, device.SetBattery(38, 32));
            device.Read_DeviceInfo();
            // The first argument is the high byte and the second the low byte: 38 << 8 | 32 =
            // 9760.
            Assert.Equal(38 << 8 | 32, device.DeviceInfo.BatteryLevels);
        }

        [Fact]
        public void LampRegisters()
        {
            Assert.Equal(ERR_NONE, device.WriteLMP1(SensorNumber._2, 0xA00D));
            Assert.Equal(ERR_NONE, device.WriteLMP2(SensorNumber._2, 0x0083));
            device.Read_Sensor(SensorNumber._2);
            Assert.Equal(0xA00D, device.Sensors[1].Registers.LMP1);
            Assert.Equal(0x0083, device.Sensors[1].Registers.LMP2);
        }

        [Fact]
        public void LinearisationAndCorrectionTables()
        {
            ushort[] linear = new ushort[40];
            ushort[] corr = new ushort[60];
            // The correction table gets 1000, 1003, … 1177, so a shifted or reordered read-back
            // would show.
            for (int i = 0; i < corr.Length; i++) corr[i] = (ushort)(1000 + 3 * i);
            linear[0] = 0xBEEF;
            linear[39] = 7;

            Assert.Equal(ERR_NONE, device.Write_LinCoef(SensorNumber._4, ref linear));
            Assert.Equal(ERR_NONE, device.Write_CorrCoef(SensorNumber._4, ref corr));
            Assert.Equal(ERR_NONE, device.Read_LinCoef(SensorNumber._4));
            Assert.Equal(ERR_NONE, device.Read_CorrCoef(SensorNumber._4));

            Assert.Equal(linear, device.Sensors[3].CoefTableLinear_arr);
            Assert.Equal(corr, device.Sensors[3].CoefTableCorr_arr);
            device.Read_LinCoef(SensorNumber._3);
            // The tables of sensor 3 stay zero, so writing sensor 4 did not spill into its
            // neighbour.
            Assert.Equal(new ushort[40], device.Sensors[2].CoefTableLinear_arr);
        }

        [Fact]
        public void SetTimeAndReadDynamicValues()
        {
            // Seconds since 1970-01-01, with the date read as UTC.
            uint now = (uint)new DateTime(2025, 3, 4, 5, 6, 7).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            Assert.Equal(ERR_NONE, device.SetTime(now));
            Assert.Equal(ERR_NONE, device.Read_DynamicValues());

            Assert.Equal(new DateTime(2025, 3, 4, 5, 6, 7), device.DynamicValues.UnixTime.FromUnixTimeSeconds());
            // The same dynamic read also refreshes the sensor values.
            Assert.Equal(20.9f, Float(device.Sensors[1].Registers.Concentration));
            Assert.Equal(2090, device.Sensors[1].Registers.adc);
        }

        [Fact]
        public void ArchiveReadAndParse()
        {
            device.Archive_GetRecordsList();

            Assert.Equal(ERR_NONE, device.Archive_Read(10));
            while (device.Archive_ReadingInProcess()) Thread.Sleep(100);

            var records = device.Archive_GetRecordsList();
            // 10 records of 40 bytes give 400 bytes.
            Assert.Equal(400, device.Archive_GetBytesReceived());
            Assert.Equal(10, records.Count);
            ArchiveRecord first = records[0];
            // The device's last record number is 30, so reading 10 yields records 21 to 30, oldest
            // first.
            Assert.Equal("21", first.ID);
            Assert.Equal("PD", first.Event);
            Assert.Equal("01.01.2024 10:20:00", first.DateTime);
            Assert.Equal("-", first.Status);
            Assert.Equal("12.1", first.Ch_1_Concentration);
            Assert.Equal("52.1", first.Ch_5_Concentration);
            Assert.Equal("0", first.Ch_6_Concentration);
            Assert.Equal("80", first.Charge);
            Assert.Equal("23", first.Temperature);
            Assert.Equal("101.32", first.Pressure);
            Assert.Equal("30", records[9].ID);

            device.ReadArchiveAsync(10).Wait();
            Assert.Equal(400, device.Archive_GetBytesReceived());
            // Still 10 after a second read, so a new read does not add to the records of the
            // first.
            Assert.Equal(10, device.Archive_GetRecordsList().Count);
        }

        [Fact]
        public void SaveCsv()
        {
            device.Read_DeviceInfo();
            device.Read_Sensor(SensorNumber._1);
            device.Archive_GetRecordsList();
            device.Archive_Read(2);
            while (device.Archive_ReadingInProcess()) Thread.Sleep(100);
            string file = Path.GetTempFileName();
            // Only a free name is wanted here, so the first save creates the file.
            File.Delete(file);

            Assert.True(device.SaveCSV(file, out string message));
            Assert.True(device.SaveCSV(file, out message)); // поверх существующего файла

            string csv = File.ReadAllText(file, System.Text.Encoding.Default);
            File.Delete(file);
            // The header appears once, so saving over an existing file replaces it instead of
            // appending.
            Assert.Equal(csv.IndexOf("Номер;Событие;"), csv.LastIndexOf("Номер;Событие;"));
            Assert.Contains("Серийный номер: 426123456", csv);
            // The dots are swapped for slashes so the date check holds whatever the date
            // separator.
            Assert.Contains("Сенсор 1:;CH4;%НКПР;100;10;20;50;01/01/2024;", csv.Replace('.', '/'));
            Assert.Contains("CH4, %НКПР;Заряд аккумулятора", csv);
            Assert.Contains("29;PD;01.01.2024 10:28:00;-;12.9;80;23;101.32", csv);
        }

        [Fact]
        public void OpenSavedCsv()
        {
            device.Read_DeviceInfo();
            for (int n = 0; n < 6; n++) device.Read_Sensor((SensorNumber)n);
            device.Archive_GetRecordsList();
            device.Archive_Read(3);
            while (device.Archive_ReadingInProcess()) Thread.Sleep(100);
            string[] rows = device.Archive_GetRecordsList().Select(Row).ToArray();
            string file = Path.GetTempFileName();
            // A hand-written file with only a sensor line and one short row.
            File.WriteAllText(file, "Сенсор 1:;CH4;%НКПР\r1;PD;01.01.2024 10:20:00;-;12.1;80;23;101.32\r");

            // The file is refused, and the records already loaded are left unchanged.
            Assert.False(device.ReadCSV(file, out string message));
            Assert.Equal(rows, device.Archive_GetRecordsList().Select(Row));
            File.Delete(file);
            Assert.True(device.SaveCSV(file, out message));
            device.Archive_ClearRecordsList();
            Assert.True(device.ReadCSV(file, out message));
            File.Delete(file);
            Assert.Equal(rows, device.Archive_GetRecordsList().Select(Row));
            // After a reload from CSV, Ch_6 is null; Row leaves that field out for this reason.
            Assert.Null(device.Archive_GetRecordsList()[0].Ch_6_Concentration);
        }

        /// <summary>
        /// Joins the compared fields, without Ch_6_Concentration.
        /// </summary>
        static string Row(ArchiveRecord r) => string.Join(";", r.ID, r.Event, r.DateTime, r.Status, r.Ch_1_Concentration, r.Ch_2_Concentration,
            r.Ch_3_Concentration, r.Ch_4_Concentration, r.Ch_5_Concentration, r.Charge, r.Temperature, r.Pressure);

        [Fact]
        public void AdapterName()
        {
            string name = "";
            device.GetAdapterName(ref name);
            // The name the device starts with.
            Assert.Equal("IXRIVIO-426", name);

            Assert.True(device.SetAdapterName("Lab-7"));
            device.GetAdapterName(ref name);
            Assert.Equal("Lab-7", name);
        }

        [Fact]
        public void NoReplyFromAnotherAddress()
        {
            device.MB_ADDR = 7;
            Assert.Equal(ERR_NO_RESPONSE, device.Read_DeviceInfo());
            // At an address with no device, the two reads fail with different codes, as asserted.
            Assert.Equal(ERR_TX, device.Read_ID());
        }

        [Fact]
        public void BadCrcInTheReply()
        {
            // The command to the Python process corrupts one reply; the sleep gives it time to act
            // on it.
            standIn.StandardInput.WriteLine("badcrc");
            standIn.StandardInput.Flush();
            Thread.Sleep(200);
            Assert.Equal(ERR_CRC, device.Read_DeviceInfo());
            // Only one reply is affected, and the next read succeeds.
            Assert.Equal(ERR_NONE, device.Read_DeviceInfo());
        }

        [Fact]
        public void ExceptionReply()
        {
            // The device answers a read of an unknown register with an error, and this comes back
            // as ERR_UNKNOWN. The next call shows the link still works.
            Assert.Equal(ERR_UNKNOWN, Communication.ModbusRTU.ReadRegister(9000, out ushort value));
            Assert.Equal(ERR_NONE, device.Read_ID());
        }

        [Fact]
        public void ClosedPort()
        {
            Communication.ClosePort();
            string name = "unchanged";

            Assert.Equal(ERR_TX, device.Read_DeviceInfo());
            Assert.Equal(ERR_TX, device.WriteLMP1(SensorNumber._1, 1));
            Assert.False(device.SetAdapterName("x"));
            // With the port closed, GetAdapterName leaves the ref argument as it was.
            device.GetAdapterName(ref name);
            Assert.Equal("unchanged", name);
        }
    }
}
