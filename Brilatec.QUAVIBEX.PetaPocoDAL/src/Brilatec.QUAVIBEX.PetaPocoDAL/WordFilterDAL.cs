using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// WordFilterDAL
    /// </summary>
    public class WordFilterDAL : ABaseDAL<WordFilter>, IWordFilterDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public WordFilterDAL()
        {
        }
    }
}
