/*
 * Book-source rows get all their data access from the inherited generic operations.
 */
using PetaPoco;
using Brilatec.QUAVIBEX.Model;
using Brilatec.QUAVIBEX.IDAL;

namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    public class BookSourceDAL : ABaseDAL<BookSource>, IBookSourceDAL
    {
    }
}
