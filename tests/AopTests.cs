/*
 * Tests for the write-time behaviour of the data layer. Each test first calls TestHost.Start, and
 * most clear the tables they use, because host state and table contents carry over between tests.
 * Writes go through a request scope's repository, so that scope supplies the user, tenant and
 * organisation values. The tests then read rows back and check the stored results: filled audit
 * columns, retrieval code, integrity digest, diff logs, console SQL and cache removal.
 */
using System.Security.Cryptography;
using System.Text;
using Rendanix.DataAccess.SqlSugar.Caching;
using Rendanix.Model.Logs;
using Rendanix.Service;

namespace Rendanix.DataAccess.SqlSugar.Tests;

public class AopTests
{
    [Fact]
    public async Task Diff_log_keeps_only_changed_columns_in_the_table_or_the_log_client()
    {
        TestHost.Start();
        TestHost.Clear("test_item");
        TestHost.Clear("sys_log_diff");
        // Both updates below ask for a diff log, but the Assert.Single that follows requires
        // exactly one row in sys_log_diff afterwards.
        using (var scope = TestHost.Request())
        {
            var items = scope.Repository<TestItem>();
            items.Insert(new[] { new TestItem { Name = "before", Score = 1 } });
            var item = items.GetFirst(i => i.Name == "before");
            item.Name = "after";
            Assert.Equal(1, items.UpdateWithDiffLog(item));
            Assert.Equal(1, await TestHost.Db("tenant_db").UpdateWithDiffLogAsync(item));
        }
        var log = Assert.Single(TestHost.All<DiffLog>());
        Assert.Equal("update", log.DiffType);
        Assert.Contains("\"after\"", log.AfterData);
        Assert.Contains("\"before\"", log.BeforeData);
        // Score was never changed, so its absence shows that only changed columns are logged.
        Assert.DoesNotContain("\"score\"", log.AfterData);

        var client = new RecordingLogClient();
        // The host is restarted with a recording ILogClient. The checks that follow expect the
        // insert's diff log to arrive as one request to the client, with sys_log_diff still
        // holding exactly one row.
        TestHost.Start(configure: s => s.AddSingleton<ILogClient>(client));
        using (var scope = TestHost.Request())
        {
            var items = scope.Repository<TestItem>();
            Assert.Equal(1, items.InsertWithDiffLog(new TestItem { Name = "new" }));
        }
        Assert.Single(TestHost.All<DiffLog>());
        var request = Assert.Single(client.Requests);
        Assert.Equal("insert", request.DiffType);
        Assert.Contains("\"new\"", request.AfterData);
    }

    [Fact]
    public void Insert_and_update_fill_ids_times_user_tenant_organisation_defaults_and_retrieval_code()
    {
        TestHost.Start();
        TestHost.Clear("test_item");
        // The values the assertions expect come from these inputs: tenant 7, user 42 named Tester,
        // and organisation 9 named "Org Nine".
        using var scope = TestHost.Request(new[] { "UserId", "42", "RealName", "Tester", "TenantId", "7", "OrganizationId", "9" },
            new Dictionary<string, string> { ["OrganizationName"] = "Org Nine" });
        var items = scope.Repository<TestItem>();
        var started = DateTime.Now.AddSeconds(-1);
        items.Insert(new[] { new TestItem { Name = "Hello World" }, new TestItem { Score = 1 } });

        // Ordering by Score makes the order fixed: the "Hello World" item has Score 0 and the
        // other has Score 1, so hello is rows[0].
        var rows = items.GetList(i => new OrderByField(i.Score));
        var hello = rows[0];
        Assert.True(hello.Id > 0 && hello.CreateTime > started);
        Assert.Equal((7L, 42L, "Tester", 9L, "Org Nine"), (hello.TenantId.Value, hello.CreateBy.Value, hello.CreateUserName, hello.CreateOrgId.Value, hello.CreateOrgName));
        Assert.Equal("hello world", hello.RetrievalCode);
        Assert.Null(hello.Remark);
        // The second item was inserted without a Name and is read back as an empty string, not
        // null.
        Assert.Equal("", rows[1].Name);
        Assert.Null(hello.ModifyTime);

        hello.Score = 5;
        items.Update(new[] { hello });
        var updated = items.GetFirst(i => i.Id == hello.Id);
        // ModifyBy comes from the UserId claim (42), and the changed Score of 5 must reach the
        // row.
        Assert.Equal((5, 42L), (updated.Score, updated.ModifyBy.Value));
        Assert.True(updated.ModifyTime > started);
    }

    [Fact]
    public void Console_log_prints_the_executed_sql()
    {
        TestHost.Start(new() { ["DbConnection:EnableConsoleSql"] = "true" });
        var output = new StringWriter();
        var original = Console.Out;
        Console.SetOut(output);
        try
        {
            using var scope = TestHost.Request();
            scope.Repository<TestNote>().GetList();
        }
        finally
        {
            Console.SetOut(original);
        }
        Assert.Contains("SELECT * FROM `test_note`", output.ToString());
    }

    [Fact]
    public void Integrity_value_is_the_digest_of_the_entity_fields()
    {
        TestHost.Start();
        TestHost.Clear("test_sealed");
        using var scope = TestHost.Request();
        var item = new SealedItem { Name = "abc" };
        scope.Repository<SealedItem>().Insert(new[] { item });

        // The expected digest is SHA-256 over the fields as name=value pairs joined by &, in name
        // order (Id, IsIntegrity, Name), without IntegrityValue, written as lowercase hex. Id is
        // read after the insert, which assigns it.
        var expected = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"Id={item.Id}&IsIntegrity=False&Name=abc"))).ToLowerInvariant();
        Assert.Equal(expected, TestHost.All<SealedItem>().Single().IntegrityValue);
    }

    [Fact]
    public void Orm_cache_keeps_its_prefix_and_a_write_removes_the_keys_naming_the_table()
    {
        TestHost.Start();
        // Keys added here are stored in ICacheService under the sys_sqlSugar: prefix. The insert
        // into test_note must then remove only the key that names that table.
        var ormCache = new SqlSugarCache();
        ormCache.Add("test_note:list", "rows");
        ormCache.Add("test_item:list", "rows", 60);
        var cache = App.GetRequiredService<ICacheService>();
        Assert.Equal("rows", cache.Get<string>("sys_sqlSugar:test_note:list"));
        Assert.Equal(2, ormCache.GetAllKey<string>().Count());

        using (var scope = TestHost.Request())
            scope.Repository<TestNote>().Insert(new[] { new TestNote { Text = "x" } });

        Assert.False(ormCache.ContainsKey<string>("test_note:list"));
        Assert.True(ormCache.ContainsKey<string>("test_item:list"));
    }
}

/// <summary>
/// Keeps each diff-log request in memory and completes at once, so a test can count and inspect
/// what was sent.
/// </summary>
public class RecordingLogClient : ILogClient
{
    public List<WriteDiffLogRequest> Requests { get; } = new();

    public Task WriteAsync(WriteDiffLogRequest request)
    {
        Requests.Add(request);
        return Task.CompletedTask;
    }
}
