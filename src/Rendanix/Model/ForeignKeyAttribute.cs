namespace Rendanix.Model;

/// <summary>
/// 外键属性标记
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ForeignKeyAttribute : Attribute
{
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="tableName">引用表名</param>
    /// <param name="columnName">引用列名</param>
    public ForeignKeyAttribute(string tableName, string columnName = "Id")
    {
        TableName = tableName;
        ColumnName = columnName;
    }

    /// <summary>
    /// 引用表名
    /// </summary>
    public string TableName { get; }

    /// <summary>
    /// 引用列名
    /// </summary>
    public string ColumnName { get; }

    /// <summary>
    /// 更新规则
    /// </summary>
    public ForeignKeyRule Update { get; set; }

    /// <summary>
    /// 删除规则
    /// </summary>
    public ForeignKeyRule Delete { get; set; }

    /// <summary>
    /// 是否校验已有数据
    /// </summary>
    public bool IsCheck { get; set; }

    /// <summary>
    /// 是否对复制生效
    /// </summary>
    public bool IsReplication { get; set; }
}
