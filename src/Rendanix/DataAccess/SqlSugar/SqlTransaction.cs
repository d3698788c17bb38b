/*
 * Wraps a SqlSugar client as an ADO.NET DbTransaction. Every begin, commit and rollback first asks
 * HasTenant how the client is set up, goes through AsTenant() when it says yes and through the Ado
 * object otherwise, and logs which path ran. The client and logger are resolved once from the
 * service provider at construction. Async overloads place a non-default token on the client's Ado
 * object rather than passing it to the call, and disposal disposes the client once.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar;

public sealed class SqlTransaction : DbTransaction, ISqlTransaction
{
    /// <summary>
    /// 服务提供器
    /// </summary>
    private readonly IServiceProvider _provider;

    /// <summary>
    /// 事务隔离级别
    /// </summary>
    private IsolationLevel _isolationLevel;

    /// <summary>
    /// SqlSugar 客户端
    /// </summary>
    private readonly ISqlSugarClient _client;

    /// <summary>
    /// 日志对象
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// SqlSugar 事务
    /// </summary>
    /// <param name="provider"></param>
    public SqlTransaction(IServiceProvider provider)
    {
        _provider = provider;
        // GetRequiredService throws if no ISqlSugarClient is registered, so construction fails
        // right away rather than at the first transaction call.
        _client = _provider.GetRequiredService<ISqlSugarClient>();
        _logger = _provider.GetRequiredService<ILogger<SqlTransaction>>();
    }

    /// <summary>
    /// 获取指定的事务隔离级别
    /// </summary>
    public override IsolationLevel IsolationLevel => _isolationLevel;

    /// <summary>
    /// SqlSugar 客户端
    /// </summary>
    public ISqlSugarClient Client => _client;

    /// <summary>
    /// 获取与事务关联的连接对象
    /// </summary>
    protected override DbConnection DbConnection => _client.Ado.Connection as DbConnection;

    /// <summary>
    /// 是否是租户
    /// </summary>
    public bool HasTenant()
    {
        // The checks run in order and stop at the first hit. For example, any SqlSugarClient
        // returns true at the third check; a SqlSugarProvider with a null Root fails the second
        // check and, if the third does not match either, the result is false and calls go through
        // Ado.
        var isTenant = false;

        // The null-conditional makes a scope provider with no ScopedContext count as not matching
        // rather than throwing.
        if (!isTenant && _client is SqlSugarScopeProvider scopedProvider && scopedProvider.ScopedContext?.Root != null) isTenant = true;
        if (!isTenant && _client is SqlSugarProvider sqlSugarProvider && sqlSugarProvider.Root != null) isTenant = true;
        if (!isTenant && _client is SqlSugarClient) isTenant = true;

        return isTenant;
    }

    /// <summary>
    /// 开启事务
    /// </summary>
    public void BeginTransaction()
    {
        // Commit and Rollback repeat this same check, so a transaction begun through AsTenant() is
        // also ended through it as long as HasTenant gives the same answer.
        if (HasTenant())
        {
            _logger.LogInformation("AsTenant().BeginTransaction -> 1");
            _client.AsTenant().BeginTran();
        }
        else
        {
            _logger.LogInformation("Ado.BeginTransaction -> 1");
            _client.Ado.BeginTran();
        }
    }

    /// <summary>
    /// 开启事务
    /// </summary>
    public void BeginTransaction(IsolationLevel isolationLevel)
    {
        // Only the overloads that take a level store it; the parameterless ones leave the
        // IsolationLevel property at its previous value.
        _isolationLevel = isolationLevel;

        if (HasTenant())
        {
            _logger.LogInformation("AsTenant().BeginTransaction -> 2");
            _client.AsTenant().BeginTran(isolationLevel);
        }
        else
        {
            _logger.LogInformation("Ado.BeginTransaction -> 2");
            _client.Ado.BeginTran(isolationLevel);
        }
    }

    /// <summary>
    /// 异步开启事务
    /// </summary>
    /// <param name="cancellationToken">取消任务 Token</param>
    public Task BeginTransactionAsync(CancellationToken cancellationToken = default)
    {
        if (cancellationToken != default)
        {
            // The token is written to the client's Ado object and is not reset afterwards, so it
            // stays in place for later commands on the same client.
            _client.Ado.CancellationToken = cancellationToken;
        }

        if (HasTenant())
        {
            _logger.LogInformation("AsTenant().BeginTransactionAsync -> 1");
            return _client.AsTenant().BeginTranAsync();
        }
        else
        {
            _logger.LogInformation("Ado.BeginTransactionAsync -> 1");
            return _client.Ado.BeginTranAsync();
        }
    }

    /// <summary>
    /// 异步开启事务
    /// </summary>
    /// <param name="isolationLevel">事务隔离级别</param>
    /// <param name="cancellationToken">取消任务 Token</param>
    public Task BeginTransactionAsync(IsolationLevel isolationLevel, CancellationToken cancellationToken = default)
    {
        _isolationLevel = isolationLevel;

        if (cancellationToken != default)
        {
            _client.Ado.CancellationToken = cancellationToken;
        }

        if (HasTenant())
        {
            _logger.LogInformation("AsTenant().BeginTransactionAsync -> 2");
            return _client.AsTenant().BeginTranAsync(isolationLevel);
        }
        else
        {
            _logger.LogInformation("Ado.BeginTransactionAsync -> 2");
            return _client.Ado.BeginTranAsync(isolationLevel);
        }
    }

    ///<inheritdoc cref="ISqlSugarClient"/>
    public override void Commit()
    {
        if (HasTenant())
        {
            _logger.LogInformation("AsTenant().Commit");
            _client.AsTenant().CommitTran();
        }
        else
        {
            _logger.LogInformation("Ado.Commit");
            _client.Ado.CommitTran();
        }
    }

    ///<inheritdoc cref="ISqlSugarClient"/>
    public override Task CommitAsync(CancellationToken cancellationToken = default)
    {
        // A default token leaves any token already on the Ado object untouched.
        if (cancellationToken != default)
        {
            _client.Ado.CancellationToken = cancellationToken;
        }

        if (HasTenant())
        {
            _logger.LogInformation("AsTenant().CommitAsync");
            return _client.AsTenant().CommitTranAsync();
        }
        else
        {
            _logger.LogInformation("Ado.CommitAsync");
            return _client.Ado.CommitTranAsync();
        }
    }

    ///<inheritdoc cref="ISqlSugarClient"/>
    public override void Rollback()
    {
        // Rollback follows the same tenant-or-Ado branch as begin and commit.
        if (HasTenant())
        {
            _logger.LogInformation("AsTenant().Rollback");
            _client.AsTenant().RollbackTran();
        }
        else
        {
            _logger.LogInformation("Ado.Rollback");
            _client.Ado.RollbackTran();
        }
    }

    ///<inheritdoc cref="ISqlSugarClient"/>
    public override Task RollbackAsync(CancellationToken cancellationToken = default)
    {
        if (cancellationToken != default)
        {
            _client.Ado.CancellationToken = cancellationToken;
        }

        if (HasTenant())
        {
            _logger.LogInformation("AsTenant().RollbackAsync");
            return _client.AsTenant().RollbackTranAsync();
        }
        else
        {
            _logger.LogInformation("Ado.RollbackAsync");
            return _client.Ado.RollbackTranAsync();
        }
    }


    /// <summary>
    /// 是否标记释放
    /// </summary>
    private bool _disposed = false;

    /// <summary>
    /// 释放非托管资源
    /// </summary>
    /// <param name="disposing">释放客户端资源</param>
    protected override void Dispose(bool disposing)
    {
        // The _disposed flag makes a second Dispose call skip disposing the client, while
        // base.Dispose still runs on every call.
        if (!_disposed)
        {
            // The client is disposed only on an explicit Dispose, not when this is called with
            // disposing set to false.
            if (disposing)
            {
                // 释放资源
                _client?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
