namespace PCMigration.Model
{
    /// <summary>
    /// The texts of a dialog; a button shows only when its text is set.
    /// </summary>
    public struct PopupMsg
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public string PositiveMsg { get; set; }

        public string NegativeMsg { get; set; }
    }
}
