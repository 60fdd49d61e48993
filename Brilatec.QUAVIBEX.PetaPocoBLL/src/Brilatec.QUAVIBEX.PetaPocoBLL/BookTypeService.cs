/*
 * Book type service that inherits every operation from the base and binds only the book type DAL.
 */
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.Model;

namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public class BookTypeService : ABaseService<BookType>, IBookTypeService
    {
        protected override void SetCurrentDAL()
        {
            CurrentDAL = DbSession.BookTypeDAL;
        }
    }
}
