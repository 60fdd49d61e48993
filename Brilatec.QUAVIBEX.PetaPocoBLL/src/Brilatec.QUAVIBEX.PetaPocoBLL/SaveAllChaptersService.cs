/*
 * SaveAllChapters service that contributes only the DAL binding; every query and write is the
 * inherited ABaseService behavior over SaveAllChaptersDAL.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.PetaPocoDAL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class SaveAllChaptersService : ABaseService<SaveAllChapters>, ISaveAllChaptersService
    {

        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.SaveAllChaptersDAL;
        }
    }
}
