/*
 * Book service with cascading rules. Adding a book first removes any stored book with the same
 * path or URL, sets default read times and a type, then inserts the book, its chapters and a
 * follow-up update. Deleting a book first clears its chapters, bookmarks, highlights and word
 * filters. UpdateChapters replaces a book's whole chapter set inside one PetaPoco transaction, so
 * a failure leaves the old chapters in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.Model;

using Brilatec.QUAVIBEX.IDAL;
using System.Linq.Expressions;
using EvteNex.Common;
using PetaPoco;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    /// <summary>
    /// Each BookService constructs a ChapterService and a BookmarkService through its field
    /// initializers. Those initializers run before the base constructor binds the book DAL.
    /// </summary>
    public class BookService : ABaseService<Book>, IBookService
    {
        /// <summary>
        /// Used by Update to confirm that the book's current chapter exists in the chapter table.
        /// </summary>
        private ChapterService chapterService = new ChapterService();
        private BookmarkService bookmarkService = new BookmarkService();

        public override bool Add(Book entity)
        {
            // Books are keyed here by BookPathOrBookUrl. Re-adding the same path replaces the
            // stored book rather than creating a duplicate.
            if (CurrentDAL.Count(b => b.BookPathOrBookUrl == entity.BookPathOrBookUrl) > 0)
            {
                // Quotes are doubled for the SQL literal, so the path O'Neil becomes 'O''Neil'.
                // Each old row is removed through the overriding Delete, which also clears its
                // chapters, bookmarks, highlights and word filters.
                CurrentDAL.GetEntities(" BookPathOrBookUrl=" + "'" + (entity.BookPathOrBookUrl ?? "").Replace("'", "''") + "'").ForEach(old => Delete(old));
            }
            // Open time and last-read time are both set three years in the past, marking the book
            // as listed but not yet really read.
            entity.OpenTime = DateTime.Now.AddYears(-3).Ticks;
            entity.BackReaderDateTime = DateTime.Now.AddYears(-3); //设置为已经最近阅读，实际图书没有正式阅读
            // SetBookType needs entity.BookType to be non-null, and it needs a stored type row
            // whose name matches the mapped type name.
            if (entity.BookType_Id == 0) SetBookType(entity);
           // Chapters are added only after the book row is inserted, and they take entity.BookId
           // as it stands after that insert. entity.Chapters must not be null, because AddChapters
           // reads its Count.
           if (CurrentDAL.Add(entity)>0)
            {
                AddChapters(entity.BookId, entity.Chapters);
                // The result of this Update is not checked. Once the book row is inserted, Add
                // returns true.
                Update(entity);//添加章节成功后, 更新图书表的CurrentChapter_Id字段
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据图书名或作者名设置类型和类型ID，如果无法确定就设置为其它类型
        /// </summary>
        /// <param name="book"></param>
        public void SetBookType(Book book)
        {
            // The branches are tried top to bottom and the first match wins. Each pattern is a
            // character class, so it matches any single listed character anywhere in the name. For
            // example, "仙侠" contains 仙 from the first class and becomes "玄幻奇幻" before the 武侠 check
            // is reached.
            if (string.IsNullOrEmpty(book.BookType.TypeName)) 
            { 
                book.BookType.TypeName = "其它";  
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[玄幻仙修真异界陆奇]"))
            {
                book.BookType.TypeName = "玄幻奇幻";
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[惊悚悬疑恐怖灵异鬼推理侦探]"))
            {
                book.BookType.TypeName = "惊悚悬疑";
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[恐怖灵异惊悚悬疑鬼怪]"))
            {
                book.BookType.TypeName = "惊悚悬疑";
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[青春校园]") )
            {
                book.BookType.TypeName = "青春校园";
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[现代都市言情]"))
            {
                book.BookType.TypeName = "都市言情";
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[历史军事]"))
            {
                book.BookType.TypeName = "历史军事";
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[武侠]") )
            {
                book.BookType.TypeName = "武侠仙侠";
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[游戏竞技]") )
            {
                book.BookType.TypeName = "游戏竞技";
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[耽美同人]"))
            {
                book.BookType.TypeName = "耽美同人";
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[穿越架空]"))
            {
                book.BookType.TypeName = "穿越架空";
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(book.BookType.TypeName, "[文学经典名著]"))
            {
                book.BookType.TypeName = "文学经典";
            }
            else
            {
                book.BookType.TypeName = "其它";
            }
            // The mapped name is looked up in the book type table. If no row has that exact name,
            // FirstOrDefault gives null and reading BookTypeId throws.
            book.BookType = DbSession.BookTypeDAL.GetEntities(b => b.TypeName == book.BookType.TypeName).FirstOrDefault();
            book.BookType_Id = book.BookType.BookTypeId;
        }

        /// <summary>
        /// 删除图书，同时删除与之相关的章节表、书签表、高亮表、过滤词表
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override bool Delete(Book entity)
        {
            // A null book or a non-positive id deletes nothing and returns false.
            if (entity == null || entity.BookId <= 0) return false;
            // Chapter deletion has no catch, so an exception here stops the whole delete before
            // the book row is touched.
            DeleteChapters(entity.BookId);
            // Each of the three cleanups has its own try, so a failure is logged and the remaining
            // cleanups and the book delete still run.
            try
            {
                DbSession.BookmarkDAL.Delete(" BookId=" + entity.BookId.ToString());
            }
            catch (Exception ex)
            {
                TraceLog.WriteException("删除图书：清书签失败 BookId=" + entity.BookId.ToString(), ex);
            }
            try
            {
                DbSession.HighlightDAL.Delete(" BookId=" + entity.BookId.ToString());
            }
            catch (Exception ex)
            {
                TraceLog.WriteException("删除图书：清高亮失败 BookId=" + entity.BookId.ToString(), ex);
            }
            try
            {
                // The word filter table is filtered on Book_Id, while the other tables here use
                // BookId.
                DbSession.WordFilterDAL.Delete("Book_Id=" + entity.BookId.ToString());
            }
            catch (Exception ex)
            {
                TraceLog.WriteException("删除图书：清过滤词失败 BookId=" + entity.BookId.ToString(), ex);
            }

            // The result reflects only whether the book row itself was deleted.
            return CurrentDAL.Delete(entity) > 0;
        }

        /// <summary>
        /// 更新图书表，不更新章节表
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override bool Update(Book entity)
        {
            // CurrentChapter must be non-null and belong to this book; otherwise nothing is
            // written and the result is false.
            if (entity.BookId != entity.CurrentChapter.BookId) return false;
            entity.CurrentChapter_Id = entity.CurrentChapter.ChapterId;
            
            // The chapter must already exist in the chapter table, which is why Add inserts the
            // chapters before it calls Update.
            if (!chapterService.Exist(c => c.ChapterId == entity.CurrentChapter_Id)) return false;
           
            // BookType must be non-null. A type id of 0 triggers the same name-based mapping that
            // Add uses.
            entity.BookType_Id = entity.BookType.BookTypeId;
            if (entity.BookType_Id == 0) SetBookType(entity);
            return base.Update(entity);
        }
        /// <summary>
        /// 更新章节表全部数据，艺术打开图书、打开最近图书时调用
        /// </summary>
        /// <param name="id"></param>
        /// <param name="chapters"></param>
        /// <returns></returns>
        public bool UpdateChapters(long id, List<Chapter> chapters ) 
        {
            // A null or empty list returns false and leaves the stored chapters untouched.
            if (chapters == null || chapters.Count < 1) return false;
            foreach (var item in chapters) item.BookId = id;
            // Uses its own connection and a PetaPoco Database rather than the shared DbSession, so
            // the delete and all inserts share one transaction.
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    db.BeginTransaction();
                    try
                    {
                        // The table name comes from PocoData's mapping of Chapter. Every chapter
                        // row of the book is deleted before the new list is inserted one row at a
                        // time.
                        db.Execute("DELETE FROM " + PocoData.ForType(typeof(Chapter), db._defaultMapper).TableInfo.TableName + " WHERE BookId=@0", id);
                        for (int i = 0; i < chapters.Count; i++)
                            db.Insert(chapters[i]);
                        // The commit happens only after every insert succeeds.
                        db.CompleteTransaction();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any exception rolls back the delete and the inserts together. An error
                        // raised by the rollback itself is discarded so that the failure is still
                        // logged and false is returned.
                        try { db.AbortTransaction(); }
                        catch { }
                        TraceLog.WriteException("更新章节表失败（已整体回滚）BookId="+id.ToString(),ex);
                        return false;
                    }
                    
                }
            }
           
        }

        private bool DeleteChapters(long id)
        {
            // True only when at least one chapter row was deleted. Delete ignores this result, so
            // a book with no chapters is still removed.
            return DbSession.ChapterDAL.Delete(" BookId=" + id.ToString()) > 0;
        }

        /// <summary>
        /// 图书初始加载时添加章节
        /// </summary>
        /// <param name="chapters"></param>
        /// <returns></returns>
        public bool AddChapters(long bookId , List<Chapter> chapters)
        {
            // chapters must not be null. An empty list returns false without touching the
            // database.
            if (chapters.Count < 1)
            {
                return false;
            }
             foreach (var item in chapters)
             {
                 // Every chapter is stamped with the given book id before the bulk insert,
                 // whatever BookId it carried before.
                 item.BookId = bookId;
             }
            return DbSession.ChapterDAL.Add(chapters) > 0;
        }


        protected override void SetCurrentDAL()
        {
            // Runs from the base constructor and binds the book DAL for every inherited operation.
            CurrentDAL = DbSession.BookDAL;
        }
    }
}
