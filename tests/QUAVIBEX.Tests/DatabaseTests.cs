/*
 * Runs xUnit tests against the SQLite database that the settings, book, chapter, source, music,
 * album, news and proxy services share. The assembly attribute turns off parallel runs, because
 * every test writes to the same database file and they must not interleave. Each test's
 * constructor first has the settings service check or create the schema, so every body starts on a
 * database at the expected version. Tests add their own rows, read them back through both the
 * lambda and the SQL-string query forms, and mostly delete them afterwards. Some rows, such as the
 * music, album and digest type rows, stay behind for later tests in the same run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brilatec.QUAVIBEX.Model;
using Brilatec.QUAVIBEX.PetaPocoBLL;
using EvteNex.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QUAVIBEX.Tests
{
    /// <summary>The bookshelf database, on the database under HOME (the test run points HOME at a new folder).</summary>
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this check runs before every test body. If
        /// the check returns false, the assertion fails that test before its body starts.
        /// </summary>
        public DatabaseTests()
        {
            Assert.True(new SettingsService().CheckDataBaseVersion());
        }

        /// <summary>
        /// Builds an unsaved book named after the file without its extension, so "/books/d2.txt"
        /// gives "d2". Its chapters are named 第1章 to 第n章, with indexes from 0, and all are on page
        /// 1. The caller must ask for at least one chapter, because reading Chapters[0] on an empty
        /// list throws ArgumentOutOfRangeException.
        /// </summary>
        private static Book NewBook(string path, int chapters, string type = null)
        {
            var book = new Book { BookName = Path.GetFileNameWithoutExtension(path), BookPathOrBookUrl = path };
            // The raw name is set on the BookType that a new Book already carries. The shelf tests
            // expect Add to map this name onto one of the seeded types.
            book.BookType.TypeName = type;
            for (int i = 0; i < chapters; i++)
                book.Chapters.Add(new Chapter { ChapterName = "第" + (i + 1) + "章", ChapterIndex = i, ChapterPage = 1 });
            book.CurrentChapter = book.Chapters[0];
            return book;
        }

        [Fact]
        public void CreatesEveryVersionOnceAndRefusesNewer()
        {
            var settings = new SettingsService();
            Assert.Equal("18", settings.GetValue("_dataBaseVersion"));
            Assert.Equal(new[] { "其它", "玄幻奇幻", "惊悚悬疑", "青春校园", "都市言情", "历史军事", "武侠仙侠", "游戏竞技", "耽美同人", "穿越架空", "文学经典" },
                new BookTypeService().GetEntities(t => true).Select(t => t.TypeName));
            Assert.Equal(new[] { "我的收藏", "歌单", "精选源" }, new QUAVIBEXTypeService().GetEntities(t => true).Select(t => t.TypeName));
            Assert.Equal("我喜欢", new SongSheetService().GetEntities(s => true).Single().Name);
            Assert.Equal("我喜欢", new SpecialTypeService().GetEntities(s => true).Single().Name);
            var source = new BookSourceService().GetEntities(s => s.bookSourceUrl == "https://www.example.org").Single();
            Assert.Equal(3, source.TypeID);
            Assert.Equal(1, new RulesearchService().Count(r => r.BookSourceID == source.BookSourceID));

            // Running the check again must not duplicate the seed, so there is still one version
            // row and there are still 11 book types.
            Assert.True(settings.CheckDataBaseVersion());
            Assert.Equal(1, settings.Count("key='_dataBaseVersion'"));
            Assert.Equal(11, new BookTypeService().Count(""));

            // A stored version above 18 makes the check return false. The value is put back
            // straight away so that later tests' constructors still pass.
            settings.Update("_dataBaseVersion", "19");
            Assert.False(settings.CheckDataBaseVersion());
            settings.Update("_dataBaseVersion", "18");
            // For a key that is not stored, GetValue hands back the given default.
            Assert.Equal("默认", settings.GetValue("new.key", "默认"));
            settings.Vacuum();
        }

        [Fact]
        public void BookshelfAddListUpdateDelete()
        {
            var books = new BookService();
            // "修真玄幻" is not a seeded name. Add is expected to map it to 玄幻奇幻 and to fill
            // CurrentChapter_Id from the stored first chapter.
            var book = NewBook("/books/d2.txt", 3, "修真玄幻");
            Assert.True(books.Add(book));
            Assert.Equal("玄幻奇幻", book.BookType.TypeName);
            Assert.True(book.CurrentChapter_Id > 0);

            var shelf = books.GetEntities(b => b.BookId == book.BookId).Single();
            Assert.Equal("玄幻奇幻", shelf.BookType.TypeName);
            Assert.Equal("第1章", shelf.CurrentChapter.ChapterName);
            // The shelf text is expected to hold the book name, a tab, and the current chapter's
            // name.
            Assert.Contains("d2\t阅读到 : 第1章", shelf.ToString());
            Assert.Equal("d2", shelf.Clone().BookName);

            int total;
            // With a page size of 10 and page 1, total counts every matching row, not only the
            // rows on the returned page. The string overload below writes its condition against
            // the alias b.
            var page = books.GetPageEntities(out total, 10, 1, b => b.BookPathOrBookUrl == "/books/d2.txt", b => b.BookId, true);
            Assert.Equal(1, total);
            Assert.Equal(book.BookId, page.Single().BookId);
            books.GetPageEntities(out total, 10, 1, "b.BookId=" + book.BookId, "b.BookId");
            Assert.Equal(1, total);

            // Update only accepts a current chapter that is stored and belongs to this book. That
            // is why the chapter is taken from the stored list and its BookId is set again.
            var chapters = new ChapterService().GetByBook(book.BookId);
            shelf.Chapters = chapters;
            shelf.CurrentChapter = chapters[2];
            shelf.CurrentChapter.BookId = book.BookId;
            shelf.CursorLocation = 42;
            Assert.True(books.Update(shelf));
            var read = books.GetEntities(b => b.BookId == book.BookId).Single();
            Assert.Equal("第3章", read.CurrentChapter.ChapterName);
            Assert.Equal(42, read.CursorLocation);

            // UpdateChapters is expected to replace the whole chapter list, so a single new
            // chapter leaves exactly one row.
            Assert.True(books.UpdateChapters(book.BookId, new List<Chapter> { new Chapter { ChapterName = "新" } }));
            Assert.Equal("新", new ChapterService().GetByBook(book.BookId).Single().ChapterName);

            // the same path again replaces the book
            var again = NewBook("/books/d2.txt", 2);
            // Adding a second book with the same path leaves one row, with the new book's two
            // chapters. Its null type falls back to 其它.
            Assert.True(books.Add(again));
            Assert.Equal(1, books.Count(b => b.BookPathOrBookUrl == "/books/d2.txt"));
            Assert.Equal(2, new ChapterService().GetByBook(again.BookId).Count);
            Assert.Equal("其它", again.BookType.TypeName);
            Assert.True(books.Delete(again));

            // a new book was last read just now; one without chapters is on the shelf too
            Assert.Contains("上次阅读 : 刚刚", new Book().ToString());
            var bare = new Book { BookName = "bare", BookPathOrBookUrl = "/books/bare.txt" };
            // This book has no chapters and no type. Add must still succeed, and the string page
            // query must still count it even though it has no current chapter.
            Assert.True(books.Add(bare));
            Assert.Equal("其它", books.GetEntities(b => b.BookId == bare.BookId).Single().BookType.TypeName);
            books.GetPageEntities(out total, 10, 1, "b.BookId=" + bare.BookId, "b.BookId");
            Assert.Equal(1, total);
            Assert.True(books.Delete(bare));
        }

        [Fact]
        public void SetBookTypeClassesAndFallback()
        {
            var books = new BookService();
            // Maps raw type names to the seeded type each one should land in. A name that matches
            // no type, including the empty string, goes to 其它.
            var cases = new Dictionary<string, string>
            {
                { "推理", "惊悚悬疑" }, { "怪谈", "惊悚悬疑" }, { "校园", "青春校园" }, { "现代言情", "都市言情" }, { "军事", "历史军事" }, { "武侠", "武侠仙侠" },
                { "网游竞技", "游戏竞技" }, { "同人", "耽美同人" }, { "架空", "穿越架空" }, { "名著", "文学经典" }, { "体育", "其它" }, { "", "其它" },
            };
            foreach (var c in cases)
            {
                var book = new Book();
                book.BookType.TypeName = c.Key;
                books.SetBookType(book);
                Assert.Equal(c.Value, book.BookType.TypeName);
                // SetBookType must also copy the matched type's id to BookType_Id, so the book and
                // its type agree.
                Assert.Equal(book.BookType.BookTypeId, book.BookType_Id);
            }
        }

        [Fact]
        public void UpdateRefusedWhenCurrentChapterIsNotStored()
        {
            var books = new BookService();
            var book = NewBook("/books/refused.txt", 1);
            books.Add(book);
            // First case: a chapter id that is not stored (999999) is refused.
            book.CurrentChapter = new Chapter { ChapterId = 999999, BookId = book.BookId };
            Assert.False(books.Update(book));
            // Second case: a real chapter id paired with another book's id is refused as well.
            book.CurrentChapter = new Chapter { ChapterId = book.CurrentChapter_Id, BookId = book.BookId + 1 };
            Assert.False(books.Update(book));
            books.Delete(book);
        }

        [Fact]
        public void UpdateChaptersRollsBackWhole()
        {
            var books = new BookService();
            var book = NewBook("/books/rollback.txt", 2);
            books.Add(book);
            var stored = new ChapterService().GetByBook(book.BookId);
            // the second row repeats the first one's key: nothing of the update stays
            var bad = new List<Chapter> { new Chapter { ChapterId = 888888, ChapterName = "a" }, new Chapter { ChapterId = 888888, ChapterName = "b" } };
            // The repeated key makes the second insert fail, and the whole call returns false. The
            // next line checks that the book's old chapter names survive, so the removal of the
            // old chapters was undone too.
            Assert.False(books.UpdateChapters(book.BookId, bad));
            Assert.Equal(stored.Select(c => c.ChapterName), new ChapterService().GetByBook(book.BookId).Select(c => c.ChapterName));
            // An empty chapter list is refused rather than clearing the book.
            Assert.False(books.UpdateChapters(book.BookId, new List<Chapter>()));
            books.Delete(book);
        }

        [Fact]
        public void DeleteTakesChaptersBookmarksHighlightsAndFilters()
        {
            var books = new BookService();
            var book = NewBook("/books/cascade.txt", 2);
            books.Add(book);
            long id = book.BookId;
            new BookmarkService().Add(new Bookmark { BookId = id, Text = "m", CreatedTime = DateTime.Now });
            new HighlightService().Add(new Highlight { BookId = id, Text = "h" });
            new WordFilterService().Add(new WordFilter { Book_Id = id, FilterText = "w" });
            // This bookmark belongs to another book id and serves as a control. Delete must remove
            // only the deleted book's rows, so this one must remain.
            new BookmarkService().Add(new Bookmark { BookId = id + 1000, Text = "other" });

            Assert.True(books.Delete(book));
            Assert.False(books.Exists(b => b.BookId == id));
            Assert.Empty(new ChapterService().GetByBook(id));
            Assert.Equal(0, new BookmarkService().Count(b => b.BookId == id));
            Assert.Equal(0, new HighlightService().Count(h => h.BookId == id));
            Assert.Equal(0, new WordFilterService().Count(w => w.Book_Id == id));
            Assert.Equal(1, new BookmarkService().Count(b => b.BookId == id + 1000));
            // A book that was never added has BookId 0, and deleting it returns false.
            Assert.False(books.Delete(new Book()));
        }

        [Fact]
        public void ChaptersByBookAndPage()
        {
            var books = new BookService();
            var book = NewBook("/books/d3.txt", 3);
            // The third chapter moves to page 2, so page 1 holds two chapters and page 2 holds
            // one. The async variants must return the same counts as the plain ones.
            book.Chapters[2].ChapterPage = 2;
            books.Add(book);
            var service = new ChapterService();
            Assert.Equal(3, service.GetByBook(book.BookId).Count);
            Assert.Equal("第3章", service.GetByBookPage(book.BookId, 2).Single().ChapterName);
            Assert.Equal(3, service.GetByBookAsync(book.BookId).Result.Count);
            Assert.Equal(2, service.GetByBookPageAsync(book.BookId, 1).Result.Count);
            books.Delete(book);
        }

        [Fact]
        public void BookSourcesWithRules()
        {
            var service = new BookSourceService();
            var source = new BookSource { bookSourceName = "d4", bookSourceUrl = "http://d4.example.org" };
            // The rule object comes with the new source. Add is expected to store it under the
            // source's new BookSourceID.
            source.ruleContent.content = "//div";
            Assert.True(service.Add(source));
            Assert.True(source.BookSourceID > 0);
            Assert.Equal(source.BookSourceID, new RulecontentService().GetEntities(r => r.content == "//div").Single().BookSourceID);

            source.bookSourceName = "d4b";
            source.ruleContent.content = "//p";
            Assert.True(service.Update(source));
            var filled = service.GetEntities(s => s.BookSourceID == source.BookSourceID).Single();
            // GetEntities returns the source row alone. GetFillBookSource loads its rules before
            // ruleContent is read.
            service.GetFillBookSource(filled);
            Assert.Equal("d4b", filled.bookSourceName);
            Assert.Equal("//p", filled.ruleContent.content);

            // a source with the same bookSourceUrl is replaced, with its rules
            var replacement = new BookSource { bookSourceName = "d4c", bookSourceUrl = "http://d4.example.org" };
            var added = new BookSource { bookSourceName = "d4d", bookSourceUrl = "http://d4d.example.org" };
            // The replacement has the same bookSourceUrl as the stored source, so it takes that
            // source's place. Its content rule comes back null because the replacement set none,
            // and enable is expected to be true.
            Assert.True(service.AddOrUpdate(new List<BookSource> { replacement, added }));
            var now = service.GetEntities(s => s.bookSourceUrl == "http://d4.example.org").Single();
            Assert.Equal("d4c", now.bookSourceName);
            Assert.True(now.enable);
            Assert.Null(new RulecontentService().GetEntities(r => r.BookSourceID == now.BookSourceID).Single().content);

            // DeleteWithRules must remove both sources and their rule rows. The table of contents
            // rules are checked as one example.
            Assert.True(service.DeleteWithRules(new List<BookSource> { now, added }));
            Assert.Equal(0, service.Count(s => s.bookSourceUrl.StartsWith("http://d4")));
            Assert.Equal(0, new RuletocService().Count(r => r.BookSourceID == now.BookSourceID));
        }

        [Fact]
        public void GenericServiceOnPlainTables()
        {
            var service = new DigestService();
            var a = new Digest { Text = "a", BookName = "b", CreatedTime = new DateTime(2020, 1, 2) };
            Assert.True(service.Add(a));
            Assert.True(service.Add(new List<Digest> { new Digest { Text = "b" }, new Digest { Text = "c" } }));
            Assert.Equal(new DateTime(2020, 1, 2), service.GetEntity(d => d.Id == a.Id).CreatedTime);
            Assert.True(service.Exists(d => d.Text == "b"));
            Assert.Equal(3, service.Count("Text IN ('a','b','c')"));
            Assert.Equal("a", service.GetEntity("Text='a'").Text);
            // Sorting by Text in descending order gives c, b, a.
            Assert.Equal(new[] { "c", "b", "a" }, service.GetEntities(d => d.Text.Length == 1, d => d.Text, false).Select(d => d.Text));
            int total;
            // The arguments are page size 1 and page 2 in ascending order, so the page holds "b",
            // and total still counts all three matches.
            Assert.Equal("b", service.GetPageEntities(out total, 1, 2, d => d.Text.Length == 1, d => d.Text, true).Single().Text);
            Assert.Equal(3, total);
            // With a page size of 2, page 2 holds only the third row in Text order, which is "c".
            Assert.Equal("c", service.GetPageEntities(out total, 2, 2, "Text IN ('a','b','c')", "Text").Single().Text);
            Assert.Equal(2, service.GetPageEntitiesAsync(2, 1, d => d.Text.Length == 1, d => d.Text, true).Result.Items.Count);

            a.Text = "A";
            Assert.True(service.Update(a));
            Assert.True(service.Update("BookName='x'", "Text='A'"));
            Assert.Equal("x", service.GetEntity(d => d.Text == "A").BookName);
            Assert.True(service.UpdateAsync(a).Result);
            Assert.True(service.Delete("Text='c'"));
            // The ids are cast to int because DeleteListByIds takes an int list, and both listed
            // rows must be removed.
            var ids = service.GetEntities(d => d.Text == "A" || d.Text == "b").Select(d => (int)d.Id).ToList();
            Assert.Equal(2, service.DeleteListByIds(ids));
            Assert.Equal(0, service.CountAsync(d => d.Text.Length == 1).Result);

            var types = new BookTypeService();
            var type = new BookType { TypeName = "Plain" };
            Assert.True(types.Add(type));
            type.TypeName = "Plain2";
            Assert.True(types.Update(type));
            Assert.True(types.Delete((int)type.BookTypeId));
            Assert.False(types.Exists(t => t.TypeName.StartsWith("Plain")));

            var words = new VocabularyService();
            var word = new Vocabulary { Word = "w" };
            words.Add(word);
            Assert.True(words.Delete(word));
        }

        [Fact]
        public void MusicOncePerUrlAndSongSheetJoin()
        {
            var music = new MusicService();
            var song = new Music { Url = "http://m.example.org/1", Name = "一" };
            Assert.True(music.Add(song));
            var same = new Music { Url = "http://m.example.org/1" };
            // Adding the same Url again does not create a row. The new object gets the existing Id
            // instead.
            Assert.True(music.Add(same));
            Assert.Equal(song.Id, same.Id);
            // Each Update by Url is expected to add one play and stamp PlayTime. Two calls give a
            // PlayCount of 2.
            Assert.True(music.Update(new Music { Url = "http://m.example.org/1", PlayUrl = "p" }));
            Assert.True(music.Update(new Music { Url = "http://m.example.org/1", PlayUrl = "p" }));
            var stored = music.GetEntity(m => m.Url == "http://m.example.org/1");
            Assert.Equal(2, stored.PlayCount);
            Assert.True(stored.PlayTime > 0);

            var sheet = new SongSheetService().GetEntity(s => s.Name == "我喜欢");
            new Music_SongSheetService().Add(new Music_SongSheet { MusicId = song.Id, SongSheetId = sheet.Id });
            // The link row comes back with its SongSheet and Music filled in, not just their ids.
            var row = new Music_SongSheetService().GetEntities(ms => ms.MusicId == song.Id).Single();
            Assert.Equal("我喜欢", row.SongSheet.Name);
            Assert.Equal("一", row.Music.Name);
        }

        [Fact]
        public void AlbumsAndTheirItems()
        {
            var specials = new SpecialService();
            // The VoiceItem's Id, PageIndex and CurrentIndex are expected to land in VoiceId,
            // PageIndex and CurrentIndex. Source is expected to be set to 3.
            var special = new Special { Name = "专辑", VoiceItem = new VoiceItem { Id = 7, PageIndex = 2, CurrentIndex = 3 } };
            Assert.True(specials.Add(special));
            var stored = specials.GetEntity(s => s.Id == special.Id);
            Assert.Equal(3, stored.Source);
            Assert.Equal(2, stored.PageIndex);
            Assert.Equal(7, stored.VoiceId);
            special.VoiceItem = new VoiceItem { Id = 8, PageIndex = 4, CurrentIndex = 5 };
            Assert.True(specials.Update(special));
            Assert.Equal(5, specials.GetEntity(s => s.Id == special.Id).CurrentIndex);

            var items = new VoiceItemService();
            Assert.True(items.Add(special.Id, new List<VoiceItem> { new VoiceItem { Name = "1", PageIndex = 1 }, new VoiceItem { Name = "2", PageIndex = 2 } }));
            // This overload replaces only the items on page 2, so "1" stays and "2" becomes "2b".
            Assert.True(items.Update(special.Id, 2, new List<VoiceItem> { new VoiceItem { Name = "2b", PageIndex = 2 } }));
            Assert.Equal(new[] { "1", "2b" }, items.GetEntities(v => v.SpecialId == special.Id).Select(v => v.Name));
            // This overload has no page number and replaces every item of the album.
            Assert.True(items.Update(special.Id, new List<VoiceItem> { new VoiceItem { Name = "3" } }));
            Assert.Equal("3", items.GetEntities(v => v.SpecialId == special.Id).Single().Name);

            var type = new SpecialTypeService().GetEntity(t => t.Name == "我喜欢");
            new Special_SpecialTypeService().Add(new Special_SpecialType { SpecialId = special.Id, SpecialTypeId = type.Id });
            int total;
            // The string condition is written against the alias ss. A null order is accepted.
            var row = new Special_SpecialTypeService().GetPageEntities(out total, 10, 1, "ss.SpecialId=" + special.Id, null).Single();
            Assert.Equal(1, total);
            Assert.Equal("我喜欢", row.SpecialType.Name);
            Assert.Equal("专辑", row.Special.Name);
        }

        [Fact]
        public void NewsHistoryUpdatesSameUrlAndTrimsPast1000()
        {
            var news = new NewsItemService();
            Assert.True(news.Add(new NewsItem { Url = "http://n.example.org/1", Title = "t" }));
            // A second item with the same Url does not add a row. The stored row takes the later
            // QUAVIBEXTypeId.
            Assert.True(news.Add(new NewsItem { Url = "http://n.example.org/1", QUAVIBEXTypeId = 1 }));
            var item = news.GetEntities(n => n.Url == "http://n.example.org/1").Single();
            Assert.Equal(1, item.QUAVIBEXTypeId);

            // These are 1001 history rows with BrowserTimes 0 to 1000. Adding one more is expected
            // to trim the history, so old0, the first inserted and with BrowserTimes 0, is gone,
            // and at most 1001 rows of type below 1 remain.
            news.Add(Enumerable.Range(0, 1001).Select(i => new NewsItem { Url = "http://n.example.org/old" + i, BrowserTimes = i }).ToList());
            Assert.True(news.Add(new NewsItem { Url = "http://n.example.org/new" }));
            Assert.True(news.Count(" QUAVIBEXTypeId<1") <= 1001);
            Assert.False(news.Exists(n => n.Url == "http://n.example.org/old0"));
            Assert.True(news.Exists(n => n.Url == "http://n.example.org/new"));
            // Removes every news row this test made, so later runs start from an empty history.
            news.Delete(" Url LIKE 'http://n.example.org/%'");
        }

        [Fact]
        public void ProxyPool()
        {
            var proxies = new ProxyService();
            Assert.True(proxies.Add(new Proxy { ProxyIP = "127.0.0.1:8001" }));
            // A second proxy with the same ProxyIP is refused.
            Assert.False(proxies.Add(new Proxy { ProxyIP = "127.0.0.1:8001" }));
            Assert.True(proxies.Add(new Proxy { ProxyIP = "127.0.0.1:8002", FailureCount = 3 }));

            // GetEntity with no arguments hands out a proxy that is not in use and marks it IsUse.
            // The next call gives the other proxy, and a third returns null because both are
            // taken.
            var first = proxies.GetEntity();
            Assert.True(proxies.GetEntity(p => p.Id == first.Id).IsUse);
            Assert.NotEqual(first.Id, proxies.GetEntity().Id);
            Assert.Null(proxies.GetEntity());

            // Update is expected to remove the proxy that started with FailureCount 3 and to clear
            // IsUse on the proxy that is kept.
            Assert.True(proxies.Update());
            Assert.False(proxies.Exists(p => p.ProxyIP == "127.0.0.1:8002"));
            Assert.False(proxies.GetEntity(p => p.ProxyIP == "127.0.0.1:8001").IsUse);
            // The condition 1=1 matches every row, so the pool is left empty.
            proxies.Delete(" 1=1");
        }

        [Fact]
        public void SnapshotCopiesTheLiveDatabase()
        {
            new BookService().Add(NewBook("/books/d10.txt", 1));
            string file = Path.Combine(FilePath.EvteNexConfig, "snapshot.db");
            // The target is first filled with plain text, so the snapshot must overwrite a file
            // that is not a database.
            File.WriteAllText(file, "old");
            Config.SnapshotDatabase(file);
            // The copy is opened directly with System.Data.SQLite instead of through the services,
            // so the check reads the snapshot file itself.
            using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + file + ";Version=3;"))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT COUNT(*) FROM Books WHERE BookPathOrBookUrl='/books/d10.txt'";
                // ExecuteScalar returns a boxed object. Converting it to long lets it compare with
                // 1L.
                Assert.Equal(1L, Convert.ToInt64(cmd.ExecuteScalar()));
            }
        }
    }
}
