/*
 * Checks the unit of work and the database maintenance rules. Work opens a transaction and writes
 * through both repositories of one request, then rolls back or commits before OnCompleted. Only
 * the committed rows should remain. The maintenance tests check underscore column names, nullable
 * columns, settings forced onto the first connection, and creating a tenant database. They also
 * check that adding foreign keys can be repeated and that the keys enforce and cascade.
 */
using Furion.DatabaseAccessor;
using Rendanix.DataAccess.SqlSugar.Configuration;

namespace Rendanix.DataAccess.SqlSugar.Tests;

public class TransactionTests
{
    [Fact]
    public void Unit_of_work_commits_or_rolls_back_both_repositories_of_a_request()
    {
        TestHost.Start();
        TestHost.Clear("test_item");
        TestHost.Clear("test_note");
        void Work(bool commit)
        {
            using var scope = TestHost.Request();
            var unitOfWork = scope.ServiceProvider.GetRequiredService<IUnitOfWork>();
            // Both repositories join this transaction because they come from the same request
            // scope.
            unitOfWork.BeginTransaction(null, null);
            scope.Repository<TestItem>().Insert(new[] { new TestItem { Name = commit ? "kept" : "dropped" } });
            scope.Repository<TestNote>().Insert(new[] { new TestNote { Text = commit ? "kept" : "dropped" } });
            if (commit) unitOfWork.CommitTransaction(null, null);
            else unitOfWork.RollbackTransaction(null, null);
            unitOfWork.OnCompleted(null, null);
        }
        // The rollback runs first, so only "kept" rows may remain in each table.
        Work(false);
        Work(true);
        Assert.Equal("kept", TestHost.All<TestItem>().Single().Name);
        Assert.Equal("kept", TestHost.All<TestNote>().Single().Text);

        using var request = TestHost.Request();
        var transaction = new SqlTransaction(request.ServiceProvider);
        // A request's SqlTransaction reports a tenant, and the test rolls it back to leave nothing
        // open.
        Assert.True(transaction.HasTenant());
        transaction.Rollback();
    }
}

public class MaintenanceTests
{
    [Fact]
    public void Db_config_names_with_underlines_marks_nullable_columns_and_forces_the_settings()
    {
        TestHost.Start(new()
        {
            ["DbConnection:ConnectionConfigs:0:MoreSettings:IsAutoRemoveDataCache"] = "false",
            ["DbConnection:ConnectionConfigs:0:MoreSettings:MaxParameterNameLength"] = "20"
        });
        var columns = TestHost.Db().EntityMaintenance.GetEntityInfo<TestItem>().Columns.ToDictionary(c => c.PropertyName);
        // With underscore naming, CreateTime becomes create_time and RetrievalCode becomes
        // retrieval_code.
        Assert.Equal(("create_time", "retrieval_code"), (columns["CreateTime"].DbColumnName, columns["RetrievalCode"].DbColumnName));
        Assert.True(columns["Remark"].IsNullable);
        Assert.False(columns["Name"].IsNullable);
        var settings = SqlSugarContext.DbConnectionOptions.ConnectionConfigs[0].MoreSettings;
        // IsAutoRemoveDataCache is forced on even though the configuration sets it to false, while
        // MaxParameterNameLength 20 is kept.
        Assert.True(settings.IsAutoRemoveDataCache && settings.IsAutoDeleteQueryFilter && settings.IsAutoUpdateQueryFilter);
        Assert.Equal(20, settings.MaxParameterNameLength);

        var config = new DbConnectionConfig { DbSettings = new() { EnableUnderLine = true } };
        config.SetDbConfig();
        var entity = new EntityInfo { DbTableName = "OrderLine" };
        config.ConfigureExternalServices.EntityNameService(typeof(TestItem), entity);
        // OrderLine becomes order_line, while sys_User below is expected to stay as given.
        Assert.Equal("order_line", entity.DbTableName);
        entity.DbTableName = "sys_User";
        config.ConfigureExternalServices.EntityNameService(typeof(TestItem), entity);
        Assert.Equal("sys_User", entity.DbTableName);
    }

    [Fact]
    public void Tenant_database_gets_business_tables_only()
    {
        TestHost.Start();
        var config = new DbConnectionConfig
        {
            ConfigId = "tenant_init",
            DbType = DbType.MySql,
            ConnectionString = "Server=127.0.0.1;Port=3306;Database=rendanix_tenant_init;User ID=rendanix;Password=rendanix;Allow User Variables=true",
            DbSettings = new() { EnableUnderLine = true }
        };
        TestHost.Db().Ado.ExecuteCommand("DROP DATABASE IF EXISTS `rendanix_tenant_init`");

        // Creates the database and its tables through the tenant connection set up by this config.
        SqlSugarContext.Tenant.InitTenantDatabase(config);
        Assert.True(SqlSugarContext.Tenant.GetConnectionScope("tenant_init").DbMaintenance.AddForeignKeys(typeof(TestChild)));

        var tables = SqlSugarContext.Tenant.GetConnectionScope("tenant_init").DbMaintenance.GetTableInfoList().Select(t => t.Name).Order().ToList();
        // Exactly these five tables are expected, with none of the main-only ones.
        Assert.Equal(new[] { "test_child", "test_item", "test_note", "test_parent", "test_sealed" }, tables);
    }

    [Fact]
    public void Foreign_keys_are_added_and_added_again_with_their_rules()
    {
        TestHost.Start();
        var db = TestHost.Db();
        Assert.True(db.DbMaintenance.AddForeignKeys(typeof(TestChild)));
        // Adding the same foreign keys a second time still returns true.
        Assert.True(db.DbMaintenance.AddForeignKeys(typeof(TestChild)));

        TestHost.Clear("test_child");
        TestHost.Clear("test_parent");
        db.Insertable(new TestParent { Id = 1 }).ExecuteCommand();
        db.Insertable(new TestChild { Id = 1, ParentId = 1 }).ExecuteCommand();
        // The key rejects a child whose parent 99 does not exist.
        Assert.Throws<SqlSugarException>(() => db.Insertable(new TestChild { Id = 2, ParentId = 99 }).ExecuteCommand());
        db.Deleteable<TestParent>().ExecuteCommand();
        // Deleting the parent removes its child as well.
        Assert.Empty(TestHost.All<TestChild>());
    }
}
