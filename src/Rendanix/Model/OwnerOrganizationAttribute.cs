namespace Rendanix.Model;

/// <summary>
/// 所属机构属性标记，用于机构数据范围过滤
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class OwnerOrganizationAttribute : Attribute
{
}
