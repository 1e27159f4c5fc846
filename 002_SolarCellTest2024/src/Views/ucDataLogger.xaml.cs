/*
 * User control bound to its own DataLoggerVM, kept public so its creator can configure it.
 */
using System.Windows.Controls;
using telvoTro.ViewModels;

namespace telvoTro.Views
{
    public partial class ucDataLogger : UserControl
    {
        public DataLoggerVM dataloggerVM = new DataLoggerVM();

        public ucDataLogger()
        {
            InitializeComponent();
            DataContext = dataloggerVM;
        }
    }
}
