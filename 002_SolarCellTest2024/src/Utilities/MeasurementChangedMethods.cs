/*
 * Applies what choosing a measurement type means for the UI of a single channel or a group. This
 * covers which parameter panels are visible, which graph types are offered, whether time-study
 * settings can be edited and whether start is enabled. Both methods take the index selected in the
 * measurement list; channels know three indices and groups four, and only the group method also
 * records a MeasurementType. For every time-study choice, start stays disabled until a data folder
 * is set.
 */
using telvoTro.Models;
using telvoTro.ViewModels;
using System.Windows;

namespace telvoTro.Utilities
{
    public static class MeasurementChangedMethods
    {

        /// <summary>
        /// Index 0 shows IV parameters only, 1 shows IV parameters plus the time study with the
        /// extended graph list, and 2 shows MPP parameters plus the time study with the MPP graph
        /// list.
        /// </summary>
        public static void OnChannelMeasurementChanged(Channel ch, int selectedMeasurementIndex)
        {
            // The reset happens before the switch, so an unmatched index still returns the graph
            // selection to the first entry.
            ch.GraphTypeIndex = 0;

            switch (selectedMeasurementIndex)
            {
                case 0:
                    // For a single IV, a calibration cell channel never gets start enabled, while
                    // any other channel does.
                    if (!ch.IsCalCellChannel) ch.BtnStartStopIsEnabled = true; else ch.BtnStartStopIsEnabled = false;
                    // Setup is marked unfinished for every channel choice, unlike the group's
                    // single IV case.
                    ch.TimeStudySetupFinished = false;
                    ch.IVParameterVis = Visibility.Visible;
                    ch.MPPParameterVis = Visibility.Collapsed;
                    ch.TimeStudyVis = Visibility.Collapsed;
                    ch.GraphTypes = Globals.Declarations.GraphTypes;
                    // The index is set again after the list is replaced, so index 0 refers to the
                    // first entry of the new list.
                    ch.GraphTypeIndex = 0;
                    break;
                case 1:
                    // An empty DataFolder keeps start disabled, so a folder must be chosen before
                    // a time study can begin.
                    if (ch.TimeStudyParameters.DataFolder == "") ch.BtnStartStopIsEnabled = false; else ch.BtnStartStopIsEnabled = true;
                    ch.CanChangeTimeStudyParam = true;
                    ch.TimeStudySetupFinished = false;
                    ch.IVParameterVis = Visibility.Visible;
                    ch.MPPParameterVis = Visibility.Collapsed;
                    ch.TimeStudyVis = Visibility.Visible;
                    ch.GraphTypes = Globals.Declarations.GraphTypesExt;
                    ch.GraphTypeIndex = 0;
                    break;
                case 2:
                    if (ch.TimeStudyParameters.DataFolder == "") ch.BtnStartStopIsEnabled = false; else ch.BtnStartStopIsEnabled = true;
                    ch.CanChangeTimeStudyParam = true;
                    ch.TimeStudySetupFinished = false;
                    ch.IVParameterVis = Visibility.Collapsed;
                    ch.MPPParameterVis = Visibility.Visible;
                    ch.TimeStudyVis = Visibility.Visible;
                    ch.GraphTypes = Globals.Declarations.GraphTypesMPP;
                    ch.GraphTypeIndex = 0;
                    break;
            }



        }

        /// <summary>
        /// Group indices map to MeasurementType as 0 SingleIV, 1 IV_TimeStudy_Async, 2
        /// IV_TimeStudy_Sync and 3 MPP_TimeStudy; any other value changes nothing.
        /// </summary>
        public static void OnGroupMeasurementChanged(Group g, int selectedMeasurementIndex)
        {

            switch (selectedMeasurementIndex)
            {
                case 0:

                    g.IVParameterVis = Visibility.Visible;
                    g.MPPParameterVis = Visibility.Collapsed;
                    g.TimeStudyVis = Visibility.Collapsed;
                    // A single IV needs no time-study setup, so it is marked finished and start is
                    // enabled at once, whatever the data folder holds.
                    g.TimeStudySetupFinished = true;
                    g.BtnStartStopIsEnabled = true;
                    g.GraphTypes = Globals.Declarations.GraphTypes;
                    g.GraphTypeIndex = 0;
                    g.MeasurementType = Globals.MeasurementType.SingleIV;
                    break;
                case 1:
                    g.CanChangeTimeStudyParam = true;
                    g.IVParameterVis = Visibility.Visible;
                    g.MPPParameterVis = Visibility.Collapsed;
                    g.TimeStudyVis = Visibility.Visible;
                    g.TimeStudySetupFinished = false;
                    if (g.TimeStudyParameters.DataFolder == "") g.BtnStartStopIsEnabled = false; else g.BtnStartStopIsEnabled = true;
                    g.GraphTypes = Globals.Declarations.GraphTypesExt;
                    g.GraphTypeIndex = 0;
                    g.MeasurementType = Globals.MeasurementType.IV_TimeStudy_Async;
                    break;
                case 2:
                    g.CanChangeTimeStudyParam = true;
                    g.IVParameterVis = Visibility.Visible;
                    g.MPPParameterVis = Visibility.Collapsed;
                    g.TimeStudyVis = Visibility.Visible;
                    g.TimeStudySetupFinished = false;
                    if (g.TimeStudyParameters.DataFolder == "") g.BtnStartStopIsEnabled = false; else g.BtnStartStopIsEnabled = true;
                    g.GraphTypes = Globals.Declarations.GraphTypesExt;
                    g.GraphTypeIndex = 0;
                    g.MeasurementType = Globals.MeasurementType.IV_TimeStudy_Sync;
                    // Only the synchronous variant checks the point count and may warn.
                    HelperMethods.WarningIfSyncMeasHasTooManyPoints(g);
                    break;
                case 3:
                    g.CanChangeTimeStudyParam = true;
                    g.IVParameterVis = Visibility.Collapsed;
                    g.MPPParameterVis = Visibility.Visible;
                    g.TimeStudyVis = Visibility.Visible;
                    g.TimeStudySetupFinished = false;
                    if (g.TimeStudyParameters.DataFolder == "") g.BtnStartStopIsEnabled = false; else g.BtnStartStopIsEnabled = true;
                    g.GraphTypes = Globals.Declarations.GraphTypesMPP;
                    g.GraphTypeIndex = 0;
                    g.MeasurementType = Globals.MeasurementType.MPP_TimeStudy;
                    break;

            }
        }
    }
}
