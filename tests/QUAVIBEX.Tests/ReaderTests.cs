/*
 * Reads book files of each supported type through IFileFormFactory and checks chapter names,
 * chapter text and cursor positions into the full text. They also check refusals and that temp
 * folders are removed afterwards. The static Dir is a per-run temp folder, and OcrTests uses it
 * too. The constructor creates it and the program's config folder before each test. Helpers write
 * text files, build zip, PDF and hand-made MOBI files, and render a scanned page, all inside Dir.
 * Data points at fixture files in the test output's "data" folder. Read returns the chapters and,
 * optionally, the whole book text that the chapter cursors index into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Brilatec.QUAVIBEX.Model;
using EvteNex.Common;
using EvteNex.ReaderFile;
using EvteNex.ReaderFile.FileForms;
using EvteNex.ReaderFile.Txt;
using EvteNex.ReaderFile.Utilitys;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace QUAVIBEX.Tests
{
    /// <summary>Book files read through IFileFormFactory, as a caller of the reader library does.</summary>
    public class ReaderTests
    {
        /// <summary>
        /// A new GUID on each run keeps files from different runs apart; the folder is shared by
        /// every test class that uses it.
        /// </summary>
        internal static readonly string Dir = Path.Combine(Path.GetTempPath(), "reader-tests-" + Guid.NewGuid().ToString("N"));

        public ReaderTests()
        {
            Directory.CreateDirectory(Dir);
            Directory.CreateDirectory(FilePath.EvteNexConfig);
        }

        /// <summary>
        /// With no encoding given, the text is written as UTF-8 without a byte-order mark.
        /// </summary>
        internal static string Write(string name, string text, Encoding encoding = null)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, text, encoding ?? new UTF8Encoding(false));
            return path;
        }

        /// <summary>
        /// The factory picks the reader by extension, and Read fills the builder with the whole
        /// book text. It returns null for unsupported extensions (see "a.exe"), so only supported
        /// file types may be passed here.
        /// </summary>
        internal static List<Chapter> Read(string path, out string text)
        {
            var sb = new StringBuilder();
            var chapters = IFileFormFactory.CreateIFileForm(path).Read(path, sb);
            text = sb.ToString();
            return chapters;
        }

        internal static List<Chapter> Read(string path)
        {
            string text;
            return Read(path, out text);
        }

        private static string[] Names(List<Chapter> chapters)
        {
            return chapters.Select(c => c.ChapterName).ToArray();
        }

        /// <summary>
        /// Entries come in pairs, entries[i] being the entry name and entries[i+1] its text, e.g.
        /// Zip("x.zip", "a.txt", "hi") makes one entry.
        /// </summary>
        internal static string Zip(string name, params string[] entries)
        {
            string path = Path.Combine(Dir, name);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                for (int i = 0; i < entries.Length; i += 2)
                    using (var w = new StreamWriter(zip.CreateEntry(entries[i]).Open(), new UTF8Encoding(false)))
                        w.Write(entries[i + 1]);
            }
            return path;
        }

        /// <summary>
        /// Builds a one-page PDF, 400 by 200 points, and passes the page and a Helvetica font to
        /// the callback that draws on it.
        /// </summary>
        internal static string Pdf(string name, Action<PdfPageBuilder, PdfDocumentBuilder.AddedFont> page)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            page(builder.AddPage(400, 200), font);
            string path = Path.Combine(Dir, name);
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        [Fact]
        public void FactoryGivesTheReaderOfEachType()
        {
            // "a.HTML" is upper-case, so the extension lookup must ignore case.
            var expected = new Dictionary<string, Type>
            {
                { "a.txt", typeof(TXTFile) }, { "a.HTML", typeof(HtmlFile) }, { "a.md", typeof(MarkdownFile) }, { "a.fb2", typeof(Fb2File) },
                { "a.rtf", typeof(RtfFile) }, { "a.epub", typeof(EpubFile) }, { "a.mobi", typeof(MobiFile) }, { "a.docx", typeof(DocxFile) },
                { "a.zip", typeof(PackBookFile) }, { "a.chm", typeof(CHMFile) },
            };
            foreach (var e in expected) Assert.IsType(e.Value, IFileFormFactory.CreateIFileForm(e.Key));
            // These readers are checked by type name, not by typeof.
            Assert.Equal("PdfFile", IFileFormFactory.CreateIFileForm("a.pdf").GetType().Name);
            Assert.Equal("DocAndPptFile", IFileFormFactory.CreateIFileForm("a.doc").GetType().Name);
            Assert.Equal("DocAndPptFile", IFileFormFactory.CreateIFileForm("a.ppt").GetType().Name);
            Assert.Null(IFileFormFactory.CreateIFileForm("a.exe"));
        }

        [Fact]
        public void TxtChaptersInEachEncodingAndWrittenBackInItsOwn()
        {
            string body = "书名\n第一章 开始\n正文一\n第二章 继续\n正文二\n";
            // Covers UTF-8 with and without a BOM, UTF-16 little- and big-endian, and code page
            // 936.
            foreach (var encoding in new Encoding[] { new UTF8Encoding(false), new UTF8Encoding(true), Encoding.Unicode, Encoding.BigEndianUnicode, Encoding.GetEncoding(936) })
            {
                // The code page 936 file uses CRLF line ends, and the read text must keep them
                // unchanged.
                string text, lines = encoding.CodePage == 936 ? body.Replace("\n", "\r\n") : body;
                var chapters = Read(Write("f1-" + encoding.WebName + ".txt", lines, encoding), out text);
                Assert.Equal(lines, text);
                Assert.Equal(new[] { "正文", "第一章 开始", "第二章 继续" }, Names(chapters));
                Assert.Equal(lines.Substring(lines.IndexOf("第二章")), chapters[2].Text);
                // CursorStart is the index of the chapter in the full text, and the last chapter's
                // CursorEnd is the text length.
                Assert.Equal(text.IndexOf("第二章"), chapters[2].CursorStart);
                Assert.Equal(text.Length, chapters[2].CursorEnd);
            }
            Assert.Equal("正文", Names(Read(Write("f1-none.txt", "no heading here")))[0]);

            // Writing back keeps the file's own encoding: the result must decode as code page 936,
            // not UTF-8.
            string gbk = Write("f1-write.txt", "旧的", Encoding.GetEncoding(936));
            new TXTFile().Write(new Book { BookPathOrBookUrl = gbk, Text = "新的内容" });
            Assert.Equal("新的内容", Encoding.GetEncoding(936).GetString(File.ReadAllBytes(gbk)));
        }

        [Fact]
        public void ChaptersPastThirtyGoOnTheNextPage()
        {
            // Thirty-one chapters: the 30th has index 29 on page 1, and the 31st starts page 2 at
            // index 0, so each page holds thirty chapters.
            var chapters = BookUtil.SplitChapters(string.Concat(Enumerable.Range(1, 31).Select(i => "第" + i + "章\n内容\n")));
            Assert.Equal(31, chapters.Count);
            Assert.Equal(new[] { 29, 1 }, new[] { chapters[29].ChapterIndex, chapters[29].ChapterPage });
            Assert.Equal(new[] { 0, 2 }, new[] { chapters[30].ChapterIndex, chapters[30].ChapterPage });
        }

        [Fact]
        public void TxtOver150MBRefused()
        {
            string path = Path.Combine(Dir, "big.txt");
            // The file is only sized, never filled, since its size alone must trigger the 150 MB
            // refusal.
            using (var fs = File.Create(path)) fs.SetLength(151L * 1024 * 1024);
            var ex = Assert.Throws<InvalidOperationException>(() => Read(path));
            Assert.Contains("超过本程序能稳定打开的上限（150 MB）", ex.Message);
            File.Delete(path);
        }

        [Fact]
        public void HtmlSplitAtHeadingsWithEntitiesDecoded()
        {
            string text;
            // The head's title and style are dropped, and each h1 or h2 starts a chapter. The
            // &nbsp; entity becomes a plain space, and br becomes a line break.
            var chapters = Read(Write("f2.html", "<html><head><title>t</title><style>p{}</style></head><body><h1>第一章</h1><p>A &amp; B&nbsp;&lt;c&gt;</p><h2>Two</h2><p>x<br/>y</p></body></html>"), out text);
            Assert.Equal(new[] { "第一章", "Two" }, Names(chapters));
            Assert.Equal("第一章\nA & B <c>\n", chapters[0].Text);
            Assert.Equal("Two\nx\ny\n", chapters[1].Text);
            Assert.Equal(text.Length, chapters[1].CursorEnd);
        }

        [Fact]
        public void MarkdownHeadingsAndParagraphs()
        {
            // Emphasis markers and list bullets are removed, and each heading starts a chapter.
            var chapters = Read(Write("f3.md", "# One\n\nSome **bold** text & more\n\n## Two\n- item\n"));
            Assert.Equal(new[] { "One", "Two" }, Names(chapters));
            Assert.Equal("One\nSome bold text & more\n", chapters[0].Text);
            Assert.Equal("Two\nitem\n", chapters[1].Text);
        }

        [Fact]
        public void Fb2Sections()
        {
            string text;
            var chapters = Read(Write("f4.fb2", "<?xml version=\"1.0\" encoding=\"utf-8\"?><FictionBook><body><section><title><p>第一章</p></title><p>一</p></section><section><title><p>第二章</p></title><p>二</p></section></body></FictionBook>"), out text);
            Assert.Equal(new[] { "第一章", "第二章" }, Names(chapters));
            Assert.Contains("二", chapters[1].Text);
            // The chapter text must sit in the full text exactly at CursorStart.
            Assert.Equal(chapters[1].Text, text.Substring(chapters[1].CursorStart, chapters[1].Text.Length));
        }

        [Fact]
        public void RtfCodePageAndUnicode()
        {
            string text;
            var chapters = Read(Write("f5.rtf", @"{\rtf1\ansi\ansicpg936{\fonttbl{\f0 SimSun;}}\f0 \'b5\'da\'d2\'bb\'d5\'c2\par A & B\par \u20320?\u22909?\par}", Encoding.ASCII), out text);
            Assert.Equal("第一章\nA & B\n你好\n", text);
            Assert.Equal("第一章", chapters.Single().ChapterName);
        }

        [Fact]
        public void EpubInSpineOrder()
        {
            // In the template, {0} is the title and heading and {1} is the paragraph.
            string page = "<html><head><title>{0}</title></head><body><h1>{0}</h1><p>{1}</p></body></html>";
            string path = Zip("f6.epub",
                "mimetype", "application/epub+zip",
                "META-INF/container.xml", "<container><rootfiles><rootfile full-path=\"OEBPS/content.opf\"/></rootfiles></container>",
                "OEBPS/content.opf", "<package><manifest><item id=\"c2\" href=\"c%202.xhtml\"/><item id=\"c1\" href=\"c1.xhtml\"/><item id=\"css\" href=\"s.css\"/><item id=\"c3\" href=\"c3.xhtml\"/></manifest><spine><itemref idref=\"c1\"/><itemref idref=\"c2\"/><itemref idref=\"c3\"/></spine></package>",
                "OEBPS/c1.xhtml", string.Format(page, "Chapter One", "first"),
                "OEBPS/c 2.xhtml", string.Format(page, "Chapter Two", "second"));
            var chapters = Read(path);
            Assert.Equal(new[] { "Chapter One", "Chapter Two", "第3章" }, Names(chapters));
            Assert.Contains("second", chapters[1].Text);
            Assert.Contains("c3.xhtml", chapters[2].Text);
        }

        /// <summary>
        /// Builds a minimal MOBI file: a PDB header with two record entries, record 0 with the
        /// record and MOBI headers, and record 1 with the text. When body is given, those raw bytes
        /// replace the HTML.
        /// </summary>
        internal static string Mobi(string name, string html, int compression = 1, int encryption = 0, byte[] body = null)
        {
            byte[] text = body ?? Encoding.UTF8.GetBytes(html);
            var header = new byte[232];
            // Writes n bytes of v in big-endian order, e.g. put(h, 10, 4096, 2) stores 0x10 then
            // 0x00.
            Action<byte[], int, long, int> put = (b, at, v, n) => { for (int i = 0; i < n; i++) b[at + i] = (byte)(v >> (8 * (n - 1 - i))); };
            // The first 16 bytes of record 0 hold, in order: compression, text length, record
            // count 1, record size 4096 and encryption.
            put(header, 0, compression, 2);
            put(header, 4, text.Length, 4);
            put(header, 8, 1, 2);
            put(header, 10, 4096, 2);
            put(header, 12, encryption, 2);
            Encoding.ASCII.GetBytes("MOBI").CopyTo(header, 16);
            // The MOBI header length is 232 - 16 = 216, followed by type 2 and text encoding
            // 65001, UTF-8.
            put(header, 20, 232 - 16, 4);
            put(header, 24, 2, 4);
            put(header, 28, 65001, 4);
            // The PDB header is 78 bytes, followed by two 8-byte record entries. Record 0 starts
            // at 94, and record 1 at 94 + 232 = 326.
            var pdb = new byte[78 + 16];
            Encoding.ASCII.GetBytes("BOOKMOBI").CopyTo(pdb, 60);
            put(pdb, 76, 2, 2);
            put(pdb, 78, pdb.Length, 4);
            put(pdb, 86, pdb.Length + header.Length, 4);
            string path = Path.Combine(Dir, name);
            File.WriteAllBytes(path, pdb.Concat(header).Concat(text).ToArray());
            return path;
        }

        [Fact]
        public void MobiPagesAndRefusals()
        {
            // mbp:pagebreak starts a new chapter, named by its first line.
            var chapters = Read(Mobi("f7.mobi", "<html><body><h1>第一章</h1><p>一</p><mbp:pagebreak/><p>第二页</p></body></html>"));
            Assert.Equal(new[] { "第一章", "第二页" }, Names(chapters));
            // Encryption 2 is refused as DRM-protected, and compression 17480 is refused as
            // HUFF/CDIC.
            Assert.Contains("带 DRM 保护", Assert.Throws<NotSupportedException>(() => Read(Mobi("drm.mobi", "<p>x</p>", 2, 2))).Message);
            Assert.Contains("HUFF/CDIC", Assert.Throws<NotSupportedException>(() => Read(Mobi("huff.mobi", "<p>x</p>", 17480))).Message);

            // an embedded book whose package file has no spine: its pages by name, without the package file
            string pack = Zip("embedded.zip", "content.opf", "<package><metadata><title>PACKAGE ONLY</title></metadata><manifest><item id=\"p\" href=\"p.html\"/></manifest></package>",
                "p.html", "<html><body><p>第一页</p></body></html>");
            string text;
            // html is null because body supplies the record bytes directly.
            Read(Mobi("f7zip.mobi", null, body: File.ReadAllBytes(pack)), out text);
            Assert.Contains("第一页", text);
            Assert.DoesNotContain("PACKAGE ONLY", text);
        }

        [Fact]
        public void DocxWrittenAndReadBack()
        {
            string path = Path.Combine(Dir, "f8.docx");
            var longer = new Book { BookPathOrBookUrl = path };
            // A long book is written first, and the shorter one written over the same path must
            // still give a valid archive, as TestArchive checks.
            longer.Chapters.Add(new Chapter { Text = string.Concat(Enumerable.Range(0, 2000).Select(i => Guid.NewGuid())) });
            new DocxFile().Write(longer);
            var book = new Book { BookPathOrBookUrl = path };
            book.Chapters.Add(new Chapter { Text = "第一章 甲" });
            book.Chapters.Add(new Chapter { Text = "甲的内容" });
            book.Chapters.Add(new Chapter { Text = "第二章 乙" });
            new DocxFile().Write(book);
            // Writing into a folder that does not exist throws rather than creating the folder.
            Assert.Throws<DirectoryNotFoundException>(() => new DocxFile().Write(new Book { BookPathOrBookUrl = Path.Combine(Dir, "missing", "f8.docx") }));
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(path)) Assert.True(zip.TestArchive(true));
            string text;
            var chapters = Read(path, out text);
            Assert.Equal(new[] { "第一章 甲", "第二章 乙" }, Names(chapters));
            Assert.Contains("甲的内容", chapters[0].Text);

            // a package without its document part: the error comes out and the unpacked folder goes
            Assert.ThrowsAny<IOException>(() => Read(Zip("broken.docx", "word/other.xml", "<x/>")));
            Assert.False(Directory.Exists(Path.Combine(FilePath.EvteNexConfig, "Temp", "broken")));
        }

        [Fact]
        public void ZipWithOneBookReadAndOthersRefused()
        {
            // Non-book entries such as ".nfo" are ignored, and the one text file is read even from
            // a subfolder.
            var chapters = Read(Zip("f11.zip", "readme.nfo", "x", "book/a.txt", "第一章\n内容\n"));
            Assert.Equal("第一章", chapters.Single().ChapterName);
            Assert.Contains("没有能读的正文文件", Assert.Throws<NotSupportedException>(() => Read(Zip("none.zip", "a.nfo", "x"))).Message);
            // More than one readable file is refused, and the message gives the count.
            Assert.Contains("2 个文件", Assert.Throws<NotSupportedException>(() => Read(Zip("two.zip", "a.txt", "x", "b.md", "y"))).Message);
            // Every zip read above must leave PackTemp with no subfolders.
            Assert.Empty(Directory.GetDirectories(Path.Combine(FilePath.EvteNexConfig, "PackTemp")));
        }

        [Fact]
        public void PdfTextLayerPerPage()
        {
            string path = Pdf("f12.pdf", (page, font) => page.AddText("Hello from the text layer", 12, new UglyToad.PdfPig.Core.PdfPoint(20, 100), font));
            string text;
            var chapters = Read(path, out text);
            Assert.Equal("第1页", chapters.Single().ChapterName);
            // The extracted text joins the words without spaces, so only the joined form is
            // checked.
            Assert.Contains("Hellofromthetextlayer", chapters[0].Text);
            Assert.Equal(text.Length, chapters[0].CursorEnd);
        }

        [Fact]
        public void WholeBookTextLayer()
        {
            string path = Pdf("f13.pdf", (page, font) => page.AddText("Whole book text layer", 12, new UglyToad.PdfPig.Core.PdfPoint(20, 100), font));
            int needOcr;
            bool ocrAvailable;
            // The progress callback may be null. A page with a text layer needs no OCR, and a
            // token already cancelled throws at once.
            var pages = PdfBookText.ReadAllPages(path, null, CancellationToken.None, out needOcr, out ocrAvailable);
            Assert.Equal("Wholebooktextlayer", pages.Single().Trim());
            Assert.Equal(0, needOcr);
            Assert.Throws<OperationCanceledException>(() => PdfBookText.ReadAllPages(path, null, new CancellationToken(true), out needOcr, out ocrAvailable));
        }
        /// <summary>
        /// Renders the line into a 640 by 80 antialiased bitmap and places it as a PNG in the
        /// rectangle from (40,60) to (360,100). That is 320 by 40 points, the same 8:1 shape as the
        /// bitmap.
        /// </summary>
        internal static string ScannedPdf(string name, string line)
        {
            byte[] png;
            using (var bitmap = new System.Drawing.Bitmap(640, 80))
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            using (var font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 28))
            using (var ms = new MemoryStream())
            {
                g.Clear(System.Drawing.Color.White);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                g.DrawString(line, font, System.Drawing.Brushes.Black, 16, 14);
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                png = ms.ToArray();
            }
            return Pdf(name, (page, font) => page.AddPng(png, new UglyToad.PdfPig.Core.PdfRectangle(40, 60, 360, 100)));
        }

        [Fact]
        public void ScannedPageWithoutOcrEngineLogsWhy()
        {
            // Dir holds no model files, because they sit in its ppocrv5 subfolder, so V5 is
            // unavailable for this read.
            PpOcrEngine.V5.Configure(Dir);
            string path = ScannedPdf("noengine.pdf", "Scanned page");
            var chapters = Read(path);
            // Without an engine, the page comes back blank and the reason is written to log.txt.
            Assert.True(string.IsNullOrWhiteSpace(chapters.Single().Text));
            Assert.Contains("扫描版 PDF 无法识别（没有找到 PP-OCRv5（中文） 模型", File.ReadAllText(Path.Combine(FilePath.EvteNexConfig, "log.txt")));
        }
        /// <summary>
        /// Fixture files are read from the "data" folder next to the test binaries.
        /// </summary>
        internal static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        [Fact]
        public void ChmChaptersFromItsContentsFile()
        {
            string text;
            var chapters = Read(Data("book.chm"), out text);
            Assert.Equal(new[] { "第一章 Beginning", "第二章 Ending" }, Names(chapters));
            Assert.Contains("First chapter text <one>.", chapters[0].Text);
            Assert.Contains("Second chapter text.", chapters[1].Text);
            Assert.Equal(text.Length, chapters[1].CursorEnd);
            // The folder unpacked for book.chm under CommonApplicationData must be gone after
            // reading.
            Assert.False(Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Temp", "book")));
            // no contents file: each page is a chapter named by its first line, which may be its only line
            Assert.Equal("第一章 Only line", Read(Data("plain.chm")).Single().ChapterName);
        }

        [Fact]
        public void DocAndPptTextAndChapters()
        {
            var chapters = Read(Data("book.doc"));
            Assert.Equal(new[] { "第一章 开端", "第二章 结尾" }, Names(chapters));
            Assert.Contains("这是第一章的中文正文。\nEnglish text in chapter one.", chapters[0].Text);

            chapters = Read(Data("slides.ppt"));
            Assert.Equal(new[] { "第一章 幻灯片", "第二章 结束" }, Names(chapters));
            Assert.Contains("Hello slide one", chapters[0].Text);
            Assert.Contains("Goodbye slide two", chapters[1].Text);

            // A CHM file renamed to .doc gives one chapter with a fixed message rather than an
            // exception.
            File.Copy(Data("book.chm"), Path.Combine(Dir, "not-office.doc"), true);
            Assert.Equal("Cannot extract content from this file.", Read(Path.Combine(Dir, "not-office.doc")).Single().Text);
        }
    }
}
