namespace Rendanix.Model;

/// <summary>
/// 排序方向
/// </summary>
public enum OrderByType
{
    /// <summary>
    /// 升序
    /// </summary>
    Asc = 0,

    /// <summary>
    /// 降序
    /// </summary>
    Desc = 1
}
