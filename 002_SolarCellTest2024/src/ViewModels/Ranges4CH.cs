/*
 * Holds one channel's voltage and current limits for binding, and keeps them within ±17.5 V, ±1000
 * mA and a 5000 V·mA product. Each limit setter first clamps its value. If the product bound is
 * broken, it shrinks the other quantity's pair symmetrically. It then stores the value, redraws
 * the plot and picks the current-range list that fits the larger current limit. Drawing scales to
 * the canvases' laid-out sizes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using telvoTro.GraphUtil;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace telvoTro.ViewModels
{
    public class Ranges4CH : ObservableObject
    {
        /// <summary>
        /// Current is in mA and voltage in V, matching the plot's axis labels; the defaults, ±500
        /// mA at ±10 V, sit exactly on the 5000 product bound.
        /// </summary>
        private double negCurrentLimit = -500.0;
        private double posCurrentLimit = 500.0;
        private double negVoltageLimit = -10.0;
        private double posVoltageLimit = 10.0;
        private string channelName = "";
        private int selectedCpgaIndex = 0;
        /// <summary>
        /// One list of selectable ranges per decade of the largest current limit;
        /// CalcPossibleCurrentRanges switches CurrentRanges between them.
        /// </summary>
        private ObservableCollection<string> currRange1 = new ObservableCollection<string> { "±1 A", "±500 mA", "±250 mA", "±125 mA" };
        private ObservableCollection<string> currRange2 = new ObservableCollection<string> { "±100 mA", "±50 mA", "±25 mA", "±12.5 mA" };
        private ObservableCollection<string> currRange3 = new ObservableCollection<string> { "±10 mA", "±5 mA", "±2.5 mA", "±1.25 mA" };
        private ObservableCollection<string> currentRanges = new ObservableCollection<string>();
        /// <summary>
        /// cnvs holds the grid, envelope and limit rectangle; the axis canvases hold ticks and
        /// labels. Positions come from ActualWidth and ActualHeight, so the canvases must be laid
        /// out before drawing yields usable coordinates.
        /// </summary>
        public Canvas cnvs = new Canvas();
        public Canvas cnvsXaxis = new Canvas();
        public Canvas cnvsYaxis = new Canvas();

        public Ranges4CH()
        {
            CalcPossibleCurrentRanges();
        }

        public int SelectedCpgaIndex
        {
            get => selectedCpgaIndex;
            set => SetProperty(ref selectedCpgaIndex, value);
        }

        public ObservableCollection<string> CurrentRanges
        {
            get => currentRanges;
            set => SetProperty(ref currentRanges, value);
        }

        public string ChannelName
        {
            get => channelName;
            set => SetProperty(ref channelName, value);
        }

        public double NegCurrentLimit
        {
            get => negCurrentLimit;
            set
            {
                if (value > 0) value = 0;
                if (value < -1000) value = -1000;
                // Example from the defaults: setting -600 gives 600 × 10 = 6000 > 5000, so f =
                // (int)(500000 / -600) / 100 = -8.33 and the voltage limits become ±8.33 V.
                // Truncating toward zero keeps the product at or under 5000. The other pair is set
                // before this value is stored, so their setters test against the old current
                // limit.
                if (Math.Abs(value * negVoltageLimit) > 5000)
                {
                    var f = -17.5;
                    if (value <= -287) f = (int)(500_000 / value) / 100d;
                    else f = -5;
                    NegVoltageLimit = f;
                    PosVoltageLimit = -f;
                }
                SetProperty(ref negCurrentLimit, value);
                RedrawBoundaries();
                CalcPossibleCurrentRanges();
            }
        }

        public double PosCurrentLimit
        {
            get => posCurrentLimit;
            set
            {
                if (value > 1000) value = 1000;
                if (value < 0) value = 0;
                if (Math.Abs(value * posVoltageLimit) > 5000)
                {
                    var f = 17.5;
                    // Same rule as the negative side with signs flipped, so 600 mA gives ±8.33 V.
                    if (value > 287) f = (int)(500_000 / value) / 100d;
                    else f = 5;
                    PosVoltageLimit = f;
                    NegVoltageLimit = -f;
                }
                SetProperty(ref posCurrentLimit, value);
                RedrawBoundaries();
                CalcPossibleCurrentRanges();
            }
        }

        public double NegVoltageLimit
        {
            get => negVoltageLimit;
            set
            {
                if (value < -17.5) value = -17.5;
                if (value > 0) value = 0;
                // When the product bound breaks, the current limits become ±5000 / |V| mA
                // truncated to one decimal. For example, -12.5 V against 500 mA gives f =
                // (int)(50000 / -12.5) / 10 = -400, so the limits become ±400 mA.
                if (Math.Abs(value * negCurrentLimit) > 5000)
                {
                    var f = -1000d;
                    if (value <= -5) f = (int)(50_000 / value) / 10d;
                    else f = -287;
                    NegCurrentLimit = f;
                    PosCurrentLimit = -f;
                }
                SetProperty(ref negVoltageLimit, value);
                RedrawBoundaries();
                CalcPossibleCurrentRanges();
            }
        }

        public double PosVoltageLimit
        {
            get => posVoltageLimit;
            set
            {
                if (value > 17.5) value = 17.5;
                if (value < 0) value = 0;
                // Mirror of the negative case; 12.5 V yields ±400 mA.
                if (Math.Abs(value * posCurrentLimit) > 5000)
                {
                    var f = 1000d;
                    if (value > 5) f = (int)(50_000 / value) / 10d;
                    else f = 287;
                    PosCurrentLimit = f;
                    NegCurrentLimit = -f;
                }
                SetProperty(ref posVoltageLimit, value);
                RedrawBoundaries();
                CalcPossibleCurrentRanges();
            }
        }

        /// <summary>
        /// Picks the list from the larger current magnitude: the ±1 A list above 100 mA, the ±100
        /// mA list above 10 mA, otherwise the ±10 mA list. Limits of +50 and -120 give 120, so the
        /// ±1 A list is chosen. The index is reset to 0, the widest entry, so the selection never
        /// carries over from the previous list.
        /// </summary>
        private void CalcPossibleCurrentRanges()
        {
            var f = Math.Max(PosCurrentLimit, Math.Abs(NegCurrentLimit));
            if (f > 100) CurrentRanges = currRange1;
            else if (f > 10) CurrentRanges = currRange2;
            else CurrentRanges = currRange3;
            SelectedCpgaIndex = 0;
        }

        /// <summary>
        /// Rebuilds all three canvases on each call; clearing first stops repeated setter calls
        /// from stacking shapes.
        /// </summary>
        public void RedrawBoundaries()
        {
            cnvs.Children.Clear();
            cnvsXaxis.Children.Clear();

            // Ticks and vertical gridlines every 5 V across -20..20 V; the 0 V line is black as
            // the axis.
            for (double x = -20; x <= 20; x += 5)
            {
                Line l = new Line() { Stroke = Brushes.Black, StrokeThickness = 1, X1 = xs(x) + 1, Y1 = 0, X2 = xs(x) + 1, Y2 = 5 };
                cnvsXaxis.Children.Add(l);
                l = new Line() { Stroke = Brushes.LightGray, StrokeThickness = 1, X1 = xs(x), Y1 = 0, X2 = xs(x), Y2 = cnvs.ActualHeight };
                if (x == 0) l.Stroke = Brushes.Black;
                cnvs.Children.Add(l);
                var lbl = new TextBlock { Text = x.ToString(), Foreground = Brushes.Black };
                var s = LampDrawing.MeasureString(lbl);
                Canvas.SetLeft(lbl, xs(x) - s.Width / 2);
                Canvas.SetTop(lbl, 5);
                cnvsXaxis.Children.Add(lbl);
            }

            var lbl2 = new TextBlock { Text = "Volt (V)", Foreground = Brushes.Black };
            var s2 = LampDrawing.MeasureString(lbl2);
            Canvas.SetLeft(lbl2, cnvsXaxis.ActualWidth / 2 - s2.Width / 2);
            Canvas.SetTop(lbl2, 20);
            cnvsXaxis.Children.Add(lbl2);


            cnvsYaxis.Children.Clear();

            // Horizontal gridlines every 250 mA; tick labels are right-aligned against x = 55
            // using their measured width.
            for (double y = -1250; y <= 1250; y += 250)
            {
                Line l = new Line() { Stroke = Brushes.Black, StrokeThickness = 1, X1 = 55, Y1 = ys(y), X2 = 60, Y2 = ys(y) };
                cnvsYaxis.Children.Add(l);
                l = new Line() { Stroke = Brushes.LightGray, StrokeThickness = 1, X1 = 0, Y1 = ys(y), X2 = cnvs.ActualWidth, Y2 = ys(y) };
                if (y == 0) l.Stroke = Brushes.Black;
                cnvs.Children.Add(l);
                var lbl = new TextBlock { Text = y.ToString(), Foreground = Brushes.Black };
                var s = LampDrawing.MeasureString(lbl);
                Canvas.SetLeft(lbl, 55 - s.Width);
                Canvas.SetTop(lbl, ys(y) - s.Height / 2);
                cnvsYaxis.Children.Add(lbl);
            }

            var lbl3 = new TextBlock { Text = "Current (mA)", Foreground = Brushes.Black };
            var s3 = LampDrawing.MeasureString(lbl3);
            // Rotated -90° about its top-left corner so the label reads upward.
            var r = new RotateTransform(-90);
            lbl3.RenderTransform = r;
            Canvas.SetLeft(lbl3, 5);
            Canvas.SetTop(lbl3, cnvsYaxis.ActualHeight / 2 - s3.Height / 2);
            cnvsYaxis.Children.Add(lbl3);


            // Draws the 5000 V·mA hyperbola in 0.5 V segments from -17.5 to -5 V, each mirrored
            // into all four quadrants; for example, j = -10 gives y1 = -500 mA.
            for (double j = -17.5; j <= -5.5; j += 0.5)
            {
                double x1 = j;
                double x2 = j + 0.5;
                double y1 = 5000 / j;
                double y2 = 5000 / x2;

                Line l = new Line() { Stroke = Brushes.Blue, StrokeThickness = 1, X1 = xs(x1), Y1 = ys(y1), X2 = xs(x2), Y2 = ys(y2) };
                cnvs.Children.Add(l);
                l = new Line() { Stroke = Brushes.Blue, StrokeThickness = 1, X1 = xs(x1), Y1 = ys(-y1), X2 = xs(x2), Y2 = ys(-y2) };
                cnvs.Children.Add(l);
                l = new Line() { Stroke = Brushes.Blue, StrokeThickness = 1, X1 = xs(-x1), Y1 = ys(y1), X2 = xs(-x2), Y2 = ys(y2) };
                cnvs.Children.Add(l);
                l = new Line() { Stroke = Brushes.Blue, StrokeThickness = 1, X1 = xs(-x1), Y1 = ys(-y1), X2 = xs(-x2), Y2 = ys(-y2) };
                cnvs.Children.Add(l);
            }

            // These edges close the hyperbola into the outer envelope: vertical edges at ±17.5 V
            // up to ±286 mA (5000 / 17.5 ≈ 286), horizontal edges at ±1000 mA between ±5 V.
            var l1 = new Line() { Stroke = Brushes.Blue, StrokeThickness = 1, X1 = xs(-17.5), Y1 = ys(-286), X2 = xs(-17.5), Y2 = ys(286) };
            cnvs.Children.Add(l1);
            var l2 = new Line() { Stroke = Brushes.Blue, StrokeThickness = 1, X1 = xs(17.5), Y1 = ys(-286), X2 = xs(17.5), Y2 = ys(286) };
            cnvs.Children.Add(l2);

            var l3 = new Line() { Stroke = Brushes.Blue, StrokeThickness = 1, X1 = xs(-5), Y1 = ys(1000), X2 = xs(5), Y2 = ys(1000) };
            cnvs.Children.Add(l3);
            var l4 = new Line() { Stroke = Brushes.Blue, StrokeThickness = 1, X1 = xs(-5), Y1 = ys(-1000), X2 = xs(5), Y2 = ys(-1000) };
            cnvs.Children.Add(l4);

            // Red rectangle spanning the current limits, with its corners taken in order around
            // the box.
            var p1 = new Point(xs(negVoltageLimit), ys(negCurrentLimit));
            var p2 = new Point(xs(negVoltageLimit), ys(posCurrentLimit));
            var p3 = new Point(xs(posVoltageLimit), ys(posCurrentLimit));
            var p4 = new Point(xs(posVoltageLimit), ys(negCurrentLimit));
            var pcol = new PointCollection();
            pcol.Add(p1);
            pcol.Add(p2);
            pcol.Add(p3);
            pcol.Add(p4);
            var p = new Polygon() { Stroke = Brushes.Red, StrokeThickness = 2, Points = pcol };
            cnvs.Children.Add(p);
        }

        /// <summary>
        /// Maps -20..20 V linearly onto 0..ActualWidth, so 0 V lands at the centre.
        /// </summary>
        private double xs(double x)
        {
            return cnvs.ActualWidth * (x + 20d) / 40d;
        }

        /// <summary>
        /// Maps -1250..1250 mA onto ActualHeight..0, inverted because canvas y grows downward; 1250
        /// gives 0 at the top.
        /// </summary>
        private double ys(double y)
        {
            return cnvs.ActualHeight * (1 - (y + 1250) / 2500d);
        }
    }
}
