/*
 * Dialog that closes with DialogResult true on OK only when the view model's DataFolder is not
 * empty, and with false on Cancel.
 */
using telvoTro.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace telvoTro.Views
{
    /// <summary>
    /// Interaction logic for wndSetupTimeStudy.xaml
    /// </summary>
    public partial class wndSetupTimeStudy : Window
    {
        /// <summary>
        /// Nothing in this window creates vm, so the caller must assign it before OK is clicked, or
        /// the folder check throws.
        /// </summary>
        public SetupTimeStudyVM vm;
        public wndSetupTimeStudy()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (vm.DataFolder == "")
            {
                MessageBox.Show("Please select a data folder");
            }
            else
            {
                this.DialogResult = true;
                this.Close();
            }          
        }

        private void btncancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
