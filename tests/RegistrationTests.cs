/*
 * Checks service registration and connection choice. Starting TestHost must create the main
 * database tables, the tenant database with only its own table, and the registrations for context,
 * client, repository and unit of work. Disposing a context must also roll back a transaction left
 * open.
 */
using Furion.DatabaseAccessor;
using Rendanix.DataAccess.SqlSugar.Options;

namespace Rendanix.DataAccess.SqlSugar.Tests;

public class RegistrationTests
{
    [Fact]
    public void AddSqlSugar_registers_the_layer_and_builds_database_and_tables()
    {
        var probe = new SqlSugarClient(new ConnectionConfig { ConfigId = "probe", DbType = DbType.MySql, ConnectionString = "Server=127.0.0.1;User ID=rendanix;Password=rendanix" });
        // Removing the tenant database and a test_item table first means the assertions below only
        // pass if Start builds them again.
        probe.Ado.ExecuteCommand("DROP DATABASE IF EXISTS `rendanix_tenant`");
        probe.DbMaintenance.DropTable("1300000000001.test_item");

        TestHost.Start();

        Assert.Equal(TestHost.Main, SqlSugarContext.DbConnectionOptions.ConnectionConfigs[0].ConfigId);
        Assert.Contains(TestHost.Db().DbMaintenance.GetTableInfoList().Select(t => t.Name), n => n == "test_item");
        var tenantTables = TestHost.Db("tenant_db").DbMaintenance.GetTableInfoList().Select(t => t.Name).ToList();
        // The tenant connection gets only tenant_only.
        Assert.Equal(new[] { "tenant_only" }, tenantTables);
        // The main database skips ignored_table and the tenant-only table.
        Assert.DoesNotContain(TestHost.Db().DbMaintenance.GetTableInfoList(), t => t.Name is "ignored_table" or "tenant_only");
        using var scope = TestHost.Request();
        Assert.IsType<SqlSugarContext>(scope.ServiceProvider.GetRequiredService<ISqlSugarContext>());
        // The client resolved from the scope is the same instance the context exposes.
        Assert.Same(scope.ServiceProvider.GetRequiredService<ISqlSugarContext>().Context, scope.ServiceProvider.GetRequiredService<ISqlSugarClient>());
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<TestItem>>());
        Assert.IsType<SqlSugarUnitOfWork>(scope.ServiceProvider.GetRequiredService<IUnitOfWork>());
    }
}

public class ContextTests
{
    [Fact]
    public async Task Context_takes_the_main_or_the_tenants_database_and_rolls_back_when_disposed()
    {
        TestHost.Start();
        TestHost.Clear("test_note");
        using (var scope = TestHost.Request())
            Assert.Equal(TestHost.Main, scope.ServiceProvider.GetRequiredService<ISqlSugarClient>().CurrentConnectionConfig.ConfigId);
        using (var scope = TestHost.Request("TenantId", "5"))
            Assert.Equal("tenant_db", scope.ServiceProvider.GetRequiredService<ISqlSugarClient>().CurrentConnectionConfig.ConfigId);

        using (TestHost.Request())
        {
            var context = new SqlSugarContext();
            context.Context.Ado.BeginTran();
            context.Context.Insertable(new TestNote { Text = "pending" }).ExecuteCommand();
            // The transaction was never committed, so disposing the context leaves test_note
            // empty.
            await context.DisposeAsync();
        }
        Assert.Empty(TestHost.All<TestNote>());
    }
}

/// <summary>The back end's tenant service: tenant 5 lives in the tenant connection, others in the main one.</summary>
public class TestTenantService : IDBTenantService
{
    public ISqlSugarClient GetTenantDbConnectionScope(long tenantId) => tenantId == 5 ? SqlSugarContext.Tenant.GetConnectionScope("tenant_db") : null;
}
