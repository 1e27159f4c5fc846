// Stand-in for the Ookii.Dialogs.Wpf package (not served here): the two dialogs SolarCellTest uses,
// handing on to WPF's own Microsoft.Win32.SaveFileDialog and Microsoft.Win32.OpenFolderDialog.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaSaveFileDialog
    {
        public string Filter { get; set; } = "";
        public string DefaultExt { get; set; } = "";
        public string FileName { get; set; } = "";

        public bool? ShowDialog()
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = Filter, DefaultExt = DefaultExt, FileName = FileName };
            bool? result = dialog.ShowDialog();
            FileName = dialog.FileName;
            return result;
        }
    }

    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; } = "";
        public string SelectedPath { get; set; } = "";

        public bool? ShowDialog()
        {
            OpenFolderDialog dialog = new OpenFolderDialog { Title = Description, FolderName = SelectedPath };
            bool? result = dialog.ShowDialog();
            SelectedPath = dialog.FolderName;
            return result;
        }
    }
}
