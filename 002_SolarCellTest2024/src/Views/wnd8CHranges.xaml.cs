/*
 * Dialog bound to a Ranges8CH view model that returns DialogResult true on OK and false on Cancel.
 * Unlike the four-channel dialog, it passes no canvases and its Loaded handler does nothing.
 */
using System.Windows;
using telvoTro.ViewModels;

namespace telvoTro.Views
{
    public partial class wnd8CHranges : Window
    {
        private Ranges8CH vm = new Ranges8CH();

        public wnd8CHranges()
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
