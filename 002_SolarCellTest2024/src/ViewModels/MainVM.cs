/*
 * Drives the main window by holding the data contexts and Visibility values the views bind to and
 * switching them between the channel, group and lamp tabs. The constructor hooks static events
 * from instrument setup, owner selection, group creation and the measurement queue. Each selection
 * handler copies the chosen channel or group into the contexts, reapplies its measurement
 * settings, sets the axis titles, scales the shared graph and redraws it. Commands open side
 * windows, create or remove groups, save the selected IV curve and reload settings. The latest IV
 * results of all channels are gathered into one collection for an overview list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using telvoTro.GraphUtil;
using System.Linq;
using telvoTro.Globals;
using telvoTro.Models;
using telvoTro.Utilities;
using telvoTro.Views;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Button = Fluent.Button;
using System.Windows.Threading;
using Microsoft.Win32;
using System;
using Ookii.Dialogs.Wpf;
using System.Windows;
using System.Windows.Input;

namespace telvoTro.ViewModels
{
    public class MainVM : ObservableObject
    {
        #region Controls
        /// <summary>
        /// Panels and a button created here and handed to static helpers that fill them, such as
        /// FillGroupSelectionPanel and CreateNewGroup.
        /// </summary>
        public WrapPanel wPnlSelection = new WrapPanel();
        public WrapPanel wPnlDataloggerSelection = new WrapPanel();
        public StackPanel pnlTempHumSensors = new StackPanel();
        public WrapPanel wPnlGroupSelection = new WrapPanel(); 
        public Button btnTimeStudy = new Button(); 

        #endregion

        public MainVM()
        {
            // While no group exists the group context points at this view model, the same fallback
            // RemoveGroup_Click restores when the last group goes.
            groupDataContext = this;
            // These are subscriptions to static events, so the handlers run whenever any part of
            // the program raises them.
            InitiateMethods.InstrumentAvailabilityChanged += InstrumentAvailabilityHasChanged;
            MeasurementOwnerSelection.ChannelSelectionChanged += ChannelChanged;
            MeasurementOwnerSelection.GroupSelectionChanged += GroupChanged;
            // The parameters pane starts on the channel context, which ChannelChanged fills once a
            // channel is picked.
            ParametersDataContext = ChannelDataContext;
            CreateRemoveGroup.OnGroupAdded += GroupHaveBeenAdded;
            Declarations.MeasurementQueue.NewStatusAvailable += SetStatusText;
        }

        private ObservableCollection<IVparm> latestIVparms = new ObservableCollection<IVparm>();
        public ObservableCollection<IVparm> LatestIVparms { get { return latestIVparms; } set { SetProperty(ref latestIVparms, value); } }

        private Visibility dataloggerTabVis = Visibility.Collapsed;
        public Visibility DataloggerTabVis { get { return dataloggerTabVis; } set { SetProperty(ref dataloggerTabVis, value); } }

        private Visibility allParameterVis = Visibility.Collapsed;
        public Visibility AllParameterVis { get { return allParameterVis; } set { SetProperty(ref allParameterVis, value); } }

        private Visibility graphVis = Visibility.Visible;
        public Visibility GraphVis { get { return graphVis; } set { SetProperty(ref graphVis, value); } }

        private Visibility lampSpecVis = Visibility.Collapsed;
        public Visibility LampSpecVis { get { return lampSpecVis; } set { SetProperty(ref lampSpecVis, value); } }

        private string selectorText;
        public string SelectorText { get { return selectorText; } set { SetProperty(ref selectorText, value); } }
        private string groupSelectorText;
        public string GroupSelectorText { get { return groupSelectorText; } set { SetProperty(ref groupSelectorText, value); } }

        private object channelDataContext;
        public object ChannelDataContext { get { return channelDataContext; } set { SetProperty(ref channelDataContext, value); } }
        
        private object dataloggerDataContext;
        public object DataloggerDataContext { get { return dataloggerDataContext; } set { SetProperty(ref dataloggerDataContext, value); } }

        private object groupDataContext;
        public object GroupDataContext { get { return groupDataContext; } set { SetProperty(ref groupDataContext, value); } }

        private object graphdataContext;
        public object GraphDataContext { get { return graphdataContext; } set { SetProperty(ref graphdataContext, value); } }

        private object lampDataContext;
        public object LampDataContext { get { return lampDataContext; } set { SetProperty(ref lampDataContext, value); } }

        private object ivParameterDataContext;
        public object IVParameterDataContext { get { return ivParameterDataContext; } set { SetProperty(ref ivParameterDataContext, value); } }

        private object parametersDataContext;
        public object ParametersDataContext { get { return parametersDataContext; } set { SetProperty(ref parametersDataContext, value); } }

        private Visibility ivParameterVis = Visibility.Visible;
        public Visibility IVParameterVis { get { return ivParameterVis; } set { SetProperty(ref ivParameterVis, value); } }

        private string statusStr = "-";
        public string StatusStr { get { return statusStr; } set { SetProperty(ref statusStr, value); } }

        private int selectedRibbonTabIndex = 0; 
        public int SelectedRibbonTabIndex { 
            get 
            { 
                return selectedRibbonTabIndex; 
            } 
            set 
            { 
                SetProperty(ref selectedRibbonTabIndex, value);
                // Every tab switch clears the graph first; a tab index other than 0, 1 or 3 gets
                // only this clearing.
                Declarations.graph.ClearGraph();
                switch (value)
                {
                    case 0: // channel
                        if (Declarations.Channels.Count > 0)
                        {
                            // Falls back to the first channel when none was chosen. Selecting it
                            // raises ChannelSelectionChanged, so ChannelChanged refreshes the
                            // contexts and the graph.
                            if (MeasurementOwnerSelection.SelectedChannel == null) MeasurementOwnerSelection.SelectedChannel = Declarations.Channels[0];
                            MeasurementOwnerSelection.SelectMeasurementOwner(MeasurementOwnerSelection.SelectedChannel);
                        }
                        IVParameterVis = Visibility.Visible;
                        IVParameterDataContext = ChannelDataContext;
                        GraphDataContext = ChannelDataContext;
                        ParametersDataContext = ChannelDataContext;
                        GraphVis = Visibility.Visible;
                        LampSpecVis = Visibility.Collapsed;
                        break;
                    case 1: // Groups
                        if (Declarations.Groups.Count > 0)
                        {
                            if (MeasurementOwnerSelection.SelectedGroup == null) MeasurementOwnerSelection.SelectedGroup = Declarations.Groups[0];
                            MeasurementOwnerSelection.SelectMeasurementOwner(MeasurementOwnerSelection.SelectedGroup);
                        }
                        else GroupSelectorText = "";
                        IVParameterVis = Visibility.Visible;
                        IVParameterDataContext = GroupDataContext;
                        GraphDataContext = GroupDataContext;
                        ParametersDataContext = GroupDataContext;
                        GraphVis = Visibility.Visible;
                        LampSpecVis = Visibility.Collapsed;
                        break;
                    case 3: // Lamp
                        // Only the first lamp is shown. With no lamp, LampDataContext keeps its
                        // previous value and the selector text is cleared.
                        if (Declarations.Lamps.Count > 0) LampDataContext = Declarations.Lamps[0];
                        else SelectorText = "";
                        IVParameterVis = Visibility.Collapsed;
                        IVParameterDataContext = LampDataContext;
                        GraphVis = Visibility.Collapsed;
                        LampSpecVis = Visibility.Visible;
                        break;
                }
            } 
        }
        #region Events
        private void InstrumentAvailabilityHasChanged(object sender, EventArgs e)
        {
            // Shows the data-logger tab as soon as any SMU has a data logger; this handler never
            // collapses it again.
            for (int i=0; i<Declarations.SMUs.Count; i++)
            {
                if (Declarations.SMUs[i].HasDatalogger)
                {
                    DataloggerTabVis = Visibility.Visible;
                    return;
                }
            }
        }
        private void ChannelChanged(object sender, EventArgs e)
        {
            Channel channel = MeasurementOwnerSelection.SelectedChannel;
            // Builds selector text such as "label (SMU2)" from the channel label and its SMU
            // index.
            SelectorText = channel.lblOwner.Content.ToString() + " (SMU" + channel.SMUindex.ToString() + ")";
            ChannelDataContext = channel;
            GraphDataContext = channel;
            // The IV parameter context moves only while the channel tab is open, so the lamp tab
            // keeps showing its lamp.
            if (selectedRibbonTabIndex == 0) IVParameterDataContext = ChannelDataContext;
            ParametersDataContext = ChannelDataContext;
            // Measurement settings are reapplied before the graph type is read. Then the axis
            // titles are set, the channel scales the graph and everything is redrawn, in that
            // order.
            MeasurementChangedMethods.OnChannelMeasurementChanged(channel, channel.SelectedMeasurementIndex);
            GraphType graphType = GraphUtil.GraphUtil.GetGraphType(channel.GraphTypes, channel.GraphTypeIndex);
            GraphService.SetAxisTitles(graphType);
            channel.ScaleGraph();
            Declarations.graph.RedrawAll();
        }
        private void GroupChanged(object sender, EventArgs e)
        {
            Group group = MeasurementOwnerSelection.SelectedGroup;
            SelectorText = group.ShortName;
            GroupSelectorText = group.ShortName;
            GroupDataContext = group;
            ParametersDataContext = group;
            GraphDataContext = group;
            // Same sequence as ChannelChanged, applied to the group; the IV parameter context is
            // set by the tab setter for tab 1.
            MeasurementChangedMethods.OnGroupMeasurementChanged(group, group.SelectedMeasurementIndex);
            GraphType graphType = GraphUtil.GraphUtil.GetGraphType(group.GraphTypes, group.GraphTypeIndex);
            GraphService.SetAxisTitles(graphType);
            group.ScaleGraph();
            Declarations.graph.RedrawAll();
        }
        private void GroupHaveBeenAdded(object sender, EventArgs e)
        {
            if (Declarations.Groups.Count > 0)
            {
                AllParameterVis = Visibility.Visible;
                // Switching to tab 1 runs the tab setter, which selects a group and resets the
                // contexts; the next lines then force the first group.
                SelectedRibbonTabIndex = 1;
                MeasurementOwnerSelection.SelectedGroup = Declarations.Groups[0];
                MeasurementOwnerSelection.SelectMeasurementOwner(MeasurementOwnerSelection.SelectedGroup);
                // The group selection panel is refilled so the new group appears as a choice.
                InitiateMethods.FillGroupSelectionPanel(wPnlGroupSelection);
            }
        }
        #endregion
        #region Commands
        public ICommand cmdCreateGroup
        {
            get { return new RelayCommand(CreateGroup_Click); }
        }
        private void CreateGroup_Click()
        {
            CreateRemoveGroup.CreateNewGroup(wPnlGroupSelection);
            if (Declarations.Groups.Count > 0) // means no cancel
            {
                AllParameterVis = Visibility.Visible;
            }
        }
        public ICommand cmdRemoveGroup
        {
            get { return new RelayCommand(RemoveGroup_Click); }
        }
        private void RemoveGroup_Click()
        {
            CreateRemoveGroup.RemoveGroup(wPnlGroupSelection);
            if (Declarations.Groups.Count == 0)
            {
                // After the last group is removed, the group and parameters contexts fall back to
                // this view model and the all-parameter view is hidden.
                GroupDataContext = this;
                SelectorText = "";
                ParametersDataContext = this;
                AllParameterVis = Visibility.Collapsed;
            }
        }
        #endregion

        #region Menu events
        public ICommand cmdShowChannelParameters
        {
            get { return new RelayCommand(ShowChannelParameters_Click); }
        }
        private void ShowChannelParameters_Click()
        {
            // A new window opens per click, so several can be open at once.
            wndChannelParameters wndChannelParameters = new wndChannelParameters();
            wndChannelParameters.Show();
        }
        public ICommand cmdTest
        {
            get { return new RelayCommand(test); }
        }
        private void test()
        {
            // Sets the active unit on the first channel's SMU to 9, reads a data-logger voltage
            // and shows it; this expects at least one channel.
            Channel channel = Declarations.Channels[0];
            channel.SMU.SetActiveUnit(9);
            MessageBox.Show(channel.SMU.GetDataLoggerV1().ToString());
           
        }
        public ICommand cmdIVoverview
        {
            get { return new RelayCommand(ShowOverviewOfChannelIVparameters); }
        }
        private void ShowOverviewOfChannelIVparameters()
        {
            wnd_IVoverview wndIVoverview = new wnd_IVoverview();
            // Only the list view is bound to this view model, which gives it access to
            // LatestIVparms.
            wndIVoverview.lvIvparms.DataContext = this;
            wndIVoverview.Show();
        }
        public void UpdateLatestIVparam(object sender, EventArgs e)
        {
            // A new collection is built and swapped in whole, so the setter raises one change
            // notification rather than one per item.
            ObservableCollection<IVparm> latestIVparams = new ObservableCollection<IVparm>();
            for (int i= 0; i < Declarations.Channels.Count; i++)
            {
                if (Declarations.Channels[i].IVdataList.Count > 0)
                {
                    // The last entry of IVdataList is taken as the channel's newest result.
                    IVdata ivData = Declarations.Channels[i].IVdataList[Declarations.Channels[i].IVdataList.Count - 1];
                    IVparm ivParm = new IVparm();
                    // The channel index i is passed with the results, recording which channel each
                    // row came from.
                    ivParm.SetParam(Declarations.Channels[i].NameWithSMU, ivData.PCE, ivData.Voc, ivData.Isc, ivData.Jsc, ivData.FF, ivData.MPPV, ivData.MPPI, ivData.Rs, ivData.Rsh, ivData.DateOfMeasurement, i);
                    latestIVparams.Add(ivParm);
                }
                else
                {
                    IVparm ivParm = new IVparm();
                    // Channels without IV data still get a row, so the list has exactly one row
                    // per channel.
                    ivParm.SetNullParam(Declarations.Channels[i].NameWithSMU );
                    latestIVparams.Add(ivParm);
                }
            }
            LatestIVparms = latestIVparams;
        }
        public ICommand cmdSaveSelectedIV
        {
            get { return new RelayCommand(SaveSelectedIV); }
        }
        private void SaveSelectedIV()
        {
            Channel channel = MeasurementOwnerSelection.SelectedChannel;
            // The selected row is looked up in IVparamList, and its IVindex locates the matching
            // curve in IVdataList. For example, row 0 with IVindex 3 saves IVdataList[3].
            if (channel.IVdataList.Count > 0 && channel.SelectedIVindex > -1 && channel.SelectedIVindex < channel.IVdataList.Count)
            {
                try
                {
                    int index = channel.IVparamList[channel.SelectedIVindex].IVindex;
                    IOservice.GetFileNameAndsaveIVdata(channel, channel.IVdataList[index]);
                }
                catch
                {
                    // Any exception from the lookup or from saving ends in this message instead of
                    // propagating.
                    MessageBox.Show("Error in saving IV data");
                }
            }
        }
        public ICommand cmdReloadSettings
        {
            get { return new RelayCommand(ReloadSettings); }
        }
        private void ReloadSettings()
        {
            IOservice.LoadSettingsFromRestartFolder();
        }

        public void SetStatusText(object sender, MyStatusEventArgs e)
        {
            // Runs on the measurement queue's NewStatusAvailable event; each new status replaces
            // the previous text.
            StatusStr = e.Status;
        }

        #endregion
    }
}
