/*
 * Creates and removes channel groups through dialogs. It keeps the shared
 * Globals.Declarations.Groups list, each group's display names and its channels' group indices in
 * step. CreateNewGroup checks the channels chosen in the dialog, builds a Group and passes it to
 * AddGroupToDeclarations. That method adds the group to the list before naming it, because a
 * group's name comes from its position in the list. RemoveGroup releases the chosen groups'
 * channels, renumbers every remaining group and channel, and refills the selection panel. The
 * counting and name-list helpers read each channel's 1-based SMUindex.
 */
using telvoTro.Models;
using telvoTro.ViewModels;
using telvoTro.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace telvoTro.Utilities
{
    public static class CreateRemoveGroup
    {
        public static EventHandler OnGroupAdded;

        public static void CreateNewGroup(WrapPanel wPnlGroupSelection)
        {
            wndCreateGroup wndCreate = new wndCreateGroup();

            // Nothing happens unless the dialog returns true, so cancelling or closing it leaves
            // the groups unchanged.
            if (wndCreate.ShowDialog() == true)
            {
                CreateGroupVM DC = wndCreate.DataContext as CreateGroupVM;
                List<Channel> channelsToGroup = DC.GetSelectedChannels();
                // A group needs two or more channels; a single or empty selection falls to the
                // message at the end.
                if (channelsToGroup.Count > 1)
                {
                    foreach (var ch in channelsToGroup)
                    {
                        // A single calibration cell channel anywhere in the selection cancels the
                        // whole group before anything has been changed.
                        if (ch.IsCalCellChannel)
                        {
                            MessageBox.Show("Calibration cell channels cannot be grouped!", "Warning");
                            return;
                        }
                    }

                    // Index 1 is also copied to every member channel in the loop below.
                    Group newGroup = new Group() { SelectedMeasurementIndex = 1 };

                    newGroup.Channels = channelsToGroup;

                    // The group takes its SMU and SMUindex from the first selected channel, even
                    // when the members span several SMUs.
                    newGroup.SMU = channelsToGroup[0].SMU;
                    newGroup.SMUindex = channelsToGroup[0].SMUindex;

                    // The new group's number is one past the current count. For example, with two
                    // groups already present the channels get "3", which matches the name
                    // CreateGroupNames gives once the group is appended.
                    string stringGroupIndex = (Globals.Declarations.Groups.Count + 1).ToString();

                    // With a shared area, the group shows one area field and copies that area to
                    // each channel while locking the channel's own area. Otherwise each channel
                    // keeps its own editable area.
                    if (DC.IsSameArea)
                    {
                        newGroup.IsSameArea = true;
                        newGroup.Area = DC.Area;
                        newGroup.AreaVis = Visibility.Visible;
                    }
                    else
                    {
                        newGroup.IsSameArea = false;
                        newGroup.AreaVis = Visibility.Collapsed;
                        MessageBox.Show("Channel areas must be set individually!", "Warning");
                    }

                    for (int i = 0; i < channelsToGroup.Count; i++)
                    {
                        var ch = channelsToGroup[i];
                        // Member channels can't change their own parameters until RemoveGroup
                        // releases them.
                        ch.ParametersCanChange = false;
                        ch.GroupIndex = stringGroupIndex;
                        ch.SelectedMeasurementIndex = newGroup.SelectedMeasurementIndex;

                        if (DC.IsSameArea)
                        {
                            ch.Area = DC.Area;
                            ch.AreaCanChange = false;
                        }
                    }

                    // Ranges are shown on the group only when all members share one SMU, because
                    // only then can a single range list come from that SMU. For example, channels
                    // on SMUs 1, 1 and 2 count as 2, so the ranges are hidden.
                    int numSMUsUsed = GetNumSMUsUsedInGroup(channelsToGroup);
                    if (numSMUsUsed > 1)
                    {
                        newGroup.RangesVis = Visibility.Collapsed;
                        MessageBox.Show("Voltage and current ranges must be set on individual channels!", "Warning");
                    }
                    else
                    {

                        int SMUIndex = channelsToGroup[0].SMUindex;
                        newGroup.RangesVis = Visibility.Visible;
                        // SMUindex is 1-based, so SMU 1 reads SMUs[0].
                        newGroup.VoltageRanges = Globals.Declarations.SMUs[SMUIndex - 1].VoltageRanges;
                        newGroup.CurrentRanges = Globals.Declarations.SMUs[SMUIndex - 1].CurrentRanges;
                    }

                    AddGroupToDeclarations(newGroup);


                }
                else if (channelsToGroup.Count < 2)
                {
                    MessageBox.Show("A group of channels must have atleast two channels!");
                }
            }
        }


        /// <summary>
        /// Finishes setting up a group and publishes it. The group's Channels list must not be
        /// empty, because the SMU and the name are read from its first entry.
        /// </summary>
        public static void AddGroupToDeclarations(Group g)
        {
            // The group must be added before CreateGroupNames runs, because the name number is the
            // group's position in this list.
            Globals.Declarations.Groups.Add(g);

            CreateGroupNames(g);

            g.SMU = g.Channels[0].SMU;
            g.txtGroupName.Text = g.FullName;
            g.lblOwner.Height = g.txtGroupName.Height + 10;
            g.AllParameterVis = Visibility.Visible;
            // Start begins disabled; OnGroupMeasurementChanged is where it gets enabled, according
            // to the measurement type and the data folder.
            g.BtnStartStopIsEnabled = false;
            g.GraphTypes = Globals.Declarations.GraphTypesExt;

            // The group's IV-parameter change handler runs once, with the group as sender, only
            // after every field above has been set.
            g.OnIVparameterHasChanged(g, EventArgs.Empty);
            OnGroupAdded?.Invoke(g, null);
            MeasurementOwnerSelection.SelectMeasurementOwner(g);
        }

        /// <summary>
        /// Removes the groups chosen in the dialog that are not running, then renumbers the rest.
        /// The panel is refilled even when nothing was removed.
        /// </summary>
        public static void RemoveGroup(WrapPanel wPnlGroupSelection)
        {
            wndRemoveGroup wndRemove = new wndRemoveGroup();

            if (wndRemove.ShowDialog() == true)
            {
                RemoveGroupVM DC = wndRemove.DataContext as RemoveGroupVM;
                foreach (var g in DC.GroupsToRemove)
                {
                    if (g != null)
                    {
                        // A group whose button reads "Stop" is still running, so it is skipped
                        // with a warning and stays in the list.
                        if (g.BtnStartStopText == "Stop")
                        {
                            MessageBox.Show("Stop the measurement before removing the group!", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            // Waits until the queue service is idle, pumping the dispatcher at
                            // Background priority on each pass. This lets pending UI-thread work
                            // run, including the rest of the queue's timer tick that clears
                            // IsMeasuring; a blocking sleep alone would never see the flag change.
                            while (Globals.Declarations.MeasurementQueue.IsMeasuring)
                            {
                                Thread.Sleep(10);
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                            }

                            StartStopMeasurements.StopMeasurement(g);

                            var channels = g.Channels;
                            // Each channel returns to its ungrouped state ("-" as group index,
                            // measurement index 0, editable area and parameters, cleared data
                            // folder, start enabled) so it can be measured on its own again.
                            for (int i = 0; i < channels.Count; i++)
                            {
                                var ch = channels[i];
                                ch.ParametersCanChange = true;
                                ch.GroupIndex = "-";
                                ch.SelectedMeasurementIndex = 0;
                                ch.AreaCanChange = true;
                                ch.TimeStudyParameters.DataFolder = "";
                                ch.BtnStartStopIsEnabled = true;
                                ch.TimeStudySetupFinished = true;
                            }

                            Globals.Declarations.Groups.Remove(g);


                        }


                    }


                }
                // Renumbering runs after all removals. For example, removing Group2 out of three
                // turns the old Group3 into Group2 and sets its channels' GroupIndex to "2".
                for (int i = 0; i < Globals.Declarations.Groups.Count; i++)
                {
                    var g = Globals.Declarations.Groups[i];
                    CreateGroupNames(g);
                    g.txtGroupName.Text = g.FullName;
                    foreach (var ch in g.Channels) ch.GroupIndex = (i + 1).ToString();

                }

                Globals.InitiateMethods.FillGroupSelectionPanel(wPnlGroupSelection);
            }
        }

        /// <summary>
        /// ShortName is "GroupN", taken from the list position; a group not in the list gets
        /// "Group0". With more than one SMU, FullName adds one line per SMU that has members, such
        /// as "Group1\n&lt;SMU name&gt;  CH:1,3". With one SMU it is a single line such as "Group1
        /// CH:1,2", which needs at least one channel.
        /// </summary>
        public static void CreateGroupNames(Group g)
        {
            List<Channel> chs = g.Channels;
            int groupIndex = Globals.Declarations.Groups.IndexOf(g) + 1;
            g.ShortName = "Group" + groupIndex.ToString();
            g.FullName = "Group" + groupIndex.ToString();
            if (Globals.Declarations.SMUs.Count > 1)
            {
                // The loop passes i + 1 because channels store a 1-based SMUindex.
                for (int i = 0; i < Globals.Declarations.SMUs.Count; i++)
                {
                    string chListWithSMU = GetChannelNameListWithSameSMU(chs, i + 1);
                    if (chListWithSMU != "")
                    {
                        g.FullName += "\n" + Globals.Declarations.SMUs[i].Name + "  CH:" + chListWithSMU;
                    }
                }

            }

            else
            {
                g.FullName += " CH:" + GetChannelNameListWithSameSMU(chs, chs[0].SMUindex);
            }
        }

        /// <summary>
        /// Counts distinct SMUindex values. For example, indices 1, 2, 1 give 2, and an empty list
        /// gives 0.
        /// </summary>
        public static int GetNumSMUsUsedInGroup(List<Channel> channels)
        {
            int numSMUs = 0;
            List<int> smuNumbers = new List<int>();
            for (int i = 0; i < channels.Count; i++)
            {
                if (!smuNumbers.Contains(channels[i].SMUindex))
                {
                    smuNumbers.Add(channels[i].SMUindex);
                    numSMUs++;
                }

            }


            return numSMUs;
        }

        /// <summary>
        /// Joins the ShortName of each channel on the given SMU with commas and no spaces, in list
        /// order. It returns an empty string when none match, which CreateGroupNames uses to skip
        /// that SMU.
        /// </summary>
        public static string GetChannelNameListWithSameSMU(List<Channel> channels, int SMUindex)
        {
            string channelList = "";
            for (int i = 0; i < channels.Count; i++)
            {
                if (channels[i].SMUindex == SMUindex)
                {
                    if (channelList != "") channelList += ",";
                    channelList += channels[i].ShortName;
                }
            }

            return channelList;
        }
    }
}
