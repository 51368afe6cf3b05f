namespace PCMigration.Common
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Structures the native engine fills for the Wi-Fi scan.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// One peer hotspot found by CommonData.SacnTargetDevice; the strings are stored inline.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DeviceName
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string wifiName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string devName;
            public int pcPlat;
        }
    }
}
