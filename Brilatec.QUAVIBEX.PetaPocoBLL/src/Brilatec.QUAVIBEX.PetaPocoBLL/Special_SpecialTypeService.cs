/*
 * Service for Special_SpecialType rows, adding nothing beyond binding the inherited ABaseService
 * operations to Special_SpecialTypeDAL from the session.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.PetaPocoDAL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class Special_SpecialTypeService : ABaseService<Special_SpecialType>, ISpecial_SpecialTypeService
    {

        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.Special_SpecialTypeDAL;
        }
    }
}
