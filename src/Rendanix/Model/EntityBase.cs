using SqlSugar;

namespace Rendanix.Model;

/// <summary>
/// 实体基类
/// </summary>
public abstract class EntityBase : IDataEntity
{
    /// <summary>
    /// 主键Id
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public long Id { get; set; }
}
