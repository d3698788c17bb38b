namespace Rendanix.Model;

/// <summary>
/// 所属用户属性标记，用于本人数据范围过滤
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class OwnerUserAttribute : Attribute
{
}
