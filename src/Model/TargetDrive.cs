namespace PCMigration.Model
{
    /// <summary>
    /// A drive of the new PC offered as a target in the drop-downs.
    /// </summary>
    public class TargetDrive
    {
        /// <summary>
        /// Drive letter, such as "C".
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Root form shown in the list, such as "C:\".
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// False when the selection already fills the drive.
        /// </summary>
        public bool Available { get; set; }

        public bool IsSelected { get; set; }

        public TargetDrive Clone()
        {
            return (TargetDrive)this.MemberwiseClone();
        }
    }
}
