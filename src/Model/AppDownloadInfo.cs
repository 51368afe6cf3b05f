namespace PCMigration.Model
{
    /// <summary>
    /// Progress of the app being sent, copied out of the engine's AppDownload record.
    /// </summary>
    public class AppDownloadInfo
    {
        public string AppName { get; set; }

        public int Index { get; set; }

        public int Total { get; set; }

        public int Progress { get; set; }

        // Bytes per second.
        public float Speed { get; set; }
    }
}
