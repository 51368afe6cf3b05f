using System.IO;

namespace PCMigration.Model
{
    /// <summary>
    /// A drive of the old PC as read from SystemTools.GetDriveInfo; sizes in bytes.
    /// </summary>
    public struct DiskInfo
    {
        public string itemName;
        public DriveType itemDriveType;
        public long itemTotalSize;
        public long itemTotalFreeSpace;
    }
}
