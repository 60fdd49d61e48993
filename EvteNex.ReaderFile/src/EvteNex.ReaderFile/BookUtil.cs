/*
 * Splits plain book text into chapters at heading lines and numbers chapters into pages of 30,
 * recording where each chapter starts and ends in the joined text. SplitChapters and
 * HtmlChapterSplitter both end by calling Number.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Brilatec.QUAVIBEX.Model;

namespace EvteNex.ReaderFile
{
    public static class BookUtil
    {
        /// <summary>章节标题：第…章/回/节/卷/集/部/篇，以及序章、楔子、尾声之类，独占一行</summary>
        private static readonly Regex Heading = new Regex(
            @"^[ \t\u3000]*((第[0-9０-９零〇一二两三四五六七八九十百千万]+[章回节卷集部篇])|序章|序言|楔子|引子|尾声|后记|番外)[^\r\n]{0,40}\r?$",
            RegexOptions.Multiline);

        /// <summary>按章节标题切分正文；没有标题时整本是一章。</summary>
        public static List<Chapter> SplitChapters(string text)
        {
            text = text ?? string.Empty;
            List<Chapter> chapters = new List<Chapter>();
            int start = 0;
            string name = "正文";
            // Text before the first heading becomes a chapter named 正文 only if it holds something
            // other than whitespace. Otherwise start stays at 0 and that whitespace joins the
            // first heading's chapter.
            foreach (Match m in Heading.Matches(text))
            {
                // 第一个标题前只有空白时不单独成章
                string part = text.Substring(start, m.Index - start);
                if (chapters.Count > 0 || !string.IsNullOrWhiteSpace(part))
                {
                    chapters.Add(new Chapter { ChapterName = name, Text = part });
                    start = m.Index;
                }
                // The match can include a trailing \r and leading spaces; Trim removes both from
                // the name.
                name = m.Value.Trim();
            }
            // The last chapter always takes the rest of the text, so text with no heading becomes
            // one chapter named 正文, and empty text still yields one empty chapter.
            chapters.Add(new Chapter { ChapterName = name, Text = text.Substring(start) });
            Number(chapters);
            return chapters;
        }

        /// <summary>每 30 章一页；光标是各章在全文中的起止位置。</summary>
        internal static void Number(List<Chapter> chapters)
        {
            int cursor = 0;
            for (int i = 0; i < chapters.Count; i++)
            {
                // Chapter 31, at i = 31, gets index 1 on page 2. Each CursorEnd equals the next
                // chapter's CursorStart, and a null text spans zero characters.
                chapters[i].ChapterIndex = i % 30;
                chapters[i].ChapterPage = i / 30 + 1;
                chapters[i].CursorStart = cursor;
                cursor += chapters[i].Text == null ? 0 : chapters[i].Text.Length;
                chapters[i].CursorEnd = cursor;
            }
        }
    }
}
