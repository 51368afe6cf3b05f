/*
 * Holds a single double font-size value and exposes the INotifyPropertyChanged PropertyChanged
 * event.
 */
using System.ComponentModel;

namespace PCMigration.OldPCManager
{
    public class SystemSettingModel : INotifyPropertyChanged
    {
        public double MyFontSize { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
