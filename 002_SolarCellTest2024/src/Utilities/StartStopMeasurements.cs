/*
 * Starts and stops measurements for a channel or a group. Starting builds a MeasurementObject,
 * picks its measure method and hands it to the shared measurement queue. It also switches the
 * Start/Stop button text, its colour and the edit locks. A time study makes the object recurrent
 * with the configured interval, after first saving all settings to the restart folder. MPP modes
 * set up the SMUs before queuing; they wait for the queue to go idle and hold its IsMeasuring flag
 * during setup.
 */
using telvoTro.Globals;
using telvoTro.Models;
using telvoTro.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using static telvoTro.Models.MeasurementObject;

namespace telvoTro.Utilities
{
    public static class StartStopMeasurements
    {
        /// <summary>
        /// Compares exact runtime types, so an owner of any other type, a subclass included, is
        /// ignored.
        /// </summary>
        public static void StartMeasurement(IMeasurementOwner owner)
        {
            if (owner.GetType() == typeof(Channel))
            {
                StartMeasurementOnChannel((Channel)owner);
            }
            else if(owner.GetType() == typeof(Group))
            {
                StartMeasurementOnGroup((Group)owner);
            }
        }

        private static void StartMeasurementOnChannel(Channel ch)
        {
            ch.BtnStartStopText = "Stop";
            ch.BtnStartStopBrush = Brushes.Red;
            ch.MeasurementTypeCanChange = false;
            // Starts as a one-off IV sweep; the settings below may make it recurrent or switch it
            // to MPP.
            ch.measurementObject = new MeasurementObject() { owner = ch, measureMethod = new MeasureMethod(MeasureMethods.MeasureIV) };
            ch.CanChangeTimeStudyParam = false;
            var mo = ch.measurementObject;
            // Index 0 is a single measurement, and any higher index is a time study.
            if (ch.SelectedMeasurementIndex > 0)
            {
                IOservice.SaveAllSettingsToRestartFolder();
                mo.IsRecurrent = true;
                mo.Interval_min = ch.TimeStudyParameters.Interval;
                if (ch.SelectedMeasurementIndex == 2)
                {
                    mo.measureMethod = new MeasureMethod(MeasureMethods.MeasureMPP);
                    // Each turn sleeps 1 ms and lets the dispatcher run pending background work,
                    // so the UI thread keeps responding while it waits.
                    while (Declarations.MeasurementQueue.IsMeasuring) { Thread.Sleep(1); Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { })); }
                    // Holding the flag keeps the queue from starting a measurement while the SMU
                    // is switched to MPPT mode. The flag is released whether or not setup
                    // succeeded, and a failed setup returns before anything is queued.
                    Declarations.MeasurementQueue.IsMeasuring = true;
                    bool isSetUp = MeasureMethods.SetupChannelSMUforIV(ch, ch.ivParameters, SMUmode.MPPT);
                    Declarations.MeasurementQueue.IsMeasuring = false;
                    if (!isSetUp) return;
                }
            }
            // Reached for a single IV, an IV time study or an MPP study whose setup succeeded.
            Declarations.MeasurementQueue.EnqueueMeasurement(mo);
        }

        private static void StartMeasurementOnGroup(Group group)
        {
            group.BtnStartStopText = "Stop";
            group.BtnStartStopBrush = Brushes.Red;
            group.MeasurementTypeCanChange = false;
            group.CanChangeTimeStudyParam = false;
            // The first three types share one object for the whole group. IV_TimeStudy_Sync is
            // always recurrent, ignores SelectedMeasurementIndex, and neither saves settings nor
            // changes channel buttons.
            switch (group.MeasurementType)
            {
                case MeasurementType.SingleIV:
                case MeasurementType.IV_TimeStudy_Async:
                case MeasurementType.MPP_TimeStudy:
                    group.measurementObject = new MeasurementObject() { owner = group };
                    if (group.SelectedMeasurementIndex > 0)
                    {
                        IOservice.SaveAllSettingsToRestartFolder();
                        group.measurementObject.IsRecurrent = true;
                        group.measurementObject.Interval_min = group.TimeStudyParameters.Interval;
                    }
                    if (group.MeasurementType == MeasurementType.MPP_TimeStudy)
                    {
                        group.measurementObject.measureMethod = new MeasureMethod(MeasureMethods.MeasureGroupMPP);
                        while (Declarations.MeasurementQueue.IsMeasuring) { Thread.Sleep(1); Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { })); }
                        Declarations.MeasurementQueue.IsMeasuring = true;
                        bool isSetUp = true;
                        foreach (var ch in group.Channels)
                        {
                            // The &= still runs both setup steps on every channel after a failure,
                            // and the group starts only if all of them succeeded.
                            isSetUp &= MeasureMethods.SetupChannelSMUforIV(ch, group.ivParameters, SMUmode.MPPT);
                            isSetUp &= MeasureMethods.SetupChannelForMPPT(ch);
                        }
                        Declarations.MeasurementQueue.IsMeasuring = false;
                        if (!isSetUp) return;
                    }
                    else
                    {
                        group.measurementObject.measureMethod = new MeasureMethod(MeasureMethods.MeasureGroupIV);
                    }
                    // Channel buttons switch to Stop only once the group object is about to be
                    // queued.
                    foreach (var ch in group.Channels)
                    {
                        ch.BtnStartStopText = "Stop";
                        ch.BtnStartStopBrush = Brushes.Red;
                    }
                    Declarations.MeasurementQueue.EnqueueMeasurement(group.measurementObject);
                    break;
                case MeasurementType.IV_TimeStudy_Sync:
                    var mo = new MeasurementObject();
                    mo.owner = group;
                    group.measurementObject = mo;
                    mo.measureMethod = new MeasureMethod(MeasureMethods.MeasureGroupIVSync);
                    mo.IsRecurrent = true;
                    mo.Interval_min = group.TimeStudyParameters.Interval;
                    Declarations.MeasurementQueue.EnqueueMeasurement(mo);
                    break;
            }


        }

        public static void StopMeasurement(IMeasurementOwner owner)
        {
            if (owner.GetType() == typeof(Channel))
            {
                StopMeasurementOnChannel((Channel)owner);
            }
            else if (owner.GetType() == typeof(Group))
            {
                StopMeasurementOnGroup((Group)owner);
            }
        }

        private static void StopMeasurementOnChannel(Channel ch)
        {
            ch.BtnStartStopText = "Start";
            ch.BtnStartStopBrush = Brushes.Green;
            ch.measurementObject.CancellationSource.Cancel();
            ch.MeasurementTypeCanChange = true;
            ch.CanChangeTimeStudyParam = true;
            // A grouped channel is taken out of its group rather than stopped on its own.
            // GroupIndex holds a 1-based group number as text, so "2" selects
            // Declarations.Groups[1].
            if (ch.GroupIndex != "-")
            {
                int indx = System.Convert.ToInt32(ch.GroupIndex);
                Group grp = Declarations.Groups[indx - 1];
                // Polls every 10 ms, pumping the dispatcher, until the queue is idle, so the
                // channel is not removed from the group during a running measurement.
                while (Declarations.MeasurementQueue.IsMeasuring) { Thread.Sleep(10); Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { })); }
                grp.Channels.Remove(ch);
                ch.GroupIndex = "-";
                // Removing the last channel stops the whole group.
                if (grp.Channels.Count == 0)
                {
                    StopMeasurementOnGroup(grp);
                }
            }
            else
            {
                // A standalone channel gets a fresh object that carries StopMeasurement.
                ch.measurementObject = new MeasurementObject() { owner = ch };
                ch.measurementObject.measureMethod = new MeasureMethod(MeasureMethods.StopMeasurement);
                Declarations.MeasurementQueue.EnqueueMeasurement(ch.measurementObject);

            }
        }

        /// <summary>
        /// Unlike the channel path, stopping a group does not wait for the queue to go idle.
        /// </summary>
        private static void StopMeasurementOnGroup(Group group)
        {
            group.BtnStartStopText = "Start";
            group.BtnStartStopBrush = Brushes.Green;
            group.CanChangeTimeStudyParam = true;
            group.MeasurementTypeCanChange = true;
            switch (group.MeasurementType)
            {
                case MeasurementType.SingleIV:
                case MeasurementType.IV_TimeStudy_Async:
                case MeasurementType.MPP_TimeStudy:
                    foreach (var ch in group.Channels)
                    {
                        ch.BtnStartStopText = "Start";
                        ch.BtnStartStopBrush = Brushes.Green;
                    }
                    group.measurementObject.CancellationSource.Cancel();
                    // Cancelling alone would leave the object in RecurrentMeasurements, so it is
                    // also removed there.
                    if (Declarations.MeasurementQueue.RecurrentMeasurements.Contains(group.measurementObject))
                    {
                        Declarations.MeasurementQueue.RecurrentMeasurements.Remove(group.measurementObject);
                    }
                    break;
                case MeasurementType.IV_TimeStudy_Sync:
                    group.measurementObject.CancellationSource.Cancel();
                    if (Declarations.MeasurementQueue.RecurrentMeasurements.Contains(group.measurementObject))
                    {
                        Declarations.MeasurementQueue.RecurrentMeasurements.Remove(group.measurementObject);
                    }
                    break;
            }

            // For every type, the group's object is then replaced by one running StopMeasurement.
            group.measurementObject = new MeasurementObject() { owner = group };
            group.measurementObject.measureMethod = new MeasureMethod(MeasureMethods.StopMeasurement);
            Declarations.MeasurementQueue.EnqueueMeasurement(group.measurementObject);
        }

    }
}
