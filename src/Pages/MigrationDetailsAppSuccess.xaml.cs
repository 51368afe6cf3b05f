using System.Collections.Generic;

namespace PCMigration.Pages
{
    /// <summary>
    /// Apps that were moved, with where they went.
    /// </summary>
    public partial class MigrationDetailsAppSuccess : MigrationDetailsPage
    {
        public MigrationDetailsAppSuccess()
        {
            InitializeComponent();
        }

        public void SetDataGridByCache(List<MigrationDetailsAppSuccessModel> list)
        {
            this.dataGrid.ItemsSource = list;
        }
    }
}
