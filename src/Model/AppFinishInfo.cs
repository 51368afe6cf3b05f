namespace PCMigration.Model
{
    /// <summary>
    /// Outcome of one sent app, copied out of the engine's AppFinishStatus record.
    /// </summary>
    public class AppFinishInfo
    {
        public string AppName { get; set; }

        // 0 = success, else the reason given by SystemTools.GetAppMigrateError.
        public int DownloadStatus { get; set; }

        public int InstallStatus { get; set; }
    }
}
