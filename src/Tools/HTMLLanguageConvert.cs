/*
 * Parses strings with simple tags such as <b>…</b>, <f20>…</f>, <c#0C59F7>…</c> and <a>…</a> into
 * plain-text runs, each flagged with the size, colour, bold, italic, underline and hyperlink that
 * cover it. GetHTMLFromString works in three passes. First it cuts tags out of the string, noting
 * each tag's position in the tag-free text and each stretch of text between tags. Then it pairs
 * start tags with later end tags into styled ranges, and finally it gives each run every range
 * that fully covers it. The runs joined in order equal the string without its tags, which
 * SetHTMLLanguage relies on for its offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PCMigration.Tools
{
    public class HTMLLanguageConvert
    {
        public static List<HTML_FONT_STYLE> GetHTMLFromString(string src)
        {
            int loc_begin = 0, loc_end = 0;
            List<PCMigration.Tools.TAG_ITEM> tag_list = new List<TAG_ITEM>();
            List<PARAGRAPH_ITEM> paragraph_list = new List<PARAGRAPH_ITEM>();

            // passed_index is where the next run starts. src shrinks as each tag is removed, so
            // every recorded position is in tag-free coordinates.
            int passed_index = 0;
            while (true)
            {
                // Each pass searches from the start again, because the previous tag has already
                // been cut out of src.
                loc_begin = src.IndexOf('<');
                loc_end = src.IndexOf('>');
                int add_index = 0;
                // A '>' before the first '<' is plain text. loc_end moves to each following '>'
                // until one lies past loc_begin, or becomes -1 when none is left.
                while ((loc_begin != -1) && (loc_end != -1) && (loc_end < loc_begin))
                {
                    string new_src = src.Substring(loc_end + 1);
                    add_index = new_src.IndexOf('>');
                    if (add_index == -1)
                    {
                        loc_end = -1;
                        break;
                    }
                    loc_end += (add_index + 1);
                }
                if ((loc_begin != -1) && (loc_end != -1) && (loc_end > loc_begin))
                {
                    PCMigration.Tools.TAG_ITEM item = new PCMigration.Tools.TAG_ITEM();
                    item.pos = loc_begin;
                    item.content = src.Substring(loc_begin, loc_end - loc_begin + 1);
                    // Any '/' in the tag marks it as an end tag.
                    item.is_start = item.content.IndexOf('/') == -1;
                    item.is_matched = false;

                    tag_list.Add(item);

                    src = src.Remove(loc_begin, loc_end - loc_begin + 1);

                    // Text before the tag becomes a run, and adjacent tags add none. For
                    // "a<b>bold</b>c", "<b>" at 1 gives run "a" [0,1) and src becomes
                    // "abold</b>c". "</b>" is then found at 5 and gives "bold" [1,5), and the
                    // branch below adds "c" [5,6).
                    if (loc_begin > passed_index)
                    {
                        PARAGRAPH_ITEM p_item = new PARAGRAPH_ITEM();
                        p_item.begin = passed_index;
                        p_item.end = loc_begin;
                        p_item.content = src.Substring(passed_index, loc_begin - passed_index);
                        paragraph_list.Add(p_item);
                        passed_index = loc_begin;
                    }
                }
                else if(src.Length>passed_index)
                {
                    PARAGRAPH_ITEM p_item = new PARAGRAPH_ITEM();
                    p_item.begin = passed_index;
                    p_item.end = src.Length;
                    p_item.content = src.Substring(passed_index, src.Length - passed_index);
                    paragraph_list.Add(p_item);
                }
                
                // Stops on no more tags, or on a '<' with no closing '>' after it; the text left
                // after the last tag, '<' and '>' included, is then the last run.
                if ((loc_begin == -1)||(loc_end == -1)||((loc_end <= loc_begin)))
                {
                    break;
                }
            }

            List<ANALYSE_ITEM> analyse_list = new List<ANALYSE_ITEM>();
            // Start tags are taken from the last one back. Each claims the first unclaimed later
            // end tag whose character before '>' equals its own second character, e.g. "<b>" with
            // "</b>", so inner pairs are claimed before outer ones. The range runs from the start
            // tag's position to the end tag's position.
            for (int i= tag_list.Count() - 1; i>=0; i--)
            {
                if(tag_list[i].is_start)
                {
                    bool isFound = false;
                    int j = i + 1;
                    for (; j < tag_list.Count(); j++)
                    {
                        if((!tag_list[j].is_start)&&(!tag_list[j].is_matched)&&(tag_list[i].content[1] == tag_list[j].content[tag_list[j].content.Length - 2]))
                        {
                            isFound = true;
                            break;
                        }
                    }

                    ANALYSE_ITEM item = new ANALYSE_ITEM();
                    item.begin = tag_list[i].pos;
                    tag_list[i].is_matched = true;

                    // An unmatched start tag gets a range as long as its own text, measured from
                    // its tag-free position.
                    if (!isFound)
                    {
                        item.end = tag_list[i].pos + tag_list[i].content.Length - 1;
                        item.content = tag_list[i].content + "|";
                    }
                    else
                    {
                        item.end = tag_list[j].pos;
                        item.content = tag_list[i].content + "|" + tag_list[j].content;
                        tag_list[j].is_matched = true;
                    }

                    // The style is set by the first of these prefixes found in the lower-cased
                    // tag, in this order; a tag that matches none keeps a new item's default
                    // style.
                    if (tag_list[i].content.ToLowerInvariant().IndexOf("<f")>= 0)
                    {
                        item.style = FONT_STYLE.FONT_STYLE_SIZE;
                        // Every '<', '>' and 'f' becomes a space, and Convert.ToInt32 accepts the
                        // surrounding spaces, so "<F20>" gives 20. Any other leftover character
                        // makes it throw out of the method.
                        string content = tag_list[i].content.ToLowerInvariant().Replace('<', ' ');
                        content = content.Replace('>', ' ');
                        content = content.Replace('f', ' ');
                        item.para = Convert.ToInt32(content);
                    }
                    else if(tag_list[i].content.ToLowerInvariant().IndexOf("<c") >= 0)
                    {
                        item.style = FONT_STYLE.FONT_STYLE_COLOR;
                        string content = tag_list[i].content.ToLowerInvariant().Replace('<', ' ');
                        content = content.Replace('>', ' ');
                        content = content.Replace('#', ' ');
                        content = content.Remove(content.IndexOf('c'), 1).Trim();
                        // Only the tag's own 'c' is removed, so the colour is read as hex with its
                        // digits intact, e.g. "<c#0C59F7>" gives 0x0C59F7. The '#' is optional.
                        item.para = Convert.ToInt32(content, 16);
                    }
                    else if(tag_list[i].content.ToLowerInvariant().IndexOf("<b") >= 0)
                    {
                        item.style = FONT_STYLE.FONT_STYLE_BOLD;
                    }
                    else if (tag_list[i].content.ToLowerInvariant().IndexOf("<i") >= 0)
                    {
                        item.style = FONT_STYLE.FONT_STYLE_ITALIC;
                    }
                    else if(tag_list[i].content.ToLowerInvariant().IndexOf("<u") >= 0)
                    {
                        item.style = FONT_STYLE.FONT_STYLE_UNDERLINE;
                    }
                    else if(tag_list[i].content.ToLowerInvariant().IndexOf("<a") >= 0)
                    {
                        item.style = FONT_STYLE.FONT_STYLE_HYPERLINK;
                    }

                    analyse_list.Add(item);
                }
            }

            List<HTML_FONT_STYLE> out_list = new List<HTML_FONT_STYLE>();
            for (int i = 0; i < paragraph_list.Count(); i++)
            {
                HTML_FONT_STYLE item = new HTML_FONT_STYLE();
                item.content = paragraph_list[i].content;
                for (int j = 0; j < analyse_list.Count; j++)
                {
                    // A range applies only if it covers the whole run, starting at or before the
                    // run's start and ending at or after its end. In the example above, the bold
                    // range [1,5] covers "bold" [1,5) but not "a" or "c".
                    if (analyse_list[j].begin > paragraph_list[i].begin)
                        continue;
                    if (analyse_list[j].end < paragraph_list[i].end)
                        continue;
                    switch (analyse_list[j].style)
                    {
                        case FONT_STYLE.FONT_STYLE_SIZE:
                            // Size and colour keep one value each. The first covering range sets
                            // it, and a later one replaces it only if it starts after or ends
                            // before the current one, so an inner tag wins over an enclosing one.
                            if ((item.font_begin==0)&&(item.font_end== 0) || ((analyse_list[j].begin > item.font_begin) || (analyse_list[j].end < item.font_end)))
                            {
                                item.font = analyse_list[j].para;
                                item.font_begin = analyse_list[j].begin;
                                item.font_end = analyse_list[j].end;
                            }
                            break;
                        case FONT_STYLE.FONT_STYLE_COLOR:
                            if ((item.color_begin == 0)&&(item.color_end == 0) || ((analyse_list[j].begin > item.color_begin) || (analyse_list[j].end < item.color_end)))
                            {
                                item.color = analyse_list[j].para;
                                item.color_begin = analyse_list[j].begin;
                                item.color_end = analyse_list[j].end;
                            }
                            break;
                        // Bold, italic and underline are only ever switched on, so any covering
                        // range sets them.
                        case FONT_STYLE.FONT_STYLE_BOLD:
                            item.bold = true;
                            break;
                        case FONT_STYLE.FONT_STYLE_ITALIC:
                            item.italic = true;
                            break;
                        case FONT_STYLE.FONT_STYLE_UNDERLINE:
                            item.underline = true;
                            break;
                        case FONT_STYLE.FONT_STYLE_HYPERLINK:
                            item.hyperlink = true;
                            // A link's index is the number of links that begin before it, so every
                            // run of one link shares it. Callers read this index back from the
                            // Hyperlink's Tag to tell which link was clicked.
                            item.hyperlink_index = analyse_list.Count(a => (a.style == FONT_STYLE.FONT_STYLE_HYPERLINK) && (a.begin < analyse_list[j].begin));
                            break;
                    }
                }
                out_list.Add(item);
            }

            return out_list;
        }
    }
}
