// Stand-in for the maker's crash-dump reporter, which can't be had here: registering does nothing,
// and no dump is written or uploaded.
namespace HwDumpFile
{
    public static class DumpReporter
    {
        public static void RegisterCrashHandler(bool enableDump, bool fullDump, int dumpCount, string appName, string version)
        {
        }
    }
}
