/*
 * Pins the rules at the edges. It covers empty and unmatched writes, claims against headers, diff
 * updates that skip nulls, and the system tenant seeing every row. It also covers per-engine
 * connection settings, the foreign key switch, foreign keys to missing tables, and which
 * OrderByField shapes GetList honours. Most tests start TestHost and clear their tables, and some
 * pass configuration keys to Start.
 */
using Rendanix.DataAccess.SqlSugar.Configuration;

namespace Rendanix.DataAccess.SqlSugar.Tests;

public class RuleTests
{
    [Fact]
    public async Task Empty_input_gives_false_and_an_unmatched_delete_gives_true()
    {
        TestHost.Start();
        TestHost.Clear("test_note");
        using var scope = TestHost.Request();
        var notes = scope.Repository<TestNote>();
        Assert.False(notes.Update(new List<TestNote>()));
        Assert.False(await notes.InsertAsync(new List<TestNote>()));
        Assert.False(await notes.UpdateAsync(Array.Empty<TestNote>()));
        Assert.Null(await notes.InsertReturnSnowflakeIdAsync(new List<TestNote>()));
        // An unmatched delete gives true, while the unmatched expression update below gives false.
        Assert.True(await notes.DeleteAsync(n => n.Rank == 1));
        Assert.False(notes.Update(n => new TestNote { Rank = 2 }, n => n.Rank == 1));
    }

    [Fact]
    public void Claims_win_over_headers_and_missing_values_stay_null_or_empty()
    {
        TestHost.Start();
        TestHost.Clear("test_item");
        // The claim TenantId 7 wins over the TenantId 8 request header.
        using (var scope = TestHost.Request(new[] { "UserId", "42", "TenantId", "7" }, new() { ["TenantId"] = "8" }))
            scope.Repository<TestItem>().Insert(new[] { new TestItem { Name = "header" } });
        using (var scope = TestHost.Request())
            scope.Repository<TestItem>().Insert(new[] { new TestItem { Name = "anonymous" } });

        var rows = TestHost.All<TestItem>().ToDictionary(i => i.Name);
        Assert.Equal(7L, rows["header"].TenantId);
        // With no claims, the numeric ids default to 0 and CreateBy and CreateUserName stay null.
        Assert.Equal((0L, null, 0L, null), (rows["anonymous"].TenantId, rows["anonymous"].CreateBy, rows["anonymous"].CreateOrgId, rows["anonymous"].CreateUserName));
    }

    [Fact]
    public void Diff_update_leaves_null_columns_as_they_are()
    {
        TestHost.Start();
        TestHost.Clear("test_item");
        using var scope = TestHost.Request();
        var items = scope.Repository<TestItem>();
        items.Insert(new[] { new TestItem { Name = "a", Remark = "kept" } });
        var id = items.GetFirst(i => i.Name == "a").Id;

        // Remark is null in the passed entity, so the diff update keeps the stored "kept" while
        // Name changes to b.
        items.UpdateWithDiffLog(new TestItem { Id = id, Name = "b", CreateTime = DateTime.Now });

        var row = TestHost.All<TestItem>().Single();
        Assert.Equal(("b", "kept"), (row.Name, row.Remark));
    }

    [Fact]
    public void System_tenant_and_data_scope_one_see_every_row()
    {
        // Setting SysTenantId to 7 makes tenant 7 requests see rows of other tenants and other
        // orgs.
        TestHost.Start(new() { ["SysTenantId"] = "7" });
        TestHost.Clear("test_item");
        using (var seed = TestHost.Request())
            seed.Repository<TestItem>().Insert(new[] { new TestItem { Name = "a", TenantId = 7, CreateOrgId = 1 }, new TestItem { Name = "b", TenantId = 8, CreateOrgId = 2 } });

        TestOrganizationClient.OrgIds = new() { 1 };
        using var scope = TestHost.Request("TenantId", "7", "UserId", "42");
        Assert.Equal(2, scope.Repository<TestItem>().GetList().Count);
    }

    [Fact]
    public void Config_rules_per_engine_and_the_foreign_key_switch()
    {
        var kingbase = new DbConnectionConfig { DbType = DbType.Kdbndp, DbSettings = new() };
        var kingbaseWithModel = new DbConnectionConfig { DbType = DbType.Kdbndp, DbSettings = new(), MoreSettings = new() { DatabaseModel = DbType.PostgreSQL } };
        var oracle = new DbConnectionConfig { DbType = DbType.Oracle, DbSettings = new(), MoreSettings = new() { MaxParameterNameLength = 60 } };
        foreach (var config in new[] { kingbase, kingbaseWithModel, oracle }) config.SetDbConfig();
        // Kdbndp with no DatabaseModel gets Oracle, while an explicit PostgreSQL model is kept.
        Assert.Equal((DbType.Oracle, DbType.PostgreSQL), (kingbase.MoreSettings.DatabaseModel.Value, kingbaseWithModel.MoreSettings.DatabaseModel.Value));
        // Oracle's parameter name length of 60 is lowered to 30.
        Assert.Equal(30, oracle.MoreSettings.MaxParameterNameLength);
        Assert.False(kingbase.IsAutoCloseConnection);

        TestHost.Start();
        // The table is dropped so the restart below creates it again under the switched setting.
        TestHost.Db().Ado.ExecuteCommand("DROP TABLE IF EXISTS `test_child`");
        TestHost.Start(new() { ["DbConnection:ConnectionConfigs:0:TableSettings:EnableInitForeignKey"] = "false" });
        var db = TestHost.Db();
        // Without foreign keys, a child whose parent 12345 does not exist can be inserted. The
        // delete afterwards removes it for other tests.
        db.Insertable(new TestChild { Id = 1, ParentId = 12345 }).ExecuteCommand();
        Assert.Single(TestHost.All<TestChild>());
        db.Deleteable<TestChild>().ExecuteCommand();
    }

    [Fact]
    public void Foreign_key_is_skipped_when_a_table_is_missing_and_refers_to_Id_by_default()
    {
        TestHost.Start();
        var key = new TableForeignKey { TableName = "test_child", ColumnName = "parent_id", ForeignTableName = "no_such_table" };
        // A missing foreign table makes AddForeignKey return true without setting
        // ForeignColumnName.
        Assert.True(TestHost.Db().DbMaintenance.AddForeignKey(key));
        Assert.Null(key.ForeignColumnName);

        key.ForeignTableName = "test_parent";
        Assert.True(TestHost.Db().DbMaintenance.AddForeignKey(key));
        // With an existing table, the foreign column defaults to Id.
        Assert.Equal("Id", key.ForeignColumnName);
    }

    [Fact]
    public void OrderBys_keeps_priority_reads_any_direction_and_skips_other_shapes()
    {
        TestHost.Start();
        TestHost.Clear("test_note");
        using var scope = TestHost.Request();
        var notes = scope.Repository<TestNote>();
        notes.Insert(new[] { new TestNote { Text = "a", Rank = 2 }, new TestNote { Text = "b", Rank = 1 }, new TestNote { Text = "c", Rank = 3 } });
        var descending = OrderByType.Desc;

        // Rank descending over a (2), b (1), c (3) gives cab, whether the direction is a constant
        // or a variable.
        Assert.Equal("cab", string.Concat(notes.GetList(n => new OrderByField(n.Rank, OrderByType.Desc)).Select(n => n.Text)));
        Assert.Equal("cab", string.Concat(notes.GetList(n => new OrderByField(n.Rank, descending)).Select(n => n.Text)));
        // Fields apply in order: Rank ascending first, then Text descending breaks ties, giving
        // bac.
        Assert.Equal("bac", string.Concat(notes.GetList(n => new OrderByField(n.Rank), n => new OrderByField(n.Text, OrderByType.Desc)).Select(n => n.Text)));
        // Rank + 1 is not a plain member, so it is skipped and only Text ascending applies.
        Assert.Equal("abc", string.Concat(notes.GetList(n => new OrderByField(n.Rank + 1, OrderByType.Desc), n => new OrderByField(n.Text)).Select(n => n.Text)));
    }
}
