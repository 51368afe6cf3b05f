using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml;
using PCMigration.Common;
using PCMigration.Model;
using PCMigration.PopWndManager;
using PCMigration.Tools;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using System.Timers;
using Application = System.Windows.Application;

namespace PCMigration
{
    /// <summary>
    /// About.xaml 的交互逻辑
    /// </summary>
    public partial class About : Window
    {
        #region 全局变量

        /// <summary>
        /// Page indices kept as strings. SwitchView compares against them and Hyperlink_Click
        /// builds the terms ones from a link tag, so their values must stay in step with both
        /// methods.
        /// </summary>
        private const string openSourceIndex = "0";
        private const string userExperienceIndex = "1";
        private const string termsIndex = "2";
        private const string privacyIndex = "3";
        private const string collectionIndex = "4";
        /// <summary>
        /// Registry subkey under HKEY_CURRENT_USER. It holds both the user-experience consent value
        /// read in SwitchView and the AgreeFlag value cleared when the service is stopped.
        /// </summary>
        private const string regAgreementPath = "SOFTWARE\\PCMigration\\Agreement\\";
        private const int PCCLONE_START_YEAR = 2022;
        private const int PCCLONE_CURRENT_YEAR = 2026;
        /// <summary>
        /// The smaller height is used only on the user-experience page, where the stop and join
        /// buttons are shown; every other page resets to the default height.
        /// </summary>
        private const int BROWSER_USER_HEIGHT = 300;
        private const int BROWSER_DEFAULT_HEIGHT = 332;
        private string rootDir = string.Empty;
        /// <summary>
        /// True only while the user-experience page is current. It switches the stop button between
        /// withdrawing the whole agreement and toggling the plan.
        /// </summary>
        private bool _isUserExperienceClick = false;
        /// <summary>
        /// Mirrors the registry consent: true means the plan is joined and the stop button is
        /// shown.
        /// </summary>
        private bool _isStopService = true;
        System.Timers.Timer webbrowserLoading = new System.Timers.Timer();
        /// <summary>
        /// Next loading frame number. Frames are numbered 1 to LOADING_PIC_TOTAL, and the tick
        /// wraps back to 1 after the last one.
        /// </summary>
        private int loadingIndex = 1;
        private int LOADING_PIC_TOTAL = 72;
        #endregion

        #region 系统函数

        public About()
        {
            // Components must exist before InitTexts, which writes to the named controls and the
            // browser.
            InitializeComponent();
            InitTexts();

            // The timer only gets its interval and handler here; it starts when a page is opened
            // and is released when the window closes.
            webbrowserLoading.Interval = 10;
            webbrowserLoading.Elapsed += LoadingTimer_Tick;
            Closed += (sender, e) => webbrowserLoading.Dispose();
        }
        #endregion

        #region 内部方法

        /// <summary>
        /// 初始化界面的控数据元
        /// </summary>
        private void InitTexts()
        {
            webbrowser.ScriptErrorsSuppressed = true;
            webbrowser.IsWebBrowserContextMenuEnabled = true;
            // DocumentCompleted drives the switch from the loading animation to the page or the
            // error panel. NewWindow keeps popups out of the embedded browser.
            webbrowser.DocumentCompleted += BrowserDocumentCompleted;
            webbrowser.NewWindow += WebBrowser_NewWindow;
            XmlDocument xmldFile = new XmlDocument();
            // The version shown is the inner text of the first version element in
            // config/AppUpdateStatus.xml under the application base directory. A missing file or
            // element makes the constructor throw.
            xmldFile.Load(AppDomain.CurrentDomain.BaseDirectory + "\\config\\AppUpdateStatus.xml");
            string nodeValue = xmldFile.GetElementsByTagName("version")[0].InnerText;
            this.tbVersion.Text = nodeValue;//获取版本号
            string strCopyright = Application.Current.FindResource("IDS_PC_CLONE_MIGRATION_COPYRIGHT_NEW").ToString();
            this.tbCopyright.Text = string.Format(strCopyright, PCCLONE_START_YEAR, PCCLONE_CURRENT_YEAR);
            // The business customer phone text is used only when the device is both Galvorio and
            // of the ToB consumer type; any other combination gets the general text.
            if (CommonData.IsGalvorioDevice() && CommonData.IsConsumerTypeToB())
            {
                this.tbCustomer.Text = Application.Current.FindResource("IDS_SETTING_CUSTOMER_PHONES_TO_BIZ").ToString();
            }
            else
            {
                this.tbCustomer.Text = Application.Current.FindResource("IDS_PC_CLONE_CUSTOMER_PHONES").ToString();
            }

            FormattedText ft = null;
            string strOpenSource = Application.Current.FindResource("IDS_PC_CLONE_OPEN_SOURCE_LICENSE").ToString();
            string strTerms = Application.Current.FindResource("IDS_PC_CLONE_MIGRATION_PRIVACY_TERMS").ToString();
            if (!CommonData.IsGalvorioDevice())
            {
                // Non-Galvorio devices use the other terms text, whose links must follow the same
                // tag order as Hyperlink_Click expects.
                strTerms = Application.Current.FindResource("IDS_PC_CLONE_MIGRATION_PRIVACY_TERMS_OTHER").ToString();
            }
            // Both text blocks are built from resource strings with Hyperlink_Click attached to
            // their links. The formatted text returned through ft is not used afterwards.
            CommonTools.SetHTMLLanguage(tbOpenSource, strOpenSource, Hyperlink_Click, 672, out ft);
            CommonTools.SetHTMLLanguage(tbTerms, strTerms, Hyperlink_Click, 672, out ft);
            tbTerms.TextAlignment = TextAlignment.Center;
        }

        /// <summary>
        /// 切换页面（关于本机 or HTML的加载）
        /// </summary>
        private void SwitchView(string hyperIndex)
        {
            // Each call starts from a clean state: buttons hidden, the user-experience flag
            // cleared and the default height restored. Only the user-experience branch below
            // brings them back.
            pageHome.Visibility = Visibility.Collapsed;
            pageWebpage.Visibility = Visibility.Visible;
            btnStopPlan.Visibility = Visibility.Collapsed;
            btnJoinService.Visibility = Visibility.Collapsed;
            _isUserExperienceClick = false;
            formBrowser.Height = BROWSER_DEFAULT_HEIGHT;

            // The directory of the executing assembly is looked up once and reused for the local
            // document paths.
            if (string.IsNullOrEmpty(rootDir))
            {
                rootDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }

            Uri uri = null;
            // Each branch picks the Galvorio page first and replaces it with the third-party one
            // on other devices. Local documents come from Resource/Doc beside the assembly; terms,
            // privacy and collection come from CommonTools.GetOnlineLink keys.
            if (hyperIndex == openSourceIndex)
            {
                uri = new Uri(System.IO.Path.Combine(rootDir, "Resource/Doc/osl.html"));
                if (!CommonData.IsGalvorioDevice())
                {
                    uri = new Uri(System.IO.Path.Combine(rootDir, "Resource/Doc/thirdparty-osl.html"));
                }
            }
            else if (hyperIndex == termsIndex)
            {
                uri = new Uri(CommonTools.GetOnlineLink("UserLink"));
                if (!CommonData.IsGalvorioDevice())
                {
                    uri = new Uri(CommonTools.GetOnlineLink("UserLinkThreeParty"));
                }
            }
            else if (hyperIndex == privacyIndex)
            {
                uri = new Uri(CommonTools.GetOnlineLink("PrivacyLink"));
                if (!CommonData.IsGalvorioDevice())
                {
                    uri = new Uri(CommonTools.GetOnlineLink("PrivacyLinkThreeParty"));
                }
            }
            else if (hyperIndex == collectionIndex)
            {
                uri = new Uri(CommonTools.GetOnlineLink("Collect"));
                if (!CommonData.IsGalvorioDevice())
                {
                    uri = new Uri(CommonTools.GetOnlineLink("ThreePartyCollect"));
                }                
            }
            else if (hyperIndex == userExperienceIndex)
            {
                uri = new Uri(System.IO.Path.Combine(rootDir, "Resource/Doc/uxp/uxp.html"));
                _isUserExperienceClick = true;
                object registResult = SystemTools.GetRegistryKeyValue(Registry.CurrentUser, "IsAgreeUserExperiencePlan", regAgreementPath);
                // A missing value, or anything other than 1, counts as not joined, so the join
                // button is offered. For example, a stored "0" shows Join and a stored "1" shows
                // Stop.
                if (registResult == null || Convert.ToInt32(registResult) != 1)
                {
                    _isStopService = false;
                    btnStopPlan.Visibility = Visibility.Collapsed;
                    btnJoinService.Visibility = Visibility.Visible;
                }
                else
                {
                    _isStopService = true;
                    btnStopPlan.Visibility = Visibility.Visible;
                    btnJoinService.Visibility = Visibility.Collapsed;
                }
                formBrowser.Height = BROWSER_USER_HEIGHT;
            }
            // The loading image is shown and the browser hidden until BrowserDocumentCompleted
            // stops the timer and picks the final view.
            webbrowserLoading.Start();
            LoadingLayout.Visibility = Visibility.Visible;
            formBrowser.Visibility = Visibility.Collapsed;
            networkErrorLayout.Visibility = Visibility.Collapsed;
            webbrowser.Navigate(uri);
        }

        public void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Links without a tag, or not placed directly in a TextBlock, are ignored.
            Hyperlink link = sender as Hyperlink;
            if (link == null || link.Tag == null)
            {
                return;
            }
            
            TextBlock textBlock = link.Parent as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            string stringRef = string.Empty;
            // The source block is told apart by control name. Every tagged link in the open-source
            // text opens the same page, whatever its tag.
            if (textBlock.Name == tbOpenSource.Name)
            {
                stringRef = openSourceIndex;
            }
            else if (textBlock.Name == tbTerms.Name)
            {
                int iTag;
                if (int.TryParse(link.Tag.ToString(), out iTag))
                {
                    // The tag is offset into the page indices above, one step more on a Galvorio
                    // device. Tag 0 gives "1" (user experience) elsewhere but "2" (terms) on
                    // Galvorio; tag 2 gives "3" (privacy) or "4" (collection). The order of links
                    // in the terms resource must match this.
                    iTag = iTag + 1;
                    if (CommonData.IsGalvorioDevice())
                    {
                        iTag = iTag + 1;   // 满足条件时额外加1序号
                    }
                    stringRef = iTag.ToString();
                }
            }
            SwitchView(stringRef);
        }

        private void LoadingTimer_Tick(object sender, ElapsedEventArgs e)
        {
            // Runs on the UI thread through the dispatcher, because loadingPath is a WPF element
            // and Elapsed is raised on a pool thread. Each frame is loaded by number from the
            // application's packed resources.
            Action<int> action = (index) =>
            {
                Uri uriSource = new Uri("pack://application:,,,/PCMigration;component/" + "Resource/Image/loading_24dp/loading_24dp_" + index.ToString() + ".png");                
                loadingPath.Fill = new ImageBrush( new BitmapImage(uriSource));
            };

            // Ticks can overlap on pool threads, so the index is read, advanced and wrapped under
            // a lock.
            lock (webbrowserLoading)
            {
                // The current index is passed as an argument, so the frame queued is the one read
                // under the lock. At 72 the tick queues frame 72 and then wraps the counter to 1.
                Dispatcher.BeginInvoke(action, loadingIndex);
                loadingIndex++;
                if (loadingIndex > LOADING_PIC_TOTAL)
                {
                    loadingIndex = 1;
                }
            }
        }
        #endregion

        #region 控件响应事件

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only for a press inside the title bar strip: x within (0, Width] and
            // y within (0, titleBar.Height].
            Point point = e.MouseDevice.GetPosition(this);
            if (point.X <= this.Width && point.X > 0 && point.Y <= titleBar.Height && point.Y > 0)
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
        }

        private void BtnStopService_Click(object sender, RoutedEventArgs e)
        {
            // Outside the user-experience page the button withdraws the whole agreement. After
            // confirmation, AgreeFlag is set to "0" if the key exists, the agreement records are
            // saved with false even when it does not, and the application shuts down. Cancelling
            // changes nothing.
            if (!_isUserExperienceClick)
            {
                PopupMsg message = new PopupMsg();
                message.Content = Application.Current.FindResource("IDS_PC_CLONE_STOP_CONTENT").ToString();
                message.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString();
                message.NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_BTN_CANCEL").ToString();
                PopupDialogNoTitle popup = new PopupDialogNoTitle(Application.Current.MainWindow, message, false);                
                var result = popup.ShowDialog();
                if (result.HasValue && result.Value)
                {                    
                    string strKeyName = regAgreementPath;
                    using (RegistryKey m = Registry.CurrentUser.OpenSubKey(strKeyName, true))
                    {
                        if (m != null)
                        {
                            m.SetValue("AgreeFlag", "0");
                        }
                        CommonTools.SaveAgreementRecords(false);  // 删除上传记录文件
                    }
                    Application.Current.Shutdown();
                }
            }
            else // 签署和取消签署用户体验改进计划
            {
                // On the user-experience page, leaving the plan needs confirmation but joining
                // does not. Either way the buttons and the registry value are switched together,
                // so they match what SwitchView reads next time.
                if (_isStopService)
                {
                    PopupMsg message = new PopupMsg();
                    message.Content = Application.Current.FindResource("IDS_PC_CLONE_STOP_PLAN_CONTENT").ToString();
                    message.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString();
                    message.NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_BTN_CANCEL").ToString();
                    PopupDialogNoTitle popup = new PopupDialogNoTitle(Application.Current.MainWindow, message, false);                    
                    var result = popup.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        _isStopService = false;
                        btnStopPlan.Visibility = Visibility.Collapsed;
                        btnJoinService.Visibility = Visibility.Visible;
                        SystemTools.SetRegistryKey(Registry.CurrentUser, "IsAgreeUserExperiencePlan", "0", RegistryValueKind.String, regAgreementPath);
                    }
                }
                else
                {
                    _isStopService = true;
                    btnStopPlan.Visibility = Visibility.Visible;
                    btnJoinService.Visibility = Visibility.Collapsed;
                    SystemTools.SetRegistryKey(Registry.CurrentUser, "IsAgreeUserExperiencePlan", "1", RegistryValueKind.String, regAgreementPath);
                }
            }
        }

        /// <summary>
        /// 返回按钮，返回关于本机界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only the panels and the flag are switched back; the browser keeps its last page
            // until the next SwitchView navigates.
            _isUserExperienceClick = false;
            pageHome.Visibility = Visibility.Visible;
            pageWebpage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 加载完成后，将页面转换格式显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Stopping first keeps further ticks from changing the image once a result is shown.
            webbrowserLoading.Stop();
            // A res: address marks the browser's own error page, so a failed load shows the
            // network error panel instead of the page.
            if (webbrowser.Document.Url.AbsoluteUri.Contains("res:"))
            {
                LoadingLayout.Visibility = Visibility.Collapsed;
                formBrowser.Visibility = Visibility.Collapsed;
                networkErrorLayout.Visibility = Visibility.Visible;
            }
            else
            {
                LoadingLayout.Visibility = Visibility.Collapsed;
                formBrowser.Visibility = Visibility.Visible;
                networkErrorLayout.Visibility = Visibility.Collapsed;
                // Both osl.html and thirdparty-osl.html match this test, so only the other pages
                // are zoomed to the window's DPI.
                if (!webbrowser.Document.Url.AbsoluteUri.Contains("osl.html"))  //开源证书不需要显示滚动条
                {
                    CommonTools.ZoomWebBrowserToDpi(webbrowser, this);  //https://learn.microsoft.com/zh-cn/dotnet/api/system.windows.forms.webbrowser?view=windowsdesktop-6.0#remarks
                }
            }
        }
        
        private void WebBrowser_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // No popup window is ever opened in the browser. The event arguments carry no address,
            // so the link shown in StatusText is used instead. It is handed to Process.Start only
            // when it parses as an absolute http or https URI.
            e.Cancel = true;
            Uri target;
            string statusText = ((System.Windows.Forms.WebBrowser)sender).StatusText;
            if (Uri.TryCreate(statusText, UriKind.Absolute, out target)
                && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(target.AbsoluteUri);
            }
        }
        #endregion
    }
}
