/*
 * Data holders for HTML text analysis, each with defaults for every field. TAG_ITEM records a
 * tag's position, text, start flag and match flag; ANALYSE_ITEM a begin–end range with a style and
 * paragraph number; PARAGRAPH_ITEM a paragraph's range and text. HTML_FONT_STYLE is public and
 * keeps separate ranges for font and colour.
 */
namespace PCMigration.Tools
{
    using System.Windows.Controls;

    #region 辅助类，用来存储分析过程中的临时数据
    internal class TAG_ITEM
    {
        public int pos = 0;
        public string content = "";
        public bool is_start = false;
        public bool is_matched = false;
    }

    internal class ANALYSE_ITEM
    {
        public int begin = 0;
        public int end = 0;
        public string content = "";
        /// <summary>
        /// Starts as FONT_STYLE_SIZE until another style is assigned.
        /// </summary>
        public FONT_STYLE style = FONT_STYLE.FONT_STYLE_SIZE;
        public int para = 0;
    }

    internal class PARAGRAPH_ITEM
    {
        public int begin = 0;
        public int end = 0;
        public string content = "";
    }

    /// <summary>
    /// Each style carries its own begin and end range, and hyperlink_index identifies the link.
    /// </summary>
    public class HTML_FONT_STYLE
    {
        public int font = 0;
        public int font_begin = 0;
        public int font_end = 0;
        public int color = 0;
        public int color_begin = 0;
        public int color_end = 0;
        public bool bold = false;
        public bool italic = false;
        public bool underline = false;
        public bool hyperlink = false;
        /// <summary>
        /// Only meaningful when hyperlink is true.
        /// </summary>
        public int hyperlink_index = 0;
        public string content = "";
    }
    #endregion
}
