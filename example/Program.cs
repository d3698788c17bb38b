// Example: a back end's start-up joining the data layer, then one request's work through a repository.
using System.Security.Claims;
using Furion;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.Model;
using Rendanix.Model.Request;

using Rendanix.Service;
using SqlSugar;
using OrderByType = Rendanix.Model.OrderByType;

// Builds a service provider from appsettings.json and the data layer's registrations, then acts
// out one signed-in request by handing the shared HttpContext accessor a context whose services
// are a scope and whose user has UserId 1. Inside that scope it resets the example_note table to
// three ranked notes, prints a page, fake-deletes one note and prints again.
// AllDataOrganizationClient answers the organisation lookup by caching a data scope under the
// current user's id and returning no organisation ids.
App.Configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
var services = new ServiceCollection().AddLogging();
services.AddInject();
services.AddSingleton<IOrganizationClient, AllDataOrganizationClient>();
services.AddSqlSugar();
App.RootServices = services.BuildServiceProvider();

using var scope = App.RootServices.CreateScope();
// App.CurrentProvider tries HttpContext.RequestServices first, so once this context is set, App
// lookups resolve from the scope instead of the root provider.
App.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
{
    RequestServices = scope.ServiceProvider,
    User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("UserId", "1"), new Claim("RealName", "Demo") }, "demo"))
};

var repository = scope.ServiceProvider.GetRequiredService<SqlSugarRepository<Note>>();
repository.RunWithoutFilter(() => repository.Delete(n => true));
// The index i starts at 0, so Alpha, Bravo and Charlie get Rank 1, 2 and 3.
repository.Insert(new[] { "Alpha", "Bravo", "Charlie" }.Select((title, i) => new Note { Title = title, Rank = i + 1 }));

void Print(string heading)
{
    // Sorting Rank descending lists Charlie, Bravo, Alpha, and a page size of 10 fits all three
    // notes on page 1.
    var page = repository.GetPageList(n => true, new PageRequest { Page = 1, Size = 10 }, n => new OrderByField(n.Rank, OrderByType.Desc));
    Console.WriteLine($"{heading}: {page.Total} notes");
    page.Items.ForEach(n => Console.WriteLine($"  {n.Rank} {n.Title} (created by {n.CreateBy} at {n.CreateTime:HH:mm:ss})"));
}

Print("Page");
repository.FakeDelete(repository.GetFirst(n => n.Title == "Bravo"));
Print("After fake-deleting Bravo");

/// <summary>The back end's organisation service, as far as the example needs it: every user sees all data (scope 1).</summary>
public class AllDataOrganizationClient(Rendanix.Caching.ICacheService cache) : IOrganizationClient
{
    public Task<List<long>> GetUserOrgIdsAsync()
    {
        // App.User comes from the context set above, so this lookup needs that context and its
        // UserId claim.
        cache.Set($"sys_role_maxDataScope:{App.User.FindFirst("UserId").Value}", 1);
        return Task.FromResult(new List<long>());
    }
}

/// <summary>The example's entity: a note with soft delete.</summary>
[SugarTable("example_note")]
public class Note : IFakeDelete
{
    [SugarColumn(IsPrimaryKey = true)]
    public long Id { get; set; }
    [SugarColumn(Length = 64)]
    public string Title { get; set; }
    [SugarColumn]
    public int Rank { get; set; }
    [SugarColumn]
    public long CreateBy { get; set; }
    [SugarColumn]
    public DateTime CreateTime { get; set; }
    [SugarColumn(IsNullable = true)]
    public DateTime? ModifyTime { get; set; }
    [SugarColumn]
    public bool IsDeleted { get; set; }
}
