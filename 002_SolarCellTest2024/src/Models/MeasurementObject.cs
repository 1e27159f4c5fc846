/*
 * Wraps one measurement job: a delegate that does the work and receives this object, plus its
 * owner, due time, recurrence settings and a cancellation source. Raising MeasurementCancelled
 * cancels that source, so a running measure method can watch its token, while the class's own
 * MeasurementFinished handler only logs.
 */
using telvoTro.ViewModels;
using System;
using System.CodeDom;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using static telvoTro.Models.MeasurementObject;
using System.Windows.Ink;




namespace telvoTro.Models
{
    public class MeasurementObject
    {
        public EventHandler MeasurementFinished;

        public EventHandler MeasurementCancelled;

        public EventHandler TempDataChanged;

        public CancellationTokenSource CancellationSource = new CancellationTokenSource();

        public bool IsRecurrent { get; set; } = false;
        public double Interval_min { get; set; } = 10;



        public MeasurementObject() 
        {
            MeasurementFinished += MeasurementHasFinished;
            MeasurementCancelled += MeasurementWasCancelled;
            this.CancellationSource = new CancellationTokenSource();
        }


        public DateTime DueTime { get; set; }

        public IMeasurementOwner owner { get; set; }

        public delegate void MeasureMethod(MeasurementObject measobj);


        public MeasureMethod measureMethod { get; set; }

        public void Measure()
        {
            // Runs the delegate on the caller's thread; measureMethod must be set first, or this
            // throws a NullReferenceException.
            this.measureMethod(this);
        }



        public void MeasurementHasFinished(object sender, EventArgs e) 
        {
            Debug.Print($"Finished");
        }

        public void MeasurementWasCancelled(object sender, EventArgs e)
        {
            // Once cancelled, this source stays cancelled, so any token taken from it reports
            // cancellation from then on.
            CancellationSource.Cancel();
            Debug.Print($"The measurement was cancelled");
        }

    }
}
