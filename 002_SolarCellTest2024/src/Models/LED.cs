/*
 * Models one LED as a Lorentzian line centred on Wavelength with full width at half maximum fwhm,
 * and samples that line into Spectrum.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Windows;

namespace telvoTro.Models
{
    public class LED
    {
        public double Wavelength { get; set; }
        public double fwhm { get; set; }
        public List<Point> Spectrum { get; set; } = new List<Point>();

        /// <summary>
        /// Samples in steps of 1 from WlMin up to, but not including, WlMax, and appends to
        /// Spectrum without clearing it. The peak is 100/(π·fwhm), about 1.59 for fwhm 20, and
        /// halves at ±fwhm/2.
        /// </summary>
        public void calcSpec(double WlMin, double WlMax)
        {
            double maxI = double.MinValue;
            for (double wl = WlMin; wl < WlMax; wl++)
            {
                double I = 100 / (fwhm * Math.PI * (1 + 4 * Math.Pow((wl - Wavelength)/fwhm, 2)));
                if (I > maxI)
                    maxI = I;
                Spectrum.Add(new Point(wl, I));
            }
        }
    }
}
