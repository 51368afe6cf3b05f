using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace PCMigration.Model
{
    /// <summary>
    /// A browser whose bookmarks can be moved; the list's root holds the browsers as Children.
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
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }
}
