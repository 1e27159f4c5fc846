/*
 * Window with a public DataLoggerVM field it neither assigns nor binds to. Its close button closes
 * it, and its Loaded handler does nothing.
 */
using System.Windows;
using telvoTro.ViewModels;

namespace telvoTro.Views
{
    public partial class wndCustomizeDatalogger : Window
    {
        public DataLoggerVM vm;

        public wndCustomizeDatalogger()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
