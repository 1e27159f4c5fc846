/*
 * Routes a click on an owner's start/stop button: the measurement starts when the button reads
 * "Start" and stops otherwise.
 */
using telvoTro.ViewModels;

namespace telvoTro.Utilities
{
    public static class BtnStartStop
    {
        public static void BtnStartStop_Click(IMeasurementOwner owner)
        {
            if(owner.BtnStartStopText == "Start")
            { StartStopMeasurements.StartMeasurement(owner); }
            else
            { StartStopMeasurements.StopMeasurement(owner); }
        }
    }
}
