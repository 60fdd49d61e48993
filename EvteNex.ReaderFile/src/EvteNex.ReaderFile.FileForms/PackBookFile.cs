/*
 * Opens a book packed in an archive by extracting it to a temporary directory. Exactly one
 * readable file must be inside, and it is handed to the IFileForm the factory picks for its path.
 * Cleanup runs in finally, whether reading succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Brilatec.QUAVIBEX.Model;
using EvteNex.Common;

namespace EvteNex.ReaderFile.FileForms
{
    /// <summary>
    /// 压缩包图书：解压到临时目录，里面只有一本能读的正文时交给对应的 IFileForm 读，读完清理临时目录。
    /// </summary>
    public class PackBookFile : IFileForm
    {
        public List<Chapter> Read(string path, StringBuilder sb)
        {
            // This is declared outside try so finally can reach it, and it stays null if
            // extraction throws before setting it.
            string tempDir = null;
            try
            {
                List<string> extracted = PackArchive.ExtractToTemp(path, out tempDir);
                if (extracted.Count == 0) throw new NotSupportedException(string.Format("《{0}》里没有能读的正文文件（支持 txt / html / md / fb2 / rtf / epub / mobi / pdf / docx / chm …）。", Path.GetFileName(path)));
                if (extracted.Count > 1) throw new NotSupportedException(string.Format("《{0}》里是 {1} 个文件（例如 {2}），不是单独一本书。\r\n请用【书架 → 导入图书】打开这个压缩包：会把里面的书**一本一本**加进书架；或者先解压再单独打开。",
                    Path.GetFileName(path), extracted.Count, Path.GetFileName(extracted[0])));

                IFileForm inner = IFileFormFactory.CreateIFileForm(extracted[0]);
                // The inner Read returns before finally runs, so the extracted file still exists
                // while it is read.
                return inner.Read(extracted[0], sb);
            }
            finally
            {
                PackArchive.Cleanup(tempDir);
            }
        }

        public void Write(Book book) { }
    }
}
