namespace PCMigration.Common
{
    /// <summary>
    /// The details page opened from the old PC's result page.
    /// </summary>
    public enum MigrationDetailEnum
    {
        FileFailed,
        AppSuccess,
        AppFailed,
        SettingSuccess,
        SettingFailed,
    }
}
