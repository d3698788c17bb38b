/*
 * Checks which rows a request scope hides. Seed writes fixed rows, and Visible reads TestItem
 * names by Name under the given claims. Each read also depends on the static
 * TestOrganizationClient Scope and OrgIds set just before it.
 */
namespace Rendanix.DataAccess.SqlSugar.Tests;

public class FilterTests
{
    private static void Seed()
    {
        // Emptying both tables first means the compared name lists hold only these rows.
        TestHost.Clear("test_item");
        TestHost.Clear("test_note");
        using var seed = TestHost.Request();
        seed.Repository<TestItem>().Insert(new[]
        {
            new TestItem { Name = "t7-org9", TenantId = 7, CreateOrgId = 9, CreateBy = 1 },
            new TestItem { Name = "t7-own", TenantId = 7, CreateOrgId = 10, CreateBy = 43 },
            new TestItem { Name = "t8-org9", TenantId = 8, CreateOrgId = 9, CreateBy = 1 }
        });
        seed.Repository<TestNote>().Insert(new[] { new TestNote { Text = "shown" }, new TestNote { Text = "hidden one" } });
    }

    private static string Visible(params string[] claims)
    {
        using var scope = TestHost.Request(claims);
        return string.Join(",", scope.Repository<TestItem>().GetList(i => new OrderByField(i.Name)).Select(i => i.Name));
    }

    [Fact]
    public void Filters_hide_other_tenants_out_of_scope_rows_and_custom_filtered_rows()
    {
        TestHost.Start();
        Seed();
        Assert.Equal("t7-org9,t7-own", Visible("TenantId", "7"));
        Assert.Equal("t7-org9,t7-own,t8-org9", Visible("TenantId", "7", "AccountType", "999"));

        TestOrganizationClient.Scope = 2;
        TestOrganizationClient.OrgIds = new() { 9 };
        // With no tenant claim, scope 2 and org 9 leave the two rows whose CreateOrgId is 9, from
        // both tenants.
        Assert.Equal("t7-org9,t8-org9", Visible("UserId", "42"));
        TestOrganizationClient.Scope = 4;
        // Under scope 4, user 43 sees only the row it created.
        Assert.Equal("t7-own", Visible("UserId", "43"));

        using var scope = TestHost.Request();
        // The custom filter leaves only "shown" of the two seeded notes.
        Assert.Equal("shown", string.Join(",", scope.Repository<TestNote>().GetList().Select(n => n.Text)));
    }

    [Fact]
    public void Deleting_the_user_org_cache_makes_the_next_context_read_the_scope_again()
    {
        TestHost.Start();
        Seed();
        TestOrganizationClient.Scope = 2;
        TestOrganizationClient.OrgIds = new() { 9 };
        Assert.Equal("t7-org9,t8-org9", Visible("UserId", "42"));

        TestOrganizationClient.OrgIds = new() { 10 };
        // The user's org list is cached, so switching OrgIds to 10 has no effect yet.
        Assert.Equal("t7-org9,t8-org9", Visible("UserId", "42"));
        CacheUtil.DeleteUserOrgCache(42, TestHost.Main);
        // Deleting user 42's cache entry makes the next context read org 10, which matches only
        // t7-own.
        Assert.Equal("t7-own", Visible("UserId", "42"));
    }
}
