namespace Rendanix.Model;

/// <summary>
/// 忽略建表的实体标记
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class IgnoreTableAttribute : Attribute
{
}
