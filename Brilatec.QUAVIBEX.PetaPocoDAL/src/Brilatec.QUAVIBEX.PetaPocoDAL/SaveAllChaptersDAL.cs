using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// SaveAllChaptersDAL
    /// </summary>
    public class SaveAllChaptersDAL : ABaseDAL<SaveAllChapters>, ISaveAllChaptersDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SaveAllChaptersDAL()
        {
        }
    }
}
