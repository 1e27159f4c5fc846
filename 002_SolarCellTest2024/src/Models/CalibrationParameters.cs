using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics;


namespace telvoTro.Models
{
    /// <summary>
    /// Holds one device's calibration values. Every per-range array starts with four entries,
    /// indexed 0 to 3 by range. The setters let a caller swap in other arrays, but PrintCalValues
    /// reads indices 0 to 3 of each, so a replacement array needs at least four entries.
    /// </summary>
    public class CalibrationParameters
    {
        /// <summary>
        /// The UIDN of the source measure unit
        /// </summary>
        public int UIDN { get; set; }

        /// <summary>
        /// Minimal DAC output value for voltage measurement
        /// </summary>
        public int qVmin { get; set; }
        /// <summary>
        /// Maximal DAC output value for voltage measurement
        /// </summary>
        public int qVmax { get; set; }

        /// <summary>
        /// Minimal DAC output value for current measurement
        /// </summary>
        public int qCmin { get; set; }

        /// <summary>
        /// Maximal DAC output value for current measurement
        /// </summary>
        public int qCmax { get; set; }

        /// <summary>
        /// Minimal voltage ers available for SourceMeasurement
        /// </summary>
        public double Vmin { get; set; }

        /// <summary>
        /// Maximal voltage ers available for SourceMeasurement
        /// </summary>
        public double Vmax { get; set; }

        /// <summary>
        /// Minimal current ers available for SourceMeasurement
        /// </summary>
        public double Cmin { get; set; }

        /// <summary>
        /// Maximal current ers available for SourceMeasurement
        /// </summary>
        public double Cmax { get; set; }

        /// <summary>
        /// intercept of the DAC output voltage to input value recalculation
        /// it is one for each device input voltage range
        /// </summary>
        public int[] qVinter { get; set; } = new int[4];

        /// <summary>
        /// intercept of the DAC output voltage to input rvalue recalculation
        /// it is one for each device input voltage range
        /// </summary>
        public int[] qV4inter { get; set; } = new int[4];


        /// <summary>
        /// Slope of the ADC measured voltage to external lesung recalculation
        /// it is one for each device voltage measurement range
        /// </summary>
        public int[] qVslope { get; set; } = new int[4];

        /// <summary>
        /// intercept of the ADC measured voltage to external lesung recalculation
        /// it is one for each device voltage measurement range
        /// </summary>
        public double[] Vinter { get; set; } = new double[4];

        /// <summary>
        /// Slope of the ADC measured voltage to external lesung recalculation
        /// it is one for each device voltage measurement range
        /// </summary>
        public double[] Vslope { get; set; } = new double[4];

        /// <summary>
        /// Slope of the ADC measured voltage to external lesung recalculation (forcing 4 wire op.)
        /// it is one for each device voltage measurement range
        /// </summary>
        public int[] qV4slope { get; set; } = new int[4];
        /// <summary>
        /// intercept of the ADC measured voltage to external lesung recalculation (forcing 4 wire op.)
        /// it is one for each device voltage measurement range
        /// </summary>
        public double[] V4inter { get; set; } = new double[4];

        /// <summary>
        /// Slope of the ADC measured voltage to external lesung recalculation (forcing 4 wire op.)
        /// it is one for each device voltage measurement range
        /// </summary>
        public double[] V4slope { get; set; } = new double[4];

        /// <summary>
        /// Slope of the DAC output current to input value recalculation
        /// it is one for each device input voltage range
        /// </summary>
        public int qDACslope { get; set; }

        /// <summary>
        /// intercept of the DAC output current to input value recalculation
        /// it is one for each device input voltage range
        /// </summary>
        public int qDACinter { get; set; }

        /// <summary>
        /// Slope of the DAC output current to input value recalculation (forcing 4 wire op.)
        /// it is one for each device input voltage range
        /// </summary>
        public int qDAC4slope { get; set; }

        /// <summary>
        /// intercept of the DAC output current to input value recalculation
        /// it is one for each device input voltage range
        /// </summary>
        public int qDAC4inter { get; set; }


        /// <summary>
        /// intercept of the ADC measured current to external lesung recalculation
        /// it is one for each device current measurement range
        /// </summary>
        public int[] qCinter { get; set; } = new int[4];

        /// <summary>
        /// Slope of the ADC measured current to external lesung recalculation
        /// it is one for each device current measurement range
        /// </summary>
        public int[] qCslope { get; set; } = new int[4];

        /// <summary>
        /// intercept of the ADC measured current to external lesung recalculation
        /// it is one for each device current measurement range
        /// </summary>
        public double[] Cinter { get; set; } = new double[4];

        /// <summary>
        /// Slope of the ADC measured current to external lesung recalculation
        /// it is one for each device current measurement range
        /// </summary>
        public double[] Cslope { get; set; } = new double[4];


        /// <summary>
        /// intercept of the ADC measured current to external lesung recalculation (forcing 10mA cal.)
        /// it is one for each device current measurement range
        /// </summary>
        public int[] qC10inter { get; set; } = new int[4];


        /// <summary>
        /// Slope of the ADC measured current to external lesung recalculation (forcing 10mA cal.)
        /// it is one for each device current measurement range
        /// </summary>
        public int[] qC10slope { get; set; } = new int[4];

        /// <summary>
        /// intercept of the ADC measured current to external lesung recalculation (forcing 10mA cal.)
        /// it is one for each device current measurement range
        /// </summary>
        public double[] C10inter { get; set; } = new double[4];

        /// <summary>
        /// Slope of the ADC measured current to external lesung recalculation (forcing 10mA cal.)
        /// it is one for each device current measurement range
        /// </summary>
        public double[] C10slope { get; set; } = new double[4];

        /// <summary>
        /// intercept of the ADC measured current to external lesung recalculation (forcing 100mA cal.)
        /// it is one for each device current measurement range
        /// </summary>
        public int[] qC100inter { get; set; } = new int[4];

        /// <summary>
        /// Slope of the ADC measured current to external lesung recalculation (forcing 100mA cal.)
        /// it is one for each device current measurement range
        /// </summary>
        public int[] qC100slope { get; set; } = new int[4];

        /// <summary>
        /// intercept of the ADC measured current to external lesung recalculation (forcing 100mA cal.)
        /// it is one for each device current measurement range
        /// </summary>
        public double[] C100inter { get; set; } = new double[4];

        /// <summary>
        /// Slope of the ADC measured current to external lesung recalculation (forcing 100mA cal.)
        /// it is one for each device current measurement range
        /// </summary>
        public double[] C100slope { get; set; } = new double[4];

        /// <summary>
        /// For debug reason the actual calibration parameters can be dumped
        /// </summary>
        public void PrintCalValues()
        {
            // Debug.Print carries ConditionalAttribute("DEBUG"), so in a release build every call
            // here is removed and the method prints nothing. In a debug build the output goes to
            // the attached trace listeners, such as the debugger output window.
            Debug.Print("UIDN: " + UIDN.ToString());
            Debug.Print("qVmin: " + qVmin.ToString());
            Debug.Print("qVmax: " + qVmax.ToString());
            Debug.Print("qCmin: " + qCmin.ToString());
            Debug.Print("qCmax: " + qCmax.ToString());

            // Doubles are formatted with the current culture, so the decimal separator in this
            // dump differs between machines; 0.5 may appear as 0,5.
            Debug.Print("Vmin: " + Vmin.ToString());
            Debug.Print("Vmax: " + Vmax.ToString());
            Debug.Print("Cmin: " + Cmin.ToString());
            Debug.Print("Cmax: " + Cmax.ToString());
                       
            // The fixed bound of four matches the allocated array lengths instead of reading each
            // Length. An array shorter than four throws IndexOutOfRangeException partway through,
            // after the earlier lines have already been printed.
            for (int i = 0; i < 4; i++)
            {
                // Output is grouped by range index: for each i the integer values come first, then
                // the double values, so one range's whole set appears together.
                Debug.Print("qVslope[" + i.ToString() + "]: " + qVslope[i].ToString());
                Debug.Print("qVinter[" + i.ToString() + "]: " + qVinter[i].ToString());
                Debug.Print("qV4slope[" + i.ToString() + "]: " + qV4slope[i].ToString());
                Debug.Print("qV4inter[" + i.ToString() + "]: " + qV4inter[i].ToString());

                Debug.Print("qCslope[" + i.ToString() + "]: " + qCslope[i].ToString());
                Debug.Print("qCinter[" + i.ToString() + "]: " + qCinter[i].ToString());
                Debug.Print("qC10slope[" + i.ToString() + "]: " + qC10slope[i].ToString());
                Debug.Print("qC10inter[" + i.ToString() + "]: " + qC10inter[i].ToString());
                Debug.Print("qC100slope[" + i.ToString() + "]: " + qC100slope[i].ToString());
                Debug.Print("qC100inter[" + i.ToString() + "]: " + qC100inter[i].ToString());

                Debug.Print("Vslope[" + i.ToString() + "]: " + Vslope[i].ToString());
                Debug.Print("Vinter[" + i.ToString() + "]: " + Vinter[i].ToString());
                Debug.Print("V4slope[" + i.ToString() + "]: " + V4slope[i].ToString());
                Debug.Print("V4inter[" + i.ToString() + "]: " + V4inter[i].ToString());

                Debug.Print("Cslope[" + i.ToString() + "]: " + Cslope[i].ToString());
                Debug.Print("Cinter[" + i.ToString() + "]: " + Cinter[i].ToString());
                Debug.Print("C10slope[" + i.ToString() + "]: " + C10slope[i].ToString());
                Debug.Print("C10inter[" + i.ToString() + "]: " + C10inter[i].ToString());
                Debug.Print("C100slope[" + i.ToString() + "]: " + C100slope[i].ToString());
                Debug.Print("C100inter[" + i.ToString() + "]: " + C100inter[i].ToString());
            }
            // The DAC values are single values rather than one per range, so they are printed once
            // after the loop.
            Debug.Print("qDACslope: " + qDACslope.ToString());
            Debug.Print("qDACinter: " + qDACinter.ToString());
            Debug.Print("qDAC4slope: " + qDAC4slope.ToString());
            Debug.Print("qDAC4inter: " + qDAC4inter.ToString());

            Debug.Print("DACslope: " + DACslope.ToString());
            Debug.Print("DACinter: " + DACinter.ToString());
            Debug.Print("DAC4slope: " + DAC4slope.ToString());
            Debug.Print("DAC4inter: " + DAC4inter.ToString());
        }

        /// <summary>
        /// The double DAC values are dumped at the end of PrintCalValues, but iDACslope and
        /// iDACinter are not part of the dump.
        /// </summary>
        public double DACslope { get; set; }
        public int iDACslope { get; set; }
        public double DACinter { get; set; }
        public int iDACinter { get; set; }

        public double DAC4slope { get; set; }
        public double DAC4inter { get; set; }

    }




}
