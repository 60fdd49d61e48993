/*
 * Rulesearch entities go through the generic ABaseService operations, which SetCurrentDAL directs
 * at DbSession.RulesearchDAL.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.PetaPocoDAL;
using Brilatec.QUAVIBEX.Model;

namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class RulesearchService : ABaseService<Rulesearch>, IRulesearchService
    {
        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.RulesearchDAL;
        }
    }
}
