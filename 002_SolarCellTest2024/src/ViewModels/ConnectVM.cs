/*
 * Holds two text values for binding; each setter uses SetProperty, which stores the value and
 * raises change notification only when it differs.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace telvoTro.ViewModels
{
    public class ConnectVM : ObservableObject
    {
        public string InfoText
        {
            get => infoText;
            set => SetProperty(ref infoText, value, nameof(InfoText));
        }
        string infoText = "";

        public string Info
        {
            get => info;
            set => SetProperty(ref info, value, nameof(Info));
        }
        string info = "";

    }
}
