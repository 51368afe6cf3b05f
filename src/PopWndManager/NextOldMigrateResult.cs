namespace PCMigration.PopWndManager
{
    // Raised when the old PC has finished sending and the result page is due.
    public delegate void NextOldMigrateResult();
}
