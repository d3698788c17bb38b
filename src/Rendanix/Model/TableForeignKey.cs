namespace Rendanix.Model;

/// <summary>
/// 表外键信息（按值比较）
/// </summary>
public record TableForeignKey
{
    /// <summary>
    /// 表名
    /// </summary>
    public string TableName { get; set; }

    /// <summary>
    /// 列名
    /// </summary>
    public string ColumnName { get; set; }

    /// <summary>
    /// 引用表名
    /// </summary>
    public string ForeignTableName { get; set; }

    /// <summary>
    /// 引用列名
    /// </summary>
    public string ForeignColumnName { get; set; }

    /// <summary>
    /// 更新规则
    /// </summary>
    public ForeignKeyRule UpdateRule { get; set; }

    /// <summary>
    /// 删除规则
    /// </summary>
    public ForeignKeyRule DeleteRule { get; set; }

    /// <summary>
    /// 是否校验已有数据
    /// </summary>
    public bool IsCheck { get; set; }

    /// <summary>
    /// 是否对复制生效
    /// </summary>
    public bool IsReplication { get; set; }

    /// <summary>
    /// 约束名
    /// </summary>
    public string ConstraintName => $"FK_{TableName}_{ColumnName}";
}
