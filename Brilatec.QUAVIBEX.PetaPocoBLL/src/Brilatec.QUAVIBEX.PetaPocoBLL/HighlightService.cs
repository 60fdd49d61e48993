/*
 * Highlight service that only wires DbSession.HighlightDAL in as CurrentDAL, so every data call
 * goes through ABaseService.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.PetaPocoDAL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class HighlightService : ABaseService<Highlight>, IHighlightService
    {
        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.HighlightDAL;
        }
    }
}
