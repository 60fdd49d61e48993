/*
 * Defines the book category and chapter records, mapped to the BookTypes and Chapters tables.
 * BookType carries paging state for a category listing and an in-memory book list: current page,
 * page count, and next and previous page URLs. A Chapter records its place in a book (index, page,
 * cursor range) and its URL. In memory only, it also holds the fetched HTTP status and image data.
 * Both classes are [Serializable] because Book.Clone serializes the book's type and chapters.
 */
using PetaPoco;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 图书类型
    /// </summary>
    [Serializable]
    [TableName("BookTypes")]
    [PrimaryKey("BookTypeId")]
    public class BookType : IEntity
    {
        private long _id;
        private string _typename;
        /// <summary>
        /// Paging starts at page 1 and BookList is non-null, so callers can add books at once.
        /// </summary>
        public BookType()
        {
            NowPageNumber = 1;
            BookList =new List<Book>();
        }
        /// <summary>
        /// 图书类型Index
        /// </summary>
        public long BookTypeId
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// 类型名称
        /// </summary>
        public string TypeName
        {
            get { return _typename; }
            set { _typename = value; }
        }


        /// <summary>
        /// 对应Site Uri
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Not stored. Because Book.Clone binary-serializes the book's BookType, a Tag holding a
        /// non-serializable object makes that clone throw.
        /// </summary>
        [Ignore]
        public object Tag { get; set; }

        public string WebName { get; set; }

        public int NowPageNumber { get; set; }
        public int PageNumber { get; set; }
        public string NextPageUrl { get; set; }
        public string BackPageUrl { get; set; }

        [Ignore]
        public virtual List<Book> BookList { get; set; }


        public override string ToString()
        {
            return TypeName;
        }

    }

    /// <summary>
    /// 图书详情
    /// </summary>
    [Serializable]
    [TableName("Chapters")]
    [PrimaryKey("ChapterId")]
    public class Chapter : IEntity
    {
        public string Text;
        public string RawText;
        private long _id;
        private string _chaptername;

        private int _chapterindex;
        /// <summary>
        /// A new chapter starts on page 1, not 0.
        /// </summary>
        private int _chapterpage = 1;
        private int _cursorstart;
        private int _cursorend;
        private string _chapterurl;

        public Chapter()
        {
        }

        public long ChapterId
        {
            get { return _id; }
            set { _id = value; }
        }

        public string ChapterName
        {
            get { return _chaptername; }
            set { _chaptername = value; }
        }

        public int ChapterIndex
        {
            get { return _chapterindex; }
            set { _chapterindex = value; }
        }


        public int ChapterPage
        {
            get { return _chapterpage; }
            set { _chapterpage = value; }
        }


        public int CursorStart
        {
            get { return _cursorstart; }
            set { _cursorstart = value; }
        }

        public int CursorEnd
        {
            get { return _cursorend; }
            set { _cursorend = value; }
        }

        public string ChapterUrl
        {
            get { return _chapterurl; }
            set { _chapterurl = value; }
        }

        [Ignore]
        public bool IsChecked { get; set; }

        /// <summary>
        /// Link to the owning book; the Book navigation property below is not filled by PetaPoco.
        /// </summary>
        public long BookId { get; set; }

        [Ignore]
        public virtual Book Book { get; set; }

        /// <summary>
        /// Set in memory after a fetch and not stored, so it is the default value after loading
        /// from the database.
        /// </summary>
        [Ignore]
        public System.Net.HttpStatusCode StatusCode { get; set; }

        [Ignore]
        public byte[] ImgData { get; set; }

        public bool IsPaid { get; set; }
        public string PlayUrl { get; set; }

        public string Hash { get; set; }
        public override string ToString()
        {
            return ChapterName;
        }
    }
}
