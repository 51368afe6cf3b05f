using System.Windows;
using PCMigration.Model;

namespace PCMigration.PopWndManager
{
    /// <summary>
    /// Asks whether to cancel the running migration: ShowDialog returns false to cancel it and
    /// true to go on. Tag stays 1 when the dialog is closed without either button.
    /// </summary>
    public class CancelMigrationDialog : PopupDialog
    {
        public CancelMigrationDialog(Window owner)
            : base(owner, new PopupMsg
            {
                Content = Application.Current.FindResource("IDS_PC_CLONE_CANCEL_MIGRATION_CONTENT").ToString(),
                PositiveMsg = Application.Current.FindResource("IDS_PC_CLONE_RESUME_FILE").ToString(),
                NegativeMsg = Application.Current.FindResource("IDS_PC_CLONE_CONFIRM").ToString(),
            })
        {
            this.Tag = 1;
            this.btnPositive.Click += this.ChoiceMade;
            this.btnNegative.Click += this.ChoiceMade;
        }

        private void ChoiceMade(object sender, RoutedEventArgs e)
        {
            this.Tag = 0;
        }
    }
}
