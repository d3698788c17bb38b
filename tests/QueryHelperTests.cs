/*
 * Exercises the query extensions against the filters set up by TestHost: paging with totals,
 * ordering from a PageRequest, running without filters, column-limited updates, bulk lookup by
 * values, and soft deletion. Each test clears test_item and seeds it in its own scope, then reads
 * under the claims shown.
 */
using Rendanix.Model.Request;

namespace Rendanix.DataAccess.SqlSugar.Tests;

public class QueryHelperTests
{
    [Fact]
    public async Task Helpers_page_order_ignore_filters_and_bulk_query()
    {
        TestHost.Start();
        TestHost.Clear("test_item");
        using (var seed = TestHost.Request())
        {
            seed.Repository<TestItem>().Insert(new[]
            {
                new TestItem { Name = "a", Score = 3, TenantId = 7 },
                new TestItem { Name = "b", Score = 1, TenantId = 7, IsDeleted = true },
                new TestItem { Name = "c", Score = 2, TenantId = 8 }
            });
        }
        using var scope = TestHost.Request("TenantId", "7");
        var items = scope.Repository<TestItem>();
        var db = items.Context;

        // IgnoreTenant lifts only the tenant filter, and soft-deleted b stays hidden. Score > 0
        // leaves a (3) and c (2), so Total is 2, and ascending page 1 of size 1 is c.
        var page = db.Queryable<TestItem>().IgnoreTenant().OrderBys(i => new OrderByField(i.Score)).ToPagedList(i => i.Score > 0, new PageRequest { Page = 1, Size = 1 });
        Assert.Equal((2, "c"), (page.Total, page.Items.Single().Name));
        // Without IgnoreTenant the tenant 7 request sees only a.
        Assert.Equal("a", string.Concat(db.Queryable<TestItem>().ToList().Select(i => i.Name)));

        string Ordered(PageRequest request) => string.Concat(db.Queryable<TestItem>().IgnoreTenant().OrderBuilder(request, defaultSortField: "Score").ToList().Select(i => i.Name));
        // Field names match regardless of case, and "descending" orders a (3) before c (2).
        Assert.Equal("ac", Ordered(new PageRequest { Field = "score", Order = "descending" }));
        Assert.Equal("ca", Ordered(new PageRequest { Field = "Score", Order = "ASC" }));
        // The expected ac is the opposite of the ascending ca above, so the requested direction is
        // not applied to this unusable field name.
        Assert.Equal("ac", Ordered(new PageRequest { Field = "score;drop", Order = "ascending" }));

        List<TestItem> all = null;
        // Inside the callback all three rows appear, including the deleted one and tenant 8's.
        items.RunWithoutFilter(() => all = items.GetList());
        Assert.Equal(3, all.Count);
        Assert.Single(items.GetList());
        // Filters return after the callback even when it throws, so the next read again sees one
        // row.
        Assert.Throws<InvalidOperationException>(() => items.RunWithoutFilter(() => throw new InvalidOperationException()));
        Assert.Single(items.GetList());

        // Score > 1 keeps a and c, and descending page 2 of size 1 holds c.
        var second = await db.Queryable<TestItem>().IgnoreTenant().GetPageListAsync(new PageRequest { Page = 2, Size = 1 }, i => i.Score > 1, i => i.Score, global::SqlSugar.OrderByType.Desc);
        Assert.Equal((2, "c"), (second.Total, second.Items.Single().Name));

        var a = items.GetFirst(i => i.Name == "a");
        a.Score = 9;
        a.Remark = "only this";
        // Only columns named by RemarkOnly are written, so Score stays 3 in the stored row.
        db.Updateable(a).OnlyUpdateColumn<TestItem, RemarkOnly>().ExecuteCommand();
        var stored = items.GetFirst(i => i.Id == a.Id);
        Assert.Equal(("only this", 3), (stored.Remark, stored.Score));

        var found = await db.Queryable<TestItem>().IgnoreTenant().BulkListQuery<TestItem, string>((i, t) => i.Name == t.ColumnName, new[] { "a", "c", "z" }, default);
        Assert.Equal("ac", string.Concat(found.Select(i => i.Name).Order()));
        // The bulk query leaves no table whose name starts with Temp.
        Assert.DoesNotContain(TestHost.Db().DbMaintenance.GetTableInfoList(), t => t.Name.StartsWith("Temp"));
    }

    [Fact]
    public void Soft_delete_hides_rows_and_stamps_time_and_user()
    {
        TestHost.Start();
        TestHost.Clear("test_item");
        using var scope = TestHost.Request("UserId", "42");
        var items = scope.Repository<TestItem>();
        items.Insert(new[] { new TestItem { Name = "a" }, new TestItem { Name = "b" } });

        // FakeDelete stamps ModifyTime but leaves ModifyBy null, while FakeDeleteUser records user
        // 42 as ModifyBy.
        Assert.Equal(1, items.FakeDelete(items.GetFirst(i => i.Name == "a")));
        Assert.Equal(1, items.FakeDeleteUser<TestItem>(i => i.Name == "b"));

        Assert.Empty(items.GetList());
        var rows = TestHost.All<TestItem>().ToDictionary(i => i.Name);
        Assert.True(rows["a"].IsDeleted && rows["b"].IsDeleted);
        Assert.NotNull(rows["a"].ModifyTime);
        Assert.Null(rows["a"].ModifyBy);
        Assert.Equal(42L, rows["b"].ModifyBy);
    }
}

/// <summary>
/// Its property names choose the columns that OnlyUpdateColumn writes.
/// </summary>
public class RemarkOnly
{
    public string Remark { get; set; }
}
