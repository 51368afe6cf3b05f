using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using PCMigration.OldPCManager;

namespace PCMigration.Model
{
    /// <summary>
    /// A system setting offered for migration, or the root that holds them as Children.
    /// </summary>
    public class SystemSetting : INotifyPropertyChanged
    {
        private bool? selected = false;

        public SystemSetting()
        {
            this.Children = new List<SystemSetting>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Id sent to the engine: "wallpaper", "mouse", "keyboard", "power_plan" or "wlan_settings".
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public ImageSource Icon { get; set; }

        public SystemSetting Parent { get; set; }

        public List<SystemSetting> Children { get; set; }

        /// <summary>
        /// Setting the root sets every setting under it; the page's settings toggle follows the
        /// settings.
        /// </summary>
        public bool? Selected
        {
            get => this.selected;
            set
            {
                this.selected = value;
                foreach (SystemSetting child in this.Children)
                {
                    child.Selected = value;
                }
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
                if (this.Parent != null)
                {
                    OldPCFileSelect.UpdateHasFileOrAppSelectedEvent?.Invoke(null, PropertyNodeItem.SelectedState(this.Parent.Children.Select(setting => setting.Selected)), null);
                }
            }
        }
    }
}
