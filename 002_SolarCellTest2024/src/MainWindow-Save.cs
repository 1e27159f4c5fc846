/*
 * Saves all settings to the restart folder, then sets active unit 0 on every SMU. This runs both
 * when the window closes and when the exit button shuts the application down.
 */
using System.ComponentModel;
using System.Windows;
using Fluent;
using telvoTro.Globals;
using telvoTro.Utilities;

namespace telvoTro
{
    public partial class MainWindow : RibbonWindow
    {
        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            CleanUP();
        }

        private void CleanUP()
        {
            IOservice.SaveAllSettingsToRestartFolder();

            for (int i = 0; i < Declarations.SMUs.Count; i++)
            {
                Declarations.SMUs[i].SetActiveUnit(0);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            CleanUP();
            System.Windows.Application.Current.Shutdown();
        }
    }
}
