/*
 * Drives the start page where the user picks whether this machine is the new or the old PC, plus
 * the application's startup and exit around it. The page keeps the chosen role in macType, enables
 * the next button on the first choice, and hands the role to messageSender. On choosing the old
 * role, it checks once for a conflicting running program, on a background thread that calls back
 * to the UI thread. App reads the locale at startup to merge a language dictionary, and on exit
 * uses the static App.macType to pick the teardown sequence.
 */
using PCMigration.Common;
using PCMigration.Model;
using PCMigration.PopWndManager;
using PCMigration.Tools;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace PCMigration
{
    public partial class CloneHomePage : Page
    {
        /// <summary>
        /// Timer period in milliseconds; 10 ms per frame times 72 frames gives one full turn in
        /// about 720 ms at best.
        /// </summary>
        private const int LOADING_ANIMATION_INTERVAL = 10;
        /// <summary>
        /// Frames are numbered 1 to 72 in the image names, so loadingIndex wraps from 73 back to 1.
        /// </summary>
        private const int LOADING_PIC_TOTAL = 72;
        private const int HYPERLINK_INDEX = 0;
        private const int POPUP_STEP_ONE = 1;
        private const int POPUP_STEP_TWO = 2;
        private const int SLEEP_TIME = 1500;
        /// <summary>
        /// Next frame to show; it starts at 1 because frame file names start at 1, and EndLoading
        /// resets it to 1.
        /// </summary>
        private int loadingIndex = 1;
        private string pcCloneUrl = "";
        /// <summary>
        /// Set once the running-program check has been scheduled, so later old-PC selections do not
        /// show the dialog again.
        /// </summary>
        private bool hasCheckApp = false;
        /// <summary>
        /// Callback that the next button invokes with the selected role; when it is null, the
        /// button only logs.
        /// </summary>
        public SignalChangeMainPage messageSender = null;
        /// <summary>
        /// Role picked on this page; NONE means nothing is picked yet, which EnableNextBtn relies
        /// on to act only on the first pick.
        /// </summary>
        private MacType macType = MacType.NONE;
        private System.Timers.Timer timerLoading = new System.Timers.Timer();

        public CloneHomePage()
        {
            this.InitializeComponent();
            this.timerLoading.Interval = LOADING_ANIMATION_INTERVAL;
            this.timerLoading.Elapsed += this.TimerLoadingElapsed;
            // Each bottom button is sized from its label text, the next button and the loading
            // button alike.
            CommonTools.SetMainWinBottomBtnWidth(nextBtn, nextStep.Text, nextStep, 24);
            CommonTools.SetMainWinBottomBtnWidth(loadingPanelBtn, txtBlkForCreateHotspot.Text, txtBlkForCreateHotspot, 24);
        }

        private void TimerLoadingElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Action<int> action = delegate (int index)
            {
                // Pack URI into the application's resources; frame N maps to loading_24dp_N.png,
                // so index 5 gives loading_24dp_5.png.
                Uri uri = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp_blue/loading_24dp_" + index + ".png");
                this.loading.Fill = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(uri));
            };
            // The timer fires on a thread-pool thread, so the brush has to be set through the
            // Dispatcher. The index is passed as an argument, so the increment below cannot change
            // the frame a queued call draws.
            // Ticks can overlap on pool threads, so the index is advanced and wrapped under a lock.
            lock (this.timerLoading)
            {
                this.Dispatcher.BeginInvoke(action, this.loadingIndex);
                this.loadingIndex++;
                if (this.loadingIndex > LOADING_PIC_TOTAL)
                {
                    this.loadingIndex = 1;
                }
            }
        }

        private void NextBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN(string.Format("next step of {0}", this.macType));
            switch (this.macType)
            {
                case MacType.NONE:
                    break;
                case MacType.NEW_PC:
                    this.macType = MacType.NEW_PC;
                    break;
                case MacType.OLD_PC:
                    this.macType = MacType.OLD_PC;
                    break;
            }

            // The role is passed as it stands, including NONE.
            if (this.messageSender != null)
            {
                this.messageSender(this.macType);
            }
        }

        /// <summary>
        /// Swaps the next button for the loading button and starts the frame timer; the next button
        /// is also disabled while hidden.
        /// </summary>
        public void StartLoading()
        {
            this.loadingPanelBtn.Visibility = Visibility.Visible;
            this.nextBtn.Visibility = Visibility.Collapsed;
            this.timerLoading.Start();
            this.nextBtn.IsEnabled = false;
        }

        /// <summary>
        /// Reverses StartLoading; resetting loadingIndex makes the next run begin at frame 1.
        /// </summary>
        public void EndLoading()
        {
            this.loadingPanelBtn.Visibility = Visibility.Collapsed;
            this.nextBtn.Visibility = Visibility.Visible;
            this.timerLoading.Stop();
            this.loadingIndex = 1;
            this.nextBtn.IsEnabled = true;
        }

        private void NewPCBtnClick(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("select new pc.");
            // EnableNextBtn is called before macType is set, because it only acts while macType is
            // still NONE.
            this.EnableNextBtn();
            this.macType = MacType.NEW_PC;
            // The new-PC template names its border borderNewPC while the old-PC template uses
            // Border, so each lookup must use its own name.
            Border newPCBorder = ((sender as Button).Template.FindName("borderNewPC", sender as Button) as Border);
            // The chosen card gets the same accent blue as the enabled next button, and the other
            // card's border is cleared.
            newPCBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0A59F7"));
            Border oldPCBorder = ((this.oldPCBtn.Template.FindName("Border", this.oldPCBtn) as Border));
            oldPCBorder.BorderBrush = null;
            this.clickOldPCImage.Visibility = Visibility.Hidden;
            this.clickNewPCImage.Visibility = Visibility.Visible;
        }

        private void OldPCBtnClick(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("select old pc.");
            this.EnableNextBtn();
            this.macType = MacType.OLD_PC;
            Border oldPCBorder = ((sender as Button).Template.FindName("Border", sender as Button) as Border);
            oldPCBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0A59F7"));
            Border newPCBorder = ((this.newPCBtn.Template.FindName("borderNewPC", this.newPCBtn) as Border));
            newPCBorder.BorderBrush = null;
            this.clickNewPCImage.Visibility = Visibility.Hidden;
            this.clickOldPCImage.Visibility = Visibility.Visible;

            // The check runs at most once per page instance.
            if (this.hasCheckApp)
            {
                return;
            }

            this.hasCheckApp = true;

            Thread checkAppThread;
            // When called from Page_Loaded, e is null, so the thread waits SLEEP_TIME (1.5 s)
            // before the check; a real click checks at once.
            checkAppThread = new Thread(delegate ()
            {
                if (null == e)
                {
                    Thread.Sleep(SLEEP_TIME);
                }
                // Invoke runs the check and its modal dialog on the UI thread, blocking this
                // background thread until the dialog closes.
                this.Dispatcher.Invoke(new Action(() => { CheckOtherProgram(); }));
            });
            // A background thread does not keep the process alive if the app exits while it is
            // waiting.
            checkAppThread.IsBackground = true;
            checkAppThread.Start();
        }

        private void CheckOtherProgram()
        {
            // Unmanaged buffer sized to RunningAppName for the native check to fill; the struct is
            // copied out with PtrToStructure before the buffer is freed.
            int iAppNameLength = Marshal.SizeOf(typeof(RunningAppName));
            IntPtr ptrAppName = IntPtr.Zero;
            ptrAppName = Marshal.AllocHGlobal(iAppNameLength);

            bool isAppRunning = CommonData.CheckAppIsRunning(ptrAppName);
            LogTools.LOGGER_WARN(string.Format("check app running is {0}", isAppRunning));

            RunningAppName runningAppName = Marshal.PtrToStructure<RunningAppName>(ptrAppName);
            Marshal.FreeHGlobal(ptrAppName);

            // appName is a pointer that PtrToStringUni reads as a UTF-16 string for the dialog
            // text.
            string strAppName = new string(Marshal.PtrToStringUni(runningAppName.appName).ToCharArray());

            // Only a running conflict shows a dialog; otherwise the page is left as it is.
            if (isAppRunning)
            {
                PopupMsg msg = default(PopupMsg);
                msg.Title = Application.Current.FindResource("IDS_PC_CLONE_APP_RUNNING_TIPS").ToString();
                // Any {0} in the resource text is filled with the program name.
                msg.Content = string.Format(Application.Current.FindResource("IDS_PC_CLONE_APP_RUNNING_CONTENT").ToString(), strAppName);
                msg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_GOT_IT").ToString();
                PopupDialog dialog = new PopupDialog(Application.Current.MainWindow, msg);
                dialog.ShowDialog();
            }
        }

        private void EnableNextBtn()
        {
            // Enables the next button only on the first selection, while macType is still NONE;
            // later selections leave it as it is.
            if (this.macType == MacType.NONE)
            {
                this.nextBtn.IsEnabled = true;
                this.nextBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0A59F7"));
                this.nextBtn.Opacity = 1;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // When the device check returns false, only the old-PC role is offered: the new-PC
            // card is hidden, the old-PC card is centered, and an old-PC click is simulated with a
            // null event, which the click handler treats as the load-time call. Otherwise both
            // cards start unselected and the next button stays dimmed until a choice is made.
            if (!CommonData.IsGalvorioDevice())
            {
                this.newPCBtn.Visibility = Visibility.Hidden;
                // Left margin that centers the card: a panel width of 600 and a card width of 200
                // give a margin of 200.
                double oldPCLeftMargin = (this.buttonPanel.Width - this.oldPCBtn.Width) / 2;
                this.oldPCBtn.Margin = new Thickness(oldPCLeftMargin, 0, 0, 0);
                this.OldPCBtnClick(this.oldPCBtn, null);
            }
            else
            {
                this.clickOldPCImage.Visibility = Visibility.Hidden;
                Border oldPCBorder = ((this.oldPCBtn.Template.FindName("Border", this.oldPCBtn) as Border));
                oldPCBorder.BorderBrush = null;

                this.clickNewPCImage.Visibility = Visibility.Hidden;
                Border newPCBorder = ((this.newPCBtn.Template.FindName("borderNewPC", this.newPCBtn) as Border));
                newPCBorder.BorderBrush = null;

                // Opacity 0.4 marks the disabled state; EnableNextBtn restores it to 1.
                this.nextBtn.Opacity = 0.4;
                this.nextBtn.IsEnabled = false;
                this.macType = MacType.NONE;
            }

            this.InitTexts();
        }

        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            this.descriptionPopup.IsOpen = true;
        }

        private void InitTexts()
        {
            // Step labels are numbered from the POPUP_STEP constants, so the first instruction
            // shows step 1 and the second shows step 2.
            this.txtBlockForSearch.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_HOW_INSTALL_PCCLONE_FIRST").ToString(), POPUP_STEP_ONE.ToString());

            XmlDocument Configxml = new XmlDocument();
            // The config file sits in the config folder next to the executable; a missing file or
            // malformed XML makes Load throw.
            Configxml.Load(AppDomain.CurrentDomain.BaseDirectory + "config\\hw_pc_app_migration_config.xml");
            XmlNodeList elemList = Configxml.GetElementsByTagName("url");

            foreach (XmlNode node in elemList)
            {
                // The first match wins; if no url element matches, pcCloneUrl stays empty.
                if (node.Attributes["urlName"].Value == "downloadaddr")
                {
                    pcCloneUrl = node.Attributes["urlAddr"].Value;
                    break;
                }
            }

            FormattedText fText = null;
            string str = Application.Current.FindResource("IDS_PC_CLONE_HOW_INSTALL_PCCLONE_SECOND").ToString();
            str = string.Format(str, POPUP_STEP_TWO.ToString(), pcCloneUrl);

            // The second instruction is rendered with a clickable link wired to Hyperlink_Click.
            CommonTools.SetHTMLLanguage(this.txtBlockForDownload, str, this.Hyperlink_Click, 672, out fText);
        }

        public void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = (sender) as Hyperlink;

            // Only hyperlinks that carry a Tag and sit directly in a TextBlock open the download
            // page; anything else returns silently.
            if (null == hyperlink || null == hyperlink.Tag)
            {
                return;
            }

            TextBlock textBlock = hyperlink.Parent as TextBlock;
            if (null == textBlock)
            {
                return;
            }

            int iIndexForJmp = HYPERLINK_INDEX;
            if (textBlock.Name == this.txtBlockForDownload.Name)
            {
                iIndexForJmp = HYPERLINK_INDEX;
            }
            this.SwitchView(iIndexForJmp);
        }

        private void SwitchView(int indexNumber)
        {
            // The URL is handed to explorer.exe under the Windows folder; if that file is absent,
            // the browser path from the registry is used instead.
            string windowFilePath = Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe");
            if (indexNumber == HYPERLINK_INDEX)
            {
                if (File.Exists(windowFilePath))
                {
                    System.Diagnostics.Process.Start(windowFilePath, this.pcCloneUrl);
                }
                else
                {
                    System.Diagnostics.Process.Start(this.DefaultWebBrowserFilePath(), this.pcCloneUrl);
                }
            }
        }

        private string DefaultWebBrowserFilePath()
        {
            // The default value of the http open command holds the browser command line. For a
            // quoted path such as "C:\b\x.exe" -- "%1", trimming the leading quote and cutting at
            // the next quote leaves C:\b\x.exe.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command", false);
            string webBrowserpath = key.GetValue("").ToString();
            if (webBrowserpath.Contains("\""))
            {
                webBrowserpath = webBrowserpath.TrimStart('"');
                webBrowserpath = webBrowserpath.Substring(0, webBrowserpath.IndexOf('"'));
            }
            key.Close();
            return webBrowserpath;
        }
    }
    public partial class App : Application
    {
        /// <summary>
        /// Role that Current_Exit consults to choose the teardown; it starts as NONE, which skips
        /// all network teardown.
        /// </summary>
        public static MacType macType = MacType.NONE;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The location switch is read first: the service started below is often absent, and
            // the exit restores what was read here.
            PCMigration.Tools.CommonTools.GetLocationSwitch();

            // Failures in crash-handler registration or reading the version file are swallowed,
            // so the single-instance check, language setup and exit hook below still run.
            try
            {
                // The version read from the status file tags crash reports; if the file or its
                // version element is missing, the catch below skips crash registration.
                if (CommonData.IsGalvorioDevice())
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "\\config\\AppUpdateStatus.xml");
                    string strVersionClone = xDoc.GetElementsByTagName("version")[0].InnerText;

                    HwDumpFile.DumpReporter.RegisterCrashHandler(true, false, 1, "PCMigration", strVersionClone);
                }
                else
                {
                    // Other devices start a service executable from a fixed path instead of
                    // registering the crash handler.
                    System.Diagnostics.Process.Start("C:\\Program Files\\Galvorio\\Hiview\\HiviewService.exe");
                }
            }
            catch (Exception)
            {

            }

            // Single-instance guard on a named mutex, run before the language is loaded; the
            // startup arguments are passed along.
            PCMigration.Common.SingleInstance.MakeViaMutex("PCCloneMutex", e);
            this.SetLanguage(GetLanguage());
            Application.Current.Exit += new ExitEventHandler(this.Current_Exit);
        }

        /// <summary>
        /// 关闭app时Wifi相关连接释放，例如热点断掉，通知其他端pcclone退出（粗暴退出，因为触发条件限制，app exit则表明不需要进行迁移）
        /// </summary>
        /// <param name="sender">触发源</param>
        /// <param name="e">info</param>
        private void Current_Exit(object sender, ExitEventArgs e)
        {
            LogTools.LOGGER_WARN("Current_Exit start");

            // Restores the location switch value read in OnStartup; this runs on every exit,
            // whatever the role.
            CommonTools.SetLocationSwitchOriginal();

            if (!CommonData.IsGalvorioDevice())
            {
                CommonData.HieventUploadClient();
            }

            // 开启系统自动休眠
            WinApi.StopPreventSystemAutoSleep();

            // With no role chosen, only the logger is stopped, and the network steps are skipped,
            // including reconnecting the original Wi-Fi.
            if (App.macType == MacType.NONE)
            {
                LogTools.StopLogger();
                return;
            }

            if (App.macType == MacType.NEW_PC)
            {
                // The peer is notified before disconnecting, with a 500 ms pause between the two,
                // and the Wi-Fi library is freed last.
                CommonData.NotifyOldPcExit();
                Thread.Sleep(500);
                CommonData.NewMacDisConnect();
                CommonData.FreeWifiLibrary();
            }
            else if (App.macType == MacType.OLD_PC)
            {
                // In the NEW_PC_HMOS clone mode, a pending send is cancelled and the images folder
                // next to the executable is deleted recursively.
                if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
                {
                    CommonData.CancelSendEx();
                    if (System.IO.Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "images"))
                    {
                        System.IO.Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + "images", true);
                    }
                }

                // Old-PC order: notify the peer, wait 500 ms, disconnect, and wait 2 s, then tear
                // down the control channel, the connection and the profile, and finally restart
                // the adapter; the two sleeps add 2.5 s to the exit.
                CommonData.NotifyNewPcExit();
                Thread.Sleep(500);
                CommonData.DisconnectHmos();
                Thread.Sleep(2000);
                CommonData.UnInitControlChannelClient();
                CommonData.OldMacDisConnect();
                CommonData.DeleteProfile();
                // Restart the wireless adapter.
                CommonData.RestartWirelessAdapter(true);
            }
            // Both role branches end by reconnecting the Wi-Fi network used before migration.
            CommonData.ConnectOriginWifi();
            LogTools.LOGGER_WARN("Current_Exit end");
            LogTools.StopLogger();
        }

        #region Language

        private void SetLanguage(string language)
        {
            // en-us becomes en_US, which is supported, while fr-FR becomes fr_FR, which is not in
            // the list, so en_US is used. The code then becomes the dictionary file name, so en_US
            // turns into EN-US.xaml under /Language.
            string filterLanguage = FormatLanguage(language);
            if (!IsSupportLanguage(filterLanguage))
            {
                filterLanguage = "en_US";
            }

            filterLanguage = filterLanguage.Replace('_', '-').ToUpper();
            // The merged dictionary supplies the IDS_ strings that the pages look up with
            // FindResource, so it must be added before those lookups.
            ResourceDictionary dic = App.LoadComponent(new Uri("/Language/" + filterLanguage + ".xaml", UriKind.Relative)) as ResourceDictionary;
            Application.Current.Resources.MergedDictionaries.Add(dic);
        }

        public string FormatLanguage(string language)
        {
            // Normalizes to a lowercase language and an uppercase region: zh-cn becomes ZH_CN,
            // then zh_CN. A value with no separator, such as en, falls back to en_US.
            string str = language.Replace('-', '_').ToUpper();
            int index = str.IndexOf('_');
            if (index < 0)
            {
                return "en_US";
            }

            string lanPre = str.Substring(0, index).ToLower();
            // lanSuf keeps the first separator and everything after it, so sr-Latn-RS becomes
            // SR_LATN_RS and then sr_LATN_RS.
            string lanSuf = str.Substring(index);
            str = lanPre + lanSuf;

            if (str.StartsWith("ar_"))
            {
                // Any Arabic locale falls back to Saudi Arabia.
                str = "ar_SA";
            }

            return str;
        }

        public static bool IsSupportLanguage(string language)
        {
            // Exact, case-sensitive match against three codes, so the input must already be in the
            // form FormatLanguage produces.
            switch (language)
            {
                case "en_US":
                case "zh_CN":
                case "zz_ZX":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Get language setting from Win registry
        /// </summary>
        /// <returns>String value present language type</returns>
        public static string GetLanguage()
        {
            // Stays empty when the International key is missing; LocaleName holds a code like
            // en-US.
            string language = string.Empty;
            Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey regCPLIn = hkcu.OpenSubKey(@"Control Panel\International", true);

            if (regCPLIn != null)
            {
                language = regCPLIn.GetValue("LocaleName")?.ToString();

                regCPLIn.Close();
            }

            hkcu.Close();
            return language;
        }

        #endregion // Language
    }
}
