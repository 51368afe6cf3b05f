using System;
using System.Windows;
using System.Windows.Controls;

namespace PCMigration.Pages
{
    /// <summary>
    /// What the five migration details pages share: back to the result page, and continue.
    /// </summary>
    public class MigrationDetailsPage : Page
    {
        public Action returnMigrateResultPage = null;
        public Action continueTransfer = null;

        protected void BackBtn(object sender, RoutedEventArgs e)
        {
            this.returnMigrateResultPage?.Invoke();
        }

        protected void ContinueBtn(object sender, RoutedEventArgs e)
        {
            this.continueTransfer?.Invoke();
        }
    }
}
