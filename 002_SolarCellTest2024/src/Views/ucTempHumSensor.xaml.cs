/*
 * User control bound to its own TempHumSensorVM, exposed as a public field so creating code can
 * reach it.
 */
using System.Windows.Controls;
using telvoTro.ViewModels;

namespace telvoTro.Views
{
    public partial class ucTempHumSensor : UserControl
    {
        public TempHumSensorVM tempHumSensorVM = new TempHumSensorVM();

        public ucTempHumSensor()
        {
            InitializeComponent();
            DataContext = tempHumSensorVM;
        }
    }
}
