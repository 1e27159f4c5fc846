/*
 * Checks the setters of IVparameters and MPPparameters: the clamping of the voltage step and of
 * the MPP start voltage, the HWhasChanged flag for the four-channel limits, the
 * ParameterHasChanged event, and that Clone gives an independent copy. Properties named in
 * InlineData are set through reflection, so each theory case runs the real setter of the property
 * it names.
 */
using System;
using telvoTro.Models;
using Xunit;

namespace SolarCellTest.Tests
{
    public class IVparametersTests
    {
        [Fact]
        public void StepOfZeroOrLessBecomesOne()
        {
            IVparameters p = new IVparameters();

            // Only zero is tried here; the setter turns it into a step of 1.
            p.Vstep = 0;

            Assert.Equal(1, p.Vstep);
        }

        [Theory]
        [InlineData(nameof(IVparameters.Neg4CHVoltageLimit), -5.0)]
        [InlineData(nameof(IVparameters.Pos4CHVoltageLimit), 5.0)]
        [InlineData(nameof(IVparameters.Neg4CHCurrentLimit), -100.0)]
        [InlineData(nameof(IVparameters.Pos4CHCurrentLimit), 100.0)]
        public void ChangedFourChannelLimitMarksHardwareChangedButTheSameValueDoesNot(string limit, double value)
        {
            // The flag is cleared first so that only the following set can turn it on; the second
            // set repeats the same value to show that an unchanged limit leaves it off.
            IVparameters p = new IVparameters { HWhasChanged = false };
            var property = typeof(IVparameters).GetProperty(limit);

            property.SetValue(p, value);
            Assert.True(p.HWhasChanged);

            p.HWhasChanged = false;
            property.SetValue(p, value);
            Assert.False(p.HWhasChanged);
        }

        [Fact]
        public void ChangingVminRaisesParameterHasChanged()
        {
            IVparameters p = new IVparameters();
            int raised = 0;
            p.ParameterHasChanged += (s, e) => raised++;

            p.Vmin = -0.2;

            Assert.Equal(1, raised);
        }

        [Fact]
        public void ChangingACloneLeavesTheOriginal()
        {
            IVparameters p = new IVparameters { Vmin = 0.1, cpgaIndex = 1 };

            IVparameters clone = p.Clone();
            clone.Vmin = 0.4;
            clone.cpgaIndex = 3;

            Assert.Equal(0.1, p.Vmin);
            Assert.Equal(1, p.cpgaIndex);
        }
    }

    public class MPPparametersTests
    {
        [Theory]
        [InlineData(nameof(MPPparameters.InitialVoltage), 2.0, 1.0)]
        [InlineData(nameof(MPPparameters.InitialVoltage), -1.0, 0.0)]
        [InlineData(nameof(MPPparameters.MPPVmax), 0.3, 0.3)]
        [InlineData(nameof(MPPparameters.MPPVmin), 0.7, 0.7)]
        public void InitialVoltageStaysWithinTheSearchInterval(string changed, double value, double expectedInitial)
        {
            // The interval is set before InitialVoltage, so 0.5 lies inside it; then 2.0 is
            // clamped to 1.0, -1.0 to 0.0, and narrowing MPPVmax to 0.3 or raising MPPVmin to 0.7
            // drags 0.5 along to that bound.
            MPPparameters p = new MPPparameters { MPPVmin = 0, MPPVmax = 1, InitialVoltage = 0.5 };

            typeof(MPPparameters).GetProperty(changed).SetValue(p, value);

            Assert.Equal(expectedInitial, p.InitialVoltage);
        }
    }
}
