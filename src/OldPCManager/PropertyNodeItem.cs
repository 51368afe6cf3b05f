using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PCMigration.Common;
using PCMigration.Model;

namespace PCMigration.OldPCManager
{
    /// <summary>
    /// Selection change of a node: its path, the state the toggle reported and the node.
    /// </summary>
    public delegate void SignalPath(string path, bool isChecked, PropertyNodeItem node);

    /// <summary>
    /// A check that may be refused: the handler clears node.canChangeIscheck to refuse it.
    /// </summary>
    public delegate void SignalChangeIscheck(string path, bool isChecked, PropertyNodeItem node);

    /// <summary>
    /// Asks for the children of a node (isLoad false) or of its children (isLoad true) to be loaded.
    /// </summary>
    public delegate void SignalUpdateChild(string path, bool isExpanded, bool isLoad, PropertyNodeItem node);

    /// <summary>
    /// A drive, folder or file of the old PC's file tree. IsChecked is true, false or null (some
    /// children checked) and follows the children; the tree itself is selected in the native engine
    /// by the page's callbacks.
    /// </summary>
    public class PropertyNodeItem : INotifyPropertyChanged
    {
        private string name;
        private bool? isChecked = false;
        private bool isExpanded = false;
        private int selectedIndex = -1;
        private List<TargetDrive> newDrives;

        /// <summary>
        /// True once children have been added to the node.
        /// </summary>
        public bool isLoad = false;

        /// <summary>
        /// True while the node is checked; children loaded later then start checked.
        /// </summary>
        public bool isAllCheck = false;

        /// <summary>
        /// Cleared by the check callback when the new PC is too small; the check is then undone, and
        /// the parent leaves the node alone until it is clicked again.
        /// </summary>
        public bool canChangeIscheck = true;

        public string imageSourceIcon;
        public SignalUpdateChild signalUpdateChild;
        public SignalPath slotsPath;
        public SignalChangeIscheck changeIscheck;

        /// <summary>
        /// Called when the node ends up unchecked by a click (the WeChat data node).
        /// </summary>
        public Action UnSelectWechatDataNode;

        public event PropertyChangedEventHandler PropertyChanged;

        public PropertyNodeItem()
        {
            this.Children = new List<PropertyNodeItem>();
        }

        /// <summary>
        /// mapKey is the full path, pariKey the name shown. hasChildFolders and cloneMode are part of
        /// the callers' signature; nothing here depends on them.
        /// </summary>
        public PropertyNodeItem(string mapKey, string pariKey, long size, bool isFolders, bool hasChildFolders, NewPCPlat cloneMode)
            : this()
        {
            this.Path = mapKey;
            this.TargetPath = mapKey;
            this.Caption = pariKey;
            this.name = pariKey;
            this.Size = size;
            this.IsFolders = isFolders;
        }

        public List<PropertyNodeItem> Children { get; set; }

        public PropertyNodeItem Parent { get; set; }

        public object Tag { get; set; }

        public string Caption { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Where the node goes on the new PC.
        /// </summary>
        public string TargetPath { get; set; }

        public bool IsFolders { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsWechatDataNode { get; set; }

        public bool TreeNodeSelected { get; set; }

        /// <summary>
        /// Bytes over the new PC's size when a check was refused.
        /// </summary>
        public long ExceedSize { get; set; }

        /// <summary>
        /// Size in bytes (selected bytes for a folder row).
        /// </summary>
        public long Size { get; set; }

        public int SelectStatus { get; set; }

        public int BorderWidth { get; set; }

        public string Name
        {
            get => this.name;
            set
            {
                this.name = value;
                this.OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Index into NewDrives of the target drive, -1 for none yet.
        /// </summary>
        public int SelectedIndex
        {
            get => this.selectedIndex;
            set
            {
                this.selectedIndex = value;
                this.OnPropertyChanged(nameof(SelectedIndex));
            }
        }

        public List<TargetDrive> NewDrives
        {
            get => this.newDrives;
            set
            {
                this.newDrives = value;
                this.OnPropertyChanged(nameof(NewDrives));
            }
        }

        /// <summary>
        /// Expanding asks for the node's children (or, once loaded, its children's children).
        /// </summary>
        public bool IsExpanded
        {
            get => this.isExpanded;
            set
            {
                if (this.isExpanded == value)
                {
                    return;
                }
                this.isExpanded = value;
                if (value)
                {
                    this.signalUpdateChild?.Invoke(this.Path, true, this.isLoad, this);
                }
                this.OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// A click: a check goes through changeIscheck (which may refuse it), an uncheck through
        /// slotsPath. Both run before the children follow, so they still show the old selection.
        /// </summary>
        public bool? IsChecked
        {
            get => this.isChecked;
            set
            {
                if (this.isChecked == value)
                {
                    return;
                }
                bool? oldValue = this.isChecked;
                bool check = value == true;
                this.SetState(check);
                this.canChangeIscheck = true;
                if (check)
                {
                    this.changeIscheck?.Invoke(this.Path, true, this);
                }
                else
                {
                    this.slotsPath?.Invoke(this.Path, false, this);
                }

                if (!this.canChangeIscheck)
                {
                    this.SetState(oldValue);
                }
                else
                {
                    foreach (PropertyNodeItem child in this.Children)
                    {
                        child.SetIsCheckedByParent(check);
                    }
                    this.Parent?.UpdateByChildren();
                }

                if (this.isChecked != true)
                {
                    this.UnSelectWechatDataNode?.Invoke();
                }
            }
        }

        /// <summary>
        /// Sets the node and its subtree without callbacks, skipping nodes whose check was refused.
        /// </summary>
        public void SetIsCheckedByParent(bool value)
        {
            if (!this.canChangeIscheck)
            {
                return;
            }
            this.SetState(value);
            foreach (PropertyNodeItem child in this.Children)
            {
                child.SetIsCheckedByParent(value);
            }
        }

        /// <summary>
        /// The state of a parent of rows in these states: theirs when all are the same, else null.
        /// The file tree's folders and the app, setting and browser toggles follow this rule.
        /// </summary>
        public static bool? SelectedState(IEnumerable<bool?> states)
        {
            bool? first = states.First();
            return states.All(state => state == first) ? first : null;
        }

        private void UpdateByChildren()
        {
            this.SetState(SelectedState(this.Children.Select(child => child.isChecked)));
            this.Parent?.UpdateByChildren();
        }

        private void SetState(bool? value)
        {
            this.isChecked = value;
            this.isAllCheck = value == true;
            this.OnPropertyChanged(nameof(IsChecked));
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
