namespace Rendanix.Model.Request;

/// <summary>
/// 分页请求参数
/// </summary>
public class PageRequest
{
    /// <summary>
    /// 页码（从1开始）
    /// </summary>
    public int Page { get; set; } = 1;

    /// <summary>
    /// 每页条数
    /// </summary>
    public int Size { get; set; } = 20;

    /// <summary>
    /// 排序字段
    /// </summary>
    public string Field { get; set; }

    /// <summary>
    /// 排序方向
    /// </summary>
    public string Order { get; set; }

    /// <summary>
    /// 表示降序的排序方向值
    /// </summary>
    public string DescStr { get; set; } = "descending";
}
