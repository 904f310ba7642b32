using System;
using Xunit;
using static RalroMex.IXRIVIO_426;

namespace RalroMex.Tests
{
    public class RegistersTests
    {
        [Fact]
        public void SensorRegistersCastFromWireOrder()
        {
            // 53 регистра сенсора, каждый - младшим байтом вперёд, как их отдаёт ReadRegisters
            byte[] data = new byte[2 * 53];
            data[2] = (byte)'C'; data[3] = (byte)'O';          // регистр 1: формула газа, по байту на символ
            data[2 * 44] = 0x0D; data[2 * 44 + 1] = 0xA0;      // регистр 44: LMP1
            data[2 * 14] = 0x20; data[2 * 14 + 1] = 0x41;      // регистры 14-15: calibConc, старшее слово первым
            data[2 * 15] = 0x00; data[2 * 15 + 1] = 0x00;

            Registers_Sensor regs = CastingHelper.CastToStruct<Registers_Sensor>(data);
            CastingHelper.Swap32(ref regs.calibConc);

            Assert.Equal(106, System.Runtime.InteropServices.Marshal.SizeOf(typeof(Registers_Sensor)));
            Assert.Equal('C', regs.GasFormula_0);
            Assert.Equal('O', regs.GasFormula_1);
            Assert.Equal(0xA00D, regs.LMP1);
            Assert.Equal(10.0f, BitConverter.ToSingle(BitConverter.GetBytes(regs.calibConc), 0));
        }
    }
}
