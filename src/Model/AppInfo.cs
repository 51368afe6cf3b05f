using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using PCMigration.Common;
using PCMigration.OldPCManager;

namespace PCMigration.Model
{
    /// <summary>
    /// A row of the app list: an app, or the data of an app (IsAppData, GroupName = the app's name).
    /// The page's root AppInfo and the two group objects hold rows as Children.
    /// </summary>
    public class AppInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// The file-tree node of the WeChat data, once the engine has reported where the data is.
        /// </summary>
        public static PropertyNodeItem wechatDataNode = null;

        /// <summary>
        /// Handle of the native file tree.
        /// </summary>
        public IntPtr fileTree;

        /// <summary>
        /// Builds the file-tree node of the WeChat data from its path.
        /// </summary>
        public Action<string> autoBuildWechatNode;

        private bool? isChecked = false;
        private int selectedIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        public string AppName { get; set; }

        public string GroupName { get; set; }

        public int WithData { get; set; }

        public int SupportDataMigrate { get; set; }

        public List<TargetDrive> NewDrives { get; set; }

        public bool IsAppData { get; set; }

        public bool IsKiddoApp { get; set; }

        public int BorderWidth { get; set; }

        public ImageSource Icon { get; set; }

        public string IconPath { get; set; }

        /// <summary>
        /// Name of the group the row is listed under.
        /// </summary>
        public string KiddoName { get; set; }

        public AppInfo Parent { get; set; }

        public AppInfo GroupParent { get; set; }

        public List<AppInfo> Children { get; set; }

        /// <summary>
        /// Where the engine found the WeChat data on this PC and where it goes on the new one.
        /// </summary>
        public string SourcePath { get; set; }

        public string TargetPath { get; set; }

        public int SelectedIndex
        {
            get => this.selectedIndex;
            set
            {
                this.selectedIndex = value;
                this.SendChoice();
                this.OnPropertyChanged(nameof(SelectedIndex));
            }
        }

        public bool? IsChecked
        {
            get => this.isChecked;
            set => this.SetIsChecked(value == true, true);
        }

        /// <summary>
        /// A data row also checks the WeChat data node, which selects the data in the native tree; a
        /// check the node refuses leaves the row unchecked. The page's apps toggle and the row's group
        /// header then follow the rows.
        /// </summary>
        public void SetIsChecked(bool value, bool updateChildren)
        {
            this.isChecked = value;
            if (updateChildren && this.Children != null)
            {
                foreach (AppInfo child in this.Children)
                {
                    child.SetIsChecked(value, true);
                }
            }
            if (this.IsAppData && wechatDataNode != null)
            {
                wechatDataNode.IsChecked = value;
                this.isChecked = wechatDataNode.IsChecked == true;
            }
            this.SendChoice();
            this.OnPropertyChanged(nameof(IsChecked));
            bool? appsState = this.Parent == null ? null : PropertyNodeItem.SelectedState(this.Parent.Children.Select(app => app.IsChecked));
            OldPCFileSelect.UpdateHasFileOrAppSelectedEvent?.Invoke(appsState, null, null);
            if (this.GroupParent != null)
            {
                var group = this.GroupParent.Children.Where(app => app.KiddoName == this.KiddoName);
                OldPCFileSelect.UpdateGroupAppSelectedEvent?.Invoke(PropertyNodeItem.SelectedState(group.Select(app => app.IsChecked)), this.KiddoName);
            }
        }

        /// <summary>
        /// Tells the engine whether an app row is chosen and the root of the drive it goes to; app
        /// rows are the ones whose GroupName is their AppName.
        /// </summary>
        private void SendChoice()
        {
            if (this.AppName != null && this.GroupName == this.AppName)
            {
                CommonData.SetSelectedApp(this.AppName, this.isChecked == true, this.NewDrives?.ElementAtOrDefault(this.selectedIndex)?.DisplayName);
            }
        }

        /// <summary>
        /// Called on the app row once SourcePath and TargetPath are known: builds the data node, points
        /// it at TargetPath and gives it the state of the app's data row.
        /// </summary>
        public void UpdateDataNode()
        {
            this.autoBuildWechatNode?.Invoke(this.SourcePath);
            PropertyNodeItem node = wechatDataNode;
            if (node == null)
            {
                return;
            }
            node.TargetPath = this.TargetPath;
            CommonData.SetTargetPathChange(this.fileTree, node.Path.Split('\\')[0], node.Path, this.TargetPath);
            AppInfo dataRow = this.Parent?.Children?.Find(app => app.IsAppData && app.GroupName == this.AppName);
            if (dataRow != null)
            {
                node.IsChecked = dataRow.IsChecked == true;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
