/*
 * Drives one gas-detector device over Modbus RTU and keeps local copies of what it reads: a
 * dynamic block (concentrations, ADC values, status, time), a general device block, and six
 * per-sensor blocks with their coefficient tables. Each read method pulls a block of registers,
 * casts the bytes to a struct, and runs CastingHelper.Swap32 on the fields it lists.
 * Read_DynamicRegisters then fans the dynamic values out into Sensors and DeviceInfo. Most
 * configuration writes follow the same sequence: UnlockRegisters, the write, ClearNewRegValuesBit
 * (which sends back the cached BitState), then LockRegisters. The second half sends plain AT text
 * commands to a serial adapter through Communication.Tranceive and checks the text left in
 * Communication.Buffer_str.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

using RalroMex.classes;
using static RalroMex.classes.Communication;
using System.Linq;
using System.Windows;
using HtmlAgilityPack;
using System.Text;
using System.Runtime.InteropServices;

namespace RalroMex
{
    public partial class IXRIVIO_426
    {

        // ------------------------------------------------
        //  Variables
        // ------------------------------------------------
        public byte MB_ADDR { get => ModbusRTU.SlaveAddr; set => ModbusRTU.SlaveAddr = value; }

        /// <summary>
        /// Last snapshot of the dynamic register block, filled by Read_DynamicRegisters.
        /// ChangePassword reads the cached AccessLevel from it, and ClearNewRegValuesBit reads the
        /// cached BitState, so both act on whatever was read last.
        /// </summary>
        public Registers_Dynamic DynamicValues = new Registers_Dynamic();
        /// <summary>
        /// Local copy of the general register block. Read_DeviceInfo replaces it, and Read_ID,
        /// Mute, Autocorrection, ReadSwitchable and CopyDynamicValues update single fields in it.
        /// </summary>
        public Registers_General DeviceInfo = new Registers_General();
        /// <summary>
        /// Six entries, one per sensor, indexed by casting SensorNumber to int. Read_Sensor, the
        /// coefficient readers and CopyDynamicValues write into these entries in place.
        /// </summary>
        public SensorStruct_t[] Sensors = new SensorStruct_t[]
        {
            new SensorStruct_t(),
            new SensorStruct_t(),
            new SensorStruct_t(),
            new SensorStruct_t(),
            new SensorStruct_t(),
            new SensorStruct_t()
        };

        /// <summary>
        /// Read_ID compares the ID register it reads against this value to decide whether the
        /// expected device answered.
        /// </summary>
        private const ushort PG426_ID = 0x4105;
        /// <summary>
        /// Result codes returned by the int methods: zero means success and every error code is
        /// negative. Transport results from ModbusRTU are passed through as they are, next to these
        /// values.
        /// </summary>
        public const int ERR_NONE = 0;
        public const int ERR_TX = -1;
        public const int ERR_NO_RESPONSE = -2;
        public const int ERR_CRC = -3;
        public const int ERR_UNKNOWN = -4;
        public const int ERR_OVERFLOW = -5;
        public const int ERR_BUSY = -6;
        public const int ERR_ACCESS = -7;
        public const int ERR_FAILED = -8;

        /// <summary>
        /// Codes that only the calibration helpers use; Calibrate_Zero and Calibrate_Span return
        /// ERR_CALIB_TIMEOUT when polling runs out.
        /// </summary>
        public const int ERR_WRONG_SENS_NUMBER = -10;
        public const int ERR_CALIB_TIMEOUT = -11;

        //Флаги обновлений
        private string old_vers_main;
        private string new_vers_main;
        private string old_vers_sens;
        private string new_vers_sens;

        public bool UpdateNeeded;
        private int recCounterTrue;
        private ushort CountRec = 0;

        private bool readArchiveInProcess;
        private byte[] data_archive;


        //описание событий и статусов
        public readonly string eventsAndStatusDescription;
        public readonly string eventsAndStatusDescriptionCSV;

        private bool ENG;
        private int recNum;
        private bool SavingPdfInProcess;
        public Exception SavePdfError; // ошибка последнего сохранения PDF, null - файл сохранён
        private List<ArchiveRecord> recordsList;

        // ------------------------------------------------
        // Структуры для демо-режима
        // ------------------------------------------------

        public Registers_General Demo_DeviceInfo;
        public Registers_Dynamic Demo_DynamicRegs;
        public Registers_Sensor Demo_Sensor_1;
        public Registers_Sensor Demo_Sensor_2;
        public Registers_Sensor Demo_Sensor_3;
        public Registers_Sensor Demo_Sensor_4;
        public Registers_Sensor Demo_Sensor_5;
        public Registers_Sensor Demo_Sensor_6;



        // ------------------------------------------------
        //  Функции
        // ------------------------------------------------

        private static string GetUnits_rus(ushort units)
        {
            // Any unit value that no case matches leaves the empty string, so callers get ""
            // rather than a placeholder.
            string str = "";
            switch ((SensorUnits)units)
            {
                case SensorUnits.NONE: str = "-"; break;
                case SensorUnits.VOL: str = "%об.д."; break;
                case SensorUnits.PPM: str = "ppm"; break;
                case SensorUnits.PPB: str = "ppb"; break;
                case SensorUnits.MGM: str = "мг/м3"; break;
                case SensorUnits.LEL: str = "%НКПР"; break;
            }
            return str;
        }


        public static string GetUnits_eng(ushort units)
        {
            // Same mapping as GetUnits_rus with English labels; unmatched values also return "".
            string str = "";
            switch ((SensorUnits)units)
            {
                case SensorUnits.NONE: str = "-"; break;
                case SensorUnits.VOL: str = "%VOL"; break;
                case SensorUnits.PPM: str = "ppm"; break;
                case SensorUnits.PPB: str = "ppb"; break;
                case SensorUnits.MGM: str = "mg/m3"; break;
                case SensorUnits.LEL: str = "%LEL"; break;
            }
            return str;
        }

        
        /// <summary>
        /// Разблокировать регистры на запись
        /// </summary>
        /// <returns>0 - если успех, иначе код ошибки</returns>
        public int UnlockRegisters()
        {
            // Writes the allow-writing command to the command register. The write methods below
            // call this first and give up if it fails, so a failed unlock means nothing else is
            // sent.
            return ModbusRTU.WriteRegister(RegAddr_Cmd, CMD_AllowWriting);     
        }

        /// <summary>
        /// Закрыть регистры на запись
        /// </summary>
        /// <returns>0 - если успех, иначе код ошибки</returns>
        public int LockRegisters()
        {
            // Writing 0 to the command register closes writing again. Callers ignore the result of
            // this call, so a failed lock does not change their return value.
            return ModbusRTU.WriteRegister(RegAddr_Cmd, 0);
        }


        public int ResetDevice()
        {
            // Sends the reset command straight to the command register, without unlocking first.
            return ModbusRTU.WriteRegister(RegAddr_Cmd, CMD_Reset);
        }



        public int EnterPassword(ushort password)
        {
            // The password goes into the same register that ReadAccessLevel later reads the access
            // level from.
            int err = ModbusRTU.WriteRegister(RegAddr_AccessLevelPassword, password);
            // Entering password 0 also writes 0 to the command register, which is the same write
            // LockRegisters makes. That write runs only if the password write succeeded.
            if (err == 0 && password == 0)
                err = ModbusRTU.WriteRegister(RegAddr_Cmd, 0);
           
            // Runs even when the password write failed; its own result is discarded and only the
            // password-path error is returned.
            ClearNewRegValuesBit();
            return err;
        }


        /// <summary>
        /// Смена пароля
        /// </summary>
        public int ChangePassword(ushort newPassword)
        {
            // Uses the cached level, so ReadAccessLevel or Read_DynamicRegisters must have run
            // since the last login for this check to reflect the device.
            AccessLevels level = (AccessLevels)DynamicValues.AccessLevel;

            // User level may not change passwords and is refused before anything is sent. A level
            // that is not User, Admin or Service passes this check but writes nothing, and still
            // returns the unlock result of 0.
            if (level == AccessLevels._User) return ERR_ACCESS;

            int err = UnlockRegisters();
            if (err != 0) return err;

            // Each level writes only its own password register: Admin to RegAddr_PswrdAdmin,
            // Service to RegAddr_PswrdService.
            if (level == AccessLevels._Admin) {
                err = ModbusRTU.WriteRegister(RegAddr_PswrdAdmin, newPassword);
            }
            else if (level == AccessLevels._Service) {
                err = ModbusRTU.WriteRegister(RegAddr_PswrdService, newPassword);
            }
            
            ClearNewRegValuesBit();
            LockRegisters();

            return err;

        }


        public int SetTime(uint timeUnix)
        {
            // Writes one 32-bit value through WriteRegister_32 without unlocking first; the caller
            // supplies the Unix time.
            return ModbusRTU.WriteRegister_32(RegAddr_Time, timeUnix);
        }


        /// <summary>
        /// Устанавливает значения напряжения для определения состояния батареи
        /// </summary>
        /// <param name="green"> ВАЖНО!!! граница "зелёного" диапазона умножается на 10 и округляется до целого</param>
        /// <param name="red"> ВАЖНО!!! граница "красного" диапазона умножается на 10 и округляется до целого</param>
        public int SetBattery(byte green, byte red)
        {
            // Packs green into the high byte and red into the low byte. For example, green 38 (3.8
            // V) and red 34 give 38<<8 | 34 = 0x2622.
            ushort data = (ushort)(green << 8 | red);
            int err = ModbusRTU.WriteRegister(RegAddr_BatLevels, data);
            ClearNewRegValuesBit();
            return err;
        }

        public int ReadAccessLevel()
        {
            // Reads straight into DynamicValues.AccessLevel, so ChangePassword sees the new level
            // at once.
            return ModbusRTU.ReadRegister(RegAddr_AccessLevelPassword,out DynamicValues.AccessLevel);
        }


        public int ArchiveReadRecords(ushort countRec)
        {
            // Only writes the record count to RegAddr_CountRec.
            return ModbusRTU.WriteRegister(RegAddr_CountRec, countRec);
        }

        public int IsMuted(out bool muted)
        {
            // Starts as false so the out value is defined even when the read fails; only the error
            // code tells a real "not muted" from a failed read.
            muted = false;

            int err;
            ushort system;
            err = ModbusRTU.ReadRegister(RegAddr_Switchable, out system);
            if (err == 0)
            {
                // Bit 2 (0x0004) of the switchable register is the buzzer-off flag. Mute checks
                // the same bit as 0b100.
                if ((system & 0x0004) > 0)
                {
                    muted = true;
                }
                else
                    muted = false;
            }
            return err;
        }

        public int Mute(bool mute)
        {
            // Buzzer state is changed with a command rather than by writing the switchable
            // register directly, and then confirmed by reading that register back.
            int err = UnlockRegisters();
            if (err != 0) return err;

            if (mute)
            {
                err = ModbusRTU.WriteRegister(RegAddr_Cmd, CMD_BuzzOff);
            }
            else
            {
                err = ModbusRTU.WriteRegister(RegAddr_Cmd, CMD_BuzzOn);
            }
            if (err != 0) return err;

            ushort result;
            // DeviceInfo.Switchable is assigned on the next line whether or not this read
            // succeeded.
            err = ModbusRTU.ReadRegister(RegAddr_Switchable, out result);
            DeviceInfo.Switchable = result;

            if (err == 0)
            {
                LockRegisters();
                //check buzzmode
                if ((result & 0b100) > 0 == mute)
                {
                    return ERR_NONE;
                }
                return ERR_UNKNOWN;
            }
            return err;
        }

        public int ReadSwitchable()
        {
            int err;
            ushort result;
            err = ModbusRTU.ReadRegister(RegAddr_Switchable, out result);
            if (err == 0)
                DeviceInfo.Switchable = result;
           
            return err;
        }

        public int Autocorrection(bool on)
        {
            // Autocorrection changes the switchable register with a read-modify-write, so bits
            // other than bit 0 keep their current device values.
            int err = UnlockRegisters();
            if (err != 0) return err;

            ushort result;
            err = ModbusRTU.ReadRegister(RegAddr_Switchable, out result);
            if (err != 0) return err;

            // The value is cast to short so the ~1 mask can be applied; casting back to ushort
            // restores the same 16 bits.
            short switchState = (short)result;
            if (on)
                switchState |= 1;
            else
                switchState &= ~1;

            err = ModbusRTU.WriteRegister(RegAddr_Switchable, (ushort)(switchState));
            LockRegisters();

            if (err != 0) return err;

            // Reads the register back after locking to check the write. If bit 0 does not match
            // the request, the method returns ERR_FAILED even though every transfer succeeded.
            err = ModbusRTU.ReadRegister(RegAddr_Switchable, out result);
            if (err != 0) return err;
            DeviceInfo.Switchable = result;
            if (on)
            {   //check autocorrmode
                if ((result & 0b001) > 0)
                {
                    return ERR_NONE;
                }
            }
            else
            {   //check autocorrmode
                if ((result & 0b001) == 0)
                {
                    return ERR_NONE;
                }

            }
            return ERR_FAILED;
        }

        /// <summary>
        /// Writes the settings fields one by one and stops at the first failure. An early return
        /// leaves the registers unlocked and the fields already written still changed on the
        /// device.
        /// </summary>
        public int WriteDeviceSettings(Registers_General settings)
        {
            int err = UnlockRegisters();
            if (err != 0)
            {
                return err;
            }

            err = ModbusRTU.WriteRegister_32(RegAddr_SN, settings.SN);
            if (err != 0)
            {
                return err;
            }

            err = ModbusRTU.WriteRegister_32(RegAddr_DateMake, settings.ManufDate);
            if (err != 0)
            {
                return err;
            }

            err = ModbusRTU.WriteRegister_32(RegAddr_VerifDate, settings.VerifDate);
            if (err != 0)
            {
                return err;
            }

            err = ModbusRTU.WriteRegister(RegAddr_Period, settings.Period);
            if (err != 0)
            {
                return err;
            }

            err = ModbusRTU.WriteRegister(RegAddr_VerifPeriod, settings.VerifPeriod);
            if (err != 0)
            {
                return err;
            }
            // Writes the whole switchable register from settings, so the mute and autocorrection
            // bits are set to whatever the caller's struct holds.
            err = ModbusRTU.WriteRegister(RegAddr_Switchable, settings.Switchable);
            if (err != 0)
            {
                return err;
            }

            // The Modbus address is written last and only when it differs. MB_ADDR is updated only
            // if that write succeeds; because MB_ADDR is ModbusRTU.SlaveAddr, the
            // ClearNewRegValuesBit and LockRegisters calls that follow go through ModbusRTU with
            // the new address.
            if (settings.MB_addr != MB_ADDR)
            {
                err = ModbusRTU.WriteRegister(RegAddr_MbAddr, settings.MB_addr);
                if (err == ERR_NONE)
                {
                    MB_ADDR = (byte)settings.MB_addr;
                }
            }
            ClearNewRegValuesBit();
            LockRegisters();

            // Returns the address-write result when an address change was attempted; otherwise it
            // returns the successful switchable-write result, 0.
            return err;
        }

        public int WriteSensorSettings(Registers_Sensor settings, SensorNumber SensorNum)
        {
            int err = UnlockRegisters();
            if (err != 0)
            {
                return err;
            }

            // Swap32 runs on the same fourteen fields that Read_Sensor swaps after reading. These
            // two lists must stay in step, or a value that is read and then written back would
            // arrive changed.
            CastingHelper.Swap32(ref settings.Concentration);
            CastingHelper.Swap32(ref settings.DeadZone);
            CastingHelper.Swap32(ref settings.Hysteresis_1);
            CastingHelper.Swap32(ref settings.Hysteresis_2);
            CastingHelper.Swap32(ref settings.Hysteresis_3);
            CastingHelper.Swap32(ref settings.Limit_1);
            CastingHelper.Swap32(ref settings.Limit_2);
            CastingHelper.Swap32(ref settings.Limit_3);
            CastingHelper.Swap32(ref settings.MolarMass);
            CastingHelper.Swap32(ref settings.Range);
            CastingHelper.Swap32(ref settings.calibConc);
            CastingHelper.Swap32(ref settings.ex);
            CastingHelper.Swap32(ref settings.Delta);
            CastingHelper.Swap32(ref settings.CalibDate);
            ushort[] data_arr = CastingHelper.CastToArray_16(settings);
            // Sensor blocks are 200 registers apart; for example, sensor index 2 starts at
            // RegAddr_Sensor_1 + 400.
            ushort startReg = (ushort)(RegAddr_Sensor_1 + (ushort)SensorNum * 200);
            // Sends the struct's register image minus its last two registers, so the final two
            // registers of the block are never written.
            err = ModbusRTU.WriteRegistersGroup(MB_ADDR, startReg, (ushort)(data_arr.Length - 2), data_arr);

            ClearNewRegValuesBit();
            LockRegisters();
            return err;
        }

        public int Read_ID()
        {
            // On a read failure the specific transport code is replaced with ERR_TX. A readable
            // but different ID is reported as ERR_NO_RESPONSE.
            int err = ModbusRTU.ReadRegister(RegAddr_DeviceInfo, out DeviceInfo.ID);
            if (err == 0)
            {
                if (DeviceInfo.ID == PG426_ID)
                {
                    return ERR_NONE;
                }
                else
                {
                    return ERR_NO_RESPONSE;
                }
            }
            else
            {
                return ERR_TX;
            }
        }



        public int Read_DeviceInfo()
        {
            // The register count comes from the marshalled struct size in bytes divided by two, so
            // the struct layout sets how many registers are read. The 3 passed below is the Modbus
            // function code for reading holding registers.
            ushort data_length = (ushort)(Marshal.SizeOf(typeof(Registers_General)) / 2);
            byte[] data_arr;

            int err = ModbusRTU.ReadRegisters(3, RegAddr_DeviceInfo, data_length, out data_arr);
            if (err != 0)
            {
                return err;
            }

            // DeviceInfo is replaced as a whole, so any fields set locally before this call are
            // overwritten.
            DeviceInfo = CastingHelper.CastToStruct<Registers_General>(data_arr);
            CastingHelper.Swap32(ref DeviceInfo.SN);
            CastingHelper.Swap32(ref DeviceInfo.TimeWork);
            CastingHelper.Swap32(ref DeviceInfo.TimeSet);
            CastingHelper.Swap32(ref DeviceInfo.ManufDate);
            CastingHelper.Swap32(ref DeviceInfo.VerifDate);
            CastingHelper.Swap32(ref DeviceInfo.LastRecNumber);

            return ERR_NONE;
        }


        public int Read_LinCoef(SensorNumber nSens)
        {
            // The ref local points at the table array held in the Sensors entry, so the copy below
            // fills that shared array in place.
            ref ushort[] coefs_arr = ref Sensors[(int)nSens].CoefTableLinear_arr;
            // Coefficient tables are 100 registers apart per sensor. The linear table is 40
            // registers long, and the CoefTableLinear_arr array needs at least that many entries.
            ushort startReg = (ushort)(RegAddr_Linear_1 + (ushort)nSens * 100);
            int err;
            byte[] data;

            err = ModbusRTU.ReadRegisters(3, startReg, 40, out data);
            if (err != 0)
            {
                return err;
            }
            for (int i = 0; i < data.Length / 2; i++)
            {
                // BitConverter uses the host byte order here, and no Swap32 step follows.
                coefs_arr[i] = BitConverter.ToUInt16(data, i * 2);
            }
            return err;
        }


        public int Read_CorrCoef(SensorNumber nSens)
        {
            ref ushort[] coefs_arr = ref Sensors[(int)nSens].CoefTableCorr_arr;
            // The correction table uses the same stride of 100 registers per sensor but is 60
            // registers long, so CoefTableCorr_arr needs at least 60 entries.
            ushort startReg = (ushort)(RegAddr_Corr_1 + (ushort)nSens * 100);
            int err;
            byte[] data;
            err = ModbusRTU.ReadRegisters(3, startReg, 60, out data);
            if (err != 0)
            {
                return err;
            }
            for (int i = 0; i < data.Length / 2; i++)
            {
                coefs_arr[i] = BitConverter.ToUInt16(data, i * 2);
            }
            return err;
        }




        public int Write_LinCoef(SensorNumber nSens, ref ushort[] coefs_arr)
        {
            int err = UnlockRegisters();
            if (err != 0)
            {
                return err;
            }
            ushort startReg = (ushort)(RegAddr_Linear_1 + (ushort)nSens * 100);
            // The register count comes from the array length, so the caller decides how much of
            // the table is written. Unlike most writers, this one does not call
            // ClearNewRegValuesBit.
            err = ModbusRTU.WriteRegistersGroup(MB_ADDR, startReg, (ushort)coefs_arr.Length, coefs_arr);
            LockRegisters();

            return err;
        }

        public int Write_CorrCoef(SensorNumber nSens, ref ushort[] coefs_arr)
        {
            int err = UnlockRegisters();
            if (err != 0)
            {
                return err;
            }
            ushort startReg = (ushort)(RegAddr_Corr_1 + (ushort)nSens * 100);
            // Same pattern as Write_LinCoef, starting from the correction-table base address.
            err = ModbusRTU.WriteRegistersGroup(MB_ADDR, startReg, (ushort)coefs_arr.Length, coefs_arr);
            LockRegisters();

            return err;
        }

        public int Read_DynamicRegisters()
        {
            ushort data_length = (ushort)(Marshal.SizeOf(typeof(Registers_Dynamic)) / 2);
            byte[] data_arr;

            int err = ModbusRTU.ReadRegisters(3, RegAddr_DynRegs, data_length, out data_arr);

            if (err != 0)
            {
                return err;
            }

            // The byte image is cast first; Swap32 then runs on the six concentrations and
            // UnixTime before the values are copied anywhere.
            DynamicValues = CastingHelper.CastToStruct<Registers_Dynamic>(data_arr);

            CastingHelper.Swap32(ref DynamicValues.Concentration_1);
            CastingHelper.Swap32(ref DynamicValues.Concentration_2);
            CastingHelper.Swap32(ref DynamicValues.Concentration_3);
            CastingHelper.Swap32(ref DynamicValues.Concentration_4);
            CastingHelper.Swap32(ref DynamicValues.Concentration_5);
            CastingHelper.Swap32(ref DynamicValues.Concentration_6);
            CastingHelper.Swap32(ref DynamicValues.UnixTime);

            // Must run after the swaps so Sensors and DeviceInfo receive the converted values.
            CopyDynamicValues();
            return ERR_NONE;
        }

        /// <summary>
        /// Динамические значения - в регистры сенсоров и информацию о приборе
        /// </summary>
        private void CopyDynamicValues()
        {
            Sensors[ 0].Registers.Concentration = DynamicValues.Concentration_1;
            Sensors[ 1].Registers.Concentration = DynamicValues.Concentration_2;
            Sensors[ 2].Registers.Concentration = DynamicValues.Concentration_3;
            Sensors[ 3].Registers.Concentration = DynamicValues.Concentration_4;
            Sensors[ 4].Registers.Concentration = DynamicValues.Concentration_5;
            Sensors[ 5].Registers.Concentration = DynamicValues.Concentration_6;
            
            Sensors[0].Registers.adc = DynamicValues.ADC_1;
            Sensors[1].Registers.adc = DynamicValues.ADC_2;
            Sensors[2].Registers.adc = DynamicValues.ADC_3;
            Sensors[3].Registers.adc = DynamicValues.ADC_4;
            Sensors[4].Registers.adc = DynamicValues.ADC_5;
            Sensors[5].Registers.adc = DynamicValues.ADC_6;
            // The device time from the dynamic block also overwrites DeviceInfo.TimeSet, so after
            // this call that field reflects the latest dynamic read rather than Read_DeviceInfo.
            DeviceInfo.TimeSet = DynamicValues.UnixTime;
            DeviceInfo.Status = DynamicValues.Status;
        }



        public int Read_Sensor(SensorNumber nSens)
        {
            // The ref local makes every assignment below update the element in Sensors directly
            // rather than a copy.
            ref SensorStruct_t sens = ref Sensors[(int)nSens];
            ushort startReg = (ushort)(RegAddr_Sensor_1 + (ushort)nSens * 200); //Стартовый регистр (R/O) этого сенсора
            ushort data_length = (ushort)(Marshal.SizeOf(typeof(Registers_Sensor)) / 2);
            int err;
            byte[] data;

            err = ModbusRTU.ReadRegisters( 3, startReg, data_length, out data);
            if (err != 0)
            {
                return err;
            }

            sens.Registers = CastingHelper.CastToStruct<Registers_Sensor>(data);
            CastingHelper.Swap32(ref sens.Registers.Concentration);
            CastingHelper.Swap32(ref sens.Registers.DeadZone);
            CastingHelper.Swap32(ref sens.Registers.Hysteresis_1);
            CastingHelper.Swap32(ref sens.Registers.Hysteresis_2);
            CastingHelper.Swap32(ref sens.Registers.Hysteresis_3);
            CastingHelper.Swap32(ref sens.Registers.Limit_1);
            CastingHelper.Swap32(ref sens.Registers.Limit_2);
            CastingHelper.Swap32(ref sens.Registers.Limit_3);
            CastingHelper.Swap32(ref sens.Registers.MolarMass);
            CastingHelper.Swap32(ref sens.Registers.Range);
            CastingHelper.Swap32(ref sens.Registers.calibConc);
            CastingHelper.Swap32(ref sens.Registers.CalibDate);
            CastingHelper.Swap32(ref sens.Registers.ex);
            CastingHelper.Swap32(ref sens.Registers.Delta);

            // The unit and formula strings are derived from the freshly swapped registers, so
            // these calls must stay after the cast.
            Get_UnitsString(ref sens);
            Get_GasFormulaString(ref sens.Registers, ref sens.GasFormula);

            // A sensor counts as enabled only when both its Type and its display units are
            // nonzero.
            if (sens.Registers.Type == 0 || sens.Registers.units_view == 0)
            {
                sens.IsEnabled = false;
            }
            else
            {
                sens.IsEnabled = true;
            }
            return err;
        }

        private static void Get_GasFormulaString(ref Registers_Sensor sensor, ref String str)
        {
            // The formula is stored as ten separate character fields that are joined in order.
            char[] gasFormula_arr =
            {
                sensor.GasFormula_0,
                sensor.GasFormula_1,
                sensor.GasFormula_2,
                sensor.GasFormula_3,
                sensor.GasFormula_4,
                sensor.GasFormula_5,
                sensor.GasFormula_6,
                sensor.GasFormula_7,
                sensor.GasFormula_8,
                sensor.GasFormula_9,
            };
            str = new string(gasFormula_arr);
            // Trim('\0') removes NUL padding from both ends only; a NUL between characters would
            // stay in the string.
            str = str.Trim('\0');
        }

        private static void Get_UnitsString(ref SensorStruct_t sensor)
        {
            // Unit values outside the five listed cases, NONE included, show "--", unlike
            // GetUnits_rus, which returns "-" for NONE.
            switch ((SensorUnits)sensor.Registers.units_view)
            {
                
                case SensorUnits.VOL:
                    sensor.UnitsView = "%об.д.";
                    break;
                case SensorUnits.PPM:
                    sensor.UnitsView = "ppm";
                    break;
                case SensorUnits.PPB:
                    sensor.UnitsView = "ppb";
                    break;
                case SensorUnits.MGM:
                    sensor.UnitsView = "мг/м3";
                    break;
                case SensorUnits.LEL:
                    sensor.UnitsView = "%НКПР";
                    break;
                default:
                    sensor.UnitsView = "--";
                    break;
            }

            switch ((SensorUnits)sensor.Registers.units_meas)
            {
                case SensorUnits.VOL:
                    sensor.UnitsMeas = "%об.д.";
                    break;
                case SensorUnits.PPM:
                    sensor.UnitsMeas = "ppm";
                    break;
                case SensorUnits.PPB:
                    sensor.UnitsMeas = "ppb";
                    break;
                case SensorUnits.MGM:
                    sensor.UnitsMeas = "мг/м3";
                    break;
                case SensorUnits.LEL:
                    sensor.UnitsMeas = "%НКПР";
                    break;
                default:
                    sensor.UnitsMeas = "--";
                    break;
            }

        }
        /// <summary>
        /// Fills both languages from the display units. In the default case only str_rus is set, so
        /// str_en keeps whatever the caller passed in.
        /// </summary>
        private static void Get_UnitsString(ref Registers_Sensor sensor, ref string str_rus, ref string str_en)
        {
            switch ((SensorUnits)sensor.units_view)
            {
                case SensorUnits.VOL:
                    str_rus = "%об.д.";
                    str_en = "%VOL";
                    break;
                case SensorUnits.PPM:
                    str_rus = "ppm";
                    str_en = "ppm";
                    break;
                case SensorUnits.PPB:
                    str_rus = "ppb";
                    str_en = "ppb";
                    break;
                case SensorUnits.MGM:
                    str_rus = "мг/м3";
                    str_en = "mg/m3";
                    break;
                case SensorUnits.LEL:
                    str_rus = "%НКПР";
                    str_en = "%LEL";
                    break;
                default:
                    str_rus = "--";
                    break;

            }


        }



        public int Read_DynamicValues()
        {
            // Refreshes the whole dynamic block and, through CopyDynamicValues, every sensor's
            // concentration and ADC value.
            return Read_DynamicRegisters();
        }
        public int Read_DynamicValues(SensorNumber sensor)
        {

            // Reads the general block and then one sensor's full block, stopping if the first read
            // fails; the dynamic block is not read on this path.
            int err = Read_DeviceInfo();
            if (err != 0)
            {
                return err;
            }

            err = Read_Sensor(sensor);

            return err;
        }

        public int Calibrate_Zero(ref bool[] sensors, ref bool[] results)
        {
            // Builds the sensor mask from the first six entries, so both arrays need at least six
            // elements. For example, selecting sensors 0 and 2 gives 0b101 = 5, which is ORed into
            // the command.
            ushort sensors_reg = 0;
            for (int i = 0; i < 6; i++)
                if (sensors[i])
                    sensors_reg |= (ushort)(1 << i);

            ushort CmdReg = (ushort)(CMD_CALIBRATE_ZERO | sensors_reg);

            int err = UnlockRegisters();
            if (err != 0)
                return err;
            err = ModbusRTU.WriteRegister(RegAddr_Cmd, CmdReg);
            if (err != 0)
            {
                LockRegisters();
                return err;
            }
            
            //Читаю Cmd_register - ждём окончания калибровки и выводим результат
            ushort cmdReg_state;
            // After the command is written, the command register reports progress: it holds
            // CalibZeroInProcess while calibration runs and a result word afterwards.
            err = ModbusRTU.ReadRegister(RegAddr_Cmd, out cmdReg_state);
            int time = 0;
            // Each pass reads and then sleeps 100 ms. The 21st pass brings time to 2100, which
            // exceeds 2000, so the wait gives up after about 2.1 s plus the read times. Read
            // errors inside the loop are overwritten by the next read.
            while (cmdReg_state == CalibZeroInProcess)
            {
                err = ModbusRTU.ReadRegister(RegAddr_Cmd, out cmdReg_state);

                Thread.Sleep(100);
                time += 100;
                if (time > 2000)
                {
                    LockRegisters();
                    return ERR_CALIB_TIMEOUT;
                }
            }

            // At least one of bits 14 and 15 (0xC000) must be set for the result word to count as
            // a completed calibration; otherwise the method returns ERR_UNKNOWN.
            if ((cmdReg_state & 0xC000) == 0)
            {
                LockRegisters();
                return ERR_UNKNOWN;
            }

            // Bits 0–5 of the result word map to results[0..5], and every entry is first reset to
            // false.
            for (int i = 0; i < 6; i++)
            {
                results[i] = false;
                if ((cmdReg_state & (ushort)(1 << i)) > 0)
                {
                    results[i] = true;
                }
            }


            LockRegisters();
            // Returns the error from the last poll read, which is 0 when polling ended normally.
            return err;
        }
        //Ф-я очистки бита наличия новых регистров в текущих продуктах
        public int ClearNewRegValuesBit()
        {
            // Clears bit 11 (0x0800) in the cached BitState and writes the whole word back. The
            // other bits are sent as they were at the last Read_DynamicRegisters, not as they are
            // on the device now.
            return ModbusRTU.WriteRegister(RegAddr_BitState, (ushort)(DynamicValues.BitState & (~0b00001000_00000000)));
        }

        public int Calibrate_Span(ref bool[] sensors, ref bool[] results)
        {
            ushort sensors_reg = 0;
            for (int i = 0; i < 6; i++)
                if (sensors[i])
                    sensors_reg |= (ushort)(1 << i);

            // Same flow as Calibrate_Zero, using the range command and its own in-process value.
            ushort CmdReg = (ushort)(CMD_CALIBRATE_RANGE | sensors_reg);

            int err = UnlockRegisters();
            if (err != 0)
                return err;

            err = ModbusRTU.WriteRegister(RegAddr_Cmd, CmdReg);
            if (err != 0)
            {
                LockRegisters();
                return err;
            }
           
            //Читаю Cmd_register - ждём окончания калибровки и выводим результат
            ushort cmdReg_state = CalibRangeInProcess;
            // The out parameter overwrites the initial value set above, so the loop condition
            // depends only on this read.
            err = ModbusRTU.ReadRegister(RegAddr_Cmd, out cmdReg_state);

            int time = 0;
            while (cmdReg_state == CalibRangeInProcess)
            {
                err = ModbusRTU.ReadRegister(RegAddr_Cmd, out cmdReg_state);

                Thread.Sleep(100);
                time += 100;
                if (time > 2000)
                {
                    LockRegisters();
                    return ERR_CALIB_TIMEOUT;
                }
            }

            // Same completion test as in Calibrate_Zero: at least one of the two top bits must be
            // set.
            if ((cmdReg_state & 0xc000) == 0)
            {
                LockRegisters();
                return ERR_UNKNOWN;
            }

            for (int i = 0; i < 6; i++)
            {
                results[i] = false;
                if ((cmdReg_state & (ushort)(1 << i)) > 0)
                {
                    results[i] = true;
                }
            }
            LockRegisters();
            return err;
        }

        public int WriteLMP1(SensorNumber NumberOfSensor, ushort value)
        {
            int err = UnlockRegisters();
            if (err != 0)
            {
                return err;
            }
            // The relative register address is shifted by the same stride of 200 per sensor used
            // for the sensor blocks.
            err = ModbusRTU.WriteRegister((ushort)(RegAddrRelative_LMP1 + (int)NumberOfSensor * 200), value);
            LockRegisters();

            return err;
        }

        public int WriteCalibConc(SensorNumber SensorNumber, float value)
        {
            // The float is converted to a 32-bit value before unlocking and is sent with one
            // WriteRegister_32 call.
            uint float_val = FloatToUint32(value);
            int err = UnlockRegisters();
            if (err != 0) return err;

            err = ModbusRTU.WriteRegister_32((ushort)(RegAddrRelative_CalibConc + (int)SensorNumber * 200), float_val);
       
            LockRegisters();
            return err;
        }

        public int WriteLMP2(SensorNumber NumberOfSensor, ushort value)
        {
            int err = UnlockRegisters();
            if (err != 0)
            {
                return err;
            }
            // Same as WriteLMP1 with the LMP2 relative address.
            err = ModbusRTU.WriteRegister((ushort)(RegAddrRelative_LMP2 + (int)NumberOfSensor * 200), value);
            LockRegisters();

            return err;
        }
        // ------------------------------------------------
        // Работа с адаптером
        // ------------------------------------------------

        /// <summary>
        /// Проверка наличия адаптера: запрос AT
        /// </summary>
        /// <returns>Если ответ пришел правильный - true, иначе false</returns>
        public bool AdapterResponcesAT()
        {
            string TestCommand = "AT\r\n";
            // Переводим строку команд в последовательность байт
            byte[] data_arr = Encoding.ASCII.GetBytes(TestCommand);

            // Отправляем запрос и ждем ответа
            int length = data_arr.Length;
            // The adapter counts as present only if the transfer succeeds and the reply text
            // contains the sent "AT\r\n".
            if (Communication.Tranceive(ref data_arr, length) == ERR_NONE)
            {
                if (Communication.Buffer_str.Contains("AT\r\n"))
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Запрашивает у адаптера его имя (SSID))
        /// </summary>
        public void GetAdapterName(ref string nameString)
        {
            // Запрос имени: AT+NAME?
            // Ответ: AT+NAME:ИМЯ
            // Ошибка: +ERROR

            string GetNameCommand = "AT+NAME?\r\n";
            string validAnswerBeginning = "AT+NAME:";

            byte[] data_arr = Encoding.ASCII.GetBytes(GetNameCommand);
            // The string length is used as the byte count; with Encoding.ASCII each character
            // becomes one byte, so the two are equal.
            int length = GetNameCommand.Length;
            // The transfer result is ignored, and the checks below rely only on the text left in
            // Communication.Buffer_str.
            Communication.Tranceive(ref data_arr, length);
            // An ERROR or FAIL reply, or a reply without the prefix, leaves nameString unchanged.
            if (Communication.Buffer_str.Contains("ERROR") || Communication.Buffer_str.Contains("FAIL"))
            {
            }
            else
           if (Communication.Buffer_str.Contains(validAnswerBeginning))
            {

                // This simplifies to the index of the first '\r' minus the prefix length. For
                // example, "AT+NAME:Gas1\r\n" has '\r' at 12, so 12 - 8 = 4 gives "Gas1". This
                // only works if the prefix starts at position 0 of the buffer.
                int nameLength = Communication.Buffer_str.Length - validAnswerBeginning.Length -
                    (Communication.Buffer_str.Length - Communication.Buffer_str.IndexOf('\r'));

                nameString = Encoding.ASCII.GetString(Communication.Buffer,
                    validAnswerBeginning.Length,
                    nameLength);
            }
        }

        /// <summary>
        /// Записывает новое имя адаптера
        /// </summary>
        public bool SetAdapterName(string newName)
        {
            // Returns false without sending anything when the port is closed.
            if (!Port.IsOpen)
                return false;
            // AT+NAME=Имя
            string SetNameCommand = "AT+NAME=" + newName + "\r\n";

            // With Encoding.ASCII, any non-ASCII characters in newName are sent as '?'.
            byte[] data_arr = Encoding.ASCII.GetBytes(SetNameCommand);

            int length = data_arr.Length;
            Communication.Tranceive(ref data_arr, length);


            // ERROR and FAIL are checked before OK. A reply containing both is treated as a
            // failure.
            if (Communication.Buffer_str.Contains("ERROR") || Communication.Buffer_str.Contains("FAIL"))
            {
                return false;
            }
            else
            if (Communication.Buffer_str.Contains("OK"))
            {
                // After the name is accepted, the result depends on AdapterUpdate, so a failed
                // restart makes the rename report false.
                return AdapterUpdate();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Запрашивает рестарт адаптера
        /// </summary>
        public bool AdapterUpdate()
        {
            string UpdateCommand = "AT+UPDATE\r\n";
            byte[] data_arr = Encoding.ASCII.GetBytes(UpdateCommand);
            int length = data_arr.Length;
            Communication.Tranceive(ref data_arr, length);

            // Success depends only on "OK" appearing in the reply; the transfer result itself is
            // ignored.
            if (Communication.Buffer_str.Contains("OK"))
                return true;
            else
                return false;
        }

        public bool ResetToFactorySettings()
        {
            // Sends the command directly without UnlockRegisters and turns the result into a bool,
            // so the specific error code is lost.
            return ModbusRTU.WriteRegister(RegAddr_Cmd, CMD_RESET_TO_FACTORY) == ERR_NONE;
        }

        public bool SaveFactorySettings()
        {
            // Same direct command write as ResetToFactorySettings, this time with the save-factory
            // command.
            return ModbusRTU.WriteRegister(RegAddr_Cmd, CMD_SAVE_FACTORY) == ERR_NONE;
        }
    }
}
