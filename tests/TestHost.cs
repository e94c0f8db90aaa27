/*
 * Builds a self-contained dependency injection container for tests. Database and sequence files
 * live in a fresh temp folder, and logs go into a shared list. It adds an HTTP context accessor, a
 * stub web host environment and the order service registrations. Caller settings override the
 * defaults, with "{folder}" replaced by that folder's path. The constructor records which
 * descriptors the order service registration added, opens one scope and creates the schema through
 * it. Get resolves from that scope, and Dispose releases the scope before the provider.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Logging;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.DB;

namespace GALREVAN.OrderService.Tests
{
    /// <summary>
    /// A host as the example builds it, on a fresh SQLite file: RegisterOrderServiceComponents,
    /// the schema, one scope. Extra settings may point an application id at its own database.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        /// <summary>
        /// Fixed application id that tests pass to the services as the calling application.
        /// </summary>
        public static readonly Guid ApplicationId = Guid.Parse("0a5e7c41-3d2b-4f6e-9a10-5b8c7d6e5f40");

        /// <summary>
        /// Each host gets its own new temp directory, so database and sequence files of different
        /// tests never share a path.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("order-tests-").FullName;
        public readonly RequestUser User = new() { UserId = Guid.NewGuid(), UserName = "an", FullName = "Nguyen Van An" };
        public readonly ServiceProvider Provider;
        public readonly IServiceScope Scope;
        /// <summary>
        /// Shared with ListLoggerProvider; every logger the container creates appends its messages
        /// here.
        /// </summary>
        public readonly List<string> Logs = new();

        public TestHost(Dictionary<string, string> settings = null)
        {
            var values = new Dictionary<string, string>
            {
                ["OrderServiceDBSettings:Default:ConnectionString"] = $"Data Source={Path.Combine(Folder, "orders.db")}",
                ["SequenceSettings:FilePath"] = Path.Combine(Folder, "sequences.json"),
            };
            // A null argument gives an empty loop; a key equal to a default replaces that default.
            foreach (var setting in settings ?? new())
            {
                // For example "Data Source={folder}/tenant.db" becomes a data source inside this
                // host's temp folder.
                values[setting.Key] = setting.Value.Replace("{folder}", Folder);
            }
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(values).Build();
            var services = new ServiceCollection();
            services.AddSingleton<IConfiguration>(configuration);
            services.AddLogging(builder => builder.AddProvider(new ListLoggerProvider(Logs)));
            services.AddHttpContextAccessor();
            services.AddSingleton<IWebHostEnvironment>(new TestWebHostEnvironment(Path.Combine(AppContext.BaseDirectory, "wwwroot")));
            services.AddScoped<ILoggingService, LoggingService>();
            // Count taken before the order service registration, so the Skip below keeps only the
            // descriptors it appended.
            var hostServices = services.Count;
            services.RegisterOrderServiceComponents(configuration);
            Registered = services.Skip(hostServices).ToList();
            Provider = services.BuildServiceProvider();
            Scope = Provider.CreateScope();
            // Creates the schema through the scope's context before any test uses it.
            Get<OrderServiceDbContext>().Database.EnsureCreated();
        }

        /// <summary>
        /// What RegisterOrderServiceComponents added to the host's services.
        /// </summary>
        public List<ServiceDescriptor> Registered { get; }

        public T Get<T>() => Scope.ServiceProvider.GetRequiredService<T>();

        public void Dispose()
        {
            // The scope goes first so its scoped services are released before the root provider.
            Scope.Dispose();
            Provider.Dispose();
        }
    }

    /// <summary>
    /// Stub environment: web root under the test output folder, content root at the base directory,
    /// and file providers that find no files.
    /// </summary>
    internal class TestWebHostEnvironment : IWebHostEnvironment
    {
        public TestWebHostEnvironment(string webRootPath)
        {
            WebRootPath = webRootPath;
            ContentRootPath = AppContext.BaseDirectory;
        }

        public string WebRootPath { get; set; }
        public IFileProvider WebRootFileProvider { get; set; } = new NullFileProvider();
        public string ApplicationName { get; set; } = "Tests";
        public string EnvironmentName { get; set; } = "Test";
        public string ContentRootPath { get; set; }
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
    }

    internal class ListLoggerProvider : ILoggerProvider
    {
        private readonly List<string> _logs;

        public ListLoggerProvider(List<string> logs) => _logs = logs;

        /// <summary>
        /// The category name is ignored; every logger writes to the same list.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => new ListLogger(_logs);

        public void Dispose()
        {
        }

        private class ListLogger : ILogger
        {
            private readonly List<string> _logs;

            public ListLogger(List<string> logs) => _logs = logs;

            /// <summary>
            /// Logging scopes are not supported, so no scope object is returned.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                // Loggers may be called from several threads and List is not thread-safe, so every
                // append takes the list's lock.
                lock (_logs)
                {
                    // Only the formatted message is kept; level and event id are dropped.
                    _logs.Add(formatter(state, exception));
                }
            }
        }
    }
}
