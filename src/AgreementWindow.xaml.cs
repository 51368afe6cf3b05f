/*
 * Shows the first-run agreement dialog. It has a home page with the declaration and agreement
 * links, and a web-page panel that loads a linked document in an embedded WinForms WebBrowser.
 * Clicking a hyperlink swaps pageHome for pageWebpage, starts the loading-animation timer and
 * navigates; BrowserDocumentCompleted then stops the timer and shows either the page or
 * networkErrorLayout. Agreeing writes the signed agreement versions, the app version and the
 * user-experience choice under the current user's registry key, then closes with DialogResult
 * true. Cancelling closes with false, and Button_Click returns from the web panel to the home
 * page.
 */
using Microsoft.Win32;
using PCMigration.Common;
using System;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Timers;
using PCMigration.Tools;
using System.Xml;

namespace PCMigration
{
    /// <summary>
    /// AgreementWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AgreementWindow : Window
    {
        /// <summary>
        /// Hyperlink Tag values. termsIndex and privacyIndex are compared only for links inside
        /// tbAgreeLink, and userExperienceIndex only for tbUserExperiencePlan, so sharing the value
        /// "0" does not cause a clash.
        /// </summary>
        private const string termsIndex = "0";
        private const string privacyIndex = "1";
        private const string userExperienceIndex = "0";
        /// <summary>
        /// Folder of the executing assembly. It is filled lazily on the first hyperlink click and
        /// used to locate the bundled user-experience plan page.
        /// </summary>
        private string rootDir = string.Empty;
        /// <summary>
        /// Layout widths passed to SetHTMLLanguage for the agreement-link and user-experience text
        /// blocks.
        /// </summary>
        private const int AGREE_LINK_WIDTH = 704;
        private const int USER_LINK_WIDTH = 150;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the tick handler must not
        /// touch controls directly. The timer is disposed when the window closes.
        /// </summary>
        private Timer webbrowserLoading = new Timer();
        /// <summary>
        /// Number of the next loading frame to show; it runs from 1 through LOADING_PIC_TOTAL,
        /// matching the numbered frame image files.
        /// </summary>
        private int loadingIndex = 1;
        private int LOADING_PIC_TOTAL = 72;

        public AgreementWindow()
        {
            InitializeComponent();
            webbrowser.IsWebBrowserContextMenuEnabled = true;
            webbrowser.ScriptErrorsSuppressed = true;
            // Both browser handlers are wired once here, so every later Navigate call from
            // Hyperlink_Click reuses them.
            webbrowser.DocumentCompleted += BrowserDocumentCompleted;
            webbrowser.NewWindow += WebBrowser_NewWindow;
            // A 10 ms interval cycles all 72 frames in about 0.72 s when ticks keep pace. The
            // timer stays idle until a link is clicked.
            webbrowserLoading.Interval = 10;
            webbrowserLoading.Elapsed += LoadingTimer_Tick;
            Closed += (sender, e) => webbrowserLoading.Dispose();

            // Out value required by SetHTMLLanguage; it is not read afterwards.
            FormattedText formatTo = null;

            // Galvorio devices use their own wording of the declaration; every other device uses
            // the default resource.
            string declaration = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_DECLARATION").ToString();
            if (CommonData.IsGalvorioDevice())
            {
                declaration = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_DECLARATION_HW").ToString();
            }
            // The declaration is given null as its click handler, so it is laid out at width 704
            // without being wired to Hyperlink_Click.
            CommonTools.SetHTMLLanguage(tbDeclaration, declaration, null, 704, out formatTo);

            string agreementLink = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_AGREEMENT_LINK").ToString();
            CommonTools.SetHTMLLanguage(tbAgreeLink, agreementLink, Hyperlink_Click, AGREE_LINK_WIDTH, out formatTo);

            if (CommonData.IsGalvorioDevice())
            {
                // The plan panel is hidden on these devices, but its text is still built below.
                userExperiencePlanPanel.Visibility = Visibility.Collapsed;
            }
            string userExperiencePlan = Application.Current.FindResource("IDS_PC_CLONE_USER_EXPERIENCE_PLAN").ToString();
            CommonTools.SetHTMLLanguage(tbUserExperiencePlan, userExperiencePlan, Hyperlink_Click, USER_LINK_WIDTH, out formatTo);
        }
        private void LoadingTimer_Tick(object sender, ElapsedEventArgs e)
        {
            Action<int> elements = (index) =>
            {
                // Frame files are numbered; for example, index 5 loads loading_24dp_5.png.
                Uri imageUriSource = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp/loading_24dp_" + index + ".png");
                loadingPath.Fill = new ImageBrush(new BitmapImage(imageUriSource));
            };
            // Ticks can overlap on pool threads, so the index is advanced and wrapped under a lock.
            lock (webbrowserLoading)
            {
                // BeginInvoke queues the brush change onto the UI thread and passes the current
                // index by value, so the increment that follows does not alter the frame already
                // queued.
                Dispatcher.BeginInvoke(elements, loadingIndex);
                loadingIndex++;
                // After frame 72 is queued the index becomes 73, which wraps back to 1.
                if (loadingIndex > LOADING_PIC_TOTAL)
                {
                    loadingIndex = 1;
                }
            }
        }
        /// <summary>
        /// textblock inline控件中超链接点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Only hyperlinks that carry a Tag are handled. The Tag picks the document, and the
            // parent TextBlock decides which set of indices applies.
            Hyperlink hyperlink = sender as Hyperlink;
            if (hyperlink == null || hyperlink.Tag == null)
            {
                return;
            }

            // The view switches to the web panel before the URL is resolved.
            pageHome.Visibility = Visibility.Hidden;
            pageWebpage.Visibility = Visibility.Visible;

            if (string.IsNullOrEmpty(rootDir))
            {
                rootDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            Uri uriweb = null;
            string index = hyperlink.Tag.ToString();
            // Links are told apart by the name of their containing TextBlock, compared against the
            // two known blocks.
            TextBlock tbParent = hyperlink.Parent as TextBlock;
            if (tbParent == null)
            {
                return;
            }
            if (tbParent.Name == tbAgreeLink.Name)
            {
                // Galvorio devices use the plain link keys; all other devices use the ThreeParty
                // variants.
                if (index == termsIndex)
                {
                    uriweb = new Uri(CommonTools.GetOnlineLink("UserLink"));
                    if (!CommonData.IsGalvorioDevice())
                    {
                        uriweb = new Uri(CommonTools.GetOnlineLink("UserLinkThreeParty"));
                    }
                }
                else if (index == privacyIndex)
                {
                    uriweb = new Uri(CommonTools.GetOnlineLink("PrivacyLink"));
                    if (!CommonData.IsGalvorioDevice())
                    {
                        uriweb = new Uri(CommonTools.GetOnlineLink("PrivacyLinkThreeParty"));
                    }
                }
            }
            else if (tbParent.Name == tbUserExperiencePlan.Name)
            {
                if (index == userExperienceIndex)
                {
                    // The user-experience plan is a local HTML file under the assembly folder, so
                    // it loads without the network.
                    uriweb = new Uri(Path.Combine(rootDir, @"Resource/Doc/uxp/uxp.html"));
                }
            }

            // The loading state stays visible until BrowserDocumentCompleted stops the timer and
            // picks the final layout.
            webbrowserLoading.Start();
            LoadingLayout.Visibility = Visibility.Visible;
            formBrowser.Visibility = Visibility.Hidden;
            networkErrorLayout.Visibility = Visibility.Hidden;
            webbrowser.Navigate(uriweb);
        }

        /// <summary>
        /// 窗口拖动
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only from the top 48-pixel band across the full width. For example,
            // a press at (300, 20) moves the window, while one at (300, 60) does not.
            Point currentPosition = e.MouseDevice.GetPosition(this);
            if (currentPosition.X <= Width && currentPosition.X > 0 && currentPosition.Y <= 48 && currentPosition.Y > 0)
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            }
        }

        /// <summary>
        /// 点击同意进入软件首页处理
        /// </summary>

        private void BtnAgree_Click(object sender, RoutedEventArgs e)
        {
            // The key under HKEY_CURRENT_USER is opened writable but never created here. If it is
            // absent, nothing is written, but the dialog still closes as agreed and the install
            // report is still sent.
            string msSoftWareKey = "SOFTWARE\\PCMigration\\Agreement\\";
            using (RegistryKey hKey = Registry.CurrentUser.OpenSubKey(msSoftWareKey, true))
            {
                if (hKey != null)
                {
                    // All four version settings must exist. If any is missing, the method returns
                    // before writing anything and leaves DialogResult unset, so the window stays
                    // open and no install report is sent.
                    if (ConfigurationManager.AppSettings.Get("PrivacyAgreement") == null ||
                        ConfigurationManager.AppSettings.Get("UserAgreement") == null ||
                        ConfigurationManager.AppSettings.Get("PrivacyAgreementThreeParty") == null ||
                        ConfigurationManager.AppSettings.Get("UserAgreementThreeParty") == null)
                    {
                        return;
                    }
                    string galvorioPrivacyVersion = ConfigurationManager.AppSettings["PrivacyAgreement"];
                    string galvorioUserVersion = ConfigurationManager.AppSettings["UserAgreement"];
                    string threePrivacyVersion = ConfigurationManager.AppSettings["PrivacyAgreementThreeParty"];
                    string threeUserVersion = ConfigurationManager.AppSettings["UserAgreementThreeParty"];
                    // LocalVersion and SignedVersion both receive the privacy version of the
                    // chosen set, and UserVersion receives the terms version.
                    if (CommonData.IsGalvorioDevice())
                    {
                        hKey.SetValue("LocalVersion", galvorioPrivacyVersion);
                        hKey.SetValue("SignedVersion", galvorioPrivacyVersion);
                        hKey.SetValue("UserVersion", galvorioUserVersion);
                    }
                    else
                    {
                        hKey.SetValue("LocalVersion", threePrivacyVersion);
                        hKey.SetValue("SignedVersion", threePrivacyVersion);
                        hKey.SetValue("UserVersion", threeUserVersion);
                    }
                    hKey.SetValue("AgreeFlag", "1");

                    string appVersion = "";
                    // If AppUpdateStatus.xml is missing or malformed, or has no version element, a
                    // warning is logged and AppVersion is written as an empty string.
                    try
                    {
                        XmlDocument appxml = new XmlDocument();
                        appxml.Load(AppDomain.CurrentDomain.BaseDirectory + "\\config\\AppUpdateStatus.xml");
                        appVersion = appxml.GetElementsByTagName("version")[0].InnerText;
                    }
                    catch (Exception)
                    {
                        LogTools.LOGGER_WARN("appVersion load error");
                    }
                    hKey.SetValue("AppVersion", appVersion);
                    CommonTools.SaveAgreementRecords(isAgree: true);

                    // Stores the checkbox state as "1" or "0", even when its panel is collapsed.
                    if (chbUserExperiencePlan.IsChecked.Value)
                    {
                        hKey.SetValue("IsAgreeUserExperiencePlan", "1");
                    }
                    else
                    {
                        hKey.SetValue("IsAgreeUserExperiencePlan", "0");
                    }
                }
            }
            // Runs whenever the settings check passed, including when the registry key was absent.
            CommonData.FirstInstallDataReport();
            this.DialogResult = true;
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Back action from the web panel; the browser keeps the document it last loaded.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            pageHome.Visibility = Visibility.Visible;
            pageWebpage.Visibility = Visibility.Hidden;
        }

        private void BrowserDocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            webbrowserLoading.Stop();
            // A URL containing "res:" marks the browser's built-in error page, so a failed load
            // shows networkErrorLayout instead of the browser.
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
                // Zooming to the window's DPI happens only when a real page was loaded.
                CommonTools.ZoomWebBrowserToDpi(webbrowser, this);
            }
        }

        private void WebBrowser_NewWindow(object sender, CancelEventArgs e)
        {
            // Every pop-up is cancelled. The link text from StatusText is opened in the default
            // browser only when it parses as an absolute http or https URI; anything else is
            // dropped.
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
