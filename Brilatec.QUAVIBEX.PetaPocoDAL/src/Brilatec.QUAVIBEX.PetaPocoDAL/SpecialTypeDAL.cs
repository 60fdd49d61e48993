using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// SpecialTypeDAL
    /// </summary>
    public class SpecialTypeDAL : ABaseDAL<SpecialType>, ISpecialTypeDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SpecialTypeDAL()
        {
        }
    }
}
