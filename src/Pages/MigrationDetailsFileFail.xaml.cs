using PCMigration.Common;
using PCMigration.Tools;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace PCMigration.Pages
{
    /// <summary>
    /// Files that could not be sent, with the reason for each.
    /// </summary>
    public partial class MigrationDetailsFileFail : Page
    {
        public Action returnMigrateResultPage = null;
        public Action continueTransfer = null;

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
