namespace Rendanix.Model;

/// <summary>
/// 不参与数据完整性计算的属性标记
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class OrderIgnoreAttribute : Attribute
{
}
