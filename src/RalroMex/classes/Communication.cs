/*
 * Drives one shared SerialPort for two kinds of exchange: AT commands, whose whole reply is
 * collected into Buffer and Buffer_str, and Modbus RTU requests, which are framed with a CRC and
 * read back to a fixed length. Both kinds lock on the port object so that exchanges from different
 * threads don't interleave. Both discard pending input before writing, so stale bytes from an
 * earlier exchange are not taken as the reply. OpenPort must succeed first; otherwise every
 * exchange returns ERR_TX without writing. Error codes come from IXRIVIO_426, and the text of the
 * last caught exception is left in Error.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace RalroMex.classes
{
    /// <summary>
    /// Связь с устройством через последовательный порт: Modbus RTU и AT-команды адаптера
    /// </summary>
    public static class Communication
    {
        /// <summary>
        /// Порт - один на всё время работы программы
        /// </summary>
        public static SerialPort Port = new SerialPort();
        /// <summary>
        /// Holds the message of the last caught exception; only a successful OpenPort clears it.
        /// </summary>
        public static string Error = "";

        // Ответ адаптера на последнюю AT-команду
        public static byte[] Buffer = new byte[0];
        public static string Buffer_str = "";

        /// <summary>
        /// Открыть порт
        /// </summary>
        /// <returns>0 - если успех, -2 - ошибка (текст в Error)</returns>
        public static int OpenPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            try
            {
                // Closing first lets the port be reopened with new settings, because SerialPort
                // refuses a PortName change while it is open.
                if (Port.IsOpen) Port.Close();
                Port.PortName = portName;
                Port.BaudRate = baudRate;
                Port.Parity = parity;
                Port.DataBits = dataBits;
                Port.StopBits = stopBits;
                // These timeouts bound each Read in Transaction: after 500 ms without a byte it
                // throws TimeoutException. They also bound the wait for the first reply byte in
                // Tranceive.
                Port.ReadTimeout = 500;
                Port.WriteTimeout = 500;
                Port.Open();
                Error = "";
                return IXRIVIO_426.ERR_NONE;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return IXRIVIO_426.ERR_NO_RESPONSE;
            }
        }

        public static void ClosePort()
        {
            // Every exception from Close is swallowed, so closing a lost or already closed port
            // does not throw.
            try { Port.Close(); } catch { }
        }

        /// <summary>
        /// Отправить данные (AT-команду адаптеру) и принять ответ в Buffer и Buffer_str
        /// </summary>
        /// <returns>0 - если ответ получен, иначе код ошибки</returns>
        public static int Tranceive(ref byte[] data, int length)
        {
            // The buffers are cleared before anything else, so after a failure they hold an empty
            // reply instead of the previous one.
            Buffer = new byte[0];
            Buffer_str = "";
            if (!Port.IsOpen) return IXRIVIO_426.ERR_TX;
            lock (Port)
            {
                try
                {
                    Port.DiscardInBuffer();
                    Port.Write(data, 0, length);
                    // Ждём начала ответа, затем паузу после него
                    int time = 0;
                    // Polls in 10 ms steps until the first byte arrives or ReadTimeout (500 ms)
                    // has passed.
                    while (Port.BytesToRead == 0 && time < Port.ReadTimeout)
                    {
                        Thread.Sleep(10);
                        time += 10;
                    }
                    int received;
                    // The reply counts as complete once no new byte arrives within 50 ms. A device
                    // that pauses longer mid-reply leaves the rest in the port, where the next
                    // DiscardInBuffer drops it.
                    do
                    {
                        received = Port.BytesToRead;
                        Thread.Sleep(50);
                    } while (Port.BytesToRead != received);
                    Buffer = new byte[received];
                    if (received > 0) Port.Read(Buffer, 0, received);
                    Buffer_str = Encoding.ASCII.GetString(Buffer);
                    // No bytes at all after the wait gives ERR_NO_RESPONSE with an empty Buffer.
                    return received > 0 ? IXRIVIO_426.ERR_NONE : IXRIVIO_426.ERR_NO_RESPONSE;
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                    return IXRIVIO_426.ERR_TX;
                }
            }
        }

        /// <summary>
        /// Протокол Modbus RTU: кадр [адрес][функция][данные][CRC lo][CRC hi]
        /// </summary>
        public static class ModbusRTU
        {
            /// <summary>
            /// Адрес устройства для запросов без явного адреса (IXRIVIO_426.MB_ADDR)
            /// </summary>
            public static byte SlaveAddr = 1;

            public static int ReadRegister(ushort addr, out ushort val)
            {
                byte[] data;
                // Uses function 3 (read holding registers); on any error val is 0.
                int err = ReadRegisters(3, addr, 1, out data);
                val = err == 0 ? BitConverter.ToUInt16(data, 0) : (ushort)0;
                return err;
            }

            /// <summary>
            /// Чтение регистров: в data по 2 байта на регистр, младший байт первым
            /// </summary>
            public static int ReadRegisters(byte fc, ushort addr, ushort count, out byte[] data)
            {
                data = new byte[0];
                byte[] reply;
                // The request carries the slave, the function, then the start address and the
                // count, each high byte first. The expected reply is address, function, byte
                // count, data and two CRC bytes, so 5 + 2·count bytes; for a count of 2 that is 9.
                int err = Transaction(new byte[] { SlaveAddr, fc, (byte)(addr >> 8), (byte)addr, (byte)(count >> 8), (byte)count }, 5 + 2 * count, out reply);
                if (err != 0) return err;
                data = new byte[2 * count];
                for (int i = 0; i < count; i++)
                {
                    // Modbus sends each register high byte first, and the swap lets BitConverter
                    // on a little-endian machine read it directly. For example, reply bytes 0x12
                    // 0x34 give data[0]=0x34 and data[1]=0x12, so ToUInt16 yields 0x1234.
                    data[2 * i] = reply[3 + 2 * i + 1];
                    data[2 * i + 1] = reply[3 + 2 * i];
                }
                return IXRIVIO_426.ERR_NONE;
            }

            public static int WriteRegister(ushort addr, ushort val)
            {
                byte[] reply;
                // Function 6 echoes the request back, so the reply is 8 bytes: six request bytes
                // plus the CRC.
                return Transaction(new byte[] { SlaveAddr, 6, (byte)(addr >> 8), (byte)addr, (byte)(val >> 8), (byte)val }, 8, out reply);
            }

            /// <summary>
            /// Запись 32-битного значения: старшее слово по адресу addr
            /// </summary>
            public static int WriteRegister_32(ushort addr, uint val)
            {
                // For example, 0x00012345 is sent as 0x0001 to addr and 0x2345 to addr+1.
                return WriteRegistersGroup(SlaveAddr, addr, 2, new ushort[] { (ushort)(val >> 16), (ushort)val });
            }

            public static int WriteRegistersGroup(byte slave, ushort start, ushort count, ushort[] data)
            {
                // A function 16 request has 7 header bytes (slave, function, start, count, byte
                // count) plus 2 per register, so data must hold at least count values. The 8-byte
                // reply echoes the slave, function, start and count, then the CRC.
                byte[] request = new byte[7 + 2 * count];
                request[0] = slave;
                request[1] = 16;
                request[2] = (byte)(start >> 8);
                request[3] = (byte)start;
                request[4] = (byte)(count >> 8);
                request[5] = (byte)count;
                request[6] = (byte)(2 * count);
                for (int i = 0; i < count; i++)
                {
                    request[7 + 2 * i] = (byte)(data[i] >> 8);
                    request[8 + 2 * i] = (byte)data[i];
                }
                byte[] reply;
                return Transaction(request, 8, out reply);
            }

            /// <summary>
            /// Отправить запрос и принять ровно replyLength байт ответа (то, что идёт следом, остаётся в порту)
            /// </summary>
            private static int Transaction(byte[] request, int replyLength, out byte[] reply)
            {
                reply = new byte[replyLength];
                if (!Port.IsOpen) return IXRIVIO_426.ERR_TX;
                lock (Port)
                {
                    try
                    {
                        // The CRC is appended low byte first, as Modbus RTU orders it.
                        ushort crc = CRC16(request, request.Length);
                        byte[] frame = new byte[request.Length + 2];
                        Array.Copy(request, frame, request.Length);
                        frame[request.Length] = (byte)crc;
                        frame[request.Length + 1] = (byte)(crc >> 8);
                        Port.DiscardInBuffer();
                        Port.Write(frame, 0, frame.Length);

                        int received = 0;
                        // Port.Read may return fewer bytes than asked, so the loop reads until
                        // replyLength bytes are in. Each Read waits at most ReadTimeout, and a
                        // timeout ends as ERR_NO_RESPONSE.
                        while (received < replyLength)
                        {
                            received += Port.Read(reply, received, replyLength - received);
                            // Ответ-исключение короче: [адрес][функция | 0x80][код][CRC]
                            if (received >= 2 && (reply[1] & 0x80) != 0) replyLength = 5;
                        }
                        // The CRC covers every byte before its own two and is compared low byte
                        // first. An exception reply with a correct CRC passes here, then fails the
                        // function match below and gives ERR_UNKNOWN.
                        if (CRC16(reply, replyLength - 2) != (ushort)(reply[replyLength - 2] | reply[replyLength - 1] << 8))
                            return IXRIVIO_426.ERR_CRC;
                        if (reply[0] != request[0] || reply[1] != request[1])
                            return IXRIVIO_426.ERR_UNKNOWN;
                        return IXRIVIO_426.ERR_NONE;
                    }
                    catch (TimeoutException)
                    {
                        return IXRIVIO_426.ERR_NO_RESPONSE;
                    }
                    catch (Exception ex)
                    {
                        Error = ex.Message;
                        return IXRIVIO_426.ERR_TX;
                    }
                }
            }

            private static ushort CRC16(byte[] data, int length)
            {
                // Modbus CRC-16: starts at 0xFFFF and shifts right once per bit, XOR-ing the
                // reflected polynomial 0xA001 whenever a 1 falls out.
                ushort crc = 0xFFFF;
                for (int i = 0; i < length; i++)
                {
                    crc ^= data[i];
                    for (int j = 0; j < 8; j++)
                        crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
                return crc;
            }
        }
    }
}
