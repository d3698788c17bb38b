using Rendanix.DataAccess.SqlSugar;
using Rendanix.Model;
using Rendanix.Model.Request;
using Furion.DatabaseAccessor;
using Furion.FriendlyException;
using Mapster;
using MapsterMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace SqlSugar;

/// <summary>
/// SqlSugar查询扩展
/// </summary>
public static class SugarQueryableExtensions
{
    /// <summary>
    /// 根据传入的条件创建OrderBy查询表达式，并将按提供的条件排序应用于传入的查询。
    /// </summary>
    /// <typeparam name="T">查询的数据类型</typeparam>
    /// <param name="queryable">原始的查询对象</param>
    /// <param name="orderByExpressions">动态排序的表达式构造</param>
    /// <returns>返回处理后的查询对象</returns>
    public static ISugarQueryable<T> OrderBys<T>(this ISugarQueryable<T> queryable, params Expression<Func<T, OrderByField>>[] orderByExpressions)
    {
        // A null or empty array leaves the query unchanged.
        if (orderByExpressions.HasVal())
        {
            ParameterExpression param = Expression.Parameter(typeof(T));
            // The expressions are applied in array order; each OrderBy adds a sort key after the
            // earlier ones, so the first expression is the primary key.
            foreach (var orderByExpression in orderByExpressions)
            {
                // Only bodies that are constructor calls, such as new OrderByField(...), are read.
                // Any other body, or a null entry, is skipped without an error.
                if (orderByExpression?.Body is NewExpression newExpression)
                {
                    // A constructor with no arguments gives neither a field nor a direction, so it
                    // is skipped.
                    if (newExpression.Arguments.Count > 0)
                    {
                        var propName = default(MemberExpression);
                        var orderByType = OrderByType.Asc;

                        // The field must be a member access; a value-typed field arrives boxed
                        // in a conversion, which is unwrapped. Other argument shapes leave
                        // propName null, and the entry adds no ordering.
                        var fieldExpression = newExpression.Arguments[0];
                        if (fieldExpression is UnaryExpression { NodeType: ExpressionType.Convert } convertExpression)
                        {
                            fieldExpression = convertExpression.Operand;
                        }
                        if (fieldExpression is MemberExpression nameMemberExpression)
                        {
                            propName = nameMemberExpression;
                        }
                        // A literal direction is read as it is; any other, such as a captured
                        // variable taken from a request, is evaluated.
                        if (newExpression.Arguments.Count > 1)
                        {
                            var orderArg = newExpression.Arguments[1];
                            var orderVal = orderArg is ConstantExpression constant ? constant.Value : Expression.Lambda(orderArg).Compile().DynamicInvoke();
                            if (orderVal is Rendanix.Model.OrderByType orderByVal)
                            {
                                // Any model value other than Desc is mapped to ascending.
                                orderByType = orderByVal == Rendanix.Model.OrderByType.Desc ? OrderByType.Desc : OrderByType.Asc;
                            }
                        }

                        if (propName != null)
                        {
                            var propertyAccess = Expression.Lambda<Func<T, object>>(Expression.Convert(propName, typeof(object)), param);
                            queryable = queryable.OrderBy(propertyAccess, orderByType);
                        }
                    }
                }
            }
        }
        return queryable;
    }


    /// <summary>
    /// 开启分页查询
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="whereExpression">分页条件</param>
    /// <param name="request">分页参数</param>
    /// <param name="orderByExpressions">动态排序的表达式构造</param>
    public static PagedList<T> ToPagedList<T>(this ISugarQueryable<T> queryable, Expression<Func<T, bool>> whereExpression, PageRequest request, params Expression<Func<T, OrderByField>>[] orderByExpressions)
    {
        // ToPageList fills totalNumber through ref with the count of all matching rows, not only
        // those on this page.
        int totalNumber = 0;
        // Filtering is applied before ordering and paging, so the total counts rows after the
        // where condition.
        var items = queryable.Where(whereExpression)
                             .OrderBys(orderByExpressions)
                             .ToPageList(request.Page, request.Size, ref totalNumber);
        return new PagedList<T>(items, totalNumber, request.Page, request.Size);
    }

    /// <summary>
    /// 开启分页查询
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="whereExpression">分页条件</param>
    /// <param name="request">分页参数</param>
    /// <param name="orderByExpressions">动态排序的表达式构造</param>
    public static PagedList<TResult> ToPagedList<T, TResult>(this ISugarQueryable<T> queryable, Expression<Func<T, bool>> whereExpression, PageRequest request, params Expression<Func<T, OrderByField>>[] orderByExpressions)
    {
        int totalNumber = 0;
        // Select<TResult>() with no expression projects by matching member names between T and
        // TResult.
        var items = queryable.Where(whereExpression)
                             .OrderBys(orderByExpressions)
                             .Select<TResult>()
                             .ToPageList(request.Page, request.Size, ref totalNumber);
        return new PagedList<TResult>(items, totalNumber, request.Page, request.Size);
    }

    /// <summary>
    /// 开启分页查询
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="whereExpression">分页条件</param>
    /// <param name="request">分页参数</param>
    /// <param name="selectExpression">返回值的映射</param>
    /// <param name="orderByExpressions">动态排序的表达式构造</param>
    public static PagedList<TResult> ToPagedList<T, TResult>(this ISugarQueryable<T> queryable, Expression<Func<T, bool>> whereExpression, PageRequest request, Expression<Func<T, TResult>> selectExpression, params Expression<Func<T, OrderByField>>[] orderByExpressions)
    {
        int totalNumber = 0;
        var items = queryable.Where(whereExpression)
                             .OrderBys(orderByExpressions)
                             .Select(selectExpression)
                             .ToPageList(request.Page, request.Size, ref totalNumber);
        return new PagedList<TResult>(items, totalNumber, request.Page, request.Size);
    }


    /// <summary>
    /// 开启分页查询
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="whereExpression">分页条件</param>
    /// <param name="request">分页参数</param>
    /// <param name="token">取消任务令牌</param>
    /// <param name="orderByExpressions">动态排序的表达式构造</param>
    public static async Task<PagedList<T>> ToPagedListAsync<T>(this ISugarQueryable<T> queryable, Expression<Func<T, bool>> whereExpression, PageRequest request, CancellationToken token, params Expression<Func<T, OrderByField>>[] orderByExpressions)
    {
        // RefAsync holds the total count, which is set once the awaited query completes. It is
        // read only after the await.
        RefAsync<int> count = 0;
        // A default token selects the overload without a token. Both branches build the same
        // query.
        var result = await (token == default
            ? queryable.Where(whereExpression)
                       .OrderBys(orderByExpressions)
                       .ToPageListAsync(request.Page, request.Size, count)
            : queryable.Where(whereExpression)
                       .OrderBys(orderByExpressions)
                       .ToPageListAsync(request.Page, request.Size, count, token));
        return new PagedList<T>(result, count, request.Page, request.Size);
    }

    /// <summary>
    /// 开启分页查询
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="whereExpression">分页条件</param>
    /// <param name="request">分页参数</param>
    /// <param name="token">取消任务令牌</param>
    /// <param name="orderByExpressions">动态排序的表达式构造</param>
    public static async Task<PagedList<TResult>> ToPagedListAsync<T, TResult>(this ISugarQueryable<T> queryable, Expression<Func<T, bool>> whereExpression, PageRequest request, CancellationToken token, params Expression<Func<T, OrderByField>>[] orderByExpressions)
    {
        RefAsync<int> count = 0;
        var items = await (token == default
            ? queryable.Where(whereExpression)
                       .OrderBys(orderByExpressions)
                       .Select<TResult>()
                       .ToPageListAsync(request.Page, request.Size, count)
            : queryable.Where(whereExpression)
                       .OrderBys(orderByExpressions)
                       .Select<TResult>()
                       .ToPageListAsync(request.Page, request.Size, count, token));
        return new PagedList<TResult>(items, count, request.Page, request.Size);
    }

    /// <summary>
    /// 开启分页查询
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="whereExpression">分页条件</param>
    /// <param name="request">分页参数</param>
    /// <param name="selectExpression">返回值的映射</param>
    /// <param name="token">取消任务令牌</param>
    /// <param name="orderByExpressions">动态排序的表达式构造</param>
    public static async Task<PagedList<TResult>> ToPagedListAsync<T, TResult>(this ISugarQueryable<T> queryable, Expression<Func<T, bool>> whereExpression, PageRequest request, Expression<Func<T, TResult>> selectExpression, CancellationToken token, params Expression<Func<T, OrderByField>>[] orderByExpressions)
    {
        RefAsync<int> count = 0;
        var items = await (token == default
            ? queryable.Where(whereExpression)
                       .OrderBys(orderByExpressions)
                       .Select(selectExpression)
                       .ToPageListAsync(request.Page, request.Size, count)
            : queryable.Where(whereExpression)
                       .OrderBys(orderByExpressions)
                       .Select(selectExpression)
                       .ToPageListAsync(request.Page, request.Size, count, token));
        return new PagedList<TResult>(items, count, request.Page, request.Size);
    }

    /// <summary>
    /// 开启分页查询
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="request">分页参数</param>
    /// <param name="token">取消任务令牌</param>
    public static async Task<PagedList<T>> ToPagedListAsync<T>(this ISugarQueryable<T> queryable, PageRequest request, CancellationToken token = default)
    {
        // No filter or ordering is added here. Whatever the caller already applied to the
        // queryable is paged as it stands.
        RefAsync<int> count = 0;
        var result = await (token == default
            ? queryable.ToPageListAsync(request.Page, request.Size, count)
            : queryable.ToPageListAsync(request.Page, request.Size, count, token));
        return new PagedList<T>(result, count, request.Page, request.Size);
    }

    /// <summary>
    /// 开启分页查询
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="request">分页参数</param>
    /// <param name="token">取消任务令牌</param>
    public static async Task<PagedList<TResult>> ToPagedListAsync<T, TResult>(this ISugarQueryable<T> queryable, PageRequest request, CancellationToken token = default)
    {
        RefAsync<int> count = 0;
        var items = await (token == default
            ? queryable.Select<TResult>()
                       .ToPageListAsync(request.Page, request.Size, count)
            : queryable.Select<TResult>()
                       .ToPageListAsync(request.Page, request.Size, count, token));
        return new PagedList<TResult>(items, count, request.Page, request.Size);
    }

    /// <summary>
    /// 开启分页查询
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="request">分页参数</param>
    /// <param name="selectExpression">返回值的映射</param>
    /// <param name="token">取消任务令牌</param>
    public static async Task<PagedList<TResult>> ToPagedListAsync<T, TResult>(this ISugarQueryable<T> queryable, PageRequest request, Expression<Func<T, TResult>> selectExpression, CancellationToken token = default)
    {
        RefAsync<int> count = 0;
        var items = await (token == default
            ? queryable.Select(selectExpression)
                       .ToPageListAsync(request.Page, request.Size, count)
            : queryable.Select(selectExpression)
                       .ToPageListAsync(request.Page, request.Size, count, token));
        return new PagedList<TResult>(items, count, request.Page, request.Size);
    }

    /// <summary>
    /// SqlSugar分页方法
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <typeparam name="TResultItem">分页查询的返回值类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="request">分页参数</param>
    /// <param name="whereExpression">分页条件</param>
    /// <param name="orderByExpressions">动态排序的表达式构造</param>
    /// <param name="orderByType">动态排序类型</param>
    /// <param name="selectExpression">返回值的映射</param>
    /// <param name="cancellationToken">取消任务令牌</param>
    /// <returns>PagedList</returns>
    public static async Task<PagedList<TResultItem>> GetPageListAsync<T, TResultItem>(this ISugarQueryable<T> queryable
        , PageRequest request
        , Expression<Func<T, bool>> whereExpression = null
        , Expression<Func<T, TResultItem>> selectExpression = null
        , Expression<Func<T, object>> orderByExpressions = null
        , OrderByType orderByType = OrderByType.Asc
        , CancellationToken cancellationToken = default)
    {
        RefAsync<int> count = 0;
        // A null condition, ordering or projection simply skips that step.
        if (whereExpression != null)
        {
            queryable = queryable.Where(whereExpression);
        }
        if (orderByExpressions != null)
        {
            // Only one ordering can be given here. The direction applies to that single
            // expression.
            queryable = queryable.OrderBy(orderByExpressions, orderByType);
        }

        // Without a projection, Select<TResultItem>() maps T to TResultItem by member names.
        if (selectExpression != null)
        {
            List<TResultItem> items = await (cancellationToken == default
                    ? queryable.Select(selectExpression).ToPageListAsync(request.Page, request.Size, count)
                    : queryable.Select(selectExpression).ToPageListAsync(request.Page, request.Size, count, cancellationToken));
            return new PagedList<TResultItem>(items, count, request.Page, request.Size);
        }
        else
        {
            List<TResultItem> items = await (cancellationToken == default
                    ? queryable.Select<TResultItem>().ToPageListAsync(request.Page, request.Size, count)
                    : queryable.Select<TResultItem>().ToPageListAsync(request.Page, request.Size, count, cancellationToken));
            return new PagedList<TResultItem>(items, count, request.Page, request.Size);
        }
    }

    /// <summary>
    /// SqlSugar分页方法
    /// </summary>
    /// <typeparam name="T">分页查询的实体类型</typeparam>
    /// <param name="queryable">分页查询对象</param>
    /// <param name="request">分页参数</param>
    /// <param name="whereExpression">分页条件</param>
    /// <param name="orderByExpressions">动态排序的表达式构造</param>
    /// <param name="orderByType">动态排序类型</param>
    /// <param name="cancellationToken">取消任务令牌</param>
    /// <returns>PagedList</returns>
    public static async Task<PagedList<T>> GetPageListAsync<T>(this ISugarQueryable<T> queryable
        , PageRequest request
        , Expression<Func<T, bool>> whereExpression = null
        , Expression<Func<T, object>> orderByExpressions = null
        , OrderByType orderByType = OrderByType.Asc
        , CancellationToken cancellationToken = default)
    {
        // This works like the generic overload but returns T itself, with no projection.
        RefAsync<int> count = 0;
        if (whereExpression != null)
        {
            queryable = queryable.Where(whereExpression);
        }
        if (orderByExpressions != null)
        {
            queryable = queryable.OrderBy(orderByExpressions, orderByType);
        }

        var items = await (cancellationToken == default
                        ? queryable.ToPageListAsync(request.Page, request.Size, count)
                        : queryable.ToPageListAsync(request.Page, request.Size, count, cancellationToken));
        return new PagedList<T>(items, count, request.Page, request.Size);
    }

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    public static int FakeDelete<T>(this ISugarRepository repository, Expression<Func<T, bool>> expression) where T : class, IFakeDelete, new() => repository.Context.FakeDelete(expression);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    public static int FakeDelete<T>(this ISqlSugarRepository<T> repository, Expression<Func<T, bool>> expression) where T : class, IFakeDelete, new() => repository.Context.FakeDelete(expression);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDelete<T>(this ISugarRepository repository, T entity) where T : class, IFakeDelete, new() => repository.Context.FakeDelete(entity);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDelete<T>(this ISqlSugarRepository<T> repository, T entity) where T : class, IFakeDelete, new() => repository.Context.FakeDelete(entity);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDelete<T>(this ISugarRepository repository, List<T> entity) where T : class, IFakeDelete, new() => repository.Context.FakeDelete(entity);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDelete<T>(this ISqlSugarRepository<T> repository, List<T> entity) where T : class, IFakeDelete, new() => repository.Context.FakeDelete(entity);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDelete<T>(this ISqlSugarClient db, T entity) where T : class, IFakeDelete, new() => db.Updateable<T>(entity).AS().ReSetValue(x => x.IsDeleted = true).IgnoreColumns(true, false, false).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime }).ExecuteCommand();

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDelete<T>(this ISqlSugarClient db, List<T> entity) where T : class, IFakeDelete, new() => db.Updateable<T>(entity).AS().ReSetValue(x => x.IsDeleted = true).IgnoreColumns(true, false, false).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime }).ExecuteCommand();

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    public static int FakeDelete<T>(this ISqlSugarClient db, Expression<Func<T, bool>> expression) where T : class, IFakeDelete, new() => db.Updateable<T>().SetColumns(it => new T() { IsDeleted = true }, true).IgnoreColumns(true, false, false).Where(expression).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime }).ExecuteCommand();

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteAsync<T>(this ISugarRepository repository, Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default) where T : class, IFakeDelete, new() => repository.Context.FakeDeleteAsync(expression, cancellationToken);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteAsync<T>(this ISqlSugarRepository<T> repository, Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default) where T : class, IFakeDelete, new() => repository.Context.FakeDeleteAsync(expression, cancellationToken);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteAsync<T>(this ISugarRepository repository, T entity, CancellationToken cancellationToken = default) where T : class, IFakeDelete, new() => repository.Context.FakeDeleteAsync(entity, cancellationToken);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteAsync<T>(this ISqlSugarRepository<T> repository, T entity, CancellationToken cancellationToken = default) where T : class, IFakeDelete, new() => repository.Context.FakeDeleteAsync(entity, cancellationToken);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteAsync<T>(this ISugarRepository repository, List<T> entity, CancellationToken cancellationToken = default) where T : class, IFakeDelete, new() => repository.Context.FakeDeleteAsync(entity, cancellationToken);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteAsync<T>(this ISqlSugarRepository<T> repository, List<T> entity, CancellationToken cancellationToken = default) where T : class, IFakeDelete, new() => repository.Context.FakeDeleteAsync(entity, cancellationToken);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteAsync<T>(this ISqlSugarClient db, T entity, CancellationToken cancellationToken = default) where T : class, IFakeDelete, new() => db.Updateable<T>(entity).AS().ReSetValue(x => x.IsDeleted = true).IgnoreColumns(true, false, false).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime }).ExecuteCommandAsync(cancellationToken);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteAsync<T>(this ISqlSugarClient db, List<T> entity, CancellationToken cancellationToken = default) where T : class, IFakeDelete, new() => db.Updateable<T>(entity).AS().ReSetValue(x => x.IsDeleted = true).IgnoreColumns(true, false, false).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime }).ExecuteCommandAsync(cancellationToken);

    /// <summary>
    /// 假删除
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteAsync<T>(this ISqlSugarClient db, Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default) where T : class, IFakeDelete, new() => db.Updateable<T>().SetColumns(it => new T() { IsDeleted = true }, true).IgnoreColumns(true, false, false).Where(expression).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime }).ExecuteCommandAsync(cancellationToken);


    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    public static int FakeDeleteUser<T>(this ISugarRepository repository, Expression<Func<T, bool>> expression) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUser(expression);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    public static int FakeDeleteUser<T>(this ISqlSugarRepository<T> repository, Expression<Func<T, bool>> expression) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUser(expression);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDeleteUser<T>(this ISugarRepository repository, T entity) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUser(entity);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDeleteUser<T>(this ISqlSugarRepository<T> repository, T entity) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUser(entity);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDeleteUser<T>(this ISugarRepository repository, List<T> entity) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUser(entity);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDeleteUser<T>(this ISqlSugarRepository<T> repository, List<T> entity) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUser(entity);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDeleteUser<T>(this ISqlSugarClient db, T entity) where T : class, IFakeDeleteUser, new() => db.Updateable<T>(entity).AS().ReSetValue(x => x.IsDeleted = true).IgnoreColumns(true, false, false).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime, x.ModifyBy }).ExecuteCommand();

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    public static int FakeDeleteUser<T>(this ISqlSugarClient db, List<T> entity) where T : class, IFakeDeleteUser, new() => db.Updateable<T>(entity).AS().ReSetValue(x => x.IsDeleted = true).IgnoreColumns(true, false, false).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime, x.ModifyBy }).ExecuteCommand();

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    public static int FakeDeleteUser<T>(this ISqlSugarClient db, Expression<Func<T, bool>> expression) where T : class, IFakeDeleteUser, new() => db.Updateable<T>().SetColumns(it => new T() { IsDeleted = true }, true).IgnoreColumns(true, false, false).Where(expression).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime, x.ModifyBy }).ExecuteCommand();

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteUserAsync<T>(this ISugarRepository repository, Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUserAsync(expression, cancellationToken);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteUserAsync<T>(this ISqlSugarRepository<T> repository, Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUserAsync(expression, cancellationToken);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteUserAsync<T>(this ISugarRepository repository, T entity, CancellationToken cancellationToken = default) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUserAsync(entity, cancellationToken);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteUserAsync<T>(this ISqlSugarRepository<T> repository, T entity, CancellationToken cancellationToken = default) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUserAsync(entity, cancellationToken);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteUserAsync<T>(this ISugarRepository repository, List<T> entity, CancellationToken cancellationToken = default) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUserAsync(entity, cancellationToken);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="repository">SqlSugar仓储实例</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteUserAsync<T>(this ISqlSugarRepository<T> repository, List<T> entity, CancellationToken cancellationToken = default) where T : class, IFakeDeleteUser, new() => repository.Context.FakeDeleteUserAsync(entity, cancellationToken);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteUserAsync<T>(this ISqlSugarClient db, T entity, CancellationToken cancellationToken = default) where T : class, IFakeDeleteUser, new() => db.Updateable<T>(entity).AS().ReSetValue(x => x.IsDeleted = true).IgnoreColumns(true, false, false).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime, x.ModifyBy }).ExecuteCommandAsync(cancellationToken);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要更改为假删除的实体对象</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteUserAsync<T>(this ISqlSugarClient db, List<T> entity, CancellationToken cancellationToken = default) where T : class, IFakeDeleteUser, new() => db.Updateable<T>(entity).AS().ReSetValue(x => x.IsDeleted = true).IgnoreColumns(true, false, false).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime, x.ModifyBy }).ExecuteCommandAsync(cancellationToken);

    /// <summary>
    /// 假删除（自定义更新用户状态）
    /// </summary>
    /// <typeparam name="T">继承假删除接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="expression">要更改为假删除的表达式条件</param>
    /// <param name="cancellationToken"></param>
    public static Task<int> FakeDeleteUserAsync<T>(this ISqlSugarClient db, Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default) where T : class, IFakeDeleteUser, new() => db.Updateable<T>().SetColumns(it => new T() { IsDeleted = true }, true).IgnoreColumns(true, false, false).Where(expression).EnableDiffLogEvent().UpdateColumns(x => new { x.IsDeleted, x.ModifyTime, x.ModifyBy }).ExecuteCommandAsync(cancellationToken);


    /// <summary>
    /// 是否自定义排序
    /// </summary>
    /// <typeparam name="T"> 实体类型</typeparam>
    /// <param name="queryable">查询对象</param>
    /// <param name="request">排序字段</param>
    /// <param name="defaultSortField">默认排序字段</param>
    /// <param name="prefix">表别名前缀</param>
    /// <param name="descSort">默认是否倒序</param>
    /// <returns></returns>
    public static ISugarQueryable<T> OrderBuilder<T>(this ISugarQueryable<T> queryable, PageRequest request, string prefix = "", string defaultSortField = "Id", bool descSort = true)
    {
        // This is the fallback ordering. For example, with an empty prefix and the defaults it is
        // "Id DESC". When defaultSortField is blank, sortStr stays empty and no ordering is added
        // unless the request supplies one.
        string sortStr = string.IsNullOrWhiteSpace(defaultSortField) ? "" : prefix + defaultSortField + (descSort ? " DESC" : " ASC");
        var config = new TypeAdapterConfig();
        config.ForType<T, PageRequest>()
              .IgnoreNullValues(true);
        var mapper = new Mapper(config);
        // Field and Order are read from this mapped copy, not from the request passed in.
        var nowPagerRequest = mapper.Map<PageRequest>(request);
        // The request's sort is used only when both Field and Order are given. If either is blank,
        // the default ordering stays.
        if (!string.IsNullOrWhiteSpace(nowPagerRequest.Field) && !string.IsNullOrWhiteSpace(nowPagerRequest.Order))
        {
            // The requested name is matched against entity property names, ignoring case. The
            // database column name is then written into the SQL, so a property mapped to a
            // differently named column still sorts correctly.
            var column = queryable.Context.EntityMaintenance.GetEntityInfo<T>().Columns.FirstOrDefault(u => u.PropertyName.Equals(nowPagerRequest.Field, StringComparison.CurrentCultureIgnoreCase));
            if (column != null)
            {
                // Order must equal DescStr exactly, case included, to sort descending. Any other
                // value sorts ascending.
                sortStr = prefix + column.DbColumnName + " " + (nowPagerRequest.Order == nowPagerRequest.DescStr ? "DESC" : "ASC");
            }
            else if (IsPlainIdentifier(nowPagerRequest.Field))
            {
                sortStr = prefix + nowPagerRequest.Field + " " + (nowPagerRequest.Order == nowPagerRequest.DescStr ? "DESC" : "ASC");
            }
        }
        // When sortStr is empty, no ORDER BY is added at all.
        return queryable.OrderByIF(!string.IsNullOrWhiteSpace(sortStr), sortStr);
    }

    /// <summary>
    /// 判断字段名是否只由字母、数字和下划线组成
    /// </summary>
    /// <param name="name">字段名</param>
    /// <returns></returns>
    private static bool IsPlainIdentifier(string name) => name.All(c => char.IsLetterOrDigit(c) || c == '_');


    /// <summary>
    /// 更新数据并自动记录差异日志
    /// </summary>
    /// <typeparam name="T">继承实体基接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要更新的实体对象</param>
    /// <param name="ignoreAllNullColumns">是否忽略Null的列</param>
    /// <returns></returns>
    public static int UpdateWithDiffLog<T>(this ISugarRepository repository, T entity, bool ignoreAllNullColumns = true) where T : class, IDataEntity, new()
        => repository.Context.UpdateWithDiffLog(entity, ignoreAllNullColumns);

    /// <summary>
    /// 更新数据并自动记录差异日志
    /// </summary>
    /// <typeparam name="T">继承实体基接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要更新的实体对象</param>
    /// <param name="ignoreAllNullColumns">是否忽略Null的列</param>
    /// <returns></returns>
    public static int UpdateWithDiffLog<T>(this ISqlSugarClient db, T entity, bool ignoreAllNullColumns = true) where T : class, IDataEntity, new()
        => db.Updateable(entity)
             .AS()
             .IgnoreColumns(ignoreAllNullColumns)
             .EnableDiffLogEvent()
             .ExecuteCommand();

    /// <summary>
    /// 更新数据并自动记录差异日志
    /// </summary>
    /// <typeparam name="T">继承实体基接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要更新的实体对象</param>
    /// <param name="ignoreAllNullColumns">是否忽略Null的列</param>
    /// <returns></returns>
    public static Task<int> UpdateWithDiffLogAsync<T>(this ISugarRepository repository, T entity, bool ignoreAllNullColumns = true) where T : class, IDataEntity, new()
        => repository.Context.UpdateWithDiffLogAsync(entity, ignoreAllNullColumns);

    /// <summary>
    /// 更新数据并自动记录差异日志
    /// </summary>
    /// <typeparam name="T">继承实体基接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要更新的实体对象</param>
    /// <param name="ignoreAllNullColumns">是否忽略Null的列</param>
    /// <returns></returns>
    public static Task<int> UpdateWithDiffLogAsync<T>(this ISqlSugarClient db, T entity, bool ignoreAllNullColumns = true) where T : class, IDataEntity, new()
        => db.Updateable(entity)
             .AS()
             .IgnoreColumns(ignoreAllNullColumns)
             .EnableDiffLogEvent()
             .ExecuteCommandAsync();

    /// <summary>
    /// 插入数据并自动记录差异日志
    /// </summary>
    /// <typeparam name="T">继承实体基接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要插入的实体对象</param>
    /// <returns></returns>
    public static int InsertWithDiffLog<T>(this ISugarRepository repository, T entity) where T : class, IDataEntity, new()
        => repository.Context.InsertWithDiffLog(entity);

    /// <summary>
    /// 插入数据并自动记录差异日志
    /// </summary>
    /// <typeparam name="T">继承实体基接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要插入的实体对象</param>
    /// <returns></returns>
    public static int InsertWithDiffLog<T>(this ISqlSugarClient db, T entity) where T : class, IDataEntity, new()
        => db.Insertable(entity)
             .AS()
             .EnableDiffLogEvent()
             .ExecuteCommand();

    /// <summary>
    /// 插入数据并自动记录差异日志
    /// </summary>
    /// <typeparam name="T">继承实体基接口的类型</typeparam>
    /// <param name="repository">仓储实例</param>
    /// <param name="entity">要插入的实体对象</param>
    /// <returns></returns>
    public static Task<int> InsertWithDiffLogAsync<T>(this ISugarRepository repository, T entity) where T : class, IDataEntity, new()
        => repository.Context.InsertWithDiffLogAsync(entity);

    /// <summary>
    /// 插入数据并自动记录差异日志
    /// </summary>
    /// <typeparam name="T">继承实体基接口的类型</typeparam>
    /// <param name="db">SqlSugarClient</param>
    /// <param name="entity">要插入的实体对象</param>
    /// <returns></returns>
    public static Task<int> InsertWithDiffLogAsync<T>(this ISqlSugarClient db, T entity) where T : class, IDataEntity, new()
        => db.Insertable(entity)
             .AS()
             .EnableDiffLogEvent()
             .ExecuteCommandAsync();

    /// <summary>
    /// 设置表名根据租户自动设置
    /// </summary>
    /// <typeparam name="T">泛型</typeparam>
    /// <param name="queryable">SqlSugar的Query实例</param>
    public static ISugarQueryable<T> AS<T>(this ISugarQueryable<T> queryable) => queryable.AS<T>(GetTableInfo<T>().Item1 + "." + GetTableInfo<T>().Item2);

    /// <summary>
    /// 设置表名根据租户自动设置
    /// </summary>
    /// <typeparam name="T">泛型</typeparam>
    /// <param name="queryable">SqlSugar的Query实例</param>
    public static ISugarQueryable<T, T2> AS<T, T2>(this ISugarQueryable<T, T2> queryable) => queryable.AS<T2>(GetTableInfo<T2>().Item1 + "." + GetTableInfo<T2>().Item2);

    /// <summary>
    /// 设置表名根据租户自动设置
    /// </summary>
    /// <typeparam name="T">泛型</typeparam>
    /// <param name="updateable">SqlSugar的updateable实例</param>
    public static IUpdateable<T> AS<T>(this IUpdateable<T> updateable) where T : class, IDataEntity, new() => updateable.AS(GetTableInfo<T>().Item1 + "." + GetTableInfo<T>().Item2);

    /// <summary>
    /// 设置表名根据租户自动设置
    /// </summary>
    /// <typeparam name="T">泛型</typeparam>
    /// <param name="insertable">SqlSugar的insertable实例</param>
    public static IInsertable<T> AS<T>(this IInsertable<T> insertable) where T : class, IDataEntity, new() => insertable.AS(GetTableInfo<T>().Item1 + "." + GetTableInfo<T>().Item2);

    /// <summary>
    /// 设置表名根据租户自动设置
    /// </summary>
    /// <typeparam name="T">泛型</typeparam>
    /// <param name="deleteable">SqlSugar的deleteable实例</param>
    public static IDeleteable<T> AS<T>(this IDeleteable<T> deleteable) where T : class, IDataEntity, new() => deleteable.AS(GetTableInfo<T>().Item1 + "." + GetTableInfo<T>().Item2);

    /// <summary>
    /// 获取表名及租户
    /// </summary>
    /// <typeparam name="T">泛型</typeparam>
    /// <returns></returns>
    private static Tuple<string, string> GetTableInfo<T>()
    {
        var type = typeof(T);
        var config = type.GetCustomAttribute<TenantAttribute>();
        // A type without a TenantAttribute falls back to a fixed tenant id. Otherwise the configId
        // of the attribute is used.
        var tenantId = config == null ? "1300000000001" : config.configId.ToString();
        // The table name comes only from the SugarTable attribute. The AS helpers join the two
        // parts as "tenant.table".
        var tableName = type?.GetCustomAttribute<SugarTable>()?.TableName;
        return new Tuple<string, string>(tenantId, tableName);
    }


    /// <summary>
    /// 过滤器跳过 并执行某语句
    /// </summary>
    /// <param name="repository"></param>
    /// <param name="action"></param>
    public static void RunWithoutFilter(this ISugarRepository repository, Action action)
    {
        // Query filters are cleared and backed up here, so the action's queries run without
        // filters, tenant and soft-delete filters included. They are restored once the action
        // returns or throws.
        repository.Context.QueryFilter.ClearAndBackup();
        try
        {
            action.Invoke();
        }
        finally
        {
            repository.Context.QueryFilter.Restore();
        }
    }

    /// <summary>
    /// 租户控制
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="queryable"></param>
    /// <param name="ignore">忽略租户控制 默认忽略</param>
    /// <returns></returns>
    public static ISugarQueryable<T> IgnoreTenant<T>(this ISugarQueryable<T> queryable, bool ignore = true) => ignore ? queryable.ClearFilter<ITenantId>() : queryable;

    /// <summary>
    /// 当条件成立时过滤集合
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="thisValue"></param>
    /// <param name="whereExpression"></param>
    /// <returns></returns>
    public static IEnumerable<T> Where<T>(this T thisValue, Func<T, bool> whereExpression) where T : class, new() => new List<T> { thisValue };

    /// <summary>
    /// 当条件成立时过滤集合
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="thisValue"></param>
    /// <param name="isWhere">条件值</param>
    /// <param name="whereExpression"></param>
    /// <returns></returns>
    public static IEnumerable<T> WhereIF<T>(this T thisValue, bool isWhere, Func<T, bool> whereExpression) where T : class, new()
    {
        if (!isWhere) return new List<T> { thisValue };
        return new List<T> { thisValue };
    }

    /// <summary>
    /// 筛选字段进行sql修改数据
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    /// <param name="updateable"></param>
    /// <returns></returns>
    public static IUpdateable<T> OnlyUpdateColumn<T, R>(this IUpdateable<T> updateable)
        where T : EntityBase, new()
        where R : class, new()
    {
        // The builder may not have a column list yet, so one is created before names are appended.
        if (updateable.UpdateBuilder.UpdateColumns == null)
        {
            updateable.UpdateBuilder.UpdateColumns = new List<string>();
        }

        // Only properties of R that also exist on T by the same name are added. These are property
        // names, not column names.
        foreach (PropertyInfo item in typeof(R).GetProperties())
        {
            if (typeof(T).GetProperty(item.Name) != null)
            {
                updateable.UpdateBuilder.UpdateColumns.Add(item.Name);
            }
        }

        return updateable;
    }

    /// <summary>
    /// 使用临时表实现sqlsugar的in语法
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    /// <param name="queryable"></param>
    /// <param name="exp"></param>
    /// <param name="queryList"></param>
    /// <param name="stoppingToken"></param>
    /// <returns></returns>
    public static async Task<List<T1>> BulkListQuery<T1, T2>(this ISugarQueryable<T1> queryable, Expression<Func<T1, SingleColumnEntity<T2>, bool>> exp, IEnumerable<T2> queryList, CancellationToken stoppingToken)
        where T1 : class, new()
    {
        // A snowflake id makes the temporary table name unique for each call, so concurrent calls
        // do not write into each other's table.
        var tableName = "Temp" + SnowFlakeSingle.Instance.NextId();
        var initTableSuccess = false;

        try
        {
            var tableType = queryable.Context.DynamicBuilder().CreateClass(tableName, new SugarTable()).CreateProperty("ColumnName", typeof(string), new SugarColumn() { IsPrimaryKey = true }).BuilderType();
            // The table is built at runtime with a single string primary key column named
            // ColumnName. The SingleColumnEntity rows below are written and read through this
            // name.
            queryable.Context.CodeFirst.InitTables(tableType);

            // This is set only after creation succeeds, so the catch block drops the table only
            // when it exists.
            initTableSuccess = true;

            // The values go into a primary key column, so duplicate values in queryList can make
            // the bulk copy fail. That failure is handled by the catch block below.
            var list = queryList.Select(it => new SingleColumnEntity<T2>() { ColumnName = it }).ToList();
            // The rows must be copied in before the join runs. An empty queryList gives an empty
            // table, so the join returns no rows.
            queryable.Context.Fastest<SingleColumnEntity<T2>>().AS(tableName).BulkCopy(list);

            var tempQueryable = queryable.Context.Queryable<SingleColumnEntity<T2>>().AS(tableName);

            // The inner join acts as the "in" filter. Only rows of T1 that exp pairs with a
            // temporary row are returned.
            var result = await queryable.InnerJoin(tempQueryable, exp)
                                        .ToListAsync(stoppingToken);

            // 删除表
            queryable.Context.DbMaintenance.DropTable(tableName);

            // The results are fully loaded before the table is dropped, so dropping it does not
            // affect them.
            return result;
        }
        catch (Exception e)
        {
            // If creation itself failed, there is no table to drop. Calling DropTable here would
            // raise a second error and hide the original one.
            if (initTableSuccess)
            {
                queryable.Context.DbMaintenance.DropTable(tableName);
            }

            // The original exception is passed to Oops.Oh and rethrown after cleanup.
            throw Oops.Oh(e);
        }
    }
}
