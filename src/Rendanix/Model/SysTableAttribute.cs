namespace Rendanix.Model;

/// <summary>
/// 系统表标记
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SysTableAttribute : Attribute
{
}
