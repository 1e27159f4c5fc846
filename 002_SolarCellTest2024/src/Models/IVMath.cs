/*
 * Extracts solar-cell figures from a measured I-V curve, in which each Point holds voltage in X
 * and current in Y. The results are written into the IVdata that is passed in. GetIVparameters
 * first takes raw Voc, Isc and the point of largest |V·I|. It then refines them with two-point
 * slopes, a least-squares line from LinFit and a parabola through three power points from MPPfrom.
 * Each refinement stage runs in its own try block, so an error shows a message box and the later
 * stages still run.
 */
namespace telvoTro.Models
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    public static class IVMath
    {
        /// <summary>
        /// Fills Voc, Isc, Jsc, Rs, Rsh, MPPV, MPPI, FF and PCE of ivData in place. Area turns Isc
        /// into Jsc and, together with LampPower, scales PCE. Neighbouring indices are used as
        /// neighbouring points on the curve.
        /// </summary>
        public static void GetIVparameters(IVdata ivData, double Area, double LampPower)
        {
            int indxIsc = 0;
            int indxVoc = 0;
            int indxMPP = 0;
            double MinIsc = double.MaxValue;
            double MinVoc = double.MaxValue;
            double powMax = double.MinValue;

            // With no points, the stored MPPV and MPPI are kept and only PCE is recomputed. For
            // example, MPPV 0.5 and MPPI 2 with Area 0.1 and LampPower 100 give 1000·1/10 = 100.
            if (ivData.DataPoints.Count == 0)
            {
                ivData.PCE = 1000 * Math.Abs(ivData.MPPV * ivData.MPPI) / (Area * LampPower);
                return;
            }

            // One or two points leave every value unchanged, since the later stages read up to two
            // neighbours of a found index.
            if (ivData.DataPoints.Count < 3) return;

            // The point with the smallest |current| gives raw Voc as its voltage, and the point
            // with the smallest |voltage| gives raw Isc as its current. Because the test is a
            // strict <, the first of several equal candidates wins.
            for (int i = 0; i < ivData.DataPoints.Count; i++)
            {
                Point pt = ivData.DataPoints[i];
                if (Math.Abs(pt.Y) < MinVoc)
                {
                    MinVoc = Math.Abs(pt.Y);
                    indxVoc = i;
                    ivData.Voc = pt.X;
                }
                if (Math.Abs(pt.X) < MinIsc)
                {
                    MinIsc = Math.Abs(pt.X);
                    indxIsc = i;
                    ivData.Isc = pt.Y;
                }
            }

            // find the point of max power
            for (int i = 0; i < ivData.DataPoints.Count; i++)
            {
                Point pt = ivData.DataPoints[i];
                // Only points between 0 V and raw Voc compete for maximum power.
                if (pt.X >= 0 && pt.X <= ivData.Voc)
                {
                    if (Math.Abs(pt.X * pt.Y) > powMax)
                    {
                        powMax = Math.Abs(pt.X * pt.Y);
                        indxMPP = i;
                        ivData.MPPV = pt.X;
                        ivData.MPPI = pt.Y;
                    }
                }
            }

            // to find Rs = linear fit(slope) near Voc
            Point p1, p2;
            try
            {
                // Uses indxVoc and the next point, unless indxVoc is one of the last two indices;
                // then it uses the previous point and indxVoc.
                if (indxVoc < ivData.DataPoints.Count - 2)
                {
                    p1 = ivData.DataPoints[indxVoc]; p2 = ivData.DataPoints[indxVoc + 1];
                }
                else
                {
                    p1 = ivData.DataPoints[indxVoc - 1]; p2 = ivData.DataPoints[indxVoc];
                }
                if (p1.X != p2.X)
                {
                    // Voc moves to where this line crosses zero current. For example, (0.5, -1)
                    // and (0.6, 1) give slope 20 and intercept -11, so Voc becomes 0.55 and Rs
                    // becomes 1000/20 = 50.
                    double slope = (p2.Y - p1.Y) / (p2.X - p1.X);
                    ivData.Rs = 1000 / Math.Abs(slope);
                    double interc = p1.Y - slope * p1.X;
                    if (slope != 0) ivData.Voc = -interc / slope;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }

            // to find Rsh = linear fit(slope) near Isc
            try
            {
                // Uses the point before indxIsc when there is one, otherwise indxIsc and the next
                // point.
                if (indxIsc > 0)
                {
                    p1 = ivData.DataPoints[indxIsc - 1]; p2 = ivData.DataPoints[indxIsc];
                }
                else
                {
                    p1 = ivData.DataPoints[indxIsc]; p2 = ivData.DataPoints[indxIsc + 1];
                }
                if (p1.X != p2.X)
                {
                    double slope = (p2.Y - p1.Y) / (p2.X - p1.X);
                    ivData.Rsh = 1 / Math.Abs(slope);
                    double interc = p1.Y - slope * p1.X;
                    // Isc becomes the line's intercept, its current at zero voltage. Jsc uses
                    // whichever Isc is current, even when both points share a voltage.
                    if (slope != 0) ivData.Isc = interc;
                }
                ivData.Jsc = ivData.Isc / Area;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }

            // to find better values for Rsh and Rs using some recent IV data points
            try
            {
                // Replaces the two-point slopes with least-squares slopes over three points:
                // indxIsc and the two after it, and indxVoc with its two neighbours. Each refit
                // needs at least four points from that index onward, and LinFit returns the slope
                // in X.
                if (ivData.DataPoints.Count - indxIsc > 3)
                {
                    var pts = new List<Point>();
                    for (int i = indxIsc; i < indxIsc + 3; i++)
                    {
                        pts.Add(ivData.DataPoints[i]);
                    }
                    var diff = LinFit(pts);
                    ivData.Rsh = Math.Abs(1 / (diff.X));
                }
                if ((indxVoc > 0) && (ivData.DataPoints.Count - indxVoc > 3))
                {
                    var pts = new List<Point>();
                    for (int i = indxVoc - 1; i < indxVoc + 2; i++)
                    {
                        pts.Add(ivData.DataPoints[i]);
                    }
                    var diff = LinFit(pts);
                    ivData.Rs = Math.Abs(1000 / (diff.X));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }

            // to find a more accurate MPP using 3 points max power
            try
            {
                // Requires indxMPP to lie between 2 and Count-3.
                if ((indxMPP > 1) && indxMPP < (ivData.DataPoints.Count - 2))
                {
                    // Each neighbour becomes (V, -V·I), a point on the negated power curve, which
                    // MPPfrom fits with a parabola.
                    p1 = new Point(ivData.DataPoints[indxMPP - 1].X, -ivData.DataPoints[indxMPP - 1].X * ivData.DataPoints[indxMPP - 1].Y);
                    p2 = new Point(ivData.DataPoints[indxMPP].X, -ivData.DataPoints[indxMPP].X * ivData.DataPoints[indxMPP].Y);
                    Point p3 = new Point(ivData.DataPoints[indxMPP + 1].X, -ivData.DataPoints[indxMPP + 1].X * ivData.DataPoints[indxMPP + 1].Y);
                    Point ptav = AverageOf(new List<Point>() { ivData.DataPoints[indxMPP - 1], ivData.DataPoints[indxMPP], ivData.DataPoints[indxMPP + 1] });
                    Point ptTheo = MPPfrom(p1, p2, p3);  // parabolic fit.
                    // MPPV and MPPI should be found better, but not more displaced from the actual measured ones:
                    if (Math.Abs(ptTheo.X - ptav.X) <= 0.1 && Math.Abs(ptTheo.Y - ptav.Y) <= 0.5)
                    {
                        // The vertex replaces the measured MPP only if it lies within 0.1 in
                        // voltage and 0.5 in current of the three points' mean.
                        ivData.MPPV = ptTheo.X;
                        ivData.MPPI = ptTheo.Y;
                    }
                }

                // FF is a percentage. For example, MPPV 0.5 and MPPI 2 against Voc 0.6 and Isc 2.5
                // give 100·1/1.5 ≈ 66.7.
                ivData.FF = 100 * Math.Abs(ivData.MPPV * ivData.MPPI) / Math.Abs(ivData.Voc * ivData.Isc);
                ivData.PCE = 1000 * Math.Abs(ivData.MPPV * ivData.MPPI) / (Area * LampPower);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the mean X and mean Y; an empty list divides by zero and yields NaN.
        /// </summary>
        public static Point AverageOf(List<Point> pts)
        {
            double avx = 0, avy = 0;
            foreach (var pt in pts)
            {
                avx += pt.X; avy += pt.Y;
            }
            return (new Point(avx / pts.Count, avy / pts.Count));
        }

        public static Point MPPfrom(Point p1, Point p2, Point p3)
        {
            double[,] mtx = new double[,] { { Math.Pow(p1.X, 2), p1.X, 1 }, { Math.Pow(p2.X, 2), p2.X, 1 }, { Math.Pow(p3.X, 2), p3.X, 1 } };
            double det = Det3x3(mtx);
            if (det != 0)
            {
                double[,] inverted = Invert3x3(mtx);
                double a = inverted[0, 0] * p1.Y + inverted[0, 1] * p2.Y + inverted[0, 2] * p3.Y;
                double b = inverted[1, 0] * p1.Y + inverted[1, 1] * p2.Y + inverted[1, 2] * p3.Y;
                double c = inverted[2, 0] * p1.Y + inverted[2, 1] * p2.Y + inverted[2, 2] * p3.Y;
                if ((a != 0) && (b != 0))
                {
                    double x = -b / (2 * a);
                    double y = -(a * Math.Pow(x, 2) + b * x + c) / x;
                    return new Point(x, y);   // route: Matrix - polyfit - vertex - convert(P,x) - x/y = U @ I !!!
                }
            }
            return p2;
        }

        /// <summary>
        /// Cofactor expansion along the first row.
        /// </summary>
        private static double Det3x3(double[,] M)
        {
            return M[0, 0] * (M[1, 1] * M[2, 2] - M[1, 2] * M[2, 1]) -
                    M[0, 1] * (M[1, 0] * M[2, 2] - M[1, 2] * M[2, 0]) +
                    M[0, 2] * (M[1, 0] * M[2, 1] - M[1, 1] * M[2, 0]);
        }

        /// <summary>
        /// Computes the adjugate divided by the determinant; a zero determinant returns a
        /// zero-filled matrix.
        /// </summary>
        public static double[,] Invert3x3(double[,] M)
        {
            double det = Det3x3(M);
            double[,] result = new double[3, 3];
            if (det == 0) return result;
            else
            {
                result[0, 0] = (M[2, 2] * M[1, 1] - M[2, 1] * M[1, 2]) / det;
                result[0, 1] = -(M[2, 2] * M[0, 1] - M[2, 1] * M[0, 2]) / det;
                result[0, 2] = (M[1, 2] * M[0, 1] - M[1, 1] * M[0, 2]) / det;

                result[1, 0] = -(M[2, 2] * M[1, 0] - M[2, 0] * M[1, 2]) / det;
                result[1, 1] = (M[2, 2] * M[0, 0] - M[2, 0] * M[0, 2]) / det;
                result[1, 2] = -(M[1, 2] * M[0, 0] - M[1, 0] * M[0, 2]) / det;

                result[2, 0] = (M[2, 1] * M[1, 0] - M[2, 0] * M[1, 1]) / det;
                result[2, 1] = -(M[2, 1] * M[0, 0] - M[2, 0] * M[0, 1]) / det;
                result[2, 2] = (M[1, 1] * M[0, 0] - M[1, 0] * M[0, 1]) / det;

                return result;
            }
        }

        /// <summary>
        /// Ordinary least squares with centred sums: slope = Σdx·dy / Σdx² and intercept = mean Y -
        /// slope·mean X. For (0,1), (1,3) and (2,5) the sums are 4 and 2, which gives (2, 1). If
        /// all X values are equal, it returns slope 0 with mean Y.
        /// </summary>
        public static Point LinFit(List<Point> IVdataPoints)
        {
            double totx = 0, toty = 0, slope, interc, sumxy = 0, sumx2 = 0;
            double N = IVdataPoints.Count;
            for (int i = 0; i < IVdataPoints.Count; i++)
            {
                totx += IVdataPoints[i].X; toty += IVdataPoints[i].Y;
            }
            double avex = totx / N; double avey = toty / N;
            for (int i = 0; i < IVdataPoints.Count; i++)
            {
                sumxy += (IVdataPoints[i].X - avex) * (IVdataPoints[i].Y - avey);
                sumx2 += Math.Pow(IVdataPoints[i].X - avex, 2);
            }

            if (sumx2 > 0)
            {
                slope = sumxy / sumx2;
                interc = avey - slope * avex;   // point in return value is (slope/interc) 
                return new Point(slope, interc);
            }
            else return new Point(0, avey);
        }
    }
}
