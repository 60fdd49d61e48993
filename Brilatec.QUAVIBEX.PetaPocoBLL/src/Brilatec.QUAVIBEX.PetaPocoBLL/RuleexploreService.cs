/*
 * Ruleexplore service with no extra members; ABaseService supplies the operations and
 * SetCurrentDAL supplies the session's RuleexploreDAL.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.PetaPocoDAL;
using Brilatec.QUAVIBEX.Model;

namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class RuleexploreService : ABaseService<Ruleexplore>, IRuleexploreService
    {
        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.RuleexploreDAL;
        }
    }
}
