/*
 * Describes the byte layout of archive records and the event codes they carry. Five record structs
 * share one 17-byte header, rec_start through val_bat. They then add status words, view bytes,
 * values, ADC readings, STEL and TWA figures in growing sets, and each ends with a one-byte
 * CRC_XOR. Sequential layout with Pack = 1 places fields back to back without padding, so a
 * record's marshaled size is the sum of its field sizes.
 */
namespace RalroMex
{
    using System;
    using System.Runtime.InteropServices;

    public partial class IXRIVIO_426
    {
        /// <summary>
        /// Codes run from 0 to 22 without gaps, so each one fits the one-byte Event field of the
        /// records below.
        /// </summary>
        public enum EventArchive
        {
            EVENT_ALARM1 = 0,
            EVENT_ALARM2 = 1,
            EVENT_ALARM3 = 2,
            EVENT_OVERAGE = 3,
            EVENT_PWR_ON = 4,
            EVENT_PWR_OFF = 5,
            EVENT_CALIBR = 6,
            EVENT_PERIOD = 7,
            EVENT_DELTA = 8,
            EVENT_CONFIG = 9,
            EVENT_CHARGE_ON = 10,
            EVENT_CHARGE_OFF = 11,
            EVENT_CHARGE_COMPLETE = 12,
            EVENT_25_CHARGE = 13,
            EVENT_SET_TIME = 14,
            EVENT_PUMP_ON = 15,
            EVENT_PUMP_OFF = 16,
            EVENT_PUMP_ERR_WATER = 17,
            EVENT_PUMP_ERROR = 18,
            EVENT_PUMP_ERR_DISCONNECT = 19,
            EVENT_PUMP_ERR_BLOCK = 20,
            EVENT_PUMP_ERR_DELETE = 21,
            EVENT_PUMP_FLOW_OK = 22
        };

        /// <summary>
        /// Groups a value, STEL, TWA and view byte, and is embedded as ValueD in RecordFull_t. It
        /// carries no StructLayout attribute, so it keeps default packing rather than Pack = 1; its
        /// fields sum to 7 bytes.
        /// </summary>
        public struct ArchiveSensor_t
        {
            public UInt16 VALUE;
            public UInt16 STEL;
            public UInt16 TWA;
            public Byte view;
        };


        //Структура события подтвержденного Alarm
        [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
        public struct RecordAlarm_t
        {
            /// <summary>
            /// Under Pack = 1 the header's byte offsets are rec_start 0, sizeOfRecord 1, ID 2 to 5,
            /// Event 6, date_time 7 to 10, status 11 and 12, tempterature 13, pressure 14 and 15
            /// and val_bat 16, the same in every record struct here.
            /// </summary>
            public Byte rec_start;      //0
            public Byte sizeOfRecord;   //1
            public UInt32 ID;           //2-3
            public Byte Event;          //4
            public UInt32 date_time;    //5-6
            public UInt16 status;       //7
            /// <summary>
            /// Signed byte holding -128 to 127, so a raw 0xFF reads as -1.
            /// </summary>
            public SByte tempterature;  //8
            public UInt16 pressure;     //9
            public Byte val_bat;        //A

            /// <summary>
            /// STATUS1 and STATUS2 take bytes 17 to 20, and the six view bytes follow at 21 to 26.
            /// </summary>
            public UInt16 STATUS1;      //B
            public UInt16 STATUS2;      //C

            public Byte sView_1;        //D	1 байт
            public Byte sView_2;        //E	1 байт
            public Byte sView_3;        //F	1 байт
            public Byte sView_4;        //10	1 байт
            public Byte sView_5;        //11	1 байт
            public Byte sView_6;        //12	1 байт

            /// <summary>
            /// Only four values here, at bytes 27 to 34, where the other sensor records carry six.
            /// </summary>
            public UInt16 Value_1;      //13	2 байта
            public UInt16 Value_2;      //14	2 байта
            public UInt16 Value_3;      //15	2 байта
            public UInt16 Value_4;      //16	2 байта
            /// <summary>
            /// Byte 35, making the record 36 bytes: 17 header, 4 status, 6 view, 8 value and 1
            /// check byte.
            /// </summary>
            public Byte CRC_XOR;        //17	1 байт
        }

        //Структура события неподтвержденного Alarm
        [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
        public struct RecordNormal_t
        {
            /// <summary>
            /// The header and the fields up to Value_4 match RecordAlarm_t byte for byte.
            /// </summary>
            public Byte rec_start;      //0
            public Byte sizeOfRecord;   //1
            public UInt32 ID;           //2-3
            public Byte Event;          //4
            public UInt32 date_time;    //5-6
            public UInt16 status;       //7
            public SByte tempterature;  //8
            public UInt16 pressure;     //9
            public Byte val_bat;        //A

            public UInt16 STATUS1;      //B
            public UInt16 STATUS2;      //C

            public Byte sView_1;        //D	1 байт
            public Byte sView_2;        //E	1 байт
            public Byte sView_3;        //F	1 байт
            public Byte sView_4;        //10	1 байт
            public Byte sView_5;        //11	1 байт
            public Byte sView_6;        //12	1 байт

            public UInt16 Value_1;      //13	2 байта
            public UInt16 Value_2;      //14	2 байта
            public UInt16 Value_3;      //15	2 байта
            public UInt16 Value_4;      //16	2 байта
            /// <summary>
            /// Value_5 and Value_6 add four bytes over RecordAlarm_t, moving CRC_XOR to byte 39 and
            /// the record to 40 bytes.
            /// </summary>
            public UInt16 Value_5;      //17	2 байта
            public UInt16 Value_6;      //18	2 байта
            public Byte CRC_XOR;        //19	1 байт
        }

        //Структура для события подтвержденного Alarm с АЦП
        [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
        public struct RecordWithADC_t
        {
            /// <summary>
            /// Every field up to Value_6 matches RecordNormal_t, filling bytes 0 to 38.
            /// </summary>
            public Byte rec_start;      //0
            public Byte sizeOfRecord;   //1
            public UInt32 ID;           //2-3
            public Byte Event;          //4
            public UInt32 date_time;    //5-6
            public UInt16 status;       //7
            public SByte tempterature;  //8
            public UInt16 pressure;     //9
            public Byte val_bat;        //A

            public UInt16 STATUS1;      //B
            public UInt16 STATUS2;      //C

            public Byte sView_1;        //D	1 байт
            public Byte sView_2;        //E	1 байт
            public Byte sView_3;        //F	1 байт
            public Byte sView_4;        //10	1 байт
            public Byte sView_5;        //11	1 байт
            public Byte sView_6;        //12	1 байт

            public UInt16 Value_1;      //13	2 байта
            public UInt16 Value_2;      //14	2 байта
            public UInt16 Value_3;      //15	2 байта
            public UInt16 Value_4;      //16	2 байта
            public UInt16 Value_5;      //17	2 байта
            public UInt16 Value_6;      //18	2 байта

            /// <summary>
            /// Signed 16-bit readings at bytes 39 to 50, so a negative raw value keeps its sign.
            /// </summary>
            public Int16 adc_1;         //19	2 байта
            public Int16 adc_2;         //1A	2 байта
            public Int16 adc_3;         //1B	2 байта
            public Int16 adc_4;         //1C	2 байта
            public Int16 adc_5;         //1D	2 байта
            public Int16 adc_6;         //1E	2 байта

            /// <summary>
            /// Byte 51, giving a 52-byte record.
            /// </summary>
            public Byte CRC_XOR;        //1F	1 байт
        }

        //Структура для события неподтвержденного Alarm с АЦП
        [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
        public struct RecordShort_t
        {
            public Byte rec_start;      //0
            public Byte sizeOfRecord;   //1
            public UInt32 ID;           //2-3
            public Byte Event;          //4
            public UInt32 date_time;    //5-6
            public UInt16 status;       //7
            public SByte tempterature;  //8
            public UInt16 pressure;     //9
            public Byte val_bat;        //A

            /// <summary>
            /// Header only: CRC_XOR follows val_bat at byte 17, so this record is 18 bytes, the
            /// smallest of the five.
            /// </summary>
            public Byte CRC_XOR;        //B	1 байт
        }

        //Структура для события с максимальным количеством информации
        [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
        public struct RecordFull_t
        {
            /// <summary>
            /// Up to adc_6 this struct matches RecordWithADC_t, ending at byte 50.
            /// </summary>
            public Byte rec_start;      //0
            public Byte sizeOfRecord;   //1
            public UInt32 ID;           //2-3
            public Byte Event;          //4
            public UInt32 date_time;    //5-6
            public UInt16 status;       //7
            public SByte tempterature;  //8
            public UInt16 pressure;     //9
            public Byte val_bat;        //A

            public UInt16 STATUS1;      //B
            public UInt16 STATUS2;      //C

            public Byte sView_1;        //D	1 байт
            public Byte sView_2;        //E	1 байт
            public Byte sView_3;        //F	1 байт
            public Byte sView_4;        //10	1 байт
            public Byte sView_5;        //11	1 байт
            public Byte sView_6;        //12	1 байт

            public UInt16 Value_1;      //13	2 байта
            public UInt16 Value_2;      //14	2 байта
            public UInt16 Value_3;      //15	2 байта
            public UInt16 Value_4;      //16	2 байта
            public UInt16 Value_5;      //17	2 байта
            public UInt16 Value_6;      //18	2 байта

            public Int16 adc_1;         //19	2 байта
            public Int16 adc_2;         //1A	2 байта
            public Int16 adc_3;         //1B	2 байта
            public Int16 adc_4;         //1C	2 байта
            public Int16 adc_5;         //1D	2 байта
            public Int16 adc_6;         //1E	2 байта

            /// <summary>
            /// stel_1 to stel_6 take bytes 51 to 62.
            /// </summary>
            public UInt16 stel_1;       //1F	2 байта
            public UInt16 stel_2;       //20	2 байта
            public UInt16 stel_3;       //21	2 байта
            public UInt16 stel_4;       //22	2 байта
            public UInt16 stel_5;       //23	2 байта
            public UInt16 stel_6;       //24	2 байта

            /// <summary>
            /// twa_1 to twa_6 take bytes 63 to 74.
            /// </summary>
            public UInt16 twa_1;        //25	2 байта
            public UInt16 twa_2;        //26	2 байта
            public UInt16 twa_3;        //27	2 байта
            public UInt16 twa_4;        //28	2 байта
            public UInt16 twa_5;        //29	2 байта
            public UInt16 twa_6;        //2A	2 байта

            /// <summary>
            /// Starts at byte 75; because ArchiveSensor_t keeps its own packing, the room it takes
            /// here is what Marshal.SizeOf reports for it, and LevelLoRA and CRC_XOR follow that.
            /// </summary>
            public ArchiveSensor_t ValueD;      //2B

            public Byte LevelLoRA;      //34
            /// <summary>
            /// Last field, as in every record struct here, so with Pack = 1 its offset is the
            /// record's marshaled size minus one.
            /// </summary>
            public Byte CRC_XOR;        //35	1 байт
        }
    }
}
