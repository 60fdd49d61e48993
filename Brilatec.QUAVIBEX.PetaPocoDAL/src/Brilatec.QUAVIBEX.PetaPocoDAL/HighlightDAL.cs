using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// HighlightDAL
    /// </summary>
    public class HighlightDAL : ABaseDAL<Highlight>, IHighlightDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public HighlightDAL()
        {
        }
    }
}
