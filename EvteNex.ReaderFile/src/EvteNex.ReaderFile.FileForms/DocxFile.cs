/*
 * Reads a .docx into chapters and writes a book back out as a .docx. Read first walks the
 * paragraphs through NPOI, appending each non-blank one to the caller's StringBuilder, and passes
 * the collected text to BookUtil.SplitChapters. If any step throws, the builder is cleared and the
 * archive is unzipped so the text of word/document.xml can be used instead. The extraction folder
 * sits under the shared Temp folder, which ExtractFile empties before each unzip.
 */
using NPOI.XWPF.UserModel;
using Brilatec.QUAVIBEX.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using EvteNex.Common;
using ReaderFile.Utilitys;

namespace EvteNex.ReaderFile.FileForms
{
    public class DocxFile : IFileForm
    {
        public List<Chapter> Read(string path, StringBuilder sb)
        {
            XWPFDocument xw = null;
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    xw = new XWPFDocument(fs);
                    foreach (XWPFParagraph paragraph in xw.Paragraphs)
                    {
                        if (string.IsNullOrEmpty(paragraph.Text.Trim()))
                        {
                            continue;
                        }
                        sb.AppendLine(paragraph.Text);
                    }
                    return BookUtil.SplitChapters(sb.ToString());
                }
            }
            catch (Exception)
            {
                // Partial paragraph text from the failed attempt is dropped, so the fallback's
                // text is not appended after it.
                sb.Clear();
            }
            return ReadDocumentXml(path, sb);
        }

        private List<Chapter> ReadDocumentXml(string path, StringBuilder sb)
        {
            string extractPath = ExtractFile(path);
            string documentPath = extractPath + "/word/document.xml";
            string xml = null;
            try
            {
                using (FileStream fs = File.OpenRead(documentPath))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(fs);
                    // InnerText joins every text node with no separators, so paragraph breaks in
                    // the XML are not kept.
                    xml = xmlDocument.InnerText;
                }
                sb.Append(xml);
            }
            finally
            {
                // Runs even when loading throws, so the extracted copy is removed before the
                // exception reaches Read's caller.
                Directory.Delete(extractPath, true);
            }
            return BookUtil.SplitChapters(xml);
        }

        protected virtual string ExtractFile(string path)
        {
            try
            {
                Directory.Delete(FilePath.EvteNexConfig + "/Temp", true);
            }
            catch
            {

            }
            string extractPath = FilePath.EvteNexConfig + "/Temp" + "/" + Path.GetFileNameWithoutExtension(path);
            ClassZip.UnZip(path, extractPath);
            return extractPath;
        }

        public void Write(Book book)
        {
            XWPFDocument xw = new XWPFDocument();
            for (int i = 0; i < book.Chapters.Count; i++)
            {
                var paragraph = xw.CreateParagraph();
                var run = paragraph.CreateRun();
                // Each chapter becomes one paragraph holding only its Text; chapter names are not
                // written.
                run.SetText(book.Chapters[i].Text);
            }
            using (FileStream fs = File.Create(book.BookPathOrBookUrl))
            {
                xw.Write(fs);
            }
        }
    }
}
