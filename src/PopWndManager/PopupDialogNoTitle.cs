using System.Windows;
using PCMigration.Model;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// PopupDialog without a title. The About window passes false for isCenterOwner: its dialogs
    /// are owned by the main window but centred on the screen.
    /// </summary>
    public class PopupDialogNoTitle : PopupDialog
    {
        public PopupDialogNoTitle(Window owner, PopupMsg msg, bool isCenterOwner)
            : base(owner, msg)
        {
            this.txtTitle.Visibility = Visibility.Collapsed;
            if (!isCenterOwner)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
