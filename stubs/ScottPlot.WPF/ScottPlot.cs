// Stand-in for the ScottPlot.WPF plotting control, which is not served here. It holds only the
// members that MainWindow calls and draws the added signals, backgrounds and Y tick labels with
// plain WPF shapes: no pan, zoom, quality modes or other plotting features.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ScottPlot.Control
{
    public enum QualityMode { Low }

    public class Configuration
    {
        public bool Pan { get; set; }
        public bool Zoom { get; set; }
        public QualityMode Quality { get; set; }
    }
}

namespace ScottPlot.Plottable
{
    public class SignalPlot
    {
        // The array is kept, not copied: the caller changes it in place and each render reads it.
        internal double[] Ys;
        internal double SampleRate;

        public bool StepDisplay { get; set; }
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.DodgerBlue;
        public double LineWidth { get; set; } = 1;
    }
}

namespace ScottPlot
{
    public class Style
    {
        /// <summary>
        /// Black sets only the two backgrounds here, while ScottPlot's black style also colors the
        /// axes, ticks, grid and title text.
        /// </summary>
        public static readonly Style Black = new Style { FigureBackground = System.Drawing.Color.Black, DataBackground = System.Drawing.Color.Black };

        internal System.Drawing.Color FigureBackground;
        internal System.Drawing.Color DataBackground;
    }

    public class Plot
    {
        internal string TitleText = "";
        internal System.Drawing.Color FigureBackground = System.Drawing.Color.White;
        internal System.Drawing.Color DataBackground = System.Drawing.Color.White;
        /// <summary>
        /// Axis limits start at 0 to 1 and change only through SetAxisLimitsX and SetAxisLimitsY,
        /// whereas ScottPlot fits any axis whose limits were never set to the data when it renders.
        /// </summary>
        internal double XMin = 0, XMax = 1, YMin = 0, YMax = 1;
        internal double[] TickPositions = new double[0];
        internal string[] TickLabels = new string[0];
        internal readonly List<Plottable.SignalPlot> Signals = new List<Plottable.SignalPlot>();

        public void Title(string label)
        {
            TitleText = label;
        }

        // A background that is not named keeps its value; a style sets both.
        public void Style(ScottPlot.Style style = null, System.Drawing.Color? figureBackground = null, System.Drawing.Color? dataBackground = null)
        {
            FigureBackground = figureBackground ?? style?.FigureBackground ?? FigureBackground;
            DataBackground = dataBackground ?? style?.DataBackground ?? DataBackground;
        }

        public void SetAxisLimitsX(double xMin, double xMax)
        {
            XMin = xMin;
            XMax = xMax;
        }

        public void SetAxisLimitsY(double yMin, double yMax)
        {
            YMin = yMin;
            YMax = yMax;
        }

        public void YTicks(double[] positions, string[] labels)
        {
            TickPositions = positions;
            TickLabels = labels;
        }

        /// <summary>
        /// Point i of ys is drawn at x = i / sampleRate.
        /// </summary>
        public Plottable.SignalPlot AddSignal(double[] ys, double sampleRate)
        {
            var signal = new Plottable.SignalPlot { Ys = ys, SampleRate = sampleRate };
            Signals.Add(signal);
            return signal;
        }

        public void Remove(Plottable.SignalPlot plottable)
        {
            Signals.Remove(plottable);
        }
    }

    public class WpfPlot : Canvas
    {
        public Plot Plot { get; } = new Plot();
        public Control.Configuration Configuration { get; } = new Control.Configuration();

        public WpfPlot()
        {
            ClipToBounds = true;
            SizeChanged += (sender, e) => Render(false);
        }

        public void Render(bool lowQuality)
        {
            Children.Clear();
            Background = ToBrush(Plot.FigureBackground);

            const double left = 80, right = 10, bottom = 10;
            double top = (Plot.TitleText == "") ? 10 : 30;
            double width = ActualWidth - left - right;
            double height = ActualHeight - top - bottom;
            // An empty or reversed range (such as X up to -1 before the first AD frame) draws nothing.
            if (width <= 0 || height <= 0 || !(Plot.XMax > Plot.XMin) || !(Plot.YMax > Plot.YMin))
            {
                return;
            }
            double ToX(double x) => left + (x - Plot.XMin) / (Plot.XMax - Plot.XMin) * width;
            double ToY(double y) => top + (Plot.YMax - y) / (Plot.YMax - Plot.YMin) * height;

            var dataArea = new Rectangle { Width = width, Height = height, Fill = ToBrush(Plot.DataBackground) };
            SetLeft(dataArea, left);
            SetTop(dataArea, top);
            Children.Add(dataArea);

            if (Plot.TitleText != "")
            {
                Children.Add(new TextBlock { Text = Plot.TitleText, Foreground = Brushes.Gray, Width = ActualWidth, TextAlignment = TextAlignment.Center });
            }

            for (int t = 0; t < Math.Min(Plot.TickPositions.Length, Plot.TickLabels.Length); t++)
            {
                var label = new TextBlock { Text = Plot.TickLabels[t], Foreground = Brushes.Gray, Width = left - 5, TextAlignment = TextAlignment.Right };
                SetTop(label, ToY(Plot.TickPositions[t]) - 8);
                Children.Add(label);
            }

            foreach (var signal in Plot.Signals)
            {
                var line = new Polyline { Stroke = ToBrush(signal.Color), StrokeThickness = signal.LineWidth };
                for (int i = 0; i < signal.Ys.Length && i / signal.SampleRate <= Plot.XMax; i++)
                {
                    if (i / signal.SampleRate < Plot.XMin)
                    {
                        continue;
                    }
                    double x = ToX(i / signal.SampleRate);
                    // A stepped line holds the previous value until the next point's x.
                    if (signal.StepDisplay && line.Points.Count > 0)
                    {
                        line.Points.Add(new Point(x, line.Points[line.Points.Count - 1].Y));
                    }
                    line.Points.Add(new Point(x, ToY(signal.Ys[i])));
                }
                Children.Add(line);
            }
        }

        private static SolidColorBrush ToBrush(System.Drawing.Color color)
        {
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }
}
