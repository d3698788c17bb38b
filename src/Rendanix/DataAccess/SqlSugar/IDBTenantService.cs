using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar;

/// <summary>
/// 多租户数据库上下文服务接口
/// </summary>
public interface IDBTenantService : ITransient, IPrivateDependency
{
	/// <summary>
	/// 获取租户数据库连接对象
	/// </summary>
	/// <param name="tenantId"></param>
	/// <returns></returns>
	ISqlSugarClient GetTenantDbConnectionScope(long tenantId);
}
