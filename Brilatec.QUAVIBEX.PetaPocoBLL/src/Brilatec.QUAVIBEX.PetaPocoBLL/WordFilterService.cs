/*
 * WordFilter service: ABaseService data operations running against the session's WordFilterDAL,
 * nothing added.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class WordFilterService : ABaseService<WordFilter>, IWordFilterService
    {
        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.WordFilterDAL;
        }
    }
}
