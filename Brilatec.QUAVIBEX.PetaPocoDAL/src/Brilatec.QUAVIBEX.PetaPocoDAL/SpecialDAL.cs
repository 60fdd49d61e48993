using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// SpecialDAL
    /// </summary>
    public class SpecialDAL : ABaseDAL<Special>, ISpecialDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SpecialDAL()
        {
        }
    }
}
