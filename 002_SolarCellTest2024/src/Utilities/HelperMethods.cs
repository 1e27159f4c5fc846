/*
 * Computes how many steps a group's IV sweep would take and shows a warning dialog when that count
 * is above 50.
 */
using telvoTro.ViewModels;
using System.Windows;

namespace telvoTro.Utilities
{
    public static class HelperMethods
    {
        public static void WarningIfSyncMeasHasTooManyPoints(Group g)
        {
            var vs = g.ivParameters.Vmin;
            var ve = g.ivParameters.Vmax;
            var vstep = g.ivParameters.Vstep;
            // Vstep is divided by 1000 first, so a span of 1 with Vstep 10 gives 100 steps; the
            // int cast drops any fraction.
            var steps = (int)((ve-vs) / (vstep / 1000));
            if (steps > 50) MessageBox.Show("The number of steps in the IV curve is " + steps + "\nThe maximum is 50 steps", "Warning");
        }
    }
}
