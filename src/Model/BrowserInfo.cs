using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using PCMigration.Common;
using PCMigration.OldPCManager;

namespace PCMigration.Model
{
    /// <summary>
    /// A browser whose bookmarks can be moved; the list's root holds the browsers as Children. A tick
    /// goes to the engine, and the page's browsers toggle follows the rows.
    /// </summary>
    public class BrowserInfo : INotifyPropertyChanged
    {
        private bool? isChecked = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public string AppName { get; set; }

        public ImageSource Icon { get; set; }

        public BrowserInfo Parent { get; set; }

        public List<BrowserInfo> Children { get; set; }

        public bool? IsChecked
        {
            get => this.isChecked;
            set
            {
                this.isChecked = value;
                CommonData.SetSelectedBrowser(this.AppName, value == true);
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                OldPCFileSelect.UpdateHasFileOrAppSelectedEvent?.Invoke(null, null, PropertyNodeItem.SelectedState(this.Parent.Children.Select(browser => browser.IsChecked)));
            }
        }
    }
}
