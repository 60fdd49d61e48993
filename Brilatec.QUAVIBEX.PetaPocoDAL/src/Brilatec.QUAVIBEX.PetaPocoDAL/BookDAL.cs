/*
 * Data access for books that overrides the base reads so each Book comes back with its BookType
 * and current Chapter. The queries LEFT OUTER JOIN Books to BookTypes on BookType_Id and to
 * Chapters on CurrentChapter_Id, so books lacking either link still appear. The lambda overloads
 * filter, sort and page in memory as the base does. The SQL-string paging overload counts and
 * pages in SQLite with LIMIT and OFFSET. Inserts, updates, deletes and counts are inherited
 * unchanged.
 */
using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// 阅读书籍数据接口
    /// </summary>
    public class BookDAL : ABaseDAL<Book>, IBookDAL
    {

        /// <summary>
        /// PetaPoco's multi-POCO query splits each joined row among Book, BookType and Chapter and
        /// links the latter two to the Book. The lambda then filters in memory, and ToList runs
        /// before the connection closes.
        /// </summary>
        public override List<Book> GetEntities(Expression<System.Func<Book, bool>> whereLambda)
        {

            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select b.* ,bt.*,c.* FROM ");
                    sb.Append(" Books b LEFT OUTER JOIN BookTypes bt On b.BookType_Id=bt.BookTypeId ");
                    sb.Append(" LEFT OUTER JOIN Chapters c On b.CurrentChapter_Id=c.ChapterId ");
                    var query = db.Query<Book, BookType, Chapter>(sb.ToString()).AsQueryable();
                    return query.Where(whereLambda).ToList();
                }
            }
        }

        /// <summary>
        /// Uses the same joined query, then counts, sorts and pages in memory. total counts the
        /// filtered books before the page is cut, and pageIndex is 1-based.
        /// </summary>
        public override List<Book> GetPageEntities<S>(out int total, int pageSize, int pageIndex, Expression<System.Func<Book, bool>> whereLambda, Expression<System.Func<Book, S>> orderLambda, bool isAsc)
        {
            using (IDbConnection conn = Config.Connection)
            {
                using (Database db = new Database(conn))
                {
                    conn.Open();
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select b.* ,bt.*,c.* FROM ");
                    sb.Append(" Books b LEFT OUTER JOIN BookTypes bt On b.BookType_Id=bt.BookTypeId ");
                    sb.Append(" LEFT OUTER JOIN Chapters c On b.CurrentChapter_Id=c.ChapterId ");
                    var query = db.Query<Book, BookType, Chapter>(sb.ToString()).AsQueryable().Where(whereLambda);
                    total = query.Count();
                    if (isAsc)
                    {
                        query = query.OrderBy(orderLambda);
                    }
                    else
                    {
                        query = query.OrderByDescending(orderLambda);
                    }
                    return query.Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                }
            }
        }

        /// <summary>
        /// 获取分页实体集合（按类型整合书籍）
        /// </summary>
        /// <param name="total">总条数</param>
        /// <param name="pageSize">每页多少条</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="strWHERE">查询条件WHERE部分</param>
        /// <param name="strORDERBY">排序条件ORDER BY部分</param>
        /// <returns></returns>
        public override List<Book> GetPageEntities(out int total, int pageSize, int pageIndex, string strWHERE, string strORDERBY)
        {
            // Out-of-range inputs are normalized rather than rejected: pageSize 0 becomes 20 and
            // pageIndex -2 becomes 1.
            if (pageSize < 1) pageSize = 20;
            if (pageIndex < 1) pageIndex = 1;
            total = 0;
            List<Book> list = new List<Book>();

            using (IDbConnection conn = Config.Connection)
            {
                // The FROM, joins and WHERE are built once and reused by both the count and the
                // page query, so total and the page apply the same filter. strWHERE may use the
                // aliases b, bt and c.
                var join = new StringBuilder();
                join.Append(" FROM Books b LEFT OUTER JOIN BookTypes bt ON b.BookType_Id=bt.BookTypeId ");
                join.Append(" LEFT OUTER JOIN Chapters c ON b.CurrentChapter_Id=c.ChapterId ");
                if (!string.IsNullOrEmpty(strWHERE)) join.Append(" WHERE " + strWHERE);
                using (var db = new Database(conn))
                {
                    conn.Open();
                    // The count is read as long and clamped to int.MaxValue so a huge count cannot
                    // overflow the int total.
                    var countObj = db.ExecuteScalar<long>("SELECT COUNT(*)" + join.ToString());
                    total = countObj > int.MaxValue ? int.MaxValue : (int)countObj;
                    var sb = new StringBuilder();
                    sb.Append("select b.* ,bt.*,c.* ");
                    sb.Append(join);
                    if (!string.IsNullOrEmpty(strORDERBY)) sb.Append(" ORDER BY " + strORDERBY);
                    // Paging runs in SQLite after ORDER BY. With pageSize 20 and pageIndex 3 this
                    // gives LIMIT 20 OFFSET 40, which returns rows 41 to 60.
                    sb.AppendFormat(" LIMIT {0} OFFSET {1}", pageSize, (pageIndex - 1) * pageSize);
                    list = db.Query<Book, BookType, Chapter>(sb.ToString()).ToList();
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a Book from one joined SQLiteDataReader row, reading columns by name. It writes
        /// into book.BookType and book.CurrentChapter, so new Book() must already create them.
        /// Convert throws on DBNull in any numeric, date or boolean column, such as the NULLs a
        /// left join yields when nothing matches.
        /// </summary>
        private Book GetBook(SQLiteDataReader reader)
        {
            Book book = new Book();
            book.BookId = Convert.ToInt64(reader["BookId"]);
            book.OpenTime = Convert.ToInt64(reader["OpenTime"]);
            book.CursorLocation = Convert.ToInt32(reader["CursorLocation"]);
            book.BookPathOrBookUrl = reader["BookPathOrBookUrl"].ToString();
            book.BookName = reader["BookName"].ToString();
            book.SpiderName = reader["SpiderName"].ToString();
            book.BackReaderDateTime = Convert.ToDateTime(reader["BackReaderDateTime"]);
            book.IsLocalBook = Convert.ToBoolean(reader["IsLocalBook"]);
            book.BookType.BookTypeId = Convert.ToInt64(reader["BookTypeId"]);
            book.BookType.TypeName = reader["TypeName"].ToString();
            book.CurrentChapter.ChapterId = Convert.ToInt64(reader["ChapterId"]);
            book.CurrentChapter.ChapterName = reader["ChapterName"].ToString();
            book.CurrentChapter.ChapterUrl = reader["ChapterUrl"].ToString();
            book.CurrentChapter.ChapterIndex = Convert.ToInt32(reader["ChapterIndex"]);
            book.CurrentChapter.ChapterPage = Convert.ToInt32(reader["ChapterPage"]);
            book.CurrentChapter.CursorStart = Convert.ToInt32(reader["CursorStart"]);
            book.CurrentChapter.CursorEnd = Convert.ToInt32(reader["CursorEnd"]);

            // Copies the nested ids back to the foreign-key fields and sets the chapter's BookId,
            // so the flat and nested values agree.
            book.CurrentChapter_Id = book.CurrentChapter.ChapterId;
            book.CurrentChapter.BookId = book.BookId;
            book.BookType_Id = book.BookType.BookTypeId;
            return book;
        }
    }
}
