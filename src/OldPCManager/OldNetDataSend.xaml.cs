/*
 * Shows the old machine's send progress. Init stores the total byte count and starts a one-second
 * dispatcher timer. On each tick, UpdateData polls the current file name and sent bytes, then
 * updates speed, remaining time and the progress bar along one of two paths chosen by
 * CommonData.cloneMode. ReSetProgress clears the counters and starts a 40 ms System.Timers timer
 * that cycles two frame animations through the dispatcher. App and setting callbacks carry
 * unmanaged pointers, read arrays sized by TotalApps and TotalSettings, and hand the lists to the
 * two public delegates. Once app progress arrives, appMigrating keeps the file-based updates from
 * overwriting the name, speed and bar.
 */
using PCMigration.Common;
using PCMigration.Model;
using PCMigration.PopWndManager;
using PCMigration.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PCMigration.OldPCManager
{
    /// <summary>
    /// OldNetDataSend.xaml 的交互逻辑
    /// </summary>
    public partial class OldNetDataSend : Page
    {
        //速度低于某值，认为文件传送较慢，文件传输太慢的界面
        const float speedLowerLimit = 1e7F;
        //0:没有显示传输速度慢的界面
        //1:显示传输速度慢的界面
        int speedLowerCnt;
        /// <summary>
        /// DetectSpeedHo switches to the slow-transfer text after this many consecutive samples
        /// below speedLowerLimit; with one sample per tick that is five slow ticks in a row.
        /// </summary>
        const int switch2LowerSpeedLimit = 5;
        /// <summary>
        /// Samples counted since the slow text appeared; the slow state lasts while this stays at
        /// or below showLowerSpeedCnt.
        /// </summary>
        int lowerSpeedShowingCnt;
        /// <summary>
        /// 0 shows the normal speed and remaining-time text, 1 the slow-transfer text.
        /// </summary>
        int lowerSpeedStatus;
        const int showLowerSpeedCnt = 3;
        const float megaByte = 1000 * 1000;
        const int oneHundredMega = 100 * 1000 * 1000;
        /// <summary>
        /// Receives the per-app results parsed from APP_BACKUP_PART_FINISHED; it is called on the
        /// thread that called HandleAppMigrateCallback, not through the dispatcher.
        /// </summary>
        public Action<List<AppFinishInfo>> AppMigrateFinishedCb = null;
        public Action<List<SettingResultInfo>> SettingMigrateFinishedCb = null;
        /// <summary>
        /// Number of SettingResultInfo entries SaveSettingResult reads; SetResultSize assigns it.
        /// </summary>
        long totalSettings = 0;
        /// <summary>
        /// Frame period of timerLoading in milliseconds; 40 ms gives 25 frames per second.
        /// </summary>
        private const int LOADING_ANIMATION_INTERVAL = 40;
        /// <summary>
        /// Highest dot-animation frame index, so frames run 00 to 44 (45 images, two-digit names).
        /// </summary>
        private const int LOADING_PIC_TOTAL = 44;
        /// <summary>
        /// Highest old-PC animation frame index, so frames run 00 to 89.
        /// </summary>
        private const int LOADING_IMAGEPC_TOTAL = 89;
        /// <summary>
        /// Length of the app-finished array, taken from the total in the latest progress message.
        /// </summary>
        int totalApps = 0;
        public OldNetDataSend()
        {
            InitializeComponent();

            speedLowerCnt = 0;
            lowerSpeedShowingCnt = 0;
            lowerSpeedStatus = 0;
            CommonTools.SetMainWinBottomBtnWidth(cancelBtn, cancelBtn.Content?.ToString(), new System.Windows.Controls.TextBlock { FontSize = 16 }, 0);

            // timerLoading is a System.Timers.Timer, so Elapsed fires on a pool thread; the
            // handlers post the brush changes to the UI. It only starts in ReSetProgress.
            this.timerLoading.Interval = LOADING_ANIMATION_INTERVAL;
            this.timerLoading.Elapsed += new System.Timers.ElapsedEventHandler(TimerLoadingElapsed);
            // A DispatcherTimer runs UpdateData on the UI thread once a second; it only starts in
            // Init.
            updateDataTimer.Interval = TimeSpan.FromSeconds(1);//设定扫描时间
            updateDataTimer.Tick += new EventHandler(UpdateData);
            InitTexts();
            // The link stays hidden until ReSetProgress runs in NEW_PC_HMOS mode.
            descriptionLink.Visibility = Visibility.Hidden;
        }

        private void TimerLoadingElapsed(object sender, ElapsedEventArgs e)
        {
            PointImageChange();
            OldPCImageChange();
        }

        private void PointImageChange()
        {
            // The frame index is passed as an argument instead of captured, so the queued update
            // draws the frame current at queue time even though the field advances right after.
            Action<int> updateAction = (index) =>
            {
                Uri loadingImageURI = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/oldPCSending/pointMoving/pic_dot_translation_"+index.ToString("D2")+".jpg");
                pointLoadingRectangle.Fill = new ImageBrush(new BitmapImage(loadingImageURI));
            };
            this.Dispatcher.BeginInvoke(updateAction, pointLoadingIndex);

            // Wraps after the last frame (43, 44, 0), so the animation loops.
            pointLoadingIndex++;
            if (pointLoadingIndex > LOADING_PIC_TOTAL)
            {
                pointLoadingIndex = 0;
            }
        }

        private void OldPCImageChange()
        {
            Action<int> updateAction = (index) =>
            {
                Uri loadingImageURI = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/oldPCSending/imageSpread/oldPC_send_" + index.ToString("D2")+".jpg");
                imageLoadingRectangle.Fill = new ImageBrush(new BitmapImage(loadingImageURI));
            };
            // Same pattern as the dot animation: the index value is fixed when the update is
            // queued.
            this.Dispatcher.BeginInvoke(updateAction, oldPCImageLoadingIndex);

            oldPCImageLoadingIndex++;
            // Wraps after frame 89 back to 0.
            if (oldPCImageLoadingIndex > LOADING_IMAGEPC_TOTAL)
            {
                oldPCImageLoadingIndex = 0;
            }
        }
        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            // Chinese and other languages use separate popups.
            if (LanguageHelper.IsLanguageChinese())
            {
                descriptionNewPopup.IsOpen = true;
            }
            else
            {
                descriptionNewPopupEn.IsOpen = true;
            }
        }

        private void InitTexts()
        {
            // string.Format with no arguments still parses the text as a format, so doubled braces
            // in the resource collapse to single ones.
            hardDistData.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_HARD_DIST_DATA_PATH").ToString());

            hardDistDataEn.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_HARD_DIST_DATA_PATH").ToString());

            appMigraPath.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_APP_PATH").ToString());

            appMigraPathEn.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_APP_PATH").ToString());

            bookmarkMigraPath.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_BROWSER_BOOKMARK_PATH").ToString());

            bookmarkMigraPathEn.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_BROWSER_BOOKMARK_PATH").ToString());

            // Non-Chinese text gets 20 extra units of height in both tip elements.
            if (!LanguageHelper.IsLanguageChinese())
            {
                dataTipsGrid.Height += 20;
                dataTips.Height += 20;
            }
        }

        public void HandleAppMigrateCallback(int msgType, IntPtr ptr)
        {
            if (msgType == (int)NetCallbackMsgType.APP_BACKUP_PROCESS)
            {
                // For a progress message the pointer holds one AppDownload struct.
                AppDownload appDownload = Marshal.PtrToStructure<AppDownload>(ptr);
                // Updated on every progress message so a later finished message knows how many
                // structs to read.
                TotalApps = appDownload.total;
                AppDownloadInfo downloadInfo = new AppDownloadInfo
                {
                    AppName = new string(Marshal.PtrToStringUni(appDownload.appName)?.ToCharArray()),
                    Index = appDownload.index,
                    Total = appDownload.total,
                    Progress = appDownload.progress,
                    Speed = appDownload.speed
                };

                if (string.IsNullOrEmpty(downloadInfo.AppName))
                {
                    return;
                }

                // The struct is copied to managed values first, so the queued UI update never
                // touches the native pointer after the callback returns.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Once set, this stays true until ReSetProgress, so UpdateData stops writing
                    // file name, speed and progress.
                    appMigrating = true;
                    UpdateAppMigrateProgress(downloadInfo);
                }));
            }
            else if (msgType == (int)NetCallbackMsgType.APP_BACKUP_PART_FINISHED)
            {
                // The pointer holds TotalApps AppFinishStatus structs back to back; with TotalApps
                // 3 and struct size s, they are read at offsets 0, s and 2s.
                List<AppFinishInfo> finishedApps = new List<AppFinishInfo>();
                for (int i = 0; i < TotalApps; ++i)
                {
                    IntPtr ptrInc = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(AppFinishStatus)) * i);
                    AppFinishStatus finishedStatus = Marshal.PtrToStructure<AppFinishStatus>(ptrInc);
                    string appNameStr = new string(Marshal.PtrToStringUni(finishedStatus.appName)?.ToCharArray());
                    AppFinishInfo appfinishedInfo = new AppFinishInfo();
                    appfinishedInfo.AppName = appNameStr;
                    appfinishedInfo.DownloadStatus = finishedStatus.downloadStatus;
                    appfinishedInfo.InstallStatus = finishedStatus.installStatus;
                    finishedApps.Add(appfinishedInfo);
                }

                // Runs on the callback's thread; the delegate is not marshalled to the UI.
                AppMigrateFinished(finishedApps);
            }
        }

        public void HandleSettingMigrateStart()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                fileName.Text = Application.Current.FindResource("IDS_PC_CLONE_SYSSETTING").ToString();
                // In NEW_PC_HMOS, SettingProgress shows 0% here and 99% at finish, because it caps
                // 100 unless finish is true.
                SettingProgress(0);
                speed.Text = "";
            }));
        }

        public void HandleSettingMigrateFinish()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SettingProgress(100);
            }));
        }

        public void SaveSettingResult(IntPtr ptr)
        {
            List<SettingResultInfo> settingMigrateResults = new List<SettingResultInfo>();

            // Reads TotalSettings SettingResultInfo structs at ptr plus i times the struct size.
            // SetResultSize must run first, or the stored count is used; with 0, the list is
            // empty.
            for (int i = 0; i < TotalSettings; ++i)
            {
                IntPtr ptrInc = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(SettingResultInfo)) * i);
                SettingResultInfo settingResult = Marshal.PtrToStructure<SettingResultInfo>(ptrInc);
                settingMigrateResults.Add(settingResult);
            }
            SettingMigrateFinished(settingMigrateResults);
        }

        public void SetResultSize(IntPtr ptr)
        {
            // The pointer's numeric value is the count itself, not an address.
            TotalSettings = ptr.ToInt64();
        }

        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        private void UpdateAppMigrateProgress(AppDownloadInfo downloadInfo)
        {
            // IDS_PC_CLONE_APP_COUNT takes index and total, e.g. 2 and 5; that text and the app
            // name then fill IDS_PC_CLONE_MIGRATING_APP_WITH_SPEED.
            string appCntTotal = Application.Current.FindResource("IDS_PC_CLONE_APP_COUNT").ToString();

            string appCntApp = Application.Current.FindResource("IDS_PC_CLONE_MIGRATING_APP_WITH_SPEED").ToString();
            appCntTotal = string.Format(appCntTotal, downloadInfo.Index, downloadInfo.Total);
            appCntApp = string.Format(appCntApp, appCntTotal, downloadInfo.AppName);
            fileName.Text = appCntApp;

            // App progress reuses the same bar and percent text as the file transfer.
            SettingProgress(downloadInfo.Progress);

            string speedContent = CommonTools.BytesToKb(downloadInfo.Speed);

            // The speed text changes only when BytesToKb returns something; otherwise the previous
            // speed stays.
            if (!string.IsNullOrEmpty(speedContent))
            {
                speed.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_TRANSLATE_SPEED_PER_SECOND").ToString(), speedContent);
            }
        }

        private void AppMigrateFinished(List<AppFinishInfo> finishedApps)
        {
            if (null != AppMigrateFinishedCb)
            {
                AppMigrateFinishedCb(finishedApps);
            }
        }

        private void SettingMigrateFinished(List<SettingResultInfo> settingInfos)
        {
            if (null != SettingMigrateFinishedCb)
            {
                SettingMigrateFinishedCb(settingInfos);
            }
        }

        public void Init(long fileTotalSize)
        {
            LogTools.LOGGER_DEBUG(string.Format("fileTotalSize = {0}", fileTotalSize));
            // A totalSize of 0 makes the first UpdateData tick stop the timer.
            totalSize = fileTotalSize;
            updateDataTimer.IsEnabled = true;
            updateDataTimer.Start();
        }

        public PopWndManager.NextOldMigrateResult nextOldMigrateResultSignal = null;
        private DispatcherTimer updateDataTimer = new DispatcherTimer();
        private long totalSize = 0;
        /// <summary>
        /// Bytes sent between the last two ticks in NEW_PC_WIN mode; UpdateSpeed shows it as the
        /// per-second speed.
        /// </summary>
        public long oneSecondFileSize = 0;
        /// <summary>
        /// Cumulative sent bytes from the previous tick. In NEW_PC_HMOS it only ever grows, and
        /// ReSetProgress zeroes it.
        /// </summary>
        public long afterCurFileSize = 0;
        public long fileTotalFileSize = 0;
        /// <summary>
        /// Ticks counted since ReSetProgress, starting at 1. It advances even when formatting
        /// fails, and UpdateSpeed divides by it for an average speed.
        /// </summary>
        public int secondTimer = 1;

        private bool appMigrating = false;
        public bool userCancelled = false;

        private System.Timers.Timer timerLoading = new System.Timers.Timer();
        private int pointLoadingIndex = 0;
        private int oldPCImageLoadingIndex = 0;

        public void UpdateSpeed(Int64 lastSendSize)
        {
            float speed = oneSecondFileSize / 1f;
            string speedContent = PCMigration.Tools.CommonTools.BytesToKb(speed);

            long remainSize = totalSize - afterCurFileSize;
            long remainTime = 0;

            // Average speed over the whole run: with afterCurFileSize 50,000,000, lastSendSize
            // 10,000,000 and secondTimer 4, this is 10,000,000; with totalSize 100,000,000,
            // remainTime is 5 s.
            Int64 currentSpeed = (Int64)((float)(afterCurFileSize - lastSendSize) / secondTimer);
            
            // A zero average leaves remainTime at 0 instead of dividing by zero.
            if (currentSpeed != 0)
            {
                remainTime = remainSize / currentSpeed;       
            }

            string remainingTimeContent = "";
            // If formatting throws (TimeSpan.FromSeconds throws for out-of-range seconds), the
            // tick is skipped but secondTimer still advances.
            try
            {
                remainingTimeContent = PCMigration.Tools.CommonTools.TimeSpanToHourMinuteSecond(
                TimeSpan.FromSeconds(remainTime), "IDS_PC_CLONE_REMAINING_TIME_HOUR",
                "IDS_PC_CLONE_REMAINING_TIME_MIN", "IDS_PC_CLONE_REMAINING_TIME_SECOND");
            }
            catch (Exception)
            {
                LogTools.LOGGER_WARN("TimeSpan catch");
                secondTimer++;
                return;
            }

            string speedPageContent = string.Format(Application.Current.FindResource("IDS_PC_CLONE_TRANSLATE_SPEED_PER_SECOND").ToString(),
                speedContent) + " " + remainingTimeContent;
         
            // UpdateData already runs on the dispatcher thread, so Invoke runs this action
            // directly.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (!appMigrating)
                {
                    this.speed.Text = speedPageContent;
                }
            }));

            secondTimer++;
        }

        /// <summary>
        /// Trace: five slow samples in a row set status 1 and the showing count to 1. The next two
        /// samples raise the count to 2 and 3, and the fourth raises it to 4, which is over 3 and
        /// returns to 0. The slow text therefore shows for three samples, and a new streak of five
        /// is needed.
        /// </summary>
        private void DetectSpeedHo(float speed)
        {
            //0:没有显示传输速度慢的界面
            //1:显示传输速度慢的界面
            if (0 == lowerSpeedStatus)
            {
                // In the normal state, one fast sample resets the streak.
                if (speedLowerLimit > speed)
                {
                    speedLowerCnt++;
                    if (switch2LowerSpeedLimit <= speedLowerCnt)
                    {
                        //显示传输较慢的界面
                        lowerSpeedStatus = 1;
                        lowerSpeedShowingCnt = 1;
                        speedLowerCnt = 0;
                    }
                }
                else
                {
                    //速度正常，计数恢复0，正常显示速度界面
                    speedLowerCnt = 0;
                }
            }
            else
            {
                //当前显示的是传输较慢的界面
                lowerSpeedShowingCnt++;
                if (lowerSpeedShowingCnt > showLowerSpeedCnt)
                {
                    lowerSpeedStatus = 0;
                    speedLowerCnt = 0;
                    lowerSpeedShowingCnt = 0;
                }
            }
        }

        //剩余时间，大于180分钟显示为 大于3小时 
        //小于一分钟显示为 小于1分钟 
        public void UpdateSpeedHo(float speed, long leftTime, long curSendSize)
        {
            // Minute threshold; above it the text reads "over N hours" with 180 / 60 = 3.
            int LEFT_BIG_TIME = 180;
            string speedContent;
            string speedContentOri = PCMigration.Tools.CommonTools.BytesToKb(speed);
            string remainingTimeContent = "";

            try
            {
                remainingTimeContent = PCMigration.Tools.CommonTools.TimeSpanToHourMinuteSecond(
                TimeSpan.FromSeconds(leftTime), "IDS_PC_CLONE_REMAINING_TIME_HOUR",
                "IDS_PC_CLONE_REMAINING_TIME_MIN", "IDS_PC_CLONE_REMAINING_TIME_SECOND");
            }
            catch (Exception)
            {
                LogTools.LOGGER_WARN("TimeSpan catch");
                secondTimer++;
                return;
            }


            string curSendSizeStr = "";

            // The displayed speed uses BytesToKbEx with byteToKbNew.
            speedContentOri = PCMigration.Tools.CommonTools.BytesToKbEx(speed,PCMigration.Tools.CommonTools.byteToKbNew,false);

            // Runs before the status check, so this very sample can switch to the slow text.
            DetectSpeedHo(speed);

            //0:没有显示传输速度慢的界面
            //1:显示传输速度慢的界面
            if (1 == lowerSpeedStatus)
            {
                speedContent = string.Format(Application.Current.FindResource("IDS_PC_CLONE_DATA_TRANSFER_SLOW").ToString(), speedContentOri);
            }
            else
            {
                curSendSizeStr = PCMigration.Tools.CommonTools.BytesToKbEx(curSendSize,PCMigration.Tools.CommonTools.byteToKbNew, false);
                // Rounds seconds up to whole minutes: 61 s gives 2, 60 s gives 1, 0 s gives 0.
                long min_remain_time = (leftTime + 60 - 1) / 60;
                // E.g. 10,801 s is 181 minutes, so the over-3-hours text shows; 30 s or 0 s gives
                // at most 1 minute and the less-than-a-minute text.
                if (min_remain_time > LEFT_BIG_TIME)
                {
                    remainingTimeContent = string.Format(Application.Current.FindResource("IDS_PC_CLONE_REMAINING_TIME_OVER_HOUR").ToString(),
                        LEFT_BIG_TIME / 60);
                }
                else if (min_remain_time <= 1)
                {
                    remainingTimeContent = Application.Current.FindResource("IDS_PC_CLONE_REMAINING_TIME_LESS_MIN").ToString();
                }
                else { 
                    remainingTimeContent = string.Format(Application.Current.FindResource("IDS_PC_CLONE_MINUTE_NEW_PC").ToString(), min_remain_time);
                    // The Chinese text gets a leading space.
                    if (LanguageHelper.IsLanguageChinese())
                        remainingTimeContent = " " + remainingTimeContent;
                }

                speedContent = string.Format(Application.Current.FindResource("IDS_PC_CLONE_SPEED_NEW_PC").ToString(),
                    speedContentOri, curSendSizeStr, remainingTimeContent);

            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                if (!appMigrating)
                {
                    this.speed.Text = speedContent;
                }
                // In NEW_PC_HMOS, ReSetProgress disables cancel; the first nonzero sent size
                // enables it again.
                if (curSendSize != 0 && !cancelBtn.IsEnabled)
                    cancelBtn.IsEnabled = true;
            }));
            secondTimer++;
        }

        public  void UpdateData(object sender, EventArgs e)
        {
            // With no total to measure against, polling stops for good until Init starts the timer
            // again.
            if (0 == totalSize)
            {
                updateDataTimer.Stop();
                return;
            }
            // A buffer sized to TransferFileName is filled by GetSendChangeFileName, copied to a
            // managed struct, and then freed.
            int cloneFileNameLength = Marshal.SizeOf(typeof(PCMigration.Common.TransferFileName));
            IntPtr cloneFileNamePtr = IntPtr.Zero;
            cloneFileNamePtr = Marshal.AllocHGlobal(cloneFileNameLength);
            PCMigration.Common.CommonData.GetSendChangeFileName(cloneFileNamePtr);
            PCMigration.Common.TransferFileName transferFileName = (PCMigration.Common.TransferFileName)Marshal.PtrToStructure(cloneFileNamePtr, typeof(PCMigration.Common.TransferFileName));
            Marshal.FreeHGlobal(cloneFileNamePtr);

            this.Dispatcher.Invoke(new Action(() =>
            {
                if (!appMigrating)
                {
                    fileName.Text = new string(Marshal.PtrToStringUni(transferFileName.fileName).ToCharArray());
                }
            }));

            // This local shadows the field, so this.afterCurFileSize still holds the previous
            // tick's value below.
            long afterCurFileSize = 0;
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                long fileTempSize = 0;
                //需要考虑warm rebootfileTotalFileSize如果新机记录旧机的数据size
                PCMigration.Common.CommonData.GetSendFileStatus(ref fileTotalFileSize, ref afterCurFileSize, ref fileTempSize);

                /// 计算速度
                oneSecondFileSize = afterCurFileSize - this.afterCurFileSize; 
                // Stored only after the delta is taken, so the next tick measures the bytes sent
                // in the following second.
                this.afterCurFileSize = afterCurFileSize;

                // This return also skips the progress bar update at the end, so the bar holds its
                // last value on such ticks.
                if (afterCurFileSize <= 0 || totalSize <= 0 || (oneSecondFileSize < 0))
                {
                    return;
                }

                // fileTempSize is the baseline that UpdateSpeed subtracts before averaging over
                // secondTimer.
                UpdateSpeed(fileTempSize);
            }else if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                Int64 leftTime = 0;
                Int64 curSendSpeed = 0;
                PCMigration.Common.CommonData.GetSendFileStatusEx(ref afterCurFileSize, ref curSendSpeed, ref leftTime);

                // Keeps the field monotonic, so a lower report never moves the bar back.
                if (this.afterCurFileSize < afterCurFileSize)
                {
                    this.afterCurFileSize = afterCurFileSize;
                }
                // Divided by 1000 and truncated to the seconds UpdateSpeedHo expects; 125,400
                // becomes 125.
                leftTime = (long)(leftTime / 1000.0);

                UpdateSpeedHo(curSendSpeed, leftTime, this.afterCurFileSize);

            }

            this.Dispatcher.Invoke(new Action(() =>
             {
                // Percent of bytes sent: 25,000,000 of 100,000,000 gives 25. In other modes the
                // field is unchanged here.
                int value = totalSize == 0 ? 100 : (int)((float)this.afterCurFileSize / totalSize * 100);
                if (!appMigrating)
                {
                    // In NEW_PC_HMOS, 100 is shown as 99 because finish is false here.
                    SettingProgress(value);
                }
            }));
        }

        public void ReSetProgress()
        {
            // In NEW_PC_HMOS, cancel stays disabled until UpdateSpeedHo sees nonzero sent bytes.
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                descriptionLink.Visibility = Visibility.Visible;
                cancelBtn.IsEnabled = false;        
            }

            // Restarting secondTimer at 1 and the byte total at 0 gives a new transfer a fresh
            // average and delta.
            secondTimer = 1;
            afterCurFileSize = 0;

            appMigrating = false;
            fileName.Text = Application.Current.FindResource("IDS_PC_CLONE_PREPARING_DATA").ToString();

            speed.Text = "";

            SettingProgress(0);
            progress.Text = "";

            // Starts the animations; StopTopMiddleTimer stops them.
            timerLoading.Start();
        }

        public void StopUpdateDataTimer()
        {
            this.updateDataTimer.Stop();
        }

        private void CancelBtn(object sender, RoutedEventArgs e)
        {
            CancelMigrationDialog cancelDialog = new CancelMigrationDialog(Window.GetWindow(this));
            bool? toCancel = cancelDialog.ShowDialog();

            // A Tag of 1 leaves the transfer running whatever the dialog returned; otherwise a
            // false result is the cancel confirmation.
            if (cancelDialog.Tag != null && Convert.ToInt32(cancelDialog.Tag) == 1)
            {
                //doNothing
            }
            else if (toCancel.Value == false)
            {
                userCancelled = true;
                PCMigration.Common.CommonData.CancelSendEx();
            }
        }

        public void SettingProgress(int value, bool finish = false)
        {
            // In NEW_PC_HMOS the value is capped at 99 unless finish is true.
            if (!finish && CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS && value >= 100)
            {
                value = 99;
            }
            UpdateProgressBarDelegate display;
            // SetValue is queued through the dispatcher so the bar can be set from any thread,
            // with value / 100 (45 becomes 0.45); progress.Text is set directly on the calling
            // thread.
            display = new UpdateProgressBarDelegate(this.progressBar.SetValue);
            this.Dispatcher.BeginInvoke(display, RangeBase.ValueProperty, Convert.ToDouble(value) / 100.0);
            progress.Text = value + "%";
        }

        public long TotalSettings
        {
            get
            {
                return totalSettings;
            }
            set
            {
                totalSettings = value;
            }
        }
        public int TotalApps
        {
            get
            {
                return totalApps;
            }
            set
            {
                totalApps = value;
            }
        }

        public void StopTopMiddleTimer()
        {
            this.timerLoading.Stop();
        }

        /// <summary>
        /// Shares totalSize with Init, so setting it also changes the zero check in UpdateData.
        /// </summary>
        public long TotalSize { get => totalSize; set => totalSize = value; }
    }
}
