/*
 * Stores an album together with where playback last stopped: page index, item index within the
 * page, progress, play time and the last played item's id. PageIndex starts at 1 in the
 * constructor. The VoiceItem, Description and Tag members are [Ignore]d. Copy is shallow, so the
 * copy and the original share the same VoiceItem and Tag objects.
 */
using PetaPoco;
using System;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 专辑
    /// </summary>
    [TableName("Specials")]
    [PrimaryKey("Id")]
    public class Special : IEntity
    {
        public Special()
        {
            PageIndex = 1;
        }
        public long Id { get; set; }

        public string Name { get; set; }

        public string SpecialId { get; set; }

        public string Url { get; set; }

        public string Author { get; set; }

        public string SpiderName { get; set; }

        /// <summary>
        /// 播放次数
        /// </summary>
        public string PlayCount { get; set; }

        /// <summary>
        /// 最后播放的页码
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 最后播放节目Index
        /// </summary>
        public int CurrentIndex { get; set; }

        /// <summary>
        /// 最后播放节目总数
        /// </summary>
        public int Total { get; set; }

        public int PageSize { get; set; }

        /// <summary>
        /// 专辑最后播放时间
        /// </summary>
        public long PlayTime { get; set; }

        /// <summary>
        /// 最后一签播放Id
        /// </summary>
        public long VoiceId { get; set; }

        [Ignore]
        public virtual VoiceItem VoiceItem { get; set; }

        /// <summary>
        /// 上次单词播放进度
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// 源类型
        /// </summary>
        public Int16 Source { get; set; }

        /// <summary>
        /// 是否倒序播放
        /// </summary>
        public bool IsReverseSort { get; set; }

        [Ignore]
        public string Description { get; set; }

        [Ignore]
        public object Tag { get; set; }

        /// <summary>
        /// MemberwiseClone copies value members and references one level deep; changing the copy's
        /// VoiceItem fields also changes the original's.
        /// </summary>
        public Special Copy()
        {
            return this.MemberwiseClone() as Special;
        }
    }
}
