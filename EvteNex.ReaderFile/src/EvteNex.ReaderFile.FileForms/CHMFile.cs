/*
 * Extracts a CHM file into a temporary folder with hh.exe and turns the extracted pages into
 * plain-text chapters. Read uses one of three sources: a "txt" subfolder if present; otherwise
 * every .htm file found recursively when there is no .hhc contents file; otherwise the Local
 * entries of the first .hhc file. Page texts are read on parallel tasks, each writing only its own
 * chapter or slot. Read waits for all of them before numbering the chapters and appending their
 * text to sb. The finally block deletes the temporary folder whichever branch returns or throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Brilatec.QUAVIBEX.Model;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace EvteNex.ReaderFile.FileForms
{
    public class CHMFile : IFileForm
    {
        public List<Chapter> Read(string path, StringBuilder sb)
        {
            string extractDirectory = ExtractFile(path);
            try
            {
                string txtDirectory = Path.Combine(extractDirectory, "txt");
                if (Directory.Exists(txtDirectory))
                {
                    return GetChapters(txtDirectory, sb);
                }

                string[] hhcFiles = Directory.GetFiles(extractDirectory, "*.hhc");
                // With no contents file there are no names to read, so every .htm page under the
                // folder becomes a chapter named from its own first line.
                if (hhcFiles.Length == 0)
                {
                    List<string> htmFiles = new List<string>();
                    GetAllHtmFile(extractDirectory, htmFiles);
                    return GetChapters(sb, htmFiles.ToArray());
                }

                string hhcFile = hhcFiles[0];
                // The encoding detected for the .hhc file is also used to read every page it
                // lists.
                var encoding = FileEncoding.EncodingType.GetType(hhcFile);
                var document = new HtmlAgilityPack.HtmlDocument();
                document.LoadHtml(File.ReadAllText(hhcFile, encoding));
                // Each param named Local holds a page path; a null result means nothing matched
                // and counts as a failed parse.
                var urlNodes = document.DocumentNode.SelectNodes(".//param[@name='Local']");
                if (urlNodes == null)
                    throw new Exception("解析hhc文件失败");
                var chapters = new List<Chapter>();
                foreach (var node in urlNodes)
                {
                    // The chapter name comes from the Name param inside the same object element as
                    // the Local param.
                    string chapterName = node.ParentNode.SelectSingleNode("param[@name='Name']").Attributes["value"].Value;
                    // The URL is decoded and then made relative to the extraction folder, e.g.
                    // "ch%201/a.htm" becomes "<temp>\ch 1\a.htm" on Windows.
                    string chapterUrl = HttpUtility.UrlDecode(node.Attributes["value"].Value).Replace('/', Path.DirectorySeparatorChar);
                    if (!chapterUrl.StartsWith(Path.DirectorySeparatorChar.ToString()))
                        chapterUrl = Path.DirectorySeparatorChar + chapterUrl;
                    chapterUrl = extractDirectory + chapterUrl;
                    // A path that resolves outside the extraction folder, such as one climbing out
                    // with "..", gets a null URL and therefore empty text.
                    if (!IsInsideDirectory(extractDirectory, chapterUrl))
                        chapterUrl = null;
                    chapters.Add(new Chapter
                    {
                        ChapterName = chapterName,
                        ChapterUrl = chapterUrl
                    });
                }
                // Every slot gets a task, a completed one for null URLs, because Task.WaitAll
                // rejects arrays with null elements; each read task writes only chapters[i], so
                // the list needs no lock.
                Task[] tasks = new Task[chapters.Count];
                for (int i = 0; i < chapters.Count; i++)
                {
                    if (chapters[i].ChapterUrl == null)
                    {
                        chapters[i].Text = string.Empty;
                        tasks[i] = Task.CompletedTask;
                        continue;
                    }
                    tasks[i] = ReadTextAsync(chapters, i, encoding);
                }
                // Read failures are caught inside each task and stored as the chapter text, so
                // waiting here does not rethrow them.
                Task.WaitAll(tasks);
                int cursorIndex = 0;
                for (int i = 0; i < chapters.Count; i++)
                {
                    // Chapters are grouped 30 per page: i = 31 gives ChapterIndex 1 on ChapterPage
                    // 2. Offsets add each text plus the newline AppendLine writes, so with "\r\n",
                    // texts of lengths 10 and 5 span 0–12 and 12–19.
                    chapters[i].ChapterIndex = i % 30;
                    chapters[i].ChapterPage = i / 30 + 1;
                    chapters[i].CursorStart = cursorIndex;
                    cursorIndex += chapters[i].Text.Length + Environment.NewLine.Length;
                    chapters[i].CursorEnd = cursorIndex;
                    sb.AppendLine(chapters[i].Text);
                }
                return chapters;
            }
            finally
            {
                // Delete failures are ignored so they cannot replace the returned chapters or an
                // exception already in flight.
                try { Directory.Delete(extractDirectory, true); } catch { }
            }
        }

        /// <summary>
        /// Compares full paths case-insensitively; the trailing separator on root stops a sibling
        /// folder such as "&lt;temp&gt;2" from matching "&lt;temp&gt;". A path that GetFullPath
        /// rejects counts as outside.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string filePath)
        {
            try
            {
                string root = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(filePath);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Collects files depth-first, a folder's own files before those of its subfolders,
        /// appending into the shared list.
        /// </summary>
        private void GetAllHtmFile(string extractDirectory, List<string> htmFiles)
        {
            string[] files = Directory.GetFiles(extractDirectory, "*.htm");
            if(files.Length > 0)
                htmFiles.AddRange(files);
            string[] directories = Directory.GetDirectories(extractDirectory);
            if (directories.Length == 0)
                return;
            foreach (string directory in directories)
            {
                GetAllHtmFile(directory, htmFiles);
            }
        }

        /// <summary>
        /// 根据未解压过的chm文件生成的解压Txt文件，转换成Chapter类
        /// </summary>
        /// <param name="txtDirectory">未解压过的chm文件生成的解压Txt文件路径</param>
        /// <returns></returns>
        private List<Chapter> GetChapters(string txtDirectory, StringBuilder sb)
        {
            string[] files = Directory.GetFiles(txtDirectory);
            return GetChapters(sb, files);
        }

        private List<Chapter> GetChapters(StringBuilder sb, string[] files)
        {
            // Each file is parsed on its own task and added under a lock in completion order;
            // ChapterIndex holds the file's position so the sort below restores file order.
            List<Chapter> chapters = new List<Chapter>();
            Task[] tasks = new Task[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                tasks[i] = Task.Factory.StartNew(o =>
                {
                    try
                    {
                        var document = new HtmlDocument();
                        var encoding = FileEncoding.EncodingType.GetType(files[(int)o]);
                        // Every occurrence of document.write and of the sequences (" "); (' ') and
                        // '); is removed anywhere in the text, and the rest is wrapped in a body
                        // before InnerText is taken.
                        document.LoadHtml("<html><head></head><body>\r\n" + File.ReadAllText(files[(int)o], encoding)
                            .Replace("document.write", "")
                            .Replace("(\"", "")
                            .Replace("\");", "")
                            .Replace("('", "")
                            .Replace("');", "")
                            + "</body></html>");
                        lock (chapters)
                        {
                            chapters.Add(new Chapter { ChapterIndex = (int)o, Text = document.DocumentNode.InnerText });
                        }
                    }
                    catch (Exception ex)
                    {
                        lock (chapters)
                        {
                            // A file that fails to load becomes a chapter whose text is the
                            // exception message, so the chapter count still equals the file count.
                            chapters.Add(new Chapter { ChapterIndex = (int)o, Text = ex.Message });
                        }
                    }
                }, i);
            }
            Task.WaitAll(tasks);
            chapters.Sort((c1, c2) => c1.ChapterIndex - c2.ChapterIndex);
            chapters.ForEach(c =>
            {
                // The name is the first line, but a newline at position 0 or 1 moves the search
                // on: in "\r\nChapter 1\r\nBody" the first "\n" is at 1 and the next at 12, and
                // the prefix "\r\nChapter 1\r" trims to "Chapter 1".
                int index = c.Text.IndexOf("\n");
                if (index < 2)
                    index = c.Text.IndexOf("\n", index + 1);
                c.ChapterName = c.Text.Substring(0, index == -1 ? c.Text.Length : index).Replace("\r\n", "").Trim();
                // While the name is blank the prefix grows to the next newline; when no newline is
                // left the blank name stays.
                while (string.IsNullOrWhiteSpace(c.ChapterName) && index != -1)
                {
                    index = c.Text.IndexOf("\n", index + 1);
                    if (index == -1)
                    {
                        break;
                    }
                    c.ChapterName = c.Text.Substring(0, index).Replace("\r\n", "").Trim();
                }
                sb.AppendLine(c.Text);
            });
            return chapters;
        }

        private Task ReadTextAsync(List<Chapter> chapters, int i, Encoding encoding)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    var document = new HtmlAgilityPack.HtmlDocument();
                    document.LoadHtml(File.ReadAllText(chapters[i].ChapterUrl, encoding));
                    chapters[i].Text = document.DocumentNode.InnerText;
                    // Only these three entities are replaced, case-insensitively; any other entity
                    // stays in the text as it is.
                    chapters[i].Text = Regex.Replace(chapters[i].Text, "&nbsp;", " ", RegexOptions.IgnoreCase);
                    chapters[i].Text = Regex.Replace(chapters[i].Text, "&lt;", "<", RegexOptions.IgnoreCase);
                    chapters[i].Text = Regex.Replace(chapters[i].Text, "&gt;", ">", RegexOptions.IgnoreCase);
                }
                catch(Exception ex)
                {
                    chapters[i].Text = ex.Message;
                }
            });
        }

        /// <summary>
        /// 解压CHM文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected string ExtractFile(string path)
        {
            path = path.Replace('/', Path.DirectorySeparatorChar);
            // The folder is named after the CHM file without its extension, under the common
            // application data Temp folder, so books with the same file name share one folder.
            string temp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Temp", Path.GetFileNameWithoutExtension(path)).Replace('/', Path.DirectorySeparatorChar);
            if (!Directory.Exists(temp)) Directory.CreateDirectory(temp);
            using (Process process = new Process())
            {
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.FileName = "hh.exe";
                // Quotes are stripped from both paths so they cannot end the quoted arguments
                // early; the output folder comes before the CHM path.
                process.StartInfo.Arguments = string.Format("-decompile \"{0}\" \"{1}\"", temp.Replace("\"", ""), path.Replace("\"", ""));
                process.Start();
                // Standard output is drained before WaitForExit so a full output pipe cannot stall
                // the child process.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Close();
            }
            return temp;
        }
        public void Write(Book book)
        {
        }
    }
}
