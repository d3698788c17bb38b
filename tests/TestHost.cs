/*
 * Builds a dependency-injection container the way a back end would, then opens fake request scopes
 * against it. Start resets the shared cache and static test state, and layers the given settings
 * over appsettings.json. It registers services and publishes the provider through App. Request
 * puts a claims-bearing HttpContext on the accessor until its scope is disposed. The remaining
 * helpers read and clear tables through the root SqlSugar client.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Rendanix.Service;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rendanix.DataAccess.SqlSugar.Tests;

/// <summary>Joins the layer as a back end does: settings, AddInject, AddSqlSugar, request scopes.</summary>
public static class TestHost
{
    public const string Main = "1300000000001";

    /// <summary>
    /// The configure callback runs after AddInject and the test client but before AddSqlSugar, so
    /// its registrations are in place when AddSqlSugar runs.
    /// </summary>
    public static IServiceProvider Start(Dictionary<string, string> settings = null, Action<IServiceCollection> configure = null)
    {
        NewLife.Caching.Cache.Default.Clear();
        TestOrganizationClient.Scope = 1;
        TestOrganizationClient.OrgIds = new();
        App.RootServices = null;
        App.Configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").AddInMemoryCollection(settings).Build();
        var services = new ServiceCollection().AddLogging();
        services.AddInject();
        // Registered after AddInject, so a single resolved IOrganizationClient gets this later
        // descriptor.
        services.AddTransient<IOrganizationClient, TestOrganizationClient>();
        configure?.Invoke(services);
        services.AddSqlSugar();
        App.RootServices = services.BuildServiceProvider();
        Accessor.HttpContext = null;
        return App.RootServices;
    }

    /// <summary>A request scope whose HttpContext carries these claims (name, value, name, value...).</summary>
    public static IServiceScope Request(params string[] claims) => Request(claims, null);

    /// <summary>
    /// Claims are paired by Chunk(2): "UserId","7","Name","a" gives two claims. An odd count leaves
    /// a one-item chunk, and c[1] then throws.
    /// </summary>
    public static IServiceScope Request(string[] claims, Dictionary<string, string> headers)
    {
        var scope = App.RootServices.CreateScope();
        var context = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity(claims.Chunk(2).Select(c => new Claim(c[0], c[1])), "test"))
        };
        foreach (var header in headers ?? new()) context.Request.Headers[header.Key] = header.Value;
        Accessor.HttpContext = context;
        return new RequestScope(scope);
    }

    private static IHttpContextAccessor Accessor => App.RootServices.GetRequiredService<IHttpContextAccessor>();

    /// <summary>Ends the request: the HttpContext goes with the scope.</summary>
    private sealed class RequestScope(IServiceScope scope) : IServiceScope
    {
        public IServiceProvider ServiceProvider => scope.ServiceProvider;

        public void Dispose()
        {
            // The context is cleared before the scope is disposed, so no request is left current
            // once the scope ends.
            Accessor.HttpContext = null;
            scope.Dispose();
        }
    }

    public static SqlSugarRepository<T> Repository<T>(this IServiceScope scope) where T : class, IDataEntity, new()
        => scope.ServiceProvider.GetRequiredService<SqlSugarRepository<T>>();

    /// <summary>The root client's provider for a connection, outside any request.</summary>
    public static SqlSugarProvider Db(string configId = Main) => ((SqlSugarClient)SqlSugarContext.Tenant).GetConnection(configId);

    /// <summary>
    /// Removes every row through raw SQL.
    /// </summary>
    public static void Clear(string table, string configId = Main) => Db(configId).Ado.ExecuteCommand($"DELETE FROM `{table}`");

    /// <summary>All rows of an entity's table, no filters.</summary>
    public static List<T> All<T>(string configId = Main) where T : class, new()
    {
        var db = Db(configId);
        // Query filters are backed up and removed so that filtered rows are returned too, and the
        // finally block restores them even if the query throws.
        db.QueryFilter.ClearAndBackup();
        try { return db.Queryable<T>().ToList(); }
        finally { db.QueryFilter.Restore(); }
    }
}

/// <summary>The back end's organisation service, as the tests need it: sets the data scope, gives org ids.</summary>
public class TestOrganizationClient(ICacheService cache) : IOrganizationClient
{
    /// <summary>
    /// Static fields are shared by every instance; Start resets Scope and OrgIds but not Calls.
    /// </summary>
    public static int Scope = 1;
    public static List<long> OrgIds = new();
    public static int Calls;

    public Task<List<long>> GetUserOrgIdsAsync()
    {
        Calls++;
        // Caches Scope per user, e.g. UserId 7 gives key "sys_role_maxDataScope:7".
        cache.Set($"sys_role_maxDataScope:{App.User.FindFirst("UserId").Value}", Scope);
        return Task.FromResult(OrgIds);
    }
}
