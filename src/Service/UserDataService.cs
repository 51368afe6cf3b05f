using System;
using System.Collections.Generic;
using System.Windows.Input;
using PCMigration.Common;
using PCMigration.Model;
using PCMigration.OldPCManager;

namespace PCMigration.Service
{
    /// <summary>
    /// Offers the standard personal folders as file-tree nodes under one root node tagged "UserData".
    /// </summary>
    public class UserDataService
    {
        private Func<bool> isSpaceNotSufficient = null;
        private MouseButtonEventHandler userDataCheckClick = null;

        public UserDataService()
        {
            this.UserDataRoot = new UserDataVirtualRoot();
            this.UserDataRoot.Children.Add(new UserData("Documents", "ids_user_Documents", new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7")));
            this.UserDataRoot.Children.Add(new UserData("Pictures", "ids_user_Pictures", new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB")));
            this.UserDataRoot.Children.Add(new UserData("Music", "ids_user_Music", new Guid("4BD8D571-6D19-48D3-BE97-422220080E43")));
            this.UserDataRoot.Children.Add(new UserData("Videos", "ids_user_Videos", new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC")));
            this.UserDataRoot.Children.Add(new UserData("Desktop", "ids_user_Desktop", new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641")));
            this.UserDataRoot.Children.Add(new UserData("Downloads", "ids_user_Downloads", new Guid("374DE290-123F-4565-9164-39C4925E467B")));
        }

        public UserDataVirtualRoot UserDataRoot { get; set; }

        /// <summary>
        /// Builds the root node and one folder node per personal folder the system reports. The folder
        /// nodes report their clicks to the page through selectCb and canSelectCb; checking the root
        /// checks them all when isSpaceNotSufficient allows it. Needs the language dictionaries.
        /// </summary>
        public void InitUserData(SignalPath selectCb, SignalChangeIscheck canSelectCb, List<TargetDrive> drives, Func<bool> isSpaceNotSufficient)
        {
            this.isSpaceNotSufficient = isSpaceNotSufficient;
            PropertyNodeItem root = new PropertyNodeItem();
            root.Tag = "UserData";
            root.NewDrives = drives;
            root.slotsPath = this.RootCheckChanged;
            root.changeIscheck = this.RootCheckChanged;
            foreach (UserData userData in this.UserDataRoot.Children)
            {
                userData.InitUserData();
                if (string.IsNullOrEmpty(userData.UserDataPath))
                {
                    continue;
                }
                PropertyNodeItem node = new PropertyNodeItem(userData.UserDataPath, userData.UserDataName, 0, true, true, CommonData.cloneMode);
                node.Tag = userData.Tag;
                node.imageSourceIcon = userData.GenerateSvgPath();
                node.slotsPath = selectCb;
                node.changeIscheck = canSelectCb;
                node.Parent = root;
                root.Children.Add(node);
            }
            this.UserDataRoot.RootNode = root;
        }

        /// <summary>
        /// The handler is called with the root's new state (a bool) as sender.
        /// </summary>
        public void BindingUserDataCheckClick(MouseButtonEventHandler handler)
        {
            this.userDataCheckClick = handler;
        }

        /// <summary>
        /// The root has no folder of its own: its state goes to each folder node, which selects it in
        /// the native tree. A check is refused when all folders together would not fit.
        /// </summary>
        private void RootCheckChanged(string path, bool isChecked, PropertyNodeItem root)
        {
            if (isChecked && this.isSpaceNotSufficient())
            {
                root.canChangeIscheck = false;
                return;
            }
            foreach (PropertyNodeItem node in root.Children)
            {
                node.IsChecked = isChecked;
            }
            this.userDataCheckClick?.Invoke(isChecked, null);
        }
    }
}
