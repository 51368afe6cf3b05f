/*
 * Collects a PIN typed one digit per box into eight text boxes, then uses it with a Wi-Fi name
 * supplied by delegates assigned from outside to start a connection. Key and text handlers keep
 * one digit in each box and move focus between boxes. After each change, NextBtnHo rebuilds
 * pinCode from the grid and enables Next only when every box holds a digit. Clicking Next locks
 * the boxes and buttons, starts a timer that cycles a loading image, and runs ConnectService on a
 * background thread. Its outcome arrives through the public methods ConnectSuccess, Resuming,
 * OldMacConnectFailed and ConnectFailHo, which move their UI changes onto the dispatcher.
 */
using System;
using System.Text.RegularExpressions;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.InteropServices.ComTypes;
using System.Timers;
using System.Windows.Interop;
using System.Management.Instrumentation;
using PCMigration.Common;
using PCMigration.PopWndManager;

namespace PCMigration.OldPCManager
{
    /// <summary>
    ///OldPCWifiPwdApply.xaml 的交互逻辑
    /// </summary>
    public partial class OldPCWifiPwdApply : Page
    {
        private static Object connectNextPageStatus = new Object();

        /// <summary>
        /// Milliseconds between loading frames, since System.Timers.Timer.Interval is given in
        /// milliseconds.
        /// </summary>
        private const int LOADING_ANIMATION_INTERVAL = 10; // ms

        /// <summary>
        /// Frames are numbered from 1 to this value in the resource file names used by
        /// TimerLoadingElapsed.
        /// </summary>
        private const int LOADING_PIC_TOTAL = 72;
        private int loadingIndex = 1;
        private Object loadingIndexLock = new Object();
        private DispatcherTimer threadTime = new DispatcherTimer();
        /// <summary>
        /// Drives the loading animation; NextBtn starts it, and ConnectSuccess and both failure
        /// methods stop it.
        /// </summary>
        private System.Timers.Timer connectLoadingTimer = new System.Timers.Timer();
        private DispatcherTimer visibleTime = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1), IsEnabled = true };
        /// <summary>
        /// Digits of the boxes in grid-child order, rebuilt by NextBtnHo on every text change, so
        /// it holds only a prefix while any box is empty. ConnectService reads it from its
        /// background thread.
        /// </summary>
        private string pinCode = string.Empty;
        /// <summary>
        /// Filled by getWifiName when the connection starts, while wifiDevName is filled on Loaded
        /// only for display.
        /// </summary>
        private string wifiName = string.Empty;
        private string wifiDevName = string.Empty;

        /// <summary>
        /// Set from outside before use: getWifiDevName is called on Loaded, and getWifiName and
        /// setWifiCode on the connection thread, all without a null check. The three signal
        /// delegates below are invoked with ?. and may stay null.
        /// </summary>
        public GetWifiName getWifiName = null;
        public SetWifiCode setWifiCode = null;
        public GetWifiDevName getWifiDevName = null;
        public ReturnOldNetSelectSignal signalReturnMessager = null;
        public NextFileSelectSignal signalNextFileSelectMessager = null;
        public ConnectNewPCFailSignalHo connectFailMessager = null;

        public OldPCWifiPwdApply()
        {
            InitializeComponent();
            CommonData.InitService();
            // The network name is read when the page loads, not here, so getWifiDevName may be
            // assigned after construction but must be set before Loaded fires.
            Loaded += WifiNameInit;
            firstPasswordHo.Focus();
            // Next starts disabled; NextBtnHo enables it once every box holds a digit.
            nextBtn.IsEnabled = false;
            connectLoadingTimer.Interval = LOADING_ANIMATION_INTERVAL;
            connectLoadingTimer.Elapsed += TimerLoadingElapsed;
        }

        private void WifiNameInit(object sender, RoutedEventArgs e)
        {
            getWifiDevName(ref wifiDevName);
            ConnectWifiName.Text = wifiDevName;
        }

        /// <summary>
        /// Also called directly by Pin_PreviewTextInput with null event args, which this method
        /// never reads.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txtBox = (TextBox)sender;
            if (!string.IsNullOrEmpty(txtBox.Text))
            {
                int num = 0;
                // Text that does not parse as an integer, such as "a", is wiped and the handler
                // stops, so no focus move happens for it.
                if (!int.TryParse(txtBox.Text, out num))
                {
                    txtBox.Text = string.Empty;
                    return;
                }
            }

            // Each box hands focus to the next one; the eighth names itself, so a digit there
            // keeps focus on the last box.
            switch (txtBox.Name)
            {
                case "firstPasswordHo":
                    TextBoxFocusChange(txtBox, secondPasswordHo);
                    break;
                case "secondPasswordHo":
                    TextBoxFocusChange(txtBox, thirdPasswordHo);
                    break;
                case "thirdPasswordHo":
                    TextBoxFocusChange(txtBox, forthPasswordHo);
                    break;
                case "forthPasswordHo":
                    TextBoxFocusChange(txtBox, fifthPasswordHo);
                    break;
                case "fifthPasswordHo":
                    TextBoxFocusChange(txtBox, sixthPasswordHo);
                    break;
                case "sixthPasswordHo":
                    TextBoxFocusChange(txtBox, seventhPasswordHo);
                    break;
                case "seventhPasswordHo":
                    TextBoxFocusChange(txtBox, eighthPasswordHo);
                    break;
                case "eighthPasswordHo":
                    TextBoxFocusChange(txtBox, eighthPasswordHo);
                    break;
                default: break;
            }

            // Runs after every change, clearing included, so the Next state always follows how
            // many boxes are filled.
            NextBtnHo(null, null);
        }

        private void TextBoxFocusChange(TextBox textBox, TextBox nextFocuseTextBox)
        {
            if (!string.IsNullOrEmpty(textBox.Text))
            {
                // One character means a digit was just entered, so focus moves on. Longer text,
                // such as "47", is cut to its last character, "7", so a box never keeps more than
                // one digit. Empty text does nothing.
                if (textBox.Text.Length == 1)
                {
                    PasswordTextBoxFocus(nextFocuseTextBox);
                }
                else
                {
                    textBox.Text = textBox.Text[textBox.Text.Length - 1].ToString();
                }
            }
        }


        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var txtBox = (TextBox)sender;
            // Space is swallowed here before it can reach the box.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Back && (txtBox.CaretIndex > 0 || txtBox.SelectionLength > 0))
            {
                // A Backspace that erases a digit disables Next at once; TextChanged enables it
                // again only after every box is filled. One at the start of a box with nothing
                // selected erases nothing here, so it leaves Next as it is.
                nextBtn.IsEnabled = false;
            }

            // In each box, Backspace in an already empty box clears the previous box and moves
            // there. Left moves back one box and is marked handled so the TextBox does not also
            // act on it, and Right moves forward one box. For example, with boxes 1 to 3 filled
            // and box 4 empty and focused, Backspace empties box 3 and focuses it. The first box
            // has no previous box and the eighth no next, so those branches do nothing.
            switch (txtBox.Name)
            {
                case "firstPasswordHo":
                    if (e.Key == Key.Back && string.IsNullOrEmpty(txtBox.Text))
                    {
                    }
                    else if (e.Key == Key.Left)
                    {
                    }
                    else if (e.Key == Key.Right)
                    {
                        SecondPasswordTextBoxFocus();
                    }

                    break;
                case "secondPasswordHo":
                    if (e.Key == Key.Back && string.IsNullOrEmpty(txtBox.Text))
                    {
                        firstPasswordHo.Text = string.Empty;
                        FirstPasswordTextBoxFocus();
                    }
                    else if (e.Key == Key.Left)
                    {
                        FirstPasswordTextBoxFocus();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Right)
                    {
                        ThirdPasswordTextBoxFocus();
                    }

                    break;
                case "thirdPasswordHo":
                    if (e.Key == Key.Back && string.IsNullOrEmpty(txtBox.Text))
                    {
                        secondPasswordHo.Text = string.Empty;
                        SecondPasswordTextBoxFocus();
                    }
                    else if (e.Key == Key.Left)
                    {
                        SecondPasswordTextBoxFocus();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Right)
                    {
                        ForthPasswordTextBoxFocus();
                    }

                    break;
                case "forthPasswordHo":
                    if (e.Key == Key.Back && string.IsNullOrEmpty(txtBox.Text))
                    {
                        thirdPasswordHo.Text = string.Empty;
                        ThirdPasswordTextBoxFocus();
                    }
                    else if (e.Key == Key.Left)
                    {
                        ThirdPasswordTextBoxFocus();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Right)
                    {
                        FifthPasswordTextBoxFocus();
                    }

                    break;
                case "fifthPasswordHo":
                    if (e.Key == Key.Back && string.IsNullOrEmpty(txtBox.Text))
                    {
                        forthPasswordHo.Text = string.Empty;
                        ForthPasswordTextBoxFocus();
                    }
                    else if (e.Key == Key.Left)
                    {
                        ForthPasswordTextBoxFocus();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Right)
                    {
                        SixthPasswordTextBoxFocus();
                    }

                    break;
                case "sixthPasswordHo":
                    if (e.Key == Key.Back && string.IsNullOrEmpty(txtBox.Text))
                    {
                        fifthPasswordHo.Text = string.Empty;
                        FifthPasswordTextBoxFocus();
                    }
                    else if (e.Key == Key.Left)
                    {
                        FifthPasswordTextBoxFocus();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Right)
                    {
                        SeventhPasswordTextBoxFocus();
                    }

                    break;
                case "seventhPasswordHo":
                    if (e.Key == Key.Back && string.IsNullOrEmpty(txtBox.Text))
                    {
                        sixthPasswordHo.Text = string.Empty;
                        SixthPasswordTextBoxFocus();
                    }
                    else if (e.Key == Key.Left)
                    {
                        SixthPasswordTextBoxFocus();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Right)
                    {
                        EighthPasswordTextBoxFocus();
                    }

                    break;
                case "eighthPasswordHo":
                    if (e.Key == Key.Back && string.IsNullOrEmpty(txtBox.Text))
                    {
                        seventhPasswordHo.Text = string.Empty;
                        SeventhPasswordTextBoxFocus();
                    }
                    else if (e.Key == Key.Left)
                    {
                        SeventhPasswordTextBoxFocus();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Right)
                    {
                    }

                    break;
                default:
                    // Reached only by a TextBox whose name is none of the eight; it only logs.
                    LogTools.LOGGER_ERROR("unknow textBox:" + txtBox.Name);
                    break;
            }
        }

        /// <summary>
        /// Each helper focuses its box and puts the caret after its text, so a following Backspace
        /// can erase the digit and pass the CaretIndex check that disables Next.
        /// </summary>
        private void FirstPasswordTextBoxFocus()
        {
            firstPasswordHo.Focus();
            firstPasswordHo.SelectionStart = firstPasswordHo.Text.Length;
            return;
        }

        private void SecondPasswordTextBoxFocus()
        {
            secondPasswordHo.Focus();
            secondPasswordHo.SelectionStart = secondPasswordHo.Text.Length;
            return;
        }

        private void ThirdPasswordTextBoxFocus()
        {
            thirdPasswordHo.SelectionStart = thirdPasswordHo.Text.Length;
            thirdPasswordHo.Focus();
            return;
        }

        private void ForthPasswordTextBoxFocus()
        {
            forthPasswordHo.Focus();
            forthPasswordHo.SelectionStart = forthPasswordHo.Text.Length;
            return;
        }

        private void FifthPasswordTextBoxFocus()
        {
            fifthPasswordHo.SelectionStart = fifthPasswordHo.Text.Length;
            fifthPasswordHo.Focus();
            return;
        }

        private void SixthPasswordTextBoxFocus()
        {
            sixthPasswordHo.SelectionStart = sixthPasswordHo.Text.Length;
            sixthPasswordHo.Focus();
            return;
        }

        private void SeventhPasswordTextBoxFocus()
        {
            seventhPasswordHo.SelectionStart = seventhPasswordHo.Text.Length;
            seventhPasswordHo.Focus();
            return;
        }

        private void EighthPasswordTextBoxFocus()
        {
            eighthPasswordHo.SelectionStart = eighthPasswordHo.Text.Length;
            eighthPasswordHo.Focus();
            return;
        }

        /// <summary>
        /// Works like the named helpers, for the box that TextBoxFocusChange picks.
        /// </summary>
        private void PasswordTextBoxFocus(TextBox designatedTextBox)
        {
            designatedTextBox.SelectionStart = designatedTextBox.Text.Length;
            designatedTextBox.Focus();
            return;
        }

        /// <summary>
        /// Swaps the check message for the status label and stops visibleTime, which stays off
        /// until something starts it again.
        /// </summary>
        public void ChangeVisibility(object sender, EventArgs e)
        {
            wifiPasswordCheckHo.Visibility = Visibility.Hidden;
            wifiStatusLabelHo.Visibility = Visibility.Visible;
            visibleTime.Stop();
        }

        private void NextBtnHo(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("pincode next step");
            pinCode = string.Empty;
            // Boxes are read in passwordGridHo.Children order, so that order, not the box names,
            // sets the order of digits in pinCode.
            foreach (var child in passwordGridHo.Children)
            {
                if (child is TextBox)
                {
                    TextBox text = (TextBox)child;
                    // The first empty or blank box stops the scan with Next disabled; for example,
                    // boxes "1", "2", "" leave pinCode as "12".
                    if (string.IsNullOrWhiteSpace(text.Text))
                    {
                        nextBtn.IsEnabled = false;
                        return;
                    }
                    pinCode += text.Text;
                }
            }

            nextBtn.IsEnabled = true;
            // Focus moves to Next once every box is filled, so the finished entry can be confirmed
            // from the keyboard.
            nextBtn.Focus();
        }

        private void ConnectService()
        {
            // Runs on the thread started by NextBtn. wifiName is filled through the ref argument,
            // and setWifiCode gets the PIN even when no name comes back.
            getWifiName(ref wifiName);
            setWifiCode(pinCode);
            // With no Wi-Fi name nothing is attempted, and the page is reset as after a failed
            // connection, so the user can go back and pick the network again.
            if (wifiName != string.Empty)
            {
                CommonData.ReportAuthResult(-1); // 连接过程中需要设置为未完成状态
                // No result is read here; the page changes again only when one of the public
                // outcome methods is called.
                CommonData.ConnectService(wifiName, pinCode);
            }
            else
            {
                OldMacConnectFailed("IDS_PC_CLONE_CONNECT_WIFI_FAIL");
            }
        }

        /// <summary>
        /// Fires on a thread-pool thread every 10 ms, so the image change is posted to the
        /// dispatcher; the frame number is captured before the increment, cycling through frames 1
        /// to 72. Ticks can overlap, so the read, increment and wrap are done under a lock.
        /// </summary>
        private void TimerLoadingElapsed(object sender, ElapsedEventArgs e)
        {
            // Each frame number becomes a resource path; for example, index 5 loads
            // loading_24dp_5.png and sets it as the fill.
            Action<int> action = index => // 通过Lambda表达式创建匿名委托
            {
                Uri uri = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp/loading_24dp_" + index.ToString() + ".png");
                connectLoadingHo.Fill = new ImageBrush(new BitmapImage(uri));
            };

            lock (loadingIndexLock)
            {
                this.Dispatcher.BeginInvoke(action, loadingIndex);
                // The value passed in is a copy, so queued frames keep their own number.
                loadingIndex++;

                // After frame 72 the number wraps to 1, so the frames loop until the timer is
                // stopped.
                if (loadingIndex > LOADING_PIC_TOTAL)
                {
                    loadingIndex = 1;
                }
            }
        }

        private void ReturnBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("previous step");
            wifiPasswordCheckHo.Visibility = Visibility.Hidden;

            // Every box is emptied and made editable again before the owner is told to go back.
            foreach (var child in passwordGridHo.Children)
            {
                if (child is TextBox)
                {
                    TextBox text = (TextBox)child;
                    text.Text = string.Empty;
                    //取消输入框只读属性，避免输入时在旧机步骤页点击【上一步】无法上一步
                    text.IsReadOnly = false;
                }
            }

            FirstPasswordTextBoxFocus();
            // When no return handler is set, only the page reset happens.
            signalReturnMessager?.Invoke();
        }

        private void NextBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("nextBtn click");
            wifiPasswordCheckHo.Visibility = Visibility.Hidden;
            wifiStatusLabelHo.Text = Application.Current.FindResource("IDS_PC_CLONE_ON_CONNECT").ToString();
            wifiStatusPanelHo.Visibility = Visibility.Visible;
            connectLoadingHo.Visibility = Visibility.Visible;
            connectLoadingTimer.Start();
            // Both buttons and all boxes are locked before the thread starts, so pinCode cannot be
            // rebuilt and the page cannot be left while ConnectService reads it.
            nextBtn.IsEnabled = false;
            returnBtn.IsEnabled = false;
            foreach (var child in passwordGridHo.Children)
            {
                if (child is TextBox)
                {
                    TextBox text = (TextBox)child;
                    text.IsReadOnly = true;
                }
            }

            // The connection call runs off the UI thread so the page stays responsive.
            // IsBackground lets the process exit without waiting for it.
            Thread thread = new Thread(new ThreadStart(ConnectService));
            thread.IsBackground = true;
            thread.Start();

            return;
        }

        /// <summary>
        /// Called from other threads, so the change is posted with BeginInvoke. It stops the
        /// animation but leaves the buttons and boxes locked.
        /// </summary>
        public void ConnectSuccess()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                wifiStatusLabelHo.Text = Application.Current.FindResource("IDS_PC_CLONE_CONNECT_SUCCESS").ToString();
                connectLoadingHo.Visibility = Visibility.Hidden;
                connectLoadingTimer.Stop();
            }), null);
        }

        /// <summary>
        /// Only the status text changes; the loading animation keeps running.
        /// </summary>
        public void Resuming()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                wifiStatusLabelHo.Text = Application.Current.FindResource("IDS_PC_CLONE_ON_RESUME").ToString();
            }), null);
        }

        /// <summary>
        /// Shows the text for resource key ids on this page and unlocks the page for a new attempt.
        /// ids must be an application resource key, because FindResource throws when the key is
        /// missing. Next stays disabled because the boxes are cleared, and typing every digit again
        /// enables it.
        /// </summary>
        public void OldMacConnectFailed(string ids)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                connectLoadingHo.Visibility = Visibility.Hidden;
                connectLoadingTimer.Stop();
                wifiStatusPanelHo.Visibility = Visibility.Hidden;
                wifiPasswordCheckHo.Text = Application.Current.FindResource(ids).ToString();
                wifiPasswordCheckHo.Visibility = Visibility.Visible;
                returnBtn.IsEnabled = true;
                foreach (var child in passwordGridHo.Children)
                {
                    if (child is TextBox)
                    {
                        TextBox text = (TextBox)child;
                        text.Text = string.Empty;
                        // Runs on each pass of the loop, so focus ends on the first box.
                        FirstPasswordTextBoxFocus();
                        text.IsReadOnly = false;
                    }
                }
            }), null);
        }

        /// <summary>
        /// Unlike OldMacConnectFailed, this hides the on-page message and passes ids to
        /// connectFailMessager. It uses Invoke, so the calling thread waits until the reset and the
        /// callback have run on the UI thread.
        /// </summary>
        public void ConnectFailHo(string ids)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                connectLoadingHo.Visibility = Visibility.Hidden;
                connectLoadingTimer.Stop();
                wifiStatusPanelHo.Visibility = Visibility.Hidden;
                wifiPasswordCheckHo.Visibility = Visibility.Hidden;
                returnBtn.IsEnabled = true;

                foreach (var child in passwordGridHo.Children)
                {
                    if (child is TextBox)
                    {
                        TextBox text = (TextBox)child;
                        text.Text = string.Empty;
                        text.IsReadOnly = false;
                    }
                }

                FirstPasswordTextBoxFocus();
                connectFailMessager?.Invoke(ids);
            }));
        }

        private void Pin_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (txtBox == null)
            {
                return;
            }
            // Only a single ASCII digit passes; longer input or any other character is rejected.
            Regex regex = new Regex(@"^[0-9]{1}$");
            if (!regex.IsMatch(e.Text))
            {
                int num;
                // If the box holds text that is not a number, it is cleared too; a digit already
                // there stays.
                if (!(int.TryParse(txtBox.Text, out num)))
                {
                    txtBox.Text = string.Empty;
                }
                e.Handled = true;
            }
            else
            {
                // For a digit the event is always marked handled, so the TextBox never inserts the
                // text itself. A filled box ignores the new digit, and an empty one gets it
                // written here, followed at once by the move-on logic.
                var isEmpty = string.IsNullOrEmpty(txtBox.Text);
                e.Handled = !isEmpty;

                if (isEmpty)
                {
                    e.Handled = true;
                    txtBox.Text = e.Text;
                    // Null event args do no harm here, since TextBox_TextChanged reads only
                    // sender.
                    TextBox_TextChanged(sender, null);
                }
            }
        }
    }
}
