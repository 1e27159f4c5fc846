/*
 * Opens the time-study setup dialog for a channel or a group and stores the confirmed settings
 * back on it. Existing IV data must first be discarded with the user's consent; declining ends the
 * setup. The dialog edits a clone, so cancelling leaves the stored parameters untouched. Only on
 * OK is the clone copied back, the start button enabled and the setup marked finished. For a
 * group, the after-measurement voltage choices and a per-channel data folder are then pushed down
 * to every channel.
 */
using telvoTro.ViewModels;
using telvoTro.Views;
using System.IO;
using System.Windows;

namespace telvoTro.Utilities
{
    public static class SetupTimeStudyService
    {
        public static void SetupTimeStudyOnChannel(Channel ch)
        {
            if (ch.IVdataList.Count > 0)
            {
                if (MessageBox.Show("Previous IV Data will be deleted. Proceed?", "Delete IV data", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Clears both the IV curves and their parameter rows, then redraws the graph
                    // from the emptied data.
                    ch.IVdataList.Clear();
                    ch.IVparamList.Clear();
                    Globals.Declarations.graph.RedrawAll();
                }
                else return;
            }
            var wnd = new wndSetupTimeStudy();
            ch.TimeStudyParameters.OwnerName = ch.FullName;
            // With more than one SMU, the owner name is prefixed with the SMU name.
            if (Globals.Declarations.SMUs.Count > 1) ch.TimeStudyParameters.OwnerName = ch.SMU.Name + " " + ch.FullName;
            // Index 2 is channel MPP tracking, which hides the after-measurement voltage option.
            // Here the visibility is set on the stored parameters before they are cloned.
            if (ch.SelectedMeasurementIndex == 2)
            {    // MPP tracking
                ch.TimeStudyParameters.VoltageAfterMeasVis = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ch.TimeStudyParameters.VoltageAfterMeasVis = System.Windows.Visibility.Visible;
            }
            wnd.vm = ch.TimeStudyParameters.Clone();
            wnd.DataContext = wnd.vm;
            var res = wnd.ShowDialog();
            if (res == true)
            {
                var vm = (SetupTimeStudyVM)wnd.DataContext;
                ch.TimeStudyParameters = vm.Clone();
                ch.BtnStartStopIsEnabled = true;
                ch.TimeStudySetupFinished = true;
            }
        }

        public static void SetupTimeStudyOnGroup(Group g)
        {
            // Only the first channel's data decides whether to ask, but a yes clears every
            // channel.
            if (g.Channels[0].IVdataList.Count > 0)
            {
                if (MessageBox.Show("Previous IV Data will be deleted. Proceed?", "Delete IV data", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    foreach (Channel ch in g.Channels)
                    {
                        ch.IVdataList.Clear();
                        ch.IVparamList.Clear();
                    }
                    Globals.Declarations.graph.RedrawAll();
                }
                else return;
            }
            var wnd = new wndSetupTimeStudy();
            g.TimeStudyParameters.OwnerName = g.FullName;
            wnd.vm = g.TimeStudyParameters.Clone();
            wnd.DataContext = wnd.vm;
            // For a group, MPP tracking is index 3, and the visibility is set on the clone rather
            // than the stored parameters.
            if (g.SelectedMeasurementIndex == 3)    // MPP tracking for all channels
                wnd.vm.VoltageAfterMeasVis = System.Windows.Visibility.Collapsed;
            else
                wnd.vm.VoltageAfterMeasVis = System.Windows.Visibility.Visible;
            var res = wnd.ShowDialog();
            if (res == true)
            {
                var vm = (SetupTimeStudyVM)wnd.DataContext;
                g.TimeStudyParameters = vm.Clone();
                g.BtnStartStopIsEnabled = true;
                g.TimeStudySetupFinished = true;
                foreach (var ch in g.Channels)
                {
                    ch.TimeStudyParameters.VocVoltAfterMeas = g.TimeStudyParameters.VocVoltAfterMeas;
                    ch.TimeStudyParameters.MPPVoltAfterMeas = g.TimeStudyParameters.MPPVoltAfterMeas;
                    ch.TimeStudyParameters.ZeroVoltAfterMeas = g.TimeStudyParameters.ZeroVoltAfterMeas;
                    // Each channel gets a subfolder named after its ShortName inside the group's
                    // data folder, created if missing.
                    string datafolder = g.TimeStudyParameters.DataFolder + "//" + ch.ShortName;
                    ch.TimeStudyParameters.DataFolder = datafolder;
                    if (!Directory.Exists(datafolder)) Directory.CreateDirectory(datafolder);
                }
            }
        }

    }
}
