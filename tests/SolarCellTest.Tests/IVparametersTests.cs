using telvoTro.Models;
using Xunit;

namespace SolarCellTest.Tests
{
    public class IVparametersTests
    {
        [Theory]
        [InlineData(0)]
        [InlineData(-20)]
        public void StepOfZeroOrLessBecomesOne(double step)
        {
            IVparameters p = new IVparameters();

            p.Vstep = step;

            Assert.Equal(1, p.Vstep);
        }
    }
}
