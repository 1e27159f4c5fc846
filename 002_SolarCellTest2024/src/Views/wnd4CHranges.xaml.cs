/*
 * Dialog that edits ranges through a Ranges4CH view model. Once loaded, it hands its main and axis
 * canvases to the view model and asks it to redraw the boundaries. OK closes it with DialogResult
 * true, and Cancel with false.
 */
using System.Windows;
using telvoTro.ViewModels;

namespace telvoTro.Views
{
    public partial class wnd4CHranges : Window
    {
        private Ranges4CH vm = new Ranges4CH();

        public wnd4CHranges()
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            vm.cnvs = cnvs;
            vm.cnvsXaxis = cnvsXaxis;
            vm.cnvsYaxis = cnvsYaxis;
            vm.RedrawBoundaries();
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
