/*
 * Generic repository over SqlSugar's SimpleClient for data entities. Sequence arguments are copied
 * to lists before they reach base overloads, and empty batches return early without a database
 * call. Read methods build a Queryable from the shared Context, add the caller's order expressions
 * and then apply the filter. Deletes by condition first check that a match exists and report true
 * when none does. Async overloads call the base method with or without a token depending on
 * whether the token is default, and one single-row read swaps the client's Ado token for the
 * duration of the query.
 */
using System.Linq.Expressions;
using Rendanix.DataAccess.Abstractions;
using Rendanix.Model;
using Rendanix.Model.Request;
using Furion.FriendlyException;
using MapsterMapper;
using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar;

/// <summary>
/// SqlSugar 通用仓储类
/// </summary>
/// <typeparam name="TEntity"></typeparam>
public class SqlSugarRepository<TEntity> : SimpleClient<TEntity>, ISqlSugarRepository<TEntity>, IRepository<TEntity> where TEntity : class, IDataEntity, new()
{
    /// <summary>
    /// Context is the client the base class runs every command on, so all methods here share the
    /// injected client and whatever connection or transaction it holds.
    /// </summary>
    public SqlSugarRepository(ISqlSugarClient client) => Context = client;

    /// <summary>
    /// 更新数据
    /// </summary>
    /// <param name="columns">指定列和实体值</param>
    /// <param name="whereExpression">条件</param>
    /// <param name="appendColumnsByDataFilter">是否附加列参数数据过滤</param>
    /// <returns></returns>
    public virtual bool Update(Expression<Func<TEntity, TEntity>> columns, Expression<Func<TEntity, bool>> whereExpression, bool appendColumnsByDataFilter = false)
    {
        // The flag only picks the base method: true goes through UpdateSetColumnsTrue, false
        // through plain Update; both take a member-init expression such as x => new TEntity { ...
        // } together with the row filter.
        return appendColumnsByDataFilter
            ? base.UpdateSetColumnsTrue(columns, whereExpression)
            : base.Update(columns, whereExpression);
    }

    /// <summary>
    /// 插入数据
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public IInsertable<TEntity> AsInsertable(IEnumerable<TEntity> items) => base.AsInsertable(items.ToList());

    /// <summary>
    /// 更新数据
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public IUpdateable<TEntity> AsUpdateable(IEnumerable<TEntity> items) => base.AsUpdateable(items.ToList());

    /// <summary>
    /// 删除数据
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public virtual bool Delete(IEnumerable<TEntity> items) => base.Delete(items.ToList());

    /// <summary>
    /// 获取单个实体，如果有多条数据符合查询条件将会抛出异常
    /// </summary>
    /// <param name="whereExpression"></param>
    /// <param name="orderByExpressions"></param>
    /// <returns></returns>
    public virtual TEntity GetSingle(Expression<Func<TEntity, bool>> whereExpression, params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        // Order expressions are attached to the query before Single receives the filter, so filter
        // and ordering are sent as one query.
        var query = Context.Queryable<TEntity>().OrderBys(orderByExpressions);
        return query.Single(whereExpression);
    }

    /// <summary>
    /// 获取第一个实体
    /// </summary>
    /// <param name="whereExpression"></param>
    /// <param name="orderByExpressions"></param>
    /// <returns></returns>
    public virtual TEntity GetFirst(Expression<Func<TEntity, bool>> whereExpression, params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        var query = Context.Queryable<TEntity>().OrderBys(orderByExpressions);
        // First takes the filter and returns the top row in the given order; when nothing matches,
        // SqlSugar returns null instead of throwing.
        return query.First(whereExpression);
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{TEntity}"/>
    public virtual List<TEntity> GetList(params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        // There is no filter here, so every row of the table is loaded; with no arguments the
        // params array is empty and is passed on as is.
        var query = Context.Queryable<TEntity>().OrderBys(orderByExpressions);
        return query.ToList();
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{TEntity}"/>
    public virtual List<TEntity> GetList(Expression<Func<TEntity, bool>> whereExpression, params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        // Unlike GetSingle and GetFirst, the filter is applied through Where before ordering, and
        // the query ends in an unfiltered ToList.
        var query = Context.Queryable<TEntity>().Where(whereExpression).OrderBys(orderByExpressions);
        return query.ToList();
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{TEntity}"/>
    public virtual PagedList<TEntity> GetPageList(Expression<Func<TEntity, bool>> whereExpression, PageRequest request,
        params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        // Filtering, ordering and paging are all handed to the ToPagedList extension on a fresh
        // query.
        return Context.Queryable<TEntity>().ToPagedList(whereExpression, request, orderByExpressions);
    }

    ///<inheritdoc cref="ISqlSugarClient IInsertable{T}"/>
    public virtual bool Insert(TEntity[] items)
    {
        // An empty array returns false with no insert sent, so false can mean either that no rows
        // were given or that the insert failed.
        if (items.IsEmpty()) return false;
        return base.InsertRange(items);
    }

    ///<inheritdoc cref="ISqlSugarClient IInsertable{T}"/>
    public virtual bool Insert(IEnumerable<TEntity> items)
    {
        if (items.IsEmpty()) return false;
        // ToList copies the sequence into the List that the base InsertRange overload takes.
        return base.InsertRange(items.ToList());
    }

    ///<inheritdoc cref="ISqlSugarClient IInsertable{T}"/>
    public virtual IEnumerable<long> InsertReturnSnowflakeId(IEnumerable<TEntity> items)
    {
        // Empty input gives null, not an empty sequence, so callers must check for null before
        // enumerating.
        if (items.IsEmpty()) return null;
        return base.InsertReturnSnowflakeId(items.ToList());
    }

    ///<inheritdoc cref="ISqlSugarClient IUpdateable{T}"/>
    public virtual bool Update(TEntity[] items)
    {
        // Same empty guard as Insert: false comes back and no update is issued.
        if (items.IsEmpty()) return false;
        return base.UpdateRange(items);
    }

    ///<inheritdoc cref="ISqlSugarClient IUpdateable{T}"/>
    public virtual bool Update(IEnumerable<TEntity> items)
    {
        if (items.IsEmpty()) return false;
        return base.UpdateRange(items.ToList());
    }

    ///<inheritdoc cref="ISqlSugarClient IDeleteable{T}"/>
    public override bool Delete(Expression<Func<TEntity, bool>> whereExpression)
    {
        // The delete runs only after IsAny finds a matching row; with no match the method returns
        // true, so deleting nothing counts as success. This costs one extra existence query per
        // call.
        if (!IsAny(whereExpression)) return true;

        return base.Delete(whereExpression);
    }

    ///<inheritdoc cref="ISqlSugarClient IDeleteable{T}"/>
    public Task<bool> DeleteAsync(IEnumerable<TEntity> deleteObjs, CancellationToken token = default)
    {
        // A default token selects the base overload without a token, and any other token goes to
        // the overload that takes it. Both receive a List copy of the input.
        return token == default ? base.DeleteAsync(deleteObjs.ToList()) : base.DeleteAsync(deleteObjs.ToList(), token);
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{T}"/>
    public Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression,
        params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        var query = Context.Queryable<TEntity>().OrderBys(orderByExpressions);
        // Same as GetFirst but asynchronous; the returned task is passed through without awaiting.
        return query.FirstAsync(whereExpression);
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{T}"/>
    public Task<TEntity> GetFirstAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken token,
        params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        var query = Context.Queryable<TEntity>().OrderBys(orderByExpressions);
        // The token goes straight to FirstAsync, unlike the token overload of GetSingleAsync.
        return query.FirstAsync(whereExpression, token);
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{T}"/>
    public async Task<List<TEntity>> GetListAsync(params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        var query = Context.Queryable<TEntity>().OrderBys(orderByExpressions);
        return await query.ToListAsync();
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{T}"/>
    public async Task<List<TEntity>> GetListAsync(CancellationToken token, params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        var query = Context.Queryable<TEntity>().OrderBys(orderByExpressions);
        // The token is handed to ToListAsync, so cancellation applies while the query runs.
        return await query.ToListAsync(token);
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{T}"/>
    public async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        var query = Context.Queryable<TEntity>().Where(whereExpression).OrderBys(orderByExpressions);
        return await query.ToListAsync();
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{T}"/>
    public async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken token,
        params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        var query = Context.Queryable<TEntity>().Where(whereExpression).OrderBys(orderByExpressions);
        return await query.ToListAsync(token);
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{T}"/>
    public Task<PagedList<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression,
        PageRequest pageRequest, params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        // Passes default as the token, so this overload runs the paged query without cancellation.
        return Context.Queryable<TEntity>().ToPagedListAsync(whereExpression, pageRequest, default, orderByExpressions);
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{T}"/>
    public Task<PagedList<TEntity>> GetPageListAsync(Expression<Func<TEntity, bool>> whereExpression,
        PageRequest pageRequest, CancellationToken token, params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        return Context.Queryable<TEntity>().ToPagedListAsync(whereExpression, pageRequest, token, orderByExpressions);
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{T}"/>
    public Task<TEntity> GetSingleAsync(Expression<Func<TEntity, bool>> whereExpression,
        params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        var query = Context.Queryable<TEntity>().OrderBys(orderByExpressions);

        // No token is given here, so the query runs with whatever token the client's Ado object
        // already holds.
        return query.SingleAsync(whereExpression);
    }

    ///<inheritdoc cref="ISqlSugarClient IQueryable{T}"/>
    public async Task<TEntity> GetSingleAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken token,
        params Expression<Func<TEntity, OrderByField>>[] orderByExpressions)
    {
        // The token is set on the shared Ado object rather than passed to SingleAsync, so the
        // earlier token, such as one a transaction set, is put back once the query ends.
        var previousToken = Context.Ado.CancellationToken;
        Context.Ado.CancellationToken = token;

        var query = Context.Queryable<TEntity>().OrderBys(orderByExpressions);

        // The try/finally puts the earlier token back even when SingleAsync throws, for example
        // when more than one row matches or the token cancels.
        try
        {
            return await query.SingleAsync(whereExpression);
        }
        finally
        {
            Context.Ado.CancellationToken = previousToken;
        }
    }

    ///<inheritdoc cref="ISqlSugarClient IInsertable{T}"/>
    public Task<bool> InsertAsync(TEntity[] items, CancellationToken token = default)
    {
        // Task.FromResult returns an already completed false task, so empty input never reaches
        // the database.
        if (items.IsEmpty()) return Task.FromResult(false);
        return token == default ? base.InsertRangeAsync(items) : base.InsertRangeAsync(items, token);
    }

    ///<inheritdoc cref="ISqlSugarClient IInsertable{T}"/>
    public Task<bool> InsertAsync(IEnumerable<TEntity> items, CancellationToken token = default)
    {
        if (items.IsEmpty()) return Task.FromResult(false);
        return token == default ? base.InsertRangeAsync(items.ToList()) : base.InsertRangeAsync(items.ToList(), token);
    }

    ///<inheritdoc cref="ISqlSugarClient IInsertable{T}"/>
    public async Task<IEnumerable<long>> InsertReturnSnowflakeIdAsync(IEnumerable<TEntity> items, CancellationToken token = default)
    {
        // As in the synchronous version, empty input yields null rather than an empty sequence.
        if (items.IsEmpty()) return null;
        // The list is built once and used by whichever base overload the token selects.
        var insertObjs = items.ToList();

        return await (token == default ? base.InsertReturnSnowflakeIdAsync(insertObjs) : base.InsertReturnSnowflakeIdAsync(insertObjs, token));
    }

    ///<inheritdoc cref="ISqlSugarClient IUpdateable{T}"/>
    public Task<bool> UpdateAsync(TEntity[] items, CancellationToken token = default)
    {
        if (items.IsEmpty()) return Task.FromResult(false);
        return token == default ? base.UpdateRangeAsync(items) : base.UpdateRangeAsync(items, token);
    }

    ///<inheritdoc cref="ISqlSugarClient IUpdateable{T}"/>
    public Task<bool> UpdateAsync(IEnumerable<TEntity> items, CancellationToken token = default)
    {
        if (items.IsEmpty()) return Task.FromResult(false);
        return token == default ? base.UpdateRangeAsync(items.ToList()) : base.UpdateRangeAsync(items.ToList(), token);
    }

    ///<inheritdoc cref="ISqlSugarClient IUpdateable{T}"/>
    public Task<bool> UpdateAsync(Expression<Func<TEntity, TEntity>> columns, Expression<Func<TEntity, bool>> whereExpression, bool appendColumnsByDataFilter = false, CancellationToken token = default)
    {
        // Two flags give four base calls. For example, a default token with
        // appendColumnsByDataFilter false calls UpdateAsync(columns, whereExpression), while a
        // real token with the flag true calls UpdateSetColumnsTrueAsync(columns, whereExpression,
        // token).
        return token == default
            ? appendColumnsByDataFilter
                ? base.UpdateSetColumnsTrueAsync(columns, whereExpression)
                : base.UpdateAsync(columns, whereExpression)
            : appendColumnsByDataFilter
                ? base.UpdateSetColumnsTrueAsync(columns, whereExpression, token)
                : base.UpdateAsync(columns, whereExpression, token);
    }

    ///<inheritdoc cref="ISqlSugarClient IDeleteable{T}"/>
    public override async Task<bool> DeleteAsync(Expression<Func<TEntity, bool>> whereExpression)
    {
        // Same existence check as the synchronous Delete: the delete is awaited only when a match
        // exists, and otherwise true is returned.
        if (await IsAnyAsync(whereExpression)) return await base.DeleteAsync(whereExpression);
        else return true;
    }

    ///<inheritdoc cref="ISqlSugarClient IDeleteable{T}"/>
    public override async Task<bool> DeleteAsync(Expression<Func<TEntity, bool>> whereExpression, CancellationToken token)
    {
        // The token is passed to both the existence check and the delete.
        if (await IsAnyAsync(whereExpression, token)) return await base.DeleteAsync(whereExpression, token);
        else return true;
    }
}
