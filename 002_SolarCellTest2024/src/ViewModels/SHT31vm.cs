/*
 * Exposes temperature and humidity text for binding; each property raises change notifications
 * through SetProperty and shows "-" until a value is assigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace telvoTro.ViewModels
{
    public class SHT31vm : ObservableObject
    {
        private string strTempFromSHT31 = "-";
        public string StrTempFromSHT31
        {
            get => strTempFromSHT31;
            set => SetProperty(ref strTempFromSHT31, value);
        }

        private string strHumFromSHT31 = "-";
        public string StrHumFromSHT31
        {
            get => strHumFromSHT31;
            set => SetProperty(ref strHumFromSHT31, value);
        }

    }
}
