/*
 * Checks how HEXFile.GetHexFromFile turns the lines of a firmware .hex file into the byte list
 * that UpdateSW.ProgSens then sends. Parse writes the given lines to a temporary file and parses
 * it with a limit of 0x8000. The tests cover bytes taken in file order, data at or above the limit
 * refused by record or segment address, and false returned for bad or missing input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace RalroMex.Tests
{
    /// <summary>
    /// The sensor module's firmware (.hex) as UpdateSW.ProgSens reads it through HEXFile: the bytes it then sends
    /// </summary>
    public class HexFileTests
    {
        /// <summary>
        /// The file is deleted in finally, so it goes even when parsing throws. data is always a
        /// new list.
        /// </summary>
        static bool Parse(out List<byte> data, params string[] lines)
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(path, lines);
                data = new List<byte>();
                // 0x8000 is the limit that data must stay below.
                return new HEXFile(path).GetHexFromFile(data, 0x8000);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DataRecordsGiveTheBytesInFileOrder()
        {
            Assert.True(Parse(out List<byte> data,
                ":020000020000FC",
                ":100000000C945C000C946E000C946E000C946E00CA",
                ":1000100011241FBECFEFD0E1DEBFCDBF00FF010234",
                ":05002000FFFF1020307D",
                ":0400000300000000F9",
                ":00000001FF"));

            // The expected bytes are the data of the data records, joined in file order; the
            // address, start and end lines add none.
            Assert.Equal(new byte[]
            {
                0x0C, 0x94, 0x5C, 0x00, 0x0C, 0x94, 0x6E, 0x00, 0x0C, 0x94, 0x6E, 0x00, 0x0C, 0x94, 0x6E, 0x00,
                0x11, 0x24, 0x1F, 0xBE, 0xCF, 0xEF, 0xD0, 0xE1, 0xDE, 0xBF, 0xCD, 0xBF, 0x00, 0xFF, 0x01, 0x02,
                0xFF, 0xFF, 0x10, 0x20, 0x30,
            }, data.ToArray());
        }

        [Fact]
        public void RecordsFromAddress0x8000OnAreRefused()
        {
            // Data that ends just below the limit is accepted.
            Assert.True(Parse(out List<byte> data, ":047FF000AAAAAAAAE5", ":00000001FF"));
            Assert.Equal(new byte[] { 0xAA, 0xAA, 0xAA, 0xAA }, data.ToArray());

            // "Размер прошивки больше размера памяти чипа": по 16-битному адресу записи и по адресу сегмента
            Assert.False(Parse(out data, ":100000000C945C000C946E000C946E000C946E00CA", ":048000005555555528", ":00000001FF"));
            Assert.False(Parse(out data, ":020000020800F4", ":0400000055555555A8", ":00000001FF"));
        }

        [Fact]
        public void MalformedOrMissingFileIsRefused()
        {
            // неверные hex-цифры, данных меньше заявленной длины, файла нет
            Assert.False(Parse(out List<byte> data, ":10000000ZZ945C000C946E000C946E000C946E00CA", ":00000001FF"));
            // The line holds less data than its length field claims.
            Assert.False(Parse(out data, ":100000000C945C00", ":00000001FF"));
            // A missing file gives false, not an exception.
            Assert.False(new HEXFile(Path.Combine(Path.GetTempPath(), "missing-sens.hex")).GetHexFromFile(new List<byte>(), 0x8000));
        }
    }
}
