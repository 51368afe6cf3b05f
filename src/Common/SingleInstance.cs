namespace PCMigration.Common
{
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// Keeps one instance of the program running: a second instance ends at once.
    /// </summary>
    public static class SingleInstance
    {
        // Held for the life of the process, so the named mutex stays owned by the first instance.
        private static Mutex mutex;

        public static bool MakeViaMutex(string mutexName, StartupEventArgs e)
        {
            bool createdNew;
            mutex = new Mutex(true, mutexName, out createdNew);
            if (!createdNew)
            {
                System.Environment.Exit(0);
            }

            return createdNew;
        }
    }
}
