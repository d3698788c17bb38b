using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar.Filters;

/// <summary>
/// 实体过滤器接口
/// </summary>
public interface IEntityFilter : Rendanix.DataAccess.Filters.IEntityFilter
{
	/// <summary>
	/// 添加过滤器
	/// </summary>
	/// <returns></returns>
	IEnumerable<TableFilterItem<object>> AddEntityFilter();
}
