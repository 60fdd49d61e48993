using PetaPoco;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 资讯条目
    /// </summary>
    [TableName("NewsItems")]
    [PrimaryKey("Id")]
    public class NewsItem : IEntity
    {
        /// <summary>
        /// Id is int here, while most entities use long.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 图文Url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 爬虫名称
        /// </summary>
        public string SpiderName { get; set; }

        /// <summary>
        /// 浏览途数
        /// </summary>
        public long BrowserTimes { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public int QUAVIBEXTypeId { get; set; }
    }
}
