using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar;

/// <summary>
/// SqlSugar 仓储接口
/// </summary>
/// <typeparam name="TEntity">实体类型</typeparam>
public interface ISqlSugarRepository<TEntity> : IRepository<TEntity>, ISugarRepository where TEntity : class, IDataEntity, new()
{
	/// <summary>
	/// 克隆新的实体仓储（只克隆大仓储中的DbContext和其仓储的TEntity的的Provider）
	/// </summary>
	/// <returns>Repository</returns>
	SimpleClient<TEntity> CopyNew();

	/// <summary>
	/// 克隆新的Repository仓储（只克隆大仓储中的DbContext，通过泛型强类型转换对象）
	/// </summary>
	/// <returns>Repository</returns>
	RepositoryType CopyNew<RepositoryType>(IServiceProvider serviceProvider) where RepositoryType : ISugarRepository;

	/// <summary>
	/// 克隆新的Repository仓储（只克隆大仓储中的DbContext，通过泛型强类型转换对象）
	/// </summary>
	/// <returns>Repository</returns>
	RepositoryType CopyNew<RepositoryType>() where RepositoryType : ISugarRepository;

	/// <summary>
	/// 切换Repository仓储（通过泛型强类型转换对象）
	/// </summary>
	/// <returns>Repository</returns>
	RepositoryType ChangeRepository<RepositoryType>() where RepositoryType : ISugarRepository;

	/// <summary>
	/// 切换Repository仓储（通过泛型强类型转换对象）
	/// </summary>
	/// <returns>Repository</returns>
	RepositoryType ChangeRepository<RepositoryType>(IServiceProvider serviceProvider) where RepositoryType : ISugarRepository;

	/// <summary>
	/// <para>删除-主要用于常用类型、sqlsugar中也称删除</para>
	/// </summary>
	/// <returns></returns>
	IDeleteable<TEntity> AsDeleteable();

	/// <summary>
	/// <para>添加-主要用于动态类型、sqlsugar中也称插入</para>
	/// <para>是指在向数据库中插入数据的操作</para>
	/// </summary>
	/// <returns></returns>
	IInsertable<TEntity> AsInsertable(IEnumerable<TEntity> items);

	/// <summary>
	/// <para>添加-主要用于动态类型、sqlsugar中也称插入</para>
	/// <para>是指在向数据库中插入数据的操作</para>
	/// </summary>
	/// <returns></returns>
	IInsertable<TEntity> AsInsertable(TEntity item);

	/// <summary>
	/// <para>添加-主要用于动态类型、sqlsugar中也称插入</para>
	/// <para>是指在向数据库中插入数据的操作</para>
	/// </summary>
	/// <returns></returns>
	IInsertable<TEntity> AsInsertable(TEntity[] items);

	/// <summary>
	/// <para>查询-主要用于强类型和动态类型、sqlsugar中也称查询</para>
	/// </summary>
	/// <returns></returns>
	ISugarQueryable<TEntity> AsQueryable();

	/// <summary>
	/// 设置租户
	/// </summary>
	/// <returns></returns>
	ITenant AsTenant();

	/// <summary>
	/// 返回 ISqlSugarClient
	/// </summary>
	/// <returns></returns>
	ISqlSugarClient AsSugarClient();

	/// <summary>
	/// <para>编辑-主要用于常用类型、sqlsugar中也称修改</para>
	/// </summary>
	/// <returns></returns>
	IUpdateable<TEntity> AsUpdateable(IEnumerable<TEntity> items);

	/// <summary>
	/// <para>编辑-主要用于常用类型、sqlsugar中也称修改</para>
	/// </summary>
	/// <returns></returns>
	IUpdateable<TEntity> AsUpdateable(TEntity item);

	/// <summary>
	/// <para>编辑-主要用于常用类型、sqlsugar中也称修改</para>
	/// </summary>
	/// <returns></returns>
	IUpdateable<TEntity> AsUpdateable();

	/// <summary>
	/// <para>编辑-主要用于常用类型、sqlsugar中也称修改</para>
	/// </summary>
	/// <returns></returns>
	IUpdateable<TEntity> AsUpdateable(TEntity[] items);
}
