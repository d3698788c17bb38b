namespace Rendanix.Model;

/// <summary>
/// 排序字段，在排序表达式中构造，如 x => new OrderByField(x.Name, OrderByType.Desc)
/// </summary>
public class OrderByField
{
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="field">排序字段</param>
    /// <param name="type">排序方向</param>
    public OrderByField(object field, OrderByType type = OrderByType.Asc)
    {
        Field = field;
        Type = type;
    }

    /// <summary>
    /// 排序字段
    /// </summary>
    public object Field { get; }

    /// <summary>
    /// 排序方向
    /// </summary>
    public OrderByType Type { get; }
}
