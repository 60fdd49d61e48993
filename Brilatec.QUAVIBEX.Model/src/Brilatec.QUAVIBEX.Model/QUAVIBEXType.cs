/*
 * A named category stored in QUAVIBEXTypes with an int key, which SongSheet and NewsItem reference
 * through their int QUAVIBEXTypeId.
 */
using PetaPoco;
using System;

namespace Brilatec.QUAVIBEX.Model
{
    [TableName("QUAVIBEXTypes")]
    [PrimaryKey("Id")]
    public class QUAVIBEXType:IEntity
    {
        public int Id { get; set; }

        public string TypeName { get; set; }

        /// <summary>
        /// 源,最近播放1,最近收听2
        /// </summary>
        public Int16 Source { get; set; }
    }
}
