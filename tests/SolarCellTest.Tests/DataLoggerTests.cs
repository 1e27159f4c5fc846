using System;
using System.IO;
using telvoTro.Utilities;
using Xunit;

namespace SolarCellTest.Tests
{
    public class DataLoggerTests
    {
        [Fact]
        public void SavedSettingLineGivesBackItsTypeNameUnitAndScaling()
        {
            // as IOservice.SaveDataLoggerSettings writes it
            string line = 1234567.ToString() + "\t5V" + "\t" + "Irradiance" + "\t" + "W/m2" + "\t" + 2.5.ToString() + "\t" + (-0.5).ToString();
            // The numbers come from ToString in the current culture, so PopulateFromString must
            // read them back in that same culture; the leading number is not checked here.
            channelSetting set = new channelSetting();

            set.PopulateFromString(line);

            Assert.Equal("5V", set.VarType);
            Assert.Equal("Irradiance", set.VarName);
            Assert.Equal("W/m2", set.UnitName);
            Assert.Equal(2.5, set.A);
            Assert.Equal(-0.5, set.B);
        }

        [Fact]
        public void LineOfAnotherLengthLeavesTheSettingEmpty()
        {
            channelSetting set = new channelSetting();

            // Five fields, one short of the saved form: nothing is filled in, so the strings stay
            // null and A stays 0.
            set.PopulateFromString("1234567\t5V\tIrradiance\tW/m2\t2.5");

            Assert.Null(set.VarType);
            Assert.Null(set.VarName);
            Assert.Equal(0, set.A);
        }

        [Fact]
        public void LogAppendsTimeTabAndMessageToAnExistingFile()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The header ends with a newline, so the appended entry starts a line of its own
                // and ReadAllLines finds exactly two.
                File.WriteAllText(file, "Date/Time\tPT100\n");

                IOservice.WriteToLog("21.50\t1.000", file);

                string[] lines = File.ReadAllLines(file);
                Assert.Equal(2, lines.Length);
                Assert.Equal("Date/Time\tPT100", lines[0]);
                // The message holds a tab of its own, so only the first tab splits off the
                // timestamp, which must parse as a DateTime in the current culture.
                int tab = lines[1].IndexOf('\t');
                Assert.True(DateTime.TryParse(lines[1].Substring(0, tab), out _));
                Assert.Equal("21.50\t1.000", lines[1].Substring(tab + 1));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
