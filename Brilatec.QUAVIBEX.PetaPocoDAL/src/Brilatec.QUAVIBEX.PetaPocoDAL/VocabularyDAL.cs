using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// VocabularyDAL
    /// </summary>
    public class VocabularyDAL : ABaseDAL<Vocabulary>, IVocabularyDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public VocabularyDAL()
        {
        }
    }
}
