/*
 * View model for one measurement channel on a source-measure unit. It holds the channel's IV and
 * MPP parameters, its list of measured IV curves, the button and visibility state the view binds
 * to, and a small Label created in code that selects the channel when clicked. During a run it
 * redraws the live curve on each point added. When a run ends it redraws the graph and, for a
 * measurement index above 0, saves the newest curve to the data folder and the summary. It then
 * rebuilds the results table from at most the last 21 curves and raises IVlistHaveBeenUpdated. An
 * Application.Current dispatcher must exist when a channel is built, since the constructor and the
 * FullName setter marshal work onto it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using telvoTro.Globals;
using telvoTro.GraphUtil;
using telvoTro.Models;
using telvoTro.Utilities;
using telvoTro.Views;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static telvoTro.Globals.Declarations;

namespace telvoTro.ViewModels
{
    public class Channel : ObservableObject, IMeasurementOwner
    {
        public bool TimeStudySetupFinished { get; set; } = false;

        public int ChannelIndexInSMU { get; set; } = 0;
        public int SMUindex { get; set; } = 0;
        public CalibrationParameters CalibrationParameters { get; set; } = new CalibrationParameters();
        public SetupTimeStudyVM TimeStudyParameters
        {
            get => timeStudyParameters;
            set => SetProperty(ref timeStudyParameters, value, nameof(TimeStudyParameters));
        }
        private SetupTimeStudyVM timeStudyParameters = new SetupTimeStudyVM();
        public MeasurementObject measurementObject { get; set; } = new MeasurementObject();

        public List<IVdata> IVdataList { get; set; } = new List<IVdata>();

        /// <summary>
        /// Raised with Invoke and not a null-conditional call, so a handler must be attached before
        /// a measurement finishes; with none, the raise throws NullReferenceException.
        /// </summary>
        public EventHandler IVlistHaveBeenUpdated;
        public EventHandler TempDataChanged;

        public IVdata tempIVdata { get; set; } = new IVdata();

 
        public List<string> IVscanDirections
        {
            get;
        } = new List<string>()
        {
            "Fwd.",
            "Rev.",
            "Rev. then Fwd."
        };

        public List<string> CurrentRanges { get; set; } = new List<string>();


        public IVparameters ivParameters { get; set; } = new IVparameters();
        public MPPparameters mppParameters { get; set; } = new MPPparameters();

        public bool CanChangeTimeStudyParam
        {
            get => canChangeTimeStudyParam;
            set => SetProperty(ref canChangeTimeStudyParam, value, nameof(CanChangeTimeStudyParam));
        }
        private bool canChangeTimeStudyParam = true;

        public ObservableCollection<IVparm> IVparamList { get; set; } = new ObservableCollection<IVparm>();

        /// <summary>
        /// Row index in IVparamList, not in IVdataList; -1 means no row is selected.
        /// saveSelectedIVindex maps it back through the row's stored IVindex.
        /// </summary>
        public int SelectedIVindex
        {
            get => selectedIVindex;
            set
            {
                SetProperty(ref selectedIVindex, value, nameof(SelectedIVindex));
            }
        }
        private int selectedIVindex = -1;

        public static List<string> MeasurementTypeList { get; set; } = new List<string>()
        { 
             "Single IV",
             "IV TimeStudy", 
             "MPP TimeStudy" 
        };

        public Visibility MeasurementTypeVis { get; } = Visibility.Visible;

        public bool MeasurementTypeCanChange
        {
            get => measurementTypeCanChange;
            set => SetProperty(ref measurementTypeCanChange, value, nameof(MeasurementTypeCanChange));
        }
        private bool measurementTypeCanChange = true;

        public string ShortName { get; set; }
        public string FullName
        {
            get => fullName;
            // The label text is set synchronously on the UI thread through the dispatcher, so
            // lblOwner must already exist; the constructor creates it before any name can be
            // assigned.
            set
            {
                SetProperty(ref fullName, value, nameof(FullName));
                Application.Current.Dispatcher.Invoke(setLblContent);            
            }
        }
        private string fullName = "";

        

        public string Vlimits
        {
            get => vLimits;
            set => SetProperty(ref vLimits, value, nameof(Vlimits));
        }
        private string vLimits = "+/-1V";

        public string Climits
        {
            get => cLimits;
            set => SetProperty(ref cLimits, value, nameof(Climits));
        }
        private string cLimits = "";

        private int selectedMeasurementIndex = 0;
        public int SelectedMeasurementIndex
        {
            get => selectedMeasurementIndex;
            set
            {
                // SetProperty returns true only when the value really differs, so re-selecting the
                // same measurement type does not re-run the change handler.
                if(SetProperty(ref selectedMeasurementIndex, value, nameof(SelectedMeasurementIndex)))
                    MeasurementChangedMethods.OnChannelMeasurementChanged(this,value);
            }
        }

        public string NameWithSMU
        {
            get
            {               
                return FullName + " " + SMU.Name;
            }
        }





        Visibility ivParameterVis = Visibility.Visible;
        public Visibility IVParameterVis
        {
            get => ivParameterVis;
            set => SetProperty(ref ivParameterVis, value, nameof(IVParameterVis));
        }

        Visibility mppParameterVis = Visibility.Collapsed;
        public Visibility MPPParameterVis
        {
            get => mppParameterVis;
            set => SetProperty(ref mppParameterVis, value, nameof(MPPParameterVis));
        }

        Visibility ivAndMPPvis = Visibility.Visible;
        public Visibility IVAndMPPVis
        {
            get => ivAndMPPvis;
            set => SetProperty(ref ivAndMPPvis,value,nameof(IVAndMPPVis));
        }

        Visibility rangesVis = Visibility.Visible;
        public Visibility RangesVis
        {
            get => rangesVis;
            set => SetProperty(ref rangesVis,value,nameof(RangesVis));
        }


        Visibility timestudyVis = Visibility.Collapsed;
        public Visibility TimeStudyVis
        {
            get => timestudyVis;
            set => SetProperty(ref timestudyVis, value,nameof(TimeStudyVis));
        }

        Visibility dataloggerVis = Visibility.Collapsed;
        public Visibility DataLoggerVis
        {
            get => dataloggerVis;
            set => SetProperty(ref dataloggerVis, value, nameof(DataLoggerVis));
        }

        Visibility twoFourWireVis= Visibility.Collapsed;
        public Visibility TwoFourWireVis
        { 
            get => twoFourWireVis;
            set => SetProperty(ref twoFourWireVis, value, nameof(TwoFourWireVis));
        }

        public Label lblOwner { get; set; }

        double area = 1.0;
        public double Area
        {
            get => area;
            set => SetProperty(ref area, value, nameof(Area));
        }


        double lamppower = 1000;
        public double LampPower
        {
            get => lamppower;
            set => SetProperty(ref lamppower, value, nameof(LampPower));
        }


       




        string groupIndex = "-";
        public string GroupIndex
        {
            get => groupIndex;
            set => SetProperty(ref groupIndex, value, nameof(GroupIndex));
        }

        bool isActive = false;
        public bool IsActive
        {
            get => isActive;
            set
            {
                SetProperty(ref isActive, value, nameof(IsActive));
                // A running channel locks its time-study parameters and an idle one unlocks them,
                // so the two flags always stay opposite after this setter.
                CanChangeTimeStudyParam = !value;
            }
        }

        string btnStartStopText = "Start";
        public string BtnStartStopText
        {
            get => btnStartStopText;
            set => SetProperty(ref btnStartStopText, value, nameof(BtnStartStopText));
        }

        Brush btnStartStopBrush = Brushes.Green;
        public Brush BtnStartStopBrush
        {
            get => btnStartStopBrush;
            set => SetProperty(ref btnStartStopBrush, value, nameof(BtnStartStopBrush));
        }

        bool btnStartStopIsEnabled = true;
        public bool BtnStartStopIsEnabled
        {
            get => btnStartStopIsEnabled;
            set => SetProperty(ref btnStartStopIsEnabled, value, nameof(BtnStartStopIsEnabled));
        }

        public string ColName
        {
            get => "Index";
        }

        public double ColWidth
        {
            get => 50.0;
        }

        int graphTypeIndex = 0;
        /// <summary>
        /// Holds a reference to the shared collection from Declarations rather than a copy, so
        /// every channel sees the same list unless GraphTypes is assigned a new one.
        /// </summary>
        ObservableCollection<string> graphTypes = Globals.Declarations.GraphTypes;
        public ObservableCollection<string> GraphTypes
        {
            get => graphTypes;
            set => SetProperty(ref graphTypes, value, nameof(GraphTypes));
        }
        public int GraphTypeIndex
        {
            get => graphTypeIndex;
            set
            {
                // The graph type is worked out again from the new index, and the axis titles are
                // set before rescaling so the scaled graph shows matching titles. ScaleGraph does
                // nothing while the channel has no data.
                SetProperty(ref graphTypeIndex, value, nameof(GraphTypeIndex));
                var gType = GraphUtil.GraphUtil.GetGraphType(GraphTypes, graphTypeIndex);
                GraphService.SetAxisTitles(gType);
                ScaleGraph();
            }
        }

        List<string> voltageRanges = new List<string>();
        public List<string> VoltageRanges
        {
            get => voltageRanges;
            set => SetProperty(ref voltageRanges, value, nameof(VoltageRanges));
        }

        bool parametersCanChange = true;
        public bool ParametersCanChange
        {
            get => parametersCanChange;
            set  => SetProperty(ref parametersCanChange, value, nameof(ParametersCanChange));
        }

        bool areaCanChange = true;
        public bool AreaCanChange
        {
            get => areaCanChange;
            set => SetProperty(ref areaCanChange, value, nameof(AreaCanChange));
        }

       
        /// <summary>
        /// The field initializer bypasses the SMU setter, so Vlimits keeps "+/-1V" and Climits
        /// stays empty until SMU is assigned through the property.
        /// </summary>
        ISMU smu = new SMU8CH();

        public ISMU SMU
        {
            get => smu;
            set
            {
                SetProperty(ref smu, value, nameof(SMU));
                // The exact type is compared, so a subclass of either SMU class matches neither
                // branch and leaves both limit labels unchanged. For a 4-channel unit with limits
                // -1 and 2, the labels become "-1 to 2V", and the current limits are written with
                // an "mA" suffix.
                if (smu.GetType() == typeof(SMU4CH))
                {
                    Vlimits = ivParameters.Neg4CHVoltageLimit.ToString() + " to " + ivParameters.Pos4CHVoltageLimit.ToString() + "V";
                    Climits= ivParameters.Neg4CHCurrentLimit.ToString() + " to " + ivParameters.Pos4CHCurrentLimit.ToString() + "mA";
                }
                else if (smu.GetType() == typeof(SMU8CH))
                {
                    Vlimits = smu.VoltageRanges[0];
                    Climits = smu.CurrentRanges[0];
                }
            }
        }

        bool isCalCellChannel = false;
        public bool IsCalCellChannel
        {
            get => isCalCellChannel;
            set
            {
                SetProperty(ref isCalCellChannel, value, nameof(IsCalCellChannel));

                // A calibration-cell channel can never be started from its own button. Clearing
                // the flag re-enables the button only for measurement index 0; any other index
                // leaves the button as it was.
                if (value == true)
                    BtnStartStopIsEnabled = false;
                else
                {
                    
                    if (SelectedMeasurementIndex == 0)
                        BtnStartStopIsEnabled = true;
                   
                }


            }
        }

        /// <summary>
        /// Each channel subscribes to the static IVpointAdded event, so every instance is told of
        /// every added point. AfterIVpointAdded and DrawTempIV then narrow drawing to the selected
        /// channel and an IV-style graph.
        /// </summary>
        public Channel()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                CreateLabel();
            });
            
            MeasureMethods.IVpointAdded += AfterIVpointAdded;
        }

        void CreateLabel()
        {
            lblOwner = new Label();
            lblOwner.Width = 80;
            lblOwner.Height = 30;
            lblOwner.Background = Brushes.LightGray;

            lblOwner.Margin = new Thickness(0, 0, 5, 5);

            lblOwner.HorizontalContentAlignment = HorizontalAlignment.Center;
            lblOwner.MouseDown += lbl_MouseDown;
        }

        void setLblContent()
        {
            lblOwner.Content = FullName;
        }

      

        private void lbl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MeasurementOwnerSelection.SelectMeasurementOwner(this);
        }

        public ICommand cmdStartStop
        {
            get => new RelayCommand(startStopClick);
        }
        /// <summary>
        /// Once the start/stop handler has run, a channel with no curves yet gets its axes scaled
        /// from the configured IV parameters, because ScaleGraph needs at least one curve to scale
        /// from.
        /// </summary>
        private void startStopClick()
        {
            BtnStartStop.BtnStartStop_Click(this);
            if (IVdataList.Count == 0)
                GraphService.ScaleGraphFromSettings(ivParameters, GraphUtil.GraphUtil.GetGraphType(GraphTypes, graphTypeIndex), smu);
        }

        /// <summary>
        /// Follows the same redraw, save and table-rebuild steps as AfterMeasurementHasFinished. It
        /// differs in that it does not reset the Start button and does not raise
        /// IVlistHaveBeenUpdated.
        /// </summary>
        public void AfterReverseIVHasfinished()
        {
            Application.Current.Dispatcher.Invoke(graph.RedrawAll);

            // Saving is skipped for index 0. For a higher index, both saves read the last element
            // of IVdataList, so the list must not be empty here.
            if (selectedMeasurementIndex > 0)
            {
                Application.Current.Dispatcher.Invoke(saveLatestIV);        // save latest data            
                Application.Current.Dispatcher.Invoke(SaveLatestIVtoSummary);
            }
            IVparamList.Clear();
            // The window starts 21 curves before the end and skips negative positions. With 30
            // curves, i runs from 9 to 29 and gives 21 rows; with 5 curves, i runs from -16 to 4
            // and only positions 0 to 4 are added.
            for (int i = IVdataList.Count - 21; i < IVdataList.Count; i++)
            {
                if (i > -1)
                {
                    IVdata ivData = IVdataList[i];
                    IVparm ivParam = new IVparm();
                    // The first value is the curve's 1-based position for display. The last
                    // argument stores the raw list position, which saveSelectedIVindex later uses
                    // to find the curve.
                    ivParam.SetParam((IVdataList.IndexOf(ivData) + 1).ToString(),
                        ivData.PCE, ivData.Voc, ivData.Isc, ivData.Jsc, ivData.FF,
                        ivData.MPPV, ivData.MPPI, ivData.Rs, ivData.Rsh, ivData.DateOfMeasurement,i);
                    // Only the newest curve's row is red; all older rows in the table are gray.
                    if (i != IVdataList.Count - 1)
                        ivParam.StrColor = Brushes.Gray;
                    else
                        ivParam.StrColor = Brushes.Red;
                    IVparamList.Add(ivParam);
                }
            }
        }
        public void AfterMeasurementHasFinished()
        {
            // Only measurement index 0 returns the button to its green Start state and unlocks the
            // measurement type here. For higher indices this method does not touch that button
            // state.
            if (SelectedMeasurementIndex == 0)
            {
                BtnStartStopText = "Start";
                BtnStartStopBrush = Brushes.Green;
                MeasurementTypeCanChange = true;
            }

            Application.Current.Dispatcher.Invoke(graph.RedrawAll);

            // For indices above 0 the update event fires before the table is rebuilt, and it fires
            // even on an empty list; saving first needs at least one curve.
            if (selectedMeasurementIndex > 0)
            {
                Application.Current.Dispatcher.Invoke(saveLatestIV);        // save latest data            
                Application.Current.Dispatcher.Invoke(SaveLatestIVtoSummary);
                IVlistHaveBeenUpdated.Invoke(this, EventArgs.Empty);
            }

            // Rebuilds the table the same way as AfterReverseIVHasfinished: at most the last 21
            // curves, with the newest row in red.
            IVparamList.Clear();
            for (int i = IVdataList.Count - 21; i < IVdataList.Count; i++)
            {
                if (i > -1)
                {
                    IVdata ivData = IVdataList[i];
                    IVparm ivParam = new IVparm();
                    ivParam.SetParam((IVdataList.IndexOf(ivData) + 1).ToString(), 
                        ivData.PCE, ivData.Voc, ivData.Isc, ivData.Jsc, ivData.FF, 
                        ivData.MPPV, ivData.MPPI, ivData.Rs, ivData.Rsh,ivData.DateOfMeasurement, i);
                    if (i != IVdataList.Count - 1)
                        ivParam.StrColor = Brushes.Gray;
                    else
                        ivParam.StrColor = Brushes.Red;
                    IVparamList.Add(ivParam);
                }
            }
            // For index 0 the event is raised only after the table is rebuilt and only when curves
            // exist, so listeners are not told about an empty run.
            if (IVdataList.Count > 0 && selectedMeasurementIndex == 0)
            {
                IVlistHaveBeenUpdated.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when IVdataList is empty, since index Count - 1
        /// becomes -1.
        /// </summary>
        public void saveLatestIV()
        {
            var dateOfMeas = IVdataList[IVdataList.Count - 1].DateOfMeasurement;
            // The name is the date as two-digit month, day and year, then an underscore, then the
            // 24-hour time. A curve taken at 14:05:09 therefore ends in "_140509", and curves
            // taken within the same second get the same file name.
            var strFullDate = dateOfMeas.ToString("MMddyy") + "_" + dateOfMeas.ToString("HHmmss");

            var fn = TimeStudyParameters.DataFolder + "//" + strFullDate + ".txt";
            IOservice.SaveIVdata(this, IVdataList[IVdataList.Count-1], fn);      // automatically saves in study data folder
        }

        /// <summary>
        /// Writes the newest curve only, so it has the same non-empty precondition as saveLatestIV.
        /// </summary>
        public void SaveLatestIVtoSummary()
        {
            IOservice.SaveSummaryData(this, IVdataList[IVdataList.Count - 1]);
        }

        public void AfterIVpointAdded(object sender, EventArgs e)
        {
            // The graph type is read on each added point, so switching graph type mid-run changes
            // at once whether the live curve is drawn.
            var gtype = GraphUtil.GraphUtil.GetGraphType(GraphTypes, GraphTypeIndex);

            // Live drawing happens only for graph types plotted against voltage; all other graph
            // types ignore added points until the run finishes.
            if (gtype == GraphType.IvsV ||
                gtype == GraphType.JvsV ||
                gtype == GraphType.PvsV ||
                gtype == GraphType.logIvsV)
            {
                // Dispatcher.Invoke blocks the calling thread until the draw has run on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(DrawTempIV);
            }
        }

        public void DrawTempIV()
        {
            // All channels receive the point event, but only the channel currently selected
            // through its label draws the temporary curve.
            if (MeasurementOwnerSelection.SelectedChannel == this)
                GraphService.DrawTempChannelCurve(this);
            
        }

        public ICommand cmdSetupTimeStudy
        {
            get => new RelayCommand(SetupTimeStudy_Click);
        }
        private void SetupTimeStudy_Click()
        {
            SetupTimeStudyService.SetupTimeStudyOnChannel(this);
        }

        public ICommand cmdScaleGraph
        {
            get => new RelayCommand(ScaleGraph);
        }

        /// <summary>
        /// Scales the graph to the newest curve; with no curves it leaves the graph unchanged.
        /// </summary>
        public void ScaleGraph()
        {
            if (IVdataList.Count > 0)
            {
                GraphService.ScaleFromChannel(this, IVdataList[IVdataList.Count - 1]);
            }
        }

        public ICommand cmdShowRangesWnd
        {
            get => new RelayCommand(ShowVoltageAndCurrentRangeWnd);
        }

        private void ShowVoltageAndCurrentRangeWnd()
        {
            // The dialog's DataContext is filled from ivParameters. Values are copied back only
            // when ShowDialog returns true, so cancelling or closing leaves the parameters and
            // labels as they were.
            if (SMU.GetType() == typeof(SMU8CH))
            {
                wnd8CHranges wnd = new wnd8CHranges();
                
                var dc = wnd.DataContext as Ranges8CH;
                dc.VoltageRangeIndex = ivParameters.VoltageRange;
                dc.CurrentRangeIndex = ivParameters.CurrentRange;
                dc.CurrentLimit = ivParameters.CurrentLimit8CH;
                dc.ChannelName = FullName;

                var bl = wnd.ShowDialog();
                if (bl == true)
                {
                    // The chosen range index is written into both the pga index fields and the
                    // range fields, so the two pairs match after an accepted dialog.
                    ivParameters.vpgaIndex = dc.VoltageRangeIndex;
                    ivParameters.cpgaIndex = dc.CurrentRangeIndex;
                    ivParameters.VoltageRange = dc.VoltageRangeIndex;
                    ivParameters.CurrentRange = dc.CurrentRangeIndex;
                    ivParameters.CurrentLimit8CH = dc.CurrentLimit;
                    // The label text is taken from the SMU's own range lists at the chosen
                    // indices, so each index must be valid for those lists.
                    Vlimits = SMU.VoltageRanges[dc.VoltageRangeIndex];
                    Climits = SMU.CurrentRanges[dc.CurrentRangeIndex];
                }
                
            }
            else if ( SMU.GetType() == typeof(SMU4CH))
            {
                // The 4-channel dialog edits signed voltage and current limits and a current pga
                // index instead of range indices. The labels are then rebuilt in the same "to"
                // format the SMU setter uses.
                wnd4CHranges wnd = new wnd4CHranges();

                var dc = wnd.DataContext as Ranges4CH;
                dc.NegVoltageLimit = ivParameters.Neg4CHVoltageLimit;
                dc.PosVoltageLimit = ivParameters.Pos4CHVoltageLimit;
                dc.NegCurrentLimit = ivParameters.Neg4CHCurrentLimit;
                dc.PosCurrentLimit = ivParameters.Pos4CHCurrentLimit;
                dc.SelectedCpgaIndex = ivParameters.cpgaIndex;
                dc.ChannelName = FullName;

                var bl = wnd.ShowDialog();
                if (bl == true)
                {
                    ivParameters.Neg4CHVoltageLimit = dc.NegVoltageLimit;
                    ivParameters.Pos4CHVoltageLimit = dc.PosVoltageLimit;
                    ivParameters.Neg4CHCurrentLimit = dc.NegCurrentLimit;
                    ivParameters.Pos4CHCurrentLimit = dc.PosCurrentLimit;                   
                    ivParameters.cpgaIndex = dc.SelectedCpgaIndex;

                    // update labels
                    Vlimits = ivParameters.Neg4CHVoltageLimit.ToString() + " to " + ivParameters.Pos4CHVoltageLimit.ToString() + "V";
                    Climits = ivParameters.Neg4CHCurrentLimit.ToString() + " to " + ivParameters.Pos4CHCurrentLimit.ToString() + "mA";
                }
            }
        }

        public ICommand cmdSetDataFolder
        {
            get => new RelayCommand(SetDataFolder);
        }
        /// <summary>
        /// The path is stored only when the folder dialog returns true. Measurement index 2 hides
        /// the voltage-after-measurement option, and every other index shows it.
        /// </summary>
        private void SetDataFolder()
        {
            VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog();
            var res = dialog.ShowDialog();
            if (res == true)
            {
                // The option's visibility is set here as well as the folder, so it reflects the
                // measurement index current at the moment the folder is chosen.
                if (selectedMeasurementIndex == 2)
                    TimeStudyParameters.VoltageAfterMeasVis = Visibility.Collapsed;
                else
                    TimeStudyParameters.VoltageAfterMeasVis = Visibility.Visible;
                TimeStudyParameters.DataFolder = dialog.SelectedPath;
            }
        }

        public ICommand cmdSaveSelectedIVindex
        {
            get => new RelayCommand(saveSelectedIVindex);
        }

        /// <summary>
        /// Does nothing without curves or without a selected row. The row's stored IVindex picks
        /// the curve, so the saved curve is the one shown in that row even though the table holds
        /// only the last 21 curves.
        /// </summary>
        private void saveSelectedIVindex()
        {
            if(IVdataList.Count > 0)
            {
                if(selectedIVindex > - 1 && selectedIVindex < IVdataList.Count)
                {
                    // Any exception from the lookup or the save is caught and reported only as a
                    // message box; nothing is rethrown to the caller.
                    try
                    {
                        var index = IVparamList[selectedIVindex].IVindex;
                        var ivData = IVdataList[index];
                        IOservice.GetFileNameAndsaveIVdata(this, ivData);
                    }
                    catch
                    {
                        MessageBox.Show("Error in saving IV data");
                    }  
                }
            }
        }
    }
}
