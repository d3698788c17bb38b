namespace Rendanix.DataAccess.Abstractions;

/// <summary>
/// 仓储接口
/// </summary>
/// <typeparam name="TEntity">实体类型</typeparam>
public interface IRepository<TEntity> where TEntity : class, IDataEntity, new()
{
}
