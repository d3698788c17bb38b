/*
 * Reads the DbConnection settings, builds one shared SqlSugar client over every configured
 * connection, initialises each connection's database and tables, and registers the scoped
 * data-access services. AddSqlSugar runs the steps in a fixed order: it stores the collection,
 * calls SetDbConfig on each config, creates the client, publishes it as SqlSugarContext.Tenant,
 * and then calls InitDatabase on each config. SqlSugarContext.DbConnectionOptions and
 * SqlSugarContext.Tenant are static, so every later SqlSugarContext instance reads the values set
 * here.
 */
using Rendanix.DataAccess.SqlSugar;
using Rendanix.DataAccess.SqlSugar.Caching;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using SqlSugar;
using Rendanix.DataAccess.SqlSugar.Configuration;
using Rendanix.DataAccess.SqlSugar.Options;
using Rendanix.Model;

namespace Microsoft.Extensions.DependencyInjection;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Static so that SetDbConfig, which ForEach calls with only the config, can reach the
    /// collection; a second AddSqlSugar call replaces it.
    /// </summary>
    private static IServiceCollection _services;

    /// <summary>
    /// 注册 SqlSugar 数据访问层
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddSqlSugar(this IServiceCollection services)
    {
        _services = services;
        // The client callbacks below read EnableConsoleSql from this static, so it must be
        // assigned before CreateSqlSugarClient runs.
        SqlSugarContext.DbConnectionOptions = App.GetConfig<DbConnectionOptions>("DbConnection", true);
        var configs = SqlSugarContext.DbConnectionOptions.ConnectionConfigs;

        // SetDbConfig looks the data cache up in the collection, so it is registered first.
        services.AddSingleton<ICacheService, SqlSugarCache>();
        configs.ForEach(SetDbConfig);

        // No tenantId is passed, so it stays null and the tenant branch is skipped; the result is
        // a single client holding all the connections.
        var db = CreateSqlSugarClient(configs);
        // SqlSugarContext's constructor calls Tenant.GetConnectionScope, so this has to be set
        // before any scope resolves ISqlSugarContext.
        SqlSugarContext.Tenant = db;
        configs.ForEach(config => InitDatabase(db, config));

        services.AddScoped<ISqlSugarContext, SqlSugarContext>();
        // Lets consumers inject the client directly; it is the same instance as the scope's
        // ISqlSugarContext.Context.
        services.AddScoped(provider => provider.GetRequiredService<ISqlSugarContext>().Context);
        services.AddScoped(typeof(ISqlSugarRepository<>), typeof(SqlSugarRepository<>));
        services.AddScoped(typeof(SqlSugarRepository<>));
        services.AddScoped<Furion.DatabaseAccessor.IUnitOfWork, SqlSugarUnitOfWork>();
        return services;
    }

    /// <summary>
    /// 按连接配置初始化库、表和外键
    /// </summary>
    private static void InitDatabase(SqlSugarClient db, DbConnectionConfig config)
    {
        var provider = db.GetConnection(config.ConfigId);
        if (config.DbSettings?.EnableInitDb == true) provider.DbMaintenance.CreateDatabase();
        var tableSettings = config.TableSettings;
        // When the left side is null, foreign keys follow EnableInitTable; with no TableSettings
        // at all, this gives false and the method returns at the next line.
        var initForeignKey = tableSettings?.EnableInitForeignKey ?? tableSettings?.EnableInitTable == true;
        if (tableSettings?.EnableInitTable != true && !initForeignKey) return;

        var configId = config.ConfigId.ToString();
        var entityTypes = App.EffectiveTypes
            .Where(u => !u.IsInterface && !u.IsAbstract && u.IsClass && u.IsDefined(typeof(SugarTable), false) && !u.IsDefined(typeof(IgnoreTableAttribute), false))
            .Where(u => (u.GetCustomAttribute<TenantAttribute>()?.configId.ToString() ?? "1300000000001") == configId)
            .ToList();
        // tableSettings cannot be null here, because a null value already returned at the earlier
        // check.
        if (tableSettings.EnableInitTable)
        {
            foreach (var entityType in entityTypes)
            {
                if (entityType.IsDefined(typeof(SplitTableAttribute), false))
                    provider.CodeFirst.SplitTables().InitTables(entityType);
                else
                    provider.CodeFirst.InitTables(entityType);
            }
        }
        // Runs after the tables are created, so the keys can refer to tables that exist.
        if (initForeignKey) provider.DbMaintenance.AddForeignKeys(entityTypes);
    }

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
        var config = default(DbConnectionConfig);
        SqlSugarClient db = default;
        // 支持租户
        if (config == null && configs.HasVal() && tenantId != null)
        {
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

        if (db == null && configs.HasVal())
        {
            // The Mapster-mapped list keeps the order of configs, and each entry is looked up
            // again by ConfigId inside the callback.
            db = new SqlSugarClient(configs.Adapt<List<ConnectionConfig>>(), c =>
            {
                configs.ForEach(item =>
                {
                    var provider = c.GetConnection(item.ConfigId);
                    // Connections that GetConnection cannot find are skipped instead of failing.
                    if (provider != null)
                    {
                        provider.SetDbAop(SqlSugarContext.DbConnectionOptions.EnableConsoleSql);
                        provider.SetDbDiffLog(item);
                    }
                });
            });
        }
        // Thrown when neither branch built a client, for example when configs has no values.
        return db ?? throw new Exception("数据库连接配置为空");
    }
}
