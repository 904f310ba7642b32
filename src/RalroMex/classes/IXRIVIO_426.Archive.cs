/*
 * Fetches the device's event archive over the shared serial port, turns the raw bytes into display
 * records, and renders those records as a paginated PDF report. It also checks a remote text file
 * for a newer main firmware version and writes archive-related registers. Archive_Read or
 * ReadArchiveAsync sends the read request, sets readArchiveInProcess and runs receiveArchiveBytes
 * off the caller's thread. That method collects bytes into data_archive until the port goes quiet,
 * then ParseRecords fills recordsList. Archive_SavePdf runs CreatePdf on its own thread over that
 * same recordsList, reporting progress through recNum and the outcome through SavingPdfInProcess
 * and SavePdfError, which callers poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Net;
using System.Windows;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace RalroMex
{
	public partial class IXRIVIO_426
	{
		/// <summary>
		/// Returns true only when the main firmware version in the downloaded text is greater than
		/// DeviceInfo.FW_vers, and sets UpdateNeeded to match on every path except a failed
		/// download.
		/// </summary>
		public bool CheckUpdates()
		{
			WebClient client = new WebClient();
			// Download Config.txt
			string downloadString;
			try
			{
				downloadString = client.DownloadString("http://update.example:8112/Config.txt");
			}
			catch
			{
				// A failed download returns false and leaves UpdateNeeded and the version strings
				// as they were.
				return false;
			}
			finally
			{
				client.Dispose();
			}

			// Check is need to update
			if (downloadString.Contains("IXRIVIO_426_Main "))
			{
				try
				{
					int index1 = downloadString.IndexOf("IXRIVIO_426_Sens ");
					// The main version is read at a fixed offset, the prefix length counted from
					// the start of the text, so the main entry must open the file; the sensor
					// version is read right after its own prefix wherever that appears.
					string updateVersionStrMain = downloadString.Substring("IXRIVIO_426_Main ".Length, 6);
					string updateVersionStrSens = downloadString.Substring(index1 + "IXRIVIO_426_Sens ".Length, 6);

					// The first two of the six characters are dropped and the remaining four are
					// parsed as hex, e.g. "0x0105" gives "0105", which is 0x0105 = 261.
					ushort updateVersionShortMain = ushort.Parse(updateVersionStrMain.Remove(0, 2), System.Globalization.NumberStyles.HexNumber);
					ushort updateVersionShortSens = ushort.Parse(updateVersionStrSens.Remove(0, 2), System.Globalization.NumberStyles.HexNumber);

					// Formats the high byte, then the low byte, as two digits each (BitConverter
					// index 1 is the high byte on a little-endian machine), so 0x0105 becomes
					// "v.01.05".
					old_vers_main = "v." + string.Format("{0:00}", BitConverter.GetBytes(DeviceInfo.FW_vers)[1]) + '.' + string.Format("{0:00}", BitConverter.GetBytes(DeviceInfo.FW_vers)[0]);
					new_vers_main = "v." + string.Format("{0:00}", BitConverter.GetBytes(updateVersionShortMain)[1]) + '.' + string.Format("{0:00}", BitConverter.GetBytes(updateVersionShortMain)[0]);
					new_vers_sens = "v." + string.Format("{0:00}", BitConverter.GetBytes(updateVersionShortSens)[1]) + '.' + string.Format("{0:00}", BitConverter.GetBytes(updateVersionShortSens)[0]);
					// Only the main version decides the result; the sensor version is kept only as
					// new_vers_sens.
					if (updateVersionShortMain > DeviceInfo.FW_vers)
					{
						UpdateNeeded = true;
						return true;
					}
					else
					{
						UpdateNeeded = false;
						return false;
					}
				}
				catch (Exception)
				{
					// Any exception in the substring or hex parsing counts as "no update".
					UpdateNeeded = false;
					return false;
				}
			}
			else
			{
				UpdateNeeded = false;
				return false;
			}
		}

		/////////////// Работа с архивом

		public int Archive_Read(uint countRec)
		{
			// Starts an archive read and returns at once: ERR_BUSY if a read is running, the
			// nonzero request error unchanged, otherwise 0 while a background thread gathers the
			// reply.
			if (readArchiveInProcess) return ERR_BUSY;
			recCounterTrue = 0;
			recordsList.Clear();

			// countRec is cast to ushort, so values above 65535 wrap, e.g. 70000 becomes 4464.
			int err = ArchiveReadRecords((ushort)countRec);
			if (err != 0)
			{
				return err;
			}
			// The flag is set only after the request succeeds, so a failed request leaves the
			// class ready for another attempt.
			readArchiveInProcess = true;
			// This pause on the caller's thread gives the device time to start answering before
			// polling begins.
			Thread.Sleep(500);

			Thread thread = new Thread(receiveArchiveBytes);
			thread.Start();
			return 0;

		}
		/// <summary>
		/// Same steps as Archive_Read, but failures and a busy state return silently, and the task
		/// completes only after parsing has finished.
		/// </summary>
		public async Task ReadArchiveAsync(uint countRec)
		{
			if (readArchiveInProcess) return;
			recCounterTrue = 0;
			recordsList.Clear();
			int err = ArchiveReadRecords((ushort)countRec);
			if (err != 0)
			{
				return;
			}
			readArchiveInProcess = true;
			// This sleep runs before the first await, so it blocks the calling thread for 800 ms.
			Thread.Sleep(800);
			await Task.Run(() =>
			{
				receiveArchiveBytes();
			});
		}


		public int Archive_GetBytesReceived()
		{
			// Reports the bytes collected so far; receiveArchiveBytes swaps in a larger array on
			// each chunk, so the count grows while reading.
			return data_archive.Length;
		}

		public int Archive_NullifyNewRecCounter()
		{
			// Writes 0 to the new-record counter register and returns the Modbus result code.
			return classes.Communication.ModbusRTU.WriteRegister(RegAddr_NewRec, 0);
		}

		/// <summary>
		/// Polls the port every 300 ms and stops after 1200 ms with no new bytes; each chunk that
		/// arrives resets the silence timer.
		/// </summary>
		private void receiveArchiveBytes()
		{
			// A fresh empty buffer each run, so bytes from an earlier read are never parsed twice.
			data_archive = new byte[0];

			int period = 300;
			int totalTime = 12 * 100;

			int timeWithoutAnswer = 0;
			int totalBytesReceived = 0;

			// Example: if the last bytes arrive and the port then stays silent, four sleeps of 300
			// ms reach 1200 and the loop ends.
			while (timeWithoutAnswer < totalTime)
			{
				while (classes.Communication.Port.BytesToRead > 0)
				{
					try
					{
						int bytesReceived = classes.Communication.Port.BytesToRead;
						totalBytesReceived += bytesReceived;
						byte[] newbytes = new byte[bytesReceived];
						classes.Communication.Port.Read(newbytes, 0, bytesReceived);
						// Grows the buffer by the chunk size and copies the chunk to its end,
						// keeping all bytes in arrival order.
						Array.Resize(ref data_archive, data_archive.Length + bytesReceived);
						Array.Copy(newbytes, 0, data_archive, data_archive.Length - bytesReceived, bytesReceived);
						timeWithoutAnswer = 0;
					}
					catch
					{
						readArchiveInProcess = false;
					}
				}
				Thread.Sleep(period);
				timeWithoutAnswer += period;
			}
			// The flag is cleared only after parsing, so a caller that sees it false can read a
			// complete recordsList.
			this.ParseRecords(data_archive);
			readArchiveInProcess = false;
		}

		// Коды событий (EventArchive) и статуса (по битам) - как в расшифровке eventsDescription / statusDescription
		private static readonly string[] EventCodes = { "A1", "A2", "A3", "OV", "ON", "OF", "CL", "PD", "DT", "CG", "CN", "CF", "CC", "25", "ST", "PN", "PF", "P1", "P2", "P3", "P4", "P5", "P6" };
		/// <summary>
		/// Bit i of a record's status word selects character i of this string; e.g. status 0b101
		/// yields characters 0 and 2.
		/// </summary>
		private const string StatusCodes = "ПКВБАФТОНСДWIЗ";

		/// <summary>
		/// Разбор байтов архива: запись - [rec_start][размер]...[CRC_XOR], CRC_XOR - XOR всех предыдущих байтов записи
		/// </summary>
		internal void ParseRecords(byte[] data)
		{
			// Scans byte by byte for a valid record: the second byte gives its size, and the last
			// byte must equal the XOR of all the bytes before it.
			int sizeNormal = Marshal.SizeOf(typeof(RecordNormal_t));
			int pos = 0;
			while (pos + 1 < data.Length)
			{
				int size = data[pos + 1];
				byte crc = 0;
				// The XOR stops at the buffer end, so a size byte pointing past the data cannot
				// index out of range here.
				for (int i = 0; i < size - 1 && pos + i < data.Length; i++) crc ^= data[pos + i];
				// The checks run in this order so data[pos + size - 1] is read only once the
				// record is known to fit; a rejected start advances by one byte to resync on the
				// next candidate.
				if (size < Marshal.SizeOf(typeof(RecordShort_t)) || pos + size > data.Length || crc != data[pos + size - 1])
				{
					pos++; // не начало записи - ищем следующее
					continue;
				}
				// Начало у всех записей общее; значения: в RecordAlarm_t - 4, в остальных полных - 6
				byte[] bytes = new byte[Math.Max(size, sizeNormal)];
				// The buffer is at least the size of RecordNormal_t and its tail stays zero, so
				// shorter records can still be cast to that struct.
				Array.Copy(data, pos, bytes, 0, size);
				RecordNormal_t rec = CastingHelper.CastToStruct<RecordNormal_t>(bytes);
				// The record size sets how many channel values are real: 6 for a full record, 4
				// for an alarm record, none for a short one, whose concentrations stay null.
				int valuesCount = size >= sizeNormal ? 6 : size >= Marshal.SizeOf(typeof(RecordAlarm_t)) ? 4 : 0;
				byte[] views = { rec.sView_1, rec.sView_2, rec.sView_3, rec.sView_4, rec.sView_5, rec.sView_6 };
				ushort[] values = { rec.Value_1, rec.Value_2, rec.Value_3, rec.Value_4, rec.Value_5, rec.Value_6 };
				string[] conc = new string[6];
				// Example: value 1234 with view 0x82 gives 2 decimals, "12.34", plus " A" because
				// bit 7 is set; the comma swap keeps a dot in comma-decimal locales.
				for (int i = 0; i < valuesCount; i++)
				{
					// view: младшие 4 бита - число знаков после точки, бит 7 - тревога
					conc[i] = (values[i] / Math.Pow(10, views[i] & 0x0F)).ToString("F" + (views[i] & 0x0F)).Replace(',', '.') + ((views[i] & 0x80) != 0 ? " A" : "");
				}
				// With no status bits set, the record shows "-".
				string status = "";
				for (int i = 0; i < StatusCodes.Length; i++)
					if ((rec.status & (1 << i)) != 0) status += StatusCodes[i];

				// Unknown event codes show the raw number; pressure is stored in hundredths, so
				// 10132 becomes "101.32".
				recordsList.Add(new ArchiveRecord
				{
					ID = rec.ID.ToString(),
					RecSize = size.ToString(),
					Event = rec.Event < EventCodes.Length ? EventCodes[rec.Event] : rec.Event.ToString(),
					DateTime = rec.date_time.FromUnixTimeSeconds().ToString("dd.MM.yyyy HH:mm:ss"),
					Status = status == "" ? "-" : status,
					Ch_1_Concentration = conc[0],
					Ch_2_Concentration = conc[1],
					Ch_3_Concentration = conc[2],
					Ch_4_Concentration = conc[3],
					Ch_5_Concentration = conc[4],
					Ch_6_Concentration = conc[5],
					Charge = rec.val_bat.ToString(),
					Temperature = rec.tempterature.ToString(),
					Pressure = (rec.pressure / 100.0).ToString("0.00").Replace(',', '.'),
				});
				// Counts only records that passed the size and XOR checks.
				recCounterTrue++;
				pos += size;
			}
		}

		public bool Archive_ReadingInProcess()
		{
			return readArchiveInProcess;
		}

		public List<ArchiveRecord> Archive_GetRecordsList()
		{

			// When no list exists, this creates one with 100 blank records whose fields are all
			// null; CreatePdf prints null fields as blank cells.
			if (recordsList == null)
			{
				recordsList = new List<ArchiveRecord>(70000);
				for (int i = 0; i < 100; i++)
				{
					ArchiveRecord newRec = new ArchiveRecord();
					recordsList.Add(newRec);
				}
				return recordsList;
			}
			else return recordsList;
		}

		private void CreatePdf(string filename)
		{
			// Placeholder row for a disabled sensor, built with the same widths (six columns of 10
			// and one of 13) as an enabled sensor's row.
			string empty = "--".PadRight(10, ' ') + "--".PadRight(10, ' ') + "--".PadRight(10, ' ') + "--".PadRight(10, ' ') + "--".PadRight(10, ' ') + "--".PadRight(10, ' ') + "--".PadRight(13, ' ') + '\r';

			string TableLine_ru = "+--------+----+---------------------+--------+";
			string TableCircuitDate_ru = "|        |    | ДД.ММ.ГГГГ чч:мм:сс |        |";
			string TableCircuitName_ru = "| Запись | Сб |       ДатаВремя     | Статус |";
			string TableCircuitDate_en = "|        |    | DD.MM.YYYY hh:mm:ss |        | ";
			string TableCircuitName_en = "| Record | EV |       DateTime      | Status | ";

			string dateTime_ru = string.Format("Файл сгенерирован {0}\r", DateTime.Now) +
				"конфигуратором ПГ ЭРИС 414-1 версии " + Program.Version + '\r' +
				string.Format("ПГ ЭРИС 414-1 Серийный номер: {0} Дата производства: {1:dd/MM/yyyy} Дата поверки: {2:dd/MM/yyyy} \r\r", DeviceInfo.SN.ToString(), DeviceInfo.ManufDate.FromUnixTimeSeconds(), DeviceInfo.VerifDate.FromUnixTimeSeconds()) +
				"          Газ       Ед.изм.   Диапазон  Порог 1   Порог 2   Порог 3   Корректировка\r";

			string dateTime_en = string.Format("Generated {0}\r", DateTime.Now) +
				"Configurator PG ZENTARIA 414-1 " + Program.Version + '\r' +
				string.Format("PG ZENTARIA 414-1 Serial number: {0} Production date: {1:dd/MM/yyyy} Verification date: {2:dd/MM/yyyy}\r\r", DeviceInfo.SN.ToString(), DeviceInfo.ManufDate.FromUnixTimeSeconds(), DeviceInfo.VerifDate.FromUnixTimeSeconds()) +
				"          GAS       UNITS     RANGE     Limit 1   Limit 2   Limit 3   Verification \r";

			// Each enabled sensor adds an 8-character column plus '|' to both header rows and
			// "--------+" to the rule line, so the table's width follows the enabled count.
			for (int i = 0; i < Sensors.Length; i++)
			{
				if (Sensors[i].IsEnabled)
					dateTime_ru += $"Сенсор {i + 1}: " + Sensors[i].GasFormula.PadRight(10, ' ') + Sensors[i].UnitsView.PadRight(10, ' ') +
						string.Format("{0:0}", Uint32ToFloat(Sensors[i].Registers.Range)).PadRight(10, ' ') +
						string.Format("{0:0}", Uint32ToFloat(Sensors[i].Registers.Limit_1)).PadRight(10, ' ') +
						string.Format("{0:0}", Uint32ToFloat(Sensors[i].Registers.Limit_2)).PadRight(10, ' ') +
						string.Format("{0:0}", Uint32ToFloat(Sensors[i].Registers.Limit_3)).PadRight(10, ' ') +
						Sensors[i].Registers.CalibDate.FromUnixTimeSeconds().ToString("dd/MM/yyyy").PadRight(13, ' ') + '\r';
				else
					dateTime_ru += $"Сенсор {i + 1}: " + empty;
				if (Sensors[i].IsEnabled)
					TableCircuitDate_ru += Sensors[i].UnitsView.PadRight(8, ' ') + '|';
				if (Sensors[i].IsEnabled)
					TableCircuitName_ru += Sensors[i].GasFormula.PadRight(8, ' ') + '|';
				if (Sensors[i].IsEnabled)
					dateTime_en += $"Sensor {i + 1}: " + Sensors[i].GasFormula.PadRight(10, ' ') + GetUnits_eng(Sensors[i].Registers.units_view).PadRight(10, ' ') +
						string.Format("{0:0}", Uint32ToFloat(Sensors[i].Registers.Range)).PadRight(10, ' ') +
						string.Format("{0:0}", Uint32ToFloat(Sensors[i].Registers.Limit_1)).PadRight(10, ' ') +
						string.Format("{0:0}", Uint32ToFloat(Sensors[i].Registers.Limit_2)).PadRight(10, ' ') +
						string.Format("{0:0}", Uint32ToFloat(Sensors[i].Registers.Limit_3)).PadRight(10, ' ') +
						Sensors[i].Registers.CalibDate.FromUnixTimeSeconds().ToString("dd/MM/yyyy").PadRight(13, ' ') + '\r';
				else
					dateTime_en += $"Sensor {i + 1}: " + empty;
				if (Sensors[i].IsEnabled)
					TableCircuitDate_en += GetUnits_eng(Sensors[i].Registers.units_view).PadRight(8, ' ') + '|';
				if (Sensors[i].IsEnabled)
					TableCircuitName_en += Sensors[i].GasFormula.PadRight(8, ' ') + '|';
				if (Sensors[i].IsEnabled)
					TableLine_ru += "--------+";
			}
			dateTime_ru += "\r";
			dateTime_en += "\r";
			// Fixed battery, temperature and pressure columns close both header rows after the
			// sensor columns.
			TableCircuitDate_ru += "  %  | °C   |  кПа   |";
			TableCircuitName_ru += " Акк |  Т   |  Давл  |";
			TableLine_ru += "-----+------+--------+";
			TableCircuitDate_en += "  %  | °C   |  kPa   |";
			TableCircuitName_en += " Bat |  T   |   P    |";

			string ParagraphEnd_Pef = "\rV   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V   V\r";
			// The document uses the Russian header and table rows.
			string dateTime = dateTime_ru;
			string TableCircuitDate = TableCircuitDate_ru;
			string TableCircuitName = TableCircuitName_ru;
			FileStream stream = null;
			try
			{
				float FontSize = 7.0F;
				// The font file is opened by a relative path, so it must be found from the working
				// folder.
				BaseFont baseFont1 = BaseFont.CreateFont(@"cour.ttf", BaseFont.IDENTITY_H, true);
				Font baseFontBlack = new Font(baseFont1, FontSize, Font.NORMAL, BaseColor.BLACK);
				Font baseFontBlack_forBars = new Font(baseFont1, FontSize, Font.NORMAL, BaseColor.BLACK);
				Font baseFontRed_forComments = new Font(baseFont1, FontSize, Font.BOLD, BaseColor.RED);
				Font baseFontBlack_signature = new Font(baseFont1, 5f, Font.BOLD, BaseColor.BLACK);
				Document document = new Document(PageSize.A4, 60f, 15f, 15f, 15f);
				PdfWriter writer = PdfWriter.GetInstance(document, stream = new FileStream(filename, FileMode.Create));
				Paragraph paragraph1 = new Paragraph("");
				paragraph1.SetLeading(0f, 0f);
				paragraph1.Alignment = 0;
				paragraph1.SpacingBefore = 10f;
				paragraph1.SpacingAfter = 10f;
				Chunk chunk = new Chunk(dateTime, baseFontBlack_forBars);
				chunk.setLineHeight(FontSize);
				paragraph1.Add(chunk);

				Paragraph blankLines = new Paragraph("");
				blankLines.SetLeading(0f, 0f);
				blankLines.Alignment = 0;
				Paragraph timeCommentsLine = new Paragraph("");
				timeCommentsLine.SetLeading(0f, 0f);
				timeCommentsLine.Alignment = 2;
				document.Open();

				document.Add(new Paragraph(paragraph1));				
				Chunk blueSpace_chunk = new Chunk("", baseFontBlack);
				Chunk blackData_chunk = new Chunk("", baseFontBlack);
				Chunk blackBars_chunk = new Chunk("", baseFontBlack_forBars);
				blueSpace_chunk.setLineHeight(FontSize);
				blackBars_chunk.setLineHeight(FontSize);
				blackData_chunk.setLineHeight(FontSize);
				
				// This chunk holds the rule, name, unit and rule lines, and is added again after
				// every page break to repeat the table header.
				blackBars_chunk.Append(TableLine_ru + '\r');
				blackBars_chunk.Append(TableCircuitName + '\r');
				blackBars_chunk.Append(TableCircuitDate + '\r');
				blackBars_chunk.Append(TableLine_ru + '\r');
				blankLines.Add(blackBars_chunk);
				document.Add(new Paragraph(blankLines));

				// Each blank filler has the same width as a filled cell of its column (e.g. " " +
				// 6-digit ID + " |" is 9 characters), so rows with null fields stay aligned.
				string Event_Phrase = "        |";
				string Status_Phrase = "    |";
				string DateTime_Phrase = "                     |";
				string TechPhrase = "        |";
				string BattChargePhrase = "     | ";
				string TPhrase = "     |";
				string GasConc = "         ";
				// The first page starts with 22 lines used by the header block; each record adds
				// one.
				int counter = 22;
				Chunk red_alarm_Chunk = new Chunk("", baseFontRed_forComments);
				red_alarm_Chunk.setLineHeight(FontSize);
				Chunk black_data_Chunk = new Chunk("", baseFontBlack);
				black_data_Chunk.setLineHeight(FontSize);

				// Example: 300 records give (300 - 93) / 105 + 2 = 1 + 2 = 3; integer division
				// truncates toward zero, so any count under 198 gives 2.
				int newNumPage = (recordsList.Count - 93) / 105 + 2;
				int Page = 1;
				// recNum is a field, so Archive_GetSavedRecordsNumber can report progress from
				// another thread while rows are written.
				recNum = 0;
				while (recNum < recordsList.Count)
				{
					blankLines = new Paragraph("");
					blankLines.SetLeading(0f, 0f);
					blankLines.Alignment = 0;
					string dataLine = "|";
					if (recordsList[recNum].ID == null)
					{
						dataLine += Event_Phrase;
					}
					else
					{
						dataLine = dataLine + ' ' + recordsList[recNum].ID.PadLeft(6, ' ') + " |";
					}
					if (recordsList[recNum].Event == null)
					{
						dataLine += Status_Phrase;
					}
					else
					{
						dataLine = dataLine + ' ' + recordsList[recNum].Event.PadLeft(2, ' ') + " |";
					}
					if (recordsList[recNum].DateTime == null)
					{
						dataLine += DateTime_Phrase;
					}
					else
					{
						dataLine = dataLine + ' ' + recordsList[recNum].DateTime + " |";
					}
					if (recordsList[recNum].Status == null)
					{
						dataLine += TechPhrase;
					}
					else
					{
						dataLine = dataLine + ' ' + recordsList[recNum].Status.PadRight(6, ' ') + " |";
					}
					// Every chunk in a row but the last has no line break, so they all print on
					// one line.
					blueSpace_chunk = new Chunk(dataLine, baseFontBlack);
					blueSpace_chunk.setLineHeight(FontSize);
					blankLines.Add(blueSpace_chunk);

					dataLine = "";
					// Copies of black_data_Chunk start with empty text, because that template is
					// never appended to, and keep its font and line height.
					blueSpace_chunk = new Chunk(black_data_Chunk);
					string[] concStrings = new string[6]
					{
						recordsList[recNum].Ch_1_Concentration,
						recordsList[recNum].Ch_2_Concentration,
						recordsList[recNum].Ch_3_Concentration,
						recordsList[recNum].Ch_4_Concentration,
						recordsList[recNum].Ch_5_Concentration,
						recordsList[recNum].Ch_6_Concentration
					};
					// Only enabled sensors get a cell, matching the header columns; Sensors must
					// hold at least six entries.
					for (int j = 0; j < concStrings.Length; j++)
					{
						if (Sensors[j].IsEnabled)
						{
							if (concStrings[j] == null)
							{
								dataLine += GasConc;
							}
							else
							{
								// Values flagged " A" by ParseRecords are drawn in the bold red
								// font; digits never contain "A".
								if (concStrings[j].Contains("A"))
								{
									blueSpace_chunk = new Chunk(red_alarm_Chunk);
								}
								else
								{
									blueSpace_chunk = new Chunk(black_data_Chunk);
								}
								dataLine += concStrings[j].PadLeft(8, ' ');
							}
							blueSpace_chunk.Append(dataLine);
							blankLines.Add(blueSpace_chunk);
							// The separator goes in its own black chunk so only the value itself
							// takes the alarm colour.
							blueSpace_chunk = new Chunk(black_data_Chunk);
							blueSpace_chunk.Append("|");
							blankLines.Add(blueSpace_chunk);
							dataLine = "";
							blueSpace_chunk = new Chunk(black_data_Chunk);
						}
					}

					dataLine = dataLine ?? "";
					if (recordsList[recNum].Charge == null)
					{
						dataLine += BattChargePhrase;
					}
					else
					{
						dataLine = dataLine + ' ' + recordsList[recNum].Charge.PadLeft(3, ' ') + " |";
					}
					if (recordsList[recNum].Temperature == null)
					{
						dataLine += TPhrase;
					}
					else
					{
						dataLine = dataLine + ' ' + recordsList[recNum].Temperature.PadLeft(4, ' ') + " |";
					}
					if (recordsList[recNum].Pressure == null)
					{
						dataLine += TechPhrase;
					}
					else
					{
						dataLine = dataLine + ' ' + recordsList[recNum].Pressure.PadLeft(6, ' ') + " |";
					}
					blueSpace_chunk = new Chunk(black_data_Chunk);
					// The trailing line break ends this record's line.
					blueSpace_chunk.Append(dataLine + '\r');
					blankLines.Add(blueSpace_chunk);
					counter++;
					// After 110 lines a footer marker, a page break, a page caption and the
					// repeated table header are appended to this record's paragraph, and the count
					// restarts at 5 for the new page's header lines.
					if (counter >= 110)
					{
						blackData_chunk = new Chunk("", baseFontBlack);
						blackData_chunk.setLineHeight(FontSize);
						blackData_chunk.Append(ParagraphEnd_Pef);
						blankLines.Add(blackData_chunk);
						Page++;
						blackData_chunk = new Chunk("", baseFontBlack);
						blackData_chunk.Append("Отчёт от " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + ". Страница " + Page + " из " + newNumPage + '\r');
						blankLines.Add(Chunk.NEXTPAGE);
						blankLines.Add(blackData_chunk);
						blankLines.Add(blackBars_chunk);
						counter = 5;
					}
					document.Add(new Paragraph(blankLines));
					recNum++;
				}

				// A closing rule line ends the table after the last record.
				blackBars_chunk = new Chunk(TableLine_ru + '\r', baseFontBlack);
				blackBars_chunk.setLineHeight(FontSize);
				blankLines = new Paragraph("");
				blankLines.SetLeading(0f, 0f);
				blankLines.Alignment = 0;
				blankLines.Add(blackBars_chunk);
				document.Add(new Paragraph(blankLines));

				Paragraph paragraph2 = new Paragraph("");
				paragraph2.SetLeading(0f, 0f);
				paragraph2.Alignment = 0;
				paragraph2.SpacingBefore = 10f;
				paragraph2.SpacingAfter = 10f;
				// The event and status legend always starts on a page of its own.
				paragraph2.Add(Chunk.NEXTPAGE);
				Chunk chunk2 = new Chunk(eventsAndStatusDescription, baseFontBlack_forBars);
				chunk2.setLineHeight(FontSize);
				paragraph2.Add(chunk2);
				document.Add(new Paragraph(paragraph2));
				// Closing the document writes the PDF to the file stream.
				document.Close();

				SavingPdfInProcess = false;
			}
			catch (Exception e)
			{
				// On failure the stream is closed, and the exception is kept for the caller, who
				// should check SavePdfError once the in-process flag clears.
				stream?.Close();
				SavePdfError = e;
				SavingPdfInProcess = false;
			}
		}
		public void Archive_SavePdf(string filename)
		{
			// Both flags are set before the thread starts, so a poll right after this call already
			// sees the save as running.
			SavingPdfInProcess = true;
			SavePdfError = null;
			recNum = 0;
			Thread thread = new Thread(() => CreatePdf(filename));
			thread.Start();
		}
		public bool Archive_SavePdfInProcess()
		{
			return SavingPdfInProcess;
		}
		public int Archive_GetSavedRecordsNumber()
		{
			return recNum;
		}
		public void Archive_ClearRecordsList()
		{
			this.recordsList.Clear();
		}


		public int Archive_WritePeriod(ushort period)
		{
			// Each register write in this class is preceded by an unlock; an unlock error is
			// returned before anything is written.
			int err = UnlockRegisters();
			if (err != 0) return err;
			return classes.Communication.ModbusRTU.WriteRegister(RegAddr_Period, period);
		}

		public int Archive_DeltaAndPeriod(SensorNumber SensorNum, float delta, ushort period)
		{
			int err = UnlockRegisters();
			if (err != 0) return err;

			// The addresses of sensor n are the base addresses plus n times RegAddr_Sensor_1, one
			// register block per sensor.
			ushort address_delta = (ushort)(RegAddr_Delta + (ushort)(RegAddr_Sensor_1 * (ushort)SensorNum));
			ushort address_deltaPeriod = (ushort)(RegAddr_DeltaPeriod + (ushort)(RegAddr_Sensor_1 * (ushort)SensorNum));
			uint deltaUint = FloatToUint32(delta);
			err = classes.Communication.ModbusRTU.WriteRegister_32(address_delta, deltaUint);
			if (err != 0) return err;

			// Unlocks again before the second write, as before every write in this class.
			err = UnlockRegisters();
			if (err != 0) return err;

			return err == 0 ? classes.Communication.ModbusRTU.WriteRegister(address_deltaPeriod, period) : err;

		}
	}
}
