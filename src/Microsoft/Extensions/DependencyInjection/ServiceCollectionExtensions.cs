using Rendanix.DataAccess.SqlSugar;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System;
using SqlSugar;
using Rendanix.DataAccess.SqlSugar.Configuration;
using Rendanix.DataAccess.SqlSugar.Options;
using Rendanix.Model;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Builds SqlSugar clients from the configured connection list, optionally narrowed to a single
/// tenant.
/// </summary>
public static class ServiceCollectionExtensions
{
    private static IServiceCollection _services;

    /// <summary>
    /// Depends on _services having been set beforehand; this method does not assign it.
    /// </summary>
    private static void SetDbConfig(DbConnectionConfig config)
    {
        config.SetDbConfig(_services);
    }

    /// <summary>
    /// 创建sqlsugar客户端
    /// </summary>
    /// <param name="configs"></param>
    /// <param name="tenantId"></param>
    /// <returns></returns>
    private static SqlSugarClient CreateSqlSugarClient(List<DbConnectionConfig> configs, object tenantId = default)
    {
        // config always starts null here, so the tenant branch runs whenever configs has values
        // and tenantId is not null.
        var config = default(DbConnectionConfig);
        SqlSugarClient db = default;
        // 支持租户
        if (config == null && configs.HasVal() && tenantId != null)
        {
            // Equals compares boxed values, so tenantId must have the same runtime type as
            // ConfigId (for example long 5 never equals string "5").
            config = configs.FirstOrDefault(c => Equals(c.ConfigId, tenantId));
            if (config != null)
            {
                db = new SqlSugarClient(config.Adapt<ConnectionConfig>(), db =>
                {
                    db.SetDbAop(SqlSugarContext.DbConnectionOptions.EnableConsoleSql);

                    db.SetDbDiffLog(config);
                });
            }
        }

        // When no tenant is given or none matches, one client is built over every config, each
        // with its own AOP and diff-log hooks.
        if (db == null && configs.HasVal())
        {
            db = new SqlSugarClient(configs.Adapt<List<ConnectionConfig>>(), c =>
            {
                configs.ForEach(item =>
                {
                    // Providers that GetConnection does not return are skipped and get no logging
                    // hooks.
                    var provider = c.GetConnection(item.ConfigId);
                    if (provider != null)
                    {
                        provider.SetDbAop(SqlSugarContext.DbConnectionOptions.EnableConsoleSql);
                        provider.SetDbDiffLog(item);
                    }
                });
            });
        }
        // Thrown only when configs is empty or null.
        return db ?? throw new Exception("数据库连接配置为空");
    }
}
