/*
 * Contract for book formats: Read turns a path into chapters, and Write takes a book.
 */
using System.Collections.Generic;
using System.Text;
using Brilatec.QUAVIBEX.Model;

namespace EvteNex.ReaderFile
{
    public interface IFileForm
    {
        List<Chapter> Read(string path, StringBuilder sb);

        void Write(Book book);
    }
}
