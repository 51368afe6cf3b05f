using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PCMigration.Pages
{
    /// <summary>
    /// Apps that were moved, with where they went.
    /// </summary>
    public partial class MigrationDetailsAppSuccess : Page
    {
        public Action returnMigrateResultPage = null;
        public Action continueTransfer = null;

        public MigrationDetailsAppSuccess()
        {
            InitializeComponent();
        }

        public void SetDataGridByCache(List<MigrationDetailsAppSuccessModel> list)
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
