/*
 * Turns an HTML book into chapters. First it removes head, script, style and comment blocks. Then
 * it splits before each heading tag and at each page-break tag, turns every piece into plain
 * lines, and drops pieces that end up empty. If there was no split point, the single text goes to
 * BookUtil.SplitChapters, which finds chapters by their wording. Otherwise each piece is a
 * chapter, named by its heading or first line, and BookUtil.Number assigns pages and offsets.
 * Chapter texts are appended to sb in the same order the offsets count them, so the offsets index
 * into that appended text.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Brilatec.QUAVIBEX.Model;

namespace EvteNex.ReaderFile.FileForms
{
    /// <summary>
    /// 把 HTML 按 h1–h6 标题和 MOBI 的 &lt;mbp:pagebreak/&gt; 切成章节，正文去标签、解码实体后追加到 sb。
    /// 没有标题时按正文里的章节标题切（见 <see cref="BookUtil"/>）。
    /// </summary>
    public static class HtmlChapterSplitter
    {
        private static readonly Regex Hidden = new Regex(@"<(head|script|style)\b.*?</\1\s*>|<!--.*?-->", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// The lookahead keeps each heading tag at the start of the following piece so Title can
        /// find it there, while page-break tags are consumed by the split.
        /// </summary>
        private static readonly Regex Break = new Regex(@"(?=<h[1-6]\b)|<mbp:pagebreak[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex Title = new Regex(@"^\s*<h[1-6]\b[^>]*>(.*?)</h[1-6]\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex LineEnd = new Regex(@"<br\b[^>]*>|</(p|div|li|tr|h[1-6])\s*>", RegexOptions.IgnoreCase);
        private static readonly Regex Tag = new Regex(@"<[^>]*>");

        public static List<Chapter> Split(string html, StringBuilder sb)
        {
            html = Hidden.Replace(html ?? string.Empty, string.Empty);
            string[] parts = Break.Split(html);
            List<Chapter> chapters = new List<Chapter>();
            foreach (string part in parts)
            {
                string text = ToText(part);
                if (text.Length == 0) continue;
                Match title = Title.Match(part);
                string name = title.Success ? ToText(title.Groups[1].Value).Replace("\n", " ") : null;
                // The trailing newline keeps consecutive chapters on separate lines once their
                // texts are joined in sb, and it counts toward the offsets.
                chapters.Add(new Chapter { ChapterName = name, Text = text + "\n" });
            }
            // The test uses parts, not chapters. A page that opens with its only heading still
            // splits into an empty piece plus the heading piece, so it takes the heading path and
            // keeps the heading as the chapter name.
            if (parts.Length == 1)
            {
                string all = chapters.Count == 0 ? string.Empty : chapters[0].Text;
                sb.Append(all);
                return BookUtil.SplitChapters(all);
            }
            for (int i = 0; i < chapters.Count; i++)
            {
                if (string.IsNullOrEmpty(chapters[i].ChapterName)) chapters[i].ChapterName = FirstLine(chapters[i].Text);
                sb.Append(chapters[i].Text);
            }
            BookUtil.Number(chapters);
            return chapters;
        }

        /// <summary>去标签、解码实体，每行去首尾空白，去掉空行。</summary>
        private static string ToText(string html)
        {
            // Line-ending tags become newlines before the remaining tags are stripped. Entities
            // are decoded only after that, so an encoded &lt; in the text is never mistaken for a
            // tag.
            string text = WebUtility.HtmlDecode(Tag.Replace(LineEnd.Replace(html, "\n"), string.Empty));
            StringBuilder sb = new StringBuilder();
            foreach (string line in text.Split('\n'))
            {
                // Non-breaking spaces, as produced by decoding &nbsp;, count as blank, so a line
                // holding only them is dropped.
                string t = line.Replace('\u00A0', ' ').Trim();
                if (t.Length == 0) continue;
                if (sb.Length > 0) sb.Append('\n');
                sb.Append(t);
            }
            return sb.ToString();
        }

        private static string FirstLine(string text)
        {
            string line = text.Split('\n')[0];
            // A name taken from the text is cut to at most 40 characters.
            return line.Length <= 40 ? line : line.Substring(0, 40);
        }
    }
}
