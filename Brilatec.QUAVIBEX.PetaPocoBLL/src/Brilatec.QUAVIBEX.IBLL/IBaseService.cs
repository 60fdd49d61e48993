/*
 * Base business-layer contract for an entity class; it exposes only deleting a batch of rows by
 * their ids.
 */
using System.Collections.Generic;

namespace Brilatec.QUAVIBEX.IBLL
{
    /// <summary>
    /// 业务逻辑基础接口
    /// </summary>
    public interface IBaseService<T> where T : class, new()
    {
        bool DeleteListByIds(List<int> idList);
    }
}
