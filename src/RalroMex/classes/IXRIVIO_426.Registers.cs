/*
 * Declares register maps for a device's general, dynamic and per-sensor blocks, plus a wrapper
 * that pairs a sensor block with text and coefficient tables. Fields follow register order, a
 * 16-bit field taking one register and a 32-bit field two. The general and dynamic blocks hold
 * only 2- and 4-byte fields, so under their packing a field's byte offset is twice its register
 * index.
 */
namespace RalroMex
{
    using System;
    using System.Runtime.InteropServices;

    public partial class IXRIVIO_426
    {
        // Регистры General 0x0000
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct Registers_General
        {
            /// <summary>
            /// Pack = 2 aligns the 32-bit SN on byte 2, right after ID, so no gap opens anywhere in
            /// this block.
            /// </summary>
            public UInt16 ID;                       //0
            public UInt32 SN;                       //1-2
            public UInt16 MB_vers;                  //3
            public UInt16 HW_vers;                  //4
            public UInt16 BL_vers;                  //5
            public UInt16 FW_vers;                  //6
            public UInt16 MB_addr;                  //7
            public UInt16 Status;                   //8
            public UInt16 Cmd;                      //9
            /// <summary>
            /// Register 10, so the 32-bit TimeWork starts at byte 20 and ends at byte 23.
            /// </summary>
            public UInt32 TimeWork;                 //10-11
            public UInt32 ManufDate;                //12-13
            public UInt16 Password_admin;           //14
            public UInt16 Password_service;         //15
            public UInt16 Type_LCD;                 //16
            public UInt16 Time_Lock_Key;            //17
            public UInt16 Switchable;               //18
            public UInt32 TimeSet;                  //19-20
            public UInt32 VerifDate;                //21-22
            public UInt32 LastRecNumber;            //23-24
            public UInt16 StartRecord;              //25
            public UInt16 CountRecord;              //26
            public UInt16 Period;                   //27
            public UInt16 NewRecords;               //28
            public UInt16 AccessLevel;              //29
            public UInt16 BatteryLevels;            //30
            /// <summary>
            /// Register 31 is the last, so the struct spans 32 registers, 64 bytes.
            /// </summary>
            public UInt16 VerifPeriod;              //31
        }

        

        //Регистры Dynamic //0x0200
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Registers_Dynamic
        {
            /// <summary>
            /// ADC and concentration pairs repeat for six channels, three registers each, so ADC_n
            /// sits at register 3(n-1): ADC_3 is register 6, byte 12, and Concentration_3 takes
            /// registers 7 and 8.
            /// </summary>
            public Int16 ADC_1;                     //0
            public UInt32 Concentration_1;          //1-2
            public Int16 ADC_2;                     //3
            public UInt32 Concentration_2;          //4-5
            public Int16 ADC_3;                     //6
            public UInt32 Concentration_3;          //7-8
            public Int16 ADC_4;                     //9
            public UInt32 Concentration_4;          //10-11
            public Int16 ADC_5;                     //12
            public UInt32 Concentration_5;          //13-14
            public Int16 ADC_6;                     //15
            public UInt32 Concentration_6;          //16-17
            public UInt16 Status;                   //18
            public Int16 Temperature;               //19
            public UInt32 UnixTime;                 //20-21
            public UInt16 BitState;                 //22
            public UInt16 AccessLevel;              //23
            /// <summary>
            /// ErrorsHard and BAT_Voltage are signed, unlike the status words around them.
            /// </summary>
            public Int16 ErrorsHard;                //24
            public UInt16 BAT_Percent;              //25
            public Int16 BAT_Voltage;               //26
            public UInt16 Status1;                  //27
            public UInt16 Status2;                  //28
            public UInt16 Status3;                  //29
            /// <summary>
            /// Register 30 is the last, so the struct is 31 registers, 62 bytes, with no padding
            /// under Pack = 1.
            /// </summary>
            public UInt16 Switchable;               //30
        }
        //Регистры сенсоров
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Registers_Sensor
        {
            public UInt16 Type;                   //0
            /// <summary>
            /// Ten separate char fields keep the gas formula inline in the struct; a char[] field
            /// would hold only a reference to an array outside it.
            /// </summary>
            public char GasFormula_0;             //1
            public char GasFormula_1;             //2
            public char GasFormula_2;             //3
            public char GasFormula_3;             //4
            public char GasFormula_4;             //5
            public char GasFormula_5;             //6
            public char GasFormula_6;             //7
            public char GasFormula_7;             //8
            public char GasFormula_8;             //9
            public char GasFormula_9;             //A
            /// <summary>
            /// adc, adc_zero and adc_span are signed 16-bit values, while gain and the units and
            /// discr fields are unsigned.
            /// </summary>
            public Int16 adc;                     //B
            public Int16 adc_zero;                //C
            public Int16 adc_span;                //D
            public UInt16 gain;                   //E
            public UInt16 units_meas;             //F
            public UInt16 units_view;             //10
            public UInt16 discr_meas;             //11
            public UInt16 discr_view;             //12
            public UInt32 calibConc;              //13-14
            public UInt32 Range;                  //15-16
            public UInt32 DeadZone;               //17-18
            public UInt32 MolarMass;              //19-20
            /// <summary>
            /// Limit, Hysteresis and Signaling repeat as three groups, each a 32-bit limit, a
            /// 32-bit hysteresis and a 16-bit signaling word.
            /// </summary>
            public UInt32 Limit_1;                //21-22
            public UInt32 Hysteresis_1;           //23-24
            public UInt16 Signaling_1;            //25
            public UInt32 Limit_2;                //26-27
            public UInt32 Hysteresis_2;           //28-29
            public UInt16 Signaling_2;            //30
            public UInt32 Limit_3;                //31-32
            public UInt32 Hysteresis_3;           //33-34
            public UInt16 Signaling_3;            //35
            public UInt32 Concentration;          //36-37
            public UInt32 ex;                     //38-39
            public UInt16 Mes_PID;                //3A
            public UInt16 Per_PID;                //3B
            public UInt16 TH_TC;                  //3C
            public UInt16 LMP1;                   //3D
            public UInt16 LMP2;                   //3E
            public UInt16 Time_Warming;           //3F
            public UInt32 CalibDate;              //40-41
            public UInt16 CalibPeriod;            //42
            public UInt32 Delta;                  //43-44
            public UInt16 DeltaPeriod;            //45
        }

        //Остальные структуры
        public struct SensorStruct_t
        {
            /// <summary>
            /// Holds the raw register block by value; the strings and arrays beside it are
            /// references, so this struct has no fixed byte image of its own.
            /// </summary>
            public Registers_Sensor Registers;
            public String GasFormula;
            public String UnitsView;
            public String UnitsMeas;
            public Boolean IsEnabled;
            /// <summary>
            /// Copying the struct copies these array references, so both copies share the same
            /// arrays; default(SensorStruct_t) leaves the strings and arrays null.
            /// </summary>
            public UInt16[] CoefTableLinear_arr;
            public UInt16[] CoefTableCorr_arr;
        }


    }
}
