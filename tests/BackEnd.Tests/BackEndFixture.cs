/*
 * Gives each test class its own set of databases on the server named by the Server connection
 * string, and registers the back end's services with a master database among them, whose schema is
 * then created. Tests fetch services through Get, each from a fresh scope. They add companies,
 * each a master row plus a database of its own that is created from Child_dbcontext's model.
 * Dispose releases the scopes handed out and the provider, then deletes every database whose name
 * the fixture made.
 */
using BusinessRepository;
using DataLayer;
using DataLayer.Data;
using DataLayer.Models.Master.Company;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BackEnd.Tests
{
    // One master database (and its company databases) per test class, made through the start.
    public sealed class BackEndFixture : IDisposable
    {
        private readonly string _server;
        /// <summary>
        /// A random prefix keeps the databases of fixtures running at the same time apart, for
        /// example bt_1a2b3c4d5e_master.
        /// </summary>
        private readonly string _prefix = "bt_" + Guid.NewGuid().ToString("N")[..10];
        private readonly List<string> _databases = new();
        private readonly List<IServiceScope> _scopes = new();
        public IConfiguration Configuration { get; }
        public ServiceProvider Services { get; }

        /// <summary>
        /// The static constructor runs once per test process. It moves the working directory to a
        /// temporary folder, so relative paths used by the back end resolve there.
        /// </summary>
        static BackEndFixture()
        {
            var dir = Path.Combine(Path.GetTempPath(), "backend-tests");
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
        }

        public BackEndFixture()
        {
            var baseConfig = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
                .AddEnvironmentVariables()
                .Build();
            _server = baseConfig.GetConnectionString("Server");
            Configuration = new ConfigurationBuilder()
                .AddConfiguration(baseConfig)
                .AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["ConnectionStrings:Master"] = Database("master"),
                })
                .Build();
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddBackEnd(Configuration);
            Services = services.BuildServiceProvider();
            Get<TruckDbContext>().Database.EnsureCreated();
        }

        private string Database(string name)
        {
            // The name is recorded before any database exists, so Dispose also drops databases
            // whose creation failed partway.
            _databases.Add($"{_prefix}_{name}");
            return $"{_server};Database={_prefix}_{name}";
        }

        // A service from a scope of its own, as a request of the host would get it.
        public T Get<T>()
        {
            // Scopes are kept until Dispose, so a scoped service such as a DbContext stays usable
            // after Get returns. Each call gives a separate instance.
            var scope = Services.CreateScope();
            _scopes.Add(scope);
            return scope.ServiceProvider.GetRequiredService<T>();
        }

        // A company row in the master database and its own database, reached as "<domain>.mom".
        public async Task<company> AddCompanyAsync(string domain)
        {
            var master = Get<TruckDbContext>();
            var row = new company
            {
                company_name = domain + " Haulage",
                domain_name = domain + ".mom",
                company_refid = "CMP-" + domain,
                connection_string = Database(domain),
                status = DataLayer.Models.Enums.Status.Active,
            };
            master.company.Add(row);
            await master.SaveChangesAsync();
            using var child = Company(domain, row.connection_string);
            await child.Database.EnsureCreatedAsync();
            return row;
        }

        public Child_dbcontext Company(string domain, string connectionString = null)
        {
            // Without a connection string, the company's row is looked up in the master database.
            // Single throws if no row, or more than one, has that domain.
            connectionString ??= Get<TruckDbContext>().company.Single(c => c.domain_name == domain + ".mom").connection_string;
            return new Child_dbcontext(new DbContextOptionsBuilder<Child_dbcontext>()
                .UseMySql(connectionString, ServerVersion.AutoDetect(connectionString)).Options);
        }

        public void Dispose()
        {
            foreach (var scope in _scopes) scope.Dispose();
            Services.Dispose();
            foreach (var db in _databases)
            {
                // The domain is not needed here because the connection string is given, and this
                // also covers the master database.
                using var context = Company(null, $"{_server};Database={db}");
                context.Database.EnsureDeleted();
            }
        }
    }
}
