/*
 * Lists the settings that were moved.
 */
using System.Collections.Generic;

namespace PCMigration.Pages
{
    /// <summary>
    /// Settings that were moved.
    /// </summary>
    public partial class MigrationDetailsSettingSuccess : MigrationDetailsPage
    {
        public MigrationDetailsSettingSuccess()
        {
            InitializeComponent();
        }

        public void SetDataGridByCache(List<MigrationDetailsSettingSuccessModel> list)
        {
            // A List raises no change events, so rows added later show only when this is called
            // again.
            this.dataGrid.ItemsSource = list;
        }
    }
}
