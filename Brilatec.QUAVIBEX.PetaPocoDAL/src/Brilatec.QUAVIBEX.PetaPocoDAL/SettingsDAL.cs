/*
 * Creates and migrates the local database schema step by step, and runs maintenance on it. Each
 * public UpdateDataBaseN method builds SQL text and hands it to ExecuteSql. ExecuteSql opens a
 * fresh connection from Config.Connection, wraps it in a PetaPoco Database and executes the text
 * once. Methods that call ExecuteSql directly let any database error reach the caller. Methods
 * that go through TryExecuteSql swallow errors one statement at a time, so they can be run again.
 * Several steps alter tables that earlier steps create, so those earlier steps must have run
 * first.
 */
using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using EvteNex.Common;

namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// SettingsDAL
    /// </summary>
    public class SettingsDAL : ABaseDAL<Settings>, ISettingsDAL
    {
        /// <summary>
        /// Builds the initial schema from the SQL script embedded in this assembly, reading it line
        /// by line into one string and executing it as a single batch.
        /// </summary>
        public void UpdateDataBase1()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();//当前程序集         
            StringBuilder builder = new StringBuilder();
            // The config folder is created only when missing, so calling this again does nothing
            // to an existing folder.
            if (!Directory.Exists(FilePath.EvteNexConfig))
            {
                Directory.CreateDirectory(FilePath.EvteNexConfig);
            }
            // The resource name must match the embedded script exactly; if no such resource
            // exists, GetManifestResourceStream returns null and the StreamReader constructor
            // throws.
            using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream("Brilatec.QUAVIBEX.PetaPocoDAL.Books.sql")))
            {
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Line breaks become single spaces, so tokens split across lines stay
                    // separate. The script cannot rely on line endings, though: a "--" comment
                    // would swallow every statement joined after it.
                    builder.Append(line + " ");

                }
                // The whole script goes to the database as one command, after the reader has
                // consumed every line.
                ExecuteSql(builder);
            }

        }
        /// <summary>
        /// Shared executor for every migration step: each call gets its own connection, which is
        /// disposed when the call ends, so nothing such as a transaction carries over between
        /// calls.
        /// </summary>
        private void ExecuteSql(StringBuilder sql)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (var db = new Database(conn))
                {
                    // The connection is opened explicitly before the command runs; the inner using
                    // disposes the Database before the outer one disposes the connection.
                    conn.Open();
                    // The builder's full text, possibly several semicolon-separated statements, is
                    // passed as one command text; any error propagates to the caller.
                    db.Execute(sql.ToString());
                }
            }
        }

        /// <summary>
        /// QUAVIBEXTypes is appended before NewsItems because NewsItems declares a foreign key to
        /// it.
        /// </summary>
        public void UpdateDataBase2()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Create TABLE QUAVIBEXTypes(Id Integer  PRIMARY KEY,TypeName NVARCHAR NOT NULL,Source int16);");
            builder.Append("CREATE TABLE NewsItems(Id Integer PRIMARY KEY,Url NVarChar,Title NVarChar,SpiderName NVarChar,BrowserTimes int64,QUAVIBEXTypeId Integer, FOREIGN KEY(QUAVIBEXTypeId) REFERENCES QUAVIBEXTypes(Id));");
            ExecuteSql(builder);
        }

        /// <summary>
        /// Musics and SongSheets are created before the Music_SongSheets link table that references
        /// both; SongSheets in turn references QUAVIBEXTypes, which UpdateDataBase2 creates.
        /// </summary>
        public void UpdateDataBase3()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CREATE TABLE Musics(Id Integer PRIMARY KEY,Name NVarChar,Lrc NVarChar, Singer NVarChar, SpiderName NVarChar,Remark NVarChar,Url NVarChar,PlayUrl NVarChar,Hash NVarChar,PlayTime int64,PlayCount int);");
            builder.Append("CREATE TABLE SongSheets(Id Integer PRIMARY KEY,Name NVARCHAR,IsUserAdd boolean,QUAVIBEXTypeId Integer ,FOREIGN KEY(QUAVIBEXTypeId) REFERENCES QUAVIBEXTypes(Id) );");
            builder.Append("CREATE TABLE Music_SongSheets(Id Integer  PRIMARY KEY,MusicId Integer ,SongSheetId Integer,FOREIGN KEY(MusicId) REFERENCES Musics(Id),FOREIGN KEY(SongSheetId) REFERENCES SongSheets(Id));");
            ExecuteSql(builder);
        }


        /// <summary>
        /// Creates Specials and SpecialTypes, then the Special_SpecialTypes link table with foreign
        /// keys to both; Special_SpecialTypeDAL later joins these three tables.
        /// </summary>
        public void UpdateDataBase4()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CREATE TABLE Specials(Id Integer  PRIMARY KEY,Name NVARCHAR,PlayCount NVarChar,Author NVarChar,PlayTime int64,SpecialId NVarChar,Url NVarChar,SpiderName NVarChar,PageIndex int,PageSize int,CurrentIndex int,Total int, Progress int,Source int16,VoiceId Integer,IsReverseSort boolean );");
            builder.Append("CREATE TABLE VoiceItems(Id Integer PRIMARY KEY,Name NVarChar,Lrc NVarChar, Singer NVarChar, SpiderName NVarChar,Remark NVarChar,Url NVarChar,PlayUrl NVarChar,Hash NVarChar,PlayTime int64,PlayCount int,PageIndex int,CurrentIndex int,CreateTime NVARCHAR,Progress int,IsPaid boolean,SpecialId Integer );");
            builder.Append("CREATE TABLE SpecialTypes(Id Integer PRIMARY KEY,Name NVARCHAR, Source int16);");
            builder.Append("CREATE TABLE Special_SpecialTypes(Id Integer  PRIMARY KEY,SpecialId Integer ,SpecialTypeId Integer,FOREIGN KEY(SpecialId) REFERENCES Specials(Id),FOREIGN KEY(SpecialTypeId) REFERENCES SpecialTypes(Id));");
            ExecuteSql(builder);
        }


        /// <summary>
        /// A single statement, so it needs no trailing semicolon; Book_Id is a plain int64 column
        /// with no declared foreign key.
        /// </summary>
        public void UpdateDataBase6()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CREATE TABLE SaveAllChapters(Id Integer PRIMARY KEY,SaveIndex int16,SavePath NVARCHAR(388),Book_Id int64)");

            ExecuteSql(builder);
        }

        /// <summary>
        /// Also a single statement; it relates each filter text to a book only through the Book_Id
        /// value.
        /// </summary>
        public void UpdateDataBase7()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CREATE TABLE WordFilters(Id Integer PRIMARY KEY,Book_Id int64,FilterText NVARCHAR)");

            ExecuteSql(builder);
        }


        /// <summary>
        /// Rebuilds four tables in place by renaming the old ones, creating new definitions under
        /// the original names, copying the rows across and dropping the renamed copies.
        /// </summary>
        public void UpdateDataBase8()
        {
            StringBuilder builder = new StringBuilder();

            // The renames come first so the original names are free for the CREATE statements
            // below.
            builder.Append("alter table BookTypes rename to BookTypes2;");
            builder.Append("alter table Books rename to Books2;");
            builder.Append("alter table Chapters rename to Chapters2;");
            builder.Append("alter table Bookmarks rename to Bookmarks2;");

            builder.Append("CREATE TABLE BookTypes([BookTypeId] integer PRIMARY KEY, [TypeName] nvarchar, [Uri] nvarchar, [WebName] nvarchar, [NowPageNumber] int , [PageNumber] int , [NextPageUrl] nvarchar, [BackPageUrl] nvarchar);");
            builder.Append("CREATE TABLE Books ([BookId] integer PRIMARY KEY, [BookPathOrBookUrl] nvarchar, [BookName] nvarchar, [CursorLocation] int , [IsLocalBook] bit , [IsRSSReader] bit , [OpenTime] integer , [SpiderName] nvarchar, [BackReaderDateTime] datetime , [DownloadAddress] nvarchar, [Profile] nvarchar, [NowPageNumber] int , [IsTwoPage] bit , [BookState] nvarchar, [TextIsChange] bit , [BookTypeId] integer , [Author] nvarchar, [CurrentChapter_Id] integer, FOREIGN KEY (BookTypeId) REFERENCES BookTypes(BookTypeId), FOREIGN KEY (CurrentChapter_Id) REFERENCES Chapters(ChapterId));");
            builder.Append("CREATE TABLE Chapters ([ChapterId] integer PRIMARY KEY, [ChapterName] nvarchar, [PlayUrl] nvarchar,[ChapterIndex] int , [ChapterPage] int , [CursorStart] int , [CursorEnd] int , [ChapterUrl] nvarchar, [BookId] integer , FOREIGN KEY (BookId) REFERENCES Books(BookId));");
            builder.Append("CREATE TABLE Bookmarks ([BookmarkId] integer PRIMARY KEY, [ChapterIndex] int , [ChapterPage] int , [Text] nvarchar, [CursorLocation] int , [BookId] integer , FOREIGN KEY (BookId) REFERENCES Books(BookId));");

            // The copy is by position, so each new table must have the same number and order of
            // columns as its old copy, or the INSERT fails or puts values into the wrong columns.
            builder.Append("INSERT INTO Bookmarks SELECT b.* FROM Bookmarks2 b;");
            builder.Append("INSERT INTO BookTypes SELECT bt.* FROM BookTypes2 bt;");
            builder.Append("INSERT INTO Books SELECT b.* FROM Books2 b;");
            builder.Append("INSERT INTO Chapters SELECT c.* FROM Chapters2 c;");

            // The old tables are dropped only after every INSERT above has been queued in the same
            // batch.
            builder.Append("Drop TABLE Bookmarks2;");
            builder.Append("Drop TABLE BookTypes2;");
            builder.Append("Drop TABLE Books2;");
            builder.Append("Drop TABLE Chapters2;");
            ExecuteSql(builder);
        }
        /// <summary>
        /// Rebuilds Books with the same rename, create, copy and drop pattern so that the
        /// BookTypeId column becomes BookType_Id. Because the copy is positional, the value in the
        /// 16th old column (BookTypeId in the layout from UpdateDataBase8) lands in BookType_Id.
        /// </summary>
        public void UpdateDataBase9()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("alter table Books rename to Books2;");
            builder.Append("CREATE TABLE Books ([BookId] integer PRIMARY KEY, [BookPathOrBookUrl] nvarchar, [BookName] nvarchar, [CursorLocation] int , [IsLocalBook] bit , [IsRSSReader] bit , [OpenTime] integer , [SpiderName] nvarchar, [BackReaderDateTime] datetime , [DownloadAddress] nvarchar, [Profile] nvarchar, [NowPageNumber] int , [IsTwoPage] bit , [BookState] nvarchar, [TextIsChange] bit , [BookType_Id] integer , [Author] nvarchar, [CurrentChapter_Id] integer, FOREIGN KEY (BookType_Id) REFERENCES BookTypes(BookTypeId), FOREIGN KEY (CurrentChapter_Id) REFERENCES Chapters(ChapterId));");

            builder.Append("INSERT INTO Books SELECT b.* FROM Books2 b;");
            builder.Append("Drop TABLE Books2;");
            ExecuteSql(builder);

        }

        /// <summary>
        /// Adds the Digests table and new Books and Chapters columns through ExecuteSql, so a
        /// column that already exists raises an error to the caller.
        /// </summary>
        public void UpdateDataBase10()
        {

            StringBuilder builder = new StringBuilder();
            builder.Append("CREATE TABLE Digests(Id Integer  PRIMARY KEY, Text NVARCHAR(600));");
            // Four ALTER statements share one append; each adds exactly one column.
            builder.Append("ALTER TABLE Books ADD IsPartialChapter boolean;ALTER TABLE Books Add IsVoice boolean;ALTER TABLE Books Add ChapterCount int32;ALTER TABLE Books Add ChapterPageSize int32;");
            builder.Append("ALTER TABLE Books ADD SpecialId VARCHAR(22);");
            builder.Append("ALTER TABLE Books ADD PlayLocation int64;");
            builder.Append("ALTER TABLE Chapters ADD IsPaid boolean;");
            builder.Append("ALTER TABLE Chapters ADD Hash VARCHAR(32);");

            ExecuteSql(builder);
        }

        /// <summary>
        /// Adds columns to Digests, which UpdateDataBase10 creates. Each ALTER runs separately, so
        /// one failure, such as a column that already exists, does not skip the others.
        /// </summary>
        public void UpdateDataBase13()
        {
            TryExecuteSql("ALTER TABLE Digests ADD BookName NVARCHAR(200);");
            TryExecuteSql("ALTER TABLE Digests ADD ChapterName NVARCHAR(200);");
            TryExecuteSql("ALTER TABLE Digests ADD CreatedTime datetime;");
        }

        /// <summary>
        /// Extends the Bookmarks table defined in UpdateDataBase8, one column per call so each can
        /// fail on its own.
        /// </summary>
        public void UpdateDataBase14()
        {
            TryExecuteSql("ALTER TABLE Bookmarks ADD ChapterName NVARCHAR(200);"); 
            TryExecuteSql("ALTER TABLE Bookmarks ADD CreatedTime datetime;");    
        }

        /// <summary>
        /// BookSources is created in UpdateDataBase11; if that has not run, these ALTERs fail and
        /// the failure is silently swallowed.
        /// </summary>
        public void UpdateDataBase15()
        {
            TryExecuteSql("ALTER TABLE BookSources ADD variable NVARCHAR(500);");
            TryExecuteSql("ALTER TABLE BookSources ADD header NVARCHAR(500);");
        }

        /// <summary>
        /// Wraps a single statement in its own builder and discards any exception, which lets
        /// migration steps be repeated without stopping at columns or tables that already exist.
        /// </summary>
        private void TryExecuteSql(string sql)
        {
            try { ExecuteSql(new System.Text.StringBuilder(sql)); }
            catch { }
        }

        /// <summary>
        /// Adds rawJson to BookSources as TEXT, with no declared length.
        /// </summary>
        public void UpdateDataBase17()
        {
            TryExecuteSql("ALTER TABLE BookSources ADD rawJson TEXT;");
        }

        /// <summary>
        /// IF NOT EXISTS makes the indexes idempotent. The composite index covers lookups by BookId
        /// alone and by BookId together with ChapterPage.
        /// </summary>
        public void UpdateDataBase18()
        {
            TryExecuteSql("CREATE INDEX IF NOT EXISTS IX_Chapters_BookId ON Chapters(BookId);");
            TryExecuteSql("CREATE INDEX IF NOT EXISTS IX_Chapters_BookPage ON Chapters(BookId, ChapterPage);");
        }

        /// <summary>
        /// These CREATE TABLE statements lack IF NOT EXISTS, so on a second run they raise errors
        /// that TryExecuteSql discards, leaving the existing tables untouched.
        /// </summary>
        public void UpdateDataBase16()
        {
            TryExecuteSql("CREATE TABLE VocabularyWords(Id integer PRIMARY KEY, Word nvarchar(200), Meaning nvarchar(2000), BookName nvarchar(200), ChapterName nvarchar(200), CreatedTime datetime);");
            TryExecuteSql("CREATE TABLE Highlights(Id integer PRIMARY KEY, BookId integer, ChapterPage int, ChapterIndex int, ChapterName nvarchar(200), StartOffset int, Length int, Text nvarchar(2000), Note nvarchar(2000), Color nvarchar(20), CreatedTime datetime);");
        }

        /// <summary>
        /// Adds ChapterListUrl to Books and creates BookSources plus the five rule tables keyed by
        /// BookSourceID, all in one ExecuteSql batch.
        /// </summary>
        public void UpdateDataBase11()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("ALTER TABLE Books ADD  ChapterListUrl VARCHAR(50);");
            // Each table definition is assembled from fragments; every column fragment except the
            // last ends with a comma, so a column added later must keep that pattern.
            builder.Append("CREATE TABLE BookSources(");
            builder.Append("BookSourceID Integer  PRIMARY KEY,");
            builder.Append("TypeID int64,");
            builder.Append("bookSourceName VARCHAR(20),");
            builder.Append("bookSourceUrl VARCHAR(120),");
            builder.Append("ruleSearchUrl  VARCHAR(220),");
            builder.Append("httpUserAgent   VARCHAR(50),");
            builder.Append("ruleBookAuthor  VARCHAR(50),");
            builder.Append("ruleBookContent  VARCHAR(50),");
            builder.Append("ruleBookName  VARCHAR(50),");
            builder.Append("ruleBookUrlPattern   VARCHAR(50),");
            builder.Append("ruleChapterList  VARCHAR(50),");
            builder.Append("ruleChapterName  VARCHAR(50),");
            builder.Append("ruleChapterUrl  VARCHAR(50),");
            builder.Append("ruleContentUrl   VARCHAR(50),");
            builder.Append("ruleCoverUrl  VARCHAR(50),");
            builder.Append("ruleFindUrl   VARCHAR(500),");
            builder.Append("ruleIntroduce  VARCHAR(50),");
            builder.Append("ruleBookInfoInit  VARCHAR(50),");
            builder.Append("ruleChapterUrlNext  VARCHAR(50),");
            builder.Append("ruleSearchAuthor  VARCHAR(50),");
            builder.Append("ruleSearchCoverUrl  VARCHAR(50),");
            builder.Append("ruleSearchKind   VARCHAR(50),");
            builder.Append("ruleSearchLastChapter  VARCHAR(50),");
            builder.Append("ruleSearchList   VARCHAR(50),");
            builder.Append("ruleSearchName   VARCHAR(50),");
            builder.Append("ruleSearchNoteUrl   VARCHAR(50),");
            builder.Append("ruleSearchIntroduce  VARCHAR(50),");
            builder.Append("ruleFindAuthor   VARCHAR(50),");
            builder.Append("ruleFindCoverUrl  VARCHAR(50),");
            builder.Append("ruleFindKind   VARCHAR(50),");
            builder.Append("ruleFindLastChapter   VARCHAR(50),");
            builder.Append("ruleFindList   VARCHAR(50),");
            builder.Append("ruleFindIntroduce  VARCHAR(50),");
            builder.Append("ruleFindName   VARCHAR(50),");
            builder.Append("ruleFindNoteUrl  VARCHAR(50),");
            builder.Append("bookSourceComment   VARCHAR(50),");
            builder.Append("bookSourceGroup  VARCHAR(50),");
            builder.Append("customOrder  VARCHAR(50),");
            builder.Append("bookSourceType   VARCHAR(50),");
            builder.Append("exploreUrl  VARCHAR(500),");
            builder.Append("lastUpdateTime   VARCHAR(50),");
            builder.Append("searchUrl   VARCHAR(50),");
            builder.Append("enabledExplore  boolean,");
            builder.Append("enable boolean,");
            builder.Append("weight int32,");
            // The last column has no trailing comma because the closing ");" follows directly.
            builder.Append("serialNumber  int32");
            builder.Append(");");
            builder.Append("CREATE TABLE Ruleexplores(");
            builder.Append("RuleexploreID Integer  PRIMARY KEY,");
            builder.Append("BookSourceID int64,");
            builder.Append("author  VARCHAR(50),");
            builder.Append("bookList VARCHAR(50),");
            builder.Append("bookUrl VARCHAR(50),");
            builder.Append("coverUrl VARCHAR(50),");
            builder.Append("intro  VARCHAR(50),");
            builder.Append("kind VARCHAR(50),");
            builder.Append("lastChapter  VARCHAR(50),");
            builder.Append("name VARCHAR(50)");
            builder.Append(");");
            builder.Append("CREATE TABLE Rulesearchs(");
            builder.Append("RulesearchID Integer  PRIMARY KEY,");
            builder.Append("BookSourceID int64,");
            builder.Append("author  VARCHAR(50),");
            builder.Append("bookList VARCHAR(50),");
            builder.Append("bookUrl VARCHAR(50),");
            builder.Append("coverUrl VARCHAR(50),");
            builder.Append("intro  VARCHAR(50),");
            builder.Append("kind VARCHAR(50),");
            builder.Append("lastChapter  VARCHAR(50),");
            builder.Append("name VARCHAR(50)");
            builder.Append(");");
            builder.Append("CREATE TABLE Rulebookinfos(");
            builder.Append("RulebookinfoID Integer  PRIMARY KEY,");
            builder.Append("BookSourceID int64,");
            builder.Append("author  VARCHAR(50),");
            builder.Append("bookList VARCHAR(50),");
            builder.Append("tocUrl VARCHAR(50),");

            builder.Append("coverUrl VARCHAR(50),");
            builder.Append("intro  VARCHAR(50),");
            builder.Append("kind VARCHAR(50),");
            builder.Append("lastChapter  VARCHAR(50),");
            builder.Append("name VARCHAR(50)");
            builder.Append(");");

            builder.Append("CREATE TABLE Rulecontents(");
            builder.Append("RulebookcontentID Integer  PRIMARY KEY,");
            builder.Append("BookSourceID int64,");
            builder.Append("nextContentUrl VARCHAR(50),");
            builder.Append("content VARCHAR(50)");
            builder.Append(");");

            builder.Append("CREATE TABLE Ruletocs(");
            builder.Append("RuletocID Integer  PRIMARY KEY,");
            builder.Append("BookSourceID int64,");
            builder.Append("nextTocUrl  VARCHAR(50),");
            builder.Append("isVip VARCHAR(50),");
            builder.Append("chapterUrl VARCHAR(50),");
            builder.Append("chapterName VARCHAR(50),");
            builder.Append("chapterList  VARCHAR(50)");
            builder.Append(");");
            ExecuteSql(builder);
        }

        /// <summary>
        /// Runs VACUUM through the same connection path; it is not wrapped, so any error reaches
        /// the caller.
        /// </summary>
        public void Vacuum()
        {
            ExecuteSql(new StringBuilder("Vacuum"));
        }

    }
}
