using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// Ring showing the new PC's space: a dark arc for the space used when it connected and a light
    /// arc for that plus the selection; the label shows the last percentage set.
    /// </summary>
    public partial class ProcessBarsControl : UserControl
    {
        /// <summary>
        /// Sizes of one new-PC drive (or of all drives together), in bytes.
        /// </summary>
        public class CycleProcessData
        {
            public string name;
            public bool isDisk;
            public long startSize;
            public long endSize;
            public long value;
            public long initSize;
            public long allDiskTotalSize;
            public long allDiskTotalAndSpaceSize;
            public long initTotalFreeSize;
        }

        private const double center = 60;
        private const double radius = 55;

        public ProcessBarsControl()
        {
            InitializeComponent();
        }

        public void ChangeDiskLabelFirst(int percent)
        {
            this.firstArc.Data = ArcGeometry(percent);
            this.percentLabel.Text = percent + "%";
        }

        public void ChangeDiskLabelLater(int percent)
        {
            this.laterArc.Data = ArcGeometry(percent);
            this.percentLabel.Text = percent + "%";
        }

        /// <summary>
        /// Clockwise arc from the top; 0 draws nothing and 100 or more the whole circle.
        /// </summary>
        private static Geometry ArcGeometry(int percent)
        {
            double angle = Math.Max(0, Math.Min(percent, 100)) * 3.6;
            if (angle >= 360)
            {
                return new EllipseGeometry(new Point(center, center), radius, radius);
            }
            double rad = angle * Math.PI / 180;
            Point end = new Point(center + radius * Math.Sin(rad), center - radius * Math.Cos(rad));
            PathFigure figure = new PathFigure { StartPoint = new Point(center, center - radius) };
            figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, angle > 180, SweepDirection.Clockwise, true));
            return new PathGeometry(new[] { figure });
        }
    }
}
