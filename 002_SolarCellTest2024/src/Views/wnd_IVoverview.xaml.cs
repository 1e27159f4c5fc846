/*
 * Plain window with no view model or handlers beyond loading its markup.
 */
using System.Windows;

namespace telvoTro.Views
{
    public partial class wnd_IVoverview : Window
    {
        public wnd_IVoverview()
        {
            InitializeComponent();
        }
    }
}
