using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// SongSheetDAL
    /// </summary>
    public class SongSheetDAL : ABaseDAL<SongSheet>, ISongSheetDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SongSheetDAL()
        {
        }
    }
}
