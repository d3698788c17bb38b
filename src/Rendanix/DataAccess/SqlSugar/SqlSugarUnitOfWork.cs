/*
 * Adapts the framework's unit-of-work filter hooks to a SqlTransaction: begin, commit and rollback
 * are forwarded one to one, and once the request completes the transaction is disposed.
 */
using Furion.DatabaseAccessor;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Rendanix.DataAccess.SqlSugar;

/// <summary>
/// SqlSugar 工作单元
/// </summary>
public sealed class SqlSugarUnitOfWork : IUnitOfWork
{
    /// <summary>
    /// SqlSugar 事务
    /// </summary>
    private readonly SqlTransaction _transaction;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="provider"></param>
    public SqlSugarUnitOfWork(IServiceProvider provider)
    {
        // Each unit of work builds its own SqlTransaction, which resolves the SqlSugar client from
        // the given provider.
        _transaction = new SqlTransaction(provider);
    }

    public void BeginTransaction(FilterContext context, UnitOfWorkAttribute unitOfWork)
    {
#pragma warning disable CS0618
        _transaction.BeginTransaction();
#pragma warning restore CS0618
    }

    public void CommitTransaction(FilterContext resultContext, UnitOfWorkAttribute unitOfWork)
    {
        _transaction.Commit();
    }

    public void RollbackTransaction(FilterContext resultContext, UnitOfWorkAttribute unitOfWork)
    {
        _transaction.Rollback();
    }

    public void OnCompleted(FilterContext context, FilterContext resultContext)
    {
        // Disposing the transaction also disposes the client it resolved.
        _transaction.Dispose();
    }
}
