/*
 * Turns a Markdown file into minimal HTML, one heading or paragraph element per line, then passes
 * it with sb to HtmlChapterSplitter.Split and returns its chapters.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Brilatec.QUAVIBEX.Model;

namespace EvteNex.ReaderFile.FileForms
{
    /// <summary>
    /// Markdown 电子书（.md / .markdown）解析：先把 Markdown 用正则转成简单 HTML，
    /// 再复用 <see cref="HtmlChapterSplitter"/> 按标题切分成章节。
    /// 只识别标题（#）和段落，不依赖任何第三方组件。
    /// </summary>
    public class MarkdownFile : IFileForm
    {
        public List<Chapter> Read(string path, StringBuilder sb)
        {
            Encoding encoding = FileEncoding.EncodingType.GetType(path) ?? Encoding.UTF8;
            string md = File.ReadAllText(path, encoding);
            string html = ToHtml(md);
            return HtmlChapterSplitter.Split(html, sb);
        }

        /// <summary>把一段 Markdown 转成只含 &lt;h1..h6&gt; 和 &lt;p&gt; 的最简 HTML。</summary>
        private static string ToHtml(string md)
        {
            if (string.IsNullOrEmpty(md)) return string.Empty;
            StringBuilder html = new StringBuilder(md.Length + 1024);
            // Line endings are unified first, so files using "\r\n", "\r" or "\n" split into the
            // same lines.
            string[] lines = md.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
            foreach (string rawLine in lines)
            {
                string line = rawLine.TrimEnd();

                // ATX 标题：# / ## / ### ... ######（行首最多三个空白）
                Match heading = Regex.Match(line, @"^\s{0,3}(#{1,6})\s+(.*)$");
                // For "## Part 2" the level is 2 and the output is <h2>Part 2</h2>; "#Title" has
                // no space after the marks, fails the match and becomes a paragraph.
                if (heading.Success)
                {
                    int level = heading.Groups[1].Value.Length;
                    html.Append("<h").Append(level).Append(">")
                        .Append(Clean(heading.Groups[2].Value))
                        .Append("</h").Append(level).Append(">\n");
                    continue;
                }

                // 列表 / 引用行，去掉行首标记后当作普通段落
                line = Regex.Replace(line, @"^\s{0,3}([-*+]\s+|>\s*)", string.Empty);

                // Headings are tested before list and quote markers are stripped, so "- item" and
                // "> quote" become plain paragraphs. A line that is empty after stripping adds
                // only a newline, never an empty <p>.
                if (line.Length == 0)
                {
                    html.Append("\n");
                    continue;
                }
                html.Append("<p>").Append(Clean(line)).Append("</p>\n");
            }
            return html.ToString();
        }

        /// <summary>去掉 Markdown 行内记号 **、__（加粗）和 `（代码），保留正文。</summary>
        private static string Clean(string text)
        {
            // Markers are removed before escaping, and & is escaped first so the &lt; and &gt;
            // added next are not escaped again: "a<b & **c**" becomes "a&lt;b &amp; c".
            string plain = text.Replace("**", string.Empty).Replace("__", string.Empty).Replace("`", string.Empty);
            // 转义 HTML 特殊字符，避免正文里的 < > & 被解析器当成真实标签处理
            plain = plain.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
            return plain;
        }

        public void Write(Book book)
        {
        }
    }
}
