/*
 * Reads an EPUB into chapters by unzipping it to a temp folder, finding the folder that holds the
 * .opf package file, and turning its reading order into a list of content-file hrefs. Each href is
 * parsed on its own task, which reads the body text, picks a title and adds a Chapter to a shared
 * list under a lock. The list is then sorted back into href order, renumbered from zero and
 * appended to the caller's StringBuilder. The temp folder is removed in a finally block whether or
 * not reading succeeds. Write is empty, so EPUB output produces no file.
 */
using HtmlAgilityPack;
using Brilatec.QUAVIBEX.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using EvteNex.Common;
using ReaderFile.Utilitys;

namespace EvteNex.ReaderFile.FileForms
{
    public class EpubFile : IFileForm
    {
        public List<Chapter> Read(string path, StringBuilder sb)
        {
            string extractPath = ExtractFile(path);

            // 一定在 finally 里删 Temp/<name>，异常路径上也不留下临时目录。
            try
            {
                string contentPath = "";
                // If no folder holds a .opf, contentPath stays empty and the GetFiles call below
                // throws; finally still removes the temp folder.
                GetContentPath(extractPath, ref contentPath);
                string content = File.ReadAllText(Directory.GetFiles(contentPath, "*.opf")[0], System.Text.Encoding.UTF8);
                // 章节顺序必须来自 OPF 的 **<spine>**，不是 <manifest>。
                // manifest 里的 <item> 是章节、图片、封面、导航页混排的资源表，
                // 登记顺序和阅读顺序不一定一致。
                // spine 才是作者给出的阅读顺序，
                // 见 https://www.w3.org/TR/epub-33/#sec-opf-spine ：
                // "list of references to the manifest that define the default linear reading order"。
                HtmlDocument opfDocument = new HtmlDocument();
                opfDocument.LoadHtml(content);
                HtmlNodeCollection itemNodes = opfDocument.DocumentNode.SelectNodes(".//item");
                // Ids compare case-insensitively, and an item that repeats an earlier id replaces
                // its href.
                var idToHref = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (itemNodes != null)
                {
                    foreach (HtmlNode htmlNode in itemNodes)
                    {
                        if (htmlNode.Attributes["id"] == null || htmlNode.Attributes["href"] == null)
                        {
                            continue;
                        }
                        idToHref[htmlNode.Attributes["id"].Value] = htmlNode.Attributes["href"].Value;
                    }
                }
                List<string> hrefs = new List<string>();
                HtmlNodeCollection itemrefNodes = opfDocument.DocumentNode.SelectNodes(".//itemref");
                if (itemrefNodes != null)
                {
                    foreach (HtmlNode itemref in itemrefNodes)
                    {
                        // An itemref with no idref, or whose idref has no manifest item, is
                        // skipped.
                        if (itemref.Attributes["idref"] == null) continue;
                        string href;
                        if (idToHref.TryGetValue(itemref.Attributes["idref"].Value, out href))
                            hrefs.Add(href);
                    }
                }
                if (hrefs.Count == 0 && itemNodes != null)
                {
                    // 没有 spine 或 spine 为空 → 退回按 manifest 登记序
                    foreach (HtmlNode htmlNode in itemNodes)
                    {
                        if (htmlNode.Attributes["href"] != null)
                            hrefs.Add(htmlNode.Attributes["href"].Value);
                    }
                }
                // 同一个 href 可能出现多次。按 href 去重，保留**第一次**。
                var uniqueHrefs = new List<string>(hrefs.Count);
                // Example: a.xhtml, A.XHTML, b.xhtml gives a.xhtml, b.xhtml, because the
                // comparison ignores case.
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var href in hrefs)
                {
                    if (seen.Add(href)) uniqueHrefs.Add(href);
                }
                hrefs = uniqueHrefs;
                List<Chapter> chapters = new List<Chapter>();
                Task[] tasks = new Task[hrefs.Count];
                for (int i = 0; i < tasks.Length; i++)
                {
                    // The index goes in as the task's state argument instead of being captured,
                    // because a lambda capturing i would share the one loop variable and could
                    // read a later value.
                    tasks[i] = Task.Factory.StartNew(new Action<object>((index) =>
                    {
                        try
                        {
                            int tempNum = (int)index;
                            string temp = hrefs[tempNum];
                            if (string.IsNullOrEmpty(temp)) return;
                            // Only names ending in html, such as .xhtml or .html, are read; other
                            // resources return without a chapter and leave a gap in the positions.
                            if (!temp.EndsWith("html", StringComparison.OrdinalIgnoreCase)) return;
                            // Every ../ is removed before unescaping, so ../Text/ch%201.xhtml
                            // becomes Text/ch 1.xhtml, which is resolved under the .opf folder.
                            temp = Uri.UnescapeDataString(temp.Replace("../", ""));
                            if (temp.StartsWith("/")) temp = temp.Substring(1);
                            string filePath = contentPath + "/" + temp;
                            // Paths that resolve outside the extraction folder are skipped.
                            if (!IsInsideFolder(extractPath, filePath)) return;
                            Chapter chapter = new Chapter();
                            HtmlDocument tempData = new HtmlDocument();
                            // &nbsp; is turned into a literal space before parsing, so it reaches
                            // the chapter text as a plain space.
                            tempData.LoadHtml(File.ReadAllText(filePath, System.Text.Encoding.UTF8).Replace("&nbsp;", " "));
                            HtmlNode htmlNode = tempData.DocumentNode.SelectSingleNode("//body");
                            chapter.Text = htmlNode == null ? string.Empty : htmlNode.InnerText; //读取html里面body节点的所有文本
                            // 空白章节（只有标签的正文页、封面/版权页等）直接丢弃。
                            if (string.IsNullOrWhiteSpace(chapter.Text)) return;
                            // 章节名：HTML 的 h1-h6 > <title> > 正文首行 > "第N章" 兜底。
                            if (string.IsNullOrEmpty(chapter.ChapterName))
                            {
                                // Levels are tried from h1 to h6, so the highest level present
                                // wins even if a lower one comes first: a page with an h2 and then
                                // an h1 is named from the h1.
                                for (int h = 1; h < 7; h++)
                                {
                                    HtmlNode hn = tempData.DocumentNode.SelectSingleNode(".//h" + h);
                                    if (hn != null)
                                    {
                                        chapter.ChapterName = hn.InnerText.Replace("\r\n", "  ").Trim();
                                        break;
                                    }
                                }
                            }
                            if (string.IsNullOrEmpty(chapter.ChapterName))
                            {
                                HtmlNode t = tempData.DocumentNode.SelectSingleNode("//title") ?? tempData.DocumentNode.SelectSingleNode("//Title");
                                if (t != null) chapter.ChapterName = t.InnerText;
                            }
                            if (string.IsNullOrEmpty(chapter.ChapterName))
                            {
                                chapter.ChapterName = FirstLine(chapter.Text);
                            }
                            if (string.IsNullOrEmpty(chapter.ChapterName))
                            {
                                // Numbered from the href position plus one, not from the final
                                // chapter order: position 4 gives 5.
                                chapter.ChapterName = string.Format("第{0}章", tempNum + 1);
                            }
                            // For now this holds the href position, so the sort below can restore
                            // reading order.
                            chapter.ChapterIndex = tempNum;
                            // List<T> is not built for concurrent Add, so every task adds under
                            // the same lock.
                            lock (this)
                            {
                                chapters.Add(chapter);
                            }
                        }
                        catch (Exception e)
                        {
                            // 读不出的章节也留在书里，正文写出错原因
                            lock (this)
                            {
                                // The failed chapter keeps its position and carries the exception
                                // message as its text.
                                chapters.Add(new Chapter { ChapterName = string.Format("第{0}章", (int)index + 1), ChapterIndex = (int)index, Text = e.Message });
                            }
                        }
                    }), i);
                }
                // Every task catches its own exceptions, so this wait ends once all hrefs have
                // been processed.
                Task.WaitAll(tasks);
                //对章节顺序按源顺序排序
                chapters.Sort((c1, c2) => c1.ChapterIndex - c2.ChapterIndex);
                // ChapterIndex 重新编号为正式章节的序号（从 0 起连续）。
                for (int i = 0; i < chapters.Count; i++)
                {
                    // Example: surviving positions 0, 2 and 5 become 0, 1 and 2.
                    chapters[i].ChapterIndex = i;
                }
                foreach (Chapter chapter in chapters)
                {
                    sb.AppendLine(chapter.Text);
                }
                return chapters;
            }
            finally
            {
                Directory.Delete(extractPath, true);
            }
        }

        /// <summary>
        /// 判断 filePath 解析后是否位于 baseDir 目录之内。
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string filePath)
        {
            // The trailing separator stops a sibling such as Temp/book2 from passing as inside
            // Temp/book.
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 取正文的第一行当标题。HTML 里没有标题时用它。
        /// </summary>
        private static string FirstLine(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            // CRLF becomes two newlines, and the empty line between them is dropped by the length
            // check.
            string[] lines = text.Replace("\r", "\n").Split('\n');
            foreach (string line in lines)
            {
                string t = line.Trim().Replace("\t", " ");
                while (t.IndexOf("  ") >= 0) t = t.Replace("  ", " ");
                // Lines under two characters are skipped.
                if (t.Length < 2) continue;
                // Titles are cut to 40 characters.
                return t.Length <= 40 ? t : t.Substring(0, 40);
            }
            return string.Empty;
        }

        /// <summary>
        /// Searches depth-first through subfolders. Each folder holding a .opf overwrites
        /// contentPath, so the last one visited wins, and subfolders of a matching folder are not
        /// searched.
        /// </summary>
        private void GetContentPath(string dir, ref string contentPath)
        {
            string[] files = Directory.GetFiles(dir, "*.opf");
            if (files.Length > 0)
            {
                contentPath = dir;
            }
            else
            {
                string[] dirs = Directory.GetDirectories(dir);
                foreach (string dirTemp in dirs)
                {
                    GetContentPath(dirTemp, ref contentPath);
                }
            }
        }

        protected virtual string ExtractFile(string path)
        {
            try
            {
                Directory.Delete(FilePath.EvteNexConfig + "/Temp", true);
            }
            catch
            {

            }
            string extractPath = FilePath.EvteNexConfig + "/Temp" + "/" + Path.GetFileNameWithoutExtension(path);
            ClassZip.UnZip(path, extractPath);
            return extractPath;
        }

        public void Write(Book book)
        {
        }
    }
}
