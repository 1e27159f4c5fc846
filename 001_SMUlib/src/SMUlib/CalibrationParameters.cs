/*
 * Holds one set of calibration values as plain settable properties and can write them to debug
 * output. Most values come as an int property with a q prefix beside a double property with the
 * same base name. The per-index values sit in four-element arrays in V, V4, C, C10 and C100
 * groups, followed by single-value min/max and DAC groups. Nothing here computes or checks the
 * values: callers fill and read the properties, and PrintCalValues only reads them.
 */
namespace SMUlib
{
    public class CalibrationParameters
    {
        public int UIDN { get; set; }
        /// <summary>
        /// Each array property starts with four zero elements. The public setter does not enforce
        /// that length, so a replacement array with fewer than four elements, or null, makes
        /// PrintCalValues throw when it indexes 0 to 3.
        /// </summary>
        public int[] qVinter { get; set; } = new int[4];
        public int[] qV4inter { get; set; } = new int[4];
        public int[] qVslope { get; set; } = new int[4];
        /// <summary>
        /// The double arrays start at 0.0 and have the same four-element layout as their int
        /// counterparts.
        /// </summary>
        public double[] Vinter { get; set; } = new double[4];
        public double[] Vslope { get; set; } = new double[4];
        public int[] qV4slope { get; set; } = new int[4];
        public double[] V4inter { get; set; } = new double[4];
        public double[] V4slope { get; set; } = new double[4];

        /// <summary>
        /// The C, C10 and C100 groups repeat the V layout: one int pair and one double pair each,
        /// four long.
        /// </summary>
        public int[] qCinter { get; set; } = new int[4];
        public int[] qCslope { get; set; } = new int[4];
        public double[] Cinter { get; set; } = new double[4];
        public double[] Cslope { get; set; } = new double[4];
        public int[] qC10inter { get; set; } = new int[4];
        public int[] qC10slope { get; set; } = new int[4];
        public double[] C10inter { get; set; } = new double[4];
        public double[] C10slope { get; set; } = new double[4];
        public int[] qC100inter { get; set; } = new int[4];
        public int[] qC100slope { get; set; } = new int[4];
        public double[] C100inter { get; set; } = new double[4];
        public double[] C100slope { get; set; } = new double[4];

        /// <summary>
        /// Single values with no per-index array. Min and max are never compared here, so a Vmin
        /// above Vmax is stored as given.
        /// </summary>
        public int qVmin { get; set; }
        public int qVmax { get; set; }
        public int qCmin { get; set; }
        public int qCmax { get; set; }
        public double Vmin { get; set; }
        public double Vmax { get; set; }
        public double Cmin { get; set; }
        public double Cmax { get; set; }

        /// <summary>
        /// The DAC group holds doubles beside int forms with an i or q prefix. All of them default
        /// to zero.
        /// </summary>
        public double DACslope { get; set; }
        public int iDACslope { get; set; }
        public double DACinter { get; set; }
        public int iDACinter { get; set; }
        public double DAC4slope { get; set; }
        public double DAC4inter { get; set; }

        public int qDACslope { get; set; }
        public int qDACinter { get; set; }
        public int qDAC4slope { get; set; }
        public int qDAC4inter { get; set; }
        

        /// <summary>
        /// Writes one "name: value" line per value through Debug.Print. Debug calls are compiled
        /// only when DEBUG is defined, so release builds print nothing. Doubles use
        /// culture-sensitive ToString, so Vmin 1.5 prints as "Vmin: 1,5" under a culture with a
        /// comma separator.
        /// </summary>
        public void PrintCalValues()
        {
            System.Diagnostics.Debug.Print("UIDN: " + UIDN.ToString());
            System.Diagnostics.Debug.Print("qVmin: " + qVmin.ToString());
            System.Diagnostics.Debug.Print("qVmax: " + qVmax.ToString());
            System.Diagnostics.Debug.Print("qCmin: " + qCmin.ToString());
            System.Diagnostics.Debug.Print("qCmax: " + qCmax.ToString());
            System.Diagnostics.Debug.Print("Vmin: " + Vmin.ToString());
            System.Diagnostics.Debug.Print("Vmax: " + Vmax.ToString());
            System.Diagnostics.Debug.Print("Cmin: " + Cmin.ToString());
            System.Diagnostics.Debug.Print("Cmax: " + Cmax.ToString());

            // Output is grouped by index. For each q from 0 to 3, the ten int array values print
            // first, then the ten double values, giving 80 lines in all.
            for (int q = 0; q < 4; q++)
            {
                System.Diagnostics.Debug.Print("qVslope[" + q.ToString() + "]: " + qVslope[q].ToString());
                System.Diagnostics.Debug.Print("qVinter[" + q.ToString() + "]: " + qVinter[q].ToString());
                System.Diagnostics.Debug.Print("qV4slope[" + q.ToString() + "]: " + qV4slope[q].ToString());
                System.Diagnostics.Debug.Print("qV4inter[" + q.ToString() + "]: " + qV4inter[q].ToString());

                System.Diagnostics.Debug.Print("qCslope[" + q.ToString() + "]: " + qCslope[q].ToString());
                System.Diagnostics.Debug.Print("qCinter[" + q.ToString() + "]: " + qCinter[q].ToString());
                System.Diagnostics.Debug.Print("qC10slope[" + q.ToString() + "]: " + qC10slope[q].ToString());
                System.Diagnostics.Debug.Print("qC10inter[" + q.ToString() + "]: " + qC10inter[q].ToString());
                System.Diagnostics.Debug.Print("qC100slope[" + q.ToString() + "]: " + qC100slope[q].ToString());
                System.Diagnostics.Debug.Print("qC100inter[" + q.ToString() + "]: " + qC100inter[q].ToString());
                
                System.Diagnostics.Debug.Print("Vslope[" + q.ToString() + "]: " + Vslope[q].ToString());
                System.Diagnostics.Debug.Print("Vinter[" + q.ToString() + "]: " + Vinter[q].ToString());
                System.Diagnostics.Debug.Print("V4slope[" + q.ToString() + "]: " + V4slope[q].ToString());
                System.Diagnostics.Debug.Print("V4inter[" + q.ToString() + "]: " + V4inter[q].ToString());

                System.Diagnostics.Debug.Print("Cslope[" + q.ToString() + "]: " + Cslope[q].ToString());
                System.Diagnostics.Debug.Print("Cinter[" + q.ToString() + "]: " + Cinter[q].ToString());
                System.Diagnostics.Debug.Print("C10slope[" + q.ToString() + "]: " + C10slope[q].ToString());
                System.Diagnostics.Debug.Print("C10inter[" + q.ToString() + "]: " + C10inter[q].ToString());
                System.Diagnostics.Debug.Print("C100slope[" + q.ToString() + "]: " + C100slope[q].ToString());
                System.Diagnostics.Debug.Print("C100inter[" + q.ToString() + "]: " + C100inter[q].ToString());
            }

            // The DAC values print after the loop, with the q int forms before the doubles.
            System.Diagnostics.Debug.Print("qDACslope: " + qDACslope.ToString());
            System.Diagnostics.Debug.Print("qDACinter: " + qDACinter.ToString());
            System.Diagnostics.Debug.Print("qDAC4slope: " + qDAC4slope.ToString());
            System.Diagnostics.Debug.Print("qDAC4inter: " + qDAC4inter.ToString());

            System.Diagnostics.Debug.Print("DACslope: " + DACslope.ToString());
            System.Diagnostics.Debug.Print("DACinter: " + DACinter.ToString());
            System.Diagnostics.Debug.Print("DAC4slope: " + DAC4slope.ToString());
            System.Diagnostics.Debug.Print("DAC4inter: " + DAC4inter.ToString());
        }

    }
}
