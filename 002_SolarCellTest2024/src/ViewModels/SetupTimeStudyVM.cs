/*
 * Holds the settings for a time study: owner name, data folder, interval, which voltage to apply
 * after each measurement, which extra inputs to include, and the visibility of the related
 * sections. Every property raises change notifications for binding. Picking a folder through the
 * command's dialog sets DataFolder, and that setter also refreshes the shortened folder name shown
 * to the user.
 */
using System.Windows;
using System.Windows.Input;
using Ookii.Dialogs.Wpf;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace telvoTro.ViewModels
{
    public class SetupTimeStudyVM : ObservableObject
    {
        private string ownerName = "";
        public string OwnerName
        {
            get {
                return ownerName; 
            }
            set {
                SetProperty(ref ownerName, value);
            }
        }

        private string dataFolder = "";
        public string DataFolder
        {
            get => dataFolder;
            set 
            { 
                SetProperty(ref dataFolder, value);
                // Runs after the store so that GetShortDataFolderName reads the new path.
                ShortDataFolder = GetShortDataFolderName();
            }
        }

        private string shortDataFolder = "";
        public string ShortDataFolder
        {
            get => shortDataFolder;
            set => SetProperty(ref shortDataFolder, value);
        }


        private double interval = 10;
        public double Interval
        {
            get => interval;
            set => SetProperty(ref interval, value);
        }

        private Visibility voltageAfterMeasVis = Visibility.Visible;
        public Visibility VoltageAfterMeasVis
        {
            get => voltageAfterMeasVis;
            set => SetProperty(ref voltageAfterMeasVis, value);
        }

        private Visibility dataloggerMeasVis = Visibility.Visible;
        public Visibility DataloggerMeasVis
        {
            get => dataloggerMeasVis;
            set => SetProperty(ref dataloggerMeasVis, value);
        }

        /// <summary>
        /// Only ZeroVoltAfterMeas starts as true; MPPVoltAfterMeas and VocVoltAfterMeas start
        /// false, and each of the three is set independently here.
        /// </summary>
        private bool zeroVoltAfterMeas = true;
        public bool ZeroVoltAfterMeas
        {
            get => zeroVoltAfterMeas;
            set => SetProperty(ref zeroVoltAfterMeas, value);
        }

        private bool mppvVoltAfterMeas = false;
        public bool MPPVoltAfterMeas
        {
            get => mppvVoltAfterMeas;
            set => SetProperty(ref mppvVoltAfterMeas, value);
        }

        private bool vocVoltAfterMeas = false;
        public bool VocVoltAfterMeas
        {
            get => vocVoltAfterMeas;
            set => SetProperty(ref vocVoltAfterMeas, value);
        }

        /// <summary>
        /// These four input flags all start false.
        /// </summary>
        private bool includePT100 = false;
        public bool IncludePT100
        {
            get => includePT100;
            set
            {
                SetProperty(ref includePT100, value);
            }
        }

        private bool include10V = false;
        public bool Include10V
        {
            get => include10V;
            set
            {
                SetProperty(ref include10V, value);
            }
        }

        private bool include1V = false;
        public bool Include1V
        {
            get => include1V;
            set
            {
                SetProperty(ref include1V, value);
            }
        }

        private bool include40mA = false;
        public bool Include40mA
        {
            get => include40mA;
            set
            {
                SetProperty(ref include40mA, value);
            }
        }

        /// <summary>
        /// Keeps only the path root and the last folder name, so C:\data\run1\cells becomes
        /// C:\...\cells. If Path throws, the short name is an empty string.
        /// </summary>
        private string GetShortDataFolderName()
        {
            try
            {
                return Path.GetPathRoot(DataFolder) + @"...\" + Path.GetFileName(DataFolder);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Shallow copy of every field. They are all strings, numbers, bools or Visibility values,
        /// so changing a setting on the copy leaves this instance unchanged.
        /// </summary>
        public SetupTimeStudyVM Clone()
        {
            return (SetupTimeStudyVM)this.MemberwiseClone();
        }

        public ICommand cmdSetDataFolder
        {
            // Each read of this property creates a new RelayCommand bound to SetDataFolder.
            get { return new RelayCommand(SetDataFolder); }
        }

        private void SetDataFolder()
        {
            var dlg = new VistaFolderBrowserDialog();
            dlg.Description = "Select folder for data storage";
            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true updates the folder, so
            // cancelling keeps the old one.
            if (result == true)
            {
                // Setting the property, not the field, also refreshes ShortDataFolder.
                DataFolder = dlg.SelectedPath;
            }
        }
    }
}
