namespace Rendanix.Model.Logs;

/// <summary>
/// 写入差异日志请求
/// </summary>
public class WriteDiffLogRequest
{
    /// <summary>
    /// 操作后数据
    /// </summary>
    public string AfterData { get; set; }

    /// <summary>
    /// 操作前数据
    /// </summary>
    public string BeforeData { get; set; }

    /// <summary>
    /// 业务数据
    /// </summary>
    public string BusinessData { get; set; }

    /// <summary>
    /// 差异操作类型
    /// </summary>
    public string DiffType { get; set; }

    /// <summary>
    /// Sql语句
    /// </summary>
    public string Sql { get; set; }

    /// <summary>
    /// Sql参数
    /// </summary>
    public string Parameters { get; set; }

    /// <summary>
    /// 耗时（毫秒）
    /// </summary>
    public long Elapsed { get; set; }
}
