/*
 * Main window of the migration tool; its constructor controls startup and can stop it before any
 * control is built. Startup first tries a downloaded update and then checks the privacy agreement;
 * either one can call Shutdown and return. After that it builds the UI, reports device
 * information, starts config download and a background version check, and InitWindows wires the
 * home and data pages through delegates. ReceiverCloneHome takes the new or old PC choice,
 * prepares Wi-Fi with dialogs, and hands off to proDataMangerPage. The close button prompts or
 * closes directly depending on the machine role and the current page.
 */
namespace PCMigration
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Principal;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Xml;
    using Microsoft.Win32;
    using PCMigration.Common;
    using PCMigration.Model;
    using PCMigration.PopWndManager;
    using PCMigration.Tools;
    using Walterlv.Windows.Effects;

    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Passed unchanged to proDataMangerPage.Init in ReceiverCloneHome.
        /// </summary>
        public IntPtr objFileFolder;

        // 恢复时窗体原始大小
        private Rect rcNormal;

        // PC克隆第一次打开时的界面
        private CloneHomePage cloneHomePage = new CloneHomePage();

        // 进行新旧pc标识的界面
        private ProDataMangerPage proDataMangerPage = new ProDataMangerPage();

        /// <summary>
        /// 机器类型
        /// </summary>
        public static MacType MachineType = MacType.NONE;

        // 顶部高度占总高度的比例
        public double topRatio = 0.725;

        /// <summary>
        /// Order matters: update and agreement checks run before InitializeComponent, so a refusal
        /// leaves a window with no controls that is never used.
        /// </summary>
        public MainWindow()
        {
            // 启动过程中重启程序
            if (this.UpdatePCMigration())
            {
                // Shutdown does not stop this constructor, so it returns here.
                Application.Current.Shutdown();
                return;
            }
            // A false result means the user refused the agreement and Shutdown has already been
            // requested.
            if (!this.CheckNeedSign())
            {
                return;
            }
            this.InitializeComponent();

            // Example: on 10.0.19045 the version is not below 17763, so the canvas keeps its XAML
            // background, and it is not above 22000, so isSupportAcrylic stays false.
            Version os = Environment.OSVersion.Version;
            Version win10AcrylicAvailableVersion = new Version(10, 0, 17763);
            Version win11AcrylicAvailableVersion = new Version(10, 0, 22000);
            if (os < win10AcrylicAvailableVersion)
            {
                this.cavas.Background = new SolidColorBrush(
                    Color.FromRgb(230, 230, 230));
            }
            bool isSupportAcrylic = false;
            if (os > win11AcrylicAvailableVersion)
            {
                isSupportAcrylic = true;
            }
            // The panel acts as the drag area; the acrylic flag is captured once here and reused
            // on every move.
            this.panel.MouseMove += (sender, e) =>
            {
                this.DragAndMove(isSupportAcrylic);
            };

            // 上报新pc基本信息
            int isOldPcRequest = -1;
            // Reporting runs only after the agreement check has passed, because a refusal returns
            // earlier.
            CommonData.ReportBasicInfo(isOldPcRequest);
            // 上报网卡信息
            CommonData.ReportPCNetworkCardInfo();
            // 下载配置文件
            CommonData.StartDownloadConfig();
            // The version check runs on its own thread, so the constructor goes on to InitWindows
            // without waiting for it.
            this.CheckNewVersion();
            this.InitWindows();
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        private void CheckNewVersion()
        {
            // 异步处理
            var checkVersionThread = new System.Threading.Thread(() =>
            {
                CommonData.CheckNewVersion();
            });
            // A background thread does not keep the process alive after Shutdown.
            checkVersionThread.IsBackground = true;
            checkVersionThread.Start();
        }

        /// <summary>
        /// 尝试使用已下载到的软件更新包更新兼容性迁移工具
        /// </summary>
        private bool UpdatePCMigration()
        {
            // 软件更新包下载到本地的路径
            string installPackagePathPrefix = @"C:\ProgramData\Comms\BasicService\DriverUpgrade\Update\Downloaded\";
            // 软件更新包的版本号
            string newVersion = this.GetNewVersion();
            // zip文件的路径
            string subPathForZip = @"PCMigration_" + newVersion + @"\update.zip";
            // zip文件的绝对路径
            string zipPath = installPackagePathPrefix + subPathForZip;
            // With no downloaded package, nothing is cleared and startup continues.
            if (!File.Exists(zipPath))
            {
                return false;
            }
            // True here makes the constructor call Shutdown, so the new package is installed
            // instead of running this instance.
            if (this.CheckNeedUpdate(installPackagePathPrefix, zipPath))
            {
                CommonData.InstallUpdatePackage();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查权限、校验zip包签名等
        /// </summary>
        private bool CheckNeedUpdate(string installPackagePathPrefix, string zipPath)
        {
            // Returns true only when a newer version exists, the zip passes the signature check
            // and the user accepts. Every other outcome, including declining, removes both
            // download and extract folders.
            if (this.HaveNewVersion())
            {
                if (CommonData.UnzipFileAndCheckSignature(zipPath))
                {
                    return this.IsUserSelectUpdate();
                }
            }
            // The overload with a path removes PCMigration_ folders under the download prefix; the
            // one without arguments removes the Detected\PCMigration folder.
            this.ClearPCMigrationDir(installPackagePathPrefix);
            this.ClearPCMigrationDir();
            return false;
        }

        /// <summary>
        /// 清空下载到本地并解压到本地的安装包
        /// </summary>
        private void ClearPCMigrationDir()
        {
            string dirPath = @"C:\ProgramData\Comms\BasicService\DriverUpgrade\Update\Detected\PCMigration";
            if (Directory.Exists(dirPath))
            {
                // Deleting with true removes the folder and all of its contents.
                Directory.Delete(dirPath, true);
            }
        }

        /// <summary>
        /// 校验本机是否存在新版本
        /// </summary>
        private bool HaveNewVersion()
        {
            // The installed version is the text of the first version element in the app's
            // config\AppUpdateStatus.xml, and the offered version comes from the registry.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + @"\config\AppUpdateStatus.xml");
            string oldVersion = xmlDoc.GetElementsByTagName("version")[0].InnerText;
            string newVersion = this.GetNewVersion();
            // No registry entry means no offered version, so there is no update.
            if (newVersion == string.Empty)
            {
                return false;
            }
            // A positive result means the registry version is ahead of the installed one.
            return CommonData.CompareVersion(newVersion, oldVersion) > 0;
        }

        /// <summary>
        /// 获取新软件包的版本号
        /// </summary>
        private string GetNewVersion()
        {
            string softPath = @"SOFTWARE\PCManager\AppInstall\PCMigration\";
            using RegistryKey installKey = Registry.LocalMachine.OpenSubKey(softPath);
            // A missing HKLM key yields string.Empty, which HaveNewVersion treats as no new
            // version.
            if (installKey == null)
            {
                return string.Empty;
            }
            return installKey.GetValue("version").ToString();
        }

        /// <summary>
        /// 弹框询问用户是否更新
        /// </summary>
        private bool IsUserSelectUpdate()
        {
            string PCManagerNewVersion = this.GetNewVersion();
            PopupMsg msg = new PopupMsg
            {
                Title = Application.Current.FindResource("IDS_PC_CLONE_CHECK_UPDATE_TITLE").ToString(),
            };
            var msgTemp = Application.Current.FindResource("IDS_PC_CLONE_CHECK_UPDATE_TIPS").ToString();
            // string.Format puts the offered version into the localized tip text.
            msg.Content = string.Format(msgTemp, PCManagerNewVersion);
            msg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString();
            msg.NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_BTN_CANCEL").ToString();

            var updatePCMigrationDialog = new PopupDialog(Window.GetWindow(this), msg);
            // Centred on the screen, since this runs from the constructor before the main window
            // is shown.
            updatePCMigrationDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var isUpdate = updatePCMigrationDialog.ShowDialog();
            // A dialog closed without a choice returns null and counts as declining.
            if (isUpdate.HasValue)
            {
                return isUpdate.Value;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 清空指定目录下下载到本地并解压到本地的安装包
        /// </summary>
        private void ClearPCMigrationDir(string dirPath)
        {
            // All errors, such as a missing folder, are ignored, so startup goes on when cleanup
            // fails.
            try
            {
                // 将路径字符串传递给DirectoryInfo
                DirectoryInfo Dir = new DirectoryInfo(dirPath);
                FileSystemInfo[] fileinfo = Dir.GetFileSystemInfos();
                foreach (FileSystemInfo i in fileinfo)
                {
                    // Only subfolders named PCMigration_ are removed; plain files and other
                    // folders stay.
                    if (i is DirectoryInfo && i.Name.StartsWith("PCMigration_"))
                    {
                        new DirectoryInfo(i.FullName).Delete(true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 签署隐私说明
        /// </summary>
        /// <returns></returns>
        private bool AgreementIsChange(object signedItem, string agreement)
        {
            // A version that was never signed counts as changed.
            if (signedItem == null)
            {
                return true;
            }
            // With no configured version for this agreement, there is nothing to compare against,
            // so it counts as unchanged.
            if (ConfigurationManager.AppSettings.Get(agreement) == null)
            {
                return false;
            }
            var fileItem = ConfigurationManager.AppSettings[agreement];
            // Versions compare part by part as numbers, so "9" to "10" counts as a change.
            return CommonData.CompareVersion(signedItem.ToString(), fileItem) < 0;
        }

        /// <summary>
        /// 判断是否需要隐私协议签署提示
        /// </summary>
        /// <returns></returns>
        private PrivacySignResult NeedSign()
        {
            // Names of the appSettings keys holding the current agreement versions; the same names
            // select the keys read in AgreementIsChange.
            string privacyAgreementStr = "PrivacyAgreement";
            string userAgreementStr = "UserAgreement";

            // The ...ThreeParty keys are used on devices where IsGalvorioDevice returns false.
            if (!CommonData.IsGalvorioDevice())
            {
                privacyAgreementStr = "PrivacyAgreementThreeParty";
                userAgreementStr = "UserAgreementThreeParty";
            }

            // Without a configured privacy version, the first-sign agreement is always shown.
            if (ConfigurationManager.AppSettings.Get(privacyAgreementStr) == null)
            {
                return PrivacySignResult.NOT_SIGN;
            }

            // Opened writable because LocalVersion is updated below.
            string subItem = @"SOFTWARE\PCMigration\Agreement\";
            using RegistryKey currenCopyUser = Registry.CurrentUser.OpenSubKey(subItem, true);
            // First run: creates the key with AgreeFlag "0" and records the configured version,
            // then asks for a first signature.
            if (currenCopyUser == null)
            {
                // 首次安装检测（将本地文件隐私协议版本号写入注册表）
                using RegistryKey newCopyUser = Registry.CurrentUser.CreateSubKey(subItem);
                newCopyUser.SetValue("AgreeFlag", "0");
                newCopyUser.SetValue("LocalVersion", ConfigurationManager.AppSettings[privacyAgreementStr]);
                return PrivacySignResult.NOT_SIGN;
            }

            // Read only for the check below; on devices where IsGalvorioDevice is true its value
            // does not matter.
            object currenUserAgreementFlag = currenCopyUser.GetValue("IsAgreeUserExperiencePlan");

            // 境外弹窗为“不参加计划”时，covent收不到设备链接信息，不需要提示弹窗
            // 为防止卸载兼容性工具之后，重装后弹窗不提示，判断不为null
            if (!CommonData.IsGalvorioDevice() && currenUserAgreementFlag == null)
            {
                return PrivacySignResult.NOT_SIGN;
            }

            // 更新本地隐私协议版本号
            currenCopyUser.SetValue("LocalVersion", ConfigurationManager.AppSettings[privacyAgreementStr]);

            // With AgreeFlag present, "0" means not signed; otherwise both stored versions are
            // compared. Example: SignedVersion lower than the configured privacy version and
            // UserVersion current gives PRIVARY_CHANGE, and both lower gives ALL_CHANGE.
            var isAgreeObj = currenCopyUser.GetValue("AgreeFlag");
            if (null != isAgreeObj)
            {
                // 获取是否签署隐私协议标记
                if (isAgreeObj.ToString() == "0")
                {
                    return PrivacySignResult.NOT_SIGN;
                }

                // 获取安装协议版本号与本地版本号是否一致
                bool isPrivacyAgreeChange = this.AgreementIsChange(
                    currenCopyUser.GetValue("SignedVersion"), privacyAgreementStr);
                bool isUsereAgreeChange = this.AgreementIsChange(
                    currenCopyUser.GetValue("UserVersion"), userAgreementStr);
                if (isPrivacyAgreeChange && isUsereAgreeChange)
                {
                    return PrivacySignResult.ALL_CHANGE;
                }
                if (isPrivacyAgreeChange)
                {
                    return PrivacySignResult.PRIVARY_CHANGE;
                }
                if (isUsereAgreeChange)
                {
                    return PrivacySignResult.USER_CHANGE;
                }

                return PrivacySignResult.SIGN;
            }
            else
            {
                // Without AgreeFlag, a stored SignedVersion means an earlier signature that must
                // be renewed in full; none means a first signature.
                object signedVersion = currenCopyUser.GetValue("SignedVersion");
                if (null == signedVersion)
                {
                    return PrivacySignResult.NOT_SIGN;
                }

                return PrivacySignResult.ALL_CHANGE;
            }
        }

        /// <summary>
        /// 检查是否需要进行隐私签署
        /// </summary>
        private bool CheckNeedSign()
        {
            // 是否需要签署隐私协议
            PrivacySignResult result = this.NeedSign();
            // Refusing the dialog calls Shutdown and returns false, so the constructor stops.
            if (result.Equals(PrivacySignResult.NOT_SIGN))
            {
                // 首次安装，需要显示安全声明
                AgreementWindow window = new AgreementWindow();
                // Closing the dialog without a choice (null) counts the same as refusing.
                var r = window.ShowDialog();
                if (!r.HasValue || !r.Value)
                {
                    Application.Current.Shutdown();
                    return false;
                }
            }
            else if (!result.Equals(PrivacySignResult.SIGN))
            {
                // 需要重新签署，需要显示协议发生变化提示
                ChangeWindow window = new ChangeWindow(result);
                var r = window.ShowDialog();
                if (!r.HasValue || !r.Value)
                {
                    Application.Current.Shutdown();
                    return false;
                }
            }
            return true;
        }

        private void InitWindows()
        {
            // 只有鸿蒙和大陆手机电脑打开需要拉起鸿蒙生态
            CommonTools.SetLocationSwitchAllow();

            // 主窗口设置效果
            WindowAccentCompositor compositor = new WindowAccentCompositor(this);
            // Same colour that DragAndMoveInner sets around a drag.
            compositor.Color = Color.FromArgb(183, 250, 250, 250);
            compositor.IsEnabled = true;

            // Wires the callbacks between the pages: proDataMangerPage returns home through
            // ReceiverProDataManager, and cloneHomePage reports the chosen side through
            // ReceiverCloneHome.
            this.proDataMangerPage.signalReturn = new SignalReturnToCloneHome(this.ReceiverProDataManager);
            this.cloneHomePage.messageSender = new SignalChangeMainPage(this.ReceiverCloneHome);
            // The home page is shown first; ReceiverProDataManager puts it back later in a new
            // Frame.
            this.mainUnderForm.Content = new Frame() { Content = this.cloneHomePage };

            // 检测无线网卡是否打开，没有则重启无线网卡
            if (!CommonData.IsWifiOn())
            {
                CommonData.RestartWirelessAdapter(true);
            }

            // Hidden still reserves the controls' layout space, unlike Collapsed.
            if (!LanguageHelper.IsLanguageChinese())
            {
                this.ecologyBtn.Visibility = Visibility.Hidden;
                this.ecologyImage.Visibility = Visibility.Hidden;
                this.ecologyDiv.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// cloneHomePage中flowPage其他情况的回调，判断是否需要使用wifi，展示异常状态等
        /// </summary>
        public void ReceiverCloneHome(MacType macType)
        {
            // Stored before any dialog, so CloseBtnClick sees the choice even when the user
            // cancels below.
            MachineType = macType;
            // With Wi-Fi off, SIM-capable machines first ask the user; cancelling ends here before
            // the data page is set up.
            if (!CommonData.IsWifiOn())
            {
                // 没有wifi模组的机器需要提示
                if (CommonData.IsSupportSimMechine())
                {
                    if (!this.SimMechineNotifyOpenWifi())
                    {
                        // 取消
                        return;
                    }
                }

                // Wi-Fi is switched on only when the chosen role's page has not been set up yet or
                // the user came back from the new PC flow. The tip is placed at topRatio of the
                // window height, for example 800 × 0.725 = 580.
                if ((macType == MacType.NEW_PC && !ProDataMangerPage.newPCIsInit) ||
                    (macType == MacType.OLD_PC && !ProDataMangerPage.oldPCIsInit) || ProDataMangerPage.isReturnFromNewPC)
                {
                    this.proDataMangerPage.InitTipsPopShow(PageType.TIPS_POP, Application.Current.FindResource("IDS_PC_CLONE_TURNING_ON").ToString(), Application.Current.MainWindow.Height * this.topRatio, 0, 3);
                    // If enabling fails, a failure tip replaces the first one and setup stops.
                    if (!CommonData.EnableWifi(true))
                    {
                        // 打开wlan失败
                        this.proDataMangerPage.InitTipsPopShow(PageType.TIPS_POP, Application.Current.FindResource("IDS_PC_CLONE_WLAN_OPEN_FAILED").ToString(), Application.Current.MainWindow.Height * this.topRatio, 0, 3);
                        return;
                    }
                }
            }
            else
            {
                //NEW：判断是否要将本机做为新pc，并同意断开当前已连接wifi
                if (macType == MacType.NEW_PC && this.IsWifiConnectOther())
                {
                    if (this.NewIsAgreePair())
                    {
                        this.BreakCurrentConnectedWifi();
                    }
                    else
                    {
                        return;
                    }
                }
                else if (macType == MacType.OLD_PC && this.IsWifiConnectOther())
                {
                    if (this.OldIsAgreePair())
                    {
                        this.BreakCurrentConnectedWifi();
                    }
                    else
                    {
                        return;
                    }
                }
            }

            if (macType == MacType.NEW_PC)
            {
                // A new PC stays on the home page showing loading, since only the old PC switches
                // frames below.
                this.cloneHomePage.StartLoading();
            }

            // The page gets the references and current window geometry before Init, which runs
            // with them.
            this.proDataMangerPage.setCloneHomePage(this.cloneHomePage);
            this.proDataMangerPage.setMainWindow(this);
            this.proDataMangerPage.setProDataMangerPage(this.proDataMangerPage);
            this.proDataMangerPage.winPoint.winTop = this.Top;
            this.proDataMangerPage.winPoint.winLeft = this.Left;
            this.proDataMangerPage.winPoint.winWidth = this.Width;
            this.proDataMangerPage.winPoint.winHeight = this.Height;

            this.proDataMangerPage.Init(macType, this.objFileFolder);

            // 如果是旧PC，主页面开始勾选
            if (macType == MacType.OLD_PC)
            {
                // A new Frame is created each time the old PC flow is shown.
                this.mainUnderForm.Content = new Frame() { Content = this.proDataMangerPage };
            }
        }

        /// <summary>
        /// PC克隆主页面重置
        /// </summary>
        public void ReceiverProDataManager()
        {
            // Called through the signalReturn delegate set in InitWindows.
            this.mainUnderForm.Content = new Frame() { Content = this.cloneHomePage };
        }

        /// <summary>
        /// 最小化按钮回调
        /// </summary>
        private void MixBtnClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>
        private void CloseBtnClick(object sender, RoutedEventArgs e)
        {
            bool isNavigationPage = false;
            Page page = null;
            // The current step is the Page inside proDataMangerPage's frame; with no page there,
            // no exit prompt is shown.
            Frame frame = this.proDataMangerPage.proDataControl.Content as Frame;
            if (frame != null && frame.Content != null)
            {
                page = frame.Content as Page;
                if (page != null)
                {
                    isNavigationPage = true;
                }
            }

            // Example: a new PC on a page titled NewNetworkDisplay closes without a prompt, while
            // any other page asks first. With MachineType still NONE, the app closes at once.
            if (MachineType == MacType.NEW_PC)
            {
                // 新机出二维码页面仍需退出提示
                if (isNavigationPage && page.Title != "NewPCNetNameShow" && page.Title != "NewNetworkDisplay")
                {
                    if (!this.ShowCloseRemind())
                    {
                        return;
                    }
                }

                LogTools.LOGGER_WARN("close new pc");
            }
            else if (MachineType == MacType.OLD_PC)
            {
                // 旧机连接wifi后仍需退出提示
                if (isNavigationPage && page.Title != "OldPCNetSelect" && page.Title != "OldPCNetworkApply")
                {
                    if (!this.ShowCloseRemind())
                    {
                        return;
                    }
                }

                LogTools.LOGGER_WARN("close old pc");
                // Only the old PC reports scan results, and this happens before Shutdown.
                this.proDataMangerPage.ReportScanResult();
            }

            // 退出
            Application.Current.Shutdown();
        }

        /// <summary>
        /// 关闭提醒弹窗
        /// </summary>
        private bool ShowCloseRemind()
        {
            // Any error while building or showing the dialog is logged and counts as "do not
            // exit".
            try
            {
                PopupMsg msg = new PopupMsg
                {
                    Content = Application.Current.FindResource("IDS_PC_CLONE_EXIT_REMIND").ToString(),
                    PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString(),
                    NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_BTN_CANCEL").ToString(),
                };
                PopupDialogNoTitle popupTips = new PopupDialogNoTitle(this, msg, true);
                var exitConfirmed = popupTips.ShowDialog();
                // Only an explicit confirm returns true; closing the dialog keeps the app open.
                if (exitConfirmed.HasValue)
                {
                    return exitConfirmed.Value;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogTools.LOGGER_ERROR("ShowClose Pop Window Error,errorInfo:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 旧pc连接是否同意确认弹窗
        /// </summary>
        private bool OldIsAgreePair()
        {
            // Same flow as NewIsAgreePair with old-PC texts; only an explicit confirm counts as
            // agreement, and the choice is logged.
            PopupMsg msg = new PopupMsg
            {
                Title = Application.Current.FindResource("IDS_PC_CLONE_PAIRING_LIND_TITLE_OLD").ToString(),
                Content = Application.Current.FindResource("IDS_PC_CLONE_PAIRING_LIND_CONTENT_OLD").ToString(),
                PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString(),
                NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_BTN_CANCEL").ToString(),
            };
            var window = new PopupDialog(this, msg);
            var wifiDisconnectResult = window.ShowDialog();
            bool isDisConnect = (wifiDisconnectResult.HasValue && wifiDisconnectResult.Value);
            LogTools.LOGGER_WARN($"disconnect current prompt, agreed={isDisConnect}");
            return isDisConnect;
        }

        /// <summary>
        /// 新pc连接是否同意弹窗信息
        /// </summary>
        private bool NewIsAgreePair()
        {
            // A null or false dialog result leaves the current Wi-Fi connected and stops the
            // new-PC setup.
            PopupMsg msg = new PopupMsg
            {
                Title = Application.Current.FindResource("IDS_PC_CLONE_PAIRING_LIND_TITLE_NEW").ToString(),
                Content = Application.Current.FindResource("IDS_PC_CLONE_PAIRING_LIND_CONTENT_NEW").ToString(),
                PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString(),
                NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_BTN_CANCEL").ToString(),
            };
            var window = new PopupDialog(this, msg);
            var wifiDisconnectResult = window.ShowDialog();
            bool isDisConnect = (wifiDisconnectResult.HasValue && wifiDisconnectResult.Value);
            LogTools.LOGGER_WARN($"disconnect current prompt, agreed={isDisConnect}");
            return isDisConnect;
        }

        /// <summary>
        /// 判断是否提示手机开wlan
        /// </summary>
        private bool SimMechineNotifyOpenWifi()
        {
            PopupMsg msg = new PopupMsg
            {
                Content = Application.Current.FindResource("IDS_PC_CLONE_NOTIFY_OPEN_WLAN").ToString(),
                PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString(),
                NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_BTN_CANCEL").ToString(),
            };
            PopupDialogNoTitle popupTips = new PopupDialogNoTitle(this, msg, true);
            // A dialog closed without a choice (Alt+F4) counts as cancelling.
            return popupTips.ShowDialog() == true;
        }

        /// <summary>
        /// 断开当前已连接的wifi
        /// </summary>
        private void BreakCurrentConnectedWifi()
        {
            CommonData.DisConnectWlan();
        }

        /// <summary>
        /// 判断当前pc是否连接非互传助手生成wifi
        /// </summary>
        /// <returns>false为连接的是互传产生的wifi，true连接的不是</returns>
        private bool IsWifiConnectOther()
        {
            // Returns CommonData.IsConnectedWifi unchanged; callers treat true as a connection
            // that must be dropped before pairing.
            return CommonData.IsConnectedWifi();
        }

        // 显示菜单弹框
        private void MenuBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                int offsetRight = 20;
                // A non-null popup from GetInstance is repositioned and shown again instead of a
                // new one being created.
                var popWin = PopMenuItem.GetInstance();
                if (popWin != null)
                {
                    // As an owned window, the menu stays above the main window.
                    popWin.Owner = this;
                    // Example: coord (1000, 100), button 40×40 and popup width 200 give Left
                    // 1000+40−200+20 = 860 and Top 100+40−20 = 120.
                    var coord = button.TransformToAncestor(this).Transform(new Point(this.Left, this.Top));
                    popWin.Left = coord.X + button.Width - popWin.Width + offsetRight;
                    popWin.Top = coord.Y + button.Height - offsetRight;
                    popWin.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                LogTools.LOGGER_ERROR($"MainWindow Menu Click failed,message:" + ex.Message);
            }
        }

        /// <summary>
        /// 生态按钮
        /// </summary>
        private void EcologyBtn_Click(object sender, RoutedEventArgs e)
        {
            // 获得应用路径
            string subItem = @"SOFTWARE\PCMigration\";
            using RegistryKey migrationKey = Registry.LocalMachine.OpenSubKey(subItem);
            // A missing HKLM key or a missing exe returns silently, with no message to the user.
            if (migrationKey == null)
            {
                return;
            }

            string ecoPath = migrationKey.GetValue("AppPath").ToString() + @"\HarmonyEcology.exe";
            if (!File.Exists(ecoPath))
            {
                return;
            }

            using Process process = new Process();
            // The path is quoted so it still works when it contains spaces.
            process.StartInfo.FileName = "\"" + ecoPath + "\"";
            process.StartInfo.Arguments = "";
            // Disposing the Process object at the end of the method only releases the handle; the
            // started program keeps running.
            process.Start();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Every window close becomes an application shutdown, so the window never closes on
            // its own.
            e.Cancel = true;
            Application.Current.Shutdown();
        }

        private void HandleStartNotInAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            bool isRunningAsAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            // Without administrator rights, the app shows a single exit button and shuts down
            // whatever the user does.
            if (!isRunningAsAdmin)
            {
                this.Dispatcher.Invoke(() =>
                {
                    PopupMsg msg = new PopupMsg
                    {
                        Content = Application.Current.FindResource("IDS_PC_CLONE_NOT_ADMIN_USER_EXIT").ToString(),
                        NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_EXIT_NOW").ToString(),
                    };
                    var window = new PopupDialog(Application.Current.MainWindow, msg);
                    window.ShowDialog();
                    Application.Current.Shutdown();
                });
            }
        }

        /// <summary>
        /// Runs after the constructor, so the admin check comes after the update and agreement
        /// checks.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HandleStartNotInAdmin();
        }
    }
}
