namespace PCMigration.Common
{
    /// <summary>
    /// The main window's position and size, handed to the pages that place pop-ups over it.
    /// </summary>
    public class WinPoint
    {
        public double winTop;
        public double winLeft;
        public double winWidth;
        public double winHeight;
    }
}
