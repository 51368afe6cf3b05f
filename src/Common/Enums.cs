namespace PCMigration.Common
{
    /// <summary>
    /// The role this PC plays; the value is sent to the native engine.
    /// </summary>
    public enum MacType
    {
        NONE = 0,
        NEW_PC = 1,
        OLD_PC = 2,
    }

    /// <summary>
    /// The kind of new PC the old PC sends to.
    /// </summary>
    public enum NewPCPlat
    {
        NEW_PC_WIN = 0,
        NEW_PC_HMOS = 1,
    }

    /// <summary>
    /// State of the peer scan, reported to the native engine.
    /// </summary>
    public enum ScanState
    {
        NOT_END_SCAN = 0,
        SCAN_WIFI_FIND = 1,
    }

    /// <summary>
    /// How the signed agreement versions compare with the current ones.
    /// </summary>
    public enum PrivacySignResult
    {
        NOT_SIGN,
        SIGN,
        ALL_CHANGE,
        PRIVARY_CHANGE,
        USER_CHANGE,
    }

    public enum PageType
    {
        TIPS_POP,
    }

    /// <summary>
    /// Progress of the filter that removes files the new PC can't take.
    /// </summary>
    public enum FilterStatus
    {
        START,
        RUNNING,
        FINISH,
    }
}
