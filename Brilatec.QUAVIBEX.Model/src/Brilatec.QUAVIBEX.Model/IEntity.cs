namespace Brilatec.QUAVIBEX.Model
{
    /// <summary>
    /// 数据库实体
    /// </summary>
    public interface IEntity
    {
    }
}
