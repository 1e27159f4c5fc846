/*
 * Defines the common shape of anything that can own a measurement, channel or group. It exposes
 * its selection label, start/stop button state, graph choice, time-study parameters and
 * measurement object.
 */
using telvoTro.Models;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace telvoTro.ViewModels
{
    public interface IMeasurementOwner
    {
        Label lblOwner { get; set; }
        string BtnStartStopText { get; set; }
        Brush BtnStartStopBrush { get; set; }
        int GraphTypeIndex { get; set; }
        ObservableCollection<string> GraphTypes { get; set; }
        int SelectedMeasurementIndex { get; set; }
        SetupTimeStudyVM TimeStudyParameters { get; set; }
        MeasurementObject measurementObject { get; set; }
    }
}
