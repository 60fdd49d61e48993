/*
 * Adds chapter lookups by book to the generic base. Both lookups use parameterized Fetch queries
 * that return fully built lists ordered by ChapterId.
 */
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;
using System.Collections.Generic;
namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// 内容集合数据
    /// </summary>
    public class ChapterDAL : ABaseDAL<Chapter>, IChapterDAL
    {
        public List<Chapter> GetByBookId(long bookId)
        {
            using (var conn = Config.Connection)
            {
                using (var db = new PetaPoco.Database(conn))
                {
                    conn.Open();
                    return db.Fetch<Chapter>("SELECT * FROM Chapters WHERE BookId=@0 ORDER BY ChapterId", bookId);
                }
            }
        }

        public List<Chapter> GetByBookPage(long bookId, int chapterPage)
        {
            using (var conn = Config.Connection)
            {
                using (var db = new PetaPoco.Database(conn))
                {
                    conn.Open();
                    return db.Fetch<Chapter>("SELECT * FROM Chapters WHERE BookId=@0 AND ChapterPage=@1 ORDER BY ChapterId", bookId, chapterPage);
                }
            }
        }
    }
}
