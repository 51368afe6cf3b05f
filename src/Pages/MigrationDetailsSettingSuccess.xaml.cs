using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PCMigration.Pages
{
    /// <summary>
    /// Settings that were moved.
    /// </summary>
    public partial class MigrationDetailsSettingSuccess : Page
    {
        public Action returnMigrateResultPage = null;
        public Action continueTransfer = null;

        public MigrationDetailsSettingSuccess()
        {
            InitializeComponent();
        }

        public void SetDataGridByCache(List<MigrationDetailsSettingSuccessModel> list)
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
