using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar;

/// <summary>
/// SqlSugar 上下文对象
/// </summary>
public interface ISqlSugarContext : IDisposable, IAsyncDisposable
{
	/// <summary>
	/// SqlSugar上下文对象
	/// </summary>
	ISqlSugarClient Context { get; }
}
