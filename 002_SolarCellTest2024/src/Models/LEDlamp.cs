/*
 * Represents a lamp whose spectrum is picked from the reference spectra held in
 * Globals.Declarations. Setting SelectedLampSpectrumTypeIndex stores the index, replaces Spectrum
 * with the chosen reference list, and then redraws the lamp plot into the shared control over 300
 * to 2000.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Ookii.Dialogs.Wpf;
using System.Collections.Generic;
using System.Windows;
using telvoTro.GraphUtil;
using static telvoTro.Globals.Declarations;

namespace telvoTro.Models
{
    public class LEDlamp : ObservableObject
    {
        private List<string> lampSpectrumTypes = Globals.Declarations.LampSpectrumTypes;
        public List<string> LampSpectrumTypes
        {
            get { return lampSpectrumTypes; }
            set { SetProperty(ref lampSpectrumTypes, value); }
        }
        
        private int selectedLampSpectrumTypeIndex = 0;
        public int SelectedLampSpectrumTypeIndex 
        { 
            get { return selectedLampSpectrumTypeIndex; } 
            set 
            { 
                SetProperty(ref selectedLampSpectrumTypeIndex, value);
                SetLampSpectrum();
                LampDrawing.DrawLampSpectrum(Globals.Declarations.lampSpecCntrl, 300, 2000);

            } 
        }
        /// <summary>
        /// The case is read from the first lamp in Globals.Declarations.Lamps, not from this
        /// instance. An index of 3 or above leaves Spectrum unchanged. Spectrum is then the shared
        /// global list itself, not a copy, so edits to it change the reference data.
        /// </summary>
        private void SetLampSpectrum()
        {
            LEDlamp l = Globals.Declarations.Lamps[0];
            switch (l.SelectedLampSpectrumTypeIndex)
            {
                case 0:
                    Spectrum = Globals.Declarations.AM1_5G;
                    break;
                case 1:
                    Spectrum = Globals.Declarations.AM1_5D;
                    break;
                case 2:
                    Spectrum = Globals.Declarations.AM1_0;
                    break;
                default:
                    break;
            }
        }

        public List<LED> LEDs = new List<LED>();
        public List<Point> Spectrum = new List<Point>();

    }
}
