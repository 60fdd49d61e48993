/*
 * QUAVIBEXType service: the base class's data operations, bound to the session's QUAVIBEXTypeDAL
 * and nothing else.
 */
using Brilatec.QUAVIBEX.IBLL;
using Brilatec.QUAVIBEX.Model;
namespace Brilatec.QUAVIBEX.PetaPocoBLL
{
    public partial class QUAVIBEXTypeService : ABaseService<QUAVIBEXType>, IQUAVIBEXTypeService
    {
        protected override void SetCurrentDAL()
        {
            this.CurrentDAL = this.DbSession.QUAVIBEXTypeDAL;
        }
    }
}
