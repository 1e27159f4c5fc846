/*
 * Holds the name, unit and two numeric coefficients of one data-logger quantity as observable
 * properties, so bound views update whenever SetProperty changes a value. The defaults are a
 * voltage in V with coefficients 1 and 0.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace telvoTro.Models
{
    public class DataLoggerParameters : ObservableObject
    {
        string parametername = "Voltage";
        string unit = "V";
        double Aparameter = 1, Bparameter = 0;
        public string ParameterName { get => parametername; set => SetProperty(ref parametername, value); }
        public string Unit { get => unit; set => SetProperty(ref unit, value); }
        public double AParameter { get => Aparameter; set => SetProperty(ref Aparameter, value); }
        public double BParameter { get => Bparameter; set => SetProperty(ref Bparameter, value); }

    }

}
