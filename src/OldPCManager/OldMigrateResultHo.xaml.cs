/*
 * Shows the final result of a migration on the old machine. The constructor chooses a result icon
 * and a localized message from the two cancel flags and the file and app comparison results. The
 * icon is built as a BitmapImage from a pack URI, and the message is bound by resource key. A
 * caller can then pass the migrated totals to SetResultDataText, which stores and logs them and
 * shows a wait-for-import text. The exit button ends the application.
 */
using PCMigration.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PCMigration.OldPCManager
{
    /// <summary>
    /// OldMigrateResultHo.xaml 的交互逻辑
    /// </summary>
    public partial class OldMigrateResultHo : Page
    {
        /// <summary>
        /// Resource key last bound to resultText, so the message follows the resource dictionary
        /// rather than a fixed string.
        /// </summary>
        string RESULT_TEXT_SHOW_KEY = string.Empty;

        /// <summary>
        /// Pack URI prefix for images in the PCMigration assembly; each branch appends a file name.
        /// </summary>
        private string IMAGE_ROUTE_ADRESS = "pack://application:,,,/PCMigration;component/Resource/Image/normal/";

        /// <summary>
        /// Totals last passed to SetResultDataText.
        /// </summary>
        long HaveMigrationTotalSize = 0;
        int HaveMigrationAppNum = 0;
        int HaveMigrationSettingNum = 0;
        public OldMigrateResultHo(ref bool userCancelled, ref bool NewMachineCancel, bool FileCompare, bool AppCompare)
        {
            InitializeComponent();

            // SetResultImage must run after InitializeComponent because it writes to resultImage
            // and resultText; the ref flags are only read.
            SetResultImage(userCancelled, NewMachineCancel, FileCompare, AppCompare);
        }

        //setting用户取消了，或者是机间时候取消了
        private void SetResultImage(bool userCancelled, bool NewMachineCancel, bool FileCompare, bool AppCompare)
        {
            LogTools.LOGGER_WARN("Result page parameters: userCancelled: " + userCancelled.ToString()
                + " FileCompare: " + FileCompare.ToString() + " AppCompare: " + AppCompare.ToString());
            BitmapImage bitmapImage = new BitmapImage();

            // Either cancel flag selects this branch, where only FileCompare decides the outcome
            // and AppCompare is ignored; e.g. userCancelled true with FileCompare true gives
            // ic_success_part.png and IDS_PC_CLONE_PART_COMPLETE_HO.
            if ( userCancelled | NewMachineCancel)
            {
                //迁移部分完成
                if (!FileCompare)
                {
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(IMAGE_ROUTE_ADRESS + "ic_cancel.png");
                    bitmapImage.EndInit();
                    RESULT_TEXT_SHOW_KEY = "IDS_PC_CLONE_CANCEL_MIGRATION_HO";
                    // SetResourceReference creates a dynamic reference, so the text changes if the
                    // resource under this key is replaced later.
                    resultText.SetResourceReference(TextBlock.TextProperty, RESULT_TEXT_SHOW_KEY);
                }
                else
                {
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(IMAGE_ROUTE_ADRESS + "ic_success_part.png");
                    bitmapImage.EndInit();
                    RESULT_TEXT_SHOW_KEY = "IDS_PC_CLONE_PART_COMPLETE_HO";
                    resultText.SetResourceReference(TextBlock.TextProperty, RESULT_TEXT_SHOW_KEY);
                }
            }
            else
            {
                //迁移全部完成
                if (FileCompare & AppCompare)
                {
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(IMAGE_ROUTE_ADRESS + "ic_success.png");
                    bitmapImage.EndInit();
                    RESULT_TEXT_SHOW_KEY = "IDS_PC_CLONE_MOVE_DONE";
                    resultText.SetResourceReference(TextBlock.TextProperty, RESULT_TEXT_SHOW_KEY);
                }
                else
                {
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(IMAGE_ROUTE_ADRESS + "ic_success_part.png");
                    bitmapImage.EndInit();
                    RESULT_TEXT_SHOW_KEY = "IDS_PC_CLONE_PART_COMPLETE_HO";
                    resultText.SetResourceReference(TextBlock.TextProperty, RESULT_TEXT_SHOW_KEY);
                }
            }
            // Every branch closes its BeginInit/EndInit pair before this, so the source is
            // complete when assigned.
            resultImage.Source = bitmapImage;
        }
        
        //已迁移文件夹 文件 应用 设置 数量
        public void SetResultDataText(long haveMigrationTotalSize, int fileNums, int haveMigrationAppNum, int haveMigrationSettingNum)
        {
            HaveMigrationTotalSize = haveMigrationTotalSize;
            HaveMigrationAppNum = haveMigrationAppNum;
            HaveMigrationSettingNum = haveMigrationSettingNum;

            LogTools.LOGGER_WARN("ResultHMS data: Size: " + haveMigrationTotalSize + "FileNum" + fileNums + " AppNum: " + haveMigrationAppNum + " SettingNum: " + haveMigrationSettingNum);

            // The totals are not displayed here; the text only asks the user to wait for the data
            // import.
            resultData.Text = Application.Current.FindResource("IDS_PC_CLONE_WAIT_FOR_DATA_IMPORT").ToString(); 
        }

        void ExitBtn(object sender, RoutedEventArgs e)
        {
            // Shutdown ends the whole application, not just this page.
            Application.Current.Shutdown();
        }
    }
}
