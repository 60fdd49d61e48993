/*
 * Builds one string per PDF page, in page order. It reads each page's text layer first, then uses
 * PdfPageText to flag pages whose text is too short or looks garbled. If any page is flagged and
 * an OCR engine resolves, only those pages are re-read by OCR, and any non-empty OCR result
 * replaces the text-layer string. Pages that keep their text-layer string then have their spacing
 * collapsed and line breaks added after punctuation. OCR output is left as returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;

namespace EvteNex.ReaderFile.Utilitys
{
    /// <summary>一页是否要送 OCR：可选文字太少 / 乱码。</summary>
    public static class PdfPageText
    {
        /// <summary>
        /// A page whose trimmed text is shorter than this needs OCR. LooksGarbled also uses it as
        /// the minimum count for its rare-character test.
        /// </summary>
        public const int MinTextCharsPerPage = 10;

        public static bool NeedsOcr(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return true;
            var t = text.Trim();
            // The garble check gets the untrimmed text, since it skips whitespace itself.
            return t.Length < MinTextCharsPerPage || LooksGarbled(text);
        }

        public static bool LooksGarbled(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;

            int rareOrPrivate = 0, significant = 0;
            foreach (var c in text)
            {
                if (char.IsWhiteSpace(c)) continue;
                significant++;
                // Counts characters in CJK Extension A and the Private Use Area. Text drawn with
                // fonts that lack a usable mapping tends to land in these ranges.
                if ((c >= '\u3400' && c <= '\u4DBF') || (c >= '\uE000' && c <= '\uF8FF')) rareOrPrivate++;
            }

            int byteSwapped = 0;
            foreach (var c in text)
            {
                // A printable ASCII code sitting in the high byte with a zero low byte looks like
                // swapped bytes. For example, 'A' (0x41) read as 0x4100.
                if ((c & 0xFF) == 0 && c >> 8 >= 0x20 && c >> 8 <= 0x7E) byteSwapped++;
            }

            // This test has no length minimum. For "AB" swapped, significant is 2 and byteSwapped
            // is 2, and 4 > 2 gives true.
            if (byteSwapped * 2 > significant) return true;
            // For example, 12 significant characters of which 7 are rare or private gives 14 > 12,
            // so the page is garbled.
            return significant >= MinTextCharsPerPage && rareOrPrivate * 2 > significant;
        }
    }

    /// <summary>全 PDF 文字层 + 扫描页 OCR。</summary>
    public static class PdfBookText
    {
        public static List<string> ReadAllPages(
            string pdfPath,
            Action<int, int> progress,
            CancellationToken token,
            out int needOcrPages,
            out bool ocrAvailable)
        {
            needOcrPages = 0;
            // Stays true when no page needs OCR. It only turns false when the engine cannot be
            // resolved.
            ocrAvailable = true;

            if (string.IsNullOrEmpty(pdfPath) || !File.Exists(pdfPath))
                throw new FileNotFoundException("找不到 PDF 文件：" + pdfPath);

            token.ThrowIfCancellationRequested();

            // The index into this list is the page number minus one, and both flag arrays use the
            // same indexes.
            var result = ExtractTextLayer(pdfPath);
            var needOcr = new bool[result.Count];
            for (var i = 0; i < result.Count; i++)
            {
                if (PdfPageText.NeedsOcr(result[i]))
                {
                    needOcr[i] = true;
                    needOcrPages++;
                }
            }

            var fromOcr = new bool[result.Count];
            if (needOcrPages > 0)
            {
                if (LocalPdfOcr.TryResolveEngine(out var engine, out var engineError))
                {
                    // The engine can resolve and still report a message, which is only logged.
                    if (!string.IsNullOrEmpty(engineError))
                        EvteNex.Common.TraceLog.Write("PDF 转换：" + engineError + "：" + pdfPath);

                    // Any exception thrown by the caller's callback is swallowed, so it cannot
                    // abort the OCR run.
                    Action<int, int> fwd = (cur, total) =>
                    {
                        if (progress == null) return;
                        try { progress(cur, total); } catch { }
                    };
                    // The handler is added to a static event and removed in finally, so it does
                    // not stay attached after a failure or cancellation.
                    LocalPdfOcr.Progress += fwd;
                    try
                    {
                        var ocr = LocalPdfOcr.ReadPages(
                            pdfPath,
                            i => i < needOcr.Length && needOcr[i],
                            0,
                            engine,
                            false,
                            token,
                            out _);

                        // Bounded by both counts, because the OCR list may be shorter than the
                        // page list.
                        for (var i = 0; i < result.Count && i < ocr.Count; i++)
                        {
                            // An empty OCR result keeps the text-layer string, and that page still
                            // gets the cleanup below.
                            if (string.IsNullOrEmpty(ocr[i])) continue;
                            result[i] = ocr[i];
                            fromOcr[i] = true;
                        }
                    }
                    finally
                    {
                        LocalPdfOcr.Progress -= fwd;
                    }
                }
                else
                {
                    ocrAvailable = false;
                    EvteNex.Common.TraceLog.Write("PDF 转换：扫描页无法识别（" + engineError + "），只能导出文字层：" + pdfPath);
                }
            }

            token.ThrowIfCancellationRequested();

            for (var i = 0; i < result.Count; i++)
            {
                if (fromOcr[i]) continue;
                var s = result[i] ?? string.Empty;
                // This removes any whitespace character that has a non-newline character on both
                // sides. "a b\nc" becomes "abc", but in "a\n\nb" neither newline is removed.
                s = System.Text.RegularExpressions.Regex.Replace(s, "(?<=.)(\\s)(?=.)", "");
                // Each of these adds a CRLF after the full-width period, full-width comma, ASCII
                // semicolon or full-width colon.
                s = System.Text.RegularExpressions.Regex.Replace(s, "。", "。\r\n");
                s = System.Text.RegularExpressions.Regex.Replace(s, "，", "，\r\n");
                s = System.Text.RegularExpressions.Regex.Replace(s, ";", ";\r\n");
                s = System.Text.RegularExpressions.Regex.Replace(s, "：", "：\r\n");
                result[i] = s;
            }

            return result;
        }

        private static List<string> ExtractTextLayer(string pdfPath)
        {
            var result = new List<string>();
            var reader = new PdfReader(pdfPath);
            try
            {
                var max = reader.NumberOfPages;
                // PdfReader numbers pages from 1.
                for (var i = 1; i <= max; i++)
                {
                    var text = PdfTextExtractor.GetTextFromPage(
                        reader,
                        i,
                        new SimpleTextExtractionStrategy());
                    // A null page text is stored as empty, so every page keeps its slot.
                    result.Add(text ?? string.Empty);
                }
            }
            finally
            {
                reader.Close();
            }
            return result;
        }
    }
}
