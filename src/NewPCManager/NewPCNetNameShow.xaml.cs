using PCMigration.Common;
using System;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PCMigration.NewPCManager
{
    /// <summary>
    /// First new-PC page: shows the name the old PC looks for in its list.
    /// </summary>
    public partial class NewPCNetNameShow : Page
    {
        private const int LOADING_ANIMATION_INTERVAL = 10; // ms
        private const int LOADING_PIC_TOTAL = 72;
        private int loadingIndex = 1;
        // A System.Timers timer: its ticks run on a pool thread, so frames go through the Dispatcher.
        private Timer backingLoadingTimer = new Timer();

        public Action signalNetWorkDisplay = null;
        public Action signalReturnMessager = null;

        public NewPCNetNameShow()
        {
            InitializeComponent();
            this.backingLoadingTimer.Interval = LOADING_ANIMATION_INTERVAL;
            this.backingLoadingTimer.Elapsed += this.TimerLoadingElapsed;
        }

        public void SetWifiNameLabel(StringBuilder wifiName)
        {
            this.wifiNameLable.Text = wifiName?.ToString();
        }

        /// <summary>
        /// Called by ProDataMangerPage once it is back on the home page.
        /// </summary>
        public void EndBackingLoading()
        {
            this.backingLoadingTimer.Stop();
            this.loadingIndex = 1;
            this.backingLoading.Visibility = Visibility.Hidden;
            this.returnText.Visibility = Visibility.Visible;
            this.returnBtn.IsEnabled = true;
            this.nextBtn.IsEnabled = true;
        }

        private void TimerLoadingElapsed(object sender, ElapsedEventArgs e)
        {
            Action<int> action = index =>
            {
                Uri uri = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp/loading_24dp_" + index.ToString() + ".png");
                this.backingLoading.Fill = new ImageBrush(new BitmapImage(uri));
            };
            // Ticks can overlap on pool threads, so the index is advanced and wrapped under a lock.
            lock (this.backingLoadingTimer)
            {
                this.Dispatcher.BeginInvoke(action, this.loadingIndex);
                this.loadingIndex++;
                if (this.loadingIndex > LOADING_PIC_TOTAL)
                {
                    this.loadingIndex = 1;
                }
            }
        }

        private void ReturnBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("new pc return home");
            // The spinner replaces the label until EndBackingLoading.
            this.returnText.Visibility = Visibility.Hidden;
            this.backingLoading.Visibility = Visibility.Visible;
            this.backingLoadingTimer.Start();
            this.returnBtn.IsEnabled = false;
            this.nextBtn.IsEnabled = false;
            this.signalReturnMessager?.Invoke();
        }

        private void NextBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("new pc show network");
            this.signalNetWorkDisplay?.Invoke();
        }
    }
}
