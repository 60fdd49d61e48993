using PetaPoco;
using Brilatec.QUAVIBEX.IDAL;
using Brilatec.QUAVIBEX.Model;

namespace Brilatec.QUAVIBEX.PetaPocoDAL
{
    /// <summary>
    /// 优质代理IP
    /// </summary>
    public class ProxyDAL : ABaseDAL<Proxy>, IProxyDAL
    {
    }
}
