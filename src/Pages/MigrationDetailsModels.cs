/*
 * Row types bound to the data grids of the five details pages; each page's SetDataGridByCache sets
 * a list of one of these types as its grid's ItemsSource.
 */
namespace PCMigration.Pages
{
    // Rows of the migration details pages. Icon is a pack-URI string or an ImageSource.

    public class MigrationDetailsFailModel
    {
        /// <summary>
        /// Filled by MigrationDetailsFileFail.ModelToViewModel from a native UTF-16 path pointer;
        /// FailReason then holds the engine's error code already turned into text.
        /// </summary>
        public string FilePath { get; set; }

        public string FailReason { get; set; }
    }

    public class MigrationDetailsAppSuccessModel
    {
        public object Icon { get; set; }

        public string FileName { get; set; }

        public string TargetPath { get; set; }
    }

    public class MigrationDetailsAppFailModel
    {
        public object Icon { get; set; }

        public string FileName { get; set; }

        public string FailReason { get; set; }
    }

    public class MigrationDetailsSettingSuccessModel
    {
        public object Icon { get; set; }

        public string SettingName { get; set; }
    }

    public class MigrationDetailsSettingFailModel
    {
        public object Icon { get; set; }

        public string SettingName { get; set; }

        public string FailReason { get; set; }
    }
}
