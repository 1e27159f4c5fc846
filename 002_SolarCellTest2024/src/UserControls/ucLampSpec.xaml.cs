/*
 * Redraws the lamp spectrum, passing 300 and 2000 to LampDrawing, whenever the control is resized,
 * but only after Loaded has run.
 */
namespace telvoTro.UserControls
{
    using telvoTro.GraphUtil;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ucLampSpec.xaml
    /// </summary>
    public partial class ucLampSpec : UserControl
    {
        /// <summary>
        /// Stays false until Loaded, so size changes during initial layout draw nothing.
        /// </summary>
        public bool IsReady = false;
        public ucLampSpec()
        {
            InitializeComponent();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(IsReady)
                LampDrawing.DrawLampSpectrum(this, 300, 2000);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            IsReady = true;
        }
    }
}
