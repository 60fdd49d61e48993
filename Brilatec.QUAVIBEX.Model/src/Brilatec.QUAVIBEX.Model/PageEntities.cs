/*
 * Holds one page of results in Items alongside a Total count. Items starts as an empty list, and
 * Total is set by the caller independently of Items.Count.
 */
using System.Collections.Generic;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 分页对象容器
    /// </summary>
    /// <typeparam name="T">页对象</typeparam>
    public sealed class PageEntities<T>
    {
        public List<T> Items { get; set; }
        public int Total { get; set; }

        public PageEntities()
        {
            Items = new List<T>();
        }
    }
}
