// Stand-in for iTextSharp's text extraction (the served iTextSharp.LGPLv2.Core has no text parser):
// the members this project calls, handing on to PdfPig.
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal readonly PdfDocument Document;

        public PdfReader(string filename)
        {
            Document = PdfDocument.Open(filename);
        }

        public int NumberOfPages
        {
            get { return Document.NumberOfPages; }
        }

        public void Close()
        {
            Document.Dispose();
        }
    }
}

namespace iTextSharp.text.pdf.parser
{
    public interface ITextExtractionStrategy
    {
        string GetResultantText(Page page);
    }

    /// <summary>The page's text in content order, a new line where the text moves to another line.</summary>
    public class SimpleTextExtractionStrategy : ITextExtractionStrategy
    {
        public string GetResultantText(Page page)
        {
            return ContentOrderTextExtractor.GetText(page, true);
        }
    }

    public static class PdfTextExtractor
    {
        /// <param name="pageNumber">1-based</param>
        public static string GetTextFromPage(PdfReader reader, int pageNumber, ITextExtractionStrategy strategy)
        {
            return strategy.GetResultantText(reader.Document.GetPage(pageNumber));
        }
    }
}
