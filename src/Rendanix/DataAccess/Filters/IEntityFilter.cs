namespace Rendanix.DataAccess.Filters;

/// <summary>
/// 实体过滤器标记接口
/// </summary>
public interface IEntityFilter
{
}
