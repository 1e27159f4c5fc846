/*
 * Redraws the main graph for the channel or group the view model has set as the graph's data
 * context. It also copies the ribbon's selected tab index into the view model.
 */
using System.Windows.Controls;
using Fluent;
using telvoTro.ViewModels;
using telvoTro.GraphUtil;

namespace telvoTro
{
    public partial class MainWindow : RibbonWindow
    {
        private void graph_NeedToRedraw()
        {
            if (IsReady)
            {
                // Nothing is drawn while the context is the main view model itself. The exact type
                // check means a subclass of Channel or Group is not drawn.
                if (vm.GraphDataContext != vm)
                {
                    IMeasurementOwner owner = (IMeasurementOwner)vm.GraphDataContext;
                    if (owner.GetType() == typeof(ViewModels.Channel))
                    {
                        GraphService.DrawDataFromChannel((ViewModels.Channel)owner);
                    }
                    else if (owner.GetType() == typeof(ViewModels.Group))
                    {
                        GraphService.DrawDataFromGroup((ViewModels.Group)owner);
                    }
                }
            }
        }

        private void ribbon_SelectedTabChanged(object sender, SelectionChangedEventArgs e)
        {
            vm.SelectedRibbonTabIndex = ribbon.SelectedTabIndex;
        }
    }
}
