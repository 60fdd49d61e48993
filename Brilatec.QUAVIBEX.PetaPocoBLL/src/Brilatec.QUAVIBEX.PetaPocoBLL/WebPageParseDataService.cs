/*
 * WebPageParseData service that binds inherited ABaseService persistence to the session's
 * WebPageParseDataDAL, with no overrides or extra queries.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.PetaPocoDAL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class WebPageParseDataService : ABaseService<WebPageParseData>, IWebPageParseDataService
    {
        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.WebPageParseDataDAL;
        }
    }
}
