using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// VoiceItemDAL
    /// </summary>
    public class VoiceItemDAL : ABaseDAL<VoiceItem>, IVoiceItemDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public VoiceItemDAL()
        {
        }
    }
}
