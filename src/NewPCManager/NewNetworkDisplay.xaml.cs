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
    /// Second new-PC page: the network name and the PIN the old PC enters. Most calls arrive from
    /// the engine's pairing callback or a worker thread, so they go through the Dispatcher.
    /// </summary>
    public partial class NewNetworkDisplay : Page
    {
        private const int LOADING_ANIMATION_INTERVAL = 10; // ms
        private const int LOADING_PIC_TOTAL = 72;
        private int loadingIndex = 1;
        private Timer connectLoadingTimer = new Timer();

        public Action signalNextPCWaitingSelectMsg = null;

        public NewNetworkDisplay()
        {
            InitializeComponent();
            this.connectLoadingTimer.Interval = LOADING_ANIMATION_INTERVAL;
            this.connectLoadingTimer.Elapsed += this.TimerLoadingElapsed;
        }

        /// <summary>
        /// Runs on a worker thread. CommonData has no separate create call: RecreateSoftAp brings
        /// the hotspot up, and its outcome comes back through the pairing callback. The name shown
        /// is this PC's name, the one the old PC finds it by.
        /// </summary>
        public StringBuilder InitNet()
        {
            CommonData.RecreateSoftAp();
            StringBuilder wifiName = new StringBuilder(System.Windows.Forms.SystemInformation.ComputerName);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.wifiNameLabel.Text = wifiName.ToString();
            }));
            return wifiName;
        }

        public void ResetPin(string pin)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.pinLabel.Text = pin;
            }));
        }

        /// <summary>
        /// Next is enabled once the old PC has joined the hotspot.
        /// </summary>
        public void SetNewMacNextStatus(bool enable)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.nextBtn.IsEnabled = enable;
            }));
        }

        public void ConnectSuccess()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.connectStatusLabel.Text = Application.Current.FindResource("IDS_PC_CLONE_CONNECT_SUCCESS").ToString();
                this.connectLoading.Visibility = Visibility.Hidden;
                this.connectLoadingTimer.Stop();
            }));
        }

        private void TimerLoadingElapsed(object sender, ElapsedEventArgs e)
        {
            Action<int> action = index =>
            {
                Uri uri = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp/loading_24dp_" + index.ToString() + ".png");
                this.connectLoading.Fill = new ImageBrush(new BitmapImage(uri));
            };
            // Ticks can overlap on pool threads, so the index is advanced and wrapped under a lock.
            lock (this.connectLoadingTimer)
            {
                this.Dispatcher.BeginInvoke(action, this.loadingIndex);
                this.loadingIndex++;
                if (this.loadingIndex > LOADING_PIC_TOTAL)
                {
                    this.loadingIndex = 1;
                }
            }
        }

        private void NextBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("new pc next step");
            this.nextBtn.IsEnabled = false;
            this.connectStatusLabel.Text = Application.Current.FindResource("IDS_PC_CLONE_ON_CONNECT").ToString();
            this.connectLoading.Visibility = Visibility.Visible;
            this.connectStatusPanel.Visibility = Visibility.Visible;
            this.connectLoadingTimer.Start();
            this.signalNextPCWaitingSelectMsg?.Invoke();
        }
    }
}
