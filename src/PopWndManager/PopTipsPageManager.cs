using System;
using System.Windows;
using System.Windows.Threading;
using PCMigration.Common;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// Shows one tip at a time; visibleTime closes it when its time is up.
    /// </summary>
    public class PopTipsPageManager
    {
        public DispatcherTimer visibleTime = new DispatcherTimer();
        public TipsPopWindow unionTipsPage = null;

        public PopTipsPageManager()
        {
            this.visibleTime.Tick += this.VisibleTime_Tick;
        }

        /// <summary>
        /// Shows text for the given seconds with its top edge at top and its middle at left.
        /// </summary>
        public void InitTipsPop(PageType pageType, string text, double top, double left, int seconds)
        {
            // A tip still on screen gives way to the new one.
            if (this.unionTipsPage != null && this.unionTipsPage.IsVisible)
            {
                this.unionTipsPage.Close();
            }

            this.unionTipsPage = new TipsPopWindow(text);
            this.unionTipsPage.Owner = Application.Current.MainWindow;
            this.unionTipsPage.Top = top;
            this.unionTipsPage.Show();
            // The width is known only once the window has sized itself to the text.
            this.unionTipsPage.Left = left - this.unionTipsPage.ActualWidth / 2;

            this.visibleTime.Stop();
            this.visibleTime.Interval = TimeSpan.FromSeconds(seconds);
            this.visibleTime.Start();
        }

        private void VisibleTime_Tick(object sender, EventArgs e)
        {
            this.visibleTime.Stop();
            // The tip may already have been closed by its caller.
            if (this.unionTipsPage != null && this.unionTipsPage.IsVisible)
            {
                this.unionTipsPage.Close();
            }
        }
    }
}
