/*
 * Bookmark rows get all their data access from the inherited generic operations.
 */
using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;
using System.Linq.Expressions;

namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    public class BookmarkDAL : ABaseDAL<Bookmark>, IBookmarkDAL
    {
    }
}
