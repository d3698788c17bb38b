/*
 * A scoped wrapper that selects which SqlSugar connection scope the current request uses, and
 * later releases it. The constructor starts from the "1300000000001" scope of the static Tenant
 * client. When the user's TenantId claim names another tenant and IDBTenantService returns a scope
 * for it, that scope is used instead. Dispose releases the client synchronously. DisposeAsync
 * rolls back any open transaction and then releases the main connection and any open slave
 * connections.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Furion;
using SqlSugar;
using Rendanix.DataAccess.Abstractions;
using Rendanix.DataAccess.SqlSugar.Options;

namespace Rendanix.DataAccess.SqlSugar;

/// <summary>
/// SqlSugar 数据上下文
/// </summary>
public class SqlSugarContext : ISqlSugarContext, IDisposable, IAsyncDisposable
{
    private readonly ISqlSugarClient _sqlSugarClient;

    /// <inheritdoc />
    public static ITenant Tenant { set; get; }
    /// <inheritdoc />
    public static DbConnectionOptions DbConnectionOptions {  get; set; }
    /// <summary>
    /// SqlSugar客户端
    /// </summary>
    public ISqlSugarClient Context => _sqlSugarClient;

    /// <summary>
    /// 取消令牌
    /// </summary>
    public CancellationToken CancellationToken { get; set; } = default;

    /// <summary>
    /// 构造函数
    /// </summary>
    public SqlSugarContext()
    {
        // Requires AddSqlSugar to have set Tenant beforehand; with Tenant null, this line throws
        // NullReferenceException.
        _sqlSugarClient = Tenant.GetConnectionScope("1300000000001");

        // 如果不是主租户，则采用添加数据库连接的形式切换租户
        var tenantId = App.User?.FindFirst("TenantId")?.Value;
        if (string.IsNullOrWhiteSpace(tenantId) || tenantId == "1300000000001")
            return;
        // long.Parse throws FormatException when the claim is not numeric; a missing service or a
        // null scope keeps the default client.
        var sqlSugarClient = App.GetService<IDBTenantService>()?.GetTenantDbConnectionScope(long.Parse(tenantId));
        if (sqlSugarClient == null)
            return;
        _sqlSugarClient = sqlSugarClient;
    }
    #region 方法

    /// <summary>
    /// 关闭连接
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Makes repeated Dispose calls no-ops after the first one.
    /// </summary>
    private bool _disposed = false;

    /// <summary>
    /// 主从库是否分离
    /// </summary>
    protected bool IsMasterSlaveSeparation => _sqlSugarClient.Ado != null && _sqlSugarClient.Ado.Context.CurrentConnectionConfig.SlaveConnectionConfigs.HasVal() && !_sqlSugarClient.Ado.IsDisableMasterSlaveSeparation;

    #endregion 方法

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            // The client is disposed only on the explicit Dispose path; with false, the object is
            // only marked as disposed.
            if (disposing)
            {
                _sqlSugarClient?.Dispose();
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// 异步Dispose
    /// 1. 取消SqlSugar中未处理完成的操作
    /// 2. 关闭数据库连接
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_sqlSugarClient != null && _sqlSugarClient.Ado != null)
        {
            var ado = _sqlSugarClient.Ado;
            // A default token leaves the Ado's current token as it is.
            if (CancellationToken != default)
            {
                ado.CancellationToken = CancellationToken;
            }
            // Anything still uncommitted in this scope is rolled back, not committed, before the
            // connection is released.
            await ado.RollbackTranAsync();// 异步取消操作

            // 安全释放数据库连接
            if (ado.Connection != null)
            {
                if (ado.Connection is System.Data.Common.DbConnection dbConnection)
                {
                    await dbConnection.DisposeAsync();  // 正确异步释放连接
                }
                else
                {
                    ado.Connection.Dispose();  // 退回到同步Dispose（异常保护）
                }
            }
            // Cleared whether or not a connection existed, so the Ado is left with no connection
            // reference.
            ado.Connection = null;
            if (ado is AdoProvider adoProvider && IsMasterSlaveSeparation)
            {
                if (adoProvider.SlaveConnections != null)
                {
                    foreach (var slaveConnection in adoProvider.SlaveConnections)
                    {
                        // Slave connections that are not open are skipped.
                        if (slaveConnection != null && slaveConnection.State == System.Data.ConnectionState.Open)
                        {
                            if (slaveConnection is System.Data.Common.DbConnection slaveDbConnection)
                            {
                                await slaveDbConnection.DisposeAsync(); // 异步释放从库连接
                            }
                            else
                            {
                                slaveConnection.Dispose(); // 同步释放保护
                            }
                        }
                    }
                }
            }
        }
    }
}
