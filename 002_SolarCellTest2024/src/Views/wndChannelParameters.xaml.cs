/*
 * Window whose three list views all show the shared Declarations.Channels collection once loaded,
 * so each list reflects the same channel objects. Closing sets no dialog result.
 */
using System.Windows;
using telvoTro.Globals;

namespace telvoTro.Views
{
    public partial class wndChannelParameters : Window
    {
        public wndChannelParameters()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lvChannelParam.ItemsSource = Declarations.Channels;
            lvChGr.ItemsSource = Declarations.Channels;
            lvMPP.ItemsSource = Declarations.Channels;
        }
    }
}
