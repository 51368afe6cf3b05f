/*
 * Shows a progress window laid over its owner whose bar rises one percent per timer tick, holding
 * at 99 percent until SetFinish stops the timer and shows 100 percent.
 */
using PCMigration.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// Wifi160ProcessBars.xaml 的交互逻辑
    /// </summary>
    public partial class Wifi160ProcessBars : Window
    {
        /// <summary>
        /// Ceiling for timer-driven progress, so only SetFinish can show full completion.
        /// </summary>
        private const int waitValue = 99;
        private const int maxValue = 100;
        private DispatcherTimer updateProcessTimer = new DispatcherTimer();
        private int value = 0;
        public Wifi160ProcessBars(Window owner)
        {
            CommonTools.ShowNormalWindowIfMin();
            this.Owner = owner;

            InitializeComponent();
            if (owner != null)
            {
                // Copying the owner's bounds makes this window cover it exactly; with a null owner
                // the XAML size is kept.
                this.Left = owner.Left;
                this.Top = owner.Top;
                this.Width = owner.Width;
                this.Height = owner.Height;
            }

            this.processBar.Minimum = 0;
            this.processBar.Maximum = maxValue;
            this.processBar.Value = 0;

            this.updateProcessTimer.Interval = new TimeSpan(0, 0, 1);
            this.updateProcessTimer.Tick += UpdateProcess;
            this.updateProcessTimer.Start();
            // A close without SetFinish (an error path) stops the timer too.
            this.Closed += (sender, e) => this.updateProcessTimer.Stop();

        }

        public void UpdateProcess(object sender, EventArgs e)
        {
            // The counter keeps growing past 99 (after 150 ticks it is 150), but the clamp below
            // pins the bar at 99.
            value++;
            this.processBar.Value = value;
            if (value >= waitValue)
            {
                this.processBar.Value = waitValue;
            }
            // The text reads the bar rather than the counter, so it shows the clamped figure.
            this.processValue.Text = this.processBar.Value.ToString() + "%";

        }

        public void SetFinish()
        {
            this.updateProcessTimer.Stop();
            this.processBar.Value = maxValue;
            this.processValue.Text = maxValue.ToString() + "%";
        }
    }
}
