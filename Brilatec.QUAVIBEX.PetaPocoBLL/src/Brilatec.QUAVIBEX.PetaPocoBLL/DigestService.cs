/*
 * Digest service with no logic of its own; SetCurrentDAL points the inherited ABaseService
 * operations at DigestDAL.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.PetaPocoDAL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class DigestService : ABaseService<Digest>, IDigestService
    {

        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.DigestDAL;
        }
    }
}
