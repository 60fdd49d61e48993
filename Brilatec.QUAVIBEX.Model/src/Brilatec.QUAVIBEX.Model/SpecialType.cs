/*
 * Defines album categories and the join table linking albums to them by id. In the join row,
 * SpecialId is a long that matches Special.Id, not the string Special.SpecialId. The navigation
 * properties are not filled by PetaPoco.
 */
using PetaPoco;
using System;

namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 专辑类型
    /// </summary>
    [TableName("SpecialTypes")]
    [PrimaryKey("Id")]
    public class SpecialType : IEntity
    {
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 源,最近播放1,最近收听2
        /// </summary>
        public Int16 Source { get; set; }
    }

    /// <summary>
    /// 专辑分类关联表
    /// </summary>
     [TableName("Special_SpecialTypes")]
    [PrimaryKey("Id")]
    public class Special_SpecialType:IEntity
    {
        public long Id { get; set; }

        public long SpecialId { get; set; }

        public long SpecialTypeId { get; set; }

        [Ignore]
        public virtual Special Special { get; set; }

        [Ignore]
        public virtual SpecialType SpecialType { get; set; }
    }
}
