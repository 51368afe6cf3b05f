using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PCMigration.Pages
{
    /// <summary>
    /// Apps that could not be moved, with the reason for each.
    /// </summary>
    public partial class MigrationDetailsAppFailed : Page
    {
        public Action returnMigrateResultPage = null;
        public Action continueTransfer = null;

        public MigrationDetailsAppFailed()
        {
            InitializeComponent();
        }

        public void SetDataGridByCache(List<MigrationDetailsAppFailModel> list)
        {
            this.dataGrid.ItemsSource = list;
        }
        private void BackBtn(object sender, RoutedEventArgs e)
        {
            if (this.returnMigrateResultPage != null)
            {
                this.returnMigrateResultPage();
            }
        }

        private void ContinueBtn(object sender, RoutedEventArgs e)
        {
            if (this.continueTransfer != null)
            {
                this.continueTransfer();
            }
        }
    }
}
