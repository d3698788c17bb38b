/*
 * Configures a SqlSugar client for the application and returns it. SetDbAop sets the command
 * timeout and, if asked, console logging hooks, then a DataExecuting hook that fills ids,
 * timestamps, tenant, creator, modifier, retrieval codes and an integrity hash on insert and
 * update. It then adds query filters for soft delete, tenant, data scope, organization and custom
 * entity rules; an account whose AccountType claim is 999 returns before any filter is added.
 * SetDbDiffLog separately hooks change logging. Filter helpers read the user from claims or
 * request headers and cache built filter expressions per connection ConfigId and user id, so later
 * clients for the same user re-add them without scanning types again.
 */
using Rendanix;
using Rendanix.Caching;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.DataAccess.SqlSugar.Configuration;
using Rendanix.DataAccess.SqlSugar.Filters;
using Rendanix.Model;
using Rendanix.Model.Logs;
using Rendanix.Model.Request;
using Rendanix.PasswordAssessment;
using Rendanix.Service;
using Chinese;
using Furion;
using Furion.DependencyInjection;
using Furion.Extensions;
using Furion.JsonSerialization;
using Mapster;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Yitter.IdGenerator;

namespace SqlSugar;
/// <summary>
/// SqlSugar作用范围提供器扩展
/// </summary>
public static class SqlSugarScopeProviderExtension
{
    /// <summary>
    /// 注册Aop事件
    /// </summary>
    /// <param name="db"></param>
    /// <param name="enableConsoleSql">是否启用控制台输出SQL语句</param>
    public static ISqlSugarClient SetDbAop(this ISqlSugarClient db, bool enableConsoleSql)
    {
        // 命令执行超时时间
        db.Ado.CommandTimeOut = 30;

        // Resolved once when the hooks are set up and captured by the DataExecuting closure below,
        // so every insert on this client uses the same factory; GetRequiredService throws if none
        // is registered.
        var passwordAssessmentFactory = App.GetRequiredService<IDataPasswordAssessmentFactory>();

        // Only the three logging hooks depend on this flag; the DataExecuting hook and the query
        // filters are set either way.
        if (enableConsoleSql)
        {
            // 设置配置Aop,执行Sql调用
            db.Aop.OnLogExecuting = (sql, pars) =>
            {
                // GetNativeSql merges the parameter values into the SQL text for display, and the
                // same text is also sent to MiniProfiler under the Info tag.
                var consoleLog = $"【{DateTime.Now}——执行SQL】\r\n{UtilMethods.GetNativeSql(sql, pars)}\r\n";
                // 获取原有背景色
                var originalColor = Console.ForegroundColor;

                // 根据 SQL 语句类型设置不同的颜色
                if (sql.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                }
                else if (sql.StartsWith("UPDATE", StringComparison.OrdinalIgnoreCase) || sql.StartsWith("INSERT", StringComparison.OrdinalIgnoreCase))
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                }
                else if (sql.StartsWith("DELETE", StringComparison.OrdinalIgnoreCase))
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                }
                // A statement matching none of the prefixes above is printed in whatever color the
                // console already had; the color is restored right after so later output is
                // unaffected.
                Console.WriteLine(consoleLog);
                // 还原背景色
                Console.ForegroundColor = originalColor;
                App.PrintToMiniProfiler("SqlSugar", "Info", consoleLog);
            };
            db.Aop.OnError = (ex) =>
            {
                // Errors that carry no parameter array are not logged at all; the cast below
                // expects Parametres to hold a SugarParameter array.
                if (ex is null || ex.Parametres is null) return;
                var consoleLog = $"【{DateTime.Now}——错误SQL】\r\n{UtilMethods.GetNativeSql(ex.Sql, (SugarParameter[])ex.Parametres)}\r\n";
                // 获取原有背景色
                var originalColor = Console.ForegroundColor;
                // 设置背景色为红色
                Console.ForegroundColor = ConsoleColor.DarkRed;
                Console.WriteLine(consoleLog);
                // 还原背景色
                Console.ForegroundColor = originalColor;
                App.PrintToMiniProfiler("SqlSugar", "Error", consoleLog);
            };
            // Runs after each statement, but only statements slower than 5 seconds are reported;
            // for example, 5.2 s is printed and 4.9 s is ignored.
            db.Aop.OnLogExecuted = (sql, pars) =>
            {
                // 执行时间超过5秒时
                if (db.Ado.SqlExecutionTime.TotalSeconds > 5)
                {
                    // 代码CS文件名
                    var fileName = db.Ado.SqlStackTrace.FirstFileName;
                    // 代码行数
                    var fileLine = db.Ado.SqlStackTrace.FirstLine;
                    // 方法名
                    var fileMethod = db.Ado.SqlStackTrace.FirstMethodName;
                    // The file, line and method come from the first entry of the SQL stack trace
                    // SqlSugar records for the statement, and the entry is tagged Slow in
                    // MiniProfiler.
                    var consoleLog = $"【{DateTime.Now}——超时SQL】\r\n【所在文件名】：{fileName}\r\n【代码行数】：{fileLine}\r\n【方法名】：{fileMethod}\r\n" +
                        $"【SQL语句】：{UtilMethods.GetNativeSql(sql, pars)}";
                    // 获取原有背景色
                    var originalColor = Console.ForegroundColor;
                    // 设置背景色为红色
                    Console.ForegroundColor = ConsoleColor.DarkYellow;
                    Console.WriteLine(consoleLog);
                    // 还原背景色
                    Console.ForegroundColor = originalColor;
                    App.PrintToMiniProfiler("SqlSugar", "Slow", consoleLog);
                }
            };
        }
        // SqlSugar calls this once for each column of the entity being written, with PropertyName
        // naming that column, so every branch below looks at one column at a time; only inserts
        // and updates by object are handled, and other operation types pass through untouched.
        db.Aop.DataExecuting = (oldValue, entityInfo) =>
        {
            if (entityInfo.OperationType == DataFilterType.InsertByObject)
            {
                // Marks that a branch below has already dealt with this column, which keeps the
                // default-value fill at the end from touching it.
                var setValue = false;
                // 雪花Id// 自增
                if (entityInfo.EntityColumnInfo.IsPrimarykey && entityInfo.EntityColumnInfo.PropertyInfo.PropertyType == typeof(long) && !entityInfo.EntityColumnInfo.IsIdentity)
                {
                    // A caller-assigned id is kept; only null or 0 is replaced by the next
                    // snowflake id, so an entity with Id = 0 gets a fresh long from YitIdHelper.
                    object? id = entityInfo.EntityColumnInfo.PropertyInfo.GetValue(entityInfo.EntityValue);
                    if (id == null || (long)id == 0)
                    {
                        entityInfo.SetValue(YitIdHelper.NextId());
                    }
                    // Set even when the caller's id was kept, so the default fill never runs for
                    // the key.
                    setValue = true;
                }

                // 当前时间
                if (entityInfo.PropertyName is "CreateTime")
                {
                    // CreateTime is always overwritten with the local server time, even if the
                    // caller supplied one.
                    entityInfo.SetValue(DateTime.Now);
                    setValue = true;
                }
                // 当前时间
                if (entityInfo.PropertyName is "LatestTime")
                {
                    entityInfo.SetValue(DateTime.Now);
                    setValue = true;
                }

                // Tenant, creator and organization columns are filled only when there is a current
                // user; without one they keep their values or fall to the default fill below.
                if (App.User != null)
                {
                    // 租户Id
                    if (entityInfo.PropertyName == "TenantId")
                    {
                        // 可空类型
                        if (entityInfo.EntityValue.TenantId == null || entityInfo.EntityValue.TenantId == 0)
                        {
                            // The tenant comes from the token claim or, failing that, the TenantId
                            // request header; with neither it is 0.
                            long tenantId = GetValue<long>("TenantId");

                            // 适配可空类型
                            if (entityInfo.EntityColumnInfo.IsNullable)
                            {
                                // A nullable column receives the looked-up value as is, including
                                // 0, while a non-nullable one gets it only when positive and
                                // otherwise the empty value GetEmpty returns for the property
                                // type.
                                entityInfo.SetValue(tenantId);
                            }
                            else
                            {
                                entityInfo.SetValue(tenantId > 0 ? tenantId : entityInfo.EntityColumnInfo.PropertyInfo.PropertyType.GetEmpty());
                            }
                        }
                        setValue = true;
                    }
                    else if (entityInfo.PropertyName is "CreateBy")
                    {
                        // The creator is taken from the UserId claim only when the entity has
                        // none; an explicitly set CreateBy is left alone.
                        if (entityInfo.EntityValue.CreateBy == 0 || entityInfo.EntityValue.CreateBy == null)
                        {
                            string? userId = App.User.FindFirst("UserId")?.Value;

                            // 适配可空类型
                            if (entityInfo.EntityColumnInfo.IsNullable)
                            {
                                entityInfo.SetValue(userId);
                            }
                            else
                            {
                                // When the claim is missing, a non-nullable column gets the empty
                                // value for its type instead of null.
                                entityInfo.SetValue(userId ?? entityInfo.EntityColumnInfo.PropertyInfo.PropertyType.GetEmpty());
                            }
                        }
                        setValue = true;
                    }
                    else if (entityInfo.PropertyName is "CreateUserName")
                    {
                        if (string.IsNullOrWhiteSpace(entityInfo.EntityValue.CreateUserName))
                        {
                            // Uses the RealName claim; a blank CreateUserName counts as missing,
                            // so whitespace is replaced too.
                            string? realName = App.User.FindFirst("RealName")?.Value;

                            // 适配可空类型
                            if (entityInfo.EntityColumnInfo.IsNullable)
                            {
                                entityInfo.SetValue(realName);
                            }
                            else
                            {
                                entityInfo.SetValue(realName ?? entityInfo.EntityColumnInfo.PropertyInfo.PropertyType.GetEmpty());
                            }
                        }
                        setValue = true;
                    }

                    // 组织架构ID
                    else if (entityInfo.PropertyName is "CreateOrgId")
                    {
                        // 可空类型
                        if (entityInfo.EntityValue.CreateOrgId == 0 || entityInfo.EntityValue.CreateOrgId == null)
                        {
                            // Organization id and name go through GetValue, so unlike the user
                            // fields they can also come from request headers.
                            long orgId = GetValue<long>("OrganizationId");

                            // 适配可空类型
                            if (entityInfo.EntityColumnInfo.IsNullable)
                            {
                                entityInfo.SetValue(orgId);
                            }
                            else
                            {
                                entityInfo.SetValue(orgId > 0 ? orgId : entityInfo.EntityColumnInfo.PropertyInfo.PropertyType.GetEmpty());
                            }
                        }
                        setValue = true;
                    }
                    // 组织架构名称
                    else if (entityInfo.PropertyName is "CreateOrgName")
                    {
                        if (string.IsNullOrWhiteSpace(entityInfo.EntityValue.CreateOrgName))
                        {
                            string? orgName = GetValue("OrganizationName");

                            // 适配可空类型
                            if (entityInfo.EntityColumnInfo.IsNullable)
                            {
                                entityInfo.SetValue(orgName);
                            }
                            else
                            {
                                // For a non-nullable column a blank claim or header value is
                                // treated like a missing one.
                                entityInfo.SetValue(!string.IsNullOrWhiteSpace(orgName) ? orgName : entityInfo.EntityColumnInfo.PropertyInfo.PropertyType.GetEmpty());
                            }
                        }
                        setValue = true;
                    }
                }
                // These two run on every column pass of an insert, after the branches above;
                // SetRetrieval acts only on the RetrievalCode column, while SetDataIntegrityValue
                // hashes the whole entity each time, so IntegrityValue reflects the entity as it
                // stands at that pass.
                SetRetrieval(entityInfo);
                SetDataIntegrityValue(entityInfo, passwordAssessmentFactory);
                // 设置其他字段默认值
                if (!setValue && !entityInfo.EntityColumnInfo.IsNullable)
                {
                    // Any other non-nullable column still null at this point gets the empty value
                    // for its type, so the insert does not send null for it.
                    object? fieldValue = entityInfo.EntityColumnInfo.PropertyInfo.GetValue(entityInfo.EntityValue);
                    if (fieldValue == null)
                    {
                        entityInfo.SetValue(entityInfo.EntityColumnInfo.PropertyInfo.PropertyType.GetEmpty());
                    }
                }
            }
            // Update handling does not touch CreateTime, CreateBy or the tenant, so an update by
            // object writes whatever those properties carry, and no integrity hash is computed
            // here.
            if (entityInfo.OperationType == DataFilterType.UpdateByObject)
            {
                var setValue = false;
                if (entityInfo.PropertyName is "ModifyTime")
                {
                    entityInfo.SetValue(DateTime.Now);
                    setValue = true;
                }
                // 当前时间
                if (entityInfo.PropertyName is "LatestTime")
                {
                    entityInfo.SetValue(DateTime.Now);
                    setValue = true;
                }

                // 处理 CreateBy，ModifyBy 修改问题，
                if (App.User != null)
                {
                    // The modifier is overwritten from the claim on every update when a value
                    // exists; with no claim the entity's own value is kept, and setValue is still
                    // set so the default fill skips the column.
                    if (entityInfo.PropertyName == "ModifyBy")
                    {
                        string? userId = App.User.FindFirst("UserId")?.Value;
                        if (userId.HasVal())
                        {
                            entityInfo.SetValue(userId);
                        }
                        setValue = true;
                    }
                    else if (entityInfo.PropertyName is "ModifyUserName")
                    {
                        string? realName = App.User.FindFirst("RealName")?.Value;
                        if (realName.HasVal())
                        {
                            entityInfo.SetValue(realName);
                        }
                        setValue = true;
                    }
                }
                SetRetrieval(entityInfo);
                // 设置其他字段默认值
                if (!setValue && !entityInfo.EntityColumnInfo.IsNullable)
                {
                    // Same fallback as for inserts: non-nullable columns that are still null get
                    // the empty value for their type.
                    object? fieldValue = entityInfo.EntityColumnInfo.PropertyInfo.GetValue(entityInfo.EntityValue);
                    if (fieldValue == null)
                    {
                        entityInfo.SetValue(entityInfo.EntityColumnInfo.PropertyInfo.PropertyType.GetEmpty());
                    }
                }
            }
        };

        // 特定账号类型不添加查询过滤器
        if (App.User?.FindFirst("AccountType")?.Value == 999.ToString()) return db;

        // 全局设置软删除
        db.QueryFilter.AddTableFilter<IDeleted>(u => u.IsDeleted == false);
        // 多租户数据过滤器
        var sysTenantId = App.GetConfig<long>("SysTenantId", true);
        // The tenant filter is skipped when the request carries no tenant or carries the
        // configured SysTenantId, so the system tenant sees every tenant's rows; with SysTenantId
        // 100, a tenant of 100 adds nothing, while 200 limits ITenantId tables to TenantId 200.
        var tenantId = GetValue<long>("TenantId");
        if (tenantId > 0 && sysTenantId != tenantId)
        {
            // tenantId is captured by the expression, so the filter stays bound to this request's
            // tenant for the life of this client.
            db.QueryFilter.AddTableFilter<ITenantId>(u => u.TenantId == tenantId);
        }
        // 机构数据过滤器
        SetOrganizationEntityFilter(db);
        // 自定义实体过滤器
        SetCustomEntityFilter(db);
        return db;
    }

    /// <summary>
    /// 设置差异日志
    /// </summary>
    /// <param name="db"></param>
    /// <param name="config"></param>
    /// <returns></returns>
    public static ISqlSugarClient SetDbDiffLog(this ISqlSugarClient db, DbConnectionConfig config)
    {
        // With diff logging disabled in the connection settings, no hook is set and the client is
        // returned unchanged.
        if (!config.DbSettings.EnableDiffLog) return db;
        // The handler is an async lambda assigned to a callback SqlSugar cannot await, so the log
        // write may finish after the statement that triggered it has returned.
        db.Aop.OnDiffLogEvent = async (u) =>
        {
            // An insert has no before data to compare with.
            for (int i = 0; u.BeforeData != null && i < u.AfterData.Count; i++)
            {
                List<DiffLogColumnInfo> afterColumns = u.AfterData[i].Columns;
                List<DiffLogColumnInfo> beforeColumns = u.BeforeData[i].Columns;
                // Unchanged columns are removed from both lists so only changed ones are logged;
                // columns are paired by position, and j steps back after a removal because the
                // next column has moved into slot j. For example, before [Name=a, Age=1] and after
                // [Name=a, Age=2] leave only Age.
                for (int j = 0; j < afterColumns.Count; j++)
                {
                    if (Equals(afterColumns[j].Value, beforeColumns[j].Value))
                    {
                        beforeColumns.Remove(beforeColumns[j]);
                        afterColumns.Remove(afterColumns[j]);
                        j--;
                    }
                }
            }
            // 记录日志
            WriteDiffLogRequest request = new()
            {
                AfterData = JSON.Serialize(u.AfterData),
                BeforeData = JSON.Serialize(u.BeforeData),
                BusinessData = JSON.Serialize(u.BusinessData),
                DiffType = u.DiffType.ToString(),
                Sql = UtilMethods.GetNativeSql(u.Sql, u.Parameters),
                Parameters = JSON.Serialize(u.Parameters),
                Elapsed = u.Time.HasValue ? (long)u.Time.Value.TotalMilliseconds : 0,
            };
            // A registered ILogClient receives the log; otherwise the row is inserted into the
            // DiffLog table through CopyNew, a separate client built from this one's settings.
            // Elapsed is whole milliseconds, so 1.5 s becomes 1500, and it is 0 when no time was
            // recorded.
            var logClient = App.GetService<ILogClient>();
            if (logClient != null)
            {
                await logClient.WriteAsync(request);
            }
            else
            {
                // 写入差异日志
                await db.CopyNew().Insertable<DiffLog>(request.Adapt<DiffLog>()).ExecuteCommandAsync();
            }

            // The serialized request is echoed to the console whichever sink stored it; ResetColor
            // restores the default colors rather than the previous ones.
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($"{DateTime.Now}\r\n*****开始差异日志*****\r\n{Environment.NewLine}{JSON.Serialize(request)}{Environment.NewLine}*****结束差异日志*****\r\n");
            Console.ResetColor();
        };
        return db;
    }
    /// <summary>
    /// 机构数据范围过滤器
    /// </summary>
    /// <param name="db"></param>
    public static void SetOrganizationEntityFilter(this ISqlSugarClient db)
    {
        // SetDataScopeFilter both returns the user's widest data scope and, for scope 4, already
        // adds its own per-user filters; scopes 0 and 4 therefore add no organization filter here.
        int setFilter = SetDataScopeFilter(db);
        if (setFilter == 0 || setFilter == 4) return;
        // 添加机构数据过滤器
        var userId = App.User?.FindFirst("UserId")?.Value;
        if (string.IsNullOrWhiteSpace(userId)) return;

        // Keyed by connection ConfigId and user id, so each user's filters are built from their
        // own organization list on each connection.
        var cacheKey = $"db:{db.CurrentConnectionConfig.ConfigId}:orgList:{userId}";
        var multiTenantOrgFilter = CacheUtil.Cache.Get<ConcurrentDictionary<Type, LambdaExpression>>(cacheKey);
        if (multiTenantOrgFilter == null)
        {
            // With scope 1 the filters are never built here, but a cached entry is still
            // reapplied, because the cache is checked first.
            if (setFilter == 1) return;
            IEnumerable<long> orgIds = new List<long>();
            // 因为此初始化部分为单例模式
            Scoped.Create((_, scope) =>
            {
                var serviceProvider = scope.ServiceProvider;
                var service = serviceProvider.GetRequiredService<IOrganizationClient>();
                // The async call is waited on synchronously inside a new service scope; with no
                // organizations nothing is added or cached, so the lookup repeats on the next
                // client.
                orgIds = service.GetUserOrgIdsAsync().GetAwaiter().GetResult();
            });
            if (!orgIds.HasVal()) return;

            // 获取实现了 ICreateOrgId 接口的所有类
            var implementedTypes = App.EffectiveTypes.Where(u => !u.IsInterface && !u.IsAbstract && u.IsClass && u.Implemented<ICreateOrgId>());
            if (!implementedTypes.Any()) return;

            multiTenantOrgFilter = new ConcurrentDictionary<Type, LambdaExpression>();
            foreach (var it in implementedTypes)
            {
                var entityTenant = it.GetCustomAttribute<TenantAttribute>();
                // Entities bound to another connection by TenantAttribute are skipped; entities
                // without the attribute get the filter on every connection.
                if (entityTenant != null && db.CurrentConnectionConfig.ConfigId.ToString() != entityTenant.configId.ToString()) continue;

                // GetConditionExpression builds a lambda for this entity type from the user's
                // organization ids, with OwnerOrganizationAttribute as its type argument.
                var filter = SqlSugarFilterExtension.GetConditionExpression<OwnerOrganizationAttribute>(it, orgIds);
                // 多租户模式通过 QueryFilter AddTableFilter 方式添加查询过滤器
                db.QueryFilter.AddTableFilter(it, filter);

                multiTenantOrgFilter.TryAdd(it, filter);
            }
            // The map is cached only after all types are processed; the else branch replays it
            // onto later clients with no reflection or service calls.
            CacheUtil.Cache.Add(cacheKey, multiTenantOrgFilter, -1);
        }
        else
        {
            foreach (var orgFilter in multiTenantOrgFilter)
            {
                db.QueryFilter.AddTableFilter(orgFilter.Key, orgFilter.Value);
            }
        }
    }

    /// <summary>
    /// 添加自定义实体过滤器
    /// </summary>
    /// <param name="db"></param>
    public static void SetCustomEntityFilter(this ISqlSugarClient db)
    {
        // userId may be null, in which case every call without a user shares the key ending in
        // custom:.
        var userId = App.User?.FindFirst("UserId")?.Value;
        var cacheKey = $"db:{db.CurrentConnectionConfig.ConfigId}:custom:{userId}";
        var customFilters = CacheUtil.Cache.Get<List<TableFilterItem<object>>>(cacheKey);

        if (customFilters == null)
        {
            // 获取实现了 IEntityFilter 接口的所有类
            var implementedTypes = App.EffectiveTypes.Where(u =>
                !u.IsInterface && !u.IsAbstract && u.IsClass && u.GetInterfaces().Any(i => i.HasImplementedRawGeneric(typeof(IEntityFilter))));
            if (!implementedTypes.Any()) return;

            customFilters = new List<TableFilterItem<object>>();

            foreach (var type in implementedTypes)
            {
                // Each filter class needs a public parameterless constructor, or
                // Activator.CreateInstance throws; AddEntityFilter is called with no arguments,
                // and a class whose call yields no IList is skipped.
                var instance = Activator.CreateInstance(type);
                var method = type.GetMethod("AddEntityFilter");
                var filters = method?.Invoke(instance, null) as System.Collections.IList;

                if (filters == null) continue;

                foreach (var filter in filters.Cast<object>())
                {
                    // Each element must be a TableFilterItem<object>, or this cast throws; the
                    // entity type is then read from the item's non-public type property by
                    // reflection.
                    var tenantFilter = (TableFilterItem<object>)filter;
                    var entityType = filter.GetType().GetProperty("type", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(filter) as Type;
                    var entityTenant = entityType?.GetCustomAttribute<TenantAttribute>();
                    // A filter is kept when its entity's TenantAttribute names this connection;
                    // when the entity has no such attribute or its type could not be read, it is
                    // kept only on the connection whose ConfigId equals the fixed string here.
                    if ((entityTenant != null && db.CurrentConnectionConfig.ConfigId.ToString() != entityTenant.configId.ToString())
                        || (entityTenant == null && db.CurrentConnectionConfig.ConfigId.ToString() != "1300000000001")) continue;

                    customFilters.Add(tenantFilter);
                    db.QueryFilter.Add(tenantFilter);
                }
            }
            // Cached per connection and user; the else branch re-adds the same filter items to
            // later clients.
            CacheUtil.Cache.Add(cacheKey, customFilters, -1);
        }
        else
        {
            customFilters.ForEach(u => db.QueryFilter.Add(u));
        }
    }
    /// <summary>
    /// 设置数据范围过滤器
    /// </summary>
    /// <param name="db"></param>
    private static int SetDataScopeFilter(this ISqlSugarClient db)
    {
        // Starts at 1, which is returned as is when there is no signed-in user.
        var maxDataScope = 1;
        var userId = App.User?.FindFirst("UserId")?.Value;
        if (string.IsNullOrWhiteSpace(userId)) return maxDataScope;
        maxDataScope = App.GetRequiredService<Rendanix.Caching.ICacheService>().Get<int>($"sys_role_maxDataScope:{userId}");
        if (maxDataScope == 0)
        {
            // A 0 from the cache is treated as not yet loaded: GetUserOrgIdsAsync runs in a fresh
            // scope with its result discarded, then the same key is read again, and if it is still
            // 0, the caller adds no organization filter.
            Scoped.Create((_, scope) =>
            {
                var serviceProvider = scope.ServiceProvider;
                serviceProvider.GetRequiredService<IOrganizationClient>().GetUserOrgIdsAsync().GetAwaiter().GetResult();
                maxDataScope = serviceProvider.GetRequiredService<Rendanix.Caching.ICacheService>().Get<int>($"sys_role_maxDataScope:{userId}");
            });
        }
        // Distinct from the orgList key used by SetOrganizationEntityFilter, so the two kinds of
        // cached filters never overwrite each other.
        var cacheKey = $"db:{db.CurrentConnectionConfig.ConfigId}:dataScope:{userId}";

        // Scope 4 builds, for each ICreateOrgId entity, a condition using OwnerUserAttribute and
        // the current user id, which must parse as a long or long.Parse throws.
        if (maxDataScope == 4)
        {
            var multiTenantOrgFilter = CacheUtil.Cache.Get<ConcurrentDictionary<Type, LambdaExpression>>(cacheKey);
            if (multiTenantOrgFilter == null)
            {
                // 获取实现了 ICreateOrgId 接口的所有类
                var implementedTypes = App.EffectiveTypes.Where(u => !u.IsInterface && !u.IsAbstract && u.IsClass && u.Implemented<ICreateOrgId>());
                if (!implementedTypes.Any()) return maxDataScope;

                multiTenantOrgFilter = new ConcurrentDictionary<Type, LambdaExpression>();
                foreach (var it in implementedTypes)
                {
                    var entityTenant = it.GetCustomAttribute<TenantAttribute>();
                    if (entityTenant != null && db.CurrentConnectionConfig.ConfigId.ToString() != entityTenant.configId.ToString()) continue;

                    var filter = SqlSugarFilterExtension.GetConditionExpression<OwnerUserAttribute>(it, new List<long> { long.Parse(userId) });
                    // 多租户模式通过 QueryFilter AddTableFilter 方式添加查询过滤器
                    db.QueryFilter.AddTableFilter(it, filter);

                    multiTenantOrgFilter.TryAdd(it, filter);
                }
                CacheUtil.Cache.Add(cacheKey, multiTenantOrgFilter, -1);
            }
            else
            {
                foreach (var orgFilter in multiTenantOrgFilter)
                {
                    db.QueryFilter.AddTableFilter(orgFilter.Key, orgFilter.Value);
                }
            }
        }
        // The caller decides from this value: 0 and 4 stop organization filtering, 1 stops it
        // unless filters are cached, and any other value builds them.
        return maxDataScope;
    }

    /// <summary>
    /// 从当前会话上下文中获取值（httpcontext or token）
    /// </summary>
    /// <param name="type"></param>
    /// <typeparam name="TValue"></typeparam>
    /// <returns></returns>
    private static TValue GetValue<TValue>(string type)
    {
        string? value = string.Empty;

        // 兼容 HTTP请求 from-data,emumlate请求value=0，无法使用HasValue判断
        if (App.HttpContext != null)
        {
            // The token's claim wins; a request header is read only when the token has no such claim.
            StringValues valueStr = string.Empty;
            // The claim is read first, and the header of the same name only when the claim is
            // missing or blank; outside an HTTP request the value stays empty and default is
            // returned.
            value = App.HttpContext.User.FindFirst(type)?.Value;
            if (string.IsNullOrWhiteSpace(value) && App.HttpContext.Request.Headers.TryGetValue(type, out valueStr))
            {
                value = valueStr;
            }
        }
        // A blank value yields default(TValue), such as 0 for long and null for string; otherwise
        // ChangeType converts it, so a header TenantId: 42 gives 42L.
        return !string.IsNullOrWhiteSpace(value) ? value.ChangeType<TValue>() : default;
    }

    /// <summary>
    /// 从当前会话上下文中获取值（httpcontext or token）
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    private static string GetValue(string type)
    {
        // Shortcut for string lookups such as OrganizationName; a missing value comes back null.
        return GetValue<string>(type);
    }

    /// <summary>
    /// 设置检索拼音
    /// </summary>
    /// <param name="entityInfo"></param>
    private static void SetRetrieval(DataFilterModel entityInfo)
    {
        // Acts only on the RetrievalCode column, taking its source text from the property that the
        // column's RetrievalAttribute names in Field.
        if (entityInfo != null && entityInfo.PropertyName == "RetrievalCode")
        {
            object entity = entityInfo.EntityValue;
            Type entityType = entity.GetType();
            RetrievalAttribute? rAttr = entityInfo.GetAttribute<RetrievalAttribute>();
            if (entity != null && rAttr != null && entityType != null)
            {
                PropertyInfo? matchSourceProp = entityType.GetProperty(rAttr.Field);
                if (matchSourceProp != null)
                {
                    object? val = matchSourceProp.GetValue(entity);
                    if (val != null)
                    {
                        string? szHZ = val.ToString();
                        if (!string.IsNullOrWhiteSpace(szHZ))
                        {
                            // Both formats use lowercase pinyin without tone marks; First keeps
                            // only the first character of the converted string, and any other
                            // format stores all of it. The text is trimmed first, and a missing,
                            // null or blank source leaves the column untouched.
                            switch (rAttr.Format)
                            {
                                case RetrievalFormat.First:
                                    entityInfo.SetValue(Pinyin.GetString(szHZ.Trim(), PinyinFormat.LOWERCASE | PinyinFormat.WITHOUT_TONE).First().ToString()); break;
                                default:
                                    entityInfo.SetValue(Pinyin.GetString(szHZ.Trim(), PinyinFormat.LOWERCASE | PinyinFormat.WITHOUT_TONE)); break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 设置密码信息
    /// </summary>
    /// <param name="entityInfo"></param>
    /// <param name="factory"></param>
    public static void SetDataIntegrityValue(DataFilterModel entityInfo, IDataPasswordAssessmentFactory factory)
    {
        // Read from configuration on every call and passed to the factory, which returns the
        // object that computes the integrity value.
        var assessmentProgram = App.GetConfig<string>("CryptogramAssessment:AssessmentProgram", false);

        if (entityInfo != null && factory != null)
        {
            var criterion = factory.Create(assessmentProgram);
            // The entity's own fields are hashed, not those of the DataFilterModel that carries it.
            object entity = entityInfo.EntityValue;
            // Properties without OrderIgnoreAttribute are sorted by name, so the string is the
            // same whatever order reflection returns them in.
            var properties = entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<OrderIgnoreAttribute>() == null)
                .OrderBy(p => p.Name)
                .ToList();
            var dataIntegrityBuilder = new StringBuilder();

            foreach (var property in properties)
            {
                var propValue = property.GetValue(entity)?.ToString() ?? string.Empty;
                // Each property becomes Name=value joined by &, with null written as empty; Age=3
                // and Name=null give Age=3&Name= once the trailing & is dropped.
                dataIntegrityBuilder.Append($"{property.Name}={propValue}&");
            }

            // 移除结尾多余的 '&'
            if (dataIntegrityBuilder.Length > 0)
                dataIntegrityBuilder.Length--;

            // The result is stored only when the entity has a writable IntegrityValue property;
            // otherwise it is discarded.
            var dataIntegrityValue = criterion.IntegrityProtection(dataIntegrityBuilder.ToString());

            var targetProperty = entity.GetType().GetProperty("IntegrityValue");
            if (targetProperty != null && targetProperty.CanWrite)
            {
                targetProperty.SetValue(entity, dataIntegrityValue);
            }
        }
    }
}
