using PCMigration.Common;
using PCMigration.Tools;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PCMigration.Pages
{
    /// <summary>
    /// Files that could not be sent, with the reason for each.
    /// </summary>
    public partial class MigrationDetailsFileFail : MigrationDetailsPage
    {
        public MigrationDetailsFileFail()
        {
            InitializeComponent();
        }

        public void SetDataGridByCache(List<MigrationDetailsFailModel> list)
        {
            this.dataGrid.ItemsSource = list;
        }

        /// <summary>
        /// Turns the engine's failed-file records into rows. Runs on the engine's callback thread
        /// while the path strings are still valid.
        /// </summary>
        public static List<MigrationDetailsFailModel> ModelToViewModel(List<MigrationRecordFileStruct> records)
        {
            List<MigrationDetailsFailModel> models = new List<MigrationDetailsFailModel>();
            foreach (MigrationRecordFileStruct record in records)
            {
                models.Add(new MigrationDetailsFailModel()
                {
                    FilePath = Marshal.PtrToStringUni(record.filePath),
                    FailReason = SystemTools.FileTransferErrorCodeToText(record.errorCode)
                });
            }
            return models;
        }
    }
}
