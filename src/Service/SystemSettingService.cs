/*
 * Builds the list of system settings offered for migration as children of one root SystemSetting.
 * Each child has an id, a localized name and an icon taken from the application resources.
 * InitSettingData appends entries according to CommonData.cloneMode and its showWlan flag.
 */
using PCMigration.Common;
using PCMigration.Model;
using System.Windows;
using System.Windows.Media;

namespace PCMigration.Service
{
    public class SystemSettingService
    {
        public SystemSettingService()
        {
            SysSettingRoot = new SystemSetting();
        }

        /// <summary>
        /// In NEW_PC_WIN mode the root gets wallpaper, mouse, keyboard and power plan in that
        /// order, followed by Wi-Fi when showWlan is true. In any other mode only the Wi-Fi entry
        /// is added, or nothing. Each call appends, so a second call duplicates every entry.
        /// </summary>
        public void InitSettingData(bool showWlan = true)
        {
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_WIN)
            {
                // FindResource throws when a key is missing, so every resource key named in this
                // method must exist in the loaded dictionaries.
                SysSettingRoot.Children.Add(new SystemSetting()
                {
                    Id = "wallpaper",
                    Name = Application.Current.FindResource("IDS_PC_CLONE_SYSSETTING_WALLPAPER").ToString(),
                    Icon = Application.Current.FindResource("wallpaperDrawingImage") as ImageSource,
                    Parent = SysSettingRoot
                });
                SysSettingRoot.Children.Add(new SystemSetting()
                {
                    Id = "mouse",
                    Name = Application.Current.FindResource("IDS_PC_CLONE_SYSSETTING_MOUSE").ToString(),
                    Icon = Application.Current.FindResource("mouseDrawingImage") as ImageSource,
                    Parent = SysSettingRoot
                });
                SysSettingRoot.Children.Add(new SystemSetting()
                {
                    Id = "keyboard",
                    Name = Application.Current.FindResource("IDS_PC_CLONE_SYSSETTING_KEYBOARD").ToString(),
                    Icon = Application.Current.FindResource("keyboardDrawingImage") as ImageSource,
                    Parent = SysSettingRoot
                });
                SysSettingRoot.Children.Add(new SystemSetting()
                {
                    Id = "power_plan",
                    Name = Application.Current.FindResource("IDS_PC_CLONE_SYSSETTING_POWER").ToString(),
                    Icon = Application.Current.FindResource("powerPlanDrawingImage") as ImageSource,
                    Parent = SysSettingRoot
                });
            }

            if (showWlan)
            {
                SysSettingRoot.Children.Add(new SystemSetting()
                {
                    Id = "wlan_settings",
                    Name = Application.Current.FindResource("IDS_PC_CLONE_SYSSETTING_WIFI").ToString(),
                    Icon = Application.Current.FindResource("wlanDrawingImage") as ImageSource,
                    Parent = SysSettingRoot
                });
            }
        }

        /// <summary>
        /// Created empty in the constructor. Entries exist only after InitSettingData has run.
        /// </summary>
        public SystemSetting SysSettingRoot { get; set; }
    }
}
