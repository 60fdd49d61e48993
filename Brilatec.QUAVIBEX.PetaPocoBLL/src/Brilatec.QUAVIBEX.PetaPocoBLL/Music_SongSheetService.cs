/*
 * Service for Music_SongSheet rows; it adds nothing to ABaseService and just selects the session's
 * Music_SongSheetDAL as its data access.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.PetaPocoDAL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class Music_SongSheetService : ABaseService<Music_SongSheet>, IMusic_SongSheetService
    {

        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.Music_SongSheetDAL;
        }
    }
}
