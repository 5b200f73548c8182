// The short example: the start, the master schema, a demo company with its own database, a few jobs.
using BusinessRepository;
using BusinessRepository.IServices.ICompany;
using BusinessRepository.IServices.IData;
using DataLayer;
using DataLayer.Models.Child.User;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Company;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// Settings come from appsettings.json beside the built program, then from environment variables.
// As the later source, environment variables override keys of the same name.
var configuration = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .AddEnvironmentVariables()
    .Build();
var services = new ServiceCollection().AddLogging().AddBackEnd(configuration).BuildServiceProvider();
// All services below come from this one scope, so scoped ones share it and are disposed when the
// program ends.
using var scope = services.CreateScope();
var sp = scope.ServiceProvider;

var master = sp.GetRequiredService<TruckDbContext>();
// Drops the master database and rebuilds it from the model without migrations. Every run therefore
// starts from an empty schema and loses earlier data.
master.Database.EnsureDeleted();
master.Database.EnsureCreated();
// The connection string comes from the DemoCompany entry under ConnectionStrings and is null if
// that entry is absent.
var demo = new company
{
    company_name = "Demo Haulage", domain_name = "demo.mom", company_refid = "CMP-DEMO",
    connection_string = configuration.GetConnectionString("DemoCompany"), status = DataLayer.Models.Enums.Status.Active,
};
master.company.Add(demo);
master.SaveChanges();

// Passes the domain_name given to the company above. The company database is then dropped and
// rebuilt the same way, and the context is disposed at the block's end.
using (var child = await sp.GetRequiredService<IDatabaseConnectionService>().CreateCompanyDbContextAsync("demo.mom"))
{
    child.Database.EnsureDeleted();
    child.Database.EnsureCreated();
    child.user_creations.AddRange(new User_Creation { roles = 2 }, new User_Creation { roles = 3 });
    await child.SaveChangesAsync();
}

var companies = sp.GetRequiredService<ICompany_Service>();
foreach (var c in await companies.GetCompannies())
    Console.WriteLine($"company {c.id}: {c.company_name} ({c.domain_name}) status {c.status}");
var (page, total) = await companies.GetCompaniesAsync(new CompanyRequest { SearchTerm = "Demo", PageNumber = 1, PageSize = 10 });
foreach (var d in page)
    Console.WriteLine($"page of {total}: {d.Company.company_name} drivers {d.DriverCount}, fleet managers {d.FleetManagerCount}, vehicles {d.NoOfTruckCount}");
var (active, inactive) = await companies.GetActiveAndInactiveCompanyCountsAsync();
Console.WriteLine($"active {active}, inactive {inactive}");
