/*
 * Defines a song, a song sheet and the join record linking them many-to-many, stored in Musics,
 * SongSheets and Music_SongSheets. The collections of join rows on Music and SongSheet are
 * [Ignore]d. Only Music_SongSheet rows, holding MusicId and SongSheetId, are stored, so the caller
 * must fill the collections. VoiceItem inherits from Music, so its columns include all of these.
 */
using PetaPoco;
using System.Collections.Generic;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 歌曲
    /// </summary>
    [TableName("Musics")]
    [PrimaryKey("Id")]
    public class Music : IEntity
    {
        /// <summary>
        /// Music_SongSheet does not override Equals or GetHashCode, so this HashSet compares by
        /// reference. Two separate objects with the same MusicId and SongSheetId both stay in the
        /// set.
        /// </summary>
        public Music()
        {
            Music_SongSheets = new HashSet<Music_SongSheet>();
        }


        public long Id { get; set; }

        /// <summary>
        /// 歌曲Hash
        /// </summary>
        public string Hash { get; set; }
        /// <summary>
        /// 歌词
        /// </summary>
        public string Lrc { get; set; }

        /// <summary>
        /// 歌曲URL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 歌曲名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 歌曲文件路径
        /// </summary>
        public string PlayUrl { get; set; }

        /// <summary>
        /// 搜刮窗口名称
        /// </summary>
        public string SpiderName { get; set; }

        /// <summary>
        /// 播放时间
        /// </summary>
        public long PlayTime { get; set; }

        /// <summary>
        /// 歌手
        /// </summary>
        public string Singer { get; set; }

        /// <summary>
        /// 主播昵称
        /// </summary>
        public string Remark { get; set; }
        
        public int PlayCount { get; set; }

        [Ignore]
        public virtual ICollection<Music_SongSheet> Music_SongSheets { get; set; }
    }


    /// <summary>
    /// 音乐播放列表
    /// </summary>
    [TableName("Music_SongSheets")]
    [PrimaryKey("Id")]
    public class Music_SongSheet:IEntity
    {
        /// <summary>
        /// Join row: Id is its own key, and MusicId and SongSheetId are the stored links; the two
        /// navigation properties below are not filled by PetaPoco.
        /// </summary>
        public long Id { get; set; }
        public long MusicId { get; set; }
        public long SongSheetId { get; set; }

        [Ignore]
        public virtual Music Music { get; set; }

        [Ignore]
        public virtual SongSheet SongSheet { get; set; }
    }

    /// <summary>
    /// 歌单
    /// </summary>
    [TableName("SongSheets")]
    [PrimaryKey("Id")]
    public class SongSheet : IEntity
    {
        public SongSheet()
        {
            Music_SongSheets = new HashSet<Music_SongSheet>();
        }
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 是否用户添加
        /// </summary>
        public bool IsUserAdd { get; set; }

        /// <summary>
        /// 所属类型
        /// </summary>
        public int QUAVIBEXTypeId { get; set; }

        [Ignore]
        public virtual ICollection<Music_SongSheet> Music_SongSheets { get; set; }
    }
}
