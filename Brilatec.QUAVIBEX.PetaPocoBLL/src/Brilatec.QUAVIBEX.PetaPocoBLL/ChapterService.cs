/*
 * Fetches chapters for a book, optionally narrowed to one ChapterPage. It uses ChapterDAL's own
 * queries when CurrentDAL is a ChapterDAL and the base expression filter otherwise, and each Async
 * variant just runs its synchronous twin via Task.Run.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.PetaPocoDAL;
using Brilatec.QUAVIBEX.Model;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class ChapterService : ABaseService<Chapter>, IChapterService
    {
		public List<Chapter> GetByBook(long bookId)
		{
			// The as-cast gives null for any other DAL type, which sends the call to the generic
			// GetEntities filter below.
			var dal = CurrentDAL as ChapterDAL;
			if (dal != null)
				return dal.GetByBookId(bookId);

			return GetEntities(c => c.BookId == bookId);
		}
		public Task<List<Chapter>> GetByBookAsync(long bookId)
		{
			return Task.Run(() => GetByBook(bookId));
		}
		public List<Chapter> GetByBookPage(long bookId,int chapterPage)
		{
			var dal = CurrentDAL as ChapterDAL;
			if (dal != null)
				return dal.GetByBookPage(bookId,chapterPage);

			return GetEntities(c=>c.BookId==bookId && c.ChapterPage==chapterPage);
		}
		public Task<List<Chapter>> GetByBookPageAsync(long bookId, int chapterPage)
		{
			return Task.Run(() => GetByBookPage(bookId,chapterPage));
		}

        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.ChapterDAL;
        }
    }
}
