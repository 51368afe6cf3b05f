using System.IO;

namespace PCMigration.Common
{
    /// <summary>
    /// A drive's name and sizes, copied from DriveInfo (SystemTools.GetDriveInfo).
    /// </summary>
    public class SimpleDriveInfo
    {
        public string Name { get; set; }

        public long TotalFreeSpace { get; set; }

        public long TotalSize { get; set; }

        public DriveType DriveType { get; set; }
    }
}
