/*
 * Holds the program's shared state as static fields. ConnectToInstruments fills the instrument and
 * channel lists, and the rest of the program reads them. Alongside those are single shared
 * controls and view models, spectrum point lists, and fixed option lists for graph types,
 * measurement ranges and plot colors. Everything is created when the type is first used and is
 * then changed in place, never replaced. Every reader therefore sees the same list objects.
 */
using telvoTro.Models;
using telvoTro.UserControls;
using telvoTro.Utilities;
using telvoTro.ViewModels;
using Ookii.Dialogs.Wpf;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;

namespace telvoTro.Globals
{
    public static class Declarations
    {
        /// <summary>
        /// Starts at 1000. It is the only member here that is a property rather than a field.
        /// </summary>
        public static double LampPower { get; set; } = 1000;
        /// <summary>
        /// ConnectToInstruments sets this to true when no instrument is detected. It sets it to
        /// false as soon as a matching 4- or 8-channel instrument is added.
        /// </summary>
        public static bool IsDemoMode = false;
        /// <summary>
        /// Order matters: the SMU at position k owns the channels whose SMUindex is k + 1.
        /// FillSelectionPanel relies on this when it groups channel labels under each SMU header.
        /// </summary>
        public static List<ISMU> SMUs = new List<ISMU>();
        public static List<LEDlamp> Lamps = new List<LEDlamp>();
        /// <summary>
        /// A single graph instance, created at type initialization and shared by all users.
        /// </summary>
        public static WPF_Graph.WPFgraph graph = new WPF_Graph.WPFgraph();
        public static ucLampSpec lampSpecCntrl = new ucLampSpec();
        public static MeasurementQueueService MeasurementQueue = new MeasurementQueueService();
        /// <summary>
        /// A flat list of every channel of every SMU, appended by AddChannel in SMU order. Example:
        /// a 4-channel SMU followed by an 8-channel SMU gives entries 0 to 3 with SMUindex 1 and
        /// entries 4 to 11 with SMUindex 2. ChannelIndexInSMU restarts at 0 for each SMU.
        /// </summary>
        public static List<Channel> Channels = new List<Channel>();
        /// <summary>
        /// FillGroupSelectionPanel shows group labels in this order and selects the first group.
        /// </summary>
        public static List<Group> Groups = new List<Group>();
        public static LampPowerVM LampPowerSettings = new LampPowerVM();
        public static SHT31vm SHT31 = new SHT31vm();

        /// <summary>
        /// FillDataLoggerPanel appends one entry for each SMU whose HasDatalogger is true. Nothing
        /// here clears the list, so filling the panel again adds duplicates.
        /// </summary>
        public static List<DataLoggerVM> DataLoggers = new List<DataLoggerVM>();
        /// <summary>
        /// FillTempHumSensorPannel appends one entry for every SMU, with no HasDatalogger check.
        /// </summary>
        public static List<TempHumSensorVM> TempHumSensors = new List<TempHumSensorVM>();

        /// <summary>
        /// These start empty here. LampSpectrumTypes lists the same three spectrum names as user
        /// choices.
        /// </summary>
        public static List<Point> AM1_0 = new List<Point>();
        public static List<Point> AM1_5D = new List<Point>();
        public static List<Point> AM1_5G = new List<Point>();

        /// <summary>
        /// The four plot choices against voltage.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<string> GraphTypes =
            new System.Collections.ObjectModel.ObservableCollection<string> { "I vs V", "J vs V", "P vs V", "log(i) vs V" };

        /// <summary>
        /// The same four choices as GraphTypes, followed by the time-series plots.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<string> GraphTypesExt =
            new System.Collections.ObjectModel.ObservableCollection<string> { "I vs V", "J vs V", "P vs V", "log(i) vs V", "PCE vs Time", "Voc vs Time", "Isc vs Time", "Jsc vs Time", "FF vs Time", "MPPV vs Time", "MPPI vs Time" };

        /// <summary>
        /// Only the time-series plots of PCE, MPP voltage and MPP current.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<string> GraphTypesMPP =
            new System.Collections.ObjectModel.ObservableCollection<string> { "PCE vs Time", "MPPV vs Time", "MPPI vs Time" };

        #region voltage and current ranges
        /// <summary>
        /// Range labels from widest to narrowest. The 8-channel lists hold four voltage and four
        /// current ranges. The 4-channel lists hold six voltage and twelve current ranges.
        /// </summary>
        public static List<string> VoltageRanges_8CH = new List<string> { "±5 V", "±2.5 V", "±1.25 V", "±0.625 V" };
        public static List<string> CurrentRanges_8CH = new List<string> { "±40 mA", "±20 mA", "±10 mA", "±5 mA" };
        public static List<string> VoltageRanges_4CH = new List<string> { "±17.5 V", "±8.75 V", "±5 V", "±2.5 V", "±1.25 V", "±0.625 V" };
        public static List<string> CurrentRanges_4CH = new List<string> { "±1 A", "±500 mA", "±250 mA", "±125 mA", "±100 mA", "±50 mA", "±25 mA", "±12.5 mA", "±10 mA", "±5 mA", "±2.5 mA", "±1.25 mA" };
        #endregion voltage and current ranges

        /// <summary>
        /// Spectrum names in the order the user sees them.
        /// </summary>
        public static List<string> LampSpectrumTypes = new List<string> { "AM1.5G", "AM1.5D", "AM1.0" };
        /// <summary>
        /// Eight brushes. ConnectToInstruments indexes them by the instrument's position in the
        /// detected list, so that position must stay below eight.
        /// </summary>
        public static List<Brush> SMUcolors = new List<Brush> { Brushes.Red, Brushes.Green, Brushes.Blue, Brushes.Purple, Brushes.Orange, Brushes.Brown, Brushes.Cyan, Brushes.Magenta };

        /// <summary>
        /// A longer palette for per-channel plotting, kept separate from the per-SMU colors.
        /// </summary>
        public static List<Brush> ChannelColors = new List<Brush>
        {
            Brushes.Red,
            Brushes.Blue,
            Brushes.Green,
            Brushes.Orange,
            Brushes.Purple,
            Brushes.Brown,
            Brushes.Black,
            Brushes.Cyan,
            Brushes.Magenta,
            Brushes.Pink,
            Brushes.Lime,
            Brushes.Turquoise,
            Brushes.Violet,
            Brushes.Salmon,
            Brushes.Aqua,
            Brushes.Coral,
            Brushes.Crimson,
            Brushes.DarkBlue,
            Brushes.DarkCyan,
            Brushes.DarkGoldenrod,
            Brushes.DarkGreen,
            Brushes.DarkKhaki,
            Brushes.DarkMagenta,
            Brushes.DarkOliveGreen,
            Brushes.DarkOrange,
            Brushes.DarkOrchid,
            Brushes.DarkRed,
            Brushes.DarkSalmon,
            Brushes.DarkSeaGreen,
            Brushes.DarkSlateBlue,
            Brushes.DarkSlateGray,
            Brushes.DarkTurquoise,
            Brushes.DarkViolet,
            Brushes.DeepPink,
            Brushes.DeepSkyBlue,
            Brushes.DimGray,
            Brushes.DodgerBlue,
            Brushes.Firebrick,
            Brushes.ForestGreen,
            Brushes.Fuchsia,
            Brushes.Gold,
            Brushes.Goldenrod,
            Brushes.GreenYellow,
            Brushes.HotPink,
            Brushes.IndianRed,
            Brushes.Indigo,
            Brushes.Khaki,
            Brushes.Lavender,
            Brushes.LawnGreen,
            Brushes.LightBlue,
            Brushes.LightCoral,
            Brushes.LightCyan,
            Brushes.LightGoldenrodYellow,
            Brushes.LightGreen,
            Brushes.LightPink,
            Brushes.LightSalmon,
            Brushes.LightSeaGreen,
            Brushes.LightSkyBlue,
            Brushes.LightSlateGray,
            Brushes.LightSteelBlue,
            Brushes.LightYellow,
            Brushes.LimeGreen,
            Brushes.Magenta,
            Brushes.Maroon,
            Brushes.MediumAquamarine,
            Brushes.MediumBlue,
            Brushes.MediumOrchid,
            Brushes.MediumPurple,
            Brushes.MediumSeaGreen,
            Brushes.MediumSlateBlue,
            Brushes.MediumSpringGreen,
            Brushes.MediumTurquoise,
            Brushes.MediumVioletRed,
            Brushes.MidnightBlue,
            Brushes.Navy,
            Brushes.Olive,
            Brushes.OliveDrab,
            Brushes.OrangeRed,
            Brushes.Orchid,
            Brushes.PaleGoldenrod,
            Brushes.PaleGreen,
            Brushes.PaleTurquoise,
            Brushes.PaleVioletRed,
            Brushes.Peru,
            Brushes.Plum,
            Brushes.PowderBlue,
            Brushes.RoyalBlue,
            Brushes.SaddleBrown,
            Brushes.SeaGreen,
            Brushes.Sienna,
            Brushes.Silver,
            Brushes.SkyBlue,
            Brushes.SlateBlue,
            Brushes.SlateGray,
            Brushes.SpringGreen,
            Brushes.SteelBlue,
            Brushes.Tan,
            Brushes.Teal,
            Brushes.Thistle,
            Brushes.Tomato,
            Brushes.Turquoise,
            Brushes.Violet
        };
    }
}
