/*
 * Maps a path's extension, compared case-insensitively, to a new reader for that format. Every
 * call creates a fresh instance.
 */
using System.IO;
using EvteNex.ReaderFile.Docx;
using EvteNex.ReaderFile.FileForms;
using EvteNex.ReaderFile.Txt;

namespace EvteNex.ReaderFile
{
    /// <summary>
    /// 按扩展名取得图书文件的读取器
    /// </summary>
    public static class IFileFormFactory
    {
        /// <summary>不认识的扩展名返回 null。</summary>
        public static IFileForm CreateIFileForm(string path)
        {
            // GetExtension looks only at the last extension, so book.txt.zip opens as a zip
            // package. A path with no extension gives an empty string and therefore null.
            switch ((Path.GetExtension(path) ?? string.Empty).ToLowerInvariant())
            {
                case ".txt": return new TXTFile();
                case ".htm":
                case ".html": return new HtmlFile();
                case ".md":
                case ".markdown": return new MarkdownFile();
                case ".fb2": return new Fb2File();
                case ".rtf": return new RtfFile();
                case ".epub": return new EpubFile();
                case ".mobi": return new MobiFile();
                case ".docx": return new DocxFile();
                case ".pdf": return new PdfFile();
                case ".zip": return new PackBookFile();
                case ".chm": return new CHMFile();
                // Word and PowerPoint binary files share one reader.
                case ".doc":
                case ".ppt": return new DocAndPptFile();
                default: return null;
            }
        }
    }
}
