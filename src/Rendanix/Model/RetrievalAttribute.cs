namespace Rendanix.Model;

/// <summary>
/// 检索码属性标记：由指定字段的拼音生成检索码
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class RetrievalAttribute : Attribute
{
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="field">拼音来源字段</param>
    /// <param name="format">检索码格式</param>
    public RetrievalAttribute(string field, RetrievalFormat format = RetrievalFormat.All)
    {
        Field = field;
        Format = format;
    }

    /// <summary>
    /// 拼音来源字段
    /// </summary>
    public string Field { get; }

    /// <summary>
    /// 检索码格式
    /// </summary>
    public RetrievalFormat Format { get; }
}
