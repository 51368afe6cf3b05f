using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PCMigration.Common;

namespace PCMigration.OldPCManager
{
    /// <summary>
    /// Old PC, Windows new PC: shown once the old PC has paired with the chosen network; takes the
    /// code the new PC shows, sends it to the engine and waits for the new PC's answer, then goes on
    /// to file selection.
    /// </summary>
    public partial class OldPCNetworkApply : Page
    {
        private const int LOADING_ANIMATION_INTERVAL = 10; // ms

        private const int LOADING_PIC_TOTAL = 72;

        // As many digits as the code boxes of OldPCWifiPwdApply take.
        private const int PIN_LENGTH = 8;

        private int loadingIndex = 1;

        // A DispatcherTimer ticks on the UI thread, so the spinner needs no marshalling.
        private DispatcherTimer connectLoadingTimer = new DispatcherTimer();

        public ReturnOldNetSelectSignal signalReturnMessager = null;

        public NextFileSelectSignal signalNextFileSelectMessager = null;

        public OldPCNetworkApply()
        {
            InitializeComponent();
            this.connectLoadingTimer.Interval = TimeSpan.FromMilliseconds(LOADING_ANIMATION_INTERVAL);
            this.connectLoadingTimer.Tick += TimerLoadingTick;
            // The spinner turns only while the page is on screen.
            Loaded += (sender, e) => this.connectLoadingTimer.IsEnabled = this.connectLoading.Visibility == Visibility.Visible;
            Unloaded += (sender, e) => this.connectLoadingTimer.Stop();
            ResetCode();
        }

        /// <summary>
        /// Empties the code box for a new code and puts the prompt on the status line; a caller
        /// that says why shows it on wifiPasswordCheck afterwards.
        /// </summary>
        public void ResetCode()
        {
            ShowStatus("IDS_PC_CLONE_OLD_PC_PIN_TIPS", false);
            this.nextBtn.IsEnabled = false;
            this.pinCodeBox.IsReadOnly = false;
            this.pinCodeBox.Text = string.Empty;
            this.pinCodeBox.Focus();
        }

        private void PinCodeBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        /// <summary>
        /// Text with anything but digits (a paste, a space) is cleared, as on OldPCWifiPwdApply; a
        /// complete code is locked and sent from a worker thread.
        /// </summary>
        private void PinCodeBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string code = this.pinCodeBox.Text;
            if (!Regex.IsMatch(code, "^[0-9]*$"))
            {
                this.pinCodeBox.Text = string.Empty;
                return;
            }
            if (code.Length < PIN_LENGTH)
            {
                return;
            }
            this.pinCodeBox.IsReadOnly = true;
            ShowStatus("IDS_PC_CLONE_ON_CONNECT", true);
            Thread thread = new Thread(() => SendCode(code));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs on a worker thread. The new PC answers a code that was sent with NewMacConnectSuccess
        /// or NewMacConnectFail; a code that could not be checked is refused here the same way.
        /// </summary>
        private void SendCode(string code)
        {
            int ret = CommonData.BeginAuth(code, code.Length);
            CommonData.ReportAuthResult(ret);
            if (ret != (int)AuthReturnEnum.Success)
            {
                SetOldMacNextStatus(false);
            }
        }

        /// <summary>
        /// Shows one status line, with the spinner while loading is true, and hides the error line.
        /// </summary>
        private void ShowStatus(string ids, bool loading)
        {
            this.wifiPasswordCheck.Visibility = Visibility.Hidden;
            this.wifiStatusLabel.Text = Application.Current.FindResource(ids).ToString();
            this.connectLoading.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
            this.connectLoadingTimer.IsEnabled = loading && this.IsLoaded;
        }

        private void TimerLoadingTick(object sender, EventArgs e)
        {
            Uri uri = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp/loading_24dp_" + this.loadingIndex.ToString() + ".png");
            this.connectLoading.Fill = new ImageBrush(new BitmapImage(uri));
            this.loadingIndex = this.loadingIndex % LOADING_PIC_TOTAL + 1;
        }

        /// <summary>
        /// Back to the network list; the page is reset so that the next pairing starts with an empty code.
        /// </summary>
        private void ReturnBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("previous step");
            ResetCode();
            signalReturnMessager?.Invoke();
        }

        /// <summary>
        /// The owner sets up the send channel on a worker thread and answers with ConnectSuccess.
        /// </summary>
        private void NextBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("network apply next step");
            this.nextBtn.IsEnabled = false;
            this.returnBtn.IsEnabled = false;
            ShowStatus("IDS_PC_CLONE_ON_CONNECT", true);
            signalNextFileSelectMessager?.Invoke();
        }

        /// <summary>
        /// The new PC's answer to the code, from the engine's thread: true lets the user go on, false
        /// shows why not and takes a new code.
        /// </summary>
        public void SetOldMacNextStatus(bool status)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (status)
                {
                    ShowStatus("IDS_PC_CLONE_CONNECT_SUCCESS", false);
                    this.nextBtn.IsEnabled = true;
                }
                else
                {
                    ResetCode();
                    this.wifiPasswordCheck.Text = Application.Current.FindResource("IDS_PC_CLONE_WIFI_PASSWORD_CHECK_TIP").ToString();
                    this.wifiPasswordCheck.Visibility = Visibility.Visible;
                }
            }), null);
        }

        /// <summary>
        /// Called on the worker thread once the send channel is up, just before the owner shows file
        /// selection; Back is enabled again for when the user returns to this page.
        /// </summary>
        public void ConnectSuccess()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowStatus("IDS_PC_CLONE_CONNECT_SUCCESS", false);
                this.returnBtn.IsEnabled = true;
            }), null);
        }

        /// <summary>
        /// Called on the engine's thread when the new PC's network can't be reached; the owner then
        /// tells the user and quits.
        /// </summary>
        public void HandleConnectFail()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.nextBtn.IsEnabled = false;
                ShowStatus("IDS_PC_CLONE_CONNECT_FAILED", false);
            }), null);
        }
    }
}
