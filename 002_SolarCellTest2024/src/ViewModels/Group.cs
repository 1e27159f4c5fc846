/*
 * A group of channels that is measured and displayed as one unit. It derives from Channel, so it
 * reuses the single-channel IV parameters and start/stop state. Changes made on the group, such as
 * the area, the IV parameters and the graph type, are pushed down to the member channels or to the
 * shared graph. A click on its label selects it as the current measurement owner. After a run,
 * AfterMeasurementHasFinished redraws the graph, saves each channel's latest IV data for time
 * studies, and rebuilds IVparamList from each channel's newest result.
 */
using CommunityToolkit.Mvvm.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System;
using telvoTro.GraphUtil;
using telvoTro.Utilities;
using telvoTro.Globals;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using telvoTro.Models;
using System.Windows.Input;

namespace telvoTro.ViewModels
{
    public class Group : Channel, IMeasurementOwner
    {
        public TextBlock txtGroupName { get; set; } = new TextBlock();

        public MeasurementType MeasurementType { get; set; } = MeasurementType.IV_TimeStudy_Async;
        public double ColWidth { get { return 100; } }
        public List<Channel> Channels { get; set; } = new List<Channel>();

        /// <summary>
        /// The order defines SelectedMeasurementIndex: 0 is "Single IV", 1 is "IV TimeStudy", 2 is
        /// "IV TimeStudy (sync)" and 3 is "MPP TimeStudy".
        /// </summary>
        public List<string> MeasurementTypeList { get; set; } = new List<string>()
        {
            "Single IV",
            "IV TimeStudy",
            "IV TimeStudy (sync)",
            "MPP TimeStudy"
        };

        /// <summary>
        /// Starts at 1, the IV time study.
        /// </summary>
        private int selectedMeasurementIndex = 1;

        private Visibility allParameterVis = Visibility.Collapsed;

        private Visibility areaVis = Visibility.Visible;

        #region Area
        private double area = 1;
        public double Area
        {
            get => area;
            // The new area is copied to each channel currently in Channels only while IsSameArea
            // is true. With it false, each channel keeps its own area.
            set
            {
                SetProperty(ref area, value);
                if (isSameArea)
                {
                    foreach (Channel ch in Channels) 
                    { 
                        ch.Area = value; 
                    }
                }
            }
        }
        private bool isSameArea = true;
        public bool IsSameArea
        {
            get => isSameArea;
            set
            {
                SetProperty(ref isSameArea, value);
            }
        }

        #endregion


        private int graphTypeIndex = 0;
        public int GraphTypeIndex
        {
            get => graphTypeIndex;
            // After storing the index, the matching GraphType is resolved, the axis titles are set
            // and the group graph is rescaled, so switching the type updates the axes at once.
            set {
                SetProperty(ref graphTypeIndex, value);

                GraphType gt = GraphUtil.GraphUtil.GetGraphType(GraphTypes, graphTypeIndex);
                GraphService.SetAxisTitles(gt);

                ScaleGroupGraph();
            }
        }

        /// <summary>
        /// Holds the same collection object as Declarations.GraphTypes, not a copy.
        /// </summary>
        private ObservableCollection<string> graphTypes = Globals.Declarations.GraphTypes;
        public Visibility AllParameterVis { get => allParameterVis; set => SetProperty(ref allParameterVis, value); }
        public Visibility AreaVis { get => areaVis; set => SetProperty(ref areaVis, value); }
        public Group()
        {
            // txtGroupName is placed inside the label, so setting its text renames the group on
            // screen.
            lblOwner = new Label()
            {
                Width = 180,
                Height = 60,
                Background = Brushes.LightGray,
                Margin = new Thickness(5, 0, 5, 5),
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                Content = txtGroupName
            };

            lblOwner.MouseDown += new System.Windows.Input.MouseButtonEventHandler(lbl_MouseDown);

            // Both a parameter edit and an interval change take the same path, which pushes the
            // group's parameters into every member channel.
            ivParameters.ParameterHasChanged += new EventHandler(OnIVparameterHasChanged);
            ivParameters.IntervalChanged += new EventHandler(OnIVparameterHasChanged);

            TimeStudyVis = Visibility.Visible;
        }

        public int SelectedMeasurementIndex
        {
            get => selectedMeasurementIndex;
            set
            {
                // SetProperty returns false when the value is unchanged, so the group
                // measurement-change logic runs only on a real change.
                if(SetProperty(ref selectedMeasurementIndex, value))
                {
                    MeasurementChangedMethods.OnGroupMeasurementChanged(this, value);
                }
                
            }
        }

        private void lbl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MeasurementOwnerSelection.SelectMeasurementOwner(this);
        }

        #region commands
        public ICommand cmdSetupTimeStudy
        {
            get
            {
                return new RelayCommand(SetupTimeStudy_Click);
            }
        }
        private void SetupTimeStudy_Click()
        {
            SetupTimeStudyService.SetupTimeStudyOnGroup(this);
        }

        public ICommand cmdScaleGraph
        {
            get
            {
                return new RelayCommand(ScaleGroupGraph);
            }
        }
        public void ScaleGroupGraph()
        {
            GraphService.ScaleFromGroup(this);
        }

        #endregion
        /// <summary>
        /// Each channel gets its own Clone() of the group's parameters instead of a shared
        /// reference. Index 2, the synchronous IV time study, also triggers the check for too many
        /// points.
        /// </summary>
        public void OnIVparameterHasChanged(object sender, EventArgs e)
        {
            foreach(Channel ch in Channels)
            {
                ch.ivParameters = ivParameters.Clone();
            }

            if (SelectedMeasurementIndex == 2) HelperMethods.WarningIfSyncMeasHasTooManyPoints(this);
            
        }
        private void saveLatestIVdata()
        {
            IOservice.SaveLatestGroupIVdata(this);
        }

        /// <summary>
        /// For the time-study types (index above 0), each channel that has IV data saves its latest
        /// curve on the UI thread. Single IV (index 0) saves nothing here.
        /// </summary>
        public void AfterReverseIVHasfinished()
        {
            foreach(Channel ch in Channels)
            {
                if(selectedMeasurementIndex>0)
                {
                    if (ch.IVdataList.Count > 0)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(ch.saveLatestIV);
                    }
                }
            }
        }
        public void AfterMeasurementHasFinished()
        {
            // Invoke runs the redraw synchronously on the UI thread, so this method can be called
            // from a worker thread.
            Application.Current.Dispatcher.Invoke(Declarations.graph.RedrawAll);

            // Only a single IV ends the run, so only then are the group's and its channels'
            // buttons reset to a green "Start" and the measurement type unlocked. Time studies
            // keep running.
            if (selectedMeasurementIndex == 0)
            {
                BtnStartStopText = "Start";
                BtnStartStopBrush = Brushes.Green;
                MeasurementTypeCanChange = true;

                foreach (Channel ch in Channels) 
                { 
                    ch.BtnStartStopText = "Start";
                    ch.BtnStartStopBrush = Brushes.Green;

                }
            }

            // Rebuilt from scratch, with one entry per channel that has data. A group of 4
            // channels where one has no IV data yields 3 entries.
            IVparamList.Clear();
            foreach (Channel ch in Channels)
            {
                ch.IVlistHaveBeenUpdated(ch, EventArgs.Empty);
                // The position in the group's own list, not a global channel number; it selects
                // the colour and is stored in the entry.
                int i = Channels.IndexOf(ch);

                if (ch.IVdataList.Count > 0)
                {
                    // Only the most recent curve is summarised.
                    IVdata latestIVdata = ch.IVdataList[ch.IVdataList.Count - 1];

                    if(selectedMeasurementIndex>0)
                    {
                        Application.Current.Dispatcher.Invoke(ch.saveLatestIV);
                        Application.Current.Dispatcher.Invoke(ch.SaveLatestIVtoSummary);
                    }

                    IVparm p = new IVparm();
                    p.SetParam(ch.NameWithSMU,
                        latestIVdata.PCE, latestIVdata.Voc, latestIVdata.Isc, latestIVdata.Jsc, latestIVdata.FF, latestIVdata.MPPV, latestIVdata.MPPI,
                        latestIVdata.Rs, latestIVdata.Rsh,
                        latestIVdata.DateOfMeasurement,
                        i
                        );
                    p.StrColor = Declarations.ChannelColors[i];

                    IVparamList.Add(p);
                    
                }                    
            }
        }
    }
}
