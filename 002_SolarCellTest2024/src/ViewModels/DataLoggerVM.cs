/*
 * View model for the data logger of an SMU8CH. It tracks which analog inputs (PT100, 10 V, 5 V, 1
 * V, 20 mA) and which supply outputs (24 V, 12 V, 5 V) are switched on. It also holds the latest
 * readings with display strings and per-input names, units and A/B calibration values. Work
 * reaches the hardware only by placing MeasurementObjects on Declarations.MeasurementQueue. One
 * recurrent object runs MeasureDataLogger at Interval_min, and a fresh one-shot object runs
 * SetDataloggerOutput whenever an output flag changes. Both carry this instance as owner. Commands
 * pick the log file, open the customize window, save or reset the calibration settings, and queue
 * a measurement by hand.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using telvoTro.Globals;
using System.Windows.Controls;
using System.Windows.Input;

using telvoTro.Utilities;
using telvoTro.Models;
using Ookii.Dialogs.Wpf;
using telvoTro.Views;
using System.IO;
using System.Windows;

namespace telvoTro.ViewModels
{
    public class DataLoggerVM : ObservableObject, IMeasurementOwner
    {
        /// <summary>
        /// Input and output switches; each setter below queues work after storing the new value.
        /// </summary>
        private bool pt100isActive = false;
        private bool v10isActive = false;
        private bool v5isActive = false;
        private bool v1isActive = false;
        private bool _mAisActive = false;
        private bool output24VisActive = false;
        private bool output12VisActive = false;
        private bool output5VisActive = false;
        private double interval_min = 10;
        private System.Windows.Media.Brush lblBackColor = System.Windows.Media.Brushes.Red;
        private string lblText = "SMU";
        private string logFile = "";

        /// <summary>
        /// Each numeric reading is paired with a display string that starts as "-" and goes back to
        /// "-" when its input is switched off.
        /// </summary>
        private double lastPT100 = 0;
        private string lastPT100str = "-";
        private double lastV10 = 0;
        private string lastV10str = "-";
        private double lastV5 = 0;
        private string lastV5str = "-";
        private double lastV1 = 0;
        private string lastV1str = "-";
        private double lastmA = 0;
        private string lastmAstr = "-";

        private string varName10V = "10 V";
        private string varName5V = "5 V";
        private string varName1V = "1 V";
        private string varName20mA = "20 mA";
        private string unitName10V = "V";
        private string unitName5V = "V";
        private string unitName1V = "V";
        private string unitName20mA = "mA";
        /// <summary>
        /// Calibration coefficients per input; the A values default to 1 and the B values to 0, the
        /// same values that ResetSettings restores.
        /// </summary>
        private double a10V = 1;
        private double a5V = 1;
        private double a1V = 1;
        private double a20mA = 1;
        private double b10V = 0;
        private double b5V = 0;
        private double b1V = 0;
        private double b20mA = 0;

        private double caseTemp = 0;
        private bool canMeasure = false;

        public ISMU SMU { get; set; } = new SMU8CH();
        public Label lblOwner { get; set; }

        public string BtnStartStopText { get; set; }

        public System.Windows.Media.Brush BtnStartStopBrush { get; set; }

        public int GraphTypeIndex { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<string> GraphTypes { get; set; }
        public int SelectedMeasurementIndex { get; set; }

        public SetupTimeStudyVM TimeStudyParameters { get; set; }


        /// <summary>
        /// The single recurrent measurement for this logger, every 10 minutes by default, using
        /// MeasureDataLogger. The same instance is queued by UpdateMeasObj and by the measure
        /// command.
        /// </summary>
        public MeasurementObject measurementObject { get; set; } = new MeasurementObject() 
        { 
            Interval_min = 10, IsRecurrent=true, 
            measureMethod = new MeasurementObject.MeasureMethod(Utilities.MeasureMethods.MeasureDataLogger) 
        };
        public DataLoggerVM()
        {
            // The owner link lets the measure method reach this view model; it cannot be set in
            // the initializer above because "this" is not available there.
            measurementObject.owner = this;
        }

        #region datalogger

        public bool PT100isActive
        {
            get => pt100isActive;
            // Store first, then UpdateMeasObj, because UpdateMeasObj reads the active flags
            // through these properties. The same order is used for the other four inputs.
            set {
                SetProperty(ref pt100isActive, value);
                UpdateMeasObj();
                // Only the display string is reset; LastPT100 keeps its last numeric value.
                if (!value) LastPT100str = "-";
            }
        }
        public bool V10isActive
        {
            get => v10isActive;
            set
            {
                SetProperty(ref v10isActive, value);
                UpdateMeasObj();
                if (!value) LastV10str = "-";
            }
        }
        public bool V5isActive
        {
            get => v5isActive;
            set
            {
                SetProperty(ref v5isActive, value);
                UpdateMeasObj();
                if (!value) LastV5str = "-";
            }
        }
        public bool V1isActive
        {
            get => v1isActive;
            set
            {
                SetProperty(ref v1isActive, value);
                UpdateMeasObj();
                if (!value) LastV1str = "-";
            }
        }

        public bool mAisActive
        {
            get => _mAisActive;
            set
            {
                SetProperty(ref _mAisActive, value);
                UpdateMeasObj();
                if (!value) LastmAstr = "-";
            }
        }
        
        /// <summary>
        /// Output switches do not affect CanMeasure; each change queues a separate output-setting
        /// job.
        /// </summary>
        public bool Output24VisActive
        {
            get=>output24VisActive;
            set
            {
                SetProperty(ref output24VisActive, value);
                UpdateOutputs();
            }
        }
        public bool Output12VisActive
        {
            get => output12VisActive;
            set
            {
                SetProperty(ref output12VisActive, value);
                UpdateOutputs();
            }
        }
        public bool Output5VisActive
        {
            get => output5VisActive;
            set
            {
                SetProperty(ref output5VisActive, value);
                UpdateOutputs();
            }
        }

        public double Interval_min
        {
            get => interval_min;
            set
            {
                // The new interval is copied into measurementObject before UpdateMeasObj queues
                // it, so the queued object carries the updated value.
                SetProperty(ref interval_min, value);
                if(measurementObject!=null)
                {
                    measurementObject.Interval_min= value;
                    UpdateMeasObj();
                }
            }
        }
        public System.Windows.Media.Brush LblBackColor { get => lblBackColor; set => SetProperty(ref lblBackColor, value); }

        public string LblText { get => lblText; set => SetProperty(ref lblText, value); }

        public string LogFile { get => logFile; set => SetProperty(ref logFile, value); }

        /// <summary>
        /// Casting to int truncates toward zero and drops the fraction: 21.9 shows as "21", and
        /// -0.7 shows as "0".
        /// </summary>
        public double LastPT100 { get => lastPT100; set { SetProperty(ref lastPT100, value); LastPT100str = ((int)lastPT100).ToString(); } }
        public string LastPT100str { get => lastPT100str; set => SetProperty(ref lastPT100str, value); }

        /// <summary>
        /// Truncates to one decimal rather than rounding: 3.47 gives 34 and then 3.4. Text follows
        /// the current culture's decimal separator. The same is done for the 5 V and 1 V inputs.
        /// </summary>
        public double LastV10 { get => lastV10; set { SetProperty(ref lastV10, value); LastV10str = ((int)((lastV10 * 10)) / 10.0).ToString(); } }
        public string LastV10str { get => lastV10str; set => SetProperty(ref lastV10str, value); }

        public double LastV5 { get => lastV5; set { SetProperty(ref lastV5, value); LastV5str = ((int)((lastV5 * 10)) / 10.0).ToString(); } }
        public string LastV5str { get => lastV5str; set => SetProperty(ref lastV5str, value); }

        public double LastV1 { get => lastV1; set { SetProperty(ref lastV1, value); LastV1str = ((int)((lastV1 * 10)) / 10.0).ToString(); } }
        public string LastV1str { get => lastV1str; set => SetProperty(ref lastV1str, value); }

        /// <summary>
        /// Two decimals by the same truncation: 12.345 gives 1234 and then 12.34.
        /// </summary>
        public double LastmA { get => lastmA; set { SetProperty(ref lastmA, value); LastmAstr = ((int)((lastmA * 100)) / 100.0).ToString(); } }
        public string LastmAstr { get => lastmAstr; set => SetProperty(ref lastmAstr, value); }

        /// <summary>
        /// Whenever at least one input is active, the recurrent measurement object is queued again
        /// and CanMeasure becomes true. With every input off, nothing is queued and CanMeasure
        /// becomes false. This runs on every toggle and on every interval change.
        /// </summary>
        private void UpdateMeasObj()
        {
            if (PT100isActive || V10isActive || V5isActive || V1isActive || mAisActive)
            {
                Declarations.MeasurementQueue.EnqueueMeasurement(measurementObject);
                CanMeasure = true;
            }
            else CanMeasure = false;
        }

        private void UpdateOutputs()
        {
            // A new one-shot object on each call, not the recurrent one, so the output change is
            // carried out through the same queue as the readings.
            Declarations.MeasurementQueue.EnqueueMeasurement(new MeasurementObject() { owner=this, measureMethod=new MeasurementObject.MeasureMethod(MeasureMethods.SetDataloggerOutput) });

        }

        #region calibrate
        public string VarName10V { get => varName10V; set => SetProperty(ref varName10V, value); }

        public string VarName5V { get => varName5V; set => SetProperty(ref varName5V, value); }
        public string VarName1V { get => varName1V; set => SetProperty(ref varName1V, value); }
        public string VarName20mA { get => varName20mA; set => SetProperty(ref varName20mA, value); }
        public string UnitName10V { get => unitName10V; set => SetProperty(ref unitName10V, value); }
        public string UnitName5V { get => unitName5V; set => SetProperty(ref unitName5V, value); }
        public string UnitName1V { get => unitName1V; set => SetProperty(ref unitName1V, value); }
        public string UnitName20mA { get => unitName20mA; set => SetProperty(ref unitName20mA, value); }
        public double A10V { get => a10V; set => SetProperty(ref a10V, value); }
        public double A5V { get => a5V; set => SetProperty(ref a5V, value); }
        public double A1V { get => a1V; set => SetProperty(ref a1V, value); }
        public double A20mA { get => a20mA; set => SetProperty(ref a20mA, value); }
        public double B10V { get => b10V; set => SetProperty(ref b10V, value); }
        public double B5V { get => b5V; set => SetProperty(ref b5V, value); }
        public double B1V { get => b1V; set => SetProperty(ref b1V, value); }
        public double B20mA { get => b20mA; set => SetProperty(ref b20mA, value); }
        #endregion

        public double CaseTemp { get => caseTemp; set => SetProperty(ref caseTemp, value); }
        public bool CanMeasure { get => canMeasure; set => SetProperty(ref canMeasure, value); }

        #region commands

        /// <summary>
        /// Each get returns a new RelayCommand wrapping the private method; the other commands work
        /// the same way.
        /// </summary>
        public ICommand cmdSetFileName
        {
            get
            {
                return new RelayCommand(SetFileName);
            }
        }
        /// <summary>
        /// Lets the user pick the log file. A new file gets a tab-separated header row. An existing
        /// file is deleted and restarted with the header only if the user answers Yes; on No its
        /// contents are left as they are. Cancelling the dialog leaves LogFile unchanged.
        /// </summary>
        private void SetFileName()
        {
            VistaSaveFileDialog dlg = new VistaSaveFileDialog();
            dlg.Filter = "Text Files (*.txt)|*.txt";
            dlg.DefaultExt = ".txt";
            if(dlg.ShowDialog()==true)
            {
                LogFile = dlg.FileName;
                if(System.IO.File.Exists(LogFile))
                {
                    MessageBoxResult res = MessageBox.Show("Do you want to clear the file?", "Warning",MessageBoxButton.YesNo);
                    if(res== MessageBoxResult.Yes)
                    {
                        System.IO.File.Delete(LogFile);
                        StreamWriter sw = new StreamWriter(LogFile);
                        // The column order of this header is PT100, V10, V5, V1, mA.
                        sw.WriteLine("Date/Time\tPT100\tV10\tV5\tV1\tmA");
                        sw.Close();
                        sw.Dispose();
                    }
                }
                else
                {
                    StreamWriter sw = new StreamWriter(LogFile);
                    sw.WriteLine("Date/Time\tPT100\tV10\tV5\tV1\tmA");
                    sw.Close();
                    sw.Dispose();
                }
            }
        }

        public ICommand cmdCustomize
        {
            get
            {
                return new RelayCommand(customize);
            }
        }
        private void customize()
        {
            // The window is shown modelessly with this instance as its DataContext, so edits there
            // change these properties directly.
            wndCustomizeDatalogger wnd = new wndCustomizeDatalogger();
            wnd.vm = this;
            wnd.DataContext = wnd.vm;
            wnd.Show();
        }

        public ICommand cmdPersistSettings
        {
            get
            {
                return new RelayCommand(PersistSettings);
            }
        }
        private void PersistSettings()
        {
            // Writing the settings to storage is left to IOservice, which receives the whole view
            // model.
            IOservice.SaveDataLoggerSettings(this);
        }
        public ICommand cmdResetSettings
        {
            get
            {
                return new RelayCommand(ResetSettings);
            }
        }
        /// <summary>
        /// Restores labels, units and calibration. The labels become range-style names such as
        /// "0-10V", not the "10 V" style used as field defaults.
        /// </summary>
        private void ResetSettings()
        {
            VarName10V = "0-10V";
            VarName5V = "0-5V";
            VarName1V = "0-1V";
            VarName20mA = "0-20mA";
            UnitName10V = "V";
            UnitName5V = "V";
            UnitName1V = "V";
            UnitName20mA = "mA";
            A10V = 1;
            A5V = 1;
            A1V = 1;
            A20mA = 1;
            B10V = 0;
            B5V = 0;
            B1V = 0;
            B20mA = 0;
        }

        public ICommand cmdMeasure
        {
            get
            {
                return new RelayCommand(measure);
            }
        }
        private void measure()
        {
            // Queues the recurrent measurement object immediately, independent of CanMeasure.
            Declarations.MeasurementQueue.EnqueueMeasurement(measurementObject);
        }
        #endregion
        #endregion
    }
}
