namespace Rendanix.Model;

/// <summary>
/// 分页结果
/// </summary>
/// <typeparam name="T">数据项类型</typeparam>
public class PagedList<T>
{
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="items">当前页数据</param>
    /// <param name="total">总条数</param>
    /// <param name="page">页码</param>
    /// <param name="size">每页条数</param>
    public PagedList(IEnumerable<T> items, int total, int page, int size)
    {
        Items = items?.ToList() ?? new List<T>();
        Total = total;
        Page = page;
        Size = size;
    }

    /// <summary>
    /// 当前页数据
    /// </summary>
    public List<T> Items { get; }

    /// <summary>
    /// 总条数
    /// </summary>
    public int Total { get; }

    /// <summary>
    /// 页码
    /// </summary>
    public int Page { get; }

    /// <summary>
    /// 每页条数
    /// </summary>
    public int Size { get; }
}
