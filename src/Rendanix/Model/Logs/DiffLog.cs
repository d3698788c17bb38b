using SqlSugar;

namespace Rendanix.Model.Logs;

/// <summary>
/// 差异日志
/// </summary>
[SugarTable("sys_log_diff")]
[LogTable]
public class DiffLog : IDataEntity
{
    /// <summary>
    /// 主键Id
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public long Id { get; set; }

    /// <summary>
    /// 操作后数据
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string AfterData { get; set; }

    /// <summary>
    /// 操作前数据
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string BeforeData { get; set; }

    /// <summary>
    /// 业务数据
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string BusinessData { get; set; }

    /// <summary>
    /// 差异操作类型
    /// </summary>
    [SugarColumn(Length = 32, IsNullable = true)]
    public string DiffType { get; set; }

    /// <summary>
    /// Sql语句
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Sql { get; set; }

    /// <summary>
    /// Sql参数
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Parameters { get; set; }

    /// <summary>
    /// 耗时（毫秒）
    /// </summary>
    public long Elapsed { get; set; }
}
