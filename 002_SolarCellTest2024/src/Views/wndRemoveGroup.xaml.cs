/*
 * Dialog that uses a RemoveGroupVM as its data context, hands it the named panel once the window
 * has loaded, and reports OK or Cancel through DialogResult.
 */
using telvoTro.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace telvoTro.Views
{
    /// <summary>
    /// Interaction logic for wndRemoveGroup.xaml
    /// </summary>
    public partial class wndRemoveGroup : Window
    {
        public RemoveGroupVM vm = new RemoveGroupVM();
        
        public wndRemoveGroup()
        {
            InitializeComponent();
            this.DataContext = vm;
         
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup runs only after pnl is assigned, so these two lines must stay in this order.
            vm.pnl = this.pnl;
            vm.Setup();
        }
    }
}
