using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;


namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// WebPageParseDataDAL
    /// </summary>
    public class WebPageParseDataDAL : ABaseDAL<WebPageParseData>, IWebPageParseDataDAL
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public WebPageParseDataDAL()
        {
        }
    }
}
