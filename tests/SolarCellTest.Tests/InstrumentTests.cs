/*
 * Checks how an IDN number becomes an instrument name, both in the program's and in the library's
 * instrumentInfo, and that SendMsg fills in the checksum even when the serial port then fails to
 * open.
 */
using System;
using System.IO;
using Xunit;

namespace SolarCellTest.Tests
{
    public class InstrumentTests
    {
        [Theory]
        [InlineData(1000019, "4CH SMU", "4CH SMU8CH")]
        [InlineData(1000020, "8CH SMU", "8CH SMU8CH")]
        [InlineData(1000021, "Unknown", "Unknown")]
        public void IdnNamesTheKindOfSMU(int idn, string programName, string libraryName)
        {
            Assert.Equal(programName, new telvoTro.Models.instrumentInfo(idn, "COM3").name);
            Assert.Equal(libraryName, new SMUlib.instrumentInfo(idn, "COM3").name);
        }

        [Fact]
        public void SendMsgWritesTheChecksumIntoByteFourBeforeOpeningThePort()
        {
            SMUlib.TaltezoInstrument instrument = new SMUlib.TaltezoInstrument { IsDemoMode = false };
            instrument.SetSerialPort("/dev/no-such-serial-port");
            byte[] msg = { 0x66, 0x2B, 0x12, 0x34, 0x00, 0x34 };
            int sum = 0x66 + 0x2B + 0x12 + 0x34 + 0x34;

            Exception error = Assert.ThrowsAny<Exception>(() => instrument.SendMsg(msg));
            Assert.True(error is IOException || error is UnauthorizedAccessException, error.ToString());

            // Byte 4 starts at zero and the other bytes sum to 267, so 65536 - 267 = 65269, whose
            // low byte 0xF5 (245) brings all six bytes to 512, a multiple of 256.
            Assert.Equal((byte)((65536 - sum) & 0xFF), msg[4]);
        }
    }
}
