/*
 * Draws the spectrum of Declarations.Lamps[0] between two wavelengths into the three canvases of a
 * ucLampSpec. The curve goes on cnvsLampSpec. Ticks every 100 nm with labels and a title go on
 * cnvsXaxis, and a rotated title goes on cnvsYaxis. Each canvas is cleared before it is filled.
 * MeasureString supplies text sizes so labels and titles can be centred.
 */
using telvoTro.Globals;
using telvoTro.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace telvoTro.GraphUtil
{
    public static class LampDrawing
    {
        public static void DrawLampSpectrum(ucLampSpec LampSpec, double wl1, double wl2)
        {
            Canvas cnvs = LampSpec.cnvsLampSpec;

            // A reversed range returns before any canvas is cleared, so the previous drawing
            // stays.
            if (wl1 > wl2)
            {
                return;
            }

            // These are WPF layout sizes, which are zero before the canvas has been laid out. Both
            // the curve and the tick positions scale by them.
            double CanvasWidth = cnvs.ActualWidth;
            double CanvasHeight = cnvs.ActualHeight;

            cnvs.Children.Clear();

            PointCollection PointsToDraw = new PointCollection();

            for(int i = 0; i < Declarations.Lamps[0].Spectrum.Count; i++)
            {
                Point p = Declarations.Lamps[0].Spectrum[i];
                // Only samples inside [wl1, wl2] are kept. X maps wl1 to 0 and wl2 to the full
                // width. Y puts 2.5 at the top and 0 at the bottom, so with a height of 200 a
                // value of 1.25 lands at 100.
                if (p.X >= wl1 && p.X <= wl2)
                {
                    double X = CanvasWidth * (p.X - wl1) / (wl2 - wl1);
                    double Y = CanvasHeight * (1 - p.Y / 2.5);
                    PointsToDraw.Add(new Point(X, Y));
                }
            }

            Polyline polyline = new Polyline
            {
                Stroke = Brushes.Blue, // Set the color of the polyline
                StrokeThickness = 1.0, // Set the thickness of the polyline
                Points = PointsToDraw // Set the points of the polyline
            };

            cnvs.Children.Add(polyline);

            cnvs = LampSpec.cnvsXaxis;

            cnvs.Children.Clear();

            // Ticks fall on the multiples of 100 inside the range. For 350..1050, xmin is 400 and
            // xmax is 1000.
            double xmin = System.Math.Ceiling(wl1 / 100.0) * 100;
            double xmax = (int)(wl2 / 100.0) * 100;
            
            for(double i = xmin; i <= xmax; i += 100)
            {
                // Tick positions use the spectrum canvas's width and the same wavelength mapping
                // as the curve.
                double X = CanvasWidth * (i - wl1) / (wl2 - wl1);
                Line Xaxistick = new Line
                {
                    Stroke = Brushes.Black,
                    StrokeThickness = 1.0,
                    X1 = X,
                    X2 = X,
                    Y1 = 0,
                    Y2 = 5
                };
                cnvs.Children.Add(Xaxistick);

                TextBlock ttl = new TextBlock()
                {
                    Text = i.ToString(),
                };
                Size sz = MeasureString(ttl);
                // Each label is centred on its tick using the measured text width.
                Canvas.SetLeft(ttl, X - sz.Width / 2.0);
                Canvas.SetTop(ttl, 5);
                cnvs.Children.Add(ttl);
            }

            TextBlock Xaxistitle = new TextBlock()
            {
                Text = "Wavelength (nm)",
            };
            Size sz1 = MeasureString(Xaxistitle);
            Canvas.SetLeft(Xaxistitle, CanvasWidth / 2.0 - sz1.Width / 2.0);
            Canvas.SetTop(Xaxistitle, 30);
            cnvs.Children.Add(Xaxistitle);

            cnvs = LampSpec.cnvsYaxis;
            cnvs.Children.Clear();
            Xaxistitle = new TextBlock()
            {
                Text = "Spectral Irradiance (W/m²/nm)",
            };
            Size sz2 = MeasureString(Xaxistitle);
            // The rotation of −90° about the top-left corner makes the text run upward from its
            // anchor. Setting the top to half the height plus half the text width centres it
            // vertically.
            RotateTransform rotateTransform1 = new RotateTransform(-90);
            Xaxistitle.RenderTransform = rotateTransform1;
            Canvas.SetLeft(Xaxistitle, 0);
            Canvas.SetTop(Xaxistitle, CanvasHeight/2.0 + sz2.Width / 2.0);
            cnvs.Children.Add(Xaxistitle);
        }

        /// <summary>
        /// Builds FormattedText from the TextBlock's text, font family, style, weight, stretch and
        /// size at the element's DPI, and returns its width and height. The size can therefore be
        /// measured before the TextBlock is laid out.
        /// </summary>
        public static Size MeasureString(TextBlock txtBlck)
        {
            FormattedText formattedText = new FormattedText(
            txtBlck.Text,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(txtBlck.FontFamily, txtBlck.FontStyle, txtBlck.FontWeight, txtBlck.FontStretch),
            txtBlck.FontSize,
            Brushes.Black,
            new NumberSubstitution(),
            VisualTreeHelper.GetDpi(txtBlck).PixelsPerDip); // Using DPI for accurate size

            return new Size(formattedText.Width, formattedText.Height);
        }


    }
}
