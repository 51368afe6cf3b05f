namespace PCMigration.Common
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Thin Win32 calls: window DPI, known folders and the system sleep state.
    /// </summary>
    public static class WinApi
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("user32.dll")]
        public static extern int GetDpiForWindow(IntPtr hwnd);

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Returns the path of a known folder such as Documents, or an empty string when it has none.
        /// </summary>
        public static string GetKnownFolderPath(Guid knownFolderId)
        {
            IntPtr pathPtr;
            if (SHGetKnownFolderPath(knownFolderId, 0, IntPtr.Zero, out pathPtr) != 0)
            {
                return string.Empty;
            }

            string path = Marshal.PtrToStringUni(pathPtr);
            Marshal.FreeCoTaskMem(pathPtr);
            return path;
        }

        /// <summary>
        /// Keeps the system awake while a migration runs.
        /// </summary>
        public static void PreventSystemAutoSleep()
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
        }

        /// <summary>
        /// Lets the system sleep again.
        /// </summary>
        public static void StopPreventSystemAutoSleep()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}
