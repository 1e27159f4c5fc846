// Stand-in for the graph control library WPF_Graph (not public): the members SolarCellTest calls,
// drawing axes and curves on a WPF Canvas.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WPF_Graph
{
    public class Axis
    {
        public string Title { get; set; } = "";
        public double Min { get; private set; } = -1;
        public double Max { get; private set; } = 1;

        public void SetScale(double min, double max)
        {
            Min = min;
            Max = max;
        }

        // the place of value v on a length of the given size, 0 standing for Min
        public double Place(double v, double size)
        {
            return Max == Min ? size / 2 : size * (v - Min) / (Max - Min);
        }
    }

    public class WPFgraph : Canvas
    {
        private const double Left = 70, Right = 15, Top = 10, Bottom = 45;
        private const int Ticks = 5;

        private readonly Canvas axes = new Canvas();
        private readonly Canvas plot = new Canvas { ClipToBounds = true };

        public Axis xAxis { get; } = new Axis();
        public Axis yAxis { get; } = new Axis();

        public event Action NeedToRedraw;

        public WPFgraph()
        {
            Background = Brushes.White;
            Children.Add(axes);
            Children.Add(plot);
            SetLeft(plot, Left);
            SetTop(plot, Top);
            SizeChanged += (s, e) => RedrawAll();
        }

        private double PlotWidth => Math.Max(0, ActualWidth - Left - Right);
        private double PlotHeight => Math.Max(0, ActualHeight - Top - Bottom);

        public void ClearGraph()
        {
            plot.Children.Clear();
        }

        public void RedrawAll()
        {
            ClearGraph();
            axes.Children.Clear();
            plot.Width = PlotWidth;
            plot.Height = PlotHeight;
            axes.Children.Add(new Rectangle { Width = PlotWidth, Height = PlotHeight, Stroke = Brushes.Black });
            SetLeft(axes.Children[0], Left);
            SetTop(axes.Children[0], Top);

            for (int i = 0; i <= Ticks; i++)
            {
                double x = xAxis.Min + i * (xAxis.Max - xAxis.Min) / Ticks;
                AddText(x.ToString("g3"), Left + xAxis.Place(x, PlotWidth), Top + PlotHeight + 4, 0.5, 0);
                double y = yAxis.Min + i * (yAxis.Max - yAxis.Min) / Ticks;
                AddText(y.ToString("g3"), Left - 4, Top + PlotHeight - yAxis.Place(y, PlotHeight), 1, 0.5);
            }
            AddText(xAxis.Title, Left + PlotWidth / 2, Top + PlotHeight + 22, 0.5, 0);
            TextBlock yTitle = AddText(yAxis.Title, 0, Top + PlotHeight / 2, 0, 0);
            yTitle.RenderTransform = new RotateTransform(-90);
            SetTop(yTitle, Top + (PlotHeight + yTitle.DesiredSize.Width) / 2);

            NeedToRedraw?.Invoke();
        }

        public void DrawPolyLineWithCircles(List<Point> points, Brush brush, double thickness, double radius)
        {
            Polyline line = new Polyline { Stroke = brush, StrokeThickness = thickness };
            foreach (Point p in points)
            {
                Point s = new Point(xAxis.Place(p.X, PlotWidth), PlotHeight - yAxis.Place(p.Y, PlotHeight));
                line.Points.Add(s);
                Ellipse circle = new Ellipse { Width = 2 * radius, Height = 2 * radius, Stroke = brush, StrokeThickness = thickness };
                SetLeft(circle, s.X - radius);
                SetTop(circle, s.Y - radius);
                plot.Children.Add(circle);
            }
            plot.Children.Add(line);
        }

        // adds a text whose point (alignX, alignY), in parts of its size, stands at (x, y)
        private TextBlock AddText(string text, double x, double y, double alignX, double alignY)
        {
            TextBlock block = new TextBlock { Text = text };
            block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            SetLeft(block, x - alignX * block.DesiredSize.Width);
            SetTop(block, y - alignY * block.DesiredSize.Height);
            axes.Children.Add(block);
            return block;
        }
    }
}
