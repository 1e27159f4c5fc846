namespace telvoTro.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ucParameters.xaml
    /// </summary>
    public partial class ucParameters : UserControl
    {
        /// <summary>
        /// This control only loads its XAML and has no logic of its own.
        /// </summary>
        public ucParameters()
        {
            InitializeComponent();
        }
    }
}
