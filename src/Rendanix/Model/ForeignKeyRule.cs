namespace Rendanix.Model;

/// <summary>
/// 外键更新/删除规则
/// </summary>
public enum ForeignKeyRule
{
    /// <summary>
    /// 不指定（使用数据库默认）
    /// </summary>
    None = 0,

    /// <summary>
    /// 级联
    /// </summary>
    Cascade = 1,

    /// <summary>
    /// 置空
    /// </summary>
    SetNull = 2,

    /// <summary>
    /// 置默认值
    /// </summary>
    SetDefault = 3,

    /// <summary>
    /// 不做处理
    /// </summary>
    NoAction = 4
}
