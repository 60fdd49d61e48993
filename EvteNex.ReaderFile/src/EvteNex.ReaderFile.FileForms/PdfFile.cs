using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using Brilatec.QUAVIBEX.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EvteNex.Common;
using EvteNex.ReaderFile.Utilitys;

namespace EvteNex.ReaderFile.FileForms
{
    class PdfFile : IFileForm
    {
        /// <summary>单次打开最多耗时多少秒在 OCR（到时间先返回已识别部分，下次再打开会继续识别剩余页）</summary>
        private const int OcrBudgetSeconds = 75;

        public List<Chapter> Read(string path, StringBuilder sb)
        {
            List<string> texts = new List<string>();
            PdfReader reader = new PdfReader(path);
            int pdfPages = reader.NumberOfPages;
            int ocrPages = 0;
            bool[] ocrSucceeded;
            try
            {
                for (int p = 1; p <= pdfPages; p++)
                {
                    ITextExtractionStrategy strategy = new SimpleTextExtractionStrategy();
                    string pageText = PdfTextExtractor.GetTextFromPage(reader, p, strategy);
                    texts.Add(pageText ?? string.Empty);
                }
            }
            finally
            {
                reader.Close();
            }
            bool[] needOcr = new bool[texts.Count];
            for (int i = 0; i < texts.Count; i++)
            {
                if (PdfPageText.NeedsOcr(texts[i]))
                {
                    needOcr[i] = true;
                    ocrPages++;
                }
            }
            ocrSucceeded = new bool[texts.Count];
            if (ocrPages > 0)
            {
                string ocrResolveError;
                PdfOcrEngineKind ocrKind;
                bool ocrAvailable = LocalPdfOcr.TryResolveEngine(out ocrKind, out ocrResolveError);
                if (ocrAvailable && !string.IsNullOrEmpty(ocrResolveError))
                {
                    AppendLog(ocrResolveError + "：" + path);
                }
                if (!ocrAvailable) AppendLog("扫描版 PDF 无法识别（" + ocrResolveError + "）：" + path);
                if (ocrAvailable)
                {
                    try
                    {
                        AppendLog("扫描版 PDF，开始本地 OCR（" + LocalPdfOcr.EngineName(ocrKind) + "，"
                            + ocrPages + "/" + pdfPages + " 页）：" + path);
                        Action<int, int> logProgress = (cur, total) =>
                        {
                            if (cur == 1 || cur == total || cur % 10 == 0)
                                AppendLog($"OCR 进度 {cur}/{total}");
                        };
                        LocalPdfOcr.Progress += logProgress;
                        bool ocrPartial = false;
                        try
                        {
                            List<string> ocr = LocalPdfOcr.ReadPages(path,
                                pageIndex => pageIndex < needOcr.Length && needOcr[pageIndex],
                                OcrBudgetSeconds,
                                ocrKind,
                                out ocrPartial);
                            for (int i = 0; i < texts.Count && i < ocr.Count; i++)
                            {
                                string ocrText = ocr[i];
                                if (string.IsNullOrEmpty(ocrText))
                                    continue;
                                texts[i] = ocrText;
                                ocrSucceeded[i] = true;
                            }
                            if (ocrPartial)
                            {
                                AppendLog($"扫描版 PDF OCR 达到单次时间上限（{OcrBudgetSeconds} 秒），先打开已识别部分；下次打开会继续识别剩余页：{path}");
                                // 后台继续把剩余页 OCR 识别完
                                string bgPath = path;
                                bool[] bgNeed = (bool[])needOcr.Clone();
                                PdfOcrEngineKind bgEngine = ocrKind;
                                if (LocalPdfOcr.TryBeginBackground(bgPath, bgEngine))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        try
                                        {
                                            bool again;
                                            LocalPdfOcr.ReadPages(bgPath,
                                                pageIndex => pageIndex < bgNeed.Length && bgNeed[pageIndex],
                                                0,
                                                bgEngine,
                                                true,
                                                out again);
                                            AppendLog("后台 OCR 完成（" + LocalPdfOcr.EngineName(bgEngine) + "）：" + bgPath);
                                            LocalPdfOcr.RaiseBackgroundCompleted(bgPath, bgEngine);
                                        }
                                        catch (Exception bgEx)
                                        {
                                            AppendLog("后台 OCR 失败：" + bgEx.Message);
                                        }
                                        finally
                                        {
                                            LocalPdfOcr.EndBackground(bgPath, bgEngine);
                                        }
                                    }, TaskCreationOptions.LongRunning);
                                }
                            }
                        }
                        finally
                        {
                            LocalPdfOcr.Progress -= logProgress;
                        }
                        if (!ocrPartial)
                            AppendLog("扫描版 PDF OCR 完成：" + path);
                    }
                    catch (Exception ex)
                    {
                        AppendLog("扫描版 PDF OCR 失败：" + ex.Message);
                        for (int i = 0; i < ocrSucceeded.Length; i++)
                            ocrSucceeded[i] = false;
                    }
                }
            }
            List<Chapter> chapters = new List<Chapter>();

            int cursorIndex = 0;
            int index = 0, page = 0;
            for (int p = 1; p <= texts.Count; p++)
            {
                string pageText = texts[p - 1];
                bool pageFromOcr = ocrSucceeded[p - 1];
                if (!pageFromOcr)
                {
                    pageText = Regex.Replace(pageText, @"(?<=.)(\s)(?=.)", "");
                    pageText = Regex.Replace(pageText, "。", "。\r\n");
                    pageText = Regex.Replace(pageText, "，", "，\r\n");
                    pageText = Regex.Replace(pageText, ";", ";\r\n");
                    pageText = Regex.Replace(pageText, "：", "：\r\n");
                }

                if (index % 30 == 0)
                {
                    page++;
                    index = 0;
                }

                Chapter chapter = new Chapter();
                chapter.CursorStart = cursorIndex;
                if (chapters.Count > 0)
                    chapters[chapters.Count - 1].CursorEnd = cursorIndex;
                chapter.ChapterIndex = index;
                chapter.ChapterPage = page;
                chapter.Text = pageText;
                chapter.ChapterName = "第" + p.ToString() + "页";
                if (!string.IsNullOrEmpty(pageText))
                    cursorIndex += (pageText += "\r\n").Length;
                sb.Append(pageText);
                index++;
                chapters.Add(chapter);
            }
            if (chapters.Count > 0)
                chapters[chapters.Count - 1].CursorEnd = cursorIndex;
            return chapters;
        }
        private static void AppendLog(string message)
        {
            try
            {
                string dir = FilePath.EvteNexConfig;
                if (!Directory.Exists(dir)) return;
                string logPath = Path.Combine(dir, "log.txt");
                File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + message + "\r\n", Encoding.UTF8);
            }
            catch
            {
            }
        }

        public void Write(Book book)
        {
        }
    }
}
