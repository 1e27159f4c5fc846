/*
 * Window bound to a public ConnectVM, which MainWindow passes to the instrument connection
 * routine.
 */
using System.Windows;
using telvoTro.ViewModels;

namespace telvoTro.Views
{
    public partial class wndConnect : Window
    {
        public ConnectVM vm = new ConnectVM();

        public wndConnect()
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
