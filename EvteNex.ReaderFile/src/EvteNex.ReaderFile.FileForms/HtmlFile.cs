/*
 * Reads a local HTML file with its detected encoding, falling back to UTF-8 when detection returns
 * null, then passes the text and sb to HtmlChapterSplitter.Split and returns its chapters.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Brilatec.QUAVIBEX.Model;

namespace EvteNex.ReaderFile.FileForms
{
    /// <summary>
    /// 本地 HTML 电子书解析。
    /// 直接读取本地文件，再用 <see cref="HtmlChapterSplitter"/> 按标题切分成章节。
    /// </summary>
    public class HtmlFile : IFileForm
    {
        public List<Chapter> Read(string path, StringBuilder sb)
        {
            Encoding encoding = FileEncoding.EncodingType.GetType(path) ?? Encoding.UTF8;
            string html = File.ReadAllText(path, encoding);
            return HtmlChapterSplitter.Split(html, sb);
        }

        public void Write(Book book)
        {
        }
    }
}
