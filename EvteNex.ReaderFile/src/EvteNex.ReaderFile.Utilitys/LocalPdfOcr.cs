/*
 * Runs OCR over the images on PDF pages and stores each page's result in a cache file next to the
 * PDF, one file per engine. A later call therefore recognizes only the pages not yet cached.
 * TryResolveEngine picks an engine. ReadPages walks the chosen pages; for each uncached page it
 * draws the page's images onto one bitmap, passes it to the Microsoft engine or a PP-OCR engine,
 * and appends the result to the cache at once. TryBeginBackground and EndBackground track which
 * PDF-and-engine pairs are running in the background. Progress and BackgroundCompleted report to
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace EvteNex.ReaderFile.Utilitys
{
    /// <summary>
    /// 扫描版 PDF 的本机 OCR：选引擎、取页图、识别、按引擎把结果缓存在 PDF 旁边（下次接着识别）。
    /// </summary>
    public static class LocalPdfOcr
    {
        /// <summary>
        /// Keys are the path and engine joined with |, compared case-insensitively. The same PDF
        /// can run under two engines at once but not twice under one. Every access happens under a
        /// lock on the set.
        /// </summary>
        private static readonly HashSet<string> running = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>识别进度（第几页, 共几页）。</summary>
        public static event Action<int, int> Progress;

        /// <summary>后台识别完成（PDF 路径, 引擎）。</summary>
        public static event Action<string, PdfOcrEngineKind> BackgroundCompleted;

        /// <summary>默认 PP-OCRv5，没有模型时换其它 PP-OCR 档，再换微软 OCR。换了引擎时 error 说明原因。</summary>
        public static bool TryResolveEngine(out PdfOcrEngineKind kind, out string error)
        {
            string why;
            // kind starts as PpOcr and stays so when V5 is available and also when nothing is, so
            // even a false return carries the default engine.
            kind = PdfOcrEngineKind.PpOcr;
            error = null;
            if (PpOcrEngine.V5.IsAvailable(out why)) return true;
            foreach (PdfOcrEngineKind other in new[] { PdfOcrEngineKind.PpOcr6, PdfOcrEngineKind.PpOcr6Tiny, PdfOcrEngineKind.Microsoft })
            {
                string otherWhy;
                // Fallbacks are tried in the listed order. The first available one wins, and error
                // keeps the default's reason followed by the chosen engine's name.
                bool ok = other == PdfOcrEngineKind.Microsoft ? MicrosoftPdfOcr.IsAvailable(out otherWhy) : PpOcrEngine.For(other).IsAvailable(out otherWhy);
                if (!ok) continue;
                kind = other;
                error = why + "，改用" + EngineName(other);
                return true;
            }
            string msWhy;
            // When nothing is usable, error joins the default's reason with the Microsoft engine's
            // reason. The reasons for the other PP-OCR levels are not included.
            MicrosoftPdfOcr.IsAvailable(out msWhy);
            error = why + "；" + msWhy;
            return false;
        }

        public static string EngineName(PdfOcrEngineKind kind)
        {
            if (kind == PdfOcrEngineKind.Microsoft) return "微软本地 OCR";
            // Only Microsoft and Tesseract have fixed names here; every other kind takes its name
            // from its PP-OCR engine.
            if (kind == PdfOcrEngineKind.Tesseract) return "Tesseract";
            return PpOcrEngine.For(kind).EngineName;
        }

        public static bool TryBeginBackground(string pdfPath, PdfOcrEngineKind kind)
        {
            // Add returns false when the pair is already present, so a second caller for the same
            // PDF and engine is told not to start. If EndBackground is never called for a pair,
            // every later attempt for it is refused.
            lock (running) return running.Add(pdfPath + "|" + kind);
        }

        public static void EndBackground(string pdfPath, PdfOcrEngineKind kind)
        {
            lock (running) running.Remove(pdfPath + "|" + kind);
        }

        public static void RaiseBackgroundCompleted(string pdfPath, PdfOcrEngineKind kind)
        {
            // The handler is copied to a local before the check, so a listener removed on another
            // thread in between cannot turn the call into a null call.
            var handler = BackgroundCompleted;
            if (handler != null) handler(pdfPath, kind);
        }

        public static List<string> ReadPages(string pdfPath, Func<int, bool> pick, int budgetSeconds, PdfOcrEngineKind kind, out bool partial)
        {
            // Foreground run: progress is reported, and there is no cancellation.
            return ReadPages(pdfPath, pick, budgetSeconds, kind, false, CancellationToken.None, out partial);
        }

        public static List<string> ReadPages(string pdfPath, Func<int, bool> pick, int budgetSeconds, PdfOcrEngineKind kind, bool background, out bool partial)
        {
            // No cancellation token, so only the time budget can stop the run early.
            return ReadPages(pdfPath, pick, budgetSeconds, kind, background, CancellationToken.None, out partial);
        }

        /// <summary>识别 pick 选中的页（下标从 0 起），返回每页一项（没选的页为空串）。
        /// budgetSeconds &gt; 0 时超时即停，partial = true；background 时不报进度。</summary>
        public static List<string> ReadPages(string pdfPath, Func<int, bool> pick, int budgetSeconds, PdfOcrEngineKind kind, bool background, CancellationToken token, out bool partial)
        {
            partial = false;
            // For the Microsoft engine, book.pdf is cached in book.pdf.ocr.ms.txt. Every other
            // engine supplies its own suffix.
            string cacheFile = pdfPath + CacheSuffix(kind);
            Dictionary<int, string> cache = LoadCache(cacheFile);
            Stopwatch watch = Stopwatch.StartNew();
            List<string> result = new List<string>();
            // The Microsoft engine is created on the first uncached page that needs it and
            // disposed in finally, so a run served entirely from the cache never creates one.
            object engine = null;
            try
            {
                using (PdfDocument document = PdfDocument.Open(pdfPath))
                {
                    List<int> wanted = new List<int>();
                    // result gets one empty entry for every page in the document. pick sees
                    // 0-based indexes, and only the picked pages can be filled in.
                    for (int i = 0; i < document.NumberOfPages; i++)
                    {
                        result.Add(string.Empty);
                        if (pick(i)) wanted.Add(i);
                    }
                    for (int n = 0; n < wanted.Count; n++)
                    {
                        // Cancellation is checked before each picked page and throws out of the
                        // method after finally disposes the engine. Pages recognized so far stay
                        // in the cache file.
                        token.ThrowIfCancellationRequested();
                        int i = wanted[n];
                        string text;
                        if (!cache.TryGetValue(i, out text))
                        {
                            // The budget is checked only when a page needs recognition. With a
                            // 30-second budget and 31 seconds gone, reaching uncached page 5 stops
                            // the loop, so page 5 and every later page, cached or not, stay empty.
                            if (budgetSeconds > 0 && watch.Elapsed.TotalSeconds >= budgetSeconds)
                            {
                                partial = true;
                                break;
                            }
                            // PdfPig numbers pages from 1 while i counts from 0. A page with no
                            // images gives an empty text, which is still cached, so that page is
                            // not examined again.
                            using (Bitmap image = PageImage(document.GetPage(i + 1)))
                            {
                                if (kind == PdfOcrEngineKind.Microsoft)
                                {
                                    string tag, why;
                                    if (engine == null) engine = MicrosoftPdfOcr.CreateEngine(out tag, out why);
                                    text = image == null ? string.Empty : MicrosoftPdfOcr.RecognizePage(image, engine);
                                }
                                else
                                {
                                    text = image == null ? string.Empty : PpOcrEngine.For(kind).Recognize(image);
                                }
                            }
                            cache[i] = text;
                            // One record is appended right after each page, in the form LoadCache
                            // parses, so an interrupted run keeps what it finished.
                            File.AppendAllText(cacheFile, "\f" + i + "\n" + text, Encoding.UTF8);
                        }
                        result[i] = text;
                        var handler = Progress;
                        // The count runs over picked pages, cached ones included, so progress
                        // moves quickly through cached pages.
                        if (!background && handler != null) handler(n + 1, wanted.Count);
                    }
                }
            }
            finally
            {
                // PP-OCR is reached through PpOcrEngine.For(kind) for each page and is not
                // disposed here.
                if (engine != null) MicrosoftPdfOcr.DisposeEngine(engine);
            }
            return result;
        }

        private static string CacheSuffix(PdfOcrEngineKind kind)
        {
            return kind == PdfOcrEngineKind.Microsoft ? ".ocr.ms.txt" : PpOcrEngine.For(kind).CacheSuffix;
        }

        /// <summary>缓存文件：每页一段，"\f页下标\n识别文本"。</summary>
        private static Dictionary<int, string> LoadCache(string cacheFile)
        {
            Dictionary<int, string> cache = new Dictionary<int, string>();
            if (!File.Exists(cacheFile)) return cache;
            // Records are split on form feed. The empty text before the first form feed has no
            // newline and is skipped. The record "\f3\nabc" gives page 3 the text "abc", and a
            // later record for the same page overwrites an earlier one.
            foreach (string record in File.ReadAllText(cacheFile, Encoding.UTF8).Split('\f'))
            {
                int nl = record.IndexOf('\n');
                int page;
                if (nl > 0 && int.TryParse(record.Substring(0, nl), out page)) cache[page] = record.Substring(nl + 1);
            }
            return cache;
        }

        /// <summary>把页上的图片按位置画到一张白底页图上（按图片自身的分辨率）。没有图片时返回 null。</summary>
        private static Bitmap PageImage(Page page)
        {
            // scale is the largest ratio of an image's pixel width to its width on the page,
            // clamped between 1 and 4. An image 2480 samples wide drawn 595 points wide gives
            // about 4.17, capped to 4, so a 595×842 page becomes a 2380×3368 canvas.
            List<IPdfImage> images = new List<IPdfImage>(page.GetImages());
            if (images.Count == 0) return null;
            double scale = 1;
            foreach (IPdfImage image in images)
                if (image.BoundingBox.Width > 0) scale = Math.Max(scale, image.WidthInSamples / image.BoundingBox.Width);
            scale = Math.Min(scale, 4);
            Bitmap canvas = new Bitmap(Math.Max(1, (int)(page.Width * scale)), Math.Max(1, (int)(page.Height * scale)));
            using (Graphics g = Graphics.FromImage(canvas))
            {
                g.Clear(Color.White);
                foreach (IPdfImage image in images)
                {
                    byte[] bytes;
                    // If no PNG can be made, the raw bytes go to Bitmap. A format it cannot read
                    // throws ArgumentException, and only that image is left out.
                    if (!image.TryGetPng(out bytes)) bytes = image.RawMemory.ToArray();
                    try
                    {
                        using (var ms = new MemoryStream(bytes))
                        using (var bitmap = new Bitmap(ms))
                        {
                            var b = image.BoundingBox;
                            // PDF coordinates grow upward from the bottom while the bitmap's grow
                            // downward, so y becomes (page height − box top) × scale.
                            g.DrawImage(bitmap, (float)(b.Left * scale), (float)((page.Height - b.Top) * scale), (float)(b.Width * scale), (float)(b.Height * scale));
                        }
                    }
                    catch (ArgumentException)
                    {
                        // 解不开的图片格式跳过
                    }
                }
            }
            return canvas;
        }
    }
}
