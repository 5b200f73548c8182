/*
 * Runs an in-process web app for SignalR tests: the back end is registered through AddBackEnd with
 * the given configuration, and TripNotificationHub is mapped at /hub. The server listens on a
 * loopback port chosen at start. Clients from ConnectAsync carry their user id in the query
 * string, and QueryUserIdProvider reads it, so messages sent to a user id reach the connections
 * opened for that id.
 */
using BusinessRepository;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WebApplication3.Hubs;

namespace BackEnd.Tests
{
    // A loopback host that runs the start and maps the hub, as the API host does; a client names its user with ?user=<id>.
    // Services that push through the hub must come from this host: Get<T>().
    public sealed class HubHost : IAsyncDisposable
    {
        private readonly WebApplication _app;
        public IServiceProvider Services => _app.Services;

        private HubHost(WebApplication app) => _app = app;

        public static async Task<HubHost> StartAsync(IConfiguration configuration)
        {
            var builder = WebApplication.CreateBuilder();
            // Port 0 lets the OS choose a free port. The chosen address is read back from Urls
            // only after StartAsync.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Configuration.AddConfiguration(configuration);
            builder.Services.AddBackEnd(builder.Configuration);
            // Registered after AddBackEnd, so when the container resolves a single IUserIdProvider
            // this later registration is the one used.
            builder.Services.AddSingleton<IUserIdProvider, QueryUserIdProvider>();
            var app = builder.Build();
            app.MapHub<TripNotificationHub>("/hub");
            await app.StartAsync();
            return new HubHost(app);
        }

        public async Task<HubConnection> ConnectAsync(string userId)
        {
            // Urls.First() holds the real bound address only once the app has started.
            var connection = new HubConnectionBuilder().WithUrl($"{_app.Urls.First()}/hub?user={userId}").Build();
            await connection.StartAsync();
            return connection;
        }

        /// <summary>
        /// Each call opens a new scope, so scoped services are not shared between two Get calls.
        /// </summary>
        public T Get<T>() => _app.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

        public ValueTask DisposeAsync() => _app.DisposeAsync();

        private sealed class QueryUserIdProvider : IUserIdProvider
        {
            /// <summary>
            /// The id is taken from the "user" query value of the connection's HTTP request. With
            /// no HTTP context, the ?. operator yields null.
            /// </summary>
            public string GetUserId(HubConnectionContext connection) => connection.GetHttpContext()?.Request.Query["user"];
        }
    }
}
