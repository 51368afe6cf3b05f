using System.Windows;
using PCMigration.Model;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// Shown when the engine asks about moving the chat app's data: ShowDialog returns true to
    /// keep the app selected. The caller sets Owner after building it.
    /// </summary>
    public class WechatMigrateAlert : PopupDialog
    {
        public WechatMigrateAlert()
            : base(null, new PopupMsg
            {
                Title = Application.Current.FindResource("IDS_PC_CLONE_WECHAT_RECORDS").ToString(),
                Content = Application.Current.FindResource("IDS_PC_CLONE_APP_MIGRATION_TIPS_CONTENT").ToString(),
                PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString(),
                NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_CANCEL").ToString(),
            })
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
