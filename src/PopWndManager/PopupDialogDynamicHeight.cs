using System.Windows;
using PCMigration.Model;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// PopupDialog whose caller fills txtContent with inlines; the dialog's height follows them.
    /// </summary>
    public class PopupDialogDynamicHeight : PopupDialog
    {
        public PopupDialogDynamicHeight(Window owner, PopupMsg msg)
            : base(owner, msg)
        {
        }
    }
}
