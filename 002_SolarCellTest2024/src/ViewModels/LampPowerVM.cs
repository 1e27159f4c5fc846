/*
 * Holds the lamp-power settings and decides which of three sources supplies the lamp power: a
 * fixed number, a calibration-cell channel or a data-logger input. Each mode setter sets the
 * IsCalCellChannel flag on every channel in the shared Declarations.Channels list and shows or
 * hides its own input through a Visibility property. The cal-cell mode rebuilds its channel list
 * first, so a usable index exists before the flags are applied. GetLampPower reads the mode flags
 * in a fixed order to return one value. A lamp-power measurement is requested by putting a
 * MeasurementObject on the global measurement queue.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using telvoTro.Globals;
using telvoTro.Models;
using telvoTro.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection.Emit;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Security.Policy;

namespace telvoTro.ViewModels
{
    public class LampPowerVM : ObservableObject
    {
        private DataLoggerVM datalogger;
        public DataLoggerVM DataLogger { get { return datalogger; } set { SetProperty(ref datalogger, value); } }

        #region Lamp power source parameters
        /// <summary>
        /// Fixed lamp power returned by GetLampPower while static mode is on; it starts at 1000.
        /// </summary>
        private double staticLampPower = 1000;
        public double StaticLampPower { get { return staticLampPower; }
            set {
                SetProperty(ref staticLampPower, value);
            }
        }
        private double calCellPower = 0;
        public double CalCellPower { get { return calCellPower; } set { SetProperty(ref calCellPower, value); } }
        private double dataLoggerPower = 0;
        public double DataLoggerPower { get { return dataLoggerPower; } set { SetProperty(ref dataLoggerPower, value); } }

        /// <summary>
        /// Turning static mode on clears the calibration flag on every channel, so no channel stays
        /// marked as the cal cell. Turning it off only hides the static input and leaves the other
        /// mode flags as they are.
        /// </summary>
        private bool isStaticLampPower = true;
        public bool IsStaticLampPower { get { return isStaticLampPower; }
            set {
                SetProperty(ref isStaticLampPower, value);
                if (value)
                {
                    for (int i = 0; i < Declarations.Channels.Count; i++)
                    {
                        Declarations.Channels[i].IsCalCellChannel = false;
                    }
                    StaticLampPowerVis = Visibility.Visible;
                }
                else
                {
                    StaticLampPowerVis = Visibility.Hidden;
                }
            }
        }
        private bool isFromCalCellInChannel = false;
        public bool IsFromCalCellInChannel { get { return isFromCalCellInChannel; }
            set {
                SetProperty(ref isFromCalCellInChannel, value);
                // SetCalCellChannels runs before the loop because it can move CalCellChannelIndex
                // to the first enabled channel. If no channel qualifies, it sets the index to -1
                // and falls back to static mode, and with -1 the loop marks no channel.
                if (value)
                {
                    CalCellChannelVis = Visibility.Visible;
                    SetCalCellChannels();
                    for (int i = 0; i < Declarations.Channels.Count; i++)
                    {
                        if (i == CalCellChannelIndex) Declarations.Channels[i].IsCalCellChannel = true;
                        else Declarations.Channels[i].IsCalCellChannel = false;
                    }
                }
                else
                {
                    CalCellChannelVis = Visibility.Hidden;
                }
            }
        }
        private bool isFromDataLoggerChannel = false;
        public bool IsFromDataLoggerChannel { get { return isFromDataLoggerChannel; }
            set {
                SetProperty(ref isFromDataLoggerChannel, value);
                if (value)
                {
                    DataLoggerChannelVis = Visibility.Visible;
                    // As in static mode, no channel keeps the calibration flag while the data
                    // logger supplies the power.
                    for (int i = 0; i < Declarations.Channels.Count; i++)
                    {
                        Declarations.Channels[i].IsCalCellChannel = false;
                    }
                }
                else
                {
                    DataLoggerChannelVis = Visibility.Hidden;
                }
            }
        }

        private double calCellCurrent = 0.725;
        public double CalCellCurrent { get { return calCellCurrent; } set { SetProperty(ref calCellCurrent, value); } }

        private int calCellChannelIndex = 0;
        public int CalCellChannelIndex { get { return calCellChannelIndex; }
            set { 
                SetProperty(ref calCellChannelIndex, value);
                // Flags are rewritten only in cal-cell mode. For example, index 2 with four
                // channels marks channel 2 and clears 0, 1 and 3; an index of -1 or past the end
                // clears them all.
                if (isFromCalCellInChannel)
                {
                    for (int i = 0; i < Declarations.Channels.Count; i++)
                    {
                        if (i == value) Declarations.Channels[i].IsCalCellChannel = true;
                        else Declarations.Channels[i].IsCalCellChannel = false;
                    }
                }
            }
        }
        private int dataLoggerChannelIndex = 0;
        public int DataLoggerChannelIndex
        {
            get { return dataLoggerChannelIndex; }
            set
            {
                SetProperty(ref dataLoggerChannelIndex, value);
            }
        }
        private Visibility staticLampPowerVis = Visibility.Visible;
        public Visibility StaticLampPowerVis { get { return staticLampPowerVis; } set { SetProperty(ref staticLampPowerVis, value); } }
        private Visibility calCellChannelVis = Visibility.Hidden;
        public Visibility CalCellChannelVis { get { return calCellChannelVis; } set { SetProperty(ref calCellChannelVis, value); } }
        private Visibility dataLoggerChannelVis = Visibility.Hidden;
        public Visibility DataLoggerChannelVis { get { return dataLoggerChannelVis; } set { SetProperty(ref dataLoggerChannelVis, value); } }
        /// <summary>
        /// One ComboBoxItem per channel in channel order, so a combo index is also the index into
        /// Declarations.Channels.
        /// </summary>
        public ObservableCollection<ComboBoxItem> CalCellChannels { get; set; } = new ObservableCollection<ComboBoxItem>();
        /// <summary>
        /// Holds four entries for each SMU that has a data logger, in the order 10 V, 5 V, 1 V, 20
        /// mA; getSMUindexFrom relies on this grouping of four.
        /// </summary>
        public List<string> DataLoggerChannels { get; set; } = new List<string>();
        #endregion

        private double interval = 1;
        /// <summary>
        /// Also written into the field measObj, which measureLampPower replaces with a new object
        /// on each run.
        /// </summary>
        public double Interval { get { return interval; } set { SetProperty(ref interval, value);
                measObj.Interval_min = value;
            } }
        private double measuredLampPower = 1000;
        public double MeasuredLampPower {
            get
            {
                return measuredLampPower;
            }
            set {
                SetProperty(ref measuredLampPower, value);
                // Copied into the global Declarations.LampPower, so code outside this view model
                // sees the latest measured value.
                Declarations.LampPower = value;
            } }

        public ICommand cmdMeasureLampPower
        {
            get { return new RelayCommand(measureLampPower); }
        }

        /// <summary>
        /// Initial recurring measurement object. After measureLampPower swaps in a new one-shot
        /// object, Interval writes go to that newer object.
        /// </summary>
        public MeasurementObject measObj = new MeasurementObject() { measureMethod = new MeasurementObject.MeasureMethod(MeasureMethods.MeasureLampPower), Interval_min = 1, IsRecurrent = true };
        private void measureLampPower()
        {
            // A fresh object is made per run, so a measurement already in the queue keeps its own
            // settings; IsRecurrent false makes this one a single run.
            measObj = new MeasurementObject();
            measObj.measureMethod = new MeasurementObject.MeasureMethod(MeasureMethods.MeasureLampPower);
            measObj.Interval_min = Interval;
            measObj.IsRecurrent = false;
            Declarations.MeasurementQueue.EnqueueMeasurement(measObj);
        }
        public void SetCalCellChannels()
        {
            // Rebuilt from scratch each time cal-cell mode is chosen, so the list follows the
            // current channel settings.
            CalCellChannels.Clear();
            for (int i = 0; i < Declarations.Channels.Count; i++)
            {
                Channel channel = Declarations.Channels[i];
                ComboBoxItem item = new ComboBoxItem {Content = channel.NameWithSMU };
                // Channels whose SelectedMeasurementIndex is 1, or that belong to a group
                // (GroupIndex other than "-"), stay in the list but disabled, so combo indexes
                // still match channel indexes.
                if (channel.SelectedMeasurementIndex == 1 || channel.GroupIndex != "-") {
                    item.IsEnabled = false;
                }
                CalCellChannels.Add(item);
            }
            // Reset to -1 first so the check below sees -1 when no item is enabled. In cal-cell
            // mode the setter also clears every channel flag at this step.
            CalCellChannelIndex = -1;
            for (int i = 0; i < CalCellChannels.Count; i++)
            {
                if (CalCellChannels[i].IsEnabled)
                {
                    CalCellChannelIndex = i;
                    break;
                }
            }
            // With no usable channel the view falls back to static mode, which also clears the
            // channel flags.
            if (CalCellChannelIndex == -1) {
                MessageBox.Show("No channels available for calibration cell");
                IsFromCalCellInChannel = false;
                IsStaticLampPower = true;
            }
        }
        public void setDataLoggerChannels()
        {
            DataLoggerChannels.Clear();
            for (int smu=0; smu < Declarations.SMUs.Count; smu++)
            {
                if (Declarations.SMUs[smu].HasDatalogger)
                {
                    DataLoggerChannels.Add("10 V " + Declarations.SMUs[smu].Name);
                    DataLoggerChannels.Add("5 V " + Declarations.SMUs[smu].Name);
                    DataLoggerChannels.Add("1 V " + Declarations.SMUs[smu].Name);
                    DataLoggerChannels.Add("20 mA " + Declarations.SMUs[smu].Name);
                }
            }
            // Selects the first range of the first data-logger SMU; the index is set to 0 even
            // when the list is empty.
            DataLoggerChannelIndex = 0;
        }
        /// <summary>
        /// Maps a data-logger combo index back to its SMU. Each data-logger SMU owns four
        /// consecutive entries, so index / 4 gives the position among data-logger SMUs. Example:
        /// with SMU 0 having no logger and SMUs 1 and 2 having one, index 6 gives 6 / 4 = 1, the
        /// second logger SMU, so 2 is returned. When nothing matches, 0 is returned.
        /// </summary>
        public int getSMUindexFrom(int dataloggerChannelIndex)
        {
            int SMUindex = 0;
            int dataloggerCount = 0;
            for (int smu = 0; smu < Declarations.SMUs.Count; smu++)
            {
                if (Declarations.SMUs[smu].HasDatalogger)
                {
                    if (dataloggerCount == dataloggerChannelIndex / 4)
                        SMUindex = smu;
                    dataloggerCount++;
                }
            }
            return SMUindex;
        }
        public double GetLampPower()
        {
            // The modes are tested in this order and the first true flag wins, because the setters
            // do not clear each other's flags.
            if (this.IsStaticLampPower)
            {
                return this.StaticLampPower;
            }
            else if (this.IsFromCalCellInChannel)
            {
                return this.CalCellPower;
            }
            else if (this.IsFromDataLoggerChannel)
            {
                return this.DataLoggerPower;
            }
            else return 0; // error
        }
    }
}
