/*
 * Runs the old-PC selection page: it shows the local file tree, apps, browsers and system
 * settings, lets the user tick what to migrate, and checks that the new PC has room for it. Folder
 * contents and selection state live in a native tree held by objFileFolder. The page asks
 * CommonData for counts, sizes and children and mirrors them into PropertyNodeItem nodes bound to
 * the tree and the data grids. Start-up runs in order: the constructor starts the loading
 * animation and the scan timer, InitFolderData builds the native tree on a worker thread,
 * IsTreeBuildFinish sets scansResult, and InitDisk then loads the menus and drive nodes. The new
 * PC's disk info arrives through SettingTotalSize and RefreshNewPcFreeSpace, which fill drives,
 * disks and the byte totals that each tick and each target-disk change then adjusts, before
 * NextBtn checks capacity once more and starts the send.
 */
using PCMigration.Model;
using PCMigration.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using TextBlock = System.Windows.Controls.TextBlock;
using Timer = System.Timers.Timer;
using Path = System.IO.Path;
using PCMigration.PopWndManager;
using PCMigration.Tools;
using PCMigration.Common;

namespace PCMigration.OldPCManager
{
    /// <summary>
    /// OldPCFileSelect.xaml 的交互逻辑
    /// </summary>
    public partial class OldPCFileSelect : System.Windows.Controls.Page, INotifyPropertyChanged
    {
        private SystemSettingService systemSettingService;
        public IntPtr objFileFolder;
        /// <summary>
        /// Static hooks that the constructor points at this instance's methods, so code without a
        /// reference to the page can reach it. A page constructed later replaces the target.
        /// </summary>
        public static Action<bool?, bool?, bool?> UpdateHasFileOrAppSelectedEvent = null;

        public static Action<bool?, string> UpdateGroupAppSelectedEvent = null;

        /// <summary>
        /// These rates serve GetAverageSpeedPerSecond twice: FIX_SPEED_20 and FIX_SPEED_30 are also
        /// the average-file-size thresholds, and every FIX_SPEED value is a bytes-per-second rate
        /// for the time estimate.
        /// </summary>
        private const double FIX_SPEED_80 = 83.88608E6;

        private const double FIX_SPEED_70 = 73.40032E6;

        private const double FIX_SPEED_60 = 62.91456E6;

        private const double FIX_SPEED_50 = 52.4288E6;

        private const double FIX_SPEED_20 = 20.97152E6;

        private const double FIX_SPEED_30 = 31.45728E6;

        /// <summary>
        /// For an HMOS target, NextBtn refuses to continue while the new PC's reported free space
        /// is below these 3,000,000,000 bytes.
        /// </summary>
        private const long EXT_SIZE = 3000000000;

        private const int MAX_PERCENTAGE = 100;

        /// <summary>
        /// Milliseconds. Two clicks on the same tree toggle closer together than this count as a
        /// double click, and the click worker waits this long before acting.
        /// </summary>
        private const int interval = 200;

        /// <summary>
        /// Row widths: winWidth and hmosWidth go to app rows depending on the clone mode, and
        /// hmosFileWidth goes to the user-data roots when the target is HMOS.
        /// </summary>
        private const int winWidth = 400;

        private const int hmosWidth = 475;

        private const int hmosFileWidth = 378;

        private const int appShowTime = 7;

        private static string newPCComputerName = "";

        private static string newPCComputerNameHMOS = "";

        /// <summary>
        /// Static flag. A preview mouse-down on a tree item sets it and one on a toggle button
        /// clears it. UpdateCheckedList reads it to decide whether a check change also opens that
        /// folder in the grid.
        /// </summary>
        private static bool _treeCheckBoxClick = true;

        private UserDataService userDataService = new UserDataService();

        private int currentExpandDepth = 0;

        /// <summary>
        /// A System.Timers.Timer, so its ticks arrive on a pool thread; it drives the loading
        /// animation until EndLoading stops it.
        /// </summary>
        private Timer loadingTimer = new Timer();

        /// <summary>
        /// Stored by the WechatRequestDataPath callback; GenerateApp uses its first character to
        /// preselect the drive of the data row.
        /// </summary>
        private string wechatDataTargetPath = string.Empty;

        public ProDataMangerPage dataManagerPage = null;

        public SystemSettingModel _systemSettingModel = null;

        /// <summary>
        /// Static list of the new PC's drives, cleared and refilled by SettingTotalSize. App rows
        /// share this list, while tree rows receive clones so each row keeps its own selection
        /// state.
        /// </summary>
        public static List<TargetDrive> drives = new List<TargetDrive>();

        private Stopwatch stopWatch = new Stopwatch();

        private long usrDataSize = 0;
        /// <summary>
        /// Milliseconds, since one millisecond is 10,000 ticks.
        /// </summary>
        private long lastClickTime = DateTime.Now.Ticks / 10000;
        private ToggleButton lastClickNode = null;
        /// <summary>
        /// Starts with no count and a maximum of one; only a detected double click releases it,
        /// which wakes a waiting click worker early.
        /// </summary>
        private Semaphore semaphore = new Semaphore(0, 1);
        private bool isDoubleClick = false;
        private bool hasFileOrAppSelected = false;
        public bool scansResult = false;
        /// <summary>
        /// Moves START, then RUNNING, then FINISH across InitDisk ticks, and only for an HMOS
        /// target.
        /// </summary>
        public FilterStatus fileFilterStatus = FilterStatus.START;
        public NextNetDataSendSignal signalNextNetDataSendMsg = null;
        public ReturnNetworkApplySignal signalReturnNetworkApplyMsg = null;
        public TipsPopShow signalTipsPopShow = null;

        /// <summary>
        /// Set by InitData on its worker thread after every drive node is added and the UI wiring
        /// has run.
        /// </summary>
        private bool isDirBuildFinish = false;

        /// <summary>
        /// The drive nodes bound to innerTree; each is added through the dispatcher because the
        /// collection is bound to the UI.
        /// </summary>
        private ObservableCollection<PropertyNodeItem> nodSource = new ObservableCollection<PropertyNodeItem>();
        private List<DataGrid> datagrids = new List<DataGrid>();
        public List<AppInfo> apps = new List<AppInfo>();
        public List<BrowserInfo> browsers = new List<BrowserInfo>();
        public List<SystemSetting> systemSettings = new List<SystemSetting>();

        private List<DiskInfo> diskNameList = new List<DiskInfo>();
        private Timer folderTimer = new Timer();
        public DispatcherTimer dirScansTimer = new DispatcherTimer();
        public DispatcherTimer dirBuildTimer = new DispatcherTimer();

        /// <summary>
        /// Bytes the new PC would hold: its used space when the disk info arrived plus the net size
        /// of the current selection. Every capacity check compares this with newMachineTotalSize.
        /// </summary>
        private double allFilesSize = 0;
        private long newMachineTotalSize = 0;
        private long newMachineFreeSize = 0;
        /// <summary>
        /// The new PC's used bytes when the disk info arrived; subtracting it from allFilesSize
        /// leaves the selection alone.
        /// </summary>
        private double newMachineInitialUsedSize = 0;
        private int allFileNum = 0;
        public GetCurrentSelectedSize getCurrentSelectedSize = null;
        private long byteToG = 1073741824;

        private int fileCount = 0;
        private long folderSize = 0;
        /// <summary>
        /// One entry per new-PC drive. startSize is the running sum that ChangeCircleProgressBar
        /// moves, value is what is shown and checked against the drive total, and initSize and
        /// initTotalFreeSize keep the reported figures.
        /// </summary>
        private List<ProcessBarsControl.CycleProcessData> disks = new List<ProcessBarsControl.CycleProcessData>();
        /// <summary>
        /// Only the key "DISK" is ever written here; it holds the totals summed over all drives.
        /// </summary>
        private Dictionary<string, DiskSpaceData> diskDictionary = new Dictionary<string, DiskSpaceData>();
        private struct DiskSpaceData
        {
            public string diskName;
            public long diskTotalSize;
            public long diskTotalFreeSize;
        }
        private List<DiskSpaceData> newDiskSpaceDatas = new List<DiskSpaceData>();
        /// <summary>
        /// Cleared the first time the app list opens with a manager page, so the traffic tip shows
        /// once.
        /// </summary>
        private bool appNeedNetworkTrafficAlert = true;
        /// <summary>
        /// Filled once by InitCircleProgressBar; a non-empty list stops later calls.
        /// </summary>
        public List<ProcessBarsControl.CycleProcessData> AllCycleValue = new List<ProcessBarsControl.CycleProcessData>();
        private string allDiskName = string.Empty;
        /// <summary>
        /// The node of the most recent CheckBoxSignal; CanChangeIscheck walks it when a selection
        /// must be undone.
        /// </summary>
        private PropertyNodeItem backUpNode = null;
        private static bool isHaveShowPowerTips = false;
        public double topRatio = 0.9;
        /// <summary>
        /// Next animation frame, from 1 to LOADING_PIC_TOTAL, guarded by loadingIndexLock.
        /// </summary>
        private int loadingIndex = 1;
        private object loadingIndexLock = new object();
        private const int LOADING_PIC_TOTAL = 72;
        private string wifiDevName = string.Empty;
        public GetWifiDevName getWifiDevName = null;
        /// <summary>
        /// The folder currently listed in the grid; BackBtn_Click goes to its parent.
        /// </summary>
        private PropertyNodeItem curSelectNode = null;
        /// <summary>
        /// Set by GenerateApp when any app is flagged isKiddo; InitApps then groups the app grid.
        /// </summary>
        private bool hasKiddo = false;

        /// <summary>
        /// Each property below raises PropertyChanged only when the new value differs, so setting
        /// the same object twice does not refresh its bindings again.
        /// </summary>
        public UserDataService UserDataService
        {
            get => userDataService;
            set
            {
                if (userDataService != value)
                {
                    userDataService = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserDataService)));
                }
            }
        }

        public SystemSettingService SysSettingService
        {
            get => systemSettingService;
            set
            {
                if (systemSettingService != value)
                {
                    systemSettingService = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SysSettingService)));
                }
            }
        }

        private AppInfo appInfo;
        public AppInfo AppInfo
        {
            get => appInfo;
            set
            {
                if (appInfo != value)
                {
                    appInfo = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AppInfo)));
                }
            }
        }

        private AppInfo appGroupNative;
        public AppInfo AppGroupNative
        {
            get => appGroupNative;
            set
            {
                if (appGroupNative != value)
                {
                    appGroupNative = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AppGroupNative)));
                }
            }
        }

        private AppInfo appGroupKiddo;
        public AppInfo AppGroupKiddo
        {
            get => appGroupKiddo;
            set
            {
                if (appGroupKiddo != value)
                {
                    appGroupKiddo = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AppGroupKiddo)));
                }
            }
        }

        private BrowserInfo browserInfo;
        public BrowserInfo BrowserInfo
        {
            get => browserInfo;
            set
            {
                if (browserInfo != value)
                {
                    browserInfo = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BrowserInfo)));
                }
            }
        }

        public bool HasFileOrAppSelected
        {
            get => hasFileOrAppSelected;
            set
            {
                if (hasFileOrAppSelected != value)
                {
                    hasFileOrAppSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasFileOrAppSelected)));
                }
            }
        }

        /// <summary>
        /// Each non-null argument sets the matching menu toggle, and a true value also switches the
        /// grid to that list. The selection flag is then recomputed from the files, apps, settings
        /// and browsers ticked.
        /// </summary>
        public void UpdateHasFileOrAppSelected(bool? isAppParentCheck, bool? isSysSettingParentCheck, bool? isBrowserParentCheck)
        {
            if (isAppParentCheck != null)
            {
                appToggle.IsChecked = isAppParentCheck.Value;
                if (isAppParentCheck.Value)
                {
                    Apps_MouseLeftBtnDown(null, null);
                }
            }
            if (isSysSettingParentCheck != null)
            {
                systemSettingToggle.IsChecked = isSysSettingParentCheck.Value;
                if (isSysSettingParentCheck.Value)
                {
                    SystemSetting_MouseLeftButtonDown(null, null);
                }
            }
            if (isBrowserParentCheck != null)
            {
                browserToggle.IsChecked = isBrowserParentCheck.Value;
                if (isBrowserParentCheck.Value)
                {
                    Browser_MouseLeftButtonDown(null, null);
                }
            }

            // Example: allFileNum 0, no apps and no settings selected, but two browsers ticked,
            // gives HasFileOrAppSelected true through the browser term.
            int selectAppCount = 0;
            if (AppInfo != null && AppInfo.Children != null)
            {
                selectAppCount = AppInfo.Children.Count(app => app.IsChecked == true);
            }

            int browserCount = 0;
            if (BrowserInfo != null && BrowserInfo.Children != null)
            {
                browserCount = BrowserInfo.Children.Count(browser => browser.IsChecked == true);
            }
            // SysSettingService has no null check here, so InitSystemSettings must have run first.
            int selectSysSettingCount = SysSettingService.SysSettingRoot.Children.Count(sys => sys.Selected == true);
            HasFileOrAppSelected = !(allFileNum == 0 && selectAppCount <= 0 && selectSysSettingCount <= 0) || browserCount > 0;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ToggleButton with the given
        /// name at any depth, or null. Containers that are not yet generated are not searched.
        /// </summary>
        public static ToggleButton FindVisualChild(DependencyObject parent, string name)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is ToggleButton childButton && childButton.Name == name)
                {
                    return childButton;
                }

                var foundChild = FindVisualChild(child, name);
                if (foundChild != null)
                {
                    return foundChild;
                }
            }
            return null;
        }

        //修改选中所有应用框的状态
        public void UpdateGroupAppSelected(bool? isAppCheck, string kiddoName)
        {
            var view = CollectionViewSource.GetDefaultView(appDataGrid.ItemsSource);
            // The view is only grouped when InitApps found kiddo apps; without groups there are no
            // header toggles to set.
            if (view.GroupDescriptions.Count == 0) return;

            foreach (var group in view.Groups)
            {
                if (group is CollectionViewGroup groupCollection)
                {
                    var groupName = groupCollection.Name.ToString();
                    // When a kiddoName is passed, only the group of that name is touched.
                    if (kiddoName != "" && groupName != kiddoName) continue;

                    var groupItem = appDataGrid.ItemContainerGenerator.ContainerFromItem(groupCollection) as GroupItem;
                    if (groupItem == null) continue;
                    var childToggleButton = FindVisualChild(groupItem, "HeaderGroupItem");
                    // Hidden headers, such as the kiddo header collapsed by HiddenKiddoGroup, are
                    // left alone, and so is a header already in the wanted state, which avoids a
                    // needless Checked event.
                    if (childToggleButton != null && childToggleButton.IsChecked != isAppCheck && childToggleButton.Visibility == Visibility.Visible)
                    {
                        childToggleButton.IsChecked = isAppCheck;
                    }
                }
            }
        }

        private void GroupHeaderChecked(object sender, RoutedEventArgs e)
        {
            var toggle = sender as ToggleButton;
            var group = toggle.DataContext as CollectionViewGroup;
            if (group == null)
            {
                return;
            }

            // Read once: each row's tick sets the header to null until the whole group is ticked.
            bool? isChecked = toggle.IsChecked;
            foreach (var item in group.Items.OfType<AppInfo>())
            {
                // An indeterminate header changes no row.
                if (isChecked != null) item.SetIsChecked(isChecked.Value, true);
            }
        }

        public ObservableCollection<PropertyNodeItem> AllFileNodeSource
        {
            get => nodSource;
        }

        /// <summary>
        /// Updates only the first ring, from allFilesSize. Example: 300 GB counted on a 1000 GB new
        /// PC shows 30 %. With no total known yet it shows 0.
        /// </summary>
        public void SetAllFileNum(int fileNum)
        {
            allFileNum = fileNum;
            if (newMachineTotalSize == 0)
            {
                circleProgressBar.ChangeDiskLabelFirst(0);
                return;
            }
            int percentage = Convert.ToInt32(allFilesSize / newMachineTotalSize * MAX_PERCENTAGE);
            circleProgressBar.ChangeDiskLabelFirst(percentage);
        }

        #region 界面逻辑处理
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Marks exactly the drive at selectedIndex as selected and clears the rest. An index
        /// outside the list clears them all.
        /// </summary>
        private void SetTargetDriveSelected(List<TargetDrive> targetDrives, int selectedIndex)
        {
            for (int i = 0; i < targetDrives.Count; i++)
            {
                targetDrives[i].IsSelected = selectedIndex == i;
            }
        }


        private void cbTargetPath_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as System.Windows.Controls.ComboBox;
            // Only a change made while the list is open counts as a user choice; changes from
            // bindings or SetTargetDriveSelected are ignored.
            if (cb == null || !cb.IsDropDownOpen)
                return;

            PropertyNodeItem node = cb.DataContext as PropertyNodeItem;
            if (node == null)
            {
                return;
            }

            string path = string.Empty;
            TargetDrive targetDrive = cb.SelectedItem as TargetDrive;
            if (targetDrive == null)
            {
                // A null selection means the list lost its item, so the node's stored index is
                // shown again.
                if (node.NewDrives != null && node.SelectedIndex != -1)
                {
                    //未选中时恢复盘名的选中状态，避免界面显示空白
                    SetTargetDriveSelected(node.NewDrives, node.SelectedIndex);
                }
                return;
            }
            path = targetDrive.DisplayName;

            // The new root is applied to the node and all its descendants first; the native tree
            // is then told the new target for this path.
            ChangeTargetDisk(path, node);

            string[] pathInfo = node.Path.Split('\\');
            if (pathInfo.Count() <= 0)
            {
                return;
            }
            string root = pathInfo[0];

            if (node.IsChecked == true)
            {
                // For a ticked node, its per-disk selected bytes are read before and after the
                // move, and the difference moves load from the old disk to the new one in the
                // rings.
                List<DiskSize> beforeDiskSizeList = GetDiskSelectSize(node);

                CommonData.SetTargetPathChange(objFileFolder, root, node.Path, node.TargetPath);

                List<DiskSize> afterDiskSizeList = GetDiskSelectSize(node);
                // The two lists must line up drive by drive; a count mismatch leaves the rings as
                // they are.
                if (beforeDiskSizeList.Count != afterDiskSizeList.Count)
                {
                    return;
                }
                for (int i = 0; i < beforeDiskSizeList.Count; i++)
                {
                    var before = beforeDiskSizeList[i];
                    var after = afterDiskSizeList[i];
                    ChangeCircleProgressBar(before,after,node,false);
                }
            }
            else
            {
                CommonData.SetTargetPathChange(objFileFolder, root, node.Path, node.TargetPath);
            }
        }

        /// <summary>
        /// Restores the shown selection and marks each drive available while its projected bytes
        /// still fit its total. Example: D at 520 GB against 500 GB becomes unavailable.
        /// </summary>
        private void CbTargetPath_DropDownOpened(object sender, EventArgs e)
        {
            var cb = sender as System.Windows.Controls.ComboBox;
            if (cb == null)
                return;

            PropertyNodeItem node = cb.DataContext as PropertyNodeItem;
            if (node == null)
            {
                return;
            }
            if (node.NewDrives != null && node.SelectedIndex != -1)
            {
                SetTargetDriveSelected(node.NewDrives, node.SelectedIndex);
            }
            if (node.NewDrives == null)
            {
                return;
            }
            foreach (TargetDrive drive in node.NewDrives)
            {
                ProcessBarsControl.CycleProcessData disk = disks.FirstOrDefault(d => d.name == drive.Name);
                if (disk != null)
                {
                    drive.Available = disk.value <= disk.allDiskTotalSize;
                }
            }
        }

        /// <summary>
        /// A click in the second column opens a folder row: it is expanded, its children get sizes
        /// and target drives, and they replace the grid's rows.
        /// </summary>
        private void Datagrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            foreach (var item in e.AddedCells)
            {
                var column = item.Column;
                if (column != null && column.DisplayIndex == 1)
                {
                    PropertyNodeItem node = column.GetCellContent(item.Item).DataContext as PropertyNodeItem;
                    if (node == null)
                    {
                        // A row without a node ends the whole loop, so later added cells are not
                        // checked.
                        return;
                    }
                    node.IsExpanded = true;
                    if (node.IsFolders)
                    {
                        SetFoldersNodeSelectSize(ref node);
                        datagrid.ItemsSource = node.Children;
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls both the file and app grids to the top whenever their ItemsSource changes, and
        /// hides the target-path pickers for an HMOS target. It also keeps the system from
        /// sleeping.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var dpd = DependencyPropertyDescriptor.FromProperty(System.Windows.Controls.ItemsControl.ItemsSourceProperty, typeof(System.Windows.Controls.DataGrid));
            if (dpd != null)
            {
                dpd.AddValueChanged(datagrid, ItemsSourceChanged);
                if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
                {
                    selectTargetPath.Visibility = Visibility.Hidden;
                    appTargetPath.Visibility = Visibility.Hidden;
                }
                dpd.AddValueChanged(appDataGrid, ItemsSourceChanged);
            }
            WinApi.PreventSystemAutoSleep();
        }

        /// <summary>
        /// Relies on the DataGrid template having a ScrollViewer named DG_ScrollViewer; without it
        /// nothing happens.
        /// </summary>
        private void ItemsSourceChanged(object sender, EventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg == null)
            {
                return;
            }
            var sv = dg.Template.FindName("DG_ScrollViewer", dg) as ScrollViewer;
            if (sv == null)
            {
                return;
            }
            sv.ScrollToTop();
        }

        /// <summary>
        /// Runs CheckBoxSignal first, which applies the selection to the native tree. If that
        /// pushed the total past the new PC's capacity, the node is unselected natively, checked
        /// descendants are reselected, and the shortfall is shown.
        /// </summary>
        private void CanChangeIscheck(string path, bool isChecked, PropertyNodeItem node)
        {
            CheckBoxSignal(path, isChecked, node);
            if (!node.canChangeIscheck)
            {
                string[] filesList = new string[] { };
                SetSelectOrUnSelectDirs(filesList, node, false);
                SetTreeCheck(backUpNode, filesList);
                ShowNewPCInsufficientStorageDialog(node.ExceedSize, "IDS_PC_CLONE_FILES_SELECT_PC_NO_STORAGE", "IDS_PC_CLONE_FILES_SELECT_UNSELECT_FILES");
            }
        }

        /// <summary>
        /// Children are visited in order and unchecked ones are searched further down. The first
        /// checked child found at a level is reselected natively, which also ends the walk at that
        /// level.
        /// </summary>
        private void SetTreeCheck(PropertyNodeItem node, string[] filesList)
        {
            foreach (PropertyNodeItem child in node.Children)
            {
                if (child.IsChecked == true)
                {
                    SetSelectOrUnSelectDirs(filesList, child, true);
                    return;
                }
                SetTreeCheck(child, filesList);
            }
        }

        /// <summary>
        /// Example: caption "C:\" becomes drive "C:" and path "C:\", and the drive's folders and
        /// their subfolders are loaded.
        /// </summary>
        private void InitDiskItemFolder(PropertyNodeItem node)
        {
            string caption = node.Caption;
            string driveName = caption.Replace("\\", "");
            string path = driveName + "\\";
            GetFolderAll(driveName, path, node, true);
        }

        /// <summary>
        /// Applies a tick or untick to the native tree and updates the counters, rings and grid
        /// with the change. The change is only counted when it fits in the new PC.
        /// </summary>
        public void CheckBoxSignal(string path, bool isChecked, PropertyNodeItem node)
        {
            backUpNode = node;
            string[] pathInfo = path.Split('\\');
            if (pathInfo.Count() <= 0)
            {
                return;
            }
            string root = pathInfo[0];
            long totalSize = 0;
            int fileNum = 0;
            long selectSize = 0;
            long childSelectSize = 0;
            long selectedSizeAll = 0;
            long rightAllSize = 0;
            long selectedSizeAt = 0;
            int selectedFileNum = 0;
            int selectedDirNum = 0;
            string[] filesList = new string[] { };

            // Per-disk selected bytes before the change; they are paired with the figures read
            // after it.
            List<DiskSize> beforeDiskSizeList = GetDiskSelectSize(node);
            // Read before the selection changes: selectSize is taken as the folder's selected
            // bytes and childSelectSize as its selected file count. These are the baselines for
            // the changes below.
            CommonData.GetFolderInfo(objFileFolder, root, path, ref totalSize, ref fileNum, ref selectSize, ref childSelectSize, ref selectedDirNum);

            //获得选中的子目录名和文件名
            if (node.IsChecked == true)
            {
                SetSelectOrUnSelectDirs(filesList, node, true);
                if (node.IsFolders)
                {
                    // Read again after selecting. Example: 2 GB and 10 files before, 8 GB and 40
                    // files after, give 6 GB and 30 files added.
                    CommonData.GetFolderInfo(objFileFolder, root, path, ref totalSize, ref fileNum, ref selectedSizeAll, ref rightAllSize, ref selectedDirNum);
                    selectedFileNum = (int)(rightAllSize - childSelectSize); //右数组里选中的文件数量和子目录不相同
                    selectedSizeAt = selectedSizeAll - selectSize;
                }
                else
                {
                    // A single file always counts as one file of node.Size bytes.
                    selectedFileNum = 1;
                    selectedSizeAt = node.Size;
                }
            }
            else
            {
                SetSelectOrUnSelectDirs(filesList, node, false);
                if (node.IsFolders)
                {
                    CommonData.GetFolderInfo(objFileFolder, root, path, ref totalSize, ref fileNum, ref selectedSizeAll, ref rightAllSize, ref selectedDirNum);
                    // Unticking removes everything that was selected. Example: 2 GB and 10 files
                    // before give −2 GB and −10 files.
                    selectedFileNum = -(int)childSelectSize;
                    selectedSizeAt = -selectSize;
                }
                else
                {
                    selectedFileNum = -1;
                    selectedSizeAt = -node.Size;
                }
            }

            // Per-disk bytes after the change; the ring updates below pair them with the earlier
            // list by position.
            List<DiskSize> afterDiskSizeList = GetDiskSelectSize(node);
            if (beforeDiskSizeList.Count != afterDiskSizeList.Count)
            {
                LogTools.LOGGER_ERROR("beforeDiskSizeList.Count != afterDiskSizeList.Count");
                return;
            }
            // Example: a 1000 GB new PC with 980 GB counted and 30 GB added exceeds by 10 GB, so
            // nothing is counted and CanChangeIscheck rolls the tick back.
            if (allFilesSize + selectedSizeAt > newMachineTotalSize)
            {
                node.canChangeIscheck = false;
                node.ExceedSize = (long)allFilesSize + selectedSizeAt - newMachineTotalSize;

            }
            if (node.canChangeIscheck)
            {
                for (int i = 0; i < beforeDiskSizeList.Count; i++)
                {
                    var before = beforeDiskSizeList[i];
                    var after = afterDiskSizeList[i];
                    LogTools.LOGGER_WARN("before, disk:" + before.disk + ", size:" + CommonTools.BytesToKb(before.size));
                    LogTools.LOGGER_WARN("after, disk:" + after.disk + ", size:" + CommonTools.BytesToKb(after.size));
                    ChangeCircleProgressBar(before, after, node, true);
                }
                // allFilesSize already holds the new PC's used space from InitCircleProgressBar,
                // so only this click's delta is added.
                allFileNum += selectedFileNum;
                allFilesSize += selectedSizeAt;

                // The grid's current rows are gathered under a throwaway parent.
                // SetFoldersNodeSelectSize can then refresh their sizes and targets without
                // touching the real tree.
                PropertyNodeItem temp = new PropertyNodeItem();
                // The temporary parent is only a holder, so the real tree's rows are refreshed
                // through their own objects.
                if (datagrid.ItemsSource != null)
                {
                    foreach (PropertyNodeItem item in datagrid.ItemsSource)
                    {
                        temp.Children.Add(item);
                    }
                    SetFoldersNodeSelectSize(ref temp);
                }
                else
                {
                    SetFoldersNodeSelectSize(ref node);
                }
                if (isChecked)
                {
                    node.TreeNodeSelected = true;
                    UpdateCheckedList(node);
                }
            }
            UpdateUIFileSize();
        }

        /// <summary>
        /// A tree click opens the ticked folder in the grid. This is skipped for the WeChat data
        /// node, for clicks on toggle buttons, and for children of a node tagged "UserData".
        /// </summary>
        public void UpdateCheckedList(PropertyNodeItem node)
        {
            if (!node.IsWechatDataNode
                && _treeCheckBoxClick
                && (node.Parent == null || node.Parent.Tag == null || node.Parent.Tag.ToString() != "UserData"))
            {
                ShowListView(node, null);
            }
        }

        /// <summary>
        /// Example: 1000 GB total, 600 GB used at connect and 50 GB selected: the first ring, when
        /// asked for, shows 60 % and the second 65 %. With no total known both show 0.
        /// </summary>
        private void UpdateUIFileSize(bool isRefreshFirstCircle = false)
        {
            ChangeFilesNumSize();
            if (newMachineTotalSize == 0)
            {
                circleProgressBar.ChangeDiskLabelFirst(0);
                circleProgressBar.ChangeDiskLabelLater(0);
                return;
            }
            if (isRefreshFirstCircle)
            {
                int initpercentage = Convert.ToInt32(newMachineInitialUsedSize / newMachineTotalSize * MAX_PERCENTAGE);
                circleProgressBar.ChangeDiskLabelFirst(initpercentage);
            }
            int percentage = Convert.ToInt32(allFilesSize / newMachineTotalSize * MAX_PERCENTAGE);
            circleProgressBar.ChangeDiskLabelLater(percentage);
        }

        /// <summary>
        /// Copies the names into a block of StringList structs laid out back to back and passes the
        /// block to the native select or unselect call for this path. Each call on this page passes
        /// an empty array, so the count sent is 0.
        /// </summary>
        public void SetSelectOrUnSelectDirs(string[] filesList, PropertyNodeItem node, bool isSelect)
        {
            string[] pathInfo = node.Path.Split('\\');
            if (pathInfo.Count() <= 0)
            {
                return;
            }
            string root = pathInfo[0];

            int StringListSize = Marshal.SizeOf(typeof(StringList));
            IntPtr pStrList = Marshal.AllocHGlobal(StringListSize * filesList.Length);
            for (int i = 0; i < filesList.Length; i++)
            {
                StringList item = new StringList() { value = filesList[i] };
                IntPtr pItem = new IntPtr(pStrList.ToInt64() + i * StringListSize);
                Marshal.StructureToPtr(item, pItem, false);
            }
            if (isSelect)
                CommonData.SetSelectDirs(objFileFolder, root, node.Path, filesList.Length, pStrList);
            else
                CommonData.SetUnSelectFiles(objFileFolder, root, node.Path, filesList.Length, pStrList);
            // The native call has to finish with the block before it is freed here.
            Marshal.FreeHGlobal(pStrList);
        }

        /// <summary>
        /// Moves ring load between disks: after.size is added to the disk it names and before.size
        /// is taken from its own disk, and each disk's drive is marked available while it still
        /// fits. Example: D at 100 GB, before 2 GB and after 5 GB: 100 becomes 105, then 103.
        /// </summary>
        public void ChangeCircleProgressBar(DiskSize before, DiskSize after, PropertyNodeItem node, bool isCheckSingleBox)
        {
            int newDiskIndex = disks.FindIndex(d => d.name == after.disk);
            if (newDiskIndex != -1)
            {
                ProcessBarsControl.CycleProcessData afterDisk = disks[newDiskIndex];
                afterDisk.value = afterDisk.startSize + after.size;
                afterDisk.startSize = afterDisk.value;
                TargetDrive newDrive = drives.FirstOrDefault(d => d.Name == afterDisk.name);
                if (newDrive != null)
                {
                    newDrive.Available = afterDisk.allDiskTotalSize >= afterDisk.value;
                }
            }
            // If the earlier disk is unknown, the removal falls on the disk that just received the
            // bytes.
            int currentDiskindex = disks.FindIndex(d => d.name == before.disk);
            if (currentDiskindex == -1)
            {
                currentDiskindex = newDiskIndex;
            }
            if (currentDiskindex != -1)
            {
                ProcessBarsControl.CycleProcessData beforeDisk = disks[currentDiskindex];
                beforeDisk.value = beforeDisk.startSize - before.size;
                beforeDisk.startSize = beforeDisk.value;
                TargetDrive currentDrive = drives.FirstOrDefault(d => d.Name == beforeDisk.name);
                if (currentDrive != null)
                {
                    currentDrive.Available = beforeDisk.allDiskTotalSize >= beforeDisk.value;
                }
            }
        }

        /// <summary>
        /// Asks the native tree how many selected bytes under this node go to each target drive.
        /// The result has one entry per drive in drives order, or fewer if the native side lowers
        /// the count.
        /// </summary>
        public List<DiskSize> GetDiskSelectSize(PropertyNodeItem node)
        {
            List<DiskSize> selectedSizes = new List<DiskSize>();
            string[] pathInfo = node.Path.Split('\\');
            if (pathInfo.Count() <= 0)
            {
                return selectedSizes;
            }
            string root = pathInfo[0];

            //初始化内存
            foreach (TargetDrive item in drives)
            {
                selectedSizes.Add(new DiskSize()
                {
                    disk = item.Name,
                    size = 0
                });
            }
            // The buffer holds one DiskSize per drive with size 0. The native call fills it and
            // may lower count, and only count entries are read back.
            int count = selectedSizes.Count();
            int DiskSizeSize = Marshal.SizeOf(typeof(DiskSize));
            IntPtr pDiskSizeList = Marshal.AllocHGlobal(DiskSizeSize * selectedSizes.Count());
            for (int i = 0; i < count; i++)
            {
                DiskSize item = new DiskSize()
                {
                    disk = selectedSizes[i].disk,
                    size = selectedSizes[i].size
                };
                IntPtr pItem = new IntPtr(pDiskSizeList.ToInt64() + i * DiskSizeSize);
                Marshal.StructureToPtr(item, pItem, false);
            }

            CommonData.GetAllSelectFilesSize(objFileFolder, root, node.Path, pDiskSizeList, ref count);

            selectedSizes = new List<DiskSize>();
            for (int i = 0; i < count; i++)
            {
                IntPtr pItem = new IntPtr(pDiskSizeList.ToInt64() + i * DiskSizeSize);
                selectedSizes.Add((DiskSize)Marshal.PtrToStructure(pItem, typeof(DiskSize)));
            }

            Marshal.FreeHGlobal(pDiskSizeList);

            return selectedSizes;
        }

        private void ChangeFilesNumSize()
        {
            // allFilesSize starts as the new PC's used space, so subtracting the initial used size
            // leaves only the selection. Example: 600 GB used and 650 GB counted gives 50 GB
            // selected.
            double selectedFilesSize = allFilesSize - newMachineInitialUsedSize;

            // Invoked without a null check, so the owner must assign getCurrentSelectedSize before
            // any size update.
            getCurrentSelectedSize(selectedFilesSize);

            // A positive selection switches to the expected-usage wording; otherwise the plain
            // used-space wording is shown. Both use the full allFilesSize.
            if (selectedFilesSize > 0)
            {
                lblNewPCHaveUsedSize.Content = string.Format(Application.Current.FindResource("IDS_PC_CLONE_NEW_PC_EXP_USED_DATA").ToString(), CommonTools.BytesToKb((float)allFilesSize), CommonTools.BytesToKb(newMachineTotalSize));
            }
            else
            {
                lblNewPCHaveUsedSize.Content = string.Format(Application.Current.FindResource("IDS_PC_CLONE_NEW_PC_USED_DATA").ToString(), CommonTools.BytesToKb((float)allFilesSize), CommonTools.BytesToKb(newMachineTotalSize));
            }
            FormattedText formattedText = null;

            string id1NumContent = string.Format(Application.Current.FindResource("IDS_PC_CLONE_FILE_NUMBER_SELECTED").ToString(), allFileNum.ToString());
            CommonTools.SetHTMLLanguage(txtBlkForFileNumber, id1NumContent, Hyperlink_Click, 672, out formattedText);
            string id2UsedSpaceContent = string.Format(Application.Current.FindResource("IDS_PC_CLONE_FILE_USED_SPACE").ToString(), CommonTools.BytesToKb((float)selectedFilesSize));
            CommonTools.SetHTMLLanguage(txtBlkForUsedSpace, id2UsedSpaceContent, Hyperlink_Click, 672, out formattedText);

            double averageSpeed = GetAverageSpeedPerSecond(selectedFilesSize, allFileNum);
            // Any positive selection smaller than one second's transfer still shows 1 second.
            // Example: 4,000,000,000 bytes at the FIX_SPEED_50 rate of 52,428,800 B/s is about
            // 76.3, shown as 76 seconds.
            var transEstimatedTimes = (selectedFilesSize > 0 && selectedFilesSize < averageSpeed) ? 1 : Convert.ToInt32(selectedFilesSize / averageSpeed);
            string id3EstimateTimeContent = string.Format(Application.Current.FindResource("IDS_PC_CLONE_TRANSFER_ESTIMATED_TIME").ToString(), CommonTools.SecondToStringFormat(transEstimatedTimes));
            CommonTools.SetHTMLLanguage(txtBlkForEstimatedTime, id3EstimateTimeContent, Hyperlink_Click, 672, out formattedText);
        }

        //根据文件size获取传输速度 单位 B/s
        private double GetAverageSpeedPerSecond(double selectedSize, double selectedCount)
        {
            // Picks a rate from the average file size. Example: 4,000,000,000 bytes over 100 files
            // averages 40,000,000, above FIX_SPEED_30, so a Windows target gets FIX_SPEED_50 and
            // any other target FIX_SPEED_80.
            double speedPerSec = FIX_SPEED_20;
            if (selectedSize <= 0 || selectedCount <= 0)
            {
                return speedPerSec;
            }

            double averageFileSize = selectedSize / selectedCount;
            // Other targets use higher rates in each band; an empty selection or zero files
            // returns FIX_SPEED_20.
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                if (averageFileSize <= FIX_SPEED_20)
                {
                    speedPerSec = FIX_SPEED_20;
                }
                else if (averageFileSize <= FIX_SPEED_30)
                {
                    speedPerSec = FIX_SPEED_30;
                }
                else
                {
                    speedPerSec = FIX_SPEED_50;
                }
            }
            else
            {
                if (averageFileSize <= FIX_SPEED_20)
                {
                    speedPerSec = FIX_SPEED_60;
                }
                else if (averageFileSize <= FIX_SPEED_30)
                {
                    speedPerSec = FIX_SPEED_70;
                }
                else
                {
                    speedPerSec = FIX_SPEED_80;
                }
            }
            return speedPerSec;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 用来批量处理子节点
        /// </summary>
        /// <param name="path">节点对应路径</param>
        /// <param name="isExpanded">节点是否处于展开状态</param>
        /// <param name="isLoad">是否仅加载不进行操作,所有子节点展开时调用</param>
        /// <param name="node">需要处理的子节点对象</param>
        public void ExpandUpdateChild(string path, bool isExpanded, bool isLoad, PropertyNodeItem node)
        {
            // A single | evaluates both sides. On collapse or a bulk load, each child not yet
            // loaded is loaded; otherwise the node itself is loaded.
            if (!isExpanded | isLoad)
            {
                foreach (PropertyNodeItem childNode in node.Children)
                {
                    if (!childNode.isLoad)
                    {
                        UpdateChild(childNode.Path, childNode);
                    }
                }
            }
            else
                UpdateChild(path, node);
        }

        /// <summary>
        /// 用于加载文件节点
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="node">当前节点</param>
        public void UpdateChild(string path, PropertyNodeItem node)
        {
            // The drive part is the text before the first backslash; String.Split always returns
            // at least one element.
            string[] pathNodes = path.Split('\\');
            if (pathNodes.Count() <= 0)
            {
                return;
            }
            string driveName = pathNodes[0];
            // Loads the node's children and, for each subfolder, its own children one level down.
            GetFolderAll(driveName, path, node, true);
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                innerTree.ItemsSource = nodSource;
            }));
        }

        private string AddLongPathPrefix(string filePath)
        {
            const int Max_Path = 260; // Windows默认路径限制
            if (filePath.Length >= Max_Path)
            {
                return "\\\\?\\" + filePath;
            }
            return filePath;
        }

        /// <summary>
        /// 用于加载文件夹节点
        /// </summary>
        /// <param name="driveName">磁盘名；例：C、D等</param>
        /// <param name="path">路径</param>
        /// <param name="node">当前节点</param>
        /// <param name="isUpdate">是否刷新文件夹</param>
        private void GetFolderAll(string driveName, string path, PropertyNodeItem node, bool isUpdate)
        {
            // Only folder nodes are loaded; file nodes return at once.
            if (!node.IsFolders)
            {
                //文件不做相关处理
                return;
            }

            int dlgSize = 0;
            int dlFileSize = 0;
            // The native side reports the child counts first; both buffers are then sized to them
            // and filled by the second call.
            CommonData.GetFolderChildCount(path, ref dlgSize, ref dlFileSize);


            int MapPariNodeSize = Marshal.SizeOf(typeof(MapPariNode));
            IntPtr pMapPariNodeDlgs = Marshal.AllocHGlobal(MapPariNodeSize * dlgSize);

            int MapPariNodeSize_file = Marshal.SizeOf(typeof(MapPariNode));
            IntPtr pMapPariNode_dlFiles = Marshal.AllocHGlobal(MapPariNodeSize_file * dlFileSize);

            CommonData.GetOneFolderInfo(path, pMapPariNodeDlgs, pMapPariNode_dlFiles);

            MapPariNode[] MapPariNodeDlgs = new MapPariNode[dlgSize];

            MapPariNode[] MapPariNode_dlFiles = new MapPariNode[dlFileSize];

            for (int i = 0; i < dlgSize; i++)
            {
                MapPariNodeDlgs[i] = (MapPariNode)Marshal.PtrToStructure(IntPtr.Add(pMapPariNodeDlgs, i * MapPariNodeSize), typeof(MapPariNode));
            }
            for (int i = 0; i < dlFileSize; i++)
            {
                MapPariNode_dlFiles[i] = (MapPariNode)Marshal.PtrToStructure(IntPtr.Add(pMapPariNode_dlFiles, i * MapPariNodeSize_file), typeof(MapPariNode));
            }

            for (int i = 0; i < dlgSize; i++)
            {
                // Each key is copied into a new managed string before the native buffers are freed
                // below.
                string pmapKey = new string(Marshal.PtrToStringUni(MapPariNodeDlgs[i].mapKey).ToCharArray());
                string ppariKey = new string(Marshal.PtrToStringUni(MapPariNodeDlgs[i].pariKey).ToCharArray());

                PropertyNodeItem item = new PropertyNodeItem(pmapKey, ppariKey, MapPariNodeDlgs[i].value, true, MapPariNodeDlgs[i].hasFolder == 1?true : false, CommonData.cloneMode);
                item.signalUpdateChild = new SignalUpdateChild(ExpandUpdateChild);
                item.slotsPath = new SignalPath(CheckBoxSignal);
                item.changeIscheck = new SignalChangeIscheck(CanChangeIscheck);
                // Example: parent "C:\Users" with target "D:\Users" gives child "C:\Users\a" the
                // target "D:\Users\a".
                item.TargetPath = item.Path.Replace(node.Path, node.TargetPath);
                // Children of a fully ticked folder start ticked.
                if (node.isAllCheck)
                {
                    item.SetIsCheckedByParent(true);
                }
                item.Parent = node;
                node.Children.Add(item);
                // isLoad is only set when at least one child is added, so an empty folder stays
                // unloaded and is asked again.
                node.isLoad = true;
                //逐层创建继续打开
                if (isUpdate)
                {
                    // With isUpdate, each subfolder is filled one level further, so the tree knows
                    // what lies under it before it is opened.
                    UpdateItemChildren(item);
                }
            }

            for (int i = 0; i < dlFileSize; i++)
            {
                string pmapKey = new string(Marshal.PtrToStringUni(MapPariNode_dlFiles[i].mapKey).ToCharArray());
                string ppariKey = new string(Marshal.PtrToStringUni(MapPariNode_dlFiles[i].pariKey).ToCharArray());
                PropertyNodeItem item_file = new PropertyNodeItem(pmapKey, ppariKey, MapPariNode_dlFiles[i].value, false, false, CommonData.cloneMode);
                item_file.signalUpdateChild = new SignalUpdateChild(ExpandUpdateChild);
                item_file.slotsPath = new SignalPath(CheckBoxSignal);
                item_file.changeIscheck = new SignalChangeIscheck(CanChangeIscheck);
                item_file.TargetPath = item_file.Path.Replace(node.Path, node.TargetPath);
                if (node.isAllCheck)
                {
                    item_file.SetIsCheckedByParent(true);
                }
                item_file.Parent = node;
                node.Children.Add(item_file);
                node.isLoad = true;
            }

            Marshal.FreeHGlobal(pMapPariNodeDlgs);
            Marshal.FreeHGlobal(pMapPariNode_dlFiles);

            // Rebinding is queued on the dispatcher, because this method can run on the InitData
            // worker thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                innerTree.ItemsSource = nodSource;
            }));
        }

        public void SetTargetNameByParent(string path, string targetPath, PropertyNodeItem node)
        {
            node.TargetPath = node.TargetPath.Replace(path, targetPath);

            foreach (PropertyNodeItem child in node.Children)
            {
                SetTargetNameByParent(path, targetPath, child);
            }
        }

        /// <summary>
        /// 修改目标磁盘
        /// </summary>
        /// <param name="newDisk">新磁盘</param>
        /// <param name="node">需更改的节点路径</param>
        public void ChangeTargetDisk(string newDisk, PropertyNodeItem node)
        {
            // Substring(3) drops the first three characters, which are the old root. Example:
            // "C:\Users\a" with "D:\" becomes "D:\Users\a". TargetPath must be at least three
            // characters long.
            node.TargetPath = newDisk + node.TargetPath.Substring(3);

            // A node with no drive list of its own gets the new target, and its children are
            // walked all the same.
            int index = node.NewDrives == null ? -1 : node.NewDrives.FindIndex(d => d.DisplayName == newDisk);
            // The stored index only changes when this node's list has the drive.
            if (index != -1)
            {
                node.SelectedIndex = index;
            }
            foreach (PropertyNodeItem item in node.Children)
            {
                ChangeTargetDisk(newDisk, item);
            }
        }

        /// <summary>
        /// Opens a folder in the grid. sender is either a PropertyNodeItem passed in code or a tree
        /// Border whose template holds the node.
        /// </summary>
        public void ShowListView(object sender, MouseButtonEventArgs e)
        {
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                descriptionLink.Visibility = Visibility.Hidden;
            }

            PropertyNodeItem node = null;

            if (!(sender is Border border))
            {
                node = sender as PropertyNodeItem;
            }
            else
            {
                // The Border must hold a StackPanel with exactly two children, the second a
                // ContentPresenter whose template has stackPanelSelected; otherwise nothing
                // happens.
                if (border.Child is StackPanel nameStackPanel && nameStackPanel.Children.Count == 2)
                {
                    ContentPresenter nodeView = nameStackPanel.Children[1] as ContentPresenter;
                    if (nodeView == null)
                    {
                        return;
                    }
                    StackPanel nodeStackPanel = nodeView.ContentTemplate.FindName("stackPanelSelected", nodeView) as StackPanel;
                    if (nodeStackPanel != null)
                    {
                        node = nodeStackPanel.DataContext as PropertyNodeItem;
                    }
                }
            }

            if (node == null)
            {
                return;
            }

            SetSelectNode(node);

            // Each call flips the expansion, so opening through a checkbox tick also toggles the
            // tree item.
            node.IsExpanded = !node.IsExpanded;

            if (node.IsFolders)
            {
                datagrid.Visibility = Visibility.Visible;
                appDataGrid.Visibility = Visibility.Collapsed;
                browserDataGrid.Visibility = Visibility.Collapsed;
                sysSettingDataGrid.Visibility = Visibility.Collapsed;
                SetFoldersNodeSelectSize(ref node);
                datagrid.ItemsSource = node.Children;
            }
        }

        /// <summary>
        /// Handles a click on a tree row by flipping its expand toggle, unless a second click
        /// arrives within interval ms.
        /// </summary>
        private void BorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border border))
            {
                return;
            }
            if (!(border.Child is StackPanel nameStackPanel)
                || nameStackPanel.Children.Count < 1)
            {
                return;
            }
            if (!(nameStackPanel.Children[0] is ToggleButton nodeToggButton))
            {
                return;
            }

            // A collapsed toggle means the row has nothing to expand.
            if (nodeToggButton.Visibility == Visibility.Collapsed)
            {
                return;
            }
            // The time must also move forward, so a clock that steps back is not taken as a double
            // click.
            long clickTime = DateTime.Now.Ticks / 10000;
            //小于200ms为双击
            if (clickTime > lastClickTime
                && clickTime - lastClickTime < interval
                && nodeToggButton == lastClickNode)
            {
                isDoubleClick = true;
            }
            // Cleared so that a check change during this click does not open a grid listing
            // through UpdateCheckedList.
            _treeCheckBoxClick = false;
            lastClickTime = clickTime;
            lastClickNode = nodeToggButton;
            // The single-click toggle is delayed on a worker thread. The semaphore starts empty, so
            // the worker waits interval ms for a second click on the same toggle to set
            // isDoubleClick. If that happened this toggle is dropped and the Release wakes the
            // second click's worker, which flips it once; otherwise it flips on the UI thread.
            var thread = new Thread(() =>
            {
                semaphore.WaitOne(interval);
                if (isDoubleClick)
                {
                    isDoubleClick = false;
                    semaphore.Release();
                }
                else
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (!isDoubleClick)
                        {
                            bool? isChecked = lastClickNode.IsChecked;
                            if (!isChecked.HasValue)
                            {
                                lastClickNode.IsChecked = false;
                            }
                            else
                            {
                                lastClickNode.IsChecked = !(bool)isChecked;
                            }
                        }
                    }));
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Needs AppInfo to be set, and only acts when a WeChat data node exists and is a folder.
        /// </summary>
        public void AutoExpandWechat()
        {
            PropertyNodeItem node = AppInfo.wechatDataNode;
            if (node == null)
            {
                return;
            }
            if (node.IsFolders)
            {
                SetFoldersNodeSelectSize(ref node);
            }
        }

        /// <summary>
        /// 对文件夹进行目标磁盘筛选
        /// </summary>
        /// <param name="node">文件夹节点</param>
        private void SetFoldersNodeSelectSize(ref PropertyNodeItem node)
        {
            // The preferred drive is the new PC drive with the same root as the node's target.
            // Example: target "E:\Data" with only C (50 GB free) and D (200 GB free) picks D.
            string root = Path.GetPathRoot(node.TargetPath);
            int newDiskIndex = drives.FindIndex(d => d.DisplayName == root);
            if (newDiskIndex == -1)
            {
                //新盘不含原磁盘
                //选择盘枚举
                if (disks.Count > 0 && drives.Count > 0) 
                {
                    ProcessBarsControl.CycleProcessData maxFreeDisk = disks.OrderByDescending(d => d.initTotalFreeSize).FirstOrDefault();
                    if (maxFreeDisk != null)
                    {
                        newDiskIndex = drives.FindIndex(d => d.Name == maxFreeDisk.name);
                    }
                }
            }
            // Subfolders get fresh selected sizes and status from the native tree; files keep
            // their size.
            foreach (PropertyNodeItem item in node.Children)
            {
                if (item.IsFolders)
                {
                    string[] pathInfo = item.Path.Split('\\');
                    if (pathInfo.Count() <= 0)
                    {
                        return;
                    }
                    string driveName = pathInfo[0];
                    long totalSize = 0;
                    int fileNum = 0;
                    long selectSize = 0;
                    long childSelectSize = 0;
                    int selectedFileNum = 0;
                    CommonData.GetFolderInfo(objFileFolder, driveName, item.Path, ref totalSize, ref fileNum, ref selectSize, ref childSelectSize, ref selectedFileNum);
                    item.SelectStatus = selectedFileNum;
                    item.Size = selectSize;
                }
                // Only rows without a drive get their own copy of the list, the default index and
                // a native target. If no disk info has arrived the index stays −1 and the row is
                // tried again next time.
                if (item.SelectedIndex == -1 && item.Path.Count() > 0)
                {
                    item.NewDrives = drives.ConvertAll(d => d.Clone());
                    item.SelectedIndex = newDiskIndex;
                    CommonData.SetTargetPathChange(objFileFolder, item.Path[0].ToString(), item.Path, item.TargetPath);
                }
            }
        }


        /// <summary>
        /// Runs on the worker from InitFolderData: creates the native tree, sizes it by the number
        /// of local drives, and polls each second until the tree is built.
        /// </summary>
        private void InitFolder()
        {
            objFileFolder = CommonData.InitFolder();
            int storageDiskCount = SystemTools.GetDriveInfo().Count();
            CommonData.Init(objFileFolder, storageDiskCount);
            dirBuildTimer.Interval = new TimeSpan(0, 0, 1);
            dirBuildTimer.Tick += IsTreeBuildFinish;
            dirBuildTimer.Start();
        }
        /// <summary>
        /// Runs on a background thread started by InitDisk; FINISH lets the next InitDisk tick go
        /// on.
        /// </summary>
        private void FilterUnsupportFiles()
        {
            CommonData.FilterUnsupportFiles();
            fileFilterStatus = FilterStatus.FINISH;
        }

        /// <summary>
        /// Stops polling once the tree is built and reports the time since InitTree started the
        /// stopwatch.
        /// </summary>
        private void IsTreeBuildFinish(object sender, EventArgs e)
        {
            scansResult = CommonData.IsBuildTreeFinish();
            if (scansResult)
            {
                stopWatch.Stop();
                CommonData.ReportLoadFileTreeResult(stopWatch.ElapsedMilliseconds);
                LogTools.LOGGER_WARN($"File tree build finish.");
                dirBuildTimer.Stop();
            }
        }

        //计算文件夹大小
        private void RecurrenceFolderSize(string path)
        {
            //获取该目录文件夹大小
            try
            {
                DirectoryInfo directoryinfo = new DirectoryInfo(path);
                FileInfo[] fileinfo = directoryinfo.GetFiles();
                for (int j = 0; j < fileinfo.Length; j++)
                {
                    FileInfo fileInfo = fileinfo[j];
                    folderSize += fileInfo.Length;
                    fileCount++;
                }
                DirectoryInfo[] directoryinfos = directoryinfo.GetDirectories();
                for (int i = 0; i < directoryinfos.Length; i++)
                {
                    DirectoryInfo direc = directoryinfos[i];
                    string name = direc.FullName;
                    RecurrenceFolderSize(name);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the connect-power dialog at most once per process, and only while the PC runs on
        /// battery.
        /// </summary>
        private bool IsShowPCPowerTips()
        {
            if (!SystemTools.IsPCConnectPower() && !isHaveShowPowerTips)
            {
                isHaveShowPowerTips = true;
                PopupMsg popupMsg = new PopupMsg();
                popupMsg.Title = Application.Current.FindResource("IDS_PC_CLONE_PLEASE_CONNECT_POWER").ToString();
                popupMsg.Content = Application.Current.FindResource("IDS_PC_CLONE_PLEASE_CONNECT_POWER_CONTENT").ToString();
                popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_GOT_IT").ToString();
                PopupDialog popupDialog1 = new PopupDialog(Window.GetWindow(this), popupMsg);
                popupDialog1.ShowDialog();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks each disk, then for HMOS the free-space and largest-file margins, before saving
        /// the selected settings and passing the app count on.
        /// </summary>
        public void NextBtn(object sender, RoutedEventArgs e)
        {
            if (!IsDiskStorageEnough())
            {
                ShowDiskInsufficientStorageDialog();
                return;
            }

            // On HMOS a 3,000,000,000-byte free-space floor comes first.
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                if (newMachineFreeSize < EXT_SIZE)
                {
                    ShowNewPCInsufficientStorageDialog(EXT_SIZE, "IDS_PC_CLONE_FILES_SELECT_PC_NO_STORAGE", "IDS_PC_CLONE_FILES_SELECT_DISK_NO_STORAGE_HO");
                    return;
                }
                long extSize = 0;
                CommonData.GetFolderMaxSelectFileSize(ref extSize);
                LogTools.LOGGER_DEBUG($"extSize={extSize}");
                // Example: 990 GB counted, a 20 GB largest file and a 1000 GB total exceed by 10
                // GB.
                if ((long)allFilesSize + extSize > newMachineTotalSize)
                {
                    long exceedSize = (long)allFilesSize + extSize - newMachineTotalSize;
                    ShowNewPCInsufficientStorageDialog(exceedSize, "IDS_PC_CLONE_FILES_SELECT_PC_SUBTRACT", "IDS_PC_CLONE_FILES_SELECT_PC_SUBTRACT_CONTENT");
                    return;
                }
            }

            // Only informs; migration goes on whether or not the power tip is shown.
            IsShowPCPowerTips();
            InitSelectedSetting();

            if (signalNextNetDataSendMsg != null)
            {
                // Data rows have a GroupName that differs from their AppName, so only real apps
                // are counted.
                var selectedAppsCnt = apps.Count(app => app.IsChecked == true && app.GroupName == app.AppName);
                LogTools.LOGGER_WARN($"start migrating, selectedAppsCnt={selectedAppsCnt}");
                signalNextNetDataSendMsg(selectedAppsCnt);
            }
        }
        /// <summary>
        /// False as soon as any disk's projected bytes pass its total.
        /// </summary>
        private bool IsDiskStorageEnough()
        {
            foreach (var disk in disks)
            {
                if (disk.value > disk.endSize)
                {
                    return false;
                }
            }
            return true;
        }
        private void ShowDiskInsufficientStorageDialog()
        {
            PopupMsg popupMsg = new PopupMsg();
            popupMsg.Title = Application.Current.FindResource("IDS_PC_CLONE_FILES_SELECT_DISK_NO_STORAGE").ToString();
            popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString();
            PopupDialogDynamicHeight popupDialog = new PopupDialogDynamicHeight(Application.Current.MainWindow, popupMsg);
            for (int i = 0; i < disks.Count; i++)
            {
                string formatTmp = Application.Current.FindResource("IDS_PC_CLONE_FILES_SELECT_STORAGE").ToString();
                // Each line shows the bytes added to a disk since connect against its free space.
                string toBeInsertContent = string.Format(formatTmp, disks[i].name, CommonTools.BytesToKb(disks[i].value - disks[i].initSize), CommonTools.BytesToKb(disks[i].initTotalFreeSize));
                var run = new Run(toBeInsertContent);
                popupDialog.txtContent.Inlines.Add(run);
                if (i < disks.Count - 1)
                {
                    popupDialog.txtContent.Inlines.Add(new LineBreak());
                }
            }
            popupDialog.ShowDialog();
            LogTools.LOGGER_WARN($"new pc disk no storage, details={popupDialog.txtContent.Text}");
        }

        /// <summary>
        /// Sends the ids of the ticked settings to the native side; on HMOS, "wlan_settings" also
        /// switches the WLAN setting on.
        /// </summary>
        public void InitSelectedSetting()
        {

            systemSettings = systemSettingService.SysSettingRoot.Children;
            string[] systemSettingsRecord = systemSettings.Where(setting => setting.Selected == true).Select(setting => setting.Id).ToArray(); ;
            LogTools.LOGGER_WARN($"selectedSettings ={systemSettingsRecord.Length}");

            CommonData.GetSystemSettings(systemSettingsRecord, systemSettingsRecord.Length);
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                if (systemSettingsRecord.Contains("wlan_settings"))
                {
                    CommonData.SetSelectedWlanSetting(true);
                }
            }

        }
        /// <summary>
        /// Sets the empty-list text of the four grids, binds the tree and starts the
        /// once-per-second InitDisk poll and the load stopwatch.
        /// </summary>
        public void InitTree()
        {
            datagrid.Tag = Application.Current.FindResource("IDS_PC_CLONE_FILES_SELECT_EMPTY_FOLDER");
            appDataGrid.Tag = Application.Current.FindResource("IDS_PC_CLONE_FILES_SELECT_EMPTY_FOLDER");
            browserDataGrid.Tag = Application.Current.FindResource("IDS_PC_CLONE_FILES_SELECT_EMPTY_FOLDER");
            sysSettingDataGrid.Tag = Application.Current.FindResource("IDS_PC_CLONE_FILES_SELECT_EMPTY_FOLDER");

            innerTree.ItemsSource = nodSource;

            dirScansTimer.Interval = new TimeSpan(0, 0, 1);
            dirScansTimer.Tick += new EventHandler(InitDisk);
            dirScansTimer.Start();
            stopWatch.Start();
        }

        //加载数据源
        private void InitDisk(object sender, EventArgs e)
        {
            // Waits for the tree build and select mode. On HMOS the unsupported-file filter must
            // also finish, so the first ticks start it and return.
            if (!scansResult || !CommonData.selectMode) { return; }
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                if (fileFilterStatus == FilterStatus.START)
                {
                    Thread thread = new Thread(new ThreadStart(FilterUnsupportFiles));
                    thread.IsBackground = true;
                    thread.Start();
                    fileFilterStatus = FilterStatus.RUNNING;
                    return;
                }
                else if (fileFilterStatus == FilterStatus.RUNNING)
                {
                    return;
                }
                descriptionLink.Visibility = Visibility.Visible;
                hyperlinkContent.Text = Application.Current.FindResource("IDS_PC_CLONE_VIEW_MIGRATION_PATH").ToString();
            }
            else
            {
                hyperlinkContent.Text = Application.Current.FindResource("IDS_PC_CLONE_APP_MIGRATION_TIPS").ToString();
            }
            // The timer is stopped before loading, so the menus and data are built once.
            dirScansTimer.Stop();
            ShowUserDataMenu();
            InitApps();
            InitBrowsers();
            InitSystemSettings();
            Thread thread1 = new Thread(new ThreadStart(InitData));
            thread1.IsBackground = true;
            thread1.Start();
        }

        public bool GetDirBuildFinish()
        {
            return isDirBuildFinish;
        }
        /// <summary>
        /// Shows the user-data menu and adds each top-level folder's total size to usrDataSize,
        /// which IsSpaceNotSufficient uses.
        /// </summary>
        private void ShowUserDataMenu()
        {
            if (UserDataService.UserDataRoot.RootNode?.Children.Count > 0)
            {
                userDataMenu.Visibility = Visibility.Visible;
                foreach (PropertyNodeItem item in UserDataService.UserDataRoot.RootNode.Children)
                {
                    if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
                    {
                        item.BorderWidth = hmosFileWidth;
                    }

                    if (item.IsFolders)
                    {
                        string[] pathInfo = item.Path.Split('\\');
                        if (pathInfo.Count() <= 0)
                        {
                            continue;
                        }
                        string root = pathInfo[0];

                        long totalSize = 0;
                        int fileNum = 0;
                        long selectSize = 0;
                        long childSelectSize = 0;
                        int selectedDirNum = 0;
                        CommonData.GetFolderInfo(objFileFolder, root, item.Path, ref totalSize, ref fileNum, ref selectSize, ref childSelectSize, ref selectedDirNum);
                        usrDataSize += totalSize;
                    }
                }
            }
        }

        /// <summary>
        /// Worker thread: builds one node per local drive with two folder levels loaded, then does
        /// the UI wiring on the dispatcher.
        /// </summary>
        private void InitData()
        {
            List<SimpleDriveInfo> driverinfo = SystemTools.GetDriveInfo();
            foreach (var item in driverinfo)
            {
                //以磁盘名创建磁盘节点
                PropertyNodeItem node = new PropertyNodeItem(item.Name, item.Name, 0, true, true, CommonData.cloneMode);
                node.Name = string.Format(Application.Current.FindResource("IDS_PC_CLONE_LOCATION_DISK").ToString(), item.Name);
                node.imageSourceIcon = "../Resource/Image/normal/ic_systemDisk.png";
                node.slotsPath = new SignalPath(CheckBoxSignal);
                node.changeIscheck = new SignalChangeIscheck(CanChangeIscheck);
                InitDiskItemFolder(node);
                // Invoke waits for the UI thread, so the nodes are added in drive order before the
                // final wiring below.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    nodSource.Add(node);
                }));
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                innerTree.ItemsSource = nodSource;
                InitMenuStateManager();
                InitDataGridVisibilityManager();
                SelectFirstTreeNode();
                EndLoading();
            }));


            // Set only after the wiring call returns.
            isDirBuildFinish = true;
        }


        /// <summary>
        /// Creates a new settings service each time, with WLAN shown only when the native side
        /// allows it.
        /// </summary>
        private void InitSystemSettings()
        {
            bool isShowWlan = CommonData.GetWlanIsShow();
            SysSettingService = new SystemSettingService();
            SysSettingService.InitSettingData(isShowWlan);
            systemSettingMenu.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Opens the user-data list; UserDataRoot.RootNode must already exist.
        /// </summary>
        public void SelectFirstTreeNode()
        {
            userDataToggle.IsChecked = true;
            datagrid.Visibility = Visibility.Visible;
            appDataGrid.Visibility = Visibility.Collapsed;
            datagrid.ItemsSource = UserDataService.UserDataRoot.RootNode.Children;
        }

        /// <summary>
        /// Registers the tree and the four menus with the shared manager, after the drive nodes
        /// exist.
        /// </summary>
        private void InitMenuStateManager()
        {
            MenuStateManager.Instance.SetTreeView(innerTree);
            MenuStateManager.Instance.AddMenu(userDataToggle);
            MenuStateManager.Instance.AddMenu(appToggle);
            MenuStateManager.Instance.AddMenu(browserToggle);
            MenuStateManager.Instance.AddMenu(systemSettingToggle);
        }

        private void InitDataGridVisibilityManager()
        {
            DataGridVisibilityManager.Instance.Add(datagrid);
            DataGridVisibilityManager.Instance.Add(appDataGrid);
            DataGridVisibilityManager.Instance.Add(browserDataGrid);
            DataGridVisibilityManager.Instance.Add(sysSettingDataGrid);
        }

        /// <summary>
        /// Shows the shortfall in the content text; a title wider than 380 at font size 24 is drawn
        /// at 18.
        /// </summary>
        private void ShowNewPCInsufficientStorageDialog(long size, string title, string content)
        {
            PopupMsg popupMsg = new PopupMsg();
            popupMsg.Title = Application.Current.FindResource(title).ToString();
            popupMsg.Content = string.Format(Application.Current.FindResource(content).ToString(), CommonTools.BytesToKb(size));
            popupMsg.PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString();
            PopupDialog popupDialog = new PopupDialog(Application.Current.MainWindow, popupMsg);
            double maxContentWidth = 380;
            double fontSize = 24;
            double smallFontSize = 18;
            if (CommonTools.GetActualWidth(popupMsg.Title, new TextBlock { FontSize = fontSize }) > maxContentWidth)
            {
                popupDialog.txtTitle.FontSize = smallFontSize;
            }
            popupDialog.ShowDialog();
        }

        /// <summary>
        /// Ticks every 10 ms; LoadingTimer_Tick draws the frames.
        /// </summary>
        private void StartLoading()
        {
            loadingTimer.Interval = 10;
            loadingTimer.Elapsed += LoadingTimer_Tick;
            loadingTimer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so each frame is drawn through the
        /// dispatcher. The index wraps from 72 back to 1, under a lock because ticks can overlap.
        /// </summary>
        private void LoadingTimer_Tick(object sender, ElapsedEventArgs e)
        {
            Action<int> showFrame = index =>
            {
                Uri uri = new Uri("pack://application:,,,/PCMigration;component/Resource/Image/loading_24dp/loading_24dp_" + index.ToString() + ".png");
                loadingPath.Fill = new ImageBrush(new BitmapImage(uri));
            };
            lock (loadingIndexLock)
            {
                this.Dispatcher.BeginInvoke(showFrame, loadingIndex);
                loadingIndex++;
                if (loadingIndex > LOADING_PIC_TOTAL)
                {
                    loadingIndex = 1;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread from InitData's final dispatch.
        /// </summary>
        private void EndLoading()
        {
            loadingTimer.Stop();
            loadingData.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Four popups: the language chooses Chinese or other, and the clone mode chooses the HMOS
        /// or Windows version.
        /// </summary>
        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            if (LanguageHelper.IsLanguageChinese())
            {
                if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
                {
                    descriptionNewPopup.IsOpen = true;
                }
                else
                {
                    descriptionPopup.IsOpen = true;
                }
            }
            else
            {
                if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
                {
                    descriptionNewPopupEn.IsOpen = true;
                }
                else
                {
                    descriptionPopupEn.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Fills the Chinese and English copies of the help popups; only non-Chinese languages get
        /// a tooltip on the browser menu.
        /// </summary>
        private void InitTexts()
        {
            appTips.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_APP_MIGRATION_TIPS_CONTENT").ToString());
            appTipsEn.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_APP_MIGRATION_TIPS_CONTENT").ToString());
            hardDistData.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_HARD_DIST_DATA_PATH").ToString());
            hardDistDataEn.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_HARD_DIST_DATA_PATH").ToString());
            appMigraPath.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_APP_PATH").ToString());
            appMigraPathEn.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_APP_PATH").ToString());
            bookmarkMigraPath.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_BROWSER_BOOKMARK_PATH").ToString());
            bookmarkMigraPathEn.Text = string.Format(Application.Current.FindResource("IDS_PC_CLONE_BROWSER_BOOKMARK_PATH").ToString());
            if (!LanguageHelper.IsLanguageChinese())
            {
                browserMenu.ToolTip = Application.Current.FindResource("IDS_PC_CLONE_BROWSER_BOOKMARK").ToString();
            }
        }

        /// <summary>
        /// InitializeComponent has to run first, because each later step uses named controls. The
        /// loading animation and scan timer start before the user-data tree is built.
        /// </summary>
        public OldPCFileSelect(ProDataMangerPage page)
        {
            dataManagerPage = page;
            InitializeComponent();
            SetSystemSettingFontSize();
            StartLoading();
            InitTree();

            //加载用户文件树
            InitUserData(new SignalPath(CheckBoxSignal), new SignalChangeIscheck(CanChangeIscheck));
            InitTexts();
            descriptionLink.Visibility = Visibility.Collapsed;

            // The static hooks now reach this page, and a later page replaces them.
            UpdateHasFileOrAppSelectedEvent = UpdateHasFileOrAppSelected;
            UpdateGroupAppSelectedEvent = UpdateGroupAppSelected;
        }

        /// <summary>
        /// The settings label drops from 14 to 12 when its text at 14 is wider than 95.
        /// </summary>
        private void SetSystemSettingFontSize()
        {
            const int defaultFontSize = 14;
            const int smallFontSize = 12;
            const int maxWidth = 95;
            double actualWidth = CommonTools.GetActualWidth(Application.Current.FindResource("IDS_PC_CLONE_SYSSETTING").ToString(), new TextBlock { FontSize = defaultFontSize });
            double minFontSize = actualWidth > maxWidth ? smallFontSize : defaultFontSize;
            var sysSettingRoot = this.FindResource("systemSettingModelKey") as SystemSettingModel;
            sysSettingRoot.MyFontSize = minFontSize;
        }

        /// <summary>
        /// Passes the static drives list, which SettingTotalSize later clears and refills in place,
        /// together with the capacity check used by the user-data service.
        /// </summary>
        private void InitUserData(SignalPath selectCb, SignalChangeIscheck canSelectCb)
        {
            UserDataService.InitUserData(selectCb, canSelectCb, drives, IsSpaceNotSufficient);
            UserDataService.BindingUserDataCheckClick(UserDatas_MouseLeftBtnDown);
        }

        /// <summary>
        /// Runs once; a non-empty AllCycleValue stops it. allFilesSize starts at the used space, so
        /// the ring shows existing usage plus the selection. Example: 1000 GB total with 400 GB
        /// free gives 600 GB used, or 60 %.
        /// </summary>
        public void InitCircleProgressBar()
        {
            if (AllCycleValue.Count != 0) return;
            newMachineTotalSize = diskDictionary.Sum(a => a.Value.diskTotalSize);
            newMachineFreeSize = diskDictionary.Sum(a => a.Value.diskTotalFreeSize);
            long selectSize = diskDictionary.Sum(a => a.Value.diskTotalSize - a.Value.diskTotalFreeSize);
            foreach (var item in diskDictionary)
            {
                allDiskName += item.Key + "|";
                long intervalValue = 0;
                long diskAllSize = item.Value.diskTotalSize;
                foreach (var item1 in diskDictionary)
                {
                    if (item1.Key != item.Key)
                    {
                        diskAllSize += item1.Value.diskTotalSize;
                    }
                    else
                    {
                        break;
                    }
                }
                if (AllCycleValue.Count() != 0)
                {
                    intervalValue = AllCycleValue[AllCycleValue.Count() - 1].endSize;
                }
                ProcessBarsControl.CycleProcessData cycleValue = new ProcessBarsControl.CycleProcessData()
                {
                    name = item.Key,
                    isDisk = true,
                    startSize = item.Value.diskTotalSize - item.Value.diskTotalFreeSize,
                    endSize = item.Value.diskTotalSize,
                    value = intervalValue,
                    initSize = intervalValue,
                    allDiskTotalSize = newMachineTotalSize,
                    allDiskTotalAndSpaceSize = newMachineTotalSize,
                };
                AllCycleValue.Add(cycleValue);
            }
            allDiskName = allDiskName.TrimEnd(new char[] { '|' });
            newMachineInitialUsedSize = selectSize;
            // From here on, each selection change is added to this used-space baseline.
            allFilesSize = selectSize;
            int percentage = 0;
            if (newMachineTotalSize != 0)
            {
                percentage = Convert.ToInt32(allFilesSize / newMachineTotalSize * MAX_PERCENTAGE);
            }
            circleProgressBar.ChangeDiskLabelFirst(percentage);
            ChangeFilesNumSize();
        }

        /// <summary>
        /// Parses the new PC's disk report, sets the shown PC name, and rebuilds drives, disks and
        /// the "DISK" totals.
        /// </summary>
        public void SettingTotalSize(string fileInfo, string usrId)
        {
            LogTools.LOGGER_DEBUG("new pc disk info:" + fileInfo);
            if (fileInfo == null || fileInfo == "")
            {
                return;
            }
            var keyStr = "_newPCname:";
            int toSkip = keyStr.Length;
            // The name follows "_newPCname:". Without that key it follows the last underscore, and
            // a non-empty usrId replaces it either way.
            int index = fileInfo.IndexOf(keyStr);
            if(index == -1)
            {
                index = fileInfo.LastIndexOf("_");
                toSkip = 1;
            }
            if (usrId == null || usrId == "")
            {
                newPCComputerName = fileInfo.Substring(index + toSkip);
            }
            else
            {
                newPCComputerName = usrId;
            }

            // An HMOS target shows the Wi-Fi device name from getWifiDevName instead.
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                getWifiDevName?.Invoke(ref wifiDevName);
                newPCComputerNameHMOS = wifiDevName;
                lblNewPCComputerName.Content = newPCComputerNameHMOS;
                lblNewPCComputerName.ToolTip = newPCComputerNameHMOS;
            }
            else
            {
                lblNewPCComputerName.Content = newPCComputerName;
                lblNewPCComputerName.ToolTip = newPCComputerName;
            }

            // Example: "C:\_100_20_D:\_200_50_newPCname:x" is cut to "C:\_100_20_D:\_200_50_";
            // splitting gives seven parts with an empty last one, so groups start at 0 and 3.
            fileInfo = fileInfo.Substring(0, index + 1);
            string[] diskInfoParts = fileInfo.Split('_');    //用下划线分割字符串
            long totalSize = 0;
            long totalFreeSize = 0;
            // drives (static) and disks are rebuilt for each connection, so a second disk info
            // adds no duplicates.
            drives.Clear();
            disks.Clear();
            for (int i = 0; i < diskInfoParts.Length - 1; i += 3)      //长度是3的倍数才是正确格式的字符串，否则退出
            {
                DiskSpaceData data;
                //分割后的组合类似于 C,100,20
                data.diskName = diskInfoParts[i].Replace(":", "").Replace("\\", "");
                data.diskTotalSize = Convert.ToInt64(diskInfoParts[i + 1]);
                data.diskTotalFreeSize = Convert.ToInt64(diskInfoParts[i + 2]);
                totalSize += data.diskTotalSize;
                totalFreeSize += data.diskTotalFreeSize;
                ProcessBarsControl.CycleProcessData cycleDisk = new ProcessBarsControl.CycleProcessData()
                {
                    name = data.diskName,
                    isDisk = true,
                    startSize = data.diskTotalSize - data.diskTotalFreeSize,
                    endSize = data.diskTotalSize,
                    value = data.diskTotalSize - data.diskTotalFreeSize,
                    initSize = data.diskTotalSize - data.diskTotalFreeSize,
                    allDiskTotalSize = data.diskTotalSize,
                    initTotalFreeSize = data.diskTotalFreeSize
                };
                LogTools.LOGGER_WARN("disk " + cycleDisk.name + ", used " + CommonTools.BytesToKb(cycleDisk.value) + ", free " + CommonTools.BytesToKb(data.diskTotalFreeSize) + ", total " + CommonTools.BytesToKb(data.diskTotalSize));

                disks.Add(cycleDisk);
                // DisplayName is the root form that SetFoldersNodeSelectSize and ChangeTargetDisk
                // match, such as "D:\".
                TargetDrive drive = new TargetDrive() { Name = data.diskName, DisplayName = data.diskName + ":\\", Available = true };
                drives.Add(drive);
            }
            // Replaced rather than added, so a repeated report does not throw on the existing key.
            if (diskDictionary.ContainsKey("DISK"))
            {
                diskDictionary.Remove("DISK");
            }
            diskDictionary.Add("DISK", new DiskSpaceData() { diskName = "DISK", diskTotalSize = totalSize, diskTotalFreeSize = totalFreeSize });
            // Returns at once after the first report, because AllCycleValue is already filled.
            InitCircleProgressBar();
        }

        /// <summary>
        /// Builds the native tree off the UI thread; IsTreeBuildFinish tells when it is done.
        /// </summary>
        public void InitFolderData()
        {
            Thread thread = new Thread(new ThreadStart(InitFolder));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Disconnects from the new PC, closes the socket and tells the owner to go back.
        /// </summary>
        private void ReturnBtn(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_WARN("cancel migrating");
            CommonData.OldMacDisConnect();
            CommonData.UnitSocket();
            signalReturnNetworkApplyMsg?.Invoke();
        }

        #endregion
        //处理文件,选择操作

        #region  树操作
        public void UpdateItemChildren(PropertyNodeItem node)
        {
            // Loads one level of children, without loading further down.
            var pathInfo = node.Path.Split('\\');
            if (pathInfo.Count() <= 0)
            {
                return;
            }
            var driveName = pathInfo[0];
            GetFolderAll(driveName, node.Path, node, false);
        }

        #endregion


        private void TreeviewitemToggle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _treeCheckBoxClick = true;
        }

        private void ToggleButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _treeCheckBoxClick = false;
        }

        /// <summary>
        /// sender is a bool when the user-data service calls in code; false only sets the toggle.
        /// Otherwise the roots are shown and given target drives.
        /// </summary>
        private void UserDatas_MouseLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                descriptionLink.Visibility = Visibility.Hidden;
            }
            if(sender is bool)
            {
                userDataToggle.IsChecked = Convert.ToBoolean(sender); ;
                if (!(bool)userDataToggle.IsChecked)
                {
                    return;
                }
            }

            DataGridVisibilityManager.Instance.Show(datagrid.Name);
            datagrid.ItemsSource = UserDataService.UserDataRoot.RootNode.Children;
            PropertyNodeItem temp = new PropertyNodeItem();
            if (datagrid.ItemsSource != null)
            {
                foreach (PropertyNodeItem item in datagrid.ItemsSource)
                {
                    temp.Children.Add(item);
                }
                SetFoldersNodeSelectSize(ref temp);
            }
        }

        /// <summary>
        /// The kiddo header is hidden each time the list opens. With no manager page the method
        /// returns early and skips the description link.
        /// </summary>
        private void Apps_MouseLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            DataGridVisibilityManager.Instance.Show(appDataGrid.Name);
            HiddenKiddoGroup();
            if (appNeedNetworkTrafficAlert)
            {
                if (dataManagerPage == null)
                {
                    return;
                }

                appNeedNetworkTrafficAlert = false;
                dataManagerPage.InitTipsPopShow(PageType.TIPS_POP,Application.Current.FindResource("IDS_PC_CLONE_APP_MIGRATE_NETWORK_TRAFFIC").ToString(), Application.Current.MainWindow.Height * topRatio,0, appShowTime);
            }
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                descriptionLink.Visibility = Visibility.Visible;
            }
        }

        private void SystemSetting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridVisibilityManager.Instance.Show(sysSettingDataGrid.Name);

            sysSettingDataGrid.ItemsSource = SysSettingService.SysSettingRoot.Children;
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                descriptionLink.Visibility = Visibility.Hidden;
            }
        }

        private void Browser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridVisibilityManager.Instance.Show(browserDataGrid.Name);
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                descriptionLink.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Reads the app list from native memory, builds AppInfo rows and frees the native array.
        /// Rows are grouped by KiddoName only when kiddo apps exist.
        /// </summary>
        private unsafe void InitApps()
        {
            int appSize = 0;
            AppData* appsPtr;
            CommonData.GetAppShowList(ref appSize, &appsPtr);
            string tmpImgPath = AppDomain.CurrentDomain.BaseDirectory + "images";
            // Old saved icons are removed before SaveIcon writes new ones for kiddo apps.
            if (Directory.Exists(tmpImgPath))
                Directory.Delete(tmpImgPath, true);

            AppInfo = new AppInfo();
            AppGroupNative = new AppInfo();
            AppGroupNative.Children = new List<AppInfo>();
            AppGroupKiddo = new AppInfo();
            AppGroupKiddo.Children = new List<AppInfo>();

            for (int i = 0; i < appSize; i++)
            {
                string appName = Marshal.PtrToStringUni(appsPtr[i].appName);
                string appIconImagePath = Marshal.PtrToStringUni(appsPtr[i].appIcon);
                int appIsWithData = appsPtr[i].withData;
                int appSupportDataMigrate = appsPtr[i].supportDataMigrate;
                bool isKiddo = appsPtr[i].isKiddo;

                GenerateApp(appName, appIconImagePath, appIsWithData, appSupportDataMigrate, isKiddo);
            }
            CommonData.FreeAppShowDataPtr(&appsPtr, appSize);
            // Only native apps and their data rows become AppInfo's children.
            AppInfo.Children = AppGroupNative.Children;
            var view = CollectionViewSource.GetDefaultView(apps);

            if (hasKiddo)
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription("KiddoName"));
                view.SortDescriptions.Add(new System.ComponentModel.SortDescription("KiddoName", System.ComponentModel.ListSortDirection.Ascending));
            }

            appDataGrid.ItemsSource = view;
            appMenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapses the kiddo group's header toggle so that group cannot be ticked as a whole.
        /// Groups without a generated container are skipped.
        /// </summary>
        private void HiddenKiddoGroup()
        {
            var view = CollectionViewSource.GetDefaultView(appDataGrid.ItemsSource);
            if (view.GroupDescriptions.Count == 0) return;

            foreach (var group in view.Groups)
            {
                if (group is CollectionViewGroup groupCollection)
                {
                    var groupName = groupCollection.Name.ToString();
                    if (groupName != Application.Current.FindResource("IDS_PC_CLONE_KIDDO_NAME").ToString()) continue;

                    var groupItem = appDataGrid.ItemContainerGenerator.ContainerFromItem(groupCollection) as GroupItem;
                    if (groupItem == null) continue;

                    var childToggleButton = FindVisualChild(groupItem, "HeaderGroupItem");
                    if (childToggleButton != null)
                    {
                        childToggleButton.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Only HMOS targets list browsers; the native array is freed after the rows are built.
        /// </summary>
        private unsafe void InitBrowsers()
        {
            if (CommonData.cloneMode != NewPCPlat.NEW_PC_HMOS)
            {
                return;
            }
            int size = 0;
            AppData* browsersPtr;
            CommonData.GetBrowserShowList(ref size, &browsersPtr);

            BrowserInfo = new BrowserInfo();

            for (int i = 0; i < size; i++)
            {
                string appName = Marshal.PtrToStringUni(browsersPtr[i].appName);
                string appIcon = Marshal.PtrToStringUni(browsersPtr[i].appIcon);
                GenerateBrowser(appName, appIcon);
            }
            CommonData.FreeAppShowDataPtr(&browsersPtr, size);

            BrowserInfo.Children = browsers;

            browserDataGrid.ItemsSource = browsers;
            browserMenu.Visibility = Visibility.Visible;
        }

        private ImageSource GetDefaultAppIcon()
        {
            return new BitmapImage(new Uri("pack://application:,,,/PCMigration;component/Resource/Image/normal/ic_app.png"));
        }

        /// <summary>
        /// Adds an app row, falling back to the default icon. A data row follows when the app has
        /// data; its GroupName is the app name and its AppName is the records label.
        /// </summary>
        private void GenerateApp(string appName, string iconPath, int withData, int supportDataMigrate, bool isKiddo)
        {
            var appInfo = new AppInfo();
            appInfo.AppName = appName;
            appInfo.GroupName = appName;
            appInfo.WithData = withData;
            appInfo.SupportDataMigrate = supportDataMigrate;
            // App rows share the static drives list instead of a copy.
            appInfo.NewDrives = drives;
            appInfo.SelectedIndex = 0;
            appInfo.fileTree = objFileFolder;
            appInfo.IsAppData = false;
            appInfo.IsKiddoApp = isKiddo;
            appInfo.BorderWidth = CommonData.cloneMode == NewPCPlat.NEW_PC_WIN ? winWidth : hmosWidth;
            appInfo.Icon = CommonTools.GetIcon(iconPath);
            if (appInfo.Icon == null)
            {
                appInfo.Icon = GetDefaultAppIcon();
            }

            if (isKiddo)
            {
                appInfo.KiddoName = Application.Current.FindResource("IDS_PC_CLONE_KIDDO_NAME").ToString();
                AppGroupKiddo.Children.Add(appInfo);
                hasKiddo = true;

                CommonTools.SaveIcon(iconPath, appName);
            }
            else
            {
                appInfo.Parent = AppInfo;
                appInfo.KiddoName = Application.Current.FindResource("IDS_PC_CLONE_NATIVE_NAME").ToString();
                appInfo.GroupParent = AppGroupNative;
                AppGroupNative.Children.Add(appInfo);
            }
            apps.Add(appInfo);
            appInfo.autoBuildWechatNode += AutoBuildWechatNode;

            // A WeChat target already known preselects the matching drive, by its first letter in
            // upper case.
            if (withData != 0)
            {
                var appdataInfo = new AppInfo
                {
                    AppName = Application.Current.FindResource("IDS_PC_CLONE_WECHAT_RECORDS").ToString(),
                    IconPath = appInfo.IconPath,
                    Icon = appInfo.Icon,
                    Parent = AppInfo,
                    GroupName = appName,
                    NewDrives = drives,
                    SelectedIndex = 0,
                    fileTree = objFileFolder,
                    IsAppData = true,
                    BorderWidth = CommonData.cloneMode == NewPCPlat.NEW_PC_WIN ? winWidth : hmosWidth
                };
                if (!string.IsNullOrEmpty(wechatDataTargetPath))
                {
                    string targetDrive = wechatDataTargetPath[0].ToString().ToUpperInvariant();
                    int index = appdataInfo.NewDrives.FindIndex(d => d.Name == targetDrive);
                    if (index != -1)
                    {
                        appdataInfo.SelectedIndex = index;
                    }
                }
                apps.Add(appdataInfo);
                AppGroupNative.Children.Add(appdataInfo);
            }
        }

        /// <summary>
        /// Quotes around the icon path are removed before the icon is loaded.
        /// </summary>
        private void GenerateBrowser(string appName, string iconPath)
        {
            var browserInfo = new BrowserInfo();
            browserInfo.AppName = appName;
            browserInfo.Parent = BrowserInfo;
            var newIconPath = iconPath.Trim(new char[] { '"' });
            browserInfo.Icon = CommonTools.GetIcon(newIconPath);
            if (browserInfo.Icon == null)
            {
                browserInfo.Icon = GetDefaultAppIcon();
            }
            browsers.Add(browserInfo);
        }

        /// <summary>
        /// Native callbacks come off the UI thread, so all handling is queued on the dispatcher.
        /// </summary>
        public void HandleAppMigrateCallback(int msgType, IntPtr ptr)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (msgType == (int)AppCallbackType.WechatDialog)
                {
                    LogTools.LOGGER_WARN($"recv callback, AppCallbackType.WechatDialog");
                    WechatMigrateAlert wechatMigrateAlert = new WechatMigrateAlert();
                    wechatMigrateAlert.Owner = Application.Current.MainWindow;
                    bool? result = wechatMigrateAlert.ShowDialog();
                    // Closing or declining the dialog unticks the first app that supports data
                    // migration.
                    if (result == null || (bool)!result)
                    {
                        var wechatApp = apps.FirstOrDefault(app => app.SupportDataMigrate != 0);
                        if (wechatApp != null)
                        {
                            LogTools.LOGGER_WARN($"unselect wechat by dialog");
                            wechatApp.IsChecked = false;
                        }
                    }
                }
                else if (msgType == (int)AppCallbackType.WechatRequestDataPath)
                {
                    AppDataPath appDataPath = Marshal.PtrToStructure<AppDataPath>(ptr);
                    string sourcePath = Marshal.PtrToStringUni(appDataPath.sourcePath);
                    string targetPath = Marshal.PtrToStringUni(appDataPath.targetPath);
                    if (string.IsNullOrEmpty(targetPath))
                    {
                        return;
                    }
                    // Kept for data rows built later by GenerateApp.
                    wechatDataTargetPath = targetPath;

                    // The first row whose GroupName differs from its AppName is a data row.
                    AppInfo wechatDataApp = apps.FirstOrDefault(app => app.GroupName != app.AppName);
                    if (wechatDataApp == null)
                    {
                        return;
                    }
                    int index = wechatDataApp.NewDrives.FindIndex(d => d.Name == targetPath[0].ToString().ToUpperInvariant());
                    if (index != -1)
                    {
                        wechatDataApp.SelectedIndex = index;
                    }

                    // Queued again, so the paths are applied after this callback's work.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        var wechatApp = apps.FirstOrDefault(app => app.SupportDataMigrate != 0);
                        if (wechatApp == null)
                        {
                            return;
                        }
                        wechatApp.SourcePath = new string(sourcePath.ToCharArray());
                        wechatApp.TargetPath = new string(targetPath.ToCharArray());
                        wechatApp.UpdateDataNode();
                    }));
                }
            }));
        }

        /// <summary>
        /// Builds the tree path down to the WeChat files. It starts at the drive node, or at a
        /// user-data root when the path equals that root or its parent folder is that root or lies
        /// inside it. Missing levels are then loaded one at a time.
        /// </summary>
        private void AutoBuildWechatNode(string wechatFiles)
        {
            string[] pathInfo = wechatFiles.Split('\\');
            string disk = pathInfo[0] + "\\";
            //根据用户文件树根节点，查找是哪个类型的微信节点
            PropertyNodeItem node = nodSource.FirstOrDefault(n => n.Path == disk);
            //自定义里面存储的微信文件有两种，1、文件，2、文件夹
            foreach (var item in UserDataService.UserDataRoot.RootNode.Children)
            {
                string filesDir = Path.GetDirectoryName(wechatFiles); //微信文件路径的上级文件夹
                // Example: "C:\Users\a\Documents\WeChat Files" matches a root "C:\Users\a" because
                // its parent folder plus a backslash contains "C:\Users\a\".
                if (item.Path == wechatFiles || (!string.IsNullOrEmpty(filesDir) && (filesDir + "\\").Contains(item.Path + "\\")))
                {
                    node = item;
                    break;
                }
            }
            if (node == null)
            {
                return;
            }

            string dir = pathInfo[0];
            for (int i = 1; i < pathInfo.Length; i++)
            {
                dir += "\\" + pathInfo[i];
                // Levels at or above the starting node are skipped; each later level is loaded on
                // demand.
                if (dir.Length <= node.Path.Length)
                {
                    continue;
                }

                PropertyNodeItem child = node.Children.Find(n => n.Path == dir);
                if (child == null)
                {
                    ExpandUpdateChild(node.Path, true, false, node);
                    child = node.Children.Find(n => n.Path == dir);
                    if (child == null)
                    {
                        return;
                    }
                }
                node = child;
            }
            if (node == null)
            {
                return;
            }
            // The found node is marked, hidden from view, and given an unselect hook that unticks
            // the WeChat app.
            node.IsWechatDataNode = true;
            if (node.UnSelectWechatDataNode == null)
            {
                node.UnSelectWechatDataNode = UncheckWechatApp;
            }
            //此处左树组装完毕，把文件列表的磁盘盘符放到微信节点中
            AppInfo.wechatDataNode = node;
            AppInfo.wechatDataNode.NewDrives = drives;
            ExpandUpdateChild(node.Path, true, false, node);
            node.IsVisible = false;

           // Each child gets its own drive copy starting at index 0.
           foreach(PropertyNodeItem item in node.Children)
            {
                item.NewDrives = drives.ConvertAll(d => d.Clone());
                item.SelectedIndex = 0;//0 - C盘
             }
            AutoExpandWechat();
        }

        /// <summary>
        /// Only changes a WeChat app that is ticked.
        /// </summary>
        private void UncheckWechatApp()
        {
            var wechatApp = apps.FirstOrDefault(app => app.SupportDataMigrate != 0);
            if (wechatApp != null && wechatApp.IsChecked == true)
            {
                wechatApp.IsChecked = false;
            }
        }

        /// <summary>
        /// A double-click in the first column opens that folder. Rows directly under the user-data
        /// root are ignored.
        /// </summary>
        private void DataGridCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridCell dataGridCell = sender as DataGridCell;
            var column = dataGridCell.Column;
            if (column != null && column.DisplayIndex == 0)
            {
                PropertyNodeItem node = dataGridCell.DataContext as PropertyNodeItem;
                if (node == null || node.Parent.Path == userDataService.UserDataRoot.RootNode.Path)
                {
                    return;
                }
                node.IsExpanded = true;
                if (node.IsFolders)
                {
                    SetSelectNode(node);
                    SetFoldersNodeSelectSize(ref node);
                    datagrid.ItemsSource = node.Children;
                }
            }
        }

        /// <summary>
        /// Reads a disk report in the SettingTotalSize layout without a name, then updates the
        /// totals and per-disk figures.
        /// </summary>
        public void RefreshNewPcFreeSpace(string newpcDiskInfo)
        {
            LogTools.LOGGER_WARN("new pc disk space refresh, info=" + newpcDiskInfo);
            string[] diskInfoParts = newpcDiskInfo.Split('_');    //用下划线分割字符串
            long totalSize = 0;
            long totalFreeSize = 0;
            newDiskSpaceDatas.Clear();
            for (int i = 0; i < diskInfoParts.Length - 1; i += 3)      //长度是3的倍数才是正确格式的字符串，否则退出
            {
                DiskSpaceData data;
                //分割后的组合类似于 C,100,20
                data.diskName = diskInfoParts[i].Replace(":", "").Replace("\\", "");
                data.diskTotalSize = Convert.ToInt64(diskInfoParts[i + 1]);
                data.diskTotalFreeSize = Convert.ToInt64(diskInfoParts[i + 2]);
                totalSize += data.diskTotalSize;
                totalFreeSize += data.diskTotalFreeSize;
                newDiskSpaceDatas.Add(data);
            }
            RefreshDictionary(totalSize, totalFreeSize);
            RefreshDisks();
        }

        /// <summary>
        /// Replaces the "DISK" entry and the new PC's total and free bytes.
        /// </summary>
        private void RefreshDictionary(long totalSize, long totalFreeSize)
        {
            DiskSpaceData diskSpaceData = new DiskSpaceData() { diskTotalSize = totalSize, diskTotalFreeSize = totalFreeSize, diskName = "DISK" };
            diskDictionary["DISK"] = diskSpaceData;
            newMachineTotalSize = totalSize;
            newMachineFreeSize = totalFreeSize;
        }

        private void RefreshDisks()
        {
            // A different disk count means the report does not match disks; the rings stay as they
            // were.
            if (newDiskSpaceDatas.Count != disks.Count)
                return;
            long totalUsedSizeReduce = 0;
            for (int i = 0; i < disks.Count; i++)
            {
                // A rise in free space is a fall in used space. The difference is taken off start,
                // value and the totals, so the selection's own bytes stay the same. Example: free
                // space dropping from 200 GB to 180 GB gives a difference of −20 GB, so value and
                // allFilesSize each grow by 20 GB.
                long diskFreeSizeDiff = newDiskSpaceDatas[i].diskTotalFreeSize - disks[i].initTotalFreeSize;
                totalUsedSizeReduce += diskFreeSizeDiff;
                disks[i].initTotalFreeSize = newDiskSpaceDatas[i].diskTotalFreeSize;

                disks[i].startSize -= diskFreeSizeDiff;
                disks[i].initSize = newDiskSpaceDatas[i].diskTotalSize - newDiskSpaceDatas[i].diskTotalFreeSize;
                disks[i].value -= diskFreeSizeDiff;
            }
            // Both totals shift by the same amount, so the selected size they imply does not
            // change.
            allFilesSize -= totalUsedSizeReduce;
            newMachineInitialUsedSize -= totalUsedSizeReduce;
            // The UI update is queued, and it also redraws the first ring with the new baseline.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                UpdateUIFileSize(true);
            }));
        }

        /// <summary>
        /// Example: 700 GB counted plus 350 GB of user data on a 1000 GB new PC exceeds by 50 GB
        /// and shows the dialog.
        /// </summary>
        public bool IsSpaceNotSufficient()
        {
            if (allFilesSize + usrDataSize > newMachineTotalSize)
            {
                long exceedSize = (long)allFilesSize + usrDataSize - newMachineTotalSize;
                ShowNewPCInsufficientStorageDialog(exceedSize, "IDS_PC_CLONE_FILES_SELECT_PC_NO_STORAGE", "IDS_PC_CLONE_FILES_SELECT_UNSELECT_FILES");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The back button is disabled at a node without a parent.
        /// </summary>
        private void SetSelectNode(PropertyNodeItem node)
        {
            curSelectNode = node;
            if (curSelectNode != null && curSelectNode.Parent == null)
            {
                backBtn.IsEnabled = false;
            }
            else
            {
                backBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Lists the parent folder; SetSelectNode inside ShowListView then moves the selection up.
        /// </summary>
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            if (curSelectNode != null && curSelectNode.Parent != null)
            {
                ShowListView(curSelectNode.Parent, null);
            }
        }
    }
}
