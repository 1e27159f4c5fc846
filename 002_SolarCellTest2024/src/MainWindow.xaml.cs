/*
 * Hosts the main ribbon window, bound to a MainVM. On load it shows a connection window while the
 * instruments connect on a background thread. It then fills the selection, data logger and sensor
 * panels, wires the graph, lamp and sensor contexts, selects the first channel and marks the
 * window ready. After that it subscribes the view model to each channel's IV-list updates. It also
 * queues a recurring case-temperature measurement every 10 minutes for each data logger whose SMU
 * has four channels.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Fluent;
using telvoTro.ViewModels;
using telvoTro.Views;
using telvoTro.GraphUtil;
using telvoTro.Models;
using telvoTro.Globals;
using telvoTro.Utilities;

namespace telvoTro
{
    public partial class MainWindow : RibbonWindow
    {
        private MainVM vm = new MainVM();
        /// <summary>
        /// Stays false until the first channel has been selected in the Loaded handler.
        /// graph_NeedToRedraw checks this flag, so any redraw request before then is ignored.
        /// </summary>
        private bool IsReady = false;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = vm;
        }

        private async void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm.wPnlSelection = pnlSelection;
            vm.wPnlGroupSelection = pnlGroupsSelection;
            vm.pnlTempHumSensors = pnlTempHumSensors;

            wndConnect wConnect = new wndConnect();
            wConnect.Show();
            // Awaiting Task.Run keeps the UI thread free so the connect window can update. The
            // rest of the handler then resumes on the UI thread.
            await Task.Run(() => InitiateMethods.ConnectToInstruments(wConnect.vm));

            if (Declarations.Lamps.Count == 0)
                vm.LampSpecVis = Visibility.Collapsed;

            vm.btnTimeStudy = btnTimeStudySetup;
            InitiateMethods.FillSelectionPanel(vm.wPnlSelection, vm.wPnlDataloggerSelection);
            InitiateMethods.FillDataLoggerPanel(pnlDataLoggers);
            InitiateMethods.FillTempHumSensorPannel(pnlTempHumSensors);
            vm.ParametersDataContext = vm.ChannelDataContext;

            Declarations.graph = graph;
            GraphService.SetAxisTitles(GraphType.IvsV);

            if (Declarations.Lamps.Count > 0)
                vm.LampDataContext = Declarations.Lamps[0];

            Declarations.LampPowerSettings.setDataLoggerChannels();
            lampPowCntrl.DataContext = Declarations.LampPowerSettings;
            rBoxTempHumSHT31.DataContext = Declarations.SHT31;

            Thread.Sleep(300);
            MeasurementOwnerSelection.SelectMeasurementOwner(Declarations.Channels[0]);
            IsReady = true;

            foreach (ViewModels.Channel ch in Declarations.Channels)
            {
                ch.IVlistHaveBeenUpdated += vm.UpdateLatestIVparam;
            }

            wConnect.Close();

            foreach (DataLoggerVM datalogger in Declarations.DataLoggers)
            {
                if (datalogger.SMU.NumChannels == 4)
                {
                    MeasurementObject m = new MeasurementObject()
                    {
                        owner = datalogger,
                        measureMethod = MeasureMethods.MeasureCaseTemp,
                        Interval_min = 10,
                        IsRecurrent = true,
                    };
                    Declarations.MeasurementQueue.EnqueueMeasurement(m);
                }
            }
        }
    }
}
