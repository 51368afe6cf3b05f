using PCMigration.Common;
using PCMigration.Tools;
using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PCMigration.NewPCManager
{
    /// <summary>
    /// Receiving counterpart of OldPCManager.OldNetDataSend. While files arrive, a one-second
    /// timer shows the share of the total the engine has received; apps and settings report their
    /// own progress through the callbacks.
    /// </summary>
    public partial class NewNetDataReceiving : Page
    {
        private const int LOADING_ANIMATION_INTERVAL = 40;
        private const int LOADING_PIC_TOTAL = 44;
        private int pointLoadingIndex = 0;
        private Timer timerLoading = new Timer();
        private DispatcherTimer updateDataTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private bool appMigrating = false;
        private long totalSize = 0;
        private int totalApps = 0;
        private long totalSettings = 0;

        public Action nextNewMigrateResultSignal = null;
        public Action<int> AppMigrateFinishedCb = null;
        public Action<int> SettingMigrateFinishedCb = null;

        public NewNetDataReceiving()
        {
            InitializeComponent();
            // A System.Timers timer: its ticks run on a pool thread, so frames go through the
            // Dispatcher.
            this.timerLoading.Interval = LOADING_ANIMATION_INTERVAL;
            this.timerLoading.Elapsed += this.TimerLoadingElapsed;
            this.updateDataTimer.Tick += this.UpdateData;
        }

        private void TimerLoadingElapsed(object sender, ElapsedEventArgs e)
        {
            Action<int> updateAction = index =>
            {
                Uri uri = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/oldPCSending/pointMoving/pic_dot_translation_" + index.ToString("D2") + ".jpg");
                this.pointLoadingRectangle.Fill = new ImageBrush(new BitmapImage(uri));
            };
            this.Dispatcher.BeginInvoke(updateAction, this.pointLoadingIndex);
            this.pointLoadingIndex++;
            if (this.pointLoadingIndex > LOADING_PIC_TOTAL)
            {
                this.pointLoadingIndex = 0;
            }
        }

        /// <summary>
        /// Called from the native app-migration callback, off the UI thread.
        /// </summary>
        public void HandleAppMigrateCallback(int msgType, IntPtr ptr)
        {
            if (msgType == (int)NetCallbackMsgType.APP_BACKUP_PROCESS)
            {
                AppDownload appDownload = Marshal.PtrToStructure<AppDownload>(ptr);
                // APP_BACKUP_PART_FINISHED later reads this many result records.
                this.totalApps = appDownload.total;
                string appName = Marshal.PtrToStringUni(appDownload.appName);
                if (string.IsNullOrEmpty(appName))
                {
                    return;
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Once app progress arrives, the file timer no longer sets the bar.
                    this.appMigrating = true;
                    string appCount = string.Format(Application.Current.FindResource("IDS_PC_CLONE_APP_COUNT").ToString(), appDownload.index, appDownload.total);
                    this.fileName.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_MIGRATING_APP_WITH_SPEED").ToString(), appCount, appName);
                    this.SettingProgress(appDownload.progress);
                    string speedContent = CommonTools.BytesToKb(appDownload.speed);
                    if (!string.IsNullOrEmpty(speedContent))
                    {
                        this.speed.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_TRANSLATE_SPEED_PER_SECOND").ToString(), speedContent);
                    }
                }));
            }
            else if (msgType == (int)NetCallbackMsgType.APP_BACKUP_PART_FINISHED)
            {
                // ptr points to totalApps AppFinishStatus structs; status 0 is a success.
                int successNum = 0;
                for (int i = 0; i < this.totalApps; ++i)
                {
                    IntPtr ptrInc = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(AppFinishStatus)) * i);
                    if (Marshal.PtrToStructure<AppFinishStatus>(ptrInc).downloadStatus == 0)
                    {
                        successNum++;
                    }
                }
                this.AppMigrateFinishedCb?.Invoke(successNum);
            }
        }

        public void HandleSettingMigrateStart()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.fileName.Text = Application.Current.FindResource("IDS_PC_CLONE_SYSSETTING").ToString();
                this.SettingProgress(0);
                this.speed.Text = "";
            }));
        }

        public void HandleSettingMigrateFinish()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.SettingProgress(100);
            }));
        }

        /// <summary>
        /// Reads the totalSettings records SetResultSize announced; resultType 2 is a success.
        /// </summary>
        public void SaveSettingResult(IntPtr ptr)
        {
            int successNum = 0;
            for (int i = 0; i < this.totalSettings; ++i)
            {
                IntPtr ptrInc = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(SettingResultInfo)) * i);
                if (Marshal.PtrToStructure<SettingResultInfo>(ptrInc).resultType == 2)
                {
                    successNum++;
                }
            }
            this.SettingMigrateFinishedCb?.Invoke(successNum);
        }

        public void SetResultSize(IntPtr ptr)
        {
            // The count is the pointer value itself.
            this.totalSettings = ptr.ToInt64();
        }

        /// <summary>
        /// Prepares the page for a new receiving round and starts the animation.
        /// </summary>
        public void ReSetProgress()
        {
            this.fileName.Text = Application.Current.FindResource("IDS_PC_CLONE_PREPARING_DATA").ToString();
            this.speed.Text = "";
            this.appMigrating = false;
            this.SettingProgress(0);
            this.timerLoading.Start();
        }

        public void Init(long fileTotalSize)
        {
            LogTools.LOGGER_DEBUG(string.Format("fileTotalSize = {0}", fileTotalSize));
            this.totalSize = fileTotalSize;
            this.fileName.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_RECEIVING_DATA").ToString(), CommonTools.BytesToKb(this.totalSize));
            this.updateDataTimer.Start();
        }

        private void UpdateData(object sender, EventArgs e)
        {
            // A total size of zero means there is nothing to track, so the timer stops for good.
            if (this.totalSize == 0)
            {
                this.updateDataTimer.Stop();
                return;
            }
            long receivedSize = 0;
            CommonData.GetRecvFileStatus(ref receivedSize);
            if (!this.appMigrating)
            {
                this.SettingProgress((int)((float)receivedSize / this.totalSize * 100));
            }
        }

        public void SettingProgress(int value)
        {
            // The bar runs from 0 to 1, so 25 % is 0.25.
            this.progressBar.Value = value / 100.0;
            this.progress.Text = value + "%";
        }

        /// <summary>
        /// ProDataMangerPage calls this when the files are in, after setting 100 %.
        /// </summary>
        public void StopUpdateDataTimer()
        {
            this.updateDataTimer.Stop();
        }

        public void StopTopMiddleTimer()
        {
            this.timerLoading.Stop();
        }
    }
}
