/*
 * Runs queued measurements one at a time from a DispatcherTimer that ticks on the dispatcher
 * thread. On each tick with nothing measuring, it takes one measurement from the queue, runs its
 * Measure on a worker task and awaits it. It then re-queues recurrent measurements whose due time
 * has passed and drops cancelled ones. IsMeasuring is the shared flag that other code polls to
 * wait for idle, and EnqueueMeasurement and RemoveMeasurement keep the queue free of duplicates.
 */
using telvoTro.Models;
using telvoTro.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace telvoTro.Utilities
{
    public class MeasurementQueueService
    {
        private int interval_ms = 1000; //Default value 
        /// <summary>
        /// Setting this value, in milliseconds, also retimes the running timer.
        /// </summary>
        public int Interval_ms { get { return interval_ms; } set { interval_ms = value; QueTimer.Interval = new TimeSpan(0, 0, 0, 0, value); } }
        public bool IsMeasuring { get; set; } = false;
        public Queue<MeasurementObject> MeasurementQueue = new Queue<MeasurementObject>();
        public DispatcherTimer QueTimer = new DispatcherTimer();
        public EventHandler QueueSizeChanged;
        public EventHandler<MyStatusEventArgs> NewStatusAvailable { get; set; }
        public List<MeasurementObject> RecurrentMeasurements = new List<MeasurementObject>();

        /// <summary>
        /// The timer starts during construction and ticks on the dispatcher of the thread that
        /// constructs the service.
        /// </summary>
        public MeasurementQueueService()
        {
            QueTimer.Interval = new TimeSpan(0, 0, 0, 0, Interval_ms);

            //Define the event handler for Tick event.
            //The Tick event handler will be executed 
            //after each given Interval.
            QueTimer.Tick += new EventHandler(tmr_tick);

            //Start the Timer
            QueTimer.Start();
        }

        /// <summary>
        /// Only one measurement runs at a time. Ticks that arrive during the await still raise
        /// QueueSizeChanged but see IsMeasuring true and do nothing else.
        /// </summary>
        private async void tmr_tick(object sender, EventArgs e)
        {
            QueueSizeChanged?.Invoke(null, EventArgs.Empty);
            if (IsMeasuring == false)
            {
                if (MeasurementQueue.Count > 0)
                {
                    Debug.Print("Measurement on queue found and dequed");
                    MeasurementObject m = MeasurementQueue.Dequeue();
                    IsMeasuring = true;
                    // A recurrent measurement's next due time counts from its dequeue. For
                    // example, Interval_min 5 makes it due 300 s later.
                    if (RecurrentMeasurements.Contains(m)) m.DueTime = DateTime.Now.AddSeconds(m.Interval_min * 60);
                    Debug.Print("Starting measurement");
                    string statusString = "Measuring ";
                    if (m.owner is Channel) statusString += "Channel " + (m.owner as Channel).ShortName;
                    else if (m.owner is Group) statusString += (m.owner as Group).ShortName;
                    MyStatusEventArgs status = new MyStatusEventArgs() { Status = statusString };
                    NewStatusAvailable?.Invoke(null, status);
                    // Measure runs on the thread pool so the UI stays responsive, and the rest of
                    // this method resumes on the dispatcher thread afterwards.
                    await Task.Run(() => m.Measure());
                    m.MeasurementFinished?.Invoke(null, EventArgs.Empty);
                    IsMeasuring = false;
                    status = new MyStatusEventArgs() { Status = "Idle" };
                    NewStatusAvailable?.Invoke(null, status);

                }

                // In the same tick, this sweep also runs right after a measurement has finished.
                for (int i = 0; i < RecurrentMeasurements.Count; i++)
                {
                    var m = RecurrentMeasurements[i];
                    if (m.CancellationSource.IsCancellationRequested)
                    {
                        RecurrentMeasurements.Remove(m);
                        // Stepping back after a removal keeps the element that shifted into slot i
                        // from being skipped.
                        i--;
                    }
                    else
                    {
                        if (m.DueTime < DateTime.Now)
                        {
                            // A due measurement that is already waiting is not added a second
                            // time.
                            if (!MeasurementQueue.Contains(m))
                            {
                                MeasurementQueue.Enqueue(m);
                                QueueSizeChanged?.Invoke(null, EventArgs.Empty);
                            }
                        }
                    }

                }
            }


        }

        /// <summary>
        /// Rebuilds the queue and the recurrent list without any reference to m, which also stops
        /// it from recurring. A measurement that is already running is not interrupted.
        /// </summary>
        public void RemoveMeasurement(MeasurementObject m)
        {
            if (MeasurementQueue.Contains(m))
                MeasurementQueue = new Queue<MeasurementObject>(MeasurementQueue.Where(x => !ReferenceEquals(x, m)));

            if (RecurrentMeasurements.Contains(m))
                RecurrentMeasurements = new List<MeasurementObject>(RecurrentMeasurements.Where(x => !ReferenceEquals(x, m)));

            QueueSizeChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// A recurrent measurement is tracked once in the recurrent list and placed in the queue at
        /// most once, so repeated calls don't duplicate it.
        /// </summary>
        public void EnqueueMeasurement(MeasurementObject m)
        {

            if (m.IsRecurrent && !RecurrentMeasurements.Contains(m))
                RecurrentMeasurements.Add(m);

            if (!MeasurementQueue.Contains(m)) MeasurementQueue.Enqueue(m);

            QueueSizeChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
