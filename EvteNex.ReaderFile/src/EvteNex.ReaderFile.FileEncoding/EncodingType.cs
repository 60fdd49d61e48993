/*
 * Guesses a text file's encoding from at most its first 64 KB. A byte-order mark decides first.
 * Failing that, the bytes are tested as strict UTF-8, and if that fails the file is treated as
 * code page 936. An empty file has no mark and decodes without error, so it is reported as UTF-8
 * without BOM.
 */
using System.IO;
using System.Text;

namespace EvteNex.ReaderFile.FileEncoding
{
    /// <summary>
    /// 判断文本文件的编码
    /// </summary>
    public static class EncodingType
    {
        /// <summary>只看文件开头这么多字节</summary>
        private const int HeadLength = 64 * 1024;

        /// <summary>有字节序标记按标记；否则开头是合法 UTF-8 就用 UTF-8；否则按 GBK（代码页 936）。</summary>
        public static Encoding GetType(string path)
        {
            byte[] data;
            bool whole;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // whole records whether every byte was read. The decoder needs this to decide
                // whether an incomplete sequence at the end counts as an error.
                whole = fs.Length <= HeadLength;
                data = new byte[whole ? fs.Length : HeadLength];
                int got = 0, n;
                while (got < data.Length && (n = fs.Read(data, got, data.Length - got)) > 0) got += n;
            }
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) return new UTF8Encoding(true);
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE) return Encoding.Unicode;
            if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF) return Encoding.BigEndianUnicode;
            try
            {
                // 截断处可能切开一个字符：flush 为假时末尾不完整的字节不算错
                new UTF8Encoding(false, true).GetDecoder().GetCharCount(data, 0, data.Length, whole);
                return new UTF8Encoding(false);
            }
            catch (DecoderFallbackException)
            {
                // The strict decoder throws at the first invalid sequence inside the sample, and
                // that is the only path to GBK.
                return Encoding.GetEncoding(936);
            }
        }
    }
}
