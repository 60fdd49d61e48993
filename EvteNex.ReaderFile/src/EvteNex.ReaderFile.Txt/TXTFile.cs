using Brilatec.QUAVIBEX.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvteNex.Common;
using EvteNex.ReaderFile.FileForms;

namespace EvteNex.ReaderFile.Txt
{
    public class TXTFile : IFileForm
    {
        public List<Chapter> Read(string path, StringBuilder sb)
        {
            var encoding = FileEncoding.EncodingType.GetType(path); //自动获取编码格式
            if (encoding == null)
            {
                encoding = System.Text.Encoding.Default;
            }
            // 一次性读入、整本按章切；文件过大时提前报错。
            long fileSize = 0;
            try { fileSize = new System.IO.FileInfo(path).Length; } catch { }
            if (fileSize > 150L * 1024 * 1024)
            {
                throw new InvalidOperationException(string.Format(
                    "这个 txt 有 {0:0.#} MB，超过本程序能稳定打开的上限（{1} MB）。" +
                    Environment.NewLine + "请先用文本编辑器或切书工具把它拆成几个文件再打开。",
                    fileSize / 1024.0 / 1024.0, 150));
            }
            sb.Append(System.IO.File.ReadAllText(path, encoding));
            return BookUtil.SplitChapters(sb.ToString());
        }

        public void Write(Book book)
        {
            var encoding = FileEncoding.EncodingType.GetType(book.BookPathOrBookUrl); //自动获取编码格式
            if (encoding == null)
            {
                encoding = System.Text.Encoding.Default;
            }
            System.IO.File.WriteAllText(book.BookPathOrBookUrl, book.Text, encoding);
        }
    }
}
