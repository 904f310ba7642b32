/*
 * Checks the archive code of IXRIVIO_426 without opening a serial port. It covers ParseRecords on
 * a byte stream built here, the values Demo_Initvalues fills in, and the PDF report that
 * Archive_SavePdf writes on another thread. Record builds single records, so one test can mix
 * good, damaged and short ones. The PDF test reads the file back with PdfPig once
 * Archive_SavePdfInProcess turns false, and then looks for a failed save in SavePdfError.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UglyToad.PdfPig;
using Xunit;
using static RalroMex.IXRIVIO_426;

namespace RalroMex.Tests
{
    /// <summary>
    /// Archive rules below the window: the records' parse and the PDF report, and the demo values
    /// </summary>
    public class ArchiveTests
    {
        /// <summary>
        /// Builds one record of size bytes. Byte 0 is the marker and byte 1 the size, bytes 2–5
        /// hold id, byte 6 the event code, bytes 7–10 a time and byte 13 a signed temperature. The
        /// first channel's view byte (21) and value (27–28) are set only from 36 bytes on.
        /// Multi-byte fields use BitConverter, so they are in the machine's byte order.
        /// </summary>
        static byte[] Record(int size, uint id, byte view1, ushort value1)
        {
            byte[] rec = new byte[size];
            rec[0] = 0xA5;
            rec[1] = (byte)size;
            BitConverter.GetBytes(id).CopyTo(rec, 2);
            rec[6] = (byte)EventArchive.EVENT_ALARM2;
            BitConverter.GetBytes(1704103200u).CopyTo(rec, 7);
            BitConverter.GetBytes((ushort)0b10001).CopyTo(rec, 11);
            // -5 is stored as its two's-complement byte, 0xFB, and the parse is expected to give
            // back "-5".
            rec[13] = unchecked((byte)-5);
            if (size >= 36)
            {
                rec[21] = view1;
                BitConverter.GetBytes(value1).CopyTo(rec, 27);
            }
            // The last byte starts at 0 and ends as the XOR of all bytes before it, so flipping
            // any one bit in a record breaks the check.
            for (int i = 0; i < size - 1; i++) rec[size - 1] ^= rec[i];
            return rec;
        }

        [Fact]
        public void ParseFindsRecordsOfEachSizeAndSkipsDamagedOnes()
        {
            var device = new IXRIVIO_426();
            var records = device.Archive_GetRecordsList();
            records.Clear();
            byte[] damaged = Record(40, 9, 0, 0);
            // One flipped bit in byte 20 keeps the length and the marker, so only the check byte
            // can reject this record.
            damaged[20] ^= 1;
            // The two leading bytes belong to no record, so the parse has to move past them to
            // find the first marker.
            byte[] stream = new byte[] { 0x00, 0x37 }
                .Concat(Record(40, 1, 0x82, 1234))
                .Concat(damaged)
                .Concat(Record(36, 2, 0, 77))
                .Concat(Record(18, 3, 0, 0))
                .ToArray();

            device.ParseRecords(stream);

            // Id 9 is missing, so the damaged record was dropped while the records after it were
            // still found.
            Assert.Equal(new[] { "1", "2", "3" }, records.Select(r => r.ID));
            Assert.Equal("12.34 A", records[0].Ch_1_Concentration);
            Assert.Equal("0", records[0].Ch_6_Concentration);
            Assert.Equal("A2", records[0].Event);
            Assert.Equal("ПА", records[0].Status);
            Assert.Equal("-5", records[0].Temperature);
            Assert.Equal("77", records[1].Ch_1_Concentration);
            Assert.Equal("0", records[1].Ch_4_Concentration);
            // A 36-byte record yields channels 1–4 and leaves channel 5 null; an 18-byte record
            // has no channel values at all.
            Assert.Null(records[1].Ch_5_Concentration);
            Assert.Null(records[2].Ch_1_Concentration);
            Assert.Equal("18", records[2].RecSize);
        }

        [Fact]
        public void DemoValuesAreShownPerSensor()
        {
            var device = new IXRIVIO_426();

            device.Demo_Initvalues(AccessLevels._Service);

            Assert.Equal((ushort)AccessLevels._Service, device.DynamicValues.AccessLevel);
            // Concentration holds the bits of a float, so they are reinterpreted here rather than
            // cast.
            Assert.Equal(0.07f, BitConverter.ToSingle(BitConverter.GetBytes(device.Sensors[1].Registers.Concentration), 0));
            Assert.Equal(-150, device.Sensors[0].Registers.adc);
            Assert.Equal("C3H8", device.Sensors[1].GasFormula);
            Assert.Equal("%НКПР", device.Sensors[0].UnitsView);
            Assert.False(device.Sensors[5].IsEnabled);
        }

        [Fact]
        public void SavePdfReportHoldsTheRecords()
        {
            var device = new IXRIVIO_426();
            device.Demo_Initvalues(AccessLevels._Admin);
            var records = device.Demo_InitArchiveRecords(150);
            string file = Path.Combine(Path.GetTempPath(), "archive_test.pdf");

            // The save runs in the background. The loop waits until it ends before the file is
            // opened.
            device.Archive_SavePdf(file);
            while (device.Archive_SavePdfInProcess()) Thread.Sleep(100);

            using (PdfDocument pdf = PdfDocument.Open(file))
            {
                string text = string.Concat(pdf.GetPages().Select(p => p.Text));
                Assert.Contains("Серийный номер: 426090625", text);
                Assert.Contains("Сенсор 1: CH4", text);
                Assert.Contains(records[0].DateTime, text);
                Assert.Contains(records[149].DateTime, text);
                // Record numbers are right-aligned in a padded, pipe-separated column.
                Assert.Contains("|    149 | PD |", text);
                Assert.Contains("Расшифровка кодов событий:", text);
                // 150 records must spill over at least three pages.
                Assert.True(pdf.NumberOfPages >= 3);
            }
            File.Delete(file);

            // папки нет: ошибка в потоке сохранения не роняет программу, а остаётся для вызывающего
            device.Archive_SavePdf(Path.Combine(file, "archive_test.pdf"));
            while (device.Archive_SavePdfInProcess()) Thread.Sleep(100);
            // The exception from the save thread is kept in SavePdfError instead of being thrown
            // here.
            Assert.IsType<DirectoryNotFoundException>(device.SavePdfError);
        }
    }
}
