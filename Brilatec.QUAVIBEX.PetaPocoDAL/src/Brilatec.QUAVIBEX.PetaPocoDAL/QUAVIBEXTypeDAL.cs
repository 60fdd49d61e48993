using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// QUAVIBEXTypeDAL
    /// </summary>
    public class QUAVIBEXTypeDAL : ABaseDAL<QUAVIBEXType>, IQUAVIBEXTypeDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public QUAVIBEXTypeDAL()
        {
        }
    }
}
