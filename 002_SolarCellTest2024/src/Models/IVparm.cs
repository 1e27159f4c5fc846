/*
 * Holds one I-V result as display strings for a table row. SetParam formats the numbers, using
 * three decimals for most values and two for the fill factor. SetNullParam fills every value with
 * a dash for a channel that has no result. Both methods set the colour to red.
 */
using telvoTro.ViewModels;
using System;
using System.Windows.Media;

namespace telvoTro.Models
{
    public class IVparm
    {
        public string strChannel { get; set; }
        public string strPCE { get; set; }
        public string strVoc { get; set; }
        public string strIsc { get; set; }
        public string strJsc { get; set; }
        public string strFF { get; set; }
        public string strMPPV { get; set; }
        public string strMPPI { get; set; }
        public string strDate { get; set; }
        public string strRs { get; set; }
        public string strRsh { get; set; }
        /// <summary>
        /// This is the color stored for the In Group / Out Group indication.
        /// </summary>
        public Brush StrColor { get; set; }

        public int IVindex { get; set; }

        /// <summary>
        /// Leaves IVindex unchanged.
        /// </summary>
        public void SetNullParam(string name)
        {
            strChannel = name;
            StrColor = System.Windows.Media.Brushes.Red;
            strPCE = "-"; strVoc = "-"; strIsc = "-"; strJsc = "-";
            strFF = "-"; strMPPV = "-"; strMPPI = "-"; strRs = "-"; strRsh = "-";
            strDate = "-";
        }

        /// <summary>
        /// The format strings use the current culture, so the decimal separator follows system
        /// settings. The date is shown as short date, then " - ", then long time. IVindex is the
        /// only value stored unformatted.
        /// </summary>
        public void SetParam(string name, double pce, double voc, double isc, double jsc, double ff, double mppv, double mppi, double Rs, double Rsh, DateTime date, int IVindex)
        {
            strChannel = name;
            StrColor = System.Windows.Media.Brushes.Red;
            strPCE = pce.ToString("f3");
            strVoc = voc.ToString("f3");
            strIsc = isc.ToString("f3");
            strJsc = jsc.ToString("f3");
            strFF = ff.ToString("f2");
            strMPPV = mppv.ToString("f3");
            strMPPI = mppi.ToString("f3"); strRs = Rs.ToString("f3"); strRsh = Rsh.ToString("f3"); strDate = date.ToShortDateString() + " - " + date.ToLongTimeString();
            this.IVindex = IVindex;
        }
    }
}
