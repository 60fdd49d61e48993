// Stand-in for DotMaysWind.Office (no registry serves it): the members DocAndPptFile calls, written from its calls.
// It reads the compound file with NPOI's POIFS: a .doc's main text through the FIB's piece table,
// a .ppt's text from its text atoms. Any other file is a plain IOfficeFile.
using System;
using System.IO;
using System.Text;
using NPOI.POIFS.FileSystem;
using NPOI.Util;

namespace DotMaysWind.Office
{
    public interface IOfficeFile
    {
    }

    public interface IWordFile : IOfficeFile
    {
        /// <summary>The main document's text, a line a paragraph.</summary>
        string ParagraphText { get; }
    }

    public interface IPowerPointFile : IOfficeFile
    {
        /// <summary>The text of every slide.</summary>
        string AllText { get; }
    }

    public static class OfficeFileFactory
    {
        public static IOfficeFile CreateOfficeFile(string path)
        {
            POIFSFileSystem fs;
            try
            {
                using (FileStream stream = File.OpenRead(path))
                    fs = new POIFSFileSystem(stream);
            }
            catch (Exception)
            {
                return new OfficeFile();
            }
            if (fs.Root.HasEntry("WordDocument")) return new WordFile(fs);
            if (fs.Root.HasEntry("PowerPoint Document")) return new PowerPointFile(fs);
            return new OfficeFile();
        }

        internal static byte[] Stream(POIFSFileSystem fs, string name)
        {
            using (var stream = fs.CreateDocumentInputStream(name))
                return IOUtils.ToByteArray(stream);
        }
    }

    internal class OfficeFile : IOfficeFile
    {
    }

    internal class WordFile : IWordFile
    {
        public string ParagraphText { get; private set; }

        public WordFile(POIFSFileSystem fs)
        {
            byte[] doc = OfficeFileFactory.Stream(fs, "WordDocument");
            // FIB: fWhichTblStm picks the table stream; ccpText is the main text's length; fcClx/lcbClx locate the piece table
            string table = (BitConverter.ToUInt16(doc, 0x0A) & 0x0200) != 0 ? "1Table" : "0Table";
            int csw = BitConverter.ToUInt16(doc, 32);
            int rgLw = 34 + csw * 2 + 2;
            int cslw = BitConverter.ToUInt16(doc, rgLw - 2);
            int ccpText = BitConverter.ToInt32(doc, rgLw + 12);
            int rgFcLcb = rgLw + cslw * 4 + 2;
            int fcClx = BitConverter.ToInt32(doc, rgFcLcb + 33 * 8);
            byte[] tbl = OfficeFileFactory.Stream(fs, table);

            // Clx: Prc entries (0x01) before the Pcdt (0x02)
            int pos = fcClx;
            while (tbl[pos] == 0x01) pos += 3 + BitConverter.ToInt16(tbl, pos + 1);
            int lcb = BitConverter.ToInt32(tbl, pos + 1);
            int plc = pos + 5;
            int pieces = (lcb - 4) / 12;
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < pieces && text.Length < ccpText; i++)
            {
                int cpStart = BitConverter.ToInt32(tbl, plc + i * 4);
                int cpEnd = BitConverter.ToInt32(tbl, plc + (i + 1) * 4);
                uint fc = BitConverter.ToUInt32(tbl, plc + (pieces + 1) * 4 + i * 8 + 2);
                int count = Math.Min(cpEnd - cpStart, ccpText - text.Length);
                if ((fc & 0x40000000) != 0)
                    text.Append(Encoding.GetEncoding(1252).GetString(doc, (int)(fc & 0x3FFFFFFF) / 2, count));
                else
                    text.Append(Encoding.Unicode.GetString(doc, (int)fc, count * 2));
            }
            ParagraphText = Clean(text.ToString());
        }

        /// <summary>Paragraph marks to new lines; field codes (between 0x13 and 0x14) and other control marks dropped.</summary>
        private static string Clean(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            int fieldCode = 0;
            foreach (char c in text)
            {
                if (c == '\x13') fieldCode++;
                else if (c == '\x14' || c == '\x15') fieldCode = Math.Max(0, fieldCode - (c == '\x14' ? 1 : 0));
                else if (fieldCode > 0) continue;
                else if (c == '\r' || c == '\x0B' || c == '\x0C') sb.Append('\n');
                else if (c == '\x07') sb.Append('\t');
                else if (c >= ' ' || c == '\t') sb.Append(c);
            }
            return sb.ToString();
        }
    }

    internal class PowerPointFile : IPowerPointFile
    {
        public string AllText { get; private set; }

        public PowerPointFile(POIFSFileSystem fs)
        {
            byte[] ppt = OfficeFileFactory.Stream(fs, "PowerPoint Document");
            StringBuilder sb = new StringBuilder();
            Walk(ppt, 0, ppt.Length, false, sb);
            AllText = sb.ToString();
        }

        /// <summary>Records: 8-byte header (recVer 0xF = container). Text atoms count inside slides and the slide text list, not masters or notes.</summary>
        private static void Walk(byte[] data, int start, int end, bool slide, StringBuilder sb)
        {
            int pos = start;
            while (pos + 8 <= end)
            {
                int verInstance = BitConverter.ToUInt16(data, pos);
                int type = BitConverter.ToUInt16(data, pos + 2);
                int length = BitConverter.ToInt32(data, pos + 4);
                int body = pos + 8;
                if (length < 0 || body + length > end) break;
                if ((verInstance & 0x0F) == 0x0F)
                {
                    bool inSlide = type == 0x03EE || (type == 0x0FF0 && verInstance >> 4 == 0) || (slide && type != 0x03F8 && type != 0x03F0);
                    Walk(data, body, body + length, inSlide, sb);
                }
                else if (slide && type == 0x0FA0)
                {
                    sb.Append(Encoding.Unicode.GetString(data, body, length).Replace('\r', '\n').Replace('\x0B', '\n')).Append('\n');
                }
                else if (slide && type == 0x0FA8)
                {
                    sb.Append(Encoding.GetEncoding(1252).GetString(data, body, length).Replace('\r', '\n').Replace('\x0B', '\n')).Append('\n');
                }
                pos = body + length;
            }
        }
    }
}
