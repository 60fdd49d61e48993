/*
 * An audio item that inherits every Music column but is stored in the VoiceItems table instead of
 * Musics. It adds a resume position (page index, item index, progress), a paid flag, a creation
 * time held as a string, and SpecialId linking it to its album. The base constructor still runs,
 * so the inherited Music_SongSheets set starts empty.
 */
using PetaPoco;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 音频条目
    /// </summary>
    [TableName("VoiceItems")]//为保持兼容性,不用MusicItems;
    [PrimaryKey("Id")]
    public class VoiceItem : Music
    {

        /// <summary>
        /// 此条目是当前专辑最后收听页码
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 此条目是当前专辑最后收听目录Id
        /// </summary>
        public int CurrentIndex { get; set; }

        /// <summary>
        /// 进度
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// 是否需要付费
        /// </summary>
        public bool IsPaid { get; set; }

        public string CreateTime { get; set; }

        /// <summary>
        /// A long matching Special.Id; the Special navigation property below is not filled by
        /// PetaPoco.
        /// </summary>
        public long SpecialId { get; set; }

        [Ignore]
        public virtual Special Special { get; set; }

        [Ignore]
        public string Text { get; set; }
    }
}
