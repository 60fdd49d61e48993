/*
 * Reads the one book file named on the command line into chapters, saves it as a new book, then
 * prints every stored book with its chapter count. It exits with 1 on a wrong argument or an
 * unsupported file, otherwise 0. The database version check runs before the book is added.
 */
using System;
using System.IO;
using System.Text;
using Brilatec.QUAVIBEX.Model;
using Brilatec.QUAVIBEX.PetaPocoBLL;
using EvteNex.ReaderFile;

namespace BookshelfExample
{
    /// <summary>读一本书放上书架，再列出书架上的书。</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // UTF-8 with no byte order mark, for the Chinese messages.
            Console.OutputEncoding = new UTF8Encoding(false);
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.WriteLine("用法：mono BookshelfExample.exe <图书文件>（txt、html、md、fb2、rtf、epub、mobi、docx、doc、ppt、chm、zip、pdf）");
                return 1;
            }
            string path = Path.GetFullPath(args[0]);
            // A null reader means the format is unsupported.
            IFileForm form = IFileFormFactory.CreateIFileForm(path);
            if (form == null)
            {
                Console.WriteLine("不支持这种文件：" + path);
                return 1;
            }

            new SettingsService().CheckDataBaseVersion();
            Book book = new Book { BookName = Path.GetFileNameWithoutExtension(path), BookPathOrBookUrl = path };
            book.Chapters = form.Read(path, new StringBuilder());
            // The book opens at its first chapter, so the file must yield at least one.
            book.CurrentChapter = book.Chapters[0];
            BookService books = new BookService();
            books.Add(book);

            ChapterService chapters = new ChapterService();
            // The always-true predicate lists all stored books, including those added by earlier
            // runs.
            foreach (Book b in books.GetEntities(b => true))
                Console.WriteLine(b + "\t章节数 : " + chapters.GetByBook(b.BookId).Count);
            return 0;
        }
    }
}
