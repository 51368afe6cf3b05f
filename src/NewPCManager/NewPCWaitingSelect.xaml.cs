/*
 * Animates a looping spinner on this waiting page. A System.Timers timer ticks every 10 ms on a
 * pool thread, and each tick posts the current frame number to the Dispatcher, which loads that
 * numbered image into waitingLoading. The constructor only sets the timer up, so the owner must
 * call StartAnimation and StopAnimation.
 */
using System;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PCMigration.NewPCManager
{
    /// <summary>
    /// Shown on the new PC while the old PC chooses what to send.
    /// </summary>
    public partial class NewPCWaitingSelect : Page
    {
        private const int LOADING_ANIMATION_INTERVAL = 10; // ms
        /// <summary>
        /// Frames are numbered 1 through 72.
        /// </summary>
        private const int LOADING_PIC_TOTAL = 72;
        private int loadingIndex = 1;
        private Timer waitingLoadingTimer = new Timer();

        public Action SlotsCancelDisplay = null;

        public NewPCWaitingSelect()
        {
            InitializeComponent();
            this.waitingLoadingTimer.Interval = LOADING_ANIMATION_INTERVAL;
            this.waitingLoadingTimer.Elapsed += this.TimerLoadingElapsed;
        }

        public void StartAnimation()
        {
            this.waitingLoadingTimer.Start();
        }

        public void StopAnimation()
        {
            this.waitingLoadingTimer.Stop();
            // Resetting means the next StartAnimation begins again at frame 1.
            this.loadingIndex = 1;
        }

        private void TimerLoadingElapsed(object sender, ElapsedEventArgs e)
        {
            Action<int> action = index =>
            {
                Uri uri = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp/loading_24dp_" + index.ToString() + ".png");
                this.waitingLoading.Fill = new ImageBrush(new BitmapImage(uri));
            };
            // Ticks can overlap on pool threads, so the index is advanced and wrapped under a lock.
            lock (this.waitingLoadingTimer)
            {
                // The index is passed as an argument, so the queued action paints the value read
                // now. For example, 72 posts frame 72, then becomes 73 and wraps to 1.
                this.Dispatcher.BeginInvoke(action, this.loadingIndex);
                this.loadingIndex++;
                if (this.loadingIndex > LOADING_PIC_TOTAL)
                {
                    this.loadingIndex = 1;
                }
            }
        }
    }
}
