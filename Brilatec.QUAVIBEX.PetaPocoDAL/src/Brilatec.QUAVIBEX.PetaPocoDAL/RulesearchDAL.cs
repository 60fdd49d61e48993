using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// RulesearchDAL
    /// </summary>
    public class RulesearchDAL : ABaseDAL<Rulesearch>, IRulesearchDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public RulesearchDAL()
        {
        }
    }
}
