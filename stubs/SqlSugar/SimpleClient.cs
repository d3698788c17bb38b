// Stand-in for SqlSugar (SqlSugarCore, not served here): the repository base class, with the members
// that ISqlSugarRepository declares and SqlSugarRepository calls or overrides.
using System.Linq.Expressions;
using Microsoft.Extensions.DependencyInjection;

namespace SqlSugar;

public interface ISugarRepository
{
    ISqlSugarClient Context { get; set; }
}

public class SimpleClient<T> : ISugarRepository where T : class, new()
{
    public SimpleClient() { }
    public SimpleClient(ISqlSugarClient context) => Context = context;

    public ISqlSugarClient Context { get; set; }

    public SimpleClient<T> CopyNew() => new(Context.CopyNew());
    public RepositoryType CopyNew<RepositoryType>(IServiceProvider serviceProvider) where RepositoryType : ISugarRepository => With(serviceProvider.GetRequiredService<RepositoryType>(), Context.CopyNew());
    public RepositoryType CopyNew<RepositoryType>() where RepositoryType : ISugarRepository => Create<RepositoryType>(Context.CopyNew());
    public RepositoryType ChangeRepository<RepositoryType>() where RepositoryType : ISugarRepository => Create<RepositoryType>(Context);
    public RepositoryType ChangeRepository<RepositoryType>(IServiceProvider serviceProvider) where RepositoryType : ISugarRepository => With(serviceProvider.GetRequiredService<RepositoryType>(), Context);

    private static R With<R>(R repository, ISqlSugarClient context) where R : ISugarRepository
    {
        repository.Context = context;
        return repository;
    }

    private static R Create<R>(ISqlSugarClient context) where R : ISugarRepository
    {
        var withContext = typeof(R).GetConstructor(new[] { typeof(ISqlSugarClient) });
        return With(withContext != null ? (R)withContext.Invoke(new object[] { context }) : Activator.CreateInstance<R>(), context);
    }

    public ITenant AsTenant() => Context.AsTenant();
    public ISqlSugarClient AsSugarClient() => Context;
    public ISugarQueryable<T> AsQueryable() => Context.Queryable<T>();
    public IInsertable<T> AsInsertable(T item) => Context.Insertable(item);
    public IInsertable<T> AsInsertable(T[] items) => Context.Insertable(items);
    public IInsertable<T> AsInsertable(List<T> items) => Context.Insertable(items);
    public IUpdateable<T> AsUpdateable() => Context.Updateable<T>();
    public IUpdateable<T> AsUpdateable(T item) => Context.Updateable(item);
    public IUpdateable<T> AsUpdateable(T[] items) => Context.Updateable(items);
    public IUpdateable<T> AsUpdateable(List<T> items) => Context.Updateable(items);
    public IDeleteable<T> AsDeleteable() => Context.Deleteable<T>();

    public bool IsAny(Expression<Func<T, bool>> whereExpression) => Context.Queryable<T>().Where(whereExpression).Any();
    public Task<bool> IsAnyAsync(Expression<Func<T, bool>> whereExpression) => Context.Queryable<T>().Where(whereExpression).AnyAsync();
    public Task<bool> IsAnyAsync(Expression<Func<T, bool>> whereExpression, CancellationToken token) => Context.Queryable<T>().Where(whereExpression).AnyAsync(token);

    public bool InsertRange(T[] items) => Context.Insertable(items).ExecuteCommand() > 0;
    public bool InsertRange(List<T> items) => Context.Insertable(items).ExecuteCommand() > 0;
    public Task<bool> InsertRangeAsync(T[] items) => InsertRangeAsync(items, default);
    public async Task<bool> InsertRangeAsync(T[] items, CancellationToken token) => await Context.Insertable(items).ExecuteCommandAsync(token) > 0;
    public Task<bool> InsertRangeAsync(List<T> items) => InsertRangeAsync(items, default);
    public async Task<bool> InsertRangeAsync(List<T> items, CancellationToken token) => await Context.Insertable(items).ExecuteCommandAsync(token) > 0;
    public List<long> InsertReturnSnowflakeId(List<T> items) => Context.Insertable(items).ExecuteReturnSnowflakeIdList();
    /// <summary>
    /// The insert runs synchronously and a completed task is returned, unlike SqlSugar, whose
    /// asynchronous version awaits the asynchronous snowflake insert.
    /// </summary>
    public Task<List<long>> InsertReturnSnowflakeIdAsync(List<T> items) => Task.FromResult(InsertReturnSnowflakeId(items));
    public Task<List<long>> InsertReturnSnowflakeIdAsync(List<T> items, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        return Task.FromResult(InsertReturnSnowflakeId(items));
    }

    public bool UpdateRange(T[] items) => Context.Updateable(items).ExecuteCommand() > 0;
    public bool UpdateRange(List<T> items) => Context.Updateable(items).ExecuteCommand() > 0;
    public Task<bool> UpdateRangeAsync(T[] items) => UpdateRangeAsync(items, default);
    public async Task<bool> UpdateRangeAsync(T[] items, CancellationToken token) => await Context.Updateable(items).ExecuteCommandAsync(token) > 0;
    public Task<bool> UpdateRangeAsync(List<T> items) => UpdateRangeAsync(items, default);
    public async Task<bool> UpdateRangeAsync(List<T> items, CancellationToken token) => await Context.Updateable(items).ExecuteCommandAsync(token) > 0;

    public bool Update(Expression<Func<T, T>> columns, Expression<Func<T, bool>> whereExpression) => Context.Updateable<T>().SetColumns(columns).Where(whereExpression).ExecuteCommand() > 0;
    public Task<bool> UpdateAsync(Expression<Func<T, T>> columns, Expression<Func<T, bool>> whereExpression) => UpdateAsync(columns, whereExpression, default);
    public async Task<bool> UpdateAsync(Expression<Func<T, T>> columns, Expression<Func<T, bool>> whereExpression, CancellationToken token) => await Context.Updateable<T>().SetColumns(columns).Where(whereExpression).ExecuteCommandAsync(token) > 0;
    public bool UpdateSetColumnsTrue(Expression<Func<T, T>> columns, Expression<Func<T, bool>> whereExpression) => Context.Updateable<T>().SetColumns(columns, true).Where(whereExpression).ExecuteCommand() > 0;
    public Task<bool> UpdateSetColumnsTrueAsync(Expression<Func<T, T>> columns, Expression<Func<T, bool>> whereExpression) => UpdateSetColumnsTrueAsync(columns, whereExpression, default);
    public async Task<bool> UpdateSetColumnsTrueAsync(Expression<Func<T, T>> columns, Expression<Func<T, bool>> whereExpression, CancellationToken token) => await Context.Updateable<T>().SetColumns(columns, true).Where(whereExpression).ExecuteCommandAsync(token) > 0;

    public bool Delete(List<T> items) => Context.Deleteable(items).ExecuteCommand() > 0;
    public Task<bool> DeleteAsync(List<T> items) => DeleteAsync(items, default);
    public async Task<bool> DeleteAsync(List<T> items, CancellationToken token) => await Context.Deleteable(items).ExecuteCommandAsync(token) > 0;
    public virtual bool Delete(Expression<Func<T, bool>> whereExpression) => Context.Deleteable<T>().Where(whereExpression).ExecuteCommand() > 0;
    public virtual Task<bool> DeleteAsync(Expression<Func<T, bool>> whereExpression) => DeleteAsync(whereExpression, default);
    public virtual async Task<bool> DeleteAsync(Expression<Func<T, bool>> whereExpression, CancellationToken token) => await Context.Deleteable<T>().Where(whereExpression).ExecuteCommandAsync(token) > 0;
}
