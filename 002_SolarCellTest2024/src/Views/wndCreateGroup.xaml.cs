/*
 * Dialog for building a group through CreateGroupVM. After loading, it gives its panel to the view
 * model before calling Setup. OK closes it with DialogResult true, and Cancel with false.
 */
using System.Windows;
using telvoTro.ViewModels;

namespace telvoTro.Views
{
    public partial class wndCreateGroup : Window
    {
        public CreateGroupVM vm = new CreateGroupVM();

        public wndCreateGroup()
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            vm.pnl = pnl;
            vm.Setup();
        }
    }
}
