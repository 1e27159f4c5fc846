/*
 * Backs a temperature and humidity readout. A command puts a one-shot measurement object on the
 * shared measurement queue, and that object's measure delegate is
 * MeasureMethods.MeasureTempHumFromSHT31. The constructor links the object back to this view model
 * as its owner. Setting Temperature or Humidity also refreshes a whole-number display string for
 * each value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using telvoTro.Globals;
using telvoTro.Models;
using telvoTro.Utilities;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace telvoTro.ViewModels
{
    public class TempHumSensorVM : ObservableObject, IMeasurementOwner
    {
        public ISMU SMU { get; set; } = new SMU8CH();
        /// <summary>
        /// The object is created with IsRecurrent off and the SHT31 method as its delegate; its
        /// owner is set later, in the constructor.
        /// </summary>
        public MeasurementObject measurementObject { get; set; } = new MeasurementObject() { IsRecurrent = false, measureMethod = new MeasurementObject.MeasureMethod(MeasureMethods.MeasureTempHumFromSHT31) };
        private Brush lblBackColor = Brushes.Red;
        public Brush LblBackColor
        {
            get => lblBackColor;
            set => SetProperty(ref lblBackColor, value);
        }

        private string lblText = "";
        public string LblText
        {
            get => lblText;
            set => SetProperty(ref lblText, value);
        }

        public Label lblOwner { get; set; }
        public string BtnStartStopText { get; set; }
        public Brush BtnStartStopBrush { get; set; }

        public int GraphTypeIndex { get; set; }
        public ObservableCollection<string> GraphTypes { get; set; }

        public int SelectedMeasurementIndex { get; set; }

        public SetupTimeStudyVM TimeStudyParameters { get; set; }

        public TempHumSensorVM()
        {
            // This back-reference has to be set here, because a field initializer cannot use this.
            measurementObject.owner = this;
        }

        private double temperature = 0;
        public double Temperature
        {
            get => temperature;
            set  
            {
                SetProperty(ref temperature, value); 
                // The display string is rounded to a whole number, so 23.6 shows as 24.
                StrTemperature=value.ToString("f0"); 
            }

        }

        private double humidity = 0;
        public double Humidity
        {
            get => humidity;
            set
            {
                SetProperty(ref humidity, value);
                StrHumidity = value.ToString("f0");
            }

        }


        /// <summary>
        /// Both display strings show a dash until their value is first set.
        /// </summary>
        private string strTemp = "-";
        public string StrTemperature
        {
            get => strTemp;
            set => SetProperty(ref strTemp, value);
        }

        private string strHum = "-";
        public string StrHumidity
        {
            get => strHum;
            set => SetProperty(ref strHum, value);
        }

        public ICommand cmdMeasureTempHum
        {
            get { return new RelayCommand(Measure); }
        }

        private void Measure()
        {
            // Only enqueues the shared measurement object; the measurement itself does not run
            // here.
            Declarations.MeasurementQueue.EnqueueMeasurement(measurementObject);
        }
    }
}
