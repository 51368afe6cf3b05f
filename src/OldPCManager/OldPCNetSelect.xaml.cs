/*
 * Runs a WPF page where the user picks a network found by a scan and then moves on to the next
 * step. The search spinner starts in the constructor and keeps running until InitWiFiTable
 * delivers a non-empty list or the no-network view appears. Each list entry becomes an absolutely
 * positioned button on a canvas, and when there are more than three entries the arrow buttons
 * slide them by one button width. Clicking a button records its SSID in wifiName and passes it out
 * through the setWifiName and setWifiDevName delegates. Next then connects in the background or
 * raises signalNextWifiPwdApplyMsg, depending on the number encoded in the button's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;

using Microsoft.Win32;

using PCMigration.Common;
using PCMigration.PopWndManager;
using PCMigration.Tools;
using Path = System.Windows.Shapes.Path;
using System.Diagnostics;

namespace PCMigration.OldPCManager
{
    /// <summary>
    /// OldPCNetSelect.xaml 的交互逻辑
    /// </summary>
    public partial class OldPCNetSelect : Page
    {
        /// <summary>
        /// Milliseconds between spinner frames for both timers; at this rate one pass over all
        /// frames lasts about 0.72 s nominally.
        /// </summary>
        private const int LOADING_ANIMATION_INTERVAL = 10;

        /// <summary>
        /// Number of spinner frames. The images are numbered 1 to 72, and loadingIndex wraps back
        /// to 1 after the last one.
        /// </summary>
        private const int LOADING_PIC_TOTAL = 72;

        /// <summary>
        /// Full passes of the search spinner after which an empty scan result brings up the
        /// no-network view.
        /// </summary>
        private const int MAX_SEARCH_LOADING_CYCLES = 20;

        /// <summary>
        /// Milliseconds to wait before the only listed network is selected automatically.
        /// </summary>
        private const int SYNC_WAITING_TIME = 100;

        private const int NEW_PC_COUNT = 1;

        /// <summary>
        /// The index SwitchView handles; it opens the download address.
        /// </summary>
        private const int HYPERLINK_INDEX = 0; 

        /// <summary>
        /// Extra bubble height used when the language is Chinese.
        /// </summary>
        private const int BUBBLE_HEIGHT = 50;

        /// <summary>
        /// Extra bubble height used for every other language.
        /// </summary>
        private const int BUBBLE_HEIGHT_EN = 120;

        /// <summary>
        /// Number of buttons the scroll logic treats as visible at once; the arrows appear only
        /// when the list is longer.
        /// </summary>
        private const int maxBtnCount = 3;

        private const int RESTART_SEARCH_TIME_INTERVAL = 3000;

        /// <summary>
        /// Next spinner frame, counted from 1; both the search spinner and the next-step spinner
        /// use it.
        /// </summary>
        int loadingIndex = 1;

        /// <summary>
        /// Both spinners' timers tick on pool threads and can overlap; each advances loadingIndex
        /// (and cycle) under this lock.
        /// </summary>
        private object loadingIndexLock = new object();

        /// <summary>
        /// Index of the first visible button while scrolling, from 0 to netSelectList.Count - 3. It
        /// is static, so every instance of this page shares it.
        /// </summary>
        private static int leftBtnIndex = 0;
        
        /// <summary>
        /// Completed passes of the search spinner since the last LoadingWifiVisibility;
        /// InitUpdateNetTable compares it with MAX_SEARCH_LOADING_CYCLES.
        /// </summary>
        private int cycle = 0;

        /// <summary>
        /// Download address read from the config file; it is also the format argument of the FAQ
        /// text.
        /// </summary>
        private string pcCloneUrl = "";

        /// <summary>
        /// SSID of the selected network, or empty when none is selected; it is compared with each
        /// button's Tag.
        /// </summary>
        private string wifiName = "";
        
        private string wifiDevName = "";

        /// <summary>
        /// Entries of (SSID, device name, number). The number ends up in a button name and later in
        /// newPcPlat.
        /// </summary>
        private List<Tuple<string, string, int>> netSelectList = new List<Tuple<string, string, int>>();
        
        /// <summary>
        /// Set from the last character of the clicked button's name. A value of 0 makes Next
        /// connect directly; any other value raises signalNextWifiPwdApplyMsg.
        /// </summary>
        public int newPcPlat = 0;

        DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Canvas.Left at which CreateButton places the next button; it is reset to 0 before each
        /// rebuild.
        /// </summary>
        double distance = 0;

        /// <summary>
        /// Drives the search spinner. Elapsed runs on a thread-pool thread, so each frame is posted
        /// to the dispatcher.
        /// </summary>
        private System.Timers.Timer timerLoading = new System.Timers.Timer();

        /// <summary>
        /// Drives the spinner shown while the next step is prepared; StartNextLoading starts it and
        /// EndNextLoading stops it.
        /// </summary>
        private System.Timers.Timer nextLoading = new System.Timers.Timer();

        /// <summary>
        /// NextBtn calls DeleteThread on this without a null check, so SetOldPCGetDevice must be
        /// called before Next is clicked.
        /// </summary>
        private OldPCGetDevice oldPCGetDevice = null;

        /// <summary>
        /// Raised by ReturnBtn when set.
        /// </summary>
        public ReturnCloneHomeProSignal signalReturnMessager = null;

        /// <summary>
        /// ConnectService goes ahead only when this is set.
        /// </summary>
        public NextNetworkApplySignal signalNextNetWorkApplyMsg = null;

        /// <summary>
        /// Raised by NextBtn for a non-zero newPcPlat, when set.
        /// </summary>
        public NextWifiPwdApplySignal signalNextWifiPwdApplyMsg = null;

        /// <summary>
        /// ResearchBtn and ReResearch call this without a null check, so it must be set before a
        /// new search starts.
        /// </summary>
        public ClearSelectedList clearSelectedList = null;

        /// <summary>
        /// This and setWifiDevName are called without a null check each time a button gets the
        /// selected style, so both must be set before any network can be selected.
        /// </summary>
        public SetWifiName setWifiName = null;

        public SetWifiDevName setWifiDevName = null;

        /// <summary>
        /// The page opens in the searching state because the search spinner starts here; the
        /// next-step timer is only configured.
        /// </summary>
        public OldPCNetSelect()
        {
            InitializeComponent();

            timerLoading.Interval = LOADING_ANIMATION_INTERVAL;
            timerLoading.Elapsed += TimerLoadingElapsed;
            LoadingWifiVisibility();
            LoadingWifiButton();

            nextLoading.Interval = LOADING_ANIMATION_INTERVAL;
            nextLoading.Elapsed += NextLoadingElapsed;

            // Reads the config file from disk, so a missing file makes construction throw.
            InitTexts();
        }

        /// <summary>
        /// Opens the description popup, whose vertical offset SetBubblebox sets.
        /// </summary>
        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            descriptionPopup.IsOpen = true;
        }

        private void InitTexts()
        {          
            XmlDocument doc = new XmlDocument();
            doc.Load(AppDomain.CurrentDomain.BaseDirectory + "config\\hw_pc_app_migration_config.xml");
            // Takes urlAddr from the first url element whose urlName is downloadaddr; if none
            // matches, pcCloneUrl stays empty. Every url element up to the match must carry a
            // urlName attribute, or the lookup throws.
            XmlNodeList nodeList = doc.GetElementsByTagName("url");

            foreach (XmlNode node in nodeList)
            {
                if (node.Attributes["urlName"].Value == "downloadaddr")
                {
                    pcCloneUrl = node.Attributes["urlAddr"].Value;
                    break;
                }
            }

            FormattedText formattedOldPC = null;
            // The resource text is a format string whose {0} receives the download address before
            // the hyperlink inlines are built with Hyperlink_Click as the handler.
            string faqContentSecond = Application.Current.FindResource("IDS_PC_CLONE_CHECK_VERSION_FAQ").ToString();
            faqContentSecond = string.Format(faqContentSecond, pcCloneUrl);
            CommonTools.SetHTMLLanguage(this.txtBlockCheckVersion, faqContentSecond, Hyperlink_Click, 672, out formattedOldPC);
            this.txtBlockCheckVersion.Inlines.Add(new LineBreak());
            this.txtBlockCheckVersion.Inlines.Add(Application.Current.FindResource("IDS_PC_CLONE_CHECK_VERSION_FAQ_SECOND").ToString());

            // Non-Chinese text gets a taller bubble: 120 extra units instead of 50.
            if (LanguageHelper.IsLanguageChinese())
            {
                SetBubblebox(BUBBLE_HEIGHT);
            }
            else
            {
                SetBubblebox(BUBBLE_HEIGHT_EN);
            }
        }

        /// <summary>
        /// Hyperlink的点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            //把sender赋给Hyperlink
            if (!(sender is Hyperlink hyperlink) || hyperlink.Tag == null)
            {
                return;
            }
            
            //拿到Hyperlink的父级TextBlock的Name
            TextBlock firstTextBlock = hyperlink.Parent as TextBlock;
            if (firstTextBlock == null)
            {
                return;
            }
            // indexNumber starts at 0, the same value as HYPERLINK_INDEX. So any hyperlink with a
            // Tag and a TextBlock parent ends in SwitchView(0), whatever the parent's name is.
            int indexNumber = 0;

            // 根据父级TextBlock的名称识别Hyperlink
            if (firstTextBlock.Name == txtBlockCheckVersion.Name)
            {
                indexNumber = HYPERLINK_INDEX;
            }
            SwitchView(indexNumber);
        }

        // 根据indexNumber给对应链接指定url
        private void SwitchView(int indexNumber)
        {
            // The address is handed to explorer.exe under the Windows directory when that file
            // exists; only otherwise is the browser found in the registry started.
            string path = System.IO.Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe");

            if (indexNumber == HYPERLINK_INDEX)
            {
                if (File.Exists(path))
                {
                    System.Diagnostics.Process.Start(path, pcCloneUrl);
                }
                else
                {
                    System.Diagnostics.Process.Start(DefaultWebBrowserFilePath(), pcCloneUrl);
                }
            }
        }

        /// <summary>
        /// 获取系统默认浏览器路径
        /// </summary>
        /// <returns></returns>
        private string DefaultWebBrowserFilePath()
        {
            // Reads the default value of HKCR\http\shell\open\command. A quoted command such as
            // "C:\b\b.exe" -x "%1" yields C:\b\b.exe: the leading quote is trimmed and the text up
            // to the next quote is kept. An unquoted command is returned whole, arguments
            // included, and a missing key makes this throw.
            RegistryKey reg = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command", false);
            string temp = reg.GetValue("").ToString();
            if (temp.Contains("\""))
            {
                temp = temp.TrimStart('"');
                temp = temp.Substring(0, temp.IndexOf('"'));
            }
            reg.Close();
            return temp;
        }

        public void StartNextLoading()
        {
            // Shows the blue spinner in place of the next-step content and disables every control
            // that could start another action while the next step is prepared.
            loadingPanel.Visibility = Visibility.Visible;
            nextStep.Visibility = Visibility.Hidden;
            nextLoading.Start();
            hasSelectWifi.IsEnabled = false;
            nextBtn.IsEnabled = false;
            returnBtn.IsEnabled = false;
            researchBtn.IsEnabled = false;
        }

        public void EndNextLoading()
        {
            // Reverses StartNextLoading and resets loadingIndex so the next spinner run begins at
            // frame 1.
            loadingPanel.Visibility = Visibility.Hidden;
            nextStep.Visibility = Visibility.Visible;
            nextLoading.Stop();
            hasSelectWifi.IsEnabled = true;
            loadingIndex = 1;
            nextBtn.IsEnabled = true;
            returnBtn.IsEnabled = true;
            researchBtn.IsEnabled = true;
        }

        /// <summary>
        /// 设置OldPCGetDevice
        /// </summary>
        /// <param name="oldPCGetDevice"></param>
        public void SetOldPCGetDevice(OldPCGetDevice oldPCGetDevice)
        {
            this.oldPCGetDevice = oldPCGetDevice;
        }

        /// <summary>
        /// The argument is assigned straight to IsEnabled, so true enables the return button.
        /// </summary>
        public void SetReturnBtnDisable(bool enable)
        {
            returnBtn.IsEnabled = enable;
        }

        #region 动画

        /// <summary>
        /// 搜索界面动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerLoadingElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The frame is drawn on the UI thread through BeginInvoke, because Elapsed runs on a
            // pool thread and pathLoading belongs to the dispatcher.
            Action<int> action = (int index) =>
            {
                Uri resourceLocater = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp/loading_24dp_" + index.ToString() + ".png");
                pathLoading.Fill = new ImageBrush(new BitmapImage(resourceLocater));
            };

            lock (loadingIndexLock)
            {
                // The index is passed by value, so the posted frame is the one read under the lock
                // even if later ticks advance loadingIndex first. Each wrap past the last frame
                // counts one cycle, which InitUpdateNetTable uses to end an empty search.
                this.Dispatcher.BeginInvoke(action, loadingIndex);

                loadingIndex++;
                if (loadingIndex > LOADING_PIC_TOTAL)
                {
                    loadingIndex = 1;
                    cycle++;
                }
            }
        }

        /// <summary>
        /// 加载界面动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextLoadingElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Action<int> action = (int index) =>
            {
                // Uses the same frame sequence as the search spinner, taken from the blue image
                // set; this spinner counts no cycles.
                Uri resourceLocater = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp_blue/loading_24dp_" + index.ToString() + ".png");
                loading.Fill = new ImageBrush(new BitmapImage(resourceLocater));
            };

            lock (loadingIndexLock)
            {
                this.Dispatcher.BeginInvoke(action, loadingIndex);
                loadingIndex++;
                if (loadingIndex > LOADING_PIC_TOTAL)
                {
                    loadingIndex = 1;
                }
            }
        }
        #endregion

        #region 按钮
        /// <summary>
        /// Adds one button at distance and then advances distance by one button width of 216. With
        /// one entry the button sits at 216, and with two entries the buttons sit at 72 and 360,
        /// because 72 is added before each of them. Otherwise buttons sit at 0, 216, 432 and so on.
        /// The count includes entries with an empty SSID, which get no button.
        /// </summary>
        private Button CreateButton(string name, string content, string devName)
        {
            // Runs once per button, so the arrow state is recomputed from netSelectList each time;
            // during a rebuild leftBtnIndex is already 0.
            ControlLeftRightArrowVisibility();
            Button btn = new Button();
            btn.Name = name;
            btn.SetResourceReference(FrameworkElement.StyleProperty, "BtnInfoStyle");
            btn.MouseEnter += EnterButton;
            btn.MouseLeave += LeaveButton;
            btn.Click += NetBtnClick;
            btn.Tag = content;
            btn.Content = devName;
            btn.Loaded += BtnLoaded;

            canvasShow.Children.Add(btn);
            // Registering the name in the canvas name scope lets InitUpdateNetTable unregister it
            // later; a duplicate name throws here.
            canvasShow.RegisterName(name, btn);

            if (netSelectList.Count == 1)
            {
                distance += preSize;
            }
            else if (netSelectList.Count == 2)
            {
                distance += 72;
            }
            btn.SetValue(Canvas.LeftProperty, distance);
            distance += preSize;
            return btn;
        }

        private void EnterButton(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
            {
                return;
            }
            Button currentButton = (Button)sender;
            Border border = (Border)currentButton.Template.FindName("border", currentButton);
            if (border == null)
            {
                return;
            }
            // A button whose border is the selected blue keeps it. Any other border darkens to 12%
            // black while hovered, and LeaveButton restores it to 10%; the brush is cast to
            // SolidColorBrush.
            var BtnClickColor = (Color)ColorConverter.ConvertFromString("#254FF7");
            if (border.BorderBrush != null && !((SolidColorBrush)border.BorderBrush).Color.Equals(BtnClickColor))
            {
                Color borderColor = Color.FromScRgb(0.12f, 0, 0, 0);
                border.BorderBrush = new SolidColorBrush(borderColor);
            }
        }

        /// <summary>
        /// 鼠标指针离开按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeaveButton(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
            {
                return;
            }
            Button currentButton = (Button)sender;
            Border border = (Border)currentButton.Template.FindName("border", currentButton);
            if (border == null)
            {
                return;
            }
            Color BtnClickColor = (Color)ColorConverter.ConvertFromString("#254FF7");
            Color BtnNotClickColor = Color.FromScRgb(0.1f, 0, 0, 0);
            if (border.BorderBrush != null && !((SolidColorBrush)border.BorderBrush).Color.Equals(BtnClickColor))
            {
                border.BorderBrush = new SolidColorBrush(BtnNotClickColor);
            }
        }

        /// <summary>
        /// wifi选择的回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetBtnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
            {
                return;
            }
            // Every button is reset to the unselected look first, so at most one stays selected
            // after the click.
            foreach (UIElement widget in canvasShow.Children)
            {
                if (widget is Button)
                    ChangeButtonNoCheckStyle((Button)widget);
            }
            Button currentButton = (Button)sender;

            string name = currentButton.Name;
            // The name ends in "_" plus the entry's number, and only its last character is parsed:
            // a name ending in _1 gives 1.
            newPcPlat = int.Parse(name.Substring(name.Length - 1));
            // 已经选择网络，在点击取消网络
            if (wifiName == currentButton.Tag.ToString())
            {
                // Clicking the selected network deselects it. The loop above has already removed
                // its selected look, and the research button replaces Next.
                LogTools.LOGGER_DEBUG("unselect wifi:" + wifiName);
                wifiName = "";
                NoCheckWifiButton();
            }
            // 替换选中的网络
            else
            {
                // Selecting another network swaps the research button for Next, and
                // ChangeButtonCheckStyle records the SSID.
                CheckWifiButton();
                ChangeButtonCheckStyle(currentButton);
            }
        }

        private void ChangeButtonNoCheckStyle(Button button)
        {
            Image image = (Image)button.Template.FindName("clickImage", button);
            // An empty BitmapImage clears the corner tag image.
            image.Source = new BitmapImage();
            Border border = (Border)button.Template.FindName("border", button);
            Color borderColor = Color.FromScRgb(0.1f, 0, 0, 0);
            border.BorderBrush = new SolidColorBrush(borderColor);
        }

        private void ChangeButtonCheckStyle(Button button)
        {
            // Besides styling the button, this records the selection and reports it through both
            // delegates; BtnLoaded calls it again after a rebuild.
            wifiName = button.Tag.ToString();
            wifiDevName = button.Content.ToString();
            setWifiName(wifiName);
            setWifiDevName(wifiDevName);
            LogTools.LOGGER_DEBUG("select wifi:" + wifiName);

            Image image = (Image)button.Template.FindName("clickImage", button);
            var uri = new Uri("/Resource/Image/normal/bgTopRight/bg_tag1.5x.png", UriKind.Relative);
            image.Source = new BitmapImage(uri);

            Border border = (Border)button.Template.FindName("border", button); 
            border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#254FF7"));
        }
        #endregion

        #region 界面切换
        /// <summary>
        /// The searching layout: research visible, Next hidden, the same as after a deselection.
        /// </summary>
        private void LoadingWifiButton()
        {
            researchBtn.Visibility = Visibility.Visible;
            nextBtn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 选择netWifi之后按钮可见
        /// </summary>
        private void CheckWifiButton()
        {
            researchBtn.Visibility = Visibility.Hidden;
            nextBtn.Visibility = Visibility.Visible;
        }

        private void NoCheckWifiButton()
        {
            researchBtn.Visibility = Visibility.Visible;
            nextBtn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 搜索的时候页面加载
        /// </summary>
        private void LoadingWifiVisibility()
        {
            // cycle is reset after the timer starts. Research stays disabled until
            // InitUpdateNetTable re-enables it, either with a non-empty list or with the
            // no-network view.
            timerLoading.Start();
            cycle = 0;
            loadingWifi.Visibility = Visibility.Visible;
            hasSelectWifi.Visibility = Visibility.Hidden;
            noSelectWifi.Visibility = Visibility.Hidden;
            topLabel.Visibility = Visibility.Visible;
            researchBtn.IsEnabled = false;
        }

        /// <summary>
        /// 找到wifi之后加载
        /// </summary>
        private void HasSelectWifiVisibility()
        {
            // Shown when a non-empty list arrives.
            hasSelectWifi.Visibility = Visibility.Visible;
            loadingWifi.Visibility = Visibility.Hidden;
            noSelectWifi.Visibility = Visibility.Hidden;
            topLabel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 20秒时间uc还没有找到wifi，提示未找到wifi
        /// </summary>
        private void NoSelectWifiVisibility()
        {
            // Hides the top label as well as the list and the spinner.
            noSelectWifi.Visibility = Visibility.Visible;
            loadingWifi.Visibility = Visibility.Hidden;
            hasSelectWifi.Visibility = Visibility.Hidden;
            topLabel.Visibility = Visibility.Hidden;
        }
        #endregion

        /// <summary>
        /// 点击重新搜索回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResearchBtn(object sender, RoutedEventArgs e)
        {
            // Unlike ReResearch, this keeps wifiName; BtnLoaded clears it later if the SSID is
            // missing from the next list. CommonData.ResetWifi runs on a background thread, not on
            // the UI thread.
            LogTools.LOGGER_WARN("search for hotspots again.");
            loadingIndex = 1;
            LoadingWifiVisibility();
            LoadingWifiButton();
            researchBtn.IsEnabled = false;
            clearSelectedList();
            Thread resetWifiThread = new Thread(() =>
            {
                CommonData.ResetWifi();
            });
            resetWifiThread.IsBackground = true;
            resetWifiThread.Start();
        }

        public void ReResearch()
        {
            // Restarts the searching state and drops the current selection, but does not call
            // CommonData.ResetWifi.
            LogTools.LOGGER_WARN("re search for hotspots again.");
            loadingIndex = 1;
            LoadingWifiVisibility();
            LoadingWifiButton();
            clearSelectedList();
            wifiName = "";
        }

        /// <summary>
        /// 点击下一步的回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("wifi next step");
            oldPCGetDevice.DeleteThread();
            StartNextLoading();
            // newPcPlat comes from the last clicked button: 0 connects on a background thread, and
            // any other value moves to the password step. The spinner started above runs until
            // EndNextLoading is called.
            if (newPcPlat == 0)
            {
                Thread connectServiceThread = new Thread(ConnectService);
                connectServiceThread.IsBackground = true;
                connectServiceThread.Start();
            }
            else
            {
                SwitchToWifiPwdApply();
            }
        }

        private void SwitchToWifiPwdApply()
        {
            if (signalNextWifiPwdApplyMsg != null)
            {
                signalNextWifiPwdApplyMsg();
            }
        }
        private void ConnectService()
        {
            if (signalNextNetWorkApplyMsg != null)
            {
                // Connects only when a network is selected; the SSID is passed as both arguments.
                if (wifiName != "")
                {
                    CommonData.ConnectService(wifiName, wifiName);
                }
            }
        }

        /// <summary>
        /// 更新界面
        /// </summary>
        /// <param name="netList">wifi名称列表</param>
        public void InitWiFiTable(List<Tuple<string, string, int>> netList)
        {
            // A copy is kept: the scan thread clears and refills the caller's list.
            netSelectList = new List<Tuple<string, string, int>>(netList);
            // Rebuilds the buttons at once; this touches WPF controls, so the call must come on
            // the UI thread.
            InitUpdateNetTable();
        }

        /// <summary>
        /// 点击返回上一步的回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReturnBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("previous step");
            if (signalReturnMessager != null)
            {
                signalReturnMessager();
            }
        }

        /// <summary>
        /// Rebuilds the canvas from netSelectList and then takes one of three outcomes: keep
        /// searching, show the no-network view, or show the list and stop the search spinner.
        /// </summary>
        private void InitUpdateNetTable()
        {
            // The old buttons' names leave the name scope with them.
            foreach (UIElement widget in canvasShow.Children)
            {
                if (widget is Button)
                    canvasShow.UnregisterName(((Button)widget).Name);
            }
            canvasShow.Children.Clear();
            // A rebuild always starts scrolled to the first button, at position 0.
            leftBtnIndex = 0;
            distance = 0;
            Button onlyOneBtn = null;
            // onlyOneBtn ends up holding the last button created.
            for (int i = 0; i < netSelectList.Count(); i++)
            {
                Tuple<string, string, int> item = netSelectList[i];
                // Entries with an empty SSID get no button but still count in netSelectList.
                if (item.Item1 == "")
                {
                    continue;
                }
                string ssid = item.Item1;
                string ssidDevName = item.Item2;
                int number = item.Item3;
                // A fresh GUID keeps each name unique, as RegisterName throws on a duplicate and
                // two entries can share a number. The trailing "_" + number is what NetBtnClick
                // later reads back.
                string netWifiName = "netWifiName_" + Guid.NewGuid().ToString("N") + "_" + number;
                onlyOneBtn = CreateButton(netWifiName, ssid, ssidDevName);
            }

            if (netSelectList.Count() == 0)
            {
                // With an empty list the spinner keeps running. The "no network" view appears only
                // once the loading panel is no longer shown, or after 20 full spinner cycles.
                if (loadingWifi.Visibility != Visibility.Visible ||
                    cycle >= MAX_SEARCH_LOADING_CYCLES)
                {
                    wifiName = "";
                    NoCheckWifiButton();
                    NoSelectWifiVisibility();
                    returnBtn.IsEnabled = true;
                    researchBtn.IsEnabled = true;
                }
            }
            else
            {
                // A non-empty list ends the search: the spinner stops, and return and research are
                // enabled again.
                HasSelectWifiVisibility();
                timerLoading.Stop();
                returnBtn.IsEnabled = true;
                researchBtn.IsEnabled = true;
                // Count is the raw list size, so a single entry with an empty SSID leaves
                // onlyOneBtn null and nothing is selected.
                if (netSelectList.Count == 1 && onlyOneBtn != null)
                {
                    // After a 100 ms delay the click runs on the UI thread through NetBtnClick,
                    // just as a user click would.
                    try
                    {
                        // 延时后默认选中唯一的网络
                        Task.Factory.StartNew(async () =>
                        {
                            await Task.Delay(SYNC_WAITING_TIME);

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                NetBtnClick(onlyOneBtn, null);
                            });
                        });
                    }
                    catch (Exception ex)
                    {
                        // The catch covers starting the task; an exception inside the async lambda
                        // ends up in the task that StartNew returns.
                        LogTools.LOGGER_ERROR("Select Default Button failed.message:" + ex.Message);
                    }
                        
                }
            }
        }

        /// <summary>
        /// Runs as each button loads. A selection whose SSID is missing from the new list is
        /// dropped, and a button whose Tag matches wifiName gets the selected style again, so a
        /// selection survives a list refresh.
        /// </summary>
        private void BtnLoaded(object sender, RoutedEventArgs e)
        {
            //判断是否要重置wifiName
            int equalCount = netSelectList.Count(a => a.Item1 == wifiName);
            if (equalCount == 0)
            {
                wifiName = "";
                NoCheckWifiButton();
            }
            if (!(sender is Button))
            {
                return;
            }
            Button currentButton = (Button)sender;
            // The SSID stays in Tag, while the label inside the template shows the device name
            // from Content.
            Label label = (Label)currentButton.Template.FindName("wifiName", currentButton);
            if (label == null)
            {
                return;
            }
            label.Content = currentButton.Content;
            ChangeButtonNoCheckStyle(currentButton);
            LogTools.LOGGER_INFO($"label.Content: {label.Content} wifiName: {wifiName}");
            if (wifiName == currentButton.Tag.ToString())
            {
                ChangeButtonCheckStyle(currentButton);
            }
        }
        /// <summary>
        /// Clicks closer together than refreshTimeSpan (1000 ms) are ignored; the longest slide
        /// takes 0.6 s. preRefreshTimer starts at construction, so clicks in the first second after
        /// the page is built are also ignored.
        /// </summary>
        private void LeftBtnClick(object sender, RoutedEventArgs e)
        {
            if (DateTime.Now - preRefreshTimer > refreshTimeSpan)
            {
                preRefreshTimer = DateTime.Now;
                LeftBtnClick();
            }
        }

        private void RightBtnClick(object sender, RoutedEventArgs e)
        {
            if (DateTime.Now - preRefreshTimer > refreshTimeSpan)
            {
                preRefreshTimer = DateTime.Now;
                RightBtnClick();
            }
        }

        /// <summary>
        /// isLeft = false slides the buttons by a positive offset and lowers leftBtnIndex;
        /// RightBtnClick does the opposite.
        /// </summary>
        private void LeftBtnClick()
        {
            isLeft = false;
            LRBtnClick();
        }

        private void RightBtnClick()
        {
            isLeft = true;
            LRBtnClick();
        }

        private void ControlLeftRightArrowVisibility()
        {
            // With 5 entries, for example, the arrows show and leftBtnIndex ranges from 0 to 2:
            // leftBtn is enabled while the index is below 2, and rightBtn while it is above 0.
            bool isLongText = netSelectList.Count > maxBtnCount;
            if (!isLongText)
            {
                leftBtn.Visibility = Visibility.Hidden;
                rightBtn.Visibility = Visibility.Hidden;
            }
            else
            {
                leftBtn.Visibility = Visibility.Visible;
                rightBtn.Visibility = Visibility.Visible;
            }
            leftBtn.IsEnabled = isLongText && leftBtnIndex < (netSelectList.Count - maxBtnCount);
            rightBtn.IsEnabled = isLongText && leftBtnIndex > 0;
        }

        private bool isLeft = true;

        /// <summary>
        /// Button width and slide step in canvas units.
        /// </summary>
        private double preSize = 216;
        /// <summary>
        /// Extra offset added to slides that reach either end; BackMove sets its sign.
        /// </summary>
        private double backMoveSize = 0;
        /// <summary>
        /// Minimum time between accepted arrow clicks.
        /// </summary>
        private TimeSpan refreshTimeSpan = new TimeSpan(0, 0, 0, 0, 1000);
        private DateTime preRefreshTimer = DateTime.Now;

        private void LRBtnClick()
        {
            // WifiButtonCanMove has already moved leftBtnIndex when it returns true. At an end,
            // only the |backMoveSize| bounce runs and the index stays unchanged.
            if (!WifiButtonCanMove())
            {
                if (isLeft)
                {
                    WifiBtnMove(-Math.Abs(backMoveSize), false, false);
                }
                else
                {
                    WifiBtnMove(Math.Abs(backMoveSize), false, false);
                }
                return;
            }
            // distance moves with the buttons, so it stays one button width past the last one.
            if (isLeft)
            {
                distance -= preSize;
            }
            else
            {
                distance += preSize;
            }

            // The index has already moved, so reaching 0 or Count - 3 means this slide lands on an
            // end: it moves preSize plus |backMoveSize| over 0.6 s. Middle slides move preSize
            // over 0.5 s. With 5 entries, going from 1 to 2 is an end slide.
            if (leftBtnIndex == 0 || leftBtnIndex == (netSelectList.Count - maxBtnCount))
            {
                double move = preSize + Math.Abs(backMoveSize);
                if (isLeft)
                {
                    move = -move;
                }
                WifiBtnMove(move, false, false, 0.6);
            }
            else
            {
                double move = preSize;
                if (isLeft)
                {
                    move = -move;
                }
                WifiBtnMove(move, true, true, 0.5);
            }
            // Arrow states are refreshed from the updated leftBtnIndex.
            ControlLeftRightArrowVisibility();
        }

        /// <summary>
        /// timeSpan is in seconds; the first 80% of it accelerates and the last 20% decelerates.
        /// </summary>
        private void WifiBtnMove(double moveSize, bool isBack, bool nextMove, double timeSpan = 0.2)
        {
            // Each animation starts from the current Canvas.Left of its button, so the buttons
            // move by moveSize relative to wherever they are now.
            Storyboard moveStoryboard = new System.Windows.Media.Animation.Storyboard();
            foreach (UIElement widget in canvasShow.Children)
            {
                if (widget is Button)
                {
                    DoubleAnimation horizontalAnimation = new DoubleAnimation
                    {
                        From = Canvas.GetLeft(widget),
                        To = Canvas.GetLeft(widget) + moveSize,
                        Duration = System.TimeSpan.FromSeconds(timeSpan),
                        AccelerationRatio = 0.8,
                        DecelerationRatio = 0.2
                    };

                    Storyboard.SetTarget(horizontalAnimation, widget);
                    Storyboard.SetTargetProperty(horizontalAnimation, new PropertyPath(Canvas.LeftProperty));
                    moveStoryboard.Children.Add(horizontalAnimation);
                }
            }
            moveStoryboard.Begin();
        }

        /// <summary>
        /// 往回移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackMove(object sender, EventArgs e)
        {
            // backMoveSize becomes positive when isLeft is set and negative otherwise, and the
            // buttons slide by it.
            if (isLeft)
            {
                backMoveSize = Math.Abs(backMoveSize);
            }
            else
            {
                backMoveSize = -Math.Abs(backMoveSize);
            }
            WifiBtnMove(backMoveSize, true, false);
        }

        /// <summary>
        /// 往回移动，然后往下一个滑动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextMove(object sender, EventArgs e)
        {
            // 216 - preSize is 0 while preSize stays 216.
            double nextSpace = 216 - preSize;
            if (isLeft)
            {
                nextSpace = -nextSpace;
            }
            WifiBtnMove(nextSpace, true, false);
        }

        /// <summary>
        /// This is not a pure check: on success it also moves leftBtnIndex one step, up to Count -
        /// 3 when isLeft is set, or down to 0 otherwise.
        /// </summary>
        private bool WifiButtonCanMove()
        {
            if (isLeft)
            {
                if (leftBtnIndex < (netSelectList.Count - maxBtnCount))
                {
                    leftBtnIndex++;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (leftBtnIndex > 0)
                {
                    leftBtnIndex--;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the outline of a speech bubble 402 wide: a rectangle with corner radius about 16
        /// and a tail near the bottom centre, around x 202, about 33 wide and 8.6 deep. height
        /// shifts only the lower points, so the top corners stay fixed while the bottom edge and
        /// the tail move down.
        /// </summary>
        public void SetBubblebox(float height)
        {
            var figure = new PathFigure();
            figure.StartPoint = new Point(33.9131243, 87.9999991 + height);
            figure.Segments.Add(new LineSegment(new Point(16.0031023, 88f + height), true));
            figure.Segments.Add(new BezierSegment(new Point(7.16483294, 88f + height), new Point(0, 80.8359023 + height), new Point(0, 72.0000811 + height), true));
            figure.Segments.Add(new LineSegment(new Point(0, 15.9999189), true));
            figure.Segments.Add(new BezierSegment(new Point(0, 7.16340771), new Point(7.15473853, 2.59046395E-11), new Point(16.0031023, 2.59046395E-11), true));
            figure.Segments.Add(new LineSegment(new Point(385.996898, 2.59046395E-11), true));
            figure.Segments.Add(new BezierSegment(new Point(394.835167, 2.59046395E-11), new Point(402, 7.16409773), new Point(402, 15.9999189), true));
            figure.Segments.Add(new LineSegment(new Point(402, 72.0000811 + height), true));
            figure.Segments.Add(new BezierSegment(new Point(402, 80.8365923 + height), new Point(394.845261, 88 + height), new Point(385.996898, 88 + height), true));
            figure.Segments.Add(new LineSegment(new Point(219.0399158, 88.0000021 + height), true));
            figure.Segments.Add(new BezierSegment(new Point(207.215438, 88.0438446 + height), new Point(206.2300086, 96.5555556 + height), new Point(202.4769231, 96.5555556 + height), true));
            figure.Segments.Add(new LineSegment(new Point(202.4769231, 96.5555556 + height), true));
            figure.Segments.Add(new BezierSegment(new Point(198.7237522, 96.5555556 + height), new Point(197.7383633, 88.0434578 + height), new Point(185.9131243, 87.9999991 + height), true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            bubblePath.Data = geometry;
            // The same figure is also added to bubbleGeometry.
            bubbleGeometry.Figures.Add(figure);

            // Heights and the popup offset follow height: 50 gives 154.5 and an offset of -85, and
            // 120 gives 224.5 and -120.
            bubbleBorder.Height = 104.5 + height;

            bubblePath.Height = 104.5 + height;
            descriptionPopup.VerticalOffset = -60.0f - height / 2;
        }
    }
}
