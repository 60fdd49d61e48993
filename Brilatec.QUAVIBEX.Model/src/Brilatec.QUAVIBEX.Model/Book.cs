/*
 * Defines the stored book record and its bookmarks, mapped by PetaPoco to the Books and Bookmarks
 * tables. A Book holds two kinds of data. Its stored columns are things like path, name, open
 * count and last-read time. Its [Ignore]d in-memory graph is the type, current chapter, chapter
 * list, bookmarks and filters, which must be loaded and saved separately. Assigning BookType or
 * CurrentChapter copies the related id into BookType_Id or CurrentChapter_Id, so the foreign-key
 * columns follow the object. Clone makes a deep copy by binary serialization, so every object
 * reachable from the book must be serializable.
 */
using PetaPoco;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EvteNex.Common;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// Properties marked [Ignore] below are not read or written by PetaPoco, so they keep only what
    /// the caller puts in them after a query.
    /// </summary>
    [Serializable]
    [TableName("Books")]
    [PrimaryKey("BookId")]
    public class Book : IEntity
    {
        private long _bookId;
        private string _bookpathorbookurl;
        private string _bookname;
        private int _cursorlocation;
        private bool _islocalbook;
        private bool _isrssreader;
        private long _opentime;
        private string _spidername;
        public string Text;

        private DateTime _backreaderdatetime = DateTime.Now;
        private BookType bookType;
        private Chapter currentChapter;

        /// <summary>
        /// Every related object and list starts non-null, so ToString and callers can read
        /// CurrentChapter.ChapterName or BookType.TypeName on a fresh book without a null check.
        /// Both ids stay 0 here, because the new type and chapter have id 0.
        /// </summary>
        public Book()
        {
            BookType = new BookType();
            Chapters = new List<Chapter>();
            Bookmarks = new List<Bookmark>();
            CurrentChapter = new Chapter();
            // A new book counts as local unless the caller clears this flag.
            IsLocalBook = true;
            BackReaderDateTime = DateTime.Now;
            Filters = new List<WordFilter>();
        }

        public long BookId
        {
            get { return _bookId; }
            set { _bookId = value; }
        } //数据库Index

        public string BookPathOrBookUrl //图书路径或图书Url
        {
            get { return _bookpathorbookurl; }
            set { _bookpathorbookurl = value; }
        }

        public string BookName //图书名称
        {
            get { return _bookname; }
            set { _bookname = value; }
        }

        public int CursorLocation //图书章节目录光标
        {
            get { return _cursorlocation; }
            set { _cursorlocation = value; }
        }

        public bool IsLocalBook //图书是否是本地图书，不是则是网络小说
        {
            get { return _islocalbook; }
            set { _islocalbook = value; }
        }

        [Ignore]
        public bool IsRSSReader //图书是否是RSS阅读，不是则不是
        {
            get { return _isrssreader; }
            set { _isrssreader = value; }
        }

        public long OpenTime //打开计数
        {
            get { return _opentime; }
            set { _opentime = value; }
        }

        public string SpiderName //对应爬虫名称
        {
            get { return _spidername; }
            set { _spidername = value; }
        }

        public DateTime BackReaderDateTime //上次阅读
        {
            get { return _backreaderdatetime; }
            set { _backreaderdatetime = value; }
        }

        public string DownloadAddress { get; set; } //图书下载地址，有则说明是下载后图书，如果是目录压缩,则还表示在本地压缩的路径

        public string Profile { get; set; } //图书简介
        public int NowPageNumber { get; set; } //当前图书目录页码
        public bool IsTwoPage { get; set; } //显示章节目录列表是否为两列
        public string BookState { get; set; }

        public bool TextIsChange { get; set; }

        public long BookType_Id { get; set; }

        public long CurrentChapter_Id { get; set; }

        [Ignore]
        public virtual BookType BookType
        {
            get { return bookType; }
            // Only a positive BookTypeId is copied. If BookType_Id is 5 and an unsaved BookType
            // (id 0) or null is assigned, BookType_Id stays 5.
            set
            {
                bookType = value;
                if (value != null && value.BookTypeId > 0)
                    BookType_Id = value.BookTypeId;
            }
        }

        [Ignore]
        public virtual Chapter CurrentChapter
        {
            get { return currentChapter; }
            // Unlike BookType, any non-null chapter's id is copied even when it is 0, so assigning
            // an unsaved chapter resets CurrentChapter_Id to 0. Assigning null leaves the id
            // unchanged.
            set
            {
                currentChapter = value;
                if (value != null)
                    CurrentChapter_Id = value.ChapterId;
            }
        }

        [Ignore]
        public virtual List<Chapter> Chapters { get; set; } //章节目录,后台线程工作时操作,可不用Lock所

        [Ignore]
        public virtual List<Bookmark> Bookmarks { get; set; } //书签

        public string Author { get; set; } //图书作者

        [Ignore]
        public bool IsImgPdf { get; set; } //是否将Pdf图档转成图片目录来阅读

        [Ignore]
        public List<WordFilter> Filters { get; set; } //文章过滤器


        public bool IsPartialChapter { get; set; }


        public bool IsVoice { get; set; }
        public int ChapterCount { get; set; } //更新章节用
        public int ChapterPageSize { get; set; }//章节分页大小

        /// <summary>
        /// 深克隆 
        /// </summary>
        /// <returns></returns>
        public Book Clone()
        {
            var formatter = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                formatter.Serialize(ms, this);
                // Rewinds to the start; without this, Deserialize would begin reading at the end
                // of the stream.
                ms.Position = 0;
                return formatter.Deserialize(ms) as Book;
            }
        }

        /// <summary>
        /// Throws NullReferenceException if CurrentChapter or BookType has been set to null after
        /// construction. The elapsed time since BackReaderDateTime is formatted by
        /// WebHelper.GetTimeSpan.
        /// </summary>
        public override string ToString()
        {
            return
                $"{BookName}\t阅读到 : {CurrentChapter.ChapterName}\t上次阅读 : {WebHelper.GetTimeSpan(DateTime.Now - BackReaderDateTime)}\t图书类型 : {BookType.TypeName}\t图书来源 : {BookPathOrBookUrl}";
        }

        public string SpecialId { get; set; }//云听网络电台
        public long PlayLocation { get; set; }

        [Ignore]
        public string LastChapter { get; set; }
        public string ChapterListUrl { get; set; }
    }


    /// <summary>
    /// Marks a reading position inside a book by chapter index, chapter page and cursor location,
    /// linked to its book only through BookId.
    /// </summary>
    [Serializable]
    [TableName("Bookmarks")]
    [PrimaryKey("BookmarkId")]
    public class Bookmark : IEntity
    {
        private long _id;
        private int _chapterindex;
        private int _chapterpage;
        private string _text;
        private int _cursorlocation;

        public Bookmark()
        {
        }

        public long BookmarkId
        {
            get { return _id; }
            set { _id = value; }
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

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public override string ToString()
        {
            return Text;
        }

        public int CursorLocation
        {
            get { return _cursorlocation; }
            set { _cursorlocation = value; }
        }

        public long BookId { get; set; }

        public string ChapterName { get; set; }

        public DateTime? CreatedTime { get; set; }

        /// <summary>
        /// Not filled by PetaPoco; the stored link is BookId.
        /// </summary>
        [Ignore]
        public virtual Book Book { get; set; }
    }
}
