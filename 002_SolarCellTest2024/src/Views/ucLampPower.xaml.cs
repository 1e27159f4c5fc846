/*
 * Lamp power user control that sets no data context itself and does nothing when loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace telvoTro.Views
{
    public partial class ucLampPower : UserControl
    {
        public ucLampPower()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
