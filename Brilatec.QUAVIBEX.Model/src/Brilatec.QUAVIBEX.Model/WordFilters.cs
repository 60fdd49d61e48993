using System;
using PetaPoco;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 图书高亮
    /// </summary>
    [Serializable]
    [TableName("Highlights")]
    [PrimaryKey("Id")]
    public class Highlight : IEntity
    {
        /// <summary>
        /// StartOffset and Length mark the highlighted span inside the chapter page. For example,
        /// StartOffset 10 with Length 5 covers characters 10 to 14.
        /// </summary>
        public Highlight()
        {
        }

        public long Id { get; set; }

        /// <summary>
        /// 书ID
        /// </summary>
        public long BookId { get; set; }

        /// <summary>
        /// 章节分页
        /// </summary>
        public int ChapterPage { get; set; }

        /// <summary>
        /// 章节INdex
        /// </summary>
        public int ChapterIndex { get; set; }

        /// <summary>
        /// 章节名称
        /// </summary>
        public string ChapterName { get; set; }

        /// <summary>
        /// 高亮开始位置
        /// </summary>
        public int StartOffset { get; set; }

        /// <summary>
        /// 文本长度
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// 文本
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// Nullable, so rows stored without a time read back as null.
        /// </summary>
        public DateTime? CreatedTime { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// 内容过滤器
    /// </summary>
    [Serializable]
    [TableName("WordFilters")]
    [PrimaryKey("Id")]
    public class WordFilter : IEntity
    {
        public long Id { set; get; }

        /// <summary>
        /// Links a filter to its Book. Book.Filters is [Ignore], so filters are not loaded with a
        /// book and must be queried by this column.
        /// </summary>
        public long Book_Id { get; set; }

        public string FilterText { get; set; }

        public override string ToString()
        {
            return FilterText;
        }
    }
}
