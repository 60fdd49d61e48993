/*
 * Parses a FictionBook XML file into chapters, one for each section element that has text of its
 * own. Loading first tries the file as XML with external resolution off; on a parse error it
 * rereads the file as text from the <FictionBook tag. Walk visits every body in document order,
 * adding a parent section before its nested ones. If no section yields text, the whole document
 * becomes one chapter. Chapters are then grouped into pages of 30 with cursor offsets, and their
 * text is appended to sb when sb is not null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Brilatec.QUAVIBEX.Model;

namespace EvteNex.ReaderFile.FileForms
{
    /// <summary>
    /// FB2（FictionBook 2.0，XML 电子书）解析。
    /// FB2 正文由多层嵌套的 &lt;section&gt; 组成，每一节的 &lt;title&gt; 作为章节名。
    /// </summary>
    public class Fb2File : IFileForm
    {
        public List<Chapter> Read(string path, StringBuilder sb)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null; // 不解析 DTD / 外部实体
            try
            {
                xmlDoc.Load(path);
            }
            catch (XmlException)
            {
                // 直接 Load 失败时，按检测到的编码读取文本，从 <FictionBook 处开始重新解析
                string raw = File.ReadAllText(path, FileEncoding.EncodingType.GetType(path) ?? Encoding.UTF8);
                // Text before "<FictionBook", such as stray leading characters, is dropped; when
                // the tag is at 0 or missing, the whole text is parsed.
                int xmlStart = raw.IndexOf("<FictionBook", StringComparison.OrdinalIgnoreCase);
                xmlDoc.LoadXml(xmlStart > 0 ? raw.Substring(xmlStart) : raw);
            }

            List<Chapter> chapters = new List<Chapter>();
            // Every body element counts, so the sections of a later body are added after those of
            // the first.
            var bodies = xmlDoc.GetElementsByTagName("body");
            foreach (XmlNode body in bodies)
            {
                foreach (XmlNode child in body.ChildNodes)
                    Walk(child, chapters);
            }
            if (chapters.Count == 0)
            {
                // 没有识别出任何 section 节，退回为整本作为一章
                Chapter all = new Chapter();
                all.Text = xmlDoc.DocumentElement == null ? string.Empty : Squash(xmlDoc.DocumentElement.InnerText);
                all.ChapterName = GuessName(all.Text) ?? "正文";
                chapters.Add(all);
            }

            int cursor = 0;
            for (int i = 0; i < chapters.Count; i++)
            {
                chapters[i].ChapterIndex = i % 30;
                chapters[i].ChapterPage = i / 30 + 1;
                chapters[i].CursorStart = cursor;
                // A null Text counts as length 0, so the offsets still advance by the newline.
                cursor += (chapters[i].Text == null ? 0 : chapters[i].Text.Length) + Environment.NewLine.Length;
                chapters[i].CursorEnd = cursor;
                if (sb != null) sb.AppendLine(chapters[i].Text);
            }
            return chapters;
        }

        /// <summary>递归遍历 FB2 节点树，把每个 &lt;section&gt; 的段落文本收集起来。</summary>
        private static void Walk(XmlNode node, List<Chapter> chapters)
        {
            if (node == null || node.NodeType != XmlNodeType.Element) return;

            if (!string.Equals(node.Name, "section", StringComparison.OrdinalIgnoreCase))
            {
                foreach (XmlNode child in node.ChildNodes)
                    Walk(child, chapters);
                return;
            }

            StringBuilder content = new StringBuilder();
            string title = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element) continue;
                string name = child.Name.ToLowerInvariant();
                // Nested sections are skipped here and walked after this chapter is added, so a
                // parent comes before its children.
                if (name == "section") continue;                 // 子节在下面单独处理
                if (name == "image" || name == "binary") continue; // 图片、base64 数据不属于正文
                if (name == "title")
                {
                    title = Squash(child.InnerText);
                    // The title is also kept as the first line of the chapter text.
                    if (!string.IsNullOrEmpty(title)) content.AppendLine(title);
                }
                else
                {
                    string text = Squash(child.InnerText);
                    if (text.Length > 0) content.AppendLine(text);
                }
            }

            string body = content.ToString().Trim();
            // A section that holds only subsections has no text and yields no chapter, though its
            // subsections are still walked.
            if (body.Length > 0)
            {
                Chapter chapter = new Chapter
                {
                    ChapterName = string.IsNullOrEmpty(title) ? GuessName(body) : title,
                    Text = body
                };
                if (string.IsNullOrEmpty(chapter.ChapterName))
                    chapter.ChapterName = string.Format("第{0}节", chapters.Count + 1);
                chapters.Add(chapter);
            }

            foreach (XmlNode child in node.ChildNodes)
                Walk(child, chapters);
        }

        /// <summary>把连续空白（含换行）合并为一个空格。</summary>
        private static string Squash(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            text = text.Replace("\u00A0", " ");
            text = Regex.Replace(text, "\\s+", " ");
            return text.Trim();
        }

        /// <summary>没有 &lt;title&gt; 时取正文开头的一行当作章节名。</summary>
        private static string GuessName(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            // Squash has already removed newlines inside each element, so the lines here come from
            // the AppendLine calls in Walk; the first line of at least 2 characters wins, cut to
            // 40 characters.
            string[] lines = text.Replace("\r", "\n").Split('\n');
            foreach (string line in lines)
            {
                string t = line.Trim();
                if (t.Length < 2) continue;
                return t.Length <= 40 ? t : t.Substring(0, 40);
            }
            return null;
        }

        public void Write(Book book)
        {
        }
    }
}
