using PCMigration.Common;
using PCMigration.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace PCMigration.OldPCManager
{
    /// <summary>
    /// Result of a migration to a Windows PC: what moved and what failed, with links to the
    /// details pages.
    /// </summary>
    public partial class OldMigrateResult : Page
    {
        private string IMAGE_ROUTE_ADRESS = "pack://application:,,,/PCMigration;component/Resource/Image/normal/";

        public Action<MigrationDetailEnum> nextMigrateResultDetailPage = null;
        public Action continueTransfer = null;

        // Failures so far; any failure makes the migration only partly complete.
        private int fileFailNum = 0;
        private int appFailNum = 0;
        private int settingFailNum = 0;

        public OldMigrateResult()
        {
            InitializeComponent();

            UpdateResultText();
        }

        /// <summary>
        /// Files sent and failed. Called from the engine's callback thread.
        /// </summary>
        public void FlushInfo(int successNum, int failNum)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.fileFailNum = failNum;
                this.fileSuccessText.Text = CountText("IDS_PC_CLONE_RESULT_MOVED", "IDS_PC_CLONE_FILE", successNum);
                this.fileFailText.Text = CountText("IDS_PC_CLONE_RESULT_FAILED", "IDS_PC_CLONE_FILE", failNum);
                this.filePanel.Visibility = Visibility.Visible;
                UpdateResultText();
            }));
        }

        public void UpdateAppData(int successCount, int failCount)
        {
            this.appFailNum = failCount;
            this.appSuccessText.Text = CountText("IDS_PC_CLONE_RESULT_MOVED", "IDS_PC_CLONE_APPLICATION", successCount);
            this.appFailText.Text = CountText("IDS_PC_CLONE_RESULT_FAILED", "IDS_PC_CLONE_APPLICATION", failCount);
            this.appPanel.Visibility = Visibility.Visible;
            UpdateResultText();
        }

        public void UpdateSettingData(int successCount, int failCount)
        {
            this.settingFailNum = failCount;
            this.settingSuccessText.Text = CountText("IDS_PC_CLONE_RESULT_MOVED", "IDS_PC_CLONE_SETTINGS", successCount);
            this.settingFailText.Text = CountText("IDS_PC_CLONE_RESULT_FAILED", "IDS_PC_CLONE_SETTINGS", failCount);
            this.settingPanel.Visibility = Visibility.Visible;
            UpdateResultText();
        }

        public void SetSpendTimeText(TimeSpan timeSpan)
        {
            this.spendTime.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_SPEND_TIME").ToString(),
                CommonTools.SecondToStringFormat((int)timeSpan.TotalSeconds));
        }

        // "3 files moved", "1 app not moved": the count in its singular/plural text, inside the
        // moved/failed text.
        private static string CountText(string formatKey, string itemKey, int count)
        {
            string items = string.Format(LanguageHelper.GetLanguageByNum(itemKey, count), count);
            return string.Format(Application.Current.FindResource(formatKey).ToString(), items);
        }

        private void UpdateResultText()
        {
            bool allDone = this.fileFailNum + this.appFailNum + this.settingFailNum == 0;
            this.resultImage.Source = new BitmapImage(new Uri(IMAGE_ROUTE_ADRESS + (allDone ? "ic_success.png" : "ic_success_part.png")));
            this.resultText.SetResourceReference(TextBlock.TextProperty, allDone ? "IDS_PC_CLONE_MOVE_DONE" : "IDS_PC_CLONE_PART_COMPLETE_HO");
        }

        // Each link carries the details page it opens in its Tag.
        private void DetailLinkClick(object sender, RoutedEventArgs e)
        {
            if (this.nextMigrateResultDetailPage != null)
            {
                this.nextMigrateResultDetailPage((MigrationDetailEnum)((Hyperlink)sender).Tag);
            }
        }

        private void ContinueBtn(object sender, RoutedEventArgs e)
        {
            if (this.continueTransfer != null)
            {
                this.continueTransfer();
            }
        }

        /// <summary>
        /// Exiting from the result page closes the whole application, as on OldMigrateResultHo.
        /// </summary>
        private void ExitBtn(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
