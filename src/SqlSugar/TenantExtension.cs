/*
 * Registers a tenant's connection on the shared ITenant client when it is not yet present, creates
 * that tenant's database, and code-first creates its business tables. Only concrete SugarTable
 * classes are included; ignored, system, log and TenantAttribute-bound entities are left out, and
 * split-table entities are created through SplitTables.
 */
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;

using System.Linq;

using System.Reflection;
using Furion;
using Rendanix.Model;
using Rendanix.Service;

using Rendanix.DataAccess.SqlSugar.Configuration;

namespace SqlSugar;

        public static class TenantExtension
        {
            public static void InitTenantDatabase(this ITenant iTenant, DbConnectionConfig config)
            {
                // Called without a service collection, unlike the registration path in
                // AddSqlSugar.
                config.SetDbConfig();
                // Connections are keyed by the ConfigId string, so calling this again for the same
                // tenant does not add a duplicate.
                if (!iTenant.IsAnyConnection(config.ConfigId.ToString()))
                {
                    iTenant.AddConnection(config);
                }
                var db = iTenant.GetConnectionScope(config.ConfigId.ToString());
                // Runs on every call, with no EnableInitDb check like the one InitDatabase uses.
                db.DbMaintenance.CreateDatabase();

                var currentTypes = App.EffectiveTypes
                    .Where(u => !u.GetCustomAttributes<IgnoreTableAttribute>().Any())  // 没有 IgnoreTableAttribute 特性
                    .Where(u => !u.IsInterface && !u.IsAbstract && u.IsClass && u.IsDefined(typeof(SugarTable), false)
                        && !u.IsDefined(typeof(SysTableAttribute), false)  // 排除系统表
                        && !u.IsDefined(typeof(LogTableAttribute), false)  // 排除日志表
                        && !u.IsDefined(typeof(TenantAttribute), false))  // 排除租户表
                    .ToList();

                if (!currentTypes.Any()) return;
                foreach (var tableType in currentTypes)
                {
                    var attr = tableType.GetCustomAttribute<SplitTableAttribute>();

                    if (attr == null)
                    {
                        db.CodeFirst.InitTables(tableType);
                    }
                    else
                    {
                        db.CodeFirst.SplitTables().InitTables(tableType);
                    }
                }
            }
        }
