/*
 * Reads legacy Word or PowerPoint files through the DotMaysWind.Office factory. It appends the
 * extracted text to the caller's buffer and splits the same text into chapters with
 * BookUtil.SplitChapters.
 */
using System.Collections.Generic;
using System.Text;

namespace EvteNex.ReaderFile.Docx
{
    internal class DocAndPptFile : IFileForm
    {
        public List<Brilatec.QUAVIBEX.Model.Chapter> Read(string path, StringBuilder sb)
        {
            DotMaysWind.Office.IOfficeFile officeFile = DotMaysWind.Office.OfficeFileFactory.CreateOfficeFile(path);
            string text = null;
            if (officeFile is DotMaysWind.Office.IWordFile)
            {
                DotMaysWind.Office.IWordFile wordFile = officeFile as DotMaysWind.Office.IWordFile;
                text = wordFile.ParagraphText;
            }
            else if (officeFile is DotMaysWind.Office.IPowerPointFile)
            {
                DotMaysWind.Office.IPowerPointFile iPowerPointFile = officeFile as DotMaysWind.Office.IPowerPointFile;
                text = iPowerPointFile.AllText;
            }
            else
            {
                // For any other kind of file, this fixed message is both appended to the buffer
                // and split into chapters, as if it were the book's text.
                text = "Cannot extract content from this file.";
            }
            sb.Append(text);

            return BookUtil.SplitChapters(text);
        }

        public void Write(Brilatec.QUAVIBEX.Model.Book book)
        {
        }
    }
}
