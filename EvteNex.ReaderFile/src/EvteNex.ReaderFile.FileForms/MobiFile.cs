using HtmlAgilityPack;
using Brilatec.QUAVIBEX.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EvteNex.Common;
using EvteNex.ReaderFile.Utilitys;

namespace EvteNex.ReaderFile.FileForms
{
    /// <summary>
    /// 极简 MOBI / PalmDoc 阅读器。
    /// 不支持 DRM 加密的文件；压缩方式 1（无压缩）/ 2（PalmDoc LZ77），
    /// HUFF/CDIC（17480）不支持——只认得出来，提示转格式。
    /// 文件里带内嵌 EPUB（zip 本地文件头签名）时，可从里面取 HTML 作正文。
    /// </summary>
    public class MobiFile : IFileForm
    {
        public List<Chapter> Read(string path, StringBuilder sb)
        {
            string html = ReadHtml(path);
            return HtmlChapterSplitter.Split(html, sb);
        }

        private string ReadHtml(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                long[] offsets = ReadRecordOffsets(fs);
                if (offsets == null || offsets.Length < 2) throw new NotSupportedException("这不是有效的 MOBI/PalmDoc 文件（记录表读不出来）。");

                byte[] hdr = ReadRange(fs, offsets[0], (int)Math.Min(offsets[1] - offsets[0], 1024 * 1024));
                if (hdr.Length < 32 || Encoding.ASCII.GetString(hdr, 16, 4) != "MOBI")
                    throw new NotSupportedException("这不是 MOBI 格式（缺少 MOBI 头，可能只是同名文件）。");

                int compression = ReadBE16(hdr, 0);
                int textRecords = ReadBE16(hdr, 8);
                int encryption = ReadBE16(hdr, 12);
                int mobiType = (int)ReadBE32(hdr, 24);
                long textEncoding = ReadBE32(hdr, 28);

                if (encryption != 0) throw new NotSupportedException("这个 MOBI 带 DRM 保护（encryption=" + encryption + "），本程序读不了；请先用 Kindle/calibre 去 DRM。");
                if (compression == 17480) throw new NotSupportedException("这个 MOBI 用的是 HUFF/CDIC 压缩，本程序暂不支持；可先用 calibre 转成 epub/txt。");
                if (compression != 1 && compression != 2) throw new NotSupportedException("不认识的 MOBI 压缩方式：" + compression + "。");

                // 每条文本记录最多取 recordSize 字节；头里没给时按 4096
                int recordSize = ReadBE16(hdr, 10);
                if (recordSize <= 0) recordSize = 4096;

                Encoding encoding = textEncoding == 1252 ? Encoding.GetEncoding(1252) : Encoding.UTF8;

                // 文本 = 第 1 条到第 textRecords 条；最后那些图片/字体记录不读（既省内存又省时间）
                int end = Math.Min(textRecords, offsets.Length - 2);
                using (MemoryStream ms = new MemoryStream())
                {
                    for (int i = 1; i <= end; i++)
                    {
                        if (offsets[i + 1] <= offsets[i]) continue;
                        byte[] raw = ReadRange(fs, offsets[i], (int)(offsets[i + 1] - offsets[i]));
                        byte[] rec = compression == 2 ? Decompress(raw) : raw;
                        int take = rec.Length > recordSize ? recordSize : rec.Length;
                        ms.Write(rec, 0, take);
                    }
                    byte[] all = ms.ToArray();

                    long declaredLen = ReadBE32(hdr, 4);
                    int recLen = (int)all.LongLength;
                    if (declaredLen > 0 && declaredLen < recLen) recLen = (int)declaredLen;

                    StringBuilder body = new StringBuilder(encoding.GetString(all, 0, recLen));

                    // mobiType=2、textRecords=0 或正文过短时，试着从内嵌 ZIP 里取正文
                    bool mayBeEmbeddedPack = (mobiType == 2 || textRecords == 0) || body.Length < 4096;
                    if (mayBeEmbeddedPack)
                    {
                        string fromZip = ReadFromEmbeddedZip(fs, offsets);
                        if (!string.IsNullOrEmpty(fromZip)) return fromZip;
                    }

                    if (body.Length == 0) throw new NotSupportedException("这个文件里没读到正文（可能是 KF8 结构且内嵌 ZIP 识别失败）。");
                    return body.ToString();
                }
            }
        }

        private static long[] ReadRecordOffsets(FileStream fs)
        {
            if (fs.Length < 78) return null;
            byte[] head = new byte[78];
            fs.Position = 0;
            if (fs.Read(head, 0, 78) < 78) return null;

            int count = (head[76] << 8) | head[77];
            if (count <= 0 || count > 500000) return null;
            if (78 + 8L * count > fs.Length) return null;

            byte[] table = new byte[8 * count];
            fs.Position = 78;
            int got = 0;
            while (got < table.Length)
            {
                int n = fs.Read(table, got, table.Length - got);
                if (n <= 0) return null;
                got += n;
            }

            long[] offsets = new long[count + 1];
            for (int i = 0; i < count; i++) offsets[i] = ReadBE32(table, i * 8);
            offsets[count] = fs.Length;
            return offsets;
        }

        private static byte[] ReadRange(FileStream fs, long offset, int length)
        {
            if (length <= 0) return new byte[0];
            byte[] buf = new byte[length];
            fs.Position = offset;
            int got = 0;
            while (got < length)
            {
                int n = fs.Read(buf, got, length - got);
                if (n <= 0) break;
                got += n;
            }
            if (got == length) return buf;
            byte[] sub = new byte[got];
            Array.Copy(buf, sub, got);
            return sub;
        }

        private static int ReadBE16(byte[] data, int index)
        {
            return (data[index] << 8) | data[index + 1];
        }

        private static long ReadBE32(byte[] data, int index)
        {
            return ((long)(data[index] & 0xFF) << 24) | ((long)(data[index + 1] & 0xFF) << 16) | ((long)(data[index + 2] & 0xFF) << 8) | (data[index + 3] & 0xFF);
        }

        // PalmDoc LZ77（规范流程：1-8 字面、0x09-0x7f 字面、0xC0-0xFF 空格+字符、0x80-0xBF 距离/长度回头引用）
        private static byte[] Decompress(byte[] data)
        {
            List<byte> output = new List<byte>(data.Length * 3);
            int i = 0;
            while (i < data.Length)
            {
                byte b = data[i++];
                if (b >= 1 && b <= 8)
                {
                    for (int k = 0; k < b && i < data.Length; k++) output.Add(data[i++]);
                }
                else if (b <= 0x7F)
                {
                    output.Add(b);
                }
                else if (b >= 0xC0)
                {
                    output.Add(0x20);
                    output.Add((byte)(b ^ 0x80));
                }
                else
                {
                    if (i >= data.Length) break;
                    byte b2 = data[i++];
                    int value = (b << 8) | b2;
                    int distance = (value >> 3) & 0x07FF;
                    int length = (value & 0x0007) + 3;
                    if (distance == 0) break;
                    int pos = output.Count - distance;
                    if (pos < 0) break;
                    for (int k = 0; k < length; k++) output.Add(pos + k < output.Count ? output[pos + k] : (byte)0);
                }
            }
            return output.ToArray();
        }

        private string ReadFromEmbeddedZip(FileStream fs, long[] offsets)
        {
            long found = -1;
            for (int i = 0; i < offsets.Length - 1; i++)
            {
                if (offsets[i] < 0 || offsets[i] + 4 > fs.Length) continue;
                byte[] head = ReadRange(fs, offsets[i], 4);
                if (head.Length == 4 && head[0] == 0x50 && head[1] == 0x4B && head[2] == 0x03 && head[3] == 0x04)
                {
                    found = offsets[i];
                    break;
                }
            }
            if (found < 0) return null;

            string tempBase = Path.Combine(FilePath.EvteNexConfig, "Temp", "mobi_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string tempZip = tempBase + ".zip";
            string extractDir = tempBase + "\\";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(tempZip));
                using (FileStream outFs = new FileStream(tempZip, FileMode.Create, FileAccess.Write))
                {
                    fs.Position = found;
                    byte[] buf = new byte[64 * 1024];
                    int n;
                    while ((n = fs.Read(buf, 0, buf.Length)) > 0) outFs.Write(buf, 0, n);
                }
                global::ReaderFile.Utilitys.ClassZip.UnZip(tempZip, extractDir);

                List<string> ordered = OrderHtmlFiles(extractDir);
                if (ordered.Count == 0) return null;
                StringBuilder all = new StringBuilder();
                foreach (string f in ordered)
                {
                    try
                    {
                        all.Append("<mbp:pagebreak/>");
                        all.Append(File.ReadAllText(f, FileEncoding.EncodingType.GetType(f) ?? Encoding.UTF8));
                    }
                    catch (Exception ex) { all.Append(ex.Message); }
                }
                return all.Length > 0 ? all.ToString() : null;
            }
            finally
            {
                try { File.Delete(tempZip); } catch { }
                try { Directory.Delete(extractDir, true); } catch { }
            }
        }

        // 有 .opf 就按 manifest / spine 的顺序；否则按文件名排序
        private static List<string> OrderHtmlFiles(string root)
        {
            List<string> files = new List<string>();
            Collect(root, files);
            if (files.Count <= 1) return files;

            List<string> opfs = files.FindAll(delegate (string f)
            {
                return f.EndsWith(".opf", StringComparison.OrdinalIgnoreCase);
            });
            foreach (string opf in opfs)
            {
                try
                {
                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(File.ReadAllText(opf, Encoding.UTF8));
                    HtmlNodeCollection items = doc.DocumentNode.SelectNodes(".//item");
                    HtmlNodeCollection spine = doc.DocumentNode.SelectNodes(".//itemref");
                    if (items == null || spine == null) continue;
                    Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (HtmlNode it in items)
                    {
                        if (it.Attributes["id"] == null || it.Attributes["href"] == null) continue;
                        map[it.Attributes["id"].Value] = it.Attributes["href"].Value;
                    }
                    string dir = Path.GetDirectoryName(opf);
                    List<string> ordered = new List<string>();
                    foreach (HtmlNode r in spine)
                    {
                        if (r.Attributes["idref"] == null) continue;
                        string href;
                        if (!map.TryGetValue(r.Attributes["idref"].Value, out href)) continue;
                        string p = Path.GetFullPath(Path.Combine(dir, Uri.UnescapeDataString(href).Replace('/', Path.DirectorySeparatorChar)));
                        if (File.Exists(p) && !ordered.Contains(p)) ordered.Add(p);
                    }
                    if (ordered.Count > 0) return ordered;
                }
                catch { }
            }
            files.RemoveAll(opfs.Contains);
            files.Sort(StringComparer.OrdinalIgnoreCase);
            return files;
        }

        private static void Collect(string dir, List<string> files)
        {
            if (!Directory.Exists(dir)) return;
            foreach (string f in Directory.GetFiles(dir))
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                if (ext == ".html" || ext == ".htm" || ext == ".xhtml" || ext == ".xhtm" || ext == ".opf") files.Add(f);
            }
            foreach (string sub in Directory.GetDirectories(dir)) Collect(sub, files);
        }

        public void Write(Book book)
        {
        }
    }
}
