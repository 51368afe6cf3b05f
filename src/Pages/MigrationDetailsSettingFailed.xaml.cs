using System.Collections.Generic;

namespace PCMigration.Pages
{
    /// <summary>
    /// Settings that could not be moved, with the reason for each.
    /// </summary>
    public partial class MigrationDetailsSettingFailed : MigrationDetailsPage
    {
        public MigrationDetailsSettingFailed()
        {
            InitializeComponent();
        }

        public void SetDataGridByCache(List<MigrationDetailsSettingFailModel> list)
        {
            this.dataGrid.ItemsSource = list;
        }
    }
}
