namespace PCMigration.Tools
{
    /// <summary>
    /// The style a tag of the HTML-like language markup gives its text.
    /// </summary>
    internal enum FONT_STYLE
    {
        FONT_STYLE_SIZE,
        FONT_STYLE_COLOR,
        FONT_STYLE_BOLD,
        FONT_STYLE_ITALIC,
        FONT_STYLE_UNDERLINE,
        FONT_STYLE_HYPERLINK,
    }
}
