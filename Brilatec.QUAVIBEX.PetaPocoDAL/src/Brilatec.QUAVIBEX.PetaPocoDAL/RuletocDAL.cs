using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// RuletocDAL
    /// </summary>
    public class RuletocDAL : ABaseDAL<Ruletoc>, IRuletocDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public RuletocDAL()
        {
        }
    }
}
