using System.Collections.Generic;

namespace PCMigration.Pages
{
    /// <summary>
    /// Apps that could not be moved, with the reason for each.
    /// </summary>
    public partial class MigrationDetailsAppFailed : MigrationDetailsPage
    {
        public MigrationDetailsAppFailed()
        {
            InitializeComponent();
        }

        public void SetDataGridByCache(List<MigrationDetailsAppFailModel> list)
        {
            this.dataGrid.ItemsSource = list;
        }
    }
}
