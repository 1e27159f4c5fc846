/*
 * Turns measured IV sweeps into plot points and drives the shared graph in Declarations.graph by
 * setting axis titles, axis ranges and curves. GetIVpts converts one sweep into current, current
 * per area, power (−V·I) or log10|I| against voltage, and GetTimePts turns a list of sweeps into
 * one summary value per sweep against minutes since the first sweep. The Scale methods compute
 * these same points to fit the axes to the data, while ScaleGraphFromSettings sets ranges from
 * sweep settings alone. The Draw methods plot through DrawCurve. Every path picks its graph type
 * with GraphUtil.GetGraphType from the channel's or group's option list and index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using telvoTro.Models;
using telvoTro.ViewModels;
using telvoTro.Globals;

namespace telvoTro.GraphUtil
{
    public static class GraphService
    {
        /// <summary>
        /// Number of most recent sweeps DrawDataFromChannel plots on voltage-axis graphs. With 10
        /// and 25 sweeps, indexes 15 to 23 are drawn gray and index 24 is drawn red.
        /// </summary>
        public static int MaxIVToShow = 10;

        /// <summary>
        /// Voltage-axis types get volts on x, and time types get minutes on x, which matches the x
        /// values GetTimePts produces. A type not listed leaves both titles as they were.
        /// </summary>
        public static void SetAxisTitles(GraphType graphType)
        {
            switch(graphType)
            {
                case GraphType.IvsV:
                    Declarations.graph.xAxis.Title = "Voltage (V)";
                    Declarations.graph.yAxis.Title = "Current (mA)";
                    break;
                case GraphType.JvsV:
                    Declarations.graph.xAxis.Title = "Voltage (V)";
                    Declarations.graph.yAxis.Title = "Current Density (mA/cm²)";
                    break;
                case GraphType.PvsV:
                    Declarations.graph.xAxis.Title = "Voltage (V)";
                    Declarations.graph.yAxis.Title = "Power (mW)";
                    break;
                case GraphType.logIvsV:
                    Declarations.graph.xAxis.Title = "Voltage (V)";
                    Declarations.graph.yAxis.Title = "log(I)";
                    break;
                case GraphType.PCEvsTime:
                    Declarations.graph.xAxis.Title = "Time (min)";
                    Declarations.graph.yAxis.Title = "PCE (%)";
                    break;
                case GraphType.VocVsTime:
                    Declarations.graph.xAxis.Title = "Time (min)";
                    Declarations.graph.yAxis.Title = "Voc (V)";
                    break;
                case GraphType.IscVsTime:
                    Declarations.graph.xAxis.Title = "Time (min)";
                    Declarations.graph.yAxis.Title = "Isc (mA)";
                    break;
                case GraphType.JscVsTime:
                    Declarations.graph.xAxis.Title = "Time (min)";
                    Declarations.graph.yAxis.Title = "Jsc (mA/cm²)";
                    break;
                case GraphType.FFvsTime:
                    Declarations.graph.xAxis.Title = "Time (min)";
                    Declarations.graph.yAxis.Title = "FF (%)";
                    break;
                case GraphType.MPPVvsTime:
                    Declarations.graph.xAxis.Title = "Time (min)";
                    Declarations.graph.yAxis.Title = "MPPV (V)";
                    break;
                case GraphType.MPPIvsTime:
                    Declarations.graph.xAxis.Title = "Time (min)";
                    Declarations.graph.yAxis.Title = "MPPI (mA)";
                    break;
                default:
                    break;
            }

            // Runs for every type, including the default case, so the graph is redrawn even when
            // no title changed.
            Declarations.graph.RedrawAll();
        }

        /// <summary>
        /// For IvsV this hands back the list that iv.DataPoints yields without building a new one.
        /// The other types build a fresh list. A time graph type matches no case and gets an empty
        /// list.
        /// </summary>
        public static List<Point> GetIVpts(IVdata iv, GraphType graphType, double area)
        {
            // An area of zero is treated as 1, so current density then equals current. With area
            // 0.1, a point at −5 mA becomes −50.
            if (area == 0) area = 1;
            List<Point> Points = new List<Point>();
            
            try
            {
                switch (graphType)
                {
                    case GraphType.IvsV:
                        Points = iv.DataPoints;
                        break;
                    case GraphType.JvsV:
                        for (int i = 0; i < iv.DataPoints.Count; i++)
                        {
                            Points.Add(new Point(iv.DataPoints[i].X, iv.DataPoints[i].Y / area));
                        }
                        break;
                    case GraphType.PvsV:
                        for (int i = 0; i < iv.DataPoints.Count; i++)
                        {
                            // Power is the negated product, so a point at 0.5 V and −10 mA plots
                            // as +5.
                            Points.Add(new Point(iv.DataPoints[i].X, -iv.DataPoints[i].X * iv.DataPoints[i].Y));
                        }
                        break;
                    case GraphType.logIvsV:
                        for (int i = 0; i < iv.DataPoints.Count; i++)
                        {
                            // Zero current is skipped because log10(0) has no finite value, so
                            // this list can be shorter than the sweep. Abs makes a negative
                            // current plot as the log of its magnitude.
                            if (iv.DataPoints[i].Y != 0)
                            {
                                Points.Add(new Point(iv.DataPoints[i].X, Math.Log10(Math.Abs(iv.DataPoints[i].Y))));
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // On any exception a message box shows the message and stack trace, and the points
                // added before the failure are still returned.
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }

            return Points;
        }

        /// <summary>
        /// Returns one point per sweep, in list order. An empty list, or a type that is not a time
        /// graph, gives an empty result.
        /// </summary>
        public static List<Point> GetTimePts(List<IVdata> ivDataList, GraphType graphType)
        {
            List<Point> Points = new List<Point>();
            try
            {
                if (ivDataList.Count > 0)
                {
                    DateTime startTime = ivDataList[0].DateOfMeasurement; //first channel measurement should be the first measurement, so this will be the almost a reference start time
                    switch (graphType)
                    {
                        case GraphType.PCEvsTime:
                            for (int i = 0; i < ivDataList.Count; i++)
                            {
                                // x is minutes elapsed since the first sweep, so a sweep taken 90
                                // s after it plots at x = 1.5.
                                double x = (ivDataList[i].DateOfMeasurement - startTime).TotalSeconds / 60;
                                double y = ivDataList[i].PCE;
                                Points.Add(new Point(x, y));
                            }
                            break;
                        case GraphType.VocVsTime:
                            for (int i = 0; i < ivDataList.Count; i++)
                            {
                                double x = (ivDataList[i].DateOfMeasurement - startTime).TotalSeconds / 60;
                                double y = ivDataList[i].Voc;
                                Points.Add(new Point(x, y));
                            }
                            break;
                        case GraphType.IscVsTime:
                            for (int i = 0; i < ivDataList.Count; i++)
                            {
                                double x = (ivDataList[i].DateOfMeasurement - startTime).TotalSeconds / 60;
                                double y = ivDataList[i].Isc;
                                Points.Add(new Point(x, y));
                            }
                            break;
                        case GraphType.JscVsTime:
                            for (int i = 0; i < ivDataList.Count; i++)
                            {
                                double x = (ivDataList[i].DateOfMeasurement - startTime).TotalSeconds / 60;
                                double y = ivDataList[i].Jsc;
                                Points.Add(new Point(x, y));
                            }
                            break;
                        case GraphType.FFvsTime:
                            for (int i = 0; i < ivDataList.Count; i++)
                            {
                                double x = (ivDataList[i].DateOfMeasurement - startTime).TotalSeconds / 60;
                                double y = ivDataList[i].FF;
                                Points.Add(new Point(x, y));
                            }
                            break;
                        case GraphType.MPPVvsTime:
                            for (int i = 0; i < ivDataList.Count; i++)
                            {
                                double x = (ivDataList[i].DateOfMeasurement - startTime).TotalSeconds / 60;
                                double y = ivDataList[i].MPPV;
                                Points.Add(new Point(x, y));
                            }
                            break;
                        case GraphType.MPPIvsTime:
                            for (int i = 0; i < ivDataList.Count; i++)
                            {
                                double x = (ivDataList[i].DateOfMeasurement - startTime).TotalSeconds / 60;
                                double y = ivDataList[i].MPPI;
                                Points.Add(new Point(x, y));
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
            return Points;
        }

        /// <summary>
        /// The iv argument is used only for voltage-axis types. Time types read the channel's whole
        /// IVdataList instead.
        /// </summary>
        public static void ScaleFromChannel(Channel ch, IVdata iv)
        {
            GraphType gType = GraphUtil.GetGraphType(ch.GraphTypes, ch.GraphTypeIndex);
            List<Point> pts = new List<Point>();
            switch (gType)
            {
                case GraphType.IvsV:
                case GraphType.JvsV:
                case GraphType.PvsV:
                case GraphType.logIvsV:
                    pts = GetIVpts(iv, gType, ch.Area);
                    break;
                case GraphType.PCEvsTime:
                case GraphType.VocVsTime:
                case GraphType.IscVsTime:
                case GraphType.JscVsTime:
                case GraphType.FFvsTime:
                case GraphType.MPPVvsTime:
                case GraphType.MPPIvsTime:
                    pts = GetTimePts(ch.IVdataList, gType);
                    break;
            }

            // With no points the method returns before rescaling or redrawing, which leaves the
            // previous scale in place.
            if (pts.Count == 0) return;

            double minY = pts.Min(Point => Point.Y);
            double maxY = pts.Max(Point => Point.Y);
            double minX = pts.Min(Point => Point.X);
            double maxX = pts.Max(Point => Point.X);

            switch (gType)
            {
                case GraphType.IvsV:
                case GraphType.JvsV:
                case GraphType.PvsV:
                case GraphType.logIvsV:
                    Declarations.graph.xAxis.SetScale(minX, maxX);
                    // x spans the data exactly, and y is padded by 10% of its span on each side. A
                    // y range of −20..0 becomes −22..2. If every y is equal the span is zero, and
                    // min equals max.
                    Declarations.graph.yAxis.SetScale(minY - 0.1 * (maxY - minY), maxY + 0.1 * (maxY - minY));
                    break;
                case GraphType.PCEvsTime:
                case GraphType.VocVsTime:
                case GraphType.FFvsTime:
                case GraphType.IscVsTime:
                case GraphType.JscVsTime:
                case GraphType.MPPVvsTime:
                case GraphType.MPPIvsTime:
                    // x runs from 0 up to the next multiple of 5 above maxX. For maxX = 12.3,
                    // (int)(2.46)·5 + 5 = 15. For maxX = 15 the result is 20.
                    Declarations.graph.xAxis.SetScale(0, (int)(maxX / 5.0) * 5 + 5);

                    // The choice of side depends only on minY. When minY is −8 the axis spans
                    // −8.8..0, and otherwise it spans 0 to 1.1·maxY.
                    if (minY < 0) Declarations.graph.yAxis.SetScale(minY + 0.1 * minY, 0);
                    else Declarations.graph.yAxis.SetScale(0, maxY + 0.1 * maxY);
                    break;
            }
            Declarations.graph.RedrawAll();
        }

        /// <summary>
        /// Fits the axes to every channel in the group. For voltage-axis types it uses each
        /// channel's latest sweep, and for time types it uses each channel's full history. Channels
        /// with no sweeps, or with no points, are skipped. If all of them are skipped, the axes
        /// stay as they were but the graph is still redrawn.
        /// </summary>
        public static void ScaleFromGroup(Group g)
        {
            GraphType gType = GraphUtil.GetGraphType(g.GraphTypes, g.GraphTypeIndex);
            // These are starting sentinels, so the first channel that has points replaces all four
            // values.
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;

            // This list is reassigned for each channel, so it only ever holds the current
            // channel's points.
            List<Point> pts = new List<Point>();

            foreach (Channel ch in g.Channels)
            {
                if (ch.IVdataList.Count > 0)
                {
                    IVdata iv = ch.IVdataList[ch.IVdataList.Count - 1];

                    switch (gType)
                    {
                        case GraphType.IvsV:
                        case GraphType.JvsV:
                        case GraphType.PvsV:
                        case GraphType.logIvsV:
                            pts = GetIVpts(iv, gType, ch.Area);
                            break;
                        case GraphType.PCEvsTime:
                        case GraphType.VocVsTime:
                        case GraphType.IscVsTime:
                        case GraphType.JscVsTime:
                        case GraphType.FFvsTime:
                        case GraphType.MPPVvsTime:
                        case GraphType.MPPIvsTime:
                            pts = GetTimePts(ch.IVdataList, gType);
                            break;
                    }

                    if (pts.Count == 0)
                    {
                        continue;
                    }

                    double minYlocal = pts.Min(Point => Point.Y);
                    double maxYlocal = pts.Max(Point => Point.Y);

                    double minXlocal = pts.Min(Point => Point.X);
                    double maxXlocal = pts.Max(Point => Point.X);

                    if (minXlocal < minX) minX = minXlocal;
                    if (maxXlocal > maxX) maxX = maxXlocal;
                    if (minYlocal < minY) minY = minYlocal;
                    if (maxYlocal > maxY) maxY = maxYlocal;

                    // The scale is reapplied after every channel using the running extremes, so
                    // the call made for the last channel with points covers them all. The formulas
                    // match ScaleFromChannel.
                    switch (gType)
                    {
                        case GraphType.IvsV:
                        case GraphType.JvsV:
                        case GraphType.PvsV:
                        case GraphType.logIvsV:
                            Declarations.graph.xAxis.SetScale(minX, maxX);
                            Declarations.graph.yAxis.SetScale(minY - 0.1 * (maxY - minY), maxY + 0.1 * (maxY - minY));
                            break;
                        case GraphType.PCEvsTime:
                        case GraphType.VocVsTime:
                        case GraphType.IscVsTime:
                        case GraphType.JscVsTime:
                        case GraphType.FFvsTime:
                        case GraphType.MPPVvsTime:
                        case GraphType.MPPIvsTime:
                            Declarations.graph.xAxis.SetScale(0, (int)(maxX / 5.0) * 5 + 5);

                            if (minY < 0) Declarations.graph.yAxis.SetScale(minY + 0.1 * minY, 0);
                            else Declarations.graph.yAxis.SetScale(0, maxY + 0.1 * maxY);
                            break;
                    }
                }
            }
            Declarations.graph.RedrawAll();
        }

        /// <summary>
        /// Sets axis ranges from the sweep settings and the SMU type without looking at measured
        /// data.
        /// </summary>
        public static void ScaleGraphFromSettings(IVparameters ivparam, GraphType graphType, ISMU smu)
        {
            double Xlim1 = ivparam.Vmin;
            double Xlim2 = ivparam.Vmax;
            double Ylim1 = -1;
            double Ylim2 = 1;

            // This is an exact type comparison, so a subclass of SMU4CH takes the else branch.
            if (smu.GetType() == typeof(SMU4CH))
            {
                Ylim1 = ivparam.Neg4CHCurrentLimit;
                Ylim2 = ivparam.Pos4CHCurrentLimit;
            }
            else
            {
                // The ±40 range is divided by cpgaIndex + 1. Index 0 gives ±40 and index 3 gives
                // ±10.
                Ylim1 = -40.0 / (ivparam.cpgaIndex + 1);
                Ylim2 = 40.0 / (ivparam.cpgaIndex + 1);
            }

            double xMin = -1;
            double xMax = 1;
            double yMin = -1;
            double yMax = 1;

            switch(graphType)
            {
                case GraphType.IvsV:
                case GraphType.JvsV:
                    xMin = Xlim1;
                    xMax = Xlim2;
                    yMin = Ylim1;
                    yMax = Ylim2;
                    break;
                case GraphType.PvsV:
                    xMin = Xlim1;
                    xMax = Xlim2;
                    yMin = -Math.Max(Math.Abs(Xlim1), Math.Abs(Xlim2)) * Math.Max(Math.Abs(Ylim1),Math.Abs(Ylim2));
                    yMax = -yMin;
                    break;
                case GraphType.logIvsV:
                    xMin = Xlim1;
                    xMax = Xlim2;
                    // The log range is fixed at −10..0 whatever the settings are.
                    yMin = -10;
                    yMax = 0;
                    break;
                // Time graphs start on a fixed 0..5 minute window, each with its own fixed y
                // range.
                case GraphType.PCEvsTime:
                    xMin = 0;
                    xMax = 5;
                    yMin = 0;
                    yMax = 10;
                    break;
                case GraphType.VocVsTime:
                    xMin = 0;
                    xMax = 5;
                    yMin = 0;
                    yMax = 1;
                    break;
                case GraphType.IscVsTime:
                case GraphType.JscVsTime:
                    xMin = 0;
                    xMax = 5;
                    yMin = -20;
                    yMax = 0;
                    break;
                case GraphType.FFvsTime:
                    xMin = 0;
                    xMax = 5;
                    yMin = 0;
                    yMax = 100;
                    break;
                case GraphType.MPPVvsTime:
                    xMin = 0;
                    xMax = 5;
                    yMin = 0;
                    yMax = 1;
                    break;
                case GraphType.MPPIvsTime:
                    xMin = 0;
                    xMax = 5;
                    yMin = -20;
                    yMax = 0;
                    break;
            }

            Declarations.graph.xAxis.SetScale(xMin, xMax);
            Declarations.graph.yAxis.SetScale(yMin, yMax);
            Declarations.graph.RedrawAll();
        }

        /// <summary>
        /// Every curve goes through here, so all series share the same line and marker arguments.
        /// </summary>
        public static void DrawCurve(List<Point> dataPoints, Brush brush)
        {
            Declarations.graph.DrawPolyLineWithCircles(dataPoints, brush, 1, 3);
        }

        /// <summary>
        /// Draws on top of whatever is already on the graph. It neither clears nor calls RedrawAll,
        /// and it draws nothing when the channel has no sweeps.
        /// </summary>
        public static void DrawDataFromChannel(Channel ch)
        {
            GraphType gType = GraphUtil.GetGraphType(ch.GraphTypes, ch.GraphTypeIndex);

            if (ch.IVdataList.Count == 0) return;

            switch (gType)
            {
                case GraphType.IvsV:
                case GraphType.JvsV:
                case GraphType.PvsV:
                case GraphType.logIvsV:
                    for (int i = ch.IVdataList.Count - MaxIVToShow; i < ch.IVdataList.Count-1; i++) //plot these lines first so that the last line is red
                    {
                        // This skips negative indexes when there are fewer sweeps than
                        // MaxIVToShow. With 3 sweeps the loop starts at −7, only 0 and 1 are drawn
                        // gray, and 2 is drawn red.
                        if (i >= 0)
                        {
                            DrawCurve(GetIVpts(ch.IVdataList[i], gType, ch.Area), Brushes.LightGray);
                        }
                    }
                    DrawCurve(GetIVpts(ch.IVdataList[ch.IVdataList.Count - 1], gType, ch.Area), Brushes.Red);
                    break;
                case GraphType.PCEvsTime:
                case GraphType.VocVsTime:
                case GraphType.IscVsTime:
                case GraphType.JscVsTime:
                case GraphType.FFvsTime:
                case GraphType.MPPVvsTime:
                case GraphType.MPPIvsTime:
                    // Time types draw a single red trend built from all of the channel's sweeps.
                    DrawCurve(GetTimePts(ch.IVdataList, gType), Brushes.Red);                    
                    break;
            }
        }

        /// <summary>
        /// Draws tempIVdata in black using the same conversion as stored sweeps. For a time graph
        /// type, GetIVpts yields no points.
        /// </summary>
        public static void DrawTempChannelCurve(Channel ch)
        {
            GraphType gType = GraphUtil.GetGraphType(ch.GraphTypes, ch.GraphTypeIndex);
            DrawCurve(GetIVpts(ch.tempIVdata, gType, ch.Area), Brushes.Black);
        }

        /// <summary>
        /// Each channel's colour comes from its position i in Declarations.ChannelColors. A channel
        /// with no sweeps is skipped but still uses up its index, so the colours stay tied to
        /// position. Voltage types draw the latest sweep, and time types draw the full history.
        /// </summary>
        public static void DrawDataFromGroup(Group g)
        {
            GraphType gType = GraphUtil.GetGraphType(g.GraphTypes, g.GraphTypeIndex);

            switch(gType)
            {
                case GraphType.IvsV:
                case GraphType.JvsV:
                case GraphType.PvsV:
                case GraphType.logIvsV:
                    for (int i = 0; i < g.Channels.Count; i++)
                    {
                        Channel ch = g.Channels[i];
                        if (ch.IVdataList.Count > 0) DrawCurve(GetIVpts(ch.IVdataList[ch.IVdataList.Count - 1], gType, ch.Area), Declarations.ChannelColors[i]);
                    }
                    break;
                case GraphType.PCEvsTime:
                case GraphType.VocVsTime:
                case GraphType.JscVsTime:
                case GraphType.FFvsTime:
                case GraphType.MPPVvsTime:
                case GraphType.MPPIvsTime:
                case GraphType.IscVsTime:
                    for (int i = 0; i < g.Channels.Count; i++)
                    {
                        Channel ch = g.Channels[i];
                        if (ch.IVdataList.Count > 0) DrawCurve(GetTimePts(ch.IVdataList, gType), Declarations.ChannelColors[i]);
                    }
                    break;
            }
        }
    }


}
