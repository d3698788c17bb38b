namespace Rendanix.Model;

/// <summary>
/// 日志表标记
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class LogTableAttribute : Attribute
{
}
