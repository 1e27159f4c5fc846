using System.Windows;

namespace telvoTro
{
    public partial class App : Application
    {
    }
}
