/*
 * Shows one online document, chosen by a string index, in an embedded WinForms WebBrowser, with an
 * animated loading image while the page loads. The constructor calls InitWeb, which wires the
 * browser events, resolves the URL for index "0", "1" or "2", and starts navigation.
 * BrowserDocumentCompleted then stops the animation and shows either the page or the network error
 * layout. Pop-up requests are cancelled and sent to the default browser when they target http or
 * https.
 */
using PCMigration.Common;
using PCMigration.Tools;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PCMigration
{
    /// <summary>
    /// WebWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WebWindow : Window
    {
        /// <summary>
        /// Elapsed runs on a thread-pool thread; frames are applied through the Dispatcher. The
        /// timer is disposed when the window closes.
        /// </summary>
        private Timer webbrowserLoading = new Timer();
        private string rootDir = string.Empty;
        private const string termsIndex = "0";
        private const string privacyIndex = "1";
        private const string userExperienceIndex = "0";
        /// <summary>
        /// Next loading frame number, from 1 through LOADING_PIC_TOTAL.
        /// </summary>
        private int loadingIndex = 1;
        private int LOADING_PIC_TOTAL = 72;
        public WebWindow(string index)
        {
            InitializeComponent();

            // The timer is started inside InitWeb, ahead of the Interval and Elapsed assignments
            // just below.
            InitWeb(index);

            webbrowserLoading.Interval = 10;
            webbrowserLoading.Elapsed += LoadingTimer_Tick;
            Closed += (sender, e) => webbrowserLoading.Dispose();
        }
        private void InitWeb(string hyperIndex)
        {
            webbrowser.ScriptErrorsSuppressed = true;
            webbrowser.IsWebBrowserContextMenuEnabled = true;
            webbrowser.DocumentCompleted += BrowserDocumentCompleted;
            webbrowser.NewWindow += WebBrowser_NewWindow;
            if (string.IsNullOrEmpty(rootDir))
            {
                rootDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            
            // Galvorio devices use the plain link keys; others use the ThreeParty variants.
            Uri uriweb = null;
            // Index 0 is the change page, 1 the privacy statement and 2 the user terms;
            // ChangeWindow sends 2 for terms after remapping its link index.
            if (hyperIndex == "0")
            {
                uriweb = new Uri(CommonTools.GetOnlineLink("ChangeLink"));
                if (!CommonData.IsGalvorioDevice())
                {
                    uriweb = new Uri(CommonTools.GetOnlineLink("ChangeLinkThreeParty"));
                }
            }
            else if (hyperIndex == "1")
            {
                uriweb = new Uri(CommonTools.GetOnlineLink("PrivacyLink"));
                if (!CommonData.IsGalvorioDevice())
                {
                    uriweb = new Uri(CommonTools.GetOnlineLink("PrivacyLinkThreeParty"));
                }
            }
            else if (hyperIndex == "2")
            {
                uriweb = new Uri(CommonTools.GetOnlineLink("UserLink"));
                if (!CommonData.IsGalvorioDevice())
                {
                    uriweb = new Uri(CommonTools.GetOnlineLink("UserLinkThreeParty"));
                }
            }

            webbrowserLoading.Start();
            LoadingLayout.Visibility = Visibility.Visible;
            formBrowser.Visibility = Visibility.Hidden;
            networkErrorLayout.Visibility = Visibility.Hidden;
            webbrowser.Navigate(uriweb);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Closed, which disposes the loading timer.
            this.Close();
        }

        /// <summary>
        /// 窗口拖动
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point currentPosition = e.MouseDevice.GetPosition(this);
            if (currentPosition.X <= Width && currentPosition.X > 0 && currentPosition.Y <= 48 && currentPosition.Y > 0)
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            }
        }

        private void LoadingTimer_Tick(object sender, ElapsedEventArgs e)
        {
            Action<int> elements = (index) =>
            {
                // Frame files are numbered; for example, index 72 loads loading_24dp_72.png.
                Uri imageUriSource = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp/loading_24dp_" + index + ".png");
                loadingPath.Fill = new ImageBrush(new BitmapImage(imageUriSource));
            };
            // Ticks can overlap on pool threads, so the index is advanced and wrapped under a lock.
            lock (webbrowserLoading)
            {
                // The index is passed by value to the queued UI update, so the increment that
                // follows cannot change the frame being drawn.
                Dispatcher.BeginInvoke(elements, loadingIndex);
                loadingIndex++;
                if (loadingIndex > LOADING_PIC_TOTAL)
                {
                    loadingIndex = 1;
                }
            }
        }

        private void BrowserDocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            webbrowserLoading.Stop();
            // A "res:" URL is the browser's built-in error page, which is shown when loading
            // fails, so the error layout replaces the browser.
            if (webbrowser.Document.Url.AbsoluteUri.Contains("res:"))
            {
                LoadingLayout.Visibility = Visibility.Hidden;
                formBrowser.Visibility = Visibility.Hidden;
                networkErrorLayout.Visibility = Visibility.Visible;
            }
            else
            {
                LoadingLayout.Visibility = Visibility.Hidden;
                formBrowser.Visibility = Visibility.Visible;
                networkErrorLayout.Visibility = Visibility.Hidden;
                CommonTools.ZoomWebBrowserToDpi(webbrowser, this);
            }
        }

        private void WebBrowser_NewWindow(object sender, CancelEventArgs e)
        {
            // Every pop-up is cancelled. Its StatusText is opened externally only when it is an
            // absolute http or https URI.
            e.Cancel = true;
            string target = ((System.Windows.Forms.WebBrowser)sender).StatusText;
            Uri targetUri;
            if (Uri.TryCreate(target, UriKind.Absolute, out targetUri) &&
                (targetUri.Scheme == Uri.UriSchemeHttp || targetUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(targetUri.AbsoluteUri);
            }
        }
    }
}
