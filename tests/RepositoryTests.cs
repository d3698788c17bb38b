/*
 * Checks repository reads and writes on test_note and test_item. Notes empties test_note, inserts
 * the given text and rank pairs, and returns the repository of the caller's scope, so every test
 * starts from known rows.
 */
using Rendanix.Model.Request;

namespace Rendanix.DataAccess.SqlSugar.Tests;

public class RepositoryTests
{
    private static SqlSugarRepository<TestNote> Notes(IServiceScope scope, params (string Text, int Rank)[] rows)
    {
        TestHost.Clear("test_note");
        var repository = scope.Repository<TestNote>();
        repository.Insert(rows.Select(r => new TestNote { Text = r.Text, Rank = r.Rank }));
        return repository;
    }

    [Fact]
    public async Task Reads_filter_order_and_page()
    {
        TestHost.Start();
        using var scope = TestHost.Request();
        var notes = Notes(scope, ("b", 2), ("a", 10), ("c", 1));

        Assert.Equal("cba", string.Concat(notes.GetList(n => new OrderByField(n.Text, OrderByType.Desc)).Select(n => n.Text)));
        // Rank descending over a (10), b (2), c (1) gives abc.
        Assert.Equal("abc", string.Concat(notes.GetList(n => n.Rank > 0, n => new OrderByField(n.Rank, OrderByType.Desc)).Select(n => n.Text)));
        Assert.Equal("a", notes.GetFirst(n => n.Rank > 1, n => new OrderByField(n.Rank, OrderByType.Desc)).Text);
        Assert.Equal("c", notes.GetSingle(n => n.Rank == 1).Text);
        Assert.Null(notes.GetSingle(n => n.Rank == 99));
        // Two rows have Rank > 1, so GetSingle throws instead of picking one.
        Assert.Throws<SqlSugarException>(() => notes.GetSingle(n => n.Rank > 1));
        using (var cancel = new CancellationTokenSource())
        {
            Assert.Equal("c", (await notes.GetSingleAsync(n => n.Rank == 1, cancel.Token)).Text);
            // The token is cancelled only after the call has completed.
            cancel.Cancel();
        }
        // Rank < 10 keeps c (1) and b (2), so ascending page 2 of size 1 is b and Total is 2.
        var page = notes.GetPageList(n => n.Rank < 10, new PageRequest { Page = 2, Size = 1 }, n => new OrderByField(n.Rank));
        Assert.Equal((2, "b"), (page.Total, page.Items.Single().Text));
        var asyncPage = await notes.GetPageListAsync(n => true, new PageRequest { Page = 1, Size = 2 }, n => new OrderByField(n.Rank, OrderByType.Desc));
        Assert.Equal((3, "ab"), (asyncPage.Total, string.Concat(asyncPage.Items.Select(n => n.Text))));
    }

    [Fact]
    public void Writes_insert_update_and_delete()
    {
        TestHost.Start();
        using var scope = TestHost.Request("UserId", "42");
        var notes = Notes(scope);
        // Empty input returns false for Insert and null for InsertReturnSnowflakeId.
        Assert.False(notes.Insert(Array.Empty<TestNote>()));
        Assert.Null(notes.InsertReturnSnowflakeId(new List<TestNote>()));
        var ids = notes.InsertReturnSnowflakeId(new[] { new TestNote { Text = "a", Rank = 1 }, new TestNote { Text = "b", Rank = 2 } }).ToList();
        // Snowflake ids come back positive and in insert order.
        Assert.True(ids[0] > 0 && ids[1] > ids[0]);

        var a = notes.GetFirst(n => n.Id == ids[0]);
        a.Text = "a2";
        Assert.True(notes.Update(new[] { a }));
        Assert.True(notes.Update(n => new TestNote { Rank = 5 }, n => n.Text == "b"));
        Assert.Equal("a2:1 b:5", string.Join(" ", TestHost.All<TestNote>().OrderBy(n => n.Id).Select(n => $"{n.Text}:{n.Rank}")));

        // A delete that matches nothing still returns true.
        Assert.True(notes.Delete(n => n.Text == "none"));
        Assert.True(notes.Delete(new[] { a }));
        Assert.True(notes.Delete(n => n.Rank == 5));
        Assert.Empty(TestHost.All<TestNote>());

        TestHost.Clear("test_item");
        var items = scope.Repository<TestItem>();
        items.Insert(new[] { new TestItem { Name = "x" }, new TestItem { Name = "y" } });
        // The third argument true stamps ModifyBy with user 42 and sets ModifyTime, while the call
        // without it leaves both null.
        Assert.True(items.Update(i => new TestItem { Score = 3 }, i => i.Name == "x", true));
        Assert.True(items.Update(i => new TestItem { Score = 4 }, i => i.Name == "y"));
        var rows = TestHost.All<TestItem>().ToDictionary(i => i.Name);
        Assert.Equal((3, 42L), (rows["x"].Score, rows["x"].ModifyBy.Value));
        Assert.NotNull(rows["x"].ModifyTime);
        Assert.Equal((4, null, null), (rows["y"].Score, rows["y"].ModifyBy, rows["y"].ModifyTime));
    }
}
