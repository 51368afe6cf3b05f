/*
 * Drives the PC-to-PC migration wizard inside one page, for both roles. On the old (sending) PC it
 * steps through network selection, Wi-Fi or pin entry, data selection, sending and result pages;
 * on the new (receiving) PC it steps through network name, waiting, receiving and result pages.
 * Init picks the role from App.macType, registers callbacks with CommonData, and builds each
 * role's child pages only once per session, guarded by the static oldPCIsInit/newPCIsInit flags.
 * Callbacks usually arrive off the UI thread and reach the UI through Dispatcher.Invoke or
 * BeginInvoke. Every page switch assigns a new Frame to proDataControl and calls
 * SetTextLabelStyle, whose step index (0 network, 1 selection, 2 transfer, 3 result) drives the
 * step indicator. The finish flags record how far the current round got, and they decide whether a
 * dropped peer ends the app with a dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using Microsoft.Win32;
using PCMigration.Common;
using PCMigration.Model;
using PCMigration.NewPCManager;
using PCMigration.OldPCManager;
using PCMigration.Pages;
using PCMigration.Tools;
using static PCMigration.Common.CommonData;
using System.Windows.Interop;
using Font = System.Drawing.Font;
using System.Windows.Threading;
using System.Management;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// proDataMangerPage.xaml 的交互逻辑
    /// </summary>
    public partial class ProDataMangerPage : Page
    {
        /// <summary>
        /// Each delegate stored here is later passed to a CommonData registration call. Holding it
        /// in a static field keeps the delegate reachable for as long as the type is loaded, so it
        /// is not collected while it is registered. Init reassigns these fields on every call, so
        /// they always point at the instance that was initialised most recently.
        /// </summary>
        private static SendFileCallback sendFileCallback = null;
        private static RecvFileCallback recvFileCallback = null;
        private static AppMigrationCallback appMigrateCallback = null;
        private static SettingMigrationCallback settingMigrateCallback = null;
        private static AppExitCallback appExitCallback = null;
        private static ContinueCallback continueCallback = null;
        private static ConnectBreakCallback connectBreakCallback = null;
        private static ConnectPairCallBack connectPairCallBack = null;
        private static CheckReTransferCallback checkReTransferCallback = null;
        private static ReTransferCallback reTransferCallback = null;
        private static UserDataTargetDiskCallback userDataTargetDiskCallback = null;
        private static StorageSpaceCallBack storageSpaceCallBack = null;
        private static NetWorkBreakCallBack netWorkBreakCallBack = null;
        private static TranferCompleteCallBack tranferCompleteCallBack = null;
        private static FileTotalSizeCallBack fileTotalSizeCallBack = null;
        private static FileResumeCallback fileResumeCallback = null;
        private static ConnectSuccessCallback connectSuccessCallback = null;
        private static bool connectNewMachineStatus = false;
        private static object connectStatus = new object();

        /// <summary>
        /// Holds the baseline of new-PC drives that was last sent to the old PC.
        /// HandleDiskInfoChanged writes it and CheckNewPcDiskSpaceChange compares against it. It is
        /// null until the first HandleDiskInfoChanged call, which NewConnectSuccessRec makes before
        /// it creates the refresh timer.
        /// </summary>
        private List<SimpleDriveInfo> driveInfos = null;
        private List<MigrationDetailsFailModel> _migrationRecords = new List<MigrationDetailsFailModel>();
        /// <summary>
        /// Snapshot of the receiving PC's drives, taken in ReceiverNextPCWaitingSelectProcess
        /// before the socket is set up. NewConnectSuccessRec sends it as the first disk report once
        /// the old PC connects.
        /// </summary>
        private List<SimpleDriveInfo> serverSimpleDrives = new List<SimpleDriveInfo>();
        /// <summary>
        /// These three counters feed the result text built in SetTextHighLight and the HMOS result
        /// page. The finish callbacks fill them, and RecoverMigrateResultPage sets them back to
        /// zero when a new round starts.
        /// </summary>
        private long haveMigrationTotalSize = 0;
        private int haveMigrationAppNum = 0;
        private int haveMigrationSettingNum = 0;
        public SignalReturnToCloneHome signalReturn = null;

        /// <summary>
        /// Vertical position of tip pop-ups as a share of the main window height. For example, a
        /// window 800 high places the tip at 800 × 0.725 = 580 below the computed top.
        /// </summary>
        public double topRatio = 0.725;

        //1)数据清理/2)文件清理/3)取消
        private int newMachineCancelCode = 3;
        // 通信发过来的media type与用户看到的字符串的映射表
        private static readonly Dictionary<ushort, string> mediaTypeMap = new Dictionary<ushort, string>
        {
            { 0, "Unspecified" },
            { 3, "HDD" },
            { 4, "SSD" },
            { 5, "SCM" }
        };

        // 老机所有Page初始化定义
        private OldPCManager.OldPCNetSelect oldPCNetSelect = null;
        private OldPCManager.OldPCNetworkApply oldPCNetWorkApply = null;
        private OldPCManager.OldPCWifiPwdApply oldPCWifiPwdApply = null;
        private OldPCManager.OldPCFileSelect oldFileSelect = null;
        private OldPCManager.OldNetDataSend oldNetDataSend = null;
        private OldPCManager.OldMigrateResult oldMigrateResult = null;
        private OldPCManager.OldMigrateResultHo oldMigrateResultHo = null;
        private Pages.MigrationDetailsFileFail oldMigrateDetailFileFail = null;
        private Pages.MigrationDetailsAppFailed oldMigrateDetailAppFailed = null;
        private Pages.MigrationDetailsAppSuccess oldMigrateDetailAppSuccess = null;
        private Pages.MigrationDetailsSettingSuccess oldMigrateDetailSettingSuccess = null;
        private Pages.MigrationDetailsSettingFailed oldMigrateDetailSettingFailed = null;
        private OldPCManager.OldPCGetDevice oldPCGetDevice = null;
        public static bool oldPCIsInit = false;

        // 新机所有Page初始化定义
        private NewPCManager.NewPCNetNameShow newPCNetNameShow = null;
        private NewPCManager.NewNetworkDisplay newNetworkDisplay = null;
        private NewPCManager.NewPCWaitingSelect newPCWaitingSelect = null;
        private NewPCManager.NewNetDataReceiving newNetDataReceiving = null;
        private NewPCManager.NewMigrateResult newMigrateResult = null;
        public static bool newPCIsInit = false;

        // 退出clone新机回主界面标记
        public static bool isReturnFromNewPC = false;

        /// <summary>
        /// This instance field is only ever reset to NONE in the exit paths. Every role check in
        /// this class reads App.macType instead.
        /// </summary>
        public MacType macType = MacType.NONE;
        /// <summary>
        /// These three references are set through the setters at the end of the class.
        /// EnterNewPCNetNamePage, BackMainWindow and MatchReturnProcess use them, so the setters
        /// must run before those methods can be reached.
        /// </summary>
        private CloneHomePage cloneHomePage = null;
        private MainWindow mainWindow = null;
        private ProDataMangerPage proDataMangerPage = null;

        // 所有回调定义
        private CommonData.SendFileSizeCallBack sendFileSizeCallBack = null;
        private CommonData.SendFileChangeCallback sendFileChangeCallback = null;
        private CommonData.SendFileErrorCallback sendFileErrorCallback = null;
        private CommonData.SendFileFinishCallback sendFileFinishCallback = null;
        private CommonData.DiskSpaceChangeCallback diskChangeCb = null;
        private CommonData.SendFileCancelCallback cancelCallBack = null;
        private CommonData.RecvFileStatusCallback recvFileStatusCallback = null;
        private CommonData.RecvFileChangeCallback recvFileChangeCallback = null;
        private CommonData.RecvFileErrorCallback recvFileErrorCallback = null;
        private CommonData.RecvFileFinishCallback recvFileFinishCallback = null;
        private CommonData.RecvFileCancelCallback recvFileCancelCallback = null;
        /// <summary>
        /// Becomes true when an AppCallbackType.NeedMigrateApps message arrives.
        /// PrepareAllAppsCancelRecords recomputes it from the checked apps, and
        /// NewPCContinueTransfer clears it. It decides whether GoToNewPCResultPage may advance, and
        /// both exit handlers use it to decide whether app migration still counts as pending.
        /// </summary>
        private bool needMigrateApps = false;

        /// <summary>
        /// Equals 50 × 1024 × 1024 bytes. CheckNewPcDiskSpaceChange ignores free-space differences
        /// smaller than this.
        /// </summary>
        private const long miniChangeMB = 52428800L;
        /// <summary>
        /// NextNetDataSendMsg compares this against currentSelectedSize. On HMOS targets that
        /// support Wifi160, selections of 30,000,000,000 or more trigger the high-speed prompt.
        /// </summary>
        private const long minWifiSize = 30000000000L;
        /// <summary>
        /// NewConnectSuccessRec creates this timer with a 10 s period. OnRecvFileStatusCallback
        /// pauses it once receiving starts, and NewPCContinueTransfer re-arms it.
        /// ReceiverChangeReturnProcess and UnInitNewPC dispose it and set it back to null.
        /// </summary>
        private System.Threading.Timer diskSpaceRefreshTimer = null;
        private Thread releaseTreeThread;
        private Wifi160ProcessBars wifi160ProcessBars = null;
        /// <summary>
        /// These flags make sure the progress page is initialised only by the first size or status
        /// report of a round. The matching Return…ContinuePage method clears the flag for the next
        /// round.
        /// </summary>
        private bool sendProgressStarted = false;
        private bool recvProgressStarted = false;
        private Mutex mutexNextSize = new Mutex();
        /// <summary>
        /// The standard 100 % DPI. InitTipsPopShow divides the window DPI by this to get the scale,
        /// so 144 DPI gives 1.5.
        /// </summary>
        private const float dpiBase = 96.0f;
        private PopTipsPageManager popTipsPageManager = null;

        public PCMigration.Common.WinPoint winPoint = new PCMigration.Common.WinPoint();
        /// <summary>
        /// Start of the current send. NextNetDataSendMsg and StartWifi160Succ set it.
        /// OnSendFileFinishCallback turns it into timeSpan, which SlotNextMigrateResult shows as
        /// the time spent.
        /// </summary>
        private DateTime migrationStartTime = DateTime.MinValue;//记录迁移开始时间
        private TimeSpan timeSpan = TimeSpan.Zero;
        private const int waitInterval = 100;//轮询某个值时，等待100ms
        public double currentSelectedSize = 0;
        //迁移是否成功,pc发送端比较预测的文件量与实际迁移量是否一致，true标识一致，失败标识不一致
        public bool FileCompare = true;
        //应用迁移是否成功,pc发送端比较预测的总大小与实际迁移量是否一致，true标识一致，失败标识不一致
        public bool AppCompare = true;
        /// <summary>
        /// 标记新机是否被取消，true被取消
        /// </summary>
        public bool NewMachineCancel = false;

        /// <summary>
        /// These flags mark which halves of the current round have completed. The finish callbacks
        /// set them and the Return…ContinuePage methods clear them. NewPcExit and OldPcExit read
        /// them to decide whether a lost peer is an error.
        /// </summary>
        private bool sendFilesFinish = false;
        private bool recvFilesFinish = false;
        private bool sendAppFinish = false;
        private bool recvAppFinish = false;

        /// <summary>
        /// Becomes true only after the user accepts a resumed transfer in OnStorageSpaceCallBack.
        /// It is then passed to StartSendFilesEx on the HMOS path.
        /// </summary>
        private bool hmosBreakTrans = false;//迁移中断
        /// <summary>
        /// The Wifi160 worker thread in StartWifi160 polls this flag. HandleWifiReConnectSuccessHo
        /// sets it when the ReconnectSuccess pair code arrives.
        /// </summary>
        private bool reconnSucc = false;//重连成功
        /// <summary>
        /// ShowProtocolNotMatchDialog sets this flag so that a later SocketConnectSuccess does not
        /// reopen the network-name page. Init clears it again.
        /// </summary>
        private bool notMatch = false;
        /// <summary>
        /// Once a socket pair succeeds, ShowProtocolNotMatchDialog ignores any later
        /// ProtocolNotMatch code.
        /// </summary>
        private bool pairSucc = false;
        /// <summary>
        /// The background thread started in Init fills this from InitNet, and EnterNewPCNetNamePage
        /// shows it.
        /// </summary>
        private StringBuilder wifiName;
        /// <summary>
        /// The old-PC sub-pages pass Wi-Fi name, device name and pin through these fields via the
        /// Set/Get delegates wired in Init. pinCode is later used for authentication, and
        /// newPcModel is derived from tempWifiDevName.
        /// </summary>
        private String tempWifiName;
        private String tempWifiDevName;
        private String newPcModel;
        private String pinCode;

        public ProDataMangerPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called each time the user enters a role. Both roles first register the pair, setting and
        /// app callbacks, so pair codes can be routed before any role-specific setup. Child pages
        /// and their delegate wiring are built only on the first Init for a role; later calls reuse
        /// the same page objects, and UnInitOldPC or UnInitNewPC clear the guard flag so the pages
        /// are rebuilt. folderPtr is handed to the file-selection page as its native folder object.
        /// </summary>
        public void Init(MacType macTypes, IntPtr folderPtr)
        {
            notMatch = false;
            App.macType = macTypes;
            connectPairCallBack = OnConnectPairCallBack;
            // The role is passed as an int, so the registration can tell which side's pair
            // messages to deliver.
            CommonData.RegisterPairCallBack(connectPairCallBack, (int)App.macType);
            settingMigrateCallback = OnSettingMigrateCallback;
            CommonData.RegisterSettingMigrationCallback(settingMigrateCallback);
            appMigrateCallback = OnAppMigrateCallback;
            CommonData.RegisterAppMigrationCallback(appMigrateCallback);
            if (App.macType == MacType.OLD_PC)
            {
                // The old PC refreshes the transfer history before the retransfer callbacks are
                // assigned, so these callbacks can rely on an up-to-date history.
                CommonData.UpdateTransferHistory();
                sendFileCallback = OnSendFileCallback;
                CommonData.RegisterSendFileCallback(sendFileCallback);
                appExitCallback = NewPcExit;
                checkReTransferCallback = CheckOldPcReTransfer;
                reTransferCallback = OldPcReTransfer;
                userDataTargetDiskCallback = OldPcUserDataTargetDisk;
                if (!oldPCIsInit)
                {
                    // The old-PC page graph is wired only through delegates. For example, the
                    // Wi-Fi password page reads the name stored by the net-select page through
                    // GetWifiName, because neither page holds a reference to the other.
                    lblSelectData.Text = Application.Current.FindResource("IDS_PC_CLONE_SELECT_DATA_FOR_NEW_PC").ToString();
                    oldPCNetSelect = new OldPCManager.OldPCNetSelect();
                    oldPCNetSelect.signalReturnMessager = ReceiverChangeReturnProcess;
                    oldPCNetSelect.signalNextNetWorkApplyMsg = SlotsNextNetWorkApplyMsg;
                    oldPCNetSelect.signalNextWifiPwdApplyMsg = SlotsNextWifiPwdApplyMsg;
                    oldPCNetSelect.clearSelectedList = ClearSelectWifiList;
                    oldPCNetSelect.setWifiName = SetWifiName;
                    oldPCNetSelect.setWifiDevName = SetWifiDevName;
                    oldPCNetWorkApply = new OldPCManager.OldPCNetworkApply();
                    oldPCNetWorkApply.signalReturnMessager = ReturnNetSelectMsg;
                    oldPCNetWorkApply.signalNextFileSelectMessager = SlotNextFileSelectMsg;
                    oldPCWifiPwdApply = new OldPCManager.OldPCWifiPwdApply();
                    oldPCWifiPwdApply.signalReturnMessager = ReturnNetSelectMsg;
                    oldPCWifiPwdApply.signalNextFileSelectMessager = SlotNextFileSelectMsg;
                    oldPCWifiPwdApply.connectFailMessager = NotifyConnectFailHo;
                    oldPCWifiPwdApply.getWifiName = GetWifiName;
                    oldPCWifiPwdApply.setWifiCode = SetWifiCode;
                    oldPCWifiPwdApply.getWifiDevName = GetWifiDevName;
                    oldFileSelect = new OldPCManager.OldPCFileSelect(this);
                    oldFileSelect.getCurrentSelectedSize = GetCurrentSelectedSize;
                    oldFileSelect.objFileFolder = folderPtr;
                    oldFileSelect.signalNextNetDataSendMsg = NextNetDataSendMsg;
                    oldFileSelect.signalReturnNetworkApplyMsg = ReturnNetworkApplyMsg;
                    oldFileSelect.signalTipsPopShow = InitTipsPopShow;
                    // InitFolderData runs right after objFileFolder is set, because the selection
                    // page needs the native folder object to build its data.
                    oldFileSelect.InitFolderData();
                    oldFileSelect.getWifiDevName = GetWifiDevName;
                    oldNetDataSend = new OldPCManager.OldNetDataSend();
                    oldNetDataSend.nextOldMigrateResultSignal = SlotNextMigrateResult;
                    oldNetDataSend.AppMigrateFinishedCb = AppMigrateFinish;
                    oldNetDataSend.SettingMigrateFinishedCb = SettingMigrationFinish;
                    // InitOldMigrateResult must run first, because InitOldMigrateResultHo writes
                    // delegates onto oldMigrateResult. InitOldMigrateResultHo also takes
                    // oldNetDataSend.userCancelled by ref, so oldNetDataSend must already exist,
                    // which it does from the line above.
                    InitOldMigrateResult();
                    InitOldMigrateResultHo();
                    oldMigrateDetailFileFail = new Pages.MigrationDetailsFileFail();
                    oldMigrateDetailFileFail.returnMigrateResultPage = ReturnMigrateResultPage;
                    oldMigrateDetailFileFail.continueTransfer = ContinueTransfer;
                    oldMigrateDetailAppFailed = new Pages.MigrationDetailsAppFailed();
                    oldMigrateDetailAppFailed.returnMigrateResultPage = ReturnMigrateResultPage;
                    oldMigrateDetailAppFailed.continueTransfer = ContinueTransfer;
                    oldMigrateDetailAppSuccess = new Pages.MigrationDetailsAppSuccess();
                    oldMigrateDetailAppSuccess.returnMigrateResultPage = ReturnMigrateResultPage;
                    oldMigrateDetailAppSuccess.continueTransfer = ContinueTransfer;
                    oldMigrateDetailSettingFailed = new Pages.MigrationDetailsSettingFailed();
                    oldMigrateDetailSettingFailed.returnMigrateResultPage = ReturnMigrateResultPage;
                    oldMigrateDetailSettingFailed.continueTransfer = ContinueTransfer;
                    oldMigrateDetailSettingSuccess = new Pages.MigrationDetailsSettingSuccess();
                    oldMigrateDetailSettingSuccess.returnMigrateResultPage = ReturnMigrateResultPage;
                    oldMigrateDetailSettingSuccess.continueTransfer = ContinueTransfer;
                    oldPCGetDevice = new OldPCManager.OldPCGetDevice();
                    oldPCGetDevice.getWifiList = GetWifiList;
                }

                // If the new-PC role was initialised earlier in this session, its state is torn
                // down on a background thread. NewPCReturnMainWindow and UnInitNewPC therefore run
                // off the UI thread while the old-PC page comes up.
                if (newPCIsInit)
                {
                    if (oldPCNetSelect != null)
                    {
                        oldPCNetSelect.SetReturnBtnDisable(false);
                    }
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        CommonData.NewPCReturnMainWindow();
                        UnInitNewPC();
                    }));
                    thread.IsBackground = true;
                    thread.Start();
                    isReturnFromNewPC = false;
                }

                // The device scan restarts on every old-PC Init, even when the pages are reused.
                // The net-select page gets the scanner instance so it can drive further scans
                // itself.
                oldPCGetDevice.StartGetDevice();
                if (oldPCNetSelect != null)
                {
                    oldPCNetSelect.SetOldPCGetDevice(oldPCGetDevice);
                }
                oldPCIsInit = true;
                // The old PC always starts at network selection, so the step indicator is set to
                // step 0.
                proDataControl.Content = new Frame { Content = oldPCNetSelect };
                SetTextLabelStyle(0);
            }
            else if (App.macType == MacType.NEW_PC)
            {
                appExitCallback = OldPcExit;
                continueCallback = NewPCContinueTransfer;
                connectBreakCallback = OnConnectBreakCallback;
                recvFileCallback = OnRecvFileCallback;
                int basicInfoType = 1;
                CommonData.ReportBasicInfo(basicInfoType);
                CommonData.RegisterRecvFileCallback(recvFileCallback);
                // isReturnFromNewPC is set when the user backs out of the new-PC flow. The soft AP
                // is then recreated before the flow is shown again.
                if (isReturnFromNewPC)
                {
                    CommonData.RecreateSoftAp();
                    isReturnFromNewPC = false;
                }

                if (!newPCIsInit)
                {
                    newNetworkDisplay = new NewPCManager.NewNetworkDisplay();
                    newNetworkDisplay.signalNextPCWaitingSelectMsg = ReceiverNextPCWaitingSelectProcess;
                    newPCNetNameShow = new NewPCManager.NewPCNetNameShow();
                    newPCNetNameShow.signalNetWorkDisplay = SlotsNextNetWorkDisplayMsg;
                    newPCNetNameShow.signalReturnMessager = ReceiverChangeReturnProcess;
                    // InitNet runs on a background thread because it produces the network name
                    // asynchronously. On a first Init the page is not shown here:
                    // EnterNewPCNetNamePage runs later, when the SocketConnectSuccess pair code
                    // arrives. A repeat Init shows the page directly through the else branch.
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        InitNewPCNetNamePage();
                    }));
                    thread.IsBackground = true;
                    thread.Start();
                    newPCWaitingSelect = new NewPCManager.NewPCWaitingSelect();
                    newPCWaitingSelect.SlotsCancelDisplay = ReceiverChangeMigrateResult;
                    newNetDataReceiving = new NewPCManager.NewNetDataReceiving();
                    newNetDataReceiving.nextNewMigrateResultSignal = ReceiverChangeMigrateResult;
                    newNetDataReceiving.AppMigrateFinishedCb = AppMigrateFinishNew;
                    newNetDataReceiving.SettingMigrateFinishedCb = SettingMigrateFinishNew;
                    newMigrateResult = new NewPCManager.NewMigrateResult();
                }
                else
                {
                    EnterNewPCNetNamePage();
                }
                newPCIsInit = true;
            }
        }

        /// <summary>
        /// Asks the user on the UI thread and hands the answer back to the calling thread.
        /// Dispatcher.Invoke blocks that thread until the dialog closes. Only an explicit positive
        /// result counts as consent; a dialog closed any other way yields null and therefore false.
        /// It is used both as the checkReTransferCallback and directly by OnStorageSpaceCallBack.
        /// </summary>
        public bool CheckOldPcReTransfer()
        {
            bool reTransferFlag = Dispatcher.Invoke(() =>
            {
                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_USER_RE_TRANSFER").ToString();
                popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_RESUME_FILE").ToString();
                popupMsg.NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_BTN_CANCEL").ToString();
                var dialog = new PopupDialogNoTitle(Window.GetWindow(this), popupMsg, true);
                bool? result = dialog.ShowDialog();
                bool reTransferInner = (result == true) ? true : false;
                LogTools.LOGGER_WARN($"Old pc re transfer, user select={reTransferInner}");
                return reTransferInner;
            });

            return reTransferFlag;
        }

        /// <summary>
        /// Starts sending again by invoking the file-selection page's Next handler with null sender
        /// and arguments, on the UI thread.
        /// </summary>
        public void OldPcReTransfer()
        {
            Dispatcher.Invoke(() =>
            {
                oldFileSelect.NextBtn(null, null);
            });
        }

        /// <summary>
        /// Both pointers are read as UTF-16 strings. The user node is found by comparing each
        /// child's Tag text with userInfo; when several match, the first one wins. If the node has
        /// no target drive list yet, it gets the shared OldPCFileSelect.drives. The drive whose
        /// Name equals disk is then selected by position: with drives named A, B and disk B,
        /// SelectedIndex becomes 1. An unknown user or drive is logged and leaves the selection
        /// unchanged.
        /// </summary>
        public void OldPcUserDataTargetDisk(IntPtr userDataInfoPtr, IntPtr diskPtr)
        {
            string userInfo = Marshal.PtrToStringUni(userDataInfoPtr);
            string disk = Marshal.PtrToStringUni(diskPtr);
            LogTools.LOGGER_WARN($"userInfo = {userInfo}, disk = {disk}");
            PropertyNodeItem targetUserNode = oldFileSelect.UserDataService.UserDataRoot.RootNode
                .Children.FirstOrDefault(node => node.Tag.ToString() == userInfo);
            if (targetUserNode == null)
            {
                LogTools.LOGGER_WARN("User info target node null.");
                return;
            }

            if (targetUserNode.NewDrives == null || targetUserNode.NewDrives.Count == 0)
            {
                targetUserNode.NewDrives = OldPCFileSelect.drives;
            }

            int targetDiskIndex = targetUserNode.NewDrives.FindIndex(d => d.Name == disk);
            if (targetDiskIndex == -1)
            {
                LogTools.LOGGER_WARN($"User info target index not find.");
                return;
            }

            targetUserNode.SelectedIndex = targetDiskIndex;
        }

        /// <summary>
        /// Runs on the old PC when the new PC exits or the server connection drops. It always
        /// disconnects and returns to the original Wi-Fi first. If files are done and apps are
        /// either not needed or done, the exit counts as normal and nothing is shown. Otherwise a
        /// modal dialog explains the failure, and the app shuts down when the dialog closes,
        /// whatever the user does.
        /// </summary>
        public void NewPcExit()
        {
            // 停止应用迁移
            CommonData.OldMacDisConnect();
            CommonData.ConnectOriginWifi();
            // 老机发送完成标记sendFilesFinish已在发送完成回调中设置
            bool recvAppFinishFlag = !needMigrateApps || sendAppFinish;
            if (sendFilesFinish && recvAppFinishFlag)
            {
                return;
            }

            Dispatcher.Invoke(() =>
            {
                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_CONNECT_FAILED_NEW_PC_EXIT").ToString();
                popupMsg.NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_EXIT_NOW").ToString();
                var dialog = new PopupDialogNoTitle(Application.Current.MainWindow, popupMsg, true);
                dialog.ShowDialog();
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Mirror of NewPcExit for the receiving PC. It uses the receive flags and does not
        /// disconnect before deciding.
        /// </summary>
        public void OldPcExit()
        {
            // 新机接收完成标记recvFilesFinish已在接收完成回调中设置
            bool sendAppFinishFlag = !needMigrateApps || recvAppFinish;
            if (recvFilesFinish && sendAppFinishFlag)
            {
                return;
            }

            Dispatcher.Invoke(() =>
            {
                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_CONNECT_FAILED_OLD_PC_EXIT").ToString();
                popupMsg.NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_EXIT_NOW").ToString();
                var dialog = new PopupDialogNoTitle(Application.Current.MainWindow, popupMsg, true);
                dialog.ShowDialog();
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Runs on the new PC when the old PC chooses to continue with another round.
        /// </summary>
        private void NewPCContinueTransfer()
        {
            // 由于时序问题，新机点击继续后disk change回调的触发时机有可能会回落到diskSpaceRefreshTimer的10s
            // 所以此处强行压盘一次
            var drives = SystemTools.GetDriveInfo();
            HandleDiskInfoChanged(drives, false);
            // 这一句是为了老机Connect成功后10s的第一次diskSpaceRefreshTimer不要被阻塞,否则可能会因为调用HandleDiskInfoChanged失去10s定时查询的时机
            if (diskSpaceRefreshTimer != null)
            {
                // Change restarts the countdown, so the next tick comes 10 s from now. It also
                // re-arms a timer that OnRecvFileStatusCallback paused by setting infinite due
                // time and period.
                diskSpaceRefreshTimer.Change(10000, 10000);
            }
            // Cleared so that in the next round GoToNewPCResultPage can advance on file completion
            // alone, unless NeedMigrateApps arrives again.
            needMigrateApps = false;
            ReturnNewPCContinuePage();
        }

        private void OnConnectBreakCallback()
        {
            NotifyConnectBreak();
        }
        private void InitNewPCNetNamePage()
        {
            wifiName = newNetworkDisplay.InitNet();
        }
        /// <summary>
        /// Skipped entirely after a protocol mismatch. Otherwise it fills in the network name,
        /// stops the home page's loading state, shows the network-name page as step 0, and puts
        /// this page into the main window. That relies on cloneHomePage, mainWindow and
        /// proDataMangerPage having been set through the setters.
        /// </summary>
        private void EnterNewPCNetNamePage()
        {
            if (notMatch == true)
            {
                return;
            } else
            {
                Dispatcher.Invoke(() =>
                {
                    newPCNetNameShow.SetWifiNameLabel(wifiName);
                    cloneHomePage.EndLoading();
                    proDataControl.Content = new Frame { Content = newPCNetNameShow };
                    SetTextLabelStyle(0);
                    mainWindow.mainUnderForm.Content = new Frame { Content = proDataMangerPage };
                });
            }
        }

        /// <summary>
        /// Runs on the new PC when app migration completes. The result-page signal is only queued
        /// on the UI thread, so recvAppFinish is set before that signal actually runs.
        /// </summary>
        private void AppMigrateFinishNew(int successNum)
        {
            haveMigrationAppNum = successNum;
            Dispatcher.BeginInvoke((Action)delegate
            {
                if (newNetDataReceiving?.nextNewMigrateResultSignal != null)
                {
                    newNetDataReceiving.nextNewMigrateResultSignal();
                }
            });
            recvAppFinish = true;
        }

        private void SettingMigrateFinishNew(int successNum)
        {
            haveMigrationSettingNum = successNum;
        }

        /// <summary>
        /// Runs on the old PC. The counter is zeroed at once, but it is only counted back up inside
        /// the queued UI delegate, together with building the success and failure lists. Every
        /// success shows the first selectable drive's DisplayName as its target, or an empty string
        /// if there is none. Apps no longer in the selection list get a default icon. For example,
        /// statuses 0, 5, 0 give two successes and one failure, so AppCompare becomes false.
        /// </summary>
        private void AppMigrateFinish(List<AppFinishInfo> finishedApps)
        {
            haveMigrationAppNum = 0;
            Dispatcher.BeginInvoke((Action)delegate
            {
                string targetPath = "";
                if (OldPCFileSelect.drives.Count > 0)
                {
                    targetPath = OldPCFileSelect.drives[0].DisplayName;
                }
                List<Pages.MigrationDetailsAppSuccessModel> getSuccessModels = new List<Pages.MigrationDetailsAppSuccessModel>();
                List<Pages.MigrationDetailsAppFailModel> getFailModels = new List<Pages.MigrationDetailsAppFailModel>();
                object icon = null;
                foreach (var finishedApp in finishedApps)
                {
                    var targetApp = oldFileSelect.apps.FirstOrDefault(app => app.AppName == finishedApp.AppName);
                    if (targetApp == null)
                    {
                        icon = "pack://application:,,,/PCMigration;component/Resource/Image/normal/ic_app.png";
                    }
                    else
                    {
                        icon = targetApp.Icon;
                    }
                    
                    // A DownloadStatus of 0 counts as success. Any other value becomes failure
                    // text through GetAppMigrateError.
                    if (finishedApp.DownloadStatus == 0)
                    {
                        getSuccessModels.Add(new Pages.MigrationDetailsAppSuccessModel()
                        {
                            Icon = icon,
                            FileName = finishedApp.AppName,
                            TargetPath = targetPath
                        });
                        haveMigrationAppNum += 1;
                    }
                    else
                    {
                        getFailModels.Add(new Pages.MigrationDetailsAppFailModel()
                        {
                            Icon = icon,
                            FileName = finishedApp.AppName,
                            FailReason = SystemTools.GetAppMigrateError(finishedApp.DownloadStatus)
                        });
                    }
                }

                int appAndDataSuccessCount = finishedApps.Count(app => app.DownloadStatus == 0);
                int appAndDataFailCount = finishedApps.Count - appAndDataSuccessCount;
                if (appAndDataFailCount > 0)
                {
                    AppCompare = false;
                }
                else
                {
                    AppCompare = true;
                }
                oldMigrateResult.UpdateAppData(appAndDataSuccessCount, appAndDataFailCount);
                oldMigrateDetailAppSuccess.SetDataGridByCache(getSuccessModels);
                oldMigrateDetailAppFailed.SetDataGridByCache(getFailModels);
            });
            sendAppFinish = true;
        }

        /// <summary>
        /// Results are matched to known settings by Id. Unmatched results are left out of both
        /// lists and of haveMigrationSettingNum, but they still count in successCnt and failCnt.
        /// For example, four results with one unknown success give three list rows and successCnt 2
        /// if one known setting also succeeded.
        /// </summary>
        private void SettingMigrationFinish(List<SettingResultInfo> finishedSettings)
        {
            List<Pages.MigrationDetailsSettingSuccessModel> settingSuccessList = new List<Pages.MigrationDetailsSettingSuccessModel>();
            List<Pages.MigrationDetailsSettingFailModel> settingFailedList= new List<Pages.MigrationDetailsSettingFailModel>();
            object icon = null;
            haveMigrationSettingNum = 0;

            foreach (var finishedSetting in finishedSettings)
            {
                var oldSetting = oldFileSelect.systemSettings.FirstOrDefault(setting => setting.Id.Equals(finishedSetting.settingName));
                if (oldSetting != null)
                {
                    icon = oldSetting.Icon;
                    // A resultType of 2 counts as success. Any other value becomes failure text
                    // through GetSettingMigrateError.
                    if (finishedSetting.resultType == 2)
                    {
                        settingSuccessList.Add(new Pages.MigrationDetailsSettingSuccessModel()
                        {
                            Icon = icon,
                            SettingName = oldSetting.Name
                        });
                        haveMigrationSettingNum += 1;
                    }
                    else
                    {
                        settingFailedList.Add(new Pages.MigrationDetailsSettingFailModel()
                        {
                            Icon = icon,
                            SettingName = oldSetting.Name,
                            FailReason = SystemTools.GetSettingMigrateError(finishedSetting.resultType)
                        });
                    }
                }
            }

            int successCnt = finishedSettings.Count(setting => setting.resultType == 2);
            int failCnt = finishedSettings.Count - successCnt;
            // The lists are built on the callback thread, and only the page updates are queued to
            // the UI thread.
            Dispatcher.BeginInvoke((Action)delegate
            {
                oldMigrateResult.UpdateSettingData(successCnt, failCnt);
                oldMigrateDetailSettingSuccess.SetDataGridByCache(settingSuccessList);
                oldMigrateDetailSettingFailed.SetDataGridByCache(settingFailedList);
            });
        }

        /// <summary>
        /// Old-PC file channel messages: 0 advances to the result page, 1 shows the fatal
        /// channel-init dialog, and any other value is only logged.
        /// </summary>
        private void OnSendFileCallback(int msgType, IntPtr ptr)
        {
            LogTools.LOGGER_WARN($"OnSendFileCallback msgType = {msgType}");
            if (msgType == 0)
            {
                GoToOldPCResultPage();
            } else if (msgType == 1)
            {
                ShowInitChannelFail();
            }
        }

        /// <summary>
        /// New-PC file channel messages: only 0 is acted on, by moving to the result page.
        /// </summary>
        private void OnRecvFileCallback(int msgType, IntPtr ptr)
        {
            LogTools.LOGGER_WARN($"OnRecvFileCallback msgType = {msgType}");
            if (msgType == 0)
            {
                GoToNewPCResultPage();
            }
        }

        private void GoToOldPCResultPage()
        {
            Dispatcher.BeginInvoke((Action)delegate
            {
                if (oldNetDataSend?.nextOldMigrateResultSignal != null)
                {
                    oldNetDataSend.nextOldMigrateResultSignal();
                }
            });
        }

        /// <summary>
        /// Tells the user that pairing failed too many times and shuts the app down when the dialog
        /// closes.
        /// </summary>
        private void ShowInitChannelFail()
        {
            Dispatcher.BeginInvoke((Action)delegate
            {
                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Title = Application.Current.FindResource("IDS_PC_CLONE_PAIRING_FAILED_MAX_TIMES").ToString();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_PAIRING_FAILED_MAX_TIMES_CONTENT").ToString();
                popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_QUIT").ToString();
                var dialog = new PopupDialog(Window.GetWindow(this), popupMsg);
                dialog.ShowDialog();
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// When apps are also being migrated, this method does nothing, and AppMigrateFinishNew
        /// moves to the result page instead once the apps are done.
        /// </summary>
        private void GoToNewPCResultPage()
        {
            if (!needMigrateApps)
            {
                Dispatcher.BeginInvoke((Action)delegate
                {
                    if (newNetDataReceiving?.nextNewMigrateResultSignal != null)
                    {
                        newNetDataReceiving.nextNewMigrateResultSignal();
                    }
                });
            }
        }
        
        /// <summary>
        /// Fans each app message out to every page object that currently exists. The other role's
        /// pages are null unless they were created earlier in the session. needMigrateApps is set
        /// before the fan-out, so the pages run after the flag already reflects the message.
        /// </summary>
        private void OnAppMigrateCallback(int msgType, IntPtr ptr)
        {
            if (msgType == (int)AppCallbackType.NeedMigrateApps)
            {
                LogTools.LOGGER_WARN("recv callback, AppCallbackType.NeedMigrateApps");
                needMigrateApps = true;
            }

            if (oldFileSelect != null)
            {
                oldFileSelect.HandleAppMigrateCallback(msgType, ptr);
            }

            if (newNetDataReceiving != null)
            {
                newNetDataReceiving.HandleAppMigrateCallback(msgType, ptr);
            }

            if (oldNetDataSend != null)
            {
                oldNetDataSend.HandleAppMigrateCallback(msgType, ptr);
            }
        }
        
        /// <summary>
        /// Routes each setting stage to a specific role: start and end messages go to the sender or
        /// receiver page. Result and size messages go to whichever of the two pages exist. Unknown
        /// types are only logged.
        /// </summary>
        private void OnSettingMigrateCallback(int msgType, IntPtr ptr)
        {
            LogTools.LOGGER_WARN($"msgType = {msgType}");
            if (msgType == (int)SettingCallbackType.OldDataMigrateStart)
            {
                if (oldNetDataSend != null)
                {
                    oldNetDataSend.HandleSettingMigrateStart();
                }
            }
            else if (msgType == (int)SettingCallbackType.NewDataMigrateStart)
            {
                if (newNetDataReceiving != null)
                {
                    newNetDataReceiving.HandleSettingMigrateStart();
                }
            }
            else if (msgType == (int)SettingCallbackType.OldDataMigrateEnd)
            {
                if (oldNetDataSend != null)
                {
                    oldNetDataSend.HandleSettingMigrateFinish();
                }
            }
            else if (msgType == (int)SettingCallbackType.NewDataMigrateEnd)
            {
                if (newNetDataReceiving != null)
                {
                    newNetDataReceiving.HandleSettingMigrateFinish();
                }
            }
            else if (msgType == (int)SettingCallbackType.GetSettingMigrateResult)
            {
                if (oldNetDataSend != null)
                {
                    oldNetDataSend.SaveSettingResult(ptr);
                }

                if (newNetDataReceiving != null)
                {
                    newNetDataReceiving.SaveSettingResult(ptr);
                }
            }
            else if (msgType == (int)SettingCallbackType.GetSettingResultSize)
            {
                if (oldNetDataSend != null)
                {
                    oldNetDataSend.SetResultSize(ptr);
                }

                if (newNetDataReceiving != null)
                {
                    newNetDataReceiving.SetResultSize(ptr);
                }
            }
        }

        /// <summary>
        /// Lazily creates the tip manager and positions the tip under the window centre. The top is
        /// divided by the DPI scale, but the centre is not: with Top 300 at 144 DPI the base top is
        /// 300 / 1.5 = 200, and with Left 100 and width 1000 the centre is 600. The offsets are
        /// then added to these values.
        /// </summary>
        public void InitTipsPopShow(PageType pageType, string text, double topDistance, double leftDistance, int time = 3)
        {
            if(popTipsPageManager == null)
            {
                popTipsPageManager = new PopTipsPageManager();
            }
            popTipsPageManager.visibleTime.Start();
            double top = Application.Current.MainWindow.Top;
            int dpi = WinApi.GetDpiForWindow(new WindowInteropHelper(Application.Current.MainWindow).Handle);
            float scale = dpi / dpiBase;
            double unscaleCenter = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth / 2;
            popTipsPageManager.InitTipsPop(PageType.TIPS_POP, text, top / scale + topDistance, unscaleCenter + leftDistance , time);
        }

        private void SignToNewNetWorkDisplay()
        {
            Dispatcher.Invoke(() =>
            {
                proDataControl.Content = new Frame { Content = newNetworkDisplay };
                SetTextLabelStyle(0);
            });
        }

        /// <summary>
        /// New-PC hotspot creation failed: after the tip, the new-PC role is torn down, the
        /// original Wi-Fi is restored and the home page stops loading. The other Notify…Fail tips
        /// also reset the display interval to 3 s after showing.
        /// </summary>
        private void NotifyCreateLowWifiFail()
        {
            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                InitTipsPopShow(PageType.TIPS_POP, Application.Current.FindResource("IDS_PC_CLONE_CREATE_WIFI_FAIL").ToString(), Application.Current.MainWindow.Height * topRatio, 0, 3);
                popTipsPageManager.visibleTime.Interval = new TimeSpan(0, 0, 0, 3);
                CommonData.ConnectOriginWifi();
                UnInitNewPC();
                macType = MacType.NONE;
                cloneHomePage.EndLoading();
            });
        }

        private void NotifyCreateHighWifiFail()
        {
            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                InitTipsPopShow(PageType.TIPS_POP, Application.Current.FindResource("IDS_PC_CLONE_CREATE_HIGH_WIFI_FAIL").ToString(), Application.Current.MainWindow.Height * topRatio, 0, 3);
                popTipsPageManager.visibleTime.Interval = new TimeSpan(0, 0, 0, 3);
            });
        }

        /// <summary>
        /// Old-PC connection to the new PC's hotspot failed. The device scan restarts and the
        /// net-select page leaves its loading state, so the user can pick again.
        /// </summary>
        private void NotifyConnectLowWifiFail()
        {
            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                if (oldPCGetDevice != null)
                {
                    oldPCGetDevice.StartGetDevice();
                }

                if (oldPCNetSelect != null)
                {
                    oldPCNetSelect.EndNextLoading();
                }
                InitTipsPopShow(PageType.TIPS_POP, Application.Current.FindResource("IDS_PC_CLONE_CONNECT_WIFI_FAIL").ToString(), Application.Current.MainWindow.Height * topRatio, 0, 3);
                popTipsPageManager.visibleTime.Interval = new TimeSpan(0, 0, 0, 3);
            });
        }

        /// <summary>
        /// HandleConnectFail runs on the callback thread before the queued dialog. The dialog then
        /// ends the app when it closes.
        /// </summary>
        private void NotifyConnectHighWifiFail()
        {
            oldPCNetWorkApply.HandleConnectFail();
            Dispatcher.BeginInvoke((Action)delegate
            {
                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Title = Application.Current.FindResource("IDS_PC_CLONE_CONNECT_FAILED").ToString();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_CONNECT_NEW_WIFI_FAIL").ToString();
                popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_QUIT").ToString();
                var dialog = new PopupDialog(Window.GetWindow(this), popupMsg);
                dialog.ShowDialog();
                Application.Current.Shutdown();
            });
        }

        private void NotifyRetryPair()
        {
            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                InitTipsPopShow(PageType.TIPS_POP, Application.Current.FindResource("IDS_PC_CLONE_REPAIRING").ToString(), Application.Current.MainWindow.Height * topRatio, 0, 3);
                popTipsPageManager.visibleTime.Interval = new TimeSpan(0, 0, 0, 3);
            });
        }

        //配对代码处理
        public void OnConnectPairCallBack(int pairCode,string msg)
        {
            LogTools.LOGGER_WARN($"OnConnectPairCallBack pairCode={pairCode}");
            switch (pairCode)
            {
                case (int)ConnectPairEnum.CreateLowWifiFail:
                    NotifyCreateLowWifiFail();
                    break;

                case (int)ConnectPairEnum.CreateHighWifiSuccess:
                    newNetworkDisplay.ResetPin(msg);
                    break;

                case (int)ConnectPairEnum.CreateHighWifiFail:
                    NotifyCreateHighWifiFail();
                    break;

                case (int)ConnectPairEnum.OldMacConnectSuccess:
                    newNetworkDisplay.SetNewMacNextStatus(true);
                    break;

                case (int)ConnectPairEnum.PairFail:
                    ShowPairingFailedDialog();
                    break;

                case (int)ConnectPairEnum.ProtocolNotMatch:
                    ShowProtocolNotMatchDialog();
                    break;

                case (int)ConnectPairEnum.SocketConnectSuccess:
                    EnterNewPCNetNamePage();
                    break;

                case (int)ConnectPairEnum.SocketConnectFail:
                    NewPcWifiDestroy();
                    break;

                case (int)ConnectPairEnum.SocketConnectionPairSuccess:
                    HandleSocketPairSuccess();
                    break;

                case (int)ConnectPairEnum.ConnectLowWifiFail:
                    NotifyConnectLowWifiFail();
                    break;

                case (int)ConnectPairEnum.ConnectHighWifiFail:
                    NotifyConnectHighWifiFail();
                    break;

                case (int)ConnectPairEnum.NewMacConnectSuccess:
                    oldPCNetWorkApply.SetOldMacNextStatus(true);
                    break;

                case (int)ConnectPairEnum.NewMacConnectFail:
                    oldPCNetWorkApply.SetOldMacNextStatus(false);
                    break;

                case (int)ConnectPairEnum.ServerConnectLost:
                    // appExitCallback is NewPcExit on the old PC and OldPcExit on the new PC, as
                    // assigned in Init.
                    appExitCallback();
                    break;

                case (int)ConnectPairEnum.PinResets:
                    NotifyPinReset();
                    break;

                case (int)ConnectPairEnum.ConnectionBreak:
                    NotifyConnectBreak();
                    break;

                case (int)ConnectPairEnum.RePair:
                    NotifyRetryPair();
                    break;

                case (int)ConnectPairEnum.ReconnectHighWifiSuccess:
                    HandleWifiConnectSuccessHo();
                    break;

                case (int)ConnectPairEnum.ReconnectHighConnectFail:
                    oldPCWifiPwdApply.OldMacConnectFailed("IDS_PC_CLONE_WIFI_PASSWORD_CHECK_TIP");
                    break;

                case (int)ConnectPairEnum.ReconnectHighIpFail:
                    oldPCWifiPwdApply.ConnectFailHo("IDS_PC_CLONE_WIFI_NOT_AVAILABLE_HO");
                    break;

                case (int)ConnectPairEnum.ReconnectHighSocketFail:
                    oldPCWifiPwdApply.OldMacConnectFailed("IDS_PC_CLONE_CONNECT_WIFI_FAIL");
                    break;

                case (int)ConnectPairEnum.OldInitSocketFail:
                    oldPCWifiPwdApply.ConnectFailHo("IDS_PC_CLONE_WIFI_EXCEPTION_HO");
                    break;

                case (int)ConnectPairEnum.ReconnectSuccess:
                    HandleWifiReConnectSuccessHo();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Touches the page and opens a dialog without marshalling, so callers must be on the UI
        /// thread. Only a positive result returns to network selection, with firstInitOldPc set so
        /// the device scan runs as on first entry.
        /// </summary>
        private void NotifyConnectFailHo(string errorIds)
        {
            PopupMsg popupMsg = new PopupMsg();
            popupMsg.Title = Application.Current.FindResource("IDS_PC_CLONE_CONNECT_FAILED").ToString();
            popupMsg.Content = Application.Current.FindResource(errorIds).ToString();
            popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_GOT_IT").ToString();
            var dialog = new PopupDialogNoTitle(Application.Current.MainWindow, popupMsg, true);
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                proDataControl.Content = new Frame { Content = oldPCNetSelect };
                OldPCGetDevice.firstInitOldPc = true;
                oldPCGetDevice.StartGetDevice();
                oldPCNetSelect.ReResearch();
            }
        }

        /// <summary>
        /// Invoke blocks the reporting thread until the user closes the dialog, and the app then
        /// shuts down whatever the result.
        /// </summary>
        private void NotifyConnectBreak()
        {
            Dispatcher.Invoke(() =>
            {
                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_RECONNECT_FAIL").ToString();
                popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_EXIT_NOW").ToString();
                var dialog = new PopupDialogNoTitle(Application.Current.MainWindow, popupMsg, true);
                dialog.ShowDialog();
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Too many wrong pins: the pin entry is cleared and the warning text on the network-apply
        /// page is made visible.
        /// </summary>
        private void NotifyPinReset()
        {
            Dispatcher.Invoke(() =>
            {
                oldPCNetWorkApply.ResetCode();
                oldPCNetWorkApply.wifiPasswordCheck.Text = Application.Current.FindResource("IDS_PC_CLONE_TOO_MANY_TIMES_WRONG_PIN").ToString();
                oldPCNetWorkApply.wifiPasswordCheck.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// If the home page is already showing, the user has left the flow, so the hotspot loss is
        /// ignored. Otherwise the app ends after the dialog closes.
        /// </summary>
        private void NewPcWifiDestroy()
        {
            Dispatcher.Invoke(() =>
            {
                if (mainWindow.mainUnderForm.Content is Frame currentHomeFrame && currentHomeFrame.Content is CloneHomePage)
                {
                    return;
                }
                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_NEW_WIFI_DESTORY").ToString();
                popupMsg.NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_EXIT_NOW").ToString();
                var dialog = new PopupDialogNoTitle(Application.Current.MainWindow, popupMsg, true);
                dialog.ShowDialog();
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// pairSucc is set first so that a ProtocolNotMatch code arriving afterwards is ignored.
        /// The next page depends on the role.
        /// </summary>
        private void HandleSocketPairSuccess()
        {
            pairSucc = true;
            //状态合法性判断
            if (App.macType == MacType.OLD_PC)
            {
                SlotsNextNetWorkApplyMsg();
            }
            else if (App.macType == MacType.NEW_PC)
            {
                SignToNewNetWorkDisplay();
            }
        }

        /// <summary>
        /// Authentication blocks on connecting and on BeginAuth, so it runs on a background thread.
        /// Only the old PC acts on this code.
        /// </summary>
        private void HandleWifiConnectSuccessHo()
        {
            if (App.macType == MacType.OLD_PC)
            {
                Thread thread = new Thread(new ThreadStart(InitBeginAuthHo));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Callbacks are registered before connecting, so that messages arriving right after
        /// authentication already have handlers. pinCode must have been stored through SetWifiCode
        /// first, because its Length is read here. On success only QueryFreeSpace is called. A
        /// version mismatch gets a dialog naming which side is older. Every other result, including
        /// a failed connect, exits the reconnect procedure and shows the connect-failure page.
        /// </summary>
        public void InitBeginAuthHo()
        {
            storageSpaceCallBack = OnStorageSpaceCallBack;
            CommonData.RegisterStorageSpaceCallback(storageSpaceCallBack);
            fileResumeCallback = OnFileResumeCallback;
            CommonData.RegisterFileResumeCallback(fileResumeCallback);
            tranferCompleteCallBack = OnTranferCompleteCallBack;
            netWorkBreakCallBack = NotifyConnectBreakHo;
            fileTotalSizeCallBack = OnFileSizeCallBack;
            // The second callback slot is passed as null, so no handler is registered for it.
            CommonData.RegisterHmosTranferCallback(netWorkBreakCallBack, null, tranferCompleteCallBack, fileTotalSizeCallBack);
            CommonData.SetSocketBackupPort(pinCode, pinCode.Length);
            if (CommonData.ConnectHmos())
            {
                int ret = CommonData.BeginAuth(pinCode, pinCode.Length);
                CommonData.ReportAuthResult(ret);
                if (ret == (int)AuthReturnEnum.Success)
                {
                    LogTools.LOGGER_WARN("Auth Success");
                    //认证成功查询磁盘空间
                    CommonData.QueryFreeSpace();
                }
                else if ((int)AuthReturnEnum.DevVersionLower == ret)
                {
                    NotifyVersionLower("IDS_PC_CLONE_LOCAL_VERSION_LOW_HO");
                }
                else if ((int)AuthReturnEnum.TermVersionLower == ret)
                {
                    NotifyVersionLower("IDS_PC_CLONE_TERM_VERSION_LOW_HO");
                }
                else
                {
                    CommonData.ExitReconnectWifiProc();
                    oldPCWifiPwdApply.ConnectFailHo("IDS_PC_CLONE_SOCKET_CONNECT_FAIL_HO");
                }
            }
            else
            {
                CommonData.ReportSocketConnectFail();
                CommonData.ExitReconnectWifiProc();
                oldPCWifiPwdApply.ConnectFailHo("IDS_PC_CLONE_SOCKET_CONNECT_FAIL_HO");
            }
        }

        /// <summary>
        /// Only a negative (false) result shuts the app down. A dialog closed without choosing
        /// returns null and leaves the app running.
        /// </summary>
        private void NotifyVersionLower(string idsVerLower)
        {
            Dispatcher.Invoke(() =>
            {
                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Content = Application.Current.FindResource(idsVerLower).ToString();
                popupMsg.NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_EXIT_NOW").ToString();
                var dialog = new PopupDialogNoTitle(Application.Current.MainWindow, popupMsg, true);
                bool? result = dialog.ShowDialog();
                if (result == false)
                {
                    Application.Current.Shutdown();
                }
            });
        }

        private void OnFileResumeCallback()
        {
            oldPCWifiPwdApply.Resuming();
        }

        /// <summary>
        /// Reports the new PC's free and total space to the selection page as "/_total_free_". For
        /// example, total 256000 and free 128000 give "/_256000_128000_". When breakTrans is set,
        /// it waits for the selection tree, asks whether to resume and then either prepares a
        /// resumed send or discards the partial data. exSD and exSD's totals are not used.
        /// </summary>
        private void OnStorageSpaceCallBack(long inSD, long exSD, long inSDTotal, bool breakTrans)
        {
            LogTools.LOGGER_WARN($"get StorageSpace freeSize = {inSD}, totalSize = {inSDTotal}, break = {breakTrans}");
            string freeSpace = Convert.ToString(inSD);
            string totalSize = Convert.ToString(inSDTotal);
            SetNewMachineStatusHo("/_" + totalSize + "_" + freeSpace + "_");
            //断点传输
            if (breakTrans == true)
            {
                // 等待TreeNode建树结束，确保所有Node的Path属性已被设置(如果正确)
                WaitDirTreeBuildFinish();
                // This runs on the callback thread, so CheckOldPcReTransfer's blocking Invoke
                // holds this thread, not the UI thread, while the user decides.
                if (CheckOldPcReTransfer())
                {
                    LogTools.LOGGER_WARN("start re transfer");
                    // 包括userData在内的所有选中数据重新迁移
                    string processDir = "C:\\ProgramData\\Comms\\PCMigration\\db_cache";
                    // Directory.Move fails when the destination already exists, so any old cache
                    // directory is deleted before the receive directory is moved into its place.
                    if (Directory.Exists(processDir))
                    {
                        Directory.Delete(processDir, true);
                    }
                    // 临时接收文件目录为db_cache目录，处理Obi应用备份时的权限问题
                    Directory.Move("C:\\ProgramData\\Comms\\PCMigration\\TmpReceiveDir", processDir);
                    hmosBreakTrans = true;
                    Dispatcher.Invoke(() =>
                    {
                        // Resending starts with 0 selected apps on the UI thread. Because
                        // hmosBreakTrans is now true, StartSendFilesEx receives the resume flag.
                        NextNetDataSendMsg(0);
                    });
                }
                else
                {
                    // The user declined, so the partially received directory is removed and a
                    // later transfer starts clean.
                    string tmpFileDir = "C:\\ProgramData\\Comms\\PCMigration\\TmpReceiveDir";
                    if (Directory.Exists(tmpFileDir))
                    {
                        Directory.Delete(tmpFileDir, true);
                    }
                }
            }
        }

        /// <summary>
        /// Polls every 100 ms with no upper bound, blocking the calling thread until the selection
        /// page reports that its directory tree is built.
        /// </summary>
        private void WaitDirTreeBuildFinish()
        {
            while (!oldFileSelect.GetDirBuildFinish())
            {
                Thread.Sleep(waitInterval);
            }

            LogTools.LOGGER_WARN("dir build finish");
        }

        /// <summary>
        /// Returns the new PC to the home page: restores the original Wi-Fi, stops the back-button
        /// loading state and clears the role held on this page.
        /// </summary>
        private void BackMainWindow()
        {
            Dispatcher.Invoke(() =>
            {
                CommonData.ConnectOriginWifi();
                if (newPCNetNameShow != null)
                {
                    newPCNetNameShow.EndBackingLoading();
                }
                macType = MacType.NONE;
                mainWindow.mainUnderForm.Content = new Frame { Content = cloneHomePage };
            });
        }

        //消息回调
        public void GetWifiList(List<Tuple<string, string, int>> wifiList)
        {
            Dispatcher.Invoke(() =>
            {
                if (oldPCNetSelect != null)
                {
                    oldPCNetSelect.InitWiFiTable(wifiList);
                }
            });
        }

        /// <summary>
        /// These getters and setters relay values between old-PC sub-pages that have no references
        /// to one another. The get methods write through ref, so a name that was never set comes
        /// back as null.
        /// </summary>
        public void SetWifiName(string name)
        {
            tempWifiName = name;
        }

        public void GetWifiName(ref string name)
        {
            name = tempWifiName;
        }

        public void SetWifiDevName(string wifiDevName)
        {
            tempWifiDevName = wifiDevName;
        }

        public void GetWifiDevName(ref string wifiDevName)
        {
            wifiDevName = tempWifiDevName;
        }

        public void SetWifiCode(string pincode)
        {
            pinCode = pincode;
        }

        /// <summary>
        /// The selection page reports its selected size here. OnFileSizeCallBack may later
        /// overwrite it with the size the transfer reports.
        /// </summary>
        public void GetCurrentSelectedSize(double CurrentSelectedSize)
        {
            currentSelectedSize = CurrentSelectedSize;
        }

        public void ClearSelectWifiList()
        {
            Dispatcher.Invoke(() =>
            {
                if (oldPCGetDevice != null)
                {
                    oldPCGetDevice.ClearSelectWifiList();
                }
            });
        }

        /// <summary>
        /// Drops every new-PC page so the next Init rebuilds them, disposes the disk timer and puts
        /// the build stage back to UNINIT.
        /// </summary>
        public void UnInitNewPC()
        {
            newPCIsInit = false;
            newNetworkDisplay = null;
            newPCNetNameShow = null;
            newPCWaitingSelect = null;
            newNetDataReceiving = null;
            newMigrateResult = null;
            diskSpaceRefreshTimer?.Dispose();
            diskSpaceRefreshTimer = null;
            CommonData.SetBuildStage((int)StateTransferType.UNINIT);
        }

        /// <summary>
        /// Teardown order matters. Scan and build timers stop first and scansResult is cleared, the
        /// device thread is ended, and the connect stage is set to UNINIT before the tree is
        /// released. releaseTree runs on a background thread and reads oldFileSelect, so
        /// oldFileSelect is not nulled here; releaseTree clears it itself. Wi-Fi, profile and
        /// service cleanup follow.
        /// </summary>
        public void UnInitOldPC()
        {
            // 停止扫描文件树定时器，保证能退出DataTransferService例程
            if (oldFileSelect != null && oldFileSelect.dirScansTimer != null)
            {
                oldFileSelect.dirScansTimer.Stop();
                oldFileSelect.scansResult = false;
            }

            if (oldFileSelect != null && oldFileSelect.dirBuildTimer != null)
            {
                oldFileSelect.dirBuildTimer.Stop();
            }
            // 停止更新老机WIFI列表定时器
            if (oldPCGetDevice != null)
            {
                oldPCGetDevice.DeleteThread();
            }

            // 退出agent
            CommonData.SetConnectStage((int)StateTransferType.UNINIT);
            releaseTreeThread = new Thread(new ThreadStart(releaseTree));
            releaseTreeThread.IsBackground = true;
            releaseTreeThread.Start();
            oldPCIsInit = false;
            oldPCNetSelect = null;
            oldPCNetWorkApply = null;
            oldNetDataSend = null;
            oldMigrateResult = null;
            oldMigrateDetailFileFail = null;
            oldMigrateDetailAppFailed = null;
            oldMigrateDetailAppSuccess = null;
            oldPCGetDevice = null;
            CommonData.ConnectOriginWifi();
            CommonData.DeleteProfile();
            CommonData.UnInitService();
            macType = MacType.NONE;
        }
        /// <summary>
        /// Back-button handler for both roles. The new PC keeps its pages, marks the return so the
        /// next Init recreates the soft AP, and stops the disk timer. The old PC is fully torn down
        /// and then signals the clone home page.
        /// </summary>
        public void ReceiverChangeReturnProcess()
        {
            if (App.macType == MacType.NEW_PC)
            {
                isReturnFromNewPC = true;
                diskSpaceRefreshTimer?.Dispose();
                diskSpaceRefreshTimer = null;
                BackMainWindow();
            }
            else
            {
                UnInitOldPC();
                if (signalReturn != null)
                {
                    signalReturn();
                }
            }
        }

        /// <summary>
        /// Leaves the flow after a protocol mismatch. The new PC first puts its build state machine
        /// back to CONNECT.
        /// </summary>
        private void MatchReturnProcess()
        {
            if (App.macType == MacType.NEW_PC)
            {
                // 状态机复原
                CommonData.SetBuildStage((int)StateTransferType.CONNECT);
            }
            Dispatcher.Invoke(() =>
            {
                mainWindow.mainUnderForm.Content = new Frame { Content = cloneHomePage };
            });
        }

        /// <summary>
        /// Releases the native folder tree behind the selection page and then drops the page
        /// reference.
        /// </summary>
        public void releaseTree()
        {
            if (oldFileSelect != null)
            {
                CommonData.UnInit(oldFileSelect.objFileFolder);
            }
            oldFileSelect = null;
            return;
        }

        /// <summary>
        /// Pair success on the old PC: the net-select page leaves its loading state and the pin
        /// entry page is shown.
        /// </summary>
        public void SlotsNextNetWorkApplyMsg()
        {
            Dispatcher.Invoke(() =>
            {
                oldPCNetSelect.EndNextLoading();
                SetTextLabelStyle(0);
                proDataControl.Content = new Frame { Content = oldPCNetWorkApply };
            });
        }

        /// <summary>
        /// Same as above, but the Wi-Fi password page is shown instead.
        /// </summary>
        public void SlotsNextWifiPwdApplyMsg()
        {
            Dispatcher.Invoke(() =>
            {
                oldPCNetSelect.EndNextLoading();
                SetTextLabelStyle(0);
                proDataControl.Content = new Frame { Content = oldPCWifiPwdApply };
            });
        }

        /// <summary>
        /// Unlike ShowInitChannelFail, this dialog keeps the app running. The scan restarts so the
        /// user can try another device.
        /// </summary>
        private void ShowPairingFailedDialog()
        {
            Dispatcher.Invoke(() =>
            {
                if (oldPCNetSelect != null)
                {
                    oldPCNetSelect.EndNextLoading();
                }

                if (oldPCGetDevice != null)
                {
                    oldPCGetDevice.StartGetDevice();
                }

                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Title = Application.Current.FindResource("IDS_PC_CLONE_PAIRING_FAILED_MAX_TIMES").ToString();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_PAIRING_FAILED_MAX_TIMES_CONTENT").ToString();
                popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_GOT_IT").ToString();
                var dialog = new PopupDialog(Window.GetWindow(this), popupMsg);
                dialog.ShowDialog();
            });
        }
        /// <summary>
        /// Marks the mismatch, stops scanning and leaves the connection, fully tearing down the old
        /// PC or disconnecting the new PC. It then offers to open the download page. Accepting
        /// starts the network check with a 20 s tip; declining returns home at once.
        /// </summary>
        private void ShowProtocolNotMatchDialog()
        {
            if (pairSucc == true)
            {
                LogTools.LOGGER_ERROR("pairSucc, other error");
                return;
            }
            notMatch = true;
            Dispatcher.Invoke(() =>
            {
                //退出当前流程
                if (oldPCNetSelect != null)
                {
                    oldPCNetSelect.EndNextLoading();
                }

                if (oldPCGetDevice != null)
                {
                    oldPCGetDevice.DeleteThread();
                }

                if (App.macType == MacType.OLD_PC)
                {
                    CommonData.OldMacDisConnect();
                    UnInitOldPC();
                }
                else
                {
                    CommonData.SetBuildStage((int)StateTransferType.DISCONNECT);
                    CommonData.ConnectOriginWifi();
                }

                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Title = Application.Current.FindResource("IDS_PC_CLONE_PROTOCOL_NOT_MATCH").ToString();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_PROTOCOL_NOT_MATCH_CONTENT").ToString();
                popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_OPEN_OFFICIAL").ToString();
                popupMsg.NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_CANCEL").ToString();
                var dialog = new PopupDialog(Application.Current.MainWindow, popupMsg);
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    StartCheckNetwork();
                    InitTipsPopShow(PageType.TIPS_POP, Application.Current.FindResource("IDS_PC_CLONE_WAIT_NET_CONNECT").ToString(), Application.Current.MainWindow.Height * topRatio, 0, 20);
                }
                else
                {
                    MatchReturnProcess();
                }
            });
        }

        /// <summary>
        /// Runs up to three checks on a background thread. A result of 0 opens the page and returns
        /// home; 1 waits 3 s and tries again; any other value stops. For example, results 1, 1, 1
        /// reach the error dialog after about 9 s, and results 1 then 2 reach it after about 3 s.
        /// </summary>
        private void StartCheckNetwork()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                for (int index = 0; index < 3; index++)
                {
                    int netState = CommonData.CheckNetworkOK();
                    if (netState == 0)
                    {
                        OpenCloneUrl();
                        ClearPopTips();
                        MatchReturnProcess();
                        return;
                    }

                    if (netState == 1)
                    {
                        Thread.Sleep(3000);
                        continue;
                    }
                    break;
                }

                Dispatcher.Invoke(() =>
                {
                    ClearPopTips();
                    Model.PopupMsg popupMsg = new Model.PopupMsg();
                    popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_WAIT_NET_CONNECT_ERROR").ToString();
                    popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_GOT_IT").ToString();
                    var dialog = new PopupDialogNoTitle(Application.Current.MainWindow, popupMsg, true);
                    dialog.ShowDialog();
                    MatchReturnProcess();
                });
            }));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Closes the tip window on the UI thread, if a tip manager has ever been created.
        /// </summary>
        private void ClearPopTips()
        {
            Dispatcher.Invoke(() =>
            {
                if (popTipsPageManager != null)
                {
                    popTipsPageManager.unionTipsPage.Close();
                }
            });
        }

        /// <summary>
        /// Takes the first url element whose urlName attribute is "downloadaddr" from the config
        /// file next to the executable. Exceptions from loading, attribute lookup or starting the
        /// process are caught and logged.
        /// </summary>
        private void OpenCloneUrl()
        {
            try
            {
                string targetPath = "";
                XmlDocument doc = new XmlDocument();
                doc.Load(AppDomain.CurrentDomain.BaseDirectory + "config\\hw_pc_app_migration_config.xml");
                XmlNodeList nodeList = doc.GetElementsByTagName("url");
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes["urlName"].Value == "downloadaddr")
                    {
                        targetPath = node.Attributes["urlAddr"].Value;
                        break;
                    }
                }
                Process.Start(targetPath);
            }
            catch (Exception ex)
            {
                LogTools.LOGGER_ERROR($"OpenCloneUrl error = {ex}");
            }
        }

        /// <summary>
        /// Called from the send-channel thread after IntSendSocket succeeds. It switches the shared
        /// state to the Windows-target mode and opens the control channel with appExitCallback. It
        /// then reads the new PC's disk string, registers for later disk changes and shows the
        /// selection page as step 1.
        /// </summary>
        private void SetNewMachineStatus()
        {
            CommonData.SetCloneMode((int)StateTransferType.ADAPTER);
            CommonData.cloneMode = NewPCPlat.NEW_PC_WIN;
            CommonData.selectMode = true;
            CommonData.InitControlChannel(appExitCallback);
            oldPCNetWorkApply.ConnectSuccess();
            try
            {
                string newPcDiskInfo = "";
                LogTools.LOGGER_WARN("connected to new pc.");
                newPcDiskInfo = CommonData.RecvMsgFromNewMachine(newPcDiskInfo);
                diskChangeCb = OnNewPcDiskSpaceChanged;
                CommonData.RegisterDiskChangeCallback(diskChangeCb);
                // KeepAlive on a field-held delegate only guarantees reachability up to this
                // point. The instance field is what keeps the delegate alive afterwards.
                GC.KeepAlive(diskChangeCb);
                Dispatcher.Invoke(() =>
                {
                    oldFileSelect.SettingTotalSize(newPcDiskInfo, "");
                    proDataControl.Content = new Frame { Content = oldFileSelect };
                    SetTextLabelStyle(1);
                });
            }
            catch (Exception ex)
            {
                LogTools.LOGGER_ERROR($"SetNewMachineStatus error = {ex}");
            }        
        }

        /// <summary>
        /// HMOS counterpart of SetNewMachineStatus. The disk string comes from
        /// OnStorageSpaceCallBack instead of a socket read, and no control channel is opened here.
        /// </summary>
        private void SetNewMachineStatusHo(string newPcDiskInfo)
        {
            CommonData.SetCloneMode((int)StateTransferType.HMOS);
            CommonData.cloneMode = NewPCPlat.NEW_PC_HMOS;
            CommonData.selectMode = true;
            oldPCWifiPwdApply.ConnectSuccess();
            try
            {
                Dispatcher.Invoke(() =>
                {
                    oldFileSelect.SettingTotalSize(newPcDiskInfo, "");
                    proDataControl.Content = new Frame { Content = oldFileSelect };
                    SetTextLabelStyle(1);
                });
            }
            catch (Exception ex)
            {
                LogTools.LOGGER_ERROR($"SetNewMachineStatus error = {ex}");
            }
        }

        /// <summary>
        /// Sends one report per recognised physical disk, tagged with the current role. Any WMI
        /// failure is logged and stops the reporting.
        /// </summary>
        public void ReportDiskInfo()
        {
            try
            {
                LogTools.LOGGER_WARN("ReportDiskInfo");
                List<string> diskList = GetDiskTypeList();
                foreach (string diskType in diskList)
                {
                    CommonData.ReportDiskInfo((int)App.macType, diskType);
                }
            }
            catch (Exception ex)
            {
                LogTools.LOGGER_ERROR($"ReportDiskInfo error = {ex}");
            }
            
        }

        /// <summary>
        /// The first status report of a round pauses the disk timer and shows the receiving page
        /// initialised with the total size. The step indicator moves to step 2.
        /// </summary>
        public void OnRecvFileStatusCallback(CommonData.RecvDataStatus status)
        {
            if (recvProgressStarted == false)
            {
                if (diskSpaceRefreshTimer != null)
                {
                    // 不再执行周期性空间更新，避免可能影响传输
                    diskSpaceRefreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                Dispatcher.Invoke(() =>
                {
                    newNetDataReceiving.ReSetProgress();
                    proDataControl.Content = new Frame { Content = newNetDataReceiving };
                    if (newPCWaitingSelect != null)
                    {
                        newPCWaitingSelect.StopAnimation();
                    }
                    SetTextLabelStyle(2);
                    newNetDataReceiving.Init(status.totalFileSize);
                    recvProgressStarted = true;
                });
            }
        }

        public void OnRecvFileChangeCallback([MarshalAs(UnmanagedType.LPWStr)] string currentFileName, int fileNameLen)
        {
            // 由于现在新机会记录失败信息，所以不再显示当前接收文件
        }

        public void OnRecvFileErrorCallback(int errorCode)
        {
        }
        /// <summary>
        /// Stores the received byte count for the result text. Progress is forced to 100 only when
        /// something was received, so an empty transfer keeps its progress value.
        /// </summary>
        public void OnRecvFileFinishCallback(int successNum, int failNum, long recvFileSize, IntPtr failedRecords)
        {
            haveMigrationTotalSize = recvFileSize;
            recvFilesFinish = true;
            Dispatcher.BeginInvoke((Action)delegate
            {
                if (recvFileSize != 0)
                {
                    newNetDataReceiving.SettingProgress(100);
                }
                newNetDataReceiving.StopUpdateDataTimer();
            });
        }
        /// <summary>
        /// FinishMigrationApp is called once for each open owned window before that window closes.
        /// The result page is then shown.
        /// </summary>
        public void OnRecvFileCancelCallback()
        {
            Dispatcher.BeginInvoke((Action)delegate
            {
                foreach (Window w in Application.Current.MainWindow.OwnedWindows)
                {
                    if (w != null)
                    {
                        CommonData.FinishMigrationApp();
                        w.Close();
                    }
                }
                if (newNetDataReceiving?.nextNewMigrateResultSignal != null)
                {
                    newNetDataReceiving.nextNewMigrateResultSignal();
                }
            });
        }

        /// <summary>
        /// Step index 0 to 3 selects the highlighted column. Ellipses sit at even child positions
        /// of ellipseLine, so step 2 uses label 2, ellipse child 4 and bottom text 2. ellipseLine
        /// therefore needs at least 2 × (label count − 1) + 1 children.
        /// </summary>
        public void SetTextLabelStyle(int step)
        {
            for (int index = 0; index < tipLabel.Children.Count; index++)
            {
                if (index == step)
                {
                    SetTextHighLight((Label)tipLabel.Children[index], (Ellipse)ellipseLine.Children[index * 2], (TextBlock)bottomLabel.Children[index]);
                }
                else
                {
                    SetTextNormal((Label)tipLabel.Children[index], (Ellipse)ellipseLine.Children[index * 2], (TextBlock)bottomLabel.Children[index]);
                }
            }
        }

        public void SetTextHighLight(Label textlabel, Ellipse ellipse, TextBlock label)
        {
            textlabel.FontSize = 24;
            textlabel.Foreground = new SolidColorBrush(Color.FromRgb(10,89,247));
            textlabel.Opacity = 1;
            ellipse.Fill = new SolidColorBrush(Color.FromRgb(10, 89, 247));
            ellipse.Opacity = 0.4;
            ellipse.StrokeThickness = 0;
            // Only the bottom text named txtBlockForFileSize gets a summary. HMOS mode shows a
            // fixed report string, the new PC a summary of apps, size and settings, and the old PC
            // the same summary plus the new PC's model.
            if (label.Name == "txtBlockForFileSize")
            {
                if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
                {
                    label.Text = Application.Current.FindResource("IDS_PC_CLONE_CHECK_REPORT_HO").ToString();
                }
                else if (App.macType == MacType.NEW_PC)
                {
                    label.Text = LanguageHelper.GetThisMigrationInfo(haveMigrationAppNum, haveMigrationTotalSize, haveMigrationSettingNum);
                }
                else
                {
                    label.Text = LanguageHelper.GetThisMigrationInfoNew(haveMigrationAppNum, haveMigrationTotalSize, haveMigrationSettingNum, newPcModel);
                }
            }
            label.Visibility = Visibility.Visible;
        }

        public void SetTextNormal(Label textlabel, Ellipse ellipse, TextBlock label)
        {
            textlabel.FontSize = 16;
            textlabel.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            textlabel.Opacity = 0.4;
            ellipse.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            ellipse.Opacity = 0.2;
            ellipse.StrokeThickness = 1;
            label.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Prepares the new PC for a transfer. The receive delegates are kept in fields so that
        /// ReturnNewPCContinuePage can pass the same instances to StartRecvFiles again. Drives are
        /// captured before the socket starts, so NewConnectSuccessRec can send them as soon as the
        /// old PC connects.
        /// </summary>
        public void ReceiverNextPCWaitingSelectProcess()
        {
            recvFileStatusCallback = OnRecvFileStatusCallback;
            recvFileChangeCallback = OnRecvFileChangeCallback;
            recvFileErrorCallback = OnRecvFileErrorCallback;
            recvFileFinishCallback = OnRecvFileFinishCallback;
            recvFileCancelCallback = OnRecvFileCancelCallback;
            LogTools.LOGGER_WARN("Start get server driver info.");
            serverSimpleDrives = SystemTools.GetDriveInfo();
            LogTools.LOGGER_WARN($"Finish get server driver info, size = {serverSimpleDrives.Count}");

            connectSuccessCallback = NewConnectSuccessRec;
            CommonData.IntSocket(connectSuccessCallback, appExitCallback, continueCallback, connectBreakCallback);            
            CommonData.StartRecvFiles(recvFileStatusCallback, recvFileChangeCallback, recvFileErrorCallback, recvFileFinishCallback, recvFileCancelCallback);
            ReportDiskInfo();
            GC.KeepAlive(recvFileStatusCallback);
            GC.KeepAlive(recvFileChangeCallback);
            GC.KeepAlive(recvFileErrorCallback);
            GC.KeepAlive(recvFileFinishCallback);
            GC.KeepAlive(recvFileCancelCallback);
        }

        // 连接后定时（10s）触发以及本端磁盘空间收到对端传来的变化时触发
        private void HandleDiskInfoChanged(List<SimpleDriveInfo> infos, bool firstSend)
        {
            driveInfos = infos;
            string driveInfoStr = "";
            foreach (SimpleDriveInfo info in driveInfos)
            {
                driveInfoStr += info.Name + "_" + info.TotalSize + "_" + info.TotalFreeSpace + "_";
            }

            LogTools.LOGGER_WARN("new pc disk info changed, info=" + driveInfoStr);
            if (firstSend)
            {
                string pcName = System.Windows.Forms.SystemInformation.ComputerName;
                if (pcName.Contains("_"))
                {
                    driveInfoStr += "newPCname:";
                }
                driveInfoStr += pcName;
                CommonData.SendMsgToOldMachine(driveInfoStr);
            }
            else
            {
                CommonData.SendDiskInfoToOldMachine(driveInfoStr);
            }
        }

        /// <summary>
        /// Old PC connected: the waiting page is shown as step 1 and the initial disk list is sent.
        /// The 10 s timer is created only if none exists yet.
        /// </summary>
        private void NewConnectSuccessRec()
        {
            LogTools.LOGGER_WARN("Server connect success.");
            newNetworkDisplay.ConnectSuccess();
            Dispatcher.BeginInvoke((Action)delegate
            {
                proDataControl.Content = new Frame { Content = newPCWaitingSelect };
                newPCWaitingSelect.StartAnimation();
                LogTools.LOGGER_WARN("connected to old pc.");
                SetTextLabelStyle(1);
            });

            // 发送首次磁盘信息
            HandleDiskInfoChanged(serverSimpleDrives, true);

            if (diskSpaceRefreshTimer == null)
            {
                // Created on the first connect after start, a return home or UnInitNewPC; later
                // connects reuse the same timer, so CheckNewPcDiskSpaceChange keeps comparing
                // against the driveInfos last sent.
                diskSpaceRefreshTimer = new System.Threading.Timer(CheckNewPcDiskSpaceChange, null, 10000, 10000);
            }
        }

        // 每10s查询并比较新机磁盘空间变化，当变化大于50mb时判定为发生变化
        private void CheckNewPcDiskSpaceChange(Object state)
        {
            List<SimpleDriveInfo> newDrives = SystemTools.GetDriveInfo();
            // A drive added or removed changes the count; the comparison is index-based, so
            // mismatched lists are not compared out of alignment: the new list is not sent in this
            // case, but becomes the baseline for the next comparison.
            if (driveInfos.Count != newDrives.Count)
            {
                driveInfos = newDrives;
                return;
            }

            for (int index = 0; index < newDrives.Count; index++)
            {
                long diff = newDrives[index].TotalFreeSpace - driveInfos[index].TotalFreeSpace;
                long abs = Math.Abs(diff);
                if (abs < miniChangeMB)
                {
                    continue;
                }

                HandleDiskInfoChanged(newDrives, false);
                break;
            }
        }
        

        /// <summary>
        /// Channel setup and path exchange block, so they run on a background thread instead of the
        /// UI thread.
        /// </summary>
        public void SlotNextFileSelectMsg()
        {
            Thread thread = new Thread(new ThreadStart(InitSendChannelPathAndReport));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The order matters: the send channel and new-PC status come first, then the path exchange
        /// (which waits for the file scan), then the basic-info report.
        /// </summary>
        public void InitSendChannelPathAndReport()
        {
            InitSendChannel();
            ExchangeUserAndAppPath();
            OldPcBasicInfoReport();
        }

        private void InitSendChannel()
        {
            bool ret = CommonData.IntSendSocket(checkReTransferCallback, reTransferCallback, userDataTargetDiskCallback);
            if (!ret)
            {
                LogTools.LOGGER_ERROR($"IntSendSocket fail");
            }
            else
            {
                SetNewMachineStatus();
            }
        }

        /// <summary>
        /// Polls every 100 ms with no upper bound until the selection page's scan finishes, and
        /// only then tells the server to send user paths and requests the new PC's app paths.
        /// </summary>
        private void ExchangeUserAndAppPath()
        {
            LogTools.LOGGER_WARN($"Old PC file tree scans result = {oldFileSelect.scansResult}");
            while (oldFileSelect.scansResult == false)
            {
                Thread.Sleep(waitInterval);
            }
            LogTools.LOGGER_WARN("Old PC file tree scans finish.");
            CommonData.NotifyServerSendUserPath();
            CommonData.RequestNewPcAppPathInfo();
            LogTools.LOGGER_WARN("User path and app path exchange finish.");
        }

        private void OldPcBasicInfoReport()
        {
            CommonData.SendBasicInfoReportToNewMachine();
            ReportDiskInfo();
        }

        /// <summary>
        /// Marks the connection FINISH and builds the result frame for the target mode. The Windows
        /// result page clears all selections once it has loaded. HMOS rebuilds its result page with
        /// the current cancel and compare flags and, unless either side cancelled, reads the
        /// completed-task count. timeSpan is only set in OnSendFileFinishCallback, so the HMOS path
        /// shows whatever value it last held.
        /// </summary>
        public void SlotNextMigrateResult()
        {
            CommonData.SetConnectStage((int)StateTransferType.FINISH);
            // 不关心跨平台
            Frame frame = new Frame() { Content = null };
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                frame.Content = oldMigrateResult;
                frame.Loaded += ResultPageLoaded;
            }
            else if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                CommonData.ExitReconnectWifiProc();
                oldMigrateResultHo = new OldPCManager.OldMigrateResultHo(ref oldNetDataSend.userCancelled, ref NewMachineCancel, FileCompare, AppCompare);
                if (oldNetDataSend.userCancelled == false && NewMachineCancel == false)
                {
                    int nodeSize = Marshal.SizeOf(typeof(TaskInfoNodeStruct));
                    // GetAllTaskInfo fills one TaskInfoNodeStruct in an unmanaged buffer of
                    // exactly that size, which is copied out and freed before use.
                    IntPtr head = IntPtr.Zero;
                    // 使用完后需要通过Marshal.FreeHGlobal()释放内存
                    head = Marshal.AllocHGlobal(nodeSize);
                    CommonData.GetAllTaskInfo(head, 1); // 1-显示的任务类型0，3
                    TaskInfoNodeStruct taskInfoNodeStruct = Marshal.PtrToStructure<TaskInfoNodeStruct>(head);
                    int completeCount = taskInfoNodeStruct.completeNums;
                    Marshal.FreeHGlobal(head);
                    oldMigrateResultHo.SetResultDataText(haveMigrationTotalSize, completeCount,
                        haveMigrationAppNum, haveMigrationSettingNum);
                }
                frame.Content = oldMigrateResultHo;
            }
            proDataControl.Content = frame;
            SetTextLabelStyle(3);
            oldNetDataSend.StopTopMiddleTimer();
            oldMigrateResult.SetSpendTimeText(timeSpan);
        }

        private void ResultPageLoaded(object sender, RoutedEventArgs e)
        {
            UnselectAllOldPCData();
        }

        /// <summary>
        /// New-PC result page: the build stage is set to FINISH and the receiving page's top timer
        /// is stopped.
        /// </summary>
        public void ReceiverChangeMigrateResult()
        {
            CommonData.SetBuildStage((int)StateTransferType.FINISH);
            proDataControl.Content = new Frame { Content = newMigrateResult };
            SetTextLabelStyle(3);
            newNetDataReceiving.StopTopMiddleTimer();
        }

        public void OnSendFileSizeCallBack(Common.FileSizeInfo fileInfo)
        {
            // Only the first size report initialises the progress view; sendProgressStarted is cleared
            // again in ReturnOldPCContinuePage.
            if (!sendProgressStarted)
            {
                Dispatcher.Invoke(() =>
                {
                    oldNetDataSend.Init(fileInfo.totalFileSize);
                    sendProgressStarted = true;
                });
            }
        }
        public void OnSendFileChangeCallback([MarshalAs(UnmanagedType.LPWStr)] string currentFileName, int fileNameLen)
        {
            // 由于现在老机会记录失败信息，所以不再显示当前发送文件
        }
        /// <summary>
        /// Every send error code is handled the same way: the reconnect-failed dialog is shown and
        /// the app exits.
        /// </summary>
        public void OnSendFileErrorCallback(int errorCode)
        {
            NotifyConnectBreak();
        }

        /// <summary>
        /// 同文件传输一致，第三方迁移应用选择全部，那么在迁移过程中点击取消或断连时，也应该将实际未发送的应用加入到取消原因(HOMOS-168)
        /// 对一般取消(不处理的情况):
        /// 点击全部/都不选为一般取消；若在back键时因一般取消而检测frontPack列表中存在节点子勾选，也弹出取消迁移弹窗(全都不选的情况，仍然弹出弹窗-对齐HOMOS-144)
        /// 对断连取消(不处理的情况):
        /// 一般取消优先级高于断连取消，因若断连会将未完成的应用记录在stack列表中；一般取消只存在frontPack列表中，故一般取消也不做处理
        /// 即使点击back并选择停止迁移，也不再继续执行应用取消逻辑
        /// </summary>
        private void PrepareAllAppsCancelRecords()
        {
            // This method only acts when the user cancelled and at least one app is checked. It
            // then lists every checked app that is not app data as failed with the cancel reason
            // and reports 0 successes. For example, three checked apps of which one is IsAppData
            // give count 2 and UpdateAppData(0, 2).
            needMigrateApps = oldFileSelect.AppInfo.Children.FindAll(app => app.IsChecked.HasValue && app.IsChecked.Value).Count > 0;
            if (!oldNetDataSend.userCancelled || !needMigrateApps)
            {
                LogTools.LOGGER_WARN($"userCancelled = {oldNetDataSend.userCancelled},"
                    + $"needMigrateApps = {needMigrateApps}");
                return;
            }

            List<Pages.MigrationDetailsAppFailModel> getFailModels = new List<MigrationDetailsAppFailModel>();
            int count = 0;
            foreach (AppInfo appInfo in oldFileSelect.apps)
            {
                if (appInfo.IsChecked == true && appInfo.IsAppData == false)
                {
                    ++count;
                    MigrationDetailsAppFailModel failModel = new MigrationDetailsAppFailModel();
                    failModel.Icon = appInfo.Icon;
                    failModel.FileName = appInfo.AppName;
                    failModel.FailReason = SystemTools.GetAppMigrateError(-1); // push failed: 取消
                    getFailModels.Add(failModel);
                }
            }
            oldMigrateDetailAppFailed.SetDataGridByCache(getFailModels);
            oldMigrateResult.UpdateAppData(0, count);
        }

        /// <summary>
        /// Runs on the old PC's callback thread. The failed records are copied out of unmanaged
        /// memory before anything is queued, so the pointer is only read during this call. Elapsed
        /// time and success or fail counts are recorded at once, while the detail grids,
        /// cancelled-app records and final progress are applied on the UI thread.
        /// </summary>
        public void OnSendFileFinishCallback(int successNum, int failNum, long sendFileSize, IntPtr failedRecordsPtr)
        {
            haveMigrationTotalSize = sendFileSize;
            List<Common.MigrationRecordFileStruct> failedFileRecords = new List<Common.MigrationRecordFileStruct>();
            GetFailedDataFromPtr(failNum, failedRecordsPtr, failedFileRecords);
            // If the start time was never set, migrationStartTime is still MinValue and the elapsed time
            // covers the whole range since then.
            timeSpan = DateTime.Now.Subtract(migrationStartTime);
            oldMigrateResult.FlushInfo(successNum, failNum);
            _migrationRecords = MigrationDetailsFileFail.ModelToViewModel(failedFileRecords);

            Dispatcher.BeginInvoke((Action)delegate
            {
                oldMigrateDetailFileFail.SetDataGridByCache(_migrationRecords);
                PrepareAllAppsCancelRecords(); //第三方应用迁移部分
                if (sendFileSize != 0)
                {
                    //判断是不是小于1,先设病100%
                    oldNetDataSend.SettingProgress(100, true);
                }
                oldNetDataSend.StopUpdateDataTimer();
            });
            sendFilesFinish = true;
        }

        /// <summary>
        /// Reads failNum structs laid out back to back from the pointer. Record i is at offset i ×
        /// the struct size, so the third record starts at 2 × size. A count of 0 or less reads
        /// nothing.
        /// </summary>
        private void GetFailedDataFromPtr(int failNum, IntPtr failedRecordsPtr,
         List<Common.MigrationRecordFileStruct> tempList)
        {
            if (failNum <= 0)
            {
                return;
            }
            //unions already change to pointer, so pointer address are difference
            int fileRecordSize = Marshal.SizeOf(typeof(Common.MigrationRecordFileStruct));

            IntPtr ptrUnions = failedRecordsPtr;
            for (int i = 0; i < failNum; i++)
            {
                #pragma warning disable 0618
                Common.MigrationRecordFileStruct unions = (Common.MigrationRecordFileStruct)Marshal.PtrToStructure(
                   IntPtr.Add(ptrUnions, i * fileRecordSize), typeof(Common.MigrationRecordFileStruct));
                #pragma warning restore 0618
                tempList.Add(unions);
            }
        }

        /// <summary>
        /// HMOS network break: the disconnect dialog is shown and the app exits when it closes.
        /// </summary>
        private void NotifyConnectBreakHo()
        {
            LogTools.LOGGER_ERROR($"connect is break");
            Dispatcher.Invoke(() =>
            {
                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_CONTROL_CHANNEL_DISCONNECT").ToString();
                popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_EXIT_NOW").ToString();
                var dialog = new PopupDialogNoTitle(Application.Current.MainWindow, popupMsg, true);
                dialog.ShowDialog();
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Starts sending for the current target mode. On a Windows target, the model name is the
        /// device name minus its last five characters: a 12-character name keeps its first 7. Names
        /// of five characters or fewer leave newPcModel unchanged. On HMOS with Wifi160 support and
        /// a large selection, the user may switch to high speed. That path returns early, and
        /// StartWifi160Succ later performs the send start and page switch.
        /// </summary>
        public void NextNetDataSendMsg(int totalSelectedApps)
        {
            // 不关心跨平台
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                sendFileSizeCallBack = OnSendFileSizeCallBack;
                sendFileChangeCallback = OnSendFileChangeCallback;
                sendFileErrorCallback = OnSendFileErrorCallback;
                sendFileFinishCallback = OnSendFileFinishCallback;
                cancelCallBack = OnSendFileCancelCallback;
                if (tempWifiDevName.Length > 5)
                {
                    newPcModel = tempWifiDevName.Substring(0, tempWifiDevName.Length - 5);
                    CommonData.SetNewPcModelInfo(newPcModel);
                }
                
                CommonData.StartSendFiles(sendFileSizeCallBack, sendFileChangeCallback, sendFileErrorCallback, sendFileFinishCallback, cancelCallBack, oldFileSelect.objFileFolder);
                GC.KeepAlive(sendFileSizeCallBack);
                GC.KeepAlive(sendFileChangeCallback);
                GC.KeepAlive(sendFileErrorCallback);
                GC.KeepAlive(sendFileFinishCallback);
                GC.KeepAlive(cancelCallBack);
                oldNetDataSend.TotalApps = totalSelectedApps;
            }
            else if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                if (CommonData.IsSupportWifi160() && currentSelectedSize >= minWifiSize)
                {
                    PopupMsg popupMsg = new PopupMsg();
                    popupMsg.Title = Application.Current.FindResource("IDS_PC_CLONE_HIGH_SPEED").ToString();
                    popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_HIGH_SPEED_CONTENT").ToString();
                    popupMsg.NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_HIGH_SPEED_SKIP").ToString();
                    popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_HIGH_SPEED_AGREE").ToString();
                    var dialog = new PopupDialog(Application.Current.MainWindow, popupMsg);
                    bool? result = dialog.ShowDialog();
                    if (result == true)
                    {
                        StartWifi160();
                        return;
                    }
                }
                CommonData.StartSendFilesEx(hmosBreakTrans);
            }
            oldNetDataSend.ReSetProgress();
            proDataControl.Content = new Frame { Content = oldNetDataSend };
            SetTextLabelStyle(2);
            migrationStartTime = DateTime.Now;//记录迁移开始时间
        }

        /// <summary>
        /// The worker waits 500 ms, disconnects, waits 15 s and restarts the adapter. It then polls
        /// reconnSucc every 500 ms up to 360 times, about 180 s. After that it tries ConnectHmos up
        /// to four times before failing, then authenticates. The progress dialog is closed before
        /// the outcome is acted on. ShowDialog keeps the UI modal until StartWifi160Finish or
        /// StartWifi160Fail closes it.
        /// </summary>
        private void StartWifi160()
        {
            CommonData.ReportAuthResult((int)QualityInfoUpload.WIFI160_CONNECT_SUCCESS);
            CommonData.StartWifi160Transmission();
            wifi160ProcessBars = new Wifi160ProcessBars(Application.Current.MainWindow);
            Thread thread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(500);
                CommonData.DisconnectHmos();
                Thread.Sleep(15000);
                CommonData.RestartWirelessAdapter(false);
                reconnSucc = false;
                int totalTime = 0;
                while (!reconnSucc && totalTime < 360)
                {
                    totalTime += 1;
                    Thread.Sleep(500);
                }

                if (!reconnSucc)
                {
                    LogTools.LOGGER_ERROR("re connect error");
                }
                int tried = 0;
                while (!CommonData.ConnectHmos())
                {
                    if ((++tried) > 3)
                    {
                        StartWifi160Fail();
                        return;
                    }
                }
                int ret = CommonData.BeginAuth(pinCode, pinCode.Length);
                CommonData.ReportAuthResult(ret);
                StartWifi160Finish();
                if (ret == (int)AuthReturnEnum.Success)
                {
                    StartWifi160Succ();
                }
                else
                {
                    StartWifi160Fail();
                }
            }));
            thread.Start();
            wifi160ProcessBars.ShowDialog();//该方法会阻塞线程
        }

        /// <summary>
        /// Set from the pair-code thread and read by the Wifi160 worker thread's polling loop.
        /// </summary>
        private void HandleWifiReConnectSuccessHo()
        {
            LogTools.LOGGER_WARN("HandleWifiReConnectSuccessHo");
            reconnSucc = true;
        }

        private void StartWifi160Finish()
        {
            LogTools.LOGGER_WARN("StartWifi160Finish");
            Dispatcher.Invoke(() =>
            {
                if (wifi160ProcessBars != null)
                {
                    wifi160ProcessBars.SetFinish();
                    wifi160ProcessBars.Close();
                }
            });
        }

        /// <summary>
        /// Closes the progress dialog if it is open, then ends the app after the reconnect-failed
        /// dialog.
        /// </summary>
        private void StartWifi160Fail()
        {
            LogTools.LOGGER_ERROR("StartWifi160Fail");
            Dispatcher.Invoke(() =>
            {
                if (wifi160ProcessBars != null)
                {
                    wifi160ProcessBars.Close();
                }
                PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_RECONNECT_FAIL").ToString();
                popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_EXIT_NOW").ToString();
                var dialog = new PopupDialogNoTitle(Window.GetWindow(this), popupMsg, true);
                dialog.ShowDialog();
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Starts the HMOS send without the resume flag and shows the sending page as step 2,
        /// recording the new start time.
        /// </summary>
        private void StartWifi160Succ()
        {
            LogTools.LOGGER_WARN("StartWifi160Succ");
            Dispatcher.Invoke(() =>
            {
                CommonData.StartSendFilesEx(false);
                oldNetDataSend.ReSetProgress();
                proDataControl.Content = new Frame { Content = oldNetDataSend };
                SetTextLabelStyle(2);
                migrationStartTime = DateTime.Now;//记录迁移开始时间
            });
        }

        /// <summary>
        /// An errCode equal to newMachineCancelCode marks the round as cancelled by the new PC. The
        /// predicted size is compared exactly with the sent size; a mismatch clears FileCompare,
        /// and a match leaves its earlier value unchanged. The finish flag is set before the queued
        /// UI work runs.
        /// </summary>
        public void OnTranferCompleteCallBack(int errCode, long sendFileSize, int appNum, int settingsNum, int bookmarksNum)
        {
            if (errCode == newMachineCancelCode)
            {
                NewMachineCancel = true;
                LogTools.LOGGER_INFO($"errCode = {errCode}, NewMachineCancel = {NewMachineCancel}");
            }
            haveMigrationAppNum = appNum;
            haveMigrationTotalSize = sendFileSize;
            haveMigrationSettingNum = settingsNum;
            LogTools.LOGGER_INFO($"haveMigrationTotalSize = {haveMigrationTotalSize}");
            if (currentSelectedSize != sendFileSize)
            {
                FileCompare = false;
                LogTools.LOGGER_WARN($"Predicted Filesize is not equal to actual Filesize,FileCompareResult = {FileCompare}");
            }
            else
            {
                LogTools.LOGGER_INFO($"Predicted Filesize is equal to actual Filesize,FileCompareResult = {FileCompare}");
            }
            Dispatcher.BeginInvoke((Action)delegate
            {
                oldNetDataSend.SettingProgress(100, true);
                GoToOldPCResultPage();
                oldNetDataSend.StopUpdateDataTimer();
            });
            sendFilesFinish = true;
        }
        /// <summary>
        /// Only the first report initialises progress. It also replaces currentSelectedSize, so
        /// OnTranferCompleteCallBack compares the sent size with this reported total.
        /// </summary>
        public void OnFileSizeCallBack(long fileSize)
        {
            if (!sendProgressStarted)
            {
                Dispatcher.Invoke(() =>
                {
                    oldNetDataSend.Init(fileSize);
                    currentSelectedSize = fileSize;
                    sendProgressStarted = true;
                });
            }
        }

        /// <summary>
        /// 处理磁盘空间变化回调函数
        /// </summary>
        /// <param name="ptr">磁盘信息字符串指针</param>
        private void OnNewPcDiskSpaceChanged(IntPtr ptr)
        {
            string newPcDisk = Marshal.PtrToStringUni(ptr);
            if (string.IsNullOrEmpty(newPcDisk))
            {
                return;
            }

            if (oldFileSelect != null)
            {
                oldFileSelect.RefreshNewPcFreeSpace(newPcDisk);
            }
        }

        private void OnSendFileCancelCallback()
        {
            oldNetDataSend.userCancelled = true;
        }

        public void ReturnNetworkApplyMsg()
        {
            SetTextLabelStyle(0);
            proDataControl.Content = new Frame { Content = oldPCNetWorkApply };
        }

        //进入一开始的WIFI选择界面
        public void ReturnNetSelectMsg()
        {
            oldPCGetDevice.StartGetDevice();
            SetTextLabelStyle(0);
            proDataControl.Content = new Frame { Content = oldPCNetSelect };
        }

        //进入显示当前传输的新机WIFI名称界面
        public void SlotsNextNetWorkDisplayMsg()
        {
            SetTextLabelStyle(0);
            proDataControl.Content = new Frame { Content = newNetworkDisplay };
        }

        /// <summary>
        /// Shows the detail page matching the chosen result category. Values not handled below
        /// leave the current page in place.
        /// </summary>
        public void NextMigrateResultDetailPage(MigrationDetailEnum detailEnum)
        {
            LogTools.LOGGER_WARN($"open migrate instant details, type={detailEnum}");
            if (detailEnum == MigrationDetailEnum.FileFailed)
            {
                proDataControl.Content = new Frame { Content = oldMigrateDetailFileFail };
            }
            else if (detailEnum == MigrationDetailEnum.AppSuccess)
            {
                proDataControl.Content = new Frame { Content = oldMigrateDetailAppSuccess };
            }
            else if (detailEnum == MigrationDetailEnum.AppFailed)
            {
                proDataControl.Content = new Frame { Content = oldMigrateDetailAppFailed };
            }
            else if (detailEnum == MigrationDetailEnum.SettingSuccess)
            {
                proDataControl.Content = new Frame { Content = oldMigrateDetailSettingSuccess };
            }
            else if (detailEnum == MigrationDetailEnum.SettingFailed)
            {
                proDataControl.Content = new Frame { Content = oldMigrateDetailSettingFailed };
            }
        }
        
        /// <summary>
        /// Queued on the UI thread: clears every selection root in the page and then resets the
        /// shared selection state and app list.
        /// </summary>
        private void UnselectAllOldPCData()
        {
            Dispatcher.BeginInvoke((Action)delegate
            {
                ObservableCollection<PropertyNodeItem> fileTreeNode = oldFileSelect.AllFileNodeSource;
                foreach (var item in fileTreeNode)
                {
                    item.IsChecked = false;
                }
                oldFileSelect.AppInfo.IsChecked = false;
                oldFileSelect.UserDataService.UserDataRoot.RootNode.IsChecked = false;
                oldFileSelect.SysSettingService.SysSettingRoot.Selected = false;
                CommonData.UnSelectRoot();
                CommonData.InitAppList();
            });
        }

        /// <summary>
        /// Prepares the old PC for another round. The per-round flags are cleared, a fresh Windows
        /// result page is built and the counters are zeroed. The connect stage is set to INIT
        /// before the socket reconnects, so the new round starts from a clean state.
        /// </summary>
        private void ReturnOldPCContinuePage()
        {
            Dispatcher.BeginInvoke((Action)delegate
            {
                SetTextLabelStyle(1);
                proDataControl.Content = new Frame { Content = oldFileSelect };
                LogTools.LOGGER_WARN("Return continue page.");
                oldNetDataSend.userCancelled = false;
                sendProgressStarted = false;
                sendFilesFinish = false;
                sendAppFinish = false;
                oldFileSelect.SetAllFileNum(0);
                InitOldMigrateResult();
                RecoverMigrateResultPage();
                CommonData.SetConnectStage((int)StateTransferType.INIT); // 这句确保本次迁移不受上次影响
                CommonData.ReConnectSocket();
            });
        }

        /// <summary>
        /// Creates a fresh Windows result page, wired back to the detail navigation and the
        /// continue handler.
        /// </summary>
        private void InitOldMigrateResult()
        {
            oldMigrateResult = new OldPCManager.OldMigrateResult();
            oldMigrateResult.nextMigrateResultDetailPage = NextMigrateResultDetailPage;
            oldMigrateResult.continueTransfer = ContinueTransfer;
        }

        /// <summary>
        /// The HMOS page captures userCancelled and NewMachineCancel by ref. FileCompare and
        /// AppCompare are passed as they are at construction, which is why SlotNextMigrateResult
        /// rebuilds it with current values.
        /// </summary>
        private void InitOldMigrateResultHo()
        {
            oldMigrateResultHo = new OldPCManager.OldMigrateResultHo(ref oldNetDataSend.userCancelled, ref NewMachineCancel, FileCompare, AppCompare);
            oldMigrateResultHo.SetResultDataText(haveMigrationTotalSize, 0, haveMigrationAppNum, haveMigrationSettingNum);
            oldMigrateResult.nextMigrateResultDetailPage = NextMigrateResultDetailPage;
            oldMigrateResult.continueTransfer = ContinueTransfer;
        }

        private void RecoverMigrateResultPage()
        {
            haveMigrationTotalSize = 0;
            haveMigrationAppNum = 0;
            haveMigrationSettingNum = 0;
        }

        /// <summary>
        /// Mirror of ReturnOldPCContinuePage for the receiver. The socket is re-accepted and the
        /// stage reset before the WLAN disconnect, and receiving restarts with the same delegate
        /// instances kept in the fields.
        /// </summary>
        private void ReturnNewPCContinuePage()
        {
            Dispatcher.BeginInvoke((Action)delegate
            {
                proDataControl.Content = new Frame { Content = newPCWaitingSelect };
                newPCWaitingSelect.StartAnimation();
                LogTools.LOGGER_WARN("Return continue page.");
                recvProgressStarted = false;
                recvFilesFinish = false;
                recvAppFinish = false;
                RecoverMigrateResultPage();
                CommonData.ReAcceptSocket();
                CommonData.SetBuildStage((int)StateTransferType.INIT); // 这句确保本次迁移不受上次影响
                CommonData.DisConnectWlan(); // 内部销毁热点，停止加入wifi热点，恢复wifi已有配置，断开已连接上的wifi
                CommonData.StartRecvFiles(recvFileStatusCallback, recvFileChangeCallback, recvFileErrorCallback, recvFileFinishCallback, recvFileCancelCallback);
                SetTextLabelStyle(1);
            });
        }

        /// <summary>
        /// Reads AppPath under HKLM. A missing key yields an empty string, which turns the launch
        /// path in ContinueTransfer into a bare "\\PCMigration.exe".
        /// </summary>
        private string GetInstallPath()
        {
            string installPath = "SOFTWARE\\PCMigration\\";
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(installPath);
            if (rk == null)
            {
                return "";
            }
            return rk.GetValue("AppPath").ToString();
        }

        //异常重启应用：先结束应用再拉起应用
        public void ContinueTransfer()
        {
            LogTools.LOGGER_WARN("Continue button is clicked.");
            bool isControlChannelLive = CommonData.IsControlChannelLive();
            if (isControlChannelLive == true)
            {
                CommonData.NotifyServerContinueTransfer();
                ReturnOldPCContinuePage();
            }
            else
            {
                Model.PopupMsg popupMsg = new Model.PopupMsg();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_CONTROL_CHANNEL_DISCONNECT").ToString();
                popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_GOT_IT").ToString();
                var dialog = new PopupDialogNoTitle(Window.GetWindow(this), popupMsg, true);
                dialog.ShowDialog();
                Process InstallProcess = new Process();
                InstallProcess.StartInfo.FileName = GetInstallPath() + "\\PCMigration.exe";
                InstallProcess.StartInfo.Arguments = "Reboot PCMigration";
                InstallProcess.Start();
                Application.Current.Shutdown();
            }
        }
        
        /// <summary>
        /// 调用WMI查找MSFT_PhysicalDisk，TSDN获取磁盘支持
        /// </summary>
        /// <returns>磁盘类型列表</returns>
        public List<string> GetDiskTypeList()
        {
            // 切换所连接的WMI命名空间
            List<string> diskTypeList = new List<string>();
            ManagementScope scope = new ManagementScope(@"\\.\root\microsoft\windows\storage");
            scope.Connect();

            // 查询
            ObjectQuery query = new ObjectQuery("SELECT * FROM MSFT_PhysicalDisk");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            using (ManagementObjectCollection pds = searcher.Get())
            {
                foreach (ManagementObject pd in pds)
                {
                    using (pd)
                    {
                        string diskType = "";
                        if (pd["MediaType"] != null && ushort.TryParse(pd["MediaType"].ToString(), out var mediaType)
                            && mediaTypeMap.Keys.Contains(mediaType))
                        {
                            diskType = mediaTypeMap[mediaType];
                            diskTypeList.Add(diskType);
                        }
                    }
                }
            }

            return diskTypeList;
        }

        /// <summary>
        /// 扫描结果上报
        /// </summary>
        public void ReportScanResult()
        {
            if (oldPCGetDevice == null)
            {
                return;
            }
            if (oldPCGetDevice.scanResult == (int)ScanState.SCAN_WIFI_FIND && oldPCGetDevice.scanWifiCount > 0)
            {
                //扫描成功
                oldPCGetDevice.Report();
            }
        }

        /// <summary>
        /// Returns from a detail page to the result page of the active target mode.
        /// </summary>
        public void ReturnMigrateResultPage()
        {
            //不关心跨平台
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                proDataControl.Content = new Frame { Content = oldMigrateResult };
            }
            else if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                proDataControl.Content = new Frame { Content = oldMigrateResultHo };
            }
        }

        public void setCloneHomePage(CloneHomePage cloneHomePage)
        {
            this.cloneHomePage = cloneHomePage;
        }

        public void setMainWindow(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        public void setProDataMangerPage(ProDataMangerPage proDataMangerPage)
        {
            this.proDataMangerPage = proDataMangerPage;
        }
    }
}
